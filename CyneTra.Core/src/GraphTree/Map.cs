/*
 * Turns a SWMM or water-distribution model into an undirected graph of Node objects joined by
 * paired Edge entries, then answers questions about that graph. The BuildModelMap overloads create
 * all nodes first and then links through AddLink, which gives each link one edge at each end with
 * opposite Direction values; GetTipTopNodeList and GetDownstreamNodeList read those directions.
 * The GetPath* helpers turn a node sequence back into model link IDs by searching the model's link
 * collections. The Isolate* methods walk the graph depth-first from a start node, stopping at
 * valve nodes, boundary links or sources, and return the link names reached. These walks share
 * Node.Visited state, so ResetVisisted must run between walks on the same map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
namespace CyneTra.Core.GraphTree
{
    /// <summary>
    /// Connectivity lives in each Node's Connections rather than in a separate edge list on the
    /// map, so removing a node from Nodes does not detach the edges on other nodes that point at
    /// it.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// Endpoints for a path search, set by name through SetStartNode and SetEndNode or assigned
        /// directly by callers.
        /// </summary>
        public Node StartNode { get; set; }
        public Node EndNode { get; set; }

        /// <summary>
        /// Filled by BuildModelMap in reading order (SWMM: junctions, outfalls, dividers, storages;
        /// water: reservoirs, tanks, junctions). If two assets share an AssetId both nodes are kept
        /// here, but links attach only to the one read last.
        /// </summary>
        public List<Node> Nodes { get; set; } = new List<Node>();

        public List<Node> ShortestPath { get; set; } = new List<Node>();

        /// <summary>
        /// Builds the graph from a SWMM model. All node collections are read before any link
        /// collection because AddLink resolves endpoints through pNodeDict; a link whose endpoint
        /// was skipped (inactive with bActiveOnly, or not listed) is dropped silently. pLinkSet
        /// restricts which links are added but not which nodes, so excluded links can leave nodes
        /// with no connections. Conduits use their Length as edge Cost; pumps, orifices, weirs and
        /// outlets each cost 1.0.
        /// </summary>
        public static Map BuildModelMap(SWMMModelInfo pModelInfo, bool bActiveOnly=false, HashSet<string> pLinkSet=null)
        {
            // A null model gives null rather than an empty map; a model with empty collections
            // gives a map with no nodes.
            if (pModelInfo == null) return null;

            // A new map with new Node objects is built on every call, so nodes are not shared
            // between maps built from the same model.
            Map pMap=new Map();
            // Maps AssetId to node for the link phase; a repeated AssetId overwrites the earlier
            // entry.
            Dictionary<string, Node> pNodeDict = new Dictionary<string, Node>();
            if (pModelInfo.Junctions != null)
            {
                foreach (SWMM.Junction pJunction in pModelInfo.Junctions)
                {
                    // With bActiveOnly, inactive nodes are left out entirely, which also removes
                    // every link touching them because AddLink cannot find the endpoint.
                    if (bActiveOnly && !pJunction.Active)
                    {
                        continue;
                    }

                    Node pNode = new Node(pJunction.AssetId, pJunction.X, pJunction.Y);
                    pNodeDict[pJunction.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall pOutfall in pModelInfo.Outfalls)
                {
                    if (bActiveOnly && !pOutfall.Active)
                    {
                        continue;
                    }

                    Node pNode = new Node(pOutfall.AssetId, pOutfall.X, pOutfall.Y);
                    pNodeDict[pOutfall.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Dividers != null)
            {
                foreach (Divider pDivider in pModelInfo.Dividers)
                {
                    if (bActiveOnly && !pDivider.Active)
                    {
                        continue;
                    }

                    Node pNode = new Node(pDivider.AssetId, pDivider.X, pDivider.Y);
                    pNodeDict[pDivider.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Storages != null)
            {
                foreach (Storage pStorage in pModelInfo.Storages)
                {
                    if (bActiveOnly && !pStorage.Active)
                    {
                        continue;
                    }

                    Node pNode = new Node(pStorage.AssetId, pStorage.X, pStorage.Y);
                    pNodeDict[pStorage.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }
            
            // Each link collection below applies the same filters in the same order: active flag,
            // pLinkSet membership, then non-empty endpoint IDs.
            if (pModelInfo.Conduits != null)
            {
                foreach (Conduit pConduit in pModelInfo.Conduits)
                {
                    if (bActiveOnly && !pConduit.Active)
                    {
                        continue;
                    }

                    // A null pLinkSet admits all links; otherwise only AssetIds in the set pass.
                    if (pLinkSet != null && !pLinkSet.Contains(pConduit.AssetId))
                    {
                        continue;
                    }

                    // Links lacking either endpoint ID are skipped here, before AddLink tries the
                    // dictionary lookup.
                    if (string.IsNullOrEmpty(pConduit.FromNodeId) || string.IsNullOrEmpty(pConduit.ToNodeId))
                    {
                        continue;
                    }

                    // Conduit length becomes the edge Cost; AddLink computes the geometric Length
                    // itself from node coordinates.
                    pMap.AddLink(pNodeDict, pConduit.FromNodeId, pConduit.ToNodeId, pConduit.Length, pConduit.AssetId, (int)SWMM.eModelObjectType.Conduit);
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (SWMM.Pump pPump in pModelInfo.Pumps)
                {
                    if (bActiveOnly && !pPump.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null && !pLinkSet.Contains(pPump.AssetId))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(pPump.FromNodeId) || string.IsNullOrEmpty(pPump.ToNodeId))
                    {
                        continue;
                    }

                    // Pumps carry no length here, so each counts as 1.0 in Cost; the same holds
                    // for orifices, weirs and outlets below.
                    pMap.AddLink(pNodeDict, pPump.FromNodeId, pPump.ToNodeId, 1.0, pPump.AssetId, (int)SWMM.eModelObjectType.Pump);
                }
            }

            if (pModelInfo.Orifices != null)
            {
                foreach (Orifice pOrifice in pModelInfo.Orifices)
                {
                    if (bActiveOnly && !pOrifice.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null && !pLinkSet.Contains(pOrifice.AssetId))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(pOrifice.FromNodeId) || string.IsNullOrEmpty(pOrifice.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeDict, pOrifice.FromNodeId, pOrifice.ToNodeId, 1.0, pOrifice.AssetId, (int)SWMM.eModelObjectType.Orifice);
                }
            }

            if (pModelInfo.Weirs != null)
            {
                foreach (Weir pWeir in pModelInfo.Weirs)
                {
                    if (bActiveOnly && !pWeir.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null && !pLinkSet.Contains(pWeir.AssetId))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(pWeir.FromNodeId) || string.IsNullOrEmpty(pWeir.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeDict, pWeir.FromNodeId, pWeir.ToNodeId, 1.0, pWeir.AssetId, (int)SWMM.eModelObjectType.Weir);
                }
            }

            if (pModelInfo.Outlets != null)
            {
                foreach (Outlet pOutlet in pModelInfo.Outlets)
                {
                    if (bActiveOnly && !pOutlet.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null && !pLinkSet.Contains(pOutlet.AssetId))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(pOutlet.FromNodeId) || string.IsNullOrEmpty(pOutlet.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeDict, pOutlet.FromNodeId, pOutlet.ToNodeId, 1.0, pOutlet.AssetId, (int)SWMM.eModelObjectType.Outlet);
                }
            }

            return pMap;
        }

        /// <summary>
        /// Builds the graph from a water model. Unlike the SWMM overload, pNodeSet can restrict
        /// nodes too, and bFlowBased can orient pipes by simulated flow. The parameter order
        /// differs from the SWMM overload (bActiveOnly comes after the sets), so positional calls
        /// must match this signature.
        /// </summary>
        public static Map BuildModelMap(WaterModelInfo pModelInfo, HashSet<string> pNodeSet = null, HashSet<string> pLinkSet = null, bool bActiveOnly = false, bool bFlowBased=false)
        {
            if (pModelInfo == null) return null;

            Map pMap = new Map();
            Dictionary<string, Node> pNodeDict = new Dictionary<string, Node>();
            if (pModelInfo.Reservoirs != null)
            {
                foreach (Reservoir pReservoir in pModelInfo.Reservoirs)
                {
                    if (bActiveOnly && !pReservoir.Active)
                    {
                        continue;
                    }

                    // Nodes outside pNodeSet are omitted, so any link touching them is later
                    // dropped by AddLink even if pLinkSet allows it.
                    if (pNodeSet!=null)
                    {
                        if (!pNodeSet.Contains(pReservoir.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(pReservoir.AssetId, pReservoir.X, pReservoir.Y);
                    pNodeDict[pReservoir.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Tanks != null)
            {
                foreach (Tank pTank in pModelInfo.Tanks)
                {
                    if (bActiveOnly && !pTank.Active)
                    {
                        continue;
                    }

                    if (pNodeSet != null)
                    {
                        if (!pNodeSet.Contains(pTank.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(pTank.AssetId, pTank.X, pTank.Y);
                    pNodeDict[pTank.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Junctions != null)
            {
                foreach (Water.Junction pJunction in pModelInfo.Junctions)
                {
                    if (bActiveOnly && !pJunction.Active)
                    {
                        continue;
                    }

                    if (pNodeSet != null)
                    {
                        if (!pNodeSet.Contains(pJunction.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(pJunction.AssetId, pJunction.X, pJunction.Y);
                    pNodeDict[pJunction.AssetId] = pNode;
                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Pipes != null)
            {
                foreach (Pipe pPipe in pModelInfo.Pipes)
                {
                    if (bActiveOnly && !pPipe.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(pPipe.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(pPipe.FromNodeId) || string.IsNullOrEmpty(pPipe.ToNodeId))
                    {
                        continue;
                    }

                    // Only pipes can be reversed; pumps and valves below are added with the
                    // default orientation, FromNodeId to ToNodeId.
                    bool bReversed=false;
                    if(bFlowBased)
                    {
                        // A negative Flow output swaps the edge directions; zero or positive flow
                        // keeps the model orientation. For example a pipe A to B with Flow -2.5
                        // gets Direction -1 on A's edge and +1 on B's edge.
                        float rFlow = pPipe.GetOutputValue("Flow");
                        if (rFlow<0) bReversed = true;
                    }

                    // Pipe length becomes Cost; the asset type stored on both edges is the water
                    // Pipe enum value cast to int.
                    pMap.AddLink(pNodeDict, pPipe.FromNodeId, pPipe.ToNodeId, pPipe.Length, pPipe.AssetId, (int)Water.eModelObjectType.Pipe, bReversed);
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (Water.Pump pPump in pModelInfo.Pumps)
                {
                    if (bActiveOnly && !pPump.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(pPump.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(pPump.FromNodeId) || string.IsNullOrEmpty(pPump.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeDict, pPump.FromNodeId, pPump.ToNodeId, 1.0, pPump.AssetId, (int)Water.eModelObjectType.Pump);
                }
            }

            if (pModelInfo.Valves != null)
            {
                foreach (Valve pValve in pModelInfo.Valves)
                {
                    if (bActiveOnly && !pValve.Active)
                    {
                        continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(pValve.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(pValve.FromNodeId) || string.IsNullOrEmpty(pValve.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeDict, pValve.FromNodeId, pValve.ToNodeId, 1.0, pValve.AssetId, (int)Water.eModelObjectType.Valve);
                }
            }

            return pMap;
        }

      
        /// <summary>
        /// Converts a node path into the IDs of the links between consecutive nodes. For each pair
        /// it searches conduits, then pumps, orifices, weirs and outlets, taking the first link
        /// joining the two nodes in either direction that passes the active and pSelSet filters; a
        /// match in an earlier collection wins over later ones. A pair with no matching link
        /// contributes nothing, so the result can be shorter than the path length minus one.
        /// </summary>
        public static List<string> GetPathLinkList(SWMMModelInfo pModelInfo, List<Node> pNodeList,bool bActiveOnly = false, HashSet<string> pSelSet = null)
        {
            if (pModelInfo == null)
            {
                return null;
            }

            // Fewer than two nodes means no pairs to look up, so null is returned rather than an
            // empty list.
            if (pNodeList == null || pNodeList.Count < 2)
            {
                return null;
            }

            List<string> pLinkList = new List<string>();
            string sID1 = pNodeList[0].Name;
            string sID2 = "";
            // sID1 and sID2 slide along the path: for [A, B, C] the first pass compares A-B, the
            // next sets sID1 to B and compares B-C.
            for (int i = 1; i < pNodeList.Count; i++)
            {
                if (!string.IsNullOrEmpty(sID2)) sID1= sID2;
                sID2 = pNodeList[i].Name;

                if (pModelInfo.Conduits != null)
                {
                    // Each FirstOrDefault scans the whole collection, so a path of n nodes costs
                    // up to n-1 linear scans per link type.
                    var pLink = pModelInfo.Conduits.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) || ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) && (!bActiveOnly || p.Active) && (pSelSet==null || pSelSet.Contains(p.AssetId)));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        // continue skips the remaining link types once a pair is matched, so each
                        // pair yields at most one ID.
                        continue;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    var pLink = pModelInfo.Pumps.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) || ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) && (!bActiveOnly || p.Active) && (pSelSet == null || pSelSet.Contains(p.AssetId)));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Orifices != null)
                {
                    var pLink = pModelInfo.Orifices.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) || ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) && (!bActiveOnly || p.Active) && (pSelSet == null || pSelSet.Contains(p.AssetId)));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Weirs != null)
                {
                    var pLink = pModelInfo.Weirs.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) || ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) && (!bActiveOnly || p.Active) && (pSelSet == null || pSelSet.Contains(p.AssetId)));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Outlets != null)
                {
                    var pLink = pModelInfo.Outlets.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) || ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) && (!bActiveOnly || p.Active) && (pSelSet == null || pSelSet.Contains(p.AssetId)));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }
            }

            return pLinkList;
        }

        /// <summary>
        /// Same pairwise lookup for water models over pipes, pumps and valves, with an optional
        /// active filter but no selection set.
        /// </summary>
        public static List<string> GetPathLinkList(WaterModelInfo pModelInfo, List<Node> pNodeList, bool bActiveOnly = false)
        {
            if (pModelInfo == null)
            {
                return null;
            }

            if (pNodeList == null || pNodeList.Count < 2)
            {
                return null;
            }

            List<string> pLinkList = new List<string>();
            string sID1 = pNodeList[0].Name;
            string sID2 = "";
            for (int i = 1; i < pNodeList.Count; i++)
            {
                if (!string.IsNullOrEmpty(sID2))
                {
                    sID1 = sID2;
                }

                sID2 = pNodeList[i].Name;

                // Pipes are tried before pumps and valves, and matching ignores the link's
                // orientation.
                if (pModelInfo.Pipes != null)
                {
                    var pLink = pModelInfo.Pipes.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                     ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) &&
                                                                    (!bActiveOnly || p.Active));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    var pLink = pModelInfo.Pumps.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                     ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) &&
                                                                    (!bActiveOnly || p.Active));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                        continue;
                    }
                }

                // Valves are the last type tried, so a match here simply ends the pass for this
                // pair.
                if (pModelInfo.Valves != null)
                {
                    var pLink = pModelInfo.Valves.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                      ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))) &&
                                                                     (!bActiveOnly || p.Active));
                    if (pLink != null)
                    {
                        pLinkList.Add(pLink.AssetId);
                    }
                }
            }

            return pLinkList;
        }

        /// <summary>
        /// Like GetPathLinkList for water models but returns Link records with the asset type and
        /// the link's own FromNodeId/ToNodeId, which keep model orientation rather than path order:
        /// a pipe B to A found for the path step A-B is reported with FromNodeId B. No active
        /// filtering is applied.
        /// </summary>
        public static List<Link> GetPathLinkDataList(WaterModelInfo pModelInfo, List<Node> pNodeList)
        {
            if (pModelInfo == null) return null;

            if (pNodeList == null || pNodeList.Count < 2) return null;

            List<Link> pLinkList = new List<Link>();
            string sID1 = pNodeList[0].Name;
            string sID2 = "";
            for (int i = 1; i < pNodeList.Count; i++)
            {
                if (!string.IsNullOrEmpty(sID2))
                {
                    sID1 = sID2;
                }

                sID2 = pNodeList[i].Name;

                if (pModelInfo.Pipes != null)
                {
                    var pLink = pModelInfo.Pipes.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                     ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))));
                    if (pLink != null)
                    {
                        // AssetType uses the water object enum cast to int, matching the AssetType
                        // stored on edges by BuildModelMap.
                        pLinkList.Add(new Link() { AssetType= (int)Water.eModelObjectType.Pipe, AssetId=pLink.AssetId, FromNodeId=pLink.FromNodeId, ToNodeId=pLink.ToNodeId });
                        continue;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    var pLink = pModelInfo.Pumps.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                     ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))));
                    if (pLink != null)
                    {
                        pLinkList.Add(new Link() { AssetType = (int)Water.eModelObjectType.Pump, AssetId = pLink.AssetId, FromNodeId = pLink.FromNodeId, ToNodeId = pLink.ToNodeId });
                        continue;
                    }
                }

                if (pModelInfo.Valves != null)
                {
                    var pLink = pModelInfo.Valves.FirstOrDefault(p => (((p.FromNodeId == sID1) && (p.ToNodeId == sID2)) ||
                                                                      ((p.FromNodeId == sID2) && (p.ToNodeId == sID1))));
                    if (pLink != null)
                    {
                        pLinkList.Add(new Link() { AssetType = (int)Water.eModelObjectType.Valve, AssetId = pLink.AssetId, FromNodeId = pLink.FromNodeId, ToNodeId = pLink.ToNodeId });
                    }
                }
            }

            return pLinkList;
        }
        /// <summary>
        /// Clears Visited and MinCostToStart on every node so another walk or path search starts
        /// fresh; the Isolate* methods set Visited and do not clear it. Cancellation is checked
        /// before each node, so a cancelled reset can leave some nodes still marked.
        /// </summary>
        public void ResetVisisted(CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            if (Nodes == null) return;
            foreach (Node pNode in Nodes)
            {
                CheckIsolationCancellation(cancellationToken, checkCancellation);
                pNode.Visited = false;
                pNode.MinCostToStart = null;
            }
        }

        /// <summary>
        /// Adds one link as two edges, one on each endpoint, both carrying the link's ID, Cost and
        /// asset type. If either endpoint ID is absent from pNodeList the link is ignored without
        /// error, and neither node is changed because both lookups happen before any edge is added.
        /// </summary>
        public void AddLink(Dictionary<string,Node> pNodeList, string sFromID, string sToID, double rLength, string sID, int nAssetType, bool bReversed = false)
        {
            if (!pNodeList.ContainsKey(sFromID))return;
            Node pFromNode = pNodeList[sFromID];

            if (!pNodeList.ContainsKey(sToID)) return;
            Node pToNode = pNodeList[sToID];

            // Length is the straight-line distance between the node coordinates, e.g. nodes at
            // (0,0) and (3,4) give 5, independent of rLength, which becomes Cost.
            double rDistance = Math.Sqrt(Math.Pow(pFromNode.Point.X - pToNode.Point.X, 2) + Math.Pow(pFromNode.Point.Y - pToNode.Point.Y, 2));
            // Normally the From node's edge gets Direction +1 and the To node's edge -1; bReversed
            // swaps them so the To node holds the +1 edge. GetTipTopNodeList and
            // GetDownstreamNodeList rely on these values.
            if (bReversed)
            {
                pFromNode.Connections.Add(new Edge() { ConnectedNode = pToNode, Length = rDistance, Cost = rLength, Name = sID, Direction=-1, AssetType=nAssetType });
                pToNode.Connections.Add(new Edge() { ConnectedNode = pFromNode, Length = rDistance, Cost = rLength, Name = sID, Direction = 1, AssetType = nAssetType });
            }
            else
            {
                pFromNode.Connections.Add(new Edge() { ConnectedNode = pToNode, Length = rDistance, Cost = rLength, Name = sID , Direction = 1, AssetType = nAssetType });
                pToNode.Connections.Add(new Edge() { ConnectedNode = pFromNode, Length = rDistance, Cost = rLength, Name = sID , Direction = -1, AssetType = nAssetType });
            }
        }

        /// <summary>
        /// Linear search by name; with duplicate names the first node in Nodes is chosen, and when
        /// nothing matches it returns false and leaves StartNode unchanged.
        /// </summary>
        public bool SetStartNode(string sName)
        {
            var pNode = Nodes.FirstOrDefault(p => p.Name == sName);
            if (pNode == null) return false;
            StartNode = pNode;
            return true;
        }

        /// <summary>
        /// Same lookup and failure behaviour as SetStartNode, applied to EndNode.
        /// </summary>
        public bool SetEndNode(string sName)
        {
            var pNode = Nodes.FirstOrDefault(p => p.Name == sName);
            if (pNode == null) return false;
            EndNode = pNode;
            return true;
        }

        /// <summary>
        /// Rebuilds a name-to-node lookup from Nodes; on duplicate names the first node in the list
        /// is kept, whereas the dictionary inside BuildModelMap keeps the last. A null or empty
        /// Nodes list gives an empty dictionary.
        /// </summary>
        public Dictionary<string,Node> GetNodeDictionary()
        {
            Dictionary<string, Node> pNodeList = new Dictionary<string, Node>();
            if (Nodes != null && Nodes.Count > 0)
            {
                foreach (Node pNode in Nodes)
                {
                    if (pNodeList.ContainsKey(pNode.Name))
                    {
                        continue;
                    }
                    pNodeList.Add(pNode.Name, pNode);
                }
            }

            return pNodeList;
        }

        /// <summary>
        /// Lists nodes that have exactly one edge whose Direction is +1, i.e. nodes that appear
        /// only as the start of a single link after any flow-based reversal. A node A with just
        /// pipe A to B qualifies; B with only that pipe does not. Returns null when Nodes is null
        /// or empty, and an empty list when nothing qualifies.
        /// </summary>
        public List<string> GetTipTopNodeList()
        {
            if (Nodes == null || Nodes.Count < 1) return null;
            List<string> pNodeList = new List<string>();
            foreach (Node pNode in Nodes)
            {
                if (pNode.Connections == null || pNode.Connections.Count != 1)
                {
                    continue;
                }

                if (pNode.Connections[0].Direction != 1)
                {
                    continue;
                }

                pNodeList.Add(pNode.Name);
            }

            return pNodeList;
        }

        /// <summary>
        /// Lists nodes with at least one edge and no edge of Direction +1, meaning every link
        /// touching them ends there. Nodes without connections are left out. In the chain A to B to
        /// C only C qualifies; a node receiving two pipes and sending none also qualifies.
        /// </summary>
        public List<string> GetDownstreamNodeList()
        {
            if (Nodes == null || Nodes.Count < 1) return null;

            List<string> pNodeList = new List<string>();
            foreach (Node pNode in Nodes)
            {
                if (pNode.Connections == null || pNode.Connections.Count < 1)
                {
                    continue;
                }

                // Starts true and is cleared by the first +1 edge; the break stops scanning once
                // one is found.
                bool bFound = true;
                foreach (Edge pEdge in pNode.Connections)
                {
                    if (pEdge.Direction == 1)
                    {
                        bFound = false;
                        break;
                    }
                }

                if(!bFound)
                {
                    continue;
                }

                pNodeList.Add(pNode.Name);
            }

            return pNodeList;
        }

        /// <summary>
        /// Depth-first walk from pStartNode collecting the names of links reachable without
        /// crossing a boundary link or passing a valve node. Reaching any node in
        /// pWaterSourceNodeSet returns null at once, so a non-null result means no source was
        /// reached. A valve node met on the way is added to pClosedVavleList, which the caller owns
        /// and which keeps its additions even if the walk later returns null; the walk does not
        /// continue past it unless it is sIgnoredValveNode. Only the keys of pValveNodeSet are
        /// used.
        /// </summary>
        public HashSet<string> IsolateNode(Node pStartNode, HashSet<string> pWaterSourceNodeSet, Dictionary<string, string> pValveNodeSet, Dictionary<string, string> pBoundLinks, HashSet<string> pClosedVavleList, string sExcludedLink = "", string sIgnoredValveNode = "")
        {
            if (pStartNode == null) return null;

            HashSet<string> pLinkList= new HashSet<string>();
            try{
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);
                while (stack.Count > 0)
                {
                    Node pNode = stack.Pop();
                    // Marked on pop, not on push, so a node pushed twice before being popped is
                    // expanded twice; the pLinkList check keeps link names unique regardless.
                    pNode.Visited = true;
                    if (pNode.Connections == null || pNode.Connections.Count < 1)
                    {
                        continue;
                    }
                    foreach (var pEdge in pNode.Connections)
                    {
                        if (sExcludedLink == pEdge.Name) continue;

                        // Each link appears as an edge on both of its nodes; once its name is
                        // recorded, the mirror edge and any other same-named edge are skipped.
                        if (pLinkList.Contains(pEdge.Name)) continue;
                        // Boundary links are neither recorded nor crossed; only the keys of
                        // pBoundLinks are consulted.
                        if (pBoundLinks.ContainsKey(pEdge.Name)) continue;

                        var pConnectedNode = pEdge.ConnectedNode;
                        if (pConnectedNode==null)continue;

                        // The source check runs before the Visited check, so a source is detected
                        // even when it was already marked visited.
                        if (pWaterSourceNodeSet.Contains(pConnectedNode.Name))return null;

                        // A link to an already visited node closes a loop: it is recorded but the
                        // node is not pushed again.
                        if (pConnectedNode.Visited)
                        {
                            pLinkList.Add(pEdge.Name);
                            continue;
                        }

                        // The walk stops at a valve node: it is marked visited so other links into
                        // it are recorded through the Visited branch without adding the valve
                        // again, and it is not pushed.
                        if (pValveNodeSet.ContainsKey(pConnectedNode.Name)&& sIgnoredValveNode != pConnectedNode.Name)
                        {
                            if(!pClosedVavleList.Contains(pConnectedNode.Name)) pClosedVavleList.Add(pConnectedNode.Name);

                            pLinkList.Add(pEdge.Name);
                            pConnectedNode.Visited = true;
                            continue;
                        }
                       
                        pLinkList.Add(pEdge.Name);
                        stack.Push(pEdge.ConnectedNode);
                    }
                }
            }
            catch(Exception)
            {
                // Any exception during the walk also yields null, so null covers both a reached
                // source and a failed walk.
                return null;
            }

            return pLinkList;
        }

        /// <summary>
        /// Variant of IsolateNode where closures are links rather than valve nodes: every link
        /// named in pBoundLinks that the walk reaches is added to pClosedLinkList and not crossed,
        /// and there is no valve-node check. Only the keys of pBoundLinks are used.
        /// </summary>
        public HashSet<string> IsolateNodeByLinks(Node pStartNode, HashSet<string> pWaterSourceNodeSet,  Dictionary<string, long> pBoundLinks, HashSet<string> pClosedLinkList, string sExcludedLink = "")
        {
            // A start node that is itself a source (a reservoir at the closure's end) is reachable too.
            if (pStartNode == null || pWaterSourceNodeSet.Contains(pStartNode.Name)) return null;

            HashSet<string> pLinkList = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);
                while (stack.Count > 0)
                {
                    Node pNode = stack.Pop();
                    pNode.Visited = true;
                    if (pNode.Connections == null || pNode.Connections.Count < 1)
                    {
                        continue;
                    }
                    foreach (var pEdge in pNode.Connections)
                    {
                        if (sExcludedLink == pEdge.Name) continue;

                        if (pLinkList.Contains(pEdge.Name)) continue;

                        // Because this runs before the source test, a boundary link whose far end
                        // is a source is closed and not followed, so that source does not cause a
                        // null result.
                        if(pBoundLinks.ContainsKey(pEdge.Name))
                        {
                            if (!pClosedLinkList.Contains(pEdge.Name)) pClosedLinkList.Add(pEdge.Name);
                            continue;
                        }

                        var pConnectedNode = pEdge.ConnectedNode;
                        if (pConnectedNode == null) continue;

                        // A source reached through any non-boundary link returns null;
                        // pClosedLinkList keeps the entries added so far.
                        if (pWaterSourceNodeSet.Contains(pConnectedNode.Name)) return null;

                        if (pConnectedNode.Visited)
                        {
                            pLinkList.Add(pEdge.Name);
                            continue;
                        }

                        pLinkList.Add(pEdge.Name);
                        stack.Push(pEdge.ConnectedNode);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return pLinkList;
        }

        /// <summary>
        /// Same valve-bounded depth-first walk as IsolateNode but with no source or boundary-link
        /// checks, so a successful walk returns the full valve-enclosed link set instead of null.
        /// pSelectedPipeSet, when given, confines the walk to those link names. Cancellation is
        /// checked on entry, before each pop, before each edge and before returning.
        /// </summary>
        public HashSet<string> IsolateNodeWithoughtSource(Node pStartNode, Dictionary<string, string> pValveNodeSet, HashSet<string> pClosedVavleList, string sExcludedLink = "", string sIgnoredValveNode = "", HashSet<string> pSelectedPipeSet=null, CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            CheckIsolationCancellation(cancellationToken, checkCancellation);
            if (pStartNode == null) return null;

            HashSet<string> pLinkList = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);
                while (stack.Count > 0)
                {
                    CheckIsolationCancellation(cancellationToken, checkCancellation);
                    Node pNode = stack.Pop();
                    pNode.Visited = true;
                    if (pNode.Connections == null || pNode.Connections.Count < 1)
                    {
                        continue;
                    }
                    foreach (var pEdge in pNode.Connections)
                    {
                        CheckIsolationCancellation(cancellationToken, checkCancellation);
                        if (sExcludedLink == pEdge.Name) continue;

                        if (pLinkList.Contains(pEdge.Name)) continue;

                        // Links outside pSelectedPipeSet are neither recorded nor crossed, even if
                        // they lead to unvisited nodes.
                        if(pSelectedPipeSet!=null)
                        {
                            if (!pSelectedPipeSet.Contains(pEdge.Name))continue;
                        }

                        var pConnectedNode = pEdge.ConnectedNode;
                        if (pConnectedNode == null) continue;

                        if (pConnectedNode.Visited)
                        {
                            pLinkList.Add(pEdge.Name);
                            continue;
                        }

                        // Same valve stop as in IsolateNode: the valve is recorded as closed, the
                        // link into it is kept, and the valve node is marked visited but not
                        // pushed unless it is sIgnoredValveNode.
                        if (pValveNodeSet.ContainsKey(pConnectedNode.Name) && sIgnoredValveNode != pConnectedNode.Name)
                        {
                            if (!pClosedVavleList.Contains(pConnectedNode.Name)) pClosedVavleList.Add(pConnectedNode.Name);

                            pLinkList.Add(pEdge.Name);
                            pConnectedNode.Visited = true;
                            continue;
                        }

                        pLinkList.Add(pEdge.Name);
                        stack.Push(pEdge.ConnectedNode);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // OperationCanceledException from the token passes through to the caller. An
                // exception of another type thrown by checkCancellation inside the walk is caught
                // by the next clause and becomes null; on entry and before returning it propagates
                // instead.
                throw;
            }
            catch (Exception)
            {
                return null;
            }

            CheckIsolationCancellation(cancellationToken, checkCancellation);
            return pLinkList;
        }

        /// <summary>
        /// Same walk as the overload above, plus bookkeeping for transmission pipes: when the walk
        /// stops at a valve node through a link whose base name is in pTransmissionPipes,
        /// pFirstValveDict maps that valve node to the full link name. pFirstValveDict is written
        /// only when both it and pTransmissionPipes are non-null.
        /// </summary>
        public HashSet<string> IsolateNodeWithoughtSource(Node pStartNode, HashSet<string> pTransmissionPipes, Dictionary<string, string> pFirstValveDict, Dictionary<string, string> pValveNodeSet, HashSet<string> pClosedVavleList, string sExcludedLink = "", string sIgnoredValveNode = "", HashSet<string> pSelectedPipeSet = null, CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            CheckIsolationCancellation(cancellationToken, checkCancellation);
            if (pStartNode == null) return null;

            HashSet<string> pLinkList = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);
                while (stack.Count > 0)
                {
                    CheckIsolationCancellation(cancellationToken, checkCancellation);
                    Node pNode = stack.Pop();
                    pNode.Visited = true;
                    if (pNode.Connections == null || pNode.Connections.Count < 1)
                    {
                        continue;
                    }
                    foreach (var pEdge in pNode.Connections)
                    {
                        CheckIsolationCancellation(cancellationToken, checkCancellation);
                        if (sExcludedLink == pEdge.Name) continue;

                        if (pLinkList.Contains(pEdge.Name)) continue;

                        if (pSelectedPipeSet != null)
                        {
                            if (!pSelectedPipeSet.Contains(pEdge.Name)) continue;
                        }

                        var pConnectedNode = pEdge.ConnectedNode;
                        if (pConnectedNode == null) continue;

                        if (pConnectedNode.Visited)
                        {
                            pLinkList.Add(pEdge.Name);
                    
                            continue;
                        }

                        if (pValveNodeSet.ContainsKey(pConnectedNode.Name) && sIgnoredValveNode != pConnectedNode.Name)
                        {
                            if (!pClosedVavleList.Contains(pConnectedNode.Name)) pClosedVavleList.Add(pConnectedNode.Name);

                            pLinkList.Add(pEdge.Name);
                            pConnectedNode.Visited = true;

                            if(pTransmissionPipes!=null && pFirstValveDict!=null)
                            {
                                var sTarget = pEdge.Name;
                                if (!string.IsNullOrEmpty(sTarget))
                                {
                                    // Names containing "_PART" after position 0 are cut with
                                    // StringHandling.GetFirstToken before the lookup, while the
                                    // dictionary stores the untrimmed pEdge.Name; a name beginning
                                    // with "_PART" is not cut.
                                    if (sTarget.IndexOf("_PART")>0)sTarget = StringHandling.GetFirstToken(sTarget, "_PART");

                                    // The valve node was marked Visited just above, so a later
                                    // link into it takes the Visited branch; within one walk the
                                    // first transmission link to reach a valve is the one kept.
                                    if (pTransmissionPipes.Contains(sTarget)) pFirstValveDict[pConnectedNode.Name] = pEdge.Name;
                                }
                            }

                            continue;
                        }

                        pLinkList.Add(pEdge.Name);
                        stack.Push(pEdge.ConnectedNode);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }

            CheckIsolationCancellation(cancellationToken, checkCancellation);
            return pLinkList;
        }

        /// <summary>
        /// Checks the token first, then runs the optional callback; either can abort a walk by
        /// throwing. ThrowIfCancellationRequested throws OperationCanceledException, which the
        /// IsolateNodeWithoughtSource overloads rethrow.
        /// </summary>
        private static void CheckIsolationCancellation(CancellationToken token, Action checkCancellation)
        {
            token.ThrowIfCancellationRequested();
            checkCancellation?.Invoke();
        }
    }
}
