/*
 * Drives the isolation form on the valved network: target pipe P2, isolate, set a minimum pressure
 * of 35 in the options, run, and read the summary. The checks follow the options value into the
 * written Base.inp and compare the summary's target pipe, closed valves and isolated pipes.
 */
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>The isolation form's options and its run's summary, on the valved line of IsolationTwoDTests.</summary>
public class IsolationFormTests
{
    [Fact]
    public void TheOptionsMinimumPressureGoesIntoTheIsolationRunWhoseSummaryListsTheIsolatedSegment()
    {
        var project = IsolationTwoDTests.Valved();
        IsolationInfo? info = null;
        string summary = "";

        // The steps wait on the captured info: Options is pressed only after isolation has filled
        // IsolatedPipes, and Run only once MinPressure has become 35.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.Isolation }), On("frmIsolation", f => { info = Field<IsolationInfo>(f, "m_pInfo"); info.TargetPipe = "P2"; Press(f, "btnIsolate"); }),
            Click("frmIsolation", "btnOptions", ready: _ => info!.IsolatedPipes != null),
            Click("frmIsolationOptions", "okButton", f => SetText(f, "txtMinPressure", "35")),
            Click("frmIsolation", "btnRun", ready: _ => info!.MinPressure == 35), Answer("OK"),
            On("frmIsolationSummary", f => summary = Field<RichTextBox>(f, "txtSummary").Text.Replace("\r", "")));

        // Carriage returns are dropped so the pattern's \n matches whichever line endings were
        // written.
        Assert.Matches(@"MINIMUM PRESSURE\t35\n", File.ReadAllText(Path.Combine(project.Folder, "Base.inp")).Replace("\r", ""));
        Assert.Contains("Target Pipe: \t\t\tP2", summary);
        // A count line is followed by one ID per line: 2 valves, 1 and 2; then 3 pipes, P2, P1 and
        // P3.
        Assert.Contains("Valves Closed: \t\t\t2\n1\n2", summary);
        Assert.Contains("Pipes Isolated: \t\t\t3\nP2\nP1\nP3", summary);
    }
}
