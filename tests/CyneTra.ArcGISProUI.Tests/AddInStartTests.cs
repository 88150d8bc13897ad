/*
 * Drives the add-in as the host would, with a fresh project opened by AddInStart.OpenProject in
 * every test. Controls are clicked by id without the shared prefix. A test then checks the windows
 * that Click reports, the messages gathered by Listen, dock pane visibility, or singleton project
 * state. Click returns null for a control that did not run.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// Classes in the "AddIn" collection run one at a time, not in parallel.
/// </summary>
[Collection("AddIn")]
public class AddInStartTests
{
    [Fact]
    public void TheStartLoadsTheModuleFromConfigDamlAndOpensAProject()
    {
        AddInStart.OpenProject();

        // The module is looked up by its DAML id, and the class loaded for it is checked by name.
        Assert.Equal("MainModule", FrameworkApplication.FindModule("CyneTra_ArcGISProUI_Module")?.GetType().Name);
        Assert.NotNull(CyneTra.Application.AssetService.GetInstance().AssetRegInfo);
    }

    /// <summary>No licence is signed in here: every control behind a licence condition stays disabled.</summary>
    [Fact]
    public void LicensedControlsStayDisabledWithoutALicence()
    {
        AddInStart.OpenProject();
        // Config.daml is read from the test output folder. Every element with both a className and
        // a condition counts as a licence-gated control.
        var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.daml"));
        string[] gated = config.Descendants()
            .Where(e => e.Attribute("className") != null && e.Attribute("condition") != null)
            .Select(e => e.Attribute("id").Value.Substring(AddInStart.Prefix.Length)).ToArray();

        // This fixed count pins the set of gated controls. Adding or removing a condition in
        // Config.daml changes it.
        Assert.Equal(87, gated.Length);
        Assert.All(gated, id => Assert.Null(AddInStart.Click(id)));
    }

    [Theory]
    [InlineData("ButtonsAssetCreateNew", "frmCreateNewGeodatabase")]
    [InlineData("ButtonsModelImportArcMapSewer", "DialogForm: Please select an ArcMap project")]
    [InlineData("ButtonsAssetLicenseLogout", "MessageBoxForm: AquaTwin")]
    [InlineData("ButtonsAssetLoadExisting", "MessageBoxForm: Project")]
    [InlineData("ButtonsAssetOpenProjectConfig", "DialogForm: Open")]
    [InlineData("ButtonsAssetSaveProjectConfig", "DialogForm: Save As")]
    [InlineData("ButtonsAssetAbout", "frmAboutAquaTwin")]
    [InlineData("ButtonsAssetLicenseMaster", "frmLogin")]
    [InlineData("ButtonsModelTwinBuilder", "frmTwinBuilder")]
    [InlineData("ButtonsDashboard", "frmDashboardViewer")]
    [InlineData("ButtonsModelImportArcMapWater", "DialogForm: Please select an InfoWater ArcGIS project")]
    [InlineData("ButtonsModelImportArcMapSWMM", "DialogForm: Please select an ArcMap project")]
    [InlineData("ButtonsAssetImportQuery", "DialogForm: Please select a DBF ArcGIS project")]
    public void AControlOpensItsWindowFromTheStart(string id, string window)
    {
        AddInStart.OpenProject();

        // Windows are matched by prefix. Dialogs report their form type followed by their title,
        // and the full title may carry more text.
        Assert.Contains(AddInStart.Click(id), opened => opened.StartsWith(window));
    }

    [Theory]
    [InlineData("DockPaneProperty_ShowButton", "DockPaneProperty")]
    [InlineData("DockPaneData_ShowButton", "DockPaneData")]
    [InlineData("DocPaneProfile_ShowButton", "DocPaneProfile")]
    public void AShowButtonShowsItsDockPane(string id, string pane)
    {
        AddInStart.OpenProject();

        // Showing a pane opens no window, so the list is empty. The pane's full id is the prefix
        // plus the pane name.
        Assert.Empty(AddInStart.Click(id));
        Assert.True(FrameworkApplication.DockPaneManager.Find(AddInStart.Prefix + pane).IsVisible);
    }

    /// <summary>On the new, empty project a control that needs data says so and does nothing.</summary>
    [Theory]
    [InlineData("ButtonsModelImportGISNetwork", "Digital Twin data is empty.")]
    [InlineData("ButtonsAssetReport", "No digital twin is loaded.")]
    [InlineData("ButtonsAssetHelp", "Could not find the help file")]
    public void AControlSaysWhatItLacksOnAnEmptyProject(string id, string message)
    {
        AddInStart.OpenProject();
        // Listening starts before the click, and the list is locked while read because it is
        // filled from elsewhere.
        var shown = AddInStart.Listen();

        Assert.Empty(AddInStart.Click(id));
        lock (shown) Assert.Contains(shown, text => text.StartsWith(message));
    }

    /// <summary>The category combo switches the project between its water and sewer halves.</summary>
    [Fact]
    public void TheCategoryComboSwitchesTheProjectToSewerAndBack()
    {
        // OpenProject returns the project folder. Each category keeps its own subfolder,
        // "Site.Sewer" or "Site.Water".
        string folder = AddInStart.OpenProject();
        var combo = AddInStart.PlugIn<ArcGIS.Desktop.Framework.Contracts.ComboBox>("ComboAssetCategory");
        var assets = CyneTra.Application.AssetService.GetInstance();

        // Setting SelectedItem runs the combo's selection handling, which switches the category
        // and the project folder.
        combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Sewer");
        Assert.Equal(CyneTra.Core.Common.AssetCategory.Sewer, assets.AssetRegInfo.AssetCategory);
        Assert.Equal(folder + "\\Site.Sewer", CyneTra.Application.ProjectService.GetInstance().ProjectInfo.ProjectFolder);

        combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Water");
        Assert.Equal(CyneTra.Core.Common.AssetCategory.Water, assets.AssetRegInfo.AssetCategory);
        Assert.Equal(folder + "\\Site.Water", CyneTra.Application.ProjectService.GetInstance().ProjectInfo.ProjectFolder);
    }

    [Fact]
    public void ReloadingTheProjectReadsItsSavedSettingsAgain()
    {
        AddInStart.OpenProject();
        var assets = CyneTra.Application.AssetService.GetInstance();
        // The value 2001 is saved and then changed to 1901 only in memory. Reloading must bring
        // back the saved 2001.
        assets.AssetRegInfo.ReferenceYear = 2001;
        Assert.True(assets.SaveAssetRegInfo(""));
        assets.AssetRegInfo.ReferenceYear = 1901;

        Assert.Empty(AddInStart.Click("ButtonsAssetReloadProject"));
        Assert.Equal(2001, CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ReferenceYear);
    }
}
