#nullable disable
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Initial pollutant loading (buildup) of a SWMM subcatchment, one row per pollutant. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public class frmLoading : frmRowListEditor
    {
        public Loading m_pValue = null;

        public frmLoading()
        {
            Name = "frmLoading";
            Text = "Initial Buildup";
        }

        public bool Init(Loading pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            BindRows(pValue.Buildups, p => !string.IsNullOrWhiteSpace(p.Pollut), pRows => m_pValue.Buildups = pRows);
            return true;
        }
    }
}
