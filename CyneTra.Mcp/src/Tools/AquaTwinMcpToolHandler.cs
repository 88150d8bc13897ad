/*
 * Turns MCP tool calls into calls on the host's application ports. CallToolAsync first rejects
 * names the catalog never knew, then names it does not offer for these ports. It then parses the
 * arguments as a JSON object and passes them to CallPortAsync, which builds that tool's port
 * command. Argument readers throw ArgumentException, which CallToolAsync reports as invalid
 * arguments, and every port result goes back through Success. Ports receive the caller's
 * correlation id but only a fingerprint of the session id.
 */
using System.Text;
using System.Text.Json;
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Diagnostics;
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Tools;

/// <summary>
/// Serves the tool catalog over the host's application ports: each tool name is routed to the one
/// port method that carries it, its arguments become that port's validated command, and the port's
/// JSON (and image, where a reader returns one) becomes the tool result.
/// </summary>
internal sealed class AquaTwinMcpToolHandler : IMcpSdkToolHandler
{
    private readonly AquaTwinApplicationPorts _ports;

    internal AquaTwinMcpToolHandler(AquaTwinApplicationPorts ports)
    {
        _ports = ports ?? throw new ArgumentNullException(nameof(ports));
    }

    /// <summary>
    /// The descriptor list is built afresh from the ports on every listing; nothing is cached here.
    /// </summary>
    public ValueTask<McpSdkToolDescriptor[]> ListToolsAsync(CancellationToken cancellationToken) =>
        new(AquaTwinMcpToolCatalog.BuildAvailableTools(_ports));

    public async ValueTask<McpSdkToolCallResult> CallToolAsync(
        string toolName,
        byte[] argumentsJson,
        McpSdkToolCallContext context,
        CancellationToken cancellationToken)
    {
        // The two checks give two kinds of error: an unknown name is an argument error, while a
        // known tool this host does not offer is a tool error.
        if (!AquaTwinMcpToolCatalog.IsKnownTool(toolName))
        {
            return McpSdkToolCallResult.InvalidArguments($"Unknown tool '{toolName}'.");
        }

        // This rebuilds the descriptor list on every call and compares names with ordinal
        // equality, so the name must match exactly, case included.
        if (!AquaTwinMcpToolCatalog.BuildAvailableTools(_ports).Any(tool => tool.Name == toolName))
        {
            return McpSdkToolCallResult.ToolError($"Tool '{toolName}' is not available on this host.");
        }

        try
        {
            // Parsing happens before any port is touched. Malformed JSON, including an empty byte
            // array, throws JsonException and becomes an invalid-arguments result below.
            using var document = JsonDocument.Parse(argumentsJson);
            // A root that is an array, string or number is refused, because every tool reads named
            // members.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return McpSdkToolCallResult.InvalidArguments("Tool arguments must be a JSON object.");
            }

            var arguments = document.RootElement;
            var call = new ApplicationCallContext(
                context.CorrelationId,
                AquaTwinMcpDiagnosticIdentity.FingerprintSession(context.SessionId));
            // arguments points into document, so the document must stay undisposed until
            // CallPortAsync finishes. The readers copy strings and payload bytes into the
            // commands.
            return await CallPortAsync(toolName, arguments, call, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException)
        {
            return McpSdkToolCallResult.InvalidArguments(exception.Message);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return McpSdkToolCallResult.InternalFailure();
        }
    }

