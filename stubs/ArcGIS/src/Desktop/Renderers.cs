// Stand-in for the ArcGIS Pro renderer definitions (ArcGIS.Desktop.Mapping.*RendererDefinition),
// the editing API (ArcGIS.Desktop.Editing.EditOperation) and raster datasets
// (ArcGIS.Core.Data.Raster). Renderer definitions build their CIM renderer from the layer's rows;
// an edit operation runs its queued edits in order; a raster reads the cells of an ESRI ASCII
// grid (.asc), other formats need the host's raster engine, which is not here.
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Desktop.Mapping
{
    public abstract class RendererDefinition
    {
        public CIMSymbolReference? SymbolTemplate { get; set; }
        public CIMColorRamp? ColorRamp { get; set; }
        internal abstract CIMRenderer Create(FeatureLayer layer);

        internal CIMSymbolReference Symbol(FeatureLayer layer, CIMColor? color)
        {
            var symbol = (CIMSymbol)CIMObject.Clone(SymbolTemplate?.Symbol ?? SymbolFactory.Instance.DefaultSymbol(layer.ShapeType));
            if (color is not null) symbol.SetColor(color);
            return symbol.MakeSymbolReference();
        }

        /// <summary>The color at a fraction of the ramp (from-color to to-color for a linear ramp).</summary>
        internal CIMColor? Color(double fraction)
        {
            // Only a linear continuous ramp between two RGB colours is sampled here. Any other
            // ramp, such as a multipart or random ramp, gives null and the symbol keeps its
            // template colour, whereas ArcGIS Pro draws colours from every ramp type.
            if (ColorRamp is not CIMLinearContinuousColorRamp { FromColor: CIMRGBColor from, ToColor: CIMRGBColor to }) return null;
            double Mix(double a, double b) => a + (b - a) * fraction;
            return ColorFactory.Instance.CreateRGBColor(Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B), Mix(from.Alpha, to.Alpha));
        }

        internal static List<Row> Rows(FeatureLayer layer)
        {
            using var cursor = layer.Search();
            var rows = new List<Row>();
            while (cursor.MoveNext()) rows.Add(cursor.Current);
            return rows;
        }
    }

    public sealed class SimpleRendererDefinition : RendererDefinition
    {
        public string? Label { get; set; }
        public string? Description { get; set; }
        internal override CIMRenderer Create(FeatureLayer layer) => new CIMSimpleRenderer { Symbol = Symbol(layer, null), Label = Label, Description = Description };
    }

    /// <summary>One class for each distinct combination of the value fields in the layer's rows.</summary>
    public sealed class UniqueValueRendererDefinition : RendererDefinition
    {
        public IList<string> ValueFields { get; set; } = new List<string>();
        public bool UseDefaultSymbol { get; set; }
        public string? DefaultLabel { get; set; }
        public CIMSymbolReference? DefaultSymbol { get; set; }
        internal override CIMRenderer Create(FeatureLayer layer)
        {
            var values = Rows(layer).Select(row => ValueFields.Select(field => Convert.ToString(row[field], System.Globalization.CultureInfo.InvariantCulture) ?? "").ToArray())
                .GroupBy(value => string.Join(",", value)).Select(group => group.First()).OrderBy(value => string.Join(",", value), StringComparer.Ordinal).ToList();
            var classes = values.Select((value, index) => new CIMUniqueValueClass
            {
                Label = string.Join(", ", value),
                Values = new[] { new CIMUniqueValue { FieldValues = value } },
                Symbol = Symbol(layer, Color(values.Count > 1 ? index / (double)(values.Count - 1) : 0))
            }).ToArray();
            return new CIMUniqueValueRenderer { Fields = ValueFields.ToArray(), Groups = new[] { new CIMUniqueValueGroup { Classes = classes } }, UseDefaultSymbol = UseDefaultSymbol, DefaultLabel = DefaultLabel, DefaultSymbol = DefaultSymbol };
        }
    }

    /// <summary>Class breaks over a numeric field: equal intervals, or quantiles for the quantile method.</summary>
    public sealed class GraduatedColorsRendererDefinition : RendererDefinition
    {
        public string? ClassificationField { get; set; }
        public ClassificationMethod ClassificationMethod { get; set; } = ClassificationMethod.NaturalBreaks;
        public int BreakCount { get; set; } = 5;
        /// <summary>
        /// ExclusionClause is never read in this stub, so every row with a value is classified. In
        /// ArcGIS Pro the features it matches are left out of the classification.
        /// </summary>
        public string? ExclusionClause { get; set; }
        internal override CIMRenderer Create(FeatureLayer layer)
        {
            var values = Rows(layer).Select(row => row[ClassificationField!]).Where(value => value is not null).Select(value => Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture)).OrderBy(value => value).ToList();
            var count = Math.Max(1, BreakCount);
            var bounds = values.Count == 0 ? new List<double>() : Enumerable.Range(1, count).Select(index => ClassificationMethod == ClassificationMethod.Quantile
                ? values[Math.Min(values.Count - 1, (int)Math.Ceiling(index * values.Count / (double)count) - 1)]
                : values[0] + (values[^1] - values[0]) * index / count).Distinct().ToList();
            return new CIMClassBreaksRenderer
            {
                Field = ClassificationField, ClassificationMethod = ClassificationMethod, ClassBreakType = ClassBreakType.GraduatedColor, MinimumBreak = values.FirstOrDefault(), ColorRamp = ColorRamp,
                Breaks = bounds.Select((bound, index) => new CIMClassBreak { UpperBound = bound, Label = bound.ToString(System.Globalization.CultureInfo.InvariantCulture), Symbol = Symbol(layer, Color(bounds.Count > 1 ? index / (double)(bounds.Count - 1) : 0)) }).ToArray()
            };
        }
    }

    /// <summary>A continuous color over a field between two values.</summary>
    public sealed class UnclassedColorsRendererDefinition : RendererDefinition
    {
        public UnclassedColorsRendererDefinition(string field, CIMSymbolReference symbolTemplate, CIMColorRamp colorRamp, string lowerLabel, string upperLabel, double lowerValue, double upperValue)
        { Field = field; SymbolTemplate = symbolTemplate; ColorRamp = colorRamp; LowerLabel = lowerLabel; UpperLabel = upperLabel; LowerValue = lowerValue; UpperValue = upperValue; }
        public string Field { get; set; }
        public string LowerLabel { get; set; }
        public string UpperLabel { get; set; }
        public double LowerValue { get; set; }
        public double UpperValue { get; set; }
        /// <summary>
        /// Create does not use ShowNullValues or NullValueSymbol here, so no class for null values
        /// is made, unlike ArcGIS Pro, which can draw those features with their own symbol.
        /// </summary>
        public bool ShowNullValues { get; set; }
        public CIMSymbolReference? NullValueSymbol { get; set; }
        internal override CIMRenderer Create(FeatureLayer layer) => new CIMClassBreaksRenderer
        {
            Field = Field, ClassBreakType = ClassBreakType.UnclassedColor, MinimumBreak = LowerValue, ColorRamp = ColorRamp,
            Breaks = new[] { new CIMClassBreak { UpperBound = LowerValue, Label = LowerLabel, Symbol = Symbol(layer, Color(0)) }, new CIMClassBreak { UpperBound = UpperValue, Label = UpperLabel, Symbol = Symbol(layer, Color(1)) } }
        };
    }

    public sealed class HeatMapRendererDefinition : RendererDefinition
    {
        public double Radius { get; set; } = 10;
        public string? WeightField { get; set; }
        public int RendereringQuality { get; set; } = 8;
        public string? UpperLabel { get; set; }
        public string? LowerLabel { get; set; }
        internal override CIMRenderer Create(FeatureLayer layer) => new CIMHeatMapRenderer { Radius = Radius, WeightField = WeightField, ColorScheme = ColorRamp, RendereringQuality = RendereringQuality, UpperLabel = UpperLabel, LowerLabel = LowerLabel };
    }
}

