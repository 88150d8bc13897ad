// Stands in for DevExpress.XtraCharts.ChartControl (DevExpress WinForms, not served): holds the chart model and
// draws it with a ZedGraph control (served package), rebuilding the graph pane from the model when it paints.
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;
using ZedGraph;

namespace DevExpress.XtraCharts
{
    public class ChartControl : UserControl, ISupportInitialize
    {
        /// <summary>
        /// Series colours come only from this fixed list in this stub. PaletteName and
        /// PaletteBaseColor are stored but never read, whereas DevExpress picks series colours from
        /// the named palette.
        /// </summary>
        private static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.ForestGreen, Color.Goldenrod, Color.MediumPurple, Color.Teal, Color.Crimson, Color.SaddleBrown, Color.DeepPink, Color.DimGray };

        private readonly ChartSurface _surface;
        private Diagram _diagram;
        private object _dataSource;
        private int _init;

        public ChartControl()
        {
            _surface = new ChartSurface(this) { Dock = DockStyle.Fill, IsShowContextMenu = false, IsEnableZoom = false, IsEnableHPan = false, IsEnableVPan = false, IsShowPointValues = true };
            _surface.GraphPane.Title.IsVisible = false;
            Controls.Add(_surface);
            Series = new SeriesCollection { Owner = this };
            Titles = new ChartTitleCollection { Owner = this };
            _surface.MouseClick += (s, e) => OnMouseClick(e);
            _surface.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            _surface.MouseDown += (s, e) => OnMouseDown(e);
            _surface.MouseUp += (s, e) => OnMouseUp(e);
            _surface.MouseMove += (s, e) => OnMouseMove(e);
            _surface.Click += (s, e) => OnClick(e);
            _surface.DoubleClick += (s, e) => OnDoubleClick(e);
            Size = new Size(300, 200);
        }

        internal GraphPane Pane => _surface.GraphPane;

        public SeriesCollection Series { get; }
        public ChartTitleCollection Titles { get; }
        public Legend Legend { get; } = new Legend();
        public ChartOptionsPrint OptionsPrint { get; } = new ChartOptionsPrint();
        public CrosshairOptions CrosshairOptions { get; } = new CrosshairOptions();
        public bool RuntimeHitTesting { get; set; }
        public bool CrosshairEnabledBool { get; set; }
        public DefaultBoolean CrosshairEnabled { get; set; }
        public DefaultBoolean ToolTipEnabled { get; set; }
        public SeriesBase SeriesTemplate { get; } = new SeriesBase();
        public string SeriesDataMember { get; set; }
        public Color PaletteBaseColor { get; set; }
        public string PaletteName { get; set; }
        public bool AutoLayout { get; set; } = true;
        public AppearanceObject BorderOptions { get; } = new AppearanceObject();

        public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;
        /// <summary>
        /// This stub never raises CustomDrawSeries, ObjectHotTracked or ObjectSelected. DevExpress
        /// raises them while drawing each series and when the mouse hovers over or selects a chart
        /// element.
        /// </summary>
        public event CustomDrawSeriesEventHandler CustomDrawSeries;
        public event CustomDrawAxisLabelEventHandler CustomDrawAxisLabel;
        public event ObjectHotTrackedEventHandler ObjectHotTracked;
        public event ObjectHotTrackedEventHandler ObjectSelected;
        public event EventHandler BoundDataChanged;

        public Series[] SeriesSerializable
        {
            get => Series.ToArray();
            set { Series.Clear(); if (value != null) Series.AddRange(value); }
        }

