#nullable disable
namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Asks for the name and description of a new or cloned surge (transient) model.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewSurge : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewSurge()
        {
            m_bAnalysisName = false;
            Text = "New Surge Model";
        }
    }
}
