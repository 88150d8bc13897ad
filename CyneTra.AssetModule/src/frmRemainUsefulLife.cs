/*
 * Edits and runs a Remaining Useful Life definition held in m_pRULInfo against the active asset
 * layer. InitAsync fills the field list and selection state from the layer, then ReadData copies
 * the definition into the controls. Change events on those controls mark the form dirty.
 * SynchronizeDefinitionFromControls copies the control values back before every run, save or
 * asset-group edit. Closing the form prompts to save when there are unsaved changes, unless a
 * semantic close set the bypass flag first.
 */
using ArcGIS.Desktop.Mapping;
using System.Threading.Tasks;
using System;
using System.Windows.Forms;
using CyneTra.Core.Utl;
using CyneTra.Core.Rehab;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule.Risk;
using ArcGIS.Desktop.Internal.Carto;

namespace CyneTra.AssetModule
{
    /// <summary> Remaining Useful Life Facility </summary>
    public partial class frmRemainUsefulLife : Form
    {
        public frmRemainUsefulLife()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent, so the designer's initial property
            // settings do not mark the form dirty.
            optML.CheckedChanged += new System.EventHandler(DefinitionControlChanged);
            optGIS.CheckedChanged += new System.EventHandler(DefinitionControlChanged);
            cmbInstallYearField.TextChanged += new System.EventHandler(DefinitionControlChanged);
            cmbInstallYearField.SelectedIndexChanged += new System.EventHandler(DefinitionControlChanged);
            txtDefaultLife.TextChanged += new System.EventHandler(DefinitionControlChanged);
            chkSelection.CheckedChanged += new System.EventHandler(DefinitionControlChanged);
        }

        /// <summary>
        /// Stays null until InitAsync runs. Every path that reads from or writes to the definition
        /// depends on it being set.
        /// </summary>
        private RULInfo? m_pRULInfo;
        /// <summary>
        /// Set while InitAsync fills the controls, so loading a saved definition is not counted as
        /// a user edit.
        /// </summary>
        private bool m_bSuppressDefinitionChanged = false;
        /// <summary>
        /// Lets the FormClosing handler skip the save prompt for closes started through the
        /// semantic commands.
        /// </summary>
        private bool m_bSemanticCloseWithoutPrompt = false;

        #region Initialization

        public async Task<bool> InitAsync(RULInfo? pRULInfo)
        {
            m_bSuppressDefinitionChanged = true;
            try
            {
                // The definition is stored before the layer check, so it stays attached even when
                // initialization returns false.
                m_pRULInfo = pRULInfo;

                //Get pipe segment layer
                FeatureLayer? pLayer = AssetModule.GetActiveAssetLayer();
                if (pLayer == null)
                {
                    ServiceModule.ShowMsg("Could not locate active asset layer.", CyneTra.Core.Common.MessageCategory.Warning);
                    return false;
                }

                await LayerWrapper.PopulateFieldCombo(pLayer, cmbInstallYearField, "InstallDate", false);
                var selectionCount = await LayerWrapper.SelectionCount(pLayer);
                // The checkbox is first checked and enabled from the live selection count.
                // ReadData then overwrites the checked state with the saved SelectionOnly, which
                // can leave a disabled box checked. Saving ignores a disabled box.
                chkSelection.Checked = selectionCount > 0;
                chkSelection.Enabled = selectionCount > 0;
                if (selectionCount > 0)
                {
                    chkSelection.Text = "Apply to selected assets only (" + selectionCount + " asset(s) selected).";
                }

                return ReadData();
            }
            finally
            {
                // Runs on early return and on exceptions as well, so later control edits always
                // mark the form dirty again.
                m_bSuppressDefinitionChanged = false;
            }
        }

        #endregion

        #region Processing

