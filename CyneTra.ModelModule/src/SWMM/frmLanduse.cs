/*
 * A modal dialog that edits one land-use object in place. Init stores the object, titles the
 * window with its asset id, and binds a property grid and two grids to the object's properties and
 * its buildup and washoff lists. Each toolbar handler changes the bound list directly and then
 * refreshes its grid view, so every edit reaches the object at once rather than on OK, and Cancel
 * rolls nothing back. OK sets a public save flag that the caller can read after the dialog closes.
 * Init must run before any list handler, because each of them dereferences the stored object.
 */
namespace CyneTra.ModelModule.SWMM
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CyneTra.Core.SWMM;
	using CyneTra.Editor.SWMM;
	using Application;
	using System.Windows.Forms;
	using Core.Common;
	using AssetModule;

	/// <summary>Summary description for frmLanduse.</summary>
	internal class frmLanduse : System.Windows.Forms.Form
	{
        #region Members

        /// <summary>The m_p value</summary>
        public Editor.SWMM.Landuse m_pValue;
        /// <summary>The m_b dirty</summary>
        Boolean m_bDirty;
        /// <summary>The m_b is us unit</summary>
        Boolean m_bIsUSUnit = true;
        /// <summary>The m_b save</summary>
        public Boolean m_bSave = false;

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPageGeneral;
        private DevExpress.XtraTab.XtraTabPage tabPageBuildup;
        private DevExpress.XtraTab.XtraTabPage tabPageWashoff;
        private System.Windows.Forms.PropertyGrid gridGeneral;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnBuildupLoad;
        private System.Windows.Forms.ToolStripButton btnBuildupClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnBuildupAdd;
        private System.Windows.Forms.ToolStripButton btnBuildupDelete;
        /// <summary>
        /// These grids have no data source until ReadData assigns the land use's lists to them.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridBuildup;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewBuildup;
        private DevExpress.XtraGrid.GridControl gridWashoff;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewWashoff;
        private System.Windows.Forms.ToolStrip toolWashoff;
        private System.Windows.Forms.ToolStripButton btnWashoffLoad;
        private System.Windows.Forms.ToolStripButton btnWashoffClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnWashoffAdd;
        private System.Windows.Forms.ToolStripButton btnWashoffDelete;

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;

        #endregion Members

        /// <summary>Initializes a new instance of the <see cref="frmLanduse" /> class.</summary>
        public frmLanduse()
		{
			// Builds the controls and wires the click and key handlers; nothing is bound to data
			// until Init is called.
			InitializeComponent();
		}

        /// <summary>Initializes the specified p value.</summary>
        /// <param name="pValue">The p value.</param>
        /// <param name="bAddNew">if set to <c>true</c> [b add new].</param>
        /// <returns>System.Boolean</returns>
        public Boolean Init(Editor.SWMM.Landuse pValue, Boolean bAddNew = false)
        {
            // The object is kept by reference, so the grids and the property grid edit the
            // caller's own instance.
            m_pValue = pValue;
            Text = "Land Use - " + pValue.AssetId;

            m_bDirty = bAddNew;
            // Resets the flag so that a reused form does not report a previous OK.
            m_bSave = false;

            if (!InitControls())
                return false;
            // Init's result comes from ReadData, which returns true on every path shown.
            return ReadData();
        }

        /// <summary>Inits the controls.</summary>
        /// <returns>Boolean</returns>
        private Boolean InitControls()
		{
			return true;
        }

        /// <summary>Reads the data.</summary>
        /// <returns>System.Boolean</returns>
        private Boolean ReadData()
        {
            // The PropertyGrid shows the object's public properties and writes each edit straight
            // back to it.
            gridGeneral.SelectedObject = m_pValue;

            // A null list is replaced with an empty one before binding, which also changes the
            // caller's object; this lets the Add and Load handlers append without checking for
            // null.
            if (m_pValue.Buildups == null)
                m_pValue.Buildups = new List<Buildup>();

            if (m_pValue.Washoffs == null)
                m_pValue.Washoffs = new List<Washoff>();

            // The grid is bound to the list itself, so the handlers below change the list and then
            // call RefreshData to make the view show the change.
            gridBuildup.DataSource = m_pValue.Buildups;
            gridViewBuildup.OptionsView.ShowGroupPanel = false;

            gridWashoff.DataSource = m_pValue.Washoffs;
            gridViewWashoff.OptionsView.ShowGroupPanel = false;
            return true;
        }

        /// <summary>Saves the data.</summary>
        /// <returns>System.Boolean</returns>
        private Boolean SaveData()
        {
            return true;
        }

        /// <summary>Handles the Click event of the btnOK control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        void btnOK_Click(object sender, EventArgs e)
		{
			// SaveData returns true, so OK always sets the save flag and closes.
			if (! SaveData())
				return;

            // The button's DialogResult is OK as well, so the caller sees both the result and this
            // flag.
            m_bSave = true;

            Close();
		}

        /// <summary>Handles the Click event of the btnBuildupLoad control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnBuildupLoad_Click(object sender, EventArgs e)
        {
            // If the shared model service has no SWMM model info, the click does nothing; if it
            // has no pollutants, an error message is shown instead.
            var scenario = ModelService.GetInstance().SWMMModelInfo;
            if (scenario == null) return;

            if (scenario.Pollutants == null || scenario.Pollutants.Count < 1)
            {
                ServiceModule.ShowMsg("There are no pollutants in this scenario.", MessageCategory.Error);
                return;
            }

            // Adds one row per scenario pollutant that has no row yet, matching on AssetId. For
            // example, with pollutants A, B and C and an existing buildup for B, rows for A and C
            // are added with their other fields left at defaults; a second click adds nothing.
            foreach (Pollutant p in scenario.Pollutants)
            {
                var lu = m_pValue.Buildups.FirstOrDefault(x => x.Pollutant == p.AssetId);
                if (lu != null) continue;

                var olu = new Buildup();
                olu.Pollutant = p.AssetId;
                m_pValue.Buildups.Add(olu);
                // The view is refreshed after each row is added, once per new pollutant.
                gridViewBuildup.RefreshData();
            }
        }

        /// <summary>Handles the Click event of the btnBuildupClear control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnBuildupClear_Click(object sender, EventArgs e)
        {
            // Clear empties the shared list in place, so the removal is already on the object
            // before OK or Cancel.
            if (m_pValue.Buildups == null) return;

            m_pValue.Buildups.Clear();
            gridViewBuildup.RefreshData();
        }

        /// <summary>Handles the Click event of the btnBuildupAdd control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnBuildupAdd_Click(object sender, EventArgs e)
        {
            if (m_pValue.Buildups == null) return;

            // The new row has no pollutant set, and nothing prevents it from repeating a pollutant
            // that already has a row; the user fills it in within the grid.
            m_pValue.Buildups.Add(new Buildup());
            gridViewBuildup.RefreshData();
        }

        /// <summary>Handles the Click event of the btnBuildupDelete control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnBuildupDelete_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is focused or the focused row is not a Buildup.
            if (gridViewBuildup.GetFocusedRow() == null) return;

            var lu = gridViewBuildup.GetFocusedRow() as Buildup;
            if (lu == null) return;

            if (m_pValue.Buildups != null)
            {
                // List.Remove uses the object's equality and removes only the first match.
                m_pValue.Buildups.Remove(lu);
                gridViewBuildup.RefreshData();
            }
        }

        /// <summary>Handles the Click event of the btnWashoffLoad control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnWashoffLoad_Click(object sender, EventArgs e)
        {
            // Same as the buildup load, but it fills the washoff list and refreshes the washoff
            // view.
            var scenario = ModelService.GetInstance().SWMMModelInfo;
            if (scenario == null) return;

            if (scenario.Pollutants == null || scenario.Pollutants.Count < 1)
            {
                ServiceModule.ShowMsg("There are no pollutants in this scenario.", MessageCategory.Error);
                return;
            }

            // Pollutants that already have a washoff row, matched by AssetId, are skipped, so
            // repeated clicks add no duplicates.
            foreach (Pollutant p in scenario.Pollutants)
            {
                var lu = m_pValue.Washoffs.FirstOrDefault(x => x.Pollutant == p.AssetId);
                if (lu != null) continue;

                var olu = new Washoff();
                olu.Pollutant = p.AssetId;
                m_pValue.Washoffs.Add(olu);
                gridViewWashoff.RefreshData();
            }
        }

        /// <summary>Handles the Click event of the btnWashoffClear control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnWashoffClear_Click(object sender, EventArgs e)
        {
            if (m_pValue.Washoffs == null) return;

            // Empties the washoff list in place; the change stays even if the dialog is cancelled.
            m_pValue.Washoffs.Clear();
            gridViewWashoff.RefreshData();
        }

        /// <summary>Handles the Click event of the btnWashoffAdd control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnWashoffAdd_Click(object sender, EventArgs e)
        {
            if (m_pValue.Washoffs == null) return;

            // Adds a blank washoff row without a pollutant; duplicates are allowed here.
            m_pValue.Washoffs.Add(new Washoff());
            gridViewWashoff.RefreshData();
        }

        /// <summary>Handles the Click event of the btnWashoffDelete control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnWashoffDelete_Click(object sender, EventArgs e)
        {
            // Returns when no row is focused or the focused row is not a Washoff.
            if (gridViewWashoff.GetFocusedRow() == null) return;

            var lu = gridViewWashoff.GetFocusedRow() as Washoff;
            if (lu == null) return;

            if (m_pValue.Washoffs != null)
            {
                m_pValue.Washoffs.Remove(lu);
                gridViewWashoff.RefreshData();
            }
        }

        /// <summary>Handles the KeyDown event of the frmLanduse control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void frmLanduse_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees F1 before the focused control and opens help with
            // the number 38 for this form.
            if (e.KeyCode == Keys.F1)
                CyneTra.AssetModule.AssetModule.ShowHelp(this, 38);
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer container when called from Dispose, then lets the base
            // form release its controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>Required method for Designer support.</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLanduse));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageGeneral = new DevExpress.XtraTab.XtraTabPage();
            this.gridGeneral = new System.Windows.Forms.PropertyGrid();
            this.tabPageBuildup = new DevExpress.XtraTab.XtraTabPage();
            this.gridBuildup = new DevExpress.XtraGrid.GridControl();
            this.gridViewBuildup = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnBuildupLoad = new System.Windows.Forms.ToolStripButton();
            this.btnBuildupClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBuildupAdd = new System.Windows.Forms.ToolStripButton();
            this.btnBuildupDelete = new System.Windows.Forms.ToolStripButton();
            this.tabPageWashoff = new DevExpress.XtraTab.XtraTabPage();
            this.gridWashoff = new DevExpress.XtraGrid.GridControl();
            this.gridViewWashoff = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolWashoff = new System.Windows.Forms.ToolStrip();
            this.btnWashoffLoad = new System.Windows.Forms.ToolStripButton();
            this.btnWashoffClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnWashoffAdd = new System.Windows.Forms.ToolStripButton();
            this.btnWashoffDelete = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageBuildup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBuildup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBuildup)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageWashoff.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWashoff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWashoff)).BeginInit();
            this.toolWashoff.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(608, 407);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(15, 406);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // tab
            // 
            this.tab.Location = new System.Drawing.Point(15, 17);
            this.tab.Name = "tab";
            this.tab.Padding = new System.Windows.Forms.Padding(5);
            this.tab.SelectedTabPage = this.tabPageGeneral;
            this.tab.Size = new System.Drawing.Size(687, 384);
            this.tab.TabIndex = 5;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageGeneral,
            this.tabPageBuildup,
            this.tabPageWashoff});
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.gridGeneral);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new System.Drawing.Size(685, 354);
            this.tabPageGeneral.Text = "General";
            // 
            // gridGeneral
            // 
            this.gridGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridGeneral.Location = new System.Drawing.Point(0, 0);
            this.gridGeneral.Name = "gridGeneral";
            this.gridGeneral.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.gridGeneral.Size = new System.Drawing.Size(685, 354);
            this.gridGeneral.TabIndex = 3;
            // 
            // tabPageBuildup
            // 
            this.tabPageBuildup.Controls.Add(this.gridBuildup);
            this.tabPageBuildup.Controls.Add(this.toolStrip1);
            this.tabPageBuildup.Name = "tabPageBuildup";
            this.tabPageBuildup.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageBuildup.Size = new System.Drawing.Size(685, 354);
            this.tabPageBuildup.Text = "Buildup";
            // 
            // gridBuildup
            // 
            this.gridBuildup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridBuildup.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridBuildup.Location = new System.Drawing.Point(5, 32);
            this.gridBuildup.MainView = this.gridViewBuildup;
            this.gridBuildup.Margin = new System.Windows.Forms.Padding(4);
            this.gridBuildup.Name = "gridBuildup";
            this.gridBuildup.Size = new System.Drawing.Size(675, 317);
            this.gridBuildup.TabIndex = 27;
            this.gridBuildup.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewBuildup});
            // 
            // gridViewBuildup
            // 
            this.gridViewBuildup.DetailHeight = 431;
            this.gridViewBuildup.GridControl = this.gridBuildup;
            this.gridViewBuildup.Name = "gridViewBuildup";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnBuildupLoad,
            this.btnBuildupClear,
            this.toolStripSeparator3,
            this.btnBuildupAdd,
            this.btnBuildupDelete});
            this.toolStrip1.Location = new System.Drawing.Point(5, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(675, 27);
            this.toolStrip1.TabIndex = 26;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnBuildupLoad
            // 
            this.btnBuildupLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnBuildupLoad.Image")));
            this.btnBuildupLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBuildupLoad.Name = "btnBuildupLoad";
            this.btnBuildupLoad.Size = new System.Drawing.Size(134, 24);
            this.btnBuildupLoad.Text = "Load Pollutants";
            this.btnBuildupLoad.Click += new System.EventHandler(this.btnBuildupLoad_Click);
            // 
            // btnBuildupClear
            // 
            this.btnBuildupClear.Image = ((System.Drawing.Image)(resources.GetObject("btnBuildupClear.Image")));
            this.btnBuildupClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBuildupClear.Name = "btnBuildupClear";
            this.btnBuildupClear.Size = new System.Drawing.Size(67, 24);
            this.btnBuildupClear.Text = "Clear";
            this.btnBuildupClear.Click += new System.EventHandler(this.btnBuildupClear_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnBuildupAdd
            // 
            this.btnBuildupAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnBuildupAdd.Image")));
            this.btnBuildupAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBuildupAdd.Name = "btnBuildupAdd";
            this.btnBuildupAdd.Size = new System.Drawing.Size(61, 24);
            this.btnBuildupAdd.Text = "Add";
            this.btnBuildupAdd.Click += new System.EventHandler(this.btnBuildupAdd_Click);
            // 
            // btnBuildupDelete
            // 
            this.btnBuildupDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnBuildupDelete.Image")));
            this.btnBuildupDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBuildupDelete.Name = "btnBuildupDelete";
            this.btnBuildupDelete.Size = new System.Drawing.Size(77, 24);
            this.btnBuildupDelete.Text = "Delete";
            this.btnBuildupDelete.Click += new System.EventHandler(this.btnBuildupDelete_Click);
            // 
            // tabPageWashoff
            // 
            this.tabPageWashoff.Controls.Add(this.gridWashoff);
            this.tabPageWashoff.Controls.Add(this.toolWashoff);
            this.tabPageWashoff.Name = "tabPageWashoff";
            this.tabPageWashoff.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageWashoff.Size = new System.Drawing.Size(685, 354);
            this.tabPageWashoff.Text = "Washoff";
            // 
            // gridWashoff
            // 
            this.gridWashoff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridWashoff.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridWashoff.Location = new System.Drawing.Point(5, 32);
            this.gridWashoff.MainView = this.gridViewWashoff;
            this.gridWashoff.Margin = new System.Windows.Forms.Padding(4);
            this.gridWashoff.Name = "gridWashoff";
            this.gridWashoff.Size = new System.Drawing.Size(675, 317);
            this.gridWashoff.TabIndex = 28;
            this.gridWashoff.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewWashoff});
            // 
            // gridViewWashoff
            // 
            this.gridViewWashoff.DetailHeight = 431;
            this.gridViewWashoff.GridControl = this.gridWashoff;
            this.gridViewWashoff.Name = "gridViewWashoff";
            // 
            // toolWashoff
            // 
            this.toolWashoff.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolWashoff.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnWashoffLoad,
            this.btnWashoffClear,
            this.toolStripSeparator1,
            this.btnWashoffAdd,
            this.btnWashoffDelete});
            this.toolWashoff.Location = new System.Drawing.Point(5, 5);
            this.toolWashoff.Name = "toolWashoff";
            this.toolWashoff.Size = new System.Drawing.Size(675, 27);
            this.toolWashoff.TabIndex = 27;
            this.toolWashoff.Text = "toolStrip2";
            // 
            // btnWashoffLoad
            // 
            this.btnWashoffLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnWashoffLoad.Image")));
            this.btnWashoffLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWashoffLoad.Name = "btnWashoffLoad";
            this.btnWashoffLoad.Size = new System.Drawing.Size(134, 24);
            this.btnWashoffLoad.Text = "Load Pollutants";
            this.btnWashoffLoad.Click += new System.EventHandler(this.btnWashoffLoad_Click);
            // 
            // btnWashoffClear
            // 
            this.btnWashoffClear.Image = ((System.Drawing.Image)(resources.GetObject("btnWashoffClear.Image")));
            this.btnWashoffClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWashoffClear.Name = "btnWashoffClear";
            this.btnWashoffClear.Size = new System.Drawing.Size(67, 24);
            this.btnWashoffClear.Text = "Clear";
            this.btnWashoffClear.Click += new System.EventHandler(this.btnWashoffClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnWashoffAdd
            // 
            this.btnWashoffAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnWashoffAdd.Image")));
            this.btnWashoffAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWashoffAdd.Name = "btnWashoffAdd";
            this.btnWashoffAdd.Size = new System.Drawing.Size(61, 24);
            this.btnWashoffAdd.Text = "Add";
            this.btnWashoffAdd.Click += new System.EventHandler(this.btnWashoffAdd_Click);
            // 
            // btnWashoffDelete
            // 
            this.btnWashoffDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnWashoffDelete.Image")));
            this.btnWashoffDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWashoffDelete.Name = "btnWashoffDelete";
            this.btnWashoffDelete.Size = new System.Drawing.Size(77, 24);
            this.btnWashoffDelete.Text = "Delete";
            this.btnWashoffDelete.Click += new System.EventHandler(this.btnWashoffDelete_Click);
            // 
            // frmLanduse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(718, 449);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLanduse";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Land Use";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmLanduse_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageBuildup.ResumeLayout(false);
            this.tabPageBuildup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBuildup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBuildup)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageWashoff.ResumeLayout(false);
            this.tabPageWashoff.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWashoff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWashoff)).EndInit();
            this.toolWashoff.ResumeLayout(false);
            this.toolWashoff.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
	}
}
