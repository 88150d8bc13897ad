/*
 * Turns configuration and result data held by the asset and model services into lists of keyed
 * rows, each list paired with a field descriptor, with one reader per analysis domain. Each reader
 * clears both outputs first. It returns true with a reason when a service or its data is missing,
 * and true with a read when it recognises the table name, compared case-insensitively. It returns
 * false when the table name is not one it handles. Rows are built with Row from name/value pairs,
 * and the field list handed to AssetSecondaryRowsRead has to name the same keys the rows carry.
 */
namespace CyneTra.AssetModule.Service;

using System;
using System.Collections.Generic;
using System.Linq;

using CyneTra.Core.Info;
using CyneTra.Core.Water;

/// <summary>
/// Read-only domain helpers that map existing service configuration and result lists to keyed rows.
/// </summary>
internal static partial class AssetSecondaryRows
{
    /// <summary>
    /// Reads Valve Replacement Prioritization configuration and valve/pipe consequence results.
    /// </summary>
    private static Boolean TryReadValveReplacementPrioritization(
        AssetSecondaryDatasetDescriptor descriptor,
        String table,
        out AssetSecondaryRowsRead? read,
        out String? reason)
    {
        // Both outputs are set before any return, so every path leaves them defined. A caller can
        // tell a data gap (true plus reason) apart from a completed read (true plus read) and an
        // unknown table (false).
        read = null;
        reason = null;

        // The service check comes before the table check. When the service is missing, even an
        // unknown table name returns true with a reason rather than false.
        var assetService = CyneTra.Application.AssetService.GetInstance();
        if (assetService is null)
        {
            reason = "AssetService is not available.";
            return true;
        }

        // A null info is reported as a reason; the result lists themselves may still be empty,
        // which gives zero rows.
        var info = assetService.GetValvePrioritizationInfo();
        if (info is null)
        {
            reason = "No Valve Replacement Prioritization dataset is available.";
            return true;
        }

        // The configuration table is a single summary row. The two counts fall back to 0 when the
        // consequence lists are null, so the row never carries a null count.
        if (String.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
        {
            var rows = new List<IReadOnlyDictionary<String, Object?>>
            {
                Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", descriptor.DefaultDatasetId),
                    (nameof(table), table),
                    ("valveConsequenceCount", info.ValveConsequences?.Count ?? 0),
                    ("pipeConsequenceCount", info.PipeConsequences?.Count ?? 0),
                    ("source", "AssetService.GetValvePrioritizationInfo"))
            };
            // The field names are taken from the summary row's own keys, so the descriptor and the
            // row cannot list different columns.
            read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
            return true;
        }

        // Only "configuration" and "result" are handled; any other name returns false with both
        // outputs still null.
        if (!String.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            return false;

        // Valve and pipe consequences are merged into one table, with valve rows first. Every row
        // carries the full union of columns and sets the other asset type's columns to null, so
        // all rows share one key set. For example, a valve row fills closedPipe and leaves
        // pondPipeCount null, while a pipe row does the reverse. Pipe list counts fall back to 0
        // when PondPipes or IsolatedValves is null.
        var resultRows = info.GetValveConsequenceList()
            .Select(item => Row(
                ("datasetType", descriptor.DatasetType),
                ("datasetId", descriptor.DefaultDatasetId),
                ("table", table),
                ("assetType", "valve"),
                ("assetId", item.AssetID),
                ("closedPipe", item.ClosedPipe),
                ("affectedCustomers", item.AffectedCustomers),
                ("consequence", item.Consequence),
                ("pondPipeCount", null),
                ("isolatedValveCount", null),
                ("connectedCustomers", null),
                ("pondAffected", null),
                ("source", "ValvePrioritizationInfo.ValveConsequences")))
            .Concat(info.GetPipeConsequenceList()
                .Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", descriptor.DefaultDatasetId),
                    ("table", table),
                    ("assetType", "pipe"),
                    ("assetId", item.AssetID),
                    ("closedPipe", null),
                    ("affectedCustomers", null),
                    ("consequence", null),
                    ("pondPipeCount", item.PondPipes?.Count ?? 0),
                    ("isolatedValveCount", item.IsolatedValves?.Count ?? 0),
                    ("connectedCustomers", item.ConnectedCustomers),
                    ("pondAffected", item.PondAffected),
                    ("source", "ValvePrioritizationInfo.PipeConsequences"))))
            .ToList();

