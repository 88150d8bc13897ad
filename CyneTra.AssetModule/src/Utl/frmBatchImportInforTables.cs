/*
 * Imports information-table DBF files for every asset type from one folder in a single run. Browse
 * fills the folder box; Import checks the folder and starts a progress form whose background
 * worker runs DoWorkImport. The worker reads the folder through Invoke, turns on information
 * tables in the registration info, then for each asset type index passes the matching file to
 * CommonUtl.ImportDBFInfoTable. It posts the count of successful imports to the OK or error label.
 * The SaveScenario overloads write a scenario's model file and then its UDF data.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    public partial class frmBatchImportInforTables : Form
    {
        //whether active zone feature is updated
        public bool m_bActiveZoneUpdated = false;

        public frmBatchImportInforTables()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            InitControls();
            return true;
        }

        /// <summary>
        /// initialize controls
        /// </summary>
        private bool InitControls()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            return true;
        }

        #region form control

        private void frmScenarioDesigner_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Validate commits any pending edit in the focused control before the form closes.
            Validate();
        }

        /// <summary>
        /// batch imports
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            Validate();

            //reset control
            lblError.Visible = false;
            // Both result labels are hidden so a previous run's summary does not linger.
            lblOK.Visible = false;

            string sFolder = txtFolder.Text;
            if (string.IsNullOrEmpty(sFolder))
            {
                MessageBox.Show(this, "Please select a DB folder.", "Information Table");
                return;
            }
            if (Directory.Exists(sFolder) == false)
            {
                MessageBox.Show(this, "The selected folder does not exist.", "Information Table");
                return;
            }

            //do the import operation
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Import Information Tables");
            // The progress form is allowed to offer cancellation of the run.
            pStatusInfo.Cancelable = true;

            //create and init status form
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The import runs as this handler on the progress form's background worker, so it must
            // be attached before the form is initialised and shown.
            frm.BackgroundWorker.DoWork += DoWorkImport;
            if (frm.Init(pStatusInfo, true) == false) return;

            //show status form dialog
            frm.Show();
        }

        /// <summary>
        /// save the scenario
        /// </summary>
        /// <param name="pScenInfo"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool SaveScenario(ScenarioInfo pScenInfo, WaterModelInfo pModelInfo)
        {
            //data path
            string sPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            // An empty run path stops before the model file or the UDF data is written.
            if (string.IsNullOrEmpty(sPath)) return false;
            //save to INP file including some of advanced water control settings
            pModelInfo.SaveData(sPath);
            //save udf data
            return CyneTra.Application.AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        /// <summary>
        /// save the scenario
        /// </summary>
        /// <param name="pScenInfo"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool SaveScenario(ScenarioInfo pScenInfo, SWMMModelInfo pModelInfo)
        {
            //data path
            string sPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(sPath)) return false;
            //save to INP file
            pModelInfo.SaveData(sPath);
            //save udf data
            return CyneTra.Application.AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }
        
        #endregion

        #region import

        private void DoWorkImport(object sender, DoWorkEventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The worker runs off the UI thread, so the text box is read through Invoke.
            string sFolder = (string)Invoke(new Func<string>(() => txtFolder.Text));
            if (string.IsNullOrEmpty(sFolder)) return;
            if (Directory.Exists(sFolder) == false) return;
            // Information tables are enabled before any file is read, even if none imports.
            pRegInfo.InforTableEnable = true;

            //number of asset types
            int nCount = pRegInfo.IsWater() ? 6 : 10;
            // Indices 0 up to nCount-1 are passed as the asset type to both the table lookup and
            // the import.
            if (nCount < 1) return;
            int nImported = 0;

            BackgroundWorker wk = sender as BackgroundWorker;
            // The running progress form's status info receives this worker and its event args.
            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            pStatusInfo.Worker = wk;
            pStatusInfo.WorkEventArgs = e;

            for (int k = 0; k < nCount; k++)
            {
                //info table
                InfoTable pInfoTable = CyneTra.Application.ModelService.GetInstance().GetInfoTable(k);
                // A missing table for any index ends the whole run, and no summary is shown.
                if (pInfoTable == null) return;

                string sDBFFile = "";
                // Other types use their type name, so index k in folder D reads D\name.DBF, with
                // name from GetAssetTypeName(k).
                if (pRegInfo.IsWater() && k == 2) sDBFFile = Path.Combine(sFolder, "RES.DBF"); // nodes in water model includes RES info
                else sDBFFile = Path.Combine(sFolder, pRegInfo.GetAssetTypeName(k) + ".DBF");
                // Only imports that return true add to the count; missing files are reported by
                // the import itself.
                if (CommonUtl.ImportDBFInfoTable(pRegInfo.IsWater(), k, pInfoTable, sDBFFile)) ++nImported;
            }

            //show summary information
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The labels are updated through the WPF dispatcher, since this code runs on the
                // worker thread.
                if (nImported > 0)
                {
                    lblOK.Text = $"{nImported} information tables imported.";
                    lblOK.Visible = true;
                }
                else
                {
                    // A count of zero goes to the error label.
                    lblError.Text = $"{nImported} information table imported.";
                    lblError.Visible = true;
                }
            });
        }
        
        #endregion

        #region browse

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The using block disposes the dialog once a folder is chosen or cancelled.
            using (FolderBrowserDialog folderBrowseDlg = new FolderBrowserDialog())
            {
                folderBrowseDlg.Description = "Please select a folder containing UDF DBF tables.";
                folderBrowseDlg.UseDescriptionForTitle = true;
                folderBrowseDlg.ShowNewFolderButton = true;

                if (folderBrowseDlg.ShowDialog() == DialogResult.OK)
                {
                    // Only OK updates the box; cancelling keeps the previous folder.
                    txtFolder.Text = folderBrowseDlg.SelectedPath;
                }
            }
        }

        #endregion
    }
}
