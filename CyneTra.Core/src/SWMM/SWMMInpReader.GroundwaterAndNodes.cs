/*
 * Turns tab-separated text lines into groundwater, snow pack and drainage-node records for the
 * SWMM model reader. Each method walks a line left to right with the same pattern: GetFirstToken
 * reads the current field, then TrimFirstToken drops it, so each property is fixed by its
 * position. Lines that are empty or have an empty first field are skipped. GetAquifers,
 * GetSnowPacks, GetJunctions, GetOutfalls and GetDividers build and return new lists.
 * ReadGroundWater and ReadGWF instead fill in subcatchments already held in the model info, so
 * subcatchments must be loaded first, and ReadGroundWater must run before ReadGWF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        /// <summary>
        /// Builds one Aquifer per usable line, reading twelve numbers in a fixed order after the
        /// ID. A second line with the same ID adds a second entry rather than merging into the
        /// first.
        /// </summary>
        private List<Aquifer> GetAquifers(List<string> pLineList)
        {
            // Each numeric field is parsed with Str2Dbl and a fallback of 0, so an unreadable
            // value is stored as 0 rather than stopping the read.
            List<Aquifer> aquifers = new List<Aquifer>();
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string assetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(assetID)) continue;

                Aquifer aquifer = new Aquifer();
                aquifer.AssetId = assetID;

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Por = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.WP = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.FC = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Ks = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Kslp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Tslp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.ETu = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.ETs = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Seep = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Ebot = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Egw = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Umc = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                // The last field, Epat, is kept as raw text and not parsed as a number.
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                aquifer.Epat = StringHandling.GetFirstToken(sTxt, "\t");

                aquifers.Add(aquifer);
            }

            return aquifers;
        }

        /// <summary>
        /// Attaches groundwater settings to subcatchments that already exist in pModelInfo. It
        /// returns true once the loop finishes, whatever the lines held.
        /// </summary>
        private bool ReadGroundWater(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string sAssetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // The match is an exact string compare on AssetId. A line naming a subcatchment
                // that is not loaded yet is dropped silently, so Subcatchments must be filled
                // before this runs.
                var sc = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                if (sc == null) continue;
                // A fresh Groundwater object replaces any earlier one, so when two lines name the
                // same subcatchment the later line wins. It also wipes any LatExpr or DeepExpr set
                // before, which is one reason ReadGWF must run after this method.
                sc.Groundwater = new Groundwater();

                // Aquifer and Node are stored as names only; nothing here checks them against the
                // aquifer list or the node lists.
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Aquifer = StringHandling.GetFirstToken(sTxt, "\t");

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Node = StringHandling.GetFirstToken(sTxt, "\t");

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Esurf = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.A1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.B1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.A2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.B2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.A3 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Dsw = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Egwt = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Ebot = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Egw = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                sc.Groundwater.Umc = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
            }

            return true;
        }

        /// <summary>
        /// Stores flow expressions on groundwater objects that ReadGroundWater has already created.
        /// It returns true once every line has been handled.
        /// </summary>
        private bool ReadGWF(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string sAssetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                var sc = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                // Subcatchments that have no Groundwater object are skipped, so an expression line
                // for a subcatchment with no groundwater line is lost.
                if (sc == null || sc.Groundwater == null) continue;

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                string gType = StringHandling.GetFirstToken(sTxt, "\t");

                // After the type field, the rest of the line up to the first ';' is taken as one
                // expression, so tabs inside the expression stay part of it.
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                // The check is an exact, case-sensitive match on "LATERAL". Any other type,
                // including an empty one, goes to DeepExpr, and a later line of the same kind
                // overwrites the earlier one.
                if (gType == "LATERAL") sc.Groundwater.LatExpr = StringHandling.GetFirstToken(sTxt, ";");
                else sc.Groundwater.DeepExpr = StringHandling.GetFirstToken(sTxt, ";");
            }

            return true;
        }

        /// <summary>
        /// Gathers snow packs whose parameters are spread over several lines that share one ID.
        /// Each line fills one part of the pack, chosen by the second field.
        /// </summary>
        private List<SnowPack> GetSnowPacks(List<string> pLineList)
        {
            List<SnowPack> snowPacks = new List<SnowPack>();
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string sAssetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // A pack seen earlier is looked up and added to, so all lines for an ID share one
                // object. bIsNew makes sure that object goes into the list once, at the place
                // where the ID first appears.
                bool bIsNew = false;
                var sp = snowPacks.FirstOrDefault(p => p.AssetId == sAssetID);
                if (sp == null)
                {
                    sp = new SnowPack();
                    sp.AssetId = sAssetID;
                    bIsNew = true;
                }

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                string sType = StringHandling.GetFirstToken(sTxt, "\t");
                // The type match is exact and case-sensitive. An unknown type matches no case, yet
                // a new pack is still added with none of its parts set. A repeated type replaces
                // that part with a new object.
                switch (sType)
                {
                    // The plowable part takes seven numbers. Its seventh value goes to SNN0,
                    // whereas the impervious and pervious parts store their seventh value as
                    // SD100.
                    case "PLOWABLE":
                        sp.Plowable = new SPPlowable();

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.Cmin = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.Cmax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.Tbase = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.FWF = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.SD0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.FW0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Plowable.SNN0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        break;

                    case "IMPERVIOUS":
                        sp.Impervious = new SPParameter();

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.Cmin = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.Cmax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.Tbase = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.FWF = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.SD0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.FW0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Impervious.SD100 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                        break;

                    case "PERVIOUS":
                        sp.Pervious = new SPParameter();
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.Cmin = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.Cmax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.Tbase = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.FWF = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.SD0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.FW0 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Pervious.SD100 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                        break;

                    // The removal part reads six fractions and depths, then a final subcatchment
                    // name kept as text.
                    case "REMOVAL":
                        sp.Removal = new SPRemoval();

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Dplow = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Fout = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Fimp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Fperv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Fimelt = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Fsub = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        sp.Removal.Scatch = StringHandling.GetFirstToken(sTxt, "\t");
                        break;
                }

                if (bIsNew) snowPacks.Add(sp);
            }

            return snowPacks;
        }

        /// <summary>
        /// Builds one Junction per usable line, with five numbers after the ID and an optional
        /// trailing comment.
        /// </summary>
        private List<Junction> GetJunctions(List<string> pLineList)
        {
            List<Junction> junctions = new List<Junction>();
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string assetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(assetID)) continue;

                Junction junction = new Junction();
                junction.AssetId = assetID;

                // The comment is taken from the whole line before the line is cut at ';', so the
                // comment text is never read as numbers. For "J1\t10\t5\t0\t0\t0;inlet",
                // Description becomes "inlet", Elevation 10 and DepthMax 5.
                string comment = StringHandling.TrimFirstToken(sTxt, ";");
                sTxt = StringHandling.GetFirstToken(sTxt, ";");
                junction.Description = comment;

                // This first trim drops the ID, which was read above but is still at the front of
                // sTxt.
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                junction.Elevation = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                junction.DepthMax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                junction.DepthInit = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                junction.DepthSur = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                junction.PondedArea = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                junctions.Add(junction);
            }

            return junctions;
        }

        /// <summary>
        /// Builds one Outfall per usable line. The number and meaning of the fields after the type
        /// depend on the outfall type.
        /// </summary>
        private List<Outfall> GetOutfalls(List<string> pLineList)
        {
            List<Outfall> outfalls = new List<Outfall>();
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string assetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(assetID)) continue;

                Outfall outfall = new Outfall();
                outfall.AssetId = assetID;

                // As in GetJunctions, the text after ';' becomes the description and is cut off
                // before the fields are parsed.
                string comment = StringHandling.TrimFirstToken(sTxt, ";");
                sTxt = StringHandling.GetFirstToken(sTxt, ";");
                outfall.Description = comment;

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                outfall.Elevation = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                string oType = StringHandling.GetFirstToken(sTxt, "\t");

                // Enum.TryParse without ignoreCase is case-sensitive, so a type such as "free" or
                // an unknown word falls back to FREE. The fields after it are then read as a FREE
                // outfall.
                OutfallType outfallType = OutfallType.FREE;
                if(!Enum.TryParse(oType, out outfallType)) outfallType= OutfallType.FREE;
                outfall.Type = outfallType;

                switch (outfallType)
                {
                    // FREE and NORMAL carry no value of their own, so the gate flag comes straight
                    // after the type, followed by the route-to name.
                    case OutfallType.FREE:
                    case OutfallType.NORMAL:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(sTxt, "\t"), false);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.RouteTo = StringHandling.GetFirstToken(sTxt, "\t");
                        break;

                    // FIXED, TIDAL and TIMESERIES each put one field before the gate flag: a stage
                    // number, a curve name or a time-series name. This shifts Gated and RouteTo
                    // one place to the right compared with FREE.
                    case OutfallType.FIXED:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.Stage = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        // Str2Bool falls back to false, so a missing or unreadable gate flag
                        // leaves the outfall ungated.
                        outfall.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(sTxt, "\t"), false);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.RouteTo = StringHandling.GetFirstToken(sTxt, "\t");
                        break;

                    case OutfallType.TIDAL:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.TidalCurve = StringHandling.GetFirstToken(sTxt, "\t");

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(sTxt, "\t"), false);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.RouteTo = StringHandling.GetFirstToken(sTxt, "\t");
                        break;
                    case OutfallType.TIMESERIES:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.TimeSeries = StringHandling.GetFirstToken(sTxt, "\t");

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(sTxt, "\t"), false);

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        outfall.RouteTo = StringHandling.GetFirstToken(sTxt, "\t");
                        break;
                }

                outfalls.Add(outfall);
            }

            return outfalls;
        }

        /// <summary>
        /// Builds one Divider per usable line. The diverted link and the type come first, then
        /// fields that depend on the type, then four depth and area values.
        /// </summary>
        private List<Divider> GetDividers(List<string> pLineList)
        {
            List<Divider> dividers = new List<Divider>();
            foreach (var line in pLineList)
            {
                string sTxt = line;
                if (string.IsNullOrEmpty(sTxt)) continue;

                string assetID = StringHandling.GetFirstToken(sTxt, "\t");
                if (string.IsNullOrEmpty(assetID)) continue;

                Divider divider = new Divider();
                divider.AssetId = assetID;

                // The comment is split off first so that it cannot be read as a trailing number.
                string comment = StringHandling.TrimFirstToken(sTxt, ";");
                sTxt = StringHandling.GetFirstToken(sTxt, ";");
                divider.Description = comment;

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.Elevation = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.DivLink = StringHandling.GetFirstToken(sTxt, "\t");

                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                string oType = StringHandling.GetFirstToken(sTxt, "\t");

                // An unknown or differently cased type falls back to CUTOFF, which then reads one
                // flow value.
                DividerType dividerType = DividerType.CUTOFF;
                if(!Enum.TryParse(oType, out dividerType)) dividerType = DividerType.CUTOFF;
                divider.Type = dividerType;

                // Each branch uses up a different number of fields, and that decides where the
                // shared fields after the switch begin.
                switch (dividerType)
                {
                    // For "D1\t100\tC1\tCUTOFF\t2.5\t8\t0\t0\t0", FlowMin becomes 2.5 and DepthMax
                    // 8.
                    case DividerType.CUTOFF:

                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        divider.FlowMin = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                        break;

                    // TABULAR stores only the curve name and sets no flow value.
                    case DividerType.TABULAR:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        divider.Curve = StringHandling.GetFirstToken(sTxt, "\t");

                        break;

                    // WEIR writes FlowMin like CUTOFF, then reads a height and a coefficient,
                    // three fields in all.
                    case DividerType.WEIR:
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        divider.FlowMin = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                        
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        divider.Height= StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                        
                        sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                        divider.Coefficient= StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                        
                        break;

                    // OVERFLOW reads no extra field, so DepthMax is the field right after the
                    // type.
                    case DividerType.OVERFLOW:
                        break;
                }

                // These four trailing values are read in the same order for every type. Only where
                // they start changes, according to the branch taken above.
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.DepthMax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.DepthInit= StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.DepthSur= StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);
                
                sTxt = StringHandling.TrimFirstToken(sTxt, "\t");
                divider.PondedArea= StringHandling.Str2Dbl(StringHandling.GetFirstToken(sTxt, "\t"), 0);

                dividers.Add(divider);
            }

            return dividers;
        }
    }
}
