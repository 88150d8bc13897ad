/*
 * Checks that each job resolves the type, factor or link end it is given by one of its other
 * names: a sewer pipe inspection whose scores the score report reads back, the digital twin fields
 * offered per water or sewer model type, the conduit end taken from a map pick, the stored
 * forecast horizon in years, and an age factor split into bands. Most tests first call Start,
 * which bootstraps the host and replaces the singleton asset registry info with a fresh category
 * and an empty temp data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Jobs that name an asset type, factor type or link end by one of its other names.</summary>
[Collection("AssetModule")]
public class AssetTypeNameTests
{
    private static void Start(AssetCategory category)
    {
        TestBootstrapper.Start();
        // A new GUID in the folder name gives every call its own empty folder, so results written
        // by one test are never read by another.
        string folder = Path.Combine(Path.GetTempPath(), "asset-names-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The whole info object is replaced rather than edited, so no category, path or horizon
        // set by an earlier test carries over.
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = category, AssetDataPath = folder };
    }

    [Fact]
    public void ThePipeScoreReportReadsTheScoresThePipeInspectionWrote()
    {
        Start(AssetCategory.Sewer);
        var inspection = new Inspection { InspectionID = 1, PipeID = "P1", Total_Length = 100, Date = new DateTime(2024, 5, 1) };
        inspection.Conditions.Add(new Condition { PACP_Code = "B", Distance = 12 });
        // The inspection's name, Survey1, is the key the score report is queried with below, and
        // the single inspection should give exactly one scored pipe.
        new SewerInspectionWorkflow().RunPipe(new PipeInspectionInfo { Name = "Survey1", DefectCodeStandardId = "pacp-v7", Inspections = new List<Inspection> { inspection } });

        Assert.Equal("P1", Assert.Single(AssetModule.GetPipeScoreResults("Survey1")).PipeID);
    }

    [Fact]
    public void EachModelTypeOffersItsDigitalTwinFields()
    {
        Start(AssetCategory.Water);
        Assert.Contains("Pressure", AssetModule.GetDigitalTwinFieldArray(true, (int)WaterAssetType.Junction));
        Assert.Contains("Power", AssetModule.GetDigitalTwinFieldArray(true, (int)WaterAssetType.Pump));
        Assert.Contains("ValveType", AssetModule.GetDigitalTwinFieldArray(true, (int)WaterAssetType.Valve));
        Assert.Contains("Slope", AssetModule.GetDigitalTwinFieldArray(false, (int)SewerAssetType.Conduit));
    }

    [Fact]
    public void ALinkPickedAtItsStartTakesTheNodeAsItsFromNode()
    {
        // The test needs no registry, so it skips Start and builds the geometry and model
        // directly.
        var line = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, 0), MapPointBuilderEx.CreateMapPoint(100, 0) }, SpatialReferences.WebMercator);
        var conduit = new Conduit { AssetId = "C1", FromNodeId = "MH1", ToNodeId = "OF1" };
        var model = new SWMMModelInfo { Conduits = new List<Conduit> { conduit } };
        // The pick at (1,0) lies 1 unit from the line's start at (0,0), within the tolerance of 5,
        // and 99 from its end, so the position it yields should mark the start.
        var picked = new AssetInfo { AssetID = "C1", NodePosition = GISTools.CloseToLineEnds(MapPointBuilderEx.CreateMapPoint(1, 0, SpatialReferences.WebMercator), line, 5) };

        // Only the from-node is replaced: MH1 becomes MH9 and the to-node OF1 stays.
        Assert.True(model.UpdateLinkFromToID("MH9", new List<AssetInfo> { picked }));
        Assert.Equal(("MH9", "OF1"), (conduit.FromNodeId, conduit.ToNodeId));
    }

    [Fact]
    public void TheForecastUsesTheHorizonTheWizardStores()
    {
        Start(AssetCategory.Water);
        AssetService.GetInstance().AssetRegInfo.PredictionHorizon = PredictionHorizon.FiveYear;
        // The enum value FiveYear must come back as the number 5.
        Assert.Equal(5, AssetService.GetInstance().GetPredictHorizon());
    }

    [Fact]
    public async Task AnAgeFactorIsClassifiedIntoAgeBands()
    {
        Start(AssetCategory.Water);
        var item = new COFItemInfo { COFType = COFType.Attribute, FieldName = "Age" };

        Assert.True(await AssetModule.CreateClassification(true, item));
        // The age breakers expected are the upper bounds 20, 40, 60, 80 and a last band up to 200.
        Assert.Equal(new[] { 20d, 40d, 60d, 80d, 200d }, item.Classes.ConvertAll(c => c.Breaker));
    }
}
