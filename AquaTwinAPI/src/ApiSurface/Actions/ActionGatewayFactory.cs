/*
 * Builds the default ActionGateway by pairing a fixed list of action handlers with the resolver,
 * job registry and optional settings the caller passes in. The handler list is built by calling
 * CreateDefaultHandlers during construction. Because that method constructs new instances on every
 * call, two gateways created here never share handler objects.
 */
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.HostInteraction;
using AquaTwinAPI.Domain.MapDisplay;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.Water;

namespace AquaTwinAPI.ApiSurface.Actions;

public static class ActionGatewayFactory
{
    public static ActionGateway CreateDefault(
        ICapabilityResolver capabilityResolver,
        ActionJobRegistry actionJobs,
        AccessOptions? options = null,
        IHostApprovalPort? hostApprovalPort = null,
        Func<string?>? getAuthorizationContextStamp = null) =>
        new ActionGateway(
            CreateDefaultHandlers(),
            capabilityResolver,
            actionJobs,
            options,
            hostApprovalPort,
            getAuthorizationContextStamp);

    /// <summary>
    /// Returns eight handlers in this order. Each call builds a new list with freshly constructed
    /// handlers.
    /// </summary>
    public static IReadOnlyList<IActionHandler> CreateDefaultHandlers() =>
    [
        new AssetAnalysisMcpActionHandler(),
        new SewerInspectionScoreAndRehabActionHandler(),
        new SewerInspectionValidateActionHandler(),
        new SewerInspectionDrawDefectsActionHandler(),
        new FireFlowCapacityCurveActionHandler(),
        new DigitalTwinMapDisplayActionHandler(),
        new ContourMapActionHandler(),
        new CsvStandaloneTableRegistrationActionHandler()
    ];
}
