/*
 * Shows one standard's defect codes in an editable grid and, when the standard is read-only, locks
 * the grid, Save and Delete. Save writes the non-blank codes back onto the standard and passes it,
 * with the stored asset type, to the asset service. Init must run before the form is shown,
 * because the button handlers use the standard and code list it sets.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Shows the defect code table of one standard for pipes or manholes. Built-in standards are
    /// read-only; a custom standard's codes are edited here and saved back to the project.
    /// </summary>
    public partial class frmDefectCode : DevExpress.XtraEditors.XtraForm
    {
        DefectCodeStandard m_pStandard = null;
        /// <summary>
        /// Wraps the standard's own DefectCodes list, since BindingList does not copy the list it
        /// is given, so grid edits and deletions change that list in place.
        /// </summary>
        BindingList<DefectCode> m_pCodes = null;
        /// <summary>
        /// Becomes true only after the service reports a successful save.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// The sewer asset type (pipe or junction) of the table.
        /// </summary>
        public int AssetType { get; private set; } = -1;

        /// <summary>
        /// The Id of the standard shown.
        /// </summary>
        public string StandardId => m_pStandard?.Id;

        public frmDefectCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false on a null standard and leaves the form unbound.
        /// </summary>
        public bool Init(DefectCodeStandard pStandard, int nAssetType)
        {
            if (pStandard == null)
                return false;

            m_pStandard = pStandard;
            AssetType = nAssetType;
            // The add, edit and remove flags follow IsReadOnly, so the bound grid also refuses
            // changes to a built-in standard.
            m_pCodes = new BindingList<DefectCode>(pStandard.DefectCodes ?? new List<DefectCode>())
            {
                AllowNew = !pStandard.IsReadOnly,
                AllowRemove = !pStandard.IsReadOnly,
                AllowEdit = !pStandard.IsReadOnly
            };
            gridControl1.DataSource = m_pCodes;
            gridView1.OptionsBehavior.Editable = !pStandard.IsReadOnly;
            // The empty new-item row only appears when codes can be added.
            if (!pStandard.IsReadOnly)
                gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();

            btnSave.Enabled = !pStandard.IsReadOnly;
            btnDelete.Enabled = !pStandard.IsReadOnly;
            Text = "Defect Codes - " + pStandard.Name + (pStandard.IsReadOnly ? " (read-only)" : "");
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_pCodes == null || m_pStandard.IsReadOnly)
                return;
            // The selected rows are collected into a list before any removal, because each removal
            // shifts the row handles of the rows below it.
            foreach (DefectCode pCode in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<DefectCode>().ToList())
                m_pCodes.Remove(pCode);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pStandard == null || m_pStandard.IsReadOnly)
                return;
            // Commits a cell still in edit mode to its DefectCode object, so that the last value
            // typed is not lost.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            // Drops rows with a blank Code, such as a new-item row left empty. For example, "BAA",
            // an entry with Code "" and a null entry leave only "BAA".
            m_pStandard.DefectCodes = m_pCodes.Where(p => p != null && !string.IsNullOrWhiteSpace(p.Code)).ToList();
            // On failure, DefectCodes has already been replaced with the filtered list, but the
            // form stays open and m_bOK stays false.
            if (!AssetService.GetInstance().SaveDefectCodeStandard(AssetType, m_pStandard))
            {
                ServiceModule.ShowMsg("Could not save the defect code standard " + m_pStandard.Name + ".", MessageCategory.Error);
                return;
            }

            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
