/*
 * Turns RDII and subcatchment calibration data, temperature-model settings and design HGL values
 * into flat rows of string-keyed values, and builds the matching column metadata lists. Each row
 * builder takes a dataset descriptor, a dataset id and a table name, and stamps them as
 * "datasetType", "datasetId" and "table" beside a "source" label naming where the values came
 * from. Each field builder returns AssetFieldMetadata whose names match those row keys, with the
 * three dataset columns grouped under "Dataset" and the rest under a table or section group.
 * Design HGL rows need a node-to-largest-conduit lookup, which BuildMaxConduitSizeByNode must
 * build first.
 */
using System.Linq;
using CyneTra.Core.Calibration;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.Service;

internal static partial class AssetSecondaryRows
{
    /// <summary>
    /// Flattens the two-level calibration data into one row per data point, repeating the owning
    /// asset's AssetId and SewershedArea on each of its points' rows. For example, two assets
    /// holding 3 and 0 points give 3 rows, all carrying the first asset's id and area.
    /// </summary>
    private static System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> RdiiSeriesRows(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        RDIICalibrationInfo info)
    {
        // A null CalibData, or a null DataPoints on an asset, is treated as an empty list, so the
        // result is empty rather than failing on a missing collection.
        return (info.CalibData ?? new System.Collections.Generic.List<CalibrationData>())
            .SelectMany(asset => (asset.DataPoints ?? new System.Collections.Generic.List<CalibrationDataPoint>()).Select(point => Row(
                ("datasetType", descriptor.DatasetType),
                ("datasetId", datasetId),
                ("table", table),
                ("assetId", asset.AssetId),
                ("sewershedArea", asset.SewershedArea),
                ("no", point.No),
                ("date", point.Date),
                ("time", point.Time),
                ("measurement", point.Value),
                ("wwf", point.WWF),
                ("dwf", point.DWF),
                ("model", point.Model),
                ("source", "RDIICalibrationInfo.CalibData"))))
            .ToList();
    }

