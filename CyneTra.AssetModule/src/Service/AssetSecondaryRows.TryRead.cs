/*
 * Routes a request for rows of a secondary asset dataset to a reader chosen by the dataset
 * descriptor, and turns two of those datasets into flat rows. TryRead tests the descriptor against
 * each known dataset in a fixed order and hands off to the first match. The two readers shown set
 * both outputs and return true once the dataset is recognised, even when no data can be produced.
 * They return false only for an unknown table name. The conduit-capacity reader draws on the asset
 * service's registration info, and the outage-bypass reader draws on its pipe-outage info. Both
 * build rows with Row, keyed by column name, and pair them with a field list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Returns false with both outputs null when the descriptor matches none of the checks
        /// below; otherwise the result and outputs are whatever the matching reader produces.
        /// Because the first matching check wins, reordering them only matters if one descriptor
        /// could satisfy two checks.
        /// </summary>
        internal static bool TryRead(
            AssetSecondaryRowsRequest request,
            AssetSecondarySourceContext context,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            // Out parameters must be assigned on every path, so both start as null and stay null
            // if nothing matches.
            read = null;
            reason = null;

            if (IsDataset(descriptor, ConduitCapacityDataset))
            {
                return TryReadConduitCapacity(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, DesignHglDataset))
            {
                return TryReadDesignHgl(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, RdiiCalibrationDataset))
            {
                return TryReadRdiiCalibration(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, RdiiSensitivityDataset))
            {
                return TryReadRdiiSensitivity(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, SubcatchmentSensitivityDataset))
            {
                return TryReadSubcatchmentSensitivity(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, TemperatureModelingDataset))
            {
                return TryReadTemperatureModeling(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, OutageBypassDataset))
            {
                return TryReadOutageBypass(descriptor, table, out read, out reason);
            }

            // The 1D-2D modelling and 2D ponding descriptors are served by the same reader.
            if (IsDataset(descriptor, OneDTwoDModelingDataset) || IsDataset(descriptor, TwoDPondingDataset))
            {
                return TryReadTwoDModel(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, MsxDataset))
            {
                return TryReadMsx(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, UdfDataset))
            {
                return TryReadUdf(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, SurgeDataset))
            {
                return TryReadSurge(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, SystemSafetyFireFlowDataset))
            {
                return TryReadSystemSafetyFireFlow(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, FireFlowCapacityCurveDataset))
            {
                return TryReadFireFlowCapacityCurve(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, SystemHeadCurveDataset))
            {
                return TryReadSystemHeadCurve(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, PipeBreakDataset))
            {
                return TryReadPipeBreak(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, HydrantFlowCalibrationDataset))
            {
                return TryReadHydrantFlowCalibration(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, ValveReplacementPrioritizationDataset))
            {
                return TryReadValveReplacementPrioritization(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, ScadaDataManagerDataset))
            {
                return TryReadScadaDataManager(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, WaterCalibrationDataset))
            {
                return TryReadWaterCalibration(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, AtLiveDataset))
            {
                return TryReadAtLive(request, descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, PressureZoneAnalysisDataset))
            {
                return TryReadPressureZoneAnalysis(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, PipeCriticalityDataset))
            {
                return TryReadPipeCriticality(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, ValveCriticalityDataset))
            {
                return TryReadValveCriticality(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, WildfireDataset))
            {
                return TryReadWildfire(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, OutageDataset))
            {
                return TryReadOutage(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, PipeOutageDataset))
            {
                return TryReadPipeOutage(descriptor, table, out read, out reason);
            }

            if (IsDataset(descriptor, EarthquakeDataset))
            {
                return TryReadEarthquake(descriptor, table, out read, out reason);
            }

            // No dataset matched, so the caller receives false with null read and reason.
            return false;
        }

        /// <summary>
        /// Serves two tables, matched case-insensitively: "options" yields one summary row, and
        /// "records" yields one row per conduit capacity entry. Any other table name returns false.
        /// </summary>
        private static bool TryReadConduitCapacity(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;

            // The null-conditional chain makes info null whether the service instance or its
            // AssetRegInfo is missing.
            var info = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            // Returning true with a reason and no read tells the caller the dataset was recognised
            // but its source is unavailable, which is different from returning false for an
            // unhandled table.
            if (info == null)
            {
                reason = "AssetService.AssetRegInfo is not available.";
                return true;
            }

            // OrdinalIgnoreCase lets "Options" or "OPTIONS" match as well.
            if (string.Equals(table, "options", StringComparison.OrdinalIgnoreCase))
            {
                // capacityCount reports 0 when ConduitCapacities is null rather than throwing.
                List<IReadOnlyDictionary<string, object>> optionRows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        ("table", table),
                        ("maxDD", info.MaxDD),
                        ("capacityCount", info.ConduitCapacities?.Count ?? 0),
                        ("source", "AssetRegInfo.MaxDD / AssetRegInfo.ConduitCapacities"))
                };

                read = new AssetSecondaryRowsRead(descriptor.SourceName, ConduitCapacityOptionFields(descriptor.SourceName), optionRows);
                return true;
            }

            if (string.Equals(table, "records", StringComparison.OrdinalIgnoreCase))
            {
                // A null capacity list becomes an empty list, giving zero rows. seq comes from the
                // Select index plus one, so it is 1-based: the third entry gets seq 3. Each row
                // carries the entry's own MaxDD, as opposed to the single info.MaxDD in the
                // options row.
                List<IReadOnlyDictionary<string, object>> rows = (info.ConduitCapacities ?? new List<CyneTra.Editor.SWMM.ConduitCapacity>())
                    .Select((item, index) => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        ("table", table),
                        ("seq", index + 1),
                        ("maxDepth", item.MaxDepth),
                        ("maxDD", item.MaxDD),
                        ("source", "AssetRegInfo.ConduitCapacities")))
                    .ToList();

                // The record field metadata comes from ConduitCapacityRecordFields rather than
                // from the row keys, so it is defined separately from the columns built above.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, ConduitCapacityRecordFields(descriptor.SourceName), rows);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the pipe-outage info from the asset service. The "configuration" table gives a
        /// single row of outage settings, and the "result" table gives one row per outage pipe.
        /// Other table names return false.
        /// </summary>
        private static bool TryReadOutageBypass(AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;

            var service = CyneTra.Application.AssetService.GetInstance();
            // A missing service and missing outage info are reported as two separate reasons. Both
            // return true with no read.
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            var info = service.GetPipeOutageInfo();
            if (info == null)
            {
                // The message is built from the descriptor's DisplayName, so it names whichever
                // dataset was requested.
                reason = "No " + descriptor.DisplayName + " dataset is available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // outagePipeCount falls back to 0 when OutagePipes is null.
                List<IReadOnlyDictionary<string, object>> rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        ("table", table),
                        ("tankSelection", info.TankSelection),
                        ("tankSelectionID", info.TankSelectionID),
                        ("nodeSelection", info.NodeSelection),
                        ("nodeSelectionID", info.NodeSelectionID),
                        ("pipeSelectionID", info.PipeSelectionID),
                        ("minPressure", info.MinPressure),
                        ("outageTime", info.OutageTime),
                        ("duration", info.Duration),
                        ("outagePipeCount", info.OutagePipes?.Count ?? 0),
                        ("source", "AssetService.GetPipeOutageInfo"))
                };

                // The field names are taken from the keys of the single row built above, so the
                // field list always matches its columns. rows[0] exists because the list literal
                // holds exactly one row.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // A null OutagePipes list yields an empty result instead of an exception.
                List<IReadOnlyDictionary<string, object>> rows = (info.OutagePipes ?? new List<CyneTra.Core.Info.OutagePipeInfo>())
                    .Select(item => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        ("table", table),
                        ("assetId", item.AssetID),
                        ("emptyTanks", item.EmptyTanks),
                        ("emptyTankIds", item.EmptyTankIDs),
                        ("lowPressureJunctions", item.LowPressNode),
                        ("criticalNodeId", item.CriticalNodeID),
                        ("criticalPressure", item.CriticalPressure),
                        ("source", "PipeOutageInfo.OutagePipes")))
                    .ToList();

                // The field names are listed explicitly because the result may hold no rows to
                // take keys from. The list repeats the keys passed to Row above, so a column added
                // or renamed there must be changed here too.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "assetId", "emptyTanks", "emptyTankIds", "lowPressureJunctions", "criticalNodeId", "criticalPressure", "source"), rows);
                return true;
            }

            // An unrecognised table name returns false with both outputs null.
            return false;
        }
    }
}
