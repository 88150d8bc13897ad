/*
 * Moves 2D model features between ArcGIS Pro feature layers and the first 2D area of m_pModelInfo
 * (TwoDAreas[0]), and backs the form's point source, boundary line and linear structure grids. The
 * three Get*ListAsync readers turn layer rows into PointSource, WallLine or BoundaryLine objects.
 * They use the layer selection when asked and can fall back to the whole layer. The import
 * handlers check the layer settings, resolve field indexes, call a reader, merge the result by ID
 * into the area's lists and rebind the grid. The point source handlers add a feature at a clicked
 * map location, or remove grid rows and, when RemoveGIS is set, the matching features through the
 * Delete*Async helpers. ConvertEsriExplodedCacheToXyz is a static file-copy helper that touches no
 * form state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.AssetModule;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using ArcGIS.Core.Data;
using CyneTra.Application;

namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Reads point features into PointSource objects. nIDField and nTSField are field indexes
        /// from LayerWrapper.FindFieldAsync, and a negative index means the field is not used.
        /// sQuery is passed to LayerWrapper.Search as the filter. Rows whose ID is empty are left
        /// out, so the list can be shorter than the cursor. An empty list is returned when no
        /// cursor is obtained.
        /// </summary>
        private async Task<List<PointSource>> GetPointSourceListAsync(FeatureLayer assetlayer, int nIDField, int nTSField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<PointSource> pList = new List<PointSource>();

            // Cursor and feature access runs inside QueuedTask.Run, the ArcGIS Pro worker thread
            // that geodatabase and layer calls must use. The list is filled there and read only
            // after the await completes.
            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                // With bForceSelection, a non-empty selection wins and only the selected rows are
                // searched. An empty or null selection leaves the cursor null, so the next step
                // decides whether to fall back.
                if (bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery, "");
                    }
                }

                // Falls back to the whole layer unless bSelectionOnly is set. For example,
                // bForceSelection=true with nothing selected reads every row, but adding
                // bSelectionOnly=true yields an empty list instead.
                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery, "");
                }

                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pAssetCursor.Current;
                    string sID = "";
                    if (nIDField > -1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    // The ID is the key used to merge features into the 2D area, so a row without
                    // one cannot be matched and is dropped.
                    if (string.IsNullOrEmpty(sID)) continue;

                    // The layer is expected to hold points. The direct cast throws for other
                    // geometry, and that ends the read on the worker thread.
                    MapPoint pPt = (MapPoint)pFeature.GetShape();

                    string sTS = "";
                    // A missing time series field leaves Timeseries as an empty string rather than
                    // null.
                    if (nTSField >= 0)sTS= StringHandling.DBObj2Str(pFeature[nTSField]);

                    pList.Add(new PointSource { ID = sID, Timeseries = sTS, X = pPt.X, Y = pPt.Y });

                }
            });


            return pList;
        }
        /// <summary>
        /// Same selection and fallback rules as GetPointSourceListAsync, but for line features.
        /// Crest level and porousness default to 0 when their field index is negative. The polyline
        /// shape is handed to AquaViewWallGeometryReader.BuildPolylineParts to fill Parts, and the
        /// 'as' cast passes null when the shape is not a polyline.
        /// </summary>
        private async Task<List<WallLine>> GetWallLineListAsync(FeatureLayer assetlayer, int nIDField, int nLevelField, int nPorousnessField ,string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<WallLine> pList = new List<WallLine>();

            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery, "");
                    }
                }

                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery, "");
                }

                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pAssetCursor.Current;
                    string sID = "";
                    if (nIDField > -1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    double rLevel = 0;
                    // DBObj2Dbl converts the raw field value, so a level stored as text or a
                    // number both end up as a double.
                    if(nLevelField >=0)rLevel = StringHandling.DBObj2Dbl(pFeature[nLevelField]);

                    double rPorousness = 0;
                    if (nPorousnessField >= 0) rPorousness = StringHandling.DBObj2Dbl(pFeature[nPorousnessField]);

                    pList.Add(new WallLine { 
                        ID = sID,
                        CrestLevel = rLevel,
                        Porousness =rPorousness,
                        Parts = AquaViewWallGeometryReader.BuildPolylineParts(pFeature.GetShape() as ArcGIS.Core.Geometry.Polyline)
                    });

                }
            });


            return pList;
        }
        /// <summary>
        /// Same selection and fallback rules as the other readers, but only attributes are copied:
        /// no geometry is read for boundary lines. Level defaults to 0, and time series and rating
        /// curve default to empty strings when their field index is negative.
        /// </summary>
        private async Task<List<BoundaryLine>> GetBoundaryLineListAsync(FeatureLayer assetlayer, int nIDField, int nLevelField, int nTSField, int nRCField,string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<BoundaryLine> pList = new List<BoundaryLine>();

            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery, "");
                    }
                }

                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery, "");
                }

                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pAssetCursor.Current;
                    string sID = "";
                    if (nIDField > -1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    if (string.IsNullOrEmpty(sID)) continue;
                    string sTS = "";
                    if (nTSField >= 0) sTS = StringHandling.DBObj2Str(pFeature[nTSField]);
                    string sRC = "";
                    if (nRCField >= 0) sRC = StringHandling.DBObj2Str(pFeature[nRCField]);
                    double rLevel = 0;
                    if (nLevelField >= 0) rLevel = StringHandling.DBObj2Dbl(pFeature[nLevelField]);

                    pList.Add(new BoundaryLine
                    {
                        ID = sID,
                        Level = rLevel,
                        Timeseries = sTS,
                        RatingCurve = sRC
                    });
                }
            });


            return pList;
        }
        #region point sources
        /// <summary>
        /// Opens the shared bulk editing dialog on the point source grid view. When Init rejects
        /// the view, no dialog is shown.
        /// </summary>
        private void btnSourcePointBulkEditing_Click(object sender, EventArgs e)
        {
            CyneTra.AssetModule.Utl.frmBulkEditing frm = new CyneTra.AssetModule.Utl.frmBulkEditing();
            if (!frm.Init(gridViewPointSource)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Lets the user click the map to add one point source to the point source layer and to
        /// TwoDAreas[0]. Each check shows a warning and stops before any map interaction starts.
        /// </summary>
        private async void btnCreatePointSource_Click(object sender, EventArgs e) 
        {

            if (m_pModelInfo.PointSourceLayer == null || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a point source layer.", MessageCategory.Warning, null);
                return;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a point source ID field.", MessageCategory.Warning, null);
                return ;
            }
            // Only the first 2D area is edited, and it must already have a Points list.
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning, null);
                return ;
            }
            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
            if (p2DArea == null) return;

            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".", MessageCategory.Warning, null);
                return ;
            }
            // FindFieldAsync returns a negative index when the configured ID field is not in the
            // layer.
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.PointSourceLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate point source ID field.", MessageCategory.Warning, null);
                return ;
            }

            try
            {
                // Any live selection already running is cancelled before a new click location is
                // requested.
                AssetModule.AssetModule.CancelLiveSelect();

                ServiceModule.ShowMsg("Please click on the map to create a point source.", MessageCategory.Warning, null);
                object pLoc = AssetModule.AssetModule.GetLiveSelectLocation(this);
                // A null location or a non-point result ends the handler without a message, so the
                // user's cancel is silent.
                if (pLoc == null)
                {
                    return;
                }
                if (!(pLoc is MapPoint)) return;

                MapPoint p = (MapPoint)pLoc;

                // The new ID comes from the area itself, and the same string is written to the GIS
                // feature and to the in-memory PointSource so the two can be matched later.
                string sID = p2DArea.GetNextPointSourceID();
                bool bSucc = await AssetModule.GISTools.AddFeatureAsync(assetlayer, AssetModule.GISTools.DisableZAware(p), true, nIDField, sID);
                // The in-memory entry is added only after the GIS feature is added successfully. A
                // failed add leaves the area and the grid unchanged.
                if (!bSucc) return ;
                if (p2DArea.PointSources == null) p2DArea.PointSources = new List<PointSource>();
                // Only ID and coordinates are set here, so Timeseries starts unset for a point
                // created by clicking.
                p2DArea.PointSources.Add(new PointSource { ID = sID, X = p.X, Y = p.Y });

                // The grid is refreshed rather than rebound, so it must already be bound to this
                // same PointSources list for the new row to show.
                gridViewPointSource.RefreshData();
                m_bDirty = true;
            }
            catch (Exception ex)
            {
                // Errors from the map click or the feature add are shown as a warning and not
                // rethrown, because an async void handler has no caller to catch them.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
            }
        }

        /// <summary>
        /// Deletes features from the point source layer after checking the layer and ID field
        /// settings, and returns false with a warning when a check fails. A non-empty sID limits
        /// the delete to that ID. With an empty sID no where clause is built, and the call goes out
        /// with an empty filter.
        /// </summary>
        private async Task<bool> DeletePointSourcesAsync(string sID = "")
        {
            if (m_pModelInfo == null) return false;
            if (m_pModelInfo.PointSourceLayer == null || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer))
            {
                ServiceModule.ShowMsg("The point source layer is empty.", MessageCategory.Warning, null);
                return false;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField))
            {
                ServiceModule.ShowMsg("The point source ID field is empty.", MessageCategory.Warning, null);
                return false;
            }
            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".", MessageCategory.Warning, null);
                return false;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.PointSourceLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate point source ID field.", MessageCategory.Warning, null);
                return false;
            }

            string sWhereClause = "";
            // Single quotes in the ID are doubled inside the SQL literal, so ID A'1 gives
            // IDField='A''1'.
            if (!string.IsNullOrEmpty(sID))sWhereClause = m_pModelInfo.PointSourceLayer.IDField + "='" + sID.Replace("'", "''") + "'" ;
            return await AssetModule.GISTools.DeleteAllFeatureAsync(assetlayer, true, sWhereClause);
        }
        /// <summary>
        /// Same steps as DeletePointSourcesAsync, applied to the boundary line layer settings and
        /// its ID field.
        /// </summary>
        private async Task<bool> DeleteBoundaryLinesAsync(string sID = "")
        {
            if (m_pModelInfo == null) return false;
            if (m_pModelInfo.BoundaryLineLayer == null || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("The point Boundary Line layer is empty.", MessageCategory.Warning, null);
                return false;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("The Boundary ID field is empty.", MessageCategory.Warning, null);
                return false;
            }
            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate Boundary Line layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".", MessageCategory.Warning, null);
                return false;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.BoundaryLineLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate Boundary ID field.", MessageCategory.Warning, null);
                return false;
            }

            string sWhereClause = "";
            if (!string.IsNullOrEmpty(sID)) sWhereClause = m_pModelInfo.BoundaryLineLayer.IDField + "='" + sID.Replace("'", "''") + "'";
            return await AssetModule.GISTools.DeleteAllFeatureAsync(assetlayer, true, sWhereClause);
        }
        /// <summary>
        /// Same steps as DeletePointSourcesAsync, applied to the linear structure (wall) layer
        /// settings and its ID field.
        /// </summary>
        private async Task<bool> DeleteWallLinesAsync(string sID = "")
        {
            if (m_pModelInfo == null) return false;
            if (m_pModelInfo.WallLayer == null || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer))
            {
                ServiceModule.ShowMsg("The linear structure layer is empty.", MessageCategory.Warning, null);
                return false;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField))
            {
                ServiceModule.ShowMsg("The structure ID field is empty.", MessageCategory.Warning, null);
                return false;
            }
            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate linear structure layer " + m_pModelInfo.WallLayer.Layer + ".", MessageCategory.Warning, null);
                return false;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.WallLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate structure ID field.", MessageCategory.Warning, null);
                return false;
            }

            string sWhereClause = "";
            if (!string.IsNullOrEmpty(sID)) sWhereClause = m_pModelInfo.WallLayer.IDField + "='" + sID.Replace("'", "''") + "'";
            return await AssetModule.GISTools.DeleteAllFeatureAsync(assetlayer, true, sWhereClause);
        }
        /// <summary>
        /// Removes the focused point source from the grid and, when the layer is set to remove GIS
        /// data, deletes the feature with the same ID.
        /// </summary>
        private void btnDeleteSourcePoint_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (gridViewPointSource.GetFocusedRow() == null) return;

            PointSource pSource = gridViewPointSource.GetFocusedRow() as PointSource;
            if (pSource == null) return;
            string sID = pSource.ID;
            // GIS removal needs RemoveGIS and a layer name. When either is missing, the row is
            // removed from the grid without any confirmation.
            bool bDeleteGIS = (m_pModelInfo.PointSourceLayer != null && m_pModelInfo.PointSourceLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer));
            if(bDeleteGIS)
            {
                DialogResult dlgRet1;
                dlgRet1 = MessageBox.Show("Are you sure you want to delete the selected point source and its associated GIS feature?", "2D Modeling", MessageBoxButtons.YesNoCancel);
                // No and Cancel both abort, so nothing is removed unless the user answers Yes.
                if (dlgRet1 != System.Windows.Forms.DialogResult.Yes) return;
            }
            List<PointSource> pList = gridViewPointSource.DataSource as List<PointSource>;
            // The row is removed from the grid's own data source list. If that source is not a
            // List<PointSource>, the row stays but the form is still marked dirty.
            if (pList != null)
            {
                pList.Remove(pSource);
                gridViewPointSource.RefreshData();
            }
            if (bDeleteGIS && !string.IsNullOrEmpty(sID))
            {
                // The deletion is not awaited, so the handler marks the form dirty before the GIS
                // delete finishes and never sees its result.
                DeletePointSourcesAsync(sID);
            }

             
            m_bDirty = true;
        }

        /// <summary>
        /// Clears every point source from the grid and, when RemoveGIS is set, from the point
        /// source layer. Unlike the single delete, it always asks for confirmation, and the wording
        /// depends on whether GIS features go too.
        /// </summary>
        private void btnClearPointSource_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (gridViewPointSource.DataSource == null) return;

            List<PointSource> pList = gridViewPointSource.DataSource as List<PointSource>;
            // An unbound grid or an empty list returns before any prompt.
            if (pList == null || pList.Count < 1) return;
            bool bDeleteGIS = (m_pModelInfo.PointSourceLayer != null && m_pModelInfo.PointSourceLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer));

            DialogResult dlgRet1;
            if (bDeleteGIS)
                dlgRet1 = MessageBox.Show("Are you sure you want to clear the Point Source data and its associated GIS features?", "2D Modeling", MessageBoxButtons.YesNoCancel);
            else
                dlgRet1 = MessageBox.Show("Do you want to clear Point Source data?", "2D Modeling", MessageBoxButtons.YesNoCancel);
            if (dlgRet1 != System.Windows.Forms.DialogResult.Yes) return;
            pList.Clear();
            gridViewPointSource.RefreshData();
            if (bDeleteGIS)
            {
                // An empty ID means DeletePointSourcesAsync builds no where clause. Like the
                // single delete, the call is not awaited.
                DeletePointSourcesAsync("");
            }

            m_bDirty = true;
        }

        #endregion
        /// <summary>
        /// Imports boundary lines from the configured layer into TwoDAreas[0]. Selected features
        /// are used when there are any, otherwise the whole layer. Lines whose ID is already in the
        /// area are skipped, so imported values never replace existing ones.
        /// </summary>
        private async void btnImportBoundaryLine_Click(object sender, EventArgs e) 
        {
            if (m_pModelInfo.BoundaryLineLayer == null || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a Boundary Line layer.", MessageCategory.Warning, null);
                return;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a Boundary Line ID field.", MessageCategory.Warning, null);
                return;
            }
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning, null);
                return;
            }

            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate Boundary LineLayer layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".", MessageCategory.Warning, null);
                return;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.BoundaryLineLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate Boundary LineLayer ID field.", MessageCategory.Warning, null);
                return;
            }

            // Optional fields stay at -1 when not configured, and the reader then uses its
            // defaults: 0 for level and empty strings for the time series and rating curve.
            int nLevelField = -1;
            if (!string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.LevelField)) nLevelField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.BoundaryLineLayer.LevelField);
            int nTSField = -1;
            if (!string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.TSField)) nTSField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.BoundaryLineLayer.TSField);
            int nRCField = -1;
            if (!string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.RCField)) nRCField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.BoundaryLineLayer.RCField);

            // true, false prefers the current selection and falls back to every feature when
            // nothing is selected.
            List<BoundaryLine> pList = await GetBoundaryLineListAsync(assetlayer, nIDField, nLevelField, nTSField,nRCField, "", true, false);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("Boundary Line data is empty.", MessageCategory.Warning, null);
                return;
            }
            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
            if (p2DArea == null) return;
            if (p2DArea.BoundaryLines == null) p2DArea.BoundaryLines = new List<BoundaryLine>();
            // Existing lines are keyed by ID. An imported line is added only when its ID is new,
            // so importing the same layer twice changes nothing the second time.
            Dictionary<string, BoundaryLine> pDict = p2DArea.GetBoundaryLineDictionary();
            foreach (BoundaryLine pBL in pList)
            {
                if (string.IsNullOrEmpty(pBL.ID)) continue;
                if (pDict.ContainsKey(pBL.ID)) continue;
                pDict[pBL.ID] = pBL;
            }
            // The area's list is replaced with the merged dictionary values, so the grid must be
            // rebound to the new list rather than only refreshed.
            p2DArea.BoundaryLines = pDict.Values.ToList();
            gridBoundaryLine.DataSource = p2DArea.BoundaryLines;
            gridViewBoundaryLine.RefreshData();

        }

        /// <summary>
        /// Opens the bulk editing dialog on the boundary line grid view. A false Init result skips
        /// the dialog.
        /// </summary>
        private void btnBoundaryLineBulkEditing_Click(object sender, EventArgs e)
        {
            CyneTra.AssetModule.Utl.frmBulkEditing frm = new CyneTra.AssetModule.Utl.frmBulkEditing();
            if (!frm.Init(gridViewBoundaryLine)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Copies an exploded tile cache laid out as
        /// L&lt;level&gt;/R&lt;row&gt;/C&lt;column&gt;.png into a xyzRoot/z/x/y.png tree, taking x
        /// from the column and y from the row. For example, L10/R0100/C0200.png becomes
        /// 10/512/256.png. The level is decimal, the row and column hex. Folders and files whose
        /// names fail these patterns are skipped, and a tile already at the target path is
        /// overwritten.
        /// </summary>
        private static void ConvertEsriExplodedCacheToXyz(string esriAllLayersRoot, string xyzRoot)
        {
            // The output root and, later, each z/x folder are created on demand. CreateDirectory
            // does nothing when the folder already exists, so reruns into the same root work.
            Directory.CreateDirectory(xyzRoot);

            // match L00..L23 folders (L is decimal)
            var layerDirs = Directory.GetDirectories(esriAllLayersRoot, "L*");
            // The "L*" pattern can also return folders that merely start with L. The regex below
            // limits the loop to L followed only by decimal digits.
            foreach (var layerDir in layerDirs)
            {
                var layerName = Path.GetFileName(layerDir); // e.g. L00
                if (!Regex.IsMatch(layerName, @"^L[0-9]+$"))
                    continue;

                // A name too long for an int makes this parse throw OverflowException.
                // That ends the whole conversion and leaves the tiles copied so far in place.
                int zHexToDec = int.Parse(layerName.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture);

                // match R<hex> folders (R is HEX!)
                var rowDirs = Directory.GetDirectories(layerDir, "R*");
                // Rows are walked per level, and each row folder's files give the column values
                // for that row.
                foreach (var rowDir in rowDirs)
                {
                    var rowName = Path.GetFileName(rowDir); // e.g. R0100
                    if (!Regex.IsMatch(rowName, @"^R[0-9A-Fa-f]+$"))
                        continue;

                    // HexNumber treats the digits as a 32-bit pattern: more than eight digits
                    // overflows and throws, and eight digits with the top bit set, such as
                    // FFFFFFFF, parse to -1.
                    int yHexToDec = int.Parse(rowName.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                    // match C<hex>.png files inside that folder
                    var files = Directory.GetFiles(rowDir, "C*.png");

                    foreach (var file in files)
                    {
                        var fileNameNoExt = Path.GetFileNameWithoutExtension(file); // e.g. C0100
                        if (!Regex.IsMatch(fileNameNoExt, @"^C[0-9A-Fa-f]+$"))
                            continue;

                        // The column value from the file name becomes x and names the folder under
                        // the level.
                        int xHexToDec = int.Parse(fileNameNoExt.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                        // XYZ output:
                        // z / x / y.png
                        string zDec = zHexToDec.ToString(CultureInfo.InvariantCulture);
                        string xDec = xHexToDec.ToString(CultureInfo.InvariantCulture);
                        string yDec = yHexToDec.ToString(CultureInfo.InvariantCulture);

                        // The path is built as z, then x (column), then y (row) as the file name.
                        // For example, level 3, row 0A and column 1F give 3/31/10.png.
                        var outDir = Path.Combine(xyzRoot, zDec, xDec);
                        Directory.CreateDirectory(outDir);

                        var outFile = Path.Combine(outDir, yDec + ".png");
                        // Copying rather than moving leaves the source cache untouched.
                        File.Copy(file, outFile, true);
                    }
                }
            }
        }
        /// <summary>
        /// Imports linear structures from the wall layer into TwoDAreas[0], merging by ID like the
        /// boundary line import. Existing walls keep their values, and new IDs are appended from
        /// the selection, or from the whole layer when nothing is selected.
        /// </summary>
        private async void btnImportWallLines_Click(object sender, EventArgs e)
        {
            // The area is taken before the layer checks. A missing area stops here, ahead of the
            // layer and field checks.
            TwoDAreaInfo p2DArea = (m_pModelInfo.TwoDAreas != null && m_pModelInfo.TwoDAreas.Count > 0) ? m_pModelInfo.TwoDAreas[0] : null;
            if (p2DArea == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning, null);
                return;
            }
            if (m_pModelInfo.WallLayer == null || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a linear structure layer.", MessageCategory.Warning, null);
                return;
            }
            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a structure ID field.", MessageCategory.Warning, null);
                return;
            }
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning, null);
                return;
            }

            FeatureLayer assetlayer = AssetModule.LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not locate linear structure layer " + m_pModelInfo.WallLayer.Layer + ".", MessageCategory.Warning, null);
                return;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.WallLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate structure ID field.", MessageCategory.Warning, null);
                return;
            }
            int nLevelField = -1;
            // Crest level and porousness are optional. An unset field name leaves the index at -1,
            // and the reader then stores 0.
            if(!string.IsNullOrEmpty(m_pModelInfo.WallLayer.CrestLevelField)) nLevelField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.WallLayer.CrestLevelField);
            int nPorousnessField = -1;
            if (!string.IsNullOrEmpty(m_pModelInfo.WallLayer.PorousnessField)) nPorousnessField = await LayerWrapper.FindFieldAsync(assetlayer, m_pModelInfo.WallLayer.PorousnessField);

            // Each WallLine also gets Parts built from its polyline geometry, unlike boundary
            // lines, which carry attributes only.
            List<WallLine> pList = await GetWallLineListAsync(assetlayer, nIDField, nLevelField, nPorousnessField, "", true, false);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("linear structure data is empty.", MessageCategory.Warning, null);
                return;
            }
            if (p2DArea.WallLines == null) p2DArea.WallLines = new List<WallLine>();
            // Walls already in the area win over imported ones with the same ID.
            Dictionary<string, WallLine> pDict = p2DArea.GetWallLineDictionary();
            foreach (WallLine pBL in pList)
            {
                if (string.IsNullOrEmpty(pBL.ID)) continue;
                if (pDict.ContainsKey(pBL.ID)) continue;
                pDict[pBL.ID] = pBL;
            }
            // The rebuilt list replaces the area's list, so the grid's DataSource is set again
            // before the refresh.
            p2DArea.WallLines = pDict.Values.ToList();
            gridWalls.DataSource = p2DArea.WallLines;
            gridViewWalls.RefreshData();
        }

        /// <summary>
        /// Edits the focused wall in the structure properties dialog. The grid is refreshed only
        /// when the dialog reports m_bOK, so a cancelled dialog leaves the display unchanged.
        /// </summary>
        private void btnWallProperties_Click(object sender, EventArgs e)
        {
            if (gridViewWalls.GetFocusedRow() == null) return;

            WallLine wall = gridViewWalls.GetFocusedRow() as WallLine;
            if (wall == null) return;

            frmStructureProperties frm = new frmStructureProperties();
            if (!frm.Init(wall)) return;

            frm.ShowDialog(this);

            if (!frm.m_bOK) return;
            gridViewWalls.RefreshData();
        }
    }
}
