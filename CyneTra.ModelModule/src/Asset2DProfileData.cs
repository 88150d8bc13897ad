/*
 * Builds the data behind a 2D profile chart across a model mesh. It samples points along a drawn
 * polyline and matches each one to the mesh cell it lies in, reads each mesh's time-series output
 * from the scenario's 2D output file, and turns a chosen time step, or the maximum depth, into
 * water depths at the sampled points. PopulateDataPoints fills MeshPoints with mesh-cell
 * elevations. PopulateGourndDataPointsAsync fills GroundPoints from an elevation raster and raises
 * the line to a building top where samples fall on building features. Both need MeshObjects set
 * first. ReadOutput must fill each mesh's outputs before UpdateWaterHead can copy the TimeStep
 * values and set Depth on both point lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using System.IO;
using CyneTra.AssetModule.Utl;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Data.Raster;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// One sampled ground point on the profile; Depth is the water above Elevation, set by
    /// UpdateWaterHead, so Head is the water surface level, e.g. Elevation 10.2 and Depth 0.3 give
    /// Head 10.5.
    /// </summary>
    public class MeshGroundPoint
    {
        public double Distance
        {
            get;
            set;
        }
        public double Elevation
        {
            get;
            set;
        }
        public double Depth
        {
            get;
            set;
        } = 0;
        public double Head
        {
            get
            {
                return Elevation + Depth;
            }
        }
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// 在模型网格中，该ID为网格ID (-1表示不存在于任何一个网格中)
        /// </summary>
        public long MeshID
        {
            get;
            set;
        } = -1;
    }
    /// <summary>
    /// One profile sample tied to a mesh cell by AssetId; Elevation is the cell's Z and Depth is
    /// filled later by UpdateWaterHead, so Head is the cell's water level at that distance.
    /// </summary>
    public class MeshDataPoint
    {
        public long AssetId
        {
            get;
            set;
        }
        public double Distance
        {
            get;
            set;
        }
        public double Elevation
        {
            get;
            set;
        }
        public double Depth
        {
            get;
            set;
        } = 0;
        public double Head
        {
            get
            {
                return Elevation + Depth;
            }
        }
    }
    public class ProfileAssetLabelPoint
    {
        public double Distance
        {
            get;
            set;
        }
        public double Elevation
        {
            get;
            set;
        }
        public int MarkerSize
        {
            get;
            set;
        }
        public string Label
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Holds the mesh dictionary, the sampled profile lists and the selected time step, and fills
    /// the lists in place for charting.
    /// </summary>
    public class Asset2DProfileData
    {
        public GraphOptionInfo Options { get; set; }
        /// <summary>
        /// Keyed by mesh ID; every lookup in this class, from sampling to depth updates, goes
        /// through this dictionary.
        /// </summary>
        public Dictionary<long,MeshObject> MeshObjects { get; set; }
        public List<MeshDataPoint> MeshPoints
        { get; set; }
        public List<MeshGroundPoint> GroundPoints
        { get; set; }
        public List<LinkDataPoint> ConduitPoints { get; set; }
        public List<ProfileAssetLabelPoint> ConduitLabelPoints { get; set; }
        public List<NodeDataPoint> ManholePoints
        { get; set; }
        public Dictionary<string, List<Dictionary<string, float>>> ManholeOutputs
        { get; set; }
        /// <summary>
        /// Index into each mesh's Outputs list; a negative value or one past the end leaves that
        /// mesh's current values untouched.
        /// </summary>
        public int TimeStep
        {
            get;
            set;
        }
        /// <summary>
        /// Scans meshes in dictionary order and rebuilds each polygon on every call, returning the
        /// first whose distance to the point is within 0.0001, so a point on a shared edge goes to
        /// whichever mesh is enumerated first; returns null when there are no meshes or no match.
        /// </summary>
        private MeshObject GetMeshObject(MapPoint pPt)
        {
            if (this.MeshObjects == null || MeshObjects.Count < 1) return null;
            foreach (KeyValuePair<long, MeshObject> pEntry in MeshObjects)
            {
                if (pEntry.Value.Points == null || pEntry.Value.Points.Count < 1) continue;
                Polygon pPg = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pEntry.Value.Points));

                if (pPg == null)
                {
                    continue;
                }
                double rVal = GeometryWrapper.GetDistance(pPt, pPg);
                if (rVal <= 0.0001)
                    return pEntry.Value;
            }
            return null;
        }
        public bool ReadOutput(string sScenario)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;
            if (this.MeshObjects == null || this.MeshObjects.Count < 1) return false;
            // The output file path is the scenario output path with "2D" appended; a missing file
            // fails the whole read, while a failed read for one mesh is only reported and the
            // method still returns true.
            string sNotes = AssetService.GetInstance().GetModelOutputPath(sScenario) + "2D";
            if (!File.Exists(sNotes))
            {
                return false;
            }
            foreach (KeyValuePair<long, MeshObject> pEntry in this.MeshObjects)
            {
                string sErr = "";
                long nID = pEntry.Key;
                // Negative mesh keys are skipped and get no outputs.
                if (nID < 0) continue;
                List<Dictionary<string, float>> pData = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;
                // The mesh's Z is passed in, and rMaxDepth, pData and sErr are filled by
                // reference.
                if (!TwoDModelUtl.Read2DOutputTSData(nID, pEntry.Value.Z, ref rMaxDepth, ref pData, ref sErr, pAssetRegInfo.FlowPrecision, 2))
                {
                    ServiceModule.ShowMsg("Mesh " + nID.ToString() + ": " + sErr, MessageCategory.Error, null);
                }
                else
                {
                    // Only a successful read replaces MaxDepth and Outputs, so a mesh whose read
                    // failed keeps whatever values it had before.
                    pEntry.Value.MaxDepth = rMaxDepth;
                    pEntry.Value.Outputs = pData;
                }
            }
            return true;
        }
        /// <summary>
        /// populate data points from pPolyline which represents a 2d profile in model view
        /// </summary>
        public async Task<bool> PopulateDataPoints(Polyline pPolyline)
        {
            try
            {
                // At least two vertices are needed to form one segment to sample.
                if (pPolyline == null || pPolyline.Points.Count < 2) return false;
                // Geometry work runs on the ArcGIS Pro worker thread through QueuedTask.Run.
                await QueuedTask.Run(async () => 
                {
                    int nNodeCount = pPolyline.Points.Count;
                    List<MeshDataPoint> pPoints = new List<MeshDataPoint>();
                    // Each segment is split into 10 equal steps with j from 0 to 9, so a segment's
                    // end vertex is sampled only as the next segment's start and the last vertex
                    // is never sampled; a segment from (0,0) to (100,0) starting at distance 50
                    // yields x = 0, 10 … 90 at distances 50, 60 … 140.
                    int nSegCount = 10;
                    double rFromDist = 0;
                    for (int i = 1; i < nNodeCount; i++)
                    {
                        MapPoint pFromNode = pPolyline.Points[i - 1];
                        MapPoint pToNode = pPolyline.Points[i];
                        double rDist = GeometryWrapper.GetDistance(pFromNode, pToNode);
                        for (int j = 0; j < nSegCount; j++)
                        {
                            double rX = pFromNode.X + j * (pToNode.X - pFromNode.X) / nSegCount;
                            double rY = pFromNode.Y + j * (pToNode.Y - pFromNode.Y) / nSegCount;
                            MapPoint pMapPt = MapPointBuilderEx.CreateMapPoint(rX, rY);
                            double rDistance = rFromDist + j * rDist / nSegCount;

                            // Samples outside every mesh are dropped, so MeshPoints can have gaps
                            // along the distance axis or be empty.
                            MeshObject pMesh = GetMeshObject(pMapPt);
                            if (pMesh == null)
                                continue;
                            MeshDataPoint pMeshDataPt = new MeshDataPoint();
                            pMeshDataPt.AssetId = pMesh.ID;
                            pMeshDataPt.Distance = rDistance;
                            pMeshDataPt.Elevation = pMesh.Z;
                            pPoints.Add(pMeshDataPt);
                        }
                        // Accumulates the distance along the line so the next segment's samples
                        // continue from this segment's end.
                        rFromDist += GeometryWrapper.GetDistance(pFromNode, pToNode);
                    }
                    // The list is replaced only after all segments are done; every Depth stays 0
                    // until UpdateWaterHead runs.
                    this.MeshPoints = pPoints;
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return false;
            }
            return true;
        }
        public bool UpdateWaterHead(bool bWorstCase)
        {
            if (this.MeshObjects == null || MeshObjects.Count < 1) return false;
            foreach (KeyValuePair<long, MeshObject> pEntry in this.MeshObjects)
            {
                MeshObject pObj = pEntry.Value;
                // A mesh without outputs, or one whose output list is shorter than TimeStep + 1,
                // keeps its previous values.
                if (pObj.Outputs == null || this.TimeStep < 0 || pObj.Outputs.Count <= this.TimeStep) continue;
                pObj.Depth = pObj.Outputs[TimeStep]["Depth"];
                pObj.Outflow = pObj.Outputs[TimeStep]["Outflow"];
                pObj.Velocity= pObj.Outputs[TimeStep]["Velocity"];
                pObj.Infiltration = pObj.Outputs[TimeStep]["Infiltration"];
                pObj.Rainfall = pObj.Outputs[TimeStep]["Rainfall"];
                pObj.Evaporation = pObj.Outputs[TimeStep]["Evaporation"];
            }
            if (this.MeshPoints != null)
            {
                foreach (MeshDataPoint pDataPt in this.MeshPoints)
                {
                    if (!MeshObjects.ContainsKey(pDataPt.AssetId)) continue;
                    // Worst case uses the MaxDepth read by ReadOutput instead of the depth at the
                    // selected time step.
                    if (bWorstCase)
                        pDataPt.Depth = MeshObjects[pDataPt.AssetId].MaxDepth;
                    else
                        pDataPt.Depth = MeshObjects[pDataPt.AssetId].Depth;
                }
            }
            if (this.GroundPoints != null)
            {
                foreach (MeshGroundPoint pDataPt in this.GroundPoints)
                {
                    // Ground points outside any mesh keep their current Depth.
                    if (pDataPt.MeshID < 0) continue;
                    if (!MeshObjects.ContainsKey(pDataPt.MeshID)) continue;
                    double rZ = 0;
                    if (bWorstCase)
                    {
                        // The water surface is the mesh Z plus its depth, and ground depth is that
                        // surface minus the ground elevation, clamped at 0: mesh Z 12.0 with depth
                        // 0.5 gives a surface of 12.5, so ground at 12.3 gets 0.2 and a building
                        // top at 13.0 gets 0.
                        rZ = MeshObjects[pDataPt.MeshID].Z + MeshObjects[pDataPt.MeshID].MaxDepth;
                    }
                    else
                    {
                        rZ = MeshObjects[pDataPt.MeshID].Z + MeshObjects[pDataPt.MeshID].Depth;
                    }
                    pDataPt.Depth = rZ - pDataPt.Elevation;
                    if (pDataPt.Depth < 0) pDataPt.Depth = 0;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the object ID of the first building within 0.1 map units of the point, or -1
        /// when there are no buildings or none is that close.
        /// </summary>
        private long GetBuildingObject(MapPoint pPt, Dictionary<long, ArcGIS.Core.Geometry.Geometry> pBuildingDict)
        {
            if (pBuildingDict == null || pBuildingDict.Count < 1) return -1;

            foreach (KeyValuePair<long, Geometry> pEntry in pBuildingDict)
            {
                double rVal = GeometryWrapper.GetDistance(pPt, pEntry.Value);
                if (rVal <= 0.1)
                    return pEntry.Key;
            }
            return -1;
        }
        /// <summary>
        /// populate ground points from pPolyline representing 2d profile in model view
        /// </summary>
        public async Task<bool> PopulateGourndDataPointsAsync(Polyline pPolyline)
        {
            try
            {
                // A ground profile is built only when ShowProfileGround is true and an elevation
                // layer is named; otherwise the method returns false and GroundPoints is left
                // unchanged.
                if (this.Options == null || !this.Options.ShowProfileGround.GetValueOrDefault())
                {
                    return false;
                }
                string sLayerName = this.Options.ElevationLayer;
                if (string.IsNullOrEmpty(sLayerName))
                {
                    return false;
                }
                if (pPolyline == null || pPolyline.Points.Count < 2) return false;
                Raster pRaster = null;
                // Takes the first raster layer with that name in the active map, searching inside
                // group layers as well.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sLayerName, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    await QueuedTask.Run(() =>
                         {
                             pRaster = pRasterLayer.GetRaster();
                         });
                }
                if (pRaster == null) return false;
                Dictionary<long, Geometry> pBuildingDict = null;
                FeatureLayer pBuildingLayer = null;
                if (!string.IsNullOrEmpty(this.Options.BuildingLayer))
                    pBuildingLayer = LayerWrapper.GetFeatureLayer(this.Options.BuildingLayer);
                if (pBuildingLayer != null)
                {
                    // Only building features that intersect the profile line are collected, keyed
                    // by object ID, and empty shapes are skipped.
                    RowCursor pCursor = await LayerWrapper.Search(pBuildingLayer, pPolyline, SpatialRelationship.Intersects, "");
                    if (pCursor != null)
                    {
                        pBuildingDict = new Dictionary<long, Geometry>();
                        await QueuedTask.Run(() =>
                        {
                            while (pCursor.MoveNext())
                            {
                                ArcGIS.Core.Data.Feature pFeature = (ArcGIS.Core.Data.Feature)pCursor.Current;
                                Geometry pGeometry = pFeature.GetShape();
                                if (pGeometry == null || pGeometry.IsEmpty) continue;
                                pBuildingDict[pFeature.GetObjectID()] = pGeometry;
                            }
                        });
                    }
                }
                await QueuedTask.Run(async () => 
                {
                    int nNodeCount = pPolyline.Points.Count;
                    List<MeshGroundPoint> pPoints = new List<MeshGroundPoint>();
                    // The ground is sampled at 20 steps per segment, twice as densely as the mesh
                    // points.
                    int nSegCount = 20;
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();
                    double rFromDist = 0;
                    // While the walk is inside a building this holds the building's top elevation,
                    // which is fixed from the terrain at the first inside sample; 0 means the walk
                    // is outside.
                    double rBuildingElev = 0; //building layer record top elevation
                    for (int i = 1; i < nNodeCount; i++)
                    {
                        MapPoint pFromNode = pPolyline.Points[i - 1];
                        MapPoint pToNode = pPolyline.Points[i];
                        double rDist = GeometryWrapper.GetDistance(pFromNode, pToNode);
                        for (int j = 0; j < nSegCount; j++)
                        {
                            double rX = pFromNode.X + j * (pToNode.X - pFromNode.X) / nSegCount;
                            double rY = pFromNode.Y + j * (pToNode.Y - pFromNode.Y) / nSegCount;
                            ArcGIS.Core.Geometry.MapPoint pMapPt = MapPointBuilderEx.CreateMapPoint(rX, rY);
                            // The terrain elevation at the sample is read from the raster using
                            // its pixel width and height.
                            double rZ = GISTools.GetPointElevation(pRaster, pMapPt, rRasterWidth, rRasterHeight);
                            double rDistance = rFromDist + j * rDist / nSegCount;
                            MeshGroundPoint pGroundPt = new MeshGroundPoint()
                            {
                                Distance = rDistance,
                                Elevation = rZ
                            };
                            MeshObject pMesh = GetMeshObject(pMapPt);
                            if (pMesh != null) pGroundPt.MeshID = pMesh.ID;
                            pPoints.Add(pGroundPt);
                            // With terrain 10 and BuildingHeight 6, the first sample inside a
                            // building gives (d,10) and then (d,16) as a vertical wall, later
                            // inside samples are raised to 16, and the first sample outside gives
                            // (e,16) and then (e, terrain) as the step down.
                            if (pBuildingDict != null && pBuildingDict.Count > 0)
                            {
                                // The raise happens before the building lookup, so the first
                                // sample inside keeps its terrain elevation and the first sample
                                // after leaving still takes the top.
                                if (rBuildingElev > 0) pGroundPt.Elevation = rBuildingElev;
                                long nID = GetBuildingObject(pMapPt, pBuildingDict);
                                if (nID > -1)
                                {
                                    if (rBuildingElev <= 0)
                                    {
                                        rBuildingElev = rZ + this.Options.BuildingHeight.GetValueOrDefault();
                                        MeshGroundPoint pBldgPt = new MeshGroundPoint()
                                        {
                                            Distance = rDistance,
                                            Elevation = rBuildingElev
                                        };
                                        // The extra wall point inherits the sample's mesh so
                                        // UpdateWaterHead can give it a depth too.
                                        pBldgPt.MeshID = pGroundPt.MeshID;
                                        pPoints.Add(pBldgPt);
                                    }
                                }
                                else
                                {
                                    if (rBuildingElev > 0)
                                    {
                                        MeshGroundPoint pBldgPt = new MeshGroundPoint()
                                        {
                                            Distance = rDistance,
                                            Elevation = rZ
                                        };
                                        pBldgPt.MeshID = pGroundPt.MeshID;
                                        pPoints.Add(pBldgPt);
                                    }
                                    // Leaving a building resets the state so the next building
                                    // starts a new wall.
                                    rBuildingElev = 0;
                                }
                            }
                           
                        }
                        // Adds the segment length so distances continue along the polyline.
                        rFromDist += GeometryWrapper.GetDistance(pFromNode, pToNode);
                    }
                    // GroundPoints is replaced only when the walk finishes; its depths stay 0
                    // until UpdateWaterHead runs.
                    this.GroundPoints = pPoints;
                });
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and reported as false, with GroundPoints left
                // as it was.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return false;
            }
            return true;
        }
    }
}
