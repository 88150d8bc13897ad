/*
 * Maps an analysis dataset name and one of its table names to an ordered list of column metadata.
 * It also supplies helpers that build matching rows as case-insensitive key/value dictionaries.
 * TryGetFields picks a dataset with IsDataset, then a table with a switch, and most layouts go
 * through PropertyFields, which captions each key through the catalog's ToDisplay. The row helpers
 * write datasetType, datasetId and table first and source last, the same frame the literal column
 * lists use, so a renamed key must change in both the list and its row builder. Other helpers
 * resolve dataset ids, 2D mesh indexes and saved valve resilience results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CyneTra.AssetModule.Service;

internal static partial class AssetSecondaryRows
{
    /// <summary>
    /// Dataset names handed to IsDataset in TryGetFields. Each has its own branch, except
    /// oneDTwoDModeling and twoDPonding, which share one. Branch order is set by the checks in
    /// TryGetFields, not by the order of these declarations.
    /// </summary>
    private const string ConduitCapacityDataset = "conduitCapacity";
    private const string DesignHglDataset = "designHgl";
    private const string RdiiCalibrationDataset = "rdiiCalibration";
    private const string RdiiSensitivityDataset = "rdiiSensitivity";
    private const string SubcatchmentSensitivityDataset = "subcatchmentSensitivity";
    private const string TemperatureModelingDataset = "temperatureModeling";
    private const string OutageBypassDataset = "outageBypass";
    private const string OneDTwoDModelingDataset = "oneDTwoDModeling";
    private const string TwoDPondingDataset = "twoDPonding";
    private const string MsxDataset = "msx";
    private const string UdfDataset = "udf";
    private const string SurgeDataset = "surge";
    private const string SystemSafetyFireFlowDataset = "systemSafetyFireFlow";
    private const string FireFlowCapacityCurveDataset = "fireFlowCapacityCurve";
    private const string SystemHeadCurveDataset = "systemHeadCurve";
    private const string PipeBreakDataset = "pipeBreak";
    private const string ValveReplacementPrioritizationDataset = "valveReplacementPrioritization";
    private const string ScadaDataManagerDataset = "scadaDataManager";
    private const string HydrantFlowCalibrationDataset = "hydrantFlowCalibration";
    private const string WaterCalibrationDataset = "waterCalibration";
    private const string AtLiveDataset = "atLive";
    private const string PressureZoneAnalysisDataset = "pressureZoneAnalysis";
    private const string PipeCriticalityDataset = "pipeCriticality";
    private const string ValveCriticalityDataset = "valveCriticality";
    private const string WildfireDataset = "wildfire";
    /// <summary>
    /// IsDataset compares whole names and ignores only case, so a pipeOutage descriptor never
    /// matches outage, even though outage is checked first.
    /// </summary>
    private const string OutageDataset = "outage";
    private const string PipeOutageDataset = "pipeOutage";
    private const string EarthquakeDataset = "earthquake";

    /// <summary>
    /// Resolves the column layout of one secondary table of an analysis dataset. Returns true only
    /// when a layout was produced. On false, fields is an empty list and sourceName still holds the
    /// descriptor's source name. Checks run top to bottom and every matching branch returns, so
    /// only the first dataset that matches is ever used.
    /// </summary>
    internal static bool TryGetFields(
        AssetSecondaryDatasetDescriptor descriptor,
        string table,
        out string sourceName,
        out List<AssetFieldMetadata> fields)
    {
        // Set before any lookup so callers get it even when the result is false. Every field
        // builder also receives it.
        sourceName = descriptor.SourceName;
        // A fresh empty list for each call. The discard arms below hand this same list back, so an
        // unknown table ends with Count 0 and a false result, and callers never get null.
        fields = [];

        // Switch arms compare the table name by exact, case-sensitive ordinal match, so "Records"
        // does not hit "records". A null table falls to the discard arm and returns false without
        // calling any builder.
        if (IsDataset(descriptor, ConduitCapacityDataset))
        {
            // Only records and options resolve here. Each builder takes just the source name, so
            // neither layout depends on the table string.
            fields = table switch
            {
                "records" => ConduitCapacityRecordFields(sourceName),
                "options" => ConduitCapacityOptionFields(sourceName),
                _ => fields,
            };
            // Because success is Count > 0, a builder that yields no fields is reported the same
            // way as an unknown table name.
            return fields.Count > 0;
        }

        // designHgl only knows a records table, and this check ignores case, unlike the switch
        // arms elsewhere. For any other table the condition is false and control goes on to the
        // later checks instead of returning here.
        if (IsDataset(descriptor, DesignHglDataset) && string.Equals(table, "records", StringComparison.OrdinalIgnoreCase))
        {
            // Any spelling of records in any case, such as "RECORDS", reaches this builder, and
            // the builder receives only the source name.
            fields = DesignHglRecordFields(sourceName);
            // Returns true whatever the builder yields, unlike the Count checks in the other
            // branches.
            return true;
        }

        // The definition and result builders are also used by rdiiSensitivity, so changing them
        // changes both datasets.
        if (IsDataset(descriptor, RdiiCalibrationDataset))
        {
            // observed and simulated go to the same builder and differ only in the label string
            // passed with the source name.
            fields = table switch
            {
                "definition" => RdiiDefinitionFields(sourceName),
                "events" => RdiiEventFields(sourceName),
                "observed" => RdiiSeriesFields(sourceName, "observed"),
                "simulated" => RdiiSeriesFields(sourceName, "simulated"),
                "result" => RdiiResultFields(sourceName),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // rdiiSensitivity has no events, observed or simulated table. Those names fall to the
        // discard arm and return false here, although rdiiCalibration accepts them.
        if (IsDataset(descriptor, RdiiSensitivityDataset))
        {
            fields = table switch
            {
                "definition" => RdiiDefinitionFields(sourceName),
                "parameters" => RdiiSensitivityParameterFields(sourceName),
                "result" => RdiiResultFields(sourceName),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Uses the same table names as rdiiSensitivity (definition, parameters, result) but its
        // own three builders, so the two layouts can differ.
        if (IsDataset(descriptor, SubcatchmentSensitivityDataset))
        {
            fields = table switch
            {
                "definition" => SubcatchmentDefinitionFields(sourceName),
                "parameters" => SubcatchmentParameterFields(sourceName),
                "result" => SubcatchmentResultFields(sourceName),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // inflowTemperature also passes table through, but only one key reaches that builder, so
        // it always receives "inflowTemperature".
        if (IsDataset(descriptor, TemperatureModelingDataset))
        {
            // Conduit and storage temperature use one builder. The matched table name is passed
            // through, and it is the only thing that separates the two layouts.
            fields = table switch
            {
                "configuration" => TemperatureConfigurationFields(sourceName),
                "conduitTemperature" => TemperatureAssetFields(sourceName, table),
                "storageTemperature" => TemperatureAssetFields(sourceName, table),
                "inflowTemperature" => TemperatureInflowFields(sourceName, table),
                "result" => TemperatureResultFields(sourceName),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // outageBypass has no tankResult table, so asking for one returns false here, while outage
        // and pipeOutage both accept it.
        if (IsDataset(descriptor, OutageBypassDataset))
        {
            // Every column list given to PropertyFields opens with datasetType, datasetId and
            // table and closes with source. The second argument repeats the switch key. These two
            // lists are identical to the pipeOutage configuration and result lists; pipeOutage
            // also has a tankResult table.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "tankSelection", "tankSelectionID", "nodeSelection", "nodeSelectionID",
                    "pipeSelectionID", "minPressure", "outageTime", "duration", "outagePipeCount", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "assetId", "emptyTanks", "emptyTankIds",
                    "lowPressureJunctions", "criticalNodeId", "criticalPressure", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Both dataset names resolve to the same tables and columns, so any edit here applies to
        // both.
        if (IsDataset(descriptor, OneDTwoDModelingDataset) || IsDataset(descriptor, TwoDPondingDataset))
        {
            // voids and breakLines share the column list that NamedLayerRow fills. walls,
            // boundaryLines and pointSources have no seq column. mesh and result carry areaSeq,
            // meshSeq and meshIndex in the form TryResolveTwoDMesh produces them.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "name", "areaCount", "voidLayerCount",
                    "meshAreaLayerCount", "breakLineLayerCount", "wallLayerCount", "hasBoundaryLineLayer",
                    "hasPointSourceLayer", "source"
                ]),
                "twoDAreas" => PropertyFields(sourceName, "twoDAreas", [
                    "datasetType", "datasetId", "table", "seq", "boundaryType", "level", "timeseries", "ratingCurve",
                    "area", "defaultInfiltration", "infiltrationP1", "infiltrationP2", "infiltrationP3",
                    "infiltrationP4", "infiltrationP5", "roughness", "initDepth", "maxTimeStep", "conformingDelaunay",
                    "maxTriangleArea", "tuningTol", "minMeshArea", "minAngle", "cells", "orificeCoeff", "diameter",
                    "rainGage", "rain2D", "dem", "maxDepth", "source"
                ]),
                "voids" => PropertyFields(sourceName, "voids", ["datasetType", "datasetId", "table", "seq", "name", "description", "layer", "source"]),
                "landUses" => PropertyFields(sourceName, "landUses", [
                    "datasetType", "datasetId", "table", "seq", "name", "description", "layer", "roughness",
                    "elevationOffset", "initDepth", "specialMeshing", "maxTriangleArea", "applyInfiltration",
                    "infiltrationType", "infiltrationP1", "infiltrationP2", "infiltrationP3", "infiltrationP4",
                    "infiltrationP5", "source"
                ]),
                "breakLines" => PropertyFields(sourceName, "breakLines", ["datasetType", "datasetId", "table", "seq", "name", "description", "layer", "source"]),
                "walls" => PropertyFields(sourceName, "walls", ["datasetType", "datasetId", "table", "layer", "idField", "porousnessField", "crestLevelField", "removeGis", "source"]),
                "boundaryLines" => PropertyFields(sourceName, "boundaryLines", ["datasetType", "datasetId", "table", "layer", "idField", "levelField", "tsField", "rcField", "removeGis", "source"]),
                "pointSources" => PropertyFields(sourceName, "pointSources", ["datasetType", "datasetId", "table", "layer", "idField", "tsField", "removeGis", "source"]),
                "mesh" => PropertyFields(sourceName, "mesh", ["datasetType", "datasetId", "table", "areaSeq", "meshSeq", "id", "meshIndex", "z", "pointCount", "source"]),
                "result" => PropertyFields(sourceName, "result", ["datasetType", "datasetId", "table", "timeStep", "objectType", "objectId", "areaSeq", "meshSeq", "meshIndex", "variable", "value", "maxDepth", "source"]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Table names are matched only inside the chosen dataset's switch, so msx's pipes, sources
        // and result are unrelated to same-named tables of other datasets.
        if (IsDataset(descriptor, MsxDataset))
        {
            // pipes and tanks have identical column lists, and patterns carries only the four
            // frame columns. The table key "sources" is distinct from the column "source" that
            // ends every list.
            fields = table switch
            {
                "definition" => PropertyFields(sourceName, "definition", [
                    "datasetType", "datasetId", "table", "name", "description", "areaUnits", "timeUnits", "solver",
                    "fullCoupling", "compiler", "timeStep", "absoluteTolerance", "relativeTolerance", "maxSegments",
                    "peclet", "baseModel", "hotstartOption", "hotstartFile", "speciesCount", "coefficientCount",
                    "termCount", "pipeCount", "tankCount", "sourceCount", "qualityCount", "parameterCount", "source"
                ]),
                "species" => PropertyFields(sourceName, "species", [
                    "datasetType", "datasetId", "table", "assetId", "type", "units", "absoluteTolerance",
                    "relativeTolerance", "diffusivity", "description", "source"
                ]),
                "coefficients" => PropertyFields(sourceName, "coefficients", ["datasetType", "datasetId", "table", "assetId", "type", "coefficient", "description", "source"]),
                "patterns" => PropertyFields(sourceName, "patterns", ["datasetType", "datasetId", "table", "source"]),
                "terms" => PropertyFields(sourceName, "terms", ["datasetType", "datasetId", "table", "assetId", "expression", "description", "source"]),
                "pipes" => PropertyFields(sourceName, "pipes", ["datasetType", "datasetId", "table", "format", "specieId", "expression", "description", "source"]),
                "tanks" => PropertyFields(sourceName, "tanks", ["datasetType", "datasetId", "table", "format", "specieId", "expression", "description", "source"]),
                "sources" => PropertyFields(sourceName, "sources", ["datasetType", "datasetId", "table", "type", "nodeId", "specieId", "strength", "patternId", "source"]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "qualityType", "assetId", "specieId",
                    "concentration", "parameterType", "coefficientId", "parameter", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        if (IsDataset(descriptor, UdfDataset))
        {
            // Only the sequence table has an order column. hydrants, valves, pipes and result
            // carry a sequence column instead, and zone counts its sequences in sequenceCount.
            fields = table switch
            {
                "zone" => PropertyFields(sourceName, "zone", [
                    "datasetType", "datasetId", "table", "name", "description", "hydrantOperationMethod",
                    "minVelocity", "maxSystemVelocity", "maxVolume", "maxLength", "minResidualPressure",
                    "minSystemPressure", "minShearStress", "savedSelection", "closedZoneValves",
                    "sequenceCount", "source"
                ]),
                "sequence" => PropertyFields(sourceName, "sequence", ["datasetType", "datasetId", "table", "order", "name", "description", "flushDate", "startTime", "flushDuration", "turnOvers", "minutes", "primaryHydrant", "secondaryHydrant", "status", "message", "sourceNode", "pipeCount", "valveCount", "waterQualityCount", "comments", "source"]),
                "hydrants" => PropertyFields(sourceName, "hydrants", ["datasetType", "datasetId", "table", "sequence", "hydrantRole", "assetId", "source"]),
                "valves" => PropertyFields(sourceName, "valves", ["datasetType", "datasetId", "table", "sequence", "assetId", "status", "source"]),
                "pipes" => PropertyFields(sourceName, "pipes", ["datasetType", "datasetId", "table", "sequence", "assetId", "source"]),
                "result" => PropertyFields(sourceName, "result", ["datasetType", "datasetId", "table", "sequence", "assetType", "assetId", "velocity", "flow", "stress", "group", "pressure", "pressureChange", "source"]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        if (IsDataset(descriptor, SurgeDataset))
        {
            // The scenarios and result tables carry only the four common columns.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "name", "description", "pipeWaveSpeed", "cavitationHead",
                    "airCompressible", "minPipeLength", "valveLoss", "curveMethod", "pumpCurveFunction", "start",
                    "duration", "maxTimeStep", "intrusion", "operationCount", "pipeWaveSpeedCount", "tankCount",
                    "valveCount", "leakCount", "source"
                ]),
                "devices" => PropertyFields(sourceName, "devices", [
                    "datasetType", "datasetId", "table", "deviceType", "assetId", "speed", "size", "delayTime", "source"
                ]),
                "operations" => PropertyFields(sourceName, "operations", [
                    "datasetType", "datasetId", "table", "active", "type", "assetId", "curveId",
                    "bypassInstalled", "bypassDiameter", "bypassLossCoeff", "cvInstalled", "reopenCv",
                    "cvDiameter", "cvCoeff", "cvTime", "valveType", "valveChangeType", "pcvCurve", "source"
                ]),
                "scenarios" => PropertyFields(sourceName, "scenarios", ["datasetType", "datasetId", "table", "source"]),
                "result" => PropertyFields(sourceName, "result", ["datasetType", "datasetId", "table", "source"]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Both record tables take their columns from FireFlowRecordKeys, and FireFlowRecordRow
        // writes the same keys in the same order for each FireflowRecord.
        if (IsDataset(descriptor, SystemSafetyFireFlowDataset))
        {
            // Zones and result use one builder and differ only by table name.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "name", "description", "minPressure", "maxVelocity",
                    "recordCount", "source"
                ]),
                "zones" => FireFlowRecordFields(sourceName, "zones"),
                "result" => FireFlowRecordFields(sourceName, "result"),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // With withSeries false there is no series column, so rows for these tables line up with
        // the columns only when CurvePointRows gets a null series.
        if (IsDataset(descriptor, FireFlowCapacityCurveDataset))
        {
            // curve and result differ only by table name. The system head curve branch uses the
            // same builder with "head" and true instead of "pressure" and false.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", ["datasetType", "datasetId", "table", "junctionId", "pointCount", "source"]),
                "curve" => CurvePointFields(sourceName, "curve", "pressure", false),
                "result" => CurvePointFields(sourceName, "result", "pressure", false),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // With withSeries true the column list includes series, so rows for these tables line up
        // with the columns only when CurvePointRows gets a non-null series.
        if (IsDataset(descriptor, SystemHeadCurveDataset))
        {
            // Same builder as the fire-flow capacity curve, but with "head" and true.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "pumpId", "maxFlow", "maxInterval",
                    "systemPointCount", "pumpPointCount", "source"
                ]),
                "curve" => CurvePointFields(sourceName, "curve", "head", true),
                "result" => CurvePointFields(sourceName, "result", "head", true),
                _ => fields,
            };
            return fields.Count > 0;
        }

        if (IsDataset(descriptor, PipeBreakDataset))
        {
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "breakCount", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "assetId", "size", "pipeBreakTime", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // definition counts tests in testCount and tests counts pressures in pressureCount. Both
        // are plain columns, and result names nodes by nodeId rather than assetId.
        if (IsDataset(descriptor, HydrantFlowCalibrationDataset))
        {
            fields = table switch
            {
                "definition" => PropertyFields(sourceName, "definition", [
                    "datasetType", "datasetId", "table", "name", "description", "steadyState",
                    "applyBoundaryCondition", "testCount", "source"
                ]),
                "tests" => PropertyFields(sourceName, "tests", [
                    "datasetType", "datasetId", "table", "assetId", "demand", "time", "duration",
                    "comments", "pressureCount", "hasBoundaryConditions", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "nodeId", "measurement", "model", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        if (IsDataset(descriptor, ValveReplacementPrioritizationDataset))
        {
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "valveConsequenceCount",
                    "pipeConsequenceCount", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "assetType", "assetId", "closedPipe",
                    "affectedCustomers", "consequence", "pondPipeCount", "isolatedValveCount",
                    "connectedCustomers", "pondAffected", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Every table here carries parameter right after the frame columns. This sources table has
        // no tie to msx's sources, because tables are looked up only within the matched dataset.
        if (IsDataset(descriptor, ScadaDataManagerDataset))
        {
            // mappings and telemetry have identical column lists.
            fields = table switch
            {
                "sources" => PropertyFields(sourceName, "sources", [
                    "datasetType", "datasetId", "table", "parameter", "description", "dataType",
                    "url", "assetIdField", "dateTimeField", "valueField", "query", "telemetryCount", "source"
                ]),
                "mappings" => PropertyFields(sourceName, "mappings", [
                    "datasetType", "datasetId", "table", "parameter", "assetId", "name", "source"
                ]),
                "telemetry" => PropertyFields(sourceName, "telemetry", [
                    "datasetType", "datasetId", "table", "parameter", "assetId", "name", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Only parameters describes per-asset rows. result carries just the four frame columns, as
        // do atLive's result and surge's scenarios and result.
        if (IsDataset(descriptor, WaterCalibrationDataset))
        {
            fields = table switch
            {
                "definition" => PropertyFields(sourceName, "definition", [
                    "datasetType", "datasetId", "table", "name", "description", "parameter",
                    "assetId", "activePipeGroup", "pumpValue", "valveValue", "pipeGroupField",
                    "autoRun", "pumpGroupCount", "valveGroupCount", "pipeGroupCount",
                    "roughnessGroupCount", "optimizeItemCount", "source"
                ]),
                "parameters" => PropertyFields(sourceName, "parameters", [
                    "datasetType", "datasetId", "table", "parameterType", "assetId", "group",
                    "roughness", "min", "max", "calibratedRoughness", "noChange", "index", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", ["datasetType", "datasetId", "table", "source"]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // atLive's telemetry has only parameter and assetId after the frame, which is narrower
        // than scadaDataManager's telemetry, which adds name.
        if (IsDataset(descriptor, AtLiveDataset))
        {
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "name", "description", "parameter", "assetId",
                    "liveRunInterval", "stopOnError", "useHotstartFile", "liveDataItemCount", "source"
                ]),
                "telemetry" => PropertyFields(sourceName, "telemetry", ["datasetType", "datasetId", "table", "parameter", "assetId", "source"]),
                "result" => PropertyFields(sourceName, "result", ["datasetType", "datasetId", "table", "source"]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        if (IsDataset(descriptor, PressureZoneAnalysisDataset))
        {
            // zones and result have identical column lists.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "scopeSelection", "scopeSelectionId",
                    "boundarySelectionId", "zonePrefix", "reservoirs", "tanks", "pumps", "closedPipes",
                    "closedTcvOnly", "closedInitStatus", "checkValve", "timeStep", "zoneCount",
                    "showHeadRange", "showConnected", "labelZone", "labelReservoir", "labelTank",
                    "bufferDistance", "saveDescription", "source"
                ]),
                "zones" => PropertyFields(sourceName, "zones", [
                    "datasetType", "datasetId", "table", "zone", "assetType", "assetId",
                    "description", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "zone", "assetType", "assetId",
                    "description", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // ReadValveResilienceRows always passes a non-null associatedId, so its rows include
        // associatedId, matching the valveResult call that sets includeAssociatedId to true.
        if (IsDataset(descriptor, PipeCriticalityDataset))
        {
            // Both result tables use one builder; the valve flag is the only difference between
            // them.
            fields = table switch
            {
                "configuration" => CriticalityConfigurationFields(sourceName),
                "pipeResult" => CriticalityResultFields(sourceName, "pipeResult", includeAssociatedId: false),
                "valveResult" => CriticalityResultFields(sourceName, "valveResult", includeAssociatedId: true),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // customers matches the keys CustomerRows writes, in the same order. pounds is both a
        // table of this dataset and a column of its valves table.
        if (IsDataset(descriptor, ValveCriticalityDataset))
        {
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "poundCount", "valveCount", "pipeCount",
                    "assessDisconnected", "excludeLowPressurePipes", "minPressure", "maxVelocity",
                    "maxHeadlossPer1000", "demandPerCapita", "computeIdle", "time", "source"
                ]),
                "pounds" => PropertyFields(sourceName, "pounds", [
                    "datasetType", "datasetId", "table", "poundId", "pipeCount", "pipeLength",
                    "valves", "valveCount", "customerCount", "serviceDisrupted", "resilience",
                    "lowPressureNodes", "lowPressureDemand", "highVelocityPipes", "highHeadlossPipes",
                    "waterServiceAvailability", "impactedDemand", "impactedJunctions",
                    "impactedPopulation", "source"
                ]),
                "valves" => PropertyFields(sourceName, "valves", [
                    "datasetType", "datasetId", "table", "assetId", "pounds", "pipeCount",
                    "pipeLength", "customerCount", "source"
                ]),
                "pipes" => PropertyFields(sourceName, "pipes", [
                    "datasetType", "datasetId", "table", "assetId", "poundId", "connectedCustomers", "source"
                ]),
                "customers" => PropertyFields(sourceName, "customers", [
                    "datasetType", "datasetId", "table", "poundId", "impactType", "customerType", "count", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // SeriesRows builds rows for the series tables, with groupNo, hydrantRole, assetId, seq,
        // parameter and value between the frame columns.
        if (IsDataset(descriptor, WildfireDataset))
        {
            // The two hydrant series tables use one builder and differ only by table name.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "defaultGroupDemand", "defaultGroupPattern",
                    "defaultGroupDistance", "calculateAvailableFlow", "groupCount", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "groupNo", "hydrant1", "hydrant2",
                    "demand", "pattern", "minPressure", "availableFireFlow", "hydrant1SeriesCount",
                    "hydrant2SeriesCount", "source"
                ]),
                "hydrant1Series" => SeriesFields(sourceName, "hydrant1Series"),
                "hydrant2Series" => SeriesFields(sourceName, "hydrant2Series"),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // outage has tankResult and summary tables but no result table, unlike outageBypass and
        // pipeOutage.
        if (IsDataset(descriptor, OutageDataset))
        {
            // This tankResult layout is narrower than pipeOutage's, which adds pipeId, tankId,
            // preLevel, postLevel and empty.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "nodeSelection", "nodeSelectionID",
                    "pumpSelection", "pumpSelectionID", "minPressure", "outageTime",
                    "duration", "source"
                ]),
                "tankResult" => PropertyFields(sourceName, "tankResult", [
                    "datasetType", "datasetId", "table", "assetId", "outageSupply", "outageEmptyTime", "source"
                ]),
                "summary" => PropertyFields(sourceName, "summary", [
                    "datasetType", "datasetId", "table", "outageTime", "duration", "lowPressureJunctions",
                    "outageMinPressureTime", "tankVolumeSupplied", "firstEmptyTankTime",
                    "lastEmptyTankTime", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // These configuration and result lists repeat outageBypass's lists word for word. Each is
        // a separate literal, so editing one does not change the other.
        if (IsDataset(descriptor, PipeOutageDataset))
        {
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "tankSelection", "tankSelectionID", "nodeSelection", "nodeSelectionID",
                    "pipeSelectionID", "minPressure", "outageTime", "duration", "outagePipeCount", "source"
                ]),
                "result" => PropertyFields(sourceName, "result", [
                    "datasetType", "datasetId", "table", "assetId", "emptyTanks", "emptyTankIds",
                    "lowPressureJunctions", "criticalNodeId", "criticalPressure", "source"
                ]),
                "tankResult" => PropertyFields(sourceName, "tankResult", [
                    "datasetType", "datasetId", "table", "pipeId", "tankId", "outageSupply",
                    "outageEmptyTime", "preLevel", "postLevel", "empty", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // summary repeats magnitude from configuration. pipeResult and tankResult are keyed by
        // assetId, while the two fragility tables are keyed by group.
        if (IsDataset(descriptor, EarthquakeDataset))
        {
            // pipeFragility and tankFragility have identical column lists.
            fields = table switch
            {
                "configuration" => PropertyFields(sourceName, "configuration", [
                    "datasetType", "datasetId", "table", "x", "y", "magnitude", "symbolSize", "rockRatio",
                    "soilRatio", "pipeGroupField", "pipeFragilityCount", "tankFragilityCount", "source"
                ]),
                "pipeFragility" => PropertyFields(sourceName, "pipeFragility", [
                    "datasetType", "datasetId", "table", "group", "curveId", "source"
                ]),
                "tankFragility" => PropertyFields(sourceName, "tankFragility", [
                    "datasetType", "datasetId", "table", "group", "curveId", "source"
                ]),
                "pipeResult" => PropertyFields(sourceName, "pipeResult", [
                    "datasetType", "datasetId", "table", "assetId", "quakeLeakage", "quakeBreakRate", "source"
                ]),
                "tankResult" => PropertyFields(sourceName, "tankResult", [
                    "datasetType", "datasetId", "table", "assetId", "quakeOutOfService", "source"
                ]),
                "summary" => PropertyFields(sourceName, "summary", [
                    "datasetType", "datasetId", "table", "magnitude", "totalLeakage",
                    "maxPipeLeakage", "maxPipeBreakRate", "tanksOutOfService", "source"
                ]),
                _ => fields,
            };
            return fields.Count > 0;
        }

        // Reached when no dataset check matched. It is also reached by a designHgl descriptor
        // asking for a table other than records, unless a later IsDataset check accepts that
        // descriptor.
        return false;
    }

    /// <summary>
    /// A null descriptor or a null DatasetType gives false, because string.Equals returns false
    /// when only one side is null. Names that differ only in case, such as "MSX", match.
    /// </summary>
    private static bool IsDataset(AssetSecondaryDatasetDescriptor descriptor, string datasetType) =>
        string.Equals(descriptor?.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Keys keep the order they are given in and are looked up ignoring case.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Row(params (string Key, object Value)[] values)
    {
        // With this comparer a lookup of "DatasetId" finds "datasetId", and keys that differ only
        // in case collapse into one entry.
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // Uses indexer assignment rather than Add, so a repeated key overwrites the earlier value
        // instead of throwing, and the last value wins.
        foreach (var (key, value) in values)
            row[key] = value;
        return row;
    }

    /// <summary>
    /// Every field is built with the fourth argument fixed to true and the fifth to null. Only
    /// name, caption, category and source vary.
    /// </summary>
    private static AssetFieldMetadata Field(string name, string displayName, string category, string source) =>
        new(name, displayName, category, true, null, source);

    /// <summary>
    /// One visible field per key, captioned from the key name, in the given order.
    /// </summary>
    private static List<AssetFieldMetadata> PropertyFields(string source, string category, params string[] names) =>
        (names ?? Array.Empty<string>()).Select(name => Field(name, ToDisplay(name), category, source)).ToList();

    /// <summary>
    /// Captions come from the catalog, so the fields built here follow the same naming rule the
    /// catalog applies.
    /// </summary>
    private static string ToDisplay(string value) => AssetSecondaryDatasetCatalog.ToDisplay(value);

    /// <summary>
    /// Public instance properties only; a null source or an unknown name gives null.
    /// </summary>
    private static object GetPropertyValue(object source, string propertyName) =>
        source?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)?.GetValue(source);

    /// <summary>
    /// Enums are shown through their type converter, so described enums give their description.
    /// </summary>
    private static object DisplayValue(object value) =>
        value is Enum ? TypeDescriptor.GetConverter(value.GetType()).ConvertToString(value) : value;

    /// <summary>
    /// The request's dataset id wins; a dataset without a default id needs one.
    /// </summary>
    private static bool RequireDatasetId(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor, string label,
        out string datasetId, out string reason)
    {
        // For example, " abc " in the request yields "abc". A null request or a blank id falls
        // back to descriptor.DefaultDatasetId, which is used as given without trimming.
        datasetId = string.IsNullOrWhiteSpace(request?.DatasetId) ? descriptor.DefaultDatasetId : request.DatasetId.Trim();
        // A blank default also fails. With label "MSX", the reason is "MSX secondary reads require
        // datasetId.".
        reason = string.IsNullOrWhiteSpace(datasetId) ? label + " secondary reads require datasetId." : null;
        // The result and reason always agree: the method returns true exactly when reason is null.
        return reason == null;
    }

    /// <summary>
    /// The keys match the voids and breakLines column lists in order. seq is index + 1, so a
    /// zero-based index of 0 gives seq 1.
    /// </summary>
    private static IReadOnlyDictionary<string, object> NamedLayerRow(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        int index, string name, string description, string layer, string source) =>
        Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("seq", index + 1),
            ("name", name), ("description", description), ("layer", layer), ("source", source));

    /// <summary>
    /// The asset id is the mesh index of the mesh table, counted across all areas in area order.
    /// </summary>
    private static bool TryResolveTwoDMesh(CyneTra.Core.Info.TwoDModelInfo modelInfo, string assetId, out long meshIndex,
        out int areaSeq, out int meshSeq, out double elevation, out string reason)
    {
        // All outputs are set first, so every false return leaves meshIndex at -1, the sequence
        // numbers at 0 and elevation at 0.
        meshIndex = -1; areaSeq = 0; meshSeq = 0; elevation = 0d; reason = null;
        // Only an integer in invariant culture passes, and surrounding whitespace is trimmed, so "
        // 12 " works. "1.5" and a null asset id fail to parse, and "-1" parses but is rejected as
        // negative.
        if (!long.TryParse(assetId?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var requested) || requested < 0)
        {
            reason = "2D Modeling result rows require assetId set to a mesh index.";
            return false;
        }

        // index counts the meshes in all areas before the current one, so it is the global index
        // of that area's first mesh.
        long index = 0;
        // A null area list, or an area whose Meshes is null, counts as empty, so such areas add
        // nothing to the count.
        var areas = modelInfo.TwoDAreas ?? new List<CyneTra.Core.Info.TwoDAreaInfo>();
        for (var a = 0; a < areas.Count; a++)
        {
            var meshes = areas[a].Meshes ?? new List<CyneTra.Core.Info.MeshRecord>();
            // Example: areas with 3 and 5 meshes and assetId "4". The first area fails 4 < 3,
            // index becomes 3, and the second area passes 4 < 8.
            if (requested < index + meshes.Count)
            {
                meshIndex = requested;
                // areaSeq and meshSeq are one-based. In the example, areaSeq is 2 and meshSeq is
                // (4 - 3) + 1 = 2.
                areaSeq = a + 1;
                meshSeq = (int)(requested - index) + 1;
                // meshSeq - 1 turns the one-based position back into a list index, so the example
                // reads Z from the second mesh of the second area.
                elevation = meshes[meshSeq - 1].Z;
                return true;
            }
            // Adding the whole area's count moves index to the first mesh of the next area.
            index += meshes.Count;
        }

        // After the loop, index equals the total mesh count. In the example an assetId of "8"
        // reports 8 meshes, and an empty model reports 0.
        reason = $"2D mesh index '{assetId}' is not in the model ({index} meshes).";
        return false;
    }

    /// <summary>
    /// FireFlowRecordRow writes exactly these keys in this order, so a rename or reorder here must
    /// be repeated there to keep rows and columns aligned.
    /// </summary>
    private static readonly string[] FireFlowRecordKeys =
    {
        "datasetType", "datasetId", "table", "assetId", "staticPressure", "demand", "fireflowDemand", "residualPressure",
        "availableFireFlow", "satisfyRequire", "fireFlowPercent", "safetyRating", "criticalJunction", "criticalPressure",
        "criticalPipe", "criticalVelocity", "maxFireFlow", "maxFireFlowCriticalPressure", "maxFireFlowCriticalVelocity",
        "minPressureTime", "maxVelocityTime", "limitingValue", "limitExceeded", "source"
    };

    /// <summary>
    /// Both fire-flow tables share this list, and only the table name, used as the category,
    /// differs.
    /// </summary>
    private static List<AssetFieldMetadata> FireFlowRecordFields(string source, string table) => PropertyFields(source, table, FireFlowRecordKeys);

    /// <summary>
    /// The source column holds this fixed string rather than the source name given to the field
    /// builders, so zones and result rows carry the same value.
    /// </summary>
    private static IReadOnlyDictionary<string, object> FireFlowRecordRow(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        CyneTra.Core.Info.FireflowRecord item) =>
        Row(("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", item.AssetId),
            ("staticPressure", item.StaticPressure), ("demand", item.Demand), ("fireflowDemand", item.FireflowDemand),
            ("residualPressure", item.ResPress), ("availableFireFlow", item.FireAvailableFlow), ("satisfyRequire", item.SatisfyRequire),
            ("fireFlowPercent", item.FFPercent), ("safetyRating", item.FireSaftyRating), ("criticalJunction", item.CJnt),
            ("criticalPressure", item.CPress), ("criticalPipe", item.CPipe), ("criticalVelocity", item.CVel), ("maxFireFlow", item.MFFlow),
            ("maxFireFlowCriticalPressure", item.MaxFFCPress), ("maxFireFlowCriticalVelocity", item.MaxFFCVel),
            ("minPressureTime", item.MinPressTime), ("maxVelocityTime", item.MaxVelTime), ("limitingValue", item.LimitingValue),
            ("limitExceeded", item.LimitExceeded), ("source", "FireflowZoneInfo.FireflowRecords"));

    /// <summary>
    /// The series column is there only for tables that hold more than one curve.
    /// </summary>
    private static List<AssetFieldMetadata> CurvePointFields(string source, string table, string valueName, bool withSeries) =>
        PropertyFields(source, table, withSeries
            ? new[] { "datasetType", "datasetId", "table", "series", "seq", "flow", valueName, "source" }
            : new[] { "datasetType", "datasetId", "table", "seq", "flow", valueName, "source" });

    /// <summary>
    /// Each point becomes one row: seq counts from 1, flow is X, and the column named by valueName
    /// is Y. Points (10, 50) and (20, 45) with "pressure" give seq 1 and 2. A null list gives no
    /// rows.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> CurvePointRows(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        string series, List<CyneTra.Core.Common.CurvePoint> points, string valueName, string source) =>
        (points ?? new List<CyneTra.Core.Common.CurvePoint>()).Select((point, index) =>
        {
            var values = new List<(string, object)> { ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table) };
            // A null series leaves the key out, which lines up with CurvePointFields when
            // withSeries is false. When present, series comes before seq, as in that column list.
            if (series != null)
                values.Add(("series", series));
            values.AddRange(new (string, object)[] { ("seq", index + 1), ("flow", point.X), (valueName, point.Y), ("source", source) });
            return Row(values.ToArray());
        }).ToList();

    /// <summary>
    /// The sequence is lazy, so rows are rebuilt on each enumeration. customerType falls back to
    /// the dictionary key when the entry or its CustomerType is null, and count becomes 0 when the
    /// entry is null.
    /// </summary>
    private static IEnumerable<IReadOnlyDictionary<string, object>> CustomerRows(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        string poundId, string impactType, Dictionary<string, CyneTra.Core.Info.CustomerCount> customers, string source) =>
        (customers ?? new Dictionary<string, CyneTra.Core.Info.CustomerCount>()).Select(item => Row(
            ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("poundId", poundId), ("impactType", impactType),
            ("customerType", item.Value?.CustomerType ?? item.Key), ("count", item.Value?.Count ?? 0), ("source", source)));

    /// <summary>
    /// One row per value of each time step, seq counting the steps from 1.
    /// </summary>
    private static IEnumerable<IReadOnlyDictionary<string, object>> SeriesRows(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        int groupNo, string hydrantRole, string assetId, List<Dictionary<string, float>> series, string source) =>
        (series ?? new List<Dictionary<string, float>>()).SelectMany((step, index) => (step ?? new Dictionary<string, float>()).Select(value => Row(
            ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("groupNo", groupNo), ("hydrantRole", hydrantRole),
            ("assetId", assetId), ("seq", index + 1), ("parameter", value.Key), ("value", value.Value), ("source", source))));

    /// <summary>
    /// RTKValues hold three rows of three: R1..R3, T1..T3, K1..K3.
    /// </summary>
    private static string RdiiParameterName(int index) =>
        index < 9 ? "RTK"[index / 3].ToString() + (index % 3 + 1) : "Parameter" + (index + 1);

    /// <summary>
    /// associatedId is written only for valve rows, in step with CriticalityResultFields.
    /// </summary>
    private static IReadOnlyDictionary<string, object> CriticalityResultRow(AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table,
        string assetId, string associatedId, bool? serviceDisrupted, double? resilience, int? lowPressureNodes, double lowPressureNodePercent,
        double lowPressureDemand, int? highVelocityPipes, double highVelocityPipePercent, int? highHeadlossPipes, double highHeadlossPipePercent,
        double waterServiceAvailability, double impactedDemand, int impactedJunctions, int impactedPopulation, string source)
    {
        // The frame columns and assetId come first, so the optional associatedId, when present,
        // sits between assetId and serviceDisrupted.
        var values = new List<(string, object)> { ("datasetType", descriptor.DatasetType), ("datasetId", datasetId), ("table", table), ("assetId", assetId) };
        // Only null omits the key. An empty string still adds the column, which is how
        // ReadValveResilienceRows keeps associatedId on every row.
        if (associatedId != null)
            values.Add(("associatedId", associatedId));
        // Nullable arguments are stored as they are, so a missing resilience or count becomes a
        // null value rather than zero.
        values.AddRange(new (string, object)[]
        {
            ("serviceDisrupted", serviceDisrupted), ("resilience", resilience), ("lowPressureNodes", lowPressureNodes),
            ("lowPressureNodePercent", lowPressureNodePercent), ("lowPressureDemand", lowPressureDemand), ("highVelocityPipes", highVelocityPipes),
            ("highVelocityPipePercent", highVelocityPipePercent), ("highHeadlossPipes", highHeadlossPipes), ("highHeadlossPipePercent", highHeadlossPipePercent),
            ("waterServiceAvailability", waterServiceAvailability), ("impactedDemand", impactedDemand), ("impactedJunctions", impactedJunctions),
            ("impactedPopulation", impactedPopulation), ("source", source)
        });
        return Row(values.ToArray());
    }

    /// <summary>
    /// Valve break results of a scenario, as saved by the valve resilience run.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> ReadValveResilienceRows(CyneTra.Application.AssetService assetService, string scenario,
        AssetSecondaryDatasetDescriptor descriptor, string datasetId, string table) =>
        (CyneTra.Core.Water.ResilienceData.ReadData(assetService.GetModelValveResiliencePath(scenario)) ?? new List<CyneTra.Core.Water.ResilienceData>())
            .Select(item => CriticalityResultRow(descriptor, datasetId, table, item.AssetId, item.AssociatedID ?? string.Empty,
                item.ServiceDisrupted, item.Resilience, item.LowPressureNode, item.PerLowPresNode, item.LowPresDmd, item.HighVelocityPipe,
                item.PerHighVelPipe, item.HighHeadlossPipe, item.PerHighLossPipe, item.ServAvail, item.ImpactedDmd, item.ImpactedJunctions,
                item.ImpactedPopulation, "ValveResilienceResults.json"))
            .ToList();

    private sealed partial class MsxRows
    {
        /// <summary>
        /// The fields are public and have no initialisers, so each stays null until assigned. Their
        /// names match the three frame columns that open every column list here.
        /// </summary>
        public AssetSecondaryDatasetDescriptor descriptor;

        public string datasetId;

        public string table;
    }
}
