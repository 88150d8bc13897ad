// Stand-in for the ArcGIS Pro mapping API (ArcGIS.Desktop.Mapping, ArcGIS.Desktop.Mapping.Events):
// maps and their layer trees, feature layers over the stand-in geodatabase (definition queries,
// selections, renderers and labels kept in each layer's CIM definition), standalone tables,
// graphics layers, the layer factories, styles, symbol and color factories, and the map view.
// Drawing needs the host's renderer: the view keeps its camera and overlays but draws nothing;
// its PNG export writes a plain blank placeholder image of the asked size, not the map.
using System.Collections.ObjectModel;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using RasterStretchType = ArcGIS.Core.CIM.RasterStretchType;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;
using MapType = ArcGIS.Core.CIM.MapType;
using MapViewingMode = ArcGIS.Core.CIM.MapViewingMode;
using esriGeometryType = ArcGIS.Core.CIM.esriGeometryType;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Mapping.Events;


namespace ArcGIS.Desktop.Mapping
{
    /// <summary>
    /// Keeps each map's layer tree in LayerList objects, owned by the Map and by each GroupLayer;
    /// Map.Add, MoveLayer and RemoveLayer are the only paths that change a list and a layer's
    /// Parent. Each layer keeps its state in its CIM definition and hands out clones from
    /// GetDefinition. Feature layers and standalone tables reopen their table from the data
    /// connection on every call, so a missing geodatabase shows up as a Broken status. Selections
    /// are plain object-id lists on each layer, which Map.GetSelection gathers into a SelectionSet,
    /// and changes publish the matching host events. No call here checks that it runs on the host's
    /// worker thread, which ArcGIS Pro requires for most of them, so code that skips QueuedTask.Run
    /// works in this stub but throws CalledOnWrongThreadException in Pro.
    /// </summary>
    public enum Basemap { None, Gray, DarkGray, Hybrid, NationalGeographic, Oceans, OpenStreetMap, Satellite, Streets, Terrain, Topographic, ProjectDefault }
    public enum ConnectionStatus { Connected, Broken }
    public enum MapLayerType { Operational, BasemapBackground, BasemapTopReference }
    public enum SelectionCombinationMethod { New, Add, Remove, XOR, And, Subtract = Remove }
    public enum SelectionMethod { New, Intersect, Contains, Contain, Contained, Within, Touch, Area, RectangleByTwoClicksOrDrag }
    public enum MapConversionType { Map, SceneGlobal, SceneLocal }
    public enum RasterColorizerType { StretchColorizer, ClassifyColorizer, UniqueValueColorizer, RGBColorizer, DiscreteColorColorizer }


    /// <summary>A layer file (.lyrx): the CIM definitions of the layers it holds, written as JSON.</summary>
    public sealed class LayerDocument
    {
        private readonly CIMLayerDocument _document;
        public LayerDocument(string path) => _document = (CIMLayerDocument)CIMObject.FromJson(File.ReadAllText(path));
        public LayerDocument(Layer layer) => _document = new CIMLayerDocument { Layers = new[] { layer.URI }, LayerDefinitions = new CIMDefinition[] { layer.GetDefinition() } };
        public CIMLayerDocument GetCIMLayerDocument() => (CIMLayerDocument)CIMObject.Clone(_document);
        public void Save(string path) => File.WriteAllText(path, _document.ToJson());
    }

    public sealed class StretchColorizerDefinition
    {
        /// <summary>
        /// The standardDeviations argument is dropped and never stored in this stub, while ArcGIS
        /// Pro keeps it and uses it for a standard-deviation stretch.
        /// </summary>
        public StretchColorizerDefinition(int band = 0, RasterStretchType stretchType = RasterStretchType.MinimumMaximum, double standardDeviations = 2, CIMColorRamp? colorRamp = null) { Band = band; StretchType = stretchType; ColorRamp = colorRamp; }
        public int Band { get; set; }
        public RasterStretchType StretchType { get; set; }
        public CIMColorRamp? ColorRamp { get; set; }
    }

    /// <summary>The application's selection settings.</summary>
    public static class SelectionEnvironment
    {
        public static SelectionCombinationMethod CombinationMethod { get; set; } = SelectionCombinationMethod.New;
        public static SelectionMethod SelectionMethod { get; set; } = SelectionMethod.Intersect;
    }

    /// <summary>Overlays drawn on a view (the host draws them; the view keeps them).</summary>
    public static class MappingExtensions
    {
        public static IDisposable AddOverlay(MapView view, Geometry geometry, CIMSymbolReference? symbol = null, double referenceScale = -1, double visibility = 1) => view.AddOverlay(geometry, symbol, referenceScale, visibility);
        public static Task<IDisposable> AddOverlayAsync(MapView view, Geometry geometry, CIMSymbolReference? symbol = null, double referenceScale = -1, double visibility = 1) => view.AddOverlayAsync(geometry, symbol, referenceScale, visibility);
    }
    public enum SimpleMarkerStyle { Circle, Square, Cross, X, Diamond, Triangle, Pushpin, Star, RoundedSquare, RoundedTriangle, Rod, Rectangle, RoundedRectangle, Hexagon, Stretch, Pentagon, Octagon }
    public enum SimpleLineStyle { Solid, Dash, Dot, DashDot, DashDotDot, Null }
    public enum SimpleFillStyle { Solid, Null, Horizontal, Vertical, ForwardDiagonal, BackwardDiagonal, Cross, DiagonalCross }
    public enum LayerPosition { AutoArrange, AddToTop, AddToBottom }

    public interface ILayerContainer
    {
        ReadOnlyObservableCollection<Layer> Layers { get; }
        IReadOnlyList<Layer> GetLayersAsFlattenedList();
        IReadOnlyList<Layer> FindLayers(string name, bool recursive = true);
    }
    public interface ILayerContainerEdit : ILayerContainer
    {
        void RemoveLayer(Layer layer);
        void RemoveLayers(IEnumerable<Layer> layers);
        void MoveLayer(Layer layer, int index);
    }
    public interface IStandaloneTableContainer
    {
        IReadOnlyList<StandaloneTable> StandaloneTables { get; }
        IReadOnlyList<StandaloneTable> GetStandaloneTablesAsFlattenedList();
    }
    public interface IStandaloneTableContainerEdit : IStandaloneTableContainer
    {
        void RemoveStandaloneTable(StandaloneTable table);
    }

    /// <summary>The list of layers of a map or group layer, in drawing order (top first).</summary>
    internal sealed class LayerList
    {
        public readonly ObservableCollection<Layer> Items = new();
        public ReadOnlyObservableCollection<Layer> View { get; }
        public LayerList() => View = new ReadOnlyObservableCollection<Layer>(Items);
        public void Insert(Layer layer, int index) => Items.Insert(Math.Max(0, Math.Min(index, Items.Count)), layer);
        public IReadOnlyList<Layer> Flatten() => Items.SelectMany(layer => new[] { layer }.Concat(layer is GroupLayer group ? group.GetLayersAsFlattenedList() : Array.Empty<Layer>())).ToList();
    }

    public abstract class MapMember
    {
        internal MapMember(Map map, CIMDefinition definition)
        {
            Map = map;
            Definition = definition;
            Definition.URI ??= "CIMPATH=" + Guid.NewGuid().ToString("N") + ".xml";
        }
        internal CIMDefinition Definition;
        public Map Map { get; internal set; }
        public string Name => Definition.Name ?? "";
        public string URI => Definition.URI!;
        public virtual Uri? GetPath() => null;
        public void SetName(string name) { Definition.Name = name; Map.Changed(); }
        public virtual ConnectionStatus ConnectionStatus => ConnectionStatus.Connected;
        public override string ToString() => Name;
    }

