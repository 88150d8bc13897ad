/*
 * Handles a button click that takes the tree's selected node, uses its text as an ID and its
 * parent's Name as a water alternative type, and asks the model service to locate it: comments get
 * LocateComment, types up to FeatureLine get LocateAsset.
 */
using System;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraCharts;
using CyneTra.Core.Info;
using DevExpress.XtraCharts.Native;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    public partial class frmScenarioComparison : Form
    {
        private void btnTwinAttribute_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tree.SelectedNode;
            if (treeNode == null) return;

            string nodeid = treeNode.Text;
            if (string.IsNullOrEmpty(nodeid)) return;

            string nodeType = "";
            TreeNode parentNode = treeNode.Parent;
            if (parentNode != null) 
            {
                // Only child nodes carry a type; a root node leaves nodeType empty, so the handler
                // returns below.
                nodeType = treeNode.Parent.Name;
            }

            if (string.IsNullOrEmpty(nodeType)) return;

            // If the parent's Name does not parse as a WaterAlternativeType, nothing runs.
            if (!Enum.TryParse<WaterAlternativeType>(nodeType, out WaterAlternativeType res)) return;

            if (res == WaterAlternativeType.Comments)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.LocateComment,
                    AssetType = 0,
                    ID = nodeid
                });
            }
            else if (res <= WaterAlternativeType.FeatureLine)
            {
                // The enum value is cast to the numeric asset type; values above FeatureLine,
                // other than Comments, send no command.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.LocateAsset,
                    AssetType = (int)res,
                    ID = nodeid
                });

            }
        }
    }
}
