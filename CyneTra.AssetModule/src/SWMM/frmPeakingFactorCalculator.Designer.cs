namespace CyneTra.AssetModule.SWMM
{
    partial class frmPeakingFactorCalculator
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPeakingFactorCalculator));
            this.btnImport = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.optFeatureLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbPopulationFld = new System.Windows.Forms.ComboBox();
            this.groupPopulationBased = new System.Windows.Forms.GroupBox();
            this.chkAggregateUpstream = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panelHarmon = new System.Windows.Forms.Panel();
            this.lblNote = new System.Windows.Forms.Label();
            this.lblMultiplier = new System.Windows.Forms.Label();
            this.txtMultiplier = new System.Windows.Forms.TextBox();
            this.picHarmon = new System.Windows.Forms.PictureBox();
            this.optHarmon = new System.Windows.Forms.RadioButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.label3 = new System.Windows.Forms.Label();
            this.optTabular = new System.Windows.Forms.RadioButton();
            this.optEquation = new System.Windows.Forms.RadioButton();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.label4 = new System.Windows.Forms.Label();
            this.optFlowBased = new System.Windows.Forms.RadioButton();
            this.optPopulationBased = new System.Windows.Forms.RadioButton();
            this.groupFlowBased = new System.Windows.Forms.GroupBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.txtPeakingExponent = new System.Windows.Forms.TextBox();
            this.txtPeakingFactor = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupPopulationBased.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panelHarmon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHarmon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.groupFlowBased.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(384, 564);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(94, 29);
            this.btnImport.TabIndex = 2;
            this.btnImport.Text = "Calculate";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(16, 25);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(193, 20);
            this.label7.TabIndex = 3;
            this.label7.Text = "Population datasource type:";
            // 
            // optFeatureLayer
            // 
            this.optFeatureLayer.AutoSize = true;
            this.optFeatureLayer.Location = new System.Drawing.Point(227, 21);
            this.optFeatureLayer.Name = "optFeatureLayer";
            this.optFeatureLayer.Size = new System.Drawing.Size(118, 24);
            this.optFeatureLayer.TabIndex = 4;
            this.optFeatureLayer.TabStop = true;
            this.optFeatureLayer.Text = "Feature Layer";
            this.optFeatureLayer.UseVisualStyleBackColor = true;
            this.optFeatureLayer.CheckedChanged += new System.EventHandler(this.optFeatureLayer_CheckedChanged);
            // 
            // optTable
            // 
            this.optTable.AutoSize = true;
            this.optTable.Location = new System.Drawing.Point(376, 21);
            this.optTable.Name = "optTable";
            this.optTable.Size = new System.Drawing.Size(65, 24);
            this.optTable.TabIndex = 5;
            this.optTable.TabStop = true;
            this.optTable.Text = "Table";
            this.optTable.UseVisualStyleBackColor = true;
            this.optTable.CheckedChanged += new System.EventHandler(this.optTable_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 87);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(119, 20);
            this.label9.TabIndex = 21;
            this.label9.Text = "Junction ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIDField.FormattingEnabled = true;
            this.cmbIDField.Location = new System.Drawing.Point(227, 82);
            this.cmbIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(227, 28);
            this.cmbIDField.TabIndex = 22;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 20);
            this.label1.TabIndex = 23;
            this.label1.Text = "Datasource:";
            // 
            // cmbTable
            // 
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(227, 52);
            this.cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(227, 28);
            this.cmbTable.TabIndex = 24;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(117, 20);
            this.label2.TabIndex = 25;
            this.label2.Text = "Population field:";
            // 
            // cmbPopulationFld
            // 
            this.cmbPopulationFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPopulationFld.FormattingEnabled = true;
            this.cmbPopulationFld.Location = new System.Drawing.Point(227, 116);
            this.cmbPopulationFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPopulationFld.Name = "cmbPopulationFld";
            this.cmbPopulationFld.Size = new System.Drawing.Size(227, 28);
            this.cmbPopulationFld.TabIndex = 26;
            // 
            // groupPopulationBased
            // 
            this.groupPopulationBased.Controls.Add(this.chkAggregateUpstream);
            this.groupPopulationBased.Controls.Add(this.label2);
            this.groupPopulationBased.Controls.Add(this.groupBox2);
            this.groupPopulationBased.Controls.Add(this.label7);
            this.groupPopulationBased.Controls.Add(this.cmbPopulationFld);
            this.groupPopulationBased.Controls.Add(this.optFeatureLayer);
            this.groupPopulationBased.Controls.Add(this.cmbTable);
            this.groupPopulationBased.Controls.Add(this.optTable);
            this.groupPopulationBased.Controls.Add(this.label1);
            this.groupPopulationBased.Controls.Add(this.cmbIDField);
            this.groupPopulationBased.Controls.Add(this.label9);
            this.groupPopulationBased.Location = new System.Drawing.Point(18, 49);
            this.groupPopulationBased.Name = "groupPopulationBased";
            this.groupPopulationBased.Size = new System.Drawing.Size(478, 509);
            this.groupPopulationBased.TabIndex = 27;
            this.groupPopulationBased.TabStop = false;
            this.groupPopulationBased.Text = "Population Based Peaking Factor";
            // 
            // chkAggregateUpstream
            // 
            this.chkAggregateUpstream.AutoSize = true;
            this.chkAggregateUpstream.Location = new System.Drawing.Point(25, 155);
            this.chkAggregateUpstream.Name = "chkAggregateUpstream";
            this.chkAggregateUpstream.Size = new System.Drawing.Size(245, 24);
            this.chkAggregateUpstream.TabIndex = 29;
            this.chkAggregateUpstream.Text = "Aggregate upstream population";
            this.chkAggregateUpstream.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.panelHarmon);
            this.groupBox2.Controls.Add(this.optHarmon);
            this.groupBox2.Controls.Add(this.pictureBox1);
            this.groupBox2.Controls.Add(this.toolStrip2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.optTabular);
            this.groupBox2.Controls.Add(this.optEquation);
            this.groupBox2.Controls.Add(this.gridControl1);
            this.groupBox2.Controls.Add(this.propertyGrid1);
            this.groupBox2.Location = new System.Drawing.Point(16, 185);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(444, 318);
            this.groupBox2.TabIndex = 28;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Peaking Factor Settings";
            // 
            // panelHarmon
            // 
            this.panelHarmon.Controls.Add(this.lblNote);
            this.panelHarmon.Controls.Add(this.lblMultiplier);
            this.panelHarmon.Controls.Add(this.txtMultiplier);
            this.panelHarmon.Controls.Add(this.picHarmon);
            this.panelHarmon.Location = new System.Drawing.Point(16, 51);
            this.panelHarmon.Name = "panelHarmon";
            this.panelHarmon.Size = new System.Drawing.Size(411, 261);
            this.panelHarmon.TabIndex = 48;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(3, 177);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(187, 20);
            this.lblNote.TabIndex = 50;
            this.lblNote.Text = "(Note: PF = Harmon PF * n)";
            // 
            // lblMultiplier
            // 
            this.lblMultiplier.AutoSize = true;
            this.lblMultiplier.Location = new System.Drawing.Point(3, 133);
            this.lblMultiplier.Name = "lblMultiplier";
            this.lblMultiplier.Size = new System.Drawing.Size(196, 20);
            this.lblMultiplier.TabIndex = 49;
            this.lblMultiplier.Text = "Peaking factor multiplier (n):";
            // 
            // txtMultiplier
            // 
            this.txtMultiplier.Location = new System.Drawing.Point(264, 133);
            this.txtMultiplier.Name = "txtMultiplier";
            this.txtMultiplier.Size = new System.Drawing.Size(86, 27);
            this.txtMultiplier.TabIndex = 48;
            // 
            // picHarmon
            // 
            this.picHarmon.Image = ((System.Drawing.Image)(resources.GetObject("picHarmon.Image")));
            this.picHarmon.Location = new System.Drawing.Point(2, 3);
            this.picHarmon.Name = "picHarmon";
            this.picHarmon.Size = new System.Drawing.Size(406, 109);
            this.picHarmon.TabIndex = 47;
            this.picHarmon.TabStop = false;
            // 
            // optHarmon
            // 
            this.optHarmon.AutoSize = true;
            this.optHarmon.Location = new System.Drawing.Point(280, 21);
            this.optHarmon.Name = "optHarmon";
            this.optHarmon.Size = new System.Drawing.Size(147, 24);
            this.optHarmon.TabIndex = 47;
            this.optHarmon.TabStop = true;
            this.optHarmon.Text = "Harmon Equation";
            this.optHarmon.UseVisualStyleBackColor = true;
            this.optHarmon.CheckedChanged += new System.EventHandler(this.optHarmon_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(16, 254);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(409, 58);
            this.pictureBox1.TabIndex = 29;
            this.pictureBox1.TabStop = false;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnDelete,
            this.btnClear});
            this.toolStrip2.Location = new System.Drawing.Point(16, 48);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(138, 27);
            this.toolStrip2.TabIndex = 44;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 20);
            this.label3.TabIndex = 6;
            this.label3.Text = "Method:";
            // 
            // optTabular
            // 
            this.optTabular.AutoSize = true;
            this.optTabular.Location = new System.Drawing.Point(98, 21);
            this.optTabular.Name = "optTabular";
            this.optTabular.Size = new System.Drawing.Size(78, 24);
            this.optTabular.TabIndex = 7;
            this.optTabular.TabStop = true;
            this.optTabular.Text = "Tabular";
            this.optTabular.UseVisualStyleBackColor = true;
            this.optTabular.CheckedChanged += new System.EventHandler(this.optTabular_CheckedChanged);
            // 
            // optEquation
            // 
            this.optEquation.AutoSize = true;
            this.optEquation.Location = new System.Drawing.Point(182, 21);
            this.optEquation.Name = "optEquation";
            this.optEquation.Size = new System.Drawing.Size(89, 24);
            this.optEquation.TabIndex = 8;
            this.optEquation.TabStop = true;
            this.optEquation.Text = "Equation";
            this.optEquation.UseVisualStyleBackColor = true;
            this.optEquation.CheckedChanged += new System.EventHandler(this.optEquation_CheckedChanged);
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new System.Drawing.Point(16, 78);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(409, 234);
            this.gridControl1.TabIndex = 9;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new System.Drawing.Point(18, 51);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGrid1.Size = new System.Drawing.Size(409, 197);
            this.propertyGrid1.TabIndex = 45;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(139, 20);
            this.label4.TabIndex = 28;
            this.label4.Text = "Peaking factor type:";
            // 
            // optFlowBased
            // 
            this.optFlowBased.AutoSize = true;
            this.optFlowBased.Location = new System.Drawing.Point(189, 8);
            this.optFlowBased.Name = "optFlowBased";
            this.optFlowBased.Size = new System.Drawing.Size(105, 24);
            this.optFlowBased.TabIndex = 29;
            this.optFlowBased.TabStop = true;
            this.optFlowBased.Text = "Flow Based";
            this.optFlowBased.UseVisualStyleBackColor = true;
            this.optFlowBased.CheckedChanged += new System.EventHandler(this.optFlowBased_CheckedChanged);
            // 
            // optPopulationBased
            // 
            this.optPopulationBased.AutoSize = true;
            this.optPopulationBased.Location = new System.Drawing.Point(314, 8);
            this.optPopulationBased.Name = "optPopulationBased";
            this.optPopulationBased.Size = new System.Drawing.Size(145, 24);
            this.optPopulationBased.TabIndex = 30;
            this.optPopulationBased.TabStop = true;
            this.optPopulationBased.Text = "Population Based";
            this.optPopulationBased.UseVisualStyleBackColor = true;
            this.optPopulationBased.CheckedChanged += new System.EventHandler(this.optPopulationBased_CheckedChanged);
            // 
            // groupFlowBased
            // 
            this.groupFlowBased.Controls.Add(this.pictureBox2);
            this.groupFlowBased.Controls.Add(this.txtPeakingExponent);
            this.groupFlowBased.Controls.Add(this.txtPeakingFactor);
            this.groupFlowBased.Controls.Add(this.label6);
            this.groupFlowBased.Controls.Add(this.label5);
            this.groupFlowBased.Location = new System.Drawing.Point(18, 43);
            this.groupFlowBased.Name = "groupFlowBased";
            this.groupFlowBased.Size = new System.Drawing.Size(460, 515);
            this.groupFlowBased.TabIndex = 31;
            this.groupFlowBased.TabStop = false;
            this.groupFlowBased.Text = "Flow Based Peaking Factor";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(244, 136);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(179, 58);
            this.pictureBox2.TabIndex = 30;
            this.pictureBox2.TabStop = false;
            // 
            // txtPeakingExponent
            // 
            this.txtPeakingExponent.Location = new System.Drawing.Point(244, 79);
            this.txtPeakingExponent.Name = "txtPeakingExponent";
            this.txtPeakingExponent.Size = new System.Drawing.Size(179, 27);
            this.txtPeakingExponent.TabIndex = 27;
            // 
            // txtPeakingFactor
            // 
            this.txtPeakingFactor.Location = new System.Drawing.Point(244, 35);
            this.txtPeakingFactor.Name = "txtPeakingFactor";
            this.txtPeakingFactor.Size = new System.Drawing.Size(179, 27);
            this.txtPeakingFactor.TabIndex = 26;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(25, 82);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(151, 20);
            this.label6.TabIndex = 25;
            this.label6.Text = "Peaking exponent (e):";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 38);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(127, 20);
            this.label5.TabIndex = 24;
            this.label5.Text = "Peaking factor (k):";
            // 
            // frmPeakingFactorCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 601);
            this.Controls.Add(this.optPopulationBased);
            this.Controls.Add(this.optFlowBased);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupPopulationBased);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.groupFlowBased);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPeakingFactorCalculator";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Peaking Factor Calculator";
            this.groupPopulationBased.ResumeLayout(false);
            this.groupPopulationBased.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panelHarmon.ResumeLayout(false);
            this.panelHarmon.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHarmon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.groupFlowBased.ResumeLayout(false);
            this.groupFlowBased.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton optFeatureLayer;
        private System.Windows.Forms.RadioButton optTable;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbPopulationFld;
        private System.Windows.Forms.GroupBox groupPopulationBased;
        private System.Windows.Forms.GroupBox groupBox2;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton optTabular;
        private System.Windows.Forms.RadioButton optEquation;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton optFlowBased;
        private System.Windows.Forms.RadioButton optPopulationBased;
        private System.Windows.Forms.GroupBox groupFlowBased;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.TextBox txtPeakingExponent;
        private System.Windows.Forms.TextBox txtPeakingFactor;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox chkAggregateUpstream;
        private System.Windows.Forms.RadioButton optHarmon;
        private System.Windows.Forms.Panel panelHarmon;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label lblMultiplier;
        private System.Windows.Forms.TextBox txtMultiplier;
        private System.Windows.Forms.PictureBox picHarmon;
    }
}
