/*
 * Builds Map Display classification statistics for one layer, or a batch of layers, over an
 * inclusive timestep window. Each layer gets a string key made of the run identity, the window and
 * the layer settings. A result is looked up first in StatisticsCache, then in the optional disk
 * cache under that key with a "statistics:" prefix and the run revision. It is computed only when
 * both miss. Computing feeds layer values into one StatisticsAccumulator per layer and finalizes
 * it into a StatisticsCore, which CreateStatisticsResult wraps with the snapshot identity. A batch
 * reads each timestep once for all of its uncached layers.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using CyneTra.AquaView.Contracts;
using CyneTra.ModelModule;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    internal AquaViewMapDisplayStatisticsV1 BuildStatistics(AquaViewMapDisplayStatisticsRequestV1? request)
    {
        if (request is null)
        {
            throw new MapDisplayRequestException("A Map Display statistics request is required.");
        }

        ValidateStatisticsRequest(request);
        TrimStatisticsCache();
        // On a memory miss, the disk cache is asked for a stored core for this run revision, or to
        // calculate and store one. With no disk cache, the core is calculated directly. Either
        // way, the result is kept under the same key, so a later call skips both.
        var core = StatisticsCache.GetOrAdd(CreateStatisticsCacheKey(request), _ => _statisticsDiskCache?.GetOrCreate(
            "statistics:" + CreateStatisticsCacheKey(request),
            _snapshot.RunRevision,
            () => CalculateStatistics(request),
            validate: ValidStatisticsCore)
            ?? CalculateStatistics(request));
        return CreateStatisticsResult(request, core);
    }

    internal AquaViewMapDisplayStatisticsBatchV1 BuildStatisticsBatch(AquaViewMapDisplayStatisticsBatchRequestV1? request)
    {
        if (request is null)
        {
            throw new MapDisplayRequestException("A Map Display statistics batch request is required.");
        }

        ValidateCompatibility(
            request.Contract,
            request.Version,
            request.ProjectId,
            request.Domain,
            request.ScenarioId,
            request.RunId,
            request.RunRevision,
            request.GeometryVersion);
        ValidateRequestId(request.RequestId);
        ValidateStatisticsWindow(request.StartIndex, request.EndIndex);
        // The batch is capped at 32 layers, and a missing or empty layer list is rejected instead
        // of giving an empty batch.
        if (request.Layers is null || request.Layers.Count is < 1 or > 32)
        {
            throw new MapDisplayRequestException("Map Display statistics batch layers must contain between 1 and 32 entries.");
        }

        var layerKeys = new HashSet<string>(StringComparer.Ordinal);
        // Each layer becomes a full single-layer request that shares the batch identity and
        // window, so it is validated, keyed and finalized like BuildStatistics. Two layers with
        // the same object type, field, method and class count would share a cache key, so the
        // second is rejected. ToArray forces this check before any values are read.
        var layerRequests = request.Layers.Select(layer =>
        {
            var converted = new AquaViewMapDisplayStatisticsRequestV1(
                request.Contract,
                request.Version,
                request.ProjectId,
                request.Domain,
                request.RequestId,
                request.SessionGeneration,
                request.ScenarioId,
                request.RunId,
                request.RunRevision,
                request.GeometryVersion,
                request.StartIndex,
                request.EndIndex,
                layer.ObjectTypeId,
                layer.FieldId,
                layer.Method,
                layer.ClassCount);
            ValidateStatisticsLayer(converted);
            var key = string.Join("|", layer.ObjectTypeId, layer.FieldId, layer.Method, layer.ClassCount);
            if (!layerKeys.Add(key))
            {
                throw new MapDisplayRequestException($"Duplicate Map Display statistics batch layer '{layer.ObjectTypeId}:{layer.FieldId}:{layer.Method}:{layer.ClassCount}'.");
            }

            return converted;
        }).ToArray();

        // The cache is trimmed once, before the lookups, so it can pass 64 entries by up to this
        // batch's layers until the next trim.
        TrimStatisticsCache();
        var outcome = new Dictionary<string, StatisticsCore>(StringComparer.Ordinal);
        var missing = new List<AquaViewMapDisplayStatisticsRequestV1>();
        // Each layer ends up in one of three groups: already in memory, found on disk and promoted
        // into memory, or missing. Only the missing layers are computed.
        foreach (var layerRequest in layerRequests)
        {
            var key = CreateStatisticsCacheKey(layerRequest);
            if (StatisticsCache.TryGetValue(key, out var cached))
            {
                outcome[key] = cached;
                continue;
            }

            var persisted = _statisticsDiskCache?.TryRead<StatisticsCore>(
                "statistics:" + key,
                _snapshot.RunRevision,
                validate: ValidStatisticsCore);
            if (persisted is not null)
            {
                outcome[key] = persisted;
                StatisticsCache.TryAdd(key, persisted);
                continue;
            }

            missing.Add(layerRequest);
        }

        // Each computed core is handed to the disk cache, and whatever it returns is the core that
        // is kept in memory and reported.
        foreach (var (key, core) in CalculateStatisticsBatch(missing))
        {
            var result = _statisticsDiskCache?.GetOrCreate(
                "statistics:" + key,
                _snapshot.RunRevision,
                () => core,
                validate: ValidStatisticsCore) ?? core;
            StatisticsCache.TryAdd(key, result);
            outcome[key] = result;
        }

        // Results follow the order of the request's layers, not the order in which they were found
        // or computed.
        var results = layerRequests.Select(layerRequest => CreateStatisticsResult(layerRequest, outcome[CreateStatisticsCacheKey(layerRequest)])).ToArray();
        return new AquaViewMapDisplayStatisticsBatchV1(
            request.Contract,
            request.Version,
            request.ProjectId,
            request.Domain,
            request.RequestId,
            request.SessionGeneration,
            request.ScenarioId,
            request.RunId,
            request.RunRevision,
            request.GeometryVersion,
            request.StartIndex,
            request.EndIndex,
            results,
            Array.Empty<AquaViewMapDisplayDiagnostic>());
    }

    /// <summary>
    /// Identity fields come from the snapshot, while the window and layer echo the request. The
    /// class count is the number of classes actually built, so a unique-values layer reports 0
    /// whatever count was asked for.
    /// </summary>
    private AquaViewMapDisplayStatisticsV1 CreateStatisticsResult(
        AquaViewMapDisplayStatisticsRequestV1 request,
        StatisticsCore core) =>
        new(
            "aquaview-map-display",
            1,
            _snapshot.ProjectId,
            _snapshot.Domain,
            request.RequestId,
            request.SessionGeneration,
            _snapshot.ScenarioId,
            _snapshot.RunId,
            _snapshot.RunRevision,
            _snapshot.GeometryVersion,
            request.StartIndex,
            request.EndIndex,
            request.ObjectTypeId,
            request.FieldId,
            request.Method,
            core.Classes.Count,
            core.Unit,
            core.ValidCount,
            core.MissingCount,
            core.Minimum,
            core.Maximum,
            core.Classes,
            core.UniqueValues,
            core.UniqueValuesOverflow,
            Array.Empty<AquaViewMapDisplayDiagnostic>());

    private void ValidateStatisticsRequest(AquaViewMapDisplayStatisticsRequestV1 request)
    {
        ValidateCompatibility(
            request.Contract,
            request.Version,
            request.ProjectId,
            request.Domain,
            request.ScenarioId,
            request.RunId,
            request.RunRevision,
            request.GeometryVersion);
        ValidateRequestId(request.RequestId);
        ValidateStatisticsWindow(request.StartIndex, request.EndIndex);
        ValidateStatisticsLayer(request);
    }

    /// <summary>
    /// The window is inclusive at both ends and must lie inside the run's metadata range. For a run
    /// of 0..99, 10..10 is one timestep, while 50..40 or 95..100 is rejected.
    /// </summary>
    private void ValidateStatisticsWindow(int startIndex, int endIndex)
    {
        if (startIndex < _metadata.StartIndex ||
            endIndex > _metadata.EndIndex ||
            startIndex > endIndex)
        {
            throw new MapDisplayRequestException("Map Display statistics timestep window is outside the current run.");
        }
    }

    /// <summary>
    /// ClassCount must be 1 to 10 for both methods, even though unique-values builds no classes.
    /// Method names are compared exactly, so a change in letter case is rejected.
    /// </summary>
    private static void ValidateStatisticsLayer(AquaViewMapDisplayStatisticsRequestV1 request)
    {
        if (request.ObjectTypeId < 0 || string.IsNullOrWhiteSpace(request.FieldId))
        {
            throw new MapDisplayRequestException("Map Display statistics objectTypeId and fieldId are required.");
        }

        if (request.ClassCount is < 1 or > 10)
        {
            throw new MapDisplayRequestException("Map Display statistics classCount must be between 1 and 10.");
        }

        if (request.Method is not "natural-breaks" and not "unique-values")
        {
            throw new MapDisplayRequestException($"Unsupported Map Display classification method '{request.Method}'.");
        }
    }

    /// <summary>
    /// Once more than 64 entries are held, the whole cache is emptied instead of evicting single
    /// entries; at exactly 64 it is kept. Disk entries are not touched by this.
    /// </summary>
    private void TrimStatisticsCache()
    {
        if (StatisticsCache.Count <= 64) return;
        StatisticsCache.Clear();
    }

    /// <summary>
    /// The run identity fields keep keys from another run or geometry version apart. ClassCount is
    /// part of the key, so the same field classified into 5 and into 7 classes is stored twice.
    /// </summary>
    private string CreateStatisticsCacheKey(AquaViewMapDisplayStatisticsRequestV1 request) => string.Join(
        "|",
        1,
        _metadata.ProjectId,
        _metadata.Domain,
        _metadata.ScenarioId,
        _metadata.RunId,
        _metadata.RunRevision,
        _metadata.GeometryVersion,
        request.StartIndex,
        request.EndIndex,
        request.ObjectTypeId,
        request.FieldId,
        request.Method,
        request.ClassCount);

    /// <summary>
    /// True only for a field named Flow, ignoring case, on an object type whose capability name is
    /// Pipe or Conduit. The flag is passed to that layer's accumulator.
    /// </summary>
    private bool IsFlowMagnitudeClassification(int objectTypeId, string fieldId) =>
        string.Equals(fieldId, "Flow", StringComparison.OrdinalIgnoreCase) &&
        _metadata.ObjectCapabilities.Any(item =>
            item.ObjectTypeId == objectTypeId &&
            (string.Equals(item.ObjectTypeName, "Pipe", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(item.ObjectTypeName, "Conduit", StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// A static field does not vary by timestep, so one read at the window start stands for the
    /// whole window, with progress reported as 0 of 1, then 1 of 1. Any other field is read at
    /// every timestep of the inclusive window; for example, 10..19 gives 10 steps.
    /// </summary>
    private StatisticsCore CalculateStatistics(AquaViewMapDisplayStatisticsRequestV1 request)
    {
        var accumulator = new StatisticsAccumulator(IsFlowMagnitudeClassification(request.ObjectTypeId, request.FieldId), request.Method);
        if (IsStaticField(request.ObjectTypeId, request.FieldId))
        {
            _statisticsProgress?.Invoke("Timestep", 0, 1);
            accumulator.Add(BuildLayerValues(new AquaViewMapDisplayLayerRequest(request.ObjectTypeId, request.FieldId), request.StartIndex, null));
            _statisticsProgress?.Invoke("Timestep", 1, 1);
            return accumulator.Finalize(request.Method, request.ClassCount);
        }

        var totalSteps = request.EndIndex - request.StartIndex + 1;
        _statisticsProgress?.Invoke("Timestep", 0, totalSteps);

        for (var timestepIndex = request.StartIndex; timestepIndex <= request.EndIndex; timestepIndex++)
        {
            var layerRequest = new AquaViewMapDisplayLayerRequest(request.ObjectTypeId, request.FieldId);
            // The host's per-timestep reader is used first. Only when it is absent or returns null
            // are the values built from the snapshot with that timestep's frame assets.
            var values = _statisticsLayerAtTimestep?.Invoke(layerRequest, timestepIndex)
                ?? BuildLayerValues(layerRequest, timestepIndex, GetStatisticsFrameAssets(timestepIndex));
            accumulator.Add(values);
            ReportStatisticsProgress(timestepIndex - request.StartIndex + 1, totalSteps);
        }

        return accumulator.Finalize(request.Method, request.ClassCount);
    }

    /// <summary>
    /// Accumulators use the caller's cache keys, which the duplicate check in BuildStatisticsBatch
    /// keeps unique, so ToDictionary meets no repeated key from a batch.
    /// </summary>
    private IReadOnlyDictionary<string, StatisticsCore> CalculateStatisticsBatch(
        IReadOnlyList<AquaViewMapDisplayStatisticsRequestV1> requests)
    {
        if (requests.Count == 0) return new Dictionary<string, StatisticsCore>(StringComparer.Ordinal);

        var accumulators = requests.ToDictionary(
            CreateStatisticsCacheKey,
            request => new StatisticsAccumulator(IsFlowMagnitudeClassification(request.ObjectTypeId, request.FieldId), request.Method),
            StringComparer.Ordinal);
        // The 0-of-1 progress step is reported only when every layer is static. In a mixed batch
        // the static layers are read without it, and progress follows the timestep loop.
        var staticFields = requests.All(item => IsStaticField(item.ObjectTypeId, item.FieldId));
        if (staticFields) _statisticsProgress?.Invoke("Timestep", 0, 1);
        foreach (var request in requests.Where(item => IsStaticField(item.ObjectTypeId, item.FieldId)))
        {
            accumulators[CreateStatisticsCacheKey(request)].Add(BuildLayerValues(
                new AquaViewMapDisplayLayerRequest(request.ObjectTypeId, request.FieldId),
                request.StartIndex,
                null));
        }

        var timestepRequests = requests.Where(item => !IsStaticField(item.ObjectTypeId, item.FieldId)).ToArray();
        if (timestepRequests.Length == 0)
        {
            _statisticsProgress?.Invoke("Timestep", 1, 1);
            return requests.ToDictionary(
                CreateStatisticsCacheKey,
                request => accumulators[CreateStatisticsCacheKey(request)].Finalize(request.Method, request.ClassCount),
                StringComparer.Ordinal);
        }

        // Every layer was built from the same batch window, so the first request's range applies
        // to all timestep layers.
        var startIndex = requests[0].StartIndex;
        var endIndex = requests[0].EndIndex;
        var totalSteps = endIndex - startIndex + 1;
        _statisticsProgress?.Invoke("Timestep", 0, totalSteps);
        for (var timestepIndex = startIndex; timestepIndex <= endIndex; timestepIndex++)
        {
            // Frame assets are fetched at most once per timestep and shared by each layer that
            // falls back to BuildLayerValues. They are not fetched at all when the timestep reader
            // covers every layer.
            IReadOnlyDictionary<string, AquaViewMapDisplayModelAsset>? frameAssets = null;
            foreach (var request in timestepRequests)
            {
                var layerRequest = new AquaViewMapDisplayLayerRequest(request.ObjectTypeId, request.FieldId);
                var values = _statisticsLayerAtTimestep?.Invoke(layerRequest, timestepIndex)
                    ?? BuildLayerValues(layerRequest, timestepIndex, frameAssets ??= GetStatisticsFrameAssets(timestepIndex));
                accumulators[CreateStatisticsCacheKey(request)].Add(values);
            }

            ReportStatisticsProgress(timestepIndex - startIndex + 1, totalSteps);
        }

        return requests.ToDictionary(
            CreateStatisticsCacheKey,
            request => accumulators[CreateStatisticsCacheKey(request)].Finalize(request.Method, request.ClassCount),
            StringComparer.Ordinal);
    }

    /// <summary>
    /// Without a per-timestep snapshot provider, the values are built with no frame assets. A frame
    /// whose project, domain, scenario, run, revision or geometry version differs from the snapshot
    /// is refused, not mixed into the statistics.
    /// </summary>
    private IReadOnlyDictionary<string, AquaViewMapDisplayModelAsset>? GetStatisticsFrameAssets(int timestepIndex)
    {
        if (_statisticsSnapshotAtTimestep is null) return null;
        var frame = _statisticsSnapshotAtTimestep(timestepIndex);
        if (frame.ProjectId != _snapshot.ProjectId ||
            frame.Domain != _snapshot.Domain ||
            frame.ScenarioId != _snapshot.ScenarioId ||
            frame.RunId != _snapshot.RunId ||
            frame.RunRevision != _snapshot.RunRevision ||
            frame.GeometryVersion != _snapshot.GeometryVersion)
        {
            throw new MapDisplayRequestException("Map Display statistics frame does not match the current run and timestep.");
        }

        // Assets are keyed by their asset key, as the layer values look them up; a repeated
        // object type and asset id makes ToDictionary throw.
        return frame.Assets.ToDictionary(item => AssetKey(frame, item), item => item, StringComparer.Ordinal);
    }

    /// <summary>
    /// The report interval is the total divided by 50, rounded up, with a minimum of 1. For 120
    /// steps it is 3, so steps 3, 6 and so on up to 120 are reported. For 10 steps every step is
    /// reported. The last step is always reported.
    /// </summary>
    private void ReportStatisticsProgress(int completed, int total)
    {
        if (_statisticsProgress is null) return;
        var reportInterval = Math.Max(1, (total + 49) / 50);
        if (completed == total || completed % reportInterval == 0) _statisticsProgress.Invoke("Timestep", completed, total);
    }

    /// <summary>
    /// values is sorted in place before natural breaks are taken from it. The unique count is
    /// checked against UniqueValueLimit for every method, so a natural-breaks result can carry a
    /// true overflow flag. Unique values are listed only for unique-values, only under the limit,
    /// and ordered ordinally by their sort key.
    /// </summary>
    private static StatisticsCore FinalizeStatistics(
        List<double> values, Dictionary<string, TypedUniqueCount> unique, long validCount, long missingCount,
        AquaViewMapDisplayUnit? unit, double? minimum, double? maximum, string method, int classCount)
    {
        values.Sort();
        var truncated = unique.Count > UniqueValueLimit;
        var uniqueValues = method == "unique-values" && !truncated
            ? unique.Values.OrderBy(item => TypedValueSortKey(item.Value), StringComparer.Ordinal).Select(item => new AquaViewMapDisplayUniqueValue(item.Value, item.Count)).ToArray()
            : Array.Empty<AquaViewMapDisplayUniqueValue>();
        IReadOnlyList<AquaViewMapDisplayClassBreak> classes = method == "natural-breaks" ? CreateNaturalBreaks(values, classCount) : Array.Empty<AquaViewMapDisplayClassBreak>();
        // The outer class bounds become the observed minimum and maximum, rounded to two decimals
        // away from zero: 7.125 gives 7.13 and -7.125 gives -7.13. The list is copied first, so
        // the one returned by CreateNaturalBreaks is left unchanged.
        if (classes.Count > 0 && minimum.HasValue && maximum.HasValue)
        {
            var normalized = classes.ToArray();
            normalized[0] = normalized[0] with { Minimum = Math.Round(minimum.Value, 2, MidpointRounding.AwayFromZero) };
            normalized[^1] = normalized[^1] with { Maximum = Math.Round(maximum.Value, 2, MidpointRounding.AwayFromZero) };
            classes = normalized;
        }

        // A layer left with no unit is treated as an unavailable field, and the whole request
        // fails.
        return new StatisticsCore(
            unit ?? throw new MapDisplayRequestException("Map Display statistics field is unavailable."),
            validCount,
            missingCount,
            minimum,
            maximum,
            classes,
            uniqueValues,
            truncated);
    }
}
