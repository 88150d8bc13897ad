namespace CyneTra.Mcp;

/// <summary>
/// Protocol-visible identifiers and default loopback binding for the AquaTwin MCP server.
/// </summary>
public static class AquaTwinMcpConstants
{
    /// <summary>
    /// These strings are the names clients call, so renaming one breaks existing callers, and each
    /// must stay unique across this class. Url repeats HostName, Port and Route as a literal, so
    /// changing any of them means editing Url to match.
    /// </summary>
    public const string ToolDiscoverGisTools = "discover_gis_tools";
    public const string ToolDescribeGisTool = "describe_gis_tool";
    public const string ToolInvokeGisTool = "invoke_gis_tool";
    public const string ToolGisOperationStatus = "get_gis_operation_status";
    public const string ToolGisOperationMessages = "get_gis_operation_messages";
    public const string ToolGisOperationResult = "get_gis_operation_result";
    public const string ToolCancelGisOperation = "cancel_gis_operation";

    /// <summary>
    /// Default local HTTP listener port for AquaTwin MCP Host 48217.
    /// </summary>
    public const int Port = 48217;

    /// <summary>
    /// HTTP route path for the MCP endpoint.
    /// </summary>
    public const string Route = "/mcp";

    /// <summary>
    /// Host name used for loopback listener prefixes.
    /// </summary>
    public const string HostName = "localhost";

    /// <summary>
    /// Loopback URL of the MCP endpoint.
    /// </summary>
    public const string Url = "http://localhost:48217/mcp";

    // --- Control-schema tool names ---
    public const string ToolCurrentProjectStatus = "get_current_project_status";
    public const string ToolGetCapabilities = "get_capabilities";
    public const string ToolReadData = "read_data";
    public const string ToolPreviewAction = "preview_action";
    public const string ToolRunAction = "run_action";
    public const string ToolGetActionStatus = "get_action_status";
    public const string ToolCancelAction = "cancel_action";

    // --- Interaction tool names ---
    public const string ToolOpenInteraction = "open_interaction";
    public const string ToolGetInteractionState = "get_interaction_state";
    public const string ToolSetInteractionElement = "set_interaction_element";
    public const string ToolInvokeInteractionElement = "invoke_interaction_element";
}
