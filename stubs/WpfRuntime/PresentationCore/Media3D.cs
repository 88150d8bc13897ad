// Plain stand-in for the host's WPF runtime under Mono: the 3D type names that the add-in's profile
// view and the 3D renderer stand-in hold, so their classes load; nothing is drawn here.
namespace System.Windows.Media.Media3D;

public abstract class Visual3D
{
    protected Visual3D() => throw new NotSupportedException("WPF does not run here.");
}

public class ModelVisual3D : Visual3D { }

public sealed class Visual3DCollection { }

public struct Point3D { }

public sealed class Point3DCollection
{
    public struct Enumerator { }
}

public struct Vector3D { }

public struct Rect3D { }

public struct Matrix3D { }

public abstract class Model3D { }

public sealed class Model3DGroup : Model3D { }

public sealed class GeometryModel3D : Model3D { }

public abstract class Geometry3D { }

public sealed class MeshGeometry3D : Geometry3D { }

public abstract class Material { }

public abstract class Camera { }

public abstract class ProjectionCamera : Camera { }

public sealed class PerspectiveCamera : ProjectionCamera { }

public sealed class OrthographicCamera : ProjectionCamera { }

public abstract class Transform3D { }

public sealed class Transform3DGroup : Transform3D { }

public sealed class Transform3DCollection { }

public sealed class TranslateTransform3D : Transform3D { }

public sealed class RotateTransform3D : Transform3D { }

public abstract class Rotation3D { }

public sealed class AxisAngleRotation3D : Rotation3D { }