        private bool ReadData()
        {
            // A stored value of 0 selects the ML option. Every other value selects GIS.
            if (m_pRULInfo.LOFDataSource == 0)
                optML.Checked = true;
            else
                optGIS.Checked = true;

            WinControl.SelectComboItem(cmbInstallYearField, m_pRULInfo.InstallYrFld);
            txtDefaultLife.Text = m_pRULInfo.DefaultLife.ToString();
            chkSelection.Checked = m_pRULInfo.SelectionOnly;

            return true;
        }

        private bool SynchronizeDefinitionFromControls()
        {
            // Reverses the ReadData mapping: ML becomes 0 and GIS becomes 1.
            if (optML.Checked)
                m_pRULInfo.LOFDataSource = 0;
            else
                m_pRULInfo.LOFDataSource = 1;
            m_pRULInfo.InstallYrFld = cmbInstallYearField.Text;
            m_pRULInfo.DefaultLife = StringHandling.Str2Dbl(txtDefaultLife.Text, 0);
            m_pRULInfo.SelectionOnly = chkSelection.Checked && chkSelection.Enabled;
            // Returns true on every path here. Callers still check the result.
            return true;
        }

        private bool SaveData()
        {
            if (!SynchronizeDefinitionFromControls())
                return false;

            bool ok = AssetService.GetInstance().SaveRULInfoToDB(m_pRULInfo);
            if (ok == false) return false;

            // The dirty flag is cleared only after the database save reports success, so a failed
            // save keeps the close prompt active.
            m_bDirty = false;
            return true;
        }
        #endregion
        private bool m_bDirty = false;
        private void MarkDirty()
        {
            m_bDirty = true;
        }

        private void DefinitionControlChanged(object? sender, EventArgs e)
        {
            // Ignores events while loading and before any definition is attached.
            if (!m_bSuppressDefinitionChanged && m_pRULInfo != null)
            {
                MarkDirty();
            }
        }

        private bool bValueChanging = false;

        private async void btnRun_Click(object? sender, EventArgs? e)
        {
            // On success the report opens straight away. Failures show a warning through the
            // showMessages path.
            if (await RunRulCalculationAsync(true))
            {
                ShowRulReport(true);
            }
        }

        private async Task<bool> RunRulCalculationAsync(bool showMessages)
        {
            // Copies the control values into the definition first, so the run uses what is
            // currently on screen.
            if (!SynchronizeDefinitionFromControls())
                return false;

            AssetAnalysisRulRunResult result = await AssetAnalysisRunService.RunRulAsync(
                AssetService.GetInstance(),
                m_pRULInfo!);
            if (!result.Success)
            {
                if (showMessages)
                {
                    ServiceModule.ShowMsg(result.Message, CyneTra.Core.Common.MessageCategory.Warning);
                    return false;
                }
                throw new InvalidOperationException(result.Message);
            }

            // A successful run leaves results that have not been saved yet, so the form is marked
            // dirty and a later close will prompt.
            m_bDirty = true;
            return true;
        }

        //Clear Results;
        private void btnClear_Click(object? sender, EventArgs? e)
        {
            DialogResult result = MessageBox.Show("Are you sure you want to clear the previous Remaining Useful Life results?", "Remaining Useful Life", MessageBoxButtons.YesNoCancel);
            if (result == DialogResult.Yes)
            {
            }
        }

        private void btnPipeReport_Click(object? sender, EventArgs? e)
        {
            ShowRulReport(true);
        }

        private void ShowRulReport(bool showMessages)
        {
            // A null result list and an empty result list are handled the same way. The caller
            // chooses a warning message or an exception.
            if (m_pRULInfo.RULResults == null || m_pRULInfo.RULResults.Count < 1)
            {
                if (showMessages)
                    ServiceModule.ShowMsg("The results of Remaining Useful Life are empty.", CyneTra.Core.Common.MessageCategory.Warning);
                else
                    throw new InvalidOperationException("The results of Remaining Useful Life are empty.");
                return;
            }
            AssetModule.AssetRiskDetailReport(DetailReportType.RULResult, m_pRULInfo.RULResults, "", -1);
        }

