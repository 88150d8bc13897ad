/*
 * Drives the network data editors as a user would. Each test opens a project, then starts an
 * editor through a ModelModule entry or a published command. Drive feeds the dialogs that appear
 * to scripted handlers in turn: first the create dialog that takes the new ID, then the editor,
 * whose fields or grid the handler sets before the dialog is closed. The assertions then read the
 * model or the saved file, which shows the editor's OK or Save copied the entries and added the
 * item. Sewer tests share the Sewer helper for the model their editors write to.
 */
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The network data editors, opened from their ModelModule entries or under the command names the
/// Data Explorer and the twin set lists publish: a new item gets its ID in the create dialog, the
/// editor's OK writes what was entered, and the item joins the model; a twin set and the pattern
/// table save what was edited in their grids.
/// </summary>
public class DataEditorTests
{
    static CyneTra.Core.SWMM.SWMMModelInfo Sewer()
    {
        WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        return ModelService.GetInstance().SWMMModelInfo;
    }

    /// <summary>Publishes a command under the name the Data Explorer or a twin set list gives it.</summary>
    static void Publish(ModelCmdType type, string id = "", bool clone = false, int assetType = -1) =>
        ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = type, ID = id, CloneObject = clone, AssetType = assetType });

    /// <summary>
    /// Scripts the create dialog: types the new ID into txtID and lets Click finish it.
    /// </summary>
    static Func<Form[], bool> NewId(string id) => Click("frmCreateAsset", edit: f => SetText(f, "txtID", id));

    /// <summary>
    /// Clears the grid first, so only the given rows remain. Each array fills a row's cells in
    /// column order.
    /// </summary>
    static void AddRows(Form form, params object[][] rows)
    {
        var grid = Field<DataGridView>(form, "gridValues");
        grid.Rows.Clear();
        foreach (var row in rows) grid.Rows.Add(row);
    }

    [Fact]
    public void ANewWaterPatternTakesTheMultipliersEntered()
    {
        var project = WaterProject.Opened();
        // Patterns can be null on a fresh project, and the editor adds the new pattern to this
        // list.
        project.Model.Patterns ??= new();

        // The first column is left blank. Only the second column's values become the pattern's
        // multipliers.
        Drive(() => ModelModule.EditPattern(""), NewId("PT1"), Click("frmPattern", edit: f => AddRows(f, new object[] { "", "0.5" }, new object[] { "", "1.5" })));

        Assert.Equal(new[] { 0.5f, 1.5f }, project.Model.Patterns.Single(p => p.ID == "PT1").Values);
    }

    [Fact]
    public void ANewTimeSeriesTakesItsRows()
    {
        var model = Sewer();

        Drive(() => ModelModule.EditTimeseries(""), NewId("TS1"), Click("frmTimeseries", edit: f => AddRows(f, new object[] { "", "1:00", "2.5" })));

        // The series keeps each grid row as its strings, blank first cell included.
        Assert.Equal(new[] { "", "1:00", "2.5" }, model.TimeSeries.Single(t => t.AssetId == "TS1").Values.Single());
    }

    [Fact]
    public void ANewStreetTakesItsCrossSection()
    {
        var model = Sewer();

        // The handler edits the form's m_pEdit copy, which OK saves as the new street.
        Drive(() => ModelModule.EditStreet(""), NewId("ST1"), Click("frmStreet", edit: f => Field<Street>(f, "m_pEdit").Tcrown = 20));

        Assert.Equal(20, model.Streets.Single(s => s.AssetId == "ST1").Tcrown);
    }

    [Fact]
    public void ANewPollutantTakesItsConcentrations()
    {
        var model = Sewer();

        Drive(() => ModelModule.EditPollutant(""), NewId("TSS"), Click("frmPollutant", edit: f => Field<Pollutant>(f, "m_pEdit").Crain = 5));

        Assert.Equal(5, model.Pollutants.Single(p => p.AssetId == "TSS").Crain);
    }

    [Fact]
    public void ANewUnitHydrographTakesItsResponsesAndRefusesATermGivenTwice()
    {
        var model = Sewer();

        // On scripts the form without closing it, so the test presses OK itself.
        Drive(() => ModelModule.EditUH(""), NewId("UH1"), On("frmUH", f =>
        {
            AddRow(f, new UnitHydrograph { R = 0.2, T = 1, K = 2 });
            AddRow(f, new UnitHydrograph { R = 0.1, T = 2, K = 2 });
            Press(f, "btnOK");
            // Both rows share K = 2, so the first OK is refused and the form stays open. Removing
            // the second row lets the next OK through.
            Assert.True(f.Visible);
            Field<BindingList<UnitHydrograph>>(f, "m_pRows").RemoveAt(1);
            Press(f, "btnOK");
        }));

        // Only the first response remains, with R = 0.2.
        Assert.Equal(0.2, model.UHGroups.Single(u => u.AssetId == "UH1").UHs.Single().R);
    }

    [Fact]
    public void InterfaceFilesAreSavedIntoTheModel()
    {
        var model = Sewer();

        Drive(ModelModule.EditInterfaceFiles, Click("frmInterfaceFile", edit: f => AddRow(f, new InterfaceFile { File = "rain.dat" })));

        Assert.Equal("rain.dat", model.InterfaceFiles.Single().File);
    }

    [Fact]
    public void TimeEventsAreSavedIntoTheModel()
    {
        var model = Sewer();
        var start = new DateTime(2020, 1, 1);

        Drive(ModelModule.EditTimeEvents, Click("frmTimeEvents", edit: f => AddRow(f, new TimeEvent { Start = start, End = start.AddHours(2) })));

        // The end, two hours after the start, is stored as entered.
        Assert.Equal(start.AddHours(2), model.TimeEvents.Single().End);
    }

    [Fact]
    public void ANewInletTakesTheTypePickedAndItsCurbOpening()
    {
        var model = Sewer();

        Drive(() => Publish(ModelCmdType.NEW_INLET2DD), NewId("IN1"), Click("frmInlet", edit: f =>
        {
            // The combo index is taken as the InletType value, so the list order must match the
            // enum.
            Field<ComboBox>(f, "cmbType").SelectedIndex = (int)InletType.COMBINATION;
            SetText(f, "txtCurbLength", "3");
        }));

        var inlet = model.Inlets.Single(i => i.AssetId == "IN1");
        Assert.Equal((InletType.COMBINATION, 3.0), (inlet.Type, inlet.CurbLength));
    }

    [Fact]
    public void ANewLandUseLoadsABuildupForEachPollutant()
    {
        var model = Sewer();
        model.Pollutants = new() { new Pollutant { AssetId = "TSS" } };

        // btnBuildupLoad adds one buildup per pollutant in the model, here only TSS.
        Drive(() => Publish(ModelCmdType.NEW_LANDUSE), NewId("RES"), Click("frmLanduse", edit: f => Press(f, "btnBuildupLoad")));

        Assert.Equal("TSS", model.Landuses.Single(l => l.AssetId == "RES").Buildups.Single().Pollutant);
    }

    [Fact]
    public void AClonedAquiferIsSavedUnderItsNewNameLeavingItsSource()
    {
        var model = Sewer();
        model.Aquifers = new() { new Aquifer { AssetId = "A1", Por = 0.5 } };

        // The clone is edited in the property grid, so A1 keeps Por 0.5 and A2 is added after it
        // with 0.4.
        Drive(() => Publish(ModelCmdType.EDIT_HYDLIDAQUIFER, "A1", clone: true), NewId("A2"),
            Click("frmAquifer", edit: f => ((Aquifer)Field<PropertyGrid>(f, "propertyGrid1").SelectedObject).Por = 0.4));

        Assert.Equal(new[] { ("A1", 0.5), ("A2", 0.4) }, model.Aquifers.Select(a => (a.AssetId, a.Por)));
    }

    [Fact]
    public void ANewSnowPackTakesItsPlowableCoverage()
    {
        var model = Sewer();

        Drive(() => Publish(ModelCmdType.NEW_SNOWPACK), NewId("SP1"),
            Click("frmSnowPack", edit: f => ((SPPlowable)Field<PropertyGrid>(f, "gridPlowable").SelectedObject).Cmin = 0.01));

        Assert.Equal(0.01, model.SnowPacks.Single(s => s.AssetId == "SP1").Plowable.Cmin);
    }

    [Fact]
    public void ANewLidControlKeepsTheTypePicked()
    {
        var model = Sewer();

        // As with the inlet, the combo index is taken as the LIDType value.
        Drive(() => Publish(ModelCmdType.NEW_LIDCONTROL), NewId("RB1"), Click("frmLIDControl", edit: f => Field<ComboBox>(f, "cmbType").SelectedIndex = (int)LIDType.RB));

        Assert.Equal(LIDType.RB, model.LIDControls.Single(l => l.AssetId == "RB1").Type);
    }

    [Fact]
    public void ATwinSetCellEditedIsSavedToTheSetsFile()
    {
        var model = Sewer();
        // The Wet junction set is saved first, so the editor has a file to load.
        string file = AssetService.GetInstance().GetAlternativeFile((int)SewerAlternativeType.Junction, "Wet");
        AlternativeInfo.SaveAlternative(SewerAlternativeType.Junction, model.Junctions, file);

        // Row 0 is the network's only junction. btnSave writes the set file, not the model.
        Drive(() => Publish(ModelCmdType.EditAltAttribute, "Wet", assetType: (int)SewerAlternativeType.Junction),
            Click("frmTwinSetEditor", "btnSave", f => Field<GridView>(f, "gridViewReport").SetRowCellValue(0, "Elevation", 98.0)));

        var saved = (List<CyneTra.Core.SWMM.Junction>)AlternativeInfo.ReadAlternative(SewerAlternativeType.Junction, file);
        // Reading the file back shows the edit reached the file.
        Assert.Equal(98, saved.Single().Elevation);
    }

    [Fact]
    public void TheSewerTwinEditorOfAnAssetListIsRefusedWithoutALicence()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);

        // The Data Explorer's conduit list.
        Publish(ModelCmdType.mct_Water_ListAsset, assetType: 8);

        // Without a sewer licence the editor does not open, and the refusal shows only as a
        // project message.
        Assert.Contains(project.Messages, m => m.Description == "It requires an AquaTwin Sewer license to launch Twin Editor.");
    }

    [Fact]
    public void ThePatternDetailTableSavesTheMultiplierEdited()
    {
        var project = WaterProject.Opened();
        project.Model.Patterns = new() { new CyneTra.Core.Water.Pattern { ID = "PT1", Values = new[] { 1f, 1f } } };

        // Row 1 is PT1's second multiplier in the flattened pattern table.
        Drive(() => Publish(ModelCmdType.ModelCmdEditPatterns), Click("frmEditTable", "btnSave", f => Field<GridView>(f, "gridView1").SetRowCellValue(1, "Multiplier", 0.5f)));

        // Only the edited value changes, and the first multiplier stays 1.
        Assert.Equal(new[] { 1f, 0.5f }, project.Model.Patterns.Single().Values);
    }
}
