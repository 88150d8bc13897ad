/*
 * Declares a fixed set of tool descriptors, each pairing a tool name and description with a JSON
 * Schema for its arguments, and serializes each schema to UTF-8 bytes once, when the class is
 * first used. BuildAvailableTools takes the application ports object and returns the subset of
 * descriptors a host should advertise, enabling each group of tools only when its ports are
 * non-null. IsKnownTool checks a name against the full set by exact match, whichever ports exist.
 * Small helper methods build the anonymous schema objects, so shared shapes such as identifiers
 * and the capability-argument envelope stay identical across tools.
 */
using System.Text.Json;
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Tools;

internal static class AquaTwinMcpToolCatalog
{
    /// <summary>
    /// Shared by read_data, preview_action, run_action and open_interaction as the text for their
    /// free-form arguments object, pointing the client at the per-capability argumentSchema
    /// returned by get_capabilities.
    /// </summary>
    private const string CapabilityArgumentsDescription = "Structured arguments described by the selected capability's argumentSchema. Use exact capabilityIds in get_capabilities to obtain it.";

    /// <summary>
    /// Takes no arguments: with empty properties and additionalProperties false, a
    /// schema-validating client can send only an empty object.
    /// </summary>
    private static readonly McpSdkToolDescriptor ProjectStatusTool = Descriptor(
        "get_current_project_status",
        "Get current AquaTwin project status from the running host.",
        EmptyObjectSchema());

    /// <summary>
    /// The defaults the description promises (limit 20, index versus full detail) are stated only
    /// in text and not as schema default keywords; the schema encodes just the enums and the
    /// numeric and length bounds.
    /// </summary>
    private static readonly McpSdkToolDescriptor GetCapabilitiesTool = Descriptor(
        "get_capabilities",
        "Entry point for AquaTwin AI access. Discover AquaTwin capability IDs and metadata the running host exposes. Broad scans default to compact index detail; exact capabilityIds default to full detail. Results are paged by default; use capabilityIds, lane, domain, toolset, query, offset, limit, and detailLevel to keep responses bounded, and follow hasMore/nextOffset when scanning. Read-lane capability IDs are called through read_data when that tool is available. Use includeUnavailable=true when planning so unavailable capabilities are still visible with reasons.",
        new
        {
            type = "object",
            properties = new
            {
                includeUnavailable = new
                {
                    type = "boolean",
                    description = "When true, include capabilities that exist but are not currently ready, with availability reasons."
                },
                capabilityIds = new
                {
                    type = "array",
                    description = "Optional exact capability IDs to return. Use this to avoid fetching the full catalog when you already know the ID.",
                    maxItems = 100,
                    items = IdentifierItemSchema()
                },
                lane = new
                {
                    type = "string",
                    description = "Optional lane filter.",
                    @enum = new[] { "read", "action", "hostInteraction", "assist", "execute" }
                },
                domain = new
                {
                    type = "string",
                    description = "Optional exact case-insensitive domain filter, such as asset, sewer, or water.",
                    maxLength = 256
                },
                toolset = new
                {
                    type = "string",
                    description = "Optional exact case-insensitive provider-owned toolset filter.",
                    maxLength = 256
                },
                query = new
                {
                    type = "string",
                    description = "Optional case-insensitive text search over compact capability IDs, names, descriptions, domains, toolsets, and host modes.",
                    maxLength = 256
                },
                detailLevel = new
                {
                    type = "string",
                    description = "Optional response shape. Defaults to index for broad scans and full for exact capabilityIds.",
                    @enum = new[] { "index", "full" }
                },
                offset = new
                {
                    type = "integer",
                    description = "Zero-based offset for paging capability discovery results.",
                    minimum = 0
                },
                limit = new
                {
                    type = "integer",
                    description = "Maximum capabilities to return. Defaults to 20 and cannot exceed 100.",
                    minimum = 1,
                    maximum = 100
                }
            },
            additionalProperties = false
        });

