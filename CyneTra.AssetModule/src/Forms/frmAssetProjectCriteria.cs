#nullable disable
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Rehab;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// One rule of the project grouping: its name, priority and kind. Connected pipes, pipes
    /// within a buffer distance (Proximity) or pipes with the same value in a field of the pipe
    /// layer (Same) go into one project. The rule given to InitAsync is changed on OK only.
    /// </summary>
    public partial class frmAssetProjectCriteria : Form
    {
        static readonly ProjectGroupingType[] m_pTypes = { ProjectGroupingType.Connected, ProjectGroupingType.Proximity, ProjectGroupingType.Same };
        static readonly string[] m_pTypeNames = { "Connected pipes", "Proximity (buffer distance)", "Same attribute value" };
        ProjectGrouping m_pItem = null;
        public bool m_bOK = false;

        public frmAssetProjectCriteria()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bIsWater: the network kind (the rules are the same for both); bNew: a rule being
        /// added, shown under "New" in the caption. The field list is read from the pipe layer.
        /// </summary>
        public async Task<bool> InitAsync(bool bIsWater, bool bNew, ProjectGrouping pItem)
        {
            if (pItem == null)
                return false;
            m_pItem = pItem;
            m_bOK = false;
            Text = bNew ? "New Grouping Rule" : "Edit Grouping Rule";

            cmbType.Items.Clear();
            cmbType.Items.AddRange(m_pTypeNames);
            int nType = Array.IndexOf(m_pTypes, pItem.GroupingType);
            cmbType.SelectedIndex = nType < 0 ? 0 : nType;

            cmbField.Items.Clear();
            FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer != null)
            {
                var pFields = await LayerWrapper.GetFields(pPipeLayer);
                foreach (var pField in pFields ?? Enumerable.Empty<ArcGIS.Core.Data.Field>())
                    cmbField.Items.Add(pField.Name);
            }
            cmbField.Text = pItem.Field ?? "";

            txtName.Text = pItem.Name ?? "";
            numPriority.Value = Math.Max(numPriority.Minimum, Math.Min(numPriority.Maximum, pItem.Priority));
            numBuffer.Value = (decimal)Math.Max(0, Math.Min((double)numBuffer.Maximum, pItem.Buffer));
            cmbType_SelectedIndexChanged(null, EventArgs.Empty);
            return true;
        }

        ProjectGroupingType SelectedType => m_pTypes[Math.Max(0, cmbType.SelectedIndex)];

        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            numBuffer.Enabled = SelectedType == ProjectGroupingType.Proximity;
            cmbField.Enabled = SelectedType == ProjectGroupingType.Same;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name.", Text);
                txtName.Focus();
                return;
            }
            if (SelectedType == ProjectGroupingType.Same && string.IsNullOrWhiteSpace(cmbField.Text))
            {
                MessageBox.Show("Please select the field whose values group the pipes.", Text);
                cmbField.Focus();
                return;
            }
            if (SelectedType == ProjectGroupingType.Proximity && numBuffer.Value <= 0)
            {
                MessageBox.Show("The buffer distance must be greater than 0.", Text);
                numBuffer.Focus();
                return;
            }

            m_pItem.Name = sName;
            m_pItem.Priority = (int)numPriority.Value;
            m_pItem.GroupingType = SelectedType;
            m_pItem.Field = SelectedType == ProjectGroupingType.Same ? cmbField.Text.Trim() : m_pItem.Field;
            m_pItem.Buffer = (double)numBuffer.Value;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
