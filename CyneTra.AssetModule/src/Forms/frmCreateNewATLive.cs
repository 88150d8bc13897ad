#nullable disable
namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and description of a new live (real-time) model.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewATLive : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewATLive()
        {
            m_bAnalysisName = false;
            Text = "New Live Model";
        }
    }
}
