/*
 * Edits network model assets and their map features together inside ArcGIS Pro. Two overloads
 * insert a pump at a clicked point between two pipes found by a small-tolerance search. One drops
 * both pipes and spans their outer nodes; the other trims the pipes and adds two new junctions to
 * both the model and the junction feature class. Graphic helpers insert or delete a feature in the
 * asset layer that the asset registry gives for an asset type, and the link-deletion pair uses
 * them to remove each link attached to a node from the map, the info table and the model lists.
 * The remaining methods open the import dialogs after checking the registry, layers and
 * geodatabase.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Data.Mapping;
using ArcGIS.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Utilities;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Replaces the two pipes meeting at the click with one pump that runs between the far
        /// nodes of those pipes. Take pipe A from N1 ending at the click and pipe B from the click
        /// to N2: A fills the from side with N1 and B fills the to side with N2, so the pump runs
        /// N1, click, N2. Returns false if fewer than two pipes are found, an ID or conduit is
        /// missing, or both pipes fall on the same side. Only the model's conduit list changes; no
        /// feature is edited.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(SWMMModelInfo pModelInfo, object pNewAsset, Geometry pGeometry, FeatureLayer pPipeLayer, int nPipeIDFld)
        {
            // Only the first two rows of this 0.01-tolerance search are used; any further pipes
            // near the click are ignored.
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01, "");
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            Feature pFeature1 = pRowCursor.Current as Feature;
            string sPipeID1 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature1[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID1)) return false;

            Conduit pAsset1 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID1);

            Polyline pLine1 = pFeature1.GetShape() as Polyline;
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            // A start vertex nearer the click means this pipe leaves the click point, so it
            // supplies the pump's downstream node and end point; otherwise the pipe enters the
            // click and supplies the upstream ones.
            if (GeometryEngine.Instance.Distance(pLine1.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                sToID = pAsset1.ToNodeId;
                pPtTo = pLine1.Points[pLine1.Points.Count - 1];
            }
            else
            {
                sFromID = pAsset1.FromNodeId;
                pPtFrom = pLine1.Points[0];
            }

            if (!pRowCursor.MoveNext()) return false;
            Feature pFeature2 = pRowCursor.Current as Feature;
            string sPipeID2 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature2[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Conduit pAsset2 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID2);

            Polyline pLine2 = pFeature2.GetShape() as Polyline;
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            // The second pipe is classified the same way and overwrites the matching side, so two
            // pipes on the same side leave the other side null.
            if (GeometryEngine.Instance.Distance(pLine2.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = pAsset2.ToNodeId;
                pPtTo = pLine2.Points[pLine2.Points.Count - 1];
            }
            else
            {
                sFromID = pAsset2.FromNodeId;
                pPtFrom = pLine2.Points[0];
            }

            // Both ends are set only when the two pipes lie on opposite sides of the click.
            if (pPtFrom == null || pPtTo == null) return false;
            // The pump's vertices run from the upstream pipe's start, through the click, to the
            // downstream pipe's end, all with zero elevation.
            List<CyneTra.Core.Common.Vertix> pPoints = new List<Core.Common.Vertix>();
            pPoints.Add(new CyneTra.Core.Common.Vertix(pPtFrom.X, pPtFrom.Y, 0));
            pPoints.Add(new CyneTra.Core.Common.Vertix((pGeometry as MapPoint).X, (pGeometry as MapPoint).Y, 0));
            pPoints.Add(new CyneTra.Core.Common.Vertix(pPtTo.X, pPtTo.Y, 0));

            Pump pPump = pNewAsset as Pump;
            pPump.FromNodeId = sFromID;
            pPump.ToNodeId = sToID;
            pPump.Points= pPoints;

            // Both conduits are dropped from the model because the pump now spans their full
            // length.
            pModelInfo.Conduits.Remove(pAsset1);
            pModelInfo.Conduits.Remove(pAsset2);

            pRowCursor.Dispose();
            return true;
        }

        /// <summary>
        /// Splits the two pipes meeting at the click instead of removing them. Each pipe keeps its
        /// far node, gets a new shape from GetNewPipePoints, and has its click-side node re-pointed
        /// to a new junction named from sAssetID. The pump then runs between the two new junctions,
        /// which are added to the model's junction list and inserted as features. No feature is
        /// stored and no node ID is changed until every check has passed.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(SWMMModelInfo pModelInfo, object pNewAsset, Geometry pGeometry, string sAssetID, FeatureLayer pPipeLayer, int nPipeIDFld, FeatureClass pJunctionFeatureClass, int nJunctionIDFld)
        {
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01, "");
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            Feature pFeature1 = pRowCursor.Current as Feature;
            // The ObjectID is kept so the first pipe can be fetched again after the cursor has
            // moved past it.
            long nOID1 = pFeature1.GetObjectID();
            string sPipeID1 =CyneTra.Core.Utl.StringHandling.DBObj2Str( pFeature1[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID1)) return false;
            Conduit pAsset1 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID1);
            Polyline pLine1 = pFeature1.GetShape() as Polyline;
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            bool bFromPipe = false;
            // The pipe whose start is nearer the click lies downstream of the pump. The pump's
            // to-node then becomes sAssetID with "_DN" appended, or an ID from GetNextID when
            // ModelWrapper reports that name as taken. Otherwise the pipe is upstream and supplies
            // a "_UN" from-node the same way.
            if (GeometryEngine.Instance.Distance(pLine1.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID(0, true);
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID(0, true);
                bFromPipe = true;
            }
            // bFromPipe tells GetNewPipePoints which end of the line is at the click, and the list
            // it returns becomes the pipe's new shape.
            List<CyneTra.Core.Common.Vertix> pFromPoints = GetNewPipePoints(pLine1, bFromPipe);
            if (pFromPoints == null || pFromPoints.Count < 1) return false;
            // The new junction sits at the trimmed pipe's click-side end: the last returned vertex
            // for an upstream pipe, the first for a downstream one.
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pFromPoints[pFromPoints.Count - 1].X, pFromPoints[pFromPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pFromPoints[0].X, pFromPoints[0].Y);
            }
            // bFromPipe is reused for the second pipe, so the first pipe's side is saved here for
            // the node update below.
            bool bFromPipe1 = bFromPipe;


            if (!pRowCursor.MoveNext()) return false;
            Feature pFeature2 = pRowCursor.Current as Feature;
            string sPipeID2 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature2[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Conduit pAsset2 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID2);

            Polyline pLine2 = pFeature2.GetShape() as Polyline;
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryEngine.Instance.Distance(pLine2.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID(0, true);
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID(0, true);
                bFromPipe = true;
            }
            List<CyneTra.Core.Common.Vertix> pToPoints = GetNewPipePoints(pLine2, bFromPipe);
            if (pToPoints == null || pToPoints.Count < 1) return false;
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pToPoints[pToPoints.Count - 1].X, pToPoints[pToPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pToPoints[0].X, pToPoints[0].Y);
            }

            // A null end here means both pipes lie on the same side of the click. Pipe shapes and
            // node IDs are stored only after this check.
            if (pPtFrom == null || pPtTo == null) return false;
            // The search's cursor may hand back the same row object for the second pipe, so the
            // first pipe is read again by its ObjectID before it is changed.
            RowCursor pCursor1 = await LayerWrapper.Search(pPipeLayer, nOID1);
            if (pCursor1 == null || !pCursor1.MoveNext()) return false;
            pFeature1 = (Feature)pCursor1.Current;
            // An upstream pipe now ends at the new from-junction, and a downstream pipe now starts
            // at the new to-junction; its far node is unchanged.
            if (bFromPipe1) pAsset1.ToNodeId = sFromID;
            else pAsset1.FromNodeId = sToID;
            pFeature1.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPoints)));
            pFeature1.Store();
            if (bFromPipe) pAsset2.ToNodeId = sFromID;
            else pAsset2.FromNodeId = sToID;
            pFeature2.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPoints)));
            pFeature2.Store();
            // Unlike the simpler overload, the pump has only two vertices, the two new junction
            // positions, without the click point.
            List<CyneTra.Core.Common.Vertix> pPoints = new List<Core.Common.Vertix>();
            pPoints.Add(new CyneTra.Core.Common.Vertix(pPtFrom.X, pPtFrom.Y, 0));
            pPoints.Add(new CyneTra.Core.Common.Vertix(pPtTo.X, pPtTo.Y, 0));

            Pump pPump = pNewAsset as Pump;
            pPump.FromNodeId = sFromID;
            pPump.ToNodeId = sToID;
            pPump.Points = pPoints;

            pRowCursor.Dispose();
            // The model junctions and the junction features get the same IDs and coordinates,
            // which keeps the model and the map in step.
            pModelInfo.Junctions.Add(new Junction() { AssetId = sFromID, X = pPtFrom.X, Y = pPtFrom.Y });
            pModelInfo.Junctions.Add(new Junction() { AssetId = sToID, X = pPtTo.X, Y = pPtTo.Y });
            // One row buffer serves both inserts. The ID and shape are overwritten before the
            // second Insert, and Flush writes the buffered rows.
            InsertCursor pInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
            RowBuffer pRowBuffer = pJunctionFeatureClass.CreateRowBuffer();

            pRowBuffer[nJunctionIDFld] = sFromID;
            pRowBuffer["Shape"] = pPtFrom;
            pInsertCursor.Insert(pRowBuffer);

            pRowBuffer[nJunctionIDFld] = sToID;
            pRowBuffer["Shape"] = pPtTo;
            pInsertCursor.Insert(pRowBuffer);

            pInsertCursor.Flush();

            return true;
        }
        /// <summary>
        /// Shows the rainfall import dialog only when its asynchronous initialisation succeeds.
        /// Because the method is async void, a caller cannot await it or catch its exceptions.
        /// </summary>
        public static async void ImportRainfallData()
        {
            frmImportRainfall frm = new frmImportRainfall();
            if (!await frm.InitAsync()) return;
            frm.ShowDialog();
        }
        /// <summary>
        /// Opens the import manager after checking, in order, the asset service, its registry, the
        /// pipe layer, and that the geodatabase is a native digital twin. Each failure after the
        /// registry check shows an error and stops.
        /// </summary>
        public static async void LuanchImportManager()
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // Settings are created on first use and kept on the registry, so later calls reuse the
            // object the dialog was given.
            if (pRegInfo.ImportSettings == null) pRegInfo.ImportSettings = new ImportSettings();

            FeatureLayer pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            
            if (!await IsNativeDigitalTwinAsync())
            {
                CyneTra.Application.ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }         

            CyneTra.AssetModule.frmImportManager frm = new CyneTra.AssetModule.frmImportManager();
            if (!await frm.InitAsync(pRegInfo.ImportSettings)) return;
            frm.ShowDialog();         
        }

        /// <summary>
        /// Returns the ID-field values of the features selected in the layer registered for the
        /// asset type. Returns null when the registry, the layer or the ID field name is missing.
        /// </summary>
        public static async Task<HashSet<string>> GetSelectedAssetIDSet(int nAssetType)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
            if (pAssetLayer == null) return null;
            string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (string.IsNullOrEmpty(sIDField)) return null;
            return await LayerWrapper.GetSelectionIDSet(pAssetLayer, sIDField);
        }
        /// <summary>
        /// Wraps the type and ID in an AssetInfo and forwards to the overload below.
        /// </summary>
        public static async Task<bool> AddGraphicAssetAsync(int nAssetType, string sAssetID, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromID ="", string sToID= "", Dictionary<string, object> pGISDataFields = null)
        {
            return await AddGraphicAssetAsync(new AssetInfo() { AssetType = nAssetType, AssetID = sAssetID }, pGeometry, sFromID, sToID, pGISDataFields);
        }
        /// <summary>
        /// Inserts one feature into the layer registered for the asset type and redraws the active
        /// map view. Null input or a missing registry returns false without a message. A missing
        /// layer, ID field name, field index or feature class shows an error and returns false.
        /// </summary>
        public static async Task<bool> AddGraphicAssetAsync(AssetInfo pIDInfo, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromID = "", string sToID = "" , Dictionary<string, object> pGISDataFields = null)
        {            
            if (pIDInfo == null || pGeometry == null) return false;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (pAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the asset layer.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            int nIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, sIDField);
            if (nIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the asset ID field.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            FeatureClass pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("The asset layer is invalid.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            // Geodatabase edits run on the ArcGIS Pro main CIM thread through QueuedTask.
            await QueuedTask.Run(() =>
            {
                InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor();
                RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer();                
                // Caller fields are written first, so the shape, ID and Active values set after
                // them win over any entries with the same name.
                if (pGISDataFields != null)
                {                
                    SetRowBuffer(pRowBuffer, pGISDataFields);
                }
                pRowBuffer["Shape"] = pGeometry;
                pRowBuffer[nIDField] = pIDInfo.AssetID;   
                // Active is set to 1 only when the layer has that field.
                if (pRowBuffer.FindField("Active") >= 0) pRowBuffer["Active"] = 1;
                // The registry's mapped from-ID field is used when it exists in the row. Otherwise
                // a field literally named FromNodeId is tried, and if neither exists the ID is not
                // written. The to-ID block below follows the same rule.
                if (!string.IsNullOrEmpty(sFromID))
                {
                    string sFromIDFld = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).FromIDField;
                    if (!string.IsNullOrEmpty(sFromIDFld) && pRowBuffer.FindField(sFromIDFld) > -1)
                    {
                        pRowBuffer[sFromIDFld] = sFromID;
                    }
                    else
                    {
                        sFromIDFld = "FromNodeId";
                        if (pRowBuffer.FindField(sFromIDFld) > -1) pRowBuffer[sFromIDFld] = sFromID;
                    }
                }
                if (!string.IsNullOrEmpty(sToID))
                {
                    string sToIDFld = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).ToIDField;
                    if (!string.IsNullOrEmpty(sToIDFld) && pRowBuffer.FindField(sToIDFld) > -1)
                    {
                        pRowBuffer[sToIDFld] = sToID;
                    }
                    else
                    {
                        sToIDFld = "ToNodeId";
                        if (pRowBuffer.FindField(sToIDFld) > -1) pRowBuffer[sToIDFld] = sToID;
                    }
                }
                // Flush writes the buffered insert before the view is redrawn.
                pInsertCursor.Insert(pRowBuffer);
                pInsertCursor.Flush();
                ArcGIS.Desktop.Mapping.MapView.Active.Redraw(false);
            });
            return true;
        }
        /// <summary>
        /// Copies each key/value pair into the buffer by field name, so the caller must supply keys
        /// that name fields of the row's table.
        /// </summary>
        public static void SetRowBuffer(RowBuffer rowBuffer, Dictionary<string, object> pDataFields)
        {
            foreach (var field in pDataFields)
            {
                rowBuffer[field.Key] = field.Value;
            }
        }
        /// <summary>
        /// Builds an AssetInfo from the type and ID and forwards to the overload below.
        /// </summary>
        private static async Task<bool> DeleteAssetGraphicAsync(int nAssetType, string sAssetID)
        {
            return await DeleteAssetGraphicAsync(new AssetInfo() { AssetType = nAssetType, AssetID = sAssetID });
        }
        /// <summary>
        /// Deletes the feature whose registered ID field equals the asset ID, in the layer
        /// registered for the asset type. Returns false for null input or a missing registry, layer
        /// or ID field name. Returns true whether or not a matching feature was found.
        /// </summary>
        private static async Task<bool> DeleteAssetGraphicAsync(AssetInfo pIDInfo)
        {
            if (pIDInfo == null) return false;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (pAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the asset layer.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            await QueuedTask.Run(async() =>
            {
                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pIDInfo.AssetID);
                if (pFeature != null)
                {
                    pFeature.Delete();
                    ArcGIS.Desktop.Mapping.MapView.Active.Redraw(false);
                }
            });
            return true;
        }

        /// <summary>
        /// Deletes the links that start or end at the node: their graphics, their info-table rows
        /// and their model entries. Returns false when there is no asset info, registry or model,
        /// or when a link's graphic could not be deleted. Finding no attached links returns true.
        /// </summary>
        private static async Task<bool> DeleteAssociatedLinks(AssetInfo pIDInfo)
        {
            if (pIDInfo == null) return false;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            string sNodeID = pIDInfo.AssetID;
            // Water networks clear pipes, pumps and valves; any other registry is treated as a
            // sewer model with five link lists.
            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;
                // Each result is stored before the results are combined, so every list is
                // processed even after one reports a failure.
                bool bPipes = await DeleteLinks(pModelInfo.Pipes, (int)CyneTra.Core.Common.WaterAssetType.Pipe, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
                bool bPumps = await DeleteLinks(pModelInfo.Pumps, (int)CyneTra.Core.Common.WaterAssetType.Pump, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
                bool bValves = await DeleteLinks(pModelInfo.Valves, (int)CyneTra.Core.Common.WaterAssetType.Valve, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
                return bPipes && bPumps && bValves;
            }
            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return false;
            bool bConduits = await DeleteLinks(pSWMMModelInfo.Conduits, (int)CyneTra.Core.Common.SewerAssetType.Conduit, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
            bool bSWMMPumps = await DeleteLinks(pSWMMModelInfo.Pumps, (int)CyneTra.Core.Common.SewerAssetType.Pump, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
            bool bOrifices = await DeleteLinks(pSWMMModelInfo.Orifices, (int)CyneTra.Core.Common.SewerAssetType.Orifice, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
            bool bWeirs = await DeleteLinks(pSWMMModelInfo.Weirs, (int)CyneTra.Core.Common.SewerAssetType.Weir, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
            bool bOutlets = await DeleteLinks(pSWMMModelInfo.Outlets, (int)CyneTra.Core.Common.SewerAssetType.Outlet, p => p.AssetId, p => p.FromNodeId, p => p.ToNodeId, sNodeID);
            return bConduits && bSWMMPumps && bOrifices && bWeirs && bOutlets;
        }

        /// <summary>
        /// Removes each link in the list whose from-node or to-node equals the node ID, using
        /// accessor delegates for the ID and both ends. For node J1 with links P1 (J0 to J1), P2
        /// (J1 to J2) and P3 (J2 to J3), P1 and P2 are removed and P3 stays. A null list or an
        /// empty node ID counts as nothing to delete and returns true.
        /// </summary>
        private static async Task<bool> DeleteLinks<T>(List<T> pLinks, int nAssetType, Func<T, string> pID, Func<T, string> pFromID, Func<T, string> pToID, string sNodeID)
        {
            if (pLinks == null || string.IsNullOrEmpty(sNodeID)) return true;
            bool bDeleted = true;
            // The matches are copied with ToList because the loop removes items from pLinks, which
            // would break enumeration of the live list.
            foreach (T pLink in pLinks.Where(p => pFromID(p) == sNodeID || pToID(p) == sNodeID).ToList())
            {
                // A failed graphic delete only sets the result to false; the info-table row and
                // the model entry are still removed.
                if (!await DeleteAssetGraphicAsync(nAssetType, pID(pLink))) bDeleted = false;
                CyneTra.Application.ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pID(pLink));
                pLinks.Remove(pLink);
            }
            return bDeleted;
        }
    }
}
