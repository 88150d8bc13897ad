/*
 * Rebuilds a feature class as a layer for one water network asset type, filling it with attributes
 * and hydraulic results from a WaterModelInfo. CreateWaterTwinFeaturesAsync first deletes the
 * existing rows. It then takes the model's list for nAssetType and, if asked, narrows it to the
 * IDs returned by AssetModule.GetAssetSelectionFilterAsync. Rows are inserted through one insert
 * cursor and one shared row buffer. Junctions, tanks and reservoirs become points from X and Y,
 * while pumps, valves and pipes become polylines built from their vertex lists after
 * InsertNodePoints. Each asset yields one row per time step written, and the number of assets is
 * logged at the end.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.ArcGISNative;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// 建立管网数字孪生层
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pFeatureClass">待建立专题的空间数据集</param>
        /// <param name="nTimeStep">时间断面，负值表示写入全部时间断面</param>
        /// <param name="pWaterModel">管网水力模型专题</param>
        /// <param name="bApplySelection">是否仅对选中的资产生成数字孪生要素</param>
        /// <param name="nNodeDecimal">节点字段小数位</param>
        /// <param name="nLinkDecimal">管段字段小数位</param>
        /// <param name="pNodeZoneDict">节点供水分区专题 key:nodeid value:zoneid</param>
        /// <param name="pLinkZoneDict">管段供水分区专题 key:linkid value:zoneid</param>
        /// <returns></returns>
        public static async Task<bool> CreateWaterTwinFeaturesAsync(WaterAssetType nAssetType, FeatureClass pFeatureClass, int nTimeStep, WaterModelInfo pWaterModel, bool bApplySelection,
            int nNodeDecimal, int nLinkDecimal, Dictionary<string, string> pNodeZoneDict = null, Dictionary<string, string> pLinkZoneDict = null)
        {
            //时间步长
            int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();
            // Counts assets, not rows. With nTimeStep at -1, an asset that has 24 output entries
            // adds 24 rows but only 1 to nTotal. It goes up after an asset's rows are inserted, so
            // an asset whose insert throws is not counted.
            int nTotal = 0;
            // Starts true and is set false only in the catch block. A value of nAssetType that
            // matches none of the six branches inserts nothing and still returns true, with a
            // logged count of 0.
            bool bSuccess = true;
            // An empty QueryFilter matches every row, so the class is emptied first and each call
            // replaces the earlier contents instead of adding to them. This call sits outside the
            // try block, so an exception here reaches the caller rather than being logged and
            // turned into false. If a later step fails, the old rows are already gone.
            pFeatureClass.DeleteRows(new QueryFilter());
            // Any exception raised inside this block is logged. The method still logs the count
            // and then returns false, so the return value tells the caller that writing failed.
            try
            {
                // The insert cursor holds rows until the Flush call after the branches. The using
                // block closes it however the block is left, including when an exception jumps to
                // the catch.
                using (var insertBuffer = pFeatureClass.CreateInsertCursor())
                {
                    // One row buffer serves every row this method inserts, across assets and time
                    // steps. A field keeps whatever the previous row assigned until it is set
                    // again, so the result fields of an asset without output are cleared before
                    // its row is inserted.
                    using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // Only one branch runs per call, chosen by nAssetType. All six follow the
                        // same steps: pick the list, filter it by selection, set the static
                        // fields, look up the zone, then insert the result rows. They differ in
                        // field names and in whether nNodeDecimal or nLinkDecimal is used for
                        // rounding.
                        if (nAssetType == WaterAssetType.Junction)
                        {
                            // jList is a local reference. Reassigning it to the joined list below
                            // leaves the model's own Junctions list as it was.
                            var jList = pWaterModel.Junctions;
                            // A null or empty junction list writes no rows, and the selection is
                            // not queried at all in that case.
                            bool bHasJun = jList != null && jList.Count > 0;
                            if (bApplySelection && bHasJun)
                            {
                                // The selection lookup is called with the enum's integer value, so
                                // it is keyed by asset type as an int.
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                // With bApplySelection set, a null or empty selection writes
                                // nothing. It does not fall back to writing every junction.
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // An inner join on AssetId keeps only matching junctions, in
                                    // model order. Example: model J1, J2, J3 and selection J3, J1
                                    // give J1, J3. A selected ID that is not in the model is
                                    // dropped, and an ID listed twice in the selection yields that
                                    // junction twice, so its rows are inserted twice.
                                    jList = jList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    // If none of the selected IDs match a junction, the filtered
                                    // list is empty and nothing is written for this type.
                                    bHasJun = jList.Count > 0;
                                }
                                else 
                                {
                                    // This covers the empty-selection case described above: no
                                    // junction rows are inserted and nTotal stays 0.
                                    bHasJun = false;
                                }
                            }
                            if (bHasJun)
                            {
                                // Each junction sets every static field before its result block,
                                // so the values a row carries over from the previous junction are
                                // overwritten here.
                                foreach (var jun in jList)
                                {
                                    // The point is built from the junction's model X and Y. Every
                                    // static field set from here down repeats on each time-step
                                    // row this junction produces.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(jun.X, jun.Y);
                                    rowBuffer["AssetID"] = jun.AssetId;
                                    // Math.Round accepts 0 to 15 digits. An nNodeDecimal outside
                                    // that range throws ArgumentOutOfRangeException, which the
                                    // catch turns into a logged message and a false result.
                                    // Example: an elevation of 12.3456 with 2 decimals is stored
                                    // as 12.35.
                                    rowBuffer["Elevation"] = Math.Round(jun.Elevation, nNodeDecimal);
                                    rowBuffer["BaseDemand"] = Math.Round(jun.BaseDemand, nNodeDecimal);
                                    // InitQuality, the fire-flow fields and the C-prefixed fields
                                    // are copied without rounding, unlike Elevation and
                                    // BaseDemand.
                                    rowBuffer["InitQuality"] = jun.InitQuality;
                                    rowBuffer["FireSaftyRating"] = jun.FireSaftyRating;
                                    rowBuffer["MaxFFlow"] = jun.MFFlow;
                                    rowBuffer["CJnt"] = jun.CJnt;
                                    rowBuffer["CPressure"] = jun.CPress;
                                    rowBuffer["CPipe"] = jun.CPipe;
                                    rowBuffer["CVelocity"] = jun.CVel;
                                    
                                    // The summary fields are filled by position. Indices 0 and 1
                                    // go to MinDemand and MaxDemand, then head, pressure and
                                    // quality follow in min/max pairs. Changing an index or a
                                    // field name here breaks that pairing.
                                    rowBuffer["MinDemand"] = jun.GetSummaryValue(0);
                                    rowBuffer["MaxDemand"] = jun.GetSummaryValue(1);
                                    rowBuffer["MinHead"] = jun.GetSummaryValue(2);
                                    rowBuffer["MaxHead"] = jun.GetSummaryValue(3);
                                    rowBuffer["MinPressure"] = jun.GetSummaryValue(4);
                                    rowBuffer["MaxPressure"] = jun.GetSummaryValue(5);
                                    rowBuffer["MinQuality"] = jun.GetSummaryValue(6);
                                    rowBuffer["MaxQuality"] = jun.GetSummaryValue(7);
                                    // These surge fields are optional. FindField returns -1 when
                                    // the class has no such field, so each one is written only if
                                    // the schema has it. The unchecked fields above are assigned
                                    // with no such test.
                                    if (rowBuffer.FindField("SurgeMaxHead") >= 0) rowBuffer["SurgeMaxHead"] = jun.SMaxHead;
                                    // Each surge pressure is derived from its matching surge head
                                    // through the junction's GetPressure. SurgeMaxPressure
                                    // therefore always follows SurgeMaxHead, and likewise for the
                                    // min and average pairs.
                                    if (rowBuffer.FindField("SurgeMaxPressure") >= 0) rowBuffer["SurgeMaxPressure"] = jun.GetPressure(jun.SMaxHead);
                                    if (rowBuffer.FindField("SurgeMinHead") >= 0) rowBuffer["SurgeMinHead"] = jun.SMinHead;
                                    if (rowBuffer.FindField("SurgeMinPressure") >= 0) rowBuffer["SurgeMinPressure"] = jun.GetPressure(jun.SMinHead);
                                    if (rowBuffer.FindField("SurgeAvgHead") >= 0) rowBuffer["SurgeAvgHead"] = jun.SAvgHead;
                                    if (rowBuffer.FindField("SurgeAvgPressure") >= 0) rowBuffer["SurgeAvgPressure"] = jun.GetPressure(jun.SAvgHead);

                                    //赋值节点供水分区属性
                                    if (pNodeZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // A junction missing from the zone dictionary gets an
                                        // empty string. When the dictionary is null or the class
                                        // has no Zone field, Zone is never assigned in this
                                        // branch.
                                        if (pNodeZoneDict.ContainsKey(jun.AssetId))
                                            rowBuffer["Zone"] = pNodeZoneDict[jun.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    // An asset without results still gets exactly one row. Its
                                    // result fields are cleared before it is inserted.
                                    if (jun.Output != null && jun.Output.Count > 0)
                                    {
                                        // nCount is used only by the loop that writes every step.
                                        int nCount = jun.Output.Count;
                                        // A zero or positive nTimeStep writes one row from the
                                        // first output entry, Output[0], labelled with the
                                        // requested step's time. Only a negative value writes
                                        // every entry.
                                        if (nTimeStep >= 0)
                                        {
                                            // Time is today's local midnight plus nTimeStep times
                                            // the hydraulic step in seconds. Example: a 3600
                                            // second step and nTimeStep 5 give today at 05:00, and
                                            // nTimeStep 0 gives midnight.
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            rowBuffer["Demand"] = Math.Round(jun.Output[0]["Demand"], nNodeDecimal);
                                            rowBuffer["Head"] = Math.Round(jun.Output[0]["Head"], nNodeDecimal);
                                            rowBuffer["Pressure"] = Math.Round(jun.Output[0]["Pressure"], nNodeDecimal);
                                            rowBuffer["Quality"] = jun.Output[0]["Quality"];
                                            // Demand, Head and Pressure were rounded to
                                            // nNodeDecimal, while Quality is written as it is.
                                            // This is the only row this junction gets in
                                            // single-step mode.
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // Each output entry becomes its own row. The index k
                                            // is both the list position and the step multiplier,
                                            // so with a 900 second step, entry 0 is stamped at
                                            // midnight and entry 3 at 00:45.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                rowBuffer["Demand"] = Math.Round(jun.Output[k]["Demand"], nNodeDecimal);
                                                rowBuffer["Head"] = Math.Round(jun.Output[k]["Head"], nNodeDecimal);
                                                rowBuffer["Pressure"] = Math.Round(jun.Output[k]["Pressure"], nNodeDecimal);
                                                rowBuffer["Quality"] = jun.Output[k]["Quality"];
                                                // Only Time and the four result fields change from
                                                // one step to the next. Shape, the attributes and
                                                // Zone stay the same on all of this junction's rows.
                                                insertBuffer.Insert(rowBuffer);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        rowBuffer["Time"] = null;
                                        rowBuffer["Demand"] = null;
                                        rowBuffer["Head"] = null;
                                        rowBuffer["Pressure"] = null;
                                        rowBuffer["Quality"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // The count goes up once per junction, whether it produced one
                                    // row, many rows, or the single row without results.
                                    nTotal++;
                                }
                            }
                        }
                        else if (nAssetType == WaterAssetType.Tank)
                        {
                            var tList = pWaterModel.Tanks;
                            // The same rules as for junctions apply: a null or empty tank list
                            // writes nothing, and so does an empty selection when bApplySelection
                            // is set.
                            bool bHasTank = tList != null && tList.Count > 0;
                            if (bApplySelection && bHasTank)
                            {
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // The inner join on AssetId keeps tanks in model order, drops
                                    // tanks that are not selected, and repeats a tank once for
                                    // each time its ID appears in the selection.
                                    tList = tList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    bHasTank = tList.Count > 0;
                                }
                                else
                                {
                                    bHasTank = false;
                                }
                            }
                            if (bHasTank)
                            {
                                foreach (var tank in tList)
                                {
                                    // Tanks are points at their model X and Y, like junctions.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(tank.X, tank.Y);
                                    rowBuffer["AssetID"] = tank.AssetId;
                                    rowBuffer["Elevation"] = Math.Round(tank.Elevation, nNodeDecimal);
                                    // Elevation and Diameter are rounded to nNodeDecimal.
                                    // InitLevel and InitQuality are copied as they are.
                                    rowBuffer["Diameter"] = Math.Round(tank.Diameter, nNodeDecimal);
                                    rowBuffer["InitLevel"] = tank.InitLevel;
                                    rowBuffer["InitQuality"] = tank.InitQuality;
                                    // MinLevel, MaxLevel and MinVolume are written only when the
                                    // class has those fields.
                                    if (rowBuffer.FindField("MinLevel") >= 0) rowBuffer["MinLevel"] = tank.MinLevel;
                                    if (rowBuffer.FindField("MaxLevel") >= 0) rowBuffer["MaxLevel"] = tank.MaxLevel;
                                    if (rowBuffer.FindField("MinVolume") >= 0) rowBuffer["MinVolume"] = tank.MinVolume;

                                    //赋值节点供水分区属性
                                    if (pNodeZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // Tanks use the node zone dictionary, as junctions do. An
                                        // ID with no entry gets an empty string.
                                        if (pNodeZoneDict.ContainsKey(tank.AssetId))
                                            rowBuffer["Zone"] = pNodeZoneDict[tank.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    if (tank.Output != null && tank.Output.Count > 0)
                                    {
                                        int nCount = tank.Output.Count;
                                        // Tank results carry Flow where junctions carry Demand.
                                        // Flow, Head and Pressure are rounded with nNodeDecimal,
                                        // the node setting, and Quality is not rounded.
                                        if (nTimeStep >= 0)
                                        {
                                            // This uses the same time rule as junctions: nTimeStep
                                            // times the hydraulic step, in seconds after today's
                                            // midnight.
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            rowBuffer["Flow"] = Math.Round(tank.Output[0]["Flow"], nNodeDecimal);
                                            rowBuffer["Head"] = Math.Round(tank.Output[0]["Head"], nNodeDecimal);
                                            rowBuffer["Pressure"] = Math.Round(tank.Output[0]["Pressure"], nNodeDecimal);
                                            rowBuffer["Quality"] = tank.Output[0]["Quality"];
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // One row per output entry, with k as both the index
                                            // and the step multiplier for Time.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                rowBuffer["Flow"] = Math.Round(tank.Output[k]["Flow"], nNodeDecimal);
                                                rowBuffer["Head"] = Math.Round(tank.Output[k]["Head"], nNodeDecimal);
                                                rowBuffer["Pressure"] = Math.Round(tank.Output[k]["Pressure"], nNodeDecimal);
                                                rowBuffer["Quality"] = tank.Output[k]["Quality"];
                                                insertBuffer.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        rowBuffer["Time"] = null;
                                        rowBuffer["Flow"] = null;
                                        rowBuffer["Head"] = null;
                                        rowBuffer["Pressure"] = null;
                                        rowBuffer["Quality"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // One count per tank, however many rows it produced.
                                    nTotal++;
                                }
                            }
                        }
                        else if (nAssetType == WaterAssetType.Reservoir)
                        {
                            var rList = pWaterModel.Reservoirs;
                            // A null or empty reservoir list writes nothing, and the selection is
                            // not queried.
                            bool bHasRes = rList != null && rList.Count > 0;
                            if (bApplySelection && bHasRes)
                            {
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // The inner join on AssetId works as it does for the other
                                    // types: model order is kept, unmatched reservoirs are
                                    // dropped, and a repeated selected ID repeats the reservoir.
                                    rList = rList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    bHasRes = rList.Count > 0;
                                }
                                else 
                                {
                                    bHasRes = false;
                                }
                            }

                            if (bHasRes)
                            {
                                foreach (var tank in rList)
                                {
                                    // Reservoirs get only AssetID, Elevation, InitQuality, Shape
                                    // and Zone as static fields. No diameter, level or summary
                                    // fields are written in this branch.
                                    rowBuffer["AssetID"] = tank.AssetId;
                                    rowBuffer["Elevation"] = Math.Round(tank.Elevation, nNodeDecimal);
                                    rowBuffer["InitQuality"] = tank.InitQuality;

                                    // Shape is set after the attributes here, unlike the other
                                    // node branches. The order does not matter, because nothing is
                                    // inserted until the result block below.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(tank.X, tank.Y);

                                    //赋值节点供水分区属性
                                    if (pNodeZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // Reservoirs also use the node zone dictionary, with an
                                        // empty string for a missing ID.
                                        if (pNodeZoneDict.ContainsKey(tank.AssetId))
                                            rowBuffer["Zone"] = pNodeZoneDict[tank.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    if (tank.Output != null && tank.Output.Count > 0)
                                    {
                                        int nCount = tank.Output.Count;
                                        // Reservoir rows carry Flow, Head, Pressure and Quality.
                                        // The first three are rounded with nNodeDecimal, as for
                                        // tanks.
                                        if (nTimeStep >= 0)
                                        {
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            rowBuffer["Flow"] = Math.Round(tank.Output[0]["Flow"], nNodeDecimal);
                                            rowBuffer["Head"] = Math.Round(tank.Output[0]["Head"], nNodeDecimal);
                                            rowBuffer["Pressure"] = Math.Round(tank.Output[0]["Pressure"], nNodeDecimal);
                                            rowBuffer["Quality"] = tank.Output[0]["Quality"];
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // This writes every output entry as its own row,
                                            // stamped k hydraulic steps after midnight.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                rowBuffer["Flow"] = Math.Round(tank.Output[k]["Flow"], nNodeDecimal);
                                                rowBuffer["Head"] = Math.Round(tank.Output[k]["Head"], nNodeDecimal);
                                                rowBuffer["Pressure"] = Math.Round(tank.Output[k]["Pressure"], nNodeDecimal);
                                                rowBuffer["Quality"] = tank.Output[k]["Quality"];
                                                insertBuffer.Insert(rowBuffer);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        rowBuffer["Time"] = null;
                                        rowBuffer["Flow"] = null;
                                        rowBuffer["Head"] = null;
                                        rowBuffer["Pressure"] = null;
                                        rowBuffer["Quality"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // One count per reservoir.
                                    nTotal++;
                                }
                            }
                        }
                        else if (nAssetType == WaterAssetType.Pump)
                        {
                            var pList = pWaterModel.Pumps;
                            // Pumps are links. Their shape is a polyline, their zone comes from
                            // the link dictionary, and their results are rounded with
                            // nLinkDecimal.
                            bool bHasPump = pList != null && pList.Count > 0;
                            if (bApplySelection && bHasPump)
                            {
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // The inner join on AssetId keeps selected pumps in model
                                    // order. A duplicate selected ID duplicates the pump's rows.
                                    pList = pList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    bHasPump = pList.Count > 0;
                                }
                                else
                                {
                                    bHasPump = false;
                                }
                            }
                            if (bHasPump)
                            {
                                foreach (var pump in pList)
                                {
                                    rowBuffer["AssetID"] = pump.AssetId;
                                    // MinorLoss is copied without rounding.
                                    rowBuffer["MinorLoss"] = pump.MinorLoss;
                                    // PumpCurveId, FromNodeId and ToNodeId are optional fields,
                                    // written only when the schema has them.
                                    if (rowBuffer.FindField("PumpCurveId") >=0 ) rowBuffer["PumpCurveId"] = pump.PumpCurveId;
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pump.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pump.ToNodeId;

                                    var pFromPt = GetNodePoint(pump.FromNodeId, pWaterModel);

                                    // InsertNodePoints runs before pump.Points is read, so the
                                    // polyline is built from the vertex list as that call leaves
                                    // it.
                                    InsertNodePoints(pump, pWaterModel);
                                    // GetMapPoints turns the vertex list into map points, and
                                    // PolylineBuilderEx joins them in list order into one
                                    // polyline.
                                    var polyline = PolylineBuilderEx.CreatePolyline(GetMapPoints(pump.Points));
                                    rowBuffer["Shape"] = polyline;

                                    //赋值管段供水分区属性
                                    if (pLinkZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // Links look up their zone in pLinkZoneDict, not the node
                                        // dictionary. An ID with no entry gets an empty string.
                                        if (pLinkZoneDict.ContainsKey(pump.AssetId))
                                            rowBuffer["Zone"] = pLinkZoneDict[pump.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    if (pump.Output != null && pump.Output.Count > 0)
                                    {
                                        int nCount = pump.Output.Count;
                                        // Link results are Flow, Headloss, Quality and Status.
                                        // Flow and Headloss are rounded to nLinkDecimal, while
                                        // Quality and Status are copied. Pump Flow keeps its sign,
                                        // because only pipes split flow into direction and
                                        // magnitude.
                                        if (nTimeStep >= 0)
                                        {
                                            // The time stamp is the requested step times the
                                            // hydraulic step, in seconds after today's midnight.
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            rowBuffer["Flow"] = Math.Round(pump.Output[0]["Flow"], nLinkDecimal);
                                            rowBuffer["Headloss"] = Math.Round(pump.Output[0]["Headloss"], nLinkDecimal);
                                            rowBuffer["Quality"] = pump.Output[0]["Quality"];
                                            rowBuffer["Status"] = pump.Output[0]["Status"];
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // Each output entry gives one pump row, stamped k
                                            // steps after midnight.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                rowBuffer["Flow"] = Math.Round(pump.Output[k]["Flow"], nLinkDecimal);
                                                rowBuffer["Headloss"] = Math.Round(pump.Output[k]["Headloss"], nLinkDecimal);
                                                rowBuffer["Quality"] = pump.Output[k]["Quality"];
                                                rowBuffer["Status"] = pump.Output[k]["Status"];
                                                insertBuffer.Insert(rowBuffer);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        rowBuffer["Time"] = null;
                                        rowBuffer["Flow"] = null;
                                        rowBuffer["Headloss"] = null;
                                        rowBuffer["Quality"] = null;
                                        rowBuffer["Status"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // One count per pump.
                                    nTotal++;
                                }
                            }
                        }
                        else if (nAssetType == WaterAssetType.Valve)
                        {
                            var vList = pWaterModel.Valves;
                            // Valves follow the pump pattern: a polyline shape, link zones, and
                            // results rounded with nLinkDecimal.
                            bool bHasValve = vList != null && vList.Count > 0;
                            if (bApplySelection && bHasValve)
                            {
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // The inner join on AssetId keeps selected valves in model
                                    // order. Unselected valves write nothing.
                                    vList = vList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    bHasValve = vList.Count > 0;
                                }
                                else
                                {
                                    bHasValve = false;
                                }
                            }
                            if (bHasValve)
                            {
                                foreach (var valve in vList)
                                {
                                    rowBuffer["AssetID"] = valve.AssetId;
                                    // ValveType and Diameter are assigned without a FindField
                                    // check. Diameter is copied without rounding here, unlike the
                                    // tank diameter.
                                    rowBuffer["ValveType"] = valve.ValveType;
                                    rowBuffer["Diameter"] = valve.Diameter;
                                    // FromNodeId and ToNodeId are written only when those fields
                                    // exist.
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = valve.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = valve.ToNodeId;

                                    var pFromPt = GetNodePoint(valve.FromNodeId, pWaterModel);

                                    // The vertex list is passed through InsertNodePoints before it
                                    // is converted, as for pumps, so the shape uses the list as
                                    // that call leaves it.
                                    InsertNodePoints(valve, pWaterModel);
                                    var polyline = PolylineBuilderEx.CreatePolyline(GetMapPoints(valve.Points));
                                    rowBuffer["Shape"] = polyline;

                                    //赋值管段供水分区属性
                                    if (pLinkZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // The valve zone comes from the link dictionary, with an
                                        // empty string for a valve that is not listed.
                                        if (pLinkZoneDict.ContainsKey(valve.AssetId))
                                            rowBuffer["Zone"] = pLinkZoneDict[valve.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    if (valve.Output != null && valve.Output.Count > 0)
                                    {
                                        int nCount = valve.Output.Count;
                                        // In single-step mode, Output[0] is written once, stamped
                                        // with the requested step's time.
                                        if (nTimeStep >= 0)
                                        {
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            rowBuffer["Flow"] = Math.Round(valve.Output[0]["Flow"], nLinkDecimal);
                                            rowBuffer["Headloss"] = Math.Round(valve.Output[0]["Headloss"], nLinkDecimal);
                                            rowBuffer["Quality"] = valve.Output[0]["Quality"];
                                            rowBuffer["Status"] = valve.Output[0]["Status"];
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // In all-steps mode, every output entry becomes a row,
                                            // with k as both the index and the time multiplier.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                rowBuffer["Flow"] = Math.Round(valve.Output[k]["Flow"], nLinkDecimal);
                                                rowBuffer["Headloss"] = Math.Round(valve.Output[k]["Headloss"], nLinkDecimal);
                                                rowBuffer["Quality"] = valve.Output[k]["Quality"];
                                                rowBuffer["Status"] = valve.Output[k]["Status"];
                                                insertBuffer.Insert(rowBuffer);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        rowBuffer["Time"] = null;
                                        rowBuffer["Flow"] = null;
                                        rowBuffer["Headloss"] = null;
                                        rowBuffer["Quality"] = null;
                                        rowBuffer["Status"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // One count per valve.
                                    nTotal++;
                                }
                            }
                        }
                        else if (nAssetType == WaterAssetType.Pipe)
                        {
                            var pList = pWaterModel.Pipes;
                            // This pList belongs to the pipe branch's own scope. It shares only
                            // its name with the pump branch's local.
                            bool bHasPipe = pList != null && pList.Count > 0;
                            if (bApplySelection && bHasPipe)
                            {
                                List<string> filterlist = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (filterlist != null && filterlist.Count() > 0)
                                {
                                    // The inner join on AssetId keeps selected pipes in model
                                    // order. A selected ID repeated in the filter list writes that
                                    // pipe twice.
                                    pList = pList.Join(filterlist, up => up.AssetId, id => id, (up, id) => up).ToList();
                                    bHasPipe = pList.Count > 0;
                                }
                                else
                                {
                                    bHasPipe = false;
                                }
                            }
                            if (bHasPipe)
                            {
                                foreach (var pipe in pList)
                                {
                                    rowBuffer["AssetID"] = pipe.AssetId;
                                    // Length and Roughness are rounded to nLinkDecimal. Diameter,
                                    // MinorLoss, CheckValve and the two coefficients are copied as
                                    // they are.
                                    rowBuffer["Length"] = Math.Round(pipe.Length, nLinkDecimal);
                                    rowBuffer["Diameter"] = pipe.Diameter;
                                    rowBuffer["Roughness"] = Math.Round(pipe.Roughness, nLinkDecimal); ;
                                    rowBuffer["MinorLoss"] = pipe.MinorLoss;
                                    rowBuffer["CheckValve"] = pipe.CheckValve;
                                    rowBuffer["InitialStatus"] = pipe.InitialStatus;
                                    rowBuffer["BulkCoeff"] = pipe.BulkCoeff;
                                    rowBuffer["WallCoeff"] = pipe.WallCoeff;
                                    rowBuffer["InitialStatus"] = pipe.InitialStatus;
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pipe.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pipe.ToNodeId;

                                    // InsertNodePoints is called before pipe.Points is read, so
                                    // the polyline comes from the vertex list as that call leaves
                                    // it.
                                    InsertNodePoints(pipe, pWaterModel);
                                    var polyline = PolylineBuilderEx.CreatePolyline(GetMapPoints(pipe.Points));

                                    rowBuffer["Shape"] = polyline;

                                    // These per-pipe fields are copied directly from pipe
                                    // properties and repeat on every time-step row of the pipe.
                                    rowBuffer["LowPressureNode"] = pipe.LowPressureNode;
                                    rowBuffer["PercentLowPressureNode"] = pipe.PerLowPresNode;
                                    rowBuffer["HighVelocityPipe"] = pipe.HighVelocityPipe;
                                    rowBuffer["PercentHighVelocityPipe"] = pipe.PerHighVelPipe;
                                    rowBuffer["HighHeadlossPipe"] = pipe.HighHeadlossPipe;
                                    rowBuffer["PercentHighHeadlossPipe"] = pipe.PerHighLossPipe;
                                    rowBuffer["ServiceDisrupted"] = pipe.ServiceDisrupted;
                                    rowBuffer["WaterServiceAvailability"] = pipe.ServAvail;
                                    rowBuffer["ImpactedDemand"] = pipe.ImpactedDmd;
                                    rowBuffer["ImpactedJunctions"] = pipe.ImpactedJunctions;
                                    rowBuffer["ImpactedPopulation"] = pipe.ImpactedPopulation;
                                    // The summary fields are filled by position. Indices 0 to 7
                                    // are min/max pairs for flow, velocity, unit headloss and
                                    // pressure, and index 8 goes to MinQuality. The index-to-field
                                    // pairing is fixed here.
                                    rowBuffer["MinFlow"] = pipe.GetSummaryValue(0);
                                    rowBuffer["MaxFlow"] = pipe.GetSummaryValue(1);
                                    rowBuffer["MinVelocity"] = pipe.GetSummaryValue(2);
                                    rowBuffer["MaxVelocity"] = pipe.GetSummaryValue(3);
                                    rowBuffer["MinUnitHeadloss"] = pipe.GetSummaryValue(4);
                                    rowBuffer["MaxUnitHeadloss"] = pipe.GetSummaryValue(5);
                                    rowBuffer["MinPressure"] = pipe.GetSummaryValue(6);
                                    rowBuffer["MaxPressure"] = pipe.GetSummaryValue(7);
                                    rowBuffer["MinQuality"] = pipe.GetSummaryValue(8);
                                    // DirectionChanges is written only if the class has that
                                    // field.
                                    if (rowBuffer.FindField("DirectionChanges") >= 0) rowBuffer["DirectionChanges"] = pipe.DirectionChanges;

                                    //赋值管段供水分区属性
                                    if (pLinkZoneDict != null && (rowBuffer.FindField("Zone") >= 0))
                                    {
                                        // The pipe zone comes from the link dictionary. A pipe
                                        // that is not listed gets an empty string.
                                        if (pLinkZoneDict.ContainsKey(pipe.AssetId))
                                            rowBuffer["Zone"] = pLinkZoneDict[pipe.AssetId];
                                        else
                                            rowBuffer["Zone"] = "";
                                    }
                                    if (pipe.Output != null && pipe.Output.Count > 0)
                                    {
                                        int nCount = pipe.Output.Count;
                                        // In single-step mode, the pipe's first output entry is
                                        // written once, with the requested step's time.
                                        if (nTimeStep >= 0)
                                        {
                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                            // Flow is split into a sign and a magnitude.
                                            // FlowDirection is 1, 0 or -1, and Flow holds the
                                            // absolute value. Example: a flow of -3.14159 with
                                            // nLinkDecimal 2 gives FlowDirection -1 and Flow 3.14.
                                            float rFlow = pipe.Output[0]["Flow"];
                                            if (rFlow > 0) rowBuffer["FlowDirection"] = 1;
                                            else if (rFlow == 0) rowBuffer["FlowDirection"] = 0;
                                            else if (rFlow < 0) rowBuffer["FlowDirection"] = -1;

                                            rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);

                                            // Pipes are the only type whose Quality is rounded,
                                            // here with nLinkDecimal. They also write Velocity,
                                            // UnitHeadloss and Pressure, which the other link
                                            // types do not.
                                            rowBuffer["Velocity"] = Math.Round(pipe.Output[0]["Velocity"], nLinkDecimal);
                                            rowBuffer["Headloss"] = Math.Round(pipe.Output[0]["Headloss"], nLinkDecimal);
                                            rowBuffer["Headloss"] = Math.Round(pipe.Output[0]["Headloss"], nLinkDecimal);
                                            rowBuffer["UnitHeadloss"] = Math.Round(pipe.Output[0]["UnitHeadloss"], nLinkDecimal);
                                            rowBuffer["Quality"] = Math.Round(pipe.Output[0]["Quality"], nLinkDecimal);
                                            rowBuffer["Pressure"] = Math.Round(pipe.Output[0]["Pressure"], nLinkDecimal);
                                            rowBuffer["Status"] = pipe.Output[0]["Status"];
                                            insertBuffer.Insert(rowBuffer);
                                        }
                                        else
                                        {
                                            // In all-steps mode, each output entry becomes a row,
                                            // and direction and magnitude are recomputed from that
                                            // step's flow.
                                            for (int k = 0; k < nCount; k++)
                                            {
                                                rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                float rFlow = pipe.Output[k]["Flow"];
                                                // FlowDirection is taken from each step's own flow,
                                                // so a reversal between steps shows up as a change
                                                // in sign from one row to the next.
                                                if (rFlow > 0) rowBuffer["FlowDirection"] = 1;
                                                else if (rFlow == 0) rowBuffer["FlowDirection"] = 0;
                                                else if (rFlow < 0) rowBuffer["FlowDirection"] = -1;

                                                rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);

                                                rowBuffer["Velocity"] = Math.Round(pipe.Output[k]["Velocity"], nLinkDecimal);
                                                rowBuffer["Headloss"] = Math.Round(pipe.Output[k]["Headloss"], nLinkDecimal);
                                                rowBuffer["UnitHeadloss"] = Math.Round(pipe.Output[k]["UnitHeadloss"], nLinkDecimal);
                                                rowBuffer["Quality"] = Math.Round(pipe.Output[k]["Quality"], nLinkDecimal);
                                                rowBuffer["Pressure"] = Math.Round(pipe.Output[k]["Pressure"], nLinkDecimal);
                                                rowBuffer["Status"] = pipe.Output[k]["Status"];
                                                insertBuffer.Insert(rowBuffer);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // FlowDirection is cleared here as well, so a pipe without
                                        // results does not keep the direction of the pipe before
                                        // it.
                                        rowBuffer["Time"] = null;
                                        rowBuffer["FlowDirection"] = null;
                                        rowBuffer["Flow"] = null;
                                        rowBuffer["Velocity"] = null;
                                        rowBuffer["Headloss"] = null;
                                        rowBuffer["UnitHeadloss"] = null;
                                        rowBuffer["Quality"] = null;
                                        rowBuffer["Pressure"] = null;
                                        rowBuffer["Status"] = null;
                                        insertBuffer.Insert(rowBuffer);
                                    }

                                    // One count per pipe, whatever the number of rows.
                                    nTotal++;
                                }
                            }
                        }
                        // Flush sends the cursor's buffered rows to the class. It runs once, after
                        // the chosen branch, and is skipped when an exception jumps to the catch.
                        insertBuffer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged. The stack trace is not kept.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Logger);
                bSuccess = false;
            }
            // This is logged on both success and failure. After a failure, nTotal tells how many
            // assets had all their rows inserted before the error.
            ServiceModule.ShowMsg(nAssetType.ToString() + " digital twin features created: " + nTotal.ToString(), MessageCategory.Logger);
            // The method returns false when writing failed, and the failure is also logged.
            return bSuccess;
        }
    }
}
