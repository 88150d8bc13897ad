/*
 * Runs named GIS bridge commands against the open ArcGIS Pro project and wraps each outcome as an
 * ArcGisBridgeResult. Geoprocessing requests, meaning unknown command names or the two run_*
 * commands, go through ExecuteGpAsync. preview_layout and zoom_to_layer have their own async
 * paths. Every other command is split in two. Prepare validates the arguments and resolves
 * references, and its errors become conversion or resolution failures. It returns a deferred
 * operation that runs on the same QueuedTask, and any native exception from it becomes a native
 * failure result. Every path shares _references, which issues reference strings for native
 * objects. Each path calls UseProject(Project.Current) before resolving, and Resolve then checks
 * that the target is still loaded.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Licensing;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace CyneTra.ArcGISNative;

public sealed partial class ArcGisBridgeService : IArcGisBridgeProgressHost, IArcGisBridgeHost
{
    /// <summary>
    /// Schema for the set_layout_element patch object: every property is optional, so a patch can
    /// change any subset of position, size, visibility, name and text.
    /// </summary>
    private static readonly JsonElement PatchSchema = ParseJson("""{"properties":{"x":{"type":"number"},"y":{"type":"number"},"width":{"type":"number"},"height":{"type":"number"},"visible":{"type":"boolean"},"name":{"type":"string"},"text":{"type":"string"}},"required":[]}""");
    /// <summary>
    /// Schema for layout boxes: x, y, width and height are all required numbers, which Box turns
    /// into an envelope.
    /// </summary>
    private static readonly JsonElement BoxSchema = ParseJson("""{"properties":{"x":{"type":"number"},"y":{"type":"number"},"width":{"type":"number"},"height":{"type":"number"}},"required":["x","y","width","height"]}""");
    /// <summary>
    /// Schema for extents: the four corner coordinates are required, and wkid is an optional
    /// integer that overrides the spatial reference passed to Extent.
    /// </summary>
    private static readonly JsonElement ExtentSchema = ParseJson("""{"properties":{"xmin":{"type":"number"},"ymin":{"type":"number"},"xmax":{"type":"number"},"ymax":{"type":"number"},"wkid":{"type":"integer"}},"required":["xmin","ymin","xmax","ymax"]}""");
    private readonly string _catalogPath;
    /// <summary>
    /// Shared reference table that maps the strings handed to callers back to native objects. It is
    /// used and cleared only inside QueuedTask.Run, so those accesses are serialized with the rest
    /// of the native work.
    /// </summary>
    private readonly ArcGisBridgeReferences _references = new(4096);

    /// <summary>
    /// A null path falls back to ArcGisBridgeCatalog.DefaultPath.
    /// </summary>
    public ArcGisBridgeService(string? catalogPath = null) => _catalogPath = catalogPath ?? ArcGisBridgeCatalog.DefaultPath;

    /// <summary>
    /// Loads the catalog again on each call; ExecuteGpAsync calls it only when named parameters
    /// need their positional order.
    /// </summary>
    public ArcGisBridgeCatalog Catalog() => ArcGisBridgeCatalog.Load(_catalogPath);
    /// <summary>
    /// Clears on the QueuedTask so it cannot interleave with a command that is resolving
    /// references.
    /// </summary>
    public Task ClearAsync() => QueuedTask.Run(() => _references.Clear());

    public Task<ArcGisBridgeResult> InvokeAsync(string tool, JsonElement arguments, CancellationToken token) =>
        InvokeAsync(tool, arguments, token, null);

    /// <summary>
    /// The whole dispatch runs inside ArcGisBridge.InvokeAsync under the tool name. The optional
    /// update callback is passed only to the geoprocessing path, where it receives progress events.
    /// </summary>
    public Task<ArcGisBridgeResult> InvokeAsync(string tool, JsonElement arguments, CancellationToken token,
        Action<ArcGisNativeUpdate>? update) => ArcGisBridge.InvokeAsync(tool, async () =>
    {
        token.ThrowIfCancellationRequested();
        // Descriptors are matched by exact, case-sensitive name. A miss means the name is treated
        // as a direct geoprocessing tool, and its arguments are validated against DirectGpSchema.
        var descriptor = ArcGisBridgeTools.Commands.FirstOrDefault(item => item.Name == tool);
        var args = new ArcGisBridgeArguments(arguments, descriptor?.InputSchema ?? ArcGisBridgeTools.DirectGpSchema);
        // The two run_* commands have descriptors but still go to the geoprocessing path; their
        // tool name comes from the arguments.
        var gp = descriptor is null || tool is "run_geoprocessing_tool" or "run_python_toolbox_tool";
        if (gp) return await ExecuteGpAsync(tool, args, arguments, token, update).ConfigureAwait(false);
        if (tool == "preview_layout") return await PreviewAsync(tool, args, token).ConfigureAwait(false);
        if (tool == "zoom_to_layer") return await ZoomAsync(tool, args, token).ConfigureAwait(false);
        // All remaining commands touch project objects, so they prepare and execute on the ArcGIS
        // worker thread.
        return await QueuedTask.Run(() =>
        {
            token.ThrowIfCancellationRequested();
            // Prepare resolves references, so the reference table must point at the current
            // project first.
            _references.UseProject(Project.Current);
            Func<object?> operation;
            // Preparation failures are classified as conversion errors when they are format,
            // argument or overflow exceptions. Bridge exceptions keep their own category, and the
            // native operation has not run yet.
            try { operation = Prepare(tool, args); }
            catch (ArcGisBridgeException) { throw; }
            catch (Exception error) when (error is FormatException or ArgumentException or OverflowException)
            {
                // For example, a malformed number or an unknown enum name in Prepare arrives here
                // and is reported as a conversion error rather than a native failure.
                throw ArcGisBridge.Conversion(error.Message);
            }
            // Checked again because preparation may take time; cancellation after this point is
            // not observed until the operation finishes.
            token.ThrowIfCancellationRequested();
            // Exceptions from the deferred native operation become a NativeFailure result instead
            // of propagating, while bridge exceptions still propagate.
            try { return ArcGisBridge.Success(tool, operation()); }
            catch (ArcGisBridgeException) { throw; }
            catch (Exception error) { return ArcGisBridge.NativeFailure(tool, error); }
        }).ConfigureAwait(false);
    });

    /// <summary>
    /// Resolves the real tool name, converts the arguments and environments on the QueuedTask, runs
    /// the tool on the geoprocessing thread, and maps the IGPResult into a native result. Argument
    /// problems throw conversion errors, while execution problems return failure results.
    /// </summary>
    private async Task<ArcGisBridgeResult> ExecuteGpAsync(string invokedTool, ArcGisBridgeArguments args,
        JsonElement arguments, CancellationToken token, Action<ArcGisNativeUpdate>? update)
    {
        // For direct tool names the invoked name is the tool. For example, toolboxPath "a.pyt"
        // with tool "Tool1" gives the name "a.pyt\Tool1".
        var toolName = invokedTool is "run_geoprocessing_tool" or "run_python_toolbox_tool" ? args.Text("tool") : invokedTool;
        if (invokedTool == "run_python_toolbox_tool") toolName = $"{args.Text("toolboxPath")}\\{toolName}";
        IReadOnlyList<string>? order = null;
        // Named parameters need the catalog's declared parameter order to be laid out
        // positionally. A catalog failure becomes metadataUnavailable, with a hint to pass
        // positional arguments instead.
        if (args.Has("parameters"))
        {
            try { order = Catalog().Order(toolName); }
            catch (ArcGisBridgeException) { throw; }
            catch (Exception error)
            {
                throw new ArcGisBridgeException("conversion", "metadataUnavailable",
                    error.Message + " Use positional args.");
            }
        }
        // Conversion runs on the QueuedTask because references inside the arguments are resolved
        // to live native objects.
        IReadOnlyList<string>? values = await QueuedTask.Run(() =>
        {
            _references.UseProject(Project.Current);
            try
            {
                // Nested references resolve to their target object, Item2, and nested values are
                // formatted with FormatNativeValue. The results are then turned into native GP
                // values and packed by MakeValueArray.
                var converted = ArcGisBridge.Arguments(arguments, order, reference => Resolve(reference).Item2, FormatNativeValue);
                var nativeValues = converted.Select(ConvertNativeValue).ToArray();
                return Geoprocessing.MakeValueArray(nativeValues);
            }
            catch (ArcGisBridgeException) { throw; }
            catch (Exception error)
            {
                throw ArcGisBridge.Conversion(error.Message);
            }
        }).ConfigureAwait(false);

        // Environments are built as name and string pairs. A null list means no environment
        // settings are passed to the tool.
        List<KeyValuePair<string, string>>? environments = null;
        try
        {
            if (args.Has("environments"))
            {
                var environment = args.Get("environments");
                // Only a JSON object is accepted, so an array or scalar for environments is
                // rejected before any work is queued.
                if (environment.ValueKind != JsonValueKind.Object) throw ArcGisBridge.Conversion("environments must be an object.");
                environments = await QueuedTask.Run(() =>
                {
                    _references.UseProject(Project.Current);
                    // Duplicate detection is ordinal, so names differing only in case are both
                    // kept.
                    var names = new HashSet<string>(StringComparer.Ordinal);
                    return environment.EnumerateObject().Select(property =>
                    {
                        if (!names.Add(property.Name)) throw ArcGisBridge.Conversion("Duplicate environment: " + property.Name);
                        var value = ArcGisBridge.Value(property.Value, reference => Resolve(reference).Item2, FormatNativeValue);
                        // Each environment value is converted like a tool argument and then
                        // formatted to its GP string form.
                        return new KeyValuePair<string, string>(property.Name, FormatNativeValue(value)!);
                    }).ToList();
                }).ConfigureAwait(false);
            }
            // The explicit overwrite flag wins over any overwriteOutput environment in any letter
            // case, and it is appended as "True" or "False".
            if (args.Has("overwrite"))
            {
                environments ??= new List<KeyValuePair<string, string>>();
                environments.RemoveAll(pair => pair.Key.Equals("overwriteOutput", StringComparison.OrdinalIgnoreCase));
                environments.Add(new KeyValuePair<string, string>("overwriteOutput", args.Boolean("overwrite").ToString()));
            }
        }
        catch (ArcGisBridgeException) { throw; }
        catch (Exception error)
        {
            throw ArcGisBridge.Conversion(error.Message);
        }
        token.ThrowIfCancellationRequested();
        // Tools always run on the geoprocessing thread; addToMap only adds the flag that places
        // outputs on the map.
        GPExecuteToolFlags flags = GPExecuteToolFlags.GPThread;
        if (args.Boolean("addToMap")) flags |= GPExecuteToolFlags.AddOutputsToMap;
        // Without an update callback no handler is attached. Otherwise only position,
        // progress-message and message events are forwarded, and other event names are ignored.
        GPToolExecuteEventHandler? handler = update is null
            ? null
            : (eventName, value) =>
            {
                if (eventName == "OnProgressPos" && value is int pos) update(new ArcGisNativeUpdate(pos, null, null));
                else if (eventName == "OnProgressMessage" && value is string text) update(new ArcGisNativeUpdate(null, text, null));
                else if (eventName == "OnMessage" && value is IGPMessage message)
                    update(new ArcGisNativeUpdate(null, null, new ArcGisNativeMessage((int)message.Type, message.ErrorCode, message.Text)));
            };
        IGPResult? result;
        // Any exception from execution, including cancellation through the token, is returned as a
        // nativeResultUnavailable failure rather than thrown.
        try { result = await Geoprocessing.ExecuteToolAsync(toolName, values!, environments, token, handler, flags).ConfigureAwait(false); }
        catch (Exception error)
        {
            return ArcGisBridge.Failure(invokedTool, "invocation", "nativeResultUnavailable", error.Message);
        }
        if (result is null) return ArcGisBridge.Failure(invokedTool, "invocation", "nativeResultUnavailable", "ArcGIS returned no GP result.");
        // The status flags are captured first, so a failure while reading values or messages still
        // reports whether the tool failed, was canceled or had warnings.
        var data = new ArcGisNativeResult(result.IsFailed, result.IsCanceled, result.ErrorCode, result.HasWarnings);
        try
        {
            // Message types are forwarded as their integer value together with the error code and
            // text.
            data = data with { ReturnValue = result.ReturnValue, Values = result.Values?.ToArray(), Messages = result.Messages?.Select(message => new ArcGisNativeMessage((int)message.Type, message.ErrorCode, message.Text)).ToArray() };
            return ArcGisBridge.Native(invokedTool, data);
        }
        catch (Exception error)
        {
            return ArcGisBridge.Failure(invokedTool, "delivery", "nativeResultReadFailed", error.Message, data);
        }
    }

    /// <summary>
    /// Validates arguments and resolves references for one command now, and returns the native work
    /// as a closure to run afterwards. Layout commands fall through to PrepareLayout.
    /// </summary>
    private Func<object?> Prepare(string tool, ArcGisBridgeArguments args)
    {
        // check_extension is the only command here that works without an open project.
        if (tool != "check_extension" && Project.Current is null) throw new ArcGisBridgeException("resolution", "noProject", "No ArcGIS project is open.");
        switch (tool)
        {
            case "list_maps":
            {
                // Paging is validated during preparation, so bad paging fails before any project
                // items are read. The limit defaults to 100.
                var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                // Each map's reference uses the map itself as the owner.
                return () => Page(Project.Current.GetItems<MapProjectItem>().ToArray(), offset, limit, item =>
                {
                    var map = item.GetMap();
                    return new { mapRef = Ref(map, map), name = map.Name, mapType = map.MapType.ToString() };
                });
            }
            // Both commands list layers and standalone tables; find_broken_data_sources keeps only
            // members whose connection status is Broken.
            case "list_layers":
            case "find_broken_data_sources":
            {
                var map = Map(args);
                var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                return () => Page(Members(map).Where(member => tool != "find_broken_data_sources" ||
                    member.ConnectionStatus == ConnectionStatus.Broken).ToArray(), offset, limit, member => DescribeMember(map, member));
            }
            case "get_layer_info":
            {
                // The target may be a layer or a standalone table; Fields returns null for members
                // without a table.
                var member = Member(args.Text("layerRef"));
                return () => new { member = DescribeMember(member.Map, member), definition = Definition(member), fields = Fields(member) };
            }
            case "rename_layer":
            {
                var member = Member(args.Text("layerRef")); var name = args.Text("name");
                return () => { member.SetName(name); return null; };
            }
            // Both commands share one implementation. The source string becomes a relative or
            // absolute Uri, and an absent name is passed as null. If the factory returns null,
            // layerRef is null.
            case "add_layer":
            case "add_web_layer":
            {
                var map = Map(args); var container = Container(map, args);
                var source = new Uri(args.Text("source"), UriKind.RelativeOrAbsolute); var index = args.Integer("index");
                var name = args.Has("name") ? args.Text("name") : null;
                // The reference is issued against the new layer's own map, which matters when the
                // container is a group layer.
                return () => { var layer = LayerFactory.Instance.CreateLayer(source, container, index, name); return new { layerRef = layer is null ? null : Ref(layer.Map, layer) }; };
            }
            case "remove_layer":
            {
                var member = Member(args.Text("layerRef"));
                // Layers are removed through their parent container. Any other member is cast to
                // StandaloneTable and removed through its own parent container.
                return member is Layer layer ? () => { ((ILayerContainerEdit)layer.Parent).RemoveLayer(layer); return null; }
                    : () => { ((IStandaloneTableContainerEdit)((StandaloneTable)member).Parent).RemoveStandaloneTable((StandaloneTable)member); return null; };
            }
            case "duplicate_layer":
            {
                var layer = this.Target<Layer>(args.Text("layerRef"));
                // Without parentRef, the copy goes into the layer's parent when that parent can be
                // edited, and otherwise into its map.
                var container = args.Has("parentRef") ? TargetContainer(args.Text("parentRef")) : layer.Parent as ILayerContainerEdit ?? layer.Map;
                // The default index keeps the copy at the source's position only within the same
                // parent. For example, a layer at index 2 copied into its own group lands at index
                // 2, while copying into another container defaults to 0.
                var index = args.Integer("index", container == layer.Parent ? container.Layers.IndexOf(layer) : 0);
                var name = args.Has("name") ? args.Text("name") : null;
                return () => { var copy = LayerFactory.Instance.CopyLayer(layer, container, index); if (name is not null) copy?.SetName(name); return new { layerRef = copy is null ? null : Ref(copy.Map, copy) }; };
            }
            case "set_layer_visibility":
            {
                // Every reference is resolved before any visibility changes, so one bad reference
                // leaves all the layers untouched.
                var layers = args.Array("layerRefs").Select(value => this.Target<Layer>(String(value))).ToArray();
                var visible = args.Boolean("visible"); return () => { foreach (var layer in layers) layer.SetVisibility(visible); return null; };
            }
            case "set_layer_transparency":
            {
                var layer = this.Target<Layer>(args.Text("layerRef")); var percent = args.Number("percent");
                return () => { layer.SetTransparency(percent); return null; };
            }
            case "set_layer_scale_range":
            {
                // Each scale bound is applied only when supplied, so a single bound can be changed
                // without the other.
                var layer = this.Target<Layer>(args.Text("layerRef")); double? min = args.Has("minScale") ? args.Number("minScale") : null; double? max = args.Has("maxScale") ? args.Number("maxScale") : null;
                return () => { if (min.HasValue) layer.SetMinScale(min.Value); if (max.HasValue) layer.SetMaxScale(max.Value); return null; };
            }
            case "set_definition_query":
            {
                var layer = this.Target<FeatureLayer>(args.Text("layerRef")); var query = args.Text("query");
                return () => { layer.SetDefinitionQuery(query); return null; };
            }
            case "move_layer":
            {
                var layer = this.Target<Layer>(args.Text("layerRef")); var parent = TargetContainer(args.Text("parentRef")); var index = args.Integer("index");
                // The move happens in the parent's map. Passing null as the group moves the layer
                // to the map's top level when the parent is a map.
                var destination = parent as Map ?? ((GroupLayer)parent).Map;
                return () => { destination.MoveLayer(layer, parent as GroupLayer, index); return null; };
            }
            case "create_group_layer":
            {
                var map = Map(args); var container = Container(map, args); var name = args.Text("name"); var index = args.Integer("index");
                var members = args.Has("memberRefs") ? args.Array("memberRefs").Select(value => this.Target<Layer>(String(value))).ToArray() : Array.Empty<Layer>();
                // Members are moved into the new group in argument order at indexes 0, 1, 2 and so
                // on. If group creation returns null, no member is moved.
                return () => { var group = LayerFactory.Instance.CreateGroupLayer(container, index, name); if (group is not null) for (var item = 0; item < members.Length; item++) group.Map.MoveLayer(members[item], group, item); return new { layerRef = group is null ? null : Ref(group.Map, group) }; };
            }
            case "set_basemap":
            {
                var map = Map(args); var basemap = args.Text("basemap");
                // A value with the gis_ prefix is resolved as a map reference and used through its
                // project item, found by URI. Any other value must name a Basemap enum member,
                // matched case-insensitively.
                if (basemap.StartsWith("gis_", StringComparison.Ordinal))
                {
                    var source = this.Target<Map>(basemap);
                    var item = Project.Current.GetItems<MapProjectItem>().First(item => item.Path == source.URI);
                    return () => { map.SetBasemapLayers(item); return null; };
                }
                // An unknown basemap name makes Enum.Parse throw an ArgumentException, which the
                // caller reports as a conversion error.
                var value = (Basemap)Enum.Parse(typeof(Basemap), basemap, true);
                return () => { map.SetBasemapLayers(value); return null; };
            }
            case "update_layer_data_source":
            {
                // The connection JSON must parse as a CIMDataConnection; the same call is made on
                // either a standalone table or a layer.
                var member = Member(args.Text("layerRef")); var connection = Cim<CIMDataConnection>(args.Get("connection"));
                return member is StandaloneTable table ? () => { table.SetDataConnection(connection, true); return null; }
                    : () => { ((Layer)member).SetDataConnection(connection, true); return null; };
            }
            case "get_layer_symbology":
            {
                var layer = this.Target<FeatureLayer>(args.Text("layerRef"));
                // Both the renderer and the full layer definition are returned as parsed JSON.
                return () => new { renderer = ParseJson(layer.GetRenderer().ToJson()), definition = ParseJson(((Layer)layer).GetDefinition().ToJson()) };
            }
            case "set_layer_renderer":
            {
                var layer = this.Target<FeatureLayer>(args.Text("layerRef")); var renderer = Cim<CIMRenderer>(args.Get("renderer"));
                return () => { layer.SetRenderer(renderer); return null; };
            }
            case "set_layer_labeling":
            {
                var layer = this.Target<FeatureLayer>(args.Text("layerRef")); var enabled = args.Boolean("enabled");
                // Label classes replace the definition's classes only when supplied, but label
                // visibility is always set.
                var classes = args.Has("classes") ? args.Array("classes").Select(Cim<CIMLabelClass>).ToArray() : null;
                return () => { if (classes is not null) { var definition = (CIMFeatureLayer)layer.GetDefinition(); definition.LabelClasses = classes; ((Layer)layer).SetDefinition(definition); } layer.SetLabelVisibility(enabled); return null; };
            }
            case "list_color_ramps":
            {
                var query = args.Text("query", ""); var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                // The query defaults to empty. Each ramp's reference uses its style project item
                // as the owner, which Resolve later checks is still in the project.
                return () => Page(Project.Current.GetItems<StyleProjectItem>().SelectMany(style => StyleHelper.SearchColorRamps(style, query).Select(item => new { style, item })).ToArray(), offset, limit, row => new { styleRef = Ref(row.style, row.item), name = row.item.Name, styleName = row.style.Name, colorRamp = ParseJson(row.item.ColorRamp.ToJson()) });
            }
            case "check_extension":
            {
                // The extension name must match a LicenseCodes member, ignoring case.
                if (!Enum.TryParse(args.Text("extension"), true, out LicenseCodes license)) throw ArcGisBridge.Conversion("Unknown SDK extension name.");
                return () => new { name = license.ToString(), availability = LicenseInformation.GetAvailabilityCount(license), checkedOut = LicenseInformation.IsCheckedOut(license) };
            }
            default:
                return PrepareLayout(tool, args);
        }
    }

    /// <summary>
    /// Zooms the active map view to a layer. It runs on the WPF dispatcher because MapView.Active
    /// and ZoomToAsync are used from the UI thread, and resolution hops to the QueuedTask.
    /// </summary>
    private async Task<ArcGisBridgeResult> ZoomAsync(string tool, ArcGisBridgeArguments args, CancellationToken token)
    {
        var layerRef = args.Text("layerRef");
        // The duration is optional; without it, null is passed to ZoomToAsync.
        TimeSpan? duration = args.Has("durationSeconds") ? TimeSpan.FromSeconds(args.Number("durationSeconds")) : null;
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null) throw new ArcGisBridgeException("invocation", "dispatcherUnavailable", "ArcGIS UI dispatcher is unavailable.");
        token.ThrowIfCancellationRequested();
        // Dispatcher.InvokeAsync with an async lambda yields an operation whose result is itself a
        // task, so the call goes through .Task and Unwrap to await the inner result.
        return await dispatcher.InvokeAsync(async () =>
        {
            var layer = await QueuedTask.Run(() => { token.ThrowIfCancellationRequested(); return this.Target<Layer>(layerRef); });
            var view = MapView.Active ?? throw new ArcGisBridgeException("resolution", "noActiveView", "No active map view is available.");
            // The active view must show the same Map instance that owns the layer, so a reference
            // to a layer in another map fails.
            if (view.Map != layer.Map) throw new ArcGisBridgeException("resolution", "conflictingTargets", "The active view and layerRef address different native maps.");
            token.ThrowIfCancellationRequested();
            try { var result = await view.ZoomToAsync(layer, false, duration, false); return ArcGisBridge.Success(tool, new { completed = result }); }
            catch (Exception error) { return ArcGisBridge.NativeFailure(tool, error); }
        }).Task.Unwrap().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the owner in Item1 and the target in Item2, after confirming the target is still
    /// live in the current project. A stale target throws removedTarget.
    /// </summary>
    private (object? Item1, object? Item2) Resolve(string reference)
    {
        _references.UseProject(Project.Current);
        var value = _references.Resolve(reference);
        // Maps and map members are checked against the loaded maps sharing the map's URI and their
        // members. Layouts and elements are checked against the loaded layouts and their flattened
        // elements. Style items require their owning style project item to still be a project
        // item. Any other target, or an element whose owner is not a Layout, counts as removed.
        var current = value.Item2 switch
        {
            Map map => ArcGisBridgeReferences.IsCurrentTarget(map, map, LoadedMaps(map), Members),
            MapMember member => ArcGisBridgeReferences.IsCurrentTarget(member.Map, member, LoadedMaps(member.Map), Members),
            Layout layout => ArcGisBridgeReferences.IsCurrentTarget(layout, layout, LoadedLayouts(layout), owner => owner.GetElementsAsFlattenedList()),
            Element element when value.Item1 is Layout owner => ArcGisBridgeReferences.IsCurrentTarget(owner, element, LoadedLayouts(owner), owner => owner.GetElementsAsFlattenedList()),
            StyleItem style when value.Item1 is StyleProjectItem projectItem => Project.Current.GetItems<StyleProjectItem>().Any(item => ReferenceEquals(item, projectItem)),
            _ => false
        };
        if (!current) throw new ArcGisBridgeException("resolution", "removedTarget", "The referenced GIS object is no longer in the project.");
        return value;
    }

    /// <summary>
    /// Project items are matched by URI and then loaded with GetMap, so liveness is judged against
    /// the maps the project currently yields.
    /// </summary>
    private static IEnumerable<Map> LoadedMaps(Map map) => Project.Current.GetItems<MapProjectItem>().Where(item => item.Path == map.URI).Select(item => item.GetMap());

    private static IEnumerable<Layout> LoadedLayouts(Layout layout) => Project.Current.GetItems<LayoutProjectItem>().Where(item => item.Path == layout.URI).Select(item => item.GetLayout());

    /// <summary>
    /// A live target of the wrong type throws targetTypeMismatch, naming the requested type.
    /// </summary>
    private T Target<T>(string reference) where T : class => Resolve(reference).Item2 as T ?? throw new ArcGisBridgeException("resolution", "targetTypeMismatch", $"The reference does not address a native {typeof(T).Name}.");

    private MapMember Member(string reference) => this.Target<MapMember>(reference);

    /// <summary>
    /// Maps and layouts get a URI-based key as the third argument, prefixed with map: or layout:;
    /// all other objects get null.
    /// </summary>
    private string? Ref(object? owner, object? value) => _references.Issue(owner, value, value switch { Map map => "map:" + map.URI, Layout layout => "layout:" + layout.URI, _ => null });

    /// <summary>
    /// An explicit mapRef wins; otherwise the active view's map is used, and with no active view
    /// the command fails with noActiveMap.
    /// </summary>
    private Map Map(ArcGisBridgeArguments args) => args.Has("mapRef") ? this.Target<Map>(args.Text("mapRef")) : MapView.Active?.Map ?? throw new ArcGisBridgeException("resolution", "noActiveMap", "No active map is available; supply mapRef.");

    /// <summary>
    /// Layers come first in flattened order, followed by the standalone tables.
    /// </summary>
    private static IEnumerable<MapMember> Members(Map map) => map.GetLayersAsFlattenedList().Cast<MapMember>().Concat(map.GetStandaloneTablesAsFlattenedList());

    /// <summary>
    /// Only a map or a group layer that can be edited qualifies as a container.
    /// </summary>
    private ILayerContainerEdit TargetContainer(string reference) => Resolve(reference).Item2 as ILayerContainerEdit ?? throw new ArcGisBridgeException("resolution", "targetTypeMismatch", "A map or group layer reference is required.");

    private ILayerContainerEdit Container(Map map, ArcGisBridgeArguments args)
    {
        // Without parentRef, the map itself is the container. The map-match check runs only when
        // mapRef was supplied explicitly, so an active-view map never conflicts with a parentRef.
        var container = args.Has("parentRef") ? TargetContainer(args.Text("parentRef")) : map;
        if (args.Has("mapRef") && (container as Map ?? ((GroupLayer)container).Map).URI != map.URI) throw new ArcGisBridgeException("resolution", "conflictingTargets", "mapRef and parentRef address different native maps.");
        return container;
    }

    private static string String(JsonElement value)
    {
        // Reference arrays must hold JSON strings; numbers or objects are rejected as conversion
        // errors.
        if (value.ValueKind != JsonValueKind.String) throw ArcGisBridge.Conversion("Reference values must be strings.");
        return value.GetString()!;
    }

    /// <summary>
    /// Clone copies the root element so it stays valid after the document is disposed.
    /// </summary>
    private static JsonElement ParseJson(string json) { using var document = JsonDocument.Parse(json); return document.RootElement.Clone(); }

    /// <summary>
    /// Turns converted argument values into objects the GP value array accepts. Lists convert
    /// element by element, and non-structured values pass through unchanged. Structured JSON is
    /// chosen by its exact property set, and anything unmatched becomes its raw JSON text.
    /// </summary>
    private static object ConvertNativeValue(object? value)
    {
        if (value is List<object?> values) return values.Select(ConvertNativeValue).ToList();
        if (value is not ArcGisBridgeStructuredValue structured) return value!;
        var json = structured.Json;
        var properties = json.EnumerateObject().Select(property => property.Name).ToHashSet(StringComparer.Ordinal);
        // Exactly {"wkid"} or exactly {"wkt"} builds a spatial reference; extra properties send
        // the value to a later case.
        if (properties.SetEquals(new[] { "wkid" })) return SpatialReferenceBuilder.CreateSpatialReference(json.GetProperty("wkid").GetInt32());
        if (properties.SetEquals(new[] { "wkt" })) return SpatialReferenceBuilder.CreateSpatialReference(json.GetProperty("wkt").GetString());
        // A value with units becomes text in invariant culture. For example,
        // {"value":5,"units":"Meters"} becomes "5 Meters". A reference inside the value is
        // rejected.
        if (properties.SetEquals(new[] { "value", "units" })) return Convert.ToString(ArcGisBridge.Value(json.GetProperty("value"), _ => throw ArcGisBridge.Conversion("Unexpected unit reference."), null), CultureInfo.InvariantCulture) + " " + json.GetProperty("units").GetString();
        // All four corners are required, and only wkid may appear besides them; the extent gets no
        // default spatial reference here.
        if (properties.Contains("xmin") && properties.Contains("ymin") && properties.Contains("xmax") && properties.Contains("ymax") &&
            properties.All(name => name is "xmin" or "ymin" or "xmax" or "ymax" or "wkid")) return Extent(json, null);
        return json.GetRawText();
    }

    /// <summary>
    /// Packs a single converted value and takes its first entry to get the GP string form.
    /// </summary>
    private static string? FormatNativeValue(object? value) => Geoprocessing.MakeValueArray(ConvertNativeValue(value))![0];

    /// <summary>
    /// Only layers and standalone tables have a definition here; any other member throws
    /// InvalidOperationException.
    /// </summary>
    private static object Definition(MapMember member) => member switch
    {
        Layer layer => ParseJson(layer.GetDefinition().ToJson()),
        StandaloneTable table => ParseJson(table.GetDefinition().ToJson()),
        _ => throw new InvalidOperationException("No native definition.")
    };

    private static object? Fields(MapMember member)
    {
        // Feature layers and standalone tables yield a table, and other members yield null. The
        // table and its definition are both disposed after reading.
        using var table = member switch { FeatureLayer layer => layer.GetTable(), StandaloneTable standalone => standalone.GetTable(), _ => null };
        if (table is null) return null;
        using var definition = table.GetDefinition();
        return definition.GetFields().Select(field => new { name = field.Name, alias = field.AliasName, type = field.FieldType.ToString(), length = field.Length, nullable = field.IsNullable }).ToArray();
    }

    /// <summary>
    /// visible is null for standalone tables. Connection status comes from the layer, and otherwise
    /// the member is cast to StandaloneTable.
    /// </summary>
    private object DescribeMember(Map map, MapMember member) => new { memberRef = Ref(map, member), mapRef = Ref(map, map), name = member.Name, type = member.GetType().Name, visible = (member as Layer)?.IsVisible, connectionStatus = (member as Layer)?.ConnectionStatus.ToString() ?? ((StandaloneTable)member).ConnectionStatus.ToString() };

    /// <summary>
    /// Reads caller-supplied CIM JSON as the requested CIM type; anything else is a conversion error.
    /// </summary>
    private static T Cim<T>(JsonElement value) where T : CIMObject
    {
        // A parse that succeeds but yields a different CIM type is a conversion error. Only
        // JsonException is mapped here, and other exceptions reach the caller's handlers.
        try { return CIMObject.FromJson(value.GetRawText()) as T ?? throw ArcGisBridge.Conversion($"The value is not a native {typeof(T).Name}."); }
        catch (JsonException error) { throw ArcGisBridge.Conversion(error.Message); }
    }

    private static void Paging(int offset, int limit) => ArcGisBridgePaging.Validate(offset, limit);

    private static object Page<T>(T[] items, int offset, int limit, Func<T, object> describe) =>
        ArcGisBridgePaging.Create(items, offset, limit, describe);

    /// <summary>
    /// Prepares the layout commands in the same way Prepare does, and throws unknownCommand for any
    /// name not handled here.
    /// </summary>
    private Func<object?> PrepareLayout(string tool, ArcGisBridgeArguments args)
    {
        switch (tool)
        {
            case "list_layouts":
            {
                var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                // Each layout item is loaded with GetLayout and then described, and paging applies
                // to the layout items.
                return () => Page(Project.Current.GetItems<LayoutProjectItem>().ToArray(), offset, limit, item => DescribeLayout(item.GetLayout()));
            }
            case "get_layout_info":
            {
                var layout = this.Target<Layout>(args.Text("layoutRef")); var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                // Elements are paged from the flattened element list. The map series summary is
                // null when the layout has none.
                return () => new { layout = DescribeLayout(layout), elements = Page(layout.GetElementsAsFlattenedList().ToArray(), offset, limit, element => DescribeElement(layout, element)), mapSeries = layout.MapSeries is null ? null : new { type = layout.MapSeries.GetType().Name, enabled = layout.MapSeries.Enabled, pageCount = layout.MapSeries.PageCount, currentPageNumber = layout.MapSeries.CurrentPageNumber } };
            }
            case "create_layout":
            {
                // Units default to inches and are matched by Unit, ignoring case.
                var page = new CIMPage { Width = args.Number("width"), Height = args.Number("height"), Units = Unit(args.Text("units", "inches")) }; var name = args.Text("name");
                return () => { var layout = LayoutFactory.Instance.CreateLayout(page); layout?.SetName(name); return new { layoutRef = layout is null ? null : Ref(layout, layout) }; };
            }
            case "delete_layout":
            {
                // The project item is located by URI during preparation, so a missing item fails
                // before removal; the operation returns RemoveItem's result.
                var layout = this.Target<Layout>(args.Text("layoutRef")); var item = Project.Current.GetItems<LayoutProjectItem>().First(item => item.Path == layout.URI);
                return () => Project.Current.RemoveItem(item);
            }
            case "add_map_frame":
            {
                // The box is converted from JSON with x, y, width and height in page units.
                var layout = this.Target<Layout>(args.Text("layoutRef")); var map = this.Target<Map>(args.Text("mapRef")); var name = args.Text("name"); var box = Box(args.Get("box"));
                return () => { var frame = ElementFactory.Instance.CreateMapFrameElement(layout, box, map, name); return new { elementRef = frame is null ? null : Ref(layout, frame) }; };
            }
            case "set_map_frame_extent":
            {
                var frame = this.Target<MapFrame>(args.Text("frameRef")); var layer = args.Has("layerRef") ? this.Target<Layer>(args.Text("layerRef")) : null;
                // An extent without wkid takes the frame map's spatial reference.
                Envelope? extent = args.Has("extent") ? Extent(args.Get("extent"), frame.Map.SpatialReference) : null; double? scale = args.Has("scale") ? args.Number("scale") : null;
                // Camera changes are applied in the order layer, extent, scale. For example,
                // giving a layer and scale 50000 centres on the layer and then sets the scale to
                // 50000.
                return () => { if (layer is not null) frame.SetCamera(layer, false); if (extent is not null) frame.SetCamera(extent); if (scale.HasValue) { var camera = frame.Camera; camera.Scale = scale.Value; frame.SetCamera(camera); } return null; };
            }
            case "add_layout_text":
            {
                var layout = this.Target<Layout>(args.Text("layoutRef")); var point = MapPointBuilderEx.CreateMapPoint(args.Number("x"), args.Number("y"));
                // Text defaults are size 14 in Tahoma with Regular style; bold switches the style
                // name to Bold. The symbol is always black.
                var text = args.Text("text"); var name = args.Text("name"); var size = args.Number("fontSize", 14); var font = args.Text("font", "Tahoma"); var style = args.Boolean("bold") ? "Bold" : "Regular";
                return () => { var symbol = SymbolFactory.Instance.ConstructTextSymbol(ColorFactory.Instance.BlackRGB, size, font, style); var graphic = ElementFactory.Instance.CreateTextGraphicElement(layout, TextType.PointText, point, symbol, text, name, false, null); return new { elementRef = graphic is null ? null : Ref(layout, graphic) }; };
            }
            case "add_layout_legend":
            case "add_layout_scale_bar":
            case "add_layout_north_arrow":
            {
                var layout = this.Target<Layout>(args.Text("layoutRef")); var frame = this.Target<MapFrame>(args.Text("frameRef")); var box = Box(args.Get("box")); var name = args.Text("name");
                // The frame reference's owner must be this layout, compared by URI.
                if ((Resolve(args.Text("frameRef")).Item1 as Layout)?.URI != layout.URI) throw new ArcGisBridgeException("resolution", "conflictingTargets", "frameRef is not in the referenced layout.");
                // The surround is bound to its frame by name only, so the frame's name must be
                // unique among the layout's map frames.
                if (layout.GetElementsAsFlattenedList().OfType<MapFrame>().Count(candidate => candidate.Name == frame.Name) != 1) throw new ArcGisBridgeException("resolution", "ambiguousNativeSelector", "The native surround API cannot identify this frame by its duplicate name.");
                MapSurroundInfo surround = tool switch
                {
                    "add_layout_legend" => new LegendInfo(),
                    "add_layout_scale_bar" => new ScaleBarInfo(),
                    _ => new NorthArrowInfo()
                };
                surround.MapFrameName = frame.Name;
                // A style reference must match the surround kind; for example, a scale bar style
                // given for a legend is a conversion error.
                if (args.Has("styleRef"))
                {
                    var style = this.Target<StyleItem>(args.Text("styleRef"));
                    switch ((surround, style))
                    {
                        case (LegendInfo legend, LegendStyleItem item): legend.LegendStyleItem = item; break;
                        case (ScaleBarInfo scale, ScaleBarStyleItem item): scale.ScaleBarStyleItem = item; break;
                        case (NorthArrowInfo arrow, NorthArrowStyleItem item): arrow.NorthArrowStyleItem = item; break;
                        default: throw ArcGisBridge.Conversion("The style reference has a different SDK surround type.");
                    }
                }
                return () => { var element = ElementFactory.Instance.CreateMapSurroundElement(layout, box, surround, name); return new { elementRef = element is null ? null : Ref(layout, element) }; };
            }
            case "list_layout_styles":
            {
                var offset = args.Integer("offset"); var limit = args.Integer("limit", 100); Paging(offset, limit);
                // Lists legend, scale bar and north arrow styles from every style project item
                // using an empty search. Each item's owner is its style project item.
                return () => Page(Project.Current.GetItems<StyleProjectItem>().SelectMany(style => StyleHelper.SearchLegends(style, "").Cast<StyleItem>().Concat(StyleHelper.SearchScaleBars(style, "")).Concat(StyleHelper.SearchNorthArrows(style, "")).Select(item => new { style, item })).ToArray(), offset, limit, row => new { styleRef = Ref(row.style, row.item), name = row.item.Name, type = row.item.GetType().Name, styleName = row.style.Name });
            }
            case "add_layout_picture":
            {
                var layout = this.Target<Layout>(args.Text("layoutRef")); var box = Box(args.Get("box")); var path = args.Text("path"); var name = args.Text("name");
                return () => { var picture = ElementFactory.Instance.CreatePictureGraphicElement(layout, box, path, name, false); return new { elementRef = picture is null ? null : Ref(layout, picture) }; };
            }
            case "set_layout_element":
            {
                var element = this.Target<Element>(args.Text("elementRef"));
                // The patch is validated against PatchSchema on its own, independently of the
                // command's schema.
                var patch = new ArcGisBridgeArguments(args.Get("patch"), PatchSchema);
                double? x = patch.Has("x") ? patch.Number("x") : null; double? y = patch.Has("y") ? patch.Number("y") : null;
                double? width = patch.Has("width") ? patch.Number("width") : null; double? height = patch.Has("height") ? patch.Number("height") : null;
                var visible = patch.Has("visible") ? patch.Boolean("visible") : (bool?)null; var name = patch.Has("name") ? patch.Text("name") : null; var text = patch.Has("text") ? patch.Text("text") : null;
                // Text changes need a graphic element whose graphic is a CIMTextGraphic, and this
                // is checked before any change is made.
                var graphic = text is null ? null : element as GraphicElement ?? throw ArcGisBridge.Conversion("Text needs a native graphic element.");
                var nativeText = text is null ? null : graphic!.GetGraphic() as CIMTextGraphic ?? throw ArcGisBridge.Conversion("Text needs a native CIMTextGraphic.");
                // Text is applied first, then position, size, visibility and name; only supplied
                // fields change.
                return () => { if (text is not null) { nativeText!.Text = text; graphic!.SetGraphic(nativeText); } if (x.HasValue) element.SetX(x.Value); if (y.HasValue) element.SetY(y.Value); if (width.HasValue) element.SetWidth(width.Value); if (height.HasValue) element.SetHeight(height.Value); if (visible.HasValue) element.SetVisible(visible.Value); if (name is not null) element.SetName(name); return null; };
            }
            case "delete_layout_element":
            {
                // Resolve accepts an element only when its owner is a Layout, so the cast of Item1
                // holds for any element that passed.
                var resolved = Resolve(args.Text("elementRef"));
                var element = resolved.Item2 as Element ?? throw ArcGisBridge.Conversion("elementRef must address a native element.");
                var layout = (Layout)resolved.Item1!;
                return () => { layout.DeleteElement(element); return null; };
            }
            case "export_layout":
            case "export_map_series":
            {
                var layout = this.Target<Layout>(args.Text("layoutRef")); var path = args.Text("path"); var dpi = args.Integer("dpi", 200);
                // The format comes from the path's extension. dpi defaults to 200, and pages is
                // used only for map series.
                var format = Format(path, dpi); var pages = args.Has("pages") ? args.Text("pages") : null;
                // Map series export uses custom pages when pages is given and all pages otherwise,
                // always written as a single PDF.
                MapSeriesExportOptions? options = tool == "export_map_series" ? new() { ExportPages = pages is null ? ExportPages.All : ExportPages.Custom, CustomPages = pages, ExportFileOptions = ExportFileOptions.ExportAsSinglePDF } : null;
                // Export runs inside the scope from SharedMapGraphics.ForLayout, and the scope is
                // disposed once export returns or throws.
                return () => { using (SharedMapGraphics.ForLayout(layout)) { if (options is null) layout.Export(format); else layout.Export(format, options); return new { path }; } };
            }
            default: throw new ArcGisBridgeException("invocation", "unknownCommand", "Unknown GIS bridge command: " + tool);
        }
    }

    private object DescribeLayout(Layout layout)
    {
        var page = layout.GetPage();
        // The page size is reported in the page's own units.
        return new { layoutRef = Ref(layout, layout), name = layout.Name, pageWidth = page.Width, pageHeight = page.Height, pageUnits = page.Units.ToString() };
    }

    private object DescribeElement(Layout layout, Element element)
    {
        var map = element as MapFrame;
        // mapRef is filled only for map frames and refers to the frame's map.
        return new { elementRef = Ref(layout, element), name = element.Name, type = element.GetType().Name, visible = element.IsVisible, x = element.GetX(), y = element.GetY(), width = element.GetWidth(), height = element.GetHeight(), mapRef = map is null ? null : Ref(map.Map, map.Map), definition = ParseJson(element.GetDefinition().ToJson()) };
    }

    /// <summary>
    /// For example, x=1, y=2, width=3 and height=4 become the envelope from (1,2) to (4,6).
    /// </summary>
    private static Envelope Box(JsonElement box)
    {
        var args = new ArcGisBridgeArguments(box, BoxSchema);
        var x = args.Number("x"); var y = args.Number("y");
        return EnvelopeBuilderEx.CreateEnvelope(x, y, x + args.Number("width"), y + args.Number("height"));
    }

    private static Envelope Extent(JsonElement extent, SpatialReference? spatialReference)
    {
        var args = new ArcGisBridgeArguments(extent, ExtentSchema);
        // An explicit wkid overrides the spatial reference supplied by the caller.
        var reference = args.Has("wkid") ? SpatialReferenceBuilder.CreateSpatialReference(args.Integer("wkid")) : spatialReference;
        return EnvelopeBuilderEx.CreateEnvelope(args.Number("xmin"), args.Number("ymin"), args.Number("xmax"), args.Number("ymax"), reference);
    }

    /// <summary>
    /// Only these four units are accepted, ignoring case.
    /// </summary>
    private static LinearUnit Unit(string units) => units.ToLowerInvariant() switch
    {
        "inches" => LinearUnit.Inches, "centimeters" => LinearUnit.Centimeters, "millimeters" => LinearUnit.Millimeters, "points" => LinearUnit.Points,
        _ => throw ArcGisBridge.Conversion("Unknown SDK page unit: " + units)
    };

    /// <summary>
    /// The extension is compared in lower case, so Out.PNG selects PNG. Any unlisted extension is
    /// rejected.
    /// </summary>
    private static ExportFormat Format(string path, int dpi) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".pdf" => new PDFFormat { OutputFileName = path, Resolution = dpi },
        ".png" => new PNGFormat { OutputFileName = path, Resolution = dpi },
        ".jpg" or ".jpeg" => new JPEGFormat { OutputFileName = path, Resolution = dpi },
        ".tif" or ".tiff" => new TIFFFormat { OutputFileName = path, Resolution = dpi },
        ".svg" => new SVGFormat { OutputFileName = path, Resolution = dpi },
        _ => throw ArcGisBridge.Conversion("No SDK export-format adapter for this extension.")
    };

    /// <summary>
    /// Exports a layout to a uniquely named temporary PNG, attaches its bytes to a successful
    /// result, and then deletes the file.
    /// </summary>
    private async Task<ArcGisBridgeResult> PreviewAsync(string tool, ArcGisBridgeArguments args, CancellationToken token)
    {
        // Preview resolution defaults to 100 dpi.
        var dpi = args.Integer("dpi", 100);
        var path = Path.Combine(Path.GetTempPath(), "aquatwin-gis-" + Guid.NewGuid().ToString("N") + ".png");
        // The layout is resolved and exported on the QueuedTask, and export errors become a
        // NativeFailure.
        var result = await QueuedTask.Run(() =>
        {
            _references.UseProject(Project.Current);
            var layout = this.Target<Layout>(args.Text("layoutRef"));
            token.ThrowIfCancellationRequested();
            try
            {
                using (SharedMapGraphics.ForLayout(layout))
                {
                    layout.Export(new PNGFormat { OutputFileName = path, Resolution = dpi });
                    return ArcGisBridge.Success(tool, null);
                }
            }
            catch (Exception error) { return ArcGisBridge.NativeFailure(tool, error); }
        }).ConfigureAwait(false);
        if (result.Outcome == "succeeded")
        {
            try
            {
                // Files larger than 10 MiB (10,485,760 bytes) are refused before reading.
                if (new FileInfo(path).Length > 10 * 1024 * 1024) throw new IOException("The native preview exceeds the MCP image attachment limit.");
                result = result with { ImageBytes = await File.ReadAllBytesAsync(path).ConfigureAwait(false), ImageMediaType = "image/png" };
            }
            catch (Exception error)
            {
                // A delivery failure keeps the earlier outcome in Result.
                result = ArcGisBridge.Failure(tool, "delivery", "imageDeliveryFailed", error.Message) with { Result = new { result.Outcome } };
            }
        }
        // Cleanup is attempted on every path. If deletion fails, the outcome becomes bridgeFailed
        // and the retained path is reported with the prior outcome and result.
        try { if (File.Exists(path)) File.Delete(path); }
        catch (Exception error) { result = result with { Outcome = "bridgeFailed", BridgeError = new ArcGisBridgeError("delivery", "temporaryCleanupFailed", error.Message), Result = new { result.Outcome, result.Result, retainedPath = path } }; }
        return result;
    }
}
