/*
 * Builds an observed-versus-model scatter plot for one telemetry parameter, one asset at a time.
 * Init reads the form's settings from a SWMMScatterInfo and fills the asset list from the
 * telemetry file. Picking an asset saves the bound settings, then RefreshChart runs. RefreshChart
 * reads the observed samples from the file and the model series from the active scenario's output,
 * puts both on an hours axis measured from the document start time, and can reduce each to one
 * peak per event window. It pairs the two series and draws the points together with a 1:1 line and
 * upper and lower bound lines. The toolbar buttons edit the event-window list in place, since the
 * grid is bound to that same list.
 */
using ArcGIS.Core.Data;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Series = DevExpress.XtraCharts.Series;

namespace CyneTra.AssetModule
{
    public partial class frmSWMMScatter : Form
    {
        /// <summary>
        /// Settings shared with the caller: bound mode and values, label flag and event windows.
        /// SaveData writes the controls back into this object, and the event-window buttons change
        /// its list directly.
        /// </summary>
        private SWMMScatterInfo m_pScatterInfo = null;
        private List<TelemetryDataSourceInfo> m_pList;
        private string m_sParameter = "";
        /// <summary>
        /// SWMM flow unit code from the model, cast back to SWMMFlowUnit when unit labels are built
        /// for the axis titles.
        /// </summary>
        private int m_nFlowUnit;
        /// <summary>
        /// Zero of the hours axis. Observed sample times and event-window bounds are both turned
        /// into hours since this value, so they can be compared with model X values, which also
        /// start at 0.
        /// </summary>
        private DateTime m_dStartDateTime = DateTime.Now;
        private DateTime m_dEndDateTime = DateTime.Now;

        private Conduit m_pAsset = null;

        /// <summary>
        /// Number of segments in the 1:1 line, so the line has MAX_POINTS + 1 points.
        /// </summary>
        const int MAX_POINTS= 20;

