namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// One row of pump runtime + operating-condition data from a sewer simulation.
/// Values are typed (no <see cref="string"/> formatting in the domain).
/// </summary>
/// <param name="PumpId">Pump id.</param>
/// <param name="PercentUtilized">Percent of simulated time the pump was running.</param>
/// <param name="Starts">Count of pump starts across the simulation.</param>
/// <param name="MinFlow">Minimum flow rate over the simulation.</param>
/// <param name="AvgFlow">Average flow rate over the simulation.</param>
/// <param name="MaxFlow">Maximum flow rate over the simulation.</param>
/// <param name="TotalVolume">Total pumped volume for the simulation.</param>
/// <param name="PowerUsage">Power usage for the simulation.</param>
/// <param name="PercentTimeOffCurveLow">Percent of simulated time the pump operated below its pump curve.</param>
/// <param name="PercentTimeOffCurveHigh">Percent of simulated time the pump operated above its pump curve.</param>
public sealed record SewerSimulationPumpRuntimeRow(
    string PumpId,
    double PercentUtilized,
    int Starts,
    double? MinFlow,
    double AvgFlow,
    double? MaxFlow,
    double? TotalVolume,
    double? PowerUsage,
    double? PercentTimeOffCurveLow,
    double? PercentTimeOffCurveHigh
);
