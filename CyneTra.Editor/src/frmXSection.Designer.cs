namespace CyneTra.Editor.SWMM
{
    partial class frmXSection
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmXSection));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lblBarrel = new System.Windows.Forms.Label();
            this.cmbBarrel = new System.Windows.Forms.ComboBox();
            this.lblG1 = new System.Windows.Forms.Label();
            this.txtG1 = new System.Windows.Forms.TextBox();
            this.txtG2 = new System.Windows.Forms.TextBox();
            this.lblG2 = new System.Windows.Forms.Label();
            this.txtG3 = new System.Windows.Forms.TextBox();
            this.lblG3 = new System.Windows.Forms.Label();
            this.txtG4 = new System.Windows.Forms.TextBox();
            this.lblG4 = new System.Windows.Forms.Label();
            this.cmbCurve = new System.Windows.Forms.ComboBox();
            this.lblAdditional = new System.Windows.Forms.Label();
            this.cmbStreet = new System.Windows.Forms.ComboBox();
            this.cmbTransect = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(638, 461);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(438, 461);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // listView1
            // 
            this.listView1.Location = new System.Drawing.Point(15, 7);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(416, 483);
            this.listView1.TabIndex = 5;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Circle.png");
            this.imageList1.Images.SetKeyName(1, "FILLED_CIRCULAR.png");
            this.imageList1.Images.SetKeyName(2, "RECT_CLOSED.png");
            this.imageList1.Images.SetKeyName(3, "Rectangle.png");
            this.imageList1.Images.SetKeyName(4, "TRAPEZOIDAL.png");
            this.imageList1.Images.SetKeyName(5, "TRIANGULAR.png");
            this.imageList1.Images.SetKeyName(6, "PARABOLIC.png");
            this.imageList1.Images.SetKeyName(7, "Power.png");
            this.imageList1.Images.SetKeyName(8, "RECT_TRIANG.png");
            this.imageList1.Images.SetKeyName(9, "RECT_ROUND.png");
            this.imageList1.Images.SetKeyName(10, "MOD_BASKET.png");
            this.imageList1.Images.SetKeyName(11, "HORIZ_ELLIPSE.png");
            this.imageList1.Images.SetKeyName(12, "VERT_ELLIPSE.png");
            this.imageList1.Images.SetKeyName(13, "Arch.png");
            this.imageList1.Images.SetKeyName(14, "Egg.png");
            this.imageList1.Images.SetKeyName(15, "Horseshoe.png");
            this.imageList1.Images.SetKeyName(16, "Gothic.png");
            this.imageList1.Images.SetKeyName(17, "CATENARY.png");
            this.imageList1.Images.SetKeyName(18, "SEMIELLIPTICAL.png");
            this.imageList1.Images.SetKeyName(19, "BASKETHANDLE.png");
            this.imageList1.Images.SetKeyName(20, "SEMICIRCULAR.png");
            this.imageList1.Images.SetKeyName(21, "ForceMain.png");
            this.imageList1.Images.SetKeyName(22, "IRREGULAR.png");
            this.imageList1.Images.SetKeyName(23, "STREET.png");
            this.imageList1.Images.SetKeyName(24, "Custom.png");
            this.imageList1.Images.SetKeyName(25, "Dummy.png");
            this.imageList1.Images.SetKeyName(26, "Cunette.png");
            this.imageList1.Images.SetKeyName(27, "Oval.png");
            this.imageList1.Images.SetKeyName(28, "Sprung Arch.png");
            // 
            // lblBarrel
            // 
            this.lblBarrel.AutoSize = true;
            this.lblBarrel.Location = new System.Drawing.Point(438, 7);
            this.lblBarrel.Name = "lblBarrel";
            this.lblBarrel.Size = new System.Drawing.Size(133, 20);
            this.lblBarrel.TabIndex = 6;
            this.lblBarrel.Text = "Number of barrels:";
            // 
            // cmbBarrel
            // 
            this.cmbBarrel.FormattingEnabled = true;
            this.cmbBarrel.Location = new System.Drawing.Point(594, 4);
            this.cmbBarrel.Name = "cmbBarrel";
            this.cmbBarrel.Size = new System.Drawing.Size(132, 28);
            this.cmbBarrel.TabIndex = 7;
            // 
            // lblG1
            // 
            this.lblG1.AutoSize = true;
            this.lblG1.Location = new System.Drawing.Point(438, 44);
            this.lblG1.Name = "lblG1";
            this.lblG1.Size = new System.Drawing.Size(124, 20);
            this.lblG1.TabIndex = 8;
            this.lblG1.Text = "Maximum height:";
            // 
            // txtG1
            // 
            this.txtG1.Location = new System.Drawing.Point(594, 41);
            this.txtG1.Name = "txtG1";
            this.txtG1.Size = new System.Drawing.Size(132, 27);
            this.txtG1.TabIndex = 9;
            // 
            // txtG2
            // 
            this.txtG2.Location = new System.Drawing.Point(594, 74);
            this.txtG2.Name = "txtG2";
            this.txtG2.Size = new System.Drawing.Size(132, 27);
            this.txtG2.TabIndex = 11;
            // 
            // lblG2
            // 
            this.lblG2.AutoSize = true;
            this.lblG2.Location = new System.Drawing.Point(438, 77);
            this.lblG2.Name = "lblG2";
            this.lblG2.Size = new System.Drawing.Size(52, 20);
            this.lblG2.TabIndex = 10;
            this.lblG2.Text = "Width:";
            // 
            // txtG3
            // 
            this.txtG3.Location = new System.Drawing.Point(594, 107);
            this.txtG3.Name = "txtG3";
            this.txtG3.Size = new System.Drawing.Size(132, 27);
            this.txtG3.TabIndex = 13;
            // 
            // lblG3
            // 
            this.lblG3.AutoSize = true;
            this.lblG3.Location = new System.Drawing.Point(438, 110);
            this.lblG3.Name = "lblG3";
            this.lblG3.Size = new System.Drawing.Size(77, 20);
            this.lblG3.TabIndex = 12;
            this.lblG3.Text = "Left slope:";
            // 
            // txtG4
            // 
            this.txtG4.Location = new System.Drawing.Point(594, 140);
            this.txtG4.Name = "txtG4";
            this.txtG4.Size = new System.Drawing.Size(132, 27);
            this.txtG4.TabIndex = 15;
            // 
            // lblG4
            // 
            this.lblG4.AutoSize = true;
            this.lblG4.Location = new System.Drawing.Point(438, 143);
            this.lblG4.Name = "lblG4";
            this.lblG4.Size = new System.Drawing.Size(52, 20);
            this.lblG4.TabIndex = 14;
            this.lblG4.Text = "Width:";
            // 
            // cmbCurve
            // 
            this.cmbCurve.FormattingEnabled = true;
            this.cmbCurve.Location = new System.Drawing.Point(439, 409);
            this.cmbCurve.Name = "cmbCurve";
            this.cmbCurve.Size = new System.Drawing.Size(287, 28);
            this.cmbCurve.TabIndex = 17;
            // 
            // lblAdditional
            // 
            this.lblAdditional.AutoSize = true;
            this.lblAdditional.Location = new System.Drawing.Point(438, 386);
            this.lblAdditional.Name = "lblAdditional";
            this.lblAdditional.Size = new System.Drawing.Size(111, 20);
            this.lblAdditional.TabIndex = 16;
            this.lblAdditional.Text = "Shape curve ID:";
            // 
            // cmbStreet
            // 
            this.cmbStreet.FormattingEnabled = true;
            this.cmbStreet.Location = new System.Drawing.Point(439, 409);
            this.cmbStreet.Name = "cmbStreet";
            this.cmbStreet.Size = new System.Drawing.Size(287, 28);
            this.cmbStreet.TabIndex = 18;
            // 
            // cmbTransect
            // 
            this.cmbTransect.FormattingEnabled = true;
            this.cmbTransect.Location = new System.Drawing.Point(439, 409);
            this.cmbTransect.Name = "cmbTransect";
            this.cmbTransect.Size = new System.Drawing.Size(287, 28);
            this.cmbTransect.TabIndex = 19;
            // 
            // frmXSection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(741, 504);
            this.Controls.Add(this.cmbTransect);
            this.Controls.Add(this.cmbStreet);
            this.Controls.Add(this.cmbCurve);
            this.Controls.Add(this.lblAdditional);
            this.Controls.Add(this.txtG4);
            this.Controls.Add(this.lblG4);
            this.Controls.Add(this.txtG3);
            this.Controls.Add(this.lblG3);
            this.Controls.Add(this.txtG2);
            this.Controls.Add(this.lblG2);
            this.Controls.Add(this.txtG1);
            this.Controls.Add(this.lblG1);
            this.Controls.Add(this.cmbBarrel);
            this.Controls.Add(this.lblBarrel);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmXSection";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cross Section";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Button btnOK;
        private Button btnCancel;
        private ListView listView1;
        private ImageList imageList1;
        private Label lblBarrel;
        private ComboBox cmbBarrel;
        private Label lblG1;
        private TextBox txtG1;
        private TextBox txtG2;
        private Label lblG2;
        private TextBox txtG3;
        private Label lblG3;
        private TextBox txtG4;
        private Label lblG4;
        private ComboBox cmbCurve;
        private Label lblAdditional;
        private ComboBox cmbStreet;
        private ComboBox cmbTransect;
    }
}
