#nullable disable
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// The outlets of a SWMM subcatchment: one row per node or subcatchment it drains to. The
    /// rows are written to the value given to Init on Save, which is also m_pValue.
    /// </summary>
    public class frmSubcatchOutlet : frmRowListEditor
    {
        public SubcatchOutlet m_pValue = null;

        public frmSubcatchOutlet()
        {
            Name = "frmSubcatchOutlet";
            Text = "Subcatchment Outlets";
            ClientSize = new System.Drawing.Size(420, 444);
        }

        public bool Init(SubcatchOutlet pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            BindRows(pValue.Outelets, p => !string.IsNullOrWhiteSpace(p.AssetId), pRows => m_pValue.Outelets = pRows);
            return true;
        }
    }
}
