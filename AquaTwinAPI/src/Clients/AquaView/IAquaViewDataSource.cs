/*
 * Exposes fourteen synchronous reads of AquaView data, one method per data area from project
 * session to host readiness. Every method takes the same AquaViewReadRequest type and returns an
 * AquaViewReadResult, so a caller picks the data area by picking the method. Terrain here is a
 * plain read, while preparing terrain belongs to a separate asynchronous interface.
 */
namespace AquaTwinAPI.Clients.AquaView;

public interface IAquaViewDataSource
{
    AquaViewReadResult ReadProjectSession(AquaViewReadRequest request);
    AquaViewReadResult ReadScenarioRun(AquaViewReadRequest request);
    AquaViewReadResult ReadStartupFrame(AquaViewReadRequest request);
    AquaViewReadResult ReadFrameTimestep(AquaViewReadRequest request);
    AquaViewReadResult ReadFloodArtifact(AquaViewReadRequest request);
    AquaViewReadResult ReadNetworkAssets(AquaViewReadRequest request);
    AquaViewReadResult ReadInspectionLayers(AquaViewReadRequest request);
    AquaViewReadResult ReadSewerSimulation(AquaViewReadRequest request);
    AquaViewReadResult ReadValveCriticality(AquaViewReadRequest request);
    AquaViewReadResult ReadTerrain(AquaViewReadRequest request);
    AquaViewReadResult ReadViewerSettings(AquaViewReadRequest request);
    AquaViewReadResult ReadGraph(AquaViewReadRequest request);
    AquaViewReadResult ReadDiagnostics(AquaViewReadRequest request);
    AquaViewReadResult ReadHostReadiness(AquaViewReadRequest request);
}
