#nullable disable
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Treatment of a SWMM node: one treatment expression (Func) per pollutant. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public class frmTreatment : frmRowListEditor
    {
        public Treatment m_pValue = null;

        public frmTreatment()
        {
            Name = "frmTreatment";
            Text = "Treatment";
        }

        public bool Init(Treatment pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            BindRows(pValue.Treatments, p => !string.IsNullOrWhiteSpace(p.Pollut), pRows => m_pValue.Treatments = pRows);
            return true;
        }
    }
}
