#nullable disable
using ArcGIS.Desktop.Mapping;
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
    /// Finds assets by ID in the registered asset layers and selects the chosen one on the map.
    /// It also serves as the chooser when a map click hits several assets (PopulateAssetInfos):
    /// the chosen asset is then handed on through AssetSelected.
    /// </summary>
    public partial class frmSearchID : DevExpress.XtraEditors.XtraForm
    {
        List<AssetInfo> m_pResults = new List<AssetInfo>();
        bool m_bChooser = false;

        /// <summary>
        /// Raised with the asset the user picks from the list.
        /// </summary>
        public event Action<AssetInfo> AssetSelected;

        public frmSearchID()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the search; a given ID is searched as soon as the form is shown.
        /// </summary>
        public bool Init(string sID = "", bool bMatchCase = false)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            m_bChooser = false;
            txtID.Text = sID ?? "";
            chkMatchCase.Checked = bMatchCase;
            pnlSearch.Visible = true;
            Text = "Search Asset ID";
            return true;
        }

        /// <summary>
        /// Shows the given assets for the user to pick one. Returns false when there is nothing
        /// to show.
        /// </summary>
        public bool PopulateAssetInfos(List<AssetInfo> pAssetInfos)
        {
            if (pAssetInfos == null || pAssetInfos.Count < 1)
                return false;
            m_bChooser = true;
            pnlSearch.Visible = false;
            Text = "Select an Asset";
            ShowResults(pAssetInfos);
            return true;
        }

        private void ShowResults(List<AssetInfo> pAssetInfos)
        {
            m_pResults = pAssetInfos;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            lstResults.BeginUpdate();
            lstResults.Items.Clear();
            foreach (AssetInfo pInfo in m_pResults)
            {
                string sType = pRegInfo?.GetAssetTypeName(pInfo.AssetType);
                lstResults.Items.Add(new ListViewItem(new[] { string.IsNullOrEmpty(sType) ? pInfo.AssetType.ToString() : sType, pInfo.AssetID }));
            }
            lstResults.EndUpdate();
            lblCount.Text = m_pResults.Count + " found";
        }

        private void frmSearchID_Shown(object sender, EventArgs e)
        {
            if (!m_bChooser && !string.IsNullOrWhiteSpace(txtID.Text))
                btnSearch_Click(btnSearch, EventArgs.Empty);
        }

        private async void btnSearch_Click(object sender, EventArgs e)
        {
            string sID = (txtID.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sID))
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            btnSearch.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                ShowResults(await SearchAsync(pRegInfo, sID, chkMatchCase.Checked));
            }
            finally
            {
                Cursor = Cursors.Default;
                btnSearch.Enabled = true;
            }
        }

        /// <summary>
        /// IDs containing the text, in every registered layer of the project's network; exact
        /// matches come first.
        /// </summary>
        private static async Task<List<AssetInfo>> SearchAsync(AssetRegInfo pRegInfo, string sID, bool bMatchCase)
        {
            List<AssetInfo> pFound = new List<AssetInfo>();
            StringComparison nComparison = bMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            LayerMappingInfo[] pMappings = pRegInfo.IsWater() ? pRegInfo.WaterMappingInfo : pRegInfo.SewerMappingInfo;
            foreach (LayerMappingInfo pMapping in pMappings ?? new LayerMappingInfo[0])
            {
                if (pMapping == null || string.IsNullOrEmpty(pMapping.IDField))
                    continue;
                FeatureLayer pLayer = AssetModule.GetAssetLayer(pMapping.assetType);
                if (pLayer == null)
                    continue;
                List<string> pIDs = await LayerWrapper.GetFieldValueList(pLayer, pMapping.IDField);
                if (pIDs == null)
                    continue;
                foreach (string sValue in pIDs.Where(p => p != null && p.IndexOf(sID, nComparison) >= 0))
                    pFound.Add(new AssetInfo { AssetType = pMapping.assetType, AssetID = sValue });
            }
            return pFound.OrderBy(p => string.Equals(p.AssetID, sID, nComparison) ? 0 : 1).ThenBy(p => p.AssetID).ToList();
        }

        private async void lstResults_DoubleClick(object sender, EventArgs e)
        {
            if (lstResults.SelectedIndices.Count < 1)
                return;
            AssetInfo pInfo = m_pResults[lstResults.SelectedIndices[0]];
            if (m_bChooser)
            {
                AssetSelected?.Invoke(pInfo);
                Hide();
                return;
            }
            await AssetModule.SelectAssetByID(pInfo.AssetType, pInfo.AssetID, true, true);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
