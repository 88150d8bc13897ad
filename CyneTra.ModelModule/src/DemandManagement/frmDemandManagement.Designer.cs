namespace CyneTra.ModelModule.DemandManagement
{
    partial class frmDemandManagement
    {
        /// <summary>
        ///  Required designer variable.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDemandManagement));
            this.wizardControl1 = new DevExpress.XtraWizard.WizardControl();
            this.btnDemandOptions = new System.Windows.Forms.Button();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cmbDemandAreaJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.lblServiceJunctionIDFld = new System.Windows.Forms.Label();
            this.cmbDemandAreaLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.chkApplyPipeSelection = new System.Windows.Forms.CheckBox();
            this.chkApplyJunctionSelection = new System.Windows.Forms.CheckBox();
            this.panelDemandLayer = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnPipeClear = new System.Windows.Forms.Button();
            this.btnJunctionClear = new System.Windows.Forms.Button();
            this.btnDrawMeterPipe = new System.Windows.Forms.Button();
            this.btnDrawMeterJunction = new System.Windows.Forms.Button();
            this.cmbParcelUsageTypeFld = new System.Windows.Forms.ComboBox();
            this.cmbParcelDemandFld = new System.Windows.Forms.ComboBox();
            this.cmbMeterPipeIDFld = new System.Windows.Forms.ComboBox();
            this.lblPipeIDFld = new System.Windows.Forms.Label();
            this.cmbMeterUsageTypeFld = new System.Windows.Forms.ComboBox();
            this.lblUsageTypeFld = new System.Windows.Forms.Label();
            this.cmbMeterJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.lblDemandJunctionIDFld = new System.Windows.Forms.Label();
            this.cmbMeterDemandFld = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblDataLayer = new System.Windows.Forms.Label();
            this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
            this.cmbParcelJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.cmbParcelLayer = new System.Windows.Forms.ComboBox();
            this.panelAllocateMethod = new System.Windows.Forms.Panel();
            this.frmDemandAssignment = new System.Windows.Forms.GroupBox();
            this.btnClearDemand = new System.Windows.Forms.Button();
            this.cmbAssignMethod = new System.Windows.Forms.ComboBox();
            this.lblAllocateMethod = new System.Windows.Forms.Label();
            this.cmbAllocateMethod = new System.Windows.Forms.ComboBox();
            this.lblAssignMethod = new System.Windows.Forms.Label();
            this.frmDatasource = new System.Windows.Forms.GroupBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.optLanduse = new System.Windows.Forms.RadioButton();
            this.optMeter = new System.Windows.Forms.RadioButton();
            this.wizardPageDemandCategory = new DevExpress.XtraWizard.WizardPage();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewDemandCategory = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTotalDemand = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panelDemandLayer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelAllocateMethod.SuspendLayout();
            this.frmDemandAssignment.SuspendLayout();
            this.frmDatasource.SuspendLayout();
            this.wizardPageDemandCategory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDemandCategory)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.completionWizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl1
            // 
            this.wizardControl1.Controls.Add(this.btnDemandOptions);
            this.wizardControl1.Controls.Add(this.welcomeWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageDemandCategory);
            this.wizardControl1.Controls.Add(this.completionWizardPage1);
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("wizardControl1.ImageOptions.Image")));
            this.wizardControl1.ImageOptions.Layout = System.Windows.Forms.ImageLayout.None;
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageDemandCategory,
            this.completionWizardPage1});
            this.wizardControl1.Size = new System.Drawing.Size(1103, 655);
            this.wizardControl1.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizardControl1_SelectedPageChanging);
            this.wizardControl1.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizardControl1_FinishClick);
            // 
            // btnDemandOptions
            // 
            this.btnDemandOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDemandOptions.Location = new System.Drawing.Point(12, 617);
            this.btnDemandOptions.Name = "btnDemandOptions";
            this.btnDemandOptions.Size = new System.Drawing.Size(94, 29);
            this.btnDemandOptions.TabIndex = 9;
            this.btnDemandOptions.Text = "Options ...";
            this.btnDemandOptions.UseVisualStyleBackColor = true;
            this.btnDemandOptions.Click += new System.EventHandler(this.btnDemandOptions_Click);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.panel1);
            this.welcomeWizardPage1.Controls.Add(this.panelDemandLayer);
            this.welcomeWizardPage1.Controls.Add(this.panelAllocateMethod);
            this.welcomeWizardPage1.Controls.Add(this.frmDatasource);
            this.welcomeWizardPage1.IntroductionText = "Please select a datasource for demand management:";
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Padding = new System.Windows.Forms.Padding(20, 20, 20, 25);
            this.welcomeWizardPage1.Size = new System.Drawing.Size(878, 491);
            this.welcomeWizardPage1.Text = "Welcome to Demand Builder wizard";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(221, 305);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panel1.Size = new System.Drawing.Size(637, 161);
            this.panel1.TabIndex = 18;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cmbDemandAreaJunctionIDFld);
            this.groupBox3.Controls.Add(this.lblServiceJunctionIDFld);
            this.groupBox3.Controls.Add(this.cmbDemandAreaLayer);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(10, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(617, 94);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Service area";
            // 
            // cmbDemandAreaJunctionIDFld
            // 
            this.cmbDemandAreaJunctionIDFld.FormattingEnabled = true;
            this.cmbDemandAreaJunctionIDFld.Location = new System.Drawing.Point(163, 54);
            this.cmbDemandAreaJunctionIDFld.Name = "cmbDemandAreaJunctionIDFld";
            this.cmbDemandAreaJunctionIDFld.Size = new System.Drawing.Size(125, 28);
            this.cmbDemandAreaJunctionIDFld.TabIndex = 19;
            // 
            // lblServiceJunctionIDFld
            // 
            this.lblServiceJunctionIDFld.AutoSize = true;
            this.lblServiceJunctionIDFld.Location = new System.Drawing.Point(17, 57);
            this.lblServiceJunctionIDFld.Name = "lblServiceJunctionIDFld";
            this.lblServiceJunctionIDFld.Size = new System.Drawing.Size(119, 20);
            this.lblServiceJunctionIDFld.TabIndex = 18;
            this.lblServiceJunctionIDFld.Text = "Junction ID field:";
            // 
            // cmbDemandAreaLayer
            // 
            this.cmbDemandAreaLayer.FormattingEnabled = true;
            this.cmbDemandAreaLayer.Location = new System.Drawing.Point(163, 20);
            this.cmbDemandAreaLayer.Name = "cmbDemandAreaLayer";
            this.cmbDemandAreaLayer.Size = new System.Drawing.Size(435, 28);
            this.cmbDemandAreaLayer.TabIndex = 17;
            this.cmbDemandAreaLayer.SelectedIndexChanged += new System.EventHandler(this.cmbDemandAreaLayer_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 20);
            this.label1.TabIndex = 16;
            this.label1.Text = "Service area layer:";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkApplyPipeSelection);
            this.panel3.Controls.Add(this.chkApplyJunctionSelection);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(10, 94);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(617, 67);
            this.panel3.TabIndex = 1;
            // 
            // chkApplyPipeSelection
            // 
            this.chkApplyPipeSelection.AutoSize = true;
            this.chkApplyPipeSelection.Location = new System.Drawing.Point(19, 36);
            this.chkApplyPipeSelection.Name = "chkApplyPipeSelection";
            this.chkApplyPipeSelection.Size = new System.Drawing.Size(219, 24);
            this.chkApplyPipeSelection.TabIndex = 1;
            this.chkApplyPipeSelection.Text = "Apply to selected pipes only";
            this.chkApplyPipeSelection.UseVisualStyleBackColor = true;
            // 
            // chkApplyJunctionSelection
            // 
            this.chkApplyJunctionSelection.AutoSize = true;
            this.chkApplyJunctionSelection.Location = new System.Drawing.Point(19, 6);
            this.chkApplyJunctionSelection.Name = "chkApplyJunctionSelection";
            this.chkApplyJunctionSelection.Size = new System.Drawing.Size(242, 24);
            this.chkApplyJunctionSelection.TabIndex = 0;
            this.chkApplyJunctionSelection.Text = "Apply to selected junctions only";
            this.chkApplyJunctionSelection.UseVisualStyleBackColor = true;
            // 
            // panelDemandLayer
            // 
            this.panelDemandLayer.Controls.Add(this.groupBox1);
            this.panelDemandLayer.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDemandLayer.Location = new System.Drawing.Point(221, 127);
            this.panelDemandLayer.Name = "panelDemandLayer";
            this.panelDemandLayer.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.panelDemandLayer.Size = new System.Drawing.Size(637, 178);
            this.panelDemandLayer.TabIndex = 16;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnPipeClear);
            this.groupBox1.Controls.Add(this.btnJunctionClear);
            this.groupBox1.Controls.Add(this.btnDrawMeterPipe);
            this.groupBox1.Controls.Add(this.btnDrawMeterJunction);
            this.groupBox1.Controls.Add(this.cmbParcelUsageTypeFld);
            this.groupBox1.Controls.Add(this.cmbParcelDemandFld);
            this.groupBox1.Controls.Add(this.cmbMeterPipeIDFld);
            this.groupBox1.Controls.Add(this.lblPipeIDFld);
            this.groupBox1.Controls.Add(this.cmbMeterUsageTypeFld);
            this.groupBox1.Controls.Add(this.lblUsageTypeFld);
            this.groupBox1.Controls.Add(this.cmbMeterJunctionIDFld);
            this.groupBox1.Controls.Add(this.lblDemandJunctionIDFld);
            this.groupBox1.Controls.Add(this.cmbMeterDemandFld);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.lblDataLayer);
            this.groupBox1.Controls.Add(this.cmbMeterLayer);
            this.groupBox1.Controls.Add(this.cmbParcelJunctionIDFld);
            this.groupBox1.Controls.Add(this.cmbParcelLayer);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(10, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(617, 168);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Demand data";
            // 
            // btnPipeClear
            // 
            this.btnPipeClear.Location = new System.Drawing.Point(497, 129);
            this.btnPipeClear.Name = "btnPipeClear";
            this.btnPipeClear.Size = new System.Drawing.Size(101, 29);
            this.btnPipeClear.TabIndex = 31;
            this.btnPipeClear.Text = "Clear map";
            this.btnPipeClear.UseVisualStyleBackColor = true;
            this.btnPipeClear.Click += new System.EventHandler(this.btnPipeClear_Click);
            // 
            // btnJunctionClear
            // 
            this.btnJunctionClear.Location = new System.Drawing.Point(497, 95);
            this.btnJunctionClear.Name = "btnJunctionClear";
            this.btnJunctionClear.Size = new System.Drawing.Size(100, 29);
            this.btnJunctionClear.TabIndex = 30;
            this.btnJunctionClear.Text = "Clear map";
            this.btnJunctionClear.UseVisualStyleBackColor = true;
            this.btnJunctionClear.Click += new System.EventHandler(this.btnJunctionClear_Click);
            // 
            // btnDrawMeterPipe
            // 
            this.btnDrawMeterPipe.Location = new System.Drawing.Point(311, 128);
            this.btnDrawMeterPipe.Name = "btnDrawMeterPipe";
            this.btnDrawMeterPipe.Size = new System.Drawing.Size(180, 29);
            this.btnDrawMeterPipe.TabIndex = 29;
            this.btnDrawMeterPipe.Text = "Show meter assignment";
            this.btnDrawMeterPipe.UseVisualStyleBackColor = true;
            this.btnDrawMeterPipe.Click += new System.EventHandler(this.btnDrawMeterPipe_Click);
            // 
            // btnDrawMeterJunction
            // 
            this.btnDrawMeterJunction.Location = new System.Drawing.Point(311, 94);
            this.btnDrawMeterJunction.Name = "btnDrawMeterJunction";
            this.btnDrawMeterJunction.Size = new System.Drawing.Size(180, 29);
            this.btnDrawMeterJunction.TabIndex = 28;
            this.btnDrawMeterJunction.Text = "Show meter assignment";
            this.btnDrawMeterJunction.UseVisualStyleBackColor = true;
            this.btnDrawMeterJunction.Click += new System.EventHandler(this.btnDrawMeterJunction_Click);
            // 
            // cmbParcelUsageTypeFld
            // 
            this.cmbParcelUsageTypeFld.FormattingEnabled = true;
            this.cmbParcelUsageTypeFld.Location = new System.Drawing.Point(497, 61);
            this.cmbParcelUsageTypeFld.Name = "cmbParcelUsageTypeFld";
            this.cmbParcelUsageTypeFld.Size = new System.Drawing.Size(100, 28);
            this.cmbParcelUsageTypeFld.TabIndex = 26;
            // 
            // cmbParcelDemandFld
            // 
            this.cmbParcelDemandFld.FormattingEnabled = true;
            this.cmbParcelDemandFld.Location = new System.Drawing.Point(163, 60);
            this.cmbParcelDemandFld.Name = "cmbParcelDemandFld";
            this.cmbParcelDemandFld.Size = new System.Drawing.Size(126, 28);
            this.cmbParcelDemandFld.TabIndex = 25;
            // 
            // cmbMeterPipeIDFld
            // 
            this.cmbMeterPipeIDFld.FormattingEnabled = true;
            this.cmbMeterPipeIDFld.Location = new System.Drawing.Point(164, 131);
            this.cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
            this.cmbMeterPipeIDFld.Size = new System.Drawing.Size(125, 28);
            this.cmbMeterPipeIDFld.TabIndex = 24;
            // 
            // lblPipeIDFld
            // 
            this.lblPipeIDFld.AutoSize = true;
            this.lblPipeIDFld.Location = new System.Drawing.Point(19, 131);
            this.lblPipeIDFld.Name = "lblPipeIDFld";
            this.lblPipeIDFld.Size = new System.Drawing.Size(94, 20);
            this.lblPipeIDFld.TabIndex = 23;
            this.lblPipeIDFld.Text = "Pipe ID field:";
            // 
            // cmbMeterUsageTypeFld
            // 
            this.cmbMeterUsageTypeFld.FormattingEnabled = true;
            this.cmbMeterUsageTypeFld.Location = new System.Drawing.Point(497, 61);
            this.cmbMeterUsageTypeFld.Name = "cmbMeterUsageTypeFld";
            this.cmbMeterUsageTypeFld.Size = new System.Drawing.Size(100, 28);
            this.cmbMeterUsageTypeFld.TabIndex = 22;
            // 
            // lblUsageTypeFld
            // 
            this.lblUsageTypeFld.AutoSize = true;
            this.lblUsageTypeFld.Location = new System.Drawing.Point(311, 64);
            this.lblUsageTypeFld.Name = "lblUsageTypeFld";
            this.lblUsageTypeFld.Size = new System.Drawing.Size(165, 20);
            this.lblUsageTypeFld.TabIndex = 21;
            this.lblUsageTypeFld.Text = "Demand category field:";
            // 
            // cmbMeterJunctionIDFld
            // 
            this.cmbMeterJunctionIDFld.FormattingEnabled = true;
            this.cmbMeterJunctionIDFld.Location = new System.Drawing.Point(163, 94);
            this.cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
            this.cmbMeterJunctionIDFld.Size = new System.Drawing.Size(125, 28);
            this.cmbMeterJunctionIDFld.TabIndex = 20;
            // 
            // lblDemandJunctionIDFld
            // 
            this.lblDemandJunctionIDFld.AutoSize = true;
            this.lblDemandJunctionIDFld.Location = new System.Drawing.Point(17, 97);
            this.lblDemandJunctionIDFld.Name = "lblDemandJunctionIDFld";
            this.lblDemandJunctionIDFld.Size = new System.Drawing.Size(119, 20);
            this.lblDemandJunctionIDFld.TabIndex = 19;
            this.lblDemandJunctionIDFld.Text = "Junction ID field:";
            // 
            // cmbMeterDemandFld
            // 
            this.cmbMeterDemandFld.FormattingEnabled = true;
            this.cmbMeterDemandFld.Location = new System.Drawing.Point(163, 60);
            this.cmbMeterDemandFld.Name = "cmbMeterDemandFld";
            this.cmbMeterDemandFld.Size = new System.Drawing.Size(126, 28);
            this.cmbMeterDemandFld.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 20);
            this.label2.TabIndex = 17;
            this.label2.Text = "Demand field:";
            // 
            // lblDataLayer
            // 
            this.lblDataLayer.AutoSize = true;
            this.lblDataLayer.Location = new System.Drawing.Point(17, 29);
            this.lblDataLayer.Name = "lblDataLayer";
            this.lblDataLayer.Size = new System.Drawing.Size(80, 20);
            this.lblDataLayer.TabIndex = 14;
            this.lblDataLayer.Text = "Data layer:";
            // 
            // cmbMeterLayer
            // 
            this.cmbMeterLayer.FormattingEnabled = true;
            this.cmbMeterLayer.Location = new System.Drawing.Point(163, 26);
            this.cmbMeterLayer.Name = "cmbMeterLayer";
            this.cmbMeterLayer.Size = new System.Drawing.Size(434, 28);
            this.cmbMeterLayer.TabIndex = 15;
            this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
            // 
            // cmbParcelJunctionIDFld
            // 
            this.cmbParcelJunctionIDFld.FormattingEnabled = true;
            this.cmbParcelJunctionIDFld.Location = new System.Drawing.Point(164, 94);
            this.cmbParcelJunctionIDFld.Name = "cmbParcelJunctionIDFld";
            this.cmbParcelJunctionIDFld.Size = new System.Drawing.Size(125, 28);
            this.cmbParcelJunctionIDFld.TabIndex = 27;
            this.cmbParcelJunctionIDFld.Visible = false;
            // 
            // cmbParcelLayer
            // 
            this.cmbParcelLayer.FormattingEnabled = true;
            this.cmbParcelLayer.Location = new System.Drawing.Point(163, 26);
            this.cmbParcelLayer.Name = "cmbParcelLayer";
            this.cmbParcelLayer.Size = new System.Drawing.Size(435, 28);
            this.cmbParcelLayer.TabIndex = 16;
            this.cmbParcelLayer.SelectedIndexChanged += new System.EventHandler(this.cmbParcelLayer_SelectedIndexChanged);
            // 
            // panelAllocateMethod
            // 
            this.panelAllocateMethod.Controls.Add(this.frmDemandAssignment);
            this.panelAllocateMethod.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelAllocateMethod.Location = new System.Drawing.Point(221, 20);
            this.panelAllocateMethod.Name = "panelAllocateMethod";
            this.panelAllocateMethod.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.panelAllocateMethod.Size = new System.Drawing.Size(637, 107);
            this.panelAllocateMethod.TabIndex = 17;
            // 
            // frmDemandAssignment
            // 
            this.frmDemandAssignment.Controls.Add(this.btnClearDemand);
            this.frmDemandAssignment.Controls.Add(this.cmbAssignMethod);
            this.frmDemandAssignment.Controls.Add(this.lblAllocateMethod);
            this.frmDemandAssignment.Controls.Add(this.cmbAllocateMethod);
            this.frmDemandAssignment.Controls.Add(this.lblAssignMethod);
            this.frmDemandAssignment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.frmDemandAssignment.Location = new System.Drawing.Point(10, 0);
            this.frmDemandAssignment.Name = "frmDemandAssignment";
            this.frmDemandAssignment.Size = new System.Drawing.Size(617, 97);
            this.frmDemandAssignment.TabIndex = 0;
            this.frmDemandAssignment.TabStop = false;
            this.frmDemandAssignment.Text = "Demand assignment";
            // 
            // btnClearDemand
            // 
            this.btnClearDemand.Location = new System.Drawing.Point(402, 56);
            this.btnClearDemand.Name = "btnClearDemand";
            this.btnClearDemand.Size = new System.Drawing.Size(198, 29);
            this.btnClearDemand.TabIndex = 27;
            this.btnClearDemand.Text = "Clear demand data";
            this.btnClearDemand.UseVisualStyleBackColor = true;
            this.btnClearDemand.Click += new System.EventHandler(this.btnClearDemand_Click);
            // 
            // cmbAssignMethod
            // 
            this.cmbAssignMethod.FormattingEnabled = true;
            this.cmbAssignMethod.Location = new System.Drawing.Point(165, 23);
            this.cmbAssignMethod.Name = "cmbAssignMethod";
            this.cmbAssignMethod.Size = new System.Drawing.Size(214, 28);
            this.cmbAssignMethod.TabIndex = 26;
            this.cmbAssignMethod.SelectedIndexChanged += new System.EventHandler(this.cmbAssignMethod_SelectedIndexChanged);
            // 
            // lblAllocateMethod
            // 
            this.lblAllocateMethod.AutoSize = true;
            this.lblAllocateMethod.Location = new System.Drawing.Point(19, 60);
            this.lblAllocateMethod.Name = "lblAllocateMethod";
            this.lblAllocateMethod.Size = new System.Drawing.Size(136, 20);
            this.lblAllocateMethod.TabIndex = 25;
            this.lblAllocateMethod.Text = "Allocation method:";
            // 
            // cmbAllocateMethod
            // 
            this.cmbAllocateMethod.FormattingEnabled = true;
            this.cmbAllocateMethod.Location = new System.Drawing.Point(164, 57);
            this.cmbAllocateMethod.Name = "cmbAllocateMethod";
            this.cmbAllocateMethod.Size = new System.Drawing.Size(215, 28);
            this.cmbAllocateMethod.TabIndex = 22;
            this.cmbAllocateMethod.SelectedIndexChanged += new System.EventHandler(this.cmbAllocateMethod_SelectedIndexChanged);
            // 
            // lblAssignMethod
            // 
            this.lblAssignMethod.AutoSize = true;
            this.lblAssignMethod.Location = new System.Drawing.Point(19, 23);
            this.lblAssignMethod.Name = "lblAssignMethod";
            this.lblAssignMethod.Size = new System.Drawing.Size(132, 20);
            this.lblAssignMethod.TabIndex = 21;
            this.lblAssignMethod.Text = "Assign demand to:";
            // 
            // frmDatasource
            // 
            this.frmDatasource.Controls.Add(this.radioButton1);
            this.frmDatasource.Controls.Add(this.optLanduse);
            this.frmDatasource.Controls.Add(this.optMeter);
            this.frmDatasource.Dock = System.Windows.Forms.DockStyle.Left;
            this.frmDatasource.Location = new System.Drawing.Point(20, 20);
            this.frmDatasource.Name = "frmDatasource";
            this.frmDatasource.Size = new System.Drawing.Size(201, 446);
            this.frmDatasource.TabIndex = 0;
            this.frmDatasource.TabStop = false;
            this.frmDatasource.Text = "Datasource";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(21, 176);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(117, 24);
            this.radioButton1.TabIndex = 2;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "AI/ML model";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Visible = false;
            // 
            // optLanduse
            // 
            this.optLanduse.AutoSize = true;
            this.optLanduse.Location = new System.Drawing.Point(21, 108);
            this.optLanduse.Name = "optLanduse";
            this.optLanduse.Size = new System.Drawing.Size(163, 24);
            this.optLanduse.TabIndex = 1;
            this.optLanduse.TabStop = true;
            this.optLanduse.Text = "Parcel/Landuse data";
            this.optLanduse.UseVisualStyleBackColor = true;
            this.optLanduse.CheckedChanged += new System.EventHandler(this.optLanduse_CheckedChanged);
            // 
            // optMeter
            // 
            this.optMeter.AutoSize = true;
            this.optMeter.Location = new System.Drawing.Point(21, 41);
            this.optMeter.Name = "optMeter";
            this.optMeter.Size = new System.Drawing.Size(151, 24);
            this.optMeter.TabIndex = 0;
            this.optMeter.TabStop = true;
            this.optMeter.Text = "Meter/Billing data";
            this.optMeter.UseVisualStyleBackColor = true;
            this.optMeter.CheckedChanged += new System.EventHandler(this.optMeter_CheckedChanged);
            // 
            // wizardPageDemandCategory
            // 
            this.wizardPageDemandCategory.Controls.Add(this.grid);
            this.wizardPageDemandCategory.Controls.Add(this.toolStrip1);
            this.wizardPageDemandCategory.DescriptionText = "Specify demand pattern for each demand category.  Click next to allocate demand.";
            this.wizardPageDemandCategory.Name = "wizardPageDemandCategory";
            this.wizardPageDemandCategory.Size = new System.Drawing.Size(1063, 477);
            this.wizardPageDemandCategory.Text = "Demand Categories";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(0, 27);
            this.grid.MainView = this.gridViewDemandCategory;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(1063, 450);
            this.grid.TabIndex = 22;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewDemandCategory});
            // 
            // gridViewDemandCategory
            // 
            this.gridViewDemandCategory.DetailHeight = 437;
            this.gridViewDemandCategory.GridControl = this.grid;
            this.gridViewDemandCategory.Name = "gridViewDemandCategory";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLoad,
            this.btnClear,
            this.toolStripSeparator2,
            this.btnAdd,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1063, 27);
            this.toolStrip1.TabIndex = 21;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 24);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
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
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.gridReport);
            this.completionWizardPage1.Controls.Add(this.panel2);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 20);
            this.completionWizardPage1.Size = new System.Drawing.Size(878, 491);
            this.completionWizardPage1.Text = "Demand Management Report";
            // 
            // gridReport
            // 
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Location = new System.Drawing.Point(0, 0);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(878, 435);
            this.gridReport.TabIndex = 23;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblTotalDemand);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 435);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(878, 36);
            this.panel2.TabIndex = 24;
            // 
            // lblTotalDemand
            // 
            this.lblTotalDemand.AutoSize = true;
            this.lblTotalDemand.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblTotalDemand.Location = new System.Drawing.Point(757, 5);
            this.lblTotalDemand.Name = "lblTotalDemand";
            this.lblTotalDemand.Size = new System.Drawing.Size(116, 20);
            this.lblTotalDemand.TabIndex = 0;
            this.lblTotalDemand.Text = "Total demand: 0";
            // 
            // frmDemandManagement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1103, 655);
            this.Controls.Add(this.wizardControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmDemandManagement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Demand Builder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDemandManagement_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDemandManagement_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panelDemandLayer.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelAllocateMethod.ResumeLayout(false);
            this.frmDemandAssignment.ResumeLayout(false);
            this.frmDemandAssignment.PerformLayout();
            this.frmDatasource.ResumeLayout(false);
            this.frmDatasource.PerformLayout();
            this.wizardPageDemandCategory.ResumeLayout(false);
            this.wizardPageDemandCategory.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDemandCategory)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.completionWizardPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraWizard.WizardControl wizardControl1;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageDemandCategory;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.GroupBox frmDatasource;
        private System.Windows.Forms.RadioButton optLanduse;
        private System.Windows.Forms.RadioButton optMeter;
        private System.Windows.Forms.Panel panelAllocateMethod;
        private System.Windows.Forms.GroupBox frmDemandAssignment;
        private System.Windows.Forms.Panel panelDemandLayer;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbMeterPipeIDFld;
        private System.Windows.Forms.Label lblPipeIDFld;
        private System.Windows.Forms.ComboBox cmbMeterUsageTypeFld;
        private System.Windows.Forms.Label lblUsageTypeFld;
        private System.Windows.Forms.ComboBox cmbMeterJunctionIDFld;
        private System.Windows.Forms.Label lblDemandJunctionIDFld;
        private System.Windows.Forms.ComboBox cmbMeterDemandFld;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbParcelLayer;
        private System.Windows.Forms.ComboBox cmbMeterLayer;
        private System.Windows.Forms.Label lblDataLayer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox cmbDemandAreaJunctionIDFld;
        private System.Windows.Forms.Label lblServiceJunctionIDFld;
        private System.Windows.Forms.ComboBox cmbDemandAreaLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbAssignMethod;
        private System.Windows.Forms.Label lblAllocateMethod;
        private System.Windows.Forms.ComboBox cmbAllocateMethod;
        private System.Windows.Forms.Label lblAssignMethod;
        private System.Windows.Forms.ComboBox cmbParcelDemandFld;
        private System.Windows.Forms.ComboBox cmbParcelUsageTypeFld;
        private System.Windows.Forms.ComboBox cmbParcelJunctionIDFld;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.Button btnClearDemand;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewDemandCategory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblTotalDemand;
        private System.Windows.Forms.Button btnDrawMeterPipe;
        private System.Windows.Forms.Button btnDrawMeterJunction;
        private System.Windows.Forms.Button btnPipeClear;
        private System.Windows.Forms.Button btnJunctionClear;
        private System.Windows.Forms.Button btnDemandOptions;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.CheckBox chkApplyPipeSelection;
        private System.Windows.Forms.CheckBox chkApplyJunctionSelection;
    }
}
