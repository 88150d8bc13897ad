using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>The 2D model editor through its ModelModule entry: refused without a Sewer 2D licence.</summary>
public class IsolationTwoDTests
{
    [Fact]
    public void TheTwoDModelEditorIsRefusedWithoutASewerTwoDLicence()
    {
        var project = new WaterProject();

        Drive(() => TwoDModelUtl.Launch2DModel());

        Assert.Contains(project.Messages, m => m.Description == "This function requires an AquaTwin Sewer 2D license.");
    }
}
