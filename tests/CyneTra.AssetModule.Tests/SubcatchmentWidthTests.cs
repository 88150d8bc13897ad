/*
 * Drives the ArcGIS Pro subcatchment width tool and the sewer profile's path picking through their
 * WinForms dialogs, on a RiskProject seeded by HydrologyEditFormTests.SewerCatchments. Each test
 * writes its inputs, starts the feature with AssetFormTests.Drive, and passes a chain of
 * callbacks; each callback returns false while its form is not ready and true once it has acted on
 * it. The tests then assert on the SWMM model, the project geodatabase, the map, or private
 * profile fields read by reflection. ModelService's SWMMModelInfo is cleared in every finally, and
 * Dispose closes leftover forms, so tests in the shared "Risk" collection start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.AssetModule.SubcatchmentTool;
using CyneTra.Core.SWMM;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The subcatchment width run and the sewer profile's paths, on the sewer catchments of HydrologyEditFormTests.</summary>
[Collection("Risk")]
public sealed class SubcatchmentWidthTests : IDisposable
{
    public void Dispose()
    {
        // Only forms whose type comes from the AssetModule assembly are disposed. ToArray
        // snapshots OpenForms first, because disposing a form removes it from the collection being
        // enumerated.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches all descendants of parent, since the flag is true; Single throws unless exactly one
    /// control has that name, so a renamed or duplicated control fails loudly.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    /// <summary>
    /// Reads a non-public instance field; a wrong name makes GetField return null and the call
    /// throw.
    /// </summary>
    private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    [Fact]
    public void TheWidthRunCutsOutEachSubcatchmentWithoutAWidthAndDividesItsAreaByItsLongestFlowPath()
    {
        using var project = new RiskProject();
        var model = HydrologyEditFormTests.SewerCatchments(project);
        // S1 gets a width up front so that, with overwrite off, the run must leave it alone and
        // handle only S2.
        model.Subcatchments[0].Width = 5;
        // Flow directions from 0 to 300, all east in cells of 50 m.
        File.WriteAllText(Path.Combine(project.Folder, "flowdir.asc"), "ncols 6\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n1 1 1 1 1 1\n1 1 1 1 1 1\n");
        // The grid spans x 0 to 300 and y 0 to 100 (6 by 2 cells of 50), and is added to the
        // active map so the dialog can offer it as the flow direction layer.
        ArcGIS.Desktop.Mapping.LayerFactory.Instance.CreateLayer(new Uri(Path.Combine(project.Folder, "flowdir.asc")), ArcGIS.Desktop.Mapping.MapView.Active.Map);
        // The project key points at Risk.aprx; the geodatabase opened after the run is
        // Risk.aprx.gdb beside it.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        string result = null;
        List<string> messages;
        try
        {
            // The list returned by TwinSetRdiiTests.Messages is asserted empty afterwards, so the
            // run must raise no message while it works.
            messages = TwinSetRdiiTests.Messages(() => AssetFormTests.Drive(GPTools.CalculateWidth, forms =>
            {
                // SingleOrDefault yields null until the dialog has opened, and returning false
                // then makes this step wait for it.
                var form = forms.OfType<frmCalculateWidth>().SingleOrDefault();
                if (form == null) return false;
                Find<TextBox>(form, "txtOutput").Text = "flowlen";
                Find<CheckBox>(form, "chkOverwrite").Checked = false;
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<frmCalculateWidth>().Single();
                // The run is taken as finished once the lblOK box is visible; its text is the
                // outcome message.
                if (!Find<TextBox>(form, "lblOK").Visible) return false;
                result = Find<TextBox>(form, "lblOK").Text;
                // The progress form may already be gone, hence the null-conditional close; the
                // width dialog is closed next so the last step can see no forms left.
                forms.OfType<frmCreateProgressStatus>().SingleOrDefault()?.Close();
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            }, forms => forms.Length == 0));
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // S1 keeps its width (no overwrite); S2 is cut out, and its width is its area over its longest flow path: 10000 / 50.
        Assert.Equal("1 width value(s) assigned successfully.", result);
        Assert.Empty(messages);
        // The widths come back in subcatchment order: S1 unchanged at 5, S2 at the computed 200.
        Assert.Equal(new[] { 5d, 200 }, model.Subcatchments.Select(s => s.Width));
        using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "Risk.aprx.gdb"))));
        using var cursor = gdb.OpenDataset<FeatureClass>("CutRasterPolygon").Search();
        var cuts = new List<(string, double)>();
        while (cursor.MoveNext()) cuts.Add(((string)cursor.Current["AssetId"], ((Polygon)((Feature)cursor.Current).GetShape()).Extent.XMin));
        // Only one cut polygon exists, tagged S2, whose extent starts at x = 200; S1, which kept
        // its width, was not cut out at all.
        Assert.Equal(new[] { ("S2", 200d) }, cuts);
        var info = project.Service.AssetRegInfo.SubcatchToolInfo;
        // The tool stores the chosen flow direction layer and output name in the project's
        // SubcatchToolInfo.
        Assert.Equal(("flowdir.asc", "flowlen"), (info.FlowDirectionLyr, info.OutputFlowLength));
    }

    [Fact]
    public void AWidthRunOverTwoSubcatchmentsLeavesOneFlowLengthLayerOnTheMap()
    {
        using var project = new RiskProject();
        // Neither subcatchment has a width here and overwrite is left at its default, so both are
        // computed.
        var model = HydrologyEditFormTests.SewerCatchments(project);
        File.WriteAllText(Path.Combine(project.Folder, "flowdir.asc"), "ncols 6\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n1 1 1 1 1 1\n1 1 1 1 1 1\n");
        ArcGIS.Desktop.Mapping.LayerFactory.Instance.CreateLayer(new Uri(Path.Combine(project.Folder, "flowdir.asc")), ArcGIS.Desktop.Mapping.MapView.Active.Map);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        try
        {
            AssetFormTests.Drive(GPTools.CalculateWidth, forms =>
            {
                var form = forms.OfType<frmCalculateWidth>().SingleOrDefault();
                if (form == null) return false;
                Find<TextBox>(form, "txtOutput").Text = "flowlen";
                Find<Button>(form, "btnRun").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.OfType<frmCalculateWidth>().Single();
                if (!Find<TextBox>(form, "lblOK").Visible) return false;
                forms.OfType<frmCreateProgressStatus>().SingleOrDefault()?.Close();
                Find<Button>(form, "btnClose").PerformClick();
                return true;
            }, forms => forms.Length == 0);
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // Both subcatchments end up with the same width of 200.
        Assert.Equal(new[] { 200d, 200 }, model.Subcatchments.Select(s => s.Width));
        // FindLayers must return exactly one "flowlen" layer after processing two subcatchments.
        Assert.Single(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers("flowlen"));
    }

    /// <summary>
    /// J1 -C1-> J2 -C2-> J3: the profile's Paths button asks for a downstream node on the map,
    /// which the live select tool picks around J3; the path dialog lists J1 -> J3, and a double
    /// click lays the profile along C1 and C2.
    /// </summary>
    [Fact]
    public void ThePathPickedFromADownstreamNodeLaysTheProfileFromItsUpstreamTip()
    {
        using var project = new RiskProject();
        var model = HydrologyEditFormTests.SewerCatchments(project);
        // Two conduits chain J1 to J2 to J3 so that a path search from J3 finds a single path with
        // two links.
        model.Conduits.Add(new Conduit { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2" });
        model.Conduits.Add(new Conduit { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J3" });
        var graph = new frmAssetSWMMGraphProfile();
        string[] paths = null, links = null, nodes = null;
        try
        {
            AssetFormTests.Drive(async () => { if (await graph.InitAsync(0)) graph.Show(); }, forms =>
            {
                if (!graph.Visible) return false;
                // BeginInvoke queues the Paths click on the graph form's UI thread, so this
                // callback returns before the click's work starts.
                graph.BeginInvoke(new Action(Field<ToolStripSplitButton>(graph, "btnAutoPaths").PerformButtonClick));
                return true;
            }, forms =>
            {
                var pick = AssetService.GetInstance().LiveSelectInfo;
                // Waits until the live select tool is the current tool and a pick request is
                // pending but not yet satisfied.
                if (FrameworkApplication.CurrentTool != "CyneTra_ArcGISProUI_ToolsAssetLiveSelect" || pick == null || pick.Succeeded) return false;
                // What the live select tool does when its sketch is complete.
                _ = AssetModule.LiveSelectAsset(pick, PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(245, 45, 255, 55, SpatialReferences.WebMercator)));
                return true;
            }, forms =>
            {
                var dialog = forms.OfType<frmAssetSWMMGraphProfilePath>().SingleOrDefault();
                if (dialog == null) return false;
                // The path search runs before the list is read, so lstAssets holds the found
                // paths.
                Find<Button>(dialog, "btnFindPath").PerformClick();
                var list = Find<ListBox>(dialog, "lstAssets");
                paths = list.Items.Cast<string>().ToArray();
                list.SelectedIndex = 0;
                // OnDoubleClick is protected, so reflection invokes it on the list box to act as a
                // double click on the first item.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                dialog.Close();
                return true;
            }, forms =>
            {
                // m_pProfileData may still be null or hold no points while the profile is being
                // laid out, hence the null-conditionals.
                nodes = Field<SWMMAssetProfileData>(graph, "m_pProfileData")?.NodePoints?.Select(p => p.AssetId).ToArray();
                links = Field<ListBox>(graph, "lstAssets").Items.Cast<string>().ToArray();
                // The chain ends only once all three nodes J1, J2 and J3 are on the profile.
                return nodes?.Length == 3;
            });
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; graph.Dispose(); }

        Assert.Equal(new[] { "J1 -> J3" }, paths);
        Assert.Equal(new[] { "C1", "C2" }, links);
        Assert.Equal(new[] { "J1", "J2", "J3" }, nodes);
    }
}
