using CyneTra.AssetModule.FloodModeling;

namespace CyneTra.AssetModule
{
    public class FloodModelingTools
    {
        public static void FloodReach()
        {
            frmFloodReach frm = new frmFloodReach();
            // If Init fails, no dialog is shown and the active time step stays unchanged.
            if (!frm.Init())
                return;

            frm.ShowDialog();
            // Runs after the dialog closes, whatever result ShowDialog returned.
            DocWinData.Instance.SetActiveTimeStep(frm.m_nTimeStep); // to notify to every oprator that time step is changed.
        }
    }
}
