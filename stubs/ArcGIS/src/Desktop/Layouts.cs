// Stand-in for the ArcGIS Pro layout API (ArcGIS.Desktop.Layouts): layouts with their page,
// map frames, text, pictures and map surrounds kept as plain elements. Export needs the host's
// renderer, which is not here: every export fails and says so.
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Layouts
{
    public enum TextType { PointText, LineText, RectangleParagraph, PolygonParagraph, CircleParagraph, EllipseParagraph, SplinedText }
    public enum ExportPages { All, Current, Custom, SelectedIndexFeatures }
    public enum ExportFileOptions { ExportAsSinglePDF, ExportMultiplePDFFiles, ExportMultipleNames }

    public interface IElementContainer { }

    public sealed class LayoutProjectItem : Item
    {
        internal LayoutProjectItem(Layout layout) : base(layout.Name, layout.URI, "Layout") => Layout = layout;
        private Layout Layout { get; }
        public Layout GetLayout() => Layout;
    }

    public sealed class Layout : IElementContainer
    {
        private readonly List<Element> _elements = new();
        private CIMPage _page;
        internal Layout(CIMPage page) { _page = page; URI = "CIMPATH=layout/" + Guid.NewGuid().ToString("N") + ".xml"; }
        public string Name { get; private set; } = "Layout";
        public string URI { get; }
        public MapSeries? MapSeries { get; private set; }
        public void SetName(string name) { Name = name; if (Project.Current.GetItems<LayoutProjectItem>().FirstOrDefault(item => item.GetLayout() == this) is { } item) item.Name = name; }
        public CIMPage GetPage() => (CIMPage)CIMObject.Clone(_page);
        public void SetPage(CIMPage page) => _page = (CIMPage)CIMObject.Clone(page);
        public void SetMapSeries(MapSeries? series) => MapSeries = series;
        public IReadOnlyList<Element> GetElements() => _elements.ToList();
        public IReadOnlyList<Element> GetElementsAsFlattenedList() => _elements.ToList();
        public Element? FindElement(string name) => _elements.FirstOrDefault(element => element.Name == name);
        internal void Add(Element element) => _elements.Insert(0, element);
        public void DeleteElement(Element element) { if (!_elements.Remove(element)) throw new ArgumentException("The element is not in this layout."); }
        public void DeleteElements(IEnumerable<Element> elements) { foreach (var element in elements.ToList()) DeleteElement(element); }

        public void Export(ExportFormat format) => throw new NotSupportedException($"Exporting {Name} to {format.OutputFileName} needs the ArcGIS Pro renderer, which is not available in this stand-in.");
        public void Export(ExportFormat format, MapSeriesExportOptions options) => Export(format);
    }

    public sealed class MapSeries
    {
        public bool Enabled { get; set; } = true;
        public int PageCount { get; set; }
        public string CurrentPageNumber { get; set; } = "1";
    }

    public abstract class Element
    {
        internal Element(IElementContainer container, CIMElement definition) { Container = container; Definition = definition; }
        internal CIMElement Definition;
        internal IElementContainer Container { get; }
        private Envelope Frame => Definition.Frame ?? EnvelopeBuilderEx.CreateEnvelope(0, 0, 0, 0);
        public string Name => Definition.Name ?? "";
        public bool IsVisible => Definition.Visible;
        public double GetX() => Frame.XMin;
        public double GetY() => Frame.YMin;
        public double GetWidth() => Frame.Width;
        public double GetHeight() => Frame.Height;
        public Envelope GetBounds() => Frame;
        public void SetX(double x) => Definition.Frame = EnvelopeBuilderEx.CreateEnvelope(x, Frame.YMin, x + Frame.Width, Frame.YMax);
        public void SetY(double y) => Definition.Frame = EnvelopeBuilderEx.CreateEnvelope(Frame.XMin, y, Frame.XMax, y + Frame.Height);
        public void SetWidth(double width) => Definition.Frame = EnvelopeBuilderEx.CreateEnvelope(Frame.XMin, Frame.YMin, Frame.XMin + width, Frame.YMax);
        public void SetHeight(double height) => Definition.Frame = EnvelopeBuilderEx.CreateEnvelope(Frame.XMin, Frame.YMin, Frame.XMax, Frame.YMin + height);
        public void SetVisible(bool visible) => Definition.Visible = visible;
        public void SetName(string name) => Definition.Name = name;
        public CIMElement GetDefinition() => (CIMElement)CIMObject.Clone(Definition);
        public void SetDefinition(CIMElement definition) => Definition = (CIMElement)CIMObject.Clone(definition);
    }

    public sealed class MapFrame : Element
    {
        internal MapFrame(Layout layout, Envelope box, Map map, string name) : base(layout, new CIMMapFrame { Name = name, Frame = box, MapURI = map.URI })
        {
            Map = map;
            Camera = new Camera { X = 0, Y = 0, Scale = 1, SpatialReference = map.SpatialReference };
        }
        public Map Map { get; private set; }
        public Camera Camera { get; private set; }
        public void SetMap(Map map) { Map = map; ((CIMMapFrame)Definition).MapURI = map.URI; }
        public void SetCamera(Camera camera) => Camera = new Camera { X = camera.X, Y = camera.Y, Z = camera.Z, Scale = camera.Scale, Heading = camera.Heading, Pitch = camera.Pitch, SpatialReference = camera.SpatialReference ?? Map.SpatialReference };

        /// <summary>Centres the frame on the envelope at the scale that fits its width into the frame.</summary>
        public void SetCamera(Envelope envelope)
        {
            var extent = envelope.SpatialReference is not null && !envelope.SpatialReference.IsEqual(Map.SpatialReference) ? GeometryEngine.Instance.Project(envelope, Map.SpatialReference).Extent : envelope;
            var pageWidth = GetWidth() * LinearUnit.Inches.MetersPerUnit;
            SetCamera(new Camera { X = extent.Center.X, Y = extent.Center.Y, Scale = pageWidth > 0 ? extent.Width / pageWidth : 1, SpatialReference = Map.SpatialReference });
        }
        /// <summary>
        /// selectedOnly is ignored here, so the frame always fits the layer's whole extent; in
        /// ArcGIS Pro, true zooms to the selected features only.
        /// </summary>
        public void SetCamera(Layer layer, bool selectedOnly) => SetCamera(layer.Extent ?? throw new InvalidOperationException($"{layer.Name} has no extent."));
        public Envelope GetViewExtent()
        {
            var half = Camera.Scale * GetWidth() * LinearUnit.Inches.MetersPerUnit / 2; var halfHeight = Camera.Scale * GetHeight() * LinearUnit.Inches.MetersPerUnit / 2;
            return EnvelopeBuilderEx.CreateEnvelope(Camera.X - half, Camera.Y - halfHeight, Camera.X + half, Camera.Y + halfHeight, Map.SpatialReference);
        }
    }

    public class GraphicElement : Element
    {
        internal GraphicElement(IElementContainer container, CIMGraphic graphic, string name, Envelope frame) : base(container, new CIMGraphicElement { Name = name, Graphic = graphic, Frame = frame }) { }
        public CIMGraphic GetGraphic() => (CIMGraphic)CIMObject.Clone(((CIMGraphicElement)Definition).Graphic!);
        public void SetGraphic(CIMGraphic graphic) => ((CIMGraphicElement)Definition).Graphic = (CIMGraphic)CIMObject.Clone(graphic);
    }
    public sealed class TextElement : GraphicElement
    {
        internal TextElement(IElementContainer container, CIMTextGraphic graphic, string name, Envelope frame) : base(container, graphic, name, frame) { }
        public string Text => (GetGraphic() as CIMTextGraphic)?.Text ?? "";
    }
    public sealed class PictureElement : GraphicElement
    {
        internal PictureElement(IElementContainer container, CIMPictureGraphic graphic, string name, Envelope frame) : base(container, graphic, name, frame) { }
        public string SourcePath => (GetGraphic() as CIMPictureGraphic)?.SourceURL ?? "";
    }

    public abstract class MapSurround : Element
    {
        internal MapSurround(Layout layout, CIMMapSurround definition) : base(layout, definition) { }
        public string MapFrameName => ((CIMMapSurround)Definition).MapFrame ?? "";
    }
    public sealed class Legend : MapSurround { internal Legend(Layout layout, CIMLegend definition) : base(layout, definition) { } }
    public sealed class ScaleBar : MapSurround { internal ScaleBar(Layout layout, CIMScaleBar definition) : base(layout, definition) { } }
    public sealed class NorthArrow : MapSurround { internal NorthArrow(Layout layout, CIMMarkerNorthArrow definition) : base(layout, definition) { } }

    public abstract class MapSurroundInfo
    {
        public string? MapFrameName { get; set; }
    }
    public sealed class LegendInfo : MapSurroundInfo { public LegendStyleItem? LegendStyleItem { get; set; } }
    public sealed class ScaleBarInfo : MapSurroundInfo { public ScaleBarStyleItem? ScaleBarStyleItem { get; set; } }
    public sealed class NorthArrowInfo : MapSurroundInfo { public NorthArrowStyleItem? NorthArrowStyleItem { get; set; } }
    public sealed class ElementInfo { public double Rotation { get; set; } }

    public abstract class ExportFormat
    {
        public string OutputFileName { get; set; } = "";
        public double Resolution { get; set; } = 96;
        public double Height { get; set; }
        public double Width { get; set; }
        public bool ValidateOutputFilePath() => Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(OutputFileName)));
    }
    public sealed class PDFFormat : ExportFormat { }
    public sealed class PNGFormat : ExportFormat { }
    public sealed class JPEGFormat : ExportFormat { }
    public sealed class TIFFFormat : ExportFormat { }
    public sealed class SVGFormat : ExportFormat { }

    public sealed class MapSeriesExportOptions
    {
        public ExportPages ExportPages { get; set; }
        public string? CustomPages { get; set; }
        public ExportFileOptions ExportFileOptions { get; set; }
    }

    public sealed class LayoutFactory
    {
        public static LayoutFactory Instance { get; } = new();
        /// <summary>Creates a layout and adds it to the open project.</summary>
        public Layout CreateLayout(CIMPage page)
        {
            if (page.Width <= 0 || page.Height <= 0) throw new ArgumentException("The page needs a positive width and height.");
            var layout = new Layout(page);
            Project.Current.AddItem(new LayoutProjectItem(layout));
            return layout;
        }
        public Layout CreateLayout(double width, double height, LinearUnit units) => CreateLayout(new CIMPage { Width = width, Height = height, Units = units });
    }

    public sealed class ElementFactory
    {
        public static ElementFactory Instance { get; } = new();

        private static T Add<T>(IElementContainer container, T element) where T : Element
        {
            if (container is Layout layout) layout.Add(element);
            else if (container is GraphicsLayer layer && element is GraphicElement graphic) layer.Add(graphic.GetGraphic());
            else throw new ArgumentException("The container does not hold elements of this kind.");
            return element;
        }

        private static Layout LayoutOf(IElementContainer container) => container as Layout ?? throw new ArgumentException("A layout is required.");

        /// <summary>
        /// Every factory method in this stub ignores the select flag and the ElementInfo, so a new
        /// element is never selected and gets no rotation. ArcGIS Pro selects the element when
        /// select is true and applies the rotation.
        /// </summary>
        public MapFrame CreateMapFrameElement(IElementContainer container, Envelope box, Map map, string? name = null, bool select = false) =>
            Add(container, new MapFrame(LayoutOf(container), box, map, name ?? "Map Frame"));

        /// <summary>
        /// The TextType is ignored: the geometry always becomes the text's shape and its extent
        /// becomes the frame. In ArcGIS Pro the type chooses point, line or paragraph text.
        /// </summary>
        public GraphicElement CreateTextGraphicElement(IElementContainer container, TextType type, Geometry geometry, CIMTextSymbol? symbol = null, string text = "Text", string? name = null, bool select = false, ElementInfo? info = null) =>
            Add(container, new TextElement(container, new CIMTextGraphic { Text = text, Shape = geometry, Symbol = (symbol ?? SymbolFactory.Instance.ConstructTextSymbol(ColorFactory.Instance.BlackRGB, 10)).MakeSymbolReference() }, name ?? "Text", geometry.Extent));

        public MapSurround CreateMapSurroundElement(IElementContainer container, Envelope box, MapSurroundInfo info, string? name = null, bool select = false, ElementInfo? elementInfo = null)
        {
            var layout = LayoutOf(container);
            if (layout.GetElementsAsFlattenedList().OfType<MapFrame>().All(frame => frame.Name != info.MapFrameName)) throw new ArgumentException("No map frame named " + info.MapFrameName);
            // The style items in the info are ignored, so a surround takes nothing from a style.
            // Any info that is not a legend or scale bar yields a north arrow.
            MapSurround surround = info switch
            {
                LegendInfo => new Legend(layout, new CIMLegend { Name = name ?? "Legend", Frame = box, MapFrame = info.MapFrameName }),
                ScaleBarInfo => new ScaleBar(layout, new CIMScaleBar { Name = name ?? "Scale Bar", Frame = box, MapFrame = info.MapFrameName }),
                _ => new NorthArrow(layout, new CIMMarkerNorthArrow { Name = name ?? "North Arrow", Frame = box, MapFrame = info.MapFrameName })
            };
            return Add(container, surround);
        }

        public GraphicElement CreatePictureGraphicElement(IElementContainer container, Envelope box, string url, string? name = null, bool select = false, ElementInfo? info = null) =>
            Add(container, new PictureElement(container, new CIMPictureGraphic { SourceURL = url, Box = box }, name ?? "Picture", box));

        public GraphicElement CreateGraphicElement(IElementContainer container, CIMGraphic graphic, string? name = null, bool select = false, ElementInfo? info = null) =>
            Add(container, new GraphicElement(container, graphic, name ?? "Graphic", GraphicFactory.Instance.GetGeometry(graphic)?.Extent ?? EnvelopeBuilderEx.CreateEnvelope(0, 0, 0, 0)));
    }
}
