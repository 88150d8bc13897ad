namespace CyneTra.ModelModule
{
    partial class frmTwinEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTwinEditor));
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuExportCSV = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExportAllTimeStep = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnClearFireflow = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuZoomCriticalJct = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuZoomToCriticalPipe = new System.Windows.Forms.ToolStripMenuItem();
            this.btnGraphDistribution = new System.Windows.Forms.ToolStripButton();
            this.btnGraphFrequency = new System.Windows.Forms.ToolStripButton();
            this.btnGraphScatter = new System.Windows.Forms.ToolStripButton();
            this.btnFieldStat = new System.Windows.Forms.ToolStripButton();
            this.btnIdleFacility = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuEditInformationTable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.sepField = new System.Windows.Forms.ToolStripSeparator();
            this.btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.btnDemandFld = new System.Windows.Forms.ToolStripButton();
            this.btnClearDemand = new System.Windows.Forms.ToolStripButton();
            this.lblParameter = new System.Windows.Forms.ToolStripLabel();
            this.cmbParameter = new System.Windows.Forms.ToolStripComboBox();
            this.sepTime = new System.Windows.Forms.ToolStripSeparator();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.sepOptions = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPrint = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Location = new System.Drawing.Point(10, 28);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(1492, 552);
            this.gridReport.TabIndex = 20;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.OptionsView.ColumnAutoWidth = false;
            this.gridViewReport.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridViewReport_RowCellStyle);
            this.gridViewReport.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewReport_SelectionChanged);
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            this.gridViewReport.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewReport_CustomColumnSort);
            this.gridViewReport.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gridViewReport_CustomUnboundColumnData);
            this.gridViewReport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewReport_MouseDown);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFile,
            this.btnSelect,
            this.cmbAssetType,
            this.btnSave,
            this.btnCopy,
            this.btnClearFireflow,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnGraphDistribution,
            this.btnGraphFrequency,
            this.btnGraphScatter,
            this.btnFieldStat,
            this.btnIdleFacility,
            this.btnEdit,
            this.toolStripSeparator4,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.btnClearSelection,
            this.sepField,
            this.btnBulkEditing,
            this.btnDemandFld,
            this.btnClearDemand,
            this.lblParameter,
            this.cmbParameter,
            this.sepTime,
            this.lblTime,
            this.cmbTime,
            this.sepOptions,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1492, 28);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFile
            // 
            this.btnFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExportCSV,
            this.mnuExportAllTimeStep,
            this.toolStripSeparator2,
            this.mnuPrint});
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(46, 25);
            this.btnFile.Text = "File";
            // 
            // mnuExportCSV
            // 
            this.mnuExportCSV.Name = "mnuExportCSV";
            this.mnuExportCSV.Size = new System.Drawing.Size(332, 26);
            this.mnuExportCSV.Text = "Export to CSV File ...";
            this.mnuExportCSV.Click += new System.EventHandler(this.mnuExportCSV_Click);
            // 
            // mnuExportAllTimeStep
            // 
            this.mnuExportAllTimeStep.Name = "mnuExportAllTimeStep";
            this.mnuExportAllTimeStep.Size = new System.Drawing.Size(332, 26);
            this.mnuExportAllTimeStep.Text = "Export to CSV File (All Time Steps) ...";
            this.mnuExportAllTimeStep.Click += new System.EventHandler(this.mnuExportAllTimeStep_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 25);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(121, 28);
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save Layout As";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 25);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnClearFireflow
            // 
            this.btnClearFireflow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearFireflow.Image = ((System.Drawing.Image)(resources.GetObject("btnClearFireflow.Image")));
            this.btnClearFireflow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearFireflow.Name = "btnClearFireflow";
            this.btnClearFireflow.Size = new System.Drawing.Size(29, 25);
            this.btnClearFireflow.Text = "Clear Fire Flow Results";
            this.btnClearFireflow.Click += new System.EventHandler(this.btnClearFireflow_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Delete selected rows";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuZoomCriticalJct,
            this.mnuZoomToCriticalPipe});
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(39, 25);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.ButtonClick += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // mnuZoomCriticalJct
            // 
            this.mnuZoomCriticalJct.Name = "mnuZoomCriticalJct";
            this.mnuZoomCriticalJct.Size = new System.Drawing.Size(258, 26);
            this.mnuZoomCriticalJct.Text = "Zoom to Critical Junction";
            this.mnuZoomCriticalJct.ToolTipText = "Zoom to a critical junction";
            this.mnuZoomCriticalJct.Click += new System.EventHandler(this.mnuZoomCriticalJct_Click);
            // 
            // mnuZoomToCriticalPipe
            // 
            this.mnuZoomToCriticalPipe.Name = "mnuZoomToCriticalPipe";
            this.mnuZoomToCriticalPipe.Size = new System.Drawing.Size(258, 26);
            this.mnuZoomToCriticalPipe.Text = "Zoom to Critical Pipe";
            this.mnuZoomToCriticalPipe.ToolTipText = "Zoom to selected a pipe";
            this.mnuZoomToCriticalPipe.Click += new System.EventHandler(this.mnuZoomToCriticalPipe_Click);
            // 
            // btnGraphDistribution
            // 
            this.btnGraphDistribution.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphDistribution.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphDistribution.Image")));
            this.btnGraphDistribution.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphDistribution.Name = "btnGraphDistribution";
            this.btnGraphDistribution.Size = new System.Drawing.Size(29, 25);
            this.btnGraphDistribution.Text = "Distribution Graph";
            this.btnGraphDistribution.Click += new System.EventHandler(this.btnGraphDistribution_Click);
            // 
            // btnGraphFrequency
            // 
            this.btnGraphFrequency.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphFrequency.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphFrequency.Image")));
            this.btnGraphFrequency.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphFrequency.Name = "btnGraphFrequency";
            this.btnGraphFrequency.Size = new System.Drawing.Size(29, 25);
            this.btnGraphFrequency.Text = "Graph";
            this.btnGraphFrequency.ToolTipText = "Frequency Graph";
            this.btnGraphFrequency.Click += new System.EventHandler(this.btnGraph_Click);
            // 
            // btnGraphScatter
            // 
            this.btnGraphScatter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphScatter.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphScatter.Image")));
            this.btnGraphScatter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphScatter.Name = "btnGraphScatter";
            this.btnGraphScatter.Size = new System.Drawing.Size(29, 25);
            this.btnGraphScatter.Text = "Scatter Plot";
            this.btnGraphScatter.Click += new System.EventHandler(this.btnGraphScatter_Click);
            // 
            // btnFieldStat
            // 
            this.btnFieldStat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFieldStat.Image = ((System.Drawing.Image)(resources.GetObject("btnFieldStat.Image")));
            this.btnFieldStat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFieldStat.Name = "btnFieldStat";
            this.btnFieldStat.Size = new System.Drawing.Size(29, 25);
            this.btnFieldStat.Text = "toolStripButton1";
            this.btnFieldStat.ToolTipText = "Field Statistics";
            this.btnFieldStat.Click += new System.EventHandler(this.btnFieldStat_Click);
            // 
            // btnIdleFacility
            // 
            this.btnIdleFacility.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnIdleFacility.Image = ((System.Drawing.Image)(resources.GetObject("btnIdleFacility.Image")));
            this.btnIdleFacility.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnIdleFacility.Name = "btnIdleFacility";
            this.btnIdleFacility.Size = new System.Drawing.Size(29, 25);
            this.btnIdleFacility.Text = "Idle Facilities";
            this.btnIdleFacility.Click += new System.EventHandler(this.btnIdleFacility_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditInformationTable});
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(88, 25);
            this.btnEdit.Text = "Edit Table";
            // 
            // mnuEditInformationTable
            // 
            this.mnuEditInformationTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuEditInformationTable.Image")));
            this.mnuEditInformationTable.Name = "mnuEditInformationTable";
            this.mnuEditInformationTable.Size = new System.Drawing.Size(209, 26);
            this.mnuEditInformationTable.Text = "Information Table";
            this.mnuEditInformationTable.Click += new System.EventHandler(this.mnuEditInformationTable_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(108, 25);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(147, 25);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 25);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // sepField
            // 
            this.sepField.Name = "sepField";
            this.sepField.Size = new System.Drawing.Size(6, 28);
            // 
            // btnBulkEditing
            // 
            this.btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFieldCalculator});
            this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
            this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBulkEditing.Name = "btnBulkEditing";
            this.btnBulkEditing.Size = new System.Drawing.Size(127, 25);
            this.btnBulkEditing.Text = "Bulk Editing";
            this.btnBulkEditing.ButtonClick += new System.EventHandler(this.btnBulkEditing_ButtonClick);
            // 
            // mnuFieldCalculator
            // 
            this.mnuFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuFieldCalculator.Image")));
            this.mnuFieldCalculator.Name = "mnuFieldCalculator";
            this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
            this.mnuFieldCalculator.Text = "Field Calculator";
            this.mnuFieldCalculator.Click += new System.EventHandler(this.mnuFieldCalculator_Click);
            // 
            // btnDemandFld
            // 
            this.btnDemandFld.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDemandFld.Image = ((System.Drawing.Image)(resources.GetObject("btnDemandFld.Image")));
            this.btnDemandFld.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDemandFld.Name = "btnDemandFld";
            this.btnDemandFld.Size = new System.Drawing.Size(29, 25);
            this.btnDemandFld.Text = "Demand Field";
            this.btnDemandFld.Click += new System.EventHandler(this.btnDemandFld_Click);
            // 
            // btnClearDemand
            // 
            this.btnClearDemand.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearDemand.Image = ((System.Drawing.Image)(resources.GetObject("btnClearDemand.Image")));
            this.btnClearDemand.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearDemand.Name = "btnClearDemand";
            this.btnClearDemand.Size = new System.Drawing.Size(29, 25);
            this.btnClearDemand.Text = "Clear Demand";
            this.btnClearDemand.Click += new System.EventHandler(this.btnClearDemand_Click);
            // 
            // lblParameter
            // 
            this.lblParameter.Name = "lblParameter";
            this.lblParameter.Size = new System.Drawing.Size(79, 25);
            this.lblParameter.Text = "Parameter:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(121, 28);
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // sepTime
            // 
            this.sepTime.Name = "sepTime";
            this.sepTime.Size = new System.Drawing.Size(6, 28);
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 25);
            this.lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(121, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // sepOptions
            // 
            this.sepOptions.Name = "sepOptions";
            this.sepOptions.Size = new System.Drawing.Size(6, 28);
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
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(329, 6);
            // 
            // mnuPrint
            // 
            this.mnuPrint.Name = "mnuPrint";
            this.mnuPrint.Size = new System.Drawing.Size(332, 26);
            this.mnuPrint.Text = "Print ...";
            this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
            // 
            // frmTwinEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1512, 592);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmTwinEditor";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmTwinEditor_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnGraphFrequency;
        private System.Windows.Forms.ToolStripSeparator sepField;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private System.Windows.Forms.ToolStripComboBox cmbAssetType;
        private System.Windows.Forms.ToolStripSeparator sepTime;
        private System.Windows.Forms.ToolStripLabel lblTime;
        private System.Windows.Forms.ToolStripComboBox cmbTime;
        private System.Windows.Forms.ToolStripButton btnGraphDistribution;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator sepOptions;
        private System.Windows.Forms.ToolStripSplitButton btnZoom;
        private System.Windows.Forms.ToolStripMenuItem mnuZoomCriticalJct;
        private System.Windows.Forms.ToolStripMenuItem mnuZoomToCriticalPipe;
        private System.Windows.Forms.ToolStripLabel lblParameter;
        private System.Windows.Forms.ToolStripComboBox cmbParameter;
        private System.Windows.Forms.ToolStripButton btnDemandFld;
        private System.Windows.Forms.ToolStripButton btnFieldStat;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnGraphScatter;
        private System.Windows.Forms.ToolStripButton btnIdleFacility;
        private System.Windows.Forms.ToolStripButton btnClearFireflow;
        private System.Windows.Forms.ToolStripButton btnClearDemand;
        private System.Windows.Forms.ToolStripSplitButton btnBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuFieldCalculator;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnClearSelection;
        private System.Windows.Forms.ToolStripDropDownButton btnFile;
        private System.Windows.Forms.ToolStripMenuItem mnuExportCSV;
        private System.Windows.Forms.ToolStripMenuItem mnuExportAllTimeStep;
        private System.Windows.Forms.ToolStripDropDownButton btnEdit;
        private System.Windows.Forms.ToolStripMenuItem mnuEditInformationTable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuPrint;
    }
}
