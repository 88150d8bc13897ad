using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using Newtonsoft.Json;
using Curve = CyneTra.Editor.SWMM.Curve;
namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Edits a Curve: its header values in the property grid and its points in the
    /// table. OK writes them into the caller's object and sets m_bSave; Cancel leaves it as it
    /// was.
    /// </summary>
    public class frmSWMMCurve : frmGridValuesEditor
    {
        private Curve m_pValue;
        private Curve m_pEdit;
        public bool m_bSave = false;

        public frmSWMMCurve()
        {
            Name = "frmSWMMCurve";
            Text = "Curve";
            SetColumns("X", "Y");
        }

        /// <summary>bNew tells an object that is being created from one that is edited.</summary>
        public bool Init(Curve pValue, bool bNew)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            m_pEdit = JsonConvert.DeserializeObject<Curve>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Curve - " : "Curve - ") + pValue.AssetId;
            propertyGrid.SelectedObject = m_pEdit;
            GridValues.Fill(gridValues, pValue.Values);
            return true;
        }

        protected override void OnOK()
        {
            if (!GridValues.TryReadPoints(gridValues, out float[][] pPoints)) return;
            if (pPoints.Length < 1)
            {
                ServiceModule.ShowMsg("At least one point is needed.", MessageCategory.Warning);
                return;
            }

            m_pValue.Description = m_pEdit.Description;
            m_pValue.Tag = m_pEdit.Tag;
            m_pValue.Type = m_pEdit.Type;
            m_pValue.PumpType = m_pEdit.PumpType;
            m_pValue.Polygon = m_pEdit.Polygon;
            m_pValue.Values = pPoints;
            m_bSave = true;
            Close();
        }

    }
}
