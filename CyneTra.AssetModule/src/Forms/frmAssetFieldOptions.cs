/*
 * Lets the user pick an inspection format and edit each field's caption, visibility, category and
 * decimal places in a grid. Init must run before the form is shown: it fills the format list,
 * copies the caller's rows into m_pEditing and binds the grid to those copies. Show All and Hide
 * All change only the copies. Save writes the copies back onto the caller's objects by index and
 * sets m_bOK, while Cancel leaves the caller's list untouched.
 */
#nullable disable
using CyneTra.Core;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Inspection field options: the inspection format (coding standard) and the caption,
    /// visibility, category and decimal places of each inspection field. On OK the edited
    /// fields are m_pFieldInfos and the chosen format is m_nDefatultFormat.
    /// </summary>
    public partial class frmAssetFieldOptions : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Copies of the caller's rows, one per entry of m_pFieldInfos and in the same order; Save
        /// pairs them with the originals by index.
        /// </summary>
        List<FieldDisplayInfo> m_pEditing = null;
        public List<FieldDisplayInfo> m_pFieldInfos = null;
        public InspectionFormat m_nDefatultFormat = InspectionFormat.NASCCO;
        public bool m_bOK = false;

        public frmAssetFieldOptions()
        {
            InitializeComponent();
        }

        public bool Init(List<FieldDisplayInfo> pFieldInfos, InspectionFormat nFormat)
        {
            // A null or empty list returns false and binds nothing, so the grid stays empty.
            if (pFieldInfos == null || pFieldInfos.Count < 1)
                return false;
            m_pFieldInfos = pFieldInfos;
            m_nDefatultFormat = nFormat;
            m_bOK = false;
            cmbFormat.Items.Clear();
            // Every value of the enum is offered. Setting SelectedItem to nFormat then selects the
            // caller's current format.
            foreach (InspectionFormat nItem in Enum.GetValues(typeof(InspectionFormat)))
                cmbFormat.Items.Add(nItem);
            cmbFormat.SelectedItem = nFormat;
            // The rows are edited on copies so Cancel leaves the fields as they were.
            m_pEditing = pFieldInfos.ConvertAll(p => new FieldDisplayInfo(p.Name, p.Caption, p.Visible, p.Category) { DecimalPlaces = p.DecimalPlaces });
            // The binding list forbids adding and removing rows, which keeps the copy the same
            // length as m_pFieldInfos for the index-paired write-back in Save.
            gridControl1.DataSource = new BindingList<FieldDisplayInfo>(m_pEditing) { AllowNew = false, AllowRemove = false };
            // The Name column stays read-only because it identifies the field; the null check
            // covers a grid that has no such column.
            if (gridView1.Columns["Name"] != null)
                gridView1.Columns["Name"].OptionsColumn.AllowEdit = false;
            gridView1.BestFitColumns();
            return true;
        }

        private void SetAllVisible(bool bVisible)
        {
            foreach (FieldDisplayInfo pInfo in m_pEditing)
                pInfo.Visible = bVisible;
            // The rows were changed directly rather than through the grid, so the view must be
            // told to redraw or it would still show the old check boxes.
            gridView1.RefreshData();
        }

        private void btnShowAll_Click(object sender, EventArgs e) => SetAllVisible(true);

        private void btnHideAll_Click(object sender, EventArgs e) => SetAllVisible(false);

        private void btnSave_Click(object sender, EventArgs e)
        {
            // CloseEditor and UpdateCurrentRow push a value still being typed in a cell into its
            // row before the copies are read; without them that last edit would be lost.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            for (int i = 0; i < m_pFieldInfos.Count; i++)
            {
                m_pFieldInfos[i].Caption = m_pEditing[i].Caption;
                m_pFieldInfos[i].Visible = m_pEditing[i].Visible;
                m_pFieldInfos[i].Category = m_pEditing[i].Category;
                m_pFieldInfos[i].DecimalPlaces = m_pEditing[i].DecimalPlaces;
            }
            // When no format is selected, the previous m_nDefatultFormat is kept.
            if (cmbFormat.SelectedItem is InspectionFormat nSelected)
                m_nDefatultFormat = nSelected;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
