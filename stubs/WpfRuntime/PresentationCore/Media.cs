// Plain stand-in for the host's WPF runtime under Mono: the media type names that the add-in's
// classes hold in fields, so those classes load; nothing is drawn here.
namespace System.Windows.Media;

public abstract class Brush { }

public sealed class SolidColorBrush : Brush { }
