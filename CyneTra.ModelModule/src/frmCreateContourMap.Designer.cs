using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
	partial class frmCreateContourMap
	{
		private PictureBox logoPictureBox;
		private GroupBox groupBox1;
		private Label label1;
		private ComboBox cmbNodeField;
		private Button btnHideMap;
		private Button btnCreateMap;
		private CheckBox chkSelection;

		private IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if ((disposing) && (components != null))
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateContourMap));
			logoPictureBox = new PictureBox();
			groupBox1 = new GroupBox();
			cmbNodeField = new ComboBox();
			label1 = new Label();
			btnHideMap = new Button();
			btnCreateMap = new Button();
			chkSelection = new CheckBox();
			((System.ComponentModel.ISupportInitialize)logoPictureBox).BeginInit();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// logoPictureBox
			// 
			logoPictureBox.Dock = DockStyle.Left;
			logoPictureBox.Image = (System.Drawing.Image)resources.GetObject("logoPictureBox.Image");
			logoPictureBox.Location = new System.Drawing.Point(12, 14);
			logoPictureBox.Margin = new Padding(4, 5, 4, 5);
			logoPictureBox.Name = "logoPictureBox";
			logoPictureBox.Size = new System.Drawing.Size(189, 264);
			logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
			logoPictureBox.TabIndex = 13;
			logoPictureBox.TabStop = false;
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(cmbNodeField);
			groupBox1.Controls.Add(label1);
			groupBox1.Location = new System.Drawing.Point(208, 6);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(370, 174);
			groupBox1.TabIndex = 14;
			groupBox1.TabStop = false;
			groupBox1.Text = "Color Map Datasource";
			// 
			// cmbNodeField
			// 
			cmbNodeField.FormattingEnabled = true;
			cmbNodeField.Location = new System.Drawing.Point(90, 28);
			cmbNodeField.Name = "cmbNodeField";
			cmbNodeField.Size = new System.Drawing.Size(264, 28);
			cmbNodeField.TabIndex = (1);
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(6, 31);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(55, 20);
			label1.TabIndex = (0);
			label1.Text = "Nodes:";
			// 
			// btnHideMap
			// 
			btnHideMap.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnHideMap.DialogResult = DialogResult.Cancel;
			btnHideMap.Location = new System.Drawing.Point(214, 239);
			btnHideMap.Margin = new Padding(4, 5, 4, 5);
			btnHideMap.Name = "btnHideMap";
			btnHideMap.Size = new System.Drawing.Size(100, 34);
			btnHideMap.TabIndex = 35;
			btnHideMap.Text = "Hide Map";
			btnHideMap.Visible = false;
			btnHideMap.Click += btnHideMap_Click;
			// 
			// btnCreateMap
			// 
			btnCreateMap.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnCreateMap.Location = new System.Drawing.Point(473, 239);
			btnCreateMap.Margin = new Padding(4, 5, 4, 5);
			btnCreateMap.Name = "btnCreateMap";
			btnCreateMap.Size = new System.Drawing.Size(100, 34);
			btnCreateMap.TabIndex = 34;
			btnCreateMap.Text = "Create Map";
			btnCreateMap.Click += btnCreateMap_Click;
			// 
			// chkSelection
			// 
			chkSelection.AutoSize = true;
			chkSelection.Location = new System.Drawing.Point(214, 195);
			chkSelection.Name = "chkSelection";
			chkSelection.Size = new System.Drawing.Size(245, 24);
			chkSelection.TabIndex = 38;
			chkSelection.Text = "Apply to selected junctions only.";
			chkSelection.UseVisualStyleBackColor = true;
			// 
			// frmCreateContourMap
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(589, 292);
			Controls.Add(chkSelection);
			Controls.Add(btnHideMap);
			Controls.Add(btnCreateMap);
			Controls.Add(groupBox1);
			Controls.Add(logoPictureBox);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			KeyPreview = true;
			Margin = new Padding(4, 5, 4, 5);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "frmCreateContourMap";
			Padding = new Padding(12, 14, 12, 14);
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Create Contour Map";
			KeyDown += frmCreateContourMap_KeyDown;
			((System.ComponentModel.ISupportInitialize)logoPictureBox).EndInit();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();

		}

		#endregion
	}
}
