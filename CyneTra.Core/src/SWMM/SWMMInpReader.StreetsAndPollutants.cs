/*
 * Turns lists of text lines, each list holding the data lines of one input-file section, into SWMM
 * model objects. The Get methods build and return new lists. The Read methods attach values to
 * conduits, subcatchments or landuses already held in SWMMModelInfo, so those collections must be
 * filled before they run, and lines naming an unknown ID are dropped. Every line is read by
 * repeatedly taking the first token and trimming it off, so a value's meaning comes only from its
 * position. Transects are the one record spread over several lines, so GetTransects carries state
 * from line to line.
 */
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        /// <summary>
        /// Builds transects from a mix of NC, X1 and GR lines whose meaning depends on their order.
        /// NC sets three roughness values that every later X1 copies until the next NC. X1 starts a
        /// new transect. GR lines add points to the transect named by the most recent X1. For
        /// example, the sequence NC, X1 A, GR, GR, X1 B, GR gives A two point lines and B one, and
        /// both get the same roughness.
        /// </summary>
        List<Transect> GetTransects(List<string> pLineList)
        {
            // These three roughness values and the current ID live outside the loop because they
            // must carry over from one line to the next.
            double nleft = 0;
            double nright = 0;
            double nchannel = 0;
            string sAssetID = "";

            List<Transect> list = new List<Transect>();
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;
             
                string sKey = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sKey)) continue;

                if (sKey == "NC")
                {
                    // Clearing the current ID means GR lines after an NC are ignored until an X1
                    // names a transect again.
                    sAssetID = "";
                    sLine = StringHandling.TrimFirstToken(sLine);
                    nleft = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    nright = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    nchannel = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                }
                else if (sKey == "X1")
                {
                    sLine = StringHandling.TrimFirstToken(sLine);
                    sAssetID = StringHandling.GetFirstToken(sLine);
                    // An X1 with no ID leaves the current ID empty, so the GR lines after it are
                    // skipped too.
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    Transect pTransect = new Transect();
                    // The roughness values are copied from the last NC line, or stay 0 if no NC
                    // came before this X1.
                    pTransect.AssetId = sAssetID;
                    pTransect.Nleft = nleft;
                    pTransect.Nright = nright;
                    pTransect.Nchannel = nchannel;

                    sLine = StringHandling.TrimFirstToken(sLine);
                    long ipoints = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    pTransect.Xleft = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    pTransect.Xright = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    // Xright and the three unused fields are skipped. The next value read is the
                    // seventh field after the ID.
                    sLine = StringHandling.TrimFirstToken(sLine);
                    sLine = StringHandling.TrimFirstToken(sLine);
                    sLine = StringHandling.TrimFirstToken(sLine);
                    sLine = StringHandling.TrimFirstToken(sLine);
                    pTransect.Lfactor = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    pTransect.Wfactor = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                    sLine = StringHandling.TrimFirstToken(sLine);
                    pTransect.Eoffset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));

                    // The transect is added at once so that the GR lines that follow can find it
                    // in the list by ID.
                    list.Add(pTransect);
                }
                else if (sKey == "GR")
                {
                    // GR lines are only accepted while an X1 has set a current transect.
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // The lookup is by ID, so if two X1 lines share an ID, the points go to the
                    // first transect with that ID.
                    Transect pTransect = list.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (pTransect == null) continue;

                    // This drops the GR keyword. The rest of the line is a flat run of elevation
                    // and station pairs.
                    sLine = StringHandling.TrimFirstToken(sLine);
                    // The loop's step trims the station token, and the body trims the elevation
                    // token, so each pass uses two tokens. For example, "10 0 8 5" gives
                    // (elevation 10, station 0) and then (elevation 8, station 5).
                    for (;!string.IsNullOrEmpty(sLine);
                        sLine = StringHandling.TrimFirstToken(sLine))
                    {
                        float eelev = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        float station = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));

                        // The file gives elevation before station, but AddPoint takes station
                        // first. Both are narrowed from double to float.
                        pTransect.AddPoint(station, eelev);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Reads one street per line from fixed positions after the ID: crown width, curb height,
        /// cross slope, road roughness, a, W, sides, then the three back-section values. Duplicate
        /// IDs are not merged, so each line gives its own entry.
        /// </summary>
        List<Street> GetStreets(List<string> pLineList)
        {
            List<Street> list = new List<Street>();
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Street pStreet = new Street();
                pStreet.AssetId = sAssetID;

                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.Tcrown = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.Hcurb = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.Sx = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.nRoad = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.a = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.W = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                int iside = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine));
                // Only a sides value of exactly 1 gives RIGHT. Anything else, including 2, 0 or
                // whatever Str2Int gives for a missing token, is stored as BOTH.
                if (iside == 1) pStreet.Sides = StreetSides.RIGHT;
                else pStreet.Sides = StreetSides.BOTH;

                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.Tback = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.Sback = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pStreet.nBack = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));

                list.Add(pStreet);
            }

            return list;
        }

        /// <summary>
        /// Reads inlet definitions. A second line with an ID already in the list does not make a
        /// new inlet. It fills more fields on the existing one and marks it as a combination. For
        /// example, a grate line and then a curb-opening line for the same ID give one
        /// CombinationGeneral inlet holding both the grate and the curb values.
        /// </summary>
        List<Inlet> GetInlets(List<string> pLineList)
        {
            List<Inlet> list = new List<Inlet>();
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Inlet pInlet = null;
                // The lookup finds the first inlet with this ID among those built from earlier
                // lines. bAdd tracks whether this line makes a new inlet or adds to an existing
                // one.
                pInlet = list.FirstOrDefault(p => p.AssetId == sAssetID);
                bool bAdd = true;
                if (pInlet == null)
                {
                    pInlet = new Inlet();
                    pInlet.AssetId = sAssetID;
                }
                else
                {
                    bAdd =false;
                }

                sLine = StringHandling.TrimFirstToken(sLine);
                string stype = StringHandling.GetFirstToken(sLine);
                // With an empty type token, eType keeps the enum's zero value. A token that is not
                // a name or number of InletType falls back to DropGrate. Enum.TryParse also
                // accepts numeric strings, and by default it is case-sensitive.
                InletType eType = 0;
                if (!string.IsNullOrEmpty(stype))
                {
                    if (!Enum.TryParse<InletType>(stype, out eType)) eType = InletType.DropGrate;
                }
                if (bAdd)
                { 
                    pInlet.Type = eType;
                }
                else
                {
                    // A repeated ID overwrites whatever type was set earlier, so any inlet defined
                    // on two or more lines ends up as CombinationGeneral.
                    pInlet.Type = InletType.CombinationGeneral;
                }

                // The switch uses this line's parsed type, not pInlet.Type, so a repeated line's
                // own parameters are read at the positions its type keyword calls for. Fields set
                // by earlier lines are kept unless this case writes them again.
                switch (eType)
                {
                    case InletType.DropGrate:
                    case InletType.SlottedDrain:
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Length = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        string sgrate = StringHandling.GetFirstToken(sLine);
                        GrateType eGrate = 0;
                        if (!string.IsNullOrEmpty(sgrate))
                        {
                            // Hyphens become underscores so that a grate token written with
                            // hyphens, such as P-1-BAR, matches an enum member name such as
                            // P_1_BAR.
                            sgrate = sgrate.Replace("-", "_");
                            // An empty grate token leaves the enum's zero value. A token that does
                            // not parse falls back to P_1_BAR.
                            if (!Enum.TryParse<GrateType>(sgrate, out eGrate)) eGrate = GrateType.P_1_BAR;
                        }
                        pInlet.GrateType = eGrate;
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Aopen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Vsplash = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        break;
                    case InletType.CurbOpening:
                    case InletType.VerticalCurbOpening:
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.CurbLength = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Height = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        string sthroat = StringHandling.GetFirstToken(sLine);
                        ThroatAngle eThroat = 0;
                        if (!string.IsNullOrEmpty(sthroat))
                        {
                            // An empty throat token keeps the enum's zero value. A token that does
                            // not parse falls back to INCLINE_0_12.
                            if (!Enum.TryParse<ThroatAngle>(sthroat, out eThroat)) eThroat = ThroatAngle.INCLINE_0_12;
                        }
                        pInlet.Throat = eThroat;
                        break;
                    case InletType.Slotted:
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Length = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                        break;
                    // A custom inlet keeps only the name of its capture curve, as a string. The
                    // curve itself is not looked up here.
                    case InletType.CustomInlet:
                        sLine = StringHandling.TrimFirstToken(sLine);
                        pInlet.Curve = StringHandling.GetFirstToken(sLine);
                        break;
                    default:
                        break;
                }

                // Only new inlets are added. A repeated ID has already changed the object that is
                // in the list.
                if (bAdd)
                    list.Add(pInlet);
            }

            return list;
        }

        /// <summary>
        /// Attaches inlet usage data to conduits that already exist in pModelInfo. The result is
        /// always true, whatever the lines contain.
        /// </summary>
        bool ReadInletUsage(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Conduit pConduit =
                    pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pConduit == null) continue;
                // Each matching line replaces the conduit's InletUsage with a new object, so if a
                // conduit appears twice, only its last line counts.
                pConduit.Inlet = new InletUsage();

                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.Inlet = StringHandling.GetFirstToken(sLine);
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.Node = StringHandling.GetFirstToken(sLine);
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.Number = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.Clogged = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.Qmax = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.aLocal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Inlet.wLocal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                string splac = StringHandling.GetFirstToken(sLine);
                InletPlacement ePlac = 0;
                // Unlike the other enum fields, this one has no empty-token check. A missing or
                // unknown placement always becomes ONSAG.
                if (!Enum.TryParse<InletPlacement>(splac, out ePlac)) ePlac = InletPlacement.ONSAG;
                pConduit.Inlet.Placement = ePlac;
            }

            return true;
        }

        /// <summary>
        /// Writes loss, flap-gate and seepage values onto existing conduits, in that field order. A
        /// later line for the same conduit overwrites the earlier values. Always returns true.
        /// </summary>
        bool ReadLosses(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Conduit pConduit =
                    pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pConduit == null) continue;

                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.EntryLoss = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.ExitLoss = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.AvgLoss = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                // The gate flag is read through Str2Bool, so its accepted spellings depend on that
                // helper.
                pConduit.Gated = StringHandling.Str2Bool(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pConduit.Seepage = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
            }

            return true;
        }

        /// <summary>
        /// Reads one pollutant per line in fixed field order after the ID: units, rain, groundwater
        /// and inflow concentrations, decay, a flag, co-pollutant name, co-fraction, dry-weather
        /// and initial concentrations. Units and co-pollutant are kept as raw strings and are not
        /// checked against any list.
        /// </summary>
        List<Pollutant> GetPollutants(List<string> pLineList)
        {
            List<Pollutant> list = new List<Pollutant>();
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Pollutant pPollutant = new Pollutant();
                pPollutant.AssetId = sAssetID;

                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Units = StringHandling.GetFirstToken(sLine);
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Crain = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Cgw = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Cii = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Kdecay = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Sflag = StringHandling.Str2Bool(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.CoPoll = StringHandling.GetFirstToken(sLine);
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.CoFract = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Cdwf = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pPollutant.Cinit = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));

                list.Add(pPollutant);
            }

            return list;
        }
        
        /// <summary>
        /// Reads one landuse per line: sweep interval, availability and last-sweep value, all as
        /// doubles. The buildup lists of these landuses are filled later by ReadBuildups.
        /// </summary>
        List<Landuse> GetLanduses(List<string> pLineList)
        {
            List<Landuse> list = new List<Landuse>();
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Landuse pLanduse = new Landuse();
                pLanduse.AssetId = sAssetID;

                sLine = StringHandling.TrimFirstToken(sLine);
                pLanduse.SweepInterval = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pLanduse.Availability = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                pLanduse.LastSweep = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));

                list.Add(pLanduse);
            }

            return list;
        }
        
        /// <summary>
        /// Adds landuse and percent pairs to existing subcatchments. Each line adds exactly one
        /// pair, so a subcatchment with three landuses needs three lines, and the pairs pile up in
        /// file order. Always returns true.
        /// </summary>
        bool ReadCoverages(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Subcatchment pSubcatchment =
                    pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                    
                if (pSubcatchment == null) continue;

                sLine = StringHandling.TrimFirstToken(sLine);
                string slanduse = StringHandling.GetFirstToken(sLine);
                // A line with a subcatchment ID but no landuse is skipped before any Coverage
                // object is created.
                if (string.IsNullOrEmpty(slanduse)) continue;

                // Coverage and its list are created only when the first valid line for the
                // subcatchment arrives. Lists that already exist are added to, never reset.
                if (pSubcatchment.Coverage == null)
                    pSubcatchment.Coverage = new Coverage();
                if (pSubcatchment.Coverage.Landuses == null)
                    pSubcatchment.Coverage.Landuses = new List<CovItem>();
                    
                CovItem item = new CovItem();
                item.Landuse = slanduse;
                sLine = StringHandling.TrimFirstToken(sLine);
                
                // The percent is stored as read. Nothing checks that a subcatchment's percents add
                // up to any total.
                item.Percent = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                pSubcatchment.Coverage.Landuses.Add(item);
            }


            return true;
        }

        /// <summary>
        /// Adds initial buildup entries to existing subcatchments, one pollutant and amount per
        /// line, creating Loading and its list on first use. Always returns true.
        /// </summary>
        bool ReadLoadings(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Subcatchment pSubcatchment =
                    pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);

                if (pSubcatchment == null) continue;

                sLine = StringHandling.TrimFirstToken(sLine);
                string slanduse = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(slanduse)) continue;

                if (pSubcatchment.Loading == null)
                    pSubcatchment.Loading = new Loading();
                if (pSubcatchment.Loading.Buildups == null)
                    pSubcatchment.Loading.Buildups = new List<LoadItem>();

                LoadItem item = new LoadItem();
                // The second token is the pollutant name, even though the local variable that
                // holds it is named slanduse.
                item.Pollut = slanduse;
                sLine = StringHandling.TrimFirstToken(sLine);

                item.InitBuildup = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                pSubcatchment.Loading.Buildups.Add(item);
            }

            return true;
        }

        /// <summary>
        /// Adds buildup functions to landuses already in pModelInfo.Landuses, keyed by the first
        /// token, so those landuses must be loaded first. Each line adds one pollutant entry.
        /// Always returns true.
        /// </summary>
        bool ReadBuildups(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string pLine in pLineList)
            {
                string sLine = pLine;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                Landuse pLandues =
                    pModelInfo.Landuses.FirstOrDefault(p => p.AssetId == sAssetID);

                if (pLandues == null) continue;

                sLine = StringHandling.TrimFirstToken(sLine);
                string slanduse = StringHandling.GetFirstToken(sLine);
                if (string.IsNullOrEmpty(slanduse)) continue;

                if (pLandues.Buildups == null)
                    pLandues.Buildups = new List<Buildup>();

                Buildup item = new Buildup();
                item.Pollutant = slanduse;

                sLine = StringHandling.TrimFirstToken(sLine);
                string sfunc = StringHandling.GetFirstToken(sLine);
                BuildupFunctionType eFunc = 0;
                // With no empty-token check, a missing or unknown function name becomes NONE.
                if (!Enum.TryParse<BuildupFunctionType>(sfunc, out eFunc)) eFunc = BuildupFunctionType.NONE;
                item.FuncType = eFunc;

                sLine = StringHandling.TrimFirstToken(sLine);
                item.C1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                item.C2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                sLine = StringHandling.TrimFirstToken(sLine);
                // The third coefficient is kept as a raw string, while C1 and C2 are parsed as
                // numbers.
                item.C3 = StringHandling.GetFirstToken(sLine);
                sLine = StringHandling.TrimFirstToken(sLine);
                string snorm = StringHandling.GetFirstToken(sLine);
                BuildupNormalizer eNorm = 0;
                // A missing or unknown normalizer falls back to AREA.
                if (!Enum.TryParse<BuildupNormalizer>(snorm, out eNorm)) eNorm = BuildupNormalizer.AREA;
                item.PerUnit = eNorm;

                pLandues.Buildups.Add(item);
            }

            return true;
        }
    }
}
