/*
 * Shows the manhole score results of one named inspection in a read-only DevExpress grid. Init
 * trims and checks the name, then loads a JSON report stored as ManholeScore/<name>.json under the
 * asset data path. If that file is missing, the inspection workflow is run once to produce it
 * before the file is read. m_pManholeScores keeps the full list, and the toolbar switches the grid
 * between that list and a subset matching the manholes selected on the map. The toolbar can also
 * zoom to the focused manhole. Every map lookup uses asset layer index 0.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CyneTra.AssetModule
{
    public class frmManholeScore : Form
    {
        /// <summary>
        /// The trimmed inspection name. It is used for the caption and as the report file's base
        /// name, so it must be set before any load.
        /// </summary>
        private string m_sInspectionName = string.Empty;
        /// <summary>
        /// The full loaded list. Selection filtering builds new lists from it and never changes it,
        /// and All Records binds it again.
        /// </summary>
        private List<ManholeScoreResult> m_pManholeScores = new List<ManholeScoreResult>();

        readonly ToolStrip toolStrip1 = new ToolStrip();
        readonly ToolStripButton btnSelect = new ToolStripButton();
        readonly ToolStripButton btnAllRecords = new ToolStripButton();
        readonly ToolStripButton btnSelectedRecords = new ToolStripButton();
        readonly ToolStripSeparator toolStripSeparator9 = new ToolStripSeparator();
        readonly ToolStripButton btnZoom = new ToolStripButton();

        readonly GridControl grid = new GridControl();
        readonly GridView gridMaster = new GridView();

        public string InspectionName
        {
            get { return m_sInspectionName; }
        }

        public frmManholeScore()
        {
            InitializeControl();
        }

        public bool Init(string sInspectionName)
        {
            // Null becomes empty, and "  North  " becomes "North".
            m_sInspectionName = (sInspectionName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(m_sInspectionName))
            {
                MessageBox.Show("Inspection name is empty.", "Manhole Score");
                return false;
            }

            Text = "Manhole Score - " + m_sInspectionName;
            // Returns false when the report cannot be found, generated or read.
            return LoadManholeScoreData();
        }

        private void InitializeControl()
        {
            Width = 1200;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            // Lets the form receive KeyUp before the focused grid does, so Escape closes the form
            // from anywhere.
            KeyPreview = true;

            ConfigureToolbar();

            grid.Dock = DockStyle.Fill;
            grid.MainView = gridMaster;
            grid.ViewCollection.Add(gridMaster);

            // Docking goes in reverse order of the Controls collection, so the toolbar, added
            // last, claims the top edge first and the grid fills what is left.
            Controls.Add(grid);
            Controls.Add(toolStrip1);

            gridMaster.OptionsBehavior.Editable = false;
            gridMaster.OptionsSelection.MultiSelect = true;
            gridMaster.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridMaster.OptionsView.ColumnAutoWidth = false;
            gridMaster.OptionsView.ShowFooter = false;
            gridMaster.OptionsView.ShowGroupPanel = true;

            Shown += frmManholeScore_Shown;
            KeyUp += frmManholeScore_KeyUp;
        }

        private void ConfigureToolbar()
        {
            // Button images are looked up by key in the resource set of frmPipeDraftRehab.
            var pResources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeDraftRehab));

            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                btnSelect,
                btnAllRecords,
                btnSelectedRecords,
                toolStripSeparator9,
                btnZoom
            });
            toolStrip1.Location = new Point(9, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(1045, 27);
            toolStrip1.TabIndex = 13;
            toolStrip1.Text = "toolStrip1";

            ConfigureImageButton(btnSelect, "Select", "Select assets on the map", GetToolbarImage(pResources, "btnSelect.Image"), btnSelect_Click);
            ConfigureImageButton(btnAllRecords, "All Records", "Show all records", GetToolbarImage(pResources, "btnAllRecords.Image"), btnAllRecords_Click);
            ConfigureImageButton(btnSelectedRecords, "Selected Records", "Show selected records only", GetToolbarImage(pResources, "btnSelectedRecords.Image"), btnSelectedRecords_Click);
            ConfigureImageButton(btnZoom, "Zoom", "Zoom to manhole", GetToolbarImage(pResources, "btnZoom.Image"), btnZoom_ClickAsync);
        }

        private static Image GetToolbarImage(System.ComponentModel.ComponentResourceManager pResources, string sName)
        {
            // A missing or non-image resource falls back to the application icon, so every button
            // gets an image.
            return (pResources.GetObject(sName) as Image) ?? SystemIcons.Application.ToBitmap();
        }

        private static void ConfigureImageButton(ToolStripButton pButton, string sText, string sToolTip, Image pImage, EventHandler pHandler)
        {
            pButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            pButton.Image = pImage;
            pButton.ImageTransparentColor = Color.Magenta;
            // For example "All Records" gives the name "btnAllRecords".
            pButton.Name = "btn" + sText.Replace(" ", "");
            pButton.Size = new Size(24, 24);
            pButton.Text = sText;
            pButton.ToolTipText = sToolTip;
            pButton.Click += pHandler;
        }

        private bool LoadManholeScoreData()
        {
            string sFile = GetManholeScoreFilePath();
            // An empty path means no data path is available. Generation then also reports failure,
            // because it checks that same path.
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
            {
                if (!TryGenerateManholeScoreFile(sFile))
                {
                    MessageBox.Show("Could not find manhole score report file:\n" + sFile + "\n\nRun Score and Rehab to generate it.", "Manhole Score");
                    return false;
                }
            }

            List<ManholeScoreResult> pScores;
            // A null result counts as a read failure. An empty list is accepted and only produces
            // a warning below.
            if (!JsonUtl.TryReadFile(sFile, out pScores) || pScores == null)
            {
                MessageBox.Show("Could not read manhole score report file.", "Manhole Score");
                return false;
            }

            m_pManholeScores = pScores;
            // The data source is bound before the columns are rebuilt, so the columns attach to
            // ManholeScoreResult fields by name.
            grid.DataSource = m_pManholeScores;
            ConfigureColumns();
            gridMaster.RefreshData();

            if (m_pManholeScores.Count < 1)
                ServiceModule.ShowMsg("Manhole score report is empty.", MessageCategory.Warning, null);

            return true;
        }

        private bool TryGenerateManholeScoreFile(string sFile)
        {
            try
            {
                // Without any inspection records, the workflow is not run at all.
                ManholeInspectionInfo pInspection = AssetService.GetInstance().GetManholeInspectionInfo(m_sInspectionName);
                if (pInspection == null || pInspection.Inspections == null || pInspection.Inspections.Count < 1)
                    return false;

                SewerInspectionWorkflow pWorkflow = new SewerInspectionWorkflow();
                pWorkflow.RunManhole(pInspection);
                // Success is judged only by whether the report file now exists at the expected
                // path. Any exception from the lookup or the workflow also yields false.
                return !string.IsNullOrEmpty(sFile) && File.Exists(sFile);
            }
            catch
            {
                return false;
            }
        }

        private string GetManholeScoreFilePath()
        {
            string sDataPath = AssetService.GetInstance().GetAssetDataPath(0, true);
            if (string.IsNullOrEmpty(sDataPath))
                return string.Empty;

            // For example, data path D:\Assets and inspection North give
            // D:\Assets\ManholeScore\North.json.
            return Path.Combine(sDataPath, "ManholeScore", m_sInspectionName + ".json");
        }

        private void ConfigureColumns()
        {
            // Clearing first keeps the columns from being duplicated if this runs again.
            gridMaster.Columns.Clear();
            AddColumn("ManholeID", "Manhole ID", 120);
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
        }

        /// <summary>
        /// A format of "d" makes the column a date, any other non-empty format makes it numeric,
        /// and an empty one keeps the default display. The quick score columns pass no format.
        /// </summary>
        private void AddColumn(string sFieldName, string sCaption, int nWidth, string sFormat = "")
        {
            GridColumn pColumn = gridMaster.Columns.AddVisible(sFieldName, sCaption);
            pColumn.Width = nWidth;
            pColumn.OptionsColumn.AllowEdit = false;

            if (!string.IsNullOrEmpty(sFormat))
            {
                pColumn.DisplayFormat.FormatString = sFormat;
                pColumn.DisplayFormat.FormatType = sFormat == "d" ? FormatType.DateTime : FormatType.Numeric;
            }
        }

        private void frmManholeScore_Shown(object sender, EventArgs e)
        {
            // Runs after the form is shown so the fit measures real rows. It overrides the widths
            // set in AddColumn.
            gridMaster.BestFitColumns();
        }

        private void frmManholeScore_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Activates the add-selection map tool, then re-enables the main application window so
            // the map can be used while this form is open. Each click also subscribes to selection
            // changes, after which the grid follows the map selection.
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            var pHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(pHandle, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // Restores the full list and clears any grid filter the user set.
            grid.DataSource = m_pManholeScores;
            gridMaster.ActiveFilterString = string.Empty;
            gridMaster.RefreshData();
        }

        private async void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            await SetSelectedRecordsAsync();
        }

        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            // There is no focused row when the grid is empty, and a row with no manhole ID cannot
            // be located, so both cases return early.
            ManholeScoreResult pScore = gridMaster.GetFocusedRow() as ManholeScoreResult;
            if (pScore == null || string.IsNullOrEmpty(pScore.ManholeID))
                return;

            // Selects and zooms to the manhole on layer 0. Only when the feature is found are its
            // data loaded into the property window under that layer's name.
            Feature pFeature = await AssetModule.SelectAssetByID(0, pScore.ManholeID, true, true);
            if (pFeature != null)
            {
                string sLayerName = AssetService.GetInstance().AssetRegInfo.GetLayerName(0);
                await DocWinProperty.Instance.ReadAssetData(0, pScore.ManholeID, pFeature, sLayerName);
            }
        }

        private async Task SetSelectedRecordsAsync()
        {
            // Returns the IDs of the assets currently selected on layer 0.
            HashSet<string> pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(0);
            if (pSelectedIDSet == null || pSelectedIDSet.Count < 1)
            {
                // With nothing selected, the grid shows an empty list rather than all records.
                grid.DataSource = new List<ManholeScoreResult>();
                gridMaster.RefreshData();
                return;
            }

            // Rows with a null entry or an empty ID never match.
            grid.DataSource = m_pManholeScores
                .Where(p => p != null && !string.IsNullOrEmpty(p.ManholeID) && pSelectedIDSet.Contains(p.ManholeID))
                .ToList();

            gridMaster.RefreshData();
        }

        /// <summary>
        /// This runs as an async void event handler, so any exception is swallowed to keep a failed
        /// refresh from escaping into the event dispatch.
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
    }
}
