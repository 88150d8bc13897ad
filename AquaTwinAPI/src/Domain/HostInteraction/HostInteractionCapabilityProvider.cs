/*
 * Builds the capability descriptors for host-interaction commands, plus the JSON argument
 * validators and schemas those descriptors point to. GetCapabilities builds every descriptor,
 * using factory helpers for metadata shared by related commands. Each ArgumentSchema comes from
 * HostReadArguments.Schema, HostSelectionPresetArguments.Schema or
 * HostAssetArguments.CreateSchema, chosen by capability ID. The two argument classes key their
 * field lists off the same ID strings, so validation and schema stay in step. Apply-preset
 * validation is split into a target step and an options step, which the schema descriptions place
 * before and after explorer readiness.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
namespace AquaTwinAPI.Domain.HostInteraction;

/// <summary>
/// Provides capability metadata for running-host interactions. These commands
/// are exposed through the host interaction adapter and clearly marked as
/// visual host actions.
/// </summary>
public sealed class HostInteractionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// These IDs are also matched as string literals in HostReadArguments.Fields and
    /// HostSelectionPresetArguments.Schema. Renaming one here without changing those switch arms
    /// makes Schema throw ArgumentOutOfRangeException while GetCapabilities builds its array.
    /// </summary>
    public const string AssetHighlightCapabilityId = "host.asset.highlight";
    public const string AssetSelectCapabilityId = "host.asset.select";
    public const string AssetZoomCapabilityId = "host.asset.zoom";
    public const string AssetOverlayCapabilityId = "host.asset.overlay";
    public const string MapClearGraphicsCapabilityId = "host.map.clearGraphics";
    public const string AssetClearSelectionCapabilityId = "host.asset.clearSelection";
    public const string AssetSelectionPresetRegistryCapabilityId = "host.asset.selectionPreset.registry";
    public const string AssetSelectionPresetApplyCapabilityId = "host.asset.selectionPreset.apply";
    public const string HostStateReadCapabilityId = "host.state.read";
    public const string SurfaceRegistryReadCapabilityId = "host.interaction.surfaceRegistry.read";
    public const string SemanticUiSessionCapabilityId = "host.semanticUi.session.open";
    public const string ViewerBridgeSessionCapabilityId = "viewer.bridge.session.open";
    public const string DigitalTwinMapDisplayOpenCapabilityId = "digitalTwin.mapDisplay.open";

    /// <summary>
    /// Each call builds a new array of thirteen descriptors, one per ID constant above, and
    /// serializes each schema again. The surface-registry, host-state, map-display, semantic-UI and
    /// viewer-bridge entries are written inline because no other entry shares their metadata. The
    /// semantic-UI and viewer-bridge entries are returned with Unavailable availability. The
    /// semantic-UI entry sets no ArgumentSchema. The viewer-bridge schema is only a serialized
    /// description object with no properties. The surface-registry entry is the only one in the
    /// Read lane; all the others use HostInteraction.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
        new[]
        {
            CreateAssetCommandCapability(
                AssetHighlightCapabilityId,
                "Highlight host asset",
                "Request the running host to visibly highlight existing assets through the host interaction adapter. Targets may be explicit asset IDs or saved selection/query source refs. The ArcGIS adapter reuses existing AssetModule/map paths."),
            CreateAssetCommandCapability(
                AssetSelectCapabilityId,
                "Select host asset",
                "Request the running host to select existing assets through the host interaction adapter. Targets may be explicit asset IDs or saved selection/query source refs. The ArcGIS adapter reuses existing AssetModule and LayerWrapper selection paths."),
            CreateAssetCommandCapability(
                AssetZoomCapabilityId,
                "Zoom host asset",
                "Request the running host to zoom to existing assets through the host interaction adapter. Targets may be explicit asset IDs or saved selection/query source refs. The ArcGIS adapter reuses the existing AssetModule zoom path."),
            CreateOverlayCapability(),
            CreateClearGraphicsCapability(),
            CreateClearSelectionCapability(),
            CreateSelectionPresetCapability(
                AssetSelectionPresetRegistryCapabilityId,
                "List Data Explorer selection presets",
                "Return the Data Explorer Add Selection presets from the same source used to build the visible Data Explorer preset menu. By default only presets visible for the active domain are returned; includeUnavailable=true also returns other-domain presets with readiness reasons."),
            CreateSelectionPresetCapability(
                AssetSelectionPresetApplyCapabilityId,
                "Apply Data Explorer selection preset",
                "Apply a Data Explorer Add Selection preset through the same handler used by the visible Data Explorer preset menu. Arguments support presetId, mode, and optional zoom."),
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = SurfaceRegistryReadCapabilityId,
                ArgumentSchema = HostReadArguments.Schema(SurfaceRegistryReadCapabilityId),
                DisplayName = "Read visible host interaction surfaces",
                Description = "Read a snapshot of supported visible host UI surfaces that can be attached to semantic host interaction sessions. The ArcGIS adapter lists WinForms Application.OpenForms and describes surface IDs, kinds, semantic keys, titles, form types, modality, origin, and attach/close/disposed state without business rules.",
                Lane = CapabilityLane.Read,
                Domain = { "host", "ui", "interaction" },
                ObjectType = "visibleSurfaceRegistry",
                HostMode = { "arcgis" },
                InteractionKind = "visibleSurfaceRegistry",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample { Label = "List attachable visible surfaces", ArgumentsJson = """{"canAttach":true}""" },
                    new CapabilityExample { Label = "Filter by surface kind", ArgumentsJson = """{"surfaceKind":"fireFlowSystemSafety"}""" },
                    new CapabilityExample { Label = "Filter by semantic key", ArgumentsJson = """{"semanticKey":"water.graph.profile"}""" }
                }
            },
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = HostStateReadCapabilityId,
                ArgumentSchema = HostReadArguments.Schema(HostStateReadCapabilityId),
                DisplayName = "Read host state",
                Description = "Read semantic host state such as current selection, active view, and pane state through a host adapter. Unsupported host state surfaces return notReady details instead of guessed UI state.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "host", "ui" },
                ObjectType = "hostState",
                HostMode = { "arcgis" },
                InteractionKind = "hostState",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample { Label = "Read current host state", ArgumentsJson = """{"includeSelection":true}""" }
                }
            },
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = DigitalTwinMapDisplayOpenCapabilityId,
                ArgumentSchema = DigitalTwinMapDisplayInteractionArguments.OpenSchema,
                DisplayName = "Open Digital Twin Map Display",
                Description = "Open the same Digital Twin Map Display dialog used by the AquaTwin toolbar. Water semantic elements expose fields, decimals, symbology, flow display, labels, saved selection, time controls, toolbar commands, createMap, and close controls; unsupported sewer semantic controls return notReady instead of fake behavior.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "host", "model", "digitalTwin", "ui" },
                ObjectType = "digitalTwinMapDisplayDialog",
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample { Label = "Open Map Display dialog", ArgumentsJson = "{}" }
                }
            },
            new CapabilityInfo
            {
                CapabilityId = SemanticUiSessionCapabilityId,
                SchemaVersion = "2026-05-21",
                DisplayName = "Open semantic UI interaction session",
                Description = "Reserved V3 host interaction contract for stable wizard, dialog, and dock elements. Concrete elements must be owned by feature-local UI adapters and call existing UI handlers; this generic contract does not scrape controls or click coordinates.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "host", "ui" },
                ObjectType = "semanticUiSession",
                HostMode = { "arcgis", "standalone" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Unavailable("ownershipUnresolved: semantic UI sessions require feature-local UI owner adapters before runtime exposure."),
                Examples =
                {
                    new CapabilityExample { Label = "Open semantic UI session", ArgumentsJson = """{"surfaceId":"feature-owned-surface"}""" }
                }
            },
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = ViewerBridgeSessionCapabilityId,
                ArgumentSchema = JsonSerializer.SerializeToElement(
                    new
                    {
                        description =
                            "Reserved and unavailable: no concrete GIS viewer-bridge adapter or Open parser is registered. " +
                            "Availability gates run before argument consumption; no supplied argument form can activate this capability. " +
                            "No writable values or commands are exposed. The referenced AquaView message contract is not an executable Open argument contract. " +
                            "For the implemented native Flood Viewer launch, use sewer.2d.floodViewer.open and its current readiness/schema."
                    }),
                DisplayName = "Open AquaView viewer bridge session",
                Description = "Reserved V3 viewerBridge contract for AquaView/WebView2 message-based interaction; currently unavailable because no concrete GIS adapter is registered. There is no executable Open argument contract or session command/value surface. aquaview.webview2.messageContract (HostToViewerMessage, ViewerToHostMessage) identifies the existing message protocol only. For native Flood Viewer launch, use sewer.2d.floodViewer.open and its current readiness/schema.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "host", "viewer", "aquaview" },
                ObjectType = "viewerBridgeSession",
                HostMode = { "arcgis", "standalone" },
                InteractionKind = "viewerBridge",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Unavailable("viewerBridgeAdapterNotRegistered: AquaView bridge adapters are not registered at this API layer yet.")
            }
        };

    /// <summary>
    /// The schema comes from HostReadArguments.Schema. Fields returns an empty list for this ID, so
    /// the schema has no properties and carries the "No arguments" description.
    /// HostReadArguments.Validate then has no per-field checks to run.
    /// </summary>
    private static CapabilityInfo CreateClearSelectionCapability() =>
        new()
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = AssetClearSelectionCapabilityId,
            ArgumentSchema = HostReadArguments.Schema(AssetClearSelectionCapabilityId),
            DisplayName = "Clear host asset selection",
            Description =
                "Clear the active ArcGIS map selection through the host interaction adapter. The ArcGIS adapter reuses the native active map ClearSelection path and does not require asset targets.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "asset", "selection", "ui" },
            ObjectType = "assetSelection",
            HostMode = { "arcgis" },
            InteractionKind = "hostCommand",
            Risk = CapabilityRisk.HostView,
            Availability = CapabilityAvailability.Available(),
            Examples =
            {
                new CapabilityExample
                {
                    // The empty-object example matches the property-less schema built for this ID.
                    Label = "Clear active map selection",
                    ArgumentsJson = "{}"
                }
            }
        };

    /// <summary>
    /// Shares HostReadArguments' empty field list with clear-selection, so both take no arguments.
    /// The two commands differ only in the descriptor text and the map objects they name.
    /// </summary>
    private static CapabilityInfo CreateClearGraphicsCapability() =>
        new()
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = MapClearGraphicsCapabilityId,
            ArgumentSchema = HostReadArguments.Schema(MapClearGraphicsCapabilityId),
            DisplayName = "Clear shared map graphics",
            Description =
                "Clear AquaTwin's shared temporary graphics through the same AssetModule.ClearGraphics path used by the UI. This clears both UI and MCP graphics owned by that shared collection; it does not clear map selection or remove map layers. No asset targets are required.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "map", "ui" },
            ObjectType = "mapGraphics",
            HostMode = { "arcgis" },
            InteractionKind = "hostCommand",
            Risk = CapabilityRisk.HostView,
            Availability = CapabilityAvailability.Available(),
            Examples =
            {
                new CapabilityExample
                {
                    // An empty object is the only non-null argument shape this schema accepts.
                    Label = "Clear shared temporary graphics",
                    ArgumentsJson = "{}"
                }
            }
        };

    /// <summary>
    /// Shared builder for the registry and apply preset capabilities. Only the examples differ by
    /// ID: the registry ID gets two listing examples, and any other ID gets the apply example.
    /// HostSelectionPresetArguments.Schema throws for IDs other than the registry, apply and
    /// selection-open IDs, so an unexpected ID fails here.
    /// </summary>
    private static CapabilityInfo CreateSelectionPresetCapability(
        string capabilityId,
        string displayName,
        string description)
    {
        // The examples depend on the ID, so the descriptor is built first and its Examples
        // collection is filled afterwards.
        var capability = new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = capabilityId,
            ArgumentSchema = HostSelectionPresetArguments.Schema(capabilityId),
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "asset", "selection", "ui" },
            ObjectType = "assetSelectionPreset",
            HostMode = { "arcgis" },
            InteractionKind = "hostCommand",
            Risk = CapabilityRisk.HostView,
            Availability = CapabilityAvailability.Available()
        };

        // Compares against the constant, which must equal the literal
        // HostSelectionPresetArguments.Schema uses to pick the registry schema.
        if (capabilityId == AssetSelectionPresetRegistryCapabilityId)
        {
            // With no arguments, ValidateRegistry returns null, so the default active-domain
            // listing applies.
            capability.Examples.Add(
                new CapabilityExample
                {
                    Label = "List active-domain presets",
                    ArgumentsJson = "{}"
                });
            // includeUnavailable is the only property the registry schema and ValidateRegistry
            // accept.
            capability.Examples.Add(
                new CapabilityExample
                {
                    Label = "List all presets with unavailable reasons",
                    ArgumentsJson = """{"includeUnavailable":true}"""
                });
        }
        else
        {
            // This example passes both apply steps. presetId is a nonblank string, so
            // ValidateTarget stops before looking at id. "new" is one of the two accepted modes,
            // and zoom is a boolean.
            capability.Examples.Add(
                new CapabilityExample
                {
                    Label = "Apply preset and zoom",
                    ArgumentsJson = """{"presetId":"deadEndJunctions","mode":"new","zoom":true}"""
                });
        }

        return capability;
    }

    /// <summary>
    /// Starts from the shared asset-command descriptor and appends two overlay examples after its
    /// six target examples, giving eight. CreateAssetCommandCapability gives the overlay ID the
    /// overlay variant of HostAssetArguments.CreateSchema.
    /// </summary>
    private static CapabilityInfo CreateOverlayCapability()
    {
        // The description is joined from several literals at compile time. It is the only asset
        // command whose text documents mode, extentBorder, graphics and symbols.
        var capability = CreateAssetCommandCapability(
            AssetOverlayCapabilityId,
            "Draw host asset overlays",
            "Draw shared temporary native map graphics using existing asset targets and optional native CIM graphics/symbols. " +
            "mode defaults to replace, which replaces shared graphics; mode=append keeps existing graphics on the same map. " +
            "extentBorder accepts xmin,ymin,xmax,ymax and optional wkid (otherwise active map CRS), drawing an unfilled red 2-point dashed rectangle. " +
            "graphics accepts native CIM point/line/polygon graphics with explicit geometry spatial references and symbols, including irregular buffer polygons. " +
            "symbols optionally overrides point,line,polygon asset symbols with native CIM symbols. " +
            "Targets retain the same asset IDs, saved selections and queries; saved sources use existing native selection handlers. " +
            "Layout export and preview include the shared graphics snapshot for matching maps without persistent feature layers. " +
            "UI drawing and Clear Map can replace or clear these overlays. Returned overlayCount is the shared handle count at command completion, not persistent live overlay state; addedCount counts this command.");

        // An extent border from (0,0) to (100,100) with an explicit wkid of 3857. mode=append
        // keeps graphics already on the map instead of replacing them.
        capability.Examples.Add(
            new CapabilityExample
            {
                Label = "Append dashed extent border without clearing pipes or points",
                ArgumentsJson = "{\"mode\":\"append\",\"extentBorder\":{\"xmin\":0,\"ymin\":0,\"xmax\":100,\"ymax\":100,\"wkid\":3857}}"
            });
        // A single polygon graphic whose ring has five points, with the last repeating the first
        // ([0,0]) to close it. Both the geometry and the dashed stroke symbol are written as
        // native CIM JSON.
        capability.Examples.Add(
            new CapabilityExample
            {
                Label = "Append irregular dashed buffer outline (native CIM polygon)",
                ArgumentsJson = "{\"mode\":\"append\",\"graphics\":[{\"type\":\"CIMPolygonGraphic\",\"polygon\":{\"rings\":[[[0,0],[0,100],[60,100],[100,40],[0,0]]],\"spatialReference\":{\"wkid\":3857}},\"symbol\":{\"type\":\"CIMSymbolReference\",\"symbol\":{\"type\":\"CIMPolygonSymbol\",\"symbolLayers\":[{\"type\":\"CIMSolidStroke\",\"enable\":true,\"width\":1,\"color\":{\"type\":\"CIMRGBColor\",\"values\":[0,90,220,100]},\"effects\":[{\"type\":\"CIMGeometricEffectDashes\",\"dashTemplate\":[8,5]}]}]}}}]}"
            });
        // The returned instance still holds the six base examples ahead of the two added here.
        return capability;
    }

    /// <summary>
    /// Shared by highlight, select, zoom and overlay. Only the overlay ID switches
    /// HostAssetArguments.CreateSchema to its overlay form; the other three get the same schema.
    /// </summary>
    private static CapabilityInfo CreateAssetCommandCapability(
        string capabilityId,
        string displayName,
        string description) =>
        new()
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = capabilityId,
            ArgumentSchema = HostAssetArguments.CreateSchema(capabilityId == AssetOverlayCapabilityId),
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "asset", "ui" },
            ObjectType = "asset",
            HostMode = { "arcgis" },
            InteractionKind = "hostCommand",
            Risk = CapabilityRisk.HostView,
            Availability = CapabilityAvailability.Available(),
            Examples =
            {
                new CapabilityExample
                {
                    // The six examples cover each target form: one asset ID, grouped asset IDs per
                    // type, a saved selection, a saved query, and asset queries on primary and
                    // digital-twin fields.
                    Label = "By asset ID",
                    ArgumentsJson = """{"assetType":"Conduit","assetId":"C-1001"}"""
                },
                new CapabilityExample
                {
                    Label = "By grouped asset IDs",
                    ArgumentsJson = """{"assets":[{"assetType":"Conduit","assetIds":["C-1001","C-1002"]},{"assetType":"Junction","assetIds":["J-1001"]}]}"""
                },
                new CapabilityExample
                {
                    Label = "By saved selection",
                    ArgumentsJson = """{"target":{"sourceKind":"savedSelection","sourceName":"Criticality"}}"""
                },
                new CapabilityExample
                {
                    Label = "By saved query",
                    ArgumentsJson = """{"target":{"sourceKind":"savedQuery","sourceName":" Base_Scenario_Pipes"}}"""
                },
                new CapabilityExample
                {
                    Label = "By asset query",
                    ArgumentsJson = """{"target":{"sourceKind":"assetQuery","query":{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","where":{"all":[{"source":"primary","field":"diameter","operator":"lessThanOrEqual","value":8}]},"fields":{"primary":["assetId","diameter"]},"limit":100}}}"""
                },
                new CapabilityExample
                {
                    Label = "By digital twin asset query",
                    ArgumentsJson = """{"target":{"sourceKind":"assetQuery","query":{"assetDomain":"water","assetType":"Pipe","where":{"all":[{"source":"digitalTwin","field":"Pressure","operator":"gte","value":50}]},"fields":{"primary":["assetId"],"digitalTwin":["Pressure"]},"limit":1000}}}"""
                }
            }
        };
}

/// <summary>
/// Validation and schema building for host read commands and for the no-argument clear commands.
/// Both are driven by one capability-ID-to-field-list map.
/// </summary>
public static class HostReadArguments
{
    /// <summary>
    /// Field lists are static arrays. Fields hands back the same instance to Validate and Schema,
    /// and the array order sets the order in which fields are checked.
    /// </summary>
    private static readonly string[] StateFields = ["includeSelection"];
    /// <summary>
    /// surfaceId, surfaceKind and semanticKey are validated as strings; canAttach and
    /// includeUnsupported as optional booleans.
    /// </summary>
    private static readonly string[] SurfaceFields = ["surfaceId", "surfaceKind", "semanticKey", "canAttach", "includeUnsupported"];
    /// <summary>
    /// This list is reachable only through the "host.map.featureLayers.read" arm of Fields. No
    /// descriptor in this provider uses that ID.
    /// </summary>
    private static readonly string[] FeatureFields = ["nameContains", "geometryType", "includeFields", "includeCount"];

    /// <summary>
    /// Returns the first error found, or null when the arguments are acceptable. Null or absent
    /// arguments pass at once. Otherwise the object-level check runs, and then one typed check per
    /// listed field.
    /// </summary>
    public static ArgumentValidationError? Validate(
        string capabilityId,
        System.Text.Json.JsonElement arguments)
    {
        // Fields is resolved before the null shortcut, so an unknown capabilityId throws even when
        // no arguments were supplied.
        var fields = Fields(capabilityId);
        // Undefined or Null means the caller sent no arguments, so every field keeps its default.
        if (arguments.ValueKind is System.Text.Json.JsonValueKind.Undefined or System.Text.Json.JsonValueKind.Null)
            return null;
        // The object check receives the allowed field list and runs before any per-field check, so
        // a structural error is reported before any field error.
        var error = ArgumentReader.Object(arguments, "arguments", fields);
        if (error is not null)
            return error;
        // Checks run in array order. For surface-registry arguments where surfaceId and canAttach
        // are both wrong, the surfaceId error is the one returned.
        foreach (var name in fields)
        {
            // The listed names are the string-valued filters across all three field lists. Every
            // other name, such as includeSelection or canAttach, goes through OptionalBoolean.
            error = name is "surfaceId" or "surfaceKind" or "semanticKey" or "nameContains" or "geometryType"
                ? ArgumentReader.String(arguments, name, "arguments")
                : ArgumentReader.OptionalBoolean(arguments, name, "arguments");
            // Stops at the first failing field, so callers see at most one error per call.
            if (error is not null)
                return error;
        }
        // Reached when the arguments form an object and every listed field passed, including the
        // empty-list case.
        return null;
    }

    /// <summary>
    /// Builds a JSON schema with one nullable property per field from Fields. An unknown ID
    /// therefore throws here too, as it does in Validate.
    /// </summary>
    internal static System.Text.Json.JsonElement Schema(string capabilityId)
    {
        // Insertion order follows the field array, so the serialized properties keep the same
        // order as validation.
        var properties = new Dictionary<string, object?>();
        // Four kinds of property. Surface string filters and feature string filters each get their
        // own description. canAttach is a nullable boolean with no default. Every other field is a
        // nullable boolean whose default is true only for includeSelection; includeUnsupported,
        // includeFields and includeCount default to false.
        foreach (var name in Fields(capabilityId))
            if (name is "surfaceId" or "surfaceKind" or "semanticKey")
                properties[name] = new { type = new[] { "string", "null" }, description = "Optional raw surface filter. Omission/null means no filter; blanks and spelling remain with the native surface resolver." };
            else if (name is "nameContains" or "geometryType")
                properties[name] = new { type = new[] { "string", "null" }, description = "Optional feature-layer filter. Existing reader trims strings and converts blanks to absence. Geometry and name matching remain native-owned; no enum or field policy is added." };
            else if (name == "canAttach")
                properties[name] = new { type = new[] { "boolean", "null" }, description = "Omission/null means no attachment-state filter. False and true are distinct native filter values." };
            else properties[name] = new { type = new[] { "boolean", "null" }, @default = name == "includeSelection", description = name == "includeSelection" ? "Omission/null defaults true. Native edit-state/registry/map observations precede this option; selection reads follow it." : "Omission/null defaults false. Existing native snapshot/feature metadata behavior is retained." };
        // The root accepts an object or null and forbids undeclared properties. When the field
        // list is empty (clear graphics and clear selection), the root gets the "No arguments"
        // description instead of the general one.
        return System.Text.Json.JsonSerializer.SerializeToElement(
            new { type = new[] { "object", "null" }, properties, additionalProperties = false, description = properties.Count == 0 ? "No arguments. Omission/null/empty object only. Existing host-operation cancellation boundary and native clear callback remain authoritative." : "Owned host-read arguments, ordinal case-sensitive; omission/null retains defaults. Native readiness, UI dispatch, cancellation and source meaning remain with the existing reader." });
    }

    /// <summary>
    /// Maps literal IDs to field lists. The two clear commands share an empty list. Any other ID
    /// throws ArgumentOutOfRangeException, which propagates out of both Validate and Schema.
    /// </summary>
    private static string[] Fields(string capabilityId) => capabilityId switch
    {
        "host.state.read" => StateFields,
        "host.interaction.surfaceRegistry.read" => SurfaceFields,
        "host.map.featureLayers.read" => FeatureFields,
        "host.map.clearGraphics" or "host.asset.clearSelection" => [],
        _ => throw new ArgumentOutOfRangeException(nameof(capabilityId))
    };
}

/// <summary>
/// Validators for the preset registry, the two-step preset apply and the no-argument selection-open
/// command, plus one schema builder shared by all three IDs.
/// </summary>
public static class HostSelectionPresetArguments
{
    /// <summary>
    /// Holds the names from both apply steps. ValidateTarget and ValidateOptions each pass this
    /// whole list to ArgumentReader.Object, so both steps see the same allowed names.
    /// </summary>
    private static readonly string[] ApplyFields = ["presetId", "id", "mode", "zoom"];

    /// <summary>
    /// Null or absent arguments mean the default active-domain listing. Otherwise the object check
    /// runs, then the includeUnavailable boolean check.
    /// </summary>
    public static ArgumentValidationError? ValidateRegistry(
        System.Text.Json.JsonElement arguments)
    {
        if (arguments.ValueKind is System.Text.Json.JsonValueKind.Undefined or System.Text.Json.JsonValueKind.Null)
        {
            return null;
        }

        // The ?? chain returns the structural error if there is one; otherwise it returns the
        // boolean check's result, which may itself be null.
        return ArgumentReader.Object(arguments, "arguments", ["includeUnavailable"])
               ?? ArgumentReader.OptionalBoolean(arguments, "includeUnavailable", "arguments");
    }

    /// <summary>
    /// Unlike the registry and selection-open validators, there is no null shortcut here, so absent
    /// arguments go straight to the object check. presetId takes precedence when it is a nonblank
    /// string; otherwise id becomes the required field.
    /// </summary>
    public static ArgumentValidationError? ValidateTarget(
        System.Text.Json.JsonElement arguments)
    {
        // presetId is type-checked as a string before deciding whether it is blank, so a wrongly
        // typed presetId is rejected here rather than falling back to id.
        var error = ArgumentReader.Object(arguments, "arguments", ApplyFields)
                    ?? ArgumentReader.String(arguments, "presetId", "arguments");
        if (error is not null)
        {
            return error;
        }

        // A nonblank presetId settles the target, and id is not examined at all.
        if (arguments.TryGetProperty("presetId", out var presetProperty)
            && presetProperty.ValueKind == System.Text.Json.JsonValueKind.String
            && !string.IsNullOrWhiteSpace(presetProperty.GetString()))
        {
            // Example: {"presetId":"deadEndJunctions","id":5} returns here, and id is ignored.
            return null;
        }

        // Picks which field the required check names. {"presetId":" ","id":"x"} checks id. {} has
        // no id property, so the error is reported against presetId.
        var field = arguments.TryGetProperty("id", out _) ? "id" : "presetId";
        // required: true is passed, so a missing or blank fallback field is reported against the
        // chosen name.
        return ArgumentReader.String(arguments, field, "arguments", required: true);
    }

    /// <summary>
    /// The second apply step. It checks the object and mode's type, then mode's value, then zoom. A
    /// mode error therefore hides any zoom error in the same arguments.
    /// </summary>
    public static ArgumentValidationError? ValidateOptions(
        System.Text.Json.JsonElement arguments)
    {
        // Reuses the full apply field list, so presetId and id are allowed names in this step too.
        var error = ArgumentReader.Object(arguments, "arguments", ApplyFields)
                    ?? ArgumentReader.String(arguments, "mode", "arguments");
        if (error is not null)
        {
            return error;
        }

        // A missing or null mode skips the value check and falls through to zoom, leaving the
        // default of new.
        if (arguments.TryGetProperty("mode", out var mode)
            && mode.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            // GetString returns the raw text; no trimming is applied before the comparisons below.
            var modeValue = mode.GetString();
            // Empty or whitespace-only mode counts as the default. Any other value must equal new
            // or add, ignoring case. "ADD" passes, but " add" fails because the padding is kept.
            if (!string.IsNullOrWhiteSpace(modeValue)
                && !string.Equals(modeValue, "new", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(modeValue, "add", StringComparison.OrdinalIgnoreCase))
            {
                // Actual holds the JSON-encoded value, so the padded " add" appears as a quoted
                // string with its leading space visible.
                return new ArgumentValidationError
                {
                    Code = "invalidValue",
                    Path = "arguments.mode",
                    Expected = "new or add (case-insensitive, without trimming)",
                    Actual = System.Text.Json.JsonSerializer.Serialize(modeValue),
                    Message = $"Selection preset mode '{modeValue}' is not supported by the Data Explorer preset click path. Supported modes are new and add."
                };
            }
        }

        // Reached only when mode is absent, blank, new or add. The result is zoom's
        // optional-boolean check.
        return ArgumentReader.OptionalBoolean(arguments, "zoom", "arguments");
    }

    /// <summary>
    /// Accepts null, absent, or an object with no allowed property names, matching the
    /// maxProperties 0 in the selection-open schema.
    /// </summary>
    public static ArgumentValidationError? ValidateSelectionOpen(
        System.Text.Json.JsonElement arguments)
    {
        // Null or absent arguments need no further check.
        if (arguments.ValueKind is System.Text.Json.JsonValueKind.Undefined or System.Text.Json.JsonValueKind.Null)
            return null;
        // An empty allowed list is passed, so any property name is outside the allowed set.
        return ArgumentReader.Object(arguments, "arguments", []);
    }

    /// <summary>
    /// One builder for three IDs, chosen by two flags. The apply schema is the case where neither
    /// flag is set.
    /// </summary>
    internal static System.Text.Json.JsonElement Schema(string capabilityId)
    {
        // Compared as literals, so these strings must match the provider's ID constants.
        var registry = capabilityId == "host.asset.selectionPreset.registry";
        var selectionOpen = capabilityId == "dataExplorer.selection.open";
        // Any other ID throws before any schema is built.
        if (!registry && !selectionOpen && capabilityId != "host.asset.selectionPreset.apply") throw new ArgumentOutOfRangeException(nameof(capabilityId));
        var properties = new Dictionary<string, object?>();
        if (registry)
        {
            // The registry's only property, a nullable boolean defaulting to false.
            properties["includeUnavailable"] = OptionalBoolean("Default false lists active-domain presets; true includes other-domain presets and readiness reasons. Existing registry readiness precedes runtime argument checks.");
        }
        else if (!selectionOpen)
        {
            // presetId may be null, which makes the conditional below fall back to id.
            properties["presetId"] = new { type = new[] { "string", "null" }, description = "Canonical raw preset ID or existing display-name form. Nonblank strings shadow id; omission/null/blank falls back. Native lookup owns existence and meaning; no filename policy is added." };
            // id carries no type of its own. The else branch of the conditional types it as a
            // nonblank string when presetId does not win.
            properties["id"] = new { description = "Legacy raw nonblank preset ID when presetId is omitted/null/blank; otherwise ignored." };
            // The pattern accepts either a run of only the listed whitespace characters (including
            // the empty string) or new/add in any letter case. (?![\s\S]) ends the match only at
            // the true end of the string, so a trailing newline after "new" is rejected.
            properties["mode"] = new { type = new[] { "string", "null" }, pattern = @"^(?:[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*|[nN][eE][wW]|[aA][dD][dD])(?![\s\S])", @default = "new", description = "Omission/null/blank defaults to new. Only raw new/add case-insensitive words are accepted; padded words are invalid." };
            // Defaults to false, consistent with ValidateOptions, which only type-checks zoom.
            properties["zoom"] = OptionalBoolean("Default false; true uses existing zoom only when the resulting selection has assets.");
        }
        // Registry and selection-open accept a null root, while apply requires an object,
        // consistent with ValidateTarget having no null shortcut.
        var root = new Dictionary<string, object?>
        {
            ["type"] = registry || selectionOpen ? new[] { "object", "null" } : "object",
            ["properties"] = properties,
            ["additionalProperties"] = false
        };
        // The root description is chosen by the same flags that chose the properties.
        if (registry)
        {
            // Describes the no-argument default that ValidateRegistry keeps for null input.
            root["description"] = "Read native Data Explorer preset descriptors. Omission/null retains the no-argument default. Native domain and preset availability remain authoritative.";
        }
        else if (selectionOpen)
        {
            // maxProperties 0 rejects any property at the schema level, as ValidateSelectionOpen
            // does through its empty allowed list.
            root["maxProperties"] = 0;
            // The description records that no opener fields exist.
            root["description"] = "Open the native Data Explorer Selection tab. Omission/null/empty object only; there are no source/query opener fields. Existing pane activation and saved-query refresh own the result.";
        }
        else
        {
            // One character class that excludes the listed whitespace characters. It has no
            // anchors, so a string matches when it contains at least one non-whitespace character:
            // " x " matches and "   " does not.
            const string RawIdentifier = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";
            // A nonblank-string constraint, reused for both presetId and id.
            var identifier = new { type = "string", pattern = RawIdentifier };
            // The conditional is wrapped in allOf so it sits alongside the ordinary properties and
            // additionalProperties rules.
            root["allOf"] = new object[]
            {
                new
                {
                    // The if branch holds only when presetId is present and a nonblank string. A
                    // null, blank or missing presetId falls to else, which requires a nonblank id,
                    // mirroring ValidateTarget.
                    @if = new { required = new[] { "presetId" }, properties = new { presetId = identifier } },
                    then = new { properties = new { presetId = identifier } },
                    @else = new { required = new[] { "id" }, properties = new { id = identifier } }
                }
            };
            // The description orders the checks: target syntax, then explorer readiness, then mode
            // and zoom syntax, then selection effects.
            root["description"] = "Apply a native Data Explorer selection preset. Target syntax precedes explorer readiness; mode/zoom syntax follows readiness and precedes selection effects. Native handlers retain lookup, selection, settlement and zoom behavior. Raw identifiers are never numerically coerced or trimmed by this transport reader.";
        }
        // The dictionary root is serialized so the optional keys (description, maxProperties,
        // allOf) appear only for the ID that set them.
        return System.Text.Json.JsonSerializer.SerializeToElement(root);
    }

    /// <summary>
    /// Nullable boolean with a default of false, used for includeUnavailable and zoom.
    /// </summary>
    private static object OptionalBoolean(string description) => new { type = new[] { "boolean", "null" }, @default = false, description };
}
