/*
 * Drives the sewer design, outage, storage compensation and batch run tools from their ModelModule
 * entries on a sewer with one conduit and junction MH1. The steps in each Drive call run in order:
 * two steps on the same form name handle that form twice, as when a refused run leaves the form
 * open. Results are checked on the SWMM model held by ModelService, on saved tool settings, on the
 * project messages and on the written Base.inp.
 */
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The sewer design and outage tools and the batch run, opened from their ModelModule entries on
/// the test's one-conduit sewer.
/// </summary>
public class SewerToolTests
{
    /// <summary>
    /// Returns the opened project together with the SWMM model that the tools edit.
    /// </summary>
    static (WaterProject Project, CyneTra.Core.SWMM.SWMMModelInfo Model) Sewer()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        return (project, ModelService.GetInstance().SWMMModelInfo);
    }

    [Fact]
    public void TheTractiveForceDesignStressIsGivenToEveryConduit()
    {
        var (_, model) = Sewer();

        Drive(ModelModule.LaunchTractiveForceDesign, Click("frmTractiveForceDesign", edit: f => Field<TractiveForceDesignInfo>(f, "m_pEdit").DefaultStress = 3));

        // The default stress typed into the form reaches the only conduit and is also saved as the
        // tool's setting.
        Assert.Equal(3, model.Conduits.Single().DStress);
        Assert.Equal(3, AssetService.GetInstance().GetTractiveForceDesignInfo().DefaultStress);
    }

    [Fact]
    public void TheDesignHeadEditedIsKeptOnTheJunction()
    {
        var (_, model) = Sewer();

        // The design head is edited in the form's m_pRows binding list, on MH1's row.
        Drive(ModelModule.LaunchDesignHGL, Click("frmDesignHGL", edit: f => Field<BindingList<CyneTra.Editor.SWMM.DesignHGL>>(f, "m_pRows").Single(r => r.AssetId == "MH1").DesignHead = 104));

        Assert.Equal(104, model.Junctions.Single().DesignHGL);
    }

    [Fact]
    public void ASewerOutageClosesTheConduitInTheRunInputAndRefusesAnUnknownOne()
    {
        var (project, _) = Sewer();

        // C9 is not in the model, so the first Run is refused and the form stays open. The second
        // step sets C1 and runs again, and OK answers the message that follows.
        Drive(ModelModule.RunSWMMOutage, Click("frmSWMMOutage", "btnRun", f => Field<SWMMOutageInfo>(f, "m_pOutageInfo").TargetPipe = "C9"),
            Click("frmSWMMOutage", "btnRun", f => Field<SWMMOutageInfo>(f, "m_pOutageInfo").TargetPipe = "C1"), Answer("OK"));

        Assert.Contains(project.Messages, m => m.Description == "Could not find conduit 'C9' in the model.");
        // C1 must appear in the [CONTROLS] section, before the next section header.
        Assert.Matches(@"\[CONTROLS\][^\[]*C1", File.ReadAllText(Path.Combine(project.Folder, "Base.inp")));
    }

    [Fact]
    public void StorageCompensationNeedsSelectedJunctions()
    {
        Sewer();
        bool opened = false;

        // The refusal is a message box of the tool's caption; the tool's form never opens.
        Drive(ModelModule.RunStorageCompensation, forms => (opened |= forms.Any(f => f.GetType().Name == "frmStorageCompensation"))
            || forms.Any(f => f.Text == "Service Lateral Storage Compensation") && Answer("OK")(forms));

        Assert.False(opened);
    }

    [Fact]
    public void TheBatchRunListsTheScenariosAndAsksBeforeRunningTheChecked()
    {
        var (project, _) = Sewer();
        bool baseChecked = false;

        // The first Run All finds Base checked and asks first, and the No answer leaves the form
        // open. The second clears every check and runs, which gives the "none selected" message.
        Drive(ModelModule.BatchRun, Click("frmRunMultipleScenarios", "btnRunAll", f => baseChecked = Field<TreeView>(f, "treeScenario").Nodes["Base"].Checked), Answer("No"),
            Click("frmRunMultipleScenarios", "btnRunAll", f => Press(f, "btnDeselectAll")));

        Assert.True(baseChecked);
        Assert.Contains(project.Messages, m => m.Description == "No scenarios have been selected.");
    }
}
