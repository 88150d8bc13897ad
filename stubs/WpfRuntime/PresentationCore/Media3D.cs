// Plain stand-in for the host's WPF runtime under Mono: the 3D type names that the add-in's profile
// view and the 3D renderer stand-in hold, so their classes load; nothing is drawn here.
namespace System.Windows.Media.Media3D;

public abstract class Visual3D
{
    protected Visual3D() => throw new NotSupportedException("WPF does not run here.");
}

public class ModelVisual3D : Visual3D { }

public struct Point3D { }
