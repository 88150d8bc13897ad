// Stands in for DevExpress.XtraReports (a report renderer, DevExpress, not served): a plain stand-in that holds the
// report's bands and controls so that the report code runs; it draws nothing beyond a simple list of the texts.
using System.ComponentModel;
using System.Drawing;
using DevExpress.Drawing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public enum PageBreak { None, BeforeBand, BeforeBandExceptFirstEntry, AfterBand, AfterBandExceptLastEntry }

    public class StylePriority
    {
        public bool UseBackColor { get; set; } = true;
        public bool UseBorderColor { get; set; } = true;
        public bool UseBorders { get; set; } = true;
        public bool UseBorderWidth { get; set; } = true;
        public bool UseFont { get; set; } = true;
        public bool UseForeColor { get; set; } = true;
        public bool UsePadding { get; set; } = true;
        public bool UseTextAlignment { get; set; } = true;
    }

    public class ExpressionBinding
    {
        public ExpressionBinding() { }
        public ExpressionBinding(string propertyName, string expression) : this("BeforePrint", propertyName, expression) { }
        public ExpressionBinding(string eventName, string propertyName, string expression) { EventName = eventName; PropertyName = propertyName; Expression = expression; }
        public string EventName { get; set; }
        public string PropertyName { get; set; }
        public string Expression { get; set; }
    }

    public class ExpressionBindingCollection : List<ExpressionBinding>
    {
        public void AddRange(ExpressionBinding[] bindings) => base.AddRange(bindings);
    }

    public class XRControlCollection : List<XRControl>
    {
        public void AddRange(XRControl[] controls) => base.AddRange(controls);
    }

    public class XRControl : Component, ISupportInitialize
    {
        public virtual void BeginInit() { }
        public virtual void EndInit() { }

        public string Name { get; set; }
        public virtual string Text { get; set; }
        public PointFloat LocationFloat { get; set; }
        public SizeF SizeF { get; set; }
        public Point Location { get => new Point((int)LocationFloat.X, (int)LocationFloat.Y); set => LocationFloat = new PointFloat(value.X, value.Y); }
        public Size Size { get => Size.Round(SizeF); set => SizeF = value; }
        public float HeightF { get => SizeF.Height; set => SizeF = new SizeF(SizeF.Width, value); }
        public float WidthF { get => SizeF.Width; set => SizeF = new SizeF(value, SizeF.Height); }
        public Color BackColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Empty;
        public float BorderWidth { get; set; } = 1;
        public BorderSide Borders { get; set; }
        public DXFont Font { get; set; }
        public PaddingInfo Padding { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public string TextFormatString { get; set; }
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; } = true;
        public bool CanGrow { get; set; } = true;
        public bool CanShrink { get; set; }
        public bool AutoWidth { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool AutoSize { get; set; }
        public int TabIndex { get; set; }
        public object Tag { get; set; }
        public StylePriority StylePriority { get; } = new StylePriority();
        public ExpressionBindingCollection ExpressionBindings { get; } = new ExpressionBindingCollection();
        public XRControlCollection Controls { get; } = new XRControlCollection();
        public event EventHandler BeforePrint;

        internal virtual IEnumerable<string> Texts()
        {
            BeforePrint?.Invoke(this, EventArgs.Empty);
            if (Visible && !string.IsNullOrEmpty(Text)) yield return Text;
            foreach (var child in Controls) foreach (var text in child.Texts()) yield return text;
        }
    }

    public class XRLabel : XRControl
    {
    }

    public class XRTableCell : XRLabel
    {
        public double Weight { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
    }

    public class XRTableCellCollection : List<XRTableCell>
    {
        public void AddRange(XRTableCell[] cells) => base.AddRange(cells);
    }

    public class XRTableRow : XRControl
    {
        public double Weight { get; set; } = 1;
        public XRTableCellCollection Cells { get; } = new XRTableCellCollection();

        internal override IEnumerable<string> Texts()
        {
            yield return string.Join("    ", Cells.Where(c => c.Visible).Select(c => c.Text ?? ""));
        }
    }

    public class XRTableRowCollection : List<XRTableRow>
    {
        public void AddRange(XRTableRow[] rows) => base.AddRange(rows);
    }

    public class XRTable : XRControl
    {
        public XRTableRowCollection Rows { get; } = new XRTableRowCollection();

        internal override IEnumerable<string> Texts() => Rows.SelectMany(r => r.Texts());
    }

    public class XRPictureBox : XRControl
    {
        public ImageSizeMode Sizing { get; set; }
        public string ImageUrl { get; set; }
        public Image Image { get; set; }
        public object ImageSource { get; set; }
    }

    public class XRChart : XRControl
    {
        public XtraCharts.Series[] SeriesSerializable { get => Series.ToArray(); set { Series.Clear(); if (value != null) Series.AddRange(value); } }
        public List<XtraCharts.Series> Series { get; } = new List<XtraCharts.Series>();
        public List<XtraCharts.ChartTitle> Titles { get; } = new List<XtraCharts.ChartTitle>();
        public XtraCharts.Diagram Diagram { get; set; }
        public XtraCharts.Legend Legend { get; } = new XtraCharts.Legend();
        public object DataSource { get; set; }
    }

    public class Band : XRControl
    {
        public PageBreak PageBreak { get; set; }
    }

    public class TopMarginBand : Band { }
    public class BottomMarginBand : Band { }
    public class DetailBand : Band { }
    public class PageFooterBand : Band { }
    public class BandCollection : List<Band>
    {
        public void AddRange(Band[] bands) => base.AddRange(bands);
    }

    /// <summary>A report: bands of controls; exporting writes the texts of its bands as a simple PDF page.</summary>
    public class XtraReport : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public BandCollection Bands { get; } = new BandCollection();
        public DXMargins Margins { get; set; }
        public int PageWidth { get; set; } = 850;
        public int PageHeight { get; set; } = 1100;
        public bool Landscape { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public string Version { get; set; }
        public DXFont Font { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
        public void CreateDocument() { }

        public void ExportToPdf(string path) => ExportToPdf(path, null);

        public void ExportToPdf(string path, PdfExportOptions options)
        {
            var lines = Bands.SelectMany(b => b.Texts()).ToList();
            var pages = new List<Image>();
            const int linesPerPage = 60;
            for (int start = 0; start == 0 || start < lines.Count; start += linesPerPage)
            {
                var bitmap = new Bitmap(PageWidth, PageHeight);
                using (var g = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, 10f))
                {
                    g.Clear(Color.White);
                    float y = 40;
                    foreach (var line in lines.Skip(start).Take(linesPerPage)) { g.DrawString(line, font, Brushes.Black, 40, y); y += 17; }
                }
                pages.Add(bitmap);
            }
            PdfImageWriter.Write(path, pages);
            foreach (var page in pages) page.Dispose();
        }
    }
}

