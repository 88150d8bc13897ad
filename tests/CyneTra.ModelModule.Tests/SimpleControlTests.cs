/*
 * Checks the text form of a model's simple controls in three ways. Editor lines are parsed into a
 * list with TryParse and written into the model with Apply. GetEditorText turns the model's
 * controls back into lines, and refused lines must leave the list empty.
 */
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// Simple controls: the editor text is parsed into controls of the model's links, comments stay
/// with their statement, and a line naming an unknown link or a setting a pipe can't take is refused.
/// </summary>
public class SimpleControlTests
{
    /// <summary>
    /// A model with a single pipe, P1, and no controls, so only P1 can be named as a link.
    /// </summary>
    static WaterModelInfo Model() => new WaterModelInfo { Pipes = new List<Pipe> { new Pipe { AssetId = "P1" } }, Controls = new List<Control>() };

    [Fact]
    public void EditorTextRoundTripsThroughTheModel()
    {
        var model = Model();
        var controls = new List<Control>();
        // The comment line comes before its statement and must end up on that control. The error
        // text is passed as the assertion message, so a failed parse shows why it failed.
        Assert.True(SimpleControlService.TryParse(model, new[] { ";close at night", "LINK P1 CLOSED AT TIME 2" }, controls, out string error), error);
        // Parsing only fills the separate list; Apply is the step that puts the controls into the
        // model.
        SimpleControlService.Apply(model, controls);

        Control control = Assert.Single(model.Controls);
        // The comment is stored without its leading ';', which GetEditorText adds back as the
        // first line.
        Assert.Equal("close at night", control.Comments);
        // CLOSED is held as a setting of 0.
        Assert.Equal(0f, control.Setting);
        string[] text = SimpleControlService.GetEditorText(model).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(";close at night", text[0]);
        // Only the start of the line is compared, so the test does not depend on how the time is
        // printed.
        Assert.StartsWith("LINK P1 CLOSED AT TIME", text[1]);
    }

    [Fact]
    public void NoonAndMidnightClockTimesKeepTheirTimeThroughTheEditorText()
    {
        var model = Model();
        // 43200 seconds is twelve hours after midnight. The second control, at 0 seconds, is set
        // to open.
        model.Controls.Add(new Control { AssetId = "P1", ControlType = ControlType.ClockTime, Time = 43200 });
        model.Controls.Add(new Control { AssetId = "P1", ControlType = ControlType.ClockTime, Time = 0, Setting = 1 });
        var controls = new List<Control>();

        // The editor shows them as "12:00 PM" and "12:00 AM".
        Assert.True(SimpleControlService.TryParse(model, SimpleControlService.GetEditorText(model).Split(new[] { Environment.NewLine }, StringSplitOptions.None), controls, out string error), error);

        // The order is kept, and neither twelve o'clock time is read back as the other.
        Assert.Equal(new[] { 43200, 0 }, controls.Select(c => c.Time));
    }

    [Fact]
    public void UnknownLinksAndPipeSettingsAreRefused()
    {
        var controls = new List<Control>();
        Assert.False(SimpleControlService.TryParse(Model(), new[] { "LINK X9 OPEN AT TIME 1" }, controls, out string error));
        Assert.Contains("could not find link 'X9'", error);
        Assert.False(SimpleControlService.TryParse(Model(), new[] { "LINK P1 0.5 AT TIME 1" }, controls, out error));
        Assert.Contains("invalid status for pipe 'P1'", error);
        // The same list was used for both failed parses, so neither refused line added a control.
        Assert.Empty(controls);
    }
}
