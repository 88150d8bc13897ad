/*
 * Runs a fixed-size dialog where the user names a workspace to save and gives it a comment and a
 * tag. The constructor builds the controls, and the caller then calls Init, which fills the name
 * list from the asset service's saved workspace files and copies the given GraphWorkspaceInfo into
 * the boxes. Picking an existing name from the list loads that saved workspace's comment and tag.
 * OK checks the name, writes all three fields back into the same info object, sets m_bOK and
 * closes the form, while Cancel leaves the object unchanged.
 */
#nullable disable

using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public sealed class frmCreateSavedWorkspace : Form
    {
        private readonly ComboBox cmbName = new ComboBox();
        private readonly TextBox txtComment = new TextBox();
        private readonly TextBox txtTag = new TextBox();
        /// <summary>
        /// Set by Init and written by okButton_Click without a null check, so Init must get a
        /// non-null info before OK can be pressed.
        /// </summary>
        private GraphWorkspaceInfo m_workspaceInfo;

        /// <summary>
        /// Becomes true only after OK passes both name checks, and Init resets it to false so a
        /// reused dialog starts fresh.
        /// </summary>
        public bool m_bOK;

        public frmCreateSavedWorkspace()
        {
            DoLayout();
        }

        public bool Init(GraphWorkspaceInfo workspaceInfo)
        {
            m_workspaceInfo = workspaceInfo;
            m_bOK = false;

            cmbName.Items.Clear();

            // If the service instance or its file list is null, the drop-down stays empty but a
            // name can still be typed.
            string[] workspaceFiles = AssetService.GetInstance()?.GetSavedWorkspaceFiles();
            if (workspaceFiles != null && workspaceFiles.Length != 0)
            {
                cmbName.Items.Add(string.Empty);
                // Reduces each path to its bare file name, drops blank names and sorts
                // case-insensitively, so entries named "beta" and "Alpha" are listed as Alpha,
                // then beta.
                foreach (string workspaceName in workspaceFiles.Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
                    cmbName.Items.Add(workspaceName);
            }

            cmbName.Text = workspaceInfo?.Name ?? string.Empty;
            txtComment.Text = workspaceInfo?.Comment ?? string.Empty;
            txtTag.Text = workspaceInfo?.Tag ?? string.Empty;

            // Even when this returns false for a null info, all three boxes have already been
            // cleared to empty.
            return workspaceInfo != null;
        }

        #region INTERNAL STUFF
        private void DoLayout()
        {
          Text = "Save Workspace As";
          FormBorderStyle = FormBorderStyle.FixedDialog;
          StartPosition = FormStartPosition.CenterParent;
          ShowIcon = false;
          ShowInTaskbar = false;
          MaximizeBox = false;
          MinimizeBox = false;
          ClientSize = new System.Drawing.Size(393, 233);

          var lblName = new Label { AutoSize = true, Left = 15, Top = 17, Text = "Workspace name:" };
          cmbName.SetBounds(205, 11, 166, 28);
          // Only a change of list selection loads saved details, and typing a name does not raise
          // this event.
          cmbName.SelectedIndexChanged += cmbName_SelectedIndexChanged;

          var lblComment = new Label { AutoSize = true, Left = 15, Top = 55, Text = "Comments:" };
          txtComment.SetBounds(205, 49, 166, 85);
          txtComment.Multiline = true;

          var lblTag = new Label { AutoSize = true, Left = 15, Top = 146, Text = "Tag:" };
          txtTag.SetBounds(205, 141, 166, 27);

          // Cancel closes through its DialogResult, but OK sets none, so its Click handler can
          // keep the dialog open when the name is rejected.
          var cancelBtn = new Button 
          { 
            Left = 18, 
            Top = 181, 
            Width = 100, 
            Height = 34, 
            Text = "&Cancel", 
            DialogResult = DialogResult.Cancel 
          };

          var okBtn = new Button
          { 
            Left = 271, 
            Top = 181, 
            Width = 100, 
            Height = 34, 
            Text = "&OK" 
          };
          okBtn.Click += okButton_Click;

          Controls.AddRange(new Control[] { lblName, cmbName, lblComment, txtComment, lblTag, txtTag, cancelBtn, okBtn });

          AcceptButton = okBtn;
          CancelButton = cancelBtn;
        }

        private void cmbName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The blank entry or an unknown name gives no info, and the comment and tag already in
            // the boxes are then kept.
            GraphWorkspaceInfo savedInfo = AssetService.GetInstance()?.GetSavedWorkspaceInfo(cmbName.Text);
            if (savedInfo == null) return;

            txtComment.Text = savedInfo.Comment;
            txtTag.Text = savedInfo.Tag;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Trimming first means a name made only of spaces counts as empty.
            string workspaceName = cmbName.Text?.Trim();
            if (string.IsNullOrEmpty(workspaceName))
            {
                MessageBox.Show(   this
                                 , "Workspace name cannot be empty."
                                 , "Saved Workspace"
                                 , MessageBoxButtons.OK
                                 , MessageBoxIcon.Warning);
                return;
            }

            // Rejects any character the file system does not allow in a file name, plus commas.
            if (workspaceName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || workspaceName.Contains(","))
            {
                MessageBox.Show(   this
                                 , "Workspace name contains an invalid symbol."
                                 , "Saved Workspace"
                                 , MessageBoxButtons.OK
                                 , MessageBoxIcon.Warning);
                return;
            }

            // The trimmed name is stored, so leading and trailing spaces never reach the info
            // object.
            m_workspaceInfo.Name = workspaceName;
            m_workspaceInfo.Comment = txtComment.Text;
            m_workspaceInfo.Tag = txtTag.Text;

            m_bOK = true;
            DialogResult = DialogResult.OK;

            Close();
        }
        #endregion
    }
}
