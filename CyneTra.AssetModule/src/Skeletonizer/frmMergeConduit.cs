/*
 * Finds chains of conduits in the sewer model that can be folded into one, then either selects
 * them on the map or rewrites a copy of the model and publishes it. The Search and Merge buttons
 * set m_bFix and call RunMerge, which saves the dialog's tolerances to SkeletonizerInfo and starts
 * a background worker whose DoWorkRun awaits MergeConduits. MergeConduits clones the model, builds
 * a tracing graph and calls MergeBranch from each upstream dead end; MergeBranch uses
 * ValidateNextLink and GetSlope to grow chains into MergeConduit records. RemoveBranch then strips
 * each chain from the clone, and the chain's first conduit receives the merged attributes. Shared
 * state is m_pAssetRegInfo, whose settings both tracing and removal read, together with
 * m_nLinkOffsets and m_bFix.
 */
namespace CyneTra.AssetModule.Skeletonizer
{
    using ArcGIS.Desktop.Mapping;
    using CyneTra.Application;
    using CyneTra.Core.Common;
    using CyneTra.Core.GraphTree;
    using CyneTra.Core.Info;
    using CyneTra.Core.SWMM;
    using CyneTra.Core.Utl;
    using CyneTra.Core.Water;
    using CyneTra.Editor.SWMM;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
using Junction = CyneTra.Core.SWMM.Junction;

