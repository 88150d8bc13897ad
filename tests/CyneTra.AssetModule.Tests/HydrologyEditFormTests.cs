/*
 * Drives the hydrology dialogs the way the add-in opens them, then checks what they wrote to the
 * project settings, the SWMM twin and the geodatabase. The dialogs covered are the catchment
 * delineation steps, outlet assignment, pour points, radar rainfall import and flood reach. Each
 * test builds a throwaway RiskProject and adds the small elevation grid from AddDem, the sewer
 * layers and twin from SewerCatchments, or both. It then hands a tool entry point and a series of
 * callbacks to AssetFormTests.Drive. Each callback returns false while the form it needs is not
 * ready, and true once it has clicked through its step. The ModelService singleton outlives each
 * test, so every test that sets a twin clears it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.SubcatchmentTool;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The catchment delineation and network editing dialogs as their callers open them.</summary>
[Collection("Risk")]
public sealed class HydrologyEditFormTests : IDisposable
{
    /// <summary>
    /// Disposes every open form whose type comes from the module's assembly, so a dialog left open
    /// by a failed step cannot be found by the next test; ToArray copies the list first because
    /// disposing forms changes OpenForms while it is being enumerated.
    /// </summary>
    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches the whole control tree by name; Single throws when the name is missing or used
    /// twice, so a renamed designer control fails the test at once instead of being skipped.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    /// <summary>A 2 by 2 elevation grid of 10 m cells on the map, as the layer "dem.asc".</summary>
    internal static void AddDem(RiskProject project)
    {
        string dem = Path.Combine(project.Folder, "dem.asc");
        // The ASCII grid spans x and y 0 to 20 (two 10 m cells from the 0,0 corner), with
        // elevations 5 and 4 in the top row and 3 and 2 in the bottom row; the tools report the
        // layer by the file name, dem.asc.
        File.WriteAllText(dem, "ncols 2\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n5 4\n3 2\n");
        LayerFactory.Instance.CreateLayer(new Uri(dem), MapView.Active.Map);
    }

    [Fact]
    public void EachDelineationStepKeepsItsRasterAndOutputAndRunsOrSaysWhyNot()
    {
        using var project = new RiskProject();
        // A ModelService is created only when none exists, because the tools reach it through
        // GetInstance and the singleton outlives each test.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        AddDem(project);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        // Each step runs on the raster found, the watershed's pour points too; slope and width
        // stop first on a water project.
        var steps = new (Action Open, string Error)[]
        {
            (GPTools.FillSink, "Fill Sinks ran successfully."), (GPTools.FlowDirection, "Flow Direction ran successfully."),
            (GPTools.FlowAccumulation, "Flow Accumulation ran successfully."), (GPTools.Watershed, "Watershed layer created successfully."),
            (GPTools.CalculateSlope, "Subcatchment data is empty."), (GPTools.CalculateWidth, "Subcatchment data is empty.")
        };
        // Pairs each step with an output name by its position, out0 to out5, so the asserts below
        // can tell which dialog saved which setting.
        foreach (var (open, error, output) in steps.Select((s, i) => (s.Open, s.Error, "out" + i)))
            AssetFormTests.Drive(open, forms =>
            {
                // Picks the newest open form that has a Run button; until the step's dialog shows,
                // the callback returns false and types nothing.
                var form = forms.LastOrDefault(f => f.Controls.Find("btnRun", true).Any());
                if (form == null) return false;
                // The output name is typed before Run so that the saved setting carries this
                // step's own name.
                Find<TextBox>(form, "txtOutput").Text = output;
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.Last();
                // Whichever of the success or error label has become visible carries the outcome;
                // both hidden means the run has not ended yet.
                var label = new[] { "lblOK", "lblError" }.Select(name => Find<Control>(form, name)).FirstOrDefault(l => l.Visible);
                if (label == null) return false;
                // Error holds the expected text either way: the success message for the first four
                // steps, the reason the step stopped for the last two.
                Assert.Equal(error, label.Text);
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            }, forms => forms.Length == 0);

        // Every input raster resolves to dem.asc, the only raster on the map, and every output
        // field holds the name typed into its step, including out4 and out5 from the two steps
        // that stopped with an error.
        var info = project.Service.AssetRegInfo.SubcatchToolInfo;
        Assert.Equal(("dem.asc", "out0"), (info.ElevationLyr, info.OutputFill));
        Assert.Equal(("dem.asc", "out1", "dem.asc", "out2"), (info.FilledLyr, info.OutputFlowDirection, info.FlowDirectionLyr, info.OutputFlowAccum));
        Assert.Equal(("dem.asc", "out3", "out4", "out5"), (info.WatershedFlowDirectionLyr, info.OutputWatershed, info.OutputSlope, info.OutputFlowLength));
    }

    [Fact]
    public void TheVolumeCalculatorSumsTheLengthAndVolumeOfTheSelectedPipes()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // Two pipes, P1 of 100 mm by 100 m and P2 of 200 mm by 500 m; only P2 is selected below,
        // so P1's length and volume must stay out of the summary.
        var model = new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1", Diameter = 100, Length = 100 }, new Core.Water.Pipe { AssetId = "P2", Diameter = 200, Length = 500 } } };
        // LPS is the flow unit under which the summary is expected in metres and cubic metres.
        model.OptionHydraulic.FlowUnit = Core.Water.FlowUnit.LPS;
        ModelService.GetInstance().ModelInfo = model;
        // wPressurizedMain is a pipe layer already on the RiskProject map; its FacilityID values
        // match the twin's AssetId values.
        var pipes = (FeatureLayer)MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        // Selection runs through QueuedTask.Run, and Wait blocks until P2 is selected, so the
        // calculator opens on that selection.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => pipes.Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID = 'P2'" })).Wait();

        string summary = null;
        try
        {
            AssetFormTests.Drive(ToolUtl.PipeVolumeCalculator, forms =>
            {
                var form = forms.OfType<frmPipeVolumeCalculator>().SingleOrDefault();
                // The summary is taken only once it contains "Volume", which means the calculation
                // has filled it; until then the callback returns false.
                if (form == null || !Find<RichTextBox>(form, "txtSummary").Text.Contains("Volume")) return false;
                summary = Find<RichTextBox>(form, "txtSummary").Text;
                form.Close();
                return true;
            });
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // 500 m of 200 mm pipe: pi x 0.1 x 0.1 x 500 = 15.7 m3.
        Assert.Contains("Selected Pipes: \t1", summary);
        Assert.Contains("500 m", summary);
        Assert.Contains("15.7 m3", summary);
    }

    /// <summary>
    /// Turns the project into a sewer one with two subcatchments (S1 from 0,0 to 100,100, S2 east
    /// of it), junctions J1 and J2 in S1, J3 in S2 and rainfall grid cells G1 and G2 (the west and
    /// east halves of S1), as layers, mappings and the SWMM twin.
    /// </summary>
    internal static SWMMModelInfo SewerCatchments(RiskProject project)
    {
        // A fresh file geodatabase in the project folder holds the three test layers; it is
        // disposed when the method returns.
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "sewer.gdb"))));
        var builder = new SchemaBuilder(gdb);
        // Each class has only the 20-character AssetID text field and a Web Mercator shape, the
        // spatial reference every geometry below uses.
        foreach (var (name, shape) in new[] { ("Subcatchments", GeometryType.Polygon), ("Junctions", GeometryType.Point), ("RainGrid", GeometryType.Polygon) })
            builder.Create(new FeatureClassDescription(name, new[] { FieldDescription.CreateStringField("AssetID", 20) }, new ShapeDescription(shape, SpatialReferences.WebMercator)));
        // Build must succeed before any row is written to these classes.
        Assert.True(builder.Build());
        // Writes one feature and adds its class to the map only on the class's first row, so each
        // table appears as exactly one layer named after it.
        void Add(string table, string id, Geometry shape)
        {
            using var features = gdb.OpenDataset<FeatureClass>(table);
            using var buffer = features.CreateRowBuffer();
            buffer["AssetID"] = id;
            buffer["SHAPE"] = shape;
            features.CreateRow(buffer).Dispose();
            if (MapView.Active.Map.FindLayers(table).Count == 0) LayerFactory.Instance.CreateFeatureLayer(features, MapView.Active.Map, 0, table);
        }
        // A rectangle from x to x plus width and from y 0 to 100; the default width gives the 100
        // by 100 subcatchment squares, and width 50 gives the half-width rain cells.
        Polygon Square(double x, double width = 100) => PolygonBuilderEx.CreatePolygon(new[] { MapPointBuilderEx.CreateMapPoint(x, 0), MapPointBuilderEx.CreateMapPoint(x, 100), MapPointBuilderEx.CreateMapPoint(x + width, 100), MapPointBuilderEx.CreateMapPoint(x + width, 0) }, SpatialReferences.WebMercator);
        Add("Subcatchments", "S1", Square(0));
        Add("Subcatchments", "S2", Square(200));
        // G1 covers x 0 to 50 and G2 x 50 to 100, so each covers exactly half of S1, and neither
        // touches S2 at x 200 to 300.
        Add("RainGrid", "G1", Square(0, 50));
        Add("RainGrid", "G2", Square(50, 50));
        // All junctions sit at y 50: J1 at x 20 and J2 at x 60 fall inside S1, and J3 at x 250
        // falls inside S2.
        foreach (var (id, x) in new[] { ("J1", 20), ("J2", 60), ("J3", 250) }) Add("Junctions", id, MapPointBuilderEx.CreateMapPoint(x, 50, SpatialReferences.WebMercator));

        var regInfo = project.Service.AssetRegInfo;
        // Switching to Sewer and mapping the junction and subcatchment layers to their AssetID
        // field lets the tools match map features to twin elements by ID.
        regInfo.AssetCategory = AssetCategory.Sewer;
        (regInfo.LayerMappingInfo((int)SewerAssetType.Junction).LayerName, regInfo.LayerMappingInfo((int)SewerAssetType.Junction).IDField) = ("Junctions", "AssetID");
        (regInfo.GetSubcatchmentLayerMappingInfo().LayerName, regInfo.GetSubcatchmentLayerMappingInfo().IDField) = ("Subcatchments", "AssetID");
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // The twin mirrors the layers, except that S2 already has outlet J9, which is not one of
        // the junctions; junction elevations fall from J1 (5) through J2 (3) to J3 (1).
        return ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo
        {
            Subcatchments = new() { new Subcatchment { AssetId = "S1" }, new Subcatchment { AssetId = "S2", Outlet = "J9" } },
            Junctions = new() { new Junction { AssetId = "J1", Elevation = 5, X = 20, Y = 50 }, new Junction { AssetId = "J2", Elevation = 3, X = 60, Y = 50 }, new Junction { AssetId = "J3", Elevation = 1, X = 250, Y = 50 } }
        };
    }

    [Fact]
    public void EachSubcatchmentWithoutAnOutletGetsItsLowestJunction()
    {
        using var project = new RiskProject();
        var model = SewerCatchments(project);
        string result = null;
        try
        {
            AssetFormTests.Drive(GPTools.AssignOutlet, forms =>
            {
                var form = forms.OfType<frmAssignOutlet>().SingleOrDefault();
                if (form == null) return false;
                // With lowest invert chosen, S1's candidates are J1 at elevation 5 and J2 at 3, so
                // J2 is chosen; S2 is skipped because it already has an outlet.
                Find<RadioButton>(form, "optLowestInvert").Checked = true;
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<frmAssignOutlet>().Single();
                if (!Find<Label>(form, "lblOK").Visible && !Find<Label>(form, "lblError").Visible) return false;
                result = Find<Label>(form, "lblOK").Text;
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            });
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // Only S1 was given an outlet, so the count is 1, and S2 keeps J9 even though J3 lies
        // inside it.
        Assert.Equal("Total number of outlets assigned: 1", result);
        Assert.Equal(new[] { "J2", "J9" }, model.Subcatchments.Select(s => s.Outlet));
        // The chosen method is kept in the project's subcatchment tool settings.
        Assert.True(project.Service.AssetRegInfo.SubcatchToolInfo.OutletLowestInvert);
    }

    [Fact]
    public void AJunctionMissingFromTheTwinIsNotTakenAsTheLowestOutlet()
    {
        using var project = new RiskProject();
        var model = SewerCatchments(project);
        // J2 stands in the junction layer but not in the twin.
        model.Junctions.RemoveAll(j => j.AssetId == "J2");
        try
        {
            AssetFormTests.Drive(GPTools.AssignOutlet, forms =>
            {
                var form = forms.OfType<frmAssignOutlet>().SingleOrDefault();
                if (form == null) return false;
                // Runs with the outlet method the form opens with.
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<frmAssignOutlet>().Single();
                if (!Find<Label>(form, "lblOK").Visible && !Find<Label>(form, "lblError").Visible) return false;
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            });
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // J2 is lower than J1 but is absent from the twin, so it is passed over and J1 becomes
        // S1's outlet.
        Assert.Equal("J1", model.Subcatchments[0].Outlet);
    }

    [Fact]
    public void PourPointsAreMadeFromTheTwinsNodesAndSnappedOntoTheFlowAccumulationGrid()
    {
        using var project = new RiskProject();
        SewerCatchments(project);
        AddDem(project);
        // The geodatabase read after the run is named after this key plus .gdb, which gives
        // Risk.aprx.gdb.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        try
        {
            AssetFormTests.Drive(GPTools.CreatePourPoints, forms =>
            {
                var form = forms.OfType<frmSnapOutlet>().SingleOrDefault();
                if (form == null) return false;
                // The name becomes the snapped raster, which is found on the map below as
                // outlets.tif.
                Find<TextBox>(form, "txtOutput").Text = "outlets";
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<frmSnapOutlet>().Single();
                if (!Find<Label>(form, "lblOK").Visible && !Find<Label>(form, "lblError").Visible) return false;
                Assert.Equal("Pour point layer created successfully.", Find<Label>(form, "lblOK").Text);
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            });
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // The pour points are written as features to the project-key geodatabase.
        using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "Risk.aprx.gdb"))));
        using var cursor = gdb.OpenDataset<FeatureClass>("PourPoints").Search();
        var points = new System.Collections.Generic.List<(string, double)>();
        while (cursor.MoveNext()) points.Add(((string)cursor.Current["AssetId"], ((MapPoint)((Feature)cursor.Current).GetShape()).X));
        // The points keep the twin's junction X values, in twin order, while the snapping works on
        // the raster.
        Assert.Equal(new[] { ("J1", 20d), ("J2", 60d), ("J3", 250d) }, points);
        // On the 2 by 2 grid of the flow accumulation raster, J1 (20, 50) lies outside, as the others.
        var outlets = ((RasterLayer)MapView.Active.Map.FindLayers("outlets.tif").Single()).GetRaster();
        // The snapped output keeps the 2 by 2 size of the flow accumulation grid, which resolved
        // to dem.asc.
        Assert.Equal((2, 2), (outlets.GetWidth(), outlets.GetHeight()));
        Assert.Equal(("dem.asc", "outlets"), (project.Service.AssetRegInfo.SubcatchToolInfo.FlowAccumLyr, project.Service.AssetRegInfo.SubcatchToolInfo.OutPourPoint));
    }

    /// <summary>A later run finds the PourPoints class an earlier one made, and goes on with it.</summary>
    [Fact]
    public async System.Threading.Tasks.Task ThePourPointClassAnEarlierRunMadeCountsAsCreated()
    {
        using var project = new RiskProject();
        string gdb = Path.Combine(project.Folder, "Risk.aprx.gdb");
        // The first call makes the PourPoints class in a new geodatabase.
        Assert.True(await GISTools.CreatePourPointGeodatabase(gdb, SpatialReferences.WebMercator));
        // The second call finds the class the first one made, and still has to report success.
        Assert.True(await GISTools.CreatePourPointGeodatabase(gdb, SpatialReferences.WebMercator));
    }

    [Fact]
    public void TheRadarRainfallImportGivesEachSubcatchmentTheAreaWeightedRainfallOfItsGridCells()
    {
        using var project = new RiskProject();
        var model = SewerCatchments(project);
        string csv = Path.Combine(project.Folder, "radar.csv");
        // Two 15-minute rows of rainfall per cell: G1 has 2 then 6, and G2 has 4 then 8.
        File.WriteAllText(csv, "Time,G1,G2\n01/01/2024 00:00,2,4\n01/01/2024 00:15,6,8\n");
        try
        {
            Assert.Equal("1 time series imported successfully.", ImportRadarRainfall(csv, false));
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // S1 lies half in G1 and half in G2; S2 in no cell.
        Assert.Equal(new[] { "RG1", null }, model.Subcatchments.Select(s => s.Raingage));
        var gage = model.Raingages.Single();
        // The 0:15 interval is the gap between the times of the two rows.
        Assert.Equal(("TS1", "0:15"), (gage.TimeSeries, gage.Interval));
        // S1's depths are the area-weighted mean of its two halves: 0.5 x 2 + 0.5 x 4 = 3, and 0.5
        // x 6 + 0.5 x 8 = 7; each value row holds the time at index 1 and the depth at index 2.
        Assert.Equal(new[] { "00:00 3", "00:15 7" }, model.TimeSeries.Single().Values.Select(v => v[1] + " " + v[2]));
        // The layer, ID field and file used are saved in the project settings.
        Assert.Equal(("RainGrid", "AssetID", csv), (project.Service.AssetRegInfo.RainfallGridLayer, project.Service.AssetRegInfo.RainfallIDField, project.Service.AssetRegInfo.RainfallDatasource));
    }

    [Fact]
    public void SubcatchmentsSharingARainGaugeEachKeepTheirOwnImportedRainfall()
    {
        using var project = new RiskProject();
        var model = SewerCatchments(project);
        // Both subcatchments start on the same gauge, so a single shared series would give them
        // identical depths.
        model.Subcatchments.ForEach(s => s.Raingage = "RG1");
        using (var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "sewer.gdb")))))
        using (var grid = gdb.OpenDataset<FeatureClass>("RainGrid"))
        using (var buffer = grid.CreateRowBuffer())
        {
            // G3 covers S2.
            buffer["AssetID"] = "G3";
            buffer["SHAPE"] = PolygonBuilderEx.CreatePolygon(new[] { MapPointBuilderEx.CreateMapPoint(200, 0), MapPointBuilderEx.CreateMapPoint(200, 100), MapPointBuilderEx.CreateMapPoint(300, 100), MapPointBuilderEx.CreateMapPoint(300, 0) }, SpatialReferences.WebMercator);
            grid.CreateRow(buffer).Dispose();
        }
        string csv = Path.Combine(project.Folder, "radar.csv");
        // G3 reads 9 at both times, unlike G1 and G2.
        File.WriteAllText(csv, "Time,G1,G2,G3\n01/01/2024 00:00,2,4,9\n01/01/2024 00:15,6,8,9\n");
        try
        {
            // Runs with chkOverwrite checked, the case where the subcatchments already hold a
            // gauge.
            ImportRadarRainfall(csv, true);
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // Follows each subcatchment to its gauge, then to that gauge's series and depths: S1 gets
        // 3 and 7 from its halves of G1 and G2, and S2 gets 9 and 9 from G3 alone.
        Assert.Equal(new[] { "3 7", "9 9" }, model.Subcatchments.Select(s => string.Join(" ",
            model.TimeSeries.Single(t => t.AssetId == model.Raingages.Single(g => g.AssetId == s.Raingage).TimeSeries).Values.Select(v => v[2]))));
    }

    /// <summary>Import Rainfall on the grid layer RainGrid (cells by AssetID) from the .csv; gives the message it ends with.</summary>
    static string ImportRadarRainfall(string csv, bool overwrite)
    {
        string done = null;
        // The first callback picks the layer; the next waits for the ID field list, then sets the
        // ID, file and overwrite flag and runs; the third waits for the result and closes both
        // forms; the last waits until no form is open.
        AssetFormTests.Drive(GISTools.ImportRainfallData, forms =>
        {
            var form = forms.OfType<frmImportRainfall>().SingleOrDefault();
            if (form == null) return false;
            Find<ComboBox>(form, "cmbLayer").SelectedItem = "RainGrid";
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmImportRainfall>().Single();
            // The ID field list fills only after the layer choice has been handled, so this
            // callback returns false until the list has items.
            if (Find<ComboBox>(form, "cmbIDField").Items.Count == 0) return false;
            Find<ComboBox>(form, "cmbIDField").SelectedItem = "AssetID";
            Find<TextBox>(form, "txtDataource").Text = csv;
            Find<CheckBox>(form, "chkOverwrite").Checked = overwrite;
            Find<Button>(form, "btnRun").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmImportRainfall>().Single();
            // The result label on this form is a TextBox, so it is found as one.
            if (!Find<TextBox>(form, "lblOK").Visible) return false;
            done = Find<TextBox>(form, "lblOK").Text;
            // The progress form is still open after the import, and it has to be closed for the
            // final wait on no open forms to end.
            forms.OfType<frmCreateProgressStatus>().Single().Close();
            Find<Button>(form, "btnClose").PerformClick();
            return true;
        }, forms => forms.Length == 0);
        return done;
    }

    [Fact]
    public void TheFloodReachInterpolatesEachNodesHeadIntoTheFloodRaster()
    {
        using var project = new RiskProject();
        SewerCatchments(project);
        AddDem(project);
        // The key the add-in gives the bare Risk.aprx; its geodatabase is the one the host made with the project.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk"));
        try
        {
            AssetFormTests.Drive(FloodModelingTools.FloodReach, forms =>
            {
                var form = forms.OfType<FloodModeling.frmFloodReach>().SingleOrDefault();
                if (form == null) return false;
                // Runs with the dialog's defaults; the elevation layer resolves to dem.asc, the
                // only raster on the map.
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<FloodModeling.frmFloodReach>().Single();
                if (!Find<Label>(form, "lblOK").Visible && !Find<Label>(form, "lblError").Visible) return false;
                Assert.Equal("Flood raster created successfully.", Find<Label>(form, "lblOK").Text);
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            });
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "Risk.gdb"))));
        using var cursor = gdb.OpenDataset<FeatureClass>("HGLPoints").Search();
        var points = new System.Collections.Generic.List<string>();
        while (cursor.MoveNext()) points.Add((string)cursor.Current["AssetId"]);
        // There is one HGL point for each twin junction, in twin order.
        Assert.Equal(new[] { "J1", "J2", "J3" }, points);
        // The elevation layer used by the run is saved in the flood modeling settings.
        Assert.Equal("dem.asc", project.Service.AssetRegInfo.FloodModelingInfo.ElevationLyr);
        // The head surface spans the nodes (x 20 to 250); the flood raster is laid on it.
        var hgl = ((RasterLayer)MapView.Active.Map.FindLayers("Flood.tif").Single()).GetRaster();
        Assert.Equal((250, 1), (hgl.GetWidth(), hgl.GetHeight()));
    }

    /// <summary>The saved elevation layer is not on the map, which holds no raster: Run says so and saves nothing.</summary>
    [Fact]
    public void TheFloodReachWithoutAnElevationLayerRunsNothingAndKeepsTheSavedOne()
    {
        using var project = new RiskProject();
        // The saved setting names dem.asc, but AddDem is not called, so the map holds no raster
        // for the dialog to offer.
        project.Service.AssetRegInfo.FloodModelingInfo = new Core.Info.FloodModelingInfo { ElevationLyr = "dem.asc" };

        AssetFormTests.Drive(FloodModelingTools.FloodReach, forms =>
        {
            var form = forms.OfType<FloodModeling.frmFloodReach>().SingleOrDefault();
            if (form == null) return false;
            Find<Button>(form, "btnRun").PerformClick();
            // Run refuses at once, so the error text can be read in the same callback that clicked
            // it.
            Assert.Equal("Elevation layer can not be empty.", Find<Label>(form, "lblError").Text);
            Find<Button>(form, "btnClose").PerformClick();
            return true;
        }, forms => !forms.OfType<FloodModeling.frmFloodReach>().Any());

        // The refused run leaves the saved elevation layer as it was.
        Assert.Equal("dem.asc", project.Service.AssetRegInfo.FloodModelingInfo.ElevationLyr);
    }
}
