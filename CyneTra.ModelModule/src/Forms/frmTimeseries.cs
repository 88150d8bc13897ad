using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits a SWMM time series: description, tag and external file in the property grid, the
    /// (date, time, value) rows in the table; the date stays blank for series in elapsed hours.
    /// OK writes them into the caller's series and sets m_bSave; Cancel leaves it as it was.
    /// </summary>
    public partial class frmTimeseries : Form
    {
        private TimeSeries m_pValue;
        private TimeSeries m_pEdit;
        public bool m_bSave = false;

        public frmTimeseries()
        {
            InitializeComponent();
        }

        /// <summary>bNew tells a series that is being created from one that is edited.</summary>
        public bool Init(TimeSeries pValue, bool bNew)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            m_pEdit = JsonConvert.DeserializeObject<TimeSeries>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Time Series - " : "Time Series - ") + pValue.AssetId;
            propertyGrid.SelectedObject = m_pEdit;

            gridValues.Rows.Clear();
            if (pValue.Values != null)
                foreach (string[] pRow in pValue.Values)
                    if (pRow != null && pRow.Length >= 3) gridValues.Rows.Add(pRow[0], pRow[1], pRow[2]);
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            var pValues = new List<string[]>();
            foreach (DataGridViewRow pRow in gridValues.Rows)
            {
                if (pRow.IsNewRow) continue;
                string sDate = Convert.ToString(pRow.Cells[colDate.Index].Value)?.Trim() ?? "";
                string sTime = Convert.ToString(pRow.Cells[colTime.Index].Value)?.Trim() ?? "";
                string sValue = Convert.ToString(pRow.Cells[colValue.Index].Value)?.Trim() ?? "";
                if (sDate.Length == 0 && sTime.Length == 0 && sValue.Length == 0) continue;
                if (sTime.Length == 0 || !GridValues.TryParseCell(sValue, out _))
                {
                    ServiceModule.ShowMsg($"Row {pRow.Index + 1} needs a time and a numeric value.", MessageCategory.Warning);
                    return;
                }
                pValues.Add(new[] { sDate, sTime, sValue });
            }
            if (m_pEdit.UseFile && string.IsNullOrWhiteSpace(m_pEdit.File))
            {
                ServiceModule.ShowMsg("Please enter the time series file.", MessageCategory.Warning);
                return;
            }

            m_pValue.Description = m_pEdit.Description;
            m_pValue.Tag = m_pEdit.Tag;
            m_pValue.UseFile = m_pEdit.UseFile;
            m_pValue.File = m_pEdit.File;
            m_pValue.Values = pValues;
            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
