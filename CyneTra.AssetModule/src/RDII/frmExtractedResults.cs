/*
 * Shows the results of an RDII calibration in two charts: each rainfall event's rainfall depth
 * plotted against its RDII depth with a fitted straight line, and the weekday and weekend dry
 * weather flow pattern by hour. Init must be called after construction and before the form is
 * shown, because it stores the calibration info and reads the unit system that both chart
 * refreshes use. Each tab's Report button opens a frmGraphDataReport dialog on the same collection
 * the chart is bound to, with per-field display settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Calibration;
using CyneTra.Core.SWMM;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Utl;

using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraEditors;
using CyneTra.ArcGISNative;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraCharts;
using DevExpress.Charts.Model;
using DevExpress.XtraCharts.Designer;
using CyneTra.Application;


namespace CyneTra.AssetModule.RDII
{
    internal partial class frmExtractedResults : Form
    {
        /// <summary>
        /// Source of both chart collections, RainfallEvents and DWFPattern; it is set only in Init.
        /// </summary>
        private RDIICalibrationInfo	    m_pRDIICalibrationInfo;
        private bool					m_bDirty;
        /// <summary>
        /// Picks the "in" or "mm" label for both axes of the event chart; it is overwritten by
        /// ModelWrapper in Init.
        /// </summary>
        private	bool					m_bIsUSUnit = true;
        public	bool					m_bSave	= false;

        /// <summary>
        /// constructor
        /// </summary>
        public frmExtractedResults()
        {
            InitializeComponent();
        }

        #region Initialize UI
        /// <summary>
        /// Initialize
        /// </summary>
        public bool Init(RDIICalibrationInfo pRDIICalibrationInfo)
        {
            // Both refresh methods and both report buttons dereference this field, so it must be
            // set before any of them runs.
            m_pRDIICalibrationInfo = pRDIICalibrationInfo;
            m_bIsUSUnit = ModelWrapper.IsUSUnit();

            // A false result stops Init before any data is read, and the caller gets false back.
            if (!InitControls()) return false;

            // Init returns ReadData's result, so its caller should check it before showing the
            // form.
            return ReadData();
        }		
        private bool InitControls()
        {
            
            return true;
        }

        private bool ReadData()
        {
            // The event chart is built before the DWF chart; the two share no state, so this order
            // is not required.
            RefreshEventGraph();
            RefreshDWFGraph();

            return true;
        }
        private bool SaveData()
        {
            return true;
        }   
        #endregion Initialize UI

        /// <summary>
        /// Refresh the rainfall event graph
        /// </summary>
        private void RefreshEventGraph()
        {
            // Clearing first means a refresh with no events leaves an empty chart instead of old
            // series.
            chartEvent.Series.Clear();
            if (m_pRDIICalibrationInfo.RainfallEvents == null || m_pRDIICalibrationInfo.RainfallEvents.Count < 1) return;

            // Each event becomes one cross marker, with RainfallDepth on X and RDIIDepth on Y.
            Series pSeries = new Series("Rainfall Events", ViewType.Point);
            pSeries.DataSource = m_pRDIICalibrationInfo.RainfallEvents;
            chartEvent.Series.Add(pSeries);

            pSeries.ArgumentScaleType       = ScaleType.Numerical;
            pSeries.ArgumentDataMember      = "RainfallDepth";
            pSeries.ValueScaleType          = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "RDIIDepth" });
            (pSeries.View as PointSeriesView).PointMarkerOptions.Kind = MarkerKind.Cross;

            // The axes are configured only after a series has been added, because the chart's XY
            // diagram depends on its series' view type.
            XYDiagram xyDiagram = (XYDiagram)chartEvent.Diagram;
            xyDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            xyDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            xyDiagram.AxisX.Title.Text      = "Rainfall Depth (" + (m_bIsUSUnit ? "in" : "mm") + ")";
            xyDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            xyDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            xyDiagram.AxisY.Title.Text      = "RDII Depth (" + (m_bIsUSUnit ? "in" : "mm") + ")";
            // A zero side margin lets the X axis start exactly at the smallest argument, with no
            // padding.
            xyDiagram.AxisX.WholeRange.SideMarginsValue = 0;

            // The two lists come from the same events in the same order, so index i in each refers
            // to the same event when fitted.
            var rainfallDepths = m_pRDIICalibrationInfo.RainfallEvents.Select(e => e.RainfallDepth).ToList();
            var rdiiDepths = m_pRDIICalibrationInfo.RainfallEvents.Select(e => e.RDIIDepth).ToList();

            // Analyse data
            if (rainfallDepths == null || rdiiDepths == null) return;
            if (rainfallDepths.Count != rdiiDepths.Count) return;

            // The trendline runs 10% past the largest rainfall; a maximum of 2.0 gives an end
            // point at 2.2.
            double dMaxRainFall = rainfallDepths.Max() * 1.1;

            LinearRegression pLinearRegression = new LinearRegression(rainfallDepths, rdiiDepths);

            List<TSPoint> predictions = new List<TSPoint>();
            // Two predicted points are enough to draw the straight line, from x = 0 to the
            // extended maximum.
            predictions.Add(new TSPoint { X = 0, Y = pLinearRegression.Predict(0) });
            predictions.Add(new TSPoint { X = dMaxRainFall, Y = pLinearRegression.Predict(dMaxRainFall) });

            // Trendline series setting
            Series trendlineSeries = new Series("Function y = " + Math.Round(pLinearRegression.Slope, 3).ToString() + " * x + " + Math.Round(pLinearRegression.Intercept, 3).ToString(), ViewType.Line);
            // The series name above shows slope and intercept rounded to three decimals, so a
            // slope of 0.12345 appears as 0.123.
            trendlineSeries.DataSource = predictions;
            chartEvent.Series.Add(trendlineSeries);

            trendlineSeries.ArgumentScaleType = ScaleType.Numerical;
            trendlineSeries.ArgumentDataMember = "X";
            trendlineSeries.ValueScaleType = ScaleType.Numerical;
            trendlineSeries.ValueDataMembers.AddRange(new string[] { "Y" });
        }

        /// <summary>
        /// Refresh the DWF pattern graph
        /// </summary>
        private void RefreshDWFGraph()
        {
            chartDWF.Series.Clear();
            // As with the event chart, the clear comes before the empty check so no stale bars
            // remain.
            if (m_pRDIICalibrationInfo.DWFPattern == null || m_pRDIICalibrationInfo.DWFPattern.Count < 1) return;

            // Both bar series bind to the same DWFPattern list and share its X hours; the weekday
            // series reads Y.
            Series pSeriesWd = new Series("Weekday", ViewType.Bar);
            pSeriesWd.DataSource = m_pRDIICalibrationInfo.DWFPattern;
            chartDWF.Series.Add(pSeriesWd);

            pSeriesWd.ArgumentScaleType     = ScaleType.Numerical;
            pSeriesWd.ArgumentDataMember    = "X";
            pSeriesWd.ValueScaleType         = ScaleType.Numerical;
            pSeriesWd.ValueDataMembers.AddRange(new string[] { "Y" });

            Series pSeriesWe = new Series("Weekend", ViewType.Bar);
            pSeriesWe.DataSource = m_pRDIICalibrationInfo.DWFPattern;
            chartDWF.Series.Add(pSeriesWe);

            pSeriesWe.ArgumentScaleType     = ScaleType.Numerical;
            pSeriesWe.ArgumentDataMember    = "X";
            pSeriesWe.ValueScaleType         = ScaleType.Numerical;
            // The weekend series reads Y2 from the same items, so each hour shows a weekday bar
            // beside a weekend bar.
            pSeriesWe.ValueDataMembers.AddRange(new string[] { "Y2" });

            XYDiagram xyDiagram = (XYDiagram)chartDWF.Diagram;
            xyDiagram.AxisX.Title.Visibility	= DevExpress.Utils.DefaultBoolean.True;
            xyDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            xyDiagram.AxisX.Title.Text      = "Hours";

            SWMMFlowUnit eSWMMFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            xyDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            xyDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            // The Y axis unit is the SWMM flow unit's enum name in lower case.
            xyDiagram.AxisY.Title.Text = "Flow (" + eSWMMFlowUnit.ToString().ToLower() + ")";
            xyDiagram.AxisX.WholeRange.SideMarginsValue = 0;
        }

        private void btnEventReport_Click(object sender, EventArgs e)
        {
            // With no events there is nothing to report, so no dialog opens.
            if (m_pRDIICalibrationInfo.RainfallEvents == null || m_pRDIICalibrationInfo.RainfallEvents.Count < 1) return;

            // All eight report columns are shown with four decimal places.
            FieldDisplayInfo[] pFieldDisplayInfo = new FieldDisplayInfo[8];
            for (int i = 0; i < pFieldDisplayInfo.Length; i++)
            {
                pFieldDisplayInfo[i] = new FieldDisplayInfo();
                pFieldDisplayInfo[i].DecimalPlaces = 4;
            }

            frmGraphDataReport frm = new frmGraphDataReport();
            if (!frm.Init("Rainfall Events", m_pRDIICalibrationInfo.RainfallEvents, pFieldDisplayInfo)) return;
            frm.ShowDialog();
        }

        private void btnDWFReport_Click(object sender, EventArgs e)
        {
            if (m_pRDIICalibrationInfo.DWFPattern == null || m_pRDIICalibrationInfo.DWFPattern.Count < 1) return;

            // The flow precision used for the weekday and weekend columns comes from this registry
            // info, so without it no report opens.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            FieldDisplayInfo[] pFieldDisplayInfo = new FieldDisplayInfo[4];
            for (int i = 0; i < pFieldDisplayInfo.Length; i++)
            {
                pFieldDisplayInfo[i] = new FieldDisplayInfo();
            }

            // Entries are positional: hours, weekday flow, weekend flow, and a fourth field that
            // is hidden.
            pFieldDisplayInfo[0].Caption = "Hours";
            pFieldDisplayInfo[0].DecimalPlaces = 2;
            pFieldDisplayInfo[1].Caption = "Weekday";
            pFieldDisplayInfo[1].DecimalPlaces = pAssetRegInfo.FlowPrecision;
            pFieldDisplayInfo[2].Caption = "Weekend";
            pFieldDisplayInfo[2].DecimalPlaces = pAssetRegInfo.FlowPrecision;
            pFieldDisplayInfo[3].Visible = false;

            frmGraphDataReport frm = new frmGraphDataReport();
            // If the report dialog fails to initialise, it is not shown.
            if (!frm.Init("DWF Patterns", m_pRDIICalibrationInfo.DWFPattern, pFieldDisplayInfo)) return;
            frm.ShowDialog();
        }

    }
}
