/*
 * Drives each layout command through the bridge, then checks the resulting layout objects in the
 * current project directly instead of trusting the reply. CreateLayout and AddFrame chain
 * commands: create_layout returns a layoutRef, and add_map_frame takes it with the host's map ref
 * and returns an elementRef for later commands. Layout looks the layout up by name among project
 * items. Failures are checked by error code: invalidArguments for bad units, formats, patches or
 * styles; removedTarget for a deleted layout; conflictingTargets for a frame from another layout;
 * ambiguousNativeSelector for duplicate frame names. Rendering commands report failed on this
 * host.
 */
using System.Text.Json;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using Xunit;

namespace CyneTra.ArcGISNative.Tests;

/// <summary>The layout and export commands, each run through the bridge on the stand-in host.</summary>
public sealed class BridgeLayoutCommandTests : IDisposable
{
    private readonly BridgeTestHost _host = new();
    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Shared placement for frames and surrounds: x 1, y 2, width 3, height 4. These are read back
    /// through GetX, GetY, GetWidth and GetHeight.
    /// </summary>
    private static readonly object Box = new { x = 1, y = 2, width = 3, height = 4 };

    /// <summary>
    /// Sends no units for the 11 by 8.5 page. The test expects inches as the default.
    /// </summary>
    private string CreateLayout(string name = "Sheet") =>
        _host.Succeed("create_layout", new { name, width = 11, height = 8.5 }).GetProperty("layoutRef").GetString()!;

    private string AddFrame(string layoutRef, string name = "Main") =>
        _host.Succeed("add_map_frame", new { layoutRef, mapRef = _host.MapRef(), name, box = Box }).GetProperty("elementRef").GetString()!;

    /// <summary>
    /// Single throws if two layouts share a name, so each layout a test creates needs a distinct
    /// name.
    /// </summary>
    private Layout Layout(string name = "Sheet") => Project.Current.GetItems<LayoutProjectItem>().Single(item => item.Name == name).GetLayout();

    [Fact]
    public void CreateLayoutAddsAProjectLayoutWithItsPage()
    {
        CreateLayout();
        var page = Layout().GetPage();
        Assert.Equal((11.0, 8.5, "Inches"), (page.Width, page.Height, page.Units.Name));
        // An unknown unit name is refused.
        Assert.Equal("invalidArguments", _host.Invoke("create_layout", new { name = "Bad", width = 1, height = 1, units = "furlongs" }).BridgeError!.Code);
    }

    [Fact]
    public void ListLayoutsDescribesEachPage()
    {
        CreateLayout();
        var item = _host.Succeed("list_layouts", new { }).GetProperty("items").EnumerateArray().Single();
        Assert.Equal("Sheet", item.GetProperty("name").GetString());
        Assert.Equal(8.5, item.GetProperty("pageHeight").GetDouble());
    }

    [Fact]
    public void GetLayoutInfoPagesTheElements()
    {
        var layoutRef = CreateLayout();
        AddFrame(layoutRef);
        var info = _host.Succeed("get_layout_info", new { layoutRef });
        var element = info.GetProperty("elements").GetProperty("items").EnumerateArray().Single();
        Assert.Equal("MapFrame", element.GetProperty("type").GetString());
        Assert.Equal(3, element.GetProperty("width").GetDouble());
        // A layout with no map series reports null for it.
        Assert.Equal(JsonValueKind.Null, info.GetProperty("mapSeries").ValueKind);
    }

    [Fact]
    public void DeleteLayoutRemovesTheProjectItemAndItsReferences()
    {
        var layoutRef = CreateLayout();
        Assert.True(_host.Succeed("delete_layout", new { layoutRef }).GetBoolean());
        Assert.Empty(Project.Current.GetItems<LayoutProjectItem>());
        // The old ref still resolves after deletion, but reports removedTarget rather than
        // unknownReference.
        Assert.Equal("removedTarget", _host.Invoke("get_layout_info", new { layoutRef }).BridgeError!.Code);
    }

    [Fact]
    public void AddMapFrameShowsTheMapInTheBox()
    {
        AddFrame(CreateLayout());
        var frame = (MapFrame)Layout().FindElement("Main")!;
        Assert.Same(_host.Map, frame.Map);
        Assert.Equal((1.0, 2.0, 3.0, 4.0), (frame.GetX(), frame.GetY(), frame.GetWidth(), frame.GetHeight()));
    }

