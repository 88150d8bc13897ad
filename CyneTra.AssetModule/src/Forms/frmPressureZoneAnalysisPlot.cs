#nullable disable
using CyneTra.Core.Info;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Plots the zones of a pressure zone analysis side by side: each active zone's elevation
    /// range and head range, so zones whose heads overlap or fall below their ground show up.
    /// A second view compares the zones' supply and demand.
    /// </summary>
    public partial class frmPressureZoneAnalysisPlot : DevExpress.XtraEditors.XtraForm
    {
        List<ZoneInfo> m_pZones = null;

        public frmPressureZoneAnalysisPlot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, with a message, before the analysis has found any zone.
        /// </summary>
        public bool Init(PZAInfo pPZAInfo)
        {
            m_pZones = pPZAInfo?.Zones?.Where(z => z != null && z.Active).OrderBy(z => z.Name).ToList();
            if (m_pZones == null || m_pZones.Count < 1)
            {
                MessageBox.Show("There are no pressure zones. Run the analysis first.", "Pressure Zones");
                return false;
            }
            cmbPlot.Items.Clear();
            cmbPlot.Items.AddRange(new object[] { "Elevation and head", "Supply and demand" });
            cmbPlot.SelectedIndex = 0;
            return true;
        }

        private void AddSeries(string sName, ViewType nView, string sMember)
        {
            Series pSeries = new Series(sName, nView);
            pSeries.DataSource = m_pZones;
            pSeries.ArgumentScaleType = ScaleType.Qualitative;
            pSeries.ArgumentDataMember = "Name";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { sMember });
            chart.Series.Add(pSeries);
        }

        private void cmbPlot_SelectedIndexChanged(object sender, EventArgs e)
        {
            chart.Series.Clear();
            if (cmbPlot.SelectedIndex == 1)
            {
                AddSeries("Supply", ViewType.Bar, "Supply");
                AddSeries("Demand", ViewType.Bar, "Demand");
            }
            else
            {
                AddSeries("Min. elevation", ViewType.Line, "MinElv");
                AddSeries("Max. elevation", ViewType.Line, "MaxElv");
                AddSeries("Min. head", ViewType.Line, "MinHead");
                AddSeries("Max. head", ViewType.Line, "MaxHead");
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
