/*
 * Collects an elevation raster layer, a station count, a number of cross sections per conduit and
 * a cross-section width, and turns the selected conduits into averaged ground profiles. InitAsync
 * must run before the dialog is shown: it fills the lists, then loads the saved settings and the
 * current selection count. Create validates the input and writes the settings into the shared
 * AssetRegInfo. It then reads from that object alone while, on the ArcGIS Pro worker thread, it
 * samples the raster along lines built by LineLengthReference, stores one Transect per asset ID
 * and points each matching Conduit's XSection at it. Redraw runs the same line generation only to
 * preview it on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Dialog that builds one averaged cross-section profile per selected conduit from an elevation
    /// raster, stores it in the model, points the conduit's shape at it and draws the sample lines.
    /// </summary>
    internal class frmTransectCreator : Form
    {
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRedraw;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.ComboBox cmbTotalStation;
        private System.Windows.Forms.ComboBox cmbTransectLines;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblSelectedConduits;
        private System.Windows.Forms.TextBox txtSelectedConduits;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtLength;
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// Default taken from the service. InitAsync replaces it with the instance passed in.
        /// </summary>
        private AssetRegInfo m_pRegInfo = AssetService.GetInstance().AssetRegInfo;
        /// <summary>
        /// Holds the last two-point line traced through btnCreateLine_Click, which also draws it.
        /// </summary>
        private Polyline m_pGeometry = null;

        private System.ComponentModel.IContainer components = null;
        
        public frmTransectCreator()
        {
            // Builds the controls and wires every button handler, so it must run before
            // InitControls fills the lists.
            InitializeComponent();
        }

        /// <summary>
        /// Call after construction and before showing the dialog. Returns false if the controls
        /// could not be set up.
        /// </summary>
        public async Task<bool> InitAsync(AssetRegInfo pRegInfo)
        {
            // Later writes in SaveDataAsync go to this instance, so the caller's object receives
            // the settings the user applied.
            m_pRegInfo = pRegInfo;

            // Order matters: the lists must hold their items before ReadDataAsync tries to select
            // the saved layer in them. Both steps return true on every path, so a failure shows up
            // as an exception, not as false.
            if (!InitControls()) return false;

            return await ReadDataAsync();
        }

        private bool InitControls()
        {
            PopulateElevationDataCombo();

            // Lists are cleared before refilling so that calling InitAsync again does not
            // duplicate entries.
            cmbTotalStation.Items.Clear();
            // Starts at 3 to match the minimum station count enforced in ValidateInputAsync.
            for (int i = 3; i <= 50; i++)
            {
                cmbTotalStation.Items.Add(i);
            }

            cmbTransectLines.Items.Clear();
            // Starts at 1 to match the check on cross sections in ValidateInputAsync. Typed values
            // outside the list are still accepted, because validation parses the text.
            for (int i = 1; i <= 50; i++)
            {
                cmbTransectLines.Items.Add(i);
            }

            return true;
        }

        /// <summary>
        /// With no active map view the combo is left untouched, and validation will then reject the
        /// empty selection.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            if (MapView.Active is null)
                return;

            // The flattened list also takes in layers nested inside group layers. Only raster
            // layers are offered, by name, so two layers with the same name appear twice.
            IEnumerable<RasterLayer> rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbElevationData.Items.Clear();

            foreach (RasterLayer pLayer in rasterLayers)
            {
                cmbElevationData.Items.Add(pLayer.Name);
            }

            // Preselecting the first layer gives a usable default when no layer name was saved.
            if (cmbElevationData.Items.Count > 0)
                cmbElevationData.SelectedIndex = 0;
        }

        private async Task<bool> ReadDataAsync()
        {
            // The last-used layer is restored only when one was saved. Otherwise the first raster
            // layer stays selected.
            if (!string.IsNullOrEmpty(m_pRegInfo.ElevationLayer))
                WinControl.SelectComboItem(cmbElevationData, m_pRegInfo.ElevationLayer, "");

            // Setting Text instead of choosing an item lets a saved value that is not in the list,
            // such as 2 or 60, still appear. Validation then judges it when the user clicks.
            cmbTotalStation.Text = m_pRegInfo.TransectStation.ToString();
            cmbTransectLines.Text = m_pRegInfo.TransectLines.ToString();
            txtLength.Text = m_pRegInfo.TransectLength.ToString();

            // Shown for information only: the box is read-only, and the count is queried again
            // before any work.
            var nSelCount = await AssetModule.GetSelectionCount(AssetIDType.Conduit);
            txtSelectedConduits.Text = nSelCount.ToString();

            return true;
        }

        private async Task<bool> SaveDataAsync()
        {
            if (!await ValidateInputAsync())
                return false;

            // The click handler reads these saved settings, not the controls, so this must succeed
            // before any sampling.
            m_pRegInfo.ElevationLayer = cmbElevationData.Text;
            // These are parsed the same way as in ValidateInputAsync, so the stored values are
            // ones that already passed its checks.
            m_pRegInfo.TransectStation = cmbTotalStation.Text.Str2Int(0);
            m_pRegInfo.TransectLines = cmbTransectLines.Text.Str2Int(0);
            m_pRegInfo.TransectLength = txtLength.Text.Str2Dbl(0);

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order (layer, cross sections, width, stations, selection). Only
        /// the first failing one is reported, with a message box, before false is returned.
        /// </summary>
        private async Task<bool> ValidateInputAsync()
        {
            var sRasterLayer = cmbElevationData.Text;
            if (string.IsNullOrEmpty(sRasterLayer))
            {
                MessageBox.Show($"Please select an elevation layer.", "Transect");
                return false;
            }

            var nTransectLines = cmbTransectLines.Text.Str2Int(0);
            if (nTransectLines < 1)
            {
                MessageBox.Show($"Number of cross sections should be greater than 0.", "Transect");
                return false;
            }

            var nLength = txtLength.Text.Str2Dbl(0);
            if (nLength <= 0)
            {
                MessageBox.Show($"Width of a cross section should be greater than 0.", "Transect");
                return false;
            }

            var nTotalStation = cmbTotalStation.Text.Str2Int(0);
            if (nTotalStation < 3)
            {
                MessageBox.Show($"Number of stations should be greater than 2.", "Transect");
                return false;
            }

            // The selection is queried again because it may have changed since the dialog opened.
            var nSelCount = await AssetModule.GetSelectionCount(AssetIDType.Conduit);
            if (nSelCount < 1)
            {
                MessageBox.Show($"No conduits have been selected.", "Transect");
                return false;
            }

            return true;
        }

        private async void btnAssignElevation_Click(object sender, EventArgs e)
        {
            if (!await SaveDataAsync())
                return;

            try
            {
                // Assigned inside the worker-thread lambda because GetRaster is called on the
                // QueuedTask thread, and read again after the await.
                Raster pRaster = null;
                // Takes the first raster layer whose name matches the saved layer name. If there
                // is none, the handler returns without a message.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(m_pRegInfo.ElevationLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer is not null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
                else
                {
                    return;
                }

                // A layer that yields no raster ends the click silently, with the settings already
                // saved.
                if (pRaster is null)
                {
                    return;
                }

                // Copied from the saved settings, which SaveDataAsync has just confirmed is at
                // least 3.
                int nTotalStation = m_pRegInfo.TransectStation;

                FeatureLayer pLayer = AssetModule.GetPipeLayer();
                if (pLayer is null)
                {
                    ServiceModule.ShowMsg($"Could not find conduit layer.", MessageCategory.Warning);
                    return;
                }

                string sAssetIDFld = m_pRegInfo.GetPipeAssetIDField();
                if (string.IsNullOrEmpty(sAssetIDFld))
                {
                    ServiceModule.ShowMsg($"Conduit ID field is empty.", MessageCategory.Warning);
                    return;
                }

                // The returned index is used below to read each feature's asset ID. A negative
                // value means the field is missing from the layer.
                int nAssetIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nAssetIDFld < 0)
                {
                    ServiceModule.ShowMsg($"Could not find conduit ID field.", MessageCategory.Warning);
                    return;
                }

                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo is null)
                {
                    ServiceModule.ShowMsg($"The digital twin is empty.", MessageCategory.Warning);
                    return;
                }

                // Keyed by asset ID. It is read both to skip conduits that are not in the model
                // and to fetch the conduit to update.
                var pPipeDict = pModelInfo.GetPipeDictionary();


                // Counts conduits whose profile was written. It is incremented inside the worker
                // lambda and read only after the await completes.
                int nTotal = 0;
                // Collects the sample lines from every processed conduit so they can be drawn in
                // one call.
                List<Polyline> pLineList = new List<Polyline>();
                // Geodatabase and raster access runs on the ArcGIS Pro worker thread. Drawing and
                // messages happen after it returns.
                await QueuedTask.Run(async () =>
                {

                    // An empty selection returns with nTotal still 0, so the final message reports
                    // zero transects.
                    Selection pSelection = pLayer.GetSelection();
                    if (pSelection is null || pSelection.GetCount() < 1)
                    {
                        return;
                    }

                    // A null filter makes the cursor visit every selected row.
                    RowCursor pRowCursor = pSelection.Search(null);
                    if (pRowCursor is null)
                        return;

                    // Raster size is read once and reused for every sampled point.
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();

                    while (pRowCursor.MoveNext())
                    {
                        if (pRowCursor.Current is not Feature pFeature)
                        {
                            continue;
                        }

                        string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                        // Rows with an empty asset ID cannot be matched to the model and are
                        // skipped.
                        if (string.IsNullOrEmpty(sAssetId))
                        {
                            continue;
                        }

                        // Conduits missing from the model are skipped. This also keeps the
                        // pPipeDict lookup below from throwing.
                        if (!pPipeDict.ContainsKey(sAssetId))
                        {
                            continue;
                        }

                        // The cast expects line geometry. Any other shape throws, the outer catch
                        // reports it, and the loop stops with earlier conduits already updated.
                        Polyline pPolyline = (Polyline)pFeature.GetShape();



                        var pLineRef = new LineLengthReference(pPolyline);
                        // Half of the configured width is passed.
                        List<Polyline> pList = pLineRef.GetTransectLines(m_pRegInfo.TransectLines, m_pRegInfo.TransectLength / 2);

                        
                        // Skipping here, before the model is touched, avoids creating an empty
                        // Transect for a conduit that produced no lines.
                        if (pList is null || pList.Count < 1)
                        {
                            continue;
                        }

                        // The list is created on first use, so a model without transects gains one
                        // here.
                        if (pModelInfo.Transects is null)
                            pModelInfo.Transects = new List<Transect>();

                        // Keep at most one transect per asset ID. An existing one is reused, so a
                        // rerun overwrites its profile.
                        Transect pTransect = pModelInfo.Transects.FirstOrDefault(p => p.AssetId == sAssetId);
                        if (pTransect is null)
                        {
                            pTransect = new Transect();
                            pTransect.AssetId = sAssetId;
                            pModelInfo.Transects.Add(pTransect);
                        }

                        // This count later divides the summed heights and offsets. The check above
                        // keeps it at 1 or more.
                        int nLineCout = pList.Count;
                        // Rows are sample lines and columns are stations. Each line is sampled at
                        // evenly spaced points from its first vertex to its second.
                        // ValidateInputAsync keeps nTotalStation at 3 or more, so the divisor
                        // nTotalStation - 1 is never zero. For example, 5 stations on a 20-unit
                        // line give offsets 0, 5, 10, 15 and 20.
                        double[,] rDistance = new double[nLineCout, nTotalStation];
                        double[,] rHeight = new double[nLineCout, nTotalStation];
                        for (int nIndex = 0; nIndex < nLineCout; nIndex++)
                        {
                            var line = pList[nIndex];

                            // Only the first two vertices of each generated line are used, so each
                            // line is treated as a straight segment between them.
                            var pPt1 = line.Points[0];
                            var pPt2 = line.Points[1];

                            // Planar length from only the first two vertices, matching the two
                            // points the stations are spread between.
                            double rLength = Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));

                            for (int nStation = 0; nStation < nTotalStation; nStation++)
                            {
                                double rX = pPt1.X + nStation * (pPt2.X - pPt1.X) / (nTotalStation - 1);
                                double rY = pPt1.Y + nStation * (pPt2.Y - pPt1.Y) / (nTotalStation - 1);

                                var pPt = MapPointBuilderEx.CreateMapPoint(rX, rY);

                                double rElv = GISTools.GetPointElevation(pRaster, pPt, rRasterWidth, rRasterHeight);
                                // The points lie on the segment, so this offset equals the
                                // distance of the sampled point from the first vertex.
                                double rLen = nStation * rLength / (nTotalStation - 1);

                                var rHight = rElv;
                                var rDist = rLen;

                                rDistance[nIndex, nStation] = rDist;
                                rHeight[nIndex, nStation] = rHight;
                            }
                        }

                        // Clear the stored profile first so that running again replaces the points
                        // instead of adding to them.
                        pTransect.Values = new float[][] { };

                        // Average each station across all sample lines, rounded to 2 decimals. For
                        // example, heights 10.00, 10.40 and 10.50 give 10.30. The offsets are
                        // averaged too, so lines of unequal length give a blended offset.
                        for (int nStation = 0; nStation < nTotalStation; nStation++)
                        {
                            double rTotalDist = 0;
                            double rTotalHeight = 0;
                            for (int nIndex = 0; nIndex < nLineCout; nIndex++)
                            {
                                rTotalDist = rTotalDist + rDistance[nIndex, nStation];
                                rTotalHeight = rTotalHeight + rHeight[nIndex, nStation];
                            }

                            // Dividing by the line count averages each station. Station 0 has
                            // offset 0 on every line, so its averaged offset is also 0.
                            var rHight = (float)Math.Round(rTotalHeight / nLineCout, 2);
                            var rDist = (float)Math.Round(rTotalDist / nLineCout, 2);

                            // Points are appended in station order, so offsets rise from 0 up to
                            // the average line length at the last station.
                            pTransect.AddPoint(rDist, rHight);
                        }

                        // The conduit counts as updated once its profile is stored, even if the
                        // conduit entry below is null.
                        nTotal += 1;

                        Conduit pPipe = pPipeDict[sAssetId];
                        // A null dictionary entry leaves the stored profile in place but the
                        // conduit's shape unchanged.
                        if (pPipe is not null)
                        {
                            if (pPipe.XSection is null)
                                pPipe.XSection = new XSection();

                            // Switching the shape to Tsect makes the conduit use the irregular
                            // profile named by Tsect instead of any earlier geometric shape.
                            pPipe.XSection.Shape = XsectType.Tsect;
                            // The transect is referenced by the asset ID, which is the same key
                            // stored in Transect.AssetId above.
                            pPipe.XSection.Tsect = sAssetId;
                        }

                        // Only lines from conduits whose profile was actually written are added
                        // for drawing.
                        pLineList.AddRange(pList);
                    }
                });


                // Drawing happens once, on the calling thread, after the worker task has finished
                // all conduits.
                if (pLineList != null && pLineList.Count > 0)
                    AssetModule.DrawLines(pLineList);

                // Shown even when nothing was updated, so a zero count reports skipped or
                // unmatched conduits.
                ServiceModule.ShowMsg($"Total transects updated: {nTotal}", MessageCategory.Warning);

                // The model tree is refreshed only when at least one transect changed.
                if (nTotal > 0 && DocWinData.Instance != null)
                    DocWinData.Instance.UpdateModelTree();
            }
            catch (Exception ex)
            {
                // Any failure is reported as a warning and not rethrown. Transects already written
                // before the failure stay in the model.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);

            }
        }

        /// <summary>
        /// The button also carries DialogResult Cancel, so a caller that shows the dialog modally
        /// sees Cancel.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// KeyPreview is on, so the form sees each key press before its controls do. This handler
        /// takes no action.
        /// </summary>
        private void frmElevationManager_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Wired to btnSelect, which InitializeComponent makes invisible.
        /// </summary>
        private void btnCreateLine_Click(object sender, EventArgs e)
        {
            // Any pending live selection is cancelled first so that the new trace starts from a
            // clean state.
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg($"Please trace a straight line on the map.", MessageCategory.Warning);

            var pTracedLine = AssetModule.GetLiveSelectLine(this);
            // Returns without a message when nothing was traced.
            if (pTracedLine is null)
                return;

            var pPolyline = (Polyline)pTracedLine;
            if (pPolyline.Points is null || pPolyline.Points is null || pPolyline.Points.Count < 2)
                return;

            // Only the first two traced vertices are kept, so the result is always a straight
            // two-point segment.
            List<MapPoint> mapPoints = new List<MapPoint>();
            mapPoints.Add(pPolyline.Points[0]);
            mapPoints.Add(pPolyline.Points[1]);
            Polyline pLine = PolylineBuilderEx.CreatePolyline(mapPoints);

            // Replaces any line traced earlier.
            m_pGeometry = pLine;

            AssetModule.DrawLine(m_pGeometry);
        }

        /// <summary>
        /// Preview only: draws the sample lines without changing the model. It reads the controls
        /// directly, and it does not check the model's conduit list, so it can draw lines for
        /// conduits that Create would skip.
        /// </summary>
        private async void btnRedraw_Click(object sender, EventArgs e)
        {
            // Validation also demands a station count of 3 or more and a non-empty selection,
            // although the preview does not use stations.
            if (!await ValidateInputAsync())
                return;

            var nLineCount = cmbTransectLines.Text.Str2Int(0);
            if (nLineCount < 1)
                return;

            // Halved below exactly as in Create, so the preview matches the lines Create would
            // sample.
            var rLength = txtLength.Text.Str2Dbl(0);

            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer is null)
                return;

            List<Polyline> pLineList = new List<Polyline>();
            await QueuedTask.Run(() =>
            {

                // The message box is raised from inside the worker-thread lambda, and the method
                // then draws nothing.
                Selection pSelection = pLayer.GetSelection();
                if (pSelection is null || pSelection.GetCount() < 1)
                {
                    MessageBox.Show($"No conduits have been selected.", "Transect");
                    return;
                }

                RowCursor pRowCursor = pSelection.Search(null);
                if (pRowCursor is null)
                    return;

                while (pRowCursor.MoveNext())
                {
                    if (pRowCursor.Current is not Feature pFeature)
                    {
                        continue;
                    }

                    // As in Create, a non-line shape throws here. There is no catch in this
                    // handler, so the exception escapes the async void method.
                    Polyline pPolyline = (Polyline)pFeature.GetShape();

                    var pLineRef = new LineLengthReference(pPolyline);
                    List < Polyline> pList = pLineRef.GetTransectLines(nLineCount, rLength / 2);
                    if (pList is null || pList.Count < 1)
                    {
                        continue;
                    }

                    pLineList.AddRange(pList);
                }
            });

            if (pLineList != null && pLineList.Count > 0)
                AssetModule.DrawLines(pLineList);
        }

        /// <summary>
        /// Releases the designer container when it exists, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and event wiring. Create runs btnAssignElevation_Click, the hidden
        /// btnSelect runs btnCreateLine_Click, Redraw runs btnRedraw_Click and the form's KeyDown
        /// goes to frmElevationManager_KeyDown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTransectCreator));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnRedraw = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnSelect = new System.Windows.Forms.Button();
            this.cmbTotalStation = new System.Windows.Forms.ComboBox();
            this.cmbTransectLines = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblSelectedConduits = new System.Windows.Forms.Label();
            this.txtSelectedConduits = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLength = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(3, 6);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(198, 278);
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbElevationData);
            this.groupBox1.Location = new System.Drawing.Point(208, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(390, 66);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Elevation Layer";
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(18, 26);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(357, 28);
            this.cmbElevationData.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(226, 253);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCreate
            // 
            this.btnCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreate.Location = new System.Drawing.Point(501, 253);
            this.btnCreate.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(100, 34);
            this.btnCreate.TabIndex = 34;
            this.btnCreate.Text = "Create";
            this.btnCreate.Click += new System.EventHandler(this.btnAssignElevation_Click);
            // 
            // btnRedraw
            // 
            this.btnRedraw.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnRedraw.Location = new System.Drawing.Point(501, 145);
            this.btnRedraw.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRedraw.Name = "btnRedraw";
            this.btnRedraw.Size = new System.Drawing.Size(97, 34);
            this.btnRedraw.TabIndex = 39;
            this.btnRedraw.Text = "Redraw";
            this.btnRedraw.Click += new System.EventHandler(this.btnRedraw_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(226, 81);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(139, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Number of stations:";
            // 
            // btnSelect
            // 
            this.btnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.Location = new System.Drawing.Point(501, 202);
            this.btnSelect.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(42, 34);
            this.btnSelect.TabIndex = 38;
            this.btnSelect.Visible = false;
            this.btnSelect.Click += new System.EventHandler(this.btnCreateLine_Click);
            // 
            // cmbTotalStation
            // 
            this.cmbTotalStation.FormattingEnabled = true;
            this.cmbTotalStation.Location = new System.Drawing.Point(426, 78);
            this.cmbTotalStation.Name = "cmbTotalStation";
            this.cmbTotalStation.Size = new System.Drawing.Size(64, 28);
            this.cmbTotalStation.TabIndex = 40;
            // 
            // cmbTransectLines
            // 
            this.cmbTransectLines.FormattingEnabled = true;
            this.cmbTransectLines.Location = new System.Drawing.Point(426, 149);
            this.cmbTransectLines.Name = "cmbTransectLines";
            this.cmbTransectLines.Size = new System.Drawing.Size(64, 28);
            this.cmbTransectLines.TabIndex = 42;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(226, 152);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(184, 20);
            this.label2.TabIndex = 41;
            this.label2.Text = "Cross sections per conduit:";
            // 
            // lblSelectedConduits
            // 
            this.lblSelectedConduits.AutoSize = true;
            this.lblSelectedConduits.Location = new System.Drawing.Point(226, 209);
            this.lblSelectedConduits.Name = "lblSelectedConduits";
            this.lblSelectedConduits.Size = new System.Drawing.Size(129, 20);
            this.lblSelectedConduits.TabIndex = 43;
            this.lblSelectedConduits.Text = "Selected conduits:";
            // 
            // txtSelectedConduits
            // 
            this.txtSelectedConduits.Location = new System.Drawing.Point(426, 206);
            this.txtSelectedConduits.Name = "txtSelectedConduits";
            this.txtSelectedConduits.ReadOnly = true;
            this.txtSelectedConduits.Size = new System.Drawing.Size(64, 27);
            this.txtSelectedConduits.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(226, 120);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(139, 20);
            this.label3.TabIndex = 45;
            this.label3.Text = "Cross section width:";
            // 
            // txtLength
            // 
            this.txtLength.Location = new System.Drawing.Point(426, 117);
            this.txtLength.Name = "txtLength";
            this.txtLength.Size = new System.Drawing.Size(64, 27);
            this.txtLength.TabIndex = 46;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(501, 120);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 20);
            this.label4.TabIndex = 47;
            this.label4.Text = "(map units)";
            // 
            // frmTransectCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(617, 307);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtLength);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtSelectedConduits);
            this.Controls.Add(this.lblSelectedConduits);
            this.Controls.Add(this.cmbTransectLines);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbTotalStation);
            this.Controls.Add(this.btnRedraw);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTransectCreator";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Transect Creator";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmElevationManager_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
