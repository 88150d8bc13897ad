using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts;

/// <summary>Places the script windows over the window that opened them and shows them modeless.</summary>
internal static class ScriptWindowPlacement
{
    /// <summary>
    /// Centres a popup of the given size over the editor bounds, then moves it inside the working
    /// area. A popup larger than the working area keeps its top-left corner on screen.
    /// </summary>
    internal static Point CenteredLocation(Rectangle editor, Size popup, Rectangle workingArea)
    {
        int x = editor.Left + (editor.Width - popup.Width) / 2;
        int y = editor.Top + (editor.Height - popup.Height) / 2;
        x = Math.Max(workingArea.Left, Math.Min(x, workingArea.Right - popup.Width));
        y = Math.Max(workingArea.Top, Math.Min(y, workingArea.Bottom - popup.Height));
        return new Point(x, y);
    }

    /// <summary>
    /// Shows the window without blocking, centred over the owner's form. With parentActive the
    /// owner owns the window, so it stays above it and closes with it.
    /// </summary>
    internal static void ShowModeless(Form window, IWin32Window? owner, bool parentActive)
    {
        Form? parent = (owner as Control)?.FindForm();
        if (parent is { IsDisposed: false })
        {
            window.StartPosition = FormStartPosition.Manual;
            window.Location = CenteredLocation(parent.Bounds, window.Size, Screen.FromControl(parent).WorkingArea);
        }
        else window.StartPosition = FormStartPosition.CenterScreen;
        if (parentActive && owner is not null && (parent is null || !parent.IsDisposed)) window.Show(owner);
        else window.Show();
    }
}

/// <summary>Gives the script windows the icon of the program's main window.</summary>
internal static class ScriptWindowIcon
{
    internal static void Apply(Form form)
    {
        Form? main = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(open => !ReferenceEquals(open, form) && open.ShowIcon && open.Icon is not null);
        if (main is not null) form.Icon = main.Icon;
    }
}
