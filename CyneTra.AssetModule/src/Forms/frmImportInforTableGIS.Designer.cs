#nullable disable
namespace CyneTra.AssetModule.Utl
{
    partial class frmImportInforTableGIS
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
            this.chkDataStructure = new System.Windows.Forms.CheckBox();
            this.chkRecords = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkDataStructure
            // 
            this.chkDataStructure.AutoSize = true;
            this.chkDataStructure.Location = new System.Drawing.Point(15, 7);
            this.chkDataStructure.Name = "chkDataStructure";
            this.chkDataStructure.TabIndex = 0;
            this.chkDataStructure.Text = "Import fields (data structure)";
            this.chkDataStructure.CheckedChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // chkRecords
            // 
            this.chkRecords.AutoSize = true;
            this.chkRecords.Location = new System.Drawing.Point(15, 37);
            this.chkRecords.Name = "chkRecords";
            this.chkRecords.TabIndex = 1;
            this.chkRecords.Text = "Import records";
            this.chkRecords.CheckedChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 73);
            this.label1.Name = "label1";
            this.label1.Text = "Layer:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayer.Location = new System.Drawing.Point(110, 70);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(300, 28);
            this.cmbLayer.TabIndex = 2;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 109);
            this.label2.Name = "label2";
            this.label2.Text = "ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIDField.Location = new System.Drawing.Point(110, 106);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(300, 28);
            this.cmbIDField.TabIndex = 3;
            this.cmbIDField.SelectedIndexChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(204, 150);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 5;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(310, 150);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "Import";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // frmImportInforTableGIS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(428, 198);
            this.Controls.Add(this.chkDataStructure);
            this.Controls.Add(this.chkRecords);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImportInforTableGIS";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Information Table from GIS Layer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chkDataStructure;
        private System.Windows.Forms.CheckBox chkRecords;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
    }
}
