/*
 * Turns a SWMM or water network model into an in-memory graph of Node objects joined by paired
 * Edge entries, then answers questions by walking that graph. BuildModelMap creates one Node per
 * kept model node in Nodes and calls AddLink for each kept link, so both ends of a link hold an
 * Edge whose Direction shows which end the link leaves from. GetTipTopNodeList and
 * GetDownstreamNodeList read those Direction flags. The Isolate methods run depth-first walks that
 * set Node.Visited and never clear it, so ResetVisisted must run between walks on the same map.
 * The GetPath methods turn a node sequence back into model link ids by searching the model's link
 * lists.
 */
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.GraphTree
{
    /// <summary>
    /// Holds one graph's node list plus the start and end nodes chosen by name; each Node owns its
    /// own Connections list, and the walks below change each Node's Visited flag in place.
    /// </summary>
    public class Map
	{
		public Node StartNode { get; set; }
		public Node EndNode { get; set; }
		/// <summary>
		/// Filled by BuildModelMap alongside the id lookup it passes to AddLink; SetStartNode,
		/// SetEndNode, GetNodeDictionary, ResetVisisted and the list methods search only this list.
		/// </summary>
		public List<Node> Nodes { get; set; } = new List<Node>();
        public List<Node> ShortestPath { get; set; } = new List<Node>();

		/// <summary>
		/// Builds a graph from a SWMM model: junctions, outfalls, dividers and storages become
		/// nodes, then conduits, pumps, orifices, weirs and outlets become links. Returns null for
		/// a null model. bActiveOnly drops inactive nodes and links alike. Any link whose end node
		/// was dropped or never listed is skipped silently by AddLink.
		/// </summary>
		public static Map BuildModelMap(SWMMModelInfo pModelInfo, bool bActiveOnly = false, HashSet<string>? pLinkSet = null)
		{
			if (pModelInfo == null) return null;

			Map pMap = new Map();

			//build nodes
			Dictionary<string, Node> pNodeList = new Dictionary<string, Node>();
            if (pModelInfo.Junctions != null)
            {
                foreach (SWMM.Junction item in pModelInfo.Junctions)
                {
                    if (bActiveOnly)
                    {
                        if(!item.Active) continue;
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall item in pModelInfo.Outfalls)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            if(pModelInfo.Dividers != null)
            {
                foreach(Divider item in pModelInfo.Dividers)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            if(pModelInfo.Storages != null)
            {
                foreach(Storage item in pModelInfo.Storages)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue; 
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            //Link
            if (pModelInfo.Conduits != null)
            {
                foreach (Conduit item in pModelInfo.Conduits)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    // pLinkSet filters links only; nodes whose links are all filtered out still
                    // appear in Nodes, just with no connections.
                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    // Links without both end ids are skipped before AddLink, whose
                    // Dictionary.ContainsKey call would throw on a null key.
                    if (string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    // Conduits are the only SWMM links whose Cost is their model Length; the last
                    // argument is a type code stored unchanged on both edges.
                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, item.Length, item.AssetId, 8);
                }
            }

            if(pModelInfo.Pumps != null)
            {
                foreach(SWMM.Pump item in pModelInfo.Pumps)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    // Pumps, orifices, weirs and outlets all get a fixed Cost of 1 instead of a
                    // length, each passing its own type code.
                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 4);
					
                }
            }

            if(pModelInfo.Orifices != null)
            {
                foreach(Orifice item in pModelInfo.Orifices)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

					if(pLinkSet != null)
                    {
                        if(!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

					if(string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 5);
				}
            }

            if(pModelInfo.Weirs != null)
            {
                foreach(Weir item in pModelInfo.Weirs)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

					if(pLinkSet != null)
                    {
                        if(!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

					if(string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 6);
				}
            }

            if(pModelInfo.Outlets != null)
            {
                foreach(Outlet item in pModelInfo.Outlets) 
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

					if(pLinkSet != null)
                    {
                        if(!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

					if(string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 7);
				}
            }

			return pMap;
		}

        /// <summary>
        /// Builds a graph from a water model: reservoirs, tanks and junctions become nodes; pipes,
        /// pumps and valves become links. pNodeSet keeps only listed node ids, and links touching a
        /// dropped node are then skipped by AddLink; pLinkSet filters links the same way. With
        /// bFlowBased, a pipe whose simulated flow is negative is added reversed, so its Direction
        /// flags follow the flow rather than the From/To order. bActiveOnly sits in a different
        /// position here than in the SWMM overload.
        /// </summary>
        public static Map BuildModelMap(WaterModelInfo pModelInfo, HashSet<string>? pNodeSet = null, HashSet<string>? pLinkSet = null, 
			bool bActiveOnly = false, bool bFlowBased = false)
        {
            if (pModelInfo == null) return null;

            Map pMap = new Map();

            //build nodes
            Dictionary<string, Node> pNodeList = new Dictionary<string, Node>();
            // Reservoirs and tanks are added before junctions, so they come first in Nodes and win
            // first-match lookups such as SetStartNode when names repeat.
            if (pModelInfo.Reservoirs != null)
            {
                foreach (Reservoir item in pModelInfo.Reservoirs)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pNodeSet != null)
                    {
                        if (!pNodeSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Tanks != null)
            {
                foreach (Tank item in pModelInfo.Tanks)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pNodeSet != null)
                    {
                        if (!pNodeSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            if (pModelInfo.Junctions != null)
            {
                foreach (Water.Junction item in pModelInfo.Junctions)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pNodeSet != null)
                    {
                        if (!pNodeSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    Node pNode = new Node(item.AssetId, item.X, item.Y);
                    pNodeList[item.AssetId] = pNode;

                    pMap.Nodes.Add(pNode);
                }
            }

            //Link
            if (pModelInfo.Pipes != null)
            {
                foreach (Pipe item in pModelInfo.Pipes)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    // Example: a pipe from A to B with Flow -2.5 gets bNeedReverse true, so A's
                    // edge to B carries Direction -1 and B's edge to A carries 1; a flow of
                    // exactly 0 keeps the model order. Without bFlowBased no output value is read
                    // at all.
                    bool bNeedReverse = false;
                    if(bFlowBased)
                    {
                        float rFlow = item.GetOutputValue("Flow");
                        bNeedReverse = rFlow < 0;
                    }

                    // Pipes use their model Length as Cost; pumps and valves below use 1.
                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, item.Length, item.AssetId, 5, bNeedReverse);
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (Water.Pump item in pModelInfo.Pumps)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if (pLinkSet != null)
                    {
                        if (!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    if (string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 3);
                }
            }

            if (pModelInfo.Valves != null)
            {
                foreach (Valve item in pModelInfo.Valves)
                {
                    if (bActiveOnly)
                    {
                        if (!item.Active) continue;
                    }

                    if(pLinkSet != null)
                    {
                        if(!pLinkSet.Contains(item.AssetId))
                        {
                            continue;
                        }
                    }

                    if(string.IsNullOrEmpty(item.FromNodeId) || string.IsNullOrEmpty(item.ToNodeId))
                    {
                        continue;
                    }

                    pMap.AddLink(pNodeList, item.FromNodeId, item.ToNodeId, 1, item.AssetId, 4);
                }
            }

            return pMap;
        }

        /// <summary>
        /// Turns a node path into the AssetIds of the SWMM links between each consecutive pair of
        /// nodes. Returns null for a null model or fewer than two nodes. For each pair the lists
        /// are searched in the order conduits, pumps, orifices, weirs, outlets, matching either
        /// orientation, and only the first match is kept; a pair with no link adds nothing, so the
        /// result can be shorter than the path minus one.
        /// </summary>
        public static List<string> GetPathLinkList(SWMMModelInfo pModelInfo, List<Node> pNodeList)
        {
            if(pModelInfo == null) return null;
			if(pNodeList == null || pNodeList.Count < 2) return null;

			List<string> pLinkList = new List<string>();
			// sID1 and sID2 slide along the path: each pass moves the previous second id into sID1
			// and reads the next name. Example: for path A, B, C the pairs checked are (A,B) and
			// then (B,C).
			string sID1 = pNodeList[0].Name;
			string sID2 = "";

			for(int i=1; i<pNodeList.Count; i++)
            {
				if(!string.IsNullOrEmpty(sID2)) sID1 = sID2;
				sID2 = pNodeList[i].Name;

				if(pModelInfo.Conduits != null)
                {
					// Each lookup scans the whole list, so the work grows with path length times
					// link count; parallel links between the same pair yield only the first one
					// listed.
					Conduit pConduit = pModelInfo.Conduits.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
					if(pConduit != null)
                    {
						pLinkList.Add(pConduit.AssetId);
						continue;
                    }
                }

				if(pModelInfo.Pumps != null)
                {
					SWMM.Pump pPump= pModelInfo.Pumps.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
					if(pPump != null)
                    {
						pLinkList.Add(pPump.AssetId);
						continue;
                    }
                }

				if(pModelInfo.Orifices != null)
                {
                    Orifice pOrifice = pModelInfo.Orifices.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
					if(pOrifice != null)
                    {
						pLinkList.Add(pOrifice.AssetId);
						continue;
                    }
                }

				if(pModelInfo.Weirs != null)
                {
					Weir pWeir = pModelInfo.Weirs.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
					if(pWeir != null)
                    {
						pLinkList.Add(pWeir.AssetId);
						continue;
                    }
                }

				if(pModelInfo.Outlets != null)
                {
					Outlet pOutlet = pModelInfo.Outlets.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
					if(pOutlet != null)
                    {
						// Outlets are searched last, so a match here needs no continue.
						pLinkList.Add(pOutlet.AssetId);
                    }
                }
			}

			return pLinkList;
        }
        /// <summary>
        /// Same pair-by-pair lookup as the SWMM overload over pipes, pumps and valves, in that
        /// order, with the same null returns and the same gaps when a pair has no link.
        /// </summary>
        public static List<string> GetPathLinkList(WaterModelInfo pModelInfo, List<Node> pNodeList)
        {
            if (pModelInfo == null) return null;
            if (pNodeList == null || pNodeList.Count < 2) return null;

            List<string> pLinkList = new List<string>();
            string sID1 = pNodeList[0].Name;
            string sID2 = "";

            for (int i = 1; i < pNodeList.Count; i++)
            {
                if (!string.IsNullOrEmpty(sID2)) sID1 = sID2;
                sID2 = pNodeList[i].Name;

                if (pModelInfo.Pipes != null)
                {
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pPipe != null)
                    {
                        pLinkList.Add(pPipe.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    Water.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pPump != null)
                    {
                        pLinkList.Add(pPump.AssetId);
                        continue;
                    }
                }

                if (pModelInfo.Valves != null)
                {
                    Valve pValve = pModelInfo.Valves.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pValve != null)
                    {
                        pLinkList.Add(pValve.AssetId);
                    }
                }
            }

            return pLinkList;
        }

        /// <summary>
        /// Like the water GetPathLinkList, but returns Link records carrying the type codes 5, 3
        /// and 4 that BuildModelMap gives pipes, pumps and valves. FromNodeId and ToNodeId are
        /// copied from the model asset, so they follow the model's order even where the path
        /// crosses the link the other way.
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
                if (!string.IsNullOrEmpty(sID2)) sID1 = sID2;
                sID2 = pNodeList[i].Name;

                if (pModelInfo.Pipes != null)
                {
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pPipe != null)
                    {
                        pLinkList.Add(new Link { AssetType = 5, AssetId = pPipe.AssetId, FromNodeId = pPipe.FromNodeId, ToNodeId = pPipe.ToNodeId});
                        continue;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    Water.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pPump != null)
                    {
                        pLinkList.Add(new Link { AssetType = 3, AssetId = pPump.AssetId, FromNodeId = pPump.FromNodeId, ToNodeId = pPump.ToNodeId });
                        continue;
                    }
                }

                if (pModelInfo.Valves != null)
                {
                    Valve pValve = pModelInfo.Valves.FirstOrDefault(p => (p.FromNodeId == sID1 && p.ToNodeId == sID2) || (p.FromNodeId == sID2 && p.ToNodeId == sID1));
                    if (pValve != null)
                    {
                        pLinkList.Add(new Link { AssetType = 4, AssetId = pValve.AssetId, FromNodeId = pValve.FromNodeId, ToNodeId = pValve.ToNodeId });
                    }
                }
            }

            return pLinkList;
        }

        /// <summary>
        /// Clears Visited and MinCostToStart on every node in Nodes. The Isolate walks set Visited
        /// and never clear it, so call this before reusing the map for another walk; otherwise
        /// nodes from the earlier walk count as already visited and their links are added without
        /// being crossed.
        /// </summary>
        public void ResetVisisted()
		{
			if(Nodes == null) return ;

			foreach(Node n in Nodes)
			{
				n.Visited = false;
				n.MinCostToStart = null;
			}
		}

		/// <summary>
		/// Adds one edge to each end node so the graph can be walked both ways, and does nothing if
		/// either id is missing from pNodeList. Length gets the straight-line distance between the
		/// node coordinates and Cost gets rLength. Example: nodes at (0,0) and (3,4) with rLength
		/// 120 give edges with Length 5 and Cost 120. The from-node's edge gets Direction 1 and the
		/// to-node's gets -1; bReversed swaps those two values. Calling it twice for one link adds
		/// duplicate edges.
		/// </summary>
		public void AddLink(Dictionary<string, Node> pNodeList, string sFromID, string sToID, double rLength, string sID, int nAssetType, bool bReversed = false)
		{
			if(!pNodeList.ContainsKey(sFromID)) return;

			Node pFromNode = pNodeList[sFromID];

			if(!pNodeList.ContainsKey(sToID)) return;

			Node pToNode = pNodeList[sToID];

			double rDistance = Math.Sqrt(Math.Pow(pFromNode.Point.X - pToNode.Point.X, 2) + Math.Pow(pFromNode.Point.Y - pToNode.Point.Y, 2));

			if(bReversed)
			{
				pFromNode.Connections.Add(new Edge { ConnectedNode = pToNode, Length = rDistance, Cost = rLength, Name = sID, Direction = -1, AssetType = nAssetType });
				pToNode.Connections.Add(new Edge { ConnectedNode = pFromNode, Length = rDistance, Cost = rLength, Name = sID, Direction = 1, AssetType = nAssetType });
			}
			else
			{
				pFromNode.Connections.Add(new Edge { ConnectedNode = pToNode, Length = rDistance, Cost = rLength, Name = sID, Direction = 1, AssetType = nAssetType });
				pToNode.Connections.Add(new Edge { ConnectedNode = pFromNode, Length = rDistance, Cost = rLength, Name = sID, Direction = -1, AssetType = nAssetType });
			}
		}

        /// <summary>
        /// Picks the first node in Nodes named sName; returns false and leaves StartNode unchanged
        /// when none matches.
        /// </summary>
        public  bool SetStartNode(string sName)
        {
            Node pNode = Nodes.FirstOrDefault(p => p.Name == sName);
            if (pNode == null) return false;

            StartNode = pNode;
            return true;
        }

        /// <summary>
        /// Same first-match lookup as SetStartNode, applied to EndNode.
        /// </summary>
        public bool SetEndNode(string sName)
        {
            Node pNode = Nodes.FirstOrDefault(p => p.Name == sName);
            if (pNode == null) return false;

            EndNode = pNode;
            return true;
        }

        /// <summary>
        /// Builds a fresh name lookup over Nodes; with duplicate names the first node in list order
        /// wins, unlike the AssetId lookup in BuildModelMap where the last wins. Returns an empty
        /// dictionary when Nodes is null or empty.
        /// </summary>
        public Dictionary<string, Node> GetNodeDictionary()
        {
            Dictionary<string, Node> dict = new Dictionary<string, Node>();
            if (Nodes != null && Nodes.Count > 0)
            {
                foreach (Node node in Nodes)
                {
                    if (!dict.ContainsKey(node.Name))
                        dict.Add(node.Name, node);
                }
            }
            return dict;
        }

        /// <summary>
        /// Lists nodes with exactly one connection whose Direction is 1, meaning the node is the
        /// from-end of its only link. Example: for links A to B and B to C, only A qualifies; B has
        /// two connections and C's only edge has Direction -1. Returns null, not an empty list,
        /// when Nodes is null or empty.
        /// </summary>
        public List<string> GetTipTopNodeList()
		{
			if(Nodes == null || Nodes.Count < 1) return null;

			List<string> pTipTopNodeList = new List<string>();
            foreach (Node node in Nodes)
			{
				if(node.Connections == null || node.Connections.Count != 1)
				{
					continue;
				}
				
				if(node.Connections[0].Direction != 1)
				{
					continue;
				}

				pTipTopNodeList.Add(node.Name);
            }

			return pTipTopNodeList;
        }

        /// <summary>
        /// Lists nodes that have at least one connection and none with Direction 1, so every link
        /// at the node ends there. Example: for links A to B and B to C, only C qualifies; a node
        /// with no connections is skipped. Returns null when Nodes is null or empty. On a
        /// flow-based water map these Directions follow simulated flow.
        /// </summary>
        public List<string> GetDownstreamNodeList()
		{
			if(Nodes == null || Nodes.Count < 1) return null;

			List<string> pTipTopNodeList = new List<string>();
            foreach (Node node in Nodes)
			{
				if(node.Connections == null || node.Connections.Count < 1)
				{
					continue;
				}
				
				bool bFound = true;
				foreach(var link in node.Connections)
				{
					if(link.Direction == 1)
                    {
						bFound = false;
						break;
                    }
				}
				if(!bFound) continue;

				pTipTopNodeList.Add(node.Name);
            }

			return pTipTopNodeList;
        }

        /// <summary>
        /// Depth-first walk from pStartNode that collects the names of links reachable without
        /// crossing a bound link or passing through a valve node. Returns null for a null start,
        /// when any reachable neighbour is in pWaterSourceNodeSet, or on any exception, including
        /// one raised by a null set argument. Valve nodes reached are appended to pClosedVavleList
        /// and end the walk there; entries added before a null return stay in that list. Only the
        /// keys of pValveNodeSet and pBoundLinks are read.
        /// </summary>
        public HashSet<string> IsolateNode(Node pStartNode, HashSet<string> pWaterSourceNodeSet, Dictionary<string, string> pValveNodeSet, Dictionary<string, string> pBoundLinks, HashSet<string> pClosedVavleList,
            string sExcludedLink = "", string sIgnoredValveNode = "")
        {
            if(pStartNode == null) return null;

			HashSet<string> pResult = new HashSet<string>();
            try
            {
				Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);

				while(stack.Count > 0)
                {
					Node node = stack.Pop();
					node.Visited = true;
					
					if(node.Connections == null || node.Connections.Count < 1)
					{
						continue;
					}

					foreach(var pLink in node.Connections)
                    {
						// sExcludedLink is treated as absent in both directions, so nothing beyond
						// it is reached through it.
						if(sExcludedLink == pLink.Name)
                        {
							continue;
                        }

						// Each link has an edge at both ends; once a link is in pResult its
						// reverse edge is skipped here, which stops the walk from pushing the node
						// it came from.
						if(pResult.Contains(pLink.Name))
						{
							continue;
						}

						if(pBoundLinks.ContainsKey(pLink.Name))
						{
							continue;
						}

						Node pNode = pLink.ConnectedNode;

						if(pNode == null)
						{
							continue;
						}

						// The source check runs before the Visited check, so a source node reached
						// through a not-yet-counted link aborts the walk even if it was visited
						// earlier.
						if(pWaterSourceNodeSet.Contains(pNode.Name)) return null;

						// An already visited neighbour closes a loop: the link is counted but the
						// node is not pushed again.
						if(pNode.Visited)
						{
							pResult.Add(pLink.Name);
						}
						else if(pValveNodeSet.ContainsKey(pNode.Name) && sIgnoredValveNode != pNode.Name)
						{
							// A valve node other than sIgnoredValveNode is marked visited but not
							// pushed, so the link into it is included and nothing beyond it is
							// reached; sIgnoredValveNode is walked through like any other node.
							if (!pClosedVavleList.Contains(pNode.Name))
                                pClosedVavleList.Add(pNode.Name);

                            pResult.Add(pLink.Name);
							pNode.Visited = true;
						}
						else
						{
							pResult.Add(pLink.Name);
							// A node reached by two links before it is popped is pushed twice; its
							// second pass finds those links already in pResult and adds nothing
							// new.
							stack.Push(pLink.ConnectedNode);
						}
					}
				}
            }
			catch(Exception)
            {
				return null;
            }

            return pResult;
        }

        /// <summary>
        /// Variant of IsolateNode where closures are links rather than nodes: a link in pBoundLinks
        /// is never crossed or added to the result, and its name goes into pClosedLinkList instead.
        /// There is no valve-node check. A null start, reaching a pWaterSourceNodeSet node or any
        /// exception returns null, leaving earlier pClosedLinkList additions in place.
        /// </summary>
        public HashSet<string> IsolateNodeByLinks(Node pStartNode, HashSet<string> pWaterSourceNodeSet, Dictionary<string, long> pBoundLinks, HashSet<string> pClosedLinkList,
            string sExcludedLink = "")
        {
            if (pStartNode == null) return null;

            HashSet<string> pResult = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);

                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    node.Visited = true;

                    if (node.Connections == null || node.Connections.Count < 1)
                    {
                        continue;
                    }

                    foreach (var pLink in node.Connections)
                    {
                        if (sExcludedLink == pLink.Name)
                        {
                            continue;
                        }

                        if (pResult.Contains(pLink.Name))
                        {
                            continue;
                        }

                        // A bound link is recorded from whichever end reaches it first; because it
                        // never enters pResult, reaching it from the other end only finds it
                        // already listed.
                        if (pBoundLinks.ContainsKey(pLink.Name))
                        {
                            if (!pClosedLinkList.Contains(pLink.Name))
                                pClosedLinkList.Add(pLink.Name);
                        }
                        else
                        {
                            Node pNode = pLink.ConnectedNode;

                            if (pNode == null)
                            {
                                continue;
                            }

                            if (pWaterSourceNodeSet.Contains(pNode.Name)) return null;

                            if (pNode.Visited)
                            {
                                pResult.Add(pLink.Name);
                            }
                            else
                            {
                                pResult.Add(pLink.Name);
                                stack.Push(pLink.ConnectedNode);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return pResult;
        }

        /// <summary>
        /// Same walk as IsolateNode without the source and bound-link checks, so null comes only
        /// from a null start or an exception. pSelectedPipeSet, when given, limits the walk to the
        /// links it names, so any other link is neither crossed nor returned.
        /// </summary>
        public HashSet<string> IsolateNodeWithoughtSource(Node pStartNode, Dictionary<string, string> pValveNodeSet, HashSet<string> pClosedVavleList,
            string sExcludedLink = "", string sIgnoredValveNode = "", HashSet<string>? pSelectedPipeSet = null)
        {
            if (pStartNode == null) return null;

            HashSet<string> pResult = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);

                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    node.Visited = true;

                    if (node.Connections == null || node.Connections.Count < 1)
                    {
                        continue;
                    }

                    foreach (var pLink in node.Connections)
                    {
                        if (sExcludedLink == pLink.Name)
                        {
                            continue;
                        }

                        if (pResult.Contains(pLink.Name))
                        {
                            continue;
                        }

                        // Checked before the neighbour is examined, so a node reached only through
                        // unselected links is never visited.
                        if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(pLink.Name))
                        {
                            continue;
                        }

                        Node pNode = pLink.ConnectedNode;

                        if (pNode == null)
                        {
                            continue;
                        }

                        if (pNode.Visited)
                        {
                            pResult.Add(pLink.Name);
                        }
                        else if (pValveNodeSet.ContainsKey(pNode.Name) && sIgnoredValveNode != pNode.Name)
                        {
                            if (!pClosedVavleList.Contains(pNode.Name))
                                pClosedVavleList.Add(pNode.Name);

                            pResult.Add(pLink.Name);
                            pNode.Visited = true;
                        }
                        else
                        {
                            pResult.Add(pLink.Name);
                            stack.Push(pLink.ConnectedNode);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return pResult;
        }

        /// <summary>
        /// Same walk as the other IsolateNodeWithoughtSource overload, plus one record: when a
        /// valve node is first reached over a link whose base name is in pTransmissionPipes,
        /// pFirstValveDict maps that valve node to the full link name. Nothing is recorded unless
        /// both pTransmissionPipes and pFirstValveDict are given. Because the valve node is then
        /// marked visited, later links into it take the Visited branch and do not overwrite the
        /// entry.
        /// </summary>
        public HashSet<string> IsolateNodeWithoughtSource(Node pStartNode, HashSet<string>? pTransmissionPipes, 
            Dictionary<string, string>? pFirstValveDict, Dictionary<string, string> pValveNodeSet, HashSet<string> pClosedVavleList,
            string sExcludedLink = "", string sIgnoredValveNode = "", HashSet<string>? pSelectedPipeSet = null)
        {
            if (pStartNode == null) return null;

            HashSet<string> pResult = new HashSet<string>();
            try
            {
                Stack<Node> stack = new Stack<Node>();
                stack.Push(pStartNode);

                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    node.Visited = true;

                    if (node.Connections == null || node.Connections.Count < 1)
                    {
                        continue;
                    }

                    foreach (var pLink in node.Connections)
                    {
                        if (sExcludedLink == pLink.Name)
                        {
                            continue;
                        }

                        if (pResult.Contains(pLink.Name))
                        {
                            continue;
                        }

                        if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(pLink.Name))
                        {
                            continue;
                        }

                        Node pNode = pLink.ConnectedNode;

                        if (pNode == null)
                        {
                            continue;
                        }

                        if (pNode.Visited)
                        {
                            pResult.Add(pLink.Name);
                        }
                        else if (pValveNodeSet.ContainsKey(pNode.Name) && sIgnoredValveNode != pNode.Name)
                        {
                            if (!pClosedVavleList.Contains(pNode.Name))
                                pClosedVavleList.Add(pNode.Name);

                            pResult.Add(pLink.Name);
                            pNode.Visited = true;

                            if(pTransmissionPipes != null && pFirstValveDict != null)
                            {
                                string sTempL = pLink.Name; 
                                if(!string.IsNullOrEmpty(sTempL))
                                {
                                    // A link name containing "_PART" after its first character is
                                    // cut with StringHandling.GetFirstToken before the lookup; a
                                    // name starting with "_PART" or lacking it is looked up whole.
                                    int nIndex = sTempL.IndexOf("_PART");
                                    if(nIndex > 0)
                                    {
                                        sTempL = StringHandling.GetFirstToken(sTempL, "_PART");
                                    }

                                    if (pTransmissionPipes.Contains(sTempL))
                                    {
                                        // Stores the full link name, including any "_PART" suffix,
                                        // not the trimmed name used for the lookup.
                                        pFirstValveDict[pNode.Name] = pLink.Name;
                                    }
                                }
                            }
                        }
                        else
                        {
                            pResult.Add(pLink.Name);
                            stack.Push(pLink.ConnectedNode);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return pResult;
        }
    }
}
