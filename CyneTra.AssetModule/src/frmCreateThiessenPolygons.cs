/*
 * Builds a "Service Areas" polygon layer from junction points by computing a Voronoi (Thiessen)
 * diagram with NetTopologySuite and clipping each cell to a boundary. InitAsync fills the layer
 * combo, and ReadDataAsync copies the stored ThiessenOptions into the controls. The Create button
 * calls SaveData to write them back and then runs the parameterless CreateThiessenPolygons. That
 * method picks the boundary: none (a convex hull, optionally buffered), the polygon traced through
 * btnSelect, or each feature of a chosen polygon layer. The point-layer overload reads junctions
 * into PointData and builds the cells, and the list overload writes the rows on the QueuedTask
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using System.Data.OleDb;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Core.Info;
using NetTopologySuite.Triangulate;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using Polygon = ArcGIS.Core.Geometry.Polygon;


namespace CyneTra.AssetModule
{
    internal class frmCreateThiessenPolygons : Form
    {
        /// <summary>
        /// Plain X/Y plus ID record for one junction; it must stay serializable because the writer
        /// copies lists of it through Json.
        /// </summary>
        public class PointData
        {
            public double X { get; set; }
            public double Y { get; set; }            
            public string ID { get; set; }
            public PointData() { }
        }
        /// <summary>
        /// Pairs an NTS Voronoi cell with an ID; the ID is always created empty here and the real
        /// asset ID is matched later by location.
        /// </summary>
        public class ThiessenPolygon
        {
            public NetTopologySuite.Geometries.Polygon Polygon { get; set; }
            public string ID { get; set; }
            public ThiessenPolygon() { }
        }

        /// <summary>
        /// Converts the points to NTS coordinates, takes their convex hull, rebuilds it as an
        /// ArcGIS polygon and buffers it outward by rBufferDistance map units when that is
        /// positive. A zero or negative distance returns the bare hull. For example, three
        /// non-collinear points give a triangle whose ring has four coordinates, the first repeated
        /// at the end.
        /// </summary>
        Polygon? CreateConvexHull(List<PointData> points, double rBufferDistance)
        {
            GeometryFactory factory = new GeometryFactory();
            List<Coordinate> coords = new List<Coordinate>();
            foreach (var pt in points)
            {                
                coords.Add(new Coordinate(pt.X, pt.Y));
            }

            MultiPoint multiPoint = factory.CreateMultiPointFromCoords(coords.ToArray());
            NetTopologySuite.Geometries.Geometry hull = multiPoint.ConvexHull();

            // A missing or degenerate hull means there is no usable boundary, and the caller then
            // receives null.
            if (hull == null || hull.Coordinates == null) return null;
            if (hull.Coordinates.Length < 2) return null;

            List<MapPoint> pts = new List<MapPoint>();
            foreach (var pt in hull.Coordinates)
            {
                pts.Add(MapPointBuilderEx.CreateMapPoint(pt.X, pt.Y));
            }

            Polygon? pHullPolygon = PolygonBuilderEx.CreatePolygon(pts);
            if (pHullPolygon == null) return null;

            Polygon? pBufPolygon = null;
            if (rBufferDistance > 0)
            {
                // The "as" cast yields null if the buffer result is not a polygon, and the writer
                // treats a null boundary as "no clipping".
                pBufPolygon = GeometryEngine.Instance.Buffer(pHullPolygon, rBufferDistance) as ArcGIS.Core.Geometry.Polygon;                
            }
            else pBufPolygon = pHullPolygon as Polygon;
            return pBufPolygon;
        }
        /// <summary>
        /// Feeds every point as a site to the NTS VoronoiDiagramBuilder and wraps each resulting
        /// cell. The code does not rely on the cells coming back in input order, so IDs are left
        /// empty and are assigned spatially in the writer. The outer cells reach past the points,
        /// which is why the callers supply a boundary to clip them.
        /// </summary>
        List<ThiessenPolygon> CreateThiessenPolygonFromPoints(List<PointData> points)
        {
            GeometryFactory factory = new GeometryFactory();
            List<Coordinate> coords = new List<Coordinate>();
            foreach (var pt in points)
            {
                coords.Add(new Coordinate(pt.X, pt.Y));
            }

            MultiPoint multiPoint = factory.CreateMultiPointFromCoords(coords.ToArray());

            VoronoiDiagramBuilder voronoi = new VoronoiDiagramBuilder();
            voronoi.SetSites(multiPoint);
            GeometryCollection pThiessenPolygons = voronoi.GetDiagram(factory);

            var result = new List<ThiessenPolygon>();
            // Iterate over polygons
            for (int i = 0; i < pThiessenPolygons.NumGeometries; i++)
            { 
                // The cast assumes every geometry in the diagram is a polygon.
                NetTopologySuite.Geometries.Polygon polygon = (NetTopologySuite.Geometries.Polygon)pThiessenPolygons.GetGeometryN(i);                
                result.Add(new ThiessenPolygon { ID = "", Polygon = polygon });
            }
            return result;
        }
        /// <summary>
        /// Builds a polygon symbol with no fill and an outline in the given colour, or in grey
        /// (128, 128, 128) with alpha 100 when no colour is passed. With bShowOutline false, the
        /// outline colour is also cleared.
        /// </summary>
        ArcGIS.Core.CIM.CIMSymbolReference? GetDefaultThiessenSymbolRef(CIMColor? pColor = null, bool bShowOutline = true)
        {          
            ArcGIS.Core.CIM.CIMSymbolReference? pSymRef = null;
            CIMColor? pSymColor = null;
            if (pColor != null) pSymColor = pColor;
            if (pSymColor == null)
                pSymColor = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(128, 128, 128, 100);

            ArcGIS.Core.CIM.CIMPolygonSymbol pPolygonSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultPolygonSymbol;
            pPolygonSym.SetColor(null);
            if (bShowOutline) pPolygonSym.SetOutlineColor(pSymColor);
            else pPolygonSym.SetOutlineColor(null);
            pSymRef = pPolygonSym.MakeSymbolReference();
             
            return pSymRef;
        }
        /// <summary>
        /// Wraps the default symbol in a simple renderer definition. It is used only when the
        /// output layer has just been created.
        /// </summary>
        ArcGIS.Desktop.Mapping.SimpleRendererDefinition? GetThiessenDefaultRendererDef()
        {
            ArcGIS.Core.CIM.CIMSymbolReference? pSymRef = this.GetDefaultThiessenSymbolRef();
            if (pSymRef == null) return null;
            ArcGIS.Desktop.Mapping.SimpleRendererDefinition pRendererDef = new ArcGIS.Desktop.Mapping.SimpleRendererDefinition()
            {
                SymbolTemplate = pSymRef
            };
            return pRendererDef;

        }

        /// <summary>
        /// Set true while InitAsync loads the controls and cleared at the end of ReadDataAsync.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Number of selected junctions, captured when the form loads.
        /// </summary>
        int m_nSelCount = 0;
        /// <summary>
        /// Boundary traced on the map through btnSelect; the UserDefined boundary type refuses to
        /// run while it is null.
        /// </summary>
        Polygon? m_pBoundary = null;
        /// <summary>
        /// Shared options holder: loaded into the controls, overwritten by SaveData and saved after
        /// each run.
        /// </summary>
        private CyneTra.Core.Info.DemandManagementInfo? m_pDemandMgrInfo;

        public frmCreateThiessenPolygons()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before the form is used. It creates default ThiessenOptions when none
        /// exist, so later code reads ThiessenOptions without null checks. The "Service Areas"
        /// output layer is left out of the combo so it cannot serve as its own boundary.
        /// </summary>
        public async Task<bool> InitAsync(DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;
            m_pDemandMgrInfo = pDemandMgrInfo;
            if (m_pDemandMgrInfo.ThiessenOptions == null)
                m_pDemandMgrInfo.ThiessenOptions = new ThiessenPolygonOption();

            // polygon layers
            string[] sLyrs = LayerWrapper.GetLayerList(4).ToArray();
            cmbLayer.Items.Clear();
            foreach (string item in sLyrs)
            {
                if (item == "Service Areas") continue;
                cmbLayer.Items.Add(item);
            }
            return await ReadDataAsync();
        }
        /// <summary>
        /// The selection checkbox is enabled and checked only when junctions are selected, for
        /// example "(5 selected)." for five. Any boundary type other than UserDefined or
        /// PolygonLayer falls back to the convex option.
        /// </summary>
        async Task<bool> ReadDataAsync()
        {                  
            m_nSelCount = (int)await AssetModule.GetSelectionCount(AssetIDType.Junction);
            chkSelection.Checked = m_nSelCount > 0;
            chkSelection.Enabled = m_nSelCount > 0;
            if (m_nSelCount > 0)
            {
                chkSelection.Text = "Apply to selected junctions only (" + m_nSelCount.ToString() + " selected).";
            }

            if (m_pDemandMgrInfo.ThiessenOptions.BoundaryType == ThiessenBoundaryType.UserDefined)
                optBoundaryUserDefined.Checked = true;
            else if (m_pDemandMgrInfo.ThiessenOptions.BoundaryType == ThiessenBoundaryType.PolygonLayer)
                optBoundaryPolygonLayer.Checked = true;
            else optBoundaryConvex.Checked = true;

            txtDistance.Text = m_pDemandMgrInfo.ThiessenOptions.BufferDistance.ToString();
            WinControl.SelectComboItem(cmbLayer, m_pDemandMgrInfo.ThiessenOptions.PolygonLayer);

            m_bInit = false;
            return true;
        }
        bool ValidInput()
        {
            if (optBoundaryPolygonLayer.Checked && string.IsNullOrEmpty(cmbLayer.Text))
            {
                MessageBox.Show("Please select a polygon layer.", "Service Area");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the controls back into ThiessenOptions after validation; the buffer text is
        /// parsed with Str2Dbl.
        /// </summary>
        bool SaveData()
        {
            if (!ValidInput()) return false;
            if (optBoundaryUserDefined.Checked) m_pDemandMgrInfo.ThiessenOptions.BoundaryType = ThiessenBoundaryType.UserDefined;
            else if (optBoundaryPolygonLayer.Checked) m_pDemandMgrInfo.ThiessenOptions.BoundaryType = ThiessenBoundaryType.PolygonLayer;
            else m_pDemandMgrInfo.ThiessenOptions.BoundaryType = ThiessenBoundaryType.Convex;
            m_pDemandMgrInfo.ThiessenOptions.BufferDistance = StringHandling.Str2Dbl(txtDistance.Text);
            m_pDemandMgrInfo.ThiessenOptions.PolygonLayer = cmbLayer.Text;

            return true;
        }
        /// <summary>
        /// CreateThiessenPolygons is async void, so control returns here at its first await rather
        /// than when the run ends.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {                    
            if (!SaveData()) return;

            this.UseWaitCursor = true;
            CreateThiessenPolygons();
            this.UseWaitCursor = false;
        }
        /// <summary>
        /// Scans the list for the first point lying strictly within the polygon, removes it and
        /// returns its ID; "" means no match. For example, with points A, B and C and a cell
        /// containing B, the method returns B's ID and leaves A and C. Removing the point stops one
        /// junction from labelling two cells, and it also mutates the caller's list.
        /// </summary>
        string GetThiessenAssetID(Polygon pThiessen, List<PointData> pPtList)
        {
            if (pPtList == null || pPtList.Count < 1) return "";
            for (int i = 0; i < pPtList.Count; i++)
            {
                MapPoint pt = MapPointBuilderEx.CreateMapPoint(pPtList[i].X, pPtList[i].Y);                
                if (GeometryEngine.Instance.Within(pt, pThiessen))
                {
                    string item = pPtList[i].ID;
                    pPtList.RemoveAt(i);
                    return item;
                }
            }
            return "";            
        }

        /// <summary>
        /// Writes the cells to the "Service Areas" layer on the QueuedTask thread, creating the
        /// layer in the project's geodatabase if needed. It returns false only when an exception is
        /// caught, so early exits inside the lambda still yield true.
        /// </summary>
        async Task<bool> 
            CreateThiessenPolygons(List<PointData> pPoints, List<ThiessenPolygon>? pThiessenList, 
            ArcGIS.Core.Geometry.Polygon? pBoundaryPolygon, bool bResetFeatures = true)
        {
            //set to draw & create polygons
            try
            {
                await QueuedTask.Run(async () =>
                {
                    bool bSetSymbol = false;
                    ArcGIS.Desktop.Mapping.FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer("Service Areas");
                    if (pLayer == null)
                    {

                        // The geodatabase path is the project key with ".gdb" appended, and the
                        // feature class is ServiceAreas inside it.
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";

                        if (GISTools.CreateServiceAreaGeodatabase(sPath, MapView.Active.Map.SpatialReference) == false) return;

                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\ServiceAreas", "Service Areas");
                        bSetSymbol = true; 
                    }
                    if (pLayer == null) return;

                    ArcGIS.Core.Data.FeatureClass? pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;
                    // An empty QueryFilter matches every row, so this clears the layer before the
                    // new cells are written.
                    if (bResetFeatures) pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());

                    // The Json round trip gives an independent copy, so the removals done by
                    // GetThiessenAssetID do not touch pPoints.
                    List<PointData>? pPtList = JsonConvert.DeserializeObject<List<PointData>>(
                        JsonConvert.SerializeObject(pPoints));

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // One row buffer is reused for every insert; Shape and AssetID are
                        // overwritten on each pass.
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            // With a single junction there is no diagram (pThiessenList is null),
                            // so the whole boundary becomes that junction's area, but only if the
                            // point lies within it.
                            if (pPtList.Count == 1)
                            {
                                if (pBoundaryPolygon == null) return;
                                string sID = GetThiessenAssetID(pBoundaryPolygon, pPtList);
                                if (!string.IsNullOrEmpty(sID))
                                {
                                    rowBuffer["Shape"] = pBoundaryPolygon;
                                    rowBuffer["AssetID"] = sID;                             
                                    insertCursor.Insert(rowBuffer);
                                }

                            }
                            else
                            {
                                foreach (ThiessenPolygon item in pThiessenList)
                                {
                                    // Cells with no coordinates, or fewer than two, cannot form a
                                    // polygon and are skipped.
                                    if (item.Polygon == null || item.Polygon.Coordinates == null)
                                    {
                                        continue;
                                    }
                                    if (item.Polygon.Coordinates.Length < 2)
                                    {     
                                        continue;
                                    }

                                    List<MapPoint> pMapPts = new List<MapPoint>();
                                    foreach (var pPt in item.Polygon.Coordinates)
                                    {
                                        pMapPts.Add(MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y));
                                    }
                                    ArcGIS.Core.Geometry.Polygon pPolygon = PolygonBuilderEx.CreatePolygon(pMapPts);
                                    // The ID is matched against the unclipped cell, which contains
                                    // its own site, before the cell is cut to the boundary.
                                    string sID = GetThiessenAssetID(pPolygon, pPtList);
                                    ArcGIS.Core.Geometry.Polygon? pThiessen;
                                    if (pBoundaryPolygon != null)
                                    {
                                        // Clips the cell to the boundary; cells that fall outside
                                        // the boundary give an empty intersection.
                                        pThiessen = GeometryEngine.Instance.Intersection(pBoundaryPolygon, pPolygon) as Polygon;
                                    }
                                    else pThiessen = pPolygon;
                                    rowBuffer["Shape"] = pThiessen;
                                    rowBuffer["AssetID"] = sID;                                  
                                    insertCursor.Insert(rowBuffer);
                                }
                            }
                            // Pushes the buffered inserts to the feature class before the cursor
                            // is disposed.
                            insertCursor.Flush();
                        }
                    }

                    // The default renderer is applied only to a layer created in this call, so the
                    // symbology of an existing layer is kept.
                    if (bSetSymbol)
                    {
                        ArcGIS.Desktop.Mapping.SimpleRendererDefinition? simpleRender = this.GetThiessenDefaultRendererDef();
                        if (simpleRender != null)
                        {
                            CIMRenderer render = pLayer.CreateRenderer(simpleRender);
                            pLayer.SetRenderer(render);
                        }
                    }                    
                });
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Collects junction points, then builds and writes the cells. With the checkbox on, it
        /// reads only the layer's current selection and returns false if the selection is missing
        /// or empty. A non-null boundary adds an Intersects filter. rBufferDistance matters only
        /// when no boundary is given.
        /// </summary>
        async Task<bool> CreateThiessenPolygons(ArcGIS.Desktop.Mapping.FeatureLayer? pAssetLayer, int nAssetFldIndex,
            ArcGIS.Core.Geometry.Polygon? pBoundaryPolygon, double rBufferDistance, bool bResetFeatures = true)
        {
            try
            {

                //set to draw & create polygons
                bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;
                RowCursor? pAssetCursor = null;

                if (bApplySelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                    if (pSelection == null) return false;
                    long nSelType = await LayerWrapper.GetCount(pSelection);
                    if (nSelType < 1) return false;

                    if (pBoundaryPolygon == null)
                        pAssetCursor = await LayerWrapper.Search(pSelection, true);

                    else
                        pAssetCursor = await LayerWrapper.Search(pSelection, pBoundaryPolygon
                            , "", SpatialRelationship.Intersects);

                }
                else
                {
                    if (pBoundaryPolygon == null)
                        pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                    else
                        pAssetCursor = await LayerWrapper.Search(pAssetLayer, pBoundaryPolygon
                            , "", SpatialRelationship.Intersects);
                }

                if (pAssetCursor == null)
                {
                    ServiceModule.ShowMsg("Junction data is empty or invalid.", MessageCategory.Error);
                    return false;
                }

                List<PointData> pPoints = new List<PointData>(); 
                // The cursor is consumed on the QueuedTask thread. Rows with an empty ID or an
                // empty shape are skipped, and each shape is cast to MapPoint, so the layer must
                // hold points.
                await QueuedTask.Run(() =>
                {
                    while (pAssetCursor.MoveNext())
                    {
                        ArcGIS.Core.Data.Feature pFeat = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;

                        string sID = StringHandling.DBObj2Str(pFeat[nAssetFldIndex]);
                        if (string.IsNullOrEmpty(sID)) continue;
                        ArcGIS.Core.Geometry.Geometry pGeo = pFeat.GetShape();
                        if (pGeo == null || pGeo.IsEmpty) continue;

                        MapPoint pMapPt = (MapPoint)pGeo;
                        pPoints.Add(new PointData() { ID = sID, X = pMapPt.X, Y = pMapPt.Y });
                    }
                });
                if (pPoints.Count < 1) return false;
                // One point skips the diagram entirely; the writer then uses the boundary itself
                // as the area.
                if (pPoints.Count == 1)
                {
                    return await CreateThiessenPolygons(pPoints, null, pBoundaryPolygon, bResetFeatures);
                }
                else
                {
                    List<ThiessenPolygon> pThiessenList = CreateThiessenPolygonFromPoints(pPoints);                    

                    if (pThiessenList == null || pThiessenList.Count < 1)
                    {
                        ServiceModule.ShowMsg("Could not create Thiessen polygons.", MessageCategory.Error);
                        return false;
                    }
                    if (pBoundaryPolygon == null)
                    {
                        // The convex option arrives here with a null boundary. The hull of these
                        // same points, buffered, becomes the clip polygon, and a null hull leaves
                        // the cells unclipped.
                        Polygon? pConvex = CreateConvexHull(pPoints, rBufferDistance);                        
                        return await CreateThiessenPolygons(pPoints, pThiessenList, pConvex, bResetFeatures);
                    }
                   
                    return await CreateThiessenPolygons(pPoints, pThiessenList, pBoundaryPolygon, bResetFeatures);                   
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Resolves the junction layer and its ID field index and reads the boundary settings saved
        /// by SaveData. It then runs the point-layer overload once for each boundary. Each failure
        /// before the run shows a message and stops.
        /// </summary>
        private async void CreateThiessenPolygons()
        {
            AssetRegInfo? pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            //check point asset
            try
            {
                ArcGIS.Desktop.Mapping.FeatureLayer? pAssetLayer = AssetModule.GetJunctionLayer();
                if (pAssetLayer == null)
                {
                    ServiceModule.ShowMsg("Junction layer is empty.", MessageCategory.Error);
                    return;
                }
                string sAssetIDFld = pAssetReginfo.GetJunctionAssetIDField();
                if (string.IsNullOrEmpty(sAssetIDFld))
                {
                    ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                    return;
                }

                int nAssetFldIndex = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);
                if (nAssetFldIndex < 0)
                {
                    ServiceModule.ShowMsg("Could not find junction ID field.", MessageCategory.Error);
                    return;
                }

                // Not read further in this method; the point-layer overload reads the checkbox
                // itself.
                bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;

                ThiessenBoundaryType nBoundaryType = m_pDemandMgrInfo.ThiessenOptions.BoundaryType;
                double rBufferDistance = m_pDemandMgrInfo.ThiessenOptions.BufferDistance;

                if (nBoundaryType == ThiessenBoundaryType.UserDefined && m_pBoundary == null)
                {
                    ServiceModule.ShowMsg("User defined polygon is empty.", MessageCategory.Error);
                    return;
                }

                // The first successful run clears the output layer, and later runs append to it.
                bool bResetFeatures = true;
                bool bOK = false;

                if (nBoundaryType == ThiessenBoundaryType.Convex)
                {
                    bool bCreated = await CreateThiessenPolygons(pAssetLayer, nAssetFldIndex,
                        null, rBufferDistance, bResetFeatures);
                    bOK = bCreated;
                }
                else if (nBoundaryType == ThiessenBoundaryType.UserDefined)
                {
                    bool bCreated = await CreateThiessenPolygons(pAssetLayer, nAssetFldIndex,
                        m_pBoundary, rBufferDistance, bResetFeatures);
                    bOK = bCreated;
                }
                else
                {
                    if (string.IsNullOrEmpty(m_pDemandMgrInfo.ThiessenOptions.PolygonLayer))
                    {
                        ServiceModule.ShowMsg("Polygon layer is empty.", MessageCategory.Error);
                        return;
                    }
                    ArcGIS.Desktop.Mapping.FeatureLayer? pBackLayer = LayerWrapper.GetFeatureLayer(m_pDemandMgrInfo.ThiessenOptions.PolygonLayer);
                    if (pBackLayer == null)
                    {
                        ServiceModule.ShowMsg("Polygon feature layer is empty.", MessageCategory.Error);
                        return;
                    }

                    RowCursor? pBackCursor = null;
                    // Selected boundary features are used when any exist; otherwise every feature
                    // in the layer is used, including when no selection object is returned.
                    Selection? pSelection = await LayerWrapper.GetSelection(pBackLayer);
                    long nSelectCount = 0;
                    if (pSelection != null) nSelectCount = await LayerWrapper.GetCount(pSelection);
                    if (nSelectCount > 0)
                    {
                        pBackCursor = await LayerWrapper.Search(pSelection, true);
                    }
                    else
                    {
                        pBackCursor = await LayerWrapper.Search(pBackLayer);
                    }
                    // Runs the point-layer overload once for each boundary polygon. For example,
                    // with three polygons where the first holds no junctions: the first run
                    // returns false and bResetFeatures stays true, the second clears the layer and
                    // writes, and the third appends.
                    await QueuedTask.Run(async () =>
                    {
                        while (pBackCursor.MoveNext())
                        {
                            ArcGIS.Core.Data.Feature pFeature = (ArcGIS.Core.Data.Feature)pBackCursor.Current;
                            ArcGIS.Core.Geometry.Geometry pGeo = pFeature.GetShape();
                            if (pGeo == null || pGeo.IsEmpty) continue;

                            bool bCreated = await CreateThiessenPolygons(pAssetLayer, nAssetFldIndex,
                                (Polygon)pGeo, rBufferDistance, bResetFeatures);
                            if (bCreated)
                            {
                                bResetFeatures = false;
                                bOK = true;
                            }
                        }
                    });
                }
                // The message appears only if at least one run succeeded; the redraw and the
                // saving of the options happen either way.
                if (bOK) ServiceModule.ShowMsg("Thiessen polygons have been created.", MessageCategory.Error);                
 
                if (MapView.Active != null) MapView.Active.RedrawAsync(false);
                AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Cancels any live selection and asks the user for a polygon on the map. A null result
        /// keeps the earlier boundary; otherwise Z is removed from the polygon before it is stored
        /// and drawn.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please trace a bundary on the map.", MessageCategory.Error);

            object pGeo = AssetModule.GetLiveSelectPolygon(this);
            if (pGeo == null) return;
            m_pBoundary = (Polygon)pGeo;
            m_pBoundary = (Polygon)GISTools.DisableZAware(m_pBoundary);
            AssetModule.DrawPlygon(m_pBoundary);
        }
        /// <summary>
        /// Enables only the inputs of the checked boundary option; the buffer distance applies only
        /// to the convex option.
        /// </summary>
        void SetControlStatus()
        {
            lblDistance.Enabled = optBoundaryConvex.Checked;
            txtDistance.Enabled = optBoundaryConvex.Checked;
            lblMapUnits.Enabled = optBoundaryConvex.Checked;
            btnSelect.Enabled = optBoundaryUserDefined.Checked;
            cmbLayer.Enabled = optBoundaryPolygonLayer.Checked;
        }

        /// <summary>
        /// Each of the three radio buttons calls SetControlStatus when it changes, so the enabled
        /// inputs always follow the current choice.
        /// </summary>
        private void optBoundaryConvex_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optBoundaryUserDefined_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optBoundaryPolygonLayer_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a boundary group holding three radio options and their inputs, the
        /// selection checkbox and the Create button wired to okButton_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateThiessenPolygons));
            this.okButton = new System.Windows.Forms.Button();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.lblMapUnits = new System.Windows.Forms.Label();
            this.txtDistance = new System.Windows.Forms.TextBox();
            this.lblDistance = new System.Windows.Forms.Label();
            this.optBoundaryPolygonLayer = new System.Windows.Forms.RadioButton();
            this.optBoundaryUserDefined = new System.Windows.Forms.RadioButton();
            this.optBoundaryConvex = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(462, 201);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Create";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(15, 206);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(245, 24);
            this.chkSelection.TabIndex = 39;
            this.chkSelection.Text = "Apply to selected junctions only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbLayer);
            this.groupBox1.Controls.Add(this.btnSelect);
            this.groupBox1.Controls.Add(this.lblMapUnits);
            this.groupBox1.Controls.Add(this.txtDistance);
            this.groupBox1.Controls.Add(this.lblDistance);
            this.groupBox1.Controls.Add(this.optBoundaryPolygonLayer);
            this.groupBox1.Controls.Add(this.optBoundaryUserDefined);
            this.groupBox1.Controls.Add(this.optBoundaryConvex);
            this.groupBox1.Location = new System.Drawing.Point(15, 17);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(547, 174);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Thiessen Polygon Boundary";
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(233, 126);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(205, 28);
            this.cmbLayer.TabIndex = 18;
            // 
            // btnSelect
            // 
            this.btnSelect.Image = (System.Drawing.Image)resources.GetObject("btnSelect.Image");
            this.btnSelect.Location = new System.Drawing.Point(233, 75);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(42, 25);
            this.btnSelect.TabIndex = 17;
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // lblMapUnits
            // 
            this.lblMapUnits.AutoSize = true;
            this.lblMapUnits.Location = new System.Drawing.Point(444, 28);
            this.lblMapUnits.Name = "lblMapUnits";
            this.lblMapUnits.Size = new System.Drawing.Size(84, 20);
            this.lblMapUnits.TabIndex = 5;
            this.lblMapUnits.Text = "(map units)";
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(371, 26);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(67, 27);
            this.txtDistance.TabIndex = 4;
            // 
            // lblDistance
            // 
            this.lblDistance.AutoSize = true;
            this.lblDistance.Location = new System.Drawing.Point(233, 28);
            this.lblDistance.Name = "lblDistance";
            this.lblDistance.Size = new System.Drawing.Size(132, 20);
            this.lblDistance.TabIndex = 3;
            this.lblDistance.Text = "Buffering distance:";
            // 
            // optBoundaryPolygonLayer
            // 
            this.optBoundaryPolygonLayer.AutoSize = true;
            this.optBoundaryPolygonLayer.Location = new System.Drawing.Point(17, 127);
            this.optBoundaryPolygonLayer.Name = "optBoundaryPolygonLayer";
            this.optBoundaryPolygonLayer.Size = new System.Drawing.Size(122, 24);
            this.optBoundaryPolygonLayer.TabIndex = 2;
            this.optBoundaryPolygonLayer.TabStop = true;
            this.optBoundaryPolygonLayer.Text = "Polygon layer:";
            this.optBoundaryPolygonLayer.UseVisualStyleBackColor = true;
            this.optBoundaryPolygonLayer.CheckedChanged += new System.EventHandler(this.optBoundaryPolygonLayer_CheckedChanged);
            // 
            // optBoundaryUserDefined
            // 
            this.optBoundaryUserDefined.AutoSize = true;
            this.optBoundaryUserDefined.Location = new System.Drawing.Point(17, 76);
            this.optBoundaryUserDefined.Name = "optBoundaryUserDefined";
            this.optBoundaryUserDefined.Size = new System.Drawing.Size(147, 24);
            this.optBoundaryUserDefined.TabIndex = 1;
            this.optBoundaryUserDefined.TabStop = true;
            this.optBoundaryUserDefined.Text = "User defined area";
            this.optBoundaryUserDefined.UseVisualStyleBackColor = true;
            this.optBoundaryUserDefined.CheckedChanged += new System.EventHandler(this.optBoundaryUserDefined_CheckedChanged);
            // 
            // optBoundaryConvex
            // 
            this.optBoundaryConvex.AutoSize = true;
            this.optBoundaryConvex.Location = new System.Drawing.Point(17, 26);
            this.optBoundaryConvex.Name = "optBoundaryConvex";
            this.optBoundaryConvex.Size = new System.Drawing.Size(137, 24);
            this.optBoundaryConvex.TabIndex = 0;
            this.optBoundaryConvex.TabStop = true;
            this.optBoundaryConvex.Text = "Convex polygon";
            this.optBoundaryConvex.UseVisualStyleBackColor = true;
            this.optBoundaryConvex.CheckedChanged += new System.EventHandler(this.optBoundaryConvex_CheckedChanged);
            // 
            // frmCreateThiessenPolygons
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 254);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateThiessenPolygons";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Service Areas";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optBoundaryPolygonLayer;
        private System.Windows.Forms.RadioButton optBoundaryUserDefined;
        private System.Windows.Forms.RadioButton optBoundaryConvex;
        private System.Windows.Forms.Label lblDistance;
        private System.Windows.Forms.Label lblMapUnits;
        private System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.ComboBox cmbLayer;
    }
}
