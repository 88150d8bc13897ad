/*
 * Turns the line lists of two input sections into unit hydrograph groups and curves. Lines that
 * share the same first-column ID are merged into a single object. Each method walks its lines in
 * order, peels tokens off the front with StringHandling, and looks up an existing object by
 * AssetId in the list it is building; it creates and appends a new one only when none is found. A
 * hydrograph line carries either a month-specific parameter set or a rain gage name. A curve line
 * carries either a type keyword with an optional first point, or a bare numeric point. Both
 * methods return fresh lists and change nothing outside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

namespace CyneTra.Core.SWMM
{
    public partial class  SWMMInpReader
    {
        /// <summary>
        ///  读取单位过程线数据
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private List<UHGroup> GetHydrographs(List<string> pLineList)
        {
            // Groups are kept in first-seen order. The AssetId lookup is a linear scan of this
            // list, so n distinct IDs cost on the order of n² comparisons.
            List<UHGroup> sItems = new List<UHGroup>();
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);       //取名称
                if (string.IsNullOrEmpty(sAssetID)) continue;               //无效名，容错
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var s2 = StringHandling.GetFirstToken(sLine2);             //取第2列
                // A line holding only an ID adds nothing, so it is skipped before any group is
                // created for it.
                if (string.IsNullOrEmpty(s2)) continue;                     //多个月份或Raingha

                bool bAddNew = false;
                // Lines for one ID may be scattered through the section. Every later line with
                // that ID lands in the group created by the first one.
                var sUH = sItems.FirstOrDefault(p => p.AssetId == sAssetID);
                if (sUH == null)
                {
                    sUH = new UHGroup();
                    sUH.AssetId = sAssetID;
                    bAddNew = true;
                }
                // Upper-casing lets "jan" or "All" reach the month cases below.
                s2=s2.ToUpper();
                switch (s2)
                {
                    case "ALL":
                    case "JAN":
                    case "FEB":
                    case "MAR":
                    case "APR":
                    case "MAY":
                    case "JUN":
                    case "JUL":
                    case "AUG":
                    case "SEP":
                    case "OCT":
                    case "NOV":
                    case "DEC":
                        {    //单个UH数据
                            // sLine2 still starts at the second column here, so this re-reads the
                            // month token that s2 already holds. Enum.TryParse is case-sensitive
                            // by default, hence the ToUpper; a name that does not parse falls back
                            // to the enum's zero value.
                            var sMonth = StringHandling.GetFirstToken(sLine2).ToUpper();
                            if (!Enum.TryParse(sMonth, out UHMonth sUHMonth)) sUHMonth = 0;
                            UnitHydrograph sUnitHydrograph = new UnitHydrograph();
                            sUnitHydrograph.Month = sUHMonth;
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            var sTerm = StringHandling.GetFirstToken(sLine2);
                            sTerm=sTerm.ToUpper();
                            // Same rule as the month: a term that does not parse becomes the zero
                            // value.
                            if (!Enum.TryParse(sTerm, out UHTerm sUHTerm)) sUHTerm = 0;
                            sUnitHydrograph.Term = sUHTerm;
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            // The six numeric columns are positional and are read strictly in the
                            // order R, T, K, Dmax, Drec, D0. Nothing in the line names them, so
                            // the file's column order must match.
                            sUnitHydrograph.R = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            sUnitHydrograph.T = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            sUnitHydrograph.K = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            sUnitHydrograph.Dmax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            sUnitHydrograph.Drec = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            sLine2 = StringHandling.TrimFirstToken(sLine2);
                            sUnitHydrograph.D0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                            // UHs is created on demand, so a group that only ever received a rain
                            // gage line keeps UHs null.
                            if (sUH.UHs == null) sUH.UHs = new List<UnitHydrograph>();
                            sUH.UHs.Add(sUnitHydrograph);
                        }
                        break;
                    default:
                        // Any second column that is not a month name or ALL is taken as the rain
                        // gage name. A later such line for the same ID overwrites it.
                        sUH.Raingage = StringHandling.GetFirstToken(sLine2);
                        break;
                }
                // The group is appended only after its first valid line is processed, so each ID
                // appears in the list exactly once.
                if (bAddNew) sItems.Add(sUH);
            }
            return sItems;
        }
        /// <summary>
        ///  读曲线数据
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private List<Curve> GetCurves(List<string> pLineList)
        {
            // Curves are kept in first-seen order and found by a linear AssetId scan, as with the
            // hydrograph groups.
            List<Curve> sItems = new List<Curve>();
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);       //取名称
                if (string.IsNullOrEmpty(sAssetID)) continue;               //无效名，容错
                // The line is split at the first ';'. The text after it becomes the description,
                // and the next line keeps only the part before it, so a trailing comment never
                // reaches the data tokens.
                var sDes = StringHandling.TrimFirstToken(sLine2,";");
                sLine2 = StringHandling.GetFirstToken(sLine2, ";");
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var string2 = StringHandling.GetFirstToken(sLine2);       //取第2列
                if (string.IsNullOrEmpty(string2)) continue;
                bool bAddNew = false;
                var sCurve = sItems.FirstOrDefault(p => p.AssetId == sAssetID);
                if (sCurve == null)
                {
                    sCurve = new Curve();
                    sCurve.AssetId = sAssetID;
                    // The description is taken only from the curve's first line; semicolon text on
                    // later lines for the same ID is dropped.
                    sCurve.Description = sDes;
                    bAddNew = true;
                }
   
                // A numeric second column marks a continuation line: the line is only an x,y pair,
                // appended to the curve named by the ID.
                if (StringHandling.IsNumeric(string2))
                {
                    // Both values are read as double and narrowed to float before AddPoint.
                    float sFloat1 = (float)StringHandling.Str2Dbl(string2);
                    sLine2 = StringHandling.TrimFirstToken(sLine2);
                    float sFloat2 = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                    sCurve.AddPoint(sFloat1, sFloat2);
                }
                else
                {
                    string2 = string2.ToUpper();
                    switch (string2)
                    {
                        case "PUMP1":
                        case "PUMP2":
                        case "PUMP3":
                        case "PUMP4":
                        case "PUMP5":
                            {//泵曲线，子类型与类型绑定
                                sCurve.Type = CurveType.PUMP;
                                // The pump number selects the subtype by replacing PUMP with TYPE,
                                // e.g. "PUMP3" becomes "TYPE3", which is then parsed as a
                                // PumpCurveType. A failed parse gives the zero value.
                                var sSubtype = string2.Replace("PUMP", "TYPE");
                                if (!Enum.TryParse(sSubtype, out PumpCurveType sSubType)) sSubType = 0;
                                sCurve.PumpType = sSubType;
                            }
                            break;
                        default:
                            {
                                //其他曲线类型
                                var sType = StringHandling.GetFirstToken(sLine2).ToUpper();
                                // sLine2 still begins with the type token here, so sType equals
                                // string2. A keyword that is not a CurveType member defaults to
                                // Rating, not to the zero value.
                                if (!Enum.TryParse(sType, out CurveType sCurveType)) sCurveType = CurveType.Rating;
                                sCurve.Type = sCurveType;
                            }
                            break;
                    }
                    // Tag is recomputed from Type on every keyword line, so it follows the last
                    // type seen for this ID.
                    sCurve.Tag = sCurve.Type.ToReadableString();
                    // Drops the type keyword. Anything left is the first x,y pair, written on the
                    // same line as the type.
                    sLine2 = StringHandling.TrimFirstToken(sLine2);
                    if (!string.IsNullOrEmpty(sLine2))
                    {
                        float sFloat1 = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                        sLine2 = StringHandling.TrimFirstToken(sLine2);
                        float sFloat2 = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                        sCurve.AddPoint(sFloat1, sFloat2);
                    }
                }
                if (bAddNew) sItems.Add(sCurve);
            }
            return sItems;
        }

    }
}
