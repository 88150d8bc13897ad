/*
 * Edits and queries the asset lists of a water model. The lists are Junctions, Tanks, Reservoirs,
 * Pipes, Pumps, Valves, Patterns, Curves and Controls, and every method here reads or writes them.
 * Most methods treat a null list as empty, and the methods that add items create the list on first
 * write. MergeModel copies another model's items in and builds a report of the IDs it skipped;
 * InsertAsset and UpdateGeometry place single assets using vertex lists. For connectivity,
 * GetConnectedDictionary turns a field type into a direction with GetFieldTypeDirection, then
 * builds either a link-to-nodes map or a node-to-links map. Static helpers create blank assets and
 * work out hidden field names from category visibility flags.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// Class for holding Water model asset information.
    /// It does not hold model info such as AssetManager.UID, InfoTable.Timer, etc,
    /// which are located in other classes.
    /// </summary>
    public partial class WaterModelInfo
    {

        #region Public methods

        // 1. Methods associated with the model list
        // <summary> Merge the contents of this object with the provided model object. </summary>
        public bool MergeModel(WaterModelInfo pModelInfo, ref string sDupliatedList)
        {
            // A null source returns false and leaves sDupliatedList untouched. Otherwise the
            // report is reset here, so earlier content is discarded, and the method returns true
            // even when duplicates were skipped.
            if (pModelInfo == null) return false;
            sDupliatedList = "";
            // Holds the duplicate IDs of one section at a time and is cleared before each section,
            // so every heading lists only its own IDs.
            string sDuplicates = "";
            // Patterns
            if (pModelInfo.Patterns != null)
            {
                // The target list is created on demand, so a model with no patterns yet can still
                // receive them.
                if (Patterns == null) Patterns = new List<Pattern>();
                foreach (Pattern p in pModelInfo.Patterns)
                {
                    // Searches the live list, which grows as items are added, so two incoming
                    // patterns with the same ID produce one addition and one duplicate report.
                    Pattern? pPat = Patterns.FirstOrDefault(o => o.ID == p.ID);
                    if (pPat != null) 
                    {
                        // On a clash the existing pattern is kept and the incoming one is dropped;
                        // nothing is overwritten.
                        sDuplicates += p.ID + "\n";
                    }
                    else Patterns.Add(p);
                }
            }
            // A heading is added only when a duplicate was seen; for example, IDs P1 and P2 append
            // "\nExisting pattern(s) found:\nP1\nP2\n".
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting pattern(s) found:\n" + sDuplicates; }

            // Curves
            sDuplicates = "";
            if (pModelInfo.Curves != null)
            {
                if (Curves == null) Curves = new List<Curve>();
                foreach (Curve p in pModelInfo.Curves)
                {
                    // Curves follow the pattern rule: matched by ID against the growing list, the
                    // first one wins, and later clashes are reported.
                    Curve? pCur = Curves.FirstOrDefault(o => o.ID == p.ID);
                    if (pCur != null)
                    {
                        sDuplicates += p.ID + "\n";
                    }
                    else Curves.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting curve(s) found:\n" + sDuplicates; }

            // Junctions
            sDuplicates = "";
            if (pModelInfo.Junctions != null)
            {
                if (Junctions == null) Junctions = new List<Junction>();
                // The dictionary is built once before the loop and the loop never adds to it, so
                // incoming junctions are checked only against junctions present before the merge.
                // Two incoming junctions sharing an AssetId are therefore both added.
                Dictionary<string, Junction> dict = GetJunctionDictionary();
                foreach (Junction pJ in pModelInfo.Junctions)
                {
                    if (dict.ContainsKey(pJ.AssetId))
                    {
                        sDuplicates += pJ.AssetId + "\n";
                        continue;
                    }
                    else Junctions.Add(pJ);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting junction(s) found:\n" + sDuplicates; }

            // Tanks
            sDuplicates = "";
            if (pModelInfo.Tanks != null)
            {
                if (Tanks == null) Tanks = new List<Tank>();
                foreach (Tank p in pModelInfo.Tanks)
                {
                    // Tanks and reservoirs share one ID space: an incoming tank whose AssetId
                    // matches an existing reservoir is reported and skipped before the tank list
                    // is even checked.
                    if (Reservoirs != null)
                    {
                        Reservoir? pRes = Reservoirs.FirstOrDefault(o => o.AssetId == p.AssetId);
                        if (pRes != null) { sDuplicates += pRes.AssetId + "\n"; continue; }
                    }
                    // The tank list grows inside the loop, so a repeated ID within the incoming
                    // tanks is caught here.
                    Tank? pTank = Tanks.FirstOrDefault(o => o.AssetId == p.AssetId);
                    if (pTank != null) { sDuplicates += pTank.AssetId + "\n"; }
                    else Tanks.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting tank(s) found:\n" + sDuplicates; }

            // Reservoirs
            sDuplicates = "";
            if (pModelInfo.Reservoirs != null)
            {
                if (Reservoirs == null) Reservoirs = new List<Reservoir>();
                foreach (Reservoir p in pModelInfo.Reservoirs)
                {
                    // This mirrors the tank check and runs after the tank section, so the tanks
                    // searched here include the ones just merged above.
                    if (Tanks != null)
                    {
                        Tank? pTank = Tanks.FirstOrDefault(o => o.AssetId == p.AssetId);
                        if (pTank != null) { sDuplicates += p.AssetId + "\n"; continue; }
                    }
                    Reservoir? pRes = Reservoirs.FirstOrDefault(o => o.AssetId == p.AssetId);
                    if (pRes != null) { sDuplicates += pRes.AssetId + "\n"; }
                    else Reservoirs.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting reservoir(s) found:\n" + sDuplicates; }

            // Pipes
            sDuplicates = "";
            if (pModelInfo.Pipes != null)
            {
                if (Pipes == null) Pipes = new List<Pipe>();
                // As with junctions, this lookup is taken once before the loop and is not updated
                // as pipes are appended.
                var dict = GetPipeDictionary(false);
                foreach (Pipe pP in pModelInfo.Pipes)
                {
                    if (dict.ContainsKey(pP.AssetId))
                    {
                        sDuplicates += pP.AssetId + "\n";
                        continue;
                    }
                    else Pipes.Add(pP);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting pipe(s) found:\n" + sDuplicates; }

            // Pumps
            sDuplicates = "";
            if (pModelInfo.Pumps != null)
            {
                if (Pumps == null) Pumps = new List<Pump>();
                foreach (Pump p in pModelInfo.Pumps)
                {
                    // Pumps are matched by AssetId against the growing list; the existing pump is
                    // kept and its ID is reported.
                    Pump? pP = Pumps.FirstOrDefault(o => o.AssetId == p.AssetId);
                    if (pP != null) { sDuplicates += pP.AssetId + "\n"; }
                    else Pumps.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting pump(s) found:\n" + sDuplicates; }

            // Valves
            sDuplicates = "";
            if (pModelInfo.Valves != null)
            {
                if (Valves == null) Valves = new List<Valve>();
                foreach (Valve p in pModelInfo.Valves)
                {
                    // Valves use the same rule as pumps.
                    Valve? pV = Valves.FirstOrDefault(o => o.AssetId == p.AssetId);
                    if (pV != null) { sDuplicates += pV.AssetId + "\n"; }
                    else Valves.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting valve(s) found:\n" + sDuplicates; }

            // Controls
            sDuplicates = "";
            if (pModelInfo.Controls != null)
            {
                if (Controls == null) Controls = new List<Control>();
                foreach (Control p in pModelInfo.Controls)
                {
                    // Controls carry no ID here, so they are matched by the text GetStatement
                    // produces; two controls count as duplicates only when those strings are
                    // exactly equal.
                    Control? pC = Controls.FirstOrDefault(o => o.GetStatement() == p.GetStatement());
                    if (pC != null) 
                    {
                        sDuplicates += p.GetStatement() + "\n";
                    }
                    else Controls.Add(p);
                }
            }
            if (!string.IsNullOrEmpty(sDuplicates)) { sDupliatedList += "\nExisting control(s) found:\n" + sDuplicates; }

            // A true result means the merge ran, not that it was free of duplicates; callers
            // should check sDupliatedList for a non-empty value.
            return true;
        }

        /// <summary>
        /// Creates empty lists for the eight asset, pattern and curve collections. Controls is not
        /// among them and can still be null afterwards.
        /// </summary>
        public void ForceInit()
        {
            if (Junctions == null) Junctions = new List<Junction>();
            if (Tanks == null) Tanks = new List<Tank>();
            if (Reservoirs == null) Reservoirs = new List<Reservoir>();
            if (Pipes == null) Pipes = new List<Pipe>();
            if (Pumps == null) Pumps = new List<Pump>();
            if (Valves == null) Valves = new List<Valve>();
            if (Patterns == null) Patterns = new List<Pattern>();
            if (Curves == null) Curves = new List<Curve>();
        }

        // <summary> Returns total number of model assets (vertices and links) </summary>
        public int TotalAssets()
        {
            // Counts node and link assets only; patterns, curves and controls are excluded, and a
            // null list adds zero.
            int n = 0;
            if (Junctions != null) n += Junctions.Count;
            if (Tanks != null) n += Tanks.Count;
            if (Reservoirs != null) n += Reservoirs.Count;
            if (Pipes != null) n += Pipes.Count;
            if (Pumps != null) n += Pumps.Count;
            if (Valves != null) n += Valves.Count;
            return n;
        }

        // <summary> Sets active flag as true for all assets </summary>
        public bool ActivateAll()
        {
            // Sets Active on every node and link; this matters to the connectivity builders when
            // bActiveOnly is true. The result is always true.
            if (Junctions != null) Junctions.ForEach(p => p.Active = true);
            if (Tanks != null) Tanks.ForEach(p => p.Active = true);
            if (Reservoirs != null) Reservoirs.ForEach(p => p.Active = true);
            if (Pipes != null) Pipes.ForEach(p => p.Active = true);
            if (Pumps != null) Pumps.ForEach(p => p.Active = true);
            if (Valves != null) Valves.ForEach(p => p.Active = true);

            return true;
        }

        /// <summary> Returns total number of links </summary>
        public int TotalLinks()
        {
            // Sums pipes, pumps and valves; for example, 5 pipes, a null pump list and 2 valves
            // give 7.
            int n = 0;
            if (Pipes != null) n += Pipes.Count;
            if (Pumps != null) n += Pumps.Count;
            if (Valves != null) n += Valves.Count;
            return n;
        }

        /// <summary> Checks if the model has a specific asset type </summary>
        public bool HasAssets(WaterAssetType nAssetType)
        {
            // Any asset type outside the six handled cases falls through to false.
            switch (nAssetType)
            {
                case WaterAssetType.Junction: return Junctions != null && Junctions.Count > 0;
                case WaterAssetType.Tank: return Tanks != null && Tanks.Count > 0;
                case WaterAssetType.Reservoir: return Reservoirs != null && Reservoirs.Count > 0;
                case WaterAssetType.Pump: return Pumps != null && Pumps.Count > 0;
                case WaterAssetType.Valve: return Valves != null && Valves.Count > 0;
                case WaterAssetType.Pipe: return Pipes != null && Pipes.Count > 0;
            }
            return false;
        }

        /// <summary> Checks if the model is empty </summary>
        public bool IsModelEmpty()
        {
            // Only the six asset lists are examined, so a model holding just patterns, curves or
            // controls is reported as empty.
            if (Tanks != null && Tanks.Count > 0) return false;
            if (Reservoirs != null && Reservoirs.Count > 0) return false;
            if (Pipes != null && Pipes.Count > 0) return false;
            if (Junctions != null && Junctions.Count > 0) return false;
            if (Pumps != null && Pumps.Count > 0) return false;
            if (Valves != null && Valves.Count > 0) return false;
            return true;
        }

        /// <summary> Update the geometry of the given asset </summary>
        public static void UpdateGeometry(object oAsset, List<Vertix> pVertixList)
        {
            // Can be a node or link ...
            if (oAsset == null || pVertixList == null || pVertixList.Count < 1) return;

            // Node types take only the X and Y of the first vertex and ignore the rest. Link types
            // take the whole list as their Points. An object of any other type is left unchanged
            // without error.
            if (oAsset is Junction)
            {
                Junction pJunction = (Junction)oAsset;
                pJunction.X = pVertixList[0].X; pJunction.Y = pVertixList[0].Y;
            }
            else if (oAsset is Pipe)
            {
                Pipe pPipe = (Pipe)oAsset;
                pPipe.Points = pVertixList;
            }
            else if (oAsset is Tank)
            {
                Tank pTank = (Tank)oAsset;
                pTank.X = pVertixList[0].X; pTank.Y = pVertixList[0].Y;
            }
            else if (oAsset is Reservoir)
            {
                Reservoir pReservoir = (Reservoir)oAsset;
                pReservoir.X = pVertixList[0].X; pReservoir.Y = pVertixList[0].Y;
            }
            else if (oAsset is Pump)
            {
                Pump pPump = (Pump)oAsset;
                pPump.Points = pVertixList;
            }
            else if (oAsset is Valve)
            {
                Valve pValve = (Valve)oAsset;
                pValve.Points = pVertixList;
            }
        }

        /// <summary> Insert a new asset to the model </summary>
        public void InsertAsset(WaterAssetType nAssetType, object pAsset, string sAssetID, List<Vertix> pVertixList)
        {
            // Returns silently on a null asset or an empty vertex list, so nothing is added in
            // those cases.
            if (pAsset == null) return; // Invalid pointer to the asset!
            if (pVertixList == null || pVertixList.Count < 1) return;
            // Initialize the asset with the relevant shape / geometry
            switch (nAssetType)
            {
                // Each branch casts pAsset to the type that nAssetType names, so a mismatched
                // object throws InvalidCastException. The asset's AssetId is overwritten with
                // sAssetID, and no check against existing IDs is made.
                case WaterAssetType.Junction:
                    if (Junctions == null) Junctions = new List<Junction>();
                    Junction pJunction = (Junction)pAsset;
                    pJunction.AssetId = sAssetID;
                    pJunction.X = pVertixList[0].X; pJunction.Y = pVertixList[0].Y;
                    Junctions.Add(pJunction);
                    break;
                case WaterAssetType.Tank:
                    if (Tanks == null) Tanks = new List<Tank>();
                    Tank pTank = (Tank)pAsset;
                    pTank.AssetId = sAssetID;
                    pTank.X = pVertixList[0].X; pTank.Y = pVertixList[0].Y;
                    Tanks.Add(pTank);
                    break;
                case WaterAssetType.Reservoir:
                    if (Reservoirs == null) Reservoirs = new List<Reservoir>();
                    Reservoir pReservoir = (Reservoir)pAsset;
                    pReservoir.AssetId = sAssetID;
                    pReservoir.X = pVertixList[0].X; pReservoir.Y = pVertixList[0].Y;
                    Reservoirs.Add(pReservoir);
                    break;
                // Link types store the full vertex list as their Points, while node types keep
                // only the first vertex as X and Y.
                case WaterAssetType.Pump:
                    if (Pumps == null) Pumps = new List<Pump>();
                    Pump pPump = (Pump)pAsset;
                    pPump.AssetId = sAssetID;
                    pPump.Points = pVertixList;
                    Pumps.Add(pPump);
                    break;
                case WaterAssetType.Valve:
                    if (Valves == null) Valves = new List<Valve>();
                    Valve pValve = (Valve)pAsset;
                    pValve.AssetId = sAssetID;
                    pValve.Points = pVertixList;
                    Valves.Add(pValve);
                    break;
                // An nAssetType outside these six cases matches no branch, so the asset is neither
                // initialised nor added.
                case WaterAssetType.Pipe:
                    if (Pipes == null) Pipes = new List<Pipe>();
                    Pipe pPipe = (Pipe)pAsset;
                    pPipe.AssetId = sAssetID;
                    pPipe.Points = pVertixList;
                    Pipes.Add(pPipe);
                    break;
            }
        }


        #region Connectivity check

        /// <summary> Node ID list associated with relevant links </summary>
        /// <param name="nDirection"> Direction% incoming (1) or outgoing (-1), both (0) </param>
        private Dictionary<string, List<string>> GetNodeLinkIDs(int nDirection, int nAssetType = -1, bool bActiveOnly = false)
        {
            // Keys are node IDs and values are the IDs of links touching them. Direction 1 files a
            // link under its ToNodeId, -1 under its FromNodeId, and 0 under both. For example,
            // pipe P1 from J1 to J2 gives {J2:[P1], J1:[P1]} for direction 0 and {J2:[P1]} for
            // direction 1. Any direction other than -1, 0 or 1 yields an empty map.
            Dictionary<string, List<string>> pConn = new Dictionary<string, List<string>>();
            // 1. Links list:
            if (nAssetType == -1 || nAssetType == (int)WaterAssetType.Pipe)
            {
                if (Pipes != null)
                {
                    foreach (Pipe pL in Pipes)
                    {
                        if (bActiveOnly && !pL.Active) continue;
                        // Links without an AssetId are skipped entirely. In direction 0, a link
                        // whose two ends are the same node is listed twice under that node.
                        if (string.IsNullOrEmpty(pL.AssetId)) continue;

                        if (nDirection == 0 || nDirection == 1)
                        {
                            if (!string.IsNullOrEmpty(pL.ToNodeId))
                            {
                                if (!pConn.ContainsKey(pL.ToNodeId)) pConn[pL.ToNodeId] = new List<string>();
                                pConn[pL.ToNodeId].Add(pL.AssetId);
                            }
                        }
                        if (nDirection == 0 || nDirection == -1)
                        {
                            if (!string.IsNullOrEmpty(pL.FromNodeId))
                            {
                                if (!pConn.ContainsKey(pL.FromNodeId)) pConn[pL.FromNodeId] = new List<string>();
                                pConn[pL.FromNodeId].Add(pL.AssetId);
                            }
                        }
                    }
                }
            }
            // Pumps are gathered by the same rules; an nAssetType of -1 merges pipes, pumps and
            // valves into one map.
            if (nAssetType == -1 || nAssetType == (int)WaterAssetType.Pump)
            {
                if (Pumps != null)
                {
                    foreach (Pump pL in Pumps)
                    {
                        if (bActiveOnly && !pL.Active) continue;
                        if (string.IsNullOrEmpty(pL.AssetId)) continue;

                        if (nDirection == 0 || nDirection == 1)
                        {
                            if (!string.IsNullOrEmpty(pL.ToNodeId))
                            {
                                if (!pConn.ContainsKey(pL.ToNodeId)) pConn[pL.ToNodeId] = new List<string>();
                                pConn[pL.ToNodeId].Add(pL.AssetId);
                            }
                        }
                        if (nDirection == 0 || nDirection == -1)
                        {
                            if (!string.IsNullOrEmpty(pL.FromNodeId))
                            {
                                if (!pConn.ContainsKey(pL.FromNodeId)) pConn[pL.FromNodeId] = new List<string>();
                                pConn[pL.FromNodeId].Add(pL.AssetId);
                            }
                        }
                    }
                }
            }
            // Valves are gathered by the same rules; passing a node type here matches none of the
            // three blocks and gives an empty map.
            if (nAssetType == -1 || nAssetType == (int)WaterAssetType.Valve)
            {
                if (Valves != null)
                {
                    foreach (Valve pL in Valves)
                    {
                        if (bActiveOnly && !pL.Active) continue;
                        if (string.IsNullOrEmpty(pL.AssetId)) continue;

                        if (nDirection == 0 || nDirection == 1)
                        {
                            if (!string.IsNullOrEmpty(pL.ToNodeId))
                            {
                                if (!pConn.ContainsKey(pL.ToNodeId)) pConn[pL.ToNodeId] = new List<string>();
                                pConn[pL.ToNodeId].Add(pL.AssetId);
                            }
                        }
                        if (nDirection == 0 || nDirection == -1)
                        {
                            if (!string.IsNullOrEmpty(pL.FromNodeId))
                            {
                                if (!pConn.ContainsKey(pL.FromNodeId)) pConn[pL.FromNodeId] = new List<string>();
                                pConn[pL.FromNodeId].Add(pL.AssetId);
                            }
                        }
                    }
                }
            }
            return pConn;
        }

        /// <summary>
        /// Keys are link IDs and values are node IDs. Direction 1 adds the FromNodeId, -1 adds the
        /// ToNodeId, and 0 adds both, in that order. For example, P1 from J1 to J2 gives {P1:[J1,
        /// J2]}. The from node is skipped when empty, but the to node is added as is, so null or
        /// empty entries can appear.
        /// </summary>
        private Dictionary<string, List<string>> GetLinkNodeIDs(int nDirection, bool bActiveOnly = false)
        {
            Dictionary<string, List<string>> pConn = new Dictionary<string, List<string>>();
            // 1. Links list:
            if (Pipes != null)
            {
                foreach (Pipe pL in Pipes)
                {
                    if (bActiveOnly && !pL.Active) continue;
                    if (string.IsNullOrEmpty(pL.AssetId)) continue;

                    if (nDirection == 0 || nDirection == 1)
                    {
                        if (!string.IsNullOrEmpty(pL.FromNodeId))
                        {
                            if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                            pConn[pL.AssetId].Add(pL.FromNodeId);
                        }
                    }
                    if (nDirection == 0 || nDirection == -1)
                    {
                        if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                        pConn[pL.AssetId].Add(pL.ToNodeId);
                    }
                }
            }
            // Pumps are added to the same map as pipes, so a pump and a pipe sharing an AssetId
            // end up in one combined node list.
            if (Pumps != null)
            {
                foreach (Pump pL in Pumps)
                {
                    if (bActiveOnly && !pL.Active) continue;
                    if (string.IsNullOrEmpty(pL.AssetId)) continue;
                    if (nDirection == 0 || nDirection == 1)
                    {
                        if (!string.IsNullOrEmpty(pL.FromNodeId))
                        {
                            if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                            pConn[pL.AssetId].Add(pL.FromNodeId);
                        }
                    }
                    if (nDirection == 0 || nDirection == -1)
                    {
                        if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                        pConn[pL.AssetId].Add(pL.ToNodeId);
                    }
                }
            }
            // Valves are gathered by the same rules as pipes and pumps.
            if (Valves != null)
            {
                foreach (Valve pL in Valves)
                {
                    if (bActiveOnly && !pL.Active) continue;
                    if (string.IsNullOrEmpty(pL.AssetId)) continue;
                    if (nDirection == 0 || nDirection == 1)
                    {
                        if (!string.IsNullOrEmpty(pL.FromNodeId))
                        {
                            if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                            pConn[pL.AssetId].Add(pL.FromNodeId);
                        }
                    }
                    if (nDirection == 0 || nDirection == -1)
                    {
                        if (!pConn.ContainsKey(pL.AssetId)) pConn[pL.AssetId] = new List<string>();
                        pConn[pL.AssetId].Add(pL.ToNodeId);
                    }
                }
            }
            return pConn;
        }

        /// <summary>
        /// Maps a node field type to a direction for the connectivity builders. IN, INSTARR and
        /// INSTMAX give -1; NUMINCOM, CAPRIORITY and INSTVALVE give 1; every other value gives 0,
        /// which means both directions.
        /// </summary>
        private int GetFieldTypeDirection(WaterNodeFieldType nFldType)
        {
            int nDirection = 0;
            switch (nFldType)
            {
                case WaterNodeFieldType.WATERAT_IN:
                case WaterNodeFieldType.WATERAT_INSTARR:
                case WaterNodeFieldType.WATERAT_INSTMAX:
                    nDirection = -1;
                    break;
                case WaterNodeFieldType.WATERAT_NUMINCOM:
                case WaterNodeFieldType.WATERAT_CAPRIORITY:
                case WaterNodeFieldType.WATERAT_INSTVALVE:
                    nDirection = 1;
                    break;
            }
            return nDirection;
        }

        /// <summary>
        /// The same mapping for link field types, so fields that share a name get the same
        /// direction whether they belong to a node or a link.
        /// </summary>
        private int GetFieldTypeDirection(WaterLinkFieldType nFldType)
        {
            int nDirection = 0;
            switch (nFldType)
            {
                case WaterLinkFieldType.WATERAT_IN:
                case WaterLinkFieldType.WATERAT_INSTARR:
                case WaterLinkFieldType.WATERAT_INSTMAX:
                    nDirection = -1;
                    break;
                case WaterLinkFieldType.WATERAT_NUMINCOM:
                case WaterLinkFieldType.WATERAT_CAPRIORITY:
                case WaterLinkFieldType.WATERAT_INSTVALVE:
                    nDirection = 1;
                    break;
            }
            return nDirection;
        }

        //. Gets the connectivity id dictionary
        public Dictionary<string, List<string>>? GetConnectedDictionary(WaterAssetType nAssetType, int nFieldType, bool bActiveOnly)
        {
            // nFieldType is cast to the node or the link field enum depending on nAssetType. Node
            // types get the link-to-nodes map built from all three link lists. Link types get the
            // node-to-links map limited to the requested link type. For example, Pipe with a field
            // that maps to 1 gives each node the pipes whose ToNodeId is that node. Other types
            // give null.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                case WaterAssetType.Tank:
                case WaterAssetType.Reservoir:
                    return GetLinkNodeIDs(GetFieldTypeDirection((WaterNodeFieldType)nFieldType), bActiveOnly);
                case WaterAssetType.Pump:
                case WaterAssetType.Valve:
                case WaterAssetType.Pipe:
                    return GetNodeLinkIDs(GetFieldTypeDirection((WaterLinkFieldType)nFieldType), (int)nAssetType, bActiveOnly);
            }

            return null;
        }
        #endregion


        // <summary> Gets a list of ids that satisfy the given criteria (all read mode) </summary>
        public HashSet<string>? GetQueryIDList(WaterAssetType nAssetType, QueryInfo pQueryInfo)
        {
            // Null means either the list for that type is missing or QueryList returned null; an
            // empty set means the query ran and matched nothing. The HashSet merges matches that
            // share an AssetId.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        var pAssetList = Junctions.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
                case WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        var pAssetList = Tanks.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        var pAssetList = Reservoirs.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
                case WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        var pAssetList = Pumps.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
                case WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        var pAssetList = Valves.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        var pAssetList = Pipes.QueryList(pQueryInfo, true, true);
                        if (pAssetList == null) return null;
                        return new HashSet<string>(pAssetList.Select(o => o.AssetId));
                    }
                    break;
            }
            return null;
        }
        #endregion

        /// <summary>Method to get new asset instance</summary>
        public static object? GetNewAssetObject(int nAssetType)
        {
            // The integer is cast to WaterAssetType, and any value outside the six cases returns
            // null.
            object? pAsset = null;
            switch ((WaterAssetType)nAssetType)
            {
                case WaterAssetType.Junction:
                    pAsset = new Junction();
                    break;
                case WaterAssetType.Tank:
                    pAsset = new Tank();
                    break;
                case WaterAssetType.Reservoir:
                    pAsset = new Reservoir();
                    break;
                case WaterAssetType.Pump:
                    pAsset = new Pump();
                    break;
                case WaterAssetType.Valve:
                    pAsset = new Valve();
                    break;
                case WaterAssetType.Pipe:
                    pAsset = new Pipe();
                    break;
            }
            return pAsset;
        }

        /// <summary>
        /// Returns the index into the visibility flags for a field's category. A category
        /// containing ':' is first passed through TrimFirstToken. Matching is exact and
        /// case-sensitive. Five category names share index 1, and index 7 is never returned. -1
        /// means the field is not governed by any category flag.
        /// </summary>
        private static int GetCategoryType(object p, string sField)
        {
            string sCat = p.GetFieldCategory(sField);
            if (string.IsNullOrEmpty(sCat)) return -1;

            if (sCat.IndexOf(":") >= 0)
                sCat = StringHandling.TrimFirstToken(sCat, ":");

            switch (sCat)
            {
                case "Geometry": return 0;
                case "Hydraulic":
                case "Fixed Pressure Pump":
                case "Fixed Flow Pump":
                case "Energy":
                case "Demand":
                    return 1;
                case "Water Quality": return 2;
                case "System Safety": return 3;
                case "Resilience Metrics": return 4;
                case "Output": return 5;
                case "Summary": return 6;
                case "MSX": return 8;
                case "Surge": return 9;
            }
            return -1;
        }

        /// <summary> Gets a list of hidden field names </summary>
        /// <param name="bCatVisible"> visibility of category based on project setup </param>
        public static HashSet<string>? GetHiddenFields(WaterAssetType nAssetType, bool[] bCatVisible, int nDmdCat)
        {
            // A throwaway instance is created only so that its public properties can be read by
            // reflection and each one's category looked up.
            object? p = null;
            switch (nAssetType)
            {
                case WaterAssetType.Junction: p = new Junction(); break;
                case WaterAssetType.Tank: p = new Tank(); break;
                case WaterAssetType.Reservoir: p = new Reservoir(); break;
                case WaterAssetType.Pump: p = new Pump(); break;
                case WaterAssetType.Valve: p = new Valve(); break;
                case WaterAssetType.Pipe: p = new Pipe(); break;
            }
            if (p == null) return null;

            // Get property list
            var pProp = p.GetType().GetProperties();
            HashSet<string> pHashSet = new HashSet<string>();
            foreach (var pInfo in pProp)
            {
                var sFldName = pInfo.Name;
                if (string.IsNullOrEmpty(sFldName)) continue; // invalid?

                // Check category ...
                int nCat = GetCategoryType(p, sFldName);
                // Fields with no known category are never hidden by this method.
                if (nCat < 0) // category based not decided
                    continue;

                // Category override
                bool b = bCatVisible[nCat];
                // A field is hidden only when its category flag is false.
                if (b) continue; // Visible?
                pHashSet.Add(sFldName);
            }

            // For junctions, we may have additional visibility checks for demand categories.
            if (nAssetType == WaterAssetType.Junction && bCatVisible[1])
            {
                // When category 1 is visible for junctions, demand slots above nDmdCat are still
                // hidden. For example, nDmdCat = 3 adds Demand4 to Demand10 and Pattern4 to
                // Pattern10, which is 14 names. nDmdCat of 10 or more adds none.
                for (int i = nDmdCat + 1; i <= 10; i++) // nCat = Demands
                {
                    pHashSet.Add("Demand" + i);
                    pHashSet.Add("Pattern" + i);
                }
            }

            // The set may contain names with no matching property, such as the numbered demand
            // slots, so callers should use it for lookup rather than enumeration.
            return pHashSet;
        }

        #region Private methods
        /// <summary>
        /// Ensures ElmInfos holds a non-null ElementInfo for sAssetID. An entry that is missing or
        /// null gets a new one, and an existing entry is kept as it is.
        /// </summary>
        private void InitElmInfo(InfoTable pInfoTable, string sAssetID)
        {
            if (!pInfoTable.ElmInfos.ContainsKey(sAssetID))
                pInfoTable.ElmInfos[sAssetID] = new ElementInfo();
            else if (pInfoTable.ElmInfos[sAssetID] == null)
                pInfoTable.ElmInfos[sAssetID] = new ElementInfo();
        }
        #endregion
    }
}
