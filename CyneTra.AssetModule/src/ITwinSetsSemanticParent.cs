/*
 * Parent-side contract for twin sets: a launch token, semantic state, values and commands, child
 * opens that must first be reserved, a child completion task, and binding and releasing an owner
 * per interaction id.
 */
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public interface ITwinSetsSemanticParent
    {
        string TwinSetsSemanticLaunchToken { get; }

        TwinSetsParentSemanticState ReadTwinSetsSemanticState();

        void SetTwinSetsSemanticValue(string elementId, object value);

        void InvokeTwinSetsSemanticCommand(string command);

        /// <summary>
        /// Returns a reservation that the invoke or cancel call must pass back with the same
        /// interaction id.
        /// </summary>
        string ReserveTwinSetsSemanticChildOpen(string interactionId, string command);

        bool InvokeReservedTwinSetsSemanticChildOpen(string interactionId, string reservation, string command);

        void CancelTwinSetsSemanticChildOpen(string interactionId, string reservation);

        Task GetTwinSetsSemanticChildCompletion();

        void BindTwinSetsSemanticInteractionOwner(string interactionId);

        bool ReleaseTwinSetsSemanticInteractionOwner(string interactionId);
    }
}
