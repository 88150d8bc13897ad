namespace CyneTra.AssetModule.Utl
{
    partial class frmExportToAssetLayer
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
            this.okButton = new System.Windows.Forms.Button();
            this.btnTwinClear = new System.Windows.Forms.Button();
            this.btnTwinAutoMap = new System.Windows.Forms.Button();
            this.btnTwinRemove = new System.Windows.Forms.Button();
            this.btnTwinAdd = new System.Windows.Forms.Button();
            this.lstFieldMapping = new System.Windows.Forms.ListView();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstGISField = new System.Windows.Forms.ListBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(511, 385);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Export";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // btnTwinClear
            // 
            this.btnTwinClear.Location = new System.Drawing.Point(166, 260);
            this.btnTwinClear.Name = "btnTwinClear";
            this.btnTwinClear.Size = new System.Drawing.Size(94, 29);
            this.btnTwinClear.TabIndex = 45;
            this.btnTwinClear.Text = "Clear";
            this.btnTwinClear.UseVisualStyleBackColor = true;
            this.btnTwinClear.Click += new System.EventHandler(this.btnTwinClear_Click);
            // 
            // btnTwinAutoMap
            // 
            this.btnTwinAutoMap.Location = new System.Drawing.Point(166, 225);
            this.btnTwinAutoMap.Name = "btnTwinAutoMap";
            this.btnTwinAutoMap.Size = new System.Drawing.Size(94, 29);
            this.btnTwinAutoMap.TabIndex = 44;
            this.btnTwinAutoMap.Text = "Auto Map";
            this.btnTwinAutoMap.UseVisualStyleBackColor = true;
            this.btnTwinAutoMap.Click += new System.EventHandler(this.btnTwinAutoMap_Click);
            // 
            // btnTwinRemove
            // 
            this.btnTwinRemove.Location = new System.Drawing.Point(166, 190);
            this.btnTwinRemove.Name = "btnTwinRemove";
            this.btnTwinRemove.Size = new System.Drawing.Size(94, 29);
            this.btnTwinRemove.TabIndex = 43;
            this.btnTwinRemove.Text = "Remove";
            this.btnTwinRemove.UseVisualStyleBackColor = true;
            this.btnTwinRemove.Click += new System.EventHandler(this.btnTwinRemove_Click);
            // 
            // btnTwinAdd
            // 
            this.btnTwinAdd.Location = new System.Drawing.Point(166, 155);
            this.btnTwinAdd.Name = "btnTwinAdd";
            this.btnTwinAdd.Size = new System.Drawing.Size(94, 29);
            this.btnTwinAdd.TabIndex = 42;
            this.btnTwinAdd.Text = "Add";
            this.btnTwinAdd.UseVisualStyleBackColor = true;
            this.btnTwinAdd.Click += new System.EventHandler(this.btnTwinAdd_Click);
            // 
            // lstFieldMapping
            // 
            this.lstFieldMapping.Location = new System.Drawing.Point(263, 155);
            this.lstFieldMapping.Name = "lstFieldMapping";
            this.lstFieldMapping.Size = new System.Drawing.Size(348, 224);
            this.lstFieldMapping.TabIndex = 41;
            this.lstFieldMapping.UseCompatibleStateImageBehavior = false;
            this.lstFieldMapping.View = System.Windows.Forms.View.Details;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(263, 128);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 20);
            this.label3.TabIndex = 40;
            this.label3.Text = "Field mapping:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 128);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(108, 20);
            this.label2.TabIndex = 39;
            this.label2.Text = "GIS data fields:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Location = new System.Drawing.Point(10, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(601, 111);
            this.groupBox1.TabIndex = 49;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Asset GIS Layer";
            // 
            // lstGISField
            // 
            this.lstGISField.FormattingEnabled = true;
            this.lstGISField.ItemHeight = 20;
            this.lstGISField.Location = new System.Drawing.Point(11, 155);
            this.lstGISField.Name = "lstGISField";
            this.lstGISField.Size = new System.Drawing.Size(150, 224);
            this.lstGISField.TabIndex = 50;
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(10, 393);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(186, 24);
            this.chkSelection.TabIndex = 51;
            this.chkSelection.Text = "Apply to selection only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(16, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(562, 71);
            this.txtDescription.TabIndex = 71;
            // 
            // frmExportToAssetLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 438);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.lstGISField);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnTwinClear);
            this.Controls.Add(this.btnTwinAutoMap);
            this.Controls.Add(this.btnTwinRemove);
            this.Controls.Add(this.btnTwinAdd);
            this.Controls.Add(this.lstFieldMapping);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExportToAssetLayer";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export to Asset Layer";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button btnTwinClear;
        private System.Windows.Forms.Button btnTwinAutoMap;
        private System.Windows.Forms.Button btnTwinRemove;
        private System.Windows.Forms.Button btnTwinAdd;
        private System.Windows.Forms.ListView lstFieldMapping;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox lstGISField;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.TextBox txtDescription;
    }
}