        // This explicit list of 13 names has to match the 13 keys each result row is built with. A
        // column added to either lambda above needs adding here too.
        read = new AssetSecondaryRowsRead(descriptor.SourceName,
            PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "assetType", "assetId",
                "closedPipe", "affectedCustomers",
                "consequence", "pondPipeCount", "isolatedValveCount",
                "connectedCustomers", "pondAffected", "source"),
            resultRows);
        return true;
    }

    /// <summary>
    /// Reads SCADA configured datasources and asset mappings through the asset service.
    /// </summary>
    private static Boolean TryReadScadaDataManager(
        AssetSecondaryDatasetDescriptor descriptor,
        String table,
        out AssetSecondaryRowsRead? read,
        out String? reason)
    {
        read = null;
        reason = null;

        var assetService = CyneTra.Application.AssetService.GetInstance();
        if (assetService is null)
        {
            reason = "AssetService is not available.";
            return true;
        }

        // A null list is reported as unavailable, but an empty list is a valid read that yields
        // zero rows.
        var sources = assetService.GetTelemetryDatasources();
        if (sources is null)
        {
            reason = "Telemetry data sources are not available.";
            return true;
        }

        // Produces one row per configured datasource. The enum DataType is rendered through
        // ToString, and telemetryCount falls back to 0 when Settings or its TelemetryInfos list is
        // null.
        if (String.Equals(table, "sources", StringComparison.OrdinalIgnoreCase))
        {
            var rows = sources.Select(item => Row(
                ("datasetType", descriptor.DatasetType),
                ("datasetId", descriptor.DefaultDatasetId),
                (nameof(table), table),
                ("parameter", item.Parameter),
                ("description", item.Description),
                ("dataType", item.DataType.ToString()),
                ("url", item.URL),
                ("assetIdField", item.AssetIDField),
                ("dateTimeField", item.DateTimeField),
                ("valueField", item.ValueField),
                ("query", item.Query),
                ("telemetryCount", item.Settings?.TelemetryInfos?.Count ?? 0),
                ("source", "AssetService.GetTelemetryDatasources"))).ToList();
            // These 13 names mirror the keys of each sources row in the same order; keep them in
            // step when columns change.
            read = new AssetSecondaryRowsRead(descriptor.SourceName,
                PropertyFields(descriptor.SourceName, "sources", "datasetType", "datasetId", "table", "parameter", "description", "dataType",
                    "url", "assetIdField", "dateTimeField", "valueField", "query", "telemetryCount", "source"), rows);
            return true;
        }

        // "mappings" and "telemetry" are handled alike and return the same rows. The table column
        // and the descriptor echo the name exactly as the caller passed it.
        if (String.Equals(table, "mappings", StringComparison.OrdinalIgnoreCase)
            || String.Equals(table, "telemetry", StringComparison.OrdinalIgnoreCase))
        {
            // The datasources are flattened into one row per TelemetryInfo, and each row copies
            // its parent source's Parameter. For example, two sources holding 3 and 0 infos give 3
            // rows. A source with null Settings or a null list adds no rows.
            var rows = sources.SelectMany(source => (source.Settings?.TelemetryInfos ?? new List<CyneTra.Core.Calibration.TelemetryInfo>())
                    .Select(item => Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        (nameof(table), table),
                        ("parameter", source.Parameter),
                        ("assetId", item.AssetID),
                        ("name", item.Name),
                        ("source", "TelemetryDataSourceInfo.Settings"))))
                .ToList();
            // The descriptor's table name is the requested string rather than a fixed literal,
            // unlike the sources branch.
            read = new AssetSecondaryRowsRead(descriptor.SourceName,
                PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "parameter", "assetId",
                    "name", "source"), rows);
            return true;
        }

        // Any other table name is not handled by this reader.
        return false;
    }

    /// <summary>
    /// Reads ATLive model configuration and live data mappings from the asset service.
    /// </summary>
    private static Boolean TryReadAtLive(
        AssetSecondaryRowsRequest request,
        AssetSecondaryDatasetDescriptor descriptor,
        String table,
        out AssetSecondaryRowsRead? read,
        out String? reason)
    {
        read = null;
        reason = null;

        // ATLive is the only reader here that needs an explicit dataset id. When RequireDatasetId
        // fails, its reason output is already set, and the method still returns true as a handled
        // read with no data.
        if (!RequireDatasetId(request, descriptor, "ATLive", out var datasetId, out reason))
            return true;

        var assetService = CyneTra.Application.AssetService.GetInstance();
        if (assetService is null)
        {
            reason = "AssetService is not available.";
            return true;
        }

        // The null-forgiving operator relies on RequireDatasetId having succeeded above, which is
        // the only way to reach this line.
        var live = assetService.GetLiveModelInfo(datasetId!);
        if (live is null)
        {
            // The message includes the requested id, so callers can see which name failed to
            // resolve.
            reason = $"No ATLive dataset named '{datasetId}' is available.";
            return true;
        }

        // A single row copies the live model settings. liveDataItemCount falls back to 0 when
        // LiveDataItems is null.
        if (String.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
        {
            var rows = new List<IReadOnlyDictionary<String, Object?>>
            {
                Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    (nameof(table), table),
                    ("name", live.Name),
                    ("description", live.Description),
                    ("parameter", live.Parameter),
                    ("assetId", live.AssetID),
                    ("liveRunInterval", live.LiveRunInterval),
                    ("stopOnError", live.StopOnError),
                    ("useHotstartFile", live.UseHotstartFile),
                    ("liveDataItemCount", live.LiveDataItems?.Count ?? 0),
                    ("source", "AssetService.GetLiveModelInfo"))
            };
            read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
            return true;
        }

        if (String.Equals(table, "telemetry", StringComparison.OrdinalIgnoreCase))
        {
            // Produces one row per live data item. A null item list is treated as empty and gives
            // zero rows.
            var rows = (live.LiveDataItems ?? new List<CyneTra.Core.Calibration.LiveDataItem>())
                .Select(item => Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    (nameof(table), table),
                    ("parameter", item.Parameter),
                    ("assetId", item.AssetID),
                    ("source", "LiveModelInfo.LiveDataItems")))
                .ToList();
            read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "telemetry", "datasetType", "datasetId", "table", "parameter", "assetId", "source"), rows);
            return true;
        }

        // The result table always returns a schema with no rows, so callers get the column list
        // without failing the read.
        if (String.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
        {
            read = new AssetSecondaryRowsRead(descriptor.SourceName,
                PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "source"), new List<IReadOnlyDictionary<String, Object?>>());
            return true;
        }

        // Tables other than configuration, telemetry and result return false.
        return false;
    }

    /// <summary>
    /// Reads Pressure Zone Analysis configuration and zone mappings.
    /// </summary>
    private static Boolean TryReadPressureZoneAnalysis(
        AssetSecondaryDatasetDescriptor descriptor,
        String table,
        out AssetSecondaryRowsRead? read,
        out String? reason)
    {
        read = null;
        reason = null;

        var assetService = CyneTra.Application.AssetService.GetInstance();
        if (assetService is null)
        {
            reason = "AssetService is not available.";
            return true;
        }

        // A null PZA info is reported as a reason before any table is examined.
        var pzaInfo = assetService.GetPZAInfo();
        if (pzaInfo is null)
        {
            reason = "Pressure Zone Analysis data is not available.";
            return true;
        }

        // A single row copies the analysis settings as stored. zoneCount falls back to 0 when
        // Zones is null.
        if (String.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
        {
            var rows = new List<IReadOnlyDictionary<String, Object?>>
            {
                Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", descriptor.DefaultDatasetId),
                    (nameof(table), table),
                    ("scopeSelection", pzaInfo.ScopeSelection),
                    ("scopeSelectionId", pzaInfo.ScopeSelectionID),
                    ("boundarySelectionId", pzaInfo.BoundarySelectionID),
                    ("zonePrefix", pzaInfo.ZonePrefix),
                    ("reservoirs", pzaInfo.Reservoirs),
                    ("tanks", pzaInfo.Tanks),
                    ("pumps", pzaInfo.Pumps),
                    ("closedPipes", pzaInfo.ClosedPipes),
                    ("closedTcvOnly", pzaInfo.ClosedTCVOnly),
                    ("closedInitStatus", pzaInfo.ClosedInitStatus),
                    ("checkValve", pzaInfo.CheckValve),
                    ("timeStep", pzaInfo.TimeStep),
                    ("zoneCount", pzaInfo.Zones?.Count ?? 0),
                    ("showHeadRange", pzaInfo.ShowHeadRange),
                    ("showConnected", pzaInfo.ShowConnected),
                    ("labelZone", pzaInfo.LabelZone),
                    ("labelReservoir", pzaInfo.LabelReservoir),
                    ("labelTank", pzaInfo.LabelTank),
                    ("bufferDistance", pzaInfo.BufferDistance),
                    ("saveDescription", pzaInfo.SaveDescription),
                    ("source", "AssetService.GetPZAInfo"))
            };
            // As in the other configuration branches, the field names come from the row's own
            // keys.
            read = new AssetSecondaryRowsRead(descriptor.SourceName,
                PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
            return true;
        }

        // "zones" and "result" are aliases for the same rows: node zone rows first, then link zone
        // rows. Both kinds share one key set and differ only in assetType and source.
        if (String.Equals(table, "zones", StringComparison.OrdinalIgnoreCase)
            || String.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
        {
            // The description dictionary is fetched once and shared by both row lambdas. When it
            // is null, or has no entry for a zone, that row's description is null.
            var zoneDescriptions = pzaInfo.GetZoneDesciptDictionary();
            var rows = (pzaInfo.GetNodeAssetZoneInfos() ?? new List<CyneTra.Core.Info.AssetZoneInfo>())
                .Select(item => Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", descriptor.DefaultDatasetId),
                    (nameof(table), table),
                    ("zone", item.Zone),
                    ("assetType", "node"),
                    ("assetId", item.AssetID),
                    ("description", zoneDescriptions != null && zoneDescriptions.TryGetValue(item.Zone, out var description) ? description : null),
                    ("source", "PZAInfo.GetNodeAssetZoneInfos")))
                .Concat((pzaInfo.GetLinkAssetZoneInfos() ?? new List<CyneTra.Core.Info.AssetZoneInfo>())
                    .Select(item => Row(("datasetType", descriptor.DatasetType),
                        ("datasetId", descriptor.DefaultDatasetId),
                        (nameof(table), table),
                        ("zone", item.Zone),
                        ("assetType", "link"),
                        ("assetId", item.AssetID),
                        ("description", zoneDescriptions != null && zoneDescriptions.TryGetValue(item.Zone, out var description) ? description : null),
                        ("source", "PZAInfo.GetLinkAssetZoneInfos"))))
                .ToList();
            // The descriptor uses the requested table name, so "zones" and "result" reads are
            // labelled as asked.
            read = new AssetSecondaryRowsRead(descriptor.SourceName,
                PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "zone",
                    "assetType", "assetId", "description", "source"), rows);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads Pipe Criticality configuration and pipe result rows from the asset/model services.
    /// </summary>
    private static Boolean TryReadPipeCriticality(
        AssetSecondaryDatasetDescriptor descriptor,
        String table,
        out AssetSecondaryRowsRead? read,
        out String? reason)
    {
        read = null;
        reason = null;

        var assetService = CyneTra.Application.AssetService.GetInstance();
        // When ModelService.GetInstance returns null, the null-conditional gives a null modelInfo,
        // which the next check reports.
        var modelInfo = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
        // Both the asset register and the model are required before any table is read. A missing
        // one returns true with a reason even for table names this reader would not handle.
        if (assetService?.AssetRegInfo is null || modelInfo is null)
        {
            reason = "AssetService.AssetRegInfo and ModelService.ModelInfo are required for Pipe Criticality reads.";
            return true;
        }

        // Pipe Criticality always reads the descriptor's default dataset id; the request is not
        // consulted.
        var datasetId = descriptor.DefaultDatasetId;

        if (String.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
        {
            // OptionBreakConsequence may be null. In that case every option-derived column below
            // is null, while the register columns are still filled.
            var option = modelInfo.OptionBreakConsequence;
            var rows = new List<IReadOnlyDictionary<String, Object?>>
            {
                Row(("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    (nameof(table), table),
                    ("runBreakTarget", assetService.AssetRegInfo.RunBreakTarget.ToString()),
                    ("runBreakSelectionId", assetService.AssetRegInfo.RunBreakSelectionID),
                    ("runBreakValveLayer", assetService.AssetRegInfo.RunBreakValveLayer),
                    ("runBreakValveIdField", assetService.AssetRegInfo.RunBreakValveIDFld),
                    ("minPressure", option?.MinPressure),
                    ("maxVelocity", option?.MaxVelocoty),
                    ("maxHeadlossPer1000", option?.MinUnitHeadloss),
                    ("demandPerCapita", option?.DemandPerCapital),
                    ("computeIdle", option?.ComputeIdle),
                    ("time", option?.Time),
                    ("source", "AssetRegInfo / WaterModelInfo.OptionBreakConsequence"))
            };
            // This branch takes its columns from CriticalityConfigurationFields rather than from
            // the row keys, so the two must be kept aligned by hand.
            read = new AssetSecondaryRowsRead(descriptor.SourceName, CriticalityConfigurationFields(descriptor.SourceName), rows);
            return true;
        }

        if (String.Equals(table, "pipeResult", StringComparison.OrdinalIgnoreCase))
        {
            // Only pipes that pass HasPipeCriticalityResult become rows. A null Pipes list gives
            // zero rows, and the associated id argument is null for every pipe row.
            var rows = (modelInfo.Pipes ?? new List<Pipe>())
                .Where(item => HasPipeCriticalityResult(item))
                .Select(item => CriticalityResultRow(descriptor, datasetId, table, item.AssetId,
                    null, item.ServiceDisrupted, item.Resilience, item.LowPressureNode, item.PerLowPresNode, item.LowPresDmd,
                    item.HighVelocityPipe, item.PerHighVelPipe, item.HighHeadlossPipe, item.PerHighLossPipe,
                    item.ServAvail, item.ImpactedDmd, item.ImpactedJunctions, item.ImpactedPopulation,
                    "WaterModelInfo.Pipes"))
                .ToList();
            // includeAssociatedId: false must match the null passed above, so the field list and the
            // row keys agree.
            read = new AssetSecondaryRowsRead(descriptor.SourceName, CriticalityResultFields(descriptor.SourceName, "pipeResult", includeAssociatedId: false), rows);
            return true;
        }

        if (String.Equals(table, "valveResult", StringComparison.OrdinalIgnoreCase))
        {
            // Valve rows are read for the register's active scenario through
            // ReadValveResilienceRows. Their descriptor includes the associated id column that the
            // pipe result omits.
            var rows = ReadValveResilienceRows(assetService, assetService.AssetRegInfo.ActiveScenario, descriptor, datasetId, table);
            read = new AssetSecondaryRowsRead(descriptor.SourceName, CriticalityResultFields(descriptor.SourceName, "valveResult", includeAssociatedId: true), rows);
            return true;
        }

        // Table names other than configuration, pipeResult and valveResult return false.
        return false;
    }
}
