namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Outfall/system inflow time-series payload. <see cref="SystemSeries"/> is a
/// convenience alias for the first system-scope series when one exists; consumers
/// that need all system-scope graph traces should read <see cref="SystemGraphSeries"/>.
/// </summary>
/// <param name="ScenarioName">The requested scenario name.</param>
/// <param name="Parameter">The graph parameter key.</param>
/// <param name="Units">Display units for the requested parameter.</param>
/// <param name="SystemSeries">First system-scope series, or <see langword="null"/> when absent.</param>
/// <param name="OutfallSeries">All resolved outfall/system series.</param>
/// <param name="SystemGraphSeries">All resolved system-scope series.</param>
/// <param name="Warnings">Non-fatal warnings.</param>
public sealed record SewerSimulationInflowTimeseriesPayload(
    string ScenarioName,
    string Parameter,
    string Units,
    SewerSimulationTimeseries? SystemSeries,
    IReadOnlyList<SewerSimulationTimeseries> OutfallSeries,
    IReadOnlyList<SewerSimulationTimeseries> SystemGraphSeries,
    IReadOnlyList<string> Warnings);
