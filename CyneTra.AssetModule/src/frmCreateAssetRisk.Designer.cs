using System;
using System.Collections;
using System.Windows.Forms;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    partial class frmCreateAssetRisk
    {
        private async void mnuColorCodeCOF_Click(object sender, EventArgs e)
        {
            UseWaitCursor = true;
            try
            {
                if (await AssetModule.UpdateRiskDataAsync(m_pRiskInfo.RiskResults, 2, m_nAssetType) == true)
                    await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(), 2, m_nAssetType);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, Core.Common.MessageCategory.Error, null);
            }
            UseWaitCursor = false;
        }

        private void mnuResetMap_Click(object sender, EventArgs e)
        {
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
                MappingTool.ResetMapAsync(5);
            else MappingTool.ResetMapAsync(8);
        }

        private void cmbRiskMatrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (gridViewMatrix.Columns.Count < 1)
                return;

            lblVeryLow.Visible = cmbRiskMatrix.SelectedIndex == 2;
            txtLOFVeryLow.Visible = cmbRiskMatrix.SelectedIndex == 2;
            txtCOFVeryLow.Visible = cmbRiskMatrix.SelectedIndex == 2;

            lblVeryHigh.Visible = (cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2);
            txtLOFVeryHigh.Visible = (cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2);
            txtCOFVeryHigh.Visible = (cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2);
            lblRest.Text = cmbRiskMatrix.SelectedIndex == 1 ? "High" : "Very High";

            gridViewMatrix.Columns[2].Visible = cmbRiskMatrix.SelectedIndex == 2;
            gridViewMatrix.Columns[6].Visible = (cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2);
            gridViewMatrix.RefreshData();
            SetDividerVisibility();
        }

        private void SetDividerVisibility()
        {
            txtLOFVeryLow.Visible = optDivideByPercentage.Checked && cmbRiskMatrix.SelectedIndex == 2;
            txtLOFLow.Visible = optDivideByPercentage.Checked;
            txtLOFHigh.Visible = optDivideByPercentage.Checked;
            txtLOFVeryHigh.Visible = optDivideByPercentage.Checked && ((cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2));
            txtLOFVeryLowBreaker.Visible = optDivideByValue.Checked && cmbRiskMatrix.SelectedIndex == 2;
            txtLOFLowBreaker.Visible = optDivideByValue.Checked;
            txtLOFHighBreaker.Visible = optDivideByValue.Checked;
            txtLOFVeryHighBreaker.Visible = optDivideByValue.Checked && ((cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2));

            txtCOFVeryLow.Visible = optDivideByPercentage.Checked && cmbRiskMatrix.SelectedIndex == 2;
            txtCOFLow.Visible = optDivideByPercentage.Checked;
            txtCOFHigh.Visible = optDivideByPercentage.Checked;
            txtCOFVeryHigh.Visible = optDivideByPercentage.Checked && ((cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2));
            txtCOFVeryLowBreaker.Visible = optDivideByValue.Checked && cmbRiskMatrix.SelectedIndex == 2;
            txtCOFLowBreaker.Visible = optDivideByValue.Checked;
            txtCOFHighBreaker.Visible = optDivideByValue.Checked;
            txtCOFVeryHighBreaker.Visible = optDivideByValue.Checked && ((cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2));
        }

        private void optDivideByPercentage_CheckedChanged(object sender, EventArgs e)
        {
            SetDividerVisibility();
        }

        private void optDivideByValue_CheckedChanged(object sender, EventArgs e)
        {
            SetDividerVisibility();
        }

        private void gridViewMatrix_CustomRowFilter(object sender, DevExpress.XtraGrid.Views.Base.RowFilterEventArgs e)
        {
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;
            object oDataSource = view.DataSource;
            if (oDataSource == null) return;
            if (e.ListSourceRow == 0)
            {
                e.Visible = (cmbRiskMatrix.SelectedIndex == 1) || (cmbRiskMatrix.SelectedIndex == 2);
                e.Handled = true;
            }
            if (e.ListSourceRow == 4)
            {
                e.Visible = cmbRiskMatrix.SelectedIndex == 2;
                e.Handled = true;
            }
        }

        private void optML_CheckedChanged(object sender, EventArgs e)
        {
            welcomeWizardPage1.AllowNext = true;
            if (optML.Checked == true)
            {
                var oModelDataResults = AssetService.GetInstance().GetMLPredictionData(true);
                if (oModelDataResults == null || oModelDataResults.Count < 1)
                {
                    ServiceModule.ShowMsg("AI/ML results are empty.", Core.Common.MessageCategory.Error, null);
                    welcomeWizardPage1.AllowNext = false;
                }
            }
            chkPeakLOF.Enabled = optGIS.Checked;
        }

        private void chkApplyRiskWeighting_CheckedChanged(object sender, EventArgs e)
        {
            txtLOFWeight.Enabled = chkApplyRiskWeighting.Checked;
            lblLOF.Enabled = chkApplyRiskWeighting.Checked;
            txtCOFWeight.Enabled = chkApplyRiskWeighting.Checked;
            lblCOF.Enabled = chkApplyRiskWeighting.Checked;
        }

        private void optNormalization_CheckedChanged(object sender, EventArgs e)
        {
            panelRiskRating.Visible = optRiskRating.Checked;
            panelClassification.Visible = optClassification.Checked;
            lblRiskMatrix.Enabled = optClassification.Checked;
            cmbRiskMatrix.Enabled = optClassification.Checked;
        }

        private void optClassification_CheckedChanged(object sender, EventArgs e)
        {
            panelRiskRating.Visible = optRiskRating.Checked;
            panelClassification.Visible = optClassification.Checked;
            lblRiskMatrix.Enabled = optClassification.Checked;
            cmbRiskMatrix.Enabled = optClassification.Checked;
        }

        private void optRiskRating_CheckedChanged(object sender, EventArgs e)
        {
            panelRiskRating.Visible = optRiskRating.Checked;
            panelClassification.Visible = optClassification.Checked;
            lblRiskMatrix.Enabled = optClassification.Checked;
            cmbRiskMatrix.Enabled = optClassification.Checked;
            Refresh();
        }

        private void txtLOFWeight_EditValueChanged(object sender, EventArgs e)
        {
            if (Core.Utl.StringHandling.Pct2Dbl(txtLOFWeight.Text, 0) <= 0 || Core.Utl.StringHandling.Pct2Dbl(txtLOFWeight.Text, 0) > 1)
            {
                MessageBox.Show("LOF weight should be greater than 0 and less than 100%.");
                txtLOFWeight.Text = m_pRiskInfo.LOFTotalWeighting.ToString();
            }
            else
                txtCOFWeight.Text = (1 - Core.Utl.StringHandling.Pct2Dbl(txtLOFWeight.Text, 0)).ToString();
        }

        private void txtCOFWeight_EditValueChanged(object sender, EventArgs e)
        {
            if (Core.Utl.StringHandling.Pct2Dbl(txtCOFWeight.Text, 0) <= 0 || Core.Utl.StringHandling.Pct2Dbl(txtCOFWeight.Text, 0) > 1)
            {
                MessageBox.Show("COF weight should be greater than 0 and less than 100%.");
                txtCOFWeight.Text = m_pRiskInfo.COFTotalWeighting.ToString();
            }
            else
                txtLOFWeight.Text = (1 - Core.Utl.StringHandling.Pct2Dbl(txtCOFWeight.Text, 0)).ToString();
        }

        private void chkAbsoluteScore_CheckedChanged(object sender, EventArgs e)
        {
            if (chkAbsoluteScore.Checked)
                lblRiskScore.Text = "Risk score breakers";
            else lblRiskScore.Text = "Top risk score %";

            txtCat1.Visible = !chkAbsoluteScore.Checked;
            txtCat2.Visible = !chkAbsoluteScore.Checked;
            txtCat3.Visible = !chkAbsoluteScore.Checked;
            txtCat4.Visible = !chkAbsoluteScore.Checked;
            txtBreaker1.Visible = chkAbsoluteScore.Checked;
            txtBreaker2.Visible = chkAbsoluteScore.Checked;
            txtBreaker3.Visible = chkAbsoluteScore.Checked;
            txtBreaker4.Visible = chkAbsoluteScore.Checked;
        }

        private void optGIS_CheckedChanged(object sender, EventArgs e)
        {
            chkPeakLOF.Enabled = optGIS.Checked;
        }

        private void gridViewRisk_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
        {
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            try
            {
                if (e.Column.FieldName == "RiskLevel" || e.Column.FieldName == "LOFLevel" || e.Column.FieldName == "COFLevel")
                {
                    int value1 = 0, value2 = 0;
                    var cellValue1 = view.GetListSourceRowCellValue(e.ListSourceRowIndex1, e.Column.FieldName);
                    if (cellValue1 != null)
                    {
                        value1 = Convert.ToInt32(cellValue1);
                    }

                    var cellValue2 = view.GetListSourceRowCellValue(e.ListSourceRowIndex2, e.Column.FieldName);
                    if (cellValue2 != null)
                    {
                        value2 = Convert.ToInt32(cellValue2);
                    }

                    e.Handled = true;
                    e.Result = Comparer.Default.Compare(value1, value2);
                }
            }
            catch (Exception)
            { }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            WinControl.CopyGridView(gridViewRisk, false);
        }

        private void wizd_SelectedPageChanging(object sender, DevExpress.XtraWizard.WizardPageChangingEventArgs e)
        {
        }

        private void CheckScopeStatus()
        {
            cmbSelection.Enabled = optScopeSavedSelection.Checked;
            cmbQuery.Enabled = optScopeSavedQuery.Checked;
        }

        private void optScopeAllAssets_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }

        private void optScopeSelection_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }

        private void optScopeSavedSelection_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }

        private void optScopeSavedQuery_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }

        private void frmCreateAssetRisk_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetModule.ShowAssetHelp(this, 6);
            }
        }

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
