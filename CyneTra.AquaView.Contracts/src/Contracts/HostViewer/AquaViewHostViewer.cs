/*
 * Declares record payloads that carry viewer settings and a cross-section readiness flag with its
 * message.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewViewerSettingsPayload(AquaViewViewerSettings Settings);

public sealed record AquaViewGraphCrossSectionPayload(bool Ready, string Message);
