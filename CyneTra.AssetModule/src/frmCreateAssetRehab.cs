/*
 * Hosts an editor for a rehab decision tree. Init binds the tree's process list to an org-chart
 * diagram controller. Toolbar buttons add or edit branches through frmAssetRehabAddBranch,
 * validate the tree, or run it to produce rehab plans that are shown in a detail report. Init must
 * run before the button and closing handlers, because they read m_pRehabInfo. Adding, editing and
 * running mark the form dirty, and closing a dirty form asks whether to save, with m_bOK telling
 * the caller whether a save happened.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraDiagram;
using DevExpress.XtraDiagram.Bars;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule
{
    public partial class frmCreateAssetRehab : Form
    {
        /// <summary>
        /// Set by add, edit and run; the closing prompt appears only while this is true.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Read by the caller after the form closes; it becomes true only when the user chose Yes
        /// and the info was saved to the database.
        /// </summary>
        public bool m_bOK = false;
        private IContainer components = null;

        public frmCreateAssetRehab()
        {
            InitializeComponent();
        }

        public bool Init(RehabInfo pRehabInfo)
        {
            m_pRehabInfo = pRehabInfo;
            // Rows are keyed by ID and linked to their parent through ParendID, so the controller
            // builds the tree from the flat RehabProcesses list.
            diagramOrgChartController1.KeyMember = "ID";
            diagramOrgChartController1.ParentMember = "ParendID";
            diagramOrgChartController1.DataSource = m_pRehabInfo.RehabProcesses;
            diagramCommandNewFileBarButtonItem1.Visibility = BarItemVisibility.Never;
            // Both flags are reset so each Init starts with no pending save and no reported save.
            m_bDirty = false;
            m_bOK = false;

            return true;
        }

        private void barButtonItemRun_ItemClick(object sender, ItemClickEventArgs e)
        {
            // When validation fails the run stops here without any message from this form.
            if (!AssetModule.ValidateRehabDecisionTree(m_pRehabInfo.RehabProcesses)) return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                var pRS = AssetModule.RunRehabDecisionTree(m_pRehabInfo.RehabProcesses);

                // The cursor is restored on the success path here, and by the catch block when the
                // run throws.
                Cursor.Current = Cursors.Default;

                if (pRS != null && pRS.Count > 0)
                {
                    DisplayAssetRehabPlan(pRS);
                } 
                // Stored even when null or empty: a null result keeps the R&R save prompt on
                // closing, while an empty but non-null list switches it to the CIP prompt.
                m_pRehabInfo.RehabPlans = pRS;
                m_bDirty = true;
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private void DisplayAssetRehabPlan(System.Collections.Generic.List<RehabPlan> pRehabList)
        {
            AssetModule.AssetRiskDetailReport(Report.DetailReportType.RehabResult, pRehabList);
        }

        private async void barButtonAdd_ItemClick(object sender, ItemClickEventArgs e)
        {
            var form = new frmAssetRehabAddBranch();
            // ShowDialog runs only if InitAsync returns true; on OK the diagram is refreshed so it
            // reflects RehabProcesses, otherwise the branch form is disposed.
            if (await form.InitAsync(m_pRehabInfo.RehabProcesses)) form.ShowDialog();

            if (form.m_bOK) diagramOrgChartController1.Refresh();
            else form.Dispose();

            // Marked dirty even when the dialog was cancelled or never shown, so closing will
            // still prompt.
            m_bDirty = true;
        }

        private void barButtonValidate_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (AssetModule.ValidateRehabDecisionTree(m_pRehabInfo.RehabProcesses))
            {
                MessageBox.Show("The decision tree has been validated successfully.");
            }
        }

        private async void barButtonEdit_ItemClick(object sender, ItemClickEventArgs e)
        {
            var pItems = diagramControl1.SelectedItems;

            // With nothing selected the button does nothing; with several selected, only the first
            // item is edited.
            if (pItems.Count == 0) return;

            // The as cast yields null when the item's DataContext is not a ProcessInfo, and that
            // null is passed on to InitAsync.
            var pClassInfo = pItems[0].DataContext as ProcessInfo;

            var form = new frmAssetRehabAddBranch();
            if (await form.InitAsync(m_pRehabInfo.RehabProcesses, pClassInfo)) form.ShowDialog();

            if (form.m_bOK) diagramOrgChartController1.Refresh();
            else form.Dispose();

            m_bDirty = true;
        }

        private void diagramOrgChartController1_UpdateItem(object sender, DiagramUpdateItemEventArgs e)
        {

        }

        private void diagramOrgChartController1_CustomLayoutItems(object sender, DiagramCustomLayoutItemsEventArgs e)
        {

        }

        private void diagramCommandSaveFileBarButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {

        }

        private void frmAssetRehab_FormClosing(object sender, FormClosingEventArgs e)
        {
            // An unchanged form closes without asking.
            if (!m_bDirty) return;
          
            // A missing plan list means only the tree was edited, so the R&R wording is used;
            // after a run the CIP wording is used, but both save the whole RehabInfo.
            if (m_pRehabInfo.RehabPlans == null)
            {
                var result = MessageBox.Show("Do you want to save R&R Diagram to DB?", "R&R", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    AssetService.GetInstance().SaveRehabInfoToDB(m_pRehabInfo);
                    m_bOK = true;
                }
                else if (result == DialogResult.Cancel)
                {
                    // Cancel keeps the form open; No closes it without saving and leaves m_bOK
                    // false.
                    e.Cancel = true;
                }
            }
            else
            {
                var result = MessageBox.Show("Do you want to save CIP results to DB?", "CIP", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    AssetService.GetInstance().SaveRehabInfoToDB(m_pRehabInfo);
                    m_bOK = true;
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void diagramCommandNewFileBarButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit dispose, not when called
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