    /// <summary>
    /// Builds a one-row list that summarises the calibration definition. Its three counts report
    /// the sizes of the calibration data, rainfall events and unit hydrograph collections, each
    /// falling back to 0 when that collection is null.
    /// </summary>
    private static System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> RdiiDefinitionRows(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        RDIICalibrationInfo info)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
        rows.Add(Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("name", info.Name),
            ("description", info.Description),
            ("uhGroupId", info.UHGroupID),
            ("minRange", info.MinRange),
            ("maxRange", info.MaxRange),
            ("minRainfallDepth", info.MinRainfallDepth),
            ("dryHours", info.DryHours),
            ("population", info.Population),
            ("generation", info.Generation),
            ("includeUpstreamSewershed", info.IncludeUpstramSewershed),
            ("autoRun", info.AutoRun),
            ("calibrationDataCount", info.CalibData?.Count ?? 0),
            ("rainfallEventCount", info.RainfallEvents?.Count ?? 0),
            ("resultCount", info.CalibUHs?.Count ?? 0),
            ("source", "AssetService.GetRDIICalibrationInfo")));
        return rows;
    }

    /// <summary>
    /// Builds one row per unit hydrograph. The caller passes a zero-based position, which becomes
    /// the one-based "seq" (index 0 gives seq 1). Month and Term are stored as their ToString text
    /// rather than as the raw values.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyDictionary<string, object> RdiiResultRow(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        UnitHydrograph item,
        int index)
    {
        return Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("seq", index + 1),
            ("month", item.Month.ToString()),
            ("term", item.Term.ToString()),
            ("r", item.R),
            ("t", item.T),
            ("k", item.K),
            ("dmax", item.Dmax),
            ("drec", item.Drec),
            ("d0", item.D0),
            ("source", "RDIICalibrationInfo.CalibUHs"));
    }

    /// <summary>
    /// Emits one row per RTK slot, then one extra AreaChange row. The slot count is the longer of
    /// the RTKValues and RTKNoChanges arrays, and a null array counts as length 0. Where one array
    /// is shorter, its column is null on the extra rows. For example, 9 values and 6 no-change
    /// flags give rows 1 to 9, with "noChange" null on rows 7 to 9, and then AreaChange as row 10.
    /// </summary>
    private static System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> RdiiSensitivityParameterRows(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        RDIICalibrationInfo info)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
        // Max is used so that neither array is cut off when the lengths differ. The bound is
        // recomputed on each pass, but neither array changes inside the loop.
        for (var index = 0; index < System.Math.Max(info.RTKValues?.Length ?? 0, info.RTKNoChanges?.Length ?? 0); index++)
        {
            // RdiiParameterName turns the zero-based slot index into the label shown in the
            // "parameter" column.
            rows.Add(Row(
                ("datasetType", descriptor.DatasetType),
                ("datasetId", datasetId),
                ("table", table),
                ("seq", index + 1),
                ("parameter", RdiiParameterName(index)),
                ("value", index < (info.RTKValues?.Length ?? 0) ? info.RTKValues[index] : null),
                ("noChange", index < (info.RTKNoChanges?.Length ?? 0) ? info.RTKNoChanges[index] : null),
                ("source", "RDIICalibrationInfo.RTKValues / RTKNoChanges")));
        }
        // The AreaChange row's sequence number is rows.Count + 1, so it continues the RTK
        // numbering. When both arrays are null or empty, it is the only row and gets seq 1.
        rows.Add(Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("seq", rows.Count + 1),
            ("parameter", "AreaChange"),
            ("value", info.AreaChange),
            ("noChange", info.AreaNoChange),
            ("source", "RDIICalibrationInfo.AreaChange / AreaNoChange")));
        return rows;
    }

    /// <summary>
    /// Emits one row per parameter slot, up to the longer of ParameterChanges and NoChanges, with
    /// null for entries past the end of the shorter array. Unlike the RDII version, no trailing row
    /// is added, so two null arrays give an empty list.
    /// </summary>
    private static System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> SubcatchmentParameterRows(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        SubcatchCalibrationInfo info)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
        // A null array counts as length 0 here, so the loop below never indexes a null array.
        var count = System.Math.Max(info.ParameterChanges?.Length ?? 0, info.NoChanges?.Length ?? 0);
        for (var index = 0; index < count; index++)
        {
            rows.Add(Row(
                ("datasetType", descriptor.DatasetType),
                ("datasetId", datasetId),
                ("table", table),
                ("seq", index + 1),
                ("parameter", index < 13 ? ((ParameterChange)index).ToString() : $"Parameter{index + 1}"),
                ("value", index < (info.ParameterChanges?.Length ?? 0) ? info.ParameterChanges[index] : null),
                ("noChange", index < (info.NoChanges?.Length ?? 0) ? info.NoChanges[index] : null),
                ("source", "SubcatchCalibrationInfo.ParameterChanges / NoChanges")));
        }
        return rows;
    }

    /// <summary>
    /// Builds the single temperature-model configuration row from the model's Options plus its
    /// collection sizes.
    /// </summary>
    private static System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>> TemperatureConfigurationRows(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        TemperatureModelInfo info)
    {
        // Options may be null; each option column then becomes null through the ?. reads instead
        // of throwing, while the count columns still fall back to 0.
        var options = info.Options;
        var rows = new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<string, object>>();
        rows.Add(Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("name", info.Name),
            ("description", info.Description),
            ("density", options?.Density),
            ("specHeatCapacity", options?.SpecHeatCapacity),
            ("humidity", options?.Humidity),
            ("pipeWallThick", options?.PipeWallThick),
            ("pipeConductivity", options?.PipeConductivity),
            ("storageWallThick", options?.StorageWallThick),
            ("storageConductivity", options?.StorageConductivity),
            ("soilConductivity", options?.SoilConductivity),
            ("soilSpecHeatCapacity", options?.SoilSpecHeatCapacity),
            ("soilDensity", options?.SoilDensity),
            ("soilTempPattern", options?.SoilTempPattern),
            ("airTempPattern", options?.AirTempPattern),
            ("defaultSoilTemp", options?.DefaultSoilTemp),
            ("defaultAirTemp", options?.DefaultAirTemp),
            ("defaultInflowTemp", options?.DefaultInflowTemp),
            ("defaultInflowTempPattern", options?.DefaultInflowTempPattern),
            ("defaultRainTemp", options?.DefaultRainTemp),
            ("defaultGroundwaterTemp", options?.DefaultGroundwaterTemp),
            ("conduitCount", info.Conduits?.Count ?? 0),
            ("storageCount", info.Storages?.Count ?? 0),
            ("directInflowCount", info.DirectInflows?.Count ?? 0),
            ("dwfInflowCount", info.DWFInflows?.Count ?? 0),
            ("source", "AssetService.GetTemperatureModelInfo")));
        return rows;
    }

    /// <summary>
    /// Reads every column by property name through GetPropertyValue, so one builder serves items of
    /// different types passed as object. The item's runtime type name goes into "source", which
    /// tells apart rows built from different item types.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyDictionary<string, object> TemperatureAssetRow(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        object item)
    {
        return Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("assetId", GetPropertyValue(item, "AssetId")),
            ("wallThickness", GetPropertyValue(item, "WallThickness")),
            ("conductivity", GetPropertyValue(item, "Conductivity")),
            ("soilConductivity", GetPropertyValue(item, "SoilConductivity")),
            ("soilSpecHeatCapacity", GetPropertyValue(item, "SoilSpecHeatCapacity")),
            ("soilDensity", GetPropertyValue(item, "SoilDensity")),
            ("airTemperature", GetPropertyValue(item, "AirTemperature")),
            ("airTempPattern", GetPropertyValue(item, "AirTempPattern")),
            ("soilTemperature", GetPropertyValue(item, "SoilTemperature")),
            ("soilTempPattern", GetPropertyValue(item, "SoilTempPattern")),
            ("energyRecovery", GetPropertyValue(item, "EnergyRecovery")),
            ("source", item.GetType().Name));
    }

    /// <summary>
    /// Builds an inflow row by property name, like TemperatureAssetRow; "inflowType" comes from the
    /// caller rather than the item. The pattern column reads "Pat" and falls back to "Pat1" when
    /// that gives null. "type" holds the Type value's ToString text, or null when the read gives
    /// null.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyDictionary<string, object> TemperatureInflowRow(
        AssetSecondaryDatasetDescriptor descriptor,
        string datasetId,
        string table,
        string inflowType,
        object item)
    {
        return Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", datasetId),
            ("table", table),
            ("assetId", GetPropertyValue(item, "AssetId")),
            ("inflowType", inflowType),
            ("pollutant", GetPropertyValue(item, "Pollut")),
            ("base", GetPropertyValue(item, "Base")),
            ("pattern", GetPropertyValue(item, "Pat") ?? GetPropertyValue(item, "Pat1")),
            ("timeSeries", GetPropertyValue(item, "Tseries")),
            ("type", GetPropertyValue(item, "Type")?.ToString()),
            ("mFactor", GetPropertyValue(item, "Mfactor")),
            ("sFactor", GetPropertyValue(item, "Sfactor")),
            ("source", item.GetType().Name));
    }

    /// <summary>
    /// The row's dataset id comes from descriptor.DefaultDatasetId, not from a parameter. Rim
    /// elevation is derived as invert plus maximum depth: an invert of 100.5 and a depthMax of 3.0
    /// give 103.5.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyDictionary<string, object> DesignHglRow(
        AssetSecondaryDatasetDescriptor descriptor,
        string table,
        string assetType,
        string assetId,
        double invertElevation,
        double depthMax,
        double head,
        double maxHead,
        double designHead,
        System.Collections.Generic.IReadOnlyDictionary<string, double> maxConduitSizeByNode)
    {
        // The blank-id check runs before TryGetValue, because Dictionary throws on a null key. An
        // id that is blank or not in the lookup gets a maximum conduit size of 0.
        var maxConduitSize = !string.IsNullOrWhiteSpace(assetId) && maxConduitSizeByNode.TryGetValue(assetId, out var value) ? value : 0d;

        // When the lookup comes from BuildMaxConduitSizeByNode, its comparer ignores case, so "j1"
        // finds the value stored under "J1".
        return Row(
            ("datasetType", descriptor.DatasetType),
            ("datasetId", descriptor.DefaultDatasetId),
            ("table", table),
            ("assetId", assetId),
            ("assetType", assetType),
            ("invertElevation", invertElevation),
            ("rimElevation", invertElevation + depthMax),
            ("head", head),
            ("maxHead", maxHead),
            ("designHead", designHead),
            ("maxConduitSize", maxConduitSize),
            ("source", $"{assetType}.DesignHGL"));
    }

    /// <summary>
    /// Maps each node id to the largest DepthMax among conduits that touch it at either end. For
    /// example, conduit C1 from J1 to J2 with depth 1.2 and conduit C2 from J2 to J3 with depth 0.9
    /// give J1 = 1.2, J2 = 1.2 and J3 = 0.9.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, double> BuildMaxConduitSizeByNode(CyneTra.Core.SWMM.SWMMModelInfo modelInfo)
    {
        // OrdinalIgnoreCase makes node ids that differ only in letter case share one entry, and
        // lookups on this dictionary ignore case too.
        var values = new System.Collections.Generic.Dictionary<string, double>(System.StringComparer.OrdinalIgnoreCase);
        // A model with null Conduits yields an empty map, so every design HGL row then reports a
        // maximum conduit size of 0.
        foreach (var item in modelInfo.Conduits ?? new System.Collections.Generic.List<CyneTra.Core.SWMM.Conduit>())
        {
            // Both end nodes are credited with the same conduit depth, so the conduit's size
            // counts for its upstream node and its downstream node.
            AddMaxConduitSize(values, item.FromNodeId, item.DepthMax);
            AddMaxConduitSize(values, item.ToNodeId, item.DepthMax);
        }
        return values;
    }

    /// <summary>
    /// Records depthMax for a node when it is the node's first value or larger than the one stored,
    /// so the entry always holds the running maximum.
    /// </summary>
    private static void AddMaxConduitSize(System.Collections.Generic.IDictionary<string, double> values, string assetId, double depthMax)
    {
        // Blank or null ids are skipped, so they never become keys and the indexer below never
        // sees a null key.
        if (string.IsNullOrWhiteSpace(assetId))
        {
            return;
        }
        // An equal depth leaves the stored value unchanged; only a strictly larger depth replaces
        // it.
        if (!values.TryGetValue(assetId, out var existing) || existing < depthMax)
        {
            values[assetId] = depthMax;
        }
    }

    /// <summary>
    /// Column metadata for conduit capacity records: the dataset columns first, then sequence,
    /// maximum depth and design d/D under the "records" group.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> ConduitCapacityRecordFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("seq", "Sequence", "records", source),
            Field("maxDepth", "Diameter/Max. Depth", "records", source),
            Field("maxDD", "Design d/D", "records", source),
            Field("source", "Source", "records", source)
        };
    }

    /// <summary>
    /// Column metadata for the conduit capacity options table, which carries the design d/D and a
    /// capacity count under the "options" group.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> ConduitCapacityOptionFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("maxDD", "Design d/D", "options", source),
            Field("capacityCount", "Capacity Count", "options", source),
            Field("source", "Source", "options", source)
        };
    }

    /// <summary>
    /// Column metadata for design HGL rows, with names in the same order as the keys DesignHglRow
    /// writes.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> DesignHglRecordFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("assetId", "Asset ID", "records", source),
            Field("assetType", "Asset Type", "records", source),
            Field("invertElevation", "Invert Elevation", "records", source),
            Field("rimElevation", "Rim Elevation", "records", source),
            Field("head", "Head", "records", source),
            Field("maxHead", "Max Head", "records", source),
            Field("designHead", "Design Head", "records", source),
            Field("maxConduitSize", "Max Conduit Size", "records", source),
            Field("source", "Source", "records", source)
        };
    }

    /// <summary>
    /// Column metadata for the RDII definition row, with names in the same order as the keys
    /// RdiiDefinitionRows writes, including its three counts.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> RdiiDefinitionFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("name", "Name", "definition", source),
            Field("description", "Description", "definition", source),
            Field("uhGroupId", "UH Group ID", "definition", source),
            Field("minRange", "Min Range", "definition", source),
            Field("maxRange", "Max Range", "definition", source),
            Field("minRainfallDepth", "Min Rainfall Depth", "definition", source),
            Field("dryHours", "Dry Hours", "definition", source),
            Field("population", "Population", "definition", source),
            Field("generation", "Generation", "definition", source),
            Field("includeUpstreamSewershed", "Include Upstream Sewershed", "definition", source),
            Field("autoRun", "Auto Run", "definition", source),
            Field("calibrationDataCount", "Calibration Data Count", "definition", source),
            Field("rainfallEventCount", "Rainfall Event Count", "definition", source),
            Field("resultCount", "Result Count", "definition", source),
            Field("source", "Source", "definition", source)
        };
    }

    /// <summary>
    /// Column metadata for rainfall event rows, grouped under "events", covering each event's start
    /// and end, its rainfall and RDII depths, and their ratio.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> RdiiEventFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("seq", "Sequence", "events", source),
            Field("eventId", "Event ID", "events", source),
            Field("startDate", "Start Date", "events", source),
            Field("startTime", "Start Time", "events", source),
            Field("endDate", "End Date", "events", source),
            Field("endTime", "End Time", "events", source),
            Field("rainfallDepth", "Rainfall Depth", "events", source),
            Field("rdiiDepth", "RDII Depth", "events", source),
            Field("ratio", "Ratio", "events", source),
            Field("source", "Source", "events", source)
        };
    }

    /// <summary>
    /// Unlike most field lists here, the non-dataset columns are grouped under the caller's table
    /// name rather than a fixed group. The names match the keys RdiiSeriesRows writes.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> RdiiSeriesFields(string source, string table)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("assetId", "Asset ID", table, source),
            Field("sewershedArea", "Sewershed Area", table, source),
            Field("no", "No", table, source),
            Field("date", "Date", table, source),
            Field("time", "Time", table, source),
            Field("measurement", "Measurement", table, source),
            Field("wwf", "WWF", table, source),
            Field("dwf", "DWF", table, source),
            Field("model", "Model", table, source),
            Field("source", "Source", table, source)
        };
    }

    /// <summary>
    /// Column metadata for unit hydrograph rows, matching the keys RdiiResultRow writes, including
    /// its seq and the string Month and Term columns.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> RdiiResultFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("seq", "Sequence", "result", source),
            Field("month", "Month", "result", source),
            Field("term", "Term", "result", source),
            Field("r", "R", "result", source),
            Field("t", "T", "result", source),
            Field("k", "K", "result", source),
            Field("dmax", "Dmax", "result", source),
            Field("drec", "Drec", "result", source),
            Field("d0", "D0", "result", source),
            Field("source", "Source", "result", source)
        };
    }

    /// <summary>
    /// Shares the "parameters" layout with the subcatchment parameter list, matching the seq,
    /// parameter, value and noChange keys RdiiSensitivityParameterRows writes.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> RdiiSensitivityParameterFields(string source)
    {
        return ParameterValueFields(source, "parameters");
    }

    /// <summary>
    /// Column metadata for the subcatchment calibration definition, grouped under "definition".
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> SubcatchmentDefinitionFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("name", "Name", "definition", source),
            Field("description", "Description", "definition", source),
            Field("parameter", "Parameter", "definition", source),
            Field("assetId", "Asset ID", "definition", source),
            Field("maxLimit", "Max Limit", "definition", source),
            Field("autoRun", "Auto Run", "definition", source),
            Field("parameterCount", "Parameter Count", "definition", source),
            Field("source", "Source", "definition", source)
        };
    }

    /// <summary>
    /// Uses the same shared layout as the RDII sensitivity list, matching the keys
    /// SubcatchmentParameterRows writes.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> SubcatchmentParameterFields(string source)
    {
        return ParameterValueFields(source, "parameters");
    }

    /// <summary>
    /// Only the dataset columns and the source column are described for subcatchment results.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> SubcatchmentResultFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("source", "Source", "result", source)
        };
    }

    /// <summary>
    /// The display labels are derived from the key names by ToDisplay instead of being written out
    /// by hand. The names are in the same order as the keys TemperatureConfigurationRows writes.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> TemperatureConfigurationFields(string source)
    {
        return new[] { "datasetType", "datasetId", "table", "name", "description", "density", "specHeatCapacity", "humidity", "pipeWallThick", "pipeConductivity", "storageWallThick", "storageConductivity", "soilConductivity", "soilSpecHeatCapacity", "soilDensity", "soilTempPattern", "airTempPattern", "defaultSoilTemp", "defaultAirTemp", "defaultInflowTemp", "defaultInflowTempPattern", "defaultRainTemp", "defaultGroundwaterTemp", "conduitCount", "storageCount", "directInflowCount", "dwfInflowCount", "source" }
            .Select(name => Field(name, ToDisplay(name), "configuration", source)).ToList();
    }

    /// <summary>
    /// The names follow the keys TemperatureAssetRow writes, and the group comes from the caller's
    /// table name.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> TemperatureAssetFields(string source, string table)
    {
        return new[] { "datasetType", "datasetId", "table", "assetId", "wallThickness", "conductivity", "soilConductivity", "soilSpecHeatCapacity", "soilDensity", "airTemperature", "airTempPattern", "soilTemperature", "soilTempPattern", "energyRecovery", "source" }
            .Select(name => Field(name, ToDisplay(name), table, source)).ToList();
    }

    /// <summary>
    /// The names follow the keys TemperatureInflowRow writes, including "inflowType", and the group
    /// comes from the caller's table name.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> TemperatureInflowFields(string source, string table)
    {
        return new[] { "datasetType", "datasetId", "table", "assetId", "inflowType", "pollutant", "base", "pattern", "timeSeries", "type", "mFactor", "sFactor", "source" }
            .Select(name => Field(name, ToDisplay(name), table, source)).ToList();
    }

    /// <summary>
    /// Only the dataset columns and the source column are described for temperature results.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> TemperatureResultFields(string source)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("source", "Source", "result", source)
        };
    }

    /// <summary>
    /// Shared layout for parameter tables: dataset columns, then seq, parameter, value and noChange
    /// under the given group.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> ParameterValueFields(string source, string table)
    {
        return new System.Collections.Generic.List<AssetFieldMetadata>
        {
            Field("datasetType", "Dataset Type", "Dataset", source),
            Field("datasetId", "Dataset ID", "Dataset", source),
            Field("table", "Table", "Dataset", source),
            Field("seq", "Sequence", table, source),
            Field("parameter", "Parameter", table, source),
            Field("value", "Value", table, source),
            Field("noChange", "No Change", table, source),
            Field("source", "Source", table, source)
        };
    }

    /// <summary>
    /// PropertyFields builds the criticality configuration columns from the listed names under the
    /// "configuration" group.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> CriticalityConfigurationFields(string source)
    {
        return PropertyFields(source, "configuration", new[]
        {
            "datasetType", "datasetId", "table", "runBreakTarget", "runBreakSelectionId", "runBreakValveLayer", "runBreakValveIdField", "minPressure", "maxVelocity", "maxHeadlossPer1000", "demandPerCapita", "computeIdle", "time", "source"
        });
    }

    /// <summary>
    /// Builds the name list in display order, inserting "associatedId" right after "assetId" only
    /// when it is requested. That gives 18 columns without it and 19 with it.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> CriticalityResultFields(string source, string table, bool includeAssociatedId)
    {
        var names = new System.Collections.Generic.List<string> { "datasetType", "datasetId", "table", "assetId" };
        if (includeAssociatedId)
        {
            names.Add("associatedId");
        }
        names.AddRange(new[] { "serviceDisrupted", "resilience", "lowPressureNodes", "lowPressureNodePercent", "lowPressureDemand", "highVelocityPipes", "highVelocityPipePercent", "highHeadlossPipes", "highHeadlossPipePercent", "waterServiceAvailability", "impactedDemand", "impactedJunctions", "impactedPopulation", "source" });
        return PropertyFields(source, table, names.ToArray());
    }

    /// <summary>
    /// Series columns grouped under the caller's table name, covering group number, hydrant role,
    /// asset, sequence, parameter and value.
    /// </summary>
    private static System.Collections.Generic.List<AssetFieldMetadata> SeriesFields(string source, string table)
    {
        return PropertyFields(source, table, new[] { "datasetType", "datasetId", "table", "groupNo", "hydrantRole", "assetId", "seq", "parameter", "value", "source" });
    }

    /// <summary>
    /// Reports whether a pipe carries any criticality result. It is true if any nullable metric has
    /// a value, if either count is non-zero, or if ImpactedDmd or ServAvail is above double.Epsilon
    /// in magnitude. Because double.Epsilon is the smallest positive double, practically only an
    /// exact 0 counts as empty. For example, all metrics null, both counts 0 and both doubles 0.0
    /// give false, while ServAvail = 0.001 gives true.
    /// </summary>
    private static bool HasPipeCriticalityResult(Pipe item)
    {
        return item.ServiceDisrupted.HasValue
            || item.Resilience.HasValue
            || item.LowPressureNode.HasValue
            || item.HighVelocityPipe.HasValue
            || item.HighHeadlossPipe.HasValue
            || item.ImpactedJunctions != 0
            || item.ImpactedPopulation != 0
            || System.Math.Abs(item.ImpactedDmd) > double.Epsilon
            || System.Math.Abs(item.ServAvail) > double.Epsilon;
    }
}