        private bool TryCloseSemantic()
        {
            // Refuses to close while edits are unsaved, so a semantic caller must save or cancel
            // first.
            if (m_bDirty)
            {
                throw new InvalidOperationException("Remaining Useful Life has unsaved changes.");
            }

            // The flag must be set before Close, because Close raises FormClosing, and that
            // handler checks this flag.
            m_bSemanticCloseWithoutPrompt = true;
            Close();
            return true;
        }

        private void DiscardAndCloseSemantic()
        {
            // Closes without saving, so any unsaved changes are lost.
            m_bSemanticCloseWithoutPrompt = true;
            Close();
        }

        private async Task<frmRULAssetGroup> CreateAssetGroupFormAsync()
        {
            if (m_pRULInfo == null)
            {
                throw new InvalidOperationException("Remaining Useful Life definition is not initialized.");
            }

            // Copies the control values into the definition so the dialog sees the current
            // settings.
            if (!SynchronizeDefinitionFromControls())
            {
                throw new InvalidOperationException("Remaining Useful Life definition could not be synchronized.");
            }

            frmRULAssetGroup frm = new frmRULAssetGroup();
            // Handlers are attached before InitAsync and detached again if it fails, so a failed
            // dialog keeps no references to this form.
            frm.DefinitionChanged += AssetGroupDefinitionChanged;
            frm.FormClosed += AssetGroupFormClosed;
            if (!await frm.InitAsync(m_pRULInfo))
            {
                frm.DefinitionChanged -= AssetGroupDefinitionChanged;
                frm.FormClosed -= AssetGroupFormClosed;
                throw new InvalidOperationException("Remaining Useful Life asset groups dialog could not initialize.");
            }

            return frm;
        }

        private void AssetGroupDefinitionChanged(object? sender, EventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// Detaches both handlers when the dialog closes, so the dialog no longer calls back into
        /// this form.
        /// </summary>
        private void AssetGroupFormClosed(object? sender, FormClosedEventArgs e)
        {
            if (sender is frmRULAssetGroup frm)
            {
                frm.DefinitionChanged -= AssetGroupDefinitionChanged;
                frm.FormClosed -= AssetGroupFormClosed;
            }
        }

        private void ShowSaveFailureAndCancelClose(FormClosingEventArgs e)
        {
            e.Cancel = true;
            ServiceModule.ShowMsg("Remaining Useful Life data could not be saved.", CyneTra.Core.Common.MessageCategory.Warning);
        }

        /// <summary>
        /// Yes saves the data and keeps the form open if the save fails. No closes and discards the
        /// changes. Cancel keeps the form open.
        /// </summary>
        private void frmEarthquake_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bSemanticCloseWithoutPrompt)
                return;
            if (!m_bDirty)
                return;
            var result = MessageBox.Show("Do you want to save Remaining Useful Life data to DB?", "Remaining Useful Life", MessageBoxButtons.YesNoCancel);

            if (result == DialogResult.Yes)
            {
                bool ret = SaveData();
                if (ret == false)
                {
                    ShowSaveFailureAndCancelClose(e);
                }
            }
            else if (result == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
        }

        private async void btnAssetGroup_Click(object sender, EventArgs e)
        {
            if (m_pRULInfo == null) return;

            frmRULAssetGroup? frm;
            try
            {
                // Only InvalidOperationException is turned into a warning here. Other exceptions
                // are not caught.
                frm = await CreateAssetGroupFormAsync();
            }
            catch (InvalidOperationException ex)
            {
                ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Warning);
                return;
            }
            // Opens the dialog as a modal window, unlike the modeless window that the semantic
            // command opens.
            frm.ShowDialog(this);
        }

        private void btnMap_Click(object sender, EventArgs e)
        {
        }

        private void frmRemainUsefulLife_KeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