        public object DataSource
        {
            get => _dataSource;
            set { _dataSource = value; ModelChanged(); BoundDataChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>The chart's diagram; an XY diagram is made when the chart first has series.</summary>
        public Diagram Diagram
        {
            get
            {
                // Here a chart whose first series is a pie gets no diagram and the getter returns
                // null, whereas DevExpress gives pie series a SimpleDiagram.
                if (_diagram == null && Series.Count > 0 && !(Series[0].View is PieSeriesView)) _diagram = new XYDiagram { Owner = this };
                return _diagram;
            }
            set { _diagram = value; if (value != null) value.Owner = this; ModelChanged(); }
        }

        internal XYDiagram XY => Diagram as XYDiagram ?? (_diagram = _diagram ?? new XYDiagram { Owner = this }) as XYDiagram;

        internal void ModelChanged() { if (_init == 0) _surface.Invalidate(); }

        public void RefreshData() => ModelChanged();
        public void ClearCache() => ModelChanged();
        public new void Refresh() { BuildPane(); base.Refresh(); }

        public void BeginInit() => _init++;
        public void EndInit() { if (--_init <= 0) { _init = 0; ModelChanged(); } }

        public ChartHitInfo CalcHitInfo(Point point) => CalcHitInfo(point, false);
        public ChartHitInfo CalcHitInfo(int x, int y) => CalcHitInfo(new Point(x, y));

        /// <summary>Finds the legend entry, series and point under a point of the control.</summary>
        public ChartHitInfo CalcHitInfo(Point point, bool useSeriesPointTolerance)
        {
            // The useSeriesPointTolerance argument is ignored, and the nearest point comes from
            // ZedGraph's own search distance. DevExpress uses the flag to widen the hit area
            // around series points.
            BuildPane();
            var info = new ChartHitInfo { HitPoint = point, Diagram = _diagram };
            var pane = Pane;
            using (var g = CreateGraphics())
            {
                if (pane.Legend.IsVisible && pane.Legend.FindPoint(point, pane, pane.CalcScaleFactor(), out int legendIndex) && legendIndex >= 0 && legendIndex < pane.CurveList.Count)
                {
                    info.InLegend = true;
                    info.Series = pane.CurveList[legendIndex].Tag as Series;
                    return info;
                }
            }
            info.InDiagram = pane.Chart.Rect.Contains(point);
            if (pane.FindNearestPoint(point, out CurveItem curve, out int index) && curve?.Tag is Series series)
            {
                info.Series = series;
                var points = curve.Points as PointPairList;
                if (points != null && index >= 0 && index < points.Count) info.SeriesPoint = points[index].Tag as SeriesPoint;
            }
            return info;
        }

        public void ExportToImage(string filePath, ImageFormat format)
        {
            using (var bitmap = RenderBitmap()) bitmap.Save(filePath, format);
        }

        public void ExportToImage(string filePath, DevExpress.Drawing.DXImageFormat format)
        {
            // Formats other than JPEG, BMP and GIF, such as TIFF, are written as PNG in this stub,
            // while DevExpress writes the format asked for.
            var imageFormat = format == DevExpress.Drawing.DXImageFormat.Jpeg ? ImageFormat.Jpeg : format == DevExpress.Drawing.DXImageFormat.Bmp ? ImageFormat.Bmp : format == DevExpress.Drawing.DXImageFormat.Gif ? ImageFormat.Gif : ImageFormat.Png;
            ExportToImage(filePath, imageFormat);
        }

        public void ExportToImage(Stream stream, ImageFormat format)
        {
            using (var bitmap = RenderBitmap()) bitmap.Save(stream, format);
        }

        /// <summary>Writes the chart as a one-page PDF holding its picture.</summary>
        public void ExportToPdf(string filePath)
        {
            using (var bitmap = RenderBitmap()) XtraPrinting.PdfImageWriter.Write(filePath, new[] { (Image)bitmap });
        }

        /// <summary>
        /// The PDF options are ignored and the page always holds the chart as a bitmap, whereas
        /// DevExpress applies the options to its export.
        /// </summary>
        public void ExportToPdf(string filePath, XtraPrinting.PdfExportOptions options) => ExportToPdf(filePath);

        public void ExportToPdf(Stream stream)
        {
            using (var bitmap = RenderBitmap()) XtraPrinting.PdfImageWriter.Write(stream, new[] { (Image)bitmap });
        }

        internal Bitmap RenderBitmap()
        {
            // Exported pictures are at least 400 by 300 pixels here even when the control is
            // smaller, while DevExpress exports at the control's own size.
            int width = Math.Max(Width, 400), height = Math.Max(Height, 300);
            BuildPane();
            var pane = (GraphPane)Pane.Clone();
            pane.Rect = new RectangleF(0, 0, width, height);
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                pane.AxisChange(g);
                pane.Draw(g);
            }
            return bitmap;
        }

