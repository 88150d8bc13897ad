/*
 * Lets the user pick a JSON file of saved queries, shows each named query in it as a check box,
 * and merges the checked ones into the project's saved queries. InitAsync must succeed before a
 * file is loaded, because LoadFile and Import both read the existing list it fills. Choosing a
 * file with Browse or typing a path reloads the list through the EditValueChanged handler. Import
 * drops any existing query whose name matches a checked one, ignoring case, then appends the
 * checked queries and saves the whole list. The Import button closes the form only when that
 * returns a positive count.
 */
using CyneTra.Application;
using CyneTra.Core.Info;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Imports saved queries from another project's saved-query file into this project's saved
    /// queries. Queries whose name is already used are listed unchecked; a checked one with a used
    /// name replaces the saved query of that name.
    /// </summary>
    public partial class frmImportQuery : XtraForm
    {
        /// <summary>
        /// Filled by InitAsync and then read by both LoadFile and Import, so InitAsync has to have
        /// returned true before either runs.
        /// </summary>
        List<QueryInfo> m_pExisting;
        /// <summary>
        /// Holds the queries parsed from the chosen file; it is replaced with a fresh empty list on
        /// every load, so a failed load leaves nothing to import.
        /// </summary>
        List<QueryInfo> m_pImported = new List<QueryInfo>();
        readonly TextEdit txtFile = new TextEdit();
        readonly SimpleButton btnBrowse = new SimpleButton();
        readonly CheckedListBox lstQueries = new CheckedListBox();
        readonly SimpleButton btnImport = new SimpleButton();
        readonly SimpleButton btnCancel = new SimpleButton();

        public frmImportQuery()
        {
            Text = "Import Saved Queries";
            ClientSize = new Size(420, 360);
            StartPosition = FormStartPosition.CenterParent;
            var pFilePanel = new Panel { Dock = DockStyle.Top, Height = 28 };
            btnBrowse.Text = "...";
            btnBrowse.Width = 32;
            btnBrowse.Dock = DockStyle.Right;
            txtFile.Dock = DockStyle.Fill;
            pFilePanel.Controls.Add(txtFile);
            pFilePanel.Controls.Add(btnBrowse);
            lstQueries.Dock = DockStyle.Fill;
            lstQueries.CheckOnClick = true;
            var pButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            btnCancel.Text = "Cancel";
            btnImport.Text = "Import";
            pButtons.Controls.Add(btnCancel);
            pButtons.Controls.Add(btnImport);
            Controls.Add(lstQueries);
            Controls.Add(pFilePanel);
            Controls.Add(pButtons);
            btnBrowse.Click += (s, e) => Browse();
            // Fires on every change to the path, including each keystroke; a partial path that
            // names no file just clears the list.
            txtFile.EditValueChanged += (s, e) => LoadFile(Convert.ToString(txtFile.EditValue));
            btnImport.Click += (s, e) => { if (Import() > 0) { DialogResult = DialogResult.OK; Close(); } };
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
        }

        /// <summary>Reads the project's saved queries; false when they cannot be read.</summary>
        public Task<bool> InitAsync()
        {
            m_pExisting = AssetService.GetInstance()?.GetQueryInfos();
            return Task.FromResult(m_pExisting != null);
        }

        void Browse()
        {
            using (var dlg = new OpenFileDialog { Filter = "Saved queries (*.json)|*.json|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK) txtFile.EditValue = dlg.FileName;
            }
        }

        /// <summary>Lists the queries of the file; a file that cannot be read lists none.</summary>
        public void LoadFile(string sFile)
        {
            lstQueries.Items.Clear();
            m_pImported = new List<QueryInfo>();
            // The list is cleared before these checks, so a blank or missing path shows nothing
            // rather than the previous file's queries.
            if (string.IsNullOrWhiteSpace(sFile) || !File.Exists(sFile)) return;
            try
            {
                // A file whose JSON is null yields an empty list instead of null.
                m_pImported = JsonConvert.DeserializeObject<List<QueryInfo>>(File.ReadAllText(sFile)) ?? new List<QueryInfo>();
            }
            catch (Exception)
            {
                // After a parse failure, m_pImported is still the empty list set above.
                XtraMessageBox.Show(this, "The file holds no saved queries.", Text);
                return;
            }
            // Queries with blank names are skipped. A query is checked only when no existing query
            // has its name, ignoring case; for example, an imported "Mains" next to an existing
            // "MAINS" is listed unchecked.
            foreach (QueryInfo pQuery in m_pImported.Where(p => !string.IsNullOrWhiteSpace(p?.Name)))
                lstQueries.Items.Add(pQuery.Name, !m_pExisting.Any(p => string.Equals(p.Name, pQuery.Name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Adds the checked queries to the project's saved queries and returns how many.</summary>
        public int Import()
        {
            // Checked items are matched back to queries by name, ignoring case, so file entries
            // whose names differ only in case are all taken when any one of them is checked.
            var pChecked = new HashSet<string>(lstQueries.CheckedItems.Cast<string>(), StringComparer.OrdinalIgnoreCase);
            List<QueryInfo> pAdd = m_pImported.Where(p => p?.Name != null && pChecked.Contains(p.Name)).ToList();
            if (pAdd.Count < 1) return 0;
            // Removing same-named queries first means a checked duplicate replaces the saved one
            // instead of adding a second copy.
            m_pExisting.RemoveAll(p => pAdd.Any(q => string.Equals(p.Name, q.Name, StringComparison.OrdinalIgnoreCase)));
            m_pExisting.AddRange(pAdd);
            // The merge into m_pExisting has already happened by the time the save result is
            // known.
            return AssetService.GetInstance().SaveQueryInfoToDB(m_pExisting) ? pAdd.Count : 0;
        }
    }
}
