/*
 * Builds a printable scatter report that compares observed telemetry against model output for one
 * asset, with up to four charts. Init is the entry point: it stores the telemetry dictionary and
 * loads the scatter settings and report start time from shared services, then fills the header and
 * footer labels. GetDataPointDictionary then keeps the telemetry parameters that match the asset
 * type. For each one, GetDatapoints pairs telemetry values with simulated values, reduced to
 * per-event peaks when event windows exist. RefreshChart draws each pairing with a 1:1 line and
 * upper and lower bound lines. Init must run before the report is shown, because every helper
 * reads the fields it sets.
 */
namespace CyneTra.AssetModule.Report
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using DevExpress.XtraCharts;
    using DevExpress.XtraReports.UI;
    using CyneTra.Application;
    using CyneTra.Core.Units;
    using CyneTra.Core.Info;
    using CyneTra.Core.Common;
    using CyneTra.Core.Calibration;
    using CyneTra.Core.Water;
    using CyneTra.Core.SWMM;
    using CyneTra.Core.Utl;
    using System.IO;
    using System.Data;
    using CyneTra.AssetModule.Telemetry;

    /// <summary>
    /// Report layout and chart logic share this class; the controls are created in
    /// InitializeComponent, and Init fills them from data.
    /// </summary>
    public class RptScatterPlot : DevExpress.XtraReports.UI.XtraReport
    {
        /// <summary>
        /// Telemetry readings keyed by parameter name, as passed to Init; each list may hold
        /// readings for many assets and is filtered by asset ID later.
        /// </summary>
        private Dictionary<string, List<TMDataPoint>> m_pTMDataDict;
        /// <summary>
        /// Bound settings and event windows; Init replaces a missing value with a default instance,
        /// so the bound helpers can read it without a null check.
        /// </summary>
        private SWMMScatterInfo m_pScatterInfo = null;
        /// <summary>
        /// Reference instant for every time axis here: both telemetry times and event window edges
        /// are turned into hours since this value.
        /// </summary>
        private DateTime m_dStartDateTime = System.DateTime.Now;
        private DateTime m_dEndDateTime = System.DateTime.Now;
        /// <summary>
        /// Flow unit stored as an int and cast back to the water or SWMM enum when axis labels are
        /// built.
        /// </summary>
        private int m_nFlowUnit;
        /// <summary>
        /// Chooses the water-model label lookup over the SWMM one; Init does not change it.
        /// </summary>
        private bool m_bIsWater = false;
        /// <summary>
        /// Number of segments in the 1:1 line, so the line has MAX_POINTS + 1 points.
        /// </summary>
        private const int MAX_POINTS = 20;

        private DetailBand Detail;
        private TopMarginBand TopMargin;
        private BottomMarginBand BottomMargin;
        private XRTable invoiceInfoTable;
        private XRTableRow invoiceInfoTableRow2;
        private XRTableRow invoiceInfoTableRow3;
        private XRTableCell xrTableCell1;
        private XRTableCell lblID;
        private XRTable xrTable4;
        private XRTableRow xrTableRow15;
        private XRTableCell lblTitle;
        private PageFooterBand PageFooter;
        private XRPictureBox picLogo;
        private XRTableCell xrTableCell12;
        private XRTableCell lblSerialNumber;
        private XRTable xrTable5;
        private XRTableRow xrTableRow14;
        private XRTableCell lblAddress;
        private XRTableRow xrTableRow16;
        private XRTableCell lblPhone;
        private XRTableRow xrTableRow17;
        private XRTableCell lblWeb;
        private XRTableCell xrTableCell2;
        private XRTableCell lblAssetType;
        private XRTableRow xrTableRow19;
        private XRTableCell xrTableCell5;
        private XRTableCell lblLocation;
        private XRChart xrChart3;
        private XRChart xrChart4;
        private XRChart xrChart2;
        private XRChart xrChart1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the layout; charts and labels stay at their designer defaults until Init is
        /// called.
        /// </summary>
        public RptScatterPlot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the cell's Text to an expression evaluated in the BeforePrint event.
        /// </summary>
        private void AddExpressBinding(XRTableCell xRTableCell, string sField)
        {
            xRTableCell.ExpressionBindings.Add(new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", sField));
        }

        /// <summary>
        /// Builds the 1:1 reference line over a square range that covers both axes, so the line
        /// spans the whole cloud whichever axis extends further. Returns null for empty input.
        /// </summary>
        private List<TSPoint> GetDividerDataPoints(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 1) return null;

            List<TSPoint> pList = new List<TSPoint>();

            double dMaxX = pDataList.Max(p => p.X);
            double dMinX = pDataList.Min(p => p.X);
            double dMaxY = pDataList.Max(p => p.Y);
            double dMinY = pDataList.Min(p => p.Y);

            // Example: X in [2, 10] and Y in [1, 8] give the range [1, 10], a step of 0.45 and 21
            // points from (1, 1) to (10, 10).
            if (dMaxY > dMaxX) dMaxX = dMaxY;
            if (dMinY < dMinX) dMinX = dMinY;

            // When every value is zero or negative, the top is forced to 1; all-zero data then
            // gives a line from (0, 0) to (1, 1).
            if (dMaxX == 0) dMaxX = 1;

            for (int i = 0; i <= MAX_POINTS; i++)
            {
                double dValue = dMinX + i * (dMaxX - dMinX) / MAX_POINTS;
                pList.Add(new TSPoint(dValue, dValue));
            }

            return pList;
        }

        /// <summary>
        /// Line through the data's X extremes above the 1:1 line; needs at least two points,
        /// otherwise returns null and no bound is drawn.
        /// </summary>
        private List<TSPoint> GetUpperBound(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 2) return null;

            List<TSPoint> pList = new List<TSPoint>();
            double dMaxX = pDataList.Max(p => p.X);
            double dMinX = pDataList.Min(p => p.X);

            // Percent mode scales X: with UpperPercent 1.2 and X in [2, 10], the points are (2,
            // 2.4) and (10, 12). Value mode offsets it: UpperValue 0.5 gives (2, 2.5) and (10,
            // 10.5).
            if (m_pScatterInfo.PercentBound)
            {
                pList.Add(new TSPoint(dMinX, dMinX * m_pScatterInfo.UpperPercent));
                pList.Add(new TSPoint(dMaxX, dMaxX * m_pScatterInfo.UpperPercent));
            }
            else
            {
                pList.Add(new TSPoint(dMinX, dMinX + m_pScatterInfo.UpperValue));
                pList.Add(new TSPoint(dMaxX, dMaxX + m_pScatterInfo.UpperValue));
            }

            return pList;
        }

        /// <summary>
        /// Mirror of GetUpperBound using the lower settings; with LowerPercent 0.8 and X in [2,
        /// 10], it yields (2, 1.6) and (10, 8).
        /// </summary>
        private List<TSPoint> GetLowerBound(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 2) return null;

            List<TSPoint> pList = new List<TSPoint>();
            double dMaxX = pDataList.Max(p => p.X);
            double dMinX = pDataList.Min(p => p.X);

            if (m_pScatterInfo.PercentBound)
            {
                pList.Add(new TSPoint(dMinX, dMinX * m_pScatterInfo.LowerPercent));
                pList.Add(new TSPoint(dMaxX, dMaxX * m_pScatterInfo.LowerPercent));
            }
            else
            {
                pList.Add(new TSPoint(dMinX, dMinX + m_pScatterInfo.LowerValue));
                pList.Add(new TSPoint(dMaxX, dMaxX + m_pScatterInfo.LowerValue));
            }

            return pList;
        }

        /// <summary>
        /// Keeps only parameters that belong to the asset type and for which a pairing could be
        /// built. If nothing matches, it returns an empty dictionary rather than null, so Init
        /// leaves every chart hidden.
        /// </summary>
        private Dictionary<string, List<TSPoint>> GetDataPointDictionary(string sAssetID, string sType, List<EventWindow> eventWindows)
        {
            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1) return null;

            Dictionary<string, List<TSPoint>> pDict = new Dictionary<string, List<TSPoint>>();

            foreach (KeyValuePair<string, List<TMDataPoint>> pPair in m_pTMDataDict)
            {
                // Parameters with no readings at all are skipped before the asset-specific lookup.
                if (pPair.Value == null || pPair.Value.Count < 1) continue;

                // Each parameter name is valid for one asset type only; names not listed here are
                // ignored for every type.
                switch (pPair.Key)
                {
                    case "Depth":
                    case "LateralInflow":
                    case "TotalInflow":
                    case "Flooding":
                        if (sType == "Node")
                        {
                            List<TSPoint> pTSPoints = GetDatapoints(sAssetID, pPair.Key, eventWindows);
                            if (pTSPoints != null) pDict[pPair.Key] = pTSPoints;
                        }
                        break;
                    case "Flow":
                    case "LinkWaterDepth":
                    case "Velocity":
                        if (sType == "Link")
                        {
                            List<TSPoint> pTSPoints = GetDatapoints(sAssetID, pPair.Key, eventWindows);
                            if (pTSPoints != null) pDict[pPair.Key] = pTSPoints;
                        }
                        break;
                    case "Runoff":
                    case "GroundWaterFlow":
                    case "GroundWaterElv":
                    case "SnowDepth":
                        if (sType == "Subcatchment")
                        {
                            List<TSPoint> pTSPoints = GetDatapoints(sAssetID, pPair.Key, eventWindows);
                            if (pTSPoints != null) pDict[pPair.Key] = pTSPoints;
                        }
                        break;
                    default:
                        break;
                }
            }

            return pDict;
        }

        /// <summary>
        /// Redraws one chart from scratch: observed-versus-model points, then the 1:1 line and the
        /// two bounds, then axis titles and range. Empty data leaves the chart untouched.
        /// </summary>
        private void RefreshChart(string sAssetID, string sTMParameter, XRChart chart, List<TSPoint> dataPoints)
        {
            if (dataPoints == null || dataPoints.Count < 1) return;

            // The telemetry parameter is first mapped to its model output name, which is used for
            // the chart title, the unit lookup and the series name.
            string sOutputParameter = TMUtl.GetOutputParameter(sTMParameter);
            string sXAxisLabel = "";
            if (m_bIsWater)
                sXAxisLabel = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, PressureUnit.PSI, sOutputParameter);
            else
                sXAxisLabel = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sOutputParameter);

            string sYAxisLabel = "";
            if (m_bIsWater)
                sYAxisLabel = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, PressureUnit.PSI, sOutputParameter);
            else
                sYAxisLabel = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sOutputParameter);

            // clear old data
            chart.Series.Clear();
            // Series and titles are cleared so that a repeated call on the same chart does not
            // stack old series.
            chart.Titles.Clear();

            // add title
            chart.Titles.Add(new ChartTitle() { Text = sOutputParameter });

            // add main series
            Series pSeriesMain = new Series(sAssetID + " " + sOutputParameter, ViewType.Point);
            // The series reads the X and Y members of each point through data binding, set up in
            // the lines below.
            pSeriesMain.DataSource = dataPoints;
            chart.Series.Add(pSeriesMain);

            // Set the appropriate numerical scale types for the X and Y values.
            pSeriesMain.ArgumentScaleType = ScaleType.Numerical;
            pSeriesMain.ArgumentDataMember = "X";
            pSeriesMain.ValueScaleType = ScaleType.Numerical;
            pSeriesMain.ValueDataMembers.AddRange(new string[] { "Y" });
            pSeriesMain.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;

            // add divider series
            List<TSPoint> dividerDataPoints = GetDividerDataPoints(dataPoints);
            if (dividerDataPoints != null && dividerDataPoints.Count > 0)
            {
                Series pSeries = new Series("1:1 Line", ViewType.ScatterLine);
                pSeries.DataSource = dividerDataPoints;
                chart.Series.Add(pSeries);

                // Set the appropriate numerical scale types for the X and Y values.
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            // add upper bound
            List<TSPoint> upperBound = GetUpperBound(dataPoints);
            if (upperBound != null && upperBound.Count > 0)
            {
                Series pSeries = new Series("Upper Bound", ViewType.ScatterLine);
                pSeries.DataSource = upperBound;
                chart.Series.Add(pSeries);

                // Set the appropriate numerical scale types for the X and Y values.
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            // add lower bound
            List<TSPoint> lowerBound = GetLowerBound(dataPoints);
            if (lowerBound != null && lowerBound.Count > 0)
            {
                Series pSeries = new Series("Lower Bound", ViewType.ScatterLine);
                pSeries.DataSource = lowerBound;
                chart.Series.Add(pSeries);

                // Set the appropriate numerical scale types for the X and Y values.
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                ((LineSeriesView)pSeries.View).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            }

            // The diagram is cast to XYDiagram, which requires the chart to have received XY
            // series above.
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            // When the unit lookup returns nothing, the title is just "Model" with no empty
            // parentheses.
            diagram.AxisY.Title.Text = "Model" + (string.IsNullOrEmpty(sYAxisLabel) ? "" : " (" + sYAxisLabel + ")");

            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Observed" + (string.IsNullOrEmpty(sXAxisLabel) ? "" : " (" + sXAxisLabel + ")");

            // Make chart axis auto range to start from 0.
            diagram.AxisX.WholeRange.Auto = true;
            // Both axes start at 0 with no side margins, so the origin sits in the chart corner.
            diagram.AxisX.WholeRange.SideMarginsValue = 0;
            diagram.AxisY.WholeRange.SideMarginsValue = 0;
            diagram.AxisY.WholeRange.MinValue = 0;
            diagram.AxisX.WholeRange.MinValue = 0;
            // The current range maximum is raised by 20 percent to leave headroom above the
            // highest point or line; for example, 50 becomes 60.
            diagram.AxisX.WholeRange.MaxValue = (double)diagram.AxisX.WholeRange.MaxValue * 1.2;
            diagram.AxisY.WholeRange.MaxValue = (double)diagram.AxisY.WholeRange.MaxValue * 1.2;
            diagram.EnableAxisXZooming = true;
            diagram.EnableAxisYZooming = true;
            // The legend is hidden, so the series names do not appear on the page.
            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
        }

        /// <summary>
        /// Turns telemetry readings into points whose X is hours since the report start and whose Y
        /// is the reading; returns null for empty input.
        /// </summary>
        private List<TSPoint> GetTSPoints(List<TMDataPoint> pTMPoints)
        {
            if (pTMPoints == null || pTMPoints.Count < 1) return null;

            List<TSPoint> pTSPoints = new List<TSPoint>();

            foreach (TMDataPoint pPoint in pTMPoints)
            {
                // A reading with an empty time string is placed at X = 0, the report start.
                double x = 0;
                string sTime = pPoint.Time;
                if (!string.IsNullOrEmpty(sTime))
                {
                    DateTime dt = StringHandling.StrToDate(sTime);
                    // Example: a reading 3 h 30 min after the start gives X = 3.5; readings before
                    // the start give negative X.
                    x = (dt - m_dStartDateTime).TotalHours;
                }

                pTSPoints.Add(new TSPoint(x, pPoint.Value));
            }

            return pTSPoints;
        }

        /// <summary>
        /// Reduces a series to one peak per event window, in the order of the windows. Windows that
        /// contain no points are skipped, so the result can be shorter than the window list.
        /// </summary>
        public List<TSPoint> GetPeaksInTimeWindow(List<TSPoint> dataPoints, List<EventWindow> eventWindows)
        {
            List<TSPoint> dataPointsEventWindow = new List<TSPoint>();
            // Sorting by time first makes the peak choice below deterministic: among equal maxima
            // the earliest point wins, because OrderByDescending keeps the order of ties.
            dataPoints = dataPoints.OrderBy(dp => dp.X).ToList();
            foreach (CyneTra.Core.Calibration.EventWindow eventWindow in eventWindows)
            {
                // Window edges use the same hours-since-start scale as the points, so both can be
                // compared directly.
                double start = (eventWindow.Start - m_dStartDateTime).TotalHours;
                double end = (eventWindow.End - m_dStartDateTime).TotalHours;

                // Half-open interval: a point exactly at a window end belongs to the next window,
                // not to this one.
                var filteredDataPoints = dataPoints.Where(dp => dp.X >= start && dp.X < end).ToList();

                if (filteredDataPoints.Any())
                {
                    var peakPoint = filteredDataPoints.OrderByDescending(dp => dp.Y).First(); // Get the first point with maximum Y value
                    // The window ID is written onto the chosen point so that the paired scatter
                    // point can carry the event identity.
                    peakPoint.ID = eventWindow.ID;
                    dataPointsEventWindow.Add(peakPoint);
                }
            }


            return dataPointsEventWindow;
        }

        /// <summary>
        /// Uses the active scenario from the asset registry; the overload below does the actual
        /// reading.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sAssetID, string sParameter)
        {
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            return GetOutputDataPoints(sScenario, sAssetID, sParameter);
        }

        /// <summary>
        /// Turns rows of model output into a time series. Row i gets X = start + i × step, both in
        /// hours, and Y from the named column. Returns an empty list when there are no rows.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> pOutput, string sParameter, int nStartTime = 0, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<TSPoint> pTSPoints = new List<TSPoint>();

                double dStartDateTime = nStartTime / 3600;
                // Example: a step of 900 seconds gives 0.25 hours, so rows land at 0, 0.25, 0.5
                // and so on.
                double dTimeStep = nTimeStep / (double)3600;

                if (pOutput != null && pOutput.Count > 0)
                {
                    for (int i = 0; i < pOutput.Count; i++)
                    {
                        // A row without this column throws; the catch below reports the message
                        // and returns null, which makes the callers give up on this parameter.
                        float fValue = pOutput[i][sParameter];
                        pTSPoints.Add(new TSPoint()
                        {
                            X = dStartDateTime + i * dTimeStep,
                            Y = fValue
                        });
                    }
                }

                return pTSPoints;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Finds the asset in the model, reads its output series for the scenario, reads the output
        /// time information, and then builds hours-based points from them. Each failure step shows
        /// an error message or returns null.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sScenario, string sID, string sTMParameter)
        {
            int nAssetType = 0;
            object pAsset = null;
            List<Dictionary<string, float>> pOutput = null;
            string sTMType = "";
            double dValue = 0;

            // The lookup fills in the asset type and a numeric value that the output read below
            // needs.
            if (ModelService.GetInstance().ReadTelemetryModelInfo(sTMParameter, sID, ref nAssetType, ref pAsset, ref dValue, ref sTMType) == false)
            {
                ServiceModule.ShowMsg("Could not locate " + sID + " in digital twin.", MessageCategory.Error);
                return null;
            }

            pOutput = AssetModule.ReadOutputTSData(sScenario, nAssetType, sID, 0, (float)dValue, false, 0, 2, 2);
            if (pOutput == null || pOutput.Count < 1) return null;

            double dStartDateTime = 0;
            long lStartTime = 0;
            long lTimeStep = 0;
            string sMessage = "";

            // When the time information cannot be read, an error message is shown and no points
            // are returned, even if output rows were read.
            if (AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref dStartDateTime, ref lStartTime, ref lTimeStep, ref sMessage, true) == false)
            {
                ServiceModule.ShowMsg("Could not fetch output time information. " + sMessage, MessageCategory.Error);
                return null;
            }

            // Output columns are keyed by the model parameter name, not the telemetry name.
            string sOutputParameter = TMUtl.GetOutputParameter(sTMParameter);

            // The start is passed as 0, so model points begin at X = 0, the same origin as the
            // telemetry points relative to the report start.
            List<TSPoint> pTSPoints = GetDatapoints(pOutput, sOutputParameter, 0, (int)lStartTime);
            if (pTSPoints == null || pTSPoints.Count < 1) return null;

            return pTSPoints;
        }

        /// <summary>
        /// Builds observed-versus-model pairs for one asset and parameter. Both series are reduced
        /// to event peaks when windows exist; without windows, raw samples are paired by position.
        /// </summary>
        private List<TSPoint> GetDatapoints(string sAssetID, string sParameter, List<EventWindow> eventWindows)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;
            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1) return null;
            // Telemetry for the parameter must exist; model output alone never produces a chart.
            if (!m_pTMDataDict.ContainsKey(sParameter)) return null;

            List<TSPoint> pTSPoints = new List<TSPoint>();

            // get telemetry data
            List<TMDataPoint> pTMPoints = m_pTMDataDict[sParameter];
            if (pTMPoints == null) return null;
            // The shared telemetry list holds many assets, so only this asset's readings are kept.
            pTMPoints = pTMPoints.Where(p => p.AssetID == sAssetID).ToList();
            if (pTMPoints == null || pTMPoints.Count < 1) return null;

            List<TSPoint> pTMDataPoints = GetTSPoints(pTMPoints);
            //returns asynchrous TM Data points peak when event window is present
            if (eventWindows != null && eventWindows.Count > 0)
            {
                pTMDataPoints = GetPeaksInTimeWindow(pTMDataPoints, eventWindows);
            }
            if (pTMDataPoints == null || pTMDataPoints.Count < 1) return null;

            //returns synchronus Model output peak
            List<TSPoint> pOutputPoints = GetOutputDataPoints(sAssetID, sParameter);
            // The model series is read only after the telemetry check passes, so missing telemetry
            // avoids the output read.
            if (pOutputPoints == null || pOutputPoints.Count < 1) return null;

            //returns synchronous model output vs TM data peak points when event windows is present
            if (eventWindows != null && eventWindows.Count > 0)
            {
                pOutputPoints = GetPeaksInTimeWindow(pOutputPoints, eventWindows);
            }
            if (pOutputPoints == null || pOutputPoints.Count < 1) return null;

            // combine TM with model output data point
            int numSamples = pTMDataPoints.Count;
            int numSamples2 = pOutputPoints.Count;
            int numComon = numSamples;
            if (numSamples > numSamples2) numComon = numSamples2;
            if (numComon < 1) return null;

            for (int i = 0; i < numComon; i++)
            {
                // The X of each pair is the observed value and the Y is the model value, so points
                // on the 1:1 line are exact matches; the event ID comes from the telemetry side.
                double timestampTM = pTMDataPoints[i].Y;
                double timestampModel = pOutputPoints[i].Y;
                string sEventPeakID = pTMDataPoints[i].ID;

                pTSPoints.Add(new TSPoint()
                {
                    X = timestampTM,
                    Y = timestampModel,
                    ID = sEventPeakID
                });
            }

            return pTSPoints;
        }

        /// <summary>
        /// Entry point that must run before printing. It returns false when there is no telemetry
        /// or no asset registry; otherwise it fills the labels and charts and returns true, even
        /// when no chart could be drawn.
        /// </summary>
        public bool Init(string sAssetID, string sType, Dictionary<string, List<TMDataPoint>> pTMDataDict)
        {
            // set member variable
            m_pTMDataDict = pTMDataDict;
            // The dictionary is stored before this check, so the field is set even when Init
            // returns false.
            if (m_pTMDataDict == null || m_pTMDataDict.Count < 1) return false;

            AssetService pAssetService = AssetService.GetInstance();
            AssetRegInfo pAssetRegInfo = pAssetService.AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            // The registry's scatter settings supply the bounds and the event windows used for
            // every chart.
            m_pScatterInfo = pAssetRegInfo.SWMMScatterInfo;
            if (m_pScatterInfo == null) m_pScatterInfo = new SWMMScatterInfo();

            // The start time sets the zero point for all hours-based X values.
            m_dStartDateTime = DocWinData.Instance.GetStartDateTime();
            m_dEndDateTime = DocWinData.Instance.GetEndDateTime();

            // A missing page info is created and stored back on the registry, so the label lines
            // below can read it without null checks.
            if (pAssetRegInfo.OnePageInfo == null) pAssetRegInfo.OnePageInfo = new OnePageInfo();

            // check logo
            string sLogoImage = pAssetRegInfo.LogoImage;
            // Falls back to the application logo when the registry has none; the image is only set
            // when the file exists, so a bad path leaves the logo blank.
            if (string.IsNullOrEmpty(sLogoImage))
                sLogoImage = AppService.GetInstance().GetLogoFile();
            if (File.Exists(sLogoImage)) picLogo.ImageUrl = sLogoImage;

            lblID.Text = sAssetID;
            lblSerialNumber.Text = pAssetRegInfo.OnePageInfo.SerialNo;
            lblAssetType.Text = sType;
            lblLocation.Text = pAssetRegInfo.OnePageInfo.Location;
            lblAddress.Text = pAssetRegInfo.OnePageInfo.Address;
            lblPhone.Text = pAssetRegInfo.OnePageInfo.Phone;
            lblWeb.Text = pAssetRegInfo.OnePageInfo.Web;

            // The flow unit is always read from the SWMM model and then used for axis unit labels.
            m_nFlowUnit = (int)ModelWrapper.GetSWMMFlowUnit();

            // Parameters are matched against the asset type given here, which is also the type
            // printed in the header.
            Dictionary<string, List<TSPoint>> pTSPointsDict = GetDataPointDictionary(sAssetID, sType, m_pScatterInfo.EventWindows);

            // Every chart is hidden first, so charts without data do not print as empty frames.
            xrChart1.Visible = false;
            xrChart2.Visible = false;
            xrChart3.Visible = false;
            xrChart4.Visible = false;

            if (pTSPointsDict != null && pTSPointsDict.Count > 0)
            {
                // Charts are filled in the dictionary's enumeration order; any parameters beyond
                // the fourth are not drawn.
                List<KeyValuePair<string, List<TSPoint>>> pPairList = pTSPointsDict.ToList();

                if (pPairList.Count > 0)
                {
                    KeyValuePair<string, List<TSPoint>> pPair1 = pPairList[0];
                    xrChart1.Visible = true;
                    RefreshChart(sAssetID, pPair1.Key, xrChart1, pPair1.Value);
                }

                // Each further chart is used only when that many parameters produced data.
                if (pTSPointsDict.Count > 1)
                {
                    KeyValuePair<string, List<TSPoint>> pPair2 = pPairList[1];
                    xrChart2.Visible = true;
                    RefreshChart(sAssetID, pPair2.Key, xrChart2, pPair2.Value);
                }

                if (pTSPointsDict.Count > 2)
                {
                    KeyValuePair<string, List<TSPoint>> pPair3 = pPairList[2];
                    xrChart3.Visible = true;
                    RefreshChart(sAssetID, pPair3.Key, xrChart3, pPair3.Value);
                }

                if (pTSPointsDict.Count > 3)
                {
                    KeyValuePair<string, List<TSPoint>> pPair4 = pPairList[3];
                    xrChart4.Visible = true;
                    RefreshChart(sAssetID, pPair4.Key, xrChart4, pPair4.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// The components container is disposed only for an explicit dispose and only when it was
        /// created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the page layout: a title bar, an info table with ID, serial number, type and
        /// location, four charts in a two-by-two grid, and a footer with a logo and contact rows.
        /// The detail band starts a new page before every entry except the first.
        /// </summary>
        private void InitializeComponent()
        {
            Detail = new DetailBand();
            xrChart3 = new XRChart();
            xrChart4 = new XRChart();
            xrChart2 = new XRChart();
            xrChart1 = new XRChart();
            invoiceInfoTable = new XRTable();
            invoiceInfoTableRow2 = new XRTableRow();
            xrTableCell1 = new XRTableCell();
            xrTableCell12 = new XRTableCell();
            xrTableCell2 = new XRTableCell();
            invoiceInfoTableRow3 = new XRTableRow();
            lblID = new XRTableCell();
            lblSerialNumber = new XRTableCell();
            lblAssetType = new XRTableCell();
            xrTableRow19 = new XRTableRow();
            xrTableCell5 = new XRTableCell();
            lblLocation = new XRTableCell();
            xrTable4 = new XRTable();
            xrTableRow15 = new XRTableRow();
            lblTitle = new XRTableCell();
            TopMargin = new TopMarginBand();
            BottomMargin = new BottomMarginBand();
            PageFooter = new PageFooterBand();
            xrTable5 = new XRTable();
            xrTableRow14 = new XRTableRow();
            lblAddress = new XRTableCell();
            xrTableRow16 = new XRTableRow();
            lblPhone = new XRTableCell();
            xrTableRow17 = new XRTableRow();
            lblWeb = new XRTableCell();
            picLogo = new XRPictureBox();
            ((System.ComponentModel.ISupportInitialize)xrChart3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xrChart4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xrChart2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xrChart1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)invoiceInfoTable).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xrTable4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xrTable5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();

            // Detail
            Detail.Controls.AddRange(new XRControl[] { xrChart3, xrChart4, xrChart2, xrChart1, invoiceInfoTable, xrTable4 });
            Detail.HeightF = 830.8594F;
            Detail.Name = "Detail";
            Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            Detail.PageBreak = PageBreak.BeforeBandExceptFirstEntry;
            Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;

            // xrChart3
            xrChart3.BorderColor = System.Drawing.Color.Black;
            xrChart3.Borders = DevExpress.XtraPrinting.BorderSide.None;
            xrChart3.LocationFloat = new DevExpress.Utils.PointFloat(0F, 495.6667F);
            xrChart3.Name = "xrChart3";
            xrChart3.SeriesSerializable = new Series[0];
            xrChart3.SizeF = new System.Drawing.SizeF(355.8336F, 335.1927F);

            // xrChart4
            xrChart4.BorderColor = System.Drawing.Color.Black;
            xrChart4.Borders = DevExpress.XtraPrinting.BorderSide.None;
            xrChart4.LocationFloat = new DevExpress.Utils.PointFloat(373.3336F, 495.6667F);
            xrChart4.Name = "xrChart4";
            xrChart4.SeriesSerializable = new Series[0];
            xrChart4.SizeF = new System.Drawing.SizeF(355.8336F, 335.1927F);

            // xrChart2
            xrChart2.BorderColor = System.Drawing.Color.Black;
            xrChart2.Borders = DevExpress.XtraPrinting.BorderSide.None;
            xrChart2.LocationFloat = new DevExpress.Utils.PointFloat(373.3333F, 128.1667F);
            xrChart2.Name = "xrChart2";
            xrChart2.SeriesSerializable = new Series[0];
            xrChart2.SizeF = new System.Drawing.SizeF(355.8336F, 336.574F);

            // xrChart1
            xrChart1.BorderColor = System.Drawing.Color.Black;
            xrChart1.Borders = DevExpress.XtraPrinting.BorderSide.None;
            xrChart1.LocationFloat = new DevExpress.Utils.PointFloat(0F, 128.1667F);
            xrChart1.Name = "xrChart1";
            xrChart1.SeriesSerializable = new Series[0];
            xrChart1.SizeF = new System.Drawing.SizeF(355.8336F, 336.574F);

            // invoiceInfoTable
            invoiceInfoTable.BackColor = System.Drawing.Color.FromArgb(229, 224, 220);
            invoiceInfoTable.LocationFloat = new DevExpress.Utils.PointFloat(0F, 33.33332F);
            invoiceInfoTable.Name = "invoiceInfoTable";
            invoiceInfoTable.Rows.AddRange(new XRTableRow[] { invoiceInfoTableRow2, invoiceInfoTableRow3, xrTableRow19 });
            invoiceInfoTable.SizeF = new System.Drawing.SizeF(729.1667F, 83.22651F);
            invoiceInfoTable.StylePriority.UseBackColor = false;

            // invoiceInfoTableRow2
            invoiceInfoTableRow2.Cells.AddRange(new XRTableCell[] { xrTableCell1, xrTableCell12, xrTableCell2 });
            invoiceInfoTableRow2.Name = "invoiceInfoTableRow2";
            invoiceInfoTableRow2.Weight = 0.4305545043945313D;

            // xrTableCell1
            xrTableCell1.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell1.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell1.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell1.ForeColor = System.Drawing.Color.Gray;
            xrTableCell1.Multiline = true;
            xrTableCell1.Name = "xrTableCell1";
            xrTableCell1.StylePriority.UseBackColor = false;
            xrTableCell1.StylePriority.UseBorderColor = false;
            xrTableCell1.StylePriority.UseBorders = false;
            xrTableCell1.StylePriority.UseFont = false;
            xrTableCell1.StylePriority.UseForeColor = false;
            xrTableCell1.StylePriority.UseTextAlignment = false;
            xrTableCell1.Text = "Asset ID";
            xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell1.Weight = 3.080562282649229D;

            // xrTableCell12
            xrTableCell12.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell12.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell12.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell12.ForeColor = System.Drawing.Color.Gray;
            xrTableCell12.Multiline = true;
            xrTableCell12.Name = "xrTableCell12";
            xrTableCell12.StylePriority.UseBackColor = false;
            xrTableCell12.StylePriority.UseBorderColor = false;
            xrTableCell12.StylePriority.UseBorders = false;
            xrTableCell12.StylePriority.UseFont = false;
            xrTableCell12.StylePriority.UseForeColor = false;
            xrTableCell12.StylePriority.UseTextAlignment = false;
            xrTableCell12.Text = "Serial Number";
            xrTableCell12.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell12.Weight = 2.9597637771210623D;

            // xrTableCell2
            xrTableCell2.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell2.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell2.ForeColor = System.Drawing.Color.Gray;
            xrTableCell2.Multiline = true;
            xrTableCell2.Name = "xrTableCell2";
            xrTableCell2.StylePriority.UseBackColor = false;
            xrTableCell2.StylePriority.UseBorderColor = false;
            xrTableCell2.StylePriority.UseBorders = false;
            xrTableCell2.StylePriority.UseFont = false;
            xrTableCell2.StylePriority.UseForeColor = false;
            xrTableCell2.StylePriority.UseTextAlignment = false;
            xrTableCell2.Text = "Asset Type";
            xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell2.Weight = 2.9597637771210623D;

            // invoiceInfoTableRow3
            invoiceInfoTableRow3.Cells.AddRange(new XRTableCell[] { lblID, lblSerialNumber, lblAssetType });
            invoiceInfoTableRow3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            invoiceInfoTableRow3.Name = "invoiceInfoTableRow3";
            invoiceInfoTableRow3.StylePriority.UseFont = false;
            invoiceInfoTableRow3.Weight = 0.41666778564453133D;

            // lblID
            lblID.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblID.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblID.Multiline = true;
            lblID.Name = "lblID";
            lblID.StylePriority.UseBackColor = false;
            lblID.StylePriority.UseBorderColor = false;
            lblID.StylePriority.UseBorders = false;
            lblID.StylePriority.UseFont = false;
            lblID.StylePriority.UseTextAlignment = false;
            lblID.Text = "lblID";
            lblID.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            lblID.Weight = 3.080562282649229D;

            // lblSerialNumber
            lblSerialNumber.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblSerialNumber.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblSerialNumber.Multiline = true;
            lblSerialNumber.Name = "lblSerialNumber";
            lblSerialNumber.StylePriority.UseBackColor = false;
            lblSerialNumber.StylePriority.UseBorderColor = false;
            lblSerialNumber.StylePriority.UseBorders = false;
            lblSerialNumber.StylePriority.UseFont = false;
            lblSerialNumber.StylePriority.UseTextAlignment = false;
            lblSerialNumber.Text = "lblSerialNumber";
            lblSerialNumber.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            lblSerialNumber.Weight = 2.9597637771210623D;

            // lblAssetType
            lblAssetType.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblAssetType.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAssetType.Multiline = true;
            lblAssetType.Name = "lblAssetType";
            lblAssetType.StylePriority.UseBackColor = false;
            lblAssetType.StylePriority.UseBorderColor = false;
            lblAssetType.StylePriority.UseBorders = false;
            lblAssetType.StylePriority.UseFont = false;
            lblAssetType.StylePriority.UseTextAlignment = false;
            lblAssetType.Text = "lblAssetType";
            lblAssetType.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            lblAssetType.Weight = 2.9597637771210623D;

            // xrTableRow19
            xrTableRow19.Cells.AddRange(new XRTableCell[] { xrTableCell5, lblLocation });
            xrTableRow19.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow19.Name = "xrTableRow19";
            xrTableRow19.StylePriority.UseFont = false;
            xrTableRow19.Weight = 0.41666778564453133D;

            // xrTableCell5
            xrTableCell5.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell5.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell5.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell5.ForeColor = System.Drawing.Color.Gray;
            xrTableCell5.Multiline = true;
            xrTableCell5.Name = "xrTableCell5";
            xrTableCell5.StylePriority.UseBackColor = false;
            xrTableCell5.StylePriority.UseBorderColor = false;
            xrTableCell5.StylePriority.UseBorders = false;
            xrTableCell5.StylePriority.UseFont = false;
            xrTableCell5.StylePriority.UseForeColor = false;
            xrTableCell5.StylePriority.UseTextAlignment = false;
            xrTableCell5.Text = "Location";
            xrTableCell5.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell5.Weight = 3.080562282649229D;

            // lblLocation
            lblLocation.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblLocation.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblLocation.Multiline = true;
            lblLocation.Name = "lblLocation";
            lblLocation.StylePriority.UseBackColor = false;
            lblLocation.StylePriority.UseBorderColor = false;
            lblLocation.StylePriority.UseBorders = false;
            lblLocation.StylePriority.UseFont = false;
            lblLocation.StylePriority.UseTextAlignment = false;
            lblLocation.Text = "lblLocation";
            lblLocation.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            lblLocation.Weight = 5.919527554242125D;

            // xrTable4
            xrTable4.BackColor = System.Drawing.Color.FromArgb(74, 183, 222);
            xrTable4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            xrTable4.ForeColor = System.Drawing.Color.White;
            xrTable4.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            xrTable4.Name = "xrTable4";
            xrTable4.Rows.AddRange(new XRTableRow[] { xrTableRow15 });
            xrTable4.SizeF = new System.Drawing.SizeF(729.1669F, 33.33333F);
            xrTable4.StylePriority.UseBackColor = false;
            xrTable4.StylePriority.UseFont = false;
            xrTable4.StylePriority.UseForeColor = false;
            xrTable4.StylePriority.UsePadding = false;

            // xrTableRow15
            xrTableRow15.Cells.AddRange(new XRTableCell[] { lblTitle });
            xrTableRow15.Name = "xrTableRow15";
            xrTableRow15.Weight = 9.865481810287296D;

            // lblTitle
            lblTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            lblTitle.StylePriority.UseBackColor = false;
            lblTitle.StylePriority.UseFont = false;
            lblTitle.StylePriority.UseForeColor = false;
            lblTitle.StylePriority.UsePadding = false;
            lblTitle.StylePriority.UseTextAlignment = false;
            lblTitle.Text = "Scatter Summary Report";
            lblTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblTitle.Weight = 0.9712109039873456D;

            // TopMargin
            TopMargin.HeightF = 31F;
            TopMargin.Name = "TopMargin";
            TopMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            TopMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;

            // BottomMargin
            BottomMargin.HeightF = 29F;
            BottomMargin.Name = "BottomMargin";
            BottomMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            BottomMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;

            // PageFooter
            PageFooter.Controls.AddRange(new XRControl[] { xrTable5, picLogo });
            PageFooter.HeightF = 84.11459F;
            PageFooter.Name = "PageFooter";

            // xrTable5
            xrTable5.LocationFloat = new DevExpress.Utils.PointFloat(355.9798F, 0F);
            xrTable5.Name = "xrTable5";
            xrTable5.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            xrTable5.Rows.AddRange(new XRTableRow[] { xrTableRow14, xrTableRow16, xrTableRow17 });
            xrTable5.SizeF = new System.Drawing.SizeF(373.1869F, 77.5F);

            // xrTableRow14
            xrTableRow14.Cells.AddRange(new XRTableCell[] { lblAddress });
            xrTableRow14.Name = "xrTableRow14";
            xrTableRow14.Weight = 1D;

            // lblAddress
            lblAddress.Multiline = true;
            lblAddress.Name = "lblAddress";
            lblAddress.StylePriority.UseTextAlignment = false;
            lblAddress.Text = "lblAddress";
            lblAddress.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            lblAddress.Weight = 1D;

            // xrTableRow16
            xrTableRow16.Cells.AddRange(new XRTableCell[] { lblPhone });
            xrTableRow16.Name = "xrTableRow16";
            xrTableRow16.Weight = 1D;

            // lblPhone
            lblPhone.Multiline = true;
            lblPhone.Name = "lblPhone";
            lblPhone.StylePriority.UseTextAlignment = false;
            lblPhone.Text = "lblPhone";
            lblPhone.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            lblPhone.Weight = 1D;

            // xrTableRow17
            xrTableRow17.Cells.AddRange(new XRTableCell[] { lblWeb });
            xrTableRow17.Name = "xrTableRow17";
            xrTableRow17.Weight = 1D;

            // lblWeb
            lblWeb.Multiline = true;
            lblWeb.Name = "lblWeb";
            lblWeb.StylePriority.UseTextAlignment = false;
            lblWeb.Text = "lblWeb";
            lblWeb.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            lblWeb.Weight = 1D;

            // picLogo
            picLogo.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            picLogo.Name = "picLogo";
            picLogo.SizeF = new System.Drawing.SizeF(339.7456F, 77.5F);
            picLogo.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;

            // RptScatterPlot
            Bands.AddRange(new Band[] { Detail, TopMargin, BottomMargin, PageFooter });
            Margins = new System.Drawing.Printing.Margins(63, 57, 31, 29);
            Version = "22.1";

            ((System.ComponentModel.ISupportInitialize)xrChart3).EndInit();
            ((System.ComponentModel.ISupportInitialize)xrChart4).EndInit();
            ((System.ComponentModel.ISupportInitialize)xrChart2).EndInit();
            ((System.ComponentModel.ISupportInitialize)xrChart1).EndInit();
            ((System.ComponentModel.ISupportInitialize)invoiceInfoTable).EndInit();
            ((System.ComponentModel.ISupportInitialize)xrTable4).EndInit();
            ((System.ComponentModel.ISupportInitialize)xrTable5).EndInit();
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}
