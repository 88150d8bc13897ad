/*
 * Reads point sources, wall lines and boundary lines from ArcGIS feature layers into the first 2D
 * area of the model shown by this form, lets the user place new point sources on the map, and
 * deletes the matching GIS features by ID. The three list readers share one pattern: on the ArcGIS
 * worker thread they search the layer's selection when asked, fall back to the whole layer, and
 * skip rows without an ID. The import handlers check the layer settings in m_pModelInfo, resolve
 * field indexes, call a reader, merge the result by ID into the area and rebind the grid. The
 * delete and clear handlers change the grid's list first and then, when RemoveGIS is set, remove
 * the features through the delete helpers. A static helper also copies a tile cache from
 * level/row/column folders into a z/x/y folder tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

using TelraTec.Model;
using System.Text.Json;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Catalog;
using Prism.Ioc;

using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using MaxRev.Gdal.Core;
using System.Text.RegularExpressions;
using System.Globalization;


namespace CyneTra.ModelModule
{
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Returns one PointSource per feature that has a non-empty ID, taking X and Y from the
        /// point geometry. The list is filled inside the queued task and returned only after that
        /// task finishes. It is empty when no cursor could be opened.
        /// </summary>
        async Task<List<PointSource>> GetPointSourceListAsync(FeatureLayer assetlayer, int nIDField, int nTSField, string sQuery = "", bool bForceSelection=false,bool bSelectionOnly=false)
        {
            List<PointSource> pList = new List<PointSource>();

            // ArcGIS Pro requires layer, selection and cursor access to run on its queued worker
            // thread, so the whole read happens inside QueuedTask.Run.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                // With bForceSelection, the current selection is searched only if it holds at
                // least one feature. An empty selection leaves the cursor null, so the whole layer
                // can be used instead.
                if(bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if(pSelection!=null && pSelection.GetCount()>0)
                    {
                        pAssetCursor = await AssetModule.LayerWrapper.Search(pSelection, sQuery);
                    }
                }

                // bSelectionOnly stops the fallback to the whole layer. With an empty selection
                // the method then returns an empty list rather than every feature.
                if(pAssetCursor==null && !bSelectionOnly)
                {
                    pAssetCursor = await AssetModule.LayerWrapper.Search(assetlayer, sQuery);
                }
                // No cursor means no features to read, and the caller gets the empty list created
                // above.
                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = pAssetCursor.Current as Feature;
                    string sID = "";
                    if(nIDField>-1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    // A negative nIDField, or a null or empty ID value, drops the feature. Every
                    // returned item therefore has an ID.
                    if (string.IsNullOrEmpty(sID)) continue;

                    // The shape is cast to MapPoint, and only its X and Y are kept.
                    MapPoint pPt = pFeature.GetShape() as MapPoint;

                    string sTS = "";
                    // Without a time-series field, Timeseries stays an empty string.
                    if(nTSField >= 0) sTS = StringHandling.DBObj2Str(pFeature[nTSField]);
                    pList.Add(new PointSource { ID = sID, Timeseries = sTS, X = pPt.X, Y = pPt.Y });
                }  
            });
            return pList;
        }

        /// <summary>
        /// Same selection and fallback rules as the point reader. Each WallLine gets its crest
        /// level and porousness from the given field indexes, and its parts from the polyline
        /// geometry.
        /// </summary>
        async Task<List<WallLine>> GetWallLineListAsync(FeatureLayer assetlayer, int nIDField, int nLevelField,int nPorousnessField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<WallLine> pList = new List<WallLine>();

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await AssetModule.LayerWrapper.Search(pSelection, sQuery);
                    }
                }

                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await AssetModule.LayerWrapper.Search(assetlayer, sQuery);
                }
                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = pAssetCursor.Current as Feature;
                    string sID = "";
                    if (nIDField > -1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    if (string.IsNullOrEmpty(sID)) continue;


                    double rLevel = 0;
                    // A negative field index leaves the level at 0. The porousness below follows
                    // the same rule.
                    if (nLevelField >= 0) rLevel = StringHandling.DBObj2Dbl(pFeature[nLevelField]);


                    double rPorousness = 0;
                    if (nPorousnessField >= 0) rPorousness = StringHandling.DBObj2Dbl(pFeature[nPorousnessField]);

                    // The feature shape is cast to Polyline and handed to BuildPolylineParts,
                    // which turns it into the stored Parts.
                    pList.Add(new WallLine
                    {
                        ID = sID,                        
                        CrestLevel = rLevel,
                        Porousness=rPorousness,
                        Parts = AquaViewWallGeometryReader.BuildPolylineParts(pFeature.GetShape() as Polyline)
                    });
                }
            });
            return pList;
        }


        /// <summary>
        /// Same selection and fallback rules as the other readers. Only attributes are read here:
        /// the ID, a level defaulting to 0, and a time-series name and rating-curve name defaulting
        /// to empty strings.
        /// </summary>
        async Task<List<BoundaryLine>> GetBoundaryLineListAsync(FeatureLayer assetlayer, int nIDField,int nLevelField, int nTSField,int nRCField,string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<BoundaryLine> pList = new List<BoundaryLine>();

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    ArcGIS.Core.Data.Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await AssetModule.LayerWrapper.Search(pSelection, sQuery);
                    }
                }

                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await AssetModule.LayerWrapper.Search(assetlayer, sQuery);
                }
                if (pAssetCursor == null) return;
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = pAssetCursor.Current as Feature;
                    string sID = "";
                    if (nIDField > -1) sID = StringHandling.DBObj2Str(pFeature[nIDField]);
                    if (string.IsNullOrEmpty(sID)) continue;


                    string sTS = "";
                    if (nTSField >= 0) sTS = StringHandling.DBObj2Str(pFeature[nTSField]);


                    string sRC = "";
                    if (nRCField >= 0) sRC = StringHandling.DBObj2Str(pFeature[nRCField]);


                    double rLevel = 0;
                    if (nLevelField >= 0) rLevel = StringHandling.DBObj2Dbl(pFeature[nLevelField]);



                    // BoundaryLine is built from field values alone; the feature geometry is not
                    // read into it.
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

        /// <summary>
        /// Init receives the point-source grid view. When Init returns false, no dialog is shown.
        /// Otherwise it opens modally with this form as owner.
        /// </summary>
        private void btnSourcePointBulkEditing_Click(object sender, EventArgs e)
        {
            frmBulkEditing pFrm = new frmBulkEditing();
            if (!pFrm.Init(gridViewPointSource)) return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Adds a point source from a map click. It first checks that the point-source layer and ID
        /// field are set and that the first 2D area has points. Then it writes a feature with a
        /// generated ID to the layer. The in-memory list and grid change only after that write
        /// succeeds.
        /// </summary>
        private async void btnCreatePointSource_Click(object sender, EventArgs e)
        {           
            if (m_pModelInfo.PointSourceLayer==null || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a point source layer.", MessageCategory.Warning);
                return;
            }

            if(string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a point source ID field.", MessageCategory.Warning);
                return;
            }

            // Only TwoDAreas[0] is used by this handler and by the import handlers below, so a
            // missing area or missing area points stop the action.
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }


            TwoDAreaInfo pAreaInfo = m_pModelInfo.TwoDAreas[0];
            if (pAreaInfo == null) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            // FindFieldAsync returns a negative index when the configured field name is not on the
            // layer.
            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate point source ID field.", MessageCategory.Warning);
                return;
            }


            try
            {
                // Any pending live selection is cancelled before a new location is requested.
                AssetModule.AssetModule.CancelLiveSelect();


                ServiceModule.ShowMsg("Please click on the map to create a point source.", MessageCategory.Warning);

                // The location comes back as an object. A null, such as when no point is picked,
                // or anything other than a MapPoint ends the handler without changes.
                object pLoc = AssetModule.AssetModule.GetLiveSelectLocation(this); 
                if (pLoc == null) return;

                if (!(pLoc is MapPoint)) return;

                MapPoint pPoint = (MapPoint)pLoc;

                // The ID comes from the area's own generator. The same string is written both to
                // the GIS feature and to the model entry, so the two can later be matched for
                // deletion.
                string sID = pAreaInfo.GetNextPointSourceID();
                // The Z-awareness of the point is disabled before the feature is added. If adding
                // fails, the model is left unchanged.
                if (!await GISTools.AddFeatureAsync(pLayer, GISTools.DisableZAware(pPoint), true, nIDField, sID)) return;



                // The area's list is created on first use. The grid refresh below assumes it is
                // bound to this list.
                if (pAreaInfo.PointSources == null) pAreaInfo.PointSources = new List<PointSource>();
                pAreaInfo.PointSources.Add(new PointSource { ID = sID, X = pPoint.X, Y = pPoint.Y });

                gridViewPointSource.RefreshData();

                // Marks the model as changed.
                m_bDirty = true;
            }
            catch(Exception ex)
            {
                // Errors from live selection or feature creation are shown as a warning, and the
                // handler ends.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }   

        }

        /// <summary>
        /// Deletes features from the configured point-source layer through DeleteAllFeatureAsync. A
        /// non-empty sID limits the delete to features whose ID field equals it. An empty sID
        /// passes an empty where clause, which is the form the clear button uses. Returns false,
        /// after a warning, when the layer or ID field is not set or cannot be found.
        /// </summary>
        private async Task<bool> DeletePointSourcesAsync(string sID = "")
        {
            if (m_pModelInfo==null) return false;
            if (m_pModelInfo.PointSourceLayer == null || string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer))
            {
                ServiceModule.ShowMsg("The point source layer is empty.", MessageCategory.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.IDField))
            {
                ServiceModule.ShowMsg("The point source ID field is empty.", MessageCategory.Warning);
                return false;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.PointSourceLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate point source layer " + m_pModelInfo.PointSourceLayer.Layer + ".", MessageCategory.Warning);
                return false;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.PointSourceLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate point source ID field.", MessageCategory.Warning);
                return false;
            }

            string sWhereClause = "";
            // Single quotes in the ID are doubled for the SQL literal. For example, the ID O'Neil
            // becomes the clause IDField='O''Neil', using the configured field name.
            if (!string.IsNullOrEmpty(sID)) sWhereClause = m_pModelInfo.PointSourceLayer.IDField + "='" + sID.Replace("'", "''") + "'";

            return await GISTools.DeleteAllFeatureAsync(pLayer, true, sWhereClause);
        }

        /// <summary>
        /// Same steps as the point-source delete, applied to the boundary-line layer settings.
        /// </summary>
        private async Task<bool> DeleteBoundaryLinesAsync(string sID = "")
        {
            if (m_pModelInfo == null) return false;
            if (m_pModelInfo.BoundaryLineLayer == null || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("The point Boundary Line layer is empty.", MessageCategory.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("The Boundary ID field is empty.", MessageCategory.Warning);
                return false;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate Boundary Line layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".", MessageCategory.Warning);
                return false;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.BoundaryLineLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate Boundary ID field.", MessageCategory.Warning);
                return false;
            }

            string sWhereClause = "";
            if (!string.IsNullOrEmpty(sID)) sWhereClause = m_pModelInfo.BoundaryLineLayer.IDField + "='" + sID.Replace("'", "''") + "'";

            return await GISTools.DeleteAllFeatureAsync(pLayer, true, sWhereClause);
        }


        /// <summary>
        /// Same steps as the point-source delete, applied to the wall layer settings.
        /// </summary>
        private async Task<bool> DeleteWallLinesAsync(string sID = "")
        {
            if (m_pModelInfo == null) return false;
            if (m_pModelInfo.WallLayer == null || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer))
            {
                ServiceModule.ShowMsg("The Wall Line layer is empty.", MessageCategory.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField))
            {
                ServiceModule.ShowMsg("The Wall ID field is empty.", MessageCategory.Warning);
                return false;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate Wall Line layer " + m_pModelInfo.WallLayer.Layer + ".", MessageCategory.Warning);
                return false;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, m_pModelInfo.WallLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate Wall ID field.", MessageCategory.Warning);
                return false;
            }

            string sWhereClause = "";
            if (!string.IsNullOrEmpty(sID)) sWhereClause = m_pModelInfo.WallLayer.IDField + "='" + sID.Replace("'", "''") + "'";

            return await GISTools.DeleteAllFeatureAsync(pLayer, true, sWhereClause);
        }


        /// <summary>
        /// Removes the focused point source from the grid's list. If RemoveGIS is set for a named
        /// layer, it first asks for confirmation and then also deletes the feature with the same
        /// ID. Without RemoveGIS, the row is removed without a prompt.
        /// </summary>
        private void btnDeleteSourcePoint_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            if(gridViewPointSource.GetFocusedRow() == null) return;

            PointSource pRow = gridViewPointSource.GetFocusedRow() as PointSource;
            if (pRow == null) return;

            string sID = pRow.ID;

            // GIS removal needs a layer config with RemoveGIS true and a non-empty layer name.
            // This same flag decides both whether to prompt and whether to delete features.
            bool bRemoveGIS = m_pModelInfo.PointSourceLayer != null && m_pModelInfo.PointSourceLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer);
            if (bRemoveGIS)
            {
                DialogResult result=MessageBox.Show("Are you sure you want to delete the selected point source and its associated GIS feature?", "2D Modeling",MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes) return;
            }

            // The row is removed from the list bound to the grid, found by object reference. If
            // the data source is not a List<PointSource>, nothing is removed, but the GIS delete
            // can still run.
            List<PointSource> pList = gridViewPointSource.DataSource as List<PointSource>;
            if (pList != null) 
            {
                pList.Remove(pRow);
                gridViewPointSource.RefreshData();
            }


            // The GIS delete runs only for a non-empty ID. An empty ID would mean deleting every
            // feature, which is what the clear button does.
            if (bRemoveGIS && !string.IsNullOrEmpty(sID))
            {
                DeletePointSourcesAsync(sID);
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Empties the point-source list bound to the grid after a confirmation. The wording of the
        /// prompt depends on whether GIS features will also be removed. Nothing happens when the
        /// list is missing or already empty.
        /// </summary>
        private void btnClearPointSource_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;

            if (gridViewPointSource.DataSource == null) return;

            List<PointSource> pList = gridViewPointSource.DataSource as List<PointSource>;
            if (pList == null || pList.Count < 1) return;

            bool bRemoveGIS = m_pModelInfo.PointSourceLayer != null && m_pModelInfo.PointSourceLayer.RemoveGIS && !string.IsNullOrEmpty(m_pModelInfo.PointSourceLayer.Layer);
            if (bRemoveGIS)
            {
                DialogResult result = MessageBox.Show("Are you sure you want to clear the Point Source data and its associated GIS features?", "2D Modeling", MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes) return;
            }
            else
            {
                DialogResult result = MessageBox.Show("Do you want to clear Point Source data?", "2D Modeling", MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes) return;
            }

            // The list is cleared in place, so any other reference to the same list object sees it
            // empty.
            pList.Clear();
            gridViewPointSource.RefreshData();

            if (bRemoveGIS)
            {
                // An empty ID gives an empty where clause, so the delete covers the whole
                // point-source layer, not only the IDs that were in the grid.
                DeletePointSourcesAsync("");
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Imports boundary lines from the configured layer into the first 2D area. It uses the
        /// layer's selection when that selection is not empty, otherwise every feature. Lines whose
        /// ID already exists in the area are skipped, so earlier values are kept.
        /// </summary>
        private async void btnImportBoundaryLine_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.BoundaryLineLayer == null || string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a Boundary Line layer.", MessageCategory.Warning);
                return;
            }

            if(string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a Boundary Line ID field.", MessageCategory.Warning);
                return;
            }

            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }

            ArcGIS.Desktop.Mapping.FeatureLayer layer = LayerWrapper.GetFeatureLayer(m_pModelInfo.BoundaryLineLayer.Layer);
            if (layer == null)
            {
                ServiceModule.ShowMsg("Could locate Boundary LineLayer layer " + m_pModelInfo.BoundaryLineLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.BoundaryLineLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate Boundary LineLayer ID field.", MessageCategory.Warning);
                return;
            }

            // Optional fields stay at -1 when not configured. A configured name that is not found
            // also gives a negative index. In both cases the reader uses its default value.
            int nLevelField = -1;
            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.LevelField) == false) nLevelField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.BoundaryLineLayer.LevelField);

            int nTSField = -1;
            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.TSField) == false) nTSField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.BoundaryLineLayer.TSField);

            int nRCField = -1;
            if (string.IsNullOrEmpty(m_pModelInfo.BoundaryLineLayer.RCField) == false) nRCField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.BoundaryLineLayer.RCField);


            // The arguments true and false mean: prefer the selection, but fall back to the whole
            // layer when the selection is empty.
            List<BoundaryLine> pList = await GetBoundaryLineListAsync(layer, nIDField, nLevelField,nTSField,nRCField, "", true, false);
            if(pList==null || pList.Count<1)
            {
                ServiceModule.ShowMsg("Boundary Line data is empty.", MessageCategory.Warning);
                return;
            }

            TwoDAreaInfo p2DArea = m_pModelInfo.TwoDAreas[0];
            if (p2DArea == null) return;

            if (p2DArea.BoundaryLines == null) p2DArea.BoundaryLines = new List<BoundaryLine>();

            // The merge keys on ID. An ID already in the dictionary, including a duplicate inside
            // the imported list, keeps its first entry. For example, with existing B1 and imported
            // B1 and B2, only B2 is added.
            Dictionary<string, BoundaryLine> pDict = p2DArea.GetBoundaryLineDictionary();
            
            foreach (BoundaryLine pLine in pList)
            {
                if (string.IsNullOrEmpty(pLine.ID)) continue;
                if(pDict.ContainsKey(pLine.ID)) continue;

                pDict[pLine.ID] = pLine;
            }
            // The area's list is replaced with a new list of the dictionary values. For this
            // reason the grid must be rebound to it, not just refreshed.
            p2DArea.BoundaryLines = pDict.Values.ToList();

            gridBoundaryLine.DataSource = p2DArea.BoundaryLines;
            gridViewBoundaryLine.RefreshData();
        }

        /// <summary>
        /// Same as the point-source bulk edit, for the boundary-line grid view.
        /// </summary>
        private void btnBoundaryLineBulkEditing_Click(object sender, EventArgs e)
        {
            frmBulkEditing pFrm = new frmBulkEditing();
            if (!pFrm.Init(gridViewBoundaryLine)) return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Converts an exploded tile cache laid out as
        /// L&lt;level&gt;/R&lt;row&gt;/C&lt;col&gt;.png, with the level in decimal and row and
        /// column in hex, into a z/x/y
        /// layout where each tile becomes xyzRoot/z/x/y.png. For example, L02/R0005/C0020.png
        /// becomes 2/32/5.png, because hex 20 is 32.
        /// </summary>
        private static void ConvertEsriExplodedCacheToXyz(string esriAllLayersRoot, string xyzRoot)
        {
            // Creates the target root if needed. There is no exception handling, so an IO error,
            // or a row or column name whose hex value does not fit in an int, stops the
            // conversion. Tiles already copied stay in place.
            Directory.CreateDirectory(xyzRoot);

            // L??  (decimal)  z
            foreach (string levelDir in Directory.GetDirectories(esriAllLayersRoot, "L*"))
            {
                string lvlName = Path.GetFileName(levelDir);               // e.g. "L02"
                // The "L*" glob also matches names such as "Layers". The regex keeps only L
                // followed by decimal digits, so the parse below never sees other characters.
                if (!Regex.IsMatch(lvlName, "^L[0-9]+$")) continue;

                // Level names are decimal, so "L10" is zoom 10.
                int z = int.Parse(lvlName.Substring(1), NumberStyles.Integer,
                                  CultureInfo.InvariantCulture);

                // R????  (hex)  y
                foreach (string rowDir in Directory.GetDirectories(levelDir, "R*"))
                {
                    // Row folders must be R followed by hex digits. Any other folder under a level
                    // is skipped.
                    string rowName = Path.GetFileName(rowDir);
                    if (!Regex.IsMatch(rowName, "^R[0-9A-Fa-f]+$")) continue;

                    int y = int.Parse(rowName.Substring(1), NumberStyles.HexNumber,
                                      CultureInfo.InvariantCulture);

                    // C????.png  (hex)  x
                    foreach (string tilePath in Directory.GetFiles(rowDir, "C*.png"))
                    {
                        string colName = Path.GetFileNameWithoutExtension(tilePath); // "C0020"
                        // Only files named C plus hex digits with a .png extension are copied.
                        // Other files in a row folder are ignored.
                        if (!Regex.IsMatch(colName, "^C[0-9A-Fa-f]+$")) continue;

                        int x = int.Parse(colName.Substring(1), NumberStyles.HexNumber,
                                          CultureInfo.InvariantCulture);

                        // Build /z/x/y.png
                        string dstDir = Path.Combine(xyzRoot,
                                                     z.ToString(CultureInfo.InvariantCulture));
                        // The destination folder is keyed by column (x), and the file name by row
                        // (y). This is the reverse of the source nesting, where row folders hold
                        // column files.
                        dstDir = Path.Combine(dstDir,
                                              x.ToString(CultureInfo.InvariantCulture));
                        Directory.CreateDirectory(dstDir);

                        // If two source names parse to the same numbers, for example C20 and
                        // C0020, they map to the same destination. The later copy overwrites the
                        // earlier one.
                        string dstFile = Path.Combine(dstDir, $"{y}.png");

                        // simple copy (overwrite existing)
                        File.Copy(tilePath, dstFile, overwrite: true);
                    }
                }
            }
        }


        /// <summary>
        /// Imports wall lines from the configured layer into the first 2D area, with the same
        /// selection preference, ID merge and grid rebinding as the boundary-line import. Each wall
        /// also carries its polyline parts.
        /// </summary>
        private async void btnImportWallLines_Click(object sender, EventArgs e)
        {
            // The area is taken before the layer checks, so a model without areas gets the area
            // warning first.
            TwoDAreaInfo p2DArea = (m_pModelInfo.TwoDAreas != null && m_pModelInfo.TwoDAreas.Count > 0) ? m_pModelInfo.TwoDAreas[0] : null;
            if (p2DArea == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }


            if (m_pModelInfo.WallLayer==null || string.IsNullOrEmpty(m_pModelInfo.WallLayer.Layer))
            {
                ServiceModule.ShowMsg("Please specify a Wall line layer.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.IDField))
            {
                ServiceModule.ShowMsg("Please specify a Wall ID field.", MessageCategory.Warning);
                return;
            }


            // This check also requires the area's Points to be set, which the first check does not
            // test.
            if (m_pModelInfo.TwoDAreas == null || m_pModelInfo.TwoDAreas.Count < 1 || m_pModelInfo.TwoDAreas[0].Points == null)
            {
                ServiceModule.ShowMsg("2D Area is empty.", MessageCategory.Warning);
                return;
            }


            ArcGIS.Desktop.Mapping.FeatureLayer layer = LayerWrapper.GetFeatureLayer(m_pModelInfo.WallLayer.Layer);
            if (layer == null)
            {
                ServiceModule.ShowMsg("Could locate Wall layer " + m_pModelInfo.WallLayer.Layer + ".", MessageCategory.Warning);
                return;
            }

            int nIDField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.WallLayer.IDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate Wall ID field.", MessageCategory.Warning);
                return;
            }

            // Crest level and porousness are optional. If they are unset or not found, the reader
            // stores 0.
            int nLevelField = -1;
            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.CrestLevelField) == false) nLevelField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.WallLayer.CrestLevelField);


            int nPorousnessField = -1;
            if (string.IsNullOrEmpty(m_pModelInfo.WallLayer.PorousnessField) == false) nPorousnessField = await LayerWrapper.FindFieldAsync(layer, m_pModelInfo.WallLayer.PorousnessField);


            // The arguments true and false mean: prefer a non-empty selection, otherwise read the
            // whole layer.
            List<WallLine> pList = await GetWallLineListAsync(layer, nIDField, nLevelField,nPorousnessField, "", true, false);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("Wall line data is empty.", MessageCategory.Warning);
                return;
            }


            if(p2DArea.WallLines==null) p2DArea.WallLines = new List<WallLine>();

            // IDs already in the dictionary are kept as they are. Only new, non-empty IDs from the
            // layer are added.
            Dictionary<string, WallLine> pDict=p2DArea.GetWallLineDictionary();

    
            foreach (WallLine pLine in pList)
            {
                if (string.IsNullOrEmpty(pLine.ID)) continue;

                if (pDict.ContainsKey(pLine.ID)) continue;

                pDict[pLine.ID] = pLine;                
            }
            // The merged values replace the area's list, and the wall grid is rebound to this new
            // list.
            p2DArea.WallLines = pDict.Values.ToList();

            gridWalls.DataSource = p2DArea.WallLines;
            gridViewWalls.RefreshData();
        }

        /// <summary>
        /// Disposes the designer's component container only during explicit disposal, not from a
        /// finalizer, then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
