/*
 * Checks the rules the bridge commands rest on, using small JSON literals parsed by the Json
 * helper. JSON arguments must map onto positional tool parameters in catalog order, and nested
 * arrays must render as value-table strings. Argument objects are validated against a schema, and
 * parameter order comes from execution indexes. A bounded reference store is kept per project, and
 * thrown errors must become outcomes rather than escape. Overlay requests are parsed and turned
 * into projected map graphics. Most tests assert either the produced value or the exception and
 * its message. The projection and layer-listing tests need a live ArcGIS session, and the listing
 * test also needs a BridgeTestHost project.
 */
using System.Text.Json;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Xunit;

namespace CyneTra.ArcGISNative.Tests;

/// <summary>The argument, catalog, reference and overlay rules the bridge commands rest on.</summary>
public sealed class BridgeRuleTests
{
    /// <summary>
    /// Clone makes the returned element independent of the JsonDocument, so it stays usable after
    /// the helper returns.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement.Clone();

    [Fact]
    public void NamedParametersFollowTheCatalogOrderAndStopAfterTheLastGiven()
    {
        var order = new[] { "in_features", "out_features", "distance" };
        // Names match the catalog without regard to case, so "DISTANCE" fills "distance". A
        // position that is not given becomes null, and the list stops at the last given position.
        // Here positions 0 and 2 are given, so the result has three entries with null in the
        // middle. The resolver returns null for every reference.
        var values = ArcGisBridge.Arguments(Json("""{"parameters":{"DISTANCE":"5 Meters","in_features":"Pipes"}}"""), order, _ => null);
        Assert.Equal(new object?[] { "Pipes", null, "5 Meters" }, values);
        // "distance" and "Distance" name the same parameter once case is ignored, so the second
        // key is a conflict and is rejected.
        Assert.Throws<ArcGisBridgeException>(() => ArcGisBridge.Arguments(Json("""{"parameters":{"distance":1,"Distance":2}}"""), order, _ => null));
        // Supplying both positional "args" and named "parameters" is rejected, even when both are
        // empty.
        Assert.Throws<ArcGisBridgeException>(() => ArcGisBridge.Arguments(Json("""{"args":[],"parameters":{}}"""), order, _ => null));
    }

    [Fact]
    public void NestedArraysBecomeQuotedValueTableRows()
    {
        // Each inner array becomes one row. Every cell is wrapped in single quotes with embedded
        // quotes doubled, so "it's" becomes 'it''s'. Numbers are quoted as their JSON text. Cells
        // are joined by spaces and rows by semicolons.
        var value = ArcGisBridge.Value(Json("""[["a b", 1], ["it's", 2.5]]"""), _ => null);
        Assert.Equal("'a b' '1';'it''s' '2.5'", value);
        // Once the outer array holds arrays, every element must be an array; the bare string "b"
        // is refused.
        Assert.Throws<ArcGisBridgeException>(() => ArcGisBridge.Value(Json("""[["a"], "b"]"""), _ => null));
        // An object whose only key is "ref" is replaced by what the resolver returns. Once an
        // extra key such as "y" is present, the value is kept as a structured value instead.
        Assert.Equal("resolved", ArcGisBridge.Value(Json("""{"ref":"gis_1"}"""), _ => "resolved"));
        Assert.IsType<ArcGisBridgeStructuredValue>(ArcGisBridge.Value(Json("""{"ref":"gis_1","y":1}"""), _ => "resolved"));
    }

    [Fact]
    public void ArgumentSchemaRejectsUnknownMistypedAndMissingValues()
    {
        // "name" must be present. "count" is optional but must be an integer when given.
        var schema = Json("""{"properties":{"name":{"type":"string"},"count":{"type":"integer"}},"required":["name"]}""");
        Assert.Equal(3, new ArcGisBridgeArguments(Json("""{"name":"x","count":3}"""), schema).Integer("count"));
        // Each failure names its cause in the message: an unknown key, the wrong type (1.5 is not
        // an integer), or a missing required key.
        Assert.Contains("Unknown argument", Assert.Throws<ArcGisBridgeException>(() => new ArcGisBridgeArguments(Json("""{"name":"x","size":1}"""), schema)).Message);
        Assert.Contains("integer", Assert.Throws<ArcGisBridgeException>(() => new ArcGisBridgeArguments(Json("""{"name":"x","count":1.5}"""), schema)).Message);
        Assert.Contains("required", Assert.Throws<ArcGisBridgeException>(() => new ArcGisBridgeArguments(Json("""{"count":1}"""), schema)).Message);
    }

