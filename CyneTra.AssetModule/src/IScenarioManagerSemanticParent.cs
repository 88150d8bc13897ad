/*
 * Parent-side contract for a scenario manager: it exposes a launch token and semantic state, takes
 * values and commands, opens child dialogs through a reservation step, tracks one owner per
 * interaction id, and offers tasks that complete when a child closes or a scenario activation is
 * observed.
 */
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public interface IScenarioManagerSemanticParent
    {
        string ScenarioManagerSemanticLaunchToken { get; }

        ScenarioManagerParentSemanticState ReadScenarioManagerSemanticState();

        void SetScenarioManagerSemanticValue(string elementId, object value);

        void InvokeScenarioManagerSemanticCommand(string command);

        /// <summary>
        /// The reservation string returned here is what the invoke and cancel calls take back,
        /// paired with the same interaction id.
        /// </summary>
        string ReserveScenarioManagerSemanticChildOpen(string interactionId, string command);

        bool InvokeReservedScenarioManagerSemanticChildOpen(string interactionId, string reservation, string command);

        void CancelScenarioManagerSemanticChildOpen(string interactionId, string reservation);

        Task GetScenarioManagerSemanticChildCompletion();

        Task<ScenarioActivationObservation> GetScenarioActivationCompletion();

        void BindScenarioManagerSemanticInteractionOwner(string interactionId);

        bool ReleaseScenarioManagerSemanticInteractionOwner(string interactionId);
    }
}
