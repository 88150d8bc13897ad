using CyneTra.Application;
using CyneTra.Core.Common;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>Jobs that name an asset type by one of its other names, on the test's networks.</summary>
public class AssetTypeNameTests
{
    /// <summary>The telemetry calibration finds a junction or manhole reading's asset in the twin.</summary>
    [Theory]
    [InlineData(AssetCategory.Water, "Pressure", "J1")]
    [InlineData(AssetCategory.Sewer, "Depth", "MH1")]
    public void ATelemetryReadingAtANodeFindsItsNode(AssetCategory category, string parameter, string id)
    {
        var project = WaterProject.Opened(category, category == AssetCategory.Water ? WaterProject.Network : WaterProject.SewerNetwork);
        int nAssetType = -1; object pAsset = null; double rElevation = 0; string sError = "";

        Assert.True(ModelService.GetInstance().ReadTelemetryModelInfo(parameter, id, ref nAssetType, ref pAsset, ref rElevation, ref sError), sError + project.Text);
        Assert.Equal(0, nAssetType);
        Assert.Equal(category == AssetCategory.Water ? 10 : 100, rElevation);
    }
}
