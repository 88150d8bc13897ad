/*
 * String id constants for host-interaction element types, element commands, interaction kinds and
 * result outcomes.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

/// <summary>
/// Stable element type ids.
/// </summary>
public static class HostInteractionElementTypes
{
    public const string Asset = "asset";
    public const string State = "state";
    public const string Window = "window";
    public const string SemanticUi = "semanticUi";
    public const string ViewerBridge = "viewerBridge";
}

public static class HostInteractionElementCommands
{
    public const string Highlight = "highlight";
    public const string Select = "select";
    public const string Zoom = "zoom";
    public const string Open = "open";
    public const string Focus = "focus";
    public const string Invoke = "invoke";
}

/// <summary>
/// Stable interaction kind ids.
/// </summary>
public static class HostInteractionKinds
{
    public const string HostCommand = "hostCommand";
    public const string HostState = "hostState";
    /// <summary>
    /// This and ViewerBridge share their string values with the element type constants of the same
    /// names, so a bare string does not show which set it belongs to.
    /// </summary>
    public const string SemanticUi = "semanticUi";
    public const string ViewerBridge = "viewerBridge";
    public const string VisibleSurfaceRegistry = "visibleSurfaceRegistry";
}

/// <summary>
/// Stable outcome codes for public host-interaction contract results.
/// </summary>
public static class HostInteractionOutcome
{
    /// <summary>
    /// The first four values equal the ActionOutcome constants of the same names; Cancelled exists
    /// only in this set.
    /// </summary>
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
    public const string Cancelled = "cancelled";
}
