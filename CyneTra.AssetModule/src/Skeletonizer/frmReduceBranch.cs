/*
 * Skeletonizes a SWMM sewer model by collapsing small dead-end branches into the junction just
 * downstream of them. RunReduce saves the size and storage settings, then opens a progress window
 * whose background work runs DoWorkRun, which calls ReduceBranch. ReduceBranch checks layers and
 * fields, then runs ReduceLevel up to five times on a clone of the current model. Each pass
 * rebuilds the tracing graph, walks chains of small conduits downstream from start junctions, and
 * hands them to RemoveBranch, which moves inflows, subcatchment outlets and storage onto the
 * downstream junction. Search only selects the conduits it found on the map, while Reduce replaces
 * the live model with the reduced clone.
 */
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;
using BackgroundWorker = System.ComponentModel.BackgroundWorker;
using DoWorkEventArgs = System.ComponentModel.DoWorkEventArgs;
using Inflow = CyneTra.Editor.SWMM.Inflow;
using Map = CyneTra.Core.GraphTree.Map;
using Junction = CyneTra.Core.SWMM.Junction;

namespace CyneTra.AssetModule.Skeletonizer
{
    /// <summary>
    /// Fixed-size dialog. Its settings are kept in the shared AssetRegInfo's SkeletonizerInfo, and
    /// m_bFix carries the chosen mode from the button handlers to the background work.
    /// </summary>
    internal class frmReduceBranch : System.Windows.Forms.Form
    {
        #region Controls
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Conduits whose DepthMax is above this value are never reduced. The value is compared in
        /// model units, which lblUnit shows as ft or m.
        /// </summary>
        private System.Windows.Forms.TextBox txtMaxSize;
        private System.Windows.Forms.Label lblUnit;
        /// <summary>
        /// When checked, each reduced conduit's full volume is also added to the downstream
        /// junction's storage. Storage of removed junctions is carried over either way.
        /// </summary>
        private System.Windows.Forms.CheckBox chkCompensateStorage;
        /// <summary>
        /// Reports the conduit count after a run. It shares its position with lblError, and both
        /// are hidden at the start of every run.
        /// </summary>
        private System.Windows.Forms.Label lblOK;
        private System.Windows.Forms.Label lblError;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Set in InitAsync. ReadDataAsync, SaveData and ReduceLevel all dereference it, so it must
        /// be set before any of them runs.
        /// </summary>
        private AssetRegInfo m_pAssetRegInfo = null;
        private string m_sMessage = "";
        /// <summary>
        /// True for Reduce, which writes the clone back to the model, and false for Search, which
        /// only selects. The button handlers set it before RunReduce, and ReduceBranch and
        /// DoWorkRun read it later during the background work.
        /// </summary>
        private bool m_bFix = false;
        #endregion

        #region class constructor
        public frmReduceBranch()
        {
            InitializeComponent();
        }
        #endregion

        #region public method
        /// <summary>
        /// Returns false, leaving the form unfilled, when no asset registry is loaded. The registry
        /// must be stored before ReadDataAsync runs, because that method reads its
        /// SkeletonizerInfo.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            m_pAssetRegInfo = pRegInfo;
            if (!await InitControlsAsync())
                return false;
            if (!await ReadDataAsync())
                return false;
            return true;
        }
        #endregion

        #region private method
        /// <summary>
        /// Fills the read-only rule text and picks the unit label from the model's unit system. It
        /// always returns true.
        /// </summary>
        private async Task<bool> InitControlsAsync()
        {
            txtDescription.Text = "This tool simplifies the network by reducing branches and aggregating inflows at downstream nodes, with the option to assign compensated storage. If no conduits are explicitly selected, the operation applies to the entire network. During branch reduction, the tool follows these rules:" + Environment.NewLine;
                txtDescription.Text += "a) Includes only conduits that can be traced upstream to a dead end." + Environment.NewLine;
                txtDescription.Text += "b) Excludes conduits whose removal would disconnect the network." + Environment.NewLine;
                txtDescription.Text += "c) Excludes any selection set containing non-conduit elements such as pumps, weirs, orifices." + Environment.NewLine;
                txtDescription.Text += "d) Includes all nodes connected to conduits marked for reduction." + Environment.NewLine;
                txtDescription.Text += "e) If a storage node is present, excludes all downstream conduits and the immediate upstream conduit from the selection.";
            // The max size is compared directly with conduit DepthMax, so the label shows the
            // model's own length unit and no conversion is done.
            bool bIsUSUnit = ModelWrapper.IsUSUnit();
            lblUnit.Text = bIsUSUnit ? "ft" : "m";

            return true;
        }

