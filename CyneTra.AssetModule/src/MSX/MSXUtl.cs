/*
 * Deletes the MSX result files of the active scenario after the user confirms, deriving their
 * paths from that scenario's model output path by extension substitution.
 */
using System.IO;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.MSX
{
    public class MSXUtl
    {
        /// <summary>
        /// Confirm with users and clear all MSX out files(in format .msxout and .msxrpt2)
        /// </summary>
        public static void ClearMSXOutputResults()
        {
            string activeScn = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            string scenarioFile = Application.AssetService.GetInstance().GetModelOutputPath(activeScn);
            if (string.IsNullOrEmpty(scenarioFile))
                return;
            // Replace swaps every ".out" in the path, so "run.out" becomes "run.msxout".
            string msxoutfilename = scenarioFile.Replace(".out", ".msxout");
            if (!File.Exists(msxoutfilename))
            {
                // A missing .msxout file ends the method with a warning, so no prompt is shown and
                // the .msxrpt2 file is left alone.
                Application.ServiceModule.ShowMsg("MSX output results are empty for the current scenario.", MessageCategory.Warning);
                return;
            }
            DialogResult result = MessageBox.Show(
               $"Are you sure you want to clear the MSX results for the current scenario?",
               "Confirmation",
               MessageBoxButtons.YesNoCancel,
               MessageBoxIcon.Question);
            // Both No and Cancel leave every file untouched.
            if (result != DialogResult.Yes)
                return;
            IOUtl.DeleteFile(msxoutfilename);

            string msxrptfilename = scenarioFile.Replace(".out", ".msxrpt2");
            // The report is optional and is removed silently only after the .msxout file.
            if (File.Exists(msxrptfilename))
                IOUtl.DeleteFile(msxrptfilename);            
        }
    }
}
