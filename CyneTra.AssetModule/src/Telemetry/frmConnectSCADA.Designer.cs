namespace CyneTra.AssetModule.Telemetry
{
    partial class frmConnectSCADA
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConnectSCADA));
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.optLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.optFile = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmbLayerValueFld = new System.Windows.Forms.ComboBox();
            this.cmbLayerDatetimeFld = new System.Windows.Forms.ComboBox();
            this.cmbLayerAssetIDFld = new System.Windows.Forms.ComboBox();
            this.lblValueFld = new System.Windows.Forms.Label();
            this.cmbTableValueFld = new System.Windows.Forms.ComboBox();
            this.lblDatetimeFld = new System.Windows.Forms.Label();
            this.cmbTableDatetimeFld = new System.Windows.Forms.ComboBox();
            this.lblAssetIDFld = new System.Windows.Forms.Label();
            this.cmbTableAssetIDFld = new System.Windows.Forms.ComboBox();
            this.lblLayer = new System.Windows.Forms.Label();
            this.lblTable = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.btnFile = new System.Windows.Forms.Button();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblQuery = new System.Windows.Forms.Label();
            this.txtQuery = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbTable
            // 
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(211, 25);
            this.cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(199, 28);
            this.cmbTable.TabIndex = 20;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // optLayer
            // 
            this.optLayer.AutoSize = true;
            this.optLayer.Location = new System.Drawing.Point(17, 150);
            this.optLayer.Name = "optLayer";
            this.optLayer.Size = new System.Drawing.Size(118, 24);
            this.optLayer.TabIndex = 4;
            this.optLayer.TabStop = true;
            this.optLayer.Text = "Feature Layer";
            this.optLayer.UseVisualStyleBackColor = true;
            this.optLayer.CheckedChanged += new System.EventHandler(this.optDatatype_CheckedChanged);
            // 
            // optTable
            // 
            this.optTable.AutoSize = true;
            this.optTable.Location = new System.Drawing.Point(17, 80);
            this.optTable.Name = "optTable";
            this.optTable.Size = new System.Drawing.Size(65, 24);
            this.optTable.TabIndex = 5;
            this.optTable.TabStop = true;
            this.optTable.Text = "Table";
            this.optTable.UseVisualStyleBackColor = true;
            this.optTable.CheckedChanged += new System.EventHandler(this.optDatatype_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.optFile);
            this.groupBox1.Controls.Add(this.optTable);
            this.groupBox1.Controls.Add(this.optLayer);
            this.groupBox1.Location = new System.Drawing.Point(19, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(146, 230);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Data type";
            // 
            // optFile
            // 
            this.optFile.AutoSize = true;
            this.optFile.Location = new System.Drawing.Point(17, 26);
            this.optFile.Name = "optFile";
            this.optFile.Size = new System.Drawing.Size(53, 24);
            this.optFile.TabIndex = 6;
            this.optFile.TabStop = true;
            this.optFile.Text = "File";
            this.optFile.UseVisualStyleBackColor = true;
            this.optFile.CheckedChanged += new System.EventHandler(this.optDatatype_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtQuery);
            this.groupBox2.Controls.Add(this.lblQuery);
            this.groupBox2.Controls.Add(this.cmbLayerValueFld);
            this.groupBox2.Controls.Add(this.cmbLayerDatetimeFld);
            this.groupBox2.Controls.Add(this.cmbLayerAssetIDFld);
            this.groupBox2.Controls.Add(this.lblValueFld);
            this.groupBox2.Controls.Add(this.cmbTableValueFld);
            this.groupBox2.Controls.Add(this.lblDatetimeFld);
            this.groupBox2.Controls.Add(this.cmbTableDatetimeFld);
            this.groupBox2.Controls.Add(this.lblAssetIDFld);
            this.groupBox2.Controls.Add(this.cmbTableAssetIDFld);
            this.groupBox2.Controls.Add(this.lblLayer);
            this.groupBox2.Controls.Add(this.lblTable);
            this.groupBox2.Controls.Add(this.cmbLayer);
            this.groupBox2.Controls.Add(this.btnFile);
            this.groupBox2.Controls.Add(this.cmbTable);
            this.groupBox2.Controls.Add(this.txtFile);
            this.groupBox2.Location = new System.Drawing.Point(171, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(460, 230);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Datasource";
            // 
            // cmbLayerValueFld
            // 
            this.cmbLayerValueFld.FormattingEnabled = true;
            this.cmbLayerValueFld.Location = new System.Drawing.Point(211, 144);
            this.cmbLayerValueFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayerValueFld.Name = "cmbLayerValueFld";
            this.cmbLayerValueFld.Size = new System.Drawing.Size(199, 28);
            this.cmbLayerValueFld.TabIndex = 54;
            // 
            // cmbLayerDatetimeFld
            // 
            this.cmbLayerDatetimeFld.FormattingEnabled = true;
            this.cmbLayerDatetimeFld.Location = new System.Drawing.Point(211, 108);
            this.cmbLayerDatetimeFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayerDatetimeFld.Name = "cmbLayerDatetimeFld";
            this.cmbLayerDatetimeFld.Size = new System.Drawing.Size(199, 28);
            this.cmbLayerDatetimeFld.TabIndex = 53;
            // 
            // cmbLayerAssetIDFld
            // 
            this.cmbLayerAssetIDFld.FormattingEnabled = true;
            this.cmbLayerAssetIDFld.Location = new System.Drawing.Point(211, 72);
            this.cmbLayerAssetIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayerAssetIDFld.Name = "cmbLayerAssetIDFld";
            this.cmbLayerAssetIDFld.Size = new System.Drawing.Size(199, 28);
            this.cmbLayerAssetIDFld.TabIndex = 52;
            // 
            // lblValueFld
            // 
            this.lblValueFld.AutoSize = true;
            this.lblValueFld.Location = new System.Drawing.Point(20, 152);
            this.lblValueFld.Name = "lblValueFld";
            this.lblValueFld.Size = new System.Drawing.Size(129, 20);
            this.lblValueFld.TabIndex = 51;
            this.lblValueFld.Text = "Sensor value field:";
            // 
            // cmbTableValueFld
            // 
            this.cmbTableValueFld.FormattingEnabled = true;
            this.cmbTableValueFld.Location = new System.Drawing.Point(211, 144);
            this.cmbTableValueFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableValueFld.Name = "cmbTableValueFld";
            this.cmbTableValueFld.Size = new System.Drawing.Size(199, 28);
            this.cmbTableValueFld.TabIndex = 50;
            // 
            // lblDatetimeFld
            // 
            this.lblDatetimeFld.AutoSize = true;
            this.lblDatetimeFld.Location = new System.Drawing.Point(20, 116);
            this.lblDatetimeFld.Name = "lblDatetimeFld";
            this.lblDatetimeFld.Size = new System.Drawing.Size(160, 20);
            this.lblDatetimeFld.TabIndex = 49;
            this.lblDatetimeFld.Text = "Sensor date/time field:";
            // 
            // cmbTableDatetimeFld
            // 
            this.cmbTableDatetimeFld.FormattingEnabled = true;
            this.cmbTableDatetimeFld.Location = new System.Drawing.Point(211, 108);
            this.cmbTableDatetimeFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableDatetimeFld.Name = "cmbTableDatetimeFld";
            this.cmbTableDatetimeFld.Size = new System.Drawing.Size(199, 28);
            this.cmbTableDatetimeFld.TabIndex = 48;
            // 
            // lblAssetIDFld
            // 
            this.lblAssetIDFld.AutoSize = true;
            this.lblAssetIDFld.Location = new System.Drawing.Point(20, 80);
            this.lblAssetIDFld.Name = "lblAssetIDFld";
            this.lblAssetIDFld.Size = new System.Drawing.Size(100, 20);
            this.lblAssetIDFld.TabIndex = 47;
            this.lblAssetIDFld.Text = "Asset ID field:";
            // 
            // cmbTableAssetIDFld
            // 
            this.cmbTableAssetIDFld.FormattingEnabled = true;
            this.cmbTableAssetIDFld.Location = new System.Drawing.Point(211, 72);
            this.cmbTableAssetIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableAssetIDFld.Name = "cmbTableAssetIDFld";
            this.cmbTableAssetIDFld.Size = new System.Drawing.Size(199, 28);
            this.cmbTableAssetIDFld.TabIndex = 46;
            // 
            // lblLayer
            // 
            this.lblLayer.AutoSize = true;
            this.lblLayer.Location = new System.Drawing.Point(20, 32);
            this.lblLayer.Name = "lblLayer";
            this.lblLayer.Size = new System.Drawing.Size(47, 20);
            this.lblLayer.TabIndex = 45;
            this.lblLayer.Text = "Layer:";
            // 
            // lblTable
            // 
            this.lblTable.AutoSize = true;
            this.lblTable.Location = new System.Drawing.Point(20, 28);
            this.lblTable.Name = "lblTable";
            this.lblTable.Size = new System.Drawing.Size(47, 20);
            this.lblTable.TabIndex = 44;
            this.lblTable.Text = "Table:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(211, 26);
            this.cmbLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(199, 28);
            this.cmbLayer.TabIndex = 43;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // btnFile
            // 
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.Location = new System.Drawing.Point(416, 27);
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(33, 29);
            this.btnFile.TabIndex = 42;
            this.btnFile.UseVisualStyleBackColor = true;
            this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(20, 26);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(390, 27);
            this.txtFile.TabIndex = 21;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(526, 244);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(94, 29);
            this.btnConnect.TabIndex = 22;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblQuery
            // 
            this.lblQuery.AutoSize = true;
            this.lblQuery.Location = new System.Drawing.Point(20, 191);
            this.lblQuery.Name = "lblQuery";
            this.lblQuery.Size = new System.Drawing.Size(51, 20);
            this.lblQuery.TabIndex = 55;
            this.lblQuery.Text = "Query:";
            // 
            // txtQuery
            // 
            this.txtQuery.Location = new System.Drawing.Point(77, 188);
            this.txtQuery.Name = "txtQuery";
            this.txtQuery.Size = new System.Drawing.Size(372, 27);
            this.txtQuery.TabIndex = 56;
            // 
            // frmConnectSCADA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(649, 296);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConnectSCADA";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to SCADA Data";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.RadioButton optLayer;
        private System.Windows.Forms.RadioButton optTable;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optFile;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtFile;
        private System.Windows.Forms.Button btnFile;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.ComboBox cmbLayerValueFld;
        private System.Windows.Forms.ComboBox cmbLayerDatetimeFld;
        private System.Windows.Forms.ComboBox cmbLayerAssetIDFld;
        private System.Windows.Forms.Label lblValueFld;
        private System.Windows.Forms.ComboBox cmbTableValueFld;
        private System.Windows.Forms.Label lblDatetimeFld;
        private System.Windows.Forms.ComboBox cmbTableDatetimeFld;
        private System.Windows.Forms.Label lblAssetIDFld;
        private System.Windows.Forms.ComboBox cmbTableAssetIDFld;
        private System.Windows.Forms.Label lblLayer;
        private System.Windows.Forms.Label lblTable;
        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.Label lblQuery;
    }
}
