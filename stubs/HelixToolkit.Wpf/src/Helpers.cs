// Stand-in for HelixToolkit.Wpf (WPF 3D renderer): material and transform helpers.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color) => CreateMaterial(new SolidColorBrush(color));

        /// <summary>A diffuse material of the brush with a white specular highlight.</summary>
        public static Material CreateMaterial(Brush brush, double specularPower = 100, byte ambient = 255, bool freeze = true)
        {
            var pGroup = new MaterialGroup();
            pGroup.Children.Add(new DiffuseMaterial(brush) { AmbientColor = Color.FromRgb(ambient, ambient, ambient) });
            if (specularPower > 0) pGroup.Children.Add(new SpecularMaterial(Brushes.White, specularPower));
            if (freeze && pGroup.CanFreeze) pGroup.Freeze();
            return pGroup;
        }
    }

    public static class Visual3DHelper
    {
        /// <summary>
        /// The transform from the visual's coordinates to the viewport. The stand-in has no camera
        /// projection: it composes the transforms of the visual and its 3D parents.
        /// </summary>
        public static Matrix3D GetViewportTransform(Visual3D visual)
        {
            Matrix3D pMatrix = Matrix3D.Identity;
            DependencyObject pNode = visual;
            while (pNode is ModelVisual3D pVisual)
            {
                if (pVisual.Transform != null) pMatrix.Append(pVisual.Transform.Value);
                pNode = VisualTreeHelper.GetParent(pNode);
            }
            return pMatrix;
        }
    }
}