namespace ArcGIS.Desktop.Editing
{
    /// <summary>Edits queued and then run in order by Execute; a failed edit stops the operation and leaves its message.</summary>
    public sealed class EditOperation
    {
        public interface IEditContext
        {
            void Invalidate(Row row);
            void Invalidate(IEnumerable<Row> rows);
            void Invalidate(Geometry geometry);
        }

        /// <summary>
        /// Invalidate does nothing in this stub. In ArcGIS Pro it marks the given rows or geometry
        /// to be redrawn once the callback's edits are done.
        /// </summary>
        private sealed class Context : IEditContext
        {
            public void Invalidate(Row row) { }
            public void Invalidate(IEnumerable<Row> rows) { }
            public void Invalidate(Geometry geometry) { }
        }

        private readonly List<Action> _edits = new();
        public string Name { get; set; } = "";
        public string ErrorMessage { get; private set; } = "";
        public bool IsEmpty => _edits.Count == 0;
        public bool IsSucceeded { get; private set; }
        public bool SelectNewFeatures { get; set; }
        public bool SelectModifiedFeatures { get; set; }
        public bool ShowProgressor { get; set; }

        /// <summary>
        /// The datasets are ignored here, while ArcGIS Pro needs the datasets that the callback
        /// edits to be listed for the operation.
        /// </summary>
        public void Callback(Action<IEditContext> action, params Dataset[] datasets) => _edits.Add(() => action(new Context()));
        public void Callback(Action<IEditContext> action, IEnumerable<Dataset> datasets) => _edits.Add(() => action(new Context()));

