/*
 * Lets the user view and, when allowed, edit the Suter curve of a surge pump file. Init copies the
 * curve points into a binding list that feeds both the grid and the chart, so edits stay off the
 * file until OK. List changes redraw the chart, and OK writes the points back sorted by X. Init
 * must run before the form is used, because DrawChart and the OK handler read the list it builds.
 */
#nullable disable
using CyneTra.Core.Water.Surge;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Shows a surge pump file: its identity, specific speed (shape number) and the Suter
    /// curve (WH and WB against the angle X) as a table and a chart. When editable, the curve
    /// points can be changed and are written back on OK (m_bOK).
    /// </summary>
    public partial class frmSurgePumpFile : DevExpress.XtraEditors.XtraForm
    {
        SurgePumpFile m_pFile = null;
        BindingList<SuterCurveItem> m_pCurve = null;
        public bool m_bOK = false;

        public frmSurgePumpFile()
        {
            InitializeComponent();
        }

        public bool Init(SurgePumpFile pFile, bool bEditable)
        {
            if (pFile == null)
                return false;
            m_pFile = pFile;
            m_bOK = false;
            lblInfo.Text = "Pump file: " + pFile.ID + (string.IsNullOrEmpty(pFile.Description) ? "" : " - " + pFile.Description)
                + "    Shape number: " + pFile.ShapeNumber.ToString(CultureInfo.CurrentCulture)
                + "    Speed (US/SI): " + pFile.SpeedUS.ToString(CultureInfo.CurrentCulture) + " / " + pFile.SpeedSI.ToString(CultureInfo.CurrentCulture);
            // Each point is copied into a new item, so grid edits never reach the file's own list
            // before OK. A null curve becomes an empty list.
            m_pCurve = new BindingList<SuterCurveItem>((pFile.SuterCurve ?? new List<SuterCurveItem>())
                .Select(p => new SuterCurveItem { X = p.X, WH = p.WH, WB = p.WB }).ToList());
            // Each change the binding list reports redraws both series, so the chart follows the
            // grid.
            m_pCurve.ListChanged += (s, e) => DrawChart();
            gridControl1.DataSource = m_pCurve;
            gridView1.OptionsBehavior.Editable = bEditable;
            okButton.Visible = bEditable;
            DrawChart();
            Text = "Pump File - " + pFile.ID;
            return true;
        }

        private void DrawChart()
        {
            chart.Series.Clear();
            foreach (string sMember in new[] { "WH", "WB" })
            {
                Series pSeries = new Series(sMember, ViewType.Line);
                // The points are sorted by X so each line runs left to right even when rows are
                // entered out of order. For example, X values 90, 0, 45 plot as 0, 45, 90.
                pSeries.DataSource = m_pCurve.OrderBy(p => p.X).ToList();
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { sMember });
                chart.Series.Add(pSeries);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The cell being edited and the current row are committed first, so the last typed
            // value is part of the saved curve.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pFile.SuterCurve = m_pCurve.OrderBy(p => p.X).ToList();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing this way leaves m_bOK false and the file's curve unchanged.
            Close();
        }
    }
}
