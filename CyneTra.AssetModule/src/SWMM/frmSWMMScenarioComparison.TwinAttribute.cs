using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        /// <summary>
        /// Sends a twin-data request only when a tree node is selected, its text is non-empty, and
        /// its parent's Name parses to a supported SewerAlternativeType; any other case returns
        /// silently.
        /// </summary>
        private void btnTwinAttribute_Click(object sender, EventArgs e)
        {
            TreeNode selNode = tree.SelectedNode;
            if (selNode == null) return;
            string id = selNode.Text;
            if (string.IsNullOrEmpty(id)) return;
            string sAssetType = "";
            if (selNode.Parent != null)
            {
                // The asset kind comes from the parent node's Name, not its Text, so top-level
                // nodes have no kind and are ignored.
                sAssetType = selNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sAssetType)) return;
            SewerAlternativeType aType = SewerAlternativeType.Junction;
            if (!Enum.TryParse(sAssetType, out aType))
            {
                return;
            }
            // Only the kinds the twin editor shows, Junction through Raingage, are accepted; a
            // name that parses to a later value stops here.
            if (aType > SewerAlternativeType.Raingage)
            {
                return;
            }
            ModelCmdInfo cmdInfo = new ModelCmdInfo();
            cmdInfo.ModelCmdType = ModelCmdType.TwinEditor;
            cmdInfo.AssetType = (int)aType;
            // The selected node's display text is passed as the asset ID.
            cmdInfo.ID = id;
            ModelService.GetInstance().RunModelCmd(cmdInfo);
        }
    }
}
