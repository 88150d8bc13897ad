/*
 * Builds the shared look of the script windows from WinForms system colours and fonts. Apply
 * styles a whole form; the Create methods return new docked controls such as cards, read-only
 * text, action bars and footers; and the Style methods restyle labels in place. The colour
 * properties are read on every access: high-contrast mode chooses system colours, and otherwise
 * fixed RGB values are used. Controls already built keep the colours they were given.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Shared colours, fonts and building blocks of the script windows. Colours are read from the
/// system colours each time, so high contrast and colour changes apply to new controls.
/// </summary>
internal static class ScriptUiStyle
{
    internal static Color Canvas => SystemColors.Control;
    internal static Color Foreground => SystemColors.ControlText;
    internal static Color Content => SystemColors.Window;
    internal static Color ContentForeground => SystemColors.WindowText;
    internal static Color SecondaryForeground => SystemInformation.HighContrast ? SystemColors.ControlText : SystemColors.GrayText;
    internal static Color Accent => SystemColors.Highlight;
    /// <summary>
    /// In high contrast the fixed colours give way to system colours, so text stays readable
    /// against the system background.
    /// </summary>
    internal static Color CommandColor => SystemInformation.HighContrast ? SystemColors.ControlText : Color.FromArgb(0, 95, 184);
    internal static Color ExampleSelection => SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(204, 228, 247);
    private static Color ErrorForeground => SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(196, 43, 28);

    internal static void Apply(Form form)
    {
        // AutoScaleMode.Dpi scales the form's layout by the screen DPI relative to the design DPI.
        form.Font = SystemFonts.MessageBoxFont;
        form.BackColor = Canvas;
        form.ForeColor = Foreground;
        form.AutoScaleMode = AutoScaleMode.Dpi;
    }

    /// <summary>The buttons stand right-aligned, left to right in the order given.</summary>
    internal static FlowLayoutPanel CreateActions(params Button[] buttons)
    {
        var actions = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Padding = new Padding(12, 8, 12, 8),
            BackColor = Canvas, AccessibleName = "Actions"
        };
        // Right-to-left flow puts the first control added rightmost, so the last button goes first.
        foreach (var button in buttons.Reverse())
        {
            button.AutoSize = true;
            // A minimum width of 80 stops short captions from shrinking the button; a height of 0
            // sets no minimum height.
            button.MinimumSize = new Size(80, 0);
            actions.Controls.Add(button);
        }
        return actions;
    }

    /// <summary>
    /// Wrapped text scrolls only vertically; unwrapped text also scrolls horizontally.
    /// </summary>
    internal static TextBox CreateReadOnlyText(string accessibleName, bool wrap) => new TextBox
    {
        AccessibleName = accessibleName, Multiline = true, ReadOnly = true, WordWrap = wrap,
        ScrollBars = wrap ? ScrollBars.Vertical : ScrollBars.Both, Dock = DockStyle.Fill,
        BorderStyle = BorderStyle.None, BackColor = Content, ForeColor = ContentForeground,
        Font = new Font(FontFamily.GenericMonospace, 9F)
    };

    internal static Control CreateHeading(string title, string description)
    {
        var heading = CreateCard(title);
        // With UseMnemonic false, an ampersand in the text shows as written instead of marking an
        // access key.
        var text = new Label { Text = description, AccessibleName = description, AutoSize = true, UseMnemonic = false, Dock = DockStyle.Top, Margin = new Padding(0, 4, 0, 0) };
        StyleInputSecondary(text);
        // Row 0 holds the title from CreateCard, and row 1 holds the description.
        heading.Controls.Add(text, 0, 1);
        return heading;
    }

    internal static Panel CreateInputHeading(string title) => CreateCard(title);

    private static TableLayoutPanel CreateCard(string title)
    {
        var card = new TableLayoutPanel
        {
            Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1,
            Padding = new Padding(12, 8, 12, 8), BackColor = Content, ForeColor = ContentForeground, AccessibleName = title
        };
        // A single column at 100 percent lets the labels span the card's width.
        card.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        var name = new Label { Text = title, AccessibleName = title, AutoSize = true, UseMnemonic = false, Dock = DockStyle.Top, Margin = Padding.Empty };
        StyleRunHeading(name);
        card.Controls.Add(name, 0, 0);
        return card;
    }

    internal static Control CreateInputBoolean(string name) => new CheckBox { AccessibleName = name, AutoSize = true, Dock = DockStyle.Top };

    internal static void StyleInputName(Label label) => label.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);

    internal static void StyleInputSecondary(Label label) => label.ForeColor = SecondaryForeground;

    internal static void StyleInputError(Label label) => label.ForeColor = ErrorForeground;

    internal static void StyleRunHeading(Label label, bool dockFill = false)
    {
        // Example: a 9-point message box font gives an 11.25-point bold heading.
        label.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, SystemFonts.MessageBoxFont.Size * 1.25F, FontStyle.Bold);
        if (dockFill) label.Dock = DockStyle.Fill;
    }

    internal static void StyleRunSecondary(Label label) => label.ForeColor = SecondaryForeground;

    /// <summary>A filled circle whose colour tells the state named by the text.</summary>
    internal static Image CreateRunStateImage(string state, int size)
    {
        // The state text is compared with the ScriptRunState member names; any other text uses
        // CommandColor.
        Color color = state switch
        {
            nameof(ScriptRunState.Succeeded) => Color.FromArgb(16, 124, 16),
            nameof(ScriptRunState.Failed) => ErrorForeground,
            nameof(ScriptRunState.Canceled) or nameof(ScriptRunState.NotStarted) or nameof(ScriptRunState.Unknown) => SecondaryForeground,
            _ => CommandColor
        };
        // The caller owns the returned Bitmap; only the Graphics and the brush are disposed here.
        var image = new Bitmap(size, size);
        using var g = Graphics.FromImage(image);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using var brush = new SolidBrush(color);
        // A one-pixel margin keeps the antialiased edge inside the image. Example: size 16 draws a
        // 14-pixel circle at 1,1. Math.Max keeps the circle at least one pixel for sizes of two or
        // less.
        g.FillEllipse(brush, 1, 1, Math.Max(1, size - 2), Math.Max(1, size - 2));
        return image;
    }

    /// <summary>
    /// A one-pixel-high label with a dark background serves as a horizontal rule.
    /// </summary>
    internal static Control CreateRunSeparator(string accessibleName) => new Label
    {
        AccessibleName = accessibleName, AutoSize = false, Height = 1, Dock = DockStyle.Top,
        Margin = Padding.Empty, BackColor = SystemColors.ControlDark
    };

    /// <summary>
    /// Both footers build the same layout through CreateFooter.
    /// </summary>
    internal static Control CreateInputFooter(params Button[] buttons) => CreateFooter(buttons);

    internal static Control CreateRuntimeInputFooter(params Button[] buttons) => CreateFooter(buttons);

    private static Control CreateFooter(Button[] buttons)
    {
        var footer = new Panel { Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Canvas };
        // The action bar docks to the bottom and the separator to the top, so the rule runs above
        // the buttons.
        footer.Controls.Add(CreateActions(buttons));
        footer.Controls.Add(CreateRunSeparator("Footer separator"));
        return footer;
    }
}
