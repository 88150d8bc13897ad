#nullable disable
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Land use coverage of a SWMM subcatchment: the percent of its area under each land use. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public class frmCoverage : frmRowListEditor
    {
        public Coverage m_pValue = null;

        public frmCoverage()
        {
            Name = "frmCoverage";
            Text = "Land Use Coverage";
        }

        public bool Init(Coverage pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            BindRows(pValue.Landuses, p => !string.IsNullOrWhiteSpace(p.Landuse), pRows => m_pValue.Landuses = pRows);
            return true;
        }
    }
}
