/*
 * Helpers for ArcGIS Pro map layers that manage hydraulic-model assets: a license check, filling a
 * combo box with layer names, inserting and deleting features, flashing one asset, and syncing
 * each asset's "Active" state between the GIS layers and the loaded water or sewer model. The
 * asset registry from AssetService maps each asset type to a layer name and an ID field, and that
 * mapping is how every asset-level method finds its layer. Geodatabase work runs inside
 * QueuedTask.Run, ArcGIS Pro's worker thread for map and data access. The public ActivateAssets
 * and RefreshActiveStatus entry points loop over the registry's layers and call same-named
 * per-layer overloads, which walk a row cursor and write the "Active" field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.CIM;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Editor;
using ArcGIS.Core.Licensing;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Resolves to true when 3D work is licensed: either the product runs at the Advanced
        /// level, or at least one Standard3D extension license is available.
        /// </summary>
        public static async Task<bool> Is3DLicenseAvailable()
        {
            return await QueuedTask.Run(() =>
            {
                // At the Advanced level the extension count is never read.
                if (LicenseInformation.Level == LicenseLevels.Advanced) return true;

                // A count of zero means no 3D extension license can be taken, so the result is
                // false.
                uint availableCount = LicenseInformation.GetAvailabilityCount(LicenseCodes.Standard3D);

                return availableCount != 0;
            });
        }
        // populate feature layer names into combobox, optionally only layers of the given shape type
        public static void PopulateLayerCombo(ComboBox oComboBox, int nShapeType = -1)            // nShapeType: -1 => off
        {
            // With no active map view the combo box is left untouched, keeping its old items and
            // selection.
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> FeatLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            // The list is rebuilt from scratch, and a blank entry goes first so that "no layer"
            // can be chosen.
            oComboBox.Items.Clear();
            oComboBox.Items.Add("");
            foreach (var fLayer in FeatLayers)
            {
                if (fLayer == null) { continue; }
                // The filter applies only when nShapeType is 0 or more; the value is cast to
                // esriGeometryType and compared with the layer's shape type. With the default -1,
                // every feature layer in the flattened map (group layers included) is listed.
                if (nShapeType > -1) { if (fLayer.ShapeType != (esriGeometryType)nShapeType) { continue; } }
                oComboBox.Items.Add(fLayer.Name);
            }

            // Index 0 is the blank entry, so after each call nothing is selected until the user
            // picks a layer.
            oComboBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Inserts one feature with the given geometry into the layer's feature class and
        /// optionally sets one more field. It resolves to false only when the layer has no feature
        /// class; otherwise it resolves to true once the insert is flushed.
        /// </summary>
        public static async Task<bool> AddFeatureAsync(FeatureLayer pLayer, Geometry pGeometry, bool bRefreshMap, int nFldIndex = -1, object pObj = null)
        {

            return await QueuedTask.Run(async () =>
            {
                FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                if (pFeatureClass == null) { return false; }

                using (var insertCursor = pFeatureClass.CreateInsertCursor())
                using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                {
                    // This assumes the shape field is named "Shape".
                    rowBuffer["Shape"] = pGeometry;  //create a new feature with the geometry

                    // nFldIndex is a field position in the row buffer, not a name; the default -1
                    // skips this step and writes only the geometry.
                    if (nFldIndex >= 0) { rowBuffer[nFldIndex] = pObj; }

                    insertCursor.Insert(rowBuffer);
                    // Flush writes the buffered insert before the cursor is disposed, so the
                    // feature exists by the time the redraw below runs.
                    insertCursor.Flush();
                }

                if (bRefreshMap == true)
                {
                    if (MapView.Active != null)
                    {
                        MapView.Active.RedrawAsync(true);          // asynchronously redraw the MapView of the point that was added.
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Deletes rows from the layer's feature class, either all of them or only those that match
        /// sWhereClause. It resolves to false only when the feature class can't be obtained.
        /// </summary>
        public static async Task<bool> DeleteAllFeatureAsync(FeatureLayer pLayer, bool bRefreshMap, string sWhereClause = "")
        {
            return await QueuedTask.Run(async () =>
            {
                FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                if (pFeatureClass == null) { return false; }

                // A null or empty where clause gives a QueryFilter with no conditions, so every
                // row in the feature class is deleted.
                if (string.IsNullOrEmpty(sWhereClause)) pFeatureClass.DeleteRows(new QueryFilter());
                else pFeatureClass.DeleteRows(new QueryFilter { WhereClause = sWhereClause });

                if (bRefreshMap == true)
                {
                    if (MapView.Active != null)
                    {
                        MapView.Active.RedrawAsync(true);
                    }
                }
                return true;
            });
        }
        /// <summary>
        /// Deletes the rows whose object IDs are listed, then optionally redraws the active view;
        /// it resolves to false only when the layer has no feature class.
        /// </summary>
        public static async Task<bool> DeleteObjectIDsAsync(FeatureLayer pLayer, List<long> pObjectIDs, bool bRefreshMap)
        {
            return await QueuedTask.Run(async () =>
            {
                FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                if (pFeatureClass == null) { return false; }

                var pQF = new QueryFilter();
                // Setting ObjectIDs on the filter limits the delete to exactly these rows.
                pQF.ObjectIDs = pObjectIDs;
                pFeatureClass.DeleteRows(pQF);

                if (bRefreshMap == true)
                {
                    if (MapView.Active != null)
                    {
                        MapView.Active.RedrawAsync(true);
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Deletes every feature whose asset ID appears in pIDSet, for the layer the registry maps
        /// to nAssetType. Any missing link (registry, mapping, layer name, ID field, layer, field
        /// index, cursor) returns false before anything is deleted. IDs are compared as strings
        /// after DBObj2Str.
        /// </summary>
        public static async Task<bool> DeleteAssetIDSet(HashSet<string> pIDSet, int nAssetType)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if(pRegInfo == null) return false;
            LayerMappingInfo pLyrMappingInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pLyrMappingInfo == null) return false;
            string sLayer = pLyrMappingInfo.LayerName;
            if(string.IsNullOrEmpty(sLayer)) return false;
            string sIDField = pLyrMappingInfo.IDField;
            if(string.IsNullOrEmpty(sIDField)) return false;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return false;
            // The field index is looked up once and then used for every row of the scan below.
            int  nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
            if (nIDFld < 0) return false;
            // The cursor covers the whole layer; the filtering happens row by row against the ID
            // set.
            var pCursor = await LayerWrapper.Search(pLayer);
            if (pCursor == null) return false;

            List<long> pObjectIDs = new List<long>();
            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    var row = pCursor.Current;

                    // Matching rows are collected first and deleted in one call afterwards, so no
                    // rows are deleted while the cursor is still reading them.
                    if (pIDSet.Contains(row[nIDFld].DBObj2Str())) pObjectIDs.Add(row.GetObjectID());
                }
            });
            // If nothing matched, the delete is skipped, but the method still returns true.
            if(pObjectIDs.Count > 0)
                await GISTools.DeleteObjectIDsAsync(pLayer, pObjectIDs, true);

            return true;
        }
        /// <summary>
        /// Finds one asset's feature by its ID in the layer mapped to nAssetType and flashes it in
        /// the active map view. Because it is async void, callers can't await it or see when it
        /// ends; every missing piece simply ends it silently.
        /// </summary>
        public static async void FlashAsset(string sID, int nAssetType)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            LayerMappingInfo pLyrMappingInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pLyrMappingInfo == null) return;
            string sLayer = pLyrMappingInfo.LayerName;
            if (string.IsNullOrEmpty(sLayer)) return;
            string sIDField = pLyrMappingInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return;

            // The lookup is by the configured ID field and the asset ID value, not by object ID.
            var pFeature = await LayerWrapper.GetFeatureByID(pLayer, sIDField, sID);
            if (pFeature == null) return;

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // FlashFeature needs the object ID, and with no active view the null-conditional
                // makes the call do nothing.
                MapView.Active?.FlashFeature(pLayer, pFeature.GetObjectID());
            });
        }
        /// <summary>
        /// Sets the Active state of assets, either those under a geometry or those already
        /// selected, in every visible mapped layer of the current model type (water or sewer). It
        /// then marks the digital twin dirty. It returns false when the registry or the matching
        /// model info is missing, or when no geometry is given without bApplySelection.
        /// </summary>
        public static async Task<bool> ActivateAssets(Geometry pGeometry = null, bool bActivate = true, bool bApplySelection = false)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;       // is given drinking water layer but no water layers are defined in the configuration file?
            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            // With bApplySelection the geometry is ignored and each layer's own selection is used.
            if (!bApplySelection)
            {
                if (pGeometry == null) return false;
                // A point can't really intersect a line or a small point, so a 3.0-unit buffer, in
                // the point's spatial reference units, turns a click into a small area. Non-point
                // shapes use Contains only when the selection environment's method is Contains;
                // otherwise they use Intersects.
                if (pGeometry is MapPoint) { pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3.0); }
                else if (SelectionEnvironment.SelectionMethod == SelectionMethod.Contains) { nSpatilRelate = SpatialRelationship.Contains; }
            }
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            // Only one of the two model infos is loaded, matching the registry type; the other
            // stays null and is never passed on.
            if (pAssetReginfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return false;
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return false;
            }
            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            // Hidden layers are skipped, so assets that aren't drawn are never activated or reset.
            // Layers run one after another, each awaited before the next.
            foreach(var mappingInfo in layerMappingInfos)
            {
                var pLayer = LayerWrapper.GetFeatureLayer(mappingInfo.LayerName);
                if (pLayer == null) { continue; }
                if (!pLayer.IsVisible) { continue; }
                if(pAssetReginfo.IsWater())
                    await ActivateAssets(pWaterModelInfo, mappingInfo.assetType, mappingInfo.IDField, bActivate, pLayer, pSearchGeo, nSpatilRelate, bApplySelection);
                else
                    await ActivateAssets(pSWMMModelInfo, mappingInfo.assetType, mappingInfo.IDField, bActivate, pLayer, pSearchGeo, nSpatilRelate, bApplySelection);
            }
            
            // The dirty flag is set even if every layer returned false or was skipped.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            return true;
        }
        // if bActicate is false, it is for reset the assets
        public static Task<bool> ActivateAssets(WaterModelInfo pModelInfo, int nAssetType, string sIDFld, bool bActicate, FeatureLayer pFeatureLayer, Geometry pGeometry, 
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects, bool bApplySelection = false)
        {
            // Per-layer worker for the water model: it sets the Active flag on each matched model
            // asset and writes 1 (active) or -1 (inactive) to the layer's "Active" field.
            // Junctions and pipes are found through dictionaries built once per call, while tanks,
            // reservoirs, pumps and valves are found by a linear search on AssetId.
            return QueuedTask.Run(async () =>
            {
                RowCursor pCursor;
                // An empty or missing selection ends the call with false, so this layer is left
                // unchanged.
                if (bApplySelection)
                {
                    var pSelection = pFeatureLayer.GetSelection();
                    if (pSelection == null || pSelection.GetCount() < 1) return false;
                    pCursor = pSelection.Search();
                }
                else
                {
                    SpatialQueryFilter qf = new SpatialQueryFilter { FilterGeometry = pGeometry, SpatialRelationship = nSpatilRelate };
                    pCursor = pFeatureLayer.Search(qf);
                }
                if (pCursor == null) return false;
                // The first MoveNext both checks for an empty result and places the cursor on the
                // first row, which the do-while then reads before it advances.
                if (!pCursor.MoveNext()) return false;

                // The "Active" field must exist on the layer; if it or the ID field is missing,
                // nothing is written.
                int nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
                if (nActiveFld == -1) return false;
                int nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
                if (nIDFld == -1) return false;

                // Example: bActicate true gives 1, false gives -1; a row already holding -1 during
                // a reset is not stored again.
                int nActiveCode = bActicate ? 1 : -1;
                Dictionary<string, CyneTra.Core.Water.Junction> pJunctionDict = null;
                Dictionary<string, Pipe> pPipeDict = null;
                // Only the dictionary for this call's asset type is built; the other stays null
                // and is never read on a different type's branch.
                if (nAssetType == (int)WaterAssetType.Junction) pJunctionDict = pModelInfo.GetJunctionDictionary();
                else if (nAssetType == (int)WaterAssetType.Pipe) pPipeDict = pModelInfo.GetPipeDictionary();
                do                          // set assets under selected area active
                {
                    var row = pCursor.Current;
                    string sAssetID = row[nIDFld].DBObj2Str();
                    // In a do-while, continue jumps to the MoveNext test, so skipped rows still
                    // advance the cursor.
                    if(string.IsNullOrWhiteSpace(sAssetID)) continue;         // no asset id
                    if(nAssetType == (int)WaterAssetType.Junction)             // junction
                    {
                        // When activating, a row whose ID isn't in the model is skipped and its
                        // field is left as is. When resetting, the field is still set to -1 even
                        // though no model asset changed.
                        if (pJunctionDict.ContainsKey(sAssetID))
                        {
                            CyneTra.Core.Water.Junction pAsset = pJunctionDict[sAssetID];
                            pAsset.Active = bActicate;
                        }
                        else if (bActicate) continue;       // no waterInfoAsset
                    }
                    else if(nAssetType == (int)WaterAssetType.Pipe)        // pipe
                    {
                        if (pPipeDict.ContainsKey(sAssetID))
                        {
                            Pipe pAsset = pPipeDict[sAssetID];
                            pAsset.Active = bActicate;
                        }
                        else if (bActicate) continue;       // no waterInfoAsset
                    }
                    else if(nAssetType == (int)WaterAssetType.Tank)            // tank
                    {
                        // If the model has no tank list, the model is not touched, but the row's
                        // Active field is still written below.
                        if(pModelInfo.Tanks != null)
                        {
                            Tank pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
                            if(pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no waterInfoAsset
                        }
                    }
                    else if(nAssetType == (int)WaterAssetType.Reservoir)        // resvoir
                    {
                        if(pModelInfo.Reservoirs != null)
                        {
                            Reservoir pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no waterInfoAsset
                        }
                    }
                    else if(nAssetType == (int)WaterAssetType.Pump)        // pump
                    {
                        if(pModelInfo.Pumps != null)
                        {
                            CyneTra.Core.Water.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no waterInfoAsset
                        }
                    }
                    else if(nAssetType == (int)WaterAssetType.Valve)        // valve
                    {
                        if(pModelInfo.Valves != null)
                        {
                            Valve pAsset = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no waterInfoAsset
                        }
                    }

                    // A null field or one whose integer value differs is overwritten and stored;
                    // rows already holding the target code are not written again.
                    if (row[nActiveFld] == null || row[nActiveFld].DBObj2Int() != nActiveCode)
                    {
                        row[nActiveFld] = nActiveCode;
                        row.Store();
                    }
                } while (pCursor.MoveNext());
                return true;
            });
        }
        public static Task<bool> ActivateAssets(SWMMModelInfo pModelInfo, int nAssetType, string sIDFld, bool bActicate, FeatureLayer pFeatureLayer, Geometry pGeometry,
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects, bool bApplySelection = false)
        {
            // Sewer counterpart of the water worker above, with the same cursor, field and 1/-1
            // rules. Junctions, conduits and subcatchments use dictionaries; outfalls, dividers,
            // storages, pumps, orifices, weirs and outlets use a linear search on AssetId.
            return QueuedTask.Run(async () =>
            {
                RowCursor pCursor;
                if (bApplySelection)
                {
                    var pSelection = pFeatureLayer.GetSelection();
                    if (pSelection == null || pSelection.GetCount() < 1) return false;
                    pCursor = pSelection.Search();
                }
                else
                {
                    SpatialQueryFilter qf = new SpatialQueryFilter { FilterGeometry = pGeometry, SpatialRelationship = nSpatilRelate };
                    pCursor = pFeatureLayer.Search(qf);
                }
                if (pCursor == null) return false;
                // An empty selection or spatial result returns false before the field lookups.
                if (!pCursor.MoveNext()) return false;

                int nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
                if (nActiveFld == -1) return false;
                int nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
                if (nIDFld == -1) return false;

                int nActiveCode = bActicate ? 1 : -1;
                Dictionary<string, CyneTra.Core.SWMM.Junction> pJunctionDict = null;
                Dictionary<string, Conduit> pPipeDict = null;
                Dictionary<string, Subcatchment> pSubcatchDict = null;
                if (nAssetType == (int)SewerAssetType.Junction) pJunctionDict = pModelInfo.GetJunctionDictionary(false);       // false: including virtual and junction
                else if (nAssetType == (int)SewerAssetType.Conduit) pPipeDict = pModelInfo.GetPipeDictionary();
                else if (nAssetType == (int)SewerAssetType.Subcatchment) pSubcatchDict = pModelInfo.GetSubcatchmentDictionary();
                do                          // set assets under selected area active
                {
                    var row = pCursor.Current;
                    string sAssetID = row[nIDFld].DBObj2Str();
                    // Blank IDs are skipped without touching the row; continue still moves to the
                    // next row.
                    if (string.IsNullOrWhiteSpace(sAssetID)) continue;         // no asset id
                    if (nAssetType == (int)SewerAssetType.Junction)             // junction
                    {
                        // As in the water version, activating skips unknown IDs, while resetting
                        // still writes -1 to their rows.
                        if (pJunctionDict.ContainsKey(sAssetID))
                        {
                            CyneTra.Core.SWMM.Junction pAsset = pJunctionDict[sAssetID];
                            pAsset.Active = bActicate;
                        }
                        else if (bActicate) continue;       // no sewerInfoAsset
                    }
                    else if (nAssetType == (int)SewerAssetType.Conduit)        // conduit
                    {
                        if (pPipeDict.ContainsKey(sAssetID))
                        {
                            Conduit pAsset = pPipeDict[sAssetID];
                            pAsset.Active = bActicate;
                        }
                        else if (bActicate) continue;       // no sewerInfoAsset
                    }
                    else if (nAssetType == (int)SewerAssetType.Subcatchment)        // subcatch
                    {
                        if (pSubcatchDict.ContainsKey(sAssetID))
                        {
                            Subcatchment pAsset = pSubcatchDict[sAssetID];
                            pAsset.Active = bActicate;
                        }
                        else if (bActicate) continue;       // no sewerInfoAsset
                    }
                    else if (nAssetType == (int)SewerAssetType.Outfall)            // outfall
                    {
                        // A null outfall list leaves the model as it is but still lets the row's
                        // field be written.
                        if (pModelInfo.Outfalls != null)
                        {
                            Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Divider)        // divider
                    {
                        if (pModelInfo.Dividers != null)
                        {
                            Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Storage)        // storage
                    {
                        if (pModelInfo.Storages != null)
                        {
                            Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Pump)        // pump
                    {
                        if (pModelInfo.Pumps != null)
                        {
                            CyneTra.Core.SWMM.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Orifice)        // orifice
                    {
                        if (pModelInfo.Orifices != null)
                        {
                            Orifice pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Weir)        // weir
                    {
                        if (pModelInfo.Weirs != null)
                        {
                            Weir pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }
                    else if (nAssetType == (int)SewerAssetType.Outlet)        // outlet
                    {
                        if (pModelInfo.Outlets != null)
                        {
                            Outlet pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset != null) pAsset.Active = bActicate;
                            else if (bActicate) continue;       // no sewerInfoAsset
                        }
                    }

                    // Writes only when the stored value differs from the code, so unchanged rows
                    // cost no Store call.
                    if (row[nActiveFld] == null || row[nActiveFld].DBObj2Int() != nActiveCode)
                    {
                        row[nActiveFld] = nActiveCode;
                        row.Store();
                    }
                } while (pCursor.MoveNext());
                return true;
            });
        }
        /// <summary>
        /// Pushes the model's own node and link status into the "Active" field of every visible
        /// mapped layer, then redraws the map. It is async void, so callers can't await it, and it
        /// returns early when the registry or the model info for the current type is missing.
        /// </summary>
        public static async void RefreshActiveStatus()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;       // is given drinking water layer but no water layers are defined in the configuration file?
            WaterModelInfo pWaterModelInfo;

            SWMMModelInfo pSWMMModelInfo;
            Dictionary<string, bool> pNodeDict;
            Dictionary<string, bool> pLinkDict;
            if (pAssetReginfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return;
                // Each dictionary maps an asset ID to whether the model marks that asset active.
                pNodeDict = pWaterModelInfo.GetNodeStatusDictionary();
                pLinkDict = pWaterModelInfo.GetLinkStatusDictionary();
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return;
                pNodeDict = pSWMMModelInfo.GetNodeStatusDictionary();
                pLinkDict = pSWMMModelInfo.GetLinkStatusDictionary();
            }

            // The wait cursor covers the whole layer loop and is reset to Default after the
            // redraw.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach(var item in layerMappingInfos)
            {
                var pLayer = LayerWrapper.GetFeatureLayer(item.LayerName);
                if (pLayer == null) { continue; }
                if (!pLayer.IsVisible) { continue; }
                // Subcatchments are looked up in the node dictionary along with node types; every
                // other non-node type uses the link dictionary.
                if (pAssetReginfo.IsNode(item.assetType) || item.assetType == (int)SewerAssetType.Subcatchment)
                    await RefreshActiveStatus(pNodeDict, item.assetType, item.IDField, pLayer);
                else
                    await RefreshActiveStatus(pLinkDict, item.assetType, item.IDField, pLayer);
            }
            if (MapView.Active != null)
            {
                await QueuedTask.Run(async () =>
                {
                    // One redraw after all layers are written shows the new field values at once;
                    // the false argument skips a full cache clear.
                    MapView.Active.Redraw(false);
                });
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        /// <summary>
        /// Walks every row of the layer and writes 1 or -1 to "Active" according to pStatusList.
        /// Rows with a blank ID, or with an ID that isn't in the dictionary, are left unchanged. It
        /// returns false for an empty layer or a missing field.
        /// </summary>
        public static Task<bool> RefreshActiveStatus(Dictionary<string, bool> pStatusList, int nAssetType, string sIDFld, FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(async () =>
            {
                RowCursor pCursor = pFeatureLayer.Search();
                // The cursor has no filter, so every feature in the layer is checked, not only the
                // selected or visible ones.
                if (!pCursor.MoveNext()) return false;

                int nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
                if (nActiveFld == -1) return false;
                int nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
                if (nIDFld == -1) return false;

                do                          // set assets active status based on the model definition
                {
                    var row = pCursor.Current;
                    string sAssetID = row[nIDFld].DBObj2Str();
                    if(string.IsNullOrWhiteSpace(sAssetID)) continue;
                    if (!pStatusList.ContainsKey(sAssetID)) continue;
                    // A null Active field together with an active status is left null, so a null
                    // field here stands for active without a write.
                    if (row[nActiveFld] == null && pStatusList[sAssetID]) continue;
                    // Example: status true gives 1, false gives -1; a row holding 1 whose status
                    // is false is set to -1 and stored.
                    int nActiveCode = pStatusList[sAssetID] ? 1 : -1;
                    if (row[nActiveFld].DBObj2Int() != nActiveCode)
                    {
                        row[nActiveFld] = nActiveCode;
                        row.Store();
                    }
                } while (pCursor.MoveNext());
                return true;
            });
        }
    }
}
