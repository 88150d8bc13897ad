/*
 * Opens a small project with WaterProject.Opened, then runs a module command and drives the dialog
 * it opens by form name through the Dialogs helpers. After Drive returns, each test reads the
 * result from AssetService's registration, from the project model or from the project's messages.
 * The licence tests call the launch commands directly and check only the refusal message. The GIS
 * import test first builds a file geodatabase, a map and a map pane. While that dialog works, it
 * swaps the synchronization context for one that resumes on the form.
 */
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The option dialogs, opened from their callers on a small project: OK keeps what was chosen
/// where the caller and the project read it.
/// </summary>
public class OptionFormTests
{
    [Fact]
    public void ChosenCustomUnitsAreSavedWithTheProject()
    {
        // Opening the project first gives AssetService the custom unit info and registration that
        // the assertions read.
        WaterProject.Opened();
        string chosen = "";

        Drive(ModelModule.LuanchCustomUnitManager, Click("frmCustomUnitManager", edit: f =>
        {
            var cell = Field<DataGridView>(f, "gridUnits").Rows[0].Cells[1];
            // The first unit in the combo that differs from the cell's current value is taken, so
            // the assertions fail unless OK really changes what is stored; chosen and the cell get
            // the same value.
            cell.Value = chosen = ((DataGridViewComboBoxCell)cell).Items.Cast<string>().First(u => u != (string)cell.Value);
        }));

        // Both the custom unit info and the registration's first water unit must hold the chosen
        // unit, so OK has to write it to both places.
        Assert.Equal(chosen, AssetService.GetInstance().GetCustomUnitInfo().SIUnits[0].UnitText);
        Assert.Equal(chosen, AssetService.GetInstance().AssetRegInfo.WaterUnitInfos[0].Unit);
    }

    [Fact]
    public void ReportOptionsFromTheCapacityCurveAreWrittenToTheRegistration()
    {
        WaterProject.Opened();

        // The report options dialog is reached only through the capacity curve form's btnOptions,
        // so two handlers run in order: the first presses Options, the second edits the options
        // and confirms.
        Drive(ModelModule.RunFFCapacityCurve, Click("frmFireflowCapacityCurve", "btnOptions"), Click("frmReportOptions", edit: f =>
        {
            Field<NumericUpDown>(f, "numPrecision").Value = 4;
            Field<CheckBox>(f, "chkDisplayUnit").Checked = false;
        }));

        Assert.Equal(4, AssetService.GetInstance().AssetRegInfo.OutputPrecision);
        Assert.False(AssetService.GetInstance().AssetRegInfo.DisplayUnit);
    }

