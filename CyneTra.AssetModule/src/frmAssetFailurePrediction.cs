/*
 * Runs a three-page failure prediction wizard over the shared AssetService asset register. Init
 * copies the stored prediction horizon into the year radio buttons. Next on the first page can
 * re-run the prediction, then loads the model results into the grid with only the years up to the
 * chosen horizon visible. Next on the results page charts historical against predicted yearly
 * failure totals. Finish writes the chosen horizon back to the register. The radio buttons are the
 * state that GetPredictHorizon, the chart and the Finish handler all read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using DevExpress.XtraCharts;
using DevExpress.XtraWizard;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraGrid.Columns;

using CyneTra.Core.Common;
using CyneTra.Core.Info;

using CyneTra.Application;
using TelraTec.Model;

namespace CyneTra.AssetModule
{
    public partial class frmAssetFailurePrediction : Form
    {
        public frmAssetFailurePrediction()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false without changing any option when no asset register info is loaded; any
        /// horizon value outside the five listed cases selects ten years.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo asset = AssetService.GetInstance().AssetRegInfo;
            if (asset == null)
                return false;

            switch (asset.PredictionHorizon)
            {
                case PredictionHorizon.FiveYear:
                    opt5Years.Checked = true;
                    break;
                case PredictionHorizon.TenYear:
                    opt10Years.Checked = true;
                    break;
                case PredictionHorizon.FifteenYear:
                    opt15Years.Checked = true;
                    break;
                case PredictionHorizon.TwentyYear:
                    opt20Years.Checked = true;
                    break;
                case PredictionHorizon.ThirtyYear:
                    opt30Years.Checked = true;
                    break;
                default:
                    opt10Years.Checked = true;
                    break;
            }

            return true;
        }
        /// <summary>
        /// Maps the checked radio button to a count of years and returns 10 if none is checked; the
        /// same five options must stay in step with Init and wizd_FinishClick.
        /// </summary>
        private int GetPredictHorizon()
        {
            int horizon = 10;
            if (opt5Years.Checked)
                horizon = 5;
            else if (opt10Years.Checked)
                horizon = 10;
            else if (opt15Years.Checked)
                horizon = 15;
            else if (opt20Years.Checked)
                horizon = 20;
            else if (opt30Years.Checked)
                horizon = 30;

            return horizon;
        }
        /// <summary>
        /// The wizard page names tell the two steps apart, so renaming a page in the designer
        /// silently skips its step.
        /// </summary>
        private async void wizd_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            //first page
            if (wizd.SelectedPage.Name == "welcomeWizardPage1")
            {
                if (chkRecreate.Checked)
                {
                    // A false result from the re-run returns before the grid is rebuilt, so the
                    // grid keeps whatever it showed before.
                    if (!await AssetModule.PredictArea(null))
                        return;
                }

                //initial ml result and create result grid
                List<ModelResult> pMLResults = AssetService.GetInstance().GetMLPredictionData(true);
                // A null result leaves the grid and its columns as they were.
                if (pMLResults != null)
                {
                    grid.DataSource = pMLResults;
                    // The reference year is the base for the future-year captions below, so year i
                    // is labelled with reference year plus i.
                    int nRefYear = AssetService.GetInstance().AssetRegInfo.ReferenceYear;
                    //hide the too long asset id column
                    gridView.Columns[0].Visible = false;
                    //set percent column format
                    gridView.Columns[4].Caption = "Predicted Failure";
                    gridView.Columns[5].Caption = "Failure Probability";
                    gridView.Columns[5].DisplayFormat.FormatType = FormatType.Numeric;
                    gridView.Columns[5].DisplayFormat.FormatString = "P";
                    gridView.Columns[6].Visible = false;
                    gridView.Columns[7].Visible = false;
                    gridView.Columns[8].Visible = false;
                    gridView.Columns[9].Visible = false;
                    gridView.Columns[10].Visible = false;
                    //add the future predictions column
                    int nPredictHorizon = GetPredictHorizon();
                    // Columns 0 to 10 are fixed, then each future year i has a failure column at 9
                    // + 2i and a probability column at 10 + 2i, so year 1 uses columns 11 and 12
                    // and year 30 uses 69 and 70; the results must expose at least 71 columns in
                    // that order. Every pair is made visible first so that a shorter horizon
                    // chosen earlier does not leave columns hidden, then pairs past the horizon
                    // are hidden: with 5 years, columns 11 to 20 show and 21 to 70 are hidden.
                    for (int i = 1; i <= 30; i++)//30 years is the max predict horizon
                    {
                        String strHeadFailure = (i + nRefYear).ToString() + " Failure";
                        String strHeadPredict = (i + nRefYear).ToString() + " Probability";
                        gridView.Columns[10 + i * 2 - 1].Caption = strHeadFailure;
                        gridView.Columns[10 + i * 2].Caption = strHeadPredict;
                        gridView.Columns[10 + i * 2].DisplayFormat.FormatType = FormatType.Numeric;
                        gridView.Columns[10 + i * 2].DisplayFormat.FormatString = "P";
                        gridView.Columns[10 + i * 2 - 1].Visible = true;
                        gridView.Columns[10 + i * 2].Visible = true;
                        //view the horizon predict only
                        if (i > nPredictHorizon)
                        {
                            gridView.Columns[10 + i * 2 - 1].Visible = false;
                            gridView.Columns[10 + i * 2].Visible = false;
                        }
                    }
                    // The grid is display only; editing the results here would not be written back
                    // anywhere.
                    gridView.OptionsBehavior.Editable = false;
                }
            }
            //second page
            else if (wizd.SelectedPage.Name == "wizardPage1")
            {
                //initial ml chart
                chart.Series.Clear();

                //add bar results
                Series seriesFailureDate = new Series("Historical Failures", ViewType.Bar);
                // Both series read the Year field as the numeric X argument and Total as the
                // value, so the historical and predicted bars share one year axis.
                chart.Series.Add(seriesFailureDate);
                seriesFailureDate.DataSource = AssetModule.GetHistoryFailureArrey();

                //Specify argument and value data members.
                seriesFailureDate.ArgumentScaleType = ScaleType.Numerical;
                seriesFailureDate.ArgumentDataMember = "Year";
                seriesFailureDate.ValueScaleType = ScaleType.Numerical;
                seriesFailureDate.ValueDataMembers.AddRange(new string[] { "Total" });
                seriesFailureDate.View.Color = Color.Gray;

                //add bar results
                Series seriesPredictFailureDate = new Series("Predicted Failures", ViewType.Bar);
                chart.Series.Add(seriesPredictFailureDate);
                // Uses the same horizon as the grid, so the predicted bars cover the same years as
                // the visible grid columns.
                seriesPredictFailureDate.DataSource = AssetModule.GetPredictedFailureArrey(GetPredictHorizon(), true);

                //Specify argument and value data members.
                seriesPredictFailureDate.ArgumentScaleType = ScaleType.Numerical;
                seriesPredictFailureDate.ArgumentDataMember = "Year";
                seriesPredictFailureDate.ValueScaleType = ScaleType.Numerical;
                seriesPredictFailureDate.ValueDataMembers.AddRange(new string[] { "Total" });
                seriesPredictFailureDate.View.Color = Color.LightBlue;

                // The cast relies on the bar series giving the chart an XY diagram, which is why
                // the axis titles are set only after both series are added.
                XYDiagram diagram = (XYDiagram)chart.Diagram;
                diagram.AxisX.Title.Visibility = DefaultBoolean.True;
                diagram.AxisX.Title.Alignment = StringAlignment.Center;
                diagram.AxisX.Title.Text = "Year";

                diagram.AxisY.Title.Visibility = DefaultBoolean.True;
                diagram.AxisY.Title.Alignment = StringAlignment.Center;
                diagram.AxisY.Title.Text = "Asset Failures";
            }
        }
        /// <summary>
        /// Takes the focused grid row as a model result, stops with no message if there is none,
        /// and shows an error if its asset ID is empty.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridView.GetFocusedRow() == null)
                return;

            ModelResult result = gridView.GetFocusedRow() as ModelResult;

            if (result == null)
                return;

            if (string.IsNullOrEmpty(result.AssetId))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error);
                return;
            }

            // Looks the asset up by ID within the active asset type; the property window is filled
            // only when a feature is found.
            Feature feature = await AssetModule.SelectAssetByID(AssetService.GetInstance().AssetRegInfo.GetActiveAssetType(), result.AssetId, true, true);
            if (feature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(AssetService.GetInstance().AssetRegInfo.GetActiveAssetType(), result.AssetId, feature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(5).LayerName);
            }
        }
        /// <summary>
        /// Reloads the prediction data and writes it to the assets; the map is color coded only if
        /// that update reports success, with the water flag of the register passed along.
        /// </summary>
        private async void btnMap_Click(object sender, EventArgs e)
        {
            //initial ml result
            List<ModelResult> pMLResults = AssetService.GetInstance().GetMLPredictionData(true);
            if (pMLResults == null)
                return;

            if (await AssetModule.UpdateMLFailureResultAsync(pMLResults))
            {
                await AssetModule.ColorCodeFailurePrictionAsync(AssetService.GetInstance().AssetRegInfo.IsWater());
            }
        }
        /// <summary>
        /// Saves the selected horizon on the register; if no option is checked, or no register is
        /// loaded, the stored horizon is left unchanged.
        /// </summary>
        private void wizd_FinishClick(object sender, CancelEventArgs e)
        {
            AssetRegInfo asset = AssetService.GetInstance().AssetRegInfo;
            if (asset == null)
                return;

            if (opt5Years.Checked)
                asset.PredictionHorizon = PredictionHorizon.FiveYear;
            else if (opt10Years.Checked)
                asset.PredictionHorizon = PredictionHorizon.TenYear;
            else if (opt15Years.Checked)
                asset.PredictionHorizon = PredictionHorizon.FifteenYear;
            else if (opt20Years.Checked)
                asset.PredictionHorizon = PredictionHorizon.TwentyYear;
            else if (opt30Years.Checked)
                asset.PredictionHorizon = PredictionHorizon.ThirtyYear;
        }

        /// <summary>
        /// Multi-select is switched on only so SelectAll can take every row for the clipboard copy,
        /// then switched back off.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            gridView.OptionsSelection.MultiSelect = true;
            gridView.SelectAll();
            gridView.CopyToClipboard();

            gridView.OptionsSelection.MultiSelect = false;
        }
    }
}
