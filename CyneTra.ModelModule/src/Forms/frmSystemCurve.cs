/*
 * Shows and runs a pump's system head curve, using the settings kept in the model's
 * OptionSystemCurve. Init requires at least one pump, creates the option if it is missing and
 * loads its values into the fields. Run first saves the fields into the option, then awaits a
 * model run. RefreshChart charts the stored system and pump curves, but only while the selected
 * pump is the one the option names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// System head curve of a pump: the target pump, the highest flow and the number of flow
    /// intervals are stored in the model's OptionSystemCurve; Run solves the model for it and the
    /// chart shows the resulting system curve against the pump curve.
    /// </summary>
    public partial class frmSystemCurve : Form
    {
        /// <summary>
        /// This is the model's own option object, not a copy, so SaveData changes the model
        /// directly.
        /// </summary>
        private OptionSystemCurve m_pOption;

        public frmSystemCurve()
        {
            InitializeComponent();
        }

        /// <summary>sPumpID preselects a pump; blank keeps the stored target.</summary>
        public bool Init(string sPumpID)
        {
            WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
            if (pModel == null) return false;
            if (pModel.Pumps == null || pModel.Pumps.Count < 1)
            {
                ServiceModule.ShowMsg("Pump data is empty.", MessageCategory.Error);
                return false;
            }
            // The new option is attached to the model, so the settings are kept after the form
            // closes.
            pModel.OptionSystemCurve ??= new OptionSystemCurve();
            m_pOption = pModel.OptionSystemCurve;

            cmbTargetPumpID.Items.Clear();
            foreach (var pPump in pModel.Pumps) cmbTargetPumpID.Items.Add(pPump.AssetId);
            string sID = !string.IsNullOrEmpty(sPumpID) ? sPumpID : m_pOption.PumpID;
            int nIndex = cmbTargetPumpID.Items.IndexOf(sID ?? "");
            // If the requested or stored ID is not in the list, the first pump is selected
            // instead.
            cmbTargetPumpID.SelectedIndex = nIndex >= 0 ? nIndex : 0;
            txtMaxFlow.Text = m_pOption.MaxFlow.ToString(CultureInfo.CurrentCulture);
            txtIntervals.Text = m_pOption.MaxInterval.ToString(CultureInfo.CurrentCulture);
            RefreshChart();
            return true;
        }

        private bool SaveData()
        {
            // A zero or negative maximum flow is refused; nothing is written to the option unless
            // both fields pass.
            if (!GridValues.TryParseCell(txtMaxFlow.Text, out float rMaxFlow) || rMaxFlow <= 0)
            {
                ServiceModule.ShowMsg("The maximum flow must be a number above zero.", MessageCategory.Warning);
                return false;
            }
            // int.TryParse also fails on fractions, so "2.5" intervals is refused like "0".
            if (!int.TryParse(txtIntervals.Text.Trim(), out int nIntervals) || nIntervals < 1)
            {
                ServiceModule.ShowMsg("The number of intervals must be a whole number above zero.", MessageCategory.Warning);
                return false;
            }
            // The pump ID is saved here, before the run.
            m_pOption.PumpID = cmbTargetPumpID.Text;
            m_pOption.MaxFlow = rMaxFlow;
            m_pOption.MaxInterval = nIntervals;
            return true;
        }

        private void RefreshChart()
        {
            // The chart is cleared first, so a pump with no matching curves shows an empty chart.
            chartResults.Titles.Clear();
            chartResults.Series.Clear();
            // The stored curves belong to the pump of the last run; another pump shows nothing.
            if (string.IsNullOrEmpty(m_pOption.PumpID) || !string.Equals(m_pOption.PumpID, cmbTargetPumpID.Text, StringComparison.OrdinalIgnoreCase)) return;

            chartResults.Titles.Add(new ChartTitle { Text = "System Head Curve - " + m_pOption.PumpID });
            AddSeries("System Curve", m_pOption.SystemCurve);
            AddSeries("Pump Curve", m_pOption.PumpCurve);
            if (chartResults.Diagram is XYDiagram pDiagram)
            {
                pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                // The flow unit name is shown in lower case, for example "Flow (gpm)" if the
                // unit's name is GPM.
                pDiagram.AxisX.Title.Text = "Flow (" + ModelService.GetInstance().GetFlowUnit().ToString().ToLower() + ")";
                pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pDiagram.AxisY.Title.Text = "Head";
            }
        }

        private void AddSeries(string sName, List<CurvePoint> pPoints)
        {
            // A missing or empty curve adds no series, so after a run that produced only one
            // curve, only that curve is charted.
            if (pPoints == null || pPoints.Count < 1) return;
            var pSeries = new Series(sName, ViewType.ScatterLine);
            pSeries.DataSource = pPoints;
            pSeries.ArgumentScaleType = ScaleType.Numerical;
            // Each CurvePoint is plotted with X as the flow and Y as the head.
            pSeries.ArgumentDataMember = "X";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            chartResults.Series.Add(pSeries);
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            btnRun.Enabled = false;
            try
            {
                // If the run reports failure, the method returns; finally still turns the button
                // back on, and the chart and log are left as they were.
                if (!await ModelModule.RunWaterModel(false, true)) return;
            }
            finally
            {
                btnRun.Enabled = true;
            }
            RefreshChart();
            Logger.AddLog(LogArea.Module, LogAction.RUN, "System Head Curve", m_pOption.PumpID, "Run System Head Curve.");
        }

        private void cmbTargetPumpID_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The check skips refreshes until Init has set m_pOption.
            if (m_pOption != null) RefreshChart();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
