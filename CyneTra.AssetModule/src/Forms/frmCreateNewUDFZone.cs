#nullable disable
namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and description of a new or cloned UDF (unidirectional flushing) zone.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewUDFZone : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewUDFZone()
        {
            m_bAnalysisName = false;
            Text = "New UDF Zone";
        }
    }
}