        public object Clone()
        {
            var copy = new ChartControl { Size = Size, DataSource = DataSource };
            foreach (var series in Series) copy.Series.Add(series);
            foreach (var title in Titles) copy.Titles.Add(title);
            copy._diagram = _diagram;
            return copy;
        }

        /// <summary>Saves the chart's look: titles, legend, axis titles and ranges, and each series' view and colour.</summary>
        public void SaveToStream(Stream stream) => LayoutXml().Save(stream);

        public void SaveToFile(string path) => LayoutXml().Save(path);

        /// <summary>
        /// Only the element layout that SaveToStream writes here can be read. A layout saved by
        /// DevExpress uses another schema with none of the Title or Series elements this code looks
        /// for, so loading it just clears the chart's titles and series.
        /// </summary>
        public void LoadFromStream(Stream stream) => ApplyLayout(XElement.Load(stream));

        public void LoadFromFile(string path) => ApplyLayout(XElement.Load(path));

        private XElement LayoutXml()
        {
            var xy = _diagram as XYDiagram;
            return new XElement("Chart",
                new XElement("Legend", new XAttribute("Visibility", Legend.Visibility)),
                Titles.Select(t => new XElement("Title", new XAttribute("Text", t.Text ?? ""))),
                xy == null ? null : new XElement("Axes",
                    new XAttribute("X", xy.AxisX.Title.Text ?? ""), new XAttribute("XVisibility", xy.AxisX.Title.Visibility),
                    new XAttribute("Y", xy.AxisY.Title.Text ?? ""), new XAttribute("YVisibility", xy.AxisY.Title.Visibility)),
                Series.Select(s => new XElement("Series", new XAttribute("Name", s.Name ?? ""), new XAttribute("View", s.View.ViewType),
                    new XAttribute("Color", s.View.Color.ToArgb()), new XAttribute("Colored", !s.View.Color.IsEmpty))));
        }

        private void ApplyLayout(XElement root)
        {
            BeginInit();
            try
            {
                var legend = root.Element("Legend");
                if (legend != null && Enum.TryParse((string)legend.Attribute("Visibility"), out DefaultBoolean visibility)) Legend.Visibility = visibility;
                Titles.Clear();
                foreach (var title in root.Elements("Title")) Titles.Add(new ChartTitle { Text = (string)title.Attribute("Text") });
                var axes = root.Element("Axes");
                if (axes != null)
                {
                    var xy = XY;
                    xy.AxisX.Title.Text = (string)axes.Attribute("X");
                    xy.AxisY.Title.Text = (string)axes.Attribute("Y");
                    if (Enum.TryParse((string)axes.Attribute("XVisibility"), out DefaultBoolean xv)) xy.AxisX.Title.Visibility = xv;
                    if (Enum.TryParse((string)axes.Attribute("YVisibility"), out DefaultBoolean yv)) xy.AxisY.Title.Visibility = yv;
                }
                Series.Clear();
                foreach (var element in root.Elements("Series"))
                {
                    Enum.TryParse((string)element.Attribute("View"), out ViewType viewType);
                    var series = new Series((string)element.Attribute("Name"), viewType);
                    if ((bool)element.Attribute("Colored")) series.View.Color = Color.FromArgb((int)element.Attribute("Color"));
                    Series.Add(series);
                }
            }
            finally { EndInit(); }
        }

        internal double QualitativeIndex(string argument)
        {
            var labels = Pane.XAxis.Scale.TextLabels;
            int index = labels == null ? -1 : Array.IndexOf(labels, argument);
            return index + 1;
        }

        // ---- drawing ----

