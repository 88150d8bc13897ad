/*
 * Turns in-memory study data into flat, named rows for secondary dataset reads: earthquake
 * settings and results, design HGL nodes, RDII sensitivity and calibration, subcatchment
 * sensitivity and temperature modeling. Each reader takes a table name, looks up its source
 * objects through the application's singleton services, and builds rows with the shared Row helper
 * and matching field lists. All readers follow one contract: true means the call was handled, with
 * either `read` filled or `reason` explaining why it could not be, and false means the table name
 * is not one this reader serves. The readers hold no state between calls.
 */
using System;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Serves the configuration, pipeFragility, tankFragility, pipeResult, tankResult and
        /// summary tables. Both services and EarthquakeInfo are checked before the table name, so
        /// when either is missing any table, even an unknown one, returns true with a reason rather
        /// than false. Table names are matched case-insensitively, so "PipeResult" is handled like
        /// "pipeResult".
        /// </summary>
        private static bool TryReadEarthquake(
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            // Both out values are reset first, so a false return or an early reason always leaves
            // `read` null.
            read = null;
            reason = null;
            var assetRegInfo = Application.AssetService.GetInstance()?.AssetRegInfo;
            var modelInfo = Application.ModelService.GetInstance()?.ModelInfo;
            // Earthquake results sit on the water model's pipes and tanks, so the model is
            // required even for tables that only use EarthquakeInfo.
            if (assetRegInfo == null || modelInfo == null)
            {
                reason = "AssetService.AssetRegInfo and ModelService.ModelInfo are required for Earthquake reads.";
                return true;
            }

            var earthquake = assetRegInfo.EarthquakeInfo;
            if (earthquake == null)
            {
                reason = "AssetRegInfo.EarthquakeInfo is not available.";
                return true;
            }

            // The descriptor's default id is used here instead of any id in the request, so every
            // earthquake row carries the same datasetId.
            var datasetId = descriptor.DefaultDatasetId;
            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
                // Null curve lists count as zero rather than failing. For example, three pipe
                // curves and no tank list give pipeFragilityCount 3 and tankFragilityCount 0.
                rows.Add(Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("x", earthquake.X), ("y", earthquake.Y), ("magnitude", earthquake.Magnitude), ("symbolSize", earthquake.SymSize), ("rockRatio", earthquake.RockRatio), ("soilRatio", earthquake.SoilRatio), ("pipeGroupField", earthquake.PipeGroupField), ("pipeFragilityCount", earthquake.FragilityCurves?.Count ?? 0), ("tankFragilityCount", earthquake.TankCurves?.Count ?? 0), ("source", "AssetRegInfo.EarthquakeInfo")));
                var readRows = rows;
                // The field list is taken from the keys of the single row, so the columns always
                // match the row exactly. Indexing [0] is valid because exactly one row was added
                // just above.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", readRows[0].Keys.ToArray()), readRows);
                return true;
            }

            if (string.Equals(table, "pipeFragility", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(table, "tankFragility", StringComparison.OrdinalIgnoreCase))
            {
                // One branch serves both fragility tables. The table name picks the curve list
                // here and picks the matching source label inside the projection below.
                var curves = string.Equals(table, "pipeFragility", StringComparison.OrdinalIgnoreCase)
                    ? earthquake.FragilityCurves
                    : earthquake.TankCurves;
                // A null list becomes an empty one, so the table returns its fields with zero rows
                // instead of failing.
                curves ??= new System.Collections.Generic.List<CyneTra.Core.Info.FragilityCurve>();
                read = new AssetSecondaryRowsRead(
                    descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "group", "curveId", "source"),
                    curves.Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("group", item.Group), ("curveId", item.Curve), ("source", string.Equals(table, "pipeFragility", StringComparison.OrdinalIgnoreCase) ? "EarthquakeInfo.FragilityCurves" : "EarthquakeInfo.TankCurves"))).ToList());
                return true;
            }

            if (string.Equals(table, "pipeResult", StringComparison.OrdinalIgnoreCase))
            {
                // Only pipes that have a leak or a break value are kept. A pipe with a leak value
                // and no break value still gives a row, with null in quakeBreakRate.
                var rows = (modelInfo.Pipes ?? new System.Collections.Generic.List<CyneTra.Core.Water.Pipe>())
                    .Where(item => item.QuakeLeak.HasValue || item.QuakeBreak.HasValue)
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetId), ("quakeLeakage", item.QuakeLeak), ("quakeBreakRate", item.QuakeBreak), ("source", "WaterModelInfo.Pipes")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "pipeResult", "datasetType", "datasetId", "table", "assetId", "quakeLeakage", "quakeBreakRate", "source"), rows);
                return true;
            }

            if (string.Equals(table, "tankResult", StringComparison.OrdinalIgnoreCase))
            {
                // Tanks with no QuakeOut value are left out. Tanks whose value is false are still
                // listed.
                var rows = (modelInfo.Tanks ?? new System.Collections.Generic.List<CyneTra.Core.Water.Tank>())
                    .Where(item => item.QuakeOut.HasValue)
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetId), ("quakeOutOfService", item.QuakeOut), ("source", "WaterModelInfo.Tanks")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "tankResult", "datasetType", "datasetId", "table", "assetId", "quakeOutOfService", "source"), rows);
                return true;
            }

            if (string.Equals(table, "summary", StringComparison.OrdinalIgnoreCase))
            {
                var pipes = modelInfo.Pipes ?? new System.Collections.Generic.List<CyneTra.Core.Water.Pipe>();
                var tanks = modelInfo.Tanks ?? new System.Collections.Generic.List<CyneTra.Core.Water.Tank>();
                var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
                // Missing pipe values count as 0 in the sum and in both maxima. For example, leaks
                // of 2.5, null and 1.0 give totalLeakage 3.5 and maxPipeLeakage 2.5. The maxima
                // are null only when there are no pipes at all, which avoids Max throwing on an
                // empty list. A pipe list where every value is null gives 0, not null. Only tanks
                // whose QuakeOut is true are counted.
                rows.Add(Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("magnitude", earthquake.Magnitude), ("totalLeakage", pipes.Sum(item => item.QuakeLeak ?? 0)), ("maxPipeLeakage", pipes.Count == 0 ? null : (object)pipes.Max(item => item.QuakeLeak ?? 0)), ("maxPipeBreakRate", pipes.Count == 0 ? null : (object)pipes.Max(item => item.QuakeBreak ?? 0)), ("tanksOutOfService", tanks.Count(item => item.QuakeOut ?? false)), ("source", "EarthquakeInfo / WaterModelInfo")));
                var readRows = rows;
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "summary", readRows[0].Keys.ToArray()), readRows);
                return true;
            }

            // The earthquake inputs were available but the table name matched none of the branches
            // above.
            return false;
        }

        /// <summary>
        /// Serves only the records table. Unlike the other readers, the table name is checked
        /// before any service lookup, so an unknown table returns false even when the SWMM model is
        /// missing.
        /// </summary>
        private static bool TryReadDesignHgl(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            read = null;
            reason = null;
            if (!string.Equals(table, "records", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var info = Application.ModelService.GetInstance()?.SWMMModelInfo;
            if (info == null)
            {
                reason = "ModelService.SWMMModelInfo is not available.";
                return true;
            }

            // The conduit-size lookup is built once and shared by every junction and storage row,
            // rather than rebuilt for each node.
            var maxConduitSizeByNode = BuildMaxConduitSizeByNode(info);
            var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
            // Junction rows are added before storage rows, so the output is grouped by node kind.
            // Nodes whose DesignHGL is exactly 0 are skipped. A blank request AssetId keeps every
            // remaining node, while a non-blank one keeps only the case-insensitive match. The
            // same id can therefore produce a junction row and a storage row.
            rows.AddRange((info.Junctions ?? new System.Collections.Generic.List<CyneTra.Core.SWMM.Junction>())
                .Where(item => item.DesignHGL != 0)
                .Where(item => string.IsNullOrWhiteSpace(request.AssetId) || string.Equals(item.AssetId, request.AssetId, StringComparison.OrdinalIgnoreCase))
                .Select(item => DesignHglRow(descriptor, table, "Junction", item.AssetId, item.Elevation, item.DepthMax, item.GetOutputValue("Head"), item.GetSummaryValue(2), item.DesignHGL, maxConduitSizeByNode)));
            rows.AddRange((info.Storages ?? new System.Collections.Generic.List<CyneTra.Core.SWMM.Storage>())
                .Where(item => item.DesignHGL != 0)
                .Where(item => string.IsNullOrWhiteSpace(request.AssetId) || string.Equals(item.AssetId, request.AssetId, StringComparison.OrdinalIgnoreCase))
                .Select(item => DesignHglRow(descriptor, table, "Storage", item.AssetId, item.Elevation, item.DepthMax, item.GetOutputValue("Head"), item.GetSummaryValue(2), item.DesignHGL, maxConduitSizeByNode)));
            // When no node passes the filters, the result is an empty row list with the full
            // record field list, not a reason.
            read = new AssetSecondaryRowsRead(descriptor.SourceName, DesignHglRecordFields(descriptor.SourceName), rows);
            return true;
        }

        /// <summary>
        /// Serves the definition, parameters and result tables for one named sensitivity dataset.
        /// The datasetId, the service and the dataset lookup are all checked before the table name,
        /// so an unknown table also returns true with a reason when any of them is missing.
        /// </summary>
        private static bool TryReadRdiiSensitivity(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            read = null;
            reason = null;
            // The request's DatasetId, not the descriptor default, names the dataset and is
            // stamped into every row.
            if (string.IsNullOrWhiteSpace(request.DatasetId))
            {
                reason = "RDII sensitivity secondary reads require datasetId.";
                return true;
            }

            var service = Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            // Each missing step gives its own reason message, so a caller can tell a missing
            // service from an unknown dataset name.
            var info = service.GetRDIISensitivityInfo(request.DatasetId);
            if (info == null)
            {
                reason = "No RDII sensitivity dataset named '" + request.DatasetId + "' is available.";
                return true;
            }

            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                // The definition table uses the same field and row helpers as RDII Calibration, so
                // both dataset types expose one definition layout.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiDefinitionFields(descriptor.SourceName), RdiiDefinitionRows(descriptor, request.DatasetId, table, info));
                return true;
            }

            if (string.Equals(table, "parameters", StringComparison.OrdinalIgnoreCase))
            {
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiSensitivityParameterFields(descriptor.SourceName), RdiiSensitivityParameterRows(descriptor, request.DatasetId, table, info));
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // The zero-based position of each calibrated unit hydrograph is passed to the row
                // builder along with the item. A null list gives zero rows.
                var rows = (info.CalibUHs ?? new System.Collections.Generic.List<CyneTra.Editor.SWMM.UnitHydrograph>())
                    .Select((item, index) => RdiiResultRow(descriptor, request.DatasetId, table, item, index))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiResultFields(descriptor.SourceName), rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same order as the RDII reader: the datasetId, the service and the dataset
        /// lookup are checked first, and the table name is checked last.
        /// </summary>
        private static bool TryReadSubcatchmentSensitivity(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            read = null;
            reason = null;
            if (string.IsNullOrWhiteSpace(request.DatasetId))
            {
                reason = "Subcatchment sensitivity secondary reads require datasetId.";
                return true;
            }

            var service = Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetSubcatchCalibrationInfo(request.DatasetId);
            if (info == null)
            {
                reason = "No Subcatchment sensitivity dataset named '" + request.DatasetId + "' is available.";
                return true;
            }

            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                // The definition is built here as a single row, unlike the RDII and temperature
                // readers, which call shared row helpers.
                var definition = Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", request.DatasetId),
                    ("table", table),
                    ("name", info.Name),
                    ("description", info.Description),
                    ("parameter", info.Parameter),
                    ("assetId", info.AssetID),
                    ("maxLimit", info.MaxLimit),
                    ("autoRun", info.AutoRun),
                    ("parameterCount", info.ParameterChanges?.Length ?? 0),
                    ("source", "AssetService.GetSubcatchCalibrationInfo"));
                read = new AssetSecondaryRowsRead(descriptor.SourceName, SubcatchmentDefinitionFields(descriptor.SourceName), new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> { definition });
                return true;
            }

            if (string.Equals(table, "parameters", StringComparison.OrdinalIgnoreCase))
            {
                read = new AssetSecondaryRowsRead(descriptor.SourceName, SubcatchmentParameterFields(descriptor.SourceName), SubcatchmentParameterRows(descriptor, request.DatasetId, table, info));
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // This branch returns the result field list with an empty row list, so a caller
                // gets the columns and zero rows.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, SubcatchmentResultFields(descriptor.SourceName), new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves the configuration, conduitTemperature, storageTemperature, inflowTemperature and
        /// result tables for one named temperature dataset. The datasetId and the dataset lookup
        /// happen before the table is matched.
        /// </summary>
        private static bool TryReadTemperatureModeling(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            read = null;
            reason = null;
            if (string.IsNullOrWhiteSpace(request.DatasetId))
            {
                reason = "Temperature Modeling secondary reads require datasetId.";
                return true;
            }

            var service = Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetTemperatureModelInfo(request.DatasetId);
            if (info == null)
            {
                reason = "No Temperature Modeling dataset named '" + request.DatasetId + "' is available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                read = new AssetSecondaryRowsRead(descriptor.SourceName, TemperatureConfigurationFields(descriptor.SourceName), TemperatureConfigurationRows(descriptor, request.DatasetId, table, info));
                return true;
            }

            if (string.Equals(table, "conduitTemperature", StringComparison.OrdinalIgnoreCase))
            {
                // Conduit and storage rows go through the same row builder. The table name passed
                // to TemperatureAssetFields selects which field list is returned.
                var rows = (info.Conduits ?? new System.Collections.Generic.List<CyneTra.Core.Info.TempConduitData>())
                    .Select(item => TemperatureAssetRow(descriptor, request.DatasetId, table, item))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, TemperatureAssetFields(descriptor.SourceName, table), rows);
                return true;
            }

            if (string.Equals(table, "storageTemperature", StringComparison.OrdinalIgnoreCase))
            {
                var rows = (info.Storages ?? new System.Collections.Generic.List<CyneTra.Core.Info.TempStorageData>())
                    .Select(item => TemperatureAssetRow(descriptor, request.DatasetId, table, item))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, TemperatureAssetFields(descriptor.SourceName, table), rows);
                return true;
            }

            if (string.Equals(table, "inflowTemperature", StringComparison.OrdinalIgnoreCase))
            {
                // Direct inflows come first, then dry-weather-flow inflows. Each row is tagged
                // "direct" or "dwf" so both kinds can share one table. A null list on either side
                // adds nothing and does not fail.
                var rows = (info.DirectInflows ?? new System.Collections.Generic.List<CyneTra.Core.Info.TempInflowDirectData>())
                    .Select(item => TemperatureInflowRow(descriptor, request.DatasetId, table, "direct", item))
                    .Concat((info.DWFInflows ?? new System.Collections.Generic.List<CyneTra.Core.Info.TempInflowDWFData>())
                        .Select(item => TemperatureInflowRow(descriptor, request.DatasetId, table, "dwf", item)))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, TemperatureInflowFields(descriptor.SourceName, table), rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Like the subcatchment result branch, this returns the result field list with no
                // rows.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, TemperatureResultFields(descriptor.SourceName), new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves the definition, events, observed, simulated and result tables for one named
        /// calibration dataset, after the same datasetId, service and lookup checks as the other
        /// dataset readers.
        /// </summary>
        private static bool TryReadRdiiCalibration(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            read = null;
            reason = null;
            if (string.IsNullOrWhiteSpace(request.DatasetId))
            {
                reason = "RDII Calibration secondary reads require datasetId.";
                return true;
            }

            var service = Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetRDIICalibrationInfo(request.DatasetId);
            if (info == null)
            {
                reason = "No RDII Calibration dataset named '" + request.DatasetId + "' is available.";
                return true;
            }

            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                // The definition and result tables reuse the same helpers as RDII sensitivity, so
                // the two dataset types produce the same columns for these tables.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiDefinitionFields(descriptor.SourceName), RdiiDefinitionRows(descriptor, request.DatasetId, table, info));
                return true;
            }

            if (string.Equals(table, "events", StringComparison.OrdinalIgnoreCase))
            {
                // seq is one-based and follows list order. The third rainfall event gets seq 3
                // whatever its eventId is. A null event list gives zero rows.
                var rows = (info.RainfallEvents ?? new System.Collections.Generic.List<CyneTra.Core.Calibration.RDIIEvent>())
                    .Select((item, index) => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", request.DatasetId),
                        ("table", table),
                        ("seq", index + 1),
                        ("eventId", item.ID),
                        ("startDate", item.StartDate),
                        ("startTime", item.StartTime),
                        ("endDate", item.EndDate),
                        ("endTime", item.EndTime),
                        ("rainfallDepth", item.RainfallDepth),
                        ("rdiiDepth", item.RDIIDepth),
                        ("ratio", item.Ratio),
                        ("source", "RDIICalibrationInfo.RainfallEvents")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiEventFields(descriptor.SourceName), rows);
                return true;
            }

            if (string.Equals(table, "observed", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(table, "simulated", StringComparison.OrdinalIgnoreCase))
            {
                // Observed and simulated share one row builder and one field builder. The table
                // name passed through decides which series is read and which fields are listed.
                var rows = RdiiSeriesRows(descriptor, request.DatasetId, table, info);
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiSeriesFields(descriptor.SourceName, table), rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Calibrated unit hydrographs are listed in the same way as in RDII sensitivity,
                // with each item's zero-based index passed to the shared row builder.
                var rows = (info.CalibUHs ?? new System.Collections.Generic.List<CyneTra.Editor.SWMM.UnitHydrograph>())
                    .Select((item, index) => RdiiResultRow(descriptor, request.DatasetId, table, item, index))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, RdiiResultFields(descriptor.SourceName), rows);
                return true;
            }

            // Reached only after the dataset was found but the table name matched none of the
            // branches above.
            return false;
        }
    }
}
