/*
 * Saves a pipe flow graph under a name through its form's save dialog, then opens that saved graph
 * by name and checks the plotted values. Drive answers the dialog through a callback that gets the
 * open forms. The reopened form is taken from the current graph workspace, and finally closes that
 * workspace and clears the model.
 */
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>A graph saved from its form reopens from the data tree's saved graphs.</summary>
[Collection("AssetModule")]
public sealed class SavedGraphTypeTests
{
    [Fact]
    public void APipeGraphSavedFromItsFormReopensFromTheDataTree()
    {
        using var project = new RiskProject();
        GraphMapCompareTests.OpenRunModel(project.Service);
        // Declared outside the try so the Drive callback can assign it and the assertion can read
        // it.
        frmAssetGraph reopened = null;
        try
        {
            using (var form = new frmAssetGraph())
            {
                Assert.True(form.Init(new GraphInfo { AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));
                form.Show();
                // The callback returns false until the naming dialog is open, then names the graph
                // and presses OK, which ends the wait.
                AssetFormTests.Drive(ImportEditFormTests.Field<ToolStripItem>(form, "btnSave").PerformClick, forms =>
                {
                    var dialog = forms.OfType<frmCreateSavedGraph>().SingleOrDefault();
                    if (dialog == null) return false;
                    dialog.Controls.Find("txtName", true).Single().Text = "Main flow";
                    ((Button)dialog.Controls.Find("okButton", true).Single()).PerformClick();
                    return true;
                });
            }

            AssetFormTests.Drive(() => CalibrationUdfFormTests.OpenSavedGraph("Main flow"), forms => (reopened = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<frmAssetGraph>().LastOrDefault()) != null);
            Assert.Equal(new[] { 1.5, 2.5, 4 }, GraphMapCompareTests.Plotted(reopened).Select(p => p.Y));
        }
        finally
        {
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().ModelInfo = null;
        }
    }
}
