/*
 * Copies the loaded network model, either a water network or a sewer network, into the map's
 * feature layers as point, polyline and polygon rows. One static method picks the branch from the
 * registration info, walks the asset type codes in enum order, finds each type's feature layer by
 * its configured name, and then works inside a QueuedTask. For each layer it can read the existing
 * attributes, can empty the class, inserts one row per model asset through a per-layer insert
 * cursor, and flushes. Stored rows can be matched to model assets by ID, and rows with no matching
 * asset can be written back marked inactive. Progress, cancellation and success pass through
 * locals captured by the queued lambda, and the boolean result tells whether every pass finished.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using Map = ArcGIS.Desktop.Mapping.Map;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using TelraTec.Model;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ModelModule
{
    // https://pro.arcgis.com/en/pro-app/latest/sdk/guide/framework-lifecycles.htm

    public partial class ModelModule : IModule
    {

        // **************************************************
        // Create Features
        // **************************************************

        #region Create Features

  
        public static async Task<bool> CreateModelFeatures(Map pMap, bool bForceRedraw = false, bool bIncludeOutput = false, ProgressStatusInfo pStatusInfo = null, int nAssetType = -1)
        {
            // Writes the loaded model into its map layers, choosing water or sewer from the
            // registration info. nAssetType -1 writes every type, while any other value writes
            // only the layer for that code. bForceRedraw empties each target class before
            // inserting. The method returns false for a null map, no loaded model, cancellation or
            // an exception.
            if (pMap is null)
                return false;

            // The same integer codes pick layers in both branches, so a code names a water type in
            // one branch and a sewer type in the other.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // This line and the registration lookup above it run before the try block, so an
            // exception from either reaches the caller instead of the message shown by the catch
            // at the end. Every later choice reads this one pRegInfo instance: the branch, each
            // layer name and ID field, and both scenario flags.
            bool bIsWater = pRegInfo.IsWater();

            // These three locals are declared outside the queued lambda and captured by it, so the
            // values written on the queued task are the ones the final return and the progress
            // math see. bSucceeded starts false, so any path that leaves before the lambda's last
            // statement returns false.
            bool bSucceeded = false;
            int nTotal = 0;
            // nCounter is shared by every type in the run and is never reset between layers, so
            // the percentage keeps rising from one layer to the next instead of restarting at
            // zero.
            int nCounter = 0;
            // The try covers both branches, including the model lookup, the node dictionary build
            // and the awaited QueuedTask. Failures from any of these end in the single catch below
            // and give a false result.
            try
            {
                // Only one branch runs per call. Both follow the same per-layer sequence of
                // reading preserved data, optionally deleting, inserting, writing back unmatched
                // rows and flushing, but they use different model classes and asset type enums.
                if (bIsWater)
                {
                    // With no loaded water model the method returns false before any layer is
                    // touched.
                    WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                    if (pWaterModel is null)
                        return false;

                    if (pStatusInfo is not null)
                    {
                        // Two more traced values for the padding below: 250 assets give 250 + 2 =
                        // 252, and 99 assets give 99 + 0 = 99, because the integer division drops
                        // the fraction.
                        nTotal = pWaterModel.TotalAssets();
                        if (nTotal <= 0)
                            nTotal = 1;
                        // Adds one percent, rounded down, to the total: 500 assets give 505, while
                        // 50 assets stay at 50. An empty model counts as 1, so the percentage
                        // division cannot divide by zero. nTotal is set only when pStatusInfo
                        // exists, and it is read only under the same check.
                        nTotal += nTotal / 100;
                        // NumberToCompute receives the padded total, the same value later used as
                        // the divisor. The count handed to the status object and the percentages
                        // reported to its worker therefore share one scale.
                        pStatusInfo.NumberToCompute = nTotal;
                    }
                    // Built once, before the layer loop, and passed to every link's
                    // InsertNodePoints call, so it is not rebuilt per asset.
                    Dictionary<string, Node> pNodeDict = pWaterModel.GetNodeDictionary(false);

                    // ArcGIS Pro geodatabase and layer calls have to run through QueuedTask, so
                    // every read, delete and insert happens inside this block. bSucceeded is set
                    // inside and read after the await. An exception thrown inside surfaces at the
                    // await and reaches the catch below.
                    await QueuedTask.Run( async () =>
                    {
                        // Walks the integer codes from Junction to Pipe in enum order.
                        // LayerMappingInfo and the switch both key on this same integer.
                        for (int commonAssetType = (int)WaterAssetType.Junction; (WaterAssetType)commonAssetType <= WaterAssetType.Pipe; commonAssetType++)
                        {
                            // A negative nAssetType means every type. Otherwise only the matching
                            // code is processed.
                            if (nAssetType > -1 && commonAssetType != nAssetType)
                                continue;

                            // The layer name comes from the registration mapping for the current
                            // code. The same code is passed to LayerMappingInfo again for the ID
                            // field below, so both lookups describe the same layer.
                            string sLayer = pRegInfo.LayerMappingInfo(commonAssetType).LayerName;
                            // The search includes layers nested in group layers and takes the
                            // first feature layer with that name. Other layer kinds with the same
                            // name are ignored.
                            FeatureLayer pLayer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            // A missing layer skips the whole type. None of its assets advance
                            // nCounter, so the reported progress ends further below 100, and the
                            // pass still ends with bSucceeded set to true.
                            if (pLayer is null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Error);
                                continue;
                            }

                            // These locals are declared inside the for body, so each layer pass
                            // starts with no preserved data and no match table, whatever the
                            // previous layer held.
                            Dictionary<string, Dictionary<string, Object>> pLayerData = null;
                            Dictionary<string, bool> pAssetUpdated = null;
                            bool bExistingGISData = false;
                            // Existing attributes are read here, before the forced redraw further
                            // down can empty the class. Moved below the delete, this read would
                            // find nothing to preserve. The rows are keyed by the layer's
                            // configured ID field and later looked up by the model's AssetId, so
                            // the two must hold the same identifiers.
                            if (pRegInfo.ScenarioPreserveGeodata)
                            {
                                // A blank or whitespace ID field turns preservation off for this
                                // layer only. bExistingGISData stays false, and the layer is
                                // written as if ScenarioPreserveGeodata were off.
                                string sIDField = pRegInfo.LayerMappingInfo(commonAssetType).IDField;
                                if (!string.IsNullOrWhiteSpace(sIDField))
                                {
                                    long nAssetCount = await LayerWrapper.GetCount(pLayer);
                                    pLayerData = LayerWrapper.GetLayerData(pLayer, sIDField);
                                    // A null or empty result also leaves bExistingGISData false,
                                    // so a layer with no rows is handled exactly like a layer
                                    // without preservation.
                                    bExistingGISData = pLayerData is not null && pLayerData.Count > 0;
                                }

                                if (bExistingGISData)
                                {
                                    // Every existing ID starts as unmatched. A model asset with
                                    // that ID marks it true, and the IDs still false are handled
                                    // after the switch.
                                    pAssetUpdated = [];
                                    // The match table gets exactly the keys of pLayerData. Later
                                    // writes only set values for IDs found in pLayerData, so the
                                    // table never gains a key the layer data lacks.
                                    foreach (KeyValuePair<string, Dictionary<string, Object>> kvp in pLayerData)
                                    {
                                        pAssetUpdated[kvp.Key] = false;
                                    }
                                }
                            }


                            FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                            // An empty QueryFilter matches every row, so a forced redraw empties
                            // the whole class. Without it, the inserts below are added to the rows
                            // already there.
                            if (bForceRedraw)
                                pFeatureClass.DeleteRows(new QueryFilter());

                            using InsertCursor insertCursor = pFeatureClass.CreateInsertCursor();
                            // The buffer and the Active index are taken once per layer. FindField
                            // returns -1 for a field the class lacks, and each optional field is
                            // written only when its index is 0 or more.
                            RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                            // Active is optional. When it is absent, neither the model state nor
                            // the -1 for unmatched rows is recorded.
                            int nActiveFld = rowBuffer.FindField("Active");

                            // Each case reads one model collection and writes one geometry kind:
                            // junctions, tanks and reservoirs become points, and pumps, valves and
                            // pipes become polylines. A code in the walked range with no matching
                            // case inserts nothing, and the write-back and flush below still run.
                            switch (commonAssetType)
                            {
                                case (int)WaterAssetType.Junction:
                                    // A null collection skips the type without an error, and its
                                    // assets add nothing to nCounter.
                                    if (pWaterModel.Junctions is not null)
                                    {
                                        // The type is written in full because both imported model
                                        // namespaces define a Junction. The sewer junction case
                                        // names its own type the same way.
                                        foreach (CyneTra.Core.Water.Junction pMapAsset in pWaterModel.Junctions)
                                        {
                                            // These indexes hold for any buffer from this class,
                                            // including the fresh ones made per asset. Each is -1
                                            // when the field is absent.
                                            int nElvFld = rowBuffer.FindField("Elevation");
                                            int nDmdFld = rowBuffer.FindField("BaseDemand");
                                            int nFireRatingFld = rowBuffer.FindField("FireSaftyRating");

                                            if (pStatusInfo is not null)
                                            {
                                                // Cancellation is checked once per asset. The return
                                                // leaves only the lambda: bSucceeded stays false,
                                                // the method returns false, and the flush for the
                                                // current layer is not reached. Layers finished
                                                // earlier stay as written.
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    // The cancel flag on the status info's event
                                                    // arguments records the cancellation for the
                                                    // worker's owner. This method signals it only
                                                    // through its false return.
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    // Leaving the lambda also ends the scope of the
                                                    // using declaration, so this layer's insert cursor
                                                    // is still disposed, just without its Flush.
                                                    return;
                                                }

                                                // The percentage is taken before nCounter is
                                                // incremented, so the first asset reports 0 and the
                                                // last stays below 100. For example, 500 assets give
                                                // nTotal 505, and the last asset gives 100*499/505 =
                                                // 98. nCounter runs across all types, while nTotal
                                                // counts the whole model even when nAssetType
                                                // selects one type, so a single-type run ends well
                                                // short of the full range.
                                                int percentComplete = (100 * nCounter) / nTotal;
                                                // Reports only when the whole percent rises, so
                                                // there is at most one call per percent and the
                                                // value never moves back. HighestPercentageReached
                                                // is taken from pStatusInfo as it arrives, so a
                                                // higher value left from an earlier run holds back
                                                // reports until it is passed.
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                // The counter advances only for assets that are
                                                // actually walked, and only when progress is
                                                // tracked.
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                // With preserved data each asset starts from a fresh
                                                // buffer, so attributes copied in for one asset
                                                // cannot carry over to the next. An asset whose ID
                                                // is not in the layer data gets a blank buffer plus
                                                // the model values below. Without preserved data,
                                                // the one buffer made per layer is reused for every
                                                // insert, and each asset of the type overwrites the
                                                // same fields.
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                // Only assets already in the layer get stored
                                                // attributes copied in and are marked as matched.
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    // Marking the ID here keeps it out of the write-back
                                                    // of unmatched rows after the switch. Two model
                                                    // assets with the same ID both receive the same
                                                    // stored attributes, and the entry is simply set
                                                    // true twice.
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            // Model values are written after the preserved
                                            // attributes are copied in. For AssetID, Active, the
                                            // type's attribute fields and Shape the model wins;
                                            // every other field keeps its stored value.
                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            // Any Active value other than true is stored as -1, so
                                            // this method only ever writes 1 or -1 into the field,
                                            // and -1 is the same value used for unmatched
                                            // preserved rows.
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // Each of the three junction attributes is written
                                            // only when the class has the field. A class that
                                            // lacks one still gets the row, with that attribute
                                            // left as the buffer holds it: the stored value with
                                            // preserved data, or else the buffer's own value.
                                            if (nElvFld >= 0)
                                                rowBuffer[nElvFld] = pMapAsset.Elevation;
                                            if (nDmdFld >= 0)
                                                rowBuffer[nDmdFld] = pMapAsset.BaseDemand;
                                            if (nFireRatingFld >= 0)
                                                rowBuffer[nFireRatingFld] = pMapAsset.FireSaftyRating;

                                            // The point is built without a spatial reference, so X
                                            // and Y are written as they are, with no projection
                                            // here.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);

                                            // The row is queued on this layer's cursor. It reaches
                                            // the class with the Flush after the switch, so an
                                            // exception before that point also skips the Flush.
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Tanks write only AssetID, Active and Shape. Every other field in
                                // the tank class keeps the stored value for that ID with preserved
                                // data, or else the buffer's value, since no model attribute goes
                                // there.
                                case (int)WaterAssetType.Tank:
                                    if (pWaterModel.Tanks is not null)
                                    {
                                        foreach (Tank pMapAsset in pWaterModel.Tanks)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                // This continues from wherever the junctions left
                                                // nCounter. For example, after 300 junctions in a
                                                // total of 505, the first tank reports 100*300/505 =
                                                // 59.
                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            // AssetID is written by name without a FindField check
                                            // in every case of both branches, so every mapped
                                            // class must have that field.
                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // Tanks are placed from X and Y the same way as
                                            // junctions, with no spatial reference passed to the
                                            // point builder.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                case (int)WaterAssetType.Reservoir:
                                    // Reservoirs are written exactly like tanks, with ID, Active
                                    // and a point from X and Y, and they take no other model
                                    // attribute.
                                    if (pWaterModel.Reservoirs is not null)
                                    {
                                        foreach (Reservoir pMapAsset in pWaterModel.Reservoirs)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                // Small types can move the value by less than one
                                                // percent per asset. Five reservoirs at nCounter 400
                                                // to 404 of 505 give 79, 79, 79, 79 and 80, so at
                                                // most two reports are made, and 79 is reported only
                                                // if it is above the highest value so far.
                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Pumps are the first polylines in the water branch. Besides ID
                                // and Active they carry both end node IDs, and their shape comes
                                // from the asset's Points after InsertNodePoints has run with the
                                // shared node dictionary.
                                case (int)WaterAssetType.Pump:
                                    if (pWaterModel.Pumps is not null)
                                    {
                                        // The name is written in full because a Pump type exists
                                        // in both imported model namespaces. The sewer pump case
                                        // names its own type the same way.
                                        foreach (CyneTra.Core.Water.Pump pMapAsset in pWaterModel.Pumps)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // FromNodeId, ToNodeId, AssetID and Shape are written
                                            // by name without a FindField check, so the class must
                                            // have these fields.
                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            // The shape on the next line is built from the asset's
                                            // Points after this call, so the call must stay ahead
                                            // of it.
                                            GISTools.InsertNodePoints(pMapAsset, pWaterModel, pNodeDict);

                                            // The polyline follows the order of the asset's
                                            // Points, so the first and last entries set where the
                                            // drawn line starts and ends.
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Valves write the same link fields as pumps, and also the
                                // optional AssetType text taken from ValveType.
                                case (int)WaterAssetType.Valve:
                                    if (pWaterModel.Valves is not null)
                                    {
                                        foreach (Valve pMapAsset in pWaterModel.Valves)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            // The AssetType field is optional. A valve without a
                                            // ValveType writes an empty string rather than null.
                                            if (rowBuffer.FindField("AssetType") >= 0)
                                                rowBuffer["AssetType"] = pMapAsset.ValveType.HasValue == false ? "" : pMapAsset.ValveType.ToString();

                                            // The AssetType check above runs FindField for every
                                            // valve rather than once per layer. The answer is the
                                            // same for every buffer of the class, so the result
                                            // does not change between valves.
                                            GISTools.InsertNodePoints(pMapAsset, pWaterModel, pNodeDict);
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Pipes write the common link fields and two optional attributes:
                                // Size, taken from Diameter, and Roughness.
                                case (int)WaterAssetType.Pipe:
                                    if (pWaterModel.Pipes is not null)
                                    {
                                        // Looked up once before the loop. The indexes still apply
                                        // to the fresh per-asset buffers because those come from
                                        // the same class.
                                        int nSizeFld = rowBuffer.FindField("Size");
                                        int nRoughnessFld = rowBuffer.FindField("Roughness");

                                        foreach (Pipe pMapAsset in pWaterModel.Pipes)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            // The model's Diameter goes into the field named Size
                                            // as it is, with no unit change made here.
                                            if (nSizeFld >= 0)
                                                rowBuffer[nSizeFld] = pMapAsset.Diameter;
                                            if (nRoughnessFld >= 0)
                                                rowBuffer[nRoughnessFld] = pMapAsset.Roughness;
                                            // The same overload as for pumps and valves, taking
                                            // the asset itself, the water model and the dictionary
                                            // built before the queued task.
                                            GISTools.InsertNodePoints(pMapAsset, pWaterModel, pNodeDict);
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                            }

                            // With removal off, each preserved row that no model asset matched is
                            // inserted again with its stored attributes, its ID and Active -1
                            // where that field exists. With removal on, such rows are not written
                            // here. They leave the layer only if the forced redraw emptied the
                            // class.
                            if (!pRegInfo.ScenarioRemoveNoExisting && bExistingGISData)
                            {
                                if (pAssetUpdated is not null)
                                {
                                    // This write-back runs after every model asset of the type, so
                                    // the match table is final here. For example, a layer holding
                                    // IDs A, B and C, with a model holding A and D, inserts A and
                                    // D from the model and then B and C again with Active -1. With
                                    // removal on, only A and D are written.
                                    foreach (KeyValuePair<string, bool> kvp in pAssetUpdated)
                                    {
                                        if (kvp.Value == true)
                                            continue;
                                        // This guards the pLayerData indexer in the SetRowBuffer
                                        // call below, since a Dictionary indexer throws for a key
                                        // it lacks.
                                        if (pLayerData.ContainsKey(kvp.Key) == false)
                                            continue;

                                        // A fresh buffer, so nothing from the last model asset
                                        // written above ends up in these rows.
                                        rowBuffer = pFeatureClass.CreateRowBuffer();
                                        // The -1 is written before SetRowBuffer, so it remains
                                        // only if the copied attributes do not set Active
                                        // themselves. AssetID is ordered the other way, after the
                                        // copy, so the key always wins.
                                        if (nActiveFld >= 0)
                                            rowBuffer[nActiveFld] = -1;
                                        GISTools.SetRowBuffer(rowBuffer, pLayerData[kvp.Key]);
                                        // AssetID is set from the key after the copy, so it
                                        // matches the ID field value that identified the row.
                                        rowBuffer["AssetID"] = kvp.Key;

                                        // The write-back loop has no cancellation check, so once a
                                        // type's assets are done, its unmatched rows are always
                                        // queued before the flush.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                }
                            }

                            // Writes this layer's buffered inserts. The using declaration is
                            // scoped to the for body, so each layer gets its own cursor, disposed
                            // at the end of that pass.
                            insertCursor.Flush();

                            // The next pass declares new locals in any case. These assignments
                            // drop this layer's dictionaries as soon as its rows have been
                            // flushed.
                            pLayerData = null;
                            pAssetUpdated = null;
                        }


                        // Reached only when every type ran without cancellation or exception.
                        // Layers skipped as missing do not prevent it.
                        bSucceeded = true;
                    });
                }
                else
                {
                    // With no loaded sewer model the method returns false before any layer is
                    // touched.
                    SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo is null)
                        return false;

                    // The sewer total is padded the same way. For example, 1,000 sewer assets give
                    // 1,010, and the last asset reports 100*999/1010 = 98.
                    if (pStatusInfo is not null)
                    {
                        nTotal = pModelInfo.TotalAssets();
                        if (nTotal <= 0)
                            nTotal = 1;
                        nTotal += nTotal / 100;
                        pStatusInfo.NumberToCompute = nTotal;
                    }

                    // The dictionary is built from the loaded sewer model outside the queued task,
                    // and every sewer link case shares it in its InsertNodePoints call.
                    Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);

                    // Same threading rule as the water branch: all layer work runs inside
                    // QueuedTask.
                    await QueuedTask.Run(() =>
                    {
                        // Sewer codes run from Junction to Raingage in enum order, and each code
                        // selects both the layer mapping and the switch case.
                        for (int commonAssetType = (int)SewerAssetType.Junction; commonAssetType <= (int)SewerAssetType.Raingage; commonAssetType++)
                        {
                            // The filter works as in the water branch, but the same number now
                            // names a sewer type. In either branch a code outside the walked range
                            // matches no pass, so nothing is written and the method still returns
                            // true.
                            if (nAssetType > -1 && commonAssetType != nAssetType)
                                continue;

                            string sLayer = pRegInfo.LayerMappingInfo(commonAssetType).LayerName;
                            FeatureLayer pLayer =   pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            // A missing sewer layer shows the same error and skips its assets,
                            // leaving their share of progress unreported.
                            if (pLayer is null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Error);
                                continue;
                            }

                            Dictionary<string, Dictionary<string, Object>> pLayerData = null;
                            Dictionary<string, bool> pAssetUpdated = null;
                            bool bExistingGISData = false;
                            // Existing attributes are read before the optional delete below. Rows
                            // are keyed by the configured ID field and matched against the model's
                            // AssetId.
                            if (pRegInfo.ScenarioPreserveGeodata)
                            {
                                // Preservation is decided per layer. One sewer layer can carry
                                // stored attributes while another, with a blank ID field or no
                                // rows, is written from the model alone.
                                string sIDField = pRegInfo.LayerMappingInfo(commonAssetType).IDField;
                                if (!string.IsNullOrWhiteSpace(sIDField))
                                {
                                    pLayerData = LayerWrapper.GetLayerData(pLayer, sIDField);
                                    bExistingGISData = pLayerData is not null && pLayerData.Count > 0;
                                }

                                if (bExistingGISData)
                                {
                                    pAssetUpdated = [];
                                    foreach (KeyValuePair<string, Dictionary<string, Object>> kvp in pLayerData)
                                    {
                                        pAssetUpdated[kvp.Key] = false;
                                    }
                                }
                            }

                            FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                            // A layer with no feature class is skipped without a message.
                            if (pFeatureClass is null)
                                continue;

                            // The delete runs only after the null check above, so a forced redraw
                            // never reaches DeleteRows without a class.
                            if (bForceRedraw)
                                pFeatureClass.DeleteRows(new QueryFilter());

                            using InsertCursor insertCursor = pFeatureClass.CreateInsertCursor();

                            RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                            // As in the water branch, the buffer and the Active index are taken
                            // once per layer. The index stays valid for the fresh per-asset
                            // buffers, because they come from the same class.
                            int nActiveFld = rowBuffer.FindField("Active");
                            // Node cases (junction, outfall, divider, storage) write a required
                            // Elevation and a point. Link cases (pump, orifice, weir, outlet,
                            // conduit) write the end node IDs and a polyline. Subcatchments write
                            // a polygon, and rain gages write a point with no Active.
                            switch (commonAssetType)
                            {
                                case (int)SewerAssetType.Junction:
                                    if (pModelInfo.Junctions is not null)
                                    {
                                        foreach (CyneTra.Core.SWMM.Junction pMapAsset in pModelInfo.Junctions)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            // As in every case, the model ID and Active are
                                            // written only after any stored attributes, so these
                                            // two reflect the model even for a matched row.
                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // Unlike the water junction, Elevation here is written
                                            // by name without a check, so every sewer node layer
                                            // must have that field.
                                            rowBuffer["Elevation"] = pMapAsset.Elevation;

                                            // Sewer nodes use the same point construction as the
                                            // water nodes: X and Y as they are, with no spatial
                                            // reference.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Outfalls, dividers and storage units are written exactly like
                                // sewer junctions: ID, Active, the required Elevation and a point.
                                case (int)SewerAssetType.Outfall:
                                    if (pModelInfo.Outfalls is not null)
                                    {
                                        foreach (Outfall pMapAsset in pModelInfo.Outfalls)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // Outfall Elevation is also written by name with no
                                            // FindField check, so the outfall class must carry
                                            // that field as well.
                                            rowBuffer["Elevation"] = pMapAsset.Elevation;

                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Dividers follow the sewer node pattern, and their only model
                                // attribute is Elevation.
                                case (int)SewerAssetType.Divider:
                                    if (pModelInfo.Dividers is not null)
                                    {
                                        foreach (Divider pMapAsset in pModelInfo.Dividers)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["Elevation"] = pMapAsset.Elevation;

                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Storage units follow the sewer node pattern as well. No
                                // storage-specific model values are written, only Elevation.
                                case (int)SewerAssetType.Storage:
                                    if (pModelInfo.Storages is not null)
                                    {
                                        foreach (Storage pMapAsset in pModelInfo.Storages)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                // Cancellation is polled only between assets. The
                                                // write-back of unmatched rows and the Flush that
                                                // follow a finished type are not interrupted by it.
                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["Elevation"] = pMapAsset.Elevation;

                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Sewer links use the ref overload of InsertNodePoints with the
                                // end node IDs and the sewer model, whereas water links pass the
                                // asset itself.
                                case (int)SewerAssetType.Pump:
                                    if (pModelInfo.Pumps is not null)
                                    {
                                        foreach (CyneTra.Core.SWMM.Pump pMapAsset in pModelInfo.Pumps)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                // In a small model the steps are coarse. For
                                                // example, 10 assets give an nTotal of 10, each
                                                // asset moves the value by 10, and the last reports
                                                // 90.
                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            // Points is a property and cannot be passed by ref, so
                                            // it goes through a local and is written back. The
                                            // asset in the model then holds whatever list the call
                                            // left, and the shape is built from that list.
                                            var points = pMapAsset.Points;
                                            GISTools.InsertNodePoints(pMapAsset.FromNodeId, pMapAsset.ToNodeId, ref points, pModelInfo, pNodeDict);
                                            // The write-back must stay ahead of the next line,
                                            // because the shape is built from pMapAsset.Points and
                                            // not from the local points variable.
                                            pMapAsset.Points = points;
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Orifices follow the sewer pump pattern line for line: end node
                                // IDs, points passed through the ref call and written back, and
                                // then a polyline.
                                case (int)SewerAssetType.Orifice:
                                    if (pModelInfo.Orifices is not null)
                                    {
                                        foreach (Orifice pMapAsset in pModelInfo.Orifices)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            var points = pMapAsset.Points;
                                            GISTools.InsertNodePoints(pMapAsset.FromNodeId, pMapAsset.ToNodeId, ref points, pModelInfo, pNodeDict);
                                            pMapAsset.Points = points;
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Weirs are written the same way as orifices, and they carry no
                                // weir-specific model values.
                                case (int)SewerAssetType.Weir:
                                    if (pModelInfo.Weirs is not null)
                                    {
                                        foreach (Weir pMapAsset in pModelInfo.Weirs)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            var points = pMapAsset.Points;
                                            GISTools.InsertNodePoints(pMapAsset.FromNodeId, pMapAsset.ToNodeId, ref points, pModelInfo, pNodeDict);
                                            pMapAsset.Points = points;
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Outlets are written the same way as orifices and weirs.
                                case (int)SewerAssetType.Outlet:
                                    if (pModelInfo.Outlets is not null)
                                    {
                                        foreach (Outlet pMapAsset in pModelInfo.Outlets)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            var points = pMapAsset.Points;
                                            GISTools.InsertNodePoints(pMapAsset.FromNodeId, pMapAsset.ToNodeId, ref points, pModelInfo, pNodeDict);
                                            pMapAsset.Points = points;
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Conduits write no size, length or roughness. Only the common
                                // link fields and the polyline come from the model, and any other
                                // field keeps the stored value or the buffer's value.
                                case (int)SewerAssetType.Conduit:
                                    if (pModelInfo.Conduits is not null)
                                    {
                                        foreach (Conduit pMapAsset in pModelInfo.Conduits)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            rowBuffer["FromNodeId"] = pMapAsset.FromNodeId;
                                            rowBuffer["ToNodeId"] = pMapAsset.ToNodeId;
                                            var points = pMapAsset.Points;
                                            GISTools.InsertNodePoints(pMapAsset.FromNodeId, pMapAsset.ToNodeId, ref points, pModelInfo, pNodeDict);
                                            pMapAsset.Points = points;
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                // Subcatchments do no node handling: there are no end node IDs, no
                                // InsertNodePoints call, and the node dictionary is not used.
                                case (int)SewerAssetType.Subcatchment:
                                    if (pModelInfo.Subcatchments is not null)
                                    {
                                        foreach (Subcatchment pMapAsset in pModelInfo.Subcatchments)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            rowBuffer["AssetID"] = pMapAsset.AssetId;
                                            if (nActiveFld >= 0)
                                                rowBuffer[nActiveFld] = pMapAsset.Active == true ? 1 : -1;

                                            // Subcatchments are the only polygons written. Their
                                            // Points form the ring.
                                            rowBuffer["Shape"] = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pMapAsset.Points));

                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                                case (int)SewerAssetType.Raingage:
                                    if (pModelInfo.Raingages is not null)
                                    {
                                        foreach (Raingage pMapAsset in pModelInfo.Raingages)
                                        {
                                            if (pStatusInfo is not null)
                                            {
                                                if (pStatusInfo.Worker.CancellationPending)
                                                {
                                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                                    bSucceeded = false;
                                                    return;
                                                }

                                                int percentComplete = (100 * nCounter) / nTotal;
                                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                                {
                                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                                }
                                                nCounter++;
                                            }

                                            if (bExistingGISData)
                                            {
                                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                                if (pLayerData.ContainsKey(pMapAsset.AssetId))
                                                {
                                                    GISTools.SetRowBuffer(rowBuffer, pLayerData[pMapAsset.AssetId]);
                                                    pAssetUpdated[pMapAsset.AssetId] = true;
                                                }
                                            }

                                            // Rain gages never write Active. The field keeps the
                                            // buffer's default or, with preserved data, the stored
                                            // value.
                                            rowBuffer["AssetID"] = pMapAsset.AssetId;

                                            // Rain gages are placed from X and Y like the nodes,
                                            // but no Elevation is written for them.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pMapAsset.X, pMapAsset.Y, null);
                                            insertCursor.Insert(rowBuffer);
                                        }
                                    }
                                    break;
                            }

                            // Same handling of unmatched preserved rows as in the water branch:
                            // with removal off they are inserted again with Active -1.
                            if (!pRegInfo.ScenarioRemoveNoExisting && bExistingGISData)
                            {
                                if (pAssetUpdated is not null)
                                {
                                    // Only the stored values and the key describe these rows. No
                                    // model value is written, because no model asset carried their
                                    // ID.
                                    foreach (KeyValuePair<string, bool> kvp in pAssetUpdated)
                                    {
                                        if (kvp.Value == true)
                                            continue;
                                        if (pLayerData.ContainsKey(kvp.Key) == false)
                                            continue;

                                        rowBuffer = pFeatureClass.CreateRowBuffer();
                                        if (nActiveFld >= 0)
                                            rowBuffer[nActiveFld] = -1;
                                        GISTools.SetRowBuffer(rowBuffer, pLayerData[kvp.Key]);
                                        rowBuffer["AssetID"] = kvp.Key;

                                        insertCursor.Insert(rowBuffer);
                                    }
                                }
                            }

                            // Writes this layer's buffered inserts before the per-layer cursor is
                            // disposed.
                            insertCursor.Flush();
                        }

                        // As in the water branch, this is set only after the loop ends, so a
                        // cancellation in any sewer case leaves it false.
                        bSucceeded = true;
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception is shown and the method returns false. Rows already deleted or
                // inserted before the fault are not undone here.
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }

            // The result is true only when the queued lambda reached its last statement. A null
            // map or missing model returns false earlier, and cancellation or a caught exception
            // leaves false here.
            return bSucceeded;
        }

        #endregion Create Features


    }
}
