using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// The open project's state that the Twin Sets catalog reads: a snapshot of the project and its scenarios.
/// </summary>
internal interface IArcGisTwinSetsCatalogHostContext
{
    ArcGisTwinSetsCatalogHostSnapshot Capture();

    IReadOnlyList<ScenarioInfo> ReadScenarios();
}
