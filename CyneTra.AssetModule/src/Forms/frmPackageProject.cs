#nullable disable
using CyneTra.Application;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Packages the project folder (its database, asset and model data) into one zip file to
    /// share or archive it. Backup folders and earlier packages inside the folder are left out.
    /// </summary>
    public partial class frmPackageProject : Form
    {
        string m_sProjectFolder = "";
        public bool m_bOK = false;

        public frmPackageProject()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when no project is open.
        /// </summary>
        public bool Init()
        {
            m_sProjectFolder = ProjectService.GetInstance()?.GetProjectFolder(false) ?? "";
            if (string.IsNullOrEmpty(m_sProjectFolder) || !Directory.Exists(m_sProjectFolder))
            {
                ServiceModule.ShowMsg("No project folder is open.");
                return false;
            }
            m_bOK = false;
            lblProject.Text = m_sProjectFolder;
            string sParent = Path.GetDirectoryName(m_sProjectFolder.TrimEnd('\\', '/')) ?? m_sProjectFolder;
            txtOutput.Text = Path.Combine(sParent, Path.GetFileName(m_sProjectFolder.TrimEnd('\\', '/')) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".zip");
            return true;
        }

        /// <summary>
        /// Zips sFolder into sZipFile, leaving out ".backups" folders and zip files. Returns the
        /// number of files packaged.
        /// </summary>
        public static int PackageFolder(string sFolder, string sZipFile)
        {
            string sStaging = Path.Combine(Path.GetTempPath(), "CyneTraPackage_" + Guid.NewGuid().ToString("N"));
            int nFiles = 0;
            try
            {
                foreach (string sFile in Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories))
                {
                    string sRelative = sFile.Substring(sFolder.TrimEnd('\\', '/').Length).TrimStart('\\', '/');
                    if (sRelative.Split('\\', '/').Any(p => p.Equals(".backups", StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (string.Equals(Path.GetExtension(sFile), ".zip", StringComparison.OrdinalIgnoreCase))
                        continue;
                    string sTarget = Path.Combine(sStaging, sRelative);
                    Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                    File.Copy(sFile, sTarget, true);
                    nFiles++;
                }
                Directory.CreateDirectory(sStaging);
                if (File.Exists(sZipFile))
                    File.Delete(sZipFile);
                ZipFile.CreateFromDirectory(sStaging, sZipFile);
            }
            finally
            {
                if (Directory.Exists(sStaging))
                    Directory.Delete(sStaging, true);
            }
            return nFiles;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "Zip files (*.zip)|*.zip";
                pDialog.FileName = Path.GetFileName(txtOutput.Text);
                if (pDialog.ShowDialog(this) == DialogResult.OK)
                    txtOutput.Text = pDialog.FileName;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sZipFile = (txtOutput.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sZipFile) || !string.Equals(Path.GetExtension(sZipFile), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("Please give a .zip file for the package.", Text);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                int nFiles = PackageFolder(m_sProjectFolder, sZipFile);
                Logger.AddLog("Project", "Package", "Project", Path.GetFileName(sZipFile), "Package project.");
                MessageBox.Show(nFiles + " files were packaged into " + sZipFile + ".", Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not package the project. " + ex.Message, Text);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
