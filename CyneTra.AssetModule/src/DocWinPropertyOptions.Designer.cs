namespace CyneTra.AssetModule
{
    partial class DocWinPropertyOptions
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocWinPropertyOptions));
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageDataVisibility = new System.Windows.Forms.TabPage();
            this.cmbDemandCats = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.chkSurge = new System.Windows.Forms.CheckBox();
            this.chkMSX = new System.Windows.Forms.CheckBox();
            this.chkQuality = new System.Windows.Forms.CheckBox();
            this.chkSummary = new System.Windows.Forms.CheckBox();
            this.chkOutput = new System.Windows.Forms.CheckBox();
            this.chkResilence = new System.Windows.Forms.CheckBox();
            this.chkSystemSafety = new System.Windows.Forms.CheckBox();
            this.chkHydraulic = new System.Windows.Forms.CheckBox();
            this.chkGeometry = new System.Windows.Forms.CheckBox();
            this.tabPageInformation = new System.Windows.Forms.TabPage();
            this.groupInformation = new System.Windows.Forms.GroupBox();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnImport = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuImportDBF = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImportGIS = new System.Windows.Forms.ToolStripMenuItem();
            this.btnTable = new System.Windows.Forms.ToolStripButton();
            this.chkInformationTable = new System.Windows.Forms.CheckBox();
            this.tabPageIsolation = new System.Windows.Forms.TabPage();
            this.txtDistance = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbCustomer = new System.Windows.Forms.ComboBox();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPageMeterAssignment = new System.Windows.Forms.TabPage();
            this.cmbMeterPipeIDFld = new System.Windows.Forms.ComboBox();
            this.lblPipeIDFld = new System.Windows.Forms.Label();
            this.cmbMeterJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.lblDemandJunctionIDFld = new System.Windows.Forms.Label();
            this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
            this.lblDataLayer = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPageDataVisibility.SuspendLayout();
            this.tabPageInformation.SuspendLayout();
            this.groupInformation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageIsolation.SuspendLayout();
            this.tabPageMeterAssignment.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(18, 393);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(431, 393);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageDataVisibility);
            this.tabControl1.Controls.Add(this.tabPageInformation);
            this.tabControl1.Controls.Add(this.tabPageIsolation);
            this.tabControl1.Controls.Add(this.tabPageMeterAssignment);
            this.tabControl1.Location = new System.Drawing.Point(14, 17);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(521, 368);
            this.tabControl1.TabIndex = 42;
            // 
            // tabPageDataVisibility
            // 
            this.tabPageDataVisibility.Controls.Add(this.cmbDemandCats);
            this.tabPageDataVisibility.Controls.Add(this.label4);
            this.tabPageDataVisibility.Controls.Add(this.chkSurge);
            this.tabPageDataVisibility.Controls.Add(this.chkMSX);
            this.tabPageDataVisibility.Controls.Add(this.chkQuality);
            this.tabPageDataVisibility.Controls.Add(this.chkSummary);
            this.tabPageDataVisibility.Controls.Add(this.chkOutput);
            this.tabPageDataVisibility.Controls.Add(this.chkResilence);
            this.tabPageDataVisibility.Controls.Add(this.chkSystemSafety);
            this.tabPageDataVisibility.Controls.Add(this.chkHydraulic);
            this.tabPageDataVisibility.Controls.Add(this.chkGeometry);
            this.tabPageDataVisibility.Location = new System.Drawing.Point(4, 29);
            this.tabPageDataVisibility.Name = "tabPageDataVisibility";
            this.tabPageDataVisibility.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDataVisibility.Size = new System.Drawing.Size(513, 335);
            this.tabPageDataVisibility.TabIndex = 2;
            this.tabPageDataVisibility.Text = "Data Visibility";
            this.tabPageDataVisibility.UseVisualStyleBackColor = true;
            // 
            // cmbDemandCats
            // 
            this.cmbDemandCats.FormattingEnabled = true;
            this.cmbDemandCats.Location = new System.Drawing.Point(205, 284);
            this.cmbDemandCats.Name = "cmbDemandCats";
            this.cmbDemandCats.Size = new System.Drawing.Size(77, 28);
            this.cmbDemandCats.TabIndex = 19;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(27, 287);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(142, 20);
            this.label4.TabIndex = 18;
            this.label4.Text = "Demand categories:";
            // 
            // chkSurge
            // 
            this.chkSurge.AutoSize = true;
            this.chkSurge.Location = new System.Drawing.Point(27, 255);
            this.chkSurge.Name = "chkSurge";
            this.chkSurge.Size = new System.Drawing.Size(69, 24);
            this.chkSurge.TabIndex = 17;
            this.chkSurge.Text = "Surge";
            this.chkSurge.UseVisualStyleBackColor = true;
            // 
            // chkMSX
            // 
            this.chkMSX.AutoSize = true;
            this.chkMSX.Location = new System.Drawing.Point(27, 227);
            this.chkMSX.Name = "chkMSX";
            this.chkMSX.Size = new System.Drawing.Size(61, 24);
            this.chkMSX.TabIndex = 16;
            this.chkMSX.Text = "MSX";
            this.chkMSX.UseVisualStyleBackColor = true;
            // 
            // chkQuality
            // 
            this.chkQuality.AutoSize = true;
            this.chkQuality.Location = new System.Drawing.Point(27, 79);
            this.chkQuality.Name = "chkQuality";
            this.chkQuality.Size = new System.Drawing.Size(119, 24);
            this.chkQuality.TabIndex = 15;
            this.chkQuality.Text = "Water quality";
            this.chkQuality.UseVisualStyleBackColor = true;
            // 
            // chkSummary
            // 
            this.chkSummary.AutoSize = true;
            this.chkSummary.Location = new System.Drawing.Point(27, 197);
            this.chkSummary.Name = "chkSummary";
            this.chkSummary.Size = new System.Drawing.Size(139, 24);
            this.chkSummary.TabIndex = 14;
            this.chkSummary.Text = "Summary results";
            this.chkSummary.UseVisualStyleBackColor = true;
            // 
            // chkOutput
            // 
            this.chkOutput.AutoSize = true;
            this.chkOutput.Location = new System.Drawing.Point(27, 167);
            this.chkOutput.Name = "chkOutput";
            this.chkOutput.Size = new System.Drawing.Size(123, 24);
            this.chkOutput.TabIndex = 13;
            this.chkOutput.Text = "Output results";
            this.chkOutput.UseVisualStyleBackColor = true;
            // 
            // chkResilence
            // 
            this.chkResilence.AutoSize = true;
            this.chkResilence.Location = new System.Drawing.Point(27, 137);
            this.chkResilence.Name = "chkResilence";
            this.chkResilence.Size = new System.Drawing.Size(149, 24);
            this.chkResilence.TabIndex = 12;
            this.chkResilence.Text = "Resilience metrics";
            this.chkResilence.UseVisualStyleBackColor = true;
            // 
            // chkSystemSafety
            // 
            this.chkSystemSafety.AutoSize = true;
            this.chkSystemSafety.Location = new System.Drawing.Point(27, 107);
            this.chkSystemSafety.Name = "chkSystemSafety";
            this.chkSystemSafety.Size = new System.Drawing.Size(121, 24);
            this.chkSystemSafety.TabIndex = 11;
            this.chkSystemSafety.Text = "System safety";
            this.chkSystemSafety.UseVisualStyleBackColor = true;
            // 
            // chkHydraulic
            // 
            this.chkHydraulic.AutoSize = true;
            this.chkHydraulic.Location = new System.Drawing.Point(27, 49);
            this.chkHydraulic.Name = "chkHydraulic";
            this.chkHydraulic.Size = new System.Drawing.Size(94, 24);
            this.chkHydraulic.TabIndex = 10;
            this.chkHydraulic.Text = "Hydraulic";
            this.chkHydraulic.UseVisualStyleBackColor = true;
            // 
            // chkGeometry
            // 
            this.chkGeometry.AutoSize = true;
            this.chkGeometry.Location = new System.Drawing.Point(27, 19);
            this.chkGeometry.Name = "chkGeometry";
            this.chkGeometry.Size = new System.Drawing.Size(96, 24);
            this.chkGeometry.TabIndex = 9;
            this.chkGeometry.Text = "Geometry";
            this.chkGeometry.UseVisualStyleBackColor = true;
            // 
            // tabPageInformation
            // 
            this.tabPageInformation.Controls.Add(this.groupInformation);
            this.tabPageInformation.Controls.Add(this.chkInformationTable);
            this.tabPageInformation.Location = new System.Drawing.Point(4, 29);
            this.tabPageInformation.Name = "tabPageInformation";
            this.tabPageInformation.Size = new System.Drawing.Size(513, 335);
            this.tabPageInformation.TabIndex = 3;
            this.tabPageInformation.Text = "Information";
            this.tabPageInformation.UseVisualStyleBackColor = true;
            // 
            // groupInformation
            // 
            this.groupInformation.Controls.Add(this.gridControl1);
            this.groupInformation.Controls.Add(this.toolStrip1);
            this.groupInformation.Location = new System.Drawing.Point(19, 45);
            this.groupInformation.Name = "groupInformation";
            this.groupInformation.Padding = new System.Windows.Forms.Padding(5);
            this.groupInformation.Size = new System.Drawing.Size(479, 253);
            this.groupInformation.TabIndex = 11;
            this.groupInformation.TabStop = false;
            this.groupInformation.Text = "Information Fields";
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridControl1.Location = new System.Drawing.Point(5, 53);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Margin = new System.Windows.Forms.Padding(4);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(469, 195);
            this.gridControl1.TabIndex = 28;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 431;
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.cmbAssetType,
            this.toolStripSeparator2,
            this.btnAdd,
            this.btnDelete,
            this.btnImport,
            this.btnTable});
            this.toolStrip1.Location = new System.Drawing.Point(5, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(469, 28);
            this.toolStrip1.TabIndex = 27;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(82, 25);
            this.toolStripLabel1.Text = "Asset Type:";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(100, 28);
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparator2.Visible = false;
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 25);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnImport
            // 
            this.btnImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuImportDBF,
            this.mnuImportGIS});
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(93, 25);
            this.btnImport.Text = "Import";
            this.btnImport.ButtonClick += new System.EventHandler(this.btnImport_Click);
            // 
            // mnuImportDBF
            // 
            this.mnuImportDBF.Name = "mnuImportDBF";
            this.mnuImportDBF.Size = new System.Drawing.Size(224, 26);
            this.mnuImportDBF.Text = "Import from DBF";
            this.mnuImportDBF.Click += new System.EventHandler(this.mnuImportDBF_Click);
            // 
            // mnuImportGIS
            // 
            this.mnuImportGIS.Name = "mnuImportGIS";
            this.mnuImportGIS.Size = new System.Drawing.Size(224, 26);
            this.mnuImportGIS.Text = "Import from GIS";
            this.mnuImportGIS.Click += new System.EventHandler(this.mnuImportGIS_Click);
            // 
            // btnTable
            // 
            this.btnTable.Image = ((System.Drawing.Image)(resources.GetObject("btnTable.Image")));
            this.btnTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTable.Name = "btnTable";
            this.btnTable.Size = new System.Drawing.Size(68, 25);
            this.btnTable.Text = "Table";
            this.btnTable.Click += new System.EventHandler(this.btnTable_Click);
            // 
            // chkInformationTable
            // 
            this.chkInformationTable.AutoSize = true;
            this.chkInformationTable.Location = new System.Drawing.Point(19, 15);
            this.chkInformationTable.Name = "chkInformationTable";
            this.chkInformationTable.Size = new System.Drawing.Size(196, 24);
            this.chkInformationTable.TabIndex = 10;
            this.chkInformationTable.Text = "Enable information table";
            this.chkInformationTable.UseVisualStyleBackColor = true;
            this.chkInformationTable.CheckedChanged += new System.EventHandler(this.chkInformationTable_CheckedChanged);
            // 
            // tabPageIsolation
            // 
            this.tabPageIsolation.Controls.Add(this.txtDistance);
            this.tabPageIsolation.Controls.Add(this.label3);
            this.tabPageIsolation.Controls.Add(this.cmbCustomer);
            this.tabPageIsolation.Controls.Add(this.cmbSystemValve);
            this.tabPageIsolation.Controls.Add(this.label2);
            this.tabPageIsolation.Controls.Add(this.label1);
            this.tabPageIsolation.Location = new System.Drawing.Point(4, 29);
            this.tabPageIsolation.Name = "tabPageIsolation";
            this.tabPageIsolation.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageIsolation.Size = new System.Drawing.Size(513, 335);
            this.tabPageIsolation.TabIndex = 0;
            this.tabPageIsolation.Text = "Isolation";
            this.tabPageIsolation.UseVisualStyleBackColor = true;
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(200, 97);
            this.txtDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(166, 27);
            this.txtDistance.TabIndex = 47;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 101);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(115, 20);
            this.label3.TabIndex = 46;
            this.label3.Text = "Search distance:";
            // 
            // cmbCustomer
            // 
            this.cmbCustomer.FormattingEnabled = true;
            this.cmbCustomer.Location = new System.Drawing.Point(200, 55);
            this.cmbCustomer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCustomer.Name = "cmbCustomer";
            this.cmbCustomer.Size = new System.Drawing.Size(166, 28);
            this.cmbCustomer.TabIndex = 45;
            // 
            // cmbSystemValve
            // 
            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(200, 16);
            this.cmbSystemValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(166, 28);
            this.cmbSystemValve.TabIndex = 44;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(170, 20);
            this.label2.TabIndex = 43;
            this.label2.Text = "Affected customer layer:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(143, 20);
            this.label1.TabIndex = 42;
            this.label1.Text = "Isolation valve layer:";
            // 
            // tabPageMeterAssignment
            // 
            this.tabPageMeterAssignment.Controls.Add(this.cmbMeterPipeIDFld);
            this.tabPageMeterAssignment.Controls.Add(this.lblPipeIDFld);
            this.tabPageMeterAssignment.Controls.Add(this.cmbMeterJunctionIDFld);
            this.tabPageMeterAssignment.Controls.Add(this.lblDemandJunctionIDFld);
            this.tabPageMeterAssignment.Controls.Add(this.cmbMeterLayer);
            this.tabPageMeterAssignment.Controls.Add(this.lblDataLayer);
            this.tabPageMeterAssignment.Location = new System.Drawing.Point(4, 29);
            this.tabPageMeterAssignment.Name = "tabPageMeterAssignment";
            this.tabPageMeterAssignment.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMeterAssignment.Size = new System.Drawing.Size(513, 335);
            this.tabPageMeterAssignment.TabIndex = 1;
            this.tabPageMeterAssignment.Text = "Meter Assignment";
            this.tabPageMeterAssignment.UseVisualStyleBackColor = true;
            // 
            // cmbMeterPipeIDFld
            // 
            this.cmbMeterPipeIDFld.FormattingEnabled = true;
            this.cmbMeterPipeIDFld.Location = new System.Drawing.Point(155, 85);
            this.cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
            this.cmbMeterPipeIDFld.Size = new System.Drawing.Size(211, 28);
            this.cmbMeterPipeIDFld.TabIndex = 36;
            // 
            // lblPipeIDFld
            // 
            this.lblPipeIDFld.AutoSize = true;
            this.lblPipeIDFld.Location = new System.Drawing.Point(10, 88);
            this.lblPipeIDFld.Name = "lblPipeIDFld";
            this.lblPipeIDFld.Size = new System.Drawing.Size(94, 20);
            this.lblPipeIDFld.TabIndex = 35;
            this.lblPipeIDFld.Text = "Pipe ID field:";
            // 
            // cmbMeterJunctionIDFld
            // 
            this.cmbMeterJunctionIDFld.FormattingEnabled = true;
            this.cmbMeterJunctionIDFld.Location = new System.Drawing.Point(154, 48);
            this.cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
            this.cmbMeterJunctionIDFld.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterJunctionIDFld.TabIndex = 34;
            // 
            // lblDemandJunctionIDFld
            // 
            this.lblDemandJunctionIDFld.AutoSize = true;
            this.lblDemandJunctionIDFld.Location = new System.Drawing.Point(10, 51);
            this.lblDemandJunctionIDFld.Name = "lblDemandJunctionIDFld";
            this.lblDemandJunctionIDFld.Size = new System.Drawing.Size(119, 20);
            this.lblDemandJunctionIDFld.TabIndex = 33;
            this.lblDemandJunctionIDFld.Text = "Junction ID field:";
            // 
            // cmbMeterLayer
            // 
            this.cmbMeterLayer.FormattingEnabled = true;
            this.cmbMeterLayer.Location = new System.Drawing.Point(154, 14);
            this.cmbMeterLayer.Name = "cmbMeterLayer";
            this.cmbMeterLayer.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterLayer.TabIndex = 32;
            this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
            // 
            // lblDataLayer
            // 
            this.lblDataLayer.AutoSize = true;
            this.lblDataLayer.Location = new System.Drawing.Point(10, 17);
            this.lblDataLayer.Name = "lblDataLayer";
            this.lblDataLayer.Size = new System.Drawing.Size(87, 20);
            this.lblDataLayer.TabIndex = 31;
            this.lblDataLayer.Text = "Meter layer:";
            // 
            // DocWinPropertyOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 446);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DocWinPropertyOptions";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.tabControl1.ResumeLayout(false);
            this.tabPageDataVisibility.ResumeLayout(false);
            this.tabPageDataVisibility.PerformLayout();
            this.tabPageInformation.ResumeLayout(false);
            this.tabPageInformation.PerformLayout();
            this.groupInformation.ResumeLayout(false);
            this.groupInformation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageIsolation.ResumeLayout(false);
            this.tabPageIsolation.PerformLayout();
            this.tabPageMeterAssignment.ResumeLayout(false);
            this.tabPageMeterAssignment.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageIsolation;
        private System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbCustomer;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabPage tabPageMeterAssignment;
        private System.Windows.Forms.ComboBox cmbMeterPipeIDFld;
        private System.Windows.Forms.Label lblPipeIDFld;
        private System.Windows.Forms.ComboBox cmbMeterJunctionIDFld;
        private System.Windows.Forms.Label lblDemandJunctionIDFld;
        private System.Windows.Forms.ComboBox cmbMeterLayer;
        private System.Windows.Forms.Label lblDataLayer;
        private System.Windows.Forms.TabPage tabPageDataVisibility;
        private System.Windows.Forms.TabPage tabPageInformation;
        private System.Windows.Forms.CheckBox chkSurge;
        private System.Windows.Forms.CheckBox chkMSX;
        private System.Windows.Forms.CheckBox chkQuality;
        private System.Windows.Forms.CheckBox chkSummary;
        private System.Windows.Forms.CheckBox chkOutput;
        private System.Windows.Forms.CheckBox chkResilence;
        private System.Windows.Forms.CheckBox chkSystemSafety;
        private System.Windows.Forms.CheckBox chkHydraulic;
        private System.Windows.Forms.CheckBox chkGeometry;
        private System.Windows.Forms.CheckBox chkInformationTable;
        private System.Windows.Forms.GroupBox groupInformation;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox cmbAssetType;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnTable;
        private System.Windows.Forms.ComboBox cmbDemandCats;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripSplitButton btnImport;
        private System.Windows.Forms.ToolStripMenuItem mnuImportDBF;
        private System.Windows.Forms.ToolStripMenuItem mnuImportGIS;
    }
}
