namespace CyneTra.AssetModule
{
    partial class frmManholeImportSurveyData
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
            this.tab = new System.Windows.Forms.TabControl();
            this.tabInspection = new System.Windows.Forms.TabPage();
            this.btnInspectionClear = new System.Windows.Forms.Button();
            this.btnInspectionAutoMap = new System.Windows.Forms.Button();
            this.btnInspectionRemove = new System.Windows.Forms.Button();
            this.btnInspectionAdd = new System.Windows.Forms.Button();
            this.lstInspectionMapping = new System.Windows.Forms.ListView();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lstInspectionField = new System.Windows.Forms.ListBox();
            this.cmbTableInspection = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabCondition = new System.Windows.Forms.TabPage();
            this.btnConditionClear = new System.Windows.Forms.Button();
            this.btnConditionAutoMap = new System.Windows.Forms.Button();
            this.btnConditionRemove = new System.Windows.Forms.Button();
            this.btnConditionAdd = new System.Windows.Forms.Button();
            this.lstConditionMapping = new System.Windows.Forms.ListView();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lstConditionField = new System.Windows.Forms.ListBox();
            this.cmbTableCondition = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnImport = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.optFeatureLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.tab.SuspendLayout();
            this.tabInspection.SuspendLayout();
            this.tabCondition.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tabInspection);
            this.tab.Controls.Add(this.tabCondition);
            this.tab.Location = new System.Drawing.Point(3, 42);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(704, 360);
            this.tab.TabIndex = 1;
            // 
            // tabInspection
            // 
            this.tabInspection.Controls.Add(this.btnInspectionClear);
            this.tabInspection.Controls.Add(this.btnInspectionAutoMap);
            this.tabInspection.Controls.Add(this.btnInspectionRemove);
            this.tabInspection.Controls.Add(this.btnInspectionAdd);
            this.tabInspection.Controls.Add(this.lstInspectionMapping);
            this.tabInspection.Controls.Add(this.label3);
            this.tabInspection.Controls.Add(this.label2);
            this.tabInspection.Controls.Add(this.lstInspectionField);
            this.tabInspection.Controls.Add(this.cmbTableInspection);
            this.tabInspection.Controls.Add(this.label1);
            this.tabInspection.Location = new System.Drawing.Point(4, 29);
            this.tabInspection.Name = "tabInspection";
            this.tabInspection.Padding = new System.Windows.Forms.Padding(3);
            this.tabInspection.Size = new System.Drawing.Size(696, 327);
            this.tabInspection.TabIndex = 0;
            this.tabInspection.Text = "Inspections";
            this.tabInspection.UseVisualStyleBackColor = true;
            // 
            // btnInspectionClear
            // 
            this.btnInspectionClear.Location = new System.Drawing.Point(165, 188);
            this.btnInspectionClear.Name = "btnInspectionClear";
            this.btnInspectionClear.Size = new System.Drawing.Size(94, 29);
            this.btnInspectionClear.TabIndex = 35;
            this.btnInspectionClear.Text = "Clear";
            this.btnInspectionClear.UseVisualStyleBackColor = true;
            this.btnInspectionClear.Click += new System.EventHandler(this.btnInspectionClear_Click);
            // 
            // btnInspectionAutoMap
            // 
            this.btnInspectionAutoMap.Location = new System.Drawing.Point(165, 153);
            this.btnInspectionAutoMap.Name = "btnInspectionAutoMap";
            this.btnInspectionAutoMap.Size = new System.Drawing.Size(94, 29);
            this.btnInspectionAutoMap.TabIndex = 34;
            this.btnInspectionAutoMap.Text = "Auto Map";
            this.btnInspectionAutoMap.UseVisualStyleBackColor = true;
            this.btnInspectionAutoMap.Click += new System.EventHandler(this.btnInspectionAutoMap_Click);
            // 
            // btnInspectionRemove
            // 
            this.btnInspectionRemove.Location = new System.Drawing.Point(165, 118);
            this.btnInspectionRemove.Name = "btnInspectionRemove";
            this.btnInspectionRemove.Size = new System.Drawing.Size(94, 29);
            this.btnInspectionRemove.TabIndex = 33;
            this.btnInspectionRemove.Text = "Remove";
            this.btnInspectionRemove.UseVisualStyleBackColor = true;
            this.btnInspectionRemove.Click += new System.EventHandler(this.btnInspectionRemove_Click);
            // 
            // btnInspectionAdd
            // 
            this.btnInspectionAdd.Location = new System.Drawing.Point(165, 83);
            this.btnInspectionAdd.Name = "btnInspectionAdd";
            this.btnInspectionAdd.Size = new System.Drawing.Size(94, 29);
            this.btnInspectionAdd.TabIndex = 32;
            this.btnInspectionAdd.Text = "Add";
            this.btnInspectionAdd.UseVisualStyleBackColor = true;
            this.btnInspectionAdd.Click += new System.EventHandler(this.btnInspectionAdd_Click);
            // 
            // lstInspectionMapping
            // 
            this.lstInspectionMapping.Location = new System.Drawing.Point(262, 83);
            this.lstInspectionMapping.Name = "lstInspectionMapping";
            this.lstInspectionMapping.Size = new System.Drawing.Size(427, 224);
            this.lstInspectionMapping.TabIndex = 24;
            this.lstInspectionMapping.UseCompatibleStateImageBehavior = false;
            this.lstInspectionMapping.View = System.Windows.Forms.View.Details;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(262, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 20);
            this.label3.TabIndex = 23;
            this.label3.Text = "Field mapping:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(131, 20);
            this.label2.TabIndex = 22;
            this.label2.Text = "Source data fields:";
            // 
            // lstInspectionField
            // 
            this.lstInspectionField.FormattingEnabled = true;
            this.lstInspectionField.ItemHeight = 20;
            this.lstInspectionField.Location = new System.Drawing.Point(9, 83);
            this.lstInspectionField.Name = "lstInspectionField";
            this.lstInspectionField.Size = new System.Drawing.Size(150, 224);
            this.lstInspectionField.TabIndex = 21;
            // 
            // cmbTableInspection
            // 
            this.cmbTableInspection.FormattingEnabled = true;
            this.cmbTableInspection.Location = new System.Drawing.Point(262, 13);
            this.cmbTableInspection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableInspection.Name = "cmbTableInspection";
            this.cmbTableInspection.Size = new System.Drawing.Size(148, 28);
            this.cmbTableInspection.TabIndex = 20;
            this.cmbTableInspection.SelectedIndexChanged += new System.EventHandler(this.cmbTableInspection_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(157, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Inspection datasource:";
            // 
            // tabCondition
            // 
            this.tabCondition.Controls.Add(this.btnConditionClear);
            this.tabCondition.Controls.Add(this.btnConditionAutoMap);
            this.tabCondition.Controls.Add(this.btnConditionRemove);
            this.tabCondition.Controls.Add(this.btnConditionAdd);
            this.tabCondition.Controls.Add(this.lstConditionMapping);
            this.tabCondition.Controls.Add(this.label4);
            this.tabCondition.Controls.Add(this.label5);
            this.tabCondition.Controls.Add(this.lstConditionField);
            this.tabCondition.Controls.Add(this.cmbTableCondition);
            this.tabCondition.Controls.Add(this.label6);
            this.tabCondition.Location = new System.Drawing.Point(4, 29);
            this.tabCondition.Name = "tabCondition";
            this.tabCondition.Padding = new System.Windows.Forms.Padding(3);
            this.tabCondition.Size = new System.Drawing.Size(696, 327);
            this.tabCondition.TabIndex = 1;
            this.tabCondition.Text = "Conditions";
            this.tabCondition.UseVisualStyleBackColor = true;
            // 
            // btnConditionClear
            // 
            this.btnConditionClear.Location = new System.Drawing.Point(173, 190);
            this.btnConditionClear.Name = "btnConditionClear";
            this.btnConditionClear.Size = new System.Drawing.Size(94, 29);
            this.btnConditionClear.TabIndex = 45;
            this.btnConditionClear.Text = "Clear";
            this.btnConditionClear.UseVisualStyleBackColor = true;
            this.btnConditionClear.Click += new System.EventHandler(this.btnConditionClear_Click);
            // 
            // btnConditionAutoMap
            // 
            this.btnConditionAutoMap.Location = new System.Drawing.Point(173, 155);
            this.btnConditionAutoMap.Name = "btnConditionAutoMap";
            this.btnConditionAutoMap.Size = new System.Drawing.Size(94, 29);
            this.btnConditionAutoMap.TabIndex = 44;
            this.btnConditionAutoMap.Text = "Auto Map";
            this.btnConditionAutoMap.UseVisualStyleBackColor = true;
            this.btnConditionAutoMap.Click += new System.EventHandler(this.btnConditionAutoMap_Click);
            // 
            // btnConditionRemove
            // 
            this.btnConditionRemove.Location = new System.Drawing.Point(173, 120);
            this.btnConditionRemove.Name = "btnConditionRemove";
            this.btnConditionRemove.Size = new System.Drawing.Size(94, 29);
            this.btnConditionRemove.TabIndex = 43;
            this.btnConditionRemove.Text = "Remove >";
            this.btnConditionRemove.UseVisualStyleBackColor = true;
            this.btnConditionRemove.Click += new System.EventHandler(this.btnConditionRemove_Click);
            // 
            // btnConditionAdd
            // 
            this.btnConditionAdd.Location = new System.Drawing.Point(173, 85);
            this.btnConditionAdd.Name = "btnConditionAdd";
            this.btnConditionAdd.Size = new System.Drawing.Size(94, 29);
            this.btnConditionAdd.TabIndex = 42;
            this.btnConditionAdd.Text = "Add >";
            this.btnConditionAdd.UseVisualStyleBackColor = true;
            this.btnConditionAdd.Click += new System.EventHandler(this.btnConditionAdd_Click);
            // 
            // lstConditionMapping
            // 
            this.lstConditionMapping.Location = new System.Drawing.Point(270, 85);
            this.lstConditionMapping.Name = "lstConditionMapping";
            this.lstConditionMapping.Size = new System.Drawing.Size(419, 220);
            this.lstConditionMapping.TabIndex = 41;
            this.lstConditionMapping.UseCompatibleStateImageBehavior = false;
            this.lstConditionMapping.View = System.Windows.Forms.View.Details;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(270, 60);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(108, 20);
            this.label4.TabIndex = 40;
            this.label4.Text = "Field mapping:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 59);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(131, 20);
            this.label5.TabIndex = 39;
            this.label5.Text = "Source data fields:";
            // 
            // lstConditionField
            // 
            this.lstConditionField.FormattingEnabled = true;
            this.lstConditionField.ItemHeight = 20;
            this.lstConditionField.Location = new System.Drawing.Point(17, 85);
            this.lstConditionField.Name = "lstConditionField";
            this.lstConditionField.Size = new System.Drawing.Size(150, 224);
            this.lstConditionField.TabIndex = 38;
            // 
            // cmbTableCondition
            // 
            this.cmbTableCondition.FormattingEnabled = true;
            this.cmbTableCondition.Location = new System.Drawing.Point(270, 15);
            this.cmbTableCondition.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableCondition.Name = "cmbTableCondition";
            this.cmbTableCondition.Size = new System.Drawing.Size(148, 28);
            this.cmbTableCondition.TabIndex = 37;
            this.cmbTableCondition.SelectedIndexChanged += new System.EventHandler(this.cmbTableCondition_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(154, 20);
            this.label6.TabIndex = 36;
            this.label6.Text = "Condition datasource:";
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(609, 408);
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
            this.label7.Location = new System.Drawing.Point(16, 15);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(122, 20);
            this.label7.TabIndex = 3;
            this.label7.Text = "Survey data type:";
            // 
            // optFeatureLayer
            // 
            this.optFeatureLayer.AutoSize = true;
            this.optFeatureLayer.Location = new System.Drawing.Point(182, 13);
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
            this.optTable.Location = new System.Drawing.Point(359, 13);
            this.optTable.Name = "optTable";
            this.optTable.Size = new System.Drawing.Size(65, 24);
            this.optTable.TabIndex = 5;
            this.optTable.TabStop = true;
            this.optTable.Text = "Table";
            this.optTable.UseVisualStyleBackColor = true;
            this.optTable.CheckedChanged += new System.EventHandler(this.optTable_CheckedChanged);
            // 
            // frmImportSurveyData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 444);
            this.Controls.Add(this.optTable);
            this.Controls.Add(this.optFeatureLayer);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.tab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImportSurveyData";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Survey Data";
            this.tab.ResumeLayout(false);
            this.tabInspection.ResumeLayout(false);
            this.tabInspection.PerformLayout();
            this.tabCondition.ResumeLayout(false);
            this.tabCondition.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage tabInspection;
        private System.Windows.Forms.ComboBox cmbTableInspection;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabPage tabCondition;
        private System.Windows.Forms.ListView lstInspectionMapping;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox lstInspectionField;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnInspectionClear;
        private System.Windows.Forms.Button btnInspectionAutoMap;
        private System.Windows.Forms.Button btnInspectionRemove;
        private System.Windows.Forms.Button btnInspectionAdd;
        private System.Windows.Forms.Button btnConditionClear;
        private System.Windows.Forms.Button btnConditionAutoMap;
        private System.Windows.Forms.Button btnConditionRemove;
        private System.Windows.Forms.Button btnConditionAdd;
        private System.Windows.Forms.ListView lstConditionMapping;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox lstConditionField;
        private System.Windows.Forms.ComboBox cmbTableCondition;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton optFeatureLayer;
        private System.Windows.Forms.RadioButton optTable;
    }
}
