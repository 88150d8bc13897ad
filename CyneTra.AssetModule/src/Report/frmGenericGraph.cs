/*
 * Shows one chart and fills it with one of five graph kinds, chosen when Init is called. Init
 * stores the untyped data object, parameter name and unit in fields, then switches on the graph
 * type to a Refresh method that casts the object to the list type that graph expects and builds
 * chart series from it. Each Refresh method first clears the existing series and returns early on
 * null or empty data, which leaves the chart without series. The parameter and unit fields feed
 * the axis titles. The fire flow graph also uses a summary helper that buckets records into five
 * categories, and a custom draw handler that colours the pie slices.
 */
using DevExpress.XtraCharts;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Report
{
    public partial class frmGenericGraph : Form
    {
        /// <summary>
        /// Holds whatever Init received. Each Refresh method casts it directly to its own list
        /// type, so the caller must pass the type that matches the graph type or the cast throws.
        /// </summary>
        private object? m_object;
        /// <summary>
        /// Appears in the axis titles. With a unit of "psi" and a parameter of "Pressure", the
        /// title is "Pressure (psi)". With an empty or null unit, only the parameter is shown and
        /// the parentheses are dropped.
        /// </summary>
        private string m_sParameter;
        private string m_sUnit;

        public frmGenericGraph()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The fields are set before the switch because the Refresh methods read them while they
        /// build the chart. A type with no matching case builds nothing but still sets the title.
        /// The method returns true whenever it completes; cast errors from a Refresh method
        /// propagate to the caller.
        /// </summary>
        public bool Init(GenericGraphType nType, string sTitle, string sParameter, string sUnit, object? pList)
        {
            m_object = pList;
            m_sParameter = sParameter;
            m_sUnit = sUnit;
            switch (nType)
            {
                case GenericGraphType.CalibrationCorrelation:
                    RefreshCorrelationGraph();
                    break;
                case GenericGraphType.CalibrationMeanComparison:
                    RefreshMeanComparisonGraph();
                    break;
                case GenericGraphType.RDIICalibration:
                    RefreshRDIICalibrationGraph();
                    break;
                case GenericGraphType.FireflowRating:
                    RefreshFireflowRatingChart();
                    break;
                case GenericGraphType.PressureComparison:
                    RefreshPressureComparisonGraph();
                    break;
            }
            this.Text = sTitle;
            return true;
        }
        /// <summary>
        /// Counts records into five bands by comparing available flow with demand multiplied by
        /// Category1 to Category4. The bands are disjoint only when the thresholds descend. For
        /// example, with demand 1000, Category1 1.5 and Category2 1.0, an available flow of 1200
        /// misses Excellent (needs at least 1500) and lands in Good. Returns null when there are no
        /// records. Otherwise all five points are always added in a fixed order, even when a count
        /// is zero.
        /// </summary>
        private List<DataPoint>? GetFireflowSummaryArray(FireflowZoneInfo pFFZoneInfo)
        {
            FireflowOption pFireflowOption = pFFZoneInfo.FireflowOption;
            List<FireflowRecord> pFFRecords = pFFZoneInfo.FireflowRecords;
            if (pFFRecords == null || pFFRecords.Count < 1)
                return null;
            List<DataPoint> pDataSource = new List<DataPoint>();
            // Excellent has no upper bound: any flow at or above demand times Category1 counts.
            int nCount = pFFRecords.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category1);
            pDataSource.Add(new DataPoint() { Argument = "Excellent", Value = nCount });
            nCount = pFFRecords.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category2 && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category1);
            pDataSource.Add(new DataPoint() { Argument = "Good", Value = nCount });
            nCount = pFFRecords.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category3 && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category2);
            pDataSource.Add(new DataPoint() { Argument = "Fair", Value = nCount });
            nCount = pFFRecords.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category4 && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category3);
            pDataSource.Add(new DataPoint() { Argument = "Poor", Value = nCount });
            // High Risk has no lower bound, so it catches everything below demand times Category4,
            // including zero flow.
            nCount = pFFRecords.Count(p => p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category4);
            pDataSource.Add(new DataPoint() { Argument = "High Risk", Value = nCount });
            return pDataSource;
        }
        /// <summary>
        /// Builds a pie chart from the five category counts of a FireflowZoneInfo. Slice colours
        /// come from OnCustomDrawSeriesPoint, which is keyed on the category labels.
        /// </summary>
        private void RefreshFireflowRatingChart()
        {
            chart.Series.Clear();
            if (m_object == null)
                return;
            // Removing the handler before adding it keeps exactly one subscription, even when this
            // method runs more than once on the same form.
            chart.CustomDrawSeriesPoint -= OnCustomDrawSeriesPoint;
            chart.CustomDrawSeriesPoint += OnCustomDrawSeriesPoint;
            FireflowZoneInfo pFFZoneInfo = (FireflowZoneInfo)m_object;
            FireflowOption pFireflowOption = pFFZoneInfo.FireflowOption;
            if (pFFZoneInfo.FireflowRecords == null)
                return;
            // The helper also returns null for an empty record list. In that case the title below
            // is still set, but no series is added, so only the title is drawn.
            List<DataPoint>? pDataSource = GetFireflowSummaryArray(pFFZoneInfo);
            // Set Title
            chart.Titles.Clear();
            chart.Titles.Add(new ChartTitle() { Text = "Fire Flow Availability" });
            if (pDataSource == null)
                return;
            Series? pSeries = new Series("System Safety by Category", ViewType.Pie);
            pSeries.DataSource = pDataSource;
            pSeries.ArgumentDataMember = "Argument";
            pSeries.ValueDataMembers.AddRange(new string[] { "Value" });
            chart.Series.Add(pSeries);
            //Pie options
            pSeries.Label.TextPattern = "{VP:p0} ({V:##} Nodes)";
            pSeries.LegendTextPattern = "{A}";
            ((PieSeriesLabel)pSeries.Label).Position = PieSeriesLabelPosition.TwoColumns;
            ((PieSeriesLabel)pSeries.Label).ResolveOverlappingMode = ResolveOverlappingMode.Default;
            PieSeriesView pView = (PieSeriesView)pSeries.View;
            // These filters decide which slices are pulled out: a count of at least 9, and an
            // argument other than "Others". ExplodeMode UseFilters makes the filters take effect,
            // the distance is 30 percent, and RuntimeExploding also lets the user drag slices out.
            pView.ExplodedPointsFilters.Add(new SeriesPointFilter(SeriesPointKey.Value_1, DataFilterCondition.GreaterThanOrEqual, 9d));
            pView.ExplodedPointsFilters.Add(new SeriesPointFilter(SeriesPointKey.Argument, DataFilterCondition.NotEqual, "Others"));
            pView.ExplodeMode = PieExplodeMode.UseFilters;
            pView.ExplodedDistancePercentage = 30;
            pView.RuntimeExploding = true;
            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.True;
        }
        /// <summary>
        /// Colours each pie slice by its argument text. The text must match the labels in
        /// GetFireflowSummaryArray exactly, and any other label falls back to gray. The legend
        /// marker takes the same colour so it matches its slice. Points that are not drawn as pie
        /// slices are left untouched.
        /// </summary>
        private void OnCustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            string sCategory = Convert.ToString(e.SeriesPoint.Argument);
            if (e.SeriesDrawOptions is PieDrawOptions pieSeriesDrawOptions)
            {
                switch (sCategory)
                {
                    // Assign the category colors to the point 
                    case "Excellent":
                        pieSeriesDrawOptions.Color = Color.FromArgb(0, 176, 240);
                        break;
                    case "Good":
                        pieSeriesDrawOptions.Color = Color.FromArgb(146, 208, 80);
                        break;
                    case "Fair":
                        pieSeriesDrawOptions.Color = Color.FromArgb(255, 255, 0);
                        break;
                    case "Poor":
                        pieSeriesDrawOptions.Color = Color.FromArgb(255, 192, 0);
                        break;
                    case "High Risk":
                        pieSeriesDrawOptions.Color = Color.FromArgb(240, 0, 0);
                        break;
                    default:
                        pieSeriesDrawOptions.Color = Color.Gray;
                        break;
                }
                e.LegendDrawOptions.Color = pieSeriesDrawOptions.Color;
            }
        }
        /// <summary>
        /// Expects a list of (name, points) pairs. It draws one circle-marker point series per
        /// named entry, then a reference line through the origin.
        /// </summary>
        private void RefreshCorrelationGraph()
        {
            chart.Series.Clear();
            if (m_object == null)
                return;
            List<(string, List<TSPoint>)> pList = (List<(string, List<TSPoint>)>)m_object;
            if (pList.Count < 1)
                return;
            // dMax starts at zero and takes the largest X or Y across all drawn series, so the
            // reference line always starts at or reaches past the origin.
            double dMax = 0;
            double dMin = 0;
            for (int i = 0; i < pList.Count; i++)
            {
                string sName = pList[i].Item1;
                // Entries with a null or empty name are skipped entirely. They get no series and
                // do not affect the range.
                if (string.IsNullOrEmpty(sName)) continue;
                // Max and Min throw on an empty sequence, so every named entry needs at least one
                // point.
                double dValue = pList[i].Item2.Max(p => p.X);
                double dValue2 = pList[i].Item2.Max(p => p.Y);
                if (dValue > dMax) dMax = dValue;
                if (dValue2 > dMax) dMax = dValue2;
                dValue = pList[i].Item2.Min(p => p.X);
                dValue2 = pList[i].Item2.Min(p => p.Y);
                // dMin is seeded from the first entry's X minimum only when that entry is at index
                // 0.
                if (i == 0) dMin = dValue;
                if (dValue < dMin) dMin = dValue;
                if (dValue2 < dMin) dMin = dValue2;

                Series? series = new Series(sName, ViewType.Point);
                series.DataSource = pList[i].Item2;
                chart.Series.Add(series);
                series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                series.ArgumentDataMember = "X";
                series.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                series.ValueDataMembers.AddRange(new string[] { "Y" });
                PointSeriesView pointSeriesView = (PointSeriesView)series.View;
                pointSeriesView.PointMarkerOptions.Kind = MarkerKind.Circle;
            }
            //Add corelation line
            List<TSPoint> trendline = new List<TSPoint>();
            // The line runs along y = x from (0,0) to 1.1 times dMax on both axes. For example,
            // dMax 50 gives an end point of (55,55). Points on the line mean X and Y agree, and
            // the 10 percent extra keeps the line past the largest point.
            trendline.Add(new TSPoint()
            {
                X = 0,
                Y = 0
            });
            trendline.Add(new TSPoint()
            {
                X = dMax + dMax * 0.1,
                Y = dMax + dMax * 0.1
            });
            Series? series2 = new Series("Correlation", ViewType.Line);
            series2.DataSource = trendline;
            chart.Series.Add(series2);
            series2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ArgumentDataMember = "X";
            series2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ValueDataMembers.AddRange(new string[] { "Y" });
            // Set Axis
            if (chart.Series.Count < 1) return;
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            // The X axis is titled as the measured value and the Y axis as the model value, so the
            // y = x line marks where the model matches the measurement.
            diagram.AxisX.Title.Text = "Measured " + m_sParameter + (string.IsNullOrEmpty(m_sUnit) ? "" : " (" + m_sUnit + ")");
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisY.Title.Text = "Model " + m_sParameter + (string.IsNullOrEmpty(m_sUnit) ? "" : " (" + m_sUnit + ")");
            // A side margin of zero makes the X axis start and end at the data range instead of
            // padding it.
            diagram.AxisX.WholeRange.SideMarginsValue = 0;
        }
        /// <summary>
        /// Draws paired bars per AssetID: TelemetryMean as "Measured" and DigitalTwinMean as
        /// "Model".
        /// </summary>
        private void RefreshMeanComparisonGraph()
        {
            chart.Series.Clear();
            if (m_object == null)
                return;
            List<TMStatData> pList = (List<TMStatData>)m_object;
            if (pList.Count < 1)
                return;
            // The series below get no DataSource of their own, so they bind to this chart-level
            // source through their data members.
            chart.DataSource = pList;
            Series? series = new Series("Measured", ViewType.Bar);
            chart.Series.Add(series);
            // Qualitative scaling treats each AssetID as a separate category, even when the IDs
            // look numeric.
            series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            series.ArgumentDataMember = "AssetID";
            series.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series.ValueDataMembers.AddRange(new string[] { "TelemetryMean" });

            Series? series2 = new Series("Model", ViewType.Bar);
            chart.Series.Add(series2);
            series2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            series2.ArgumentDataMember = "AssetID";
            series2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ValueDataMembers.AddRange(new string[] { "DigitalTwinMean" });

            // Set Axis
            if (chart.Series.Count < 1) return;
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisX.Title.Text = "Asset ID";
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisY.Title.Text = m_sParameter + (string.IsNullOrEmpty(m_sUnit) ? "" : " (" + m_sUnit + ")");
        }
        /// <summary>
        /// Plots four lines against the time step field "No": the measurement, the WWF and DWF
        /// components, and the Model field. Dotted and dashed lines with fixed colours keep the
        /// curves apart.
        /// </summary>
        private void RefreshRDIICalibrationGraph()
        {
            chart.Series.Clear();
            if (m_object == null)
                return;
            List<CalibrationDataPoint> pList = (List<CalibrationDataPoint>)m_object;
            if (pList.Count < 1)
                return;

            chart.Series.Clear();
            // All four series read their fields from this chart-level source, because none sets
            // its own DataSource.
            chart.DataSource = pList;

            Series? series = new Series("Measurement", ViewType.ScatterLine);
            chart.Series.Add(series);
            series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series.ArgumentDataMember = "No";
            series.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series.ValueDataMembers.AddRange(new string[] { "Value" });

            Series? series2 = new Series("WWF", ViewType.ScatterLine);
            chart.Series.Add(series2);
            series2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ArgumentDataMember = "No";
            series2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ValueDataMembers.AddRange(new string[] { "WWF" });
            ((LineSeriesView)series2.View).LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Dot;
            ((LineSeriesView)series2.View).Color = Color.Cyan;

            Series? series3 = new Series("DWF", ViewType.ScatterLine);
            chart.Series.Add(series3);
            series3.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series3.ArgumentDataMember = "No";
            series3.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series3.ValueDataMembers.AddRange(new string[] { "DWF" });
            ((LineSeriesView)series3.View).LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Dot;
            ((LineSeriesView)series3.View).Color = Color.OliveDrab;

            Series? series4 = new Series("Model (WWF+ DWF)", ViewType.ScatterLine);
            chart.Series.Add(series4);
            series4.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series4.ArgumentDataMember = "No";
            series4.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series4.ValueDataMembers.AddRange(new string[] { "Model" });
            ((LineSeriesView)series4.View).LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Dash;
            ((LineSeriesView)series4.View).Color = Color.Tomato;

            // Set Axis
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisX.Title.Text = "Time Step";
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisY.Title.Text = m_sParameter + (string.IsNullOrEmpty(m_sUnit) ? "" : " (" + m_sUnit + ")");
            // X-axis zooming lets the user narrow in on a range of time steps in long runs.
            diagram.EnableAxisXZooming = true;
        }
        /// <summary>
        /// Same layout as the mean comparison, keyed by NodeID, with Measurement bars labelled
        /// "Measured" and Model bars labelled "Calibrated".
        /// </summary>
        private void RefreshPressureComparisonGraph()
        {
            chart.Series.Clear();
            if (m_object == null)
                return;
            List<PressureRecord> pList = (List<PressureRecord>)m_object;
            if (pList.Count < 1)
                return;
            chart.DataSource = pList;
            Series? series = new Series("Measured", ViewType.Bar);
            chart.Series.Add(series);
            series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            series.ArgumentDataMember = "NodeID";
            series.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series.ValueDataMembers.AddRange(new string[] { "Measurement" });

            Series? series2 = new Series("Calibrated", ViewType.Bar);
            chart.Series.Add(series2);
            series2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            series2.ArgumentDataMember = "NodeID";
            series2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ValueDataMembers.AddRange(new string[] { "Model" });
            // Set Axis
            if (chart.Series.Count < 1) return;
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            // Each bar group is a junction, identified by its NodeID.
            diagram.AxisX.Title.Text = "Junction";
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            diagram.AxisY.Title.Text = m_sParameter + (string.IsNullOrEmpty(m_sUnit) ? "" : " (" + m_sUnit + ")");
        }
    }
}