        /// <summary>
        /// Creates default skeletonizer settings when none exist, so the reads of MaxSize and
        /// CompensatedStorage below never hit null.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            if (m_pAssetRegInfo.SkeletonizerInfo == null)
                m_pAssetRegInfo.SkeletonizerInfo = new SkeletonizerInfo();
            txtMaxSize.Text = m_pAssetRegInfo.SkeletonizerInfo.MaxSize.ToString();
            chkCompensateStorage.Checked = m_pAssetRegInfo.SkeletonizerInfo.CompensatedStorage;
            return true;
        }

        /// <summary>
        /// Writes the text box and check box back into the shared settings. ReduceLevel reads
        /// MaxSize and CompensatedStorage from there, not from the controls, so this must run
        /// before the reduction starts.
        /// </summary>
        private bool SaveData()
        {
            if (m_pAssetRegInfo.SkeletonizerInfo == null)
                m_pAssetRegInfo.SkeletonizerInfo = new SkeletonizerInfo();
            m_pAssetRegInfo.SkeletonizerInfo.MaxSize = StringHandling.Str2Dbl(txtMaxSize.Text);
            m_pAssetRegInfo.SkeletonizerInfo.CompensatedStorage = chkCompensateStorage.Checked;
            return true;
        }

        /// <summary>
        /// Runs one reduction pass over pModelInfo and edits it in place. Start junctions are
        /// upstream ends of selected conduits within the size limit. From each one it walks
        /// downstream, collecting nodes and links into a ReducedBranch, then removes every branch
        /// and adds its volume to the junction where the walk stopped. Returns the changed
        /// downstream junctions, an empty set if no branch reached its removal step, or null when
        /// nothing qualified as a start.
        /// </summary>
        public HashSet<string> ReduceLevel(SWMMModelInfo pModelInfo, HashSet<string> pSelectedPipeIDSet, HashSet<string> pReducedNodes, HashSet<string> pReducedLinks)
        {
            // Rebuilt on every call from the current, already reduced model, so each pass traces
            // the network as the earlier passes left it.
            Map pGraph = Map.BuildModelMap(pModelInfo, false);
            if (pGraph == null || pGraph.Nodes == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not build tracing network.", MessageCategory.Error);
                return null;
            }
            // Only nodes in this list may start a branch. The caller's error text describes these
            // as upstream dead ends.
            List<string> pAssetIDList = pGraph.GetTipTopNodeList();
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return null;
            HashSet<string> pAssetIDSet = new HashSet<string>(pAssetIDList);
            Dictionary<string, Conduit> pPipeDic = pModelInfo.GetPipeDictionary();
            Dictionary<string, Junction> pJunctionDic = pModelInfo.GetJunctionDictionary(false);
            double dMaxSize = m_pAssetRegInfo.SkeletonizerInfo.MaxSize;
            bool bCompensatedStorage = m_pAssetRegInfo.SkeletonizerInfo.CompensatedStorage;
            HashSet<string> pStartJunctionIDs = new HashSet<string>();
            // A selected pipe nominates its from-node as a start only if the pipe exists, is
            // within the size limit, and that node is both a junction and in the list above. When
            // two selected pipes share a from-node, it is added only once.
            foreach (string sPipeID in pSelectedPipeIDSet)
            {
                if (string.IsNullOrEmpty(sPipeID))
                    continue;
                if (!pPipeDic.ContainsKey(sPipeID))
                    continue;
                if (pPipeDic[sPipeID].DepthMax > dMaxSize)
                    continue;
                string sNodeId = pPipeDic[sPipeID].FromNodeId;
                if (string.IsNullOrEmpty(sNodeId))
                    continue;
                if (!pJunctionDic.ContainsKey(sNodeId))
                    continue;
                if (!pAssetIDSet.Contains(sNodeId))
                    continue;
                if (pStartJunctionIDs.Contains(sNodeId))
                    continue;
                pStartJunctionIDs.Add(sNodeId);
            }
            // Returns null when no selected pipe yields a start junction, which ends the caller's
            // loop.
            if (pStartJunctionIDs == null || pStartJunctionIDs.Count < 1)
                return null;
            List<ReducedBranch> pBranches = new List<ReducedBranch>();
            Dictionary<string, Node> pGraphNodeDictionary = pGraph.GetNodeDictionary();
            foreach (string sJunctionID in pStartJunctionIDs)
            {
                if (string.IsNullOrEmpty(sJunctionID) || !pGraphNodeDictionary.ContainsKey(sJunctionID))
                    continue;
                if (!pJunctionDic.ContainsKey(sJunctionID))
                    continue;
                Node pNode = pGraphNodeDictionary[sJunctionID];
                // A start node must have exactly one graph connection. That single edge, whatever
                // its direction, is taken as the outgoing pipe.
                if (pNode.Connections == null || pNode.Connections.Count != 1)
                    continue;
                string sDownstreamNodeID = pNode.Connections[0].ConnectedNode.Name;
                if (string.IsNullOrEmpty(sDownstreamNodeID))
                    continue;
                if (!pJunctionDic.ContainsKey(sDownstreamNodeID))
                    continue;
                string sPipeID = pNode.Connections[0].Name;
                if (!pPipeDic.ContainsKey(sPipeID))
                    continue;
                Conduit pPipe = pPipeDic[sPipeID];
                if (pPipe.DepthMax > dMaxSize)
                    continue;
                ReducedBranch pBranch = new ReducedBranch()
                {
                    StartingNode = sJunctionID,
                };
                pBranch.ReducedNodes.Add(sJunctionID);
                pBranch.ReducedLinks.Add(sPipeID);
                // The start junction's own storage always moves downstream. Conduit volume is
                // added only when compensated storage is enabled.
                pBranch.CompensatedVol += pJunctionDic[sJunctionID].Storage;
                if (bCompensatedStorage)
                    pBranch.CompensatedVol += GetCompensatedVol(pPipe);
                pBranch.DownstreamNode = sDownstreamNodeID;
                pBranches.Add(pBranch);
                AddIDSet(pReducedNodes, sJunctionID);
                AddIDSet(pReducedLinks, sPipeID);
                // Walks downstream. The current node is absorbed only after every check passes, so
                // any break leaves DownstreamNode at the last node reached.
                while (!string.IsNullOrEmpty(sDownstreamNodeID))
                {
                    string sCurrNodeId = sDownstreamNodeID;
                    if (!pGraphNodeDictionary.ContainsKey(sCurrNodeId))
                        break;
                    if (!pJunctionDic.ContainsKey(sCurrNodeId))
                        break;
                    pNode = pGraphNodeDictionary[sCurrNodeId];
                    if (pNode.Connections == null)
                        break;
                    // Counts every connection, in and out, so a value of 2 means one pipe in and
                    // one pipe out.
                    int nUpstreamCount = pNode.Connections.Count;
                    if (nUpstreamCount < 2)
                        break;
                    // Stops at a node touching any link whose asset type is not Conduit, or one
                    // with more than one outgoing edge (Direction 1).
                    if (pNode.Connections.Any(p => p.AssetType != (int)SewerAssetType.Conduit))
                        break;
                    if (pNode.Connections.Count(p => p.Direction == 1) > 1)
                        break;
                    Edge pDownstream = pNode.Connections.FirstOrDefault(p => p.Direction == 1);
                    if (pDownstream == null)
                        break;
                    string sDownPipeID = pDownstream.Name;
                    if (string.IsNullOrEmpty(sDownPipeID) || !pPipeDic.ContainsKey(sDownPipeID))
                        break;
                    // Unlike the start pipe, each further pipe must itself be in the selection.
                    if (!pSelectedPipeIDSet.Contains(sDownPipeID))
                        break;
                    if (pPipeDic[sDownPipeID].DepthMax > dMaxSize)
                        break;
                    sDownstreamNodeID = pDownstream.ConnectedNode.Name;
                    if (string.IsNullOrEmpty(sDownstreamNodeID))
                        break;
                    if (!pJunctionDic.ContainsKey(sDownstreamNodeID))
                        break;
                    // Checked last, so a junction with three or more connections becomes the
                    // branch's end instead of being absorbed. Example: A -p1-> B -p2-> C, with C
                    // also fed by p3, gives nodes {A, B}, links {p1, p2} and DownstreamNode C.
                    if (nUpstreamCount > 2)
                        break;
                    AddIDSet(pBranch.ReducedNodes, sCurrNodeId);
                    AddIDSet(pBranch.ReducedLinks, sDownPipeID);
                    pBranch.CompensatedVol += pJunctionDic[sCurrNodeId].Storage;
                    if (bCompensatedStorage)
                        pBranch.CompensatedVol += GetCompensatedVol(pPipeDic[sDownPipeID]);
                    pBranch.DownstreamNode = sDownstreamNodeID;
                    AddIDSet(pReducedNodes, sCurrNodeId);
                    AddIDSet(pReducedLinks, sDownPipeID);
                }
            }
            // Branches are applied in order. Several can end at the same downstream junction,
            // which then receives the sum of their volumes.
            HashSet<string> pChangedDownNodes = new HashSet<string>();
            if (pBranches != null && pBranches.Count > 0)
            {
                foreach (ReducedBranch pBranch in pBranches)
                {
                    if (!pJunctionDic.ContainsKey(pBranch.DownstreamNode))
                        continue;
                    if (!RemoveBranch(pBranch, pModelInfo, pJunctionDic[pBranch.DownstreamNode]))
                        continue;
                    pJunctionDic[pBranch.DownstreamNode].Storage += pBranch.CompensatedVol;
                    // Example: a downstream storage of 1.2 plus a branch volume of 3.456 gives
                    // 4.656, which is stored as 4.66.
                    pJunctionDic[pBranch.DownstreamNode].Storage = Math.Round(pJunctionDic[pBranch.DownstreamNode].Storage, 2);
                    pChangedDownNodes.Add(pBranch.DownstreamNode);
                }
            }
            // The caller's loop ends on an empty set just as it does on null.
            return pChangedDownNodes;
        }

        /// <summary>
        /// Moves a removed junction's inflows onto the downstream junction. When the target has
        /// none, a JSON round trip gives it a new Inflow object instead of sharing the removed
        /// junction's one. Otherwise CombineInflow merges into the target's existing inflows.
        /// </summary>
        private void CombineInflows(Junction pJunction, Junction pDownJunction)
        {
            if (pJunction.Inflows == null)
                return;
            if (pDownJunction.Inflows == null)
            {
                Inflow pInflow = JsonConvert.DeserializeObject<Inflow>(JsonConvert.SerializeObject(pJunction.Inflows));
                pDownJunction.Inflows = pInflow;
            }
            else
            {
                pDownJunction.Inflows.CombineInflow(pJunction.Inflows);
            }
        }

        /// <summary>
        /// Deletes the branch's junctions and conduits from the model lists and points
        /// subcatchments that drained to a removed junction at DownstreamNode instead. Returns
        /// false only for a null branch, so the caller credits the storage in every other case.
        /// </summary>
        private bool RemoveBranch(ReducedBranch pBranch, SWMMModelInfo pModelInfo, Junction pDownJunction)
        {
            if (pBranch == null)
                return false;
            if (pBranch.ReducedNodes != null && pBranch.ReducedNodes.Count > 0)
            {
                if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                {
                    int nJunctionCount = pModelInfo.Junctions.Count;
                    // Iterates backwards so RemoveAt does not shift indices that are still to be
                    // visited. Inflows are merged before the junction is removed.
                    for (int i = nJunctionCount - 1; i >= 0; i--)
                    {
                        if (!pBranch.ReducedNodes.Contains(pModelInfo.Junctions[i].AssetId))
                            continue;
                        CombineInflows(pModelInfo.Junctions[i], pDownJunction);
                        pModelInfo.Junctions.RemoveAt(i);
                    }

                    if (pModelInfo.Subcatchments != null)
                    {
                        foreach (Subcatchment pSubcatchment in pModelInfo.Subcatchments)
                        {
                            if (pBranch.ReducedNodes.Contains(pSubcatchment.Outlet))
                                pSubcatchment.Outlet = pBranch.DownstreamNode;
                        }
                    }
                }
            }
            if (pBranch.ReducedLinks != null && pBranch.ReducedLinks.Count > 0)
            {
                if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    int nConduitCount = pModelInfo.Conduits.Count;
                    // Uses the same backward scan for conduits. IDs already missing from the list
                    // are simply not found.
                    for (int i = nConduitCount - 1; i >= 0; i--)
                    {
                        if (!pBranch.ReducedLinks.Contains(pModelInfo.Conduits[i].AssetId))
                            continue;
                        pModelInfo.Conduits.RemoveAt(i);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the whole reduction on a clone of the current model, so the live model changes only
        /// in Reduce mode. Returns the number of distinct conduits reduced across all passes.
        /// Returns 0 after showing a message when any data, layer or field is missing, and also on
        /// cancellation.
        /// </summary>
        private async Task<int> ReduceBranch(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            SWMMModelInfo pModelInfo = null;
            if (pSWMMModelInfo != null)
                pModelInfo = pSWMMModelInfo.CloneModel();
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Error);
                return 0;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Error);
                return 0;
            }

            FeatureLayer pConduitLayer = AssetModule.GetPipeLayer();
            if (pConduitLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return 0;
            }

            // Refuses to run outside a native digital twin geodatabase.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                CyneTra.Application.ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return 0;
            }

            string sPipeIDField = m_pAssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return 0;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pConduitLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Error);
                return 0;
            }

            // The junction layer and its ID field are looked up by network type, and any failed
            // lookup aborts with a message.
            int nJntAssetType = m_pAssetRegInfo.IsWater() ? (int)WaterAssetType.Junction : (int)SewerAssetType.Junction;
            FeatureLayer pJunctionAssetLayer = AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Error);
                return 0;
            }

            string sJunctionIDField = m_pAssetRegInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                return 0;
            }

            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Error);
                return 0;
            }

            // An empty map selection means the whole network, so every active conduit ID is used
            // instead.
            HashSet<string> pSelectedPipeIDSet = await LayerWrapper.GetSelectionIDSet(pConduitLayer, sPipeIDField);
            if (pSelectedPipeIDSet == null || pSelectedPipeIDSet.Count < 1)
                pSelectedPipeIDSet = pModelInfo.Conduits.Where(p => p.Active).Select(p => p.AssetId).Distinct().ToHashSet();
            if (pSelectedPipeIDSet == null || pSelectedPipeIDSet.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Conduit data is empty.", MessageCategory.Error);
                return 0;
            }

            // This graph only confirms that start candidates exist before any pass runs. Each pass
            // builds its own graph.
            Map pGraph = Map.BuildModelMap(pModelInfo, true);
            if (pGraph == null || pGraph.Nodes == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not build tracing network.", MessageCategory.Error);
                return 0;
            }

            List<string> pAssetIDList = pGraph.GetTipTopNodeList();
            if (pAssetIDList == null || pAssetIDList.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find any upstream dead end nodes.", MessageCategory.Error);
                return 0;
            }
            // Progress assumes five passes. Before pass n (counting from 0) it reports 100*n/5,
            // that is 0, 20, 40, 60 or 80, and only when the value rises.
            int nTotal = 5;
            int nCounter = 0;
            HashSet<string> pReducedNodes = new HashSet<string>();
            HashSet<string> pReducedLinks = new HashSet<string>();
            HashSet<string> pStartJunctionIDs;
            do
            {
                if (pStatusInfo != null && nTotal > 0)
                {
                    // Cancellation is checked once per pass, before that pass starts.
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        pStatusInfo.WorkEventArgs.Cancel = true;
                        return 0;
                    }

                    int percentComplete = 100 * nCounter / nTotal;
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }

                // Each pass edits pModelInfo and adds to the shared reduced sets. The loop stops
                // after five passes or when a pass changes no downstream junction.
                pStartJunctionIDs = ReduceLevel(pModelInfo, pSelectedPipeIDSet, pReducedNodes, pReducedLinks);
                nCounter++;
            } while (pStartJunctionIDs != null && pStartJunctionIDs.Count > 0 && nCounter < 5);
            // Counts links across all passes. The set holds each ID only once.
            int nPipeCount = pReducedLinks.Count;
            if (nPipeCount > 0)
            {
                // The old selection is cleared in both modes. Reduce then swaps the clone in as
                // the model, and Search selects the reduced conduits on the map.
                GISTools.ClearSelection();
                if (m_bFix)
                {
                    CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = pModelInfo;
                }
                else
                {
                    List<string> pAssetList = pReducedLinks.ToList();
                    AssetModule.AddAssetListSelection((int)SewerAssetType.Conduit, pAssetList);
                }
            }

            return nPipeCount;
        }

        /// <summary>
        /// Adds sID unless it is already present, keeping the per-branch and cumulative ID sets
        /// free of repeats.
        /// </summary>
        private void AddIDSet(HashSet<string> pIDSet, string sID)
        {
            if (pIDSet.Contains(sID))
                return;
            pIDSet.Add(sID);
        }

        /// <summary>
        /// Computes full-pipe volume as the engine's full cross-section area for the conduit's
        /// shape and dimensions times its length. Example: an area of 0.5 and a length of 100 give
        /// 50, in the model's units.
        /// </summary>
        private double GetCompensatedVol(Conduit pConduit)
        {
            var UnitArea = CyneTra.Application.Engine.SWMMEngineAPI.GetConduitFullArea(pConduit.ShapeType, pConduit.DepthMax, pConduit.Parameter2, pConduit.Parameter3, pConduit.Parameter4);
            return UnitArea * pConduit.Length;
        }

        #region Events
        /// <summary>
        /// Body of the background worker. It stores the worker and its event args in the shared
        /// status info so ReduceBranch can report progress and honour cancellation. It then waits
        /// for the task and posts the result to the UI through the WPF dispatcher.
        /// </summary>
        private async void DoWorkRun(object? sender, DoWorkEventArgs e)
        {
            
            bool bUseSelection = chkSelection.Checked && chkSelection.Enabled;
            if (sender is BackgroundWorker worker)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMessage = "Seaching potential conduits to reduce ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }
            try
            {
                var pResult = ReduceBranch(m_bFix, frmCreateProgressStatus.GetInstance().StatusInfo);

                // Polls the task every 100 ms and pumps pending Windows messages between polls
                // until ReduceBranch finishes.
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // The task is already complete here, so awaiting only yields its count.
                int nComputed = await pResult;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (m_bFix)
                        lblOK.Text = nComputed.ToString() + " conduit(s) reduced.";
                    else
                        lblOK.Text = nComputed.ToString() + " conduit(s) found.";
                    lblOK.Visible = true;

                    // The model tree and map are refreshed only when Reduce actually changed the
                    // model.
                    if (nComputed > 0 && m_bFix)
                    {
                        if (DocWinData.Instance != null)
                        {
                            DocWinData.Instance.UpdateModelTree();
                        }
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RedrawAllMap, AssetType = -1 });
                    }
                }));
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            // Clears the shared progress status, whether the run finished or an exception was
            // caught.
            CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Validates on the UI thread before any background work. Settings are saved first, a
        /// missing model shows an inline error, and water networks return without a message. It
        /// then builds a status window, hooks DoWorkRun as its worker body, and registers the
        /// status with the model service before showing the window.
        /// </summary>
        private void RunReduce()
        {
            
            lblOK.Visible = false;
            lblError.Visible = false;
            if (!SaveData())
                return;
            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null || pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
            {
                lblError.Text = "Conduit data is empty.";
                lblError.Visible = true;
                return;
            }
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo.IsWater())
                return;
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                lblError.Text = "Conduit ID field is empty.";
                lblError.Visible = true;
                return;
            }
            ProgressStatusInfo pStatus = new ProgressStatusInfo("Network Skeletonization Status");
            pStatus.Message = "Seaching potential conduits to reduce...";
            frmCreateProgressStatus frmStatus = new frmCreateProgressStatus();
            frmStatus.BackgroundWorker.DoWork += this.DoWorkRun;
            if (!frmStatus.Init(pStatus, true))
                return;
            CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pStatus;
            frmStatus.Show();
        }

        /// <summary>
        /// Reduce mode: the reduced clone will replace the live model.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            m_bFix = true;
            RunReduce();
        }

        /// <summary>
        /// Search mode: reducible conduits are only selected on the map.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            m_bFix = false;
            RunReduce();
        }

        private void frmReduceBranch_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }
        #endregion
        #endregion

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the dialog. The selection check box is hidden, Search and Reduce sit at the
        /// bottom left and bottom right, and lblOK and lblError overlap above them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReduceBranch));
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtMaxSize = new System.Windows.Forms.TextBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.chkCompensateStorage = new System.Windows.Forms.CheckBox();
            this.lblOK = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Location = new System.Drawing.Point(12, 423);
            this.btnSearch.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(100, 34);
            this.btnSearch.TabIndex = 35;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(458, 423);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 34);
            this.btnRun.TabIndex = 34;
            this.btnRun.Text = "Reduce";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(12, 429);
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
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Location = new System.Drawing.Point(15, 73);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(546, 312);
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
            this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDescription.Size = new System.Drawing.Size(515, 200);
            this.txtDescription.TabIndex = 69;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(13, 232);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(515, 74);
            this.pictureBox1.TabIndex = 68;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(316, 20);
            this.label1.TabIndex = 69;
            this.label1.Text = "Maximum conduit size (max. depth) to reduce:";
            // 
            // txtMaxSize
            // 
            this.txtMaxSize.Location = new System.Drawing.Point(401, 11);
            this.txtMaxSize.Name = "txtMaxSize";
            this.txtMaxSize.Size = new System.Drawing.Size(94, 27);
            this.txtMaxSize.TabIndex = 70;
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Location = new System.Drawing.Point(501, 14);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(19, 20);
            this.lblUnit.TabIndex = 71;
            this.lblUnit.Text = "ft";
            // 
            // chkCompensateStorage
            // 
            this.chkCompensateStorage.AutoSize = true;
            this.chkCompensateStorage.Location = new System.Drawing.Point(28, 43);
            this.chkCompensateStorage.Name = "chkCompensateStorage";
            this.chkCompensateStorage.Size = new System.Drawing.Size(343, 24);
            this.chkCompensateStorage.TabIndex = 72;
            this.chkCompensateStorage.Text = "Add compensated storage of reduced conduits";
            this.chkCompensateStorage.UseVisualStyleBackColor = true;
            // 
            // lblOK
            // 
            this.lblOK.AutoSize = true;
            this.lblOK.ForeColor = System.Drawing.Color.LimeGreen;
            this.lblOK.Location = new System.Drawing.Point(12, 388);
            this.lblOK.Name = "lblOK";
            this.lblOK.Size = new System.Drawing.Size(29, 20);
            this.lblOK.TabIndex = 73;
            this.lblOK.Text = "OK";
            this.lblOK.Visible = false;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(15, 388);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(41, 20);
            this.lblError.TabIndex = 74;
            this.lblError.Text = "Error";
            this.lblError.Visible = false;
            // 
            // frmReduceBranch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 476);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.chkCompensateStorage);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.txtMaxSize);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmReduceBranch";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Reduce Branches";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmReduceBranch_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
