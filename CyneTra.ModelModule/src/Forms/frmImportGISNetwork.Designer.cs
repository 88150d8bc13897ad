namespace CyneTra.ModelModule
{
    partial class frmImportGISNetwork
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblPipeLayer = new System.Windows.Forms.Label();
            this.cmbPipeLayer = new System.Windows.Forms.ComboBox();
            this.lblIDField = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.lblDiameterField = new System.Windows.Forms.Label();
            this.cmbDiameterField = new System.Windows.Forms.ComboBox();
            this.lblRoughnessField = new System.Windows.Forms.Label();
            this.cmbRoughnessField = new System.Windows.Forms.ComboBox();
            this.lblSnapDistance = new System.Windows.Forms.Label();
            this.txtSnapDistance = new System.Windows.Forms.TextBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPipeLayer
            // 
            this.lblPipeLayer.AutoSize = true;
            this.lblPipeLayer.Location = new System.Drawing.Point(12, 15);
            this.lblPipeLayer.Name = "lblPipeLayer";
            this.lblPipeLayer.Text = "Pipe layer:";
            // 
            // cmbPipeLayer
            // 
            this.cmbPipeLayer.Location = new System.Drawing.Point(120, 12);
            this.cmbPipeLayer.Name = "cmbPipeLayer";
            this.cmbPipeLayer.Size = new System.Drawing.Size(230, 21);
            this.cmbPipeLayer.TabIndex = 0;
            this.cmbPipeLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPipeLayer.SelectedIndexChanged += new System.EventHandler(this.cmbPipeLayer_SelectedIndexChanged);
            // 
            // lblIDField
            // 
            this.lblIDField.AutoSize = true;
            this.lblIDField.Location = new System.Drawing.Point(12, 43);
            this.lblIDField.Name = "lblIDField";
            this.lblIDField.Text = "ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.Location = new System.Drawing.Point(120, 40);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(230, 21);
            this.cmbIDField.TabIndex = 1;
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lblDiameterField
            // 
            this.lblDiameterField.AutoSize = true;
            this.lblDiameterField.Location = new System.Drawing.Point(12, 71);
            this.lblDiameterField.Name = "lblDiameterField";
            this.lblDiameterField.Text = "Diameter field:";
            // 
            // cmbDiameterField
            // 
            this.cmbDiameterField.Location = new System.Drawing.Point(120, 68);
            this.cmbDiameterField.Name = "cmbDiameterField";
            this.cmbDiameterField.Size = new System.Drawing.Size(230, 21);
            this.cmbDiameterField.TabIndex = 2;
            this.cmbDiameterField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lblRoughnessField
            // 
            this.lblRoughnessField.AutoSize = true;
            this.lblRoughnessField.Location = new System.Drawing.Point(12, 99);
            this.lblRoughnessField.Name = "lblRoughnessField";
            this.lblRoughnessField.Text = "Roughness field:";
            // 
            // cmbRoughnessField
            // 
            this.cmbRoughnessField.Location = new System.Drawing.Point(120, 96);
            this.cmbRoughnessField.Name = "cmbRoughnessField";
            this.cmbRoughnessField.Size = new System.Drawing.Size(230, 21);
            this.cmbRoughnessField.TabIndex = 3;
            this.cmbRoughnessField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lblSnapDistance
            // 
            this.lblSnapDistance.AutoSize = true;
            this.lblSnapDistance.Location = new System.Drawing.Point(12, 127);
            this.lblSnapDistance.Name = "lblSnapDistance";
            this.lblSnapDistance.Text = "Snap distance:";
            // 
            // txtSnapDistance
            // 
            this.txtSnapDistance.Location = new System.Drawing.Point(120, 124);
            this.txtSnapDistance.Name = "txtSnapDistance";
            this.txtSnapDistance.Size = new System.Drawing.Size(230, 21);
            this.txtSnapDistance.TabIndex = 4;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(194, 157);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.Text = "Import";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(275, 157);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmImportGISNetwork
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(364, 192);
            this.Controls.Add(this.lblPipeLayer);
            this.Controls.Add(this.cmbPipeLayer);
            this.Controls.Add(this.lblIDField);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.lblDiameterField);
            this.Controls.Add(this.cmbDiameterField);
            this.Controls.Add(this.lblRoughnessField);
            this.Controls.Add(this.cmbRoughnessField);
            this.Controls.Add(this.lblSnapDistance);
            this.Controls.Add(this.txtSnapDistance);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImportGISNetwork";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import GIS Network";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblPipeLayer;
        private System.Windows.Forms.ComboBox cmbPipeLayer;
        private System.Windows.Forms.Label lblIDField;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label lblDiameterField;
        private System.Windows.Forms.ComboBox cmbDiameterField;
        private System.Windows.Forms.Label lblRoughnessField;
        private System.Windows.Forms.ComboBox cmbRoughnessField;
        private System.Windows.Forms.Label lblSnapDistance;
        private System.Windows.Forms.TextBox txtSnapDistance;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnClose;
    }
}
