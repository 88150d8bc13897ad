/*
 * Builds a WaterModelInfo from an EPANET inp file. It opens the file in the engine through
 * WaterEngineAPI, then reads patterns, curves, nodes, links, controls, options, quality settings
 * and time parameters by their 1-based engine indices and copies them into model objects. Objects
 * refer to each other by ID string: an engine index is always turned back into the ID of the
 * pattern, curve or node it points to. Some values are read from the inp file directly by
 * WaterModelInfo helpers. One of these runs before the engine queries, and up to three run after
 * them, depending on what the queries found. The engine project is closed in the finally block
 * only when this call opened it, and any failure is reported through ServiceModule.ShowMsg and
 * gives a null result.
 */
using CyneTra.Application.Engine;
using CyneTra.Application.Extentions;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.EFCoreDb;
using CyneTra.EFCoreDb.Exchange.WaterExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyneTra.Application
{
    /// <summary>
    /// after import model data to the database, provide functions to search these data.
    /// </summary>
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// read EPANET model from a inp file and extract it to the class WaterModelInfo
        /// </summary>
        /// <param name="inpFile">inp file path</param>
        /// <param name="sOutputFile">EPANET ourput file path, usually it is empty or it ends with .out</param>
        /// <param name="bSkipENOpen">if it is true, no call EPANET's Open function</param>
        /// <param name="bSkipAddOnData">if the model only contains WNTR's extended features, only the EPANET model part will be extracted when this parameter is true.</param>
        /// <param name="bCreateNew">if true, it will create a new model, otherwise it will add new data to ModelInfo</param>
        /// <returns>a class contains all model info</returns>
        public WaterModelInfo GetEPANETModelInfo(string inpFile, string sOutputFile = "",
            bool bSkipENOpen = false, bool bSkipAddOnData = true, bool bCreateNew = true)
        {
            // True only after this call has opened the engine project. The finally block calls
            // ENclose only when it is true, so a project the caller opened (bSkipENOpen) stays
            // open, and a failed open is not closed a second time.
            bool isOpened = false;
            try
            {
                // Derive the report path from the input path; for example, "net.inp" gives
                // "net.rpt". Only the file extension is changed, whatever its case or name.
                string rptFile = System.IO.Path.ChangeExtension(inpFile, ".rpt");
                string outPutFile = sOutputFile;
                // When no output path is given, it is derived from the input path the same way as
                // the report path, so "net.inp" gives "net.out". When one is given, the report
                // path is rebuilt from it by replacing each ".out" substring, so "run/a.out" gives
                // "run/a.rpt", and the report path derived above is discarded.
                if (string.IsNullOrEmpty(outPutFile))
                {
                    outPutFile = System.IO.Path.ChangeExtension(inpFile, ".out");
                }
                else
                {
                    rptFile = outPutFile.Replace(".out", ".rpt");
                }
                ErrorCode errcode = ErrorCode.Ok;
                if (!bSkipENOpen)//because api function ENopen need files which could not open with share read, we have to close all files
                {
                    // Opens the project in the engine. When bSkipENOpen is true, every
                    // WaterEngineAPI query below reads whatever project the caller already has
                    // open instead.
                    errcode = WaterEngineAPI.ENopen(inpFile, rptFile, outPutFile, null, 0);
                    // On a failed open, the engine writes its report and closes before the message
                    // is shown. isOpened stays false, so the finally block does not close again,
                    // and the method returns null.
                    if (errcode != ErrorCode.Ok)
                    {
                        WaterEngineAPI.ENreport();
                        WaterEngineAPI.ENclose();
                        isOpened = false;
                        ServiceModule.ShowMsg("Unable to read inp file. " +
                            GetRunErrorMessage(errcode), MessageCategory.Error, errcode);
                        return null;
                    }
                    isOpened = true;
                }

                WaterModelInfo model = ModelInfo;//we must read wntr addon data before read inp, because breakpipe and restoredpipe could be changed by rules
                // Holds the comma-separated multi-trace node list of the current ModelInfo. It is
                // needed because the OptionQuality object holding that list is replaced by a new
                // one further down. It is filled only when add-on data is wanted and the current
                // model uses MULTITRACE; otherwise it stays empty and the engine's quality type is
                // used as is.
                string traceNodeIds = "";
                if (!bSkipAddOnData)
                {
                    if (model != null)
                    {
                        // The null-conditional access treats a model with no OptionQuality as not
                        // multi-trace.
                        if (model.OptionQuality?.QualityType == QualType.MULTITRACE)
                        {
                            traceNodeIds = model.OptionQuality.TraceNodeId;
                        }
                    }
                }


                // When a model exists and bCreateNew is false, ModelInfo itself is filled in
                // place. Each list below is replaced only when the engine reports at least one
                // item of that kind, so a kind with a zero count keeps its previous list.
                if (model == null || bCreateNew)
                {
                    model = new WaterModelInfo();
                }
                model.ReadRuleBasedControls(inpFile);//some active control are from rule control, we need to get it first

                // Set while reading tanks and valves. After all objects are read, these flags
                // decide whether the inp file is read again for tank minimum volumes and for
                // negative valve settings.
                bool bHasTankMinVol = false;
                bool bHasValveSetting = false;
                // Buffers reused for every string the engine returns. sbID receives the current
                // object's own ID, or a demand name. sbID2 receives the IDs of patterns and curves
                // that the current object refers to.
                StringBuilder sbID = new StringBuilder(64);
                StringBuilder sbID2 = new StringBuilder(64);
                StringBuilder sbComment = new StringBuilder(500);
                // Receives each float value read from the engine. It is copied into the model
                // right after each read because the next read overwrites it.
                float v = 0;
                //**************************************************Patterns**********************************************************
                int nCount = 0;
                // Pattern indices run from 1 to nCount. nCount is also checked before most of the
                // pattern lookups made for nodes, links and options further down.
                WaterEngineAPI.ENgetcount(CountType.PATCOUNT, out nCount);
                if (nCount > 0)
                {
                    model.Patterns = new List<Pattern>();
                    for (int i = 1; i <= nCount; i++)
                    {
                        WaterEngineAPI.ENgetpatternid(i, sbID);
                        // A pattern with an empty ID or with no values is left out, so positions
                        // in model.Patterns can differ from engine indices. Other objects refer to
                        // patterns only by ID, never by list position.
                        if (sbID.Length > 0)
                        {
                            string sDes = "";
                            // The description stays empty unless the engine returns a non-empty
                            // comment into sbComment.
                            WaterEngineAPI.ENgetcomment(ObjectType.PATTERN, i, sbComment);
                            if (sbComment.Length > 0)
                            {
                                sDes = sbComment.ToString();
                            }
                            int nLength = 0;
                            WaterEngineAPI.ENgetpatternlen(i, out nLength);
                            if (nLength > 0)
                            {
                                List<float> fs = new List<float>();
                                // Values are read in period order from 1 to nLength, so Values[0]
                                // holds the multiplier for the first period. For example, a
                                // pattern with multipliers 1.0, 1.2 and 0.8 gives Values = {1.0,
                                // 1.2, 0.8}.
                                for (int j = 1; j <= nLength; j++)
                                {
                                    WaterEngineAPI.ENgetpatternvalue(i, j, out v);
                                    fs.Add(v);
                                }
                                model.Patterns.Add(new Pattern()
                                {
                                    ID = sbID.ToString(),
                                    Values = fs.ToArray(),
                                    Description = sDes
                                });
                            }
                        }
                    }
                }
                //********************************************Curves***********************************************
                int nCurves = 0;
                // Curves use the same scheme as patterns: indices 1 to nCurves, skipped when the
                // ID is empty or the curve has no points. nCurves is later checked before most
                // curve lookups for tanks and pumps.
                WaterEngineAPI.ENgetcount(CountType.CURVECOUNT, out nCurves);
                if (nCurves > 0)
                {
                    model.Curves = new List<Curve>();
                    for (int i = 1; i <= nCurves; i++)
                    {
                        WaterEngineAPI.ENgetcurveid(i, sbID);
                        if (sbID.Length > 0)
                        {
                            string sDes = "";
                            WaterEngineAPI.ENgetcomment(ObjectType.CURVE, i, sbComment);
                            if (sbComment.Length > 0)
                            {
                                sDes = sbComment.ToString();
                            }
                            string sCurveId = sbID.ToString();
                            int nLength = 0;
                            WaterEngineAPI.ENgetcurvelen(i, out nLength);
                            if (nLength > 0)
                            {
                                List<float[]> fs = new List<float[]>();
                                for (int j = 1; j <= nLength; j++)
                                {
                                    float x = 0;
                                    float y = 0;
                                    WaterEngineAPI.ENgetcurvevalue(i, j, out x, out y);
                                    // Each point is stored as a two-element array {x, y}. For
                                    // example, points (0, 100) and (50, 80) give Values = {{0,
                                    // 100}, {50, 80}}.
                                    fs.Add(new float[] { x, y });
                                }
                                model.Curves.Add(new Curve()
                                {
                                    ID = sbID.ToString(),
                                    Values = fs.ToArray(),
                                    Description = sDes
                                });
                            }
                        }
                    }
                }
                //********************************************Nodes***********************************************
                int nNodeNum = 0;
                // The three node lists are created only when the network has nodes. Each node is
                // sorted into Junctions, Tanks or Reservoirs by its engine node type and keeps its
                // engine index in NetworkIndex.
                WaterEngineAPI.ENgetcount(CountType.NODECOUNT, out nNodeNum);
                if (nNodeNum > 0)
                {
                    model.Junctions = new List<Junction>();
                    model.Tanks = new List<Tank>();
                    model.Reservoirs = new List<Reservoir>();
                    for (int i = 1; i <= nNodeNum; i++)
                    {
                        WaterEngineAPI.ENgetnodeid(i, sbID);
                        // A node with an empty ID is skipped and added to no list.
                        if (sbID.Length < 1)
                        {
                            continue;
                        }
                        string sDes = "";
                        WaterEngineAPI.ENgetcomment(ObjectType.NODE, i, sbComment);
                        if (sbComment.Length > 0)
                        {
                            sDes = sbComment.ToString();
                        }
                        double x = 0, y = 0;
                        // Coordinates are read before the node type is known, so all three kinds
                        // take X and Y from this one call.
                        WaterEngineAPI.ENgetcoord(i, out x, out y);
                        NodeType nodeType = NodeType.Junction;
                        WaterEngineAPI.ENgetnodetype(i, out nodeType);
                        if (nodeType == NodeType.Junction)
                        {
                            // The junction's AssetId is copied from sbID first, because the demand
                            // loop below overwrites sbID with demand names.
                            Junction junction = new Junction();
                            junction.AssetId = sbID.ToString();
                            junction.NetworkIndex = i;
                            junction.X = x;
                            junction.Y = y;
                            junction.Description = sDes;

                            // For a junction, the base demand and demand pattern are read here as
                            // single node values. The demand loop below keeps only the name of
                            // category 1, and takes base demand and pattern only for categories 2
                            // to 10.
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out v);
                            junction.Elevation = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.BASEDEMAND, out v);
                            junction.BaseDemand = v;
                            int nPatIndex = 0;
                            if (nCount > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.PATTERN, out v);
                                // The engine returns a pattern index as a float, so it is rounded:
                                // 3.0 and 2.9999 both give index 3. Index 0 means no pattern and
                                // leaves Pattern unset.
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        junction.Pattern = sbID2.ToString();
                                    }
                                }
                            }
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.EMITTER, out v);
                            junction.EmitFlowCoeff = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out v);
                            junction.InitQuality = v;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out v);
                            // The float source code is truncated to int and cast to SourceType;
                            // the same conversion is used for tanks and reservoirs.
                            junction.SourceType = (SourceType)((int)v);
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out v);
                            junction.SourceQuality = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out v);
                            // This source pattern lookup is not guarded by nCount. An index of 0
                            // still leaves SourcePatternId unset.
                            nPatIndex = (int)Math.Round(v);
                            if (nPatIndex > 0)
                            {
                                WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                if (sbID2.Length > 0)
                                {
                                    junction.SourcePatternId = sbID2.ToString();
                                }
                            }
                            int nDemands = 0;
                            // Demand categories are numbered from 1 to nDemands. A junction with
                            // no categories skips the loop and keeps only the single demand values
                            // read above.
                            WaterEngineAPI.ENgetnumdemands(i, out nDemands);
                            if (nDemands > 0)
                            {
                                for (int j = 1; j <= nDemands; ++j)
                                {
                                    WaterEngineAPI.ENgetdemandname(i, j, sbID);
                                    if (j == 1)
                                    {
                                        // Only the name of category 1 is kept.
                                        junction.BaseDemandName = sbID.ToString();
                                    }
                                    else
                                    {
                                        float fDemand = 0;
                                        WaterEngineAPI.ENgetbasedemand(i, j, out fDemand);
                                        int nPat = 0;
                                        WaterEngineAPI.ENgetdemandpattern(i, j, out nPat);
                                        string sPat = "";
                                        if (nCount > 0)
                                        {
                                            // The category's pattern index becomes an ID only when
                                            // the model has patterns. sPat stays empty when the
                                            // index is 0.
                                            WaterEngineAPI.ENgetdemandpattern(i, j, out nPatIndex);
                                            if (nPatIndex > 0)
                                            {
                                                WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                                if (sbID2.Length > 0)
                                                {
                                                    sPat = sbID2.ToString();
                                                }
                                            }
                                        }
                                        // Categories 2 to 10 map onto the pairs Demand2/Pattern2
                                        // through Demand10/Pattern10. For example, a junction with
                                        // 12 categories fills Demand2 to Demand10, and the values
                                        // read for categories 11 and 12 match no branch and are
                                        // not stored.
                                        if (j == 2)
                                        {
                                            junction.Demand2 = fDemand;
                                            junction.Pattern2 = sPat;
                                        }
                                        else if (j == 3)
                                        {
                                            junction.Demand3 = fDemand;
                                            junction.Pattern3 = sPat;
                                        }
                                        else if (j == 4)
                                        {
                                            junction.Demand4 = fDemand;
                                            junction.Pattern4 = sPat;
                                        }
                                        else if (j == 5)
                                        {
                                            junction.Demand5 = fDemand;
                                            junction.Pattern5 = sPat;
                                        }
                                        else if (j == 6)
                                        {
                                            junction.Demand6 = fDemand;
                                            junction.Pattern6 = sPat;
                                        }
                                        else if (j == 7)
                                        {
                                            junction.Demand7 = fDemand;
                                            junction.Pattern7 = sPat;
                                        }
                                        else if (j == 8)
                                        {
                                            junction.Demand8 = fDemand;
                                            junction.Pattern8 = sPat;
                                        }
                                        else if (j == 9)
                                        {
                                            junction.Demand9 = fDemand;
                                            junction.Pattern9 = sPat;
                                        }
                                        else if (j == 10)
                                        {
                                            junction.Demand10 = fDemand;
                                            junction.Pattern10 = sPat;
                                        }
                                    }
                                }
                            }

                            model.Junctions.Add(junction);
                        }
                        else if (nodeType == NodeType.Tank)
                        {
                            // Tanks take the same AssetId, index, coordinate and description
                            // fields as junctions, followed by geometry, level, mixing and quality
                            // values.
                            Tank tank = new Tank();
                            tank.AssetId = sbID.ToString();
                            tank.NetworkIndex = i;
                            tank.X = x;
                            tank.Y = y;
                            tank.Description = sDes;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out v);
                            tank.Elevation = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKDIAM, out v);
                            tank.Diameter = v;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKLEVEL, out v);
                            tank.InitLevel = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MINLEVEL, out v);
                            tank.MinLevel = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MAXLEVEL, out v);
                            tank.MaxLevel = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MINVOLUME, out v);
                            tank.MinVolume = v;
                            if (tank.MinLevel > 0 && tank.MinVolume > 0) //if min level and min volume is zero, then  min volume will be calculated.
                            {
                                // For example, MinLevel 2 with MinVolume 30 sets the flag, while
                                // any tank with MinVolume 0 does not. One such tank is enough to
                                // make ReadTankMinVol run after all objects are read.
                                bHasTankMinVol = true;
                            }

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.OVERFLOW, out v);
                            // Only an exact value of 1 counts as overflow enabled. Any other
                            // value, including 0, leaves CanOverflow false.
                            tank.CanOverflow = v == 1;

                            int nCurve = 0;
                            if (nCurves > 0)
                            {
                                // The volume curve index is turned into an ID only when the model
                                // has curves. As with patterns, it is rounded, and 0 means no
                                // curve.
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKVOLCURVE, out v);
                                nCurve = (int)Math.Round(v);
                                if (nCurve > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(nCurve, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        tank.VolumeCurveId = sbID2.ToString();
                                    }
                                }
                            }

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MIXMODEL, out v);
                            // The float mixing code is truncated to int and cast to MixType.
                            tank.MixingModel = (MixType)((int)v);
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MIXFRACTION, out v);
                            tank.MixingFraction = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANK_KBULK, out v);
                            tank.BulkReactionCoeff = v;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out v);
                            tank.InitQuality = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out v);
                            tank.SourceType = (SourceType)((int)v);
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out v);
                            tank.SourceQuality = v;

                            int nPatIndex = 0;
                            if (nCount > 0)
                            {
                                // For tanks, the source pattern lookup is guarded by the pattern
                                // count.
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out v);
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        tank.SourcePatternId = sbID2.ToString();
                                    }
                                }
                            }

                            model.Tanks.Add(tank);
                        }
                        else if (nodeType == NodeType.Reservoir)
                        {
                            // Reservoirs keep only elevation, quality settings and two pattern
                            // IDs.
                            Reservoir reservoir = new Reservoir();
                            reservoir.AssetId = sbID.ToString();
                            reservoir.NetworkIndex = i;
                            reservoir.X = x;
                            reservoir.Y = y;
                            reservoir.Description = sDes;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out v);
                            reservoir.Elevation = v;

                            int nPatIndex = 0;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out v);
                            reservoir.InitQuality = v;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out v);
                            reservoir.SourceType = (SourceType)((int)v);
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out v);
                            reservoir.SourceQuality = v;
                            // Both pattern lookups run only when the model has patterns. For a
                            // reservoir, the node PATTERN value is stored as HeadPatternId, not as
                            // a demand pattern.
                            if (nCount > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out v);
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        reservoir.SourcePatternId = sbID2.ToString();
                                    }
                                }

                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.PATTERN, out v);
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        reservoir.HeadPatternId = sbID2.ToString();
                                    }
                                }
                            }
                            model.Reservoirs.Add(reservoir);
                        }
                    }
                }
                //************************************************Links*******************************************
                int nLinkNum = 0;
                // The three link lists are created only when the network has links. Pipes and
                // check valves go to Pipes, pumps go to Pumps, and every other link type goes to
                // Valves.
                WaterEngineAPI.ENgetcount(CountType.LINKCOUNT, out nLinkNum);
                if (nLinkNum > 0)
                {
                    model.Pipes = new List<Pipe>();
                    model.Pumps = new List<Pump>();
                    model.Valves = new List<Valve>();
                    for (int i = 1; i <= nLinkNum; ++i)
                    {
                        WaterEngineAPI.ENgetlinkid(i, sbID);
                        if (sbID.Length < 1)
                        {
                            // A link with an empty ID is skipped and added to no list.
                            continue;
                        }
                        // The link ID is copied out here because sbID is reused just below for the
                        // two end node IDs.
                        string sLink = sbID.ToString();
                        string sDes = "";

                        // Any exception from the comment query is swallowed, so the link is still
                        // read, with an empty description.
                        try
                        {
                            WaterEngineAPI.ENgetcomment(ObjectType.LINK, i, sbComment);
                            if (sbComment.Length > 0)
                            {
                                sDes = sbComment.ToString();
                            }
                        }
                        catch
                        {
                        }

                        int nFrom = 0, nTo = 0;
                        string sFrom = "", sTo = "";
                        // End nodes come back as engine node indices and are stored by their IDs,
                        // so links refer to nodes by ID.
                        WaterEngineAPI.ENgetlinknodes(i, out nFrom, out nTo);
                        WaterEngineAPI.ENgetnodeid(nFrom, sbID);
                        sFrom = sbID.ToString();
                        WaterEngineAPI.ENgetnodeid(nTo, sbID);
                        sTo = sbID.ToString();

                        LinkType linkType = LinkType.Pipe;
                        WaterEngineAPI.ENgetlinktype(i, out linkType);
                        if (linkType == LinkType.Pipe || linkType == LinkType.CheckValve)
                        {
                            Pipe pipe = new Pipe();
                            pipe.AssetId = sLink;
                            pipe.NetworkIndex = i;
                            pipe.Description = sDes;
                            pipe.FromNodeId = sFrom;
                            pipe.ToNodeId = sTo;

                            // A check valve is kept as a pipe with CheckValve set; it is not added
                            // to Valves.
                            pipe.CheckValve = linkType == LinkType.CheckValve;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.DIAMETER, out v);
                            pipe.Diameter = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.LENGTH, out v);
                            pipe.Length = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.ROUGHNESS, out v);
                            pipe.Roughness = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out v);
                            pipe.MinorLoss = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSTATUS, out v);
                            // The float status code is truncated to int and cast to LinkStatus;
                            // pumps use the same conversion.
                            pipe.InitialStatus = (LinkStatus)((int)v);
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.KBULK, out v);
                            pipe.BulkCoeff = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.KWALL, out v);
                            pipe.WallCoeff = v;
                            model.Pipes.Add(pipe);
                        }
                        else if (linkType == LinkType.Pump)
                        {
                            Pump pump = new Pump();
                            pump.AssetId = sLink;
                            pump.NetworkIndex = i;
                            pump.Description = sDes;
                            pump.FromNodeId = sFrom;
                            pump.ToNodeId = sTo;
                            PumpType pt = PumpType.NoCurve;
                            // PumpType comes from a dedicated engine call; it does not come from a
                            // link property.
                            WaterEngineAPI.ENgetpumptype(i, out pt);
                            pump.PumpType = pt;
                            int nCurveIndex = 0;

                            // The head curve (PUMP_NCURVE) and efficiency curve (PUMP_ECURVE)
                            // indices are turned into IDs only when the model has curves. Each
                            // index is rounded, and 0 means none.
                            if (nCurves > 0)
                            {
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_NCURVE, out v);
                                nCurveIndex = (int)Math.Round(v);
                                if (nCurveIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(nCurveIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        pump.PumpCurveId = sbID2.ToString();
                                    }
                                }

                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_ECURVE, out v);
                                nCurveIndex = (int)Math.Round(v);
                                if (nCurveIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(nCurveIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        pump.EfficCurveId = sbID2.ToString();
                                    }
                                }
                            }

                            int nPatIndex = 0;
                            // The energy price pattern and speed pattern IDs follow the same rule,
                            // guarded by the pattern count.
                            if (nCount > 0)
                            {
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_EPAT, out v);
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        pump.EnergyPatternId = sbID2.ToString();
                                    }
                                }
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_SPATTERN, out v);
                                nPatIndex = (int)Math.Round(v);
                                if (nPatIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(nPatIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        pump.SpeedPatternId = sbID2.ToString();
                                    }
                                }
                            }

                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out v);
                            pump.MinorLoss = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_E_KWH, out v);
                            pump.Power = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out v);
                            pump.SpeedSetting = v;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSTATUS, out v);
                            pump.InitialStatus = (LinkStatus)((int)v);
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out v);
                            if (v > 0 && v != 1)
                            {
                                pump.SpeedSetting = v;
                            }
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_ECOST, out v);
                            pump.EnergyPrice = v;
                            model.Pumps.Add(pump);
                        }
                        else//valve
                        {
                            // Every link type other than pipe, check valve and pump lands here,
                            // and ValveType keeps the engine link type.
                            Valve valve = new Valve();
                            valve.AssetId = sLink;
                            valve.NetworkIndex = i;
                            valve.Description = sDes;
                            valve.FromNodeId = sFrom;
                            valve.ToNodeId = sTo;
                            valve.ValveType = linkType;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.DIAMETER, out v);
                            valve.Diameter = v;
                            // The setting is read once, and how it is used depends on the valve
                            // type below.
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out v);
                            // A GPV gets InitialSetting 0 and takes its curve from VALVE_CURVE.
                            // The setting value read above is not used for it, and this curve
                            // lookup does not depend on nCurves.
                            if (linkType == LinkType.GPV)
                            {
                                valve.InitialSetting = 0;
                                int nCurveIndex = 0;
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.VALVE_CURVE, out v);
                                nCurveIndex = (int)Math.Round(v);
                                if (nCurveIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(nCurveIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        valve.ValveCurveId = sbID2.ToString();
                                    }
                                }
                            }
                            else if (linkType == LinkType.PCV)
                            {
                                // A PCV keeps the setting read above and takes its curve from
                                // HEADLOSSCURVE. Both GPV and PCV store their curve ID in
                                // ValveCurveId.
                                valve.InitialSetting = v;
                                int nCurveIndex = 0;
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.HEADLOSSCURVE, out v);
                                nCurveIndex = (int)Math.Round(v);
                                if (nCurveIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(nCurveIndex, sbID2);
                                    if (sbID2.Length > 0)
                                    {
                                        valve.ValveCurveId = sbID2.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Other valve types keep the engine setting. A negative value, for
                                // example -5, sets bHasValveSetting, so ReadValveInitSettings is
                                // called with the inp file after all links are read.
                                valve.InitialSetting = v;
                                if (v < 0)
                                {
                                    bHasValveSetting = true;
                                }
                            }
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out v);
                            valve.MinorLoss = v;
                            // Every valve is given ACTIVE here. ReadValveInitStatus is called with
                            // the inp file below whenever the model has at least one valve.
                            valve.InitialStatus = ValveStatus.ACTIVE;
                            model.Valves.Add(valve);
                        }
                    }
                }
                //*************************************************Controls******************************************
                int nControl = 0;
                // Simple controls are read by index, from 1 to nControl. The starting values given
                // to the out variables are always replaced by the call.
                WaterEngineAPI.ENgetcount(CountType.CONTROLCOUNT, out nControl);
                if (nControl > 0)
                {
                    model.Controls = new List<Control>();
                    for (int i = 1; i <= nControl; ++i)
                    {
                        ControlType type = ControlType.LowLevel;
                        int nLink = 0, nNod = 0;
                        float fSet = 999;
                        float fLev = 0;
                        WaterEngineAPI.ENgetcontrol(i, out type, out nLink, out fSet, out nNod, out fLev);
                        // A control with no link index, or whose link has an empty ID, is skipped,
                        // because a control is stored under the ID of the link it acts on.
                        if (nLink <= 0)
                        {
                            continue;
                        }
                        WaterEngineAPI.ENgetlinkid(nLink, sbID);
                        string sLink = sbID.ToString();
                        if (string.IsNullOrEmpty(sLink))
                        {
                            continue;
                        }

                        string sNod = "";
                        // A node index of 0 leaves NodeId empty.
                        if (nNod > 0)
                        {
                            WaterEngineAPI.ENgetnodeid(nNod, sbID);
                            sNod = sbID.ToString();
                        }
                        int nCtrlTime = 0;
                        float fNodeLev = 0;
                        switch (type)
                        {
                            // For timer and time-of-day controls, the last value from ENgetcontrol
                            // holds the control time. It is truncated to whole seconds into Time,
                            // and NodeSetting is set to 0. For example, 7200.0 gives Time 7200 and
                            // NodeSetting 0.
                            case ControlType.Timer:
                            case ControlType.TimeOfDay://time of day
                                nCtrlTime = (int)fLev;
                                fLev = 0;
                                break;

                            // For low- and high-level controls, the value stays in NodeSetting as
                            // the level that triggers the control. For control types that match no
                            // case, the value is kept in NodeSetting unchanged.
                            case ControlType.LowLevel:
                            case ControlType.HiLevel:
                                fNodeLev = fLev;
                                break;

                            default:
                                break;
                        }
                        // Each control is stored as enabled, under its link ID, with the engine
                        // setting as returned.
                        model.Controls.Add(new Control()
                        {
                            AssetId = sLink,
                            Enable = true,
                            ControlType = type,
                            Setting = fSet,
                            NodeId = sNod,
                            NodeSetting = fLev,
                            Time = nCtrlTime
                        });
                    }
                }

                // These inp rereads run only after the object lists are filled. Each one is
                // triggered by what the queries found: any valve, a negative valve setting, or a
                // tank with both a minimum level and a minimum volume above zero.
                if (model.Valves != null && model.Valves.Count > 0)
                {
                    model.ReadValveInitStatus(inpFile);//for ini status, we need to use original setting and status data
                }
                if (bHasValveSetting)
                {
                    model.ReadValveInitSettings(inpFile);//for negative setting, the inp and epanet getvalue is not same
                }
                if (bHasTankMinVol)
                {
                    model.ReadTankMinVol(inpFile);//tank setting data. the minvol calculation is not compatable with epanet's
                }
                //***************************************************Options**********************************************
                model.OptionHydraulic = new OptionHydraulic();
                model.OptionEnergy = new OptionEnergy();
                model.OptionQuality = new OptionQuality();
                model.OptionReaction = new OptionReaction();

                FlowUnit flowUnitsType = FlowUnit.CFS;
                WaterEngineAPI.ENgetflowunits(out flowUnitsType);
                // The flow unit is read first and stored in OptionHydraulic, along with the demand
                // model values that follow.
                model.OptionHydraulic.FlowUnit = flowUnitsType;
                DemandModel demandModel = DemandModel.DDA;
                float fMin = 0;
                float fReq = 0;
                float fPexp = 0;
                // The demand model call returns the model type together with the minimum pressure,
                // required pressure and pressure exponent, which are used for pressure-driven
                // demand.
                WaterEngineAPI.ENgetdemandmodel(out demandModel, out fMin, out fReq, out fPexp);
                model.OptionHydraulic.DemandModel = demandModel;
                model.OptionHydraulic.MinPressure = fMin;
                model.OptionHydraulic.RequiredPressure = fReq;
                model.OptionHydraulic.PressureExponent = fPexp;

                WaterEngineAPI.ENgetoption(MiscOption.TRIALS, out v);
                // The trial count is returned as a float and truncated to int; CHECKFREQ and
                // MAXCHECK below are converted the same way.
                model.OptionHydraulic.MaxTrials = (int)v;
                WaterEngineAPI.ENgetoption(MiscOption.ACCURACY, out v);
                model.OptionHydraulic.Accuracy = v;
                WaterEngineAPI.ENgetoption(MiscOption.TOLERANCE, out v);
                model.OptionHydraulic.Tolerance = v;
                WaterEngineAPI.ENgetoption(MiscOption.EMITEXPON, out v);
                model.OptionHydraulic.EmitterExponent = v;
                WaterEngineAPI.ENgetoption(MiscOption.DEMANDMULT, out v);
                model.OptionHydraulic.DemandMultiplier = v;
                WaterEngineAPI.ENgetoption(MiscOption.HEADERROR, out v);
                model.OptionHydraulic.MaxHeadError = v;
                WaterEngineAPI.ENgetoption(MiscOption.FLOWCHANGE, out v);
                model.OptionHydraulic.MaxFlowChange = v;
                WaterEngineAPI.ENgetoption(MiscOption.HEADLOSSFORM, out v);
                // The float headloss code is converted straight to the HeadLossType enum.
                model.OptionHydraulic.HeadlossModel = (HeadLossType)v;

                WaterEngineAPI.ENgetoption(MiscOption.GLOBALEFFIC, out v);
                model.OptionEnergy.GlobalPumpEfficiency = v;
                WaterEngineAPI.ENgetoption(MiscOption.GLOBALPRICE, out v);
                model.OptionEnergy.GlobalEnergyPrice = v;

                int p = 0;
                // The global energy price pattern is looked up only when the model has patterns.
                // Here, p is truncated, not rounded like the pattern indices read for objects.
                if (nCount > 0)
                {
                    WaterEngineAPI.ENgetoption(MiscOption.GLOBALPATTERN, out v);
                    p = (int)v;
                    if (p > 0)
                    {
                        WaterEngineAPI.ENgetpatternid(p, sbID);
                        if (sbID.Length > 0)
                        {
                            model.OptionEnergy.PricePatternId = sbID.ToString();
                        }
                    }
                }
                WaterEngineAPI.ENgetoption(MiscOption.DEMANDCHARGE, out v);
                model.OptionEnergy.DemandCharge = v;
                WaterEngineAPI.ENgetoption(MiscOption.SP_GRAVITY, out v);
                model.OptionHydraulic.SpecificGravity = v;
                WaterEngineAPI.ENgetoption(MiscOption.SP_VISCOS, out v);
                model.OptionHydraulic.SpecificViscosity = v;
                WaterEngineAPI.ENgetoption(MiscOption.UNBALANCED, out v);
                // Unbalanced defaults to Stop. It becomes Continue only when the engine returns a
                // positive value, so 0 gives Stop.
                model.OptionHydraulic.Unbalanced = Unbalanced.Stop;
                if (v > 0)
                {
                    model.OptionHydraulic.Unbalanced = Unbalanced.Continue;
                }
                WaterEngineAPI.ENgetoption(MiscOption.CHECKFREQ, out v);
                model.OptionHydraulic.CheckFrequency = (int)v;
                WaterEngineAPI.ENgetoption(MiscOption.MAXCHECK, out v);
                model.OptionHydraulic.MaxTrialCheck = (int)v;
                WaterEngineAPI.ENgetoption(MiscOption.DAMPLIMIT, out v);
                model.OptionHydraulic.DampLimit = v;
                WaterEngineAPI.ENgetoption(MiscOption.DIFFUSIVITY, out v);
                model.OptionQuality.SpecificDiffusivity = v;

                WaterEngineAPI.ENgetoption(MiscOption.BULKORDER, out v);
                model.OptionReaction.BulkOrder = v;
                WaterEngineAPI.ENgetoption(MiscOption.WALLORDER, out v);
                model.OptionReaction.WallOrder = v;
                WaterEngineAPI.ENgetoption(MiscOption.TANKORDER, out v);
                model.OptionReaction.TankOrder = v;
                WaterEngineAPI.ENgetoption(MiscOption.CONCENLIMIT, out v);
                model.OptionReaction.Concenlimit = v;
                p = 0;
                if (nCount > 0)
                {
                    // The default demand pattern follows the same rule as the price pattern: it is
                    // looked up only when patterns exist, and its index is truncated.
                    WaterEngineAPI.ENgetoption(MiscOption.DEFPATTERN, out v);
                    p = (int)v;
                    if (p > 0)
                    {
                        WaterEngineAPI.ENgetpatternid(p, sbID);
                        if (sbID.Length > 0)
                        {
                            model.OptionHydraulic.DefaultDemandPatternId = sbID.ToString();
                        }
                    }
                }
                WaterEngineAPI.ENgetoption(MiscOption.HTOL, out v);
                model.OptionHydraulic.HeadTolerance = v;
                WaterEngineAPI.ENgetoption(MiscOption.QTOL, out v);
                model.OptionHydraulic.FlowTolerance = v;
                WaterEngineAPI.ENgetoption(MiscOption.RQTOL, out v);
                model.OptionHydraulic.FlowResistTolerance = v;
                WaterEngineAPI.ENgetoption(MiscOption.ROUGHOFFSET, out v);
                model.OptionHydraulic.GlobalRoughness = v;
                if (model.OptionHydraulic.MaxTrials >= 1000) //this is because epanet only use int(opt trial) to save file
                {
                    // These four assignments overwrite values read above, so this block must stay
                    // after the TRIALS, DAMPLIMIT, MAXCHECK and CHECKFREQ reads. For example, a
                    // file giving 1000 trials ends with MaxTrials 400, DampLimit 0.01,
                    // MaxTrialCheck 100 and CheckFrequency 10.
                    model.OptionHydraulic.MaxTrials = 400;
                    model.OptionHydraulic.DampLimit = 0.01f;
                    model.OptionHydraulic.MaxTrialCheck = 100;
                    model.OptionHydraulic.CheckFrequency = 10;

                }

                WaterEngineAPI.ENgetoption(MiscOption.KBULK, out v);
                model.OptionReaction.GlobalBulk = v;
                WaterEngineAPI.ENgetoption(MiscOption.KWALL, out v);
                model.OptionReaction.GlobalWall = v;

                List<string> types = null;

                QualType qualType = QualType.NONE;
                StringBuilder sbChemName = new StringBuilder(64);
                StringBuilder sbChemUnits = new StringBuilder(64);
                int nTraceNode = 0;
                // Returns the engine quality type, the chemical name and units, and a trace node
                // index.
                WaterEngineAPI.ENgetqualinfo(out qualType, sbChemName, sbChemUnits, out nTraceNode);
                // When the engine reports TRACE and a multi-trace list was saved earlier, the
                // model is set to MULTITRACE with that list. The list is also split on commas, to
                // count its node IDs.
                if (qualType == QualType.TRACE && !string.IsNullOrEmpty(traceNodeIds))
                {
                    model.OptionQuality.QualityType = QualType.MULTITRACE;
                    model.OptionQuality.TraceNodeId = traceNodeIds;
                    types = StringHandling.Str2List(traceNodeIds, ",");
                }
                // The chemical name and units are stored whichever quality type is chosen.
                model.OptionQuality.QualityName = sbChemName.ToString();
                model.OptionQuality.QualityUnit = sbChemUnits.ToString();

                // With no saved list, or one that splits into fewer than two IDs, the engine's
                // quality type is used. A saved list that splits into two or more IDs keeps
                // MULTITRACE; one that splits into a single ID falls back to the engine's TRACE
                // type and trace node.
                if (types == null || types.Count < 2)
                {
                    model.OptionQuality.QualityType = qualType;
                    // TraceNodeId is replaced only when the engine gives a trace node index above
                    // 0. Otherwise it keeps any value set above, or stays at the new object's
                    // default.
                    if (nTraceNode > 0)
                    {
                        WaterEngineAPI.ENgetnodeid(nTraceNode, sbID);
                        model.OptionQuality.TraceNodeId = sbID.ToString();
                    }
                }

                int nTime = 0;
                // OptionTime is always replaced. Each engine time parameter is an integer number
                // of seconds, reused through nTime and handed to the matching OptionTime setter.
                model.OptionTime = new OptionTime();
                WaterEngineAPI.ENgettimeparam(TimeParameter.DURATION, out nTime);
                model.OptionTime.SetTotalDuration(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.HYDSTEP, out nTime);
                model.OptionTime.SetHydraulicTimeStep(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.QUALSTEP, out nTime);
                model.OptionTime.SetQualTimeStep(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.PATTERNSTEP, out nTime);
                model.OptionTime.SetPatternTimeStep(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.PATTERNSTART, out nTime);
                model.OptionTime.SetPatternStartTime(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.REPORTSTEP, out nTime);
                model.OptionTime.SetReportTimeStep(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.REPORTSTART, out nTime);
                model.OptionTime.SetReportStartTime(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.RULESTEP, out nTime);
                model.OptionTime.SetRuleTimeStep(nTime);
                WaterEngineAPI.ENgettimeparam(TimeParameter.STATISTIC, out nTime);
                // STATISTIC is an integer code cast directly to StatisticType.
                model.OptionTime.StatisticType = (StatisticType)nTime;
                WaterEngineAPI.ENgettimeparam(TimeParameter.STARTTIME, out nTime);
                model.OptionTime.SetStartClockTime(nTime);

                // The model is returned but is not assigned to ModelInfo here. When ModelInfo was
                // reused, it has already been changed in place.
                return model;
            }
            catch (Exception ex)
            {
                // Any exception is reported through ShowMsg and gives null. When ModelInfo was
                // being filled in place, changes made before the exception stay in it.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception, null);
                return null;
            }
            finally
            {
                if (isOpened)
                {
                    // Closes the project only when this call opened it. This happens the same way
                    // on success, on an exception, and on any return after a successful open.
                    WaterEngineAPI.ENclose();
                }
            }
        }
    }
}
