/*
 * Runs a risk-calculation wizard. It gathers inputs into m_pRiskInfo, computes LOF and COF results
 * on a background worker, and combines them with AssetModule.CalculateRisk into RiskResults shown
 * in gridRisk. wizd_NextClick steers the flow by page name: the welcome page stores scope and peak
 * options, the LOF and COF setup pages start the calculations that fill m_pLOFResult and
 * m_pCOFResult, and the risk matrix page reads those two fields after SaveRiskMatrix copies the
 * matrix inputs. On close the user can save everything to the database. Other handlers edit factor
 * items, zoom to an asset, or colour-code the map from the results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;

using CyneTra.Core.Risk;
using TelraTec.Model;
using Path = System.IO.Path;
using DevExpress.XtraPrinting.Export.Web;

namespace CyneTra.AssetModule
{
    public partial class frmCreateAssetRisk : Form
    {
        /// <summary>
        /// Copies every input on the risk matrix page into m_pRiskInfo. The risk matrix step calls
        /// it just before CalculateRisk, so that calculation reads the current values. When neither
        /// Normalization nor Classification is checked, the method falls through to ML.
        /// </summary>
        private void SaveRiskMatrix()
        {
            //General inputs
            if (optNormalization.Checked)
                m_pRiskInfo.RiskCaculationMethod = RiskCalcMethod.Normalization;
            else if (optClassification.Checked)
                m_pRiskInfo.RiskCaculationMethod = RiskCalcMethod.Classification;
            else
                m_pRiskInfo.RiskCaculationMethod = RiskCalcMethod.ML;

            // SelectedIndex is -1 when the combo has no selection, so any negative value is
            // clamped to the first matrix type, 0.
            m_pRiskInfo.RiskMatrixType = cmbRiskMatrix.SelectedIndex;
            if (m_pRiskInfo.RiskMatrixType < 0)
                m_pRiskInfo.RiskMatrixType = 0;

            //Percentage
            //LOF
            m_pRiskInfo.LOFVeryLowDivider = StringHandling.Pct2Dbl(txtLOFVeryLow.Text);
            // The LOF and COF divider boxes are read as percentage text with Pct2Dbl, unlike the
            // breaker boxes further down, which go through Str2Dbl.
            m_pRiskInfo.LOFLowDivider = StringHandling.Pct2Dbl(txtLOFLow.Text);
            m_pRiskInfo.LOFHighDivider = StringHandling.Pct2Dbl(txtLOFHigh.Text);
            m_pRiskInfo.LOFVeryHighDivider = StringHandling.Pct2Dbl(txtLOFVeryHigh.Text);
            //COF
            m_pRiskInfo.COFVeryLowDivider = StringHandling.Pct2Dbl(txtCOFVeryLow.Text);
            m_pRiskInfo.COFLowDivider = StringHandling.Pct2Dbl(txtCOFLow.Text);
            m_pRiskInfo.COFHighDivider = StringHandling.Pct2Dbl(txtCOFHigh.Text);
            m_pRiskInfo.COFVeryHighDivider = StringHandling.Pct2Dbl(txtCOFVeryHigh.Text);

            //Breaker
            //LOF
            m_pRiskInfo.LOFVeryLowBreaker = StringHandling.Str2Dbl(txtLOFVeryLowBreaker.Text);
            // Breaker values are parsed as plain numbers, one per LOF band and one per COF band.
            m_pRiskInfo.LOFLowBreaker = StringHandling.Str2Dbl(txtLOFLowBreaker.Text);
            m_pRiskInfo.LOFHighBreaker = StringHandling.Str2Dbl(txtLOFHighBreaker.Text);
            m_pRiskInfo.LOFVeryHighBreaker = StringHandling.Str2Dbl(txtLOFVeryHighBreaker.Text);
            //COF
            m_pRiskInfo.COFVeryLowBreaker = StringHandling.Str2Dbl(txtCOFVeryLowBreaker.Text);
            m_pRiskInfo.COFLowBreaker = StringHandling.Str2Dbl(txtCOFLowBreaker.Text);
            m_pRiskInfo.COFHighBreaker = StringHandling.Str2Dbl(txtCOFHighBreaker.Text);
            m_pRiskInfo.COFVeryHighBreaker = StringHandling.Str2Dbl(txtCOFVeryHighBreaker.Text);

            // Only optDivideByValue sets this flag; any other choice in that group stores false.
            m_pRiskInfo.DividedByValue = optDivideByValue.Checked;

            // Both total weightings are stored even when weighting is off. The risk step uses them
            // only when ApplyRiskWeighting is true.
            m_pRiskInfo.ApplyRiskWeighting = chkApplyRiskWeighting.Checked;
            m_pRiskInfo.LOFTotalWeighting = StringHandling.Pct2Dbl(txtLOFWeight.Text);
            m_pRiskInfo.COFTotalWeighting = StringHandling.Pct2Dbl(txtCOFWeight.Text);

            // The absolute-score flag, the category percentages and the breaker values are all
            // stored whatever the flag is.
            m_pRiskInfo.RiskRatingUseAbsoluteValues = chkAbsoluteScore.Checked;
            //Score
            m_pRiskInfo.RiskCategory1 = StringHandling.Pct2Dbl(txtCat1.Text);
            m_pRiskInfo.RiskCategory2 = StringHandling.Pct2Dbl(txtCat2.Text);
            m_pRiskInfo.RiskCategory3 = StringHandling.Pct2Dbl(txtCat3.Text);
            m_pRiskInfo.RiskCategory4 = StringHandling.Pct2Dbl(txtCat4.Text);

            //Breaker or Values
            m_pRiskInfo.RiskBreaker1 = StringHandling.Str2Dbl(txtBreaker1.Text);
            // The overall risk breakers use Str2Dbl, so they are read as plain numbers rather than
            // percentages.
            m_pRiskInfo.RiskBreaker2 = StringHandling.Str2Dbl(txtBreaker2.Text);
            m_pRiskInfo.RiskBreaker3 = StringHandling.Str2Dbl(txtBreaker3.Text);
            m_pRiskInfo.RiskBreaker4 = StringHandling.Str2Dbl(txtBreaker4.Text);
        }

        /// <summary>
        /// Does no reading and reports success every time.
        /// </summary>
        private bool ReadData()
        {
            return true;
        }

        /// <summary>
        /// In ML mode, Back from the COF setup page selects the welcome page, which matches the
        /// forward jump in wizd_NextClick that goes from the welcome page to the LOF results page.
        /// </summary>
        private void wizd_PrevClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            if (e.Page.Name == "wizardPageCOFSetup") //Go back to LOF Results
            {
                if (optML.Checked)
                {
                    wizd.SelectedPage = welcomeWizardPage1;
                }
            }
        }

        /// <summary>
        /// Creates a progress form, attaches DoWorkLOF to its BackgroundWorker and shows the form
        /// only if Init succeeds. If Init fails nothing runs and m_pLOFResult keeps its earlier
        /// value.
        /// </summary>
        private void CalcuateLOF()
        {
            //LOF
            ProgressStatusInfo pProInfo = new ProgressStatusInfo("Calculate LOF");
            frmCreateProgressStatus pProFrm = new frmCreateProgressStatus();
            pProFrm.BackgroundWorker.DoWork += DoWorkLOF;
            if (!pProFrm.Init(pProInfo, true)) return;
            pProFrm.Show();
        }
        /// <summary>
        /// Runs on the progress form's worker. LOFList is reset first so that names from an earlier
        /// run do not remain when no item is enabled. Grid changes are passed to the UI thread
        /// through the WPF application dispatcher.
        /// </summary>
        private void DoWorkLOF(object sender, DoWorkEventArgs e)
        {
            var pBackgroundWorker = sender as BackgroundWorker;

            m_pRiskInfo.LOFList = new List<string>();

            List<COFItemInfo> pLOFCOFItems = null;
            if (m_pLOFItems != null)
                pLOFCOFItems = m_pLOFItems.Where(p => p.Enable).ToList();
            // With no LOF items or none enabled, the grid is cleared and the method returns.
            // m_pLOFResult is not assigned on this path, so it still holds whatever it held
            // before.
            if (pLOFCOFItems == null || pLOFCOFItems.Count < 1)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { gridLOFResults.DataSource = null; });
                return;
            }
            else
            {
                //LOF Risk factors must all have "Enable" set as TRUE, otherwise it's either Selected in the preferences but not used in risk calc, or unselected and not used in risk calc

                m_pRiskInfo.LOFList = pLOFCOFItems.Select(p => p.Name).ToList();

                //Calcuate LOF Values
                m_pLOFResult = RiskUtl.CalculateTotalLOFCOF(pBackgroundWorker, e, pLOFCOFItems, m_pRiskInfo, true, m_pRiskInfo.LOFUsePeakValue, m_nAssetType);

                // Binding and column layout are done in one dispatcher call. A null result is
                // bound first, which empties the grid, and only then is the error reported.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    gridLOFResults.DataSource = m_pLOFResult;

                    if (m_pLOFResult == null)
                    {
                        ServiceModule.ShowMsg("Failed to calculate LOF.", MessageCategory.Error);
                        return;
                    }

                    // The layout expects fixed column positions. Column 0 is hidden, 2 to 68 are
                    // hidden, and 70 to 109 (40 slots) hold one factor each in enabled-item order.
                    // Columns 1 and 69 are left as they are. For example, with three enabled
                    // items, columns 70 to 72 get the item names and are shown, and 73 to 109 are
                    // hidden.
                    gridViewLOFResults.Columns[0].Visible = false; //AssetID
                    for (int i = 2; i <= 68; i++)
                    {
                        gridViewLOFResults.Columns[i].Visible = false;
                    }
                    for (int i = 70; i < pLOFCOFItems.Count + 70; i++)
                    {
                        gridViewLOFResults.Columns[i].Caption = pLOFCOFItems[i - 70].Name;
                        gridViewLOFResults.Columns[i].Visible = true;
                    }
                    for (int i = pLOFCOFItems.Count + 70; i <= 109; i++)
                    {
                        gridViewLOFResults.Columns[i].Visible = false;
                    }
                    gridViewLOFResults.OptionsView.ShowGroupPanel = false; //Remove drag column area
                });
            }
        }
        /// <summary>
        /// Same start-up as CalcuateLOF, but the worker runs DoWorkCOF.
        /// </summary>
        private void CalcuateCOF()
        {
            //COF
            ProgressStatusInfo pProInfo = new ProgressStatusInfo("Calculate COF");
            frmCreateProgressStatus pProFrm = new frmCreateProgressStatus();
            pProFrm.BackgroundWorker.DoWork += DoWorkCOF;
            if (!pProFrm.Init(pProInfo, true)) return;
            pProFrm.Show();
        }

        /// <summary>
        /// COF version of DoWorkLOF. It resets COFList, keeps only enabled items and passes false
        /// to CalculateTotalLOFCOF where the LOF path passes true.
        /// </summary>
        private void DoWorkCOF(object sender, DoWorkEventArgs e)
        {
            var pBackgroundWorker = sender as BackgroundWorker;

            m_pRiskInfo.COFList = new List<string>();

            List<COFItemInfo> pLOFCOFItems = null;
            if (m_pCOFItems != null)
                pLOFCOFItems = m_pCOFItems.Where(p => p.Enable).ToList();

            // Returning here clears the COF grid but leaves m_pCOFResult unchanged.
            if (pLOFCOFItems == null || pLOFCOFItems.Count < 1)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { gridCOFResults.DataSource = null; });
                return;
            }
            else
            {
                //COF Risk factors must all have "Enable" set as TRUE, otherwise it's either Selected in the preferences but not used in risk calc, or unselected and not used in risk calc

                m_pRiskInfo.COFList = pLOFCOFItems.Select(p => p.Name).ToList();


                //Calcuate COF Values
                m_pCOFResult = RiskUtl.CalculateTotalLOFCOF(pBackgroundWorker, e, pLOFCOFItems, m_pRiskInfo, false, m_pRiskInfo.COFUsePeakValue, m_nAssetType);

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    gridCOFResults.DataSource = m_pCOFResult;

                    if (m_pCOFResult == null)
                    {
                        ServiceModule.ShowMsg("Failed to calculate COF.", MessageCategory.Error);
                        return;
                    }

                    // The COF grid hides columns 0 and 2 to 7, shows column 8 with two decimals,
                    // and places the factors from column 9 up to 109. For example, four enabled
                    // items fill columns 9 to 12, and 13 to 109 are hidden.
                    gridViewCOFResults.Columns[0].Visible = false; //AssetID
                    gridViewCOFResults.Columns[2].Visible = false; //DemandRate
                    gridViewCOFResults.Columns[3].Visible = false; //Demand Factor
                    gridViewCOFResults.Columns[4].Visible = false; //CriticalFactor
                    gridViewCOFResults.Columns[5].Visible = false; //MaterialFactor
                    gridViewCOFResults.Columns[6].Visible = false; //MaintenanceFactor
                    gridViewCOFResults.Columns[7].Visible = false; //PhysicalConditionFactor
                    gridViewCOFResults.Columns[8].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    gridViewCOFResults.Columns[8].DisplayFormat.FormatString = "n2";


                    for (int i = 9; i < pLOFCOFItems.Count + 9; i++)
                    {
                        gridViewCOFResults.Columns[i].Caption = pLOFCOFItems[i - 9].Name;
                        gridViewCOFResults.Columns[i].Visible = true;
                    }
                    for (int i = pLOFCOFItems.Count + 9; i <= 109; i++)
                    {
                        gridViewCOFResults.Columns[i].Visible = false;
                    }
                    gridViewCOFResults.OptionsView.ShowGroupPanel = false; //Remove drag column area
                });
            }
        }

        /// <summary>
        /// Picks the action by the name of the page being left. The page names are compared as
        /// literal strings, so renaming a page in the designer breaks the match.
        /// </summary>
        private void wizd_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            if (e.Page.Name == "welcomeWizardPage1") //Go to LOF Results
            {
                //parameters
                if (optML.Checked)
                {
                    // In ML mode the wizard goes straight to the LOF results page. The peak and
                    // scope options below are still stored.
                    wizd.SelectedPage = wizardPageLOFResults;
                }
                m_pRiskInfo.LOFUsePeakValue = chkPeakLOF.Checked;
                m_pRiskInfo.COFUsePeakValue = chkPeakCOF.Checked;

                // Scope defaults to All when none of the three specific options is checked. Both
                // the saved-selection and saved-query texts are stored whatever scope is chosen.
                if (optScopeSelection.Checked)
                    m_pRiskInfo.RiskScope = RiskScope.CurrentSelection;
                else if (optScopeSavedSelection.Checked)
                    m_pRiskInfo.RiskScope = RiskScope.SavedSelection;
                else if (optScopeSavedQuery.Checked)
                    m_pRiskInfo.RiskScope = RiskScope.SavedQuery;
                else
                    m_pRiskInfo.RiskScope = RiskScope.All;

                m_pRiskInfo.SavedSelection = cmbSelection.Text;
                m_pRiskInfo.SavedQuery = cmbQuery.Text;
            }
            else if (e.Page.Name == "wizardPageLOFSetup") //Calcuate LOF
            {
                // LOF is computed here only when the GIS source is chosen. Otherwise m_pLOFResult
                // is not refreshed on this page.
                if (optGIS.Checked)
                {
                    e.Page.AllowNext = false;

                    CalcuateLOF();

                    e.Page.AllowNext = true;
                }
            }
            else if (e.Page.Name == "wizardPageCOFSetup") //Calcuate COF
            {
                // COF is computed on every pass through this page, whatever the source option.
                e.Page.AllowNext = false;

                CalcuateCOF();

                e.Page.AllowNext = true;
            }
            else if (e.Page.Name == "wizardPageRiskMatrix") //Calculate risk
            {
                // Matrix inputs must reach m_pRiskInfo before CalculateRisk reads them.
                SaveRiskMatrix();

                // A weighting of 1 leaves the LOF and COF parts unscaled. These defaults are
                // replaced only when weighting is turned on.
                float fLOFTotalWeighting = 1;
                float fCOFTotalWeighting = 1;

                if (m_pRiskInfo.ApplyRiskWeighting)
                {
                    fLOFTotalWeighting = (float)m_pRiskInfo.LOFTotalWeighting;
                    fCOFTotalWeighting = (float)m_pRiskInfo.COFTotalWeighting;
                }
                // Uses whatever m_pLOFResult and m_pCOFResult hold right now. The GIS flag is
                // passed along, and the results are stored on m_pRiskInfo for saving and mapping.
                m_pRiskInfo.RiskResults = AssetModule.CalculateRisk(optGIS.Checked, m_pLOFResult, m_pCOFResult, m_pRiskInfo, fLOFTotalWeighting, fCOFTotalWeighting, false);

                gridRisk.DataSource = m_pRiskInfo.RiskResults;
                // Column formatting runs only once the grid has created columns from the bound
                // results.
                if (gridViewRisk.Columns.Count > 0)
                {
                    gridViewRisk.Columns[0].Visible = false; //AssetID                    
                    gridViewRisk.Columns[2].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    gridViewRisk.Columns[2].DisplayFormat.FormatString = "n2";
                    gridViewRisk.Columns[3].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    gridViewRisk.Columns[3].DisplayFormat.FormatString = "n2";
                    gridViewRisk.Columns[4].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    gridViewRisk.Columns[4].DisplayFormat.FormatString = "n2";
                    // Custom sort mode on the three level columns hands their ordering to the
                    // view's custom sort event instead of sorting the raw cell values.
                    var pColRiskLevel = gridViewRisk.Columns.ColumnByFieldName("RiskLevel");
                    if (pColRiskLevel != null)
                    {
                        pColRiskLevel.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                    }
                    var pColLOFLevel = gridViewRisk.Columns.ColumnByFieldName("LOFLevel");
                    if (pColLOFLevel != null)
                    {
                        pColLOFLevel.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                    }
                    var pColCOFLevel = gridViewRisk.Columns.ColumnByFieldName("COFLevel");
                    if (pColCOFLevel != null)
                    {
                        pColCOFLevel.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                    }


                    gridViewRisk.Columns[8].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    gridViewRisk.Columns[8].DisplayFormat.FormatString = "n2";

                    //COF
                    List<string> pCOFList = new List<string>();
                    // COF factor captions start at column 9 and get the suffix " (COF)". This
                    // block ends at 68, one column lower than in the COF results grid. For
                    // example, the names A and B give "A (COF)" and "B (COF)" in columns 9 and 10,
                    // and 11 to 68 are hidden. The captioned columns are not set visible here.
                    if (m_pRiskInfo.COFList != null)
                    {
                        pCOFList = m_pRiskInfo.COFList;
                    }

                    for (int i = 9; i < pCOFList.Count + 9; i++)
                    {
                        gridViewRisk.Columns[i].Caption = pCOFList[i - 9] + " (COF)";
                    }
                    for (int i = pCOFList.Count + 9; i <= 68; i++)
                    {
                        gridViewRisk.Columns[i].Visible = false;
                    }

                    //LOF      
                    List<string> pLOFList = new List<string>();
                    if (m_pRiskInfo.LOFList != null)
                    {
                        pLOFList = m_pRiskInfo.LOFList;
                    }
                    // With the GIS source, LOF captions fill columns 70 upward and the rest up to
                    // 109 are hidden. Otherwise every column from 69 to 109 is hidden.
                    if (optGIS.Checked)
                    {
                        for (int i = 70; i < pLOFList.Count + 70; i++)
                        {
                            gridViewRisk.Columns[i].Caption = pLOFList[i - 70] + " (LOF)";
                        }
                        for (int i = pLOFList.Count + 70; i <= 109; i++)
                        {
                            gridViewRisk.Columns[i].Visible = false;
                        }
                    }
                    else
                    {
                        for (int i = 69; i <= 109; i++)
                        {
                            gridViewRisk.Columns[i].Visible = false;
                        }
                    }
                }

                // Makes the risk grid read-only for the user.
                gridViewRisk.OptionsBehavior.Editable = false;
            }
        }

        /// <summary>
        /// Builds the risk summaries from RiskResults and attaches them to m_pRiskInfo before
        /// saving, so the summaries go out with the rest of the info. Only a successful save calls
        /// ResetRiskData. On failure it returns false, and the closing handler then keeps the form
        /// open.
        /// </summary>
        private bool SaveRiskResult()
        {      
            //Calculate risk summary
            List<RiskSummary> riskSummaryArray = AssetModule.GetRiskSummaryArray(m_pRiskInfo.RiskResults);
            m_pRiskInfo.RiskSummaries = riskSummaryArray;

            //Save risk result to DB
            if (!AssetService.GetInstance().SaveRiskInfoToDB(m_nAssetType, m_pRiskInfo, true))
                return false;
            else
            {
                //Reset asset risk data
                AssetService.GetInstance().ResetRiskData();
                return true;
            }
        }

        /// <summary>
        /// Empty handler; the click does nothing.
        /// </summary>
        private async void btnAdd_Click(object sender, EventArgs e)
        {
        }
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Deletes whichever row currently has focus in the COF setup view.
            gridViewCOFSetup.DeleteRow(gridViewCOFSetup.FocusedRowHandle);
        }

        /// <summary>
        /// Colours each cell of the matrix except those in the COFLevel column. The cell value is
        /// cast to RiskLevel, so a null value becomes 0 through Convert.ToInt32, and non-numeric
        /// text throws.
        /// </summary>
        private void gridViewMatrix_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName == "COFLevel") return;

            int nRiskValue;
            nRiskValue = Convert.ToInt32(e.CellValue);
            e.Appearance.BackColor = AssetModule.GetRiskLevelColor((RiskLevel)Convert.ToInt32(e.CellValue));
        }

        /// <summary>
        /// Only RiskLevel cells are coloured. The integer value is mapped through RiskLevel to a
        /// background colour.
        /// </summary>
        private void gridViewRisk_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName != "RiskLevel") return;

            int nRiskValue;
            nRiskValue = Convert.ToInt32(e.CellValue);

            e.Appearance.BackColor = AssetModule.GetRiskLevelColor((RiskLevel)Convert.ToInt32(e.CellValue));
        }

        /// <summary>
        /// Closes only when the form was not shown modally. Close raises FormClosing, which asks
        /// whether to save.
        /// </summary>
        private void wizd_FinishClick(object sender, CancelEventArgs e)
        {
            if (!this.Modal)
                this.Close();
        }

        /// <summary>
        /// Same rule as Finish. Cancel still leads to the save prompt through FormClosing.
        /// </summary>
        private void wizd_CancelClick(object sender, CancelEventArgs e)
        {
            if (!this.Modal)
                this.Close();
        }

        /// <summary>
        /// Unless the skip check returns true, the user is asked whether to save. Yes records 1 for
        /// the GIS LOF source or 0 otherwise, then saves. A successful save sets m_bOK, and a
        /// failed one cancels the close. Cancel keeps the form open, and No closes without saving.
        /// </summary>
        private void frmCreateAssetRisk_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.ShouldSkipSemanticClosePrompt()) return;

            DialogResult result = MessageBox.Show("Do you want to save risk results to DB?", "Risk Results", MessageBoxButtons.YesNoCancel);
            if (result == DialogResult.Yes)
            {
                //Save data source
                m_pRiskInfo.LOFDataSource = optGIS.Checked ? 1 : 0;

                if (SaveRiskResult())
                    m_bOK = true;
                else
                    e.Cancel = true;
            }
            else if (result == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private async void btnLOFClassify_ClickAsync(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private async void btnCOFClassify_ClickAsync(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private async void btnLOFAdd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private void btnCOFDelete_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Validate commits any pending edit in the focused control before every COF item is
        /// enabled. A null or empty list returns without changes.
        /// </summary>
        private void btnCOFSelectAll_Click(object sender, EventArgs e)
        {
            base.Validate();

            if (m_pCOFItems == null || m_pCOFItems.Count < 1)
                return;
            foreach (var cofItem in m_pCOFItems)
            {
                cofItem.Enable = true; // Select all
            }

            gridViewCOFSetup.RefreshData();
        }

        /// <summary>
        /// Loads the full definition of the focused COF item by name and falls back to the row
        /// object if it is not found. It keeps the item's Enable flag and opens the editor. After
        /// OK it reloads the item, keeps Enable again and replaces the original row object in
        /// m_pCOFItems. If the reload returns null, only the view is refreshed. Here GetLOFCOFInfo
        /// gets false and InitAsync gets true; the LOF handler passes them the other way round.
        /// </summary>
        private async void btnCOFEdit_Click(object sender, EventArgs e)
        {             
            if (gridViewCOFSetup.GetFocusedRow() == null) return;
            COFItemInfo pCOFInfo = gridViewCOFSetup.GetFocusedRow() as COFItemInfo;
            if (pCOFInfo != null)
            {
                COFItemInfo pFullCOFInfo = RiskUtl.GetLOFCOFInfo(false, m_nAssetType, pCOFInfo.Name, true) ?? pCOFInfo;
                //retain current enable state
                pFullCOFInfo.Enable = pCOFInfo.Enable;

                frmCreateAssetCOFLOF form = new frmCreateAssetCOFLOF();
                if (!await form.InitAsync(true, false, pFullCOFInfo, m_nAssetType)) return;
                form.ShowDialog(this);

                //View
                if (form.m_bOK)
                {
                    COFItemInfo pUpdatedCOFInfo = RiskUtl.GetLOFCOFInfo(false, m_nAssetType, pFullCOFInfo.Name, false);
                    if (pUpdatedCOFInfo != null)
                    {
                        //retain current enable state
                        pUpdatedCOFInfo.Enable = pFullCOFInfo.Enable;

                        int nIndex = m_pCOFItems.IndexOf(pCOFInfo);
                        if (nIndex >= 0)
                            m_pCOFItems[nIndex] = pUpdatedCOFInfo;
                        gridCOFSetup.RefreshDataSource();
                    }
                    gridViewCOFSetup.RefreshData();
                }
            }
        }

        /// <summary>
        /// LOF version of btnCOFSelectAll_Click, with the same validate-then-enable steps.
        /// </summary>
        private void btnLOFSelectAll_Click(object sender, EventArgs e)
        {
            base.Validate();

            if (m_pLOFItems == null || m_pLOFItems.Count < 1)
                return;
            foreach (var cofItem in m_pLOFItems)
            {
                cofItem.Enable = true; // Select all
            }

            gridViewLOFSetup.RefreshData();
        }

        /// <summary>
        /// LOF version of btnCOFEdit_Click. It looks up the item with true, opens the editor with
        /// false, and replaces the entry in m_pLOFItems found by the identity of the original row.
        /// </summary>
        private async void btnLOFEdit_Click(object sender, EventArgs e)
        {
            if (gridViewLOFSetup.GetFocusedRow() == null) return;

            COFItemInfo pCOFInfo = gridViewLOFSetup.GetFocusedRow() as COFItemInfo;
            if (pCOFInfo != null)
            {
                COFItemInfo pFullLOFInfo = RiskUtl.GetLOFCOFInfo(true, m_nAssetType, pCOFInfo.Name, true) ?? pCOFInfo;
                //retain current enable state
                pFullLOFInfo.Enable = pCOFInfo.Enable;

                frmCreateAssetCOFLOF form = new frmCreateAssetCOFLOF();
                if (!await form.InitAsync(false, false, pFullLOFInfo, m_nAssetType)) return;
                form.ShowDialog(this);

                //View
                if (form.m_bOK)
                {
                    COFItemInfo pUpdatedLOFInfo = RiskUtl.GetLOFCOFInfo(true, m_nAssetType, pFullLOFInfo.Name, false);
                    if (pUpdatedLOFInfo != null)
                    {
                        //retain current enable state
                        pUpdatedLOFInfo.Enable = pFullLOFInfo.Enable;

                        int nIndex = m_pLOFItems.IndexOf(pCOFInfo);
                        if (nIndex >= 0)
                            m_pLOFItems[nIndex] = pUpdatedLOFInfo;
                        gridLOFSetup.RefreshDataSource();
                    }
                    gridViewLOFSetup.RefreshData();
                }
            }
        }     

        /// <summary>
        /// Empty handler.
        /// </summary>
        private void btnLOFDelete_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Needs a focused RiskResult row with a non-empty AssetId. It selects that asset on the
        /// map and, if a feature comes back, loads its data into the property window using the
        /// layer name mapped for the asset type.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridViewRisk.GetFocusedRow() == null) return;
            RiskResult pRiskResult = gridViewRisk.GetFocusedRow() as RiskResult;
            if (pRiskResult == null) return;
            if (string.IsNullOrEmpty(pRiskResult.AssetId))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error);
                return;
            }

            Feature pFeature = await AssetModule.SelectAssetByID(this.m_nAssetType, pRiskResult.AssetId, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(this.m_nAssetType, pRiskResult.AssetId, pFeature, this.m_pAssetReginfo.LayerMappingInfo(m_nAssetType).LayerName);
            }
        }

        /// <summary>
        /// Writes the risk results with mode 0 (total risk) and colour-codes the layer only when
        /// that update reports success. Errors are shown as messages, and the wait cursor is
        /// cleared after the catch, so it resets on both paths.
        /// </summary>
        private async void btnMap_Click(object sender, EventArgs e)         
        {
            this.UseWaitCursor = true;
            try
            {
                //ShowRisk
                if (await AssetModule.UpdateRiskDataAsync(m_pRiskInfo.RiskResults, 0 /* 0 for total risk */, m_nAssetType))
                {
                    await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(), 0 /* 0 for total risk */, m_nAssetType);
                }
        }
            catch (Exception error)
            {
                ServiceModule.ShowMsg(error.Message, MessageCategory.Error);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Same flow as btnMap_Click, but with mode 1, so the results and colours show LOF instead
        /// of total risk.
        /// </summary>
        private async void mnuColorCodeLOF_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;
            try
            {
                //ShowRisk                
                if (await AssetModule.UpdateRiskDataAsync(m_pRiskInfo.RiskResults, 1 /* 1 for LOF */, m_nAssetType))
                {
                    await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(), 1 /* 1 for LOF */, m_nAssetType);
                }
            }
            catch (Exception error)
            {
                ServiceModule.ShowMsg(error.Message, MessageCategory.Error);
            }
            this.UseWaitCursor = false;
        }
    }
}
