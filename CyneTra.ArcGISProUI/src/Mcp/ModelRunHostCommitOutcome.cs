/*
 * Two immutable records group values reported by the model-run host: a job snapshot and a
 * launch-finalization result.
 */
namespace CyneTra.ArcGISProUI.Mcp;

internal sealed record ModelRunHostJobSnapshot(
    string Status,
    string Message,
    AquaTwinAPI.Domain.Model.ModelRunActionStatusPayload Payload);

internal sealed record ModelRunHostLaunchFinalizationResult(
    bool NativeLaunchAccepted,
    AquaTwinAPI.Domain.Model.ModelRunLaunchFault LaunchFault,
    ModelRunHostLaunchRejection Rejection);
