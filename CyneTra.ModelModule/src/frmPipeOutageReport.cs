/*
 * Shows the outage pipes of a PipeOutageInfo in a read-only grid, which can be narrowed to the
 * pipes currently selected on the map. Init stores the data and starts loading the grid. The
 * toolbar buttons reload the grid for all or selected rows, start map selection, copy the grid,
 * zoom to the focused pipe, color-code its empty tanks or open a tank report. The report is a
 * single child form kept in m_pFrm and reused. While it is open, moving the grid focus refreshes
 * it for the newly focused pipe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraEditors;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Geometry;
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Core;


namespace CyneTra.ModelModule {
    public class frmPipeOutageReport : Form {
        /// <summary>
        /// Init resets this flag to false.
        /// </summary>
        public bool m_bDirty = false;
        private PipeOutageInfo m_pDataInfo;
        private bool m_bSaveToFile = false;
        /// <summary>
        /// Set on every grid load: the number of selected map IDs, or 0 when no selection list was
        /// read.
        /// </summary>
        public long m_nSelectCount = 0;
        /// <summary>
        /// Size of the full outage pipe list before any selection filter; e.g. 40 outage pipes with
        /// 3 selected gives 40 here and 3 in m_nSelectCount.
        /// </summary>
        public long m_nTotalCount = 0;
        /// <summary>
        /// The single tank report window; its FormClosed handler sets this back to null, so the
        /// next report builds a fresh form.
        /// </summary>
        private frmAssetDetailReport m_pFrm = null;

        public frmPipeOutageReport() {
            InitializeComponent();
        }

        /// <summary>
        /// m_pDataInfo must be set before loading starts, because the loader reads it. The load
        /// begins in selected-only mode and is not awaited, so Init returns true while the grid may
        /// still be filling.
        /// </summary>
        public bool Init(PipeOutageInfo pDataInfo, bool bSaveToFile = false) {
            m_pDataInfo = pDataInfo;
            SetDatasourceAsync(true);
            m_bSaveToFile = bSaveToFile;
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// Binds the outage pipe list to the grid and returns true. It returns false without
        /// touching the grid when the registry info, the data info or its pipe list is null.
        /// </summary>
        private async Task<bool> SetPipeDatasourceAsync(bool bSelectedOnly) {
            // Get key parameter info
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            if (m_pDataInfo == null) return false;
            List<OutagePipeInfo> pList = m_pDataInfo.OutagePipes;
            if (pList == null) return false;
            List<string>? pSelectionFilter = null;
            var pFeatureLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(5);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(5).IDField;
            // The filter is read only in selected-only mode and only when both the layer and its
            // ID field exist; otherwise it stays null and every pipe is shown.
            if (bSelectedOnly) {
                if (pFeatureLayer != null && !String.IsNullOrEmpty(sIDField)) {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            m_nSelectCount = 0;
            if (pSelectionFilter != null)
                m_nSelectCount = pSelectionFilter.Count;
            m_nTotalCount = pList.Count;
            // This inner join keeps the pipes whose AssetID equals a selected ID. For example,
            // pipes A, B, C and selection [B, X] give [B]. An empty or missing selection leaves
            // all three rows, and a repeated selected ID repeats the matching row.
            if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                pList = pList.Join(
                    pSelectionFilter,
                    up => up.AssetID,
                    id => id,
                    (up, id) => up)
                    .ToList();
            gridPipe.DataSource = pList;
            // Columns are rebuilt from the bound row type each time, so the summary is cleared
            // before it is added again to avoid stacking duplicates.
            gridViewPipe.PopulateColumns();
            gridViewPipe.OptionsBehavior.Editable = false;
            gridViewPipe.OptionsView.ColumnAutoWidth = false;
            if (gridViewPipe.Columns.Count > 0) {
                gridViewPipe.GroupSummary.Clear();
                gridViewPipe.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "EmptyTanks");
            }
            gridViewPipe.BestFitColumns();
            return true;
        }

        /// <summary>
        /// Starts the pipe load without awaiting it and always returns true.
        /// </summary>
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly) {
            SetPipeDatasourceAsync(bSelectedOnly);
            return true;
        }

        /// <summary>
        /// Builds the bounding box of every vertex of the pound's pipes that appear in pPipeDict.
        /// IDs that are not in the dictionary, and pipes without points, are skipped.
        /// </summary>
        private async void ZoomPoundArea(PoundInfo pPoundInfo, Dictionary<string, Pipe> pPipeDict) {
            if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) return;
            double rMinX = 0;
            double rMaxX = 0;
            double rMinY = 0;
            double rMaxY = 0;
            long nCounter = 0;
            foreach (string sID in pPoundInfo.PipeIDs) {
                if (!pPipeDict.ContainsKey(sID))
                    continue;
                Pipe pPipe = pPipeDict[sID];
                if (pPipe == null || pPipe.Points == null || pPipe.Points.Count < 1) {
                    continue;
                }
                foreach (Vertix pPt in pPipe.Points) {
                    // The first vertex seeds all four bounds, so the box does not stay anchored at
                    // 0,0. For points (2,5) and (8,1) the box runs from (2,1) to (8,5).
                    if (nCounter == 0) {
                        rMinX = pPt.X;
                        rMaxX = pPt.X;
                        rMinY = pPt.Y;
                        rMaxY = pPt.Y;
                    }
                    if (pPt.X < rMinX) rMinX = pPt.X;
                    if (pPt.Y < rMinY) rMinY = pPt.Y;
                    if (pPt.X > rMaxX) rMaxX = pPt.X;
                    if (pPt.Y > rMaxY) rMaxY = pPt.Y;
                    nCounter++;
                }
            }
            // Zoom to this extent
            await QueuedTask.Run(() => {
                var pEnvelope = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY, null);
                CyneTra.AssetModule.AssetModule.ZoomTo(pEnvelope);
            });
        }

        /// <summary>
        /// Selects the focused row's pipe on asset layer 5 by its AssetID. When a feature comes
        /// back, it loads that feature into the property window.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e) {
            if (gridViewPipe.GetFocusedRow() == null) return;
            OutagePipeInfo pRec = gridViewPipe.GetFocusedRow() as OutagePipeInfo;
            if (pRec == null) return;
            string sPipeId = pRec.AssetID;
            if (String.IsNullOrEmpty(sPipeId)) {
                CyneTra.Application.ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.Warning);
                return;
            }
            Feature pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(5, sPipeId, true, true);
            if (pFeature != null) {
                await DocWinProperty.Instance.ReadAssetData(pFeature);
            }
        }

        private async void btnMap_Click(object sender, EventArgs e) {
            if (gridViewPipe.GetFocusedRow() == null) return;
            OutagePipeInfo pRec = gridViewPipe.GetFocusedRow() as OutagePipeInfo;
            if (pRec == null) return;
            try {
                this.UseWaitCursor = true;
                // An empty or null tank list shows a warning and clears the drawn linkages instead
                // of drawing.
                var pList = pRec.GetEmptyTankList();
                if (pList == null || pList.Count < 1) {
                    CyneTra.Application.ServiceModule.ShowMsg("No empty tanks found.", MessageCategory.Warning);
                    CyneTra.AssetModule.AssetModule.ClearSWMMLinkages();
                } else {
                    // The HashSet drops repeated tank IDs before drawing.
                    var pTankSet = new HashSet<string>(pList);
                    await CyneTra.AssetModule.AssetModule.DrawEmptyTank(pTankSet);
                }
                this.UseWaitCursor = false;
            } catch (Exception pExp) {
                CyneTra.Application.ServiceModule.ShowMsg(pExp.Message, MessageCategory.Warning);
            }
        }

        private void btnCopy_Click(object sender, EventArgs e) {
            WinControl.CopyGridView(gridViewPipe, false);
        }

        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e) {
        }

        private void btnAllRecords_Click(object sender, EventArgs e) {
            SetDatasourceAsync(false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e) {
            SetDatasourceAsync(true);
        }

        /// <summary>
        /// Activates the map tool with this ID and enables input on the main application window, so
        /// the map can be used while this form is shown. It then subscribes so each later selection
        /// change reloads the grid in selected-only mode.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e) {
            FrameworkApplication.SetCurrentToolAsync("esri_mapping_selectByRectangleTool");
            IntPtr pHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            CyneTra.Core.Utl.WinAPI.EnableWindow(pHandle, true);
            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged);
        }

        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args) {
            try {
                // Exceptions thrown before the load's first await are swallowed here.
                SetDatasourceAsync(true);
            } catch { }
        }

        /// <summary>
        /// Opens or refreshes the tank report for the focused pipe. Nothing happens when there is
        /// no focused record or its tank list is null.
        /// </summary>
        private async void btnTankReport_Click(object sender, EventArgs e) {
            if (gridViewPipe.GetFocusedRow() == null) return;
            OutagePipeInfo pRec = gridViewPipe.GetFocusedRow() as OutagePipeInfo;
            if (pRec == null) return;

            if (m_pFrm == null || m_pFrm.IsDisposed) {
                m_pFrm = new frmAssetDetailReport();
                m_pFrm.FormClosed += (s, args) => {
                    m_pFrm = null; 
                };
            }
            List<TankOutageInfo> pList = pRec.GetOutageTanks();
            if (pList == null) return;
            // Set Number of Decimal 
            var pFieldDisplay = new FieldDisplayInfo[6];
            for (int i = 0; i < 6; i++) {
                pFieldDisplay[i] = new FieldDisplayInfo();
            }
            bool bUSUnit = ModelWrapper.IsUSUnit();
            // US units give "Total Supply (Mgal)"; otherwise the caption is "Total Supply (m3)".
            pFieldDisplay[1].Caption = "Total Supply (" + (bUSUnit ? "Mgal" : "m3") + ")";
            pFieldDisplay[3].Caption = "Pre-Outage Water Level (" + (bUSUnit ? "ft" : "m") + ")";
            pFieldDisplay[4].Caption = "Post-Outage Water Level (" + (bUSUnit ? "ft" : "m") + ")";
            // When the report's Init fails, the report is neither retitled nor shown.
            if (!await m_pFrm.Init(DetailReportType.PipeOutageTankResult, pList, pFieldDisplay, 1)) {
                return;
            }
            m_pFrm.Text = "Tank Outage Report - Pipe " + pRec.AssetID;
            // The report is shown the first time with this form as owner; later calls only bring
            // it to the front.
            if (!m_pFrm.Visible) {
                m_pFrm.Show(this);
            } else {
                m_pFrm.BringToFront();
            }
        }

        /// <summary>
        /// Keeps an open tank report in step with the grid focus by calling the report handler
        /// again. When no report is open, this does nothing.
        /// </summary>
        private void gridViewPipe_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e) {
            if (m_pFrm == null || m_pFrm.IsDisposed) return;
            btnTankReport_Click(null, null);
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeOutageReport));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTankReport = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.gridPipe = new DevExpress.XtraGrid.GridControl();
            this.gridViewPipe = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.toolStripSeparator4,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnTankReport,
            this.btnZoom,
            this.btnMap});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(918, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(108, 24);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(147, 24);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records only";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCopy
            // 
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(67, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnTankReport
            // 
            this.btnTankReport.Image = ((System.Drawing.Image)(resources.GetObject("btnTankReport.Image")));
            this.btnTankReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankReport.Name = "btnTankReport";
            this.btnTankReport.Size = new System.Drawing.Size(111, 24);
            this.btnTankReport.Text = "Tank Report";
            this.btnTankReport.Click += new System.EventHandler(this.btnTankReport_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // gridPipe
            // 
            this.gridPipe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPipe.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPipe.Location = new System.Drawing.Point(10, 27);
            this.gridPipe.MainView = this.gridViewPipe;
            this.gridPipe.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPipe.Name = "gridPipe";
            this.gridPipe.Size = new System.Drawing.Size(918, 461);
            this.gridPipe.TabIndex = 21;
            this.gridPipe.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPipe});
            // 
            // gridViewPipe
            // 
            this.gridViewPipe.DetailHeight = 437;
            this.gridViewPipe.GridControl = this.gridPipe;
            this.gridViewPipe.Name = "gridViewPipe";
            this.gridViewPipe.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewPipe_FocusedRowChanged);
            // 
            // frmPipeOutageReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(938, 500);
            this.Controls.Add(this.gridPipe);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmPipeOutageReport";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pipe Outage Report";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetDetailReport_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// The grid's rows are the bound OutagePipeInfo objects, which the handlers read back
        /// through GetFocusedRow.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridPipe;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipe;
        private System.Windows.Forms.ToolStripButton btnTankReport;
    }
}
