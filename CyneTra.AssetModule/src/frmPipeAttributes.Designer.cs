using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;
using DevExpress.XtraGrid.Views.Grid;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.UDF;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public class frmPipeAttributes : Form
    {
        private UDFAssetModelInfo m_pModelInfo = null;
        private FlowUnit m_nFlowUnit = FlowUnit.LPS;

        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator sepField;
        private ToolStripButton btnSave;
        private ToolStripButton btnAllRecords;
        private ToolStripButton btnSelectedRecords;
        private ToolStripButton btnCopy;
        private ToolStripButton btnSelect;
        private ToolStripButton btnZoom;
        private ToolStripButton btnVelocityConstraints;
        private ToolStripButton btnLoad;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnDelete;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnBulkEditing;

        private string ClipboardData
        {
            get
            {
                var data = Clipboard.GetDataObject();

                if (data == null)
                    return "";
                else if (data.GetDataPresent(DataFormats.Text))
                    return (string)data.GetData(DataFormats.Text);
                else
                    return "";
            }
        set
        {
            Clipboard.SetDataObject(value);
        }
        }

        private bool m_bInit = false;

        private long m_nSelectCount = 0;
        private long m_nTotalCount = 0;

        private System.ComponentModel.IContainer components = null;
        
        public frmPipeAttributes()
        {
            InitializeComponent();
        }

        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            List<string> pSelectionFilter = null;
            FeatureLayer pFeatureLayer = AssetModule.GetPipeLayer();
            if (pFeatureLayer == null) return false;
            
            string sIDField = pRegInfo.GetPipeAssetIDField();
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            
            m_nSelectCount = 0;
            if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;

            gridViewReport.Columns.Clear();

            m_nTotalCount = 0;
            List<UDFPipe> pDataList = m_pModelInfo.Pipes;
            if (pDataList != null && pDataList.Count > 0)
            {
                m_nTotalCount = pDataList.Count;
                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                    pDataList = pDataList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
            }
            
            gridReport.DataSource = pDataList;

            gridViewReport.PopulateColumns();
            gridViewReport.RefreshData();
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            
            gridReport.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            return true;
        }

        private bool InitControls()
        {
            return true;
        }

        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {

                    var split = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);


                    if (split.Length < 1) return;

                    var c = gridViewReport.FocusedRowHandle;

                    foreach (var data in split)
                    {

                        AddRow(data, c++);


                        if (!gridViewReport.IsValidRowHandle(c))
                        {

                            break;

                        }

                    }

                    e.SuppressKeyPress = true;

                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty) return;

            var split = data.Split('\t');

            var start = gridViewReport.FocusedColumn.VisibleIndex;

            for (int i = 0; i < split.Length; i++)
            {
                if (!(start + i < gridViewReport.VisibleColumns.Count)) return;

                gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[start + i], split[i]);

            }
        }

        private async Task<bool> ReadDataAsync()
        {
            await SetDatasourceAsync(true);

            this.Text = "Pipe Flushing Velocity Constraints";

            return true;
        }

        public async Task<bool> Init(UDFAssetModelInfo pModelInfo, FlowUnit nFlowUnit)
        {
            m_bInit = true;
            m_pModelInfo = pModelInfo;
            m_nFlowUnit = nFlowUnit;

            if (m_pModelInfo == null) return false;

            if (!InitControls()) return false;

            if (!await ReadDataAsync()) return false;

            m_bInit = false;
            return true;
        }

        private string GetFocusedAssetID()
        {
            if (gridViewReport.GetFocusedRow() == null) return "";

            string sID = "";

            UDFPipe pRow = (UDFPipe)gridViewReport.GetFocusedRow();
            if (pRow != null) sID = pRow.AssetId;

            if (string.IsNullOrEmpty(sID)) return "";
            else return sID;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo != null && m_pModelInfo.Dirty)
            {
                if (AssetService.GetInstance().SaveUDFAssetModelInfo(m_pModelInfo))
                {
                    m_pModelInfo.Dirty = false;
                    Logger.AddLog(LogArea.System, LogAction.ActUpdate, "UDF Hydrant Attribute", "", "Save hydrant attribute changes.");
                }
            }
        }

        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(true);
        }
        
        private void btnCopy_Click(object sender, EventArgs e)
        {
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            gridViewReport.SelectAll();
            gridViewReport.CopyToClipboard();
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }

        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null) return;
            string sID = GetFocusedAssetID();
            if (string.IsNullOrEmpty(sID)) return;

            DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.Pipe, sID, true, true);
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            _ = FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            IntPtr mWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(mWindowHandle, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                _ = ReadDataAsync();
            }
            catch
            {
            }
        }

        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (m_pModelInfo != null) m_pModelInfo.Dirty = true;
        }

        private void frmHydrantAttributes_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_pModelInfo != null && m_pModelInfo.Dirty)
            {
                DialogResult rs = MessageBox.Show("UDF data has been changed. Do you want to save pipe flushing velocity constraint data to DB?", "UDF", MessageBoxButtons.YesNoCancel);
                if (rs == DialogResult.Yes)
                {
                    btnSave_Click(null, null);
                }
                else if(rs == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private async void btnVelocityConstraints_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            frmVelocityConstraints frm = new frmVelocityConstraints();
            if (!await frm.InitAsync(m_pModelInfo)) return;
            frm.ShowDialog(this);

            if (m_pModelInfo != null) m_pModelInfo.Dirty = true;
        }

        private async void btnLoad_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (m_pModelInfo.VelocityConstraints == null || m_pModelInfo.VelocityConstraints.Count < 1)
            {
                ServiceModule.ShowMsg("Velocity Constraint data is empty.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.PipeGroupField))
            {
                ServiceModule.ShowMsg("Pipe Group Field is empty.", MessageCategory.Warning);
                return;
            }
            
            FeatureLayer layer = AssetModule.GetPipeLayer();
            if (layer == null) return;

            int nGroupFld = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.PipeGroupField);
            if (nGroupFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe group field.", MessageCategory.Warning);
                return;
            }

            string sAssetIDFld = pRegInfo.GetAssetIDField((int)WaterAssetType.Pipe);
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Pipe Asset ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(layer, sAssetIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return;
            }
            var pPipeDict = pModelInfo.GetPipeDictionary(false);
            if (m_pModelInfo.Pipes == null) m_pModelInfo.Pipes = new List<UDFPipe>();
            var pUDFDict = m_pModelInfo.GetGroupDictionary();
            var pUDFPipeDict = m_pModelInfo.GetPipeDictionary();

            RowCursor pAssetCursor = null;
            await QueuedTask.Run(async () =>
            {
                var pSelection = layer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(layer);
                }

                if (pAssetCursor == null) return;
                
                while (pAssetCursor.MoveNext())
                {
                    var pRow = pAssetCursor.Current;

                    string sGroup = StringHandling.DBObj2Str(pRow[nGroupFld]);
                    if (string.IsNullOrEmpty(sGroup)) continue;
                    
                    if (!pUDFDict.ContainsKey(sGroup)) continue;

                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    if (!pPipeDict.ContainsKey(sAssetID)) continue;
                    if (!pPipeDict[sAssetID].Active) continue;

                    UDFPipe pPipeRec;
                    if (pUDFPipeDict.ContainsKey(sAssetID))
                    {
                        pPipeRec = pUDFPipeDict[sAssetID];

                        pPipeRec.Group = sGroup;
                        pPipeRec.MaxVel = pUDFDict[sGroup].MaxVel;
                    }
                    else
                    {
                        pPipeRec = new UDFPipe();

                        pPipeRec.AssetId = sAssetID;
                        pPipeRec.Group = sGroup;
                        pPipeRec.MaxVel = pUDFDict[sGroup].MaxVel;

                        m_pModelInfo.Pipes.Add(pPipeRec);
                    }
                    
                    pUDFPipeDict[sAssetID] = pPipeRec;

                }
                
            });

            gridReport.DataSource = m_pModelInfo.Pipes;
            gridViewReport.RefreshData();

            m_pModelInfo.Dirty = true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null || m_pModelInfo.Pipes == null) return;

            if (gridViewReport.GetFocusedRow() == null) return;

            if (!(gridViewReport.GetFocusedRow() is UDFPipe pRecord)) return;

            m_pModelInfo.Pipes.Remove(pRecord);
            if (gridReport.DataSource is List<UDFPipe> pViewList && !ReferenceEquals(pViewList, m_pModelInfo.Pipes)) pViewList.Remove(pRecord);
            gridViewReport.RefreshData();
            m_pModelInfo.Dirty = true;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.Pipes == null) return;

            DialogResult rs = MessageBox.Show("Do you want to clear all pipe velocity constraint records?", "UDF", MessageBoxButtons.YesNoCancel);
            if (rs != DialogResult.Yes) return;

            m_pModelInfo.Pipes.Clear();
            gridViewReport.RefreshData();
            m_pModelInfo.Dirty = true;
        }

        private void btnBulkEditing_Click(object sender, EventArgs e)
        {
            Utl.frmBulkEditing pFrm = new Utl.frmBulkEditing();
            if (!pFrm.Init(gridViewReport)) return;
            pFrm.ShowDialog(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeAttributes));
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new ToolStrip();
            this.btnSelect = new ToolStripButton();
            this.btnSave = new ToolStripButton();
            this.btnCopy = new ToolStripButton();
            this.btnZoom = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.btnAllRecords = new ToolStripButton();
            this.btnSelectedRecords = new ToolStripButton();
            this.sepField = new ToolStripSeparator();
            this.btnVelocityConstraints = new ToolStripButton();
            this.btnLoad = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnDelete = new ToolStripButton();
            this.btnClear = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.btnBulkEditing = new ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.Dock = DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new Padding(3, 4, 3, 4);
            this.gridReport.Location = new Point(10, 27);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new Size(1244, 553);
            this.gridReport.TabIndex = 20;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.btnSelect,
            this.btnSave,
            this.btnCopy,
            this.btnZoom,
            this.toolStripSeparator1,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.sepField,
            this.btnVelocityConstraints,
            this.btnLoad,
            this.toolStripSeparator2,
            this.btnDelete,
            this.btnClear,
            this.toolStripSeparator3,
            this.btnBulkEditing});
            this.toolStrip1.Location = new Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(1244, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new Size(29, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save Data";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new Size(29, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new EventHandler(this.btnZoom_ClickAsync);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 27);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new Size(108, 24);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new Size(147, 24);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records";
            this.btnSelectedRecords.Click += new EventHandler(this.btnSelectedRecords_Click);
            // 
            // sepField
            // 
            this.sepField.Name = "sepField";
            this.sepField.Size = new Size(6, 27);
            // 
            // btnVelocityConstraints
            // 
            this.btnVelocityConstraints.Image = ((Image)(resources.GetObject("btnVelocityConstraints.Image")));
            this.btnVelocityConstraints.ImageTransparentColor = Color.Magenta;
            this.btnVelocityConstraints.Name = "btnVelocityConstraints";
            this.btnVelocityConstraints.Size = new Size(162, 24);
            this.btnVelocityConstraints.Text = "Velocity Constraints";
            this.btnVelocityConstraints.Click += new EventHandler(this.btnVelocityConstraints_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new Size(66, 24);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 27);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 27);
            // 
            // btnBulkEditing
            // 
            this.btnBulkEditing.Image = ((Image)(resources.GetObject("btnBulkEditing.Image")));
            this.btnBulkEditing.ImageTransparentColor = Color.Magenta;
            this.btnBulkEditing.Name = "btnBulkEditing";
            this.btnBulkEditing.Size = new Size(112, 24);
            this.btnBulkEditing.Text = "Bulk Editing";
            this.btnBulkEditing.Click += new EventHandler(this.btnBulkEditing_Click);
            // 
            // frmPipeAttributes
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1264, 592);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "frmPipeAttributes";
            this.Padding = new Padding(10, 0, 10, 12);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Report";
            this.FormClosing += new FormClosingEventHandler(this.frmHydrantAttributes_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