        public frmSWMMScatter()
        {
            InitializeComponent();
        }   
        /// <summary>
        /// Returns false, with a message, when there are no telemetry sources, and the form should
        /// then not be shown. Otherwise it loads the settings into the controls, binds the
        /// event-window grid and fills the asset list.
        /// </summary>
        public bool Init(List<TelemetryDataSourceInfo> pList,
            SWMMScatterInfo pScatterInfo, string sParameter)
        {
            m_pList = pList;
            m_pScatterInfo = pScatterInfo;
            m_sParameter = sParameter;

            if (m_pList == null || m_pList.Count < 1)
            {
                ServiceModule.ShowMsg("Scatter plot requires at least one data parameter.");
                return false;
            }

            // The flow unit is read once here and used on every refresh.
            m_nFlowUnit = (int)ModelService.GetInstance().GetFlowUnit();

            // Setting either radio button raises its CheckedChanged handler, which shows only the
            // matching pair of bound text boxes.
            if (m_pScatterInfo.PercentBound) optPercent.Checked = true;
            else optValue.Checked = true;

            // A numeric mask with the "p" format shows the stored fraction as a percentage, and
            // SaveData converts it back with Pct2Dbl.
            txtUpperPrecent.Properties.Mask.EditMask = "p";
            txtUpperPrecent.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtUpperPrecent.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtUpperPrecent.Text = m_pScatterInfo.UpperPercent.ToString();
            txtLowerPercent.Properties.Mask.EditMask = "p";
            txtLowerPercent.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtLowerPercent.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtLowerPercent.Text = m_pScatterInfo.LowerPercent.ToString();

            txtUpperValue.Text = m_pScatterInfo.UpperValue.ToString();
            txtLowerValue.Text = m_pScatterInfo.LowerValue.ToString();
    
            chkLabel.Checked= m_pScatterInfo.Label;

            cmbEventWindow.Items.Clear();
            cmbEventWindow.Items.Add("");
            cmbEventWindow.Items.Add("6");
            cmbEventWindow.Items.Add("12");
            cmbEventWindow.Items.Add("24");
            cmbEventWindow.Items.Add("48");

            // The grid is bound to this very list object, not to a copy. Add, Load, Clear and
            // Delete change it and then only call RefreshData, so the list must exist before it is
            // bound.
            if (m_pScatterInfo.EventWindows == null) m_pScatterInfo.EventWindows = new List<EventWindow>();
            gridControl1.DataSource = m_pScatterInfo.EventWindows;
            gridView1.OptionsView.ShowGroupPanel = false;

            DevExpress.XtraEditors.Repository.RepositoryItemDateEdit pDateEditor = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            pDateEditor.EditMask = "M/d/yyyy HH:mm:ss";
            pDateEditor.Mask.UseMaskAsDisplayFormat = true;
            // Columns 1 and 2 share one date editor and format, so times show down to the second.
            gridView1.Columns[1].DisplayFormat.FormatString = "M/d/yyyy HH:mm:ss";
            gridView1.Columns[1].ColumnEdit = pDateEditor;
            gridView1.Columns[2].DisplayFormat.FormatString = "M/d/yyyy HH:mm:ss";
            gridView1.Columns[2].ColumnEdit = pDateEditor;

            // These must be set before any chart is built, since GetTSPoints and the event-window
            // peak search measure hours from the start time, and Load splits the start-to-end
            // span.
            m_dStartDateTime = DocWinData.Instance.GetStartDateTime();
            m_dEndDateTime = DocWinData.Instance.GetEndDateTime();


            PopulateAssetList();
            // The asset list has just been refilled and nothing is selected yet, so this returns
            // early until the user picks an asset.
            RefreshChart();

            return true;
        }
        /// <summary>
        /// Lists every asset ID that has samples in the parameter's telemetry file. Distinct keeps
        /// the order in which each ID first appears.
        /// </summary>
        private void PopulateAssetList()
        {
            lstAssets.Items.Clear();

            if (m_pList == null || m_pList.Count < 1) return;

            List<TMDataPoint> pList = GetTMDataList(m_sParameter);
            if (pList == null) return;

            List<string> ids = pList.Select(dp => dp.AssetID).Distinct().ToList();
            if (ids == null || ids.Count < 1) return;

            foreach (string id in ids)
            {
                lstAssets.Items.Add(id);
            }
        }
        /// <summary>
        /// Finds the telemetry source for the parameter and reads all of its samples, for every
        /// asset. The "Depth" parameter is looked up under the source parameter "LinkWaterDepth",
        /// and any other name must match exactly. When several sources match, the first one is
        /// used. Returns null when no source matches, when the file name is empty or the file is
        /// missing, and when reading fails. The last three cases also show a message.
        /// </summary>
        private List<TMDataPoint> GetTMDataList(string sParameter)
        {
            if (m_pList == null || m_pList.Count < 1) return null;

            TelemetryDataSourceInfo pInfo = null;
            if (sParameter == "Depth")
            {
                pInfo = m_pList.FirstOrDefault(p => p.Parameter == "LinkWaterDepth");
            }
            else
            {
                pInfo = m_pList.FirstOrDefault(p => p.Parameter == sParameter);
            }

            if (pInfo == null) return null;

            string sFileName = pInfo.URL;
            if (string.IsNullOrEmpty(sFileName))
            {
                ServiceModule.ShowMsg("Datasource is empty.");
                return null;
            }
            if (!File.Exists(sFileName))
            {
                ServiceModule.ShowMsg(sFileName + " doesn't exist.");
                return null;
            }

            List<TMDataPoint> pDataList = new List<TMDataPoint>();
            string sMsg = "";
            if (!TMUtl.ReadTelemetryData(sFileName, pInfo, pInfo.GetTelemetryDictionary(), pInfo.Parameter, ref pDataList, ref sMsg))
            {
                ServiceModule.ShowMsg(sMsg);
                return null;
            }

            return pDataList;
        }
        /// <summary>
        /// Builds the 1:1 reference line over the combined range of both axes, so it crosses the
        /// whole point cloud. For example, X in 2..8 and Y in 1..10 give a span of 1 to 10 and 21
        /// points, (1,1), (1.45,1.45) up to (10,10). If the top of the span is 0, it becomes 1, so
        /// an all-zero data set still gets a line from 0 to 1.
        /// </summary>
        private List<TSPoint> GetDividerDataPoints(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 1) return null;

            List<TSPoint> divDataList = new List<TSPoint>();
            double maxX = pDataList.Max(p => p.X);
            double minX = pDataList.Min(p => p.X);
            
            double maxY = pDataList.Max(p => p.Y);
            double minY = pDataList.Min(p => p.Y);

            if (maxY > maxX) maxX = maxY;
            if (minY < minX) minX = minY;

            if (maxX == 0.0) maxX = 1.00;

