/*
 * Declares the host-interaction surface as a static catalogue of eleven capability descriptors.
 * They cover highlighting, selecting and zooming assets, clearing the selection, listing and
 * applying selection presets, reading visible UI surfaces and host state, opening the map display
 * dialog, and two reserved session contracts. The public id constants let other code refer to
 * these ids without repeating the strings. GetCapabilities assembles the list on each call, and
 * three private factories build the repeated shapes. Within each factory family, lane, domain
 * tags, risk, host mode and examples stay fixed, and only id, name and description vary. Nothing
 * here holds state or performs an interaction; it only declares them.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.HostInteraction
{
    public sealed class HostInteractionCapabilityProvider : ICapabilityProvider
    {
        /// <summary>
        /// Ids for the three target-based asset commands. Each one is passed to
        /// CreateAssetCommandCapability, so all three advertise the same targeting examples.
        /// </summary>
        public const string AssetHighlightCapabilityId = "host.asset.highlight";
        public const string AssetSelectCapabilityId = "host.asset.select";
        public const string AssetZoomCapabilityId = "host.asset.zoom";
        /// <summary>
        /// Clearing the selection takes no asset targets, so this id has its own factory instead of
        /// going through the asset-command one.
        /// </summary>
        public const string AssetClearSelectionCapabilityId = "host.asset.clearSelection";
        /// <summary>
        /// The registry id and the apply id both go through CreateSelectionPresetCapability, so
        /// they share one example list that holds both listing and applying examples.
        /// </summary>
        public const string AssetSelectionPresetRegistryCapabilityId =
            "host.asset.selectionPreset.registry";
        public const string AssetSelectionPresetApplyCapabilityId =
            "host.asset.selectionPreset.apply";
        /// <summary>
        /// The ids below are built inline in GetCapabilities rather than through a factory, because
        /// each has its own lane, domain tags, host modes or availability.
        /// </summary>
        public const string HostStateReadCapabilityId = "host.state.read";
        public const string SurfaceRegistryReadCapabilityId =
            "host.interaction.surfaceRegistry.read";
        public const string SemanticUiSessionCapabilityId = "host.semanticUi.session.open";
        /// <summary>
        /// The semantic UI id and the viewer bridge id are listed in the catalogue but marked
        /// Unavailable with a reason string, so a caller can see the contract without getting a
        /// usable entry.
        /// </summary>
        public const string ViewerBridgeSessionCapabilityId = "viewer.bridge.session.open";
        public const string DigitalTwinMapDisplayOpenCapabilityId =
            "digitalTwin.mapDisplay.open";

        /// <summary>
        /// Returns a new array of eleven descriptors in a fixed order: the three asset commands,
        /// clear selection, the two preset entries, then surface registry, host state, map display,
        /// semantic UI session and viewer bridge. Callers receive exactly this order; nothing here
        /// sorts the entries or removes duplicate ids.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities()
        {
            // The inline descriptors differ from the factory ones in several ways. Surface
            // registry sits in the Read lane while keeping HostView risk. The semantic UI and
            // viewer bridge entries are the only ones here that list both arcgis and standalone
            // host modes.
            return new[]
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
                    SchemaVersion = "2026-06-14",
                    CapabilityId = SurfaceRegistryReadCapabilityId,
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
                        new CapabilityExample
                        {
                            // The three examples each show one filter argument on its own:
                            // canAttach, surfaceKind or semanticKey. The descriptor does not say
                            // whether these filters may be combined.
                            Label = "List attachable visible surfaces",
                            ArgumentsJson = "{\"canAttach\":true}"
                        },
                        new CapabilityExample
                        {
                            Label = "Filter by surface kind",
                            ArgumentsJson = "{\"surfaceKind\":\"fireFlowSystemSafety\"}"
                        },
                        new CapabilityExample
                        {
                            Label = "Filter by semantic key",
                            ArgumentsJson = "{\"semanticKey\":\"water.graph.profile\"}"
                        }
                    }
                },
                new CapabilityInfo
                {
                    SchemaVersion = "2026-05-21",
                    CapabilityId = HostStateReadCapabilityId,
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
                        new CapabilityExample
                        {
                            // includeSelection is the only argument shown for host state. The
                            // description says that state surfaces the host cannot support come
                            // back as notReady details rather than guessed values.
                            Label = "Read current host state",
                            ArgumentsJson = "{\"includeSelection\":true}"
                        }
                    }
                },
                new CapabilityInfo
                {
                    SchemaVersion = "2026-06-12",
                    CapabilityId = DigitalTwinMapDisplayOpenCapabilityId,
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
                        new CapabilityExample
                        {
                            // The example opens the dialog with an empty argument object. This
                            // entry shares the semanticUi interaction kind with the reserved
                            // session entry below, but unlike that entry it is Available.
                            Label = "Open Map Display dialog",
                            ArgumentsJson = "{}"
                        }
                    }
                },
                new CapabilityInfo
                {
                    SchemaVersion = "2026-05-21",
                    CapabilityId = SemanticUiSessionCapabilityId,
                    DisplayName = "Open semantic UI interaction session",
                    Description = "Reserved V3 host interaction contract for stable wizard, dialog, and dock elements. Concrete elements must be owned by feature-local UI adapters and call existing UI handlers; this generic contract does not scrape controls or click coordinates.",
                    Lane = CapabilityLane.HostInteraction,
                    Domain = { "host", "ui" },
                    ObjectType = "semanticUiSession",
                    HostMode = { "arcgis", "standalone" },
                    InteractionKind = "semanticUi",
                    Risk = CapabilityRisk.HostView,
                    Availability = CapabilityAvailability.Unavailable(
                        "ownershipUnresolved: semantic UI sessions require feature-local UI owner adapters before runtime exposure."),
                    Examples =
                    {
                        new CapabilityExample
                        {
                            // Because Availability is Unavailable with an ownershipUnresolved
                            // reason, this entry and its example only document the contract. The
                            // reason string starts with a key, then a colon, then a readable
                            // explanation; the viewer bridge entry follows the same pattern.
                            Label = "Open semantic UI session",
                            ArgumentsJson = "{\"surfaceId\":\"feature-owned-surface\"}"
                        }
                    }
                },
                new CapabilityInfo
                {
                    SchemaVersion = "2026-05-21",
                    CapabilityId = ViewerBridgeSessionCapabilityId,
                    DisplayName = "Open AquaView viewer bridge session",
                    Description = "Reserved V3 viewerBridge contract for AquaView/WebView2 message-based interaction. Concrete adapters must use aquaview.webview2.messageContract (HostToViewerMessage, ViewerToHostMessage) and its existing parsers instead of DOM scraping.",
                    Lane = CapabilityLane.HostInteraction,
                    Domain = { "host", "viewer", "aquaview" },
                    ObjectType = "viewerBridgeSession",
                    HostMode = { "arcgis", "standalone" },
                    InteractionKind = "viewerBridge",
                    Risk = CapabilityRisk.HostView,
                    Availability = CapabilityAvailability.Unavailable(
                        "viewerBridgeAdapterNotRegistered: AquaView bridge adapters are not registered at this API layer yet."),
                    Examples =
                    {
                        new CapabilityExample
                        {
                            // The example names the viewer, the message contract id that the
                            // description also cites, and a transport. Like the semantic UI entry,
                            // this one is listed with an Unavailable reason, here
                            // viewerBridgeAdapterNotRegistered.
                            Label = "Open AquaView bridge session",
                            ArgumentsJson = "{\"viewerId\":\"aquaview\",\"contract\":\"aquaview.webview2.messageContract\",\"transport\":\"WebView2Message\"}"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the clear-selection descriptor with its own schema version and a single
        /// empty-argument example, since the action takes no asset targets. Unlike the three plain
        /// asset commands, it adds the selection domain tag and uses the assetSelection object
        /// type.
        /// </summary>
        private static CapabilityInfo CreateClearSelectionCapability()
        {
            return new CapabilityInfo
            {
                SchemaVersion = "2026-06-15",
                CapabilityId = AssetClearSelectionCapabilityId,
                DisplayName = "Clear host asset selection",
                Description = "Clear the active ArcGIS map selection through the host interaction adapter. The ArcGIS adapter reuses the native active map ClearSelection path and does not require asset targets.",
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
                        Label = "Clear active map selection",
                        ArgumentsJson = "{}"
                    }
                }
            };
        }

        /// <summary>
        /// Shared factory for the preset registry id and the preset apply id. Callers supply only
        /// the id, display name and description. Every other field is fixed, including the
        /// assetSelectionPreset object type and the three examples. As a result, the apply entry
        /// also advertises the listing examples, and the registry entry also advertises the apply
        /// example.
        /// </summary>
        private static CapabilityInfo CreateSelectionPresetCapability(
            string capabilityId,
            string displayName,
            string description)
        {
            return new CapabilityInfo
            {
                SchemaVersion = "2026-06-12",
                CapabilityId = capabilityId,
                DisplayName = displayName,
                Description = description,
                Lane = CapabilityLane.HostInteraction,
                Domain = { "host", "asset", "selection", "ui" },
                ObjectType = "assetSelectionPreset",
                HostMode = { "arcgis" },
                InteractionKind = "hostCommand",
                Risk = CapabilityRisk.HostView,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The first two examples show default listing of the active domain and
                        // listing with includeUnavailable=true. The third passes presetId, mode
                        // and zoom, which are the arguments named in the apply description.
                        Label = "List active-domain presets",
                        ArgumentsJson = "{}"
                    },
                    new CapabilityExample
                    {
                        Label = "List all presets with unavailable reasons",
                        ArgumentsJson = "{\"includeUnavailable\":true}"
                    },
                    new CapabilityExample
                    {
                        Label = "Apply preset and zoom",
                        ArgumentsJson = "{\"presetId\":\"deadEndJunctions\",\"mode\":\"new\",\"zoom\":true}"
                    }
                }
            };
        }

        /// <summary>
        /// Shared factory for highlight, select and zoom. Only the id, display name and description
        /// come from the caller. Schema version, HostInteraction lane, domain tags, the asset
        /// object type, the arcgis host mode, HostView risk, Available status and the six target
        /// examples are identical for all three.
        /// </summary>
        private static CapabilityInfo CreateAssetCommandCapability(
            string capabilityId,
            string displayName,
            string description)
        {
            return new CapabilityInfo
            {
                SchemaVersion = "2026-05-22",
                CapabilityId = capabilityId,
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
                        // The examples show these target forms: a single assetType with assetId,
                        // assetIds grouped per type, and a target whose sourceKind is
                        // savedSelection or savedQuery with a sourceName. The last form is a
                        // target whose sourceKind is assetQuery and carries a full query. In that
                        // query, each where.all condition picks primary or digitalTwin as its
                        // source, fields lists columns per source, and limit caps the result. For
                        // example: diameter lessThanOrEqual 8 with limit 100, or Pressure gte 50
                        // with limit 1000.
                        Label = "By asset ID",
                        ArgumentsJson = "{\"assetType\":\"Conduit\",\"assetId\":\"C-1001\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "By grouped asset IDs",
                        ArgumentsJson = "{\"assets\":[{\"assetType\":\"Conduit\",\"assetIds\":[\"C-1001\",\"C-1002\"]},{\"assetType\":\"Junction\",\"assetIds\":[\"J-1001\"]}]}"
                    },
                    new CapabilityExample
                    {
                        Label = "By saved selection",
                        ArgumentsJson = "{\"target\":{\"sourceKind\":\"savedSelection\",\"sourceName\":\"Criticality\"}}"
                    },
                    new CapabilityExample
                    {
                        Label = "By saved query",
                        ArgumentsJson = "{\"target\":{\"sourceKind\":\"savedQuery\",\"sourceName\":\" Base_Scenario_Pipes\"}}"
                    },
                    new CapabilityExample
                    {
                        Label = "By asset query",
                        ArgumentsJson = "{\"target\":{\"sourceKind\":\"assetQuery\",\"query\":{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"where\":{\"all\":[{\"source\":\"primary\",\"field\":\"diameter\",\"operator\":\"lessThanOrEqual\",\"value\":8}]},\"fields\":{\"primary\":[\"assetId\",\"diameter\"]},\"limit\":100}}}"
                    },
                    new CapabilityExample
                    {
                        Label = "By digital twin asset query",
                        ArgumentsJson = "{\"target\":{\"sourceKind\":\"assetQuery\",\"query\":{\"assetDomain\":\"water\",\"assetType\":\"Pipe\",\"where\":{\"all\":[{\"source\":\"digitalTwin\",\"field\":\"Pressure\",\"operator\":\"gte\",\"value\":50}]},\"fields\":{\"primary\":[\"assetId\"],\"digitalTwin\":[\"Pressure\"]},\"limit\":1000}}}"
                    }
                }
            };
        }
    }
}
