using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.SubcatchmentTool;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The jobs that hand their work to the host's geoprocessing tools, on the user's own data.</summary>
[Collection("Risk")]
public sealed class GeoprocessingJobTests : IDisposable
{
    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    /// <summary>Presses Run on the open dialog of the type given, with the output named, and waits for its message.</summary>
    private static Func<Form[], bool>[] Run<TForm>(string output, List<string> messages, Action<TForm> edit = null) where TForm : Form => new Func<Form[], bool>[]
    {
        forms =>
        {
            var form = forms.OfType<TForm>().SingleOrDefault();
            if (form == null) return false;
            Find<TextBox>(form, "txtOutput").Text = output;
            edit?.Invoke(form);
            Find<Button>(form, "btnRun").PerformClick();
            return true;
        },
        forms =>
        {
            var form = forms.OfType<TForm>().Single();
            var label = new[] { "lblOK", "lblError" }.Select(name => Find<Control>(form, name)).FirstOrDefault(l => l.Visible);
            if (label == null) return false;
            messages.Add(label.Text);
            return true;
        }
    };

    [Fact]
    public void AProximityCofScoresEachPipeByItsDistanceToTheNearestRoad()
    {
        using var project = new RiskProject();
        // The road crosses P1 at x 50; P2 lies 90 m (295.3 ft) from it, P3 190 m, beyond the 400 ft searched.
        var cof = new COFItemInfo
        {
            Name = "Road distance", COFType = COFType.Proximity, LayerName = "Roads", MaxDistance = 400,
            Classes = new List<ClassInfo> { new ClassInfo { Breaker = 150, Score = 10 }, new ClassInfo { Breaker = 400, Score = 5 } }
        };

        var run = AssetAnalysisRunService.RunLofCof(project.Service, cof, isCof: true);

        Assert.True(run.Success, run.Message);
        Assert.Equal(new[] { ("P1", 0d), ("P2", 295.3) }, cof.SpatialFeatures.OrderBy(p => p.Key).Select(p => (p.Key, Math.Round(p.Value.Distance, 1))));
        var scores = run.Results.ToDictionary(r => r.AssetId, r => r.Score);
        Assert.Equal(10f, scores["P1"]);
        Assert.Equal(5f, scores["P2"]);
        // The near table and the filtered copies are deleted after the run.
        Assert.DoesNotContain(File.ReadAllText(Path.Combine(project.Folder, "Risk.gdb", "stand-in-geodatabase.json")), "CyveVelProximity");
    }

    /// <summary>
    /// A ground that falls west on its left half and east on its right: flow direction, then
    /// basins, then Create Subcatch. makes one subcatchment of each basin.
    /// </summary>
    [Fact]
    public void SubcatchmentsAreDelineatedFromTheBasinsOfAnElevationGrid()
    {
        using var project = new RiskProject();
        var model = HydrologyEditFormTests.SewerCatchments(project);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        File.WriteAllText(Path.Combine(project.Folder, "ground.asc"), "ncols 6\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n2 3 4 4 3 2\n1 2 3 3 2 1\n");
        LayerFactory.Instance.CreateLayer(new Uri(Path.Combine(project.Folder, "ground.asc")), MapView.Active.Map);
        var messages = new List<string>();
        try
        {
            var shown = TwinSetRdiiTests.Messages(() => AssetFormTests.Drive(GPTools.FlowDirection, Run<frmFlowDirection>("flowdir", messages, form => Find<ComboBox>(form, "cmbInput").SelectedItem = "ground.asc")
                .Append(forms => { Find<Button>(forms.OfType<frmFlowDirection>().Single(), "btnClose").PerformClick(); return true; }).ToArray()));
            Assert.Equal(new string[0], shown);
            AssetFormTests.Drive(GPTools.Watershed, Run<frmWatershed>("basins.tif", messages, form =>
            {
                Find<ComboBox>(form, "cmbInput").SelectedItem = "flowdir.tif";
                Find<RadioButton>(form, "optBasin").Checked = true;
            }).Concat(new Func<Form[], bool>[]
            {
                forms => { var form = forms.OfType<frmWatershed>().Single(); form.BeginInvoke(new Action(Find<Button>(form, "btnCreateSubcatch").PerformClick)); return true; },
                HydraulicTests.Answer("Yes"),
                forms =>
                {
                    var form = forms.OfType<frmWatershed>().SingleOrDefault();
                    if (form == null || !Find<Control>(form, "lblOK").Visible && !Find<Control>(form, "lblError").Visible) return false;
                    messages.Add(Find<Control>(form, "lblOK").Visible ? Find<Control>(form, "lblOK").Text : Find<Control>(form, "lblError").Text);
                    Find<Button>(form, "btnClose").PerformClick();
                    return true;
                }
            }).ToArray());
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        Assert.Equal(new[] { "Flow Direction ran successfully.", "Watershed layer created successfully.", "2 subcatchment(s) created." }, messages);
        // The two new subcatchments, in the model and on the layer, are the west and east halves.
        Assert.Equal(4, model.Subcatchments.Count);
        var layer = (FeatureLayer)MapView.Active.Map.FindLayers("Subcatchments").Single();
        var extents = new List<(double, double)>();
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            using var cursor = layer.GetFeatureClass().Search();
            while (cursor.MoveNext()) extents.Add((((ArcGIS.Core.Data.Feature)cursor.Current).GetShape().Extent.XMin, ((ArcGIS.Core.Data.Feature)cursor.Current).GetShape().Extent.XMax));
        }).Wait();
        Assert.Equal(new[] { (0d, 100d), (200d, 300d), (0d, 150d), (150d, 300d) }, extents);
    }

    /// <summary>
    /// A ground rising 1 m every 50 m east: each cell's slope is 2 %, less on the grid's edges
    /// (where a missing neighbour counts as the cell); each subcatchment takes its cells' mean.
    /// </summary>
    [Fact]
    public void EachSubcatchmentsSlopeIsTheMeanSlopeOfItsGroundCells()
    {
        using var project = new RiskProject();
        var model = HydrologyEditFormTests.SewerCatchments(project);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        File.WriteAllText(Path.Combine(project.Folder, "ground.asc"), "ncols 6\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n0 1 2 3 4 5\n0 1 2 3 4 5\n");
        LayerFactory.Instance.CreateLayer(new Uri(Path.Combine(project.Folder, "ground.asc")), MapView.Active.Map);
        var messages = new List<string>();
        try
        {
            AssetFormTests.Drive(GPTools.CalculateSlope, Run<frmCalculateSlope>("slope", messages, form => Find<ComboBox>(form, "cmbInput").SelectedItem = "ground.asc")
                .Append(forms => { Find<Button>(forms.OfType<frmCalculateSlope>().Single(), "btnClose").PerformClick(); return true; }).ToArray());
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        Assert.Equal(new[] { "2 slope value(s) assigned successfully." }, messages);
        // S1 (0 to 100) holds an edge cell of 0.79 % and an inner one of 1.5 % in each row; S2 (200 to 300) the same.
        Assert.Equal(new[] { 1.15, 1.15 }, model.Subcatchments.Select(s => s.Slope));
    }
}
