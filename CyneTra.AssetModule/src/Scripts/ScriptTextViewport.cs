/*
 * Keeps a WinForms TextBox's scroll position and selection steady while its text is replaced or
 * its word wrap is toggled. Text is converted to CRLF line breaks for display, and DisplayOffset
 * maps offsets in the unconverted string onto the converted one. UpdateStream and SetWrap read the
 * viewport through Win32 messages before the change and restore it afterwards, and only do the
 * scroll steps once a handle exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts;

static class ScriptTextViewport
{
    /// <summary>
    /// Win32 message codes: 0x00B0 is the base for EM_ edit messages, and SbBottom is SB_BOTTOM for
    /// WM_VSCROLL.
    /// </summary>
    const int EmGetFirstVisibleLine = 0x00B0 + 30, EmLineScroll = 0x00B0 + 6, WmVScroll = 0x0115, WmSetRedraw = 0x000B, SbBottom = 7, WmHScroll = 0x0114;

    [DllImport("user32.dll")] static extern bool GetScrollInfo(nint hwnd, int bar, ref ScrollInfo info);

    [DllImport("user32.dll")] static extern nint SendMessage(nint hwnd, int message, nint wParam, nint lParam);

    /// <summary>
    /// CRLF becomes LF first so it is not doubled, then every LF becomes CRLF.
    /// </summary>
    internal static string DisplayText(string value) => value.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");

    /// <summary>
    /// Each lone CR or LF before the offset gains one character in DisplayText, so for "a\nb"
    /// offset 2 gives 3; whether a CR is lone is checked even past the offset.
    /// </summary>
    internal static int DisplayOffset(string value, int canonicalOffset)
    {
        var remaining = Math.Clamp(canonicalOffset, 0, value.Length);
        var display = remaining;
        for (var index = 0; index < remaining; index++)
        {
            if (value[index] == '\r' && (index + 1 == value.Length || value[index + 1] != '\n')) display++;
            if (value[index] == '\n' && (index == 0 || value[index - 1] != '\r')) display++;
        }
        return display;
    }

    internal static System.Windows.Forms.CheckBox CreateWrapToggle(System.Windows.Forms.TextBox text)
    {
        var toggle = new System.Windows.Forms.CheckBox
        {
            Text = "Word wrap",
            Checked = text.WordWrap,
            AutoSize = true,
            AccessibleName = text.AccessibleName + " word wrap",
            Margin = System.Windows.Forms.Padding.Empty,
            Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right
        };
        toggle.CheckedChanged += (_, _) => SetWrap(text, toggle.Checked);
        return toggle;
    }

    internal static System.Windows.Forms.Control WithWrapToggle(System.Windows.Forms.TextBox text)
    {
        var host = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Fill, Margin = System.Windows.Forms.Padding.Empty };
        var actions = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
            WrapContents = false,
            Margin = System.Windows.Forms.Padding.Empty
        };
        // The bar is added after the text box, so WinForms docks it to the top first and lays the
        // text box out beneath it.
        actions.Controls.Add(CreateWrapToggle(text));
        host.Controls.Add(text);
        host.Controls.Add(actions);
        return host;
    }

    internal static void SetWrap(System.Windows.Forms.TextBox text, bool wrap)
    {
        if (text.WordWrap == wrap) return;
        var start = text.SelectionStart;
        var length = text.SelectionLength;
        // Wrapping changes line numbering, so the first visible line is kept as a character index
        // and turned back into a line afterwards.
        var firstLine = text.IsHandleCreated ? text.GetFirstCharIndexFromLine(FirstVisibleLine(text)) : 0;
        text.WordWrap = wrap;
        text.ScrollBars = wrap ? System.Windows.Forms.ScrollBars.Vertical : System.Windows.Forms.ScrollBars.Both;
        text.Select(start, length);
        if (text.IsHandleCreated) ScrollToLine(text, text.GetLineFromCharIndex(Math.Max(0, firstLine)));
    }

    internal static void UpdateStream(System.Windows.Forms.TextBox text, string value)
    {
        value = DisplayText(value);
        var existing = text.Text;
        if (string.Equals(existing, value, StringComparison.Ordinal)) return;
        var start = text.SelectionStart;
        var length = text.SelectionLength;
        var live = text.IsHandleCreated;
        var firstLine = live ? FirstVisibleLine(text) : 0;
        var atBottom = live && IsAtBottom(text);
        var horizontal = live ? ScrollPosition(text, 0).Position : 0;
        var visible = live && text.Visible;
        // Redraw stays off while text and scroll change so the intermediate jumps don't flicker;
        // the finally turns it back on even if a step throws.
        if (visible) SendMessage(text.Handle, WmSetRedraw, IntPtr.Zero, IntPtr.Zero);
        try
        {
            // Growing text is appended rather than resetting the whole buffer.
            if (value.StartsWith(existing, StringComparison.Ordinal)) text.AppendText(value[existing.Length..]); else text.Text = value;
            // With 5 characters, start 8 and length 3 clamp to (5, 0).
            text.Select(Math.Min(start, text.TextLength), Math.Min(length, Math.Max(0, text.TextLength - start)));
            if (!live) return;
            ScrollToLine(text, firstLine);
            if (!text.WordWrap) ScrollToHorizontal(text, horizontal);
            // A view that was at the bottom follows new output to the end.
            if (atBottom) SendMessage(text.Handle, WmVScroll, SbBottom, IntPtr.Zero);
        }
        finally
        {
            if (visible)
            {
                SendMessage(text.Handle, WmSetRedraw, new IntPtr(1), IntPtr.Zero);
                text.Invalidate();
            }
        }
    }

    internal static int HorizontalPosition(System.Windows.Forms.TextBox text) => ScrollPosition(text, 0).Position;

    internal static void ScrollToHorizontal(System.Windows.Forms.TextBox text, int pixels)
    {
        pixels = Math.Max(0, pixels);
        if (HorizontalPosition(text) == pixels) return;
        // SB_THUMBPOSITION carries the position in the high 16 bits of wParam, so larger values
        // take the path below.
        if (pixels <= ushort.MaxValue)
        {
            SendMessage(text.Handle, WmHScroll, new IntPtr((pixels << 16) | 4), IntPtr.Zero);
            return;
        }
        // Scrolls fully left, then one character right, to measure pixels per character; 70000
        // pixels with step 8 becomes thumb 0 and then 8750 characters.
        SendMessage(text.Handle, WmHScroll, 6, IntPtr.Zero);
        SendMessage(text.Handle, EmLineScroll, 1, IntPtr.Zero);
        var step = Math.Max(1, HorizontalPosition(text));
        SendMessage(text.Handle, WmHScroll, new IntPtr(((pixels % step) << 16) | 4), IntPtr.Zero);
        SendMessage(text.Handle, EmLineScroll, pixels / step, IntPtr.Zero);
    }

    internal static int FirstVisibleLine(System.Windows.Forms.TextBox text) => (int)SendMessage(text.Handle, EmGetFirstVisibleLine, IntPtr.Zero, IntPtr.Zero);

    /// <summary>
    /// EM_LINESCROLL is relative, so the target becomes a distance from the current first line.
    /// </summary>
    static void ScrollToLine(System.Windows.Forms.TextBox text, int line) => SendMessage(text.Handle, EmLineScroll, IntPtr.Zero, line - FirstVisibleLine(text));

    internal static bool IsAtBottom(System.Windows.Forms.TextBox text)
    {
        var info = ScrollPosition(text, 1);
        // With maximum 99 and page 20, positions from 80 count as bottom.
        return info.Position >= info.Maximum - Math.Max(0, (int)info.Page - 1);
    }

    static ScrollInfo ScrollPosition(System.Windows.Forms.TextBox text, int bar)
    {
        // Mask 0x17 requests range, page, position and track position; bar 0 is horizontal, 1
        // vertical.
        var info = new ScrollInfo { Size = (uint)Marshal.SizeOf<ScrollInfo>(), Mask = 0x17 };
        // Mono's WinForms has no GetScrollInfo: the text then reads as scrolled to its start.
        try { GetScrollInfo(text.Handle, bar, ref info); } catch (EntryPointNotFoundException) { }
        return info;
    }

    /// <summary>
    /// Field order and sizes follow Win32 SCROLLINFO, which GetScrollInfo fills in place.
    /// </summary>
    struct ScrollInfo
    {
        internal uint Size, Mask;
        internal int Minimum, Maximum;
        internal uint Page;
        internal int Position, TrackPosition;
    }
}
