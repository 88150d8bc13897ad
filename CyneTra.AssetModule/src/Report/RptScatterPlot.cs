/*
 * Builds a one-page report of up to four scatter charts, each comparing observed telemetry values
 * (X) with model output values (Y) for one asset and one parameter. Init is the entry point and
 * must run before the report is rendered. It stores the telemetry dictionary and scatter settings,
 * fills the header and footer labels, and asks GetDataPointDictionary for the parameters that suit
 * the asset type. For each parameter, GetDatapoints turns telemetry into hours since
 * m_dStartDateTime, optionally keeps one peak per event window, reads the matching model series
 * through GetOutputDataPoints, and pairs the two by position. RefreshChart then draws each pairing
 * with a 1:1 line and upper and lower bound lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.XtraCharts;
using DevExpress.XtraReports.UI;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using CyneTra.Application;
using System.IO;
using System.Collections.Concurrent;

namespace CyneTra.AssetModule.Report
{
    /// <summary>
    /// Defines the <see cref="RptScatterPlot" />
    /// </summary>
    public class RptScatterPlot : XtraReport
    {
        #region Constants

        /// <summary>
        /// Defines the MAX_POINTS
        /// </summary>
        private const int MAX_POINTS = 20;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Defines the m_pTMDataDict
        /// </summary>
        private Dictionary<string, List<TMDataPoint>> m_pTMDataDict;

        /// <summary>
        /// Defines the m_pScatterInfo
        /// </summary>
        private SWMMScatterInfo m_pScatterInfo = null;

        /// <summary>
        /// Defines the m_dStartDateTime
        /// </summary>
        private DateTime m_dStartDateTime = DateTime.Now;

        /// <summary>
        /// Defines the m_dEndDateTime
        /// </summary>
        private DateTime m_dEndDateTime = DateTime.Now;

        /// <summary>
        /// Defines the m_nFlowUnit
        /// </summary>
        private int m_nFlowUnit;

        /// <summary>
        /// Defines the m_bIsWater
        /// </summary>
        private bool m_bIsWater = false;

        /// <summary>
        /// Defines the Detail
        /// </summary>
        private DetailBand Detail;

        /// <summary>
        /// Defines the TopMargin
        /// </summary>
        private TopMarginBand TopMargin;

        /// <summary>
        /// Defines the BottomMargin
        /// </summary>
        private BottomMarginBand BottomMargin;

        /// <summary>
        /// Defines the invoiceInfoTable
        /// </summary>
        private XRTable invoiceInfoTable;

        /// <summary>
        /// Defines the invoiceInfoTableRow2
        /// </summary>
        private XRTableRow invoiceInfoTableRow2;

        /// <summary>
        /// Defines the invoiceInfoTableRow3
        /// </summary>
        private XRTableRow invoiceInfoTableRow3;

        /// <summary>
        /// Defines the xrTableCell1
        /// </summary>
        private XRTableCell xrTableCell1;

        /// <summary>
        /// Defines the lblID
        /// </summary>
        private XRTableCell lblID;

        /// <summary>
        /// Defines the xrTable4
        /// </summary>
        private XRTable xrTable4;

        /// <summary>
        /// Defines the xrTableRow15
        /// </summary>
        private XRTableRow xrTableRow15;

        /// <summary>
        /// Defines the lblTitle
        /// </summary>
        private XRTableCell lblTitle;

        /// <summary>
        /// Defines the PageFooter
        /// </summary>
        private PageFooterBand PageFooter;

        /// <summary>
        /// Defines the picLogo
        /// </summary>
        private XRPictureBox picLogo;

        /// <summary>
        /// Defines the xrTableCell12
        /// </summary>
        private XRTableCell xrTableCell12;

        /// <summary>
        /// Defines the lblSerialNumber
        /// </summary>
        private XRTableCell lblSerialNumber;

        /// <summary>
        /// Defines the xrTable5
        /// </summary>
        private XRTable xrTable5;

        /// <summary>
        /// Defines the xrTableRow14
        /// </summary>
        private XRTableRow xrTableRow14;

        /// <summary>
        /// Defines the lblAddress
        /// </summary>
        private XRTableCell lblAddress;

        /// <summary>
        /// Defines the xrTableRow16
        /// </summary>
        private XRTableRow xrTableRow16;

        /// <summary>
        /// Defines the lblPhone
        /// </summary>
        private XRTableCell lblPhone;

        /// <summary>
        /// Defines the xrTableRow17
        /// </summary>
        private XRTableRow xrTableRow17;

        /// <summary>
        /// Defines the lblWeb
        /// </summary>
        private XRTableCell lblWeb;

        /// <summary>
        /// Defines the xrTableCell2
        /// </summary>
        private XRTableCell xrTableCell2;

        /// <summary>
        /// Defines the lblAssetType
        /// </summary>
        private XRTableCell lblAssetType;

        /// <summary>
        /// Defines the xrTableRow19
        /// </summary>
        private XRTableRow xrTableRow19;

        /// <summary>
        /// Defines the xrTableCell5
        /// </summary>
        private XRTableCell xrTableCell5;

        /// <summary>
        /// Defines the lblLocation
        /// </summary>
        private XRTableCell lblLocation;

        /// <summary>
        /// Defines the xrChart3
        /// </summary>
        private XRChart xrChart3;

        /// <summary>
        /// Defines the xrChart4
        /// </summary>
        private XRChart xrChart4;

        /// <summary>
        /// Defines the xrChart2
        /// </summary>
        private XRChart xrChart2;

        /// <summary>
        /// Defines the xrChart1
        /// </summary>
        private XRChart xrChart1;

        /// <summary>
        /// Defines the components
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RptScatterPlot"/> class.
        /// </summary>
        public RptScatterPlot()
        {
            // Creates the bands, tables and the four empty charts; which charts are shown and what
            // they hold is decided later, in Init.
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The AddExpressBinding
        /// </summary>
        /// <param name="xRTableCell">The xRTableCell<see cref="XRTableCell"/></param>
        /// <param name="sField">The sField<see cref="string"/></param>
        private void AddExpressBinding(XRTableCell xRTableCell, string sField)
        {
            // The expression in sField is evaluated during the BeforePrint event, and its result
            // becomes the cell's Text.
            xRTableCell.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", sField));
        }

        /// <summary>
        /// The GetDividerDataPoints
        /// </summary>
        /// <param name="pDataList">The pDataList<see cref="List{TSPoint}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetDividerDataPoints(List<TSPoint> pDataList)
        {
            // Builds the 1:1 reference line; with no points there is nothing to span, so null is
            // returned and RefreshChart draws no line.
            if (pDataList == null || pDataList.Count < 1)
                return null;

            List<TSPoint> pPoints = new();

            // The range takes the smallest and largest value over both X and Y, so the diagonal
            // reaches every point on either axis; for example, X in [2, 8] and Y in [1, 10] gives
            // dMin = 1 and dMax = 10.
            double dMax = pDataList.Max(p => p.X);
            double dMin = pDataList.Min(p => p.X);
            double dMax2 = pDataList.Max(p => p.Y);
            double dMin2 = pDataList.Min(p => p.Y);
            if (dMax2 > dMax) dMax = dMax2;
            if (dMin2 < dMin) dMin = dMin2;

            // A maximum of exactly zero is raised to 1 so that, when every value is zero, the line
            // runs from 0 to 1 instead of collapsing to a single point.
            if (dMax == 0)
                dMax = 1;

            // The loop is inclusive, so MAX_POINTS (20) intervals give 21 points; with dMin = 1
            // and dMax = 10 the step is 0.45, producing 1, 1.45, … and ending exactly at 10.
            for (int i = 0; i <= MAX_POINTS; i++)
            {
                double dVal = dMin + i * (dMax - dMin) / MAX_POINTS;
                pPoints.Add(new TSPoint(dVal, dVal));
            }

            return pPoints;
        }

        /// <summary>
        /// The GetUpperBound
        /// </summary>
        /// <param name="pDataList">The pDataList<see cref="List{TSPoint}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetUpperBound(List<TSPoint> pDataList)
        {
            // At least two points are needed; a single point yields no bound line. Only the X
            // range is used, and m_pScatterInfo must already be set, which Init guarantees.
            if (pDataList == null || pDataList.Count < 2)
                return null;

            List<TSPoint> pPoints = new List<TSPoint>();

            double dMax = pDataList.Max(p => p.X);
            double dMin = pDataList.Min(p => p.X);
            // In percent mode UpperPercent is applied as a multiplier: 1.2 over X from 0 to 50
            // gives (0, 0) and (50, 60). Otherwise UpperValue is an offset: 5 gives (0, 5) and
            // (50, 55).
            if (m_pScatterInfo.PercentBound)
            {
                pPoints.Add(new TSPoint(dMin, dMin * m_pScatterInfo.UpperPercent));
                pPoints.Add(new TSPoint(dMax, dMax * m_pScatterInfo.UpperPercent));
            }
            else
            {
                pPoints.Add(new TSPoint(dMin, dMin + m_pScatterInfo.UpperValue));
                pPoints.Add(new TSPoint(dMax, dMax + m_pScatterInfo.UpperValue));
            }

            return pPoints;
        }

        /// <summary>
        /// The GetLowerBound
        /// </summary>
        /// <param name="pDataList">The pDataList<see cref="List{TSPoint}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetLowerBound(List<TSPoint> pDataList)
        {
            // Mirrors GetUpperBound but uses the Lower settings. LowerValue is added rather than
            // subtracted, so a line below the 1:1 diagonal needs a negative value or a percent
            // factor under 1.
            if (pDataList == null || pDataList.Count < 2)
                return null;

            List<TSPoint> pPoints = new List<TSPoint>();

            double dMax = pDataList.Max(p => p.X);
            double dMin = pDataList.Min(p => p.X);
            if (m_pScatterInfo.PercentBound)
            {
                pPoints.Add(new TSPoint(dMin, dMin * m_pScatterInfo.LowerPercent));
                pPoints.Add(new TSPoint(dMax, dMax * m_pScatterInfo.LowerPercent));
            }
            else
            {
                pPoints.Add(new TSPoint(dMin, dMin + m_pScatterInfo.LowerValue));
                pPoints.Add(new TSPoint(dMax, dMax + m_pScatterInfo.LowerValue));
            }

            return pPoints;
        }

        /// <summary>
        /// The GetDataPointDictionary
        /// </summary>
        /// <param name="sAssetID">The sAssetID<see cref="string"/></param>
        /// <param name="sType">The sType<see cref="string"/></param>
        /// <param name="eventWindows">The eventWindows<see cref="List{EventWindow}"/></param>
        /// <returns>The <see cref="Dictionary{string, List{TSPoint}}"/></returns>
        private Dictionary<string, List<TSPoint>> GetDataPointDictionary(string sAssetID, string sType, List<EventWindow> eventWindows)
        {
            // Returns null only when there is no telemetry at all. If telemetry exists but no
            // parameter matches sType, or every pairing fails, an empty dictionary is returned and
            // Init then shows no charts.
            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1)
                return null;

            Dictionary<string, List<TSPoint>> pDict = new();
            foreach (KeyValuePair<string, List<TMDataPoint>> pair in m_pTMDataDict)
            {
                // Parameters with no telemetry records are skipped before any model output is
                // read.
                if (pair.Value == null || pair.Value.Count < 1)
                    continue;

                // Each parameter name belongs to a single asset type: node, link or subcatchment.
                // Keys that fall outside these lists, and type strings other than the three
                // tested, produce nothing.
                switch (pair.Key)
                {
                    case "Depth":
                    case "LateralInflow":
                    case "TotalInflow":
                    case "Flooding":
                        if (sType == "Node")
                        {
                            var pPoints = GetDatapoints(sAssetID, pair.Key, eventWindows);
                            // GetDatapoints returns null when the telemetry and model series
                            // cannot be paired, so that parameter gets no chart slot.
                            if (pPoints != null)
                                pDict[pair.Key] = pPoints;
                        }
                        break;

                    case "Flow":
                    case "LinkWaterDepth":
                    case "Velocity":
                        if (sType == "Link")
                        {
                            var pPoints = GetDatapoints(sAssetID, pair.Key, eventWindows);
                            if (pPoints != null)
                                pDict[pair.Key] = pPoints;
                        }
                        break;

                    case "Runoff":
                    case "GroundWaterFlow":
                    case "GroundWaterElv":
                    case "SnowDepth":
                        if (sType == "Subcatchment")
                        {
                            var pPoints = GetDatapoints(sAssetID, pair.Key, eventWindows);
                            if (pPoints != null)
                                pDict[pair.Key] = pPoints;
                        }
                        break;
                }
            }

            return pDict;
        }

        /// <summary>
        /// The RefreshChart
        /// </summary>
        /// <param name="sAssetID">The sAssetID<see cref="string"/></param>
        /// <param name="sTMParameter">The sTMParameter<see cref="string"/></param>
        /// <param name="chart">The chart<see cref="XRChart"/></param>
        /// <param name="dataPoints">The dataPoints<see cref="List{TSPoint}"/></param>
        private void RefreshChart(string sAssetID, string sTMParameter, XRChart chart, List<TSPoint> dataPoints)
        {
            // Rebuilds one chart from paired points, where X is the observed value and Y is the
            // model value. An empty list leaves the chart exactly as it was.
            if (dataPoints == null || dataPoints.Count < 1)
                return;

            // sLabel is the output-side parameter name; it serves as the chart title, part of the
            // series name, and the key for the unit lookup.
            string sLabel = TMUtl.GetOutputParameter(sTMParameter);
            string sUnitX = "";
            // m_nFlowUnit is cast to the water FlowUnit (with psi pressure) when m_bIsWater is
            // set, and to SWMMFlowUnit otherwise.
            if (m_bIsWater)
                sUnitX = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, PressureUnit.Pounds_psi, sLabel);
            else
                sUnitX = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sLabel);

            // Both axes plot the same parameter, so the Y unit is computed the same way as the X
            // unit.
            string sUnitY = "";
            if (m_bIsWater)
                sUnitY = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, PressureUnit.Pounds_psi, sLabel);
            else
            {
                sUnitY = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sLabel);
            }

            // Clearing first stops a repeated call from stacking a second set of series and titles
            // on the chart.
            chart.Series.Clear();
            chart.Titles.Clear();
            chart.Titles.Add(new ChartTitle() { Text = sLabel });

            // The main point series binds its X and Y members by name to the TSPoint list; labels
            // are hidden so that dense data stays readable.
            Series pSeries = new(sAssetID + " " + sLabel, ViewType.Point);

            pSeries.DataSource = dataPoints;
            chart.Series.Add(pSeries);
            pSeries.ArgumentScaleType = ScaleType.Numerical;
            pSeries.ArgumentDataMember = "X";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;

            // Points lying on the 1:1 line are points where the model equals the observation.
            List<TSPoint> pListDivider = GetDividerDataPoints(dataPoints);
            if (pListDivider != null && pListDivider.Count > 0)
            {
                Series pSeries2 = new("1:1 Line", ViewType.ScatterLine);
                pSeries2.DataSource = pListDivider;
                chart.Series.Add(pSeries2);
                pSeries2.ArgumentScaleType = ScaleType.Numerical;
                pSeries2.ArgumentDataMember = "X";
                pSeries2.ValueScaleType = ScaleType.Numerical;
                pSeries2.ValueDataMembers.AddRange(new string[] { "Y" });
                // The view is cast to LineSeriesView to hide the markers, so the reference line is
                // drawn as a plain line.
                pSeries2.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries2.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            // The upper and lower bounds are two-point lines spanning the observed X range; they
            // mark the tolerance band around the 1:1 line set in the scatter settings.
            List<TSPoint> pListUpper = GetUpperBound(dataPoints);
            if (pListUpper != null && pListUpper.Count > 0)
            {
                Series pSeries3 = new("Upper Bound", ViewType.ScatterLine);
                pSeries3.DataSource = pListUpper;
                chart.Series.Add(pSeries3);
                pSeries3.ArgumentScaleType = ScaleType.Numerical;
                pSeries3.ArgumentDataMember = "X";
                pSeries3.ValueScaleType = ScaleType.Numerical;
                pSeries3.ValueDataMembers.AddRange(new string[] { "Y" });
                pSeries3.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries3.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            List<TSPoint> pListLower = GetLowerBound(dataPoints);
            if (pListLower != null && pListLower.Count > 0)
            {
                Series pSeries4 = new("Lower Bound", ViewType.ScatterLine);
                pSeries4.DataSource = pListLower;
                chart.Series.Add(pSeries4);
                pSeries4.ArgumentScaleType = ScaleType.Numerical;
                pSeries4.ArgumentDataMember = "X";
                pSeries4.ValueScaleType = ScaleType.Numerical;
                pSeries4.ValueDataMembers.AddRange(new string[] { "Y" });
                pSeries4.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries4.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            // Point and scatter-line series use an XY diagram, so the cast matches the series
            // types added above.
            XYDiagram diagram = (XYDiagram)chart.Diagram;

            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            // The axis titles fall back to just "Model" or "Observed" when no unit label is found.
            diagram.AxisY.Title.Text = "Model" + (string.IsNullOrEmpty(sUnitY) ? "" : " (" + sUnitY + ")");

            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Observed" + (string.IsNullOrEmpty(sUnitX) ? "" : " (" + sUnitX + ")");

            diagram.AxisX.WholeRange.Auto = true;
            diagram.AxisX.WholeRange.SideMarginsValue = 0;
            diagram.AxisY.WholeRange.SideMarginsValue = 0;

            // Both axes start at 0, so any negative observed or modelled value lies below the
            // visible range.
            diagram.AxisY.WholeRange.MinValue = 0;
            diagram.AxisX.WholeRange.MinValue = 0;
            // The current maximum of each axis is stretched by 20% for headroom; an axis maximum
            // of 50 becomes 60.
            diagram.AxisX.WholeRange.MaxValue = (double)diagram.AxisX.WholeRange.MaxValue * 1.2;
            diagram.AxisY.WholeRange.MaxValue = (double)diagram.AxisY.WholeRange.MaxValue * 1.2;

            diagram.EnableAxisXZooming = true;
            diagram.EnableAxisYZooming = true;

            // The legend is hidden, so the series names ("1:1 Line", "Upper Bound", and so on)
            // never appear on the page.
            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
        }

        /// <summary>
        /// The GetTSPoints
        /// </summary>
        /// <param name="pTMPoints">The pTMPoints<see cref="List{TMDataPoint}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetTSPoints(List<TMDataPoint> pTMPoints)
        {
            // Converts telemetry records to time-series points, with X as hours since
            // m_dStartDateTime and Y as the recorded value. A reading 6 h 30 min after the start
            // gives X = 6.5; readings before the start get a negative X.
            if (pTMPoints == null || pTMPoints.Count < 1)
                return null;

            List<TSPoint> pointList = new List<TSPoint>();

            foreach (TMDataPoint pTMPoint in pTMPoints)
            {
                double dXValue = 0;
                string sTime = pTMPoint.Time;
                // A record with an empty Time string keeps X = 0, so it counts as falling at the
                // start time.
                if (!string.IsNullOrEmpty(sTime))
                {
                    DateTime dtTime = StringHandling.StrToDate(sTime);
                    dXValue = (dtTime - m_dStartDateTime).TotalHours;
                }

                pointList.Add(new TSPoint(dXValue, pTMPoint.Value));
            }

            return pointList;
        }

        /// <summary>
        /// The GetPeaksInTimeWindow
        /// </summary>
        /// <param name="dataPoints">The dataPoints<see cref="List{TSPoint}"/></param>
        /// <param name="eventWindows">The eventWindows<see cref="List{EventWindow}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        public List<TSPoint> GetPeaksInTimeWindow(List<TSPoint> dataPoints, List<EventWindow> eventWindows)
        {
            // Sorting by X first means OrderByDescending, which is a stable sort, picks the
            // earliest point when two points share the highest Y in a window.
            List<TSPoint> peakDataPoints = new List<TSPoint>();
            dataPoints = dataPoints.OrderBy(dp => dp.X).ToList();

            foreach (EventWindow tuple in eventWindows)
            {
                double start = 0, end = 0;

                // Window bounds are turned into hours from m_dStartDateTime, the same baseline
                // that GetTSPoints uses for telemetry.
                TimeSpan diff = tuple.Start - m_dStartDateTime;
                start = diff.TotalHours;

                diff = tuple.End - m_dStartDateTime;
                end = diff.TotalHours;

                // Each window is half-open: a point exactly at End belongs to the next window that
                // starts there, not to this one.
                List<TSPoint> subset = dataPoints.Where(dp => dp.X >= start && dp.X < end).ToList();
                // A window with no points adds nothing. The result therefore holds at most one
                // peak per window, in window order, with no gaps for empty windows.
                if (subset.Any())
                {
                    TSPoint peakDataPoint = subset.OrderByDescending(dp => dp.Y).First();
                    // The peak is tagged with the window ID, which GetDatapoints later carries
                    // onto the paired observed/model point.
                    peakDataPoint.ID = tuple.ID;
                    peakDataPoints.Add(peakDataPoint);
                }
            }

            return peakDataPoints;
        }

        /// <summary>
        /// The GetOutputDataPoints
        /// </summary>
        /// <param name="sAssetID">The sAssetID<see cref="string"/></param>
        /// <param name="sParameter">The sParameter<see cref="string"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetOutputDataPoints(string sAssetID, string sParameter)
        {
            // Reads model output for the active scenario of the current asset registration.
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            return GetOutputDataPoints(sScenario, sAssetID, sParameter);
        }

        /// <summary>
        /// The GetDatapoints
        /// </summary>
        /// <param name="pOutput">The pOutput<see cref="List{Dictionary{string, float}}"/></param>
        /// <param name="sParameter">The sParameter<see cref="string"/></param>
        /// <param name="nStartTime">The nStartTime<see cref="int"/></param>
        /// <param name="nTimeStep">The nTimeStep<see cref="int"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> pOutput, string sParameter, int nStartTime = 0,
            int nTimeStep = 3600)
        {
            // Builds a regular time series from per-step output rows, with X = start hours + i ×
            // step hours. With nTimeStep = 900 the step is 0.25 h, so row 4 sits at X = 1.0.
            if (string.IsNullOrEmpty(sParameter))
                return null;

            try
            {
                List<TSPoint> pDataPoints = new();
                // nStartTime / 3600 is integer division, so only whole hours of the start offset
                // count; GetOutputDataPoints passes 0.
                double dStartTime = nStartTime / 3600;
                double dTimeStep = nTimeStep / 3600.0;

                // Null or empty output gives an empty list, not null; callers check the count as
                // well.
                if (pOutput != null && pOutput.Count > 0)
                {
                    for (int i = 0; i < pOutput.Count; i++)
                    {
                        // The Dictionary indexer throws when a row lacks sParameter. The catch
                        // below reports the message and returns null, so the whole series is
                        // dropped.
                        float flValue = pOutput[i][sParameter];
                        pDataPoints.Add(new TSPoint()
                        {
                            X = dStartTime + i * dTimeStep,
                            Y = flValue
                        });
                    }
                }

                return pDataPoints;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// The GetOutputDataPoints
        /// </summary>
        /// <param name="sScenario">The sScenario<see cref="string"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetOutputDataPoints(string sScenario, string sID, string sTMParameter)
        {
            // First resolves the asset ID to its model index and time step; if the asset is not
            // found, an error is shown and null is returned.
            int nID = 0;
            object? pGraphic = null;
            List<Dictionary<string, float>> pOutput = null;
            string sErr = "";
            double dTimeStep = 0;
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(sTMParameter, sID, ref nID, ref pGraphic, ref dTimeStep, ref sErr))
            {
                ServiceModule.ShowMsg("Could not locate " + sID + " in digital twin.", MessageCategory.Error);
                return null;
            }

            // pOutput holds one dictionary per output step, keyed by output parameter name.
            pOutput = AssetModule.ReadOutputTSData(sScenario, nID, sID, 0, (float)dTimeStep, false);
            if (pOutput == null || pOutput.Count < 1)
                return null;

            double dStartTime = 0;
            long nReportStep = 0;
            long nTotalStep = 0;
            string sCmt = "";
            // Only the reporting step is used from the time information. The model X values
            // therefore count hours from the first output row, while telemetry X counts from
            // m_dStartDateTime, and event windows are measured from m_dStartDateTime for both
            // series.
            if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref dStartTime, ref nReportStep, ref nTotalStep, ref sCmt, true))
            {
                ServiceModule.ShowMsg("Could not fetch output time information. " + sCmt, MessageCategory.Error);
                return null;
            }

            // The telemetry parameter name is translated into the key used in the output rows.
            string sParameter = TMUtl.GetOutputParameter(sTMParameter);
            List<TSPoint> pOutputDataPoints = GetDatapoints(pOutput, sParameter, 0, (int)nReportStep);
            if (pOutputDataPoints == null || pOutputDataPoints.Count < 1)
                return null;

            return pOutputDataPoints;
        }

        /// <summary>
        /// The GetDatapoints
        /// </summary>
        /// <param name="sAssetID">The sAssetID<see cref="string"/></param>
        /// <param name="sParameter">The sParameter<see cref="string"/></param>
        /// <param name="eventWindows">The eventWindows<see cref="List{EventWindow}"/></param>
        /// <returns>The <see cref="List{TSPoint}"/></returns>
        private List<TSPoint> GetDatapoints(string sAssetID, string sParameter, List<EventWindow> eventWindows)
        {
            // Produces the observed-versus-model pairs for one asset and parameter, returning null
            // at the first step that yields no data.
            if (string.IsNullOrEmpty(sParameter))
                return null;

            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1)
                return null;

            if (!m_pTMDataDict.ContainsKey(sParameter))
                return null;

            List<TSPoint> dataPoints = new List<TSPoint>();
            List<TMDataPoint> pTMPoints = m_pTMDataDict[sParameter];
            if (pTMPoints == null)
                return null;

            // The list under a parameter can hold records for several assets, so it is narrowed to
            // this asset before conversion.
            pTMPoints = pTMPoints.Where(p => p.AssetID == sAssetID).ToList();
            if (pTMPoints == null || pTMPoints.Count < 1)
                return null;

            List<TSPoint> pTMDataPoints = GetTSPoints(pTMPoints);

            // With event windows, each side is reduced to one peak per window. Without them, raw
            // telemetry records are paired directly with output steps.
            if (eventWindows != null && eventWindows.Count > 0)
            {
                pTMDataPoints = GetPeaksInTimeWindow(pTMDataPoints, eventWindows);
            }

            if (pTMDataPoints == null || pTMDataPoints.Count < 1)
                return null;

            // Model output is read only after telemetry has produced points, so assets with no
            // usable telemetry never trigger an output read.
            List<TSPoint> pOutputDataPoints = GetOutputDataPoints(sAssetID, sParameter);
            if (pOutputDataPoints == null || pOutputDataPoints.Count < 1)
                return null;

            if (eventWindows != null && eventWindows.Count > 0)
            {
                pOutputDataPoints = GetPeaksInTimeWindow(pOutputDataPoints, eventWindows);
            }

            if (pOutputDataPoints == null || pOutputDataPoints.Count < 1)
                return null;

            // Pairing is by index, not by time, and stops at the shorter list. For example, 5
            // observed peaks and 4 model peaks give 4 pairs, and the fifth observed peak is
            // dropped.
            int nTMPoints = pTMDataPoints.Count;
            int nOutputPoints = pOutputDataPoints.Count;
            int nLength = nTMPoints;
            if (nTMPoints > nOutputPoints)
                nLength = nOutputPoints;

            if (nLength < 1)
                return null;

            for (int i = 0; i < nLength; i++)
            {
                double dObserved = pTMDataPoints[i].Y;
                double dModel = pOutputDataPoints[i].Y;
                // The ID comes from the telemetry point, which holds the event-window ID when
                // windows were applied.
                string sID = pTMDataPoints[i].ID;
                dataPoints.Add(new TSPoint() { X = dObserved, Y = dModel, ID = sID });
            }

            return dataPoints;
        }

        /// <summary>
        /// The Init
        /// </summary>
        /// <param name="sAssetID">The sAssetID<see cref="string"/></param>
        /// <param name="sType">The sType<see cref="string"/></param>
        /// <param name="pTMDataDict">The pTMDataDict<see cref="Dictionary{string, List{TMDataPoint}}"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool Init(string sAssetID, string sType, Dictionary<string, List<TMDataPoint>> pTMDataDict)
        {
            // The dictionary is stored before it is validated, so even a call that returns false
            // replaces any earlier telemetry.
            m_pTMDataDict = pTMDataDict;
            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1)
                return false;

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return false;

            // Default scatter settings are used when the registration has none; the bound builders
            // rely on m_pScatterInfo being non-null.
            m_pScatterInfo = assetRegInfo.SWMMScatterInfo;
            if (m_pScatterInfo == null)
                m_pScatterInfo = new SWMMScatterInfo();

            // The start time is the baseline for every hour offset computed in GetTSPoints and
            // GetPeaksInTimeWindow.
            m_dStartDateTime = DocWinData.Instance.GetStartDateTime();
            m_dEndDateTime = DocWinData.Instance.GetEndDateTime();

            // A missing OnePageInfo is created on the shared registration object itself, so the
            // label reads below cannot hit null.
            if (assetRegInfo.OnePageInfo == null)
                assetRegInfo.OnePageInfo = new OnePageInfo();

            // The configured logo falls back to the application logo, and the picture is set only
            // when the chosen file exists.
            string sLogo = assetRegInfo.LogoImage;
            if (string.IsNullOrEmpty(sLogo))
                sLogo = AppService.GetInstance().GetLogoFile();

            if (File.Exists(sLogo))
                picLogo.ImageUrl = sLogo;

            lblID.Text = sAssetID;
            lblSerialNumber.Text = assetRegInfo.OnePageInfo.SerialNo;
            lblAssetType.Text = sType;
            lblLocation.Text = assetRegInfo.OnePageInfo.Location;
            lblAddress.Text = assetRegInfo.OnePageInfo.Address;
            lblPhone.Text = assetRegInfo.OnePageInfo.Phone;
            lblWeb.Text = assetRegInfo.OnePageInfo.Web;

            // The flow unit is stored as an int so that RefreshChart can cast it to either the
            // water or the SWMM unit enum.
            m_nFlowUnit = (int)ModelWrapper.GetSWMMFlowUnit();

            // Null or empty EventWindows means raw index pairing with no peak extraction.
            Dictionary<string, List<TSPoint>> pPointDict = GetDataPointDictionary(sAssetID, sType, m_pScatterInfo.EventWindows);

            // All four charts are hidden first, so slots without a parameter stay blank on the
            // page.
            xrChart1.Visible = false;
            xrChart2.Visible = false;
            xrChart3.Visible = false;
            xrChart4.Visible = false;
            if (pPointDict != null && pPointDict.Count > 0)
            {
                // Charts fill in dictionary enumeration order: slot 1 is top left, 2 top right, 3
                // bottom left and 4 bottom right. Any parameters beyond the fourth are not shown.
                List<KeyValuePair<string, List<TSPoint>>> pList = pPointDict.ToList();
                if (pList.Count > 0)
                {
                    KeyValuePair<string, List<TSPoint>> pPair1 = pList[0];
                    xrChart1.Visible = true;
                    RefreshChart(sAssetID, pPair1.Key, this.xrChart1, pPair1.Value);
                }

                if (pPointDict.Count > 1)
                {
                    KeyValuePair<string, List<TSPoint>> pPair2 = pList[1];
                    xrChart2.Visible = true;
                    RefreshChart(sAssetID, pPair2.Key, this.xrChart2, pPair2.Value);
                }

                if (pPointDict.Count > 2)
                {
                    KeyValuePair<string, List<TSPoint>> pPair3 = pList[2];
                    xrChart3.Visible = true;
                    RefreshChart(sAssetID, pPair3.Key, this.xrChart3, pPair3.Value);
                }

                if (pPointDict.Count > 3)
                {
                    KeyValuePair<string, List<TSPoint>> pPair4 = pList[3];
                    xrChart4.Visible = true;
                    RefreshChart(sAssetID, pPair4.Key, this.xrChart4, pPair4.Value);
                }
            }

            // Returns true once the labels are filled, even when no chart had data to show.
            return true;
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer-created components only when called from Dispose(), not from a
            // finalizer, and then lets the base report release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.xrChart3 = new DevExpress.XtraReports.UI.XRChart();
            this.xrChart4 = new DevExpress.XtraReports.UI.XRChart();
            this.xrChart2 = new DevExpress.XtraReports.UI.XRChart();
            this.xrChart1 = new DevExpress.XtraReports.UI.XRChart();
            this.invoiceInfoTable = new DevExpress.XtraReports.UI.XRTable();
            this.invoiceInfoTableRow2 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell12 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.invoiceInfoTableRow3 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblID = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblSerialNumber = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblAssetType = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow19 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell5 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblLocation = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTable4 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow15 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblTitle = new DevExpress.XtraReports.UI.XRTableCell();
            this.TopMargin = new DevExpress.XtraReports.UI.TopMarginBand();
            this.BottomMargin = new DevExpress.XtraReports.UI.BottomMarginBand();
            this.PageFooter = new DevExpress.XtraReports.UI.PageFooterBand();
            this.xrTable5 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow14 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblAddress = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow16 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblPhone = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow17 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblWeb = new DevExpress.XtraReports.UI.XRTableCell();
            this.picLogo = new DevExpress.XtraReports.UI.XRPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail
            // 
            this.Detail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.xrChart3,
            this.xrChart4,
            this.xrChart2,
            this.xrChart1,
            this.invoiceInfoTable,
            this.xrTable4});
            this.Detail.HeightF = 830.8594F;
            this.Detail.Name = "Detail";
            this.Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.Detail.PageBreak = DevExpress.XtraReports.UI.PageBreak.AfterBand;
            this.Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // xrChart3
            // 
            this.xrChart3.BorderColor = System.Drawing.Color.Black;
            this.xrChart3.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.xrChart3.LocationFloat = new DevExpress.Utils.PointFloat(0F, 495.6667F);
            this.xrChart3.Name = "xrChart3";
            this.xrChart3.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.xrChart3.SizeF = new System.Drawing.SizeF(355.8336F, 335.1927F);
            // 
            // xrChart4
            // 
            this.xrChart4.BorderColor = System.Drawing.Color.Black;
            this.xrChart4.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.xrChart4.LocationFloat = new DevExpress.Utils.PointFloat(373.3336F, 495.6667F);
            this.xrChart4.Name = "xrChart4";
            this.xrChart4.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.xrChart4.SizeF = new System.Drawing.SizeF(355.8336F, 335.1927F);
            // 
            // xrChart2
            // 
            this.xrChart2.BorderColor = System.Drawing.Color.Black;
            this.xrChart2.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.xrChart2.LocationFloat = new DevExpress.Utils.PointFloat(373.3333F, 128.1667F);
            this.xrChart2.Name = "xrChart2";
            this.xrChart2.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.xrChart2.SizeF = new System.Drawing.SizeF(355.8336F, 336.574F);
            // 
            // xrChart1
            // 
            this.xrChart1.BorderColor = System.Drawing.Color.Black;
            this.xrChart1.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.xrChart1.LocationFloat = new DevExpress.Utils.PointFloat(0F, 128.1667F);
            this.xrChart1.Name = "xrChart1";
            this.xrChart1.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.xrChart1.SizeF = new System.Drawing.SizeF(355.8336F, 336.574F);
            // 
            // invoiceInfoTable
            // 
            this.invoiceInfoTable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(224)))), ((int)(((byte)(220)))));
            this.invoiceInfoTable.LocationFloat = new DevExpress.Utils.PointFloat(0F, 33.33332F);
            this.invoiceInfoTable.Name = "invoiceInfoTable";
            this.invoiceInfoTable.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.invoiceInfoTableRow2,
            this.invoiceInfoTableRow3,
            this.xrTableRow19});
            this.invoiceInfoTable.SizeF = new System.Drawing.SizeF(729.1667F, 83.22651F);
            this.invoiceInfoTable.StylePriority.UseBackColor = false;
            // 
            // invoiceInfoTableRow2
            // 
            this.invoiceInfoTableRow2.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell1,
            this.xrTableCell12,
            this.xrTableCell2});
            this.invoiceInfoTableRow2.Name = "invoiceInfoTableRow2";
            this.invoiceInfoTableRow2.Weight = 0.4305545043945313D;
            // 
            // xrTableCell1
            // 
            this.xrTableCell1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell1.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell1.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell1.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell1.Multiline = true;
            this.xrTableCell1.Name = "xrTableCell1";
            this.xrTableCell1.StylePriority.UseBackColor = false;
            this.xrTableCell1.StylePriority.UseBorderColor = false;
            this.xrTableCell1.StylePriority.UseBorders = false;
            this.xrTableCell1.StylePriority.UseFont = false;
            this.xrTableCell1.StylePriority.UseForeColor = false;
            this.xrTableCell1.StylePriority.UseTextAlignment = false;
            this.xrTableCell1.Text = "Asset ID";
            this.xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell1.Weight = 3.080562282649229D;
            // 
            // xrTableCell12
            // 
            this.xrTableCell12.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell12.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell12.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell12.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell12.Multiline = true;
            this.xrTableCell12.Name = "xrTableCell12";
            this.xrTableCell12.StylePriority.UseBackColor = false;
            this.xrTableCell12.StylePriority.UseBorderColor = false;
            this.xrTableCell12.StylePriority.UseBorders = false;
            this.xrTableCell12.StylePriority.UseFont = false;
            this.xrTableCell12.StylePriority.UseForeColor = false;
            this.xrTableCell12.StylePriority.UseTextAlignment = false;
            this.xrTableCell12.Text = "Serial Number";
            this.xrTableCell12.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell12.Weight = 2.9597637771210623D;
            // 
            // xrTableCell2
            // 
            this.xrTableCell2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell2.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell2.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell2.Multiline = true;
            this.xrTableCell2.Name = "xrTableCell2";
            this.xrTableCell2.StylePriority.UseBackColor = false;
            this.xrTableCell2.StylePriority.UseBorderColor = false;
            this.xrTableCell2.StylePriority.UseBorders = false;
            this.xrTableCell2.StylePriority.UseFont = false;
            this.xrTableCell2.StylePriority.UseForeColor = false;
            this.xrTableCell2.StylePriority.UseTextAlignment = false;
            this.xrTableCell2.Text = "Asset Type";
            this.xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell2.Weight = 2.9597637771210623D;
            // 
            // invoiceInfoTableRow3
            // 
            this.invoiceInfoTableRow3.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblID,
            this.lblSerialNumber,
            this.lblAssetType});
            this.invoiceInfoTableRow3.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.invoiceInfoTableRow3.Name = "invoiceInfoTableRow3";
            this.invoiceInfoTableRow3.StylePriority.UseFont = false;
            this.invoiceInfoTableRow3.Weight = 0.41666778564453133D;
            // 
            // lblID
            // 
            this.lblID.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblID.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom)));
            this.lblID.Multiline = true;
            this.lblID.Name = "lblID";
            this.lblID.StylePriority.UseBackColor = false;
            this.lblID.StylePriority.UseBorderColor = false;
            this.lblID.StylePriority.UseBorders = false;
            this.lblID.StylePriority.UseFont = false;
            this.lblID.StylePriority.UseTextAlignment = false;
            this.lblID.Text = "lblID";
            this.lblID.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblID.Weight = 3.080562282649229D;
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblSerialNumber.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom)));
            this.lblSerialNumber.Multiline = true;
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.StylePriority.UseBackColor = false;
            this.lblSerialNumber.StylePriority.UseBorderColor = false;
            this.lblSerialNumber.StylePriority.UseBorders = false;
            this.lblSerialNumber.StylePriority.UseFont = false;
            this.lblSerialNumber.StylePriority.UseTextAlignment = false;
            this.lblSerialNumber.Text = "lblSerialNumber";
            this.lblSerialNumber.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblSerialNumber.Weight = 2.9597637771210623D;
            // 
            // lblAssetType
            // 
            this.lblAssetType.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblAssetType.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom)));
            this.lblAssetType.Multiline = true;
            this.lblAssetType.Name = "lblAssetType";
            this.lblAssetType.StylePriority.UseBackColor = false;
            this.lblAssetType.StylePriority.UseBorderColor = false;
            this.lblAssetType.StylePriority.UseBorders = false;
            this.lblAssetType.StylePriority.UseFont = false;
            this.lblAssetType.StylePriority.UseTextAlignment = false;
            this.lblAssetType.Text = "lblAssetType";
            this.lblAssetType.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblAssetType.Weight = 2.9597637771210623D;
            // 
            // xrTableRow19
            // 
            this.xrTableRow19.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell5,
            this.lblLocation});
            this.xrTableRow19.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTableRow19.Name = "xrTableRow19";
            this.xrTableRow19.StylePriority.UseFont = false;
            this.xrTableRow19.Weight = 0.41666778564453133D;
            // 
            // xrTableCell5
            // 
            this.xrTableCell5.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell5.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom)));
            this.xrTableCell5.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell5.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell5.Multiline = true;
            this.xrTableCell5.Name = "xrTableCell5";
            this.xrTableCell5.StylePriority.UseBackColor = false;
            this.xrTableCell5.StylePriority.UseBorderColor = false;
            this.xrTableCell5.StylePriority.UseBorders = false;
            this.xrTableCell5.StylePriority.UseFont = false;
            this.xrTableCell5.StylePriority.UseForeColor = false;
            this.xrTableCell5.StylePriority.UseTextAlignment = false;
            this.xrTableCell5.Text = "Location";
            this.xrTableCell5.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell5.Weight = 3.080562282649229D;
            // 
            // lblLocation
            // 
            this.lblLocation.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblLocation.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom)));
            this.lblLocation.Multiline = true;
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.StylePriority.UseBackColor = false;
            this.lblLocation.StylePriority.UseBorderColor = false;
            this.lblLocation.StylePriority.UseBorders = false;
            this.lblLocation.StylePriority.UseFont = false;
            this.lblLocation.StylePriority.UseTextAlignment = false;
            this.lblLocation.Text = "lblLocation";
            this.lblLocation.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblLocation.Weight = 5.919527554242125D;
            // 
            // xrTable4
            // 
            this.xrTable4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(183)))), ((int)(((byte)(222)))));
            this.xrTable4.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9.75F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTable4.ForeColor = System.Drawing.Color.White;
            this.xrTable4.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.xrTable4.Name = "xrTable4";
            this.xrTable4.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow15});
            this.xrTable4.SizeF = new System.Drawing.SizeF(729.1669F, 33.33333F);
            this.xrTable4.StylePriority.UseBackColor = false;
            this.xrTable4.StylePriority.UseFont = false;
            this.xrTable4.StylePriority.UseForeColor = false;
            this.xrTable4.StylePriority.UsePadding = false;
            // 
            // xrTableRow15
            // 
            this.xrTableRow15.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblTitle});
            this.xrTableRow15.Name = "xrTableRow15";
            this.xrTableRow15.Weight = 9.865481810287296D;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold, DevExpress.Drawing.DXGraphicsUnit.Point);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            this.lblTitle.StylePriority.UseBackColor = false;
            this.lblTitle.StylePriority.UseFont = false;
            this.lblTitle.StylePriority.UseForeColor = false;
            this.lblTitle.StylePriority.UsePadding = false;
            this.lblTitle.StylePriority.UseTextAlignment = false;
            this.lblTitle.Text = "Scatter Summary Report";
            this.lblTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblTitle.Weight = 0.9712109039873456D;
            // 
            // TopMargin
            // 
            this.TopMargin.HeightF = 31F;
            this.TopMargin.Name = "TopMargin";
            this.TopMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.TopMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // BottomMargin
            // 
            this.BottomMargin.HeightF = 29F;
            this.BottomMargin.Name = "BottomMargin";
            this.BottomMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.BottomMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // PageFooter
            // 
            this.PageFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.xrTable5,
            this.picLogo});
            this.PageFooter.HeightF = 84.11459F;
            this.PageFooter.Name = "PageFooter";
            // 
            // xrTable5
            // 
            this.xrTable5.LocationFloat = new DevExpress.Utils.PointFloat(355.9798F, 0F);
            this.xrTable5.Name = "xrTable5";
            this.xrTable5.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            this.xrTable5.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow14,
            this.xrTableRow16,
            this.xrTableRow17});
            this.xrTable5.SizeF = new System.Drawing.SizeF(373.1869F, 77.5F);
            // 
            // xrTableRow14
            // 
            this.xrTableRow14.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblAddress});
            this.xrTableRow14.Name = "xrTableRow14";
            this.xrTableRow14.Weight = 1D;
            // 
            // lblAddress
            // 
            this.lblAddress.Multiline = true;
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.StylePriority.UseTextAlignment = false;
            this.lblAddress.Text = "lblAddress";
            this.lblAddress.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblAddress.Weight = 1D;
            // 
            // xrTableRow16
            // 
            this.xrTableRow16.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblPhone});
            this.xrTableRow16.Name = "xrTableRow16";
            this.xrTableRow16.Weight = 1D;
            // 
            // lblPhone
            // 
            this.lblPhone.Multiline = true;
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.StylePriority.UseTextAlignment = false;
            this.lblPhone.Text = "lblPhone";
            this.lblPhone.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblPhone.Weight = 1D;
            // 
            // xrTableRow17
            // 
            this.xrTableRow17.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblWeb});
            this.xrTableRow17.Name = "xrTableRow17";
            this.xrTableRow17.Weight = 1D;
            // 
            // lblWeb
            // 
            this.lblWeb.Multiline = true;
            this.lblWeb.Name = "lblWeb";
            this.lblWeb.StylePriority.UseTextAlignment = false;
            this.lblWeb.Text = "lblWeb";
            this.lblWeb.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblWeb.Weight = 1D;
            // 
            // picLogo
            // 
            this.picLogo.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            this.picLogo.Name = "picLogo";
            this.picLogo.SizeF = new System.Drawing.SizeF(339.7456F, 77.5F);
            this.picLogo.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            // 
            // RptScatterPlot
            // 
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.Detail,
            this.TopMargin,
            this.BottomMargin,
            this.PageFooter});
            this.Margins = new DevExpress.Drawing.DXMargins(63, 57, 31, 29);
            this.Version = "22.1";
            ((System.ComponentModel.ISupportInitialize)(this.xrChart3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrChart1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        #endregion Methods
    }
}