        internal void BuildPane()
        {
            var pane = Pane;
            pane.CurveList.Clear();
            pane.GraphObjList.Clear();
            pane.Y2AxisList.Clear();
            pane.Y2AxisList.Add(new Y2Axis());
            pane.Fill = new Fill(Color.White);
            pane.Chart.Fill = new Fill(Color.White);
            pane.Border.IsVisible = false;

            var title = Titles.FirstOrDefault(t => t.Visibility != DefaultBoolean.False);
            pane.Title.IsVisible = title != null;
            // Here all visible titles are joined into one centred title of fixed size, while
            // DevExpress lays out each ChartTitle separately with its own dock, alignment and
            // font.
            pane.Title.Text = string.Join("\n", Titles.Where(t => t.Visibility != DefaultBoolean.False).Select(t => t.Text));
            pane.Title.FontSpec.Size = 14;
            pane.Legend.IsVisible = Legend.Visibility != DefaultBoolean.False && Series.Count > 0;
            pane.Legend.Position = Legend.AlignmentHorizontal == LegendAlignmentHorizontal.Center
                ? (Legend.AlignmentVertical == LegendAlignmentVertical.BottomOutside ? LegendPos.Bottom : LegendPos.Top)
                : LegendPos.Right;

            var xy = _diagram as XYDiagram ?? (Series.Count > 0 && !(Series[0].View is PieSeriesView) ? XY : null);
            var series = Series.Where(s => s.Visible).ToList();
            var pointsBySeries = series.ToDictionary(s => s, s => s.GetPoints(_dataSource));

            bool qualitative = series.Any(s => s.ArgumentScaleType == ScaleType.Qualitative || (s.ArgumentScaleType == ScaleType.Auto && pointsBySeries[s].Any(p => p.Argument is string)));
            bool dates = !qualitative && series.Any(s => s.ArgumentScaleType == ScaleType.DateTime || (s.ArgumentScaleType == ScaleType.Auto && pointsBySeries[s].Any(p => p.Argument is DateTime)));
            var categories = qualitative ? pointsBySeries.Values.SelectMany(p => p).Select(p => Convert.ToString(p.Argument)).Distinct().ToList() : null;
            pane.XAxis.Type = qualitative ? AxisType.Text : dates ? AxisType.Date : AxisType.Linear;
            pane.XAxis.Scale.TextLabels = categories?.ToArray();

            int colorIndex = 0;
            var secondaryIndex = new Dictionary<AxisY, int>();
            foreach (var s in series)
            {
                var color = s.View.Color.IsEmpty ? Palette[colorIndex % Palette.Length] : s.View.Color;
                colorIndex++;
                var list = new PointPairList();
                var pointColors = new List<Color>();
                foreach (var point in pointsBySeries[s])
                {
                    double x = qualitative ? categories.IndexOf(Convert.ToString(point.Argument)) + 1 : Range.ToDouble(point.Argument);
                    var pair = new PointPair(x, point.Value) { Tag = point };
                    var pointColor = point.Color.IsEmpty ? color : point.Color;
                    if (CustomDrawSeriesPoint != null)
                    {
                        DrawOptions options = s.View is BarSeriesView ? new BarDrawOptions() : s.View is LineSeriesView ? new LineDrawOptions() : s.View is PointSeriesView ? new PointDrawOptions() : s.View is PieSeriesView ? new PieDrawOptions() : new DrawOptions();
                        options.Color = pointColor;
                        var args = new CustomDrawSeriesPointEventArgs(s, point, options, options.Clone());
                        CustomDrawSeriesPoint(this, args);
                        if (args.DisableDrawing) continue;
                        // Only the colour set by the handler is kept here, and other DrawOptions
                        // changes are dropped. A recoloured point is drawn again as a circle
                        // marker over its series, where DevExpress recolours the bar or line point
                        // itself.
                        pointColor = options.Color;
                    }
                    list.Add(pair);
                    pointColors.Add(pointColor);
                }
                CurveItem curve;
                string label = s.ShowInLegend ? (s.LegendText ?? s.Name) : "";
                switch (s.View)
                {
                    case BarSeriesView bar:
                        var barItem = pane.AddBar(label, list, color);
                        barItem.Bar.Fill = new Fill(color);
                        curve = barItem;
                        break;
                    case PieSeriesView pie:
                        foreach (var pair in list)
                        {
                            var slicePoint = (SeriesPoint)pair.Tag;
                            pane.AddPieSlice(pair.Y, Palette[pane.CurveList.Count % Palette.Length], pie.IsExploded(slicePoint) ? pie.ExplodedDistancePercentage / 100.0 : 0, Convert.ToString(slicePoint.Argument)).Tag = s;
                        }
                        continue;
                    case LineSeriesView line:
                        var lineItem = pane.AddCurve(label, list, color, SymbolFor(line));
                        lineItem.Line.Width = Math.Max(1, line.LineStyle.Thickness);
                        lineItem.Line.Style = DashFor(line.LineStyle.DashStyle);
                        lineItem.Line.IsSmooth = line is SplineSeriesView;
                        lineItem.Symbol.IsVisible = line.MarkerVisibility == DefaultBoolean.True;
                        lineItem.Symbol.Size = line.PointMarkerOptions.Size;
                        lineItem.Symbol.Fill = new Fill(color);
                        if (line is AreaSeriesView) lineItem.Line.Fill = new Fill(Color.FromArgb(90, color));
                        curve = lineItem;
                        break;
                    case PointSeriesView point:
                        var pointItem = pane.AddCurve(label, list, color, SymbolFor(point));
                        pointItem.Line.IsVisible = false;
                        pointItem.Symbol.Size = point.PointMarkerOptions.Size;
                        pointItem.Symbol.Fill = new Fill(color);
                        pointItem.Symbol.Border.IsVisible = point.PointMarkerOptions.BorderVisible;
                        if (!point.PointMarkerOptions.BorderColor.IsEmpty) pointItem.Symbol.Border.Color = point.PointMarkerOptions.BorderColor;
                        curve = pointItem;
                        break;
                    default:
                        curve = pane.AddCurve(label, list, color, SymbolType.None);
                        break;
                }
                curve.Tag = s;
                if (s.LabelsVisibility == DefaultBoolean.True)
                    foreach (var pair in list)
                    {
                        var point = (SeriesPoint)pair.Tag;
                        var pointLabel = new TextObj(RowPatternText(PatternText(s.Label.TextPattern ?? "{V}", point.Argument, pair.Y, s.Name), point.Tag), pair.X, pair.Y, CoordType.AxisXYScale, AlignH.Center, AlignV.Bottom);
                        pointLabel.FontSpec.Border.IsVisible = false;
                        pointLabel.FontSpec.Fill.IsVisible = false;
                        pointLabel.FontSpec.Size = 8;
                        pointLabel.IsClippedToChartRect = true;
                        pane.GraphObjList.Add(pointLabel);
                    }
                if (s.View is XYDiagramSeriesViewBase xyView && xyView.AxisY is SecondaryAxisY secondary && xy != null)
                {
                    if (!secondaryIndex.TryGetValue(secondary, out int y2)) { y2 = secondaryIndex.Count; secondaryIndex[secondary] = y2; }
                    curve.IsY2Axis = true;
                    curve.YAxisIndex = y2;
                }
                // Points that the custom-draw handler coloured differently are drawn again in their own colour.
                foreach (var group in list.Select((p, i) => (p, c: pointColors[i])).Where(t => t.c != color).GroupBy(t => t.c))
                {
                    var groupPoints = new PointPairList();
                    groupPoints.AddRange(group.Select(t => t.p));
                    var extra = pane.AddCurve("", groupPoints, group.Key, SymbolType.Circle);
                    extra.Line.IsVisible = false;
                    extra.Symbol.Fill = new Fill(group.Key);
                    extra.Label.IsVisible = false;
                    extra.IsY2Axis = curve.IsY2Axis;
                    extra.YAxisIndex = curve.YAxisIndex;
                    extra.Tag = s;
                }
            }

            if (xy != null)
            {
                ApplyAxis(pane.XAxis, xy.AxisX, dates || qualitative);
                ApplyAxis(pane.YAxis, xy.AxisY, false);
                pane.Y2AxisList.Clear();
                foreach (var secondary in secondaryIndex.OrderBy(p => p.Value).Select(p => p.Key))
                {
                    var y2 = new Y2Axis();
                    pane.Y2AxisList.Add(y2);
                    y2.IsVisible = true;
                    ApplyAxis(y2, secondary, false);
                }
                if (pane.Y2AxisList.Count == 0) pane.Y2AxisList.Add(new Y2Axis { IsVisible = false });
                foreach (var line in xy.AxisX.ConstantLines.Where(l => l.Visible && l.AxisValue != null))
                    AddConstantLine(pane, line, true, qualitative ? QualitativeArgumentIndex(categories, line.AxisValue) : Range.ToDouble(line.AxisValue));
                foreach (var line in xy.AxisY.ConstantLines.Where(l => l.Visible && l.AxisValue != null))
                    AddConstantLine(pane, line, false, Range.ToDouble(line.AxisValue));
            }
            else
            {
                pane.XAxis.IsVisible = pane.YAxis.IsVisible = !series.Any(s => s.View is PieSeriesView);
            }

            using (var g = CreateGraphics()) pane.AxisChange(g);
        }

