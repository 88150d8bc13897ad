using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The network data editors, opened from their ModelModule entries as the data tree opens them: a
/// new item gets its ID in the create dialog, the editor's OK writes what was entered, and the
/// item joins the model.
/// </summary>
public class DataEditorTests
{
    static CyneTra.Core.SWMM.SWMMModelInfo Sewer()
    {
        WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        return ModelService.GetInstance().SWMMModelInfo;
    }

    static Func<Form[], bool> NewId(string id) => Click("frmCreateAsset", edit: f => SetText(f, "txtID", id));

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
        project.Model.Patterns ??= new();

        Drive(() => ModelModule.EditPattern(""), NewId("PT1"), Click("frmPattern", edit: f => AddRows(f, new object[] { "", "0.5" }, new object[] { "", "1.5" })));

        Assert.Equal(new[] { 0.5f, 1.5f }, project.Model.Patterns.Single(p => p.ID == "PT1").Values);
    }

    [Fact]
    public void ANewTimeSeriesTakesItsRows()
    {
        var model = Sewer();

        Drive(() => ModelModule.EditTimeseries(""), NewId("TS1"), Click("frmTimeseries", edit: f => AddRows(f, new object[] { "", "1:00", "2.5" })));

        Assert.Equal(new[] { "", "1:00", "2.5" }, model.TimeSeries.Single(t => t.AssetId == "TS1").Values.Single());
    }

    [Fact]
    public void ANewStreetTakesItsCrossSection()
    {
        var model = Sewer();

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

        Drive(() => ModelModule.EditUH(""), NewId("UH1"), On("frmUH", f =>
        {
            AddRow(f, new UnitHydrograph { R = 0.2, T = 1, K = 2 });
            AddRow(f, new UnitHydrograph { R = 0.1, T = 2, K = 2 });
            Press(f, "btnOK");
            Assert.True(f.Visible);
            Field<BindingList<UnitHydrograph>>(f, "m_pRows").RemoveAt(1);
            Press(f, "btnOK");
        }));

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

        Assert.Equal(start.AddHours(2), model.TimeEvents.Single().End);
    }
}
