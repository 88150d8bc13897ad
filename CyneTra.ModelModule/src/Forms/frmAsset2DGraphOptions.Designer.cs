namespace CyneTra.ModelModule
{
    partial class frmAsset2DGraphOptions
    {
        /// <summary>
        /// Adds the building row above the base dialog's controls, which move down to make room.
        /// </summary>
        private void InitializeBuildingControls()
        {
            this.panelBuilding = new System.Windows.Forms.Panel();
            this.lblBuildingLayer = new System.Windows.Forms.Label();
            this.txtBuildingLayer = new System.Windows.Forms.TextBox();
            this.lblBuildingHeight = new System.Windows.Forms.Label();
            this.txtBuildingHeight = new System.Windows.Forms.TextBox();
            this.panelBuilding.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblBuildingLayer
            // 
            this.lblBuildingLayer.AutoSize = true;
            this.lblBuildingLayer.Location = new System.Drawing.Point(12, 9);
            this.lblBuildingLayer.Name = "lblBuildingLayer";
            this.lblBuildingLayer.Text = "Building layer:";
            // 
            // txtBuildingLayer
            // 
            this.txtBuildingLayer.Location = new System.Drawing.Point(100, 6);
            this.txtBuildingLayer.Name = "txtBuildingLayer";
            this.txtBuildingLayer.Size = new System.Drawing.Size(150, 20);
            // 
            // lblBuildingHeight
            // 
            this.lblBuildingHeight.AutoSize = true;
            this.lblBuildingHeight.Location = new System.Drawing.Point(260, 9);
            this.lblBuildingHeight.Name = "lblBuildingHeight";
            this.lblBuildingHeight.Text = "Height:";
            // 
            // txtBuildingHeight
            // 
            this.txtBuildingHeight.Location = new System.Drawing.Point(310, 6);
            this.txtBuildingHeight.Name = "txtBuildingHeight";
            this.txtBuildingHeight.Size = new System.Drawing.Size(60, 20);
            // 
            // panelBuilding
            // 
            this.panelBuilding.Controls.Add(this.lblBuildingLayer);
            this.panelBuilding.Controls.Add(this.txtBuildingLayer);
            this.panelBuilding.Controls.Add(this.lblBuildingHeight);
            this.panelBuilding.Controls.Add(this.txtBuildingHeight);
            this.panelBuilding.Location = new System.Drawing.Point(0, 0);
            this.panelBuilding.Name = "panelBuilding";
            this.panelBuilding.Size = new System.Drawing.Size(this.ClientSize.Width, 32);
            this.panelBuilding.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            foreach (System.Windows.Forms.Control pControl in this.Controls) pControl.Top += this.panelBuilding.Height;
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height + this.panelBuilding.Height);
            this.Controls.Add(this.panelBuilding);
            this.Text = "2D Profile Graph Options";
            this.panelBuilding.ResumeLayout(false);
            this.panelBuilding.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelBuilding;
        private System.Windows.Forms.Label lblBuildingLayer;
        private System.Windows.Forms.TextBox txtBuildingLayer;
        private System.Windows.Forms.Label lblBuildingHeight;
        private System.Windows.Forms.TextBox txtBuildingHeight;
    }
}
