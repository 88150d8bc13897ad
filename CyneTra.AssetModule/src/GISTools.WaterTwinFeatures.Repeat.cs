/*
 * Rebuilds a feature class of digital twin features for one water asset type from a hydraulic
 * model and its analysis results. It first deletes every existing row. It then picks the model's
 * list for the requested type (junctions, tanks, reservoirs, pumps, valves or pipes) and, if
 * selection is applied, narrows that list to the selected asset IDs. Each remaining asset is
 * written through one insert cursor and one shared row buffer: point geometry for nodes, polylines
 * for links, static and summary attributes, an optional zone, and either one row per output time
 * step, one row for a requested step, or one row with empty time-series fields.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 자산 정보 갱신
    /// </summary>
    public partial class GISTools
    {
        #region -----------디지털트윈 피처 생성-----------
        /// <summary>
        /// 동적 분석 결과가 반영된 디지털 트윈 피처 생성
        /// </summary>
        /// <param name="pNodeZoneDict">
        /// 지역 데이터
        /// - key : 관망 데이터의 자산 ID (애니메이션에서는 Name으로 표출됨)
        /// - value : 지역 이름 혹은 지역 코드
        /// </param>
        /// <param name="pLinkZoneDict">
        /// 지역 데이터
        /// - key : 관망 데이터의 자산 ID (애니메이션에서는 Name으로 표출됨)
        /// - value : 지역 이름 혹은 지역 코드
        /// </param>
        public static async Task<bool> CreateWaterTwinFeaturesAsync(WaterAssetType nAssetType, FeatureClass pFeatureClass, int nTimeStep, WaterModelInfo pWaterModel,
            bool bApplySelection, int nNodeDecimal, int nLinkDecimal, Dictionary<string, string>? pNodeZoneDict = null, Dictionary<string, string>? pLinkZoneDict = null)
        {
            // The hydraulic step is used as a number of seconds when time stamps are built below.
            // For example, a step of 3600 turns step index 2 into 02:00 of the current day.
            int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();
            
            // 기존에 생성된 디지털 트윈 피처가 있다면 모두 삭제
            pFeatureClass.DeleteRows(new QueryFilter());

            // 생성된 피처 개수
            int nTotal = 0;
            // The delete above runs outside this try block, so a failure while clearing the old
            // rows reaches the caller as an exception rather than as a false result. Once it has
            // succeeded the class is already empty, so any later failure leaves only what was
            // inserted before it, or nothing.
            bool bResult = true;
            // Any exception inside the cursor block is shown as a message; the method still
            // reports the count but returns false, so callers can tell a failed or partial write
            // by the return value.
            try
            {
                // 정해진 횟수만큼 피처를 갱신함
                using (var pInsertCursor = pFeatureClass.CreateInsertCursor())
                {
                    // A single row buffer is reused for every asset and every time step. Fields
                    // set for one asset stay in the buffer until overwritten, so an optional
                    // column skipped for a later asset keeps the previous asset's value. The
                    // time-series fields of an asset without output are cleared.
                    using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // Every branch follows the same pattern: take the model list, optionally
                        // narrow it by selection, then write one or more rows per asset. An asset
                        // type with no case here inserts nothing, so after the delete above the
                        // class stays empty and the method still returns true with a count of 0.
                        switch (nAssetType)
                        {
                            // 접합부 디지털 트윈 피처 생성
                            case WaterAssetType.JUNCTION:
                                // 노드 정보를 가져옴
                                List<Junction>? pJunctionList = pWaterModel.Junctions;
                                // A null list and an empty list are treated alike, and in both
                                // cases no junction rows are written. The selection filter is only
                                // requested when there is at least one junction to filter.
                                bool bHasJunctions = pJunctionList != null && pJunctionList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasJunctions)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // When selection is applied and the filter comes back null or
                                    // empty, nothing is written for this type. An empty selection
                                    // does not mean "all assets".
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 노드 정보만 필터링
                                        pJunctionList = pJunctionList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // LINQ Join is an inner join that keeps the order of the
                                        // junction list and yields one result for each matching
                                        // pair. IDs in the filter that match no junction are
                                        // dropped. A duplicate ID repeats the junction: the filter
                                        // ["J1","J1"] gives J1 twice, so it is inserted twice and
                                        // counted twice.
                                        bHasJunctions = pJunctionList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so this
                                        // type produces no features at all.
                                        bHasJunctions = false;
                                    }
                                }

                                // 노드 데이터가 있는 경우
                                if (bHasJunctions)
                                {
                                    // 노드의 데이터만큼 반복함
                                    foreach (Junction pJunction in pJunctionList!)
                                    {
                                        // Get XY
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pJunction.AssetId;
                                        // Math.Round uses banker's rounding by default and needs a
                                        // decimal count from 0 to 15. For example, 12.3456 with
                                        // nNodeDecimal 2 becomes 12.35. A count outside that range
                                        // throws, and the catch block then turns the throw into a
                                        // false result.
                                        pRowBuffer["Elevation"] = Math.Round(pJunction.Elevation, nNodeDecimal); // 표고
                                        pRowBuffer["BaseDemand"] = Math.Round(pJunction.BaseDemand, nNodeDecimal); // 기본 수요
                                        
                                        // 분석 결과 속성
                                        pRowBuffer["InitQuality"] = pJunction.InitQuality; // 초기 품질
                                        // These analysis values are copied without rounding. They
                                        // and the other columns written without a FindField check
                                        // must exist in the feature class schema.
                                        pRowBuffer["FireSaftyRating"] = pJunction.FireSaftyRating;
                                        pRowBuffer["MaxFFlow"] = pJunction.MFFlow; // 최대 화재 유량
                                        pRowBuffer["CJnt"] = pJunction.CJnt; // 차단 지속 시간
                                        pRowBuffer["CPressure"] = pJunction.CPress; // 차단 후 압력
                                        pRowBuffer["CPipe"] = pJunction.CPipe; // 차단 후 영향 배관
                                        pRowBuffer["CVelocity"] = pJunction.CVel; // 차단 후 영향 배관 유속

                                        // Summary values are read by position, 0 through 7 in
                                        // min/max pairs for demand, head, pressure and quality.
                                        // The index for each column must match the order
                                        // GetSummaryValue stores them in. They are not rounded.
                                        pRowBuffer["MinDemand"] = pJunction.GetSummaryValue(0); // 최소 수요
                                        pRowBuffer["MaxDemand"] = pJunction.GetSummaryValue(1); // 최대 수요
                                        pRowBuffer["MinHead"] = pJunction.GetSummaryValue(2); // 최소 수두
                                        pRowBuffer["MaxHead"] = pJunction.GetSummaryValue(3); // 최대 수두
                                        pRowBuffer["MinPressure"] = pJunction.GetSummaryValue(4); // 최소 압력
                                        pRowBuffer["MaxPressure"] = pJunction.GetSummaryValue(5); // 최대 압력
                                        pRowBuffer["MinQuality"] = pJunction.GetSummaryValue(6); // 최소 품질
                                        pRowBuffer["MaxQuality"] = pJunction.GetSummaryValue(7); // 최대 품질

                                        // FindField returns -1 when the column is absent, so surge
                                        // columns are written only to classes that have them. Each
                                        // surge pressure is derived from the matching surge head
                                        // through the junction's GetPressure rather than read
                                        // directly.
                                        if (pRowBuffer.FindField("SurgeMaxHead") >= 0) pRowBuffer["SurgeMaxHead"] = pJunction.SMaxHead;
                                        if (pRowBuffer.FindField("SurgeMaxPressure") >= 0) pRowBuffer["SurgeMaxPressure"] = pJunction.GetPressure(pJunction.SMaxHead);
                                        if (pRowBuffer.FindField("SurgeMinHead") >= 0) pRowBuffer["SurgeMinHead"] = pJunction.SMinHead;
                                        if (pRowBuffer.FindField("SurgeMinPressure") >= 0) pRowBuffer["SurgeMinPressure"] = pJunction.GetPressure(pJunction.SMinHead);
                                        if (pRowBuffer.FindField("SurgeAvgHead") >= 0) pRowBuffer["SurgeAvgHead"] = pJunction.SAvgHead;
                                        if (pRowBuffer.FindField("SurgeAvgPressure") >= 0) pRowBuffer["SurgeAvgPressure"] = pJunction.GetPressure(pJunction.SAvgHead);

                                        // 지역 데이터가 있는 경우
                                        if (pNodeZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // Zone is written only when a zone dictionary was
                                                // passed and the column exists. An asset ID missing
                                                // from the dictionary gets an empty string. When no
                                                // dictionary is passed, the Zone field is not
                                                // touched for any asset in this call.
                                                if (pNodeZoneDict.ContainsKey(pJunction.AssetId)) pRowBuffer["Zone"] = pNodeZoneDict[pJunction.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }

                                        // 시계열 출력값이 있는 경우
                                        if (pJunction.Output != null && pJunction.Output.Count > 0)
                                        {
                                            // nCount is the number of output entries, one per
                                            // reported time step. The loop below uses it only when
                                            // all steps are written.
                                            int nCount = pJunction.Output.Count;
                                            // A non-negative nTimeStep asks for a single row per
                                            // asset. A negative value writes one row for every
                                            // output entry.
                                            if (nTimeStep >= 0)
                                            {
                                                // The time stamp is the current local date at
                                                // midnight plus nHydTimeStep × nTimeStep seconds.
                                                // For example, a step of 900 seconds and nTimeStep 4
                                                // give 01:00 today.
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                // In the single-step branch the values come from the
                                                // first output entry, Output[0], while the time
                                                // stamp comes from nTimeStep.
                                                pRowBuffer["Demand"] = Math.Round(pJunction.Output[0]["Demand"], nNodeDecimal); // 수요
                                                pRowBuffer["Head"] = Math.Round(pJunction.Output[0]["Head"], nNodeDecimal); // 수두
                                                pRowBuffer["Pressure"] = Math.Round(pJunction.Output[0]["Pressure"], nNodeDecimal); // 압력
                                                pRowBuffer["Quality"] = pJunction.Output[0]["Quality"]; // 품질
                                                // Insert copies the buffer's current values into a
                                                // new row. This lets the same buffer be changed and
                                                // inserted again for the next asset or step.
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // Entry nIdx is stamped nIdx hydraulic steps after
                                                    // today's midnight. With a 3600-second step and 24
                                                    // entries, the rows run from 00:00 to 23:00.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    pRowBuffer["Demand"] = Math.Round(pJunction.Output[nIdx]["Demand"], nNodeDecimal); // 수요
                                                    pRowBuffer["Head"] = Math.Round(pJunction.Output[nIdx]["Head"], nNodeDecimal); // 수두
                                                    pRowBuffer["Pressure"] = Math.Round(pJunction.Output[nIdx]["Pressure"], nNodeDecimal); // 압력
                                                    pRowBuffer["Quality"] = pJunction.Output[nIdx]["Quality"]; // 품질
                                                    // One row is inserted per time step. Every row of
                                                    // the same junction carries the same shape and
                                                    // static attributes, differing only in Time and the
                                                    // four result values.
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A junction with no output still gets exactly one
                                            // row. Its time-series fields are set to null so that
                                            // values left in the buffer by the previous asset are
                                            // not carried into it.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["Demand"] = null;
                                            pRowBuffer["Head"] = null;
                                            pRowBuffer["Pressure"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // nTotal counts assets, not rows. For example, 10
                                        // junctions with 24 outputs each insert 240 rows but add
                                        // 10 to the count.
                                        nTotal++;
                                    }
                                }
                                // The break ends the junction case. Flush below runs for every
                                // case that completes without an exception.
                                break;

                            // 가압장 디지털 트윈 피처 생성
                            case WaterAssetType.TANK:
                                // 노드 정보를 가져옴
                                List<Tank>? pTankList = pWaterModel.Tanks;
                                // The tank case follows the same flow as the junction case: a null
                                // or empty list writes nothing, and the selection filter is only
                                // fetched when tanks exist.
                                bool bHasTanks = pTankList != null && pTankList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasTanks)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // A null or empty selection when selection is applied means no
                                    // tank rows at all.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 노드 정보만 필터링
                                        pTankList = pTankList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // The inner join keeps tank order. A tank ID repeated in
                                        // the filter produces repeated tank rows.
                                        bHasTanks = pTankList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // tanks are written.
                                        bHasTanks = false;
                                    }
                                }

                                // 가압장 데이터가 있는 경우
                                if (bHasTanks)
                                {
                                    // 가압장의 데이터만큼 반복함
                                    foreach (Tank pTank in pTankList!)
                                    {
                                        // Get XY
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pTank.X, pTank.Y);
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pTank.AssetId;
                                        // Tank elevation and diameter use the node decimal count.
                                        // The initial level and quality below are copied
                                        // unrounded.
                                        pRowBuffer["Elevation"] = Math.Round(pTank.Elevation, nNodeDecimal); // 표고
                                        pRowBuffer["Diameter"] = Math.Round(pTank.Diameter, nNodeDecimal); // 직경
                                        
                                        // 분석 결과 속성
                                        pRowBuffer["InitLevel"] = pTank.InitLevel; // 초기 수위
                                        pRowBuffer["InitQuality"] = pTank.InitQuality; // 초기 품질

                                        // Level and volume limits are optional columns, written
                                        // only when FindField finds them in the schema.
                                        if (pRowBuffer.FindField("MinLevel") >= 0) pRowBuffer["MinLevel"] = pTank.MinLevel; // 최소 수위
                                        if (pRowBuffer.FindField("MaxLevel") >= 0) pRowBuffer["MaxLevel"] = pTank.MaxLevel; // 최대 수위
                                        if (pRowBuffer.FindField("MinVolume") >= 0) pRowBuffer["MinVolume"] = pTank.MinVolume; // 최소 용량

                                        // 지역 데이터가 있는 경우
                                        if (pNodeZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // Tanks use the node zone dictionary, keyed by asset
                                                // ID. A missing key writes an empty string.
                                                if (pNodeZoneDict.ContainsKey(pTank.AssetId)) pRowBuffer["Zone"] = pNodeZoneDict[pTank.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }

                                        // 시계열 출력값이 있는 경우
                                        if (pTank.Output != null && pTank.Output.Count > 0)
                                        {
                                            int nCount = pTank.Output.Count;
                                            if (nTimeStep >= 0)
                                            {
                                                // The single-step row is stamped at nHydTimeStep ×
                                                // nTimeStep seconds after today's midnight, and its
                                                // values come from Output[0].
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                // Tanks record Flow where junctions record Demand.
                                                // Quality is left unrounded in both branches.
                                                pRowBuffer["Flow"] = Math.Round(pTank.Output[0]["Flow"], nNodeDecimal); // 유량
                                                pRowBuffer["Head"] = Math.Round(pTank.Output[0]["Head"], nNodeDecimal); // 수두
                                                pRowBuffer["Pressure"] = Math.Round(pTank.Output[0]["Pressure"], nNodeDecimal); // 압력
                                                pRowBuffer["Quality"] = pTank.Output[0]["Quality"]; // 품질
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // With a negative nTimeStep every output entry
                                                    // becomes a row, stamped by its index.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    pRowBuffer["Flow"] = Math.Round(pTank.Output[nIdx]["Flow"], nNodeDecimal); // 유량
                                                    pRowBuffer["Head"] = Math.Round(pTank.Output[nIdx]["Head"], nNodeDecimal); // 수두
                                                    pRowBuffer["Pressure"] = Math.Round(pTank.Output[nIdx]["Pressure"], nNodeDecimal); // 압력
                                                    pRowBuffer["Quality"] = pTank.Output[nIdx]["Quality"]; // 품질
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A tank without output still yields one row, with its
                                            // time-series fields nulled.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["Flow"] = null;
                                            pRowBuffer["Head"] = null;
                                            pRowBuffer["Pressure"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // The count increases once per tank, however many
                                        // time-step rows it produced.
                                        nTotal++;
                                    }
                                }
                                break;

                            // 저수조 디지털 트윈 피처 생성
                            case WaterAssetType.RESERVOIR:
                                // 노드 정보를 가져옴
                                List<Reservoir>? pResList = pWaterModel.Reservoirs;
                                // The reservoir case follows the same filter logic as junctions
                                // and tanks. A null or empty list, or an empty selection, writes
                                // nothing.
                                bool bHasRes = pResList != null && pResList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasRes)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // When selection is applied, a null or empty selection filter
                                    // leaves no reservoirs to write.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 노드 정보만 필터링
                                        pResList = pResList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // Join keeps the model order of reservoirs. Unselected
                                        // reservoirs are dropped, and a reservoir ID repeated in
                                        // the filter gives repeated rows.
                                        bHasRes = pResList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // reservoir rows are written.
                                        bHasRes = false;
                                    }
                                }

                                // 저수조 데이터가 있는 경우
                                if (bHasRes)
                                {
                                    // 저수조의 데이터만큼 반복함
                                    foreach (Reservoir pRes in pResList!)
                                    {
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pRes.AssetId;
                                        // Reservoirs carry only elevation, initial quality, shape
                                        // and zone as static data. They have no summary or
                                        // optional design columns in this branch.
                                        pRowBuffer["Elevation"] = Math.Round(pRes.Elevation, nNodeDecimal); // 표고
                                        pRowBuffer["InitQuality"] = pRes.InitQuality; // 초기 품질
                                        
                                        // Get XY
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pRes.X, pRes.Y);
                                        
                                        // 지역 데이터가 있는 경우
                                        if (pNodeZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // The node zone dictionary is shared by junctions,
                                                // tanks and reservoirs. Its keys are matched against
                                                // each reservoir's AssetId.
                                                if (pNodeZoneDict.ContainsKey(pRes.AssetId)) pRowBuffer["Zone"] = pNodeZoneDict[pRes.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }
                                        
                                        // 시계열 출력값이 있는 경우
                                        if (pRes.Output != null && pRes.Output.Count > 0)
                                        {
                                            // nCount sizes the per-step loop used when nTimeStep
                                            // is negative.
                                            int nCount = pRes.Output.Count;
                                            // A non-negative nTimeStep produces one reservoir row.
                                            // A negative one produces a row for every output
                                            // entry.
                                            if (nTimeStep >= 0)
                                            {
                                                // The time is set from nTimeStep, while the result
                                                // values come from the first output entry.
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                pRowBuffer["Flow"] = Math.Round(pRes.Output[0]["Flow"], nNodeDecimal); // 유량
                                                pRowBuffer["Head"] = Math.Round(pRes.Output[0]["Head"], nNodeDecimal); // 수두
                                                pRowBuffer["Pressure"] = Math.Round(pRes.Output[0]["Pressure"], nNodeDecimal); // 압력
                                                pRowBuffer["Quality"] = pRes.Output[0]["Quality"]; // 품질
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // Each entry index is multiplied by the hydraulic
                                                    // step in seconds. For example, index 6 with a
                                                    // 600-second step gives 01:00.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    pRowBuffer["Flow"] = Math.Round(pRes.Output[nIdx]["Flow"], nNodeDecimal); // 유량
                                                    pRowBuffer["Head"] = Math.Round(pRes.Output[nIdx]["Head"], nNodeDecimal); // 수두
                                                    pRowBuffer["Pressure"] = Math.Round(pRes.Output[nIdx]["Pressure"], nNodeDecimal); // 압력
                                                    pRowBuffer["Quality"] = pRes.Output[nIdx]["Quality"]; // 품질
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A reservoir without results still appears once, with
                                            // null time-series fields.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["Flow"] = null;
                                            pRowBuffer["Head"] = null;
                                            pRowBuffer["Pressure"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // One count per reservoir, regardless of how many rows it
                                        // produced.
                                        nTotal++;
                                    }
                                }
                                break;

                            // 펌프장 디지털 트윈 피처 생성
                            case WaterAssetType.PUMP:
                                // 링크 정보를 가져옴
                                List<Pump>? pPumpList = pWaterModel.Pumps;
                                // The pump case starts the link types. It has the same list and
                                // selection handling as the node cases, but the rows get polyline
                                // geometry and use the link zone dictionary.
                                bool bHasPumps = pPumpList != null && pPumpList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasPumps)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // When selection is applied, a null or empty filter leaves no
                                    // pumps to write.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 링크 정보만 필터링
                                        pPumpList = pPumpList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // Join keeps pump order and drops pumps whose IDs are not
                                        // selected.
                                        bHasPumps = pPumpList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // pumps are written.
                                        bHasPumps = false;
                                    }
                                }

                                // 펌프장 데이터가 있는 경우
                                if (bHasPumps)
                                {
                                    // 펌프장의 데이터만큼 반복함
                                    foreach (Pump pPump in pPumpList!)
                                    {
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pPump.AssetId;
                                        // MinorLoss is copied unrounded. The curve and end-node
                                        // IDs are optional columns, set only when the schema has
                                        // them.
                                        pRowBuffer["MinorLoss"] = pPump.MinorLoss;
                                        if (pRowBuffer.FindField("PumpCurveId") >= 0) pRowBuffer["PumpCurveId"] = pPump.PumpCurveId;
                                        if (pRowBuffer.FindField("FromNodeId") >= 0) pRowBuffer["FromNodeId"] = pPump.FromNodeId;
                                        if (pRowBuffer.FindField("ToNodeId") >= 0) pRowBuffer["ToNodeId"] = pPump.ToNodeId;
                                        // InsertNodePoints is given the pump and the model and
                                        // runs before the polyline is built from the pump's
                                        // Points. Whatever it does to the pump is therefore in
                                        // place when the geometry is read.
                                        MapPoint pFromPt = GetNodePoint(pPump.FromNodeId, pWaterModel);
                                        InsertNodePoints(pPump, pWaterModel);
                                        
                                        // Get XY
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPump.Points));

                                        // 지역 데이터가 있는 경우
                                        if (pLinkZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // Links look up their zone in the separate link
                                                // dictionary. Passing only a node dictionary leaves
                                                // link Zone fields untouched.
                                                if (pLinkZoneDict.ContainsKey(pPump.AssetId)) pRowBuffer["Zone"] = pLinkZoneDict[pPump.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }

                                        // 시계열 출력값이 있는 경우
                                        if (pPump.Output != null && pPump.Output.Count > 0)
                                        {
                                            int nCount = pPump.Output.Count;
                                            if (nTimeStep >= 0)
                                            {
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                // Link results are rounded with nLinkDecimal, not
                                                // nNodeDecimal. For example, a flow of 5.6789 with
                                                // nLinkDecimal 1 becomes 5.7.
                                                pRowBuffer["Flow"] = Math.Round(pPump.Output[0]["Flow"], nLinkDecimal); // 유량
                                                pRowBuffer["Headloss"] = Math.Round(pPump.Output[0]["Headloss"], nLinkDecimal); // 손실 수두
                                                pRowBuffer["Quality"] = pPump.Output[0]["Quality"]; // 품질
                                                // Status and Quality are copied as stored, without
                                                // rounding.
                                                pRowBuffer["Status"] = pPump.Output[0]["Status"]; // 상태
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // In the per-step loop each pump row is stamped by
                                                    // its output index times the hydraulic step.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    pRowBuffer["Flow"] = Math.Round(pPump.Output[nIdx]["Flow"], nLinkDecimal); // 유량
                                                    pRowBuffer["Headloss"] = Math.Round(pPump.Output[nIdx]["Headloss"], nLinkDecimal); // 손실 수두
                                                    pRowBuffer["Quality"] = pPump.Output[nIdx]["Quality"]; // 품질
                                                    pRowBuffer["Status"] = pPump.Output[nIdx]["Status"]; // 상태
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A pump without output gets one row, with Time, Flow,
                                            // Headloss, Quality and Status nulled.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["Flow"] = null;
                                            pRowBuffer["Headloss"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pRowBuffer["Status"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // nTotal counts pumps, not their time-step rows.
                                        nTotal++;
                                    }
                                }
                                break;

                            // 밸브 디지털 트윈 피처 생성
                            case WaterAssetType.VALVE:
                                // 링크 정보를 가져옴
                                List<Valve>? pValveList = pWaterModel.Valves;
                                // The valve case repeats the link pattern of pumps: list check,
                                // optional selection join, then polyline rows.
                                bool bHasValves = pValveList != null && pValveList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasValves)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // When selection is applied, a null or empty selection filter
                                    // leaves no valves to write.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 링크 정보만 필터링
                                        pValveList = pValveList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // After the join, only valves whose IDs appear in the
                                        // filter remain, in model order.
                                        bHasValves = pValveList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // valves are written.
                                        bHasValves = false;
                                    }
                                }

                                // 밸브 데이터가 있는 경우
                                if (bHasValves)
                                {
                                    // 밸브의 데이터만큼 반복함
                                    foreach (Valve pValve in pValveList!)
                                    {
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pValve.AssetId;
                                        // ValveType and Diameter must exist in the schema.
                                        // Diameter is copied unrounded here, unlike the rounded
                                        // tank diameter.
                                        pRowBuffer["ValveType"] = pValve.ValveType;
                                        pRowBuffer["Diameter"] = pValve.Diameter;
                                        if (pRowBuffer.FindField("FromNodeId") >= 0) pRowBuffer["FromNodeId"] = pValve.FromNodeId;
                                        if (pRowBuffer.FindField("ToNodeId") >= 0) pRowBuffer["ToNodeId"] = pValve.ToNodeId;
                                        // InsertNodePoints runs on the valve before its Points are
                                        // turned into the polyline below.
                                        MapPoint pFromPt = GetNodePoint(pValve.FromNodeId, pWaterModel);
                                        InsertNodePoints(pValve, pWaterModel);
                                        
                                        // Get XY
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pValve.Points));

                                        // 지역 데이터가 있는 경우
                                        if (pLinkZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // A valve's zone comes from the link dictionary. An
                                                // ID it does not hold writes an empty string.
                                                if (pLinkZoneDict.ContainsKey(pValve.AssetId)) pRowBuffer["Zone"] = pLinkZoneDict[pValve.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }

                                        // 시계열 출력값이 있는 경우
                                        if (pValve.Output != null && pValve.Output.Count > 0)
                                        {
                                            int nCount = pValve.Output.Count;
                                            if (nTimeStep >= 0)
                                            {
                                                // The single-step row uses nTimeStep for the time
                                                // and Output[0] for the values.
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                // Flow and Headloss are rounded to nLinkDecimal.
                                                // Quality and Status are written as stored.
                                                pRowBuffer["Flow"] = Math.Round(pValve.Output[0]["Flow"], nLinkDecimal); // 유량
                                                pRowBuffer["Headloss"] = Math.Round(pValve.Output[0]["Headloss"], nLinkDecimal); // 손실 수두
                                                pRowBuffer["Quality"] = pValve.Output[0]["Quality"]; // 품질
                                                pRowBuffer["Status"] = pValve.Output[0]["Status"]; // 상태
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // With a negative nTimeStep each output entry
                                                    // becomes one valve row, stamped index × hydraulic
                                                    // step seconds after midnight.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    pRowBuffer["Flow"] = Math.Round(pValve.Output[nIdx]["Flow"], nLinkDecimal); // 유량
                                                    pRowBuffer["Headloss"] = Math.Round(pValve.Output[nIdx]["Headloss"], nLinkDecimal); // 손실 수두
                                                    pRowBuffer["Quality"] = pValve.Output[nIdx]["Quality"]; // 품질
                                                    pRowBuffer["Status"] = pValve.Output[nIdx]["Status"]; // 상태
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A valve without output is still written once, with
                                            // its time-series fields set to null.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["Flow"] = null;
                                            pRowBuffer["Headloss"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pRowBuffer["Status"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // The count increases once per valve, however many rows it
                                        // produced.
                                        nTotal++;
                                    }
                                }
                                break;

                            // 상수관로 디지털 트윈 피처 생성
                            case WaterAssetType.PIPE:
                                // 링크 정보를 가져옴
                                List<Pipe>? pPipeList = pWaterModel.Pipes;
                                // The pipe case has the most columns. Its list and selection
                                // handling is the same as for the other link types.
                                bool bHasPipes = pPipeList != null && pPipeList.Count > 0;

                                // 선택한 항목을 확인 및 적용해야하는 경우
                                if (bApplySelection && bHasPipes)
                                {
                                    // 선택된 항목들을 가져옴
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // When selection is applied, a null or empty selection filter
                                    // leaves no pipes to write.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // 선택된 항목과 일치하는 링크 정보만 필터링
                                        pPipeList = pPipeList!.Join(pSelectionFilter,
                                            up => up.AssetId,
                                            id => id,
                                            (up, id) => up).ToList();
                                        // Join keeps pipe order, and a pipe ID repeated in the
                                        // filter repeats that pipe's rows.
                                        bHasPipes = pPipeList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // pipes are written.
                                        bHasPipes = false;
                                    }
                                }

                                // 상수도관로 데이터가 있는 경우
                                if (bHasPipes)
                                {
                                    // 상수도관로의 데이터만큼 반복함
                                    foreach (Pipe pPipe in pPipeList!)
                                    {
                                        // 기본 속성
                                        pRowBuffer["AssetID"] = pPipe.AssetId;
                                        // Length and Roughness are rounded to nLinkDecimal.
                                        // Diameter, MinorLoss and the coefficient columns are
                                        // copied as they are.
                                        pRowBuffer["Length"] = Math.Round(pPipe.Length, nLinkDecimal);
                                        pRowBuffer["Diameter"] = pPipe.Diameter;
                                        pRowBuffer["Roughness"] = Math.Round(pPipe.Roughness, nLinkDecimal);
                                        pRowBuffer["MinorLoss"] = pPipe.MinorLoss;
                                        pRowBuffer["CheckValve"] = pPipe.CheckValve;
                                        pRowBuffer["InitialStatus"] = pPipe.InitialStatus;
                                        pRowBuffer["BulkCoeff"] = pPipe.BulkCoeff;
                                        pRowBuffer["WallCoeff"] = pPipe.WallCoeff;
                                        pRowBuffer["InitialStatus"] = pPipe.InitialStatus;
                                        // Only the end-node ID columns are optional. All other
                                        // static pipe columns must exist in the schema.
                                        if (pRowBuffer.FindField("FromNodeId") >= 0) pRowBuffer["FromNodeId"] = pPipe.FromNodeId;
                                        if (pRowBuffer.FindField("ToNodeId") >= 0) pRowBuffer["ToNodeId"] = pPipe.ToNodeId;
                                        // InsertNodePoints is called before the geometry is built,
                                        // so the polyline below is made from the pipe's Points
                                        // after that call.
                                        InsertNodePoints(pPipe, pWaterModel);
                                        // Get XY
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPipe.Points));

                                        // 설계 정보 입력
                                        pRowBuffer["LowPressureNode"] = pPipe.LowPressureNode;
                                        // The design and outage figures are copied unrounded. The
                                        // pairs of count and percent columns take their values
                                        // from separate pipe properties.
                                        pRowBuffer["PercentLowPressureNode"] = pPipe.PerLowPresNode; // 저수압 구간 관로 비율
                                        pRowBuffer["HighVelocityPipe"] = pPipe.HighVelocityPipe;
                                        pRowBuffer["PercentHighVelocityPipe"] = pPipe.PerHighVelPipe; // 고유속 구간 관로 비율
                                        pRowBuffer["HighHeadlossPipe"] = pPipe.HighHeadlossPipe;
                                        pRowBuffer["PercentHighHeadlossPipe"] = pPipe.PerHighLossPipe; // 고손실 구간 관로 비율
                                        pRowBuffer["ServiceDisrupted"] = pPipe.ServiceDisrupted; // 단수된 마을 비율
                                        pRowBuffer["WaterServiceAvailability"] = pPipe.ServAvail; // 급수 가능 비율
                                        pRowBuffer["ImpactedDemand"] = pPipe.ImpactedDmd; // 단수로 인한 수요 손실량
                                        pRowBuffer["ImpactedJunctions"] = pPipe.ImpactedJunctions; // 단수로 인한 절점 손실량
                                        pRowBuffer["ImpactedPopulation"] = pPipe.ImpactedPopulation; // 단수로 인한 인구 손실량

                                        // 분석 결과 속성
                                        pRowBuffer["MinFlow"] = pPipe.GetSummaryValue(0);
                                        // Pipe summaries are read by position: 0 and 1 for flow, 2
                                        // and 3 for velocity, 4 and 5 for unit headloss, 6 and 7
                                        // for pressure, and 8 for MinQuality. The index-to-column
                                        // mapping must match the order GetSummaryValue uses.
                                        pRowBuffer["MaxFlow"] = pPipe.GetSummaryValue(1);
                                        pRowBuffer["MinVelocity"] = pPipe.GetSummaryValue(2);
                                        pRowBuffer["MaxVelocity"] = pPipe.GetSummaryValue(3);
                                        pRowBuffer["MinUnitHeadloss"] = pPipe.GetSummaryValue(4);
                                        pRowBuffer["MaxUnitHeadloss"] = pPipe.GetSummaryValue(5);
                                        pRowBuffer["MinPressure"] = pPipe.GetSummaryValue(6);
                                        pRowBuffer["MaxPressure"] = pPipe.GetSummaryValue(7);

                                        // DirectionChanges is optional and is written only when
                                        // FindField locates the column.
                                        pRowBuffer["MinQuality"] = pPipe.GetSummaryValue(8);
                                        if (pRowBuffer.FindField("DirectionChanges") >= 0) pRowBuffer["DirectionChanges"] = pPipe.DirectionChanges;

                                        // 지역 데이터가 있는 경우
                                        if (pLinkZoneDict != null)
                                        {
                                            // Zone 컬럼이 포함된 경우
                                            if (pRowBuffer.FindField("Zone") >= 0)
                                            {
                                                // Pipes use the link zone dictionary. An unknown
                                                // asset ID gets an empty Zone.
                                                if (pLinkZoneDict.ContainsKey(pPipe.AssetId)) pRowBuffer["Zone"] = pLinkZoneDict[pPipe.AssetId]; // 지역 이름 입력
                                                else pRowBuffer["Zone"] = ""; // 빈 값으로 입력함
                                            }
                                        }

                                        // 시계열 출력값이 있는 경우
                                        if (pPipe.Output != null && pPipe.Output.Count > 0)
                                        {
                                            // nCount is used only by the per-step loop below.
                                            int nCount = pPipe.Output.Count;
                                            // A non-negative nTimeStep writes one pipe row,
                                            // stamped by nTimeStep and filled from Output[0].
                                            if (nTimeStep >= 0)
                                            {
                                                // The time stamp is today's midnight plus
                                                // nHydTimeStep × nTimeStep seconds.
                                                pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                // The signed flow is split into a direction and a
                                                // magnitude.
                                                float rFlow = pPipe.Output[0]["Flow"];
                                                if (rFlow > 0) pRowBuffer["FlowDirection"] = 1; // 유동 방향
                                                else if (rFlow == 0) pRowBuffer["FlowDirection"] = 0; // 유동 방향
                                                else if (rFlow < 0) pRowBuffer["FlowDirection"] = -1; // 유동 방향
                                                // Flow is stored as an absolute value rounded to
                                                // nLinkDecimal, so its sign lives only in
                                                // FlowDirection. For example, -3.456 with 2 decimals
                                                // gives FlowDirection -1 and Flow 3.46.
                                                pRowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal); // 유량
                                                // Unlike the other asset types, pipes round Quality
                                                // and Pressure as well, all with nLinkDecimal.
                                                // Status stays as stored.
                                                pRowBuffer["Velocity"] = Math.Round(pPipe.Output[0]["Velocity"], nLinkDecimal); // 유속
                                                pRowBuffer["Headloss"] = Math.Round(pPipe.Output[0]["Headloss"], nLinkDecimal); // 손실 수두
                                                pRowBuffer["Headloss"] = Math.Round(pPipe.Output[0]["Headloss"], nLinkDecimal); // 손실 수두
                                                pRowBuffer["UnitHeadloss"] = Math.Round(pPipe.Output[0]["UnitHeadloss"], nLinkDecimal); // 단위 손실 수두
                                                pRowBuffer["Quality"] = Math.Round(pPipe.Output[0]["Quality"], nLinkDecimal); // 품질
                                                pRowBuffer["Pressure"] = Math.Round(pPipe.Output[0]["Pressure"], nLinkDecimal); // 수압
                                                pRowBuffer["Status"] = pPipe.Output[0]["Status"]; // 상태
                                                pInsertCursor.Insert(pRowBuffer);
                                            }
                                            else
                                            {
                                                // 피처를 삽입함
                                                for (int nIdx = 0; nIdx < nCount; nIdx++)
                                                {
                                                    // Each output entry becomes one row, stamped index ×
                                                    // hydraulic step seconds after today's midnight.
                                                    pRowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nIdx);
                                                    // The direction is recomputed for every step, so a
                                                    // pipe whose flow reverses gets rows with different
                                                    // FlowDirection values.
                                                    float rFlow = pPipe.Output[nIdx]["Flow"];
                                                    if (rFlow > 0) pRowBuffer["FlowDirection"] = 1; // 유동 방향
                                                    else if (rFlow == 0) pRowBuffer["FlowDirection"] = 0; // 유동 방향
                                                    else if (rFlow < 0) pRowBuffer["FlowDirection"] = -1; // 유동 방향
                                                    // The magnitude is rounded after Math.Abs, so flows
                                                    // of 2.5 and -2.5 are both stored as 2.5 and differ
                                                    // only in direction.
                                                    pRowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal); // 유량
                                                    pRowBuffer["Velocity"] = Math.Round(pPipe.Output[nIdx]["Velocity"], nLinkDecimal); // 유속
                                                    pRowBuffer["Headloss"] = Math.Round(pPipe.Output[nIdx]["Headloss"], nLinkDecimal); // 손실 수두
                                                    pRowBuffer["UnitHeadloss"] = Math.Round(pPipe.Output[nIdx]["UnitHeadloss"], nLinkDecimal); // 단위 손실 수두
                                                    pRowBuffer["Quality"] = Math.Round(pPipe.Output[nIdx]["Quality"], nLinkDecimal); // 품질
                                                    pRowBuffer["Pressure"] = Math.Round(pPipe.Output[nIdx]["Pressure"], nLinkDecimal); // 수압
                                                    pRowBuffer["Status"] = pPipe.Output[nIdx]["Status"]; // 상태
                                                    pInsertCursor.Insert(pRowBuffer);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A pipe without output still yields one row. All nine
                                            // time-series fields, FlowDirection included, are
                                            // nulled so that the previous pipe's values are not
                                            // repeated.
                                            pRowBuffer["Time"] = null;
                                            pRowBuffer["FlowDirection"] = null;
                                            pRowBuffer["Flow"] = null;
                                            pRowBuffer["Velocity"] = null;
                                            pRowBuffer["Headloss"] = null;
                                            pRowBuffer["UnitHeadloss"] = null;
                                            pRowBuffer["Quality"] = null;
                                            pRowBuffer["Pressure"] = null;
                                            pRowBuffer["Status"] = null;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // One count per pipe, independent of its number of
                                        // time-step rows.
                                        nTotal++;
                                    }
                                }
                                // The break leaves the pipe case. The Flush after the switch then
                                // runs.
                                break;
                        }

                        // 수정 사항 반영
                        pInsertCursor.Flush();
                    }
                }
            } catch(Exception ex) { ServiceModule.ShowMsg(ex.Message, MessageCategory.ERROR, null); bResult = false; }

            // The message reports the asset count from nTotal, not the number of inserted rows. It
            // is shown after both success and failure, so after an error it gives how many assets
            // were processed before the throw.
            ServiceModule.ShowMsg($"{nAssetType.ToString()} digital twin features created: " + nTotal, MessageCategory.ERROR, null);
            // The result is false when an error occurred, and true otherwise, even if no feature
            // was written.
            return bResult;
        }
        #endregion -----------디지털트윈 피처 생성-----------
    }
}
