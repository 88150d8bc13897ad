// Stand-in for HelixToolkit.Wpf (WPF 3D renderer): the mesh and text visuals, plain. They hold
// their properties and a GeometryModel3D whose material follows Fill/Material/BackMaterial; no
// mesh or text geometry is generated.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class MeshElement3D : ModelVisual3D
    {
        private readonly GeometryModel3D m_pModel = new GeometryModel3D(new MeshGeometry3D(), null);
        private Brush m_pFill;

        protected MeshElement3D()
        {
            Content = m_pModel;
        }

        public Brush Fill
        {
            get { return m_pFill; }
            set
            {
                m_pFill = value;
                Material = value == null ? null : MaterialHelper.CreateMaterial(value);
            }
        }

        public Material Material
        {
            get { return m_pModel.Material; }
            set { m_pModel.Material = value; }
        }

        public Material BackMaterial
        {
            get { return m_pModel.BackMaterial; }
            set { m_pModel.BackMaterial = value; }
        }
    }

    /// <summary>A tube along a path.</summary>
    public class TubeVisual3D : MeshElement3D
    {
        public Point3DCollection Path { get; set; } = new Point3DCollection();

        public double Diameter { get; set; } = 1;

        public bool AddCaps { get; set; }
    }

    /// <summary>A cone cut at its top.</summary>
    public class TruncatedConeVisual3D : MeshElement3D
    {
        public double BaseRadius { get; set; } = 1;

        public double TopRadius { get; set; }

        public double Height { get; set; } = 2;

        public Point3D Origin { get; set; }

        public Vector3D Normal { get; set; } = new Vector3D(0, 0, 1);
    }

    /// <summary>Text that always faces the camera.</summary>
    public class BillboardTextVisual3D : ModelVisual3D
    {
        public string Text { get; set; }

        public Point3D Position { get; set; }

        public Brush Foreground { get; set; } = Brushes.Black;

        public Brush Background { get; set; }

        public double FontSize { get; set; }
    }

    /// <summary>Text placed in the scene.</summary>
    public class TextVisual3D : ModelVisual3D
    {
        public string Text { get; set; }

        public Point3D Position { get; set; }

        public Vector3D UpDirection { get; set; } = new Vector3D(0, 1, 0);

        public double Height { get; set; } = 10;

        public Brush Foreground { get; set; } = Brushes.Black;

        public Brush Background { get; set; }

        public double FontSize { get; set; }
    }
}
