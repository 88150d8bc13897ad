/*
 * Edits the "Base" 2D model through a form with one grid per layer or line list, plus a property
 * grid for the first 2D area. Init fills the time combo and the DEM layer list, then ReadData
 * binds each grid directly to a list inside the model, so edits in the grids change the model
 * objects in place. All grids share one Ctrl+V handler that pastes tab-separated clipboard text
 * over existing rows. The add, delete and clear buttons change the bound lists and set m_bDirty,
 * and closing the form then asks whether to save to the database. Run validates, saves, and starts
 * a background worker that runs the model and refreshes the time and document windows on the UI
 * thread.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using MaxRev.Gdal.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Forms.Clipboard;
using DataFormats = System.Windows.Forms.DataFormats;
using IDataObject = System.Windows.Forms.IDataObject;
using MessageBox = System.Windows.Forms.MessageBox;

namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        private TwoDModelInfo m_pModelInfo = null;
        private ToolStrip toolStrip7;
        private ToolStripButton btnRun;
        private Panel panel1;
        private XtraTabControl tabControl1;
        private XtraTabPage tabPageVoids;
        private GridControl gridVoids;
        private GridView gridViewVoids;
        private ToolStripButton toolStripButton11;
        private ToolStripButton toolStripButton12;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        private ToolStripButton toolStripButton15;
        private XtraTabPage tabPageMeshAreas;
        private GridControl gridMeshAreas;
        private GridView gridViewMeshAreas;
        private XtraTabPage tabPageWalls;
        private GridControl gridWalls;
        private GridView gridViewWalls;
        private XtraTabPage tabPageBreakLines;
        private GridControl gridBreakLines;
        private GridView gridViewBreakLines;
        private ToolStripButton btnStatusReport;
        private XtraTabPage tabPageOptions;
        private PropertyGrid propertyGrid1;
        private ToolStrip toolStrip2;
        private ToolStripButton btnLineClear;
        private ToolStripButton btnLineDelete;
        private ToolStrip toolStrip3;
        private ToolStripButton btnWallClear;
        private ToolStripButton btWallDelete;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btnCreateMesh;
        private ToolStripButton brnWorstCase;
        private ToolStrip toolStrip4;
        private ToolStripButton btnVoidAdd;
        private ToolStripButton btnVoidDelete;
        private ToolStripButton btnVoidClear;
        private ToolStrip toolStrip1;
        private ToolStripButton btnMeshAdd;
        private ToolStripButton btnMeshDelete;
        private ToolStripButton btnMeshClear;
        private ToolStripButton btnAutoBackword;
        private ToolStripButton btnBackword;
        private ToolStripComboBox cmbTime;
        private ToolStripButton btnForward;
        private ToolStripButton btnAutoForward;
        private ToolStripButton btnStop;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnOptions;
        private ToolStripButton btnLineAdd;
        private ToolStripButton btnWallAdd;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnInfiltration;
        private ToolStripSplitButton btnResetMap;
        private ToolStripMenuItem mnuRedrawMesh;
        private ToolStripButton btnCreatePointSource;
        private ToolStripButton btnDeleteSourcePoint;
        private ToolStripSplitButton btnDefine2DArea;
        private ToolStripMenuItem mnuPickSubcatchment;
        private ToolStripMenuItem mnuPickPolygon;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mnuRedraw2DArea;
        private XtraTabPage tabPageBoundaryLines;
        private GridControl gridBoundaryLine;
        private GridView gridViewBoundaryLine;
        private ToolStrip toolBoundaryLine;
        private ToolStripButton btnBoundaryLineDelete;
        private ToolStripButton btnBoundaryLineClear;
        private ToolStripButton btnSetBoundaryLayer;
        private ToolStripButton btnCreateBoundaryLine;
        private ToolStripMenuItem mnuExportResults;
        private ToolStripMenuItem mnuSimplify2DArea;
        private ToolStripButton btnMeshBulkEditing;
        private XtraTabPage tabPagePointSources;
        private GridControl gridPointSource;
        private GridView gridViewPointSource;
        private ToolStrip toolStrip5;
        private ToolStripButton btnSetPointSourceLayer;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton btnImportPointSource;
        private ToolStripButton btnClearPointSource;
        private ToolStripButton btnSourcePointBulkEditing;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton btnImportBoundaryLine;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btnBoundaryLineBulkEditing;
        private ToolStripButton btnWallSetLayer;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton btnImportWallLines;
        /// <summary>
        /// Set to true in the closing handler whenever the user answers Yes to the save prompt,
        /// whether or not the save succeeds.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Set by the add, delete and clear handlers and after a run is launched; when false,
        /// closing the form asks nothing and nothing is saved.
        /// </summary>
        bool m_bDirty = false;
        /// <summary>
        /// Active time step read from DocWinData during InitControls and used as the index into
        /// cmbTime.
        /// </summary>
        public long m_nTimeStep = 0;
        /// <summary>
        /// True only while Init is running, from before InitControls until after ReadData returns.
        /// </summary>
        bool m_bInit = false;
        bool m_bStop = false;
        private IContainer components = null;
        /// <summary>
        /// Reads clipboard text, returning an empty string when the clipboard holds no data object
        /// or no text, so callers can split it without a null check.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject == null) return "";
                if (dataObject.GetDataPresent(DataFormats.Text)) return (string)dataObject.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        //This returns the active gridview
        private GridView GetActiveGridView()
        {
            if (this.tabControl1.SelectedTabPage.Name == "tabPageVoids") return gridViewVoids;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageMeshAreas") return gridViewMeshAreas;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageBreakLines") return gridViewBreakLines;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageWalls") return gridViewWalls;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageBoundaryLines") return gridViewBoundaryLine;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPagePointSources") return gridViewPointSource;
            return null;
        }

        /// <summary>
        /// Shared ProcessGridKey handler for every grid: on Ctrl+V it writes clipboard lines into
        /// consecutive existing rows starting at the focused row, and never adds rows. For example,
        /// with five rows (handles 0 to 4), row 3 focused and three pasted lines, line one fills
        /// row 3, line two fills row 4, the next handle 5 is invalid so the loop stops, and line
        /// three is dropped. The empty catch means a value the grid rejects ends the paste quietly,
        /// leaving the cells already written in place.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Splitting on both CR and LF with empty entries removed keeps Windows CRLF
                    // line ends from turning into blank rows.
                    string[] rows = this.ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rows.Length < 1) return;

                    GridView gridView = GetActiveGridView();
                    if (gridView == null) return;

                    int rowHandle = gridView.FocusedRowHandle;
                    foreach (string row in rows)
                    {
                        // The post-increment passes the current handle and then advances it, so
                        // the validity check looks at the row the next line would go into.
                        this.AddRow(gridView, row, rowHandle++);
                        if (!gridView.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }
                    // Marking the key as handled stops it from being processed further after this
                    // custom paste.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Splits one line on tabs and writes the cells left to right, starting at the focused
        /// column's visible position. For example, with the focus in visible column 2 of 4 and the
        /// line "a\tb\tc", "a" goes to column 2, "b" to column 3, and "c" is dropped because index
        /// 4 is past the last visible column. Cells are passed as strings, so conversion to the
        /// column type is left to the grid.
        /// </summary>
        private void AddRow(GridView gridView, string data, int rowHandle)
        {
            // An empty line writes nothing, although RemoveEmptyEntries in the caller already
            // filters these out.
            if (data == string.Empty) return;
            string[] cells = data.Split('\t');
            int cellIndex = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < cells.Length; i++)
            {
                if (cellIndex + i >= gridView.VisibleColumns.Count) return;
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[cellIndex + i], cells[i]);
            }
        }

        public frmEdit2DModel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ReadData runs only if InitControls succeeds, and the result is false when no "Base"
        /// model can be loaded, so callers can decide whether to show the form.
        /// </summary>
        public bool Init()
        {
            m_bInit = true;

            bool bRet = InitControls();
            if (bRet) bRet = ReadData();

            m_bInit = false;
            return bRet;
        }

        private bool InitControls()
        {
            // Fills cmbTime and selects the active step only when that index exists in the list,
            // so an out-of-range step leaves nothing selected instead of throwing.
            ModelWrapper.PopulateTimeCombo(cmbTime, false);
            m_nTimeStep = DocWinData.Instance.GetActiveTimeStep();
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = (int)m_nTimeStep;
            }
            // Stored in a static on the converter so the property grid's DEM field can offer the
            // raster layer names; it is null when no map view is active.
            DEMStringConverter.DEMLayerList = GetDEMList();

            return true;
        }

        /// <summary>
        /// Collects the names of all raster layers in the active map, including those nested in
        /// group layers because the list is flattened; it returns null without an active map view
        /// and an empty list when the map has no rasters.
        /// </summary>
        private List<string> GetDEMList()
        {
            if (MapView.Active == null) return null;
            IEnumerable<RasterLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            List<string> list = new List<string>();
            foreach (RasterLayer layer in layers)
            {
                list.Add(layer.Name);
            }
            return list;
        }

        private bool ReadData()
        {
            // When no model is found, ReadData returns false before any grid is bound.
            m_pModelInfo = AssetService.GetInstance().Get2DModelInfo("Base");
            if (m_pModelInfo == null) return false;

            // The wall-group list feeds the void and mesh area Layer combos as well as being named
            // for walls; the break-line combo gets its own list.
            string[] validWallGroup = GISTools.GetLayerList(4).ToArray();
            string[] validBreakGroup = GISTools.GetLayerList(3).ToArray();

            // Both lists start as a single empty entry, so the combos always have a blank choice
            // even when the SWMM model has no time series or curves.
            string[] tsIdList = { "" }, ratingList = { "" };
            SWMMModelInfo swmmModel = ModelService.GetInstance().SWMMModelInfo;
            if (swmmModel != null && swmmModel.TimeSeries != null && swmmModel.TimeSeries.Count > 0)
            {
                tsIdList = swmmModel.TimeSeries.Select(p => p.AssetId).ToArray();
                // Shifts the ids one slot to the right to put a blank choice first: ["TS1","TS2"]
                // becomes ["TS1","TS2",null] after the resize, then ["TS1","TS1","TS2"] after the
                // overlapping copy, which Array.Copy handles correctly, and finally
                // ["","TS1","TS2"].
                Array.Resize(ref tsIdList, tsIdList.Length + 1);
                Array.Copy(tsIdList, 0, tsIdList, 1, tsIdList.Length - 1);
                tsIdList[0] = "";
            }
            if (swmmModel != null && swmmModel.Curves != null && swmmModel.Curves.Count > 0)
            {
                ratingList = swmmModel.Curves.Select(p => p.AssetId).ToArray();
                Array.Resize(ref ratingList, ratingList.Length + 1);
                Array.Copy(ratingList, 0, ratingList, 1, ratingList.Length - 1);
                ratingList[0] = "";
            }

            // Ensures at least one 2D area exists; only the first area is edited here, and the
            // property grid edits that same instance directly.
            if (m_pModelInfo.TwoDAreas == null) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
            if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());
            TwoDAreaInfo twoD = m_pModelInfo.TwoDAreas[0];
            propertyGrid1.SelectedObject = twoD;

            if (m_pModelInfo.VoidLayers == null) m_pModelInfo.VoidLayers = new List<VoidLayer>();
            // Each grid is bound to the model's own list instead of a copy, so SaveData writes
            // back whatever the grids changed, and the buttons must call RefreshData after
            // changing a list.
            gridVoids.DataSource = m_pModelInfo.VoidLayers;
            gridViewVoids.OptionsSelection.MultiSelect = true;
            gridViewVoids.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewVoids.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewVoids.OptionsView.ShowGroupPanel = false;
            gridViewVoids.OptionsCustomization.AllowSort = false;
            gridVoids.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            // The combo editor is attached only when the view already has columns, because the
            // code looks up the "Layer" column by name.
            if (gridViewVoids.Columns.Count > 0)
            {
                //Void Layer Editor
                RepositoryItemComboBox repoCombo = new RepositoryItemComboBox();
                repoCombo.Items.AddRange(validWallGroup);
                gridVoids.RepositoryItems.Add(repoCombo);
                gridViewVoids.Columns["Layer"].ColumnEdit = repoCombo;
            }

            if (m_pModelInfo.MeshAreaLayers == null) m_pModelInfo.MeshAreaLayers = new List<MeshAreaLayer>();
            gridMeshAreas.DataSource = m_pModelInfo.MeshAreaLayers;
            gridViewMeshAreas.OptionsSelection.MultiSelect = true;
            gridViewMeshAreas.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewMeshAreas.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewMeshAreas.OptionsView.ShowGroupPanel = false;
            gridViewMeshAreas.OptionsCustomization.AllowSort = false;
            gridMeshAreas.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            if (gridViewMeshAreas.Columns.Count > 0)
            {
                RepositoryItemComboBox repoCombo = new RepositoryItemComboBox();
                repoCombo.Items.AddRange(validWallGroup);
                gridMeshAreas.RepositoryItems.Add(repoCombo);
                gridViewMeshAreas.Columns["Layer"].ColumnEdit = repoCombo;
            }

            if (m_pModelInfo.BreakLineLayers == null) m_pModelInfo.BreakLineLayers = new List<BreakLineLayer>();
            gridBreakLines.DataSource = m_pModelInfo.BreakLineLayers;
            gridViewBreakLines.OptionsSelection.MultiSelect = true;
            gridViewBreakLines.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewBreakLines.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewBreakLines.OptionsView.ShowGroupPanel = false;
            gridViewBreakLines.OptionsCustomization.AllowSort = false;
            gridBreakLines.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            if (gridViewBreakLines.Columns.Count > 0)
            {
                RepositoryItemComboBox repoCombo = new RepositoryItemComboBox();
                repoCombo.Items.AddRange(validBreakGroup);
                gridBreakLines.RepositoryItems.Add(repoCombo);
                gridViewBreakLines.Columns["Layer"].ColumnEdit = repoCombo;
            }
            // Walls, boundary lines and point sources belong to the first 2D area rather than to
            // the model, so their grids are bound to that area's lists.
            if (twoD != null)
            {
                if (twoD.WallLines == null) twoD.WallLines = new List<WallLine>();
                gridWalls.DataSource = twoD.WallLines;
                gridViewWalls.OptionsSelection.MultiSelect = true;
                gridViewWalls.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
                gridViewWalls.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewWalls.OptionsView.ShowGroupPanel = false;
                gridViewWalls.OptionsCustomization.AllowSort = false;
                gridWalls.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

                if (twoD.BoundaryLines == null) twoD.BoundaryLines = new List<BoundaryLine>();
                gridBoundaryLine.DataSource = twoD.BoundaryLines;
                gridViewBoundaryLine.OptionsSelection.MultiSelect = true;
                gridViewBoundaryLine.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
                gridViewBoundaryLine.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewBoundaryLine.OptionsView.ShowGroupPanel = false;
                gridViewBoundaryLine.OptionsCustomization.AllowSort = false;
                gridBoundaryLine.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
                // Boundary lines get two editors: one for the time series id and one for the
                // rating curve id, each led by a blank entry.
                if (gridViewBoundaryLine.Columns.Count > 0)
                {
                    //TS ID Editor
                    RepositoryItemComboBox repoCombo = new RepositoryItemComboBox();
                    repoCombo.Items.AddRange(tsIdList);
                    gridBoundaryLine.RepositoryItems.Add(repoCombo);
                    gridViewBoundaryLine.Columns["Timeseries"].ColumnEdit = repoCombo;
                    //Rating Curve Editor
                    RepositoryItemComboBox repoCombo2 = new RepositoryItemComboBox();
                    repoCombo2.Items.AddRange(ratingList);
                    gridBoundaryLine.RepositoryItems.Add(repoCombo2);
                    gridViewBoundaryLine.Columns["RatingCurve"].ColumnEdit = repoCombo2;
                }

                if (twoD.PointSources == null) twoD.PointSources = new List<PointSource>();
                gridPointSource.DataSource = twoD.PointSources;
                gridViewPointSource.OptionsSelection.MultiSelect = true;
                gridViewPointSource.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
                gridViewPointSource.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewPointSource.OptionsCustomization.AllowSort = false;
                gridPointSource.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
                if (gridViewPointSource.Columns.Count > 0)
                {
                    //TS ID Editor
                    RepositoryItemComboBox repoCombo = new RepositoryItemComboBox();
                    repoCombo.Items.AddRange(tsIdList);
                    gridPointSource.RepositoryItems.Add(repoCombo);
                    gridViewPointSource.Columns["Timeseries"].ColumnEdit = repoCombo;
                }
            }
            return true;
        }

        /// <summary>
        /// Run needs a loaded model whose first 2D area has at least one mesh; each failing check
        /// shows its own error and stops.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                ServiceModule.ShowMsg("2D model is empty.", MessageCategory.Error, null);
                return false;
            }

            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1)
            {
                ServiceModule.ShowMsg("2D area is empty.", MessageCategory.Error, null);
                return false;
            }

            TwoDAreaInfo twoD = m_pModelInfo.TwoDAreas[0];
            if (twoD == null || twoD.Meshes == null || twoD.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D mesh is empty.", MessageCategory.Error, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without touching the database when no model is loaded; otherwise it
        /// returns the result of the asset service save.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null) return false;
            return AssetService.GetInstance().Save2DModelInfoToDB(m_pModelInfo);
        }

        /// <summary>
        /// Yes saves and keeps the form open if the save fails, No closes without saving, and
        /// Cancel keeps the form open.
        /// </summary>
        private void frmEdit2DModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty) return;
            DialogResult res = System.Windows.Forms.MessageBox.Show("Do you want to save 2D model to DB?", "2D Modeling", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (!SaveData()) e.Cancel = true;
                m_bOK = true;
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            return;
        }

        /// <summary>
        /// Steps run in order: validate, save to the database, check that a SWMM model is loaded,
        /// then start the run in a progress window. Any failing step returns before the progress
        /// window is created.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData()) return;
            if (!SaveData()) return;

            if (m_pModelInfo == null) return;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error, null);
                return;
            }

            ProgressStatusInfo progressStatus = new ProgressStatusInfo("1D/2D Modeling Status");
            progressStatus.Cancelable = true;
            frmCreateProgressStatus frmPS = new frmCreateProgressStatus();
            frmPS.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWork2DRun);
            if (!frmPS.Init(progressStatus, true)) return;
            // DoWork2DRun reads ModelService's ProgressStatusInfo without a null check, so it must
            // be set before the worker runs.
            ModelService.GetInstance().ProgressStatusInfo = progressStatus;

            frmPS.Show();
            // Marks the form dirty after a run, so closing afterwards asks whether to save.
            m_bDirty = true;
            return;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread and blocks there until the asynchronous model run
        /// finishes, so the UI stays responsive. It publishes the worker and its event args through
        /// ProgressStatusInfo, and the run only uses the first 2D area.
        /// </summary>
        private void DoWork2DRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            TwoDAreaInfo pTwoDAreaInfo = m_pModelInfo.TwoDAreas[0];
            if (ModelModule.RunSWMMModel(0, false, null, pTwoDAreaInfo, null).GetAwaiter().GetResult())
            {
                // The time combo and the document windows are UI objects, so after a successful
                // run they are refreshed through the WPF dispatcher instead of from the worker
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ModelWrapper.PopulateTimeCombo(cmbTime, true);
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateTimeControls();
                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                });
            }
            // The shared progress status is cleared after both success and failure, but an
            // exception thrown by the run skips this line.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Opens the report for the active scenario; a missing registration or an empty path
        /// returns silently, and only a path to a file that does not exist shows an error.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;
            string sSRPath = AssetService.GetInstance().GetModelReportPath(regInfo.ActiveScenario);
            if (string.IsNullOrEmpty(sSRPath)) return;
            if (!File.Exists(sSRPath))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error, null);
                return;
            }
            ModelService.GetInstance().OpenReport(sSRPath);
        }

        /// <summary>
        /// Clears the void list in place only after the user answers Yes; No and Cancel both leave
        /// it as it is.
        /// </summary>
        private void btnVoidClear_Click(object sender, EventArgs e)
        {
            if (gridVoids.DataSource == null) return;
            List<VoidLayer> list = gridVoids.DataSource as List<VoidLayer>;
            if (list == null || list.Count < 1) return;
            DialogResult res = MessageBox.Show("Do you want to clear void layers?", "2D Modeling", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes) return;
            list.Clear();
            gridViewVoids.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Appends a blank void layer whose fields are then filled in through the grid, creating a
        /// list first if the grid has no data source.
        /// </summary>
        private void btnVoidAdd_Click(object sender, EventArgs e)
        {
            if (gridVoids.DataSource == null) gridVoids.DataSource = new List<VoidLayer>();
            List<VoidLayer> list = gridVoids.DataSource as List<VoidLayer>;
            list.Add(new VoidLayer());
            gridViewVoids.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused object from the bound list by reference; m_bDirty is set even when
        /// the data source is not a void list and nothing was removed.
        /// </summary>
        private void btnVoidDelete_Click(object sender, EventArgs e)
        {
            if (gridViewVoids.GetFocusedRow() == null) return;
            VoidLayer layer = gridViewVoids.GetFocusedRow() as VoidLayer;
            if (layer == null) return;
            List<VoidLayer> list = gridVoids.DataSource as List<VoidLayer>;
            if (list != null)
            { 
                list.Remove(layer);
                gridViewVoids.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Appends a blank mesh area layer in the same way void layers are added, creating a list
        /// when the grid has no data source.
        /// </summary>
        private void btnMeshAdd_Click(object sender, EventArgs e)
        {
            if (gridMeshAreas.DataSource == null) gridMeshAreas.DataSource = new List<MeshAreaLayer>();
            List<MeshAreaLayer> list = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            list.Add(new MeshAreaLayer());
            gridViewMeshAreas.RefreshData();
            m_bDirty = true;
        }
    }
}
