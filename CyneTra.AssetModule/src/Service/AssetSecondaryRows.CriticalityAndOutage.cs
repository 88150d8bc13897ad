/*
 * Reads already-computed valve criticality, wildfire group fire-flow and outage results from the
 * application's singleton services and reshapes them into rows of named values for a requested
 * table. Each reader compares the table name case-insensitively and returns false only when the
 * name is not one it recognises. Otherwise it returns true, with either a rows read or a reason
 * saying which source data was missing. Every row starts with datasetType, datasetId and table and
 * ends with a source label, and a field list that names the same columns is passed along with the
 * rows. The pipe outage reader first defers to the bypass outage reader and only then falls back
 * to pipe outage data for tank results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// Exposes already-computed Asset Valve Criticality, Wildfire and Outage result read models.
    /// </summary>
    internal static partial class AssetSecondaryRows
    {
        #region Valve criticality
        private static bool TryReadValveCriticality(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            // Both outputs start as null so that any path, including the false return for an
            // unknown table, leaves them in a defined state.
            read = null; reason = null;
            var service = CyneTra.Application.AssetService.GetInstance();
            // A missing service or dataset returns true with a reason before the table name is
            // checked, so even an unrecognised table reports the missing data instead of returning
            // false.
            if (service == null) { reason = "AssetService is not available."; return true; }
            var data = service.GetValveCriticalityInfo();
            if (data == null) { reason = "No Valve Criticality dataset is available."; return true; }
            string datasetId = descriptor.DefaultDatasetId;
            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                var option = data.BreakConsequenceOption;
                // A single summary row is built. A null pound, valve or pipe list counts as 0, and
                // a null break consequence option turns every option column into null instead of
                // throwing.
                var rows = new List<IReadOnlyDictionary<string, object>> { Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("poundCount", (object)data.PoundInfos?.Count ?? 0), ("valveCount", (object)data.ValvePoundInfos?.Count ?? 0),
                    ("pipeCount", (object)data.PipePoundInfos?.Count ?? 0), ("assessDisconnected", option?.AssessDisconnected), ("excludeLowPressurePipes", option?.ExcludeLowPressurePipes), ("minPressure", option?.MinPressure), ("maxVelocity", option?.MaxVelocoty), ("maxHeadlossPer1000", option?.MinUnitHeadloss), ("demandPerCapita", option?.DemandPerCapital),
                    ("computeIdle", option?.ComputeIdle), ("time", option?.Time), ("source", "AssetService.GetValveCriticalityInfo")) };
                // The field list is taken from the row's own keys, so adding or renaming a column
                // in the row above also changes the field list.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "pounds", StringComparison.OrdinalIgnoreCase))
            {
                // One row is built per pound, and a null pound list gives an empty row list rather
                // than an exception.
                var rows = (data.PoundInfos ?? new List<PoundInfo>()).Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("poundId", item.PoundID), ("pipeCount", item.PipeCount), ("pipeLength", item.PipeLength), ("valves", item.Valves),
                    ("valveCount", item.ValveCount), ("customerCount", item.CustomerCount), ("serviceDisrupted", item.ServiceDisrupted), ("resilience", item.Resilience), ("lowPressureNodes", item.LowPressureNode), ("lowPressureDemand", item.LowPresDmd),
                    ("highVelocityPipes", item.HighVelocityPipe), ("highHeadlossPipes", item.HighHeadlossPipe), ("waterServiceAvailability", item.ServAvail), ("impactedDemand", item.ImpactedDmd), ("impactedJunctions", item.ImpactedJunctions),
                    ("impactedPopulation", item.ImpactedPopulation), ("source", "ValveCriticalityInfo.PoundInfos"))).ToList();
                // With no pounds there is no first row to take keys from, so the field list drops
                // to the four shared columns and the per-pound columns are left out.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "pounds", rows.FirstOrDefault()?.Keys.ToArray() ?? new[] { "datasetType", "datasetId", "table", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "valves", StringComparison.OrdinalIgnoreCase))
            {
                var rows = data.GetValvePondInfoList().Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetID), ("pounds", item.Pounds), ("pipeCount", item.PipeCount), ("pipeLength", item.PipeLength), ("customerCount", item.CustomerCount), ("source", "ValveCriticalityInfo.ValvePoundInfos"))).ToList();
                // Unlike pounds, the valve and pipe field lists are written out, so all columns
                // are declared even when the list is empty.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "valves", "datasetType", "datasetId", "table", "assetId", "pounds", "pipeCount", "pipeLength", "customerCount", "source"), rows);
                return true;
            }

            if (string.Equals(table, "pipes", StringComparison.OrdinalIgnoreCase))
            {
                // One row is built per pipe from the pipe list that the dataset returns, and each
                // row carries the pound the pipe belongs to.
                var rows = data.GetPipePondInfoList().Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetID), ("poundId", item.PoundID), ("connectedCustomers", item.ConnectedCustomers), ("source", "ValveCriticalityInfo.PipePoundInfos"))).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "pipes", "datasetType", "datasetId", "table", "assetId", "poundId", "connectedCustomers", "source"), rows);
                return true;
            }
            if (string.Equals(table, "customers", StringComparison.OrdinalIgnoreCase))
            {
                var rows = new List<IReadOnlyDictionary<string, object>>();
                // Rows are grouped by pound, and within each pound the isolated rows come before
                // the low-pressure rows. For example, two pounds give isolated(A), lowPressure(A),
                // isolated(B), lowPressure(B).
                foreach (var item in data.PoundInfos ?? new List<PoundInfo>())
                {
                    rows.AddRange(CustomerRows(descriptor, datasetId, table, item.PoundID, "isolated", item.CatCustomers, "PoundInfo.CatCustomers"));
                    rows.AddRange(CustomerRows(descriptor, datasetId, table, item.PoundID, "lowPressure", item.LowPressureCustomers, "PoundInfo.LowPressureCustomers"));
                }
                // The customer columns are declared here and must match what the customer row
                // builder puts into each row.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "customers", "datasetType", "datasetId", "table", "poundId", "impactType", "customerType", "count", "source"), rows);
                return true;
            }
            // Reaching this point means the dataset was present but the table name matched none of
            // the five branches.
            return false;
        }

        private static bool TryReadWildfire(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null; reason = null;
            var asset = CyneTra.Application.AssetService.GetInstance();
            var model = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
            // Both the asset registry and the model are needed up front, because the group result
            // path depends on the active scenario and the configuration comes from the model.
            if (asset?.AssetRegInfo == null || model == null) { reason = "AssetService.AssetRegInfo and ModelService.ModelInfo are required for Wildfire reads."; return true; }
            string datasetId = descriptor.DefaultDatasetId;
            // The group results file is read before the table branch, so even a configuration read
            // loads it. A null read becomes an empty list, so groupCount then reports 0.
            var groupDemands = GroupFFDemand.ReadData(asset.GetModelGroupFFOutputPath(asset.AssetRegInfo.ActiveScenario)) ?? new List<GroupFFDemand>();
            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                var option = model.FireflowOption;
                var rows = new List<IReadOnlyDictionary<string, object>> { Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("defaultGroupDemand", option?.DefaultGroupDmd), ("defaultGroupPattern", option?.DefaultGroupPtn), ("defaultGroupDistance", option?.DefaultGroupDist), ("calculateAvailableFlow", option?.CalGroupAvaiFlow), ("groupCount", groupDemands.Count), ("source", "WaterModelInfo.FireflowOption / GroupFireflowResult.json")) };
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }
            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // One row is built per fire-flow group. The hydrant series counts fall back to 0
                // when a result list is null, so groups without series data still produce a row.
                var rows = groupDemands.Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("groupNo", item.No), ("hydrant1", item.AssetId), ("hydrant2", item.AssetId2), ("demand", item.Demand), ("pattern", item.Pattern), ("minPressure", item.MinPressure), ("availableFireFlow", item.AvailFF), ("hydrant1SeriesCount", item.Result1?.Count ?? 0), ("hydrant2SeriesCount", item.Result2?.Count ?? 0), ("source", "GroupFireflowResult.json"))).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "groupNo", "hydrant1", "hydrant2", "demand", "pattern", "minPressure", "availableFireFlow", "hydrant1SeriesCount", "hydrant2SeriesCount", "source"), rows);
                return true;
            }
            if (string.Equals(table, "hydrant1Series", StringComparison.OrdinalIgnoreCase) || string.Equals(table, "hydrant2Series", StringComparison.OrdinalIgnoreCase))
            {
                // The table name chooses which hydrant's asset and result series to use. For
                // example, "HYDRANT2SERIES" gives first = false, which selects AssetId2 and
                // Result2 and labels the rows "hydrant2".
                bool first = string.Equals(table, "hydrant1Series", StringComparison.OrdinalIgnoreCase);
                // Each group's series becomes its own rows, and SelectMany joins them into one
                // flat list in group order.
                var rows = groupDemands.SelectMany(item => SeriesRows(descriptor, datasetId, table, item.No, first ? "hydrant1" : "hydrant2", first ? item.AssetId : item.AssetId2, first ? item.Result1 : item.Result2, "GroupFFDemand.Result")).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, SeriesFields(descriptor.SourceName, table), rows);
                return true;
            }
            return false;
        }

        private static bool TryReadOutage(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null; reason = null;
            var asset = CyneTra.Application.AssetService.GetInstance();
            var assetReg = asset?.AssetRegInfo;
            var model = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
            // The asset registry and the model are both required. The registry supplies the outage
            // settings, and the model supplies the tank and junction results.
            if (assetReg == null || model == null) { reason = "AssetService.AssetRegInfo and ModelService.ModelInfo are required for Outage reads."; return true; }
            var info = assetReg.OutageInfo;
            if (info == null) { reason = "AssetRegInfo.OutageInfo is not available."; return true; }
            string datasetId = descriptor.DefaultDatasetId;
            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                var rows = new List<IReadOnlyDictionary<string, object>> { Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("nodeSelection", info.NodeSelection), ("nodeSelectionID", info.NodeSelectionID), ("pumpSelection", info.PumpSelection), ("pumpSelectionID", info.PumpSelectionID), ("minPressure", info.MinPressure), ("outageTime", info.OutageTime), ("duration", info.Duration), ("source", "AssetRegInfo.OutageInfo")) };
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }
            if (string.Equals(table, "tankResult", StringComparison.OrdinalIgnoreCase))
            {
                // Only tanks with at least one outage value set become rows, so tanks the outage
                // never reached are left out.
                var rows = (model.Tanks ?? new List<Tank>()).Where(item => item.OutageVol.HasValue || item.OutageEmpty.HasValue).Select(item => Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetId), ("outageSupply", item.OutageVol), ("outageEmptyTime", item.OutageEmpty), ("source", "WaterModelInfo.Tanks"))).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "tankResult", "datasetType", "datasetId", "table", "assetId", "outageSupply", "outageEmptyTime", "source"), rows);
                return true;
            }
            if (string.Equals(table, "summary", StringComparison.OrdinalIgnoreCase))
            {
                var junctions = model.Junctions ?? new List<Junction>();
                // Junctions are counted when their summary value at index 4 is below the
                // configured minimum pressure. For example, a minimum of 20 with values 15, 25 and
                // 18 gives 2.
                int lowPressureCount = junctions.Count(item => item.GetSummaryValue(4) < info.MinPressure);
                var tanks = model.Tanks ?? new List<Tank>();
                // Missing tank volumes count as 0, and tanks that never empty are skipped for the
                // first and last empty times. For example, volumes 120, null and 30 sum to 150.
                // First and last empty times are null when there are no tanks, because Min and Max
                // throw on an empty sequence.
                var rows = new List<IReadOnlyDictionary<string, object>> { Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("outageTime", info.OutageTime), ("duration", info.Duration), ("lowPressureJunctions", lowPressureCount), ("outageMinPressureTime", model.OutageMinPressTime), ("tankVolumeSupplied", tanks.Sum(item => item.OutageVol ?? 0)), ("firstEmptyTankTime", tanks.Count == 0 ? null : (object)tanks.Min(item => item.OutageEmpty)), ("lastEmptyTankTime", tanks.Count == 0 ? null : (object)tanks.Max(item => item.OutageEmpty)), ("source", "AssetRegInfo.OutageInfo / WaterModelInfo")) };
                // As in the configuration read, the summary field list is taken from the row's
                // keys so that the two stay in step.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "summary", rows[0].Keys.ToArray()), rows);
                return true;
            }
            return false;
        }

        private static bool TryReadPipeOutage(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            // If the bypass reader produced rows, its result is kept. For any other table, a true
            // return from the bypass reader is also kept even if it carries only a reason. Only a
            // tankResult read with no rows, or a false return, falls through to pipe outage data.
            if (TryReadOutageBypass(descriptor, table, out read, out reason) && (read != null || !string.Equals(table, "tankResult", StringComparison.OrdinalIgnoreCase))) return true;
            // The bypass attempt may have set read or reason, so both are cleared before the pipe
            // outage path assigns its own.
            read = null; reason = null;

            var data = CyneTra.Application.AssetService.GetInstance()?.GetPipeOutageInfo();
            // This check runs before the table test, so a missing dataset returns true with a
            // reason even for tables that this method would otherwise reject.
            if (data == null) { reason = "No Pipe Outage dataset is available."; return true; }
            if (string.Equals(table, "tankResult", StringComparison.OrdinalIgnoreCase))
            {
                // Each outage pipe's tanks are flattened into one row per pipe and tank pair, and
                // a null tank list contributes nothing. For example, two pipes with three tanks
                // and no tanks give three rows, all carrying the first pipe's id.
                var rows = (data.OutagePipes ?? new List<CyneTra.Core.Info.OutagePipeInfo>()).SelectMany(pipe => (pipe.GetOutageTanks() ?? new List<CyneTra.Core.Info.TankOutageInfo>()).Select(tank => Row(("datasetType", descriptor.DatasetType), ("datasetId", descriptor.DefaultDatasetId), ("table", table), ("pipeId", pipe.AssetID), ("tankId", tank.AssetId), ("outageSupply", tank.OutageVol), ("outageEmptyTime", tank.OutageEmpty), ("preLevel", tank.PreLevel), ("postLevel", tank.PostLevel), ("empty", tank.Empty), ("source", "PipeOutageInfo.OutagePipes.OutageTankDict")))).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "tankResult", "datasetType", "datasetId", "table", "pipeId", "tankId", "outageSupply", "outageEmptyTime", "preLevel", "postLevel", "empty", "source"), rows);
                return true;
            }
            // Only tankResult is served from pipe outage data, so any other table not already
            // handled by the bypass reader returns false here.
            return false;
        }

        #endregion
    }
}
