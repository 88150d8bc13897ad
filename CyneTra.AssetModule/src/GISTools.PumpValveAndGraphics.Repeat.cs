/*
 * Edits the pipe network of the loaded model together with its map layers. Two routines place a
 * pump at a point between two pipes found near it. One drops both pipes from the model and gives
 * the pump their outer nodes. The other shortens both pipes, writes their new shapes and adds two
 * junctions for the pump to join. Other routines open import dialogs, read the IDs of selected
 * features, and insert or delete one asset feature, finding its layer and ID field through the
 * registry's mapping for the asset type. Links tied to an asset are deleted in the water model or
 * the SWMM model, as the registry decides.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Application;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {  
        /// <summary>
        /// Uses the first two pipes found near the point and needs one on each side of it. A pipe
        /// whose start vertex is nearer the point is downstream and gives the pump its ToNodeId and
        /// end vertex. Otherwise the pipe is upstream and gives its FromNodeId and start vertex.
        /// Example: pipe A runs N1 to N2 and ends at the point, and pipe B runs N2 to N3 and starts
        /// there. The pump becomes N1 to N3 with vertices at A's start, the point and B's end, and
        /// A and B are removed from the model's conduits.
        /// </summary>
        static private async Task<bool> ConvertPumpValveAsync(SWMMModelInfo pModelInfo, object pNewAsset, Geometry pGeometry,
                                                            FeatureLayer pPipeLayer, int nPipeIDFld)
        {
            // Only the first two rows this cursor yields are read, and any further pipes are
            // ignored. pGeometry must be a MapPoint, because it is cast to one when the pump's
            // middle vertex is built.
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            Feature pFeature1 = (Feature)pRowCursor.Current;            
            string sPipeID1 = StringHandling.DBObj2Str(pFeature1[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID1)) return false;
            Conduit pAsset1 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID1);
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            // A pipe with no conduit of the same AssetId in the model ends the method with false
            // before anything is changed.
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            // When both ends are equally far from the point, as with a one-vertex line, the else
            // branch treats the pipe as upstream.
            if (GeometryEngine.Instance.Distance(pLine1.Points[0], pGeometry) <
            GeometryEngine.Instance.Distance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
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
            Feature pFeature2 = (Feature)pRowCursor.Current;
            string sPipeID2 = StringHandling.DBObj2Str(pFeature2[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Conduit pAsset2 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID2);
            Polyline pLine2 = (Polyline)pFeature2.GetShape();
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryEngine.Instance.Distance(pLine2.Points[0], pGeometry) <
            GeometryEngine.Instance.Distance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = pAsset2.ToNodeId;
                pPtTo = pLine2.Points[pLine2.Points.Count - 1];
            }
            else
            {
                sFromID = pAsset2.FromNodeId;
                pPtFrom = pLine2.Points[0];
            }
            // If both pipes fall on the same side of the point, one end stays null, so no pump is
            // built and no conduit is removed.
            if (pPtFrom == null || pPtTo == null) return false;  
            
            List<Common.Vertix> pPoints = new List<Common.Vertix>();
            pPoints.Add(new Common.Vertix(pPtFrom.X, pPtFrom.Y, 0));
            pPoints.Add(new Common.Vertix(((MapPoint)pGeometry).X, ((MapPoint)pGeometry).Y, 0));
            pPoints.Add(new Common.Vertix(pPtTo.X, pPtTo.Y, 0));

            // pNewAsset must be a Pump, or this cast throws before the model is changed.
            Pump pPump = (Pump)pNewAsset;
            pPump.FromNodeId = sFromID;
            pPump.ToNodeId = sToID;
            pPump.Points = pPoints;
            // Only the model's conduit list changes here; the two pipe features in the layer are
            // not edited.
            pModelInfo.Conduits.Remove(pAsset1);
            pModelInfo.Conduits.Remove(pAsset2);
            pRowCursor.Dispose();
            return true;
        }

        /// <summary>
        /// Keeps both pipes but cuts them back to the points returned by GetNewPipePoints, and puts
        /// the pump between two new junctions. Example: with sAssetID P7 the junctions are P7_UN
        /// upstream and P7_DN downstream. If either ID is already in use, GetNextID(0, true)
        /// supplies a replacement. The pump then runs from P7_UN to P7_DN.
        /// </summary>
        static private async Task<bool> ConvertPumpValveAsync(SWMMModelInfo pModelInfo, object pNewAsset, Geometry pGeometry,string sAssetID, 
                                                            FeatureLayer pPipeLayer, int nPipeIDFld, FeatureClass pJunctionFeatureClass, int nJunctionIDFld)
        {
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            Feature pFeature1 = (Feature)pRowCursor.Current;
            // The ObjectID is kept so the first pipe can be fetched again after the cursor has
            // moved on to the second.
            long nOID1 = pFeature1.GetObjectID();
            string sPipeID1 = StringHandling.DBObj2Str(pFeature1[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID1)) return false;
            Conduit pAsset1 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID1);
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            // True when the pipe's end vertex is nearer the point, which means the pipe lies
            // upstream of the pump.
            bool bFromPipe = false;
            if (GeometryEngine.Instance.Distance(pLine1.Points[0], pGeometry) <
            GeometryEngine.Instance.Distance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true,sToID)) sToID = ModelWrapper.GetNextID(0, true);
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID(0, true);
                bFromPipe = true;
            }
            
            // For an upstream pipe, the last of its new points becomes the pump's start. For a
            // downstream pipe, the first of its new points becomes the pump's end.
            List<Common.Vertix> pFromPoints = GetNewPipePoints(pLine1, bFromPipe);
            if (pFromPoints==null||pFromPoints.Count<1) return false;
            // bFromPipe is reused for the second pipe, so the first pipe's side is saved here for
            // the node updates further down.
            bool bFromPipe1 = bFromPipe;
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pFromPoints[pFromPoints.Count - 1].X, pFromPoints[pFromPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pFromPoints[0].X, pFromPoints[0].Y);
            }
   

            if (!pRowCursor.MoveNext()) return false;
            Feature pFeature2 = (Feature)pRowCursor.Current;
            string sPipeID2 = StringHandling.DBObj2Str(pFeature2[nPipeIDFld]);
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Conduit pAsset2 = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sPipeID2);
            Polyline pLine2 = (Polyline)pFeature2.GetShape();
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryEngine.Instance.Distance(pLine2.Points[0], pGeometry) <
            GeometryEngine.Instance.Distance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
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
            List<Common.Vertix> pToPoints = GetNewPipePoints(pLine2, bFromPipe);
            if (pToPoints == null || pToPoints.Count < 1) return false;
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pToPoints[pToPoints.Count - 1].X, pToPoints[pToPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pToPoints[0].X, pToPoints[0].Y);
            }
            // Neither pipe is changed or stored before this check. If both lie on the same side of
            // the point, the method returns false and the data stays as it was.
            if (pPtFrom == null || pPtTo == null) return false;
            // The search's cursor may hand back the same row object for the second pipe, so the
            // first pipe is read again by its ObjectID before it is changed.
            RowCursor pCursor1 = await LayerWrapper.Search(pPipeLayer, nOID1);
            if (pCursor1 == null || !pCursor1.MoveNext()) return false;
            pFeature1 = (Feature)pCursor1.Current;

            // The upstream pipe now ends at the new upstream junction, and the downstream pipe
            // starts at the new downstream junction. The far end of each pipe keeps its old node.
            if (bFromPipe1) pAsset1.ToNodeId = sFromID;
            else pAsset1.FromNodeId = sToID;
            if (bFromPipe) pAsset2.ToNodeId = sFromID;
            else pAsset2.FromNodeId = sToID;
            // Each feature gets the shortened shape built from its own vertex list and is stored
            // straight away.
            pFeature1.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPoints)));
            pFeature1.Store();
            pFeature2.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPoints)));
            pFeature2.Store();

            // Unlike the first overload, the pump has only its two end vertices; the point itself
            // is not one of them.
            List<Common.Vertix> pPoints = new List<Common.Vertix>();
            pPoints.Add(new Common.Vertix(pPtFrom.X, pPtFrom.Y, 0));
            pPoints.Add(new Common.Vertix(pPtTo.X, pPtTo.Y, 0));

            Pump pPump = (Pump)pNewAsset;
            pPump.FromNodeId = sFromID;
            pPump.ToNodeId = sToID;
            pPump.Points = pPoints;
            pRowCursor.Dispose();

            // Each junction is added to the model and then written to the junction feature class
            // with the same ID and position.
            pModelInfo.Junctions.Add(new Junction { AssetId = sFromID, X = pPtFrom.X, Y = pPtFrom.Y });
            pModelInfo.Junctions.Add(new Junction { AssetId = sToID, X = pPtTo.X, Y = pPtTo.Y });
            InsertCursor pInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
            RowBuffer rowBuffer = pJunctionFeatureClass.CreateRowBuffer();
            rowBuffer[nJunctionIDFld] = sFromID;
            rowBuffer["Shape"] = pPtFrom;
            pInsertCursor.Insert(rowBuffer);
            // The row buffer is reused, so only the ID and Shape change for the second junction. A
            // single Flush writes both rows.
            rowBuffer[nJunctionIDFld] = sToID;
            rowBuffer["Shape"] = pPtTo;
            pInsertCursor.Insert(rowBuffer);
            pInsertCursor.Flush();
            return true;
        }
 
        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions. Nothing is
        /// shown when InitAsync returns false, and ShowDialog is modal.
        /// </summary>
        static public async void ImportRainfallData()
        {
            frmImportRainfall frm = new frmImportRainfall();
            if (!await frm.InitAsync()) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: asset service, registry, pipe
        /// layer, then the native digital twin test. Only the last two failures show a message.
        /// </summary>
        static public async void LuanchImportManager()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return;

            // Missing import settings are created on the registry itself, so the dialog works on
            // the object kept there and later runs see the same settings.
            if (pRegInfo.ImportSettings is null) pRegInfo.ImportSettings = new ImportSettings();
            FeatureLayer pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }
            if (!await IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return;
            }
            frmImportManager frm = new frmImportManager();
            if (!await frm.InitAsync(pRegInfo.ImportSettings)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Returns null rather than an empty set when the registry, the layer for the asset type or
        /// its ID field is missing, so callers must check for null.
        /// </summary>
        public static async Task<HashSet<string>> GetSelectedAssetIDSet(int nAssetType)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
            if (pAssetLayer is null) return null;
            string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (string.IsNullOrEmpty(sIDField)) return null;
            return await LayerWrapper.GetSelectionIDSet(pAssetLayer, sIDField);
        }

        public static async Task<bool> AddGraphicAssetAsync(int nAssetType, string sAssetID, Geometry pGeometry, string sFromID = "", string sToID = "", Dictionary<string, object> pGISDataFields = null)
        {
            // Wraps the type and ID in an AssetInfo and passes every other argument through
            // unchanged.
            return await AddGraphicAssetAsync(new AssetInfo {AssetType = nAssetType, AssetID = sAssetID }, pGeometry, sFromID, sToID, pGISDataFields);
        }

        /// <summary>
        /// Inserts one feature for the asset into the layer mapped to its type. A null argument or
        /// registry returns false without a message, and later failures show a message before
        /// returning false. A true result only means the insert ran without throwing.
        /// </summary>
        public static async Task<bool> AddGraphicAssetAsync(AssetInfo pIDInfo, Geometry pGeometry, string sFromID = "", string sToID = "", Dictionary<string, object> pGISDataFields = null)
        {
            if (pIDInfo is null || pGeometry is null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return false;

            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (pAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return false;
            }
            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Error);
                return false;
            }
            // A negative index means the layer has no such field.
            int nIDField = await LayerWrapper.FindFieldAsync(pAssetLayer,sIDField);
            if (nIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the asset ID field.", MessageCategory.Error);
                return false;
            }
            FeatureClass pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass is null)
            {
                ServiceModule.ShowMsg("The asset layer is invalid.", MessageCategory.Error);
                return false;
            }
            await QueuedTask.Run(() => {
                InsertCursor pCursor = pFeatureClass.CreateInsertCursor();
                RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                // The extra GIS fields are written first, so the Shape, ID and Active values set
                // after them override any keys with the same names.
                if (pGISDataFields != null)
                {
                    SetRowBuffer(rowBuffer, pGISDataFields);
                }
                rowBuffer["Shape"] = pGeometry;
                rowBuffer[nIDField] = pIDInfo.AssetID;
                // Active is set to 1 only on layers that have that field.
                if (rowBuffer.FindField("Active") > -1) rowBuffer["Active"] = 1;
                // An empty sFromID writes nothing. Otherwise the mapped from-field is used when it
                // is configured and present, or else a field named FromNodeId. If neither exists,
                // the value is dropped without notice.
                if (!string.IsNullOrEmpty(sFromID))
                {
                    string sFromIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).FromIDField;
                    if (!string.IsNullOrEmpty(sFromIDField)&& rowBuffer.FindField(sFromIDField) > -1)
                    {
                        rowBuffer[sFromIDField] = sFromID;
                    }
                    else
                    {                        
                        sFromIDField = "FromNodeId";                      
                        if (rowBuffer.FindField(sFromIDField) > -1)
                            rowBuffer[sFromIDField] = sFromID;
                    }
                }
                // Follows the same rule as the from-node, falling back to a field named ToNodeId.
                if (!string.IsNullOrEmpty(sToID))
                {
                    string sToIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).ToIDField;
                    if (!string.IsNullOrEmpty(sToIDField) && rowBuffer.FindField(sToIDField) > -1)
                    {
                        rowBuffer[sToIDField] = sToID;
                    }
                    else
                    {
                        sToIDField = "ToNodeId";
                        if (rowBuffer.FindField(sToIDField) > -1)
                            rowBuffer[sToIDField] = sToID;
                    }
                }

                pCursor.Insert(rowBuffer);
                pCursor.Flush();
                // The redraw comes after Flush so that the new feature appears in the active map
                // view.
                MapView.Active.Redraw(false);
            });
            return true;
        }

        /// <summary>
        /// Assigns each pair by field name, leaving the buffer's indexer to decide what happens
        /// with a name it lacks. pDataFields must not be null; the caller checks this before
        /// calling.
        /// </summary>
        public static void SetRowBuffer(RowBuffer rowBuffer, Dictionary<string,object> pDataFields)
        {
            foreach(KeyValuePair<string, object> pair in pDataFields)
            {
                rowBuffer[pair.Key] = pair.Value;
            }
        }

        private static async Task<bool> DeleteAssetGraphicAsync(int nAssetType, string sAssetID)
        {
            // Wraps the type and ID in an AssetInfo for the overload below.
            return await DeleteAssetGraphicAsync(new AssetInfo {AssetType = nAssetType, AssetID = sAssetID});         
        }

        /// <summary>
        /// Deletes the feature whose ID field matches the asset's ID. When no feature matches,
        /// nothing is deleted and the method still returns true, so true does not mean a row was
        /// removed.
        /// </summary>
        private static async Task<bool> DeleteAssetGraphicAsync(AssetInfo pIDInfo)
        {
            if (pIDInfo is null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return false;
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (pAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return false;
            }
            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Error);
                return false;
            }
            await QueuedTask.Run(async () => {
                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer,sIDField, pIDInfo.AssetID);
                if (pFeature != null)
                {
                    pFeature.Delete();
                    MapView.Active.Redraw(false);
                }
            });
            return true;
        }

       
        
        private static async Task<bool> DeleteAssociatedLinks(AssetInfo pIDInfo)
        {
            if (pIDInfo is null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return false;
            // The registry decides which model's links are deleted. Each branch returns false when
            // its model is not loaded.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo is null) return false;

                await QueuedTask.Run(() => {
                    WaterModelWrapper.DeleteAssetLinks(pModelInfo, pIDInfo.AssetID);
                });
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo is null) return false;
                await QueuedTask.Run(() => {
                   // The result of DeleteAssetLinks is not checked, so true only says the call was
                   // made.
                   SWMMModelWrapper.DeleteAssetLinks(2, pModelInfo, pIDInfo.AssetID);
                });
            }
            return true;
        }
    
 
    }
}
