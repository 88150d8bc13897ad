namespace CyneTra.AssetModule
{
    partial class frmAssetEditCOFLOF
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
            this.txtName = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.txtWieght = new DevExpress.XtraEditors.TextEdit();
            this.lblMaxDistance = new DevExpress.XtraEditors.LabelControl();
            this.lblField = new DevExpress.XtraEditors.LabelControl();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.lblType = new DevExpress.XtraEditors.LabelControl();
            this.lblLayer = new DevExpress.XtraEditors.LabelControl();
            this.txtMaxDistance = new DevExpress.XtraEditors.TextEdit();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            this.lblTimeStep = new DevExpress.XtraEditors.LabelControl();
            this.cmbFieldOutput = new System.Windows.Forms.ComboBox();
            this.lblWhereClause = new DevExpress.XtraEditors.LabelControl();
            this.txtWhereClause = new DevExpress.XtraEditors.TextEdit();
            this.cmbLayerIDFld = new System.Windows.Forms.ComboBox();
            this.lblIDField = new DevExpress.XtraEditors.LabelControl();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.cmbTableIDFld = new System.Windows.Forms.ComboBox();
            this.cmbFieldLayer = new System.Windows.Forms.ComboBox();
            this.cmbFieldTable = new System.Windows.Forms.ComboBox();
            this.cmbFieldInspection = new System.Windows.Forms.ComboBox();
            this.cmbFieldDDM = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWieght.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxDistance.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWhereClause.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(138, 10);
            this.txtName.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(148, 22);
            this.txtName.TabIndex = 0;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 15);
            this.labelControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(38, 16);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Name:";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(13, 44);
            this.labelControl2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(45, 16);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "Weight:";
            // 
            // txtWieght
            // 
            this.txtWieght.Location = new System.Drawing.Point(138, 40);
            this.txtWieght.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtWieght.Name = "txtWieght";
            this.txtWieght.Size = new System.Drawing.Size(57, 22);
            this.txtWieght.TabIndex = 3;
            // 
            // lblMaxDistance
            // 
            this.lblMaxDistance.Location = new System.Drawing.Point(13, 245);
            this.lblMaxDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblMaxDistance.Name = "lblMaxDistance";
            this.lblMaxDistance.Size = new System.Drawing.Size(83, 16);
            this.lblMaxDistance.TabIndex = 5;
            this.lblMaxDistance.Text = "Max. distance:";
            // 
            // lblField
            // 
            this.lblField.Location = new System.Drawing.Point(13, 183);
            this.lblField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblField.Name = "lblField";
            this.lblField.Size = new System.Drawing.Size(32, 16);
            this.lblField.TabIndex = 9;
            this.lblField.Text = "Field:";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(11, 276);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 36);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(211, 276);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 36);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cmbField
            // 
            this.cmbField.FormattingEnabled = true;
            this.cmbField.Location = new System.Drawing.Point(138, 177);
            this.cmbField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new System.Drawing.Size(148, 28);
            this.cmbField.TabIndex = 13;
            this.cmbField.SelectedIndexChanged += new System.EventHandler(this.cmbField_SelectedIndexChanged);
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(13, 74);
            this.lblType.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(33, 16);
            this.lblType.TabIndex = 14;
            this.lblType.Text = "Type:";
            // 
            // lblLayer
            // 
            this.lblLayer.Location = new System.Drawing.Point(13, 112);
            this.lblLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblLayer.Name = "lblLayer";
            this.lblLayer.Size = new System.Drawing.Size(36, 16);
            this.lblLayer.TabIndex = 16;
            this.lblLayer.Text = "Layer:";
            // 
            // txtMaxDistance
            // 
            this.txtMaxDistance.Location = new System.Drawing.Point(138, 241);
            this.txtMaxDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxDistance.Name = "txtMaxDistance";
            this.txtMaxDistance.Size = new System.Drawing.Size(57, 22);
            this.txtMaxDistance.TabIndex = 18;
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(138, 106);
            this.cmbLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(148, 28);
            this.cmbLayer.TabIndex = 19;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // cmbType
            // 
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new System.Drawing.Point(138, 70);
            this.cmbType.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(148, 28);
            this.cmbType.TabIndex = 20;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // cmbTime
            // 
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Location = new System.Drawing.Point(138, 276);
            this.cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(148, 28);
            this.cmbTime.TabIndex = 22;
            this.cmbTime.Visible = false;
            // 
            // lblTimeStep
            // 
            this.lblTimeStep.Location = new System.Drawing.Point(13, 282);
            this.lblTimeStep.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblTimeStep.Name = "lblTimeStep";
            this.lblTimeStep.Size = new System.Drawing.Size(62, 16);
            this.lblTimeStep.TabIndex = 21;
            this.lblTimeStep.Text = "Time step:";
            this.lblTimeStep.Visible = false;
            // 
            // cmbFieldOutput
            // 
            this.cmbFieldOutput.FormattingEnabled = true;
            this.cmbFieldOutput.Location = new System.Drawing.Point(138, 178);
            this.cmbFieldOutput.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbFieldOutput.Name = "cmbFieldOutput";
            this.cmbFieldOutput.Size = new System.Drawing.Size(148, 28);
            this.cmbFieldOutput.TabIndex = 23;
            this.cmbFieldOutput.SelectedIndexChanged += new System.EventHandler(this.cmbFieldOutput_SelectedIndexChanged);
            // 
            // lblWhereClause
            // 
            this.lblWhereClause.Location = new System.Drawing.Point(13, 212);
            this.lblWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblWhereClause.Name = "lblWhereClause";
            this.lblWhereClause.Size = new System.Drawing.Size(83, 16);
            this.lblWhereClause.TabIndex = 24;
            this.lblWhereClause.Text = "Where clause:";
            // 
            // txtWhereClause
            // 
            this.txtWhereClause.Location = new System.Drawing.Point(138, 211);
            this.txtWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtWhereClause.Name = "txtWhereClause";
            this.txtWhereClause.Size = new System.Drawing.Size(148, 22);
            this.txtWhereClause.TabIndex = 25;
            // 
            // cmbLayerIDFld
            // 
            this.cmbLayerIDFld.FormattingEnabled = true;
            this.cmbLayerIDFld.Location = new System.Drawing.Point(138, 142);
            this.cmbLayerIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayerIDFld.Name = "cmbLayerIDFld";
            this.cmbLayerIDFld.Size = new System.Drawing.Size(148, 28);
            this.cmbLayerIDFld.TabIndex = 27;
            // 
            // lblIDField
            // 
            this.lblIDField.Location = new System.Drawing.Point(13, 148);
            this.lblIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblIDField.Name = "lblIDField";
            this.lblIDField.Size = new System.Drawing.Size(80, 16);
            this.lblIDField.TabIndex = 26;
            this.lblIDField.Text = "Asset ID field:";
            // 
            // cmbTable
            // 
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(138, 106);
            this.cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(148, 28);
            this.cmbTable.TabIndex = 28;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // cmbTableIDFld
            // 
            this.cmbTableIDFld.FormattingEnabled = true;
            this.cmbTableIDFld.Location = new System.Drawing.Point(138, 142);
            this.cmbTableIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTableIDFld.Name = "cmbTableIDFld";
            this.cmbTableIDFld.Size = new System.Drawing.Size(148, 28);
            this.cmbTableIDFld.TabIndex = 29;
            this.cmbTableIDFld.SelectedIndexChanged += new System.EventHandler(this.cmbTableIDFld_SelectedIndexChanged);
            // 
            // cmbFieldLayer
            // 
            this.cmbFieldLayer.FormattingEnabled = true;
            this.cmbFieldLayer.Location = new System.Drawing.Point(138, 178);
            this.cmbFieldLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbFieldLayer.Name = "cmbFieldLayer";
            this.cmbFieldLayer.Size = new System.Drawing.Size(148, 28);
            this.cmbFieldLayer.TabIndex = 30;
            // 
            // cmbFieldTable
            // 
            this.cmbFieldTable.FormattingEnabled = true;
            this.cmbFieldTable.Location = new System.Drawing.Point(138, 177);
            this.cmbFieldTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbFieldTable.Name = "cmbFieldTable";
            this.cmbFieldTable.Size = new System.Drawing.Size(148, 28);
            this.cmbFieldTable.TabIndex = 31;
            // 
            // cmbFieldInspection
            // 
            this.cmbFieldInspection.FormattingEnabled = true;
            this.cmbFieldInspection.Location = new System.Drawing.Point(138, 178);
            this.cmbFieldInspection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbFieldInspection.Name = "cmbFieldInspection";
            this.cmbFieldInspection.Size = new System.Drawing.Size(148, 28);
            this.cmbFieldInspection.TabIndex = 32;
            // 
            // cmbFieldDDM
            // 
            this.cmbFieldDDM.FormattingEnabled = true;
            this.cmbFieldDDM.Location = new System.Drawing.Point(138, 178);
            this.cmbFieldDDM.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbFieldDDM.Name = "cmbFieldDDM";
            this.cmbFieldDDM.Size = new System.Drawing.Size(148, 28);
            this.cmbFieldDDM.TabIndex = 33;
            // 
            // frmAssetEditCOFLOF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 321);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cmbFieldInspection);
            this.Controls.Add(this.cmbFieldTable);
            this.Controls.Add(this.cmbFieldLayer);
            this.Controls.Add(this.cmbTableIDFld);
            this.Controls.Add(this.cmbLayerIDFld);
            this.Controls.Add(this.lblIDField);
            this.Controls.Add(this.txtWhereClause);
            this.Controls.Add(this.lblWhereClause);
            this.Controls.Add(this.lblTimeStep);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.txtMaxDistance);
            this.Controls.Add(this.lblLayer);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblField);
            this.Controls.Add(this.lblMaxDistance);
            this.Controls.Add(this.txtWieght);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.cmbFieldOutput);
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.cmbTable);
            this.Controls.Add(this.cmbFieldDDM);
            this.Controls.Add(this.cmbTime);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAssetEditCOFLOF";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit LOF/COF";
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWieght.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxDistance.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWhereClause.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.TextEdit txtName;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.TextEdit txtWieght;
        private DevExpress.XtraEditors.LabelControl lblMaxDistance;
        private DevExpress.XtraEditors.LabelControl lblField;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ComboBox cmbField;
        private DevExpress.XtraEditors.LabelControl lblType;
        private DevExpress.XtraEditors.LabelControl lblLayer;
        private DevExpress.XtraEditors.TextEdit txtMaxDistance;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.ComboBox cmbTime;
        private DevExpress.XtraEditors.LabelControl lblTimeStep;
        private System.Windows.Forms.ComboBox cmbFieldOutput;
        private DevExpress.XtraEditors.LabelControl lblWhereClause;
        private DevExpress.XtraEditors.TextEdit txtWhereClause;
        private System.Windows.Forms.ComboBox cmbLayerIDFld;
        private DevExpress.XtraEditors.LabelControl lblIDField;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.ComboBox cmbTableIDFld;
        private System.Windows.Forms.ComboBox cmbFieldLayer;
        private System.Windows.Forms.ComboBox cmbFieldTable;
        private System.Windows.Forms.ComboBox cmbFieldInspection;
        private System.Windows.Forms.ComboBox cmbFieldDDM;
    }
}
