/*
 * Reads several water-analysis datasets into uniform rows of named values, each paired with a
 * matching field list: fire flow zones, hydrant flow calibration, the fire flow capacity curve,
 * the system head curve, pipe breaks and water calibration. Every reader first clears both outputs
 * and then fetches its source from AssetService or ModelService. It returns true once it has
 * either filled read or set reason, and returns false only when the table name is not one it
 * recognizes, leaving both outputs null. Table names are compared case-insensitively, and every
 * row begins with datasetType, datasetId and table and ends with a source label. Readers that take
 * a request resolve a named dataset through RequireDatasetId, while the others use the
 * descriptor's DefaultDatasetId for a single model-level or registry-level object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Serves three tables for a named fire-flow zone dataset: configuration yields one summary
        /// row, while zones and result are aliases that both yield one row per fire-flow record. A
        /// true return with a null read means the lookup failed and reason explains why, so true
        /// alone does not mean rows were produced.
        /// </summary>
        private static bool TryReadSystemSafetyFireFlow(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor,
            string table, out AssetSecondaryRowsRead read, out string reason)
        {
            // Both outputs are cleared up front so every early return leaves a defined state, and
            // a false return carries neither a row set nor a reason.
            read = null;
            reason = null;
            string datasetId;
            // When no dataset id can be resolved the method still returns true, because this
            // dataset type was handled, and reason holds whatever RequireDatasetId wrote.
            if (!RequireDatasetId(request, descriptor, "System Safety/Fire Flow", out datasetId, out reason))
                return true;

            var service = CyneTra.Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            // A null info means the id matched no zone set, which is reported as a reason rather
            // than being treated as an unknown table.
            var info = service.GetFireflowZoneInfo(datasetId);
            if (info == null)
            {
                reason = $"No System Safety/Fire Flow dataset named '{datasetId}' is available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // The single configuration row flattens the option object: minPressure and
                // maxVelocity are looked up by property name through GetPropertyValue, and
                // recordCount falls back to 0 when the record list is null, so a dataset with no
                // records still produces a row.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("name", info.Name), ("description", info.Description),
                        ("minPressure", GetPropertyValue(info.FireflowOption, "MinPressure")),
                        ("maxVelocity", GetPropertyValue(info.FireflowOption, "MaxVelocity")),
                        ("recordCount", info.FireflowRecords?.Count ?? 0),
                        ("source", "AssetService.GetFireflowZoneInfo"))
                };
                // Field names are taken from the row's own keys, so adding a column to the Row
                // call above also adds it to the field list without a second edit.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "zones", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // A null record list is replaced by an empty one, giving an empty row set instead
                // of a failed Select. FireFlowRecordRow and FireFlowRecordFields build the
                // per-record columns and must stay in step, and table is passed through so each
                // row reports whichever alias was requested.
                var rows = (info.FireflowRecords ?? new List<CyneTra.Core.Info.FireflowRecord>())
                    .Select(item => FireFlowRecordRow(descriptor, datasetId, table, item))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, FireFlowRecordFields(descriptor.SourceName, table), rows);
                return true;
            }

            // Any other table name is reported to the caller as unrecognized.
            return false;
        }

        /// <summary>
        /// Serves definition, tests and result tables for a named hydrant flow test dataset,
        /// keeping the same null-output and true-on-failure contract as the fire-flow zone reader.
        /// </summary>
        private static bool TryReadHydrantFlowCalibration(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor,
            string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            string datasetId;
            if (!RequireDatasetId(request, descriptor, "Hydrant Flow Calibration", out datasetId, out reason))
                return true;

            var service = CyneTra.Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetFireflowTestInfo(datasetId);
            if (info == null)
            {
                reason = $"No Hydrant Flow Calibration dataset named '{datasetId}' is available.";
                return true;
            }

            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                // The definition row reports the steady-state and boundary-condition settings and
                // a testCount, which is 0 when FireflowTests is null.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("name", info.Name), ("description", info.Description), ("steadyState", info.SteadyState),
                        ("applyBoundaryCondition", info.ApplyBoundaryCondition),
                        ("testCount", info.FireflowTests?.Count ?? 0),
                        ("source", "AssetService.GetFireflowTestInfo"))
                };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "definition", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "tests", StringComparison.OrdinalIgnoreCase))
            {
                // Each test becomes one row. pressureCount is the number of pressure readings, or
                // 0 when PressureData is null, and hasBoundaryConditions is computed per test by
                // calling the test's own method.
                var rows = (info.FireflowTests ?? new List<CyneTra.Core.Calibration.FireflowTest>())
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("assetId", item.AssetID), ("demand", item.Demand), ("time", item.Time), ("duration", item.Duration),
                        ("comments", item.Comments), ("pressureCount", item.PressureData?.Count ?? 0),
                        ("hasBoundaryConditions", item.HasBoundaryConditions()), ("source", "FireflowTestCalInfo.FireflowTests")))
                    .ToList();
                // Unlike the single-row tables, this field list is spelled out by hand and must
                // keep the same names as the keys built in the Select above.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "tests", new[] { "datasetType", "datasetId", "table", "assetId", "demand", "time", "duration", "comments", "pressureCount", "hasBoundaryConditions", "source" }),
                    rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Result rows pair each node's measured pressure with the modelled value, one row
                // per entry returned by GetPressureList.
                var rows = info.GetPressureList()
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("nodeId", item.NodeID), ("measurement", item.Measurement), ("model", item.Model),
                        ("source", "FireflowTestCalInfo.GetPressureList")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "result", new[] { "datasetType", "datasetId", "table", "nodeId", "measurement", "model", "source" }),
                    rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the model-wide fire flow capacity curve, which has no named dataset, so the method
        /// takes no request and every row uses the descriptor's DefaultDatasetId.
        /// </summary>
        private static bool TryReadFireFlowCapacityCurve(AssetSecondaryDatasetDescriptor descriptor,
            string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            // The null-conditional chain folds a missing ModelService, a missing ModelInfo and a
            // missing curve option into one reason message.
            var modelInfo = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
            var curve = modelInfo?.OptionFireflowCapacityCurve;
            if (curve == null)
            {
                reason = "WaterModelInfo.OptionFireflowCapacityCurve is not available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // pointCount is 0 when the curve has no point list, so the configuration row is
                // still produced.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", descriptor.DefaultDatasetId), ("table", table),
                        ("junctionId", curve.JunctionID), ("pointCount", curve.FireflowCapacityCurve?.Count ?? 0),
                        ("source", "WaterModelInfo.OptionFireflowCapacityCurve"))
                };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "curve", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Curve and result are aliases. The points are labelled as pressure values, and
                // the series argument is null here with false passed to CurvePointFields, since
                // this option holds a single point list.
                var rows = CurvePointRows(descriptor, descriptor.DefaultDatasetId, table, null,
                    curve.FireflowCapacityCurve, "pressure", "OptionFireflowCapacityCurve.FireflowCapacityCurve");
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    CurvePointFields(descriptor.SourceName, table, "pressure", false), rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the model-wide system head curve option, which holds two point lists, a system
        /// curve and a pump curve, under the descriptor's default dataset id.
        /// </summary>
        private static bool TryReadSystemHeadCurve(AssetSecondaryDatasetDescriptor descriptor, string table,
            out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            var modelInfo = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
            var curve = modelInfo?.OptionSystemCurve;
            if (curve == null)
            {
                reason = "WaterModelInfo.OptionSystemCurve is not available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // systemPointCount and pumpPointCount each fall back to 0 on their own, so one
                // missing list does not hide the other's count.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", descriptor.DefaultDatasetId), ("table", table),
                        ("pumpId", curve.PumpID), ("maxFlow", curve.MaxFlow), ("maxInterval", curve.MaxInterval),
                        ("systemPointCount", curve.SystemCurve?.Count ?? 0), ("pumpPointCount", curve.PumpCurve?.Count ?? 0),
                        ("source", "WaterModelInfo.OptionSystemCurve"))
                };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "curve", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // System points come first and pump points after them in one list, each tagged
                // with its series name, and true is passed to CurvePointFields for this two-series
                // case. For example, 5 system points and 4 pump points give 9 rows, the first 5
                // tagged system.
                var rows = CurvePointRows(descriptor, descriptor.DefaultDatasetId, table, "system", curve.SystemCurve, "head", "OptionSystemCurve.SystemCurve")
                    .Concat(CurvePointRows(descriptor, descriptor.DefaultDatasetId, table, "pump", curve.PumpCurve, "head", "OptionSystemCurve.PumpCurve"))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    CurvePointFields(descriptor.SourceName, table, "head", true), rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads pipe break analysis data from the asset registry. Like the curve readers, it uses
        /// the default dataset id and needs no request.
        /// </summary>
        private static bool TryReadPipeBreak(AssetSecondaryDatasetDescriptor descriptor, string table,
            out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            var service = CyneTra.Application.AssetService.GetInstance();
            // A missing service, registry info or analysis info all end in the same reason,
            // because the chain yields null at the first missing link.
            var info = service?.AssetRegInfo?.PipeBreakAnalysisInfo;
            if (info == null)
            {
                reason = "AssetRegInfo.PipeBreakAnalysisInfo is not available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // breakCount is the number of entries in PipeBraks, or 0 when that list is null.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", descriptor.DefaultDatasetId), ("table", table),
                        ("breakCount", info.PipeBraks?.Count ?? 0), ("source", "AssetRegInfo.PipeBreakAnalysisInfo"))
                };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // One row per break with its asset, size and break time. The empty-list fallback
                // keeps a null list from failing the Select.
                var rows = (info.PipeBraks ?? new List<CyneTra.Core.Info.PipeBreakInfo>())
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", descriptor.DefaultDatasetId), ("table", table),
                        ("assetId", item.AssetID), ("size", item.Size), ("pipeBreakTime", item.PipeBreakTime),
                        ("source", "PipeBreakAnalysisInfo.PipeBraks")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "result", new[] { "datasetType", "datasetId", "table", "assetId", "size", "pipeBreakTime", "source" }), rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves definition, parameters and result tables for a named water calibration dataset,
        /// with the same contract as the other named-dataset readers.
        /// </summary>
        private static bool TryReadWaterCalibration(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor,
            string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            string datasetId;
            if (!RequireDatasetId(request, descriptor, "Water Calibration", out datasetId, out reason))
                return true;

            var service = CyneTra.Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetWaterCalibrationInfo(datasetId);
            if (info == null)
            {
                reason = $"No Water Calibration dataset named '{datasetId}' is available.";
                return true;
            }

            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                // The definition row repeats the scalar settings and counts each of the five
                // collections, using 0 for any that is null.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("name", info.Name), ("description", info.Description), ("parameter", info.Parameter),
                        ("assetId", info.AssetID), ("activePipeGroup", info.ActivePipeGroup), ("pumpValue", info.PumpValue),
                        ("valveValue", info.ValveValue), ("pipeGroupField", info.PipeGroupField), ("autoRun", info.AutoRun),
                        ("pumpGroupCount", info.PumpGroups?.Count ?? 0), ("valveGroupCount", info.ValveGroups?.Count ?? 0),
                        ("pipeGroupCount", info.PipeGroups?.Count ?? 0), ("roughnessGroupCount", info.RoughnessGroups?.Count ?? 0),
                        ("optimizeItemCount", info.OptimizeItems?.Count ?? 0), ("source", "AssetService.GetWaterCalibrationInfo"))
                };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "definition", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "parameters", StringComparison.OrdinalIgnoreCase))
            {
                // Pump, valve, pipe and roughness groups are merged into one table with a shared
                // 13-column layout. Columns a group kind lacks are set to null so every row has
                // the same keys, and parameterType tells the kinds apart.
                var rows = new List<IReadOnlyDictionary<string, object>>();
                // Rows are appended in a fixed order: pumps, then valves, then pipes, then
                // roughness groups. For example, 2 pump groups and 3 roughness groups with no
                // valves or pipes give 5 rows, the pump rows first.
                rows.AddRange((info.PumpGroups ?? new List<CyneTra.Core.Calibration.PumpGroup>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("parameterType", "pump"),
                    ("assetId", item.AssetId), ("group", null), ("roughness", null), ("min", null), ("max", null),
                    ("calibratedRoughness", null), ("noChange", null), ("index", null), ("source", "WaterCalibrationInfo.PumpGroups"))));
                rows.AddRange((info.ValveGroups ?? new List<CyneTra.Core.Calibration.ValveGroup>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("parameterType", "valve"),
                    ("assetId", item.AssetId), ("group", null), ("roughness", null), ("min", null), ("max", null),
                    ("calibratedRoughness", null), ("noChange", null), ("index", null), ("source", "WaterCalibrationInfo.ValveGroups"))));
                // Pipe groups are the only asset-based kind that also fills group.
                rows.AddRange((info.PipeGroups ?? new List<CyneTra.Core.Calibration.PipeGroup>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("parameterType", "pipe"),
                    ("assetId", item.AssetId), ("group", item.Group), ("roughness", null), ("min", null), ("max", null),
                    ("calibratedRoughness", null), ("noChange", null), ("index", null), ("source", "WaterCalibrationInfo.PipeGroups"))));
                // Only roughness groups fill roughness, min, max, calibratedRoughness, noChange
                // and index, and they carry no assetId.
                rows.AddRange((info.RoughnessGroups ?? new List<CyneTra.Core.Calibration.RoughnessGroup>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("parameterType", "roughness"),
                    ("assetId", null), ("group", item.Group), ("roughness", item.Roughness), ("min", item.Min), ("max", item.Max),
                    ("calibratedRoughness", item.CalRoughness), ("noChange", item.NoChanges), ("index", item.Index), ("source", "WaterCalibrationInfo.RoughnessGroups"))));
                // This explicit field list must match the keys written by all four Select calls
                // above, including the null-valued ones.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "parameters", new[] { "datasetType", "datasetId", "table", "parameterType", "assetId", "group", "roughness", "min", "max", "calibratedRoughness", "noChange", "index", "source" }),
                    rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Each optimize item becomes one row naming its parameter and asset, and a null
                // list yields no rows.
                var rows = (info.OptimizeItems ?? new List<CyneTra.Core.Calibration.WaterOptimizeItem>())
                    .Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table),
                        ("parameter", item.Parameter), ("assetId", item.AssetID), ("source", "WaterCalibrationInfo.OptimizeItems")))
                    .ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "result", new[] { "datasetType", "datasetId", "table", "parameter", "assetId", "source" }),
                    rows);
                return true;
            }

            return false;
        }
    }
}
