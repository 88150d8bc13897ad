namespace CyneTra.ModelModule.DemandManagement
{
    partial class frmSWMMDemandManagement
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblMeterLayer = new System.Windows.Forms.Label();
            this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
            this.lblDemandField = new System.Windows.Forms.Label();
            this.cmbDemandField = new System.Windows.Forms.ComboBox();
            this.lblJunctionIDField = new System.Windows.Forms.Label();
            this.cmbJunctionIDField = new System.Windows.Forms.ComboBox();
            this.lblFactor = new System.Windows.Forms.Label();
            this.txtFactor = new System.Windows.Forms.TextBox();
            this.lblSearchDistance = new System.Windows.Forms.Label();
            this.txtSearchDistance = new System.Windows.Forms.TextBox();
            this.btnAllocate = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMeterLayer
            // 
            this.lblMeterLayer.AutoSize = true;
            this.lblMeterLayer.Location = new System.Drawing.Point(12, 15);
            this.lblMeterLayer.Name = "lblMeterLayer";
            this.lblMeterLayer.Text = "Meter layer:";
            // 
            // cmbMeterLayer
            // 
            this.cmbMeterLayer.Location = new System.Drawing.Point(130, 12);
            this.cmbMeterLayer.Name = "cmbMeterLayer";
            this.cmbMeterLayer.Size = new System.Drawing.Size(220, 21);
            this.cmbMeterLayer.TabIndex = 0;
            this.cmbMeterLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
            // 
            // lblDemandField
            // 
            this.lblDemandField.AutoSize = true;
            this.lblDemandField.Location = new System.Drawing.Point(12, 43);
            this.lblDemandField.Name = "lblDemandField";
            this.lblDemandField.Text = "Demand field:";
            // 
            // cmbDemandField
            // 
            this.cmbDemandField.Location = new System.Drawing.Point(130, 40);
            this.cmbDemandField.Name = "cmbDemandField";
            this.cmbDemandField.Size = new System.Drawing.Size(220, 21);
            this.cmbDemandField.TabIndex = 1;
            this.cmbDemandField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lblJunctionIDField
            // 
            this.lblJunctionIDField.AutoSize = true;
            this.lblJunctionIDField.Location = new System.Drawing.Point(12, 71);
            this.lblJunctionIDField.Name = "lblJunctionIDField";
            this.lblJunctionIDField.Text = "Junction ID field:";
            // 
            // cmbJunctionIDField
            // 
            this.cmbJunctionIDField.Location = new System.Drawing.Point(130, 68);
            this.cmbJunctionIDField.Name = "cmbJunctionIDField";
            this.cmbJunctionIDField.Size = new System.Drawing.Size(220, 21);
            this.cmbJunctionIDField.TabIndex = 2;
            this.cmbJunctionIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // lblFactor
            // 
            this.lblFactor.AutoSize = true;
            this.lblFactor.Location = new System.Drawing.Point(12, 99);
            this.lblFactor.Name = "lblFactor";
            this.lblFactor.Text = "Conversion factor:";
            // 
            // txtFactor
            // 
            this.txtFactor.Location = new System.Drawing.Point(130, 96);
            this.txtFactor.Name = "txtFactor";
            this.txtFactor.Size = new System.Drawing.Size(220, 21);
            this.txtFactor.TabIndex = 3;
            // 
            // lblSearchDistance
            // 
            this.lblSearchDistance.AutoSize = true;
            this.lblSearchDistance.Location = new System.Drawing.Point(12, 127);
            this.lblSearchDistance.Name = "lblSearchDistance";
            this.lblSearchDistance.Text = "Search distance:";
            // 
            // txtSearchDistance
            // 
            this.txtSearchDistance.Location = new System.Drawing.Point(130, 124);
            this.txtSearchDistance.Name = "txtSearchDistance";
            this.txtSearchDistance.Size = new System.Drawing.Size(220, 21);
            this.txtSearchDistance.TabIndex = 4;
            // 
            // btnAllocate
            // 
            this.btnAllocate.Location = new System.Drawing.Point(194, 157);
            this.btnAllocate.Name = "btnAllocate";
            this.btnAllocate.Size = new System.Drawing.Size(75, 23);
            this.btnAllocate.Text = "Allocate";
            this.btnAllocate.Click += new System.EventHandler(this.btnAllocate_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(275, 157);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmSWMMDemandManagement
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(364, 192);
            this.Controls.Add(this.lblMeterLayer);
            this.Controls.Add(this.cmbMeterLayer);
            this.Controls.Add(this.lblDemandField);
            this.Controls.Add(this.cmbDemandField);
            this.Controls.Add(this.lblJunctionIDField);
            this.Controls.Add(this.cmbJunctionIDField);
            this.Controls.Add(this.lblFactor);
            this.Controls.Add(this.txtFactor);
            this.Controls.Add(this.lblSearchDistance);
            this.Controls.Add(this.txtSearchDistance);
            this.Controls.Add(this.btnAllocate);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSWMMDemandManagement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dry Weather Flow Allocation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblMeterLayer;
        private System.Windows.Forms.ComboBox cmbMeterLayer;
        private System.Windows.Forms.Label lblDemandField;
        private System.Windows.Forms.ComboBox cmbDemandField;
        private System.Windows.Forms.Label lblJunctionIDField;
        private System.Windows.Forms.ComboBox cmbJunctionIDField;
        private System.Windows.Forms.Label lblFactor;
        private System.Windows.Forms.TextBox txtFactor;
        private System.Windows.Forms.Label lblSearchDistance;
        private System.Windows.Forms.TextBox txtSearchDistance;
        private System.Windows.Forms.Button btnAllocate;
        private System.Windows.Forms.Button btnClose;
    }
}
