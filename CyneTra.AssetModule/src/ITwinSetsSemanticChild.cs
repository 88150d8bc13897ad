/*
 * Child-side contract to read twin-set semantic state, set values and run commands.
 */
namespace CyneTra.AssetModule
{
    public interface ITwinSetsSemanticChild
    {
        TwinSetsChildSemanticState ReadTwinSetsSemanticState();

        void SetTwinSetsSemanticValue(string elementId, object value);

        void InvokeTwinSetsSemanticCommand(string command);
    }
}
