/*
 * Computes an exit loss for each conduit of the loaded SWMM model from the bend angle at its
 * downstream node, using an editable four-row angle/loss table. InitAsync loads the default table,
 * counts the selected conduits to set the selection option, and binds the table to the grid. The
 * Calculate button opens a progress form whose background worker runs DoWorkCaculate, which reads
 * the options and waits on CalculateMinorloss while pumping messages. CalculateMinorloss walks the
 * conduit layer's rows, matches each to a model conduit by asset ID, finds its downstream conduit
 * through the graph map, turns the angle between the two into a loss and stores it in ExitLoss.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Application;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Common;
using System.Linq;
using System.Collections.Generic;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Dialog that holds the loss table and the run options, and drives the calculation. InitAsync
    /// must run before the form is used, because it fills m_pHeadloss and binds the grid.
    /// </summary>
    class frmMinorlossCalculator : Form
    {
        PictureBox logoPictureBox;
        GroupBox groupBox1;
        Button btnCalculate;
        CheckBox chkOverwrite;
        CheckBox chkSelection;
        DevExpress.XtraGrid.GridControl grid;
        DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        CheckBox chkInterpolate;
        Panel panel1;

        /// <summary>
        /// Number of conduits selected when the dialog was initialized. It sets the selection check
        /// box and becomes the progress denominator when only the selection is processed.
        /// </summary>
        int m_nSelCount = 0;
        /// <summary>
        /// Bound to the grid, so Loss values edited there are the values the calculation reads by
        /// position 0 to 3.
        /// </summary>
        List<AngleLoss> m_pHeadloss = null;

        private IContainer components = null;

        public frmMinorlossCalculator()
        {
            InitializeComponent();
        }

        public async Task<bool> InitAsync()
        {
            // The table must exist before ReadData binds it. CalculateMinorloss also indexes it
            // directly.
            m_pHeadloss = AngleLoss.GetDefaultSettings();

            if (!await InitControlsAsync())
                return false;

            return ReadData();
        }

        private async Task<bool> InitControlsAsync()
        {
            // Check if user pre-selected some links.
            m_nSelCount = (int)await AssetModule.GetSelectionCount(AssetIDType.Conduit);
            // With no selection the option is both unchecked and disabled. DoWorkCaculate requires
            // Enabled as well as Checked, so an empty selection always means all conduits.
            chkSelection.Checked = m_nSelCount > 0;
            chkSelection.Enabled = m_nSelCount > 0;
            if (m_nSelCount > 0)
            {
                chkSelection.Text = "Apply to selected conduits only (" + m_nSelCount.ToString() + " link(s) selected).";
            }
            return true;
        }

        private bool ReadData()
        {
            // The grid edits the same AngleLoss objects the calculation reads, so no copy-back
            // step is needed.
            grid.DataSource = m_pHeadloss;
            grid.ForceInitialize();
            gridView1.OptionsView.ShowGroupPanel = false;
            // Sorting is turned off because rows are read by position, and reordering them would
            // change which loss belongs to which angle band.
            gridView1.OptionsCustomization.AllowSort = false;

            return true;
        }

        private bool SaveData()
        {
            return true;
        }

        private async void btnCalculate_Click(object sender, EventArgs e)
        {
            Populate();
        }

        private bool Populate()
        {
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Minorloss Caculator Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // DoWorkCaculate runs on the progress form's background worker, not on the UI thread.
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkCaculate);

            if (!frm.Init(pStatusInfo, true))
                return false;

            frm.Show();
            return true;
        }

        private async Task CalculateMinorloss(bool bApplySelection, bool bOverwrite, ProgressStatusInfo pStatusInfo = null)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            // Stays 1 when no progress info is given, and is forced to at least 1 below, so the
            // percentage division never divides by zero.
            int nTotalLinks = 1;

            // Build layout graph map
            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null)
                return;

            CyneTra.Core.GraphTree.Map pGraph = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo);
            if (pGraph == null)
                return;

            Dictionary<string, CyneTra.Core.SWMM.Conduit> pConduitDict = pModelInfo.GetPipeDictionary();
            Dictionary<string, CyneTra.Core.GraphTree.Node> pNodeDict = pGraph.GetNodeDictionary();

            if (pStatusInfo != null)
            {
                if (bApplySelection)
                {
                    // Uses the count captured at initialization rather than re-reading the
                    // selection.
                    nTotalLinks = m_nSelCount;
                }
                else
                {
                    nTotalLinks = pModelInfo.Conduits.Count;
                }
                if (nTotalLinks <= 0)
                    nTotalLinks = 1;
                // Adds about one percent of headroom. For example, 500 conduits become 505, so the
                // last row reports 100*499/505 = 98 and the loop never reports 100.
                nTotalLinks += nTotalLinks / 100;

                pStatusInfo.NumberToCompute = nTotalLinks;
            }

            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find conduit layer.", MessageCategory.Error);
                return;
            }
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, pRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find conduit asset ID field.", MessageCategory.Error);
                return;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return;

                // An empty selection ends the run silently, without the summary message.
                if (await LayerWrapper.GetCount(pSelection) < 1)
                    return;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg("Conduit layer is empty or invalid.", MessageCategory.Error);
                return;
            }

            bool bInterpolate = chkInterpolate.Checked;

            int nTotal = 0;
            // The cursor is iterated inside QueuedTask.Run, the ArcGIS Pro worker context. Only
            // in-memory model conduits are changed here; nothing is written back to the layer.
            await QueuedTask.Run(async () =>
            {
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // nCounter is post-incremented, so the first row reports 0 percent.
                        // Progress is sent only when the whole-number percentage rises, which
                        // limits ReportProgress calls.
                        int percentComplete = 100 * nCounter++ / nTotalLinks;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                    }

                    Row pAssetRow = pAssetCursor.Current;
                    string? sAssetID = StringHandling.DBObj2Str(pAssetRow[nAssetIDField]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;
                    if (!pConduitDict.ContainsKey(sAssetID))
                        continue;

                    var pAsset = pConduitDict[sAssetID];

                    // Without Overwrite, only conduits whose ExitLoss is still exactly 0 are
                    // filled.
                    if (!bOverwrite && pAsset.ExitLoss != 0)
                        continue;
                    if (string.IsNullOrEmpty(pAsset.ToNodeId))
                        continue;
                    if (pAsset.Points == null || pAsset.Points.Count < 2)
                        continue;
                    
                    if (!pNodeDict.ContainsKey(pAsset.ToNodeId))
                        continue;
                    var pNode = pNodeDict[pAsset.ToNodeId];
                    var pLinks = pNode.Connections;
                    if (pLinks == null)
                        continue;
                    // Only the first connection whose Direction equals 1 is used. Any others at
                    // the node are ignored.
                    var pDownstream = pLinks.FirstOrDefault(p => p.Direction == 1);
                    if (pDownstream == null)
                        continue;
                    if (!pConduitDict.ContainsKey(pDownstream.Name))
                        continue;

                    var pDownstreamConduit = pConduitDict[pDownstream.Name];

                    if (pDownstreamConduit.Points == null || pDownstreamConduit.Points.Count < 2)
                        continue;

                    // The shared vertex is the graph node's point, not either conduit's endpoint.
                    double x0 = pNode.Point.X;
                    double y0 = pNode.Point.Y;
                    // The second-to-last vertex of the upstream conduit and the second vertex of
                    // the downstream conduit give the direction of each pipe as it meets the node.
                    // Each conduit therefore needs at least two points.
                    double x1 = pAsset.Points[pAsset.Points.Count - 2].X;
                    double y1 = pAsset.Points[pAsset.Points.Count - 2].Y;
                    double x2 = pDownstreamConduit.Points[1].X;
                    double y2 = pDownstreamConduit.Points[1].Y;

                    double rLoss = 0;
                    // The raw angle between the two node-based vectors is 180 for a straight run,
                    // so 180 minus it is the deflection. For example, upstream vertex (-10,0),
                    // node (0,0) and downstream vertex (10,0) give 180, so the deflection is 0. A
                    // downstream vertex at (0,10) instead gives 90.
                    double rAngle = 180 - CalculateAngleBetweenLines(x1, y1, x2, y2, x0, y0);
                    // The bands are 0–30, 30–60, 60–90 and over 90, matched to rows 0 to 3 by
                    // position. A NaN angle fails every test and falls to the last band.
                    if (rAngle <= Convert.ToDouble(30))
                    {
                        if (bInterpolate)
                        {
                            // The first band ramps from 0 at 0 degrees up to row 0's loss at 30
                            // degrees. For example, 15 degrees with the defaults gives 0.1*15/30 =
                            // 0.05.
                            rLoss = m_pHeadloss[0].Loss * rAngle / 30;
                        }
                        else
                            rLoss = m_pHeadloss[0].Loss;
                    }
                    else if (rAngle <= Convert.ToDouble(60))
                    {
                        if (bInterpolate)
                        {
                            // With the defaults, 45 degrees gives 0.1 + 15/30*(0.3-0.1) = 0.2 when
                            // interpolating, or 0.3 when not.
                            rLoss = m_pHeadloss[0].Loss + (rAngle - 30) / 30 * (m_pHeadloss[1].Loss - m_pHeadloss[0].Loss);
                        }
                        else
                            rLoss = m_pHeadloss[1].Loss;
                    }
                    else if (rAngle <= Convert.ToDouble(90))
                    {
                        if (bInterpolate)
                        {
                            rLoss = m_pHeadloss[1].Loss + (rAngle - 60) / 30 * (m_pHeadloss[2].Loss - m_pHeadloss[1].Loss);
                        }
                        else
                            rLoss = m_pHeadloss[2].Loss;
                    }
                    else
                        rLoss = m_pHeadloss[3].Loss;

                    // For example, an interpolated 0.2333 is stored as 0.23.
                    pAsset.ExitLoss = Math.Round(rLoss, 2); // Round to 2 digits
                    nTotal++;
                }
            });

            // After a cancel, the count covers only the conduits updated before the break.
            ServiceModule.ShowMsg("Total number of conduits updated: " + nTotal.ToString());
        }

        /// <summary>
        /// Caculate the angle between two vectors
        /// - The vector must start from the node. 
        /// - The angle must be positive
        /// </summary>
        /// <param name="x1">The X coordinate of the point on the first vector</param>
        /// <param name="y1">The Y coordinate of the point on the first vector</param>
        /// <param name="x2">The X coordinate of the point on the second vector</param>
        /// <param name="y2">The Y coordinate of the point on the second vector</param>
        /// <param name="x0">The X coordinate of the node</param>
        /// <param name="y0">The Y coordinate of the node</param>
        /// <returns>The angle in degrees</returns>
        private Double CalculateAngleBetweenLines(Double x1, Double y1, Double x2, Double y2, Double x0, Double y0)
        {
            // NOTE: We have to translate the coordinate system by moving the origin to (x0, y0) - the node
            // because the vector must in the position start from the node.
            // Example: try caculate the angle between vector (4, 4) and vector (-4, 4).
            // position start from the node: (0, 0) -> (4, 4) and (0, 0) -> (-4, 4) :) right -> answer 90
            // not start from the node: (4, 4) -> (8, 8) and (-4, 4) -> (-8, 8) :( wrong -> answer 180 :(((
            Double v1x = x1 - x0;
            Double v1y = y1 - y0;
            Double v2x = x2 - x0;
            Double v2y = y2 - y0;

            // Standard dot-product formula: cos = (v1·v2)/(|v1||v2|). The result lies between 0
            // and 180 degrees whatever the turn direction.
            Double dotProduct = v1x * v2x + v1y * v2y;
            Double v1Length = Math.Sqrt(v1x * v1x + v1y * v1y);
            Double v2Length = Math.Sqrt(v2x * v2x + v2y * v2y);
            Double cosAngle = dotProduct / (v1Length * v2Length);
            // Rounding can push the quotient slightly past ±1, where Acos returns NaN. If a vertex
            // coincides with the node, a length is zero and the NaN from 0/0 passes through this
            // clamp unchanged.
            cosAngle = Math.Max(-1.0, Math.Min(1.0, cosAngle));
            Double angle = Math.Acos(cosAngle);
            Double result = angle * (180 / Math.PI); // Covert radian to degree

            return result;
        }

        void DoWorkCaculate(object sender, DoWorkEventArgs e)
        {
            // Stores this worker and its event args on the shared status info, so the loop in
            // CalculateMinorloss can see cancel requests and report progress.
            BackgroundWorker? bgWorker = sender as BackgroundWorker;
            if (bgWorker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = bgWorker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                string sMsg = "Populating connectivity ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMsg;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            if (!SaveData())
                return;

            bool bOverwrite = chkOverwrite.Checked;
            // Selection mode needs the box enabled as well as checked, so it applies only when
            // InitControlsAsync found selected conduits.
            bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;

            // Create the calculation
            var pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            var cal = CalculateMinorloss(bApplySelection, bOverwrite, frmCreateProgressStatus.GetInstance().StatusInfo);
            // Blocks the worker until the calculation task completes, polling every 100 ms and
            // pumping Windows messages between polls.
            while (!cal.Wait(100))
                System.Windows.Forms.Application.DoEvents();
        }
    

    private void frmPopulateConnectivity_KeyDown(object sender, KeyEventArgs e)
    {
        // F1 reaches the form from any focused control because KeyPreview is set in
        // InitializeComponent. The help topic depends on IsWater.
        if (e.KeyCode == Keys.F1)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            if (pRegInfo.IsWater())
                AssetModule.ShowHelp(this, 58);
            else
                AssetModule.ShowHelp(this, 72);
        }
    }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the dialog layout, binds gridView1 as the grid's main view, and wires the
        /// Calculate click and the form's KeyDown handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMinorlossCalculator));
            logoPictureBox = new PictureBox();
            groupBox1 = new GroupBox();
            chkInterpolate = new CheckBox();
            grid = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            chkOverwrite = new CheckBox();
            chkSelection = new CheckBox();
            btnCalculate = new Button();
            panel1 = new Panel();
            ((ISupportInitialize)logoPictureBox).BeginInit();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)grid).BeginInit();
            ((ISupportInitialize)gridView1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // logoPictureBox
            // 
            logoPictureBox.Dock = DockStyle.Fill;
            logoPictureBox.Image = (System.Drawing.Image)resources.GetObject("logoPictureBox.Image");
            logoPictureBox.Location = new System.Drawing.Point(0, 0);
            logoPictureBox.Margin = new Padding(4, 5, 4, 5);
            logoPictureBox.Name = "logoPictureBox";
            logoPictureBox.Size = new System.Drawing.Size(207, 251);
            logoPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            logoPictureBox.TabIndex = 13;
            logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(chkInterpolate);
            groupBox1.Controls.Add(grid);
            groupBox1.Controls.Add(chkOverwrite);
            groupBox1.Location = new System.Drawing.Point(221, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(420, 259);
            groupBox1.TabIndex = 14;
            groupBox1.TabStop = false;
            groupBox1.Text = "Minor Loss Settings";
            // 
            // chkInterpolate
            // 
            chkInterpolate.AutoSize = true;
            chkInterpolate.Location = new System.Drawing.Point(15, 195);
            chkInterpolate.Name = "chkInterpolate";
            chkInterpolate.Size = new System.Drawing.Size(161, 24);
            chkInterpolate.TabIndex = 2;
            chkInterpolate.Text = "Linear interpolation";
            chkInterpolate.UseVisualStyleBackColor = true;
            // 
            // grid
            // 
            grid.Location = new System.Drawing.Point(15, 28);
            grid.MainView = gridView1;
            grid.Name = "grid";
            grid.Size = new System.Drawing.Size(385, 162);
            grid.TabIndex = 1;
            grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            // 
            // gridView1
            // 
            gridView1.GridControl = grid;
            gridView1.Name = "gridView1";
            // 
            // chkOverwrite
            // 
            chkOverwrite.AutoSize = true;
            chkOverwrite.Location = new System.Drawing.Point(15, 225);
            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.Size = new System.Drawing.Size(222, 24);
            chkOverwrite.TabIndex = 0;
            chkOverwrite.Text = "Overwrite existing minor loss";
            chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // chkSelection
            // 
            chkSelection.AutoSize = true;
            chkSelection.Location = new System.Drawing.Point(8, 287);
            chkSelection.Name = "chkSelection";
            chkSelection.Size = new System.Drawing.Size(242, 24);
            chkSelection.TabIndex = 2;
            chkSelection.Text = "Apply to selected conduits only.";
            chkSelection.UseVisualStyleBackColor = true;
            // 
            // btnCalculate
            // 
            btnCalculate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCalculate.Location = new System.Drawing.Point(515, 281);
            btnCalculate.Margin = new Padding(4, 5, 4, 5);
            btnCalculate.Name = "btnCalculate";
            btnCalculate.Size = new System.Drawing.Size(126, 34);
            btnCalculate.TabIndex = 34;
            btnCalculate.Text = "Calculate";
            btnCalculate.Click += new EventHandler(btnCalculate_Click);
            // 
            // panel1
            // 
            panel1.Controls.Add(logoPictureBox);
            panel1.Location = new System.Drawing.Point(8, 14);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(207, 251);
            panel1.TabIndex = 35;
            // 
            // frmMinorlossCalculator
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(657, 334);
            Controls.Add(panel1);
            Controls.Add(chkSelection);
            Controls.Add(btnCalculate);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmMinorlossCalculator";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Minor Loss Calculator";
            KeyDown += new KeyEventHandler(frmPopulateConnectivity_KeyDown);
            ((ISupportInitialize)logoPictureBox).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize)grid).EndInit();
            ((ISupportInitialize)gridView1).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
}

    /// <summary>
    /// One row of the loss table. Angle is a fixed label shown read-only, and Loss is the editable
    /// value shown as Minorloss.
    /// </summary>
    public class AngleLoss
    {
        [System.ComponentModel.ReadOnly(true)]
        public string Angle { get; set; }
        
        [DisplayName("Minorloss")]
        public double Loss { get; set; }

        public AngleLoss(string sAngle, double rLoss)
        {
            Angle = sAngle;
            Loss = rLoss;
        }

        /// <summary>
        /// Returns exactly four rows in ascending angle-band order. The calculation finds them by
        /// index, so the Angle labels are for display only.
        /// </summary>
        public static List<AngleLoss> GetDefaultSettings()
        {
            List<AngleLoss> pLosses = new List<AngleLoss>();
            pLosses.Add(new AngleLoss("<= 30", 0.1));
            pLosses.Add(new AngleLoss("<= 60", 0.3));
            pLosses.Add(new AngleLoss("<= 90", 0.5));
            pLosses.Add(new AngleLoss("> 90", 0.8));
            return pLosses;
        }
    }
}
