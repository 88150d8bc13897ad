/*
 * Child-side contract to read its semantic state, set an element's value by id and invoke a named
 * command.
 */
namespace CyneTra.AssetModule
{
    public interface IScenarioManagerSemanticChild
    {
        ScenarioManagerChildSemanticState ReadScenarioManagerSemanticState();

        void SetScenarioManagerSemanticValue(string elementId, object value);

        void InvokeScenarioManagerSemanticCommand(string command);
    }
}
