/*
 * Host callbacks for switching scenarios: begin and end the switch, load the model, refresh
 * combos, properties and drawing, mark dirty.
 */
namespace CyneTra.AssetModule
{
    public interface IScenarioActivationHost
    {
        void BeginScenarioSwitch();

        void CompleteScenarioModelLoad(bool isWater);

        void UpdateScenarioComboValues();

        void RefreshScenarioProperties();

        void RedrawScenario(bool force);

        void MarkScenarioProjectDirty();

        void EndScenarioSwitch();
    }
}
