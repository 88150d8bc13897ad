/*
 * Helpers that connect GIS layers, dialogs and combo boxes to the in-memory water and sewer (SWMM)
 * models. Most methods read the current model from the ModelService singleton and the registration
 * from the AssetService singleton on each call, so they act on whatever is loaded at that moment.
 * They return null, -1, false or a default unit when something is missing, rather than throwing.
 * Topology helpers turn link lists into graphs, node degree counts and dead-end lists, and curve
 * helpers expand, fit or interpolate pump curves. Filter methods set Active flags from a saved
 * query, and the rest fill time combos, read layer selections, load or save run options and open
 * tool dialogs.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.AlgorithmTree;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using static CyneTra.Core.Utl.ExtensionMethod;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Static class with no fields, so it keeps no state between calls and every result depends on
    /// the model and registration loaded at call time. Water and sewer code paths are chosen either
    /// by a bIsWater argument from the caller or by AssetRegInfo.IsWater() on the current
    /// registration, and each branch reads only its own model type.
    /// </summary>
    public class ModelWrapper
    {
        /// <summary>
        /// Get node asset type by ID
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="sID"></param>
        /// <returns></returns>
        public static int GetNodeAssetType(bool bIsWater, string sID)
        {
            // The caller's flag, not the registration, picks which model is asked, so the sewer
            // model can be queried while a water registration is active. -1 means the requested
            // model is not loaded; any other value is whatever that model's own
            // GetNodeAssetTypeByID returns for the ID.
            if (bIsWater)
            {
                // The water model comes from the same ModelService instance that holds the sewer
                // model, read fresh on each call.
                CyneTra.Core.Water.WaterModelInfo pWaterModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return -1;

                return pWaterModelInfo.GetNodeAssetTypeByID(sID);
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return -1;

                return pSWMMModelInfo.GetNodeAssetTypeByID(sID);
            }
        }

        /// <summary>
        /// Get upstream nodes.
        /// </summary>
        /// <param name="pSWMMModelInfo"></param>
        /// <param name="sID"></param>
        /// <returns></returns>
        public static HashSet<string> GetUpstreamNodes(SWMMModelInfo pSWMMModelInfo, string sID)
        {
            // The tracing map is rebuilt from the given sewer model on every call and is not
            // cached, so each trace pays the full build cost on a large network. A failed build
            // shows a message and returns null, which callers must tell apart from an empty
            // upstream set.
            CyneTra.Core.GraphTree.Map pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModelInfo, false);
            if (pMap == null || pMap.Nodes == null)
            {
                ServiceModule.ShowMsg("Could not build tracing network.", MessageCategory.Narrative);
                return null;
            }

            // The start node is found by exact, case-sensitive match of Name against the ID; if
            // names repeat, the first node in map order is used.
            Node pStartNode = pMap.Nodes.FirstOrDefault(p => p.Name == sID);
            if (pStartNode == null)
            {
                ServiceModule.ShowMsg("Could not locate node " + sID + ".", MessageCategory.Narrative);
                return null;
            }

            // Both sets are new for each call. TraceNextNode fills pUpstreamNodes, which is handed
            // back to the caller, while pDoneNodes is passed to the trace and then dropped with
            // the call.
            HashSet<string> pUpstreamNodes = new HashSet<string>();
            HashSet<string> pDoneNodes = new HashSet<string>();

            GISTools.TraceNextNode(-1, pStartNode, pUpstreamNodes, pDoneNodes);
            return pUpstreamNodes;
        }



        /// <summary>
        /// Get upstream tip tops.
        /// </summary>
        /// <param name="sID"></param>
        /// <returns></returns>
        public static List<string> GetUpstreamTipTops(string sID)
        {
            // Unlike GetUpstreamNodes, which takes the model as an argument, this method reads the
            // current sewer model from ModelService itself.
            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;

            CyneTra.Core.GraphTree.Map pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModelInfo, false);
            if (pMap == null || pMap.Nodes == null)
            {
                ServiceModule.ShowMsg("Could not build tracing network.", MessageCategory.Narrative);
                return null;
            }

            Node pStartNode = pMap.Nodes.FirstOrDefault(p => p.Name == sID);
            if (pStartNode == null)
            {
                ServiceModule.ShowMsg("Could not locate node " + sID + ".", MessageCategory.Narrative);
                return null;
            }

            // Tip-top IDs come from the same map as the trace. A missing or empty tip-top list
            // returns null without any message, unlike the other failure paths in this method,
            // which all explain themselves.
            List<string> pTipTops = pMap.GetTipTopNodeList();
            if (pTipTops == null || pTipTops.Count < 1) return null;

            // A hash set makes both the start-node test and the later intersection fast. When the
            // start node is itself a tip-top, the method stops with a message and returns null
            // instead of tracing upward from it.
            HashSet<string> pPSet = new HashSet<string>(pTipTops);
            if (pPSet.Contains(sID))
            {
                ServiceModule.ShowMsg(sID + " is a tiptop node.", MessageCategory.Narrative);
                return null;
            }

            HashSet<string> pUpstreamNodes = new HashSet<string>();
            HashSet<string> pDoneNodes = new HashSet<string>();

            GISTools.TraceNextNode(-1, pStartNode, pUpstreamNodes, pDoneNodes);
            // Result is the traced upstream set filtered down to tip-top IDs. Example: trace gives
            // {N2, N3, T1, T7} and tip-tops are {T1, T5, T7}, so the result is [T1, T7]. An empty
            // intersection is reported as a connectivity problem and returns null.
            List<string> pResults = pUpstreamNodes.Intersect(pPSet).ToList();
            if (pResults == null || pResults.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find any paths.  The network may not be connected properly.", MessageCategory.Narrative);
                return null;
            }

            return pResults;
        }

        /// <summary>
        /// Get model graph.  sID -> sLinkID -> sID
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static CyneTra.Core.Utl.Graph GetModelGraph(bool bIsWater)
        {
            // The graph is keyed by node ID, and each link is stored as FromNodeId -> AssetId ->
            // ToNodeId. Links are added in list order: pipes, pumps, valves for water; conduits,
            // pumps, orifices, weirs, outlets for sewer.
            CyneTra.Core.Utl.Graph pGraph = new CyneTra.Core.Utl.Graph();

            // Validation is all-or-nothing. The first link with an empty start or end node shows a
            // message naming that link and returns null, discarding every edge already added, so a
            // caller never receives a partial graph.
            if (bIsWater)
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return null;

                #region Pipes
                if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                {
                    foreach (var item in pModelInfo.Pipes)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.", 
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Pumps
                // Pumps become ordinary directed edges, checked for missing ends exactly as pipes
                // are.
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    foreach (var item in pModelInfo.Pumps)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Valves
                // Valves follow the same rule; a model where every list is null or empty still
                // returns a graph, just with no edges.
                if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                {
                    foreach (var item in pModelInfo.Valves)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion
            }
            else
            {
                // Sewer graphs are built from link lists alone, so storage, outfall and divider
                // nodes appear only where a link ends at them, and subcatchments do not appear.
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return null;

                #region Conduit
                if (pSWMMModelInfo.Conduits != null && pSWMMModelInfo.Conduits.Count > 0)
                {
                    foreach (var item in pSWMMModelInfo.Conduits)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Pumps
                if (pSWMMModelInfo.Pumps != null && pSWMMModelInfo.Pumps.Count > 0)
                {
                    foreach (var item in pSWMMModelInfo.Pumps)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Orifice
                if (pSWMMModelInfo.Orifices != null && pSWMMModelInfo.Orifices.Count > 0)
                {
                    foreach (var item in pSWMMModelInfo.Orifices)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Weir
                if (pSWMMModelInfo.Weirs != null && pSWMMModelInfo.Weirs.Count > 0)
                {
                    foreach (var item in pSWMMModelInfo.Weirs)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion

                #region Outlet
                if (pSWMMModelInfo.Outlets != null && pSWMMModelInfo.Outlets.Count > 0)
                {
                    foreach (var item in pSWMMModelInfo.Outlets)
                    {
                        if (string.IsNullOrEmpty(item.FromNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a start node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        if (string.IsNullOrEmpty(item.ToNodeId))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Link " + item.AssetId + " is missing a end node.",
                                MessageCategory.Narrative);
                            return null;
                        }

                        pGraph.AddLink(item.FromNodeId, item.ToNodeId, item.AssetId);
                    }
                }
                #endregion
            }

            // Null means either the model is missing or a link lacks an end; a non-null graph
            // holds one edge per valid link across all listed link types.
            return pGraph;
        }

        /// <summary>
        /// Get trace/age/float node list.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetTraceList()
        {
            // Null is returned when the model, its quality options or the trace node string are
            // missing, when the quality type is neither MASS nor TRACE, or when the MASS output
            // file has not been written.
            List<string> sTraceList = null;
            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null && pModelInfo.OptionQuality != null && !string.IsNullOrEmpty(pModelInfo.OptionQuality.TraceNodeId))
            {
                if (pModelInfo.OptionQuality.QualityType == CyneTra.Core.Water.QualType.MASS)
                {
                    // The multi-trace output path is built for the registration's active scenario,
                    // not for any scenario passed in elsewhere.
                    string sActiveScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                    string sOutputPath = CyneTra.Application.AssetService.GetInstance().GetModelMultiTraceOutputPath(sActiveScenario);
                    // The path acts as a prefix, and only the file formed by appending 1.json is
                    // tested, so the list is offered only after the multi-trace run has produced
                    // that file.
                    if (!File.Exists(sOutputPath + "1.json")) return sTraceList;

                    // MASS keeps every comma-separated trace node in stored order. Example:
                    // "N1,N5,N9" gives [N1, N5, N9].
                    sTraceList = StringHandling.Str2List(pModelInfo.OptionQuality.TraceNodeId, ",");
                }
                else if (pModelInfo.OptionQuality.QualityType == CyneTra.Core.Water.QualType.TRACE)
                {
                    // TRACE keeps only the first token, so "N1,N5,N9" gives [N1]. A single-trace
                    // run therefore lists one node even when several IDs are stored in the option.
                    sTraceList = StringHandling.Str2List(StringHandling.GetFirstToken(pModelInfo.OptionQuality.TraceNodeId, ","), ",");
                }
            }

            return sTraceList;
        }

        /// <summary>
        /// Get MSX constituent list
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, double> GetMSXList()
        {
            // MSX constituents come from the first junction whose Active flag is set;
            // FilterModelData can change which junction that is.
            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null && pModelInfo.Junctions != null)
            {
                CyneTra.Core.Water.Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.Active);
                // Only entry 0 of that junction's MsxResults is returned. It is the junction's own
                // dictionary reference, so changes made by the caller show up in the model. Null
                // covers no model, no active junction and no results.
                if (pJunction != null && pJunction.MsxResults != null && pJunction.MsxResults.Count > 0)
                {
                    return pJunction.MsxResults[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Get time index.
        /// </summary>
        /// <param name="rHours"></param>
        /// <returns></returns>
        public static int GetTimeIndex(double rHours)
        {
            // Only water registrations are handled; a sewer registration, a missing service, model
            // or time options each give -1.
            if (CyneTra.Application.ModelService.GetInstance() == null) return -1;
            if (CyneTra.Application.AssetService.GetInstance() == null) return -1;

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return -1;
            if (!pRegInfo.IsWater()) return -1;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return -1;
            if (pModelInfo.OptionTime == null) return -1;

            // The report step and total duration are compared with rHours * 3600, so they are
            // treated as seconds here.
            int nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
            int nTotalDuration = pModelInfo.OptionTime.GetTotalDuration();
            int nStartReportingTime = pModelInfo.OptionTime.GetReportStartTime();

            int nCounter = 0;

            // The index is hours converted to seconds, divided by the report step, truncated
            // toward zero, and clamped to the last step. Example: step 3600, duration 86400; 5.5 h
            // gives 19800 / 3600 = 5.5, so 5; 30 h gives 108000 > 86400, so 86400 / 3600 = 24.
            if (nReportTimeStep > 0)
            {
                if (rHours * 3600 > nTotalDuration)
                {
                    return nTotalDuration / nReportTimeStep;
                }
                else
                {
                    return (int)(rHours * 3600 / nReportTimeStep);
                }
            }

            // A report step of zero or less leaves no step grid, so -1 is returned.
            return -1;
        }

        /// <summary>
        /// Get curve points
        /// </summary>
        /// <param name="pCurve"></param>
        /// <returns></returns>
        public static List<CurvePoint> GetCurvePoints(CyneTra.Core.Water.Curve pCurve)
        {
            // Each curve row must hold at least two numbers: column 0 becomes X and column 1
            // becomes Y, in stored order. A null curve, null Values or zero rows give null, never
            // an empty list.
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1) return null;
            List<CurvePoint> pCurvePointList = new List<CurvePoint>();
            for (int i = 0; i < pCurve.Values.Length; i++)
            {
                pCurvePointList.Add(new CurvePoint { X = pCurve.Values[i][0], Y = pCurve.Values[i][1] });
            }

            return pCurvePointList;
        }


        /// <summary>
        /// Sewer overload taking the editor's SWMM curve type; the row-to-point mapping and the
        /// null rules are the same as for the water curve.
        /// </summary>
        public static List<CurvePoint> GetCurvePoints(Editor.SWMM.Curve pCurve)
        {
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1) return null;
            List<CurvePoint> pCurvePointList = new List<CurvePoint>();
            for (int i = 0; i < pCurve.Values.Length; i++)
            {
                pCurvePointList.Add(new CurvePoint { X = pCurve.Values[i][0], Y = pCurve.Values[i][1] });
            }

            return pCurvePointList;
        }

        /// <summary>
        /// Get pump curve.
        /// </summary>
        /// <param name="pCurve"></param>
        /// <returns></returns>
        public static List<CurvePoint> GetPumpCurve(CyneTra.Core.Water.Curve pCurve)
        {
            // Only one-point and three-point curves are expanded through ModelService; every other
            // point count is returned as read. Point order is kept from the curve and is not
            // sorted.
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1) return null;

            List<CurvePoint> pCurvePointList = GetCurvePoints(pCurve);
            if(pCurvePointList != null && pCurvePointList.Count == 1)
            {
                // One point: CreateSinglePointCurve fits a curve through it, or falls back to the
                // lone point when the fit fails.
                return CreateSinglePointCurve(pCurvePointList[0].X, pCurvePointList[0].Y);
            }

            if (pCurvePointList != null && pCurvePointList.Count == 3)
            {
                // Three points: Create3PointCurve fits them, or returns the three points unchanged
                // when the fit fails.
                return Create3PointCurve(pCurvePointList);
            }

            return pCurvePointList;
        }

        /// <summary>
        /// Get pump BEP head for a flow.
        /// </summary>
        /// <param name="pCurve"></param>
        /// <param name="rFlow"></param>
        /// <returns></returns>
        public static float GetPumpBEPHead(CyneTra.Core.Water.Curve pCurve, float rFlow)
        {
            // Zero head comes back for an empty curve and also when a one- or three-point fit
            // fails, so a result of 0 cannot be told apart from a real zero head.
            if (pCurve == null || pCurve.Values == null || pCurve.Values.Length < 1) return 0;

            List<CurvePoint> pCurvePointList = GetCurvePoints(pCurve);
            if (pCurvePointList != null && pCurvePointList.Count == 1)
            {
                return GetSinglePointBEPHead(pCurvePointList[0].X, pCurvePointList[0].Y, rFlow);
            }

            if (pCurvePointList != null && pCurvePointList.Count == 3)
            {
                return Get3PointBEPHead(pCurvePointList, rFlow);
            }

            // Curves with two points, or four and more, are read by straight-line interpolation
            // between neighbouring points, with no fitting.
            return InterpolateCurve(pCurvePointList, rFlow);
        }

        /// <summary>
        /// Interpolate a curve.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private static float InterpolateCurve(List<CurvePoint> points, float x)
        {
            // Flows outside the curve are clamped to the end heads. Points must be in ascending X
            // order, since they are not sorted here. Example: (0,100), (50,80), (100,40) with x =
            // 75 gives t = 0.5 and 80 + 0.5 × (40 − 80) = 60; x = 120 gives 40.
            if (x <= points[0].X) return points[0].Y;
            if (x >= points[points.Count - 1].X) return points[points.Count - 1].Y;

            for (int i = 0; i < points.Count - 1; i++)
            {
                // The first segment whose closed range holds x wins, so an x equal to an inner
                // point takes that point's Y from the segment on its left.
                if (x >= points[i].X && x <= points[i + 1].X)
                {
                    float X0 = points[i].X;
                    float Y0 = points[i].Y;
                    float X1 = points[i + 1].X;
                    float Y1 = points[i + 1].Y;

                    // Equal neighbouring X values make the divisor zero; with float math that
                    // yields an infinite or NaN t rather than an exception.
                    float t = (x - X0) / (X1 - X0);
                    return Y0 + t * (Y1 - Y0);
                }
            }

            // With ascending points and the clamps above, some segment always brackets x, so 0 is
            // reached only for unordered points or a NaN x.
            return 0; // In case no interpolation is found
        }

        /// <summary>
        /// Create Single point curve.
        /// </summary>
        /// <param name="X0"></param>
        /// <param name="Y0"></param>
        /// <returns></returns>
        private static List<CurvePoint> CreateSinglePointCurve(float X0, float Y0)
        {
            // The empty list is replaced either by the lone input point when no fit is found, or
            // by the list ModelService.GetPumpCurve builds from the point's X and the three fitted
            // values.
            List<CurvePoint> pCurvePointList = new List<CurvePoint>();

            float X1, X2, Y1;
            // CalculateSinglePointPumpCurve reports its three fitted values through out
            // parameters; they are passed on as they are, without range checks.
            if (!ModelService.CalculateSinglePointPumpCurve(X0, Y0, out X1, out X2, out Y1))
            {
                pCurvePointList.Add(new CurvePoint { X = X0, Y = Y0 });
            }
            else
            {
                pCurvePointList = ModelService.GetPumpCurve(X0, X1,X2, Y1);              
            }

            return pCurvePointList;
        }

        /// <summary>
        /// Get Single Point BEP Head.
        /// </summary>
        /// <param name="X0"></param>
        /// <param name="Y0"></param>
        /// <param name="rFlow"></param>
        /// <returns></returns>
        private static float GetSinglePointBEPHead(float X0, float Y0, float rFlow)
        {
            // Same single-point fit as CreateSinglePointCurve, but evaluated at one flow instead
            // of building a list.
            float X1, X2, Y1;
            if (!ModelService.CalculateSinglePointPumpCurve(X0, Y0, out X1, out X2, out Y1))
            {               
                return 0;
            }

            // Head = X1 + X2 · flow^Y1. Example: X1 = 100, X2 = −0.01, Y1 = 2, flow 50 gives 100 −
            // 0.01 × 2500 = 75. Math.Pow works in double and the result is narrowed to float; a
            // negative flow with a non-integer Y1 gives NaN.
            float rBepHead = (float)(X1 + X2 * Math.Pow(rFlow, Y1));
            return rBepHead;            
         }

        /// <summary>
        /// Get 3 point BEP head.
        /// </summary>
        /// <param name="pCurve"></param>
        /// <param name="rFlow"></param>
        /// <returns></returns>
        private static float Get3PointBEPHead(List<CurvePoint> pCurve, float rFlow)
        {
            // The three-point fit yields three values that go into the same head formula as the
            // single-point case; a failed fit returns 0.
            float X1, X2, Y1;
            if (!ModelService.Calculate3PointPumpCurve(pCurve, out X1, out X2, out Y1))
            {
                return 0;
            }

            float rBepHead = (float)(X1 + X2 * Math.Pow(rFlow, Y1));
            return rBepHead;
        }

        /// <summary>
        /// Create 3 point curve.
        /// </summary>
        /// <param name="pCurve"></param>
        /// <returns></returns>
        private static List<CurvePoint> Create3PointCurve(List<CurvePoint> pCurve)
        {
            List<CurvePoint> pCurvePointList = new List<CurvePoint>();

            float X1, X2, Y1;
            // On a failed fit the caller's own list object is returned, not a copy, so later
            // changes to the result also change the list that was passed in.
            if (!ModelService.Calculate3PointPumpCurve(pCurve, out X1, out X2, out Y1))
            {
                pCurvePointList = pCurve;
            }
            else
            {
                // The middle point's X is the first value handed to GetPumpCurve here, whereas the
                // single-point path hands over the lone point's X.
                float B1 = pCurve[1].X;
                pCurvePointList = ModelService.GetPumpCurve(B1, X1, X2, Y1);
            }

            return pCurvePointList;
        }

        /// <summary>
        /// Fill Time Combo Timer.
        /// </summary>
        /// <param name="cmbTime"></param>
        /// 
        public static void PopulateTimeCombo(ComboBox cmbTime, bool bShowOutputErr = true)
        {
            // Returns before touching the combo when either service or the registration is
            // missing, so items and selection stay as they were.
            if (ModelService.GetInstance() == null) return;
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The current position is saved 1-based, so 0 means nothing was selected
            // (SelectedIndex −1).
            int nCurIndex = cmbTime.SelectedIndex + 1;
            // Items are cleared before the water model and time options are checked, so if either
            // is missing the combo is left empty.
            cmbTime.Items.Clear();

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.OptionTime == null) return;

                // This second read comes after Clear, so it takes whatever selection the emptied
                // combo reports instead of the value saved above.
                nCurIndex = cmbTime.SelectedIndex + 1;

                int nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                int nTotalDuration = pModelInfo.OptionTime.GetTotalDuration();
                int nStartReportingTime = pModelInfo.OptionTime.GetReportStartTime();

                int nCounter = 0;

                // Labels run from the report start in report-step increments, as long as the next
                // time does not pass the total duration, both ends included. Example: start 0,
                // step 3600, duration 7200 gives labels for 0, 3600 and 7200 seconds. The do-while
                // adds at least the start label.
                if (nReportTimeStep > 0)
                {
                    do
                    {
                        cmbTime.Items.Add(CyneTra.Core.Utl.ModelUtl.GetTime(nStartReportingTime, true));
                        nCounter++;
                        nStartReportingTime += nReportTimeStep;
                    } while (nTotalDuration >= nStartReportingTime);                   
                }
                else
                {
                    // Without a positive step there is no grid, so only the report start time is
                    // listed.
                    cmbTime.Items.Add(CyneTra.Core.Utl.ModelUtl.GetTime(nStartReportingTime, true));
                }
            }
            else
            {
                string sScenarioName = pRegInfo.ActiveScenario;

                string ch = "";
                double reportStart = 0;
                long reportStep = 0, numPeriods = 0;

                // Sewer times come from the scenario's SWMM output file, not from model options.
                // If reading fails the combo stays empty; bShowOutputErr is passed to the reader
                // along with the scenario name.
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenarioName, ref reportStart, ref reportStep, ref numPeriods, ref ch, bShowOutputErr)) return;

                // The report step is divided by 86400 to give a fraction of a day, and item i is
                // placed at reportStart plus i of those fractions. Example: reportStep 900 gives
                // about 0.0104 per step. Since i starts at 1, no item is placed at reportStart
                // itself.
                double days = reportStep / 86400.0;
                string str = "";
                for (long i = 1; i <= numPeriods; i++)
                {
                    double swmmHours = reportStart + days * i;
                    str = SWMMModelInfo.GetSWMMTime(swmmHours);
                    cmbTime.Items.Add(str);
                }
            }

            // The old selection is restored only when its index is at least two below the new item
            // count; otherwise the first item is chosen. Example: 5 items, old index 2, saved 3 <
            // 4, so index 2 again; old index 3, saved 4, not < 4, so index 0.
            if (nCurIndex > 0 && cmbTime.Items.Count > 0 && nCurIndex < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = nCurIndex - 1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fill Time Combo Timer.
        /// </summary>
        /// <param name="cmbTime"></param>
        /// 
        public static void PopulateTimeCombo(ToolStripComboBox cmbTime, bool bShowOutputErr = true)
        {
            // Same logic as the ComboBox overload, for a toolbar combo; the two bodies are
            // separate copies, so a change to one must be made to both.
            if (ModelService.GetInstance() == null) return;
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nCurIndex = cmbTime.SelectedIndex + 1;
            // As in the other overload, clearing happens before the water checks, so a missing
            // water model leaves the toolbar combo empty.
            cmbTime.Items.Clear();

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.OptionTime == null) return;

                nCurIndex = cmbTime.SelectedIndex + 1;

                int nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                int nTotalDuration = pModelInfo.OptionTime.GetTotalDuration();
                int nStartReportingTime = pModelInfo.OptionTime.GetReportStartTime();

                int nCounter = 0;

                // Same inclusive time grid as the ComboBox version: start, start + step, and so on
                // up to the total duration.
                if (nReportTimeStep > 0)
                {
                    do
                    {
                        cmbTime.Items.Add(CyneTra.Core.Utl.ModelUtl.GetTime(nStartReportingTime, true));
                        nCounter++;
                        nStartReportingTime += nReportTimeStep;
                    } while (nTotalDuration >= nStartReportingTime);
                }
                else
                {
                    cmbTime.Items.Add(CyneTra.Core.Utl.ModelUtl.GetTime(nStartReportingTime, true));
                }
            }
            else
            {
                string sScenarioName = pRegInfo.ActiveScenario;

                string ch = "";
                double reportStart = 0;
                long reportStep = 0, numPeriods = 0;

                // A failed read of the sewer output returns with the toolbar combo already
                // cleared.
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenarioName, ref reportStart, ref reportStep, ref numPeriods, ref ch, bShowOutputErr)) return;

                double days = reportStep / 86400.0;
                string str = "";
                for (long i = 1; i <= numPeriods; i++)
                {
                    double swmmHours = reportStart + days * i;
                    str = SWMMModelInfo.GetSWMMTime(swmmHours);
                    cmbTime.Items.Add(str);
                }
            }

            // Same restore rule: the old index is kept only when it is at least two below the new
            // item count.
            if (nCurIndex > 0 && cmbTime.Items.Count > 0 && nCurIndex < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = nCurIndex - 1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Whether a field is an excluded one.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="nAssetType"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static bool TableFieldExcluded(bool bIsWater, int nAssetType, string sField)
        {
            // The int is cast to the water or sewer enum by the caller's flag, and a value outside
            // the enum falls to the final return false. Excluded fields: water junction Category,
            // water pipe Idle, sewer node Inflows and Treatment, conduit XSection. Field names are
            // compared case-sensitively.
            if (bIsWater)
            {
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        return sField == "Category";
                    case WaterAssetType.Tank:
                    case WaterAssetType.Reservoir:
                    case WaterAssetType.Pump:
                    case WaterAssetType.Valve:
                        // These types are listed only to show that they exclude nothing; the break
                        // leads to return false.
                        break;
                    case WaterAssetType.Pipe:
                        return sField == "Idle";
                }
                return false;
            }
            else
            {
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Junction:
                        // Junctions, outfalls, dividers and storages share one exclusion pair,
                        // written out once per case.
                        return sField == "Inflows" || sField == "Treatment";
                    case SewerAssetType.Outfall:
                        return sField == "Inflows" || sField == "Treatment";
                    case SewerAssetType.Divider:
                        return sField == "Inflows" || sField == "Treatment";
                    case SewerAssetType.Storage:
                        return sField == "Inflows" || sField == "Treatment";
                    case SewerAssetType.Pump:
                    case SewerAssetType.Orifice:
                    case SewerAssetType.Weir:
                    case SewerAssetType.Outlet:
                        break;
                    case SewerAssetType.Conduit:
                        return sField == "XSection";
                    case SewerAssetType.Subcatchment:
                        break;
                    case SewerAssetType.RainGage:
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Is US unit.  No water info.
        /// </summary>
        /// <returns></returns>
        public static bool IsUSUnit()
        {
            // No registration counts as US units. Otherwise the answer rests on enum order: US
            // flow units must sit at or before AFD in the water enum, or at or before MGD in the
            // sewer enum, so reordering those enums changes the result.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return true;

            if (pRegInfo.IsWater())
            {
                FlowUnit nFlowUnit = GetFlowUnit();
                return nFlowUnit <= FlowUnit.AFD;
            }
            else
            {
                SWMMFlowUnit nFlowUnit = GetSWMMFlowUnit();
                return nFlowUnit <= SWMMFlowUnit.MGD;
            }
        }

        /// <summary>
        /// Get model flow unit.
        /// </summary>
        /// <returns></returns>
        public static FlowUnit GetFlowUnit()
        {
            // GPM is returned when the service, model or hydraulic options are missing, so a US
            // unit is reported whenever no water model is loaded.
            FlowUnit nFlowUnit = FlowUnit.GPM;
            if (CyneTra.Application.ModelService.GetInstance() == null) return nFlowUnit;

            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return nFlowUnit;
            if (pModelInfo.OptionHydraulic == null) return nFlowUnit;

            return pModelInfo.OptionHydraulic.FlowUnit;
        }

        /// <summary>
        /// Get model pressure unit.
        /// </summary>
        /// <returns></returns>
        public static PressureUnit GetPressureUnit()
        {
            // PSI is the fallback under the same missing-data cases as GetFlowUnit.
            PressureUnit nUnit = PressureUnit.PSI;
            if (CyneTra.Application.ModelService.GetInstance() == null) return nUnit;

            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return nUnit;
            if (pModelInfo.OptionHydraulic == null) return nUnit;

            return pModelInfo.OptionHydraulic.PressureUnit;
        }

        /// <summary>
        /// Get SWMM flow unit.
        /// </summary>
        /// <returns></returns>
        public static SWMMFlowUnit GetSWMMFlowUnit()
        {
            // CFS is the fallback when the service, sewer model or simulation options are missing.
            SWMMFlowUnit nFlowUnit = SWMMFlowUnit.CFS;
            if (CyneTra.Application.ModelService.GetInstance() == null) return nFlowUnit;

            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return nFlowUnit;
            if (pSWMMModelInfo.OptionSimulation == null) return nFlowUnit;

            return pSWMMModelInfo.OptionSimulation.OptionGeneral.FlowUnit;
        }

        /// <summary>
        /// Get subcatch area using asset geometry.
        /// </summary>
        /// <param name="pGeo"></param>
        /// <param name="bForceAutoLen"></param>
        /// <returns></returns>
        public static double GetSubcatchArea(ArcGIS.Core.Geometry.Geometry pGeo, bool bForceAutoLen = false)
        {
            try
            {
                // 1.0 is returned without measuring when automatic length is off and bForceAutoLen
                // is false. Any exception, including one from a missing registration or geometry,
                // makes the result 0.
                double rArea = 1.0;
                CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                if (!pRegInfo.EditAutoLength && !bForceAutoLen) return rArea;

                // Planar area in the geometry's own units is multiplied by AreaScale, then divided
                // by 43560 for US registrations or by 10000 otherwise, and rounded to two
                // decimals. Example: 87120 with scale 1 and US units gives 2.0; 25000 with scale 1
                // otherwise gives 2.5.
                rArea = GeometryEngine.Instance.Area(pGeo);
                rArea *= pRegInfo.AreaScale;
                if (pRegInfo.DefaultAssetUnitType == AssetUnitType.US) rArea /= 43560.0;
                else rArea /= 10000.0;

                return Math.Round(rArea, 2);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get subcatch area using asset geometry.
        /// </summary>
        /// <param name="bIsUSUnit"></param>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static double GetSubcatchArea(bool bIsUSUnit, ArcGIS.Core.Geometry.Geometry pGeo)
        {
            try
            {
                // This overload ignores the registration's automatic-length switch and AreaScale.
                // The measured area is always used and the unit choice comes from the caller.
                // Example: 15000 with bIsUSUnit false gives 1.5; any exception gives 0.
                double rArea = 1.0;
                rArea = GeometryEngine.Instance.Area(pGeo);
                if (bIsUSUnit) rArea /= 43560.0;
                else rArea /= 10000.0;

                return Math.Round(rArea, 2);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get SWMM link offset.
        /// </summary>
        /// <returns></returns>
        public static LinkOffsets GetSWMMLinkOffset()
        {
            // DEPTH is the fallback when no sewer model or simulation options are loaded.
            LinkOffsets nLinkOffsets = LinkOffsets.DEPTH;
            if (CyneTra.Application.ModelService.GetInstance() == null) return nLinkOffsets;

            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return nLinkOffsets;
            if (pSWMMModelInfo.OptionSimulation == null) return nLinkOffsets;

            return pSWMMModelInfo.OptionSimulation.OptionGeneral.LinkOffsets;
        }

        /// <summary>
        /// Whether it's US units.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static bool IsUSUnit(bool bIsWater)
        {
            // Strict less-than against the first metric unit, LPS for water or CMS for sewer, so
            // US units must come before it in each enum. Unlike IsUSUnit(), this overload ignores
            // the registration and trusts the caller's flag.
            bool bFlag = true;
            if (bIsWater)
            {
                FlowUnit nFlowUnit = GetFlowUnit();
                bFlag = nFlowUnit < FlowUnit.LPS;
            }
            else
            {
                SWMMFlowUnit nFlowUnit = GetSWMMFlowUnit();
                bFlag = nFlowUnit < SWMMFlowUnit.CMS;
            }
            return bFlag;
        }

        /// <summary>
        /// Get active time step.
        /// </summary>
        /// <returns></returns>
        public static int GetActiveTimeStep()
        {
            // The active time step is held by the DocWinData singleton; this method and
            // GetTimeStepCount only forward to it.
            return DocWinData.Instance.GetActiveTimeStep();
        }

        /// <summary>
        /// Get time step count.
        /// </summary>
        /// <returns></returns>
        public static int GetTimeStepCount()
        {
            return DocWinData.Instance.GetTimeStepCount();
        }

        /// <summary>
        /// Get asset geometry.  Assetplacement annotation needs it.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="pAsset"></param>
        /// <returns></returns>
        public static ArcGIS.Core.Geometry.Geometry GetAssetGeometry(bool bIsWater, object pAsset)
        {
            // Nodes become map points from their X and Y; links become polylines from their stored
            // vertex lists through GISTools.GetMapPoints. The concrete class decides the shape,
            // and an unmatched object falls through to null.
            if (bIsWater)
            {
                if (pAsset is CyneTra.Core.Water.Junction)
                {
                    CyneTra.Core.Water.Junction pJunction = (CyneTra.Core.Water.Junction)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                }
                else if (pAsset is CyneTra.Core.Water.Pipe)
                {
                    CyneTra.Core.Water.Pipe pPipe = (CyneTra.Core.Water.Pipe)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                }
                else if (pAsset is CyneTra.Core.Water.Tank)
                {
                    CyneTra.Core.Water.Tank pTank = (CyneTra.Core.Water.Tank)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pTank.X, pTank.Y);
                }
                else if (pAsset is CyneTra.Core.Water.Reservoir)
                {
                    CyneTra.Core.Water.Reservoir pReservoir = (CyneTra.Core.Water.Reservoir)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pReservoir.X, pReservoir.Y);
                }
                else if (pAsset is CyneTra.Core.Water.Pump)
                {
                    CyneTra.Core.Water.Pump pPump = (CyneTra.Core.Water.Pump)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPump.Points));
                }
                else if (pAsset is CyneTra.Core.Water.Valve)
                {
                    CyneTra.Core.Water.Valve pValve = (CyneTra.Core.Water.Valve)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pValve.Points));
                }
            }
            else
            {
                // The sewer branch covers junctions, outfalls, dividers, storages and the five
                // link classes; subcatchments, rain gages and any other object return null.
                if (pAsset is CyneTra.Core.SWMM.Junction)
                {
                    CyneTra.Core.SWMM.Junction pJunction = (CyneTra.Core.SWMM.Junction)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                }
                else if (pAsset is CyneTra.Core.SWMM.Conduit)
                {
                    CyneTra.Core.SWMM.Conduit pConduit = (CyneTra.Core.SWMM.Conduit)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pConduit.Points));
                }
                else if (pAsset is CyneTra.Core.SWMM.Outfall)
                {
                    CyneTra.Core.SWMM.Outfall pOutfall = (CyneTra.Core.SWMM.Outfall)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pOutfall.X, pOutfall.Y);
                }
                else if (pAsset is CyneTra.Core.SWMM.Divider)
                {
                    CyneTra.Core.SWMM.Divider pDivider = (CyneTra.Core.SWMM.Divider)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pDivider.X, pDivider.Y);
                }
                else if (pAsset is CyneTra.Core.SWMM.Storage)
                {
                    CyneTra.Core.SWMM.Storage pStorage = (CyneTra.Core.SWMM.Storage)pAsset;
                    return MapPointBuilderEx.CreateMapPoint(pStorage.X, pStorage.Y);
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = (CyneTra.Core.SWMM.Pump)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPump.Points));
                }
                else if (pAsset is CyneTra.Core.SWMM.Orifice)
                {
                    CyneTra.Core.SWMM.Orifice pOrifice = (CyneTra.Core.SWMM.Orifice)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pOrifice.Points));
                }
                else if (pAsset is CyneTra.Core.SWMM.Weir)
                {
                    CyneTra.Core.SWMM.Weir pWeir = (CyneTra.Core.SWMM.Weir)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pWeir.Points));
                }
                else if (pAsset is CyneTra.Core.SWMM.Outlet)
                {
                    CyneTra.Core.SWMM.Outlet pOutlet = (CyneTra.Core.SWMM.Outlet)pAsset;
                    return PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pOutlet.Points));
                }
            }
            return null;
        }

        /// <summary>
        /// Get property info
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public static System.Reflection.PropertyInfo[] GetPropertyInfo(bool bIsWater, int nAssetType)
        {
            // Reflection runs on a throwaway default instance, so the result is the public
            // property list of that asset class; an unknown type gives null.
            object pObj = GetNewAssetObject(bIsWater, nAssetType);
            if (pObj == null) return null;

            return pObj.GetType().GetProperties();
        }

        /// <summary>
        /// Get asset type using asset object.
        /// </summary>
        /// <param name="pObj"></param>
        /// <returns></returns>
        public static int GetAssetType(object pObj)
        {
            // -1 is returned for null or unmatched objects. Sewer classes are tested only when the
            // object implements IAsset, and water classes only when it does not.
            int nAssetType = -1;
            if (pObj == null) return nAssetType;

            if (pObj is IAsset)
            {
                if (pObj is CyneTra.Core.SWMM.Junction)
                {
                    nAssetType = (int)SewerAssetType.Junction;
                }
                else if (pObj is CyneTra.Core.SWMM.Outfall)
                {
                    nAssetType = (int)SewerAssetType.Outfall;
                }
                else if (pObj is CyneTra.Core.SWMM.Divider)
                {
                    nAssetType = (int)SewerAssetType.Divider;
                }
                else if (pObj is CyneTra.Core.SWMM.Storage)
                {
                    nAssetType = (int)SewerAssetType.Storage;
                }
                else if (pObj is CyneTra.Core.SWMM.Conduit)
                {
                    nAssetType = (int)SewerAssetType.Conduit;
                }
                else if (pObj is CyneTra.Core.SWMM.Pump)
                {
                    nAssetType = (int)SewerAssetType.Pump;
                }
                else if (pObj is CyneTra.Core.SWMM.Orifice)
                {
                    nAssetType = (int)SewerAssetType.Orifice;
                }
                else if (pObj is CyneTra.Core.SWMM.Weir)
                {
                    nAssetType = (int)SewerAssetType.Weir;
                }
                else if (pObj is CyneTra.Core.SWMM.Outlet)
                {
                    nAssetType = (int)SewerAssetType.Outlet;
                }
                else if (pObj is CyneTra.Core.SWMM.Subcatchment)
                {
                    nAssetType = (int)SewerAssetType.Subcatchment;
                }
                else if (pObj is CyneTra.Core.SWMM.Raingage)
                {
                    nAssetType = (int)SewerAssetType.RainGage;
                }
            }
            else
            {
                if (pObj is CyneTra.Core.Water.Junction)
                {
                    nAssetType = (int)WaterAssetType.Junction;
                }
                else if (pObj is CyneTra.Core.Water.Tank)
                {
                    nAssetType = (int)WaterAssetType.Tank;
                }
                else if (pObj is CyneTra.Core.Water.Reservoir)
                {
                    nAssetType = (int)WaterAssetType.Reservoir;
                }
                else if (pObj is CyneTra.Core.Water.Pump)
                {
                    nAssetType = (int)WaterAssetType.Pump;
                }
                else if (pObj is CyneTra.Core.Water.Valve)
                {
                    nAssetType = (int)WaterAssetType.Valve;
                }
                else if (pObj is CyneTra.Core.Water.Pipe)
                {
                    nAssetType = (int)WaterAssetType.Pipe;
                }

            }

            return nAssetType;
        }

        /// <summary>
        /// Returns a default-constructed, unattached asset of the requested type, used by the
        /// property helpers to read class metadata; an int outside the chosen enum returns null.
        /// </summary>
        public static object GetNewAssetObject(bool bIsWater, int nAssetType)
        {
            object pAsset = null;
            if (bIsWater)
            {
                WaterAssetType nType = (WaterAssetType)nAssetType;
                switch (nType)
                {
                    case WaterAssetType.Junction:
                        pAsset = new CyneTra.Core.Water.Junction();
                        break;
                    case WaterAssetType.Tank:
                        pAsset = new CyneTra.Core.Water.Tank();
                        break;
                    case WaterAssetType.Reservoir:
                        pAsset = new CyneTra.Core.Water.Reservoir();
                        break;
                    case WaterAssetType.Pump:
                        pAsset = new CyneTra.Core.Water.Pump();
                        break;
                    case WaterAssetType.Valve:
                        pAsset = new CyneTra.Core.Water.Valve();
                        break;
                    case WaterAssetType.Pipe:
                        pAsset = new CyneTra.Core.Water.Pipe();
                        break;
                }
            }
            else
            {
                SewerAssetType nType = (SewerAssetType)nAssetType;
                switch (nType)
                {
                    case SewerAssetType.Junction:
                        pAsset = new CyneTra.Core.SWMM.Junction();
                        break;
                    case SewerAssetType.Outfall:
                        pAsset = new CyneTra.Core.SWMM.Outfall();
                        break;
                    case SewerAssetType.Divider:
                        pAsset = new CyneTra.Core.SWMM.Divider();
                        break;
                    case SewerAssetType.Storage:
                        pAsset = new CyneTra.Core.SWMM.Storage();
                        break;
                    case SewerAssetType.Pump:
                        pAsset = new CyneTra.Core.SWMM.Pump();
                        break;
                    case SewerAssetType.Orifice:
                        pAsset = new CyneTra.Core.SWMM.Orifice();
                        break;
                    case SewerAssetType.Weir:
                        pAsset = new CyneTra.Core.SWMM.Weir();
                        break;
                    case SewerAssetType.Outlet:
                        pAsset = new CyneTra.Core.SWMM.Outlet();
                        break;
                    case SewerAssetType.Conduit:
                        pAsset = new CyneTra.Core.SWMM.Conduit();
                        break;
                    case SewerAssetType.Subcatchment:
                        pAsset = new CyneTra.Core.SWMM.Subcatchment();
                        break;
                    case SewerAssetType.RainGage:
                        pAsset = new CyneTra.Core.SWMM.Raingage();
                        break;
                }
            }

            return pAsset;
        }

        /// <summary>
        /// Get properties
        /// </summary>
        /// <param name="pObj"></param>
        /// <param name="SkipReadOnly"></param>
        /// <returns></returns>
        public static System.Reflection.PropertyInfo[] GetPropertyInfos(object pObj, bool SkipReadOnly = false)
        {
            System.Reflection.PropertyInfo[] pInfo = null;
            if (pObj != null)
            {
                // When SkipReadOnly is set, properties marked ReadOnly(true) or Browsable(false)
                // are dropped, leaving the writable, visible ones; otherwise the full list is
                // returned.
                pInfo = pObj.GetType().GetProperties();
                int nCount = pInfo.Length;
                if (SkipReadOnly && nCount > 0)
                {
                    var list = pInfo.ToList();
                    // Walks backwards so each RemoveAt on the copied list hits the same index as
                    // in pInfo; removing from the front would shift later entries and drop the
                    // wrong properties.
                    for (int i = nCount - 1; i >= 0; i--)
                    {
                        var item = pInfo[i];
                        var readonlyAttriutes = item.GetCustomAttributes<System.ComponentModel.ReadOnlyAttribute>();
                        // Contains relies on attribute equality, which compares the flag value, so
                        // any ReadOnly(true) instance matches ReadOnlyAttribute.Yes.
                        if (readonlyAttriutes.Contains(System.ComponentModel.ReadOnlyAttribute.Yes))
                        {
                            list.RemoveAt(i);
                        }
                        else
                        {
                            var browsableAttriutes = item.GetCustomAttributes<System.ComponentModel.BrowsableAttribute>();
                            // The Browsable check runs only for properties that were not already
                            // removed as read-only, so no index is removed twice.
                            if (browsableAttriutes.Contains(System.ComponentModel.BrowsableAttribute.No))
                            {
                                list.RemoveAt(i);
                            }
                        }
                    }
                    pInfo = list.ToArray();
                }
            }
            return pInfo;
        }

        /// <summary>
        /// Get property info
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="nAssetType"></param>
        /// <param name="SkipReadOnly"></param>
        /// <returns></returns>
        public static System.Reflection.PropertyInfo[] GetPropertyInfos(bool bIsWater, int nAssetType, bool SkipReadOnly = false)
        {
            // A null asset from GetNewAssetObject passes through and makes the result null.
            object pObj = GetNewAssetObject(bIsWater, nAssetType);
            return GetPropertyInfos(pObj, SkipReadOnly);
        }

        /// <summary>
        /// Set asset from/to id.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="pAsset"></param>
        /// <param name="sFromID"></param>
        /// <param name="sToID"></param>
        /// <returns></returns>
        public static bool SetAssetFromToID(bool bIsWater, object pAsset, string sFromID, string sToID)
        {
            // Water links are set through the shared ILink interface; sewer links are matched by
            // concrete class. False means null or an object that is not a link, and then nothing
            // is changed. IDs are stored as given, without trimming or checking that the nodes
            // exist.
            if (pAsset == null) return false;

            if (bIsWater)
            {
                if (!(pAsset is CyneTra.Core.Common.ILink)) return false;
                var pLink = (CyneTra.Core.Common.ILink)pAsset;
                pLink.FromNodeId = sFromID;
                pLink.ToNodeId = sToID;
            }
            else
            {
                if (pAsset is CyneTra.Core.SWMM.Conduit)
                {
                    CyneTra.Core.SWMM.Conduit pConduit = ((CyneTra.Core.SWMM.Conduit)pAsset);
                    pConduit.FromNodeId = sFromID;
                    pConduit.ToNodeId = sToID;
                }
                else if (pAsset is CyneTra.Core.SWMM.Orifice)
                {
                    CyneTra.Core.SWMM.Orifice pOrifice = ((CyneTra.Core.SWMM.Orifice)pAsset);
                    pOrifice.FromNodeId = sFromID;
                    pOrifice.ToNodeId = sToID;
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = ((CyneTra.Core.SWMM.Pump)pAsset);
                    pPump.FromNodeId = sFromID;
                    pPump.ToNodeId = sToID;
                }
                else if (pAsset is CyneTra.Core.SWMM.Weir)
                {
                    CyneTra.Core.SWMM.Weir pWeir = ((CyneTra.Core.SWMM.Weir)pAsset);
                    pWeir.FromNodeId = sFromID;
                    pWeir.ToNodeId = sToID;
                }
                else if (pAsset is CyneTra.Core.SWMM.Outlet)
                {
                    CyneTra.Core.SWMM.Outlet pOutlet = ((CyneTra.Core.SWMM.Outlet)pAsset);
                    pOutlet.FromNodeId = sFromID;
                    pOutlet.ToNodeId = sToID;
                }
                else return false;
            }
            return true;
        }       

        /// <summary>
        /// Get asset from/to id.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="pAsset"></param>
        /// <param name="sFromID"></param>
        /// <param name="sToID"></param>
        /// <returns></returns>
        public static bool GetAssetFromToID(bool bIsWater, object pAsset, ref string sFromID, ref string sToID)
        {
            // The ref outputs are left untouched whenever false is returned. On success both IDs
            // are trimmed of surrounding whitespace, and a null ID stays null.
            if (pAsset == null) return false;

            if (bIsWater)
            {
                if (!(pAsset is CyneTra.Core.Common.ILink)) return false;
                var pLink = (CyneTra.Core.Common.ILink)pAsset;
                sFromID = pLink.FromNodeId;
                sToID = pLink.ToNodeId;
            }
            else
            {
                if (pAsset is CyneTra.Core.SWMM.Conduit)
                {
                    CyneTra.Core.SWMM.Conduit pConduit = ((CyneTra.Core.SWMM.Conduit)pAsset);
                    sFromID = pConduit.FromNodeId;
                    sToID = pConduit.ToNodeId;
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = ((CyneTra.Core.SWMM.Pump)pAsset);
                    sFromID = pPump.FromNodeId;
                    sToID = pPump.ToNodeId;
                }
                else if (pAsset is CyneTra.Core.SWMM.Orifice)
                {
                    CyneTra.Core.SWMM.Orifice pOrifice = ((CyneTra.Core.SWMM.Orifice)pAsset);
                    sFromID = pOrifice.FromNodeId;
                    sToID = pOrifice.ToNodeId;
                }
                else if (pAsset is CyneTra.Core.SWMM.Weir)
                {
                    CyneTra.Core.SWMM.Weir pWeir = ((CyneTra.Core.SWMM.Weir)pAsset);
                    sFromID = pWeir.FromNodeId;
                    sToID = pWeir.ToNodeId;
                }
                else if (pAsset is CyneTra.Core.SWMM.Outlet)
                {
                    CyneTra.Core.SWMM.Outlet pOutlet = ((CyneTra.Core.SWMM.Outlet)pAsset);
                    sFromID = pOutlet.FromNodeId;
                    sToID = pOutlet.ToNodeId;
                }
                else return false;
            }

            if (sFromID != null) sFromID = sFromID.Trim();
            if (sToID != null) sToID = sToID.Trim();

            return true;
        }

        /// <summary>
        /// Get node edge connection dictionary.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static Dictionary<string, int> GetNodeEdgeDictionary(bool bIsWater)
        {
            // Counts link ends per node ID: each link adds one to its start node and one to its
            // end node. Example: P1 A→B and P2 B→C give A 1, B 2, C 1. A link whose two ends are
            // the same node adds two to it.
            var dict = new Dictionary<string, int>();

            if (bIsWater)
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                // Null here means the requested model is not loaded, while an empty dictionary
                // means it has no links; empty endpoints are skipped and nodes without links never
                // appear.
                if (pModelInfo == null) return null;

                #region Pipes
                if (pModelInfo.Pipes != null)
                {
                    foreach (var item in pModelInfo.Pipes)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Pumps
                if (pModelInfo.Pumps != null)
                {
                    foreach (var item in pModelInfo.Pumps)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Valves
                if (pModelInfo.Valves != null)
                {
                    foreach (var item in pModelInfo.Valves)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion
            }
            else
            {
                // The sewer count covers conduits, pumps, orifices, weirs and outlets;
                // subcatchment outlets are not links and add nothing.
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return null;

                #region Conduit
                if (pSWMMModelInfo.Conduits != null)
                {
                    foreach (var item in pSWMMModelInfo.Conduits)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Pumps
                if (pSWMMModelInfo.Pumps != null)
                {
                    foreach (var item in pSWMMModelInfo.Pumps)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Orifice
                if (pSWMMModelInfo.Orifices != null)
                {
                    foreach (var item in pSWMMModelInfo.Orifices)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Weir
                if (pSWMMModelInfo.Weirs != null)
                {
                    foreach (var item in pSWMMModelInfo.Weirs)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion

                #region Outlet
                if (pSWMMModelInfo.Outlets != null)
                {
                    foreach (var item in pSWMMModelInfo.Outlets)
                    {
                        if (!string.IsNullOrEmpty(item.FromNodeId))
                        {
                            if (dict.ContainsKey(item.FromNodeId)) dict[item.FromNodeId]++;
                            else dict.Add(item.FromNodeId, 1);
                        }

                        if (!string.IsNullOrEmpty(item.ToNodeId))
                        {
                            if (dict.ContainsKey(item.ToNodeId)) dict[item.ToNodeId]++;
                            else dict.Add(item.ToNodeId, 1);
                        }
                    }
                }
                #endregion
            }

            return dict;
        }

        /// <summary>
        /// Get junction list more than 2 connected.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static List<string> GetMoreThan2ConnectJunctionList(bool bIsWater)
        {
            List<string> ssIDList = new List<string>();
            // A missing model gives an empty list here, not null, because a null dictionary is
            // simply skipped.
            var pDict = GetNodeEdgeDictionary(bIsWater);
            if (pDict != null)
            {
                foreach (var pair in pDict)
                {
                    // Degree three or more, such as a node where three pipes meet. Any node type
                    // qualifies, not only junctions, and list order follows the dictionary's
                    // enumeration order.
                    if (pair.Value < 3) continue;
                    ssIDList.Add(pair.Key);
                }
            }
            return ssIDList;
        }

        /// <summary>
        /// Get dead end node list.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static List<string> GetDeadEndNodeList(bool bIsWater)
        {
            List<string> ssIDList = new List<string>();
            var pDict = GetNodeEdgeDictionary(bIsWater);
            if (pDict != null)
            {
                foreach (var pair in pDict)
                {
                    // Exactly one connected link end counts as a dead end; nodes with no links are
                    // absent from the dictionary and never listed.
                    if (pair.Value != 1) continue;
                    ssIDList.Add(pair.Key);
                }
            }

            return ssIDList;
        }

        /// <summary>
        /// Get dead end pipe list.
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public static List<string> GetDeadEndPipeList(bool bIsWater)
        {
            List<string> deadEndNodeList = GetDeadEndNodeList(bIsWater);
            // No dead-end nodes returns null rather than an empty list, so callers must check for
            // both.
            if (deadEndNodeList == null || deadEndNodeList.Count < 1) return null;

            HashSet<string> pSet = new HashSet<string>(deadEndNodeList);

            List<string> ssIDList = new List<string>();

            // Only pipes (water) or conduits (sewer) are scanned, so pumps, valves and other links
            // at a dead end are left out.
            if (bIsWater)
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Pipes == null) return null;
                foreach (var item in pModelInfo.Pipes)
                {
                    // A link is listed when either end is a dead-end node. Example: dead ends {A,
                    // D}, pipes P1 A→B, P2 B→C, P3 C→D give [P1, P3].
                    if (pSet.Contains(item.FromNodeId) || pSet.Contains(item.ToNodeId)) ssIDList.Add(item.AssetId);
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null || pSWMMModelInfo.Conduits == null) return null;
                foreach (var item in pSWMMModelInfo.Conduits)
                {
                    if (pSet.Contains(item.FromNodeId) || pSet.Contains(item.ToNodeId)) ssIDList.Add(item.AssetId);
                }
            }

            return ssIDList;
        }

        /// <summary>
        /// Whether ID is valid.
        /// </summary>
        /// <param name="sID"></param>
        /// <returns></returns>
        public static bool AssetIDValid(string sID)
        {
            // A valid ID has 1 to 31 characters, with no space and no semicolon; other whitespace
            // such as tabs is not tested. Example: "J-101" passes, while "J 101" and a
            // 32-character ID fail.
            if (string.IsNullOrEmpty(sID)) return false;
            if (sID.Length > 31) return false;
            if (sID.IndexOf(" ") >= 0) return false;
            if (sID.IndexOf(";") >= 0) return false;
            return true;
        }

        /// <summary>
        /// Whether ID is duplicated.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="sID"></param>
        /// <returns></returns>
        public static bool IsAssetIDDuplicated(int nAssetType, string sID)
        {
            // Duplicates are sought within one ID space only: water nodes across junctions, tanks
            // and reservoirs, or water links across pipes, pumps and valves. A missing
            // registration or model returns false, which reads as not duplicated.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (pRegInfo.IsWater())
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                if (pRegInfo.IsNode(nAssetType, false))
                {
                    if (pModelInfo.Junctions.Exists(p => p.AssetId == sID)
                    || pModelInfo.Tanks.Exists(p => p.AssetId == sID)
                    || pModelInfo.Reservoirs.Exists(p => p.AssetId == sID)) return true;
                }
                else
                {
                    if (pModelInfo.Pipes.Exists(p => p.AssetId == sID)
                    || pModelInfo.Pumps.Exists(p => p.AssetId == sID)
                    || pModelInfo.Valves.Exists(p => p.AssetId == sID)) return true;
                }
            }
            else
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                // Sewer subcatchments share the node ID space, so a subcatchment may not reuse a
                // junction, storage, outfall or divider ID, and the reverse also holds.
                if (pRegInfo.IsNode(nAssetType, false) || nAssetType == (int)SewerAssetType.Subcatchment)
                {
                    if (pModelInfo.Junctions.Exists(p => p.AssetId == sID)
                    || pModelInfo.Subcatchments.Exists(p => p.AssetId == sID)
                    || pModelInfo.Storages.Exists(p => p.AssetId == sID)
                    || pModelInfo.Outfalls.Exists(p => p.AssetId == sID)
                    || pModelInfo.Dividers.Exists(p => p.AssetId == sID)) return true;
                }
                else
                {
                    if (pModelInfo.Conduits.Exists(p => p.AssetId == sID)
                    || pModelInfo.Pumps.Exists(p => p.AssetId == sID)
                    || pModelInfo.Orifices.Exists(p => p.AssetId == sID)
                    || pModelInfo.Weirs.Exists(p => p.AssetId == sID)
                    || pModelInfo.Outlets.Exists(p => p.AssetId == sID)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same duplicate test, but the caller decides node or link; in the sewer model the node
        /// side also covers subcatchments.
        /// </summary>
        public static bool IsAssetIDDuplicated(bool bIsNode, string sID)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (pRegInfo.IsWater())
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                if (bIsNode)
                {
                    if (pModelInfo.Junctions.Exists(p => p.AssetId == sID)
                    || pModelInfo.Tanks.Exists(p => p.AssetId == sID)
                    || pModelInfo.Reservoirs.Exists(p => p.AssetId == sID)) return true;
                }
                else
                {
                    if (pModelInfo.Pipes.Exists(p => p.AssetId == sID)
                    || pModelInfo.Pumps.Exists(p => p.AssetId == sID)
                    || pModelInfo.Valves.Exists(p => p.AssetId == sID)) return true;
                }
            }
            else
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                if (bIsNode)
                {
                    if (pModelInfo.Junctions.Exists(p => p.AssetId == sID)
                    || pModelInfo.Subcatchments.Exists(p => p.AssetId == sID)
                    || pModelInfo.Storages.Exists(p => p.AssetId == sID)
                    || pModelInfo.Outfalls.Exists(p => p.AssetId == sID)
                    || pModelInfo.Dividers.Exists(p => p.AssetId == sID)) return true;
                }
                else
                {
                    if (pModelInfo.Conduits.Exists(p => p.AssetId == sID)
                    || pModelInfo.Pumps.Exists(p => p.AssetId == sID)
                    || pModelInfo.Orifices.Exists(p => p.AssetId == sID)
                    || pModelInfo.Weirs.Exists(p => p.AssetId == sID)
                    || pModelInfo.Outlets.Exists(p => p.AssetId == sID)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Conver SWMM link offset.
        /// </summary>
        /// <param name="bElevation"></param>
        public static void ConvertSWMMLinkOffsets(bool bElevation)
        {
            // Converts sewer link offsets in place between depth values and elevations, using each
            // end node's invert elevation: true adds the invert, false subtracts it. The
            // LinkOffsets option is not changed here, and running the same direction twice shifts
            // the offsets twice.
            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
            {
                foreach (var pConduit in pModelInfo.Conduits)
                {
                    string sFromNodeID = pConduit.FromNodeId;
                    string sToNodeID = pConduit.ToNodeId;

                    double rFromElev = 0, rToElev = 0;
                    // A missing node ID leaves its elevation at 0, so the offset at that end is
                    // unchanged.
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNodeID);
                    }

                    if (!string.IsNullOrEmpty(sToNodeID))
                    {
                        rToElev = pModelInfo.GetNodeInvertElevation(sToNodeID);
                    }

                    if (bElevation)
                    {
                        // Example: from-node invert 95.0 and inlet offset 2.5 give 97.5 when
                        // converting to elevations; converting back gives 97.5 − 95.0 = 2.5.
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

            // Orifices carry a single Offset, shifted by the from node's invert only.
            if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
            {
                foreach (var pOrifice in pModelInfo.Orifices)
                {
                    string sFromNodeID = pOrifice.FromNodeId;
                    string sToNodeID = pOrifice.ToNodeId;

                    double rFromElev = 0, rToElev = 0;
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNodeID);
                    }

                    if (bElevation)
                    {
                        pOrifice.Offset = rFromElev + pOrifice.Offset;
                    }
                    else
                    {
                        pOrifice.Offset = pOrifice.Offset - rFromElev;
                    }
                }
            }

            // Weirs likewise shift their single Offset by the from node's invert.
            if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
            {
                foreach (var pWeir in pModelInfo.Weirs)
                {
                    string sFromNodeID = pWeir.FromNodeId;
                    string sToNodeID = pWeir.ToNodeId;

                    double rFromElev = 0, rToElev = 0;
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNodeID);
                    }

                    if (bElevation)
                    {
                        pWeir.Offset = rFromElev + pWeir.Offset;
                    }
                    else
                    {
                        pWeir.Offset = pWeir.Offset - rFromElev;
                    }
                }
            }

            // Outlets follow the same from-node-only rule as orifices and weirs.
            if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
            {
                foreach (var pOutlet in pModelInfo.Outlets)
                {
                    string sFromNodeID = pOutlet.FromNodeId;
                    string sToNodeID = pOutlet.ToNodeId;

                    double rFromElev = 0, rToElev = 0;
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        rFromElev = pModelInfo.GetNodeInvertElevation(sFromNodeID);
                    }

                    if (bElevation)
                    {
                        pOutlet.Offset = rFromElev + pOutlet.Offset;
                    }
                    else
                    {
                        pOutlet.Offset = pOutlet.Offset - rFromElev;
                    }
                }
            }
           
        }

        /// <summary>
        /// Flag inactive assets based on query set.
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pScenarioInfo"></param>
        public static async void FilterModelData(CyneTra.Core.Water.WaterModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            // Sets every water link and node Active or inactive from the scenario's saved query.
            // Nothing changes when the model has no pipes, no scenario is found, the scenario does
            // not apply a query, the query set is missing, or the query yields no link IDs.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return;

            #region basic scenario input and query validation

            // With no scenario passed in, the active scenario from AssetService is used.
            if (pScenarioInfo == null) pScenarioInfo = CyneTra.Application.AssetService.GetInstance().GetActiveScenarioInfo();
            if (pScenarioInfo == null) return;

            if (!pScenarioInfo.ApplyQuery || string.IsNullOrEmpty(pScenarioInfo.QueryID)) return;

            QuerySetInfo pQuerySetInfo = CyneTra.Application.AssetService.GetInstance().GetQuerySetInfo(pScenarioInfo.QueryID);
            if (pQuerySetInfo == null) return;

            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            #endregion

            // The method is async void, so control returns to the caller at this await and the
            // flags are written later; code that reads Active right after the call may still see
            // the old values.
            HashSet<string> pLinkIDSet = await AssetModule.GetQuerySetLinkIDSet(pQuerySetInfo);
            if (pLinkIDSet == null || pLinkIDSet.Count < 1) return;

            HashSet<string> pNodeIDSet = new HashSet<string>();
            #region link
            if (pModelInfo.Pipes != null)
            {
                foreach (var item in pModelInfo.Pipes)
                {
                    // Each link is first set inactive and re-activated only when its AssetId is in
                    // the query set; the end node IDs of kept links are collected for the node
                    // pass below. Links with an empty AssetId stay inactive.
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (var item in pModelInfo.Pumps)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Valves != null)
            {
                foreach (var item in pModelInfo.Valves)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            #endregion

            #region include control opposite end        

            // With control links included, any pump or valve touching a collected node is switched
            // on and its far end added, overriding the query for those links. The pass runs once:
            // pumps before valves. Example: pipe P1 A→B kept; pump U1 B→C turns on and adds C;
            // valve V1 C→D then turns on and adds D.
            if (pScenarioInfo.QueryIncludeControlLink)
            {
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    pModelInfo.Pumps.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }

                if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                {
                    pModelInfo.Valves.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
            }

            #endregion

            #region Node
            // Nodes end up Active only when some kept or control link ends at them; every other
            // node becomes inactive.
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

            #endregion
        }

        /// <summary>
        /// Flag inactive assets based on query set.
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pScenarioInfo"></param>
        public static async void FilterModelData(CyneTra.Core.SWMM.SWMMModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            // Same filtering for the sewer model, with conduits taking the place of pipes and an
            // early exit when there are no conduits.
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return;

            #region basic scenario input and query validation

            if (pScenarioInfo == null) pScenarioInfo = CyneTra.Application.AssetService.GetInstance().GetActiveScenarioInfo();
            if (pScenarioInfo == null) return;

            if (!pScenarioInfo.ApplyQuery || string.IsNullOrEmpty(pScenarioInfo.QueryID)) return;

            QuerySetInfo pQuerySetInfo = CyneTra.Application.AssetService.GetInstance().GetQuerySetInfo(pScenarioInfo.QueryID);
            if (pQuerySetInfo == null) return;

            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            #endregion

            HashSet<string> pLinkIDSet = await AssetModule.GetQuerySetLinkIDSet(pQuerySetInfo);
            if (pLinkIDSet == null || pLinkIDSet.Count < 1) return;

            HashSet<string> pNodeIDSet = new HashSet<string>();
            #region link
            if (pModelInfo.Conduits != null)
            {
                foreach (var item in pModelInfo.Conduits)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (var item in pModelInfo.Pumps)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Orifices != null)
            {
                foreach (var item in pModelInfo.Orifices)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Weirs != null)
            {
                foreach (var item in pModelInfo.Weirs)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            if (pModelInfo.Outlets != null)
            {
                foreach (var item in pModelInfo.Outlets)
                {
                    item.Active = false;
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    if (!pLinkIDSet.Contains(item.AssetId)) continue;
                    if (!pNodeIDSet.Contains(item.FromNodeId)) pNodeIDSet.Add(item.FromNodeId);
                    if (!pNodeIDSet.Contains(item.ToNodeId)) pNodeIDSet.Add(item.ToNodeId);
                    item.Active = true;
                }
            }

            #endregion

            #region include control opposite end        

            // Sewer control links are pumps, orifices, weirs and outlets, taken in that order in
            // one pass; conduits are not added this way.
            if (pScenarioInfo.QueryIncludeControlLink)
            {
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    pModelInfo.Pumps.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }

                if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                {
                    pModelInfo.Orifices.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }

                if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                {
                    pModelInfo.Weirs.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }

                if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                {
                    pModelInfo.Outlets.ForEach(o =>
                    {
                        bool bFromExisting = pNodeIDSet.Contains(o.FromNodeId);
                        bool bToExisting = pNodeIDSet.Contains(o.ToNodeId);
                        o.Active = bFromExisting | bToExisting;
                        if (o.Active)
                        {
                            if (!bFromExisting) pNodeIDSet.Add(o.FromNodeId);
                            if (!bToExisting) pNodeIDSet.Add(o.ToNodeId);
                        }
                    });
                }
            }

            #endregion

            #region Node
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

            if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
            {
                // Subcatchments are not links, so each one follows the node named by its Outlet:
                // it stays active only when that node was kept.
                pModelInfo.Subcatchments.ForEach(o => o.Active = pNodeIDSet.Contains(o.Outlet));
            }

            #endregion
        }

        /// <summary>
        /// Get model feild-value pairs.
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="nAssetType"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetModelFieldValuePairs(CyneTra.Core.Water.WaterModelInfo pModelInfo,
            WaterAssetType nAssetType, string sField)
        {
            // Builds an AssetId-to-value map for one field over all assets of a type, through the
            // GetTwinListFieldValuePairs extension. An empty list or an unlisted type gives null,
            // so null does not mean the field name is unknown.
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        return pModelInfo.Junctions.GetTwinListFieldValuePairs("AssetId",sField);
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
        /// Get model feild-value pairs.
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="nAssetType"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetModelFieldValuePairs(CyneTra.Core.SWMM.SWMMModelInfo pModelInfo,
            SewerAssetType nAssetType, string sField)
        {
            // Sewer version of the same dispatch, covering every sewer asset list including
            // subcatchments and rain gages.
            switch (nAssetType)
            {
                case SewerAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        return pModelInfo.Junctions.GetTwinListFieldValuePairs("AssetId", sField);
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
                case SewerAssetType.RainGage:
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                    {
                        return pModelInfo.Raingages.GetTwinListFieldValuePairs("AssetId", sField);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Load run options.
        /// </summary>
        public static void LoadRunOptions()
        {
            // Asks for a JSON file and loads it into the current model as its run-options
            // alternative. Cancelling, an empty file name or a missing registration ends the call
            // without a message.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            OpenFileDialog ofg = new OpenFileDialog();
            ofg.Filter = "Run Options files (*.json)|*.json|All files (*.*)|*.*";
            ofg.FilterIndex = 1;
            ofg.RestoreDirectory = true;

            if (ofg.ShowDialog() != DialogResult.OK) return;

            string sFile = ofg.FileName;
            if (string.IsNullOrEmpty(sFile)) return;

            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Narrative);
                    return;
                }

                // Only a successful read reports the file and refreshes the open property window,
                // so it shows the loaded options; a failed read shows nothing here.
                if (pModelInfo.ReadAlternative(WaterAlternativeType.RunOptions, sFile))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Run Options have been loaded from " + sFile + ".", MessageCategory.Narrative);

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Narrative);
                    return;
                }

                if (pModelInfo.ReadAlternative(SewerAlternativeType.RunOptions, sFile))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Run Options have been loaded from " + sFile + ".", MessageCategory.Narrative);

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                }
            }
        }

        /// <summary>
        /// Get selected asset ids
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<HashSet<string>> GetLinkSelectionIDSet()
        {
            // Link types are walked by enum value, from Pump to Pipe for water or Pump to Conduit
            // for sewer, so every link type must sit between those bounds in its enum. Null comes
            // back only without a registration; otherwise the result is a set, possibly empty.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            int nStartType = pRegInfo.IsWater() ? (int)WaterAssetType.Pump : (int)SewerAssetType.Pump;
            int nEndType = pRegInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Conduit;

            HashSet<string> pSelectionIDSet = new HashSet<string>();
            for (int i = nStartType; i <= nEndType; i++)
            {
                // Each type's selection is awaited in turn, one layer at a time, and IDs that
                // repeat across layers collapse into one entry.
                var pIDSet = await ModelWrapper.GetSelectionIDSetAsync(i);
                if (pIDSet != null && pIDSet.Count > 0)
                    pSelectionIDSet.UnionWith(pIDSet);
            }

            return pSelectionIDSet;
        }

        /// <summary>
        /// Get selected asset ids
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<HashSet<string>> GetSelectionIDSetAsync(int nAssetType)
        {            
            // Null, not an empty set, when the layer or ID field is missing or the layer has no
            // selection.
            HashSet<string> pSelectionIDSet= null;

            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            string sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                List<string> pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                {
                    pSelectionIDSet = new HashSet<string>(pSelectionFilter);
                }
            }

            return pSelectionIDSet;
        }

        /// <summary>
        /// Get selected assetid list.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<string>> GetSelectionIDListAsync(int nAssetType)
        {
            // Null when the layer or ID field is missing; otherwise whatever list LayerWrapper
            // returns for the selection is passed through unchanged.
            List<string> pSelectionFilter = null;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            string sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }

            return pSelectionFilter;
        }

        /// <summary>
        /// Get selected assetid list.
        /// </summary>
        /// <param name="bIsNode"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<string>> GetSelectionIDListAsync(bool bIsNode)
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Starts as an empty list, so the result is empty rather than null when nothing
            // matching is selected.
            List<string> pSelectionFilter = new List<string>();
            if (pRegInfo.IsWater())
            {
                // The selection is walked over the numeric enum range from Junction to Pipe. Each
                // type is kept or skipped by whether it is a node, so the enum order must keep all
                // wanted types inside this range.
                for (int i = (int)WaterAssetType.Junction; i <= (int)WaterAssetType.Pipe; i++)
                {
                    if (pRegInfo.IsNode(i, false) != bIsNode) continue;

                    var pList= await ModelWrapper.GetSelectionIDListAsync(i);
                    if (pList != null && pList.Count > 0)
                    {
                        pSelectionFilter.AddRange(pList);
                    }
                }
            }
            else
            {
                // The sewer walk runs from Junction through Conduit, keeping each type whose
                // IsNode answer equals bIsNode, and appends IDs in enum order.
                for (int i = (int)SewerAssetType.Junction; i <= (int)SewerAssetType.Conduit; i++)
                {
                    if (pRegInfo.IsNode(i, false) != bIsNode) continue;

                    var pList = await ModelWrapper.GetSelectionIDListAsync(i);
                    if (pList != null && pList.Count > 0)
                    {
                        pSelectionFilter.AddRange(pList);
                    }
                }
            }

            return pSelectionFilter;
        }

        /// <summary>
        /// Get next ID
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="bCheckDuplication"></param>
        /// <returns></returns>
        public static string GetNextID(int nAssetType, bool bCheckDuplication = true)
        {
            // The candidate is prefix plus number from the layer mapping; an empty string means no
            // registration or no mapping for the type.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return "";

            LayerMappingInfo pInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pInfo == null) return "";

            // A mapping with no prefix and a zero start number is treated as never set up, and
            // InitIDConvetion is called to fill it before use.
            if (pInfo.IDStartingNum == 0 && pInfo.IDPrefix == null)
            {
                pRegInfo.InitIDConvetion();
            }

            // The first candidate uses the stored start number as is. Example: prefix "J" and
            // start 10 give "J10".
            string sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();

            if (bCheckDuplication)
            {
                if (pRegInfo.IsWater())
                {
                    var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null)
                    {
                        // ForceInit is called on the model before its asset lists are searched.
                        pModelInfo.ForceInit();

                        // Increments of zero or less are treated as 1, so the search loops below
                        // keep moving forward.
                        int nIncrement = pInfo.IDIncrement;
                        if (nIncrement <= 0) nIncrement = 1;

                        // While the candidate is used by any node type, or by any link type in the
                        // other branch, the stored start number is raised by the increment.
                        // Example: J10 and J15 exist, increment 5, so J20 is returned and
                        // IDStartingNum is left at 20.
                        if (pRegInfo.IsNode(nAssetType, false))
                        {
                            while (pModelInfo.Junctions.Exists(p => p.AssetId == sID)
                                || pModelInfo.Tanks.Exists(p => p.AssetId == sID)
                                || pModelInfo.Reservoirs.Exists(p => p.AssetId == sID)
                            )
                            {
                                // The found number is written back but not passed it, so a second
                                // call before the new asset is added returns the same ID.
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                        else
                        {
                            while (pModelInfo.Pipes.Exists(p => p.AssetId == sID)
                                || pModelInfo.Pumps.Exists(p => p.AssetId == sID)
                                || pModelInfo.Valves.Exists(p => p.AssetId == sID)
                            )
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                    }
                }
                else
                {
                    var pInp = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                    if (pInp != null)
                    {
                        pInp.ForceInit();

                        int nIncrement = pInfo.IDIncrement;
                        if (nIncrement <= 0) nIncrement = 1;

                        // Sewer nodes and subcatchments share one number sequence, matching the
                        // grouping in IsAssetIDDuplicated.
                        if (pRegInfo.IsNode(nAssetType, false) || nAssetType == (int)SewerAssetType.Subcatchment
                            )
                        {
                            while (pInp.Junctions.Exists(p => p.AssetId == sID)
                                || pInp.Subcatchments.Exists(p => p.AssetId == sID)
                                || pInp.Outfalls.Exists(p => p.AssetId == sID)
                                || pInp.Dividers.Exists(p => p.AssetId == sID)
                                || pInp.Storages.Exists(p => p.AssetId == sID)
                              
                           )
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                        else
                        {
                            while (pInp.Conduits.Exists(p => p.AssetId == sID)
                                || pInp.Pumps.Exists(p => p.AssetId == sID)
                                || pInp.Orifices.Exists(p => p.AssetId == sID)
                                || pInp.Weirs.Exists(p => p.AssetId == sID)
                                || pInp.Outlets.Exists(p => p.AssetId == sID)
                                )
                            {
                                pInfo.IDStartingNum = pInfo.IDStartingNum + nIncrement;
                                sID = pInfo.IDPrefix + pInfo.IDStartingNum.ToString();
                            }
                        }
                    }
                }
            }

            // With bCheckDuplication false, the first candidate is returned unchecked and the
            // start number is not advanced.
            return sID;
        }

        /// <summary>
        /// Save run options.
        /// </summary>
        public static void SaveRunOptions()
        {
            // Mirror of LoadRunOptions: writes the run-options alternative to a chosen JSON file,
            // reporting success; failure, cancel and a missing model stay silent apart from the
            // empty-model message.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Run Options files (*.json)|*.json|All files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() != DialogResult.OK) return;

            string sFile = sfd.FileName;
            if (string.IsNullOrEmpty(sFile)) return;

            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Narrative);
                    return;
                }

                if (pModelInfo.SaveAlternative(WaterAlternativeType.RunOptions, sFile))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Run Options have been saved in " + sFile + ".", MessageCategory.Narrative);
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Narrative);
                    return;
                }

                if (pModelInfo.SaveAlternative(SewerAlternativeType.RunOptions, sFile))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Run Options have been saved in " + sFile + ".", MessageCategory.Narrative);
                }
            }
        }

        /// <summary>
        /// Determine whether this file contains at least 1 single point pump. 
        /// </summary>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static bool HasSinglePointPump(string sFile)
        {
            // Only water registrations are scanned; a missing file or registration gives false,
            // and a sewer registration answers false without reading the file.
            if (!File.Exists(sFile))
            {
                return false;
            }

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (pRegInfo.IsWater())
            {
                //Epanet
                try
                {
                    using (StreamReader sr = new StreamReader(sFile))
                    {
                        string sLine;
                        bool bStartPumps = false;
                        string sPumpID = "";
                        List<Vertix> pVertices = new List<Vertix>();

                        while ((sLine = sr.ReadLine()) != null)
                        {
                            sLine = sLine.Trim();
                            if (sLine.Length < 1) continue;

                            // Inside the pumps section, lines starting with ';' are skipped and a
                            // line with '[' ends the search with false, since the next section has
                            // begun. Lines naming POWER or HEAD are passed over; the first other
                            // data line returns true. Example: "PU1 N1 N2 HEAD C1" is skipped,
                            // "PU2 N3 N4 SPEED 1" returns true.
                            if (bStartPumps)
                            {
                                if (sLine.IndexOf(";") == 0) continue;
                                if (sLine.Contains("[")) return false;

                                if (sLine.ToUpper().Contains("POWER")
                                   || sLine.ToUpper().Contains("HEAD")) continue;

                                return true;
                            }

                            // The section header match is case-insensitive and may appear anywhere
                            // in the line; the header line itself is never tested as a pump,
                            // because the flag is set only at the end of its pass.
                            if (sLine.ToUpper().Contains("[PUMPS]")) bStartPumps = true;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    // Any failure while reading the file is reported as false, the same as finding
                    // no such pump.
                    return false;
                }
            }
            else
            {
                //Stormwater
                return false;
            }
        }

        /// <summary>
        /// Get pollutant list.
        /// </summary>
        /// <returns></returns>
        public static List<CyneTra.Editor.SWMM.Pollutant> GetPollutantList()
        {
            // Null means no sewer model. A model without pollutants gets a new empty list that is
            // not stored back, so adding to it does not change the model.
            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return null;

            if (pModelInfo.Pollutants == null)
            {
                return new List<CyneTra.Editor.SWMM.Pollutant>();
            }

            return pModelInfo.Pollutants;
        }

        /// <summary>
        /// Get BOD pollutant name.
        /// </summary>
        /// <returns></returns>
        public static string GetBODPollutantName()
        {
            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            // An empty string, not null, comes back when there is no sewer model or no H2S
            // settings.
            if (pModelInfo == null || pModelInfo.H2S == null) return "";

            return pModelInfo.H2S.BOD5;
        }

        /// <summary>
        /// Digital twin scenario summary.
        /// </summary>
        public static void DigitalTWinSummary()
        {
            frmScenarioSummary pFrm = new frmScenarioSummary();
            // The summary form is shown modally only when its Init succeeds.
            if (!pFrm.Init()) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Digital twin status report.
        /// </summary>
        public static void DigitalTWinStatusReport()
        {
            if (AssetService.GetInstance() == null) return;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The status report path is derived from the active scenario. A missing scenario, path
            // or file stops the call, and only the missing file produces a message.
            string sScenarioName = pRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenarioName)) return;

            string sStatusPath = CyneTra.Application.AssetService.GetInstance().GetModelReportPath(sScenarioName);
            if (string.IsNullOrEmpty(sStatusPath)) return;

            if (!File.Exists(sStatusPath))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Narrative);
                return;
            }

            CyneTra.Application.ModelService.GetInstance().OpenReport(sStatusPath);
        }


        /// <summary>
        /// Pump energy cost estimate.
        /// </summary>
        public static void EnergyConsumption()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sScenarioName = pRegInfo.ActiveScenario;
            // An empty active scenario falls back to the scenario named Base.
            if (string.IsNullOrEmpty(sScenarioName)) sScenarioName = "Base";

            string sOutputFile = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(sScenarioName, "", true);//binary 

            // Energy figures are read from the scenario's simulation output, not from model input,
            // so a run must have produced that file first.
            if (!File.Exists(sOutputFile))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Narrative);
                return;
            }
            string sErr = "";
            List<CyneTra.Core.Water.Energy> pEnergyOutput = null;
            float rTotalConsumption = 0;

            // On failure the reader's error text is shown as it is; on success the energy rows and
            // total are passed to the report form.
            bool bSuccess = CyneTra.Application.ModelService.GetInstance().ReadEnergyConsumptionData(sOutputFile, ref pEnergyOutput, ref rTotalConsumption, ref sErr);
            if (!bSuccess)
            {
                CyneTra.Application.ServiceModule.ShowMsg(sErr, MessageCategory.Narrative);
                return;
            }

            CyneTra.AssetModule.Report.frmEnergyReport pFrm = new CyneTra.AssetModule.Report.frmEnergyReport();
            // The report form opens only when its Init accepts the data.
            if (!pFrm.Init(pEnergyOutput, rTotalConsumption)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Launch profile graph.
        /// </summary>
        public static async void LuanchProfile()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The water or sewer profile form is chosen by the registration, and opened only when
            // the matching license check passes; both forms start at the active time step.
            if (pRegInfo.IsWater())
            {
                if(!AssetModule.IsWaterLicenseEligible())
                {
                    CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Water license to create profile graphs.", CyneTra.Core.Common.MessageCategory.Narrative);
                    return;
                }

                int nTimeStep = GetActiveTimeStep();
                frmAssetGraphProfile pFrm = new frmAssetGraphProfile();
                // Async void: the caller gets control back at this await, before the form is
                // shown.
                if (!await pFrm.InitAsync(nTimeStep)) return;
                pFrm.ShowDialog();
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create profile graphs.", CyneTra.Core.Common.MessageCategory.Narrative);
                    return;
                }

                int nTimeStep = GetActiveTimeStep();
                frmAssetSWMMGraphProfile pFrm = new frmAssetSWMMGraphProfile();
                if (!await pFrm.InitAsync(nTimeStep)) return;
                pFrm.ShowDialog();
            }
        }        

        /// <summary>
        /// Enable network data analysis.
        /// </summary>
        public static  void LuanchNetworkDataAnalysis()
        {
            // Validation rule seeds differ by model type, and the chosen list is handed to the
            // analysis form, which opens only when Init succeeds.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            List<ValidateRule> pRules = null;
            if (pRegInfo.IsWater())
                pRules = ValidateRule.GetWaterValidationSeeds();
            else
                pRules = ValidateRule.GetSWMMValidationSeeds();

            frmNetworkDataAnalysis pFrm = new frmNetworkDataAnalysis();
            if (!pFrm.Init(pRules)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch RDII Builder.
        /// </summary>
        public static async void LuanchRDIIBuilder()
        {
            CyneTra.AssetModule.SWMM.frmRDIIBuilder pFrm = new CyneTra.AssetModule.SWMM.frmRDIIBuilder();
            // The RDII builder initialises asynchronously and opens only when InitAsync succeeds.
            if (!await pFrm.InitAsync()) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch Peaking Factor Calculator.
        /// </summary>
        public static async void LuanchPeakingFactorCalculator()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return ;

            CyneTra.AssetModule.SWMM.frmPeakingFactorCalculator pFrm = new CyneTra.AssetModule.SWMM.frmPeakingFactorCalculator();
            // The peaking factor form receives the current registration and opens only when its
            // async init succeeds.
            if (!await pFrm.InitAsync(pRegInfo)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch Transect Creator.
        /// </summary>
        public static async void LuanchTransectCreator()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return ;

            CyneTra.AssetModule.SWMM.frmTransectCreator pFrm = new CyneTra.AssetModule.SWMM.frmTransectCreator();
            // The transect creator also takes the registration and opens only after a successful
            // async init.
            if (!await pFrm.InitAsync(pRegInfo)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch Storage Curve Building Wizard.
        /// </summary>
        public static  void LuanchStorageCurveCreator()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            CyneTra.AssetModule.SWMM.frmStorageCurveCreator pFrm = new CyneTra.AssetModule.SWMM.frmStorageCurveCreator();
            // The storage curve form initialises synchronously with the registration, and opens
            // only when Init succeeds.
            if (!pFrm.Init(pRegInfo)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch Minor Loss Calculator.
        /// </summary>
        public static async void LuanchMinorlossCalculator()
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return ;


            CyneTra.AssetModule.SWMM.frmMinorlossCalculator pFrm = new CyneTra.AssetModule.SWMM.frmMinorlossCalculator();
            // The minor loss form reads the registration only to stop early when it is missing;
            // its own InitAsync decides whether the form opens.
            if (!await pFrm.InitAsync()) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Luanch Dual Drainage Generator.
        /// </summary>
        public static void LuanchDualDrainageGenerator()
        {
            if (AssetService.GetInstance() == null) return;

            // Dual drainage settings come from AssetService; a missing service or settings object
            // stops the call before the form is built.
            CyneTra.Core.Info.DualDrainageInfo pInfo = AssetService.GetInstance().GetDualDrainagelInfo();
            if (pInfo == null) return;

            CyneTra.AssetModule.SWMM.frmDualDrainageGenerator pFrm = new CyneTra.AssetModule.SWMM.frmDualDrainageGenerator();
            if (!pFrm.Init(pInfo)) return;
            pFrm.ShowDialog();
        }
    }
}
