namespace CyneTra.AssetModule
{
    partial class frmPipeDraftRehab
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeDraftRehab));
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridMaster = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colAssetID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colInspectionName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colInspectionID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colConditionIDs = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colComponentIDs = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDistance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colLength = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colCode = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDraftRehabMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colCost = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colisConnection = new DevExpress.XtraGrid.Columns.GridColumn();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnHoloView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDrawDraft = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMaster)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.grid.Location = new System.Drawing.Point(9, 27);
            this.grid.MainView = this.gridMaster;
            this.grid.Margin = new System.Windows.Forms.Padding(4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(1045, 399);
            this.grid.TabIndex = 14;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridMaster});
            this.grid.ViewRegistered += new DevExpress.XtraGrid.ViewOperationEventHandler(this.grid_ViewRegistered);
            // 
            // gridMaster
            // 
            this.gridMaster.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colAssetID,
            this.colInspectionName,
            this.colInspectionID,
            this.colConditionIDs,
            this.colComponentIDs,
            this.colDistance,
            this.colLength,
            this.colCode,
            this.colDraftRehabMethod,
            this.colCost,
            this.colisConnection});
            this.gridMaster.DetailHeight = 409;
            this.gridMaster.GridControl = this.grid;
            this.gridMaster.Name = "gridMaster";
            this.gridMaster.OptionsDetail.ShowDetailTabs = false;
            this.gridMaster.MasterRowEmpty += new DevExpress.XtraGrid.Views.Grid.MasterRowEmptyEventHandler(this.gridMaster_MasterRowEmpty);
            this.gridMaster.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.gridMaster_MasterRowExpanded);
            this.gridMaster.MasterRowGetChildList += new DevExpress.XtraGrid.Views.Grid.MasterRowGetChildListEventHandler(this.gridMaster_MasterRowGetChildList);
            this.gridMaster.MasterRowGetRelationName += new DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationNameEventHandler(this.gridMaster_MasterRowGetRelationName);
            this.gridMaster.MasterRowGetRelationCount += new DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationCountEventHandler(this.gridMaster_MasterRowGetRelationCount);
            this.gridMaster.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridMaster_SelectionChanged);
            this.gridMaster.ColumnPositionChanged += new System.EventHandler(this.gridMaster_ColumnPositionChanged);
            this.gridMaster.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridMaster_CellValueChanged);
            // 
            // colAssetID
            // 
            this.colAssetID.Caption = "Asset ID";
            this.colAssetID.FieldName = "AssetID";
            this.colAssetID.MinWidth = 22;
            this.colAssetID.Name = "colAssetID";
            this.colAssetID.OptionsColumn.AllowEdit = false;
            this.colAssetID.Visible = true;
            this.colAssetID.VisibleIndex = 0;
            this.colAssetID.Width = 100;
            // 
            // colInspectionName
            // 
            this.colInspectionName.Caption = "Inspection Name";
            this.colInspectionName.FieldName = "InspectionName";
            this.colInspectionName.MinWidth = 22;
            this.colInspectionName.Name = "colInspectionName";
            this.colInspectionName.OptionsColumn.AllowEdit = false;
            this.colInspectionName.Visible = true;
            this.colInspectionName.VisibleIndex = 1;
            this.colInspectionName.Width = 130;
            // 
            // colInspectionID
            // 
            this.colInspectionID.Caption = "Inspection ID";
            this.colInspectionID.FieldName = "InspectionID";
            this.colInspectionID.MinWidth = 22;
            this.colInspectionID.Name = "colInspectionID";
            this.colInspectionID.OptionsColumn.AllowEdit = false;
            this.colInspectionID.Visible = true;
            this.colInspectionID.VisibleIndex = 2;
            this.colInspectionID.Width = 100;
            // 
            // colConditionIDs
            // 
            this.colConditionIDs.Caption = "Condition IDs";
            this.colConditionIDs.FieldName = "ConditionIDs";
            this.colConditionIDs.MinWidth = 22;
            this.colConditionIDs.Name = "colConditionIDs";
            this.colConditionIDs.OptionsColumn.AllowEdit = false;
            this.colConditionIDs.Visible = true;
            this.colConditionIDs.VisibleIndex = 3;
            this.colConditionIDs.Width = 130;
            // 
            // colComponentIDs
            // 
            this.colComponentIDs.Caption = "Component IDs";
            this.colComponentIDs.FieldName = "ComponentIDs";
            this.colComponentIDs.MinWidth = 22;
            this.colComponentIDs.Name = "colComponentIDs";
            this.colComponentIDs.OptionsColumn.AllowEdit = false;
            this.colComponentIDs.Visible = true;
            this.colComponentIDs.VisibleIndex = 4;
            this.colComponentIDs.Width = 130;
            // 
            // colDistance
            // 
            this.colDistance.Caption = "Distance";
            this.colDistance.DisplayFormat.FormatString = "N2";
            this.colDistance.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colDistance.FieldName = "Distance";
            this.colDistance.MinWidth = 22;
            this.colDistance.Name = "colDistance";
            this.colDistance.OptionsColumn.AllowEdit = false;
            this.colDistance.Visible = true;
            this.colDistance.VisibleIndex = 5;
            this.colDistance.Width = 100;
            // 
            // colLength
            // 
            this.colLength.Caption = "Length";
            this.colLength.DisplayFormat.FormatString = "N2";
            this.colLength.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colLength.FieldName = "Length";
            this.colLength.MinWidth = 22;
            this.colLength.Name = "colLength";
            this.colLength.OptionsColumn.AllowEdit = false;
            this.colLength.Visible = true;
            this.colLength.VisibleIndex = 6;
            this.colLength.Width = 100;
            // 
            // colCode
            // 
            this.colCode.Caption = "Code";
            this.colCode.FieldName = "Code";
            this.colCode.MinWidth = 22;
            this.colCode.Name = "colCode";
            this.colCode.OptionsColumn.AllowEdit = false;
            this.colCode.Visible = true;
            this.colCode.VisibleIndex = 7;
            this.colCode.Width = 100;
            // 
            // colDraftRehabMethod
            // 
            this.colDraftRehabMethod.Caption = "Draft Rehab Method";
            this.colDraftRehabMethod.FieldName = "DraftRehabMethod";
            this.colDraftRehabMethod.MinWidth = 22;
            this.colDraftRehabMethod.Name = "colDraftRehabMethod";
            this.colDraftRehabMethod.OptionsColumn.AllowEdit = false;
            this.colDraftRehabMethod.Visible = true;
            this.colDraftRehabMethod.VisibleIndex = 8;
            this.colDraftRehabMethod.Width = 150;
            // 
            // colCost
            // 
            this.colCost.Caption = "Cost";
            this.colCost.DisplayFormat.FormatString = "N2";
            this.colCost.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colCost.FieldName = "Cost";
            this.colCost.MinWidth = 22;
            this.colCost.Name = "colCost";
            this.colCost.OptionsColumn.AllowEdit = false;
            this.colCost.Visible = true;
            this.colCost.VisibleIndex = 9;
            this.colCost.Width = 100;
            // 
            // colisConnection
            // 
            this.colisConnection.Caption = "Is Connection";
            this.colisConnection.FieldName = "isConnection";
            this.colisConnection.MinWidth = 22;
            this.colisConnection.Name = "colisConnection";
            this.colisConnection.OptionsColumn.AllowEdit = false;
            this.colisConnection.Visible = true;
            this.colisConnection.VisibleIndex = 10;
            this.colisConnection.Width = 100;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.toolStripSeparator9,
            this.btnZoom,
            this.btnHoloView,
            this.toolStripSeparator3,
            this.btnDrawDraft});
            this.toolStrip1.Location = new System.Drawing.Point(9, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1045, 27);
            this.toolStrip1.TabIndex = 13;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(24, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(24, 24);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(24, 24);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records only";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(24, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // btnHoloView
            // 
            this.btnHoloView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnHoloView.Image = ((System.Drawing.Image)(resources.GetObject("btnHoloView.Image")));
            this.btnHoloView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHoloView.Name = "btnHoloView";
            this.btnHoloView.Size = new System.Drawing.Size(24, 24);
            this.btnHoloView.Text = "HoloView";
            this.btnHoloView.ToolTipText = "Display inspection in HoloView";
            this.btnHoloView.Click += new System.EventHandler(this.btnHoloView_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnDrawDraft
            // 
            this.btnDrawDraft.Image = ((System.Drawing.Image)(resources.GetObject("btnDrawDraft.Image")));
            this.btnDrawDraft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDrawDraft.Name = "btnDrawDraft";
            this.btnDrawDraft.Size = new System.Drawing.Size(123, 24);
            this.btnDrawDraft.Text = "Draw Draft Rehab";
            this.btnDrawDraft.Click += new System.EventHandler(this.btnDrawDraft_Click);
            // 
            // frmPipeDraftRehab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1063, 435);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmPipeDraftRehab";
            this.Padding = new System.Windows.Forms.Padding(9, 0, 9, 9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Draft Rehab";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmInspection_FormClosing);
            this.Load += new System.EventHandler(this.frmPipeInspection_Load);
            this.Shown += new System.EventHandler(this.frmPipeInspection_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmPipeInspection_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMaster)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridMaster;
        private DevExpress.XtraGrid.Columns.GridColumn colAssetID;
        private DevExpress.XtraGrid.Columns.GridColumn colInspectionName;
        private DevExpress.XtraGrid.Columns.GridColumn colInspectionID;
        private DevExpress.XtraGrid.Columns.GridColumn colConditionIDs;
        private DevExpress.XtraGrid.Columns.GridColumn colComponentIDs;
        private DevExpress.XtraGrid.Columns.GridColumn colDistance;
        private DevExpress.XtraGrid.Columns.GridColumn colLength;
        private DevExpress.XtraGrid.Columns.GridColumn colCode;
        private DevExpress.XtraGrid.Columns.GridColumn colDraftRehabMethod;
        private DevExpress.XtraGrid.Columns.GridColumn colCost;
        private DevExpress.XtraGrid.Columns.GridColumn colisConnection;
        private System.Windows.Forms.ToolStripButton btnHoloView;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnDrawDraft;
    }
}
