#nullable disable
using CyneTra.Core.Info;
using CyneTra.Core.UDF;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and description of a new flushing sequence of a UDF zone.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewUDFSequence : frmCreateNewName
    {
        public frmCreateNewUDFSequence()
        {
            m_bAnalysisName = false;
            Text = "New UDF Sequence";
        }

        public bool Init(AssetNameInfo pNameInfo, UDFZoneInfo pZoneInfo)
        {
            if (!base.Init(pNameInfo))
                return false;
            Text = "New UDF Sequence" + (string.IsNullOrEmpty(pZoneInfo?.Name) ? "" : " - " + pZoneInfo.Name);
            return true;
        }
    }
}
