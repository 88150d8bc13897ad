#nullable disable
namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and description of a new or cloned calibration.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewCal : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewCal()
        {
            m_bAnalysisName = false;
            Text = "New Calibration";
        }
    }
}
