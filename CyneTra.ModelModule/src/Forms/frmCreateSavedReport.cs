using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Names a saved report of the twin editor: a new name or an existing one to overwrite, its
    /// comment and tag, and whether the map selection is saved with it. The values are written to
    /// the caller's ReportInfo only after OK.
    /// </summary>
    public partial class frmCreateSavedReport : Form
    {
        private ReportInfo m_pDataInfo;
        public bool m_bOK = false;

        public frmCreateSavedReport()
        {
            InitializeComponent();
        }

        public Task<bool> Init(ReportInfo pDataInfo)
        {
            if (pDataInfo == null) return Task.FromResult(false);
            m_pDataInfo = pDataInfo;
            m_bOK = false;
            cmbName.Items.Clear();
            string sPath = AssetService.GetInstance().GetSavedReportPath(false);
            if (!string.IsNullOrEmpty(sPath) && Directory.Exists(sPath))
                foreach (string sFile in Directory.GetFiles(sPath, "*.json"))
                    cmbName.Items.Add(Path.GetFileNameWithoutExtension(sFile));

            cmbName.Text = pDataInfo.Name ?? "";
            txtComment.Text = pDataInfo.Comment ?? "";
            txtTag.Text = pDataInfo.Tag ?? "";
            chkSaveSelection.Checked = pDataInfo.SaveSelection;
            return Task.FromResult(true);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string sName = cmbName.Text.Trim();
            if (sName.Length == 0)
            {
                MessageBox.Show(this, "Report name cannot be empty.", "Saved Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The name becomes the report's file name.
            if (sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || sName.IndexOf(',') >= 0)
            {
                MessageBox.Show(this, "Report name contains an invalid symbol.", "Saved Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            m_pDataInfo.Name = sName;
            m_pDataInfo.Comment = txtComment.Text;
            m_pDataInfo.Tag = txtTag.Text;
            m_pDataInfo.SaveSelection = chkSaveSelection.Checked;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
