/*
 * Event handlers for the 2D model editing form. They edit the grid lists of mesh area layers,
 * break lines and wall lines, capture the 2D area from a map trace, build a mesh on a background
 * worker, and step a flood map through time steps. Every edit sets m_bDirty. Mesh creation runs
 * from btnCreateMesh_Click through a progress form's BackgroundWorker into DoWorkMeshing, which
 * drives the async CreateMesh pipeline. That pipeline threads one TriangleNet polygon and one
 * ArcGIS polygon through each stage, checking for cancellation and reporting progress between
 * stages. The time buttons move cmbTime, whose change handler sets the m_nTimeStep that
 * CreateFloodMap reads.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using TriangleNet.Geometry;
using TriangleNet.Meshing;

using Polygon = ArcGIS.Core.Geometry.Polygon;
using Segment = TriangleNet.Geometry.Segment;
using DevExpress.XtraGrid.Views.Grid;

namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Removes the focused mesh area row from the list bound to the grid, with no confirmation,
        /// then refreshes the view so the row disappears.
        /// </summary>
        private void btnMeshDelete_Click(object sender, EventArgs e)
        {
            if (gridViewMeshAreas.GetFocusedRow() == null) return;

            // The focused row is the bound object itself, so this cast gives the exact instance
            // that List.Remove matches by reference.
            MeshAreaLayer pLayerInfo = gridViewMeshAreas.GetFocusedRow() as MeshAreaLayer;
            if (pLayerInfo == null) return;

            List<MeshAreaLayer> pLayers = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            if(pLayers != null)
            {
                pLayers.Remove(pLayerInfo);
                gridViewMeshAreas.RefreshData();
            }
            // Set even when the grid has no list bound, so the form reports unsaved changes after
            // any delete attempt on a focused row.
            m_bDirty = true;
        }

        /// <summary>
        /// Empties the whole mesh area list after a Yes answer. No and Cancel both leave it
        /// untouched.
        /// </summary>
        private void btnMeshClear_Click(object sender, EventArgs e)
        {
            if (gridMeshAreas.DataSource == null)return;

            List<MeshAreaLayer> pLayers = gridMeshAreas.DataSource as List<MeshAreaLayer>;
            // An empty or unbound list returns before the prompt, so the user is never asked to
            // clear nothing.
            if (pLayers == null || pLayers.Count < 1)return;

            DialogResult rs = System.Windows.Forms.MessageBox.Show("Do you want to clear mesh area layers?", "2D Modeling", MessageBoxButtons.YesNoCancel);
            if (rs != System.Windows.Forms.DialogResult.Yes) return;

            pLayers.Clear();
            gridViewMeshAreas.RefreshData();

            m_bDirty = true;
        }

        /// <summary>
        /// Empties the break line list bound to gridViewBreakLines after confirmation. Mirrors
        /// btnMeshClear_Click.
        /// </summary>
        private void btnLineClear_Click(object sender, EventArgs e)
        {
            if (gridViewBreakLines.DataSource == null) return;

            List<BreakLineLayer> pLayers = gridViewBreakLines.DataSource as List<BreakLineLayer>;
            if (pLayers == null || pLayers.Count < 1) return;

            DialogResult rs = System.Windows.Forms.MessageBox.Show("Do you want to clear Break Line data?", "2D Modeling", MessageBoxButtons.YesNoCancel);
            if (rs != System.Windows.Forms.DialogResult.Yes) return;

            pLayers.Clear();
            gridViewBreakLines.RefreshData();

            m_bDirty = true;
        }

        /// <summary>
        /// Deletes the focused break line row without confirmation and marks the model dirty.
        /// </summary>
        private void btnLineDelete_Click(object sender, EventArgs e)
        {
            if (gridViewBreakLines.GetFocusedRow() == null) return;

            BreakLineLayer pLineInfo = gridViewBreakLines.GetFocusedRow() as BreakLineLayer;
            if (pLineInfo == null) return;

            List<BreakLineLayer> pLayers = gridViewBreakLines.DataSource as List<BreakLineLayer>;
            if (pLayers != null)
            {
                pLayers.Remove(pLineInfo);
                gridViewBreakLines.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Clears all wall lines. When the wall layer is linked to GIS features, it uses a stronger
        /// prompt and then deletes those features too.
        /// </summary>
        private void btnWallClear_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            if (gridViewWalls.DataSource == null)return;

            List<WallLine> pLayers = gridViewWalls.DataSource as List<WallLine>;
            if (pLayers == null || pLayers.Count < 1) return;

            // GIS deletion applies only when a WallLayer exists, its RemoveGIS flag is on and it
            // names a layer. The same three-part test appears in btnWallDelete_Click.
            bool bWallPolyline = m_pModelInfo.WallLayer != null && m_pModelInfo.WallLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer);

            if (bWallPolyline)
            {
                DialogResult rs = System.Windows.Forms.MessageBox.Show("Are you sure you want to clear the Wall Line data and its associated GIS features?", "2D Modeling", MessageBoxButtons.YesNoCancel);
                if (rs != System.Windows.Forms.DialogResult.Yes) return;
            }
            else
            {
                DialogResult rs = System.Windows.Forms.MessageBox.Show("Do you want to clear Wall Line data?", "2D Modeling", MessageBoxButtons.YesNoCancel);
                if (rs != System.Windows.Forms.DialogResult.Yes) return;
            }

            // The grid list is cleared before the GIS call, so the table reflects the removal even
            // while the feature deletion is still running.
            pLayers.Clear();
            gridViewWalls.RefreshData();

            if (bWallPolyline)
            {
                // Clearing passes "" here, whereas a single delete passes the row's ID.
                DeleteWallLinesAsync("");
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Deletes the focused wall line. Only the GIS-linked case asks for confirmation; otherwise
        /// the row goes immediately.
        /// </summary>
        private void btnWallDelete_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            if (gridViewWalls.GetFocusedRow() == null)return;

            WallLine pLineInfo = gridViewWalls.GetFocusedRow() as WallLine;
            if (pLineInfo == null) return;

            // The ID is captured before the row leaves the list, because the GIS deletion below
            // needs it after removal.
            string sID = pLineInfo.ID;

            bool bWallPolyline = m_pModelInfo.WallLayer != null && m_pModelInfo.WallLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer);
            if (bWallPolyline)
            {
                DialogResult rs = System.Windows.Forms.MessageBox.Show("Are you sure you want to delete the selected wall line and its associated GIS feature?", "2D Modeling", MessageBoxButtons.YesNoCancel);
                if (rs != System.Windows.Forms.DialogResult.Yes) return;
            }

            List<WallLine> pLayers = gridViewWalls.DataSource as List<WallLine>;
            if (pLayers != null)
            {
                pLayers.Remove(pLineInfo);
                gridViewWalls.RefreshData();
            }

            // A row with no ID is removed from the grid only; no GIS deletion is requested for it.
            if (bWallPolyline && !string.IsNullOrEmpty(sID))
            {
                DeleteWallLinesAsync(sID);
            }

            m_bDirty = true;
        }

        private void btnResetMap_Click(object sender, EventArgs e)
        {
            TwoDMapping.Reset2DMapAsync(true);
        }

        /// <summary>
        /// Any edit in the property grid marks the model as changed.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Shared cell-change handler; any grid cell edit marks the model as changed.
        /// </summary>
        private void gridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Lets the user trace a polygon on the map and stores it as the first 2D area. Only
        /// TwoDAreas[0] is ever written here.
        /// </summary>
        private void btnDefine2DArea_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please trace a 2D area on the map.", MessageCategory.Error);
            object obj = CyneTra.AssetModule.AssetModule.GetLiveSelectPolygon(this);
            // A null result from the live select leaves the model unchanged and not dirty.
            if (obj == null)return;

            // Creates the list and a first entry on demand, so index 0 below always exists.
            if(m_pModelInfo.TwoDAreas == null)
                m_pModelInfo.TwoDAreas = new List<TwoDAreaInfo>();

            if(m_pModelInfo.TwoDAreas.Count<1)
                m_pModelInfo.TwoDAreas.Add(new TwoDAreaInfo());
            // The polygon's vertices are stored, and the drawn shape is rebuilt from those stored
            // points rather than from the traced object. The map therefore shows what was saved.
            m_pModelInfo.TwoDAreas[0].Points = GISTools.GetVertixPoints(obj as Polygon);
            m_pModelInfo.TwoDAreas[0].Area = ModelWrapper.GetSubcatchArea(obj, false);
            AssetModule.AssetModule.DrawPlygon(PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(m_pModelInfo.TwoDAreas[0].Points)));

            m_bDirty = true;
        }

        /// <summary>
        /// DoWork handler for the progress form's worker. It starts CreateMesh and polls it every
        /// 100 ms until the task completes. Between polls DoEvents pumps pending messages.
        /// </summary>
        private void DoWorkMeshing(Object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                System.Threading.Tasks.Task pTask = CreateMesh(worker, e);
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch(Exception er)
            {
                // Any exception from the polling loop is shown as an error message instead of
                // propagating out of the worker.
                ServiceModule.ShowMsg(er.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Mesh pipeline. It builds the TriangleNet input polygon from voids, mesh areas, break
        /// lines, wall lines and the area boundary, then triangulates. After that it fills in
        /// elevation data, draws the mesh, post-processes, creates 1D nodes and saves input files.
        /// Each stage that returns null or false shows a message and stops, leaving the earlier
        /// stages' results in place.
        /// </summary>
        private async System.Threading.Tasks.Task CreateMesh(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Read for the simplify settings of the mesh area stage. Without it the method returns
            // before any progress is reported.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Eleven checkpoints increment nCounter from 0 to 10 against this total of 12.
            // Reported progress therefore runs from 0% up to 83%.
            int nTotal = 12;
            int nCounter = 0;
            // The shared progress status object carries the worker and the DoWork args. Every
            // checkpoint reads cancellation from it and writes progress through it.
            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            pStatusInfo.Worker = worker;
            pStatusInfo.WorkEventArgs = e;

            //3. Create Polygons for Voids
            pStatusInfo.Message = "Creating void polygons...";

            // First checkpoint, counter 0: (int)(100*0/12) gives 0%, reported only if it exceeds
            // HighestPercentageReached. A pending cancel sets Cancel on the DoWork args and
            // returns before any geometry is built.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // Index 0 is safe only because btnCreateMesh_Click checks that a first area with
            // points exists before starting the worker.
            TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];
            TriangleNet.Geometry.Polygon poly = new TriangleNet.Geometry.Polygon();
            // Segment markers are switched on so the boundary marker passed to Contour later is
            // kept on the polygon's segments.
            poly.HasSegmentMarkers = true;

            // Every later stage receives this same poly together with the ArcGIS polygon returned
            // by the previous stage. Stage order therefore decides what each stage sees.
            Polygon pNew2DPolygon = await TwoDModelUtl.AddVoidPolygons(m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process 2D area's polygon.", MessageCategory.Error);
                return;
            }

            // 4. Clip Mesh Areas and Simplify
            pStatusInfo.Message = "Creating land use polygons...";
            // Second checkpoint, counter 1: 100*1/12 = 8.33, truncated to 8%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // A tolerance of 0 is passed unless auto-simplify is on. In that case the configured
            // SimplifyTol is used, for example 0.5 when set to 0.5.
            double rTol = 0;
            if (pRegInfo.AutoSimplify)
                rTol = pRegInfo.SimplifyTol;

            pNew2DPolygon = await TwoDModelUtl.AddMeshPolygons(pNew2DPolygon, m_pModelInfo, poly, rTol);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process land use polygons.", MessageCategory.Error);
                return;
            }

            // 5. Import Break Lines
            pStatusInfo.Message = "Creating break lines...";
            // Third checkpoint, counter 2: 16.67 truncates to 16%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            pNew2DPolygon = await TwoDModelUtl.AddBreakLines(pNew2DPolygon, m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process break lines.", MessageCategory.Error);
                return;
            }

            // 6. Add Wall Lines
            pStatusInfo.Message = "Creating wall lines...";
            // Fourth checkpoint, counter 3: exactly 25%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            pNew2DPolygon = await TwoDModelUtl.AddWallLines(pNew2DPolygon, m_pModelInfo, poly);
            if (pNew2DPolygon == null)
            {
                ServiceModule.ShowMsg("Could not process wall polylines.", MessageCategory.Error);
                return;
            }

            //7. Add 2D Area, Constrained Triangulation Data Creation and Refinement
            pStatusInfo.Message = "Creating 2D area...";
            // Fifth checkpoint, counter 4: 33.3 truncates to 33%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // Vertices come from the polygon returned by the wall line stage, not from the stored
            // area points.
            List<Vertex> pPoints= TwoDModelUtl.GetVertexPoints(pNew2DPolygon, 1);
            if (pPoints == null)
            {
                ServiceModule.ShowMsg("Could not create 2D polygon.", MessageCategory.Error);
                return;
            }
            // The boundary marker is one more than the area type's numeric value. An underlying
            // value of 0 gives marker 1, and 2 gives marker 3.
            int nBoundaryType = 1 + (int)pAreaInfo.Type;
            // The false argument adds the boundary contour as an outer ring, not a hole.
            poly.Add(TwoDModelUtl.Contour(pPoints, nBoundaryType, true), false);

            //2. Constrained Delaunay Triangulation
            pStatusInfo.Message = "Triangulating...";
            // Sixth checkpoint, counter 5: 41.67 truncates to 41%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // With ConformingDelaunay on, the mesher may insert extra points so constrained
            // segments also satisfy the Delaunay property.
            ConstraintOptions options = new ConstraintOptions()
            {
                ConformingDelaunay = pAreaInfo.ConformingDelaunay
            };

            // MinimumAngle and MaximumArea bound triangle shape and size from the area settings.
            // VariableArea lets per-region area limits apply as well.
            QualityOptions quality = new QualityOptions()
            {
                MinimumAngle = pAreaInfo.MinAngle,
                VariableArea = true,
                MaximumArea = pAreaInfo.MaxTriangleArea
            };
            quality.UseLegacyRefinement = true;

            TriangleNet.IO.TriangleWriter polywriter = new TriangleNet.IO.TriangleWriter();

            // Vertices are numbered 0, 1, 2, … only so the written .poly0 file has sequential IDs.
            int index = 0;
            foreach (Vertex v in poly.Points)
            {
                v.ID = index;
                index++;
            }

            // The .poly0 file sits beside the model file under the same name. The same path is
            // passed on to PopulateBoudaryMeshesAsync.
            var sFile = AssetService.GetInstance().Get2DModelFile(m_pModelInfo.Name);
            polywriter.WritePoly(poly, Path.ChangeExtension(sFile, ".poly0"));

            // IDs are set back to 0 after writing, so triangulation runs on vertices carrying the
            // same IDs as before the numbering.
            foreach (Vertex v in poly.Points)
            {
                v.ID = 0;
            }

            // A negative tuning tolerance is clamped to 0, so -0.5 becomes 0 while 0.2 passes
            // through unchanged.
            double rDistTol = pAreaInfo.TuningTol;
            if (rDistTol < 0) rDistTol = 0;
            IMesh mesh = poly.Triangulate(options, quality, rDistTol);
            // A null mesh ends the pipeline silently, with no message.
            if (mesh == null) return;

            //3. Populate elevations
            pStatusInfo.Message = "Populating elevation and infiltration data...";
            // Seventh checkpoint, counter 6: exactly 50%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // Receives the mesh area layers along with the area, and a false result stops before
            // mesh data is populated.
            if (!(await TwoDModelUtl.PopulateMeshElevationAsync(mesh, pAreaInfo, m_pModelInfo.MeshAreaLayers)))
            {
                ServiceModule.ShowMsg("Could not populate mesh elevations and infiltration data.", MessageCategory.Error);
                return;
            }

            //4. Populate Mesh Points, Edges, Triangles and Mesh Points for Export
            pStatusInfo.Message = "Populating mesh information...";
            // Eighth checkpoint, counter 7: 58.3 truncates to 58%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // The result is stored on the area before the null check, so a failed population
            // leaves Meshes null on the model.
            pAreaInfo.Meshes = TwoDModelUtl.PopulateMeshes(mesh);
            if (pAreaInfo.Meshes == null) return;

            // 5. Creates the Meshes in the ArcGIS Map
            pStatusInfo.Message = "Generating mesh to the map...";
            // Ninth checkpoint, counter 8: 66.67 truncates to 66%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            if (!(await TwoDModelUtl.CreateMeshAsync(pAreaInfo.Meshes, null, false, -1, true, "")))
            {
                ServiceModule.ShowMsg("Failed to create meshes on the map.", MessageCategory.Error);
                return;
            }

            // 6. Post process
            pStatusInfo.Message = "Post-processing land use data...";
            // Tenth checkpoint, counter 9: exactly 75%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            if (!(await TwoDModelUtl.PostProcessMeshAsync(pAreaInfo, pNew2DPolygon, mesh, m_pModelInfo.MeshAreaLayers)))
            {
                ServiceModule.ShowMsg("Failed to post process land use data.", MessageCategory.Error);
                return;
            }

            // 7. Create New 1D Nodes at the boundary
            pStatusInfo.Message = "Generating 1D/2D input files...";
            // Last checkpoint, counter 10: 83.3 truncates to 83%.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending == true)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    int percentComplete = (int)(100 * (Double)nCounter / (Double)nTotal);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                }
                nCounter++;
            }

            // The boundary is rebuilt from the stored area points rather than the processed
            // polygon. It is skipped if the builder returns null.
            Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pAreaInfo.Points));
            if(pPolygon != null)
            {
                await TwoDModelUtl.Populate1DNodesAsync(pPolygon, pAreaInfo);
            }

            // 8. Save Input files
            TwoDModelUtl.SaveInputFile(mesh, m_pModelInfo, pAreaInfo);
            // Runs after SaveInputFile and uses the .poly0 base path computed before
            // triangulation.
            await TwoDModelUtl.PopulateBoudaryMeshesAsync(sFile, m_pModelInfo);
            await TwoDModelUtl.PopulatePointSourceMeshIndexAsync(pAreaInfo);

            // The 2D map is reset with false here, whereas the Reset Map button passes true.
            TwoDMapping.Reset2DMapAsync(false);
            if (MapView.Active != null)
                MapView.Active.RedrawAsync(false);

            // The property grid and point source grid are refreshed through the application
            // dispatcher's Invoke, so the refresh runs on the dispatcher's thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                propertyGrid1.Refresh();
                gridViewPointSource.RefreshData();
            }));

            m_bDirty = true;
        }

        /// <summary>
        /// True only when the active map holds a raster layer with this name, searched inside group
        /// layers too, whose connection is not broken. No active view also fails.
        /// </summary>
        private bool ValidateRasterLayer(string sRasterLayer)
        {
            if (MapView.Active == null) return false;

            RasterLayer pLayer = MapView.Active.Map.FindLayers(sRasterLayer,true).OfType<RasterLayer>().FirstOrDefault();
            if (pLayer != null && pLayer.ConnectionStatus != ConnectionStatus.Broken) 
                return true;
            return false ;
        }

        /// <summary>
        /// A missing "Mesh" feature layer passes. Only a present layer with a broken connection
        /// fails, and having no active map view fails as well.
        /// </summary>
        private bool ValidateMeshLayer()
        {
            if (MapView.Active == null) return false;

            Map pMap = MapView.Active.Map;
            FeatureLayer lyr = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
            if (lyr != null) 
            {
                if (lyr.ConnectionStatus != ConnectionStatus.Broken)
                    return true;
                return false; 
            }
            return true;
        }
        /// <summary>
        /// Validates the first 2D area's points, its DEM name, the DEM raster and the mesh layer.
        /// Then it opens a non-cancelable progress form whose worker runs DoWorkMeshing.
        /// </summary>
        private async void btnCreateMesh_Click(object sender, EventArgs e)
        {
            if (!(m_pModelInfo.TwoDAreas != null && m_pModelInfo.TwoDAreas.Count >= 1) || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Error);
                return;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.TwoDAreas[0].DEM))
            {
                ServiceModule.ShowMsg("Empty elevation layer.", MessageCategory.Error);
                return;
            }

            if (!ValidateRasterLayer(m_pModelInfo.TwoDAreas[0].DEM))
            {
                ServiceModule.ShowMsg("Invalid elevation data.", MessageCategory.Error);
                return;
            }

            if (!ValidateMeshLayer())
            {
                ServiceModule.ShowMsg("Mesh layer is disconnected.", MessageCategory.Error);
                return;
            }
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Mesh Creation Status");
            pProgressInfo.Cancelable = false;
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkMeshing);
            // If the progress form's Init returns false, nothing runs and the model stays
            // unchanged.
            if (!frm.Init(pProgressInfo, true))
                return;
            // Show is non-modal, so this handler returns and sets m_bDirty while the worker is
            // still meshing.
            frm.Show();

            m_bDirty = true;
        }

        /// <summary>
        /// Draws the worst-case flood map by calling CreateFloodMap with true.
        /// </summary>
        private async void brnWorstCase_Click(object sender, EventArgs e)
        {
            CreateFloodMap(true);
        }

        /// <summary>
        /// Updates the 2D map for the first area at the current m_nTimeStep, passing the combo's
        /// text as the time label.
        /// </summary>
        private async Task CreateFloodMap(bool bWorstCase = false)
        {
            if (!(m_pModelInfo.TwoDAreas != null && m_pModelInfo.TwoDAreas.Count >= 1) || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Error);
                return;
            }
            TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];
            await TwoDModelUtl.Update2DMap(m_nTimeStep, bWorstCase, pAreaInfo, cmbTime.Text);
        }


        /// <summary>
        /// Steps the time combo back one item at a time down to index 0, redrawing at each step.
        /// The loop ends early when m_bStop is set, and any exception ends it silently.
        /// </summary>
        private async void btnAutoBackword_Click(object sender, EventArgs e)
        {
            try
            {
                // Reset first, so a Stop pressed during an earlier run does not block this one.
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;

                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) break;

                    // Sleeps 200 ms on the calling thread before each step to pace the animation.
                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex = cmbTime.SelectedIndex - 1;
                    // Pumping messages here lets btnStop_Click run and set m_bStop before the next
                    // iteration checks it.
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();
                    await ArcGIS.Desktop.Mapping.MapView.Active.RedrawAsync(true);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// One step back. Setting SelectedIndex fires cmbTime_SelectedIndexChanged, which updates
        /// m_nTimeStep before CreateFloodMap reads it.
        /// </summary>
        private void btnBackword_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;

            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex = cmbTime.SelectedIndex - 1;
            this.CreateFloodMap();
        }

        /// <summary>
        /// Keeps m_nTimeStep in line with the combo. It is ignored during initialisation, with
        /// fewer than two items, or with no selection. For example, selecting index 3 of 5 sets
        /// step 3.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;

            if (cmbTime.SelectedIndex < 0) return;
            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// One step forward. It returns at the last item, so with 5 items index 4 stays put.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;

            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex = cmbTime.SelectedIndex + 1;
            this.CreateFloodMap();
        }

        /// <summary>
        /// Mirror of btnAutoBackword_Click, advancing until the last item or until m_bStop is set.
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

                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex = cmbTime.SelectedIndex + 1;
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();
                    await ArcGIS.Desktop.Mapping.MapView.Active.RedrawAsync(true);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sets the flag that the auto-step loops check at the top of each iteration.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Opens the options dialog on the AssetRegInfo that CreateMesh reads for its simplify
        /// settings. A failed Init skips the dialog.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            frm2DOptions dlg = new frm2DOptions();
            if (!dlg.Init(pRegInfo))
                return;
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Creates and binds an empty list when none is bound, then appends a blank break line row.
        /// </summary>
        private void btnLineAdd_Click(object sender, EventArgs e)
        {
            if (gridBreakLines.DataSource == null)
            {
                gridBreakLines.DataSource = new List<BreakLineLayer>();
            }

            List<BreakLineLayer> pLines = gridBreakLines.DataSource as List<BreakLineLayer>;
            pLines.Add(new BreakLineLayer());
            gridViewBreakLines.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Creates a WallLayer on demand and edits it in a modal dialog. Its RemoveGIS and Layer
        /// values decide whether the wall delete handlers also remove GIS features. The model is
        /// marked dirty whatever the dialog returns.
        /// </summary>
        private async void btnWallSetLayer_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.WallLayer == null) m_pModelInfo.WallLayer = new WallLayer();

            frmWallLayer frm = new frmWallLayer();
            if (!await frm.Init(m_pModelInfo.WallLayer)) return;

            frm.ShowDialog(this);
            m_bDirty = true;
        }
    }
}
