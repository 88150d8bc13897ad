/*
 * Shows depth plotted against velocity for one conduit, pairing measured velocity and water-depth
 * telemetry, and can also draw modeled output and computed curves. Init stores the telemetry
 * sources and a shared settings object, copies the settings into the controls, and fills the list
 * with asset IDs that have both velocity and depth data. Picking an ID looks up the matching
 * conduit in the SWMM model, writes the control values back into the settings object through
 * SaveData, and rebuilds the chart in RefreshChart. The computed curves treat the conduit as a
 * circular pipe whose diameter is its maximum depth. They get velocities at evenly spaced depths
 * from Manning's equation, from continuity (Q/A) and from a Froude number. Units switch between US
 * and SI by comparing the model flow unit with LPS.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static CyneTra.Application.ModelService;
using static CyneTra.Application.ServiceModule;
using static CyneTra.Core.SWMM.SWMMModelInfo;

namespace CyneTra.AssetModule
{
    public partial class frmSWMMDepthVelocityScatter : Form
    {
        /// <summary>
        /// Telemetry data sources passed to Init. Velocity and depth are looked up in it by their
        /// Parameter name each time data is read.
        /// </summary>
        private List<TelemetryDataSourceInfo> m_pList = null;

        /// <summary>
        /// Settings shared with the caller. Init loads the controls from it, and SaveData writes
        /// the controls back into the same object, so the changes reach whatever else holds this
        /// reference.
        /// </summary>
        private ScatterPlotInfo m_pScatterInfo = null;
        /// <summary>
        /// Conduit matching the selected ID, set by SetActiveAsset. When it is null, RefreshChart
        /// draws only the measured and model points, with no computed curves and no crown line.
        /// </summary>
        private Conduit m_pAsset = null;
        /// <summary>
        /// Model flow unit held as an integer. Every unit check compares it with SWMMFlowUnit.LPS:
        /// values below it get US treatment (Manning factor 1.49, g = 32.2, cfs label) and the rest
        /// get SI treatment.
        /// </summary>
        private int m_nFlowUnit;
        /// <summary>
        /// Number of equal depth intervals for the computed curves, so each curve samples
        /// MAX_POINTS + 1 depths. With a maximum depth of 1.0 these are 0, 0.05, ..., 1.0.
        /// </summary>
        private const int MAX_POINTS = 20;

        public frmSWMMDepthVelocityScatter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without touching the controls when fewer than two sources are given. The
        /// text boxes are filled before the check boxes because setting a check box can fire its
        /// CheckedChanged handler, and that handler calls SaveData, which reads the text boxes. The
        /// final RefreshChart returns at once while the list has no selection.
        /// </summary>
        public bool Init(List<TelemetryDataSourceInfo> pList, ScatterPlotInfo pScatterInfo)
        {
            m_pList = pList;
            m_pScatterInfo = pScatterInfo;

            if (m_pList == null || m_pList.Count < 2)
            {
                ShowMsg("Scatter plot requires at least two data parameters.", MessageCategory.Warning);
                return false;
            }

            // Read once here. A later change to the model's flow unit is not seen until Init runs
            // again.
            m_nFlowUnit = (int)ModelService.GetInstance().GetFlowUnit();

            txtN1.Text = m_pScatterInfo.N1.ToString();
            txtN2.Text = m_pScatterInfo.N2.ToString();

            txtMaxFlow.Text = m_pScatterInfo.MaxFlow.ToString();

            txtFroude.Text = m_pScatterInfo.Froude.ToString();

            chkFlowCurve.Checked = m_pScatterInfo.ShowFlowCurve;

            chkModel.Checked = m_pScatterInfo.ShowModel;
            chkShowFroude.Checked = m_pScatterInfo.ShowFroudeCurve;

            PopulateAssetList();
            
            RefreshChart();
            return true;
        }

        /// <summary>
        /// Lists only the IDs present in both the velocity source and the depth source, so every
        /// entry can yield paired points. The list stays empty if either source is missing or
        /// cannot be read.
        /// </summary>
        private void PopulateAssetList()
        {
            lstAssets.Items.Clear();
            if (m_pList == null || m_pList.Count < 1) return;

            string sParamX = "Velocity";
            string sParamY = "Depth";

            List<TMDataPoint> pListX = GetTMDataList(sParamX);
            if (pListX == null) return;

            List<TMDataPoint> pListY = GetTMDataList(sParamY);
            if (pListY == null) return;

            // Distinct collapses the ID that repeats on every reading of the same asset.
            List<string> idList1 = pListX.Select(dp=>dp.AssetID).Distinct().ToList();
            if (idList1 == null || idList1.Count < 1) return;

            List<string> idList2 = pListY.Select(dp => dp.AssetID).Distinct().ToList();
            if (idList2 == null || idList2.Count < 1) return;

            // Intersect keeps the order in which IDs first appear in the velocity data. An ID
            // found in only one of the two series is left out.
            List<string> idList = idList1.Intersect(idList2).ToList();

            if (idList != null && idList.Count > 0)
            {
                foreach (string id in idList)
                {
                    lstAssets.Items.Add(id);
                }
            }
        }

        /// <summary>
        /// Reads the whole telemetry series for one parameter from its data source on every call,
        /// with no caching, so each refresh reads both sources again. Returns null quietly if no
        /// source carries the parameter. It also returns null, after showing a warning, when the
        /// URL is empty, a CSV file is missing or the read fails.
        /// </summary>
        private List<TMDataPoint> GetTMDataList(string sParameter)
        {
            if (m_pList == null || m_pList.Count < 1) return null;

            TelemetryDataSourceInfo pTM = null;
            // The depth series is stored under the parameter name LinkWaterDepth, while other
            // parameters are matched by their own name.
            if (sParameter == "Depth")
            {
                pTM = m_pList.FirstOrDefault(p => p.Parameter == "LinkWaterDepth");
            }
            else
            {
                pTM = m_pList.FirstOrDefault(p => p.Parameter == sParameter);
            }

            if (pTM == null) return null;

            string sURL = pTM.URL;
            if (string.IsNullOrEmpty(sURL))
            {
                ShowMsg("Datasource is empty.", MessageCategory.Warning);
                return null;
            }

            // Only CSV sources are checked for an existing file. Other source types go straight to
            // the reader.
            if (pTM.DataType == TelemetryDatasourceType.CSV && !File.Exists(sURL))
            {
                ShowMsg(sURL + " doesn't exist.", MessageCategory.Warning);
                return null;
            }

            List<TMDataPoint> dataList = new List<TMDataPoint>();
            string msg = "";
            if (!TMUtl.ReadTelemetryData(sURL, pTM, pTM.GetTelemetryDictionary(), pTM.Parameter, ref dataList, ref msg))
            {
                ShowMsg(msg, MessageCategory.Warning);
                return null;
            }
            return dataList;
        }

        /// <summary>
        /// Builds the iso-Froude curve: at each sampled depth, the velocity that gives Froude
        /// number rFr. The origin point (0, 0) is kept. Points where the velocity comes back 0 at a
        /// positive depth are dropped, such as full depth, where the top width is 0. With rFr = 0,
        /// only the origin remains.
        /// </summary>
        private List<TSPoint> GetFroudeDatapoints(double rFr)
        {
            if (m_pAsset == null) return null;

            double maxD = m_pAsset.DepthMax;
            if (maxD <= 0) return null;

            List<TSPoint> dataList = new List<TSPoint>();
            for(int i = 0; i <= MAX_POINTS; i++)
            {
                double rD = i * maxD / MAX_POINTS;
                // The last argument selects US gravity (32.2) when the flow unit is below LPS;
                // otherwise 9.81 is used.
                double rV = CalculateVelocity(rD, maxD, rFr, (m_nFlowUnit < (int)SWMMFlowUnit.LPS) );
                if (rV == 0 && rD > 0) continue;


                TSPoint pDP = new TSPoint();
                pDP.X = rV;
                pDP.Y = rD;
                dataList.Add(pDP);
            }


            return dataList;
        }

        /// <summary>
        /// Builds one iso-flow curve from velocity = rQ / wetted area at each sampled depth. Depth
        /// 0 is skipped here, so the curve starts at the first step, 0.05 of the maximum depth. For
        /// a pipe of diameter 1 and rQ = 1, full depth gives area 0.785 and a velocity of about
        /// 1.27.
        /// </summary>
        private List<TSPoint> GetFlowDatapoints(double rQ)
        {
            if (m_pAsset == null) return null;

            double maxD = m_pAsset.DepthMax;
            if (maxD <= 0) return null;

            List<TSPoint> dataList = new List<TSPoint>();
            for (int i = 0; i <= MAX_POINTS; i++)
            {
                double rD = i * maxD / MAX_POINTS;
                if (rD <= 0) continue;

                double rV  = CalculateVelocity(rD, maxD, rQ);

                TSPoint pDP = new TSPoint();
                pDP.X = rV;
                pDP.Y = rD;
                dataList.Add(pDP);
            }


            return dataList;
        }

        /// <summary>
        /// Builds a Manning curve for roughness rRoughness, using the conduit's slope from its
        /// summary values. Unlike the other curves it keeps depth 0, where CalculateVelocity
        /// returns 0, so the line starts at the origin. A roughness of 0 gives velocity 0 at every
        /// depth.
        /// </summary>
        private List<TSPoint> GetRoughnessDatapoints(double rRoughness)
        {
            if (m_pAsset == null) return null;

            double maxD = m_pAsset.DepthMax;
            if (maxD <= 0) return null;

           double slope  = m_pAsset.GetSummaryValue(ConduitTextFileColumn.Slope);
            double rCF = 1.49;  //conversion factor to englisih unit
            // Flow units of LPS and above are metric and use a factor of 1.
            if (m_nFlowUnit >= (int)SWMMFlowUnit.LPS) rCF = 1;

            List<TSPoint> dataList = new List<TSPoint>();
            for (int i = 0; i <= MAX_POINTS; i++)
            {
                double rD = i * maxD / MAX_POINTS;

                double rV = CalculateVelocity(rD, maxD, rRoughness, slope, rCF);

                TSPoint pDP = new TSPoint();
                pDP.X = rV;
                pDP.Y = rD;
                dataList.Add(pDP);
            }


            return dataList;
        }
        /// <summary>
        /// Pairs the sX and sY readings of one asset by list position, not by timestamp, and keeps
        /// only as many pairs as the shorter list has. For example, 100 velocity readings and 95
        /// depth readings give 95 points. pDataList is replaced with a new list before any check,
        /// so a false return leaves the caller with an empty list.
        /// </summary>
        private bool GetDatapoints(string sX, string sY, string sAssetID, ref List<TSPoint> pDataList)
        {
            if (string.IsNullOrEmpty(sX) || string.IsNullOrEmpty(sY)) return false;

            //clear data list
            pDataList = new List<TSPoint>();

            //fetch data for each parameter
            List<TMDataPoint> pListX = GetTMDataList(sX);
            if (pListX == null) return false;
            // Filtering happens after the whole series is read, because one source carries
            // readings for several asset IDs.
            pListX = pListX.Where(p => p.AssetID == sAssetID).ToList();
            if (pListX == null || pListX.Count < 1) return false;

            List<TMDataPoint> pListY = GetTMDataList(sY);
            if (pListY == null) return false;
            pListY = pListY.Where(p => p.AssetID == sAssetID).ToList();
            if (pListY == null || pListY.Count < 1) return false;

            int nCountX = pListX.Count;
            int nCountY = pListY.Count;

            int nCount = nCountX;
            if (nCountX > nCountY) nCount = nCountY;
            if (nCount < 1) return false;

            for (int i = 0; i < nCount; i++)
            {
                double x = pListX[i].Value;
                double y = pListY[i].Value;
                TSPoint pDP = new TSPoint();
                pDP.X = x;
                pDP.Y = y;
                pDataList.Add(pDP);
            }
            return true;
        }

        /// <summary>
        /// Reads the modeled time series for conduit sID in scenario sScenario and turns each time
        /// step into a (velocity, depth) point. The time information is read first; if that fails,
        /// the method stops with a warning that includes startData. Each returned dictionary must
        /// hold both the Velocity and the Depth key, or the indexer throws KeyNotFoundException.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sScenario, string sID)
        {
            if (m_pAsset == null) return null;

            int layerId  = 8;
            int attribute = 2;
            List<Dictionary<string, float>> dataList = null;
            double duration = 0; long timeStep = 0; long start = 0;
            string startData = "";


            if (!AssetModule.ReadSWMMOutputTimeInfo((sScenario), ref duration, ref timeStep, ref start, ref startData, true))
            {
                ShowMsg("Could not fetch output time information. " + startData, MessageCategory.Warning);
                return null;
            }

            // The depth unit argument is DepthUnits.Meters. A null or empty result returns null,
            // so RefreshChart leaves out the Model series.
            dataList = AssetModule.ReadOutputTSData( (sScenario), layerId, sID, 0, 0, false, 0, attribute, (int)DepthUnits.Meters );

            if (dataList == null || dataList.Count < 1) return null;

            List<TSPoint> pDPList = new List<TSPoint>();
            foreach (Dictionary<string, float> att_values in dataList)
            {
                TSPoint pDP = new TSPoint();

                pDP.X = att_values["Velocity"];
                pDP.Y = att_values["Depth"];

                pDPList.Add(pDP);
            }

            return pDPList;
        }


        /// <summary>
        /// Uses the active scenario from the asset registry.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sID)
        {
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            return GetOutputDataPoints(sScenario, sID);
        }

        /// <summary>
        /// Rebuilds the chart for the selected ID from scratch. If the measured points cannot be
        /// built, it returns before clearing, so the previous chart stays on screen. Series are
        /// added in a fixed order: measured, model, N1, N2, the conduit's own roughness, iso-flow,
        /// Froude. That order also sets their legend order. Text box edits reach this method only
        /// through SaveData, which runs when the selection or a check box changes, not while
        /// typing.
        /// </summary>
        void RefreshChart()
        {
            if (lstAssets.SelectedItem == null) return;

            string sParamX = "Velocity";
            string sParamY = "Depth";

            if (string.IsNullOrEmpty(sParamX) || string.IsNullOrEmpty(sParamY)) return;

            string sID = lstAssets.SelectedItem.ToString();

            List<TSPoint> pDataList = new List<TSPoint>();
            if (!GetDatapoints(sParamX, sParamY, sID, ref pDataList)) return;

            string sUnitX = "";
            sUnitX = GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sParamX);

            string sUnitY = "";
            sUnitY = GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, sParamY);

            // Clearing every series first keeps repeated refreshes from stacking duplicate series.
            chart.Series.Clear();
            Series pSeries1 = new Series("Measured", ViewType.Point);
            pSeries1.DataSource = pDataList;
            chart.Series.Add(pSeries1);
            pSeries1.ArgumentScaleType = ScaleType.Numerical;
            pSeries1.ArgumentDataMember = "X";
            pSeries1.ValueScaleType = ScaleType.Numerical;
            pSeries1.ValueDataMembers.AddRange(new string[] { "Y" });

            if (chkModel.Checked)
            {
                List<TSPoint> pModelDataList = GetOutputDataPoints(sID);
                if (pModelDataList != null && pModelDataList.Count > 0)
                {
                    Series pSeries21 = new Series("Model", ViewType.Point);
                    pSeries21.DataSource = pModelDataList;
                    chart.Series.Add(pSeries21);
                    pSeries21.ArgumentScaleType = ScaleType.Numerical;
                    pSeries21.ArgumentDataMember = "X";
                    pSeries21.ValueScaleType = ScaleType.Numerical;
                    pSeries21.ValueDataMembers.AddRange(new string[] { "Y" });
                    PointSeriesView pSeriesView21 = (PointSeriesView)pSeries21.View;
                    pSeriesView21.PointMarkerOptions.BorderVisible = true;
                    pSeriesView21.PointMarkerOptions.BorderColor = Color.Magenta;
                    // A transparent fill with a magenta border draws the model points as hollow
                    // markers, so measured points stay visible beneath them.
                    pSeries21.View.Color = Color.Transparent;
                }
            }

            // All computed curves and the crown line need the conduit's maximum depth, so they are
            // drawn only when a matching conduit was found.
            if (m_pAsset != null)
            {
                // plot roughness curve
                List<TSPoint> pNCurveList = GetRoughnessDatapoints(m_pScatterInfo.N1);
                if (pNCurveList != null && pNCurveList.Count > 0)
                {
                    Series pSeriesN = new Series("N1 " + m_pScatterInfo.N1.ToString(), ViewType.ScatterLine);
                    pSeriesN.DataSource = pNCurveList;
                    chart.Series.Add(pSeriesN);
                    pSeriesN.ArgumentScaleType = ScaleType.Numerical;
                    pSeriesN.ArgumentDataMember = "X";
                    pSeriesN.ValueScaleType = ScaleType.Numerical;
                    pSeriesN.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((LineSeriesView)pSeriesN.View).LineStyle.DashStyle = DashStyle.Dash;
                    ((LineSeriesView)pSeriesN.View).Color = Color.LightBlue;
                }

                pNCurveList = GetRoughnessDatapoints(m_pScatterInfo.N2);
                if (pNCurveList != null && pNCurveList.Count > 0)
                {
                    Series pSeriesN = new Series("N2 " + m_pScatterInfo.N2.ToString(), ViewType.ScatterLine);
                    pSeriesN.DataSource = pNCurveList;
                    chart.Series.Add(pSeriesN);
                    pSeriesN.ArgumentScaleType = ScaleType.Numerical;
                    pSeriesN.ArgumentDataMember = "X";
                    pSeriesN.ValueScaleType = ScaleType.Numerical;
                    pSeriesN.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((LineSeriesView)pSeriesN.View).LineStyle.DashStyle = DashStyle.Dash;
                    ((LineSeriesView)pSeriesN.View).Color = Color.Blue;
                }

                pNCurveList = GetRoughnessDatapoints(m_pAsset.Roughness);
                if (pNCurveList != null && pNCurveList.Count > 0)
                {
                    Series pSeriesN = new Series("N " + m_pAsset.Roughness.ToString(), ViewType.ScatterLine);
                    pSeriesN.DataSource = pNCurveList;
                    chart.Series.Add(pSeriesN);
                    pSeriesN.ArgumentScaleType = ScaleType.Numerical;
                    pSeriesN.ArgumentDataMember = "X";
                    pSeriesN.ValueScaleType = ScaleType.Numerical;
                    pSeriesN.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((LineSeriesView)pSeriesN.View).Color = Color.Blue;
                }

                //plot iso-flow
                if (chkFlowCurve.Checked)
                {
                    string sUnit = "cfs";
                    if (m_nFlowUnit >= (int)SWMMFlowUnit.LPS) sUnit = "cms";
                    // Draws five evenly spaced flows up to MaxFlow. With MaxFlow 10 the curves are
                    // Q = 2, 4, 6, 8 and 10, styled from light dotted gray up to solid gray as Q
                    // grows.
                    for (int i = 1; i <= 5; ++i)
                    {
                        double rQ = i * m_pScatterInfo.MaxFlow /5;
                        List<TSPoint> pQCurveList = GetFlowDatapoints(rQ);
                        if (pQCurveList != null && pQCurveList.Count > 0)
                        {
                            Series pSeriesQ = new Series("Q = " + Math.Round(rQ, 3).ToString() + " " +  sUnit, ViewType.ScatterLine);
                            pSeriesQ.DataSource = pQCurveList;
                            chart.Series.Add(pSeriesQ);

                            pSeriesQ.ArgumentScaleType = ScaleType.Numerical;
                            pSeriesQ.ArgumentDataMember = "X";
                            pSeriesQ.ValueScaleType = ScaleType.Numerical;
                            pSeriesQ.ValueDataMembers.AddRange(new string[] { "Y" });
                            switch (i)
                            {
                                case 1:
                                    ((LineSeriesView)pSeriesQ.View).Color = Color.LightGray;
                                    ((LineSeriesView)pSeriesQ.View).LineStyle.DashStyle = DashStyle.Dot;
                                    break;
                                case 2:
                                    ((LineSeriesView)pSeriesQ.View).Color = Color.Gray;
                                    ((LineSeriesView)pSeriesQ.View).LineStyle.DashStyle = DashStyle.Dot;
                                    break;
                                case 3:
                                    ((LineSeriesView)pSeriesQ.View).Color = Color.Gray;
                                    ((LineSeriesView)pSeriesQ.View).LineStyle.DashStyle = DashStyle.DashDot;
                                    break;
                                case 4:
                                    ((LineSeriesView)pSeriesQ.View).Color = Color.Gray;
                                    ((LineSeriesView)pSeriesQ.View).LineStyle.DashStyle = DashStyle.Dash;
                                    break;
                                case 5:
                                    ((LineSeriesView)pSeriesQ.View).Color = Color.Gray;
                                    break;
                            }
                        }
                    }
                }

                //plot Froude curve
                if (chkShowFroude.Checked)
                {
                    List<TSPoint> pQCurveList = GetFroudeDatapoints(m_pScatterInfo.Froude);
                    if (pQCurveList != null && pQCurveList.Count > 0)
                    {
                        Series pSeriesF = new Series("Fr = " + m_pScatterInfo.Froude.ToString() , ViewType.ScatterLine);
                        pSeriesF.DataSource = pQCurveList;
                        chart.Series.Add(pSeriesF);
                        pSeriesF.ArgumentScaleType = ScaleType.Numerical;
                        pSeriesF.ArgumentDataMember = "X";
                        pSeriesF.ValueScaleType = ScaleType.Numerical;
                        pSeriesF.ValueDataMembers.AddRange(new string[] { "Y" });
                        ((LineSeriesView)pSeriesF.View).Color = Color.Pink;
                    }
                }
            }

            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = sParamY + (string.IsNullOrEmpty(sUnitY) ? "" : " (" + sUnitY + ")" );

            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = sParamX + (string.IsNullOrEmpty(sUnitX) ? "" : " (" + sUnitX + ")");

            // Constant lines are cleared on each refresh so that only one crown line exists.
            diagram.AxisY.ConstantLines.Clear();
            //add pipe max. depth line
            if (m_pAsset != null)
            {
                // A thick horizontal line at DepthMax marks full-pipe depth, the depth where every
                // computed curve ends.
                ConstantLine conLineMax = new ConstantLine("Crown of pipe");
                diagram.AxisY.ConstantLines.Add(conLineMax);
                conLineMax.AxisValue = m_pAsset.DepthMax;
                conLineMax.Visible = true;
                conLineMax.ShowInLegend = false;
                conLineMax.ShowBehind = false;
                conLineMax.Color = Color.DarkGray;
                conLineMax.LineStyle.Thickness = 3;
            }

            // Enable axes scrolling and zooming.
            diagram.AxisX.WholeRange.Auto = true;
            diagram.EnableAxisXZooming = true;

            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.True;

        }

        /// <summary>
        /// Velocity for Froude number rFr in a circular pipe: V = Fr * sqrt(g * A / T), where A is
        /// the wetted segment area and T the water-surface width. Example: diameter 1, depth 0.5
        /// and g = 9.81 give A = 0.393 and T = 1, so V is about 1.96 for Fr = 1. Returns 0 for a
        /// depth of zero or less, and at full depth, where T is 0.
        /// </summary>
        private double CalculateVelocity(double rDepth, double rDiameter, double rFr, bool bIsUSUnit )
        {
            if (rDepth <= 0) return 0;

            double rGrav = 9.81;
            if (bIsUSUnit) rGrav = 32.2;

            double rRadius = rDiameter / 2;
            double rTopWidth = 2 * Math.Sqrt(rDepth * (rDiameter - rDepth));
            if (rTopWidth == 0) return 0;
            // Central angle of the wetted segment: at half depth acos(0) makes it pi, and at full
            // depth it is 2 pi, so the area becomes the whole circle.
            double rTheta = 2 * Math.Acos((rRadius - rDepth) / rRadius);
            double rArea = rRadius * rRadius * (rTheta - Math.Sin(rTheta)) / 2;
            if (rArea <= 0) return 0; //something wrong

            double rV = rFr * Math.Sqrt(rGrav * (rArea / rTopWidth));

            return rV;
        }

        /// <summary>
        /// Continuity for a circular segment: V = Q / A. Depths outside the range (0, diameter]
        /// return 0. Example: diameter 1 at full depth gives A = pi/4 = 0.785, so Q = 1 gives V of
        /// about 1.27.
        /// </summary>
        private double CalculateVelocity(double rDepth, double rDiameter, double rQ)
        {
            if (rDepth > rDiameter || rDepth <= 0 ) return 0;

            double rRadius = rDiameter / 2;
            double rTheta = 2 * Math.Acos((rRadius - rDepth) / rRadius);
            double rArea = rRadius * rRadius * (rTheta - Math.Sin(rTheta)) / 2;
            if (rArea <= 0) return 0; //something wrong

            double rV = rQ / rArea;


            return rV;
        }
        /// <summary>
        /// Manning's equation V = k / n * R^(2/3) * S^(1/2), with hydraulic radius R = A / P and
        /// wetted perimeter P = radius * theta. Example: diameter 1, depth 0.5, n = 0.013, slope
        /// 0.01 and k = 1 give A = 0.393, P = 1.571 and R = 0.25, so V is about 3.05. A depth
        /// outside (0, diameter], or n = 0, returns 0. A negative slope makes Math.Sqrt return NaN.
        /// </summary>
        private double CalculateVelocity(double rDepth, double rDiameter, double n, double slope, double rUnitFactor)
        {
            if (rDepth > rDiameter || rDepth <= 0) return 0;

            if (n == 0) return 0;

            double rRadius = rDiameter / 2;
            double rTheta = 2 * Math.Acos((rRadius - rDepth) / rRadius);
            double rArea = rRadius * rRadius * (rTheta - Math.Sin(rTheta)) / 2;
            double rP = rRadius * rTheta;
            double rR = rArea / rP;
            double rV = rUnitFactor / n * Math.Pow(rR, 2 / 3.0) * Math.Sqrt(slope);

            return rV;
        }

        void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
        }

        /// <summary>
        /// Looks up the selected conduit's feature through AssetModule.SelectAssetByID. When one is
        /// found, it loads that feature's data into the property document window, using the conduit
        /// layer name from the layer mapping.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.SelectedItem == null) return;
            string sAssetID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sAssetID)) return;

            Feature pFeature = await AssetModule.SelectAssetByID((int)SewerAssetType.Conduit, sAssetID, true,true);
            if (pFeature != null)
            {
                //open asset property window
                await DocWinProperty.Instance.ReadAssetData((int)SewerAssetType.Conduit, sAssetID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)SewerAssetType.Conduit).LayerName);
            }
        }

        /// <summary>
        /// Both of these handlers rebuild the ID list from the telemetry sources.
        /// </summary>
        private void cmbX_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateAssetList();
        }

        private void cmbY_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateAssetList();
        }
        /// <summary>
        /// Nodes drawn in GrayText count as disabled: selecting or checking them is cancelled, and
        /// AfterCheck refreshes the chart only for other nodes.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
            }
        }

        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
           RefreshChart();
        }

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// A right-click on the chart opens the same axis options dialog as the Options button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            GraphOptions();
        }

        /// <summary>
        /// Sets the Y axis range and removes the side margins, so the axis ends exactly at rMin and
        /// rMax.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram yDiagram = (XYDiagram)chart.Diagram;
            if (yDiagram == null) return;
            yDiagram.AxisY.WholeRange.MaxValue = rMax;
            yDiagram.AxisY.WholeRange.MinValue = rMin;
            yDiagram.AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// Clears m_pAsset first, so a failed lookup never leaves the previous conduit's curves on
        /// the chart. The match is an exact AssetId string comparison against the model's conduit
        /// list.
        /// </summary>
        private void SetActiveAsset()
        {
            m_pAsset = null;
            if (lstAssets.SelectedItem == null) return;
            string sAssetID = lstAssets.SelectedItem.ToString() ;
            if (string.IsNullOrEmpty(sAssetID)) return;

            SWMMModelInfo pMd = ModelService.GetInstance().SWMMModelInfo;
            if (pMd == null || pMd.Conduits == null) return;

            m_pAsset = pMd.Conduits.FirstOrDefault(p => p.AssetId ==  sAssetID);
        }

        /// <summary>
        /// Copies the control values into the shared settings object. Text that does not parse
        /// becomes 0 through the default argument. For N1 or N2 that gives a zero-velocity
        /// roughness line, and for MaxFlow it gives iso-flow curves at zero velocity. Always
        /// returns true.
        /// </summary>
        private bool SaveData()
        {
            m_pScatterInfo.N1 = StringHandling.Str2Dbl(txtN1.Text, 0);
            m_pScatterInfo.N2 = StringHandling.Str2Dbl(txtN2.Text, 0);
            m_pScatterInfo.ShowModel = chkModel.Checked;

            m_pScatterInfo.ShowFlowCurve = chkFlowCurve.Checked;
            m_pScatterInfo.MaxFlow = StringHandling.Str2Dbl(txtMaxFlow.Text, 0);

            m_pScatterInfo.ShowFroudeCurve = chkShowFroude.Checked;
            m_pScatterInfo.Froude = StringHandling.Str2Dbl(txtFroude.Text, 0);

            return true;
        }

        /// <summary>
        /// Order matters here. SetActiveAsset runs before RefreshChart so the curves use the new
        /// conduit, and SaveData runs before it so the current text box values are drawn.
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

        /// <summary>
        /// The max flow box and its labels are enabled only while iso-flow curves are shown.
        /// </summary>
        private void chkFlowCurve_CheckedChanged(object sender, EventArgs e)
        {
            lblMaxFlow.Enabled = chkFlowCurve.Checked;
            txtMaxFlow.Enabled = chkFlowCurve.Checked;
            lblFlowUnit.Enabled = chkFlowCurve.Checked;

            SaveData();
            RefreshChart();
        }

        /// <summary>
        /// The Froude box and its label are enabled only while the iso-Froude curve is shown.
        /// </summary>
        private void chkShowFroude_CheckedChanged(object sender, EventArgs e)
        {
            lblFroude.Enabled = chkShowFroude.Checked;
            txtFroude.Enabled = chkShowFroude.Checked;
            SaveData();
            RefreshChart();
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Offers the current Y axis range, rounded to two decimals, to the options dialog. After
        /// the dialog closes, Max and Min are read back from the same pInfo object and applied to
        /// the axis, but only when m_bOK is set. The method gives up if the dialog's Init returns
        /// false.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram yDiagram = (XYDiagram)chart.Diagram;
            if (yDiagram == null) return;

            GraphOptionInfo pInfo = new GraphOptionInfo();
            pInfo.Max = (double)yDiagram.AxisY.WholeRange.MaxValue;
            pInfo.Max = Math.Round(pInfo.Max, 2);

            pInfo.Min = (double)yDiagram.AxisY.WholeRange.MinValue;
            pInfo.Min = Math.Round(pInfo.Min, 2);

            pInfo.Interval = (double)yDiagram.AxisY.WholeRange.MinValueInternal;

            //set graphing preference
            frmAssetGraphOptions pForm = new frmAssetGraphOptions();
            if (!pForm.Init(pInfo, false, false)) return;

            pForm.ShowDialog(this);
            if (!pForm.m_bOK) return;

            //set graphing preference for y axis
            yDiagram.AxisY.WholeRange.MaxValue = pInfo.Max;
            yDiagram.AxisY.WholeRange.MinValue = pInfo.Min;
        }
    }
}
