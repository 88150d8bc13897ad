/*
 * Lets a user or a program edit a set of inspection options that live in an AssetRegInfo. Init
 * stores that object and ReadData copies its values into the controls. After that, edits go only
 * to the controls, whether they come from the user or from SetSemanticValueAsync, and
 * ReadSemanticState reports what the controls hold. The OK button and the "save" and "ok" commands
 * run SaveData, which copies the controls back into the object. They then save through the
 * AssetService instance and close with an OK result. Cancel closes without copying anything back,
 * and numeric text is parsed only at save time.
 */
using System;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.Core.Utl;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using CyneTra.AssetModule.Risk;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Edits inspection options held in an AssetRegInfo, through the WinForms controls or the same
    /// controls via the semantic read, set and command methods.
    /// </summary>
    public class frmInspectionOptions : Form
    {

        /// <summary>
        /// Set only by Init. ReadData and SaveData both read and write through it, so any use
        /// before Init fails on a null reference.
        /// </summary>
        private AssetRegInfo m_pAssetRegInfo;
        private TextBox txtAIVideoLocation;
        private Label label2;
        private TextBox txtVideoLocation;
        private Label label1;
        /// <summary>
        /// This is the Cancel button. Its DialogResult is Cancel and the form's CancelButton points
        /// at it, so a click or the Escape key closes the dialog with Cancel without any handler.
        /// </summary>
        private Button button1;
        private Button okButton;
        private Button btnVideoLocation;
        private Button btnAIVideoLocation;
        /// <summary>
        /// Its CheckedChanged handler enables or disables txtDeactivateBuffer and
        /// lblDeactivateBuffer together.
        /// </summary>
        private CheckBox chkDeactiveOldRec;
        /// <summary>
        /// Holds a day count as free text. The text is not checked while editing and is converted
        /// only when SaveData runs.
        /// </summary>
        private TextBox txtDeactivateBuffer;
        private Label lblDeactivateBuffer;
        private TextBox txtDefectBuffer;
        private Label label4;
        private Button btnImageLocation;
        private TextBox txtImageLoation;
        private Label label5;
        private GroupBox groupBox1;
        private CheckBox chkFullPath;
        private CheckBox chkShowLocation;
        private CheckBox chkOverwriteScore;
        private TextBox txtConnectionLength;
        private Label label6;
        private CheckBox chkUsePipeSegRef;
        private CheckBox chkUseInspectionVideoPath;
        private Label lblNote;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls only. Every field stays blank until Init loads an AssetRegInfo.
        /// </summary>
        public frmInspectionOptions()
        {
            // Must run first because it creates every control that ReadData and the semantic
            // methods touch, and it wires their Click and CheckedChanged handlers.
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown or saved; until then m_pAssetRegInfo is null and
        /// both ReadData and SaveData would throw.
        /// </summary>
        public bool Init(AssetRegInfo pAssetRegInfo)
        {
            m_pAssetRegInfo = pAssetRegInfo;
            // ReadData returns true on every path, so Init always reports success once loading has
            // not thrown.
            return ReadData();
        }

        /// <summary>
        /// Copies the same twelve AssetRegInfo values that SaveData writes back, in the same order.
        /// </summary>
        private bool ReadData()
        {
            txtVideoLocation.Text = m_pAssetRegInfo.VideoLocation;
            // The AI video controls are hidden, but the value is still loaded and saved, so it
            // passes through unchanged unless set through SetSemanticValueAsync.
            txtAIVideoLocation.Text = m_pAssetRegInfo.AIVideoLocation;
            txtImageLoation.Text = m_pAssetRegInfo.ImageLocation;
            chkUseInspectionVideoPath.Checked = m_pAssetRegInfo.UseInspectionVideoPath;
            chkFullPath.Checked = m_pAssetRegInfo.FullMediaPath;
            chkShowLocation.Checked = m_pAssetRegInfo.ShowVideoMapLocation;
            chkOverwriteScore.Checked = m_pAssetRegInfo.OverwriteExistingScore;
            chkDeactiveOldRec.Checked = m_pAssetRegInfo.DeactivateOldInspRec;
            // The three numbers are shown with double.ToString formatting. For example, 30 shows
            // as "30" and 2.5 as "2.5" under a culture that uses a dot separator.
            txtDeactivateBuffer.Text = m_pAssetRegInfo.DeactivateBuffer.ToString();
            chkUsePipeSegRef.Checked = m_pAssetRegInfo.DeactivateUsePipeSegRef;
            txtDefectBuffer.Text = m_pAssetRegInfo.DefectBufferDistance.ToString();
            txtConnectionLength.Text = m_pAssetRegInfo.DefaultConnectionLength.ToString();
            // Setting Checked to the value it already holds raises no CheckedChanged, so the
            // handler is called directly to match the buffer field's enabled state to the loaded
            // flag.
            chkDeactiveOldRec_CheckedChanged(null, null);
            return true;
        }

        /// <summary>
        /// Called only from okButton_Click. Any edit made through the controls or through
        /// SetSemanticValueAsync reaches m_pAssetRegInfo only here.
        /// </summary>
        private bool SaveData()
        {
            m_pAssetRegInfo.VideoLocation = txtVideoLocation.Text;
            m_pAssetRegInfo.AIVideoLocation = txtAIVideoLocation.Text;
            m_pAssetRegInfo.ImageLocation = txtImageLoation.Text;
            m_pAssetRegInfo.UseInspectionVideoPath = chkUseInspectionVideoPath.Checked;
            m_pAssetRegInfo.FullMediaPath = chkFullPath.Checked;
            m_pAssetRegInfo.ShowVideoMapLocation = chkShowLocation.Checked;
            m_pAssetRegInfo.OverwriteExistingScore = chkOverwriteScore.Checked;
            m_pAssetRegInfo.DeactivateOldInspRec = chkDeactiveOldRec.Checked;
            // Buffer text is saved even while its field is disabled. Text that cannot be converted
            // falls back to the 0d passed here.
            m_pAssetRegInfo.DeactivateBuffer = StringHandling.Str2Dbl(txtDeactivateBuffer.Text, 0d);
            m_pAssetRegInfo.DeactivateUsePipeSegRef = chkUsePipeSegRef.Checked;
            // For example, "12.5" saves as 12.5, while an empty box or "abc" saves as the 0d
            // fallback.
            m_pAssetRegInfo.DefectBufferDistance = StringHandling.Str2Dbl(txtDefectBuffer.Text, 0d);
            m_pAssetRegInfo.DefaultConnectionLength = StringHandling.Str2Dbl(txtConnectionLength.Text, 0d);
            return true;
        }

        /// <summary>
        /// The browser opens with no preset SelectedPath, so the text already in the box does not
        /// decide which folder it starts in.
        /// </summary>
        private void btnVideoLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            DialogResult ret = dlg.ShowDialog();
            if (ret == DialogResult.OK)
            {
                // Only an OK result replaces the path; cancelling the browser keeps the current
                // text.
                txtVideoLocation.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// The button is hidden, so users cannot reach this handler from the form. The hidden text
        /// box can still be changed through SetSemanticValueAsync.
        /// </summary>
        private void btnAIVideoLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            DialogResult ret = dlg.ShowDialog();
            if (ret == DialogResult.OK)
            {
                txtAIVideoLocation.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// The "save" and "ok" semantic commands also land here, so both paths save in exactly the
        /// same order.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // SaveData returns true on every path, so OK always persists and closes the dialog.
            // Cancel never reaches SaveData, which leaves the object given to Init untouched.
            if (SaveData()) {
                // This runs after SaveData so that what AssetService saves already holds this
                // dialog's edits.
                AssetService.GetInstance().SaveAssetRegInfo("");
                // Setting DialogResult before Close means a caller using ShowDialog receives OK
                // rather than the Cancel that a plain Close leaves.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Same flow as the video browser: only an OK result from the folder dialog replaces the
        /// image location text.
        /// </summary>
        private void btnImageLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            DialogResult ret = dlg.ShowDialog();
            if (ret == DialogResult.OK)
            {
                txtImageLoation.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// ReadData calls this with null arguments, so the body must not use sender or e.
        /// </summary>
        private void chkDeactiveOldRec_CheckedChanged(object sender, EventArgs e)
        {
            // Only the day count and its label follow the checkbox. The pipe segment reference
            // option stays editable whatever the checkbox state.
            txtDeactivateBuffer.Enabled = chkDeactiveOldRec.Checked;
            lblDeactivateBuffer.Enabled = chkDeactiveOldRec.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never creates components, so it stays null here. The child
            // controls are disposed through base.Dispose.
            if (disposing && (components != null))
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
            this.txtAIVideoLocation = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtVideoLocation = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.btnVideoLocation = new System.Windows.Forms.Button();
            this.btnAIVideoLocation = new System.Windows.Forms.Button();
            this.chkDeactiveOldRec = new System.Windows.Forms.CheckBox();
            this.txtDeactivateBuffer = new System.Windows.Forms.TextBox();
            this.lblDeactivateBuffer = new System.Windows.Forms.Label();
            this.txtDefectBuffer = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnImageLocation = new System.Windows.Forms.Button();
            this.txtImageLoation = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.chkUseInspectionVideoPath = new System.Windows.Forms.CheckBox();
            this.chkFullPath = new System.Windows.Forms.CheckBox();
            this.chkShowLocation = new System.Windows.Forms.CheckBox();
            this.chkOverwriteScore = new System.Windows.Forms.CheckBox();
            this.txtConnectionLength = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.chkUsePipeSegRef = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtAIVideoLocation
            // 
            this.txtAIVideoLocation.Location = new System.Drawing.Point(189, 69);
            this.txtAIVideoLocation.Name = "txtAIVideoLocation";
            this.txtAIVideoLocation.Size = new System.Drawing.Size(229, 23);
            this.txtAIVideoLocation.TabIndex = 37;
            this.txtAIVideoLocation.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 15);
            this.label2.TabIndex = 36;
            this.label2.Text = "AI annotated video location:";
            this.label2.Visible = false;
            // 
            // txtVideoLocation
            // 
            this.txtVideoLocation.Location = new System.Drawing.Point(189, 14);
            this.txtVideoLocation.Name = "txtVideoLocation";
            this.txtVideoLocation.Size = new System.Drawing.Size(229, 23);
            this.txtVideoLocation.TabIndex = 35;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(126, 15);
            this.label1.TabIndex = 34;
            this.label1.Text = "Default video location:";
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(22, 361);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(88, 26);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.okButton.Location = new System.Drawing.Point(438, 361);
            this.okButton.Margin = new System.Windows.Forms.Padding(4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(88, 26);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // btnVideoLocation
            // 
            this.btnVideoLocation.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnVideoLocation.Location = new System.Drawing.Point(428, 14);
            this.btnVideoLocation.Margin = new System.Windows.Forms.Padding(4);
            this.btnVideoLocation.Name = "btnVideoLocation";
            this.btnVideoLocation.Size = new System.Drawing.Size(88, 26);
            this.btnVideoLocation.TabIndex = 38;
            this.btnVideoLocation.Text = "Browse ...";
            this.btnVideoLocation.Click += new System.EventHandler(this.btnVideoLocation_Click);
            // 
            // btnAIVideoLocation
            // 
            this.btnAIVideoLocation.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnAIVideoLocation.Location = new System.Drawing.Point(430, 64);
            this.btnAIVideoLocation.Margin = new System.Windows.Forms.Padding(4);
            this.btnAIVideoLocation.Name = "btnAIVideoLocation";
            this.btnAIVideoLocation.Size = new System.Drawing.Size(88, 26);
            this.btnAIVideoLocation.TabIndex = 39;
            this.btnAIVideoLocation.Text = "Browse ...";
            this.btnAIVideoLocation.Visible = false;
            this.btnAIVideoLocation.Click += new System.EventHandler(this.btnAIVideoLocation_Click);
            // 
            // chkDeactiveOldRec
            // 
            this.chkDeactiveOldRec.AutoSize = true;
            this.chkDeactiveOldRec.Location = new System.Drawing.Point(22, 216);
            this.chkDeactiveOldRec.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkDeactiveOldRec.Name = "chkDeactiveOldRec";
            this.chkDeactiveOldRec.Size = new System.Drawing.Size(307, 19);
            this.chkDeactiveOldRec.TabIndex = 40;
            this.chkDeactiveOldRec.Text = "Deactivate existing inspections during import beyond";
            this.chkDeactiveOldRec.UseVisualStyleBackColor = true;
            this.chkDeactiveOldRec.CheckedChanged += new System.EventHandler(this.chkDeactiveOldRec_CheckedChanged);
            // 
            // txtDeactivateBuffer
            // 
            this.txtDeactivateBuffer.Location = new System.Drawing.Point(89, 234);
            this.txtDeactivateBuffer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtDeactivateBuffer.Name = "txtDeactivateBuffer";
            this.txtDeactivateBuffer.Size = new System.Drawing.Size(46, 23);
            this.txtDeactivateBuffer.TabIndex = 41;
            // 
            // lblDeactivateBuffer
            // 
            this.lblDeactivateBuffer.AutoSize = true;
            this.lblDeactivateBuffer.Location = new System.Drawing.Point(140, 236);
            this.lblDeactivateBuffer.Name = "lblDeactivateBuffer";
            this.lblDeactivateBuffer.Size = new System.Drawing.Size(154, 15);
            this.lblDeactivateBuffer.TabIndex = 42;
            this.lblDeactivateBuffer.Text = "days of the latest inspection";
            // 
            // txtDefectBuffer
            // 
            this.txtDefectBuffer.Location = new System.Drawing.Point(285, 295);
            this.txtDefectBuffer.Name = "txtDefectBuffer";
            this.txtDefectBuffer.Size = new System.Drawing.Size(134, 23);
            this.txtDefectBuffer.TabIndex = 44;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 295);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(183, 15);
            this.label4.TabIndex = 43;
            this.label4.Text = "Default defect buffering distance:";
            // 
            // btnImageLocation
            // 
            this.btnImageLocation.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnImageLocation.Location = new System.Drawing.Point(430, 101);
            this.btnImageLocation.Margin = new System.Windows.Forms.Padding(4);
            this.btnImageLocation.Name = "btnImageLocation";
            this.btnImageLocation.Size = new System.Drawing.Size(88, 24);
            this.btnImageLocation.TabIndex = 48;
            this.btnImageLocation.Text = "Browse ...";
            this.btnImageLocation.Click += new System.EventHandler(this.btnImageLocation_Click);
            // 
            // txtImageLoation
            // 
            this.txtImageLoation.Location = new System.Drawing.Point(189, 100);
            this.txtImageLoation.Name = "txtImageLoation";
            this.txtImageLoation.Size = new System.Drawing.Size(229, 23);
            this.txtImageLoation.TabIndex = 47;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 100);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(130, 15);
            this.label5.TabIndex = 46;
            this.label5.Text = "Default image location:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblNote);
            this.groupBox1.Controls.Add(this.chkUseInspectionVideoPath);
            this.groupBox1.Controls.Add(this.chkFullPath);
            this.groupBox1.Controls.Add(this.chkShowLocation);
            this.groupBox1.Controls.Add(this.btnAIVideoLocation);
            this.groupBox1.Controls.Add(this.btnImageLocation);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtImageLoation);
            this.groupBox1.Controls.Add(this.txtVideoLocation);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtAIVideoLocation);
            this.groupBox1.Controls.Add(this.btnVideoLocation);
            this.groupBox1.Location = new System.Drawing.Point(10, 4);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(525, 185);
            this.groupBox1.TabIndex = 49;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Media";
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(32, 68);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(403, 15);
            this.lblNote.TabIndex = 52;
            this.lblNote.Text = "* Video location is stored in the Video Location field of the inspection table.";
            // 
            // chkUseInspectionVideoPath
            // 
            this.chkUseInspectionVideoPath.AutoSize = true;
            this.chkUseInspectionVideoPath.Location = new System.Drawing.Point(12, 43);
            this.chkUseInspectionVideoPath.Name = "chkUseInspectionVideoPath";
            this.chkUseInspectionVideoPath.Size = new System.Drawing.Size(205, 19);
            this.chkUseInspectionVideoPath.TabIndex = 51;
            this.chkUseInspectionVideoPath.Text = "Enable inspection video location *";
            this.chkUseInspectionVideoPath.UseVisualStyleBackColor = true;
            // 
            // chkFullPath
            // 
            this.chkFullPath.AutoSize = true;
            this.chkFullPath.Location = new System.Drawing.Point(11, 132);
            this.chkFullPath.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkFullPath.Name = "chkFullPath";
            this.chkFullPath.Size = new System.Drawing.Size(325, 19);
            this.chkFullPath.TabIndex = 49;
            this.chkFullPath.Text = "Export full media path when creating defects on the map";
            this.chkFullPath.UseVisualStyleBackColor = true;
            // 
            // chkShowLocation
            // 
            this.chkShowLocation.AutoSize = true;
            this.chkShowLocation.Location = new System.Drawing.Point(11, 155);
            this.chkShowLocation.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkShowLocation.Name = "chkShowLocation";
            this.chkShowLocation.Size = new System.Drawing.Size(349, 19);
            this.chkShowLocation.TabIndex = 50;
            this.chkShowLocation.Text = "Show inspection location on the map when playing the video";
            this.chkShowLocation.UseVisualStyleBackColor = true;
            // 
            // chkOverwriteScore
            // 
            this.chkOverwriteScore.AutoSize = true;
            this.chkOverwriteScore.Location = new System.Drawing.Point(22, 193);
            this.chkOverwriteScore.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkOverwriteScore.Name = "chkOverwriteScore";
            this.chkOverwriteScore.Size = new System.Drawing.Size(275, 19);
            this.chkOverwriteScore.TabIndex = 50;
            this.chkOverwriteScore.Text = "Overwrite existing scores in the condition table.";
            this.chkOverwriteScore.UseVisualStyleBackColor = true;
            // 
            // txtConnectionLength
            // 
            this.txtConnectionLength.Location = new System.Drawing.Point(285, 321);
            this.txtConnectionLength.Name = "txtConnectionLength";
            this.txtConnectionLength.Size = new System.Drawing.Size(134, 23);
            this.txtConnectionLength.TabIndex = 52;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(22, 323);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(148, 15);
            this.label6.TabIndex = 51;
            this.label6.Text = "Default connection length:";
            // 
            // chkUsePipeSegRef
            // 
            this.chkUsePipeSegRef.AutoSize = true;
            this.chkUsePipeSegRef.Location = new System.Drawing.Point(22, 259);
            this.chkUsePipeSegRef.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkUsePipeSegRef.Name = "chkUsePipeSegRef";
            this.chkUsePipeSegRef.Size = new System.Drawing.Size(306, 19);
            this.chkUsePipeSegRef.TabIndex = 53;
            this.chkUsePipeSegRef.Text = "Use pipe segment reference for all inspections";
            this.chkUsePipeSegRef.UseVisualStyleBackColor = true;
            // 
            // frmInspectionOptions
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(549, 400);
            this.Controls.Add(this.chkUsePipeSegRef);
            this.Controls.Add(this.txtConnectionLength);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.chkOverwriteScore);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtDefectBuffer);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblDeactivateBuffer);
            this.Controls.Add(this.txtDeactivateBuffer);
            this.Controls.Add(this.chkDeactiveOldRec);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInspectionOptions";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Read the current view of editable Inspection Options values.
        /// </summary>
        public IReadOnlyDictionary<string, object?> ReadSemanticState()
        {
            // Numeric fields are returned as raw text, not parsed values, so they show exactly
            // what SaveData will later convert.
            return new Dictionary<string, object?>
            {
                ["title"] = Text,
                ["videoLocation"] = txtVideoLocation.Text,
                ["aiVideoLocation"] = txtAIVideoLocation.Text,
                ["imageLocation"] = txtImageLoation.Text,
                ["useInspectionVideoPath"] = chkUseInspectionVideoPath.Checked,
                ["fullMediaPath"] = chkFullPath.Checked,
                ["showVideoMapLocation"] = chkShowLocation.Checked,
                ["overwriteExistingScore"] = chkOverwriteScore.Checked,
                ["deactivateOldInspectionRecords"] = chkDeactiveOldRec.Checked,
                ["deactivateBufferDays"] = txtDeactivateBuffer.Text,
                ["deactivateUsePipeSegmentReference"] = chkUsePipeSegRef.Checked,
                ["defectBufferDistance"] = txtDefectBuffer.Text,
                ["defaultConnectionLength"] = txtConnectionLength.Text
            }; // read view: title is read-only and is intentionally not a writable element ID
        }

        /// <summary>Apply supported semantic edits to the same visible controls.</summary>
        public Task SetSemanticValueAsync(string elementId, object? value)
        {
            // IDs are matched exactly and case-sensitively. title is readable but has no case
            // here, so writing it throws.
            switch (elementId)
            {
                // Each case changes only a control. m_pAssetRegInfo stays as it was until an OK or
                // save runs SaveData.
                case "videoLocation": txtVideoLocation.Text = ToStringValue(value); break;
                // Hidden controls stay writable here, and SaveData stores whatever they hold.
                case "aiVideoLocation": txtAIVideoLocation.Text = ToStringValue(value); break;
                case "imageLocation": txtImageLoation.Text = ToStringValue(value); break;
                // If ToBoolean throws, the assignment never happens and the checkbox keeps its
                // previous state.
                case "useInspectionVideoPath": chkUseInspectionVideoPath.Checked = ToBoolean(value); break;
                case "fullMediaPath": chkFullPath.Checked = ToBoolean(value); break;
                case "showVideoMapLocation": chkShowLocation.Checked = ToBoolean(value); break;
                case "overwriteExistingScore": chkOverwriteScore.Checked = ToBoolean(value); break;
                case "deactivateOldInspectionRecords":
                    chkDeactiveOldRec.Checked = ToBoolean(value);
                    // Called directly because no CheckedChanged is raised when the value is
                    // unchanged. When the value does change, the handler runs twice, which does no
                    // harm because it only copies the Checked state.
                    chkDeactiveOldRec_CheckedChanged(this, EventArgs.Empty);
                    break;
                // The text is stored without checking. For example, 30 becomes "30", and "abc" is
                // accepted here but saves as 0 through Str2Dbl.
                case "deactivateBufferDays": txtDeactivateBuffer.Text = ToStringValue(value); break;
                case "deactivateUsePipeSegmentReference": chkUsePipeSegRef.Checked = ToBoolean(value); break;
                case "defectBufferDistance": txtDefectBuffer.Text = ToStringValue(value); break;
                case "defaultConnectionLength": txtConnectionLength.Text = ToStringValue(value); break;
                default:
                    // The ID is JSON-serialized for the diagnostic, so a null ID reads as null and
                    // any other ID appears quoted.
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException($"Unknown inspection options element '{elementId}'."),
                        code: "unknown",
                        path: "elementId",
                        expected: "an exact writable Inspection Options element ID",
                        actual: JsonSerializer.Serialize(elementId),
                        hint: "Read the current session elements for supported IDs; title is read-only and short direct-save aliases are not dialog element IDs.");
            }

            // All work is done synchronously before returning. Because it touches WinForms
            // controls, callers must use the form's UI thread.
            return Task.CompletedTask;
        }

        /// <summary>Invoke Save or Cancel using the same handlers as the WinForms buttons.</summary>
        public void InvokeSemanticCommand(string elementId)
        {
            // save and ok run the same handler as the OK button, so they persist in the same way.
            // cancel and close only close the form without saving.
            switch (elementId)
            {
                // These two IDs are aliases. Both save, set an OK result and close.
                case "save":
                case "ok":
                    okButton_Click(this, EventArgs.Empty);
                    break;
                case "cancel":
                case "close":
                    // For a dialog shown with ShowDialog, closing without a set DialogResult gives
                    // the caller Cancel, and nothing is copied back.
                    Close();
                    break;
                default:
                    // Unlike SetSemanticValueAsync, an unknown command throws a plain
                    // InvalidOperationException with no diagnostic attached.
                    throw new InvalidOperationException($"Unknown inspection options command '{elementId}'.");
            }
        }

        /// <summary>
        /// Conversion follows Convert.ToString with the current culture. For example, true becomes
        /// "True", 30 becomes "30", and 2.5 may become "2,5" under a comma-decimal culture.
        /// </summary>
        private static string ToStringValue(object? value)
        {
            // Null becomes an empty string, so a null value clears the text box.
            return Convert.ToString(value) ?? string.Empty;
        }

        /// <summary>
        /// Used by every checkbox case in SetSemanticValueAsync. It throws on input it cannot read
        /// instead of defaulting to false.
        /// </summary>
        private static bool ToBoolean(object? value)
        {
            try
            {
                // Checks run in order: bool as is, then bool text (case-insensitive, e.g. " True
                // "), then Convert. Null gives false and numbers give nonzero true, e.g. 1 → true,
                // 0 → false. The text "1" raises FormatException.
                return value switch { bool b => b, string s when bool.TryParse(s, out var parsed) => parsed, _ => Convert.ToBoolean(value) };
            }
            catch (FormatException exception)
            {
                ScoringInputDiagnostic.Attach(
                    exception,
                    code: "invalidValue",
                    path: "value",
                    expected: "Boolean or parseable Boolean text; numeric primitive zero/nonzero; null means false",
                    actual: ScoringInputDiagnostic.Describe(value),
                    hint: "Use true/false, Boolean text or a numeric primitive. Numeric text such as 1 is not Boolean text.");
                // Rethrows the same exception with its stack intact, now carrying the attached
                // diagnostic. Other conversion errors, such as InvalidCastException, are not
                // caught here.
                throw;
            }
        }
    }

}