    [Fact]
    public void SetMapFrameExtentAppliesTheScaleLast()
    {
        var frameRef = AddFrame(CreateLayout());
        // The extent 0..100 by 0..50 centres the camera at (50, 25). The scale must be applied
        // after the extent so the camera keeps 2500 rather than a scale derived from the extent.
        _host.Succeed("set_map_frame_extent", new { frameRef, extent = new { xmin = 0, ymin = 0, xmax = 100, ymax = 50 }, scale = 2500 });
        var camera = ((MapFrame)Layout().FindElement("Main")!).Camera;
        Assert.Equal((50.0, 25.0, 2500.0), (camera.X, camera.Y, camera.Scale));
    }

    [Fact]
    public void AddLayoutTextPlacesPointText()
    {
        _host.Succeed("add_layout_text", new { layoutRef = CreateLayout(), name = "Title", text = "Water network", x = 5, y = 8, bold = true });
        var text = (TextElement)Layout().FindElement("Title")!;
        Assert.Equal("Water network", text.Text);
        // bold = true shows up as the font style name Bold on the element's text symbol.
        Assert.Equal("Bold", ((CIMTextSymbol)text.GetGraphic().Symbol!.Symbol!).FontStyleName);
    }

    [Fact]
    public void AddLayoutLegendLinksTheFrameOfTheSameLayout()
    {
        var layoutRef = CreateLayout();
        var frameRef = AddFrame(layoutRef);
        _host.Succeed("add_layout_legend", new { layoutRef, frameRef, name = "Legend", box = Box });
        Assert.Equal("Main", ((Legend)Layout().FindElement("Legend")!).MapFrameName);
        var other = CreateLayout("Other");
        // The frame belongs to the first layout, so a legend on the other layout cannot link to
        // it.
        Assert.Equal("conflictingTargets", _host.Invoke("add_layout_legend", new { layoutRef = other, frameRef, name = "Legend", box = Box }).BridgeError!.Code);
    }

    [Fact]
    public void AddLayoutScaleBarRejectsADuplicateFrameName()
    {
        var layoutRef = CreateLayout();
        var frameRef = AddFrame(layoutRef);
        _host.Succeed("add_layout_scale_bar", new { layoutRef, frameRef, name = "Scale", box = Box });
        Assert.IsType<ScaleBar>(Layout().FindElement("Scale"));
        // A second frame gets the default name Main, so the frame name no longer picks out one
        // element and the scale bar is refused.
        AddFrame(layoutRef);
        Assert.Equal("ambiguousNativeSelector", _host.Invoke("add_layout_scale_bar", new { layoutRef, frameRef, name = "Scale 2", box = Box }).BridgeError!.Code);
    }

    [Fact]
    public void AddLayoutNorthArrowTakesAMatchingStyleOnly()
    {
        var style = Project.Current.AddStyle("Surrounds");
        style.AddItem(new NorthArrowStyleItem("Compass"));
        style.AddItem(new LegendStyleItem("Plain legend"));
        // Maps each listed style item's name to its styleRef so the tests can choose a style by
        // name.
        var styles = _host.Succeed("list_layout_styles", new { }).GetProperty("items").EnumerateArray().ToDictionary(item => item.GetProperty("name").GetString()!, item => item.GetProperty("styleRef").GetString());
        var layoutRef = CreateLayout();
        var frameRef = AddFrame(layoutRef);
        _host.Succeed("add_layout_north_arrow", new { layoutRef, frameRef, name = "North", box = Box, styleRef = styles["Compass"] });
        Assert.IsType<NorthArrow>(Layout().FindElement("North"));
        // A legend style item passed for a north arrow is refused.
        Assert.Equal("invalidArguments", _host.Invoke("add_layout_north_arrow", new { layoutRef, frameRef, name = "North 2", box = Box, styleRef = styles["Plain legend"] }).BridgeError!.Code);
    }

