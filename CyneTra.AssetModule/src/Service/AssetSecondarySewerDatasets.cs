/*
 * Declares the fixed catalog of sewer secondary datasets, each a descriptor giving its type key,
 * display name, default dataset id and table names. Local Ready and NotReady helpers pass "sewer"
 * as the domain to the shared AssetSecondaryDatasetCatalog factories, and WithNotReadyTables flags
 * single tables of an otherwise ready dataset with a reason.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    internal static class AssetSecondarySewerDatasets
    {
        /// <summary>
        /// Forwards to NotReadyDescriptor with the domain fixed to sewer; reason covers the whole
        /// dataset, and the table names follow as trailing params.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor NotReady(
            string datasetType,
            string displayName,
            string defaultDatasetId,
            string reason,
            params string[] tables)
        {
            return AssetSecondaryDatasetCatalog.NotReadyDescriptor(
                "sewer",
                datasetType,
                displayName,
                defaultDatasetId,
                reason,
                tables);
        }

        /// <summary>
        /// Same as NotReady but without a reason, forwarding to ReadyDescriptor.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor Ready(
            string datasetType,
            string displayName,
            string defaultDatasetId,
            params string[] tables)
        {
            return AssetSecondaryDatasetCatalog.ReadyDescriptor(
                "sewer",
                datasetType,
                displayName,
                defaultDatasetId,
                tables);
        }

        /// <summary>
        /// Extension form so an entry can chain a not-ready mark onto Ready(...); each tuple pairs
        /// a table name with its reason.
        /// </summary>
        private static AssetSecondaryDatasetDescriptor WithNotReadyTables(
            this AssetSecondaryDatasetDescriptor descriptor,
            params (string Table, string Reason)[] notReadyTables)
        {
            return AssetSecondaryDatasetCatalog.WithNotReadyTables(descriptor, notReadyTables);
        }

        /// <summary>
        /// Ten datasets: nine ready and designStorm not ready. Table names follow the default id in
        /// order; the default id is null for four entries and Base for the two 2D entries.
        /// subcatchmentSensitivity and temperatureModeling keep their result table but flag it as
        /// not ready.
        /// </summary>
        internal static readonly IReadOnlyList<AssetSecondaryDatasetDescriptor> Descriptors = new[]
        {
            Ready("conduitCapacity", "Conduit Capacity", "conduitCapacity", "records", "options"),
            Ready("designHgl", "Design HGL", "designHgl", "records"),
            Ready("rdiiCalibration", "RDII Calibration", null, "definition", "events", "observed", "simulated", "result"),
            Ready("subcatchmentSensitivity", "Sensitivity Analysis - Subcatchment", null, "definition", "parameters", "result")
                .WithNotReadyTables(("result", "Subcatchment sensitivity result rows require a SubcatchCalibarion.out SWMM output adapter; the persisted JSON source has configuration only.")),
            Ready("rdiiSensitivity", "Sensitivity Analysis - RDII", null, "definition", "parameters", "result"),
            Ready("temperatureModeling", "Temperature Modeling", null, "configuration", "conduitTemperature", "storageTemperature", "inflowTemperature", "result")
                .WithNotReadyTables(("result", "Temperature Modeling result rows are placeholder-only; temperature output/result source adapter is not implemented.")),
            Ready("outageBypass", "Outage/Bypass Analysis", "outageBypass", "configuration", "result"),
            Ready("oneDTwoDModeling", "1D/2D Modeling", "Base", "configuration", "twoDAreas", "voids", "landUses", "breakLines", "walls", "boundaryLines", "pointSources", "mesh", "result"),
            Ready("twoDPonding", "2D Ponding", "Base", "configuration", "twoDAreas", "voids", "landUses", "breakLines", "walls", "boundaryLines", "pointSources", "mesh", "result"),
            NotReady("designStorm", "Design Storm Wizard", "designStorm", "Design Storm Wizard read source is not confirmed enough for read exposure.", "configuration")
        };
    }
}
