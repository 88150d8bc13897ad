// Stands in for DevExpress.XtraCharts (DevExpress WinForms, not served): the chart model (series, points, views,
// diagram, axes, titles) drawn through ZedGraph, since Mono's System.Windows.Forms.DataVisualization chart is not
// implemented. The chart rebuilds its ZedGraph pane from the model each time it paints.
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;
using ZedGraph;

namespace DevExpress.XtraCharts
{
    /// <summary>
    /// Imitates the DevExpress XtraCharts model as plain property holders: series, points, views,
    /// axes, titles, legends and panes. Every ChartCollection calls ModelChanged on its owner
    /// ChartControl when an item is inserted, removed, replaced or cleared, and SeriesCollection
    /// passes that owner on to each added series, its points and its XY view. A series yields its
    /// points either from Points or, when a data source and both argument and value members are
    /// set, by reading those fields from each row. XYDiagram2D converts between control points and
    /// axis values through the owner's ZedGraph pane.
    /// </summary>
    public enum ViewType { Bar, StackedBar, FullStackedBar, SideBySideStackedBar, Point, Bubble, Line, StepLine, Spline, ScatterLine, SwiftPlot, Area, StackedArea, SplineArea, StepArea, Pie, Doughnut, RangeBar, Stock, CandleStick }

    public enum ScaleType { Auto, Qualitative, Numerical, DateTime, TimeSpan }

    public enum DashStyle { Empty, Solid, Dash, Dot, DashDot, DashDotDot }

    public enum MarkerKind { Square, Diamond, Triangle, InvertedTriangle, Circle, Plus, Cross, Star, Pentagon, Hexagon }

    public enum TextOrientation { Horizontal, TopToBottom, BottomToTop }

    public enum BarSeriesLabelPosition { Top, Center, TopInside, BottomInside }

    public enum ChartTitleDockStyle { Top, Bottom, Left, Right }

    public enum LegendAlignmentHorizontal { Left, LeftOutside, Center, Right, RightOutside }

    public enum LegendAlignmentVertical { Top, TopOutside, Center, Bottom, BottomOutside }

    public enum LegendDirection { TopToBottom, BottomToTop, LeftToRight, RightToLeft }

    public enum PaneAutoLayoutMode { Linear, Grid }

    public enum PaneLayoutDirection { Vertical, Horizontal }

    public class LineStyle
    {
        public DashStyle DashStyle { get; set; } = DashStyle.Solid;
        public int Thickness { get; set; } = 2;
    }

    public class MarkerOptions
    {
        public MarkerKind Kind { get; set; } = MarkerKind.Circle;
        public int Size { get; set; } = 7;
        public bool BorderVisible { get; set; } = true;
        public Color BorderColor { get; set; } = Color.Empty;
        public Color Color { get; set; } = Color.Empty;
        public FillStyle2D FillStyle { get; } = new FillStyle2D();
    }

    public class FillStyle2D
    {
        public FillMode FillMode { get; set; }
    }

    public enum FillMode { Empty, Solid, Gradient, Hatch }

    public class Title
    {
        public string Text { get; set; } = "";
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
        public bool Visible { get => Visibility == DefaultBoolean.True; set => Visibility = value ? DefaultBoolean.True : DefaultBoolean.False; }
        public StringAlignment Alignment { get; set; } = StringAlignment.Center;
        public Color TextColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public DevExpress.Drawing.DXFont DXFont { get; set; }
        public bool EnableAntialiasing { get; set; }
        public ChartTitleDockStyle Dock { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public int Indent { get; set; }
    }

    public class AxisTitle : Title
    {
    }

    public class ConstantLineTitle : Title
    {
        public ConstantLinePosition Alignment2 { get; set; }
        public new ConstantLineTitleAlignment Alignment { get; set; }
        public bool ShowBelowLine { get; set; }
    }

    public enum ConstantLineTitleAlignment { Near, Center, Far }

    public enum ConstantLinePosition { Near, Far }

    public class ChartTitle : Title
    {
        public ChartTitle() { Visibility = DefaultBoolean.True; }
        public string[] Lines { get => Text.Split('\n'); set => Text = string.Join("\n", value ?? new string[0]); }
    }

    public class ChartTitleCollection : ChartCollection<ChartTitle>
    {
    }

