/*
 * Declares an adapter that first reports whether it can open a capability for a given host kind
 * and whether it handles an interaction id, then opens, reads state, sets an element or invokes an
 * element, each returning a HostInteractionResult.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public interface IHostInteractionAdapter
{
    bool CanOpen(string capabilityId, string hostKind);

    bool CanHandleInteraction(string interactionId);

    HostInteractionResult Open(HostInteractionOpenRequest request);

    HostInteractionResult GetState(HostInteractionStateRequest request);

    HostInteractionResult SetElement(HostInteractionSetElementRequest request);

    HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request);
}