    [Fact]
    public void CatalogOrderNeedsAnUnbrokenExecutionIndex()
    {
        // Buffer lists its parameters out of order, with indexes 1 and 0. Clip's indexes 0 and 2
        // leave a gap at 1.
        var catalog = new ArcGisBridgeCatalog(Json("""{"tools":[{"toolId":"analysis.Buffer","nativeName":"Buffer_analysis","displayName":"Buffer","schema":{"parameters":[{"name":"distance","executionIndex":1},{"name":"in_features","executionIndex":0}]}},{"toolId":"analysis.Clip","nativeName":"Clip_analysis","displayName":"Clip","schema":{"parameters":[{"name":"a","executionIndex":0},{"name":"b","executionIndex":2}]}}]}"""));
        // Buffer is found by its native name and its two parameters are sorted by executionIndex.
        Assert.Equal(new[] { "in_features", "distance" }, catalog.Order("Buffer_analysis"));
        // Clip's gap makes its order an error rather than a partial list.
        Assert.Throws<ArcGisBridgeException>(() => catalog.Order("analysis.Clip"));
        // An unknown tool yields null rather than an exception.
        Assert.Null(catalog.Order("analysis.Nothing"));
        // Lower-case "clip" matches exactly one catalog entry. Of the two tools under "analysis",
        // Discover called with 1 and 5 returns a single entry.
        Assert.Equal(1, catalog.Count("clip"));
        Assert.Single(catalog.Discover("analysis", 1, 5));
    }

    [Fact]
    public void ReferencesEvictTheLeastRecentlyUsedAndForgetOtherProjects()
    {
        // The store holds two references. Issuing a and then b fills it. Resolving first makes a
        // the most recently used, so issuing c evicts b. Issuing "a" again for the same owner
        // returns the existing reference. Switching the project drops every reference.
        var references = new ArcGisBridgeReferences(2);
        references.UseProject("project");
        var first = references.Issue("owner", "a");
        var second = references.Issue("owner", "b");
        references.Resolve(first);
        references.Issue("owner", "c");
        Assert.Equal("a", references.Resolve(first).Value);
        Assert.Throws<ArcGisBridgeException>(() => references.Resolve(second));
        Assert.Equal(first, references.Issue("owner", "a"));
        references.UseProject("other");
        Assert.Throws<ArcGisBridgeException>(() => references.Resolve(first));
    }

    [Fact]
    public async Task BridgeOutcomesKeepCancellationAndMapThrownErrors()
    {
        // The native result built from these four values is reported with outcome "cancelled".
        Assert.Equal("cancelled", ArcGisBridge.Native("t", new ArcGisNativeResult(true, true, 1, false)).Outcome);
        // InvokeAsync catches what the action throws. A bridge exception becomes a "bridgeFailed"
        // outcome that keeps the exception's code. An OperationCanceledException becomes error
        // code "nativeResultUnavailable" instead of propagating.
        var failure = await ArcGisBridge.InvokeAsync("t", () => throw new ArcGisBridgeException("resolution", "noProject", "none"));
        Assert.Equal(("bridgeFailed", "noProject"), (failure.Outcome, failure.BridgeError!.Code));
        Assert.Equal("nativeResultUnavailable", (await ArcGisBridge.InvokeAsync("t", () => throw new OperationCanceledException())).BridgeError!.Code);
    }

    [Fact]
    public void OverlayRequestReportsWhereItIsInvalid()
    {
        // An extent with positive width and height, together with mode "append", parses and sets
        // Append.
        Assert.True(SharedMapOverlayRequest.Parse(Json("""{"mode":"append","extentBorder":{"xmin":0,"ymin":0,"xmax":1,"ymax":1}}""")).Append);
        // This helper parses the request twice, taking the diagnostic code from one parse and its
        // JSON path from the other. Paths start at "arguments", array elements are indexed in
        // brackets, and keys containing a space are quoted.
        string Code(string json) => SharedMapOverlayRequest.GetDiagnostic(Assert.Throws<ArgumentException>(() => SharedMapOverlayRequest.Parse(Json(json))))!.Code + " " + SharedMapOverlayRequest.GetDiagnostic(Assert.Throws<ArgumentException>(() => SharedMapOverlayRequest.Parse(Json(json))))!.Path;
        Assert.Equal("invalidValue arguments.mode", Code("""{"mode":"merge"}"""));
        // JsonDocument keeps both "graphics" keys, so the parser must spot the repeat itself.
        Assert.Equal("duplicate arguments.graphics", Code("""{"graphics":[],"graphics":[]}"""));
        Assert.Equal("wrongType arguments.graphics[1]", Code("""{"graphics":[{},3]}"""));
        Assert.Equal("unknown arguments.symbols[\"fill color\"]", Code("""{"symbols":{"fill color":{}}}"""));
        // xmin equal to xmax gives a zero-width extent, which is reported at the extent. A missing
        // corner is reported at the path of that corner's key.
        Assert.Equal("invalidValue arguments.extentBorder", Code("""{"extentBorder":{"xmin":1,"ymin":0,"xmax":1,"ymax":1}}"""));
        Assert.Equal("missing arguments.extentBorder.ymax", Code("""{"extentBorder":{"xmin":0,"ymin":0,"xmax":1}}"""));
    }

