/*
 * Event handlers of the 2D model editor form that define the model's 2D area polygon, draw wall
 * and boundary lines against it, set up boundary line and point source layers, and start mesh
 * redraw and result export. Handlers that touch the 2D area use only m_pModelInfo.TwoDAreas[0].
 * The drawing handlers follow one order: check the layer settings, resolve the feature layer and
 * ID field index, cancel any pending live selection, collect a geometry from the map, write a GIS
 * feature with a new ID, then add a matching record to the in-memory area and refresh its grid.
 * Most edits set m_bDirty to true.
 */
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AquaView.Contracts;
using Prism.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.AssetModule.Utl;
using CyneTra.AssetModule;
using ArcGIS.Core.Internal.CIM;
using CyneTra.Application;
using System.CodeDom;
using CyneTra.Editor.SWMM;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Core.FeatureClasses;

namespace CyneTra.ModelModule;

public partial class frmEdit2DModel : Form
{
    /// <summary>
    /// Each required setting is checked in turn: the wall layer name, its ID field, and a first 2D
    /// area with a vertex list. Any missing piece stops the handler with a message before the user
    /// is asked to draw.
    /// </summary>
    private async void btnWallAdd_Click(object sender, EventArgs e)
    {
        if( null == m_pModelInfo.WallLayer || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer) )
        {
            ServiceModule.ShowMsg("Please specify a linear structure layer.");
            return;
        }

