/*
 * Serves defect codes, rehab costs and water or sewer model reference tables, reading them from
 * the application's singleton asset and model services. ResolveContext builds the context that the
 * other methods take. GetDefectCodes and GetRehabCosts key off its asset type id, and
 * GetModelReferenceRows uses its scenario name to choose between the live model and one opened for
 * reading. Each table comes back as a list of plain objects: an option object, a whole collection,
 * or point rows flattened by the private helpers. Missing services, models, collections and
 * unknown table names give empty lists rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CurveType = CyneTra.Editor.SWMM.CurveType;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Legacy asset-service bridge for secondary model reference tables.
/// </summary>
internal sealed class AssetServiceReferenceDataSource : IAssetReferenceDataSource
{
    public AssetReferenceSourceContext ResolveContext(string assetDomain, string assetType)
    {
        // Asks the resolver to default to the active asset type, then copies its readiness, ids,
        // names, default-used flag and failure reason into the context unchanged.
        AssetServiceContextResolution readiness =
            AssetServiceContextResolver.Resolve(
                assetDomain,
                assetType,
                defaultToActiveAssetType: true,
                assetTypeFailureReason: "Asset type must resolve to an active AquaTwin asset type.");

        return new AssetReferenceSourceContext(
            readiness.Ready,
            readiness.AssetDomain,
            readiness.AssetTypeId,
            readiness.AssetType,
            readiness.AssetTypeName,
            readiness.UsedActiveAssetTypeDefault,
            readiness.Reason,
            string.Empty);
    }

    public IReadOnlyList<DefectCode> GetDefectCodes(AssetReferenceSourceContext context)
    {
        // A missing service instance and a null result from it both become an empty list, so
        // callers can enumerate the result without null checks.
        return AssetService.GetInstance()?.GetDefectCodes(context.AssetTypeId)
               ?? new List<DefectCode>();
    }

    public IReadOnlyList<RehabCost> GetRehabCosts(AssetReferenceSourceContext context)
    {
        return AssetService.GetInstance()?.GetRehabCosts(context.AssetTypeId)
               ?? new List<RehabCost>();
    }

    public IReadOnlyList<object> GetModelReferenceRows(string table, AssetReferenceSourceContext context)
    {
        ModelService modelService = ModelService.GetInstance();
        AssetService assetService = AssetService.GetInstance();
        string activeScenario = AssetDataService.ResolveScenarioName(null, assetService?.AssetRegInfo?.ActiveScenario);
        string scenario = AssetDataService.ResolveScenarioName(context.ScenarioName, activeScenario);
        // Separate water and sewer models are opened for reading only when the requested scenario
        // differs from the active one; otherwise the models already loaded in the model service
        // are used.
        bool scenarioRead = !AssetDataService.IsSameScenario(scenario, activeScenario);
        WaterModelInfo? water = scenarioRead
            ? AssetDataService.OpenWaterModelInfoForRead(assetService, modelService, scenario)
            : modelService?.ModelInfo;

        SWMMModelInfo? sewer = scenarioRead
            ? AssetDataService.OpenSewerModelInfoForRead(assetService, scenario)
            : modelService?.SWMMModelInfo;

        // Table names are matched exactly and case-sensitively, and an unknown name returns an
        // empty list. Option tables give at most one row and collections give one row per item.
        // The curve point and time series value tables give one row per point.
        return table switch
        {
            "waterHydraulics" => Single(water?.OptionHydraulic),
            "waterQuality" => Single(water?.OptionQuality),
            "waterReaction" => Single(water?.OptionReaction),
            "waterTimes" => Single(water?.OptionTime),
            "waterEnergy" => Single(water?.OptionEnergy),
            "waterPatterns" => water?.Patterns?.Cast<object>().ToList() ?? new List<object>(),
            "waterPatternValues" => CyneTra.Core.Water.PatternDataRec.GetList(water?.Patterns)?.Cast<object>().ToList() ?? new List<object>(),
            "waterCurves" => water?.Curves?.Cast<object>().ToList() ?? new List<object>(),
            "waterCurvePoints" => WaterCurvePoints(water?.Curves).Cast<object>().ToList(),
            "waterPumpCurves" => water?.Curves?.Where(curve => curve.Type == WaterCurveType.Pump).Cast<object>().ToList() ?? new List<object>(),
            "waterSimpleControls" => water?.Controls?.Cast<object>().ToList() ?? new List<object>(),
            "waterRuleBasedControls" => RuleBasedControlRows(water?.RuleBasedControls).Cast<object>().ToList(),
            "waterSystemHeadCurveOptions" => Single(water?.OptionSystemCurve),
            "sewerGeneral" => Single(sewer?.OptionSimulation?.OptionGeneral),
            "sewerDates" => Single(sewer?.OptionSimulation?.OptionDates),
            "sewerTimeSteps" => Single(sewer?.OptionSimulation?.OptionTimeSteps),
            "sewerDynamicWave" => Single(sewer?.OptionSimulation?.OptionDynamicWave),
            "sewerImplicitFsgi" => Single(sewer?.OptionSimulation?.OptionImplicit),
            "sewerInterfaceFiles" => sewer?.InterfaceFiles?.Cast<object>().ToList() ?? new List<object>(),
            "sewerEvents" => sewer?.TimeEvents?.Cast<object>().ToList() ?? new List<object>(),
            "sewerClimatology" => Single(sewer?.Climatology),
            "sewerAquifers" => sewer?.Aquifers?.Cast<object>().ToList() ?? new List<object>(),
            "sewerSnowPacks" => sewer?.SnowPacks?.Cast<object>().ToList() ?? new List<object>(),
            "sewerUnitHydrographs" => UHDataRec.GetList(sewer?.UHGroups)?.Cast<object>().ToList() ?? new List<object>(),
            "sewerLidControls" => sewer?.LIDControls?.Cast<object>().ToList() ?? new List<object>(),
            "sewerStreets" => sewer?.Streets?.Cast<object>().ToList() ?? new List<object>(),
            "sewerInlets" => sewer?.Inlets?.Cast<object>().ToList() ?? new List<object>(),
            "sewerTransects" => sewer?.Transects?.Cast<object>().ToList() ?? new List<object>(),
            "sewerControls" => RuleBasedControlRows(sewer?.RuleBasedControls).Cast<object>().ToList(),
            "sewerPollutants" => sewer?.Pollutants?.Cast<object>().ToList() ?? new List<object>(),
            "sewerLandUses" => sewer?.Landuses?.Cast<object>().ToList() ?? new List<object>(),
            "sewerH2S" => Single(sewer?.H2S),
            "sewerCurves" => sewer?.Curves?.Cast<object>().ToList() ?? new List<object>(),
            "sewerCurvePoints" => SewerCurvePoints(sewer?.Curves).Cast<object>().ToList(),
            "sewerPumpCurves" => FilterSewerCurves(sewer?.Curves, CurveType.PUMP).Cast<object>().ToList(),
            "sewerRatingCurves" => FilterSewerCurves(sewer?.Curves, CurveType.RATING).Cast<object>().ToList(),
            "sewerStorageCurves" => FilterSewerCurves(sewer?.Curves, CurveType.STORAGE).Cast<object>().ToList(),
            "sewerTimeSeries" => sewer?.TimeSeries?.Cast<object>().ToList() ?? new List<object>(),
            "sewerTimeSeriesValues" => TimeSeriesPoints(sewer?.TimeSeries).Cast<object>().ToList(),
            "sewerPatterns" => sewer?.Patterns?.Cast<object>().ToList() ?? new List<object>(),
            "sewerPatternValues" => CyneTra.Editor.SWMM.PatternDataRec.GetList(sewer?.Patterns)?.Cast<object>().ToList() ?? new List<object>(),
            _ => new List<object>()
        };
    }

    /// <summary>
    /// Turns a single option object into a one-row table; null gives zero rows, so a missing model
    /// section reads as empty rather than as a null row.
    /// </summary>
    private static IReadOnlyList<object> Single(object? value)
    {
        return value == null ? new List<object>() : new List<object> { value };
    }

    /// <summary>
    /// Rule-based controls are held as one block of text and returned whole as a single row, not
    /// split into separate rules; blank text gives no rows.
    /// </summary>
    private static IReadOnlyList<RuleBasedControlText> RuleBasedControlRows(string? text)
    {
        return string.IsNullOrWhiteSpace(text)
            ? new List<RuleBasedControlText>()
            : new List<RuleBasedControlText> { new(text!) };
    }

    /// <summary>
    /// Water curves are labelled by their ID, while sewer curves below use AssetId; both go through
    /// AddCurvePoints, so their point rows have the same shape.
    /// </summary>
    private static IReadOnlyList<ReferenceCurvePoint> WaterCurvePoints(IEnumerable<CyneTra.Core.Water.Curve>? curves)
    {
        var rows = new List<ReferenceCurvePoint>();
        if (curves == null) return rows;
        foreach (CyneTra.Core.Water.Curve curve in curves)
        {
            AddCurvePoints(rows, curve.ID, curve.Type.ToString(), curve.Values);
        }
        return rows;
    }

    private static IReadOnlyList<ReferenceCurvePoint> SewerCurvePoints(IEnumerable<CyneTra.Editor.SWMM.Curve>? curves)
    {
        var rows = new List<ReferenceCurvePoint>();
        if (curves == null) return rows;
        foreach (CyneTra.Editor.SWMM.Curve curve in curves)
        {
            AddCurvePoints(rows, curve.AssetId, curve.Type.ToString(), curve.Values);
        }
        return rows;
    }

    /// <summary>
    /// Emits one row per point, taking its first two values as x and y and ignoring any further
    /// values. Points with fewer than two values are skipped, but the index still counts them, e.g.
    /// values [[0,1],[2],[3,4]] give rows at indexes 0 and 2. A null values array adds nothing.
    /// </summary>
    private static void AddCurvePoints(List<ReferenceCurvePoint> rows, string? id, string? type, float[][]? values)
    {
        if (values == null) return;
        for (int idx = 0; idx < values.Length; idx++)
        {
            float[] point = values[idx];
            if (point.Length < 2) continue;
            rows.Add(new ReferenceCurvePoint(id, type, idx, point[0], point[1]));
        }
    }

    /// <summary>
    /// Keeps only curves of the requested type; a null collection gives an empty list.
    /// </summary>
    private static IReadOnlyList<CyneTra.Editor.SWMM.Curve> FilterSewerCurves(IEnumerable<CyneTra.Editor.SWMM.Curve>? curves, CurveType type)
    {
        return curves?.Where(curve => curve.Type == type).ToList() ?? new List<CyneTra.Editor.SWMM.Curve>();
    }

    /// <summary>
    /// Flattens every series into one row per entry, restarting the index at 0 for each series; a
    /// series whose Values is null is skipped.
    /// </summary>
    private static IReadOnlyList<ReferenceTimeSeriesPoint> TimeSeriesPoints(IEnumerable<CyneTra.Editor.SWMM.TimeSeries>? series)
    {
        var rows = new List<ReferenceTimeSeriesPoint>();
        if (series == null) return rows;
        foreach (CyneTra.Editor.SWMM.TimeSeries item in series)
        {
            if (item.Values == null) continue;
            for (int idx = 0; idx < item.Values.Count; idx++)
            {
                string[] value = item.Values[idx];
                // Takes up to three text columns from each entry without parsing them and fills
                // missing ones with empty strings, e.g. a two-element entry ["0:00", "1.5"] gets
                // an empty third column.
                rows.Add(new ReferenceTimeSeriesPoint(
                    item.AssetId,
                    idx,
                    value.Length > 0 ? value[0] : string.Empty,
                    value.Length > 1 ? value[1] : string.Empty,
                    value.Length > 2 ? value[2] : string.Empty));
            }
        }
        return rows;
    }
}
