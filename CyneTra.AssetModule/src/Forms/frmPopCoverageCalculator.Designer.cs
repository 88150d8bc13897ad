#nullable disable
namespace CyneTra.AssetModule.SWMM
{
    partial class frmPopCoverageCalculator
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
            this.optFeatureLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.lblTable = new System.Windows.Forms.Label();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.lblIDField = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.lblPopulationFld = new System.Windows.Forms.Label();
            this.cmbPopulationFld = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCalculate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // optFeatureLayer
            // 
            this.optFeatureLayer.AutoSize = true;
            this.optFeatureLayer.Location = new System.Drawing.Point(15, 14);
            this.optFeatureLayer.Name = "optFeatureLayer";
            this.optFeatureLayer.TabIndex = 0;
            this.optFeatureLayer.Text = "Feature layer";
            this.optFeatureLayer.CheckedChanged += new System.EventHandler(this.optFeatureLayer_CheckedChanged);
            // 
            // optTable
            // 
            this.optTable.AutoSize = true;
            this.optTable.Location = new System.Drawing.Point(175, 14);
            this.optTable.Name = "optTable";
            this.optTable.TabIndex = 1;
            this.optTable.Text = "Table";
            // 
            // lblTable
            // 
            this.lblTable.AutoSize = true;
            this.lblTable.Location = new System.Drawing.Point(15, 52);
            this.lblTable.Name = "lblTable";
            this.lblTable.TabIndex = 2;
            this.lblTable.Text = "Datasource:";
            // 
            // cmbTable
            // 
            this.cmbTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTable.Location = new System.Drawing.Point(175, 49);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(247, 28);
            this.cmbTable.TabIndex = 3;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // lblIDField
            // 
            this.lblIDField.AutoSize = true;
            this.lblIDField.Location = new System.Drawing.Point(15, 88);
            this.lblIDField.Name = "lblIDField";
            this.lblIDField.TabIndex = 4;
            this.lblIDField.Text = "Junction ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIDField.Location = new System.Drawing.Point(175, 85);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(247, 28);
            this.cmbIDField.TabIndex = 5;
            // 
            // lblPopulationFld
            // 
            this.lblPopulationFld.AutoSize = true;
            this.lblPopulationFld.Location = new System.Drawing.Point(15, 124);
            this.lblPopulationFld.Name = "lblPopulationFld";
            this.lblPopulationFld.TabIndex = 6;
            this.lblPopulationFld.Text = "Population field:";
            // 
            // cmbPopulationFld
            // 
            this.cmbPopulationFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPopulationFld.Location = new System.Drawing.Point(175, 121);
            this.cmbPopulationFld.Name = "cmbPopulationFld";
            this.cmbPopulationFld.Size = new System.Drawing.Size(247, 28);
            this.cmbPopulationFld.TabIndex = 7;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(15, 165);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "&Close";
            // 
            // btnCalculate
            // 
            this.btnCalculate.Location = new System.Drawing.Point(322, 165);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new System.Drawing.Size(100, 34);
            this.btnCalculate.TabIndex = 8;
            this.btnCalculate.Text = "C&alculate";
            this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
            // 
            // frmPopCoverageCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(440, 213);
            this.Controls.Add(this.optFeatureLayer);
            this.Controls.Add(this.optTable);
            this.Controls.Add(this.lblTable);
            this.Controls.Add(this.cmbTable);
            this.Controls.Add(this.lblIDField);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.lblPopulationFld);
            this.Controls.Add(this.cmbPopulationFld);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCalculate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPopCoverageCalculator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Population Coverage Calculator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton optFeatureLayer;
        private System.Windows.Forms.RadioButton optTable;
        private System.Windows.Forms.Label lblTable;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.Label lblIDField;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label lblPopulationFld;
        private System.Windows.Forms.ComboBox cmbPopulationFld;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCalculate;
    }
}
