#nullable disable
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.RDII
{
    /// <summary>
    /// Asks for the name and description of a new or cloned RDII calibration, or of an RDII sensitivity run.
    /// Name and Comment are written to the AssetNameInfo on OK (see frmCreateNewName).
    /// </summary>
    public class frmCreateNewRDIICal : CyneTra.AssetModule.frmCreateNewName
    {
        public frmCreateNewRDIICal()
        {
            m_bAnalysisName = false;
            Text = "New RDII Calibration";
        }

        public bool Init(AssetNameInfo pNameInfo, bool bSensitivity = false)
        {
            if (!base.Init(pNameInfo))
                return false;
            Text = bSensitivity ? "New RDII Sensitivity" : "New RDII Calibration";
            return true;
        }
    }
}
