using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

[Collection("AddIn")]
public class AddInStartTests
{
    [Fact]
    public void TheStartLoadsTheModuleFromConfigDamlAndOpensAProject()
    {
        AddInStart.OpenProject();

        Assert.Equal("MainModule", FrameworkApplication.FindModule("CyneTra_ArcGISProUI_Module")?.GetType().Name);
        Assert.NotNull(CyneTra.Application.AssetService.GetInstance().AssetRegInfo);
    }

    /// <summary>No licence is signed in here: every control behind a licence condition stays disabled.</summary>
    [Fact]
    public void LicensedControlsStayDisabledWithoutALicence()
    {
        AddInStart.OpenProject();
        var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.daml"));
        string[] gated = config.Descendants()
            .Where(e => e.Attribute("className") != null && e.Attribute("condition") != null)
            .Select(e => e.Attribute("id").Value.Substring(AddInStart.Prefix.Length)).ToArray();

        Assert.Equal(87, gated.Length);
        Assert.All(gated, id => Assert.Null(AddInStart.Click(id)));
    }

    [Theory]
    [InlineData("ButtonsAssetCreateNew", "frmCreateNewGeodatabase")]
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

        Assert.Contains(AddInStart.Click(id), opened => opened.StartsWith(window));
    }
}
