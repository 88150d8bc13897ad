#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Traces the assets between two nodes: the shortest path over the model's active links
    /// (SearchEngine on the model map) from the start node to the end node, whose nodes and links
    /// become the map selection, one layer per asset type. The nodes are typed or picked on the map.
    /// </summary>
    public partial class frmAssetTraceInBetween : Form
    {
        public frmAssetTraceInBetween()
        {
            InitializeComponent();
        }

        private void btnPickStart_Click(object sender, EventArgs e)
        {
            string sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.Node);
            if (!string.IsNullOrEmpty(sID)) txtStart.Text = sID;
        }

        private void btnPickEnd_Click(object sender, EventArgs e)
        {
            string sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.Node);
            if (!string.IsNullOrEmpty(sID)) txtEnd.Text = sID;
        }

        static List<string> InPath<T>(IEnumerable<T> pItems, HashSet<string> pIDs, Func<T, string> pGetID)
        {
            return pItems == null ? new List<string>() : pItems.Select(pGetID).Where(s => s != null && pIDs.Contains(s)).ToList();
        }

        /// <summary>The asset IDs on the path by asset type; null, with the reason shown, when there is none.</summary>
        private Dictionary<int, List<string>> Trace(string sStart, string sEnd)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo == null) return null;
            bool bIsWater = pRegInfo.IsWater();
            WaterModelInfo pWater = bIsWater ? ModelService.GetInstance().ModelInfo : null;
            SWMMModelInfo pSewer = bIsWater ? null : ModelService.GetInstance().SWMMModelInfo;
            Map pMap = bIsWater ? (pWater == null ? null : Map.BuildModelMap(pWater, null, null, true, false))
                                : (pSewer == null ? null : Map.BuildModelMap(pSewer, true, null));
            if (pMap == null)
            {
                lblResult.Text = "The model is empty.";
                return null;
            }
            if (!pMap.SetStartNode(sStart) || !pMap.SetEndNode(sEnd))
            {
                lblResult.Text = "Node " + (pMap.SetStartNode(sStart) ? sEnd : sStart) + " is not in the model.";
                return null;
            }
            List<Node> pPath = new SearchEngine(pMap).GetShortestPathAstart();
            if (pPath == null || pPath.Count < 2)
            {
                lblResult.Text = "No active path joins " + sStart + " and " + sEnd + ".";
                return null;
            }

            var pNodes = new HashSet<string>(pPath.Select(p => p.Name));
            var pLinks = new HashSet<string>((bIsWater ? Map.GetPathLinkList(pWater, pPath, true) : Map.GetPathLinkList(pSewer, pPath, true)) ?? new List<string>());
            var pResult = new Dictionary<int, List<string>>();
            if (bIsWater)
            {
                pResult[(int)WaterAssetType.Junction] = InPath(pWater.Junctions, pNodes, p => p.AssetId);
                pResult[(int)WaterAssetType.Tank] = InPath(pWater.Tanks, pNodes, p => p.AssetId);
                pResult[(int)WaterAssetType.Reservoir] = InPath(pWater.Reservoirs, pNodes, p => p.AssetId);
                pResult[(int)WaterAssetType.Pipe] = InPath(pWater.Pipes, pLinks, p => p.AssetId);
                pResult[(int)WaterAssetType.Pump] = InPath(pWater.Pumps, pLinks, p => p.AssetId);
                pResult[(int)WaterAssetType.Valve] = InPath(pWater.Valves, pLinks, p => p.AssetId);
            }
            else
            {
                pResult[(int)SewerAssetType.Junction] = InPath(pSewer.Junctions, pNodes, p => p.AssetId);
                pResult[(int)SewerAssetType.Outfall] = InPath(pSewer.Outfalls, pNodes, p => p.AssetId);
                pResult[(int)SewerAssetType.Divider] = InPath(pSewer.Dividers, pNodes, p => p.AssetId);
                pResult[(int)SewerAssetType.Storage] = InPath(pSewer.Storages, pNodes, p => p.AssetId);
                pResult[(int)SewerAssetType.Conduit] = InPath(pSewer.Conduits, pLinks, p => p.AssetId);
                pResult[(int)SewerAssetType.Pump] = InPath(pSewer.Pumps, pLinks, p => p.AssetId);
                pResult[(int)SewerAssetType.Orifice] = InPath(pSewer.Orifices, pLinks, p => p.AssetId);
                pResult[(int)SewerAssetType.Weir] = InPath(pSewer.Weirs, pLinks, p => p.AssetId);
                pResult[(int)SewerAssetType.Outlet] = InPath(pSewer.Outlets, pLinks, p => p.AssetId);
            }
            lblResult.Text = pNodes.Count + " node(s) and " + pLinks.Count + " link(s) between " + sStart + " and " + sEnd + ".";
            return pResult;
        }

        private async void btnTrace_Click(object sender, EventArgs e)
        {
            string sStart = (txtStart.Text ?? "").Trim(), sEnd = (txtEnd.Text ?? "").Trim();
            if (sStart.Length == 0 || sEnd.Length == 0 || sStart == sEnd)
            {
                lblResult.Text = "Please enter two different nodes.";
                return;
            }
            Dictionary<int, List<string>> pAssets = Trace(sStart, sEnd);
            if (pAssets == null) return;

            bool bFirst = true;
            foreach (var pAssetType in pAssets.Where(p => p.Value.Count > 0))
            {
                // The first layer's selection replaces the old one; the others add to it.
                await AssetModule.AddAssetListSelection(pAssetType.Key, pAssetType.Value,
                    bFirst ? ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New : ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Add);
                bFirst = false;
            }
        }
    }
}
