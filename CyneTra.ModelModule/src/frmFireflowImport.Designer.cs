namespace CyneTra.ModelModule
{
    partial class frmFireflowImport
    {
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton optFeatureLayer;
        private System.Windows.Forms.RadioButton optTable;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbDemandFld;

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
            this.btnImport = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.optFeatureLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbDemandFld = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(285, 167);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(94, 29);
            this.btnImport.TabIndex = 2;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 15);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(124, 20);
            this.label7.TabIndex = 3;
            this.label7.Text = "Source data type:";
            // 
            // optFeatureLayer
            // 
            this.optFeatureLayer.AutoSize = true;
            this.optFeatureLayer.Location = new System.Drawing.Point(153, 13);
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
            this.optTable.Location = new System.Drawing.Point(289, 13);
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
            this.label9.Location = new System.Drawing.Point(6, 89);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(178, 20);
            this.label9.TabIndex = 21;
            this.label9.Text = "Junction/Hydrant ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIDField.FormattingEnabled = true;
            this.cmbIDField.Location = new System.Drawing.Point(209, 86);
            this.cmbIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(170, 28);
            this.cmbIDField.TabIndex = 22;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 53);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 20);
            this.label1.TabIndex = 23;
            this.label1.Text = "Datasource:";
            // 
            // cmbTable
            // 
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(209, 50);
            this.cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(170, 28);
            this.cmbTable.TabIndex = 24;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 20);
            this.label2.TabIndex = 25;
            this.label2.Text = "Fire flow demand field:";
            // 
            // cmbDemandFld
            // 
            this.cmbDemandFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDemandFld.FormattingEnabled = true;
            this.cmbDemandFld.Location = new System.Drawing.Point(209, 122);
            this.cmbDemandFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbDemandFld.Name = "cmbDemandFld";
            this.cmbDemandFld.Size = new System.Drawing.Size(170, 28);
            this.cmbDemandFld.TabIndex = 26;
            // 
            // frmFireflowImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 207);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbDemandFld);
            this.Controls.Add(this.cmbTable);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.optTable);
            this.Controls.Add(this.optFeatureLayer);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnImport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFireflowImport";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Fire Flow Demand";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
