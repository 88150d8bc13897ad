/*
 * Checks whether CCTV pipe defects can be drawn on the active ArcGIS map, builds a preview of the
 * exact pipe rows to target, and later draws defects from that preview. Preview and Run both call
 * ResolveTarget, which checks the sewer project, the arguments and the active map, then scans the
 * pipe layer or its selection on the ArcGIS worker thread to collect object IDs and pipe IDs. The
 * preview carries a serialized snapshot of the inspection data and its digest. Run restores that
 * snapshot, rebuilds the target from live state, and draws only if the execution authorization
 * accepts the rebuilt target. Map work goes through QueuedTask and runs inline when the caller is
 * already on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.SecondaryData;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisSewerInspectionDrawDefectsActionRunner
    : ISewerInspectionDrawDefectsActionRunner
{
    /// <summary>
    /// ResolveAssetKind maps the arguments to one of these kinds; ResolveTarget rejects Manhole, so
    /// only Pipe gets past it.
    /// </summary>
    private enum SewerInspectionDrawDefectsAssetKind
    {
        Pipe,
        Manhole
    }

    /// <summary>
    /// Listed in the preview as MapLayers; after a run, GetMapEvidence reports only the names that
    /// are found in the active map.
    /// </summary>
    private static readonly string[] DrawDefectLayerNames =
    {
        "Pipe Inspections",
        "Pipe Defects",
        "Connections",
        "Continous"
    };

    /// <summary>
    /// Reported in both the preview and the run result; nothing here checks that these feature
    /// classes exist.
    /// </summary>
    private static readonly string[] DrawDefectFeatureClassNames =
    {
        "DefectPoint",
        "DefectConnection",
        "DefectContinous"
    };

    /// <summary>
    /// Captured on the calling thread before any switch to the worker thread; the worker methods
    /// read the map and the registered names only from this record.
    /// </summary>
    private sealed record DrawDefectsMapContext(
        Map Map,
        string PipeLayerName,
        string PipeIdField);

    /// <summary>
    /// Holds the layer found in the map and the ID field name returned by
    /// ArcGisLayerFieldIdentityResolver for that layer; the preview reports this resolved name as
    /// PipeIdField.
    /// </summary>
    private sealed record ResolvedPipeLayer(FeatureLayer Layer, string PipeIdFieldName);

    /// <summary>
    /// Result of scanning the target scope; the defaults describe an all-pipes scope with no
    /// targets.
    /// </summary>
    private sealed class DrawDefectsMapReadiness
    {
        public string PipeLayer { get; init; } = string.Empty;
        public string PipeIdField { get; init; } = string.Empty;
        public string Scope { get; init; } = SewerInspectionDrawDefectsActionPreview.AllPipesScope;
        public int AssetCount { get; init; }
        public int SelectedAssetCount { get; init; }
        public IReadOnlyList<string> TargetAssetIds { get; init; } = Array.Empty<string>();
        public IReadOnlyList<SewerInspectionDrawDefectsTarget> TargetRows { get; init; } =
            Array.Empty<SewerInspectionDrawDefectsTarget>();
    }

    /// <summary>
    /// Checks, in order, the sewer project, the pipe analysis files, the active map and the pipe
    /// layer. An InvalidOperationException message becomes the unavailable reason as it stands, and
    /// any other exception gets a prefix.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            AssetService assetService = EnsureSewerProjectReady();
            string[] analysisFiles = assetService.GetAssetAnalysisFiles(
                8,
                AssetNameType.ByGeodb);
            if (analysisFiles == null || !analysisFiles.Any())
            {
                return CapabilityAvailability.Unavailable("Pipe inspection data is not available.");
            }

            if (MapView.Active?.Map == null)
            {
                return CapabilityAvailability.Unavailable(
                    "An active ArcGIS map is required to draw inspection defects.");
            }

            // Only finds the pipe layer and its ID field without reading rows, so an empty layer
            // or duplicate IDs still report as available here and fail later in Preview.
            EnsureDrawDefectsMapReady(assetService.AssetRegInfo);
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException ex)
        {
            return CapabilityAvailability.Unavailable(ex.Message);
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable(
                $"CCTV defect drawing readiness could not be evaluated. {ex.Message}");
        }
    }

    /// <summary>
    /// An attached ArgumentValidationError, stored in ex.Data under its type as key, is passed on
    /// as the validation detail; exception types other than InvalidOperationException are not
    /// caught here.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        try
        {
            SewerInspectionDrawDefectsActionPreview preview = ResolveTarget(request.Arguments);
            return ActionResult.Success(
                "asset.inspection.drawDefects.run",
                nameof(ArcGisSewerInspectionDrawDefectsActionRunner),
                preview,
                "CCTV defect drawing target resolved.");
        }
        catch (InvalidOperationException ex)
        {
            return ActionResult.NotReady("asset.inspection.drawDefects.run", ex.Message,
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    /// <summary>
    /// Draws from the approved preview's snapshot and targets; the live target is rebuilt only so
    /// it can be presented to the authorization.
    /// </summary>
    public ActionResult Run(
        ActionRunRequest request,
        SewerInspectionDrawDefectsActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The inspection data drawn is the snapshot from preview time, not data reloaded from
            // the asset service; a blank or unreadable snapshot throws and ends in the catch
            // below.
            PipeInspectionInfo preparedInfo = SewerInspectionExecutionPreparation
                .Deserialize<PipeInspectionInfo>(preparedPreview.PreparedDatasetJson);
            // Rebuilt from the current map and data; TryStart receives this fresh target, and when
            // it refuses, a staleExecutionContext result is returned and nothing is drawn.
            SewerInspectionDrawDefectsActionPreview currentPreview = ResolveTarget(request.Arguments);
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(), out string error))
            {
                return SewerInspectionExecutionPreparation.Stale(
                    "asset.inspection.drawDefects.run",
                    error);
            }

            // Uses the prepared preview's rows, scope and ID field, not those of currentPreview.
            // Selected-only drawing is on only when the prepared Scope equals SelectedPipesScope
            // under an ordinal comparison. The async call is waited on synchronously.
            PipeDefectDrawResult result = InspectionUtl.CreatePipeDefectsAsync(
                    preparedInfo.Name,
                    preparedInfo.Inspections,
                    null,
                    true,
                    false,
                    preparedPreview.TargetRows.Select(target =>
                        new PipeDefectDrawTarget(target.ObjectId, target.AssetId)).ToArray(),
                    string.Equals(
                        preparedPreview.Scope,
                        SewerInspectionDrawDefectsActionPreview.SelectedPipesScope,
                        StringComparison.Ordinal),
                    preparedPreview.PipeIdField)
                .GetAwaiter()
                .GetResult();
            // A failed draw with a blank message is given generic text.
            if (!result.Success)
            {
                return ActionResult.NotReady(
                    "asset.inspection.drawDefects.run",
                    string.IsNullOrWhiteSpace(result.Message)
                        ? "CCTV defect drawing did not complete."
                        : result.Message);
            }

            (string[] mapLayers, string evidenceGeodatabase) = GetMapEvidence();
            // The payload combines the snapshot's name and inspection count with the counts
            // reported by the draw; mapLayers holds only the defect layers present in the map
            // afterwards.
            return ActionResult.Success(
                "asset.inspection.drawDefects.run",
                nameof(ArcGisSewerInspectionDrawDefectsActionRunner),
                new
                {
                    assetKind = "pipe",
                    inspectionName = preparedInfo.Name,
                    inspectionCount = preparedInfo.Inspections?.Count ?? 0,
                    result.Scope,
                    result.AssetCount,
                    result.SelectedAssetCount,
                    result.MatchedAssetCount,
                    result.PointDefectCount,
                    result.ContinuousDefectCount,
                    result.ConnectionDefectCount,
                    result.TotalDefectCount,
                    mapLayers,
                    featureClasses = DrawDefectFeatureClassNames,
                    geodatabase = evidenceGeodatabase,
                    generatedLayersEvidenced = true
                },
                "CCTV defect drawing completed.");
        }
        catch (Exception ex)
        {
            // Catches every exception, including refusals from deserialization and target
            // resolution, and passes on any attached validation error.
            return ActionResult.NotReady(
                "asset.inspection.drawDefects.run",
                $"CCTV defect drawing action failed. {ex.Message}",
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    /// <summary>
    /// The order is project check, argument validation, asset kind, active map, scope scan, then
    /// inspection lookup, so layer and scope errors surface before missing inspection data.
    /// </summary>
    private static SewerInspectionDrawDefectsActionPreview ResolveTarget(JsonElement arguments)
    {
        AssetService assetService = EnsureSewerProjectReady();
        AssetRegInfo regInfo = assetService.AssetRegInfo;
        SewerInspectionActionArguments.ValidateEnvelope(arguments, true);
        SewerInspectionDrawDefectsAssetKind assetKind = ResolveAssetKind(arguments);
        if (assetKind == SewerInspectionDrawDefectsAssetKind.Manhole)
        {
            throw new InvalidOperationException(
                "CCTV defect drawing supports pipe inspections only.");
        }

        if (MapView.Active?.Map == null)
        {
            throw new InvalidOperationException(
                "An active ArcGIS map is required to draw inspection defects.");
        }

        bool useSelection = ResolveUseSelection(arguments);
        // Scans every row in scope on the worker thread, so an empty ID, a duplicate ID or an
        // empty scope fails here.
        DrawDefectsMapReadiness mapReadiness = ResolveMapReadiness(regInfo, useSelection);

        string inspectionName = SewerInspectionActionArguments.GetInspectionName(arguments);
        // A blank inspection name selects the parameterless overload.
        PipeInspectionInfo? info = string.IsNullOrWhiteSpace(inspectionName)
            ? assetService.GetPipeInspectionInfo()
            : assetService.GetPipeInspectionInfo(inspectionName);
        if (info == null)
        {
            throw new InvalidOperationException("Pipe inspection data is not available.");
        }

        // DatasetDigest and PreparedDatasetJson come from the same Newtonsoft serialization of
        // info, so the digest matches the stored JSON text. A blank active scenario is reported as
        // "Base".
        var preview = new SewerInspectionDrawDefectsActionPreview
        {
            AssetKind = "pipe",
            InspectionName = info.Name,
            InspectionCount = info.Inspections?.Count ?? 0,
            ProjectName = GetProjectName(),
            ActiveScenario = string.IsNullOrWhiteSpace(regInfo.ActiveScenario)
                ? "Base"
                : regInfo.ActiveScenario,
            Scope = mapReadiness.Scope,
            UseSelection = useSelection,
            AssetCount = mapReadiness.AssetCount,
            SelectedAssetCount = mapReadiness.SelectedAssetCount,
            PipeLayer = mapReadiness.PipeLayer,
            PipeIdField = mapReadiness.PipeIdField,
            DatasetDigest = SewerInspectionExecutionPreparation.HashDataset(info),
            TargetAssetIds = mapReadiness.TargetAssetIds,
            TargetRows = mapReadiness.TargetRows,
            MapLayers = DrawDefectLayerNames,
            FeatureClasses = DrawDefectFeatureClassNames,
            PreparedDatasetJson = SewerInspectionExecutionPreparation.Serialize(info)
        };
        return preview;
    }

    /// <summary>
    /// The resolved layer is discarded; only the exceptions matter. On the worker thread it runs
    /// inline, and elsewhere it blocks until QueuedTask.Run finishes.
    /// </summary>
    private static void EnsureDrawDefectsMapReady(AssetRegInfo regInfo)
    {
        DrawDefectsMapContext context = ResolveDrawDefectsMapContext(regInfo);
        if (QueuedTask.OnWorker)
        {
            ResolvePipeLayerOnWorker(context);
            return;
        }

        QueuedTask.Run(() => ResolvePipeLayerOnWorker(context)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Same threading rule as EnsureDrawDefectsMapReady, but the scan result is returned.
    /// </summary>
    private static DrawDefectsMapReadiness ResolveMapReadiness(
        AssetRegInfo regInfo,
        bool useSelection)
    {
        DrawDefectsMapContext context = ResolveDrawDefectsMapContext(regInfo);

        return QueuedTask.OnWorker
            ? ResolveMapReadinessOnWorker(context, useSelection)
            : QueuedTask.Run(() => ResolveMapReadinessOnWorker(context, useSelection))
                .GetAwaiter()
                .GetResult();
    }

    /// <summary>
    /// A missing layer mapping counts as an empty layer name and throws; the ID field and the
    /// active map are checked next, in that order.
    /// </summary>
    private static DrawDefectsMapContext ResolveDrawDefectsMapContext(AssetRegInfo regInfo)
    {
        LayerMappingInfo? layerMapping = regInfo.GetPipeLayerMappingInfo();
        string pipeLayerName = layerMapping?.LayerName ?? string.Empty;
        string pipeIdField = layerMapping?.IDField ?? string.Empty;
        if (string.IsNullOrWhiteSpace(pipeLayerName))
        {
            throw new InvalidOperationException("Pipe layer is empty.");
        }

        if (string.IsNullOrWhiteSpace(pipeIdField))
        {
            throw new InvalidOperationException("Pipe ID field is empty.");
        }

        Map? map = MapView.Active?.Map;
        if (map == null)
        {
            throw new InvalidOperationException(
                "An active ArcGIS map is required to draw inspection defects.");
        }

        return new DrawDefectsMapContext(map, pipeLayerName, pipeIdField);
    }

    /// <summary>
    /// Reads the target rows for the preview. When a selection is requested and not empty, only
    /// selected rows are read; otherwise every row of the pipe layer is read.
    /// </summary>
    private static DrawDefectsMapReadiness ResolveMapReadinessOnWorker(
        DrawDefectsMapContext context,
        bool useSelection)
    {
        ResolvedPipeLayer resolvedPipeLayer = ResolvePipeLayerOnWorker(context);
        FeatureLayer pipeLayer = resolvedPipeLayer.Layer;

        Selection? selection = null;
        RowCursor? cursor = null;
        try
        {
            var selectedTargetScope = false;
            long selectedAssetCount = 0;
            // A requested selection with zero selected rows falls back to the whole layer: Scope
            // becomes AllPipesScope and SelectedAssetCount is 0.
            if (useSelection)
            {
                selection = pipeLayer.GetSelection();
                selectedAssetCount = selection?.GetCount() ?? 0;
                if (selectedAssetCount > 0)
                {
                    selectedTargetScope = true;
                    // The second argument asks for a recycling cursor; only the ID string and the
                    // ObjectID, copied out of each row, are kept past the next MoveNext.
                    cursor = selection!.Search(null, true);
                }
            }

            // Reached when no selection cursor was opened, giving a full-layer search.
            cursor ??= pipeLayer.Search();

            // IDs are trimmed and compared ignoring case, so "P1" and " p1 " count as a duplicate
            // and throw.
            var targetAssetIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var targetObjectIds = new HashSet<long>();
            var targetRows = new List<SewerInspectionDrawDefectsTarget>();
            var assetCount = 0;
            var pipeIdFieldIndex = -1;
            while (cursor.MoveNext())
            {
                using Row row = cursor.Current;
                // The field index is resolved once from the first row's fields and reused for
                // every later row.
                pipeIdFieldIndex = pipeIdFieldIndex >= 0
                    ? pipeIdFieldIndex
                    : ArcGisLayerFieldIdentityResolver.Resolve(
                        row.GetFields(),
                        resolvedPipeLayer.PipeIdFieldName).Index;
                // checked makes a count past int.MaxValue throw OverflowException rather than
                // wrap.
                assetCount = checked(assetCount + 1);
                var assetId = Convert.ToString(row[pipeIdFieldIndex])
                    ?.Trim();
                if (string.IsNullOrWhiteSpace(assetId))
                {
                    throw new InvalidOperationException(
                        $"Pipe ID field '{context.PipeIdField}' contains an empty value in the target scope.");
                }

                if (!targetAssetIds.Add(assetId))
                {
                    throw new InvalidOperationException(
                        $"Pipe ID field '{context.PipeIdField}' contains duplicate target ID '{assetId}'.");
                }

                long objectId = row.GetObjectID();
                if (!targetObjectIds.Add(objectId))
                {
                    throw new InvalidOperationException(
                        $"The target scope contains duplicate ArcGIS ObjectID '{objectId}'.");
                }

                targetRows.Add(new SewerInspectionDrawDefectsTarget(objectId, assetId));
            }

            // An empty scope throws, whether it is the whole layer or the selection.
            if (assetCount < 1)
            {
                throw new InvalidOperationException(
                    "No pipe assets are available to draw inspection defects.");
            }

            // Compares the count taken before the scan with the rows actually read: 5 selected but
            // 4 rows read throws.
            if (selectedTargetScope && selectedAssetCount != assetCount)
            {
                throw new InvalidOperationException(
                    "The selected pipe scope changed while the draw-defects preview was being prepared.");
            }

            // Sorting makes the output independent of cursor order: IDs are sorted
            // case-insensitively and rows by ObjectId.
            return new DrawDefectsMapReadiness
            {
                PipeLayer = context.PipeLayerName,
                PipeIdField = resolvedPipeLayer.PipeIdFieldName,
                Scope = selectedTargetScope
                    ? SewerInspectionDrawDefectsActionPreview.SelectedPipesScope
                    : SewerInspectionDrawDefectsActionPreview.AllPipesScope,
                AssetCount = assetCount,
                SelectedAssetCount = selectedTargetScope ? assetCount : 0,
                TargetAssetIds = targetAssetIds
                    .OrderBy(id => id, StringComparer.OrdinalIgnoreCase)
                    .ToArray(),
                TargetRows = targetRows
                    .OrderBy(target => target.ObjectId)
                    .ToArray()
            };
        }
        finally
        {
            // The cursor is disposed before the selection it may have come from.
            cursor?.Dispose();
            selection?.Dispose();
        }
    }

    /// <summary>
    /// FindLayers with true also searches inside group layers; the first FeatureLayer with the name
    /// wins, and same-named layers of other types are skipped.
    /// </summary>
    private static ResolvedPipeLayer ResolvePipeLayerOnWorker(DrawDefectsMapContext context)
    {
        FeatureLayer? pipeLayer = context.Map
            .FindLayers(context.PipeLayerName, true)
            .OfType<FeatureLayer>()
            .FirstOrDefault();
        if (pipeLayer == null)
        {
            throw new InvalidOperationException(
                "Could not find the pipe layer.");
        }

        ArcGisLayerFieldIdentity resolvedPipeIdField =
            ArcGisLayerFieldIdentityResolver.Resolve(pipeLayer, context.PipeIdField);
        return new ResolvedPipeLayer(pipeLayer, resolvedPipeIdField.Name);
    }

    /// <summary>
    /// The geodatabase name is only built from the project key, as the key plus ".gdb", or empty
    /// with no key; it is not checked to exist.
    /// </summary>
    private static (string[] Layers, string Geodatabase) GetMapEvidence()
    {
        Map? map = MapView.Active?.Map;
        string[] layers = map == null
            ? Array.Empty<string>()
            : DrawDefectLayerNames
                .Where(layerName => map.FindLayers(layerName, true).Any())
                .ToArray();
        var projectKey = ProjectService.GetInstance()?.GetProjectKey() ?? string.Empty;
        var geodatabase = string.IsNullOrWhiteSpace(projectKey)
            ? string.Empty
            : $"{projectKey}.gdb";
        return (layers, geodatabase);
    }

    /// <summary>
    /// Any project that is not a water project is accepted as sewer.
    /// </summary>
    private static AssetService EnsureSewerProjectReady()
    {
        AssetService? assetService = AssetService.GetInstance();
        AssetRegInfo? regInfo = assetService?.AssetRegInfo;
        if (assetService == null || regInfo == null)
        {
            throw new InvalidOperationException("Asset project data is not available.");
        }

        if (regInfo.IsWater())
        {
            throw new InvalidOperationException(
                "CCTV defect drawing requires an active sewer project.");
        }

        return assetService;
    }

    /// <summary>
    /// Returns the project key's file name without its extension, e.g. "Town.db" gives "Town"; a
    /// blank key gives an empty name.
    /// </summary>
    private static string GetProjectName()
    {
        string? projectKey = ProjectService.GetInstance()?.GetProjectKey();
        return string.IsNullOrWhiteSpace(projectKey)
            ? string.Empty
            : System.IO.Path.GetFileNameWithoutExtension(projectKey);
    }

    /// <summary>
    /// Any argument set not flagged as a manhole counts as a pipe.
    /// </summary>
    private static SewerInspectionDrawDefectsAssetKind ResolveAssetKind(JsonElement arguments)
    {
        return SewerInspectionActionArguments.IsManhole(arguments)
            ? SewerInspectionDrawDefectsAssetKind.Manhole
            : SewerInspectionDrawDefectsAssetKind.Pipe;
    }

    private static bool ResolveUseSelection(JsonElement arguments) =>
        SewerInspectionActionArguments.ResolveUseSelection(arguments);
}
