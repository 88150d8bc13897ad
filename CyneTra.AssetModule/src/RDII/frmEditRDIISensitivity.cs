using CyneTra.Application;
using CyneTra.Core.Calibration;

namespace CyneTra.AssetModule.RDII
{
    /// <summary>
    /// The RDII sensitivity editor: the RDII calibration editor over an RDIICalibrationInfo kept
    /// in the RDIISensitivity folder.
    /// </summary>
    public class frmEditRDIISensitivity : frmEditRDIICal
    {
        public new bool Init(RDIICalibrationInfo pInfo)
        {
            if (!base.Init(pInfo)) return false;
            Text = "RDII Sensitivity - " + pInfo.Name + (string.IsNullOrEmpty(pInfo.Description) ? "" : " - " + pInfo.Description);
            return true;
        }

        protected override void SaveInfo(RDIICalibrationInfo pInfo)
        {
            AssetService.GetInstance().SaveRDIISensitivityInfo(pInfo);
        }
    }
}
