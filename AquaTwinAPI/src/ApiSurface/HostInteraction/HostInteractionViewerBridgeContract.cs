/*
 * Holds fixed string names for a WebView2 message contract between host and viewer: the message
 * type for each direction, the parser name for each direction, where each is defined, and the
 * transport label.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public static class HostInteractionViewerBridgeContract
{
    public const string ContractId = "aquaview.webview2.messageContract";
    public const string HostToViewerMessage = "HostToViewerMessage";
    public const string ViewerToHostMessage = "ViewerToHostMessage";
    public const string HostToViewerParser = "parseHostToViewerMessage";
    public const string ViewerToHostParser = "parseViewerToHostMessage";
    /// <summary>
    /// The three Source constants are plain path strings; nothing in this class reads or opens
    /// them.
    /// </summary>
    public const string ContractSource = "CyneTra.AquaView/Web/src/standalone/standaloneHostTypes.ts";
    public const string HostToViewerParserSource = "CyneTra.AquaView/Web/src/bridge/hostMessageContract.ts";
    public const string ViewerToHostParserSource = "CyneTra.AquaView/Web/src/standalone/viewerHostCommandContract.ts";
    public const string Transport = "WebView2Message";
}
