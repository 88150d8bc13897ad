/*
 * A small tool window that lists paths from dead-end ("tiptop") nodes to a chosen downstream
 * junction in the current SWMM model. The user enters or picks the junction, and Find Paths builds
 * a graph of the model, traces from that node with GISTools.TraceNextNode, and keeps the traced
 * nodes that are also tiptop nodes. Each match is listed as "tip -> downstream" and sent to the
 * parent profile form, and double-clicking an entry asks that form to draw the path. The static
 * helper at the end puts a set of links into one chain and reports the chain's two end nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class frmAssetSWMMGraphProfilePath : Form
    {
        #region Member Variables


        public string m_sSourceNode = "";
        /// <summary>
        /// When null, picking falls back to AssetModule live selection, the parent dropdown is not
        /// updated, and double-clicking the list does nothing.
        /// </summary>
        public frmAssetSWMMGraphProfile m_pParent = null;

        #endregion

        #region Constructor

        public frmAssetSWMMGraphProfilePath()
        {
            InitializeComponent();

        }

        #endregion

        #region Interface for parent form


        /// <summary>
        /// Always returns true; the empty default leaves the text box blank.
        /// </summary>
        public bool Init(string sSourceNode = "")
        {
            this.m_sSourceNode = sSourceNode;
            this.txtSourceNode.Text = sSourceNode;


            return true;

        }

        #endregion

        #region Controller

        private async void btnStartNode_Click(object sender, EventArgs e)
        {
            // Any pending live selection is cancelled first so that two selections never run at
            // once.
            AssetModule.CancelLiveSelect();
            CyneTra.Application.ServiceModule.ShowMsg("Please select a downstream node.");
            string sID = this.m_pParent == null ? AssetModule.GetLiveSelectAsset(this, CyneTra.Core.Info.AssetIDType.JUNCTION) :
                await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(
                    this.m_pParent, CyneTra.Core.Info.AssetIDType.JUNCTION);
            // A cancelled or empty pick keeps the text already in the box.
            if (string.IsNullOrEmpty(sID)) return;

            this.txtSourceNode.Text = sID;
        }

        private async void btnFindPath_Click(object sender, EventArgs e)
        {
            string sID = this.txtSourceNode.Text;

            if (string.IsNullOrEmpty(sID))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Please select a downstream node.");
                return;
            }

            CyneTra.Core.SWMM.SWMMModelInfo pSWMMModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;

            // The map is rebuilt on every click, so it reflects the model as it is now.
            CyneTra.Core.GraphTree.Map pGraph = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModel, true);
            if (pGraph == null || pGraph.Nodes == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not build tracing network.");
                return;
            }

            // Matches on the exact node name and takes the first hit.
            CyneTra.Core.GraphTree.Node pNode = pGraph.Nodes.FirstOrDefault(p => p.Name == sID);
            if (pNode == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not locate node " + sID + ".");
                return;
            }

            // Collect IDs of all deadend nodes.

            List<string> pAssetIDList = pGraph.GetTipTopNodeList();
            // No tiptop nodes means nothing can be listed, so the method returns without a
            // message.
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            HashSet<string> pDeadendNodes = new HashSet<string>(pAssetIDList);

            // A tiptop start node has no upstream path to list.
            if (pDeadendNodes.Contains(sID))
            {
                CyneTra.Application.ServiceModule.ShowMsg(sID + " is a tiptop node.");
                return;
            }

            // Trace to see if we can reach a deadend node

            HashSet<string> pNodeSet = new HashSet<string>();
            HashSet<string> pLinkSet = new HashSet<string>();

            // The trace fills both sets, but only the node set is used below.
            GISTools.TraceNextNode(-1, pNode, pNodeSet, pLinkSet);

            List<string> pList = pNodeSet.Intersect(pDeadendNodes).ToList();
            if (pList == null || pList.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find any paths.  The network may not be connected properly.");
                return;
            }
            // The list is cleared only once a result exists, so failed searches keep the earlier
            // results visible.
            this.lstAssets.Items.Clear();
            foreach (string p in pList)
            {
                // lstAssets_DoubleClick splits this "tip -> node" text back into its two IDs.
                this.lstAssets.Items.Add(p + " -> " + sID);
            }
            this.m_pParent?.SetDropdownMenu(pList, sID);

        }


        private void frmUDFAutoSequence_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops a selection started by btnStartNode_Click from outliving the window.
            AssetModule.CancelLiveSelect();
        }

        private void lstAssets_DoubleClick(object sender, EventArgs e)
        {
            if (this.m_pParent == null) return;

            if (this.lstAssets.SelectedIndex > -1)
            {
                string sItem = this.lstAssets.Items[this.lstAssets.SelectedIndex].ToString();
                string sID0 = CyneTra.Core.Utl.StringHandling.GetFirstToken(sItem, "->");
                string sID1 = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sItem, "->");

                this.m_pParent.FindPath(sID0, sID1);

            }
        }
        #endregion



    }

    internal static class SWMMProfileSelection
    {
        /// <summary>
        /// Succeeds only when the links form one simple open chain: no blank or self-looped nodes,
        /// no node on more than two links, and exactly two end nodes. Example: A(1→2), B(3→2) gives
        /// ends 1 and 3, start 1, ordered [A, B], end 3.
        /// </summary>
        internal static bool TryOrder(IReadOnlyList<(string LinkId, string Node1, string Node2)> links, out List<string> ordered, out string start, out string end)
        {
            ordered = new List<string>();
            start = end = string.Empty;

            if (links.Count == 0)
            {
                return false;
            }

            var adjacent = new Dictionary<string, List<int>>(StringComparer.Ordinal);
            for (var i = 0; i < links.Count; i++)
            {
                var link = links[i];
                if (string.IsNullOrWhiteSpace(link.Node1) || string.IsNullOrWhiteSpace(link.Node2) || link.Node1 == link.Node2) return false;
                foreach (var node in new[] { link.Node1, link.Node2 })
                {
                    if (!adjacent.TryGetValue(node, out var list)) adjacent[node] = list = new List<int>();
                    list.Add(i);
                    if (list.Count > 2) return false;
                }
            }

            var terminals = adjacent.Where(pair => pair.Value.Count == 1).Select(pair => pair.Key).OrderBy(node => node, StringComparer.Ordinal).ToList();
            if (terminals.Count != 2) return false;

            // Prefers an end node that is Node1 of its only link, so the walk follows link
            // direction where it can; otherwise the ordinally smallest end is used.
            start = terminals.FirstOrDefault(node => links[adjacent[node][0]].Node1 == node) ?? terminals[0];
            var current = start;
            var visited = new HashSet<int>();
            while (true)
            {
                // Uses -1 as the default, because 0 is a valid link index.
                var next = adjacent[current].FirstOrDefault(index => !visited.Contains(index), -1);
                if (next < 0) break;
                visited.Add(next);
                ordered.Add(links[next].LinkId);
                current = links[next].Node1 == current ? links[next].Node2 : links[next].Node1;
            }

            // Links left unvisited belong to a separate loop, for example a chain plus a disjoint
            // triangle, so the result is discarded.
            if (visited.Count != links.Count)
            {
                ordered.Clear();
                start = string.Empty;
                return false;
            }

            end = current;
            return true;
        }
    }
}
