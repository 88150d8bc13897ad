/*
 * Implements the event handlers of the 2D model editing form: they edit the mesh area, break line
 * and linear structure lists bound to grids, trace the 2D area on the map, build the triangular
 * mesh and step a flood map through time steps. The list edits, property changes and cell edits
 * all set m_bDirty. Meshing starts from btnCreateMesh_Click, which validates the first 2D area and
 * shows a progress form. That form's BackgroundWorker runs DoWorkMeshing, which blocks on
 * CreateMesh. CreateMesh fills one TriangleNet polygon through a fixed sequence of TwoDModelUtl
 * steps, triangulates it, then writes results back into m_pModelInfo.TwoDAreas[0] and the map. The
 * time-step buttons move cmbTime, whose change handler sets m_nTimeStep before CreateFloodMap
 * redraws for that step.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Adds an empty mesh area row. If the grid has no data source yet, it is bound to a new
        /// list, so the first click creates the list and the new row appears after RefreshData.
        /// </summary>
        private void btnMeshAdd_Click(object sender, EventArgs e)
        {
            if (gridMeshAreas.DataSource == null)
                gridMeshAreas.DataSource = new List<MeshAreaLayer>();

            // The grid's data source is treated as the live list, so adding to it changes what the
            // grid shows without rebinding.
            List<MeshAreaLayer> pList = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            pList.Add(new MeshAreaLayer());

            gridViewMeshAreas.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused mesh area row from the bound list. It returns without marking the
        /// form dirty if nothing is focused or the row is not a MeshAreaLayer.
        /// </summary>
        private void btnMeshDelete_Click(object sender, EventArgs e)
        {
            if (gridViewMeshAreas.GetFocusedRow() == null) return;

            MeshAreaLayer info = gridViewMeshAreas.GetFocusedRow() as MeshAreaLayer;
            if (info == null) return;

            List<MeshAreaLayer> pList = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            if (pList != null)
            {
                pList.Remove(info);
                gridViewMeshAreas.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Asks for confirmation before emptying the mesh area list. It returns silently when there
        /// is no list or the list is already empty, so no prompt appears for an empty grid.
        /// </summary>
        private void btnMeshClear_Click(object sender, EventArgs e)
        {
            if (gridMeshAreas.DataSource == null) return;
            List<MeshAreaLayer> pList = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            if (pList == null || pList.Count < 1) return;

            DialogResult dlgRet = MessageBox.Show("Do you want to clear mesh area layers?",
                "2D Modeling", MessageBoxButtons.YesNo);
            if (dlgRet != DialogResult.Yes)
                return;

            pList.Clear();
            gridViewMeshAreas.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears break lines after a Yes/No prompt. The list is read from
        /// gridViewBreakLines.DataSource, while btnLineAdd_Click binds gridBreakLines.DataSource.
        /// </summary>
        private void btnLineClear_Click(object sender, EventArgs e)
        {
            if (gridViewBreakLines.DataSource == null) return;
            List<BreakLineLayer> pList = gridViewBreakLines.DataSource as List<BreakLineLayer>;
            if (pList == null || pList.Count < 1) return;

            DialogResult dlgRet = MessageBox.Show("Do you want to clear Break Line data?",
                "2D Modeling", MessageBoxButtons.YesNo);
            if (dlgRet != DialogResult.Yes)
                return;

            pList.Clear();
            gridViewBreakLines.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused break line row. A focused row of another type or no focus leaves the
        /// list and m_bDirty unchanged.
        /// </summary>
        private void btnLineDelete_Click(object sender, EventArgs e)
        {
            if (gridViewBreakLines.GetFocusedRow() == null) return;

            BreakLineLayer info = gridViewBreakLines.GetFocusedRow() as BreakLineLayer;
            if (info == null) return;

            List<BreakLineLayer> pList = gridViewBreakLines.DataSource as List<BreakLineLayer>;
            if (pList != null)
            {
                pList.Remove(info);
                gridViewBreakLines.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all linear structure rows. The prompt wording depends on whether the GIS features
        /// will also be deleted.
        /// </summary>
        private void btnWallClear_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (gridViewWalls.DataSource == null) return;
            List<WallLine> pList = gridViewWalls.DataSource as List<WallLine>;
            if (pList == null || pList.Count < 1) return;

            // GIS features are removed only when a wall layer is configured, its RemoveGIS option
            // is set and its layer name is not empty. All three are checked before the prompt so
            // the user is told what will be deleted.
            bool bRemove = m_pModelInfo.WallLayer != null && m_pModelInfo.WallLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer);
            if (bRemove)
            {
                DialogResult dlgRet = MessageBox.Show("Are you sure you want to clear the linear structure data and its associated GIS features?",
                "2D Modeling", MessageBoxButtons.YesNo);
                if (dlgRet != DialogResult.Yes)
                    return;
            }
            else
            {
                DialogResult dlgRet = MessageBox.Show("Do you want to clear linear structure data?",
                "2D Modeling", MessageBoxButtons.YesNo);
                if (dlgRet != DialogResult.Yes)
                    return;
            }

            // The grid list is emptied before the GIS deletion starts. The grid reflects the clear
            // at once, whatever the asynchronous deletion later does.
            pList.Clear();
            gridViewWalls.RefreshData();

            if (bRemove)
            {
                // Fire-and-forget: the task is discarded and not awaited, so m_bDirty is set and
                // the handler returns while deletion may still be running. This call passes an
                // empty ID, whereas the single-row delete passes the row's ID.
                _ = DeleteWallLinesAsync("");
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Deletes the focused linear structure row and, when GIS removal is configured, the map
        /// feature with the same ID. A confirmation is asked only in the GIS case; a grid-only
        /// delete happens without a prompt.
        /// </summary>
        private void btnWallDelete_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (gridViewWalls.GetFocusedRow() == null) return;

            WallLine info = gridViewWalls.GetFocusedRow() as WallLine;
            if (info == null) return;
            // The ID is captured before the row is removed from the list, because the later GIS
            // delete needs it.
            string sFID = info.ID;
            bool bRemove = m_pModelInfo.WallLayer != null && m_pModelInfo.WallLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer);
            if (bRemove)
            {
                DialogResult dlgRet = MessageBox.Show("Are you sure you want to delete the selected linear structure and its associated GIS feature?",
                    "2D Modeling", MessageBoxButtons.YesNo);
                if (dlgRet != DialogResult.Yes)
                    return;
            }

            List<WallLine> pList = gridViewWalls.DataSource as List<WallLine>;
            if (pList != null)
            {
                pList.Remove(info);
                gridViewWalls.RefreshData();
            }

            // A row without an ID is removed from the grid only; no GIS deletion is started for
            // it.
            if (bRemove && !string.IsNullOrEmpty(sFID))
            {
                _ = DeleteWallLinesAsync(sFID);
            }
            m_bDirty = true;
        }

        private void btnResetMap_Click(object sender, EventArgs e)
        {
            // Starts the 2D map reset with the flag true and does not wait for it.
            _ = TwoDMapping.Reset2DMapAsync(true);
        }

        /// <summary>
        /// Any property edit in the property grid marks the model as changed.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }
        #region 2D Area + Mesh Layers
        /// <summary>
        /// Lets the user trace a polygon on the map and stores it as the first 2D area. Only
        /// TwoDAreas[0] is ever written; further areas are left untouched.
        /// </summary>
        private void btnDefine2DArea_Click(object sender, EventArgs e)
        {
            // Any live selection still in progress is cancelled before a new polygon trace is
            // requested.
            AssetModule.AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please trace a 2D area on the map.", MessageCategory.Warning);

            var pNew2DPolygon = AssetModule.AssetModule.GetLiveSelectPolygon(this);
            // A null polygon, for example when the trace does not complete, leaves the model and
            // m_bDirty unchanged.
            if (pNew2DPolygon == null) return;
            bool bUS = ModelWrapper.IsUSUnit();
            // The list and its first entry are created on demand, so a model with no 2D area gets
            // one entry here.
            if (m_pModelInfo.TwoDAreas == null)
                m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();
            if (m_pModelInfo.TwoDAreas.Count < 1)
                m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());

            // The vertices replace the previous outline, and the area is recomputed in US or other
            // units according to ModelWrapper.IsUSUnit.
            m_pModelInfo.TwoDAreas[0].Points = GISTools.GetVertixPoints((Polygon)pNew2DPolygon);
            m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(bUS, (Geometry)pNew2DPolygon);

            // The outline is drawn from the stored points rather than from the traced geometry, so
            // the map shows exactly what was saved.
            AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(m_pModelInfo.TwoDAreas[0].Points)));
            m_bDirty = true;
        }

        /// <summary>
        /// Builds the 2D mesh for the first 2D area. The steps must run in the order shown, because
        /// each TwoDModelUtl step takes the polygon returned by the previous one and adds to the
        /// shared TriangleNet polygon poly. A null result at any step shows a warning and ends the
        /// run. Before each step the worker is checked for cancellation and progress is reported.
        /// </summary>
        private async Task CreateMesh(System.ComponentModel.BackgroundWorker worker, DoWorkEventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Progress is 100 * nCounter / 12 in integer arithmetic. The eleven progress blocks
            // report 0, 8, 16, 25, 33, 41, 50, 58, 66, 75 and 83, so this method alone does not
            // report 100.
            int nTotal = 12;
            int nCounter = 0;
            // The worker and its event arguments are stored on the shared progress status so that
            // each progress block can check cancellation and set e.Cancel.
            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            pStatusInfo.Worker = worker;
            pStatusInfo.WorkEventArgs = e;

            pStatusInfo.Message = "Creating void polygons...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                // Progress is reported only when it exceeds the highest value reached so far, so
                // it never moves backwards.
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            // The mesh is built for TwoDAreas[0] only; btnCreateMesh_Click has already checked
            // that this entry and its points exist.
            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];

            //Step 0. initialization
            TriangleNet.Geometry.Polygon poly = new TriangleNet.Geometry.Polygon();
            // Segment markers are kept on the polygon so that the boundary type numbers given to
            // contours and segments are stored with the geometry.
            poly.HasSegmentMarkers = true;

            //Step 1. 2D Area + Void Polygons
            Polygon pNew2DPolygon = await TwoDModelUtl.AddVoidPolygons(m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process 2D area's polygon.",  MessageCategory.Warning);
                return;
            }

            //Step 2. Mesh Polygons
            pStatusInfo.Message = "Creating land use polygons...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // The land use polygons are simplified with the registry tolerance only when
            // AutoSimplify is set; otherwise the tolerance passed is 0.
            double rTol = 0;
            if (pRegInfo.AutoSimplify)
                rTol = pRegInfo.SimplifyTol;
            pNew2DPolygon = await TwoDModelUtl.AddMeshPolygons(pNew2DPolygon, m_pModelInfo, poly, rTol);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process land use polygons.",  MessageCategory.Warning);
                return;
            }

            //Step 3. Break Lines
            pStatusInfo.Message = "Creating break lines...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            pNew2DPolygon = await TwoDModelUtl.AddBreakLines(pNew2DPolygon, m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process break lines.",  MessageCategory.Warning);
                return;
            }

            //Step 4. Linear Structures
            pStatusInfo.Message = "Creating linear structures...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            pNew2DPolygon = await TwoDModelUtl.AddWallLines(pNew2DPolygon, m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process wall polylines.",  MessageCategory.Warning);
                return;
            }

            //Step 5. Contour + Mesh Result
            pStatusInfo.Message = "Creating 2D area...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            // The final outer polygon, after the void, land use, break line and wall steps,
            // supplies the boundary contour.
            var pPoints = TwoDModelUtl.GetVertexPoints(pNew2DPolygon, 1);
            if (pPoints == null)
            {
                ServiceModule.ShowMsg("Could not create 2D polygon.",  MessageCategory.Warning);
                return;
            }

            // The boundary marker is the area's Type enum value plus one; for example, a Type
            // whose value is 0 gives marker 1.
            int nBoundaryType = 1 + (int)p2DArea.Type;
            poly.Add(TwoDModelUtl.Contour(pPoints, nBoundaryType, true), false);

            //Step 6. Main Triangulation
            pStatusInfo.Message = "Triangulating...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            // Conforming Delaunay is taken from the area setting. Quality options limit the
            // minimum angle and maximum triangle area, with variable area and legacy refinement
            // switched on.
            TriangleNet.Meshing.ConstraintOptions options =
                 new TriangleNet.Meshing.ConstraintOptions()
                 {
                     ConformingDelaunay = p2DArea.ConformingDelaunay
                 };

            var quality = new TriangleNet.Meshing.QualityOptions
            {
                MinimumAngle = p2DArea.MinAngle,
                VariableArea = true,
                MaximumArea = p2DArea.MaxTriangleArea
            };
            quality.UseLegacyRefinement = true; 

            TriangleNet.IO.TriangleWriter polywriter = new TriangleNet.IO.TriangleWriter();

            //Unique Index for Each Vertex
            int index = 0;
            foreach (TriangleNet.Geometry.Vertex v in poly.Points)
            {
                v.ID = index;
                index++;
            }

            string sFile = AssetService.GetInstance().Get2DModelFile(m_pModelInfo.Name, true);
            polywriter.WritePoly(poly, Path.ChangeExtension(sFile, ".poly0"));

            //Reset Index
            foreach (TriangleNet.Geometry.Vertex v in poly.Points)
            {
                v.ID = 0;
            }

            // A negative tuning tolerance is clamped to 0 before it is passed to the
            // triangulation.
            double rDistTol = p2DArea.TuningTol;
            if (rDistTol < 0) rDistTol = 0;

            var mesh = TriangleNet.Geometry.ExtensionMethods.Triangulate(poly, options, quality, rDistTol);
            if (mesh == null) return;

            //Step 7. Populate Mesh Info
            pStatusInfo.Message = "Populating elevation and infiltration data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // Elevation and infiltration values are assigned to the mesh from the area settings
            // and the mesh area layers.
            if (!await TwoDModelUtl.PopulateMeshElevationAsync(mesh, p2DArea, m_pModelInfo.MeshAreaLayers))
            {
                ServiceModule.ShowMsg("Could not populate mesh elevations and infiltration data.",  MessageCategory.Warning);
                return;
            }

            //Step 8. Generate Mesh Array
            pStatusInfo.Message = "Populating mesh information...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // The TriangleNet mesh is turned into the area's Meshes list, which the map creation
            // step and the point source step below both use.
            p2DArea.Meshes = TwoDModelUtl.PopulateMeshes(mesh);
            if (p2DArea.Meshes == null) return;


            //Step 9. Creating Meshes
            pStatusInfo.Message = "Generating mesh to the map...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            if (!await TwoDModelUtl.CreateMeshAsync(p2DArea.Meshes))
            {
                ServiceModule.ShowMsg("Failed to create meshes on the map.",  MessageCategory.Warning);
                return;
            }

            //Step 10. Post Processing
            pStatusInfo.Message = "Post-processing land use data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // Post-processing receives the mesh, the final polygon and the mesh area layers, so it
            // runs after the meshes exist on the map.
            if (!await TwoDModelUtl.PostProcessMeshAsync(p2DArea, pNew2DPolygon, mesh, m_pModelInfo.MeshAreaLayers))
            {
                ServiceModule.ShowMsg("Failed to post process land use data.",  MessageCategory.Warning);
                return;
            }

            //Step 11. Dat File
            pStatusInfo.Message = "Generating 1D/2D input files...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                int percentComplete = (100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // The 1D nodes are filled only when a polygon can be built from the stored 2D area
            // points. A null polygon skips this call, but the input file is still saved.
            var pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(p2DArea.Points));
            if (pPolygon != null)
            {
                await TwoDModelUtl.Populate1DNodesAsync(pPolygon, p2DArea);//1D Node
            }

            if (!TwoDModelUtl.SaveInputFile(mesh, m_pModelInfo, p2DArea))
            {
                ServiceModule.ShowMsg("Failed to export 2D model input files.",  MessageCategory.Warning);
                return;
            }

            // The boundary meshes are filled from the model file path computed before
            // triangulation, after the input files have been saved.
            await TwoDModelUtl.PopulateBoudaryMeshesAsync(sFile, m_pModelInfo);
            await TwoDModelUtl.PopulatePointSourceMeshIndexAsync(p2DArea);

            // The map reset and redraw are started without waiting, so the property grid refresh
            // below may run before they finish.
            _ = TwoDMapping.Reset2DMapAsync(false);
            if (MapView.Active != null)
                _ = MapView.Active.RedrawAsync(false);

            // The refresh goes through the WPF application dispatcher because this method runs
            // from the background worker, and the controls must be updated on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {             // code on UI thread
                propertyGrid1.Refresh();
                gridViewPointSource.RefreshData();
            });
            // m_bDirty is set only when every step succeeds; any early return leaves it as it was.
            m_bDirty = true;
        }
        /// <summary>
        /// DoWork handler for the progress form's BackgroundWorker. It starts CreateMesh and blocks
        /// the worker thread until the task completes, checking every 100 ms and pumping pending
        /// Windows Forms messages between checks.
        /// </summary>
        private void DoWorkMeshing(object sender, DoWorkEventArgs e)
        {
            try
            {
                var backgroundWorker = sender as System.ComponentModel.BackgroundWorker;

                Task task = CreateMesh(backgroundWorker, e);

                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Returns true only if an active map view exists and it holds a raster layer with this
        /// name whose connection is not broken.
        /// </summary>
        private bool ValidateRasterLayer(string sRasterLayer)
        {
            if (MapView.Active == null) return false;
            var pLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
            if (pLayer == null) return false;
            if (pLayer.ConnectionStatus == ConnectionStatus.Broken)
                return false;
            return true;
        }
        /// <summary>
        /// Fails only when a feature layer named Mesh is found and its connection is broken. No
        /// active map view returns false; no such layer returns true.
        /// </summary>
        private bool ValidateMeshLayer()
        {
            if (MapView.Active == null) return false;
            Map pMap = MapView.Active.Map;
            var pLayer = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer != null)
            {
                if (pLayer.ConnectionStatus == ConnectionStatus.Broken)
                    return false;
            }

            return true;//If valid or can't find "Mesh*"
        }

        /// <summary>
        /// Checks that the first 2D area has points, a DEM name and a working raster layer, and
        /// that the Mesh layer is connected. It then shows the progress form, whose worker runs
        /// DoWorkMeshing.
        /// </summary>
        private async void btnCreateMesh_Click(object sender, EventArgs e)
        {
            //Validation for 2D Areas
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 ||
                m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.",  MessageCategory.Warning);
                return;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.TwoDAreas[0].DEM))
            {
                ServiceModule.ShowMsg("Empty elevation layer.",  MessageCategory.Warning);
                return;
            }

            if (!ValidateRasterLayer(m_pModelInfo.TwoDAreas[0].DEM))
            {
                ServiceModule.ShowMsg("Invalid elevation data.",  MessageCategory.Warning);
                return;
            }

            if (!ValidateMeshLayer())
            {
                ServiceModule.ShowMsg("Mesh layer is disconnected.",  MessageCategory.Warning);
                return;
            }

            // The progress info is marked not cancelable, while CreateMesh still checks
            // CancellationPending before each step.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Mesh Creation Status");
            pProgressInfo.Cancelable = false;
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkMeshing);
            // If the progress form fails to initialise, the handler returns before showing it and
            // without setting m_bDirty.
            if (!frm.Init(pProgressInfo, true)) return;
            frm.Show();

            // The form is shown modelessly, so m_bDirty is set as soon as meshing starts, not when
            // it finishes.
            m_bDirty = true;
        }
        #endregion

        private async void brnWorstCase_Click(object sender, EventArgs e)
        {
            // Draws the worst-case flood map instead of the map for a single time step.
            _ = CreateFloodMap(true);
        }

        /// <summary>
        /// Redraws the flood map for the first 2D area, using m_nTimeStep and the time label
        /// currently shown in cmbTime. It shows a warning and draws nothing if there is no 2D area
        /// or the area has no points.
        /// </summary>
        private async Task CreateFloodMap(bool bWorstCase = false)
        {
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 ||
                m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.",  MessageCategory.Warning);
                return;
            }

            var p2DArea = m_pModelInfo.TwoDAreas[0];

            await TwoDModelUtl.Update2DMap(m_nTimeStep, bWorstCase, p2DArea, cmbTime.Text);
        }

        /// <summary>
        /// Steps cmbTime backwards one entry at a time until index 0 or until btnStop_Click sets
        /// m_bStop. Each step redraws the flood map and the active map view.
        /// </summary>
        private async void btnAutoBackword_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) break;
                    //Delay
                    System.Threading.Thread.Sleep(200);

                    // Decrementing SelectedIndex raises cmbTime_SelectedIndexChanged, which
                    // updates m_nTimeStep before CreateFloodMap reads it.
                    cmbTime.SelectedIndex--;
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();

                    await MapView.Active.RedrawAsync(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves one time step back and redraws without waiting; nothing happens at the first entry
        /// or with an empty list.
        /// </summary>
        private void btnBackword_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;

            cmbTime.SelectedIndex--;
            _ = CreateFloodMap();
        }

        /// <summary>
        /// The time step follows the combo box only after initialisation, with at least two entries
        /// and a real selection. With a single entry, m_nTimeStep keeps its previous value.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;

            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// Moves one time step forward and redraws without waiting; nothing happens at the last
        /// entry.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;

            cmbTime.SelectedIndex++;
            _ = CreateFloodMap();
        }

        /// <summary>
        /// Forward counterpart of btnAutoBackword_Click: it plays to the last entry or until
        /// m_bStop is set, with the same 200 ms pause and redraw on each step.
        /// </summary>
        private async void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop) break;
                    //Delay
                    System.Threading.Thread.Sleep(200);

                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();

                    await MapView.Active.RedrawAsync(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only sets the flag that the auto playback loops check at the start of each step, so the
        /// step in progress still completes.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Opens the 2D options dialog modally on the shared registry settings. It returns without
        /// a dialog if those settings or the dialog's initialisation are missing.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frm2DOptions frm = new frm2DOptions();
            if (!frm.Init(pRegInfo)) return;
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Adds an empty break line row, binding gridBreakLines to a new list on first use.
        /// </summary>
        private void btnLineAdd_Click(object sender, EventArgs e)
        {
            if (gridBreakLines.DataSource == null)
                gridBreakLines.DataSource = new List<BreakLineLayer>();

            List<BreakLineLayer> pList = gridBreakLines.DataSource as List<BreakLineLayer>;
            pList.Add(new BreakLineLayer());

            gridViewBreakLines.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Edits the model's wall layer settings in a modal dialog, creating an empty WallLayer
        /// first if none exists. m_bDirty is set after the dialog closes, whatever button closed
        /// it, but not if its initialisation fails.
        /// </summary>
        private async void btnWallSetLayer_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.WallLayer == null)
                m_pModelInfo.WallLayer = new WallLayer();

            frmWallLayer frm = new frmWallLayer();
            if (!await frm.Init(m_pModelInfo.WallLayer)) return;
            frm.ShowDialog(this);

            m_bDirty = true;
        }

    }
}