    /// <summary>
    /// Same capabilityId-plus-arguments envelope as preview_action, both built by
    /// CapabilityArgumentsSchema; advertised only when both the capability and read ports exist.
    /// </summary>
    private static readonly McpSdkToolDescriptor ReadDataTool = Descriptor(
        "read_data",
        "Read AquaTwin data by calling a read-lane capability ID returned by get_capabilities. This is the MCP capability-read path; it routes through AquaTwinAPI and the host service, and does not open UI, switch active analyses, run calculations, or mutate project data.",
        CapabilityArgumentsSchema(CapabilityArgumentsDescription));

    /// <summary>
    /// Shares its argument schema with read_data, so the two tools differ only in name and
    /// description; which lane a capabilityId belongs to is not checked by the schema.
    /// </summary>
    private static readonly McpSdkToolDescriptor PreviewActionTool = Descriptor(
        "preview_action",
        "Preview an AquaTwin action-lane capability before any run. This routes through AquaTwinAPI and returns target, readiness, risk, confirmation, and blocked/manual-only reasons without mutating project data.",
        CapabilityArgumentsSchema(CapabilityArgumentsDescription));

    /// <summary>
    /// Written inline instead of through CapabilityArgumentsSchema because it adds the optional
    /// confirmationToken, an unbounded string, while capabilityId keeps the 1–256 character
    /// identifier bounds.
    /// </summary>
    private static readonly McpSdkToolDescriptor RunActionTool = Descriptor(
        "run_action",
        "Run an AquaTwin action-lane capability through AquaTwinAPI. Supply confirmationToken when capability metadata requires approval or when a capability preview issued one for target validation; it cannot bypass blocked or host-approval-required actions.",
        new
        {
            type = "object",
            properties = new
            {
                capabilityId = IdentifierProperty("A capabilityId exactly as returned by get_capabilities."),
                confirmationToken = StringProperty("Optional server-issued confirmation token for approval or exact preview validation."),
                arguments = ObjectProperty(CapabilityArgumentsDescription)
            },
            required = new[] { "capabilityId", "arguments" },
            additionalProperties = false
        });

    /// <summary>
    /// get_action_status and cancel_action share ActionIdentitySchema, so both require the
    /// capabilityId together with the actionId, not the actionId alone.
    /// </summary>
    private static readonly McpSdkToolDescriptor GetActionStatusTool = Descriptor(
        "get_action_status",
        "Poll status for a previously started AquaTwin action-lane capability.",
        ActionIdentitySchema());

    private static readonly McpSdkToolDescriptor CancelActionTool = Descriptor(
        "cancel_action",
        "Request cancellation for a previously started AquaTwin action-lane capability. The result reports whether the owning application handler actually acknowledged cancellation.",
        ActionIdentitySchema());

    /// <summary>
    /// hostKind is required and bounded like an identifier but not enumerated, so any 1–256
    /// character string passes the schema.
    /// </summary>
    private static readonly McpSdkToolDescriptor OpenInteractionTool = Descriptor(
        "open_interaction",
        "Open a semantic host interaction through AquaTwinAPI, such as a visible ArcGIS or standalone UI root. This does not use x/y clicking, control scraping, or hidden workflow duplication.",
        new
        {
            type = "object",
            properties = new
            {
                capabilityId = IdentifierProperty("A host-interaction capabilityId exactly as returned by get_capabilities."),
                hostKind = IdentifierProperty("Host kind, such as arcgis or standalone."),
                arguments = ObjectProperty(CapabilityArgumentsDescription)
            },
            required = new[] { "capabilityId", "hostKind", "arguments" },
            additionalProperties = false
        });

    /// <summary>
    /// Takes only the interaction ID; the capabilityId used with open_interaction is not sent
    /// again.
    /// </summary>
    private static readonly McpSdkToolDescriptor GetInteractionStateTool = Descriptor(
        "get_interaction_state",
        "Read current semantic state for an opened AquaTwin host interaction. For approval-backed commands, inspect executionStatus first and stop on completed, failed, denied, cancelled, or expired. While a terminal command result is retained, payload contains that command result and liveStatePayload contains the current semantic session; otherwise the current session is in payload.",
        new
        {
            type = "object",
            properties = new
            {
                interactionId = IdentifierProperty("Interaction/session id returned by open_interaction.")
            },
            required = new[] { "interactionId" },
            additionalProperties = false
        });

