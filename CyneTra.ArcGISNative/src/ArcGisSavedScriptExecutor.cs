/*
 * Runs a saved program's script.py through a toolbox's RunSavedScript tool after checking its
 * path, and keeps a per-session set of annotation graphics that can be drawn onto layout exports.
 * ValidateEntry runs before the tool is queued, so a bad path throws synchronously. For the
 * graphics, Prepare turns geometries, custom CIM graphics and an optional extent border into
 * graphics projected to the map's spatial reference. Record stores clones of them for one map
 * under a lock, and ForLayout snapshots that store and adds temporary graphics layers to the
 * matching maps of a layout, which are removed again when the returned scope is disposed.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System.Text.Json;

namespace CyneTra.ArcGISNative;

/// <summary>Validates a saved script entry and invokes the toolbox's RunSavedScript tool.</summary>
public static class ArcGisSavedScriptExecutor
{
    internal static Task<IGPResult> ExecuteAsync(
        string toolboxPath, string programRoot, string sourcePath, string expectedSha256,
        string inputsJson, string runId, string pipeName, CancellationToken cancellationToken)
    {
        // Throws before any tool is started, so an invalid entry never reaches geoprocessing.
        ValidateEntry(programRoot, sourcePath);
        var tool = $"{toolboxPath}\\RunSavedScript";
        // MakeValueArray is positional, so this order has to match the tool's parameter order.
        var values = Geoprocessing.MakeValueArray(
            sourcePath, expectedSha256, inputsJson, runId, pipeName, programRoot);
        // GPThread runs the tool on the geoprocessing thread, and the token is passed on for
        // cancelling it.
        return Geoprocessing.ExecuteToolAsync(
            tool, values, cancellationToken: cancellationToken,
            flags: GPExecuteToolFlags.GPThread);
    }

    internal static void ValidateEntry(string programRoot, string sourcePath)
    {
        if (string.IsNullOrWhiteSpace(programRoot) || string.IsNullOrWhiteSpace(sourcePath))
            throw new ArgumentException("A validated program root and saved main are required.");
        // GetFullPath resolves relative parts and ".." first. Trimming the trailing separator lets
        // C:\prog\ and C:\prog combine to the same C:\prog\script.py.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(programRoot));
        var source = Path.GetFullPath(sourcePath);
        // Case-insensitive exact match, so only script.py directly in the root passes, never one
        // in a subfolder.
        if (!string.Equals(source, Path.Combine(root, "script.py"), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Only the validated program's root script.py can run.");
        var current = root;
        // Checks that the root and its two parents are existing directories; File.GetAttributes
        // throws if a path is missing. The last GetDirectoryName must also not be null, so the
        // root needs three levels under a drive root. For C:\a\b\c the checks are C:\a\b\c, C:\a\b
        // and C:\a, while C:\a\b throws on reaching C:\.
        for (var depth = 0; depth < 3; depth++)
        {
            var attributes = File.GetAttributes(current);
            if ((attributes & FileAttributes.Directory) == 0)
                throw new ArgumentException("Missing program directories cannot run.");
            current = Path.GetDirectoryName(current)
                ?? throw new ArgumentException("Invalid program root.");
        }
        // Throws if script.py is missing, and the flag test rejects a directory named script.py.
        var entry = File.GetAttributes(source);
        if ((entry & FileAttributes.Directory) != 0)
            throw new ArgumentException("The saved main must be an existing file.");
    }
}

/// <summary>
/// Private Desktop-session annotation display. These graphics are kept in memory
/// for the session.
/// </summary>
public static class SharedMapGraphics
{
    /// <summary>
    /// Gate guards both Graphics and _map, which together describe one map's stored overlay.
    /// </summary>
    private static readonly object Gate = new();
    private static readonly List<CIMGraphic> Graphics = new();

    // Guarded by Gate.
    private static Map? _map;

    public static void Clear()
    {
        lock (Gate)
        {
            Graphics.Clear();
            _map = null;
        }
    }

    /// <summary>
    /// Passes when nothing is recorded yet or when it is the same Map instance; a distinct Map
    /// object is rejected even if it looks equal.
    /// </summary>
    public static void ValidateAppend(Map map)
    {
        lock (Gate)
            if (_map is not null && !ReferenceEquals(_map, map))
                throw new ArgumentException("Cannot append shared graphics from a different " +
                    "map. Use mode 'replace'.");
    }

    public static void Record(Map map, IReadOnlyList<CIMGraphic> graphics, bool append)
    {
        // Store private clones so later changes by the caller do not affect them.
        var prepared = graphics.Select(graphic =>
            (CIMGraphic)CIMObject.Clone(graphic)).ToArray();
        lock (Gate)
        {
            // lock is reentrant, so calling ValidateAppend or Clear while holding Gate does not
            // block. A failed append throws before any stored state changes.
            if (append) ValidateAppend(map); else Clear();
            _map = map;
            Graphics.AddRange(prepared);
        }
    }

    public static IReadOnlyList<CIMGraphic> Prepare(
        IReadOnlyList<Geometry> geometries, SharedMapOverlayRequest request,
        SpatialReference mapSpatialReference)
    {
        var graphics = new List<CIMGraphic>();
        foreach (var geometry in geometries)
        {
            // A null or empty geometry rejects the whole request; no partial list is returned.
            if (geometry is null || geometry.IsEmpty)
                throw new ArgumentException("Overlay geometry must not be empty.");
            var kind = geometry.GeometryType switch
            {
                GeometryType.Point or GeometryType.Multipoint => "point",
                GeometryType.Polyline => "line",
                GeometryType.Polygon => "polygon",
                _ => throw new ArgumentException(
                    "Unsupported overlay geometry type: " + geometry.GeometryType)
            };
            CIMSymbol symbol;
            // request.Symbols is a JSON object keyed by point, line or polygon, and a present key
            // overrides that kind's default symbol.
            if (request.Symbols?.TryGetProperty(kind, out var custom) == true)
            {
                symbol = CIMObject.FromJson(custom.GetRawText()) as CIMSymbol
                    ?? throw new ArgumentException("symbols." + kind + " must describe a native CIM symbol.");
                // && binds tighter than ||, so each line pairs a kind with its required CIM symbol
                // class.
                if (kind == "point" && symbol is not CIMPointSymbol ||
                    kind == "line" && symbol is not CIMLineSymbol ||
                    kind == "polygon" && symbol is not CIMPolygonSymbol)
                    throw new ArgumentException("Native symbol type does not match " + kind + " geometry.");
            }
            else if (kind == "point")
                symbol = SymbolFactory.Instance.ConstructPointSymbol(
                    ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100), 8,
                    SimpleMarkerStyle.Circle);
            else if (kind == "line")
            {
                symbol = SymbolFactory.Instance.DefaultLineSymbol;
                symbol.SetColor(ColorFactory.Instance.RedRGB);
            }
            else
            {
                var polygon = SymbolFactory.Instance.DefaultPolygonSymbol;
                polygon.SetColor(null);
                polygon.SetOutlineColor(ColorFactory.Instance.CreateRGBColor(139, 0, 0, 100));
                symbol = polygon;
            }
            graphics.Add(GraphicFactory.Instance.CreateSimpleGraphic(
                geometry, symbol));
        }

        // Custom graphics keep their own symbols and are only checked here; projection happens
        // below.
        foreach (var item in request.Graphics)
        {
            var graphic = CIMObject.FromJson(item.GetRawText()) as CIMGraphic
                ?? throw new ArgumentException("graphics items must describe native CIM graphics.");
            var itemGeometry = GraphicFactory.Instance.GetGeometry(graphic);
            if (itemGeometry is null || itemGeometry.IsEmpty || graphic.Symbol?.Symbol is null)
                throw new ArgumentException("Custom graphics require nonempty native geometry and a native symbol.");
            graphics.Add(graphic);
        }
        if (request.ExtentBorder is { } extent)
        {
            // wkid is optional and falls back to the map's spatial reference. xmin, ymin, xmax and
            // ymax are required, and GetProperty throws when one is absent.
            var spatial = extent.TryGetProperty("wkid", out var wkid)
                ? SpatialReferenceBuilder.CreateSpatialReference(wkid.GetInt32())
                : mapSpatialReference;
            var envelope = EnvelopeBuilderEx.CreateEnvelope(
                extent.GetProperty("xmin").GetDouble(), extent.GetProperty("ymin").GetDouble(),
                extent.GetProperty("xmax").GetDouble(), extent.GetProperty("ymax").GetDouble(),
                spatial);
            // An outline-only symbol: one stroke layer, width 2, with a dash effect repeating 8
            // units drawn and 5 blank.
            var symbol = new CIMPolygonSymbol
            {
                SymbolLayers = new CIMSymbolLayer[]
                {
                    new CIMSolidStroke
                    {
                        Enable = true,
                        Width = 2,
                        Color = ColorFactory.Instance.CreateRGBColor(220, 0, 0, 100),
                        Effects = new CIMGeometricEffect[]
                        {
                            new CIMGeometricEffectDashes { DashTemplate = new[] { 8.0, 5.0 } }
                        }
                    }
                }
            };
            graphics.Add(GraphicFactory.Instance.CreateSimpleGraphic(envelope, symbol));
        }
        // Project each graphic into a new graphic instead of editing the caller's graphic.
        return graphics.Select(graphic =>
        {
            // Every graphic, including the ones built above, needs a spatial reference on its
            // geometry before it can be projected.
            var geometry = GraphicFactory.Instance.GetGeometry(graphic);
            if (geometry.SpatialReference is null)
                throw new ArgumentException("Custom graphics require a spatial reference.");
            var projected = GeometryEngine.Instance.Project(geometry, mapSpatialReference);
            var copy = (CIMGraphic)CIMObject.Clone(graphic);
            // The shape is replaced on the clone only when the projected geometry has the type
            // that graphic class holds; every other case falls through to a new simple graphic.
            switch (copy)
            {
                case CIMTextGraphic text:
                    text.Shape = projected;
                    return copy;
                case CIMPointGraphic point when projected is MapPoint location:
                    point.Location = location;
                    return copy;
                case CIMLineGraphic line when projected is Polyline path:
                    line.Line = path;
                    return copy;
                case CIMPolygonGraphic area when projected is Polygon shape:
                    area.Polygon = shape;
                    return copy;
            }
            // Uses a clone of the original graphic's symbol; custom graphics were checked above to
            // have one.
            return GraphicFactory.Instance.CreateSimpleGraphic(projected,
                (CIMSymbol)CIMObject.Clone(graphic.Symbol!.Symbol));
        }).ToArray();
    }

    /// <summary>
    /// Adds a temporary graphics layer holding the shared graphics to each map of the
    /// layout that is the recorded map; disposing the result removes those layers.
    /// </summary>
    public static IDisposable ForLayout(Layout layout)
    {
        // Created first so that the catch removes any layers added before an exception.
        var scope = new ExportScope();
        try
        {
            Map? owner;
            CIMGraphic[] prepared;
            // Copies the state under the lock and releases it before touching the layout, so a
            // concurrent Record does not change what this export draws.
            lock (Gate)
            {
                owner = _map;
                prepared = Graphics.ToArray();
            }
            if (owner is null || prepared.Length == 0) return scope;
            // Distinct keeps one layer per map when several frames show the same map; maps other
            // than the recorded one get nothing.
            foreach (var map in layout.GetElementsAsFlattenedList().OfType<MapFrame>()
                .Select(frame => frame.Map).Where(map => ReferenceEquals(map, owner)).Distinct())
            {
                // A fresh Guid suffix keeps the layer name distinct from earlier export layers.
                var layer = LayerFactory.Instance.CreateLayer<GraphicsLayer>(
                    new GraphicsLayerCreationParams
                    {
                        Name = "AquaTwin shared graphics export " + Guid.NewGuid().ToString("N")
                    }, map);
                // Registered right after creation so that a later failure still removes this
                // layer.
                scope.Layers.Add((map, layer));
                var definition = (CIMGraphicsLayer)layer.GetDefinition();
                // No reference scale, so symbols keep their size at every layout map scale.
                definition.ReferenceScale = 0;
                layer.SetDefinition(definition);
                // Each element gets its own clone, which keeps the stored graphics separate from
                // the layer's.
                foreach (var graphic in prepared)
                    ElementFactory.Instance.CreateGraphicElement(
                        layer, (CIMGraphic)CIMObject.Clone(graphic), "Shared overlay");
            }
            return scope;
        }
        catch
        {
            scope.Dispose();
            throw;
        }
    }

    private sealed class ExportScope : IDisposable
    {
        internal readonly List<(Map Map, GraphicsLayer Layer)> Layers = new();

        public void Dispose()
        {
            // Clearing afterwards makes a second Dispose do nothing.
            foreach (var layer in Layers) layer.Map.RemoveLayer(layer.Layer);
            Layers.Clear();
        }
    }
}