            for (int i=0; i <= MAX_POINTS; i++)
            {
                double t= minX + i * (maxX - minX) / MAX_POINTS;
                divDataList.Add(new TSPoint(t, t));
            }

            return divDataList;
        }
        /// <summary>
        /// Returns a two-point line across the observed X range, which is enough for a straight
        /// line, and null when there are fewer than two points. In percent mode the line is y = x
        /// times UpperPercent, so 1.2 over X 0..10 runs from (0,0) to (10,12). In value mode it is
        /// y = x plus UpperValue, so 0.5 gives (0,0.5) to (10,10.5).
        /// </summary>
        private List<TSPoint> GetUpperBound(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 2) return null;

            List<TSPoint> divDataList = new List<TSPoint>();
            double maxX = pDataList.Max(p => p.X);
            double minX = pDataList.Min(p => p.X);

            if (m_pScatterInfo.PercentBound)
            {
                divDataList.Add(new TSPoint(minX, minX * m_pScatterInfo.UpperPercent));
                divDataList.Add(new TSPoint(maxX, maxX * m_pScatterInfo.UpperPercent));
            }
            else

            {
                divDataList.Add(new TSPoint(minX, minX + m_pScatterInfo.UpperValue));
                divDataList.Add(new TSPoint(maxX, maxX + m_pScatterInfo.UpperValue));

            }

