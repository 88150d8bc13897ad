/*
 * Looks up, describes, renames and merges the network elements held in the model's typed
 * collections of junctions, tanks, reservoirs, pumps, valves and pipes. Lookups compare AssetId
 * exactly and take the first element found. The element is then prepared in place with the current
 * flow and pressure units, a time step, unit definitions and an info-table entry. Description
 * dictionaries and ID sets flatten the collections into maps and sets, and
 * PopulateControlDescription copies those descriptions onto controls. Renaming a node also
 * rewrites the end IDs of every pipe, pump and valve attached to it, and MregeAlternatives
 * combines two JSON files of one alternative type into the second file.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// EPANET模型数据信息
    /// </summary>
    public partial class WaterModelInfo
    {
        /// <summary>
        /// 获取指定资产信息
        /// </summary>
        /// <param name="nAssetType">资产类型</param>
        /// <param name="sAssetID">资产编号</param>
        /// <param name="nTimeStep">时间步序</param>
        /// <param name="pInfoTable">属性表定义</param>
        /// <param name="pUnitInfos">单位定义</param>
        /// <returns>资产属性对象</returns>
        public object GetModelElmInfo(WaterAssetType nAssetType, string sAssetID, int nTimeStep = 0, InfoTable pInfoTable = null, UnitInfo[] pUnitInfos = null)
        {
            // These defaults apply only when no hydraulic options are loaded. Otherwise the
            // model's own flow and pressure units are used.
            FlowUnit nFlowUnit = FlowUnit.GPM;

            PressureUnit nPressureUnit = PressureUnit.psi;

            // When OptionHydraulic exists, both units come from it together, so a loaded flow unit
            // is never paired with the default pressure unit.
            if (OptionHydraulic != null)
            {
                nFlowUnit = OptionHydraulic.FlowUnit;
                nPressureUnit = OptionHydraulic.PressureUnit;
            }

            // With a null table, each found element's ElmInfo is left untouched. Only the units,
            // time step and UnitInfos are applied.
            if (pInfoTable != null)
            {
                // Creates the dictionary so InitElmInfo has somewhere to store the entry that is
                // read back by key after each lookup.
                if (pInfoTable.ElmInfos == null)
                    pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
            }

            // Each case searches only its own collection, using an exact, case-sensitive string
            // comparison on AssetId. A case whose collection is null breaks out and reaches the
            // final return null.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        // If several junctions share the ID, only the first in list order is
                        // prepared and returned. The others are never reached here.
                        var pJunction = Junctions.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pJunction != null)
                        {
                            // These calls change the element held in Junctions itself. The units
                            // and time step therefore stay on it after this method returns, and
                            // any later reader of the collection sees them.
                            pJunction.SetFlowUnit(nFlowUnit);
                            pJunction.SetPressureUnit(nPressureUnit);
                            // nTimeStep defaults to 0 when the caller omits it. A plain lookup
                            // therefore sets the element's time step to 0, even if an earlier call
                            // chose another.
                            pJunction.SetTimeStep(nTimeStep);

                            // The unit array is assigned as passed, so null clears any units set
                            // by an earlier call.
                            pJunction.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                // InitElmInfo must run first so that the ElmInfos indexer finds
                                // sAssetID. Otherwise the indexer throws KeyNotFoundException.
                                InitElmInfo(pInfoTable, sAssetID);
                                pJunction.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }

                        // Returns null when no junction has the ID. Null is also returned when the
                        // collection is null or the type is not handled.
                        return pJunction;
                    }
                    break;
                case WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        // Tanks are prepared the same way as junctions: units, time step, the unit
                        // array and, when a table is given, the info entry keyed by sAssetID.
                        var pTank = Tanks.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pTank != null)
                        {
                            pTank.SetFlowUnit(nFlowUnit);
                            pTank.SetPressureUnit(nPressureUnit);
                            pTank.SetTimeStep(nTimeStep);

                            pTank.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                InitElmInfo(pInfoTable, sAssetID);
                                pTank.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }
                        else
                        {
                            // When no tank has the ID, the same ID is looked up among reservoirs,
                            // so callers asking for a Tank may get a Reservoir back. Reservoirs is
                            // not null-checked on this path.
                            var pReservoir = Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                            // A matching reservoir gets the same preparation a tank would,
                            // including an info-table entry under sAssetID.
                            if (pReservoir != null)
                            {
                                pReservoir.SetFlowUnit(nFlowUnit);
                                pReservoir.SetPressureUnit(nPressureUnit);
                                pReservoir.SetTimeStep(nTimeStep);

                                pReservoir.UnitInfos = pUnitInfos;

                                if (pInfoTable != null)
                                {
                                    InitElmInfo(pInfoTable, sAssetID);
                                    pReservoir.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                                }
                            }

                            // This return ends the Tank case whether or not a reservoir matched,
                            // so the caller gets either the reservoir or null.
                            return pReservoir;
                        }

                        // Reached only when a tank matched. The reservoir search is skipped in
                        // that case, so a tank wins over a reservoir with the same ID.
                        return pTank;
                    }
                    // This break runs only when Tanks is null. The reservoir fallback is then
                    // never tried, and the method returns null.
                    break;
                // The Reservoir case looks only in Reservoirs. Unlike the Tank case, it never
                // falls back to another collection.
                case WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        var pReservoir = Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pReservoir != null)
                        {
                            pReservoir.SetFlowUnit(nFlowUnit);
                            pReservoir.SetPressureUnit(nPressureUnit);
                            pReservoir.SetTimeStep(nTimeStep);

                            pReservoir.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                // The entry is keyed by sAssetID alone, so a tank and a reservoir
                                // with the same ID are given the same ElmInfos entry.
                                InitElmInfo(pInfoTable, sAssetID);
                                pReservoir.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }

                        return pReservoir;
                    }
                    break;
                // Pumps, valves and pipes go through the same steps as junctions, each against its
                // own collection.
                case WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        var pPump = Pumps.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPump != null)
                        {
                            pPump.SetFlowUnit(nFlowUnit);
                            pPump.SetPressureUnit(nPressureUnit);
                            pPump.SetTimeStep(nTimeStep);

                            pPump.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                InitElmInfo(pInfoTable, sAssetID);
                                pPump.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }

                        return pPump;
                    }
                    break;
                case WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        var pValve = Valves.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pValve != null)
                        {
                            pValve.SetFlowUnit(nFlowUnit);
                            pValve.SetPressureUnit(nPressureUnit);
                            pValve.SetTimeStep(nTimeStep);

                            pValve.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                InitElmInfo(pInfoTable, sAssetID);
                                pValve.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }

                        return pValve;
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        // Pipes are matched on AssetId only. FromNodeId and ToNodeId play no part
                        // in the lookup.
                        var pPipe = Pipes.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPipe != null)
                        {
                            pPipe.SetFlowUnit(nFlowUnit);
                            pPipe.SetPressureUnit(nPressureUnit);
                            pPipe.SetTimeStep(nTimeStep);

                            pPipe.UnitInfos = pUnitInfos;

                            if (pInfoTable != null)
                            {
                                InitElmInfo(pInfoTable, sAssetID);
                                pPipe.ElmInfo = pInfoTable.ElmInfos[sAssetID];
                            }
                        }

                        return pPipe;
                    }
                    break;
                // Any other asset type skips every collection and reaches the return null below.
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// 完善控制描述
        /// </summary>
        public void PopulateControlDescription()
        {
            // Controls that find no matching ID keep whatever descriptions they already had.
            if (Controls == null || Controls.Count < 1)
                return;

            // Both dictionaries are built once before the loop, so each control costs two hash
            // lookups instead of a scan of every collection. Their values are descriptions as the
            // elements return them, without the Trim that GetAssetDescription applies.
            var NodeDesDic = GetNodeDescriptionDictionary();
            var LinkDesDic = GetLinkDescriptionDictionary();

            // Example: a control with AssetId P5 and NodeId T2 gets pipe P5's description as
            // LinkDescription and tank T2's as NodeDescription. If T2 is also a junction ID, the
            // tank's description wins, because tanks are added after junctions.
            foreach (var con in Controls)
            {
                // Link descriptions are looked up by AssetId and node descriptions by NodeId. An
                // empty ID skips the lookup instead of throwing.
                if (!string.IsNullOrEmpty(con.AssetId) && LinkDesDic.ContainsKey(con.AssetId))
                    con.LinkDescription = LinkDesDic[con.AssetId];

                if (!string.IsNullOrEmpty(con.NodeId) && NodeDesDic.ContainsKey(con.NodeId))
                    con.NodeDescription = NodeDesDic[con.NodeId];
            }
        }

        /// <summary>
        /// 获取指定资产描述信息
        /// </summary>
        /// <param name="nAssetType">资产类型</param>
        /// <param name="sAssetID">资产编号</param>
        /// <returns>资产描述信息</returns>
        public string GetAssetDescription(WaterAssetType nAssetType, string sAssetID)
        {
            // An unmatched ID or an unhandled type yields an empty string. A matched element with
            // a null description yields null.
            string sDescription = "";
            // Each case looks only in its own collection. Unlike GetModelElmInfo, a Tank request
            // does not fall back to Reservoirs, so a reservoir ID asked for as a Tank gives an
            // empty string.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        // When IDs repeat, the first junction's description is used, which is the
                        // same element GetModelElmInfo would return.
                        var pJunction = Junctions.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pJunction != null)
                            sDescription = pJunction.Description;
                    }
                    break;
                case WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        var pTank = Tanks.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pTank != null)
                            sDescription = pTank.Description;
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        var pReservoir = Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pReservoir != null)
                            sDescription = pReservoir.Description;
                    }
                    break;
                case WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        var pPump = Pumps.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPump != null)
                            sDescription = pPump.Description;
                    }
                    break;
                case WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        var pValve = Valves.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pValve != null)
                            sDescription = pValve.Description;
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        var pPipe = Pipes.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPipe != null)
                            sDescription = pPipe.Description;
                    }
                    break;
                default:
                    break;
            }

            // Whitespace is trimmed only from the returned copy. The element's stored description
            // is unchanged.
            if (sDescription != null)
                sDescription = sDescription.Trim();

            // Example: a pump described as "  Booster 1 " comes back as "Booster 1".
            return sDescription;
        }

        /// <summary>
        /// The non-empty asset IDs of one asset type (junction, tank, reservoir, pipe, pump or
        /// valve); other types give an empty set.
        /// </summary>
        public HashSet<string> GetIDSet(Common.WaterAssetType enType)
        {
            // Each arm gives a lazy projection of AssetIds. It is null when that collection is
            // null or the type is not one of the six, and nothing is read until the HashSet below
            // is built.
            IEnumerable<string> ids = enType switch
            {
                Common.WaterAssetType.Junction => Junctions?.Select(p => p.AssetId),
                Common.WaterAssetType.Tank => Tanks?.Select(p => p.AssetId),
                Common.WaterAssetType.Reservoir => Reservoirs?.Select(p => p.AssetId),
                Common.WaterAssetType.Pipe => Pipes?.Select(p => p.AssetId),
                Common.WaterAssetType.Pump => Pumps?.Select(p => p.AssetId),
                Common.WaterAssetType.Valve => Valves?.Select(p => p.AssetId),
                _ => null
            };
            // A null sequence is treated as empty, then null or empty IDs are dropped and repeats
            // collapse. Example: junction IDs J1, J1 and J2 give the set {J1, J2}.
            return new HashSet<string>((ids ?? Enumerable.Empty<string>()).Where(id => !string.IsNullOrEmpty(id)));
        }

        /// <summary>
        /// 获取指定类型资产编号集合
        /// </summary>
        /// <param name="bIsNode">是否接点</param>
        /// <returns>资产编号集合</returns>
        public HashSet<string> GetIDSet(bool bIsNode)
        {
            // Nodes cover junctions, tanks and reservoirs, and links cover pipes, pumps and
            // valves. Empty IDs are skipped, and an ID shared by two types appears once.
            HashSet<string> setResult = new HashSet<string>();
            // Unlike the overload that takes an asset type, this one gathers three collections
            // into one set. If a tank and a junction are both named N1, the caller gets a single
            // N1 and cannot tell which type it came from.
            if (bIsNode)
            {
                if (Junctions != null)
                {
                    foreach (var item in Junctions)
                    {
                        // Null and empty IDs are left out, so the set never holds one.
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }

                if (Tanks != null)
                {
                    foreach (var item in Tanks)
                    {
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }

                if (Reservoirs != null)
                {
                    foreach (var item in Reservoirs)
                    {
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }
            }
            else
            {
                // The link branch walks pipes, pumps and valves and skips any that is null. An
                // empty result can mean either that there are no links or that no link collections
                // are loaded.
                if (Pipes != null)
                {
                    foreach (var item in Pipes)
                    {
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }

                if (Pumps != null)
                {
                    foreach (var item in Pumps)
                    {
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }

                if (Valves != null)
                {
                    foreach (var item in Valves)
                    {
                        if (string.IsNullOrEmpty(item.AssetId))
                            continue;

                        if (!setResult.Contains(item.AssetId))
                            setResult.Add(item.AssetId);
                    }
                }
            }

            // A new set is built on each call, so changing it does not touch the model's
            // collections.
            return setResult;
        }

        /// <summary>
        /// 获取接点描述字典
        /// </summary>
        /// <returns>接点描述字典</returns>
        public Dictionary<string, string> GetNodeDescriptionDictionary()
        {
            // Elements with empty IDs are skipped. When types share an ID, the later loop wins, so
            // a reservoir overrides a tank and a tank overrides a junction.
            Dictionary<string, string> dicAll = new Dictionary<string, string>();
            // sDescription holds each element's Description in turn. A null description is stored
            // as a null value, not skipped.
            string sDescription = "";

            if (Junctions != null)
            {
                foreach (var item in Junctions)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    // Indexer assignment replaces an existing key instead of throwing. When an ID
                    // repeats within or across collections, the entry ends with the last element's
                    // description.
                    dicAll[item.AssetId] = sDescription;
                }
            }

            if (Tanks != null)
            {
                foreach (var item in Tanks)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    dicAll[item.AssetId] = sDescription;
                }
            }

            if (Reservoirs != null)
            {
                foreach (var item in Reservoirs)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    dicAll[item.AssetId] = sDescription;
                }
            }

            // Example: junction N1 described "A" and reservoir N1 described "B" give N1 mapped to
            // "B".
            return dicAll;
        }

        /// <summary>
        /// 获取管线描述字典
        /// </summary>
        /// <returns>管线描述字典</returns>
        public Dictionary<string, string> GetLinkDescriptionDictionary()
        {
            // When types share an ID, pipes override valves and valves override pumps, because
            // pipes are added last.
            Dictionary<string, string> dicAll = new Dictionary<string, string>();
            // Empty IDs are skipped and null descriptions are kept as null values, as in the node
            // dictionary.
            string sDescription = "";

            if (Pumps != null)
            {
                foreach (var item in Pumps)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    dicAll[item.AssetId] = sDescription;
                }
            }

            if (Valves != null)
            {
                foreach (var item in Valves)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    dicAll[item.AssetId] = sDescription;
                }
            }

            if (Pipes != null)
            {
                foreach (var item in Pipes)
                {
                    if (string.IsNullOrEmpty(item.AssetId))
                        continue;

                    sDescription = item.Description;

                    dicAll[item.AssetId] = sDescription;
                }
            }

            // Example: pump L1 "Lift" and pipe L1 "Main" give L1 mapped to "Main", so
            // PopulateControlDescription shows "Main" for a control on L1.
            return dicAll;
        }

        /// <summary>
        /// 获取描述信息字典
        /// </summary>
        /// <param name="nAssetType">资产类型</param>
        /// <returns>资产编号与描述信息字典</returns>
        public Dictionary<string, string> GetDescriptionDictionary(WaterAssetType nAssetType)
        {
            // Only the requested type is read. Within it, a repeated ID keeps the description of
            // the last element with that ID. An unhandled type gives an empty dictionary.
            Dictionary<string, string> dicResult = new Dictionary<string, string>();
            // Each case reads one collection, so unlike the node and link dictionaries, no other
            // asset type can override an entry.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        foreach (var item in Junctions)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            // Descriptions are stored as the element returns them, without the
                            // Trim that GetAssetDescription applies, so the two results can differ
                            // by surrounding whitespace.
                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
                case WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        foreach (var item in Tanks)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        foreach (var item in Reservoirs)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
                case WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        foreach (var item in Pumps)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
                case WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        foreach (var item in Valves)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        foreach (var item in Pipes)
                        {
                            if (string.IsNullOrEmpty(item.AssetId))
                                continue;

                            dicResult[item.AssetId] = item.Description;
                        }
                    }
                    break;
            }

            return dicResult;
        }

        /// <summary>
        /// 修改关联管线
        /// </summary>
        /// <param name="sAssetID">资产编号</param>
        /// <param name="sNewID">新资产编号</param>
        private void ChangeConnectedID(string sAssetID, string sNewID)
        {
            // Example: renaming J1 to J9 turns a pipe from J1 to J2 into one from J9 to J2, and a
            // valve from T1 to J1 into one from T1 to J9. All three link collections are scanned,
            // whatever type the renamed node was.
            if (Pipes != null)
            {
                // The Where query is lazy. Count forces one pass, and the foreach runs it again.
                // Renaming the ends only changes properties and never alters the list, so
                // iterating stays valid.
                var pConnectedPipes = Pipes.Where(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID);
                if (pConnectedPipes != null && pConnectedPipes.ToList().Count > 0)
                {
                    foreach (var item in pConnectedPipes)
                    {
                        // Both ends are tested separately, so a link whose two ends share the old
                        // ID has both renamed.
                        if (item.FromNodeId == sAssetID)
                            item.FromNodeId = sNewID;

                        if (item.ToNodeId == sAssetID)
                            item.ToNodeId = sNewID;
                    }
                }
            }

            // Pumps are updated the same way as pipes, and a null Pumps collection is skipped.
            if (Pumps != null)
            {
                var pConnectedPumps = Pumps.Where(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID);
                if (pConnectedPumps != null && pConnectedPumps.ToList().Count > 0)
                {
                    foreach (var item in pConnectedPumps)
                    {
                        if (item.FromNodeId == sAssetID)
                            item.FromNodeId = sNewID;

                        if (item.ToNodeId == sAssetID)
                            item.ToNodeId = sNewID;
                    }
                }
            }

            // Matching uses the ID text alone. If two nodes share the old ID, every link end
            // naming it is moved, including ends that belonged to the node that was not renamed.
            if (Valves != null)
            {
                var pConnectedValves = Valves.Where(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID);
                if (pConnectedValves != null && pConnectedValves.ToList().Count > 0)
                {
                    foreach (var item in pConnectedValves)
                    {
                        if (item.FromNodeId == sAssetID)
                            item.FromNodeId = sNewID;

                        if (item.ToNodeId == sAssetID)
                            item.ToNodeId = sNewID;
                    }
                }
            }
        }

        /// <summary>
        /// 修改资产编号
        /// </summary>
        /// <param name="nAssetType">资产类型</param>
        /// <param name="sAssetID">资产编号</param>
        /// <param name="sNewID">新编号</param>
        /// <returns>修改是否成功</returns>
        public bool ChangeAssetID(WaterAssetType nAssetType, string sAssetID, string sNewID)
        {
            // Renames the first element of the given type with sAssetID. Only node renames are
            // carried into link endpoints. Link renames leave controls and other references on the
            // old ID. Returns false when nothing matched.
            switch (nAssetType)
            {
                // Each case searches only the collection for nAssetType. A matching element in
                // another collection is left alone.
                case WaterAssetType.Junction:
                    if (Junctions != null)
                    {
                        // Only the first junction with the ID is renamed, and other elements
                        // sharing it keep it.
                        var pJunction = Junctions.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pJunction != null)
                        {
                            // The element's ID is changed before the links are updated, and
                            // ChangeConnectedID matches links by the old ID. The new ID is not
                            // checked against existing IDs.
                            pJunction.AssetId = sNewID;
                            ChangeConnectedID(sAssetID, sNewID);
                            return true;
                        }
                    }
                    break;
                // Unlike GetModelElmInfo, a Tank rename does not look in Reservoirs when no tank
                // matches. The method returns false instead.
                case WaterAssetType.Tank:
                    if (Tanks != null)
                    {
                        var pTank = Tanks.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pTank != null)
                        {
                            pTank.AssetId = sNewID;
                            ChangeConnectedID(sAssetID, sNewID);
                            return true;
                        }
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (Reservoirs != null)
                    {
                        var pReservoir = Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pReservoir != null)
                        {
                            pReservoir.AssetId = sNewID;
                            ChangeConnectedID(sAssetID, sNewID);
                            return true;
                        }
                    }
                    break;
                case WaterAssetType.Pump:
                    if (Pumps != null)
                    {
                        var pPump = Pumps.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPump != null)
                        {
                            // Pumps, valves and pipes are links, so renaming them touches no
                            // endpoint fields.
                            pPump.AssetId = sNewID;
                            return true;
                        }
                    }
                    break;
                case WaterAssetType.Valve:
                    if (Valves != null)
                    {
                        var pValve = Valves.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pValve != null)
                        {
                            pValve.AssetId = sNewID;
                            return true;
                        }
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (Pipes != null)
                    {
                        var pPipe = Pipes.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pPipe != null)
                        {
                            // After a pipe rename, a control whose AssetId still names the old
                            // pipe finds no entry in the link dictionary.
                            // PopulateControlDescription then leaves its LinkDescription as it
                            // was.
                            pPipe.AssetId = sNewID;
                            return true;
                        }
                    }
                    break;
            }

            // False also covers a null collection and an asset type that has no case. No state has
            // changed in either case.
            return false;
        }

        /// <summary>
        /// 合并可选方案
        /// </summary>
        /// <param name="nType">可变类型</param>
        /// <param name="sFile1">文件1</param>
        /// <param name="sFile2">文件2</param>
        /// <returns>合并是否成功</returns>
        public bool MregeAlternatives(WaterAlternativeType nType, string sFile1, string sFile2)
        {
            // Any exception raised inside, from file access, JSON parsing or a repeated key, is
            // caught below and turned into false.
            try
            {
                // Only sFile1 is checked for existence. A missing sFile2 makes StreamReader throw,
                // which leads to false.
                if (!File.Exists(sFile1))
                    return false;

                // Each file is read whole into memory before any parsing.
                string sJson1 = "";
                using (StreamReader sr = new StreamReader(sFile1))
                {
                    sJson1 = sr.ReadToEnd();
                }
                // An empty first file stops here, before sFile2 is opened, so a missing sFile2
                // makes no difference in that case.
                if (string.IsNullOrEmpty(sJson1))
                    return false;

                string sJson2 = "";
                // sFile2 is read even though it will be overwritten, because its entries form the
                // base of the merge.
                using (StreamReader sr = new StreamReader(sFile2))
                {
                    sJson2 = sr.ReadToEnd();
                }

                string sResult = "";
                // When sFile2 is empty, sFile1's text is copied verbatim without being parsed, so
                // no check is made that it matches nType.
                if (string.IsNullOrEmpty(sJson2))
                {
                    sResult = sJson1;
                }
                else
                {
                    // Each merge case parses both files as lists of one element type. It keys
                    // sFile2's list by ID, then lets sFile1's entries replace or extend it, so
                    // sFile1 takes priority.
                    switch (nType)
                    {
                        case WaterAlternativeType.Junction:
                            // Example: sFile2 holds J1 and J2, and sFile1 holds J2' and J3. The
                            // result is J1, J2' and J3, with sFile1's version of J2.
                            var pFile1Junctions = JsonConvert.DeserializeObject<List<Junction>>(sJson1);
                            // An empty or unparsable first list aborts the merge, so sFile2 is
                            // never overwritten with nothing.
                            if (pFile1Junctions == null || pFile1Junctions.Count < 1)
                                return false;

                            var pFile2Junctions = JsonConvert.DeserializeObject<List<Junction>>(sJson2);
                            // If the second list parses to nothing, sFile1's original text is
                            // written instead of a re-serialized copy.
                            if (pFile2Junctions == null || pFile2Junctions.Count < 1)
                            {
                                sResult = sJson1;
                                // break leaves the switch with sResult set, so the write below
                                // still runs and sFile2 is replaced by sFile1's text.
                                break;
                            }

                            // ToDictionary throws when sFile2 holds two entries with the same ID
                            // or a null ID. The catch below then returns false and leaves sFile2
                            // unwritten. Duplicates in sFile1 do not throw, because the indexer
                            // lets the last one win.
                            var pJunctionDict = pFile2Junctions.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Junctions)
                            {
                                // Indexer assignment lets an entry from sFile1 overwrite an entry
                                // from sFile2 or add a new one. The output order follows the
                                // dictionary, so sFile2's entries come first.
                                pJunctionDict[item.AssetId] = item;
                            }

                            // Both files must hold a JSON array, because they are read as lists.
                            // The merged values are written back as one array.
                            var pMergedJunctions = pJunctionDict.Values.ToList();
                            // Formatting.None writes the list on one line without indentation,
                            // whatever layout the input files had.
                            sResult = JsonConvert.SerializeObject(pMergedJunctions, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Tank:
                            // Tanks, reservoirs, pumps, valves and pipes repeat the junction steps
                            // with their own types, all keyed by AssetId.
                            var pFile1Tanks = JsonConvert.DeserializeObject<List<Tank>>(sJson1);
                            if (pFile1Tanks == null || pFile1Tanks.Count < 1)
                                return false;

                            var pFile2Tanks = JsonConvert.DeserializeObject<List<Tank>>(sJson2);
                            // As with junctions, a second tank list that is null or empty means
                            // sFile1's text is written as it is.
                            if (pFile2Tanks == null || pFile2Tanks.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            var pTankDict = pFile2Tanks.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Tanks)
                            {
                                pTankDict[item.AssetId] = item;
                            }

                            var pMergedTanks = pTankDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedTanks, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Reservoir:
                            var pFile1Reservoirs = JsonConvert.DeserializeObject<List<Reservoir>>(sJson1);
                            if (pFile1Reservoirs == null || pFile1Reservoirs.Count < 1)
                                return false;

                            var pFile2Reservoirs = JsonConvert.DeserializeObject<List<Reservoir>>(sJson2);
                            if (pFile2Reservoirs == null || pFile2Reservoirs.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            var pReservoirDict = pFile2Reservoirs.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Reservoirs)
                            {
                                pReservoirDict[item.AssetId] = item;
                            }

                            var pMergedReservoirs = pReservoirDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedReservoirs, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Pump:
                            var pFile1Pumps = JsonConvert.DeserializeObject<List<Pump>>(sJson1);
                            if (pFile1Pumps == null || pFile1Pumps.Count < 1)
                                return false;

                            var pFile2Pumps = JsonConvert.DeserializeObject<List<Pump>>(sJson2);
                            if (pFile2Pumps == null || pFile2Pumps.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            var pPumpDict = pFile2Pumps.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Pumps)
                            {
                                pPumpDict[item.AssetId] = item;
                            }

                            // The merged list holds the pumps from sFile2 that sFile1 does not
                            // name, plus every pump from sFile1.
                            var pMergedPumps = pPumpDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedPumps, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Valve:
                            var pFile1Valves = JsonConvert.DeserializeObject<List<Valve>>(sJson1);
                            if (pFile1Valves == null || pFile1Valves.Count < 1)
                                return false;

                            var pFile2Valves = JsonConvert.DeserializeObject<List<Valve>>(sJson2);
                            if (pFile2Valves == null || pFile2Valves.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            var pValveDict = pFile2Valves.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Valves)
                            {
                                pValveDict[item.AssetId] = item;
                            }

                            var pMergedValves = pValveDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedValves, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Pipe:
                            var pFile1Pipes = JsonConvert.DeserializeObject<List<Pipe>>(sJson1);
                            if (pFile1Pipes == null || pFile1Pipes.Count < 1)
                                return false;

                            var pFile2Pipes = JsonConvert.DeserializeObject<List<Pipe>>(sJson2);
                            if (pFile2Pipes == null || pFile2Pipes.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            // Pipes use the same AssetId keying. Each entry's node ends come with
                            // it and are not checked against the nodes of either file.
                            var pPipeDict = pFile2Pipes.ToDictionary(p => p.AssetId);

                            foreach (var item in pFile1Pipes)
                            {
                                pPipeDict[item.AssetId] = item;
                            }

                            var pMergedPipes = pPipeDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedPipes, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Pattern:
                            var pFile1Patterns = JsonConvert.DeserializeObject<List<Pattern>>(sJson1);
                            if (pFile1Patterns == null || pFile1Patterns.Count < 1)
                                return false;

                            var pFile2Patterns = JsonConvert.DeserializeObject<List<Pattern>>(sJson2);
                            if (pFile2Patterns == null || pFile2Patterns.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            // Patterns and curves are keyed by ID rather than AssetId, and
                            // controls by UID. An ID clash is judged on that key alone.
                            var pPatternDict = pFile2Patterns.ToDictionary(p => p.ID);

                            foreach (var item in pFile1Patterns)
                            {
                                pPatternDict[item.ID] = item;
                            }

                            var pMergedPatterns = pPatternDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedPatterns, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Curve:
                            var pFile1Curves = JsonConvert.DeserializeObject<List<Curve>>(sJson1);
                            if (pFile1Curves == null || pFile1Curves.Count < 1)
                                return false;

                            var pFile2Curves = JsonConvert.DeserializeObject<List<Curve>>(sJson2);
                            if (pFile2Curves == null || pFile2Curves.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            // Curves with the same ID collide even if their content differs.
                            // sFile1's curve replaces sFile2's whole, with no merging of points.
                            var pCurveDict = pFile2Curves.ToDictionary(p => p.ID);

                            foreach (var item in pFile1Curves)
                            {
                                pCurveDict[item.ID] = item;
                            }

                            var pMergedCurves = pCurveDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedCurves, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Control:
                            var pFile1Controls = JsonConvert.DeserializeObject<List<Control>>(sJson1);
                            if (pFile1Controls == null || pFile1Controls.Count < 1)
                                return false;

                            var pFile2Controls = JsonConvert.DeserializeObject<List<Control>>(sJson2);
                            if (pFile2Controls == null || pFile2Controls.Count < 1)
                            {
                                sResult = sJson1;
                                break;
                            }

                            // A null or repeated UID in sFile2 makes ToDictionary throw, and the
                            // method returns false. A control in sFile1 with an equal UID replaces
                            // the one from sFile2.
                            var pControlDict = pFile2Controls.ToDictionary(p => p.UID);

                            foreach (var item in pFile1Controls)
                            {
                                pControlDict[item.UID] = item;
                            }

                            var pMergedControls = pControlDict.Values.ToList();
                            sResult = JsonConvert.SerializeObject(pMergedControls, Newtonsoft.Json.Formatting.None);

                            break;
                        case WaterAlternativeType.Rule:
                            // Rules and runs are not merged. sFile2's own text is written back, so
                            // sFile2's content stays as it was.
                            sResult = sJson2;

                            break;
                        case WaterAlternativeType.Run:
                            // A Run alternative is handled like a Rule: sFile2 is rewritten with
                            // its own text and true is returned.
                            sResult = sJson2;

                            break;
                    }
                }

                // This overwrites sFile2 in place. It is reached only after a result has been
                // fully built, so an early return leaves the file untouched.
                File.WriteAllText(sFile2, sResult);
                // True means sFile2 now holds the result. It is returned even when that result
                // equals sFile2's earlier text.
                return true;
            }
            catch (Exception)
            {
                // The exception is dropped, so callers see only false and cannot tell a missing
                // file from a parse or key error.
                return false;
            }
        }
    }
}
