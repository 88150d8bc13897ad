/*
 * Shows time series from a 2D model output for up to twenty mesh cells as line series on one
 * chart, with map flashing, zooming, tabular reports and saved graph definitions. Either InitAsync
 * overload reads the time label option, scenario, flow unit and output timing, then PopulateList
 * loads one time series per mesh into m_pOutputs and fills the checked list and parameter combo,
 * and RefreshChart draws a series for each checked entry. The checked list and m_pOutputs share
 * one index, so entry i of the list is drawn or reported from m_pOutputs[i]. X values are hours
 * from the first step, and the axis label handler turns them back into seconds, minutes or clock
 * times.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using DevExpress.XtraCharts.Printing;
using CyneTra.AssetModule.Report;
using DevExpress.XtraCharts.Designer;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule
{
    public partial class frmAsset2DGraphMultiple : System.Windows.Forms.Form
    {
        public frmAsset2DGraphMultiple()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Meshes the form was built for. The whole list is kept here even when only the first
        /// twenty that read successfully are loaded, and btnSave_Click stores it as the graph's
        /// mesh list.
        /// </summary>
        List<MeshObject> m_pMeshObjects = null;
  
        /// <summary>
        /// How X axis labels are written; refreshed from the registry info by InitControlAsync and
        /// GraphOptions.
        /// </summary>
        TimeLabelOption m_nTimeLabelOption = TimeLabelOption.Absolute;
        SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        /// <summary>
        /// Per loaded mesh, a list with one dictionary per output step mapping parameter name to
        /// value; its index matches the position of the mesh's entry in lstAssets.
        /// </summary>
        List<List<Dictionary<string, float>>> m_pOutputs;
        /// <summary>
        /// Start of the output in days: labels add hours divided by 24 to it and reports add steps
        /// times the step length over 86400.
        /// </summary>
        double m_nStartTime = 0;
        /// <summary>
        /// Length of one output step in seconds; ReadSWMMOutputTimeInfo overwrites the default.
        /// </summary>
        long m_nTimeStep = 3600;
        /// <summary>
        /// Total simulated time in hours, which picks the unit of the X axis title and labels.
        /// </summary>
        double m_rMaxTime = 24;
        /// <summary>
        /// When set through the options dialog, plotted values are replaced by their magnitudes.
        /// </summary>
        bool m_bAbsoluteValue = false;
        string m_sScenario = "";
        /// <summary>
        /// Copies the time label option and active scenario from the asset registry info; returns
        /// false when there is no registry info so both callers stop. It has no await, so it
        /// completes synchronously.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            var pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            m_nTimeLabelOption = pAssetReginfo.GraphTimeLabel;
            m_sScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            return true;
        }
        /// <summary>
        /// True while an InitAsync overload runs; lstAssets_ItemCheck ignores check changes while
        /// it is set.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Rebuilds the graph from a saved GraphInfo: its mesh list is loaded instead of the map
        /// selection and its parameter is chosen in the combo. Returns false when registry or model
        /// info is missing, output timing can't be read or the mesh list is empty.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            int nTimeStep = AssetModule.ModelWrapper.GetActiveTimeStep();
            m_bInit = true;
            // The active time step is taken first; ReadSWMMOutputTimeInfo below may replace it.
            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;

            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return false;

            m_nFlowUnit = m_nFlowUnit = AssetModule.ModelWrapper.GetSWMMFlowUnit();

            long nTotalStep = 0;
            string sErroMessage = "";
            string sScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage, true))
            {
                Application.ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error);
                return false;
            }
            // Total time in hours: for example a 300 second step over 288 steps gives 300 * 288 /
            // 3600 = 24 hours. The 3600.0 literal makes the division floating point.
            m_rMaxTime = (double)((m_nTimeStep * nTotalStep) / 3600.0);

            List<MeshObject> pAssetList = pGraphInfo.MeshList;
            if (pAssetList == null || pAssetList.Count < 1)
            {
                Application.ServiceModule.ShowMsg("No assets selected in the multiple graph.", MessageCategory.Error);
                return false;
            }

            // With a list passed, PopulateList reaches no await, so it fills the list, outputs and
            // parameter combo before RefreshChart runs.
            PopulateList(pAssetList);
            WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter, "");
            RefreshChart();
            m_bInit = false;
            this.Text = "2D Graph";
            return true;
        }

        /// <summary>
        /// Builds the graph from the meshes selected on the mesh layer. Unlike the other overload,
        /// missing model info only skips reading output timing, leaving the defaults of 3600 second
        /// steps and 24 hours.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            m_bInit = true;
            if (!await InitControlAsync()) return false;

            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo != null)
            {
                long nTotalStep = 0;
                string sErroMessage = "";
                string sScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;

                if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage, true))
                {
                    Application.ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error);
                    return false;
                }
                // Same hour total as in the saved graph overload.
                m_rMaxTime = (double)((m_nTimeStep * nTotalStep) / 3600.0);
            }

            m_nFlowUnit = AssetModule.ModelWrapper.GetSWMMFlowUnit();

            // PopulateList is async void and is not awaited here; when it has to await the
            // selection query, its remaining work, including the checks and parameter choice that
            // cause redraws, runs after this method has moved on.
            PopulateList();
            RefreshChart();
            this.Text = "2D Graph";

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Turns one mesh's output into chart points for a parameter: X is the step index times the
        /// step length in hours, starting at 0, and Y is the stored value, made absolute when
        /// m_bAbsoluteValue is set. For example, a 900 second step gives 0.25 hours per step, so
        /// the fifth entry sits at X = 1.0. Returns null for an empty parameter or when reading
        /// fails, after showing the error.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, double nStartTime = 0, long nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;
            try
            {
                List<TSPoint> points = new List<TSPoint>();

                double rx = 0;

                double hourstep = nTimeStep / 3600.0;
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    for (int i = 0; i < m_pOutput.Count; i++)
                    {
                        // The indexer throws when a step lacks sParameter; the catch below turns
                        // that into a message and a null result.
                        float rVal =  m_pOutput[i][sParameter];
                        if (m_bAbsoluteValue)
                        {
                            rVal = Math.Abs(rVal);
                        }
                        points.Add(new TSPoint() { X = rx + i * hourstep, Y = rVal });
                    }
                }
                return points;
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Redraws every series from cached outputs and sets axis titles and the Y range. With
        /// bSetRange the Y range is fixed to rMax and rMin, otherwise it is automatic. Axis
        /// settings are left untouched when there are no entries, no outputs or no checked entry
        /// yielding points.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            // Series are cleared first so an early return below leaves an empty chart rather than
            // stale lines.
            chart.Series.Clear();
            string sUnit = SWMMModelInfo.GetMeshUnitLabel(m_nFlowUnit, cmbParameter.Text);

            if (lstAssets.Items.Count < 1) return;
            if (m_pOutputs == null || m_pOutputs.Count < 1) return;
        
            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                if (!(lstAssets.GetItemCheckState(i) == CheckState.Checked)) continue;
                string result = lstAssets.Items[i].ToString();
                if (string.IsNullOrEmpty(result)) continue;

                // Entry i of the list reads m_pOutputs[i]; PopulateList adds to both only
                // together, keeping the indexes in step.
                List<Dictionary<string, float>> m_pOutput = m_pOutputs[i];
                if (m_pOutput == null) continue;

                List<TSPoint> points = GetDatapoints(m_pOutput, cmbParameter.Text, m_nStartTime, m_nTimeStep);
                if (points == null || points.Count < 1) continue;
                DevExpress.XtraCharts.Series series = new DevExpress.XtraCharts.Series(result, DevExpress.XtraCharts.ViewType.Line);

                // Points carry X and Y properties, bound below as argument and value members so
                // both axes are numeric.
                series.DataSource = points;
                chart.Series.Add(series);
                series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                series.ArgumentDataMember = "X";
                series.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                series.ValueDataMembers.AddRange(new string[] { "Y" });
            }
            if (chart.Series.Count < 1) return;
            // The cast needs the diagram to be an XYDiagram, which the line series added above
            // give the chart.
            DevExpress.XtraCharts.XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            if (m_nTimeLabelOption == TimeLabelOption.Absolute)
            {
                // Thresholds are in hours: up to 5/60 hour (five minutes) the title says seconds,
                // up to one hour minutes, otherwise hours, matching the conversions in
                // chart_CustomDrawAxisLabel. Relative label options use plain "Time" since labels
                // then show clock times.
                if (m_rMaxTime > 0.0 && m_rMaxTime <= (5.0 / 60.0)) diagram.AxisX.Title.Text = "Time (seconds)";
                else if (m_rMaxTime > 0.0 && m_rMaxTime <= 1.0) diagram.AxisX.Title.Text = "Time (minutes)";
                else diagram.AxisX.Title.Text = "Time (hours)";
            }
            else diagram.AxisX.Title.Text = "Time";
         
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = cmbParameter.Text + (string.IsNullOrEmpty(sUnit) ? "" :   " (" + sUnit + ")");
            // chkShowZero is hidden in the designer, but its state still applies here.
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            diagram.EnableAxisXZooming = true;
            // GraphOptions passes its Y range here when the value mode or time label option
            // changed, so the redraw keeps that range.
            if (bSetRange)
            {
                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                diagram.AxisY.WholeRange.Auto = true;
             }
    }

        private void chartResults_CustomDrawSeriesPoint(object sender, DevExpress.XtraCharts.CustomDrawSeriesPointEventArgs e)
        {
    
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Zooms the map to the mesh feature of the selected list entry. The entry text is parsed
        /// as a mesh ID; an unparseable or non-positive ID, no active map view or no mesh layer
        /// ends silently, while an empty entry shows a message.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                Application.ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Error);
                return;
            }
            int nID = StringHandling.Str2Int(sID, 0);
            if (nID <= 0) return;

            FeatureLayer pFeatureLayer = GetMeshLayer();
            if (pFeatureLayer == null) { return; }

            var pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", nID);
            if (pFeature == null) return;

            // Geometry access and map navigation run on the ArcGIS Pro main CIM thread through
            // QueuedTask.Run.
            await QueuedTask.Run(() =>
            {
                AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
            });
        }

        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Scenario tree handlers treat nodes drawn in the gray text color as disabled: they cannot
        /// be selected or checked, and checking any other node redraws the chart.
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
        /// Opens the options dialog with the current axis ranges: Y ends rounded to two decimals
        /// and X ends to one. After OK, a change of absolute value mode or of the registry's time
        /// label option forces a full redraw with pInfo's Y range; otherwise pInfo's Y range is set
        /// directly. The X range is applied only when its maximum exceeds its minimum, so an empty
        /// or inverted range leaves the axis unchanged.
        /// </summary>
        private void GraphOptions()
        {
            DevExpress.XtraCharts.XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            if (diagram == null) return;
            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            GraphOptionInfo pInfo = new GraphOptionInfo();
            // WholeRange values are objects; the casts to double hold because both axes use
            // numerical scales.
            pInfo.Max = (double)diagram.AxisY.WholeRange.MaxValue;
            pInfo.Max = Math.Round(pInfo.Max, 2);
            pInfo.Min = (double)diagram.AxisY.WholeRange.MinValue;
            pInfo.Min = Math.Round(pInfo.Min, 2);
            pInfo.Interval = (double)diagram.AxisY.WholeRange.MinValueInternal;

            pInfo.MinX = (double)diagram.AxisX.WholeRange.MinValue;
            pInfo.MinX = Math.Round(pInfo.MinX, 1);
            pInfo.MaxX = (double)diagram.AxisX.WholeRange.MaxValue;
            pInfo.MaxX = Math.Round(pInfo.MaxX, 1);

            frmAssetGraphOptions dlg = new frmAssetGraphOptions();
            if (!dlg.Init(pInfo, m_bAbsoluteValue, false)) return;
            dlg.ShowDialog(this);
            if (!dlg.m_bOK) return;
            if (m_bAbsoluteValue != dlg.m_bAbsoluteValue || m_nTimeLabelOption != pRegInfo.GraphTimeLabel)
            {
                m_nTimeLabelOption = pRegInfo.GraphTimeLabel;
                m_bAbsoluteValue = dlg.m_bAbsoluteValue;
                RefreshChart(true, pInfo.Max, pInfo.Min);
            }
            else
            {
                diagram.AxisY.WholeRange.MaxValue = pInfo.Max;
                diagram.AxisY.WholeRange.MinValue = pInfo.Min;
            }

            if (pInfo.MaxX > pInfo.MinX)
            {
                diagram.AxisX.WholeRange.MaxValue = pInfo.MaxX;
                diagram.AxisX.WholeRange.MinValue = pInfo.MinX;
            }
        }

        /// <summary>
        /// A right-click on the chart opens the same options dialog as the Options button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            GraphOptions();
        }

        /// <summary>
        /// Fixes the Y range and removes side margins so the plot spans exactly rMin to rMax.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            DevExpress.XtraCharts.XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            if (diagram == null) return;

            diagram.AxisY.WholeRange.MaxValue = rMax;
            diagram.AxisY.WholeRange.MinValue = rMin;
            diagram.AxisY.WholeRange.SideMarginsValue = 0;
        }  

        /// <summary>
        /// Finds the first feature layer named "Mesh" in the active map, searching inside group
        /// layers too; null when no map view is active or no such layer exists.
        /// </summary>
        private FeatureLayer GetMeshLayer()
        {
            if (MapView.Active == null)
            {
                return null;
            }
            FeatureLayer pFeatureLayer = MapView.Active.Map.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
            return pFeatureLayer;
        }

        /// <summary>
        /// Loads the meshes to graph and their time series. Given a list it uses it; otherwise it
        /// reads MeshID and Custom1 pairs from the mesh layer's selection, parsing the ID as an
        /// integer (0 when unparseable) and Custom1 as the mesh's Z. It then reads each mesh's
        /// series, adding a checked entry and an outputs entry only on success, and stops after
        /// twenty successes. Finally it fills the parameter combo from the first mesh's first step.
        /// </summary>
        private async void PopulateList(List<MeshObject> pAssetIDList = null)
        {
            // The list is cleared before the checks so a missing output file or model leaves it
            // empty; m_pOutputs is only replaced further down.
            lstAssets.Items.Clear();

            string sOutputFile = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(m_sScenario, "", true);
            if (!File.Exists(sOutputFile))
            {
                Application.ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return;
            }
            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error);
                return;
            }

            m_pMeshObjects = null;
            if (pAssetIDList == null)
            {
                var pFeatureLayer = GetMeshLayer();
                string sIDField = "MeshID";
                var pMeshList = await AssetModule.LayerWrapper.GetSelectionFieldValuePairs(pFeatureLayer, sIDField, "Custom1");
                if (pMeshList == null || pMeshList.Count < 1) return;

                m_pMeshObjects = new List<MeshObject>();
                foreach(var item in pMeshList)
                {
                    m_pMeshObjects.Add(new MeshObject() { ID = StringHandling.Str2Int(item.Key, 0), Z = StringHandling.DBObj2Dbl(item.Value) });
                }
            }
            else
            {
                m_pMeshObjects = pAssetIDList;
            }

            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
               return;
            }

            m_pOutputs = new List<List<Dictionary<string, float>>>();
            string sErrMessage = "";

            int nCounter = 0;
            foreach (var item in m_pMeshObjects)
            {
                long nMeshIndex = item.ID;
                // Negative IDs are skipped; an ID of 0 from a failed parse is still read.
                if (nMeshIndex < 0) continue;
                List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;
                // A failed read shows the mesh and message and skips it, adding to neither the
                // list nor m_pOutputs.
                if (!TwoDModelUtl.Read2DOutputTSData(nMeshIndex, item.Z, ref rMaxDepth, ref result, ref sErrMessage, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision))
                {
                    Application.ServiceModule.ShowMsg("Mesh " + nMeshIndex.ToString() + ": " + sErrMessage, MessageCategory.Error);
                    continue;
                }

                nCounter++;
                m_pOutputs.Add(result);
                lstAssets.Items.Add(item.ID.ToString());
                // nCounter - 1 is the index of the entry just added, since entries are added only
                // here after the list was cleared.
                lstAssets.SetItemChecked(nCounter - 1, true);

                // Twenty matches the Field1 to Field20 columns filled by btnReport_Click; further
                // meshes are not loaded.
                if (nCounter >= 20)
                {
                    break;
                }
            }

            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0)
            {
                // Parameter names come from the keys of the first mesh's first step, leaving out
                // "Status"; RefreshChart and the reports then look up every mesh with the chosen
                // name.
                foreach (var item in m_pOutputs[0][0])
                {
                    if (item.Key == "Status") continue;
                    cmbParameter.Items.Add(item.Key);
                }
            }
            // Setting SelectedIndex raises cmbParameter_SelectedIndexChanged, which redraws the
            // chart.
            if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex= 0;
        }

        /// <summary>
        /// ItemCheck is raised before the check state changes, so the redraw is posted with
        /// BeginInvoke to run once the new state is in place. Nothing is posted while an InitAsync
        /// overload runs.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            this.BeginInvoke(new MethodInvoker(() => this.RefreshChart()));
        }

        /// <summary>
        /// Flashes the map feature of the selected entry, with the same ID parsing and silent exits
        /// as btnZoom_Click; FlashFeature runs on the main CIM thread through QueuedTask.Run.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;
            int nID = StringHandling.Str2Int(sID, 0);
            if (nID <= 0) return;
            FeatureLayer pFeatureLayer = GetMeshLayer();
            if (pFeatureLayer == null) { return; }

            var pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", nID);
            if (pFeature == null) return;

            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Shows a table of the chosen parameter with a time column and one column per checked
        /// entry, at most twenty since PopulateList loads no more.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();

                if (m_pOutputs == null || m_pOutputs.Count < 1) return;
                if (m_pOutputs[0] == null || m_pOutputs[0].Count < 1) return;
                 
                // Row count comes from the first loaded mesh; each other mesh is read at the same
                // step t.
                int nTotalStep = m_pOutputs[0].Count;
                double rStepInDay = m_nTimeStep / 86400.0;
                string sTime = "";

                for (int t = 0; t < nTotalStep; t++)
                {
                    // Row times start one step after the start: with a 3600 second step,
                    // rStepInDay is 1/24 day and row 0 is the start plus about 0.0417 days, one
                    // hour later. The chart instead puts its first point at X = 0.
                    double rDate = m_nStartTime + rStepInDay* (t+1);
                    sTime = SWMMModelInfo.GetSWMMTime(rDate);
                    TSDataInfo pInfo = new TSDataInfo();
                    pInfo.ID = sTime;

                    int nValueCounter = 0;
                    for (int i = 0; i < lstAssets.Items.Count; i++)
                    {
                        if (!(lstAssets.GetItemCheckState(i) == CheckState.Checked)) continue;

                        string sID = lstAssets.Items[i].ToString();
                        if (string.IsNullOrEmpty(sID)) continue;

                        List<Dictionary<string, float>> m_pOutput = m_pOutputs[i];
                        if (m_pOutput == null) continue;

                        nValueCounter++;
                        // The n-th checked entry fills FieldN, so values pack left in checked
                        // order and unchecked entries leave no gaps.
                        if(nValueCounter == 1) pInfo.Field1 = m_pOutput[t][sParameter];
                        else if(nValueCounter == 2) pInfo.Field2 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 3) pInfo.Field3 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 4) pInfo.Field4 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 5) pInfo.Field5 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 6) pInfo.Field6 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 7) pInfo.Field7 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 8) pInfo.Field8 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 9) pInfo.Field9 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 10) pInfo.Field10 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 11) pInfo.Field11 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 12) pInfo.Field12 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 13) pInfo.Field13 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 14) pInfo.Field14 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 15) pInfo.Field15 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 16) pInfo.Field16 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 17) pInfo.Field17 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 18) pInfo.Field18 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 19) pInfo.Field19 = m_pOutput[t][sParameter];
                        else if (nValueCounter == 20) pInfo.Field20 = m_pOutput[t][sParameter];
                    }
                    pList.Add(pInfo);
                }

                string sUnit = SWMMModelInfo.GetMeshUnitLabel(m_nFlowUnit, cmbParameter.Text);

                int nCounter = 0;
                // Index 0 is the time column and indexes 1 to 20 follow the same checked order as
                // the values; all start hidden so unused columns stay out of the report.
                FieldDisplayInfo[] pFields = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    pFields[i] = new FieldDisplayInfo();
                    pFields[i].Visible = false;
                }
                pFields[0].Visible = true;
                pFields[0].Caption = "Time";

                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    if (!(lstAssets.GetItemCheckState(i) == CheckState.Checked)) continue;
                    string sID = lstAssets.Items[i].ToString();
                    if (string.IsNullOrEmpty(sID)) continue;

                    List<Dictionary<string, float>> m_pOutput = m_pOutputs[i];
                    if (m_pOutput == null) continue;

                    nCounter++;
                    pFields[nCounter].Visible = true;
                    pFields[nCounter].Caption = sID + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                }

                frmGraphDataReport frm = new frmGraphDataReport();
                if (!frm.Init("Report - Time Series - " + sParameter, pList, pFields)) return;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error); return;
            }
        }

        /// <summary>
        /// Saves the current meshes and parameter as a named MultipleAsset2D graph. After the
        /// naming dialog, an existing graph with the same name ignoring case is replaced, otherwise
        /// the new one is appended; the full list is written back, and only on a successful save
        /// does the document window add the new item or refresh its items.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            if (m_pMeshObjects == null || m_pMeshObjects.Count < 1) return;
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = Core.Info.GraphType.MultipleAsset2D;
            pGraphInfo.AssetId = "";
            pGraphInfo.MeshList = m_pMeshObjects;
            pGraphInfo.Parameter = cmbParameter.Text;
            frmCreateSavedGraph dlg = new frmCreateSavedGraph();
            if (dlg.Init(pGraphInfo))
            {
                dlg.ShowDialog();
                if (!dlg.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                var pItemList = Application.AssetService.GetInstance().GetGraphInfos();
                if (pItemList == null) pItemList = new List<GraphInfo>();
                int nIndex = pItemList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());

                bool bNew = true;
                if (nIndex >= 0)
                {
                    pItemList[nIndex] = pGraphInfo;
                    bNew = false;
                }
                else pItemList.Add(pGraphInfo);
                if (Application.AssetService.GetInstance().SaveGraphInfoToDB(pItemList))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bNew) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        /// <summary>
        /// A click on a legend item belonging to a series opens the DevExpress chart designer; 3D
        /// diagrams and clicks elsewhere are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(DevExpress.XtraCharts.XYDiagram3D)) return;
            DevExpress.XtraCharts.ChartHitInfo hitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (hitInfo == null) return;
            if (!hitInfo.InLegend) return;

            DevExpress.XtraCharts.SeriesBase series = hitInfo.Series;
            if (series == null) return;

            DevExpress.XtraCharts.Designer.ChartDesigner dlg = new DevExpress.XtraCharts.Designer.ChartDesigner(chart);
            dlg.ShowDialog();
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            DevExpress.XtraCharts.Designer.ChartDesigner dlg = new DevExpress.XtraCharts.Designer.ChartDesigner(chart);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Builds a report table for the parameter across meshes taken from the mesh layer through
        /// GetFieldValuePairs, rather than the selection-based call PopulateList uses, with no
        /// twenty-mesh limit. Each series is read with output precision 2 and keyed by mesh ID
        /// text, so a repeated ID keeps only its last series. The unit goes into the report title
        /// rather than the column headers.
        /// </summary>
        private async void ShowAllAssetReport()
        {
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            string sOutputFile = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(m_sScenario, "", true);
            if (!File.Exists(sOutputFile))
            {
                Application.ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return;
            }

            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error);
                return;
            }

            var pFeatureLayer = GetMeshLayer();
            string sIDField = "MeshID";
            var pMeshList = await AssetModule.LayerWrapper.GetFieldValuePairs(pFeatureLayer, sIDField, "Custom1");
            if (pMeshList == null || pMeshList.Count < 1) return;
            
            List<MeshObject> pSelectionFilter = new List<MeshObject>();
            foreach(var item in pMeshList)
            {
                pSelectionFilter.Add(new MeshObject() { ID = StringHandling.Str2Int(item.Key, 0), Z = StringHandling.DBObj2Dbl(item.Value) });
            }

            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return;
            }

            string sErrMessage = "";

            Dictionary<string, List<Dictionary<string, float>>> pOutputs = new Dictionary<string, List<Dictionary<string, float>>>();
            foreach (var item in pSelectionFilter)
            {
                long nMeshIndex = item.ID;
                if (nMeshIndex < 0) continue;
                List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;
                if (!TwoDModelUtl.Read2DOutputTSData(nMeshIndex, item.Z, ref rMaxDepth, ref result, ref sErrMessage, pRegInfo.FlowPrecision, 2))
                {
                    Application.ServiceModule.ShowMsg("Mesh " + nMeshIndex.ToString() + ": " + sErrMessage, MessageCategory.Error);
                    continue;
                }
                string sAssetID = item.ID.ToString();
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }
                pOutputs[sAssetID] = result;
            }
            if (pOutputs.Count < 1) return;

            string sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "", null, false);
            DataTable pTable = new DataTable();
            pTable.Columns.Add("Time", typeof(string));
            // One float column per mesh, named by its ID; row values are later stored by that
            // column name.
            for(int i = 0; i < pOutputs.Count; i++)
            {
                string sID = pOutputs.ElementAt(i).Key;
                if (string.IsNullOrEmpty(sID)) continue;
                pTable.Columns.Add(sID, typeof(float));
            }

            try
            {
                // Row count comes from the first mesh, and each other mesh is read at the same
                // step t.
                int nTotalStep = pOutputs.First().Value.Count;

                double rStepInDay = m_nTimeStep / 86400.0;
                string sTime = "";

                for (int t = 0; t < nTotalStep; t++)
                {
                    // Same row time as btnReport_Click: the first row is one step after the start.
                    double rDate = m_nStartTime + rStepInDay * (t + 1);
                    sTime = SWMMModelInfo.GetSWMMTime(rDate);
                 
                    DataRow dr = pTable.NewRow();
                    dr["Time"] = sTime;
                    for (int i = 0; i < pOutputs.Count; i++)
                    {
                        string sID = pOutputs.ElementAt(i).Key;
                        if (string.IsNullOrEmpty(sID)) continue;

                        var pOutput = pOutputs.ElementAt(i).Value;
                        if (pOutput == null) continue;
                        dr[sID] = pOutput[t][sParameter];
                    }
                    pTable.Rows.Add(dr);
                }

                frmGraphDataReport frm = new frmGraphDataReport();
                if (!frm.Init("Report - Time Series - " + sParameter + (string.IsNullOrEmpty(sUnit) ? "" : " (" +sUnit +")"), pTable, null)) return;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error); return;
            }
        }

        private void mnuReportSelected_Click(object sender, EventArgs e)
        {
            ShowAllAssetReport();
        }

        /// <summary>
        /// Rewrites X axis labels from hour values. Relative12 and Relative24 add hours/24 to the
        /// start day and format a clock time through GetSWMMTime or GetSWMM24HrTime. Otherwise
        /// short runs are converted: with five minutes or less in total, 0.0125 hours shows as 45
        /// seconds; with an hour or less, 0.5 hours shows as 30 minutes. Longer runs keep the
        /// default hour label.
        /// </summary>
        private void chart_CustomDrawAxisLabel(object sender, DevExpress.XtraCharts.CustomDrawAxisLabelEventArgs e)
        {
            DevExpress.XtraCharts.AxisBase axis = e.Item.Axis;
            if (!(axis is DevExpress.XtraCharts.AxisX)) return;
            double xValue = Convert.ToDouble(e.Item.AxisValue);
        
            if (m_nTimeLabelOption == TimeLabelOption.Relative12)
                e.Item.Text = SWMMModelInfo.GetSWMMTime(m_nStartTime + xValue / 24);
            else if (m_nTimeLabelOption == TimeLabelOption.Relative24)
                e.Item.Text = SWMMModelInfo.GetSWMM24HrTime(m_nStartTime + xValue / 24);
            else if (m_rMaxTime > 0)
            {
                if (m_rMaxTime <= (5.0 / 60.0))
                {
                    double nSecond = Math.Round(xValue * 3600);
                    e.Item.Text = nSecond.ToString();
                }
                else if (m_rMaxTime <= 1)
                {
                    double nSecond = Math.Round(xValue * 60);
                    e.Item.Text = nSecond.ToString();
                }
            }
        }
    }
}
