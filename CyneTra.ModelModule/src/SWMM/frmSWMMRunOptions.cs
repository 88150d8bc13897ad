/*
 * Options dialog that loads sewer model and digital twin settings from an AssetRegInfo into
 * controls on six tabs, and writes them back when OK or Reset Display is clicked. Init must be
 * awaited before the form is shown. It stores the settings object, enables the auto-redraw box
 * from the native digital twin check, fills the arrow size and precision lists, then calls
 * ReadData. ReadData copies the ID convention rows into private IDInfo copies bound to the grid,
 * so grid edits touch only those copies. SaveData later writes them back by index into the sewer
 * mapping info held by the asset service, and stores every other setting on the object passed to
 * Init. F1 opens a help page chosen from the selected tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;

using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;

using DevExpress.XtraGrid.Columns;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule.SWMM
{
    class frmSWMMRunOptions : Form
    {
        /// <summary>
        /// Settings object read by ReadData and written by SaveData. It is assigned only in Init,
        /// so Init must run before either of them.
        /// </summary>
        private AssetRegInfo m_pAssetRegInfo;
        private Button button1;
        private Button okButton;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private CheckBox chkRegenerateInput;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private Label label1;
        private TextBox txtDistance;
        private Label label3;
        private TabPage tabPage4;
        private CheckBox chkAutoScenarioRedraw;
        private TabPage tabPage5;
        private ComboBox cmbFlowArrowSize;
        private Label lblFlowArrowSize;
        private CheckBox chkFlowDirection;
        private Button btnResetDisplay;
        private Label label9;
        private Label label7;
        private TextBox txtMergeDistance;
        private Label label8;
        private Label label6;
        private Label label5;
        private Label label2;
        private TextBox txtConnectivityBuffer;
        private Label label4;
        private Label label10;
        private Label lblNodeDecimals;
        private ComboBox cmbFlowDecimal;
        private TabPage tabPage7;
        private TextBox txtAreaFactor;
        private Label lblAreaScaling;
        private TextBox txtLengthFactor;
        private Label lblLengthScaling;
        private CheckBox chkEditAutoLength;
        private CheckBox chkInsertLinkJnt;
        private CheckBox chkPreserveGISData;
        private CheckBox chkHideInactive;
        private CheckBox chkAutoRefreshMapDisplay;
        private CheckBox chkRemoveNotExisting;
        private CheckBox chkAutoLinkDelete;
        private CheckBox chkTraceActiveOnly;
        private Label label14;
        private Label label15;
        private ComboBox cmbOutputDecimal;
        private CheckBox chkMultiSelect;
        /// <summary>
        /// One row per sewer asset type, indexed 0 to 10; both loops over the mapping info assume
        /// exactly 11 entries.
        /// </summary>
        private IDInfo[] m_IDInfo = new IDInfo[11];
        /// <summary>
        /// Designer container. Dispose frees it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public frmSWMMRunOptions()
        {
            InitializeComponent();
            // Lets the form see F1 before the focused control does, so help opens from any tab.
            this.KeyPreview = true;

        }

        /// <summary>
        /// Must complete before the form is shown. It awaits the native digital twin check so the
        /// auto-redraw box is enabled or disabled before ReadData sets its state.
        /// </summary>
        public async Task<bool> Init(AssetRegInfo pAssetRegInfo)
        {
            m_pAssetRegInfo = pAssetRegInfo;

            // Only Enabled depends on this result. SaveData stores auto-redraw as false whenever
            // the box is disabled, even if it is checked.
            chkAutoScenarioRedraw.Enabled = await GISTools.IsNativeDigitalTwinAsync();

            cmbFlowArrowSize.Items.Clear();
            // The items are ints from 1 to 15. ReadData sets the combo's Text rather than its
            // selection, so a stored size outside this list still shows as typed text.
            for (int i = 1; i <= 15; i++)
                cmbFlowArrowSize.Items.Add(i);

            cmbFlowDecimal.Items.Clear();
            cmbOutputDecimal.Items.Clear();
            // Both precision lists offer 0 to 6 decimal places.
            for (int i = 0; i <= 6; i++)
            {
                cmbFlowDecimal.Items.Add(i);
                cmbOutputDecimal.Items.Add(i);
            }

            // ReadData returns true on every path shown, so Init's result is always true here.
            return ReadData();
        }

        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            var pLayers = MapView.Active.Map.GetLayersAsFlattenedList();
            var pFeatureLayers = pLayers.OfType<FeatureLayer>();
        }

        private bool ReadData()
        {
            // Each setting is copied into its control. SaveData reads the same controls back, so a
            // control added here needs a matching line there.
            chkRegenerateInput.Checked = m_pAssetRegInfo.RegenerateInput;
            chkTraceActiveOnly.Checked = m_pAssetRegInfo.TraceActiveOnly;

            //assign mappign info
            var mappinginfos = m_pAssetRegInfo.SewerMappingInfo;
            if (mappinginfos != null)
            {

                // Retrieve (if not done so) ID Convention information
                if ((mappinginfos[0].IDStartingNum == 0) && (mappinginfos[0].IDPrefix == null)) m_pAssetRegInfo.InitIDConvetion();

                // Indexes 0 to 10 are read, so mappinginfos must hold at least 11 entries. Each
                // row gets a fresh IDInfo, so the mapping info is unchanged until SaveData copies
                // the rows back.
                for (var i = 0; i <= 10; i++)
                {
                    m_IDInfo[i] = new IDInfo();

                    // The row index is cast to SewerAssetType for the name. The name column is
                    // read-only because it identifies the row and is never saved.
                    m_IDInfo[i].Name = ((SewerAssetType)i).ToString();
                    m_IDInfo[i].IDPrefix = mappinginfos[i].IDPrefix;
                    m_IDInfo[i].IDStartingNum = mappinginfos[i].IDStartingNum;
                    m_IDInfo[i].IDIncrement = mappinginfos[i].IDIncrement;
                };

                // Locking Columns[0] relies on Name being the first column generated from IDInfo's
                // properties. Reordering those properties changes which column is read-only.
                grid.DataSource = m_IDInfo;
                gridView.Columns[0].OptionsColumn.ReadOnly = true;
            }

            chkEditAutoLength.Checked = m_pAssetRegInfo.EditAutoLength;
            txtLengthFactor.Text = m_pAssetRegInfo.LengthScale.ToString();
            txtAreaFactor.Text = m_pAssetRegInfo.AreaScale.ToString();
            chkAutoLinkDelete.Checked = m_pAssetRegInfo.EditAutoLink;
            chkInsertLinkJnt.Checked = m_pAssetRegInfo.InsertLinkJnt;
            chkMultiSelect.Checked = m_pAssetRegInfo.EditMultiSel;

            // Buffer and distance values are shown through ToString and are in map units, as the
            // tab's labels state.
            txtDistance.Text = m_pAssetRegInfo.EditSelectionBuffer.ToString();

            txtConnectivityBuffer.Text = m_pAssetRegInfo.EditConnectivityBuffer.ToString();
            txtMergeDistance.Text = m_pAssetRegInfo.EditMergeDist.ToString();

            chkAutoScenarioRedraw.Checked = m_pAssetRegInfo.ScenarioAutoMapRedraw;
            chkPreserveGISData.Checked = m_pAssetRegInfo.ScenarioPreserveGeodata;
            chkRemoveNotExisting.Checked = m_pAssetRegInfo.ScenarioRemoveNoExisting;
            chkHideInactive.Checked = m_pAssetRegInfo.ScenarioHideInactive;

            // Created here so SaveData can write the flow arrow settings without its own null
            // check.
            if (m_pAssetRegInfo.MapDisplayInfo == null) m_pAssetRegInfo.MapDisplayInfo = new MapDisplayInfo();
            chkFlowDirection.Checked = m_pAssetRegInfo.MapDisplayInfo.ShowFlowDirection;
            // An arrow size of 4 is written as the text "4", which matches the list item 4.
            cmbFlowArrowSize.Text = m_pAssetRegInfo.MapDisplayInfo.FlowArrowSize.ToString();

            chkAutoRefreshMapDisplay.Checked = m_pAssetRegInfo.MapDisplayAutoRefresh;
            // A stored precision of 3 shows as "3". A value above 6 still shows, only as text.
            cmbFlowDecimal.Text = m_pAssetRegInfo.FlowPrecision.ToString();
            cmbOutputDecimal.Text = m_pAssetRegInfo.OutputPrecision.ToString();

            // Setting Checked raises CheckedChanged only when the value actually changes, so the
            // enabled state of the dependent box is synced here directly.
            chkPreserveGISData_CheckedChanged(null, null);
            return true;
        }

        private bool SaveData()
        {
            // RegenerateInput and TraceActiveOnly come from the Analysis tab.
            m_pAssetRegInfo.RegenerateInput = chkRegenerateInput.Checked;
            m_pAssetRegInfo.TraceActiveOnly = chkTraceActiveOnly.Checked;

            //update module info
            AssetRegInfo pPreRegInfo = AssetService.GetInstance().AssetRegInfo;

            // m_IDInfo[0] stays null when ReadData found no mapping info, so there are no rows to
            // copy back.
            if (pPreRegInfo != null && pPreRegInfo.SewerMappingInfo != null && m_IDInfo[0] != null)
            {
                var mappinginfos = pPreRegInfo.SewerMappingInfo;

                // Rows go back by index. Name is not copied because it only labels the row.
                for (var i = 0; i <= 10; i++)
                {
                    mappinginfos[i].IDPrefix = m_IDInfo[i].IDPrefix;
                    mappinginfos[i].IDStartingNum = m_IDInfo[i].IDStartingNum;
                    mappinginfos[i].IDIncrement = m_IDInfo[i].IDIncrement;
                };

                grid.DataSource = m_IDInfo;
            }

            // Twin Builder tab
            m_pAssetRegInfo.EditAutoLength = chkEditAutoLength.Checked;
            m_pAssetRegInfo.LengthScale = StringHandling.Str2Dbl(txtLengthFactor.Text, 0);
            // A zero or negative factor is saved as 1. For example, "0" or "-2.5" becomes 1.
            if (m_pAssetRegInfo.LengthScale <= 0) m_pAssetRegInfo.LengthScale = 1;
            m_pAssetRegInfo.AreaScale = StringHandling.Str2Dbl(txtAreaFactor.Text, 0);
            if (m_pAssetRegInfo.AreaScale <= 0) m_pAssetRegInfo.AreaScale = 1;
            m_pAssetRegInfo.EditAutoLink = chkAutoLinkDelete.Checked;
            m_pAssetRegInfo.InsertLinkJnt = chkInsertLinkJnt.Checked;
            m_pAssetRegInfo.EditMultiSel = chkMultiSelect.Checked;

            // Unlike the scale factors, the three buffers have no lower bound, so a negative value
            // is saved as typed.
            m_pAssetRegInfo.EditSelectionBuffer = StringHandling.Str2Dbl(txtDistance.Text, 0);

            m_pAssetRegInfo.EditConnectivityBuffer = StringHandling.Str2Dbl(txtConnectivityBuffer.Text, 0);
            m_pAssetRegInfo.EditMergeDist = StringHandling.Str2Dbl(txtMergeDistance.Text, 0);

            // Scenario Control tab
            m_pAssetRegInfo.ScenarioAutoMapRedraw = (chkAutoScenarioRedraw.Enabled && chkAutoScenarioRedraw.Checked);
            m_pAssetRegInfo.ScenarioPreserveGeodata = chkPreserveGISData.Checked;
            m_pAssetRegInfo.ScenarioRemoveNoExisting = chkRemoveNotExisting.Checked;
            m_pAssetRegInfo.ScenarioHideInactive = chkHideInactive.Checked;

            // Map Display tab
            m_pAssetRegInfo.MapDisplayInfo.ShowFlowDirection = chkFlowDirection.Checked;
            // The list offers 1 to 15, but the text is typed freely and no range is enforced here.
            m_pAssetRegInfo.MapDisplayInfo.FlowArrowSize = StringHandling.Str2Int(cmbFlowArrowSize.Text, 0);
            // The arrow settings above go into MapDisplayInfo, which ReadData created if it was
            // missing, but this flag is stored on AssetRegInfo itself.
            m_pAssetRegInfo.MapDisplayAutoRefresh = chkAutoRefreshMapDisplay.Checked;

            m_pAssetRegInfo.FlowPrecision = StringHandling.Str2Int(cmbFlowDecimal.Text, 0);
            // Only the lower bound is enforced: "-3" saves 0. The list offers 0 to 6.
            if (m_pAssetRegInfo.FlowPrecision < 0) m_pAssetRegInfo.FlowPrecision = 0;
            // Same clamp as flow precision: "-1" saves 0 and "9" saves 9.
            m_pAssetRegInfo.OutputPrecision = StringHandling.Str2Int(cmbOutputDecimal.Text, 0);
            if (m_pAssetRegInfo.OutputPrecision < 0) m_pAssetRegInfo.OutputPrecision = 0;
            // Every path returns true, so okButton always closes the form after saving.
            return true;
        }
        /// <summary>
        /// Cancel has no handler. Its DialogResult closes a modal dialog without calling SaveData.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                this.Close();
            }
        }

        // reset flow arrow directions on the map
        private void btnResetDisplay_Click(object sender, EventArgs e)
        {
            // Saves first so the reset uses the arrow settings just entered.
            if (SaveData())
            {
                // SaveData writes the settings from every tab, not only Map Display, and the
                // dialog stays open. Cancel afterwards does not undo that save. The reset task is
                // not awaited, so the handler returns before the reset finishes.
                MappingTool.ResetMapAsync(-1);
            }
        }

        /// <summary>
        /// KeyPreview, set in the constructor, routes F1 here from whichever control has focus.
        /// </summary>
        private void frmSWMMRunOptions_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                // Identify which tab is open
                int pageNumber = 1;

                // The case numbers are tab positions in the order the pages are added to
                // tabControl1, not their page names. If tabs are reordered, these help page
                // numbers must be updated.
                switch (tabControl1.SelectedIndex)
                {
                    // Tabs are added as Analysis, ID Convention, Twin Builder, Connectivity,
                    // Scenario, Map Display. For example, index 2 is Twin Builder and opens help
                    // page 7.
                    case 0: pageNumber = 1; break;

                    case 1: pageNumber = 3; break;

                    case 2: pageNumber = 7; break;

                    case 3: pageNumber = 2; break;

                    case 4: pageNumber = 6; break;

                    case 5: pageNumber = 4; break;

                    case 6: pageNumber = 5; break;
                }
                AssetModule.AssetModule.ShowHelp(this, pageNumber);
                // Marking the key handled stops the focused control from also processing F1.
                e.Handled = true;
            }
        }

        private void chkPreserveGISData_CheckedChanged(object sender, EventArgs e)
        {
            // Removing non-existent features is only offered when existing GIS data is preserved.
            // Its checked value is still saved while disabled.
            chkRemoveNotExisting.Enabled = chkPreserveGISData.Checked;
        }

        /// <summary>
        /// Disposes the designer container first, then lets the base Form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control and wires the click, checked and key handlers. The order of
        /// tabControl1.Controls.Add sets the tab indexes that the F1 switch maps to help pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.okButton = new Button();
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.label14 = new Label();
            this.label15 = new Label();
            this.cmbOutputDecimal = new ComboBox();
            this.chkTraceActiveOnly = new CheckBox();
            this.label10 = new Label();
            this.chkRegenerateInput = new CheckBox();
            this.lblNodeDecimals = new Label();
            this.cmbFlowDecimal = new ComboBox();
            this.tabPage2 = new TabPage();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabPage7 = new TabPage();
            this.chkAutoLinkDelete = new CheckBox();
            this.chkInsertLinkJnt = new CheckBox();
            this.txtAreaFactor = new TextBox();
            this.lblAreaScaling = new Label();
            this.txtLengthFactor = new TextBox();
            this.lblLengthScaling = new Label();
            this.chkEditAutoLength = new CheckBox();
            this.tabPage3 = new TabPage();
            this.chkMultiSelect = new CheckBox();
            this.label9 = new Label();
            this.label7 = new Label();
            this.txtMergeDistance = new TextBox();
            this.label8 = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.label2 = new Label();
            this.txtConnectivityBuffer = new TextBox();
            this.label4 = new Label();
            this.label1 = new Label();
            this.txtDistance = new TextBox();
            this.label3 = new Label();
            this.tabPage4 = new TabPage();
            this.chkRemoveNotExisting = new CheckBox();
            this.chkHideInactive = new CheckBox();
            this.chkPreserveGISData = new CheckBox();
            this.chkAutoScenarioRedraw = new CheckBox();
            this.tabPage5 = new TabPage();
            this.chkAutoRefreshMapDisplay = new CheckBox();
            this.btnResetDisplay = new Button();
            this.cmbFlowArrowSize = new ComboBox();
            this.lblFlowArrowSize = new Label();
            this.chkFlowDirection = new CheckBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.tabPage7.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(15, 347);
            this.button1.Margin = new Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(552, 347);
            this.okButton.Margin = new Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Location = new System.Drawing.Point(15, 6);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(641, 333);
            this.tabControl1.TabIndex = 37;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label14);
            this.tabPage1.Controls.Add(this.label15);
            this.tabPage1.Controls.Add(this.cmbOutputDecimal);
            this.tabPage1.Controls.Add(this.chkTraceActiveOnly);
            this.tabPage1.Controls.Add(this.label10);
            this.tabPage1.Controls.Add(this.chkRegenerateInput);
            this.tabPage1.Controls.Add(this.lblNodeDecimals);
            this.tabPage1.Controls.Add(this.cmbFlowDecimal);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(633, 300);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Analysis";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(16, 17);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(122, 20);
            this.label14.TabIndex = 66;
            this.label14.Text = "Output precision:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(245, 17);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(108, 20);
            this.label15.TabIndex = 65;
            this.label15.Text = "decimal places";
            // 
            // cmbOutputDecimal
            // 
            this.cmbOutputDecimal.FormattingEnabled = true;
            this.cmbOutputDecimal.Location = new System.Drawing.Point(156, 14);
            this.cmbOutputDecimal.Name = "cmbOutputDecimal";
            this.cmbOutputDecimal.Size = new System.Drawing.Size(83, 28);
            this.cmbOutputDecimal.TabIndex = 64;
            // 
            // chkTraceActiveOnly
            // 
            this.chkTraceActiveOnly.AutoSize = true;
            this.chkTraceActiveOnly.Location = new System.Drawing.Point(16, 95);
            this.chkTraceActiveOnly.Margin = new Padding(3, 4, 3, 4);
            this.chkTraceActiveOnly.Name = "chkTraceActiveOnly";
            this.chkTraceActiveOnly.Size = new System.Drawing.Size(262, 24);
            this.chkTraceActiveOnly.TabIndex = 59;
            this.chkTraceActiveOnly.Text = "Trace network on active assets only";
            this.chkTraceActiveOnly.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 51);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(107, 20);
            this.label10.TabIndex = 51;
            this.label10.Text = "Flow precision:";
            // 
            // chkRegenerateInput
            // 
            this.chkRegenerateInput.AutoSize = true;
            this.chkRegenerateInput.Location = new System.Drawing.Point(16, 257);
            this.chkRegenerateInput.Margin = new Padding(3, 4, 3, 4);
            this.chkRegenerateInput.Name = "chkRegenerateInput";
            this.chkRegenerateInput.Size = new System.Drawing.Size(296, 24);
            this.chkRegenerateInput.TabIndex = 39;
            this.chkRegenerateInput.Text = "Re-generate input file before model run";
            this.chkRegenerateInput.UseVisualStyleBackColor = true;
            // 
            // lblNodeDecimals
            // 
            this.lblNodeDecimals.AutoSize = true;
            this.lblNodeDecimals.Location = new System.Drawing.Point(245, 51);
            this.lblNodeDecimals.Name = "lblNodeDecimals";
            this.lblNodeDecimals.Size = new System.Drawing.Size(108, 20);
            this.lblNodeDecimals.TabIndex = 50;
            this.lblNodeDecimals.Text = "decimal places";
            // 
            // cmbFlowDecimal
            // 
            this.cmbFlowDecimal.FormattingEnabled = true;
            this.cmbFlowDecimal.Location = new System.Drawing.Point(156, 48);
            this.cmbFlowDecimal.Name = "cmbFlowDecimal";
            this.cmbFlowDecimal.Size = new System.Drawing.Size(83, 28);
            this.cmbFlowDecimal.TabIndex = 49;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.grid);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(633, 300);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "ID Convention";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // grid
            // 
            this.grid.Dock = DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.MainView = this.gridView;
            this.grid.Margin = new Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Padding = new Padding(10);
            this.grid.Size = new System.Drawing.Size(627, 294);
            this.grid.TabIndex = 20;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            // 
            // gridView
            // 
            this.gridView.DetailHeight = 437;
            this.gridView.GridControl = this.grid;
            this.gridView.Name = "gridView";
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.chkAutoLinkDelete);
            this.tabPage7.Controls.Add(this.chkInsertLinkJnt);
            this.tabPage7.Controls.Add(this.txtAreaFactor);
            this.tabPage7.Controls.Add(this.lblAreaScaling);
            this.tabPage7.Controls.Add(this.txtLengthFactor);
            this.tabPage7.Controls.Add(this.lblLengthScaling);
            this.tabPage7.Controls.Add(this.chkEditAutoLength);
            this.tabPage7.Location = new System.Drawing.Point(4, 29);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(633, 300);
            this.tabPage7.TabIndex = 6;
            this.tabPage7.Text = "Twin Builder";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // chkAutoLinkDelete
            // 
            this.chkAutoLinkDelete.AutoSize = true;
            this.chkAutoLinkDelete.Location = new System.Drawing.Point(17, 116);
            this.chkAutoLinkDelete.Margin = new Padding(3, 4, 3, 4);
            this.chkAutoLinkDelete.Name = "chkAutoLinkDelete";
            this.chkAutoLinkDelete.Size = new System.Drawing.Size(154, 24);
            this.chkAutoLinkDelete.TabIndex = 73;
            this.chkAutoLinkDelete.Text = "Auto Link Deletion";
            this.chkAutoLinkDelete.UseVisualStyleBackColor = true;
            // 
            // chkInsertLinkJnt
            // 
            this.chkInsertLinkJnt.AutoSize = true;
            this.chkInsertLinkJnt.Location = new System.Drawing.Point(17, 158);
            this.chkInsertLinkJnt.Margin = new Padding(3, 4, 3, 4);
            this.chkInsertLinkJnt.Name = "chkInsertLinkJnt";
            this.chkInsertLinkJnt.Size = new System.Drawing.Size(478, 24);
            this.chkInsertLinkJnt.TabIndex = 72;
            this.chkInsertLinkJnt.Text = "Insert connecting nodes when creating a pump from a point feature";
            this.chkInsertLinkJnt.UseVisualStyleBackColor = true;
            // 
            // txtAreaFactor
            // 
            this.txtAreaFactor.Location = new System.Drawing.Point(429, 53);
            this.txtAreaFactor.Name = "txtAreaFactor";
            this.txtAreaFactor.Size = new System.Drawing.Size(71, 27);
            this.txtAreaFactor.TabIndex = 71;
            // 
            // lblAreaScaling
            // 
            this.lblAreaScaling.AutoSize = true;
            this.lblAreaScaling.Location = new System.Drawing.Point(277, 56);
            this.lblAreaScaling.Name = "lblAreaScaling";
            this.lblAreaScaling.Size = new System.Drawing.Size(136, 20);
            this.lblAreaScaling.TabIndex = 70;
            this.lblAreaScaling.Text = "Area scaling factor:";
            // 
            // txtLengthFactor
            // 
            this.txtLengthFactor.Location = new System.Drawing.Point(173, 53);
            this.txtLengthFactor.Name = "txtLengthFactor";
            this.txtLengthFactor.Size = new System.Drawing.Size(71, 27);
            this.txtLengthFactor.TabIndex = 69;
            // 
            // lblLengthScaling
            // 
            this.lblLengthScaling.AutoSize = true;
            this.lblLengthScaling.Location = new System.Drawing.Point(17, 56);
            this.lblLengthScaling.Name = "lblLengthScaling";
            this.lblLengthScaling.Size = new System.Drawing.Size(150, 20);
            this.lblLengthScaling.TabIndex = 68;
            this.lblLengthScaling.Text = "Length scaling factor:";
            // 
            // chkEditAutoLength
            // 
            this.chkEditAutoLength.AutoSize = true;
            this.chkEditAutoLength.Location = new System.Drawing.Point(17, 18);
            this.chkEditAutoLength.Margin = new Padding(3, 4, 3, 4);
            this.chkEditAutoLength.Name = "chkEditAutoLength";
            this.chkEditAutoLength.Size = new System.Drawing.Size(111, 24);
            this.chkEditAutoLength.TabIndex = 67;
            this.chkEditAutoLength.Text = "Auto-length";
            this.chkEditAutoLength.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.chkMultiSelect);
            this.tabPage3.Controls.Add(this.label9);
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Controls.Add(this.txtMergeDistance);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Controls.Add(this.label6);
            this.tabPage3.Controls.Add(this.label5);
            this.tabPage3.Controls.Add(this.label2);
            this.tabPage3.Controls.Add(this.txtConnectivityBuffer);
            this.tabPage3.Controls.Add(this.label4);
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Controls.Add(this.txtDistance);
            this.tabPage3.Controls.Add(this.label3);
            this.tabPage3.Location = new System.Drawing.Point(4, 29);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(633, 300);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Connectivity";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // chkMultiSelect
            // 
            this.chkMultiSelect.AutoSize = true;
            this.chkMultiSelect.Location = new System.Drawing.Point(390, 19);
            this.chkMultiSelect.Margin = new Padding(3, 4, 3, 4);
            this.chkMultiSelect.Name = "chkMultiSelect";
            this.chkMultiSelect.Size = new System.Drawing.Size(228, 24);
            this.chkMultiSelect.TabIndex = 72;
            this.chkMultiSelect.Text = "Allow multiple asset selection";
            this.chkMultiSelect.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 192);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(478, 20);
            this.label9.TabIndex = 62;
            this.label9.Text = "*** Search distance between junctions (for search vicinity junction tool).";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(300, 94);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(78, 20);
            this.label7.TabIndex = 61;
            this.label7.Text = "(map unit)";
            // 
            // txtMergeDistance
            // 
            this.txtMergeDistance.Location = new System.Drawing.Point(224, 91);
            this.txtMergeDistance.Margin = new Padding(3, 4, 3, 4);
            this.txtMergeDistance.Name = "txtMergeDistance";
            this.txtMergeDistance.Size = new System.Drawing.Size(68, 27);
            this.txtMergeDistance.TabIndex = 60;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(19, 94);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(194, 20);
            this.label8.TabIndex = 59;
            this.label8.Text = "Junction merge distance ***:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 161);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(512, 20);
            this.label6.TabIndex = 58;
            this.label6.Text = "** Buffering distance between assets (for connect. builder and GIS clean-up).";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 131);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(442, 20);
            this.label5.TabIndex = 57;
            this.label5.Text = "* Buffering distance of mouse click (for asset editing on the map).";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(298, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 20);
            this.label2.TabIndex = 56;
            this.label2.Text = "(map unit)";
            // 
            // txtConnectivityBuffer
            // 
            this.txtConnectivityBuffer.Location = new System.Drawing.Point(224, 56);
            this.txtConnectivityBuffer.Margin = new Padding(3, 4, 3, 4);
            this.txtConnectivityBuffer.Name = "txtConnectivityBuffer";
            this.txtConnectivityBuffer.Size = new System.Drawing.Size(68, 27);
            this.txtConnectivityBuffer.TabIndex = 55;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(19, 59);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(199, 20);
            this.label4.TabIndex = 54;
            this.label4.Text = "Connectivity search buffer **:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(300, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 20);
            this.label1.TabIndex = 44;
            this.label1.Text = "(map unit)";
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(224, 17);
            this.txtDistance.Margin = new Padding(3, 4, 3, 4);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(68, 27);
            this.txtDistance.TabIndex = 43;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(164, 20);
            this.label3.TabIndex = 42;
            this.label3.Text = "Asset selection buffer *:";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.chkRemoveNotExisting);
            this.tabPage4.Controls.Add(this.chkHideInactive);
            this.tabPage4.Controls.Add(this.chkPreserveGISData);
            this.tabPage4.Controls.Add(this.chkAutoScenarioRedraw);
            this.tabPage4.Location = new System.Drawing.Point(4, 29);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(633, 300);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Scenario";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // chkRemoveNotExisting
            // 
            this.chkRemoveNotExisting.AutoSize = true;
            this.chkRemoveNotExisting.Location = new System.Drawing.Point(41, 92);
            this.chkRemoveNotExisting.Name = "chkRemoveNotExisting";
            this.chkRemoveNotExisting.Size = new System.Drawing.Size(378, 24);
            this.chkRemoveNotExisting.TabIndex = 4;
            this.chkRemoveNotExisting.Text = "Remove non-existent features in the current scenario";
            this.chkRemoveNotExisting.UseVisualStyleBackColor = true;
            // 
            // chkHideInactive
            // 
            this.chkHideInactive.AutoSize = true;
            this.chkHideInactive.Location = new System.Drawing.Point(19, 131);
            this.chkHideInactive.Name = "chkHideInactive";
            this.chkHideInactive.Size = new System.Drawing.Size(182, 24);
            this.chkHideInactive.TabIndex = 3;
            this.chkHideInactive.Text = "Hide inactive elements";
            this.chkHideInactive.UseVisualStyleBackColor = true;
            // 
            // chkPreserveGISData
            // 
            this.chkPreserveGISData.AutoSize = true;
            this.chkPreserveGISData.Location = new System.Drawing.Point(19, 62);
            this.chkPreserveGISData.Name = "chkPreserveGISData";
            this.chkPreserveGISData.Size = new System.Drawing.Size(353, 24);
            this.chkPreserveGISData.TabIndex = 2;
            this.chkPreserveGISData.Text = "Preserve existing GIS data during map redrawing";
            this.chkPreserveGISData.UseVisualStyleBackColor = true;
            this.chkPreserveGISData.CheckedChanged += new EventHandler(this.chkPreserveGISData_CheckedChanged);
            // 
            // chkAutoScenarioRedraw
            // 
            this.chkAutoScenarioRedraw.AutoSize = true;
            this.chkAutoScenarioRedraw.Location = new System.Drawing.Point(19, 22);
            this.chkAutoScenarioRedraw.Name = "chkAutoScenarioRedraw";
            this.chkAutoScenarioRedraw.Size = new System.Drawing.Size(293, 24);
            this.chkAutoScenarioRedraw.TabIndex = 0;
            this.chkAutoScenarioRedraw.Text = "Auto map redraw on scenario switching";
            this.chkAutoScenarioRedraw.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.chkAutoRefreshMapDisplay);
            this.tabPage5.Controls.Add(this.btnResetDisplay);
            this.tabPage5.Controls.Add(this.cmbFlowArrowSize);
            this.tabPage5.Controls.Add(this.lblFlowArrowSize);
            this.tabPage5.Controls.Add(this.chkFlowDirection);
            this.tabPage5.Location = new System.Drawing.Point(4, 29);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(633, 300);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Map Display";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // chkAutoRefreshMapDisplay
            // 
            this.chkAutoRefreshMapDisplay.AutoSize = true;
            this.chkAutoRefreshMapDisplay.Location = new System.Drawing.Point(18, 70);
            this.chkAutoRefreshMapDisplay.Name = "chkAutoRefreshMapDisplay";
            this.chkAutoRefreshMapDisplay.Size = new System.Drawing.Size(273, 24);
            this.chkAutoRefreshMapDisplay.TabIndex = 22;
            this.chkAutoRefreshMapDisplay.Text = "Refresh map display after simulation";
            this.chkAutoRefreshMapDisplay.UseVisualStyleBackColor = true;
            // 
            // btnResetDisplay
            // 
            this.btnResetDisplay.Location = new System.Drawing.Point(458, 13);
            this.btnResetDisplay.Name = "btnResetDisplay";
            this.btnResetDisplay.Size = new System.Drawing.Size(145, 29);
            this.btnResetDisplay.TabIndex = 21;
            this.btnResetDisplay.Text = "Reset Display";
            this.btnResetDisplay.UseVisualStyleBackColor = true;
            this.btnResetDisplay.Click += new EventHandler(this.btnResetDisplay_Click);
            // 
            // cmbFlowArrowSize
            // 
            this.cmbFlowArrowSize.FormattingEnabled = true;
            this.cmbFlowArrowSize.Location = new System.Drawing.Point(359, 14);
            this.cmbFlowArrowSize.Name = "cmbFlowArrowSize";
            this.cmbFlowArrowSize.Size = new System.Drawing.Size(82, 28);
            this.cmbFlowArrowSize.TabIndex = 20;
            // 
            // lblFlowArrowSize
            // 
            this.lblFlowArrowSize.AutoSize = true;
            this.lblFlowArrowSize.Location = new System.Drawing.Point(249, 17);
            this.lblFlowArrowSize.Name = "lblFlowArrowSize";
            this.lblFlowArrowSize.Size = new System.Drawing.Size(81, 20);
            this.lblFlowArrowSize.TabIndex = 19;
            this.lblFlowArrowSize.Text = "Arrow size:";
            // 
            // chkFlowDirection
            // 
            this.chkFlowDirection.AutoSize = true;
            this.chkFlowDirection.Location = new System.Drawing.Point(18, 16);
            this.chkFlowDirection.Name = "chkFlowDirection";
            this.chkFlowDirection.Size = new System.Drawing.Size(203, 24);
            this.chkFlowDirection.TabIndex = 18;
            this.chkFlowDirection.Text = "Display conduit directions";
            this.chkFlowDirection.UseVisualStyleBackColor = true;
            // 
            // frmSWMMRunOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(671, 403);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSWMMRunOptions";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Digital Twin Options";
            this.KeyDown += new KeyEventHandler(this.frmSWMMRunOptions_KeyDown);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Row type bound to the ID Convention grid. It is copied from and back to the sewer
        /// mapping info by index.
        /// </summary>
        private class IDInfo
        {
            /// <summary>
            /// Filled from the SewerAssetType name of the row index and never written back.
            /// </summary>
            public string Name { get; set; }
            public string IDPrefix { get; set; }
            /// <summary>
            /// The starting number and increment are edited as ints in the grid and copied to
            /// mapping info unchanged by SaveData.
            /// </summary>
            public int IDStartingNum { get; set; }
            public int IDIncrement { get; set; }
        }
    }
}