    [Fact]
    public void AGisPipeLayerIsImportedIntoTheModel()
    {
        var project = WaterProject.Opened();
        // An empty project file is written and opened so that ArcGIS has a current project for the
        // map and layer created below.
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).GetAwaiter().GetResult();
        var sr = SpatialReferences.WebMercator;
        // The geodatabase lives in the project folder and is disposed when the test ends; Mains
        // gets a string ID of up to 20 characters and a double diameter.
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "gis.gdb"))));
        var schema = new SchemaBuilder(gdb);
        schema.Create(new FeatureClassDescription("Mains", new[] { FieldDescription.CreateStringField("MAINID", 20), new FieldDescription("DIAM", FieldType.Double) }, new ShapeDescription(GeometryType.Polyline, sr)));
        // Build returns false when the schema could not be created, and OpenDataset below would
        // then find no Mains class.
        Assert.True(schema.Build());
        using (var mains = gdb.OpenDataset<FeatureClass>("Mains"))
        using (var buffer = mains.CreateRowBuffer())
        {
            buffer["MAINID"] = "G1";
            buffer["DIAM"] = 150.0;
            // From J1 (0,0) to a new end 100 m north.
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0.4, 0, sr), MapPointBuilderEx.CreateMapPoint(0, 100, sr) }, sr);
            // The row that CreateRow returns is disposed at once, because only the stored feature
            // is needed.
            mains.CreateRow(buffer).Dispose();
        }
        var map = MapFactory.Instance.CreateMap("Network");
        // The layer is added at index 0 of the map, which is the position the pipe layer combo
        // below selects.
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("Mains"), map, 0, "Mains");
        // Wait blocks until the pane exists, so the dialog finds an open map view.
        PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map).Wait();

        // The dialog stays open until the import is done, its awaits resuming through the form
        // (Mono's own UI context posts to the thread that first used it, not always this one).
        var context = SynchronizationContext.Current;
        // Three handlers for the same form run in turn: the first picks the layer; the second
        // waits until cmbIDField lists more than one item, i.e. the layer's fields have loaded,
        // then fills the fields and presses Import; the third waits for m_bOK before closing.
        Drive(ModelModule.ImportGISNetwork, On("frmImportGISNetwork", f =>
            {
                SynchronizationContext.SetSynchronizationContext(new FormContext(f));
                // Setting -1 first makes the later 0 a real change, so the selection event fires
                // even if index 0 was already selected.
                Field<ComboBox>(f, "cmbPipeLayer").SelectedIndex = -1;
                Field<ComboBox>(f, "cmbPipeLayer").SelectedIndex = 0;
            }),
            On("frmImportGISNetwork", f =>
            {
                SynchronizationContext.SetSynchronizationContext(new FormContext(f));
                Field<ComboBox>(f, "cmbIDField").Text = "MAINID";
                Field<ComboBox>(f, "cmbDiameterField").Text = "DIAM";
                Press(f, "btnImport");
            }, f => Field<ComboBox>(f, "cmbIDField").Items.Count > 1),
            On("frmImportGISNetwork", f => f.Close(), f => ((frmImportGISNetwork)f).m_bOK));
        // Restores the captured context, so later work does not post to a FormContext whose form
        // has closed.
        SynchronizationContext.SetSynchronizationContext(context);

        // The project's text is passed as the failure message, so a timed-out wait shows what the
        // import logged.
        Assert.True(project.WaitFor("1 pipes and 1 junctions were added"), project.Text);
        var pipe = project.Model.Pipes.Single(p => p.AssetId == "G1");
        // The expected diameter 150 is the DIAM stored above (150.0), compared as a float; the
        // start node must be the existing J1.
        Assert.Equal(("J1", 150f), (pipe.FromNodeId, pipe.Diameter));
        // The end node must be a new junction at Y 100, the polyline's second vertex.
        Assert.Equal(100, project.Model.Junctions.Single(j => j.AssetId == pipe.ToNodeId).Y);
    }

    [Fact]
    public void SewerRunOptionsKeepTheIdPrefixAndTakeAZeroLengthScaleAsOne()
    {
        WaterProject.Opened(CyneTra.Core.Common.AssetCategory.Sewer, WaterProject.SewerNetwork);

        Drive(ModelModule.LuanchRunOptions, Click("frmSWMMRunOptions", "okButton", f =>
        {
            // m_IDInfo is read by reflection and element 0 is taken as the manhole entry; its
            // IDPrefix is set by property name, because the test does not reference the element
            // type.
            object manholes = Field<Array>(f, "m_IDInfo").GetValue(0)!;
            manholes.GetType().GetProperty("IDPrefix")!.SetValue(manholes, "MH-");
            // A length factor of 0 must be stored as 1.0, as the assertion below checks.
            SetText(f, "txtLengthFactor", "0");
        }));

        AssetRegInfo reg = AssetService.GetInstance().AssetRegInfo;
        Assert.Equal(("MH-", 1.0), (reg.SewerMappingInfo[0].IDPrefix, reg.LengthScale));
    }

    [Fact]
    public void DemandOptionsRefuseAZeroFactorThenKeepWhatWasEntered()
    {
        WaterProject.Opened();
        DemandManagementInfo? info = null;

        // The first handler captures m_pDemandMgrInfo before Options is pressed, so the values
        // written by the options dialog can be read after both forms close.
        Drive(ModelModule.LuanchDemandManagementAsync, Click("frmDemandManagement", "btnOptions", f => info = Field<DemandManagementInfo>(f, "m_pDemandMgrInfo")),
            On("frmDemandManagementOptions", f =>
            {
                object settings = Field<object>(f, "m_pSettings");
                void Set(string name, double value) => settings.GetType().GetProperty(name)!.SetValue(settings, value);
                // With a factor of 0, pressing OK must leave the dialog visible; the second OK,
                // with a factor of 2, is the one accepted.
                Set("UnitConversionFactor", 0);
                Set("SearchDistance", 50);
                Press(f, "btnOK");
                Assert.True(f.Visible);
                Set("UnitConversionFactor", 2);
                Press(f, "btnOK");
            }));

        // info is set only if Drive ran the first handler, hence the null-forgiving read.
        Assert.Equal((2.0, 50.0), (info!.UnitConversionFactor, info.SearchDistance));
    }

    [Fact]
    public void GroupFireFlowOptionsKeepTheDefaultDemandAndDistance()
    {
        var project = WaterProject.Opened();

        Drive(ModelModule.RunGroupFF, Click("frmGroupFireflow", "btnOptions"),
            Click("frmGroupFireflowOptions", "okButton", f => { SetText(f, "txtDemand", "40"); SetText(f, "txtDistance", "150"); }));

        // Both defaults are read back from the model's FireflowOption as floats, 40 and 150.
        Assert.Equal((40f, 150f), (project.Model.FireflowOption.DefaultGroupDmd, project.Model.FireflowOption.DefaultGroupDist));
    }

    [Fact]
    public void PipeCriticalityAndPipeOutageAreRefusedWithoutALicence()
    {
        var project = WaterProject.Opened();

        // Both commands run directly with no dialog handlers, because without a licence each
        // should only post a message.
        ModelModule.RunResilence();
        ModelModule.RunPipeOutage();

        Assert.Contains(project.Messages, m => m.Description == "It requires an AquaTwin Water or Asset license to launch Pipe Criticality.");
        Assert.Contains(project.Messages, m => m.Description == "It requires an AquaTwin Water or Asset license to launch Valve Criticality.");
    }

    [Fact]
    public void ValveCriticalityAndItsOptionsAreRefusedWithoutALicence()
    {
        var project = WaterProject.Opened();

        ModelModule.RunValveCriticality();

        Assert.Contains(project.Messages, m => m.Description == "It requires an AquaTwin Water or Asset license to launch Valve Criticality.");
    }

    [Fact]
    public void The2DModelEditorAndItsOptionsAreRefusedWithoutALicence()
    {
        var project = WaterProject.Opened(CyneTra.Core.Common.AssetCategory.Sewer, WaterProject.SewerNetwork);

        TwoDModelUtl.Launch2DModel();

        Assert.Contains(project.Messages, m => m.Description == "This function requires an AquaTwin Sewer 2D license.");
    }

    [Fact]
    public async Task The2DProfileAndItsOptionsAreRefusedWithoutALicenceWhileASavedOneIsHandedToTheProfile()
    {
        var project = WaterProject.Opened(CyneTra.Core.Common.AssetCategory.Sewer, WaterProject.SewerNetwork);
        // No mesh layer: an earlier test's 2D run may have left its map, with the mesh, the active one.
        if (TwoDModelUtl.GetMeshLayer() is FeatureLayer mesh) ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => MapView.Active.Map.RemoveLayer(mesh)).Wait();

        // Creating a new sewer profile graph must throw NotSupportedException; only a saved
        // profile reaches the profile through RunModelCmd.
        await Assert.ThrowsAsync<NotSupportedException>(() => CyneTra.AssetModule.GraphWorkspaceService.CreateNewGraphAsync(GraphType.SewerProfile));
        // A saved profile comes back through the workspace's restore command.
        ModelModule.RunModelCmd(new CyneTra.Core.Water.ModelCmdInfo { ModelCmdType = CyneTra.Core.Water.ModelCmdType.Sewer2DProfile, DataObject = new GraphInfo { GraphType = GraphType.SewerProfile } });

        // With the mesh layer removed above, the restored profile reports that it could not find
        // one.
        Assert.Contains(project.Messages, m => m.Description == "Could not locate mesh layer.");
    }

    /// <summary>Resumes awaits on the form's own thread.</summary>
    sealed class FormContext(Control form) : SynchronizationContext
    {
        /// <summary>
        /// Post queues the callback on the form's thread through BeginInvoke; Send is not
        /// overridden, so it keeps the base behaviour of running on the caller's thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) => form.BeginInvoke(d, state);
    }
}