    /// <summary>
    /// value has a description but no type keyword, so the schema accepts any JSON value (string,
    /// number, boolean, object, array or null).
    /// </summary>
    private static readonly McpSdkToolDescriptor SetInteractionElementTool = Descriptor(
        "set_interaction_element",
        "Set a registered semantic element value in an AquaTwin host interaction. Unregistered controls and coordinate clicks are not supported.",
        new
        {
            type = "object",
            properties = new
            {
                interactionId = IdentifierProperty("Interaction/session id returned by open_interaction."),
                elementId = IdentifierProperty("Registered semantic element id."),
                value = new
                {
                    description = "Value for the semantic element."
                }
            },
            required = new[] { "interactionId", "elementId", "value" },
            additionalProperties = false
        });

    private static readonly McpSdkToolDescriptor InvokeInteractionElementTool = Descriptor(
        "invoke_interaction_element",
        "Invoke a registered semantic element command in an AquaTwin host interaction. It must not bypass action confirmation or host approval gates.",
        new
        {
            type = "object",
            properties = new
            {
                interactionId = IdentifierProperty("Interaction/session id returned by open_interaction."),
                elementId = IdentifierProperty("Registered semantic element id."),
                arguments = ObjectProperty("Structured command arguments.")
            },
            required = new[] { "interactionId", "elementId", "arguments" },
            additionalProperties = false
        });

    /// <summary>
    /// Every property is optional; unlike get_capabilities, query has no length bound and limit has
    /// no maximum.
    /// </summary>
    private static readonly McpSdkToolDescriptor DiscoverGisTool = Descriptor(
        "discover_gis_tools",
        "Discover native GIS bridge commands and geoprocessing tools. Pages expose hasMore/nextOffset; use describe_gis_tool for input and output metadata.",
        new
        {
            type = "object",
            properties = new
            {
                query = new { type = "string" },
                offset = new { type = "integer", minimum = 0 },
                limit = new { type = "integer", minimum = 1 }
            },
            additionalProperties = false
        });

    private static readonly McpSdkToolDescriptor DescribeGisTool = Descriptor(
        "describe_gis_tool",
        "Describe native GIS arguments and results. Metadata orders named GP arguments; positional args remain available without metadata.",
        new
        {
            type = "object",
            properties = new
            {
                tool = new { type = "string" }
            },
            required = new[] { "tool" },
            additionalProperties = false
        });

    /// <summary>
    /// async carries a schema default of false, matching the inline default in the description;
    /// arguments is required but typed only as an object, so both the parameters and args forms
    /// pass.
    /// </summary>
    private static readonly McpSdkToolDescriptor InvokeGisTool = Descriptor(
        "invoke_gis_tool",
        "Invoke native GIS directly with caller arguments. Default is inline. Set async:true to accept a host-owned operation ID; use operation tools to read status, native progress, paged messages and result or request cancellation. Accepted work survives MCP timeout/disconnect; never automatically retry. GP accepts parameters (named) or args (positional), environments, addToMap and overwrite. Native outcomes and bridge errors are separate.",
        new
        {
            type = "object",
            properties = new
            {
                tool = new { type = "string" },
                arguments = new { type = "object" },
                async = new { type = "boolean", @default = false }
            },
            required = new[] { "tool", "arguments" },
            additionalProperties = false
        });

    /// <summary>
    /// Status, result and cancel share OperationSchema, which requires only operationId; the
    /// messages tool is written inline because it adds paging.
    /// </summary>
    private static readonly McpSdkToolDescriptor GisOperationStatusTool = Descriptor(
        "get_gis_operation_status",
        "Read running/completed status and available native progress; expired/unavailable are delivery states, not native outcomes.",
        OperationSchema());

    private static readonly McpSdkToolDescriptor GisOperationResultTool = Descriptor(
        "get_gis_operation_result",
        "Retrieve a retained native terminal result. Running returns resultAvailable:false. Native messages are paged separately. Reads do not renew retention; expired/unavailable never imply execution failure.",
        OperationSchema());

