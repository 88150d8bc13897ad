/*
 * Lets the user name a query set and pick its queries from a checked list. Init copies the
 * QuerySetInfo's fields into the controls and lists every saved query name, checking those already
 * in the set. okButton_Click checks the input against the controls and the saved sets. Only when
 * every check passes does it write back into the same QuerySetInfo. Init must succeed before OK is
 * pressed, since the OK handler writes through m_pQuerySet.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A query set: a named group of saved queries that run together. Name, comment, tag and
    /// the checked queries are written to the QuerySetInfo on OK; the caller stores it. A new
    /// set may not take the name of an existing one.
    /// </summary>
    public partial class frmCreateQuerySet : Form
    {
        QuerySetInfo m_pQuerySet = null;
        bool m_bNew = true;
        public bool m_bOK = false;

        public frmCreateQuerySet()
        {
            InitializeComponent();
        }

        public Task<bool> Init(QuerySetInfo pQuerySet, bool bNew)
        {
            // A null set leaves the controls and m_bOK untouched and returns false.
            if (pQuerySet == null)
                return Task.FromResult(false);
            m_pQuerySet = pQuerySet;
            m_bNew = bNew;
            m_bOK = false;
            txtName.Text = pQuerySet.Name ?? "";
            txtComment.Text = pQuerySet.Comment ?? "";
            txtTag.Text = pQuerySet.Tag ?? "";

            // Because case is ignored, a set holding "Flow" checks a list entry saved as "flow".
            HashSet<string> pChecked = new HashSet<string>(pQuerySet.Queries ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            List<string> pNames = (AssetService.GetInstance().GetQueryInfos() ?? new List<QueryInfo>())
                .Select(q => q.Name).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            // Queries of the set that are no longer saved stay listed so they are not dropped silently.
            pNames.AddRange(pChecked.Where(n => !pNames.Contains(n, StringComparer.OrdinalIgnoreCase)));
            lstQueries.Items.Clear();
            foreach (string sName in pNames)
                lstQueries.Items.Add(sName, pChecked.Contains(sName));
            Text = bNew ? "New Query Set" : "Edit Query Set - " + pQuerySet.Name;
            return Task.FromResult(true);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name.", Text);
                return;
            }
            List<QuerySetInfo> pSets = AssetService.GetInstance().GetQuerySetInfos() ?? new List<QuerySetInfo>();
            // The edited set itself is excluded by reference, so keeping its own name is not a
            // clash, while renaming set "A" to an existing "B" is refused.
            bool bTaken = pSets.Any(p => string.Equals(p.Name, sName, StringComparison.OrdinalIgnoreCase) && !ReferenceEquals(p, m_pQuerySet));
            if (bTaken && (m_bNew || !string.Equals(sName, m_pQuerySet.Name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show("Query set " + sName + " already exists.", Text);
                return;
            }
            List<string> pQueries = lstQueries.CheckedItems.Cast<object>().Select(p => p.ToString()).ToList();
            if (pQueries.Count < 1)
            {
                MessageBox.Show("Please check at least one query.", Text);
                return;
            }

            m_pQuerySet.Name = sName;
            m_pQuerySet.Comment = txtComment.Text;
            // A blank tag is stored as null and other tags are trimmed, while the comment is kept
            // as typed.
            m_pQuerySet.Tag = string.IsNullOrWhiteSpace(txtTag.Text) ? null : txtTag.Text.Trim();
            m_pQuerySet.Queries = pQueries;
            // Both flags are set only after every check passed, so a refused OK keeps the dialog
            // open with nothing written.
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
