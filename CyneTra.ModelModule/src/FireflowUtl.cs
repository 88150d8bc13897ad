/*
 * Builds a copy of a water model in which each hydrant that has a fire-flow record is tied into
 * the pipe network. GetHydrantPipeSplitModel checks the options and layers, deep-copies the model
 * and walks the hydrant features. For each hydrant it finds the pipe either from a pipe ID field
 * on the hydrant or by tracing lateral features with GetHydrantLatInfo. It then lets
 * SplitByHydrant cut that pipe at the hydrant point, adding a junction and, when laterals are
 * applied, a separate hydrant junction and lateral pipe. The pipe and junction dictionaries and a
 * map from each base pipe ID to its split pieces are shared across hydrants, so a second hydrant
 * on the same pipe splits the correct piece.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Threading.Tasks;
using CyneTra.Core;

namespace CyneTra.ModelModule
{
    public class FireflowUtl
    {
        /// <summary>
        /// Interpolates the hydrant elevation linearly between the two end junctions, using the
        /// straight-line distance between each part's first and last vertex as its length. With
        /// bForward, part 1 starts at the from junction: from Z=100, to Z=110, len1=30, len2=70
        /// gives (70*100+30*110)/100 = 103. When bForward is false the weights are swapped because
        /// part 1 then starts at the to junction.
        /// </summary>
        private static double GetElevation(bool bForward, Polyline pPipePart1, Polyline pPipePart2,
                                              Vertix pFromPoint, Vertix pToPoint)
        {
            // Fallback when both parts have fewer than two points or zero length: the plain
            // average of the two end elevations.
            double rVal = (pFromPoint.Z + pToPoint.Z) / 2.0;
            int nPtCnt1 = pPipePart1.PointCount;
            int nPtCnt2 = pPipePart2.PointCount;
            double rLen1 = 0;
            double rLen2 = 0;
            if (nPtCnt1 > 1)
                rLen1 = GISTools.GetDistance(pPipePart1.Points[0], pPipePart1.Points[nPtCnt1 - 1]);
            if (nPtCnt2 > 1)
                rLen2 = GISTools.GetDistance(pPipePart2.Points[0], pPipePart2.Points[nPtCnt2 - 1]);
            double rTotalLen = rLen1 + rLen2;
            if (rTotalLen > 0)
            {
                if (bForward)
                    rVal = (rLen2 * pFromPoint.Z + rLen1 * pToPoint.Z) / rTotalLen;
                else
                    rVal = (rLen1 * pFromPoint.Z + rLen2 * pToPoint.Z) / rTotalLen;
            }
            return rVal;
        }

        /// <summary>
        /// Shares the modelled pipe length between the two parts in proportion to their geometric
        /// lengths, so the model length, not the drawn length, is kept. Example: rTotalLen 200,
        /// part lengths 30 and 70 give 200*30/100 = 60 for the first part. If both parts measure
        /// zero, each gets half.
        /// </summary>
        private static float GetFirstPipeLength(float rTotalLen, Polyline pPipePart1, Polyline pPipePart2)
        {
            float rVal = rTotalLen / 2f;
            float rLen1 = (float)GeometryEngine.Instance.Length(pPipePart1);
            float rLen2 = (float)GeometryEngine.Instance.Length(pPipePart2);
            float rTotalTemp = rLen1 + rLen2;
            if (rTotalTemp > 0)
            {
                rVal = rLen1 * rTotalLen / rTotalTemp;
            }
            return rVal;
        }

        /// <summary>
        /// Split the pipe at the hydrant point and add a hydrant junction
        /// </summary>
        private static bool SplitByHydrant(WaterModelInfo pModelInfo, FireflowOption pFireflowOption,
            Dictionary<string, Pipe> pPipeDict, Dictionary<string, Junction> pJunctionDict,
            Dictionary<string, List<Pipe>> pPipeSplitDict, string sHydrantID,
            Geometry pHydrantGeometry, Geometry pPipeGeometry, Pipe pPipe, float rHydrantElv = -9999f,
            float rHydrantLatLen = -1f)
        {
            // The existing pipe must have both end junctions in pJunctionDict; otherwise nothing
            // is changed and false is returned.
            string fromID = pPipe.FromNodeId;
            string toID = pPipe.ToNodeId;
            if (string.IsNullOrEmpty(fromID) || string.IsNullOrEmpty(toID))
                return false;
            if (!pJunctionDict.ContainsKey(fromID) || !pJunctionDict.ContainsKey(toID))
                return false;
            var pFromJunction = pJunctionDict[fromID];
            Vertix pFromPoint = new Vertix(pFromJunction.X, pFromJunction.Y, pFromJunction.Elevation);
            var pToJunction = pJunctionDict[toID];
            Vertix pToPoint = new Vertix(pToJunction.X, pToJunction.Y, pToJunction.Elevation);
            Polyline pPipePart1 = null;
            Polyline pPipePart2 = null;
            // Captured before pPipe.Length is overwritten, so the remainder for the new piece can
            // still be computed.
            float rTotalLen = pPipe.Length;
            // The pipe is cut only when the split reports true; otherwise the hydrant is attached
            // to the nearer end junction in the else branch below.
            bool bNeedToSplit = GISTools.SplitAtPoint((Polyline)pPipeGeometry, (MapPoint)pHydrantGeometry,
                                        out pPipePart1, out pPipePart2, true);
            if (bNeedToSplit)
            {
                // Decides whether the geometry is drawn from the from junction: true when the from
                // junction is closer to the first vertex than the to junction is. This choice
                // decides which junction each piece keeps.
                Boolean bForward = GISTools.GetDistance(pFromPoint, ((Polyline)pPipeGeometry).Points[0]) <
                                    GISTools.GetDistance(pToPoint, ((Polyline)pPipeGeometry).Points[0]);

                float rHydrantElvAdj = rHydrantElv;
                // -9999 is the "no elevation" marker, matching the raster lookup default in the
                // caller; only then is the value interpolated along the pipe.
                if (rHydrantElvAdj == -9999f)
                    rHydrantElvAdj = (float)GetElevation(bForward, pPipePart1, pPipePart2, pFromPoint, pToPoint);
                // The first vertex of the second part is the split location on the pipe, which may
                // differ from the hydrant point itself.
                MapPoint pHydrantPt = pPipePart2.Points[0];
                Junction pHydrantAddJunction = new Junction()
                {
                    Elevation = rHydrantElvAdj,
                    X = pHydrantPt.X,
                    Y = pHydrantPt.Y,
                };
                // With laterals applied, the on-pipe junction becomes a CONNECT_ node. A separate
                // HYDRANT_ junction is placed at the hydrant point and linked to it by a LATERAL_
                // pipe that uses the option's diameter, roughness and minor loss.
                if (pFireflowOption.ApplyLateral)
                {
                    pHydrantAddJunction.AssetId = "CONNECT_" + sHydrantID;
                    Junction pNewHydrantJunction = new Junction()
                    {
                        AssetId = "HYDRANT_" + sHydrantID,
                        Elevation = rHydrantElvAdj,
                        X = ((MapPoint)pHydrantGeometry).X,
                        Y = ((MapPoint)pHydrantGeometry).Y,
                    };
                    pModelInfo.Junctions.Add(pNewHydrantJunction);
                    // The dictionaries are assigned by indexer, so a repeated hydrant ID replaces
                    // the earlier entry there, while the list Add keeps both objects.
                    pJunctionDict[pNewHydrantJunction.AssetId] = pNewHydrantJunction;
                    float rLLen = rHydrantLatLen;
                    // A negative lateral length means none was supplied, so the straight distance
                    // from the split point to the hydrant is used instead.
                    if (rLLen < 0)
                    {
                        rLLen = (float)GISTools.GetDistance(pHydrantPt, (MapPoint)pHydrantGeometry);
                    }
                    // Lateral lengths are never below 5. A hydrant lying on the pipe, at distance
                    // 0, still gets a 5-unit lateral.
                    if (rLLen <= 5f)
                         rLLen = 5f;
                    Pipe pNewHydrantPipe = new Pipe()
                    {
                        AssetId = "LATERAL_" + sHydrantID,
                        FromNodeId = "CONNECT_" + sHydrantID,
                        ToNodeId = "HYDRANT_" + sHydrantID,
                        Diameter = (float)pFireflowOption.Diameter,
                        Roughness = (float)pFireflowOption.Roughness,
                        MinorLoss = (float)pFireflowOption.Loss,
                        Length = rLLen
                    };
                    pModelInfo.Pipes.Add(pNewHydrantPipe);
                    pPipeDict[pNewHydrantPipe.AssetId] = pNewHydrantPipe;
                }
                else
                {
                    // Without laterals, the split junction itself is the hydrant node.
                    pHydrantAddJunction.AssetId = "HYDRANT_" + sHydrantID;
                }

                pModelInfo.Junctions.Add(pHydrantAddJunction);
                pJunctionDict[pHydrantAddJunction.AssetId] = pHydrantAddJunction;
                // The original pipe keeps part 1 and the junction at the geometry's start. For a
                // forward pipe it now ends at the hydrant junction; for a reversed pipe it now
                // starts there.
                if (bForward)
                    pPipe.ToNodeId = pHydrantAddJunction.AssetId;
                else
                    pPipe.FromNodeId = pHydrantAddJunction.AssetId;

                pPipe.Length = GetFirstPipeLength(rTotalLen, pPipePart1, pPipePart2);
                // Guards a zero proportional length, for example when rTotalLen is 0.
                if (pPipe.Length == 0)
                    pPipe.Length = rTotalLen / 2;
                pPipe.Points = GISTools.GetVertixPoints(pPipePart1);
                string pipeId = pPipe.AssetId;
                // Any earlier _HYDSPLIT_ suffix is stripped, so every piece is named from the base
                // pipe ID and pPipeSplitDict is keyed by that base ID. The caller looks up pieces
                // by the same base ID.
                if (pipeId.IndexOf("_HYDSPLIT_") >= 0)
                    pipeId = StringHandling.GetFirstToken(pipeId, "_HYDSPLIT_");
                // The new piece covers part 2 and joins the hydrant junction to the junction at
                // the far end of the geometry, copying the hydraulic properties of the original
                // pipe.
                Pipe pNewPipe = new Pipe()
                {
                    AssetId = pipeId + "_HYDSPLIT_" + sHydrantID,
                    FromNodeId = bForward ? pHydrantAddJunction.AssetId : fromID,
                    ToNodeId = bForward ? toID : pHydrantAddJunction.AssetId,
                    Diameter = pPipe.Diameter,
                    Roughness = pPipe.Roughness,
                    MinorLoss = pPipe.MinorLoss,
                    Length = rTotalLen - pPipe.Length,
                    Points = GISTools.GetVertixPoints(pPipePart2)
                };
                // The remainder is raised to at least 5, so the two pieces together can exceed the
                // original length when the split falls near an end.
                if (pNewPipe.Length < 5f)
                    pNewPipe.Length = 5f;
                pModelInfo.Pipes.Add(pNewPipe);
                pPipeDict[pNewPipe.AssetId] = pNewPipe;
                // On the first split of a base pipe, the original (now shortened) pipe is listed
                // before the new piece. Later splits append only their new piece.
                if (!pPipeSplitDict.ContainsKey(pipeId))
                {
                    pPipeSplitDict[pipeId] = new List<Pipe>();
                    pPipeSplitDict[pipeId].Add(pPipe);
                }
                pPipeSplitDict[pipeId].Add(pNewPipe);
            }
            else
            {
                // The point was not on the pipe interior, so the hydrant goes to the nearer end
                // junction. Note that toPointDist holds the distance from the from junction and
                // fromPointDist the distance from the to junction; bIsStart is true when the from
                // junction is nearer.
                double toPointDist = GISTools.GetDistance(pFromPoint, (MapPoint)pHydrantGeometry);
                double fromPointDist = GISTools.GetDistance(pToPoint, (MapPoint)pHydrantGeometry);
                bool bIsStart = toPointDist < fromPointDist;
                // The hydrant takes the elevation of the chosen end junction, not the raster value
                // passed in.
                float rHydrantElv1 = (float)(bIsStart ? pFromPoint.Z : pToPoint.Z);
                float rFHLatLen = rHydrantLatLen;
                // Without a supplied lateral length, the distance from the hydrant to the chosen
                // end is used, raised to at least 5 below.
                if (rFHLatLen < 0) rFHLatLen = bIsStart ? (float)toPointDist : (float)fromPointDist;
                if (rFHLatLen <= 5f)
                    rFHLatLen = 5f;
                // The lateral runs from the nearer existing junction straight to a new HYDRANT_
                // junction at the hydrant point.
                if (pFireflowOption.ApplyLateral)
                {
                    Junction pNewHydrantJunction = new Junction()
                    {
                        AssetId = "HYDRANT_" + sHydrantID,
                        Elevation = rHydrantElv1,
                        X = ((MapPoint)pHydrantGeometry).X,
                        Y = ((MapPoint)pHydrantGeometry).Y,
                    };
                    pModelInfo.Junctions.Add(pNewHydrantJunction);
                    pJunctionDict[pNewHydrantJunction.AssetId] = pNewHydrantJunction;
                    Pipe pNewHydrantPipe = new Pipe()
                    {
                        AssetId = "LATERAL_" + sHydrantID,
                        FromNodeId = bIsStart ? fromID : toID,
                        ToNodeId = "HYDRANT_" + sHydrantID,
                        Diameter = (float)pFireflowOption.Diameter,
                        Roughness = (float)pFireflowOption.Roughness,
                        MinorLoss = (float)pFireflowOption.Loss,
                        Length = rFHLatLen
                    };
                    pModelInfo.Pipes.Add(pNewHydrantPipe);
                    pPipeDict[pNewHydrantPipe.AssetId] = pNewHydrantPipe;
                }
                else
                {
                    // Without laterals, no node is added; the nearer end junction is tagged
                    // through its Description. This works because the caller blanks every
                    // Description before the loop.
                    if (bIsStart)
                    {
                        if (pJunctionDict.ContainsKey(fromID))
                            pJunctionDict[fromID].Description = "HYDRANT_" + sHydrantID;
                    }
                    else
                    {
                        if (pJunctionDict.ContainsKey(toID))
                            pJunctionDict[toID].Description = "HYDRANT_" + sHydrantID;
                    }
                }
            }


            // True once the endpoint checks pass, whether the pipe was cut or the hydrant was
            // attached to an end.
            return true;
        }

        /// <summary>
        /// Picks, among the pieces of an already split pipe, the one whose rebuilt polyline is
        /// nearest to the hydrant or connection point. A single piece is returned without
        /// measuring. Null is returned when either argument is null.
        /// </summary>
        private static Pipe GetClosestSplitPipe(List<Pipe> pPipeList,Geometry pHydrantPt)
        {
            int nTotal = 0;
            if ((null == pPipeList) || (null == pHydrantPt)) return null;
            nTotal = pPipeList.Count;
            if (1 == nTotal) return pPipeList[0];
            int nFoundIndex = 0;
            // Only distances below 99999 can replace the starting index, so if every piece is that
            // far away the first piece is returned.
            double rOverallMinDist = 99999;
            for (int i = 0; i < nTotal; i++)
            {
                Polyline pPipe = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipeList[i].Points));
                double rTemp = CyneTra.AssetModule.Utl.GeometryWrapper.GetDistance(pHydrantPt, pPipe);
                if(rTemp < rOverallMinDist)
                {
                    rOverallMinDist = rTemp;
                    nFoundIndex = i;
                }
            }
            return pPipeList[nFoundIndex];
        }

        /// <summary>
        /// Runs the whole hydrant insertion and returns a new model, or null when validation fails,
        /// the hydrant layer has no rows, or the background worker is cancelled. worker may be
        /// null, in which case progress and cancellation are skipped. Only hydrants whose ID is a
        /// key of pFFDmdDict are processed.
        /// </summary>
        public static async Task<WaterModelInfo> 
        GetHydrantPipeSplitModel(BackgroundWorker worker, DoWorkEventArgs e,
            WaterModelInfo pWaterModelInfo,
            FireflowOption pFireflowOption,Dictionary<string, FireflowRecord> pFFDmdDict)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (string.IsNullOrEmpty(pFireflowOption.HydrantLayer))
            {
                ServiceModule.ShowMsg("Hydrant layer is empty.", MessageCategory.Error);
                return null;
            }
            if (string.IsNullOrEmpty(pFireflowOption.HydrantIDFld))
            {
                ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Error);
                return null;
            }
            // The pipe ID field is required only for the UsePipeIdField method. The lateral method
            // finds pipes through the pipe layer instead.
            if ((HydrantConnectMethod.UsePipeIdField == pFireflowOption.HydrantConnectMethod) &&
               string.IsNullOrEmpty(pFireflowOption.HydrantPipeIDFld))
            {
                ServiceModule.ShowMsg("Hydrant Pipe ID field is empty.", MessageCategory.Error);
                return null;
            }

            var pHydrantLayer = LayerWrapper.GetFeatureLayer(pFireflowOption.HydrantLayer);
            if (null == pHydrantLayer)
            {
                ServiceModule.ShowMsg("The hydrant layer is empty.", MessageCategory.Error);
                return null;
            }
            int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pFireflowOption.HydrantIDFld);
            if (nHydrantIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find hydrant ID field.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pHydrantLaterLyr = null;
            FeatureLayer? pPipeLayer = null;

            int nHydrantPipeIDField = -1;
            int nHydrantLatLenField = -1;
            int nPipeIDFld = -1;
            // The lateral method needs the pipe layer, its asset ID field and the lateral layer.
            // Any other method reads the pipe ID, and optionally a lateral length, from fields on
            // the hydrant layer.
            if (HydrantConnectMethod.UseHydrantLateral == pFireflowOption.HydrantConnectMethod)
            {
                pPipeLayer = AssetModule.AssetModule.GetPipeLayer();
                if (null == pPipeLayer)
                {
                    ServiceModule.ShowMsg("The pipe layer is empty.", MessageCategory.Error);
                    return null;
                }
                
                string sPipeIdFld = pRegInfo.GetPipeAssetIDField();
                if (String.IsNullOrEmpty(sPipeIdFld))
                {
                    ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                    return null;
                }
                nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIdFld);
                if (nPipeIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find pipe ID field.", MessageCategory.Error);
                    return null;
                }
                if (string.IsNullOrEmpty(pFireflowOption.HydrantLatLayer))
                {
                    ServiceModule.ShowMsg("Hydrant lateral layer is empty.", MessageCategory.Error);
                    return null;
                }
                pHydrantLaterLyr = LayerWrapper.GetFeatureLayer(pFireflowOption.HydrantLatLayer);
                if (null == pHydrantLaterLyr)
                {
                    ServiceModule.ShowMsg("The hydrant lateral layer is invalid.", MessageCategory.Error);
                    return null;
                }
            }
            else
            {
                nHydrantPipeIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer,pFireflowOption.HydrantPipeIDFld);
                if (nHydrantPipeIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find hydrant pipe ID field.", MessageCategory.Error);
                    return null;
                }
                // The lateral length field is optional. It is looked up only when named, and
                // nHydrantLatLenField stays -1 otherwise.
                if (!string.IsNullOrWhiteSpace(pFireflowOption.HydrantLatLenFld))
                {
                    nHydrantLatLenField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pFireflowOption.HydrantLatLenFld);
                    if (nHydrantLatLenField < 0)
                    {
                        ServiceModule.ShowMsg("Could not find hydrant lateral length field.", MessageCategory.Error);
                        return null;
                    }
                }
            }

            RowCursor? pAssetCursor = null;
            int nTotalHydrant = 0;
            
            pAssetCursor = await LayerWrapper.Search(pHydrantLayer);
            long nCount = await LayerWrapper.GetCount(pHydrantLayer);
            nTotalHydrant = (int)nCount;
            // Both a valid cursor and a positive feature count are required. The count also serves
            // as the divisor for the percentage below, so it must not be zero.
            if ((null == pAssetCursor) ||
                (nTotalHydrant < 1))
            {
                ServiceModule.ShowMsg("The hydrant layer is empty or invalid.", MessageCategory.Error);
                return null;
            }

            ArcGIS.Core.Data.Raster.Raster? pRaster = null;
            // A configured but unreadable elevation raster only produces a message. Processing
            // continues with pRaster null, and SplitByHydrant then interpolates elevations.
            if (!string.IsNullOrEmpty(pRegInfo.ElevationLayer))
            {
                RasterLayer? pRasterLayer = LayerWrapper.GetRasterLayer(pRegInfo.ElevationLayer);
                if (null != pRasterLayer)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }

                if (null == pRaster)
                {
                    ServiceModule.ShowMsg($"Elevation layer '{pRegInfo.ElevationLayer}' is invalid.", MessageCategory.Error);
                }
            }

            if (null != worker)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nTotalHydrant;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding hydrants to the network...";
            }
            // The JSON round trip builds a separate object graph, so all splitting and renaming
            // below changes only pModelInfo and leaves the caller's model untouched.
            WaterModelInfo pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));
            var pPipeDict = pModelInfo.GetPipeDictionary(false);
            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            // Descriptions are cleared so that the HYDRANT_ tags written by SplitByHydrant are the
            // only descriptions in the result.
            foreach (KeyValuePair<string, Pipe> entry in pPipeDict)
            {
                entry.Value.Description = "";
            }
            foreach (KeyValuePair<string, Junction> entry in pJunctionDict)
            {
                entry.Value.Description = "";
            }
            // Maps each base pipe ID to the list of its pieces after one or more splits.
            // SplitByHydrant fills it, and the loop reads it to choose the piece for the next
            // hydrant.
            var pPipeSplitDict = new Dictionary<string, List<Pipe>>();

            int nCounter = 0;
            bool bCancel = false;

            double rRasterWidth = 0;
            double rRasterHeight = 0;

            // Raster access and cursor iteration run inside QueuedTask.Run. The raster size is
            // read once here and reused for every point lookup.
            await QueuedTask.Run(async () =>
            {
                if (null != pRaster)
                {
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }
                while (pAssetCursor.MoveNext())
                {
                    if (null != worker)
                    {
                        // Cancellation stops the loop and marks the event. bCancel makes the
                        // method return null instead of a partly built model.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Computed before nCounter is incremented, so the first hydrant reports 0.
                    // With 200 hydrants, the 51st gives 100*50/200 = 25. Progress is reported only
                    // when it passes the highest value reached so far.
                    int percentComplete = (100 * nCounter) / nTotalHydrant;
                    if (null != worker)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter++;
                    #region main logic
                    var pHydrantFeature = (Feature)pAssetCursor.Current;
                    string sHydrantID = StringHandling.DBObj2Str(pHydrantFeature[nHydrantIDField]);
                    if (string.IsNullOrWhiteSpace(sHydrantID)) continue;
                    // Hydrants without a fire-flow record are skipped, so only hydrants in
                    // pFFDmdDict change the model.
                    if (!pFFDmdDict.ContainsKey(sHydrantID)) continue;
                    var pHydrantGeometry = pHydrantFeature.GetShape();
                    if (null == pHydrantGeometry || pHydrantGeometry.IsEmpty) continue;
                    string sPipeID = "";
                    HydrantLateralInfo? pHydrantLatInfo = null;
                    if (HydrantConnectMethod.UseHydrantLateral == pFireflowOption.HydrantConnectMethod)
                    {
                        await QueuedTask.Run(async () =>
                        {
                            // Follows the hydrant's lateral features to a pipe. A null result,
                            // meaning no pipe was reached, skips the hydrant.
                            pHydrantLatInfo = await GetHydrantLatInfo(pHydrantLaterLyr, pPipeLayer, pHydrantGeometry, nPipeIDFld,pRegInfo.EditValveLatDist);
                        });
                        if (null == pHydrantLatInfo) continue; 
                        sPipeID = pHydrantLatInfo.PipeID;
                    }
                    else
                    {
                        sPipeID = StringHandling.DBObj2Str(pHydrantFeature[nHydrantPipeIDField]);
                    }
                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    if (!pPipeDict.ContainsKey(sPipeID)) continue;
                    // Hydrants on pipes missing from the model or marked inactive are ignored.
                    if (!pPipeDict[sPipeID].Active) continue;
                    Pipe pPipe;
                    // After an earlier split, the pipe ID names several pieces. The piece nearest
                    // the lateral's connection point, or else the hydrant itself, is chosen so the
                    // new cut lands on the piece that contains it.
                    if (pPipeSplitDict.ContainsKey(sPipeID))
                    {
                        if ((null != pHydrantLatInfo) && (null != pHydrantLatInfo.ConnectedPoint))
                        {
                            Vertix pPt = pHydrantLatInfo.ConnectedPoint;
                            pPipe = GetClosestSplitPipe(pPipeSplitDict[sPipeID], MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y));
                        }
                        else
                            pPipe = GetClosestSplitPipe(pPipeSplitDict[sPipeID], pHydrantGeometry);
                    }
                    else
                    {
                        pPipe = pPipeDict[sPipeID];
                    }
                    if (null == pPipe) continue;
                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    if (!pJunctionDict.ContainsKey(sFromID) || !pJunctionDict.ContainsKey(sToID)) continue;
                    // Split pieces carry only their stored Points, so the geometry is always
                    // rebuilt from the model rather than read from the pipe layer.
                    var pPipeGeometry = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                    if (null == pPipeGeometry || pPipeGeometry.IsEmpty) continue;

                    // -9999 stays when there is no raster. It is also the default passed to the
                    // lookup, so a point off the raster keeps the same "unknown" marker.
                    float rHydrantElv = -9999f;
                    if(null != pRaster)
                        rHydrantElv = (float)GISTools.GetPointElevation(pRaster, (MapPoint)pHydrantGeometry, rRasterWidth, rRasterHeight, -9999);

                    if (HydrantConnectMethod.UseHydrantLateral == pFireflowOption.HydrantConnectMethod)
                    {
                        MapPoint pConnectedPt;
                        // The pipe is split at the far end of the lateral when one is known.
                        // Otherwise it is split at the hydrant itself.
                        if (null != pHydrantLatInfo.ConnectedPoint)
                        {
                            Vertix pPt = pHydrantLatInfo.ConnectedPoint;
                            pConnectedPt = MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y);
                        }
                        else
                            pConnectedPt = (MapPoint)pHydrantGeometry;
                        // The traced lateral length is in geometry units and is scaled to model
                        // length units. Being non-negative, it replaces the distance fallback in
                        // SplitByHydrant.
                        float rLatLen = (float)(pHydrantLatInfo.LateralLength * pRegInfo.LengthScale);
                        var bOK = SplitByHydrant(pModelInfo, pFireflowOption,
                        pPipeDict, pJunctionDict, pPipeSplitDict, sHydrantID, pConnectedPt, pPipeGeometry, pPipe, rHydrantElv, rLatLen);
                    }
                    else
                    {
                        // -1 tells SplitByHydrant to measure the lateral from geometry when no
                        // length field is configured.
                        float rLateralLen = -1;
                        if (nHydrantLatLenField >= 0)
                        {
                            rLateralLen = StringHandling.DBObj2Float(pHydrantFeature[nHydrantLatLenField]);
                        }
                            var bOK = SplitByHydrant(pModelInfo, pFireflowOption,
                        pPipeDict, pJunctionDict, pPipeSplitDict, sHydrantID, pHydrantGeometry, pPipeGeometry,
                        pPipe, rHydrantElv, rLateralLen);
                    }

                        #endregion
                    }
                });
            // A cancelled run discards the partly built copy.
            if(bCancel) return null;

            return pModelInfo;
        }

        /// <summary>
        /// Given a line and a vertix, get the other vertix
        /// </summary>
        private static MapPoint GetOtherPoint(Polyline pPolyline, MapPoint pPt)
        {
            // Compares squared planar distances, which is enough to rank the two ends, and returns
            // the end farther from pPt. For an empty polyline, pPt itself is returned. On a tie,
            // the start is returned.
            if (pPolyline.PointCount < 1)
                return pPt;
            MapPoint pStart = pPolyline.Points[0];
            MapPoint pEnd = pPolyline.Points[pPolyline.PointCount - 1];
            double rFromDist = (pPt.X - pStart.X) * (pPt.X - pStart.X) + (pPt.Y - pStart.Y) * (pPt.Y - pStart.Y);
            double rToDist = (pPt.X - pEnd.X) * (pPt.X - pEnd.X) + (pPt.Y - pEnd.Y) * (pPt.Y - pEnd.Y);
            if (rFromDist < rToDist)
            {
                return pEnd;
            }
            return pStart;
        }

        /// <summary>
        /// Given a lateral line and a pipe line, get the connected point
        /// </summary>
        private static MapPoint? GetConnectedPoint(Polyline pLatline, Polyline pPipeLine)
        {
            // Returns whichever end of the lateral lies nearer to the pipe line, as the point
            // where the lateral meets the pipe. Null is returned for a polyline without points. On
            // a tie, the end is returned.
            if (pLatline.PointCount < 1)
                return null;
            MapPoint pStart = pLatline.Points[0];
            MapPoint pEnd = pLatline.Points[pLatline.PointCount - 1];
            double rFromDist = CyneTra.AssetModule.Utl.GeometryWrapper.GetDistance(pStart, pPipeLine);
            double rToDist = CyneTra.AssetModule.Utl.GeometryWrapper.GetDistance(pEnd, pPipeLine);
            if (rFromDist < rToDist)
            {
                return pStart;
            }
            return pEnd;
        }


        /// <summary>
        /// Get the connected pipe id and the corresponding point through the fire hydrant lateral
        /// </summary>
        /// <param name="pLateralLayer">Lateral feature layer</param>
        /// <param name="pPipeLayer">Pipe feature layer</param>
        /// <param name="pHydrantGeo">Hydrant geometry</param>
        /// <param name="nPipeIDFld">Pipe ID field index</param>
        /// <returns>The pipe id and the connecting point</returns>
        private static async Task<HydrantLateralInfo?> GetHydrantLatInfo(FeatureLayer pLateralLayer,
                      FeatureLayer pPipeLayer, Geometry pHydrantGeo, int nPipeIDFld,double rValveLatDistance = 0.1)
        {
            // Searches at most two laterals deep. It first looks for laterals within
            // rValveLatDistance of the hydrant and checks whether a pipe lies within that
            // tolerance of each one. Failing that, it checks other laterals touching that lateral.
            // The first pipe found ends the search, and null is returned when none is reached.
            double rTotalDistance = 0;
            string sPipeID = "";
            if (null == pLateralLayer)
                return null;
            // The buffer tolerance decides what counts as touching. The caller passes the
            // registry's EditValveLatDist rather than the default.
            Geometry pBuffer = GeometryEngine.Instance.Buffer(pHydrantGeo, rValveLatDistance);
            var pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer, SpatialRelationship.Intersects);
            if (null != pCursor)
            {
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    Polyline pLatLine = (Polyline)pFeature.GetShape();
                    long nObjectID = pFeature.GetObjectID();
                    Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(
                        pFeature.GetShape(), rValveLatDistance);
                    var pPipeCursor = await LayerWrapper.Search(pPipeLayer, pLateralBuffer, SpatialRelationship.Intersects);
                    if (null != pPipeCursor)
                    {
                        bool bFoundPipe = false;
                        // The first pipe row returns at once with the lateral's far end from the
                        // hydrant as the connection point. The reported length is the length of
                        // this one lateral.
                        while (pPipeCursor.MoveNext())
                        {
                            rTotalDistance += pLatLine.Length;
                            Row pCustomFeature = pPipeCursor.Current;
                            sPipeID = StringHandling.DBObj2Str(pCustomFeature[nPipeIDFld]);
                            MapPoint pPt = GetOtherPoint(pLatLine, (MapPoint)pHydrantGeo);
                            if (null == pPt)
                                pPt = (MapPoint)pHydrantGeo;
                            return new HydrantLateralInfo()
                            {
                                ConnectedPoint = new Vertix(pPt.X, pPt.Y),
                                LateralLength = rTotalDistance,
                                PipeID = sPipeID
                            };
                        }
                        // This point is reached only when the pipe search above produced no row,
                        // since any row returns immediately.
                        if (!bFoundPipe)
                        {
                            var pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer,
                                SpatialRelationship.Intersects);
                            if (null != pLateralCursor)
                            {
                                while (pLateralCursor.MoveNext())
                                {
                                    Feature pLateralFeature = (Feature)pLateralCursor.Current;
                                    // The lateral being extended is excluded by object ID, because
                                    // its own buffer always intersects it.
                                    if (nObjectID == pLateralFeature.GetObjectID())
                                        continue;
                                    pLateralBuffer = GeometryEngine.Instance.Buffer(
                                        pLateralFeature.GetShape(), rValveLatDistance);
                                    pPipeCursor = await LayerWrapper.Search(pPipeLayer, pLateralBuffer, SpatialRelationship.Intersects);
                                    if (null != pPipeCursor)
                                    {
                                        while(pPipeCursor.MoveNext())
                                        {
                                            Feature pPipeFeature = (Feature)pPipeCursor.Current;
                                            sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);
                                            Polyline pLatLine2 = (Polyline)pLateralFeature.GetShape();
                                            // For a two-lateral path, the reported length is the
                                            // sum of both laterals. The connection point is the
                                            // end of the second lateral nearer to the found pipe.
                                            rTotalDistance += pLatLine.Length + pLatLine2.Length;
                                            MapPoint pPt = GetConnectedPoint(pLatLine2, (Polyline)pPipeFeature.GetShape());
                                            if (null == pPt)
                                                pPt = (MapPoint)pHydrantGeo;
                                            return new HydrantLateralInfo()
                                            {
                                                ConnectedPoint = new Vertix(pPt.X, pPt.Y),
                                                LateralLength = rTotalDistance,
                                                PipeID = sPipeID
                                            };


                                        }
                                        
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // No lateral led to a pipe within one extra hop, so the caller skips this hydrant.
            return null;
        }

    }
}
