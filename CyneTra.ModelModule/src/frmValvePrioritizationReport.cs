/*
 * Shows the valve and pipe consequence lists from a ValvePrioritizationInfo in two tabbed grids,
 * either in full or cut down to the asset IDs selected on the map. Init stores the data object and
 * starts a selected-only load. Later loads come from the All Records and Selected Records buttons,
 * and from map selection changes once the Select button has subscribed to them. Every load goes
 * through SetDatasourceAsync, which fills the valve grid and then the pipe grid from the shared
 * data object. The Zoom and Copy buttons act on whichever tab is showing, reading its focused row
 * or its rows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

using CyneTra.AssetModule;
using CyneTra.Core.Common;

using ArcGIS.Core.Data;
using System.Collections.Generic;
using System.Windows.Interop;
using CyneTra.Core.Info;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Resources;
using CyneTra.Core.Utl;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Both tabs are filled by one shared load path, so a reload always refreshes both grids
    /// together, whichever tab is visible.
    /// </summary>
    public class frmValvePrioritizationReport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Source of both lists. It is null until Init, and while it is null both loaders return
        /// false and leave the grids as they were.
        /// </summary>
        private CyneTra.Core.Info.ValvePrioritizationInfo m_pDataInfo = null;

        #region DevExpress controls
        private DevExpress.XtraGrid.GridControl gridValve;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewValve;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnZoom;
        private ToolStripButton btnMap;
        private ToolStripButton btnCopy;
        private ToolStripButton btnSelect;
        private ToolStripButton btnAllRecords;
        private ToolStripButton btnSelectedRecords;
        private ToolStripSeparator toolStripSeparator4;
        private TabControl tabControl1;
        private TabPage tabPageValve;
        private TabPage tabPagePipe;
        private DevExpress.XtraGrid.GridControl gridPipe;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipe;

        #endregion
        /// <summary>
        /// Set by any cell edit in the valve view and cleared by Init.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Reset to 0 at the start of each pipe load. It stays 0 in all-records mode, because the
        /// selection list is then left empty.
        /// </summary>
        public long m_nSelectCount = 0;
        /// <summary>
        /// Counted before the selection join. For example, 200 pipes with 5 selected IDs, 4 of them
        /// matching, give 4 grid rows, a select count of 5 and a total of 200.
        /// </summary>
        public long m_nTotalCount = 0;
        /// <summary>
        /// Builds the controls only. The grids stay empty until Init supplies data.
        /// </summary>
        public frmValvePrioritizationReport()
        {
            InitializeComponent();
        }
        // set data source
        public bool Init(CyneTra.Core.Info.ValvePrioritizationInfo pDataInfo)
        {
            // set local data source
            m_pDataInfo = pDataInfo;

            // update grid data list
            SetDatasourceAsync(true);
            // SetDatasourceAsync is not awaited, so this line runs and Init returns while the
            // valve load may still be waiting on the map selection.
            m_bDirty = false;

            // Init returns true on every path, even when the loaders later return false because
            // the registry or the data object is null.
            return true;
        }

        /// <summary>
        /// Keeps the list order and keeps only records whose AssetID is among the selected valve
        /// IDs, read from the layer and ID field named in the asset registry. If either name is
        /// empty or the layer is not found, the filter stays empty and every record is shown.
        /// </summary>
        private async Task<bool> SetVavleDatasourceAsync(bool bSelectedOnly)
        {
            // The registry supplies the valve layer and ID field names. When it is null the method
            // returns before the grid is touched, so the valve grid keeps its previous rows.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (m_pDataInfo == null) return false;

            var pList = m_pDataInfo.GetValveConsequenceList();
            // Starts empty, so in all-records mode the join below is skipped and the whole list is
            // bound.
            var pSelectionFilter = new List<string>();
            if (bSelectedOnly == true)
            {
                string sValveLayer = pRegInfo.IsolationValveLayer;
                string sValveIDField = pRegInfo.IsolationValveIDFld;
                FeatureLayer pValveLayer = null;
                if (!string.IsNullOrEmpty(sValveLayer) && !string.IsNullOrEmpty(sValveIDField))
                {
                    pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
                    if (pValveLayer != null && !string.IsNullOrEmpty(sValveIDField))
                    {
                        pSelectionFilter = await LayerWrapper.GetSelectionIDList(pValveLayer, sValveIDField);
                    }
                }
            }

            int nSelectCount = 0;
            if (pSelectionFilter != null) nSelectCount = pSelectionFilter.Count;
            int nTotalCount = pList.Count;

            // The join runs only when the selection is non-empty, so an empty selection shows the
            // full list, not an empty grid. For example, 50 valves with 3 selected IDs, 2 of them
            // in the list, gives 2 rows and a select count of 3. A selected ID that appears twice
            // yields its record twice.
            if (nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                pList = pList.Join(pSelectionFilter, up => up.AssetID, id => id, (up, id) => up).ToList();

            // Binding the new list replaces whatever the grid showed before, including an earlier
            // filtered list.
            gridValve.DataSource = pList;
            // Columns are rebuilt from the new list each time, so per-column settings do not
            // survive a refresh.
            gridViewValve.PopulateColumns();
            // The summary names a field, so it is added only after columns have been generated.
            if (gridViewValve.Columns.Count > 0)
            {
                // update footer message
                gridViewValve.GroupSummary.Clear();
                // Clearing first keeps reloads from stacking a second count item on top of the
                // first.
                gridViewValve.GroupSummary.Add(SummaryItemType.Count, "Consequence");
            }

            // The method returns true even when the selection lookup was skipped or found nothing.
            return true;
        }

        /// <summary>
        /// Same filtering as the valve grid, but the pipe layer comes from the asset layer type and
        /// its ID field from the layer mapping. Only this method sets the public select and total
        /// counts, so they describe the pipe list.
        /// </summary>
        private async Task<bool> SetPipeDatasourceAsync(bool bSelectedOnly)
        {

            if (m_pDataInfo == null) return false;

            var pList = m_pDataInfo.GetPipeConsequenceList();
            var pSelectionFilter = new List<string>();

            // The pipe layer comes from the asset module by asset type, not by a layer name as in
            // the valve path.
            var pFeatureLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer((int)Core.Common.WaterAssetType.Pipe);
            var sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)Core.Common.WaterAssetType.Pipe).IDField;

            if (bSelectedOnly == true)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    // If the layer or its ID field is missing, the list stays empty and all pipes
                    // are shown, the same fallback the valve grid uses.
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }

            m_nSelectCount = 0;
            if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;
            m_nTotalCount = pList.Count;

            if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                pList = pList.Join(pSelectionFilter, up => up.AssetID, id => id, (up, id) => up).ToList();

            // The grid is rebound on every load, so rows focused or sorted earlier are not kept.
            gridPipe.DataSource = pList;
            gridViewPipe.PopulateColumns();
            if (gridViewPipe.Columns.Count > 0)
            {
                // update footer message
                gridViewPipe.GroupSummary.Clear();
                // Group summary counts are keyed on ConnectedCustomers for the pipe view.
                gridViewPipe.GroupSummary.Add(SummaryItemType.Count, "ConnectedCustomers");
            }

            // The method returns true once it gets past the data-object check, whatever the
            // selection held.
            return true;
        }

        // update the data source of the grid
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            // The pipe load starts only after the valve load finishes. A false result from the
            // valve load does not stop the pipe load.
            bool bValve = await SetVavleDatasourceAsync(bSelectedOnly);
            bool bPipe = await SetPipeDatasourceAsync(bSelectedOnly);

            // The result is true only when both grids loaded. None of the callers in this form
            // read it.
            return bValve && bPipe;
        }

        /// <summary>
        /// Tab 0 is the valve grid and any other tab is the pipe grid. Each missing valve setting
        /// is checked in turn, and only the first one missing is reported.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (tabControl1.SelectedIndex == 0)
            {
                // An empty grid has no focused row, so the click does nothing and shows no
                // message.
                if (gridViewValve.GetFocusedRow() == null) return;

                // A row of any other type fails the cast and is ignored.
                ValveConsequence pRec = gridViewValve.GetFocusedRow() as ValveConsequence;
                if (pRec == null) return;

                if (string.IsNullOrEmpty(pRec.AssetID))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve ID is empty.", MessageCategory.NotifyWarning);
                    return;
                }

                // A missing registry returns silently, while each missing setting below shows its
                // own warning.
                CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                string sValveLayer = pRegInfo.IsolationValveLayer;
                if (string.IsNullOrEmpty(sValveLayer))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.NotifyWarning);
                    return;
                }

                FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
                if (pValveLayer == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate valve layer.", MessageCategory.NotifyWarning);
                    return;
                }

                string sValveIDField = pRegInfo.IsolationValveIDFld;
                if (string.IsNullOrEmpty(sValveIDField))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.NotifyWarning);
                    return;
                }

                // The field is looked up on the layer before the feature query, so a misnamed
                // field gets its own warning.
                int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
                // A negative index means the field was not found on the layer.
                if (nValveIDFld < 0)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate valve ID field.", MessageCategory.NotifyWarning);
                    return;
                }

                // When no feature has this ID the result is null, and neither the panel nor the
                // map changes.
                var pFeature = await LayerWrapper.GetFeatureByID(pValveLayer, sValveIDField, pRec.AssetID);

                if (pFeature != null)
                {
                    await DocWinProperty.Instance.ReadAssetData(pFeature);
                    // Reading the feature's shape is done inside QueuedTask.Run because the Pro
                    // SDK requires geometry access on its worker thread. The property panel is
                    // filled before the map zooms.
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        // show asset on map
                        CyneTra.AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
                    });
                }
            }
            else
            {
                if (gridViewPipe.GetFocusedRow() == null) return;

                PipeConsequence pRec = gridViewPipe.GetFocusedRow() as PipeConsequence;
                if (pRec == null) return;

                if (string.IsNullOrEmpty(pRec.AssetID))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.NotifyWarning);
                    return;
                }

                // On the pipe path, finding the feature and acting on the map are left to the
                // asset module, called with the pipe asset type and both flags set to true.
                var pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID((int)Core.Common.WaterAssetType.Pipe, pRec.AssetID, true, true);

                if (pFeature != null)
                {
                    // The property panel is filled only when the module returned a feature.
                    await DocWinProperty.Instance.ReadAssetData(pFeature);
                }
            }
        }

        /// <summary>
        /// Attached to the valve view only. It draws nothing itself, so cells keep the default
        /// drawing.
        /// </summary>
        private void gridViewReport_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {

        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Sorts RiskLevel as an integer and treats a null value as 0. If the value is not a boxed
        /// int, the cast throws before Handled is set, so the grid falls back to its own sort.
        /// Other columns always use the default sort.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // The handler uses the sender rather than a fixed view, so it would work on any
            // GridView it is attached to.
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;
            try
            {
                if (e.Column.FieldName == "RiskLevel")
                {
                    // Nulls count as 0. For example, null against level 2 compares 0 with 2, gives
                    // -1, and sorts the null row first in ascending order.
                    var nVal1 = 0; var nVal2 = 0;
                    object objVal1 = view.GetListSourceRowCellValue(e.ListSourceRowIndex1, "RiskLevel");
                    if (objVal1 != null)
                    {
                        nVal1 = (int)objVal1;
                    }
                    object objVal2 = view.GetListSourceRowCellValue(e.ListSourceRowIndex2, "RiskLevel");
                    if (objVal2 != null)
                    {
                        nVal2 = (int)objVal2;
                    }
                    e.Handled = true;
                    // Comparer.Default returns a negative, zero or positive number, which the grid
                    // takes as the order of the two rows.
                    e.Result = System.Collections.Comparer.Default.Compare(nVal1, nVal2);
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Tab 0 copies the valve grid and any other tab copies the pipe grid, matching the
            // Zoom handler.
            if (tabControl1.SelectedIndex == 0)
                WinControl.CopyGridView(gridViewValve, false);
            else
                WinControl.CopyGridView(gridViewPipe, false);
        }

        private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Only the valve view raises this event, because only that view has the handler
            // attached.
            m_bDirty = true;
        }

        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // The load is not awaited, so the click returns at once and the grids fill when the
            // load completes.
            SetDatasourceAsync(/*bSelectedOnly*/ false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            // If nothing is selected on either layer, both grids still show their full lists.
            SetDatasourceAsync(/*bSelectedOnly*/ true);
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Switches Pro to rectangle selection. EnableWindow turns input back on for the Pro
            // main window so the rectangle can be drawn there while this form is open.
            FrameworkApplication.SetCurrentToolAsync("esri_mapping_selectByRectangleTool");
            // Gets the native handle of the WPF main window so the Win32 EnableWindow call can act
            // on it.
            var pHwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            CyneTra.Core.Utl.WinAPI.EnableWindow(pHwnd, true);
            // Passing false holds this handler weakly, so the subscription does not keep the form
            // alive. From then on, every map selection change reloads both grids in selected-only
            // mode.
            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        /// <summary>
        /// The event arguments are not read. Every event reloads both grids from the current
        /// selection, whatever map or layer changed.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                // Not awaited. The try here covers only the part of the load that runs before its
                // first await.
                SetDatasourceAsync(/*bSelectedOnly*/ true);
            }
            catch { }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the components registered in the container, then lets the base form
            // dispose its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// InitializeComponent never assigns a container, so this stays null and Dispose only calls
        /// the base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region DevExpress controls
        /// <summary>
        /// Only the valve view gets the draw, edit and sort handlers, so the pipe grid sorts with
        /// the grid defaults.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValvePrioritizationReport));
            gridValve = new DevExpress.XtraGrid.GridControl();
            gridViewValve = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip1 = new ToolStrip();
            btnSelect = new ToolStripButton();
            btnAllRecords = new ToolStripButton();
            btnSelectedRecords = new ToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            btnCopy = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            btnZoom = new ToolStripButton();
            btnMap = new ToolStripButton();
            tabControl1 = new TabControl();
            tabPageValve = new TabPage();
            tabPagePipe = new TabPage();
            gridPipe = new DevExpress.XtraGrid.GridControl();
            gridViewPipe = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).BeginInit();
            toolStrip1.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPageValve.SuspendLayout();
            tabPagePipe.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).BeginInit();
            SuspendLayout();
            // 
            // gridValve
            // 
            gridValve.Dock = DockStyle.Fill;
            gridValve.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            gridValve.Location = new System.Drawing.Point(3, 3);
            gridValve.MainView = gridViewValve;
            gridValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            gridValve.Name = "gridValve";
            gridValve.Size = new System.Drawing.Size(904, 422);
            gridValve.TabIndex = 20;
            gridValve.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewValve });
            // 
            // gridViewValve
            // 
            gridViewValve.DetailHeight = 437;
            gridViewValve.GridControl = gridValve;
            gridViewValve.Name = "gridViewValve";
            gridViewValve.CustomDrawCell += gridViewReport_CustomDrawCell;
            gridViewValve.CellValueChanged += gridViewReport_CellValueChanged;
            gridViewValve.CustomColumnSort += gridViewReport_CustomColumnSort;
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnSelect, btnAllRecords, btnSelectedRecords, toolStripSeparator4, btnCopy, toolStripSeparator1, btnZoom, btnMap });
            toolStrip1.Location = new System.Drawing.Point(10, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(918, 27);
            toolStrip1.TabIndex = 22;
            toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            btnSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSelect.Image = (System.Drawing.Image)resources.GetObject("btnSelect.Image");
            btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new System.Drawing.Size(29, 24);
            btnSelect.Text = "Select assets on the map";
            btnSelect.Click += new EventHandler(btnSelect_Click);
            // 
            // btnAllRecords
            // 
            btnAllRecords.Image = (System.Drawing.Image)resources.GetObject("btnAllRecords.Image");
            btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAllRecords.Name = "btnAllRecords";
            btnAllRecords.Size = new System.Drawing.Size(108, 24);
            btnAllRecords.Text = "All Records";
            btnAllRecords.ToolTipText = "Show all records";
            btnAllRecords.Click += new EventHandler(btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            btnSelectedRecords.Image = (System.Drawing.Image)resources.GetObject("btnSelectedRecords.Image");
            btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelectedRecords.Name = "btnSelectedRecords";
            btnSelectedRecords.Size = new System.Drawing.Size(147, 24);
            btnSelectedRecords.Text = "Selected Records";
            btnSelectedRecords.ToolTipText = "Show selected records only";
            btnSelectedRecords.Click += new EventHandler(btnSelectedRecords_Click);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCopy
            // 
            btnCopy.Image = (System.Drawing.Image)resources.GetObject("btnCopy.Image");
            btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new System.Drawing.Size(67, 24);
            btnCopy.Text = "Copy";
            btnCopy.Click += new EventHandler(btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            btnZoom.Image = (System.Drawing.Image)resources.GetObject("btnZoom.Image");
            btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnZoom.Name = "btnZoom";
            btnZoom.Size = new System.Drawing.Size(73, 24);
            btnZoom.Text = "Zoom";
            btnZoom.Click += new EventHandler(btnZoom_ClickAsync);
            // 
            // btnMap
            // 
            btnMap.Image = (System.Drawing.Image)resources.GetObject("btnMap.Image");
            btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMap.Name = "btnMap";
            btnMap.Size = new System.Drawing.Size(108, 24);
            btnMap.Text = "Color Code";
            btnMap.Visible = false;
            btnMap.Click += new EventHandler(btnMap_Click);
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPageValve);
            tabControl1.Controls.Add(tabPagePipe);
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(10, 27);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(918, 461);
            tabControl1.TabIndex = 23;
            // 
            // tabPageValve
            // 
            tabPageValve.Controls.Add(gridValve);
            tabPageValve.Location = new System.Drawing.Point(4, 29);
            tabPageValve.Name = "tabPageValve";
            tabPageValve.Padding = new Padding(3);
            tabPageValve.Size = new System.Drawing.Size(910, 428);
            tabPageValve.TabIndex = 0;
            tabPageValve.Text = "Valve";
            tabPageValve.UseVisualStyleBackColor = true;
            // 
            // tabPagePipe
            // 
            tabPagePipe.Controls.Add(gridPipe);
            tabPagePipe.Location = new System.Drawing.Point(4, 29);
            tabPagePipe.Name = "tabPagePipe";
            tabPagePipe.Padding = new Padding(3);
            tabPagePipe.Size = new System.Drawing.Size(910, 428);
            tabPagePipe.TabIndex = 1;
            tabPagePipe.Text = "Pipe";
            tabPagePipe.UseVisualStyleBackColor = true;
            // 
            // gridPipe
            // 
            gridPipe.Dock = DockStyle.Fill;
            gridPipe.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            gridPipe.Location = new System.Drawing.Point(3, 3);
            gridPipe.MainView = gridViewPipe;
            gridPipe.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            gridPipe.Name = "gridPipe";
            gridPipe.Size = new System.Drawing.Size(904, 422);
            gridPipe.TabIndex = 21;
            gridPipe.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewPipe });
            // 
            // gridViewPipe
            // 
            gridViewPipe.DetailHeight = 437;
            gridViewPipe.GridControl = gridPipe;
            gridViewPipe.Name = "gridViewPipe";
            // frmValvePrioritizationReport
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(938, 500);
            Controls.Add(tabControl1);
            Controls.Add(toolStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "frmValvePrioritizationReport";
            Padding = new Padding(10, 0, 10, 12);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Valve Prioritization Report";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetDetailReport_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).EndInit();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            tabControl1.ResumeLayout(false);
            tabPageValve.ResumeLayout(false);
            tabPagePipe.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion



    }

}
