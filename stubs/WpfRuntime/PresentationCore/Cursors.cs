// Plain stand-in for the host's WPF runtime under Mono: the cursors that the add-in's map tools set, as plain
// values; nothing is drawn.
namespace System.Windows.Input;

public sealed class Cursor
{
    internal Cursor() { }
}

public static class Cursors
{
    public static Cursor Arrow { get; } = new Cursor();

    public static Cursor Cross { get; } = new Cursor();
}
