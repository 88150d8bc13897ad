/*
 * Edits a PipeOutageInfo, runs the pipe outage analysis on a background worker and opens follow-up
 * views of the results. Init fills the selection and time combos and then calls ReadData to copy
 * the settings object into the controls. Run calls SaveData to copy the controls back before the
 * worker starts, so the analysis reads the current settings. The worker sets a dirty flag that
 * FormClosing checks before offering to save the results to the database. The report and map
 * handlers read the outage time and duration from the same settings object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using System.IO;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule
{
    internal class frmPipeOutage : Form
    {
        /// <summary>
        /// Settings object handed in by Init. SaveData writes to it, and the worker, the report and
        /// the map handlers read from it; the caller keeps its own reference.
        /// </summary>
        private PipeOutageInfo m_pOutageInfo;
        private PictureBox pictureBox1;
        private Label label5;
        private TextBox txtMinPressure;
        private Label lblPressureUnit;
        private ComboBox cmbTime;
        private Label label1;
        private Label label3;
        private TextBox txtDuration;
        private Label label2;
        private GroupBox groupBox2;
        private RadioButton optAllTank;
        private RadioButton optTankSelection;
        private ComboBox cmbTankSelection;
        private GroupBox groupBox3;
        private RadioButton optFullNetwork;
        private RadioButton optSavedSelection;
        private ComboBox cmbNodeSelection;
        private GroupBox groupBox1;
        private ToolStrip toolStrip1;
        private ToolStripButton btnRun;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnReport;
        private ToolStripButton btnSummary;
        private ToolStripButton btnMap;
        private Label label4;
        private ComboBox cmbPipeSelection;
        /// <summary>
        /// Set after every run, whether or not the run succeeded, and cleared only when the user
        /// saves while closing.
        /// </summary>
        private bool m_bDirty = false;
        private IContainer components = null;

        public frmPipeOutage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before showing the form. It returns false when ReadData finds no loaded model,
        /// and the caller should then not show the dialog.
        /// </summary>
        public bool Init(PipeOutageInfo pOutageInfo)
        {
            m_pOutageInfo = pOutageInfo;

            cmbNodeSelection.Items.Clear();
            cmbTankSelection.Items.Clear();
            cmbPipeSelection.Items.Clear();
            // One list of selection files fills all three combos by file name without extension.
            // Names that come out empty are skipped, and a null list leaves all three combos
            // empty.
            var selFiles = AssetService.GetInstance().GetSelectionFiles();
            if (selFiles != null)
            {
                foreach (string selFile in selFiles)
                {
                    var selName = Path.GetFileNameWithoutExtension(selFile);
                    if (String.IsNullOrEmpty(selName))
                        continue;
                    cmbNodeSelection.Items.Add(selName);
                    cmbTankSelection.Items.Add(selName);
                    cmbPipeSelection.Items.Add(selName);
                }
            }
            
            // The time list must be filled before ReadData so that a stored outage time, or the
            // default first entry, can be selected.
            ModelWrapper.PopulateTimeCombo(cmbTime, true);

            return ReadData();
        }

        #region Data exchange
        private bool ReadData()
        {
            var modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return false;
            }

            // Setting Checked raises CheckedChanged, so the matching combo is enabled or disabled
            // as a side effect.
            if (m_pOutageInfo.NodeSelection)
                optSavedSelection.Checked = true;
            else
                optFullNetwork.Checked = true;
            WinControl.SelectComboItem(cmbNodeSelection, m_pOutageInfo.NodeSelectionID);

            if (m_pOutageInfo.TankSelection)
                optTankSelection.Checked = true;
            else
                optAllTank.Checked = true;
            WinControl.SelectComboItem(cmbTankSelection, m_pOutageInfo.TankSelectionID);

            WinControl.SelectComboItem(cmbPipeSelection, m_pOutageInfo.PipeSelectionID);

            txtMinPressure.Text = m_pOutageInfo.MinPressure.ToString();
            // Replaces the designer's placeholder unit with the pressure unit from the model's
            // hydraulic options.
            lblPressureUnit.Text = modelInfo.OptionHydraulic.PressureUnit.ToString();

            // With no stored time, the first list entry is used if the list has one. Otherwise the
            // text is assigned directly, so a time that is not in the list still appears.
            if (String.IsNullOrEmpty(m_pOutageInfo.OutageTime))
            {
                if (cmbTime.Items.Count > 0)
                    cmbTime.SelectedIndex = 0;
            }
            else
                cmbTime.Text = m_pOutageInfo.OutageTime;

            txtDuration.Text = m_pOutageInfo.Duration.ToString();

            return true;
        }

        /// <summary>
        /// Always returns true. Combo text is stored as typed even when the matching radio button
        /// is not checked.
        /// </summary>
        private bool SaveData()
        {
            m_pOutageInfo.NodeSelection = optSavedSelection.Checked;
            m_pOutageInfo.NodeSelectionID = cmbNodeSelection.Text;

            m_pOutageInfo.TankSelection = optTankSelection.Checked;
            m_pOutageInfo.TankSelectionID = cmbTankSelection.Text;

            m_pOutageInfo.PipeSelectionID = cmbPipeSelection.Text;

            // Passes 0 as the fallback value and narrows the result to float for storage.
            m_pOutageInfo.MinPressure = (float)StringHandling.Str2Dbl(txtMinPressure.Text, 0);
            m_pOutageInfo.OutageTime = cmbTime.Text;
            // Duration is stored in hours, the unit the form labels it with, and is added to the
            // outage hour by the map handler.
            m_pOutageInfo.Duration = StringHandling.Str2Dbl(txtDuration.Text, 0);

            return true;
        }
        #endregion

        #region Event handling
        /// <summary>
        /// SaveData runs first so that the worker reads the settings currently on screen.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            // Create progress status info
            var pProgressInfo = new ProgressStatusInfo("Pipe Outage Analysis Status");
            pProgressInfo.Cancelable = true;

            // Create background worker
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // Must be attached before Init so the progress form's worker has work to run.
            frm.BackgroundWorker.DoWork += DoWorkWaterRun;
            if (!frm.Init(pProgressInfo, true))
                return;
            // Published before Show because DoWorkWaterRun returns at once if this shared progress
            // info is null.
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }

        /// <summary>
        /// Runs on the worker thread. It stores the worker and its event args on the shared
        /// progress info, then runs the analysis against m_pOutageInfo.
        /// </summary>
        private void DoWorkWaterRun(object sender, DoWorkEventArgs e)
        {
            if (ModelService.GetInstance().ProgressStatusInfo == null)
                return;

            var bw = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = bw;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;
            string strResults = "";

            if (ModelModule.RunPipeOutage(m_pOutageInfo, ref strResults))
            {   // logging
                // The log call is marshalled to the WPF application dispatcher, and Invoke blocks
                // the worker until the log entry is written.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    ()=>Logger.AddLog(LogArea.Water, LogAction.Run, "Pipe Outage", "", "Run pipe outage.")
                    );
            }

            // Clearing the shared progress info ends this run's use of it. The dirty flag is set
            // even when the analysis returns false.
            m_bDirty = true;
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            var res = MessageBox.Show("Are you sure you want to clear the previous outage results?",
                "Outage", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
                return;

            var modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo == null || modelInfo.Tanks == null)
            {
                ServiceModule.ShowMsg("The tank data is empty.", MessageCategory.Error);
                return;
            }

            // clear previous results
            foreach (var tank in modelInfo.Tanks)
            {
                tank.ClearOutageResults();
            }

            // twin data
            if (DocWinProperty.Instance != null)
                DocWinProperty.Instance.RefreshTwinData();
        }

        /// <summary>
        /// Opens the report modally, owned by this form, and does nothing if Init was never given
        /// settings.
        /// </summary>
        private void btnOutagePipeReport_Click(object sender, EventArgs e)
        {
            if (m_pOutageInfo == null)
                return;

            frmPipeOutageReport frm = new frmPipeOutageReport();
            if (!frm.Init(m_pOutageInfo, false))
                return;
            frm.ShowDialog(this);
        }


        private void btnJunctionReport_Click(object sender, EventArgs e)
        {
            var h = ModelUtl.GetHours(m_pOutageInfo.OutageTime);
            var timeIndex = ModelWrapper.GetTimeIndex(h + m_pOutageInfo.Duration);
            if (timeIndex < 0)
            {
                ServiceModule.ShowMsg("Outage time index is out of range.", MessageCategory.Error);
                return;
            }

            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return;

            if (DocWinData.Instance != null)
            {
                DocWinData.Instance.SetActiveTimeStep(timeIndex);
                for (int i = 0; i < assetRegInfo.WaterCategaryVisible.Length; i++)
                {
                    assetRegInfo.WaterCategaryVisible[i] = false;
                }
                assetRegInfo.WaterCategaryVisible[5] = true;

                ModelModule.TwinEditor(0, null);
            }
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The target time is the outage hour plus the duration. For example, if GetHours returns 6
        /// and Duration is 2.5, the index is looked up for hour 8.5, and a negative index stops the
        /// handler.
        /// </summary>
        private void btnMap_Click(object sender, EventArgs e)
        {
            var h = ModelUtl.GetHours(m_pOutageInfo.OutageTime);
            var timeIndex = ModelWrapper.GetTimeIndex(h + m_pOutageInfo.Duration);
            if (timeIndex < 0)
            {
                ServiceModule.ShowMsg("Outage time index is out of range.", MessageCategory.Error);
                return;
            }

            if (DocWinData.Instance != null)
                DocWinData.Instance.SetActiveTimeStep(timeIndex);

            // Colours nodes by pressure and sets the link field to "No View".
            MapDisplayInfo mapDisplayInfo = new MapDisplayInfo();
            mapDisplayInfo.NodeField = "Pressure";
            mapDisplayInfo.LinkField = "No View";

            // The wait cursor covers map creation, which runs synchronously on the UI thread.
            UseWaitCursor = true;
            MapDisplayUtl.CreateDigitalTwinMapDisplay(mapDisplayInfo, true, false);
            UseWaitCursor = false;
        }
        #endregion

        #region Form Event Functions
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Asks only when a run has happened since the last save. Yes saves and clears the flag, No
        /// closes without saving, and Cancel keeps the form open.
        /// </summary>
        private void frmPipeOutage_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty && m_pOutageInfo != null)
            {
                var res = MessageBox.Show("Do you want to save Pipe Outage results to DB?", "Pipe Outage",
                    MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Yes)
                {
                    AssetService.GetInstance().SavePipeOutageInfoToDB(m_pOutageInfo);
                    m_bDirty = false;
                }
                else if (res == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Both critical-node radio buttons share this handler, so the combo follows the
        /// saved-selection option.
        /// </summary>
        private void optCriticalNodes_CheckedChanged(object sender, EventArgs e)
        {
            cmbNodeSelection.Enabled = optSavedSelection.Checked;
        }

        /// <summary>
        /// Both tank radio buttons share this handler, so the combo follows the tank-selection
        /// option.
        /// </summary>
        private void optTanks_CheckedChanged(object sender, EventArgs e)
        {
            cmbTankSelection.Enabled = optTankSelection.Checked;
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. The Summary and Worst Case toolbar buttons start hidden, and the
        /// FormClosing handler is wired at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmPipeOutage));
            pictureBox1 = new PictureBox();
            label5 = new Label();
            txtMinPressure = new TextBox();
            lblPressureUnit = new Label();
            cmbTime = new ComboBox();
            label1 = new Label();
            label3 = new Label();
            txtDuration = new TextBox();
            label2 = new Label();
            groupBox2 = new GroupBox();
            label4 = new Label();
            cmbPipeSelection = new ComboBox();
            optAllTank = new RadioButton();
            optTankSelection = new RadioButton();
            cmbTankSelection = new ComboBox();
            groupBox3 = new GroupBox();
            optFullNetwork = new RadioButton();
            optSavedSelection = new RadioButton();
            cmbNodeSelection = new ComboBox();
            groupBox1 = new GroupBox();
            toolStrip1 = new ToolStrip();
            btnRun = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            btnSummary = new ToolStripButton();
            btnReport = new ToolStripButton();
            btnMap = new ToolStripButton();
            ((ISupportInitialize)pictureBox1).BeginInit();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox1.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Dock = DockStyle.Left;
            pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.InitialImage = null;
            pictureBox1.Location = new System.Drawing.Point(5, 5);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(289, 425);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(23, 69);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(134, 20);
            label5.TabIndex = 49;
            label5.Text = "Minimum pressure:";
            // 
            // txtMinPressure
            // 
            txtMinPressure.Location = new System.Drawing.Point(235, 66);
            txtMinPressure.Margin = new Padding(3, 4, 3, 4);
            txtMinPressure.Name = "txtMinPressure";
            txtMinPressure.Size = new System.Drawing.Size(116, 27);
            txtMinPressure.TabIndex = 50;
            // 
            // lblPressureUnit
            // 
            lblPressureUnit.AutoSize = true;
            lblPressureUnit.Location = new System.Drawing.Point(357, 69);
            lblPressureUnit.Name = "lblPressureUnit";
            lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            lblPressureUnit.TabIndex = 55;
            lblPressureUnit.Text = "psi";
            // 
            // cmbTime
            // 
            cmbTime.FormattingEnabled = true;
            cmbTime.Location = new System.Drawing.Point(235, 101);
            cmbTime.Margin = new Padding(3, 4, 3, 4);
            cmbTime.Name = "cmbTime";
            cmbTime.Size = new System.Drawing.Size(178, 28);
            cmbTime.TabIndex = 65;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(23, 104);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(95, 20);
            label1.TabIndex = 66;
            label1.Text = "Outage time:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(23, 140);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(121, 20);
            label3.TabIndex = 67;
            label3.Text = "Outage duration:";
            // 
            // txtDuration
            // 
            txtDuration.Location = new System.Drawing.Point(235, 137);
            txtDuration.Margin = new Padding(3, 4, 3, 4);
            txtDuration.Name = "txtDuration";
            txtDuration.Size = new System.Drawing.Size(116, 27);
            txtDuration.TabIndex = 68;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(357, 140);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(28, 20);
            label2.TabIndex = 69;
            label2.Text = "hrs";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(cmbPipeSelection);
            groupBox2.Controls.Add(label2);
            groupBox2.Controls.Add(txtDuration);
            groupBox2.Controls.Add(label3);
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(cmbTime);
            groupBox2.Controls.Add(lblPressureUnit);
            groupBox2.Controls.Add(txtMinPressure);
            groupBox2.Controls.Add(label5);
            groupBox2.Location = new System.Drawing.Point(310, 249);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(434, 181);
            groupBox2.TabIndex = 16;
            groupBox2.TabStop = false;
            groupBox2.Text = "Outage Settings";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(23, 30);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(101, 20);
            label4.TabIndex = 71;
            label4.Text = "Outage pipes:";
            // 
            // cmbPipeSelection
            // 
            cmbPipeSelection.FormattingEnabled = true;
            cmbPipeSelection.Location = new System.Drawing.Point(235, 27);
            cmbPipeSelection.Margin = new Padding(3, 4, 3, 4);
            cmbPipeSelection.Name = "cmbPipeSelection";
            cmbPipeSelection.Size = new System.Drawing.Size(178, 28);
            cmbPipeSelection.TabIndex = 70;
            // 
            // optAllTank
            // 
            optAllTank.AutoSize = true;
            optAllTank.Location = new System.Drawing.Point(23, 26);
            optAllTank.Name = "optAllTank";
            optAllTank.Size = new System.Drawing.Size(48, 24);
            optAllTank.TabIndex = 0;
            optAllTank.TabStop = true;
            optAllTank.Text = "All";
            optAllTank.UseVisualStyleBackColor = true;
            optAllTank.CheckedChanged += optTanks_CheckedChanged;
            // 
            // optTankSelection
            // 
            optTankSelection.AutoSize = true;
            optTankSelection.Location = new System.Drawing.Point(23, 61);
            optTankSelection.Name = "optTankSelection";
            optTankSelection.Size = new System.Drawing.Size(140, 24);
            optTankSelection.TabIndex = 1;
            optTankSelection.TabStop = true;
            optTankSelection.Text = "Saved selection: ";
            optTankSelection.UseVisualStyleBackColor = true;
            optTankSelection.CheckedChanged += optTanks_CheckedChanged;
            // 
            // cmbTankSelection
            // 
            cmbTankSelection.FormattingEnabled = true;
            cmbTankSelection.Location = new System.Drawing.Point(235, 60);
            cmbTankSelection.Name = "cmbTankSelection";
            cmbTankSelection.Size = new System.Drawing.Size(178, 28);
            cmbTankSelection.TabIndex = 42;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(cmbTankSelection);
            groupBox3.Controls.Add(optTankSelection);
            groupBox3.Controls.Add(optAllTank);
            groupBox3.Location = new System.Drawing.Point(310, 135);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(434, 99);
            groupBox3.TabIndex = 19;
            groupBox3.TabStop = false;
            groupBox3.Text = "Tanks for Analysis";
            // 
            // optFullNetwork
            // 
            optFullNetwork.AutoSize = true;
            optFullNetwork.Location = new System.Drawing.Point(23, 26);
            optFullNetwork.Name = "optFullNetwork";
            optFullNetwork.Size = new System.Drawing.Size(48, 24);
            optFullNetwork.TabIndex = 0;
            optFullNetwork.TabStop = true;
            optFullNetwork.Text = "All";
            optFullNetwork.UseVisualStyleBackColor = true;
            optFullNetwork.CheckedChanged += optCriticalNodes_CheckedChanged;
            // 
            // optSavedSelection
            // 
            optSavedSelection.AutoSize = true;
            optSavedSelection.Location = new System.Drawing.Point(23, 61);
            optSavedSelection.Name = "optSavedSelection";
            optSavedSelection.Size = new System.Drawing.Size(140, 24);
            optSavedSelection.TabIndex = 1;
            optSavedSelection.TabStop = true;
            optSavedSelection.Text = "Saved selection: ";
            optSavedSelection.UseVisualStyleBackColor = true;
            optSavedSelection.CheckedChanged += optCriticalNodes_CheckedChanged;
            // 
            // cmbNodeSelection
            // 
            cmbNodeSelection.FormattingEnabled = true;
            cmbNodeSelection.Location = new System.Drawing.Point(235, 60);
            cmbNodeSelection.Name = "cmbNodeSelection";
            cmbNodeSelection.Size = new System.Drawing.Size(178, 28);
            cmbNodeSelection.TabIndex = 42;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(cmbNodeSelection);
            groupBox1.Controls.Add(optSavedSelection);
            groupBox1.Controls.Add(optFullNetwork);
            groupBox1.Location = new System.Drawing.Point(310, 30);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(434, 99);
            groupBox1.TabIndex = 15;
            groupBox1.TabStop = false;
            groupBox1.Text = "Critical Nodes";
            // 
            // toolStrip1
            // 
            toolStrip1.Dock = DockStyle.None;
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnRun, toolStripSeparator1, btnSummary, btnReport, btnMap });
            toolStrip1.Location = new System.Drawing.Point(297, 5);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(241, 27);
            toolStrip1.TabIndex = 22;
            toolStrip1.Text = "toolStrip1";
            // 
            // btnRun
            // 
            btnRun.Image = (System.Drawing.Image)resources.GetObject("btnRun.Image");
            btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnRun.Name = "btnRun";
            btnRun.Size = new System.Drawing.Size(58, 24);
            btnRun.Text = "Run";
            btnRun.Click += btnRun_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSummary
            // 
            btnSummary.Image = (System.Drawing.Image)resources.GetObject("btnSummary.Image");
            btnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSummary.Name = "btnSummary";
            btnSummary.Size = new System.Drawing.Size(95, 24);
            btnSummary.Text = "Summary";
            btnSummary.ToolTipText = "Outage Summary";
            btnSummary.Visible = false;
            btnSummary.Click += btnSummary_Click;
            // 
            // btnReport
            // 
            btnReport.Image = (System.Drawing.Image)resources.GetObject("btnReport.Image");
            btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnReport.Name = "btnReport";
            btnReport.Size = new System.Drawing.Size(164, 24);
            btnReport.Text = "Outage Pipe Report";
            btnReport.Click += btnOutagePipeReport_Click;
            // 
            // btnMap
            // 
            btnMap.Image = (System.Drawing.Image)resources.GetObject("btnMap.Image");
            btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMap.Name = "btnMap";
            btnMap.Size = new System.Drawing.Size(106, 24);
            btnMap.Text = "Worst Case";
            btnMap.ToolTipText = "Create a worst case map";
            btnMap.Visible = false;
            btnMap.Click += btnMap_Click;
            // 
            // frmPipeOutage
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(760, 440);
            Controls.Add(toolStrip1);
            Controls.Add(groupBox3);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(pictureBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPipeOutage";
            Padding = new Padding(5, 5, 5, 10);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Pipe Outage Analysis";
            FormClosing += frmPipeOutage_FormClosing;
            ((ISupportInitialize)pictureBox1).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
