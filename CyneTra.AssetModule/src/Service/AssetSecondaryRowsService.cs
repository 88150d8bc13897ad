/*
 * Turns one named UDF zone or Surge dataset, fetched from the AssetService singleton, into flat
 * report rows for a single requested table. Each reader resolves the dataset id, then the service,
 * then the dataset, and only after those succeed does it look at the table name. Each table branch
 * pairs a row list with a field list from PropertyFields inside an AssetSecondaryRowsRead. Both
 * readers return false only when the table name matches none of their branches; a missing id,
 * service or dataset still returns true, with read left null and reason set. Null collections on
 * the source objects are replaced by empty lists, so those cases give empty row sets rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service { 
    
    using CyneTra.Core.UDF;
    using CyneTra.Core.Water.Surge;

    /// <summary>Internal helper methods for AssetService secondary dataset reports.</summary>
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Returns true when the request was handled, either with read filled or with reason
        /// explaining why not, and false only when the zone exists but the table is not one of
        /// zone, sequence, hydrants, valves, pipes or result. Table names are matched
        /// case-insensitively.
        /// </summary>
        private static bool TryReadUdf(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            // Both outs start null so that each exit path leaves a defined value; a successful
            // branch sets only read, and a failed lookup sets only reason.
            read = null;
            reason = null;
            string datasetId;
            // When the id cannot be resolved, this branch is empty on purpose, so control falls
            // through to the final return true with read still null and reason holding whatever
            // RequireDatasetId wrote.
            if (!RequireDatasetId(request, descriptor, "UDF", out datasetId, out reason))
            {
            }
            else
            {
                var service = Application.AssetService.GetInstance();
                // A missing service is reported as handled, not as an unknown table, so the caller
                // sees the reason instead of trying another reader.
                if (service == null)
                {
                    reason = "AssetService is not available.";
                }
                else
                {
                    var zone = service.GetUDFZoneInfo(datasetId);
                    // The zone is checked before the table name, so an unrecognised table on a
                    // missing zone yields true with this reason rather than false.
                    if (zone == null)
                    {
                        reason = "No UDF zone named '" + datasetId + "' is available.";
                    }
                    else if (string.Equals(table, "zone", StringComparison.OrdinalIgnoreCase))
                    {
                        // The zone table is always exactly one summary row. sequenceCount falls
                        // back to 0 when Sequences is null, and the enum is stored as its name
                        // text.
                        var rows = new List<IReadOnlyDictionary<string, object>>
                        {
                            Row(
                                ("datasetType", descriptor.DatasetType),
                                ("datasetId", datasetId),
                                ("table", table),
                                ("name", zone.Name),
                                ("description", zone.Description),
                                ("hydrantOperationMethod", zone.HydrantOperationMethod.ToString()),
                                ("minVelocity", zone.MinVel),
                                ("maxSystemVelocity", zone.MaxSysVel),
                                ("maxVolume", zone.MaxVol),
                                ("maxLength", zone.MaxLen),
                                ("minResidualPressure", zone.MinResPress),
                                ("minSystemPressure", zone.MinSysPress),
                                ("minShearStress", zone.MinShearStress),
                                ("savedSelection", zone.SavedSelection),
                                ("closedZoneValves", zone.ClosedZoneValves),
                                ("sequenceCount", zone.Sequences?.Count ?? 0),
                                ("source", "AssetService.GetUDFZoneInfo"))
                        };
                        // The field list is taken from the row's own keys, so adding a tuple to
                        // the Row call above also adds the field without a second edit.
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "zone", rows[0].Keys.ToArray()), rows);
                    }
                    else if (string.Equals(table, "sequence", StringComparison.OrdinalIgnoreCase))
                    {
                        // One row per sequence, in the list's own order; a null Sequences list
                        // gives zero rows but still a read with the full schema.
                        var rows = (zone.Sequences ?? new List<UDFSequenceInfo>()).Select(item => Row(
                            ("datasetType", descriptor.DatasetType),
                            ("datasetId", datasetId),
                            ("table", table),
                            ("order", item.Order),
                            ("name", item.Name),
                            ("description", item.Description),
                            ("flushDate", item.FlushDate),
                            ("startTime", item.StartTime),
                            ("flushDuration", item.FlushDuration.ToString()),
                            ("turnOvers", item.TurnOvers),
                            ("minutes", item.Minutes),
                            ("primaryHydrant", item.PrimaryHydrant),
                            ("secondaryHydrant", item.SecondaryHydrant),
                            ("status", item.Status.ToString()),
                            ("message", item.Message),
                            ("sourceNode", item.SourceNode),
                            ("pipeCount", item.FlushPipes?.Count ?? 0),
                            ("valveCount", item.Valves?.Count ?? 0),
                            ("waterQualityCount", item.WaterQualities?.Count ?? 0),
                            ("comments", item.Comments),
                            ("source", "UDFZoneInfo.Sequences"))).ToList();
                        // Unlike the zone branch, this field list is written out by hand and must
                        // be kept in step with the keys passed to Row above. The three child
                        // counts use 0 when their list is null.
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "sequence", "datasetType", "datasetId", "table", "order", "name", "description", "flushDate", "startTime", "flushDuration", "turnOvers", "minutes", "primaryHydrant", "secondaryHydrant", "status", "message", "sourceNode", "pipeCount", "valveCount", "waterQualityCount", "comments", "source"), rows);
                    }
                    else if (string.Equals(table, "hydrants", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each sequence yields a primary and a secondary row, and any row whose
                        // assetId is null or whitespace is dropped. For example, three sequences
                        // where one lacks a secondary hydrant give 3 × 2 − 1 = 5 rows. The filter
                        // indexes row["assetId"], so that key must stay in both Row calls.
                        var rows = (zone.Sequences ?? new List<UDFSequenceInfo>()).SelectMany(seq => new[]
                        {
                            Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("sequence", seq.Name), ("hydrantRole", "primary"), ("assetId", seq.PrimaryHydrant), ("source", "UDFSequenceInfo.PrimaryHydrant")),
                            Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("sequence", seq.Name), ("hydrantRole", "secondary"), ("assetId", seq.SecondaryHydrant), ("source", "UDFSequenceInfo.SecondaryHydrant"))
                        }.Where(row => !string.IsNullOrWhiteSpace(row["assetId"]?.ToString()))).ToList();
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "hydrants", "datasetType", "datasetId", "table", "sequence", "hydrantRole", "assetId", "source"), rows);
                    }
                    else if (string.Equals(table, "valves", StringComparison.OrdinalIgnoreCase))
                    {
                        // Valves are flattened across all sequences, with the sequence name
                        // carried on each row so it can be traced back. A sequence with a null
                        // Valves list adds nothing.
                        var rows = (zone.Sequences ?? new List<UDFSequenceInfo>()).SelectMany(seq => (seq.Valves ?? new List<UDFValveStatus>()).Select(item => Row(
                            ("datasetType", descriptor.DatasetType),
                            ("datasetId", datasetId),
                            ("table", table),
                            ("sequence", seq.Name),
                            ("assetId", item.AssetId),
                            ("status", item.Status.ToString()),
                            ("source", "UDFSequenceInfo.Valves")))).ToList();
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "valves", "datasetType", "datasetId", "table", "sequence", "assetId", "status", "source"), rows);
                    }
                    else if (string.Equals(table, "pipes", StringComparison.OrdinalIgnoreCase))
                    {
                        // FlushPipes holds plain strings, so each string becomes the assetId
                        // directly; null lists contribute no rows.
                        var rows = (zone.Sequences ?? new List<UDFSequenceInfo>()).SelectMany(seq => (seq.FlushPipes ?? new List<string>()).Select(item => Row(
                            ("datasetType", descriptor.DatasetType),
                            ("datasetId", datasetId),
                            ("table", table),
                            ("sequence", seq.Name),
                            ("assetId", item),
                            ("source", "UDFSequenceInfo.FlushPipes")))).ToList();
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "pipes", "datasetType", "datasetId", "table", "sequence", "assetId", "source"), rows);
                    }
                    else if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
                    {
                        // The result table is built by looping rather than by a single query,
                        // because it makes one extra service call per sequence.
                        var rows = new List<IReadOnlyDictionary<string, object>>();
                        foreach (var seq in zone.Sequences ?? new List<UDFSequenceInfo>())
                        {
                            // A null result for a sequence is tolerated; the null-conditional
                            // access below turns it into empty pipe and junction lists.
                            var result = service.GetUDFSequenceResult(datasetId, seq.Name);
                            // Pipe and junction rows share one schema: pipe rows fill velocity,
                            // flow, stress and group and set the pressure columns to null. Within
                            // each sequence all pipe rows come before its junction rows.
                            rows.AddRange((result?.PipeResults ?? new List<UDFPipeResult>()).Select(item => Row(
                                ("datasetType", descriptor.DatasetType),
                                ("datasetId", datasetId),
                                ("table", table),
                                ("sequence", seq.Name),
                                ("assetType", "pipe"),
                                ("assetId", item.AssetId),
                                ("velocity", item.Velocity),
                                ("flow", item.Flow),
                                ("stress", item.Stress),
                                ("group", item.Group),
                                ("pressure", null),
                                ("pressureChange", null),
                                ("source", "UDFSequenceResult.PipeResults"))));
                            // Junction rows carry the opposite columns, with Diff reported under
                            // the name pressureChange.
                            rows.AddRange((result?.JunctionResults ?? new List<UDFJunctionResult>()).Select(item => Row(
                                ("datasetType", descriptor.DatasetType),
                                ("datasetId", datasetId),
                                ("table", table),
                                ("sequence", seq.Name),
                                ("assetType", "junction"),
                                ("assetId", item.AssetId),
                                ("velocity", null),
                                ("flow", null),
                                ("stress", null),
                                ("group", null),
                                ("pressure", item.Pressure),
                                ("pressureChange", item.Diff),
                                ("source", "UDFSequenceResult.JunctionResults"))));
                        }
                        // This field list must match the union of keys used by both row shapes
                        // above.
                        read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "sequence", "assetType", "assetId", "velocity", "flow", "stress", "group", "pressure", "pressureChange", "source"), rows);
                    }
                    else
                    {
                        // Only reached when the zone was found but the table name matched no
                        // branch; read and reason are both still null.
                        return false;
                    }
                }
            }

            // Reached after a successful branch or after any failed lookup, so true alone does not
            // mean read is set.
            return true;
        }
        
        /// <summary>
        /// Follows the same contract as TryReadUdf, true when handled with read or reason set and
        /// false for an unrecognised table, but exits early instead of nesting. Its tables are
        /// configuration, devices, operations, scenarios and result.
        /// </summary>
        private static bool TryReadSurge(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            read = null;
            reason = null;
            string datasetId;
            // Unlike the UDF reader, this failure returns immediately, with reason coming from
            // RequireDatasetId.
            if (!RequireDatasetId(request, descriptor, "Surge", out datasetId, out reason))
            {
                return true;
            }

            var service = Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            // As in the UDF reader, a missing dataset is reported before the table name is
            // examined.
            var info = service.GetSurgeModelInfo(datasetId);
            if (info == null)
            {
                reason = "No Surge dataset named '" + datasetId + "' is available.";
                return true;
            }

            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                // Options may be null; each option?. access then yields null, including the enum
                // values, since the null check also skips the ToString call.
                var option = info.Options;
                // One configuration row; the five collection counts fall back to 0 when their list
                // is null.
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("name", info.Name),
                        ("description", info.Description),
                        ("pipeWaveSpeed", option?.PipeWaveSpeed),
                        ("cavitationHead", option?.CavitationHead),
                        ("airCompressible", option?.AirCompressible),
                        ("minPipeLength", option?.MinPipeLength),
                        ("valveLoss", option?.ValveLoss),
                        ("curveMethod", option?.CurveMethod.ToString()),
                        ("pumpCurveFunction", option?.PumpCurveFunction.ToString()),
                        ("start", option?.Start),
                        ("duration", option?.Duration),
                        ("maxTimeStep", option?.MaxTimeStep),
                        ("intrusion", option?.Intrusion),
                        ("operationCount", info.OperationChanges?.Count ?? 0),
                        ("pipeWaveSpeedCount", info.PipeWaveSpeeds?.Count ?? 0),
                        ("tankCount", info.SurgeTanks?.Count ?? 0),
                        ("valveCount", info.SurgeValves?.Count ?? 0),
                        ("leakCount", info.SurgeLeaks?.Count ?? 0),
                        ("source", "AssetService.GetSurgeModelInfo"))
                };
                // The field list comes from the row's keys, so it follows the Row call
                // automatically.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
            }
            else if (string.Equals(table, "devices", StringComparison.OrdinalIgnoreCase))
            {
                // The rows join four device lists in a fixed order: pipe wave speeds, leaks,
                // tanks, then valves. Columns a device type lacks are set to null so that all rows
                // share one schema. Tank and valve ids are read through GetPropertyValue by the
                // name "AssetID" rather than by direct member access.
                var rows = (info.PipeWaveSpeeds ?? new List<PipeWaveSpeed>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("deviceType", "pipeWaveSpeed"),
                    ("assetId", item.AssetID),
                    ("speed", item.Speed),
                    ("size", null),
                    ("delayTime", null),
                    ("source", "SurgeModelInfo.PipeWaveSpeeds")))
                    .Concat((info.SurgeLeaks ?? new List<SurgeLeak>()).Select(item => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("deviceType", "leak"),
                        ("assetId", item.AssetID),
                        ("speed", null),
                        ("size", item.Size),
                        ("delayTime", item.DelayTime),
                        ("source", "SurgeModelInfo.SurgeLeaks"))))
                    .Concat((info.SurgeTanks ?? new List<SurgeTank>()).Select(item => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("deviceType", "tank"),
                        ("assetId", GetPropertyValue(item, "AssetID")),
                        ("speed", null),
                        ("size", null),
                        ("delayTime", null),
                        ("source", "SurgeModelInfo.SurgeTanks"))))
                    .Concat((info.SurgeValves ?? new List<SurgeValve>()).Select(item => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("deviceType", "valve"),
                        ("assetId", GetPropertyValue(item, "AssetID")),
                        ("speed", null),
                        ("size", null),
                        ("delayTime", null),
                        ("source", "SurgeModelInfo.SurgeValves")))).ToList();
                // Hand-written field list; it must list every key used by the four Row shapes
                // above.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "devices", "datasetType", "datasetId", "table", "deviceType", "assetId", "speed", "size", "delayTime", "source"), rows);
            }
            else if (string.Equals(table, "operations", StringComparison.OrdinalIgnoreCase))
            {
                // One row per operation change. The three enum members are stored as their names,
                // and a null OperationChanges list gives zero rows.
                var rows = (info.OperationChanges ?? new List<SurgeOperationChange>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("active", item.Active),
                    ("type", item.Type.ToString()),
                    ("assetId", item.AssetID),
                    ("curveId", item.CurveID),
                    ("bypassInstalled", item.BypassInstalled),
                    ("bypassDiameter", item.BypassDiameter),
                    ("bypassLossCoeff", item.BypassLossCoeff),
                    ("cvInstalled", item.CVInstalled),
                    ("reopenCv", item.ReopenCV),
                    ("cvDiameter", item.CVDiameter),
                    ("cvCoeff", item.CVCoeff),
                    ("cvTime", item.CVTime),
                    ("valveType", item.ValveType.ToString()),
                    ("valveChangeType", item.ValveChangeType.ToString()),
                    ("pcvCurve", item.PCVCurve),
                    ("source", "SurgeModelInfo.OperationChanges"))).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "operations", "datasetType", "datasetId", "table", "active", "type", "assetId", "curveId", "bypassInstalled", "bypassDiameter", "bypassLossCoeff", "cvInstalled", "reopenCv", "cvDiameter", "cvCoeff", "cvTime", "valveType", "valveChangeType", "pcvCurve", "source"), rows);
            }
            else if (string.Equals(table, "scenarios", StringComparison.OrdinalIgnoreCase) || string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // Both table names are accepted but produce no rows, only a four-field schema, so
                // callers get an empty table instead of false.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "source"), new List<IReadOnlyDictionary<string, object>>());
            }
            else
            {
                // Only unrecognised table names on an existing dataset return false, leaving read
                // and reason null.
                return false;
            }

            return true;
        }
    }
}
