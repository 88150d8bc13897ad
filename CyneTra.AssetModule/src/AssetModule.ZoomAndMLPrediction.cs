/*
 * Selects, zooms to and looks up sewer and water assets on the active ArcGIS Pro map, and drives
 * the pipe failure-prediction workflow. Layer names and ID fields come from the asset registry
 * (AssetService.AssetRegInfo), which switches between water and sewer types, and feature reads and
 * writes go through LayerWrapper and QueuedTask.Run. For prediction, PredictArea calls
 * PredictInput to narrow the registry's ML rows to pipes inside an optional area, keeps one row
 * per asset, writes prediction.csv and AssetFailureAges.json, launches the external predictor and
 * then checks for ModelResult.json. UpdateMLFailureResultAsync writes a list of model results into
 * the FailurePredict field as 0 or 1, and ColorCodeFailurePrictionAsync draws that field as "Not
 * Failed" or "Failed".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Returns true only when the list for the given sewer type is non-null, non-empty and
        /// holds no item whose AssetId equals sID. A null model, an empty or null list, or a type
        /// not in the switch all give false. Example: Junctions holding "J1" and "J2" gives true
        /// for "J3" and false for "J1"; an empty Junctions list gives false for any ID.
        /// </summary>
        private static bool SkipAssetReading(SWMMModelInfo pModelInfo, string sID, int nAssetType)
        {
            // Skip the asset that has been loaded
            if (pModelInfo == null)
                return false;
            // nAssetType is compared against SewerAssetType values only, so water asset types end
            // up in the default branch and return false.
            switch (nAssetType)
            {
                case (int)SewerAssetType.Junction:
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                        return false;
                    return (!pModelInfo.Junctions.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Outfall:
                    if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count < 1)
                        return false;
                    return (!pModelInfo.Outfalls.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Divider:
                    if (pModelInfo.Dividers == null || pModelInfo.Dividers.Count < 1)
                        return false;
                    return (!pModelInfo.Dividers.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Storage:
                    if (pModelInfo.Storages == null || pModelInfo.Storages.Count < 1)
                        return false;
                    return (!pModelInfo.Storages.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Conduit:
                    if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                        return false;
                    return (!pModelInfo.Conduits.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Pump:
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1)
                        return false;
                    return (!pModelInfo.Pumps.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Orifice:
                    if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1)
                        return false;
                    return (!pModelInfo.Orifices.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Weir:
                    if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1)
                        return false;
                    return (!pModelInfo.Weirs.Any(p => p.AssetId == sID));
                case (int)SewerAssetType.Outlet:
                    if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1)
                        return false;
                    return (!pModelInfo.Outlets.Any(p => p.AssetId == sID));
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Finds one feature of the given asset type at or near pGeo and returns its AssetInfo with
        /// AssetType set, or null after an error message. When sLayerName is empty, both the layer
        /// name and the ID field come from the registry mapping, so any sIDField the caller passed
        /// is replaced. The remaining options (zoom, flash, attribute and ID reading, spatial
        /// relation, search distance, where clause) are passed unchanged to
        /// LayerWrapper.SelectFeature.
        /// </summary>
        public async static Task<CyneTra.Core.Info.AssetInfo> SelectElementAsync(int nAssetType, string sLayerName, string sIDField, ArcGIS.Core.Geometry.Geometry pGeo, bool bZoom = false, bool bFlash = true, bool bReadAttributes = true, bool bReadID = true, ArcGIS.Core.Data.SpatialRelationship nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects,
            double rSrearchDistance = -1, string sWhereClause = "")
        {
            // Keeps the name the caller passed before it may be replaced below; the barrier-layer
            // message uses this value, so it can be empty there when the name came from the
            // registry.
            string sLayerNameEx = sLayerName;
            if (string.IsNullOrEmpty(sLayerName))
            {
                CyneTra.Core.Info.LayerMappingInfo pAsset = CyneTra.Application.AssetService.GetInstance().AssetRegInfo?.LayerMappingInfo(nAssetType);
                if (pAsset == null)
                    return null;
                sLayerName = pAsset.LayerName;
                sIDField = pAsset.IDField;
            }
          
            // A name with no matching feature layer leads to one of two errors: a barrier layer
            // with that name gets a "can not operate" message, and no layer at all gets a "make
            // sure the layer exists" message. Both return null.
            ArcGIS.Desktop.Mapping.FeatureLayer flay = LayerWrapper.GetLayerByCustomName(sLayerName);
            if (flay == null)
            {
                ArcGIS.Desktop.Mapping.BarrierLayer blay = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ArcGIS.Desktop.Mapping.BarrierLayer>(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayerName, true)));
                if (blay == null)
                {
                    ServiceModule.ShowMsg("Please make sure layer \"" + sLayerName + "\" exists in current active map and layer name has not been changed.", MessageCategory.Error, null);
                    return null;
                }
                ServiceModule.ShowMsg($"Sorry, but we can not operate on the \"{sLayerNameEx}\".", MessageCategory.Error, null);
                return null;
            }
            else
            {
              
                // The search geometry is projected into the layer's spatial reference first, so a
                // point captured in map coordinates is compared with features in the same
                // coordinate system as the layer.
                ArcGIS.Core.Geometry.Geometry pSearchGeo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Project(pGeo, flay.GetSpatialReference());
                CyneTra.Core.Info.AssetInfo pAssetInfo = await LayerWrapper.SelectFeature(flay, pSearchGeo, nSpatilRelate, sWhereClause, bZoom, bFlash, bReadAttributes, sIDField, bReadID, rSrearchDistance);
                if (pAssetInfo == null)
                {
                  ServiceModule.ShowMsg(string.Format("Could not find {0} near selected location!", AssetService.GetInstance().AssetRegInfo?.GetAssetTypeName(nAssetType)), MessageCategory.Error, null);
                  return null;
                }
                // SelectFeature does not take the asset type, so it is stamped on the result here
                // for callers that dispatch on it.
                pAssetInfo.AssetType = nAssetType;
                return pAssetInfo;
            }

          }

        /// <summary>
        /// Selects a feature by ID value in the layer for the asset type and returns it, or null
        /// when there is no registry or no layer. The ID field name comes from the registry's
        /// mapping for the same type.
        /// </summary>
        public static async Task<ArcGIS.Core.Data.Feature> SelectAssetByID(int nAssetType, string sID, bool bZoom = false, bool bFlash = true)
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;
            ArcGIS.Desktop.Mapping.FeatureLayer layer = GetAssetLayer(nAssetType);
            if (layer == null)
                return null;
            return await LayerWrapper.SelectFeatureByID(layer, pAssetReginfo.LayerMappingInfo(nAssetType).IDField, sID, bZoom, bFlash);
        }

        /// <summary>
        /// Maps each asset ID to a display label: its model description when present and non-empty,
        /// otherwise the ID itself. The description table comes from the water model or the SWMM
        /// model, depending on the registry, and nAssetType is cast to that network's enum. Labels
        /// are kept unique by adding "(ID)" to repeats, and sCompareDescript, if given, counts as
        /// already taken. Example: P1 and P2 both described "Main St" give "Main St" and "Main
        /// St(P2)"; with sCompareDescript "Main St", P1 becomes "Main St(P1)" as well.
        /// </summary>
        public static Dictionary<string, string> GetDescriptLabelDictionary(int nAssetType, List<string> pIDList, string sCompareDescript = "")
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();
            // Each early return gives an empty dictionary rather than null, so callers can
            // enumerate the result without checks.
            if (pIDList == null || pIDList.Count < 1)
                return retDict;
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return retDict;
            Dictionary<string, string> pDescription = null;
            if (pAssetReginfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return retDict;
                pDescription = pModelInfo.GetDescriptionDictionary((WaterAssetType)nAssetType);
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return retDict;
                pDescription = pModelInfo.GetDescriptionDictionary((SewerAssetType)nAssetType);
            }
            if (pDescription == null)
                return retDict;
            // Holds the labels handed out so far. Suffixed labels are not added, so a third "Main
            // St" also gets its own "(ID)" suffix rather than a longer one.
            HashSet<string> pDescriptSet = new HashSet<string>();
            if(!string.IsNullOrEmpty(sCompareDescript))
                pDescriptSet.Add(sCompareDescript);
            foreach (string sID in pIDList)
            {
                // Null or empty IDs are skipped and never appear as keys.
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sTmpDescript = sID;
                if(pDescription.ContainsKey(sID))
                {
                    if(!string.IsNullOrEmpty(pDescription[sID]))
                        sTmpDescript = pDescription[sID];
                }
                // If the same ID is listed twice, its first label is already in the set, so the
                // second pass overwrites the entry with the suffixed form, e.g. "Main St(P1)".
                if (pDescriptSet.Contains(sTmpDescript))
                    sTmpDescript = sTmpDescript + "(" + sID + ")";
                else
                    pDescriptSet.Add(sTmpDescript);
                retDict[sID] = sTmpDescript;
            }
            return retDict;
        }

       /// <summary>
       /// Returns the shape of the pipe with the given ID, or null when no feature matches. The
       /// selection runs without zoom or flash, and GetShape is read inside QueuedTask.Run because
       /// ArcGIS Pro feature access belongs on its main CIM thread.
       /// </summary>
       public async static Task<ArcGIS.Core.Geometry.Geometry> GetPipeGeometry(string sID)
        {
            ArcGIS.Core.Data.Feature pFeature = await SelectPipeByID(sID, false, false);
            if (pFeature == null)
                return null;
            return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                return pFeature.GetShape();
            });
        }

       /// <summary>
       /// Chooses the pipe type for the current network, WaterAssetType.Pipe for water and
       /// SewerAssetType.Conduit for sewer, then selects by ID through SelectAssetByID.
       /// </summary>
       public static async Task<ArcGIS.Core.Data.Feature> SelectPipeByID(string sID, bool bZoom = false, bool bFlash = true)
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;
            int nPipeAssetType = pAssetReginfo.IsWater() ? (int)WaterAssetType.Pipe : (int)CyneTra.Core.Common.SewerAssetType.Conduit;
            return await SelectAssetByID(nPipeAssetType, sID, bZoom, bFlash);
        }
        
        /// <summary>
        /// Zooms the active map to the geometry after buffering it by 5 units of its spatial
        /// reference and then widening the buffer's extent. Buffering gives a point or a straight
        /// line a non-zero extent, so the zoom does not collapse to a single spot.
        /// </summary>
        public static void ZoomToGeometry(ArcGIS.Core.Geometry.Geometry pGeo)
        {
            if (pGeo == null)
                return;
            ArcGIS.Core.Geometry.Geometry pBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeo, 5);
            if (pBuffer == null)
                return;
            // Expand is called with asRatio false, so the amounts are map units equal to 20% of
            // the width and height. Example: a buffered extent 100 wide and 40 tall is expanded by
            // 20 and 8.
            ArcGIS.Core.Geometry.Envelope pEnvelope = pBuffer.Extent.Expand(pBuffer.Extent.Width * 0.2, pBuffer.Extent.Height * 0.2, false);
            ArcGIS.Desktop.Mapping.MapView.Active.ZoomTo(pEnvelope);
        }

        /// <summary>
        /// Zooms to an extent widened the same way as ZoomToGeometry but without buffering, so an
        /// envelope with zero width or height gets no padding on that axis. Nothing happens without
        /// an active map view or with a null extent.
        /// </summary>
        public static void ZoomTo(ArcGIS.Core.Geometry.Envelope pExtent)
        {
            if (ArcGIS.Desktop.Mapping.MapView.Active == null)
                return;
            if (pExtent == null)
                return;
            ArcGIS.Core.Geometry.Envelope pEnvelope = pExtent.Expand(pExtent.Width * 0.2, pExtent.Height * 0.2, false);
            ArcGIS.Desktop.Mapping.MapView.Active.ZoomTo(pEnvelope);
        }

        /// <summary>
        /// Returns the first feature layer in the active map, searched through group layers as
        /// well, whose name matches the registry's pipe layer name. It returns null when no map
        /// view is active, and it shows a message box only when the mapped name is empty, not when
        /// no layer matches.
        /// </summary>
        public static ArcGIS.Desktop.Mapping.FeatureLayer GetPipeLayer()
        {
            if (ArcGIS.Desktop.Mapping.MapView.Active == null)
                return null;
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Could not find pipe layer.");
                return null;
            }
            return System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ArcGIS.Desktop.Mapping.FeatureLayer>(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true)));
        }

        /// <summary>
        /// Same lookup as GetPipeLayer for the junction layer name, but it reads MapView.Active
        /// without checking it first.
        /// </summary>
        public static ArcGIS.Desktop.Mapping.FeatureLayer GetJunctionLayer()
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            string sAssetLayer = pAssetReginfo.GetJunctionLayerMappingInfo().LayerName; //juncton
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Could not find asset data.");
                return null;
            }
            return System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ArcGIS.Desktop.Mapping.FeatureLayer>(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true)));
        }

        /// <summary>
        /// Subcatchments exist only for sewer networks, so a water registry returns null at once
        /// with no message.
        /// </summary>
        public static ArcGIS.Desktop.Mapping.FeatureLayer GetSubcatchmentLayer()
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.IsWater())
                return null;
            string sAssetLayer = pAssetReginfo.GetSubcatchmentLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Could not find asset data.");
                return null;
            }
            return System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ArcGIS.Desktop.Mapping.FeatureLayer>(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true)));
        }

       

        /// <summary>
        /// Returns the ML input rows used for failure prediction. Without a geometry it returns the
        /// full list from AssetService.GetFailurePredictionModelData. With a geometry it returns
        /// only the rows whose AssetId matches the ID of a pipe feature intersecting that geometry,
        /// in cursor order. Each missing setting or layer ends with a message box and null, which
        /// PredictArea treats as failure.
        /// </summary>
        public static async Task<List<CyneTra.Core.ML.MLModelInput>> PredictInput(ArcGIS.Core.Geometry.Geometry pGeometry = null)
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Could not find asset data.");
                return null;
            }
            string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                System.Windows.Forms.MessageBox.Show("Could not find asset ID field.");
                return null;
            }
            ArcGIS.Desktop.Mapping.FeatureLayer assetlayer = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ArcGIS.Desktop.Mapping.FeatureLayer>(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true)));
            if (assetlayer == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not open asset data.");
                return null;
            }
            // The table definition is fetched before the geometry check, so it is read even when
            // the whole list is returned unfiltered.
            ArcGIS.Core.Data.TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);
            List<CyneTra.Core.ML.MLModelInput> pMLList = CyneTra.Application.AssetService.GetInstance().GetFailurePredictionModelData();
            ArcGIS.Core.Data.RowCursor pAssetCursor = null;
            if (pGeometry == null)
            {
                return pMLList;
            }
            else
            {
                // "1=1" matches every row, so only the spatial filter limits the features
                // returned.
                pAssetCursor = await LayerWrapper.Search(assetlayer, pGeometry, "1=1", ArcGIS.Core.Data.SpatialRelationship.Intersects);


                List<CyneTra.Core.ML.MLModelInput> pMLPredictList = new List<CyneTra.Core.ML.MLModelInput>();
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    // The ID field is looked up by name on each call; a missing field gives -1,
                    // every ID stays empty and the result is an empty list, not null.
                    int nAssetIDIndex = pAssetDefinition.FindField(sIDField);
                    while (pAssetCursor.MoveNext())
                    {
                        ArcGIS.Core.Data.Row row = pAssetCursor.Current;
                        string sID = "";
                        if (nAssetIDIndex > -1)
                            sID = (string)row[nAssetIDIndex];
                        if (!string.IsNullOrEmpty(sID))
                        {
                            // Compare the ML data
                            CyneTra.Core.ML.MLModelInput pMLRec = pMLList.Where(asset => asset.AssetId == sID).FirstOrDefault();
                            if (pMLRec != null)
                            {
                                pMLPredictList.Add(pMLRec);
                            }
                        }
                    }
                });
                return pMLPredictList;
            }
        }

        /// <summary>
        /// Gives the layer a unique-value renderer on sField: "0" is drawn with the asset type's
        /// default symbol as "Not Failed", "1" in coral as "Failed", and any other value, including
        /// null, with the default symbol as "all other values". The method contains no await, so it
        /// finishes synchronously on the calling thread; SetRenderer belongs on ArcGIS Pro's main
        /// CIM thread, which is why the overload below calls it inside QueuedTask.Run.
        /// </summary>
        public static async Task ColorCodeFailurePrictionAsync(bool bIsWater, int nAssetType, ArcGIS.Desktop.Mapping.FeatureLayer flyr, string sField = "FailurePredict")
        {
            if (flyr == null)
                return;
            // Create uniqueValueClass for all the other values.
            List<ArcGIS.Core.CIM.CIMUniqueValue> listUniqueValuesCat1 = new List<ArcGIS.Core.CIM.CIMUniqueValue>
            {
                new ArcGIS.Core.CIM.CIMUniqueValue
                {
                    // The unique values are compared as strings, so the integer 0 and 1 that
                    // UpdateMLFailureResultAsync writes are matched as "0" and "1".
                    FieldValues = new string[] {"0"}
                }
            };
            ArcGIS.Core.CIM.CIMUniqueValueClass uniqueValueClassCat1 = new ArcGIS.Core.CIM.CIMUniqueValueClass
            {
                Editable = true,
                Label = "Not Failed", // label
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType),
                Visible = true,
                Values = listUniqueValuesCat1.ToArray()
            };

            List<ArcGIS.Core.CIM.CIMUniqueValue> listUniqueValuesCat5 = new List<ArcGIS.Core.CIM.CIMUniqueValue>
            {
                new ArcGIS.Core.CIM.CIMUniqueValue
                {
                    // Only 1 is classed as "Failed" and drawn in coral. Any other value except 0,
                    // including null, falls through to the default symbol under "all other
                    // values".
                    FieldValues = new string[] {"1"}
                }
            };
            ArcGIS.Core.CIM.CIMUniqueValueClass uniqueValueClassCat5 = new ArcGIS.Core.CIM.CIMUniqueValueClass
            {
                Editable = true,
                Label = "Failed", // label
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100)),
                Visible = true,
                Values = listUniqueValuesCat5.ToArray()
            };

            // uniqueValueClasses for all the categories.
            List<ArcGIS.Core.CIM.CIMUniqueValueClass> listUniqueValueClasses = new List<ArcGIS.Core.CIM.CIMUniqueValueClass>
            {
                uniqueValueClassCat1,
                uniqueValueClassCat5,
            };
            // region1UVG - storing all the region1 category uniqueValueClass.
            ArcGIS.Core.CIM.CIMUniqueValueGroup uvg = new ArcGIS.Core.CIM.CIMUniqueValueGroup
            {
                Classes = listUniqueValueClasses.ToArray()
            };

            // All classes sit in a single group, which is how a unique-value renderer lists its
            // categories in the legend.
            List<ArcGIS.Core.CIM.CIMUniqueValueGroup> listUniqueValueGroups = new List<ArcGIS.Core.CIM.CIMUniqueValueGroup> { uvg };

            // Create the uniuqe valuer renderer.
            ArcGIS.Core.CIM.CIMUniqueValueRenderer uvr = new ArcGIS.Core.CIM.CIMUniqueValueRenderer
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType),
                Groups = listUniqueValueGroups.ToArray(),
                Fields = new string[] { sField }
            };

            // Set the renderer for the feature layer.
            flyr.SetRenderer(uvr);
        }

        /// <summary>
        /// Applies the failure renderer to the active asset layer using the registry's active asset
        /// type. Nothing happens without a registry or without an active asset layer. The inner
        /// call's task is not awaited, but since that method has no await it has finished by the
        /// time it returns.
        /// </summary>
        public static async Task ColorCodeFailurePrictionAsync(bool bIsWater)
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            int nAssetType = pRegInfo.GetActiveAssetType();
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                ArcGIS.Desktop.Mapping.FeatureLayer flyr = GetActiveAssetLayer();
                if (flyr == null)
                    return;
                ColorCodeFailurePrictionAsync(bIsWater, nAssetType, flyr);
            });
        }

       /// <summary>
       /// Writes model results into the FailurePredict field of every row of the active asset layer
       /// and returns true when all rows were stored. Each row is first cleared to null, then set
       /// to 1 if its matching result has Prediction true, or 0 if false, so rows with no result
       /// are left null and later drawn under "all other values". Any failure shows a message and
       /// returns false.
       /// </summary>
       public static async Task<bool> UpdateMLFailureResultAsync(List<TelraTec.Model.ModelResult> pResult)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer == null)
                return false;
            try
            {
                CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                string sIDField = pAssetReginfo.GetActiveAssetIDField();

                ArcGIS.Core.Data.TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);

                // The cursor comes from a search given only the layer, and is opened before the
                // queued task starts and read inside it.
                ArcGIS.Core.Data.RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    int nAssetIDIndex = pAssetDefinition.FindField(sIDField);
                    if (nAssetIDIndex < 0)
                    {
                        ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                        return false;
                    }
                    else
                    {
                        // The result field name is fixed as "FailurePredict", the same name the
                        // renderer uses by default, so the two stay in step only while both keep
                        // it.
                        int nfailurePredictFieldIdx = pAssetDefinition.FindField("FailurePredict");
                        if (nfailurePredictFieldIdx < 0)
                        {
                            ServiceModule.ShowMsg("Could not find prediction field.", MessageCategory.Error);
                            return false;
                        }
                        else
                        {
                            try
                            {
                                while (pAssetCursor.MoveNext())
                                {
                                    ArcGIS.Core.Data.Row row = pAssetCursor.Current;
                                    string sID = "";
                                    // This check is always true here, because a negative index
                                    // already returned false above.
                                    if (nAssetIDIndex > -1)
                                        sID = (string)row[nAssetIDIndex];
                                    row[nfailurePredictFieldIdx] = null;
                                    if (!string.IsNullOrEmpty(sID))
                                    {
                                        // Compare the ML data
                                        TelraTec.Model.ModelResult rec = pResult.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                        if (rec != null)
                                        {
                                            if (rec.Prediction)
                                                row[nfailurePredictFieldIdx] = 1;
                                            else
                                                row[nfailurePredictFieldIdx] = 0;
                                        }
                                    }
                                    // Each row is stored as soon as it is changed, so a failure
                                    // partway through leaves the rows stored before it updated and
                                    // the rest unchanged.
                                    row.Store();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while iterating or storing are caught inside the queued
                                // task and turned into false here; the outer catch handles errors
                                // raised while preparing the definition and cursor.
                                ServiceModule.ShowMsg("Could not update prediction data. " + ex.Message, MessageCategory.Error);
                                return false;
                            }
                            return true;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not update risk field. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Resets the label to false, the twenty numeric features to 0 and Feature21 to Feature40
        /// to the string "A". AssetId, InstallYear and AssetAge are not touched.
        /// </summary>
        public static void InitMLRec(CyneTra.Core.ML.MLModelInput pMLInput)
        {
            pMLInput.Label = false;
            pMLInput.Feature1 = 0;
            pMLInput.Feature2 = 0;
            pMLInput.Feature3 = 0;
            pMLInput.Feature4 = 0;
            pMLInput.Feature5 = 0;
            pMLInput.Feature6 = 0;
            pMLInput.Feature7 = 0;
            pMLInput.Feature8 = 0;
            pMLInput.Feature9 = 0;
            pMLInput.Feature10 = 0;
            pMLInput.Feature11 = 0;
            pMLInput.Feature12 = 0;
            pMLInput.Feature13 = 0;
            pMLInput.Feature14 = 0;
            pMLInput.Feature15 = 0;
            pMLInput.Feature16 = 0;
            pMLInput.Feature17 = 0;
            pMLInput.Feature18 = 0;
            pMLInput.Feature19 = 0;
            pMLInput.Feature20 = 0;
            // unused columns
            pMLInput.Feature21 = "A";
            pMLInput.Feature22 = "A";
            pMLInput.Feature23 = "A";
            pMLInput.Feature24 = "A";
            pMLInput.Feature25 = "A";
            pMLInput.Feature26 = "A";
            pMLInput.Feature27 = "A";
            pMLInput.Feature28 = "A";
            pMLInput.Feature29 = "A";
            pMLInput.Feature30 = "A";
            pMLInput.Feature31 = "A";
            pMLInput.Feature32 = "A";
            pMLInput.Feature33 = "A";
            pMLInput.Feature34 = "A";
            pMLInput.Feature35 = "A";
            pMLInput.Feature36 = "A";
            pMLInput.Feature37 = "A";
            pMLInput.Feature38 = "A";
            pMLInput.Feature39 = "A";
            pMLInput.Feature40 = "A";
        }

        /// <summary>
        /// Builds a new ML record from pInput by copying AssetId, InstallYear and all forty
        /// features. Because every feature is overwritten after InitMLRec, the only values left
        /// from the reset are Label, which stays false, and AssetAge, which is not copied;
        /// PredictArea sets both itself after calling this method.
        /// </summary>
        public static CyneTra.Core.ML.MLModelInput CopyMLRec(CyneTra.Core.ML.MLModelInput pInput)
        {
            CyneTra.Core.ML.MLModelInput pOutput = new CyneTra.Core.ML.MLModelInput();
            InitMLRec(pOutput);
            pOutput.AssetId = pInput.AssetId;
            pOutput.InstallYear = pInput.InstallYear;
            pOutput.Feature1 = pInput.Feature1;
            pOutput.Feature2 = pInput.Feature2;
            pOutput.Feature3 = pInput.Feature3;
            pOutput.Feature4 = pInput.Feature4;
            pOutput.Feature5 = pInput.Feature5;
            pOutput.Feature6 = pInput.Feature6;
            pOutput.Feature7 = pInput.Feature7;
            pOutput.Feature8 = pInput.Feature8;
            pOutput.Feature9 = pInput.Feature9;
            pOutput.Feature10 = pInput.Feature10;
            pOutput.Feature11 = pInput.Feature11;
            pOutput.Feature12 = pInput.Feature12;
            pOutput.Feature13 = pInput.Feature13;
            pOutput.Feature14 = pInput.Feature14;
            pOutput.Feature15 = pInput.Feature15;
            pOutput.Feature16 = pInput.Feature16;
            pOutput.Feature17 = pInput.Feature17;
            pOutput.Feature18 = pInput.Feature18;
            pOutput.Feature19 = pInput.Feature19;
            pOutput.Feature20 = pInput.Feature20;
            pOutput.Feature21 = pInput.Feature21;
            pOutput.Feature22 = pInput.Feature22;
            pOutput.Feature23 = pInput.Feature23;
            pOutput.Feature24 = pInput.Feature24;
            pOutput.Feature25 = pInput.Feature25;
            pOutput.Feature26 = pInput.Feature26;
            pOutput.Feature27 = pInput.Feature27;
            pOutput.Feature28 = pInput.Feature28;
            pOutput.Feature29 = pInput.Feature29;
            pOutput.Feature30 = pInput.Feature30;
            pOutput.Feature31 = pInput.Feature31;
            pOutput.Feature32 = pInput.Feature32;
            pOutput.Feature33 = pInput.Feature33;
            pOutput.Feature34 = pInput.Feature34;
            pOutput.Feature35 = pInput.Feature35;
            pOutput.Feature36 = pInput.Feature36;
            pOutput.Feature37 = pInput.Feature37;
            pOutput.Feature38 = pInput.Feature38;
            pOutput.Feature39 = pInput.Feature39;
            pOutput.Feature40 = pInput.Feature40;
            return pOutput;
        }

        /// <summary>
        /// Runs failure prediction for the pipes in pGeometry, or for all ML rows when it is null,
        /// and returns true only when ModelResult.json exists afterwards. It keeps one row per
        /// asset, writes prediction.csv and AssetFailureAges.json into the asset data folder, then
        /// launches the external FailurePrediction app with "Predict". The results are not read
        /// here; they are handled elsewhere.
        /// </summary>
        public static async Task<bool> PredictArea(ArcGIS.Core.Geometry.Geometry pGeometry = null)
        {
          List<CyneTra.Core.ML.MLModelInput> pMLInput = await PredictInput(pGeometry);
          if (pMLInput == null)
            return false;

          CyneTra.Core.Risk.FailurePredictionInfo pFailurePredict = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo;
          if (pFailurePredict == null)
          {
            pFailurePredict = new CyneTra.Core.Risk.FailurePredictionInfo(CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsWater());
          }
          // For rows labelled as failed, the reference year sets the age at which the prediction
          // is made.
          int nRefYear = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ReferenceYear;
          List<CyneTra.Core.ML.MLModelInput> pPredictInput = new List<CyneTra.Core.ML.MLModelInput>();
          List<TelraTec.Model.FailureAge> pAssetFailureAges = new List<TelraTec.Model.FailureAge>();
          // Sort the List by AssetId and AssetAge
          pMLInput = pMLInput.OrderBy(p => p.AssetId).ThenByDescending(x => x.AssetAge).ToList();

          string sAssetID = "";
          foreach (var item in pMLInput)
          {
            // Later rows for the same asset are skipped. Because sAssetID starts as an empty
            // string, rows with an empty AssetId are skipped too.
            if (item.AssetId == sAssetID)
            {
              sAssetID = item.AssetId;
              continue;
            }

            CyneTra.Core.ML.MLModelInput pPredict = CopyMLRec(item);
            pPredict.AssetAge = item.AssetAge;
            // For a failed asset, its recorded age goes to AssetFailureAges and the prediction row
            // is moved to ReferenceYear minus InstallYear. Example: a recorded age of 30 and a
            // reference-year difference of 45 give a FailureAge of 30 and an input age of 45.
            if (item.Label)
            {
              pAssetFailureAges.Add(new TelraTec.Model.FailureAge() { AssetId = item.AssetId, AssetFailureAge = pPredict.AssetAge });
              pPredict.AssetAge = nRefYear - item.InstallYear;
            }
            pPredict.Label = item.Label;
            pPredictInput.Add(pPredict);
            sAssetID = item.AssetId;
          }
          // The CSV, the JSON and the result file all use fixed names in the same folder, so each
          // run overwrites the previous run's files.
          CyneTra.Application.AssetService.GetInstance().ProduceMLInputCSVFile(pPredictInput, CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true) + "\\prediction.csv");
          // Formatting.None writes the failure ages as compact JSON on one line; an area with no
          // failed assets writes an empty array.
          string json = Newtonsoft.Json.JsonConvert.SerializeObject(pAssetFailureAges, Newtonsoft.Json.Formatting.None);
          System.IO.File.WriteAllText(CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true) + "\\AssetFailureAges.json", json);
          LaunchCommandLineApp(MLAppType.FailurePrediction, "Predict");

          string resultJson = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true) + "\\ModelResult.json";

          // Only the result file's existence is checked, so a ModelResult.json left from an
          // earlier run also passes this check.
          if (System.IO.File.Exists(resultJson) == false)
          {
            CyneTra.Application.ServiceModule.ShowMsg($"Could not find failure prediction output file: {resultJson}.", CyneTra.Core.Common.MessageCategory.Error);
            return false;
          }

          return true;
        }
    }
}
