/*
 * Dialog that edits one LIDControl. Init keeps the object, fills the type list with eight names,
 * then ReadData selects the entry matching the object's Type and hands each sub-object to its own
 * property grid. Choosing a type shows that type's picture from imageList1 at the same index and
 * shows only the tab pages that type uses. OK writes the chosen index back as Type, sets m_bSave
 * and closes.
 */
using System;
using System.Windows.Forms;

using CyneTra.AssetModule;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule.SWMM
{
	
	/// <summary>
	/// LID 设置对话框
	/// </summary>
	internal class frmLIDControl : System.Windows.Forms.Form
	{
		/// <summary>
		/// The object being edited; set by Init, and its Type is rewritten on OK.
		/// </summary>
		public LIDControl m_pValue = null;
		private bool m_bDirty = false;
		private Label label1;
		private Button btnOK;
		private Button btnCancel;
		private DevExpress.XtraTab.XtraTabControl tab;
		private DevExpress.XtraTab.XtraTabPage tabPageSurface;
		private DevExpress.XtraTab.XtraTabPage tabPagePavement;
		private DevExpress.XtraTab.XtraTabPage tabPageSoil;
		private PictureBox pictureBox1;
		private ComboBox cmbType;
		private ImageList imageList1;
		private PropertyGrid gridSurface;
		private PropertyGrid gridPavement;
		private PropertyGrid gridSoil;
		private DevExpress.XtraTab.XtraTabPage tabPageStorage;
		private PropertyGrid gridStorage;
		private DevExpress.XtraTab.XtraTabPage tabPageDrain;
		private PropertyGrid gridDrain;
		private DevExpress.XtraTab.XtraTabPage tabPageDrainMat;
		private PropertyGrid gridDrainMat;
		private DevExpress.XtraTab.XtraTabPage tabPageRmv;
		private PropertyGrid gridRmv;

        private bool m_bIsUSUnit = true;
        /// <summary>
        /// True only after OK; Init resets it, so callers check it after the dialog closes.
        /// </summary>
        public bool m_bSave = false;

		public frmLIDControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Call before showing the form. pValue must not be null, because its AssetId is read at
        /// once.
        /// </summary>
        public bool Init(LIDControl pValue, bool bAddNew = false)
        {
			m_pValue = pValue;
			this.Text = "LID Control - " + pValue.AssetId;
			m_bDirty = bAddNew;
			m_bSave = false;
			// The combo must be filled before ReadData, which selects an item by index.
			if (!InitControls()) return false;
			
			return ReadData();
        }

        private bool InitControls()
        {
			cmbType.Items.Clear();
			cmbType.Items.Add("Bio-Retention Cell");
			cmbType.Items.Add("Rain Garden");
			cmbType.Items.Add("Green Roof");
			cmbType.Items.Add("Infiltration Trench");
			cmbType.Items.Add("Permeable Pavement");
			cmbType.Items.Add("Rain Barrel");
			cmbType.Items.Add("Rooftop Disconnection");
			cmbType.Items.Add("Vegetative Swale");
			return true;
        }
        private bool ReadData()
        {
			if (cmbType.Items.Count > 0)
				cmbType.SelectedIndex = (int)m_pValue.Type;
			gridSurface.SelectedObject = m_pValue.Surface;
			gridPavement.SelectedObject = m_pValue.Pavement;
			gridSoil.SelectedObject = m_pValue.Soil;
			gridStorage.SelectedObject = m_pValue.Storage;
			gridDrain.SelectedObject = m_pValue.Drain;
			gridDrainMat.SelectedObject = m_pValue.DrainMat;
			gridRmv.SelectedObject = m_pValue.PollutRmvs;
			return true;
		}

        private bool SaveData()
        {
			// Only Type is written here; the grids edit their objects themselves.
			m_pValue.Type = (LIDType)cmbType.SelectedIndex;
			return true;
        }
        private void SetLIDStatus()
        {
			// Index map follows the combo order. Example: 5 (Rain Barrel) hides Surface and shows
			// Storage and Drain; 2 (Green Roof) shows Surface, Soil and Drain Mat; 7 shows Surface
			// alone.
			tabPageSurface.PageVisible = cmbType.SelectedIndex != 5;
			tabPagePavement.PageVisible = cmbType.SelectedIndex == 4;
			tabPageSoil.PageVisible = (cmbType.SelectedIndex == 0 ||
				 cmbType.SelectedIndex == 1 ||
				 cmbType.SelectedIndex == 2 ||
				 cmbType.SelectedIndex == 4);
			tabPageStorage.PageVisible = (cmbType.SelectedIndex == 0 ||
				 cmbType.SelectedIndex == 3 ||
				 cmbType.SelectedIndex == 4 ||
				 cmbType.SelectedIndex == 5);
			tabPageDrain.PageVisible = (cmbType.SelectedIndex == 0 ||
				 cmbType.SelectedIndex == 3 ||
				 cmbType.SelectedIndex == 4 ||
				 cmbType.SelectedIndex == 5 ||
				 cmbType.SelectedIndex == 6);

			tabPageDrainMat.PageVisible = cmbType.SelectedIndex == 2;
			// The pollutant removal page is hidden for every type.
			tabPageRmv.PageVisible = false;
		}

		private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, which would be an invalid image index.
			if (cmbType.SelectedIndex < 0)
				return;
			// Image order matches the combo order, BC through VS.
			pictureBox1.Image = imageList1.Images[cmbType.SelectedIndex];
			SetLIDStatus();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (!SaveData()) return;
			m_pValue.Type = (LIDType)cmbType.SelectedIndex;
			m_bSave = true;
			this.Close();
		}

		private void cmbGrateType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetLIDStatus();
		}

		private void frmLIDControl_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview is on, so F1 reaches the form from any focused control.
			if(e.KeyCode==Keys.F1)
				CyneTra.AssetModule.AssetModule.ShowHelp(this, 39);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns imageList1, so disposing it frees the images.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLIDControl));
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tab = new DevExpress.XtraTab.XtraTabControl();
			this.tabPageSurface = new DevExpress.XtraTab.XtraTabPage();
			this.gridSurface = new System.Windows.Forms.PropertyGrid();
			this.tabPagePavement = new DevExpress.XtraTab.XtraTabPage();
			this.gridPavement = new System.Windows.Forms.PropertyGrid();
			this.tabPageSoil = new DevExpress.XtraTab.XtraTabPage();
			this.gridSoil = new System.Windows.Forms.PropertyGrid();
			this.tabPageStorage = new DevExpress.XtraTab.XtraTabPage();
			this.gridStorage = new System.Windows.Forms.PropertyGrid();
			this.tabPageDrain = new DevExpress.XtraTab.XtraTabPage();
			this.gridDrain = new System.Windows.Forms.PropertyGrid();
			this.tabPageDrainMat = new DevExpress.XtraTab.XtraTabPage();
			this.gridDrainMat = new System.Windows.Forms.PropertyGrid();
			this.tabPageRmv = new DevExpress.XtraTab.XtraTabPage();
			this.gridRmv = new System.Windows.Forms.PropertyGrid();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
			this.tab.SuspendLayout();
			this.tabPageSurface.SuspendLayout();
			this.tabPagePavement.SuspendLayout();
			this.tabPageSoil.SuspendLayout();
			this.tabPageStorage.SuspendLayout();
			this.tabPageDrain.SuspendLayout();
			this.tabPageDrainMat.SuspendLayout();
			this.tabPageRmv.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(67, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "LID type:";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(608, 296);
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
			this.btnCancel.Location = new System.Drawing.Point(330, 296);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(94, 29);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// tab
			// 
			this.tab.Location = new System.Drawing.Point(330, 11);
			this.tab.Name = "tab";
			this.tab.Padding = new System.Windows.Forms.Padding(5);
			this.tab.SelectedTabPage = this.tabPageSurface;
			this.tab.Size = new System.Drawing.Size(373, 279);
			this.tab.TabIndex = 5;
			this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageSurface,
            this.tabPagePavement,
            this.tabPageSoil,
            this.tabPageStorage,
            this.tabPageDrain,
            this.tabPageDrainMat,
            this.tabPageRmv});
			// 
			// tabPageSurface
			// 
			this.tabPageSurface.Controls.Add(this.gridSurface);
			this.tabPageSurface.Name = "tabPageSurface";
			this.tabPageSurface.Size = new System.Drawing.Size(371, 249);
			this.tabPageSurface.Text = "Surface";
			// 
			// gridSurface
			// 
			this.gridSurface.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridSurface.Location = new System.Drawing.Point(0, 0);
			this.gridSurface.Name = "gridSurface";
			this.gridSurface.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridSurface.Size = new System.Drawing.Size(371, 249);
			this.gridSurface.TabIndex = 3;
			// 
			// tabPagePavement
			// 
			this.tabPagePavement.Controls.Add(this.gridPavement);
			this.tabPagePavement.Name = "tabPagePavement";
			this.tabPagePavement.Size = new System.Drawing.Size(371, 249);
			this.tabPagePavement.Text = "Pavement";
			// 
			// gridPavement
			// 
			this.gridPavement.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridPavement.Location = new System.Drawing.Point(0, 0);
			this.gridPavement.Name = "gridPavement";
			this.gridPavement.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridPavement.Size = new System.Drawing.Size(371, 249);
			this.gridPavement.TabIndex = 4;
			// 
			// tabPageSoil
			// 
			this.tabPageSoil.Controls.Add(this.gridSoil);
			this.tabPageSoil.Name = "tabPageSoil";
			this.tabPageSoil.Size = new System.Drawing.Size(371, 249);
			this.tabPageSoil.Text = "Soil";
			// 
			// gridSoil
			// 
			this.gridSoil.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridSoil.Location = new System.Drawing.Point(0, 0);
			this.gridSoil.Name = "gridSoil";
			this.gridSoil.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridSoil.Size = new System.Drawing.Size(371, 249);
			this.gridSoil.TabIndex = 4;
			// 
			// tabPageStorage
			// 
			this.tabPageStorage.Controls.Add(this.gridStorage);
			this.tabPageStorage.Name = "tabPageStorage";
			this.tabPageStorage.Size = new System.Drawing.Size(371, 249);
			this.tabPageStorage.Text = "Storage";
			// 
			// gridStorage
			// 
			this.gridStorage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridStorage.Location = new System.Drawing.Point(0, 0);
			this.gridStorage.Name = "gridStorage";
			this.gridStorage.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridStorage.Size = new System.Drawing.Size(371, 249);
			this.gridStorage.TabIndex = 4;
			// 
			// tabPageDrain
			// 
			this.tabPageDrain.Controls.Add(this.gridDrain);
			this.tabPageDrain.Name = "tabPageDrain";
			this.tabPageDrain.Size = new System.Drawing.Size(371, 249);
			this.tabPageDrain.Text = "Drain";
			// 
			// gridDrain
			// 
			this.gridDrain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridDrain.Location = new System.Drawing.Point(0, 0);
			this.gridDrain.Name = "gridDrain";
			this.gridDrain.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridDrain.Size = new System.Drawing.Size(371, 249);
			this.gridDrain.TabIndex = 4;
			// 
			// tabPageDrainMat
			// 
			this.tabPageDrainMat.Controls.Add(this.gridDrainMat);
			this.tabPageDrainMat.Name = "tabPageDrainMat";
			this.tabPageDrainMat.Size = new System.Drawing.Size(371, 249);
			this.tabPageDrainMat.Text = "Drain Mat";
			// 
			// gridDrainMat
			// 
			this.gridDrainMat.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridDrainMat.Location = new System.Drawing.Point(0, 0);
			this.gridDrainMat.Name = "gridDrainMat";
			this.gridDrainMat.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridDrainMat.Size = new System.Drawing.Size(371, 249);
			this.gridDrainMat.TabIndex = 4;
			// 
			// tabPageRmv
			// 
			this.tabPageRmv.Controls.Add(this.gridRmv);
			this.tabPageRmv.Name = "tabPageRmv";
			this.tabPageRmv.Size = new System.Drawing.Size(371, 249);
			this.tabPageRmv.Text = "Pollut. Rmv.";
			// 
			// gridRmv
			// 
			this.gridRmv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridRmv.Location = new System.Drawing.Point(0, 0);
			this.gridRmv.Name = "gridRmv";
			this.gridRmv.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.gridRmv.Size = new System.Drawing.Size(371, 249);
			this.gridRmv.TabIndex = 4;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.ErrorImage = null;
			this.pictureBox1.Location = new System.Drawing.Point(15, 45);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(309, 244);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			// 
			// cmbType
			// 
			this.cmbType.FormattingEnabled = true;
			this.cmbType.Location = new System.Drawing.Point(125, 11);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(199, 28);
			this.cmbType.TabIndex = 7;
			this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "BC.png");
			this.imageList1.Images.SetKeyName(1, "RG.png");
			this.imageList1.Images.SetKeyName(2, "GR.png");
			this.imageList1.Images.SetKeyName(3, "IT.png");
			this.imageList1.Images.SetKeyName(4, "PP.png");
			this.imageList1.Images.SetKeyName(5, "RB.png");
			this.imageList1.Images.SetKeyName(6, "RD.png");
			this.imageList1.Images.SetKeyName(7, "VS.png");
			// 
			// frmLIDControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(718, 342);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.tab);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLIDControl";
			this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LID Control";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmLIDControl_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
			this.tab.ResumeLayout(false);
			this.tabPageSurface.ResumeLayout(false);
			this.tabPagePavement.ResumeLayout(false);
			this.tabPageSoil.ResumeLayout(false);
			this.tabPageStorage.ResumeLayout(false);
			this.tabPageDrain.ResumeLayout(false);
			this.tabPageDrainMat.ResumeLayout(false);
			this.tabPageRmv.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
