/*
 * Rebuilds the map's asset feature layers from the in-memory hydraulic model, writing one feature
 * per model asset through an insert cursor on each mapped layer. The registration info picks one
 * of two branches. The water branch walks asset types from junction to pipe, and the sewer branch
 * walks them from junction to raingage. For both, a type's layer name and ID field come from the
 * same registration lookup, keyed by the type's integer value. All geodatabase work runs inside
 * QueuedTask.Run, and every asset loop reports percentages to the caller's progress object and
 * polls it for cancellation. When the registration asks to preserve geodata, existing layer
 * attributes are read before any delete and copied into each matching new row, and old rows no
 * asset matched can be written back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using Prism.Events;
using Prism.Regions;
using Unity;
using Prism.Modularity;
using CyneTra.Application;
using GMap = ArcGIS.Desktop.Mapping.Map;
using GCommon = CyneTra.Core.Common;
using GCore = CyneTra.Core;
using GInfo = CyneTra.Core.Info;
using GWater = CyneTra.Core.Water;
using GSWMM = CyneTra.Core.SWMM;
using GGraph = CyneTra.Core.GraphTree;
using GAsset = CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns true only when every selected asset type was processed with no cancellation and
        /// no exception; a layer that cannot be found is reported and skipped without making the
        /// result false. An nAssetType of -1 processes every type; any other value is cast to the
        /// branch's enum and limits the run to that one type. bForceRedraw empties each processed
        /// feature class before inserting; without it the new rows are added beside whatever rows
        /// the class already holds.
        /// </summary>
        public static async Task<bool> CreateModelFeatures(GMap pMap, 
            bool bForceRedraw = false, bool bIncludeOutput = false,
            GInfo.ProgressStatusInfo pStatusInfo = null, int nAssetType = -1)
        {
            // A null map ends the call before any service is touched, returning false with no
            // message.
            if (pMap == null) return false;
            // AssetService holds one shared registration; its IsWater result decides which model,
            // which enum and which set of layers drive the whole run.
            GInfo.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = pRegInfo.IsWater();

            // bSucceeded is written from inside the queued lambdas and becomes true only on a
            // lambda's last statement, so a cancellation return or a thrown exception leaves it
            // false.
            bool bSucceeded = false;
            // nTotal and nCounter are captured by the lambdas and shared across all asset types,
            // so progress runs over the whole model instead of restarting for each layer; both
            // stay 0 when no status object is passed.
            int nTotal = 0;
            int nCounter = 0;
            // Exceptions raised on the queued thread come back through await and land in the catch
            // below, the same as ones raised on the calling side.
            try
            {
                if (bIsWater)
                {
                    // The water model comes from the ModelService singleton; if none is loaded the
                    // call returns false before any layer is touched.
                    GWater.WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                    if (pWaterModel == null) return false;
                    if (pStatusInfo != null)
                    {
                        // TotalAssets gives the progress denominator, and a non-positive count is
                        // raised to 1 so the percentage division below can never divide by zero.
                        // Integer division makes the padding vanish for fewer than 100 assets: 250
                        // becomes 250 + 2 = 252, while 80 stays 80.
                        nTotal = pWaterModel.TotalAssets();
                        if (nTotal <= 0) nTotal = 1;
                        nTotal += nTotal / 100;  // Extra 1%
                        // With the padding the asset loops stop short of 100 percent: for 250
                        // assets the last one reports 100 * 249 / 252 = 98.
                        pStatusInfo.NumberToCompute = nTotal;
                    }
                    
                    // The node lookup is built once, outside the queued task, and the same
                    // dictionary is passed to every InsertNodePoints call for the pump, valve and
                    // pipe layers.
                    Dictionary<string, GGraph.Node> pNodeDict = pWaterModel.GetNodeDictionary(false);

                    // The lambda is async because it awaits a row count. All layer lookups, reads,
                    // deletes and inserts run on the queued task, which ArcGIS Pro requires for
                    // map and geodatabase access.
                    await QueuedTask.Run(async () =>
                    {
                        // The loop steps through the enum by increment, so it relies on JUNCTION
                        // through PIPE being consecutive integers; each value is also the index
                        // passed to LayerMappingInfo.
                        for (GCommon.WaterAssetType i = GCommon.WaterAssetType.JUNCTION; i <= GCommon.WaterAssetType.PIPE; i++)
                        {
                            // With a filter such as nAssetType equal to the PIPE value, every
                            // other type is skipped before its layer is looked up, so only the
                            // pipe layer is changed and only pipes advance the shared counter.
                            if (nAssetType > -1 && i != (GCommon.WaterAssetType)nAssetType)
                                continue;
                            string sLayer = pRegInfo.LayerMappingInfo((int)i).LayerName;
                            // Passing true to FindLayers also searches inside group layers. The
                            // first FeatureLayer with that name is used, and other layer kinds
                            // sharing the name are ignored.
                            FeatureLayer? layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (layer == null)
                            {
                                // An unfound layer is reported and its type skipped; its assets
                                // never advance the counter, so the final percentage ends lower by
                                // that share of nTotal.
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", GCore.Common.MessageCategory.ERROR);
                                continue;
                            }

                            // pLayerData maps each existing ID value to a dictionary of named
                            // values that SetRowBuffer later copies into a row buffer;
                            // pAssetUpdated records which of those IDs a model asset has claimed.
                            Dictionary<string, Dictionary<string, object>> pLayerData = null;
                            Dictionary<string, bool> pAssetUpdated = null;
                            bool bExistingGISData = false;
                            // Existing attributes are read only when the registration asks to
                            // preserve geodata and this type has an ID field. A blank ID field or
                            // an empty layer leaves bExistingGISData false, and the plain insert
                            // path is used.
                            if (pRegInfo.ScenarioPreserveGeodata)
                            {
                                string sIDField = pRegInfo.LayerMappingInfo((int)i).IDField;
                                if (!string.IsNullOrWhiteSpace(sIDField))
                                {
                                    long nAssetCount = await GAsset.LayerWrapper.GetCount(layer);
                                    // The read happens before the optional delete below, so with
                                    // preservation and bForceRedraw both on, the old values
                                    // survive in memory and are copied into the freshly inserted
                                    // rows.
                                    pLayerData = GAsset.LayerWrapper.GetLayerData(layer, sIDField);
                                    bExistingGISData = pLayerData != null && pLayerData.Count > 0;
                                }
                                if (bExistingGISData)
                                {
                                    // Every existing ID starts unclaimed. Each model asset with
                                    // the same ID flips its entry to true, and entries still false
                                    // after the switch are the rows no model asset matched.
                                    pAssetUpdated = new Dictionary<string, bool>();
                                    foreach (var item in pLayerData)
                                    {
                                        pAssetUpdated[item.Key] = false;
                                    }
                                }
                            }

                            FeatureClass pFeatureClass = layer.GetFeatureClass();
                            // An empty QueryFilter matches every row, so a forced redraw clears
                            // the whole feature class, including rows whose IDs are not in the
                            // model.
                            if (bForceRedraw)
                                pFeatureClass.DeleteRows(new QueryFilter());

                            // One insert cursor serves the whole type, including the write-back
                            // pass for unclaimed rows. Inserts are flushed once at the end, and a
                            // cancellation return leaves the using block without reaching Flush.
                            using (InsertCursor pIC = pFeatureClass.CreateInsertCursor())
                            {
                                // Without existing data this single buffer is reused for every
                                // asset, and each field the case writes is overwritten for each
                                // asset. With existing data each asset gets a new buffer, so
                                // values copied for one row do not carry into the next.
                                RowBuffer pRB = pFeatureClass.CreateRowBuffer();
                                // FindField gives -1 when the layer has no Active field, and every
                                // write to it is guarded on that. Active is stored as 1 for an
                                // active asset and -1 otherwise.
                                int nActiveFld = pRB.FindField("Active");

                                // Each case feeds its own model collection into the same cursor; a
                                // null collection writes nothing for that type but still allows
                                // the write-back pass after the switch.
                                switch (i)
                                {
                                    case GCommon.WaterAssetType.JUNCTION:
                                        if (pWaterModel.Junctions != null)
                                        {
                                            foreach (var asset in pWaterModel.Junctions)
                                            {
                                                // Cancellation is checked once per asset, before
                                                // anything is written for it. The worker's event
                                                // args are marked cancelled, bSucceeded is cleared
                                                // and the lambda returns, which also abandons every
                                                // remaining asset type.
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    // Progress is reported only when the integer
                                                    // percentage rises above the highest one seen, so at
                                                    // most once per percent. With nTotal 252, counters 0
                                                    // to 2 give 0, and counter 3 gives 300 / 252 = 1,
                                                    // the first report.
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    // The counter advances after the report, so the
                                                    // percentage reflects the assets finished before
                                                    // this one.
                                                    nCounter++;
                                                }

                                                GWater.Junction pAsset = asset;
                                                // In this case the field indexes are looked up again
                                                // for each junction. FireSaftyRating is matched by
                                                // that exact name, and any index of -1 means that
                                                // value is not written.
                                                int nElvFld = pRB.FindField("Elevation");
                                                int nDmdFld = pRB.FindField("BaseDemand");
                                                int nFireRatingFld = pRB.FindField("FireSaftyRating");
                                                if (bExistingGISData)
                                                {
                                                    // An existing-data row starts from a fresh buffer. A
                                                    // matching ID copies the stored values in and claims
                                                    // the ID, while an ID not in the layer keeps the new
                                                    // buffer's defaults.
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                // Model values are set after the copy, so AssetID,
                                                // Active, Elevation, BaseDemand, FireSaftyRating and
                                                // Shape take the model's values over any stored
                                                // ones.
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                if (nElvFld >= 0) pRB[nElvFld] = pAsset.Elevation;
                                                if (nDmdFld >= 0) pRB[nDmdFld] = pAsset.BaseDemand;
                                                if (nFireRatingFld >= 0) pRB[nFireRatingFld] = pAsset.FireSaftyRating;
                                                // The point is built from the asset's X and Y alone;
                                                // no spatial reference is passed to the builder.
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                // Each Insert adds one row from the buffer's current
                                                // values, which is why the same buffer can be
                                                // refilled for the next asset; the inserts reach the
                                                // feature class at the Flush after the switch.
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Tanks carry only the ID, the Active flag and a point shape
                                    // here. Other columns keep what SetRowBuffer copied, or the
                                    // buffer defaults for IDs with no stored row.
                                    case GCommon.WaterAssetType.TANK:
                                        if (pWaterModel.Tanks != null)
                                        {
                                            foreach (var asset in pWaterModel.Tanks)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GWater.Tank pAsset = asset;
                                                // Same per-row rule as junctions: a fresh buffer
                                                // whenever existing data is present, so stored
                                                // values copied for one tank never reach another.
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Reservoirs follow the tank pattern exactly: ID, Active and a
                                    // point at the model coordinates, with stored attributes
                                    // copied first when the ID matches.
                                    case GCommon.WaterAssetType.RESERVOIR:
                                        if (pWaterModel.Reservoirs != null)
                                        {
                                            foreach (var asset in pWaterModel.Reservoirs)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GWater.Reservoir pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Pumps are the first link type, written as polylines whose
                                    // shape depends on the node lookup built before the queued
                                    // task.
                                    case GCommon.WaterAssetType.PUMP:
                                        if (pWaterModel.Pumps != null)
                                        {
                                            foreach (var asset in pWaterModel.Pumps)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GWater.Pump pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                // FromNodeId and ToNodeId are written by name with
                                                // no FindField guard, so every link layer is
                                                // expected to have both fields.
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;

                                                // InsertNodePoints gets the pump, the model and the
                                                // node lookup before the shape is made, so whatever
                                                // it changes in pAsset.Points is reflected in the
                                                // polyline built next.
                                                GAsset.GISTools.InsertNodePoints(pAsset, pWaterModel, pNodeDict);
                                                // GetMapPoints turns the asset's vertex list into
                                                // map points, and the builder joins them in list
                                                // order into one polyline.
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Valves are written like pumps, plus a valve type column that
                                    // is filled only when the layer has it.
                                    case GCommon.WaterAssetType.VALVE:
                                        if (pWaterModel.Valves != null)
                                        {
                                            foreach (var asset in pWaterModel.Valves)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GWater.Valve pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                int nValveTypeFld = pRB.FindField("AssetType");
                                                // AssetType receives the valve type's text, or an
                                                // empty string when ValveType is null; its index is
                                                // looked up again for each valve.
                                                if (nValveTypeFld >= 0) pRB[nValveTypeFld] = pAsset.ValveType == null ? "" : pAsset.ValveType.ToString();

                                                GAsset.GISTools.InsertNodePoints(pAsset, pWaterModel, pNodeDict);
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    case GCommon.WaterAssetType.PIPE:
                                        if (pWaterModel.Pipes != null)
                                        {
                                            // For pipes the Size and Roughness indexes are looked
                                            // up once before the loop, because every buffer from
                                            // this feature class has the same fields; Size takes
                                            // the model's Diameter.
                                            int nSizeFld = pRB.FindField("Size");
                                            int nRoughnessFld = pRB.FindField("Roughness");

                                            foreach (var asset in pWaterModel.Pipes)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GWater.Pipe pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;

                                                if (nSizeFld >= 0) pRB[nSizeFld] = pAsset.Diameter;
                                                if (nRoughnessFld >= 0) pRB[nRoughnessFld] = pAsset.Roughness;

                                                // The pipe geometry goes through the same
                                                // InsertNodePoints step as pumps and valves before
                                                // its polyline is built.
                                                GAsset.GISTools.InsertNodePoints(pAsset, pWaterModel, pNodeDict);
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                }
                                // & binds tighter than &&, so this reads as (not removing
                                // unmatched rows & existing data present) && pAssetUpdated not
                                // null. When it holds, existing IDs no model asset claimed are
                                // written back as extra rows.
                                if (!pRegInfo.ScenarioRemoveNoExisting & bExistingGISData && pAssetUpdated != null)
                                {
                                    foreach (var item in pAssetUpdated)
                                    {
                                        // With stored IDs A, B and C and model assets A and D,
                                        // only B and C reach the insert below; A was already
                                        // written from the model, and D went in above with a blank
                                        // buffer.
                                        if (item.Value) continue; // already added
                                        if (!pLayerData.ContainsKey(item.Key)) continue;

                                        // Each written-back row starts from a new buffer. Active
                                        // is set to -1 first, then the stored values are copied
                                        // over it, and AssetID is set from the dictionary key
                                        // last.
                                        pRB = pFeatureClass.CreateRowBuffer();
                                        if (nActiveFld >= 0) pRB[nActiveFld] = -1; // Set as Inactive
                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[item.Key]);
                                        pRB["AssetID"] = item.Key;
                                        pIC.Insert(pRB);
                                    }
                                }

                                // Flush pushes the buffered inserts, both model rows and
                                // written-back rows, to the feature class before the cursor is
                                // disposed.
                                pIC.Flush();
                            }
                            pLayerData = null;
                            pAssetUpdated = null;
                        }
                        // Reached only when the loop ran through every selected type without a
                        // cancellation return; a skipped layer does not prevent it.
                        bSucceeded = true;
                    });
                }
                else
                {
                    // The sewer branch reads SWMMModelInfo instead. Its progress setup mirrors the
                    // water branch, including the minimum total of 1 and the padding that vanishes
                    // below 100 assets.
                    GSWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo == null) return false;
                    if (pStatusInfo != null)
                    {
                        nTotal = pModelInfo.TotalAssets();
                        if (nTotal <= 0) nTotal = 1;
                        nTotal += nTotal / 100;  // Extra 1%
                        pStatusInfo.NumberToCompute = nTotal;
                    }
                    // As in the water branch, the node lookup is built before the queued task and
                    // shared by every link type in the loop below.
                    Dictionary<string, GGraph.Node> pNodeDict = pModelInfo.GetNodeDictionary(false);

                    // This lambda is synchronous, since nothing inside it awaits. It covers
                    // JUNCTION through RAINGAGE of SewerAssetType and again relies on consecutive
                    // enum values that also index LayerMappingInfo.
                    await QueuedTask.Run(() =>
                    {
                        for (GCommon.SewerAssetType i = GCommon.SewerAssetType.JUNCTION; i <= GCommon.SewerAssetType.RAINGAGE; i++)
                        {
                            // The sewer enum shares the registration's integer index space, so
                            // nAssetType is read as a SewerAssetType here and a WaterAssetType in
                            // the other branch.
                            if (nAssetType > -1 && i != (GCommon.SewerAssetType)nAssetType)
                                continue;
                            string sLayer = pRegInfo.LayerMappingInfo((int)i).LayerName;
                            FeatureLayer? layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (layer == null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", GCore.Common.MessageCategory.ERROR);
                                continue;
                            }

                            Dictionary<string, Dictionary<string, object>> pLayerData = null;
                            Dictionary<string, bool> pAssetUpdated = null;
                            bool bExistingGISData = false;
                            // Here the existing-data read goes straight to GetLayerData with no
                            // row count; the claim map is built the same way, every ID starting
                            // unclaimed.
                            if (pRegInfo.ScenarioPreserveGeodata)
                            {
                                string sIDField = pRegInfo.LayerMappingInfo((int)i).IDField;
                                if (!string.IsNullOrWhiteSpace(sIDField))
                                {
                                    pLayerData = GAsset.LayerWrapper.GetLayerData(layer, sIDField);
                                    bExistingGISData = pLayerData != null && pLayerData.Count > 0;
                                }

                                if (bExistingGISData)
                                {
                                    pAssetUpdated = new Dictionary<string, bool>();
                                    foreach (var item in pLayerData)
                                    {
                                        pAssetUpdated[item.Key] = false;
                                    }
                                }
                            }
                            FeatureClass pFeatureClass = layer.GetFeatureClass();
                            // A null feature class skips the type without any message; the water
                            // branch does not make this check.
                            if (pFeatureClass == null) continue;
                            // The forced delete still runs after the existing values were read, so
                            // preserved attributes outlive it and are copied into the new rows.
                            if (bForceRedraw)
                                pFeatureClass.DeleteRows(new QueryFilter());
                            using (InsertCursor pIC = pFeatureClass.CreateInsertCursor())
                            {
                                RowBuffer pRB = pFeatureClass.CreateRowBuffer();
                                // The Active index is resolved once per type; raingages are the
                                // only sewer type that never writes it.
                                int nActiveFld = pRB.FindField("Active");
                                switch (i)
                                {
                                    case GCommon.SewerAssetType.JUNCTION:
                                        if (pModelInfo.Junctions != null)
                                        {
                                            foreach (var asset in pModelInfo.Junctions)
                                            {
                                                // Sewer progress uses the same shared counter across
                                                // all types, so a run over every type moves the
                                                // percentage once through the whole model.
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    // With 1000 assets nTotal is 1010, so counters 0 to
                                                    // 10 give 0 (100 * 10 / 1010 = 0) and counter 11
                                                    // gives 1, the first report.
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Junction pAsset = asset;
                                                // A fresh buffer for each junction whenever existing
                                                // data is present; matching IDs get their stored
                                                // values before the model fields are written.
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                // Elevation is written by name with no FindField
                                                // guard, unlike Active, so sewer node layers are
                                                // expected to have an Elevation field.
                                                pRB["Elevation"] = pAsset.Elevation;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Outfalls are written exactly like sewer junctions: ID,
                                    // Active, Elevation and a point at the asset's X and Y.
                                    case GCommon.SewerAssetType.OUTFALL:
                                        if (pModelInfo.Outfalls != null)
                                        {
                                            foreach (var asset in pModelInfo.Outfalls)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Outfall pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["Elevation"] = pAsset.Elevation;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Dividers use the same node pattern, with the stored
                                    // attributes copied first and the model values written over
                                    // them.
                                    case GCommon.SewerAssetType.DIVIDER:
                                        if (pModelInfo.Dividers != null)
                                        {
                                            foreach (var asset in pModelInfo.Dividers)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Divider pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["Elevation"] = pAsset.Elevation;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Storage units are also plain nodes here: only ID, Active,
                                    // Elevation and the point shape come from the model.
                                    case GCommon.SewerAssetType.STORAGE:
                                        if (pModelInfo.Storages != null)
                                        {
                                            foreach (var asset in pModelInfo.Storages)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Storage pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["Elevation"] = pAsset.Elevation;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Sewer pumps are the first sewer link type; all link cases
                                    // from here to conduits share the same vertex handling.
                                    case GCommon.SewerAssetType.PUMP:
                                        if (pModelInfo.Pumps != null)
                                        {
                                            foreach (var asset in pModelInfo.Pumps)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Pump pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                // This InsertNodePoints overload takes the end node
                                                // IDs and the vertex list by ref. The list it leaves
                                                // in pVertices is assigned back to pAsset.Points, so
                                                // the model asset keeps the changed vertices after
                                                // this call.
                                                List<GCommon.Vertix> pVertices = pAsset.Points;
                                                GAsset.GISTools.InsertNodePoints(pAsset.FromNodeId, pAsset.ToNodeId, ref pVertices, pModelInfo, pNodeDict);
                                                pAsset.Points = pVertices;
                                                // The polyline is built from Points after that
                                                // reassignment, so the geometry matches the vertex
                                                // list now held by the model.
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Orifices repeat the pump steps: end node IDs, the vertex
                                    // update written back to the model, then a polyline.
                                    case GCommon.SewerAssetType.ORIFICE:
                                        if (pModelInfo.Orifices != null)
                                        {
                                            foreach (var asset in pModelInfo.Orifices)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Orifice pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                List<GCommon.Vertix> pVertices = pAsset.Points;
                                                GAsset.GISTools.InsertNodePoints(pAsset.FromNodeId, pAsset.ToNodeId, ref pVertices, pModelInfo, pNodeDict);
                                                pAsset.Points = pVertices;
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Weirs follow the same link steps, and their Points in the
                                    // model are also replaced by the list from InsertNodePoints.
                                    case GCommon.SewerAssetType.WEIR:
                                        if (pModelInfo.Weirs != null)
                                        {
                                            foreach (var asset in pModelInfo.Weirs)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Weir pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                List<GCommon.Vertix> pVertices = pAsset.Points;
                                                GAsset.GISTools.InsertNodePoints(pAsset.FromNodeId, pAsset.ToNodeId, ref pVertices, pModelInfo, pNodeDict);
                                                pAsset.Points = pVertices;
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Outlets are handled like the other sewer links, with no
                                    // columns beyond ID, Active, end nodes and shape.
                                    case GCommon.SewerAssetType.OUTLET:
                                        if (pModelInfo.Outlets != null)
                                        {
                                            foreach (var asset in pModelInfo.Outlets)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Outlet pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                List<GCommon.Vertix> pVertices = pAsset.Points;
                                                GAsset.GISTools.InsertNodePoints(pAsset.FromNodeId, pAsset.ToNodeId, ref pVertices, pModelInfo, pNodeDict);
                                                pAsset.Points = pVertices;
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Conduits are the last link type and use the identical vertex
                                    // update and polyline build.
                                    case GCommon.SewerAssetType.CONDUIT:
                                        if (pModelInfo.Conduits != null)
                                        {
                                            foreach (var asset in pModelInfo.Conduits)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Conduit pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                pRB["FromNodeId"] = pAsset.FromNodeId;
                                                pRB["ToNodeId"] = pAsset.ToNodeId;
                                                List<GCommon.Vertix> pVertices = pAsset.Points;
                                                GAsset.GISTools.InsertNodePoints(pAsset.FromNodeId, pAsset.ToNodeId, ref pVertices, pModelInfo, pNodeDict);
                                                pAsset.Points = pVertices;
                                                pRB["Shape"] = PolylineBuilderEx.CreatePolyline(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Subcatchments are areas rather than links or nodes.
                                    case GCommon.SewerAssetType.SUBCATCHMENT:
                                        if (pModelInfo.Subcatchments != null)
                                        {
                                            foreach (var asset in pModelInfo.Subcatchments)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Subcatchment pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                pRB["AssetID"] = pAsset.AssetId;
                                                if (nActiveFld >= 0) pRB[nActiveFld] = pAsset.Active ? 1 : -1;
                                                // The polygon is built straight from the stored
                                                // Points with no end-node step; ID and Active are
                                                // the only model attributes written.
                                                pRB["Shape"] = PolygonBuilderEx.CreatePolygon(GAsset.GISTools.GetMapPoints(pAsset.Points));
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                    // Raingages write only the ID and a point shape.
                                    case GCommon.SewerAssetType.RAINGAGE:
                                        if (pModelInfo.Raingages != null)
                                        {
                                            foreach (var asset in pModelInfo.Raingages)
                                            {
                                                if (pStatusInfo != null)
                                                {
                                                    if (pStatusInfo.Worker.CancellationPending)
                                                    {
                                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                                        bSucceeded = false;
                                                        return;
                                                    }
                                                    int percentComplete = 100 * nCounter / nTotal;
                                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                    {
                                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                                    }
                                                    nCounter++;
                                                }

                                                GSWMM.Raingage pAsset = asset;
                                                if (bExistingGISData)
                                                {
                                                    pRB = pFeatureClass.CreateRowBuffer();
                                                    if (pLayerData.ContainsKey(pAsset.AssetId))
                                                    {
                                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[pAsset.AssetId]);
                                                        pAssetUpdated[pAsset.AssetId] = true;
                                                    }
                                                }
                                                // No Active value is set even when the layer has
                                                // that field, so it keeps the buffer default, or the
                                                // stored value SetRowBuffer copied for a matching
                                                // ID.
                                                pRB["AssetID"] = pAsset.AssetId;
                                                pRB["Shape"] = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                                pIC.Insert(pRB);
                                            }
                                        }
                                        break;
                                }
                                // The same write-back rule as the water branch: when unmatched
                                // rows are kept and existing data was read, every unclaimed ID is
                                // inserted again from its stored values.
                                if (!pRegInfo.ScenarioRemoveNoExisting & bExistingGISData && pAssetUpdated != null)
                                {
                                    foreach (var item in pAssetUpdated)
                                    {
                                        if (item.Value) continue; // already added
                                        if (!pLayerData.ContainsKey(item.Key)) continue;

                                        // Active is set to -1 before the stored values are copied,
                                        // and the ID key is applied last, matching the water
                                        // branch order.
                                        pRB = pFeatureClass.CreateRowBuffer();
                                        if (nActiveFld >= 0) pRB[nActiveFld] = -1; // Set as Inactive
                                        GAsset.GISTools.SetRowBuffer(pRB, pLayerData[item.Key]);
                                        pRB["AssetID"] = item.Key;
                                        pIC.Insert(pRB);
                                    }
                                }
                                // One flush per sewer type, after both the model rows and the
                                // written-back rows are buffered.
                                pIC.Flush();
                            }
                        }
                        // Set only after every selected sewer type finished without a cancellation
                        // return.
                        bSucceeded = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception message is the only report given; since bSucceeded becomes true
                // only as a lambda's last step, a caught exception makes the call return false.
                ServiceModule.ShowMsg(ex.Message, GCore.Common.MessageCategory.ERROR);
            }
            // False covers a null map, no loaded model, cancellation and any caught exception
            // alike; the caller cannot tell these apart from the return value.
            return bSucceeded;
        }

       
    }
}