    /// <summary>
    /// Dialog that finds chains of consecutive conduits through junctions with exactly two
    /// connections, with the same shape and similar depth, slope and invert, and either merges each
    /// chain into its first conduit or selects the candidates on the map.
    /// </summary>
    internal class frmMergeConduit : Form
    {
        /// <summary>
        /// Set by InitAsync from the asset service; the tolerances and inflow and outlet choices
        /// that ValidateNextLink and RemoveBranch read come from its SkeletonizerInfo, so InitAsync
        /// must succeed before either button is used.
        /// </summary>
        AssetRegInfo m_pAssetRegInfo = null;
        string m_sMessage = "";
        private Button btnSearch;
        private Button btnRun;
        private CheckBox chkSelection;
        private GroupBox groupBox1;
        private TextBox txtDescription;
        private Label label1;
        private DevExpress.XtraEditors.TextEdit txtMaxSizeDiff;
        private DevExpress.XtraEditors.TextEdit txtMaxSlopeDiff;
        private Label label2;
        private Label label3;
        private ComboBox cmbInflow;
        private ComboBox cmbSubcatchment;
        private Label label4;
        private Label label5;
        /// <summary>
        /// A plain text box, unlike the two masked editors above; its value is an absolute invert
        /// difference in the unit shown by lblUnit.
        /// </summary>
        private TextBox txtMaxInvertDiff;
        private Label lblUnit;
        /// <summary>
        /// lblOK and lblError sit at almost the same spot; RunMerge hides both before each run and
        /// shows only the one that applies.
        /// </summary>
        private Label lblOK;
        private Label lblError;
        /// <summary>
        /// True when Merge was pressed and false for Search; MergeConduits reads it to choose
        /// between replacing the live model and selecting candidates, and DoWorkRun reads it to
        /// word the result label.
        /// </summary>
        bool m_bFix = false;
        /// <summary>
        /// Overwritten from the live model at the start of each MergeConduits run, before tracing,
        /// and read by MergeBranch to decide whether junction elevations are added to conduit
        /// offsets.
        /// </summary>
        LinkOffsets m_nLinkOffsets = LinkOffsets.ElevationOffset;
        public frmMergeConduit()
        {
            // Controls must exist before InitAsync fills them with text, items and stored
            // settings.
            InitializeComponent();
        }
        /// <summary>
        /// Returns false when no asset registration exists.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            // Without an asset registration there are no settings to load or save, so the dialog
            // cannot be used.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            else m_pAssetRegInfo = pRegInfo;
            // Controls are filled before settings are read because ReadDataAsync sets combo box
            // indices, which need the items added by InitControlsAsync.
            if (!await InitControlsAsync()) return false;
            if (!await ReadDataAsync()) return false;
            return true;
        }
        /// <summary>
        /// Contains no awaited call, so the returned task is already complete; it always reports
        /// success.
        /// </summary>
        private async Task<bool> InitControlsAsync()
        {
            string sStr = "This tool allow the users to merge conduits of the same shape and "
                + "similar size into a single conduit based on user-defined criteria for size, "
                + "slope, and invert drop. If no conduits are selected, the operation applies to the entire network.";
            txtDescription.Text = sStr;
            // The invert tolerance is in model length units, so the label follows the model's unit
            // system.
            bool bIsUSUnit = ModelWrapper.IsUSUnit();
            lblUnit.Text = bIsUSUnit ? "ft" : "m";
            // Items are cleared first so a repeated initialisation does not add duplicates; the
            // order Upstream then Downstream is what the index mappings in ReadDataAsync and
            // SaveData rely on.
            cmbInflow.Items.Clear();
            cmbInflow.Items.Add("Upstream");
            cmbInflow.Items.Add("Downstream");
            cmbInflow.SelectedIndex = 0;
            cmbSubcatchment.Items.Clear();
            cmbSubcatchment.Items.Add("Upstream");
            cmbSubcatchment.Items.Add("Downstream");
            cmbSubcatchment.SelectedIndex = 0;
            return true;
        }
        private async Task<bool> ReadDataAsync()
        {
            // A missing settings object is created, so the controls show the defaults of a new
            // SkeletonizerInfo.
            if (m_pAssetRegInfo.SkeletonizerInfo == null)
                m_pAssetRegInfo.SkeletonizerInfo = new SkeletonizerInfo();
            // The p0 numeric mask shows the stored fraction as a whole percentage.
            txtMaxSizeDiff.Properties.Mask.EditMask = "p0";
            txtMaxSizeDiff.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtMaxSizeDiff.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtMaxSizeDiff.Text = m_pAssetRegInfo.SkeletonizerInfo.MaxSizeDiff.ToString();
            txtMaxSlopeDiff.Properties.Mask.EditMask = "p0";
            txtMaxSlopeDiff.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtMaxSlopeDiff.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtMaxSlopeDiff.Text = m_pAssetRegInfo.SkeletonizerInfo.MaxSlopeDiff.ToString();
            // The combo order must match the InflowAssignType values, since the index is cast to
            // and from the enum.
            cmbInflow.SelectedIndex = (int)m_pAssetRegInfo.SkeletonizerInfo.InflowAssignType;
            // Index 0 means the upstream end; SaveData uses the same mapping.
            cmbSubcatchment.SelectedIndex = m_pAssetRegInfo.SkeletonizerInfo.UpstreamOutlet ? 0:1;
            // Shown as a raw number with no mask, matching how SaveData reads it back from Text
            // rather than EditValue.
            txtMaxInvertDiff.Text = m_pAssetRegInfo.SkeletonizerInfo.MaxInvertDiff.ToString();
            return true;
        }
        private bool SaveData()
        {
            // Created here as well so saving works even when no settings object was present.
            if (m_pAssetRegInfo.SkeletonizerInfo == null)
                m_pAssetRegInfo.SkeletonizerInfo = new SkeletonizerInfo();
            // These values are compared as fractions of the earlier depth or slope in
            // ValidateNextLink.
            m_pAssetRegInfo.SkeletonizerInfo.MaxSizeDiff = StringHandling.Str2Dbl(txtMaxSizeDiff.EditValue.ToString(), 0);
            m_pAssetRegInfo.SkeletonizerInfo.MaxSlopeDiff = StringHandling.Str2Dbl(txtMaxSlopeDiff.EditValue.ToString(), 0);
            m_pAssetRegInfo.SkeletonizerInfo.InflowAssignType= (InflowAssignType)cmbInflow.SelectedIndex;
            m_pAssetRegInfo.SkeletonizerInfo.UpstreamOutlet = cmbSubcatchment.SelectedIndex == 0;
            m_pAssetRegInfo.SkeletonizerInfo.MaxInvertDiff = StringHandling.Str2Dbl(txtMaxInvertDiff.Text, 0);
            // Always reports success, so the check in RunMerge never stops a run at this step.
            return true;
        }
        /// <summary>
        /// Moves the inflow definition of a junction about to be removed onto the kept chain end.
        /// RemoveBranch calls it once per removed junction, so for a chain with two removed
        /// junctions the first gives the target a copied inflow and the second is combined into it.
        /// </summary>
        void CombineInflows(Junction pJunction, Junction pDownJunction)
        {
            // Nothing to move when the removed junction has no inflows.
            if (pJunction.Inflows == null) return;
            if (pDownJunction.Inflows == null)
            {
                // The JSON round trip gives the receiving junction its own copy rather than a
                // reference to the inflow object of the junction being removed.
                Inflow pNewInflow = JsonConvert.DeserializeObject<Inflow>(JsonConvert.SerializeObject(pJunction.Inflows));
                pDownJunction.Inflows =  pNewInflow;
            }
            else
            {
                // Once the target already has inflows, later ones are merged through the Inflow
                // object's own CombineInflow.
                pDownJunction.Inflows.CombineInflow(pJunction.Inflows);
            }
        }
        /// <summary>
        /// Removes the chain's intermediate junctions and absorbed conduits from pModelInfo, moves
        /// their inflows and subcatchment outlets to a chain end, and records the affected IDs for
        /// selection.
        /// </summary>
        bool RemoveBranch(MergeConduit pBranch,SWMMModelInfo pModelInfo,
            Dictionary<string, Junction> pJunctionDict, 
            Dictionary<string, Conduit> pConduitDict,
            HashSet<string> pMergedNodes,
            HashSet<string> pMergedLinks)
        { 
            // A null branch yields false, so MergeConduits leaves the kept conduit's attributes
            // unchanged.
            if (pBranch == null) return false;
            bool bInflowsToUpstream = m_pAssetRegInfo.SkeletonizerInfo.InflowAssignType == InflowAssignType.ToUpstream;
            bool bSubcatchUpstream = m_pAssetRegInfo.SkeletonizerInfo.UpstreamOutlet;
            // The kept conduit is listed with the removed ones so a search selects the whole
            // chain.
            AddIDSet(pMergedLinks, pBranch.ConduitID);
            if (pBranch.ReducedNodes != null && pBranch.ReducedNodes.Count > 0)
            {
                if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                {
                    Junction pDownJunction = null;
                    // With inflows assigned upstream this is the chain's starting node, otherwise
                    // its last node; both are chain ends kept by the merge.
                    string sDownstreamID = bInflowsToUpstream ? pBranch.StartingNode : pBranch.DownstreamNode;    
                    if (!string.IsNullOrEmpty(sDownstreamID) && pJunctionDict.ContainsKey(sDownstreamID))
                        pDownJunction = pJunctionDict[sDownstreamID];
                    // Chosen independently of the inflow target, so inflows and subcatchment
                    // outlets can end up at opposite ends of the same chain.
                    string sOutlet = bSubcatchUpstream ? pBranch.StartingNode : pBranch.DownstreamNode;
                    int nCount = pModelInfo.Junctions.Count;
                    // Walks backwards so RemoveAt does not shift entries still to be visited.
                    for (int i = nCount - 1; i >= 0; i--)
                    {
                        // Only intermediate junctions of the chain are in ReducedNodes; the start
                        // and end junctions stay in the model.
                        if (pBranch.ReducedNodes.Contains(pModelInfo.Junctions[i].AssetId))
                        {
                            // Removed junctions are recorded for the search-mode selection; the
                            // chain ends are not added here.
                            AddIDSet(pMergedNodes, pModelInfo.Junctions[i].AssetId);
                            // Inflows move only when the chosen end junction was found in the
                            // dictionary.
                            if (pDownJunction != null)
                                CombineInflows(pModelInfo.Junctions[i], pDownJunction);
                            pModelInfo.Junctions.RemoveAt(i);
                        }     
                    }
                    if (pModelInfo.Subcatchments != null)
                    {
                        foreach(Subcatchment pCatchment in  pModelInfo.Subcatchments)
                        {
                            // Subcatchments draining to a removed node are re-pointed to the
                            // chosen chain end.
                            if (pBranch.ReducedNodes.Contains(pCatchment.Outlet))
                                pCatchment.Outlet = sOutlet;
                        }
                    }
                }
            }
            if (pBranch.ReducedLinks != null && pBranch.ReducedLinks.Count > 0)
            {
                if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    // Vertices of each removed conduit are appended, in chain order, to the branch
                    // geometry that later replaces the kept conduit's points.
                    foreach (string sLinkID in pBranch.ReducedLinks)
                    {
                        // Conduits missing from the dictionary add no vertices, though the removal
                        // loop below still deletes them from the list if present.
                        if (!pConduitDict.ContainsKey(sLinkID)) continue;
                        List<Vertix> pAddPoints = pConduitDict[sLinkID].Points;
                        // The kept conduit may have had no vertices, in which case the list is
                        // created here the first time a removed conduit brings some.
                        if (pBranch.Points == null && pAddPoints != null && pAddPoints.Count > 0)
                            pBranch.Points = new List<Vertix>();
                        // Appends into the branch list in place, which is why the list is created
                        // just above rather than inside AddVertices.
                        AddVertices(pBranch.Points, pAddPoints);
                    }
                    int nCount = pModelInfo.Conduits.Count;
                    for (int i = nCount - 1; i >= 0; i--)
                    {
                        if (pBranch.ReducedLinks.Contains(pModelInfo.Conduits[i].AssetId))
                        {
                            // These IDs, together with each kept conduit, make up the count
                            // MergeConduits returns.
                            AddIDSet(pMergedLinks, pModelInfo.Conduits[i].AssetId);
                            pModelInfo.Conduits.RemoveAt(i);
                        }
                    }
                }
            }
            // Reached for every non-null branch, even when no node or link was removed.
            return true;
        }
        /// <summary>
        /// Adds the vertices of one removed conduit to the end of the list passed in; a null or
        /// empty addition leaves it unchanged.
        /// </summary>
        void AddVertices(List<Vertix> pPoints, List<Vertix> pAddPoints)
        {
            if (pAddPoints == null || pAddPoints.Count < 1) return;
            if (pPoints == null) pPoints = new List<Vertix>();
            pPoints.AddRange(pAddPoints);
        }
        /// <summary>
        /// Traces a chain from sTopNode starting with pLink, adding a MergeConduit to pMergeList
        /// when at least one following conduit is absorbed, and recursing to start new chains
        /// wherever this one ends. Returns false only when pLink cannot be followed.
        /// </summary>
        bool MergeBranch(HashSet<string> pSelectedPipeIDSet,string sTopNode, Edge pLink,
             Dictionary<string,Node> pNodeDict, HashSet<string> pVisitConduits,
             Dictionary<string, Junction> pJunctionDict, Dictionary<string, Conduit> pConduitDict, List<MergeConduit> pMergeList)
        {
            // A link without a name is skipped before being marked visited.
            if (string.IsNullOrEmpty(pLink.Name))
                return false;
            // Each conduit is visited once, so links reached from several upstream tips or through
            // loops are not processed twice, and the recursion ends.
            if (pVisitConduits.Contains(pLink.Name))
                return false;
            // Marked visited before the eligibility checks, so a conduit rejected here is not
            // tried again when reached from another tip.
            AddIDSet(pVisitConduits, pLink.Name);
            // ConnectedNode is the node at the far end of pLink from sTopNode, i.e. the next node
            // downstream.
            string sDownNodeID = pLink.ConnectedNode.Name;
            if (string.IsNullOrEmpty(sDownNodeID)) return false;
            if (!pNodeDict.ContainsKey(sDownNodeID)) return false;
            // A conduit whose downstream node has no outgoing link cannot start a chain, since
            // there is nothing after it to absorb.
            if (pNodeDict[sDownNodeID].Connections == null || !pNodeDict[sDownNodeID].Connections.Any(p=>p.Direction==1)) return false;      
            // When the first conduit is not eligible or its downstream node has more than two
            // connections, no chain starts here; the search continues from each outgoing link of
            // that node.
            if (!pSelectedPipeIDSet.Contains(pLink.Name) 
                || !pJunctionDict.ContainsKey(sTopNode) 
                || !pConduitDict.ContainsKey(pLink.Name)
                || !pJunctionDict.ContainsKey(sDownNodeID)
                || pNodeDict[sDownNodeID].Connections.Count > 2)
            {
                // The node that ended this attempt becomes the top node of each new search.
                foreach (Edge pNextLink in pNodeDict[sDownNodeID].Connections.Where(p => p.Direction == 1))
                {
                    MergeBranch(pSelectedPipeIDSet,sDownNodeID, pNextLink, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                }
                // True even though no chain was recorded, since the link itself could be followed.
                return true;
            }
            // The first conduit becomes the kept conduit of the chain; its inlet offset stays the
            // chain's inlet offset and its other attributes are later widened by each absorbed
            // conduit.
            MergeConduit mergeBranch = new MergeConduit();
            mergeBranch.StartingNode = sTopNode;
            mergeBranch.ConduitID = pLink.Name;
            mergeBranch.InletOffset = pConduitDict[pLink.Name].InletOffset;
            mergeBranch.DepthMax = pConduitDict[pLink.Name].DepthMax;
            mergeBranch.Roughness = pConduitDict[pLink.Name].Roughness;
            mergeBranch.Length = pConduitDict[pLink.Name].Length;
            // Fixed from the first conduit; every absorbed conduit must have this same shape.
            XsectType xsectType = pConduitDict[pLink.Name].ShapeType;
            double rDepth1 = pConduitDict[pLink.Name].DepthMax;
            double rDepth2 = 0;
            double rFromElv = 0;
            double rToElv = 0;
            double rDownNodeElv = 0;
            // Node elevations are added to the offsets only for ElevationOffset models; otherwise
            // the offsets alone serve as inverts.
            if (m_nLinkOffsets == LinkOffsets.ElevationOffset)
            {
                rFromElv = pJunctionDict[sTopNode].Elevation;
                rToElv = pJunctionDict[sDownNodeID].Elevation;
            }
            // Example for an ElevationOffset model: top junction at 100.0 with inlet offset 0.5
            // gives 100.5, down junction at 99.0 with outlet offset 0.5 gives 99.5, and a length
            // of 100 gives a slope of 0.01.
            double rPipeInvert1 = rFromElv + pConduitDict[pLink.Name].InletOffset;
            double rPipeInvert2 = rToElv + pConduitDict[pLink.Name].OutletOffset;
            double rSlope1 = GetSlope(rPipeInvert1, rPipeInvert2, pConduitDict[pLink.Name].Length);
            double rSlope2 = 0;
            // Each pass tries to absorb the single conduit leaving the current end node;
            // sDownNodeID moves one node downstream per absorbed conduit.
            while (!string.IsNullOrEmpty(sDownNodeID))
            {
                string sNextTopNode = sDownNodeID;
                // A node missing from the graph or not a junction ends the chain without starting
                // a new search.
                if (!pNodeDict.ContainsKey(sNextTopNode))
                {
                    break;
                }
                if (!pJunctionDict.ContainsKey(sNextTopNode))
                {
                    break;
                }
                Node pDownNode = pNodeDict[sNextTopNode];
                // A node with no outgoing link is a downstream end, so the chain stops there.
                if (pDownNode.Connections == null || !pDownNode.Connections.Any(p => p.Direction == 1))
                {
                    break;
                }
                // Counts incoming and outgoing connections together; with at least one outgoing
                // link, exactly two means a pass-through node with one link in and one out.
                int nCount = pDownNode.Connections.Count;
                if (nCount < 2)
                {
                    break;
                }
                // A node with more than two connections joins branches and ends the chain; each
                // outgoing link starts its own search.
                if (nCount > 2)
                {
                    foreach (Edge pNextLink in pDownNode.Connections.Where(p => p.Direction == 1))
                    {
                        MergeBranch(pSelectedPipeIDSet, sDownNodeID, pNextLink, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                    }
                    break;
                }
                // With two connections and one of them incoming, this is the only outgoing
                // conduit.
                Edge pNextEdge = pDownNode.Connections.Where(p => p.Direction == 1).FirstOrDefault();
                if (pNextEdge == null)
                {
                    break;
                }
                string sPipeID = pNextEdge.Name;
                if (string.IsNullOrEmpty(sPipeID))
                {
                    break;
                }
                // Whenever the next conduit cannot extend the chain, the chain ends at
                // sNextTopNode and a new search starts with that conduit.
                if (!pSelectedPipeIDSet.Contains(sPipeID) || !pConduitDict.ContainsKey(sPipeID))
                {
                    // The new search starts at the shared node, which stays a chain end if this
                    // chain was already extended.
                    MergeBranch(pSelectedPipeIDSet, sNextTopNode, pNextEdge, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                    break;
                }
                
                if (pConduitDict[sPipeID].ShapeType != xsectType)
                {
                    MergeBranch(pSelectedPipeIDSet, sNextTopNode, pNextEdge, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                    break;
                }
                // Moved ahead before the next conduit is accepted; the recorded chain end is
                // mergeBranch.DownstreamNode, which changes only when the conduit is absorbed.
                sDownNodeID= pNextEdge.ConnectedNode.Name;
                if (string.IsNullOrEmpty(sDownNodeID))
                {
                    break;
                }
                // The next conduit is absorbed only if it also ends at a junction.
                if (!pJunctionDict.ContainsKey(sDownNodeID))
                {
                    MergeBranch(pSelectedPipeIDSet, sNextTopNode, pNextEdge, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                    break;
                }
                // The next conduit's depth, compared below with rDepth1 from the conduit before
                // it.
                rDepth2 = pConduitDict[sPipeID].DepthMax;
                rDownNodeElv = 0;
                if (m_nLinkOffsets == LinkOffsets.ElevationOffset)
                {
                    rDownNodeElv = pJunctionDict[sDownNodeID].Elevation;
                }
                // The outlet invert of the conduit just absorbed or first in the chain, on the
                // upstream side of the shared junction.
                double rFromElv1 = rPipeInvert2;
                // rToElv still holds the elevation of the shared node sNextTopNode here; it moves
                // on to the downstream node only at the end of this iteration.
                rPipeInvert1 = rToElv + pConduitDict[pNextEdge.Name].InletOffset;
                rPipeInvert2 = rDownNodeElv + pConduitDict[pNextEdge.Name].OutletOffset;
                // Inlet invert of the next conduit on the downstream side of the same junction.
                double rToElev1 = rPipeInvert1;
                rSlope2 = GetSlope(rPipeInvert1, rPipeInvert2, pConduitDict[pNextEdge.Name].Length);
                // Depth is compared with the immediately preceding conduit, but rSlope1 is never
                // reassigned, so slope is always compared with the first conduit of the chain. The
                // last two arguments are the previous conduit's outlet invert and the next
                // conduit's inlet invert, i.e. the drop across the shared junction.
                if (!ValidateNextLink(rDepth1, rDepth2, rSlope1, rSlope2, rFromElv1, rToElev1))
                {
                    // A rejected conduit is not lost: it starts its own search from the shared
                    // node.
                    MergeBranch(pSelectedPipeIDSet, sNextTopNode, pNextEdge, pNodeDict, pVisitConduits, pJunctionDict, pConduitDict, pMergeList);
                    break;
                }
                // The merged conduit takes the largest depth and roughness along the chain, the
                // summed length, the first conduit's inlet offset and the last conduit's outlet
                // offset.
                if (pConduitDict[pNextEdge.Name].DepthMax > mergeBranch.DepthMax)
                    mergeBranch.DepthMax = pConduitDict[pNextEdge.Name].DepthMax;
                if (pConduitDict[pNextEdge.Name].Roughness > mergeBranch.Roughness)
                    mergeBranch.Roughness = pConduitDict[pNextEdge.Name].Roughness;
                // The shared node lies inside the chain now and is removed by RemoveBranch.
                AddIDSet(mergeBranch.ReducedNodes, sNextTopNode);
                AddIDSet(mergeBranch.ReducedLinks, sPipeID);
                mergeBranch.DownstreamNode = sDownNodeID;
                mergeBranch.OutletOffset = pConduitDict[pNextEdge.Name].OutletOffset;
                mergeBranch.Length += pConduitDict[pNextEdge.Name].Length;          
                // Marked visited so a search reaching it from another branch does not start a
                // second chain with it.
                AddIDSet(pVisitConduits, sPipeID);
                // State shifts one conduit down: for conduits A, B, C, once B is absorbed C's
                // depth is compared with B's and its inlet invert uses the elevation of the node
                // between B and C.
                rDepth1 = rDepth2;
                rFromElv = rToElv;
                rToElv = rDownNodeElv;
            }
            // DownstreamNode is set only after at least one conduit has been absorbed, so a lone
            // conduit is never queued.
            if (!string.IsNullOrEmpty(mergeBranch.DownstreamNode))
            {
                // Each recorded chain holds its kept conduit, the absorbed conduits and
                // intermediate nodes, and the end node and outlet offset of its last conduit.
                pMergeList.Add(mergeBranch);
            }
            // True whenever the first conduit could be followed, whether or not a chain was
            // recorded.
            return true;
        }
        double GetSlope(double rFromElv, double rToElv, double rLength)
        {
            // Zero length with different end inverts returns 9999, which fails any practical slope
            // tolerance; equal ends give 0. Example: inverts 100.5 and 100.0 over a length of 50
            // give 0.01.
            double rSlope = 0;
            if (rLength == 0)
            {
                if (rFromElv == rToElv)
                    rSlope = 0;
                else rSlope = 9999;
            }
            else
            {
                rSlope = (rFromElv - rToElv) / rLength;
            }
            return rSlope;
        }
        /// <summary>
        /// Checks depth, then slope, then invert drop, and returns false at the first tolerance
        /// exceeded.
        /// </summary>
        bool ValidateNextLink(double rDepth1,double rDepth2, double rSlope1, double rSlope2,
            double rPipeInvert1, double rPipeInvert2)
        {
            double rError = 0;
            // Relative errors divide by the earlier value; a zero base gives 0 when both are zero
            // and 9999 otherwise, avoiding division by zero. Example: depths 1.0 and 1.2 give 0.2,
            // rejected when MaxSizeDiff is 0.15.
            if (rDepth1 == 0)
            {
                if (rDepth2 == 0)
                    rError = 0;
                else rError= 9999;
            }
            else
            {
                rError = Math.Abs((rDepth2 - rDepth1)/ rDepth1);
            }
            if (Math.Abs(rError) > m_pAssetRegInfo.SkeletonizerInfo.MaxSizeDiff)
                return false;
            rError = 0;
            if (rSlope1 == 0)
            {
                if (rSlope2 == 0)
                    rError = 0;
                else rError = 9999;
            }
            else
            {
                // Example: slopes 0.010 and 0.012 give 0.2.
                rError = Math.Abs((rSlope2 - rSlope1)/rSlope1);
            }
            if (Math.Abs(rError) > m_pAssetRegInfo.SkeletonizerInfo.MaxSlopeDiff)
                return false;
            // An absolute difference in model length units, unlike the two relative tolerances
            // above.
            if (Math.Abs(rPipeInvert2- rPipeInvert1) > m_pAssetRegInfo.SkeletonizerInfo.MaxInvertDiff)
                return false;
            // Reached only when all three tolerances hold; outlet invert 99.5 and next inlet
            // invert 99.2 differ by 0.3, which passes only when MaxInvertDiff is at least 0.3.
            return true;
        }
        /// <summary>
        /// Returns the number of conduit IDs involved, or 0 when data is missing, the run is
        /// cancelled or nothing qualifies.
        /// </summary>
        async Task<int> MergeConduits(bool bFix= false,  ProgressStatusInfo pStatusInfo = null)
        {
            // The live model, read here and replaced at the end of a merge run.
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            SWMMModelInfo pModelInfo = null;
            // All edits go into a clone; the live model is swapped only in merge mode, so a search
            // leaves it untouched.
            if (pSWMMModelInfo != null) pModelInfo = pSWMMModelInfo.CloneModel();
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg($"Could not find digital twin data.", MessageCategory.Alarm);
                return 0;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg($"Could not find junction data.", MessageCategory.Alarm);
                return 0;
            }
            // Taken from the live model before tracing, because MergeBranch needs it when
            // computing inverts.
            m_nLinkOffsets = pSWMMModelInfo.GetLinkOffsetType();
            FeatureLayer pConduitLayer = AssetModule.GetPipeLayer();
            if (pConduitLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the pipe layer.", MessageCategory.Alarm);
                return 0;
            }
            // Each check from here to the graph build must pass; every failure shows an alarm and
            // returns 0 with nothing changed.
            bool bNativeDigitalTwin = await GISTools.IsNativeDigitalTwinAsync();
            if (!bNativeDigitalTwin)
            { 
                ServiceModule.ShowMsg($"This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Alarm);
                return 0;
            }
            string sPipeIDField = m_pAssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg($"Pipe ID field is empty.", MessageCategory.Alarm);
                return 0;
            }
            int nAssetIDField =await LayerWrapper.FindFieldAsync(pConduitLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg($"Could not find the pipe asset ID field.", MessageCategory.Alarm);
                return 0;
            }
            int nJntAssetType = m_pAssetRegInfo.IsWater() ? (int)WaterAssetType.Junction : (int)SewerAssetType.Junction;
            FeatureLayer pJunctionAssetLayer = AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the junction layer.", MessageCategory.Alarm);
                return 0;
            }
            string sJunctionIDField = m_pAssetRegInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg($"Junction ID field is empty.", MessageCategory.Alarm);
                return 0;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg($"Could not find the junction asset ID field.", MessageCategory.Alarm);
                return 0;
            }
            // Conduits selected on the pipe layer limit the search; with no selection every active
            // conduit is eligible, and inactive conduits then end chains without being absorbed or
            // kept.
            HashSet<string> pSelectedPipeIDSet = await LayerWrapper.GetSelectionIDSet(pConduitLayer, sPipeIDField);
            if (pSelectedPipeIDSet == null || pSelectedPipeIDSet.Count < 1)
                pSelectedPipeIDSet = pModelInfo.Conduits.Where(p => p.Active).Select(p => p.AssetId).Distinct().ToHashSet();
            if (pSelectedPipeIDSet == null || pSelectedPipeIDSet.Count < 1)
            {
                ServiceModule.ShowMsg($"Conduit data is empty.", MessageCategory.Alarm);
                return 0;
            }
            // Built from the clone, so node and edge names match the clone's asset IDs used in the
            // dictionaries below.
            CyneTra.Core.GraphTree.Map pGraph = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo, true, null);
            if (pGraph == null || pGraph.Nodes == null)
            {
                ServiceModule.ShowMsg($"Could not build tracing network.", MessageCategory.Alarm);
                return 0;
            }
            // Chains are traced downstream starting only from the upstream dead-end nodes.
            List<string> pTipTopAssetIDList = pGraph.GetTipTopNodeList();
            if (pTipTopAssetIDList == null || pTipTopAssetIDList.Count < 1)
            {
                ServiceModule.ShowMsg($"Could not find any upstream dead end nodes.", MessageCategory.Alarm);
                return 0;
            }
            // Built from the clone, so the Conduit and Junction objects edited below belong to the
            // clone and not to the live model.
            Dictionary<string, Conduit> pConduitDict = pModelInfo.GetPipeDictionary();
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary(false);
            Dictionary<string,Node>pNodeDict = pGraph.GetNodeDictionary();

            int nTotal = pTipTopAssetIDList.Count;
            List<MergeConduit>pMergeList = new List<MergeConduit>();
            // Shared by every MergeBranch call across all tips, so a conduit reachable from
            // several tips is traced once.
            HashSet<string> pVisitConduits = new HashSet<string>();
            for (int i=0;i< nTotal; i++)
            {
                // Cancellation is checked once per upstream tip, before that tip is traced.
                if (pStatusInfo != null && nTotal > 0)
                {
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        pStatusInfo.WorkEventArgs.Cancel = true;
                        return 0;
                    }
                    // Example: i = 3 of 8 gives 37; progress is reported only when the percentage
                    // rises.
                    int nProgressPercentage = 100 * i / nTotal;
                    if (nProgressPercentage > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = nProgressPercentage;
                        pStatusInfo.Worker.ReportProgress(nProgressPercentage);
                    }
                }
                string sTopNode = pTipTopAssetIDList[i];
                if (string.IsNullOrEmpty(sTopNode))
                    continue;
                if (!pNodeDict.ContainsKey(sTopNode))
                    continue;
                Node pNode = pNodeDict[sTopNode];
                if (pNode.Connections == null || pNode.Connections.Count < 1 || !pNode.Connections.Any(p=>p.Direction==1)) 
                    continue;
                // Each outgoing link of a tip starts its own chain search.
                foreach (Edge pLink in pNode.Connections.Where(p=>p.Direction==1))
                {
                    MergeBranch(pSelectedPipeIDSet, sTopNode, pLink, pNodeDict,pVisitConduits,pJunctionDict,pConduitDict,pMergeList);
                }
            }
            HashSet<string> pMergedNodes = new HashSet<string>();
            HashSet<string> pMergedLinks = new HashSet<string>();
            if (pMergeList != null && pMergeList.Count > 0)
            {
                foreach (MergeConduit pBranch in pMergeList)
                {
                    // The kept conduit is edited in place after its chain has been removed from
                    // the clone.
                    if (pConduitDict.ContainsKey(pBranch.ConduitID))
                    {
                        Conduit pConduit = pConduitDict[pBranch.ConduitID];
                        if (pConduit.Points != null)
                            pBranch.Points = JsonConvert.DeserializeObject<List<Vertix>>(JsonConvert.SerializeObject(pConduit.Points));
                        if (RemoveBranch(pBranch, pModelInfo, pJunctionDict, pConduitDict,pMergedNodes, pMergedLinks))
                        {
                            // Example: for J1 -C1- J2 -C2- J3, C1 is kept and now runs from J1 to
                            // J3 with C2's outlet offset and the summed length, while J2 and C2
                            // are removed.
                            pConduit.FromNodeId = pBranch.StartingNode;
                            pConduit.ToNodeId = pBranch.DownstreamNode;
                            pConduit.OutletOffset = pBranch.OutletOffset;
                            pConduit.DepthMax = pBranch.DepthMax;
                            pConduit.Roughness = pBranch.Roughness;
                            pConduit.Length = pBranch.Length;
                            pConduit.Points = pBranch.Points;
                        }
                    }
                }
            }
            // Counts the kept conduit of every chain as well as the removed ones.
            int nPipeCount = pMergedLinks.Count;
            if (nPipeCount > 0)
            {
                // Any existing selection is cleared whether the run merges or only searches.
                GISTools.ClearSelection();
                // Merge mode publishes the edited clone; search mode only selects the conduits and
                // junctions that would be merged.
                if (m_bFix)
                {
                    ModelService.GetInstance().SWMMModelInfo = pModelInfo;
                }
                else
                {
                    // Conduits and junctions are selected as sewer asset types; RunMerge stops
                    // before this point for water registrations.
                    List<string> pAssetList = pMergedLinks.ToList();
                    AssetModule.AddAssetListSelection((int)SewerAssetType.Conduit,pAssetList, SelectionCombinationMethod.New);
                    List<string> pNodeList = pMergedNodes.ToList();
                    AssetModule.AddAssetListSelection((int)SewerAssetType.Junction, pNodeList, SelectionCombinationMethod.New);
                }
            }
            // Zero when no chain was found, which DoWorkRun reports as zero conduits.
            return nPipeCount;
        }
        /// <summary>
        /// Duplicate IDs are ignored, so each ID appears once however often it is added.
        /// </summary>
        void AddIDSet(HashSet<string> pIDSet, string sID)
        {
            if (pIDSet.Contains(sID)) return;
            pIDSet.Add(sID);
        }
        /// <summary>
        /// Full-flow volume of a conduit: the engine's full cross-section area for its shape and
        /// parameters times its length, e.g. area 0.5 and length 40 give 20.
        /// </summary>
        double GetCompensatedVol(Conduit pConduit)
        {
            double rArea = CyneTra.Application.Engine.SWMMEngineAPI.GetConduitFullArea(pConduit.ShapeType, pConduit.DepthMax, pConduit.Parameter2, pConduit.Parameter3, pConduit.Parameter4);
            return rArea * pConduit.Length;
        }
        /// <summary>
        /// Runs as the progress form's DoWork handler; it hands the worker and event arguments to
        /// the shared status object so MergeConduits can check for cancellation and report
        /// progress.
        /// </summary>
        private async void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            bool bUseSelection = chkSelection.Checked && chkSelection.Enabled;
            var worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMessage = $"Seaching potential conduits to merge ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }
            try
            {
                // The shared progress status is the one that ModelService.ProgressStatusInfo also
                // holds until the end of this method.
                Task<int> mergeTask = MergeConduits(m_bFix,frmCreateProgressStatus.GetInstance().StatusInfo);
                while (!mergeTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents(); // Keep the UI responsive
                }
                // The task has already finished here, so this yields its count or rethrows its
                // exception into the catch below.
                int nComputed = await mergeTask;
                // Label updates are marshalled to the UI thread because DoWork runs on a
                // background thread.
                global::System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (m_bFix)
                        lblOK.Text = nComputed.ToString() + $" conduit(s) reduced.";
                    else lblOK.Text = nComputed.ToString() + $" conduit(s) found.";
                    lblOK.Visible = true;
                    // The model tree and map are refreshed only when a merge replaced the model
                    // with at least one change.
                    if (nComputed > 0 && m_bFix)
                    {
                        if (DocWinData.Instance != null)
                        {
                            DocWinData.Instance.UpdateModelTree();
                        }
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RedrawAllMap, AssetType = -1 });
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any failure during the run is shown as an alarm message.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Alarm);
            }
            // Cleared on success, failure or cancellation so a later run does not see this run's
            // status.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }
        /// <summary>
        /// Shared by both buttons; m_bFix must be set before the call, since it is read later on
        /// the worker thread.
        /// </summary>
        void RunMerge()
        {
            lblOK.Visible = false;
            lblError.Visible= false;
            // Settings are saved first because the search reads tolerances and assignment choices
            // from SkeletonizerInfo, not from the controls.
            if (!SaveData())
                return;
            // The live model is checked here on the UI thread so an empty model is reported in the
            // dialog rather than through the worker.
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null || pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
            {
                lblError.Text = "Conduit data is empty.";
                lblError.Visible = true;
                return;
            }
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Water registrations end here, so only sewer networks are searched or merged.
            if (pAssetRegInfo.IsWater())
                return;
            string sPipeIDField = pAssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                lblError.Text = "Conduit ID field is empty.";
                lblError.Visible = true;
                return;
            }
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo($"Network Skeletonization Status");
            pStatusInfo.Message = $"Seaching potential conduits to reduce...";
            frmCreateProgressStatus pFrmProgress = new frmCreateProgressStatus();
            pFrmProgress.BackgroundWorker.DoWork += DoWorkRun;
            // If the progress form fails to initialise, no status is registered and nothing runs.
            if (!pFrmProgress.Init(pStatusInfo, allowCancel: true))
                return;
            // Registered before the form is shown; DoWorkRun clears it when the run ends.
            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            pFrmProgress.Show();
        }
        private void btnRun_Click(object sender, EventArgs e)
        {
            // Merge applies the result to the model.
            m_bFix = true;
            RunMerge();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Search only selects the candidates.
            m_bFix = false;
            RunMerge();
        }
        /// <summary>
        /// Attached to KeyDown in InitializeComponent with KeyPreview on; it takes no action.
        /// </summary>
        private void frmReduceBranch_KeyDown(object sender, KeyEventArgs e)
        {

        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer's component container, if one was created, before the base form
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls; both combo boxes are drop-down lists so only the
        /// items added in InitControlsAsync can be chosen, lblOK and lblError start hidden,
        /// chkSelection starts hidden, and the Search and Merge buttons are wired to their click
        /// handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtMaxSizeDiff = new DevExpress.XtraEditors.TextEdit();
            this.txtMaxSlopeDiff = new DevExpress.XtraEditors.TextEdit();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbInflow = new System.Windows.Forms.ComboBox();
            this.cmbSubcatchment = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtMaxInvertDiff = new System.Windows.Forms.TextBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.lblOK = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxSizeDiff.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxSlopeDiff.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSearch.Location = new System.Drawing.Point(12, 356);
            this.btnSearch.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(100, 34);
            this.btnSearch.TabIndex = 35;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRun.Location = new System.Drawing.Point(458, 356);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 34);
            this.btnRun.TabIndex = 34;
            this.btnRun.Text = "Merge";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(15, 362);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(242, 24);
            this.chkSelection.TabIndex = 64;
            this.chkSelection.Text = "Apply to selected conduits only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            this.chkSelection.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Location = new System.Drawing.Point(15, 178);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(546, 150);
            this.groupBox1.TabIndex = 68;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(13, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(515, 105);
            this.txtDescription.TabIndex = 69;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(320, 20);
            this.label1.TabIndex = 69;
            this.label1.Text = "Maximum conduit size (max. depth) difference:";
            // 
            // txtMaxSizeDiff
            // 
            this.txtMaxSizeDiff.Location = new System.Drawing.Point(426, 14);
            this.txtMaxSizeDiff.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxSizeDiff.Name = "txtMaxSizeDiff";
            this.txtMaxSizeDiff.Size = new System.Drawing.Size(117, 22);
            this.txtMaxSizeDiff.TabIndex = 73;
            // 
            // txtMaxSlopeDiff
            // 
            this.txtMaxSlopeDiff.Location = new System.Drawing.Point(426, 48);
            this.txtMaxSlopeDiff.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxSlopeDiff.Name = "txtMaxSlopeDiff";
            this.txtMaxSlopeDiff.Size = new System.Drawing.Size(117, 22);
            this.txtMaxSlopeDiff.TabIndex = 75;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(243, 20);
            this.label2.TabIndex = 74;
            this.label2.Text = "Maximum conduit slope difference:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(28, 79);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 20);
            this.label3.TabIndex = 76;
            this.label3.Text = "Merge inflows to:";
            // 
            // cmbInflow
            // 
            this.cmbInflow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbInflow.FormattingEnabled = true;
            this.cmbInflow.Location = new System.Drawing.Point(426, 77);
            this.cmbInflow.Name = "cmbInflow";
            this.cmbInflow.Size = new System.Drawing.Size(117, 28);
            this.cmbInflow.TabIndex = 77;
            // 
            // cmbSubcatchment
            // 
            this.cmbSubcatchment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSubcatchment.FormattingEnabled = true;
            this.cmbSubcatchment.Location = new System.Drawing.Point(426, 111);
            this.cmbSubcatchment.Name = "cmbSubcatchment";
            this.cmbSubcatchment.Size = new System.Drawing.Size(117, 28);
            this.cmbSubcatchment.TabIndex = 79;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(28, 113);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(227, 20);
            this.label4.TabIndex = 78;
            this.label4.Text = "Reassign subcatchment outlet to:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(28, 146);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(364, 20);
            this.label5.TabIndex = 80;
            this.label5.Text = "Maximum invert difference between connected pipes:";
            // 
            // txtMaxInvertDiff
            // 
            this.txtMaxInvertDiff.Location = new System.Drawing.Point(426, 145);
            this.txtMaxInvertDiff.Name = "txtMaxInvertDiff";
            this.txtMaxInvertDiff.Size = new System.Drawing.Size(92, 27);
            this.txtMaxInvertDiff.TabIndex = 81;
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Location = new System.Drawing.Point(524, 148);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(19, 20);
            this.lblUnit.TabIndex = 82;
            this.lblUnit.Text = "ft";
            // 
            // lblOK
            // 
            this.lblOK.AutoSize = true;
            this.lblOK.ForeColor = System.Drawing.Color.LimeGreen;
            this.lblOK.Location = new System.Drawing.Point(15, 331);
            this.lblOK.Name = "lblOK";
            this.lblOK.Size = new System.Drawing.Size(29, 20);
            this.lblOK.TabIndex = 83;
            this.lblOK.Text = "OK";
            this.lblOK.Visible = false;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(18, 331);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(41, 20);
            this.lblError.TabIndex = 84;
            this.lblError.Text = "Error";
            this.lblError.Visible = false;
            // 
            // frmMergeConduit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 409);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.txtMaxInvertDiff);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmbSubcatchment);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cmbInflow);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtMaxSlopeDiff);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtMaxSizeDiff);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.chkSelection);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMergeConduit";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Merge Conduits";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmReduceBranch_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxSizeDiff.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxSlopeDiff.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


    }
}
