/*
 * Parses tab-separated lines from a SWMM input file into storage units, conduits, pumps, orifices,
 * weirs and outlets, then adds cross-section data to links that have already been parsed. Each Get
 * method reads its lines the same way: it reads the leading tab field, drops it, and repeats, so
 * every value is located by its position after the ID. Text after the first semicolon becomes the
 * item's description and is cut off before the fields are read. ReadXSections finds items by
 * AssetId in the Conduits, Weirs and Orifices lists of the model info it receives, so those lists
 * must be filled before it is called.
 */
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        #region GetSection List
        /// <summary>
        /// Builds one Storage per line whose first tab field is non-empty; blank lines and lines
        /// without an ID are skipped silently. Fields are read strictly by position, so the number
        /// of shape parameters decides where the surcharge, evaporation and seepage values are
        /// found. For the row "S1\t100\t5\t0\tTABULAR\tC1\t0\t0.5", Elevation is 100, DepthMax 5,
        /// DepthInit 0, Acurve "C1", DepthSur 0 and EvapFactor 0.5.
        /// </summary>
        private List<Storage> GetStorages(List<string> pLineList)
        {
            List<Storage> olist = new List<Storage>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                // The ID is read from the full line before anything is trimmed, so it is the text
                // before the first tab.
                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Storage item = new Storage();
                item.AssetId = 선로ID;

                // The description must be taken from the untouched line before lineStr is cut at
                // the semicolon; if these two steps were swapped, the description text would
                // already be gone.
                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                // Each TrimFirstToken and GetFirstToken pair moves forward one field; this first
                // trim drops the ID, so the next read returns the elevation.
                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Elevation = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.DepthMax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.DepthInit = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                //토양수분저장곡선/함수(첨두배율, 상승시간, 하강시간)
                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                string sShape = StringHandling.GetFirstToken(lineStr, "\t");

                // Enum.TryParse sets its out value to the enum's default when it fails, so the
                // explicit reset is what makes an unknown or missing shape word become FUNCTIONAL.
                // The parse is case-sensitive, so a lower-case shape word also falls back to
                // FUNCTIONAL.
                StorageType eShape = StorageType.FUNCTIONAL;
                if (!Enum.TryParse(sShape, out eShape))
                    eShape = StorageType.FUNCTIONAL;

                item.Shape = eShape;
                // The shape decides how many fields follow: TABULAR uses one curve name,
                // FUNCTIONAL uses three coefficients, and any other parsed shape uses three
                // dimensions.
                switch (eShape)
                {
                    case StorageType.TABULAR: //사용자정의
                        {
                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.Acurve = StringHandling.GetFirstToken(lineStr, "\t");
                        }
                        break;
                    case StorageType.FUNCTIONAL: //함수정의
                        {
                            // The coefficients are read in the order A1, A2, A0, which matches
                            // their positions on the line rather than their numbering.
                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.A1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.A2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.A0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));
                        }
                        break;
                    // Any StorageType value other than TABULAR and FUNCTIONAL arrives here, and
                    // its three fields are read as L, W and Z.
                    default: //고정면적
                        {
                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.L = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.W = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.Z = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));
                        }
                        break;
                }

                // Reading continues from wherever the shape branch stopped, so a shape that uses a
                // different number of fields shifts every value below it.
                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.DepthSur = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.EvapFactor = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                // The last three fields are the seepage values, read in order as suction head,
                // conductivity and initial deficit.
                item.SuctionHead = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Conductivity = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.InitDeficit = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                olist.Add(item);
            }

            return olist;
        }

        /// <summary>
        /// Builds one Conduit per line in this fixed order: ID, from node, to node, length,
        /// roughness, inlet offset, outlet offset, initial flow and maximum flow. Cross-section
        /// data is not on these lines; ReadXSections adds it later by matching AssetId. For
        /// "C1\tJ1\tJ2\t400\t0.01\t0\t0\t0\t0", FromNodeId is "J1", ToNodeId "J2", Length 400 and
        /// Roughness 0.01.
        /// </summary>
        private List<Conduit> GetConduits(List<string> pLineList)
        {
            List<Conduit> olist = new List<Conduit>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Conduit item = new Conduit();
                item.AssetId = 선로ID;

                // As with storage units, the description is taken from the whole line before the
                // line is cut at the semicolon.
                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                // Dropping the ID here makes the next read return the upstream node name.
                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FromNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.ToNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Length = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Roughness = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.InletOffset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.OutletOffset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FlowInit = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FlowMax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                olist.Add(item);
            }

            return olist;
        }

        /// <summary>
        /// Reads each pump line as ID, from node, to node, curve name, status, startup depth and
        /// shutoff depth, skipping blank lines and lines without an ID.
        /// </summary>
        private List<Pump> GetPumps(List<string> pLineList)
        {
            List<Pump> olist = new List<Pump>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Pump item = new Pump();
                item.AssetId = 선로ID;

                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FromNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.ToNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                // The curve is stored as its name only; nothing here checks that a curve with that
                // name exists.
                item.Curve = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                // Status starts as ON and becomes OFF only for the exact upper-case text "OFF";
                // "off", an empty field or any other word leaves the pump ON.
                string status = StringHandling.GetFirstToken(lineStr, "\t");
                item.Status = PumpStatus.ON;
                if (status == "OFF")
                    item.Status = PumpStatus.OFF;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Startup = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Shutoff = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                olist.Add(item);
            }

            return olist;
        }

        /// <summary>
        /// Reads each orifice line as ID, from node, to node, type, offset, discharge coefficient,
        /// gated flag and open rate. Shape, height and width come later from ReadXSections.
        /// </summary>
        private List<Orifice> GetOrifices(List<string> pLineList)
        {
            List<Orifice> olist = new List<Orifice>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Orifice item = new Orifice();
                item.AssetId = 선로ID;

                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FromNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.ToNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                // Type is SIDE unless the field is exactly "BOTTOM"; the comparison is
                // case-sensitive, so "bottom" is read as SIDE.
                string type = StringHandling.GetFirstToken(lineStr, "\t");
                item.Type = OrificeType.SIDE;
                if (type == "BOTTOM")
                    item.Type = OrificeType.BOTTOM;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Offset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Coefficient = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.OpenRate = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                olist.Add(item);
            }

            return olist;
        }

        /// <summary>
        /// Reads each weir line as ID, nodes, type, offset, coefficient, gated flag, end
        /// contractions, trapezoidal coefficient and surcharge flag; only ROADWAY weirs add two
        /// more fields for road width and surface. Height, length and side slope are filled in
        /// later by ReadXSections.
        /// </summary>
        private List<Weir> GetWeirs(List<string> pLineList)
        {
            List<Weir> olist = new List<Weir>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Weir item = new Weir();
                item.AssetId = 선로ID;

                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FromNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.ToNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                string type = StringHandling.GetFirstToken(lineStr, "\t");
                // "V-NOTCH" is checked on its own because a hyphen cannot appear in an enum member
                // name, so Enum.TryParse could never match it. This check upper-cases the text
                // first, so "v-notch" also gives VNOTCH, while every other type word must match a
                // member name exactly.
                WeirType weirType = WeirType.TRANSVERSE;
                if (type.ToUpper() == "V-NOTCH")
                    weirType = WeirType.VNOTCH;
                else
                {
                    // A failed TryParse leaves the out value at the enum default, so weirType is
                    // explicitly reset to TRANSVERSE.
                    if (!Enum.TryParse(type, out weirType))
                        weirType = WeirType.TRANSVERSE;
                }
                item.Type = weirType;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Offset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Coefficient = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                // End contractions are read as an integer count, not as a double like the fields
                // around them.
                item.EndContract = StringHandling.Str2Int(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.TrapezoidalCoef = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.CanSur = StringHandling.Str2Bool(StringHandling.GetFirstToken(lineStr, "\t"), true);
                // Only ROADWAY reads two more fields: the width, then the surface, which stays
                // PAVED unless the text equals "GRAVEL" exactly. Other weir types ignore anything
                // after the surcharge flag.
                if (weirType == WeirType.ROADWAY)
                {
                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    item.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    type = StringHandling.GetFirstToken(lineStr, "\t");
                    item.Surf = RoadwayType.PAVED;
                    if (type == RoadwayType.GRAVEL.ToString())
                        item.Surf = RoadwayType.GRAVEL;
                }

                olist.Add(item);
            }

            return olist;
        }

        /// <summary>
        /// Reads each outlet line as ID, nodes, offset and rating curve type, followed by either a
        /// curve name or a coefficient and exponent, and finally the gated flag. For
        /// "O1\tJ1\tJ2\t0\tFUNCTIONAL/DEPTH\t10\t0.5\tNO", the type becomes FUNCTIONAL_DEPTH,
        /// Coefficient 10 and Exponent 0.5, and Gated is read from "NO".
        /// </summary>
        private List<Outlet> GetOutlets(List<string> pLineList)
        {
            List<Outlet> olist = new List<Outlet>();

            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;

                //첫문자부터 구분으로 하나씩 추출하고 나머지만 잔존
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string 선로ID = StringHandling.GetFirstToken(lineStr, "\t");

                if (string.IsNullOrEmpty(선로ID))
                    continue;

                Outlet item = new Outlet();
                item.AssetId = 선로ID;

                string 설명 = StringHandling.TrimFirstToken(lineStr, ";");
                lineStr = StringHandling.GetFirstToken(lineStr, ";");
                item.Description = 설명;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.FromNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.ToNodeId = StringHandling.GetFirstToken(lineStr, "\t");

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Offset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                string sType = StringHandling.GetFirstToken(lineStr, "\t");
                // The empty check only guards the Replace call; an empty type still reaches
                // TryParse and falls back to FUNCTIONAL_DEPTH.
                if (!string.IsNullOrEmpty(sType))
                    sType = sType.Replace("/", "_"); //"Function/Depth" Convert
                OutletRatingCurveType eType = OutletRatingCurveType.FUNCTIONAL_DEPTH;
                // TryParse leaves the enum default on failure, so the type is explicitly reset to
                // FUNCTIONAL_DEPTH for any unmatched text.
                if (!Enum.TryParse(sType, out eType))
                    eType = OutletRatingCurveType.FUNCTIONAL_DEPTH;
                item.RatingCurveType = eType;

                // Tabular types read one field and functional types read two. The default branch
                // reads nothing, so any other enum value would take the gated flag from the field
                // right after the type.
                switch (eType)
                {
                    case OutletRatingCurveType.TABULAR_DEPTH: //DEPTH 양식
                    case OutletRatingCurveType.TABULAR_HEAD: //HEADE 양식
                        {
                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.Curve = StringHandling.GetFirstToken(lineStr, "\t");
                        }
                        break;
                    case OutletRatingCurveType.FUNCTIONAL_DEPTH:  //Function/Depth 양식
                    case OutletRatingCurveType.FUNCTIONAL_HEAD: //Function/Head 양식
                        {
                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.Coefficient = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                            lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                            item.Exponent = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));
                        }
                        break;
                    default:
                        break;
                }

                // The gated flag is read from the position after the branch's fields, so its
                // location depends on the rating curve type.
                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                item.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(lineStr, "\t"));

                olist.Add(item);
            }

            return olist;
        }

        #endregion

        #region 단면정보

        /// <summary>
        /// For each line, looks up the ID among conduits first, then weirs, then orifices, and
        /// writes into the first match; lines whose ID matches none of them are ignored. Each
        /// lookup is a linear FirstOrDefault scan, so one line can cost up to the combined length
        /// of the three lists. The Conduits, Weirs and Orifices lists must already be filled when
        /// this is called.
        /// </summary>
        private bool ReadXSections(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string lineItem in pLineList)
            {
                string lineStr = lineItem;
                if (string.IsNullOrEmpty(lineStr))
                    continue;

                string sAssetID = StringHandling.GetFirstToken(lineStr, "\t");
                if (string.IsNullOrEmpty(sAssetID))
                    continue;

                lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                string sShape = StringHandling.GetFirstToken(lineStr, "\t");

                // The shape is parsed once before the lookup. Conduits and orifices use it; for
                // weirs it is only skipped. An unknown shape word defaults to CIRCULAR.
                XsectType eShape = XsectType.CIRCULAR;
                if (!Enum.TryParse(sShape, out eShape))
                    eShape = XsectType.CIRCULAR;

                Conduit conduit = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
                if (conduit != null)
                {
                    // A new XSection is created every time, so a repeated conduit ID replaces the
                    // earlier section instead of merging with it.
                    conduit.XSection = new XSection();
                    conduit.XSection.Shape = eShape;

                    // TRANSECT and STREET shapes carry only one name, which refers to a separately
                    // defined transect or street; no numeric geometry is read for them.
                    if (conduit.XSection.Shape == XsectType.TRANSECT)
                    {
                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Tsect = StringHandling.GetFirstToken(lineStr, "\t");
                    }
                    else if (conduit.XSection.Shape == XsectType.STREET)
                    {
                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Street = StringHandling.GetFirstToken(lineStr, "\t");
                    }
                    else if (conduit.XSection.Shape == XsectType.MODBASKETHANDLE)
                    {
                        // For MODBASKETHANDLE, the second field is stored as the text Curve
                        // instead of a numeric G2, followed by G3, G4 and the barrel count; no
                        // culvert code is read.
                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Curve = StringHandling.GetFirstToken(lineStr, "\t");

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G3 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G4 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Barrels = StringHandling.Str2Int(StringHandling.GetFirstToken(lineStr, "\t"));
                    }
                    else
                    {
                        // Every other shape reads four numeric geometry values, an integer barrel
                        // count and a culvert code kept as text.
                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G3 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.G4 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Barrels = StringHandling.Str2Int(StringHandling.GetFirstToken(lineStr, "\t"));

                        lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                        conduit.XSection.Culvert = StringHandling.GetFirstToken(lineStr, "\t");
                    }

                    // The continue stops the line from also being matched against weirs and
                    // orifices, so a conduit wins when the same ID appears in more than one list.
                    continue;
                }

                Weir weir = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
                if (weir != null)
                {
                    // For weirs, the shape field was already consumed by the read above, so the
                    // next three fields are taken as height, length and side slope; the parsed
                    // shape is not stored on the weir.
                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    weir.Height = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    weir.Length = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    weir.SideSlope = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    continue;
                }


                Orifice orifice = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
                if (orifice != null)
                {
                    // Only RECT_CLOSED gives a rectangular orifice; every other shape, including
                    // an unparsed one that fell back to CIRCULAR, gives CIRCULAR.
                    if (eShape == XsectType.RECT_CLOSED)
                        orifice.Shape = OrificeShape.RECT_CLOSED;
                    else
                        orifice.Shape = OrificeShape.CIRCULAR;

                    // Height and width come from the two fields after the shape, in that order.
                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    orifice.Height = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    lineStr = StringHandling.TrimFirstToken(lineStr, "\t");
                    orifice.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(lineStr, "\t"));

                    continue;
                }
            }

            // There is no failure path: the method returns true even when no line matched any
            // item.
            return true;
        }
        #endregion
    }
}
