/*
 * Connects a 2D surface-flow mesh model to the active ArcGIS Pro map. It opens the model, graph
 * and profile dialogs and selects mesh cells. It builds a TriangleNet input polygon from the first
 * 2D area's boundary plus void, special-meshing, break-line and wall layers. It then writes the
 * triangles to a "Mesh" feature class in the project's output geodatabase, gives triangles
 * elevation, roughness, depth and infiltration, links junctions, point sources and boundary lines
 * to cells, and loads binary results into the layer for display. The methods share one rule: a
 * cell's MeshID equals its triangle's position in the mesh's triangle enumeration, because
 * CreateMeshAsync writes that position and the later lookups index triangles and results by it.
 * Geodatabase reads and writes run inside QueuedTask.Run.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using TriangleNet.IO;
using TriangleNet.Geometry;
using TriangleNet.Topology;
using TriangleNet.Meshing;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using Point = TriangleNet.Geometry.Point;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Static helpers only; the class keeps no fields. Its methods communicate through the map's
    /// "Mesh" layer, the TriangleNet polygon and mesh passed between them, and the info objects
    /// they fill in.
    /// </summary>
    public class TwoDModelUtl
    {
        /// <summary>
        /// Launch 2D model dialog
        /// </summary>
        public static void Launch2DModel()
        {
            // Need Sewer 2D license
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
            {
                // The licence check runs before any dialog is built, so an ineligible user gets
                // only this error.
                ServiceModule.ShowMsg("This function requires an AquaTwin Sewer 2D license.", MessageCategory.Error, null);
                return;
            }

            // The model editing dialog is modal; its chosen time step is read back only after it
            // closes.
            frmEdit2DModel frmModel = new frmEdit2DModel();
            // A failed Init aborts without showing the dialog or touching the active time step.
            if (!frmModel.Init())
                return;

            frmModel.ShowDialog();

            // The active time step is pushed to the document window only when that window exists.
            if (DocWinData.Instance != null)
            {
                // A value of -1 is turned into 0, so the document window never receives a negative
                // step; for example, -1 becomes step 0 and 7 stays 7.
                int nTimeStep = (int)frmModel.m_nTimeStep;
                if (nTimeStep == -1) nTimeStep = 0;
                DocWinData.Instance.SetActiveTimeStep(nTimeStep);
            }
        }

        /// <summary>
        /// Launch 2D graph dialog
        /// </summary>
        public async static void Launch2DGraph(object pDataInfo)
        {
            // This is async void, so callers cannot await it or see its failures. Every branch
            // needs the "Mesh" layer, so its absence stops the method before any selection or
            // dialog work.
            FeatureLayer pLayer = GetMeshLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", MessageCategory.Error, null);
                return;
            }

            // The selection check applies only when no data object is passed. A supplied object is
            // assumed to already describe which cells to graph.
            if (pDataInfo == null)
            {
                bool bSelected = await LayerWrapper.HasSelection(pLayer);
                if (!bSelected)
                {
                    ServiceModule.ShowMsg("Please select some mesh cells to show 2D multiple graphs.", MessageCategory.Error, null);
                    return;
                }
            }

            frmAsset2DGraphMultiple frm = new frmAsset2DGraphMultiple();

            // Only a GraphInfo is passed to the dialog's initialiser. Any other non-null object
            // falls through to the parameterless InitAsync, and in that case the selection check
            // above has also been skipped.
            if (pDataInfo != null && (pDataInfo is GraphInfo))
            {
                // If the dialog cannot initialise from the given GraphInfo, nothing is shown.
                if (!await frm.InitAsync((GraphInfo)pDataInfo))
                    return;
            }
            else
            {
                if (!await frm.InitAsync())
                    return;
            }

            // The multi-cell graph dialog is shown modally once initialisation succeeds.
            frm.ShowDialog();
        }

        /// <summary>
        /// Launch 2D profile graph dialog
        /// </summary>
        public async static void Launch2DProfile(object pDataInfo)
        {
            // This is async void like Launch2DGraph. The mesh layer must exist before a profile
            // path is built.
            FeatureLayer pLayer = GetMeshLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", MessageCategory.Error, null);
                return;
            }

            // The profile path comes either from a GraphInfo's stored points or from a line the
            // user traces live on the map.
            Polyline pPolyline = null;
            // Check whether selection feature exists
            if (pDataInfo != null)
            {
                // A non-null data object is cast straight to GraphInfo, so any other type throws
                // here.
                GraphInfo pGraphInfo = (GraphInfo)pDataInfo;
                List<MapPoint> pPts = AssetModule.GISTools.GetMapPoints(pGraphInfo.Points);
                // A polyline needs at least two points; with fewer, the user is told the path is
                // empty.
                if (pPts == null || pPts.Count < 2)
                {
                    ServiceModule.ShowMsg("2D profile path is empty.", MessageCategory.Error, null);
                    return;
                }
                pPolyline = PolylineBuilderEx.CreatePolyline(pPts);
            }
            else
            {
                // Any running live selection is cancelled before the user is asked to trace a new
                // line, so two sessions do not overlap.
                AssetModule.AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please trace a line on the map to create 2D profile.", MessageCategory.Error, null);

                // Start a LiveSelect
                var pGeometry = AssetModule.AssetModule.GetLiveSelectLine();
                // Got the feature geometry?
                if (pGeometry == null)
                    return;

                // The live-select result is taken to be a polyline; a null result already returned
                // above.
                pPolyline = (Polyline)pGeometry;
            }

            // This is a final guard for both branches: the path must exist and hold at least two
            // points before anything is drawn.
            if (pPolyline == null || pPolyline.Points == null || pPolyline.Points == null || pPolyline.Points.Count < 2)
                return;

            // The profile path is drawn on the map before the dialog opens, so the user can see
            // which line is graphed.
            AssetModule.AssetModule.DrawLine(pPolyline);

            // Launch 2D graph dialog
            frmAsset2DGraphProfile frm = new frmAsset2DGraphProfile();

            // The dialog starts at the model's current active time step, so the profile matches
            // what the map is showing.
            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            if (!await frm.InitAsync(nTimeStep, pPolyline))
                return;

            // The profile dialog is shown modally only after a successful InitAsync.
            frm.ShowDialog();
        }

        /// <summary>
        /// Add 2D Mesh Cells to selection
        /// </summary>
        /// <param name="bAddAsset">If True: Add to current selection; if False: Remove from current selection</param>
        public async static Task<bool> AddMeshSelection(Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            // With no geometry there is nothing to search with, so the method reports false and
            // leaves the selection alone.
            if (pGeometry == null)
                return false;

            // Check if all parameters are set.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            // A missing asset registration also stops the selection, although nothing below reads
            // it.
            if (pAssetReginfo == null)
                return false;

            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            // point
            if (pGeometry is MapPoint)
            {
                // A clicked point has no area, so it is buffered by 3 units of its spatial
                // reference. The search then hits the cell under the click, or a cell whose edge
                // lies within that distance.
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            // rectangle
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.RectangleByTwoClicksOrDrag)
            {
                // For rectangle selection the relation becomes Contains, so only cells wholly
                // inside the box are taken. Lines, polygons and points keep Intersects.
                nSpatilRelate = SpatialRelationship.Contains;
            }

            // Get layer
            FeatureLayer pLayer = GetMeshLayer();
            // The method returns false when no mesh layer exists or when the layer is hidden. A
            // hidden layer is never selected into.
            if (pLayer == null)
                return false;

            // Check if layer is visable
            if (!pLayer.IsVisible)
                return false;

            // When adding, a non-negative nOverwriteCombineMethod is cast to
            // SelectionCombinationMethod and used instead of the user's current selection
            // environment setting.
            if (bAddAsset)
            {
                // For example, passing the integer value of SelectionCombinationMethod.New
                // replaces the selection no matter what the environment says.
                if (nOverwriteCombineMethod >= 0)
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                else
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
            }
            else
            {
                // Removing always uses Subtract, so matching cells leave the current selection and
                // nothing is added.
                await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Subtract, nSpatilRelate);
            }

            // True means a search was issued, not that any cell matched.
            return true;
        }

        /// <summary>
        /// Select a Mesh and return the Mesh info
        /// </summary>
        public async static Task<AssetInfo> SelectAMesh(Geometry pGeometry = null, bool bReadAttributes = true, bool bFlash = true, bool bZoom = false, bool bReadID = true)
        {
            // SelectAMesh shares AddMeshSelection's geometry handling, but returns the first
            // matching cell as an AssetInfo instead of changing the selection.
            if (pGeometry == null)
                return null;

            // Check if all parameters are set.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            // A missing asset registration returns null before any search.
            if (pAssetReginfo == null)
                return null;

            // A point is buffered by 3 units so a click finds a cell. A rectangle uses Contains,
            // so a box selects only cells fully inside it.
            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            // point
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            // rectangle
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.RectangleByTwoClicksOrDrag)
            {
                nSpatilRelate = SpatialRelationship.Contains;
            }

            // Get layer
            FeatureLayer pLayer = GetMeshLayer();
            // No layer, or a hidden layer, yields null, just as no hit does.
            if (pLayer == null)
                return null;

            // Check if layer is visable
            if (!pLayer.IsVisible)
                return null;

            // The search result is taken as a RowCursor. A null cursor means the search produced
            // nothing to read.
            var myPair = await LayerWrapper.Search(pLayer, pSearchGeo, nSpatilRelate);
            RowCursor pRowCursor = myPair;

            if (pRowCursor == null)
                return null;

            // Every AssetInfo returned here is typed as a 2D mesh asset.
            int nAssetType = (int)SewerAssetType.TwoDMesh;
            long nAssetIndex = 0;

            // Reading rows, reading attributes and flashing the feature all run on the ArcGIS
            // worker thread through QueuedTask.Run.
            return await QueuedTask.Run(async () =>
            {
                // Only the first row is used, because the loop body always returns. With no rows,
                // the method returns null.
                while (pRowCursor.MoveNext())
                {
                    nAssetIndex++;

                    var pFeature = pRowCursor.Current as Feature;
                    // If the first row is not a Feature, the method gives up and returns null
                    // rather than trying the next row.
                    if (pFeature == null)
                        return null;

                    AssetInfo pAssetInfo = new AssetInfo();
                    pAssetInfo.AssetType = nAssetType;
                    // The ID and geometry are filled only when attributes or the ID are requested.
                    // With both flags false, the result carries just the asset type.
                    if (bReadAttributes || bReadID)
                    {
                        string sID = "";
                        // If the layer has no MeshID field, the ID stays empty, and ReadAssetData
                        // still runs with that empty ID.
                        int nFldIndex = pFeature.FindField("MeshID");
                        if (nFldIndex > -1)
                            sID = StringHandling.DBObj2Str(pFeature["MeshID"]);

                        if (bReadAttributes)
                            await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, pFeature, "Mesh");
                        pAssetInfo.AssetID = sID;
                        // The feature's shape is attached so callers can draw or zoom to the
                        // chosen cell.
                        pAssetInfo.SetGeometry(pFeature.GetShape());
                    }

                    // Zoom and flash are independent options and are applied after the attributes
                    // are read.
                    if (bZoom)
                        AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
                    if(bFlash)
                        MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());

                    return pAssetInfo;
                }

                return null;
            });
        }

        /// <summary>
        /// Get Vertex Point List
        /// </summary>
        /// <param name="Points"></param>
        public static List<Vertex> GetVertexPoints(List<Vertix> Points)
        {
            // GetVertexPoints converts stored Vertix points into TriangleNet vertices. A null list
            // gives null, and an empty list gives an empty list.
            if (Points == null)
                return null;

            List<Vertex> pVertexes = new List<Vertex>();
            foreach (Vertix p in Points)
            {
                // Only X and Y are copied; no marker or attribute is set on the new vertex.
                pVertexes.Add(new Vertex(p.X, p.Y));
            }

            return pVertexes;
        }
        
        /// <summary>
        /// Get Vertex Point List
        /// </summary>
        /// <param name="pPolygon"></param>
        public static List<Vertex> GetVertexPoints(Polygon pPolygon, int nDecimal = 1)
        {
            // This overload walks polygon.Points, which runs through every part in order. A
            // multipart polygon is therefore flattened into one vertex list.
            if (pPolygon == null)
                return null;
            
            List<Vertex> pVertexes = new List<Vertex>();
            foreach (MapPoint p in pPolygon.Points)
            {
                // The coordinates are copied unchanged. The vertex keeps the polygon's own units
                // and spatial reference.
                pVertexes.Add(new Vertex(p.X,p.Y));
            }
            
            return pVertexes;
        }
        /// <summary>
        /// Get Vertex Point List
        /// </summary>
        /// <param name="pPolyline"></param>
        public static List<Vertex> GetVertexPoints(Polyline pPolyline, int nDecimal = 1)
        {
            // The polyline overload flattens all parts into one list, so callers split multipart
            // lines into single-part polylines before calling it.
            if (pPolyline == null)
                return null;
            
            List<Vertex> pVertexes = new List<Vertex>();
            foreach (MapPoint p in pPolyline.Points)
            {
                // Vertices keep their order along the line, which the contour built from them
                // relies on for segment order.
                pVertexes.Add(new Vertex(p.X,p.Y));
            }
            
            return pVertexes;
        }
        
        /// <summary>
        /// Contour is a thin factory over TriangleNet's Contour. The label becomes the contour's
        /// boundary marker, and the convex flag tells TriangleNet whether the ring may be treated
        /// as convex when it looks for an interior point.
        /// </summary>
        public static Contour Contour(List<Vertex> points, int label = 0, bool bConvex = true)
        {
            return new Contour(points, label, bConvex);
        }

        /// <summary>
        /// Add void polygons to the 2D boundary polygon
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pPoly"></param>
        public async static Task<Polygon> AddVoidPolygons(TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            // AddVoidPolygons returns null on every early guard before the boundary is built. Once
            // the boundary exists, it returns that boundary, changed or unchanged.
            Polygon pNew2DPoly = null;
            if (MapView.Active == null || MapView.Active.Map == null)
                return pNew2DPoly;

            // Only the first 2D area is used, both for the boundary and for its boundary type.
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0)
                return pNew2DPoly;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (p2DArea.Points == null)
                return pNew2DPoly;
                
            // p2DPolygon stays the original boundary and is used for the searches and the Within
            // tests. pNew2DPoly, built from the same points below, is the copy that gets cut or
            // given extra vertices.
            Polygon p2DPolygon = PolygonBuilderEx.CreatePolygon(CyneTra.AssetModule.GISTools.GetMapPoints(p2DArea.Points));
            if (p2DPolygon == null)
            {
                ServiceModule.ShowMsg("2D Polygon is empty.", MessageCategory.Error, null);
                return pNew2DPoly;
            }
            
            // A second polygon is built from the same points so that editing it never changes the
            // geometry used to decide containment.
            pNew2DPoly = PolygonBuilderEx.CreatePolygon(CyneTra.AssetModule.GISTools.GetMapPoints(p2DArea.Points));
            if (pNew2DPoly == null)
            {
                ServiceModule.ShowMsg("2D boundary is empty.", MessageCategory.Error, null);
                return pNew2DPoly;
            }
            
            // With no void layers, the unchanged boundary is returned and pPoly gets no holes.
            if (pModelInfo.VoidLayers == null || pModelInfo.VoidLayers.Count == 0)
                return pNew2DPoly;

            // pNewPolyline is the boundary as a line. Vertices of clipped voids are inserted into
            // it and the polygon is rebuilt from it at the end, so the boundary and the hole edges
            // share vertices.
            bool bAddNewVertix = false;
            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(((Polygon)pNew2DPoly).Points);
            // The layer lookups, cursor reads and geometry edits all run on the worker thread.
            await QueuedTask.Run(async () =>
            {
                foreach (VoidLayer pVoid in pModelInfo.VoidLayers)
                {
                    if (String.IsNullOrWhiteSpace(pVoid.Layer))
                        continue;
                
                    // The layer is found by name across the map, taking the first feature layer of
                    // that name. A missing layer is reported and skipped, not treated as fatal.
                    FeatureLayer pLayer = MapView.Active.Map.FindLayers(pVoid.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + pVoid.Layer + ".", MessageCategory.Error, null);
                        continue;
                    }

                    // Void layers must hold polygons; other layers are reported and skipped.
                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolygon)
                    {
                        ServiceModule.ShowMsg(pVoid.Layer + " is not a polygon layer.", MessageCategory.Error, null);
                        continue;
                    }
                    
                    // Only void features touching the original 2D boundary are read.
                    var myPair = await LayerWrapper.Search(pLayer, p2DPolygon, SpatialRelationship.Intersects);
                    RowCursor pRowCursor = myPair;
                    
                    if (pRowCursor == null)
                        continue;
                        
                    // Each void feature is either cut away from the boundary, added as a clipped
                    // hole, or added as a hole lying wholly inside.
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = pRowCursor.Current as Feature;
                        // Null or empty shapes are skipped before any geometry test.
                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty)
                            continue;

                        // Edit the 2D boundary polygon and combine with the feature polygon
                        if (!GeometryEngine.Instance.Within(pPolygon, p2DPolygon))
                        {
                            // For Outside_Include areas, a void crossing the edge is subtracted
                            // from the boundary itself instead of becoming a hole. The type is the
                            // same for every feature, so this branch and the vertex-inserting
                            // branch never mix in one call, and the rebuild at the end cannot undo
                            // a subtraction.
                            if (p2DArea.Type == BoundaryType.Outside_Include)
                            {
                                pNew2DPoly = (Polygon)GeometryEngine.Instance.Difference(pNew2DPoly, pPolygon);
                            }
                            else
                            {
                                // Otherwise the crossing void is clipped to the current boundary,
                                // and only the part inside becomes a hole.
                                pPolygon = (Polygon)GeometryEngine.Instance.Intersection(pNew2DPoly, pPolygon);
                                if(pPolygon == null)
                                    continue;
                                // Get edges and vertexes
                                List<Vertex> pPoints = GetVertexPoints(pPolygon, 1);
                                if (pPoints == null || pPoints.Count < 1)
                                    continue;
                                // Passing true adds the contour as a hole. TriangleNet finds a
                                // point inside it and leaves that area without triangles; its
                                // segments carry marker 1.
                                pPoly.Add(Contour(pPoints, 1, true), true);

                                // Add new vertexes
                                foreach (Vertex pVertex in pPoints)
                                {
                                    // Each hole vertex is measured against the boundary line. A
                                    // vertex already on the line (distance 0) or one unit or
                                    // farther away is left alone. For example, a vertex 0.4 units
                                    // off is inserted into pNewPolyline, while distances of 0 and
                                    // 1.5 are not.
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        // InsertAPoint returns the updated line through its out
                                        // parameter. The flag records that the boundary must be
                                        // rebuilt.
                                        if (CyneTra.AssetModule.GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Get edges and vertexes
                            List<Vertex> pPoints = GetVertexPoints(pPolygon, 1);
                            if (pPoints == null || pPoints.Count < 1)
                                continue;
                            // Do not need to insert points
                            pPoly.Add(Contour(pPoints, 1, false), true);
                        }
                    }
                }

                // Add new vertexes
                if (bAddNewVertix)
                {
                    // The polygon is rebuilt from the line's points only when a vertex was
                    // actually inserted.
                    pNew2DPoly = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });
            
            // The caller should pass this result on as the boundary for the next Add step.
            return pNew2DPoly;
        }
        
        /// <summary>
        /// Combine the 2D boundary polygon with specail meshing polygon
        /// </summary>
        /// <param name="p2DPolygon"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="pPoly"></param>
        public async static Task<Polygon> AddMeshPolygons(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly, double rTolerance = 0)
        {
            // AddMeshPolygons returns the incoming boundary unchanged on every guard, so a call
            // with nothing to add is harmless.
            if (MapView.Active == null || MapView.Active.Map == null)
                return p2DPolygon;

            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0)
                return p2DPolygon;
            // Only the first 2D area is read here; p2DArea supplies the fallback triangle area.
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.MeshAreaLayers == null || pModelInfo.MeshAreaLayers.Count == 0)
                return p2DPolygon;

            // pNewPolyline collects extra boundary vertices from clipped mesh areas, in the same
            // way as AddVoidPolygons.
            bool bAddNewVertix = false;
            bool bIntersected = false;
            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(((Polygon)p2DPolygon).Points);
            await QueuedTask.Run(async () =>
            {
                // The index starts at 1 and is raised before any skip check, so it always follows
                // list position. The first entry gets 2, the second 3, and so on.
                // PopulateMeshElevationAsync relies on this when it reads pMeshAreaList[Label -
                // 2]. For example, with [A, B] where only B uses special meshing, B's region id is
                // 3, and 3 - 2 points back to B.
                int nLayerIndex = 1;
                foreach (MeshAreaLayer pMeshArea in pModelInfo.MeshAreaLayers)
                {
                    nLayerIndex++; 

                    if (String.IsNullOrWhiteSpace(pMeshArea.Layer))
                        continue;

                    // Only special-meshing layers are inserted as regions here. The other
                    // mesh-area layers are applied after triangulation by PostProcessMeshAsync.
                    if (!pMeshArea.SpecialMeshing)
                        continue;
                        
                    FeatureLayer pLayer = MapView.Active.Map.FindLayers(pMeshArea.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + pMeshArea.Layer + ".", MessageCategory.Error, null);
                        continue;
                    }

                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolygon)
                    {
                        ServiceModule.ShowMsg(pMeshArea.Layer + " is not a polygon layer.", MessageCategory.Error, null);
                        continue;
                    }
                    
                    // Only area features that touch the boundary are read.
                    var myPair = await LayerWrapper.Search(pLayer, p2DPolygon, SpatialRelationship.Intersects);
                    RowCursor pRowCursor = myPair;
                    
                    if (pRowCursor == null)
                        continue;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = pRowCursor.Current as Feature;
                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty)
                            continue;

                        // With a positive tolerance, each area is simplified first, which can drop
                        // small detail. If simplification empties the shape, it is skipped.
                        if (rTolerance > 0)
                        {
                            pPolygon = GeometryWrapper.Simplify(pPolygon, rTolerance);
                            if (pPolygon == null || pPolygon.IsEmpty)
                                continue;
                        }
                        
                        // Edit the 2D boundary polygon and combine with the feature polygon
                        bIntersected = false;
                        // An area crossing the boundary is clipped to it, and bIntersected marks
                        // it so its vertices are later inserted into the boundary.
                        if (!GeometryEngine.Instance.Within(pPolygon, p2DPolygon))
                        {
                            // Intersect
                            pPolygon = (Polygon)GeometryEngine.Instance.Intersection(pPolygon, p2DPolygon);
                            bIntersected = true;
                        }

                        // Split Polygon
                        List<Polygon> PolygonList = GeometryWrapper.GetRings(pPolygon);
                        if (PolygonList == null)
                            continue;
                        int nPart = PolygonList.Count;

                        if (nPart < 1)
                            continue;

                        // Each ring is added as a non-hole contour with marker 0, so its edges
                        // become constraints that triangles may not cross.
                        for (int i = 0; i < nPart; i++)
                        {
                            Polygon pNewPolygon = PolygonList[i];
                            if (pNewPolygon == null)
                                continue;

                            // Get edges and vertexes
                            List<Vertex> pPoints = GetVertexPoints(pNewPolygon, 1);
                            if (pPoints == null || pPoints.Count < 1)
                                continue;

                            Contour pContour = Contour(pPoints, 0, false);
                            pPoly.Add(pContour, false);

                            // A point inside the ring is needed to seed the region.
                            Point pPt = pContour.FindInteriorPoint(5, 0.00002);
                            // The region's id (the layer index) becomes the Label of the triangles
                            // inside it. Its area value limits the triangle size there.
                            if (pMeshArea.SpecialMeshing)
                                pPoly.Regions.Add(new RegionPointer(pPt.X, pPt.Y, nLayerIndex, pMeshArea.MaxTriangleArea));
                            else
                                pPoly.Regions.Add(new RegionPointer(pPt.X, pPt.Y, nLayerIndex, p2DArea.MaxTriangleArea));

                            // Add new vertices
                            if (bIntersected)
                            {
                                // Add new vertexes
                                foreach (Vertex pVertex in pPoints)
                                {
                                    // As with voids, a ring vertex is inserted into the boundary
                                    // line only when it lies off the line but within one unit of
                                    // it.
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (CyneTra.AssetModule.GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Add new vertexes
                if (bAddNewVertix)
                {
                    // The boundary is rebuilt only if any vertex was inserted; otherwise the
                    // incoming polygon is returned as it was.
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }
        
        /// <summary>
        /// Combine the 2D boundary polygon with break lines
        /// </summary>
        /// <param name="p2DPolygon"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="pPoly"></param>
        public async static Task<Polygon> AddBreakLines(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            // AddBreakLines returns the incoming boundary unchanged on every guard.
            if (MapView.Active == null || MapView.Active.Map == null)
                return p2DPolygon;

            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0)
                return p2DPolygon;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.BreakLineLayers == null || pModelInfo.BreakLineLayers.Count == 0)
                return p2DPolygon;

            // pNewPolyline gathers the vertices of clipped break lines for insertion into the
            // boundary.
            bool bAddNewVertix = false;
            bool bIntersected = false;
            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(((Polygon)p2DPolygon).Points);
            await QueuedTask.Run(async () =>
            {
                // Each break-line layer is handled in turn. Missing layers and non-polyline layers
                // are reported and skipped.
                foreach (BreakLineLayer pBreakLine in pModelInfo.BreakLineLayers)
                {
                    if (String.IsNullOrWhiteSpace(pBreakLine.Layer))
                        continue;

                    FeatureLayer pLayer = MapView.Active.Map.FindLayers(pBreakLine.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + pBreakLine.Layer + ".", MessageCategory.Error, null);
                        continue;
                    }

                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline)
                    {
                        ServiceModule.ShowMsg(pBreakLine.Layer + " is not a polyline layer.", MessageCategory.Error, null);
                        continue;
                    }

                    // Only lines touching the boundary are read.
                    var myPair = await LayerWrapper.Search(pLayer, p2DPolygon, SpatialRelationship.Intersects);
                    RowCursor pRowCursor = myPair;
                    
                    if (pRowCursor == null)
                        continue;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = pRowCursor.Current as Feature;
                        Polyline pPolyline = (Polyline)pFeature.GetShape();
                        if (pPolyline == null || pPolyline.IsEmpty)
                            continue;

                        // Edit the 2D boundary polygon and combine with the feature polyline
                        bIntersected = false;
                        // A line wholly inside the boundary is used as one piece. A crossing line
                        // is clipped, and its part count decides how many pieces to add.
                        int nPart = 1;
                        if (!GeometryEngine.Instance.Within(pPolyline, p2DPolygon))
                        {
                            // Intersect
                            pPolyline = (Polyline)GeometryEngine.Instance.Intersection(pPolyline, p2DPolygon);
                            bIntersected = true;
                            // For example, a line crossing the boundary twice can clip into two
                            // parts, and each is added separately.
                            nPart = pPolyline.PartCount;
                        }

                        for (int i = 0; i < nPart; i++)
                        {
                            Polyline pPartPolyline ;
                            // A single part uses the polyline directly. Otherwise each part is
                            // copied into its own polyline so GetVertexPoints does not join
                            // separate parts.
                            if(nPart == 1)
                                pPartPolyline = pPolyline;
                            else
                                pPartPolyline = PolylineBuilderEx.CreatePolyline(pPolyline.Parts[i]);

                            // Get edges and vertexes
                            List<Vertex> pPoints = GetVertexPoints(pPartPolyline, 1);
                            if (pPoints == null || pPoints.Count < 1)
                                continue;

                            // The break line becomes a non-hole contour with marker 0. Its
                            // vertices and segments are constraints the triangulation must
                            // respect.
                            Contour pContour = Contour(pPoints, 0, true);
                            pPoly.Add(pContour, false);

                            // Add new vertices
                            if (bIntersected)
                            {
                                // Add new vertexes
                                foreach (MapPoint pVertex in pPartPolyline.Points)
                                {
                                    // Vertices of clipped lines that lie near the boundary but not
                                    // on it are inserted into the boundary line. Points exactly on
                                    // it or one unit or more away are left alone.
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (CyneTra.AssetModule.GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Add new vertexes
                if (bAddNewVertix)
                {
                    // The boundary is rebuilt from the line's points only when a vertex was
                    // inserted.
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }
        
        /// <summary>
        /// Combine the 2D boundary polygon with walls
        /// </summary>
        /// <param name="p2DPolygon"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="pPoly"></param>
        public async static Task<Polygon> AddWallLines(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            // AddWallLines returns the incoming boundary unchanged on every guard. It needs the
            // wall layer's name and ID field, plus at least one wall line on the first 2D area.
            if (MapView.Active == null || MapView.Active.Map == null)
                return p2DPolygon;

            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0)
                return p2DPolygon;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.WallLayer == null || String.IsNullOrWhiteSpace(pModelInfo.WallLayer.Layer))
                return p2DPolygon;
            if (String.IsNullOrWhiteSpace(pModelInfo.WallLayer.IDField))
                return p2DPolygon;

            if (p2DArea.WallLines == null || p2DArea.WallLines.Count == 0)
                return p2DPolygon;
            // Wall features are matched to configured walls through this dictionary, keyed by the
            // wall's ID text.
            Dictionary<string,WallLine> pWallLineDict = p2DArea.GetWallLineDictionary();
            if (pWallLineDict.Count == 0)
                return p2DPolygon;

            bool bAddNewVertix = false;
            bool bIntersected = false;
            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(((Polygon)p2DPolygon).Points);
            await QueuedTask.Run(async () =>
            {
                // The wall layer is read once. Any failure returns from the lambda and leaves the
                // boundary unchanged.
                WallLayer pWallLayer = pModelInfo.WallLayer;
                if (String.IsNullOrWhiteSpace(pWallLayer.Layer))
                    return;

                FeatureLayer pLayer = MapView.Active.Map.FindLayers(pWallLayer.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pLayer == null)
                {
                    ServiceModule.ShowMsg("Could not locate layer " + pWallLayer.Layer + ".", MessageCategory.Error, null);
                    return;
                }

                if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline)
                {
                    ServiceModule.ShowMsg(pWallLayer.Layer + " is not a polyline layer.", MessageCategory.Error, null);
                    return;
                }

                // The ID field index is found before the search so each row can be read by index.
                int nIDField = await LayerWrapper.FindFieldAsync(pLayer, pWallLayer.IDField);
                if (nIDField < 0)
                {
                    ServiceModule.ShowMsg("Could locate Wall ID field.", MessageCategory.Error, null);
                    return;
                }

                var myPair = await LayerWrapper.Search(pLayer, p2DPolygon, SpatialRelationship.Intersects);
                RowCursor pRowCursor = myPair;
                    
                if (pRowCursor == null)
                    return;

                while (pRowCursor.MoveNext())
                {
                    Feature pFeature = pRowCursor.Current as Feature;
                    // Rows with an empty ID or an ID not configured on the 2D area are skipped.
                    string sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    if (String.IsNullOrEmpty(sID) ||
                        !pWallLineDict.ContainsKey(sID))
                        continue;

                    int nWallIndex = pWallLineDict[sID].WallIndex;
                    // Only walls whose WallIndex is greater than 100 are added; an index of 100 or
                    // less is skipped.
                    if (nWallIndex <= 100)
                        continue;

                    Polyline pPolyline = (Polyline)pFeature.GetShape();
                    if (pPolyline == null || pPolyline.IsEmpty)
                        continue;

                    // Edit the 2D boundary polygon and combine with the feature polyline
                    bIntersected = false;
                    // A wall inside the boundary is one piece; a crossing wall is clipped, and
                    // each clipped part is added.
                    int nPart = 1;
                    if (!GeometryEngine.Instance.Within(pPolyline, p2DPolygon))
                    {
                        // Intersect
                        pPolyline = (Polyline)GeometryEngine.Instance.Intersection(pPolyline, p2DPolygon);
                        bIntersected = true;
                        nPart = pPolyline.PartCount;
                    }

                    for (int i = 0; i < nPart; i++)
                    {
                        Polyline pPartPolyline ;
                        if(nPart == 1)
                            pPartPolyline = pPolyline;
                        else
                            pPartPolyline = PolylineBuilderEx.CreatePolyline(pPolyline.Parts[i]);

                        // Get edges and vertexes
                        List<Vertex> pPoints = GetVertexPoints(pPartPolyline, 1);
                        if (pPoints == null || pPoints.Count < 1)
                            continue;

                        // The wall's index becomes the contour marker, so its segments carry it
                        // into the mesh. For example, WallIndex 101 gives segments marked 101.
                        Contour pContour = Contour(pPoints, nWallIndex, true);
                        pPoly.Add(pContour, false);

                        // Add new vertices
                        if (bIntersected)
                        {
                            // Add new vertexes
                            foreach (Vertex pVertex in pPoints)
                            {
                                // Clipped wall vertices near the boundary, at a distance above 0
                                // and below 1, are inserted into the boundary line.
                                MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                if (rDist > 0 && rDist < 1)
                                {
                                    if (CyneTra.AssetModule.GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                    {
                                        bAddNewVertix = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Add new vertexes
                if (bAddNewVertix)
                {
                    // The boundary is rebuilt only when the line gained vertices.
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }
        
        /// <summary>
        /// Populate mesh records from the triangles of a mesh
        /// </summary>
        /// <param name="pMesh"></param>
        public static List<MeshRecord> PopulateMeshes(IMesh pMesh)
        {
            // PopulateMeshes turns each triangle into a MeshRecord, in enumeration order. That
            // order becomes the MeshID that CreateMeshAsync writes, so it must not change between
            // creating the layer and reading the results.
            if (pMesh == null || pMesh.Triangles == null)
                return null;
            
            List<MeshRecord> pMeshes = new List<MeshRecord>();
            foreach(Triangle tri in pMesh.Triangles)
            {
                MeshRecord pMeshRecord = new MeshRecord();
                
                // Setup Mesh Points
                pMeshRecord.Points = new List<Vertix>();
                // The three corners are stored in the triangle's vertex order; only X and Y are
                // kept.
                pMeshRecord.Points.Add(new Vertix(tri.GetVertex(0).X, tri.GetVertex(0).Y));
                pMeshRecord.Points.Add(new Vertix(tri.GetVertex(1).X, tri.GetVertex(1).Y));
                pMeshRecord.Points.Add(new Vertix(tri.GetVertex(2).X, tri.GetVertex(2).Y));

                // Setup attributes
                pMeshRecord.Z = tri.Z;
                
                // Z comes from the triangle, so PopulateMeshElevationAsync has to run first for
                // the record to carry an elevation.
                pMeshes.Add(pMeshRecord);
            }

            return pMeshes;
        }
        /// <summary>
        /// Create Mesh
        /// </summary>
        /// <param name="pMeshes"></param>
        /// <param name="pMeshResults"></param>
        public async static Task<bool> CreateMeshAsync(List<MeshRecord> pMeshes, MeshResult[] pMeshResults = null, bool bDisplayMaxDepth = false, double rMinDepth = -1, bool bResetMesh = true, string sTime = "")
        {
            // A null or empty mesh list returns false before any geodatabase work.
            if (pMeshes == null || !pMeshes.Any())
                return false;

            // Setup Mesh feature class string
            string sPath = ProjectService.GetInstance().GetProjectKey();
            if (String.IsNullOrEmpty(sPath))
                return false;
            // The output geodatabase path is the project key with "_Output.gdb" appended; the
            // feature class inside it is named Mesh.
            sPath = sPath + "_Output.gdb";
            
            // Get spatial reference
            SpatialReference pSpatialRef = null;
            if (MapView.Active == null)
                return false;
            
            Map pMap = MapView.Active.Map;
            if (pMap == null)
                return false;
            // New cells take the active map's spatial reference.
            pSpatialRef = pMap.SpatialReference;

            // All geodatabase work runs on the worker thread. A failure inside the lambda just
            // ends it, and the method still returns true.
            await QueuedTask.Run(() =>
            {
                // If don't have Mesh feature class layer, then create a Mesh feature class with all specified fields
                if (!AssetModule.GISTools.CreateMeshGeodatabase(sPath, pSpatialRef))
                    return;

                // See if 2D Mesh layer already exists
                FeatureLayer pMeshLayer = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
                if (pMeshLayer == null)
                {
                    // Add to the current layer
                    Uri myNewUri = new Uri(sPath + "\\Mesh");
                    pMeshLayer = (FeatureLayer)LayerFactory.Instance.CreateLayer(myNewUri, pMap);
                    pMeshLayer.SetName("Mesh");
                }
                else
                {
                    // Need to set visible to true
                    pMeshLayer.SetVisibility(true);
                }
                
                // If the layer has no feature class, the lambda stops without writing any rows.
                FeatureClass pFeatureClass = pMeshLayer.GetFeatureClass();
                if(pFeatureClass == null)
                    return;
                    
                // Delete the old rows
                if(bResetMesh)
                    pFeatureClass.DeleteRows(new QueryFilter());
                
                // Results are optional. They are matched to meshes by position, and meshes past
                // the end of the array get no result fields.
                bool bExist = (pMeshResults != null);
                int nMeshInfoCount = 0;
                if(bExist)
                    nMeshInfoCount = pMeshResults.Length;

                // The time defaults to now but is written only when sTime is given, parsed here
                // once for every row.
                DateTime pTime = DateTime.Now;
                if (!String.IsNullOrEmpty(sTime))
                    pTime = CyneTra.Core.Utl.StringHandling.ToDateTime(sTime);

                // Insert new rows into Mesh feature class
                using (InsertCursor pCursor = pFeatureClass.CreateInsertCursor())
                {
                    using (RowBuffer pRowBuf = pFeatureClass.CreateRowBuffer())
                    {
                        int nMeshIndex = 0;
                        // Time and Rainfall are optional fields; a missing one gives -1 and is not
                        // written.
                        int nTimeFldIndex = pRowBuf.FindField("Time");
                        int nRainfallFldIndex = pRowBuf.FindField("Rainfall");
                        foreach (MeshRecord pMesh in pMeshes)
                        {
                            bool bValidMesh = true;
                            // Cells at or below rMinDepth are not written. Max depth (MD) is
                            // compared when bDisplayMaxDepth is set, and current depth (D)
                            // otherwise. For example, with rMinDepth 0.01 a cell with D 0.005 is
                            // dropped. The default of -1 keeps any cell whose value is above -1.
                            if (bExist && nMeshIndex < nMeshInfoCount)
                            {
                                if (bDisplayMaxDepth)
                                {
                                    if (pMeshResults[nMeshIndex].MD <= rMinDepth)
                                        bValidMesh = false;
                                }
                                else
                                {
                                    if (pMeshResults[nMeshIndex].D <= rMinDepth)
                                        bValidMesh = false;
                                }
                            }

                            if(bValidMesh)
                            {
                                // Attributes
                                pRowBuf["MeshID"] = nMeshIndex;
                                // Shape
                                pRowBuf["Shape"] = PolygonBuilderEx.CreatePolygon(CyneTra.AssetModule.GISTools.GetMapPoints(pMesh.Points));;
                                // Custom1 holds the cell elevation (Z).
                                pRowBuf["Custom1"] = pMesh.Z;
                                if (bExist && nMeshIndex < nMeshInfoCount)
                                {
                                    pRowBuf["Depth"] = pMeshResults[nMeshIndex].D;
                                    pRowBuf["Velocity"] = pMeshResults[nMeshIndex].V ;
                                    pRowBuf["Direction"] = pMeshResults[nMeshIndex].A;
                                    pRowBuf["Flow"] = pMeshResults[nMeshIndex].O;
                                    pRowBuf["Custom2"] = pMeshResults[nMeshIndex].I;
                                    pRowBuf["Custom3"] = pMeshResults[nMeshIndex].E;
                                    if(nRainfallFldIndex >= 0)
                                        pRowBuf[nRainfallFldIndex] = pMeshResults[nMeshIndex].R;
                                    pRowBuf["MaxDepth"] = pMeshResults[nMeshIndex].MD;
                                }
                                if (nTimeFldIndex >= 0 && !String.IsNullOrEmpty(sTime))
                                    pRowBuf[nTimeFldIndex] = pTime;
                                    
                                // The same row buffer is reused for every insert; each insert
                                // writes the buffer's current values.
                                pCursor.Insert(pRowBuf);
                            }
                            // The index advances for skipped cells too, which keeps it in step
                            // with pMeshResults and with the triangle positions.
                            nMeshIndex++;
                        }
                        // Flush commits the buffered inserts before the cursor is disposed.
                        pCursor.Flush();
                    }
                }
            });


            return true;
        }
        
        /// <summary>
        /// PostProcessMeshAsync applies roughness, initial depth and infiltration from non-special
        /// mesh-area layers to triangles already written to the Mesh layer. It finds cells through
        /// their MeshID and writes the results onto the triangles and the 2D area.
        /// </summary>
        public async static Task<bool> PostProcessMeshAsync(TwoDAreaInfo p2DAreaInfo, Polygon p2DPolygon, IMesh mesh, List<MeshAreaLayer> pMeshAreaList = null)
        {
            if (mesh == null || mesh.Triangles == null)
                return false;

            // The triangle count bounds the MeshID values that are accepted below.
            int nMeshCount = mesh.Triangles.Count;
            if (nMeshCount == 0)
                return false;

            int nMeshAreaCount = 0;
            if(pMeshAreaList != null)
                nMeshAreaCount = pMeshAreaList.Count;
            
            // With no mesh-area layers, there is nothing to apply, so the method reports success.
            if(nMeshAreaCount < 1)
                return true;

            // Setup Mesh feature class string
            string sPath = ProjectService.GetInstance().GetProjectKey();
            if (String.IsNullOrEmpty(sPath))
                return false;
            sPath = sPath + "_Output.gdb";

            if (MapView.Active == null)
                return false;

            Map pMap = MapView.Active.Map;
            if (pMap == null)
                return false;

            await QueuedTask.Run(async () =>
            {
                // The Mesh layer must already exist, as written by CreateMeshAsync, since cells
                // are found spatially in it.
                FeatureLayer pMeshLayer = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
                if (pMeshLayer == null)
                    return;
                
                FeatureClass pFeatureClass = pMeshLayer.GetFeatureClass();
                if(pFeatureClass == null)
                    return;
                    
                // The MeshID field maps each found cell back to its triangle.
                int nMeshIDFldIndex = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
                if (nMeshIDFldIndex < 0)
                    return;
                
                // Existing infiltration entries are loaded keyed by mesh index, so new assignments
                // replace entries for the same cell.
                Dictionary<int,MeshInfiltration> pDict = p2DAreaInfo.GetInfiltrationDictionary();
                
                for (int i = 0; i < nMeshAreaCount; i++)
                {
                    // Labels assigned here are the list position plus one, so the first layer
                    // gives label 1.
                    int nLayerIndex = i + 1;
                    MeshAreaLayer pMeshArea = pMeshAreaList[i];
                    if (pMeshArea == null)
                        continue;
                        
                    // Special-meshing layers are skipped, because their triangles were labelled
                    // through regions in AddMeshPolygons.
                    if (pMeshArea.SpecialMeshing)
                        continue;

                    // A layer that changes nothing is skipped: same roughness, same initial depth
                    // and no infiltration.
                    if(pMeshArea.Roughness == p2DAreaInfo.Roughness && pMeshArea.InitDepth == p2DAreaInfo.InitDepth && !pMeshArea.ApplyInfiltration)
                        continue;
                    if(string.IsNullOrWhiteSpace(pMeshArea.Layer))
                        continue;

                    FeatureLayer pLanduseLayer = MapView.Active.Map.FindLayers(pMeshArea.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLanduseLayer == null)
                        continue;
                    
                    // Iterate all the features in landuse feature class
                    var myPair = await LayerWrapper.Search(pLanduseLayer, p2DPolygon, SpatialRelationship.Intersects);
                    RowCursor pRowCursor = myPair;
                    if (pRowCursor == null)
                        continue;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = pRowCursor.Current as Feature;

                        // Get the polygon with mask field of the landuse
                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty)
                            continue;

                        // Search the mesh cells within the polygon of current landuse type
                        myPair = await LayerWrapper.Search(pMeshLayer, pPolygon, SpatialRelationship.Intersects);
                        RowCursor pMeshCursor = myPair;
                        if (pMeshCursor == null)
                            continue;

                        while (pMeshCursor.MoveNext())
                        {
                            // Setting roughness value to the mesh cell according to the landuse associated with current roughness type
                            Feature pMeshFeature = pMeshCursor.Current as Feature;
                            int nMeshIndex = StringHandling.DBObj2Int(pMeshFeature[nMeshIDFldIndex]);
                            // MeshIDs outside 0 to count-1 are ignored, so a stale layer cannot
                            // index past the triangle list.
                            if(nMeshIndex < 0 || nMeshIndex >= nMeshCount)
                                continue;
                            
                            // ElementAt walks the collection to that position, so it depends on
                            // the same enumeration order used when the records were made.
                            Triangle pTraingle = mesh.Triangles.ElementAt(nMeshIndex);
                            if (pTraingle == null)
                                continue;
                                
                            // A label above 0 other than 999 marks a cell already owned, either by
                            // a special-meshing region or by an earlier centroid decision, and it
                            // is left alone.
                            if (pTraingle.Label > 0 && pTraingle.Label != 999)  //In Use
                                continue;

                            // This is a two-step claim. The first feature to touch a free cell
                            // marks it 999 and applies its values right away. A later feature that
                            // touches a 999 cell takes it only if the cell's centroid lies inside
                            // it; it then sets the final label and overwrites the values, and
                            // otherwise the earlier values stay. For example, a cell touched by
                            // layers 1 and 2 with its centroid in layer 2's polygon ends with
                            // label 2 and layer 2's roughness.
                            if (pTraingle.Label == 999)
                            {
                                // This mesh has been checked and give a new Label
                                // Using the centroid position to determine whether this mesh is within the current landuse
                                Point pCentroid = pTraingle.Centroid;
                                if (pCentroid == null)
                                    continue;
                                
                                // Check the centroid position
                                if(!GeometryWrapper.IsPointInPolygon(pCentroid.X, pCentroid.Y, pPolygon))
                                    continue;
                                
                                pTraingle.Label = nLayerIndex;
                            }
                            else
                            {
                                // Need check several positions of the mesh cell to see which polygon it should belong to
                                pTraingle.Label = 999;
                            }
                            // These values are applied both when a cell is first marked 999 and
                            // when a centroid test claims it.
                            pTraingle.Roughness = pMeshArea.Roughness;
                            pTraingle.H = pMeshArea.InitDepth;
                            var pInfil = pMeshArea.Infiltration;
                            if(pInfil != null && pMeshArea.ApplyInfiltration)
                            {
                                // Infiltration is recorded only for layers that enable it. The
                                // last claiming layer's entry replaces any earlier one for that
                                // cell.
                                pDict[nMeshIndex] = new MeshInfiltration(){ID = nMeshIndex, Label = nLayerIndex, Infil = pInfil};
                            }
                        }
                    }
                }
                // The area's infiltration list is replaced only when the dictionary holds entries.
                if(pDict.Count > 0)
                {
                    p2DAreaInfo.Infiltrations = pDict.Values.ToList();
                }
            });

            return true;
        }

        /// <summary>
        /// Get Mesh Layer
        /// </summary>
        public static FeatureLayer GetMeshLayer()
        {
            // GetMeshLayer returns the first feature layer named "Mesh" in the active map, or null
            // when there is no active map view.
            if (MapView.Active == null)
                return null;

            FeatureLayer pMeshLayer = MapView.Active.Map.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
            return pMeshLayer;
        }

        /// <summary>
        /// Get mesh index
        /// </summary>
        private static int GetMeshIndex(FeatureLayer pMeshLayer, int nMeshIDFld, Geometry pPt)
        {
            // GetMeshIndex runs a synchronous layer search, so it must be called on the worker
            // thread. Both callers run it inside QueuedTask.Run.
            var pMSpatialQueryFilter = new SpatialQueryFilter
            {
                FilterGeometry = pPt,
                SpatialRelationship = SpatialRelationship.Intersects
            };

            // Only the first intersecting cell is read. A point on an edge shared by two cells
            // still yields one index.
            RowCursor pRowCursor = pMeshLayer.Search(pMSpatialQueryFilter);
            // Check if cursor is empty
            if (pRowCursor == null || !pRowCursor.MoveNext())
                return -1;
                
            Row pRow = pRowCursor.Current;
            if (pRow == null)
                return -1;

            // The MeshID value is returned as an int. No hit gives -1.
            return StringHandling.DBObj2Int(pRow[nMeshIDFld]);
        }

        /// <summary>
        /// Get any selected OneDAssets over 2D mesh
        /// </summary>
        /// <param name="pPolygon"></param>
        /// <param name="p2DAreaInfo"></param>
        public async static Task<bool> Populate1DNodesAsync(Polygon pPolygon, TwoDAreaInfo p2DAreaInfo)
        {
            // Nodes is cleared first, so when the model has no junctions, the method returns true
            // with Nodes left null.
            p2DAreaInfo.Nodes = null;

            // Model junction
            var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            // An empty junction set is not an error; there is just nothing to link.
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                return true;

            // Assets
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetJunctionLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Junction layer is empty.", MessageCategory.Error, null);
                return false;
            }

            int nAssetIDFld;
            // The junction ID field comes from the junction layer's mapping and must exist in the
            // layer.
            string sAssetIDFld = pRegInfo.GetJunctionLayerMappingInfo().IDField;

            if (String.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error, null);
                return false;
            }
            nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find junction ID field.", MessageCategory.Error, null);
                return false;
            }
            
            // Mesh
            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", MessageCategory.Error, null);
                return false;
            }

            // Get mesh ID fields from the attribute tables of 2D mesh layer
            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", MessageCategory.Error, null);
                return false;
            }


            // Search the asset over the range of the 2D mesh
            var myPair = await LayerWrapper.Search(pAssetLayer, pPolygon, SpatialRelationship.Intersects);
            RowCursor pAssetCusor = myPair;
            if (pAssetCusor == null)
                return false;

            // Junctions are matched from map features to model junctions by ID text.
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            // Need to clear out node list even if there are no valid assets so there's not zombies in there
            p2DAreaInfo.Nodes = new List<OneDNode>();

            await QueuedTask.Run(() =>
            {
                while (pAssetCusor.MoveNext())
                {
                    Feature pFeature = pAssetCusor.Current as Feature;
                    string sID = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sID))
                        continue;
                        
                    if (!pJunctionDict.ContainsKey(sID))
                        continue;
                        
                    Junction pJunction = pJunctionDict[sID];
                    // Only active junctions flagged Connected2D are linked to the surface mesh.
                    if(!pJunction.Active || !pJunction.Connected2D)
                        continue;

                    // Get mesh index over the junction
                    int nMeshIndex =  GetMeshIndex(pMeshLayer, nMeshIDFld, pFeature.GetShape());
                    if (nMeshIndex < 0)
                        continue;

                    // Save the searched junction and mesh
                    p2DAreaInfo.Nodes.Add(new OneDNode()
                    {
                        AssetId = sID,
                        AssetType = SewerAssetType.Manhole,
                        MeshIndex = nMeshIndex
                    });
                }
            });

            return true;
        }
        
        public async static Task<bool> PopulatePointSourceMeshIndexAsync(TwoDAreaInfo p2DAreaInfo)
        {
            // With no point sources the method returns false and changes nothing.
            if(p2DAreaInfo.PointSources == null || p2DAreaInfo.PointSources.Count < 1)
                return false;
            
            // Every source is reset to -1 first, so a source outside the mesh ends with -1 rather
            // than an old index.
            p2DAreaInfo.PointSources.ForEach(p => p.MeshIndex = -1);
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            
            // Mesh
            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", MessageCategory.Error, null);
                return false;
            }

            // Get mesh ID fields from the attribute tables of 2D mesh layer
            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", MessageCategory.Error, null);
                return false;
            }

            await QueuedTask.Run(() =>
            {
                foreach(PointSource source in p2DAreaInfo.PointSources)
                {
                    // Get mesh index over the point source
                    MapPoint pPt = MapPointBuilderEx.CreateMapPoint(source.X, source.Y);

                    // Get mesh index over the point source
                    int nMeshIndex = GetMeshIndex(pMeshLayer, nMeshIDFld, pPt);
                    if (nMeshIndex < 0)
                        continue;
                        
                    source.MeshIndex =nMeshIndex;
                }
            });

            return true;
        }
        
        /// <summary>
        /// Populate Boundary Meshes
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="p2DModelInfo"></param>
        public async static Task<bool> PopulateBoudaryMeshesAsync(string sFile, TwoDModelInfo p2DModelInfo)
        {
            // The boundary file is the model file with its extension changed to .boundary. An old
            // copy is deleted before any check, so a run that returns false leaves no file behind.
            string sFilename = Path.ChangeExtension(sFile, ".boundary");
            if (File.Exists(sFilename))
            {
                CyneTra.Core.Utl.IOUtl.DeleteFile(sFilename);
            }

            // No boundary line
            if (p2DModelInfo.BoundaryLineLayer == null || p2DModelInfo.TwoDAreas == null || p2DModelInfo.TwoDAreas.Count < 1)
                return false;
            TwoDAreaInfo p2DAreaInfo = p2DModelInfo.TwoDAreas[0];
            if(p2DAreaInfo == null)
                return false;
            if (p2DAreaInfo.BoundaryLines == null || p2DAreaInfo.BoundaryLines.Count < 1)
                return false;

            // Boundary layer
            if (String.IsNullOrEmpty(p2DModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("The boundary layer is empty.", MessageCategory.Error, null);
                return false;
            }
            if (String.IsNullOrEmpty(p2DModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("The boundary ID field is empty.", MessageCategory.Error, null);
                return false;
            }

            // Mesh
            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", MessageCategory.Error, null);
                return false;
            }

            // Get mesh ID fields from the attribute tables of 2D mesh layer
            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", MessageCategory.Error, null);
                return false;
            }
            
            // Get boundary layer
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(p2DModelInfo.BoundaryLineLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Boundary layer " + p2DModelInfo.BoundaryLineLayer.Layer + " is invalid.", MessageCategory.Error, null);
                return false;
            }
            // Get boundary ID field
            int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, p2DModelInfo.BoundaryLineLayer.IDField);
            if (nIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find boundary ID field.", MessageCategory.Error, null);
                return false;
            }
            
            //save to a text file
            Dictionary<string, BoundaryLine> pDict = p2DAreaInfo.GetBoundaryLineDictionary();
            // The writer is opened before the worker thread starts and is closed in the finally
            // block on both success and exception.
            StreamWriter writer = new StreamWriter(sFilename);
            try
            {

                await QueuedTask.Run(async () =>
                {
                    // Search the boundary
                    RowCursor pBoundCursor = pLayer.Search();
                    if (pBoundCursor == null)
                        return;

                    // The boundary index counts only features that pass every check and return a
                    // mesh cursor. For example, with features A (unconfigured), B and C, B becomes
                    // 1 and C becomes 2. A boundary that touches no cell still uses up its number.
                    int nBoundaryIndex = 0;
                    while (pBoundCursor.MoveNext())
                    {
                        Feature pFeature = pBoundCursor.Current as Feature;
                        string sID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                        if (String.IsNullOrEmpty(sID))
                            continue;
                        if (!pDict.ContainsKey(sID))
                            continue;
                        Geometry pGeometry = pFeature.GetShape();
                        if(pGeometry == null || pGeometry.IsEmpty || pGeometry.GeometryType != ArcGIS.Core.Geometry.GeometryType.Polyline)
                            continue;

                        string sTSId = pDict[sID].Timeseries;
                        // An empty time series id is written as "*".
                        if (String.IsNullOrEmpty(sTSId))
                            sTSId = "*";

                        // The boundary type is written as its enum value plus one, so the first
                        // enum member is written as 1.
                        int nBoundaryType = (int)pDict[sID].BoundaryType + 1;

                        double rLevel = pDict[sID].Level;

                        var myPair = await LayerWrapper.Search(pMeshLayer, pGeometry, SpatialRelationship.Intersects);
                        RowCursor pMeshCursor = myPair;
                        if (pMeshCursor == null)
                            continue;

                        // Find boundary length
                        nBoundaryIndex++;
                        // The boundary length is in the units of the layer's spatial reference and
                        // is repeated on each of that boundary's lines.
                        double rBoundaryLen = ((Polyline)pGeometry).Length;
                        
                        // Write each mesh touched by the boundary
                        while (pMeshCursor.MoveNext())
                        {
                            Feature pMeshFeature = pMeshCursor.Current as Feature;
                            
                            Geometry pMeshPolygon = pMeshFeature.GetShape();
                            if(pMeshPolygon == null || pMeshPolygon.IsEmpty)
                                continue;

                            // Cells that the intersects search returns but that IsBoundaryTouched
                            // rejects are not written.
                            if (!GeometryWrapper.IsBoundaryTouched((Polyline)pGeometry, (Polygon)pMeshPolygon))
                                continue;

                            int nMeshIndex = StringHandling.DBObj2Int(pMeshFeature[nMeshIDFld]);
                            if (nMeshIndex < 0)
                                continue;
  
                            // Each line holds, separated by spaces: mesh index, boundary index,
                            // boundary length, type, level, time series id and rating curve.
                            writer.WriteLine("{0} {1} {2} {3} {4} {5} {6}", nMeshIndex, nBoundaryIndex, rBoundaryLen, nBoundaryType, rLevel, sTSId, pDict[sID].RatingCurve);                            
                        }
                    }
                });

                // True is returned once the scan finishes, even if no line was written.
                return true;
            }
            finally
            {
                // Make sure to close the stream
                if (writer != null)
                    writer.Dispose();
            }
        }

        /// <summary>
        /// Populate mesh elevations from the elevation raster
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="p2DAreaInfo"></param>
        public async static Task<bool> PopulateMeshElevationAsync(IMesh mesh, TwoDAreaInfo p2DAreaInfo, List<MeshAreaLayer> pMeshAreaList = null)
        {
            // PopulateMeshElevationAsync samples the DEM at each triangle centroid and applies
            // special-meshing area values. Labels 2 and up map to pMeshAreaList[Label - 2],
            // matching the region ids set in AddMeshPolygons.
            if (mesh == null || mesh.Triangles == null)
                return false;

            // Get raster layer from the the current map
            string sRasterLayer = p2DAreaInfo.DEM;
            if (String.IsNullOrEmpty(sRasterLayer))
            {
                // With no DEM layer name, a message box is shown and nothing changes.
                System.Windows.Forms.MessageBox.Show("Please select an elevation layer.", "2D Mesh");
                return false;
            }
            // The area's infiltration list is replaced by an empty one. This method therefore has
            // to run before PostProcessMeshAsync, whose entries would otherwise be lost.
            p2DAreaInfo.Infiltrations = new List<CyneTra.Core.Info.MeshInfiltration>();

            try
            {
                ArcGIS.Core.Data.Raster.Raster pRaster = null;
                // A raster layer with a broken connection is treated like a missing one, and the
                // method returns false.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null && pRasterLayer.ConnectionStatus != ConnectionStatus.Broken)
                {
                    await QueuedTask.Run(() =>
                    {
                        // GetRaster must run on the worker thread, so it is fetched in its own
                        // QueuedTask before use.
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
                if (pRaster == null)
                    return false;
                    
                int nMeshAreaCount = 0;
                if(pMeshAreaList != null)
                    nMeshAreaCount = pMeshAreaList.Count;

                // We will use the extent of the whole raster
                await QueuedTask.Run(async () =>
                {
                    // The raster's width and height are read once and passed to every elevation
                    // lookup.
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();

                    // The index starts at -1 and is raised first, so the first triangle is 0,
                    // matching MeshID and the MeshRecord order.
                    int nIndex = -1;
                    foreach (Triangle tri in mesh.Triangles)
                    {
                        nIndex++;
                        Point pCentroid = tri.Centroid;
                        if (pCentroid == null)
                            continue;

                        // Each centroid is tagged with the raster layer's spatial reference before
                        // sampling.
                        MapPoint pPt = MapPointBuilderEx.CreateMapPoint(pCentroid.X, pCentroid.Y, pRasterLayer.GetSpatialReference());
                        tri.Z = AssetModule.GISTools.GetPointElevation(pRaster, pPt, rRasterWidth, rRasterHeight, 10);
                        // Every triangle starts with the 2D area's initial depth; special areas
                        // override it below.
                        tri.H = p2DAreaInfo.InitDepth;
                        // Labels 0 and 1 keep the area defaults. For label 2 or above, the
                        // matching mesh-area entry adds its elevation offset and sets roughness,
                        // depth and infiltration. For example, label 3 uses pMeshAreaList[1]: a
                        // sample of 10.0 with offset 0.2 gives Z = 10.2.
                        if(tri.Label > 1 && nMeshAreaCount > 0)
                        {
                            double rElevOffset = pMeshAreaList[tri.Label - 2].ElevationOffset;
                            double rRoughness = pMeshAreaList[tri.Label - 2].Roughness;
                            tri.Z = tri.Z + rElevOffset;
                            tri.Roughness = rRoughness;
                            tri.H = pMeshAreaList[tri.Label - 2].InitDepth;
                            var pInfil = pMeshAreaList[tri.Label - 2].Infiltration;
                            if(pMeshAreaList[tri.Label - 2].ApplyInfiltration && pInfil != null)
                            {
                                if(p2DAreaInfo.Infiltrations == null)
                                    p2DAreaInfo.Infiltrations = new List<CyneTra.Core.Info.MeshInfiltration>();
                                // The infiltration entry uses the triangle's position as its ID,
                                // which is the same index as its MeshID.
                                p2DAreaInfo.Infiltrations.Add(new CyneTra.Core.Info.MeshInfiltration(){ID = nIndex, Label = tri.Label, Infil = pInfil});
                            }
                        }
                    }
                });

                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception is shown to the user and reported as false instead of being
                // thrown.
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Save input files (*.poly)
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="p2DModelInfo"></param>
        /// <param name="p2DArea"></param>
        public static bool SaveInputFile(IMesh mesh, TwoDModelInfo p2DModelInfo, TwoDAreaInfo p2DArea)
        {
            // Get model file name
            string sFile = AssetService.GetInstance().Get2DModelFile(p2DModelInfo.Name);

            //save to a text file
            TriangleWriter writer = new TriangleWriter();
            // The mesh must be a concrete TriangleNet.Mesh for TriangleWriter. It is written in
            // Triangle's file formats at the model's 2D file path.
            writer.Write((TriangleNet.Mesh)mesh, sFile);

            //Export Vertical Wall and Infiltration Information
            string sCmd = "";
            // Infiltration data and wall data are exported next to the mesh file, and the same
            // command string is passed by reference through both calls.
            p2DArea.ExportInfiltrationData(sFile, ref sCmd);
            p2DArea.ExportWallData(sFile, ref sCmd);
            
            // True is returned as long as nothing throws; the export results are not checked.
            return true;
        }

        /// <summary>
        /// Read 2D Output Binary Results
        /// </summary>
        /// <param name="nTimeStep"></param>
        /// <param name="bReadMaxDepth"></param>
        /// <param name="pMeshResult"></param>
        /// <param name="sErrMessage"></param>
        /// <param name="nFlowPrecision"></param>
        public static bool Read2DOutputBinary(long nTimeStep, bool bReadMaxDepth, ref MeshResult[] pMeshResult, ref string sErrMessage, int nFlowPrecision = 2)
        {
            // Asset Reg Info to get scenario
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            // The output file is the active scenario's model output path with "2D" appended.
            // Reading is handed to ModelService, which fills pMeshResult and sErrMessage through
            // the ref parameters.
            string sFile = AssetService.GetInstance().GetModelOutputPath(pAssetReg.ActiveScenario, "") + "2D";

            return ModelService.GetInstance().Read2DOutputBinary(sFile, nTimeStep, bReadMaxDepth, ref pMeshResult, ref sErrMessage);
        }

        /// <summary>
        /// Read 2D Output time-series data
        /// </summary>
        /// <param name="nMeshIndex"></param>
        /// <param name="rElevation"></param>
        /// <param name="rMaxDepth"></param>
        /// <param name="pOutput"></param>
        /// <param name="sErrMessage"></param>
        /// <param name="nFlowPrecision"></param>
        /// <param name="nOutputPrecision"></param>
        public static bool Read2DOutputTSData(long nMeshIndex, double rElevation, ref double rMaxDepth, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            // Asset Reg Info
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            // Time-series reads use the same "2D" output file for one cell index and pass both
            // precisions on to ModelService.
            string sFile = AssetService.GetInstance().GetModelOutputPath(pAssetReg.ActiveScenario, "") + "2D";

            return ModelService.GetInstance().Read2DOutputTSData(sFile, nMeshIndex, rElevation, ref rMaxDepth, ref pOutput, ref sErrMessage, nFlowPrecision, nOutputPrecision);
        }


        /// <summary>
        /// Update2DMap reads one time step of results and rebuilds the Mesh layer from them (the
        /// reset flag is true). It then reapplies the depth colour map and the flow-direction map.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> Update2DMap(long nTimeStep, bool bDisplayMaxDepth, TwoDAreaInfo p2DAreaInfo, string sTime)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            // Check 2D setting
            if (pRegInfo.TwoDSetting == null)
                pRegInfo.TwoDSetting = new TwoDSetting();

            // Check model mesh
            if (p2DAreaInfo == null || p2DAreaInfo.Meshes == null || p2DAreaInfo.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D Mesh is empty.", MessageCategory.Error, null);
                return false;
            }

            // Get output results from model output
            int nMeshCount = p2DAreaInfo.Meshes.Count;
            string sErrMsg = "";
            MeshResult[] pMeshResults = null;
            
            // Max depths are always read along with current values, since the colour range and the
            // max-depth display both use them.
            if (!Read2DOutputBinary(nTimeStep, true, ref pMeshResults, ref sErrMsg, 2))
            {
                ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error, null);
                return false;
            }
            // Results are matched to cells by position, so the counts must agree exactly.
            if (nMeshCount != pMeshResults.Length)
            {
                ServiceModule.ShowMsg("Inconsistance of 2D meshes and 2D output results.", MessageCategory.Error, null);
                return false;
            }

          // The area's MaxDepth becomes the largest MD across all cells for this step.
          if (pMeshResults.Length > 0)       
                p2DAreaInfo.MaxDepth = (double?)pMeshResults.Max(p => p.MD);
                
            // Create mesh cell layer and display output
            double rMinDepth = -1;
            // Tiny depths are hidden only when BlankTinyDepth is on. Otherwise -1 is passed, which
            // keeps any cell whose depth is above -1.
            if(pRegInfo.TwoDSetting.BlankTinyDepth)
                rMinDepth = pRegInfo.TwoDSetting.MinDepth;
            if (!await CreateMeshAsync(p2DAreaInfo.Meshes, pMeshResults, bDisplayMaxDepth, rMinDepth, true, sTime))
            {
                ServiceModule.ShowMsg("Could not create mesh layer.", MessageCategory.Error, null);
                return false;
            }

            // 15 is the colour range used when no positive max depth is known.
            double rMaxDepth = 15;
            if (p2DAreaInfo.MaxDepth != null && p2DAreaInfo.MaxDepth > 0)
                rMaxDepth = (double)p2DAreaInfo.MaxDepth;

            // Both styling calls run without being awaited, so the method returns before the
            // renderers are applied.
            TwoDMapping.Apply2DColorMapAsync(bDisplayMaxDepth, rMaxDepth, pRegInfo.TwoDSetting.MinDepth, pRegInfo.TwoDSetting.ShowUnclassed);
            TwoDMapping.Apply2DFlowDirectionMapAsync(pRegInfo.TwoDSetting.MinVelocity, pRegInfo.TwoDSetting.ShowFlowDirection);

            return true;
        }


        /// <summary>
        /// Export 2D result to the mesh layer
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> Export2DResults(TwoDAreaInfo p2DAreaInfo)
        {
            // Export2DResults writes every output time step into the Mesh layer as timestamped
            // rows. The first step clears the layer and later steps append.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
                
            // Check 2D setting
            if (pRegInfo.TwoDSetting == null)
                pRegInfo.TwoDSetting = new TwoDSetting();

            // Check model mesh
            if (p2DAreaInfo == null || p2DAreaInfo.Meshes == null || p2DAreaInfo.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D Mesh is empty.", MessageCategory.Error, null);
                return false;
            }
            
            // Get time step from map
            int nMeshCount = p2DAreaInfo.Meshes.Count;
            int nTimeStepCount = ModelWrapper.GetTimeStepCount();

            // Get hydraulic timestep information
            long nHydTimeStep = 1*3600;
            double rStartTime = 0;
            double rStepInDay = 0;
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            long nTotalStep = 0;
            string sErroMessage = "";

            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime, ref nHydTimeStep, ref nTotalStep, ref sErroMessage, true))
            {
                ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error, null);
                return false;
            }

            double rMaxDepth = 15;
            double rFinalMaxDepth = 0;
            for (long nTimeStep = 0; nTimeStep < nTotalStep; nTimeStep++)
            {
                // Get output results from model output
                rStepInDay = nHydTimeStep/86400.0;
                double rDate = (double)rStartTime + rStepInDay * nTimeStep;
                string sTime = SWMMModelInfo.GetSWMMTime(rDate);
                string sErrMsg = "";
                MeshResult[] pMeshResults = null;
                
                // Each step is read with its max depths and must match the cell count, or the
                // export stops partway.
                if (!Read2DOutputBinary(nTimeStep, true, ref pMeshResults, ref sErrMsg, 2))
                {
                    ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error, null);
                    return false;
                }
                if (nMeshCount != pMeshResults.Length)
                {
                    ServiceModule.ShowMsg("Inconsistance of 2D meshes and 2D output results.", MessageCategory.Error, null);
                    return false;
                }

                if(pMeshResults.Length > 0)
                    p2DAreaInfo.MaxDepth = (double?)pMeshResults.Max(p => p.MD);
                    
                // Create mesh cell layer and display output
                double rMinDepth = -1;
                if(pRegInfo.TwoDSetting.BlankTinyDepth)
                    rMinDepth = pRegInfo.TwoDSetting.MinDepth;
                // Only step 0 resets the layer, so the layer ends with one set of rows per step,
                // told apart by their Time value.
                if (!await CreateMeshAsync(p2DAreaInfo.Meshes, pMeshResults, false, rMinDepth, nTimeStep == 0, sTime))
                {
                    ServiceModule.ShowMsg("Could not create mesh layer.", MessageCategory.Error, null);
                    return false;
                }

                // rMaxDepth keeps the last positive max depth, and rFinalMaxDepth keeps the
                // largest seen across steps.
                if (p2DAreaInfo.MaxDepth != null && p2DAreaInfo.MaxDepth > 0)
                    rMaxDepth = (double)p2DAreaInfo.MaxDepth;
                if (rMaxDepth > rFinalMaxDepth)
                    rFinalMaxDepth = rMaxDepth;
            }
            // With zero steps the loop never runs, so this sets rFinalMaxDepth to the default 15
            // instead of 0.
            if (rMaxDepth > rFinalMaxDepth)
                rFinalMaxDepth = rMaxDepth;

            // The colour map shows current depth (false) and spans the largest max depth from all
            // steps.
            TwoDMapping.Apply2DColorMapAsync(false, rFinalMaxDepth, pRegInfo.TwoDSetting.MinDepth, pRegInfo.TwoDSetting.ShowUnclassed);
            TwoDMapping.Apply2DFlowDirectionMapAsync(pRegInfo.TwoDSetting.MinVelocity, pRegInfo.TwoDSetting.ShowFlowDirection);

            return true;
        }

    }
}
