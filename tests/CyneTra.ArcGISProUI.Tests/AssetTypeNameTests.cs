/*
 * Checks that choosing a category in the category combo toggles framework states. Picking Sewer
 * activates the wastewater state and drops the water state, and picking Water does the reverse.
 */
using System.Linq;
using ArcGIS.Desktop.Framework;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

[Collection("AddIn")]
public class AssetTypeNameTests
{
    /// <summary>A project switched to sewer is in the wastewater state, and back to water leaves it.</summary>
    [Fact]
    public void ASewerProjectIsInTheWastewaterState()
    {
        AddInStart.OpenProject();
        var combo = AddInStart.PlugIn<ArcGIS.Desktop.Framework.Contracts.ComboBox>("ComboAssetCategory");

        // Each selection replaces the previous state rather than adding to it, so the two states
        // are never both active.
        combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Sewer");
        Assert.True(FrameworkApplication.State.Contains("CyneTra_IsWastewater"));
        Assert.False(FrameworkApplication.State.Contains("CyneTra_IsWater"));

        combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Water");
        Assert.False(FrameworkApplication.State.Contains("CyneTra_IsWastewater"));
        Assert.True(FrameworkApplication.State.Contains("CyneTra_IsWater"));
    }
}