    private static readonly McpSdkToolDescriptor CancelGisOperationTool = Descriptor(
        "cancel_gis_operation",
        "Request native cancellation once; requestAccepted/cancellationRequested never mean native cancellation completed. Read the terminal result for the native outcome.",
        OperationSchema());

    /// <summary>
    /// limit here is capped at 100, while discover_gis_tools leaves its limit unbounded above.
    /// </summary>
    private static readonly McpSdkToolDescriptor GisOperationMessagesTool = Descriptor(
        "get_gis_operation_messages",
        "Page bounded native messages with monotonically increasing offsets. Source event is a live callback; source terminal is the authoritative terminal list and may repeat events. Inspect droppedMessages/firstOffset for eviction or oversized messages; streamComplete only after settlement.",
        new
        {
            type = "object",
            properties = new { operationId = IdentifierProperty("Operation ID."), offset = new { type = "integer", minimum = 0 }, limit = new { type = "integer", minimum = 1, maximum = 100 } },
            required = new[] { "operationId" },
            additionalProperties = false
        });

    /// <summary>
    /// Lists every descriptor so IsKnownTool recognizes all 18 names whatever the ports. It must
    /// stay below the fields it reads: static initializers run in textual order, and a still-null
    /// field would make tool.Name throw during type initialization. ToDictionary throws on a
    /// duplicate name, and Ordinal comparison makes lookups case-sensitive, so "Read_Data" is not
    /// known.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, McpSdkToolDescriptor> KnownTools =
        new[]
        {
            ProjectStatusTool,
            GetCapabilitiesTool,
            ReadDataTool,
            PreviewActionTool,
            RunActionTool,
            GetActionStatusTool,
            CancelActionTool,
            OpenInteractionTool,
            GetInteractionStateTool,
            SetInteractionElementTool,
            InvokeInteractionElementTool,
            DiscoverGisTool,
            DescribeGisTool,
            InvokeGisTool,
            GisOperationStatusTool,
            GisOperationMessagesTool,
            GisOperationResultTool,
            CancelGisOperationTool
        }.ToDictionary(tool => tool.Name, StringComparer.Ordinal);

    /// <summary>
    /// Returns a new anonymous object on each call; each of its three callers passes the result
    /// through Descriptor once, at initialization.
    /// </summary>
    private static object OperationSchema() => new { type = "object", properties = new { operationId = IdentifierProperty("Host-generation operation ID returned by invoke_gis_tool with async:true.") }, required = new[] { "operationId" }, additionalProperties = false };

    /// <summary>
    /// Example: with Capabilities and Reads set and Actions, Interactions and NativeGis null, the
    /// result is get_current_project_status, get_capabilities, read_data, in that order. With only
    /// NativeGis set, the capability tools drop out and the three GIS tools follow project status.
    /// </summary>
    internal static McpSdkToolDescriptor[] BuildAvailableTools(AquaTwinApplicationPorts ports)
    {
        // Project status is the only tool added unconditionally, so the returned array always has
        // at least one entry.
        var tools = new List<McpSdkToolDescriptor>
        {
            ProjectStatusTool
        };

        // Each capability-based group below also requires Capabilities, since read_data, the
        // action tools and the interaction tools all take capabilityId values described as coming
        // from get_capabilities.
        if (ports.Capabilities is not null)
        {
            tools.Add(GetCapabilitiesTool);
        }

        if (ports.Capabilities is not null && ports.Reads is not null)
        {
            tools.Add(ReadDataTool);
        }

        if (ports.Capabilities is not null && ports.Actions is not null)
        {
            tools.Add(PreviewActionTool);
            tools.Add(RunActionTool);
            tools.Add(GetActionStatusTool);
            tools.Add(CancelActionTool);
        }

        if (ports.Capabilities is not null && ports.Interactions is not null)
        {
            tools.Add(OpenInteractionTool);
            tools.Add(GetInteractionStateTool);
            tools.Add(SetInteractionElementTool);
            tools.Add(InvokeInteractionElementTool);
        }

        // This group does not depend on Capabilities, so GIS tools can be advertised while
        // get_capabilities is absent.
        if (ports.NativeGis is not null)
        {
            tools.Add(DiscoverGisTool);
            tools.Add(DescribeGisTool);
            tools.Add(InvokeGisTool);
        }
        // A type pattern: it matches only when NativeGis is non-null and also implements the
        // operation port, so a plain native GIS port yields discover, describe and invoke without
        // the four operation tools.
        if (ports.NativeGis is INativeGisOperationApplicationPort)
        {
            // Messages is added before result here, unlike the field order; the returned array
            // follows these Add calls.
            tools.Add(GisOperationStatusTool);
            tools.Add(GisOperationMessagesTool);
            tools.Add(GisOperationResultTool);
            tools.Add(CancelGisOperationTool);
        }

        // The returned array is a new copy per call, so callers cannot alter the cached descriptor
        // set through it.
        return tools.ToArray();
    }

