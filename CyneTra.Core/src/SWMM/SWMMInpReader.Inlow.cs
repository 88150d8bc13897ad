/*
 * Attaches external inflows, dry-weather inflows and RDII assignments from input lines to nodes
 * already present in the model. Each reader takes the first column as a node ID and builds an item
 * from the remaining columns. It then searches Junctions, Storages, Outfalls and Dividers in that
 * order, and attaches the item to the first node whose AssetId matches; lines naming no known node
 * are dropped without notice. Because of this lookup, the node collections of pModelInfo must be
 * filled before these readers run. ReadInflowItem, using GetStringPart for bounds-checked column
 * access, does the column parsing for ReadInflows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        /// <summary>
        /// Returns "" instead of throwing when the array is null or the index is past its end, so
        /// optional trailing columns read as empty.
        /// </summary>
        private String GetStringPart(string[] parts, int nIndex)
        {
            if (parts == null) return "";
            if (parts.Length <= nIndex) return "";
            return parts[nIndex];
        }

        /// <summary>
        /// 读取入流数据
        /// </summary>
        /// <param name="sLine"></param>
        /// <returns></returns>
        private InflowItem? ReadInflowItem(string sLine)
        {
            if (string.IsNullOrEmpty(sLine)) return null;
            // Splitting on runs of whitespace gives positional columns. A line that begins with
            // whitespace yields an empty first element and is rejected below. Trailing whitespace
            // adds an empty last element, which still counts toward the length.
            var ss = Regex.Split(sLine, @"\s+");
            // Constituent, time series and type are required. Columns 3 to 6 are optional and are
            // read through GetStringPart.
            if(ss==null || ss.Length<3) return null;    //数据项至少3个
            var sPollut=ss[0];
            if (string.IsNullOrEmpty(sPollut)) return null; //污染物无效
            InflowItem sItem = new InflowItem();
            sItem.Pollut = sPollut;
            sItem.Tseries=ss[1];
            var sType = ss[2];
            // The comparison is exact and case-sensitive: only upper-case "FLOW" takes this
            // branch, and anything else is parsed as a pollutant inflow type. Type is not assigned
            // in this branch.
            if (sType== "FLOW")
            {
                sItem.Mfactor = StringHandling.Str2Dbl(GetStringPart(ss, 3));
                sItem.Mfactor = 1;
                sItem.Sfactor = StringHandling.Str2Dbl(GetStringPart(ss, 4), 1);
                sItem.Base = StringHandling.Str2Dbl(GetStringPart(ss, 5)); ;
                // Pattern names may be quoted in the file; the quote characters are removed from
                // the stored name.
                sItem.Pat = GetStringPart(ss, 6).Replace("\"","");
            }
            else
            {
                // Enum.TryParse is called without ignoreCase, so the type must match a member's
                // spelling exactly; otherwise the zero value is used.
                if (!Enum.TryParse(sType, out InflowPollutType sPolType)) sPolType = 0;
                sItem.Type = sPolType;
                sItem.Mfactor = StringHandling.Str2Dbl(GetStringPart(ss, 3), 1);
                sItem.Sfactor = StringHandling.Str2Dbl(GetStringPart(ss, 4),1);
                // Base and pattern occupy columns 5 and 6 in both branches.
                sItem.Base = StringHandling.Str2Dbl(GetStringPart(ss, 5));
                sItem.Pat = GetStringPart(ss, 6).Replace("\"", "");
            }
            return sItem;
        }

        /// <summary>
        /// 读取普通入流数据
        /// </summary>
        /// <param name="pLineList"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool ReadInflows(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Lines are handled independently. Several lines for the same node all append to that
            // node's Inflows list, in file order.
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                // Passes the rest of the line to ReadInflowItem, whose column 0 is therefore the
                // constituent name.
                sLine2= StringHandling.TrimFirstToken(sLine2);
                var sItem=ReadInflowItem(sLine2);
                if (sItem == null) continue;
                // The Count checks only skip searching an empty collection. The search order
                // Junctions, Storages, Outfalls, Dividers decides which node wins if the same ID
                // exists in more than one collection.
                if (pModelInfo.Junctions.Count > 0)
                {
                    var sJunct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sJunct != null)
                    {
                        // The Inflow container and its list are created on demand, so nodes
                        // without inflow lines keep Inflows null.
                        if (sJunct.Inflows == null) sJunct.Inflows = new Inflow();
                        if (sJunct.Inflows.Inflows == null) sJunct.Inflows.Inflows = new List<InflowItem>();
                        sJunct.Inflows.Inflows.Add(sItem);
                        // continue ends the search, so each item attaches to at most one node.
                        continue;
                    }
                }
                if (pModelInfo.Storages.Count > 0)
                {
                    var sStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sStorage != null)
                    {
                        if (sStorage.Inflows == null) sStorage.Inflows = new Inflow();
                        if (sStorage.Inflows.Inflows == null) sStorage.Inflows.Inflows = new List<InflowItem>();
                        sStorage.Inflows.Inflows.Add(sItem);
                        continue;
                    }
                }
                if (pModelInfo.Outfalls.Count > 0)
                {
                    var sOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sOutfall != null)
                    {
                        if (sOutfall.Inflows == null) sOutfall.Inflows = new Inflow();
                        if (sOutfall.Inflows.Inflows == null) sOutfall.Inflows.Inflows = new List<InflowItem>();
                        sOutfall.Inflows.Inflows.Add(sItem);
                        continue;
                    }
                }
                if (pModelInfo.Dividers.Count > 0)
                {
                    var sDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sDivider != null)
                    {
                        if (sDivider.Inflows == null) sDivider.Inflows = new Inflow();
                        if (sDivider.Inflows.Inflows == null) sDivider.Inflows.Inflows = new List<InflowItem>();
                        // This is the last candidate; with no match in any collection, the parsed
                        // item is discarded.
                        sDivider.Inflows.Inflows.Add(sItem);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 读取干旱天气入流
        /// </summary>
        /// <param name="pLineList"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool ReadDWFs(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Each valid line becomes one DWF entry. Multiple lines for the same node accumulate
            // in file order.
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var sPollut = StringHandling.GetFirstToken(sLine2);
                // A line with an ID but no constituent is skipped before anything is built.
                if (string.IsNullOrEmpty(sPollut)) continue;
                var sDWF = new DWF();
                sDWF.Pollut = sPollut;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                // The base value is the column right after the constituent.
                sDWF.Base =StringHandling.Str2Dbl( StringHandling.GetFirstToken(sLine2));
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                // Up to four pattern names follow, in fixed positions, and quotes are stripped
                // from each.
                sDWF.Pat1 = StringHandling.GetFirstToken(sLine2).Replace("\"", "");

                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sDWF.Pat2 = StringHandling.GetFirstToken(sLine2).Replace("\"", "");

                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sDWF.Pat3 = StringHandling.GetFirstToken(sLine2).Replace("\"", "");

                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sDWF.Pat4 = StringHandling.GetFirstToken(sLine2).Replace("\"", "");


                // Uses the same node search order as ReadInflows, and the first match wins.
                if (pModelInfo.Junctions.Count > 0)
                {
                    var sJunct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sJunct != null)
                    {
                        if (sJunct.Inflows == null) sJunct.Inflows = new Inflow();
                        // DWFs is its own list inside the shared Inflow container and is created
                        // separately from the Inflows list.
                        if (sJunct.Inflows.DWFs == null) sJunct.Inflows.DWFs = new List<DWF>();
                        sJunct.Inflows.DWFs.Add(sDWF);
                        continue;
                    }
                }
                if (pModelInfo.Storages.Count > 0)
                {
                    var sStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sStorage != null)
                    {
                        if (sStorage.Inflows == null) sStorage.Inflows = new Inflow();
                        if (sStorage.Inflows.DWFs == null) sStorage.Inflows.DWFs = new List<DWF>();
                        sStorage.Inflows.DWFs.Add(sDWF);
                        continue;
                    }
                }
                if (pModelInfo.Outfalls.Count > 0)
                {
                    var sOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sOutfall != null)
                    {
                        if (sOutfall.Inflows == null) sOutfall.Inflows = new Inflow();
                        if (sOutfall.Inflows.DWFs == null) sOutfall.Inflows.DWFs = new List<DWF>();
                        sOutfall.Inflows.DWFs.Add(sDWF);
                        continue;
                    }
                }
                if (pModelInfo.Dividers.Count > 0)
                {
                    var sDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sDivider != null)
                    {
                        if (sDivider.Inflows == null) sDivider.Inflows = new Inflow();
                        if (sDivider.Inflows.DWFs == null) sDivider.Inflows.DWFs = new List<DWF>();
                        sDivider.Inflows.DWFs.Add(sDWF);
                    }
                }
            }
            return true;
        }

       
        /// <summary>
        /// 读取土壤雨流入流
        /// </summary>
        /// <param name="pLineList"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool ReadRDIIs(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Each valid line sets the RDII of one node.
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var sUHgroup = StringHandling.GetFirstToken(sLine2);
                // A line with no unit hydrograph group name is skipped.
                if (string.IsNullOrEmpty(sUHgroup)) continue;
                var sRDII = new RDII();
                sRDII.UHgroup = sUHgroup;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                // Sewer area is the third column; any columns after it are ignored.
                sRDII.SewerArea = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));

                if (pModelInfo.Junctions.Count > 0)
                {
                    var sJunct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sJunct != null)
                    {
                        if (sJunct.Inflows == null) sJunct.Inflows = new Inflow();
                        // RDII holds a single value, not a list, so a later line for the same node
                        // replaces the earlier one.
                        sJunct.Inflows.RDII = sRDII;
                        continue;
                    }
                }
                if (pModelInfo.Storages.Count > 0)
                {
                    var sStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sStorage != null)
                    {
                        if (sStorage.Inflows == null) sStorage.Inflows = new Inflow();
                        sStorage.Inflows.RDII = sRDII;
                        continue;
                    }
                }
                if (pModelInfo.Outfalls.Count > 0)
                {
                    var sOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sOutfall != null)
                    {
                        if (sOutfall.Inflows == null) sOutfall.Inflows = new Inflow();
                        sOutfall.Inflows.RDII = sRDII;
                        continue;
                    }
                }
                if (pModelInfo.Dividers.Count > 0)
                {
                    var sDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sDivider != null)
                    {
                        if (sDivider.Inflows == null) sDivider.Inflows = new Inflow();
                        // With no match in any of the four collections, the RDII is dropped.
                        sDivider.Inflows.RDII = sRDII;
                    }
                }
            }
            return true;
        }
    }
}
