namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Which host shows the AquaView viewer; reads pick geometry and readiness rules by it. Unknown
/// means the request did not say, and the session's host kind applies.
/// </summary>
public enum AquaViewHostKind
{
    Unknown,
    Standalone,
    StandaloneWindow,
    ArcGis,
    ArcGisEmbeddedWebView,
    Embedded,
    ModelModuleEmbedded,
    AquaTwin,
    ExtensionPage,
}