    /// <summary>
    /// Checks the full static set, not the ports-filtered list, so a tool that BuildAvailableTools
    /// omitted still counts as known; a null name returns false before the lookup, where it would
    /// throw.
    /// </summary>
    internal static bool IsKnownTool(string? toolName)
        => toolName is not null && KnownTools.ContainsKey(toolName);

    /// <summary>
    /// Serializes eagerly with default System.Text.Json options, so member names are not
    /// camel-cased and any serialization failure surfaces when the class is first initialized.
    /// </summary>
    private static McpSdkToolDescriptor Descriptor(string name, string description, object schema)
        => new(
            name,
            description,
            JsonSerializer.SerializeToUtf8Bytes(schema),
            null);

    /// <summary>
    /// Used only by get_current_project_status; the empty properties object still serializes as {}
    /// so the schema stays a valid object schema.
    /// </summary>
    private static object EmptyObjectSchema()
        => new
        {
            type = "object",
            properties = new { },
            additionalProperties = false
        };

    /// <summary>
    /// Both properties are required and additionalProperties false rejects any other key, such as a
    /// confirmationToken sent to read_data.
    /// </summary>
    private static object CapabilityArgumentsSchema(string argumentsDescription)
        => new
        {
            type = "object",
            properties = new
            {
                capabilityId = IdentifierProperty("A capabilityId exactly as returned by get_capabilities."),
                arguments = ObjectProperty(argumentsDescription)
            },
            required = new[] { "capabilityId", "arguments" },
            additionalProperties = false
        };

    /// <summary>
    /// Both IDs use IdentifierProperty bounds, so an empty actionId fails the schema's minLength of
    /// 1.
    /// </summary>
    private static object ActionIdentitySchema()
        => new
        {
            type = "object",
            properties = new
            {
                capabilityId = IdentifierProperty("The action capabilityId."),
                actionId = IdentifierProperty("The action/job id returned by run_action.")
            },
            required = new[] { "capabilityId", "actionId" },
            additionalProperties = false
        };

    /// <summary>
    /// description is a projection initializer, so its JSON key comes from the parameter name;
    /// renaming the parameter here, in StringProperty or in ObjectProperty would rename the emitted
    /// key.
    /// </summary>
    private static object IdentifierProperty(string description)
        => new
        {
            type = "string",
            description,
            minLength = 1,
            maxLength = 256
        };

    /// <summary>
    /// Same bounds as IdentifierProperty but without a description, for use as the items schema of
    /// the capabilityIds array.
    /// </summary>
    private static object IdentifierItemSchema()
        => new
        {
            type = "string",
            minLength = 1,
            maxLength = 256
        };

    /// <summary>
    /// Has no length bounds, unlike IdentifierProperty; only run_action's confirmationToken uses
    /// it.
    /// </summary>
    private static object StringProperty(string description)
        => new
        {
            type = "string",
            description
        };

    /// <summary>
    /// Declares only type object, with no properties list or additionalProperties restriction, so
    /// any keys are accepted inside an arguments object.
    /// </summary>
    private static object ObjectProperty(string description)
        => new
        {
            type = "object",
            description
        };
}