    public class Layer : MapMember
    {
        internal Layer(Map map, CIMBaseLayer definition) : base(map, definition) { }
        internal CIMBaseLayer Base => (CIMBaseLayer)Definition;
        public ILayerContainer Parent { get; internal set; } = null!;
        public bool IsVisible => Base.Visibility;
        public double Transparency => Base.Transparency;
        public double MinScale => Base.MinScale;
        public double MaxScale => Base.MaxScale;
        public MapLayerType MapLayerType { get; internal set; } = MapLayerType.Operational;
        public bool IsExpanded => Base.Expanded;
        public void SetVisibility(bool visible) { Base.Visibility = visible; Map.Changed(); }
        public void SetTransparency(double percent) => Base.Transparency = percent is < 0 or > 100 ? throw new ArgumentOutOfRangeException(nameof(percent)) : percent;
        public void SetMinScale(double scale) => Base.MinScale = scale;
        public void SetMaxScale(double scale) => Base.MaxScale = scale;
        public void SetExpanded(bool expanded) => Base.Expanded = expanded;
        public CIMBaseLayer GetDefinition() => (CIMBaseLayer)CIMObject.Clone(Definition);
        public void SetDefinition(CIMBaseLayer definition)
        {
            if (definition.GetType() != Definition.GetType()) throw new ArgumentException("The definition is of another layer type.");
            var uri = URI; Definition = (CIMBaseLayer)CIMObject.Clone(definition); Definition.URI = uri; Map.Changed();
        }
        public virtual CIMDataConnection? GetDataConnection() => null;
        public virtual void SetDataConnection(CIMDataConnection connection, bool validate = false) => throw new NotSupportedException($"{GetType().Name} has no data connection.");
        internal virtual Envelope? Extent => null;
    }

    public sealed class GroupLayer : Layer, ILayerContainerEdit
    {
        internal readonly LayerList Children = new();
        internal GroupLayer(Map map, string name) : base(map, new CIMGroupLayer { Name = name }) { }
        public ReadOnlyObservableCollection<Layer> Layers => Children.View;
        public IReadOnlyList<Layer> GetLayersAsFlattenedList() => Children.Flatten();
        public IReadOnlyList<Layer> FindLayers(string name, bool recursive = true) => (recursive ? GetLayersAsFlattenedList() : Layers).Where(layer => layer.Name == name).ToList();
        public void RemoveLayer(Layer layer) => Map.RemoveLayer(layer);
        public void RemoveLayers(IEnumerable<Layer> layers) => Map.RemoveLayers(layers);
        public void MoveLayer(Layer layer, int index) => Map.MoveLayer(layer, this, index);
        internal override Envelope? Extent => Children.Items.Select(layer => layer.Extent).Where(extent => extent is { IsEmpty: false }).Aggregate((Envelope?)null, (a, b) => a is null ? b : a.Union(b!));
    }

    /// <summary>Data connection of a stand-in geodatabase table: "DATABASE=path" and the dataset name.</summary>
    internal static class LayerDataSource
    {
        public static CIMStandardDataConnection Connection(Dataset dataset) => new()
        {
            WorkspaceConnectionString = dataset.GetDatastore().GetConnectionString(),
            WorkspaceFactory = WorkspaceFactory.FileGDB,
            Dataset = dataset.GetName(),
            DatasetType = dataset is FeatureClass ? esriDatasetType.esriDTFeatureClass : esriDatasetType.esriDTTable
        };

        public static Table? Open(CIMDataConnection? connection)
        {
            if (connection is not CIMStandardDataConnection { WorkspaceConnectionString: { } text, Dataset: { } name }) return null;
            var path = text.StartsWith("DATABASE=", StringComparison.OrdinalIgnoreCase) ? text.Substring(9) : text;
            var store = path.StartsWith("memory://", StringComparison.Ordinal) ? path : System.IO.Path.GetFullPath(path).TrimEnd('/', '\\');
            if (!StoredGeodatabase.Exists(store, name)) return null;
            var geodatabase = store.StartsWith("memory://", StringComparison.Ordinal) ? new Geodatabase(new MemoryConnectionProperties(store.Substring(9))) : new Geodatabase(new Uri(System.IO.Path.IsPathRooted(path) ? path : store), StoredGeodatabase.Open(store, false, false));
            return geodatabase.OpenDataset<Table>(name);
        }

        /// <summary>
        /// Splits a path such as C:\data\water.gdb\Pipes, or C:\data\water.gdb\Network\Pipes for a
        /// class in a feature dataset, into the geodatabase and the dataset.
        /// </summary>
        public static Table? Open(Uri source)
        {
            if (source.IsAbsoluteUri && source.Scheme is "http" or "https")
                throw new NotSupportedException("Web layers need a GIS server, which is not available in this ArcGIS Pro stand-in.");
            var path = System.IO.Path.GetFullPath(source.IsAbsoluteUri ? source.LocalPath : source.OriginalString).TrimEnd('/', '\\');
            var name = System.IO.Path.GetFileName(path);
            var parent = System.IO.Path.GetDirectoryName(path);
            if (parent is not null && !StoredGeodatabase.Exists(parent, name) && System.IO.Path.GetDirectoryName(parent) is { } geodatabase
                && StoredGeodatabase.Exists(geodatabase, name) && string.Equals(StoredGeodatabase.Open(geodatabase, false, false).Datasets[name].FeatureDataset, System.IO.Path.GetFileName(parent), StringComparison.OrdinalIgnoreCase))
                parent = geodatabase;
            if (parent is null || !StoredGeodatabase.Exists(parent, name))
                throw new ArgumentException("The data source was not found: " + source.OriginalString);
            return Open(new CIMStandardDataConnection { WorkspaceConnectionString = "DATABASE=" + parent, Dataset = name });
        }
    }

    public abstract class BasicFeatureLayer : Layer
    {
        internal BasicFeatureLayer(Map map, CIMBasicFeatureLayer definition) : base(map, definition) { }
        internal CIMBasicFeatureLayer Feature => (CIMBasicFeatureLayer)Definition;
        internal List<long> Selected { get; } = new();
        public string DefinitionQuery => Feature.FeatureTable?.DefinitionExpression ?? "";
        public void SetDefinitionQuery(string query) { (Feature.FeatureTable ??= new CIMFeatureTable()).DefinitionExpression = query; Map.Changed(); }
        public bool IsSelectable => Feature.Selectable;
        public void SetSelectable(bool selectable) => Feature.Selectable = selectable;
        public bool IsEditable => ConnectionStatus == ConnectionStatus.Connected;
        public bool CanEditData() => IsEditable;
        public Table? GetTable() => LayerDataSource.Open(Feature.FeatureTable?.DataConnection);
        public override ConnectionStatus ConnectionStatus => GetTable() is null ? ConnectionStatus.Broken : ConnectionStatus.Connected;
        public override CIMDataConnection? GetDataConnection() => Feature.FeatureTable?.DataConnection is { } connection ? (CIMDataConnection)CIMObject.Clone(connection) : null;
        public override void SetDataConnection(CIMDataConnection connection, bool validate = false) { (Feature.FeatureTable ??= new CIMFeatureTable()).DataConnection = (CIMDataConnection)CIMObject.Clone(connection); Map.Changed(); }
        public override Uri? GetPath() => Feature.FeatureTable?.DataConnection is CIMStandardDataConnection { WorkspaceConnectionString: { } text, Dataset: { } name } ? new Uri(System.IO.Path.Combine(text.Substring(text.IndexOf('=') + 1), name)) : null;

        /// <summary>The filter with the layer's definition query joined to its where-clause.</summary>
        internal QueryFilter Filtered(QueryFilter? filter)
        {
            var result = filter is SpatialQueryFilter spatial ? new SpatialQueryFilter { FilterGeometry = spatial.FilterGeometry, SpatialRelationship = spatial.SpatialRelationship } : new QueryFilter();
            result.ObjectIDs = filter?.ObjectIDs ?? Array.Empty<long>();
            result.PostfixClause = filter?.PostfixClause ?? "";
            var clauses = new[] { DefinitionQuery, filter?.WhereClause ?? "" }.Where(clause => !string.IsNullOrWhiteSpace(clause)).ToList();
            result.WhereClause = clauses.Count == 2 ? $"({clauses[0]}) AND ({clauses[1]})" : clauses.FirstOrDefault() ?? "";
            return result;
        }

        public RowCursor Search(QueryFilter? filter = null) => (GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken.")).Search(Filtered(filter));

        public Selection Select(QueryFilter? filter = null, SelectionCombinationMethod method = SelectionCombinationMethod.New)
        {
            var table = GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken.");
            var found = table.Select(Filtered(filter)).GetObjectIDs();
            var result = method switch
            {
                SelectionCombinationMethod.Add => Selected.Union(found).ToList(),
                SelectionCombinationMethod.Remove => Selected.Except(found).ToList(),
                SelectionCombinationMethod.XOR => Selected.Except(found).Concat(found.Except(Selected)).ToList(),
                SelectionCombinationMethod.And => Selected.Intersect(found).ToList(),
                _ => found.ToList()
            };
            Selected.Clear(); Selected.AddRange(result);
            MapSelectionChangedEvent.Publish(new MapSelectionChangedEventArgs(Map));
            return new Selection(table, Selected.ToList());
        }

        public Selection GetSelection()
        {
            var table = GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken.");
            var live = Selected.Where(id => table.GetCount(new QueryFilter { ObjectIDs = new[] { id } }) > 0).ToList();
            return new Selection(table, live);
        }

        public void ClearSelection() { Selected.Clear(); MapSelectionChangedEvent.Publish(new MapSelectionChangedEventArgs(Map)); }
        public long SelectionCount => Selected.Count;
        public esriGeometryType ShapeType => (GetTable() as FeatureClass)?.GetDefinition().GetShapeType() switch
        {
            GeometryType.Point => esriGeometryType.esriGeometryPoint,
            GeometryType.Multipoint => esriGeometryType.esriGeometryMultipoint,
            GeometryType.Polyline => esriGeometryType.esriGeometryPolyline,
            GeometryType.Polygon => esriGeometryType.esriGeometryPolygon,
            _ => esriGeometryType.esriGeometryNull
        };
    }

