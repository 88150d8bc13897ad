/*
 * Lets the user edit a demand pattern on a private copy and writes it back only on OK. Init copies
 * the caller's pattern: the property grid edits the copy, and the table lists one multiplier per
 * row. OK parses every row, refuses bad or empty input, then copies the fields and the multipliers
 * into the caller's pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits a water demand pattern: description, tag and type in the property grid, one
    /// multiplier a time period in the table. OK writes them into the caller's pattern and sets
    /// m_bSave; Cancel leaves the pattern as it was.
    /// </summary>
    public partial class frmPattern : Form
    {
        /// <summary>
        /// The caller's pattern, which changes only in btnOK_Click.
        /// </summary>
        private Pattern m_pValue;
        /// <summary>
        /// The copy shown in the property grid, so edits there stay off m_pValue until OK.
        /// </summary>
        private Pattern m_pEdit;
        public bool m_bSave = false;

        public frmPattern()
        {
            InitializeComponent();
            colPeriod.ReadOnly = true;
            // Renumbering after every add or removal keeps periods consecutive, e.g. deleting row
            // 2 of 4 relabels the last row as 3.
            gridValues.RowsAdded += (s, e) => NumberRows();
            gridValues.RowsRemoved += (s, e) => NumberRows();
        }

        /// <summary>bNew tells a pattern that is being created from one that is edited.</summary>
        public bool Init(Pattern pValue, bool bNew)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            // A JSON round trip gives a separate copy, so grid edits to it leave pValue untouched.
            m_pEdit = JsonConvert.DeserializeObject<Pattern>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Pattern - " : "Pattern - ") + pValue.ID;
            propertyGrid.SelectedObject = m_pEdit;

            gridValues.Rows.Clear();
            if (pValue.Values != null)
                foreach (float rValue in pValue.Values) gridValues.Rows.Add("", rValue.ToString(CultureInfo.CurrentCulture));
            NumberRows();
            return true;
        }

        private void NumberRows()
        {
            for (int i = 0; i < gridValues.Rows.Count; i++)
                if (!gridValues.Rows[i].IsNewRow) gridValues.Rows[i].Cells[colPeriod.Index].Value = (i + 1).ToString();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            var pValues = new List<float>();
            foreach (DataGridViewRow pRow in gridValues.Rows)
            {
                if (pRow.IsNewRow) continue;
                // The first unreadable cell stops the save; nothing is written and the form stays
                // open.
                if (!GridValues.TryParseCell(pRow.Cells[colMultiplier.Index].Value, out float rValue))
                {
                    ServiceModule.ShowMsg($"The multiplier in period {pRow.Index + 1} is not a number.", MessageCategory.Warning);
                    return;
                }
                pValues.Add(rValue);
            }
            if (pValues.Count < 1)
            {
                ServiceModule.ShowMsg("A pattern needs at least one multiplier.", MessageCategory.Warning);
                return;
            }

            m_pValue.Description = m_pEdit.Description;
            m_pValue.Tag = m_pEdit.Tag;
            m_pValue.Type = m_pEdit.Type;
            // Values are replaced as a whole, so deleted rows shorten the pattern.
            m_pValue.Values = pValues.ToArray();
            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing here leaves m_bSave false and m_pValue unchanged.
            Close();
        }
    }
}