            return divDataList;
        }
        /// <summary>
        /// Same as GetUpperBound but uses LowerPercent or LowerValue. For example, 0.8 over X 0..10
        /// gives (0,0) to (10,8), and -0.5 gives (0,-0.5) to (10,9.5).
        /// </summary>
        private List<TSPoint> GetLowerBound(List<TSPoint> pDataList)
        {
            if (pDataList == null || pDataList.Count < 2) return null;

            List<TSPoint> divDataList = new List<TSPoint>();
            double maxX = pDataList.Max(p => p.X);
            double minX = pDataList.Min(p => p.X);


            if (m_pScatterInfo.PercentBound)
            {
                divDataList.Add(new TSPoint(minX, minX * m_pScatterInfo.LowerPercent));
                divDataList.Add(new TSPoint(maxX, maxX * m_pScatterInfo.LowerPercent));
            }
            else
            {
                divDataList.Add(new TSPoint(minX, minX + m_pScatterInfo.LowerValue));
                divDataList.Add(new TSPoint(maxX, maxX + m_pScatterInfo.LowerValue));

            }
            return divDataList;
        }


        /// <summary>
        /// Splits the sorted time axis into back-to-back half-open windows of the given length,
        /// starting at the first X, and keeps the highest-Y point of each window. Windows with no
        /// points add nothing. The list must be non-empty, because First and Last throw on an empty
        /// list, and the length must be positive for the loop to move forward. For example, X from
        /// 0 to 10 with 4 hours gives windows [0,4), [4,8) and [8,12), so three peaks.
        /// </summary>
        public static List<TSPoint> GetPeaksInTimeWindow(List<TSPoint> dataPoints, double hours)
        {
            List<TSPoint> peaks = new List<TSPoint>();
            double windowLength = hours;

            dataPoints = dataPoints.OrderBy(dp => dp.X).ToList();

            for (double start = dataPoints.First().X; start <= dataPoints.Last().X; start += windowLength)
            {
                double end = start + windowLength;

                // Get points within the current window
                var pointsInWindow = dataPoints.Where(dp => dp.X >= start && dp.X < end).ToList();

                if (pointsInWindow.Any())
                {
                    var peak = pointsInWindow.OrderByDescending(dp => dp.Y).First();
                    peaks.Add(peak);
                }
            }

            return peaks;
        }
        /// <summary>
        /// Keeps one peak per event window and stamps it with the window's ID. Each window's Start
        /// and End become hours since m_dStartDateTime, the same origin as the data X values, and
        /// the window is half-open, [start, end). A window with no samples is skipped, so the
        /// result can be shorter than the window list, and the peaks come out in the list's order,
        /// not in time order.
        /// </summary>
        public List<TSPoint> GetPeaksInTimeWindow(List<TSPoint> dataPoints, List<EventWindow> eventWindows)
        {
            List<TSPoint> peaks = new List<TSPoint>();
            dataPoints = dataPoints.OrderBy(dp => dp.X).ToList();

            foreach (EventWindow w in eventWindows)
            {
                double start = 0.0;
                double end = 0.0;

                start = (w.Start - m_dStartDateTime).TotalHours;
                end = (w.End - m_dStartDateTime).TotalHours;

                List<TSPoint> pointsInWindow = dataPoints.Where(dp => dp.X >= start && dp.X < end).ToList();

                if (pointsInWindow.Any())
                {
                    TSPoint peak = pointsInWindow.OrderByDescending(dp => dp.Y).First();
                    peak.ID = w.ID;
                    peaks.Add(peak);
                }
            }

            return peaks;
        }

        /// <summary>
        /// Turns telemetry samples into points with X in hours since the document start time and Y
        /// as the value. For example, a start of 00:00 and a sample at 06:30 give X = 6.5. A sample
        /// with an empty time gets X = 0.
        /// </summary>
        private List<TSPoint> GetTSPoints(List<TMDataPoint> pTMPoints)
        {
            if (pTMPoints == null || pTMPoints.Count < 1) return null;

            List<TSPoint> tsList = new List<TSPoint>();
            foreach (TMDataPoint p in pTMPoints)
            {
                double t = 0.0;
                string sDateTime = p.Time;
                if (!string.IsNullOrEmpty(sDateTime))
                {
                    DateTime pTime = StringHandling.StrToDate(sDateTime);
                    t = (pTime - m_dStartDateTime).TotalHours;
                }

                tsList.Add(new TSPoint(t,  p.Value));
            }

            return tsList;
        }
        /// <summary>
        /// Builds the scatter pairs for one asset using the event windows. The observed samples for
        /// that asset and the model series are each cut down to one peak per window. Any failed
        /// step returns false, and so does an empty result.
        /// </summary>
        private bool GetDatapoints(string sAssetID,  List<EventWindow> eventWindows, ref List<TSPoint> pDataList)
        {
            if (string.IsNullOrEmpty(m_sParameter)) return false;

            pDataList = new List<TSPoint>();

            List<TMDataPoint> pTMObsvList = GetTMDataList(m_sParameter);
            if (pTMObsvList == null) return false;

            pTMObsvList = pTMObsvList.Where(p => p.AssetID == sAssetID).ToList();
            if (pTMObsvList == null || pTMObsvList.Count < 1) return false;


            List<TSPoint> pObsvList = GetTSPoints(pTMObsvList);
            if (eventWindows != null && eventWindows.Count > 0)
            {
                pObsvList = GetPeaksInTimeWindow(pObsvList, eventWindows);
            }

            if (pObsvList == null || pObsvList.Count < 1) return false;


            List<TSPoint> pOutputList = GetOutputDataPoints(sAssetID);
            if (pOutputList == null || pOutputList.Count < 1) return false;


            if (eventWindows != null && eventWindows.Count > 0)
            {
                pOutputList = GetPeaksInTimeWindow(pOutputList, eventWindows);
            }

            if (pOutputList == null || pOutputList.Count < 1) return false;


            int obsvCount = pObsvList.Count;
            int modelCount = pOutputList.Count;

            int max_loop = obsvCount;
            if (obsvCount > modelCount) max_loop = modelCount;

            if (max_loop < 1) return false;

            // Pairs are matched by window, not by position. Each window's peak is looked up again
            // in both reduced lists, which still keep time as X, and a pair is kept only when both
            // sides have a point. For example, observed peaks in windows 1, 2 and 4 and model
            // peaks in windows 1 to 4 give three points, labelled 1, 2 and 4.
            if (eventWindows != null && eventWindows.Count > 0)
            {
                foreach (EventWindow w in eventWindows)
                {
                    List<TSPoint> pObsvPeak = GetPeaksInTimeWindow(pObsvList, new List<EventWindow>() { w });
                    List<TSPoint> pModelPeak = GetPeaksInTimeWindow(pOutputList, new List<EventWindow>() { w });
                    if (pObsvPeak.Count < 1 || pModelPeak.Count < 1) continue;
                    pDataList.Add(new TSPoint() { X = pObsvPeak[0].Y, Y = pModelPeak[0].Y, ID = w.ID });
                }
                return pDataList.Count > 0;
            }

            // Without event windows, observed and model series are paired by position, not by time. The i-th observed
            // value becomes X and the i-th model value becomes Y, and the number of pairs is the
            // length of the shorter list. For example, 5 observed peaks and 4 model peaks give 4
            // points. The ID comes from the observed side, so chart labels name the observed
            // window.
            for (int i = 0; i < max_loop; i++)
            {

                double v1 = pObsvList[i].Y;
                double v2 = pOutputList[i].Y;
                string sID = pObsvList[i].ID;
                pDataList.Add(new TSPoint() { X = v1 , Y = v2 , ID = sID });
            }

            return true;
        }
        /// <summary>
        /// Fixed-length variant of the pairing. When rTimeWindow is positive, both series are
        /// reduced to peaks per window of that many hours, and the shorter list sets how many pairs
        /// there are. When it is 0 or less, the raw samples are paired index by index. No IDs are
        /// set, so chart labels would be empty.
        /// </summary>
        private bool GetDatapoints(string sAssetID, double rTimeWindow, ref List<TSPoint> pDataList)
        {
            if (string.IsNullOrEmpty(m_sParameter)) return false;

            pDataList = new List<TSPoint>();

            List<TMDataPoint> pTMObsvList = GetTMDataList(m_sParameter);
            if (pTMObsvList == null) return false;

            pTMObsvList = pTMObsvList.Where(p => p.AssetID == sAssetID).ToList();
            if (pTMObsvList == null || pTMObsvList.Count < 1) return false;


            List<TSPoint> pObsvList = GetTSPoints(pTMObsvList);
            if (rTimeWindow > 0) 
            {
                pObsvList = GetPeaksInTimeWindow(pObsvList, rTimeWindow);
            }
            
            if (pObsvList == null || pObsvList.Count < 1) return false;


            List<TSPoint> pOutputList = GetOutputDataPoints(sAssetID);
            if (pOutputList == null || pOutputList.Count < 1) return false;


            if (rTimeWindow > 0)
            {
                pOutputList = GetPeaksInTimeWindow(pOutputList, rTimeWindow);
            }

            if (pOutputList == null || pOutputList.Count < 1) return false;
        

            int obsvCount = pObsvList.Count;
            int modelCount = pOutputList.Count;

            int max_loop = obsvCount;
            if (obsvCount > modelCount) max_loop = modelCount;

            if (max_loop < 1) return false;

            for (int i = 0; i < max_loop; i++)
            {

                double v1 = pObsvList[i].Y;
                double v2 = pOutputList[i].Y;
                pDataList.Add(new TSPoint() { X = v1, Y = v2 });
            }

            return true;
        }
        /// <summary>
        /// Reads the model time series for one asset from a scenario's SWMM output.
        /// ReadTelemetryModelInfo first gives the asset type and elevation that the output reader
        /// needs. The output report step then sets the spacing of the points on the hours axis,
        /// starting at 0. Returns null, with a message, when the asset is not found or the time
        /// information cannot be read, and null with no message when no data comes back.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sScenario, string sID)
        {
            int nAssetType = 0;
            object pAsset = null;
            List<Dictionary<string, float>> pDataList = null;
            string sErrMsg = "";
            double rElevation = 0.0;
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation,
                ref sErrMsg))
            {
                ServiceModule.ShowMsg("Could not locate " + sID + " in digital twin.");
                return null;
            }

            pDataList = AssetModule.ReadOutputTSData(sScenario ,nAssetType, sID, 0F, (float)rElevation, false, 0, 2, 2);


            if (pDataList == null || pDataList.Count < 1) return null;

            double nStartTime = 0;
            long nNumOfPeriods = 0;
            long nReportStep = 0;
            string sMsg = "";
            if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref nStartTime, ref nReportStep, ref nNumOfPeriods, ref sMsg, true))
            {
                ServiceModule.ShowMsg("Could not fetch output time information. " + sMsg);
                return null;
            }

            // The telemetry parameter name is mapped to the key used in the output dictionaries.
            string sParameter = TMUtl.GetOutputParameter(m_sParameter);

            List<TSPoint> pOutputList = GetDatapoints(pDataList, sParameter, 0, (int)nReportStep);
            if (pOutputList == null || pOutputList.Count < 1) return null;

            return pOutputList;
        }

        /// <summary>
        /// Makes one point per output period, with Y taken from the dictionary under sParameter and
        /// X = start + i × step in hours. A 900-second step gives 0.25 hours, so period 4 falls at
        /// X = 1.0. If a period has no such key, the dictionary indexer throws, the message is
        /// shown and the result is null.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> pOutput, string sParameter, int nStartTime = 0, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;
            try
            {
                List<TSPoint> pDataList = new List<TSPoint>();
                double dStartTime_hrs = nStartTime / 3600;
                double dTimeStep_hrs = nTimeStep / 3600.0;


                if (pOutput != null && pOutput.Count > 0)
                {
                    for (int i = 0; i < pOutput.Count; i++)
                    {
                        float y = pOutput[i][sParameter];
                        pDataList.Add(new TSPoint() { X = (dStartTime_hrs + i * dTimeStep_hrs), Y = y });
                    }
                }

                return pDataList;
            }
            catch (System.Exception pError)
            {
                ServiceModule.ShowMsg(pError.Message);
                return null;
            }
        }
        /// <summary>
        /// Uses the active scenario from the asset registry.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sAssetID)
        {

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            return GetOutputDataPoints(sScenario, sAssetID);
        }
        /// <summary>
        /// Redraws the chart for the selected asset. Four series are built from the same pairs: the
        /// scatter points, the 1:1 line and the two bound lines. If no pairs can be built, the
        /// existing series stay on the chart.
        /// </summary>
        private void RefreshChart()
        {
            if (lstAssets.SelectedItem == null) return;
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return;

            string sAssetID = lstAssets.SelectedItem.ToString();
            double rTimeWindow = StringHandling.Str2Dbl(cmbEventWindow.Text, 0.0);
             
            List<TSPoint> pDataList = new List<TSPoint>();
            
            // The event-window list is always passed. When it is empty, GetDatapoints falls back
            // to pairing all samples by position.
            if (!GetDatapoints(sAssetID, m_pScatterInfo.EventWindows, ref pDataList)) return;
            
            string sParameter = TMUtl.GetOutputParameter(m_sParameter);

            string sObsvUnit = "";
            sObsvUnit = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sParameter, null, "",
                pAssetReg.SWMMUnitInfos, false);
  
            string sModelUnit = "";
            sModelUnit = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sParameter, null, "",
                pAssetReg.SWMMUnitInfos, false);
            
            chart.Series.Clear();
            
            Series pObsvSeries = new Series(sAssetID + " " + sParameter, ViewType.Point);
            
            pObsvSeries.DataSource = pDataList;
          
            
            chart.Series.Add(pObsvSeries);
            
            pObsvSeries.ArgumentScaleType = ScaleType.Numerical;
            pObsvSeries.ArgumentDataMember = "X";
            pObsvSeries.ValueScaleType = ScaleType.Numerical;
            pObsvSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            
            // Labels show only with event windows, because only that path gives the points an ID.
            if (chkLabel.Checked && m_pScatterInfo.EventWindows != null && m_pScatterInfo.EventWindows.Count > 0)
            {
                pObsvSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                pObsvSeries.Label.TextPattern = "{ID}";
            }

            List<TSPoint> pDivList = GetDividerDataPoints(pDataList);
            if (pDivList != null && pDivList.Count > 0)
            {
                Series pCompareObsvSeries = new Series("1:1 Line", ViewType.ScatterLine);
                pCompareObsvSeries.DataSource = pDivList;
                
                chart.Series.Add(pCompareObsvSeries);
                pCompareObsvSeries.ArgumentScaleType = ScaleType.Numerical;
                pCompareObsvSeries.ArgumentDataMember = "X";
                pCompareObsvSeries.ValueScaleType = ScaleType.Numerical;
                pCompareObsvSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                
            }

            List<TSPoint> pUpperbound = GetUpperBound(pDataList);
            if (pUpperbound != null && pUpperbound.Count > 0)
            {
                Series pUBSeries = new Series("Upper Bound", ViewType.ScatterLine);
                pUBSeries.DataSource = pUpperbound;
                
                chart.Series.Add(pUBSeries);
                pUBSeries.ArgumentScaleType = ScaleType.Numerical;
                pUBSeries.ArgumentDataMember = "X";
                pUBSeries.ValueScaleType = ScaleType.Numerical;
                pUBSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                
            }


            List<TSPoint> pLowerbound = GetLowerBound(pDataList);

            if (pLowerbound != null && pLowerbound.Count > 0)
            {
                Series pLBSeries = new Series("Lower Bound", ViewType.ScatterLine);
                pLBSeries.DataSource = pLowerbound;
                
                chart.Series.Add(pLBSeries);
                pLBSeries.ArgumentScaleType = ScaleType.Numerical;
                pLBSeries.ArgumentDataMember = "X";
                pLBSeries.ValueScaleType = ScaleType.Numerical;
                pLBSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                
            }

            XYDiagram pDiagram = (XYDiagram)chart.Diagram;
                            
            pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisY.Title.Text = "Model" + (string.IsNullOrEmpty(sModelUnit) ? "" : " (" + sModelUnit + ")");


            pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisX.Title.Text = "Observed" + (string.IsNullOrEmpty(sObsvUnit) ? "" : " (" + sObsvUnit + ")");

            // Auto range is turned on first, so the MaxValue read below is the one worked out from
            // the new data.
            pDiagram.AxisX.WholeRange.Auto = true;
            pDiagram.AxisX.WholeRange.SideMarginsValue = 0;

            pDiagram.AxisY.WholeRange.Auto = true;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0;

            // Both axes start at 0 and get 20 percent headroom, so a computed maximum of 50
            // becomes 60. Each axis is scaled on its own, so the 1:1 line need not be at 45
            // degrees.
            pDiagram.AxisY.WholeRange.MinValue = 0;
            pDiagram.AxisX.WholeRange.MinValue = 0;
            pDiagram.AxisX.WholeRange.MaxValue = (double)pDiagram.AxisX.WholeRange.MaxValue * 1.2;
            pDiagram.AxisY.WholeRange.MaxValue = (double)pDiagram.AxisY.WholeRange.MaxValue * 1.2;

            pDiagram.EnableAxisXZooming = true;
            pDiagram.EnableAxisYZooming = true;
                            
            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.True;
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
        }

 

        /// <summary>
        /// Shows the listed asset in the map, or the first one if nothing is selected. The asset
        /// type is resolved the same way as for the model output. The asset is then selected and
        /// zoomed to by ID, and if a feature is found, its data is loaded into the property window
        /// under layer mapping 0's name.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {

            if (lstAssets.Items.Count < 1) return;
            string sID = "";
            if (lstAssets.SelectedItem == null)
            {
                sID = lstAssets.Items[0].ToString();
            }
            else
            {
                sID = lstAssets.SelectedItem.ToString();
            }

            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.");
                return;
            }

            int nAssetType = 0;
            object pAsset = null;
            string sErrMsg = "";
            double rElevation = 0.0;
            // Returns silently when the asset is not in the model, unlike GetOutputDataPoints,
            // which shows a message.
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation,
                ref sErrMsg)) return;

            // Zoom to the selectedASSET in the map 
            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sID, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }

        }

        /// <summary>
        /// Redraws the chart with the current settings.
        /// </summary>
        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Redraws the chart with the current settings.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// A right-click on the chart opens the same axis-range dialog as the Options button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            GraphOptions();
        }

        /// <summary>
        /// Sets only the Y axis range and drops its side margins, and leaves the X axis as it is.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null) return;

            pXYDiag.AxisY.WholeRange.MaxValue = rMax;
            pXYDiag.AxisY.WholeRange.MinValue = rMin;
            pXYDiag.AxisY.WholeRange.SideMarginsValue = 0;
        }


        /// <summary>
        /// Sets m_pAsset to the model conduit whose AssetId matches the selected list item. It
        /// stays null when nothing is selected, when there is no model or conduit list, or when no
        /// conduit matches.
        /// </summary>
        private void SetActiveAsset()
        {
            m_pAsset = null;
            if (lstAssets.SelectedItem == null) return;
            string sAssetID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sAssetID)) return;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null) return;

            m_pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
        }
        /// <summary>
        /// Copies the bound controls and the label checkbox back into m_pScatterInfo. RefreshChart
        /// reads the bounds from there, so this must run before each refresh. The percent boxes are
        /// read through Pct2Dbl and the value boxes through Str2Dbl, each with 0.0 as the fallback.
        /// </summary>
        private bool SaveData()
        {
            m_pScatterInfo.PercentBound = optPercent.Checked;
            m_pScatterInfo.UpperPercent = StringHandling.Pct2Dbl(txtUpperPrecent.Text, 0.0);
            m_pScatterInfo.LowerPercent = StringHandling.Pct2Dbl(txtLowerPercent.Text, 0.0);
            m_pScatterInfo.UpperValue = StringHandling.Str2Dbl(txtUpperValue.Text, 0.0);
            m_pScatterInfo.LowerValue = StringHandling.Str2Dbl(txtLowerValue.Text, 0.0);
            m_pScatterInfo.Label = chkLabel.Checked;

            return true;
        }

        /// <summary>
        /// The order matters: the settings are saved first, so the new chart uses the bounds just
        /// typed.
        /// </summary>
        private void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetActiveAsset();
            SaveData();
            RefreshChart();
        }

        private void chkModel_CheckedChanged(object sender, EventArgs e)
        {
            SaveData();
            RefreshChart();
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
           
        }
        /// <summary>
        /// Fills the dialog with the current Y range, rounded to two decimals. If the user
        /// confirms, the chosen min and max go on both axes, so X and Y share one range and the 1:1
        /// line runs corner to corner.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram pDiag = (XYDiagram)chart.Diagram;
            if (pDiag == null) return;
            GraphOptionInfo pOptions = new GraphOptionInfo();
            pOptions.Max = (double)pDiag.AxisY.WholeRange.MaxValue;
            pOptions.Max = Math.Round(pOptions.Max, 2);

            pOptions.Min = (double)pDiag.AxisY.WholeRange.MinValue;
            pOptions.Min = Math.Round(pOptions.Min, 2);
            pOptions.Interval= pDiag.AxisY.WholeRange.MinValueInternal;

            frmAssetGraphOptions pForm = new frmAssetGraphOptions();
            if (!pForm.Init(pOptions, false, false)) return;

            pForm.ShowDialog(this);
            if (!pForm.m_bOK) return;

            pDiag.AxisY.WholeRange.MaxValue = pOptions.Max;
            pDiag.AxisY.WholeRange.MinValue = pOptions.Min;

            pDiag.AxisX.WholeRange.MaxValue = pOptions.Max;
            pDiag.AxisX.WholeRange.MinValue = pOptions.Min;
        }
        
        /// <summary>
        /// Shows only the pair of bound boxes that fits the selected mode, so the percent and value
        /// boxes, which share one place in the group, never show at the same time.
        /// </summary>
        private void SetControlVisibility()
        {
            txtLowerPercent.Visible = optPercent.Checked;
            txtUpperPrecent.Visible = optPercent.Checked;
            txtLowerValue.Visible = optValue.Checked;
            txtUpperValue.Visible = optValue.Checked;

        }

        private void optPercent_CheckedChanged(object sender, EventArgs e)
        {
            SetControlVisibility();

        }

        private void optValue_CheckedChanged(object sender, EventArgs e)
        {
            SetControlVisibility();
        }

        /// <summary>
        /// Adds a blank window to the bound list. Its ID and times are edited in the grid.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_pScatterInfo.EventWindows == null) m_pScatterInfo.EventWindows = new List<EventWindow>();

            m_pScatterInfo.EventWindows.Add(new EventWindow());
            gridView1.RefreshData();
        }

        /// <summary>
        /// Replaces all windows with four equal parts of the document period, made with tick
        /// arithmetic and IDs "1" to "4". The first window starts exactly at the start time and the
        /// last ends exactly at the end time. For example, 00:00 to 24:00 gives 0–6, 6–12, 12–18
        /// and 18–24.
        /// </summary>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            long t1 = m_dStartDateTime.Ticks;
            long t2 = m_dEndDateTime.Ticks;

            if (m_pScatterInfo.EventWindows == null) m_pScatterInfo.EventWindows = new List<EventWindow>();
            m_pScatterInfo.EventWindows.Clear();
            for (int i = 1; i <= 4; i++)
            {
                EventWindow pWindow = new EventWindow();
                pWindow.ID = i.ToString();
                if (i == 1) pWindow.Start = m_dStartDateTime; 
                else pWindow.Start = new DateTime(t1 + ((i - 1) * (t2 - t1) / 4));

                if (i == 4) pWindow.End = m_dEndDateTime;
                else pWindow.End = new DateTime(t1 + i * (t2 - t1) / 4);
                
                m_pScatterInfo.EventWindows.Add(pWindow);
            }

            gridView1.RefreshData();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pScatterInfo.EventWindows != null)
            {
                m_pScatterInfo.EventWindows.Clear();
                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// Removes the focused row's window object from the bound list, and does nothing when no
        /// row is focused.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            EventWindow w = gridView1.GetFocusedRow() as EventWindow;
            if (w == null) return;

            if (m_pScatterInfo.EventWindows != null)
            {
                m_pScatterInfo.EventWindows.Remove(w);
                gridView1.RefreshData();
            }
        }
    }
}