    /// <summary>A layer's definition query: the where clause that limits its rows.</summary>
    public class DefinitionQuery
    {
        public string WhereClause { get; set; } = "";
    }

    public class FeatureLayer : BasicFeatureLayer
    {
        internal FeatureLayer(Map map, CIMFeatureLayer definition) : base(map, definition) { }
        internal CIMFeatureLayer Cim => (CIMFeatureLayer)Definition;
        public FeatureClass? GetFeatureClass() => GetTable() as FeatureClass;
        public CIMRenderer GetRenderer() => (CIMRenderer)CIMObject.Clone(Cim.Renderer ??= new CIMSimpleRenderer { Symbol = SymbolFactory.Instance.DefaultSymbol(ShapeType).MakeSymbolReference() });
        public void SetRenderer(CIMRenderer renderer) { Cim.Renderer = (CIMRenderer)CIMObject.Clone(renderer); Map.Changed(); }
        /// <summary>
        /// Always true in this stub; ArcGIS Pro answers false when the renderer does not suit the
        /// layer, so a caller that checks first never sees a refusal here.
        /// </summary>
        public bool CanSetRenderer(CIMRenderer renderer) => true;
        public SpatialReference? GetSpatialReference() => GetFeatureClass()?.GetDefinition().GetSpatialReference();
        public DefinitionQuery? ActiveDefinitionQuery => string.IsNullOrEmpty(DefinitionQuery) ? null : new DefinitionQuery { WhereClause = DefinitionQuery };

        /// <summary>Builds the CIM renderer a renderer definition describes, from the layer's rows where the definition classifies them.</summary>
        public CIMRenderer CreateRenderer(RendererDefinition definition) => definition.Create(this);
        public bool IsLabelVisible => Cim.LabelVisibility;
        public bool UsesRealWorldSymbolSizes { get; private set; }
        public void SetUsesRealWorldSymbolSizes(bool uses) => UsesRealWorldSymbolSizes = uses;
        private List<FieldDescription>? _fields;
        /// <summary>The layer's fields with their display settings (alias, visibility), from its table.</summary>
        public List<FieldDescription> GetFieldDescriptions() => (_fields ??= GetTable()?.GetDefinition().GetFields().Select(field => new FieldDescription(field)).ToList() ?? new List<FieldDescription>()).ToList();
        public void SetFieldDescriptions(List<FieldDescription> fields) => _fields = fields.ToList();
        public void SetLabelVisibility(bool visible) => Cim.LabelVisibility = visible;
        internal override Envelope? Extent => GetFeatureClass()?.GetExtent();
    }

    public class StandaloneTable : MapMember
    {
        internal StandaloneTable(Map map, CIMStandaloneTable definition) : base(map, definition) { }
        internal CIMStandaloneTable Cim => (CIMStandaloneTable)Definition;
        public IStandaloneTableContainer Parent { get; internal set; } = null!;
        public string DefinitionQuery => Cim.DefinitionExpression ?? "";
        public void SetDefinitionQuery(string query) => Cim.DefinitionExpression = query;
        public Table? GetTable() => LayerDataSource.Open(Cim.DataConnection);
        public override ConnectionStatus ConnectionStatus => GetTable() is null ? ConnectionStatus.Broken : ConnectionStatus.Connected;
        public override Uri? GetPath() => Cim.DataConnection is CIMStandardDataConnection { WorkspaceConnectionString: { } text, Dataset: { } name } ? new Uri(System.IO.Path.Combine(text.Substring(text.IndexOf('=') + 1), name)) : null;
        public CIMStandaloneTable GetDefinition() => (CIMStandaloneTable)CIMObject.Clone(Cim);
        public void SetDefinition(CIMStandaloneTable definition) { var uri = URI; Definition = (CIMStandaloneTable)CIMObject.Clone(definition); Definition.URI = uri; }
        public CIMDataConnection? GetDataConnection() => Cim.DataConnection;
        public void SetDataConnection(CIMDataConnection connection, bool validate = false) => Cim.DataConnection = (CIMDataConnection)CIMObject.Clone(connection);
        /// <summary>
        /// The filter goes to the table as given: the table's definition query is not joined to it,
        /// as it is for feature layers through Filtered, whereas ArcGIS Pro limits the search by
        /// the definition query.
        /// </summary>
        public RowCursor Search(QueryFilter? filter = null) => (GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken.")).Search(filter);
        private readonly List<long> _selected = new();
        public Selection Select(QueryFilter? filter = null, SelectionCombinationMethod method = SelectionCombinationMethod.New)
        {
            var table = GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken.");
            // Only New clears the list; Remove, XOR and And fall through to the AddRange below and
            // act as Add in this stub, unlike ArcGIS Pro and unlike BasicFeatureLayer.Select.
            if (method == SelectionCombinationMethod.New) _selected.Clear();
            _selected.AddRange(table.Select(filter).GetObjectIDs().Except(_selected));
            return new Selection(table, _selected.ToList());
        }
        public Selection GetSelection() => new(GetTable() ?? throw new InvalidOperationException($"The data source of {Name} is broken."), _selected.ToList());
        public void ClearSelection() => _selected.Clear();
    }

    public sealed class GraphicsLayer : Layer, ArcGIS.Desktop.Layouts.IElementContainer
    {
        internal GraphicsLayer(Map map, string name) : base(map, new CIMGraphicsLayer { Name = name }) { }
        internal CIMGraphicsLayer Cim => (CIMGraphicsLayer)Definition;
        public IReadOnlyList<CIMGraphic> GetGraphics() => Cim.Graphics.ToList();
        internal void Add(CIMGraphic graphic) => Cim.Graphics = Cim.Graphics.Concat(new[] { graphic }).ToArray();
        public void RemoveElements() => Cim.Graphics = Array.Empty<CIMGraphic>();
    }

    public abstract class BasicRasterLayer : Layer
    {
        internal BasicRasterLayer(Map map, CIMRasterLayer definition) : base(map, definition) { }
        public CIMRasterColorizer? GetColorizer() => ((CIMRasterLayer)Definition).Colorizer;
        public void SetColorizer(CIMRasterColorizer colorizer) => ((CIMRasterLayer)Definition).Colorizer = colorizer;
    }

    public sealed class RasterLayer : BasicRasterLayer
    {
        public ArcGIS.Core.Data.Raster.Raster GetRaster() => new(Source);
        /// <summary>
        /// A fixed list whatever the raster holds, while ArcGIS Pro answers from the raster's band
        /// count and data type.
        /// </summary>
        public IEnumerable<RasterColorizerType> GetApplicableColorizers() => new[] { RasterColorizerType.StretchColorizer, RasterColorizerType.ClassifyColorizer };
        /// <summary>
        /// The definition's Band is ignored and only the stretch type and ramp are copied, where
        /// ArcGIS Pro builds the colorizer for the asked band and computes its statistics.
        /// </summary>
        public Task<CIMRasterColorizer> CreateColorizerAsync(StretchColorizerDefinition definition) => Task.FromResult<CIMRasterColorizer>(new CIMRasterStretchColorizer { ColorRamp = definition.ColorRamp, StretchType = definition.StretchType });
        public SpatialReference? GetSpatialReference() => GetRaster().GetSpatialReference();
        internal RasterLayer(Map map, string name, Uri source) : base(map, new CIMRasterLayer { Name = name, DataConnection = new CIMStandardDataConnection { WorkspaceConnectionString = "DATABASE=" + System.IO.Path.GetDirectoryName(source.LocalPath), Dataset = System.IO.Path.GetFileName(source.LocalPath), DatasetType = esriDatasetType.esriDTRasterDataset } }) => Source = source;
        internal Uri Source { get; }
        public override Uri GetPath() => Source;
        public override CIMDataConnection? GetDataConnection() => ((CIMRasterLayer)Definition).DataConnection;
        public override ConnectionStatus ConnectionStatus => File.Exists(Source.LocalPath) ? ConnectionStatus.Connected : ConnectionStatus.Broken;
    }

