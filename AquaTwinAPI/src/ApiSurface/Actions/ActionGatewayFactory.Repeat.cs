/*
 * Supplies the default handler set and a gateway built from it with no capability catalogue, so
 * that gateway routes by CanHandle alone.
 */
using AquaTwinAPI.Domain.MapDisplay;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.Water;

namespace AquaTwinAPI.ApiSurface.Actions;

public static class ActionGatewayFactory
{
    public static ActionGateway CreateDefault()
    {
        return new ActionGateway(CreateDefaultHandlers());
    }

    public static IReadOnlyList<IActionHandler> CreateDefaultHandlers()
    {
        // Array order is routing priority, because the gateway uses the first handler that accepts
        // an ID.
        return new IActionHandler[]
        {
            new AssetAnalysisMcpActionHandler(),
            new SewerInspectionScoreAndRehabActionHandler(),
            new SewerInspectionValidateActionHandler(),
            new SewerInspectionDrawDefectsActionHandler(),
            new FireFlowCapacityCurveActionHandler(),
            new DigitalTwinMapDisplayActionHandler(),
            new ContourMapActionHandler()
        };
    }
}
