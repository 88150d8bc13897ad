using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.MSX;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water.MSX;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// The MSX model editor, opened by the data pane's edit entry (behind its Water Pro licence check):
/// it opens on the tab last used, its tab pages show the model's tables in grids, a cell typed into
/// a grid changes the model, and closing with Yes saves it with the tab it was left on.
/// </summary>
[Collection("AssetModule")]
public class MSXModelTests
{
    private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    /// <summary>Selects the tab page and returns the rows its grid shows.</summary>
    private static DataGridView Rows(DevExpress.XtraTab.XtraTabControl tabs, string page, string grid)
    {
        tabs.SelectedTabPage = tabs.TabPages.Single(p => p.Name == page);
        var rows = Find<DevExpress.XtraGrid.GridControl>(tabs.SelectedTabPage, grid).Controls.OfType<DataGridView>().Single();
        Assert.True(rows.Visible, page);
        return rows;
    }

    [Fact]
    public void TheModelIsEditedInItsTabGridsAndSavedWhenClosing()
    {
        TestBootstrapper.Start();
        // The model module creates the model service in the add-in.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-msx-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Water, AssetDataPath = folder, ActiveMSXTab = 2 };
        var model = new MSXModelInfo { Name = "Chlorine", Description = "Decay" };
        model.Species = new List<MsxSpecie> { new MsxSpecie { AssetId = "CL2", Units = "MG" }, new MsxSpecie { AssetId = "TOC", Units = "MG" } };
        model.Coefficients = new List<MsxCoefficient> { new MsxCoefficient { AssetId = "Kb", Coeff = 0.3 } };
        Assert.True(AssetService.GetInstance().SaveMSXModelInfoToDB(model));
        var shown = new List<string>();
        string openedOn = null;
        Exception failure = null;

        int step = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Form[] forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray();
            if (step == 0 && forms.OfType<frmEditMSXModel>().SingleOrDefault() is { } form)
            {
                step++;
                try
                {
                    var tabs = Find<DevExpress.XtraTab.XtraTabControl>(form, "tabControl1");
                    openedOn = tabs.SelectedTabPage.Name;
                    DataGridView coefficients = Rows(tabs, "tabPageCoefficients", "gridCoefficients");
                    shown.AddRange(coefficients.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].FormattedValue + "=" + r.Cells[2].FormattedValue));
                    DataGridView species = Rows(tabs, "tabPageSpecies", "gridSpecies");
                    shown.AddRange(species.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].FormattedValue + " " + r.Cells[2].FormattedValue));
                    // The user types the second species' units into its cell.
                    species.CurrentCell = species.Rows[1].Cells.Cast<DataGridViewCell>().Single(c => c.OwningColumn.HeaderText == "Units");
                    Assert.True(species.BeginEdit(true));
                    species.EditingControl.Text = "UG";
                    Assert.True(species.EndEdit());
                }
                catch (Exception ex) { failure = ex; }
                form.BeginInvoke(new Action(form.Close));
            }
            else if (step == 1 && forms.SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Replace("&", "") == "Yes") is { } yes)
            {
                step++;
                yes.PerformClick();
            }
        };
        timer.Start();
        DocWinData.Instance.EditMSXModel("Chlorine");
        timer.Stop();

        if (failure != null) throw failure;
        Assert.Equal(2, step);
        Assert.Equal("tabPageCoefficients", openedOn);
        Assert.Equal(new[] { "Kb=0.3", "CL2 MG", "TOC MG" }, shown);
        MSXModelInfo saved = AssetService.GetInstance().GetMSXModelInfo("Chlorine");
        Assert.Equal(new[] { "MG", "UG" }, saved.Species.Select(p => p.Units));
        Assert.Equal(1, AssetService.GetInstance().AssetRegInfo.ActiveMSXTab);
    }
}
