/*
 * Builds a chart of 2D mesh results along a traced polyline. The mesh cells the line crosses are
 * read from the mesh layer into a dictionary keyed by mesh ID and wrapped in an
 * Asset2DProfileData, which is filled with output, data points and ground points. RefreshChart
 * then draws the result, and lstAssets lists the cells. InitAsync, Create Profile Path and Reverse
 * all feed a path into RecalculateProfile. The time combo is the single driver of the time step:
 * the step and auto buttons only move its index, and its handler pushes the step into the profile
 * data, updates the water head and redraws. m_pProfileData and m_pPath are the shared state most
 * handlers check before acting.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Designer;
using DevExpress.XtraPrinting;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using ServiceModule = CyneTra.Application.ServiceModule;
using System.Collections.Generic;
using CyneTra.AssetModule;
using LayerWrapper = CyneTra.AssetModule.LayerWrapper;

namespace CyneTra.ModelModule
{
    public partial class frmAsset2DGraphProfile : Form
    {
        private Polyline m_pProfilePath = null;
        /// <summary>
        /// Starts as CFS and is replaced in InitAsync by the flow unit read from the model.
        /// </summary>
        SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        private LinkOffsets m_nLinkOffset = LinkOffsets.DepthOffset;
        /// <summary>
        /// Index into cmbTime, kept in step by cmbTime_SelectedIndexChanged and copied into the
        /// profile data each time a profile is rebuilt.
        /// </summary>
        private int m_nTimeStep = 0;
        /// <summary>
        /// Changed only through the options dialog; a change forces RefreshChart(true, ...) with
        /// the axis range captured before the dialog opened.
        /// </summary>
        private bool m_bAbsoluteValue = false;
        /// <summary>
        /// Null until a path crosses at least one mesh cell, and null again after Clear; most
        /// handlers return early while it is null.
        /// </summary>
        private Asset2DProfileData m_pProfileData;
        /// <summary>
        /// Active scenario captured in InitControlAsync and passed to ReadOutput whenever a profile
        /// is rebuilt.
        /// </summary>
        private string m_sScenario = string.Empty;
        /// <summary>
        /// True during InitAsync so that time-combo and item-check events fired by setup code do
        /// not redraw a half-built profile.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set by Stop and polled once per iteration of the auto loops, which reset it to false
        /// when they start.
        /// </summary>
        private bool m_bStop = false;
        /// <summary>
        /// Reset to empty whenever profile data is rebuilt; the max-depth button acts only when it
        /// is non-empty.
        /// </summary>
        private string m_sMaxDepthTime = string.Empty;
        private bool m_bWorstCase = false;
        /// <summary>
        /// Path of the current profile, assigned only after the search has found at least one mesh
        /// cell; Save, Map Selection and Reverse all work from it.
        /// </summary>
        private Polyline m_pPath = null;

        public frmAsset2DGraphProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when no registration info exists; otherwise records the active scenario
        /// and fills the time list. It contains no await, so it finishes synchronously.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            PopulateTimeCombo(cmbTime);

            return true;
        }

        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            AssetModule.ModelWrapper.PopulateTimeCombo(cmbTime, true);
        }

        /// <summary>
        /// The order matters. m_bInit blocks combo events while the controls are filled and the
        /// profile is built. It is cleared before the time step is selected, so that selection runs
        /// the normal time-change path and redraws at the requested step.
        /// </summary>
        public async Task<bool> InitAsync( int nTimeStep, Polyline pPolyline)
        {

            m_bInit = true;
            m_nTimeStep = nTimeStep;

            if (!await InitControlAsync()) return false;

            m_nFlowUnit = AssetModule.ModelWrapper.GetSWMMFlowUnit();

            await RecalculateProfile(pPolyline);

            m_bInit = false;

            // With 10 time entries, nTimeStep 3 selects index 3 and fires the change handler;
            // nTimeStep 12 leaves the selection as it is.
            if (!(cmbTime.Items.Count <= m_nTimeStep)) cmbTime.SelectedIndex = m_nTimeStep;

            this.Text = "2D Profile Graph";

            return true;
        }

        /// <summary>
        /// Collects the root and every node below it in depth-first pre-order. For root A with
        /// children B (which has child C) and D, the result is A, B, C, D.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> allNodes = new List<TreeNode>();
            allNodes.Add(root);

            foreach (TreeNode node in root.Nodes)
            {
                allNodes.AddRange(GetAllNodes(node));
            }

            return allNodes;
        }

        private List<NodeDataPoint> GetDatapoints(string sScenario, List<NodeDataPoint> pNodeData, int nTimeStep, bool bWorstCase)
        {
            List<NodeDataPoint> pNodeDataPoints = new List<NodeDataPoint>();

            return pNodeDataPoints;
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {

        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Maps the selected list text to a mesh feature through its MeshID field, then zooms to
        /// the feature and flashes it.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;

            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Error);
                return;
            }

            var pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null) return;
            
            var pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID",StringHandling.Str2Int(sID, 0));
            if (pFeature == null) return;

            // Zoom and flash touch the map and feature geometry, which the ArcGIS Pro SDK requires
            // to run on its queued worker thread.
            await QueuedTask.Run(() =>
            {
                AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false,0,0);
        }

        /// <summary>
        /// Captures the ground and building settings before the dialog opens so it can tell
        /// afterwards whether the dialog changed them. The current Y-axis range goes into
        /// pGraphInfo rounded to 2 decimals (12.3456 becomes 12.35). That range is applied back to
        /// the axis only when the absolute-value mode is unchanged.
        /// </summary>
        private async void GraphOptions()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            bool bShowGround = pRegInfo.ShowProfileGround;
            string sGoundLayer = pRegInfo.ElevationLayer;
            string sBuildingLayer = pRegInfo.BuildingLayer;
            double rHeight = pRegInfo.BuildingHeight;

            var diagram = (XYDiagram)chart.Diagram;
            GraphOptionInfo pGraphInfo = new GraphOptionInfo();
            if (diagram != null)
            {
                pGraphInfo.Max = (double)((XYDiagram)chart.Diagram).AxisY.WholeRange.MaxValue;
                pGraphInfo.Max = Math.Round(pGraphInfo.Max, 2);
                pGraphInfo.Min = (double)((XYDiagram)chart.Diagram).AxisY.WholeRange.MinValue;
                pGraphInfo.Min = Math.Round(pGraphInfo.Min, 2);
                pGraphInfo.Interval = (double)((XYDiagram)chart.Diagram).AxisY.WholeRange.MinValueInternal;
            }

            frmAsset2DGraphOptions frm = new frmAsset2DGraphOptions();
            if (!frm.Init(pGraphInfo,m_bAbsoluteValue,true)) return;

            frm.ShowDialog(this);
            if (!frm.m_bOK) return;

            // When no profile is loaded, the accepted options have no data to apply to, so nothing
            // further happens.
            if (m_pProfileData == null) return;

            // True when any of the four settings differs. For example, a building height of 10
            // changed to 12 counts as a change even if the other three match.
            bool bGroundChanged = !(bShowGround == pRegInfo.ShowProfileGround && sGoundLayer == pRegInfo.ElevationLayer && sBuildingLayer == pRegInfo.BuildingLayer) ||  rHeight != pRegInfo.BuildingHeight;
            if (bGroundChanged)
            {
                // Ground points are rebuilt along the current path before either redraw branch
                // below, so both branches draw fresh ground data.
                await m_pProfileData.PopulateGourndDataPointsAsync(m_pPath);
            }

            // A mode switch redraws from scratch with the old range and returns, so the dialog's
            // Max and Min are not written to the axis in this case.
            if (m_bAbsoluteValue != frm.m_bAbsoluteValue)
            {
                m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, pGraphInfo.Max, pGraphInfo.Min);
                return;
            }
            else
            {
                if (diagram != null)
                {
                    ((XYDiagram)chart.Diagram).AxisY.WholeRange.MaxValue = pGraphInfo.Max;
                    ((XYDiagram)chart.Diagram).AxisY.WholeRange.MinValue = pGraphInfo.Min;
                }

                if(bGroundChanged) RefreshChart(false, 0, 0);
            }
        }

        /// <summary>
        /// Only a right-button release opens the options dialog; other buttons are ignored.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;
            GraphOptions();
        }

        /// <summary>
        /// Setting the side margin to zero makes the Y axis end exactly at rMax and rMin, with no
        /// padding added by the chart.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            ((XYDiagram)chart.Diagram).AxisY.WholeRange.MaxValue = rMax;
            ((XYDiagram)chart.Diagram).AxisY.WholeRange.MinValue = rMin;

            ((XYDiagram)chart.Diagram).AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// Skips only consecutive repeats of the same ID. Mesh points with IDs 5, 5, 7, 5 list as
        /// 5, 7, 5.
        /// </summary>
        private void PopulateList()
        {
            lstAssets.Items.Clear();
            if (m_pProfileData == null || m_pProfileData.MeshPoints == null) return;

            string sNameOld = "";
            foreach (var curPoint in m_pProfileData.MeshPoints)
            {
                var sName = curPoint.AssetId.ToString();
                if (sName == sNameOld)
                    continue;
                lstAssets.Items.Add(sName);
                sNameOld = sName;
            }
        }

        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            // ItemCheck fires before the new check state is stored, so the redraw is posted to run
            // after the handler returns.
            this.BeginInvoke(new MethodInvoker(() => RefreshChart(false,0,0)));
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            
        }

        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            // With fewer than two time entries there is nothing to step through, and -1 means
            // nothing is selected.
            if (cmbTime.Items.Count < 2) return;
            if(cmbTime.SelectedIndex < 0 ) return;

            m_nTimeStep = cmbTime.SelectedIndex;
            if (m_pProfileData == null) return;
            m_pProfileData.TimeStep = m_nTimeStep;

            // If the water head cannot be updated for the new step, the chart and the property
            // grid keep showing the previous step.
            if (!m_pProfileData.UpdateWaterHead(false)) return;

            RefreshChart(false, 0, 0);
            // Refreshes the grid so the selected cell's properties match the new time step.
            ReadMeshProperties();
        }

        /// <summary>
        /// Steps backward on the UI thread. Each pass waits 200 ms, lowers the index (which runs
        /// the time-change handler and redraw synchronously), then pumps messages so a Stop click
        /// can set m_bStop. From index 5 it visits 4, 3, 2, 1, 0. Any exception ends the loop
        /// silently.
        /// </summary>
        private void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1 ) return;
                if (cmbTime.SelectedIndex <= 0 ) return;

                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) { break; }

                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex--;
                    System.Windows.Forms.Application.DoEvents();
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// At index 0, or with no selection (-1), there is no earlier step to move to.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1 ) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex--;
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            // With 10 entries, index 9 is the last step, so the button does nothing there.
            if (cmbTime.SelectedIndex >= (cmbTime.Items.Count - 1)) return;

            cmbTime.SelectedIndex++;
        }

        /// <summary>
        /// Forward counterpart of the auto-backward loop: it waits 200 ms per step, pumps messages
        /// after each increment, and stops at the last entry or when Stop is clicked.
        /// </summary>
        private void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                if (!(cmbTime.SelectedIndex < cmbTime.Items.Count - 1)) return;

                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop) { break; }

                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes effect only because the auto loops call DoEvents, which lets this click be handled
        /// while a loop is running.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        private void btnMaxDepthTime_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(m_sMaxDepthTime))
                cmbTime.Text = m_sMaxDepthTime;
        }

        /// <summary>
        /// Sets the profile data's step to 0 and blanks the combo text, then asks UpdateWaterHead
        /// for the worst-case heads. m_nTimeStep is left unchanged.
        /// </summary>
        private void btnWorstCase_Click(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (m_pProfileData == null) return;

            m_pProfileData.TimeStep = 0;
            cmbTime.Text = "";

            if (!m_pProfileData.UpdateWaterHead(true)) return;
            RefreshChart(false,0,0);
        }

        /// <summary>
        /// Cancels any pending live selection before starting a new line trace. A trace that
        /// returns nothing or fewer than two vertices leaves the current profile in place.
        /// </summary>
        private void btnSelectLink_Click(object sender, EventArgs e)
        {
            var pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", MessageCategory.Error);
                return;
            }

            AssetModule.AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please trace a line on the map to create 2D profile.", MessageCategory.Error);
            var pSelectLine = AssetModule.AssetModule.GetLiveSelectLine(this);
            if (pSelectLine == null) return;

            Polyline pPolyline = (Polyline)pSelectLine;
            if (pPolyline.Points == null || pPolyline.Points == null || pPolyline.Points.Count < 2) return;
            AssetModule.AssetModule.DrawLine(pPolyline);

            RecalculateProfile(pPolyline);
        }

        /// <summary>
        /// On null or empty input it returns false and keeps the previous profile data. Otherwise
        /// it replaces the profile data with a fresh object over the given cells.
        /// </summary>
        private bool PopulateProfileData(Dictionary<long, MeshObject> pMeshDict)
        {
            m_sMaxDepthTime = "";
            if (pMeshDict == null || pMeshDict.Count < 1) return false;

            Asset2DProfileData pProfileData = new Asset2DProfileData();
            pProfileData.MeshObjects = pMeshDict;
            m_pProfileData = pProfileData;
            return true;
        }

        /// <summary>
        /// m_pPath is kept, so Map Selection still uses the old path, while Save and Reverse stop
        /// at their empty-list checks.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lstAssets.Items.Clear();
            m_pProfileData = null;
            chart.Series.Clear();
        }

        /// <summary>
        /// Clears the grid first so a failed lookup never leaves another cell's properties on show.
        /// The selected ID is parsed and looked up in MeshObjects, and the unit system and
        /// precisions come from the current registration info.
        /// </summary>
        private void ReadMeshProperties()
        {
            propertyGrid1.SelectedObject = null;
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;

            if (AssetService.GetInstance() == null) return;
            var pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            bool bUSUnit = AssetModule.ModelWrapper.IsUSUnit();

            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;

            if (m_pProfileData != null && m_pProfileData.MeshObjects != null)
            {
                long nMeshID = StringHandling.Str2Int(sID, 0);
                if (m_pProfileData.MeshObjects.ContainsKey(nMeshID))
                {
                    var pObj = m_pProfileData.MeshObjects[nMeshID];
                    propertyGrid1.SelectedObject = pObj.GetMeshProperty(bUSUnit,pInfo.FlowPrecision, pInfo.OutputPrecision);
                }
            }
        }

        /// <summary>
        /// Updates the property grid synchronously, then flashes the chosen cell on the map without
        /// zooming, unlike the Zoom button.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReadMeshProperties();
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;

            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Error);
                return;
            }

            var pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null) return;

            var pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", StringHandling.Str2Int(sID, 0));
            if (pFeature == null) return;

            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        private void frmAssetSWMMGraphProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends any line trace started from this form so it does not stay active after the form
            // closes.
            AssetModule.AssetModule.CancelLiveSelect();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "PDF files (*.pdf)|*.pdf|PNG files (*.png)|*.png|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string sFilePath = saveFileDialog1.FileName;
                // FilterIndex is 1-based: 1 exports PDF scaled to the page, 2 exports PNG, and 3
                // (All files) writes nothing.
                if (saveFileDialog1.FilterIndex == 1)
                {
                    chart.OptionsPrint.SizeMode = DevExpress.XtraCharts.Printing.PrintSizeMode.Zoom;
                    chart.ExportToPdf(sFilePath, new PdfExportOptions() { ConvertImagesToJpeg = false });
                }
                else if (saveFileDialog1.FilterIndex == 2)
                    chart.ExportToImage(sFilePath, System.Drawing.Imaging.ImageFormat.Png);
            }

        }

        /// <summary>
        /// Saves the current path's vertices as a named profile graph. The dialog must confirm and
        /// provide a name, and an existing graph with the same name is overwritten.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pPath == null || m_pPath.Points == null || m_pPath.Points.Count < 2) return;
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;

            var pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Profile;
            pGraphInfo.AssetType = 8;
            pGraphInfo.AssetId = "";
            pGraphInfo.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(m_pPath);

            frmCreateSavedGraph frm = new frmCreateSavedGraph();
            if (frm.Init(pGraphInfo))
            {
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if(string.IsNullOrEmpty(pGraphInfo.Name)) return;

                var pGraphInfos = AssetService.GetInstance().GetGraphInfos();
                if (pGraphInfos == null) pGraphInfos = new List<GraphInfo>();

                // Names are compared after ToUpper, so saving "Main" replaces an existing "MAIN".
                var nIndex = pGraphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool bAdd = true;
                if (nIndex >= 0)
                {
                    pGraphInfos[nIndex] = pGraphInfo;
                    bAdd = false;
                }
                else pGraphInfos.Add(pGraphInfo);

                // The whole list is written back. The document window gets a new item only when a
                // new graph was added; otherwise its items are refreshed.
                if(AssetService.GetInstance().SaveGraphInfoToDB(pGraphInfos))
                {
                    if (DocWinData.Instance != null)
                    {
                        if(bAdd) DocWinData.Instance.AddGraphItem(pGraphInfo); 
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void btnMapSelection_Click(object sender, EventArgs e)
        {
            if (m_pPath == null) return;
            var pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null) return;

            // Adds the mesh cells that intersect the current path to the existing map selection.
            LayerWrapper.Select(pFeatureLayer, m_pPath,"", SelectionCombinationMethod.Add, SpatialRelationship.Intersects);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            // The designer edits this chart instance directly while its modal dialog is open.
            var pDesigner = new ChartDesigner(chart);
            pDesigner.ShowDialog();
        }

        /// <summary>
        /// Finds the MeshID field and the field read as elevation ("Custom1"), then collects every
        /// mesh cell that intersects the path. If either field is missing or no cell is found, it
        /// returns early and the previous profile, path and list remain.
        /// </summary>
        private async Task RecalculateProfile(Polyline pPolyline)
        {

            var pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null) return;

            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", MessageCategory.Error);
                return;
            }
            int nZFld = await LayerWrapper.FindFieldAsync(pLayer, "Custom1");
            if (nZFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh elevation field.", MessageCategory.Error);
                return;
            }

            var pRowCursor = await LayerWrapper.Search(pLayer, pPolyline, SpatialRelationship.Intersects, "");
            if (pRowCursor == null) return;

            Dictionary<long,MeshObject> pMeshDict = new Dictionary<long,MeshObject>();

            // The cursor is read on the SDK's queued thread. Cells with empty geometry are
            // skipped, and a later row with the same ID replaces the earlier one in the
            // dictionary.
            await QueuedTask.Run(() =>
            {
                while (pRowCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pRowCursor.Current;
                    var pGeom = pFeature.GetShape();
                    if (pGeom == null || pGeom.IsEmpty)
                        continue;

                    var pMesh = new MeshObject();
                    pMesh.ID = StringHandling.DBObj2Int(pFeature[nMeshIDFld]);
                    pMesh.Z = StringHandling.DBObj2Dbl(pFeature[nZFld]);
                    pMesh.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(pGeom);
                    pMeshDict[pMesh.ID] = pMesh;
                }
            });

            if (pMeshDict.Count < 1)
            {
                ServiceModule.ShowMsg("No mesh elements have been selected.", MessageCategory.Error);
                return;
            }

            if (PopulateProfileData(pMeshDict))
            {
                if (m_pProfileData == null) return;
                // The path is stored only once cells exist. The data is then loaded for the active
                // scenario and current time step before any points are built.
                m_pPath = pPolyline;
                m_pProfileData.ReadOutput(m_sScenario);
                m_pProfileData.TimeStep = m_nTimeStep;

                // If building the data points fails, the method returns before the ground points,
                // chart and list are updated.
                if (!await m_pProfileData.PopulateDataPoints(m_pPath)) return;
                await m_pProfileData.PopulateGourndDataPointsAsync(m_pPath);

                RefreshChart(false, 0, 0);
            }

            PopulateList();
        }

        /// <summary>
        /// Requires a path and a populated list. It flips the path's direction and rebuilds the
        /// profile, so the chart and the list run from the other end.
        /// </summary>
        private void btnReverse_Click(object sender, EventArgs e)
        {
            if (m_pPath == null || m_pPath.Points == null || m_pPath.Points.Count < 1) return;
            if (lstAssets.Items.Count < 1) return;
                m_pPath = GeometryEngine.Instance.ReverseOrientation(m_pPath) as Polyline;
            RecalculateProfile(m_pPath);
        }

        private async void chart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private async void lstAssets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }
    }
}