        if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField))
        {
            ServiceModule.ShowMsg("Please specify a structure ID field.");
            return;
        }

        // This check only tests Points for null, so an empty vertex list gets past it and is
        // caught again inside the try block.
        if (null == m_pModelInfo.TwoDAreas || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
        {
            ServiceModule.ShowMsg("2D Area is empty. Please define a 2D area and try again.");
            return;
        }

        TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];
        if (null == pAreaInfo ) return;


        FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);
        if (null == pLayer)
        {
            ServiceModule.ShowMsg("Could not locate linear structure layer " + m_pModelInfo.WallLayer.Layer + ".");
            return;
        }

        // FindFieldAsync gives a field index, and a negative value means the name was not found.
        // The index found here becomes the column that receives the new ID in AddFeatureAsync.
        int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.WallLayer.IDField);
        if (nIDField < 0)
        {
            ServiceModule.ShowMsg("Could not locate structure ID field.");
            return;
        }

        try
        {
            List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
            if (pPoints == null || pPoints.Count < 1)
            {
                ServiceModule.ShowMsg("2D area polygon is empty.");
                return;
            }

            // Cancels any live selection still in progress before a new line is requested.
            AssetModule.AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please draw a line.");
            // A null result means nothing was drawn. Any result that is not a non-empty Polyline
            // is rejected below.
            object pGeometry = AssetModule.AssetModule.GetLiveSelectLine(this);
                
            if ( null == pGeometry) return;
            // A result that is not a Geometry would throw on this cast, and the catch block would
            // show the exception message.
            Geometry pLine = (Geometry)pGeometry;
 
            if ( null == pLine || pLine is not Polyline || pLine.IsEmpty)
            {
                ServiceModule.ShowMsg("Could not create a linear structure.");
                return;
            }

            // The ID is taken from the area before the feature is written. If AddFeatureAsync
            // returns false, the handler stops and no WallLine is stored.
            string sID = pAreaInfo.GetNextWallLineID();                
            // The line is passed through GISTools.DisableZAware before it is written, and sID goes
            // into the nIDField column.
            if (!await GISTools.AddFeatureAsync(pLayer, GISTools.DisableZAware(pLine), true, nIDField, sID))
                return;

            if (pAreaInfo.WallLines == null) pAreaInfo.WallLines = new List<WallLine>();
            // The WallLine parts are built from the drawn pLine, not from the geometry that was
            // passed to the layer.
            pAreaInfo.WallLines.Add(new WallLine { ID = sID, Parts = AquaViewWallGeometryReader.BuildPolylineParts(pLine as Polyline) });
            gridViewWalls.RefreshData();
            m_bDirty = true;
        }
        catch (Exception pEx)
        {
            ServiceModule.ShowMsg(pEx.Message);
        }  
    }

    /// <summary>
    /// Opens the infiltration dialog for the focused mesh area row. The dialog's result is not
    /// checked, so the grid refresh and the dirty flag run however the dialog is closed.
    /// </summary>
    private void btnInfiltration_Click(object sender, EventArgs e)
    {
        if (null == gridViewMeshAreas.GetFocusedRow()) return;

        MeshAreaLayer pArea = gridViewMeshAreas.GetFocusedRow() as MeshAreaLayer;
        if ( null == pArea ) return;

        Infiltration pInfiltration = pArea.Infiltration;
        // A new default Infiltration is attached to the area before the dialog opens. It stays
        // attached even if Init fails or the user cancels.
        if (null == pInfiltration) 
            pArea.Infiltration = pInfiltration  = new Infiltration();

        frmInfiltration frm = new frmInfiltration();
        if (!frm.Init(pInfiltration)) return;

        frm.ShowDialog();
        gridViewMeshAreas.RefreshData();
        m_bDirty = true;
    }

    /// <summary>
    /// Rebuilds the mesh graphics from the first area's Meshes. It returns silently when no area
    /// exists.
    /// </summary>
    private async void mnuRedrawMesh_Click(object sender, EventArgs e)
    {
        if ( null == m_pModelInfo || null == m_pModelInfo.TwoDAreas ||
             m_pModelInfo.TwoDAreas.Count < 1) return;

        TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
        if (!await TwoDModelUtl.CreateMeshAsync(p2DArea.Meshes))
        {
            ServiceModule.ShowMsg("Failed to create meshes on the map.");
            return;
        }

        TwoDMapping.Reset2DMapAsync(false);

        // The map is redrawn only when there is an active map view.
        if (null != MapView.Active)
            MapView.Active.RedrawAsync(false);
    }

    /// <summary>
    /// Uses a picked subcatchment as the 2D area outline. The live selection returns an asset ID,
    /// and the geometry is then looked up on the subcatchment layer through the registered ID
    /// field.
    /// </summary>
    private async void mnuPickSubcatchment_Click(object sender, EventArgs e)
    {
        AssetModule.AssetModule.CancelLiveSelect();

        ServiceModule.ShowMsg("Please select a subcatchment.");
        string sID = AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.Subcatchment);

        if (string.IsNullOrEmpty(sID)) return;
        FeatureLayer pLayer = AssetModule.AssetModule.GetSubcatchmentLayer();
        if (null == pLayer)
        {
            ServiceModule.ShowMsg("Could not find subcatchment layer.");
            return;
        }

        string sAssetIDFld = AssetService.GetInstance().AssetRegInfo.GetSubcatchmentLayerMappingInfo().IDField;
        if (string.IsNullOrEmpty(sAssetIDFld))
        {
            ServiceModule.ShowMsg("Subcatchment's ID field is empty.");
            return;
        }

        Geometry pGeo = await LayerWrapper.GetGeometryByID(pLayer, sAssetIDFld, sID);
        if ( null == pGeo ) return;

        // A geometry that is not a polygon ends the handler without a message. Multipart polygons,
        // which include donuts, are refused with a message.
        if (pGeo is not Polygon) return;
        Polygon pPolygon = (Polygon)pGeo;

        if (GeometryWrapper.IsMultiPart(pPolygon))
        {
            ServiceModule.ShowMsg("2D area cannot be a multipart or donut polygon.");
            return;
        }

        // The list and its first entry are created when missing, so this also works on a model
        // with no area yet. An existing first area keeps its walls, boundary lines and point
        // sources; only Points and Area are replaced.
        if( null == m_pModelInfo.TwoDAreas) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
        if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());

        m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(pPolygon);
        // Unlike the polygon-layer pick, the area here uses the single-argument GetSubcatchArea
        // overload, with no unit flag.
        m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(pGeo);

        // Draws a new polygon built from the picked one.
        AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(pPolygon));
        m_bDirty = true;
    }

    /// <summary>
    /// Same flow as the subcatchment pick, but the polygon is a background feature selected from
    /// the 2D area layer named in TwoDSetting.TwoDAreaLayer.
    /// </summary>
    private void mnuPickPolygon_Click(object sender, EventArgs e)
    {
        AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
        if (null == pAssetReg) return;

        if (null == pAssetReg.TwoDSetting || string.IsNullOrEmpty(pAssetReg.TwoDSetting.TwoDAreaLayer))
        {
            ServiceModule.ShowMsg("2D Area layer is empty.  Please specify a 2D area layer in Options dialog.");
            return;
        }

        FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pAssetReg.TwoDSetting.TwoDAreaLayer);
        if (null == pLayer)
        {
            ServiceModule.ShowMsg(pAssetReg.TwoDSetting.TwoDAreaLayer + " is empty.  Please specify a valid 2D area layer in Options dialog.");
            return;
        }

        AssetModule.AssetModule.CancelLiveSelect();
        ServiceModule.ShowMsg("Please select a polygon from " + pAssetReg.TwoDSetting.TwoDAreaLayer + ".");
        Geometry pLiveGeo = AssetModule.AssetModule.GetLiveSelectBackgroundFeatureGeomtry(this, pLayer);
        if( null == pLiveGeo ) return;

        if (pLiveGeo is not Polygon) return;
 
        Polygon polygon = (Polygon)pLiveGeo;
        if (GeometryWrapper.IsMultiPart(polygon))
        {
            ServiceModule.ShowMsg("2D area cannot be a multipart or donut polygon.");
            return;
        }

        if (null == m_pModelInfo.TwoDAreas) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
        if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());

        m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(polygon);
        // The area is computed with the current US-unit flag from ModelWrapper.IsUSUnit.
        m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(ModelWrapper.IsUSUnit(), pLiveGeo);

        AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(polygon));
        m_bDirty = true;
    }

    /// <summary>
    /// Rebuilds a polygon from the stored vertices and hands it to frmSimplifyGeometry. Points and
    /// Area are replaced only when the dialog reports m_bOK.
    /// </summary>
    private void mnuSimplify2DArea_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo || null == m_pModelInfo.TwoDAreas ||
            m_pModelInfo.TwoDAreas.Count < 1 )
        {
            ServiceModule.ShowMsg("2D Area is empty.");
            return;
        }

        List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
        if (pPoints == null || pPoints.Count < 1)
        {
            ServiceModule.ShowMsg("2D area polygon is empty.");
            return;
        }

        // A null polygon from the builder is reported as an invalid 2D area.
        Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints));
        if (null == pPolygon)
        {
            ServiceModule.ShowMsg("2D area is an invalid polygon.");
            return;
        }

        frmSimplifyGeometry frm = new frmSimplifyGeometry ();
        if (!frm.Init("Simplify 2D Area", pPolygon)) return;

        frm.ShowDialog();
        if (!frm.m_bOK)
            return;

        // The dialog output is cast straight to Polygon. The new Area then shows in propertyGrid1
        // after its Refresh.
        Polygon pOutput = (Polygon)frm.m_pOutputGeometry;
        m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(pOutput);
        m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(ModelWrapper.IsUSUnit(), pOutput);
        propertyGrid1.Refresh();

        AssetModule.AssetModule.DrawPlygon(pOutput);
    }

    /// <summary>
    /// Redraws the stored outline on the map without changing the model.
    /// </summary>
    private void mnuRedraw2DArea_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo || null == m_pModelInfo.TwoDAreas ||
            m_pModelInfo.TwoDAreas.Count < 1)
        {
            ServiceModule.ShowMsg("2D Area is empty.");
            return;
        }

        List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
        if (pPoints == null || pPoints.Count < 1)
        {
            ServiceModule.ShowMsg("2D area polygon is empty.");
            return;
        }

        AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints)));
    }

    /// <summary>
    /// Appends a blank BoundaryLine to the list bound to the grid. The list is created first when
    /// the grid has no data source.
    /// </summary>
    private void btnBoundaryLineAdd_Click(object sender, EventArgs e)
    {
        if (null == gridBoundaryLine.DataSource)
            gridBoundaryLine.DataSource = new List<BoundaryLine>();

        List<BoundaryLine> pList = gridBoundaryLine.DataSource as List<BoundaryLine>;
        pList.Add(new BoundaryLine());

        gridViewBoundaryLine.RefreshData();
        m_bDirty = true;
    }

    /// <summary>
    /// Removes the focused boundary line from the grid's list. Confirmation is asked for only when
    /// the GIS feature will also be deleted.
    /// </summary>
    private void btnBoundaryLineDelete_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo) return;

        if (null == gridViewBoundaryLine.GetFocusedRow()) return;
        BoundaryLine pBoundaryLine  = gridViewBoundaryLine.GetFocusedRow() as BoundaryLine;
        if (null == pBoundaryLine) return;

        // The ID is read before the row is removed, because the GIS delete below needs it.
        string sID = pBoundaryLine.ID;
        
        // The GIS feature is deleted only when a boundary layer is configured with RemoveGIS set
        // and a non-empty layer name.
        bool bDeleteGIS = null != m_pModelInfo.BoundaryLineLayer && m_pModelInfo.BoundaryLineLayer.RemoveGIS
                            && !string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer);
        if (bDeleteGIS)
        {
            DialogResult dlgResult = MessageBox.Show("Are you sure you want to delete the selected boundary line and its associated GIS feature?",
                                        "2D Modeling", MessageBoxButtons.YesNo);

            if (dlgResult != DialogResult.Yes)
                return;
        }

        var pList = gridViewBoundaryLine.DataSource as List<BoundaryLine>;
        if (pList != null)
        {
            pList.Remove(pBoundaryLine);
            gridViewBoundaryLine.RefreshData();
        }

        // A line with an empty ID is removed from the list only.
        if (bDeleteGIS && !string.IsNullOrEmpty(sID))
        {
            DeleteBoundaryLinesAsync(sID);
        }
        m_bDirty = true;
    }

    /// <summary>
    /// Empties the boundary line list after a Yes answer. The question wording depends on whether
    /// GIS features will be removed too.
    /// </summary>
    private void btnBoundaryLineClear_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo) return;

        if (null == gridViewBoundaryLine.DataSource) return;
        
        var pList = gridViewBoundaryLine.DataSource as List<BoundaryLine>;
        if (null == pList || pList.Count < 1) return;

        bool bDeleteGIS = null != m_pModelInfo.BoundaryLineLayer && m_pModelInfo.BoundaryLineLayer.RemoveGIS
                    && !string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer);
        if (bDeleteGIS)
        {
            DialogResult dlgResult = MessageBox.Show("Are you sure you want to clear the Boundary Line data and its associated GIS features?",
                                        "2D Modeling", MessageBoxButtons.YesNo);

            if (dlgResult != DialogResult.Yes)
                return;
        }
        else
        {
            DialogResult dlgResult = MessageBox.Show("Do you want to clear Boundary Line data?",
                                        "2D Modeling", MessageBoxButtons.YesNo);

            if (dlgResult != DialogResult.Yes)
                return;
        }
        // The list is cleared in place, so every holder of the same list object sees it empty.
        pList.Clear();
        gridViewBoundaryLine.RefreshData();

        if (bDeleteGIS)
        {
            // DeleteBoundaryLinesAsync is called once for the whole clear, with an empty string
            // instead of a single ID.
            DeleteBoundaryLinesAsync("");
        }
        m_bDirty = true;
    }

    /// <summary>
    /// Creates the boundary layer settings object when missing, then lets frmBoundaryLineLayer edit
    /// it. If Init fails, the handler returns before the dirty flag is set, but the new settings
    /// object stays attached.
    /// </summary>
    private async void btnSetBoundaryLayer_Click(object sender, EventArgs e)
    {
        if( null == m_pModelInfo.BoundaryLineLayer ) m_pModelInfo.BoundaryLineLayer = new BoundaryLineLayer();
 
        frmBoundaryLineLayer frm = new frmBoundaryLineLayer ();
        if (!await frm.Init(m_pModelInfo.BoundaryLineLayer)) return;

        frm.ShowDialog(this);
        m_bDirty = true;
    }

    /// <summary>
    /// Makes a boundary line out of the part of the 2D area outline that lies inside a polygon the
    /// user traces. It needs the same layer, ID field and area checks as wall creation.
    /// </summary>
    private async void btnCreateBoundaryLine_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo.BoundaryLineLayer || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer))
        {
            ServiceModule.ShowMsg("Please specify a Boundary Line layer.");
            return;
        }

        if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField))
        {
            ServiceModule.ShowMsg("Please specify a boundary ID field.");
            return;
        }

        if (null == m_pModelInfo.TwoDAreas || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
        {
            ServiceModule.ShowMsg("2D Area is empty. Please define a 2D area and try again.");
            return;
        }

        TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];
        if (null == pAreaInfo ) return;

        FeatureLayer pLayer =  LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);
        if (null == pLayer)
        {
            ServiceModule.ShowMsg("Could not locate Boundary Line layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".");
            return;
        }

        int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.BoundaryLineLayer.IDField);
        if (nIDField < 0)
        {
            ServiceModule.ShowMsg("Could not locate boundary ID field.");
            return;
        }

        try
        {
            List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
            if (pPoints == null || pPoints.Count < 1)
            {
                ServiceModule.ShowMsg("2D area polygon is empty.");
                return;
            }

            Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints));
            // The area outline is drawn first so the user can see the edge they need to trace
            // across.
            AssetModule.AssetModule.DrawPlygon(pPolygon);

            AssetModule.AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please trace a polygon to intersect with 2D area.");

            object pGeometry = AssetModule.AssetModule.GetLiveSelectPolygon(this);
            if( null == pGeometry) return;

            // The outline is built as a polyline from the same vertices, so intersecting it with
            // the traced polygon gives line pieces, not an area. For example, a traced rectangle
            // across one side of a square area returns the stretch of that side inside the
            // rectangle.
            Polyline pOutline = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPoints));
            if (null == pOutline) return;

            Geometry pLine = GeometryEngine.Instance.Intersection(pOutline, (Geometry)pGeometry);

            // A traced polygon that misses the outline gives an empty or non-polyline result,
            // which is rejected with a message.
            if ( null == pLine || pLine is not Polyline || pLine.IsEmpty)
            {
                ServiceModule.ShowMsg("Could not create a boundary line. Please digitize a polygon that intersects the 2D area boundary.");
                return;
            }

            string sID = pAreaInfo.GetNextBoundaryLineID();                
            // Unlike a wall, the intersected line is written without DisableZAware, and the stored
            // BoundaryLine keeps only its ID.
            if (!await GISTools.AddFeatureAsync(pLayer, pLine, true, nIDField, sID))
                return;

            if (pAreaInfo.BoundaryLines == null) pAreaInfo.BoundaryLines = new List<BoundaryLine>();
            pAreaInfo.BoundaryLines.Add(new BoundaryLine { ID = sID });
            gridViewBoundaryLine.RefreshData();
            m_bDirty = true;
        }
        catch (Exception pEx)
        {
            ServiceModule.ShowMsg(pEx.Message);
        }  
    }

    /// <summary>
    /// Needs the focused row to be a BoundaryLineLayer whose layer name resolves to a feature
    /// layer. After a Yes answer, every feature in that layer is deleted, while the in-memory
    /// boundary list is left unchanged.
    /// </summary>
    private void btnDeleteBoundaryLine_Click(object sender, EventArgs e)
    {
        if (null == gridViewBoundaryLine.GetFocusedRow()) return;

        BoundaryLineLayer pBoundaryLayer = gridViewBoundaryLine.GetFocusedRow() as BoundaryLineLayer;
        if (null == pBoundaryLayer)
        {
            ServiceModule.ShowMsg("Please select a boundary line layer.");
            return;
        }
 
        if (string.IsNullOrEmpty(pBoundaryLayer.Layer))
        {
            ServiceModule.ShowMsg("The boundary line layer is empty.");
            return;
        }

        FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(pBoundaryLayer.Layer);
        if (null == pLayer)
        {
            ServiceModule.ShowMsg("Boundary line layer " + pBoundaryLayer.Layer + " is invalid.");
            return;
        }

        DialogResult dlgResult = MessageBox.Show("Do you want to delete all Boundary Line features?",
                                "2D Modeling", MessageBoxButtons.YesNo);

        if (dlgResult != DialogResult.Yes)
            return;
        GISTools.DeleteAllFeatureAsync(pLayer, true);
    }

    /// <summary>
    /// Runs the form's Validate whenever any item on this toolbar is clicked, so the control that
    /// had focus validates its pending input.
    /// </summary>
    private void toolStrip7_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
        Validate();
    }

    /// <summary>
    /// Exports results for the first area, which must have a vertex list.
    /// </summary>
    private async void mnuExportResults_Click(object sender, EventArgs e)
    {
        if ( null == m_pModelInfo.TwoDAreas || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
        {
            ServiceModule.ShowMsg("2D Area is empty.");
            return;
        }

        TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
        await TwoDModelUtl.Export2DResults(p2DArea);
    }

    /// <summary>
    /// frmBulkEditing works directly on the mesh area grid view. The handler stops if Init fails.
    /// </summary>
    private void btnMeshBulkEditing_Click(object sender, EventArgs e)
    {
        frmBulkEditing frm = new frmBulkEditing();
        if (!frm.Init(gridViewMeshAreas)) return;

        frm.ShowDialog(this);
    }

    /// <summary>
    /// Same pattern as the boundary layer settings: the settings object is created on demand and
    /// edited in its own dialog.
    /// </summary>
    private async void btnSetPointSourceLayer_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo.PointSourceLayer) m_pModelInfo.PointSourceLayer = new PointSourceLayer();

        frmPointSourceLayer frm = new frmPointSourceLayer();
        if (!await frm.Init(m_pModelInfo.PointSourceLayer)) return;

        frm.ShowDialog(this);
        m_bDirty = true;
    }

    /// <summary>
    /// Reads point sources from the configured layer and merges them into the first area by ID.
    /// </summary>
    private async void btnImportPointSource_Click(object sender, EventArgs e)
    {
        if (null == m_pModelInfo.PointSourceLayer || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer))
        {
            ServiceModule.ShowMsg("Please specify a point source layer.");
            return;
        }

        if (string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField))
        {
            ServiceModule.ShowMsg("Please specify a point source ID field.");
            return;
        }

        if (null == m_pModelInfo.TwoDAreas || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
        {
            ServiceModule.ShowMsg("2D Area is empty.");
            return;
        }

        FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);
        if (null == pLayer)
        {
            ServiceModule.ShowMsg("Could not locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".");
            return;
        }

        int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.IDField);
        if (nIDField < 0)
        {
            ServiceModule.ShowMsg("Could not locate point source ID field.");
            return;
        }

        // nTSField stays -1 when no TS field is set. A negative result from FindFieldAsync, for a
        // name that is not found, is passed on the same way.
        int nTSField = -1;
        if (!string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.TSField))
            nTSField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.TSField);

        List<CyneTra.Core.Info.PointSource> pList = await GetPointSourceListAsync(pLayer, nIDField, nTSField, "", true, false);
        // A null or empty read ends the import with a message, and the area's existing point
        // sources are left untouched.
        if ( null == pList || pList.Count < 1 )
        {
            ServiceModule.ShowMsg("Point source data is empty.");
            return;
        }

        TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
        if (null == p2DArea) return;

        if (p2DArea.PointSources == null) p2DArea.PointSources = new List<CyneTra.Core.Info.PointSource> ();
        
        // An imported record with an empty ID is skipped. So is any ID already a key in the
        // dictionary, so existing entries are kept and the first imported record for each ID wins.
        // For example, with A and B stored and B, C, C imported, the result holds A, the original
        // B and the first C.
        Dictionary<string, CyneTra.Core.Info.PointSource> pDict = p2DArea.GetPointSourceDictionary();
        foreach (CyneTra.Core.Info.PointSource pPointSource in pList)
        {
            if (string.IsNullOrEmpty(pPointSource.ID)) continue;

            if (pDict.ContainsKey(pPointSource.ID))
            {
                continue;
            }
            pDict[pPointSource.ID] = pPointSource;
        }

        // PointSources is replaced by a new list built from the dictionary values, and the grid is
        // rebound to that new list.
        p2DArea.PointSources = pDict.Values.ToList();
        gridPointSource.DataSource = p2DArea.PointSources;
        gridViewPointSource.RefreshData();
    }
}