    [Fact]
    public void OverlayGraphicsAreProjectedToTheMapAndEndWithTheBorder()
    {
        // The border's corners are given in wkid 3857.
        var request = SharedMapOverlayRequest.Parse(Json("""{"extentBorder":{"xmin":0,"ymin":0,"xmax":10,"ymax":10,"wkid":3857}}"""));
        var point = MapPointBuilderEx.CreateMapPoint(1, 0, SpatialReferences.WGS84);
        // The input point is in WGS84 while the map is Web Mercator, so Prepare must project it.
        // One degree of longitude at the equator comes out at about 111319.49 metres in x.
        var graphics = SharedMapGraphics.Prepare(new Geometry[] { point }, request, SpatialReferences.WebMercator);
        var projected = (MapPoint)GraphicFactory.Instance.GetGeometry(graphics[0])!;
        Assert.Equal(111319.49, projected.X, 2);
        // The border graphic follows the input geometries and uses a polygon symbol.
        Assert.IsType<CIMPolygonSymbol>(graphics[1].Symbol!.Symbol);
        // A line symbol assigned to points parses without error; it is refused only when Prepare
        // builds the graphics.
        var wrongSymbol = SharedMapOverlayRequest.Parse(Json("""{"symbols":{"point":{"type":"CIMLineSymbol"}}}"""));
        Assert.Throws<ArgumentException>(() => SharedMapGraphics.Prepare(new Geometry[] { point }, wrongSymbol, SpatialReferences.WebMercator));
    }

    [Fact]
    public void OverlayTextGraphicsKeepTheirTextWhenProjected()
    {
        var text = new CIMTextGraphic { Text = "PS-1", Shape = MapPointBuilderEx.CreateMapPoint(1, 0, SpatialReferences.WGS84), Symbol = SymbolFactory.Instance.DefaultPointSymbol.MakeSymbolReference() };
        // The text graphic travels through its CIM JSON inside the request's graphics list.
        var request = SharedMapOverlayRequest.Parse(Json("{\"graphics\":[" + text.ToJson() + "]}"));
        // There are no input geometries and no border, so the text graphic is the only output. It
        // keeps its type and text while its shape is projected.
        var graphic = Assert.IsType<CIMTextGraphic>(Assert.Single(SharedMapGraphics.Prepare(new Geometry[0], request, SpatialReferences.WebMercator)));
        Assert.Equal(("PS-1", 111319.49), (graphic.Text, System.Math.Round(((MapPoint)graphic.Shape!).X, 2)));
    }

    [Fact]
    public void SharedGraphicsAppendOnlyToTheRecordedMap()
    {
        using var host = new BridgeTestHost();
        var other = MapFactory.Instance.CreateMap("Other");
        var graphic = GraphicFactory.Instance.CreateSimpleGraphic(MapPointBuilderEx.CreateMapPoint(1, 1));
        try
        {
            // Recording with false and then validating an append on the same map passes.
            SharedMapGraphics.Record(host.Map, new[] { graphic }, false);
            SharedMapGraphics.ValidateAppend(host.Map);
            // Appending to a different map while host.Map holds the record throws. Recording with
            // false replaces the record, after which appending to the other map is valid.
            Assert.Throws<ArgumentException>(() => SharedMapGraphics.Record(other, new[] { graphic }, true));
            SharedMapGraphics.Record(other, new[] { graphic }, false);
            SharedMapGraphics.ValidateAppend(other);
        }
        finally { SharedMapGraphics.Clear(); }
    }

    [Fact]
    public async Task FeatureLayerListingRunsOnTheWorkerAndMarksBrokenLayers()
    {
        using var host = new BridgeTestHost();
        // Called off the worker thread the listing throws, so callers must wrap it in
        // QueuedTask.Run.
        Assert.Throws<InvalidOperationException>(() => ArcGisLayerService.ReadFeatureLayersOnWorker(host.Map, true, true));
        var broken = await ArcGisLayerService.CopyFeatureLayerAsync(host.Pipes, host.Map, "Broken");
        // The copy is pointed at a dataset "Gone" that does not exist, so its data cannot be read.
        broken.SetDataConnection(new CIMStandardDataConnection { WorkspaceConnectionString = "DATABASE=" + host.GdbPath, Dataset = "Gone" });
        var layers = await QueuedTask.Run(() => ArcGisLayerService.ReadFeatureLayersOnWorker(host.Map, true, true));
        // The broken copy is still listed, ahead of Pipes, and is marked unreadable. Pipes reports
        // its geometry, class, the two host features and the OBJECTID field.
        Assert.Equal(new[] { "Broken", "Pipes" }, layers.Select(layer => layer.Name));
        Assert.False(layers[0].Readable);
        Assert.Equal(("Polyline", "Pipes", 2L, "OBJECTID"), (layers[1].GeometryType, layers[1].FeatureClassName, layers[1].FeatureCount!.Value, layers[1].ObjectIdField));
        // The only readable layer holds polylines, so a "Point" filter returns nothing.
        Assert.Empty(await QueuedTask.Run(() => ArcGisLayerService.ReadFeatureLayersOnWorker(host.Map, false, false, geometryType: "Point")));
    }
}