        private static double QualitativeArgumentIndex(List<string> categories, object value) => categories.IndexOf(Convert.ToString(value)) + 1;

        private void AddConstantLine(GraphPane pane, ConstantLine line, bool vertical, double value)
        {
            if (double.IsNaN(value)) return;
            var obj = vertical
                ? new LineObj(line.Color, value, 0, value, 1) { Location = { CoordinateFrame = CoordType.XScaleYChartFraction } }
                : new LineObj(line.Color, 0, value, 1, value) { Location = { CoordinateFrame = CoordType.XChartFractionYScale } };
            obj.Line.Width = Math.Max(1, line.LineStyle.Thickness);
            obj.Line.Style = DashFor(line.LineStyle.DashStyle);
            obj.IsClippedToChartRect = true;
            pane.GraphObjList.Add(obj);
            if (line.Title.Visibility != DefaultBoolean.False && !string.IsNullOrEmpty(line.Title.Text))
            {
                var text = vertical
                    ? new TextObj(line.Title.Text, value, 0.02, CoordType.XScaleYChartFraction, AlignH.Left, AlignV.Top)
                    : new TextObj(line.Title.Text, 0.98, value, CoordType.XChartFractionYScale, AlignH.Right, AlignV.Bottom);
                text.FontSpec.Border.IsVisible = false;
                text.FontSpec.Fill.IsVisible = false;
                text.FontSpec.Size = 9;
                text.FontSpec.FontColor = line.Color;
                text.IsClippedToChartRect = true;
                pane.GraphObjList.Add(text);
            }
        }

