/*
 * Builds a water-depth profile along a polyline from 2D mesh results. ReadOutput loads each mesh's
 * per-step outputs and maximum depth into MeshObjects. PopulateDataPoints and
 * PopulateGourndDataPointsAsync sample the line and tag each sample with the mesh polygon it falls
 * in; the ground pass also reads raster elevations and raises samples inside buildings.
 * UpdateWaterHead then copies depths into both point lists, either for TimeStep or for the worst
 * case, so it only has results to copy after ReadOutput and the sampling passes have run.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Info;
using CyneTra.Editor.Common.Topologies;
using CyneTra.Editor.Model;
using CyneTra.Editor.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// One ground-profile sample, taken from the elevation raster and possibly raised to a building
    /// roof.
    /// </summary>
    public class MeshGroundPoint
    {
        /// <summary>
        /// Distance measured along the polyline from its first vertex, not a straight-line
        /// distance.
        /// </summary>
        public double Distance { get; set; } 

        public double Elevation { get; set; }
        
        /// <summary>
        /// Water depth above this ground elevation, set by UpdateWaterHead and never negative.
        /// </summary>
        public double Depth { get; set; }

        public double Head { get { return Elevation + Depth; } }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// -1 means the sample lies in no mesh polygon; UpdateWaterHead skips such points.
        /// </summary>
        public long MeshID { get; set; } = -1;
    }

    /// <summary>
    /// One sample of the mesh water profile, with Elevation taken from the mesh's Z.
    /// </summary>
    public class MeshDataPoint
    {
        public long AssetId { get; set; }

        public double Distance { get; set; }

        public double Elevation { get; set; }

        public double Depth { get; set; }

        public double Head { get { return Elevation + Depth; } }
    }

    public class Asset2DProfileData
    {
        /// <summary>
        /// Keyed by mesh ID; every method here reads or fills these shared mesh objects.
        /// </summary>
        public Dictionary<long, MeshObject> MeshObjects { get; set; }
        public List<MeshDataPoint> MeshPoints { get; set; }

        public List<MeshGroundPoint> GroundPoints { get; set; }

        /// <summary>
        /// Index into each mesh's Outputs list that UpdateWaterHead reads when bWorstCase is false.
        /// </summary>
        public int TimeStep { get; set; }

        /// <summary>
        /// Rebuilds each mesh polygon on every call and returns the first mesh whose distance to
        /// the point is within 0.0001, so a point on an edge shared by two meshes goes to whichever
        /// the dictionary yields first.
        /// </summary>
        private MeshObject GetMeshObject(MapPoint pPt)
        {
            if (MeshObjects == null || MeshObjects.Count < 1) return null;

            foreach(var pKv in MeshObjects)
            {
                if (pKv.Value.Points == null || pKv.Value.Points.Count<1) continue;

                var polygon = ArcGIS.Core.Geometry.PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pKv.Value.Points));
                if (polygon == null) continue;
                var rDist=GeometryWrapper.GetDistance(pPt, polygon);
                // A distance of zero means the point is inside or on the polygon; the small
                // tolerance absorbs rounding.
                if (rDist <= 0.0001) return pKv.Value;
            }
            return null;
        }

        /// <summary>
        /// Must run before UpdateWaterHead, which depends on the Outputs and MaxDepth it fills.
        /// </summary>
        public bool ReadOutput(string sScenario)
        {
            var pInfo= AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return false;

            if (MeshObjects == null || MeshObjects.Count < 1) return false;

            var sDir = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true) + "2D";
            if (!File.Exists(sDir)) {return false;}

            foreach (var pKv in MeshObjects)
            {
                string sMsg = "";
                long nMeshId = pKv.Key;
                // Negative keys are skipped and keep whatever outputs they had.
                if (nMeshId < 0) continue;

                List<Dictionary<string, float>> arrOuts = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;
                // A failed read is reported for that mesh only; the loop continues and the method
                // still returns true.
                if (TwoDModelUtl.Read2DOutputTSData(nMeshId, pKv.Value.Z, ref rMaxDepth, ref arrOuts, ref sMsg, pInfo.FlowPrecision, 2) == false )
                {
                    ServiceModule.ShowMsg("Mesh "+nMeshId.ToString()+": "+sMsg , MessageCategory.Error);
                    continue;
                }
                pKv.Value.MaxDepth = rMaxDepth;
                pKv.Value.Outputs = arrOuts;
            }
            return true;
        }

        /// <summary>
        /// Depth stays unset here and is filled later by UpdateWaterHead.
        /// </summary>
        public async Task<bool> PopulateDataPoints(Polyline pPolyline)
        {
            try
            {
                if (pPolyline == null || pPolyline.Points.Count < 2) return false;

                await QueuedTask.Run(async () => {

                    int nNodeCount = pPolyline.Points.Count;
                    List<MeshDataPoint> pPoints = new List<MeshDataPoint>();
                    // Ten samples per polyline segment, at fractions 0, 0.1 … 0.9; a segment's end
                    // vertex is covered as the next segment's first sample, and the polyline's
                    // final vertex is not sampled.
                    int nSegCount = 10;
                    double rFromDist = 0;

                    for (int i = 1; i < nNodeCount; i++)
                    {
                        var pFromNode = pPolyline.Points[i - 1];
                        var pToNode = pPolyline.Points[i];
                        var rDist = GeometryWrapper.GetDistance(pFromNode, pToNode);

                        for (int j = 0; j < nSegCount; j++)
                        {
                            double rX = pFromNode.X + (j * (pToNode.X - pFromNode.X) / nSegCount);
                            double rY = pFromNode.Y + (j * (pToNode.Y - pFromNode.Y) / nSegCount);
                            var pMapPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rX, rY);
                            // For a 100-unit segment starting 250 units along the line, j = 3
                            // gives distance 250 + 30 = 280.
                            double rDistance = rFromDist + (j * rDist / nSegCount);

                            var pMesh = GetMeshObject(pMapPt);
                            // Samples outside every mesh are dropped, so MeshPoints can have gaps
                            // in distance.
                            if (pMesh == null) continue;

                            var pMeshDataPt = new MeshDataPoint();
                            pMeshDataPt.AssetId = pMesh.ID;
                            pMeshDataPt.Distance = rDistance;
                            pMeshDataPt.Elevation= pMesh.Z;
                            pPoints.Add(pMeshDataPt);
                        }
                        // Advances the running distance by the full segment length so the next
                        // segment's samples continue from this one's end.
                        rFromDist += GeometryWrapper.GetDistance(pFromNode, pToNode);
                    }
                    MeshPoints = pPoints;
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// With bWorstCase the peak depth from ReadOutput is used; otherwise the values at
        /// TimeStep.
        /// </summary>
        public bool UpdateWaterHead(bool bWorstCase)
        {
            if (MeshObjects == null || MeshObjects.Count < 1) return false;

            foreach (var pKv in MeshObjects)
            {
                MeshObject pMeshObj = pKv.Value;
                // Meshes with too few output steps are skipped and keep the depth they had before.
                if (pMeshObj.Outputs == null || pMeshObj.Outputs.Count <= TimeStep) continue;

                // Each output dictionary must hold all six keys; a missing key throws
                // KeyNotFoundException.
                pMeshObj.Depth = pMeshObj.Outputs[TimeStep]["Depth"];
                pMeshObj.Outflow = pMeshObj.Outputs[TimeStep]["Outflow"];
                pMeshObj.Velocity = pMeshObj.Outputs[TimeStep]["Velocity"];
                pMeshObj.Infiltration = pMeshObj.Outputs[TimeStep]["Infiltration"];
                pMeshObj.Rainfall = pMeshObj.Outputs[TimeStep]["Rainfall"];
                pMeshObj.Evaporation = pMeshObj.Outputs[TimeStep]["Evaporation"];
            }

            if(MeshPoints!=null)
            {
                foreach (var pPt in MeshPoints)
                {
                    if (!MeshObjects.ContainsKey(pPt.AssetId)) continue;

                    if (bWorstCase)
                        pPt.Depth = MeshObjects[pPt.AssetId].MaxDepth;
                    else
                        pPt.Depth = MeshObjects[pPt.AssetId].Depth;
                }
            }

            if (GroundPoints != null)
            {
                foreach (var pPt in GroundPoints)
                {
                    if (pPt.MeshID < 0) continue;

                    if (!MeshObjects.ContainsKey(pPt.MeshID)) continue;

                    // The water surface is mesh Z plus depth; e.g. Z 10 and depth 0.5 give 10.5,
                    // so ground at 10.2 gets depth 0.3.
                    double rVal = 0;
                    if (bWorstCase)

                        rVal = MeshObjects[pPt.MeshID].Z + MeshObjects[pPt.MeshID].MaxDepth;
                    else
                        rVal= MeshObjects[pPt.MeshID].Z + MeshObjects[pPt.MeshID].Depth;

                    pPt.Depth = rVal - pPt.Elevation;
                    // Ground above the water surface, such as a 11.0 roof against 10.5, would give
                    // -0.5 and is set to 0.
                    if(pPt.Depth<0) pPt.Depth =0;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the object ID of the first building within 0.1 of the point, or -1 when there is
        /// none or the dictionary is empty.
        /// </summary>
        private long GetBuildingObject(MapPoint pPt, Dictionary<long, Geometry> pBuildingDict)
        {
            if (pBuildingDict == null || pBuildingDict.Count < 1) return -1;
            foreach (var pKv in pBuildingDict)
            {
                var rDist = GeometryWrapper.GetDistance(pPt, pKv.Value);
                if (rDist <= 0.1) return pKv.Key;
            }
            return -1;
        }

        /// <summary>
        /// Returns false without a message when ground display is off, no elevation layer is set,
        /// or the raster cannot be found.
        /// </summary>
        public async Task<bool> PopulateGourndDataPointsAsync(Polyline pPolyline)
        {
            try
            {
                var pRegInfo= AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return false;

                if (!pRegInfo.ShowProfileGround) return false;

                string sRasterLayer = pRegInfo.ElevationLayer;
                if (string.IsNullOrEmpty(sRasterLayer)) return false;
                if (pPolyline == null || pPolyline.Points.Count < 2) return false;

                ArcGIS.Core.Data.Raster.Raster pRaster = null;

                var flayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (flayer != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        // The raster is obtained on the QueuedTask thread; any other failure in
                        // the method is reported and returns false.
                        pRaster = (flayer as RasterLayer).GetRaster();
                    });
                }
                if (pRaster == null) return false;

                FeatureLayer pBuildingLayer = null;
                Dictionary<long, Geometry> pBuildingDict = null;

                if (!string.IsNullOrEmpty(pRegInfo.BuildingLayer))
                    pBuildingLayer =LayerWrapper.GetFeatureLayer(pRegInfo.BuildingLayer);

                if (pBuildingLayer != null)
                {
                    // Only buildings that intersect the polyline are collected, which keeps the
                    // per-sample search short.
                    var pCursor= await LayerWrapper.Search(pBuildingLayer, pPolyline, SpatialRelationship.Intersects, "");
                    if (pCursor != null)
                    {
                        pBuildingDict = new Dictionary<long, Geometry>();
                        await QueuedTask.Run(() =>
                        {
                            // The cursor is iterated on the QueuedTask thread; features without a
                            // usable shape are left out.
                            while (pCursor.MoveNext())
                            {
                                var feat = pCursor.Current as Feature;
                                Geometry pGeo = feat.GetShape();
                                if (pGeo == null || pGeo.IsEmpty) continue;
                                pBuildingDict[feat.GetObjectID()] = pGeo;
                            }
                        });

                    }
                }

                await QueuedTask.Run(async () => {

                    int nNodeCount = pPolyline.Points.Count;
                    List<MeshGroundPoint> pPoints = new List<MeshGroundPoint>();
                    // Twenty samples per segment, twice the density of the mesh profile, so
                    // building edges show more sharply.
                    int nSegCount = 20;
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();
                    double rFromDist = 0;

                    // Roof elevation of the building being crossed; 0 means the walk is currently
                    // outside any building.
                    double rBuildingHead = 0;

                    for (int i = 1; i < nNodeCount; i++)
                    {
                        var pFromNode = pPolyline.Points[i - 1];
                        var pToNode = pPolyline.Points[i];
                        var rDist = GeometryWrapper.GetDistance(pFromNode, pToNode);
                        
                        for (int j = 0; j < nSegCount; j++)
                        {
                            double rX = pFromNode.X + (j * (pToNode.X - pFromNode.X) / nSegCount);
                            double rY = pFromNode.Y + (j * (pToNode.Y - pFromNode.Y) / nSegCount);
                            var pMapPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rX, rY); 
                            // Raster width and height are read once above and passed in for every
                            // sample.
                            double rElv = GISTools.GetPointElevation(pRaster, pMapPt,rRasterWidth,rRasterHeight,0);
                            double rDistance = rFromDist + (j * rDist / nSegCount);

                            MeshGroundPoint pMeshPt = new MeshGroundPoint()
                            {
                                Distance = rDistance,
                                Elevation = rElv
                            };
                            var pMeshObj = GetMeshObject(pMapPt);
                            if (pMeshObj != null)
                                pMeshPt.MeshID = pMeshObj.ID;
                            pPoints.Add(pMeshPt);

                            if(pBuildingDict!=null && pBuildingDict.Count>0)
                            {
                                // Runs before the building test, so the first sample that leaves a
                                // building is also drawn at roof height before the drop is added.
                                if (rBuildingHead > 0) pMeshPt.Elevation = rBuildingHead;
                                long nBuildingID = GetBuildingObject(pMapPt, pBuildingDict);
                                if (nBuildingID > -1)
                                {
                                    // On entering a building an extra point is added at the same
                                    // distance at roof height, drawing a vertical wall. E.g.
                                    // ground 5.2 with a building height of 3 gives 8.2.
                                    if (rBuildingHead <= 0)
                                    {
                                        rBuildingHead = rElv + pRegInfo.BuildingHeight;
                                        MeshGroundPoint pNewBuildingPt = new MeshGroundPoint()
                                        {
                                            Distance = rDistance,
                                            Elevation = rBuildingHead
                                        };
                                        pNewBuildingPt.MeshID = pMeshPt.MeshID;
                                        pPoints.Add(pNewBuildingPt);
                                    }
                                }
                                else
                                {
                                    // On leaving, an extra point at the same distance with the
                                    // raster elevation draws the wall back down, e.g. from 8.2 to
                                    // 5.1.
                                    if (rBuildingHead > 0)
                                    {
                                        MeshGroundPoint pLastBuildingPt = new MeshGroundPoint()
                                        {
                                            Distance = rDistance,
                                            Elevation = rElv
                                        };
                                        pLastBuildingPt.MeshID = pMeshPt.MeshID;
                                        pPoints.Add(pLastBuildingPt);
                                    }
                                    // The reset is not tied to segment ends, so a building
                                    // crossing a polyline vertex keeps its roof across the vertex.
                                    rBuildingHead = 0;
                                }
                            }
                        }
                        rFromDist += GeometryWrapper.GetDistance(pFromNode, pToNode);
                    }
                    GroundPoints = pPoints;
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            return true;
        }
    }
}