    /// <summary>A network analysis barrier layer; such layers come from the host's network analyst, so none is made here.</summary>
    public sealed class BarrierLayer : Layer
    {
        private BarrierLayer(Map map) : base(map, new CIMBaseLayer()) { }
    }

    /// <summary>A basemap: the host draws it from a web service, so here it is a named layer only.</summary>
    public sealed class BasemapLayer : Layer
    {
        internal BasemapLayer(Map map, string name) : base(map, new CIMBaseLayer { Name = name }) => MapLayerType = MapLayerType.BasemapBackground;
    }

    public sealed class Map : ILayerContainerEdit, IStandaloneTableContainerEdit
    {
        private readonly LayerList _layers = new();
        private readonly List<StandaloneTable> _tables = new();

        internal Map(string name, MapType type)
        {
            Name = name; MapType = type;
            URI = "CIMPATH=map/" + Guid.NewGuid().ToString("N") + ".xml";
        }

        public string Name { get; private set; }
        public string URI { get; }
        public MapType MapType { get; }
        public SpatialReference SpatialReference { get; private set; } = SpatialReferences.WebMercator;
        public ReadOnlyObservableCollection<Layer> Layers => _layers.View;
        public IReadOnlyList<StandaloneTable> StandaloneTables => _tables.ToList();
        public bool IsEditable => true;
        public void SetName(string name) { Name = name; Changed(); }
        public void SetSpatialReference(SpatialReference reference) => SpatialReference = reference;
        public IReadOnlyList<Layer> GetLayersAsFlattenedList() => _layers.Flatten();
        public IReadOnlyList<StandaloneTable> GetStandaloneTablesAsFlattenedList() => _tables.ToList();
        public IReadOnlyList<Layer> FindLayers(string name, bool recursive = true) => (recursive ? GetLayersAsFlattenedList() : Layers).Where(layer => layer.Name == name).ToList();
        /// <summary>
        /// The recursive argument is ignored: nested group layers are always searched, while ArcGIS
        /// Pro looks only at the top level when it is false.
        /// </summary>
        public Layer? FindLayer(string uri, bool recursive = true) => GetLayersAsFlattenedList().FirstOrDefault(layer => layer.URI == uri);
        public IReadOnlyList<StandaloneTable> FindStandaloneTables(string name) => _tables.Where(table => table.Name == name).ToList();
        public StandaloneTable? FindStandaloneTable(string uri) => _tables.FirstOrDefault(table => table.URI == uri);
        public IEnumerable<Layer> GetLayersAsFlattenedList<T>() => GetLayersAsFlattenedList().OfType<T>().Cast<Layer>();

        /// <summary>Points every layer and table whose data connection names the old workspace path at the new one.</summary>
        public bool FindAndReplaceWorkspacePath(string findPath, string replacePath, bool validate = true)
        {
            var changed = false;
            void Replace(CIMDataConnection? connection)
            {
                if (connection is CIMStandardDataConnection { WorkspaceConnectionString: { } text } standard && text.IndexOf(findPath, StringComparison.OrdinalIgnoreCase) >= 0)
                { standard.WorkspaceConnectionString = System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(findPath), replacePath.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase); changed = true; }
            }
            foreach (var layer in GetLayersAsFlattenedList().OfType<BasicFeatureLayer>()) Replace(layer.Feature.FeatureTable?.DataConnection);
            foreach (var table in _tables) Replace(table.Cim.DataConnection);
            if (changed) Changed();
            return changed;
        }

        internal LayerList ListOf(object container) => container is GroupLayer group ? group.Children : _layers;

        internal void Add(Layer layer, object container, int index)
        {
            layer.Map = this;
            layer.Parent = (ILayerContainer)container;
            ListOf(container).Insert(layer, index);
            LayersAddedEvent.Publish(new LayerEventsArgs(new[] { layer }));
            Changed();
        }

        internal void Add(StandaloneTable table, int index)
        {
            table.Map = this; table.Parent = this;
            _tables.Insert(Math.Max(0, Math.Min(index, _tables.Count)), table);
            Changed();
        }

        public void MoveLayer(Layer layer, int index) => MoveLayer(layer, layer.Parent as GroupLayer, index);

        /// <summary>Moves a layer of this map into this map or one of its group layers.</summary>
        public void MoveLayer(Layer layer, GroupLayer? group, int index)
        {
            if (layer.Map != this || (group is not null && group.Map != this)) throw new ArgumentException("The layer and the group must belong to this map.");
            if (layer == group || (layer is GroupLayer moving && moving.GetLayersAsFlattenedList().Contains(group))) throw new ArgumentException("A group layer cannot move into itself.");
            ListOf(layer.Parent).Items.Remove(layer);
            layer.Parent = (ILayerContainer?)group ?? this;
            ListOf(layer.Parent).Insert(layer, index);
            Changed();
        }

        public void RemoveLayer(Layer layer)
        {
            if (layer.Map != this || !ListOf(layer.Parent).Items.Remove(layer)) throw new ArgumentException("The layer is not in this map.");
            LayersRemovedEvent.Publish(new LayerEventsArgs(new[] { layer }));
            Changed();
        }
        public void RemoveLayers(IEnumerable<Layer> layers) { foreach (var layer in layers.ToList()) RemoveLayer(layer); }
        public void RemoveStandaloneTable(StandaloneTable table) { if (!_tables.Remove(table)) throw new ArgumentException("The table is not in this map."); Changed(); }
        public void RemoveStandaloneTables(IEnumerable<StandaloneTable> tables) { foreach (var table in tables.ToList()) RemoveStandaloneTable(table); }

        /// <summary>Replaces the basemap layer at the bottom of the map.</summary>
        public void SetBasemapLayers(Basemap basemap) => SetBasemap(basemap == Basemap.None ? null : basemap.ToString());
        public void SetBasemapLayers(MapProjectItem item) => SetBasemap(item.Name);
        private void SetBasemap(string? name)
        {
            foreach (var old in _layers.Items.OfType<BasemapLayer>().ToList()) _layers.Items.Remove(old);
            if (name is not null) Add(new BasemapLayer(this, name), this, _layers.Items.Count);
            Changed();
        }

        public SelectionSet GetSelection() => new(GetLayersAsFlattenedList().OfType<BasicFeatureLayer>().Where(layer => layer.Selected.Count > 0).ToDictionary(layer => (MapMember)layer, layer => (IReadOnlyList<long>)layer.Selected.ToList()));
        public void SetSelection(SelectionSet? selection, SelectionCombinationMethod method = SelectionCombinationMethod.New)
        {
            foreach (var layer in GetLayersAsFlattenedList().OfType<BasicFeatureLayer>())
            {
                var ids = selection?.Entries.TryGetValue(layer, out var found) == true ? found : Array.Empty<long>();
                // Only New clears a layer's ids first; Remove, XOR and And just add the given ids
                // in this stub, where ArcGIS Pro combines them by the asked method.
                if (method == SelectionCombinationMethod.New) layer.Selected.Clear();
                layer.Selected.AddRange(ids.Except(layer.Selected));
            }
            MapSelectionChangedEvent.Publish(new MapSelectionChangedEventArgs(this));
        }
        public void ClearSelection() => SetSelection(null);

        internal void Changed() => MapPropertyChangedEvent.Publish(new MapPropertyChangedEventArgs(this));
        public override string ToString() => Name;
    }

