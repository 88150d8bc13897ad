/*
 * Provides the static helpers that connect a two-dimensional surface-flow model to the ArcGIS Pro
 * map: commands that open model, graph and result views, steps that build and annotate a
 * Triangle.NET mesh, and writers that turn mesh results into map features. When a mesh is built,
 * the boundary polygon and its void, mesh-area, break-line and wall contours are added to a
 * Triangle.NET polygon; each of these steps may insert vertices into the boundary and returns the
 * updated boundary. The triangles are then copied into MeshRecords and given elevations, and they
 * are written to the "Mesh" feature class in the project's "_Output.gdb". Each feature's MeshID is
 * its position in the triangle list. Later steps map junctions, point sources and boundary lines
 * to cells through that MeshID. The result readers load binary output for a time step, require one
 * result per mesh cell, and rewrite the layer before the renderers are applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using TriangleNet.Meshing;
using TriangleNet.Geometry;
using TriangleNet.Topology;
using RBush;

using CyneTra;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;

using Polygon = ArcGIS.Core.Geometry.Polygon;
using Point = TriangleNet.Geometry.Point;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Holds only static members and keeps no state of its own; all shared state is reached through
    /// AssetService, ModelService, ProjectService, DocWinData and the active MapView.
    /// </summary>
    public class TwoDModelUtl
    {
        /// <summary>
        /// Opens the 2D model editor in one of four ways: clone an existing model, create a new
        /// one, edit the named model, or, when no name is given, edit the active model. If the
        /// scenario has no model at all, it falls back to creating one. Models created or cloned by
        /// this call are deleted again if the dialog does not end with m_bOK set. After the dialog
        /// closes, the model tree is refreshed and the dialog's time step becomes the active one.
        /// </summary>
        public static void Launch2DModel(string sName = "", bool bClone = false, bool bCreateNew = false)
        {
            // The license check comes before any prompt, clone or create step, so nothing is
            // written when the license is missing.
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Sewer 2D license.", Core.Common.MessageCategory.MsgError);
                return;
            }

            AssetService pService = AssetService.GetInstance();
            TwoDModelInfo pNew2DModelInfo = null;
            // Set only for models that this call brought into existence, so that cancelling the
            // editor removes them and leaves existing models untouched.
            bool bCleanupAfterClose = false;

            if (bClone)
            {
                // An empty result covers both a cancelled prompt and a name that failed
                // validation; PromptFor2DModelName has already reported the reason, so this method
                // just stops.
                string sNewName = PromptFor2DModelName("Clone 2D Model", "2DModel1");
                if (string.IsNullOrEmpty(sNewName)) return;

                // Clone2DModel copies the model named sName; if it fails, the method stops before
                // any info object or form is created.
                if (!pService.Clone2DModel(sName, sNewName))
                {
                    ServiceModule.ShowMsg("Could not clone 2D model '" + sName + "'.", Core.Common.MessageCategory.MsgError);
                    return;
                }

                // From here on, the editor and any cleanup act on the new clone and not on the
                // source model passed in.
                sName = sNewName;
                pNew2DModelInfo = pService.Get2DModelInfo(sName);
                bCleanupAfterClose = true;
            }
            else if (bCreateNew)
            {
                sName = PromptFor2DModelName("New 2D Model", "2DModel1");
                if (string.IsNullOrEmpty(sName)) return;
                // A brand-new model gets an info object that carries only its name; the form
                // receives it through Init. For an existing model the second Init argument stays
                // null.
                pNew2DModelInfo = new TwoDModelInfo
                {
                    Name = sName
                };
                bCleanupAfterClose = true;
            }
            else if (string.IsNullOrWhiteSpace(sName))
            {
                sName = pService.GetActive2DModelName();

                if (string.IsNullOrEmpty(sName))
                {
                    // The active scenario had no 2D model name, so the list of all model names
                    // decides: exactly one is used silently, more than one is an error, and none
                    // leads to creating a model.
                    var pModelNames = AssetService.GetInstance().Get2DModelNames();
                    if (pModelNames != null && pModelNames.Count > 0)
                    {
                        if (pModelNames.Count == 1)
                        {
                            sName = pModelNames[0];
                        }
                        else
                        {
                            ServiceModule.ShowMsg("The current scenario does not contain a 2D model. Please select a 2D model from the tree view.", Core.Common.MessageCategory.MsgError);
                            return;
                        }
                    }
                    else
                    {
                        // With no models present, this path behaves like the bCreateNew branch,
                        // including deletion if the editor is cancelled.
                        sName = PromptFor2DModelName("New 2D Model", "2DModel1");
                        if (string.IsNullOrEmpty(sName)) return;
                        pNew2DModelInfo = new TwoDModelInfo
                        {
                            Name = sName
                        };
                        bCleanupAfterClose = true;
                    }
                }
            }

            frmEdit2DModel frm = new frmEdit2DModel();

            // A failed Init returns here, before the dialog opens and before the cleanup step
            // below runs.
            if (!frm.Init(sName, pNew2DModelInfo)) return;
            frm.ShowDialog();

            // m_bOK is read after the modal dialog returns; a cancelled dialog for a new or cloned
            // model deletes that model's data through Delete2DModel.
            if (bCleanupAfterClose && !frm.m_bOK)
            {
                pService.Delete2DModel(sName);
            }

            DocWinData.Instance?.UpdateModelTree();
            if (DocWinData.Instance != null)
            {
                // The dialog's time step is cast to int, and -1 is replaced with 0, so the value
                // given to SetActiveTimeStep is never -1.
                int nTimeStep = (int)frm.m_nTimeStep;
                if (nTimeStep == -1)
                {
                    nTimeStep = 0;
                }

                DocWinData.Instance.SetActiveTimeStep(nTimeStep);
            }
        }

        /// <summary>
        /// Renders 2D results for the active time step onto the mesh layer. Before doing so it
        /// checks the asset service, the license, the active 2D model, its info and its first
        /// area's points. Only TwoDAreas[0] is used. bWorstCase is passed to Update2DMap as
        /// bDisplayMaxDepth, which selects the MD values instead of D for depth filtering and
        /// colouring.
        /// </summary>
        public static async Task CreateFloodMap(bool bWorstCase = false)
        {
            if (AssetService.GetInstance() == null) return;
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Sewer 2D license.", 
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }
            
            var s2DModel = AssetService.GetInstance().GetActive2DModelName();
            if (string.IsNullOrEmpty(s2DModel))
            {
                ServiceModule.ShowMsg("The current scenario does not contain a 2D model.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            var pModelInfo = AssetService.GetInstance().Get2DModelInfo(s2DModel);
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("2D model " + s2DModel + " is empty.", 
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            // Every later step uses the first area only, so any further entries in TwoDAreas are
            // ignored here.
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count < 1 || pModelInfo.TwoDAreas[0].Points == null )
            {
                ServiceModule.ShowMsg("2D Area is empty.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            // The time text comes from DocWinData when it exists. With an empty string,
            // CreateMeshAsync falls back to DateTime.Now but writes no Time value.
            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            string sTime = "";
            if (DocWinData.Instance != null)
                sTime = DocWinData.Instance.GetTimeText();

            var p2DArea = pModelInfo.TwoDAreas[0];
            await Update2DMap(nTimeStep, bWorstCase, p2DArea, sTime);
        }
        /// <summary>
        /// Rewrites the mesh layer from the stored MeshRecords of the active model's first area,
        /// without any result values. It then resets the 2D renderer and redraws the active view.
        /// It runs the same guard chain as CreateFloodMap before writing.
        /// </summary>
        public static async Task RedrawMesh()
        {
            if (AssetService.GetInstance() == null) return;
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Sewer 2D license.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            var s2DModel = AssetService.GetInstance().GetActive2DModelName();
            if (string.IsNullOrEmpty(s2DModel))
            {
                ServiceModule.ShowMsg("The current scenario does not contain a 2D model.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            var pModelInfo = AssetService.GetInstance().Get2DModelInfo(s2DModel);
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("2D model " + s2DModel + " is empty.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count < 1 || pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }
            // No MeshResult array is passed, so CreateMeshAsync writes geometry, MeshID and
            // Custom1 only, and because bResetMesh defaults to true it clears the previous rows
            // first.
            if (!await CreateMeshAsync(pModelInfo.TwoDAreas[0].Meshes))
            {
                ServiceModule.ShowMsg("Failed to create meshes on the map.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }
            // Neither Reset2DMapAsync nor RedrawAsync is awaited, so RedrawMesh can return before
            // the renderer reset and the redraw have finished.
            TwoDMapping.Reset2DMapAsync();
            if (MapView.Active != null)
                MapView.Active.RedrawAsync(false);
        }
        
        /// <summary>
        /// Opens the mesh attribute form for the active time step using the results already loaded
        /// in SWMMModelInfo. Because the method is async void, callers cannot await it or observe
        /// its exceptions. The form is shown only when its Init reports success.
        /// </summary>
        public static async void MeshAttributes()
        {
            if (AssetService.GetInstance() == null) return;
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Sewer 2D license.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }
            
            var s2DModel = AssetService.GetInstance().GetActive2DModelName();
            if (string.IsNullOrEmpty(s2DModel))
            {
                ServiceModule.ShowMsg("The current scenario does not contain a 2D model.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            // The digital-twin model info holds the loaded mesh results; if it has not been loaded
            // there is nothing to show.
            var pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", 
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            // The results must already be in memory, as Update2DMap leaves them after calling
            // Read2DOutputBinary; this method does not read any output file itself.
            if (pSWMMModelInfo.MeshResults == null || pSWMMModelInfo.MeshResults.Length < 1)
            {
                ServiceModule.ShowMsg("2D mesh output is empty.", 
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return;
            }

            SWMM.frmMeshAttributes frm = new SWMM.frmMeshAttributes();

            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            SWMMFlowUnit nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            // The form receives the model info, the active time step and the SWMM flow unit. false
            // and null are passed for its last two parameters.
            bool bOK = await frm.Init(pSWMMModelInfo, nTimeStep, nFlowUnit, false, null);
            if (bOK)
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for a model name with the Visual Basic InputBox, trims it and returns it only if
        /// IsValid2DModelName accepts it and no data folder exists for it yet. Every failure or
        /// cancel returns "", and the callers treat that as a signal to stop. For example, "
        /// Flood1 " becomes "Flood1" before these checks.
        /// </summary>
        private static string PromptFor2DModelName(string sTitle, string sDefaultName)
        {
            var pService = AssetService.GetInstance();
            // InputBox returns an empty string when the user cancels, so that case falls through
            // to the empty check and returns "" without a message.
            string sInput = Microsoft.VisualBasic.Interaction.InputBox("Please enter a 2D model name.", sTitle, sDefaultName)?.Trim();
            if (string.IsNullOrEmpty(sInput)) return "";

            if (!pService.IsValid2DModelName(sInput))
            {
                ServiceModule.ShowMsg("The 2D model name is invalid.", Core.Common.MessageCategory.MsgError);
                return "";
            }

            // A name counts as taken when Get2DModelDataPath(false, name) points to an existing
            // directory, not when it appears in a name list.
            if (Directory.Exists(pService.Get2DModelDataPath(false, sInput)))
            {
                ServiceModule.ShowMsg("2D model '" + sInput + "' already exists.", Core.Common.MessageCategory.MsgError);
                return "";
            }

            return sInput;
        }

        /// <summary>
        /// Opens the multi-cell 2D graph, either fresh from the current mesh selection (pDataInfo
        /// null) or restored from a saved GraphInfo. Every failure path, including interactive
        /// ones, also calls NotifyPendingGraphRestoreFailed. Forms whose Init fails are disposed,
        /// and a successful form is handed to OpenGraph together with the GraphInfo, or null.
        /// </summary>
        public static async void Launch2DGraph(object pDataInfo)
        {
            var pLayer = GetMeshLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", CyneTra.Core.Common.MessageCategory.MsgError);
                GraphWorkspaceService.NotifyPendingGraphRestoreFailed("Could not locate the mesh layer for the saved 2D graph.");
                return;
            }

            if (pDataInfo == null)
            {
                // The selection check applies only to a fresh graph; a restored graph relies on
                // the cells recorded in its GraphInfo.
                bool bHasSelect = await LayerWrapper.HasSelection(pLayer);
                if (!bHasSelect)
                {
                    ServiceModule.ShowMsg("Please select some mesh cells to show 2D multiple graphs.",
                        CyneTra.Core.Common.MessageCategory.MsgError);
                    GraphWorkspaceService.NotifyPendingGraphRestoreFailed("Please select some mesh cells to show 2D multiple graphs.");
                    return;
                }
            }

            frmAsset2DGraphMultiple frm = new frmAsset2DGraphMultiple();

            // A non-null object that is not a GraphInfo skips the selection check above and still
            // uses the parameterless InitAsync.
            if (pDataInfo != null && pDataInfo is GraphInfo)
            {
                if (!await frm.InitAsync((GraphInfo)pDataInfo))
                {
                    frm.Dispose();
                    GraphWorkspaceService.NotifyPendingGraphRestoreFailed("The saved 2D graph could not be initialized.");
                    return;
                }
            }
            else
            {
                if (!await frm.InitAsync())
                {
                    frm.Dispose();
                    GraphWorkspaceService.NotifyPendingGraphRestoreFailed("The 2D graph could not be initialized.");
                    return;
                }
            }

            GraphWorkspaceService.OpenGraph(frm, pDataInfo as GraphInfo);
        }

        /// <summary>
        /// Opens a 2D profile along a path. A saved GraphInfo supplies the path points: no points
        /// gives an empty profile form, one point is rejected, and two or more become a polyline.
        /// Without saved data, the user traces a line on the map. The path is drawn on the map
        /// before the form is initialised for the active time step.
        /// </summary>
        public static async void Launch2DProfile(object pDataInfo)
        {
            var pLayer = GetMeshLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", CyneTra.Core.Common.MessageCategory.MsgError);
                GraphWorkspaceService.NotifyPendingGraphRestoreFailed("Could not locate the mesh layer for the 2D profile.");
                return;
            }

            Polyline pPolyline;
            if (pDataInfo != null)
            {
                // A non-null pDataInfo is cast directly, so any other type throws
                // InvalidCastException here.
                GraphInfo pGraphInfo = (GraphInfo)pDataInfo;
                List<MapPoint> pPts = GISTools.GetMapPoints(pGraphInfo.Points);
                if (pPts == null || pPts.Count == 0)
                {
                    frmAsset2DGraphProfile emptyForm = new frmAsset2DGraphProfile();
                    if (!await emptyForm.InitEmptyAsync(pGraphInfo))
                    {
                        emptyForm.Dispose();
                        GraphWorkspaceService.NotifyPendingGraphRestoreFailed("The empty 2D profile could not be initialized.");
                        return;
                    }
                    GraphWorkspaceService.OpenGraph(emptyForm, pGraphInfo);
                    return;
                }
                // A single saved point cannot form a polyline, so the restore is reported as
                // failed instead of opening a form.
                if (pPts.Count < 2) { GraphWorkspaceService.NotifyPendingGraphRestoreFailed("2D profile path must contain at least two points."); return; }
                pPolyline = PolylineBuilderEx.CreatePolyline(pPts);
            }
            else
            {
                // Any running live selection is cancelled before the user is asked to trace a new
                // line.
                AssetModule.AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please trace a line on the map to create 2D profile.", CyneTra.Core.Common.MessageCategory.MsgError);

                object pGeometry = AssetModule.AssetModule.GetLiveSelectLine(null);
                // A null geometry means the trace produced nothing; the method returns quietly,
                // without showing a message or notifying the graph workspace.
                if (pGeometry == null) return;

                pPolyline = (Polyline)pGeometry;
            }

            // A second guard on the final polyline: fewer than two points ends the method without
            // a message.
            if (pPolyline == null || pPolyline.Points == null || pPolyline.Points == null || pPolyline.Points.Count < 2) return;
            AssetModule.AssetModule.DrawLine(pPolyline);

            frmAsset2DGraphProfile frm = new frmAsset2DGraphProfile();

            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            // The active time step is taken now, so a restored profile opens at the current step
            // and not at a stored one, unless InitAsync reads one from the GraphInfo.
            if (!await frm.InitAsync(nTimeStep, pPolyline, pDataInfo as GraphInfo))
            {
                frm.Dispose();
                GraphWorkspaceService.NotifyPendingGraphRestoreFailed("The 2D profile could not be initialized.");
                return;
            }

            GraphWorkspaceService.OpenGraph(frm, pDataInfo as GraphInfo);
        }

        /// <summary>
        /// Adds mesh cells to, or removes them from, the selection on the "Mesh" layer using a map
        /// geometry. It returns false when there is no geometry, no asset registry, or no visible
        /// mesh layer. Otherwise it returns true once the select call has completed, whether or not
        /// any cell matched.
        /// </summary>
        public static async Task<bool> AddMeshSelection(ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            // A clicked point is widened to a buffer of 3 in the units of its spatial reference,
            // so a click near a cell still hits it; points always use Intersects.
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.New)
            {
                nSpatilRelate = SpatialRelationship.Contains;
            }

            var pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null) return false;
            if (!pLayer.IsVisible) return false;
            if (bAddAsset)
            {
                // The default of -1 means the ArcGIS selection environment decides how selections
                // combine; a non-negative value is cast to SelectionCombinationMethod and
                // overrides it.
                if (nOverwriteCombineMethod >= 0)
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                else
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
            }
            else
            {
                // With bAddAsset false the matched cells are subtracted from the current
                // selection, whatever the combination setting is.
                await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Subtract, nSpatilRelate);
            }

            return true;
        }

        /// <summary>
        /// Finds the first mesh cell under a geometry, using the same search rules as
        /// AddMeshSelection, and returns it as an AssetInfo of type Mesh. It can also push the
        /// cell's attributes to the property pane, zoom to the cell and flash it. It returns null
        /// when there is no geometry, no registry, no visible layer, or no matching row.
        /// </summary>
        public static async Task<AssetInfo> SelectAMesh(ArcGIS.Core.Geometry.Geometry pGeometry = null,
            bool bReadAttributes = true, bool bFlash = true, bool bZoom = false, bool bReadID = true)
        {
            if (pGeometry == null) return null;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.New)
            {
                nSpatilRelate = SpatialRelationship.Contains;
            }

        var pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null) return null;
            if (!pLayer.IsVisible) return null;

            RowCursor pRowCursor = await LayerWrapper.Search(pLayer, pSearchGeo, nSpatilRelate);
            if (pRowCursor == null) return null;

            int nAssetType = (int)SewerAssetType.Mesh;
            long nAssetIndex = 0;

            // Iterating the cursor and reading feature values happen inside QueuedTask.Run, on the
            // ArcGIS main CIM thread that row access requires.
            return await QueuedTask.Run(async () =>
            {
                while (pRowCursor.MoveNext())
                {
                    nAssetIndex++;
                    Feature pFeature = (Feature)pRowCursor.Current;
                    if (pFeature == null) return null;
                    AssetInfo pAssetInfo = new AssetInfo();

                    pAssetInfo.AssetType = nAssetType;
                    // The non-short-circuit | behaves like || for bools here: either flag causes
                    // the MeshID value and the shape to be read. Without them the AssetInfo
                    // carries only its type.
                    if (bReadAttributes | bReadID)
                    {
                        string sID = "";

                        // A layer without a MeshID field leaves sID as "", and the AssetInfo is
                        // still returned with an empty ID.
                        int nFldIndex = pFeature.FindField("MeshID");
                        if (nFldIndex > -1) sID = StringHandling.DBObj2Str(pFeature[nFldIndex]);

                        if (bReadAttributes)
                            await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, pFeature, "Mesh");

                        pAssetInfo.AssetID = sID;
                        pAssetInfo.SetGeometry(pFeature.GetShape());
                    }

                    if (bZoom) AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
                    if (bFlash) MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());

                    // The return inside the loop means only the first row from the cursor is ever
                    // used, even when the search geometry covers several cells.
                    return pAssetInfo;
                }
                return null;
            });
        }

        /// <summary>
        /// Converts stored Vertix points into Triangle.NET Vertex objects in the same order. It
        /// returns null for null input and an empty list for an empty one.
        /// </summary>
        public static List<Vertex> GetVertexPoints(List<Vertix> Points)
        {
            if (Points == null) return null;

            List<Vertex> points = new List<Vertex>();
            foreach (Vertix vert in Points)
            {
                points.Add(new Vertex(vert.X, vert.Y));
            }
            return points;
        }

        /// <summary>
        /// Copies the polygon's points into Vertex objects in storage order. The points of every
        /// ring are concatenated into one list, and ArcGIS polygon point lists repeat each ring's
        /// start point at its end.
        /// </summary>
        public static List<Vertex> GetVertexPoints(Polygon pPolygon, int nDecimal = 1)
        {
            if (pPolygon == null) return null;

            List<Vertex> points = new List<Vertex>();
            foreach (var point in pPolygon.Points)
            {
                points.Add(new Vertex(point.X, point.Y));
            }
            return points;
        }

        /// <summary>
        /// Same conversion for a polyline: the vertices of all parts go into one list in storage
        /// order.
        /// </summary>
        public static List<Vertex> GetVertexPoints(Polyline pPolyline, int nDecimal = 1)
        {
            if (pPolyline == null) return null;

            List<Vertex> points = new List<Vertex>();
            foreach (var point in pPolyline.Points)
            {
                points.Add(new Vertex(point.X, point.Y));
            }
            return points;
        }

        /// <summary>
        /// Wraps the points in a Triangle.NET Contour. label becomes the contour's marker on the
        /// segments it adds, and bConvex tells Triangle.NET whether the contour may be treated as
        /// convex.
        /// </summary>
        public static Contour Contour(List<Vertex> points, int label = 0, bool bConvex = true)
        {
            return new Contour(points, label, bConvex);
        }

        /// <summary>
        /// Adds polygons from the void layers to the Triangle.NET input and returns the boundary to
        /// mesh, which is built from the first area's points. Void polygons fully inside the
        /// boundary become holes. A partly outside void is cut out of the boundary when the area
        /// type is Inner. Otherwise it is clipped to the boundary and added as a hole, and its
        /// vertices lying near the boundary are inserted into it. It returns null when there is no
        /// map, no area or no points.
        /// </summary>
        public static async Task<Polygon> AddVoidPolygons(TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            Polygon pNew2DPoly = null;
            if (MapView.Active == null || MapView.Active.Map == null) return pNew2DPoly;
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0) return pNew2DPoly;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (p2DArea.Points == null) return pNew2DPoly;

            // p2DPolygon stays fixed for searches and Within tests, while pNew2DPoly, built from
            // the same points, is the copy that may be changed and returned.
            List<ArcGIS.Core.Geometry.MapPoint> points = GISTools.GetMapPoints(p2DArea.Points);
            Polygon p2DPolygon = PolygonBuilderEx.CreatePolygon(points);
            if (p2DPolygon == null)
            {
                ServiceModule.ShowMsg("2D Polygon is empty.", Core.Common.MessageCategory.MsgError);
                return pNew2DPoly;
            }

            pNew2DPoly = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(p2DArea.Points));
            if (pNew2DPoly == null)
            {
                ServiceModule.ShowMsg("2D boundary is empty.", Core.Common.MessageCategory.MsgError);
                return pNew2DPoly;
            }

            // Without void layers the unmodified boundary is returned, and the Triangle.NET
            // polygon gets no holes.
            if (pModelInfo.VoidLayers == null || pModelInfo.VoidLayers.Count == 0) return pNew2DPoly;
            bool bAddNewVertix = false;
            // The boundary is held as a polyline so that vertices from clipped voids can be
            // inserted into its edges; if any are inserted, the boundary polygon is rebuilt from
            // this line at the end.
            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(p2DPolygon.Points);
            await QueuedTask.Run(async () =>
            {
                foreach (var item in pModelInfo.VoidLayers)
                {
                    if (string.IsNullOrWhiteSpace(item.Layer)) continue;
                    // Layers are found by name anywhere in the map, including inside group layers,
                    // and the first feature layer with that name is used.
                    var pLayer = MapView.Active.Map.FindLayers(item.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + item.Layer + ".", Core.Common.MessageCategory.MsgError);
                        continue;
                    }

                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolygon)
                    {
                        ServiceModule.ShowMsg(item.Layer + " is not a polygon layer.", Core.Common.MessageCategory.MsgError);
                        continue;
                    }

                    SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

                    // Only void features that intersect the original boundary are read; features
                    // entirely outside it do not affect the mesh.
                    RowCursor pRowCursor = await LayerWrapper.Search(pLayer, p2DPolygon, nSpatilRelate);
                    if (pRowCursor == null) continue;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;

                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty) continue;

                        if (!GeometryEngine.Instance.Within(pPolygon, p2DPolygon))
                        {
                            if (p2DArea.Type == BoundaryType.Inner)
                            {
                                // For an Inner area, a void that crosses the boundary is
                                // subtracted from the returned polygon instead of being added as a
                                // hole.
                                pNew2DPoly = (Polygon)GeometryEngine.Instance.Difference(pNew2DPoly, pPolygon);
                            }
                            else
                            {
                                // Otherwise the void is clipped to the boundary, so its hole
                                // contour stays inside the domain.
                                pPolygon = (Polygon)GeometryEngine.Instance.Intersection(pNew2DPoly, pPolygon);
                                if (pPolygon == null) continue;
                                List<Vertex> pPoints = GetVertexPoints(pPolygon, 1);
                                if (pPoints == null || pPoints.Count < 1) continue;
                                // The second argument true registers the contour as a hole, and
                                // its marker is 1.
                                pPoly.Add(Contour(pPoints, 1, true), true);

                                foreach (var pVertex in pPoints)
                                {
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    // Only vertices strictly between 0 and 1 map unit from the
                                    // boundary are inserted. For example, a vertex 0.4 away is
                                    // added, one lying exactly on the line (distance 0) is left
                                    // alone, and one 1.5 away is ignored. This makes the boundary
                                    // carry the vertices where the clipped void meets it.
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A void fully inside the boundary needs no clipping or vertex
                            // insertion; it is added as a hole marked non-convex.
                            List<Vertex> pPoints = GetVertexPoints(pPolygon, 1);
                            if (pPoints == null || pPoints.Count < 1) continue;
                            pPoly.Add(Contour(pPoints, 1, false), true);
                        }
                            
                    }
                }

                if (bAddNewVertix)
                {
                    // Rebuilding from the edited polyline replaces the returned boundary, so the
                    // inserted vertices become part of the outer contour.
                    pNew2DPoly = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return pNew2DPoly;
        }

        /// <summary>
        /// Adds polygons from mesh-area layers flagged SpecialMeshing as constraint contours. Each
        /// ring also gets a region pointer carrying a layer index and a maximum triangle area, so
        /// Triangle.NET refines that region separately and labels its triangles with the index.
        /// Shapes that cross the boundary are clipped, and their near-boundary vertices are
        /// inserted into the boundary, which is returned possibly changed.
        /// </summary>
        public static async Task<Polygon> AddMeshPolygons(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly, 
           double rTolerance = 0)
        {
            if (MapView.Active == null || MapView.Active.Map == null) return p2DPolygon;
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0) return p2DPolygon;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.MeshAreaLayers == null || pModelInfo.MeshAreaLayers.Count == 0) return p2DPolygon;

            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(p2DPolygon.Points);

            bool bAddNewVertix = false;
            bool bIntersected = false;
            await QueuedTask.Run(async () =>
            {
                // The index starts at 1 and is incremented before any skip, so the first layer in
                // the list gets 2, the third gets 4, and so on. PopulateMeshElevationAsync relies
                // on this when it looks up pMeshAreaList[Label - 2]: label 4 maps back to entry 2,
                // the third layer.
                int nLayerIndex = 1;
                foreach (var item in pModelInfo.MeshAreaLayers)
                {
                    nLayerIndex++;
                    if (string.IsNullOrWhiteSpace(item.Layer)) continue;
                    // Layers without SpecialMeshing are left to PostProcessMeshAsync, which
                    // reassigns attributes after meshing instead of constraining the
                    // triangulation.
                    if (!item.SpecialMeshing) continue;
                    var pLayer = MapView.Active.Map.FindLayers(item.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + item.Layer + ".", Core.Common.MessageCategory.MsgError);
                        continue;
                    }

                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolygon)
                    {
                        ServiceModule.ShowMsg(item.Layer + " is not a polygon layer.", Core.Common.MessageCategory.MsgError);
                        continue;
                    }
                    
                    SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

                    RowCursor pRowCursor = await LayerWrapper.Search(pLayer, p2DPolygon, nSpatilRelate);
                    if (pRowCursor == null) continue;
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;

                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty) continue;
                        // A positive tolerance simplifies each polygon first; the default of 0
                        // keeps the shape as stored.
                        if (rTolerance > 0)
                        {
                            pPolygon = AssetModule.Utl.GeometryWrapper.Simplify(pPolygon, rTolerance);
                            if (pPolygon == null || pPolygon.IsEmpty) continue;
                        }

                        bIntersected = false;
                        int nPart = 1;
                        // Shapes reaching beyond the boundary are clipped, and bIntersected
                        // records this so that only clipped shapes trigger the vertex insertion
                        // below.
                        if (!GeometryEngine.Instance.Within(pPolygon, p2DPolygon))
                        {
                            pPolygon = (Polygon)GeometryEngine.Instance.Intersection(pPolygon, p2DPolygon);
                            bIntersected = true;
                        }
                        // Splitting into single rings gives each ring its own contour and its own
                        // region pointer; a multi-ring shape with one pointer would mark only one
                        // of them.
                        List<Polygon> PolygonList = AssetModule.Utl.GeometryWrapper.GetRings(pPolygon);
                        if (PolygonList == null) continue;
                        nPart = PolygonList.Count;
                        if (nPart < 1) continue;

                        for (int i = 0; i < nPart; i++)
                        {
                            Polygon pNewPolygon = PolygonList[i];
                            if (pNewPolygon == null) continue;
                            List<Vertex> pPoints = GetVertexPoints(pNewPolygon, 1);
                            if (pPoints == null || pPoints.Count < 1) continue;
                            Contour pContour = Contour(pPoints, label: 0, bConvex: false);
                            // false adds the ring as a constraint and not as a hole, so the area
                            // inside it is still meshed.
                            pPoly.Add(pContour, false);

                            // The region pointer must lie inside the ring, so Triangle.NET's
                            // FindInteriorPoint supplies a seed point instead of the centroid,
                            // which a concave ring may not contain.
                            Point pPt = pContour.FindInteriorPoint();
                            if (item.SpecialMeshing)
                                pPoly.Regions.Add(new RegionPointer(pPt.X, pPt.Y, nLayerIndex, item.MaxTriangleArea));
                            else
                                pPoly.Regions.Add(new RegionPointer(pPt.X, pPt.Y, nLayerIndex, p2DArea.MaxTriangleArea));

                            if (bIntersected)
                            {
                                foreach (var pVertex in pPoints)
                                {
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (bAddNewVertix)
                {
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }

        /// <summary>
        /// Adds features from the break-line layers as constraint contours, so triangle edges
        /// follow those lines. Lines not fully inside the boundary are clipped and split into
        /// parts. Vertices of clipped parts that lie within 1 unit of the boundary, but not on it,
        /// are inserted into the boundary, which is returned possibly changed.
        /// </summary>
        public static async Task<Polygon> AddBreakLines(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            if (MapView.Active == null || MapView.Active.Map == null) return p2DPolygon;
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0) return p2DPolygon;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.BreakLineLayers == null || pModelInfo.BreakLineLayers.Count == 0) return p2DPolygon;

            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(p2DPolygon.Points);

            bool bAddNewVertix = false;
            bool bIntersected = false;
            await QueuedTask.Run(async () =>
            {
                foreach (var item in pModelInfo.BreakLineLayers)
                {
                    if (string.IsNullOrWhiteSpace(item.Layer)) continue;
                    var pLayer = MapView.Active.Map.FindLayers(item.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + item.Layer + ".", Core.Common.MessageCategory.MsgError);
                        continue;
                    }

                    // Only polyline layers are accepted; a layer of any other geometry type is
                    // reported and skipped.
                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline)
                    {
                        ServiceModule.ShowMsg(item.Layer + " is not a polyline layer.", Core.Common.MessageCategory.MsgError);
                        continue;
                    }

                    SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

                    RowCursor pRowCursor = await LayerWrapper.Search(pLayer, p2DPolygon, nSpatilRelate);
                    if (pRowCursor == null) continue;
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;

                        Polyline pPolyline = (Polyline)pFeature.GetShape();
                        if (pPolyline == null || pPolyline.IsEmpty) continue;
                        
                        bIntersected = false;
                        int nPart = 1;
                        if (!GeometryEngine.Instance.Within(pPolyline, p2DPolygon))
                        {
                            // After clipping, a line can fall into several parts, for example one
                            // that leaves and re-enters the boundary; each part becomes its own
                            // contour.
                            pPolyline = (Polyline)GeometryEngine.Instance.Intersection(pPolyline, p2DPolygon);
                            bIntersected = true;
                            nPart = pPolyline.PartCount;
                        }

                        for (int i = 0; i < nPart; i++)
                        {
                            Polyline pPartPolyline;
                            // A single part uses the polyline itself; with several parts each one
                            // is rebuilt as its own polyline.
                            if (nPart == 1) pPartPolyline = pPolyline;
                            else pPartPolyline = PolylineBuilderEx.CreatePolyline(pPolyline.Parts[i]);
                            List<Vertex> pPoints = GetVertexPoints(pPartPolyline, 1);
                            if (pPoints == null || pPoints.Count < 1) continue;
                            Contour pContour = Contour(pPoints, 0, true);
                            // Marker 0, added as a constraint and not as a hole.
                            pPoly.Add(pContour, false);

                            if (bIntersected)
                            {
                                foreach (var pVertex in pPartPolyline.Points)
                                {
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (bAddNewVertix)
                {
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }

        /// <summary>
        /// Adds wall lines as constraint contours, with each wall's WallIndex as the contour marker
        /// so the resulting segments carry it. It needs the wall layer name, its ID field, and wall
        /// entries on the first area. Only features whose ID is in the area's wall dictionary with
        /// a WallIndex above 100 are used. Clipping and boundary vertex insertion follow the
        /// break-line pattern.
        /// </summary>
        public static async Task<Polygon> AddWallLines(Polygon p2DPolygon, TwoDModelInfo pModelInfo, TriangleNet.Geometry.Polygon pPoly)
        {
            if (MapView.Active == null || MapView.Active.Map == null) return p2DPolygon;
            if (pModelInfo.TwoDAreas == null || pModelInfo.TwoDAreas.Count == 0) return p2DPolygon;
            TwoDAreaInfo p2DArea = pModelInfo.TwoDAreas[0];
            if (pModelInfo.WallLayer == null || string.IsNullOrWhiteSpace(pModelInfo.WallLayer.Layer)) return p2DPolygon;
            if (string.IsNullOrWhiteSpace(pModelInfo.WallLayer.IDField)) return p2DPolygon;
            if (p2DArea.WallLines == null || p2DArea.WallLines.Count == 0) return p2DPolygon;
            var pWallLineDict = p2DArea.GetWallLineDictionary();
            if (pWallLineDict.Count == 0) return p2DPolygon;

            Polyline pNewPolyline = PolylineBuilderEx.CreatePolyline(p2DPolygon.Points);

            bool bAddNewVertix = false;
            bool bIntersected = false;
            await QueuedTask.Run(async () =>
            {
                var item = pModelInfo.WallLayer;
                if (!string.IsNullOrWhiteSpace(item.Layer))
                {
                    var pLayer = MapView.Active.Map.FindLayers(item.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not locate layer " + item.Layer + ".", Core.Common.MessageCategory.MsgError);
                        // This return leaves only the QueuedTask lambda; the method still returns
                        // p2DPolygon unchanged after a missing layer, a wrong type or a missing ID
                        // field.
                        return;
                    }

                    if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline)
                    {
                        ServiceModule.ShowMsg(item.Layer + " is not a polyline layer.", Core.Common.MessageCategory.MsgError);
                        return;
                    }

                    int nIDField = await LayerWrapper.FindFieldAsync(pLayer, item.IDField);
                    if (nIDField < 0)
                    {
                        ServiceModule.ShowMsg("Could not locate Wall ID field.", Core.Common.MessageCategory.MsgError);
                        return;
                    }

                    SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

                    RowCursor pRowCursor = await LayerWrapper.Search(pLayer, p2DPolygon, nSpatilRelate);
                    if (pRowCursor == null) return;
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;

                        // The ID is read as text and matched against the wall dictionary; empty or
                        // unknown IDs are skipped.
                        string sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                        if (string.IsNullOrEmpty(sID)) continue;
                        if (!pWallLineDict.ContainsKey(sID)) continue;
                        int nWallIndex = pWallLineDict[sID].WallIndex;
                        // Walls with a WallIndex of 100 or less never become contours here.
                        if (nWallIndex <= 100) continue;

                        Polyline pPolyline = (Polyline)pFeature.GetShape();
                        if (pPolyline == null || pPolyline.IsEmpty) continue;

                        bIntersected = false;
                        int nPart = 1;
                        if (!GeometryEngine.Instance.Within(pPolyline, p2DPolygon))
                        {
                            pPolyline = (Polyline)GeometryEngine.Instance.Intersection(pPolyline, p2DPolygon);
                            bIntersected = true;
                            nPart = pPolyline.PartCount;
                        }

                        for (int i = 0; i < nPart; i++)
                        {
                            Polyline pPartPolyline;
                            if (nPart == 1) pPartPolyline = pPolyline;
                            else pPartPolyline = PolylineBuilderEx.CreatePolyline(pPolyline.Parts[i]);
                            List<Vertex> pPoints = GetVertexPoints(pPartPolyline, 1);
                            if (pPoints == null || pPoints.Count < 1) continue;
                            // Using WallIndex as the marker lets the segments, and the mesh built
                            // from them, carry the wall's index.
                            Contour pContour = Contour(pPoints, nWallIndex, true);
                            pPoly.Add(pContour, false);

                            if (bIntersected)
                            {
                                foreach (var pVertex in pPoints)
                                {
                                    MapPoint pV = MapPointBuilderEx.CreateMapPoint(pVertex.X, pVertex.Y);
                                    double rDist = GeometryEngine.Instance.Distance(pV, pNewPolyline);
                                    if (rDist > 0 && rDist < 1)
                                    {
                                        if (GISTools.InsertAPoint(pNewPolyline, pV, out pNewPolyline, false))
                                        {
                                            bAddNewVertix = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (bAddNewVertix)
                {
                    p2DPolygon = PolygonBuilderEx.CreatePolygon(pNewPolyline.Points);
                }
            });

            return p2DPolygon;
        }

        /// <summary>
        /// Converts each Triangle.NET triangle into a MeshRecord with its three vertices and its Z
        /// value. Enumeration order is kept, and that order is the numbering CreateMeshAsync writes
        /// as MeshID and PostProcessMeshAsync uses to look triangles up again. It returns null when
        /// there is no mesh or triangle collection.
        /// </summary>
        public static List<MeshRecord> PopulateMeshes(IMesh pMesh)
        {
            if (pMesh == null || pMesh.Triangles == null) return null;

            List<MeshRecord> pMeshes = new List<MeshRecord>();
            foreach (var item in pMesh.Triangles)
            {
                MeshRecord pMesh2D = new MeshRecord();
                pMesh2D.Points = new List<Vertix>();
                pMesh2D.Points.Add(new Vertix(item.GetVertex(0).X, item.GetVertex(0).Y));
                pMesh2D.Points.Add(new Vertix(item.GetVertex(1).X, item.GetVertex(1).Y));
                pMesh2D.Points.Add(new Vertix(item.GetVertex(2).X, item.GetVertex(2).Y));
                pMesh2D.Z = item.Z;
                pMeshes.Add(pMesh2D);
            }
            return pMeshes;
        }

        /// <summary>
        /// Writes the mesh records to the "Mesh" feature class in "&lt;project key&gt;_Output.gdb",
        /// creating the geodatabase and the layer when needed. When result rows are supplied, it
        /// also writes their values and skips cells whose depth is at or below rMinDepth. MeshID is
        /// the record's list position, so skipped cells leave gaps instead of renumbering. The
        /// returned value reflects only the checks made before QueuedTask.Run; early exits inside
        /// the lambda still return true.
        /// </summary>
        public static async Task<bool> CreateMeshAsync(List<MeshRecord> pMeshes, MeshResult[] pMeshResults = null, 
            bool bDisplayMaxDepth=false, double rMinDepth = -1, bool bResetMesh = true, string sTime = "")
        {
            if (pMeshes == null || pMeshes.Count() == 0) return false;

            string sPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sPath)) return false;
            // The geodatabase path is the project key with "_Output.gdb" appended; a key "Site"
            // gives "Site_Output.gdb".
            sPath = sPath + "_Output.gdb" ;

            SpatialReference pSpatialRef = null;
            if (MapView.Active == null) return false;
            Map pMap = MapView.Active.Map;
            if (pMap == null) return false;
            pSpatialRef = pMap.SpatialReference;
            await QueuedTask.Run(() =>
            {
                if (!GISTools.CreateMeshGeodatabase(sPath, pSpatialRef)) return;
                // An existing layer named "Mesh" is reused and made visible; otherwise a layer is
                // created from the geodatabase's Mesh feature class and named "Mesh", which is the
                // name GetMeshLayer looks for.
                FeatureLayer pGridLayer = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
                if (pGridLayer == null)
                {
                    var pUri = new Uri(sPath + "\\Mesh");
                    pGridLayer = LayerFactory.Instance.CreateLayer(pUri, pMap) as FeatureLayer;
                    pGridLayer.SetName("Mesh");
                }
                else
                {
                    pGridLayer.SetVisibility(true);
                }

                FeatureClass pFeatureClass = pGridLayer.GetFeatureClass();
                if (pFeatureClass == null) return;

                // Clearing all rows first makes this a full rewrite; Export2DResults passes true
                // only for step 0 so that later steps append their rows.
                if (bResetMesh) pFeatureClass.DeleteRows(new QueryFilter());

                // Results are matched to meshes by index; mesh records beyond the end of the
                // result array are written without result fields.
                bool bHasResult = pMeshResults != null;
                int nMeshResultCount = 0;
                if (bHasResult) nMeshResultCount = pMeshResults.Length;

                DateTime pTime = DateTime.Now;
                if (!string.IsNullOrEmpty(sTime))
                    pTime = StringHandling.ToDateTime(sTime);

                using (InsertCursor pInsert = pFeatureClass.CreateInsertCursor())
                {
                    using (var pBuf = pFeatureClass.CreateRowBuffer())
                    {
                        int nMeshIndex = 0;
                        int nTimeFldIndex = pBuf.FindField("Time");
                        int nRainfallFldIndex = pBuf.FindField("Rainfall");
                        foreach (MeshRecord pMesh in pMeshes)
                        {
                            bool bSave = true;
                            // With the default rMinDepth of -1, every cell with a depth of 0 or
                            // more is kept. If the minimum is 0.01, a cell with D (or MD when
                            // bDisplayMaxDepth) of 0.005 is not written.
                            if (bHasResult && nMeshIndex < nMeshResultCount)
                            {
                                if (bDisplayMaxDepth)
                                {
                                    if (pMeshResults[nMeshIndex].MD <= rMinDepth) bSave = false;
                                } else 
                                { 
                                    if (pMeshResults[nMeshIndex].D <= rMinDepth) bSave = false;
                                }
                                
                            }

                            if (bSave)
                            {
                                // nMeshIndex increases even for skipped cells, so MeshID always
                                // equals the record's position in pMeshes.
                                pBuf["MeshID"] = nMeshIndex;
                                pBuf["Shape"] = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pMesh.Points));

                                // Custom1 receives the record's Z, which PopulateMeshes copied
                                // from the triangle.
                                pBuf["Custom1"] = pMesh.Z;
                                if (bHasResult && nMeshIndex < nMeshResultCount)
                                {
                                    // Result fields are written by column name, so the feature
                                    // class must have Depth, Velocity, Direction, Flow, Custom2,
                                    // Custom3 and MaxDepth; only Rainfall and Time are looked up
                                    // first and allowed to be missing.
                                    pBuf["Depth"] = pMeshResults[nMeshIndex].D;
                                    pBuf["Velocity"] = pMeshResults[nMeshIndex].V;
                                    pBuf["Direction"] = pMeshResults[nMeshIndex].A;
                                    pBuf["Flow"] = pMeshResults[nMeshIndex].O;
                                    pBuf["Custom2"] = pMeshResults[nMeshIndex].I;
                                    pBuf["Custom3"] = pMeshResults[nMeshIndex].E;
                                    if (nRainfallFldIndex >= 0)
                                        pBuf[nRainfallFldIndex] = pMeshResults[nMeshIndex].R;
                                    pBuf["MaxDepth"] = pMeshResults[nMeshIndex].MD;
                                }
                                // The Time field is filled only when sTime was given, using the
                                // value parsed by StringHandling.ToDateTime before the loop.
                                if (nTimeFldIndex >= 0 && !string.IsNullOrEmpty(sTime))
                                    pBuf[nTimeFldIndex] = pTime;
                                pInsert.Insert(pBuf);
                            }
                            nMeshIndex++;
                        }
                        // Flush commits the buffered inserts before the cursor and buffer are
                        // disposed.
                        pInsert.Flush();
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Applies attributes from mesh-area layers not flagged SpecialMeshing to triangles after
        /// meshing. A layer counts only if it changes roughness or initial depth, or applies
        /// infiltration. Mesh features intersecting each layer polygon are mapped back to triangles
        /// through MeshID, and their label, Roughness and H are updated and infiltration entries
        /// recorded. It returns true at once when there is no mesh-area list.
        /// </summary>
        public static async Task<bool> PostProcessMeshAsync(TwoDAreaInfo p2DAreaInfo, Polygon p2DPolygon, 
            IMesh mesh, List<MeshAreaLayer> pMeshAreaList = null)
        {
            if (mesh == null || mesh.Triangles == null) return false;
            int nMeshCount = mesh.Triangles.Count;
            if (nMeshCount == 0) return false;

            // An empty or missing mesh-area list counts as success with nothing to change.
            int nMeshAreaCount = 0;
            if (pMeshAreaList != null) nMeshAreaCount = pMeshAreaList.Count;
            if (nMeshAreaCount < 1) return true;

            string sPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sPath)) return false;
            sPath = sPath + "_Output.gdb";


            if (MapView.Active == null) return false;
            Map pMap = MapView.Active.Map;
            if (pMap == null) return false;

            await QueuedTask.Run(async () =>
            {
                FeatureLayer pMeshLayer = pMap.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
                if (pMeshLayer == null) return;

                FeatureClass pFeatureClass = pMeshLayer.GetFeatureClass();
                if (pFeatureClass == null) return;
                int nMeshIDFldIndex = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
                if (nMeshIDFldIndex < 0) return;

                // Starts from the area's existing infiltration entries, keyed by mesh index, so
                // entries added here replace older ones for the same cell.
                var pDict = p2DAreaInfo.GetInfiltrationDictionary();
                for (int i = 0; i < nMeshAreaCount; i++)
                {
                    // Layer numbering here starts at 1 for the first list entry.
                    int nLayerIndex = i + 1;
                    MeshAreaLayer pMeshArea = pMeshAreaList[i];
                    if (pMeshArea == null)
                        continue;

                    if (pMeshArea.SpecialMeshing)
                        continue;

                    // A layer whose roughness and initial depth exactly equal the area defaults,
                    // and which applies no infiltration, would change nothing, so it is skipped.
                    if ((pMeshArea.Roughness == p2DAreaInfo.Roughness) 
                        && (pMeshArea.InitDepth == p2DAreaInfo.InitDepth) && (!pMeshArea.ApplyInfiltration))
                        continue;

                    if (string.IsNullOrWhiteSpace(pMeshArea.Layer)) continue;
                    var pLanduseLayer = MapView.Active.Map.FindLayers(pMeshArea.Layer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pLanduseLayer == null) continue;

                    // Polygons are searched with the 2D boundary and mesh cells with each polygon,
                    // so only cells near that polygon are checked.
                    RowCursor pRowCursor = await LayerWrapper.Search(pLanduseLayer, p2DPolygon, SpatialRelationship.Intersects);
                    if (pRowCursor == null) continue;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;

                        Polygon pPolygon = (Polygon)pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty) continue;

                        RowCursor pMeshCursor = await LayerWrapper.Search(pMeshLayer, pPolygon, SpatialRelationship.Intersects);
                        if (pMeshCursor == null) continue;
                        while (pMeshCursor.MoveNext())
                        {
                            Feature pMeshFeature = (Feature)pMeshCursor.Current;

                            // MeshID maps a feature back to the triangle at the same position,
                            // which relies on CreateMeshAsync having written the records in
                            // PopulateMeshes order; out-of-range IDs are ignored.
                            int nMeshIndex = StringHandling.DBObj2Int(pMeshFeature[nMeshIDFldIndex]);
                            if (nMeshIndex < 0 || nMeshIndex >= nMeshCount) continue;

                            Triangle pTraingle = mesh.Triangles.ElementAt(nMeshIndex);
                            if (pTraingle == null) continue;
                            // Triangles with a positive label other than 999 are left alone. The
                            // first hit turns label 0 into 999 without a centroid test. A later
                            // hit on a 999 triangle sets its label to the layer index only if its
                            // centroid is inside that polygon. For example, a triangle first hit
                            // by layer 1 gets 999 and layer 1's values; a later layer 3 polygon
                            // containing its centroid sets label 3 and overwrites the values; any
                            // further hit is then skipped.
                            if (pTraingle.Label > 0 && pTraingle.Label != 999) continue;

                            if (pTraingle.Label == 999)
                            {
                                Point pCentroid = pTraingle.Centroid;
                                if (pCentroid == null) continue;
                                if (!AssetModule.Utl.GeometryWrapper.IsPointInPolygon(pCentroid.X, pCentroid.Y, pPolygon)) continue;

                                pTraingle.Label = nLayerIndex;
                            }
                            else
                            {
                                pTraingle.Label = 999;
                            }

                            pTraingle.Roughness = pMeshArea.Roughness;
                            pTraingle.H = pMeshArea.InitDepth;

                            Infiltration pInfil = pMeshArea.Infiltration;
                            if (pInfil != null && pMeshArea.ApplyInfiltration)
                            {
                                // Keyed by mesh index, so the last qualifying layer for a cell
                                // decides its infiltration entry.
                                pDict[nMeshIndex] = new MeshInfiltration
                                {
                                    ID = nMeshIndex,
                                    Label = nLayerIndex,
                                    Infil = pInfil
                                };
                            }
                        }
                    }
                }

                // The area's infiltration list is replaced only when there is at least one entry,
                // so an empty dictionary leaves the previous list in place.
                if (pDict.Count > 0)
                    p2DAreaInfo.Infiltrations = pDict.Values.ToList();
            });

            return true;
        }

        /// <summary>
        /// Returns the first feature layer named "Mesh", including those inside group layers, or
        /// null when no map view is active.
        /// </summary>
        public static FeatureLayer GetMeshLayer()
        {
            if (MapView.Active == null) return null;

            return MapView.Active.Map.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
        }

        /// <summary>
        /// Returns the MeshID of the first mesh feature intersecting the geometry, or -1 when none
        /// does. It calls the synchronous layer search, so it must run inside QueuedTask.Run, as
        /// all its callers here do. When a point lies on a shared edge, whichever cell the cursor
        /// returns first wins.
        /// </summary>
        private static int GetMeshIndex(FeatureLayer pMeshLayer, int nMeshIDFld, Geometry pPt)
        {
            SpatialQueryFilter pSpatialFilter = new SpatialQueryFilter();
            pSpatialFilter.FilterGeometry = pPt;
            pSpatialFilter.SpatialRelationship = SpatialRelationship.Intersects;
            RowCursor pMeshPolyCursor = pMeshLayer.Search(pSpatialFilter);
            if (pMeshPolyCursor == null || pMeshPolyCursor.MoveNext() == false) return -1;

            Row pMeshPolyRow = pMeshPolyCursor.Current;
            if (pMeshPolyRow == null) return -1;

            return StringHandling.DBObj2Int(pMeshPolyRow[nMeshIDFld]);
        }

        /// <summary>
        /// Rebuilds the area's list of 1D junction nodes linked to mesh cells. Junctions
        /// intersecting the polygon are matched by ID to the model's junction dictionary, and only
        /// active ones with Connected2D set are kept. Each is linked to the mesh cell it
        /// intersects. Nodes is cleared first: it stays null when the model has no junctions or an
        /// error occurs, and becomes a list, possibly empty, once the search starts.
        /// </summary>
        public static async Task<bool> Populate1DNodesAsync(Polygon pPolygon, TwoDAreaInfo p2DAreaInfo)
        {
            p2DAreaInfo.Nodes = null;

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            bool bHasNode = (pModelInfo != null && pModelInfo.Junctions != null && pModelInfo.Junctions.Count >= 1);
            // A model without junctions is not an error; the method reports success with Nodes
            // left null.
            if (!bHasNode) return true;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            var pAssetLayer = AssetModule.AssetModule.GetJunctionLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Junction layer is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            string sAssetIDFld = pRegInfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            // The junction ID field name comes from the asset registry's layer mapping and must
            // exist on the junction layer.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find junction ID field.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            RowCursor pAssetCusor = await LayerWrapper.Search(pAssetLayer, pPolygon, SpatialRelationship.Intersects);
            if (pAssetCusor == null) return false;

            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            // The list is created before the cursor loop, so an area with no qualifying junction
            // ends up with an empty list rather than null.
            p2DAreaInfo.Nodes = new List<OneDNode>();
            await QueuedTask.Run(() =>
            {
                while (pAssetCusor.MoveNext())
                {
                    Feature pFeature = (Feature)pAssetCusor.Current;

                    string sAssetID = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    if (!pJunctionDict.ContainsKey(sAssetID)) continue;
                    Junction pJunction = pJunctionDict[sAssetID];
                    if (!pJunction.Active || !pJunction.Connected2D) continue;


                    // The junction's own geometry is used as the search shape; junctions that
                    // touch no mesh cell are left out of Nodes.
                    int nIndex = GetMeshIndex(pMeshLayer, nMeshIDFld, pFeature.GetShape());
                    if (nIndex < 0) continue;

                    p2DAreaInfo.Nodes.Add(new OneDNode { AssetId = sAssetID, AssetType = CyneTra.Core.Common.SewerAssetType.Junction, MeshIndex = nIndex });
                }
            });

            return true;
        }

        /// <summary>
        /// Links each point source to the mesh cell under its X and Y coordinates. It returns false
        /// when the area has no point sources or the mesh layer or MeshID field is missing. Every
        /// MeshIndex is first reset to -1, so sources outside the mesh, or left untouched by an
        /// early return, keep -1.
        /// </summary>
        public static async Task<bool> PopulatePointSourceMeshIndexAsync(TwoDAreaInfo p2DAreaInfo)
        {
            if (p2DAreaInfo.PointSources == null || p2DAreaInfo.PointSources.Count < 1) return false;
            p2DAreaInfo.PointSources.ForEach(p => p.MeshIndex = -1);

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            await QueuedTask.Run(() =>
            {
                foreach (var item in p2DAreaInfo.PointSources)
                {
                    // The point is built without a spatial reference, so its coordinates are used
                    // as given for the intersect query.
                    MapPoint pt = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);
                    int nIndex = GetMeshIndex(pMeshLayer, nMeshIDFld, pt);
                    if (nIndex < 0) continue;
                    item.MeshIndex = nIndex;
                }
            });

            return true;
        }

        /// <summary>
        /// Writes the ".boundary" file beside the model file. Each line links a mesh cell touched
        /// by a boundary line to that line's settings. Any old boundary file is deleted before the
        /// checks, so an early false return leaves no stale file behind. Boundary features are
        /// matched to the area's boundary-line dictionary by ID, and each matched feature adds one
        /// line per touching mesh cell.
        /// </summary>
        public static async Task<bool> PopulateBoudaryMeshesAsync(string sFile, TwoDModelInfo p2DModelInfo)
        {
            // Only the extension changes: "model.inp" becomes "model.boundary" in the same folder.
            string sFilename = Path.ChangeExtension(sFile, ".boundary");
            if (File.Exists(sFilename))
            {
                Core.Utl.IOUtl.DeleteFile(sFilename);
            }

            if (p2DModelInfo.BoundaryLineLayer == null || p2DModelInfo.TwoDAreas == null 
                ||p2DModelInfo.TwoDAreas.Count < 1) return false;
            TwoDAreaInfo p2DAreaInfo = p2DModelInfo.TwoDAreas[0];
            if (p2DAreaInfo == null) return false;

            if (p2DAreaInfo.BoundaryLines == null || p2DAreaInfo.BoundaryLines.Count < 1) return false;

            if (string.IsNullOrEmpty(p2DModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("The boundary layer is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }
            if (string.IsNullOrEmpty(p2DModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("The boundary ID field is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            FeatureLayer pMeshLayer = GetMeshLayer();
            if (pMeshLayer == null)
            {
                ServiceModule.ShowMsg("Mesh layer is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            int nMeshIDFld = await LayerWrapper.FindFieldAsync(pMeshLayer, "MeshID");
            if (nMeshIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find mesh ID field.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(p2DModelInfo.BoundaryLineLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Boundary layer " + p2DModelInfo.BoundaryLineLayer.Layer + " is invalid.", Core.Common.MessageCategory.MsgError);
                return false;
            }
            int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, p2DModelInfo.BoundaryLineLayer.IDField);
            if (nIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find boundary ID field.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            var pDict = p2DAreaInfo.GetBoundaryLineDictionary();
            // The writer is opened before the QueuedTask and disposed in finally, so the file is
            // closed even when the search or a write throws.
            StreamWriter writer = new StreamWriter(sFilename);
            try
            {
                await QueuedTask.Run(async () =>
                {
                    // The boundary layer is read in full with no filter; the dictionary lookup
                    // decides which features take part.
                    RowCursor pBoundCursor = pLayer.Search();
                    if (pBoundCursor == null) return;

                    int nBoundaryIndex = 0;
                    while (pBoundCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pBoundCursor.Current;
                        string sID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                        if (string.IsNullOrEmpty(sID)) continue;

                        if (!pDict.ContainsKey(sID)) continue;

                        var pGeometry = pFeature.GetShape();
                        if (pGeometry == null || pGeometry.IsEmpty) continue;
                        if (pGeometry.GeometryType != GeometryType.Polyline) continue;

                        string sTSId = pDict[sID].Timeseries;
                        // "*" is written in place of an empty time-series ID, so the line always
                        // has seven space-separated fields.
                        if (string.IsNullOrEmpty(sTSId)) sTSId = "*";

                        // For example, an enum value of 0 is written as 1.
                        int nBoundaryType = (int)pDict[sID].BoundaryType + 1; //2D backend start from 1;
                        double rLevel = pDict[sID].Level;

                        var pMeshCursor = await LayerWrapper.Search(pMeshLayer, pGeometry, SpatialRelationship.Intersects);
                        if (pMeshCursor == null) continue;

                        // The boundary number is 1-based and increases once the mesh search
                        // succeeds, even if no cell passes the touch test; numbers follow the
                        // order of the boundary cursor.
                        nBoundaryIndex++;
                        double rBoundaryLen = ((Polyline)pGeometry).Length;
                        while (pMeshCursor.MoveNext())
                        {     
                            Feature pMeshFeature = (Feature)pMeshCursor.Current;

                            var pMeshPolygon = pMeshFeature.GetShape();
                            if (pMeshPolygon == null || pMeshPolygon.IsEmpty) continue;
                            // Intersects gives candidate cells, and IsBoundaryTouched narrows them
                            // further before a line is written.
                            if (!AssetModule.Utl.GeometryWrapper.IsBoundaryTouched((Polyline)pGeometry, (Polygon)pMeshPolygon)) continue;


                            int nMeshIndex = StringHandling.DBObj2Int(pMeshFeature[nMeshIDFld]);
                            if (nMeshIndex < 0) continue;

                            // Line layout: mesh index, boundary number, boundary length, boundary
                            // type, level, time series, rating curve. For example, cell 125 on the
                            // first boundary, 340.5 units long with type value 1 and level 0,
                            // gives "125 1 340.5 2 0 * " followed by the rating curve.
                            writer.WriteLine("{0} {1} {2} {3} {4} {5} {6}", 
                                nMeshIndex, nBoundaryIndex, rBoundaryLen,
                                nBoundaryType, rLevel, sTSId, pDict[sID].RatingCurve);
                        }
                    }
                });

                return true;
            }
            finally
            {
                if (writer != null) writer.Dispose();
            }
        }


        /// <summary>
        /// Samples the DEM raster at each triangle's centroid to set Z, sets H to the area's
        /// initial depth, and applies per-layer overrides for triangles labelled by
        /// AddMeshPolygons. It also rebuilds the area's infiltration list from scratch. Exceptions
        /// are shown as a message and return false.
        /// </summary>
        public static async Task<bool> PopulateMeshElevationAsync(IMesh mesh, TwoDAreaInfo p2DAreaInfo, List<MeshAreaLayer> pMeshAreaList = null)
        {
            if (mesh == null || mesh.Triangles == null) return false;

            string sRasterLayer = p2DAreaInfo.DEM;
            if (string.IsNullOrEmpty(sRasterLayer))
            {
                // This path uses a WinForms MessageBox and not ServiceModule.ShowMsg.
                System.Windows.Forms.MessageBox.Show("Please select an elevation layer.", "2D Mesh");
                return false;
            }

            // The infiltration list is replaced before the raster is even found, so a false return
            // still leaves an empty list on the area.
            p2DAreaInfo.Infiltrations = new List<MeshInfiltration>();
            try
            {
                Raster pRaster = null;
                // The DEM is found by layer name; a missing layer or one with a broken data source
                // leaves pRaster null and the method returns false.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();

                if (pRasterLayer != null && pRasterLayer.ConnectionStatus != ConnectionStatus.Broken)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }

                if (pRaster == null) return false;

                int nMeshAreaCount = 0;
                if (pMeshAreaList != null) nMeshAreaCount = pMeshAreaList.Count;

                await QueuedTask.Run(async () =>
                {
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();

                    // The counter starts at -1 and increments first, so IDs are 0-based and follow
                    // the same triangle order as PopulateMeshes and the MeshID field.
                    int nIndex = -1;
                    foreach (var item in mesh.Triangles)
                    {
                        nIndex++;
                        Point pCentroid = item.Centroid;
                        if (pCentroid == null) continue;

                        // The centroid is tagged with the raster layer's spatial reference, so
                        // mesh coordinates are taken to be in that reference.
                        MapPoint pPt = MapPointBuilderEx.CreateMapPoint(pCentroid.X, pCentroid.Y, pRasterLayer.GetSpatialReference());
                        item.Z = GISTools.GetPointElevation(pRaster, pPt, rRasterWidth, rRasterHeight, 10);

                        item.H = p2DAreaInfo.InitDepth;
                        // Labels from 2 upward index pMeshAreaList[Label - 2], matching the
                        // numbering in AddMeshPolygons. For example, label 3 reads the second
                        // entry, adds its ElevationOffset to Z, and takes its roughness and
                        // initial depth. Labels 0 and 1 keep the area defaults.
                        if (item.Label > 1 && nMeshAreaCount > 0)
                        {
                            double rElevOffset = pMeshAreaList[item.Label - 2].ElevationOffset;
                            double rRoughness = pMeshAreaList[item.Label - 2].Roughness;
                            item.Z = item.Z + rElevOffset;
                            item.Roughness = rRoughness;
                            item.H = pMeshAreaList[item.Label - 2].InitDepth;
                            
                            Infiltration pInfil = pMeshAreaList[item.Label - 2].Infiltration;
                            if (pMeshAreaList[item.Label - 2].ApplyInfiltration && pInfil != null)
                            {
                                if (p2DAreaInfo.Infiltrations == null) p2DAreaInfo.Infiltrations = new List<MeshInfiltration>();
                                p2DAreaInfo.Infiltrations.Add(new MeshInfiltration
                                {
                                    ID = nIndex,
                                    Label = item.Label,
                                    Infil = pInfil
                                });
                            }
                        }
                    }
                });

                return true;
            }
            catch (Exception ex) { ServiceModule.ShowMsg(ex.Message, Core.Common.MessageCategory.MsgError); return false; }
        }

        /// <summary>
        /// Writes the Triangle.NET mesh files to the path from Get2DModelFile and then exports the
        /// area's infiltration and wall sidecar files. The IMesh must be a TriangleNet.Mesh for the
        /// cast to succeed. Any error text from the sidecar export is not shown to the caller.
        /// </summary>
        public static bool SaveInputFile(IMesh mesh, TwoDModelInfo p2DModelInfo, TwoDAreaInfo p2DArea)
        {
            string folder = AssetService.GetInstance().Get2DModelFile(p2DModelInfo.Name, true);
            TriangleNet.IO.TriangleWriter writer = new TriangleNet.IO.TriangleWriter();
            writer.Write((TriangleNet.Mesh)mesh, folder);

            string sErrMsg = "";
            return ExportAreaSidecarFiles(p2DArea, folder, ref sErrMsg);
        }

        /// <summary>
        /// Exports the infiltration and wall data next to the model file. Both exports run even
        /// when the first one fails, and they share sErrMsg. It returns false for a null area or if
        /// either export fails.
        /// </summary>
        public static bool ExportAreaSidecarFiles(TwoDAreaInfo p2DArea, string sModelFile, ref string sErrMsg)
        {
            if (p2DArea == null)
            {
                sErrMsg = "2D area data is empty.";
                return false;
            }

            bool bInfiltration = p2DArea.ExportInfiltrationData(sModelFile, ref sErrMsg);
            bool bWall = p2DArea.ExportWallData(sModelFile, ref sErrMsg);
            if (!bInfiltration || !bWall)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convenience overload that reads the cell's output time series for the active scenario.
        /// </summary>
        public static bool Read2DOutputTSData(long nMeshIndex, double rElevation, ref double rMaxDepth, 
            ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            return Read2DOutputTSData(pAssetReginfo.ActiveScenario, nMeshIndex, rElevation, ref rMaxDepth, 
                ref pOutput, ref sErrMessage, nFlowPrecision, nOutputPrecision);
        }

        /// <summary>
        /// The output folder is the scenario's model output path with "2D" appended; reading and
        /// parsing are left to ModelService.
        /// </summary>
        public static bool Read2DOutputTSData(string sScenario, long nMeshIndex, double rElevation, ref double rMaxDepth,
            ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string sPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true) + "2D";
            return ModelService.GetInstance().Read2DOutputTSData(sPath, nMeshIndex, rElevation, ref rMaxDepth,
                ref pOutput, ref sErrMessage, nFlowPrecision, nOutputPrecision);
        }

        /// <summary>
        /// Loads one time step of 2D output and rewrites the mesh layer with those results, then
        /// applies the depth colour ramp and flow-direction symbology. It requires the result count
        /// to equal the number of mesh records, because results are matched to cells by index. A
        /// missing TwoDSetting is replaced with defaults on the registry object.
        /// </summary>
        public static async Task<bool> Update2DMap(long nTimeStep, bool bDisplayMaxDepth, TwoDAreaInfo p2DAreaInfo, string sTime)
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            if (pAssetReginfo.TwoDSetting == null) pAssetReginfo.TwoDSetting = new TwoDSetting();

            if (p2DAreaInfo == null || p2DAreaInfo.Meshes == null || p2DAreaInfo.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D Mesh is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", 
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return false;
            }

            int nMeshCount = p2DAreaInfo.Meshes.Count;
            string sErrMessage = "";
            string sPath = AssetService.GetInstance().GetModelOutputPath(pAssetReginfo.ActiveScenario, "",
                true) + "2D";
            // Read2DOutputBinary fills pModelInfo.MeshResults for the requested step; its error
            // text is shown as is.
            if (!pModelInfo.Read2DOutputBinary(sPath, nTimeStep, true, ref sErrMessage))
            {
                ServiceModule.ShowMsg(sErrMessage,
                    Core.Common.MessageCategory.MsgError);
                return false;
            }

            MeshResult[] pMeshResults = pModelInfo.MeshResults;
            if (pMeshResults == null) return false;
            // A mismatch in count would pair results with the wrong cells, so the map is not
            // updated at all.
            if (nMeshCount != pMeshResults.Length)
            {
                ServiceModule.ShowMsg("Inconsistance of 2D meshes and 2D output results.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return false;
            }

            // The area's MaxDepth is set to the largest MD among all cells at this step, including
            // cells that will be blanked below.
            if (pMeshResults.Length != 0) { p2DAreaInfo.MaxDepth = pMeshResults.Max(p => p.MD); }
            double rMinDepth = -1;
            // Tiny depths are blanked only when BlankTinyDepth is on; otherwise -1 keeps every
            // cell.
            if (pAssetReginfo.TwoDSetting.BlankTinyDepth) rMinDepth = pAssetReginfo.TwoDSetting.MinDepth;
            if (!await CreateMeshAsync(p2DAreaInfo.Meshes, pMeshResults, 
                bDisplayMaxDepth, rMinDepth, true, sTime))
            {
                ServiceModule.ShowMsg("Could not create mesh layer.", 
                    Core.Common.MessageCategory.MsgError);
                return false;
            }

            // The colour ramp tops out at the area's MaxDepth when it is positive, for example
            // 2.4, and at 15 when it is 0 or null.
            double rMaxDepth = 15;
            if (p2DAreaInfo.MaxDepth != null && p2DAreaInfo.MaxDepth > 0)
            {
                rMaxDepth = (double)p2DAreaInfo.MaxDepth;
            }
            // The mapping calls are not awaited, so the method returns true before the renderers
            // have finished applying.
            TwoDMapping.Apply2DColorMapAsync(bDisplayMaxDepth, rMaxDepth,
                pAssetReginfo.TwoDSetting.MinDepth, pAssetReginfo.TwoDSetting.ShowUnclassed);
            TwoDMapping.Apply2DFlowDirectionMapAsync(pAssetReginfo.TwoDSetting.MinVelocity, 
                pAssetReginfo.TwoDSetting.ShowFlowDirection);
            return true;
        }

        /// <summary>
        /// Writes every reported time step into the mesh layer, one set of rows per step, each
        /// stamped with its SWMM time. It then colours the layer by the largest depth found over
        /// all steps. Only step 0 clears the feature class, so the layer holds cells from every
        /// step. Any read failure or count mismatch stops the export partway and returns false.
        /// </summary>
        public static async Task<bool> Export2DResults(TwoDAreaInfo p2DAreaInfo)
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            if (pAssetReginfo.TwoDSetting == null) pAssetReginfo.TwoDSetting = new TwoDSetting();

            if (p2DAreaInfo == null || p2DAreaInfo.Meshes == null || p2DAreaInfo.Meshes.Count < 1)
            {
                ServiceModule.ShowMsg("2D Mesh is empty.", Core.Common.MessageCategory.MsgError);
                return false;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.",
                    CyneTra.Core.Common.MessageCategory.MsgError);
                return false;
            }

            int nMeshCount = p2DAreaInfo.Meshes.Count;
            long nReportStep = 3600;
            double rStartTime = 0;
            double rStepDays = 0;
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            long nPeriods = 0;
            string sTimeErrMessage = "";
            // Start time, report step in seconds and period count come from the scenario's SWMM
            // output; the default of 3600 is overwritten by this call.
            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime, ref nReportStep, ref nPeriods, ref sTimeErrMessage, true))
            {
                ServiceModule.ShowMsg(sTimeErrMessage, Core.Common.MessageCategory.MsgError);
                return false;
            }

            double rMaxDepth = 15;
            double rOverallMaxDepth = 0;
            for (long nTimeStep = 0; nTimeStep < nPeriods; nTimeStep++)
            {
                // The report step is converted from seconds to days. For example, 3600 s gives
                // about 0.0417 days, so step 5 falls 0.2083 days after the start.
                rStepDays = nReportStep / 86400.0;
                double rTime = rStartTime + rStepDays * nTimeStep;
                string sTime = SWMMModelInfo.GetSWMMTime(rTime);
                string sErrMessage = "";
                string sPath = AssetService.GetInstance().GetModelOutputPath(pAssetReginfo.ActiveScenario, "", true) + "2D";
                if (!pModelInfo.Read2DOutputBinary(sPath, nTimeStep, true, ref sErrMessage))
                {
                    ServiceModule.ShowMsg(sErrMessage,
                        Core.Common.MessageCategory.MsgError);
                    return false;
                }

                MeshResult[] pMeshResults = pModelInfo.MeshResults;
                if (pMeshResults == null || nMeshCount != pMeshResults.Length)
                {
                    ServiceModule.ShowMsg("Inconsistance of 2D meshes and 2D output results.",
                        CyneTra.Core.Common.MessageCategory.MsgError);
                    return false;
                }

                if (pMeshResults.Length != 0)
                {
                    p2DAreaInfo.MaxDepth = pMeshResults.Max(p => p.MD);
                }
                double rMinDepth = -1;
                if (pAssetReginfo.TwoDSetting.BlankTinyDepth) rMinDepth = pAssetReginfo.TwoDSetting.MinDepth;
                // Depth filtering always uses D here, because bDisplayMaxDepth is false; only the
                // first step resets the layer.
                if (!await CreateMeshAsync(p2DAreaInfo.Meshes, pMeshResults, false, rMinDepth, nTimeStep == 0, sTime))
                {
                    ServiceModule.ShowMsg("Could not create mesh layer.",
                        Core.Common.MessageCategory.MsgError);
                    return false;
                }

                if (p2DAreaInfo.MaxDepth != null && p2DAreaInfo.MaxDepth > 0)
                {
                    // rMaxDepth keeps its last positive value when a step's maximum is 0. For
                    // example, maxima of 0.8, 1.5 and 0 leave it at 1.5, and if every step is 0 it
                    // stays at its starting value of 15.
                    rMaxDepth = (double)p2DAreaInfo.MaxDepth;
                }
                if (rMaxDepth > rOverallMaxDepth) rOverallMaxDepth = rMaxDepth;
            }

            // When nPeriods is 0 the loop never runs, and this line sets the ramp maximum to the
            // starting value of 15.
            if (rMaxDepth > rOverallMaxDepth) rOverallMaxDepth = rMaxDepth;
            TwoDMapping.Apply2DColorMapAsync(false, rOverallMaxDepth,
                pAssetReginfo.TwoDSetting.MinDepth, pAssetReginfo.TwoDSetting.ShowUnclassed);
            TwoDMapping.Apply2DFlowDirectionMapAsync(pAssetReginfo.TwoDSetting.MinVelocity,
                pAssetReginfo.TwoDSetting.ShowFlowDirection);
            return true;
        }

        /// <summary>
        /// Builds an RBush spatial index over the area's mesh records, each wrapped in a
        /// SpatialPolygon together with its list index. BulkLoad inserts them in one pass. It
        /// returns null when there are no meshes.
        /// </summary>
        public static RBush<SpatialPolygon> GetMeshRTree(TwoDAreaInfo p2DAreaInfo)
        {
            if (p2DAreaInfo == null || p2DAreaInfo.Meshes == null || p2DAreaInfo.Meshes.Count < 1) return null;

            RBush<SpatialPolygon> tree = new RBush<SpatialPolygon>();
            List<SpatialPolygon> polygons = new List<SpatialPolygon>();

            long nMeshCount = p2DAreaInfo.Meshes.Count;
            for (int i = 0; i < nMeshCount; i++)
            {
                polygons.Add(new SpatialPolygon(i, p2DAreaInfo.Meshes[i]));
            }

            tree.BulkLoad(polygons);
            return tree;
        }

        /// <summary>
        /// Assigns mesh IDs to MeshObjects by finding, in an R-tree of the first area's meshes, the
        /// mesh polygon that contains each object's central point. Each object's ID is set to -1
        /// first and stays -1 when its centre is NaN or infinite, no polygon contains it, or the
        /// polygon's AssetId does not parse as a long. Once the tree is built, the method returns
        /// true whether or not every object matched.
        /// </summary>
        public static bool PopulateMeshIDs(List<MeshObject> pMeshList, string s2DModel)
        {
            if (pMeshList == null || pMeshList.Count < 1 || string.IsNullOrWhiteSpace(s2DModel)) return false;

            var p2DModel = AssetService.GetInstance().Get2DModelInfo(s2DModel);
            if (p2DModel == null || p2DModel.TwoDAreas == null || p2DModel.TwoDAreas.Count < 1) return false;

            var p2DAreaInfo = p2DModel.TwoDAreas[0];
            if (p2DAreaInfo == null) return false;

            var pTree = GetMeshRTree(p2DAreaInfo);
            if (pTree == null) return false;

            bool bAllMatched = true;
            foreach (var pMesh in pMeshList)
            {
                if (pMesh == null)
                {
                    bAllMatched = false;
                    continue;
                }
                pMesh.ID = -1;
                if (double.IsNaN(pMesh.CentralX) || double.IsInfinity(pMesh.CentralX) || double.IsNaN(pMesh.CentralY) || double.IsInfinity(pMesh.CentralY))
                { bAllMatched = false; continue; }

                // RTreeUtl.FindContainingPolygon narrows the search with the tree's bounding
                // boxes, so only nearby meshes are tested for containment.
                var pRtreePolygon = RTreeUtl.FindContainingPolygon(pTree, pMesh.CentralX, pMesh.CentralY);
                if (pRtreePolygon == null || !long.TryParse(pRtreePolygon.OriginalPolygon.AssetId, out long nMeshID))
                { bAllMatched = false; continue; }
                pMesh.ID = nMeshID;
            }
            return true;
        }


        /// <summary>
        /// Selects the mesh cells whose IDs are in the specified list, applying the specified selection combination method.
        /// </summary>
        /// <param name="pAssetIDList"></param>
        /// <param name="nComMethod"></param>
        /// <returns></returns>
        public static async Task<bool> AddMeshListSelection(List<string> pAssetIDList, SelectionCombinationMethod nComMethod = SelectionCombinationMethod.New)
        {
            if (pAssetIDList == null || pAssetIDList.Count < 1) return false;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            string sIDField = "MeshID";
            if (string.IsNullOrEmpty(sIDField)) return false;

            var pLayer = TwoDModelUtl.GetMeshLayer();
            if (pLayer == null) return false;

            // Reads the mesh layer's AssetID and ObjectID pairs keyed on the MeshID field; an
            // empty result means nothing can be matched.
            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return false;

            // The join matches by exact string equality between the layer's AssetID and the
            // requested IDs. A requested ID listed twice yields its ObjectID twice, and IDs
            // missing from the layer simply drop out.
            var pObjectIDList = pAssetSelection
                .Join(pAssetIDList, 
                      up => up.AssetID, 
                      id => id, 
                      (up, id) => up)
                .Select(p => p.ObjectID)
                .ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return false;

            // The matched object IDs are selected using nComMethod; the default New replaces the
            // current selection.
            await LayerWrapper.Select(pLayer, pObjectIDList, nComMethod);

            return true;
        }
    }
}
