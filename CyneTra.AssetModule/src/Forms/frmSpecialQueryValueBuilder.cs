#nullable disable
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Picks the values of a special query (defect codes, rehab methods or manhole components)
    /// from a checked list. The values already in the query's comma separated text start
    /// checked; on OK SelectedValueText is the checked values joined with commas, in list order,
    /// the form the query reads (StringHandling.ContainString).
    /// </summary>
    public partial class frmSpecialQueryValueBuilder : Form
    {
        readonly List<SpecialQueryValueItem> m_pItems;

        public string SelectedValueText { get; private set; } = "";

        public frmSpecialQueryValueBuilder(string sTitle, List<SpecialQueryValueItem> pItems, string sCurrentText)
        {
            InitializeComponent();
            Text = sTitle;
            m_pItems = pItems ?? new List<SpecialQueryValueItem>();
            SelectedValueText = sCurrentText ?? "";
            List<string> pCurrent = StringHandling.Str2List(SelectedValueText, ",");
            foreach (SpecialQueryValueItem pItem in m_pItems)
            {
                bool bChecked = pCurrent.Any(s => string.Equals(s, (pItem.Value ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
                lstValues.Items.Add(pItem, bChecked);
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstValues.Items.Count; i++) lstValues.SetItemChecked(i, true);
        }

        private void btnClearAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstValues.Items.Count; i++) lstValues.SetItemChecked(i, false);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            SelectedValueText = string.Join(",", lstValues.CheckedItems.OfType<SpecialQueryValueItem>()
                .Select(p => (p.Value ?? "").Trim()).Where(s => s.Length > 0));
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
