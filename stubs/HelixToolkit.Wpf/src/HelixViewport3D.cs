// Stand-in for HelixToolkit.Wpf (WPF 3D renderer): the viewport control, plain. It hosts a WPF
// Viewport3D for the scene and a second one holding the view cube; it offers no mouse camera
// control, and ZoomExtents leaves the camera where it is.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : Decorator
    {
        private readonly Viewport3D m_pViewport = new Viewport3D();

        public HelixViewport3D()
        {
            var pCubeViewport = new Viewport3D
            {
                Width = 80, Height = 80,
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
            };
            var pViewCube = new ViewCubeVisual3D();
            pCubeViewport.Children.Add(pViewCube);
            pCubeViewport.MouseLeftButtonUp += (sender, e) => pViewCube.OnClicked();
            var pGrid = new Grid();
            pGrid.Children.Add(m_pViewport);
            pGrid.Children.Add(pCubeViewport);
            Child = pGrid;
            m_pViewport.Camera = new PerspectiveCamera();
        }

        public static readonly RoutedEvent CameraChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(CameraChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

        /// <summary>Raised when a new camera is set.</summary>
        public event RoutedEventHandler CameraChanged
        {
            add { AddHandler(CameraChangedEvent, value); }
            remove { RemoveHandler(CameraChangedEvent, value); }
        }

        public ProjectionCamera Camera
        {
            get { return (ProjectionCamera)m_pViewport.Camera; }
            set
            {
                m_pViewport.Camera = value;
                RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
            }
        }

        public Visual3DCollection Children => m_pViewport.Children;

        /// <summary>Fitting the camera to the scene is the renderer's work; the stand-in keeps the camera.</summary>
        public void ZoomExtents()
        {
        }
    }

    /// <summary>The view cube; raises Clicked when its corner viewport is clicked.</summary>
    public class ViewCubeVisual3D : ModelVisual3D
    {
        public event EventHandler Clicked;

        internal void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The default lights of a scene.</summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            Content = new AmbientLight(System.Windows.Media.Colors.White);
        }
    }

    /// <summary>A container of visuals; the stand-in does not re-sort them by depth.</summary>
    public class SortingVisual3D : ModelVisual3D
    {
    }
}
