using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The Data Explorer's exchange tools on the small projects: the export center writes the
/// twin's output classes into a geodatabase the user names, and a digital twin network file
/// imported becomes the model with its own Model.gdb.
/// </summary>
public class ExchangeTests
{
    static void Publish(ModelCmdType type) => ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = type });

    /// <summary>Types the path into the file dialog and presses its button.</summary>
    internal static Func<Form[], bool> ChooseFile(string path, string button) => On("DialogForm", f =>
    {
        f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        f.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick();
    });

    /// <summary>Pumps the UI until the condition holds.</summary>
    static bool Until(Func<bool> done)
    {
        using var ui = UiThread.Own();
        for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(20))
        {
            try { if (done()) return true; } catch (IOException) { }
            System.Windows.Forms.Application.DoEvents();
        }
        return false;
    }

    [Fact]
    public void TheExportCenterCreatesTheTwinsOutputClassesInTheGeodatabaseNamed()
    {
        var project = WaterProject.Opened();
        string gdb = Path.Combine(project.Folder, "Export.gdb");

        // The Data Explorer, which publishes the command, stands on this (the UI) thread: the export reads its time steps.
        _ = CyneTra.AssetModule.DocWinData.Instance;
        Drive(() => Publish(ModelCmdType.OpenExchangeCenter), ChooseFile(gdb, "Save"));

        Assert.True(project.WaitFor("The digital twin has been exported to"), project.Text);
        using var db = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb)));
        using var junctions = db.OpenDataset<FeatureClass>("Junction_Output");
        Assert.NotNull(junctions);
    }

    [Fact]
    public async Task TheExportCenterWritesTheSewerTwinsResultsIntoTheGeodatabaseNamed()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork + "[RAINGAGES]\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\n[SUBCATCHMENTS]\nS1 RG1 MH1 4 25 500 0.5 0\n"
            + "[SUBAREAS]\nS1 0.01 0.1 0.05 0.05 25 OUTLET\n[INFILTRATION]\nS1 3 0.5 4 7 0\n[TIMESERIES]\nTS1 0:00 1\n[Polygons]\nS1 -10 -10\nS1 10 -10\nS1 10 10\n[SYMBOLS]\nRG1 0 20\n");
        string error = "";
        ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);
        Assert.True(await ModelModule.RunSWMMModel(3857, bSilenceRun: true), project.Text);
        string gdb = Path.Combine(project.Folder, "Export.gdb");

        // The Data Explorer, which publishes the command, stands on this (the UI) thread: the export reads its time steps.
        _ = CyneTra.AssetModule.DocWinData.Instance;
        Drive(() => Publish(ModelCmdType.OpenExchangeCenter), ChooseFile(gdb, "Save"));

        Assert.True(project.WaitFor("The digital twin has been exported to"), project.Text);
        string[] Ids(string name)
        {
            using var db = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb)));
            using var rows = db.OpenDataset<FeatureClass>(name).Search();
            var ids = new List<string>();
            while (rows.MoveNext()) ids.Add((string)rows.Current["AssetID"]);
            return ids.ToArray();
        }
        Assert.True(Until(() => Ids("Junction_Output").Length > 0 && Ids("Outfall_Output").Length > 0), project.Text);
        Assert.Equal(new[] { "MH1" }, Ids("Junction_Output"));
        Assert.Equal(new[] { "OF1" }, Ids("Outfall_Output"));
        Assert.Equal(new[] { "C1" }, Ids("Conduit_Output"));
        Assert.Equal(new[] { "S1" }, Ids("Subcatchment_Output"));
    }

    [Fact]
    public void AnImportedNetworkFileBecomesTheModelWithItsOwnGeodatabase()
    {
        var project = WaterProject.Opened();
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).GetAwaiter().GetResult();
        // The network file: the project's own run file with J2 raised.
        WaterModelInfo source = WaterModelInfo.ReadData(AssetService.GetInstance().GetModelRunPath("Base", false));
        source.Junctions.Single(j => j.AssetId == "J2").Elevation = 42;
        string file = Path.Combine(project.Folder, "Net.run");
        source.SaveData(file);

        Drive(() => Publish(ModelCmdType.ImportNetwork), ChooseFile(file, "Open"));

        // The import ends by saving the network into the scenario's run file.
        string run = AssetService.GetInstance().GetModelRunPath("Base", false);
        Assert.True(Until(() => WaterModelInfo.ReadData(run)?.Junctions.Single(j => j.AssetId == "J2").Elevation == 42), project.Text);
        Assert.Equal(42, project.Model.Junctions.Single(j => j.AssetId == "J2").Elevation);
        Assert.True(Directory.Exists(Path.Combine(ProjectService.GetInstance().GetProjectFolder(true), "Model.gdb")));
    }
}
