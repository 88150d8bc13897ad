using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Edits a group of RDII unit hydrographs: description, tag and rain gage in the property
    /// grid, one row a hydrograph (month, short/medium/long term, R, T, K and the initial
    /// abstraction depths) in the table. OK writes them into the caller's group and sets m_bSave;
    /// Cancel leaves it as it was.
    /// </summary>
    public partial class frmUH : Form
    {
        private UHGroup m_pValue;
        private UHGroup m_pEdit;
        private BindingList<UnitHydrograph> m_pRows;
        public bool m_bSave = false;

        public frmUH()
        {
            InitializeComponent();
        }

        /// <summary>bNew tells a group that is being created from one that is edited.</summary>
        public bool Init(UHGroup pValue, bool bNew = false)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            m_pEdit = JsonConvert.DeserializeObject<UHGroup>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Unit Hydrograph - " : "Unit Hydrograph - ") + pValue.AssetId;
            propertyGrid.SelectedObject = m_pEdit;
            m_pRows = new BindingList<UnitHydrograph>(m_pEdit.UHs ?? new List<UnitHydrograph>()) { AllowNew = true };
            gridValues.DataSource = m_pRows;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            gridValues.EndEdit();
            // SWMM takes one hydrograph for each month and response term.
            var pDuplicate = m_pRows.GroupBy(u => (u.Month, u.Term)).FirstOrDefault(g => g.Count() > 1);
            if (pDuplicate != null)
            {
                ServiceModule.ShowMsg($"{pDuplicate.Key.Month} {pDuplicate.Key.Term} is given more than once.", MessageCategory.Warning);
                return;
            }
            if (m_pRows.Any(u => u.R < 0 || u.T < 0 || u.K < 0))
            {
                ServiceModule.ShowMsg("R, T and K cannot be negative.", MessageCategory.Warning);
                return;
            }

            m_pValue.Description = m_pEdit.Description;
            m_pValue.Tag = m_pEdit.Tag;
            m_pValue.Raingage = m_pEdit.Raingage;
            m_pValue.UHs = m_pRows.ToList();
            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