        private void ApplyAxis(ZedGraph.Axis target, AxisBase source, bool argumentAxisKeepsType)
        {
            target.IsVisible = source.Visible && source.Visibility != DefaultBoolean.False;
            target.Title.IsVisible = source.Title.Visibility == DefaultBoolean.True || (source.Title.Visibility == DefaultBoolean.Default && !string.IsNullOrEmpty(source.Title.Text) && source.Title.Text != "Axis of arguments" && source.Title.Text != "Axis of values");
            target.Title.Text = source.Title.Text ?? "";
            target.Title.FontSpec.Size = 11;
            target.Scale.FontSpec.Size = 10;
            target.Scale.IsReverse = source.Reverse;
            if (!argumentAxisKeepsType && source.Logarithmic) target.Type = AxisType.Log;
            // Value axes always show major grid lines in this stub, even when GridLines.Visible is
            // false, whereas DevExpress hides them when that flag is off.
            target.MajorGrid.IsVisible = source.GridLines.Visible || source is AxisY;
            target.MajorGrid.Color = Color.LightGray;
            var range = source.VisualRange.Auto ? source.WholeRange : source.VisualRange;
            target.Scale.MinAuto = range.Auto || range.MinValue == null;
            target.Scale.MaxAuto = range.Auto || range.MaxValue == null;
            if (!target.Scale.MinAuto) target.Scale.Min = range.MinValueInternal;
            if (!target.Scale.MaxAuto) target.Scale.Max = range.MaxValueInternal;
            if (!source.NumericScaleOptions.AutoGrid && source.NumericScaleOptions.GridSpacing > 0) { target.Scale.MajorStep = source.NumericScaleOptions.GridSpacing; target.Scale.MajorStepAuto = false; }
            else target.Scale.MajorStepAuto = true;
            if (CustomDrawAxisLabel != null || !string.IsNullOrEmpty(source.Label.TextPattern))
            {
                target.ScaleFormatEvent += (pane, axis, value, index) =>
                {
                    object axisValue = axis.Type == AxisType.Date ? (object)XDate.XLDateToDateTime(value)
                        : axis.Type == AxisType.Text && axis.Scale.TextLabels != null && (int)value - 1 >= 0 && (int)value - 1 < axis.Scale.TextLabels.Length ? axis.Scale.TextLabels[(int)value - 1] : (object)value;
                    var text = FormatPattern(source.Label.TextPattern, axisValue);
                    if (CustomDrawAxisLabel == null) return text;
                    var item = new AxisLabelItem { Text = text, AxisValue = axisValue, AxisValueInternal = value, Axis = source };
                    CustomDrawAxisLabel(this, new CustomDrawAxisLabelEventArgs(item));
                    return item.TextVisible ? item.Text : "";
                };
            }
        }

