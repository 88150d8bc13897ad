/*
 * Groups pump runtime rows for one scenario with its flow units and warnings.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.AquaView;

public sealed record SewerSimulationPumpRuntimePayload(
    string ScenarioName,
    string FlowUnits,
    IReadOnlyList<SewerSimulationPumpRuntimeRow> Rows,
    IReadOnlyList<string> Warnings);
