namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// One outfall/system series: a single parameter sampled at each simulation step.
/// </summary>
/// <param name="Id">Series identifier.</param>
/// <param name="Label">Display label.</param>
/// <param name="Timesteps">Timestamps, parallel to <paramref name="Values"/>.</param>
/// <param name="Values">Sampled values aligned 1:1 with <paramref name="Timesteps"/>.</param>
/// <param name="Units">Display units when present.</param>
public sealed record SewerSimulationTimeseries(
    string Id,
    string Label,
    IReadOnlyList<string> Timesteps,
    IReadOnlyList<double> Values,
    string? Units);
