/*
 * Defines the string vocabulary for host interaction, namely interaction kinds, element types,
 * element commands and outcome codes, plus identifiers for a WebView2 message contract between
 * host and viewer. It also declares the adapter that acts on these values. The adapter offers two
 * yes/no checks, CanOpen by capability id and host kind and CanHandleInteraction by interaction
 * id. Alongside them sit Open, GetState, SetElement and InvokeElement, each taking its own request
 * type and returning a HostInteractionResult.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

public static class HostInteractionKinds
{
    public const string HostCommand = "hostCommand";
    public const string VisibleSurfaceRegistry = "visibleSurfaceRegistry";
    public const string HostState = "hostState";
    public const string SemanticUi = "semanticUi";
    public const string ViewerBridge = "viewerBridge";
}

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
/// Outcome codes are plain strings, spelled identically to those in ReadOutcome and
/// AquaViewReadOutcome, so a string comparison matches across all three.
/// </summary>
public static class HostInteractionOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}

public static class HostInteractionViewerBridgeContract
{
    /// <summary>
    /// The message and parser constants name the two message directions and their parsing
    /// functions, and the three Source constants hold relative paths to the TypeScript files that
    /// declare them.
    /// </summary>
    public const string ContractId = "aquaview.webview2.messageContract";
    public const string Transport = "WebView2Message";
    public const string HostToViewerMessage = "HostToViewerMessage";
    public const string ViewerToHostMessage = "ViewerToHostMessage";
    public const string HostToViewerParser = "parseHostToViewerMessage";
    public const string ViewerToHostParser = "parseViewerToHostMessage";
    public const string ContractSource = "CyneTra.AquaView/Web/src/standalone/standaloneHostTypes.ts";
    public const string HostToViewerParserSource = "CyneTra.AquaView/Web/src/bridge/hostMessageContract.ts";
    public const string ViewerToHostParserSource = "CyneTra.AquaView/Web/src/standalone/viewerHostCommandContract.ts";
}

public interface IHostInteractionAdapter
{
    /// <summary>
    /// These checks let a caller test whether an adapter fits a capability or interaction before
    /// calling Open or the element methods.
    /// </summary>
    bool CanOpen(string capabilityId, string hostKind);
    bool CanHandleInteraction(string interactionId);

    [SuppressMessage("Design", "CA1716:Identifiers should not match keywords", Justification = "The host interaction action name is Open.")]
    HostInteractionResult Open(HostInteractionOpenRequest request);

    HostInteractionResult GetState(HostInteractionStateRequest request);

    HostInteractionResult SetElement(HostInteractionSetElementRequest request);

    HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request);
}