    [Fact]
    public void ListLayoutStylesListsLegendsScaleBarsAndNorthArrows()
    {
        var style = Project.Current.AddStyle("Surrounds");
        style.AddItem(new ScaleBarStyleItem("Line bar"));
        style.AddItem(new ColorRampStyleItem("Ramp", new CIMLinearContinuousColorRamp()));
        // The colour ramp item is not listed, leaving only the scale bar item.
        var item = _host.Succeed("list_layout_styles", new { }).GetProperty("items").EnumerateArray().Single();
        Assert.Equal(("Line bar", "ScaleBarStyleItem", "Surrounds"), (item.GetProperty("name").GetString(), item.GetProperty("type").GetString(), item.GetProperty("styleName").GetString()));
    }

    [Fact]
    public void AddLayoutPictureKeepsTheImagePath()
    {
        _host.Succeed("add_layout_picture", new { layoutRef = CreateLayout(), name = "Logo", path = "/data/logo.png", box = Box });
        Assert.Equal("/data/logo.png", ((PictureElement)Layout().FindElement("Logo")!).SourcePath);
    }

    [Fact]
    public void SetLayoutElementPatchesOnlyWhatIsGiven()
    {
        var layoutRef = CreateLayout();
        var text = _host.Succeed("add_layout_text", new { layoutRef, name = "Title", text = "Old", x = 5, y = 8 }).GetProperty("elementRef").GetString();
        // The patch sets text, x and visibility but not y, so y must keep its value of 8.
        _host.Succeed("set_layout_element", new { elementRef = text, patch = new { text = "New", x = 2.5, visible = false } });
        var element = (TextElement)Layout().FindElement("Title")!;
        Assert.Equal(("New", 2.5, 8.0, false), (element.Text, element.GetX(), element.GetY(), element.IsVisible));
        var frame = AddFrame(layoutRef);
        // Text does not apply to a map frame, so the whole patch is refused. The frame's x stays
        // 1, showing x = 9 was not applied either.
        Assert.Equal("invalidArguments", _host.Invoke("set_layout_element", new { elementRef = frame, patch = new { text = "x", x = 9 } }).BridgeError!.Code);
        Assert.Equal(1, Layout().FindElement("Main")!.GetX());
    }

    [Fact]
    public void DeleteLayoutElementRemovesIt()
    {
        var layoutRef = CreateLayout();
        _host.Succeed("delete_layout_element", new { elementRef = AddFrame(layoutRef) });
        // Deleting the only element leaves the layout with no elements.
        Assert.Empty(Layout().GetElementsAsFlattenedList());
    }

    [Fact]
    public void ExportLayoutFailsWithoutTheRendererAndRejectsUnknownFormats()
    {
        var layoutRef = CreateLayout();
        var result = _host.Invoke("export_layout", new { layoutRef, path = Path.Combine(_host.Folder, "sheet.pdf") });
        Assert.Equal("failed", result.Outcome);
        // The failure result mentions the renderer.
        Assert.Contains("renderer", JsonSerializer.Serialize(result.Result));
        // A .docx path is refused as an unknown export format.
        Assert.Equal("invalidArguments", _host.Invoke("export_layout", new { layoutRef, path = "sheet.docx" }).BridgeError!.Code);
    }

    [Fact]
    public void ExportMapSeriesRemovesTheSharedGraphicsLayerAfterwards()
    {
        var layoutRef = CreateLayout();
        AddFrame(layoutRef);
        // Records one point graphic as shared map graphics. After the failed export the map must
        // hold only Pipes again, so no graphics layer from the export remains.
        SharedMapGraphics.Record(_host.Map, new[] { GraphicFactory.Instance.CreateSimpleGraphic(ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(1, 1)) }, false);
        // SharedMapGraphics is static state that outlives this test, so it is cleared in finally
        // even when an assertion fails.
        try
        {
            var result = _host.Invoke("export_map_series", new { layoutRef, path = Path.Combine(_host.Folder, "series.pdf"), pages = "1-2" });
            Assert.Equal("failed", result.Outcome);
            Assert.Equal(new[] { "Pipes" }, _host.Map.Layers.Select(layer => layer.Name));
        }
        finally { SharedMapGraphics.Clear(); }
    }

    [Fact]
    public void PreviewLayoutReportsTheFailedRenderingWithoutImage()
    {
        var result = _host.Invoke("preview_layout", new { layoutRef = CreateLayout() });
        Assert.Equal("failed", result.Outcome);
        // A failed rendering returns no image bytes.
        Assert.Null(result.ImageBytes);
    }
}