        public void Create(Mapping.MapMember member, IDictionary<string, object?> values) => _edits.Add(() =>
        {
            var table = Table(member);
            using var buffer = table.CreateRowBuffer();
            foreach (var (name, value) in values) buffer[name] = value;
            table.CreateRow(buffer);
        });
        public void Create(Mapping.MapMember member, Geometry geometry, IDictionary<string, object?>? values = null) =>
            Create(member, new Dictionary<string, object?>(values ?? new Dictionary<string, object?>()) { [((FeatureClass)Table(member)).GetDefinition().GetShapeField()] = geometry });

        public void Modify(Mapping.MapMember member, long objectId, IDictionary<string, object?> values) => _edits.Add(() =>
        {
            using var cursor = Table(member).Search(new QueryFilter { ObjectIDs = new[] { objectId } });
            if (!cursor.MoveNext()) throw new InvalidOperationException($"{member.Name} has no row {objectId}.");
            foreach (var (name, value) in values) cursor.Current[name] = value;
            cursor.Current.Store();
        });
        public void Modify(Mapping.MapMember member, long objectId, Geometry geometry, IDictionary<string, object?>? values = null) =>
            Modify(member, objectId, new Dictionary<string, object?>(values ?? new Dictionary<string, object?>()) { [((FeatureClass)Table(member)).GetDefinition().GetShapeField()] = geometry });

        public void Delete(Mapping.MapMember member, long objectId) => Delete(member, new[] { objectId });
        public void Delete(Mapping.MapMember member, IEnumerable<long> objectIds) => _edits.Add(() => Table(member).DeleteRows(new QueryFilter { ObjectIDs = objectIds.ToList() }));

        private static Table Table(Mapping.MapMember member) => (member switch { Mapping.BasicFeatureLayer layer => layer.GetTable(), Mapping.StandaloneTable table => table.GetTable(), _ => null })
            ?? throw new InvalidOperationException($"{member.Name} has no readable table.");

        public bool Execute()
        {
            // In this stub an edit that throws stops the loop, but the edits before it stay
            // applied. ArcGIS Pro applies an edit operation as a whole or not at all.
            try { foreach (var edit in _edits) edit(); IsSucceeded = true; }
            catch (Exception error) { ErrorMessage = error.Message; IsSucceeded = false; }
            return IsSucceeded;
        }
        public Task<bool> ExecuteAsync() => Framework.Threading.Tasks.QueuedTask.Run(Execute);
    }
}

namespace ArcGIS.Core.Data.Raster
{
    /// <summary>
    /// A raster dataset on disk: an ESRI ASCII grid (.asc) or a TIFF placed by its world file, read
    /// as the geoprocessing stand-in writes them (RasterGrid); its spatial reference is the
    /// well-known text of a .prj beside it. Other formats need the host's raster engine.
    /// </summary>
    public sealed class Raster : IDisposable
    {
        private readonly Uri _source;
        private int _width, _height;
        private double _left, _bottom, _cellSize;
        private double[]? _cells;
        internal Raster(Uri source) => _source = source;

        private double[] Cells()
        {
            if (_cells is not null) return _cells;
            var grid = ArcGIS.Desktop.Core.Geoprocessing.RasterGrid.Read(_source.LocalPath);
            (_width, _height, _cellSize, _left, _bottom) = (grid.Width, grid.Height, grid.CellSize, grid.Left, grid.Bottom);
            return _cells = grid.Cells;
        }

        public int GetWidth() { Cells(); return _width; }
        public int GetHeight() { Cells(); return _height; }
        public SpatialReference GetSpatialReference()
        {
            var prj = System.IO.Path.ChangeExtension(_source.LocalPath, ".prj");
            return File.Exists(prj) ? SpatialReferenceBuilder.CreateSpatialReference(File.ReadAllText(prj).Trim()) : new SpatialReference(0, null);
        }
        /// <summary>The column and row of the cell holding the map point, counted from the top left.</summary>
        public Tuple<int, int> MapToPixel(double x, double y)
        {
            Cells();
            return Tuple.Create((int)Math.Floor((x - _left) / _cellSize), (int)Math.Floor((_bottom + _height * _cellSize - y) / _cellSize));
        }
        /// <summary>
        /// The band argument is ignored and every band reads the one cell array, unlike ArcGIS Pro,
        /// which reads the band asked for.
        /// </summary>
        public object GetPixelValue(int band, int column, int row) =>
            column >= 0 && column < GetWidth() && row >= 0 && row < GetHeight() ? Cells()[row * _width + column] : throw new ArgumentOutOfRangeException(nameof(column), $"The cell ({column}, {row}) is outside the raster.");
        public void Dispose() { }
    }
}
