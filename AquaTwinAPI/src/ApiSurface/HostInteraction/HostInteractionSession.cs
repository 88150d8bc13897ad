/*
 * Data carried in host interaction payloads: a session snapshot with its elements and validation
 * messages, and a wrapper that can hold a parent session plus child sessions. The gateway reads
 * InteractionId, CapabilityId and HostKind from each session to route and re-check later calls.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostInteractionSession
{
    public string InteractionId { get; init; } = string.Empty;

    public string CapabilityId { get; init; } = string.Empty;

    public string HostKind { get; init; } = string.Empty;

    /// <summary>
    /// Collections default to empty arrays, so a session built without them never exposes null
    /// lists.
    /// </summary>
    public IReadOnlyList<HostInteractionValidationMessage> ValidationMessages { get; init; } =
        Array.Empty<HostInteractionValidationMessage>();

    public IReadOnlyList<HostInteractionElement> Elements { get; init; } = Array.Empty<HostInteractionElement>();
}

/// <summary>
/// The gateway remembers Session, ChildSession and every entry of ChildSessions that has an
/// interaction ID; it does not read the remaining fields.
/// </summary>
public sealed class HostInteractionChildSessionPayload
{
    public HostInteractionSession? Session { get; init; }

    public HostInteractionSession? ChildSession { get; init; }

    public IReadOnlyList<HostInteractionSession> ChildSessions { get; init; } = Array.Empty<HostInteractionSession>();

    public string ChildInteractionId { get; init; } = string.Empty;

    public string ReportInteractionId { get; init; } = string.Empty;

    public string? FilePath { get; init; }

    public string? ContentType { get; init; }

    public string SurfaceKind { get; init; } = string.Empty;

    public string SemanticKey { get; init; } = string.Empty;

    public bool ExportFailed { get; init; }
}

public sealed class HostInteractionValidationMessage
{
    public string Severity { get; init; } = string.Empty;

    public string Code { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;
}

public sealed class HostInteractionElement
{
    public string ElementId { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string ElementType { get; init; } = string.Empty;

    /// <summary>
    /// An element counts as enabled and visible unless set otherwise.
    /// </summary>
    public bool IsEnabled { get; init; } = true;

    public bool IsVisible { get; init; } = true;

    public object? Value { get; init; }

    public IReadOnlyList<string> SupportedCommands { get; init; } = Array.Empty<string>();
}

public sealed class HostInteractionCommand
{
    public string CommandId { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public bool RequiresConfirmation { get; init; }
}
