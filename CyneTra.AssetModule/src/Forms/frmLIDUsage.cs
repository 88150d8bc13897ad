#nullable disable
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Low impact development (LID) controls placed in a SWMM subcatchment: which LID, how many units and their area. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public class frmLIDUsage : frmRowListEditor
    {
        public LIDUsage m_pValue = null;

        public frmLIDUsage()
        {
            Name = "frmLIDUsage";
            Text = "LID Usage";
        }

        public bool Init(LIDUsage pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            BindRows(pValue.LIDs, p => !string.IsNullOrWhiteSpace(p.LID), pRows => m_pValue.LIDs = pRows);
            return true;
        }
    }
}
