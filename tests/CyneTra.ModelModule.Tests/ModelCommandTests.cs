/*
 * Publishes single model commands through ModelModule.RunModelCmd on the test project and checks
 * their effects. Licensed commands must refuse without a Water licence, a cloned fire-flow zone
 * must be saved under its new name next to its source, and the climatology dialog must store the
 * evaporation typed in.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The model commands no other test reaches, each published through the ModelModule dispatcher on
/// the test's small network.
/// </summary>
public class ModelCommandTests
{
    /// <summary>
    /// Every command is sent with Junction as its asset type; id and clone fill ID and CloneObject.
    /// </summary>
    static void Run(ModelCmdType type, string id = "", bool clone = false) =>
        ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = type, ID = id, CloneObject = clone, AssetType = (int)WaterAssetType.Junction });

    [Theory]
    [InlineData(ModelCmdType.ReportRange, "It requires an AquaTwin Water license to launch summary report.")]
    [InlineData(ModelCmdType.RefreshINPFile, "This tool requires an AquaTwin Water license.")]
    [InlineData(ModelCmdType.ImportMultipleScenario, "It requires an AquaTwin Water license to import scenarios.")]
    public void LicensedCommandsAreRefusedWithoutAWaterLicence(ModelCmdType type, string refusal)
    {
        // No licence is signed in here, so each command must publish its own refusal text.
        var project = WaterProject.Opened();

        Run(type);

        Assert.Contains(project.Messages, m => m.Description == refusal);
    }

    [Fact]
    public void AClonedFireFlowZoneIsSavedUnderItsNewNameWithTheSourceRecords()
    {
        var project = WaterProject.Opened();
        AssetService.GetInstance().SaveFireflowZoneInfo(new FireflowZoneInfo { Name = "North", FireflowOption = new FireflowOption(),
            FireflowRecords = new List<FireflowRecord> { new FireflowRecord { AssetId = "J2", Demand = 20 } } });

        // Cloning North opens the new-zone dialog, named North 2 here, then the frmSystemSafety
        // form, which is clicked through.
        Drive(() => Run(ModelCmdType.Fireflow, "North", true), Click("frmCreateNewFireflowZone", edit: f => SetText(f, "txtName", "North 2")),
            Click("frmSystemSafety"));

        FireflowZoneInfo clone = AssetService.GetInstance().GetFireflowZoneInfo("North 2");
        // The clone keeps the source's only record, J2 with demand 20, and North still exists.
        Assert.Equal(("J2", 20f), (clone.FireflowRecords.Single().AssetId, clone.FireflowRecords.Single().Demand));
        Assert.NotNull(AssetService.GetInstance().GetFireflowZoneInfo("North"));
    }

    [Fact]
    public void ClimatologyKeepsTheConstantEvaporationEntered()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);

        Drive(() => Run(ModelCmdType.Climatology), Click("frmClimatology", edit: f => SetText(f, "txtEvapConstant", "0.2")));

        // evap is compared to 0.2 within six decimal places.
        Assert.Equal(0.2, ModelService.GetInstance().SWMMModelInfo.Climatology.Evaporation.evap, 6);
    }
}
