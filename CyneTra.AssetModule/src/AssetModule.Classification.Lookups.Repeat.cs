/*
 * Gathers assets that lie near or cross a given geometry into a caller-owned dictionary keyed by
 * asset ID, maps asset IDs to class names through selection and query definitions, and reads
 * simulation output values without throwing. The two spatial lookups follow the same path: they
 * read the layer selection on the ArcGIS worker thread, search either the selected features or the
 * whole layer, and then walk the cursor on the worker thread to update SpatialFeature entries. One
 * dictionary can be passed through several calls, so hit counts and nearest distances build up
 * across them. The output readers fall back to 0 or "Open" when a time step, key or index is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using Prism.Modularity;

using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Returns false only when the search yields no cursor, and true otherwise, even after
        /// cancellation. Example: if an asset is hit at distances 12 and then 5, its entry ends
        /// with Count 2, Distance 5, and the pFieldValue of the call that found 5.
        /// </summary>
        private static async Task<bool> GetWithinDistanceAssetAsync(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, SpatialFeature> pProximityDictionary,
            ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, double rDistance, object pFieldValue = null)
        {
            RowCursor pCursor = null;
            Selection pSelection = null;
            long nSelectionCount = 0;
            int nValueFldIndex = -1;

            // Layer selection calls run inside QueuedTask because the ArcGIS Pro layer API must
            // run on its worker thread.
            await QueuedTask.Run(() =>
            {
                pSelection = pAssetLayer.GetSelection();
                nSelectionCount = pSelection.GetCount();
            });

            // When the layer has a selection, only the selected features are searched; otherwise
            // the whole layer is searched with an empty filter.
            if (pSelection is not null && nSelectionCount > 0)
            {
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, rDistance);
            }
            else
            {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, rDistance, "");
            }
            if (pCursor is null) return false;

            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pCursor;
                // The using declaration disposes the cursor when the lambda ends, including the
                // early return on cancellation.
                while (pCursor.MoveNext())
                {
                    // On cancellation, entries added so far stay in the dictionary, and the method
                    // still returns true.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    var pFeature = (Feature)pCursor.Current;

                    string sAssetID = "";
                    sAssetID = (string)pFeature[nAssetIDFldIndex];
                    // Features with a null or empty asset ID are skipped, so they never get an
                    // entry.
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    ArcGIS.Core.Geometry.Geometry pFCGeometry = pFeature.GetShape();

                    try
                    {

                        double rValDistance = rDistance;

                        // Spatial references are compared by name. When the names differ, the
                        // feature is first projected into the search geometry's reference, so the
                        // distance is always in that geometry's units.
                        if (pGeometry.SpatialReference.Name == pFCGeometry.SpatialReference.Name)
                        {
                            rValDistance = GeometryEngine.Instance.Distance(pGeometry, pFCGeometry);

                        }
                        else
                        {
                            pFCGeometry = GeometryEngine.Instance.Project(pFCGeometry, pGeometry.SpatialReference);

                            rValDistance = GeometryEngine.Instance.Distance(pGeometry, pFCGeometry);

                        }

                        // A repeated hit always increments Count. Distance and FeatureValue are
                        // replaced only when the new distance is strictly smaller, so on a tie the
                        // earlier value is kept.
                        if (pProximityDictionary.ContainsKey(sAssetID))
                        {
                            pProximityDictionary[sAssetID].Count++;
                            if (pProximityDictionary[sAssetID].Distance > rValDistance)
                            {
                                pProximityDictionary[sAssetID].Distance = rValDistance;
                                pProximityDictionary[sAssetID].FeatureValue = pFieldValue;
                            }
                        }
                        else
                        {
                            pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = rValDistance, FeatureValue = pFieldValue });
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in projection or distance skips only this feature and leaves
                        // its dictionary entry unchanged.
                        continue;
                    }

                }
            });


            return true;
        }

        /// <summary>
        /// Records features that intersect the geometry. New entries get Distance 0, and existing
        /// entries only have Count incremented, so their distance and value stay as they were.
        /// Unlike the distance lookup, this loop does not check for cancellation.
        /// </summary>
        private static async Task<bool> GetCrossingAssetAsync(Dictionary<string, SpatialFeature> pProximityDictionary,
           ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, object pFieldValue = null)
        {
            RowCursor pCursor = null;
            Selection pSelection = null;
            long nSelectionCount = 0;

            await QueuedTask.Run(() =>
            {
                pSelection = pAssetLayer.GetSelection();
                nSelectionCount = pSelection.GetCount();
            });

            if (pSelection is not null && nSelectionCount > 0)
            {
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, "", SpatialRelationship.Intersects);
            }
            else
            {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, "", SpatialRelationship.Intersects);
            }
            if (pCursor is null) return false;

            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pCursor;
                while (pCursor.MoveNext())
                {

                    var pFeature = (Feature)pCursor.Current;

                    string sAssetID = "";
                    sAssetID = (string)pFeature[nAssetIDFldIndex];
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    if (pProximityDictionary.ContainsKey(sAssetID))
                    {
                        pProximityDictionary[sAssetID].Count++;

                    }
                    else
                    {
                        pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = 0, FeatureValue = pFieldValue });
                    }

                }
            });


            return true;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions. Items with
        /// no classes get a classification created with the fixed argument 5, one item at a time.
        /// </summary>
        private static async void EnforceClassificationAsync(bool bIsWater, List<COFItemInfo> pLOFCOFItems)
        {
            foreach (var pItem in pLOFCOFItems)
            {

                if (pItem.Classes is null || pItem.Classes.Count == 0)
                {
                    await CreateClassification(bIsWater, pItem, 5);
                }

            }
        }

        /// <summary>
        /// Walks the COF item's classes in order and returns the name of the first SelectionInfo
        /// that contains the asset. Class names with no matching SelectionInfo are skipped. Returns
        /// an empty string when nothing matches or pCOFInfo is null.
        /// </summary>
        private static string GetSelectionNameByAssetID(int nAssetType, string sAssetID, List<SelectionInfo> pSelectionInfos, COFItemInfo pCOFInfo)
        {
            string sClassName = "";

            if (pCOFInfo is not null)
            {

                foreach (ClassInfo pClassInfo in pCOFInfo.Classes)
                {
                    var pSelInfo = pSelectionInfos.FirstOrDefault(p => p.Name == pClassInfo.Class);
                    if (pSelInfo is null) continue;

                    if (pSelInfo.ContainsAsset(nAssetType, sAssetID) == true)
                    {
                        return pSelInfo.Name;
                    }

                }
            }

            return sClassName;
        }

        /// <summary>
        /// Works the same way as the selection lookup, but membership is tested by asset ID alone
        /// through QueryInfo.
        /// </summary>
        private static string GetQueryNameByAssetID(string sAssetID, List<QueryInfo> pQueryInfos, COFItemInfo pCOFInfo)
        {
            string sClassName = "";

            if (pCOFInfo is not null)
            {

                foreach (var pClassInfo in pCOFInfo.Classes)
                {
                    var pSelInfo = pQueryInfos.FirstOrDefault(p => p.Name == pClassInfo.Class);
                    if (pSelInfo is null) continue;

                    if (pSelInfo.ContainsAsset(sAssetID) == true)
                    {
                        return pSelInfo.Name;
                    }

                }
            }

            return sClassName;
        }

        /// <summary>
        /// Returns null for a null or empty list. Otherwise it returns the distinct, non-empty
        /// class names of ModelExpression items only, which may be an empty set.
        /// </summary>
        private static HashSet<string> GetLOFCOFQueryList(List<COFItemInfo> pLOFCOFItems)
        {
            if (pLOFCOFItems is null || pLOFCOFItems.Count < 1) return null;

            var pQueryList = new HashSet<string>();

            foreach (var pItem in pLOFCOFItems)
            {
                if (pItem.COFType != COFType.ModelExpression) continue;

                if (pItem.Classes is null || pItem.Classes.Count < 1)
                {
                    continue;
                }
                foreach (var pClass in pItem.Classes)
                {
                    if (string.IsNullOrEmpty(pClass.Class)) continue;

                    if (!pQueryList.Contains(pClass.Class))
                    {
                        pQueryList.Add(pClass.Class);
                    }
                }
            }

            return pQueryList;
        }

        /// <summary>
        /// Returns 0 for missing output, a time step at or beyond the count, or a missing parameter
        /// key. Example: with 3 time steps, nTimeStep 3 gives 0. A negative time step passes the
        /// guard, and its exception is caught and also gives 0.
        /// </summary>
        private static double GetOutputValue(List<Dictionary<string, float>> pOutput, string sParameter, int nTimeStep)
        {
            if (pOutput is null || pOutput.Count <= nTimeStep) return 0;
            try
            {
                return (double)pOutput[nTimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        private static double GetSummaryValue(double[] pSummary, int nFldIndex)
        {
            // The guard lets nFldIndex equal to Length through, but the out-of-range access is
            // caught and still gives 0.
            if (pSummary is null || pSummary.Length < nFldIndex) return 0;
            try
            {
                return (double)pSummary[nFldIndex];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reports "Closed" only when the Status value at that step is exactly 0. A missing step or
        /// Status key leaves it "Open".
        /// </summary>
        private static string GetOutputLinkStatus(List<Dictionary<string, float>> pOutput, int nTimeStep)
        {
            string sStatus = "Open";

            if (pOutput is null || pOutput.Count <= nTimeStep) return sStatus;
            try
            {
                if ((float)pOutput[nTimeStep]["Status"] == 0) sStatus = "Closed";
            }
            catch
            {
                return sStatus;
            }

            return sStatus;
        }
    }
}
