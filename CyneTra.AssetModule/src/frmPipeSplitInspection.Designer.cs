namespace CyneTra.AssetModule
{
    partial class frmPipeSplitInspection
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
            groupBox1 = new System.Windows.Forms.GroupBox();
            lstCodes = new System.Windows.Forms.ListBox();
            label1 = new System.Windows.Forms.Label();
            txtCode = new System.Windows.Forms.TextBox();
            btnAdd = new System.Windows.Forms.Button();
            btnRemove = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            btnSplit = new System.Windows.Forms.Button();
            txtDistance = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(lstCodes);
            groupBox1.Location = new System.Drawing.Point(15, 17);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(216, 253);
            groupBox1.TabIndex = 34;
            groupBox1.TabStop = false;
            groupBox1.Text = "Manhole Defect Codes";
            // 
            // lstCodes
            // 
            lstCodes.FormattingEnabled = true;
            lstCodes.ItemHeight = 20;
            lstCodes.Location = new System.Drawing.Point(16, 26);
            lstCodes.Name = "lstCodes";
            lstCodes.Size = new System.Drawing.Size(184, 204);
            lstCodes.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(239, 28);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(153, 20);
            label1.TabIndex = 35;
            label1.Text = "Manhole defect code:";
            // 
            // txtCode
            // 
            txtCode.Location = new System.Drawing.Point(245, 54);
            txtCode.Name = "txtCode";
            txtCode.Size = new System.Drawing.Size(87, 27);
            txtCode.TabIndex = 36;
            // 
            // btnAdd
            // 
            btnAdd.Location = new System.Drawing.Point(338, 54);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(67, 29);
            btnAdd.TabIndex = 37;
            btnAdd.Text = "Add";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += btnAdd_Click;
            // 
            // btnRemove
            // 
            btnRemove.Location = new System.Drawing.Point(245, 89);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new System.Drawing.Size(160, 29);
            btnRemove.TabIndex = 38;
            btnRemove.Text = "Remove";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += btnRemove_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(245, 241);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(160, 29);
            btnCancel.TabIndex = 39;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnSplit
            // 
            btnSplit.Location = new System.Drawing.Point(245, 206);
            btnSplit.Name = "btnSplit";
            btnSplit.Size = new System.Drawing.Size(160, 29);
            btnSplit.TabIndex = 40;
            btnSplit.Text = "Split Inspection";
            btnSplit.UseVisualStyleBackColor = true;
            btnSplit.Click += btnSplit_Click;
            // 
            // txtDistance
            // 
            txtDistance.Location = new System.Drawing.Point(245, 166);
            txtDistance.Name = "txtDistance";
            txtDistance.Size = new System.Drawing.Size(87, 27);
            txtDistance.TabIndex = 42;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(245, 143);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(69, 20);
            label2.TabIndex = 41;
            label2.Text = "Distance:";
            // 
            // frmPipeSplitInspection
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(429, 287);
            Controls.Add(txtDistance);
            Controls.Add(label2);
            Controls.Add(btnSplit);
            Controls.Add(btnCancel);
            Controls.Add(btnRemove);
            Controls.Add(btnAdd);
            Controls.Add(txtCode);
            Controls.Add(label1);
            Controls.Add(groupBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPipeSplitInspection";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Split CCTV Inspection";
            groupBox1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox lstCodes;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSplit;
        private System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.Label label2;
    }
}
