/*
 * Looks up junctions, tanks, reservoirs, pipes, pumps and valves of the model by asset ID,
 * returning network indices, elevations, diameters, coordinates, asset types and the links that
 * touch a node. It also fills each element's trace-result dictionary after a water-quality trace
 * run. Node lookups search junctions, then tanks, then reservoirs, and stop at the first match, so
 * an ID shared by a junction and a tank resolves to the junction. GetNodeIndex, GetNetworkIndex,
 * GetNodeElevation and FindAdjacentLinks compare IDs exactly, while the coordinate, point and Find
 * methods compare upper-cased strings, so "j12" can be found by FindNode yet miss in GetNodeIndex.
 * Misses give 0, null or false rather than an exception, and the trace reader uses network indices
 * to address rows of the result arrays.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ConstrainedExecution;


namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {


        /// <summary>
        /// Resolves a pipe's start node to its network index through GetNodeIndex. A null pipe or
        /// an empty FromNodeId yields 0, the same value GetNodeIndex returns for an unknown ID.
        /// </summary>
        public int GetFromNodeIndex(Pipe pPipe)
        {
            int nIndex = 0;
            if (pPipe == null)
                return nIndex;
            string sFromID = pPipe.FromNodeId;

            if (string.IsNullOrEmpty(sFromID))
                return nIndex;

            return GetNodeIndex(sFromID);
        }

        /// <summary>
        /// Mirrors GetFromNodeIndex for the pipe's end node, reading ToNodeId instead. A null pipe,
        /// an empty ID and an unknown ID all return 0.
        /// </summary>
        public int GetToNodeIndex(Pipe pPipe)
        {
            int nIndex = 0;
            if (pPipe == null)
                return nIndex;
            string sFromID = pPipe.ToNodeId;

            if (string.IsNullOrEmpty(sFromID))
                return nIndex;

            return GetNodeIndex(sFromID);
        }

        /// <summary>
        /// Returns the network index of the first junction, tank or reservoir, searched in that
        /// order, whose AssetId equals sID exactly (case-sensitive). It returns 0 when nothing
        /// matches; a null collection is skipped. Links are not searched, so a pipe ID returns 0.
        /// </summary>
        public int GetNodeIndex(string sID)
        {
            int nIndex = 0;
            if (this == null)
                return nIndex;

            if (Junctions != null)
            {
                Junction pJu = Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pJu != null)
                    return pJu.NetworkIndex;
            }

            if (Tanks != null)
            {
                Tank pT = Tanks.FirstOrDefault(p => p.AssetId == sID);
                if (pT != null)
                    return pT.NetworkIndex;
            }

            if (Reservoirs != null)
            {
                Reservoir pR = Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                if (pR != null)
                    return pR.NetworkIndex;
            }

            return nIndex;
        }

        /// <summary>
        /// Does the same kind of lookup, but the caller names one collection through a
        /// WaterAssetType value cast to int, so links can be resolved too. For example, AssetType
        /// Pump searches only Pumps. A type with no case here, or an ID with no match, leaves the
        /// result at 0.
        /// </summary>
        public int GetNetworkIndex(string sID, int AssetType)
        {
            int NetworkIndex = 0;
            if (this == null)
                return NetworkIndex;

            switch (AssetType)
            {
                case (int)WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        Junction pE = Junctions.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        Tank pE = Tanks.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        Reservoir pE = Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        Pump pE = Pumps.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        Valve pE = Valves.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        Pipe pE = Pipes.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
            }

            return NetworkIndex;
        }

        /// <summary>
        /// Extends the lookup to report one geometric value as well: node types copy Elevation,
        /// pipes and valves copy Diameter, and pumps fill neither.
        /// </summary>
        public int GetNetworkIndex(string sID, int AssetType, ref float rDiameter, ref float rElevation)
        {
            int NetworkIndex = 0;
            // Both outputs are cleared first, so a miss or a pump reports 0 instead of whatever
            // value the caller passed in.
            rDiameter = 0;
            rElevation = 0;

            if (this == null)
                return NetworkIndex;

            switch (AssetType)
            {
                case (int)WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        Junction pE = Junctions.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                        {
                            NetworkIndex = pE.NetworkIndex;
                            rElevation = pE.Elevation;
                        }
                    }
                    break;
                case (int)WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        Tank pE = Tanks.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                        {
                            NetworkIndex = pE.NetworkIndex;
                            rElevation = pE.Elevation;
                        }
                    }
                    break;
                case (int)WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        Reservoir pE = Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                        {
                            NetworkIndex = pE.NetworkIndex;
                            rElevation = pE.Elevation;
                        }
                    }
                    break;
                case (int)WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        Pump pE = Pumps.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                            NetworkIndex = pE.NetworkIndex;
                    }
                    break;
                case (int)WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        Valve pE = Valves.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                        {
                            NetworkIndex = pE.NetworkIndex;
                            // Valve diameter is nullable here; when it has no value, rDiameter
                            // stays at the 0 set above.
                            if (pE.Diameter != null)
                                rDiameter = (float)pE.Diameter.Value;
                        }
                    }
                    break;
                case (int)WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        Pipe pE = Pipes.FirstOrDefault(p => p.AssetId == sID);
                        if (pE != null)
                        {
                            NetworkIndex = pE.NetworkIndex;
                            // Pipe diameter is read directly and narrowed to float.
                            rDiameter = (float)pE.Diameter;
                        }
                    }
                    break;
            }
            return NetworkIndex;
        }

        /// <summary>
        /// Searches the three node collections case-insensitively for coordinates. X and Y are
        /// written only on a match, so when the method returns false the caller's values are left
        /// unchanged.
        /// </summary>
        public bool GetNodeCoordinates(string sID, ref double rX, ref double rY)
        {
            if (string.IsNullOrEmpty(sID))
                return false;

            if (this == null)
                return false;

            if (Junctions != null)
            {
                // Both sides are upper-cased, so "r1" matches a node stored as "R1".
                Junction p = Junctions.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }
            if (Tanks != null)
            {
                Tank p = Tanks.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }
            if (Reservoirs != null)
            {
                Reservoir p = Reservoirs.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same case-insensitive node search as GetNodeCoordinates, but returns a new
        /// Vertix built from X, Y and Elevation, or null when the ID is empty or unknown.
        /// </summary>
        public Vertix GetNodePoint(string sID)
        {
            if (string.IsNullOrEmpty(sID))
                return null;

            if (this == null)
                return null;

            if (Junctions != null)
            {
                Junction p = Junctions.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    return new Vertix(p.X, p.Y, p.Elevation);
                }
            }
            if (Tanks != null)
            {
                Tank p = Tanks.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    return new Vertix(p.X, p.Y, p.Elevation);
                }
            }
            if (Reservoirs != null)
            {
                Reservoir p = Reservoirs.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    return new Vertix(p.X, p.Y, p.Elevation);
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the same search and outputs as GetNodeCoordinates; X and Y are set only when it
        /// returns true.
        /// </summary>
        public bool FindNode(string sID, ref double rX, ref double rY)
        {
            if (string.IsNullOrEmpty(sID))
                return false;

            if (this == null)
                return false;

            if (Junctions != null)
            {
                Junction p = Junctions.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }
            if (Tanks != null)
            {
                Tank p = Tanks.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }
            if (Reservoirs != null)
            {
                Reservoir p = Reservoirs.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    rX = p.X;
                    rY = p.Y;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports which node collection matched and returns the AssetId with its stored casing.
        /// For example, searching "j5" returns "J5" if that is how the junction is stored. Both
        /// outputs are untouched on false.
        /// </summary>
        public bool FindNode(string sID, ref int nAssetType, ref string sAssetID)
        {
            if (string.IsNullOrEmpty(sID))
                return false;

            if (this == null)
                return false;

            if (Junctions != null)
            {
                Junction p = Junctions.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Junction;
                    sAssetID = p.AssetId;
                    return true;
                }
            }
            if (Tanks != null)
            {
                Tank p = Tanks.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Tank;
                    sAssetID = p.AssetId;
                    return true;
                }
            }
            if (Reservoirs != null)
            {
                Reservoir p = Reservoirs.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Reservoir;
                    sAssetID = p.AssetId;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Works as the link counterpart of FindNode. It searches pipes, then pumps, then valves
        /// case-insensitively, and returns the matched type, the stored ID and both end-node IDs.
        /// The outputs are untouched when it returns false.
        /// </summary>
        public bool FindLink(string sID, ref int nAssetType, ref string sAssetID, ref string sFromID, ref string sToID)
        {
            if (string.IsNullOrEmpty(sID))
                return false;

            if (this == null)
                return false;

            if (Pipes != null)
            {
                Pipe p = Pipes.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Pipe;
                    sAssetID = p.AssetId;
                    sFromID = p.FromNodeId;
                    sToID = p.ToNodeId;
                    return true;
                }
            }
            if (Pumps != null)
            {
                Pump p = Pumps.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Pump;

                    sAssetID = p.AssetId;
                    sFromID = p.FromNodeId;
                    sToID = p.ToNodeId;
                    return true;
                }
            }
            if (Valves != null)
            {
                Valve p = Valves.FirstOrDefault(p => p.AssetId.ToUpper() == sID.ToUpper());
                if (p != null)
                {
                    nAssetType = (int)WaterAssetType.Valve;

                    sAssetID = p.AssetId;
                    sFromID = p.FromNodeId;
                    sToID = p.ToNodeId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the AssetIds of the pipes, pumps and valves whose start or end node equals sID
        /// exactly, listing pipes first, then pumps, then valves.
        /// </summary>
        public bool FindAdjacentLinks(string sID, ref List<string> pList)
        {
            if (string.IsNullOrEmpty(sID))
                return false;

            if (this == null)
                return false;

            // The caller's list is replaced, not appended to, so earlier contents are dropped.
            // From here the method returns true even when no link touches the node, so false only
            // signals an empty ID.
            pList = new List<string>();
            if (Pipes != null)
            {
                // The Where test runs once per link, so a link with both ends on sID is still
                // added only once.
                var pPipes = Pipes.Where(p => p.FromNodeId == sID || p.ToNodeId == sID).ToList();
                if (pPipes != null && pPipes.Count > 0)
                {
                    foreach (Pipe p in pPipes)
                    {
                        pList.Add(p.AssetId);
                    }
                }
            }
            if (Pumps != null)
            {
                var pPumps = Pumps.Where(p => p.FromNodeId == sID || p.ToNodeId == sID).ToList();
                if (pPumps != null && pPumps.Count > 0)
                {
                    foreach (Pump p in pPumps)
                    {
                        pList.Add(p.AssetId);
                    }
                }
            }
            if (Valves != null)
            {
                var pValves = Valves.Where(p => p.FromNodeId == sID || p.ToNodeId == sID).ToList();
                if (pValves != null && pValves.Count > 0)
                {
                    foreach (Valve p in pValves)
                    {
                        pList.Add(p.AssetId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the elevation of the first junction, tank or reservoir whose AssetId matches sID
        /// exactly. An unknown ID returns 0, the same value as a node at elevation 0.
        /// </summary>
        public float GetNodeElevation(string sID)
        {
            if (Junctions != null && Junctions.Count > 0)
            {
                Junction pJu = Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pJu != null)
                    return pJu.Elevation;
            }

            if (Tanks != null && Tanks.Count > 0)
            {
                Tank pT = Tanks.FirstOrDefault(p => p.AssetId == sID);
                if (pT != null)
                    return pT.Elevation;
            }

            if (Reservoirs != null && Reservoirs.Count > 0)
            {
                Reservoir pR = Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                if (pR != null)
                    return pR.Elevation;
            }

            return 0;
        }

        /// <summary>
        /// 读取多节点追踪分析结果
        /// </summary>
        public bool ReadOutputMultiTraceResults(string sMultiTraceFile, int nTimeStep, ref string sErrMessage)
        {
            if (this == null)
                return false;
            List<string> pTempList = null;
            // Trace node IDs come from TraceNodeId split on a comma, and only when the quality
            // option is Trace or Multi_Trace. Any other setting leaves the list null, and the
            // method returns false.
            if (this.OptionQuality != null && (this.OptionQuality.QualityType == QualType.Multi_Trace ||
                this.OptionQuality.QualityType == QualType.Trace) && !string.IsNullOrEmpty(this.OptionQuality.TraceNodeId))
                pTempList = StringHandling.Str2List(this.OptionQuality.TraceNodeId, ",");

            if (pTempList == null || pTempList.Count < 1)
                return false;

            // The first listed node's results are taken from each element's own Output rather than
            // from a file. For the list N1, N7, N9: N1 comes from Output, N7 from the file ending
            // in 1.json and N9 from the one ending in 2.json.
            string sTraceNode = pTempList[0];

            if (this.Junctions != null)
            {
                foreach (Junction ju in Junctions)
                {
                    if (ju == null || ju.Output == null || ju.Output.Count < 1)
                        continue;

                    // A fresh dictionary replaces any dictionary left from an earlier call, so
                    // earlier trace values are dropped. The Multi_Trace loops below add into these
                    // dictionaries, so this pass must run first.
                    ju.TraceOutput = new Dictionary<string, float>();
                    // Only Output[0], the first entry of the element's result list, is read here,
                    // whatever nTimeStep is.
                    ju.TraceOutput.Add(sTraceNode, ju.Output[0]["Quality"]);
                }
            }
            if (this.Tanks != null)
            {
                foreach (Tank tank in Tanks)
                {
                    if (tank == null || tank.Output == null || tank.Output.Count < 1)
                        continue;

                    tank.TraceOutput = new Dictionary<string, float>();
                    // Tanks, reservoirs and each link collection follow the same pattern as
                    // junctions, keyed by the first trace node.
                    tank.TraceOutput.Add(sTraceNode, tank.Output[0]["Quality"]);
                }
            }
            if (this.Reservoirs != null)
            {
                foreach (Reservoir res in Reservoirs)
                {
                    if (res == null || res.Output == null || res.Output.Count < 1)
                        continue;

                    res.TraceOutput = new Dictionary<string, float>();
                    res.TraceOutput.Add(sTraceNode, res.Output[0]["Quality"]);
                }
            }
            if (this.Pumps != null)
            {
                foreach (Pump pump in Pumps)
                {
                    if (pump == null || pump.Output == null || pump.Output.Count < 1)
                        continue;

                    pump.TraceOutput = new Dictionary<string, float>();
                    pump.TraceOutput.Add(sTraceNode, pump.Output[0]["Quality"]);
                }
            }
            if (this.Valves != null)
            {
                foreach (Valve valve in Valves)
                {
                    if (valve == null || valve.Output == null || valve.Output.Count < 1)
                        continue;

                    valve.TraceOutput = new Dictionary<string, float>();
                    valve.TraceOutput.Add(sTraceNode, valve.Output[0]["Quality"]);
                }
            }
            if (this.Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if (pipe == null || pipe.Output == null || pipe.Output.Count < 1)
                        continue;

                    pipe.TraceOutput = new Dictionary<string, float>();
                    pipe.TraceOutput.Add(sTraceNode, pipe.Output[0]["Quality"]);
                }
            }

            // Plain Trace stops after the first node, while Multi_Trace goes on with the remaining
            // IDs. OptionQuality is non-null here, because the method would already have returned
            // if the list had not been built.
            if (this.OptionQuality.QualityType == QualType.Multi_Trace)
            {
                for (int i = 1; i < pTempList.Count; i++)
                {
                    // A file name is the given prefix plus the list position plus ".json"; for
                    // example, prefix "run" and i = 2 gives "run2.json". A missing file or a null
                    // read is skipped, so that node's key is simply absent from the dictionaries.
                    string sMultiTraceResultFile = sMultiTraceFile + i.ToString() + ".json";
                    if (!System.IO.File.Exists(sMultiTraceResultFile))
                        continue;

                    MultiTraceResult multiTraceResult = MultiTraceResult.ReadData(sMultiTraceResultFile);
                    if (multiTraceResult == null)
                        continue;

                    //节点
                    sTraceNode = pTempList[i];
                    // An empty entry in the list, such as from "N1,,N9", is skipped after its file
                    // has been read.
                    if (string.IsNullOrEmpty(sTraceNode))
                        continue;

                    //参数
                    if (this.Junctions != null)
                    {
                        foreach (Junction ju in Junctions)
                        {
                            // Inactive elements and elements without Output are skipped. The
                            // Output test matches the first pass, so any element that reaches the
                            // Add below has a dictionary from that pass.
                            if (!ju.Active || ju.Output == null || ju.Output.Count < 1)
                                continue;

                            // NetworkIndex is treated as 1-based: an element with NetworkIndex 5
                            // reads row 4 of NodeQuality, column nTimeStep. If the list repeats a
                            // trace node ID, Dictionary.Add throws on the second insert of that
                            // key.
                            ju.TraceOutput.Add(sTraceNode, multiTraceResult.NodeQuality[ju.NetworkIndex - 1, nTimeStep]);
                        }
                    }
                    if (this.Tanks != null)
                    {
                        foreach (Tank tank in Tanks)
                        {
                            if (!tank.Active || tank.Output == null || tank.Output.Count < 1)
                                continue;

                            tank.TraceOutput.Add(sTraceNode, multiTraceResult.NodeQuality[tank.NetworkIndex - 1, nTimeStep]);
                        }
                    }
                    if (this.Reservoirs != null)
                    {
                        foreach (Reservoir res in Reservoirs)
                        {
                            if (!res.Active || res.Output == null || res.Output.Count < 1)
                                continue;

                            res.TraceOutput.Add(sTraceNode, multiTraceResult.NodeQuality[res.NetworkIndex - 1, nTimeStep]);
                        }
                    }
                    if (this.Pumps != null)
                    {
                        foreach (Pump pump in Pumps)
                        {
                            if (!pump.Active || pump.Output == null || pump.Output.Count < 1)
                                continue;

                            // Links read LinkQuality instead of NodeQuality, indexed the same way
                            // by NetworkIndex - 1 and nTimeStep.
                            pump.TraceOutput.Add(sTraceNode, multiTraceResult.LinkQuality[pump.NetworkIndex - 1, nTimeStep]);
                        }
                    }
                    if (this.Valves != null)
                    {
                        foreach (Valve valve in Valves)
                        {
                            if (!valve.Active || valve.Output == null || valve.Output.Count < 1)
                                continue;

                            valve.TraceOutput.Add(sTraceNode, multiTraceResult.LinkQuality[valve.NetworkIndex - 1, nTimeStep]);
                        }
                    }
                    if (this.Pipes != null)
                    {
                        foreach (Pipe pipe in Pipes)
                        {
                            if (!pipe.Active || pipe.Output == null || pipe.Output.Count < 1)
                                continue;

                            pipe.TraceOutput.Add(sTraceNode, multiTraceResult.LinkQuality[pipe.NetworkIndex - 1, nTimeStep]);
                        }
                    }

                }




            }


            // Returns true once the first node's values are set, even if no additional trace file
            // was found or read.
            return true;
        }
    }
}