        private static string FormatPattern(string pattern, object value)
        {
            if (string.IsNullOrEmpty(pattern)) return value is double d ? d.ToString("G6") : Convert.ToString(value);
            return PatternText(pattern, value, value, "");
        }

        /// <summary>Fills a text pattern: {A} is the argument, {V} the value and {S} the series name, each with an optional format.</summary>
        private static string PatternText(string pattern, object argument, object value, string seriesName)
            => System.Text.RegularExpressions.Regex.Replace(pattern, @"\{([AVS])(?::([^}]*))?\}", m =>
            {
                object item = m.Groups[1].Value == "A" ? argument : m.Groups[1].Value == "V" ? value : seriesName;
                return m.Groups[2].Success ? string.Format("{0:" + m.Groups[2].Value + "}", item) : item is double d ? d.ToString("G6") : Convert.ToString(item);
            });

        /// <summary>Fills the {Member} placeholders of a bound point's label with its data row's values.</summary>
        private static string RowPatternText(string text, object row) => row == null ? text
            : System.Text.RegularExpressions.Regex.Replace(text, @"\{([A-Za-z_]\w+)\}", m => Convert.ToString(DevExpress.XtraCharts.Series.Field(row, m.Groups[1].Value)) ?? m.Value);

        private static SymbolType SymbolFor(PointSeriesView view)
        {
            switch (view.PointMarkerOptions.Kind)
            {
                case MarkerKind.Square: return SymbolType.Square;
                case MarkerKind.Diamond: return SymbolType.Diamond;
                case MarkerKind.Triangle: return SymbolType.Triangle;
                case MarkerKind.InvertedTriangle: return SymbolType.TriangleDown;
                case MarkerKind.Plus: return SymbolType.Plus;
                case MarkerKind.Cross: return SymbolType.XCross;
                case MarkerKind.Star: return SymbolType.Star;
                default: return SymbolType.Circle;
            }
        }

        private static System.Drawing.Drawing2D.DashStyle DashFor(DashStyle style)
        {
            switch (style)
            {
                case DashStyle.Dash: return System.Drawing.Drawing2D.DashStyle.Dash;
                case DashStyle.Dot: return System.Drawing.Drawing2D.DashStyle.Dot;
                case DashStyle.DashDot: return System.Drawing.Drawing2D.DashStyle.DashDot;
                case DashStyle.DashDotDot: return System.Drawing.Drawing2D.DashStyle.DashDotDot;
                default: return System.Drawing.Drawing2D.DashStyle.Solid;
            }
        }

        /// <summary>The ZedGraph control that rebuilds its pane from the chart's model before it paints.</summary>
        private sealed class ChartSurface : ZedGraphControl
        {
            private readonly ChartControl _owner;
            public ChartSurface(ChartControl owner) { _owner = owner; }

            protected override void OnPaint(PaintEventArgs e)
            {
                if (_owner._init == 0)
                {
                    try { _owner.BuildPane(); }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Chart could not be drawn: " + ex.Message); }
                }
                base.OnPaint(e);
            }
        }
    }
}
