/*
 * Builds a copy of a water network model in which each hydrant that has a fire-flow record becomes
 * its own junction, placed by splitting the pipe it serves. GetHydrantPipeSplitModel checks the
 * layers and fields, then reads hydrants through a cursor. It finds each hydrant's pipe either
 * from a hydrant attribute or by tracing lateral lines to the pipe layer (GetHydrantLatInfo), and
 * can sample an elevation raster. SplitByHydrant then cuts the pipe, adds junctions and lateral
 * pipes, and records every fragment of an original pipe in a shared split dictionary, so a later
 * hydrant on the same pipe is matched to its nearest fragment by GetClosestSplitPipe. The copied
 * model, the pipe and junction dictionaries and the split dictionary are changed together
 * throughout one run.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    public class FireflowUtl
    {
        #region GetHydrantPipeSplitModel

        /// <summary>
        /// Interpolates the elevation at the split point from the end-node elevations, weighting
        /// each end by the length of the opposite part. Lengths are straight chords between each
        /// part's first and last vertex, not path lengths. Example, forward with from Z=10, to
        /// Z=20, len1=30, len2=10: (10*10 + 30*20)/40 = 17.5, i.e. three quarters of the way toward
        /// the to node. If both chords are zero or the parts have fewer than two points, the plain
        /// average of the two end elevations is kept.
        /// </summary>
        private static double GetElevation(bool bForward, Polyline pPipePart1, Polyline pPipePart2, Vertix pFromPoint, Vertix pToPoint)
        {
            double elevation = (pFromPoint.Z + pToPoint.Z) / 2;

            int nPointCnt1 = pPipePart1.PointCount;
            int nPointCnt2 = pPipePart2.PointCount;

            double len1 = 0;
            double len2 = 0;
            if (nPointCnt1 > 1) len1 = GISTools.GetDistance(pPipePart1.Points[0], pPipePart1.Points[nPointCnt1 - 1]);
            if (nPointCnt2 > 1) len2 = GISTools.GetDistance(pPipePart2.Points[0], pPipePart2.Points[nPointCnt2 - 1]);
            double totalLength = len1 + len2;
            if (totalLength > 0)
            {
                if (bForward) elevation = (len2 * pFromPoint.Z + len1 * pToPoint.Z) / totalLength;
                else elevation = (len1 * pFromPoint.Z + len2 * pToPoint.Z) / totalLength;
            }
            return elevation;
        }
        /// <summary>
        /// Divides the modeled pipe length in proportion to the geometric length of the first part.
        /// Example: rTotalLen=100, part lengths 30 and 10 give 100*30/40 = 75. When both parts have
        /// zero length the result stays at half the total.
        /// </summary>
        private static float GetFirstPipeLength(float rTotalLen, Polyline pPipePart1, Polyline pPipePart2)
        {
            float length = rTotalLen / 2;
            float len1 = (float)GeometryEngine.Instance.Length(pPipePart1);
            float len2 = (float)GeometryEngine.Instance.Length(pPipePart2);
            float totalLen = len1 + len2;
            if (totalLen > 0) length = len1 * rTotalLen / totalLen;
            return length;
        }
        /// <summary>
        /// Inserts one hydrant into the model at pPipe, changing pModelInfo, both dictionaries and
        /// pPipeSplitDict in place. Returns false only when an end node ID is empty or missing from
        /// pJunctionDict; otherwise it returns true even when the geometry split fails and the
        /// hydrant is attached to the nearer end node instead. rHydrantElv of -9999 means no raster
        /// elevation, so one is interpolated; a negative rHydrantLatLen means the lateral length is
        /// measured from geometry.
        /// </summary>
        private static bool SplitByHydrant(WaterModelInfo pModelInfo, FireflowOption pFireflowOption, Dictionary<string, Pipe> pPipeDict, Dictionary<string, Junction> pJunctionDict, Dictionary<string, List<Pipe>> pPipeSplitDict,
                                           string sHydrantID, Geometry pHydrantGeometry, Geometry pPipeGeometry, Pipe pPipe, float rHydrantElv = -9999, float rHydrantLatLen = -1)
        {
            string sFromID = pPipe.FromNodeId;
            string sToID = pPipe.ToNodeId;

            if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) return false;
            if (!pJunctionDict.ContainsKey(sFromID) || !pJunctionDict.ContainsKey(sToID)) return false;

            Junction pFromJunction = pJunctionDict[sFromID];
            Vertix pFromPoint = new Vertix(pFromJunction.X, pFromJunction.Y, pFromJunction.Elevation);
            Junction pToJunction = pJunctionDict[sToID];
            Vertix pToPoint = new Vertix(pToJunction.X, pToJunction.Y, pToJunction.Elevation);
            Polyline pPipePart1 = null;
            Polyline pPipePart2 = null;
            float rTotalLen = pPipe.Length;
            bool bOK = GISTools.SplitAtPoint((Polyline)pPipeGeometry, (MapPoint)pHydrantGeometry, out pPipePart1, out pPipePart2, true);

            if (bOK)
            {
                // bForward is true when the geometry's first vertex is closer to the from node
                // than to the to node. The code then treats part one as the piece on the from-node
                // side when deciding which end the original pipe keeps.
                bool bForward = (GISTools.GetDistance(pFromPoint, ((Polyline)pPipeGeometry).Points[0]) < GISTools.GetDistance(pToPoint, ((Polyline)pPipeGeometry).Points[0]));

                float rNewElevation = rHydrantElv;
                // Only the -9999 sentinel triggers interpolation, so a real raster value is used
                // as given.
                if (rNewElevation == -9999) rNewElevation = (float)GetElevation(bForward, pPipePart1, pPipePart2, pFromPoint, pToPoint);

                // The first vertex of the second part is used as the split location for the new
                // junction.
                MapPoint pSplitPt = pPipePart2.Points[0];
                Junction pNewJunction = new Junction { Elevation = rNewElevation, X = pSplitPt.X, Y = pSplitPt.Y };
                // With laterals on, the junction on the main becomes CONNECT_<id>, and a separate
                // HYDRANT_<id> junction at the hydrant location is joined to it by a LATERAL_<id>
                // pipe. Its diameter, roughness and minor loss come from the fire-flow options.
                // Without laterals, the split junction itself is named HYDRANT_<id>.
                if (pFireflowOption.ApplyLateral)
                {
                    pNewJunction.AssetId = "CONNECT_" + sHydrantID;
                    Junction pLatJunction = new Junction { AssetId = "HYDRANT_" + sHydrantID, Elevation = rNewElevation, X = ((MapPoint)pHydrantGeometry).X, Y = ((MapPoint)pHydrantGeometry).Y };
                    pModelInfo.Junctions.Add(pLatJunction);
                    pJunctionDict[pLatJunction.AssetId] = pLatJunction;

                    float rLatLen = rHydrantLatLen;
                    if (rLatLen < 0) rLatLen = (float)GISTools.GetDistance(pSplitPt, (MapPoint)pHydrantGeometry);
                    // Laterals are never shorter than 5 length units, including when the hydrant
                    // lies on the pipe and the measured distance is 0.
                    if (rLatLen <= 5) rLatLen = 5;
                    Pipe pLatPipe = new Pipe { AssetId = "LATERAL_" + sHydrantID, FromNodeId = "CONNECT_" + sHydrantID, ToNodeId = "HYDRANT_" + sHydrantID, Diameter = (float)pFireflowOption.Diameter, Roughness = (float)pFireflowOption.Roughness, MinorLoss = (float)pFireflowOption.Loss, Length = rLatLen };
                    pModelInfo.Pipes.Add(pLatPipe);
                    pPipeDict[pLatPipe.AssetId] = pLatPipe;
                }
                else pNewJunction.AssetId = "HYDRANT_" + sHydrantID;
                pModelInfo.Junctions.Add(pNewJunction);
                pJunctionDict[pNewJunction.AssetId] = pNewJunction;

                // The original pipe object keeps its ID and is rewired to end, or start, at the
                // new junction. Its length and vertices are replaced by those of the first part.
                if (bForward) pPipe.ToNodeId = pNewJunction.AssetId;
                else pPipe.FromNodeId = pNewJunction.AssetId;
                pPipe.Length = GetFirstPipeLength(rTotalLen, pPipePart1, pPipePart2);
                // A zero result from the proportional split falls back to half the original
                // modeled length.
                if (pPipe.Length == 0) pPipe.Length = rTotalLen / 2;
                pPipe.Points = GISTools.GetVertixPoints(pPipePart1);

                // Fragment IDs are always built from the root pipe ID: removing any existing
                // _HYDSPLIT_ suffix means splitting P1_HYDSPLIT_H1 again for hydrant H2 yields
                // P1_HYDSPLIT_H2, not a nested ID. The same root ID keys pPipeSplitDict.
                string sOldID = pPipe.AssetId;
                if (sOldID.IndexOf("_HYDSPLIT_") >= 0) sOldID = StringHandling.GetFirstToken(sOldID, "_HYDSPLIT_");
                // The new fragment runs from the new junction to the untouched end node, takes the
                // remaining modeled length and copies the hydraulic properties of the pipe being
                // split.
                Pipe pSplitPipe = new Pipe { AssetId = sOldID + "_HYDSPLIT_" + sHydrantID, FromNodeId = bForward ? pNewJunction.AssetId : sFromID, ToNodeId = bForward ? sToID : pNewJunction.AssetId, Diameter = pPipe.Diameter, Roughness = pPipe.Roughness, MinorLoss = pPipe.MinorLoss, Length = rTotalLen - pPipe.Length, Points = GISTools.GetVertixPoints(pPipePart2) };
                // The 5-unit floor can make the two fragment lengths add up to more than the
                // original length.
                if (pSplitPipe.Length < 5) pSplitPipe.Length = 5;
                pModelInfo.Pipes.Add(pSplitPipe);
                pPipeDict[pSplitPipe.AssetId] = pSplitPipe;
                // On the first split of a root pipe, the original pipe object is registered too,
                // so the list holds every fragment currently in the model.
                if (!pPipeSplitDict.ContainsKey(sOldID))
                {
                    pPipeSplitDict[sOldID] = new List<Pipe>();
                    pPipeSplitDict[sOldID].Add(pPipe);
                }
                pPipeSplitDict[sOldID].Add(pSplitPipe);
            }
            else
            {
                // Fallback when the pipe can't be cut at the hydrant: the hydrant is tied to
                // whichever end node is nearer in plan, and that node's elevation is used.
                double frmDistance = GISTools.GetDistance(pFromPoint, (MapPoint)pHydrantGeometry);
                double toDistance = GISTools.GetDistance(pToPoint, (MapPoint)pHydrantGeometry);
                bool bFrm = frmDistance < toDistance;
                float rElevation = bFrm ? (float)pFromPoint.Z : (float)pToPoint.Z;

                float rLateralLen = rHydrantLatLen;
                if (rLateralLen < 0) rLateralLen = bFrm ? (float)frmDistance : (float)toDistance;
                if (rLateralLen < 5) rLateralLen = 5;
                // With laterals, a HYDRANT_ junction at the hydrant is linked to the nearer end
                // node. Without them, the pipe is left unchanged and the nearer junction is only
                // tagged through its Description.
                if (pFireflowOption.ApplyLateral)
                {
                    Junction pNewJunction = new Junction { AssetId = "HYDRANT_" + sHydrantID, Elevation = rElevation, X = ((MapPoint)pHydrantGeometry).X, Y = ((MapPoint)pHydrantGeometry).Y };
                    pModelInfo.Junctions.Add(pNewJunction);
                    pJunctionDict[pNewJunction.AssetId] = pNewJunction;
                    Pipe pLatPipe = new Pipe { AssetId = "LATERAL_" + sHydrantID, FromNodeId = bFrm ? sFromID : sToID, ToNodeId = "HYDRANT_" + sHydrantID, Diameter = (float)pFireflowOption.Diameter, Roughness = (float)pFireflowOption.Roughness, MinorLoss = (float)pFireflowOption.Loss, Length = rLateralLen };
                    pModelInfo.Pipes.Add(pLatPipe);
                    pPipeDict[pLatPipe.AssetId] = pLatPipe;
                }
                else
                {
                    if (bFrm)
                    {
                        if (pJunctionDict.ContainsKey(sFromID)) pJunctionDict[sFromID].Description = "HYDRANT_" + sHydrantID;
                    }
                    else
                    {
                        if (pJunctionDict.ContainsKey(sToID)) pJunctionDict[sToID].Description = "HYDRANT_" + sHydrantID;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Picks the fragment whose geometry, rebuilt from its stored vertices, lies nearest the
        /// given point. A single-entry list is returned without measuring. Distances of 99999 or
        /// more never replace the initial choice, so index 0 wins in that case.
        /// </summary>
        private static Pipe GetClosestSplitPipe(List<Pipe> pPipeList, Geometry pHydrantPt)
        {
            int nPipePartCnt = 0;
            if (pPipeList == null || pHydrantPt == null) return null;
            nPipePartCnt = pPipeList.Count;
            if (nPipePartCnt == 1) return pPipeList[0];

            int nMinIndex = 0;
            double minDist = 99999;
            for (int i = 0; i < nPipePartCnt; i++)
            {
                Polyline pPipeGeo = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipeList[i].Points));
                double rDist = GeometryWrapper.GetDistance(pHydrantPt, pPipeGeo);
                if (rDist < minDist)
                {
                    minDist = rDist;
                    nMinIndex = i;
                }
            }
            return pPipeList[nMinIndex];
        }

        /// <summary>
        /// Returns a new model with hydrants inserted, or null after showing an error when a
        /// required layer or field can't be found, or when the worker is cancelled. The input model
        /// is not changed. pFFDmdDict is used only to choose which hydrants to insert, by hydrant
        /// ID.
        /// </summary>
        public static async Task<WaterModelInfo> GetHydrantPipeSplitModel(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e, WaterModelInfo pWaterModelInfo, FireflowOption pFireflowOption, Dictionary<string, FireflowRecord> pFFDmdDict)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            // The hydrant pipe ID field name must be set in both connection modes, although only
            // the non-RECALCULATE mode reads it.
            if (string.IsNullOrEmpty(pFireflowOption.HydrantLayer)) { ServiceModule.ShowMsg("Hydrant layer is empty.", MessageCategory.Error); return null; }
            if (string.IsNullOrEmpty(pFireflowOption.HydrantIDFld)) { ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Error); return null; }
            if (string.IsNullOrEmpty(pFireflowOption.HydrantPipeIDFld)) { ServiceModule.ShowMsg("Hydrant Pipe ID field is empty.", MessageCategory.Error); return null; }
            FeatureLayer pHydrantLayer = pHydrantLayer = LayerWrapper.GetFeatureLayer(pFireflowOption.HydrantLayer);

            if (pHydrantLayer == null) { ServiceModule.ShowMsg("The hydrant layer is empty.", MessageCategory.Error); return null; }
            int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pFireflowOption.HydrantIDFld);
            if (nHydrantIDField < 0) { ServiceModule.ShowMsg("Could not find hydrant ID field.", MessageCategory.Error); return null; }

            FeatureLayer pHydrantLaterLyr = null;
            FeatureLayer pPipeLayer = null;
            int nHydrantPipeIDField = -1;
            int nHydrantLatLenField = -1;
            int nPipeIDFld = -1;
            // RECALCULATE mode finds each hydrant's pipe spatially, so it needs the pipe layer,
            // its asset ID field and the lateral layer. The other mode reads the pipe ID, and
            // optionally a lateral length, straight from hydrant attributes.
            if (pFireflowOption.HydrantConnectMethod == HydrantConnectMethod.RECALCULATE)
            {
                pPipeLayer = AssetModule.AssetModule.GetPipeLayer();
                if (pPipeLayer == null) { ServiceModule.ShowMsg("The pipe layer is empty.", MessageCategory.Error); return null; }
                string sPipeIdFld = pRegInfo.GetPipeAssetIDField();
                if (string.IsNullOrEmpty(sPipeIdFld)) { ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error); return null; }
                nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIdFld);
                if (nPipeIDFld < 0) { ServiceModule.ShowMsg("Could not find pipe ID field.", MessageCategory.Error); return null; }

                if (string.IsNullOrEmpty(pFireflowOption.HydrantLatLayer)) { ServiceModule.ShowMsg("Hydrant lateral layer is empty.", MessageCategory.Error); return null; }
                pHydrantLaterLyr = LayerWrapper.GetFeatureLayer(pFireflowOption.HydrantLatLayer);
                if (pHydrantLaterLyr == null) { ServiceModule.ShowMsg("The hydrant lateral layer is invalid.", MessageCategory.Error); return null; }
            }
            else
            {
                nHydrantPipeIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pFireflowOption.HydrantPipeIDFld);
                if (nHydrantPipeIDField < 0) { ServiceModule.ShowMsg("Could not find hydrant pipe ID field.", MessageCategory.Error); return null; }
                if (!string.IsNullOrWhiteSpace(pFireflowOption.HydrantLatLenFld))
                {
                    nHydrantLatLenField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pFireflowOption.HydrantLatLenFld);
                    if (nHydrantLatLenField < 0) { ServiceModule.ShowMsg("Could not find hydrant lateral length field.", MessageCategory.Error); return null; }
                }
            }
            RowCursor pAssetCursor = null;
            int nTotalHydrant = 0;
            // The record count sizes the progress bar and sets the divisor of the percentage, so
            // an empty layer is rejected here.
            pAssetCursor = await LayerWrapper.Search(pHydrantLayer);
            long totalRec = await LayerWrapper.GetCount(pHydrantLayer);
            nTotalHydrant = (int)totalRec;
            if (pAssetCursor == null || nTotalHydrant < 1) { ServiceModule.ShowMsg("The hydrant layer is empty or invalid.", MessageCategory.Error); return null; }

            Raster pRaster = null;
            // The elevation raster is optional; an invalid one shows an error but processing
            // continues with interpolated elevations.
            if (!string.IsNullOrEmpty(pRegInfo.ElevationLayer))
            {
                RasterLayer pRasterLyr = LayerWrapper.GetRasterLayer(pRegInfo.ElevationLayer);
                if (pRasterLyr != null) await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => { pRaster = pRasterLyr.GetRaster(); });
                if (pRaster == null)
                {
                    ServiceModule.ShowMsg("Elevation layer '" + pRegInfo.ElevationLayer + "' is invalid.", MessageCategory.Error);
                }
            }
            if (worker != null) { frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nTotalHydrant; frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding hydrants to the network..."; }
            // A JSON serialize and deserialize round trip makes a deep copy, so every change below
            // affects only pModelInfo and not pWaterModelInfo.
            WaterModelInfo pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false); //All pipes
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            //Clear description
            foreach (KeyValuePair<string, Pipe> item in pPipeDict) { item.Value.Description = ""; }
            foreach (KeyValuePair<string, Junction> item in pJunctionDict) { item.Value.Description = ""; }

            Dictionary<string, List<Pipe>> pPipeSplitDict = new Dictionary<string, List<Pipe>>();
            int nCounter = 0;
            bool bCancel = false;
            double rRasterWidth = 0;
            double rRasterHeight = 0;
            // Cursor iteration, geometry work and raster sampling run inside one QueuedTask;
            // raster width and height are read once here and reused for every hydrant.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }
                while (pAssetCursor.MoveNext())
                {
                    if (worker != null) { if (worker.CancellationPending) { e.Cancel = true; bCancel = true; break; } }
                    // The percentage is computed before the counter is incremented and reported
                    // only when it rises. Example: 200 hydrants and nCounter 50 give 25.
                    int nPercentComplete = (100 * nCounter) / nTotalHydrant;
                    if (worker != null) { if (nPercentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached) { frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = nPercentComplete; worker.ReportProgress(nPercentComplete); } }
                    nCounter++;
                    Feature pHydrantFeature = (Feature)pAssetCursor.Current;
                    string sHydrantID = StringHandling.DBObj2Str(pHydrantFeature[nHydrantIDField]);
                    if (string.IsNullOrWhiteSpace(sHydrantID)) continue;
                    // Hydrants without a fire-flow record are skipped, so they add no junctions or
                    // pipes.
                    if (!pFFDmdDict.ContainsKey(sHydrantID)) continue; //Hydrant flow is empty

                    Geometry pHydrantGeometry = pHydrantFeature.GetShape();
                    if (pHydrantGeometry == null || pHydrantGeometry.IsEmpty) continue;
                    string sPipeID = "";
                    HydrantLateralInfo pHydrantLatInfo = null;
                    if (pFireflowOption.HydrantConnectMethod == HydrantConnectMethod.RECALCULATE)
                    {
                        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                        {
                            // Spatial lookup of the lateral chain and the pipe it reaches; a
                            // hydrant with no such chain is skipped.
                            pHydrantLatInfo = await GetHydrantLatInfo(pHydrantLaterLyr, pPipeLayer, pHydrantGeometry, nPipeIDFld, pRegInfo.EditValveLatDist);
                        });
                        if (pHydrantLatInfo == null) continue;
                        sPipeID = pHydrantLatInfo.PipeID;
                    }
                    else sPipeID = StringHandling.DBObj2Str(pHydrantFeature[nHydrantPipeIDField]);
                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    // The pipe must be in the model and active; otherwise the hydrant is ignored.
                    if (!pPipeDict.ContainsKey(sPipeID)) continue;  //not modeled
                    if (!pPipeDict[sPipeID].Active) continue;       //not active

                    Pipe pPipe;
                    // A pipe already cut by an earlier hydrant is represented by several
                    // fragments, so the one nearest the lateral's connection point, or the hydrant
                    // itself, is cut instead.
                    if (pPipeSplitDict.ContainsKey(sPipeID))
                    {
                        if (pHydrantLatInfo != null && pHydrantLatInfo.ConnectedPoint != null)
                        {
                            Vertix pPt = pHydrantLatInfo.ConnectedPoint;
                            pPipe = GetClosestSplitPipe(pPipeSplitDict[sPipeID], MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y));
                        }
                        else pPipe = GetClosestSplitPipe(pPipeSplitDict[sPipeID], pHydrantGeometry);
                    }
                    else
                    {
                        pPipe = pPipeDict[sPipeID];
                    }
                    if (pPipe == null) continue;
                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    if (!pJunctionDict.ContainsKey(sFromID) || !pJunctionDict.ContainsKey(sToID)) continue;
                    // Geometry comes from the model pipe's stored vertices, which SplitByHydrant
                    // replaces on each cut, so fragments are split along their own shortened
                    // shapes.
                    Polyline pPipeGeometry = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                    if (pPipeGeometry == null || pPipeGeometry.IsEmpty) continue;

                    // -9999 is the sentinel SplitByHydrant treats as having no raster elevation.
                    float rHydrantElv = -9999;
                    if (pRaster != null) rHydrantElv = (float)GISTools.GetPointElevation(pRaster, (MapPoint)pHydrantGeometry, rRasterWidth, rRasterHeight);
                    if (pFireflowOption.HydrantConnectMethod == HydrantConnectMethod.RECALCULATE)
                    {
                        MapPoint pConnectedPt;
                        // In RECALCULATE mode the pipe is cut where the lateral meets it, and the
                        // traced lateral length is multiplied by the registry's LengthScale before
                        // use.
                        if (pHydrantLatInfo.ConnectedPoint != null)
                        {
                            Vertix pPt = pHydrantLatInfo.ConnectedPoint;
                            pConnectedPt = MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y);
                        }
                        else pConnectedPt = (MapPoint)pHydrantGeometry;
                        float rLatLen = (float)(pHydrantLatInfo.LateralLength * pRegInfo.LengthScale);
                        bool bOK = SplitByHydrant(pModelInfo, pFireflowOption, pPipeDict, pJunctionDict, pPipeSplitDict, sHydrantID, pConnectedPt, pPipeGeometry, pPipe, rHydrantElv, rLatLen);
                    }
                    else
                    {
                        // -1 tells SplitByHydrant to measure the lateral length from geometry when
                        // no length field is configured.
                        float rLateralLen = -1;
                        if (nHydrantLatLenField >= 0)
                        {
                            rLateralLen = StringHandling.DBObj2Float(pHydrantFeature[nHydrantLatLenField]);
                        }
                        bool bOK = SplitByHydrant(pModelInfo, pFireflowOption, pPipeDict, pJunctionDict, pPipeSplitDict, sHydrantID, pHydrantGeometry, pPipeGeometry, pPipe, rHydrantElv, rLateralLen);
                    }
                }
            });
            // On cancellation the partly built copy is discarded.
            if (bCancel) return null;
            return pModelInfo;
        }
        /// <summary>
        /// Returns the polyline endpoint farther from pPt, comparing squared distances since only
        /// their order matters. Ties return the first vertex, and an empty polyline returns pPt
        /// itself.
        /// </summary>
        private static MapPoint GetOtherPoint(Polyline pPolyline, MapPoint pPt)
        {
            if (pPolyline.PointCount < 1) return pPt;

            MapPoint pFirstPt = pPolyline.Points[0];
            MapPoint pSecondPt = pPolyline.Points[pPolyline.PointCount - 1];
            double d1 = (pPt.X - pFirstPt.X) * (pPt.X - pFirstPt.X) + (pPt.Y - pFirstPt.Y) * (pPt.Y - pFirstPt.Y);
            double d2 = (pPt.X - pSecondPt.X) * (pPt.X - pSecondPt.X) + (pPt.Y - pSecondPt.Y) * (pPt.Y - pSecondPt.Y);
            if (d1 < d2) return pSecondPt;
            return pFirstPt;
        }
        /// <summary>
        /// Returns the lateral endpoint closer to the pipe line, taken as where the lateral joins
        /// the main; on a tie the last vertex is returned. An empty lateral gives null.
        /// </summary>
        private static MapPoint GetConnectedPoint(Polyline pLatline, Polyline pPipeLine)
        {
            if (pLatline.PointCount < 1) return null;

            MapPoint pFirstPt = pLatline.Points[0];
            MapPoint pSecondPt = pLatline.Points[pLatline.PointCount - 1];
            double d1 = GeometryWrapper.GetDistance(pFirstPt, pPipeLine);
            double d2 = GeometryWrapper.GetDistance(pSecondPt, pPipeLine);
            if (d1 < d2) return pFirstPt;
            return pSecondPt;
        }
        /// <summary>
        /// Traces from a hydrant to the pipe it feeds. Laterals within rValveLatDistance of the
        /// hydrant are searched, and for each one the pipes within that distance are searched. The
        /// first pipe found ends the search and gives its ID, the lateral length and the lateral's
        /// far end as the connection point. When a lateral reaches no pipe, laterals touching it
        /// are tried once more, one hop only. Returns null when no pipe is reached.
        /// </summary>
        private static async Task<HydrantLateralInfo> GetHydrantLatInfo(FeatureLayer pLateralLayer, FeatureLayer pPipeLayer, Geometry pHydrantGeo, int nPipeIDFld, double rValveLatDistance = 0.1)
        {
            double rTotalDistance = 0;
            string sPipeID = "";

            if (pLateralLayer == null) return null;
            Geometry pBuffer = GeometryEngine.Instance.Buffer(pHydrantGeo, rValveLatDistance);
            RowCursor pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer);
            if (pCursor == null) return null;

            while (pCursor.MoveNext())
            {
                Feature pFeature = (Feature)pCursor.Current;
                Polyline pLatLine = (Polyline)pFeature.GetShape();
                long nObjectID = pFeature.GetObjectID();
                Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pFeature.GetShape(), rValveLatDistance);
                RowCursor pPipeCursor = await LayerWrapper.Search(pPipeLayer, pLateralBuffer);
                if (pPipeCursor == null) continue;
                bool bFoundPipe = false;
                while (pPipeCursor.MoveNext())
                {
                    // Because the method returns on the first pipe found, the reported length is
                    // just this one lateral's length.
                    rTotalDistance += pLatLine.Length;
                    Row pCustomFeature = pPipeCursor.Current;
                    sPipeID = StringHandling.DBObj2Str(pCustomFeature[nPipeIDFld]);
                    MapPoint pPt = GetOtherPoint(pLatLine, (MapPoint)pHydrantGeo);
                    if (pPt == null) pPt = (MapPoint)pHydrantGeo;
                    return new HydrantLateralInfo { ConnectedPoint = new Vertix(pPt.X, pPt.Y, 0), LateralLength = rTotalDistance, PipeID = sPipeID };
                }
                //Not found matched pipe, maybe multiple lateral lines. 
                if (!bFoundPipe)
                {
                    RowCursor pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer);
                    if (pLateralCursor == null) continue;
                    while (pLateralCursor.MoveNext())
                    {
                        Feature pLateralFeature = (Feature)pLateralCursor.Current;
                        // The lateral's own buffer finds the lateral itself, so it is skipped by
                        // object ID.
                        if (nObjectID == pLateralFeature.GetObjectID()) continue;

                        pLateralBuffer = GeometryEngine.Instance.Buffer(pLateralFeature.GetShape(), rValveLatDistance);
                        pPipeCursor = await LayerWrapper.Search(pPipeLayer, pLateralBuffer);
                        if (pPipeCursor == null) continue;
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipeFeature = (Feature)pPipeCursor.Current;
                            sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);
                            Polyline pLatLine2 = (Polyline)pLateralFeature.GetShape();
                            // Adds the first and second laterals' lengths together.
                            rTotalDistance += pLatLine.Length + pLatLine2.Length;
                            // For the second lateral, the connection point is its endpoint nearest
                            // the found pipe, not simply its far end.
                            MapPoint pPt = GetConnectedPoint(pLatLine2, (Polyline)pPipeFeature.GetShape());
                            if (pPt == null) pPt = (MapPoint)pHydrantGeo;
                            return new HydrantLateralInfo { ConnectedPoint = new Vertix(pPt.X, pPt.Y, 0), LateralLength = rTotalDistance, PipeID = sPipeID };
                        }
                    }
                }
            }
            #endregion
            // No lateral near the hydrant led to a pipe within the search distance.
            return null;
        }

    }
}
