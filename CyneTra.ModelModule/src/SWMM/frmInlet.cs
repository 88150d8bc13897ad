/*
 * Shows a dialog that edits one Inlet. Init stores the object, fills the fixed combo lists and
 * then copies the inlet's fields into the controls. Choosing an inlet type swaps the picture and
 * shows only the tab pages that apply, through SetInletStatus. OK writes every control back into
 * the inlet and raises m_bSave. Combo indexes are cast straight to and from the InletType,
 * GrateType and ThroatAngle enums, so the list order and the enum order must agree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Editor.SWMM;
using CyneTra.AquaView.Contracts;
namespace CyneTra.ModelModule.SWMM
{
	internal class frmInlet : Form
	{
		private bool m_bIsUSUnit = true;

		/// <summary>
		/// The inlet being edited. ReadData fills the controls from it, and SaveData writes the
		/// controls back into it.
		/// </summary>
		public Inlet m_pValue;

		/// <summary>
		/// Stays false until OK succeeds, so the caller can check it after the dialog closes. Init
		/// resets it for each new edit.
		/// </summary>
		public bool m_bSave = false;

		private bool m_bDirty;

		private System.ComponentModel.IContainer components = null;

		private Label label1;

		private Button btnOK;

		private Button btnCancel;

		private DevExpress.XtraTab.XtraTabControl tab;

		private DevExpress.XtraTab.XtraTabPage tabPageGrate;

		private DevExpress.XtraTab.XtraTabPage tabPageCurb;

		private TextBox txtLength;

		private Label lblLength;

		private ComboBox cmbGrateType;

		private Label lblGrateType;

		private PictureBox pictureBox1;

		private Label lblWithUnit;

		private TextBox txtWidth;

		private Label label4;

		private Label lblLengthUnit;

		private Label lblSplashUnit;

		private TextBox txtSplash;

		private Label lblSplash;

		private TextBox txtOpen;

		private Label lblOpen;

		private Label lblHeightUnit;

		private TextBox txtHeight;

		private Label lblHeight;

		private Label lblCurbLengthUnit;

		private TextBox txtCurbLength;

		private Label lblCurbLength;

		private ComboBox cmbThroat;

		private Label lblThroat;

		private DevExpress.XtraTab.XtraTabPage tabPageCustom;

		private ComboBox cmbCurve;

		private Label lblCurve;

		private ComboBox cmbType;

		private ImageList imageList1;

		public frmInlet()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Must run before the dialog is shown, because the combo lists stay empty until then. It
		/// returns false only if InitControls fails. ReadData's result is returned as is.
		/// </summary>
		public bool Init(Inlet pValue, bool bAddNew = false)
		{
			m_pValue = pValue;
			base.Text = "Inlet - " + pValue.AssetId;
			// A new inlet starts out dirty.
			m_bDirty = bAddNew;
			m_bSave = false;
			if (!InitControls())
			{
				return false;
			}
			return ReadData();
		}

		/// <summary>
		/// Each list is cleared before it is filled, so a second Init does not duplicate items. The
		/// seven cmbType items follow the image list order, from Grate.png at 0 to Custom.png at 6.
		/// </summary>
		private bool InitControls()
		{
			cmbType.Items.Clear();
			cmbType.Items.Add("Grate");
			cmbType.Items.Add("Curb Opening");
			cmbType.Items.Add("Combination");
			cmbType.Items.Add("Slotted Drain");
			cmbType.Items.Add("Drop Grate");
			cmbType.Items.Add("Drop Curb");
			cmbType.Items.Add("Custom");
			cmbGrateType.Items.Clear();
			// The list index equals the enum value, so the range from P_BAR to GENERIC_VANE must
			// stay contiguous.
			for (GrateType grateType = GrateType.P_BAR; grateType <= GrateType.GENERIC_VANE; grateType++)
			{
				cmbGrateType.Items.Add(grateType.ToString());
			}
			cmbThroat.Items.Clear();
			// This follows the same contiguity rule as the grate loop: index N is the ThroatAngle
			// with value N.
			for (ThroatAngle throatAngle = ThroatAngle.H_V; throatAngle <= ThroatAngle.INCLINED; throatAngle++)
			{
				cmbThroat.Items.Add(throatAngle.ToString());
			}
			return true;
		}

		private bool ReadData()
		{
			if (cmbType.Items.Count > 0)
			{
				// Item order in cmbType must match the InletType values, because the index is cast
				// both ways and also picks the picture. Setting it raises SelectedIndexChanged,
				// which shows the picture and the matching tabs.
				cmbType.SelectedIndex = (int)m_pValue.Type;
			}
			// This is set after the type so that, when the index changes, its event reruns
			// SetInletStatus with the loaded grate type. That keeps the open-fraction and
			// splash-velocity fields in step.
			cmbGrateType.SelectedIndex = (int)m_pValue.GrateType;
			txtLength.Text = m_pValue.Length.ToString();
			txtWidth.Text = m_pValue.Width.ToString();
			txtOpen.Text = m_pValue.Aopen.ToString();
			txtSplash.Text = m_pValue.Vsplash.ToString();
			txtCurbLength.Text = m_pValue.CurbLength.ToString();
			txtHeight.Text = m_pValue.Height.ToString();
			// Setting an index above the last list item makes the ComboBox throw
			// ArgumentOutOfRangeException.
			cmbThroat.SelectedIndex = (int)m_pValue.Throat;
			// The curve box is editable, so a typed ID is kept even when it is not in the list.
			cmbCurve.Text = m_pValue.Curve;
			return true;
		}

		/// <summary>
		/// Fields on hidden pages are saved too. A Grate inlet therefore keeps its curb length and
		/// height as loaded or typed. Each text goes through Str2Dbl with 0.0 as its second
		/// argument. The method always returns true, so OK always closes the form.
		/// </summary>
		private bool SaveData()
		{
			m_pValue.Type = (InletType)cmbType.SelectedIndex;
			m_pValue.GrateType = (GrateType)cmbGrateType.SelectedIndex;
			m_pValue.Length = Core.Utl.StringHandling.Str2Dbl(txtLength.Text, 0.0);
			m_pValue.Width = Core.Utl.StringHandling.Str2Dbl(txtWidth.Text, 0.0);
			m_pValue.Aopen = Core.Utl.StringHandling.Str2Dbl(txtOpen.Text, 0.0);
			m_pValue.Vsplash = Core.Utl.StringHandling.Str2Dbl(txtSplash.Text, 0.0);
			m_pValue.CurbLength = Core.Utl.StringHandling.Str2Dbl(txtCurbLength.Text, 0.0);
			m_pValue.Height = Core.Utl.StringHandling.Str2Dbl(txtHeight.Text, 0.0);
			m_pValue.Throat = (ThroatAngle)cmbThroat.SelectedIndex;
			m_pValue.Curve = cmbCurve.Text;
			return true;
		}

		private void SetInletStatus()
		{
			// The grate page shows for type indexes 0, 2, 3 and 4. The curb page below shows for
			// 1, 2 and 5.
			tabPageGrate.PageVisible = (!(cmbType.SelectedIndex != 0 && cmbType.SelectedIndex != 2 && cmbType.SelectedIndex != 3) || cmbType.SelectedIndex == 4) ? true : false;
			// A Slotted Drain (index 3) shows the grate page for its length and width but hides
			// the grate type.
			lblGrateType.Visible = cmbType.SelectedIndex != 3;
			cmbGrateType.Visible = cmbType.SelectedIndex != 3;
			// Open fraction and splash velocity apply only to grate index 7 on a Grate or
			// Combination inlet.
			lblOpen.Visible = cmbGrateType.SelectedIndex == 7 && (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2);
			txtOpen.Visible = cmbGrateType.SelectedIndex == 7 && (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2);
			lblSplash.Visible = cmbGrateType.SelectedIndex == 7 && (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2);
			lblSplashUnit.Visible = cmbGrateType.SelectedIndex == 7 && (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2);
			txtSplash.Visible = cmbGrateType.SelectedIndex == 7 && (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2);
			tabPageCurb.PageVisible = (!(cmbType.SelectedIndex != 1 && cmbType.SelectedIndex != 2) || cmbType.SelectedIndex == 5) ? true : false;
			tabPageCustom.PageVisible = cmbType.SelectedIndex == 6;
			// The index is cast to InletType, so index 5 picks DROP_CURB, which renames only the
			// curb page.
			switch ((InletType)cmbType.SelectedIndex)
			{
			// These three types set both titles, which undoes names left behind by Slotted Drain,
			// Drop Grate or Drop Curb.
			case InletType.GRATE:
			case InletType.CURB_OPENING:
			case InletType.COMBINATION:
				tabPageGrate.Text = "Grate Inlet";
				tabPageCurb.Text = "Curb Opening Inlet";
				break;
			case InletType.SLOTTED_DRAIN:
				tabPageGrate.Text = "Slotted Drain Inlet";
				break;
			case InletType.DROP_GRATE:
				tabPageGrate.Text = "Drop Grate Inlet";
				break;
			case InletType.DROP_CURB:
				tabPageCurb.Text = "Drop Curb Inlet";
				break;
			case InletType.CUSTOM:
				break;
			}
		}

		/// <summary>
		/// The picture comes from imageList1 at the same index, for example index 2 gives
		/// Combination.png.
		/// </summary>
		private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and that would fail the image lookup.
			if (cmbType.SelectedIndex >= 0)
			{
				pictureBox1.Image = imageList1.Images[cmbType.SelectedIndex];
				SetInletStatus();
			}
		}

		/// <summary>
		/// btnOK also has DialogResult.OK, so a modal ShowDialog returns OK once Close runs.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (SaveData())
			{
				m_pValue.Type = (InletType)cmbType.SelectedIndex;
				// This tells the caller the values were written. Cancel leaves m_pValue untouched.
				m_bSave = true;
				Close();
			}
		}

		/// <summary>
		/// The grate type decides whether the open-fraction and splash fields appear, so visibility
		/// is worked out again here.
		/// </summary>
		private void cmbGrateType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetInletStatus();
		}

		/// <summary>
		/// The number 37 is passed to ShowHelp unchanged.
		/// </summary>
		private void frmInlet_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview lets the form see F1 whichever control has focus.
			if (e.KeyCode == Keys.F1)
			{
				AssetModule.AssetModule.ShowHelp(this, 37);
			}
		}

		/// <summary>
		/// components owns imageList1, so disposing it also frees the inlet pictures.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This builds the layout and connects the SelectedIndexChanged and KeyDown handlers. It
		/// also loads the seven inlet pictures from the form's resources. It runs in the
		/// constructor, so the handlers are in place before Init sets any index.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInlet));
			label1 = new Label();
			btnOK = new Button();
			btnCancel = new Button();
			tab = new DevExpress.XtraTab.XtraTabControl();
			tabPageGrate = new DevExpress.XtraTab.XtraTabPage();
			lblSplashUnit = new Label();
			txtSplash = new TextBox();
			lblSplash = new Label();
			txtOpen = new TextBox();
			lblOpen = new Label();
			lblWithUnit = new Label();
			txtWidth = new TextBox();
			label4 = new Label();
			lblLengthUnit = new Label();
			txtLength = new TextBox();
			lblLength = new Label();
			cmbGrateType = new ComboBox();
			lblGrateType = new Label();
			tabPageCurb = new DevExpress.XtraTab.XtraTabPage();
			lblHeightUnit = new Label();
			txtHeight = new TextBox();
			lblHeight = new Label();
			lblCurbLengthUnit = new Label();
			txtCurbLength = new TextBox();
			lblCurbLength = new Label();
			cmbThroat = new ComboBox();
			lblThroat = new Label();
			tabPageCustom = new DevExpress.XtraTab.XtraTabPage();
			cmbCurve = new ComboBox();
			lblCurve = new Label();
			pictureBox1 = new PictureBox();
			cmbType = new ComboBox();
			imageList1 = new ImageList(components);
			((System.ComponentModel.ISupportInitialize)tab).BeginInit();
			tab.SuspendLayout();
			tabPageGrate.SuspendLayout();
			tabPageCurb.SuspendLayout();
			tabPageCustom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(15, 14);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(74, 20);
			label1.TabIndex = 0;
			label1.Text = "Inlet type:";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new System.Drawing.Point(565, 273);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(94, 29);
			btnOK.TabIndex = 3;
			btnOK.Text = "OK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(331, 273);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(94, 29);
			btnCancel.TabIndex = 4;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			tab.Location = new System.Drawing.Point(330, 11);
			tab.Name = "tab";
			tab.SelectedTabPage = tabPageGrate;
			tab.Size = new System.Drawing.Size(329, 245);
			tab.TabIndex = 5;
			tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { tabPageGrate, tabPageCurb, tabPageCustom });
			tabPageGrate.Controls.Add(lblSplashUnit);
			tabPageGrate.Controls.Add(txtSplash);
			tabPageGrate.Controls.Add(lblSplash);
			tabPageGrate.Controls.Add(txtOpen);
			tabPageGrate.Controls.Add(lblOpen);
			tabPageGrate.Controls.Add(lblWithUnit);
			tabPageGrate.Controls.Add(txtWidth);
			tabPageGrate.Controls.Add(label4);
			tabPageGrate.Controls.Add(lblLengthUnit);
			tabPageGrate.Controls.Add(txtLength);
			tabPageGrate.Controls.Add(lblLength);
			tabPageGrate.Controls.Add(cmbGrateType);
			tabPageGrate.Controls.Add(lblGrateType);
			tabPageGrate.Name = "tabPageGrate";
			tabPageGrate.Size = new System.Drawing.Size(327, 215);
			tabPageGrate.Text = "Grate Inlet";
			lblSplashUnit.AutoSize = true;
			lblSplashUnit.Location = new System.Drawing.Point(281, 174);
			lblSplashUnit.Name = "lblSplashUnit";
			lblSplashUnit.Size = new System.Drawing.Size(26, 16);
			lblSplashUnit.TabIndex = 13;
			lblSplashUnit.Text = "ft/s";
			txtSplash.Location = new System.Drawing.Point(111, 171);
			txtSplash.Name = "txtSplash";
			txtSplash.Size = new System.Drawing.Size(164, 23);
			txtSplash.TabIndex = 12;
			lblSplash.AutoSize = true;
			lblSplash.Location = new System.Drawing.Point(15, 174);
			lblSplash.Name = "lblSplash";
			lblSplash.Size = new System.Drawing.Size(96, 16);
			lblSplash.TabIndex = 11;
			lblSplash.Text = "Splash velocity:";
			txtOpen.Location = new System.Drawing.Point(111, 132);
			txtOpen.Name = "txtOpen";
			txtOpen.Size = new System.Drawing.Size(164, 23);
			txtOpen.TabIndex = 10;
			lblOpen.AutoSize = true;
			lblOpen.Location = new System.Drawing.Point(15, 135);
			lblOpen.Name = "lblOpen";
			lblOpen.Size = new System.Drawing.Size(89, 16);
			lblOpen.TabIndex = 9;
			lblOpen.Text = "Open fraction:";
			lblWithUnit.AutoSize = true;
			lblWithUnit.Location = new System.Drawing.Point(281, 97);
			lblWithUnit.Name = "lblWithUnit";
			lblWithUnit.Size = new System.Drawing.Size(15, 16);
			lblWithUnit.TabIndex = 8;
			lblWithUnit.Text = "ft";
			txtWidth.Location = new System.Drawing.Point(111, 94);
			txtWidth.Name = "txtWidth";
			txtWidth.Size = new System.Drawing.Size(164, 23);
			txtWidth.TabIndex = 7;
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(15, 97);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(45, 16);
			label4.TabIndex = 6;
			label4.Text = "Width:";
			lblLengthUnit.AutoSize = true;
			lblLengthUnit.Location = new System.Drawing.Point(281, 56);
			lblLengthUnit.Name = "lblLengthUnit";
			lblLengthUnit.Size = new System.Drawing.Size(15, 16);
			lblLengthUnit.TabIndex = 5;
			lblLengthUnit.Text = "ft";
			txtLength.Location = new System.Drawing.Point(111, 53);
			txtLength.Name = "txtLength";
			txtLength.Size = new System.Drawing.Size(164, 23);
			txtLength.TabIndex = 4;
			lblLength.AutoSize = true;
			lblLength.Location = new System.Drawing.Point(15, 56);
			lblLength.Name = "lblLength";
			lblLength.Size = new System.Drawing.Size(50, 16);
			lblLength.TabIndex = 3;
			lblLength.Text = "Length:";
			cmbGrateType.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbGrateType.FormattingEnabled = true;
			cmbGrateType.Location = new System.Drawing.Point(111, 14);
			cmbGrateType.Name = "cmbGrateType";
			cmbGrateType.Size = new System.Drawing.Size(198, 24);
			cmbGrateType.TabIndex = 2;
			cmbGrateType.SelectedIndexChanged += new EventHandler(cmbGrateType_SelectedIndexChanged);
			lblGrateType.AutoSize = true;
			lblGrateType.Location = new System.Drawing.Point(15, 17);
			lblGrateType.Name = "lblGrateType";
			lblGrateType.Size = new System.Drawing.Size(66, 16);
			lblGrateType.TabIndex = 0;
			lblGrateType.Text = "Grate type";
			tabPageCurb.Controls.Add(lblHeightUnit);
			tabPageCurb.Controls.Add(txtHeight);
			tabPageCurb.Controls.Add(lblHeight);
			tabPageCurb.Controls.Add(lblCurbLengthUnit);
			tabPageCurb.Controls.Add(txtCurbLength);
			tabPageCurb.Controls.Add(lblCurbLength);
			tabPageCurb.Controls.Add(cmbThroat);
			tabPageCurb.Controls.Add(lblThroat);
			tabPageCurb.Name = "tabPageCurb";
			tabPageCurb.Size = new System.Drawing.Size(327, 215);
			tabPageCurb.Text = "Curb Opening Inlet";
			lblHeightUnit.AutoSize = true;
			lblHeightUnit.Location = new System.Drawing.Point(280, 104);
			lblHeightUnit.Name = "lblHeightUnit";
			lblHeightUnit.Size = new System.Drawing.Size(15, 16);
			lblHeightUnit.TabIndex = 16;
			lblHeightUnit.Text = "ft";
			txtHeight.Location = new System.Drawing.Point(110, 101);
			txtHeight.Name = "txtHeight";
			txtHeight.Size = new System.Drawing.Size(164, 23);
			txtHeight.TabIndex = 15;
			lblHeight.AutoSize = true;
			lblHeight.Location = new System.Drawing.Point(14, 104);
			lblHeight.Name = "lblHeight";
			lblHeight.Size = new System.Drawing.Size(48, 16);
			lblHeight.TabIndex = 14;
			lblHeight.Text = "Height:";
			lblCurbLengthUnit.AutoSize = true;
			lblCurbLengthUnit.Location = new System.Drawing.Point(280, 64);
			lblCurbLengthUnit.Name = "lblCurbLengthUnit";
			lblCurbLengthUnit.Size = new System.Drawing.Size(15, 16);
			lblCurbLengthUnit.TabIndex = 13;
			lblCurbLengthUnit.Text = "ft";
			txtCurbLength.Location = new System.Drawing.Point(110, 61);
			txtCurbLength.Name = "txtCurbLength";
			txtCurbLength.Size = new System.Drawing.Size(164, 23);
			txtCurbLength.TabIndex = 12;
			lblCurbLength.AutoSize = true;
			lblCurbLength.Location = new System.Drawing.Point(14, 64);
			lblCurbLength.Name = "lblCurbLength";
			lblCurbLength.Size = new System.Drawing.Size(50, 16);
			lblCurbLength.TabIndex = 11;
			lblCurbLength.Text = "Length:";
			cmbThroat.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbThroat.FormattingEnabled = true;
			cmbThroat.Location = new System.Drawing.Point(110, 150);
			cmbThroat.Name = "cmbThroat";
			cmbThroat.Size = new System.Drawing.Size(198, 24);
			cmbThroat.TabIndex = 10;
			lblThroat.AutoSize = true;
			lblThroat.Location = new System.Drawing.Point(14, 153);
			lblThroat.Name = "lblThroat";
			lblThroat.Size = new System.Drawing.Size(85, 16);
			lblThroat.TabIndex = 9;
			lblThroat.Text = "Throat angle:";
			tabPageCustom.Controls.Add(cmbCurve);
			tabPageCustom.Controls.Add(lblCurve);
			tabPageCustom.Name = "tabPageCustom";
			tabPageCustom.Size = new System.Drawing.Size(327, 215);
			tabPageCustom.Text = "Custom Inlet";
			cmbCurve.FormattingEnabled = true;
			cmbCurve.Location = new System.Drawing.Point(115, 27);
			cmbCurve.Name = "cmbCurve";
			cmbCurve.Size = new System.Drawing.Size(198, 24);
			cmbCurve.TabIndex = 12;
			lblCurve.AutoSize = true;
			lblCurve.Location = new System.Drawing.Point(19, 30);
			lblCurve.Name = "lblCurve";
			lblCurve.Size = new System.Drawing.Size(61, 16);
			lblCurve.TabIndex = 11;
			lblCurve.Text = "Curve ID:";
			pictureBox1.BorderStyle = BorderStyle.FixedSingle;
			pictureBox1.ErrorImage = null;
			pictureBox1.Location = new System.Drawing.Point(15, 45);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(309, 211);
			pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			pictureBox1.TabIndex = 6;
			pictureBox1.TabStop = false;
			cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbType.FormattingEnabled = true;
			cmbType.Location = new System.Drawing.Point(125, 11);
			cmbType.Name = "cmbType";
			cmbType.Size = new System.Drawing.Size(199, 28);
			cmbType.TabIndex = 7;
			cmbType.SelectedIndexChanged += new EventHandler(cmbType_SelectedIndexChanged);
			imageList1.ColorDepth = ColorDepth.Depth8Bit;
			imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
			imageList1.TransparentColor = System.Drawing.Color.Transparent;
			imageList1.Images.SetKeyName(0, "Grate.png");
			imageList1.Images.SetKeyName(1, "CurbOpening.png");
			imageList1.Images.SetKeyName(2, "Combination.png");
			imageList1.Images.SetKeyName(3, "SlottedDrain.png");
			imageList1.Images.SetKeyName(4, "DropGrate.png");
			imageList1.Images.SetKeyName(5, "DropCurb.png");
			imageList1.Images.SetKeyName(6, "Custom.png");
			AutoScaleDimensions = new System.Drawing.SizeF(8f, 20f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(669, 309);
			Controls.Add(cmbType);
			Controls.Add(pictureBox1);
			Controls.Add(tab);
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			KeyPreview = true;
			Margin = new Padding(4, 5, 4, 5);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "frmInlet";
			Padding = new Padding(12, 14, 12, 14);
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Inlet";
			KeyDown += new KeyEventHandler(frmInlet_KeyDown);
			((System.ComponentModel.ISupportInitialize)tab).EndInit();
			tab.ResumeLayout(false);
			tabPageGrate.ResumeLayout(false);
			tabPageGrate.PerformLayout();
			tabPageCurb.ResumeLayout(false);
			tabPageCurb.PerformLayout();
			tabPageCustom.ResumeLayout(false);
			tabPageCustom.PerformLayout();
			((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
