/*
 * Static helpers that connect the map, forms and editors to the two in-memory network models: a
 * water model from ModelService.GetInstance().ModelInfo and a sewer (SWMM) model from
 * SWMMModelInfo. Most members first choose a model, either from a bIsWater argument or from
 * AssetRegInfo.IsWater(). They build link graphs and node-degree counts from link from/to IDs,
 * trace upstream nodes, fit and evaluate pump curves, and fill time combo boxes from report timing
 * or SWMM output periods. They also validate and generate asset IDs, set Active flags from a query
 * set, shift link offsets between depth and elevation, and open tool forms. The class keeps no
 * state, so each result depends on whichever scenario and model the singletons hold at call time.
 * GetNextID writes its counter back into the layer mapping, so calls that follow it start where it
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

using CyneTra.Core.Water;
using CyneTra.Core.SWMM;

using CyneTra.Editor.Water;
using CyneTra.Editor.SWMM;

using CyneTra.Application;

using System.Threading.Tasks;

using CyneTra.Core.GraphTree;

using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

using ArcGIS.Desktop.Editing;

using ArcGIS.Core.Internal.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Version;

using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Internal.Geometry;
using Unity;

using DevExpress.XtraBars;

using CyneTra.ArcGISNative;

using System.Runtime.InteropServices.ComTypes;
using ArcGIS.Desktop.Core.Geoprocessing;


using CyneTra.AssetModule.SWMM;
using CyneTra.AssetModule.Report;

using ArcGIS.Desktop.Editing.Templates;


using ArcGIS.Desktop.Editing.Attributes;
using System.Collections.Concurrent;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using ArcGIS.Desktop.Mapping.CoordinateConversion.UI;
using System.Reflection;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using DevExpress.XtraCharts;


using EPPlus = OfficeOpenXml;

using ArcGIS.Desktop.GeoProcessing;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.CIM;
using MaxRev.Gdal.Core;


namespace CyneTra.AssetModule
{ 
    /// <summary>
    /// Every member is static and reads the current models from the ModelService and AssetService
    /// singletons at call time, so nothing is cached between calls.
    /// </summary>
    public class ModelWrapper
    {
        /// <summary>
        /// Returns -1 when the chosen model is not loaded; otherwise the model's own lookup decides
        /// the result, including for an ID it does not know.
        /// </summary>
        public static int GetNodeAssetType(bool bIsWater, string sID)
        {
            if (bIsWater)
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null)
                    return -1;
                return pWaterModel.GetNodeAssetTypeByID(sID);
            }
            SWMMModelInfo pSWMMModel = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModel == null)
                return -1;
            return pSWMMModel.GetNodeAssetTypeByID(sID);
        }

        /// <summary>
        /// Builds a new trace map from the given sewer model on every call, so the result matches
        /// that model even after edits, at the cost of a rebuild per query.
        /// </summary>
        public static HashSet<string> GetUpstreamNodes(SWMMModelInfo pSWMMModelInfo, string sID)
        {
            CyneTra.Core.GraphTree.Map pTraceMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModelInfo);
            // A missing map or node list shows a message and returns null, so callers must check
            // for null rather than for an empty set.
            if (pTraceMap == null || pTraceMap.Nodes == null)
            {
                ServiceModule.ShowMsg("Could not build tracing network.");
                return null;
            }
            // Nodes are matched by exact, case-sensitive Name; the first match wins if names
            // repeat.
            CyneTra.Core.GraphTree.Node pNode = pTraceMap.Nodes.FirstOrDefault(p => p.Name == sID);
            if (pNode == null)
            {
                ServiceModule.ShowMsg("Could not locate node " + sID + ".");
                return null;
            }
            // Both sets start empty and are filled by the trace; only the node set is returned,
            // and the second set is dropped.
            HashSet<string> pUpNodes = new HashSet<string>();
            HashSet<string> pUpStreams = new HashSet<string>();
            // The leading -1 picks the traversal direction; GetUpstreamTipTops passes the same
            // value for its upstream search.
            GISTools.TraceNextNode(-1, pNode, pUpNodes, pUpStreams);
            return pUpNodes;
        }

        /// <summary>
        /// Finds the start nodes at the far upstream ends of the network that drain to sID. It
        /// traces upstream from sID and keeps only the traced nodes that the map lists as tip-tops.
        /// Example: tip-tops {A, B, C}, upstream of X = {A, D, B} gives [A, B]. Every failure shows
        /// a message and returns null, except an empty tip-top list, which returns null silently.
        /// </summary>
        public static List<string> GetUpstreamTipTops(string sID)
        {
            // Always uses the active sewer model; there is no water variant of this search.
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            CyneTra.Core.GraphTree.Map pTraceMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModelInfo);
            if (pTraceMap == null || pTraceMap.Nodes == null)
            {
                ServiceModule.ShowMsg("Could not build tracing network.");
                return null;
            }
            CyneTra.Core.GraphTree.Node pNode = pTraceMap.Nodes.FirstOrDefault(p => p.Name == sID);
            if (pNode == null)
            {
                ServiceModule.ShowMsg("Could not locate node " + sID + ".");
                return null;
            }
            List<string> pTipTops = pTraceMap.GetTipTopNodeList();
            // An empty or missing tip-top list returns null with no message, unlike the other
            // failure paths here.
            if (pTipTops == null || pTipTops.Count < 1)
                return null;
            HashSet<string> pTipTopSet = new HashSet<string>(pTipTops);

            // A node that is itself a tip-top has nothing upstream to search, so it is reported
            // and rejected before tracing.
            if (pTipTopSet.Contains(sID))
            {
                ServiceModule.ShowMsg(sID + " is a tiptop node.");
                return null;
            }
            HashSet<string> pUpNodes = new HashSet<string>();
            HashSet<string> pUpStreams = new HashSet<string>();
            GISTools.TraceNextNode(-1, pNode, pUpNodes, pUpStreams);

            // Intersect follows the order of pUpNodes and drops duplicates, so the list order
            // comes from the trace set's enumeration.
            IEnumerable<string> pUpTipTops = pUpNodes.Intersect(pTipTopSet);
            List<string> pTopTips= pUpTipTops.ToList();
            // An empty intersection means the trace never reached any start node, which the
            // message blames on connectivity.
            if (pTopTips == null || pTopTips.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find any paths.  The network may not be connected properly.");
                return null;
            }
            return pTopTips;
        }

        /// <summary>
        /// Builds a Graph holding one AddLink per link, keyed by AssetId. Water adds pipes, then
        /// pumps, then valves. Sewer adds conduits, pumps, orifices, weirs and outlets;
        /// subcatchments are not links and are not added. A single link that lacks either end ID
        /// stops the whole build with a message and null, so a partial graph is never returned. A
        /// model with no links yields an empty graph, not null.
        /// </summary>
        public static CyneTra.Core.Utl.Graph GetModelGraph(bool bIsWater)
        {
            // The graph is created before the model check, so a missing model still returns null,
            // not an empty graph.
            CyneTra.Core.Utl.Graph pGraph = new CyneTra.Core.Utl.Graph();
            if (bIsWater)
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null)
                    return null;

                // A null or empty collection is skipped, not treated as an error; only a link with
                // an empty end ID aborts the build.
                if (pWaterModel.Pipes != null && pWaterModel.Pipes.Count>0)
                {
                    foreach(Pipe pPipe in pWaterModel.Pipes)
                    {
                        // Both ends are checked before AddLink, so a link is never added with a
                        // blank endpoint.
                        if (string.IsNullOrEmpty(pPipe.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPipe.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pPipe.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPipe.AssetId + " is missing a end node.");
                            return null;
                        }

                        // The link's AssetId is stored with its ends, so later graph results can
                        // be mapped back to model links.
                        pGraph.AddLink(pPipe.FromNodeId, pPipe.ToNodeId, pPipe.AssetId);
                    }
                }
                
                if (pWaterModel.Pumps != null && pWaterModel.Pumps.Count>0)
                {
                    foreach(CyneTra.Core.Water.Pump pPump in pWaterModel.Pumps)
                    {
                        if (string.IsNullOrEmpty(pPump.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPump.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pPump.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPump.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pPump.FromNodeId, pPump.ToNodeId, pPump.AssetId);
                    }
                }

                if (pWaterModel.Valves != null && pWaterModel.Valves.Count>0)
                {
                    foreach(Valve pValve in pWaterModel.Valves)
                    {
                        if (string.IsNullOrEmpty(pValve.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pValve.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pValve.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pValve.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pValve.FromNodeId, pValve.ToNodeId, pValve.AssetId);
                    }
                }

            }
            else
            {
                // The sewer branch mirrors the water one with the five sewer link collections,
                // using the same abort-on-missing-end rule.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return null;

                if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    foreach (Conduit pConduit in pModelInfo.Conduits)
                    {
                        if (string.IsNullOrEmpty(pConduit.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pConduit.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pConduit.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pConduit.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pConduit.FromNodeId, pConduit.ToNodeId, pConduit.AssetId);
                    }
                }

                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    foreach (CyneTra.Core.SWMM.Pump pPump in pModelInfo.Pumps)
                    {
                        if (string.IsNullOrEmpty(pPump.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPump.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pPump.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pPump.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pPump.FromNodeId, pPump.ToNodeId, pPump.AssetId);
                    }
                }

                if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                {
                    foreach (Orifice pOrifice in pModelInfo.Orifices)
                    {
                        if (string.IsNullOrEmpty(pOrifice.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pOrifice.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pOrifice.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pOrifice.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pOrifice.FromNodeId, pOrifice.ToNodeId, pOrifice.AssetId);
                    }
                }

                if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                {
                    foreach (Weir pWeir in pModelInfo.Weirs)
                    {
                        if (string.IsNullOrEmpty(pWeir.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pWeir.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pWeir.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pWeir.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pWeir.FromNodeId, pWeir.ToNodeId, pWeir.AssetId);
                    }
                }

                if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                {
                    foreach (Outlet pOutlet in pModelInfo.Outlets)
                    {
                        if (string.IsNullOrEmpty(pOutlet.FromNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pOutlet.AssetId + " is missing a start node.");
                            return null;
                        }
                        if (string.IsNullOrEmpty(pOutlet.ToNodeId))
                        {
                            ServiceModule.ShowMsg("Link " + pOutlet.AssetId + " is missing a end node.");
                            return null;
                        }
                        pGraph.AddLink(pOutlet.FromNodeId, pOutlet.ToNodeId, pOutlet.AssetId);
                    }
                }
            }
            // Reached only when every link in every collection had both end IDs.
            return pGraph;
        }

        /// <summary>
        /// Returns the node IDs to trace for water quality, or null when none apply. Null is
        /// returned when there is no water model, no quality option, an empty TraceNodeId, or a
        /// quality type other than MultiAge or Chemical. For a TraceNodeId of "N1,N2,N3", MultiAge
        /// yields [N1, N2, N3] and Chemical yields only [N1].
        /// </summary>
        public static List<string> GetTraceList()
        {
            List<string> pTraceNodes = null;

            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo != null && pWaterModelInfo.OptionQuality != null && !string.IsNullOrEmpty(pWaterModelInfo.OptionQuality.TraceNodeId))
            {
                if (pWaterModelInfo.OptionQuality.QualityType == QualType.MultiAge)
                {
                    // The multi-trace output path comes from the active scenario, so a scenario
                    // switch changes which output files are looked for.
                    string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                    string sJsonFile = AssetService.GetInstance().GetModelMultiTraceOutputPath(sScenario);
                    // The full list is returned only when the first multi-trace JSON output (path
                    // plus "1.json") already exists; before a run has produced it, the result
                    // stays null.
                    if (File.Exists(sJsonFile + "1.json"))
                    {
                        pTraceNodes = StringHandling.Str2List(pWaterModelInfo.OptionQuality.TraceNodeId, ",");
                    }

                }
                else if (pWaterModelInfo.OptionQuality.QualityType == QualType.Chemical)
                {
                    // Only the first comma token is kept, so a Chemical trace follows at most the
                    // first listed node.
                    pTraceNodes = StringHandling.Str2List(StringHandling.GetFirstToken(pWaterModelInfo.OptionQuality.TraceNodeId, ","), ",");
                }
            }
        
            return pTraceNodes;
        }

        /// <summary>
        /// Returns the first MSX result dictionary of the first Active junction, or null when there
        /// is no water model, no active junction, or no results. Dictionary is a reference type, so
        /// the caller gets the junction's stored dictionary, and changes made to it change that
        /// junction's data.
        /// </summary>
        public static Dictionary<string, double> GetMSXList()
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo != null && pWaterModelInfo.Junctions !=null)
            {
                CyneTra.Core.Water.Junction pJunction = pWaterModelInfo.Junctions.FirstOrDefault(p=>p.Active == true);
                if(pJunction != null && pJunction.MsxResults != null && pJunction.MsxResults.Count>0)
                {
                    return pJunction.MsxResults[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a time in hours into a report-step index for water projects. It returns -1 when
        /// either service is missing, when the project is sewer, when there is no model or time
        /// option, or when the report step is not positive. A time past the total duration is
        /// clamped to the last index. With a 3600 s step and an 86400 s duration, 2.5 h gives
        /// 9000/3600 = 2.5, truncated to 2, and 30 h gives 108000 &gt; 86400, clamped to 86400/3600
        /// = 24.
        /// </summary>
        public static int GetTimeIndex(double rHours)
        {
            if (ModelService.GetInstance() == null)
                return -1;
            if (AssetService.GetInstance() == null)
                return -1;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return -1;
            if (!pAssetRegInfo.IsWater())
                return -1;
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null)
                return -1;
            if (pWaterModelInfo.OptionTime == null)
                return -1;
            int nInterval = pWaterModelInfo.OptionTime.GetReportTimeStep();
            int nDuration = pWaterModelInfo.OptionTime.GetTotalDuration();
            int nSecond = pWaterModelInfo.OptionTime.GetReportStartTime();
            int nIndex = 0;
            // This check must stay ahead of both divisions below, because a zero step would throw
            // on the integer division.
            if (nInterval <= 0)
                return -1;
            // The clamp uses integer division, so a duration that is not a whole multiple of the
            // step rounds down.
            if (rHours * 3600 > nDuration)
                return nDuration / nInterval;

            // The cast truncates toward zero, so a time between two report steps maps to the
            // earlier step.
            return (int)(rHours * 3600 / nInterval);
        }

        /// <summary>
        /// Copies each row of a water curve into a CurvePoint, taking element 0 as X and element 1
        /// as Y, so each row needs at least two values. A null curve or empty Values returns null,
        /// not an empty list. The output keeps the input order.
        /// </summary>
        public static List<CurvePoint> GetCurvePoints(CyneTra.Core.Water.Curve pCurve)
        {
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1)
                return null;
            List<CurvePoint> pList = new List<CurvePoint>();

            for (int i = 0; i < pCurve.Values.Length; i++)
            {
                pList.Add(new CurvePoint() { X = pCurve.Values[i][0], Y = pCurve.Values[i][1] });
            }

            return pList;
        }

        /// <summary>
        /// The same conversion for the editor-side SWMM curve type, with the same null-on-empty
        /// rule and row layout.
        /// </summary>
        public static List<CurvePoint> GetCurvePoints(CyneTra.Editor.SWMM.Curve pCurve)
        {
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1)
                return null;
            List<CurvePoint> pList = new List<CurvePoint>();

            for (int i = 0; i < pCurve.Values.Length; i++)
            {
                pList.Add(new CurvePoint() { X = pCurve.Values[i][0], Y = pCurve.Values[i][1] });
            }

            return pList;
        }

        /// <summary>
        /// Returns the points used to draw a pump curve. One point becomes a curve fitted from that
        /// design point, and three points become a curve fitted through all three. Any other count,
        /// such as 2 or 4+, is returned exactly as stored. When a fit fails, the one-point case
        /// returns just that point and the three-point case returns the original points.
        /// </summary>
        public static List<CurvePoint> GetPumpCurve(CyneTra.Core.Water.Curve pCurve)
        {
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1)
                return null;

            List<CurvePoint> pList = GetCurvePoints(pCurve);
            if(pList!=null  && pList.Count == 1)
            {
                return CreateSinglePointCurve(pList[0].X, pList[0].Y);
            }
            else if (pList != null && pList.Count == 3)
            {
                return Create3PointCurve(pList);
            }
            else
            {
                return pList;
            }

        }

        /// <summary>
        /// Returns the head at flow rFlow. For 1 or 3 curve points it evaluates the fitted A +
        /// B·Q^C; for other counts it interpolates linearly between the stored points. Example fit
        /// A=100, B=-0.001, C=2 at Q=100 gives 100 − 0.001·10000 = 90. An empty curve or a failed
        /// fit returns 0, so 0 cannot be told apart from a real zero head.
        /// </summary>
        public static float GetPumpBEPHead(CyneTra.Core.Water.Curve pCurve, float rFlow)
        {
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1)
                return 0;
            List<CurvePoint> pList = GetCurvePoints(pCurve);
            if (pList != null && pList.Count == 1)
            {
                return GetSinglePointBEPHead(pList[0].X, pList[0].Y, rFlow);
            }
            else if (pList != null && pList.Count == 3)
            {
                return Get3PointBEPHead(pList, rFlow);
            }
            else
            {
                // The interpolation path expects the stored points to be in ascending X order.
                return InterpolateCurve(pList, rFlow);
            }

        }

        /// <summary>
        /// Interpolates linearly over points sorted by ascending X. Flows at or beyond either end
        /// are clamped to that end's Y value, never extrapolated. Example: points (0,100), (50,80),
        /// (100,40) at x=75 take the second segment, t = (75−50)/50 = 0.5, giving 80 + 0.5·(40−80)
        /// = 60. The list must hold at least one point, because points[0] is read without a check.
        /// </summary>
        private static float InterpolateCurve(List<CurvePoint> points, float x)
        {
            if (x <= points[0].X)
                return points[0].Y;
            if (x >= points[points.Count - 1].X)
                return points[points.Count - 1].Y;

            // Scans segments in order and returns the first one that brackets x, so a flow that
            // lands exactly on an interior point uses the segment ending there.
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (x >= points[i].X && x <= points[i + 1].X)
                {
                    float x0 = points[i].X;
                    float y0 = points[i].Y;
                    float x1 = points[i + 1].X;
                    float y1 = points[i + 1].Y;

                    float t = (x - x0) / (x1 - x0);
                    return y0 + t * (y1 - y0);
                }
            }

            // Reached only when no segment brackets x, which needs the X values to be out of
            // order.
            return 0f;
        }


        /// <summary>
        /// Asks ModelService to fit A, B and C from one design point (X0, Y0), then has
        /// ModelService produce the drawn points using X0 as the reference flow. If the fit fails,
        /// the list holds only the original point, so a caller still has something to plot.
        /// </summary>
        private static List<CurvePoint> CreateSinglePointCurve(float X0, float Y0)
        {
            List<CurvePoint> pList = new List<CurvePoint>();

            if (!ModelService.CalculateSinglePointPumpCurve(X0, Y0, out float A, out float B, out float C))
            {
                pList.Add(new CurvePoint() { X = X0, Y = Y0 });
            }
            else
            {
                pList = ModelService.GetPumpCurve(X0, A, B, C);
            }

            return pList;
        }
        /// <summary>
        /// Evaluates H = A + B·Q^C with the single-point fit. Math.Pow works in double, and the sum
        /// is cast back to float. A failed fit returns 0.
        /// </summary>
        private static float GetSinglePointBEPHead(float X0, float Y0, float rFlow)
        {
            float A, B, C;
            if (!ModelService.CalculateSinglePointPumpCurve(X0, Y0, out A, out B, out C))
            {
                return 0;
            }
            else
            {
                // rFlow is passed straight to Math.Pow, so the result for a negative flow depends
                // on C; for example a fractional C gives NaN.
                return (float)(A + B * Math.Pow(rFlow, C));
            }

        }

        /// <summary>
        /// The same head evaluation as the single-point version, with the coefficients fitted
        /// through three points instead.
        /// </summary>
        private static float Get3PointBEPHead(List<CurvePoint> pCurve, float rFlow)
        {
            float A, B, C;
            if (!ModelService.Calculate3PointPumpCurve(pCurve, out A, out B, out C))
            {
                return 0;
            }
            else
            {
                return (float)(A + B * Math.Pow(rFlow, C));
            }

        }

        /// <summary>
        /// Fits A, B and C through three points and regenerates the drawn curve. The middle point's
        /// flow is used as the reference flow, the same argument slot that takes the design flow in
        /// the single-point case. On a failed fit, the input list object itself is returned, not a
        /// copy.
        /// </summary>
        private static List<CurvePoint> Create3PointCurve(List<CurvePoint> pCurve)
        {
            List<CurvePoint> pList = new List<CurvePoint>();
            if (!ModelService.Calculate3PointPumpCurve(pCurve, out float A, out float B, out float C))
            {
                pList = pCurve;
            }
            else
            {
                // pCurve[1] is safe here because GetPumpCurve only routes lists of exactly three
                // points to this method.
                float rSecondFlow = pCurve[1].X;
                pList = ModelService.GetPumpCurve(rSecondFlow, A, B, C);
            }

            return pList;
        }

        /// <summary>
        /// Fills the combo with the active scenario's times, returning without change when either
        /// service or the registration is missing.
        /// </summary>
        public static void PopulateTimeCombo(System.Windows.Forms.ComboBox cmbTime, bool bShowOutputErr = true)
        {
            if (ModelService.GetInstance() == null)
                return;
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            PopulateTimeCombo(cmbTime, pRegInfo.ActiveScenario, bShowOutputErr, pRegInfo);
        }


        /// <summary>
        /// The same as the previous overload, but with an explicit scenario name. The name is used
        /// only by the sewer branch, because water times come from the loaded model's time options.
        /// </summary>
        public static void PopulateTimeCombo(System.Windows.Forms.ComboBox cmbTime, string scenarioName, bool bShowOutputErr = true)
        {
            if (ModelService.GetInstance() == null)
                return;
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            PopulateTimeCombo(cmbTime, scenarioName, bShowOutputErr, pRegInfo);
        }

        /// <summary>
        /// Clears the combo, then refills it with one label per report time. For water, labels run
        /// from the report start time in steps of the report interval, including any time equal to
        /// the duration. For sewer, labels come from the scenario's SWMM output timing. Any early
        /// return after Clear leaves the combo empty. nCurrentIndex stores the selected index plus
        /// one, so 0 means nothing was selected.
        /// </summary>
        private static void PopulateTimeCombo(System.Windows.Forms.ComboBox cmbTime, string scenarioName, bool bShowOutputErr, AssetRegInfo pRegInfo)
        {
            int nCurrentIndex = cmbTime.SelectedIndex + 1;
            // Clear runs before the model checks, so a missing model or time option leaves an
            // empty list, not stale entries.
            cmbTime.Items.Clear();

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                    return;

                if (pWaterModelInfo.OptionTime == null)
                    return;
                nCurrentIndex = cmbTime.SelectedIndex + 1;
                // 先窮舉出可能的時間值
                int nInterval = pWaterModelInfo.OptionTime.GetReportTimeStep();
                int nDuration = pWaterModelInfo.OptionTime.GetTotalDuration();
                int nSecond = pWaterModelInfo.OptionTime.GetReportStartTime();
                int nIndex = 0;

                // With start 0, step 3600 and duration 7200, the loop adds 0, 3600 and 7200, then
                // stops once nSecond reaches 10800 > 7200, giving three items.
                if (nInterval > 0)
                {
                    // 用迴圈取得
                    while (true)
                    {
                        cmbTime.Items.Add(ModelUtl.GetTime(nSecond,true));
                        nIndex++;
                        nSecond = nSecond + nInterval;

                        if(nDuration < nSecond)
                            break;
                    }
                }
                else
                {
                     // A step of zero or less would never advance the loop, so only the start time
                     // is listed.
                     cmbTime.Items.Add(ModelUtl.GetTime(nSecond,true));
                }
            }
            else
            {
                // The scenario name decides which output file's timing is read, which lets this
                // fill times for a scenario other than the active one.
                string sAnswer = scenarioName;
                string sMsg = "";
                double rJuliaStart = 0;
                long rStep = 0;
                long nOutputPeriods = 0;

                // 決定是否需要秀出提示訊息
                if (!AssetModule.ReadSWMMOutputTimeInfo(sAnswer, ref rJuliaStart, ref rStep, ref nOutputPeriods, ref sMsg, bShowOutputErr))
                {
                    return;
                }

                // The step is in seconds and the start value is in days, so dividing by 86400 puts
                // both in the same unit; 900 s becomes about 0.0104 days.
                double rJuliaStep = (double)rStep / 86400;
                string sTime = "";
                int nI = 0;
                // Counting starts at 1, so the first label is one step after the start value. With
                // 3 periods of 3600 s, the labels are start+1 h, start+2 h and start+3 h.
                for (long i = 1; i <= nOutputPeriods; i++)
                {
                    double rCurrentJulia = rJuliaStart + rJuliaStep * i;
                    sTime = SWMMModelInfo.GetSWMMTime(rCurrentJulia);
                    cmbTime.Items.Add(sTime);
                }

            }

            // The stored index is restored only when it is positive and below Count − 1; otherwise
            // the first item is picked. Example: an earlier selection of index 5 (stored as 6) is
            // restored with 10 items, because 6 < 9, but falls back to index 0 with 7 items,
            // because 6 < 6 is false.
            if (nCurrentIndex > 0 && cmbTime.Items.Count > 0 && nCurrentIndex < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = nCurrentIndex-1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Repeats the private ComboBox logic for a ToolStripComboBox, because that toolbar control
        /// does not derive from ComboBox. It always uses the active scenario. The clearing, the
        /// fill rules and the selection restore are the same, so a change to one copy has to be
        /// made in the other.
        /// </summary>
        public static void PopulateTimeCombo(ToolStripComboBox cmbTime, bool bShowOutputErr = true)
        {
            if (ModelService.GetInstance() == null)
                return;
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The selection is read before Clear, because clearing the items resets the selected
            // index.
            int nCurrentIndex = cmbTime.SelectedIndex + 1;
            cmbTime.Items.Clear();

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                    return;

                if (pWaterModelInfo.OptionTime == null)
                    return;
                nCurrentIndex = cmbTime.SelectedIndex + 1;
                // 先窮舉出可能的時間值
                int nInterval = pWaterModelInfo.OptionTime.GetReportTimeStep();
                int nDuration = pWaterModelInfo.OptionTime.GetTotalDuration();
                int nSecond = pWaterModelInfo.OptionTime.GetReportStartTime();
                int nIndex = 0;

                if (nInterval > 0)
                {
                    // 用迴圈取得
                    while (true)
                    {
                        cmbTime.Items.Add(ModelUtl.GetTime(nSecond,true));
                        nIndex++;
                        nSecond = nSecond + nInterval;

                        if (nDuration < nSecond)
                            break;
                    }
                }
                else
                {
                    cmbTime.Items.Add(ModelUtl.GetTime(nSecond, true));
                }
            }
            else
            {
                // The scenario comes from the registration, so this overload cannot show the times
                // of another scenario.
                string sAnswer = pRegInfo.ActiveScenario;
                string sMsg = "";
                double rJuliaStart = 0;
                long rStep = 0;
                long nOutputPeriods = 0;

                // 決定是否需要秀出提示訊息
                if (!AssetModule.ReadSWMMOutputTimeInfo(sAnswer, ref rJuliaStart, ref rStep, ref nOutputPeriods, ref sMsg, bShowOutputErr))
                {
                    return;
                }

                double rJuliaStep = (double)rStep / 86400;
                string sTime = "";
                int nI = 0;
                // As in the ComboBox version, labels start one output step after the start value.
                for (long i = 1; i <= nOutputPeriods; i++)
                {
                    double rCurrentJulia = rJuliaStart + rJuliaStep * i;
                    sTime = SWMMModelInfo.GetSWMMTime(rCurrentJulia);
                    cmbTime.Items.Add(sTime);
                }
            }

            // The same restore rule as the ComboBox version: a positive stored index below Count −
            // 1 is kept, and anything else falls back to the first item.
            if (nCurrentIndex > 0 && cmbTime.Items.Count > 0 && nCurrentIndex < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = nCurrentIndex-1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reports whether a field is hidden from the attribute table for an asset type. nAssetType
        /// is cast to the water or sewer enum according to bIsWater, so the same number means
        /// different types in each family. Only the listed pairs are excluded: water Junction
        /// "Category" and Pipe "Idle", sewer node types "Inflows" and "Treatment", and Conduit
        /// "XSection". Matching is exact and case-sensitive, and every other type or field returns
        /// false.
        /// </summary>
        public static bool TableFieldExcluded(bool bIsWater, int nAssetType, string sField)
        {
            if (bIsWater)
            {
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        if (sField == "Category")
                            return true;
                        break;
                    case WaterAssetType.Reservoir:
                        break;
                    case WaterAssetType.Tank:
                        break;
                    case WaterAssetType.Pipe:
                        if (sField == "Idle")
                            return true;
                        break;
                    case WaterAssetType.Pump:
                        break;
                    case WaterAssetType.Valve:
                        break;
                }
            }
            else
            {
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Junction:
                        if (sField == "Inflows" || sField == "Treatment")
                            return true;
                        break;
                    case SewerAssetType.Outfall:
                        if (sField == "Inflows" || sField == "Treatment")
                            return true;
                        break;
                    case SewerAssetType.Divider:
                        if (sField == "Inflows" || sField == "Treatment")
                            return true;
                        break;
                    case SewerAssetType.Storage:
                        if (sField == "Inflows" || sField == "Treatment")
                            return true;
                        break;
                    case SewerAssetType.Conduit:
                        if (sField == "XSection")
                            return true;
                        break;
                    case SewerAssetType.Pump:
                        break;
                    case SewerAssetType.Orifice:
                        break;
                    case SewerAssetType.Weir:
                        break;
                    case SewerAssetType.Outlet:
                        break;
                }
            }

            return false;
        }
        /// <summary>
        /// Decides the unit system from the current model's flow unit. With no registration it
        /// defaults to true. It relies on the enum order putting every US flow unit at or below
        /// USMGD for water, and at or below MGD for sewer.
        /// </summary>
        public static bool IsUSUnit()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return true;

            if (pAssetRegInfo.IsWater())
            {
                FlowUnit pUnit = GetFlowUnit();

                return (int)pUnit <= (int)FlowUnit.USMGD;
            }
            else
            {
                SWMMFlowUnit pUnit = GetSWMMFlowUnit();
                return (int)pUnit <= (int)SWMMFlowUnit.MGD;
            }
        }

        /// <summary>
        /// True only for a sewer project whose general option selects Green-Ampt subsurface
        /// hydrology; any missing registration, model or option gives false.
        /// </summary>
        public static bool IsSoilStorage()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;
            if (pAssetRegInfo.IsWater())
                return false;
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
                return false;
            if (pSWMMModelInfo.OptionSimulation == null || pSWMMModelInfo.OptionSimulation.OptionGeneral == null)
                return false;
            return (pSWMMModelInfo.OptionSimulation.OptionGeneral.Subsurface == SubsurfaceHydrology.GreenAmpt);
        }

        /// <summary>
        /// Falls back to CMD whenever the service, model or hydraulic option is missing, so callers
        /// always get a unit even before a model loads.
        /// </summary>
        public static FlowUnit GetFlowUnit()
        {
            FlowUnit pReturnUnit = FlowUnit.CMD;
            if (ModelService.GetInstance() == null)
                return pReturnUnit;
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null)
                return pReturnUnit;
            if (pWaterModelInfo.OptionHydraulic == null)
                return pReturnUnit;

            return pWaterModelInfo.OptionHydraulic.FlowUnit;

        }

        /// <summary>
        /// Falls back to MWATER under the same missing-object conditions as GetFlowUnit.
        /// </summary>
        public static PressureUnit GetPressureUnit()
        {
            PressureUnit pReturnUnit = PressureUnit.MWATER;
            if (ModelService.GetInstance() == null)
                return pReturnUnit;
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null)
                return pReturnUnit;
            if (pWaterModelInfo.OptionHydraulic == null)
                return pReturnUnit;

            return pWaterModelInfo.OptionHydraulic.PressureUnit;
        }

        /// <summary>
        /// Falls back to CFS when the service, the sewer model or its simulation option is missing.
        /// </summary>
        public static SWMMFlowUnit GetSWMMFlowUnit()
        {
            SWMMFlowUnit pReturnUnit = SWMMFlowUnit.CFS;
            if (ModelService.GetInstance() == null)
                return pReturnUnit;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return pReturnUnit;
            if (pModelInfo.OptionSimulation == null)
                return pReturnUnit;

            return pModelInfo.OptionSimulation.OptionGeneral.FlowUnit;
        }

        /// <summary>
        /// Returns a polygon's area in acres (US customary) or hectares (metric), rounded to 2
        /// decimals. If automatic length is off and not forced, it returns 1 without measuring. The
        /// geometry area is first multiplied by AreaScale, so that factor must turn map units into
        /// square feet or square meters. Example: 21780 ft² / 43560 = 0.5 ac, and 25000 m² / 10000
        /// = 2.5 ha. Any exception returns 0.
        /// </summary>
        public static double GetSubcatchArea(ArcGIS.Core.Geometry.Geometry pGeo, bool bForceAutoLen = false)
        {
            try
            {
                double rArea = 1;
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                // pRegInfo is not checked here, so a missing registration throws and is caught,
                // returning 0.
                if(!pRegInfo.EditAutoLength && !bForceAutoLen)
                    return rArea;
                // 這裡的 Area 為地圖單位
                rArea = GeometryEngine.Instance.Area(pGeo)* pRegInfo.AreaScale;

                if (pRegInfo.DefaultAssetUnitType == AssetUnitType.USCustomary) // US
                    rArea = rArea / 43560; // 1 sf = 0.092903 m^2 ,sf -> 公尺 => 0.092903 ,面積 ac(acres) 轉換成 ft -> 1ac = 43560 ft
                else // Metrics
                    rArea = rArea / 10000; // 公頃 -> 1 ha = 10000 m^2

                return System.Math.Round(rArea, 2);
            }
            catch
            {
                return 0;
            }
 
        }

        /// <summary>
        /// A simpler area conversion for callers that already know the unit system. It ignores the
        /// auto-length setting and applies no AreaScale, so the geometry's own units must already
        /// be feet for US and meters for metric. Failures return 0.
        /// </summary>
        public static double GetSubcatchArea(bool bIsUSUnit, ArcGIS.Core.Geometry.Geometry pGeo)
        {
            try
            {
                double rArea = 1;
                // 這裡的 Area 為地圖單位
                rArea = GeometryEngine.Instance.Area(pGeo);
                if (bIsUSUnit)
                    rArea = rArea / 43560; // 1 sf = 0.092903 m^2 ,sf -> 公尺 => 0.092903 ,面積 ac(acres) 轉換成 ft -> 1ac = 43560 ft
                else
                    rArea = rArea / 10000; // 公頃 -> 1 ha = 10000 m^2

                return System.Math.Round(rArea, 2);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Falls back to DEPTH offsets when the service, model or simulation option is missing.
        /// This matters because ConvertSWMMLinkOffsets treats offsets differently in each mode.
        /// </summary>
        public static LinkOffsets GetSWMMLinkOffset()
        {
            LinkOffsets pReturnValue = LinkOffsets.DEPTH;
            if (ModelService.GetInstance() == null)
                return pReturnValue;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return pReturnValue;
            if (pModelInfo.OptionSimulation == null)
                return pReturnValue;

            return pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets;
        }

        /// <summary>
        /// Picks the unit family from the flag instead of the registration. US units are taken as
        /// those ordered before L (water) or before CMS (sewer). Both checks rely on the enum
        /// placing US units first.
        /// </summary>
        public static bool IsUSUnit(bool bIsWater)
        {
            bool bUSUnit = true;
            if (bIsWater)
            {
                FlowUnit pFlowUnit = GetFlowUnit();
                bUSUnit = pFlowUnit < FlowUnit.L;
            }
            else
            {
                SWMMFlowUnit pFlowUnit = GetSWMMFlowUnit();
                bUSUnit = pFlowUnit < SWMMFlowUnit.CMS;
            }
            return bUSUnit;
        }

        /// <summary>
        /// Delegates to the DocWinData singleton, which holds the time step chosen in the document
        /// window.
        /// </summary>
        public static int GetActiveTimeStep()
        {
            return DocWinData.Instance.GetActiveTimeStep();
        }

        /// <summary>
        /// Delegates to the DocWinData singleton for the number of available time steps.
        /// </summary>
        public static int GetTimeStepCount()
        {
            return DocWinData.Instance.GetTimeStepCount();
        }

        /// <summary>
        /// Builds map geometry straight from model coordinates. Nodes become points at X,Y, and
        /// links become polylines through their stored Points. No spatial reference is attached.
        /// bIsWater must match the asset's namespace, because water and sewer Junction and Pump are
        /// separate classes; a mismatched flag, or a type not listed such as subcatchments or
        /// raingages, returns null.
        /// </summary>
        public static ArcGIS.Core.Geometry.Geometry GetAssetGeometry(bool bIsWater, object pAsset)
        {
            if (bIsWater)
            {
                if (pAsset is CyneTra.Core.Water.Junction)
                {
                    CyneTra.Core.Water.Junction pJunction = (CyneTra.Core.Water.Junction)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y, null);
                }
                else if (pAsset is Pipe)
                {
                    Pipe pPipe = (Pipe)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points), null);
                }
                else if (pAsset is Tank)
                {
                    Tank pTank = (Tank)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pTank.X, pTank.Y, null);
                }
                else if (pAsset is Reservoir)
                {
                    Reservoir pReservoir = (Reservoir)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pReservoir.X, pReservoir.Y, null);
                }
                else if (pAsset is CyneTra.Core.Water.Pump)
                {
                    CyneTra.Core.Water.Pump pPump = (CyneTra.Core.Water.Pump)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPump.Points), null);
                }
                else if (pAsset is Valve)
                {
                    Valve pValve = (Valve)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pValve.Points), null);
                }
            }
            else
            {
                if (pAsset is CyneTra.Core.SWMM.Junction)
                {
                    CyneTra.Core.SWMM.Junction pJunction = (CyneTra.Core.SWMM.Junction)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y, null);
                }
                else if (pAsset is Conduit)
                {
                    Conduit pConduit = (Conduit)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pConduit.Points), null);
                }
                else if (pAsset is Outfall)
                {
                    Outfall pOutfall = (Outfall)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pOutfall.X, pOutfall.Y, null);
                }
                else if (pAsset is Divider)
                {
                    Divider pDivider = (Divider)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pDivider.X, pDivider.Y, null);
                }
                else if (pAsset is Storage)
                {
                    Storage pStorage = (Storage)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pStorage.X, pStorage.Y, null);
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = (CyneTra.Core.SWMM.Pump)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPump.Points), null);
                }
                else if (pAsset is Orifice)
                {
                    Orifice pOrifice = (Orifice)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pOrifice.Points), null);
                }
                else if (pAsset is Weir)
                {
                    Weir pWeir = (Weir)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pWeir.Points), null);
                }
                else if (pAsset is Outlet)
                {
                    Outlet pOutlet = (Outlet)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pOutlet.Points), null);
                }
            }
            return null;
        }



        /// <summary>
        /// Builds a new prototype object for the type and returns all of its public properties.
        /// Read-only or hidden properties are not filtered here, unlike GetPropertyInfos with
        /// SkipReadOnly. An unknown type returns null.
        /// </summary>
        public static PropertyInfo[] GetPropertyInfo(bool bIsWater, int nAssetType)
        {
            object ppAsset = GetNewAssetObject(bIsWater, nAssetType);
            if (ppAsset == null)
                return null;
            return ppAsset.GetType().GetProperties();
        }
        /// <summary>
        /// Maps an asset object to its numeric type code. Objects that implement IAsset are matched
        /// against sewer classes, and all other objects against water classes, so the codes come
        /// from different enums for each family. Null, or a class not listed, returns -1.
        /// </summary>
        public static int GetAssetType(object pObj)
        {
            int nType = -1;
            if (pObj == null)
                return nType;
            if (pObj is IAsset)
            {
                if (pObj is CyneTra.Core.SWMM.Junction)
                {
                    nType = (int)SewerAssetType.Junction;
                }
                else if (pObj is Outfall)
                {
                    nType = (int)SewerAssetType.Outfall;
                }
                else if (pObj is Divider)
                {
                    nType = (int)SewerAssetType.Divider;
                }
                else if (pObj is Storage)
                {
                    nType = (int)SewerAssetType.Storage;
                }
                else if (pObj is Conduit)
                {
                    nType = (int)SewerAssetType.Conduit;
                }
                else if (pObj is CyneTra.Core.SWMM.Pump)
                {
                    nType = (int)SewerAssetType.Pump;
                }
                else if (pObj is Orifice)
                {
                    nType = (int)SewerAssetType.Orifice;
                }
                else if (pObj is Weir)
                {
                    nType = (int)SewerAssetType.Weir;
                }
                else if (pObj is Outlet)
                {
                    nType = (int)SewerAssetType.Outlet;
                }
                else if (pObj is Subcatchment)
                {
                    nType = (int)SewerAssetType.Subcatchment;
                }
                else if (pObj is Raingage)
                {
                    nType = (int)SewerAssetType.Raingage;
                }
            }
            else
            {
                if (pObj is CyneTra.Core.Water.Junction)
                {
                    nType = (int)WaterAssetType.Junction;
                }
                else if (pObj is Tank)
                {
                    nType = (int)WaterAssetType.Tank;
                }
                else if (pObj is Reservoir)
                {
                    nType = (int)WaterAssetType.Reservoir;
                }
                else if (pObj is CyneTra.Core.Water.Pump)
                {
                    nType = (int)WaterAssetType.Pump;
                }
                else if (pObj is Valve)
                {
                    nType = (int)WaterAssetType.Valve;
                }
                else if (pObj is Pipe)
                {
                    nType = (int)WaterAssetType.Pipe;
                }
            }
            return nType;
        }

        /// <summary>
        /// Finds a member's type on a prototype object. A public instance field is tried first,
        /// then a public instance property with the same name. Name matching is case-sensitive.
        /// Null means either the asset type is unknown or neither member exists.
        /// </summary>
        public static Type GetAssetFieldType(bool bIsWater, int nAssetType, string sField)
        {
            object ppAsset = GetNewAssetObject(bIsWater, nAssetType);
            if (ppAsset == null)
                return null;

            Type pType = ppAsset.GetType();
            System.Reflection.FieldInfo fieldInfo = pType.GetField(sField, BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo != null) return fieldInfo.FieldType;

            // 如果找不到欄位，改找屬性
            PropertyInfo propInfo = pType.GetProperty(sField, BindingFlags.Public | BindingFlags.Instance);
            return propInfo?.PropertyType;
        }

        /// <summary>
        /// Delegates to the static factory of the chosen model class; both factories take the same
        /// integer asset type code.
        /// </summary>
        public static object GetNewAssetObject(bool bIsWater, int nAssetType)
        {
            object ppAsset = null;
            if (bIsWater)
            {
                ppAsset = WaterModelInfo.GetNewAssetObject(nAssetType);
            }
            else
            {
                ppAsset = SWMMModelInfo.GetNewAssetObject(nAssetType);
            }
            return ppAsset;
        }

        /// <summary>
        /// Returns the public properties of pObj. When SkipReadOnly is set, it drops any property
        /// marked ReadOnly(true) or Browsable(false). The working list starts as an exact copy of
        /// the array, and removal runs from the last index down, so each RemoveAt(index) still
        /// points at the same property as ppProps[index]. A null object returns null.
        /// </summary>
        public static PropertyInfo[] GetPropertyInfos(object pObj, bool SkipReadOnly = false)
        {
            PropertyInfo[] ppProps = null;
            if (pObj != null)
            {
                ppProps = pObj.GetType().GetProperties();
                int nCount = ppProps.Length; // 這裡取得管線的時候，max length pipe 使用 Read only

                if (SkipReadOnly && nCount > 0)
                {
                    List<PropertyInfo> pNewProps = ppProps.ToList();

                    for (int index = nCount - 1; index >= 0; index--)
                    {
                        PropertyInfo pProp = ppProps[index];
                        IEnumerable<System.ComponentModel.ReadOnlyAttribute> proatts = pProp.GetCustomAttributes<System.ComponentModel.ReadOnlyAttribute>();
                        // Contains compares with attribute equality, so any ReadOnly attribute
                        // whose value is true matches ReadOnlyAttribute.Yes.
                        if (proatts.Contains(System.ComponentModel.ReadOnlyAttribute.Yes))
                        {
                            pNewProps.RemoveAt(index);
                            // continue skips the Browsable check, so a property already removed is
                            // never removed a second time.
                            continue;
                        }

                        IEnumerable<System.ComponentModel.BrowsableAttribute> patts = pProp.GetCustomAttributes<System.ComponentModel.BrowsableAttribute>();
                        if (patts.Contains(System.ComponentModel.BrowsableAttribute.No))
                        {
                            pNewProps.RemoveAt(index);
                        }
                    }
                    ppProps = pNewProps.ToArray();
                }
            }
            return ppProps;
        }

        /// <summary>
        /// Runs the same filtering on a new prototype object of the given type; an unknown type
        /// gives a null object, so the result is null.
        /// </summary>
        public static PropertyInfo[] GetPropertyInfos(bool bIsWater, int nAssetType, bool SkipReadOnly = false)
        {
            object pObj = GetNewAssetObject(bIsWater, nAssetType);
            return GetPropertyInfos(pObj, SkipReadOnly);
        }

        /// <summary>
        /// Writes the from and to node IDs onto a link. In water, any ILink is accepted. In sewer,
        /// only conduits, orifices, pumps, weirs and outlets are accepted, each through its own
        /// class. Null, or any other object, returns false and nothing is written. The IDs are
        /// stored as given, with no trimming or check that the node exists.
        /// </summary>
        public static bool SetAssetFromToID(bool bIsWater, object pAsset, string sFromID, string sToID)
        {
            if (pAsset == null)
                return false;
            if (bIsWater)
            {
                if (!(pAsset is ILink))
                    return false;
                ILink pLink = (ILink)pAsset;
                pLink.FromNodeId = sFromID;
                pLink.ToNodeId = sToID;
            }
            else
            {
                if (pAsset is Conduit)
                {
                    Conduit pLink = (Conduit)pAsset;
                    pLink.FromNodeId = sFromID;
                    pLink.ToNodeId = sToID;
                }
                else if (pAsset is Orifice)
                {
                    Orifice pLink = (Orifice)pAsset;
                    pLink.FromNodeId = sFromID;
                    pLink.ToNodeId = sToID;
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pLink = (CyneTra.Core.SWMM.Pump)pAsset;
                    pLink.FromNodeId = sFromID;
                    pLink.ToNodeId = sToID;
                }
                else if (pAsset is Weir)
                {
                    Weir pLink = (Weir)pAsset;
                    pLink.FromNodeId = sFromID;
                    pLink.ToNodeId = sToID;
                }
                else if (pAsset is Outlet)
                {
                    Outlet pLink = (Outlet)pAsset;
                    pLink.FromNodeId = sFromID;
                    pLink.ToNodeId = sToID;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a link's from and to node IDs into the ref arguments, using the same type rules as
        /// SetAssetFromToID. On a false return the arguments are left untouched. On success the IDs
        /// are trimmed, so " J1 " comes back as "J1", while null stays null.
        /// </summary>
        public static bool GetAssetFromToID(bool bIsWater, object pAsset, ref string sFromID, ref string sToID)
        {
            if (pAsset == null)
                return false;
            if (bIsWater)
            {
                if (!(pAsset is ILink))
                    return false;
                ILink pLink = (ILink)pAsset;
                sFromID = pLink.FromNodeId;
                sToID = pLink.ToNodeId;
            }
            else
            {
                if (pAsset is Conduit)
                {
                    Conduit pLink = (Conduit)pAsset;
                    sFromID = pLink.FromNodeId;
                    sToID = pLink.ToNodeId;
                }

                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pLink = (CyneTra.Core.SWMM.Pump)pAsset;
                    sFromID = pLink.FromNodeId;
                    sToID = pLink.ToNodeId;
                }
                else if (pAsset is Orifice)
                {
                    Orifice pLink = (Orifice)pAsset;
                    sFromID = pLink.FromNodeId;
                    sToID = pLink.ToNodeId;
                }
                else if (pAsset is Weir)
                {
                    Weir pLink = (Weir)pAsset;
                    sFromID = pLink.FromNodeId;
                    sToID = pLink.ToNodeId;
                }
                else if (pAsset is Outlet)
                {
                    Outlet pLink = (Outlet)pAsset;
                    sFromID = pLink.FromNodeId;
                    sToID = pLink.ToNodeId;
                }
                else
                {
                    return false;
                }
            }
            if (sFromID != null)
                sFromID = sFromID.Trim();
            if (sToID != null)
                sToID = sToID.Trim();
            return true;
        }

        /// <summary>
        /// Counts how many link ends touch each node ID, which is the node's degree. Example: pipes
        /// P1 A→B and P2 B→C give A=1, B=2, C=1. A link whose from and to IDs are the same adds 2
        /// to that node. Nodes with no links never appear, and blank end IDs are skipped. Null is
        /// returned only when the chosen model is missing.
        /// </summary>
        public static Dictionary<string, int> GetNodeEdgeDictionary(bool bIsWater)
        {
            Dictionary<string, int> pDict = new Dictionary<string, int>();
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return null;
                if (pModelInfo.Pipes != null)
                {
                    // Pipes, pumps and valves all count toward degree, so a node joined only by a
                    // pump still has degree 1.
                    foreach (Pipe pPipe in pModelInfo.Pipes)
                    {
                        if (!string.IsNullOrEmpty(pPipe.FromNodeId))
                        {
                            if (pDict.ContainsKey(pPipe.FromNodeId))
                                pDict[pPipe.FromNodeId]++;
                            else
                                pDict.Add(pPipe.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pPipe.ToNodeId))
                        {
                            if (pDict.ContainsKey(pPipe.ToNodeId))
                                pDict[pPipe.ToNodeId]++;
                            else
                                pDict.Add(pPipe.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Pumps != null)
                {
                    foreach (CyneTra.Core.Water.Pump pPump in pModelInfo.Pumps)
                    {
                        if (!string.IsNullOrEmpty(pPump.FromNodeId))
                        {
                            if (pDict.ContainsKey(pPump.FromNodeId))
                                pDict[pPump.FromNodeId]++;
                            else
                                pDict.Add(pPump.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pPump.ToNodeId))
                        {
                            if (pDict.ContainsKey(pPump.ToNodeId))
                                pDict[pPump.ToNodeId]++;
                            else
                                pDict.Add(pPump.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Valves != null)
                {
                    foreach (Valve pValve in pModelInfo.Valves)
                    {
                        if (!string.IsNullOrEmpty(pValve.FromNodeId))
                        {
                            if (pDict.ContainsKey(pValve.FromNodeId))
                                pDict[pValve.FromNodeId]++;
                            else
                                pDict.Add(pValve.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pValve.ToNodeId))
                        {
                            if (pDict.ContainsKey(pValve.ToNodeId))
                                pDict[pValve.ToNodeId]++;
                            else
                                pDict.Add(pValve.ToNodeId, 1);
                        }
                    }
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return null;
                // Every sewer link type counts toward degree, while subcatchment outlets do not.
                if (pModelInfo.Conduits != null)
                {
                    foreach (Conduit pConduit in pModelInfo.Conduits)
                    {
                        if (!string.IsNullOrEmpty(pConduit.FromNodeId))
                        {
                            if (pDict.ContainsKey(pConduit.FromNodeId))
                                pDict[pConduit.FromNodeId]++;
                            else
                                pDict.Add(pConduit.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pConduit.ToNodeId))
                        {
                            if (pDict.ContainsKey(pConduit.ToNodeId))
                                pDict[pConduit.ToNodeId]++;
                            else
                                pDict.Add(pConduit.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Pumps != null)
                {
                    foreach (CyneTra.Core.SWMM.Pump pPump in pModelInfo.Pumps)
                    {
                        if (!string.IsNullOrEmpty(pPump.FromNodeId))
                        {
                            if (pDict.ContainsKey(pPump.FromNodeId))
                                pDict[pPump.FromNodeId]++;
                            else
                                pDict.Add(pPump.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pPump.ToNodeId))
                        {
                            if (pDict.ContainsKey(pPump.ToNodeId))
                                pDict[pPump.ToNodeId]++;
                            else
                                pDict.Add(pPump.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Orifices != null)
                {
                    foreach (Orifice pOrifice in pModelInfo.Orifices)
                    {
                        if (!string.IsNullOrEmpty(pOrifice.FromNodeId))
                        {
                            if (pDict.ContainsKey(pOrifice.FromNodeId))
                                pDict[pOrifice.FromNodeId]++;
                            else
                                pDict.Add(pOrifice.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pOrifice.ToNodeId))
                        {
                            if (pDict.ContainsKey(pOrifice.ToNodeId))
                                pDict[pOrifice.ToNodeId]++;
                            else
                                pDict.Add(pOrifice.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Weirs != null)
                {
                    foreach (Weir pWeir in pModelInfo.Weirs)
                    {
                        if (!string.IsNullOrEmpty(pWeir.FromNodeId))
                        {
                            if (pDict.ContainsKey(pWeir.FromNodeId))
                                pDict[pWeir.FromNodeId]++;
                            else
                                pDict.Add(pWeir.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pWeir.ToNodeId))
                        {
                            if (pDict.ContainsKey(pWeir.ToNodeId))
                                pDict[pWeir.ToNodeId]++;
                            else
                                pDict.Add(pWeir.ToNodeId, 1);
                        }
                    }
                }
                if (pModelInfo.Outlets != null)
                {
                    foreach (Outlet pOutlet in pModelInfo.Outlets)
                    {
                        if (!string.IsNullOrEmpty(pOutlet.FromNodeId))
                        {
                            if (pDict.ContainsKey(pOutlet.FromNodeId))
                                pDict[pOutlet.FromNodeId]++;
                            else
                                pDict.Add(pOutlet.FromNodeId, 1);
                        }
                        if (!string.IsNullOrEmpty(pOutlet.ToNodeId))
                        {
                            if (pDict.ContainsKey(pOutlet.ToNodeId))
                                pDict[pOutlet.ToNodeId]++;
                            else
                                pDict.Add(pOutlet.ToNodeId, 1);
                        }
                    }
                }
            }
            return pDict;
        }
        /// <summary>
        /// Lists the nodes that have three or more link ends, meaning branch points. The list is
        /// empty, never null, when the model is missing or has no such node.
        /// </summary>
        public static List<string> GetMoreThan2ConnectJunctionList(bool bIsWater)
        {
            List<string> pList = new List<string>();
            Dictionary<string, int> pDict = GetNodeEdgeDictionary(bIsWater);
            if (pDict != null)
            {
                foreach (KeyValuePair<string, int> p in pDict)
                {
                    if (p.Value < 3)
                    { continue; }
                    else
                        pList.Add(p.Key);
                }
            }
            return pList;

        }
        /// <summary>
        /// Lists the nodes with exactly one link end, meaning dead ends. In the example from
        /// GetNodeEdgeDictionary, A and C are returned.
        /// </summary>
        public static List<string> GetDeadEndNodeList(bool bIsWater)
        {
            List<string> pList = new List<string>();
            Dictionary<string, int> pDict = GetNodeEdgeDictionary(bIsWater);
            if (pDict != null)
            {
                foreach (KeyValuePair<string, int> p in pDict)
                {
                    if (p.Value != 1)
                    { continue; }
                    else
                        pList.Add(p.Key);
                }
            }
            return pList;

        }

        /// <summary>
        /// Lists the pipes (water) or conduits (sewer) that touch a dead-end node at either end.
        /// Degrees include every link type, but only pipes or conduits are scanned here, so a pump
        /// or valve on a dead-end node is not listed. Null is returned when there are no dead-end
        /// nodes or the model is missing.
        /// </summary>
        public static List<string> GetDeadEndPipeList(bool bIsWater)
        {
            List<string> pDeadEndNodeList = GetDeadEndNodeList(bIsWater);
            if (pDeadEndNodeList == null || pDeadEndNodeList.Count<1)
                return null;
            // A HashSet makes each end lookup constant time instead of a scan of the node list.
            HashSet<string> pDeadEndSet = new HashSet<string>(pDeadEndNodeList);
            List<string> pDeadEndPipeList = new List<string>();
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Pipes == null)
                    return null;

                foreach (Pipe pPipe in pModelInfo.Pipes)
                {
                    if (pDeadEndSet.Contains(pPipe.FromNodeId) || pDeadEndSet.Contains(pPipe.ToNodeId))
                        pDeadEndPipeList.Add(pPipe.AssetId);
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null || pModelInfo.Conduits == null)
                    return null;
                foreach(Conduit pConduit in pModelInfo.Conduits)
                {
                    if (pDeadEndSet.Contains(pConduit.FromNodeId) || pDeadEndSet.Contains(pConduit.ToNodeId))
                        pDeadEndPipeList.Add(pConduit.AssetId);
                }
            }
            return pDeadEndPipeList;
        }

        /// <summary>
        /// An ID is accepted only if it is non-empty, at most 31 characters long, and contains no
        /// space and no semicolon. For example, "J 1" and "J;1" fail, and so does any 32-character
        /// ID.
        /// </summary>
        public static bool AssetIDValid(string sID)
        {
            if (string.IsNullOrEmpty(sID))
                return false;
            if (sID.Length > 31)
                return false;
            if (sID.IndexOf(" ") >= 0)
                return false;
            if (sID.IndexOf(";") >= 0)
                return false;
            return true;
        }


        /// <summary>
        /// Checks a water ID against the node collections or the link collections, according to the
        /// type. Uniqueness is enforced within each family only, so a junction and a pipe may share
        /// an ID. Comparison is exact and case-sensitive. A missing registration or model returns
        /// false, which reads as "not duplicated".
        /// </summary>
        public static bool IsAssetIDDuplicated(WaterModelInfo pModelInfo, int nAssetType, string sID)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;
            if (pModelInfo == null)
                return false;
            if (pAssetRegInfo.IsNode(nAssetType, false))
            {
                return (pModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Tanks.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Reservoirs.Exists(p => p.AssetId == sID));

            }
            else
            {
                return (pModelInfo.Pipes.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Valves.Exists(p => p.AssetId == sID));
            }
        }
        /// <summary>
        /// For sewer models, subcatchments share the node ID space, so a subcatchment ID clashes
        /// with junctions, storages, outfalls and dividers, but not with links.
        /// </summary>
        public static bool IsAssetIDDuplicated(SWMMModelInfo pModelInfo, int nAssetType, string sID)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;
            if (pModelInfo == null)
                return false;
            if (pAssetRegInfo.IsNode(nAssetType, false) || nAssetType == (int)SewerAssetType.Subcatchment)
            {
                return (pModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                   pModelInfo.Subcatchments.Exists(p => p.AssetId == sID) ||
                   pModelInfo.Storages.Exists(p => p.AssetId == sID) ||
                   pModelInfo.Outfalls.Exists(p => p.AssetId == sID) ||
                   pModelInfo.Dividers.Exists(p => p.AssetId == sID));

            }
            else
            {
                return (pModelInfo.Conduits.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Orifices.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Weirs.Exists(p => p.AssetId == sID) ||
                    pModelInfo.Outlets.Exists(p => p.AssetId == sID));
            }
        }
        /// <summary>
        /// Picks the water or sewer overload from the registration and the loaded model; either one
        /// missing returns false.
        /// </summary>
        public static bool IsAssetIDDuplicated(int nAssetType, string sID)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;
            if (pAssetRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return false;
                return IsAssetIDDuplicated(pModelInfo, nAssetType, sID)
;
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return false;
                return IsAssetIDDuplicated(pModelInfo, nAssetType, sID);
            }
        }
        /// <summary>
        /// Takes the node or link family as a flag instead of a type code, and uses the same
        /// collections as the typed overloads.
        /// </summary>
        public static bool IsAssetIDDuplicated(bool bIsNode, string sID)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;
            if (pAssetRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return false;
                if (bIsNode)
                {
                    return (pModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Tanks.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Reservoirs.Exists(p => p.AssetId == sID));

                }
                else
                {
                    return (pModelInfo.Pipes.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Valves.Exists(p => p.AssetId == sID));
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return false;
                if (bIsNode)
                {
                    return (pModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Subcatchments.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Storages.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Outfalls.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Dividers.Exists(p => p.AssetId == sID));

                }
                else
                {
                    return (pModelInfo.Conduits.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Orifices.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Weirs.Exists(p => p.AssetId == sID) ||
                        pModelInfo.Outlets.Exists(p => p.AssetId == sID));
                }
            }
        }
        /// <summary>
        /// Shifts sewer link offsets between depth and elevation. With bElevation true, each offset
        /// is increased by the invert elevation of its node; with false, that elevation is
        /// subtracted. Example: invert 100 and depth offset 2 give 102, and converting back gives
        /// 102 − 100 = 2. The conversion is not idempotent, so running it twice in one direction
        /// double-shifts every value; callers must know the current mode, as reported by
        /// GetSWMMLinkOffset.
        /// </summary>
        public static void ConvertSWMMLinkOffsets(bool bElevation)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return;
            if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
            {
                foreach (Conduit pConduit in pModelInfo.Conduits)
                {
                    string sFromNode = pConduit.FromNodeId;
                    string sToNode = pConduit.ToNodeId;
                    double rFromElev = 0.0;
                    double rToElev = 0.0;
                    // A blank node ID leaves the elevation at 0, so that end's offset is unchanged
                    // by either direction.
                    if (!string.IsNullOrEmpty(sFromNode))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNode);
                    }
                    if (!string.IsNullOrEmpty(sToNode))
                    {
                        rToElev = pModelInfo.GetNodeInvertElevation(sToNode);
                    }

                    // Conduits are the only links shifted at both ends, inlet by the from node and
                    // outlet by the to node.
                    if (bElevation)
                    {
                        pConduit.InletOffset = rFromElev + pConduit.InletOffset;
                        pConduit.OutletOffset = rToElev + pConduit.OutletOffset;
                    }
                    else
                    {
                        pConduit.InletOffset = pConduit.InletOffset - rFromElev;
                        pConduit.OutletOffset = pConduit.OutletOffset - rToElev;

                    }

                }
            }

            // An orifice has a single Offset, which is shifted by the from node's invert only.
            if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
            {
                foreach (Orifice pOrifice in pModelInfo.Orifices)
                {
                    string sFromNode = pOrifice.FromNodeId;
                    string sToNode = pOrifice.ToNodeId;
                    double rFromElev = 0.0;

                    if (!string.IsNullOrEmpty(sFromNode))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNode);
                    }
                    if (bElevation)
                    {
                        pOrifice.Offset = rFromElev + pOrifice.Offset;
                    }
                    else
                        pOrifice.Offset = pOrifice.Offset - rFromElev;
                }
            }
            // Weirs use the from node's invert, like orifices.
            if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
            {
                foreach (Weir pWeir in pModelInfo.Weirs)
                {
                    string sFromNode = pWeir.FromNodeId;
                    string sToNode = pWeir.ToNodeId;
                    double rFromOffset = 0.0;
                    double rToOffset = 0.0;
                    if (!string.IsNullOrEmpty(sFromNode))
                    {
                        rFromOffset = pModelInfo.GetNodeInvertElevation(sFromNode);
                    }

                    if (bElevation)
                    {
                        pWeir.Offset = rFromOffset + pWeir.Offset;
                    }
                    else
                        pWeir.Offset = pWeir.Offset - rFromOffset;

                }
            }
            // Outlets use the from node's invert, like orifices and weirs; pumps have no offset
            // and are not touched.
            if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
            {
                foreach (Outlet pOutlet in pModelInfo.Outlets)
                {
                    string sFromNode = pOutlet.FromNodeId;
                    string sToNode = pOutlet.ToNodeId;
                    double rFromOffset = 0.0;
                    double rToOffset = 0.0;
                    if (!string.IsNullOrEmpty(sFromNode))
                    {
                        rFromOffset = pModelInfo.GetNodeInvertElevation(sFromNode);
                    }

                    if (bElevation)
                    {
                        pOutlet.Offset = rFromOffset + pOutlet.Offset;
                    }
                    else
                        pOutlet.Offset = pOutlet.Offset - rFromOffset; ;

                }
            }

        }


        // 有query 濾除異常的管線
        public static async void FilterModelData(WaterModelInfo pModelInfo, ScenarioInfo pScenarioInfo =null)
        {
            // Marks the water assets Active according to the scenario's query set. It returns
            // without changing any flag when there are no pipes, no scenario, the query is off or
            // has no ID, the query set is missing, or the query returns no link IDs. Because the
            // method is async void, control goes back to the caller at the await, the flags are
            // written after that point, and any exception cannot be observed through a task.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count<1)
                return;

            // A passed-in scenario overrides the active one, which lets the filter run for a
            // scenario that is not selected.
            if(pScenarioInfo == null)
                pScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pScenarioInfo == null)
                return;
            if (!pScenarioInfo.ApplyQuery || string.IsNullOrEmpty(pScenarioInfo.QueryID))
                return;

            QuerySetInfo pQuerySetInfo = AssetService.GetInstance().GetQuerySetInfo(pScenarioInfo.QueryID);
            if (pQuerySetInfo == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Every flag change below depends on this awaited result, so nothing is reset when the
            // query set is empty or null.
            HashSet<string> pLinkIDSet = await AssetModule.GetQuerySetLinkIDSet(pQuerySetInfo);
            
            if (pLinkIDSet == null||pLinkIDSet.Count<1)
                return;
            HashSet<string> pNodeIDSet = new HashSet<string>();

            // Each link is first set inactive and then reactivated only if its AssetId is in the
            // query set, so links missing from the query end up inactive. Both end node IDs of
            // each kept link are collected to activate nodes later.
            if (pModelInfo.Pipes != null)
            {
                foreach (Pipe pPipe in pModelInfo.Pipes)
                {
                    pPipe.Active = false;
                    if (string.IsNullOrEmpty(pPipe.AssetId))
                        continue;

                    if(!pLinkIDSet.Contains(pPipe.AssetId))
                    {
                        continue;
                    }

                    if (!pNodeIDSet.Contains(pPipe.FromNodeId))
                        pNodeIDSet.Add(pPipe.FromNodeId);
                    if (!pNodeIDSet.Contains(pPipe.ToNodeId))
                        pNodeIDSet.Add(pPipe.ToNodeId);
                    pPipe.Active = true;
                }
            }
            if (pModelInfo.Pumps != null)
            {
                foreach (CyneTra.Core.Water.Pump pPump in pModelInfo.Pumps)
                {
                    pPump.Active = false;
                    if (string.IsNullOrEmpty(pPump.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pPump.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pPump.FromNodeId))
                        pNodeIDSet.Add(pPump.FromNodeId);
                    if (!pNodeIDSet.Contains(pPump.ToNodeId))
                        pNodeIDSet.Add(pPump.ToNodeId);
                    pPump.Active = true;
                }
            }
            if (pModelInfo.Valves != null)
            {
                foreach (Valve pValve in pModelInfo.Valves)
                {
                    pValve.Active = false;
                    if (string.IsNullOrEmpty(pValve.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pValve.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pValve.FromNodeId))
                        pNodeIDSet.Add(pValve.FromNodeId);
                    if (!pNodeIDSet.Contains(pValve.ToNodeId))
                        pNodeIDSet.Add(pValve.ToNodeId);
                    pValve.Active = true;
                }
            }

            // When QueryIncludeControlLink is set, every pump and valve is re-evaluated. It
            // becomes active if either end touches a collected node, and its other end is then
            // added to the set. Example: if pipe A–B is in the query and pump B→C is not, the pump
            // turns active and C is added. Pumps are processed before valves, so a valve can be
            // activated by a node that a pump added, but not the reverse.
            if (pScenarioInfo.QueryIncludeControlLink)
            {
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    pModelInfo.Pumps.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active =bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }

                        
                    });
                }

                if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                {
                    pModelInfo.Valves.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
            }

            // Nodes are active only when they are an endpoint of an active link, so a queried link
            // activates both of its end nodes.
            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                pModelInfo.Junctions.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
            {
                pModelInfo.Tanks.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
            {
                pModelInfo.Reservoirs.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }

        }
        // 有query 濾除異常的管線
        public static async void FilterModelData(SWMMModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            // Applies the same query-based Active marking to the sewer model, using the same early
            // returns and async-void behavior as the water version. The five sewer link types are
            // filtered by the query set. Pumps, orifices, weirs and outlets are then widened when
            // control links are included. Nodes and subcatchments follow the collected node set.
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                return;

            if (pScenarioInfo == null)
                pScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pScenarioInfo == null)
                return;
            if (!pScenarioInfo.ApplyQuery || string.IsNullOrEmpty(pScenarioInfo.QueryID))
                return;
            QuerySetInfo pQuerySetInfo = AssetService.GetInstance().GetQuerySetInfo(pScenarioInfo.QueryID);
            if (pQuerySetInfo == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            HashSet<string> pLinkIDSet = await AssetModule.GetQuerySetLinkIDSet(pQuerySetInfo);
            if (pLinkIDSet == null || pLinkIDSet.Count < 1)
                return;
            HashSet<string> pNodeIDSet = new HashSet<string>();
            // As in the water version, each link is reset to inactive before the query test, so
            // the result does not depend on earlier flags.
            if (pModelInfo.Conduits != null)
            {
                foreach (Conduit pConduit in pModelInfo.Conduits)
                {
                    pConduit.Active = false;
                    if (string.IsNullOrEmpty(pConduit.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pConduit.AssetId))
                    {
                        continue;
                    }

                    if (!pNodeIDSet.Contains(pConduit.FromNodeId))
                        pNodeIDSet.Add(pConduit.FromNodeId);
                    if (!pNodeIDSet.Contains(pConduit.ToNodeId))
                        pNodeIDSet.Add(pConduit.ToNodeId);
                    pConduit.Active = true;
                }
            }
            if (pModelInfo.Pumps != null)
            {
                foreach (CyneTra.Core.SWMM.Pump pPump in pModelInfo.Pumps)
                {
                    pPump.Active = false;
                    if (string.IsNullOrEmpty(pPump.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pPump.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pPump.FromNodeId))
                        pNodeIDSet.Add(pPump.FromNodeId);
                    if (!pNodeIDSet.Contains(pPump.ToNodeId))
                        pNodeIDSet.Add(pPump.ToNodeId);
                    pPump.Active = true;
                }
            }
            if (pModelInfo.Orifices != null)
            {
                foreach (Orifice pOrifice in pModelInfo.Orifices)
                {
                    pOrifice.Active = false;
                    if (string.IsNullOrEmpty(pOrifice.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pOrifice.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pOrifice.FromNodeId))
                        pNodeIDSet.Add(pOrifice.FromNodeId);
                    if (!pNodeIDSet.Contains(pOrifice.ToNodeId))
                        pNodeIDSet.Add(pOrifice.ToNodeId);
                    pOrifice.Active = true;
                }
            }
            if (pModelInfo.Weirs != null)
            {
                foreach (Weir pWeir in pModelInfo.Weirs)
                {
                    pWeir.Active = false;
                    if (string.IsNullOrEmpty(pWeir.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pWeir.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pWeir.FromNodeId))
                        pNodeIDSet.Add(pWeir.FromNodeId);
                    if (!pNodeIDSet.Contains(pWeir.ToNodeId))
                        pNodeIDSet.Add(pWeir.ToNodeId);
                    pWeir.Active = true;
                }
            }
            if (pModelInfo.Outlets != null)
            {
                foreach (Outlet pOutlet in pModelInfo.Outlets)
                {
                    pOutlet.Active = false;
                    if (string.IsNullOrEmpty(pOutlet.AssetId))
                        continue;

                    if (!pLinkIDSet.Contains(pOutlet.AssetId))
                    {
                        continue;
                    }
                    if (!pNodeIDSet.Contains(pOutlet.FromNodeId))
                        pNodeIDSet.Add(pOutlet.FromNodeId);
                    if (!pNodeIDSet.Contains(pOutlet.ToNodeId))
                        pNodeIDSet.Add(pOutlet.ToNodeId);
                    pOutlet.Active = true;
                }
            }

            // The widening order is pumps, then orifices, then weirs, then outlets; each pass can
            // add nodes that later passes see.
            if (pScenarioInfo.QueryIncludeControlLink)
            {
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    pModelInfo.Pumps.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
                if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                {
                    pModelInfo.Orifices.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
                if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                {
                    pModelInfo.Weirs.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
                if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                {
                    pModelInfo.Outlets.ForEach(o =>
                    {
                        bool bFromNodeExists = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToNodeExists = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromNodeExists || bToNodeExists;

                        // 如果部分active，則補上另一個 node
                        if (o.Active)
                        {
                            if (!bFromNodeExists)
                                pNodeIDSet.Add(o.FromNodeId);
                            if (!bToNodeExists)
                                pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
            }

            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                pModelInfo.Junctions.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
            {
                pModelInfo.Outfalls.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
            {
                pModelInfo.Dividers.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
            {
                pModelInfo.Storages.ForEach(o => o.Active = pNodeIDSet.Contains(o.AssetId));

            }
            // A subcatchment becomes active when its Outlet node is in the collected set; the
            // subcatchment's own ID is not checked.
            if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
            {
                pModelInfo.Subcatchments.ForEach(o => o.Active = pNodeIDSet.Contains(o.Outlet));

            }

        }

        /// <summary>
        /// Returns a map from AssetId to the value of sField for every asset of one water type,
        /// read through GetTwinListFieldValuePairs. An empty or missing collection, or a type not
        /// handled, returns null. pModelInfo must be non-null, because its collections are read
        /// without a check.
        /// </summary>
        public static Dictionary<string, object> GetModelFieldValuePairs(WaterModelInfo pModelInfo, WaterAssetType nAssetType, string sField)
        {
            switch(nAssetType)
            {
                case WaterAssetType.Junction:
                    if(pModelInfo.Junctions != null&& pModelInfo.Junctions.Count>0)
                    {
                        return  pModelInfo.Junctions.GetTwinListFieldValuePairs( "AssetId", sField);
                    }
                    break;

                case WaterAssetType.Tank:
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        return pModelInfo.Tanks.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        return pModelInfo.Reservoirs.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case WaterAssetType.Pump:
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        return pModelInfo.Pumps.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case WaterAssetType.Valve:
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        return pModelInfo.Valves.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        return pModelInfo.Pipes.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// The sewer version covers the same node and link types and adds subcatchments and
        /// raingages, with the same null-on-empty rule.
        /// </summary>
        public static Dictionary<string, object> GetModelFieldValuePairs(SWMMModelInfo pModelInfo, SewerAssetType nAssetType, string sField)
        {

            switch (nAssetType)
            {
                case SewerAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        return pModelInfo.Junctions.GetTwinListFieldValuePairs( "AssetId", sField);
                    }
                    break;

                case SewerAssetType.Outfall:
                    if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
                    {
                        return pModelInfo.Outfalls.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Divider:
                    if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                    {
                        return pModelInfo.Dividers.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Storage:
                    if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                    {
                        return pModelInfo.Storages.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Pump:
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        return pModelInfo.Pumps.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Orifice:
                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                    {
                        return pModelInfo.Orifices.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Weir:
                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                    {
                        return pModelInfo.Weirs.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Outlet:
                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                    {
                        return pModelInfo.Outlets.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Conduit:
                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                    {
                        return pModelInfo.Conduits.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Subcatchment:
                    if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
                    {
                        return pModelInfo.Subcatchments.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
                case SewerAssetType.Raingage:
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                    {
                        return pModelInfo.Raingages.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Lets the user pick a JSON file and loads run options into the current model. Water uses
        /// the RunOptions alternative and sewer uses SWMMOptions. When the load succeeds, a message
        /// is shown and the property window refreshes; when it fails, nothing else happens here.
        /// </summary>
        public static void LoadRunOptions()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "Run Options files (*.json)|*.json|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            string sPath = openFileDialog.FileName;
            if (string.IsNullOrEmpty(sPath))
                return;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin information is empty.");
                    return;
                }

                // The property window refreshes only after a successful read, so the display never
                // shows a half-loaded set of options.
                if (pModelInfo.ReadAlternative(WaterAlternativeType.RunOptions, sPath))
                {
                    ServiceModule.ShowMsg("Run Options have been loaded from " + sPath + ".");

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }

                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin information is empty.");
                    return;
                }

                if (pModelInfo.ReadAlternative(SewerAlternativeType.SWMMOptions, sPath))
                {
                    ServiceModule.ShowMsg("Run Options have been loaded from " + sPath + ".");

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                }
            }
        }

        /// <summary>
        /// Merges the selected IDs from every link layer into one set. It walks the enum values
        /// from Pump to Pipe (water) or from Pump to Conduit (sewer), so it relies on the link
        /// types being contiguous in each enum. The union removes IDs that repeat across layers.
        /// The result is an empty set when nothing is selected, and null only when there is no
        /// registration.
        /// </summary>
        public static async Task<HashSet<string>> GetLinkSelectionIDSet()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            int nStartType = pRegInfo.IsWater() ? (int)WaterAssetType.Pump : (int)SewerAssetType.Pump;
            int nEndType = pRegInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Conduit;

            HashSet<string> pSelectionIDSet = new HashSet<string>();
            // Layers are awaited one after another rather than in parallel, so the total time is
            // the sum of all the layer queries.
            for(int i =nStartType;i<=nEndType;i++)
            {
                HashSet<string> pIDSet = await GetSelectionIDSetAsync(i);
                if(pIDSet!=null && pIDSet.Count>0)
                    pSelectionIDSet.UnionWith(pIDSet);

            }

            return pSelectionIDSet;

        }

        /// <summary>
        /// Returns the selected IDs on one asset type's layer as a set. Null is returned, not an
        /// empty set, when the layer or ID field is missing or nothing is selected.
        /// </summary>
        public static async Task<HashSet<string>> GetSelectionIDSetAsync(int nAssetType)
        {
            HashSet<string> pSelectionIDSet = null;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if(pFeatureLayer!=null&& !string.IsNullOrEmpty(sIDField))
            {
                var pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                if(pSelectionFilter!=null && pSelectionFilter.Count>0)
                {
                    pSelectionIDSet = new HashSet<string>(pSelectionFilter);
                }
            }

            return pSelectionIDSet;

        }

        /// <summary>
        /// The list version of the previous method keeps the order and duplicates that the layer
        /// wrapper returns; it is null only when the layer or ID field is missing.
        /// </summary>
        public static async Task<List<string>> GetSelectionIDListAsync(int nAssetType)
        {
            List<string> pSelectionFilter = null;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }

            return pSelectionFilter;

        }

        /// <summary>
        /// Walks the enum range Junction to Pipe (water) or Junction to Conduit (sewer), keeping
        /// types whose node flag matches bIsNode. Types outside that range are never visited. IDs
        /// from different layers are appended, so duplicates are kept.
        /// </summary>
        public static async Task<List<string>> GetSelectionIDListAsync(bool bIsNode)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo ==null)
                return null;
            List<string> pSelectionFilter = new List<string>();
            if (pRegInfo.IsWater())
            {
                for (int i = (int)WaterAssetType.Junction; i <= (int)WaterAssetType.Pipe; i++)
                {
                    if (pRegInfo.IsNode(i, false) != bIsNode)
                        continue;
                    // Each matching type's layer is awaited in turn, so IDs appear grouped by
                    // layer in enum order.
                    List<string> pList = await GetSelectionIDListAsync(i);
                    if (pList != null && pList.Count > 0)
                    {
                        pSelectionFilter.AddRange(pList);
                    }
                }
            }
            else
            {
                for (int i = (int)SewerAssetType.Junction; i <= (int)SewerAssetType.Conduit; i++)
                {
                    if (pRegInfo.IsNode(i, false) != bIsNode)
                        continue;
                    List<string> pList = await GetSelectionIDListAsync(i);
                    if (pList != null && pList.Count > 0)
                    {
                        pSelectionFilter.AddRange(pList);
                    }
                }
            }

            return pSelectionFilter;
        }

        /// <summary>
        /// Builds the next ID as the prefix plus the starting number. If both the number and the
        /// prefix are unset, the ID convention is initialized first. With the duplicate check on,
        /// the starting number is raised by IDIncrement (at least 1) until no asset in the same
        /// family uses the ID. The counter is stored back into the mapping, but it is not moved
        /// past the returned ID. Example: prefix "J", start 10, increment 5, with J10 and J15
        /// taken, gives J20 and leaves the counter at 20.
        /// </summary>
        public static string GetNextID(int nAssetType, bool bCheckDuplication = true)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return "";

            LayerMappingInfo pInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pInfo == null)
                return "";
            
            if(pInfo.IDStartingNum ==0 && pInfo.IDPrefix ==null)
            {
                pRegInfo.InitIDConvetion();
            }
            string sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();

            if (bCheckDuplication)
            {
                if (pRegInfo.IsWater())
                {
                    var pModelInfo = ModelService.GetInstance().ModelInfo;

                    if (pModelInfo != null)
                    {
                        // ForceInit is called before any collection is searched, so the searches
                        // below run on a fully set-up model.
                        pModelInfo.ForceInit();

                        int nAutoIncrement = pInfo.IDIncrement;
                        // A zero or negative increment would make the while loops below run
                        // forever on a clash, so it is raised to 1.
                        if (nAutoIncrement <= 0)
                            nAutoIncrement = 1;

                        if (pRegInfo.IsNode(nAssetType, false))
                        {

                            while (pModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                                pModelInfo.Tanks.Exists(p => p.AssetId == sID) ||
                                pModelInfo.Reservoirs.Exists(p => p.AssetId == sID))
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nAutoIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }

                        }
                        else
                        {
                            while (pModelInfo.Pipes.Exists(p => p.AssetId == sID) ||
                                pModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                                pModelInfo.Valves.Exists(p => p.AssetId == sID))
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nAutoIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                    }


                }
                else
                {
                    var pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pSWMMModelInfo != null)
                    {
                        pSWMMModelInfo.ForceInit();
                        int nAutoIncrement = pInfo.IDIncrement;
                        if (nAutoIncrement <= 0)
                            nAutoIncrement = 1;

                        // Sewer subcatchments are checked against the node ID space, matching
                        // IsAssetIDDuplicated.
                        if (pRegInfo.IsNode(nAssetType, false) || nAssetType == (int)SewerAssetType.Subcatchment)
                        {
                            while (pSWMMModelInfo.Junctions.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Subcatchments.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Outfalls.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Dividers.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Storages.Exists(p => p.AssetId == sID))
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nAutoIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }

                        }
                        else
                        {
                            while (pSWMMModelInfo.Conduits.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Pumps.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Orifices.Exists(p => p.AssetId == sID) ||
                                pSWMMModelInfo.Weirs.Exists(p => p.AssetId == sID)||
                                pSWMMModelInfo.Outlets.Exists(p => p.AssetId == sID))
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nAutoIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                    }
                }
            }


            return sID;
        }

        /// <summary>
        /// A batch version that tests against a caller-held set instead of the model, and adds each
        /// returned ID to that set. Consecutive calls therefore get distinct IDs before any asset
        /// is saved. Example: start 10, increment 1, with J10 already in the set, returns J11 and
        /// adds it; the next call skips J11 and returns J12. pIDSet must not be null.
        /// </summary>
        public static string GetNextID(int nAssetType, HashSet<string> pIDSet)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return "";

            LayerMappingInfo pInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pInfo == null)
                return "";

            if (pInfo.IDStartingNum == 0 && pInfo.IDPrefix == null)
            {
                pRegInfo.InitIDConvetion();
            }
            string sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();


            int nAutoIncrement = pInfo.IDIncrement;
            if (nAutoIncrement <= 0)
                nAutoIncrement = 1;
            while(pIDSet.Contains(sID))
            {
                pInfo.IDStartingNum = pInfo.IDStartingNum + nAutoIncrement;
                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
            }
            pIDSet.Add(sID);

            return sID;
        }



        /// <summary>
        /// Lets the user choose a JSON path and saves the current model's run options. Water uses
        /// the RunOptions alternative and sewer uses SWMMOptions. A message is shown only when the
        /// save succeeds.
        /// </summary>
        public static void SaveRunOptions()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "Run Options files (*.json)|*.json|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;
            string sPath = saveFileDialog.FileName;
            if (string.IsNullOrEmpty(sPath))
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin information is empty.");
                    return;
                }

                if (pModelInfo.SaveAlternative(WaterAlternativeType.RunOptions, sPath))
                {
                    ServiceModule.ShowMsg("Run Options have been saved in " + sPath + ".");
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin information is empty.");
                    return;
                }

                if (pModelInfo.SaveAlternative(SewerAlternativeType.SWMMOptions, sPath))
                {
                    ServiceModule.ShowMsg("Run Options have been saved in " + sPath + ".");
                }
            }
        }

        /// <summary>
        /// Scans a water input text file for the first data line of its [PUMPS] section. Blank
        /// lines and lines that start with ';' are skipped. A line containing '[' after the section
        /// starts ends the search with false. The first data line that contains neither "POWER" nor
        /// "HEAD" (case-insensitive) returns true. Sewer projects, a missing file, or any read
        /// error return false.
        /// </summary>
        public static bool HasSinglePointPump(string sFile )
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            if (pRegInfo.IsWater())
            {
                try
                {
                    using (StreamReader r = new StreamReader(sFile))
                    {
                        string sLine;
                        bool bFoundSection = false;
                        string sState = "";
                        List<Vertix> pMsxVertices = new List<Vertix>();
                        while ((sLine = r.ReadLine()) != null)
                        {
                            sLine = sLine.Trim();
                            if (sLine.Length < 1)
                                continue;
                            // This check comes before the header test, so the [PUMPS] header line
                            // itself is never read as data; data handling starts on the line after
                            // it.
                            if (bFoundSection)
                            {
                                if (sLine.IndexOf(";") == 0)
                                {
                                    continue;
                                }
                                if (sLine.Contains("["))
                                    return false; // not found
                                else
                                {
                                    // A pump line that contains either keyword is passed over, and
                                    // scanning moves on to the next pump line.
                                    if(sLine.ToUpper().Contains("POWER") ||sLine.ToUpper().Contains("HEAD"))
                                    {
                                        continue;
                                    }
                                    return true; // found single point pump 
                                }

                            }

                            if (sLine.ToUpper().Contains("[PUMPS]"))
                            {
                                bFoundSection = true;
                            }

                        }
                    }

                    return false;
                }
                catch (Exception)
                {
                    return false;
                }

            }
            return false;



        }

        /// <summary>
        /// Returns null when there is no sewer model, a new empty list when the model has no
        /// pollutant list, and otherwise the model's own list object, so changes to it change the
        /// model.
        /// </summary>
        public static List<CyneTra.Editor.SWMM.Pollutant> GetPollutantList()
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
                return null;
            if (pSWMMModelInfo.Pollutants == null)
            {
                return new List<CyneTra.Editor.SWMM.Pollutant>();
            }
            else
            {
                return pSWMMModelInfo.Pollutants;
            }
        }

        /// <summary>
        /// Returns "" when the sewer model or its H2S settings are missing; otherwise it returns
        /// the stored BOD5 name as is.
        /// </summary>
        public static string GetBODPollutantName()
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null || pSWMMModelInfo.H2S == null)
                return "";
            return pSWMMModelInfo.H2S.BOD5;
        }

        /// <summary>
        /// Shows the scenario summary form modally, but only when its Init succeeds.
        /// </summary>
        public static void DigitalTWinSummary()
        {
            
             frmScenarioSummary pForm = new frmScenarioSummary();
            if (!pForm.Init())
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Opens the active scenario's status report. It stops silently when there is no service,
        /// registration, scenario or resolved path, and shows a message only when the path resolves
        /// but the file does not exist.
        /// </summary>
        public static void DigitalTWinStatusReport()
        {
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            string sScenario = pRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                return;
            string sReportFile = AssetService.GetInstance().GetModelReportPath(sScenario, true);
            if (string.IsNullOrEmpty(sReportFile))
                return;
            if (!File.Exists(sReportFile))
            {
                ServiceModule.ShowMsg("Could not find status report file.");
                return;
            }
            ModelService.GetInstance().OpenReport(sReportFile);
        }

        /// <summary>
        /// Reads pump energy data from the active scenario's output file, using "Base" when no
        /// scenario is active. On failure the reader's own message is shown. On success the list
        /// and total cost fill a modal energy report form.
        /// </summary>
        public static void EnergyConsumption()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            string sScenario = pRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.");
                return;
            }
            string sMsg = "";
            List<Energy> pList = null;
            float rTotalCost = 0;
            bool bSuccess = ModelService.GetInstance().ReadEnergyConsumptionData(sOutputFile, ref pList,ref rTotalCost, ref sMsg);
            if (!bSuccess)
            {
                ServiceModule.ShowMsg(sMsg);
            }
            else
            {
                CyneTra.AssetModule.Report.frmEnergyReport pForm = new CyneTra.AssetModule.Report.frmEnergyReport();
                if (!pForm.Init(pList, rTotalCost))
                    return;
                pForm.ShowDialog();
            }
        }

        /// <summary>
        /// Opens a profile graph for the current time step in the graph workspace instead of as a
        /// modal dialog. Each family first checks its own license. A form whose InitAsync fails is
        /// disposed, because it is never handed to the workspace. As async void, it returns to the
        /// caller at the await.
        /// </summary>
        public static async void LuanchProfile()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create profile graphs.");
                    return;
                }
                int nTimeStep = GetActiveTimeStep();

                frmAssetGraphProfile pForm = new frmAssetGraphProfile();
                if (!await pForm.InitAsync(nTimeStep))
                {
                    pForm.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(pForm, null);
            }
            else
            {
                // Sewer Profile
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create profile graphs.");
                    return;
                }
                int nTimeStep = GetActiveTimeStep();

                frmAssetSWMMGraphProfile pForm2 = new frmAssetSWMMGraphProfile();
                if (!await pForm2.InitAsync(nTimeStep))
                {
                    pForm2.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(pForm2, null);
            }


        }
        /// <summary>
        /// Opens the network data analysis form modally, seeded with the water or sewer validation
        /// rules according to the project type.
        /// </summary>
        public static void LuanchNetworkDataAnalysis()
        {

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            List<ValidateRule> pRules = null;
            if (pRegInfo.IsWater())
                pRules = ValidateRule.GetWaterValidationSeeds();
            else
                pRules = ValidateRule.GetSWMMValidationSeeds();

            frmNetworkDataAnalysis pForm = new frmNetworkDataAnalysis();
            if (!pForm.Init(pRules))
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Opens the RDII builder modally after its async Init succeeds; unlike the tools below, no
        /// registration check is made first.
        /// </summary>
        public static async void LuanchRDIIBuilder()
        {
            CyneTra.AssetModule.SWMM.frmRDIIBuilder pForm = new CyneTra.AssetModule.SWMM.frmRDIIBuilder();
            if (!await pForm.InitAsync())
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Needs a registration, which is passed to the form's async Init, then shows the peaking
        /// factor calculator modally.
        /// </summary>
        public static async void LuanchPeakingFactorCalculator()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            CyneTra.AssetModule.SWMM.frmPeakingFactorCalculator pForm = new CyneTra.AssetModule.SWMM.frmPeakingFactorCalculator();
            if (!await pForm.InitAsync(pRegInfo))
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Needs a registration, then shows the population coverage calculator modally if its
        /// synchronous Init succeeds.
        /// </summary>
        public static void LuanchPopCoverage()
        {
             AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            CyneTra.AssetModule.SWMM.frmPopCoverageCalculator pFrm = new CyneTra.AssetModule.SWMM.frmPopCoverageCalculator();
            if (!pFrm.Init())
                return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Passes the registration to the transect creator's async Init and shows the form modally
        /// on success.
        /// </summary>
        public static async void LuanchTransectCreator()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            CyneTra.AssetModule.SWMM.frmTransectCreator pForm = new CyneTra.AssetModule.SWMM.frmTransectCreator();
            if (!await pForm.InitAsync(pRegInfo))
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Passes the registration to the storage curve creator's synchronous Init and shows the
        /// form modally on success.
        /// </summary>
        public static void LuanchStorageCurveCreator()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            CyneTra.AssetModule.SWMM.frmStorageCurveCreator pForm = new CyneTra.AssetModule.SWMM.frmStorageCurveCreator();
            if (!pForm.Init(pRegInfo))
                return;
            pForm.ShowDialog();
        }
        /// <summary>
        /// Needs a registration but does not pass it on; the minor loss calculator's async Init
        /// must succeed before the form is shown.
        /// </summary>
        public static async void LuanchMinorlossCalculator()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            CyneTra.AssetModule.SWMM.frmMinorlossCalculator pForm = new CyneTra.AssetModule.SWMM.frmMinorlossCalculator();
            if (!await pForm.InitAsync())
                return;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Opens the dual drainage generator only when the service can supply dual drainage
        /// settings, which are passed to the form's Init.
        /// </summary>
        public static void LuanchDualDrainageGenerator()
        {
            if(AssetService.GetInstance()==null)
                return;

            DualDrainageInfo pDualDrainageInfo = AssetService.GetInstance().GetDualDrainagelInfo();
            if(pDualDrainageInfo == null)
                return;

            CyneTra.AssetModule.SWMM.frmDualDrainageGenerator pForm = new CyneTra.AssetModule.SWMM.frmDualDrainageGenerator();
            if (!pForm.Init(pDualDrainageInfo))
                return;

            pForm.ShowDialog();

        }
    }

}
