/*
 * Checks two agent paths against the host's own services. The first is an asset attributes read
 * that names a type with no register slot: it must answer notReady rather than fail. The second is
 * a valve criticality preview for listed valves: it must report the isolation method resolved from
 * the project options. The first goes through the ArcGIS read gateway over the shared AssetService
 * instance. The second joins ValveCriticalityActionHandler to a test runner inside an
 * ActionGateway.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// Asset reads naming a type the register has no slot for, and valve criticality on the saved
/// isolation method, through the read gateway and the action handler the server joins.
/// </summary>
public class AgentAssetTypeAndValveTests
{
    [Fact]
    public void AssetReadsOfATypeWithoutARegisterSlotAreNotReady()
    {
        // An existing AssetService instance is reused when there is one, so the register info set
        // next replaces whatever an earlier test in the process left on it.
        var service = CyneTra.Application.AssetService.GetInstance() ?? new CyneTra.Application.AssetService(new Prism.Events.EventAggregator());
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetCategory = CyneTra.Core.Common.AssetCategory.Water, AssetDataPath = Path.GetTempPath() };
        // The empty list adds no handlers of the test's own, so the asset read is answered by what
        // the factory itself builds in.
        var gateway = ReadGatewayFactory.CreateArcGis([]);

        // The type is tried as a name and as a number in text; both must be refused the same way.
        foreach (string type in new[] { "Hydrant", "22" })
        {
            var read = gateway.Read(new ReadRequest { CapabilityId = "asset.attributes.read", Arguments = JsonDocument.Parse($$"""{"assetDomain":"water","assetType":"{{type}}","assetId":"H1"}""").RootElement.Clone() });

            Assert.Equal("notReady", read.Outcome);
            // The text is searched for in the serialized payload and the message together, so the
            // check holds whichever of the two carries it.
            Assert.Contains("Asset type must be", JsonSerializer.Serialize(read.Payload) + read.Message);
        }
    }

    [Fact]
    public void ValveListEvaluationResolvesTheSavedSystemValveMethod()
    {
        var runner = new ValveRunner();
        var access = AquaTwinTestHost.Access(AiAutomationMode.FullAccess);
        // The shared provider list has no valve capability, so the valve provider is added to it
        // as Available.
        var gateway = new ActionGateway([new ValveCriticalityActionHandler(runner)], new CapabilityCatalog([.. AquaTwinTestHost.Providers(), new ValveCriticalityActionCapabilityProvider(CapabilityAvailability.Available)], access), new ActionJobRegistry(), access);

        var preview = gateway.Preview(new ActionPreviewRequest
        {
            CapabilityId = ValveCriticalityActionHandler.EvaluateValvesListCapabilityId,
            Arguments = JsonDocument.Parse("""{"valveIds":["V301","V302"]}""").RootElement.Clone()
        });

        Assert.Equal("success", preview.Outcome);
        var prepared = Assert.IsType<ValveCriticalityActionPreview>(preview.Payload);
        // Only valveIds were sent, so this isolationMethod comes from ResolveOptions in
        // ValveRunner and not from the arguments.
        Assert.Equal("SystemValve", prepared.EffectiveOptions["isolationMethod"]);
        Assert.Equal(new[] { "V301", "V302" }, prepared.MatchedValveIds);
    }

    /// <summary>
    /// The host's side: it resolves the request against the project's saved settings (isolation by
    /// system valves) and matches the valves asked for.
    /// </summary>
    private sealed class ValveRunner : IValveCriticalityActionRunner
    {
        public ActionResult Preview(ValveCriticalityActionRequest request)
        {
            try
            {
                // Resolves the request against water register info and a newly made
                // OptionBreakConsequence; the test above expects this to give the SystemValve
                // isolation method.
                var resolved = request.ResolveOptions(new CyneTra.Core.Info.AssetRegInfo { AssetCategory = CyneTra.Core.Common.AssetCategory.Water }, new CyneTra.Core.Water.OptionBreakConsequence());
                return ActionResult.Success(request.CapabilityId, "host", new ValveCriticalityActionPreview
                {
                    CapabilityId = request.CapabilityId,
                    RequestedValveIds = request.ValveIds,
                    MatchedValveIds = request.ValveIds,
                    EffectiveOptions = resolved.EffectiveOptions,
                    OptionSources = resolved.OptionSources
                });
            }
            catch (ArgumentException exception)
            {
                // Option errors come as ArgumentException and turn into invalidRequest, with the
                // diagnostic that GetDiagnostic draws from the exception, so they never escape the
                // preview.
                return ActionResult.InvalidRequest(request.CapabilityId, exception.Message, ValveCriticalityArguments.GetDiagnostic(exception));
            }
        }

        /// <summary>
        /// Only preview is exercised, so run, status and cancel all answer notSupported.
        /// </summary>
        public ActionResult Run(ValveCriticalityActionRequest request, ValveCriticalityActionPreview preparedPreview, AquaTwinAPI.ApiSurface.Authorization.ExecutionStartAuthorization executionStart, ActionJobContext jobContext) =>
            ActionResult.NotSupported(request.CapabilityId);

        public ActionResult GetStatus(ActionStatusRequest request) => ActionResult.NotSupported(request.CapabilityId);

        public ActionResult Cancel(ActionCancelRequest request) => ActionResult.NotSupported(request.CapabilityId);
    }
}
