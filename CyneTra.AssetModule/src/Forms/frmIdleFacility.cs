#nullable disable
using CyneTra.Editor.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Water
{
    /// <summary>
    /// Idle facilities of a water scenario: the pumps (P) and valves (V) kept out of service,
    /// one asset ID per line. The lists are written to the value given to Init on OK, which is
    /// also m_pValue.
    /// </summary>
    public partial class frmIdleFacility : Form
    {
        public IdleFacility m_pValue = null;
        public bool m_bOK = false;

        public frmIdleFacility()
        {
            InitializeComponent();
        }

        public bool Init(IdleFacility pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            txtPumps.Lines = (pValue.P ?? new List<string>()).ToArray();
            txtValves.Lines = (pValue.V ?? new List<string>()).ToArray();
            return true;
        }

        private static List<string> ReadIDs(TextBox pBox)
        {
            return pBox.Lines.SelectMany(l => l.Split(',')).Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            m_pValue.P = ReadIDs(txtPumps);
            m_pValue.V = ReadIDs(txtValves);
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
