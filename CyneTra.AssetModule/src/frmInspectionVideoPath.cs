/*
 * A modal dialog for editing one inspection's video settings: a flag for using its own video
 * location, that location, and a video name, shown next to a read-only default video folder. The
 * constructor fills the controls from its arguments, and the checkbox enables or disables the
 * location controls. Both browse buttons start in the folder that GetInitialFolderPath picks. A
 * chosen video is shortened to a path relative to the first matching root from
 * GetCandidateVideoRoots. The settings button opens frmInspectionOptions and then reloads the
 * default folder and the checkbox from the asset service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    public class frmInspectionVideoPath : Form
    {
        private CheckBox chkUseInspectionVideoPath;
        private Label lblDefaultVideoPath;
        private TextBox txtDefaultVideoPath;
        private Button btnGlobalSettings;
        private TextBox txtInspectionVideoPath;
        private Button btnBrowseFolder;
        private Label lblInspectionVideoName;
        private TextBox txtInspectionVideoName;
        private Button btnBrowseVideo;
        private Button btnSave;
        private Button btnCancel;
        private GroupBox groupBox1;
        private Label label1;

        /// <summary>
        /// These read the controls trimmed; btnSave closes with OK, and that is when callers should
        /// read them.
        /// </summary>
        public bool UseInspectionVideoPath => chkUseInspectionVideoPath.Checked;
        public string InspectionVideoPath => txtInspectionVideoPath.Text.Trim();
        public string InspectionVideoName => txtInspectionVideoName.Text.Trim();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Null strings become empty, so the trimmed properties never meet null. A blank or missing
        /// title falls back to "Inspection".
        /// </summary>
        public frmInspectionVideoPath(string defaultVideoPath, string inspectionVideoPath, string inspectionVideoName, bool useInspectionVideoPath, string inspectionTitle = null)
        {
            InitializeComponent();
            txtDefaultVideoPath.Text = defaultVideoPath ?? string.Empty;
            txtInspectionVideoPath.Text = inspectionVideoPath ?? string.Empty;
            txtInspectionVideoName.Text = inspectionVideoName ?? string.Empty;
            chkUseInspectionVideoPath.Checked = useInspectionVideoPath;
            groupBox1.Text = string.IsNullOrWhiteSpace(inspectionTitle) ? "Inspection" : inspectionTitle;
            // Setting Checked raises CheckedChanged only on a change, so the enabled state is
            // applied here explicitly.
            UpdateInspectionVideoPathState();
        }

        private void chkUseInspectionVideoPath_CheckedChanged(object sender, EventArgs e)
        {
            UpdateInspectionVideoPathState();
        }

        /// <summary>
        /// The constructor and the CheckedChanged handler share this, so the enabled state follows
        /// the checkbox from the first display onward.
        /// </summary>
        private void UpdateInspectionVideoPathState()
        {
            var enabled = chkUseInspectionVideoPath.Checked;
            // Only the location controls follow the checkbox; the video name stays editable.
            txtInspectionVideoPath.Enabled = enabled;
            btnBrowseFolder.Enabled = enabled;
        }

        /// <summary>
        /// The same config object goes to Init. If Init returns false, the options form is disposed
        /// without being shown.
        /// </summary>
        private void btnGlobalSettings_Click(object sender, EventArgs e)
        {
            var assetService = CyneTra.Application.AssetService.GetInstance();
            AssetRegInfo config = assetService?.AssetRegInfo;
            // Without a service or its settings the button does nothing.
            if (config == null) return;

            using (var inspectionOptions = new frmInspectionOptions())
            {
                if (!inspectionOptions.Init(config)) {
                    return;
                }
                if (inspectionOptions.ShowDialog(this) == DialogResult.OK)
                {
                    // Values are read again from the service after OK. If the settings are null by
                    // then, the path is cleared and the checkbox is checked.
                    txtDefaultVideoPath.Text = assetService.AssetRegInfo?.VideoLocation ?? string.Empty;
                    // Assigning Checked raises CheckedChanged if the value differs, which updates
                    // the enabled state of the location controls.
                    chkUseInspectionVideoPath.Checked = assetService.AssetRegInfo?.UseInspectionVideoPath ?? true;
                }
            }
        }

        /// <summary>
        /// The chosen folder is written back as the absolute path from the dialog, replacing any
        /// relative location typed before.
        /// </summary>
        private void btnBrowseFolder_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = GetInitialFolderPath()
            })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtInspectionVideoPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnBrowseVideo_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog
            {
                Filter = "Video Files|*.mp4;*.avi;*.mov;*.mkv;*.wmv;*.m4v;*.mpg;*.mpeg;*.ts;*.m3u8|All Files|*.*",
                Title = "Select Inspection Video",
                InitialDirectory = GetInitialFolderPath()
            })
            {
                // Cancel or an empty file name leaves the current name unchanged.
                if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
                {
                    return;
                }

                // The selected file is normalised the same way as the roots, so the prefix test in
                // IsUnderDirectory compares like with like.
                var selectedFile = Path.GetFullPath(dialog.FileName);
                var candidateRoots = GetCandidateVideoRoots();
                // The iterator is lazy and FirstOrDefault stops at the first hit, so the rooted
                // inspection folder wins over the combined one when both match.
                var matchedRoot = candidateRoots.FirstOrDefault(root => IsUnderDirectory(selectedFile, root));
                var isUnderKnownRoot = matchedRoot != null;

                // A file inside one of the candidate roots is stored relative to that root, otherwise
                // by full path. With location "D:\Videos\Site1", picking "D:\Videos\Site1\a.mp4"
                // gives "a.mp4", while "E:\a.mp4" stays whole. With the checkbox off there are no
                // roots, so the full path is always kept.
                txtInspectionVideoName.Text = isUnderKnownRoot
                    ? GetPathRelativeToRoot(selectedFile, matchedRoot)
                    : selectedFile;
            }
        }

        /// <summary>
        /// Candidates are tried in this order: a rooted, existing inspection folder; then the
        /// default folder combined with the location, if that exists; then the default folder
        /// itself. With default "D:\Videos" and location "Site1", the first test fails because
        /// "Site1" is not rooted, and "D:\Videos\Site1" is returned if it exists.
        /// </summary>
        private string GetInitialFolderPath()
        {
            // With the checkbox off the inspection path is ignored, so only the default folder can
            // be used.
            var inspectionPath = chkUseInspectionVideoPath.Checked ? txtInspectionVideoPath.Text.Trim() : string.Empty;
            var defaultVideoPath = txtDefaultVideoPath.Text.Trim();

            if (TryGetAbsoluteDirectory(inspectionPath, out var inspectionRoot) && Directory.Exists(inspectionRoot))
            {
                return inspectionRoot;
            }

            if (TryCombineDirectory(defaultVideoPath, inspectionPath, out var combinedRoot) && Directory.Exists(combinedRoot))
            {
                return combinedRoot;
            }

            // An empty string leaves the starting folder to the dialog itself.
            return Directory.Exists(defaultVideoPath) ? defaultVideoPath : string.Empty;
        }

        /// <summary>
        /// The control text is read only when the sequence is enumerated, and at most two roots are
        /// yielded. A blank location yields nothing, because both helpers return false for blank
        /// input.
        /// </summary>
        private IEnumerable<string> GetCandidateVideoRoots()
        {
            var inspectionPath = chkUseInspectionVideoPath.Checked ? txtInspectionVideoPath.Text.Trim() : string.Empty;
            var defaultVideoPath = txtDefaultVideoPath.Text.Trim();

            // On failure, inspectionRoot is empty when the path is blank or relative, so the
            // equality test below never skips a combined root. A rooted folder that does not exist
            // keeps its full path here, though. The combined root then equals it and is skipped,
            // so that case yields no root at all.
            if (TryGetAbsoluteDirectory(inspectionPath, out var inspectionRoot))
            {
                yield return inspectionRoot;
            }

            // A rooted inspection path yields the same folder from both helpers, so the second
            // copy is skipped. A relative one such as "Site1" under "D:\Videos" gives
            // "D:\Videos\Site1".
            if (TryCombineDirectory(defaultVideoPath, inspectionPath, out var combinedRoot) &&
                !string.Equals(combinedRoot, inspectionRoot, StringComparison.OrdinalIgnoreCase))
            {
                yield return combinedRoot;
            }
        }

        /// <summary>
        /// Returns true only for a rooted path whose folder exists.
        /// </summary>
        private static bool TryGetAbsoluteDirectory(string path, out string absoluteDirectory)
        {
            absoluteDirectory = string.Empty;
            if (string.IsNullOrWhiteSpace(path))
                return false;

            // Relative paths are rejected here so they get resolved against the default folder in
            // TryCombineDirectory, not against the process working directory that GetFullPath
            // would use.
            if (!Path.IsPathRooted(path))
                return false;

            try
            {
                absoluteDirectory = Path.GetFullPath(path);
                // absoluteDirectory stays set even when the folder does not exist.
                return Directory.Exists(absoluteDirectory);
            }
            catch
            {
                // GetFullPath throws on malformed paths; treat those as no folder.
                absoluteDirectory = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Returns true for any path that normalises, whether or not it exists. ("D:\Videos",
        /// "Site1") gives "D:\Videos\Site1", and ("D:\Videos", "..\Other") gives "D:\Other" once
        /// GetFullPath resolves the "..".
        /// </summary>
        private static bool TryCombineDirectory(string basePath, string relativeOrAbsolutePath, out string combinedDirectory)
        {
            combinedDirectory = string.Empty;
            if (string.IsNullOrWhiteSpace(basePath) || string.IsNullOrWhiteSpace(relativeOrAbsolutePath))
                return false;

            try
            {
                var combined = Path.IsPathRooted(relativeOrAbsolutePath)
                    ? Path.GetFullPath(relativeOrAbsolutePath)
                    : Path.GetFullPath(Path.Combine(basePath, relativeOrAbsolutePath));

                combinedDirectory = combined;
                // No existence check is done here; GetInitialFolderPath checks it,
                // GetCandidateVideoRoots does not.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The caller must first have matched filePath under rootPath with IsUnderDirectory,
        /// because this just cuts off the root's length. With root "D:\Videos\Site1" the root
        /// becomes "D:\Videos\Site1\" (16 characters), and "D:\Videos\Site1\sub\a.mp4" gives
        /// "sub\a.mp4". Since only the length is used, a root that differs only in letter case
        /// still cuts correctly after the case-insensitive match.
        /// </summary>
        private static string GetPathRelativeToRoot(string filePath, string rootPath)
        {
            var root = Path.GetFullPath(rootPath);
            // A drive root such as "D:\" already ends in a separator, so none is added twice.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(filePath).Substring(root.Length);
        }

        /// <summary>
        /// Malformed input from either argument ends in the catch and counts as not contained.
        /// </summary>
        private static bool IsUnderDirectory(string filePath, string directoryPath)
        {
            try
            {
                var root = Path.GetFullPath(directoryPath);
                // The trailing separator stops "D:\Videos" from matching "D:\Videos2\a.mp4" in the
                // prefix test.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }

                var fullFilePath = Path.GetFullPath(filePath);
                // The comparison ignores case, so "d:\videos\site1\A.MP4" counts as inside
                // "D:\Videos\Site1".
                return fullFilePath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.chkUseInspectionVideoPath = new System.Windows.Forms.CheckBox();
            this.lblDefaultVideoPath = new System.Windows.Forms.Label();
            this.txtDefaultVideoPath = new System.Windows.Forms.TextBox();
            this.btnGlobalSettings = new System.Windows.Forms.Button();
            this.txtInspectionVideoPath = new System.Windows.Forms.TextBox();
            this.btnBrowseFolder = new System.Windows.Forms.Button();
            this.lblInspectionVideoName = new System.Windows.Forms.Label();
            this.txtInspectionVideoName = new System.Windows.Forms.TextBox();
            this.btnBrowseVideo = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkUseInspectionVideoPath
            // 
            this.chkUseInspectionVideoPath.AutoCheck = true;
            this.chkUseInspectionVideoPath.AutoSize = true;
            this.chkUseInspectionVideoPath.Location = new System.Drawing.Point(18, 59);
            this.chkUseInspectionVideoPath.Name = "chkUseInspectionVideoPath";
            this.chkUseInspectionVideoPath.Size = new System.Drawing.Size(197, 19);
            this.chkUseInspectionVideoPath.TabIndex = 0;
            this.chkUseInspectionVideoPath.TabStop = true;
            this.chkUseInspectionVideoPath.Text = "Enable inspection video location";
            this.chkUseInspectionVideoPath.UseVisualStyleBackColor = true;
            this.chkUseInspectionVideoPath.CheckedChanged += new System.EventHandler(this.chkUseInspectionVideoPath_CheckedChanged);
            // 
            // lblDefaultVideoPath
            // 
            this.lblDefaultVideoPath.AutoSize = true;
            this.lblDefaultVideoPath.Location = new System.Drawing.Point(18, 20);
            this.lblDefaultVideoPath.Name = "lblDefaultVideoPath";
            this.lblDefaultVideoPath.Size = new System.Drawing.Size(107, 15);
            this.lblDefaultVideoPath.TabIndex = 1;
            this.lblDefaultVideoPath.Text = "Default video path:";
            // 
            // txtDefaultVideoPath
            // 
            this.txtDefaultVideoPath.Location = new System.Drawing.Point(221, 17);
            this.txtDefaultVideoPath.Name = "txtDefaultVideoPath";
            this.txtDefaultVideoPath.ReadOnly = true;
            this.txtDefaultVideoPath.Size = new System.Drawing.Size(315, 23);
            this.txtDefaultVideoPath.TabIndex = 2;
            // 
            // btnGlobalSettings
            // 
            this.btnGlobalSettings.Location = new System.Drawing.Point(542, 16);
            this.btnGlobalSettings.Name = "btnGlobalSettings";
            this.btnGlobalSettings.Size = new System.Drawing.Size(84, 25);
            this.btnGlobalSettings.TabIndex = 3;
            this.btnGlobalSettings.Text = "Settings...";
            this.btnGlobalSettings.UseVisualStyleBackColor = true;
            this.btnGlobalSettings.Click += new System.EventHandler(this.btnGlobalSettings_Click);
            // 
            // txtInspectionVideoPath
            // 
            this.txtInspectionVideoPath.Location = new System.Drawing.Point(203, 27);
            this.txtInspectionVideoPath.Name = "txtInspectionVideoPath";
            this.txtInspectionVideoPath.Size = new System.Drawing.Size(301, 23);
            this.txtInspectionVideoPath.TabIndex = 5;
            // 
            // btnBrowseFolder
            // 
            this.btnBrowseFolder.Location = new System.Drawing.Point(518, 25);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new System.Drawing.Size(84, 25);
            this.btnBrowseFolder.TabIndex = 6;
            this.btnBrowseFolder.Text = "Browse...";
            this.btnBrowseFolder.UseVisualStyleBackColor = true;
            this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
            // 
            // lblInspectionVideoName
            // 
            this.lblInspectionVideoName.AutoSize = true;
            this.lblInspectionVideoName.Location = new System.Drawing.Point(6, 59);
            this.lblInspectionVideoName.Name = "lblInspectionVideoName";
            this.lblInspectionVideoName.Size = new System.Drawing.Size(73, 15);
            this.lblInspectionVideoName.TabIndex = 7;
            this.lblInspectionVideoName.Text = "Video name:";
            // 
            // txtInspectionVideoName
            // 
            this.txtInspectionVideoName.Location = new System.Drawing.Point(203, 56);
            this.txtInspectionVideoName.Name = "txtInspectionVideoName";
            this.txtInspectionVideoName.Size = new System.Drawing.Size(301, 23);
            this.txtInspectionVideoName.TabIndex = 8;
            // 
            // btnBrowseVideo
            // 
            this.btnBrowseVideo.Location = new System.Drawing.Point(518, 54);
            this.btnBrowseVideo.Name = "btnBrowseVideo";
            this.btnBrowseVideo.Size = new System.Drawing.Size(84, 25);
            this.btnBrowseVideo.TabIndex = 9;
            this.btnBrowseVideo.Text = "Browse...";
            this.btnBrowseVideo.UseVisualStyleBackColor = true;
            this.btnBrowseVideo.Click += new System.EventHandler(this.btnBrowseVideo_Click);
            // 
            // btnSave
            // 
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Location = new System.Drawing.Point(547, 214);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(79, 28);
            this.btnSave.TabIndex = 10;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(462, 214);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(79, 28);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtInspectionVideoName);
            this.groupBox1.Controls.Add(this.lblInspectionVideoName);
            this.groupBox1.Controls.Add(this.btnBrowseVideo);
            this.groupBox1.Controls.Add(this.btnBrowseFolder);
            this.groupBox1.Controls.Add(this.txtInspectionVideoPath);
            this.groupBox1.Location = new System.Drawing.Point(18, 99);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(608, 100);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Inspection";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 15);
            this.label1.TabIndex = 10;
            this.label1.Text = "Video location:";
            // 
            // frmInspectionVideoPath
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(641, 260);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnGlobalSettings);
            this.Controls.Add(this.txtDefaultVideoPath);
            this.Controls.Add(this.lblDefaultVideoPath);
            this.Controls.Add(this.chkUseInspectionVideoPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInspectionVideoPath";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Inspection Video Settings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
