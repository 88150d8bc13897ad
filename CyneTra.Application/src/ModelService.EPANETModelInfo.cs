/*
 * Loads an EPANET-format network through the WaterEngineAPI wrapper and copies it into a
 * WaterModelInfo: patterns, curves, junctions, tanks, reservoirs, pipes, pumps, valves, simple
 * controls, hydraulic, energy, quality and reaction options, and time parameters. The engine is
 * opened on the input file unless the caller skips that. It is then queried object by object with
 * 1-based indices, and each referenced pattern, curve or node index is turned back into its string
 * ID through reused StringBuilder buffers. Rule-based controls are always handed the input file,
 * and three more file reads run only when the engine pass found valves or set a matching flag.
 * Failures show a message and return null, and the finally block closes the engine only when this
 * call opened it.
 */
using System.Text;
using CyneTra.Application.Engine;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Events;
using Unity;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {


        #region Action

        /// <summary>
        /// 获取模型参数信息
        /// </summary>
        /// <param name="inpFile">模型输入文本文件</param>
        /// <param name="sOutputFile">模型时间数据文件</param>
        /// <param name="bSkipENOpen">是否计算水力</param>
        /// <param name="bSkipAddOnData">是否跳过扩展属性</param>
        /// <param name="bCreateNew">是否新创建对象</param>
        /// <returns></returns>
        public WaterModelInfo GetEPANETModelInfo(string inpFile,
            string sOutputFile = "",
            bool bSkipENOpen = false,
            bool bSkipAddOnData = true,
            bool bCreateNew = true)
        {
            // Becomes true only after ENopen succeeds here, so the finally block closes the engine
            // only when this call opened it; with bSkipENOpen true the engine is queried in
            // whatever state it is already in and is left open afterwards.
            bool isEngineOpened = false;  //判断是否已经打开模型
            try
            {
                // Only the extension is changed, whatever its case, so the report file sits next
                // to the input, e.g. "net.inp" gives "net.rpt".
                string sReportFile = Path.ChangeExtension(inpFile, ".rpt");
                // With no output path given, both the output and report paths come from the input
                // path; when an output path is given, the report path is derived from the output
                // path instead.
                string sOuptFile = sOutputFile;
                if (string.IsNullOrEmpty(sOuptFile) == true)
                {
                    // For example "net.inp" gives "net.out".
                    sOuptFile = Path.ChangeExtension(inpFile, ".out");
                }
                else
                {
                    // Replace changes every ".out" in the whole path, case-sensitively, e.g.
                    // "run/a.out" gives "run/a.rpt"; a path that contains no ".out" comes back
                    // unchanged.
                    sReportFile = sOuptFile.Replace(".out", ".rpt");
                }

                //调用计算引擎，读取模型参数信息
                ErrorCode errCode = 0;
                // When bSkipENOpen is true no file is opened and every engine query below reads
                // the project already loaded in the engine, while inpFile is still passed to the
                // file-based reads on the model.
                if (bSkipENOpen == false)
                {
                    // The engine parses the input file; a nonzero code means it could not be
                    // loaded and none of the queries below can run.
                    errCode = WaterEngineAPI.ENopen(inpFile, sReportFile, sOuptFile);
                    if (errCode != 0)
                    {
                        // On failure the engine is asked to write its report and is closed right
                        // here, and the flag stays false so the finally block does not close it a
                        // second time.
                        WaterEngineAPI.ENreport();
                        WaterEngineAPI.ENclose();
                        isEngineOpened = false;
                        // The user sees the engine's error text, and the caller gets null as the
                        // failure signal.
                        ServiceModule.ShowMsg($"Unable to read inp file. {GetRunErrorMessage(errCode)}", MessageCategory.Error, errCode);
                        return null;
                    }
                    else
                    {
                        isEngineOpened = true;
                    }
                }

                // The current ModelInfo is read before it may be replaced, because it is the only
                // source of the earlier trace node string.
                WaterModelInfo model = ModelInfo;
                string sTraceId = "";
                // The earlier trace node string is kept only when add-on data is requested and the
                // existing model was set to trace quality; it is restored in the quality section,
                // after the option objects have been replaced.
                if (bSkipAddOnData == false)
                {
                    if (model != null)
                    {
                        if (model.OptionQuality != null && model.OptionQuality.QualityType == QualType.Trace)
                        {
                            sTraceId = model.OptionQuality.TraceNodeId;
                        }
                    }
                }

                // With bCreateNew true (the default), or when no model exists yet, a fresh object
                // is filled; otherwise the existing ModelInfo is updated in place, and because
                // each list below is replaced only when its count is positive, lists for empty
                // sections keep whatever the object already held.
                if (model == null || bCreateNew == true)
                {
                    model = new WaterModelInfo();
                }

                // Rule-based controls are handed the input file path, whereas every section below
                // is read through engine queries.
                model.ReadRuleBasedControls(inpFile);
                // Set while reading links when a valve other than a GPV or PCV has a negative
                // initial setting; it triggers ReadValveInitSettings on the file after the link
                // pass.
                bool bNeedToReadValveSetting = false;
                // Set while reading tanks when both MinLevel and MinVolume are positive; it
                // triggers ReadTankMinVol on the file after the node and link passes.
                bool bNeedToReadCheckTankMinVol = false;
                // sbf holds the current object's own ID, so referenced pattern and curve IDs are
                // read into sbf2 to avoid overwriting it before it is copied; sbf3 takes comments
                // and has the larger capacity.
                StringBuilder sbf = new StringBuilder(64);
                StringBuilder sbf2 = new StringBuilder(64);
                StringBuilder sbf3 = new StringBuilder(500);
                // Shared out target for every float property query; each value is copied onto the
                // model right after its call, before the next call overwrites it.
                float vCurrentValue = 0;

                //--Item "Patterns"
                int iObjectCountPattern = 0;
                // Patterns are read first, and most later pattern lookups are skipped when this
                // count is 0.
                WaterEngineAPI.ENgetcount(CountType.PatternCount, out iObjectCountPattern);
                if (iObjectCountPattern > 0)
                {
                    model.Patterns = new List<Pattern>();
                    // Engine indices run from 1 up to and including the count.
                    for (int i = 1; i <= iObjectCountPattern; ++i)
                    {
                        WaterEngineAPI.ENgetpatternid(i, sbf);
                        // A pattern whose ID comes back empty is skipped.
                        if (sbf.Length > 0)
                        {
                            string sComment = "";
                            // A missing comment leaves Description as an empty string.
                            WaterEngineAPI.ENgetcomment(ObjectType.Pattern, i, sbf3);
                            if (sbf3.Length > 0)
                            {
                                sComment = sbf3.ToString();
                            }

                            int iPatternLen = 0;
                            WaterEngineAPI.ENgetpatternlen(i, out iPatternLen);
                            // Patterns with no factors are not added, so list positions need not
                            // match engine indices; everywhere else a pattern is referenced by the
                            // ID looked up from its index.
                            if (iPatternLen > 0)
                            {
                                List<float> liValue = new List<float>();
                                for (int j = 1; j <= iPatternLen; ++j)
                                {
                                    // Factors are read one period at a time, so a pattern of
                                    // length 24 fills a 24-element Values array from period 1 to
                                    // period 24 in order.
                                    WaterEngineAPI.ENgetpatternvalue(i, j, out vCurrentValue);
                                    liValue.Add(vCurrentValue);
                                }

                                model.Patterns.Add(new Pattern()
                                {
                                    ID = sbf.ToString(),
                                    Values = liValue.ToArray(),
                                    Description = sComment
                                });
                            }
                        }
                    }
                }

                //--Item "Curves"
                int iObjectCountCurve = 0;
                // Curves follow the same scheme as patterns, with a point count in place of a
                // factor count.
                WaterEngineAPI.ENgetcount(CountType.CurveCount, out iObjectCountCurve);
                if (iObjectCountCurve > 0)
                {
                    model.Curves = new List<Curve>();
                    for (int i = 1; i <= iObjectCountCurve; ++i)
                    {
                        WaterEngineAPI.ENgetcurveid(i, sbf);
                        if (sbf.Length > 0)
                        {
                            string sComment = "";
                            WaterEngineAPI.ENgetcomment(ObjectType.Curve, i, sbf3);
                            if (sbf3.Length > 0)
                            {
                                sComment = sbf3.ToString();
                            }

                            string sCurveId = sbf.ToString();
                            int iCurveLen = 0;
                            WaterEngineAPI.ENgetcurvelen(i, out iCurveLen);
                            // Curves with no points are left out of the list.
                            if (iCurveLen > 0)
                            {
                                List<float[]> liPoint = new List<float[]>();
                                for (int j = 1; j <= iCurveLen; ++j)
                                {
                                    float vX = 0;
                                    float vY = 0;
                                    // Each point is stored as a two-element array, e.g. engine
                                    // point (10, 80) becomes new float[] { 10, 80 }.
                                    WaterEngineAPI.ENgetcurvevalue(i, j, out vX, out vY);
                                    liPoint.Add(new float[] { vX, vY });
                                }

                                model.Curves.Add(new Curve()
                                {
                                    ID = sbf.ToString(),
                                    Values = liPoint.ToArray(),
                                    Description = sComment
                                });
                            }
                        }
                    }
                }

                //--Item "Nodes"
                int iObjectCountNode = 0;
                // Nodes are split by type into three lists, and each object keeps its engine index
                // in NetworkIndex.
                WaterEngineAPI.ENgetcount(CountType.NodeCount, out iObjectCountNode);
                if (iObjectCountNode > 0)
                {
                    model.Junctions = new List<Junction>();
                    model.Tanks = new List<Tank>();
                    model.Reservoirs = new List<Reservoir>();
                    for (int i = 1; i <= iObjectCountNode; ++i)
                    {
                        WaterEngineAPI.ENgetnodeid(i, sbf);
                        // Nodes without an ID are skipped.
                        if (sbf.Length < 1)
                            continue;

                        string sComment = "";
                        WaterEngineAPI.ENgetcomment(ObjectType.Node, i, sbf3);
                        if (sbf3.Length > 0)
                        {
                            sComment = sbf3.ToString();
                        }

                        double currentX = 0;
                        double currentY = 0;
                        // Coordinates come back as doubles and go straight onto the object.
                        WaterEngineAPI.ENgetcoord(i, out currentX, out currentY);

                        NodeType nodeType = NodeType.Junction;
                        // A node type other than junction, tank or reservoir matches no branch and
                        // is not stored.
                        WaterEngineAPI.ENgetnodetype(i, out nodeType);
                        if (nodeType == NodeType.Junction)
                        {
                            Junction junction = new Junction();
                            junction.AssetId = sbf.ToString();
                            junction.NetworkIndex = i;
                            junction.X = currentX;
                            junction.Y = currentY;
                            junction.Description = sComment;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out vCurrentValue);
                            junction.Elevation = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.BASEDEMAND, out vCurrentValue);
                            junction.BaseDemand = vCurrentValue;
                            int iCurrentIndex = 0;
                            // Pattern properties come back as a float index; it is rounded and 0
                            // means no pattern, e.g. 3.0f gives index 3, whose ID becomes Pattern.
                            if (iObjectCountPattern > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.PATTERN, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        junction.Pattern = sbf2.ToString();
                                    }
                                }
                            }

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.EMITTER, out vCurrentValue);
                            junction.EmitFlowCoeff = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out vCurrentValue);
                            junction.InitQuality = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out vCurrentValue);
                            // The explicit cast converts the float to the enum's numeric value,
                            // e.g. 2.0f becomes source type value 2.
                            junction.SourceType = (SourceType?)vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out vCurrentValue);
                            junction.SourceQuality = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out vCurrentValue);
                            // A source pattern index above 0 is resolved to its ID; 0 leaves
                            // SourcePatternId unset.
                            iCurrentIndex = (int)Math.Round(vCurrentValue);
                            if (iCurrentIndex > 0)
                            {
                                WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                if (sbf2.Length > 0)
                                {
                                    junction.SourcePatternId = sbf2.ToString();
                                }
                            }

                            int iDemandCount = 0;
                            // Demand categories are numbered from 1; only the name of category 1
                            // is kept here, while the junction's own demand and pattern were taken
                            // from BASEDEMAND and PATTERN above.
                            WaterEngineAPI.ENgetnumdemands(i, out iDemandCount);
                            if (iDemandCount > 0)
                            {
                                for (int j = 1; j <= iDemandCount; ++j)
                                {
                                    // sbf is reused for the demand name; the junction's ID was
                                    // already copied into AssetId, so nothing is lost.
                                    WaterEngineAPI.ENgetdemandname(i, j, sbf);
                                    if (j == 1)
                                    {
                                        junction.BaseDemandName = sbf.ToString();
                                    }
                                    else
                                    {
                                        // Categories from 2 on each get their base demand and a
                                        // pattern ID, which stays empty when the network has no
                                        // patterns or the index is 0.
                                        float demand = 0;
                                        WaterEngineAPI.ENgetbasedemand(i, j, out demand);
                                        int iDemandPatternIndex = 0;
                                        WaterEngineAPI.ENgetdemandpattern(i, j, out iDemandPatternIndex);
                                        string patId = "";
                                        if (iObjectCountPattern > 0)
                                        {
                                            WaterEngineAPI.ENgetdemandpattern(i, j, out iCurrentIndex);
                                            if (iCurrentIndex > 0)
                                            {
                                                WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                                if (sbf2.Length > 0)
                                                {
                                                    patId = sbf2.ToString();
                                                }
                                            }
                                        }

                                        // Categories 2 to 10 map to Demand2/Pattern2 through
                                        // Demand10/Pattern10; for a junction with 12 categories,
                                        // categories 11 and 12 are read but not stored.
                                        if (j == 2)
                                        {
                                            junction.Demand2 = demand;
                                            junction.Pattern2 = patId;
                                        }
                                        else if (j == 3)
                                        {
                                            junction.Demand3 = demand;
                                            junction.Pattern3 = patId;
                                        }
                                        else if (j == 4)
                                        {
                                            junction.Demand4 = demand;
                                            junction.Pattern4 = patId;
                                        }
                                        else if (j == 5)
                                        {
                                            junction.Demand5 = demand;
                                            junction.Pattern5 = patId;
                                        }
                                        else if (j == 6)
                                        {
                                            junction.Demand6 = demand;
                                            junction.Pattern6 = patId;
                                        }
                                        else if (j == 7)
                                        {
                                            junction.Demand7 = demand;
                                            junction.Pattern7 = patId;
                                        }
                                        else if (j == 8)
                                        {
                                            junction.Demand8 = demand;
                                            junction.Pattern8 = patId;
                                        }
                                        else if (j == 9)
                                        {
                                            junction.Demand9 = demand;
                                            junction.Pattern9 = patId;
                                        }
                                        else if (j == 10)
                                        {
                                            junction.Demand10 = demand;
                                            junction.Pattern10 = patId;
                                        }
                                    }
                                }
                            }

                            model.Junctions.Add(junction);
                        }
                        else if (nodeType == NodeType.Tank)
                        {
                            Tank tank = new Tank();
                            tank.AssetId = sbf.ToString();
                            tank.NetworkIndex = i;
                            tank.X = currentX;
                            tank.Y = currentY;
                            tank.Description = sComment;

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out vCurrentValue);
                            tank.Elevation = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKDIAM, out vCurrentValue);
                            tank.Diameter = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKLEVEL, out vCurrentValue);
                            tank.InitLevel = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MINLEVEL, out vCurrentValue);
                            tank.MinLevel = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MAXLEVEL, out vCurrentValue);
                            tank.MaxLevel = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MINVOLUME, out vCurrentValue);
                            tank.MinVolume = vCurrentValue;
                            // A tank with both a positive minimum level and a positive minimum
                            // volume marks the model for the minimum-volume read from the file.
                            if (tank.MinLevel > 0 && tank.MinVolume > 0)
                            {
                                bNeedToReadCheckTankMinVol = true;
                            }

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.OVERFLOW, out vCurrentValue);
                            // Overflow is true only when the engine returns exactly 1.
                            tank.CanOverflow = vCurrentValue == 1f;
                            int iVolCurveIndex = 0;
                            // The volume curve index is resolved only when the network has curves;
                            // an index of 0 leaves VolumeCurveId unset.
                            if (iObjectCountCurve > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.VOLCURVE, out vCurrentValue);
                                iVolCurveIndex = (int)Math.Round(vCurrentValue);
                                if (iVolCurveIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(iVolCurveIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        tank.VolumeCurveId = sbf2.ToString();
                                    }
                                }
                            }

                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MIXMODEL, out vCurrentValue);
                            // The float is truncated to int before the enum cast, e.g. 2.0f gives
                            // mixing model value 2.
                            tank.MixingModel = (MixType)(int)vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.MIXFRACTION, out vCurrentValue);
                            tank.MixingFraction = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.TANKKBULK, out vCurrentValue);
                            tank.BulkReactionCoeff = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out vCurrentValue);
                            tank.InitQuality = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out vCurrentValue);
                            tank.SourceType = (SourceType?)vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out vCurrentValue);
                            tank.SourceQuality = vCurrentValue;
                            int iSourcePatternIndex = 0;
                            // As for junctions, a positive source pattern index is turned into its
                            // ID, but here only when the network has patterns.
                            if (iObjectCountPattern > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out vCurrentValue);
                                iSourcePatternIndex = (int)Math.Round(vCurrentValue);
                                if (iSourcePatternIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iSourcePatternIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        tank.SourcePatternId = sbf2.ToString();
                                    }
                                }
                            }

                            model.Tanks.Add(tank);
                        }
                        else if (nodeType == NodeType.Reservoir)
                        {
                            Reservoir reservoir = new Reservoir();
                            reservoir.AssetId = sbf.ToString();
                            reservoir.NetworkIndex = i;
                            reservoir.X = currentX;
                            reservoir.Y = currentY;
                            reservoir.Description = sComment;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.ELEVATION, out vCurrentValue);
                            reservoir.Elevation = vCurrentValue;
                            int iCurrentIndex = 0;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.INITQUAL, out vCurrentValue);
                            reservoir.InitQuality = vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCETYPE, out vCurrentValue);
                            reservoir.SourceType = (SourceType?)vCurrentValue;
                            WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEQUAL, out vCurrentValue);
                            reservoir.SourceQuality = vCurrentValue;
                            // Both the source pattern and the reservoir's PATTERN property, kept
                            // as HeadPatternId, are resolved only when patterns exist, each with 0
                            // meaning none.
                            if (iObjectCountPattern > 0)
                            {
                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.SOURCEPAT, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        reservoir.SourcePatternId = sbf2.ToString();
                                    }
                                }

                                WaterEngineAPI.ENgetnodevalue(i, NodeProperty.PATTERN, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        reservoir.HeadPatternId = sbf2.ToString();
                                    }
                                }
                            }

                            model.Reservoirs.Add(reservoir);
                        }
                    }
                }

                //--Item "Links"
                int iObjectCountLink = 0;
                // Links are split into pipes, pumps and valves, and the end node indices of each
                // are converted to node IDs for FromNodeId and ToNodeId.
                WaterEngineAPI.ENgetcount(CountType.LinkCount, out iObjectCountLink);
                if (iObjectCountLink > 0)
                {
                    model.Pipes = new List<Pipe>();
                    model.Pumps = new List<Pump>();
                    model.Valves = new List<Valve>();
                    for (int i = 1; i <= iObjectCountLink; ++i)
                    {
                        WaterEngineAPI.ENgetlinkid(i, sbf);
                        if (sbf.Length < 1)
                            continue;

                        // The link ID is copied out now because sbf is reused just below for both
                        // end node IDs.
                        string sLinkId = sbf.ToString();
                        string sComment = "";
                        // Any exception while reading the comment is swallowed, leaving
                        // Description empty, and the link is still read.
                        try
                        {
                            WaterEngineAPI.ENgetcomment(ObjectType.Link, i, sbf3);
                            if (sbf3.Length > 0)
                            {
                                sComment = sbf3.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }

                        int iCurrentStartNodeIndex = 0;
                        int iCurrentEndNodeIndex = 0;
                        string sStartNodeId = "";
                        string sEndNodeId = "";
                        // The start node becomes FromNodeId and the end node ToNodeId, in the
                        // engine's order.
                        WaterEngineAPI.ENgetlinknodes(i, out iCurrentStartNodeIndex, out iCurrentEndNodeIndex);
                        WaterEngineAPI.ENgetnodeid(iCurrentStartNodeIndex, sbf);
                        sStartNodeId = sbf.ToString();
                        WaterEngineAPI.ENgetnodeid(iCurrentEndNodeIndex, sbf);
                        sEndNodeId = sbf.ToString();
                        LinkType linkType = LinkType.Pipe;
                        WaterEngineAPI.ENgetlinktype(i, out linkType);
                        // A check-valve pipe is stored as a pipe with CheckValve set; all its
                        // other fields are read the same way.
                        if (linkType == LinkType.Pipe || linkType == LinkType.CvPipe)
                        {
                            Pipe pipe = new Pipe();
                            pipe.AssetId = sLinkId;
                            pipe.NetworkIndex = i;
                            pipe.Description = sComment;
                            pipe.FromNodeId = sStartNodeId;
                            pipe.ToNodeId = sEndNodeId;
                            pipe.CheckValve = linkType == LinkType.CvPipe;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.DIAMETER, out vCurrentValue);
                            pipe.Diameter = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.LENGTH, out vCurrentValue);
                            pipe.Length = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.ROUGHNESS, out vCurrentValue);
                            pipe.Roughness = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out vCurrentValue);
                            pipe.MinorLoss = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSTATUS, out vCurrentValue);
                            // The status float is truncated to int and cast to LinkStatus by its
                            // numeric value.
                            pipe.InitialStatus = (LinkStatus)(int)vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.KBULK, out vCurrentValue);
                            pipe.BulkCoeff = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.KWALL, out vCurrentValue);
                            pipe.WallCoeff = vCurrentValue;
                            model.Pipes.Add(pipe);
                        }
                        else if (linkType == LinkType.Pump)
                        {
                            Pump pump = new Pump();
                            pump.AssetId = sLinkId;
                            pump.NetworkIndex = i;
                            pump.Description = sComment;
                            pump.FromNodeId = sStartNodeId;
                            pump.ToNodeId = sEndNodeId;
                            PumpType pumpType = 0;
                            // The pump type comes from its own query rather than from a link
                            // property.
                            WaterEngineAPI.ENgetpumptype(i, out pumpType);
                            pump.PumpType = pumpType;
                            int iCurrentIndex = 0;
                            // Head and efficiency curve indices are resolved to IDs only when the
                            // network has curves; an index of 0 leaves the matching ID unset.
                            if (iObjectCountCurve > 0)
                            {
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_HCURVE, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        pump.PumpCurveId = sbf2.ToString();
                                    }
                                }

                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_ECURVE, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        pump.EfficCurveId = sbf2.ToString();
                                    }
                                }
                            }

                            iCurrentIndex = 0;
                            // Energy price pattern and speed pattern indices are resolved only
                            // when the network has patterns, with the same rule that 0 means none.
                            if (iObjectCountPattern > 0)
                            {
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_EPAT, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        pump.EnergyPatternId = sbf2.ToString();
                                    }
                                }

                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.LINKPATTERN, out vCurrentValue);
                                iCurrentIndex = (int)Math.Round(vCurrentValue);
                                if (iCurrentIndex > 0)
                                {
                                    WaterEngineAPI.ENgetpatternid(iCurrentIndex, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        pump.SpeedPatternId = sbf2.ToString();
                                    }
                                }
                            }

                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out vCurrentValue);
                            pump.MinorLoss = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_POWER, out vCurrentValue);
                            pump.Power = vCurrentValue;
                            // The initial setting ends up in SpeedSetting; the second read below
                            // assigns it again only when it is positive and not 1.
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out vCurrentValue);
                            pump.SpeedSetting = vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSTATUS, out vCurrentValue);
                            pump.InitialStatus = (LinkStatus)(int)vCurrentValue;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out vCurrentValue);
                            if (vCurrentValue > 0f && vCurrentValue != 1f)
                            {
                                pump.SpeedSetting = vCurrentValue;
                            }

                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PUMP_ECOST, out vCurrentValue);
                            pump.EnergyPrice = vCurrentValue;
                            model.Pumps.Add(pump);
                        }
                        else
                        {
                            Valve valve = new Valve();
                            valve.AssetId = sLinkId;
                            valve.NetworkIndex = i;
                            valve.Description = sComment;
                            valve.FromNodeId = sStartNodeId;
                            valve.ToNodeId = sEndNodeId;
                            // ValveType is taken straight from the LinkType numeric value, so the
                            // two enums must give valve types the same numbers.
                            valve.ValveType = (ValveType)linkType;
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.DIAMETER, out vCurrentValue);
                            valve.Diameter = vCurrentValue;
                            // The initial setting is read once before the type branches, which
                            // then decide how it is used.
                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.INITSETTING, out vCurrentValue);
                            if (linkType == LinkType.GPV)
                            {
                                // A GPV's setting is stored as 0, and its curve index from
                                // GPV_CURVE is resolved to ValveCurveId instead.
                                valve.InitialSetting = 0;
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.GPV_CURVE, out vCurrentValue);
                                int iValveCurveId = (int)Math.Round(vCurrentValue);
                                if (iValveCurveId > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(iValveCurveId, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        valve.ValveCurveId = sbf2.ToString();
                                    }
                                }
                            }
                            else if (linkType == LinkType.PCV)
                            {
                                // A PCV keeps its setting and also gets its curve ID from
                                // PCV_CURVE.
                                valve.InitialSetting = vCurrentValue;
                                WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.PCV_CURVE, out vCurrentValue);
                                int iValveCurveId = (int)Math.Round(vCurrentValue);
                                if (iValveCurveId > 0)
                                {
                                    WaterEngineAPI.ENgetcurveid(iValveCurveId, sbf2);
                                    if (sbf2.Length > 0)
                                    {
                                        valve.ValveCurveId = sbf2.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Other valve types keep the setting as read; a negative value
                                // marks the model for ReadValveInitSettings on the file after the
                                // link pass.
                                valve.InitialSetting = vCurrentValue;
                                if (vCurrentValue < 0)
                                {
                                    bNeedToReadValveSetting = true;
                                }
                            }

                            WaterEngineAPI.ENgetlinkvalue(i, LinkProperty.MINORLOSS, out vCurrentValue);
                            valve.MinorLoss = vCurrentValue;
                            // Every valve starts as Active here; ReadValveInitStatus runs on the
                            // file afterwards whenever at least one valve was read.
                            valve.InitialStatus = ValveStatus.Active;
                            model.Valves.Add(valve);
                        }
                    }
                }

                //--Item "Controls"
                int iObjectCountControl = 0;
                // Simple controls are read by index; each one is tied to a link, and the
                // controlling node is optional.
                WaterEngineAPI.ENgetcount(CountType.ControlCount, out iObjectCountControl);
                if (iObjectCountControl > 0)
                {
                    model.Controls = new List<Control>();
                    for (int i = 1; i <= iObjectCountControl; ++i)
                    {
                        float cSetting = 999;
                        // The engine returns the type, link index, setting, node index and a level
                        // value that holds either a node level or a time, depending on the type.
                        WaterEngineAPI.ENgetcontrol(i, out ControlType type, out int iLinkIndex, out cSetting, out int iNodeIndex, out float level);
                        // Controls whose link index is not positive, or whose link ID comes back
                        // empty, are skipped.
                        if (iLinkIndex <= 0)
                            continue;

                        WaterEngineAPI.ENgetlinkid(iLinkIndex, sbf);
                        string linkId = sbf.ToString();
                        if (string.IsNullOrEmpty(linkId))
                            continue;

                        string nodeId = "";
                        // A node index of 0 leaves NodeId empty.
                        if (iNodeIndex > 0)
                        {
                            WaterEngineAPI.ENgetnodeid(iNodeIndex, sbf);
                            nodeId = sbf.ToString();
                        }

                        int iTime = 0;
                        float nsetting = 0;
                        // Level controls keep level as NodeSetting; timer and time-of-day controls
                        // move it into Time and set NodeSetting to 0, e.g. a timer with level 7200
                        // gives Time 7200 and NodeSetting 0; other types keep level unchanged.
                        switch (type)
                        {
                            case ControlType.LLevel:
                            case ControlType.HLevel:
                                nsetting = level;
                                break;
                            case ControlType.Timer:
                            case ControlType.TimeOfDay:
                                iTime = (int)level;
                                level = 0;
                                break;
                            default:
                                break;
                        }

                        // Each stored control is enabled and keyed by its link ID in AssetId.
                        model.Controls.Add(new Control()
                        {
                            AssetId = linkId,
                            Enable = true,
                            ControlType = type,
                            Setting = cSetting,
                            NodeId = nodeId,
                            NodeSetting = level,
                            Time = iTime
                        });
                    }
                }

                // The file-based reads run only after the engine pass has filled the valve and
                // tank lists, and only when that pass found a reason to run them.
                if (model.Valves != null && model.Valves.Count > 0)
                {
                    model.ReadValveInitStatus(inpFile);
                }
                if (bNeedToReadValveSetting == true)
                {
                    model.ReadValveInitSettings(inpFile);
                }
                if (bNeedToReadCheckTankMinVol == true)
                {
                    model.ReadTankMinVol(inpFile);
                }

                #region Prepare hydraulic parameters

                //--prepare hydraulic parameters
                model.OptionHydraulic = new OptionHydraulic();
                model.OptionEnergy = new OptionEnergy();
                model.OptionQuality = new OptionQuality();
                model.OptionReaction = new OptionReaction();

                //--Item "OPTION/FLOW_UNITS"
                FlowUnit ufUnit = FlowUnit.GPM;
                // Flow units and the demand model come from dedicated queries; the options after
                // them come from ENgetoption floats.
                WaterEngineAPI.ENgetflowunits(out ufUnit);
                model.OptionHydraulic.FlowUnit = ufUnit;

                //--Item "OPTION/DEMAND_MODEL"
                DemandModel dmModel = DemandModel.DDA;
                float ufMinPressure = 0;
                float ufRequiredPressure = 0;
                float ufPressureExponent = 0;
                // Minimum pressure, required pressure and pressure exponent are stored alongside
                // the demand model whatever model is returned.
                WaterEngineAPI.ENgetdemandmodel(out dmModel, out ufMinPressure, out ufRequiredPressure, out ufPressureExponent);
                model.OptionHydraulic.DemandModel = dmModel;
                model.OptionHydraulic.MinPressure = ufMinPressure;
                model.OptionHydraulic.RequiredPressure = ufRequiredPressure;
                model.OptionHydraulic.PressureExponent = ufPressureExponent;

                //--Item "OPTION/TRIALS"
                WaterEngineAPI.ENgetoption(MiscOption.TRIALS, out vCurrentValue);
                // Integer options are truncated from the returned float, e.g. 40.0f gives 40.
                model.OptionHydraulic.MaxTrials = (int)vCurrentValue;

                //--Item "OPTION/ACCURACY"
                WaterEngineAPI.ENgetoption(MiscOption.ACCURACY, out vCurrentValue);
                model.OptionHydraulic.Accuracy = vCurrentValue;

                //--Item "OPTION/TOLERANCE"
                WaterEngineAPI.ENgetoption(MiscOption.HEADERROR, out vCurrentValue);
                model.OptionHydraulic.Tolerance = vCurrentValue;

                //--Item "OPTION/EMITTER_EXPONENT"
                WaterEngineAPI.ENgetoption(MiscOption.EMITTER_EXPONENT, out vCurrentValue);
                model.OptionHydraulic.EmitterExponent = vCurrentValue;

                //--Item "OPTION/DEMAND_MULTIPLIER"
                WaterEngineAPI.ENgetoption(MiscOption.DEMAND_MULTIPLIER, out vCurrentValue);
                model.OptionHydraulic.DemandMultiplier = vCurrentValue;

                //--Item "OPTION/MAX-HEAD-ERROR"
                WaterEngineAPI.ENgetoption(MiscOption.MAX_HEADERROR, out vCurrentValue);
                model.OptionHydraulic.MaxHeadError = vCurrentValue;

                //--Item "OPTION/MAX-FLOW-CHANGE"
                WaterEngineAPI.ENgetoption(MiscOption.MAX_FLOWCHANGE, out vCurrentValue);
                model.OptionHydraulic.MaxFlowChange = vCurrentValue;

                //--Item "OPTION/HEADLOSS"
                WaterEngineAPI.ENgetoption(MiscOption.HEADLOSS_FORMULA, out vCurrentValue);
                // The float is truncated to int and cast to HeadLossType by its numeric value.
                model.OptionHydraulic.HeadlossModel = (HeadLossType)(int)vCurrentValue;

                //--Item "OPTION/PUMP-EFFIC"
                WaterEngineAPI.ENgetoption(MiscOption.GLOBALEFFIC, out vCurrentValue);
                model.OptionEnergy.GlobalPumpEfficiency = vCurrentValue;

                //--Item "OPTION/ENERGY_PRICE
                WaterEngineAPI.ENgetoption(MiscOption.GLOBALPRICE, out vCurrentValue);
                model.OptionEnergy.GlobalEnergyPrice = vCurrentValue;

                //--Item "OPTION/ENERGY_PATTERN"
                int iPatternIndex = 0;
                // The global energy price pattern is resolved only when the network has patterns;
                // here the index is truncated, not rounded.
                if (iObjectCountPattern > 0)
                {
                    WaterEngineAPI.ENgetoption(MiscOption.GLOBALPATTERN, out vCurrentValue);
                    iPatternIndex = (int)vCurrentValue;
                    if (iPatternIndex > 0)
                    {
                        WaterEngineAPI.ENgetpatternid(iPatternIndex, sbf2);
                        if (sbf2.Length > 0)
                        {
                            model.OptionEnergy.PricePatternId = sbf2.ToString();
                        }
                    }
                }

                //--Item "OPTION/DEMAND_CHARGE"
                WaterEngineAPI.ENgetoption(MiscOption.DEMANDCHARGE, out vCurrentValue);
                model.OptionEnergy.DemandCharge = vCurrentValue;

                //--Item "OPTION/SPECIFIC-GRAVITY"
                WaterEngineAPI.ENgetoption(MiscOption.SP_GRAVITY, out vCurrentValue);
                model.OptionHydraulic.SpecificGravity = vCurrentValue;

                //--Item "OPTION/SPECIFIC-VISCOSITY"
                WaterEngineAPI.ENgetoption(MiscOption.SP_VISCOS, out vCurrentValue);
                model.OptionHydraulic.SpecificViscosity = vCurrentValue;

                //--Item "OPTION/UNBALANCED"
                WaterEngineAPI.ENgetoption(MiscOption.UNBALANCED, out vCurrentValue);
                // Any positive value means CONTINUE; 0 or below means STOP.
                model.OptionHydraulic.Unbalanced = Unbalanced.STOP;
                if (vCurrentValue > 0)
                {
                    model.OptionHydraulic.Unbalanced = Unbalanced.CONTINUE;
                }

                //--Item "OPTION/CHECKFREQ"
                WaterEngineAPI.ENgetoption(MiscOption.CHECKFREQ, out vCurrentValue);
                model.OptionHydraulic.CheckFrequency = (int)vCurrentValue;

                //--Item "OPTION/MAXCHECK"
                WaterEngineAPI.ENgetoption(MiscOption.MAXCHECK, out vCurrentValue);
                model.OptionHydraulic.MaxTrialCheck = (int)vCurrentValue;

                //--Item "OPTION/DAMPLIMIT"
                WaterEngineAPI.ENgetoption(MiscOption.DAMPLIMIT, out vCurrentValue);
                model.OptionHydraulic.DampLimit = vCurrentValue;

                //--Item "OPTION/DIFFUSIVITY"
                WaterEngineAPI.ENgetoption(MiscOption.SP_DIFFUS, out vCurrentValue);
                model.OptionQuality.SpecificDiffusivity = vCurrentValue;

                //--Item "OPTION/BULK-ORDER"
                WaterEngineAPI.ENgetoption(MiscOption.BULKORDER, out vCurrentValue);
                model.OptionReaction.BulkOrder = vCurrentValue;

                //--Item "OPTION/WALL-ORDER"
                WaterEngineAPI.ENgetoption(MiscOption.WALLORDER, out vCurrentValue);
                model.OptionReaction.WallOrder = vCurrentValue;

                //--Item "OPTION/TANK-ORDER"
                WaterEngineAPI.ENgetoption(MiscOption.TANKORDER, out vCurrentValue);
                model.OptionReaction.TankOrder = vCurrentValue;

                //--Item "OPTION/CONCEN-LIMIT"
                WaterEngineAPI.ENgetoption(MiscOption.CONCENLIMIT, out vCurrentValue);
                model.OptionReaction.Concenlimit = vCurrentValue;

                //--Item "OPTION/DEFPAT"
                iPatternIndex = 0;
                // The default demand pattern follows the same rule as the energy pattern: a
                // truncated index, with 0 meaning none.
                if (iObjectCountPattern > 0)
                {
                    WaterEngineAPI.ENgetoption(MiscOption.DEFDAILYPATTERN, out vCurrentValue);
                    iPatternIndex = (int)vCurrentValue;
                    if (iPatternIndex > 0)
                    {
                        WaterEngineAPI.ENgetpatternid(iPatternIndex, sbf2);
                        if (sbf2.Length > 0)
                        {
                            model.OptionHydraulic.DefaultDemandPatternId = sbf2.ToString();
                        }
                    }
                }

                //--item "OPTION/H-TOL"
                WaterEngineAPI.ENgetoption(MiscOption.HQERROR, out vCurrentValue);
                model.OptionHydraulic.HeadTolerance = (float)vCurrentValue;

                //--item "OPTION/Q-TOL"
                WaterEngineAPI.ENgetoption(MiscOption.QEXPCOEFF, out vCurrentValue);
                model.OptionHydraulic.FlowTolerance = (float)vCurrentValue;

                //--item "OPTION/QR-TOL"
                WaterEngineAPI.ENgetoption(MiscOption.FVERROR, out vCurrentValue);
                model.OptionHydraulic.FlowResistTolerance = (float)vCurrentValue;

                //--item "OPTION/ROUGHNESS"
                WaterEngineAPI.ENgetoption(MiscOption.ROUGHNESS, out vCurrentValue);
                model.OptionHydraulic.GlobalRoughness = vCurrentValue;

                //--item "OPTION/MAX-TRIALS"
                if (model.OptionHydraulic.MaxTrials >= 1000)
                {
                    model.OptionHydraulic.MaxTrials = 400;
                    model.OptionHydraulic.DampLimit = 0.01f;
                    model.OptionHydraulic.MaxTrialCheck = 100;
                    model.OptionHydraulic.CheckFrequency = 10;
                }

                //--item "OPTION/GLOBALBULK"
                WaterEngineAPI.ENgetoption(MiscOption.GLOBALBULK, out vCurrentValue);
                model.OptionReaction.GlobalBulk = vCurrentValue;

                //--item "OPTION/GLOBALWALL"
                WaterEngineAPI.ENgetoption(MiscOption.GLOBALWALL, out vCurrentValue);
                model.OptionReaction.GlobalWall = vCurrentValue;

                #endregion

                #region get Quality

                // liTraceNodeId stays null unless a saved trace node string is restored below.
                List<string> liTraceNodeId = null;
                QualType eQualType = QualType.NONE;
                StringBuilder sbQualityName = new StringBuilder(64);
                StringBuilder sbQualityUnit = new StringBuilder(64);
                int id = 0;
                // The engine gives the quality type, the quality name and unit, and the trace node
                // index.
                WaterEngineAPI.ENgetqualinfo(out eQualType, sbQualityName, sbQualityUnit, out id);
                // When the engine reports trace quality and a trace node string was saved earlier,
                // that string is restored and split on commas.
                if (eQualType == QualType.TRACE && !string.IsNullOrEmpty(sTraceId))
                {
                    model.OptionQuality.QualityType = QualType.Trace;
                    model.OptionQuality.TraceNodeId = sTraceId;
                    liTraceNodeId = StringHandling.Str2List(sTraceId, ",");
                }

                model.OptionQuality.QualityName = sbQualityName.ToString();
                model.OptionQuality.QualityUnit = sbQualityUnit.ToString();
                // With no saved list or fewer than two entries, the engine's type and trace node
                // take over, so a saved "N1,N2" survives, while a saved "N1" is overwritten
                // whenever the engine reports a trace node; name and unit are set either way.
                if (liTraceNodeId == null || liTraceNodeId.Count < 2)
                {
                    model.OptionQuality.QualityType = eQualType;
                    // A node index of 0 leaves TraceNodeId as it already stands.
                    if (id > 0)
                    {
                        WaterEngineAPI.ENgetnodeid(id, sbf);
                        model.OptionQuality.TraceNodeId = sbf.ToString();
                    }

                }

                #endregion

                #region get time parameter

                // Time parameters come back as integers and go through the OptionTime setters,
                // while the statistic type is cast directly to StatisticType.
                int iTimeValue = 0;
                model.OptionTime = new OptionTime();
                WaterEngineAPI.ENgettimeparam(TimeParameter.DURATION, out iTimeValue);
                model.OptionTime.SetTotalDuration(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.HYDSTEP, out iTimeValue);
                model.OptionTime.SetHydraulicTimeStep(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.QUALSTEP, out iTimeValue);
                model.OptionTime.SetQualTimeStep(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.PATTERNSTEP, out iTimeValue);
                model.OptionTime.SetPatternTimeStep(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.PATTERNSTART, out iTimeValue);
                model.OptionTime.SetPatternStartTime(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.REPORTSTEP, out iTimeValue);
                model.OptionTime.SetReportTimeStep(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.REPORTSTART, out iTimeValue);
                model.OptionTime.SetReportStartTime(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.RULESTEP, out iTimeValue);
                model.OptionTime.SetRuleTimeStep(iTimeValue);
                WaterEngineAPI.ENgettimeparam(TimeParameter.STATISTIC, out iTimeValue);
                model.OptionTime.StatisticType = (StatisticType)iTimeValue;
                WaterEngineAPI.ENgettimeparam(TimeParameter.STARTTIME, out iTimeValue);
                model.OptionTime.SetStartClockTime(iTimeValue);

                #endregion


                // The result is a new object unless bCreateNew was false and ModelInfo existed, in
                // which case it is that same object, now updated.
                return model;
            }
            catch (Exception ex)
            {
                // Any exception is reported as an information message and null is returned; the
                // finally block still closes an engine opened by this call.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information, null);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early return after a failed open, where the
                // flag is false because the engine was already closed there.
                if (isEngineOpened)
                {
                    WaterEngineAPI.ENclose();
                }
            }
        }


        #endregion
    }
}
