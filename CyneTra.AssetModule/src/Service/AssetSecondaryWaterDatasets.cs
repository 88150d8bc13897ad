/*
 * Declares the fixed catalog of water secondary datasets in the same shape as the sewer catalog.
 * Local Ready and NotReady helpers pass "water" as the domain to AssetSecondaryDatasetCatalog, and
 * WithNotReadyTables flags individual tables with a reason. For each dataset the resulting
 * Descriptors list gives its type key, display name, default dataset id and table names.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    internal static class AssetSecondaryWaterDatasets
    {
        /// <summary>
        /// Wraps NotReadyDescriptor with the domain fixed to water; the reason covers the whole
        /// dataset, and the trailing params list its tables.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor NotReady(
            string datasetType,
            string displayName,
            string defaultDatasetId,
            string reason,
            params string[] tables)
        {
            return AssetSecondaryDatasetCatalog.NotReadyDescriptor(
                "water",
                datasetType,
                displayName,
                defaultDatasetId,
                reason,
                tables);
        }

        /// <summary>
        /// Wraps ReadyDescriptor for the water domain; it takes no reason because the dataset as a
        /// whole is ready.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor Ready(
            string datasetType,
            string displayName,
            string defaultDatasetId,
            params string[] tables)
        {
            return AssetSecondaryDatasetCatalog.ReadyDescriptor(
                "water",
                datasetType,
                displayName,
                defaultDatasetId,
                tables);
        }

        /// <summary>
        /// Chains onto a Ready(...) call; one call can take several (Table, Reason) tuples, as the
        /// surge entry does for scenarios and result.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor WithNotReadyTables(
            this AssetSecondaryDatasetDescriptor descriptor,
            params (string Table, string Reason)[] notReadyTables)
        {
            return AssetSecondaryDatasetCatalog.WithNotReadyTables(descriptor, notReadyTables);
        }

        /// <summary>
        /// Twenty-two datasets: nineteen ready and three not ready (simultaneousFireFlow,
        /// isolation, energyConsumption). Five ready entries flag tables: msx patterns, surge
        /// scenarios and result, scadaDataManager telemetry, waterCalibration result and atLive
        /// result. For surge this leaves configuration, devices and operations unflagged. The
        /// default dataset id is null for seven entries, among them msx, udf and surge; the other
        /// fifteen reuse their dataset type as the default id.
        /// </summary>
        internal static readonly IReadOnlyList<AssetSecondaryDatasetDescriptor> Descriptors = new[]
        {
            Ready("msx", "MSX", null, "definition", "species", "coefficients", "patterns", "terms", "pipes", "tanks", "sources", "result")
                .WithNotReadyTables(("patterns", "MSX pattern rows are placeholder-only; persisted MSX pattern source adapter is not implemented.")),
            Ready("udf", "UDF", null, "zone", "sequence", "hydrants", "valves", "pipes", "result"),
            Ready("surge", "Surge", null, "configuration", "devices", "operations", "scenarios", "result")
                .WithNotReadyTables(("scenarios", "Surge scenario rows are placeholder-only; persisted surge scenario source adapter is not implemented."), ("result", "Surge result rows are placeholder-only; surge output/result source adapter is not implemented.")),
            Ready("systemSafetyFireFlow", "System Safety/Fire Flow", null, "configuration", "zones", "result"),
            NotReady("simultaneousFireFlow", "Simultaneous Fire Flow", "simultaneousFireFlow", "Simultaneous Fire Flow source needs WaterModelInfo adapter before read exposure.", "configuration", "result"),
            Ready("fireFlowCapacityCurve", "Fire Flow Capacity Curve", "fireFlowCapacityCurve", "configuration", "curve", "result"),
            Ready("systemHeadCurve", "System Head Curve", "systemHeadCurve", "configuration", "curve", "result"),
            Ready("pipeBreak", "Pipe Break Analysis", "pipeBreak", "configuration", "result"),
            NotReady("isolation", "Isolation Simulation", "isolation", "Isolation source needs a silent adapter before read exposure.", "configuration", "affectedAssets", "result"),
            Ready("valveReplacementPrioritization", "Valve Replacement Prioritization", "valveReplacementPrioritization", "configuration", "result"),
            Ready("scadaDataManager", "SCADA Data Manager", "scadaDataManager", "sources", "mappings", "telemetry")
                .WithNotReadyTables(("telemetry", "SCADA telemetry rows are mapping-only; time-series telemetry source adapter is not implemented.")),
            Ready("hydrantFlowCalibration", "Hydrant Flow Calibration", null, "definition", "tests", "result"),
            Ready("waterCalibration", "Water Calibration", null, "definition", "parameters", "result")
                .WithNotReadyTables(("result", "Water Calibration result rows are optimize-item metadata only; calibrated result source adapter is not implemented.")),
            Ready("atLive", "ATLive", null, "configuration", "telemetry", "result")
                .WithNotReadyTables(("result", "ATLive result rows are placeholder-only; ATLive result source adapter is not implemented.")),
            NotReady("energyConsumption", "Energy Consumption", "energyConsumption", "Energy Consumption output source needs a model-output adapter before read exposure.", "configuration", "result"),
            Ready("pressureZoneAnalysis", "Pressure Zone Analysis", "pressureZoneAnalysis", "configuration", "zones", "result"),
            Ready("pipeCriticality", "Pipe Criticality", "pipeCriticality", "configuration", "pipeResult", "valveResult"),
            Ready("valveCriticality", "Valve Criticality", "valveCriticality", "configuration", "pounds", "valves", "pipes", "customers"),
            Ready("wildfire", "Wildfire Risk and Resilience Analysis", "wildfire", "configuration", "result", "hydrant1Series", "hydrant2Series"),
            Ready("outage", "Outage Analysis", "outage", "configuration", "tankResult", "summary"),
            Ready("pipeOutage", "Pipe Outage Analysis", "pipeOutage", "configuration", "result", "tankResult"),
            Ready("earthquake", "Earthquake Analysis", "earthquake", "configuration", "pipeFragility", "tankFragility", "pipeResult", "tankResult", "summary")
        };
    }
}
