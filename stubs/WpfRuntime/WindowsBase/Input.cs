// Plain stand-in for the host's WPF runtime under Mono: the keys and modifier keys that the add-in's map
// tools test, with WPF's values.
namespace System.Windows.Input;

public enum Key
{
    Escape = 13,
    Left = 23,
    Up = 24,
    Right = 25,
    Down = 26,
}

[Flags]
public enum ModifierKeys
{
    Control = 2,
    Shift = 4,
}
