using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    partial class frmAssetSWMMGraphProfilePath
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmAssetSWMMGraphProfilePath));
            this.btnFindPath = new Button();
            this.btnStartNode = new Button();
            this.txtSourceNode = new TextBox();
            this.label1 = new Label();
            this.lstAssets = new ListBox();
            this.SuspendLayout();
            // 
            // btnFindPath
            // 
            this.btnFindPath.Location = new System.Drawing.Point(217, 273);
            this.btnFindPath.Name = "btnFindPath";
            this.btnFindPath.Size = new System.Drawing.Size(98, 29);
            this.btnFindPath.TabIndex = 20;
            this.btnFindPath.Text = "Find Paths";
            this.btnFindPath.UseVisualStyleBackColor = true;
            this.btnFindPath.Click += new EventHandler(this.btnFindPath_Click);
            // 
            // btnStartNode
            // 
            this.btnStartNode.Image = ((System.Drawing.Image)(resources.GetObject("btnStartNode.Image")));
            this.btnStartNode.Location = new System.Drawing.Point(281, 10);
            this.btnStartNode.Name = "btnStartNode";
            this.btnStartNode.Size = new System.Drawing.Size(34, 27);
            this.btnStartNode.TabIndex = 16;
            this.btnStartNode.UseVisualStyleBackColor = true;
            this.btnStartNode.Click += new EventHandler(this.btnStartNode_Click);
            // 
            // txtSourceNode
            // 
            this.txtSourceNode.Location = new System.Drawing.Point(157, 10);
            this.txtSourceNode.Name = "txtSourceNode";
            this.txtSourceNode.Size = new System.Drawing.Size(118, 27);
            this.txtSourceNode.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 20);
            this.label1.TabIndex = 14;
            this.label1.Text = "Downstream node:";
            // 
            // lstAssets
            // 
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new System.Drawing.Point(13, 43);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(302, 224);
            this.lstAssets.TabIndex = 21;
            this.lstAssets.DoubleClick += new EventHandler(this.lstAssets_DoubleClick);
            // 
            // frmAssetSWMMGraphProfilePath
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 319);
            this.Controls.Add(this.lstAssets);
            this.Controls.Add(this.btnFindPath);
            this.Controls.Add(this.btnStartNode);
            this.Controls.Add(this.txtSourceNode);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAssetSWMMGraphProfilePath";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Auto Paths";
            this.FormClosing += new FormClosingEventHandler(this.frmUDFAutoSequence_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextBox txtSourceNode;
        private Label label1;
        private ListBox lstAssets;
        private Button btnFindPath;
        private Button btnStartNode;
    }
}
