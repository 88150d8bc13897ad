#nullable disable
namespace CyneTra.AssetModule.MSX
{
    /// <summary>
    /// Asks for the name and description of a new or cloned multi-species (MSX) water quality model.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewMSX : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewMSX()
        {
            m_bAnalysisName = false;
            Text = "New MSX Model";
        }
    }
}
