using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Edits the periods of the simulation in which routing is computed (the [EVENTS] section). The caller hands in a copy; the rows are edited in the table, and after OK
    /// m_pValue holds the list to store and m_bSave is true.
    /// </summary>
    public partial class frmTimeEvents : Form
    {
        private BindingList<TimeEvent> m_pRows;
        public List<TimeEvent> m_pValue;
        public bool m_bSave = false;

        public frmTimeEvents()
        {
            InitializeComponent();
        }

        /// <summary>bReadOnly shows the list without letting it be changed.</summary>
        public bool Init(List<TimeEvent> pValue, bool bReadOnly = false)
        {
            m_pValue = pValue ?? new List<TimeEvent>();
            m_bSave = false;
            m_pRows = new BindingList<TimeEvent>(m_pValue.ToList()) { AllowNew = !bReadOnly, AllowRemove = !bReadOnly };
            gridValues.DataSource = m_pRows;
            gridValues.ReadOnly = bReadOnly;
            gridValues.AllowUserToAddRows = !bReadOnly;
            gridValues.AllowUserToDeleteRows = !bReadOnly;
            btnOK.Enabled = !bReadOnly;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            gridValues.EndEdit();
            for (int i = 0; i < m_pRows.Count; i++)
            {
                var pItem = m_pRows[i];
                if (pItem.End <= pItem.Start)
                {
                    ServiceModule.ShowMsg($"Event {i + 1} must end after it starts.", MessageCategory.Warning);
                    return;
                }
            }

            m_pValue = m_pRows.ToList();
            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
