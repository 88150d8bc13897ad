/*
 * Builds the export payloads for three dashboards: sewer system performance, water valve
 * criticality and water UDF zones. Each builder reads capability results through ReadApiResult or
 * ReadRequiredApiPayload and merges in network asset geometry. The sewer and valve criticality
 * builders also attach per-asset property snapshots gathered from the loaded model through
 * enrichment callbacks, while the UDF builder enriches its assets with a null callback. The
 * builders share the ModelService and AssetService singletons and the JsonOptions serializer
 * settings, and the sewer and valve builders report step percentages through an optional
 * IProgress. When required data cannot be obtained, the builders throw InvalidOperationException,
 * while optional sewer payloads fall back to empty series.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Diagnostics;
using AquaTwinAPI.Clients.AquaView;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core;
using CyneTra.Application;
using CyneTra.Editor;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.AquaView.WebHost;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    public partial class frmDashboardViewer : Form
    {
        /// <summary>
        /// Works in two modes. When the caller passes requested dashboard data, that object is
        /// updated in place with networkAssets, merged warnings and assetPropertySnapshots, then
        /// returned. Otherwise a new anonymous object is built from fresh sewer simulation reads. A
        /// SWMM model must be loaded in both modes.
        /// </summary>
        private object BuildSewerSystemPerformanceDashboardExportData(
            JsonObject requestedDashboardData = null,
            IProgress<DashboardExportProgressUpdate> progress = null)
        {
            // The null-conditional also covers a missing service instance, so both cases end in
            // the same exception before any progress is reported.
            var modelInfo = ModelService.GetInstance()?.SWMMModelInfo;
            if (modelInfo is null)
            {
                throw new InvalidOperationException("SWMM model data is not available.");
            }

            if (requestedDashboardData != null)
            {
                progress?.Report(new("Collecting network geometry and map attributes", 18));
                var requestedNetworkAssets = BuildSewerPerformanceNetworkAssets(
                    modelInfo,
                    out var requestedGeometryWarnings);

                // The geometry is stored on the request before the snapshots are built, and the
                // same JsonArray instance is passed on for enrichment.
                requestedDashboardData["networkAssets"] = requestedNetworkAssets;
                // Existing warnings are read as strings when present, and a missing or non-array
                // "warnings" starts empty. Null entries become empty strings and are then dropped,
                // geometry warnings are appended, and duplicates are removed by ordinal
                // comparison. For example, ["A", null] plus geometry ["A", "B"] yields ["A", "B"].
                requestedDashboardData["warnings"] = new JsonArray(
                    (requestedDashboardData["warnings"] as JsonArray ?? [])
                        .Select(value => value?.ToString() ?? string.Empty)
                        .Concat(requestedGeometryWarnings)
                        .Where(value => value.Length > 0)
                        .Distinct(StringComparer.Ordinal)
                        .Select(value => JsonValue.Create(value))
                        .ToArray());

                requestedDashboardData["assetPropertySnapshots"] = BuildSewerPerformancePropertySnapshots(
                    modelInfo,
                    requestedNetworkAssets,
                    progress);
                return requestedDashboardData;
            }

            progress?.Report(new("Reading sewer simulation summaries", 12));
            // The context goes through the required-payload helper. Pumps and inflow use
            // TryReadSewerSimulationPayload, which yields null on failure, so those sections fall
            // back to empty arrays or an empty system series.
            var context = ReadRequiredApiPayload<SewerSimulationContextPayload>(
                "aquaview.sewerSimulation.context.read",
                new(StringComparer.OrdinalIgnoreCase) { ["assetCategory"] = "sewer" });
            var pumps = TryReadSewerSimulationPayload<SewerSimulationPumpRuntimePayload>(
                "aquaview.sewerSimulation.pumpRuntime.read");
            // Passes maxAssets of 3; the outfall series below is independently capped at three
            // with Take(3).
            var inflow = TryReadSewerSimulationPayload<SewerSimulationInflowTimeseriesPayload>(
                "aquaview.sewerSimulation.inflowTimeseries.read",
                new(StringComparer.OrdinalIgnoreCase)
                {
                    ["assetCategory"] = "sewer",
                    ["maxAssets"] = 3
                });
            var conduitSummary = BuildSewerPerformanceConduitSummary(modelInfo);
            var junctionStats = BuildSewerPerformanceJunctionStatus(modelInfo);
            var floodingSummary = BuildSewerPerformanceFloodMetrics(modelInfo);

            progress?.Report(new("Collecting network geometry and map attributes", 23));
            var networkAssets = BuildSewerPerformanceNetworkAssets(
                modelInfo,
                out var geometryWarnings);

            // Start and end dates use the round-trip "o" format, and a missing value becomes an
            // empty string. Warnings from the context, the pump and inflow reads, and the geometry
            // are concatenated and then de-duplicated ordinally.
            return new
            {
                ids = new
                {
                    title = context.Title,
                    scenarioName = context.ActiveScenarioName,
                    dateRange = context.Duration.Display,
                    dateRangeStart = context.Duration.Start?.ToString("o") ?? string.Empty,
                    dateRangeEnd = context.Duration.End?.ToString("o") ?? string.Empty,
                    conduits = context.ConduitCount,
                    junctions = context.JunctionCount,
                    infilModel = context.InfiltrationModel,
                    routing = context.FlowRouting,
                    runoffError = context.SurfaceRunoffError,
                    routingError = context.FlowRoutingError,
                    qualityRoutingError = context.QualityRoutingError,
                    flowUnits = context.FlowUnits
                },
                conduitSummary,
                pumpStats = pumps?.Rows.Select(row => new
                {
                    id = row.PumpId,
                    pUtil = row.PercentUtilized,
                    starts = row.Starts,
                    avgFlow = row.AvgFlow
                }).ToArray() ?? Array.Empty<object>(),
                junctionStats,
                floodingSummary,
                inflowSeries = inflow?.SystemGraphSeries.ToArray() ?? Array.Empty<SewerSimulationTimeseries>(),
                systemInflowSeries = inflow?.SystemSeries ?? BuildEmptySewerInflowSeries("system", "System: Total Inflow", context.FlowUnits),
                outfallSeries = inflow?.OutfallSeries.Take(3).ToArray() ?? Array.Empty<SewerSimulationTimeseries>(),
                labelScale = BuildSewerPerformanceMaxFlowLegend(),
                assetPropertySnapshots = BuildSewerPerformancePropertySnapshots(modelInfo, networkAssets, progress),
                networkAssets,
                warnings = context.Warnings
                    .Concat(pumps?.Warnings ?? Array.Empty<string>())
                    .Concat(inflow?.Warnings ?? Array.Empty<string>())
                    .Concat(geometryWarnings)
                    .Distinct(StringComparer.Ordinal)
                    .ToArray()
            };
        }


        /// <summary>
        /// Sums eleven model collections to get a progress total, then lets
        /// EnrichSewerPerformanceSummaryOutputs call back once per asset with its property
        /// sections. Each callback adds a snapshot and reports progress on every 25th asset and
        /// when the count reaches the total. The percentage moves from 30 toward 83: with a total
        /// of 1000 and 500 done, 53 * 500 / 1000 is 26 in integer division, giving 56.
        /// </summary>
        private static JsonNode BuildSewerPerformancePropertySnapshots(
            SWMMModelInfo modelInfo,
            JsonArray networkAssets,
            IProgress<DashboardExportProgressUpdate> progress)
        {
            var snapshots = new AssetPropertySnapshotBuilder();
            // A missing service or registry gives time step 0, and negative values are clamped up
            // to 0.
            var timeStep = Math.Max(0, AssetService.GetInstance()?.AssetRegInfo?.ActiveTimeStep ?? 0);
            var total = modelInfo.Junctions.Count + modelInfo.Conduits.Count +
                modelInfo.Storages.Count + modelInfo.Outfalls.Count + modelInfo.Pumps.Count +
                modelInfo.Dividers.Count + modelInfo.Orifices.Count + modelInfo.Weirs.Count +
                modelInfo.Outlets.Count + modelInfo.Subcatchments.Count + modelInfo.Raingages.Count;
            var completed = 0;
            progress?.Report(new(
                $"Collecting full properties for {total:N0} assets",
                30));

            EnrichSewerPerformanceSummaryOutputs(
                networkAssets,
                modelInfo,
                timeStep,
                (assetType, assetId, sections) =>
                {
                    // Each snapshot is keyed by the asset type's string form, the asset id and the
                    // shared time step.
                    snapshots.Add(assetType.ToString(), assetId, timeStep, sections);
                    completed++;
                    // Math.Max(1, total) keeps the division valid when the model has no assets.
                    if (completed % 25 == 0 || completed == total)
                        progress?.Report(new(
                            $"Collecting {assetType} properties: {completed:N0} / {total:N0} assets",
                            30 + (53 * completed / Math.Max(1, total))));
                });

            progress?.Report(new(
                "Encoding shared property definitions and values",
                84));
            // The builder is serialized with the shared JsonOptions so the exported snapshot shape
            // matches the other dashboards.
            return JsonSerializer.SerializeToNode(snapshots, JsonOptions)!;
        }
        /// <summary>
        /// Reads the valve criticality report, normalizes each pound row into a flat metrics
        /// record, and adds the optional pound layer, the model-only water network assets and
        /// property snapshots for six water asset types. Display settings from the request are
        /// passed through unchanged.
        /// </summary>
        private object BuildWaterValveCriticalityDashboardExportData(
            JsonObject requestedDashboardData,
            IProgress<DashboardExportProgressUpdate> progress = null)
        {
            progress?.Report(new("Reading Valve Criticality report", 10));
            // Parsing an empty object supplies a JsonElement for BuildDashboardReadArguments. The
            // using declaration keeps the document alive until the method exits, because a
            // JsonElement is only valid while its document is undisposed.
            using var document = JsonDocument.Parse("{}");
            var arguments = BuildDashboardReadArguments(
                "aquaview.valveCriticality.read",
                document.RootElement);
            var argumentsDictionary = ToArgumentDictionary(arguments);
            // The progress adapter is added to the arguments only when the caller supplied a
            // progress sink.
            if (progress is not null)
                argumentsDictionary["progress"] =
                    new InlineProgress<ValveCriticalityPoundLayerProgress>(update =>
                    {
                        // Asset counts take priority, pound counts are used when there are no
                        // assets, and the fraction is 1 when both totals are zero. Clamping keeps
                        // over-reported counts inside 0..1.
                        double reportFraction = update.TotalAssets > 0
                            ? Math.Clamp((double)update.CompletedAssets / update.TotalAssets, 0, 1)
                            : update.TotalPounds > 0
                                ? Math.Clamp((double)update.CompletedPounds / update.TotalPounds, 0, 1)
                                : 1;
                        // Maps the fraction onto 15–55. For example, 30 of 120 assets gives 0.25,
                        // so the result is 15 + round(10) = 25.
                        int percent = 15 + (int)Math.Round(reportFraction * 40);
                        string detail = update.TotalAssets > 0
                            ? $"{update.CompletedAssets:N0} / {update.TotalAssets:N0} pipes and valves"
                            : $"{update.CompletedPounds:N0} / {update.TotalPounds:N0} pounded areas";
                        // The pound id is appended after a dash only when the update carries a
                        // non-blank id.
                        string poundDetail = string.IsNullOrWhiteSpace(update.PoundId)
                            ? string.Empty
                            : " — " + update.PoundId;
                        progress.Report(new(
                            "Building pounded-area geometry: " + detail + poundDetail,
                            percent));
                    });

            var readResult = ReadApiResult(
                "aquaview.valveCriticality.read",
                argumentsDictionary);
            // Throws both for an unsuccessful result and for a payload of another type, using the
            // result's message when there is one.
            if (!IsSuccess(readResult) || readResult.Payload is not AquaViewValveCriticalityPayload valveCriticality)
                throw new InvalidOperationException(
                    readResult.Message ?? "Valve Criticality dashboard data is not ready.");

            progress?.Report(new("Preparing Valve Criticality metrics", 57));
            // A blank report body is treated as an empty object, so all metrics fall back to
            // defaults.
            using var metricsDocument = JsonDocument.Parse(
                string.IsNullOrWhiteSpace(valveCriticality.Json) ? "{}" : valveCriticality.Json);
            var root = metricsDocument.RootElement;
            var customerTypes = ReadStringArray(root, "CustomerTypes", "customerTypes");
            // The PascalCase "PoundInfos" array is preferred over "poundInfos"; if neither is an
            // array, there are no rows.
            var poundRows = root.TryGetProperty("PoundInfos", out var rows) &&
                            rows.ValueKind == JsonValueKind.Array
                ? rows.EnumerateArray()
                : root.TryGetProperty("poundInfos", out var lowerCaseRows) &&
                  lowerCaseRows.ValueKind == JsonValueKind.Array
                    ? lowerCaseRows.EnumerateArray()
                    : Enumerable.Empty<JsonElement>();

            // Non-object rows are skipped, and each field is read from alternative property names
            // in the order given. Rows whose pound id comes back empty are dropped after
            // projection.
            var poundReportRows = poundRows
                .Where(row => row.ValueKind == JsonValueKind.Object)
                .Select(row =>
                {
                    string poundId = ReadFirstString(row, "PoundID", "ID", "poundId");
                    double customerCount = ReadFirstNumber(row, "CustomerCount", "customerCount") ?? 0d;
                    var customerTypeCounts = ReadNumberObject(
                        row, "CustomerTypeCounts", "customerTypeCounts");
                    // When no count is present, the length of the id array stands in. For example,
                    // no PipeCount but four PipeIDs gives a pipeCount of 4; valveCount works the
                    // same way.
                    double pipeCount = ReadFirstNumber(row, "PipeCount", "pipeCount")
                        ?? ReadStringArray(row, "PipeIDs", "pipeIds").Length;
                    double pipeLength = ReadFirstNumber(row, "PipeLength", "pipeLength") ?? 0d;
                    double valveCount = ReadFirstNumber(row, "ValveCount", "valveCount")
                        ?? ReadStringArray(row, "ValveIDs", "valveIds").Length;
                    double lowPressureNodes = ReadFirstNumber(
                        row, "LowPressureNode", "lowPressureNodes") ?? 0d;
                    double lowPressureDemand = ReadFirstNumber(
                        row, "LowPresDmd", "LowPressureDemand", "lowPressureDemand") ?? 0d;
                    double highVelocityPipes = ReadFirstNumber(
                        row, "HighVelocityPipe", "highVelocityPipes") ?? 0d;
                    double highHeadlossPipes = ReadFirstNumber(
                        row, "HighHeadlossPipe", "highHeadlossPipes") ?? 0d;
                    double serviceAvailability = ReadFirstNumber(
                        row, "ServAvail", "WaterServiceAvailability", "waterServiceAvailability") ?? 0d;
                    double disconnectedDemand = ReadFirstNumber(
                        row, "ImpactedDmd", "DisconnectedDemands", "disconnectedDemands") ?? 0d;
                    double disconnectedJunctions = ReadFirstNumber(
                        row, "ImpactedJunctions", "DisconnectedJunctions", "disconnectedJunctions") ?? 0d;
                    double disconnectedPopulation = ReadFirstNumber(
                        row, "ImpactedPopulation", "DisconnectedPopulation", "disconnectedPopulation") ?? 0d;
                    return new
                    {
                        poundId,
                        customerCount,
                        customerTypeCounts,
                        pipeCount,
                        pipeLength,
                        valveCount,
                        lowPressureNodes,
                        lowPressureDemand,
                        highVelocityPipes,
                        highHeadlossPipes,
                        serviceAvailability,
                        disconnectedDemand,
                        disconnectedJunctions,
                        disconnectedPopulation,
                        pipeIds = ReadStringArray(row, "PipeIDs", "pipeIds"),
                        valveIds = ReadStringArray(row, "ValveIDs", "valveIds")
                    };
                })
                .Where(row => row.poundId.Length > 0)
                .ToArray();

            // The pound layer stays null in the export when the report carries no layer JSON.
            object poundLayer = null;
            if (!string.IsNullOrWhiteSpace(valveCriticality.PoundLayerJson))
                poundLayer = BuildExportedWaterValveCriticalityPoundLayer(valveCriticality.PoundLayerJson);

            progress?.Report(new("Collecting network assets", 60));
            var networkResult = ReadRequiredApiPayload<AquaViewNetworkAssetsPayload>(
                "aquaview.networkAssets.read",
                new Dictionary<string, object>
                {
                    ["requestId"] = 900_000,
                    ["modelOnly"] = true,
                    ["assetCategory"] = "water"
                });
            // A missing or non-array "assets" node becomes an empty array, so enrichment and
            // export still proceed.
            var networkAssets = ReadNetworkAssetsPayloadRoot(networkResult.Json)?["assets"]
                as JsonArray ?? new JsonArray();
            var modelInfo = ModelService.GetInstance()?.ModelInfo;
            var propertySnapshots = new AssetPropertySnapshotBuilder();
            var timeStep = Math.Max(0, AssetService.GetInstance()?.AssetRegInfo?.ActiveTimeStep ?? 0);
            // Without a loaded water model, no snapshots are added and an empty builder is
            // serialized.
            if (modelInfo is not null)
            {
                progress?.Report(new("Collecting model asset properties", 65));
                // The six water asset types are passed as integer and name pairs. The callback
                // writes the integer type with invariant culture, so snapshot keys do not vary
                // with the user's locale.
                EnrichModelSummaryOutputs(
                    networkAssets,
                    "water",
                    modelInfo,
                    timeStep,
                    new[]
                    {
                        WaterAssetType.Junction,
                        WaterAssetType.Reservoir,
                        WaterAssetType.Tank,
                        WaterAssetType.Pipe,
                        WaterAssetType.Pump,
                        WaterAssetType.Valve
                    }.Select(type => (type: (int)type, text: type.ToString())),
                    (type, id, sections) => propertySnapshots.Add(
                        type.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        id,
                        timeStep,
                        sections));
            }

            progress?.Report(new(
                "Dashboard data collected",
                85));

            // The request's display settings are copied through as-is and become null when no
            // request was supplied.
            return new
            {
                totalSysLength = ReadFirstNumber(
                    root, "TotalSystemLength", "totalSystemLength") ?? 0d,
                customerTypes,
                poundMetrics = poundReportRows,
                networkAssets,
                poundLayer,
                assetPropertySnapshots = JsonSerializer.SerializeToNode(
                    propertySnapshots,
                    JsonOptions),
                mapSettings = requestedDashboardData?["mapSettings"],
                sortField = requestedDashboardData?["sortField"],
                poundLabelsVisible = requestedDashboardData?["poundLabelsVisible"],
                poundRenderer = requestedDashboardData?["poundRenderer"],
                poundGraduatedStyle = requestedDashboardData?["poundGraduatedStyle"]
            };
        }

        /// <summary>
        /// Reads the UDF zones payload and converts it into an editable JsonObject. It then merges
        /// the payload's own network assets with model-only water geometry into one list, using a
        /// shared case-insensitive id set, and enriches that list with model outputs when a water
        /// model is loaded.
        /// </summary>
        private object BuildWaterUdfDashboardExportData(
            JsonObject requestedDashboardData = null)
        {
            var readResult = ReadApiResult(
                "aquaview.waterUdf.zones.read",
                new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["assetCategory"] = "water"
                });
            if (!IsSuccess(readResult) || readResult.Payload is null)
                throw new InvalidOperationException(
                    readResult.Message ?? "UDF dashboard data is not ready.");

            // Serializing and re-parsing produces a mutable JsonObject that can be edited; a
            // result that is not an object throws.
            var dashboardData = JsonNode.Parse(JsonSerializer.Serialize(readResult.Payload, JsonOptions))
                as JsonObject ?? throw new InvalidOperationException("UDF dashboard data could not be serialized for export.");

            var mergedNetworkAssets = new JsonArray();
            // Both merge calls share this set, whose ids compare case-insensitively.
            var exportedAssetIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddQualifiedNetworkAssets(
                dashboardData["networkAssets"] as JsonArray,
                mergedNetworkAssets,
                exportedAssetIds);

            var geometryResult = ReadApiResult(
                "aquaview.networkAssets.read",
                new Dictionary<string, object>
                {
                    ["requestId"] = 0,
                    ["modelOnly"] = true,
                    ["assetCategory"] = "water"
                });
            // Unlike the UDF payload's own asset list, the model geometry read is required and
            // throws when unavailable.
            if (!IsSuccess(geometryResult) || geometryResult.Payload is not AquaViewNetworkAssetsPayload networkAssets)
                throw new InvalidOperationException(
                    geometryResult.Message ?? "Water model geometry is unavailable.");

            AddQualifiedNetworkAssets(
                ReadNetworkAssetsPayloadRoot(networkAssets.Json)?["assets"] as JsonArray,
                mergedNetworkAssets,
                exportedAssetIds);

            // The settings are cloned by re-parsing their JSON, because a JsonNode can belong to
            // only one parent and the original remains attached to the request.
            dashboardData["mapSettings"] = requestedDashboardData?["mapSettings"] == null
                ? null
                : JsonNode.Parse(requestedDashboardData["mapSettings"]!.ToJsonString());

            var modelInfo = ModelService.GetInstance()?.ModelInfo;
            if (modelInfo is not null)
            {
                // A null callback means the assets are enriched with outputs but no property
                // snapshots are collected for this dashboard.
                EnrichModelSummaryOutputs(
                    mergedNetworkAssets,
                    "water",
                    modelInfo,
                    Math.Max(0, AssetService.GetInstance()?.AssetRegInfo?.ActiveTimeStep ?? 0),
                    new[]
                    {
                        WaterAssetType.Junction,
                        WaterAssetType.Reservoir,
                        WaterAssetType.Tank,
                        WaterAssetType.Pipe,
                        WaterAssetType.Pump,
                        WaterAssetType.Valve
                    }.Select(type => (type: (int)type, text: type.ToString())),
                    null);
            }

            // The merged, enriched list replaces the payload's original networkAssets array.
            dashboardData["networkAssets"] = mergedNetworkAssets;
            return dashboardData;
        }

        /// <summary>
        /// Returns null instead of throwing when the read fails, returns another payload type or
        /// raises an exception. Exceptions are written only to debug output.
        /// </summary>
        private TPayload TryReadSewerSimulationPayload<TPayload>(
            string capabilityId,
            Dictionary<string, object> arguments = null) where TPayload : class
        {
            try
            {
                // When the caller passes no arguments, a case-insensitive dictionary selecting the
                // sewer asset category is used.
                var resolvedArguments = arguments ?? new(StringComparer.OrdinalIgnoreCase)
                {
                    ["assetCategory"] = "sewer"
                };
                var readResult = ReadApiResult(capabilityId, resolvedArguments);
                return IsSuccess(readResult) ? readResult.Payload as TPayload : null;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[AquaView Dashboard] Sewer simulation payload unavailable for {capabilityId}: {ex.Message}");
                return null;
            }
        }
    }
}
