/*
 * Shows a dialog for editing one 2D model and running it. Init loads the model, either the one
 * passed in or one fetched by name from the asset service. It binds the model's lists and its
 * first 2D area's lists to DevExpress grids, and that area to a property grid, so grid edits
 * change the model objects in place. Ctrl+V pastes tab-separated text into any grid. Edits, runs
 * and a passed-in model set the dirty flag, which makes closing ask whether to save to the
 * database. Run validates and saves the model, then simulates it on a background worker behind a
 * progress form.
 */
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CyneTra.AquaView.Contracts;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.Win32;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.SWMM;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing.Events;
using System.IO;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using CyneTra.Core;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Internal.Catalog.Views;
using static System.Resources.ResXFileRef;

namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Model name from Init; ReadData writes it over the loaded model's Name and uses it in the
        /// window title.
        /// </summary>
        private string m_sName = "";
        /// <summary>
        /// Model being edited; the grids and property grid are bound to its lists and its first 2D
        /// area.
        /// </summary>
        private TwoDModelInfo m_pModelInfo = null;
        /// <summary>
        /// Optional model handed to Init; when set, it is used instead of a database load and the
        /// form starts dirty.
        /// </summary>
        private TwoDModelInfo m_pInitialModelInfo = null;
        /// <summary>
        /// Set to true only by a successful SaveData, so a caller can tell whether anything was
        /// stored.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Drives the save prompt in FormClosing; set by edits, runs and a passed-in model, and
        /// never cleared by saving.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Active time step from DocWinData, also used as the index into the time combo when in
        /// range.
        /// </summary>
        public long m_nTimeStep = 0;

        /// <summary>
        /// True only while Init runs InitControls and ReadData.
        /// </summary>
        private bool m_bInit = false;
        private bool m_bStop = false;

        private System.ComponentModel.IContainer components = null;

        private ToolStrip toolStrip7;
        private ToolStripButton btnRun;
        private Panel panel1;
        private XtraTabControl tabControl1;
        private XtraTabPage tabPageVoids;
        private DevExpress.XtraGrid.GridControl gridVoids;
        private GridView gridViewVoids;
        private ToolStripButton toolStripButton11;
        private ToolStripButton toolStripButton12;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        private ToolStripButton toolStripButton15;
        private XtraTabPage tabPageMeshAreas;
        private DevExpress.XtraGrid.GridControl gridMeshAreas;
        private GridView gridViewMeshAreas;
        private XtraTabPage tabPageWalls;
        private DevExpress.XtraGrid.GridControl gridWalls;
        private GridView gridViewWalls;
        private XtraTabPage tabPageBreakLines;
        private DevExpress.XtraGrid.GridControl gridBreakLines;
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
        private DevExpress.XtraGrid.GridControl gridBoundaryLine;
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
        private DevExpress.XtraGrid.GridControl gridPointSource;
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
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton btnWallProperties;

        /// <summary>
        /// Getter returns the clipboard's text, or an empty string when the clipboard is empty or
        /// holds no text; setter puts the value on the clipboard.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject iData = Clipboard.GetDataObject();
                if (iData == null)
                    return "";
                else if (iData.GetDataPresent(DataFormats.Text))
                    return (string)iData.GetData(DataFormats.Text);
                else
                    return "";

            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Picks the grid view by the selected tab page's designer name, so renaming a page breaks
        /// this match; the Options page and any other page give null, which turns paste into a
        /// no-op.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView GetActiveGridView()
        {
            if (tabControl1.SelectedTabPage.Name == "tabPageVoids")
                return gridViewVoids;
            else if (tabControl1.SelectedTabPage.Name == "tabPageMeshAreas")
                return gridViewMeshAreas;
            else if (tabControl1.SelectedTabPage.Name == "tabPageBreakLines")
                return gridViewBreakLines;
            else if (tabControl1.SelectedTabPage.Name == "tabPageWalls")
                return gridViewWalls;
            else if (tabControl1.SelectedTabPage.Name == "tabPageBoundaryLines")
                return gridViewBoundaryLine;
            else if (tabControl1.SelectedTabPage.Name == "tabPagePointSources")
                return gridViewPointSource;
            else
                return null;
        }

        /// <summary>
        /// Ctrl+V handler shared by every grid. Clipboard text is split on CR and LF with empty
        /// entries dropped, so "a\tb\r\nc\td\r\n" yields two lines. Lines fill consecutive rows
        /// from the focused row, and the loop stops once the next handle is invalid, so pasting
        /// never adds rows. Example: with rows 0 to 4 and focus on row 3, four lines write rows 3
        /// and 4, then the loop stops. Any exception ends the paste with no message.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Control) && (e.KeyCode == Keys.V))
                {
                    String[] lines = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length < 1) return;

                    DevExpress.XtraGrid.Views.Grid.GridView gridView = GetActiveGridView();
                    if (gridView == null) return;

                    int rowHandle = gridView.FocusedRowHandle;
                    foreach (string line in lines)
                    {
                        // Post-increment writes the current row first, then moves the handle
                        // checked below to the next row.
                        AddRow(gridView, line, rowHandle++);
                        if (!gridView.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }

                    }
                    // Marks the key as consumed so the grid's own paste handling does not also
                    // run.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one tab-separated line into a row, starting at the focused column's visible
        /// index, so each pasted line lines up under the same column. Values past the last visible
        /// column are dropped. Example: with focus on visible column 2 of 4 and a line "x\ty\tz", x
        /// goes to column 2, y to column 3, and z is ignored. Values are passed as strings; the
        /// grid handles conversion to the column type.
        /// </summary>
        private void AddRow(DevExpress.XtraGrid.Views.Grid.GridView gridView, string data, int rowHandle)
        {
            if (data == string.Empty) return;
            string[] values = data.Split('\t');
            int firstColumnVisibleIndex = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < values.Length; i++)
            {
                if (firstColumnVisibleIndex + i >= gridView.VisibleColumns.Count) return;
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[firstColumnVisibleIndex + i], values[i]);
            }

        }

        /// <summary>
        /// Builds only the designer controls; Init must be called before the form shows any model.
        /// </summary>
        public frmEdit2DModel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads controls and then data, and skips ReadData when InitControls fails. Returns false
        /// when no model is found for the name. A passed-in model marks the form dirty, so closing
        /// asks to save it even if the user changes nothing.
        /// </summary>
        public bool Init(string sName, TwoDModelInfo pInitialModelInfo=null)
        {
            m_sName = sName;
            m_pInitialModelInfo = pInitialModelInfo;
            m_bInit = true;
            bool bRet = InitControls();
            if(bRet) bRet = ReadData();
            m_bInit = false;


            if (bRet && pInitialModelInfo != null) m_bDirty = true;

            return bRet;
        }

        private bool InitControls()
        {
            // Fills the time combo, then selects the active step only when it indexes an existing
            // item; otherwise the combo keeps its default selection.
            ModelWrapper.PopulateTimeCombo(cmbTime, false);
            m_nTimeStep = DocWinData.Instance.GetActiveTimeStep();
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = (int)m_nTimeStep;
            }
            // Sets the static raster-name list on DEMStringConverter; this happens before ReadData
            // assigns the area to the property grid.
            CyneTra.Editor.DEMStringConverter.DEMLayerList = GetDEMList();

            return true;
        }

        /// <summary>
        /// Collects the names of every raster layer in the active map, including layers inside
        /// groups because the list is flattened. Returns null, not an empty list, when no map view
        /// is active.
        /// </summary>
        private List<string> GetDEMList()
        {
            if (MapView.Active == null) return null;
            var rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            List<string> sList = new List<string>();
            foreach (var rasterLayer in rasterLayers)
            {
                sList.Add(rasterLayer.Name);
            }

            return sList;
        }
        #region Data read/save
        private bool ReadData()
        {
            // A passed-in model takes priority; otherwise the model is loaded by name.
            m_pModelInfo = m_pInitialModelInfo ?? AssetService.GetInstance().Get2DModelInfo(m_sName);
            if (m_pModelInfo == null) return false;
            m_pModelInfo.Name = m_sName;
            this.Text = "2D Modeling - " + m_sName;

            // Two separate layer-name lists: the first feeds the void and mesh-area Layer combos,
            // the second the break-line Layer combo.
            string[] sLayerNames = GISTools.GetLayerList(4).ToArray();
            string[] sPSLayerNames = GISTools.GetLayerList(3).ToArray();
            // Defaults hold a single empty entry, so the combos still offer a blank choice when no
            // SWMM model or items exist.
            string[] sTSNames = new string[] { "" };
            string[] sCUNames = new string[] { "" };

            SWMMModelInfo mModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (mModelInfo != null)
            {
                if (mModelInfo.TimeSeries != null && mModelInfo.TimeSeries.Count > 0)
                {
                    // Prepends an empty entry. Example: ids ["TS1","TS2"] resize to
                    // ["TS1","TS2",null]; the overlapping copy gives ["TS1","TS1","TS2"]; setting
                    // index 0 gives ["","TS1","TS2"].
                    sTSNames = mModelInfo.TimeSeries.Select(p => p.AssetId).ToArray();
                    Array.Resize(ref sTSNames, sTSNames.Length + 1);
                    Array.Copy(sTSNames, 0, sTSNames, 1, sTSNames.Length - 1); // make first value empty
                    sTSNames[0] = "";
                }

                if (mModelInfo.Curves != null && mModelInfo.Curves.Count > 0)
                {
                    // Same empty-first layout for rating-curve ids.
                    sCUNames = mModelInfo.Curves.Select(p => p.AssetId).ToArray();
                    Array.Resize(ref sCUNames, sCUNames.Length + 1);
                    Array.Copy(sCUNames, 0, sCUNames, 1, sCUNames.Length - 1); // make first value empty
                    sCUNames[0] = "";
                }
            }

            // Guarantees at least one 2D area, because this form edits only TwoDAreas[0].
            if (m_pModelInfo.TwoDAreas == null) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
            if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());

            TwoDAreaInfo pTwoDAreaInfo = m_pModelInfo.TwoDAreas[0];
            // The property grid edits the area object itself, so its changes are saved with the
            // model.
            propertyGrid1.SelectedObject = pTwoDAreaInfo;

            //void layer
            if (m_pModelInfo.VoidLayers == null) m_pModelInfo.VoidLayers = new List<VoidLayer>();
            // Each grid gets the same setup: multi-row selection, no headers on copy, no group
            // panel and no sorting. This keeps row handles in list order, which paste depends on.
            gridVoids.DataSource = m_pModelInfo.VoidLayers;
            gridViewVoids.OptionsSelection.MultiSelect = true;
            gridViewVoids.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridViewVoids.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewVoids.OptionsView.ShowGroupPanel = false;
            gridViewVoids.OptionsCustomization.AllowSort = false;

            // The handler is attached on each ReadData call; Init is the only caller here.
            gridVoids.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            // The Layer combo is attached only when the view already has columns.
            if (gridViewVoids.Columns.Count > 0)
            {
                RepositoryItemComboBox item = new RepositoryItemComboBox();
                item.Items.AddRange(sLayerNames);
                gridVoids.RepositoryItems.Add(item);
                gridViewVoids.Columns["Layer"].ColumnEdit = item;
            }

            //mesh area
            if (m_pModelInfo.MeshAreaLayers == null) m_pModelInfo.MeshAreaLayers = new List<MeshAreaLayer>();
            gridMeshAreas.DataSource = m_pModelInfo.MeshAreaLayers;
            gridViewMeshAreas.OptionsSelection.MultiSelect = true;
            gridViewMeshAreas.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridViewMeshAreas.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewMeshAreas.OptionsView.ShowGroupPanel = false;
            gridViewMeshAreas.OptionsCustomization.AllowSort = false;

            gridMeshAreas.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            if (gridViewMeshAreas.Columns.Count > 0)
            {
                RepositoryItemComboBox item = new RepositoryItemComboBox();
                item.Items.AddRange(sLayerNames);
                gridMeshAreas.RepositoryItems.Add(item);
                gridViewMeshAreas.Columns["Layer"].ColumnEdit = item;
            }

            //breakline
            if (m_pModelInfo.BreakLineLayers == null) m_pModelInfo.BreakLineLayers = new List<BreakLineLayer>();
            gridBreakLines.DataSource = m_pModelInfo.BreakLineLayers;
            gridViewBreakLines.OptionsSelection.MultiSelect = true;
            gridViewBreakLines.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridViewBreakLines.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewBreakLines.OptionsView.ShowGroupPanel = false;
            gridViewBreakLines.OptionsCustomization.AllowSort = false;

            gridBreakLines.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            if (gridViewBreakLines.Columns.Count > 0)
            {
                RepositoryItemComboBox item = new RepositoryItemComboBox();
                item.Items.AddRange(sPSLayerNames);
                gridBreakLines.RepositoryItems.Add(item);
                gridViewBreakLines.Columns["Layer"].ColumnEdit = item;
            }

            // Walls, boundary lines and point sources belong to the first area rather than to the
            // model, so they are bound only when that area exists.
            if (pTwoDAreaInfo != null)
            {
                //wall
                if (pTwoDAreaInfo.WallLines == null) pTwoDAreaInfo.WallLines = new List<WallLine>();
                // Null lists are replaced before binding, so each grid always edits a list owned
                // by the area.
                gridWalls.DataSource = pTwoDAreaInfo.WallLines;
                gridViewWalls.OptionsSelection.MultiSelect = true;
                gridViewWalls.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
                gridViewWalls.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewWalls.OptionsView.ShowGroupPanel = false;
                gridViewWalls.OptionsCustomization.AllowSort = false;
                gridWalls.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

                //boundary line
                if (pTwoDAreaInfo.BoundaryLines == null) pTwoDAreaInfo.BoundaryLines = new List<BoundaryLine>();
                gridBoundaryLine.DataSource = pTwoDAreaInfo.BoundaryLines;
                gridViewBoundaryLine.OptionsSelection.MultiSelect = true;
                gridViewBoundaryLine.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
                gridViewBoundaryLine.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewBoundaryLine.OptionsView.ShowGroupPanel = false;
                gridViewBoundaryLine.OptionsCustomization.AllowSort = false;
                gridBoundaryLine.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);


                // Boundary lines take both a time series and a rating curve, each picked from the
                // empty-first id lists built above.
                if (gridViewBoundaryLine.Columns.Count > 0)
                {
                    RepositoryItemComboBox item = new RepositoryItemComboBox();
                    item.Items.AddRange(sTSNames);
                    gridBoundaryLine.RepositoryItems.Add(item);
                    gridViewBoundaryLine.Columns["Timeseries"].ColumnEdit = item;

                    RepositoryItemComboBox item1 = new RepositoryItemComboBox();
                    item1.Items.AddRange(sCUNames);
                    gridBoundaryLine.RepositoryItems.Add(item1);
                    gridViewBoundaryLine.Columns["RatingCurve"].ColumnEdit = item1;
                }

                //point source
                if (pTwoDAreaInfo.PointSources == null) pTwoDAreaInfo.PointSources = new List<PointSource>();
                gridPointSource.DataSource = pTwoDAreaInfo.PointSources;
                gridViewPointSource.OptionsSelection.MultiSelect = true;
                gridViewPointSource.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
                gridViewPointSource.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
                gridViewPointSource.OptionsCustomization.AllowSort = false;

                gridPointSource.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

                // Point sources get only a time-series picker.
                if (gridViewPointSource.Columns.Count > 0)
                {
                    RepositoryItemComboBox item = new RepositoryItemComboBox();
                    item.Items.AddRange(sTSNames);
                    gridPointSource.RepositoryItems.Add(item);
                    gridViewPointSource.Columns["Timeseries"].ColumnEdit = item;
                }
            }


            return true;
        }

        /// <summary>
        /// Checks in order: a model, at least one 2D area, and at least one mesh in the first area.
        /// The first failure shows an error and returns false, so Run refuses to start without a
        /// mesh.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                ServiceModule.ShowMsg("2D model is empty.", MessageCategory.Error);
                return false;
            }

            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1)
            {
                ServiceModule.ShowMsg("2D area is empty.", MessageCategory.Error);
                return false;
            }

            TwoDAreaInfo pTwoDAreaInfo = m_pModelInfo.TwoDAreas[0];
            if(pTwoDAreaInfo == null || pTwoDAreaInfo.Meshes == null || pTwoDAreaInfo.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D mesh is empty.", MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the whole model to the database. Only after that succeeds does it record this
        /// model's name on the current SWMM model info and set m_bOK. A failed save returns false
        /// and changes neither.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null) return false;
            if (!AssetService.GetInstance().Save2DModelInfoToDB(m_pModelInfo)) return false;

            // The saved model is the current scenario's 2D model, as a run of it makes it.
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo != null) pSWMMModelInfo.TwoDModel = m_pModelInfo.Name;
            m_bOK = true;
            return true;
        }
        #endregion Data read/save
        /// <summary>
        /// Prompts only when dirty. Yes saves and keeps the form open if the save fails, No closes
        /// without saving, and Cancel keeps the form open.
        /// </summary>
        private void frmEdit2DModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty) return;
            DialogResult res = MessageBox.Show("Do you want to save 2D model to DB?", "2D Modeling", MessageBoxButtons.YesNoCancel);
            if (res == System.Windows.Forms.DialogResult.Yes)
            {
                if (!SaveData()) e.Cancel = true;
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        #region RUN
        /// <summary>
        /// Validates and saves, then starts the run. The progress form's worker runs DoWork2DRun.
        /// The method returns right after showing the non-modal progress form, so the simulation
        /// continues after the click handler ends.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData()) return;
            if (!SaveData()) return;
            // Run needs the SWMM model info as well, because the 2D area is simulated through the
            // SWMM run.
            if (m_pModelInfo == null) return;


            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }

            ProgressStatusInfo pProgressStatusInfo = new ProgressStatusInfo("1D/2D Modeling Status");
            pProgressStatusInfo.Cancelable = true;

            frmCreateProgressStatus frmProgressStatus = new frmCreateProgressStatus();
            // The DoWork handler is attached before Init and Show, so it is in place whenever the
            // worker starts.
            frmProgressStatus.BackgroundWorker.DoWork += DoWork2DRun;
            if (!frmProgressStatus.Init(pProgressStatusInfo, true)) return;
            // The status object is stored on the service before showing the form, because
            // DoWork2DRun reads it from there rather than from this method.
            ModelService.GetInstance().ProgressStatusInfo = pProgressStatusInfo;
            frmProgressStatus.Show();

            // Marks the form dirty after a run, so closing asks to save again.
            m_bDirty = true;
        }
        /// <summary>
        /// Runs on the worker thread. It copies the worker and its event args onto the shared
        /// status object that is passed to the run. Then it blocks on RunSWMMModel, passing only
        /// the first 2D area and the model name. On success it refreshes the UI. Finally it removes
        /// the status object from the service.
        /// </summary>
        private void DoWork2DRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            //set progress status
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];

            // GetAwaiter().GetResult() blocks this worker thread until the asynchronous run
            // finishes and returns its success flag.
            if (ModelModule.RunSWMMModel(0, false, null, p2DArea, null, m_pModelInfo.Name, ModelService.GetInstance().ProgressStatusInfo).GetAwaiter().GetResult())
            {
                // Controls belong to the UI thread, so the refresh is sent to the application
                // dispatcher, and Invoke waits for it to finish.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Refills the time combo with the time steps the run just produced.
                    ModelWrapper.PopulateTimeCombo(cmbTime, true);
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateTimeControls();

                    // 디지털 트윈 데이터 소환함수
                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                });
            }

            // Cleared whether the run succeeded or failed.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }
        #endregion RUN

        /// <summary>
        /// Opens the model report for the active scenario. It returns silently when no asset
        /// registration or no path exists, and shows an error only when a path exists but the file
        /// does not.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            string sFilePathName = AssetService.GetInstance().GetModelReportPath(pAssetRegInfo.ActiveScenario, true);
            if (string.IsNullOrEmpty(sFilePathName)) return;
            if (!File.Exists(sFilePathName))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error);
                return;
            }

            ModelService.GetInstance().OpenReport(sFilePathName);
        }

        #region void
        /// <summary>
        /// Asks for confirmation only when there are rows to clear. It empties the bound list in
        /// place, so the model's VoidLayers becomes empty too.
        /// </summary>
        private void btnVoidClear_Click(object sender, EventArgs e)
        {
            if (gridVoids.DataSource == null) return;
            List<VoidLayer> list = gridVoids.DataSource as List<VoidLayer>;
            if (list == null || list.Count < 1) return;

            DialogResult res = MessageBox.Show("Do you want to clear void layers?", "2D Modeling", MessageBoxButtons.YesNo);
            if (res != System.Windows.Forms.DialogResult.Yes) return;

            list.Clear();
            gridViewVoids.RefreshData();
            m_bDirty = true;

        }

        /// <summary>
        /// Appends a blank void row for the user to fill in through the Layer combo, then refreshes
        /// the view so the new row appears.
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
        /// Removes only the focused row's object from the bound list, even when several rows are
        /// selected.
        /// </summary>
        private void btnVoidDelete_Click(object sender, EventArgs e)
        {
            if (gridViewVoids.GetFocusedRow() == null) return;
            VoidLayer pVoidLayer = gridViewVoids.GetFocusedRow() as VoidLayer;
            if (pVoidLayer == null) return;

            List<VoidLayer> list = gridVoids.DataSource as List<VoidLayer>;
            if (list != null)
            {
                list.Remove(pVoidLayer);
                gridViewVoids.RefreshData();
            }
            m_bDirty = true;
        }
        #endregion void
    }
}
