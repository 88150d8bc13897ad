using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.ArcGISNative;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    partial class frmAssetSWMMGraphProfile
    {
        private CyneTra.Core.SWMM.SWMMFlowUnit m_nFlowUnit = CyneTra.Core.SWMM.SWMMFlowUnit.CFS;
        private CyneTra.Core.SWMM.LinkOffsets m_nLinkOffset = CyneTra.Core.SWMM.LinkOffsets.DepthOffset;
        private int m_nTimeStep = 0;
        private bool m_bAbsoluteValue = false;
        private string m_sScenario = "";
        private bool m_bInit = false;
        private bool m_bStop = false;
        private string m_sMaxDepthTime = "";
        private bool m_bWorstCase = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetSWMMGraphProfile));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.btnSelectLink = new System.Windows.Forms.ToolStripButton();
            this.btnAutoPaths = new System.Windows.Forms.ToolStripSplitButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.btnDesigner = new System.Windows.Forms.ToolStripButton();
            this.btnMoveUp = new System.Windows.Forms.ToolStripButton();
            this.btnMoveDown = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            this.btnBackward = new System.Windows.Forms.ToolStripButton();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnMaxDepthTime = new System.Windows.Forms.ToolStripButton();
            this.btnWorstCase = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnMapSelection = new System.Windows.Forms.ToolStripButton();
            this.btnSelectOnProfile = new System.Windows.Forms.ToolStripButton();
            this.btnClearProfileSelection = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lstAssets = new System.Windows.Forms.ListBox();
            this.toolStrip2 = new ClickThroughToolStrip();
            this.btnAddLink = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuAddUpstream = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddDownstream = new System.Windows.Forms.ToolStripMenuItem();
            this.btnRemoveLink = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuRemoveUpstream = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRemoveDownstream = new System.Windows.Forms.ToolStripMenuItem();
            this.btnReverse = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chkHGL = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();

            this.chkApplySelection = new System.Windows.Forms.CheckBox();
            this.cmbLinkLabelFld = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.cmbNodeLabelFld = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnFindPath = new System.Windows.Forms.Button();
            this.btnEndNode = new System.Windows.Forms.Button();
            this.txtEndNode = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnStartNode = new System.Windows.Forms.Button();
            this.txtStartNode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.cmbLinkLabelFld.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelectLink,
            this.btnAutoPaths,
            this.btnSave,
            this.btnCopy,
            this.btnExport,
            this.toolStripSeparator3,
            this.btnOptions,
            this.btnDesigner,
            this.btnMoveUp,
            this.btnMoveDown,
            this.btnReport,
            this.toolStripSeparator2,
            this.btnAutoBackward,
            this.btnBackward,
            this.lblTime,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop,
            this.toolStripSeparator1,
            this.btnMaxDepthTime,
            this.btnWorstCase,
            this.toolStripSeparator4,
            this.btnMapSelection,
            this.btnSelectOnProfile,
            this.btnClearProfileSelection});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1548, 28);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelectLink
            // 
            this.btnSelectLink.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectLink.Image")));
            this.btnSelectLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectLink.Name = "btnSelectLink";
            this.btnSelectLink.Size = new System.Drawing.Size(103, 25);
            this.btnSelectLink.Text = "Select Link";
            this.btnSelectLink.Click += new System.EventHandler(this.btnSelectLink_Click);
            // 
            // btnAutoPaths
            // 
            this.btnAutoPaths.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoPaths.Image")));
            this.btnAutoPaths.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoPaths.Name = "btnAutoPaths";
            this.btnAutoPaths.Size = new System.Drawing.Size(82, 25);
            this.btnAutoPaths.Text = "Paths";
            this.btnAutoPaths.ToolTipText = "Automatically trace paths from a downstream node";
            this.btnAutoPaths.ButtonClick += new System.EventHandler(this.btnAutoPaths_Click);
            this.btnAutoPaths.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnAutoPaths_DropDownItemClicked);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 25);
            this.btnCopy.Text = "Copy";
            this.btnCopy.ToolTipText = "Copy graph image to clipboard";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnExport
            // 
            this.btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(29, 25);
            this.btnExport.Text = "Export";
            this.btnExport.ToolTipText = "Export to PDF";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // btnOptions
            // 
            this.btnOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(29, 25);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // btnDesigner
            // 
            this.btnDesigner.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDesigner.Image = ((System.Drawing.Image)(resources.GetObject("btnDesigner.Image")));
            this.btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDesigner.Name = "btnDesigner";
            this.btnDesigner.Size = new System.Drawing.Size(29, 25);
            this.btnDesigner.Text = "Designer";
            this.btnDesigner.ToolTipText = "Change graph style";
            this.btnDesigner.Click += new System.EventHandler(this.btnDesigner_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveUp.Image")));
            this.btnMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(93, 25);
            this.btnMoveUp.Text = "Move Up";
            this.btnMoveUp.Visible = false;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveDown.Image")));
            this.btnMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(113, 25);
            this.btnMoveDown.Text = "Move Down";
            this.btnMoveDown.Visible = false;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 25);
            this.btnReport.Text = "Report";
            this.btnReport.Visible = false;
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAutoBackward
            // 
            this.btnAutoBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoBackward.Image")));
            this.btnAutoBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoBackward.Name = "btnAutoBackward";
            this.btnAutoBackward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoBackward.Text = "Auto Backward";
            this.btnAutoBackward.ToolTipText = "Auto Backward";
            this.btnAutoBackward.Click += new System.EventHandler(this.btnAutoBackward_Click);
            // 
            // btnBackward
            // 
            this.btnBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnBackward.Image")));
            this.btnBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBackward.Name = "btnBackward";
            this.btnBackward.RightToLeftAutoMirrorImage = true;
            this.btnBackward.Size = new System.Drawing.Size(29, 25);
            this.btnBackward.Text = "Move Backward";
            this.btnBackward.Click += new System.EventHandler(this.btnBackward_Click);
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 25);
            this.lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(180, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // btnForward
            // 
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = ((System.Drawing.Image)(resources.GetObject("btnForward.Image")));
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(29, 25);
            this.btnForward.Text = "Move Forward";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnAutoForward
            // 
            this.btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoForward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoForward.Image")));
            this.btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoForward.Name = "btnAutoForward";
            this.btnAutoForward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoForward.Text = "Auto Forward";
            this.btnAutoForward.Click += new System.EventHandler(this.btnAutoForward_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(64, 25);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnMaxDepthTime
            // 
            this.btnMaxDepthTime.Image = ((System.Drawing.Image)(resources.GetObject("btnMaxDepthTime.Image")));
            this.btnMaxDepthTime.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMaxDepthTime.Name = "btnMaxDepthTime";
            this.btnMaxDepthTime.Size = new System.Drawing.Size(143, 25);
            this.btnMaxDepthTime.Text = "Max Depth Time";
            this.btnMaxDepthTime.ToolTipText = "Jump to max. depth time step";
            this.btnMaxDepthTime.Click += new System.EventHandler(this.btnMaxDepthTime_Click);
            // 
            // btnWorstCase
            // 
            this.btnWorstCase.Image = ((System.Drawing.Image)(resources.GetObject("btnWorstCase.Image")));
            this.btnWorstCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWorstCase.Name = "btnWorstCase";
            this.btnWorstCase.Size = new System.Drawing.Size(106, 25);
            this.btnWorstCase.Text = "Worst Case";
            this.btnWorstCase.ToolTipText = "Show worst case scenario";
            this.btnWorstCase.Click += new System.EventHandler(this.btnWorstCase_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // btnMapSelection
            // 
            this.btnMapSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnMapSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnMapSelection.Image")));
            this.btnMapSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMapSelection.Name = "btnMapSelection";
            this.btnMapSelection.Size = new System.Drawing.Size(29, 25);
            this.btnMapSelection.Text = "Add to Map Selection";
            this.btnMapSelection.Click += new System.EventHandler(this.btnMapSelection_Click);
            // 
            // btnSelectOnProfile
            // 
            this.btnSelectOnProfile.CheckOnClick = true;
            this.btnSelectOnProfile.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectOnProfile.Image")));
            this.btnSelectOnProfile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectOnProfile.Name = "btnSelectOnProfile";
            this.btnSelectOnProfile.Size = new System.Drawing.Size(141, 25);
            this.btnSelectOnProfile.Text = "Select on Profile";
            this.btnSelectOnProfile.ToolTipText = "Highlight a node or link in the profile. Click empty space to clear; Esc exits se" +
    "lection mode.";
            // 
            // btnClearProfileSelection
            // 
            this.btnClearProfileSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearProfileSelection.Image")));
            this.btnClearProfileSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearProfileSelection.Name = "btnClearProfileSelection";
            this.btnClearProfileSelection.Size = new System.Drawing.Size(67, 25);
            this.btnClearProfileSelection.Text = "Clear";
            this.btnClearProfileSelection.ToolTipText = "Clear profile selection";
            this.btnClearProfileSelection.Click += new System.EventHandler(this.btnClearProfileSelection_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 28);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(268, 556);
            this.panel1.TabIndex = 21;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(2, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(266, 381);
            this.tabControl1.TabIndex = 30;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lstAssets);
            this.tabPage1.Controls.Add(this.toolStrip2);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(258, 348);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Links";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new System.Drawing.Point(3, 30);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(252, 315);
            this.lstAssets.TabIndex = 0;
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            this.lstAssets.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstAssets_MouseDoubleClick);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAddLink,
            this.btnRemoveLink,
            this.btnReverse,
            this.btnClear,
            this.btnZoom});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(252, 27);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnAddLink
            // 
            this.btnAddLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnAddLink.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAddUpstream,
            this.mnuAddDownstream});
            this.btnAddLink.Image = ((System.Drawing.Image)(resources.GetObject("btnAddLink.Image")));
            this.btnAddLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddLink.Name = "btnAddLink";
            this.btnAddLink.Size = new System.Drawing.Size(51, 24);
            this.btnAddLink.Text = "Add";
            this.btnAddLink.ToolTipText = "Add a upstream or downstream link";
            // 
            // mnuAddUpstream
            // 
            this.mnuAddUpstream.Name = "mnuAddUpstream";
            this.mnuAddUpstream.Size = new System.Drawing.Size(238, 26);
            this.mnuAddUpstream.Text = "Add Upstream Link";
            this.mnuAddUpstream.Click += new System.EventHandler(this.mnuAddUpstream_Click);
            // 
            // mnuAddDownstream
            // 
            this.mnuAddDownstream.Name = "mnuAddDownstream";
            this.mnuAddDownstream.Size = new System.Drawing.Size(238, 26);
            this.mnuAddDownstream.Text = "Add Downstream Link";
            this.mnuAddDownstream.Click += new System.EventHandler(this.mnuAddDownstream_Click);
            // 
            // btnRemoveLink
            // 
            this.btnRemoveLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnRemoveLink.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRemoveUpstream,
            this.mnuRemoveDownstream});
            this.btnRemoveLink.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveLink.Image")));
            this.btnRemoveLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemoveLink.Name = "btnRemoveLink";
            this.btnRemoveLink.Size = new System.Drawing.Size(77, 24);
            this.btnRemoveLink.Text = "Remove";
            this.btnRemoveLink.ToolTipText = "Remove a upstream or downstream link";
            // 
            // mnuRemoveUpstream
            // 
            this.mnuRemoveUpstream.Name = "mnuRemoveUpstream";
            this.mnuRemoveUpstream.Size = new System.Drawing.Size(244, 26);
            this.mnuRemoveUpstream.Text = "Remove Upstream Link";
            this.mnuRemoveUpstream.Click += new System.EventHandler(this.mnuRemoveUpstream_Click);
            // 
            // mnuRemoveDownstream
            // 
            this.mnuRemoveDownstream.Name = "mnuRemoveDownstream";
            this.mnuRemoveDownstream.Size = new System.Drawing.Size(244, 26);
            this.mnuRemoveDownstream.Text = "Remove Downstream";
            this.mnuRemoveDownstream.Click += new System.EventHandler(this.mnuRemoveDownstream_Click);
            // 
            // btnReverse
            // 
            this.btnReverse.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReverse.Image = ((System.Drawing.Image)(resources.GetObject("btnReverse.Image")));
            this.btnReverse.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReverse.Name = "btnReverse";
            this.btnReverse.Size = new System.Drawing.Size(29, 24);
            this.btnReverse.Text = "Reverse";
            this.btnReverse.ToolTipText = "Reverse link order";
            this.btnReverse.Click += new System.EventHandler(this.btnReverse_Click);
            // 
            // btnClear
            // 
            this.btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(29, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.ToolTipText = "Clear links in the profile";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.ToolTipText = "Select and zoom to the link";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.treeScenario);
            this.tabPage2.Controls.Add(this.panel4);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(258, 348);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Scenarios";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(3, 36);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(252, 309);
            this.treeScenario.TabIndex = 1;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.chkHGL);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(3, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(252, 33);
            this.panel4.TabIndex = 1;
            // 
            // chkHGL
            // 
            this.chkHGL.AutoSize = true;
            this.chkHGL.Location = new System.Drawing.Point(6, 3);
            this.chkHGL.Name = "chkHGL";
            this.chkHGL.Size = new System.Drawing.Size(112, 24);
            this.chkHGL.TabIndex = 15;
            this.chkHGL.Text = "Display HGL";
            this.chkHGL.UseVisualStyleBackColor = true;
            this.chkHGL.CheckedChanged += new System.EventHandler(this.chkHGL_CheckedChanged);

            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkApplySelection);
            this.panel3.Controls.Add(this.cmbLinkLabelFld);
            this.panel3.Controls.Add(this.cmbNodeLabelFld);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.btnFindPath);
            this.panel3.Controls.Add(this.btnEndNode);
            this.panel3.Controls.Add(this.txtEndNode);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.btnStartNode);
            this.panel3.Controls.Add(this.txtStartNode);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.chkShowZero);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(268, 175);
            this.panel3.TabIndex = 4;

            // 
            // chkApplySelection
            // 
            this.chkApplySelection.AutoSize = true;
            this.chkApplySelection.Location = new System.Drawing.Point(13, 77);
            this.chkApplySelection.Name = "chkApplySelection";
            this.chkApplySelection.Size = new System.Drawing.Size(151, 24);
            this.chkApplySelection.TabIndex = 21;
            this.chkApplySelection.Text = "Apply to selection";
            this.chkApplySelection.UseVisualStyleBackColor = true;
            // 
            // cmbLinkLabelFld
            // 
            this.cmbLinkLabelFld.Location = new System.Drawing.Point(146, 146);
            this.cmbLinkLabelFld.Name = "cmbLinkLabelFld";
            this.cmbLinkLabelFld.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbLinkLabelFld.Size = new System.Drawing.Size(112, 22);
            this.cmbLinkLabelFld.TabIndex = 20;
            this.cmbLinkLabelFld.PropertiesChanged += new System.EventHandler(this.cmbLinkLabelFld_PropertiesChanged);
            this.cmbLinkLabelFld.EditValueChanged += new System.EventHandler(this.cmbLinkLabelFld_EditValueChanged);
            // 
            // cmbNodeLabelFld
            // 
            this.cmbNodeLabelFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNodeLabelFld.FormattingEnabled = true;
            this.cmbNodeLabelFld.Location = new System.Drawing.Point(146, 109);
            this.cmbNodeLabelFld.Name = "cmbNodeLabelFld";
            this.cmbNodeLabelFld.Size = new System.Drawing.Size(112, 28);
            this.cmbNodeLabelFld.TabIndex = 18;
            this.cmbNodeLabelFld.SelectedIndexChanged += new System.EventHandler(this.cmbNodeLabelFld_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 112);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(136, 20);
            this.label5.TabIndex = 17;
            this.label5.Text = "Node label field(s):";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 146);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(125, 20);
            this.label4.TabIndex = 15;
            this.label4.Text = "Link label field(s):";
            // 
            // btnFindPath
            // 
            this.btnFindPath.Location = new System.Drawing.Point(166, 74);
            this.btnFindPath.Name = "btnFindPath";
            this.btnFindPath.Size = new System.Drawing.Size(95, 29);
            this.btnFindPath.TabIndex = 13;
            this.btnFindPath.Text = "Find Path";
            this.btnFindPath.UseVisualStyleBackColor = true;
            this.btnFindPath.Click += new System.EventHandler(this.btnFindPath_Click);
            // 
            // btnEndNode
            // 
            this.btnEndNode.Image = ((System.Drawing.Image)(resources.GetObject("btnEndNode.Image")));
            this.btnEndNode.Location = new System.Drawing.Point(224, 41);
            this.btnEndNode.Name = "btnEndNode";
            this.btnEndNode.Size = new System.Drawing.Size(34, 27);
            this.btnEndNode.TabIndex = 12;
            this.btnEndNode.UseVisualStyleBackColor = true;
            this.btnEndNode.Click += new System.EventHandler(this.btnEndNode_Click);
            // 
            // txtEndNode
            // 
            this.txtEndNode.Location = new System.Drawing.Point(98, 41);
            this.txtEndNode.Name = "txtEndNode";
            this.txtEndNode.Size = new System.Drawing.Size(120, 27);
            this.txtEndNode.TabIndex = 11;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 44);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 20);
            this.label3.TabIndex = 10;
            this.label3.Text = "End node:";
            // 
            // btnStartNode
            // 
            this.btnStartNode.Image = ((System.Drawing.Image)(resources.GetObject("btnStartNode.Image")));
            this.btnStartNode.Location = new System.Drawing.Point(224, 8);
            this.btnStartNode.Name = "btnStartNode";
            this.btnStartNode.Size = new System.Drawing.Size(34, 27);
            this.btnStartNode.TabIndex = 9;
            this.btnStartNode.UseVisualStyleBackColor = true;
            this.btnStartNode.Click += new System.EventHandler(this.btnStartNode_Click);
            // 
            // txtStartNode
            // 
            this.txtStartNode.Location = new System.Drawing.Point(98, 8);
            this.txtStartNode.Name = "txtStartNode";
            this.txtStartNode.Size = new System.Drawing.Size(120, 27);
            this.txtStartNode.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Start node:";
            // 
            // chkShowZero
            // 
            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(11, 176);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
            // 
            // chart
            // 
            this.chart.CrosshairEnabled = DevExpress.Utils.DefaultBoolean.False;
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(278, 28);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.Size = new System.Drawing.Size(1280, 556);
            this.chart.TabIndex = 29;
            this.chart.ToolTipEnabled = DevExpress.Utils.DefaultBoolean.False;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseDoubleClick);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tabControl1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 175);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.panel2.Size = new System.Drawing.Size(268, 381);
            this.panel2.TabIndex = 31;
            // 
            // frmAssetSWMMGraphProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1568, 596);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetSWMMGraphProfile";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Profile";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetSWMMGraphProfile_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLinkLabelFld.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ClickThroughToolStrip toolStrip1;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private DevExpress.XtraCharts.ChartControl chart;

        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;

        private System.Windows.Forms.ToolStripButton btnOptions;

        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.CheckBox chkShowZero;

        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripLabel lblTime;
        private System.Windows.Forms.ToolStripComboBox cmbTime;
        private System.Windows.Forms.ToolStripButton btnMoveUp;
        private System.Windows.Forms.ToolStripButton btnMoveDown;
        private System.Windows.Forms.ToolStripButton btnAutoBackward;
        private System.Windows.Forms.ToolStripButton btnBackward;
        private System.Windows.Forms.ToolStripButton btnForward;
        private System.Windows.Forms.ToolStripButton btnAutoForward;
        private System.Windows.Forms.ToolStripButton btnSelectLink;

        private System.Windows.Forms.ListBox lstAssets;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.Button btnFindPath;
        private System.Windows.Forms.Button btnEndNode;
        private System.Windows.Forms.TextBox txtEndNode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnStartNode;
        private System.Windows.Forms.TextBox txtStartNode;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnMaxDepthTime;
        private System.Windows.Forms.ToolStripButton btnWorstCase;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbNodeLabelFld;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckBox chkHGL;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.ToolStripButton btnExport;

        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnMapSelection;

        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbLinkLabelFld;
        private System.Windows.Forms.ToolStripSplitButton btnAutoPaths;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.ToolStripDropDownButton btnAddLink;
        private System.Windows.Forms.ToolStripMenuItem mnuAddUpstream;
        private System.Windows.Forms.ToolStripMenuItem mnuAddDownstream;
        private System.Windows.Forms.ToolStripDropDownButton btnRemoveLink;
        private System.Windows.Forms.ToolStripMenuItem mnuRemoveUpstream;
        private System.Windows.Forms.ToolStripMenuItem mnuRemoveDownstream;
        private System.Windows.Forms.ToolStripButton btnReverse;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.CheckBox chkApplySelection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnSelectOnProfile;
        private ClickThroughToolStrip toolStrip2;

        private readonly System.Collections.Generic.HashSet<(bool IsNode, int AssetType, string AssetId)> selectedProfileAssets = new System.Collections.Generic.HashSet<(bool IsNode, int AssetType, string AssetId)>();
        private readonly System.Collections.Generic.List<DevExpress.XtraCharts.Series> profileSelectionOverlays = new System.Collections.Generic.List<DevExpress.XtraCharts.Series>();
        private System.Windows.Forms.ToolStripButton btnClearProfileSelection;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private void InitializeProfileSelection()
        {
            btnSelectOnProfile.ToolTipText = "Click nodes or links to add to the profile selection. Use Clear to clear selection; Esc exits selection mode.";
            btnSelectOnProfile.CheckedChanged += (s, e) => chart.Cursor = btnSelectOnProfile.Checked ? Cursors.Cross : Cursors.Default;
            chart.MouseClick += SelectOnProfile;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && btnSelectOnProfile.Checked)
            {
                btnSelectOnProfile.Checked = false;
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void SelectOnProfile(object sender, MouseEventArgs e)
        {
            if (!btnSelectOnProfile.Checked || e.Button != MouseButtons.Left) return;
            string id = null; bool isNode = false; int assetType = -1;
            if (chart.Diagram is DevExpress.XtraCharts.XYDiagram diagram && m_pProfileData != null)
            {
                var coordinates = diagram.PointToDiagram(e.Location);
                if (!coordinates.IsEmpty)
                {
                    var node = m_pProfileData.NodePoints?.FirstOrDefault(point =>
                    {
                        var invert = diagram.DiagramToPoint(point.Distance, point.InvertElevation).Point;
                        var crown = diagram.DiagramToPoint(point.Distance, point.GroundElevation).Point;
                        return Math.Abs(e.X - invert.X) <= 7 && e.Y >= Math.Min(invert.Y, crown.Y) - 5 && e.Y <= Math.Max(invert.Y, crown.Y) + 5;
                    });
                    if (node != null)
                    {
                        id = node.AssetId;
                        isNode = true;
                        assetType = node.AssetType;
                    }
                    else if (m_pProfileData.LinkPoints != null)
                    {
                        for (int i = 0; i + 1 < m_pProfileData.LinkPoints.Count; i = i + 2)
                        {
                            var first = m_pProfileData.LinkPoints[i];
                            var second = m_pProfileData.LinkPoints[i + 1];
                            var distance = second.Distance - first.Distance;
                            var fraction = (coordinates.NumericalArgument - first.Distance) / distance;
                            if (distance <= 0 || fraction < 0 || fraction > 1) continue;
                            double lower = first.ConduitLowerElevation + fraction * (second.ConduitLowerElevation - first.ConduitLowerElevation);
                            double upper = first.ConduitUpperElevation + fraction * (second.ConduitUpperElevation - first.ConduitUpperElevation);
                            var p1 = diagram.DiagramToPoint(coordinates.NumericalArgument, lower).Point;
                            var p2 = diagram.DiagramToPoint(coordinates.NumericalArgument, upper).Point;
                            if (e.Y < Math.Min(p1.Y, p2.Y) - 5 || e.Y > Math.Max(p1.Y, p2.Y) + 5) continue;
                            id = first.AssetId;
                            assetType = (int)CyneTra.Core.Common.SewerAssetType.Conduit;
                            var link = m_pProfileData.LinkData?.FirstOrDefault(p => p.AssetId == first.AssetId);
                            if (link != null) assetType = link.AssetType;
                            break;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(id) && selectedProfileAssets.Add((isNode, assetType, id)))
            {
                RefreshProfileSelection();
                ReadAssetData(id, assetType);
                RefreshMapSelection();
            }
        }

        private void RefreshMapSelection()
        {
            GISTools.ClearSelection();
            if (selectedProfileAssets == null || selectedProfileAssets.ToList().Count < 1) return;
            var nodes = new System.Collections.Generic.List<string>();
            var links = new System.Collections.Generic.List<string>();
            foreach (var asset in selectedProfileAssets)
            {
                if (asset.IsNode) nodes.Add(asset.AssetId);
                else links.Add(asset.AssetId);
            }
            if (nodes.Count > 0) AssetModule.AddAssetListSelection(true, nodes, true);
            if (links.Count > 0) AssetModule.AddAssetListSelection(false, links, true);
        }

        private void RefreshProfileSelection()
        {
            // Replace overlays wholesale.
            foreach (var series in profileSelectionOverlays)
            {
                if (chart.Series.Contains(series)) chart.Series.Remove(series);
                series.Dispose();
            }
            profileSelectionOverlays.Clear();

            foreach (var asset in selectedProfileAssets.ToList())
            {
                var highlight = new DevExpress.XtraCharts.Series("Profile Selection " + profileSelectionOverlays.Count.ToString(), DevExpress.XtraCharts.ViewType.Line);
                highlight.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                highlight.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
                if (asset.IsNode)
                {
                    var node = m_pProfileData?.NodePoints?.FirstOrDefault(p => p.AssetId == asset.AssetId && p.AssetType == asset.AssetType);
                    if (node != null)
                    {
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(node.Distance, new[] { node.InvertElevation }));
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(node.Distance, new[] { node.GroundElevation }));
                    }
                }
                else
                {
                    var samples = m_pProfileData?.LinkPoints?.Where(p => p.AssetId == asset.AssetId).ToList();
                    var link = samples?.Count == 2 ? m_pProfileData.LinkData.FirstOrDefault(p => p.AssetId == asset.AssetId && p.AssetType == asset.AssetType) : null;
                    if (link != null)
                    {
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(samples[0].Distance, new[] { samples[0].ConduitLowerElevation }));
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(samples[1].Distance, new[] { samples[1].ConduitLowerElevation }));
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(samples[1].Distance, new[] { samples[1].ConduitUpperElevation }));
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(samples[0].Distance, new[] { samples[0].ConduitUpperElevation }));
                        highlight.Points.Add(new DevExpress.XtraCharts.SeriesPoint(samples[0].Distance, new[] { samples[0].ConduitLowerElevation }));
                    }
                }
                if (highlight.Points.Count == 0)
                {
                    selectedProfileAssets.Remove(asset);
                    highlight.Dispose();
                    continue;
                }
                var view = (DevExpress.XtraCharts.LineSeriesView)highlight.View;
                view.Color = Color.DarkOrange;
                view.LineStyle.Thickness = asset.IsNode ? 5 : 3;
                chart.Series.Add(highlight);
                profileSelectionOverlays.Add(highlight);
            }
        }
    }
}
