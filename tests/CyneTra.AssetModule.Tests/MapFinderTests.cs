/*
 * Opens the map finder from the property pane's menu against a small water model, and checks which
 * links it lists for a node. The model, a triangle of three junctions and three pipes, is set on
 * the shared ModelService. The pane is hosted in a plain form so its menu can be clicked. The
 * model is cleared in a finally block, so later tests in the collection start without it.
 */
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The map finder as the property window opens it.</summary>
[Collection("Risk")]
public sealed class MapFinderTests
{
    /// <summary>
    /// Searches all nested controls and requires exactly one with that name.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    [Fact]
    public void TheMapFinderFindsANodeOfTheModelAndListsItsLinks()
    {
        using var project = new RiskProject();
        // A ModelService is created only when none exists, since the next line relies on
        // GetInstance returning one.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().ModelInfo = new Core.Water.WaterModelInfo
        {
            Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2" }, new Core.Water.Junction { AssetId = "J3" } },
            Pipes = new() { new Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2" }, new Core.Water.Pipe { AssetId = "P2", FromNodeId = "J2", ToNodeId = "J3" }, new Core.Water.Pipe { AssetId = "P3", FromNodeId = "J3", ToNodeId = "J1" } }
        };
        // Clearing Instance makes the next read build a fresh pane for this test.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        using var host = new Form();
        host.Controls.Add(pane);
        // The pane is removed before the host closes, so disposing the host doesn't dispose the
        // shared pane with it.
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        var menu = (ToolStripItem)typeof(DocWinProperty).GetField("mnuMapFinder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pane);

        string[] links = null;
        try
        {
            AssetFormTests.Drive(menu.PerformClick, forms =>
            {
                var finder = forms.OfType<frmMapFinder>().SingleOrDefault();
                if (finder == null) return false;
                // Node is checked when the finder opens; the ID is matched ignoring case.
                Find<TextBox>(finder, "txtID").Text = "j2";
                Find<Button>(finder, "btnFind").PerformClick();
                return true;
            }, forms =>
            {
                var finder = forms.OfType<frmMapFinder>().Single();
                var list = Find<ListBox>(finder, "lstAdjacent");
                if (list.Items.Count == 0) return false;
                // Showing the node in the window next (and so Zoom) goes through the WPF dispatcher, which Mono lacks.
                links = list.Items.Cast<string>().ToArray();
                finder.Close();
                return true;
            });
        }
        finally { ModelService.GetInstance().ModelInfo = null; }
        host.Close();

        // J2 touches P1 (J1 to J2) and P2 (J2 to J3), but not P3 (J3 to J1).
        Assert.Equal(new[] { "P1", "P2" }, links);
    }
}
