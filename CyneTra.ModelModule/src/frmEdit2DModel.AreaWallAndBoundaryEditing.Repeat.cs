/*
 * Event handlers for the 2D model edit form that change the first entry of m_pModelInfo.TwoDAreas.
 * They set its outline from a picked subcatchment or from a polygon layer, simplify and redraw
 * that outline, trace wall and boundary lines into configured GIS layers, edit mesh infiltration,
 * redraw meshes, export results and merge imported point sources. Handlers that write GIS features
 * follow one sequence: check the layer settings, resolve the layer and its ID field index, ask the
 * user for a live selection, write the feature, and only then append a record to the area's list.
 * Many handlers finish by refreshing a grid and setting m_bDirty to mark unsaved changes.
 */
#pragma warning disable CS1591
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Form for editing 2D models
    /// </summary>
    public partial class frmEdit2DModel : System.Windows.Forms.Form
    {
        //For Wall Line
        private async void btnWallAdd_Click(object sender, EventArgs e)
        {
            // Settings are checked before the map is touched, so a missing layer name or ID field
            // stops the handler before the user is asked to trace anything.
            if(m_pModelInfo.WallLayer == null || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer) == true)
            {
                ServiceModule.ShowMsg("Please specify a Wall Line layer.", MessageCategory.Warning);
                return;
            }

            if(string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField) == true)
            {
                ServiceModule.ShowMsg("Please specify a Wall ID field.", MessageCategory.Warning);
                return;
            }
            // Only the first area is ever used, and here only its Points is checked for null; an
            // empty point list is caught later, inside the try block.
            if(m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty. Please define a 2D area and try again.", MessageCategory.Warning);
                return;
            }

            TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];

            if (pAreaInfo == null) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);

            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate Wall Line layer " + m_pModelInfo.WallLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            // FindFieldAsync gives a field index, and a negative result is treated as "field not
            // found".
            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.WallLayer.IDField);

            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate wall ID field.", MessageCategory.Warning);
                return;
            }

            try
            {
                List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
                if(pPoints == null || pPoints.Count < 1)
                {
                    ServiceModule.ShowMsg("2D area polygon is empty.", MessageCategory.Warning);
                    return;
                }

                // Any live selection still running is ended before the line trace starts.
                AssetModule.AssetModule.CancelLiveSelect();

                ServiceModule.ShowMsg("Please trace a polygon to intersect with 2D area.", MessageCategory.Warning);

                // A null result means nothing was traced, and the handler returns without a
                // message.
                object pGeometry = AssetModule.AssetModule.GetLiveSelectLine(this);

                if (pGeometry == null)
                {
                    return;
                }

                Geometry pLine = (Geometry)pGeometry;

                // The cast above throws for a non-Geometry object, and the catch block reports
                // that; this test rejects anything that is not a non-empty polyline.
                if(pLine == null || pLine is Polyline == false || pLine.IsEmpty)
                {
                    ServiceModule.ShowMsg("Could not create a wall line.", MessageCategory.Warning);
                    return;
                }
                // The ID is taken from the area before the write, but it is stored in WallLines
                // only when the write succeeds.
                string sID = pAreaInfo.GetNextWallLineID();

                // Z-awareness is removed from the geometry before it is written with the new ID in
                // the ID field. Unlike a boundary line, a wall is stored as traced and is not
                // clipped to the 2D area outline. A failed write returns before the model list
                // changes, which keeps the layer and WallLines in step.
                if (await GISTools.AddFeatureAsync(pLayer, GISTools.DisableZAware(pLine), true, nIDField, sID) == false) return;
                if (pAreaInfo.WallLines == null) pAreaInfo.WallLines = new List<WallLine>();
                // WallLines is created on first use, and each wall keeps its own parts built from
                // the traced polyline as well as its ID.
                pAreaInfo.WallLines.Add(new WallLine() { ID = sID, Parts = AquaViewWallGeometryReader.BuildPolylineParts(pLine as Polyline) });

                gridViewWalls.RefreshData();
                m_bDirty = true;
            }
            catch (Exception ex)
            {
                // Errors from the cast, the trace or the feature write are shown as a warning
                // instead of escaping the async void handler.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }

        }

        private void btnInfiltration_Click(object sender, EventArgs e)
        {
            // The focused row is read twice: once for the null check and once for the cast. A row
            // that is not a MeshAreaLayer is ignored.
            var pSel = gridViewMeshAreas.GetFocusedRow();
            if(pSel == null) return;

            MeshAreaLayer pMeshLayer = gridViewMeshAreas.GetFocusedRow() as MeshAreaLayer;
            if (pMeshLayer == null) return;

            Infiltration pInfiltration = pMeshLayer.Infiltration;

            // With no infiltration set, a new object is created, assigned to pMeshLayer and
            // edited, so edits to it are kept on that row.
            if (pInfiltration == null)
            {
                pInfiltration = new Infiltration();
                pMeshLayer.Infiltration = pInfiltration;
            }
         
            frmInfiltration frmInfiltration = new frmInfiltration();
            // If Init fails, the row keeps any Infiltration newly created above, but the form is
            // not marked dirty.
            if(frmInfiltration.Init(pInfiltration)== false) return;
            // The dialog edits pInfiltration in place, so the grid is refreshed and the form is
            // marked dirty however the dialog is closed.
            frmInfiltration.ShowDialog();
            gridViewMeshAreas.RefreshData();
            m_bDirty = true;
        }

        //Redraw mesh
        private async void mnuRedrawMesh_Click(object sender, EventArgs e)
        {
            // Only the meshes of the first 2D area are redrawn; with no areas the handler returns
            // without a message.
            if (m_pModelInfo == null || m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1) return;

            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];

            if (await TwoDModelUtl.CreateMeshAsync(p2DArea.Meshes) == false)
            {
                ServiceModule.ShowMsg("Failed to create meshes on the map.", MessageCategory.Warning);
                return;
            }

            // The 2D map reset is started without being awaited, and the active view, if one
            // exists, is then asked to redraw.
            TwoDMapping.Reset2DMapAsync(false);

            if (MapView.Active != null) MapView.Active.RedrawAsync(false);
        }

        //Pick up 2D area from subcatchment
        private async void mnuPickSubcatchment_Click(object sender, EventArgs e)
        {
            // Any live selection in progress is ended before the user is prompted to pick a
            // subcatchment.
            AssetModule.AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a subcatchment.", MessageCategory.Warning);

            // The live selection returns the picked subcatchment's ID; an empty result means
            // nothing was picked.
            string sID = AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.Subcatchment);

            if(string.IsNullOrEmpty(sID)) return;
            FeatureLayer pSubcatchmentLayer = AssetModule.AssetModule.GetSubcatchmentLayer();

            if (pSubcatchmentLayer == null)
            {
                ServiceModule.ShowMsg("Could not find subcatchment layer.", MessageCategory.Warning);
                return;
            }

            // The ID field comes from the subcatchment layer mapping in the asset registration and
            // is used to fetch the subcatchment polygon by its ID.
            string sAssetIDFld = AssetService.GetInstance().AssetRegInfo.GetSubcatchmentLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld) == true)
            {
                ServiceModule.ShowMsg("Subcatchment's ID field is empty.", MessageCategory.Warning);
                return;
            }

            Geometry pGeo = await LayerWrapper.GetGeometryByID(pSubcatchmentLayer, sAssetIDFld, sID);

            if (pGeo == null) return;
                
            // A geometry that is not a polygon is ignored without a message.
            if (pGeo is not Polygon) return;

            Polygon pPolygon = (Polygon)pGeo;

            //do not allow donuSt or multipart polygons
            if (GeometryWrapper.IsMultiPart(pPolygon))
            {
                ServiceModule.ShowMsg("2D area cannot be a multipart or donut polygon.", MessageCategory.Warning);
                return;
            }


            // The area list and its first entry are created when missing. Only Points and Area of
            // TwoDAreas[0] are replaced, so its other data, such as walls, boundaries and meshes,
            // stays as it was.
            if (m_pModelInfo.TwoDAreas == null) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
            if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());


            m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(pPolygon);

            // The area is recomputed from the new polygon so that it matches the stored points.
            m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(pGeo, false);


            // The outline is drawn from a polygon rebuilt from pPolygon.
            AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(pPolygon));

            m_bDirty = true;
        }

        //Pick 2D Area Polygon
        private void mnuPickPolygon_Click(object sender, EventArgs e)
        {
            // Works like the subcatchment picker, but the polygon comes from the 2D area layer
            // named in the registration's TwoDSetting, and no asset ID lookup is made.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if(pRegInfo.TwoDSetting == null || string.IsNullOrEmpty(pRegInfo.TwoDSetting.TwoDAreaLayer) == true)
            {
                ServiceModule.ShowMsg("2D Area layer is empty.  Please specify a 2D area layer in Options dialog.", MessageCategory.Warning);
                return;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pRegInfo.TwoDSetting.TwoDAreaLayer);

            if (pLayer == null)
            {
                ServiceModule.ShowMsg(pRegInfo.TwoDSetting.TwoDAreaLayer + " is empty.  Please specify a valid 2D area layer in Options dialog.", MessageCategory.Warning);
                return;
            }

            AssetModule.AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a polygon from " + pRegInfo.TwoDSetting.TwoDAreaLayer + ".", MessageCategory.Warning);

            // The user picks a feature from pLayer, and its geometry is returned directly; null
            // means nothing was picked.
            Geometry pGeo = AssetModule.AssetModule.GetLiveSelectBackgroundFeatureGeomtry(this,pLayer);

            if (pGeo == null) return;

            if (pGeo is not Polygon) return;

            Polygon pPolygon = (Polygon)pGeo;

            //do not allow donuSt or multipart polygons
            if (GeometryWrapper.IsMultiPart(pPolygon))
            {
                ServiceModule.ShowMsg("2D area cannot be a multipart or donut polygon.", MessageCategory.Warning);
                return;
            }


            // Same rule as the subcatchment picker: TwoDAreas[0] is created if needed, and then
            // only its Points and Area are overwritten.
            if (m_pModelInfo.TwoDAreas == null) m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
            if (m_pModelInfo.TwoDAreas.Count < 1) m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());


            m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(pPolygon);

            m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(pGeo,false);


            AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(pPolygon));

            m_bDirty = true;
        }

        // Simplify 2D Area
        private void mnuSimplify2DArea_Click(object sender, EventArgs e)
        {

            // Simplification works on the stored vertices of the first area, not on a map feature.
            if (m_pModelInfo == null || m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }

            List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;

            if(pPoints == null || pPoints.Count < 1)
            {
                ServiceModule.ShowMsg("2D area polygon is empty.", MessageCategory.Warning);
                return;
            }


            // The polygon is rebuilt from the stored vertex list so the dialog has a geometry to
            // simplify.
            Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints));

            if (pPolygon == null)
            {
                ServiceModule.ShowMsg("2D area is an invalid polygon.", MessageCategory.Warning);
                return;
            }

            frmSimplifyGeometry frm = new frmSimplifyGeometry();

            // A failed Init ends the handler before the dialog opens.
            if (frm.Init("Simplify 2D Area", pPolygon) == false) return;

            frm.ShowDialog();

            // m_bOK is false when the dialog was not accepted, and the area is then left
            // unchanged.
            if (frm.m_bOK == false) return;

            Polygon pOutput = (Polygon)frm.m_pOutputGeometry;

            // Both the vertices and the area come from the simplified polygon, so the stored area
            // matches the new outline.
            m_pModelInfo.TwoDAreas[0].Points = GeometryWrapper.GetVertixPoints(pOutput);


            m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(pOutput, false);

            // The property grid is refreshed so that it shows the new Area value.
            propertyGrid1.Refresh();


            AssetModule.AssetModule.DrawPlygon(pOutput);

        }


        //Redraw 2D Area
        private void mnuRedraw2DArea_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null || m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }

            List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;

            if (pPoints == null || pPoints.Count < 1)
            {
                ServiceModule.ShowMsg("2D area polygon is empty.", MessageCategory.Warning);
                return;
            }


            // Only draws the stored outline on the map; the model data is not changed.
            Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints));

            AssetModule.AssetModule.DrawPlygon(pPolygon);
        }

        //Add boundary line condition
        private void btnBoundaryLineAdd_Click(object sender, EventArgs e)
        {
            // The grid's list is created on first use, and a blank BoundaryLine is appended to it.
            if (gridBoundaryLine.DataSource == null) gridBoundaryLine.DataSource = new List<BoundaryLine>();
            List<BoundaryLine> pList = gridBoundaryLine.DataSource as List<BoundaryLine>;
            pList.Add(new BoundaryLine());
            gridViewBoundaryLine.RefreshData();
            m_bDirty = true;
        }
        //Delete Boundary Line layer
        private void btnBoundaryLineDelete_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            var pSel = gridViewBoundaryLine.GetFocusedRow();
            if (pSel == null) return;

            var pSelBoundaryLine = pSel as BoundaryLine;

            if (pSelBoundaryLine == null) return;

            string sLineID = pSelBoundaryLine.ID;

            // GIS features are removed only when boundary layer settings exist, RemoveGIS is true
            // and a layer name is set.
            bool bRemoveGISLayer = m_pModelInfo.BoundaryLineLayer != null && m_pModelInfo.BoundaryLineLayer.RemoveGIS == true && !string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer);

            // A confirmation is asked only when a GIS feature will also be deleted; otherwise the
            // row is removed without asking.
            if (bRemoveGISLayer == true)
            {
                DialogResult pDlgResult = MessageBox.Show("Are you sure you want to delete the selected boundary line and its associated GIS feature?", "2D Modeling", MessageBoxButtons.YesNo);
                if (pDlgResult == DialogResult.No) return;
            }

            // The row is removed only when the grid is bound to a List<BoundaryLine>.
            if (gridViewBoundaryLine.DataSource is List<BoundaryLine> dataSource)
            {
                dataSource.Remove(pSelBoundaryLine);
                gridViewBoundaryLine.RefreshData();
            }


            // The row leaves the grid first, and the GIS delete is then started without being
            // awaited. It is skipped when the row has no ID.
            if (bRemoveGISLayer == true && !string.IsNullOrEmpty(sLineID))
            {
                _ = DeleteBoundaryLinesAsync(sLineID);
            }

            m_bDirty = true;
        }

        //Clear all boundary line conditions
        private void btnBoundaryLineClear_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (gridViewBoundaryLine.DataSource == null) return;


            List<BoundaryLine> pList = gridViewBoundaryLine.DataSource as List<BoundaryLine>;

            if (pList == null || pList.Count < 1) return;

            // Same rule as the single delete for deciding whether GIS features are removed as
            // well.
            bool bRemoveGISLayer = m_pModelInfo.BoundaryLineLayer != null && m_pModelInfo.BoundaryLineLayer.RemoveGIS == true && !string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer);


            // The user confirms in both cases; only the message differs, depending on whether GIS
            // features will also be removed.
            if(bRemoveGISLayer == true)
            {
                DialogResult pDlgResult = MessageBox.Show("Are you sure you want to clear the Boundary Line data and its associated GIS features?", "2D Modeling", MessageBoxButtons.YesNo);
                if (pDlgResult == DialogResult.No) return;
            }
            else
            {
                DialogResult pDlgResult = MessageBox.Show("Do you want to clear Boundary Line data?", "2D Modeling", MessageBoxButtons.YesNo);
                if (pDlgResult == DialogResult.No) return;
            }

            // The list is cleared in place, so the grid still points at the same list object.
            pList.Clear();
            gridViewBoundaryLine.RefreshData();

            if (bRemoveGISLayer == true)
            {
                // The GIS delete starts after the list is cleared and is not awaited.
                _ = DeleteBoundaryLinesAsync("");
            }

            m_bDirty = true;
        }

        private async void btnSetBoundaryLayer_Click(object sender, EventArgs e)
        {
            // The settings object is created if missing so the dialog can edit it in place; the
            // form is marked dirty however the dialog is closed.
            if (m_pModelInfo.BoundaryLineLayer == null) m_pModelInfo.BoundaryLineLayer = new BoundaryLineLayer();

            frmBoundaryLineLayer frm = new frmBoundaryLineLayer();
            if(await frm.Init(m_pModelInfo.BoundaryLineLayer) == false) return;
            frm.ShowDialog(this);
            m_bDirty = true;
        }

        private async void btnCreateBoundaryLine_Click(object sender, EventArgs e)
        {
            // Same checks, in the same order, as for wall lines: layer name, ID field, area
            // points, then the layer and the field index.
            if (m_pModelInfo.BoundaryLineLayer == null || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer) == true)
            {
                ServiceModule.ShowMsg("Please specify a Boundary Line layer.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField) == true)
            {
                ServiceModule.ShowMsg("Please specify a boundary ID field.", MessageCategory.Warning);
                return;
            }

            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty. Please define a 2D area and try again.", MessageCategory.Warning);
                return;
            }

            TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];

            if (pAreaInfo == null) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);

            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate Boundary Line layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.BoundaryLineLayer.IDField);

            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate boundary ID field.", MessageCategory.Warning);
                return;
            }

            try
            {
                List<Vertix> pPoints = m_pModelInfo.TwoDAreas[0].Points;
                if (pPoints == null || pPoints.Count < 1)
                {
                    ServiceModule.ShowMsg("2D area polygon is empty.", MessageCategory.Warning);
                    return;
                }

                // The 2D area outline is drawn first so the user can see it while tracing.
                Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pPoints));


                AssetModule.AssetModule.DrawPlygon(pPolygon);

                AssetModule.AssetModule.CancelLiveSelect();

                ServiceModule.ShowMsg("Please trace a polygon to intersect with 2D area.", MessageCategory.Warning);

                // Here the user traces a polygon, not a line; only the part of the area outline
                // inside it becomes the boundary line.
                object pGeometry = AssetModule.AssetModule.GetLiveSelectPolygon(this);

                if (pGeometry == null)
                {
                    return;
                }

                // Create a poly line from the 2D area polygon 
                Polyline pOutline = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPoints));

                if (pOutline == null) return;
      
                // Intersecting the outline polyline with the traced polygon keeps the parts of the
                // outline inside the polygon. For example, a polygon drawn across one edge of a
                // rectangular area gives just that edge's covered segment.
                Geometry pLine = GeometryEngine.Instance.Intersection(pOutline,(Geometry)pGeometry);

                // A traced polygon that does not cross the outline gives an empty intersection,
                // and nothing is written.
                if (pLine == null || pLine is Polyline == false || pLine.IsEmpty)
                {
                    ServiceModule.ShowMsg("Could not create a boundary line. Please digitize a polygon that intersects the 2D area boundary.", MessageCategory.Warning);
                    return;
                }

                string sID = pAreaInfo.GetNextBoundaryLineID();

                // The clipped line is written as it is, without removing Z-awareness, which
                // differs from the wall path.
                if (await GISTools.AddFeatureAsync(pLayer, pLine, true, nIDField, sID) == false) return;
                if (pAreaInfo.BoundaryLines == null) pAreaInfo.BoundaryLines = new List<BoundaryLine>();
                // Only the ID is stored in the model; the line geometry lives in the GIS layer
                // alone.
                pAreaInfo.BoundaryLines.Add(new BoundaryLine() { ID = sID });

                gridViewBoundaryLine.RefreshData();
                m_bDirty = true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }

        }

        private void btnDeleteBoundaryLine_Click(object sender, EventArgs e)
        {
            if (gridViewBoundaryLine.GetFocusedRow() == null) return;

            // The focused row must cast to BoundaryLineLayer; otherwise the user is asked to
            // select one.
            BoundaryLineLayer pLineLayer = gridViewBoundaryLine.GetFocusedRow() as BoundaryLineLayer;

            if(pLineLayer == null)
            {
                ServiceModule.ShowMsg("Please select a boundary line layer.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(pLineLayer.Layer) == true)
            {
                ServiceModule.ShowMsg("The boundary line layer is empty.", MessageCategory.Warning);
                return;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLineLayer.Layer);

            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Boundary line layer " + pLineLayer.Layer + " is invalid.", MessageCategory.Warning);
                return;
            }

            // This deletes every feature in the layer, not only the one for the selected row.
            DialogResult pDlgResult = MessageBox.Show("Do you want to delete all Boundary Line features?", "2D Modeling", MessageBoxButtons.YesNo);

            if (pDlgResult == DialogResult.No) return;

            // The deletion task is not awaited, so the handler returns before it finishes.
            GISTools.DeleteAllFeatureAsync(pLayer, true);  //async
        }

        private void toolStrip7_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Validating the form commits a value still being edited in the active control to its
            // bound data.
            this.Validate();
        }

        //Export 2d mesh surface results to a netcdf file
        private async void mnuExportResults_Click(object sender, EventArgs e)
        {
            // Results are exported only when the first area has points.
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }

            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
            await TwoDModelUtl.Export2DResults(p2DArea);
        }


        //mesh bulk editing
        private void btnMeshBulkEditing_Click(object sender, EventArgs e)
        {
            frmBulkEditing frm = new frmBulkEditing();
            // The bulk editing dialog works directly on the mesh grid view; this handler sets no
            // dirty flag.
            if (frm.Init(gridViewMeshAreas) == false) return;
            frm.ShowDialog(this);

        }

        //Open frmPointSourceLayer dialog
        private async void btnSetPointSourceLayer_Click(object sender, EventArgs e)
        {
            // The settings object is created if missing so that frmPointSourceLayer edits it in
            // place; the form is marked dirty after the dialog closes, whatever the result.
            if (m_pModelInfo.PointSourceLayer == null) m_pModelInfo.PointSourceLayer = new PointSourceLayer();

            frmPointSourceLayer frm = new frmPointSourceLayer();
            if (await frm.Init(m_pModelInfo.PointSourceLayer) == false) return;
            frm.ShowDialog(this);

            m_bDirty = true;
        }

        //Inmport Point Source Details
        private async void btnImportPointSource_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.PointSourceLayer == null || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer) == true)
            {
                ServiceModule.ShowMsg("Please specify a point source layer.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField) == true)
            {
                ServiceModule.ShowMsg("Please specify a point source ID field.", MessageCategory.Warning);
                return;
            }

            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);

            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.IDField);

            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate point source ID field.", MessageCategory.Warning);
                return;
            }

            // The time series field is optional. It stays -1 when none is configured, and the
            // FindFieldAsync result is passed on unchecked when one is configured.
            int nTSField = -1;

            if(string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.TSField) == false) nTSField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.TSField);


            List<PointSource> pList = await GetPointSourceListAsync(pLayer, nIDField, nTSField, "", true, false);

            if(pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("Point source data is empty.", MessageCategory.Warning);
                return;
            }

            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];

            if(p2DArea == null) return;


            if (p2DArea.PointSources == null) p2DArea.PointSources = new List<PointSource>();

            // The import merges by ID into the dictionary of existing point sources. Existing
            // entries win, entries with an empty ID are skipped, and within the import the first
            // entry with a given ID wins. For example, existing A,B plus imported B,C,C gives
            // A,B,C, with B being the original entry.
            Dictionary<string, PointSource> pointSourceDict = p2DArea.GetPointSourceDictionary();

            foreach (var item in pList)
            {
                if (string.IsNullOrEmpty(item.ID)) continue;

                // Skip if the ID already exists in the dictionary
                if (pointSourceDict.ContainsKey(item.ID)) continue;

                // Otherwise, add the new item
                pointSourceDict[item.ID] = item;
            }

            // The list is rebuilt from the dictionary values, and .NET does not guarantee the
            // enumeration order of Dictionary, so row order may differ from the import order.
            p2DArea.PointSources = pointSourceDict.Values.ToList();

            // PointSources is now a new list object, so the grid is bound to it again rather than
            // only being refreshed.
            gridPointSource.DataSource = p2DArea.PointSources;
            gridViewPointSource.RefreshData();
        }
    }
}