    private async ValueTask<McpSdkToolCallResult> CallPortAsync(
        string toolName,
        JsonElement arguments,
        ApplicationCallContext call,
        CancellationToken cancellationToken)
    {
        // Both GIS views are taken up front. operations is null when the GIS port lacks the
        // asynchronous operation interface, which the async invoke branch checks before using it.
        var gis = _ports.NativeGis!;
        var operations = gis as INativeGisOperationApplicationPort;
        switch (toolName)
        {
            case AquaTwinMcpConstants.ToolCurrentProjectStatus:
                return Success(await _ports.ProjectStatus.GetCurrentProjectStatusAsync(call, cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGetCapabilities:
                // An absent includeUnavailable means false, and missing paging arguments default
                // to offset 0 and limit 20.
                return Success(await _ports.Capabilities!.DiscoverCapabilitiesAsync(
                    new CapabilityDiscoveryCommand(
                        OptionalBoolean(arguments, "includeUnavailable") ?? false,
                        OptionalStrings(arguments, "capabilityIds"),
                        OptionalString(arguments, "lane"),
                        OptionalString(arguments, "domain"),
                        OptionalString(arguments, "toolset"),
                        OptionalString(arguments, "query"),
                        OptionalString(arguments, "detailLevel"),
                        OptionalInteger(arguments, "offset") ?? 0,
                        OptionalInteger(arguments, "limit") ?? 20),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolReadData:
                var read = new ReadCapabilityCommand(RequiredString(arguments, "capabilityId"), Payload(arguments, "arguments"));
                // When the reads port also offers content reads, those are used. The
                // ApplicationReadResult overload of Success forwards that result's image
                // attachment.
                return _ports.Reads is IReadApplicationContentPort contentReads
                    ? Success(await contentReads.ReadContentAsync(read, call, cancellationToken).ConfigureAwait(false))
                    : Success(await _ports.Reads!.ReadAsync(read, call, cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolPreviewAction:
                return Success(await _ports.Actions!.PreviewAsync(
                    new ActionPreviewCommand(RequiredString(arguments, "capabilityId"), Payload(arguments, "arguments")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolRunAction:
                return Success(await _ports.Actions!.RunAsync(
                    new ActionRunCommand(
                        RequiredString(arguments, "capabilityId"),
                        OptionalString(arguments, "confirmationToken")!,
                        Payload(arguments, "arguments")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGetActionStatus:
                return Success(await _ports.Actions!.GetStatusAsync(
                    new ActionStatusCommand(RequiredString(arguments, "capabilityId"), RequiredString(arguments, "actionId")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolCancelAction:
                return Success(await _ports.Actions!.CancelAsync(
                    new ActionCancelCommand(RequiredString(arguments, "capabilityId"), RequiredString(arguments, "actionId")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolOpenInteraction:
                return Success(await _ports.Interactions!.OpenAsync(
                    new OpenInteractionCommand(
                        RequiredString(arguments, "capabilityId"),
                        RequiredString(arguments, "hostKind"),
                        Payload(arguments, "arguments")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGetInteractionState:
                return Success(await _ports.Interactions!.GetStateAsync(
                    new InteractionStateCommand(RequiredString(arguments, "interactionId")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolSetInteractionElement:
                return Success(await _ports.Interactions!.SetElementAsync(
                    new SetInteractionElementCommand(
                        RequiredString(arguments, "interactionId"),
                        RequiredString(arguments, "elementId"),
                        Payload(arguments, "value", objectOnly: false)),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolInvokeInteractionElement:
                return Success(await _ports.Interactions!.InvokeElementAsync(
                    new InvokeInteractionElementCommand(
                        RequiredString(arguments, "interactionId"),
                        RequiredString(arguments, "elementId"),
                        Payload(arguments, "arguments")),
                    call,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolDiscoverGisTools:
                // Discovery forwards the whole argument object as raw UTF-8 JSON instead of
                // reading named members.
                return Success(await gis.DiscoverAsync(new ApplicationJsonPayload(Encoding.UTF8.GetBytes(arguments.GetRawText())), cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolDescribeGisTool:
                return Success(await gis.DescribeAsync(RequiredString(arguments, "tool"), cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolInvokeGisTool:
                var tool = RequiredString(arguments, "tool");
                var toolArguments = Payload(arguments, "arguments");
                // Only a JSON true selects the background start. false, null or an absent member
                // runs the tool inline through InvokeAsync.
                if (OptionalBoolean(arguments, "async") == true)
                {
                    // A GIS port without the operation interface cannot start background runs. An
                    // async request then becomes a tool error and does not fall back to running
                    // inline.
                    return operations is null
                        ? McpSdkToolCallResult.ToolError("This host runs native GIS tools inline only.")
                        : Success(await operations.StartAsync(tool, toolArguments, cancellationToken).ConfigureAwait(false));
                }
                return Success(await gis.InvokeAsync(tool, toolArguments, cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGisOperationStatus:
                return Success(await operations!.GetStatusAsync(RequiredString(arguments, "operationId"), cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGisOperationMessages:
                // Message paging defaults to offset 0 and limit 100.
                return Success(await operations!.GetMessagesAsync(
                    RequiredString(arguments, "operationId"),
                    OptionalInteger(arguments, "offset") ?? 0,
                    OptionalInteger(arguments, "limit") ?? 100,
                    cancellationToken).ConfigureAwait(false));
            case AquaTwinMcpConstants.ToolGisOperationResult:
                return Success(await operations!.GetResultAsync(RequiredString(arguments, "operationId"), cancellationToken).ConfigureAwait(false));
            default:
                // Every catalog name not matched above reaches this branch and is handled as a GIS
                // operation cancel by id.
                return Success(await operations!.CancelAsync(RequiredString(arguments, "operationId"), cancellationToken).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// The JSON goes out as text, and as structured content when it is an object.
    /// </summary>
    private static McpSdkToolCallResult Success(ApplicationJsonResult result, ApplicationImageAttachment? image = null)
    {
        // The bytes are copied once and serve as both the text and the structured content. Parsing
        // them only decides whether the root is an object: an array or scalar goes out as text
        // alone.
        var json = result.Utf8Json.ToArray();
        using var document = JsonDocument.Parse(json);
        return McpSdkToolCallResult.Success(
            Encoding.UTF8.GetString(json),
            document.RootElement.ValueKind == JsonValueKind.Object ? json : null,
            image is null ? null : new McpSdkImageContent(image.Bytes, image.MediaType));
    }

    /// <summary>
    /// Read results come here so that their optional image reaches the tool result.
    /// </summary>
    private static McpSdkToolCallResult Success(ApplicationReadResult result) =>
        Success(result.Json, result.ImageAttachment);

    private static string RequiredString(JsonElement arguments, string name) =>
        OptionalString(arguments, name) ?? throw new ArgumentException($"'{name}' is required.", name);

    /// <summary>
    /// Returns null for an absent or null member. Any other kind that is not a string throws; for
    /// example, 5 gives "'name' must be a string.".
    /// </summary>
    private static string? OptionalString(JsonElement arguments, string name) =>
        arguments.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null
            ? value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : throw new ArgumentException($"'{name}' must be a string.", name)
            : null;

    private static bool? OptionalBoolean(JsonElement arguments, string name) =>
        arguments.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null
            ? value.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? value.GetBoolean()
                : throw new ArgumentException($"'{name}' must be a boolean.", name)
            : null;

    /// <summary>
    /// Accepts only numbers that fit Int32. 20 passes, while 20.5 or 3000000000 fails TryGetInt32
    /// and throws.
    /// </summary>
    private static int? OptionalInteger(JsonElement arguments, string name) =>
        arguments.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null
            ? value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number)
                ? number
                : throw new ArgumentException($"'{name}' must be an integer.", name)
            : null;

    /// <summary>
    /// An absent or null member gives an empty array, while an array holding a non-string, such as
    /// ["a", 1], throws. ToArray runs these checks here, inside CallToolAsync's catch, and not
    /// later when the port enumerates the list.
    /// </summary>
    private static IEnumerable<string> OptionalStrings(JsonElement arguments, string name) =>
        arguments.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null
            ? value.ValueKind == JsonValueKind.Array
                ? value.EnumerateArray().Select(item => item.ValueKind == JsonValueKind.String
                    ? item.GetString()!
                    : throw new ArgumentException($"'{name}' must hold strings.", name)).ToArray()
                : throw new ArgumentException($"'{name}' must be an array.", name)
            : [];

    /// <summary>
    /// The named member as the port's bounded JSON payload; a required object unless objectOnly is
    /// false, where any present JSON value passes.
    /// </summary>
    private static ApplicationJsonPayload Payload(JsonElement arguments, string name, bool objectOnly = true)
    {
        // A missing member always throws, even with objectOnly false. A present JSON null passes
        // only when objectOnly is false, and it is sent as the text null.
        if (!arguments.TryGetProperty(name, out var value)
            || (objectOnly && value.ValueKind != JsonValueKind.Object))
        {
            throw new ArgumentException($"'{name}' must be a JSON object.", name);
        }

        // GetRawText returns the member's text as it appeared in the request, so the port receives
        // the caller's own JSON formatting.
        return new ApplicationJsonPayload(Encoding.UTF8.GetBytes(value.GetRawText()));
    }
}