    /// <summary>The selected object ids of each map member.</summary>
    public sealed class SelectionSet
    {
        internal SelectionSet(Dictionary<MapMember, IReadOnlyList<long>> entries) => Entries = entries;
        internal Dictionary<MapMember, IReadOnlyList<long>> Entries { get; }
        public int Count => Entries.Count;
        public IReadOnlyList<long> this[MapMember member] => Entries.TryGetValue(member, out var ids) ? ids : Array.Empty<long>();
        public bool Contains(MapMember member) => Entries.ContainsKey(member);
        public IReadOnlyList<MapMember> ToList() => Entries.Keys.ToList();
        public Dictionary<MapMember, List<long>> ToDictionary() => Entries.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
        public Dictionary<T, List<long>> ToDictionary<T>() where T : MapMember => Entries.Where(pair => pair.Key is T).ToDictionary(pair => (T)pair.Key, pair => pair.Value.ToList());
        public static SelectionSet FromDictionary(Dictionary<MapMember, List<long>> entries) => new(entries.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<long>)pair.Value));
    }

    public sealed class MapProjectItem : Item
    {
        internal MapProjectItem(Map map) : base(map.Name, map.URI, "Map") => Map = map;
        private Map Map { get; }
        public Map GetMap() => Map;
    }

    public sealed class MapFactory
    {
        public static MapFactory Instance { get; } = new();
        /// <summary>Scenes need the host's 3D renderer: no map converts here.</summary>
        public bool CanConvertMap(Map map, MapConversionType type) => false;
        public Map ConvertMap(Map map, MapConversionType type, bool copyLayers = false) => throw new NotSupportedException("Converting a map to a scene needs the ArcGIS Pro 3D renderer, which is not available in this stand-in.");
        /// <summary>Creates a map and adds it to the open project.</summary>
        public Map CreateMap(string name, MapType type = MapType.Map, MapViewingMode mode = MapViewingMode.Map, Basemap basemap = Basemap.None)
        {
            var map = new Map(name, type);
            if (basemap != Basemap.None) map.SetBasemapLayers(basemap);
            Project.Current.AddItem(new MapProjectItem(map));
            return map;
        }
    }

    public abstract class LayerCreationParams
    {
        public string? Name { get; set; }
        public bool IsVisible { get; set; } = true;
        public int MapMemberIndex { get; set; }
        public LayerPosition MapMemberPosition { get; set; }
    }
    public sealed class GraphicsLayerCreationParams : LayerCreationParams { }
    public sealed class GroupLayerCreationParams : LayerCreationParams { }
    public sealed class FeatureLayerCreationParams : LayerCreationParams
    {
        public FeatureLayerCreationParams(FeatureClass featureClass) => FeatureClass = featureClass;
        public FeatureLayerCreationParams(Uri uri) => Uri = uri;
        internal FeatureClass? FeatureClass { get; }
        internal Uri? Uri { get; }
        public string? DefinitionQuery { get; set; }
        public CIMRenderer? Renderer { get; set; }
    }
    public sealed class LayerCreationParamsUri : LayerCreationParams { }
    public sealed class StandaloneTableCreationParams
    {
        public StandaloneTableCreationParams(Table table) => Table = table;
        public StandaloneTableCreationParams(Uri uri) => Uri = uri;
        internal Table? Table { get; }
        internal Uri? Uri { get; }
        public string? Name { get; set; }
        public string? DefinitionQuery { get; set; }
    }

    public sealed class LayerFactory
    {
        public static LayerFactory Instance { get; } = new();

        private static Map MapOf(ILayerContainerEdit container) => container as Map ?? ((GroupLayer)container).Map;

        /// <summary>A feature layer over a geodatabase feature class given by its path, such as C:\data\water.gdb\Pipes.</summary>
        public Layer CreateLayer(Uri source, ILayerContainerEdit container, int index = 0, string? layerName = null)
        {
            var ext = System.IO.Path.GetExtension(source.IsAbsoluteUri ? source.LocalPath : source.OriginalString).ToLowerInvariant();
            // A raster written without an extension (the geoprocessing stand-in writes it as a TIFF) is a file, unlike a feature class.
            // A raster layer is named after its file, extension and all, as the host names it (the program looks for "Contour.tif").
            if (ext is ".tif" or ".tiff" or ".png" or ".jpg" or ".img" or ".asc" || ext.Length == 0 && source.IsFile && File.Exists(source.LocalPath))
            {
                var raster = new RasterLayer(MapOf(container), string.IsNullOrEmpty(layerName) ? System.IO.Path.GetFileName(source.LocalPath) : layerName, source);
                MapOf(container).Add(raster, container, index);
                return raster;
            }
            var table = LayerDataSource.Open(source) as FeatureClass ?? throw new ArgumentException("The data source is not a feature class: " + source.OriginalString);
            return CreateFeatureLayer(table, container, index, layerName);
        }

        public FeatureLayer CreateFeatureLayer(FeatureClass featureClass, ILayerContainerEdit container, int index = 0, string? layerName = null)
        {
            var map = MapOf(container);
            // An empty name, like none, gives the layer the feature class's name.
            var layer = new FeatureLayer(map, new CIMFeatureLayer { Name = string.IsNullOrEmpty(layerName) ? featureClass.GetName() : layerName, FeatureTable = new CIMFeatureTable { DataConnection = LayerDataSource.Connection(featureClass) }});
            map.Add(layer, container, index);
            return layer;
        }

        public T CreateLayer<T>(LayerCreationParams parameters, ILayerContainerEdit container) where T : Layer
        {
            var map = MapOf(container);
            Layer layer = parameters switch
            {
                GraphicsLayerCreationParams => new GraphicsLayer(map, parameters.Name ?? "Graphics Layer"),
                GroupLayerCreationParams => new GroupLayer(map, parameters.Name ?? "New Group Layer"),
                FeatureLayerCreationParams { FeatureClass: { } featureClass } => new FeatureLayer(map, new CIMFeatureLayer { Name = parameters.Name ?? featureClass.GetName(), FeatureTable = new CIMFeatureTable { DataConnection = LayerDataSource.Connection(featureClass) }}),
                FeatureLayerCreationParams { Uri: { } uri } => LayerDataSource.Open(uri) is FeatureClass featureClass ? new FeatureLayer(map, new CIMFeatureLayer { Name = parameters.Name ?? featureClass.GetName(), FeatureTable = new CIMFeatureTable { DataConnection = LayerDataSource.Connection(featureClass) }}) : throw new ArgumentException("The data source is not a feature class: " + uri),
                _ => throw new NotSupportedException(parameters.GetType().Name)
            };
            if (!parameters.IsVisible) layer.Base.Visibility = false;
            if (parameters is FeatureLayerCreationParams { DefinitionQuery: { } query } && layer is FeatureLayer feature) feature.SetDefinitionQuery(query);
            if (parameters is FeatureLayerCreationParams { Renderer: { } renderer } && layer is FeatureLayer rendered) rendered.SetRenderer(renderer);
            map.Add(layer, container, parameters.MapMemberPosition == LayerPosition.AddToBottom ? int.MaxValue : parameters.MapMemberIndex);
            return layer as T ?? throw new InvalidOperationException($"The parameters make a {layer.GetType().Name}, not a {typeof(T).Name}.");
        }

        public GroupLayer CreateGroupLayer(ILayerContainerEdit container, int index, string name)
        {
            var map = MapOf(container);
            var group = new GroupLayer(map, name);
            map.Add(group, container, index);
            return group;
        }

        /// <summary>A copy with its own definition (and, for a group, copies of its layers).</summary>
        public Layer CopyLayer(Layer layer, ILayerContainerEdit container, int index = 0)
        {
            var map = MapOf(container);
            Layer copy = layer switch
            {
                GroupLayer group => new GroupLayer(map, group.Name),
                FeatureLayer feature => new FeatureLayer(map, (CIMFeatureLayer)feature.GetDefinition()),
                GraphicsLayer graphics => new GraphicsLayer(map, graphics.Name),
                RasterLayer raster => new RasterLayer(map, raster.Name, raster.Source),
                _ => new Layer(map, layer.GetDefinition())
            };
            copy.Definition.URI = "CIMPATH=" + Guid.NewGuid().ToString("N") + ".xml";
            if (copy is GraphicsLayer copied) copied.Cim.Graphics = ((CIMGraphicsLayer)layer.GetDefinition()).Graphics;
            map.Add(copy, container, index);
            if (layer is GroupLayer source) foreach (var child in source.Layers.Reverse()) CopyLayer(child, (GroupLayer)copy, 0);
            return copy;
        }
    }

    public sealed class StandaloneTableFactory
    {
        public static StandaloneTableFactory Instance { get; } = new();
        public StandaloneTable CreateStandaloneTable(Uri source, IStandaloneTableContainerEdit container, int index = 0, string? name = null) =>
            CreateStandaloneTable(LayerDataSource.Open(source)!, container, index, name);
        public StandaloneTable CreateStandaloneTable(Table table, IStandaloneTableContainerEdit container, int index = 0, string? name = null)
        {
            var map = (Map)container;
            var standalone = new StandaloneTable(map, new CIMStandaloneTable { Name = name ?? table.GetName(), DataConnection = LayerDataSource.Connection(table) });
            map.Add(standalone, index);
            return standalone;
        }
        public StandaloneTable CreateStandaloneTable(StandaloneTableCreationParams parameters, IStandaloneTableContainerEdit container)
        {
            var table = CreateStandaloneTable(parameters.Table ?? LayerDataSource.Open(parameters.Uri!)!, container, 0, parameters.Name);
            if (parameters.DefinitionQuery is { } query) table.SetDefinitionQuery(query);
            return table;
        }
    }

    // Styles
    public abstract class StyleItem
    {
        protected StyleItem(string name) => Name = name;
        public string Name { get; set; }
        public string Key { get; set; } = "";
        public string Category { get; set; } = "";
        public string Tags { get; set; } = "";
    }
    public sealed class ColorRampStyleItem : StyleItem
    {
        public ColorRampStyleItem(string name, CIMColorRamp ramp) : base(name) => ColorRamp = ramp;
        public CIMColorRamp ColorRamp { get; set; }
    }
    public sealed class SymbolStyleItem : StyleItem
    {
        public SymbolStyleItem(string name, CIMSymbol symbol) : base(name) => Symbol = symbol;
        public CIMSymbol Symbol { get; set; }
    }
    public sealed class LegendStyleItem : StyleItem { public LegendStyleItem(string name) : base(name) { } }
    public sealed class ScaleBarStyleItem : StyleItem { public ScaleBarStyleItem(string name) : base(name) { } }
    public sealed class NorthArrowStyleItem : StyleItem { public NorthArrowStyleItem(string name) : base(name) { } }

    public sealed class StyleProjectItem : Item
    {
        internal StyleProjectItem(string name, string path) : base(name, path, "Style") { }
        internal List<StyleItem> Items { get; } = new();
    }

    /// <summary>Styles of the project and their items; a project opens with the host's "ArcGIS Colors"
    /// system style, holding here only the color ramps the program names, each a plain two-color ramp.</summary>
    public static class StyleHelper
    {
        internal static StyleProjectItem SystemColors()
        {
            var style = new StyleProjectItem("ArcGIS Colors", "ArcGIS Colors");
            void Ramp(string name, double r1, double g1, double b1, double r2, double g2, double b2, double alpha = 100) =>
                style.Items.Add(new ColorRampStyleItem(name, new CIMLinearContinuousColorRamp { FromColor = CIMColor.CreateRGBColor(r1, g1, b1, alpha), ToColor = CIMColor.CreateRGBColor(r2, g2, b2, alpha) }));
            Ramp("Cyan to Purple", 0, 255, 255, 128, 0, 128);
            Ramp("Bathymetry #5", 190, 230, 255, 0, 40, 120);
            Ramp("Blues (Continuous)", 240, 245, 255, 10, 80, 160);
            Ramp("Heat Map 4 - Semitransparent", 0, 0, 255, 255, 0, 0, 60);
            return style;
        }
        public static StyleProjectItem AddStyle(this Project project, string nameOrPath)
        {
            var style = new StyleProjectItem(System.IO.Path.GetFileNameWithoutExtension(nameOrPath), nameOrPath);
            project.AddItem(style);
            return style;
        }
        public static void AddItem(this StyleProjectItem style, StyleItem item) => style.Items.Add(item);
        public static void RemoveItem(this StyleProjectItem style, StyleItem item) => style.Items.Remove(item);
        private static IList<T> Search<T>(StyleProjectItem style, string query) where T : StyleItem =>
            style.Items.OfType<T>().Where(item => string.IsNullOrEmpty(query) || item.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 || item.Tags.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        public static IList<ColorRampStyleItem> SearchColorRamps(this StyleProjectItem style, string query) => Search<ColorRampStyleItem>(style, query);
        public static IList<LegendStyleItem> SearchLegends(this StyleProjectItem style, string query) => Search<LegendStyleItem>(style, query);
        public static IList<ScaleBarStyleItem> SearchScaleBars(this StyleProjectItem style, string query) => Search<ScaleBarStyleItem>(style, query);
        public static IList<NorthArrowStyleItem> SearchNorthArrows(this StyleProjectItem style, string query) => Search<NorthArrowStyleItem>(style, query);
        /// <summary>
        /// The type argument is ignored, so symbols of every kind that match the query come back;
        /// ArcGIS Pro returns only items of the asked type.
        /// </summary>
        public static IList<SymbolStyleItem> SearchSymbols(this StyleProjectItem style, StyleItemType type, string query) => Search<SymbolStyleItem>(style, query);
    }
    public enum StyleItemType { PointSymbol, LineSymbol, PolygonSymbol, TextSymbol, Color, ColorRamp, Legend, ScaleBar, NorthArrow }

    // Symbols and colors
    public sealed class ColorFactory
    {
        public static ColorFactory Instance { get; } = new();
        public CIMColor CreateRGBColor(double red, double green, double blue, double alpha = 100) => new CIMRGBColor { R = red, G = green, B = blue, Alpha = alpha, Values = new[] { red, green, blue, alpha } };
        public CIMColor BlackRGB => CreateRGBColor(0, 0, 0);
        public CIMColor WhiteRGB => CreateRGBColor(255, 255, 255);
        public CIMColor RedRGB => CreateRGBColor(255, 0, 0);
        public CIMColor GreenRGB => CreateRGBColor(0, 255, 0);
        public CIMColor BlueRGB => CreateRGBColor(0, 0, 255);
        public CIMColor GreyRGB => CreateRGBColor(130, 130, 130);
        public CIMColor YellowRGB => CreateRGBColor(255, 255, 0);
        public CIMColor CreateColor(System.Windows.Media.Color color) => CreateRGBColor(color.R, color.G, color.B, color.A * 100.0 / 255);
        public CIMColor CreateColor(System.Drawing.Color color) => CreateRGBColor(color.R, color.G, color.B, color.A * 100.0 / 255);
    }

    public sealed class SymbolFactory
    {
        public static SymbolFactory Instance { get; } = new();
        public CIMPointSymbol ConstructPointSymbol(CIMColor color, double size = 6, SimpleMarkerStyle style = SimpleMarkerStyle.Circle) =>
            new() { SymbolLayers = new CIMSymbolLayer[] { new CIMVectorMarker { Color = color, Size = size, Style = style.ToString() } } };
        public CIMPointSymbol ConstructPointSymbol(CIMColor color) => ConstructPointSymbol(color, 6);
        public CIMPointSymbol ConstructPointSymbol(CIMMarker marker) => new() { SymbolLayers = new CIMSymbolLayer[] { marker } };
        public CIMMarker ConstructMarker(int characterIndex, string fontFamilyName, string fontStyleName, double size, CIMColor? color = null) =>
            new CIMCharacterMarker { CharacterIndex = characterIndex, FontFamilyName = fontFamilyName, FontStyleName = fontStyleName, Size = size, Symbol = new CIMPolygonSymbol { SymbolLayers = new CIMSymbolLayer[] { new CIMSolidFill { Color = color ?? ColorFactory.Instance.BlackRGB } } } };
        public CIMMarker ConstructMarker(CIMColor color, double size, SimpleMarkerStyle style) => new CIMVectorMarker { Color = color, Size = size, Style = style.ToString() };
        public CIMLineSymbol DefaultLineSymbolNoColor => new() { SymbolLayers = new CIMSymbolLayer[] { new CIMSolidStroke { Width = 1 } } };
        /// <summary>
        /// The style argument is ignored and the stroke is always solid, while ArcGIS Pro draws
        /// dashes or dots for the other styles.
        /// </summary>
        public CIMLineSymbol ConstructLineSymbol(CIMColor color, double width = 1, SimpleLineStyle style = SimpleLineStyle.Solid) =>
            new() { SymbolLayers = new CIMSymbolLayer[] { new CIMSolidStroke { Color = color, Width = width } } };
        /// <summary>
        /// The fill style is ignored and the fill is always solid, where ArcGIS Pro gives a hatch
        /// fill for the line patterns and no fill for Null.
        /// </summary>
        public CIMPolygonSymbol ConstructPolygonSymbol(CIMColor color, SimpleFillStyle style = SimpleFillStyle.Solid, CIMStroke? outline = null) =>
            new() { SymbolLayers = new CIMSymbolLayer[] { outline ?? new CIMSolidStroke { Color = BlackRGB(), Width = 0.7 }, new CIMSolidFill { Color = color } } };
        /// <summary>
        /// The style argument is ignored here as well, so every stroke is solid.
        /// </summary>
        public CIMStroke ConstructStroke(CIMColor color, double width = 1, SimpleLineStyle style = SimpleLineStyle.Solid) => new CIMSolidStroke { Color = color, Width = width };
        public CIMTextSymbol ConstructTextSymbol(CIMColor color, double size, string fontFamily, string fontStyle) =>
            new() { FontFamilyName = fontFamily, FontStyleName = fontStyle, Height = size, Symbol = new CIMPolygonSymbol { SymbolLayers = new CIMSymbolLayer[] { new CIMSolidFill { Color = color } } } };
        public CIMTextSymbol ConstructTextSymbol(CIMColor color, double size) => ConstructTextSymbol(color, size, "Tahoma", "Regular");
        public CIMLineSymbol DefaultLineSymbol => ConstructLineSymbol(BlackRGB());
        public CIMPolygonSymbol DefaultPolygonSymbol => ConstructPolygonSymbol(CreateGrey());
        public CIMPointSymbol DefaultPointSymbol => ConstructPointSymbol(BlackRGB());
        internal CIMSymbol DefaultSymbol(esriGeometryType type) => type switch
        {
            esriGeometryType.esriGeometryPolyline => DefaultLineSymbol,
            esriGeometryType.esriGeometryPolygon => DefaultPolygonSymbol,
            _ => DefaultPointSymbol
        };
        private static CIMColor BlackRGB() => ColorFactory.Instance.BlackRGB;
        private static CIMColor CreateGrey() => ColorFactory.Instance.GreyRGB;
    }

    /// <summary>Color helpers on symbols: the fill (or marker or stroke) color and the outline color.</summary>
    public static class SymbolExtensionMethods
    {
        public static CIMSymbolReference MakeSymbolReference(this CIMSymbol symbol) => new() { Symbol = symbol };
        public static void SetColor(this CIMSymbol symbol, CIMColor? color)
        {
            if (symbol is CIMTextSymbol text) { text.Symbol?.SetColor(color); return; }
            if (symbol is not CIMMultiLayerSymbol layered) return;
            foreach (var layer in layered.SymbolLayers)
                switch (layer)
                {
                    case CIMSolidFill fill: fill.Color = color; break;
                    case CIMVectorMarker marker: marker.Color = color; break;
                    case CIMSolidStroke stroke when symbol is not CIMPolygonSymbol: stroke.Color = color; break;
                }
        }
        public static void SetOutlineColor(this CIMSymbol symbol, CIMColor? color)
        {
            if (symbol is CIMMultiLayerSymbol layered) foreach (var stroke in layered.SymbolLayers.OfType<CIMSolidStroke>()) stroke.Color = color;
        }
        public static void SetSize(this CIMSymbol symbol, double size)
        {
            if (symbol is CIMMultiLayerSymbol layered) foreach (var layer in layered.SymbolLayers) { if (layer is CIMMarker marker) marker.Size = size; if (layer is CIMStroke stroke) stroke.Width = size; }
            if (symbol is CIMTextSymbol text) text.Height = size;
        }
        /// <summary>
        /// An empty body in this stub; ArcGIS Pro switches the symbol to real-world units, so sizes
        /// set after this stay in points here.
        /// </summary>
        public static void SetRealWorldUnits(this CIMSymbol symbol, bool useRealWorldUnits) { }
        public static void SetAngle(this CIMPointSymbol symbol, double angle) { symbol.Angle = angle; foreach (var marker in symbol.SymbolLayers.OfType<CIMMarker>()) marker.Rotation = angle; }
        public static CIMColor? GetColor(this CIMSymbol symbol) => symbol is CIMMultiLayerSymbol layered ? layered.SymbolLayers.Select(layer => layer switch { CIMSolidFill fill => fill.Color, CIMVectorMarker marker => marker.Color, CIMSolidStroke stroke => stroke.Color, _ => null }).FirstOrDefault(color => color is not null) : null;
    }

    public sealed class GraphicFactory
    {
        public static GraphicFactory Instance { get; } = new();
        public CIMGraphic CreateSimpleGraphic(Geometry geometry, CIMSymbol? symbol = null)
        {
            var reference = symbol?.MakeSymbolReference();
            return geometry switch
            {
                MapPoint point => new CIMPointGraphic { Location = point, Symbol = reference ?? SymbolFactory.Instance.DefaultPointSymbol.MakeSymbolReference() },
                Polyline line => new CIMLineGraphic { Line = line, Symbol = reference ?? SymbolFactory.Instance.DefaultLineSymbol.MakeSymbolReference() },
                Polygon polygon => new CIMPolygonGraphic { Polygon = polygon, Symbol = reference ?? SymbolFactory.Instance.DefaultPolygonSymbol.MakeSymbolReference() },
                Envelope envelope => new CIMPolygonGraphic { Polygon = PolygonBuilderEx.CreatePolygon(envelope), Symbol = reference ?? SymbolFactory.Instance.DefaultPolygonSymbol.MakeSymbolReference() },
                Multipoint multi => new CIMPointGraphic { Location = multi.Points.FirstOrDefault(), Symbol = reference ?? SymbolFactory.Instance.DefaultPointSymbol.MakeSymbolReference() },
                _ => throw new ArgumentException("Unsupported geometry for a graphic: " + geometry.GeometryType)
            };
        }
        public Geometry? GetGeometry(CIMGraphic graphic) => graphic switch
        {
            CIMPointGraphic point => point.Location,
            CIMLineGraphic line => line.Line,
            CIMPolygonGraphic polygon => polygon.Polygon,
            CIMTextGraphic text => text.Shape,
            CIMPictureGraphic picture => picture.Box,
            _ => null
        };
    }

    /// <summary>A view of a map. The host's renderer is not here: the view keeps its extent and overlays but draws nothing.</summary>
    public sealed class MapView
    {
        internal MapView(Map map)
        {
            Map = map;
            Extent = EnvelopeBuilderEx.CreateEnvelope(-20037508, -20037508, 20037508, 20037508, map.SpatialReference);
        }
        public static MapView Active { get; internal set; } = null!;
        public Map Map { get; }
        public Envelope Extent { get; private set; }
        public Camera Camera => new() { X = Extent.Center.X, Y = Extent.Center.Y, Scale = Extent.Width / 0.25 * 96 / 96 };
        /// <summary>
        /// Always true in this stub; in ArcGIS Pro a view reports false until it has finished its
        /// first drawing.
        /// </summary>
        public bool IsReady => true;
        internal List<(Geometry Geometry, CIMSymbolReference? Symbol, bool Removed)> Overlays { get; } = new();
        private readonly List<Layer> _selectedLayers = new();

        public bool ZoomTo(Geometry geometry, TimeSpan? duration = null, bool maintainViewDirection = false)
        {
            var extent = (geometry.SpatialReference is not null && !geometry.SpatialReference.IsEqual(Map.SpatialReference) ? GeometryEngine.Instance.Project(geometry, Map.SpatialReference) : geometry).Extent;
            if (extent.IsEmpty) return false;
            Extent = extent.Width == 0 || extent.Height == 0 ? extent.Expand(50, 50, false) : extent;
            MapViewCameraChangedEvent.Publish(new MapViewCameraChangedEventArgs(this));
            return true;
        }
        public Task<bool> ZoomToAsync(Geometry geometry, TimeSpan? duration = null, bool maintainViewDirection = false) => Task.FromResult(ZoomTo(geometry, duration, maintainViewDirection));

        /// <summary>Zooms to the extent of the layer's rows (or of its selected rows).</summary>
        public bool ZoomTo(Layer layer, bool selectedOnly = false, TimeSpan? duration = null, bool maintainViewDirection = false)
        {
            var extent = selectedOnly && layer is FeatureLayer feature ? SelectedExtent(feature) : layer.Extent;
            return extent is { IsEmpty: false } && ZoomTo(extent, duration);
        }
        public Task<bool> ZoomToAsync(Layer layer, bool selectedOnly = false, TimeSpan? duration = null, bool maintainViewDirection = false) =>
            Task.FromResult(ZoomTo(layer, selectedOnly, duration, maintainViewDirection));
        public bool ZoomToSelected(TimeSpan? duration = null, bool maintainViewDirection = false) =>
            Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Select(SelectedExtent).Where(extent => extent is { IsEmpty: false }).Aggregate((Envelope?)null, (a, b) => a is null ? b : a.Union(b!)) is { } all && ZoomTo(all, duration);
        public Task<bool> ZoomToSelectedAsync(TimeSpan? duration = null, bool maintainViewDirection = false) => Task.FromResult(ZoomToSelected(duration, maintainViewDirection));
        private static Envelope? SelectedExtent(FeatureLayer layer)
        {
            if (layer.Selected.Count == 0) return null;
            using var cursor = layer.GetSelection().Search();
            Envelope? extent = null;
            while (cursor.MoveNext()) if (cursor.Current is Feature { } feature && feature.GetShape() is { IsEmpty: false } shape) extent = extent is null ? shape.Extent : extent.Union(shape.Extent);
            return extent;
        }
        public bool PanTo(Geometry geometry, TimeSpan? duration = null)
        {
            var center = geometry.Extent.Center;
            Extent = EnvelopeBuilderEx.CreateEnvelope(center.X - Extent.Width / 2, center.Y - Extent.Height / 2, center.X + Extent.Width / 2, center.Y + Extent.Height / 2, Extent.SpatialReference);
            return true;
        }
        public Task<bool> PanToAsync(Geometry geometry, TimeSpan? duration = null) => Task.FromResult(PanTo(geometry, duration));
        public void Redraw(bool clearCache) { }
        public void Export(ArcGIS.Desktop.Layouts.ExportFormat format)
        {
            if (format is not ArcGIS.Desktop.Layouts.PNGFormat) throw new NotSupportedException($"Exporting the view of {Map.Name} needs the ArcGIS Pro renderer, which is not available in this stand-in.");
            using var image = new System.Drawing.Bitmap((int)Math.Max(1, format.Width), (int)Math.Max(1, format.Height));
            image.Save(format.OutputFileName, System.Drawing.Imaging.ImageFormat.Png);
        }
        public Task RedrawAsync(bool clearCache) => Task.CompletedTask;

        public IReadOnlyList<Layer> GetSelectedLayers() => _selectedLayers.ToList();
        public void SelectLayers(IReadOnlyCollection<Layer> layers) { _selectedLayers.Clear(); _selectedLayers.AddRange(layers); }
        public void ClearSelectedLayers() => _selectedLayers.Clear();

        /// <summary>
        /// The referenceScale and visibility arguments are ignored in this stub; ArcGIS Pro draws
        /// the overlay at that scale and opacity.
        /// </summary>
        public IDisposable AddOverlay(Geometry geometry, CIMSymbolReference? symbol = null, double referenceScale = -1, double visibility = 1)
        {
            var index = Overlays.Count;
            Overlays.Add((geometry, symbol, false));
            return new Removal(() => Overlays[index] = (geometry, symbol, true));
        }
        public Task<IDisposable> AddOverlayAsync(Geometry geometry, CIMSymbolReference? symbol = null, double referenceScale = -1, double visibility = 1) => Task.FromResult(AddOverlay(geometry, symbol, referenceScale, visibility));
        public IDisposable AddOverlay(CIMGraphic graphic, double visibility = 1) => AddOverlay(GraphicFactory.Instance.GetGeometry(graphic)!, graphic.Symbol);
        public Task<IDisposable> AddOverlayAsync(CIMGraphic graphic, double visibility = 1) => Task.FromResult(AddOverlay(graphic, visibility));

        /// <summary>Flashing needs the renderer; the request is accepted and nothing is drawn.</summary>
        public void FlashFeature(BasicFeatureLayer layer, long objectId) { }
        public void FlashFeature(SelectionSet selection) { }
        public void FlashFeature(IReadOnlyDictionary<BasicFeatureLayer, List<long>> features) { }

        /// <summary>Screen points map linearly onto the current extent of a 1000 x 1000 pixel view.</summary>
        public MapPoint ClientToMap(System.Windows.Point point) => MapPointBuilderEx.CreateMapPoint(Extent.XMin + point.X / 1000 * Extent.Width, Extent.YMax - point.Y / 1000 * Extent.Height, Map.SpatialReference);
        public MapPoint ScreenToMap(System.Windows.Point point) => ClientToMap(point);
        public System.Windows.Point MapToClient(MapPoint point) => new((point.X - Extent.XMin) / Extent.Width * 1000, (Extent.YMax - point.Y) / Extent.Height * 1000);
        public System.Windows.Point MapToScreen(MapPoint point) => MapToClient(point);

        /// <summary>Selects the features of the map's selectable feature layers that the geometry meets.</summary>
        public SelectionSet SelectFeatures(Geometry geometry, SelectionCombinationMethod method = SelectionCombinationMethod.New, bool isVisualIntersect = false, bool isWhollyWithin = false)
        {
            foreach (var layer in Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Where(layer => layer.IsSelectable && layer.IsVisible && layer.ConnectionStatus == ConnectionStatus.Connected))
                layer.Select(new SpatialQueryFilter { FilterGeometry = geometry, SpatialRelationship = isWhollyWithin ? SpatialRelationship.Contains : SpatialRelationship.Intersects }, method);
            return Map.GetSelection();
        }
        /// <summary>
        /// Both flags are ignored and the filter keeps the default spatial relation, so each
        /// visible connected feature layer reports what the geometry meets.
        /// </summary>
        public SelectionSet GetFeatures(Geometry geometry, bool isVisualIntersect = false, bool isWhollyWithin = false)
        {
            var found = new Dictionary<MapMember, IReadOnlyList<long>>();
            foreach (var layer in Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Where(layer => layer.IsVisible && layer.ConnectionStatus == ConnectionStatus.Connected))
            {
                var ids = layer.GetTable()!.Select(layer.Filtered(new SpatialQueryFilter { FilterGeometry = geometry })).GetObjectIDs();
                if (ids.Count > 0) found[layer] = ids;
            }
            return new SelectionSet(found);
        }

        private sealed class Removal : IDisposable
        {
            private Action? _remove;
            public Removal(Action remove) => _remove = remove;
            public void Dispose() { _remove?.Invoke(); _remove = null; }
        }
    }

    public sealed class Camera
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Scale { get; set; }
        public double Heading { get; set; }
        public double Pitch { get; set; }
        public SpatialReference? SpatialReference { get; set; }
    }

    public interface IMapPane
    {
        MapView MapView { get; }
        string Caption { get; }
    }

    /// <summary>Opening a map pane makes its view the active one.</summary>
    public static class PaneExtensions
    {
        public static Task<IMapPane> CreateMapPaneAsync(this PaneCollection panes, Map map, MapViewingMode mode = MapViewingMode.Map, TimeSpan? timeSpan = null)
        {
            var pane = new MapPane(new MapView(map));
            panes.Add(pane);
            var previous = MapView.Active;
            MapView.Active = pane.MapView;
            ActiveMapViewChangedEvent.Publish(new ActiveMapViewChangedEventArgs(pane.MapView, previous));
            return Task.FromResult<IMapPane>(pane);
        }

        private sealed class MapPane : Pane, IMapPane
        {
            public MapPane(MapView view) : base(view.Map.Name) => MapView = view;
            public MapView MapView { get; }
        }
    }
}

