/*
 * Builds the data behind Map Display statistics, column-based water readings and static geometry.
 * Per-timestep statistics snapshots come from a frame reader that is created once and handed back
 * through a ref parameter. Water statistics can also be read as columns straight from the model
 * output path. The column helpers return null on handled failures and record them in caller-owned
 * flags or sets, so a caller can fall back to snapshot statistics. Static geometry is taken from a
 * disk cache slot when the entry matches the snapshot's run revision, and is rebuilt with
 * registered attributes otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AssetModule.Service;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource,
    IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
{
    /// <summary>
    /// Creates the frame reader only on the first call and writes it back through the ref, so later
    /// timesteps reuse it. A missing service or registration, or a failed reader creation, throws
    /// InvalidOperationException with the reader's error text or a generic message. A timestep that
    /// cannot be built throws MapDisplayRequestException instead.
    /// </summary>
    private static AquaViewMapDisplayModelSnapshot BuildStatisticsSnapshot(
        AquaViewMapDisplayModelSnapshot snapshot,
        ref CyneTra.AssetModule.Service.MapDisplayRunResultService.FrameReader? statisticsFrameReader,
        HashSet<int> statisticsObjectTypes,
        AquaViewMapDisplayStatisticsRequestV1? statisticsRequest,
        AquaViewMapDisplayStatisticsBatchRequestV1? statisticsBatchRequest,
        int timestepIndex)
    {
        if (statisticsFrameReader is null)
        {
            var assetService = CyneTra.Application.AssetService.GetInstance();
            var modelService = CyneTra.Application.ModelService.GetInstance();
            var registration = assetService?.AssetRegInfo;
            string readerError = string.Empty;
            if (assetService is null || modelService is null || registration is null
                || !CyneTra.AssetModule.Service.MapDisplayRunResultService.TryCreateFrameReader(
                    assetService, modelService, registration,
                    snapshot.ScenarioName, snapshot.Domain == "water",
                    out statisticsFrameReader, out readerError))
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(readerError)
                    ? "The active AquaTwin model session is not ready for Map Display statistics."
                    : readerError);
        }

        // The flag is true when the single request, or any layer of the batch request, targets
        // field "qQ". It is passed as the final argument of the snapshot factory.
        bool attributesOnly = statisticsRequest?.FieldId == "qQ"
            || statisticsBatchRequest?.Layers.Any(layer => layer.FieldId == "qQ") is true;
        if (!AquaViewMapDisplayModelSnapshotFactory.TryCreateStatisticsSnapshot(
                snapshot, statisticsFrameReader, timestepIndex, statisticsObjectTypes,
                out var timestepSnapshot, out string? error, attributesOnly)
            || timestepSnapshot is null)
            throw new MapDisplayRequestException(string.IsNullOrWhiteSpace(error)
                ? $"Map Display statistics timestep '{timestepIndex}' is unavailable."
                : error);

        return timestepSnapshot;
    }

    /// <summary>
    /// The reader is given the model output path for the snapshot's scenario. The two float factors
    /// come from the first two WaterUnitInfos entries, and each defaults to 1 when that list is
    /// null.
    /// </summary>
    private static AquaViewWaterStatisticsReader CreateStatisticsColumnReader(
        AquaViewMapDisplayModelSnapshot snapshot,
        CyneTra.Core.Info.AssetRegInfo statisticsRegistration)
        => new(
            snapshot,
            CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(
                snapshot.ScenarioName, string.Empty, false),
            statisticsRegistration.FlowPrecision,
            statisticsRegistration.OutputPrecision,
            (float)(statisticsRegistration.WaterUnitInfos?[0].Factor ?? 1.0),
            (float)(statisticsRegistration.WaterUnitInfos?[1].Factor ?? 1.0));

    /// <summary>
    /// Returns null so the caller can use another source when columns are disabled, this (type,
    /// field) pair already failed, or the reader does not support the field. The failure state
    /// lives in the caller's ref flag and set, so it carries across layers and steps.
    /// </summary>
    private static CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayLayerValues? ReadStatisticsColumnLayer(
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayLayerRequest layer,
        int step,
        ref bool columnsUnavailable,
        HashSet<(int, string)> failedColumns,
        Lazy<AquaViewWaterStatisticsReader> columnReader)
    {
        if (columnsUnavailable
            || failedColumns.Contains((layer.ObjectTypeId, layer.FieldId))
            || !AquaViewWaterStatisticsReader.Supports(layer.ObjectTypeId, layer.FieldId))
            return null;
        try
        {
            return columnReader.Value.Read(layer, step);
        }
        catch (MapDisplayRequestException) when (columnReader.IsValueCreated)
        {
            failedColumns.Add((layer.ObjectTypeId, layer.FieldId));
            return null;
        }
        catch (Exception exception) when (exception is IOException or MapDisplayRequestException
            or System.ArgumentException or OverflowException)
        {
            // Any handled failure that reaches this point disables column reads for every
            // remaining layer, not just this one.
            columnsUnavailable = true;
            return null;
        }
    }

    /// <summary>
    /// Reports the asset count as both done and total, so progress shows complete under the "Cache"
    /// stage.
    /// </summary>
    private static void ReportCachedAssets(AquaViewReadRequest request, AquaViewMapDisplayModelSnapshot snapshot)
        => request.MapDisplayAssetProgress?.Invoke("Cache", snapshot.Assets.Count, snapshot.Assets.Count);

    /// <summary>
    /// When StaticFieldIds is null, attributes stays null and the pattern check below is false, so
    /// a new engine is still built. Only an empty filtered array returns the base engine. For
    /// example, ["attribute:A", "B"] filters to ["attribute:A"], and the prefix match ignores case.
    /// </summary>
    private static AquaViewMapDisplayReadEngine CreateStaticAttributeReader(
        AquaViewMapDisplayModelSnapshot snapshot,
        AquaViewMapDisplayRunRequestV1 runRequest,
        AquaViewMapDisplayReadEngine baseEngine)
    {
        string[]? attributes = runRequest.StaticFieldIds
            ?.Where(field => field.StartsWith("attribute:", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (attributes is { Length: 0 })
            return baseEngine;
        var registeredSnapshot = AquaViewMapDisplayModelSnapshotFactory.AttachRegisteredAttributes(
            snapshot, new AssetDataService(), attributes, false);
        return new AquaViewMapDisplayReadEngine(registeredSnapshot);
    }

    /// <summary>
    /// A cached 3D geometry is accepted only when its run revision matches the snapshot and both
    /// collections deserialized as non-null.
    /// </summary>
    private static bool ValidGeometry(AquaViewMapDisplayStaticGeometry3DV1 value,
        AquaViewMapDisplayModelSnapshot snapshot)
        => value.RunRevision == snapshot.RunRevision && value.OrderedAssetKeys is not null
            && value.AssetCatalog is not null;

    /// <summary>
    /// Same check for 2D geometry, which also requires Objects and TypeRanges to be present.
    /// </summary>
    private static bool ValidGeometry(AquaViewMapDisplayStaticGeometryV1 value,
        AquaViewMapDisplayModelSnapshot snapshot)
        => value.RunRevision == snapshot.RunRevision && value.Objects is not null
            && value.OrderedAssetKeys is not null && value.TypeRanges is not null;

    private static AquaViewMapDisplayStaticGeometryV1 BuildStaticAttributeGeometry(
        AquaViewMapDisplayModelSnapshot snapshot,
        AquaViewMapDisplayRunRequestV1 runRequest,
        AquaViewMapDisplayReadEngine baseEngine)
        => CreateStaticAttributeReader(snapshot, runRequest, baseEngine).BuildGeometry(runRequest);

    private static AquaViewMapDisplayStaticGeometry3DV1 ReadOrBuildStaticGeometry3D(
        AquaViewReadRequest request,
        AquaViewMapDisplayModelSnapshot snapshot,
        AquaViewMapDisplayRunRequestV1 runRequest,
        AquaViewMapDisplayReadEngine baseEngine,
        AquaViewMapDisplayDiskCache cache,
        string slot)
    {
        // On a valid hit, the callback reports every asset as cached, and the cached value is
        // returned. On a miss, geometry is rebuilt, and the rebuilt result is not written back to
        // the cache here.
        var diskCached = cache.TryRead<AquaViewMapDisplayStaticGeometry3DV1>(slot, snapshot.RunRevision,
            _ => ReportCachedAssets(request, snapshot),
            value => ValidGeometry(value, snapshot));
        if (diskCached is not null) return diskCached;
        var geometryEngine = CreateStaticAttributeReader(snapshot, runRequest, baseEngine);
        return geometryEngine.BuildGeometry3D(runRequest);
    }

    /// <summary>
    /// The column path is used only for the water domain, while the session's reader is still
    /// usable, for supported fields, and when a registration exists. A NormalRun with
    /// WaterBlankDisconnect set is excluded.
    /// </summary>
    private static bool SupportsColumnLayer(
        MapDisplayFrameSession session,
        CyneTra.Core.Info.AssetRegInfo? registration,
        AquaViewMapDisplayLayerRequest layer)
        => session.Snapshot.Domain == "water"
           && !session.ColumnReaderUnavailable
           && AquaViewWaterStatisticsReader.Supports(layer.ObjectTypeId, layer.FieldId)
           && registration is not null
           && !(registration.WaterRunType == CyneTra.Core.Info.WaterRunType.NormalRun
                && registration.WaterBlankDisconnect);

    /// <summary>
    /// Callers are expected to check SupportsColumnLayer first, which guarantees a non-null
    /// registration for the null-forgiving use below.
    /// </summary>
    private static AquaViewMapDisplayLayerValues? ReadColumnLayer(
        MapDisplayFrameSession session,
        CyneTra.Core.Info.AssetRegInfo? registration,
        AquaViewMapDisplayLayerRequest layer,
        int step,
        ref int columnLayers)
    {
        try
        {
            // The reader is created once per session and kept in it for later frames.
            session.ColumnReader ??= new AquaViewWaterStatisticsReader(session.Snapshot,
                CyneTra.Application.AssetService.GetInstance()
                    .GetModelOutputPath(session.Snapshot.ScenarioName, string.Empty, false),
                registration!.FlowPrecision,
                registration.OutputPrecision,
                (float)(registration.WaterUnitInfos?[0].Factor ?? 1.0),
                (float)(registration.WaterUnitInfos?[1].Factor ?? 1.0));
            var values = session.ColumnReader.ReadPlayback(layer, step);
            // The counter grows only on a successful read.
            columnLayers++;
            return values;
        }
        catch (Exception exception) when (exception is IOException or MapDisplayRequestException
            or System.ArgumentException or OverflowException)
        {
            // Setting this flag makes SupportsColumnLayer reject every later layer in the session.
            session.ColumnReaderUnavailable = true;
            return null;
        }
        finally { session.ColumnReader?.ReleaseFile(); }
    }

    private static AquaViewMapDisplayModelSnapshot CreateFallbackSnapshot(
        MapDisplayFrameSession session,
        CyneTra.Core.Info.AssetRegInfo? registration,
        AquaViewMapDisplayFrameRequestV1 frameRequest,
        IReadOnlySet<int> types,
        ref string reason,
        ref int fallbackLayers)
    {
        // The failure reason is also written back through the ref before the exception is thrown,
        // so the caller sees it either way.
        if (!AquaViewMapDisplayModelSnapshotFactory.TryCreateStatisticsSnapshot(session.Snapshot,
                session.Reader.Value, frameRequest.TimestepIndex, types,
                out var statisticsSnapshot, out reason,
                frameRequest.Layers?.Any(
                    layer => layer.FieldId == "qQ") is true)
            || statisticsSnapshot is null)
            throw new MapDisplayFrameUnavailableException(reason);
        // Counts requested-type layers that cannot use the column path. For example, with three
        // layers of which two have types in the set and one of those is column-supported, the
        // counter rises by 1. The check reflects the session's column flag at the moment of the
        // call.
        fallbackLayers += frameRequest.Layers?
            .Count(layer => types.Contains(layer.ObjectTypeId)
                && !SupportsColumnLayer(session, registration, layer)) ?? 0;
        return statisticsSnapshot;
    }

    /// <summary>
    /// Builds a copy of the request for one timestep. The pair key supplies the index and is used
    /// to look up the snapshot timestamp, model inputs are turned off, series indices are cleared,
    /// and the pair's value rows are passed alongside.
    /// </summary>
    private static AquaViewMapDisplayPropertyResultV1 BuildPropertyFrame(
        AquaViewMapDisplayReadEngine engine,
        AquaViewMapDisplayPropertyRequestV1 propertyRequest,
        MapDisplayFrameSession session,
        KeyValuePair<int, IReadOnlyList<IReadOnlyDictionary<string, float>>> pair)
        => engine.BuildProperties(propertyRequest with
        {
            TimestepIndex = pair.Key,
            TimestampUtc = session.Snapshot.Timestamps[pair.Key],
            IncludeModelInputs = false,
            SeriesTimestepIndices = null
        }, pair.Value);

    /// <summary>
    /// This is an iterator, so the work runs only when the result is enumerated. It yields up to
    /// three series, one per definition. Each row is looked up by that definition's candidate
    /// source names, and a row with no match contributes 0.
    /// </summary>
    private static IEnumerable<SewerSimulationTimeseries> BuildSewerSystemTimeseries(
        IReadOnlyList<Dictionary<string, float>> systemOutput,
        IReadOnlyList<string> timesteps,
        string units)
    {
        var definitions = new[]
        {
            new { Id = "inflow", Label = "Inflow", SourceNames = new[] { "Total Inflow", "System Inflow", "Inflow" } },
            new { Id = "outflow", Label = "Outflow", SourceNames = new[] { "Outflow", "Total Outflow", "System Outflow" } },
            new { Id = "flooding", Label = "Flooding", SourceNames = new[] { "Flooding", "Flooding Loss", "System Flooding" } }
        };
        foreach (var definition in definitions)
        {
            double[] values = systemOutput
                .Select(row => TryGetSewerSystemOutputValue(row, definition.SourceNames, out double value) ? value : 0d)
                .ToArray();
            // values always has one entry per row, so this skips only when systemOutput is empty,
            // and then every definition is skipped.
            if (values.Length == 0) continue;
            yield return new SewerSimulationTimeseries(definition.Id, definition.Label, timesteps, values, units);
        }
    }
}
