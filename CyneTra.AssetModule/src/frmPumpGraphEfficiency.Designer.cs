using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraCharts;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Calibration;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    partial class frmPumpGraphEfficiency
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPumpGraphEfficiency));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnApplyAllowable = new System.Windows.Forms.Button();
            this.txtAllowableMax = new System.Windows.Forms.TextBox();
            this.lblAllowableMax = new System.Windows.Forms.Label();
            this.txtAllowableMin = new System.Windows.Forms.TextBox();
            this.lblAllowableMin = new System.Windows.Forms.Label();
            this.chkAllowableRange = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnApplyPreferred = new System.Windows.Forms.Button();
            this.txtPreferredMax = new System.Windows.Forms.TextBox();
            this.lblPreferredMax = new System.Windows.Forms.Label();
            this.txtPreferredMin = new System.Windows.Forms.TextBox();
            this.lblPreferredMin = new System.Windows.Forms.Label();
            this.chkPreferredRange = new System.Windows.Forms.CheckBox();
            this.lblScenario = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.panelScenario = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip2 = new ClickThroughToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnDesigner = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            this.btnBackward = new System.Windows.Forms.ToolStripButton();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.chkScatterPlot = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelScenario.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnMap,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(852, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panelScenario);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 28);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(242, 487);
            this.panel1.TabIndex = 21;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkScatterPlot);
            this.panel3.Controls.Add(this.groupBox2);
            this.panel3.Controls.Add(this.groupBox1);
            this.panel3.Controls.Add(this.lblScenario);
            this.panel3.Controls.Add(this.chkShowZero);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(242, 380);
            this.panel3.TabIndex = 4;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnApplyAllowable);
            this.groupBox2.Controls.Add(this.txtAllowableMax);
            this.groupBox2.Controls.Add(this.lblAllowableMax);
            this.groupBox2.Controls.Add(this.txtAllowableMin);
            this.groupBox2.Controls.Add(this.lblAllowableMin);
            this.groupBox2.Controls.Add(this.chkAllowableRange);
            this.groupBox2.Location = new System.Drawing.Point(7, 13);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(226, 137);
            this.groupBox2.TabIndex = 26;
            this.groupBox2.TabStop = false;
            // 
            // btnApplyAllowable
            // 
            this.btnApplyAllowable.Location = new System.Drawing.Point(106, 96);
            this.btnApplyAllowable.Name = "btnApplyAllowable";
            this.btnApplyAllowable.Size = new System.Drawing.Size(102, 29);
            this.btnApplyAllowable.TabIndex = 5;
            this.btnApplyAllowable.Text = "Apply";
            this.btnApplyAllowable.UseVisualStyleBackColor = true;
            this.btnApplyAllowable.Click += new System.EventHandler(this.btnApplyAllowable_Click);
            // 
            // txtAllowableMax
            // 
            this.txtAllowableMax.Location = new System.Drawing.Point(106, 61);
            this.txtAllowableMax.Name = "txtAllowableMax";
            this.txtAllowableMax.Size = new System.Drawing.Size(102, 27);
            this.txtAllowableMax.TabIndex = 4;
            // 
            // lblAllowableMax
            // 
            this.lblAllowableMax.AutoSize = true;
            this.lblAllowableMax.Location = new System.Drawing.Point(6, 60);
            this.lblAllowableMax.Name = "lblAllowableMax";
            this.lblAllowableMax.Size = new System.Drawing.Size(78, 20);
            this.lblAllowableMax.TabIndex = 3;
            this.lblAllowableMax.Text = "Maximum:";
            // 
            // txtAllowableMin
            // 
            this.txtAllowableMin.Location = new System.Drawing.Point(106, 28);
            this.txtAllowableMin.Name = "txtAllowableMin";
            this.txtAllowableMin.Size = new System.Drawing.Size(102, 27);
            this.txtAllowableMin.TabIndex = 2;
            // 
            // lblAllowableMin
            // 
            this.lblAllowableMin.AutoSize = true;
            this.lblAllowableMin.Location = new System.Drawing.Point(6, 27);
            this.lblAllowableMin.Name = "lblAllowableMin";
            this.lblAllowableMin.Size = new System.Drawing.Size(75, 20);
            this.lblAllowableMin.TabIndex = 1;
            this.lblAllowableMin.Text = "Minimum:";
            // 
            // chkAllowableRange
            // 
            this.chkAllowableRange.AutoSize = true;
            this.chkAllowableRange.Location = new System.Drawing.Point(3, 0);
            this.chkAllowableRange.Name = "chkAllowableRange";
            this.chkAllowableRange.Size = new System.Drawing.Size(211, 24);
            this.chkAllowableRange.TabIndex = 0;
            this.chkAllowableRange.Text = "Show Allowable Op. Range";
            this.chkAllowableRange.UseVisualStyleBackColor = true;
            this.chkAllowableRange.CheckedChanged += new System.EventHandler(this.chkAllowableRange_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnApplyPreferred);
            this.groupBox1.Controls.Add(this.txtPreferredMax);
            this.groupBox1.Controls.Add(this.lblPreferredMax);
            this.groupBox1.Controls.Add(this.txtPreferredMin);
            this.groupBox1.Controls.Add(this.lblPreferredMin);
            this.groupBox1.Controls.Add(this.chkPreferredRange);
            this.groupBox1.Location = new System.Drawing.Point(7, 165);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(226, 137);
            this.groupBox1.TabIndex = 25;
            this.groupBox1.TabStop = false;
            // 
            // btnApplyPreferred
            // 
            this.btnApplyPreferred.Location = new System.Drawing.Point(106, 96);
            this.btnApplyPreferred.Name = "btnApplyPreferred";
            this.btnApplyPreferred.Size = new System.Drawing.Size(102, 29);
            this.btnApplyPreferred.TabIndex = 5;
            this.btnApplyPreferred.Text = "Apply";
            this.btnApplyPreferred.UseVisualStyleBackColor = true;
            this.btnApplyPreferred.Click += new System.EventHandler(this.btnApplyPreferred_Click);
            // 
            // txtPreferredMax
            // 
            this.txtPreferredMax.Location = new System.Drawing.Point(106, 61);
            this.txtPreferredMax.Name = "txtPreferredMax";
            this.txtPreferredMax.Size = new System.Drawing.Size(102, 27);
            this.txtPreferredMax.TabIndex = 4;
            // 
            // lblPreferredMax
            // 
            this.lblPreferredMax.AutoSize = true;
            this.lblPreferredMax.Location = new System.Drawing.Point(6, 60);
            this.lblPreferredMax.Name = "lblPreferredMax";
            this.lblPreferredMax.Size = new System.Drawing.Size(78, 20);
            this.lblPreferredMax.TabIndex = 3;
            this.lblPreferredMax.Text = "Maximum:";
            // 
            // txtPreferredMin
            // 
            this.txtPreferredMin.Location = new System.Drawing.Point(106, 28);
            this.txtPreferredMin.Name = "txtPreferredMin";
            this.txtPreferredMin.Size = new System.Drawing.Size(102, 27);
            this.txtPreferredMin.TabIndex = 2;
            // 
            // lblPreferredMin
            // 
            this.lblPreferredMin.AutoSize = true;
            this.lblPreferredMin.Location = new System.Drawing.Point(6, 27);
            this.lblPreferredMin.Name = "lblPreferredMin";
            this.lblPreferredMin.Size = new System.Drawing.Size(75, 20);
            this.lblPreferredMin.TabIndex = 1;
            this.lblPreferredMin.Text = "Minimum:";
            // 
            // chkPreferredRange
            // 
            this.chkPreferredRange.AutoSize = true;
            this.chkPreferredRange.Location = new System.Drawing.Point(3, 0);
            this.chkPreferredRange.Name = "chkPreferredRange";
            this.chkPreferredRange.Size = new System.Drawing.Size(205, 24);
            this.chkPreferredRange.TabIndex = 0;
            this.chkPreferredRange.Text = "Show Preferred Op. Range";
            this.chkPreferredRange.UseVisualStyleBackColor = true;
            this.chkPreferredRange.CheckedChanged += new System.EventHandler(this.chkPreferredRange_CheckedChanged);
            // 
            // lblScenario
            // 
            this.lblScenario.AutoSize = true;
            this.lblScenario.Location = new System.Drawing.Point(10, 354);
            this.lblScenario.Name = "lblScenario";
            this.lblScenario.Size = new System.Drawing.Size(75, 20);
            this.lblScenario.TabIndex = 24;
            this.lblScenario.Text = "Scenarios:";
            this.lblScenario.Visible = false;
            // 
            // chkShowZero
            // 
            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(3, 350);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
            // 
            // panelScenario
            // 
            this.panelScenario.Controls.Add(this.treeScenario);
            this.panelScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelScenario.Location = new System.Drawing.Point(0, 0);
            this.panelScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelScenario.Name = "panelScenario";
            this.panelScenario.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panelScenario.Size = new System.Drawing.Size(242, 487);
            this.panelScenario.TabIndex = 5;
            this.panelScenario.Visible = false;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(10, 0);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(222, 487);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(252, 28);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.RuntimeHitTesting = true;
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(748, 487);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.toolStripSeparator1,
            this.btnReport,
            this.btnSave,
            this.btnCopy,
            this.btnDesigner,
            this.toolStripSeparator3,
            this.btnAutoBackward,
            this.btnBackward,
            this.lblTime,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop});
            this.toolStrip2.Location = new System.Drawing.Point(10, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(990, 28);
            this.toolStrip2.TabIndex = 30;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 25);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 25);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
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
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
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
            this.btnDesigner.Click += new System.EventHandler(this.btnGraphStyle_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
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
            this.cmbTime.Size = new System.Drawing.Size(121, 28);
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
            // chkScatterPlot
            // 
            this.chkScatterPlot.AutoSize = true;
            this.chkScatterPlot.Location = new System.Drawing.Point(13, 308);
            this.chkScatterPlot.Name = "chkScatterPlot";
            this.chkScatterPlot.Size = new System.Drawing.Size(108, 24);
            this.chkScatterPlot.TabIndex = 32;
            this.chkScatterPlot.Text = "Scatter plot";
            this.chkScatterPlot.UseVisualStyleBackColor = true;
            this.chkScatterPlot.CheckedChanged += new System.EventHandler(this.chkScatterPlot_CheckedChanged);
            // 
            // frmPumpGraphEfficiency
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1010, 527);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmPumpGraphEfficiency";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Graph";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetGraph_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAssetGraph_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelScenario.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ToolStrip toolStrip1;
        private ToolStripButton btnZoom;
        private Panel panel1;
        private ChartControl chart;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnOptions;
        private ToolStripButton btnMap;
        private Panel panelScenario;
        private TreeView treeScenario;
        private Panel panel3;
        private CheckBox chkShowZero;
        private Label lblScenario;
        private ToolStrip toolStrip2;
        private ToolStripButton btnSelect;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnReport;
        private ToolStripButton btnSave;
        private ToolStripButton btnCopy;
        private ToolStripButton btnDesigner;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnAutoBackward;
        private ToolStripButton btnBackward;
        private ToolStripLabel lblTime;
        private ToolStripComboBox cmbTime;
        private ToolStripButton btnForward;
        private ToolStripButton btnAutoForward;
        private ToolStripButton btnStop;
        private GroupBox groupBox2;
        private Button btnApplyAllowable;
        private TextBox txtAllowableMax;
        private Label lblAllowableMax;
        private TextBox txtAllowableMin;
        private Label lblAllowableMin;
        private CheckBox chkAllowableRange;
        private GroupBox groupBox1;
        private Button btnApplyPreferred;
        private TextBox txtPreferredMax;
        private Label lblPreferredMax;
        private TextBox txtPreferredMin;
        private Label lblPreferredMin;
        private CheckBox chkPreferredRange;
        private CheckBox chkScatterPlot;
    }
}