    /// <summary>A collection of chart model objects; any change asks the chart to draw again.</summary>
    public class ChartCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        internal ChartControl Owner { get; set; }
        public void AddRange(T[] items) { foreach (var item in items) Add(item); }
        public void AddRange(IEnumerable<T> items) { foreach (var item in items) Add(item); }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Owner?.ModelChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Owner?.ModelChanged(); }
        protected override void ClearItems() { base.ClearItems(); Owner?.ModelChanged(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Owner?.ModelChanged(); }
    }

    public class Range
    {
        private object _min, _max;
        public bool Auto { get; set; } = true;
        public object MinValue { get => _min; set { _min = value; if (value != null) Auto = false; } }
        public object MaxValue { get => _max; set { _max = value; if (value != null) Auto = false; } }
        public double MinValueInternal { get => ToDouble(_min); set => MinValue = value; }
        public double MaxValueInternal { get => ToDouble(_max); set => MaxValue = value; }
        public bool AlwaysShowZeroLevel { get; set; } = true;
        public double SideMarginsValue { get; set; }
        public DefaultBoolean AutoSideMargins { get; set; }
        public void SetMinMaxValues(object min, object max) { MinValue = min; MaxValue = max; }
        public void Reset() { _min = _max = null; Auto = true; }

        internal static double ToDouble(object value)
        {
            if (value == null) return double.NaN;
            if (value is DateTime d) return new XDate(d).XLDate;
            return double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var x) ? x : double.NaN;
        }
    }

    public class NumericScaleOptions
    {
        public bool AutoGrid { get; set; } = true;
        public double GridSpacing { get; set; } = 1;
        public NumericGridAlignment GridAlignment { get; set; }
    }

    public enum NumericGridAlignment { Ones, Tens, Hundreds, Thousands }

    public class DateTimeScaleOptions
    {
        public bool AutoGrid { get; set; } = true;
        public DateTimeMeasureUnit MeasureUnit { get; set; }
        public DateTimeGridAlignment GridAlignment { get; set; }
    }

    public enum DateTimeMeasureUnit { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year }

    public enum DateTimeGridAlignment { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year }

    public class AxisLabel
    {
        public string TextPattern { get; set; }
        public int Angle { get; set; }
        public bool Visible { get; set; } = true;
        public Color TextColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public TextOrientation TextOrientation { get; set; }
        public bool Staggered { get; set; }
        public ResolveOverlappingOptions ResolveOverlappingOptions { get; } = new ResolveOverlappingOptions();
    }

    public class ResolveOverlappingOptions
    {
        public bool AllowHide { get; set; } = true;
        public bool AllowRotate { get; set; } = true;
        public bool AllowStagger { get; set; } = true;
    }

    public class GridLines
    {
        public bool Visible { get; set; }
        public bool MinorVisible { get; set; }
        public Color Color { get; set; } = Color.Empty;
        public LineStyle LineStyle { get; } = new LineStyle();
    }

    public class ConstantLine
    {
        public ConstantLine() { }
        public ConstantLine(string name) { Name = name; Title.Text = name; }
        public ConstantLine(string name, object axisValue) : this(name) { AxisValue = axisValue; }
        public string Name { get; set; }
        public object AxisValue { get; set; }
        public bool Visible { get; set; } = true;
        public bool ShowInLegend { get; set; } = true;
        public bool ShowBehind { get; set; }
        public Color Color { get; set; } = Color.Black;
        public LineStyle LineStyle { get; } = new LineStyle { Thickness = 1 };
        public ConstantLineTitle Title { get; } = new ConstantLineTitle { Visibility = DefaultBoolean.True };
        public string LegendText { get; set; }
        public object Clone() => MemberwiseClone();
    }

    public class ConstantLineCollection : ChartCollection<ConstantLine>
    {
    }

    public class AxisBase
    {
        public string Name { get; set; }
        public AxisTitle Title { get; } = new AxisTitle();
        public Range WholeRange { get; } = new Range();
        public Range VisualRange { get; } = new Range();
        public NumericScaleOptions NumericScaleOptions { get; } = new NumericScaleOptions();
        public DateTimeScaleOptions DateTimeScaleOptions { get; } = new DateTimeScaleOptions();
        public AxisLabel Label { get; } = new AxisLabel();
        public GridLines GridLines { get; } = new GridLines();
        public ConstantLineCollection ConstantLines { get; } = new ConstantLineCollection();
        public bool Visible { get; set; } = true;
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
        public bool Reverse { get; set; }
        public bool Logarithmic { get; set; }
        public double LogarithmicBase { get; set; } = 10;
        public Color Color { get; set; } = Color.Empty;
        public int Thickness { get; set; } = 1;
        public bool Interlaced { get; set; }

        public AxisBase Clone() => (AxisBase)MemberwiseClone();

        private readonly Dictionary<XYDiagramPaneBase, bool> _paneVisibility = new Dictionary<XYDiagramPaneBase, bool>();
        public void SetVisibilityInPane(bool visible, XYDiagramPaneBase pane) { if (pane != null) _paneVisibility[pane] = visible; }
        public bool GetVisibilityInPane(XYDiagramPaneBase pane) => pane == null || !_paneVisibility.TryGetValue(pane, out var v) || v;
    }

    public class Axis2D : AxisBase
    {
    }

    public class Axis : Axis2D
    {
    }

    public class AxisX : Axis
    {
    }

    public class AxisY : Axis
    {
    }

    public class SecondaryAxisY : AxisY
    {
        public SecondaryAxisY() { }
        public SecondaryAxisY(string name) { Name = name; }
        public AxisAlignment Alignment { get; set; } = AxisAlignment.Far;
    }

    public enum AxisAlignment { Near, Far, Zero }

    public class SecondaryAxisYCollection : ChartCollection<SecondaryAxisY>
    {
    }

    public class Legend
    {
        public string Name { get; set; } = "Default Legend";
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
        public bool Visible { get => Visibility != DefaultBoolean.False; set => Visibility = value ? DefaultBoolean.True : DefaultBoolean.False; }
        public LegendAlignmentHorizontal AlignmentHorizontal { get; set; } = LegendAlignmentHorizontal.RightOutside;
        public LegendAlignmentVertical AlignmentVertical { get; set; } = LegendAlignmentVertical.Top;
        public LegendDirection Direction { get; set; }
        public double MaxHorizontalPercentage { get; set; } = 100;
        public double MaxVerticalPercentage { get; set; } = 100;
        public bool EquallySpacedItems { get; set; }
        public Color BackColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public DefaultBoolean MarkerVisible { get; set; }
    }

    public class DiagramPaneLayoutOptions
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; } = 1;
        public int ColumnSpan { get; set; } = 1;
    }

    public class XYDiagramPaneBase
    {
        public string Name { get; set; }
        public DiagramPaneLayoutOptions LayoutOptions { get; } = new DiagramPaneLayoutOptions();
        public bool Visible { get; set; } = true;
        public DefaultBoolean EnableAxisXZooming { get; set; }
        public DefaultBoolean EnableAxisYZooming { get; set; }
        public int Weight { get; set; } = 1;
        public Color BackColor { get; set; } = Color.Empty;
        public DefaultBoolean EnableAxisXScrolling { get; set; }
        public DefaultBoolean EnableAxisYScrolling { get; set; }
    }

    public class XYDiagramDefaultPane : XYDiagramPaneBase
    {
    }

    public class XYDiagramPane : XYDiagramPaneBase
    {
        public XYDiagramPane() { }
        public XYDiagramPane(string name) { Name = name; }
    }

    public class XYDiagramPaneCollection : ChartCollection<XYDiagramPane>
    {
    }

    public class PaneLayout
    {
        public PaneAutoLayoutMode AutoLayoutMode { get; set; }
        public PaneLayoutDirection Direction { get; set; }
    }

    public abstract class Diagram
    {
        internal ChartControl Owner { get; set; }
    }

    public class DiagramCoordinates
    {
        public bool IsEmpty { get; internal set; } = true;
        public double NumericalArgument { get; internal set; }
        public double NumericalValue { get; internal set; }
        public DateTime DateTimeArgument { get; internal set; }
        public string QualitativeArgument { get; internal set; }
        public AxisBase AxisX { get; internal set; }
        public AxisBase AxisY { get; internal set; }
        public XYDiagramPaneBase Pane { get; internal set; }
        public object GetAxisValue(AxisBase axis) => axis is AxisX ? (object)NumericalArgument : NumericalValue;
    }

    public class ControlCoordinates
    {
        public Point Point { get; internal set; }
        public ControlCoordinatesVisibility Visibility { get; internal set; }
        public XYDiagramPaneBase Pane { get; internal set; }
    }

    public enum ControlCoordinatesVisibility { Visible, Hidden, Undefined }

    public class XYDiagram2D : Diagram
    {
        public XYDiagramDefaultPane DefaultPane { get; } = new XYDiagramDefaultPane();
        public XYDiagramPaneCollection Panes { get; } = new XYDiagramPaneCollection();
        public PaneLayout PaneLayout { get; } = new PaneLayout();
        public int PaneDistance { get; set; } = 10;
        public bool EnableAxisXZooming { get; set; }
        public bool EnableAxisYZooming { get; set; }
        public bool EnableAxisXScrolling { get; set; }
        public bool EnableAxisYScrolling { get; set; }
        public RectangleF Margins { get; set; }

        /// <summary>Converts a point of the chart control to axis values of the default pane.</summary>
        public DiagramCoordinates PointToDiagram(Point point)
        {
            var result = new DiagramCoordinates();
            var pane = Owner?.Pane;
            if (pane == null || !pane.Chart.Rect.Contains(point)) return result;
            pane.ReverseTransform(point, out double x, out double y);
            result.IsEmpty = false;
            result.NumericalArgument = x;
            result.NumericalValue = y;
            result.DateTimeArgument = pane.XAxis.Type == AxisType.Date ? XDate.XLDateToDateTime(x) : DateTime.MinValue;
            result.QualitativeArgument = pane.XAxis.Type == AxisType.Text && pane.XAxis.Scale.TextLabels != null && (int)Math.Round(x) - 1 >= 0 && (int)Math.Round(x) - 1 < pane.XAxis.Scale.TextLabels.Length ? pane.XAxis.Scale.TextLabels[(int)Math.Round(x) - 1] : Convert.ToString(x);
            // The pane is always the default pane in this stub, even when the diagram has extra
            // panes, whereas DevExpress reports the pane that the point falls in.
            result.Pane = DefaultPane;
            return result;
        }

        /// <summary>Converts axis values to a point of the chart control.</summary>
        public ControlCoordinates DiagramToPoint(double argument, double value)
        {
            var pane = Owner?.Pane;
            if (pane == null) return new ControlCoordinates { Visibility = ControlCoordinatesVisibility.Undefined };
            var p = pane.GeneralTransform(argument, value, CoordType.AxisXYScale);
            var point = new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
            // The pane is always the default pane here, whereas DevExpress maps the value into the
            // pane of the axes it belongs to.
            return new ControlCoordinates { Point = point, Pane = DefaultPane, Visibility = pane.Chart.Rect.Contains(point) ? ControlCoordinatesVisibility.Visible : ControlCoordinatesVisibility.Hidden };
        }

        public ControlCoordinates DiagramToPoint(DateTime argument, double value) => DiagramToPoint(new XDate(argument).XLDate, value);
        public ControlCoordinates DiagramToPoint(string argument, double value) => DiagramToPoint(Owner?.QualitativeIndex(argument) ?? 0, value);
    }

    public class XYDiagram : XYDiagram2D
    {
        public AxisX AxisX { get; } = new AxisX();
        public AxisY AxisY { get; } = new AxisY();
        public SecondaryAxisYCollection SecondaryAxesY { get; } = new SecondaryAxisYCollection();
        public bool Rotated { get; set; }
    }

    public class XYDiagram3D : Diagram
    {
    }

    public class SeriesPoint
    {
        public SeriesPoint() { }
        public SeriesPoint(object argument, params double[] values) { Argument = argument; Values = values; }
        public SeriesPoint(object argument, params object[] values) { Argument = argument; Values = values.Select(v => Range.ToDouble(v)).ToArray(); }
        public SeriesPoint(double argument, double value) : this((object)argument, new[] { value }) { }
        public SeriesPoint(DateTime argument, double value) : this((object)argument, new[] { value }) { }
        public SeriesPoint(string argument, double value) : this((object)argument, new[] { value }) { }

        public object Argument { get; set; }
        public double[] Values { get; set; } = new double[0];
        public double NumericalArgument => Range.ToDouble(Argument);
        public DateTime DateTimeArgument => Argument is DateTime d ? d : DateTime.MinValue;
        public object Tag { get; set; }
        public Color Color { get; set; } = Color.Empty;
        public bool IsEmpty { get; set; }
        public double Value => Values.Length > 0 ? Values[0] : double.NaN;
        public double UserValue => Value;
        public string ToolTipHint { get; set; }
        public string Annotations { get; set; }
        public object Clone() { var copy = (SeriesPoint)MemberwiseClone(); copy.Values = (double[])Values.Clone(); return copy; }
    }

    public class SeriesPointCollection : ChartCollection<SeriesPoint>
    {
        public void AddPoint(object argument, double value) => Add(new SeriesPoint(argument, value));
        public void AddPoint(double argument, double value) => Add(new SeriesPoint(argument, value));
        /// <summary>
        /// BeginUpdate does nothing in this stub, so every Add made before EndUpdate still calls
        /// ModelChanged at once; in DevExpress the collection holds back change notifications until
        /// EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { Owner?.ModelChanged(); }
    }

    public class SeriesLabelBase
    {
        public string TextPattern { get; set; }
        public bool Visible { get; set; }
        public Color TextColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public BarSeriesLabelPosition Position { get; set; }
        public int Angle { get; set; }
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; }
        public TextOrientation TextOrientation { get; set; }
    }

    public enum ResolveOverlappingMode { None, Default, HideOverlapped, JustifyAroundPoint, JustifyAllAroundPoint }

    public class PointSeriesLabel : SeriesLabelBase
    {
    }

    public class BarSeriesLabel : SeriesLabelBase
    {
    }

    public enum PieSeriesLabelPosition { Inside, Outside, TwoColumns, Radial, Tangent }

    public class PieSeriesLabel : SeriesLabelBase
    {
        public new PieSeriesLabelPosition Position { get; set; }
    }

    /// <summary>Gives the text of an axis label for a value on the axis.</summary>
    public interface IAxisLabelFormatter
    {
        string GetAxisLabelText(object axisValue);
    }

    public abstract class SeriesViewBase
    {
        public Color Color { get; set; } = Color.Empty;
        internal abstract ViewType ViewType { get; }
        public SeriesViewBase Clone() => (SeriesViewBase)MemberwiseClone();
    }

    public abstract class XYDiagramSeriesViewBase : SeriesViewBase
    {
        public AxisX AxisX { get; set; }
        public AxisY AxisY { get; set; }
        public XYDiagramPaneBase Pane { get; set; }
        public string AxisYName { get => AxisY?.Name; set => AxisY = value == null ? null : (Owner?.XY?.SecondaryAxesY.FirstOrDefault(a => a.Name == value) as AxisY ?? (value == Owner?.XY?.AxisY.Name ? Owner.XY.AxisY : AxisY)); }
        internal ChartControl Owner { get; set; }
    }

    public class PointSeriesView : XYDiagramSeriesViewBase
    {
        public MarkerOptions PointMarkerOptions { get; } = new MarkerOptions();
        internal override ViewType ViewType => ViewType.Point;
    }

    public class LineSeriesView : PointSeriesView
    {
        public LineStyle LineStyle { get; } = new LineStyle();
        public MarkerOptions LineMarkerOptions => PointMarkerOptions;
        public DefaultBoolean MarkerVisibility { get; set; } = DefaultBoolean.Default;
        public bool ColorEach { get; set; }
        internal override ViewType ViewType => ViewType.Line;
    }

    public class ScatterLineSeriesView : LineSeriesView
    {
        internal override ViewType ViewType => ViewType.ScatterLine;
    }

    public class SplineSeriesView : LineSeriesView
    {
        public int LineTensionPercent { get; set; } = 80;
        internal override ViewType ViewType => ViewType.Spline;
    }

    public class AreaSeriesView : LineSeriesView
    {
        public int Transparency { get; set; }
        internal override ViewType ViewType => ViewType.Area;
    }

    public class BarSeriesView : XYDiagramSeriesViewBase
    {
        public double BarWidth { get; set; } = 0.6;
        public bool ColorEach { get; set; }
        public FillStyle2D FillStyle { get; } = new FillStyle2D();
        internal override ViewType ViewType => ViewType.Bar;
    }

    public class SideBySideBarSeriesView : BarSeriesView
    {
    }

    public enum PieExplodeMode { None, All, MinValue, MaxValue, UsePoints, UseFilters, Others }

    public enum SeriesPointKey { Argument, Value_1, Value_2, Value_3, Value_4 }

    public enum DataFilterCondition { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }

    public class SeriesPointFilter
    {
        public SeriesPointFilter(SeriesPointKey key, DataFilterCondition condition, object value) { Key = key; Condition = condition; Value = value; }
        public SeriesPointKey Key { get; }
        public DataFilterCondition Condition { get; }
        public object Value { get; }

        internal bool Fits(SeriesPoint point)
        {
            object actual = Key == SeriesPointKey.Argument ? point.Argument : (object)((int)Key - 1 < point.Values.Length ? point.Values[(int)Key - 1] : double.NaN);
            int c = DevExpress.Data.Filtering.CriteriaOperator.IsNull(actual) ? -1 : new DevExpress.Data.Filtering.BinaryOperator(new DevExpress.Data.Filtering.OperandValue(actual), new DevExpress.Data.Filtering.OperandValue(Value), DevExpress.Data.Filtering.BinaryOperatorType.Greater).Fit(_ => null) ? 1
                : new DevExpress.Data.Filtering.BinaryOperator(new DevExpress.Data.Filtering.OperandValue(actual), new DevExpress.Data.Filtering.OperandValue(Value), DevExpress.Data.Filtering.BinaryOperatorType.Equal).Fit(_ => null) ? 0 : -1;
            switch (Condition)
            {
                case DataFilterCondition.Equal: return c == 0;
                case DataFilterCondition.NotEqual: return c != 0;
                case DataFilterCondition.GreaterThan: return c > 0;
                case DataFilterCondition.GreaterThanOrEqual: return c >= 0;
                case DataFilterCondition.LessThan: return c < 0;
                default: return c <= 0;
            }
        }
    }

    public class SeriesPointFilterCollection : List<SeriesPointFilter>
    {
    }

    public class PieSeriesView : SeriesViewBase
    {
        public SeriesPointFilterCollection ExplodedPointsFilters { get; } = new SeriesPointFilterCollection();
        public PieExplodeMode ExplodeMode { get; set; }
        public int ExplodedDistancePercentage { get; set; } = 10;
        public bool RuntimeExploding { get; set; }

        internal bool IsExploded(SeriesPoint point) => ExplodeMode == PieExplodeMode.All || (ExplodeMode == PieExplodeMode.UseFilters && ExplodedPointsFilters.Count > 0 && ExplodedPointsFilters.All(f => f.Fits(point)));
        internal override ViewType ViewType => ViewType.Pie;
    }

    public class ValueDataMemberCollection : List<string>
    {
        public void AddRange(params string[] members) => base.AddRange(members);
    }

    public class SeriesBase
    {
        internal ChartControl Owner { get; set; }
        public string Name { get; set; } = "";
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; } = "";
        public ValueDataMemberCollection ValueDataMembers { get; } = new ValueDataMemberCollection();
        public string ValueDataMembersSerializable { get => string.Join(";", ValueDataMembers); set { ValueDataMembers.Clear(); if (!string.IsNullOrEmpty(value)) ValueDataMembers.AddRange(value.Split(';')); } }
        public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;
        public ScaleType ValueScaleType { get; set; } = ScaleType.Numerical;
        public DefaultBoolean LabelsVisibility { get; set; } = DefaultBoolean.Default;
        public string LegendTextPattern { get; set; }
        public string LegendText { get; set; }
        public bool Visible { get; set; } = true;
        public bool ShowInLegend { get; set; } = true;
        public bool CheckedInLegend { get; set; } = true;
        public object Tag { get; set; }
        public string ToolTipPointPattern { get; set; }
        public SeriesLabelBase Label { get; set; } = new PointSeriesLabel();
    }

    /// <summary>A series: its points, or the rows of its data source with the argument and value members.</summary>
    public class Series : SeriesBase, IDisposable, ICloneable
    {
        private SeriesViewBase _view;

        public Series() : this("", ViewType.Line) { }
        public Series(string name, ViewType viewType) { Name = name; _view = CreateView(viewType); Points = new SeriesPointCollection(); if (_view is PieSeriesView) Label = new PieSeriesLabel(); }

        public SeriesPointCollection Points { get; }

        public SeriesViewBase View
        {
            get => _view;
            set { _view = value ?? CreateView(ViewType.Line); Owner?.ModelChanged(); }
        }

        public void ChangeView(ViewType viewType) => View = CreateView(viewType);

        public object Clone()
        {
            var copy = new Series(Name, _view.ViewType) { DataSource = DataSource, ArgumentDataMember = ArgumentDataMember, ArgumentScaleType = ArgumentScaleType, ValueScaleType = ValueScaleType, LabelsVisibility = LabelsVisibility, LegendTextPattern = LegendTextPattern, LegendText = LegendText, Visible = Visible, ShowInLegend = ShowInLegend, Tag = Tag, Label = Label };
            copy._view = _view.Clone();
            copy.ValueDataMembers.AddRange(ValueDataMembers);
            foreach (var point in Points) copy.Points.Add((SeriesPoint)point.Clone());
            return copy;
        }

        public void Dispose() { }

        internal static SeriesViewBase CreateView(ViewType type)
        {
            switch (type)
            {
                // Bubble gets a plain point view in this stub, whereas DevExpress creates a
                // BubbleSeriesView for it.
                case ViewType.Point: case ViewType.Bubble: return new PointSeriesView();
                case ViewType.ScatterLine: return new ScatterLineSeriesView();
                case ViewType.Spline: return new SplineSeriesView();
                                                // All area kinds share one AreaSeriesView here,
                                                // whereas DevExpress creates StackedAreaSeriesView,
                                                // SplineAreaSeriesView and StepAreaSeriesView for
                                                // the stacked, spline and step kinds.
                                                case ViewType.Area: case ViewType.StackedArea: case ViewType.SplineArea: case ViewType.StepArea: return new AreaSeriesView();
                // SideBySideStackedBar and RangeBar get a plain side-by-side bar view in this
                // stub, whereas DevExpress creates their own stacked-bar and range-bar views.
                case ViewType.Bar: case ViewType.SideBySideStackedBar: case ViewType.RangeBar: return new SideBySideBarSeriesView();
                                case ViewType.Pie: return new PieSeriesView();
                                // StackedBar, FullStackedBar, StepLine, SwiftPlot, Doughnut, Stock
                                // and CandleStick fall through to a plain LineSeriesView in this
                                // stub, whereas DevExpress creates a view of the matching kind for
                                // each, such as StackedBarSeriesView or DoughnutSeriesView.
                                default: return new LineSeriesView();
            }
        }

        internal void AttachPoints(ChartControl owner) { Owner = owner; Points.Owner = owner; }

        /// <summary>The points to draw: the data-bound rows when a data source and members are set, else the points.</summary>
        internal List<SeriesPoint> GetPoints(object chartDataSource)
        {
            var source = DataSource ?? chartDataSource;
            if (source == null || string.IsNullOrEmpty(ArgumentDataMember) || ValueDataMembers.Count == 0) return Points.ToList();
            var result = new List<SeriesPoint>();
            foreach (var row in Rows(source))
            {
                var argument = Field(row, ArgumentDataMember);
                if (argument == null || argument is DBNull) continue;
                var values = ValueDataMembers.Select(m => Range.ToDouble(Field(row, m))).ToArray();
                result.Add(new SeriesPoint(argument, values) { Tag = row });
            }
            return result;
        }

        private static IEnumerable Rows(object source)
        {
            switch (source)
            {
                case DataTable table: return table.DefaultView;
                case DataSet set: return set.Tables.Count > 0 ? set.Tables[0].DefaultView : (IEnumerable)new object[0];
                case IListSource listSource: return listSource.GetList();
                case IEnumerable list: return list;
                default: return new object[0];
            }
        }

        internal static object Field(object row, string member)
        {
            switch (row)
            {
                case DataRowView view: return view.Row.Table.Columns.Contains(member) ? view[member] : null;
                case DataRow dataRow: return dataRow.Table.Columns.Contains(member) ? dataRow[member] : null;
                case IDictionary dictionary: return dictionary.Contains(member) ? dictionary[member] : null;
            }
            return TypeDescriptor.GetProperties(row).Find(member, true)?.GetValue(row);
        }
    }

    public class SeriesCollection : ChartCollection<Series>
    {
        public Series this[string name] => this.FirstOrDefault(s => s.Name == name);

        protected override void InsertItem(int index, Series item) { item.AttachPoints(Owner); if (item.View is XYDiagramSeriesViewBase v) v.Owner = Owner; base.InsertItem(index, item); }
    }

    public class ChartOptionsPrint
    {
        public Printing.PrintSizeMode SizeMode { get; set; }
    }

    public class ChartHitInfo
    {
        public bool InLegend { get; internal set; }
        public bool InSeries => Series != null;
        public bool InSeriesPoint => SeriesPoint != null;
        public bool InDiagram { get; internal set; }
        public bool InChartTitle { get; internal set; }
        public bool InAxis { get; internal set; }
        public Series Series { get; internal set; }
        public SeriesPoint SeriesPoint { get; internal set; }
        public object HitObject => (object)SeriesPoint ?? Series;
        public Point HitPoint { get; internal set; }
        public AxisBase Axis { get; internal set; }
        public Diagram Diagram { get; internal set; }
    }

    public class DrawOptions
    {
        public Color Color { get; set; }
        public Color Color2 { get; set; }
        public DrawOptions Clone() => (DrawOptions)MemberwiseClone();
    }

    public class PointDrawOptions : DrawOptions
    {
        public MarkerOptions Marker { get; } = new MarkerOptions();
    }

    public class LineDrawOptions : PointDrawOptions
    {
        public LineStyle LineStyle { get; } = new LineStyle();
    }

    public class BarDrawOptions : DrawOptions
    {
    }

    public class PieDrawOptions : DrawOptions
    {
    }

    public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(Series series, SeriesPoint point, DrawOptions seriesDrawOptions, DrawOptions legendDrawOptions)
        { Series = series; SeriesPoint = point; SeriesDrawOptions = seriesDrawOptions; LegendDrawOptions = legendDrawOptions; }
        public Series Series { get; }
        public SeriesPoint SeriesPoint { get; }
        public DrawOptions SeriesDrawOptions { get; }
        public DrawOptions LegendDrawOptions { get; }
        public string LabelText { get; set; }
        public string LegendText { get; set; }
        public bool DisableDrawing { get; set; }
        public bool LegendMarkerVisible { get; set; } = true;
    }

    public delegate void CustomDrawSeriesEventHandler(object sender, CustomDrawSeriesEventArgs e);

    public class CustomDrawSeriesEventArgs : EventArgs
    {
        public CustomDrawSeriesEventArgs(Series series, DrawOptions options) { Series = series; SeriesDrawOptions = options; LegendDrawOptions = options; }
        public Series Series { get; }
        public DrawOptions SeriesDrawOptions { get; }
        public DrawOptions LegendDrawOptions { get; }
        public string LegendText { get; set; }
    }

    public class AxisLabelItem
    {
        public string Text { get; set; }
        public object AxisValue { get; internal set; }
        public double AxisValueInternal { get; internal set; }
        public AxisBase Axis { get; internal set; }
        public Color TextColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public bool TextVisible { get; set; } = true;
    }

    public delegate void CustomDrawAxisLabelEventHandler(object sender, CustomDrawAxisLabelEventArgs e);

    public class CustomDrawAxisLabelEventArgs : EventArgs
    {
        public CustomDrawAxisLabelEventArgs(AxisLabelItem item) { Item = item; }
        public AxisLabelItem Item { get; }
    }

    public delegate void ObjectHotTrackedEventHandler(object sender, HotTrackEventArgs e);

    public class HotTrackEventArgs : EventArgs
    {
        public HotTrackEventArgs(object obj, ChartHitInfo hitInfo) { Object = obj; HitInfo = hitInfo; }
        public object Object { get; }
        public object AdditionalObject => HitInfo?.SeriesPoint;
        public ChartHitInfo HitInfo { get; }
        public bool Cancel { get; set; }
    }

    public class CrosshairOptions
    {
        public bool ShowArgumentLine { get; set; }
        public bool ShowValueLine { get; set; }
        public bool ShowOnlyInFocusedPane { get; set; }
        public bool ShowArgumentLabels { get; set; }
        public bool ShowValueLabels { get; set; }
    }
}
