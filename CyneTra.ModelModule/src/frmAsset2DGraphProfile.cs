/*
 * Draws a 2D flood profile along a line traced on the map. It gathers the mesh cells and 1D
 * conduits and manholes along that line and plots water, ground and pipes against distance along
 * the line. RecalculateProfile does the heavy work once per path: it queries mesh cells, builds a
 * fresh Asset2DProfileData, reads output, fills water, 1D asset and ground points, redraws and
 * refills the mesh ID list. Time-step and worst-case changes only update the water heads of that
 * existing data before RefreshChart redraws. m_bInit stops combo-driven redraws while
 * initialising, and m_bStop ends the auto-play loops. The form also acts as a workspace document
 * that can be captioned, time-synced, refreshed and persisted.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using static CyneTra.AssetModule.AssetModule;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ModelModule
{
    public partial class frmAsset2DGraphProfile : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable, IGraphWorkspaceTimeStepAware
    {
        /// <summary>
        /// Only builds the controls; no profile data exists until InitAsync or InitEmptyAsync has
        /// run.
        /// </summary>
        public frmAsset2DGraphProfile()
        {
            InitializeComponent();
        }
        Form IGraphWorkspaceDocument.WorkspaceForm => this;
        /// <summary>
        /// Joins "2D Profile" with either "Worst Case" or the shown time text and drops blank
        /// parts, so with an empty time text the caption is just "2D Profile".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption =>
            string.Join(" — ", new[] { "2D Profile", m_bWorstCase ? "Worst Case" : cmbTime.Text }
                .Where(value => !string.IsNullOrWhiteSpace(value)));
        /// <summary>
        /// The tooltip repeats the caption, so both change together whenever
        /// WorkspacePresentationChanged is raised.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;
        /// <summary>
        /// Raised after initialising, refreshing, changing the time step or switching to worst
        /// case, so the host can re-read the caption.
        /// </summary>
        public event EventHandler WorkspacePresentationChanged;
        /// <summary>
        /// Hides the left panel and top toolbar, leaving only the chart. PerformLayout lets the
        /// docked chart take up the freed space at once.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }
        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();
        /// <summary>
        /// Ignored in worst case and for indexes outside the combo, e.g. 10 with ten items. When
        /// the index is already selected, assigning it would not raise SelectedIndexChanged, so the
        /// handler is called directly to force the redraw.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            if (m_bWorstCase || timeStep < 0 || timeStep >= cmbTime.Items.Count) return;
            if (cmbTime.SelectedIndex != timeStep) cmbTime.SelectedIndex = timeStep;
            else cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }
        /// <summary>
        /// Ends any running auto-play loop and gives up the map line selection if this form holds
        /// it.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
            m_bStop = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
        }
        /// <summary>
        /// Needs a computed path. It stops auto-play and rebuilds the profile for the same path at
        /// the model's active time step. Because no GraphInfo is passed, InitAsync keeps the
        /// current options. Failure throws, so the caller sees it.
        /// </summary>
        async Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            if (m_pPath == null) throw new InvalidOperationException("The 2D profile has no path.");
            m_bStop = true;
            if (!await InitAsync(AssetModule.ModelWrapper.GetActiveTimeStep(), m_pPath))
                throw new InvalidOperationException("The 2D profile could not be refreshed.");
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Stores only the path vertices and options; a form without a path captures null Points.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo() => new GraphInfo
        {
            GraphType = GraphType.Profile2D,
            AssetType = AssetType.Conduit,
            Points = m_pPath == null ? null : GISTools.GetVertixPoints(m_pPath),
            Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions)
        };
        private ArcGIS.Core.Geometry.Polyline m_pProfilePath = null;
        private CyneTra.Core.SWMM.SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.USUnit_L;
        private LinkOffsets m_nLinkOffset = LinkOffsets.DepthOffset;

        /// <summary>
        /// Zero-based index shared by the time combo and the per-step output lists;
        /// UpdateManholeWaterElevation clamps it to the last output entry.
        /// </summary>
        private int m_nTimeStep = 0;

        /// <summary>
        /// True plots water elevation (the Head member) and titles the axis Elevation; false plots
        /// the Depth member.
        /// </summary>
        private bool m_bAbsoluteValue = false;
        /// <summary>
        /// Read in InitControlAsync; used for reading output and for locating the model output
        /// file.
        /// </summary>
        private string m_sScenario = "";

        /// <summary>
        /// Rebuilt for each new path by PopulateProfileData; null means there is nothing to draw,
        /// and btnClear_Click resets it to null.
        /// </summary>
        private Asset2DProfileData m_pProfileData;
        /// <summary>
        /// True only for the duration of InitAsync and InitEmptyAsync, so the time combo assignment
        /// made there does not trigger a redraw of its own.
        /// </summary>
        private bool m_bInit = false;
        private GraphOptionInfo m_pGraphOptions;
        /// <summary>
        /// Cleared when an auto-play loop starts; set by Stop, by closing and by refresh; the loops
        /// check it before each step.
        /// </summary>
        private bool m_bStop = false;
        private string m_sMaxDepthTime = "";
        /// <summary>
        /// Set only after a successful worst-case update and cleared when a time is picked; it
        /// drives the caption and makes SetWorkspaceTimeStep ignore requests.
        /// </summary>
        private bool m_bWorstCase = false;
        /// <summary>
        /// The line the current profile was computed for. Save, reverse, map selection, capture and
        /// refresh all work from it.
        /// </summary>
        private ArcGIS.Core.Geometry.Polyline m_pPath = null;
        /// <summary>
        /// Returns false without registry info. Default options are created only if none exist yet.
        /// It also refreshes the scenario and refills the time combo, so the combo items exist
        /// before any index is selected.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            AssetRegInfo pAssetReginfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            if (m_pGraphOptions == null)
                m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);
            m_sScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            PopulateTimeCombo(cmbTime);
            return true;
        }

        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
        }

        /// <summary>
        /// Order matters: options first, then the combo is filled, then the flow unit is read, the
        /// profile is computed and the time step is selected. The finally block clears m_bInit even
        /// on a false return or an exception. It returns false when the registry, mesh layer, mesh
        /// fields, mesh cells or data points are missing.
        /// </summary>
        public async Task<bool> InitAsync(int nTimeStep, ArcGIS.Core.Geometry.Polyline pPolyline, GraphInfo pGraphInfo = null)
        {
            m_bInit = true;
            try
            {
                // Options are restored when none exist yet or when pGraphInfo brings its own. A
                // refresh passes no GraphInfo, so edited options survive it.
                if (m_pGraphOptions == null || pGraphInfo?.Options != null)
                    m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, CyneTra.Application.AssetService.GetInstance().AssetRegInfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_nTimeStep = nTimeStep;
                if (!await InitControlAsync()) return false;

                m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

                if (!await RecalculateProfile(pPolyline))
                    return false;

                // A stored step beyond the list, e.g. 12 with ten entries, leaves the combo
                // selection as it is.
                if (m_nTimeStep >= 0 && cmbTime.Items.Count > m_nTimeStep)
                    cmbTime.SelectedIndex = m_nTimeStep;

                this.Text = "2D Profile Graph";
                WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Prepares a blank profile. Options are always restored from pGraphInfo, the combo is set
        /// to the model's active step, and any path, data, list entries and series are discarded;
        /// the user then traces a line with btnSelectLink.
        /// </summary>
        public async Task<bool> InitEmptyAsync(GraphInfo pGraphInfo = null)
        {
            m_bInit = true;
            try
            {
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, CyneTra.Application.AssetService.GetInstance().AssetRegInfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_nTimeStep = ModelWrapper.GetActiveTimeStep();
                if (!await InitControlAsync()) return false;
                if (m_nTimeStep >= 0 && m_nTimeStep < cmbTime.Items.Count) cmbTime.SelectedIndex = m_nTimeStep;
                m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                m_pPath = null; m_pProfileData = null;
                lstAssets.Items.Clear(); chart.Series.Clear();
                Text = "2D Profile Graph";
                WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Depth-first, parent before children. For a root A with children B (which has child C)
        /// and D, it returns A, B, C, D.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            var result = new List<TreeNode>();
            result.Add(root);

            foreach (TreeNode child in root.Nodes)
            {
                result.AddRange(GetAllNodes(child));
            }

            return result;
        }
        private List<NodeDataPoint> GetDatapoints(string sScenario, List<NodeDataPoint> pNodeData, int nTimeStep, bool bWorstCase)
        {
            return new List<NodeDataPoint>();
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {

        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Treats the selected list entry as a mesh ID and looks up the cell by its MeshID field.
        /// It then zooms to the cell and flashes it. It returns silently when nothing is selected,
        /// the layer is missing or no cell matches.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                Application.ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Warning);
                return;
            }
            FeatureLayer pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null)
                return;
            Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", sID.Str2Int());
            if (pFeature == null) return;
            // Shape access and map view calls run inside QueuedTask.Run, the ArcGIS Pro worker
            // that such calls require.
            await QueuedTask.Run(() =>
            {
                ZoomToGeometry(pFeature.GetShape());
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());

            });
        }

        /// <summary>
        /// Redraws with an automatic range so the zero-level setting takes effect.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Keeps a copy of the old options to detect changes and captures the chart's current state
        /// into pGraphInfo for the dialog. After OK, a copy of pGraphInfo becomes the options.
        /// Ground-related changes reload the ground points. A toggled absolute mode redraws with
        /// the dialog's range. Otherwise the range goes straight onto the axis, with a redraw only
        /// when ground or 1D visibility changed.
        /// </summary>
        private async void GraphOptions()
        {
            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            var previousOptions = m_pGraphOptions.Copy();
            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            GraphOptionInfo pGraphInfo = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, false);
            frmAsset2DGraphOptions frm = new frmAsset2DGraphOptions();
            if (frm.Init(pGraphInfo, m_bAbsoluteValue, true) == false) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;
            m_pGraphOptions = pGraphInfo.Copy();
            // Without profile data the new options are kept but nothing needs reloading or
            // redrawing.
            if (m_pProfileData == null) return;
            m_pProfileData.Options = m_pGraphOptions;
            // Any of these four settings changes the ground line, e.g. picking another elevation
            // layer, so the ground points are rebuilt along m_pPath.
            bool bGroundChanged = previousOptions.ShowProfileGround != m_pGraphOptions.ShowProfileGround ||
                previousOptions.ElevationLayer != m_pGraphOptions.ElevationLayer ||
                previousOptions.BuildingLayer != m_pGraphOptions.BuildingLayer ||
                previousOptions.BuildingHeight != m_pGraphOptions.BuildingHeight;
            if (bGroundChanged)
            {
                await m_pProfileData.PopulateGourndDataPointsAsync(m_pPath);
            }
            bool b1DChanged = previousOptions.ShowProfile1D != m_pGraphOptions.ShowProfile1D;

            // Switching between depth and elevation changes the value member of the water series,
            // so the series are rebuilt with the dialog's range.
            if (m_bAbsoluteValue != frm.m_bAbsoluteValue)
            {
                m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, pGraphInfo.Max, pGraphInfo.Min);
            }
            else
            {
                // The range is set on the existing axis without rebuilding series.
                if (pXYDiag != null)
                {
                    pXYDiag.AxisY.WholeRange.MaxValue = pGraphInfo.Max;
                    pXYDiag.AxisY.WholeRange.MinValue = pGraphInfo.Min;
                }
                if (bGroundChanged || b1DChanged) RefreshChart(false, 0, 0);
            }
        }

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a right-button release opens the options dialog.
            if (e.Button != MouseButtons.Right) return;
            GraphOptions();
        }

        /// <summary>
        /// Draws the profile of the current time step: the 2D water along the path (its head, or
        /// its depth when values are relative), the ground when the options show it, and the 1D
        /// conduits and manholes the path crosses when the options show 1D. The range given is
        /// applied to the value axis; otherwise the axis fits the data.
        /// </summary>
        private void RefreshChart(bool bSetRange, double rMax, double rMin)
        {
            // Series are cleared first so each call rebuilds the chart from scratch. With no mesh
            // points the chart stays empty and the axes are left untouched.
            chart.Series.Clear();
            if (m_pProfileData == null || m_pProfileData.MeshPoints == null || m_pProfileData.MeshPoints.Count < 1) return;

            // Ground is added only when the option is on and ground points exist.
            if (m_pGraphOptions?.ShowProfileGround == true && m_pProfileData.GroundPoints != null && m_pProfileData.GroundPoints.Count > 0)
                AddProfileSeries("Ground", m_pProfileData.GroundPoints, "Elevation", System.Drawing.Color.SaddleBrown);

            // The same mesh point list is plotted through the Head member in absolute mode and the
            // Depth member otherwise.
            AddProfileSeries(m_bAbsoluteValue ? "2D Water Elevation" : "2D Water Depth", m_pProfileData.MeshPoints,
                m_bAbsoluteValue ? "Head" : "Depth", System.Drawing.Color.Blue);

            // All three 1D lines read the same conduit point list through different members. Each
            // conduit contributes two points, at its marker start and end distances.
            if (m_pGraphOptions?.ShowProfile1D == true && m_pProfileData.ConduitPoints != null && m_pProfileData.ConduitPoints.Count > 0)
            {
                AddProfileSeries("Conduit Bottom", m_pProfileData.ConduitPoints, "ConduitLowerElevation", System.Drawing.Color.Black);
                AddProfileSeries("Conduit Top", m_pProfileData.ConduitPoints, "ConduitUpperElevation", System.Drawing.Color.Black);
                AddProfileSeries("1D Water Elevation", m_pProfileData.ConduitPoints, "ConduitWaterElevation", System.Drawing.Color.DodgerBlue);
                if (m_pProfileData.ManholePoints != null && m_pProfileData.ManholePoints.Count > 0)
                {
                    // Manholes are drawn as single points labelled with their AssetId through the
                    // label text pattern.
                    Series pManholes = AddProfileSeries("Manhole", m_pProfileData.ManholePoints, "WaterElevation", System.Drawing.Color.DarkGreen, ViewType.Point);
                    pManholes.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                    pManholes.Label.TextPattern = "{AssetId}";
                }
            }

            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null) return;
            pXYDiag.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiag.AxisX.Title.Text = "Distance (Map Units)";
            pXYDiag.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiag.AxisY.Title.Text = m_bAbsoluteValue ? "Elevation" : "Depth";
            pXYDiag.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            // A requested range is fixed with no side margins; otherwise the axis scales itself to
            // the data.
            if (bSetRange)
                SetMaxMinRange(rMax, rMin);
            else
                pXYDiag.AxisY.WholeRange.Auto = true;
        }

        /// <summary>
        /// Binds one list as the data source, with the numeric Distance member on the X axis and
        /// one named member as the value. It returns the series so callers can add labels.
        /// </summary>
        private Series AddProfileSeries(string sName, object pDataSource, string sValueMember, System.Drawing.Color pColor, ViewType nViewType = ViewType.Line)
        {
            Series pSeries = new Series(sName, nViewType);
            pSeries.DataSource = pDataSource;
            chart.Series.Add(pSeries);
            pSeries.ArgumentScaleType = ScaleType.Numerical;
            pSeries.ArgumentDataMember = "Distance";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { sValueMember });
            pSeries.View.Color = pColor;
            return pSeries;
        }

        /// <summary>
        /// Fixes both bounds and removes side margins so the axis ends exactly at them, e.g. max 12
        /// and min 2 show 2 to 12 with no padding.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null)
                return;
            pXYDiag.AxisY.WholeRange.MaxValue = rMax;
            pXYDiag.AxisY.WholeRange.MinValue = rMin;
            pXYDiag.AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// Lists mesh IDs in path order and drops only consecutive repeats, so mesh points with IDs
        /// 5, 5, 7, 5 give the entries 5, 7, 5.
        /// </summary>
        private void PopulateList()
        {
            lstAssets.Items.Clear();

            if (m_pProfileData == null
                || m_pProfileData.MeshPoints == null)
                return;

            string sLastID = "";
            foreach (MeshDataPoint pData in m_pProfileData.MeshPoints)
            {
                string sID = pData.AssetId.ToString();
                if (sID == sLastID) continue;
                lstAssets.Items.Add(sID);
                sLastID = sID;
            }
        }

        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            this.BeginInvoke((MethodInvoker)(() => RefreshChart(false, 0, 0)));
        }

        private void btnReport_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Ignored during initialisation, with fewer than two time entries or with no selection.
        /// The chosen step is stored even without profile data, so the next RecalculateProfile uses
        /// it. If the water-head update fails, nothing is redrawn. Otherwise manholes, chart and
        /// the selected mesh cell's properties follow, and the caption is refreshed.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;
            m_bWorstCase = false;
            m_nTimeStep = cmbTime.SelectedIndex;
            if (m_pProfileData == null)
                return;
            // The step is set on the data before UpdateWaterHead, which reads it.
            m_pProfileData.TimeStep = m_nTimeStep;
            if (m_pProfileData.UpdateWaterHead(false) == false)
                return;
            UpdateManholeWaterElevation(false);
            RefreshChart(false, 0, 0);
            ReadMeshProperties();
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Steps back one entry every 200 ms on the UI thread. Each decrement fires the index
        /// handler, which redraws. DoEvents lets a Stop click or closing set m_bStop between steps.
        /// From index 5 it takes five steps to reach 0. Exceptions end the loop silently.
        /// </summary>
        private void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                if (cmbTime.SelectedIndex <= 0) return;

                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop)
                    {
                        break;
                    }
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
        /// Moves one step back; does nothing at the first entry. The index handler does the redraw.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex--;
        }

        /// <summary>
        /// Moves one step forward; does nothing at the last entry.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex++;
        }

        /// <summary>
        /// Mirror of the backward loop, stepping up to the last entry every 200 ms until stopped.
        /// </summary>
        private void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;

                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop)
                    {
                        break;
                    }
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
        /// Auto-play loops see the flag at their next iteration, so at most one more step may
        /// already be under way.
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
        /// Needs at least two time entries and existing data. It sets the data's step to 0 and
        /// clears the combo text before switching the water heads to their worst case; worst-case
        /// mode is recorded only if that update succeeds. If clearing the text clears the
        /// selection, the index handler stops at its negative-index check.
        /// </summary>
        private void btnWorstCase_Click(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (m_pProfileData == null)
                return;
            m_pProfileData.TimeStep = 0;
            cmbTime.Text = "";
            if (m_pProfileData.UpdateWaterHead(true) == false)
                return;
            UpdateManholeWaterElevation(true);
            m_bWorstCase = true;
            RefreshChart(false, 0, 0);
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Needs the mesh layer and exclusive use of the selection coordinator, so only one graph
        /// traces at a time. The lock is released in finally even if tracing throws. A cancelled
        /// trace or a line with fewer than two points ends the action. The line is drawn on the map
        /// and the profile is recomputed.
        /// </summary>
        private async void btnSelectLink_Click(object sender, EventArgs e)
        {
            FeatureLayer pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not locate mesh layer.", MessageCategory.Warning);
                return;
            }
            GraphSelectionCoordinator selection = GraphWorkspaceService.SelectionCoordinator;
            if (!selection.TryAcquire(this))
            {
                Application.ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.", MessageCategory.Warning);
                return;
            }
            Application.ServiceModule.ShowMsg("Please trace a line on the map to create 2D profile.", MessageCategory.Warning);
            object pGeometry;
            try { pGeometry = await GraphWorkspaceService.SelectLineWithWorkspaceHiddenAsync(this); }
            finally { selection.Release(this); }
            if (pGeometry == null)
                return;
            // The traced geometry is cast to a polyline; a geometry of another type would throw an
            // InvalidCastException here.
            ArcGIS.Core.Geometry.Polyline pPolyline = (ArcGIS.Core.Geometry.Polyline)pGeometry;
            if (pPolyline.Points == null) return;
            if (pPolyline.Points.Count < 2) return;
            CyneTra.AssetModule.AssetModule.DrawLine(pPolyline);
            await RecalculateProfile(pPolyline);
        }

        /// <summary>
        /// Replaces m_pProfileData only when at least one mesh cell was found; on an empty or null
        /// dictionary the old data stays and false is returned.
        /// </summary>
        private bool PopulateProfileData(Dictionary<long, CyneTra.Core.Info.MeshObject> pMeshDict)
        {
            m_sMaxDepthTime = "";
            if (pMeshDict == null || pMeshDict.Count < 1)
                return false;
            Asset2DProfileData pProfileData = new Asset2DProfileData();
            pProfileData.MeshObjects = pMeshDict;
            pProfileData.Options = m_pGraphOptions;
            m_pProfileData = pProfileData;
            return true;
        }

        /// <summary>
        /// Only the list, data and series are cleared. m_pPath is kept, so refresh and map
        /// selection still use the old line, while Save and Reverse stop at their empty-list check.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lstAssets.Items.Clear();
            m_pProfileData = null;
            chart.Series.Clear();
        }

        /// <summary>
        /// Clears the grid first so a stale cell never stays on show. It then looks up the selected
        /// ID among the profile's mesh objects and shows its properties in the model's units and
        /// precisions.
        /// </summary>
        private void ReadMeshProperties()
        {
            propertyGrid1.SelectedObject = null;
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            bool bUSUnit = ModelWrapper.IsUSUnit();
            string sMeshID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sMeshID))
                return;

            if (m_pProfileData != null && m_pProfileData.MeshObjects != null)
            {
                long nMeshID = sMeshID.Str2Int();
                if (m_pProfileData.MeshObjects.ContainsKey(nMeshID))
                {
                    CyneTra.Core.Info.MeshObject pMeshInfo = m_pProfileData.MeshObjects[nMeshID];
                    propertyGrid1.SelectedObject = pMeshInfo.GetMeshProperty(bUSUnit, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision);
                }
            }
        }

        /// <summary>
        /// Shows the cell's properties and flashes it on the map without zooming, unlike the Zoom
        /// button.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReadMeshProperties();

            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                Application.ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Warning);
                return;
            }
            FeatureLayer pFeatureLayer = TwoDModelUtl.GetMeshLayer();
            if (pFeatureLayer == null)
                return;
            Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", sID.Str2Int());
            if (pFeature == null) return;
            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Same clean-up as closing the workspace tab: stop auto-play and release any map selection
        /// this form owns.
        /// </summary>
        private void frmAssetSWMMGraphProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_bStop = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
        }

        /// <summary>
        /// Filter 1 writes a PDF scaled to fit the page, with images not recompressed to JPEG.
        /// Filter 2 writes a PNG. Picking "All files" writes nothing.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "PDF files (*.pdf)|*.pdf|PNG files (*.png)|*.png|All files (*.*)|*.*";
            saveFile.FilterIndex = 1;
            saveFile.RestoreDirectory = true;

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                string sFileName = saveFile.FileName;
                if (saveFile.FilterIndex == 1)
                {
                    chart.OptionsPrint.SizeMode = DevExpress.XtraCharts.Printing.PrintSizeMode.Zoom;
                    chart.ExportToPdf(sFileName,
                        new DevExpress.XtraPrinting.PdfExportOptions() { ConvertImagesToJpeg = false });
                }
                else if (saveFile.FilterIndex == 2)
                {
                    chart.ExportToImage(sFileName, DevExpress.Drawing.DXImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Needs a path of at least two vertices and a non-empty mesh list. Path, options and chart
        /// layout are stored. Names match case-insensitively, so saving "profile a" replaces an
        /// existing "Profile A". The whole list is written back, and the document window is updated
        /// only after a successful save.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pPath == null || m_pPath.Points == null)
                return;
            if (m_pPath.Points.Count < 2) return;
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;

            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Profile2D;
            pGraphInfo.AssetType = AssetType.Conduit;
            pGraphInfo.AssetId = "";
            pGraphInfo.Points = GISTools.GetVertixPoints(m_pPath);
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);
            frmCreateSavedGraph frm = new frmCreateSavedGraph();
            if (frm.Init(pGraphInfo) == true)
            {
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                List<GraphInfo> pInfoes = Application.AssetService.GetInstance().GetGraphInfos();
                if (pInfoes == null) pInfoes = new List<GraphInfo>();
                int ix = pInfoes.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool bNew = true;
                if (ix >= 0)
                {
                    pInfoes[ix] = pGraphInfo;
                    bNew = false;
                }
                else pInfoes.Add(pGraphInfo);
                if (Application.AssetService.GetInstance().SaveGraphInfoToDB(pInfoes) == true)
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bNew) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void btnMapSelection_Click(object sender, EventArgs e)
        {
            if (m_pPath == null) return;
            FeatureLayer pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null)
                return;

            LayerWrapper.Select(pLayer, m_pPath, "");
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }
        /// <summary>
        /// Reads every mesh cell the line intersects, using the MeshID field and the Custom1 field,
        /// which is read as cell elevation. Cells with empty shapes are skipped, and a repeated ID
        /// keeps the last cell read. Profile data, output, water points, 1D assets, manhole levels
        /// and ground then follow in that order, and the list is filled last. It returns false on
        /// any missing layer, field, cell or data.
        /// </summary>
        private async Task<bool> RecalculateProfile(ArcGIS.Core.Geometry.Polyline pPolyline)
        {
            FeatureLayer pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null)
                return false;
            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                Application.ServiceModule.ShowMsg("Could not find mesh ID field.", MessageCategory.Warning);
                return false;
            }
            int nZFld = await LayerWrapper.FindFieldAsync(pLayer, "Custom1");
            if (nZFld < 0)
            {
                Application.ServiceModule.ShowMsg("Could not find mesh elevation field.", MessageCategory.Warning);
                return false;
            }
            RowCursor pRowCursor = await LayerWrapper.Search(pLayer, pPolyline, SpatialRelationship.Intersects, "");
            if (pRowCursor == null)
                return false;
            Dictionary<long, CyneTra.Core.Info.MeshObject> pMeshDict = new Dictionary<long, CyneTra.Core.Info.MeshObject>();
            Geometry pSelectedMeshGeometry = null;
            await QueuedTask.Run(() =>
            {
                List<Geometry> pMeshGeometries = new List<Geometry>();
                while (pRowCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pRowCursor.Current;
                    Geometry pGeometry = pFeature.GetShape();
                    if (pGeometry == null || pGeometry.IsEmpty) continue;
                    CyneTra.Core.Info.MeshObject pMeshObject = new CyneTra.Core.Info.MeshObject();
                    pMeshObject.ID = pFeature[nMeshIDFld].DBObj2Int();
                    pMeshObject.Z = pFeature[nZFld].DBObj2Dbl();
                    pMeshObject.Points = GISTools.GetVertixPoints(pGeometry);
                    pMeshDict[pMeshObject.ID] = pMeshObject;
                    pMeshGeometries.Add(pGeometry);
                }
                // The 1D search area is the traced line buffered 3 map units on each side, not the
                // mesh cells themselves. It is built only when at least one cell was read.
                if (pMeshGeometries.Count > 0)
                    pSelectedMeshGeometry = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(
                        pPolyline, 3);
            });
            if (pMeshDict.Count < 1)
            {
                Application.ServiceModule.ShowMsg("No mesh elements have been selected.", MessageCategory.Warning);
                return false;
            }
            else if (PopulateProfileData(pMeshDict))
            {
                if (m_pProfileData == null)
                    return false;
                // The path is recorded before data points are populated, so later calls work from
                // this line.
                m_pPath = pPolyline;
                m_pProfileData.ReadOutput(m_sScenario);
                m_pProfileData.TimeStep = m_nTimeStep;
                if (!await m_pProfileData.PopulateDataPoints(m_pPath))
                    return false;
                // In worst case the rebuilt water heads are switched to worst case as well. If
                // that update fails, the mode is left.
                if (m_bWorstCase)
                    m_bWorstCase = m_pProfileData.UpdateWaterHead(true);
                // Must run before UpdateManholeWaterElevation, which needs the ManholePoints and
                // ManholeOutputs created here.
                await PopulateIntersectingAssets(pSelectedMeshGeometry, m_pPath);
                UpdateManholeWaterElevation(m_bWorstCase);
                await m_pProfileData.PopulateGourndDataPointsAsync(m_pPath);
                RefreshChart(false, 0, 0);
            }
            else return false;
            PopulateList();
            return true;
        }

        /// <summary>
        /// Returns an empty set, never null, when the layer, geometry, field name or field is
        /// missing. IDs compare case-insensitively; a null or DBNull value converts to an empty
        /// string and is skipped. The cursor is disposed on the worker thread.
        /// </summary>
        private async Task<HashSet<string>> GetIntersectingAssetIds(FeatureLayer pLayer, Geometry pGeometry, string sIDField)
        {
            HashSet<string> pIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (pLayer == null || pGeometry == null || string.IsNullOrEmpty(sIDField)) return pIDs;
            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
            if (nIDField < 0) return pIDs;
            RowCursor pCursor = await LayerWrapper.Search(pLayer, pGeometry, "", SpatialRelationship.Intersects);
            if (pCursor == null) return pIDs;
            await QueuedTask.Run(() =>
            {
                using (pCursor)
                {
                    while (pCursor.MoveNext())
                    {
                        string sID = Convert.ToString(pCursor.Current[nIDField]);
                        if (!string.IsNullOrEmpty(sID)) pIDs.Add(sID);
                    }
                }
            });
            return pIDs;
        }

        /// <summary>
        /// Projects the point onto the line without extending it and returns its distance from the
        /// start in map units. On a line from (0,0) to (100,0), the point (40,7) gives 40 and
        /// (-5,0) gives 0.
        /// </summary>
        private double GetDistanceAlongProfile(ArcGIS.Core.Geometry.Polyline pProfile, double rX, double rY)
        {
            double rDistanceAlongCurve, rDistanceFromCurve;
            LeftOrRightSide nSide;
            MapPoint pPoint = MapPointBuilderEx.CreateMapPoint(rX, rY, pProfile.SpatialReference);
            GeometryEngine.Instance.QueryPointAndDistance(pProfile, SegmentExtensionType.NoExtension, pPoint,
                AsRatioOrLength.AsLength, out rDistanceAlongCurve, out rDistanceFromCurve, out nSide);
            return rDistanceAlongCurve;
        }

        /// <summary>
        /// Each manhole first falls back to its invert. Output cached for the path is preferred
        /// over the junction's own. Worst case takes the largest Depth over all steps; otherwise
        /// the step is clamped, e.g. step 30 with 24 entries uses entry 23. Negative depth counts
        /// as 0 and the level is capped at ground. With invert 10 and ground 13, depth 1.2 gives
        /// 11.2 and depth 4.5 gives 13.
        /// </summary>
        private void UpdateManholeWaterElevation(bool bWorstCase)
        {
            if (m_pProfileData == null || m_pProfileData.ManholePoints == null) return;
            SWMMModelInfo pModel = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModel == null || pModel.Junctions == null) return;
            // Junctions are keyed by AssetId ignoring case; when several share an ID the first one
            // wins.
            Dictionary<string, Junction> junctions = pModel.Junctions
                .Where(p => !string.IsNullOrEmpty(p.AssetId))
                .GroupBy(p => p.AssetId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);
            foreach (NodeDataPoint point in m_pProfileData.ManholePoints)
            {
                point.WaterElevation = point.InvertElevation;
                if (!junctions.TryGetValue(point.AssetId, out Junction junction)) continue;
                List<Dictionary<string, float>> output = junction.Output;
                if (m_pProfileData.ManholeOutputs != null && m_pProfileData.ManholeOutputs.TryGetValue(point.AssetId, out var cachedOutput)) output = cachedOutput;
                if (output == null || output.Count < 1) continue;
                double depth;
                if (bWorstCase) depth = output.Where(p => p.ContainsKey("Depth")).Select(p => Convert.ToDouble(p["Depth"])).DefaultIfEmpty(0).Max();
                else
                {
                    int index = Math.Min(m_nTimeStep, output.Count - 1);
                    if (index < 0 || !output[index].ContainsKey("Depth")) continue;
                    depth = output[index]["Depth"];
                }
                point.WaterElevation = Math.Min(point.GroundElevation, point.InvertElevation + Math.Max(0, depth));
            }
        }

        /// <summary>
        /// Collects conduit and manhole IDs from GIS layers that touch the buffer and adds model
        /// junctions and conduits lying in it. It turns each conduit into a short marker of bed and
        /// crown elevation at its crossing distance. It also turns each manhole into a node point
        /// and caches its output for later time-step updates. All lists are recreated, so the
        /// previous path's assets never carry over.
        /// </summary>
        private async Task PopulateIntersectingAssets(Geometry pSelectedMeshGeometry, ArcGIS.Core.Geometry.Polyline pProfile)
        {
            if (m_pProfileData == null || pSelectedMeshGeometry == null || pProfile == null) return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            SWMMModelInfo pModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pRegInfo == null || pModel == null) return;
            LayerMappingInfo conduitMapping = pRegInfo.LayerMappingInfo(AssetType.Conduit);
            LayerMappingInfo manholeMapping = pRegInfo.LayerMappingInfo(AssetType.Manhole);
            HashSet<string> pConduitIDs = await GetIntersectingAssetIds(GetAssetLayer(AssetType.Conduit), pSelectedMeshGeometry, conduitMapping.IDField);
            HashSet<string> pManholeIDs = await GetIntersectingAssetIds(GetAssetLayer(AssetType.Manhole), pSelectedMeshGeometry, manholeMapping.IDField);
            m_pProfileData.ConduitPoints = new List<LinkDataPoint>();
            m_pProfileData.ConduitLabelPoints = new List<ProfileAssetLabelPoint>();
            m_pProfileData.ManholePoints = new List<NodeDataPoint>();
            m_pProfileData.ManholeOutputs = new Dictionary<string, List<Dictionary<string, float>>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, Junction> junctionsByAssetId = pModel.Junctions == null
                ? new Dictionary<string, Junction>(StringComparer.OrdinalIgnoreCase)
                : pModel.Junctions.Where(p => !string.IsNullOrEmpty(p.AssetId))
                .GroupBy(p => p.AssetId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);
            foreach (Junction pJunction in junctionsByAssetId.Values)
            {
                // Model junction X and Y are taken as coordinates in the buffer's spatial
                // reference.
                MapPoint pMapPoint = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y, pSelectedMeshGeometry.SpatialReference);
                if (GeometryEngine.Instance.Intersects(pSelectedMeshGeometry, pMapPoint)) pManholeIDs.Add(pJunction.AssetId);
            }
            if (pModel.Conduits != null)
            {
                foreach (Conduit pConduit in pModel.Conduits)
                {
                    List<MapPoint> vertices = new List<MapPoint>();
                    if (pConduit.Points != null)
                        foreach (Vertix vertix in pConduit.Points) vertices.Add(MapPointBuilderEx.CreateMapPoint(vertix.X, vertix.Y, pSelectedMeshGeometry.SpatialReference));
                    // A conduit without its own vertices falls back to the straight line between
                    // its end junctions.
                    if (vertices.Count < 2 && junctionsByAssetId.TryGetValue(pConduit.FromNodeId, out Junction pStart) && junctionsByAssetId.TryGetValue(pConduit.ToNodeId, out Junction pEnd))
                    {
                        vertices.Clear();
                        vertices.Add(MapPointBuilderEx.CreateMapPoint(pStart.X, pStart.Y, pSelectedMeshGeometry.SpatialReference));
                        vertices.Add(MapPointBuilderEx.CreateMapPoint(pEnd.X, pEnd.Y, pSelectedMeshGeometry.SpatialReference));
                    }
                    if (vertices.Count < 2) continue;
                    ArcGIS.Core.Geometry.Polyline pConduitPath = PolylineBuilderEx.CreatePolyline(vertices);
                    if (GeometryEngine.Instance.Intersects(pSelectedMeshGeometry, pConduitPath)) pConduitIDs.Add(pConduit.AssetId);
                }
            }
            if (pModel.Conduits != null)
                foreach (Conduit pConduit in pModel.Conduits.Where(p => pConduitIDs.Contains(p.AssetId)))
                {
                    // Conduits whose end junctions are unknown are skipped. When any manhole was
                    // found, a conduit must touch at least one of them; with no manholes at all,
                    // every selected conduit is kept.
                    if (!junctionsByAssetId.TryGetValue(pConduit.FromNodeId, out Junction pStart) || !junctionsByAssetId.TryGetValue(pConduit.ToNodeId, out Junction pEnd)) continue;
                    bool bAnchorStart = pManholeIDs.Contains(pConduit.FromNodeId), bAnchorEnd = pManholeIDs.Contains(pConduit.ToNodeId);
                    if (pManholeIDs.Count > 0 && !bAnchorStart && !bAnchorEnd) continue;
                    List<MapPoint> vertices = new List<MapPoint>();
                    if (pConduit.Points != null)
                        foreach (Vertix vertix in pConduit.Points)
                            vertices.Add(MapPointBuilderEx.CreateMapPoint(vertix.X, vertix.Y, pProfile.SpatialReference));
                    if (vertices.Count < 2)
                    {
                        vertices.Clear();
                        vertices.Add(MapPointBuilderEx.CreateMapPoint(pStart.X, pStart.Y, pProfile.SpatialReference));
                        vertices.Add(MapPointBuilderEx.CreateMapPoint(pEnd.X, pEnd.Y, pProfile.SpatialReference));
                    }
                    ArcGIS.Core.Geometry.Polyline pConduitPath = PolylineBuilderEx.CreatePolyline(vertices);
                    // Prefer an actual crossing; otherwise fall back to the conduit midpoint.
                    MapPoint pIntersection = null;
                    // A real crossing with the profile gives the position. Without one, e.g. a
                    // conduit inside the buffer that never crosses the line, its midpoint is used.
                    Geometry pOverlap = GeometryEngine.Instance.Intersection(pProfile, pConduitPath, GeometryDimensionType.EsriGeometry0Dimension);
                    if (pOverlap is Multipoint pOverlapPoints && pOverlapPoints.PointCount > 0) pIntersection = pOverlapPoints.Points[0];
                    if (pIntersection == null) pIntersection = GeometryEngine.Instance.QueryPoint(pConduitPath, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio);
                    double rIntersectionDist = GetDistanceAlongProfile(pProfile, pIntersection.X, pIntersection.Y);
                    double intersectionProfileX, intersectionProfileY;
                    LeftOrRightSide ignoredIntersectionSide;
                    // Gives the crossing's position along the conduit as a ratio, 0 at its start
                    // and 1 at its end, for interpolating the bed.
                    GeometryEngine.Instance.QueryPointAndDistance(pConduitPath, SegmentExtensionType.NoExtension, pIntersection,
                        AsRatioOrLength.AsRatio, out intersectionProfileX, out intersectionProfileY, out ignoredIntersectionSide);
                    // Anchored conduits snap to the nearer anchored end. With ends at 20 and 60
                    // and a crossing at 35, both anchored, the start wins (15 vs 25), so the
                    // distance becomes 20 and the ratio 0.
                    if (bAnchorStart || bAnchorEnd)
                    {
                        double startDistance = GetDistanceAlongProfile(pProfile, pStart.X, pStart.Y);
                        double endDistance = GetDistanceAlongProfile(pProfile, pEnd.X, pEnd.Y);
                        bool useStart = bAnchorStart && (!bAnchorEnd || Math.Abs(startDistance - rIntersectionDist) <= Math.Abs(endDistance - rIntersectionDist));
                        rIntersectionDist = useStart ? startDistance : endDistance;
                        intersectionProfileX = useStart ? 0 : 1;
                    }
                    double bedElevation = 0;
                    double upperElevation = 9;
                    // With depth offsets the bed interpolates node elevation plus offset. With
                    // start 100 and inlet 0.5, end 98 and outlet 0.2, and ratio 0.25, the bed is
                    // 100.5 − 0.575 = 99.925; DepthMax 1.2 puts the crown at 101.125. Otherwise
                    // the offsets are used as elevations directly.
                    if (pModel.IsDepthOffset())
                    {
                        bedElevation = pStart.Elevation + pConduit.InletOffset + intersectionProfileX * ((pEnd.Elevation + pConduit.OutletOffset) - (pStart.Elevation + pConduit.InletOffset));
                        upperElevation = bedElevation + pConduit.DepthMax;
                    }
                    else
                    {
                        bedElevation = pConduit.InletOffset + intersectionProfileX * (pConduit.OutletOffset - pConduit.InletOffset);
                        upperElevation = bedElevation + pConduit.DepthMax;
                    }
                    // The marker spans 1.25% of the profile length on each side, at least 0.01,
                    // and is clipped to the line. On a 400-unit line with a crossing at 2, it runs
                    // from 0 to 7.
                    double markerHalfLength = Math.Max(pProfile.Length * 0.0125, 0.01);
                    double markerStart = Math.Max(0, rIntersectionDist - markerHalfLength);
                    double markerEnd = Math.Min(pProfile.Length, rIntersectionDist + markerHalfLength);
                    m_pProfileData.ConduitPoints.Add(new LinkDataPoint
                    {
                        AssetId = pConduit.AssetId,
                        Distance = markerStart,
                        ConduitLowerElevation = bedElevation,
                        ConduitUpperElevation = upperElevation
                    });
                    m_pProfileData.ConduitPoints.Add(new LinkDataPoint
                    {
                        AssetId = pConduit.AssetId,
                        Distance = markerEnd,
                        ConduitLowerElevation = bedElevation,
                        ConduitUpperElevation = upperElevation
                    });
                    // The label point marker scales with conduit depth, at least 4: DepthMax 1.5
                    // gives 36 in US units and 120 otherwise.
                    m_pProfileData.ConduitLabelPoints.Add(new ProfileAssetLabelPoint
                    {
                        Distance = rIntersectionDist,
                        Elevation = (bedElevation + upperElevation) / 2,
                        MarkerSize = Math.Max(4, Convert.ToInt32(pConduit.DepthMax * (ModelWrapper.IsUSUnit() ? 24 : 80))),
                        Label = "Conduit " + pConduit.AssetId
                    });
                }
            foreach (Junction pManhole in junctionsByAssetId.Values.Where(p => pManholeIDs.Contains(p.AssetId)))
            {
                // Ground elevation is invert plus maximum depth, which later caps the manhole
                // water level.
                m_pProfileData.ManholePoints.Add(new NodeDataPoint
                {
                    AssetId = pManhole.AssetId,
                    AssetType = 0,
                    Distance = GetDistanceAlongProfile(pProfile, pManhole.X, pManhole.Y),
                    InvertElevation = pManhole.Elevation,
                    GroundElevation = pManhole.Elevation + pManhole.DepthMax,
                    Label = "Manhole"
                });
                // Also seed outputs so the next worst-case/time-step recalculation has data ready.
                if (pManhole.Output != null && pManhole.Output.Count > 0) m_pProfileData.ManholeOutputs[pManhole.AssetId] = pManhole.Output;
                else
                {
                    // Without outputs on the junction, they are read from the model output file;
                    // if that file is missing, the manhole keeps no cached output.
                    string sPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(m_sScenario, "", true);
                    if (!System.IO.File.Exists(sPath)) continue;
                    string sErrMsg = "";
                    List<Dictionary<string, float>> pOutputs = new List<Dictionary<string, float>>();
                    if (CyneTra.Application.ModelService.GetInstance().ReadSWMMOutputTSData(sPath, 0,
                        pManhole.NetworkIndex, ref pOutputs, ref sErrMsg, 1, 0,
                        pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos))
                        m_pProfileData.ManholeOutputs[pManhole.AssetId] = pOutputs;
                }
            }
        }

        /// <summary>
        /// Needs a path and a filled mesh list. Reversing the line makes distances count from its
        /// other end, so the whole profile is recomputed; the recalculation is started and left to
        /// complete on its own.
        /// </summary>
        private void btnReverse_Click(object sender, EventArgs e)
        {
            if (m_pPath == null
                || m_pPath.Points == null
                || m_pPath.Points.Count < 1)
                return;

            if (lstAssets.Items.Count < 1) return;

            m_pPath = GeometryEngine.Instance.ReverseOrientation(m_pPath) as ArcGIS.Core.Geometry.Polyline;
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
