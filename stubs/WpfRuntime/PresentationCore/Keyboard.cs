// Plain stand-in for the host's WPF runtime under Mono: the modifier keys held down, which the add-in's map
// tools read when a click ends, taken from the Windows Forms keyboard state.
namespace System.Windows.Input;

public static class Keyboard
{
    public static ModifierKeys Modifiers =>
        (System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Control) ? ModifierKeys.Control : 0)
        | (System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Shift) ? ModifierKeys.Shift : 0);
}
