/*
 * Immutable record carrying a sewer simulation summary: scenario name, duration, model options,
 * three routing error values, report step, network element counts and warning messages.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.AquaView;

public sealed record SewerSimulationContextPayload(
    string Title,
    string ActiveScenarioName,
    SewerSimulationDuration Duration,
    string FlowUnits,
    string InfiltrationModel,
    string FlowRouting,
    double SurfaceRunoffError,
    double FlowRoutingError,
    double QualityRoutingError,
    string ReportStep,
    int ReportStepSeconds,
    int ConduitCount,
    int JunctionCount,
    int OutfallCount,
    int PumpCount,
    IReadOnlyList<string> Warnings);
