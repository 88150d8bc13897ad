using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Shows the valve resilience results of the active scenario, one row a valve: whether
    /// closing it disrupts service, its resilience, and the low pressure nodes, high velocity and
    /// high headloss pipes, demand and population it affects. The table is read-only and sortable.
    /// </summary>
    public partial class frmValveResilienceReport : Form
    {
        public frmValveResilienceReport()
        {
            InitializeComponent();
        }

        public bool Init(List<ResilienceData> pList)
        {
            if (pList == null || pList.Count < 1) return false;
            gridValues.DataSource = pList;
            Text = "Valve Resilience Report (" + pList.Count + " valves)";
            return true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
