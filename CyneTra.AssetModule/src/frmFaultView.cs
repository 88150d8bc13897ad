/*
 * Shows pipe fault records in a master-detail grid: each pipe row expands into its detected
 * defects, with thumbnail images, and its inspection scores. Init binds the caller's list and
 * attaches inspection scores. New records come from scanning video files on a progress form's
 * background worker, either one chosen file or every inspection's video; ScanVideo turns the
 * engine's defect maps into one record whose defects are grouped by map second. Toolbar actions
 * link a record to a pipe picked on the map, compute scores, delete or clear records, build a heat
 * map layer of defect points along pipes, and save. The shared list, the image cache and the dirty
 * flag tie these together: every edit sets the flag and enables Save, and closing asks about
 * saving while the flag is set.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Controls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UIArmorDDM;
using UIArmorDDM.Data;
using UIArmorDDM.Engine;

namespace CyneTra.AssetModule
{
    public partial class frmFaultView : System.Windows.Forms.Form
    {
        #region Class Private Members
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnScanVideo;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>
        /// Backing list for the master grid and the grid's data source. Rows change by adding to or
        /// removing from this list and then calling RefreshData, because List&lt;T&gt; sends no
        /// change notifications to the grid.
        /// </summary>
        private List<FaultViewPipe> m_pFaultViewPipes = null;
        private System.Windows.Forms.ToolStripButton btnSelectPipe;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnHoloView;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnScanInspections;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnHeatMap;
        private System.Windows.Forms.ToolStripButton btnScore;
        /// <summary>
        /// True once anything has changed since Init or the last successful save. FormClosing reads
        /// it to decide whether to ask about saving.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Loaded defect images keyed by full path, compared without regard to case, so each file
        /// is read from disk once no matter how often the grid redraws. Delete and Clear dispose
        /// entries before dropping them, which releases the underlying files.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Drawing.Image> imageCache = new System.Collections.Generic.Dictionary<string, System.Drawing.Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Settings for a single-file scan. btnScanVideo_Click builds it on the UI thread, and
        /// DoWorkVideo reads it on the worker thread and stores the Successed result back into it.
        /// </summary>
        private VideoScanInfo m_pScanInfo = null;

        /// <summary>
        /// Opens a defect's image in the shell's default viewer when the user clicks a detail row's
        /// Image cell. The path is rebuilt from the row's ImageLocation and ImageName; nothing
        /// happens if either is empty or the file does not exist.
        /// </summary>
        private void defectView_RowCellClick(object sender, RowCellClickEventArgs e)
        {
            // Clicks on any other column, such as Defect or Area, are ignored here and keep the
            // grid's normal editing behaviour.
            if (e.Column.FieldName != "Image") return;

            GridView view = sender as GridView;
            string sImageName = view.GetRowCellValue(e.RowHandle, "ImageName") as string ?? string.Empty;
            if (string.IsNullOrEmpty(sImageName)) return;
            string sLocation = view.GetRowCellValue(e.RowHandle, "ImageLocation") as string ?? string.Empty;
            if (string.IsNullOrEmpty(sLocation)) return;
            string sPathName = Path.Combine(sLocation, sImageName);
            if (File.Exists(sPathName))
            {
                // UseShellExecute must be true so Process.Start opens the bitmap through its file
                // association instead of trying to run it as a program; .NET Core defaults this
                // setting to false.
                ProcessStartInfo si = new ProcessStartInfo(sPathName);
                si.UseShellExecute = true;
                Process.Start(si);
            }
        }

        /// <summary>
        /// Supplies values for the unbound Image column, which has no backing property. When the
        /// grid reads a cell (IsGetData), the path from ImageLocation and ImageName is loaded once
        /// through GetImage and served from imageCache after that. If either part is empty or the
        /// file is missing, e.Value stays unset and the cell is blank. A missing file is not
        /// cached, so it is tried again on the next request.
        /// </summary>
        private void defectView_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            if (e.Column.FieldName == "Image" && e.IsGetData)
            {
                GridView view = sender as GridView;
                // The event supplies a data source index, not a row handle, so it is converted
                // first; both field reads must use the same handle to get the same row.
                string sImageName = view.GetRowCellValue(view.GetRowHandle(e.ListSourceRowIndex), "ImageName") as string ?? string.Empty;
                if (string.IsNullOrEmpty(sImageName)) return;
                string sLocation = view.GetRowCellValue(view.GetRowHandle(e.ListSourceRowIndex), "ImageLocation") as string ?? string.Empty;
                if (string.IsNullOrEmpty(sLocation)) return;
                string sPathName = Path.Combine(sLocation, sImageName);
                // Only the first request for a path touches the disk; later requests for the same
                // path, even with different letter case, reuse the stored Image.
                if (!imageCache.ContainsKey(sPathName))
                {
                    Image image = GetImage(sPathName);
                    if (image == null) return;
                    imageCache.Add(sPathName, image);
                }

                e.Value = imageCache[sPathName];
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the file is absent. Image.FromFile keeps the file
        /// locked for the image's lifetime, so cached images stay locked until Delete or Clear
        /// disposes them.
        /// </summary>
        private System.Drawing.Image GetImage(string path)
        {
            Image img = null;
            if (File.Exists(path))
                img = Image.FromFile(path);
            return img;
        }
        #endregion

        #region Construction
        /// <summary>
        /// Builds only the designer controls. The grid has no data or detail levels until Init is
        /// called.
        /// </summary>
        public frmFaultView()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Binds the given list, configures the grid levels, and attaches inspection scores.
        /// ReadData runs only if InitControl succeeds, though both always return true as written.
        /// Save is disabled and the dirty flag reset whatever the result, so freshly loaded data
        /// counts as unchanged.
        /// </summary>
        public bool Init(List<FaultViewPipe> pFaultViewPipes)
        {
            // The form keeps a reference to the caller's list, not a copy. Every scan, delete and
            // clear below changes that same list.
            m_pFaultViewPipes = pFaultViewPipes;

            bool bReturn = true;

            if (bReturn)
                bReturn = InitControl();

            if (bReturn)
                bReturn = ReadData();

            btnSave.Enabled = false;
            m_bDirty = false;

            return bReturn;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Binds the list and builds the three grid levels. ForceInitialize must run before
        /// gridView1.Columns is used, so the FaultViewPipe columns exist. Detail views are
        /// registered in LevelTree under the names Defects and InspectionScores. The grid links
        /// each one to a master row through the relation of that name, which for a list source is
        /// the FaultViewPipe collection property.
        /// </summary>
        private bool InitControl()
        {
            grid.DataSource = m_pFaultViewPipes;
            grid.ForceInitialize();
            // Recomputes each stored geometry's condition from its pipe's Height and Dimater with
            // a last argument of 1. ScanVideo makes the same call for new geometries, so loaded
            // and new records are derived the same way. A null pipe, Defects list or Geometries
            // list is skipped.
            if (m_pFaultViewPipes != null)
            {
                foreach (var faultViewPipe in m_pFaultViewPipes)
                {
                    if (faultViewPipe == null || faultViewPipe.Defects == null) continue;
                    foreach (FaultViewDefect item in faultViewPipe.Defects)
                    {
                        if (item.Geometries == null) continue;
                        foreach (FaultViewDefectGeometry geometry in item.Geometries)
                        {
                            geometry.SetCondition(faultViewPipe.Height, faultViewPipe.Dimater, 1);
                        }
                    }
                }
            }

            gridView1.OptionsView.ShowGroupPanel = false;
            // Length is formatted only when columns were generated; with a null data source the
            // column lookup would find nothing.
            if (gridView1.Columns != null && gridView1.Columns.Count > 0)
            {
                gridView1.Columns["Length"].DisplayFormat.FormatType = FormatType.Numeric;
                // N1 shows one decimal place, so 123.456 displays as 123.5.
                gridView1.Columns["Length"].DisplayFormat.FormatString = "N1";
            }

            // This view is the pattern for the Defects level. The grid builds a separate view from
            // it for each expanded row, and grid_ViewRegistered hooks those views for change
            // tracking.
            GridView defectView = new GridView(grid);
            grid.LevelTree.Nodes.Add("Defects", defectView);
            defectView.ViewCaption = "Defects";
            // Populating from an empty typed list creates one column per FaultViewDefect property
            // without needing data, so Area, Length and Depth can be captioned before any row is
            // expanded. Those names must exist on FaultViewDefect, or the indexer finds no column.
            defectView.PopulateColumns(new List<FaultViewDefect>());
            defectView.Columns["Area"].Caption = "Area (sq. in)";
            defectView.Columns["Area"].DisplayFormat.FormatType = FormatType.Numeric;
            defectView.Columns["Area"].DisplayFormat.FormatString = "N1";
            defectView.Columns["Length"].Caption = "Length (in)";
            defectView.Columns["Length"].DisplayFormat.FormatType = FormatType.Numeric;
            defectView.Columns["Length"].DisplayFormat.FormatString = "N1";
            defectView.Columns["Depth"].Caption = "Depth";
            defectView.Columns["Depth"].DisplayFormat.FormatType = FormatType.Numeric;
            // P1 multiplies by 100 and adds a percent sign, so Depth holds a fraction: 0.125
            // displays as 12.5 %.
            defectView.Columns["Depth"].DisplayFormat.FormatString = "P1";
            // The Image column's values come only from defectView_CustomUnboundColumnData. Its
            // unbound type is Object so it can carry an Image, and editing is disabled because
            // nothing stores a value back.
            GridColumn gridColumn = new GridColumn();
            gridColumn.FieldName = "Image";
            gridColumn.Caption = "Image";
            gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            gridColumn.OptionsColumn.AllowEdit = false;
            gridColumn.Visible = true;
            // Rows are 50 pixels tall so the zoomed picture editor has room for a visible
            // thumbnail.
            defectView.RowHeight = 50;
            defectView.Columns.Add(gridColumn);
            // The picture editor in Zoom mode scales each bitmap to fit the cell without
            // distortion. Adding it to the grid's RepositoryItems keeps it owned by the grid.
            RepositoryItemPictureEdit edit = new RepositoryItemPictureEdit();
            edit.SizeMode = PictureSizeMode.Zoom;
            grid.RepositoryItems.Add(edit);
            gridColumn.ColumnEdit = edit;
            defectView.CustomUnboundColumnData += defectView_CustomUnboundColumnData;
            defectView.RowCellClick += defectView_RowCellClick;


            // In the Inspection Scores level, every Inspection property becomes a column, all are
            // hidden, and then only the six score columns are shown again. Each of those six names
            // must exist on Inspection.
            GridView inspectionView = new GridView(grid);
            grid.LevelTree.Nodes.Add("InspectionScores", inspectionView);
            inspectionView.ViewCaption = "Inspection Scores";
            inspectionView.PopulateColumns(new List<Inspection>());
            for (int i = 0; i < inspectionView.Columns.Count; i++)
            {
                inspectionView.Columns[i].Visible = false;
            }
            inspectionView.Columns["OMPeakScore"].Visible = true;
            inspectionView.Columns["StructuralPeakScore"].Visible = true;
            inspectionView.Columns["MeanScore"].Visible = true;
            inspectionView.Columns["TotalScore"].Visible = true;
            inspectionView.Columns["QuickScore"].Visible = true;
            inspectionView.Columns["PeakScore"].Visible = true;

            return true;
        }

        /// <summary>
        /// Fetches all pipe inspection data once and gives each record the inspections whose PipeID
        /// equals its own. For example, two inspections for pipe P1 give the P1 record a two-item
        /// InspectionScores list. Records without a PipeID keep their existing scores, and if
        /// nothing is fetched no record changes.
        /// </summary>
        private bool ReadData()
        {
            if (m_pFaultViewPipes != null && m_pFaultViewPipes.Count > 0)
            {
                List<Inspection> inspections = AssetService.GetInstance().GetPipeInspectionData(true);
                if (inspections != null && inspections.Count > 0)
                {
                    foreach(FaultViewPipe item in m_pFaultViewPipes)
                    {
                        if (string.IsNullOrEmpty(item.PipeID)) continue;
                        item.InspectionScores = inspections.Where(p => p.PipeID == item.PipeID).ToList();
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Saves the asset registration info with an empty argument, then writes the whole list to
        /// the database. It always returns true, so callers clear the dirty state after any call
        /// that does not throw.
        /// </summary>
        private bool SaveData()
        {
            AssetService.GetInstance().SaveAssetRegInfo("");
            AssetService.GetInstance().SaveFaultViewDataToDB(m_pFaultViewPipes);

            return true;
        }

        /// <summary>
        /// Removes the focused master record only after a Yes answer; No and Cancel both keep it.
        /// The record's defect images are disposed and dropped from the cache first, so their files
        /// are released.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            // GetFocusedRow on the master view returns the bound FaultViewPipe, or null when no
            // row has focus.
            FaultViewPipe item = gridView1.GetFocusedRow() as FaultViewPipe;
            if (item == null) return;
            DialogResult result = MessageBox.Show("Do you want to delete the active DCI record?", "DCI", MessageBoxButtons.YesNoCancel);
            if (result != DialogResult.Yes) return;

            if (m_pFaultViewPipes != null)
            {
                if (imageCache != null && item.Defects != null)
                {
                    foreach (var defect in item.Defects)
                    {
                        // Builds the key the same way CustomUnboundColumnData does, so it matches
                        // the cache entry; the cache comparer ignores case.
                        string sPath = Path.Combine(defect.ImageLocation, defect.ImageName);
                        if (imageCache.ContainsKey(sPath))
                        {
                            if (imageCache[sPath] != null)
                            {
                                imageCache[sPath].Dispose();
                                imageCache.Remove(sPath);
                            }
                        }
                    }
                }
                // Removes the record from the shared list; RefreshData then makes the grid read
                // the list again.
                m_pFaultViewPipes.Remove(item);
                gridView1.RefreshData();
            }

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Any edit in a master row marks the form dirty and enables Save.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Detail views are created at run time, when rows are expanded, so designer wiring cannot
        /// reach them. Each newly registered detail GridView gets CellValueChanged attached, so
        /// edits to defects or scores also mark the form dirty.
        /// </summary>
        private void grid_ViewRegistered(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
        {
            if (e.View.IsDetailView && e.View is GridView detailGridView)
            {
                detailGridView.CellValueChanged += DetailGridView_CellValueChanged;
            }
        }

        private void DetailGridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Clears the dirty state only when SaveData reports success.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if(SaveData())
            {
                m_bDirty = false;
                btnSave.Enabled = false;
            }
        }

        /// <summary>
        /// Asks only while there are unsaved changes. Yes saves and then closes, No closes without
        /// saving, and Cancel keeps the form open by setting e.Cancel.
        /// </summary>
        private void frmFaultView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty) return;
            DialogResult result = MessageBox.Show("Do you want to save DCI data to DB?", "DCI", MessageBoxButtons.YesNoCancel);
            if(result == DialogResult.Yes)
            {
                SaveData();
            }
            else if (result == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Scans one user-chosen video. It needs loaded AssetRegInfo and rejects a file already
        /// present in the list. The scan itself runs in DoWorkVideo on the progress form's worker,
        /// and this handler returns as soon as that form is shown.
        /// </summary>
        private void btnScanVideo_Click(object sender, EventArgs e)
        {
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "CCTV Video (*.mp4)|*.mp4|CCTV Video (*.mpg)|*.mpg";
            if (dlg.ShowDialog() != DialogResult.OK) return;
            string sVideoName = dlg.FileName;
            if (string.IsNullOrWhiteSpace(sVideoName)) return;

            if (m_pFaultViewPipes != null && m_pFaultViewPipes.Count > 0)
            {
                string sScanVideoName = Path.GetFileName(sVideoName);
                string sLocation = Path.GetDirectoryName(sVideoName);
                // Compares file name and folder in upper case, so pipe.MP4 in C:\V matches
                // PIPE.mp4 in c:\v.
                if (m_pFaultViewPipes.Any(p => p.VideoName.ToUpper() == sScanVideoName.ToUpper() && p.VideoLocation.ToUpper() == sLocation.ToUpper()))
                {
                    MessageBox.Show("Video '" + sVideoName + "' has been scanned.", "DCI");
                    return;
                }
            }

            // A zero or negative setting falls back to 25 for the minimum defect size and 10 for
            // the step. The size is a percent, so 25 becomes 0.25 in SetSizePercent.
            double minDefect = pInfo.FaultViewMinDefect;
            if (minDefect <= 0) minDefect = 25;
            int step = pInfo.FaultViewStep;
            if (step <= 0) step = 10;

            // This is a static engine setting shared by all scans. It is set before each scan so
            // the current option value applies.
            UIArmorDDM.Data.ProfileDefect.Params.SetSizePercent(minDefect / 100.0);
            // A scan started from this button has no pipe linked yet. DoWorkVideo passes this
            // object's PipeID, Length and Diameter on to ScanVideo, and the pipe can be linked
            // later with Select Pipe.
            m_pScanInfo = new VideoScanInfo(sVideoName, step, "", 0, 36, true);
            m_pScanInfo.ShowImageBackground = pInfo.FaultViewShowBackground;
            ProgressStatusInfo info = new ProgressStatusInfo("DCI Progress Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The worker body is attached before Init. If Init fails, the progress form is never
            // shown.
            frm.BackgroundWorker.DoWork += DoWorkVideo;
            if (!frm.Init(info, true)) return;
            frm.Show();
        }
        /// <summary>
        /// Batch scan of every inspection's video. It checks the settings and inspection data here
        /// so an empty set is reported without opening the progress form. DoWorkInspection fetches
        /// both again on the worker.
        /// </summary>
        private void btnScanInspections_Click(object sender, EventArgs e)
        {
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            List<Inspection> inspections = AssetService.GetInstance().GetPipeInspectionData(true);
            if (inspections == null || inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning);
                return;
            }

            ProgressStatusInfo info = new ProgressStatusInfo("DCI Inspection Progress Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += DoWorkInspection;
            if (!frm.Init(info, true)) return;
            frm.Show();
        }

        /// <summary>
        /// Runs on the progress form's worker thread and scans each inspection's video in turn.
        /// Inspections whose video cannot be resolved are reported and skipped without stopping the
        /// batch. Form state is changed only through the dispatcher.
        /// </summary>
        private void DoWorkInspection(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            List<Inspection> inspections = AssetService.GetInstance().GetPipeInspectionData(true);
            if (inspections == null || inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning);
                return;
            }

            double minDefect = pInfo.FaultViewMinDefect;
            if (minDefect <= 0) minDefect = 25;
            int step = pInfo.FaultViewStep;
            if (step <= 0) step = 10;

            UIArmorDDM.Data.ProfileDefect.Params.SetSizePercent(minDefect / 100.0);

            // The progress total is the number of inspections, so progress moves once per
            // inspection, not per frame.
            int number = inspections.Count;
            ProgressStatusInfo info = frmCreateProgressStatus.GetInstance().StatusInfo;
            info.NumberToCompute = number;

            for (int val = 0; val < number; val++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Progress counts the current item as done: with 4 inspections it reports 25, 50,
                // 75 and 100. A value is reported only when it exceeds the highest so far, so the
                // same percent is never sent twice.
                int percent = 100 * (val + 1) / number;
                if (percent > info.HighestPercentageReached)
                {
                    info.HighestPercentageReached = percent;
                    worker.ReportProgress(percent);
                }

                Inspection inspection = inspections[val];
                if (inspection == null) continue;

                string sVideoName = inspection.VideoName;
                if (string.IsNullOrEmpty(sVideoName))
                {
                    ServiceModule.ShowMsg("Inspection " + inspection.InspectionID.ToString() + "'s video is empty.", MessageCategory.Warning);
                    continue;
                }

                // Web paths are not scanned.
                if (StringHandling.IsWebPath(sVideoName))
                {
                    ServiceModule.ShowMsg("Could not scan video '" + sVideoName + "'.", MessageCategory.Warning);
                    continue;
                }

                // Tries three places in order: VideoName as given, then joined to the inspection's
                // VideoLocation, then joined to the settings' VideoLocation. The first existing
                // file wins. Path.Combine returns the second part alone when it is rooted, so an
                // absolute VideoName that fails the first check also fails the other two.
                string sScanVideo = "";
                if (File.Exists(sVideoName))
                {
                    sScanVideo = sVideoName;
                }
                else
                {
                    string sPathName = Path.Combine(inspection.VideoLocation, sVideoName);
                    if (StringHandling.IsWebPath(sPathName))
                    {
                        ServiceModule.ShowMsg("Could not scan video '" + sPathName + "'.", MessageCategory.Warning);
                        continue;
                    }

                    if (File.Exists(sPathName))
                    {
                        sScanVideo = sPathName;
                    }
                    else
                    {
                        sPathName = Path.Combine(pInfo.VideoLocation, sVideoName);
                        if (!File.Exists(sPathName))
                        {
                            ServiceModule.ShowMsg("Could not find video '" + sVideoName + "'.", MessageCategory.Warning);
                            continue;
                        }
                        sScanVideo = sPathName;
                    }
                }

                if (string.IsNullOrEmpty(sScanVideo)) continue;

                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Scanning " + sVideoName + "...";
                // The inspection's Height is used as the pipe diameter, and 36 is used when it is
                // missing or not positive.
                double rDiameter = inspection.Height;
                if (rDiameter <= 0) rDiameter = 36;
                // Worker and event args are passed as null, so ScanVideo neither reports progress
                // nor checks cancellation inside one video. Cancel takes effect only between
                // inspections.
                if (ScanVideo(null, null, sScanVideo, step, inspection.Date, inspection.PipeID, inspection.Length_Surveyed, rDiameter, pInfo.FaultViewShowBackground))
                {
                    // Dispatcher.Invoke runs the flag and button change on the UI thread and
                    // blocks the worker until it finishes.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        m_bDirty = true;
                        btnSave.Enabled = true;
                    });
                }
            }

            // One refresh after the loop shows every record added during the batch.
            System.Windows.Application.Current.Dispatcher.Invoke(() => gridView1.RefreshData());
        }
        /// <summary>
        /// Worker body for a single-file scan. It passes the worker and event args, so ScanVideo
        /// can report progress and honour Cancel. The result is stored in Successed, and on success
        /// the grid is refreshed and the form marked dirty on the UI thread.
        /// </summary>
        private void DoWorkVideo(object sender, DoWorkEventArgs e)
        {
            if (m_pScanInfo == null) return;

            BackgroundWorker worker = sender as BackgroundWorker;

            m_pScanInfo.Successed = ScanVideo(worker, e, m_pScanInfo.Video, m_pScanInfo.Step, DateTime.Now, m_pScanInfo.PipeID, m_pScanInfo.Length, m_pScanInfo.Diameter, m_pScanInfo.ShowImageBackground);
            if (m_pScanInfo.Successed)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    gridView1.RefreshData();
                    m_bDirty = true;
                    btnSave.Enabled = true;
                });
            }
        }

        /// <summary>
        /// Reads the video's size and duration, rejects a file already in the list, and walks the
        /// defect maps the engine yields for the video. It renders a bitmap for each map beside the
        /// video and converts every defect outline to surface coordinates, giving one
        /// FaultViewDefect per map. A new record is added only when at least one defect was found.
        /// Returns false when video info is unavailable, on a duplicate, on cancel, or when nothing
        /// is found.
        /// </summary>
        private bool ScanVideo(BackgroundWorker worker, DoWorkEventArgs e, string sVideo, int nStep, DateTime pDate, string sPipeID = "", double rLength = 0, double rDiameter = 36, bool bShowImageBAckground = true)
        {
            UIArmorCore.Data.VideoInfo vinfo = DefectEngine.GetVideoInfo(sVideo);
            if (vinfo == null) return false;
            double m_dDuration = vinfo.Duration.TotalSeconds;
            int m_iHeight = vinfo.Height;
            int m_iWidth = vinfo.Width;
            string sVideoName = Path.GetFileName(sVideo);
            string sLocation = Path.GetDirectoryName(sVideo);
            // Created here when Init received null, so the new record has a list to join.
            if (m_pFaultViewPipes == null) m_pFaultViewPipes = new List<FaultViewPipe>();
            if(m_pFaultViewPipes.Count > 0)
            {
                if (m_pFaultViewPipes.Any(p => p.VideoName.ToUpper() == sVideoName.ToUpper() && p.VideoLocation.ToUpper() == sLocation.ToUpper()))
                {
                    ServiceModule.ShowMsg("Video '" + sVideo + "' has been scanned.", MessageCategory.Warning);
                    return false;
                }
            }

            FaultViewPipe pFaultViewPipe = new FaultViewPipe();
            pFaultViewPipe.VideoName = sVideoName;
            pFaultViewPipe.VideoLocation = sLocation;
            pFaultViewPipe.Defects = new System.Collections.Generic.List<FaultViewDefect>();
            pFaultViewPipe.Duration = m_dDuration;

            // Expected map count is the duration divided by the step, rounded up. The cast applies
            // to Duration before dividing: 95.4 s with step 10 gives 95/10 = 9, and since 9.54 > 9
            // it becomes 10.
            int number = (int)pFaultViewPipe.Duration / nStep;
            if (((double)pFaultViewPipe.Duration / nStep) > number) number++;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = number;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Scanning " + sVideoName + "...";
            }
            int count = 0;
            foreach (UIArmorDDM.Data.DefectMap pDefectMap in UIArmorDDM.Engine.DefectEngine.ScanVideo(sVideo, 0, nStep, -1))
            {
                if (worker != null)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return false;
                    }
                }
                // Percent is taken before count increases, so with 10 expected maps the reports
                // run 0, 10, … 90.
                int percent = 100 * count / number;
                if (worker != null)
                {
                    if (percent > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                    {
                        frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percent;
                        worker.ReportProgress((percent));
                    }
                }
                // The count advances before the null check, so null maps still move progress.
                count++;

                if (pDefectMap == null) continue;
                // D06 pads the second to six digits, so second 125 of pipe.mp4 gives
                // pipe.mp4_000125.bmp in the video's folder. The same name goes into ImageName
                // below, which lets the grid thumbnail and the click handler find the file.
                string sImage = sVideoName + String.Format($"_{pDefectMap.Seconds:D06}" + ".bmp");
                string sOutputFile = Path.Combine(sLocation, sImage);

                // When background is enabled, the bitmap shows the original frame with defects
                // drawn on it; otherwise it shows the defects only.
                pDefectMap.Render(sOutputFile, bShowImageBAckground ? UIArmorDDM.Data.ImageRenderMode.OriginalVideoFrameWithDefects : UIArmorDDM.Data.ImageRenderMode.DefectsOnly, true, rDiameter);

                // Holds the previous defect's map second. Because it starts at -1 for each map,
                // the first defect of every map opens a new FaultViewDefect and the rest join it.
                int seconds = -1;
                foreach (UIArmorDDM.Data.Defect item in pDefectMap.Defects)
                {
                    FaultViewDefectGeometry label = new FaultViewDefectGeometry();
                    double height = 6 * item.Bounds.Height / vinfo.Height;

                    // timestamp, dist in axial dirction
                    double rTimeStamp = 40.0;
                    double rVideoSeconds = item.Bounds.Right;
                    // Half the frame width and height, using integer division before conversion,
                    // so a width of 641 gives 320. The default branch uses them to tell which half
                    // a point lies in.
                    double rFullWidth = m_iWidth / 2;
                    double rFullHeight = m_iHeight / 2;
                    label.Outline = new List<PointF>();
                    foreach (var outlinePoint in item.Outline)
                    {
                        float timeStamp = (float)(pDefectMap.Seconds);
                        float y = (float)(outlinePoint.Y);

                        // Maps at OClock 3 and 9 always use one fixed formula each. Other maps
                        // choose the formula by whether the point is right or left of the frame's
                        // centre column. A point exactly on the centre gets the full 40 offset,
                        // and Y is 0 below half height and 6 otherwise.
                        if (pDefectMap.OClock == 3)
                        {
                            // Example: map second 100, point X 50, bounds right edge 200, point Y
                            // 240, frame height 480. The time is 100 + 40 × (1 − 50/200) = 130,
                            // and Y is 6 × 240/480 = 3, which falls in the 0–6 band.
                            timeStamp = (float)(pDefectMap.Seconds + rTimeStamp * (1 - (outlinePoint.X) / rVideoSeconds));
                            y = (float)(6 * (outlinePoint.Y) / (double)vinfo.Height);
                        }
                        else if (pDefectMap.OClock == 9)
                        {
                            // With the same example, this formula gives 100 + 40 × 50/200 = 110,
                            // and Y is 6 + 6 × (1 − 240/480) = 9, which falls in the 6–12 band.
                            timeStamp = (float)(pDefectMap.Seconds + rTimeStamp * (outlinePoint.X) / rVideoSeconds);
                            y = (float)(6 + 6 * (1 - (double)((outlinePoint.Y) / vinfo.Height)));
                        }
                        else
                        {
                            if (outlinePoint.X > rFullWidth)
                            {
                                timeStamp = (float)(pDefectMap.Seconds + rTimeStamp * (1 - (outlinePoint.X) / rVideoSeconds));
                                y = (float)(6 * (outlinePoint.Y) / (double)vinfo.Height);
                            }
                            else if (outlinePoint.X < rFullWidth)
                            {
                                timeStamp = (float)(pDefectMap.Seconds + rTimeStamp * (outlinePoint.X) / rVideoSeconds);
                                y = (float)(6 + 6 * (1 - (double)((outlinePoint.Y) / vinfo.Height)));
                            }
                            else
                            {
                                timeStamp = (float)(pDefectMap.Seconds + rTimeStamp);
                                if (outlinePoint.Y > rFullHeight) y = 0;
                                else y = 6;
                            }
                        }
                        label.Outline.Add(new PointF() { X = timeStamp, Y = y });
                    }

                    // The condition is set from the frame height and diameter with a last argument
                    // of 1, the same call InitControl makes when records are loaded.
                    label.SetCondition(vinfo.Height, rDiameter, 1);
                    label.ClockHour = pDefectMap.OClock;
                    label.Pixel = item.Area;
                    label.LengthInPixel = item.LengthInPixels;
                    label.DepthPercent = item.Depth;

                    // Only the first defect of a map creates an entry carrying the map's code,
                    // description, second and image; later defects of that map add their geometry
                    // to it. For example, a map at second 40 with three defects gives one entry
                    // with three geometries.
                    if (seconds != pDefectMap.Seconds)
                    {
                        FaultViewDefect condition = new FaultViewDefect();
                        condition.Defect = pDefectMap.NASCCO.ToString();
                        condition.Description = UIArmorDDM.Data.DefectMap.GetNASCCODescription(pDefectMap.NASCCO);
                        condition.Seconds = (int)pDefectMap.Seconds;
                        condition.ImageLocation = sLocation;
                        condition.ImageName = sImage;
                        condition.Geometries = new List<FaultViewDefectGeometry>();
                        condition.Geometries.Add(label);
                        pFaultViewPipe.Defects.Add(condition);
                    }
                    else
                    {
                        if (pFaultViewPipe.Defects.Count > 0)
                        {
                            pFaultViewPipe.Defects[pFaultViewPipe.Defects.Count - 1].Geometries.Add(label);
                        }
                    }
                    seconds = pDefectMap.Seconds;
                }
            }
            // If no defects were found, no record is added, so an empty scan leaves no trace
            // except the warning and the rendered bitmaps.
            if (pFaultViewPipe.Defects.Count < 1)
            {
                ServiceModule.ShowMsg("No defects have been found in video '" + sVideoName + "'", MessageCategory.Warning);
                return false;
            }
            else
            {
                // The new ID is one more than the highest existing ID, or 1 for an empty list. IDs
                // 1, 2 and 5 give 6, so deleted IDs are reused only when they were the highest.
                if (m_pFaultViewPipes.Count < 1) pFaultViewPipe.ID = 1;
                else pFaultViewPipe.ID = m_pFaultViewPipes.Max(p => p.ID) + 1;
                pFaultViewPipe.PipeID = sPipeID;
                pFaultViewPipe.Length = rLength;
                pFaultViewPipe.Dimater = rDiameter;
                // Height stores the video frame height in pixels; InitControl later passes it to
                // SetCondition together with Dimater.
                pFaultViewPipe.Height = m_iHeight;
                m_pFaultViewPipes.Add(pFaultViewPipe);

                return true;
            }
        }

        /// <summary>
        /// Links the focused record to a pipe the user picks on the map. GetLiveSelectAsset waits
        /// for the pick, and an empty result leaves the record unchanged. The record then gets that
        /// pipe's inspections, and its Length comes from the first matching inspection's surveyed
        /// length or, when there is none, from the selected line's geometry.
        /// </summary>
        private void btnSelectPipe_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            FaultViewPipe item = gridView1.GetFocusedRow() as FaultViewPipe;
            if (item == null) return;

            ServiceModule.ShowMsg("Please select a pipe.", MessageCategory.Warning);
            string sPipeID = AssetModule.GetLiveSelectAsset(this, CyneTra.Core.Info.AssetIDType.Pipe);
            if (string.IsNullOrEmpty(sPipeID)) return;

            item.PipeID = sPipeID;

            List<Inspection> inspections = AssetService.GetInstance().GetPipeInspectionData(true);
            Inspection inspection = null;
            if (inspections != null && inspections.Count > 0)
            {
                inspection = inspections.FirstOrDefault(p => p.PipeID == sPipeID);
                item.InspectionScores = inspections.Where(p => p.PipeID == sPipeID).ToList();
            }
            if (inspection != null)
            {
                item.Length = inspection.Length_Surveyed;
            }
            else
            {
                LiveSelectInfo info = AssetService.GetInstance().LiveSelectInfo;
                if (info != null && info.Geometry != null)
                {
                    Polyline polyline = (Polyline)info.Geometry;
                    // Rounded to two decimals in the map's length units, so 123.4567 becomes
                    // 123.46.
                    item.Length = Math.Round(polyline.Length, 2);
                }
            }

            gridView1.RefreshData();

            m_bDirty = true;
            btnSave.Enabled = true;
        }
        #endregion

        /// <summary>
        /// After a Yes answer, empties the list, disposes every cached image and empties the cache.
        /// The form is marked dirty so the cleared state can be saved.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pFaultViewPipes == null || m_pFaultViewPipes.Count < 1) return;
            DialogResult result = MessageBox.Show("Do you want to clear the DCI data?", "DCI", MessageBoxButtons.YesNoCancel);
            if (result != DialogResult.Yes) return;

            m_pFaultViewPipes.Clear();
            gridView1.RefreshData();
            if(imageCache!=null)
            {
                foreach(var cache in imageCache)
                {
                    if (cache.Value == null) continue;
                    cache.Value.Dispose();
                }
                imageCache.Clear();
            }

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Draws the focused record in HoloView together with an inspection fetched for its pipe. A
        /// record must have a PipeID first, normally set with Select Pipe.
        /// </summary>
        private void btnHoloView_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            FaultViewPipe item = gridView1.GetFocusedRow() as FaultViewPipe;
            if (item == null) return;

            if(string.IsNullOrEmpty(item.PipeID))
            {
                ServiceModule.ShowMsg("Pipe ID is empty for the active DCI record.", MessageCategory.Warning);
                return;
            }

            Inspection inspection = AssetService.GetInstance().GetInspectionByPipeID(item.PipeID);
            ServiceModule.DrawInspection(new HoloViewInfo(inspection, item, true, 0, true));
        }

        /// <summary>
        /// Opens the options dialog modally on the current AssetRegInfo. Both scan handlers read
        /// FaultViewMinDefect, FaultViewStep and FaultViewShowBackground from that object each time
        /// they start.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmFaultViewOptions frm = new frmFaultViewOptions();
            if (!frm.Init(AssetService.GetInstance().AssetRegInfo)) return;
            frm.ShowDialog(this);
        }

        private void gridView1_RowCellClick(object sender, RowCellClickEventArgs e)
        {

        }

        /// <summary>
        /// Builds a heat map of defects. It reuses or creates the DCI Defects layer, replaces all
        /// its features with one point per defect placed along the matching pipe line, and applies
        /// a heat map renderer weighted by Area. Data and renderer work runs inside QueuedTask.Run,
        /// because ArcGIS Pro requires it on its worker thread. Any exception is shown as a
        /// warning.
        /// </summary>
        private async void btnHeatMap_Click(object sender, EventArgs e)
        {
            if (m_pFaultViewPipes == null || m_pFaultViewPipes.Count < 1) return;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            string sPipeIDField = pAssetReginfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) return;
            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return;
            try
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("DCI Defects");
                if (pLayer == null)
                {
                    // Without the layer, a file geodatabase named after the project key plus .gdb
                    // is created, and a layer is made from its DCIDefect class. A missing key or a
                    // failed creation ends the action silently.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath = sPath + ".gdb";
                    if (!await GISTools.CreateDDMDefectGeodatabase(sPath, MapView.Active.Map.SpatialReference)) return;

                    FeatureLayer pFeatureLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\" + "DCIDefect", "DCI Defects");
                    pLayer = pFeatureLayer;
                }
                if (pLayer == null)
                    return;

                var colorBrewerSchemesName = "ArcGIS Colors";
                // First throws when the project has no style of that name; the outer catch shows
                // the message.
                StyleProjectItem style = Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);
                //load a color ramp by its name, there may be more than one so We get a list and take the first
                var colorRampName = "Heat Map 4 - Semitransparent";
                var colorRampList = await QueuedTask.Run(() => StyleHelper.SearchColorRamps(style, colorRampName));
                // The first matching ramp is used; an empty result throws and is caught below.
                ColorRampStyleItem colorRamp = colorRampList[0];
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    //Clear existing features
                    pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());

                    // One insert cursor and one row buffer serve all defects; each Insert adds a
                    // row from the buffer's current values.
                    using (InsertCursor insCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (var pInsp in m_pFaultViewPipes)
                        {
                            // Records with no duration are skipped because placement below divides
                            // by Duration.
                            if (pInsp.Duration <= 0) continue;
                            string sAssetId = pInsp.PipeID;
                            double rSurveyLength = pInsp.Length;
                            if (string.IsNullOrEmpty(sAssetId))
                            {
                                ServiceModule.ShowMsg("Pipe ID of DCI " + pInsp.ID.ToString() + " is empty.", MessageCategory.Warning);
                                continue;
                            }
                            List<FaultViewDefect> pConditions = pInsp.Defects;
                            if (pConditions == null || pConditions.Count == 0)
                            {
                                continue;
                            }

                            // The pipe ID is quoted and its single quotes doubled, so A'1 becomes
                            // 'A''1'. Only the first matching pipe feature is used.
                            using (RowCursor rowCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField + "='" + sAssetId.Replace("'", "''") + "'", ""))
                            {
                                if (rowCursor == null)
                                {
                                    continue;
                                }
                                if (!rowCursor.MoveNext())
                                {
                                    continue;
                                }

                                ArcGIS.Core.Data.Feature pFeature = (ArcGIS.Core.Data.Feature)rowCursor.Current;
                                Polyline pLine = (Polyline)pFeature.GetShape();
                                double rPipeLength = pLine.Length;
                                foreach (FaultViewDefect pCondition in pConditions)
                                {
                                    double rDistance = 0;
                                    // A defect is placed at the same fraction of the line as its
                                    // second is of the video. On a 200-long line, second 30 of a
                                    // 120-s video gives 50; results are clamped to 0 and the line
                                    // length.
                                    rDistance = rPipeLength * pCondition.Seconds / pInsp.Duration;
                                    if (rDistance < 0) rDistance = 0;
                                    if (rDistance > rPipeLength) rDistance = rPipeLength;
                                    // NoExtension with AsLength returns the point at that distance
                                    // along the line without extending past its ends.
                                    MapPoint pPt = GeometryEngine.Instance.QueryPoint(pLine, SegmentExtensionType.NoExtension, rDistance, AsRatioOrLength.AsLength);
                                    if (pPt == null) continue;
                                    rowBuffer["Shape"] = pPt;
                                    rowBuffer["AssetID"] = sAssetId;

                                    // Every FaultViewDefect property except Outline and Distance
                                    // is written to the field of the same name. A property with no
                                    // matching field throws inside the try and is skipped, so the
                                    // feature class schema decides which values are kept.
                                    var props = pCondition.GetType().GetProperties();
                                    foreach (var prop in props)
                                    {
                                        try
                                        {
                                            if (prop.Name == "Outline"|| prop.Name == "Distance")
                                            {
                                                continue;
                                            }
                                            if (prop.GetValue(pCondition) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                            }
                                            else
                                            {
                                                rowBuffer[prop.Name] = prop.GetValue(pCondition);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                    // Each defect becomes one point feature carrying the pipe ID
                                    // and the copied values.
                                    insCursor.Insert(rowBuffer);
                                }
                            }
                        }
                        // Flush writes any buffered rows before the renderer is built.
                        insCursor.Flush();
                    }

                    //Create a HeatMapRenderer Definition - a memory barebones "JSON" of what the HeatMap entails. Then create the renderer.
                    var heatMapDef = new HeatMapRendererDefinition()
                    {
                        Radius = 20,
                        WeightField = "Area",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,
                        UpperLabel = "High Density",
                        LowerLabel = "Low Density"
                    };
                    // CreateRenderer turns the definition into a renderer for this layer. With
                    // Area as the weight field, larger defects add more heat at their points.
                    var heatMapRndr = pLayer.CreateRenderer(heatMapDef);

                    //Set the layer simbology to a heatmap renderer
                    pLayer.SetRenderer(heatMapRndr);
                });
            }
            catch (Exception ex)
            {
                // A failure at any stage, such as layer creation, style lookup or row writes, ends
                // the action with its message as a warning.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Recomputes the scores of every record from the default defect code list. It stops early
        /// when no scoring configuration is available, then refreshes the grid and marks the form
        /// dirty.
        /// </summary>
        private void btnScore_Click(object sender, EventArgs e)
        {
            if (m_pFaultViewPipes == null || m_pFaultViewPipes.Count < 1) return;
            #region Create Scoring
            FaultViewScoring scoring = AssetService.GetInstance().GetFaultViewSorings();
            if (scoring == null) return;
            #endregion

            List<DefectCode> pDefectCodes = DefectCode.GetPACPSeeds();

            foreach (var item in m_pFaultViewPipes)
            {
                CalculateScore(item, pDefectCodes);
            }
            gridView1.RefreshData();

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Fixed defects get a score of 0 and are left out. Defects with an empty code are skipped,
        /// and codes missing from the list are reported as validation messages and skipped. Every
        /// other defect takes its code's DefaultScore. Totals, counts and the two highest distinct
        /// scores with their counts are kept overall and separately for Structural and OM codes.
        /// Returns whether Defects existed; when it is null, the record's scores are left
        /// unchanged.
        /// </summary>
        private bool CalculateScore(FaultViewPipe item, System.Collections.Generic.List<DefectCode> pDefectCodes)
        {
            #region Calculate Condition.TotalScore...
            int nDefectCount = 0;
            double nTotalScore = 0;
            string sQuickScore = "";
            double nHighestScore = 0;
            int nHighestCount = 0;
            double nSecondScore = 0;
            int nSecondCount = 0;

            int nStructuralDefectCount = 0;
            double nStructuralTotalScore = 0;
            string sStructuralQuickScore = "";
            double nStructuralHighestScore = 0;
            int nStructuralHighestCount = 0;
            double nStructuralSecondScore = 0;
            int nStructuralSecondCount = 0;

            int nOMDefectCount = 0;
            double nOMTotalScore = 0;
            string sOMQuickScore = "";
            double nOMHighestScore = 0;
            int nOMHighestCount = 0;
            double nOMSecondScore = 0;
            int nOMSecondCount = 0;

            if (item.Defects != null)
            {
                foreach (FaultViewDefect pDefect in item.Defects)
                {
                    if (pDefect == null) continue;

                    if (pDefect.Fixed)
                    {
                        pDefect.Score = 0;
                        continue;
                    }

                    string sCode = pDefect.Defect;
                    if (string.IsNullOrEmpty(sCode))
                    {
                        continue;
                    }
                    nDefectCount++;

                    if (!pDefectCodes.Any(x => x.Code == sCode))
                    {
                        MsgInfo info = new MsgInfo();
                        info.IsValidation = true;
                        info.ValidationCategory = "DCI";
                        info.Table = "Defect";
                        info.AssetID = item.PipeID;
                        info.WarningLevel = "1";
                        info.Field = "Defect";
                        info.Description = "Could not find '" + sCode + "' in Defect Code table.";
                        ServiceModule.ShowMsg(info);
                        continue;
                    }
                    DefectCode pDefectCode = pDefectCodes.FirstOrDefault(x => x.Code == sCode);
                    if (pDefectCode == null)
                    {
                        continue;
                    }
                    double rScore = pDefectCode.DefaultScore;
                    pDefect.Score = rScore;
                    nTotalScore = nTotalScore + rScore;

                    // Keeps the two highest distinct scores with their counts. Scores 3, 5, 5, 4,
                    // 3 step through 3×1, then 5×1 with second 3×1, then 5×2, then second 4×1; the
                    // last 3 changes nothing. The result is highest 5×2 and second 4×1.
                    if (rScore > nHighestScore)
                    {
                        nSecondScore = nHighestScore;
                        nSecondCount = nHighestCount;
                        nHighestScore = rScore;
                        nHighestCount = 1;
                    }
                    else if (rScore == nHighestScore)
                    {
                        nHighestCount++;
                    }
                    else if (rScore > nSecondScore)
                    {
                        nSecondScore = rScore;
                        nSecondCount = 1;
                    }
                    else if (rScore == nSecondScore)
                    {
                        nSecondCount++;
                    }

                    // Structural Defect Code
                    if (pDefectCode.DefectType == DefectCodeType.Structural)
                    {
                        nStructuralDefectCount++;
                        nStructuralTotalScore = nStructuralTotalScore + rScore;

                        if (rScore > nStructuralHighestScore)
                        {
                            nStructuralSecondScore = nStructuralHighestScore;
                            nStructuralSecondCount = nStructuralHighestCount;
                            nStructuralHighestScore = rScore;
                            nStructuralHighestCount = 1;
                        }
                        else if (rScore == nStructuralHighestScore)
                        {
                            nStructuralHighestCount++;
                        }
                        else if (rScore > nStructuralSecondScore)
                        {
                            nStructuralSecondScore = rScore;
                            nStructuralSecondCount = 1;
                        }
                        else if (rScore == nStructuralSecondScore)
                        {
                            nStructuralSecondCount++;
                        }
                    }
                    else if(pDefectCode.DefectType == DefectCodeType.OM)
                    {
                        // O&M defect code
                        nOMDefectCount++;
                        nOMTotalScore = nOMTotalScore + rScore;

                        if (rScore > nOMHighestScore)
                        {
                            nOMSecondScore = nOMHighestScore;
                            nOMSecondCount = nOMHighestCount;
                            nOMHighestScore = rScore;
                            nOMHighestCount = 1;
                        }
                        else if (rScore == nOMHighestScore)
                        {
                            nOMHighestCount++;
                        }
                        else if (rScore > nOMSecondScore)
                        {
                            nOMSecondScore = rScore;
                            nOMSecondCount = 1;
                        }
                        else if (rScore == nOMSecondScore)
                        {
                            nOMSecondCount++;
                        }
                    }
                }

                // quick score
                sQuickScore = GetQuickScore(nHighestScore, nHighestCount, nSecondScore, nSecondCount);
                // The structural and O&M quick scores use the same encoding, built from their own
                // highest and second values.
                sStructuralQuickScore = GetQuickScore(nStructuralHighestScore, nStructuralHighestCount, nStructuralSecondScore, nStructuralSecondCount);
                sOMQuickScore = GetQuickScore(nOMHighestScore, nOMHighestCount, nOMSecondScore, nOMSecondCount);

                item.TotalScore = nTotalScore;
                item.MeanScore = 0;
                // The mean is rounded to one decimal, so a total of 14 over 3 defects gives 4.7;
                // with no counted defects it stays 0.
                if (nDefectCount > 0) item.MeanScore = System.Math.Round(nTotalScore / nDefectCount, 1);
                item.QuickScore = sQuickScore;
                item.PeakScore = nHighestScore;

                item.StructuralTotalScore = nStructuralTotalScore;
                item.StructuralMeanScore = 0;
                if (nStructuralDefectCount > 0) item.StructuralMeanScore = System.Math.Round(nStructuralTotalScore / nStructuralDefectCount, 1);
                item.StructuralQuickScore = sStructuralQuickScore;
                item.StructuralPeakScore = nStructuralHighestScore;

                item.OMTotalScore = nOMTotalScore;
                item.OMMeanScore = 0;
                if (nOMDefectCount > 0) item.OMMeanScore = System.Math.Round(nOMTotalScore / nOMDefectCount, 1);
                item.OMQuickScore = sOMQuickScore;
                item.OMPeakScore = nOMHighestScore;
            }
            #endregion
            return item.Defects != null;
        }

        /// <summary>
        /// Joins four parts: highest score, its count, second score, its count. Counts 0 to 9 are
        /// written as digits, and counts of 10 and up as letters from A, so 10 becomes A and 11
        /// becomes B. Highest 5×2 and second 4×1 give 5241, and a record with no defects gives
        /// 0000. Scores use double.ToString, so 4.5 adds 4.5 in the current culture's format.
        /// </summary>
        private string GetQuickScore(double nHighestScore, int nHighestCount, double nSecondScore, int nSecondCount)
        {
            string sQuickScore = "";
            sQuickScore = nHighestScore.ToString();
            if (nHighestCount > 9)
                sQuickScore = sQuickScore + Convert.ToChar(65 + (nHighestCount - 10)).ToString();
            else
                sQuickScore = sQuickScore + nHighestCount.ToString();
            sQuickScore = sQuickScore + nSecondScore.ToString();
            if (nSecondCount > 9)
                sQuickScore = sQuickScore + Convert.ToChar(65 + (nSecondCount - 10)).ToString();
            else
                sQuickScore = sQuickScore + nSecondCount.ToString();
            return sQuickScore;
        }
    }
}
