/*
 * Shows the pipe score results of one named inspection in a read-only grid and can draw them onto
 * the ArcGIS Pro map. Init trims and stores the inspection name, then reads a JSON list of
 * PipeScoreResult from a PipeScore folder under the pipe asset data path; if that file is missing,
 * it first tries to produce it by running the sewer inspection workflow. The loaded list is the
 * form's shared state: the grid binds to it or to filtered copies of it, and the zoom and HoloView
 * buttons act on the focused row. Drawing runs on a progress form's background worker, which waits
 * on an async routine that rewrites a PipeScore feature class in the project's file geodatabase
 * from the matching pipe features.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Application;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WBHelper = CyneTra.Core.Utl.WinAPI;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Tool window for one inspection; construct it, then call Init and show it only if Init
    /// returned true, since all data loading happens there.
    /// </summary>
    public class frmPipeScore : Form
    {
        /// <summary>
        /// Asset-type key passed to the asset service, GIS selection lookup and layer-name lookup
        /// whenever this form asks about pipes.
        /// </summary>
        private const int PipeAssetID = 8;

        /// <summary>
        /// Toolbar controls are created once with the form and wired up in ConfigureToolbar; none
        /// are added through a designer.
        /// </summary>
        private readonly ToolStrip toolStrip1 = new ToolStrip();
        private readonly ToolStripButton btnSelect = new ToolStripButton();
        private readonly ToolStripButton btnAllRecords = new ToolStripButton();
        private readonly ToolStripButton btnSelectedRecords = new ToolStripButton();
        private readonly ToolStripSeparator toolStripSeparator9 = new ToolStripSeparator();
        private readonly ToolStripButton btnZoom = new ToolStripButton();
        private readonly ToolStripButton btnHoloView = new ToolStripButton();
        private readonly ToolStripSeparator toolStripSeparator3 = new ToolStripSeparator();
        private readonly ToolStripButton btnDrawPipeScore = new ToolStripButton();

        /// <summary>
        /// The grid's only view; columns are defined in code by ConfigureColumns rather than
        /// generated from the data source.
        /// </summary>
        private readonly GridControl grid = new GridControl();
        private readonly GridView gridMaster = new GridView();

        /// <summary>
        /// Set by Init to the trimmed name; used as the JSON file name, the window title and the
        /// key for loading inspection info in TryGeneratePipeScoreFile and the HoloView action.
        /// </summary>
        private string m_sInspectionName = string.Empty;
        /// <summary>
        /// Full result list as loaded from JSON; never null after a successful load. The selection
        /// filter binds new lists instead of changing this one, so All Records can always restore
        /// every row.
        /// </summary>
        private List<PipeScoreResult> m_pPipeScores = new List<PipeScoreResult>();

        /// <summary>
        /// Trimmed inspection name from the last Init call, or empty before Init.
        /// </summary>
        public string InspectionName
        {
            get { return m_sInspectionName; }
        }

        /// <summary>
        /// Builds controls and handlers only; the grid stays empty until Init loads data.
        /// </summary>
        public frmPipeScore()
        {
            InitializeControl();
        }

        /// <summary>
        /// Returns false when the trimmed name is empty (after a message) or when loading fails, so
        /// the caller can skip showing the form. Example: " A1 " becomes "A1", the title becomes
        /// "Pipe Score - A1" and the file looked up is A1.json.
        /// </summary>
        public bool Init(string sInspectionName)
        {
            m_sInspectionName = (sInspectionName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(m_sInspectionName))
            {
                MessageBox.Show("Inspection name is empty.", "Pipe Score");
                return false;
            }

            Text = "Pipe Score - " + m_sInspectionName;
            return LoadPipeScoreData();
        }

        private void InitializeControl()
        {
            Width = 1200;
            Height = 600;
            StartPosition = FormStartPosition.CenterScreen;
            // KeyPreview lets the form's KeyUp handler see Escape even while the grid has focus.
            KeyPreview = true;
            Padding = new Padding(10, 0, 10, 12);
            Icon = GetReportIcon();

            ConfigureToolbar();

            // The toolbar is added after the grid, which puts it at the back of the z-order;
            // WinForms docks back-most controls first, so the toolbar claims the top band and the
            // fill-docked grid takes what is left.
            grid.Dock = DockStyle.Fill;
            grid.MainView = gridMaster;
            grid.ViewCollection.Add(gridMaster);
            Controls.Add(grid);
            Controls.Add(toolStrip1);

            // Rows can be selected in groups but never edited; actions use the focused row only.
            gridMaster.OptionsBehavior.Editable = false;
            gridMaster.OptionsSelection.MultiSelect = true;
            gridMaster.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridMaster.OptionsView.ColumnAutoWidth = false;
            gridMaster.OptionsView.ShowFooter = false;
            gridMaster.OptionsView.ShowGroupPanel = true;

            Shown += frmPipeScore_Shown;
            KeyUp += frmPipeScore_KeyUp;
        }

        private void ConfigureToolbar()
        {
            // Toolbar images come from the resource set of frmPipeDraftRehab; any key not found
            // there falls back to the generic application icon in GetToolbarImage.
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeDraftRehab));
            toolStrip1.Dock = DockStyle.Top;
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                btnSelect,
                btnAllRecords,
                btnSelectedRecords,
                toolStripSeparator9,
                btnZoom,
                btnHoloView,
                toolStripSeparator3,
                btnDrawPipeScore
            });
            toolStrip1.Name = "toolStrip1";
            toolStrip1.TabIndex = 13;
            toolStrip1.Text = "toolStrip1";

            ConfigureImageButton(btnSelect, "Select", "Select assets on the map", GetToolbarImage(resources, "btnSelect.Image"), btnSelect_Click);
            ConfigureImageButton(btnAllRecords, "All Records", "Show all records", GetToolbarImage(resources, "btnAllRecords.Image"), btnAllRecords_Click);
            ConfigureImageButton(btnSelectedRecords, "Selected Records", "Show selected records only", GetToolbarImage(resources, "btnSelectedRecords.Image"), btnSelectedRecords_Click);
            ConfigureImageButton(btnZoom, "Zoom", "Zoom to pipe", GetToolbarImage(resources, "btnZoom.Image"), btnZoom_ClickAsync);
            ConfigureImageButton(btnHoloView, "HoloView", "Display inspection in HoloView", GetToolbarImage(resources, "btnHoloView.Image"), btnHoloView_Click);

            // This button keeps the default display style, so it shows its text beside the image,
            // unlike the image-only buttons set up above; its image uses the btnDrawDraft key.
            btnDrawPipeScore.Image = GetToolbarImage(resources, "btnDrawDraft.Image");
            btnDrawPipeScore.ImageTransparentColor = Color.Magenta;
            btnDrawPipeScore.Name = "btnDrawPipeScore";
            btnDrawPipeScore.Size = new Size(119, 24);
            btnDrawPipeScore.Text = "Draw Pipe Score";
            btnDrawPipeScore.Click += btnDrawPipeScore_Click;
        }

        /// <summary>
        /// Borrows the window icon from the asset detail report form's resources, falling back to
        /// the system application icon when the resource is missing or not an Icon.
        /// </summary>
        private static Icon GetReportIcon()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Report.frmAssetDetailReport));
            return resources.GetObject("$this.Icon") as Icon ?? SystemIcons.Application;
        }

        private static Image GetToolbarImage(System.ComponentModel.ComponentResourceManager pResources, string sName)
        {
            return pResources.GetObject(sName) as Image ?? SystemIcons.Application.ToBitmap();
        }

        /// <summary>
        /// Shared setup for the image-only buttons. The control name is the text with spaces
        /// removed, so "All Records" gives "btnAllRecords". The handler is appended on every call,
        /// so each button should go through here once.
        /// </summary>
        private static void ConfigureImageButton(ToolStripButton pButton, string sText, string sToolTip, Image pImage, EventHandler pHandler)
        {
            pButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            pButton.Image = pImage;
            pButton.ImageTransparentColor = Color.Magenta;
            pButton.Name = "btn" + sText.Replace(" ", "");
            pButton.Size = new Size(24, 24);
            pButton.Text = sText;
            pButton.ToolTipText = sToolTip;
            pButton.Click += pHandler;
        }

        /// <summary>
        /// Finds or generates the JSON report, deserializes it into m_pPipeScores and binds the
        /// grid. Returns false only when no file can be found or produced, or reading or parsing
        /// throws; an empty report still returns true with a warning.
        /// </summary>
        private bool LoadPipeScoreData()
        {
            string sFile = GetPipeScoreFilePath();
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
            {
                // With an empty path the generator may still run the workflow, but it reports
                // failure because its success check needs a path to test.
                if (!TryGeneratePipeScoreFile(sFile))
                {
                    MessageBox.Show("Could not find pipe score report file:\n" + sFile + "\n\nRun Score and Rehab to generate it.", "Pipe Score");
                    return false;
                }
            }

            try
            {
                string sJson = File.ReadAllText(sFile);
                // A file whose JSON is the literal null yields an empty list instead of null,
                // keeping the non-null rule for m_pPipeScores.
                m_pPipeScores = JsonConvert.DeserializeObject<List<PipeScoreResult>>(sJson) ?? new List<PipeScoreResult>();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not read pipe score report file.\n" + ex.Message, "Pipe Score");
                return false;
            }

            // The data source is set before the columns are rebuilt, and RefreshData then redraws
            // the rows under the new columns.
            grid.DataSource = m_pPipeScores;
            ConfigureColumns();
            gridMaster.RefreshData();

            if (m_pPipeScores.Count < 1)
                ServiceModule.ShowMsg("Pipe score report is empty.", MessageCategory.Warning);

            return true;
        }

        /// <summary>
        /// Tries to create the report for the current inspection by running the pipe workflow.
        /// Returns false with no message when there is no inspection info or no inspections, or
        /// when anything throws; otherwise success is judged only by whether the expected file
        /// exists afterwards.
        /// </summary>
        private bool TryGeneratePipeScoreFile(string sFile)
        {
            try
            {
                PipeInspectionInfo pPipeInspectionInfo = AssetService.GetInstance().GetPipeInspectionInfo(m_sInspectionName);
                if (pPipeInspectionInfo == null || pPipeInspectionInfo.Inspections == null || pPipeInspectionInfo.Inspections.Count < 1)
                    return false;

                // Pipe lengths are computed asynchronously and passed with the inspection info
                // into the workflow.
                Task<Dictionary<string, double>> pLengthTask = frmPipeInspection.CreateInspectionPipeLengthDictionaryAsync(pPipeInspectionInfo.Inspections);
                // Blocks until the length task finishes, polling every 100 ms and pumping Windows
                // messages between polls so the UI thread keeps handling messages while it waits.
                while (!pLengthTask.Wait(100))
                    System.Windows.Forms.Application.DoEvents();

                var pWorkflow = new SewerInspectionWorkflow();
                pWorkflow.RunPipe(pPipeInspectionInfo, pLengthTask.Result);

                return !string.IsNullOrEmpty(sFile) && File.Exists(sFile);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when the pipe asset data folder is unknown; otherwise the result
        /// is that folder, then PipeScore, then the inspection name plus .json.
        /// </summary>
        private string GetPipeScoreFilePath()
        {
            string sFolder = AssetService.GetInstance().GetAssetDataPath(PipeAssetID, true);
            if (string.IsNullOrEmpty(sFolder)) return string.Empty;
            return Path.Combine(sFolder, "PipeScore", m_sInspectionName + ".json");
        }

        /// <summary>
        /// Rebuilds the fixed column set. Field names must match PipeScoreResult property names for
        /// binding and match the feature-class fields written by SetPipeScoreRowValues. The
        /// quick-score columns get no format because they hold text.
        /// </summary>
        private void ConfigureColumns()
        {
            gridMaster.Columns.Clear();
            AddColumn("PipeID", "Pipe ID", 120);
            AddColumn("PipeLength", "Pipe Length", 110, "N2");
            AddColumn("Date", "Date", 100, "d");
            AddColumn("PeakScore", "Peak Score", 95, "N0");
            AddColumn("QuickScore", "Quick Score", 100);
            AddColumn("TotalScore", "Total Score", 95, "N0");
            AddColumn("MeanScore", "Mean Score", 95, "N1");
            AddColumn("StructuralPeakScore", "Structural Peak Score", 140, "N0");
            AddColumn("StructuralQuickScore", "Structural Quick Score", 140);
            AddColumn("StructuralTotalScore", "Structural Total Score", 140, "N0");
            AddColumn("StructuralMeanScore", "Structural Mean Score", 140, "N1");
            AddColumn("OMPeakScore", "OM Peak Score", 110, "N0");
            AddColumn("OMQuickScore", "OM Quick Score", 120);
            AddColumn("OMTotalScore", "OM Total Score", 120, "N0");
            AddColumn("OMMeanScore", "OM Mean Score", 120, "N1");
            AddColumn("CountOfDefects", "Count of Defects", 125, "N0");
            AddColumn("CountOfDefectsPer100Length", "Count of Defects per 100 Length", 210, "N0");
        }

        /// <summary>
        /// A format of "d" is treated as a date format and any other non-empty format as numeric,
        /// so "N2" shows two decimals; an empty format leaves the column's default display.
        /// </summary>
        private void AddColumn(string sFieldName, string sCaption, int nWidth, string sFormat = "")
        {
            GridColumn pColumn = gridMaster.Columns.AddVisible(sFieldName, sCaption);
            pColumn.Width = nWidth;
            pColumn.OptionsColumn.AllowEdit = false;
            if (!string.IsNullOrEmpty(sFormat))
            {
                pColumn.DisplayFormat.FormatString = sFormat;
                pColumn.DisplayFormat.FormatType = sFormat == "d" ? DevExpress.Utils.FormatType.DateTime : DevExpress.Utils.FormatType.Numeric;
            }
        }

        /// <summary>
        /// Runs once the form is first displayed, when the rows are laid out, resizing columns to
        /// their content instead of the initial widths.
        /// </summary>
        private void frmPipeScore_Shown(object sender, EventArgs e)
        {
            gridMaster.BestFitColumns();
        }

        private void frmPipeScore_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        /// <summary>
        /// Activates the add-selection map tool, re-enables the ArcGIS Pro main window through the
        /// Win32 helper so the map can be used while this form is open, and subscribes to selection
        /// changes so the grid follows the map selection. The false argument leaves the
        /// subscription without a strong reference to this form.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
            var pProArcHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WBHelper.EnableWindow(pProArcHandle, true);
            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        /// <summary>
        /// Restores the full list and clears any filter the user built in the grid.
        /// </summary>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            grid.DataSource = m_pPipeScores;
            gridMaster.ActiveFilterString = string.Empty;
            gridMaster.RefreshData();
        }

        /// <summary>
        /// Filters the grid to the pipes currently selected on the map.
        /// </summary>
        private async void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            await SetSelectedRecordsAsync();
        }

        /// <summary>
        /// Zooms to the focused row's pipe through AssetModule.SelectPipeByID and, when a feature
        /// is returned, loads its asset data into the document window under the pipe layer's name.
        /// Does nothing when no row is focused or the row has no PipeID.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            PipeScoreResult pScore = gridMaster.GetFocusedRow() as PipeScoreResult;
            if (pScore == null || string.IsNullOrEmpty(pScore.PipeID)) return;

            Feature pFeature = await AssetModule.SelectPipeByID(pScore.PipeID, true, true);
            if (pFeature != null)
            {
                string sLayerName = AssetService.GetInstance().AssetRegInfo.GetLayerName(PipeAssetID);
                await DocWinProperty.Instance.ReadAssetData(PipeAssetID, pScore.PipeID, pFeature, sLayerName);
            }
        }

        /// <summary>
        /// Opens the focused pipe's inspection in HoloView. Inspection info is reloaded by name
        /// rather than cached.
        /// </summary>
        private async void btnHoloView_Click(object sender, EventArgs e)
        {
            PipeScoreResult pScore = gridMaster.GetFocusedRow() as PipeScoreResult;
            if (pScore == null || string.IsNullOrEmpty(pScore.PipeID)) return;

            PipeInspectionInfo pPipeInspectionInfo = AssetService.GetInstance().GetPipeInspectionInfo(m_sInspectionName);
            // Picks among active inspections whose PipeID matches ignoring case: newest Date
            // first, then highest InspectionID. Example: two active inspections on the same date
            // with IDs 4 and 7 give 7.
            Inspection? pInspection = pPipeInspectionInfo?.Inspections?
                .Where(p => p != null && p.Active && string.Equals(p.PipeID, pScore.PipeID, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.Date)
                .ThenByDescending(p => p.InspectionID)
                .FirstOrDefault();
            if (pInspection == null)
            {
                ServiceModule.ShowMsg("Could not find active inspection for pipe " + pScore.PipeID + ".", MessageCategory.Warning);
                return;
            }

            // Conditions are sorted before the HoloView geometry and view info are built from this
            // inspection.
            pInspection.SortConditions();
            FaultViewPipe pFaultViewPipe = await frmPipeInspection.CreateHoloViewPipeInfoAsync(pInspection);
            var pHoloViewInfo = new HoloViewInfo(pInspection, pFaultViewPipe, true, 0, true);
            ServiceModule.DrawInspection(pHoloViewInfo);
        }

        /// <summary>
        /// Hands drawing to a progress form: DoWorkDrawPipeScore runs on its background worker.
        /// Nothing happens when there are no scores or when the progress form's Init returns false.
        /// </summary>
        private void btnDrawPipeScore_Click(object sender, EventArgs e)
        {
            if (m_pPipeScores == null || m_pPipeScores.Count < 1) return;

            var pStatusInfo = new ProgressStatusInfo("Draw Pipe Score Status");
            var frmProgress = new frmCreateProgressStatus();
            frmProgress.BackgroundWorker.DoWork += DoWorkDrawPipeScore;
            if (!frmProgress.Init(pStatusInfo, true)) return;
            frmProgress.Show();
        }

        /// <summary>
        /// Shows only the results whose PipeID is in the current map selection of pipe assets. With
        /// no selection the grid is bound to an empty list, not to all records.
        /// </summary>
        private async Task SetSelectedRecordsAsync()
        {
            HashSet<string> pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(PipeAssetID);
            if (pSelectedIDSet == null || pSelectedIDSet.Count < 1)
            {
                grid.DataSource = new List<PipeScoreResult>();
                gridMaster.RefreshData();
                return;
            }

            // A new list is bound each time, so m_pPipeScores itself is never filtered; null rows
            // and rows without a PipeID never appear here.
            grid.DataSource = m_pPipeScores
                .Where(p => p != null && !string.IsNullOrEmpty(p.PipeID) && pSelectedIDSet.Contains(p.PipeID))
                .ToList();
            gridMaster.RefreshData();
        }

        /// <summary>
        /// Handler for map selection changes subscribed by btnSelect_Click. It is async void, so
        /// exceptions are caught here and ignored, leaving the grid as it was.
        /// </summary>
        private async void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                await SetSelectedRecordsAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the background worker. The worker and its event args are placed on the shared
        /// progress status instance so CreatePipeScoresAsync can report progress and see
        /// cancellation, then the worker thread waits for that task in 100 ms polls.
        /// </summary>
        private void DoWorkDrawPipeScore(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Populating pipe score on the map ...";

                Task pTask = CreatePipeScoresAsync(frmCreateProgressStatus.GetInstance().StatusInfo);
                while (!pTask.Wait(100))
                    System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Writes one polyline row per matched pipe into the PipeScore layer. Source features are
        /// the pipe layer's current selection, or every feature when nothing is selected. A null
        /// pStatusInfo turns off progress reporting and cancellation. Configuration and layer
        /// problems end the run with a message before any data changes.
        /// </summary>
        private async Task CreatePipeScoresAsync(ProgressStatusInfo pStatusInfo = null)
        {
            if (m_pPipeScores == null || m_pPipeScores.Count < 1) return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            string sPipeLayer = pAssetRegInfo.GetPipeLayerMappingInfo().LayerName;
            string sPipeIDField = pAssetRegInfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sPipeLayer))
            {
                MessageBox.Show("Pipe layer is empty.", "Pipe Score");
                return;
            }
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                MessageBox.Show("Pipe ID field is empty.", "Pipe Score");
                return;
            }

            // Takes the first feature layer with the mapped pipe layer name, searching into group
            // layers; a missing active map view also ends here as a missing layer.
            FeatureLayer? pAssetLayer = ArcGIS.Desktop.Mapping.MapView.Active?.Map
                .FindLayers(sPipeLayer, true)
                .OfType<FeatureLayer>()
                .FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // The ID field index is looked up once and reused for every feature read from the
            // cursor.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe ID field '" + sPipeIDField + "'.", MessageCategory.Warning);
                return;
            }

            MapView? pMapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (pMapView == null) return;

            int nTotal = 0;
            RowCursor? pAssetCursor = null;
            // Reading the selection must run on the ArcGIS Pro worker thread, so it happens inside
            // QueuedTask.Run; nTotal becomes the selected count for progress.
            await QueuedTask.Run(async () =>
            {
                Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });

            // No selection, or an empty one, falls back to a cursor over the whole layer with its
            // full feature count.
            if (pAssetCursor == null)
            {
                long lCount = await LayerWrapper.GetCount(pAssetLayer);
                nTotal = (int)lCount;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (nTotal < 1 || pAssetCursor == null) return;

            // Index of scores by PipeID ignoring case. Null rows and blank IDs are dropped; when
            // IDs repeat, such as "P-1" and "p-1", only the first row in the list is kept.
            Dictionary<string, PipeScoreResult> pScoreDict = m_pPipeScores
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.PipeID))
                .GroupBy(p => p.PipeID, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);

            string sLayer = "PipeScore";
            try
            {
                bool bResetRender = false;
                int nCounter = 0;

                // All geodatabase reads and writes happen on the ArcGIS Pro worker thread inside
                // this one QueuedTask.Run.
                await QueuedTask.Run(async () =>
                {
                    // The target file geodatabase path is the project key with .gdb appended; an
                    // empty key ends the run silently.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath += ".gdb";

                    // An existing PipeScore layer is reused with its current renderer; only a
                    // layer created in this run is later given the score colours.
                    FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    if (pLayer == null)
                    {
                        bResetRender = true;
                        if (!await CreatePipeScoreGeodatabase(sPath, ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference, sLayer)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\" + sLayer, sLayer);
                    }
                    if (pLayer == null) return;

                    // Adds any score fields missing from a reused layer; the run stops at the
                    // first field that cannot be added.
                    if (!EnsurePipeScoreFields(pLayer)) return;

                    ArcGIS.Core.Data.FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    // Every existing row is deleted first, so each run replaces the previous
                    // contents instead of adding to them.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            // Progress is checked once per source feature, including features
                            // skipped below. Integer division drives the percentage: with nTotal
                            // 400, counters 0 to 3 give 0 and counter 4 gives 1. A value is
                            // reported only when it rises above the highest so far, so at most
                            // about 100 reports are sent.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                // On cancellation the worker's result is marked cancelled and the
                                // loop stops; rows inserted so far are still flushed below.
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }
                                int nPercentComplete = 100 * nCounter / nTotal;
                                if (nPercentComplete > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = nPercentComplete;
                                    pStatusInfo.Worker.ReportProgress(nPercentComplete);
                                }
                                nCounter++;
                            }

                            // Features without an ID, without a score entry or without a non-empty
                            // polyline shape are skipped.
                            Feature pFeature = (Feature)pAssetCursor.Current;
                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                            if (string.IsNullOrEmpty(sAssetId)) continue;

                            if (!pScoreDict.TryGetValue(sAssetId, out PipeScoreResult? pScore))
                                continue;

                            if (pFeature.GetShape() is not Polyline pPipePolyline || pPipePolyline.IsEmpty)
                                continue;

                            using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
                            {
                                try
                                {
                                    // The shape goes through GISTools.DisableZAware before
                                    // assignment; if that or the assignment throws, this feature
                                    // is skipped and the rest continue.
                                    pRowBuffer["Shape"] = GISTools.DisableZAware(pPipePolyline);
                                }
                                catch
                                {
                                    continue;
                                }
                                SetPipeScoreRowValues(pRowBuffer, pScore);
                                pInsertCursor.Insert(pRowBuffer);
                            }
                        }
                        // Commits the rows buffered by the insert cursor.
                        pInsertCursor.Flush();
                    }

                    // Applies the peak-score renderer only to a layer created in this run, keeping
                    // any symbology on a reused layer.
                    if (bResetRender)
                        ColorCodePipeScore(pLayer);

                    // The redraw is started but not awaited.
                    pMapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                // Any failure during the geodatabase write is shown as a warning instead of being
                // thrown to the background worker.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Makes sure the file geodatabase holds a polyline feature class with the score fields,
        /// creating the geodatabase if its folder does not exist. Returns the schema build result,
        /// or true when the class already exists.
        /// </summary>
        private static async Task<bool> CreatePipeScoreGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, string sName)
        {
            return await QueuedTask.Run<bool>(() =>
            {
                Geodatabase pDst = null;

                if (Directory.Exists(sGeoDBPath))
                {
                    pDst = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    // A feature class already present under this name is reused as it is.
                    if (pDst.GetDefinitions<FeatureClassDefinition>().Any(d => string.Equals(d.GetName(), sName, StringComparison.OrdinalIgnoreCase)))
                        return true;
                }
                else
                {
                    var pConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    pDst = SchemaBuilder.CreateGeodatabase(pConnectionPath);
                }

                // The new feature class uses the map's spatial reference and the same fields that
                // EnsurePipeScoreFields checks and SetPipeScoreRowValues writes.
                var pSb = new SchemaBuilder(pDst);
                var pFeatDesc = new FeatureClassDescription(
                    sName,
                    GetPipeScoreFieldDescriptions(),
                    new ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Polyline, pSpatialRef));

                pSb.Create(pFeatDesc);
                return pSb.Build();
            });
        }

        /// <summary>
        /// Field schema for new PipeScore classes; names and types mirror EnsurePipeScoreFields, so
        /// a change here must be made there too.
        /// </summary>
        private static List<FieldDescription> GetPipeScoreFieldDescriptions()
        {
            return new List<FieldDescription>
            {
                FieldDescription.CreateStringField("PipeID", 255),
                new FieldDescription("PipeLength", FieldType.Double),
                new FieldDescription("Date", FieldType.Date),
                new FieldDescription("PeakScore", FieldType.Double),
                FieldDescription.CreateStringField("QuickScore", 50),
                new FieldDescription("TotalScore", FieldType.Double),
                new FieldDescription("MeanScore", FieldType.Double),
                new FieldDescription("StructuralPeakScore", FieldType.Double),
                FieldDescription.CreateStringField("StructuralQuickScore", 50),
                new FieldDescription("StructuralTotalScore", FieldType.Double),
                new FieldDescription("StructuralMeanScore", FieldType.Double),
                new FieldDescription("OMPeakScore", FieldType.Double),
                FieldDescription.CreateStringField("OMQuickScore", 50),
                new FieldDescription("OMTotalScore", FieldType.Double),
                new FieldDescription("OMMeanScore", FieldType.Double),
                new FieldDescription("CountOfDefects", FieldType.Integer),
                new FieldDescription("CountOfDefectsPer100Length", FieldType.Integer)
            };
        }

        /// <summary>
        /// Adds each score field that the layer lacks, returning false at the first failed add so
        /// later fields are not attempted.
        /// </summary>
        private static bool EnsurePipeScoreFields(FeatureLayer pLayer)
        {
            if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "PipeID", 255)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "PipeLength", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "Date", FieldType.Date)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "PeakScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "QuickScore", 50)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "TotalScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "MeanScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "StructuralPeakScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "StructuralQuickScore", 50)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "StructuralTotalScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "StructuralMeanScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "OMPeakScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "OMQuickScore", 50)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "OMTotalScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "OMMeanScore", FieldType.Double)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "CountOfDefects", FieldType.Integer)) return false;
            if (!InspectionUtl.AddFieldIfMissing(pLayer, "CountOfDefectsPer100Length", FieldType.Integer)) return false;
            return true;
        }

        /// <summary>
        /// Copies one result into a row buffer; each field is written only if the buffer has it, so
        /// a row with an incomplete schema still inserts with the fields that exist.
        /// </summary>
        private static void SetPipeScoreRowValues(RowBuffer rowBuffer, PipeScoreResult pScore)
        {
            if (rowBuffer.FindField("PipeID") >= 0) rowBuffer["PipeID"] = pScore.PipeID;
            if (rowBuffer.FindField("PipeLength") >= 0) rowBuffer["PipeLength"] = pScore.PipeLength;
            if (rowBuffer.FindField("Date") >= 0) rowBuffer["Date"] = pScore.Date;
            if (rowBuffer.FindField("PeakScore") >= 0) rowBuffer["PeakScore"] = pScore.PeakScore;
            if (rowBuffer.FindField("QuickScore") >= 0) rowBuffer["QuickScore"] = pScore.QuickScore;
            if (rowBuffer.FindField("TotalScore") >= 0) rowBuffer["TotalScore"] = pScore.TotalScore;
            if (rowBuffer.FindField("MeanScore") >= 0) rowBuffer["MeanScore"] = pScore.MeanScore;
            if (rowBuffer.FindField("StructuralPeakScore") >= 0) rowBuffer["StructuralPeakScore"] = pScore.StructuralPeakScore;
            if (rowBuffer.FindField("StructuralQuickScore") >= 0) rowBuffer["StructuralQuickScore"] = pScore.StructuralQuickScore;
            if (rowBuffer.FindField("StructuralTotalScore") >= 0) rowBuffer["StructuralTotalScore"] = pScore.StructuralTotalScore;
            if (rowBuffer.FindField("StructuralMeanScore") >= 0) rowBuffer["StructuralMeanScore"] = pScore.StructuralMeanScore;
            if (rowBuffer.FindField("OMPeakScore") >= 0) rowBuffer["OMPeakScore"] = pScore.OMPeakScore;
            if (rowBuffer.FindField("OMQuickScore") >= 0) rowBuffer["OMQuickScore"] = pScore.OMQuickScore;
            if (rowBuffer.FindField("OMTotalScore") >= 0) rowBuffer["OMTotalScore"] = pScore.OMTotalScore;
            if (rowBuffer.FindField("OMMeanScore") >= 0) rowBuffer["OMMeanScore"] = pScore.OMMeanScore;
            if (rowBuffer.FindField("CountOfDefects") >= 0) rowBuffer["CountOfDefects"] = pScore.CountOfDefects;
            if (rowBuffer.FindField("CountOfDefectsPer100Length") >= 0) rowBuffer["CountOfDefectsPer100Length"] = pScore.CountOfDefectsPer100Length;
        }

        /// <summary>
        /// Symbolizes the layer by PeakScore with a unique-value renderer: classes for the values 1
        /// to 5 get palette colours and line width 3, and any other value falls to a grey default.
        /// For example, a row whose PeakScore matches the value "3" is drawn with palette colour 3.
        /// Exceptions are ignored and leave the layer's renderer unchanged.
        /// </summary>
        private static void ColorCodePipeScore(FeatureLayer flyr)
        {
            try
            {
                List<CIMUniqueValueClass> vUnqVals = new List<CIMUniqueValueClass>();
                for (int i = 1; i <= 5; i++)
                {
                    DefectScorePaletteDefaults.GetRgb(i, out byte r, out byte g, out byte b);
                    var pColor = ColorFactory.Instance.CreateRGBColor(r, g, b, 100);
                    CIMUniqueValueClass pUnqClass = new()
                    {
                        Editable = true,
                        Label = i.ToString(),
                        Patch = PatchShape.Default,
                        Symbol = MappingTool.GetDefaultLineSymbolRef(pColor, 3),
                        Values = new CIMUniqueValue[] { new CIMUniqueValue() { FieldValues = new string[] { i.ToString() } } },
                        Visible = true
                    };
                    vUnqVals.Add(pUnqClass);
                }

                CIMUniqueValueGroup pUnqGrp = new()
                {
                    Classes = vUnqVals.ToArray()
                };

                var pPolylineRdr = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(160, 160, 160), 3),
                    Groups = new CIMUniqueValueGroup[] { pUnqGrp },
                    Fields = new string[] { "PeakScore" }
                };

                flyr.SetRenderer(pPolylineRdr);
            }
            catch
            {
            }
        }
    }
}
