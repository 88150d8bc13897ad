// Stand-in for the ArcGIS Pro map tool API (ArcGIS.Desktop.Mapping.MapTool and its sketch and
// mouse event types): a tool keeps its sketch; finishing the sketch hands it to the tool's
// OnSketchCompleteAsync as the host does, an empty one after a click. Mouse and key events come
// from the host's window, which is not here; a host example can raise them through the Raise methods.
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Mapping
{
    public sealed class SnapResult
    {
        internal SnapResult(Layer layer, long objectId, MapPoint location) { Layer = layer; ObjectID = objectId; SnapLocation = location; }
        public Layer Layer { get; }
        public long ObjectID { get; }
        public MapPoint SnapLocation { get; }
    }

    public enum SketchGeometryType { LineSegment, Point, Multipoint, Line, Polygon, Rectangle, Circle, Ellipse, Lasso, Triangle, Hexagon, BezierLine, Regular, AngledEllipse, Trace }
    public enum SketchOutputMode { Map, Screen }

    public class MapViewMouseEventArgs : EventArgs
    {
        public MapViewMouseEventArgs(MapView view, System.Windows.Point clientPoint) { MapView = view; ClientPoint = clientPoint; }
        public MapView MapView { get; }
        public System.Windows.Point ClientPoint { get; }
        public bool Handled { get; set; }
    }

    public class MapViewMouseButtonEventArgs : MapViewMouseEventArgs
    {
        private readonly int _button;
        public MapViewMouseButtonEventArgs(MapView view, System.Windows.Point clientPoint, int changedButton) : base(view, clientPoint) => _button = changedButton;
        public System.Windows.Input.MouseButton ChangedButton => (System.Windows.Input.MouseButton)_button;
    }

    public class MapViewKeyEventArgs : EventArgs
    {
        private readonly int _key;
        public MapViewKeyEventArgs(int key) => _key = key;
        public System.Windows.Input.Key Key => (System.Windows.Input.Key)_key;
        public bool Handled { get; set; }
    }

    /// <summary>A tool that works on the active map view, with an optional sketch.</summary>
    public abstract class MapTool : Tool
    {
        private object? _cursor;
        private Geometry? _sketch;
        public bool IsSketchTool { get; set; }
        public SketchGeometryType SketchType { get; set; }
        public SketchOutputMode SketchOutputMode { get; set; }
        public bool UseSnapping { get; set; }
        public bool UseSelection { get; set; }
        public bool CompleteSketchOnMouseUp { get; set; }
        public bool IsWYSIWYG { get; set; }
        public string OverlayControlID { get; set; } = "";
        public string ContextMenuID { get; set; } = "";
        public ArcGIS.Core.CIM.CIMSymbolReference? SketchSymbol { get; set; }
        public System.Windows.Input.Cursor Cursor { get => (System.Windows.Input.Cursor)_cursor!; set => _cursor = value; }
        protected MapView ActiveMapView => MapView.Active;
        protected Task<IDisposable> AddOverlayAsync(Geometry geometry, ArcGIS.Core.CIM.CIMSymbolReference? symbol = null, double referenceScale = -1, double visibility = 1) => ActiveMapView.AddOverlayAsync(geometry, symbol, referenceScale, visibility);

        protected internal virtual Task OnToolActivateAsync(bool hasMapViewChanged) => Task.CompletedTask;
        protected internal virtual Task OnToolDeactivateAsync(bool hasMapViewChanged) => Task.CompletedTask;
        protected virtual Task<bool> OnSketchCompleteAsync(Geometry geometry) => Task.FromResult(false);
        protected virtual Task<bool> OnSketchCanceledAsync() => Task.FromResult(false);
        protected virtual Task<bool> OnSketchModifiedAsync() => Task.FromResult(false);
        protected virtual void OnToolMouseDown(MapViewMouseButtonEventArgs e) { }
        protected virtual void OnToolMouseUp(MapViewMouseButtonEventArgs e) { }
        protected virtual void OnToolMouseMove(MapViewMouseEventArgs e) { }
        protected virtual void OnToolDoubleClick(MapViewMouseButtonEventArgs e) { }
        protected virtual void OnToolKeyDown(MapViewKeyEventArgs e) { }
        protected virtual void OnToolKeyUp(MapViewKeyEventArgs e) { }
        protected virtual Task HandleMouseDownAsync(MapViewMouseButtonEventArgs e) => Task.CompletedTask;
        protected virtual Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e) => Task.CompletedTask;
        protected virtual Task HandleKeyDownAsync(MapViewKeyEventArgs e) => Task.CompletedTask;

        /// <summary>The host snaps to features while sketching; with no window here nothing is snapped.</summary>
        protected IReadOnlyList<SnapResult> SnappingResults { get; } = Array.Empty<SnapResult>();
        public Task<bool> StartSketchAsync() { _sketch = null; return Task.FromResult(true); }
        public Task<Geometry?> GetCurrentSketchAsync() => Task.FromResult(_sketch);
        public Task<bool> SetCurrentSketchAsync(Geometry? geometry) { _sketch = geometry; return Task.FromResult(true); }
        public Task<bool> ClearSketchAsync() { _sketch = null; return Task.FromResult(true); }

        /// <summary>Ends the sketch: a started sketch goes to OnSketchCompleteAsync (empty after a click without a drag), none cancels.</summary>
        public async Task<bool> FinishSketchAsync()
        {
            var sketch = _sketch;
            _sketch = null;
            return sketch is null ? await OnSketchCanceledAsync() : await OnSketchCompleteAsync(sketch);
        }

        /// <summary>
        /// Hands a mouse press and release at a view point to the tool, as the host's window does. On a sketch
        /// tool the press starts a sketch that a click leaves empty; a point sketch holds the clicked point.
        /// </summary>
        public async Task RaiseClickAsync(System.Windows.Point clientPoint, int button = 0)
        {
            if (IsSketchTool) _sketch ??= SketchType == SketchGeometryType.Point ? MapView.Active.ClientToMap(clientPoint)
                : PolygonBuilderEx.CreatePolygon(Array.Empty<MapPoint[]>(), MapView.Active.Map.SpatialReference);
            var args = new MapViewMouseButtonEventArgs(MapView.Active, clientPoint, button);
            OnToolMouseDown(args);
            if (args.Handled) await HandleMouseDownAsync(args);
            var up = new MapViewMouseButtonEventArgs(MapView.Active, clientPoint, button);
            OnToolMouseUp(up);
            if (up.Handled) await HandleMouseUpAsync(up);
        }
    }
}
