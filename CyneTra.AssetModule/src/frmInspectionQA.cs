/*
 * Runs a wizard that samples inspections for quality control and scores them. The welcome page
 * takes either an Access .mdb path or the name of an existing inspection set, plus a sampling
 * percentage. Leaving that page stores a random sample in m_pInspections and runs the async QC
 * pass, which later pages and FillSummary reuse. The detail page shows the sample as a
 * master-detail grid of inspections and their conditions; m_pActiveCondition follows the focused
 * detail row for HoloView. Init must run after construction so that the mask, the inspection list
 * and the Next state are set up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using DevExpress.XtraWizard;
using System.IO;

namespace CyneTra.AssetModule
{
    public partial class frmInspectionQA : Form
    {
        /// <summary>
        /// Random sample chosen when leaving the welcome page; null until then, and bound to both
        /// grids afterwards.
        /// </summary>
        List<Inspection> m_pInspections;
        /// <summary>
        /// Condition focused in the most recently expanded detail view; cleared on every expand,
        /// read by HoloView for a start distance.
        /// </summary>
        Condition m_pActiveCondition = null;
        public frmInspectionQA()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets a percent mask with a default of 0.05, fills the combo with the inspection set
        /// names and leaves Next disabled. Always returns true.
        /// </summary>
        public bool Init()
        {
            txtSamplePercent.Properties.Mask.EditMask = "p";
            txtSamplePercent.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtSamplePercent.Properties.Mask.UseMaskAsDisplayFormat = true;
            // Under the percent mask "0.05" displays as 5%; NextClick converts the text back to a
            // ratio with Pct2Dbl.
            txtSamplePercent.Text = "0.05";

            cmbInspection.Items.Clear();
            var fileNames = AssetService.GetInstance().GetAssetAnalysisFiles(8, AssetNameType.Inspection);
            if (fileNames != null && fileNames.Length > 0)
            {
                var active = AssetService.GetInstance().GetActiveAssetAnalysisName(8, AssetNameType.Inspection);
                foreach (var file in fileNames)
                {
                    // Names are listed without the extension, which is the form
                    // GetPipeInspectionInfo is later called with.
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    cmbInspection.Items.Add(name);
                }
            }
            // Preselects the first name so the existing-inspection path has a value; the combo has
            // no change handler, so selecting a name does not re-run CheckNextButton.
            if (cmbInspection.Items.Count > 0) cmbInspection.SelectedIndex = 0;

            // optPACP starts checked with an empty path, so Next stays off until a radio or the
            // path text changes.
            welcomeWizardPage1.AllowNext = false;
            ControlStatus();

            return true;
        }

        /// <summary>
        /// Setting txtPACP.Text fires txtPACP_TextChanged, which re-evaluates Next; cancelling the
        /// dialog leaves the path as it was.
        /// </summary>
        private void btnPACP_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Microsoft Access files (*.mdb)|*.mdb";
            if (dlg.ShowDialog() != DialogResult.OK) return;
            txtPACP.Text = dlg.FileName;
        }

        /// <summary>
        /// Enables only the inputs of the data source whose radio button is checked.
        /// </summary>
        private void ControlStatus()
        {
            txtPACP.Enabled = optPACP.Checked;
            btnPACP.Enabled = optPACP.Checked;
            cmbInspection.Enabled = optExisting.Checked;
        }

        /// <summary>
        /// Starts from false so every early return leaves Next disabled. For a PACP path, a
        /// non-blank text is enough; the file's existence is only checked in NextClick.
        /// </summary>
        void CheckNextButton()
        {
            welcomeWizardPage1.AllowNext = false;
            if (optPACP.Checked)
            {
                welcomeWizardPage1.AllowNext = !string.IsNullOrWhiteSpace(txtPACP.Text);
            }
            else if (optExisting.Checked)
            {
                string sInsp = cmbInspection.Text;
                if (string.IsNullOrWhiteSpace(sInsp))
                {
                    ServiceModule.ShowMsg("No inspection has been selected.", MessageCategory.Warning, null);
                    return;
                }
                // Here any inspection counts, but NextClick keeps only Active ones, so Next can be
                // enabled for a set whose sample later comes out empty.
                var info = AssetService.GetInstance().GetPipeInspectionInfo(sInsp);
                if(info == null)
                {
                    ServiceModule.ShowMsg("Inspection " + sInsp + " is empty.", MessageCategory.Warning, null);
                    return;
                }
                var inspections = info.Inspections;
                if(inspections != null && inspections.Count > 0)
                {
                    welcomeWizardPage1.AllowNext = true;
                }
                else
                {
                    ServiceModule.ShowMsg("There are no inspections found.", MessageCategory.Warning, null);
                }
            }
        }

        private void optPACP_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
            CheckNextButton();
        }

        private void optExisting_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
            CheckNextButton();
        }

        private void txtPACP_TextChanged(object sender, EventArgs e)
        {
            CheckNextButton();
        }

        /// <summary>
        /// Hides the expand button for inspections with no conditions; rows that are not Inspection
        /// keep the grid's default.
        /// </summary>
        private void gridMaster_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
            GridView view = sender as GridView;
            var inspection = view.GetRow(e.RowHandle) as Inspection;
            if (inspection != null) e.IsEmpty = (inspection.Conditions == null || inspection.Conditions.Count < 1);
        }

        /// <summary>
        /// Supplies the row's own Conditions list as the detail data, so edits in the detail view
        /// change those Condition objects directly.
        /// </summary>
        private void gridMaster_MasterRowGetChildList(object sender, MasterRowGetChildListEventArgs e)
        {
            GridView view = sender as GridView;
            var inspection = view.GetRow(e.RowHandle) as Inspection;
            if (inspection != null) e.ChildList = (inspection.Conditions);
        }

        /// <summary>
        /// Each master row exposes exactly one detail relation.
        /// </summary>
        private void gridMaster_MasterRowGetRelationCount(object sender, MasterRowGetRelationCountEventArgs e)
        {
            e.RelationCount = 1;
        }

        private void gridMaster_MasterRowGetRelationName(object sender, MasterRowGetRelationNameEventArgs e)
        {
            e.RelationName = "Conditions";
        }

        /// <summary>
        /// Sends the focused inspection to HoloView, starting at the focused condition's Distance
        /// when one is set, otherwise at 0.
        /// </summary>
        private void btnHoloView_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if(m_pActiveCondition != null)
            {
                ServiceModule.DrawInspection(new CyneTra.Core.Info.HoloViewInfo(pInspection, null, true, m_pActiveCondition.Distance, true));
            }
            else
            {
                ServiceModule.DrawInspection(new CyneTra.Core.Info.HoloViewInfo(pInspection, null, true, 0, true));
            }
        }

        /// <summary>
        /// Scores each sampled inspection from 100, subtracting 5 per critical, 3 per major and 1
        /// per minor coding error. For example, 2 critical, 1 major and 4 minor give 100 - 10 - 3 -
        /// 4 = 83. It then writes the averages and per-inspection values into txtSummary.
        /// </summary>
        void FillSummary()
        {
            txtSummary.Text = "";
            if (m_pInspections == null) return;

            foreach (var pInsp in m_pInspections)
            {
                int DetailAccuracyPoints = 100;

                // The filter keeps only values ordered above AccurateCoding; values that have no
                // case in the switch deduct nothing.
                var arrCondition = pInsp.Conditions?.Where(p => p.QCCheck > DefectCodeQCError.AccurateCoding);
                if(arrCondition != null)
                {
                    foreach(var pCond in arrCondition)
                    {
                        switch(pCond.QCCheck)
                        {
                            case DefectCodeQCError.AccurateCoding:
                                break;
                            case DefectCodeQCError.CriticalCodeError:
                                DetailAccuracyPoints -= 5;
                                break;
                            case DefectCodeQCError.MajorCodeError:
                                DetailAccuracyPoints -= 3;
                                break;
                            case DefectCodeQCError.MinorCodeError:
                                DetailAccuracyPoints -= 1;
                                break;
                        }
                    }
                }
                // Clamps at zero, so 25 critical errors give 0 rather than -25.
                if (DetailAccuracyPoints < 0) DetailAccuracyPoints = 0;
                pInsp.DetailAccuracyPoints = DetailAccuracyPoints;
            }

            int nSampSize = m_pInspections.Count;
            // HeaderAccuracyLevel is treated as a fraction, so an average of 0.87564 is shown as
            // 87.56 after scaling and rounding to two places.
            double dAvgHdrAccLvl = m_pInspections.Average(p => p.HeaderAccuracyLevel);
            dAvgHdrAccLvl = Math.Round(dAvgHdrAccLvl * 100, 2);
            double dAvgDetAccPts = m_pInspections.Average(p => p.DetailAccuracyPoints);
            
            // Each SelectionFont set before AppendText styles the text appended next, so labels
            // come out bold and values regular.
            txtSummary.DeselectAll();
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("Sampling Size: ");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(nSampSize.ToString());
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Average Header Accuracy Level: ");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(dAvgHdrAccLvl.ToString() + "%");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine +"Average Detail Accuracy Points: ");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(dAvgDetAccPts.ToString());
            foreach (var pInsp in m_pInspections)
            {
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine);
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Inspection: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pInsp.InspectionID.ToString());
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Header Accuracy Level: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                // Per-inspection levels are scaled by 100 but not rounded, unlike the average
                // above.
                txtSummary.AppendText((pInsp.HeaderAccuracyLevel *100).ToString() +"%");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Detail Accuracy Points: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pInsp.DetailAccuracyPoints.ToString());
            }
        }

        /// <summary>
        /// Runs for the page being left, chosen by page name. Setting e.Handled to true keeps the
        /// wizard on the current page.
        /// </summary>
        private async void wizardControl1_NextClick(object sender, WizardCommandButtonClickEventArgs e)
        {
            if (e.Page.Name == "welcomeWizardPage1")
            {
                this.UseWaitCursor = true;

                wizardPageQCHeader.DescriptionText = "";
                // Text that cannot be parsed falls back to 0.0, and any ratio that is not positive
                // blocks Next without a message.
                double rRatio = CyneTra.Core.Utl.StringHandling.Pct2Dbl(txtSamplePercent.Text, 0.0);
                if (rRatio <= 0) { this.UseWaitCursor = false; e.Handled = true; return; }

                List<Inspection> pInspections = null;
                List<Condition> pConditions = null;
                if (optPACP.Checked)
                {
                    string sPACPPath = txtPACP.Text;
                    if (!File.Exists(sPACPPath))
                    {
                        ServiceModule.ShowMsg("PACP DB doesn't exist.", MessageCategory.Warning, null);
                        this.UseWaitCursor = false;
                        e.Handled = true;
                        return;
                    }
                    this.UseWaitCursor = true;
                    // A false result keeps the user on the welcome page; the reader reports its
                    // own errors.
                    bool bResult = InspectionModule.OpenPACPDB(sPACPPath, out pInspections, out pConditions);
                    this.UseWaitCursor = false;
                    if (bResult == false) { e.Handled = true; return; }
                }
                else
                {
                    // The null-conditional chain gives null when the set cannot be loaded, which
                    // is handled just below; only Active inspections are sampled.
                    pInspections = AssetService.GetInstance().GetPipeInspectionInfo(cmbInspection.Text)?.Inspections?.Where(p => p.Active).ToList();
                }
                if (pInspections == null)
                {
                    this.UseWaitCursor = false;
                    e.Handled = true;
                    return;
                }
                int nCount = pInspections.Count;
                if (nCount < 1) { this.UseWaitCursor = false; e.Handled = true; return; }

                // Rounds up so that small samples are not lost. For example, 37 inspections at
                // 0.05 give 1.85, which becomes 2; 10 inspections at 0.01 give 0.1, which becomes
                // 1.
                int nQCCount = (int)Math.Ceiling(nCount * rRatio);
                if (nQCCount < 1) nQCCount = 1;
                m_pInspections = pInspections.PickRandom(nQCCount).ToList();

                this.UseWaitCursor = true;
                // The returned message becomes the header page's QC text; the wait cursor covers
                // the await.
                string sMessage = await InspectionModule.QCInspectionsAsync(m_pInspections);
                this.UseWaitCursor = false;

                txtInspectionQC.Text = sMessage;

                // Rebinding and refreshing show the new sample when the user goes back and samples
                // again.
                gridInspection.DataSource = m_pInspections;
                gridViewInspection.RefreshData();

                if (nQCCount > 1)
                {
                    wizardPageQCHeader.DescriptionText = nQCCount.ToString() + " of " + nCount.ToString() + " inspections have been selected.";
                }
                else
                {
                    wizardPageQCHeader.DescriptionText = nQCCount.ToString() + " of " + nCount.ToString() + " inspection(s) has been selected.";
                }
            }
            else if(e.Page.Name == "wizardPageQCHeader")
            {
                // ForceInitialize builds the master view over the same sample before the detail
                // page is shown.
                grid.DataSource = m_pInspections;
                grid.ForceInitialize();

                gridMaster.OptionsView.ShowGroupPanel = false;
            }
            else if(e.Page.Name == "wizardPageQCDetail")
            {
                // The summary is built when leaving the detail page, so it reflects the condition
                // QC values as they stand after that review.
                FillSummary();
            }
        }

        /// <summary>
        /// Each expand creates a fresh detail view, so the focus handler is attached to it here.
        /// The first column, the inspection ID, is hidden because it repeats the master row.
        /// </summary>
        private void gridMaster_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
            m_pActiveCondition = null;
            GridView view = gridMaster.GetDetailView(e.RowHandle, 0) as GridView;
            if (view == null) return;
            view.FocusedRowChanged += new FocusedRowChangedEventHandler(childView_FocusedRowChanged);
            view.Columns[0].Visible = false;
        }

        /// <summary>
        /// Keeps m_pActiveCondition as the focused detail row, or null when nothing is focused or
        /// the row is not a Condition.
        /// </summary>
        private void childView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            GridView childView = sender as GridView;
            m_pActiveCondition = null;
            if (childView == null) return;
            if (childView.GetFocusedRow() == null) return;
            m_pActiveCondition = childView.GetFocusedRow() as Condition;
            if (m_pActiveCondition == null) return;
        }

        /// <summary>
        /// Sends HoloView a request with no inspection and PauseVideo set; the button's caption is
        /// "Pause".
        /// </summary>
        private void btnGoToDefect_Click(object sender, EventArgs e)
        {
            Inspection pInspection = null;
            var info = new HoloViewInfo(pInspection, null, false, 0, false);
            info.PauseVideo = true;
            ServiceModule.DrawInspection(info);
        }

        /// <summary>
        /// Zooms to the focused inspection's pipe by PipeID, then loads that feature and the
        /// inspection into the property window. An empty PipeID stops with a warning.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            var insp = gridMaster.GetFocusedRow() as Inspection;
            if (insp == null) return;
            //Correct the null PipeID problem
            if (string.IsNullOrEmpty(insp.PipeID))
            {
                ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.Warning, null);
                return;
            }
            Feature pFeature = await AssetModule.SelectPipeByID(insp.PipeID, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pFeature, insp);
            }
        }

        /// <summary>
        /// KeyPreview is on, so F1 reaches this handler even when a child control has the focus.
        /// </summary>
        private void frmInspectionQA_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetModule.ShowAssetHelp(this, 1);
            }
        }

    }
}
