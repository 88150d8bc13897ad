#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using System;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Exports the loaded digital twin as an input (.inp) file: EPANET for a water project,
    /// EPA SWMM for a sewer one. File paths inside a SWMM file can be written relative to the
    /// project location.
    /// </summary>
    public partial class frmExportINPFile : Form
    {
        bool m_bIsWater = true;
        public bool m_bOK = false;

        public frmExportINPFile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, with a message, when no digital twin of that kind is loaded.
        /// </summary>
        public bool Init(bool bIsWater)
        {
            m_bIsWater = bIsWater;
            m_bOK = false;
            bool bLoaded = bIsWater ? ModelService.GetInstance()?.ModelInfo != null : ModelService.GetInstance()?.SWMMModelInfo != null;
            if (!bLoaded)
            {
                ServiceModule.ShowMsg("No digital twin is loaded.", MessageCategory.Warning);
                return false;
            }
            chkRelativePath.Visible = !bIsWater;
            Text = bIsWater ? "Export EPANET INP File" : "Export EPA SWMM INP File";
            string sLocation = ProjectService.GetInstance()?.GetProjectLocation();
            txtFile.Text = string.IsNullOrEmpty(sLocation) ? "DigitalTwin.inp" : Path.Combine(sLocation, "DigitalTwin.inp");
            return true;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "INP files (*.inp)|*.inp";
                pDialog.FileName = Path.GetFileName(txtFile.Text);
                if (pDialog.ShowDialog(this) == DialogResult.OK)
                    txtFile.Text = pDialog.FileName;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sFile = (txtFile.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sFile))
            {
                MessageBox.Show("Please give the file to export to.", Text);
                return;
            }
            bool bOK;
            Cursor = Cursors.WaitCursor;
            try
            {
                bOK = m_bIsWater
                    ? ModelService.GetInstance().ModelInfo.ExportEPANETInpFile(sFile)
                    : ModelService.GetInstance().SWMMModelInfo.ExportInpFile(sFile, ProjectService.GetInstance()?.GetProjectLocation() ?? "", chkRelativePath.Checked);
            }
            catch (Exception ex)
            {
                bOK = false;
                MessageBox.Show(ex.Message, Text);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            if (!bOK)
            {
                ServiceModule.ShowMsg("Could not export " + sFile + ".", MessageCategory.Error);
                return;
            }
            ServiceModule.ShowMsg("The digital twin was exported to " + sFile + ".");
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
