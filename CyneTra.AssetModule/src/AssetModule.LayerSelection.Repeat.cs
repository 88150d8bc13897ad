/*
 * Turns per-asset yearly failure predictions into per-year totals, and selects features on ArcGIS
 * Pro map layers by geometry or by asset ID. GetPredictedFailureArrey reads the reference year and
 * the prediction rows from the AssetService singleton and counts the flagged rows for each year
 * offset. SetLayerSelection stores a layer name in the static m_sTargetSelectionLayer and switches
 * the current tool. AddLayerSelection reads that field and returns false while it is empty, so
 * SetLayerSelection has to run first. The other selection methods walk the water or sewer layer
 * mapping that AssetRegInfo.IsWater() picks, find each layer by name through LayerWrapper and
 * select on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Controller;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using TelraTec.Model;
using Prism.Ioc;
using Prism.Modularity;
using Unity;


namespace CyneTra.AssetModule
{

    public partial class AssetModule : IModule
    {
        #region Prediction Service

        /// <summary>
        /// Builds one FailureCountInfo per predicted year, where Total is the number of prediction
        /// rows flagged for that year. The list grows in blocks: 5 entries by default, 10 when
        /// nPredictHorizon &gt; 5, 15 when &gt; 10, 20 when &gt; 15 and 30 when &gt; 20. A horizon
        /// is rounded up to the next block. For a reference year R, a horizon of 12 gives entries
        /// R+1 through R+15. Zero or negative horizons still give five entries, and any horizon
        /// above 20 gives thirty.
        /// </summary>
        public static List<FailureCountInfo> GetPredictedFailureArrey(int nPredictHorizon, bool bShowMessage = true)
        {
            try
            {
                // The reference year is read before the fetch. If AssetRegInfo is null, this
                // access throws and the catch below returns null.
                var referenceYear = AssetService.GetInstance().AssetRegInfo.ReferenceYear;
                // bShowMessage is passed straight to the fetch. A null result returns null, while
                // an empty, non-null result gives the full list of entries with every Total at
                // zero.
                var results = AssetService.GetInstance().GetMLPredictionData(bShowMessage);
                if (results == null) return null;

                var predictionResults = new List<FailureCountInfo>();
                // Year offset k counts rows whose PredictionK flag is true. The flags are read
                // independently, so one asset can be counted in several years.
                var filterResults = results.Where(x => x.Prediction1).ToList();
                predictionResults.Add(new FailureCountInfo { Year = referenceYear + 1, Total = filterResults.Count() });
                filterResults = results.Where(x => x.Prediction2).ToList();
                predictionResults.Add(new FailureCountInfo { Year = referenceYear + 2, Total = filterResults.Count() });
                filterResults = results.Where(x => x.Prediction3).ToList();
                predictionResults.Add(new FailureCountInfo { Year = referenceYear + 3, Total = filterResults.Count() });
                filterResults = results.Where(x => x.Prediction4).ToList();
                predictionResults.Add(new FailureCountInfo { Year = referenceYear + 4, Total = filterResults.Count() });
                filterResults = results.Where(x => x.Prediction5).ToList();
                predictionResults.Add(new FailureCountInfo { Year = referenceYear + 5, Total = filterResults.Count() });
                // Each threshold is a strict greater-than, so a horizon of exactly 5, 10, 15 or 20
                // stops at that block.
                if (nPredictHorizon > 5)
                {
                    filterResults = results.Where(x => x.Prediction6).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 6, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction7).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 7, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction8).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 8, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction9).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 9, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction10).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 10, Total = filterResults.Count() });
                }
                if (nPredictHorizon > 10)
                {
                    filterResults = results.Where(x => x.Prediction11).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 11, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction12).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 12, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction13).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 13, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction14).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 14, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction15).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 15, Total = filterResults.Count() });
                }
                if (nPredictHorizon > 15)
                {
                    filterResults = results.Where(x => x.Prediction16).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 16, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction17).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 17, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction18).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 18, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction19).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 19, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction20).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 20, Total = filterResults.Count() });
                }
                // This last block adds ten years at once, and no flag beyond Prediction30 is read,
                // so the list never extends past reference year + 30.
                if (nPredictHorizon > 20)
                {
                    filterResults = results.Where(x => x.Prediction21).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 21, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction22).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 22, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction23).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 23, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction24).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 24, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction25).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 25, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction26).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 26, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction27).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 27, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction28).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 28, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction29).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 29, Total = filterResults.Count() });
                    filterResults = results.Where(x => x.Prediction30).ToList();
                    predictionResults.Add(new FailureCountInfo { Year = referenceYear + 30, Total = filterResults.Count() });
                }
                
                return predictionResults;
            }
            catch (Exception)
            {
                // Every exception becomes null, so callers cannot tell a failure from missing
                // prediction data.
                return null;
            }
            
        }

        #endregion
        #region Layer Selection

        /// <summary>
        /// The layer name is kept in a static field that AddLayerSelection reads later.
        /// SetCurrentToolAsync is not awaited, so this method returns before the tool switch
        /// finishes.
        /// </summary>
        public static void SetLayerSelection(string sLayer)
        {
            m_sTargetSelectionLayer = sLayer;
            ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddLayerSelection");
        }

        /// <summary>
        /// Selects features of the single layer named in m_sTargetSelectionLayer. Returns false
        /// when the geometry is null, no layer name is stored, or the layer is missing or hidden.
        /// Otherwise it returns true after the select, without checking whether anything was
        /// selected.
        /// </summary>
        public static async Task<bool> AddLayerSelection(ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;

            if (string.IsNullOrEmpty(m_sTargetSelectionLayer)) return false;

            var pSearchGeo = pGeometry;
            var nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects;
            // A clicked point is buffered by 3 units of its spatial reference, so the search uses
            // an area rather than a bare point. The Touch selection method only changes the
            // relation for non-point geometries, because the point branch is tested first.
            if (pGeometry is ArcGIS.Core.Geometry.MapPoint)
            {
                pSearchGeo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else if (ArcGIS.Desktop.Mapping.SelectionEnvironment.SelectionMethod == ArcGIS.Desktop.Mapping.SelectionMethod.Touch)
            {
                nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Touches;
            }

            var pLayer = LayerWrapper.GetFeatureLayer(m_sTargetSelectionLayer);
            if (pLayer == null) return false;

            if (!pLayer.IsVisible) return false;

            if (bAddAsset)
            {
                // A non-negative nOverwriteCombineMethod is cast directly to
                // SelectionCombinationMethod, so it must be a defined value of that enum. The
                // default of -1 uses the user's current combination method from
                // SelectionEnvironment.
                if (nOverwriteCombineMethod >= 0)
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", (ArcGIS.Desktop.Mapping.SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                else
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod, nSpatilRelate);
            }
            else
            {
                // XOR toggles selection state: features under the geometry that are already
                // selected are removed, and any that are not selected yet become selected.
                await LayerWrapper.Select(pLayer, pSearchGeo, "", ArcGIS.Desktop.Mapping.SelectionCombinationMethod.XOR, nSpatilRelate);
            }
                
            return true;
        }

        /// <summary>
        /// Uses the same geometry search and combination rules as AddLayerSelection, applied to
        /// every mapped layer of the current network type instead of one named layer. Missing or
        /// hidden layers are skipped. The method returns true once registration info exists, even
        /// if no layer was selected on.
        /// </summary>
        public static async Task<bool> AddSelection(ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            var pSearchGeo = pGeometry;
            var nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects;
            if (pGeometry is ArcGIS.Core.Geometry.MapPoint)
            {
                pSearchGeo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else if (ArcGIS.Desktop.Mapping.SelectionEnvironment.SelectionMethod == ArcGIS.Desktop.Mapping.SelectionMethod.Touch)
            {
                nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Touches;
            }

            // Any network that IsWater() does not report as water falls back to the sewer mapping.
            var layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (var info in layerMappingInfos)
            {
                var pLayer = LayerWrapper.GetFeatureLayer(info.LayerName);
                if (pLayer == null) continue;
                if (!pLayer.IsVisible) continue;

                if (bAddAsset)
                {
                    if (nOverwriteCombineMethod >= 0)
                        await LayerWrapper.Select(pLayer, pSearchGeo, "", (ArcGIS.Desktop.Mapping.SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                    else
                        await LayerWrapper.Select(pLayer, pSearchGeo, "", ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod, nSpatilRelate);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", ArcGIS.Desktop.Mapping.SelectionCombinationMethod.XOR, nSpatilRelate);
                }
            }

            return true;
        }

        /// <summary>
        /// Selects features whose asset IDs appear in pSelectionInfo, layer by layer for the
        /// current network type. Layers are skipped when they are missing, have no IDs for their
        /// asset type, have no ID field, or have no features whose ID matches. Returns false only
        /// when the selection info or registration info is null.
        /// </summary>
        public static async Task<bool> AddSelection(SelectionInfo pSelectionInfo, bool bAddAsset = true)
        {
            if (pSelectionInfo == null) return false;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            var layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (var info in layerMappingInfos)
            {
                var pLayer = LayerWrapper.GetFeatureLayer(info.LayerName);
                if (pLayer == null)
                {
                    continue;
                }

                var pAssetIDList = pSelectionInfo.GetAssetIDs(info.assetType);
                if (pAssetIDList == null || pAssetIDList.Count < 1)
                {
                    continue;
                }

                var sIDField = info.IDField;
                if (string.IsNullOrEmpty(sIDField))
                {
                    continue;
                }

                // Each pair holds an object ID in Item1 and the asset ID read from sIDField in
                // Item2, as the join below uses them.
                var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                if (pAssetSelection == null || pAssetSelection.Count < 1)
                {
                    continue;
                }

                // Maps asset IDs to object IDs. For example, pairs (10,"A"), (11,"B"), (12,"A")
                // and IDs ["A","C"] give [10,12], and "C" is dropped. A duplicated ID repeats
                // matches: ["A","A"] gives [10,10,12,12].
                var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
                if (pObjectIDList == null || pObjectIDList.Count < 1)
                {
                    continue;
                }

                // There is no override here, so the user's combination method applies when adding,
                // and XOR is used when removing.
                if (bAddAsset)
                    await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
                else
                    await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.XOR);
            }
            return true;
        }

        /// <summary>
        /// Selects features by a plain list of asset IDs, using only layers whose node
        /// classification matches bIsNode. It returns false only for a null or empty ID list or
        /// missing registration info, and true even when nothing matched.
        /// </summary>
        public static async Task<bool> AddAssetListSelection(bool bIsNode, List<string> pAssetIDList, bool bAddAsset = true)
        {
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return false;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            var layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (var info in layerMappingInfos)
            {
                // A layer is used only when its asset type's node status equals bIsNode. This
                // keeps node IDs from being matched against non-node layers, and the other way
                // round.
                if (pAssetReginfo.IsNode(info.assetType, true) != bIsNode)
                {
                    continue;
                }

                var sIDField = info.IDField;
                if (string.IsNullOrEmpty(sIDField))
                {
                    continue;
                }

                var pLayer = LayerWrapper.GetFeatureLayer(info.LayerName);
                if (pLayer == null)
                {
                    continue;
                }

                // The ID field is checked before the layer lookup here, which is the reverse of
                // the order in AddSelection. The result is the same either way, since both cases
                // just skip the layer.
                var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                if (pAssetSelection == null || pAssetSelection.Count < 1)
                {
                    continue;
                }

                // Uses the same join as AddSelection: only asset IDs present on this layer produce
                // object IDs, and duplicates in pAssetIDList repeat them.
                var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
                if (pObjectIDList == null || pObjectIDList.Count < 1)
                {
                    continue;
                }

                if (bAddAsset)
                    await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
                else
                    await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.XOR);
            }
            // The true result only means the loop ran; it does not mean any feature was selected.
            return true;
        }

        #endregion

    }
}