namespace ArcGIS.Desktop.Mapping.Events
{
    public sealed class ActiveMapViewChangedEventArgs : EventArgs
    {
        public ActiveMapViewChangedEventArgs(MapView? incoming, MapView? outgoing) { IncomingView = incoming; OutgoingView = outgoing; }
        public MapView? IncomingView { get; }
        public MapView? OutgoingView { get; }
    }
    public sealed class MapSelectionChangedEventArgs : EventArgs
    {
        public MapSelectionChangedEventArgs(Map map) => Map = map;
        public Map Map { get; }
        public SelectionSet Selection => Map.GetSelection();
    }
    public sealed class MapPropertyChangedEventArgs : EventArgs
    {
        public MapPropertyChangedEventArgs(Map map) => Maps = new[] { map };
        public IReadOnlyList<Map> Maps { get; }
    }
    public sealed class LayerEventsArgs : EventArgs
    {
        public LayerEventsArgs(IReadOnlyList<Layer> layers) => Layers = layers;
        public IReadOnlyList<Layer> Layers { get; }
    }
    public sealed class MapViewCameraChangedEventArgs : EventArgs
    {
        public MapViewCameraChangedEventArgs(MapView view) => MapView = view;
        public MapView MapView { get; }
        public Camera CurrentCamera => MapView.Camera;
    }
    public sealed class ActiveMapViewChangedEvent : HostEvent<ActiveMapViewChangedEvent, ActiveMapViewChangedEventArgs> { }
    public sealed class MapSelectionChangedEvent : HostEvent<MapSelectionChangedEvent, MapSelectionChangedEventArgs> { }
    public sealed class MapPropertyChangedEvent : HostEvent<MapPropertyChangedEvent, MapPropertyChangedEventArgs> { }
    public sealed class LayersAddedEvent : HostEvent<LayersAddedEvent, LayerEventsArgs> { }
    public sealed class LayersRemovedEvent : HostEvent<LayersRemovedEvent, LayerEventsArgs> { }
    public sealed class MapViewCameraChangedEvent : HostEvent<MapViewCameraChangedEvent, MapViewCameraChangedEventArgs> { }
}
