using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    partial class frmCreateMap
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateMap));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnLinkSymbology = new System.Windows.Forms.Button();
            this.btnNodeSymbology = new System.Windows.Forms.Button();
            this.cmbLinkSymbology = new System.Windows.Forms.ComboBox();
            this.cmbNodeSymbology = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbLinkDecimal = new System.Windows.Forms.ComboBox();
            this.cmbNodeDecimal = new System.Windows.Forms.ComboBox();
            this.cmbLinkField = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbNodeField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkFlowDirection = new System.Windows.Forms.CheckBox();
            this.lblFlowArrowSize = new System.Windows.Forms.Label();
            this.cmbFlowArrowSize = new System.Windows.Forms.ComboBox();
            this.chkHeatMap = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkLinkUnit = new System.Windows.Forms.CheckBox();
            this.chkLinkLabel = new System.Windows.Forms.CheckBox();
            this.chkNodeUnit = new System.Windows.Forms.CheckBox();
            this.chkNodeLabel = new System.Windows.Forms.CheckBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuExportAllTimeSteps = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.btnClearMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCreateMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            this.btnBackward = new System.Windows.Forms.ToolStripButton();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.cmbSavedSelection = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtDescription = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(11, 38);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(198, 394);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.btnLinkSymbology);
            this.groupBox1.Controls.Add(this.btnNodeSymbology);
            this.groupBox1.Controls.Add(this.cmbLinkSymbology);
            this.groupBox1.Controls.Add(this.cmbNodeSymbology);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.cmbLinkDecimal);
            this.groupBox1.Controls.Add(this.cmbNodeDecimal);
            this.groupBox1.Controls.Add(this.cmbLinkField);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbNodeField);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(216, 38);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(528, 126);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Color Map Datasource";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(287, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(64, 20);
            this.label5.TabIndex = 68;
            this.label5.Text = "Decimal";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(126, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 20);
            this.label3.TabIndex = 67;
            this.label3.Text = "Field";
            // 
            // btnLinkSymbology
            // 
            this.btnLinkSymbology.Location = new System.Drawing.Point(475, 87);
            this.btnLinkSymbology.Name = "btnLinkSymbology";
            this.btnLinkSymbology.Size = new System.Drawing.Size(38, 28);
            this.btnLinkSymbology.TabIndex = 66;
            this.btnLinkSymbology.Text = "...";
            this.btnLinkSymbology.UseVisualStyleBackColor = true;
            this.btnLinkSymbology.Click += new System.EventHandler(this.btnLinkSymbology_Click);
            // 
            // btnNodeSymbology
            // 
            this.btnNodeSymbology.Location = new System.Drawing.Point(475, 53);
            this.btnNodeSymbology.Name = "btnNodeSymbology";
            this.btnNodeSymbology.Size = new System.Drawing.Size(38, 28);
            this.btnNodeSymbology.TabIndex = 65;
            this.btnNodeSymbology.Text = "...";
            this.btnNodeSymbology.UseVisualStyleBackColor = true;
            this.btnNodeSymbology.Click += new System.EventHandler(this.btnNodeSymbology_Click);
            // 
            // cmbLinkSymbology
            // 
            this.cmbLinkSymbology.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLinkSymbology.FormattingEnabled = true;
            this.cmbLinkSymbology.Location = new System.Drawing.Point(354, 88);
            this.cmbLinkSymbology.Name = "cmbLinkSymbology";
            this.cmbLinkSymbology.Size = new System.Drawing.Size(115, 28);
            this.cmbLinkSymbology.TabIndex = 64;
            this.cmbLinkSymbology.SelectedIndexChanged += new System.EventHandler(this.cmbLinkSymbology_SelectedIndexChanged);
            // 
            // cmbNodeSymbology
            // 
            this.cmbNodeSymbology.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNodeSymbology.FormatString = "s";
            this.cmbNodeSymbology.FormattingEnabled = true;
            this.cmbNodeSymbology.Location = new System.Drawing.Point(354, 54);
            this.cmbNodeSymbology.Name = "cmbNodeSymbology";
            this.cmbNodeSymbology.Size = new System.Drawing.Size(115, 28);
            this.cmbNodeSymbology.TabIndex = 63;
            this.cmbNodeSymbology.SelectedIndexChanged += new System.EventHandler(this.cmbNodeSymbology_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(371, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(84, 20);
            this.label6.TabIndex = 62;
            this.label6.Text = "Symbology";
            // 
            // cmbLinkDecimal
            // 
            this.cmbLinkDecimal.FormattingEnabled = true;
            this.cmbLinkDecimal.Location = new System.Drawing.Point(287, 88);
            this.cmbLinkDecimal.Name = "cmbLinkDecimal";
            this.cmbLinkDecimal.Size = new System.Drawing.Size(62, 28);
            this.cmbLinkDecimal.TabIndex = 49;
            // 
            // cmbNodeDecimal
            // 
            this.cmbNodeDecimal.FormattingEnabled = true;
            this.cmbNodeDecimal.Location = new System.Drawing.Point(287, 54);
            this.cmbNodeDecimal.Name = "cmbNodeDecimal";
            this.cmbNodeDecimal.Size = new System.Drawing.Size(62, 28);
            this.cmbNodeDecimal.TabIndex = 47;
            // 
            // cmbLinkField
            // 
            this.cmbLinkField.FormattingEnabled = true;
            this.cmbLinkField.Location = new System.Drawing.Point(90, 88);
            this.cmbLinkField.Name = "cmbLinkField";
            this.cmbLinkField.Size = new System.Drawing.Size(191, 28);
            this.cmbLinkField.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Links:";
            // 
            // cmbNodeField
            // 
            this.cmbNodeField.FormattingEnabled = true;
            this.cmbNodeField.Location = new System.Drawing.Point(90, 54);
            this.cmbNodeField.Name = "cmbNodeField";
            this.cmbNodeField.Size = new System.Drawing.Size(191, 28);
            this.cmbNodeField.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Nodes:";
            // 
            // chkFlowDirection
            // 
            this.chkFlowDirection.AutoSize = true;
            this.chkFlowDirection.Location = new System.Drawing.Point(216, 170);
            this.chkFlowDirection.Name = "chkFlowDirection";
            this.chkFlowDirection.Size = new System.Drawing.Size(182, 24);
            this.chkFlowDirection.TabIndex = 15;
            this.chkFlowDirection.Text = "Display flow directions";
            this.chkFlowDirection.UseVisualStyleBackColor = true;
            this.chkFlowDirection.CheckedChanged += new System.EventHandler(this.chkFlowDirection_CheckedChanged);
            // 
            // lblFlowArrowSize
            // 
            this.lblFlowArrowSize.AutoSize = true;
            this.lblFlowArrowSize.Location = new System.Drawing.Point(503, 171);
            this.lblFlowArrowSize.Name = "lblFlowArrowSize";
            this.lblFlowArrowSize.Size = new System.Drawing.Size(114, 20);
            this.lblFlowArrowSize.TabIndex = 16;
            this.lblFlowArrowSize.Text = "Flow arrow size:";
            // 
            // cmbFlowArrowSize
            // 
            this.cmbFlowArrowSize.FormattingEnabled = true;
            this.cmbFlowArrowSize.Location = new System.Drawing.Point(624, 168);
            this.cmbFlowArrowSize.Name = "cmbFlowArrowSize";
            this.cmbFlowArrowSize.Size = new System.Drawing.Size(61, 28);
            this.cmbFlowArrowSize.TabIndex = 17;
            // 
            // chkHeatMap
            // 
            this.chkHeatMap.AutoSize = true;
            this.chkHeatMap.Location = new System.Drawing.Point(216, 200);
            this.chkHeatMap.Name = "chkHeatMap";
            this.chkHeatMap.Size = new System.Drawing.Size(261, 24);
            this.chkHeatMap.TabIndex = 39;
            this.chkHeatMap.Text = "Display heat map on junction layer";
            this.chkHeatMap.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkLinkUnit);
            this.groupBox2.Controls.Add(this.chkLinkLabel);
            this.groupBox2.Controls.Add(this.chkNodeUnit);
            this.groupBox2.Controls.Add(this.chkNodeLabel);
            this.groupBox2.Location = new System.Drawing.Point(216, 237);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(528, 94);
            this.groupBox2.TabIndex = 40;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Labels";
            // 
            // chkLinkUnit
            // 
            this.chkLinkUnit.AutoSize = true;
            this.chkLinkUnit.Location = new System.Drawing.Point(354, 64);
            this.chkLinkUnit.Name = "chkLinkUnit";
            this.chkLinkUnit.Size = new System.Drawing.Size(102, 24);
            this.chkLinkUnit.TabIndex = 44;
            this.chkLinkUnit.Text = "Show units";
            this.chkLinkUnit.UseVisualStyleBackColor = true;
            // 
            // chkLinkLabel
            // 
            this.chkLinkLabel.AutoSize = true;
            this.chkLinkLabel.Location = new System.Drawing.Point(6, 64);
            this.chkLinkLabel.Name = "chkLinkLabel";
            this.chkLinkLabel.Size = new System.Drawing.Size(150, 24);
            this.chkLinkLabel.TabIndex = 43;
            this.chkLinkLabel.Text = "Display link labels";
            this.chkLinkLabel.UseVisualStyleBackColor = true;
            this.chkLinkLabel.CheckedChanged += new System.EventHandler(this.chkLinkLabel_CheckedChanged);
            // 
            // chkNodeUnit
            // 
            this.chkNodeUnit.AutoSize = true;
            this.chkNodeUnit.Location = new System.Drawing.Point(354, 26);
            this.chkNodeUnit.Name = "chkNodeUnit";
            this.chkNodeUnit.Size = new System.Drawing.Size(102, 24);
            this.chkNodeUnit.TabIndex = 40;
            this.chkNodeUnit.Text = "Show units";
            this.chkNodeUnit.UseVisualStyleBackColor = true;
            // 
            // chkNodeLabel
            // 
            this.chkNodeLabel.AutoSize = true;
            this.chkNodeLabel.Location = new System.Drawing.Point(6, 26);
            this.chkNodeLabel.Name = "chkNodeLabel";
            this.chkNodeLabel.Size = new System.Drawing.Size(161, 24);
            this.chkNodeLabel.TabIndex = 39;
            this.chkNodeLabel.Text = "Display node labels";
            this.chkNodeLabel.UseVisualStyleBackColor = true;
            this.chkNodeLabel.CheckedChanged += new System.EventHandler(this.chkNodeLabel_CheckedChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFile,
            this.btnSave,
            this.toolStripSeparator1,
            this.btnClearSelection,
            this.btnClearMap,
            this.toolStripSeparator2,
            this.btnCreateMap,
            this.toolStripSeparator3,
            this.btnAutoBackward,
            this.btnBackward,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop});
            this.toolStrip1.Location = new System.Drawing.Point(11, 6);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(561, 28);
            this.toolStrip1.TabIndex = 43;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFile
            // 
            this.btnFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExportAllTimeSteps});
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(46, 25);
            this.btnFile.Text = "File";
            // 
            // mnuExportAllTimeSteps
            // 
            this.mnuExportAllTimeSteps.Name = "mnuExportAllTimeSteps";
            this.mnuExportAllTimeSteps.Size = new System.Drawing.Size(234, 26);
            this.mnuExportAllTimeSteps.Text = "Export All Time Steps";
            this.mnuExportAllTimeSteps.Click += new System.EventHandler(this.mnuExportAllTimeSteps_Click);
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
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 25);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // btnClearMap
            // 
            this.btnClearMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearMap.Image = ((System.Drawing.Image)(resources.GetObject("btnClearMap.Image")));
            this.btnClearMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearMap.Name = "btnClearMap";
            this.btnClearMap.Size = new System.Drawing.Size(29, 25);
            this.btnClearMap.Text = "Clear Map";
            this.btnClearMap.Click += new System.EventHandler(this.btnHideMap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnCreateMap
            // 
            this.btnCreateMap.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateMap.Image")));
            this.btnCreateMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCreateMap.Name = "btnCreateMap";
            this.btnCreateMap.Size = new System.Drawing.Size(110, 25);
            this.btnCreateMap.Text = "Create Map";
            this.btnCreateMap.Click += new System.EventHandler(this.btnCreateMap_Click);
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
            this.btnAutoBackward.Click += new System.EventHandler(this.btnAutoBackward_Click);
            // 
            // btnBackward
            // 
            this.btnBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnBackward.Image")));
            this.btnBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBackward.Name = "btnBackward";
            this.btnBackward.Size = new System.Drawing.Size(29, 25);
            this.btnBackward.Text = "Backward";
            this.btnBackward.Click += new System.EventHandler(this.btnBackward_Click);
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(140, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // btnForward
            // 
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = ((System.Drawing.Image)(resources.GetObject("btnForward.Image")));
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(29, 25);
            this.btnForward.Text = "Forward";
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
            this.btnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(29, 25);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // cmbSavedSelection
            // 
            this.cmbSavedSelection.FormattingEnabled = true;
            this.cmbSavedSelection.Location = new System.Drawing.Point(415, 341);
            this.cmbSavedSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbSavedSelection.Name = "cmbSavedSelection";
            this.cmbSavedSelection.Size = new System.Drawing.Size(312, 28);
            this.cmbSavedSelection.TabIndex = 54;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(222, 344);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(184, 20);
            this.label4.TabIndex = 55;
            this.label4.Text = "Apply to saved selection *:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(222, 376);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(507, 56);
            this.txtDescription.TabIndex = 71;
            this.txtDescription.Text = "* Please apply to a saved selection to improve map drawing speed for large network" +
    "s.";
            // 
            // frmCreateMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(768, 444);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cmbSavedSelection);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.chkHeatMap);
            this.Controls.Add(this.cmbFlowArrowSize);
            this.Controls.Add(this.lblFlowArrowSize);
            this.Controls.Add(this.chkFlowDirection);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateMap";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Digital Twin Map Display";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmCreateMap_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private PictureBox logoPictureBox;
        private GroupBox groupBox1;
        private Label label1;
        private ComboBox cmbLinkField;
        private Label label2;
        private ComboBox cmbNodeField;
        private CheckBox chkFlowDirection;
        private Label lblFlowArrowSize;
        private ComboBox cmbFlowArrowSize;
        private CheckBox chkHeatMap;
        private GroupBox groupBox2;
        private CheckBox chkLinkUnit;
        private CheckBox chkLinkLabel;
        private CheckBox chkNodeUnit;
        private CheckBox chkNodeLabel;
        private ComboBox cmbLinkDecimal;
        private ComboBox cmbNodeDecimal;
        private ToolStrip toolStrip1;
        private ToolStripButton btnSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnClearSelection;
        private ToolStripButton btnClearMap;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnCreateMap;
        private Button btnLinkSymbology;
        private Button btnNodeSymbology;
        private ComboBox cmbLinkSymbology;
        private ComboBox cmbNodeSymbology;
        private Label label6;
        private Label label5;
        private Label label3;
        private ComboBox cmbSavedSelection;
        private Label label4;
        private ToolStripDropDownButton btnFile;
        private ToolStripMenuItem mnuExportAllTimeSteps;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnAutoBackward;
        private ToolStripButton btnBackward;
        private ToolStripComboBox cmbTime;
        private ToolStripButton btnForward;
        private ToolStripButton btnAutoForward;
        private ToolStripButton btnStop;
        private TextBox txtDescription;
    }
}
