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
}
