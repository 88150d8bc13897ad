#nullable disable
using CyneTra.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Picks one or more of the project's saved selections. The names of the checked
    /// selections are m_sIDs on OK.
    /// </summary>
    public partial class frmSelectSavedSelection : Form
    {
        public List<string> m_sIDs = null;
        public bool m_bOK = false;

        public frmSelectSavedSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, with a message, when the project has no saved selection.
        /// </summary>
        public bool Init()
        {
            m_bOK = false;
            m_sIDs = null;
            string sPath = AssetService.GetInstance().GetSavedSelectionPath(false);
            List<string> pNames = string.IsNullOrEmpty(sPath) || !Directory.Exists(sPath)
                ? new List<string>()
                : Directory.GetFiles(sPath, "*.json").Select(Path.GetFileNameWithoutExtension)
                    .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
            if (pNames.Count == 0)
            {
                ServiceModule.ShowMsg("There is no saved selection.");
                return false;
            }
            lstSelections.Items.Clear();
            foreach (string sName in pNames)
                lstSelections.Items.Add(sName, false);
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            List<string> pChecked = lstSelections.CheckedItems.Cast<object>().Select(p => p.ToString()).ToList();
            if (pChecked.Count < 1)
            {
                MessageBox.Show("Please check at least one saved selection.", Text);
                return;
            }
            m_sIDs = pChecked;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
