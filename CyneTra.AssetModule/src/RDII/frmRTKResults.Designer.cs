using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.RDII
{
    partial class frmRTKResults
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
            btnOK = new System.Windows.Forms.Button();
            panel1 = new System.Windows.Forms.Panel();
            grid = new DevExpress.XtraGrid.GridControl();
            gridViewUH = new DevExpress.XtraGrid.Views.Grid.GridView();
            optOriginal = new System.Windows.Forms.RadioButton();
            optCalibrated = new System.Windows.Forms.RadioButton();
            lblAreaChange = new System.Windows.Forms.Label();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewUH).BeginInit();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(523, 340);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(228, 29);
            btnOK.TabIndex = 3;
            btnOK.Text = "Apply to the Model";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(grid);
            panel1.Location = new System.Drawing.Point(15, 7);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(736, 326);
            panel1.TabIndex = 7;
            // 
            // grid
            // 
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            grid.Location = new System.Drawing.Point(0, 0);
            grid.MainView = gridViewUH;
            grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            grid.Name = "grid";
            grid.Size = new System.Drawing.Size(736, 326);
            grid.TabIndex = 25;
            grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewUH });
            // 
            // gridViewUH
            // 
            gridViewUH.DetailHeight = 437;
            gridViewUH.GridControl = grid;
            gridViewUH.Name = "gridViewUH";
            // 
            // optOriginal
            // 
            optOriginal.AutoSize = true;
            optOriginal.Location = new System.Drawing.Point(16, 345);
            optOriginal.Name = "optOriginal";
            optOriginal.Size = new System.Drawing.Size(83, 24);
            optOriginal.TabIndex = 8;
            optOriginal.TabStop = true;
            optOriginal.Text = "Original";
            optOriginal.UseVisualStyleBackColor = true;
            optOriginal.CheckedChanged += optOriginal_CheckedChanged;
            // 
            // optCalibrated
            // 
            optCalibrated.AutoSize = true;
            optCalibrated.Location = new System.Drawing.Point(122, 345);
            optCalibrated.Name = "optCalibrated";
            optCalibrated.Size = new System.Drawing.Size(99, 24);
            optCalibrated.TabIndex = 9;
            optCalibrated.TabStop = true;
            optCalibrated.Text = "Calibrated";
            optCalibrated.UseVisualStyleBackColor = true;
            optCalibrated.CheckedChanged += optCalibrated_CheckedChanged;
            // 
            // lblAreaChange
            // 
            lblAreaChange.AutoSize = true;
            lblAreaChange.Location = new System.Drawing.Point(246, 347);
            lblAreaChange.Name = "lblAreaChange";
            lblAreaChange.Size = new System.Drawing.Size(168, 20);
            lblAreaChange.TabIndex = 10;
            lblAreaChange.Text = "Sewershed area change:";
            // 
            // frmRTKResults
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(766, 382);
            Controls.Add(lblAreaChange);
            Controls.Add(optCalibrated);
            Controls.Add(optOriginal);
            Controls.Add(panel1);
            Controls.Add(btnOK);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmRTKResults";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Unit Hydrograph";
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewUH).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }


        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewUH;
        private DevExpress.XtraGrid.GridControl grid;
        private System.Windows.Forms.RadioButton optOriginal;
        private System.Windows.Forms.RadioButton optCalibrated;
        private System.Windows.Forms.Label lblAreaChange;
        private UHGroup m_pValue;
        private CyneTra.Core.Calibration.RDIICalibrationInfo m_pRDIICalibrationInfo;
        private bool m_bShowAreaChange=false;
        public bool m_bSave=false;
    }
}
