/*
 * Exports the results of a loaded SWMM model into an ArcGIS feature class as digital twin
 * features, one feature per element of a single asset type. CreateSewerTwinFeaturesAsync can first
 * empty the class. It then reads info-table attributes for the type and narrows the model's
 * element list by the map selection and an optional id set. It fills one reused row buffer per
 * element and inserts it through a single insert cursor. ResetRowBuffer restores that buffer from
 * a second, untouched buffer before each element, so values from one row never reach the next.
 * Node types become points, link types become polylines built from vertex lists that first pass
 * through InsertNodePoints and are written back to the model, and subcatchments become polygons.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl; 

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>  
    /// 1、导出GIS数据 <br/>
    ///    a、将SWMM模型对象中的结果保存到Feature Class中；<br/>
    ///    b、根据属性表信息更新导出的信息；<br/>
    /// 2、加载时序数据
    ///     根据用户选择的时序值为GIS live charts加载数据；<br/>
    /// </summary>
    public partial class GISTools
    {
        /// <summary>
        /// 创建数字孪生
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pFeatureClass"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="bApplySelection"></param>
        /// <param name="bShowMessage"></param>
        /// <returns></returns>
        public static async Task<bool> CreateSewerTwinFeaturesAsync(SewerAssetType nAssetType, FeatureClass pFeatureClass,
            string sTime, SWMMModelInfo pModelInfo, bool bApplySelection, int nNodeDecimal, int nLinkDecimal, int nSubcatchDecimal,
            bool bDeleteExisting = true, bool bShowMessage = true, HashSet<string> pAssetIDSet = null)
        {
            // Writes one feature per exported element of nAssetType into pFeatureClass. It returns
            // false only when there is no registration info or no feature class. Every other path
            // returns true, including one where the insert loop threw.
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            // The registration info is read once here and consulted again later for
            // InforTableEnable. When it is missing, the call ends before the feature class is
            // touched, even when bDeleteExisting is set.
            if (regInfo == null) return false;

            // A null feature class also ends the call before any delete, cursor or message work.
            // So a false result means nothing in the class has changed.
            if (pFeatureClass == null) return false;
            // With the default of true, an export fully replaces the earlier rows of this class.
            // Rows from a previous time step are gone even if this call then writes nothing.
            if (bDeleteExisting)
            {
                // An empty QueryFilter matches every row, so the class is emptied before writing;
                // pass bDeleteExisting as false to append. This runs outside the try block, so a
                // failed delete reaches the caller instead of being shown as a message.
                pFeatureClass.DeleteRows(new QueryFilter());
            }

            int nTotal = 0;
            // The try covers cursor and buffer creation, the info-table lookup, the selection
            // awaits and every insert. A failure in any of them lands in the catch below, and the
            // call still returns true.
            try
            {
                // The one row buffer is reused for every element of the chosen type. It is reset
                // from a blank buffer before each element, so any field set under a condition holds
                // its default in a row where that condition fails. This covers the FindField
                // checks, Time, the output block and the text-typed fields.
                using (var insertCursor = pFeatureClass.CreateInsertCursor())
                using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                using (var pBlankBuffer = pFeatureClass.CreateRowBuffer())
                {
                    // Info table attributes apply only when the registration enables them and this
                    // asset type's table has at least one field. pTableInfo can then be set while
                    // pElmInfos stays null, because the table holds no element entries.
                    Dictionary<string, ElementInfo> pElmInfos = null;
                    // pElmInfos and pTableInfo travel as a pair into UpdateInfoTableFields for
                    // every element. Both stay null when the registration disables the info table.
                    TableInfo pTableInfo = null;
                    if (regInfo.InforTableEnable)
                    {
                        // The info table is looked up by the integer value of nAssetType, the same
                        // value the selection filter calls below pass.
                        var pInfoTable = ModelService.GetInstance().GetInfoTable((int)nAssetType);
                        // The checks run left to right and stop at the first null, so a table with
                        // no TableInfo or no Fields list is treated like a missing table.
                        if (pInfoTable != null && pInfoTable.TableInfo != null && pInfoTable.TableInfo.Fields != null && pInfoTable.TableInfo.Fields.Count > 0)
                        {
                            pTableInfo = pInfoTable.TableInfo;
                            // An empty element dictionary is passed on as null rather than as an
                            // empty dictionary.
                            if (pInfoTable.ElmInfos.Count > 0) pElmInfos = pInfoTable.ElmInfos;
                        }
                    }

                    // An asset type with no case here writes no rows and leaves nTotal at 0. The
                    // method still returns true, and the class has already been emptied when
                    // bDeleteExisting is set.
                    switch (nAssetType)
                    {
                        // Each case follows the same steps. It takes the model list and narrows it
                        // by the map selection. Then, for each element, it resets the buffer,
                        // applies the Active and id-set filters, writes fields, inserts and
                        // counts. The cases differ in which fields they write and how they round.
                        case SewerAssetType.Junction:

                            // This local starts as the model's own list. The join below replaces
                            // only the local with a new list, so the model's junction list is not
                            // reordered or shortened.
                            List<Junction> pJunctionList = pModelInfo.Junctions;
                            // With no junctions in the model, the selection is never queried and
                            // the case writes nothing.
                            bool bHasJunctions = pJunctionList != null && pJunctionList.Count > 0;

                            if (bApplySelection && bHasJunctions)
                            {
                                // This await happens while the insert cursor and both row buffers
                                // are open, and the method resumes inside the same using blocks.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                // A null filter and an empty filter are handled alike; both lead
                                // to the else branch.
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // This is an inner join on AssetId. Only elements whose id is
                                    // in the selection survive, in model list order. An id listed
                                    // twice in the selection yields the element twice, so it is
                                    // inserted and counted twice.
                                    pJunctionList = (from up in pJunctionList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    // Example: a selection of J3 and J1 over a model list of J1,
                                    // J2, J3 leaves J1 then J3. A selection holding only ids
                                    // absent from the model leaves an empty list and no rows.
                                    bHasJunctions = pJunctionList.Count > 0;
                                }
                                else
                                {
                                    // When selection is requested but nothing of this type is
                                    // selected, the type exports no rows at all. It does not fall
                                    // back to every element.
                                    bHasJunctions = false;
                                }
                            }
                            // This is false when the model has no junctions, when selection is
                            // requested but empty, or when the join matched nothing.
                            if (bHasJunctions)
                            {
                                // The loop walks the possibly narrowed list, so filtered-out
                                // junctions never reach the buffer.
                                foreach (Junction pJunction in pJunctionList)
                                {
                                    // The reset comes before the Active and id checks, so a
                                    // skipped element still clears the buffer. The next inserted
                                    // row starts from blank values either way.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive junctions are skipped and not counted. A null
                                    // pAssetIDSet means no id restriction, while an empty set
                                    // excludes every element. Both filters apply on top of the map
                                    // selection.
                                    if (!pJunction.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pJunction.AssetId)) { continue; }

                                    // Fields written without a FindField check are required fields
                                    // of this class. Here that means Shape, AssetID, Elevation,
                                    // DepthMax, the summary fields and the output fields. If one
                                    // is missing, the write throws and the rest of the export
                                    // stops.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                                    // AssetId is the same key used for the selection join, the
                                    // pAssetIDSet test and the info-table lookup. It ties each
                                    // feature back to its model element.
                                    rowBuffer["AssetID"] = pJunction.AssetId;
                                    // Math.Round with a digit count rounds halves to even by
                                    // default: 0.125 at 2 decimals gives 0.12, while 0.375 gives
                                    // 0.38. The count must be 0 to 15, or Math.Round throws
                                    // ArgumentOutOfRangeException, which ends the export in the
                                    // catch below.
                                    rowBuffer["Elevation"] = Math.Round(pJunction.Elevation, nNodeDecimal);
                                    // Elevation and DepthMax share nNodeDecimal. For example,
                                    // 12.34567 at 3 decimals is stored as 12.346.
                                    rowBuffer["DepthMax"] = Math.Round(pJunction.DepthMax, nNodeDecimal);

                                    // 增加到关键点对象中
                                    if (rowBuffer.FindField("X") >= 0) rowBuffer["X"] = pJunction.X;
                                    // X and Y are stored unrounded, the same coordinates that
                                    // built the point geometry, and only when the class has those
                                    // fields.
                                    if (rowBuffer.FindField("Y") >= 0) rowBuffer["Y"] = pJunction.Y;
                                    // Each optional design field needs a field of matching name. A
                                    // class lacking one simply leaves it out, with no error.
                                    if (rowBuffer.FindField("RimElv") >= 0) rowBuffer["RimElv"] = Math.Round(pJunction.RimElv, nNodeDecimal);
                                    if (rowBuffer.FindField("DepthInit") >= 0) rowBuffer["DepthInit"] = Math.Round(pJunction.DepthInit, nNodeDecimal);
                                    if (rowBuffer.FindField("DepthSur") >= 0) rowBuffer["DepthSur"] = Math.Round(pJunction.DepthSur, nNodeDecimal);
                                    if (rowBuffer.FindField("PondedArea") >= 0) rowBuffer["PondedArea"] = Math.Round(pJunction.PondedArea, nNodeDecimal);
                                    if (rowBuffer.FindField("DesignHGL") >= 0) rowBuffer["DesignHGL"] = Math.Round(pJunction.DesignHGL, nNodeDecimal);
                                    if (rowBuffer.FindField("Storage") >= 0) rowBuffer["Storage"] = Math.Round(pJunction.Storage, nNodeDecimal);
                                    // Connected2D is copied as the junction holds it, with no
                                    // rounding or conversion.
                                    if (rowBuffer.FindField("Connected2D") >= 0) rowBuffer["Connected2D"] = pJunction.Connected2D;

                                    // Summary values map to fields by index: 0 average depth, 1
                                    // maximum depth, 2 maximum head, 4 and 5 lateral and total
                                    // inflow, and 11 flooding when that field exists. Index 3 is
                                    // not read for junctions.
                                    rowBuffer["AvgDepth"] = Math.Round(pJunction.GetSummaryValue(0), nNodeDecimal);
                                    rowBuffer["MaxDepth"] = Math.Round(pJunction.GetSummaryValue(1), nNodeDecimal);
                                    rowBuffer["MaxHead"] = Math.Round(pJunction.GetSummaryValue(2), nNodeDecimal);
                                    rowBuffer["MaxLatInflow"] = Math.Round(pJunction.GetSummaryValue(4), nNodeDecimal);
                                    rowBuffer["MaxTotalInflow"] = Math.Round(pJunction.GetSummaryValue(5), nNodeDecimal);
                                    // MaxFlooding is the one optional field among the summary
                                    // values; the five before it are required.
                                    if (rowBuffer.FindField("MaxFlooding") >= 0) rowBuffer["MaxFlooding"] = Math.Round(pJunction.GetSummaryValue(11), nNodeDecimal);

                                    // This is an ordinal, case-sensitive comparison. Only the
                                    // exact text "True" stores 1; "true", null or any other text
                                    // stores 0.
                                    if (rowBuffer.FindField("MaxExceedHGL") >= 0) rowBuffer["MaxExceedHGL"] = (pJunction.MaxExceedHGL == "True" ? 1 : 0);
                                    // MinFreeboard comes from GetMinFreeboard rather than from a
                                    // summary index, and it is rounded the same way.
                                    if (rowBuffer.FindField("MinFreeboard") >= 0) rowBuffer["MinFreeboard"] = Math.Round(pJunction.GetMinFreeboard(), nNodeDecimal);
                                    // Indices 16 and 17 are read only when the class has the
                                    // matching field, so GetSummaryValue is not called for them
                                    // otherwise.
                                    if (rowBuffer.FindField("MaxHeightAboveCrown") >= 0) rowBuffer["MaxHeightAboveCrown"] = Math.Round(pJunction.GetSummaryValue(16), nNodeDecimal);
                                    if (rowBuffer.FindField("MinDepthBelowRim") >= 0) rowBuffer["MinDepthBelowRim"] = Math.Round(pJunction.GetSummaryValue(17), nNodeDecimal);

                                    // The field list is read once per element for the type checks
                                    // below. Indexes returned by FindField refer to positions in
                                    // this same list.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("MaxDepthTime");
                                    // Time-of-maximum values are written only into a text field.
                                    // If the field exists with another type, it holds its
                                    // default value.
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pJunction.MaxDepthTime;
                                    // The lookup uses the exact field name MaxInfolowTime. A class
                                    // without a field of that name gets no value here.
                                    nFldIndex = rowBuffer.FindField("MaxInfolowTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pJunction.MaxInfolowTime;

                                    // UpdateInflowFields is called only in the four node cases
                                    // (junction, outfall, divider, storage). Link types and
                                    // subcatchments do not call it.
                                    UpdateInflowFields(pJunction.Inflows, rowBuffer);
                                    // This is called for every element, also when the info table
                                    // is disabled and both arguments are null. Whatever it writes
                                    // goes into this buffer ahead of the insert.
                                    UpdateInfoTableFields(pJunction.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // An element with null or empty Output still gets a row. This
                                    // test only decides whether time-step fields are added.
                                    if (pJunction.Output != null && pJunction.Output.Count > 0)
                                    {
                                        // Time is written only for a non-empty sTime. With an
                                        // empty sTime, the field holds its default value.
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            // Every row written by one call gets the same Time,
                                            // taken from sTime.
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Only the first Output entry is read, as the values for
                                        // the current time step. If the stored values are boxed
                                        // objects, each (double) cast needs an actual double, and
                                        // a boxed int or float throws InvalidCastException. Keys
                                        // read here without ContainsKey must be present in every
                                        // element's output.
                                        rowBuffer["Depth"] = Math.Round((double)pJunction.Output[0]["Depth"], nNodeDecimal);
                                        rowBuffer["Head"] = Math.Round((double)pJunction.Output[0]["Head"], nNodeDecimal);
                                        rowBuffer["Volume"] = Math.Round((double)pJunction.Output[0]["Volume"], nNodeDecimal);
                                        // The output dictionary keys contain spaces, such as
                                        // "Lateral Inflow", while the matching field names do not.
                                        rowBuffer["LateralInflow"] = Math.Round((double)pJunction.Output[0]["Lateral Inflow"], nNodeDecimal);
                                        rowBuffer["TotalInflow"] = Math.Round((double)pJunction.Output[0]["Total Inflow"], nNodeDecimal);
                                        rowBuffer["Flooding"] = Math.Round((double)pJunction.Output[0]["Flooding"], nNodeDecimal);

                                        // Freeboard is read through GetStringOutputValue on the
                                        // junction's Freeboard value, not from Output[0], and then
                                        // rounded to nNodeDecimal.
                                        if (rowBuffer.FindField("Freeboard") >= 0) rowBuffer["Freeboard"] = Math.Round(pJunction.Freeboard.GetStringOutputValue(), nNodeDecimal);
                                        // ExceedHGL uses the same exact "True" test as
                                        // MaxExceedHGL above.
                                        if (rowBuffer.FindField("ExceedHGL") >= 0) rowBuffer["ExceedHGL"] = (pJunction.ExceedHGL == "True" ? 1 : 0);

                                        nFldIndex = rowBuffer.FindField("RainII");
                                        // Both the field and the "Rainfall I&I" key must exist.
                                        // With either missing, RainII keeps the blank value from
                                        // the reset.
                                        if (nFldIndex >= 0 && pJunction.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pJunction.Output[0]["Rainfall I&I"], nNodeDecimal);

                                        nFldIndex = rowBuffer.FindField("GWII");
                                        // GWII follows the same rule with the "GW I&I" key.
                                        if (nFldIndex >= 0 && pJunction.Output[0].ContainsKey("GW I&I")) rowBuffer[nFldIndex] = Math.Round((double)pJunction.Output[0]["GW I&I"], nNodeDecimal);

                                        // Both branches insert the same buffer. The output block
                                        // only adds fields before the insert, so an element
                                        // without output still produces a row with its design and
                                        // summary values.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        // Rows inserted here carry no Time and no time-step
                                        // values, only design, summary, inflow and info-table
                                        // fields.
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // nTotal counts inserted rows and feeds the closing message.
                                    // It is declared outside the try so a partial count survives
                                    // an exception.
                                    nTotal++;
                                }
                            }
                            // Only one asset type is exported per call, so the break ends the work
                            // of this call after the last junction.
                            break;
                        // Outfalls take the same point path as junctions. They write no DepthMax
                        // and none of the optional junction design fields beyond X and Y.
                        case SewerAssetType.Outfall:

                            List<Outfall> pOutfallList = pModelInfo.Outfalls;
                            // A missing or empty outfall list skips the selection query and writes
                            // nothing.
                            bool bHasOutfalls = pOutfallList != null && pOutfallList.Count > 0;

                            if (bApplySelection && bHasOutfalls)
                            {
                                // The selection is queried with the outfall type's integer value,
                                // so only an outfall selection narrows this list.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // This is the same inner join on AssetId as for junctions. It
                                    // keeps model list order and duplicates any id listed twice in
                                    // the selection.
                                    pOutfallList = (from up in pOutfallList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasOutfalls = pOutfallList.Count > 0;
                                }
                                else
                                {
                                    // As with junctions, an empty outfall selection exports
                                    // nothing rather than all outfalls.
                                    bHasOutfalls = false;
                                }
                            }
                            if (bHasOutfalls)
                            {
                                foreach (Outfall pOutfall in pOutfallList)
                                {
                                    // The reset runs before the filters, as in the junction loop.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive outfalls are skipped and not counted, and
                                    // pAssetIDSet further narrows the selection when it is not
                                    // null.
                                    if (!pOutfall.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pOutfall.AssetId)) { continue; }

                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pOutfall.X, pOutfall.Y);
                                    rowBuffer["AssetID"] = pOutfall.AssetId;
                                    // Elevation is rounded to nNodeDecimal. Outfalls write no
                                    // DepthMax field at all.
                                    rowBuffer["Elevation"] = Math.Round(pOutfall.Elevation, nNodeDecimal);

                                    // 增加到关键点对象中
                                    if (rowBuffer.FindField("X") >= 0) rowBuffer["X"] = pOutfall.X;
                                    if (rowBuffer.FindField("Y") >= 0) rowBuffer["Y"] = pOutfall.Y;

                                    // These outfall summary values are written unrounded, unlike
                                    // the matching junction fields. MaxFlooding is the only one
                                    // rounded to nNodeDecimal.
                                    rowBuffer["AvgDepth"] = pOutfall.GetSummaryValue(0);
                                    rowBuffer["MaxDepth"] = pOutfall.GetSummaryValue(1);
                                    rowBuffer["MaxHead"] = pOutfall.GetSummaryValue(2);
                                    rowBuffer["MaxLatInflow"] = pOutfall.GetSummaryValue(4);
                                    rowBuffer["MaxTotalInflow"] = pOutfall.GetSummaryValue(5);
                                    // MaxFlooding is optional and rounded, so an outfall row can
                                    // mix rounded and unrounded summary values.
                                    if (rowBuffer.FindField("MaxFlooding") >= 0) rowBuffer["MaxFlooding"] = Math.Round(pOutfall.GetSummaryValue(11), nNodeDecimal);

                                    // Time-of-maximum values are written only into text fields, as
                                    // in the junction case.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("MaxDepthTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pOutfall.MaxDepthTime;
                                    nFldIndex = rowBuffer.FindField("MaxInfolowTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pOutfall.MaxInfolowTime;

                                    // Inflow fields are filled from the outfall's own Inflows list
                                    // before the info table runs.
                                    UpdateInflowFields(pOutfall.Inflows, rowBuffer);
                                    UpdateInfoTableFields(pOutfall.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Outfalls without output still get a row carrying their
                                    // design and summary values.
                                    if (pOutfall.Output != null && pOutfall.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            // The same sTime is written to every outfall row that
                                            // has output.
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Depth, Head and Volume are cast to double and rounded. A
                                        // stored value that is not a boxed double throws and ends
                                        // the export.
                                        rowBuffer["Depth"] = Math.Round((double)pOutfall.Output[0]["Depth"], nNodeDecimal);
                                        rowBuffer["Head"] = Math.Round((double)pOutfall.Output[0]["Head"], nNodeDecimal);
                                        rowBuffer["Volume"] = Math.Round((double)pOutfall.Output[0]["Volume"], nNodeDecimal);
                                        // Lateral inflow, total inflow and flooding are written as
                                        // stored, without rounding.
                                        rowBuffer["LateralInflow"] = pOutfall.Output[0]["Lateral Inflow"];
                                        rowBuffer["TotalInflow"] = pOutfall.Output[0]["Total Inflow"];
                                        rowBuffer["Flooding"] = pOutfall.Output[0]["Flooding"];

                                        nFldIndex = rowBuffer.FindField("RainII");
                                        // RainII is written only when both the field and the
                                        // "Rainfall I&I" key exist.
                                        if (nFldIndex >= 0 && pOutfall.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pOutfall.Output[0]["Rainfall I&I"], nNodeDecimal);

                                        nFldIndex = rowBuffer.FindField("GWII");
                                        if (nFldIndex >= 0 && pOutfall.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pOutfall.Output[0]["GW I&I"], nNodeDecimal);

                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        // With no output, the row is inserted with its summary and
                                        // info-table values only.
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // The count is taken after the insert in both branches, so
                                    // nTotal equals the number of rows inserted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Dividers follow the outfall layout and add DepthMax plus the two
                        // optional crown and rim summaries.
                        case SewerAssetType.Divider:

                            List<Divider> pDividerList = pModelInfo.Dividers;
                            // A missing or empty divider list skips the selection and the loop.
                            bool bHasDividers = pDividerList != null && pDividerList.Count > 0;

                            if (bApplySelection && bHasDividers)
                            {
                                // The selection lookup uses the divider type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // The join keeps model list order and only dividers whose
                                    // AssetId is selected.
                                    pDividerList = (from up in pDividerList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasDividers = pDividerList.Count > 0;
                                }
                                else
                                {
                                    bHasDividers = false;
                                }
                            }
                            if (bHasDividers)
                            {
                                foreach (Divider pDivider in pDividerList)
                                {
                                    // Each divider starts from blank field values, even one that
                                    // is then skipped.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive dividers are skipped and not counted.
                                    if (!pDivider.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pDivider.AssetId)) { continue; }

                                    // Divider geometry is a point built from the divider's X and
                                    // Y.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pDivider.X, pDivider.Y);
                                    rowBuffer["AssetID"] = pDivider.AssetId;
                                    rowBuffer["Elevation"] = Math.Round(pDivider.Elevation, nNodeDecimal);
                                    // DepthMax is required here. A divider class without it throws
                                    // at this write and stops the export.
                                    rowBuffer["DepthMax"] = Math.Round(pDivider.DepthMax, nNodeDecimal);

                                    // 增加到关键点对象中
                                    if (rowBuffer.FindField("X") >= 0) rowBuffer["X"] = pDivider.X;
                                    if (rowBuffer.FindField("Y") >= 0) rowBuffer["Y"] = pDivider.Y;

                                    // The core divider summaries are written unrounded, as for
                                    // outfalls.
                                    rowBuffer["AvgDepth"] = pDivider.GetSummaryValue(0);
                                    rowBuffer["MaxDepth"] = pDivider.GetSummaryValue(1);
                                    rowBuffer["MaxHead"] = pDivider.GetSummaryValue(2);
                                    rowBuffer["MaxLatInflow"] = pDivider.GetSummaryValue(4);
                                    rowBuffer["MaxTotalInflow"] = pDivider.GetSummaryValue(5);
                                    // Only the optional summaries of a divider are rounded to
                                    // nNodeDecimal.
                                    if (rowBuffer.FindField("MaxFlooding") >= 0) rowBuffer["MaxFlooding"] = Math.Round(pDivider.GetSummaryValue(11), nNodeDecimal);
                                    // These two optional summary fields use indices 16 and 17, the
                                    // same positions the junction case reads.
                                    if (rowBuffer.FindField("MaxHeightAboveCrown") >= 0) rowBuffer["MaxHeightAboveCrown"] = Math.Round(pDivider.GetSummaryValue(16), nNodeDecimal);
                                    if (rowBuffer.FindField("MinDepthBelowRim") >= 0) rowBuffer["MinDepthBelowRim"] = Math.Round(pDivider.GetSummaryValue(17), nNodeDecimal);

                                    // The field list serves the two text-type checks that follow.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("MaxDepthTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pDivider.MaxDepthTime;
                                    nFldIndex = rowBuffer.FindField("MaxInfolowTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pDivider.MaxInfolowTime;

                                    // Inflow fields come from the divider's Inflows list.
                                    UpdateInflowFields(pDivider.Inflows, rowBuffer);
                                    // The info-table values for this divider's AssetId go into the
                                    // buffer before the output block.
                                    UpdateInfoTableFields(pDivider.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Time-step values are added only when the divider has at
                                    // least one output entry.
                                    if (pDivider.Output != null && pDivider.Output.Count > 0)
                                    {
                                        if (!string.IsNullOrEmpty(sTime))
                                        {
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // These three output values are rounded to nNodeDecimal
                                        // after the cast to double.
                                        rowBuffer["Depth"] = Math.Round((double)pDivider.Output[0]["Depth"], nNodeDecimal);
                                        rowBuffer["Head"] = Math.Round((double)pDivider.Output[0]["Head"], nNodeDecimal);
                                        rowBuffer["Volume"] = Math.Round((double)pDivider.Output[0]["Volume"], nNodeDecimal);
                                        // As for outfalls, these three output values are written
                                        // without rounding.
                                        rowBuffer["LateralInflow"] = pDivider.Output[0]["Lateral Inflow"];
                                        rowBuffer["TotalInflow"] = pDivider.Output[0]["Total Inflow"];
                                        rowBuffer["Flooding"] = pDivider.Output[0]["Flooding"];

                                        nFldIndex = rowBuffer.FindField("RainII");
                                        // RainII needs both the field and the "Rainfall I&I" key,
                                        // as for the other node types.
                                        if (nFldIndex >= 0 && pDivider.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pDivider.Output[0]["Rainfall I&I"], nNodeDecimal);

                                        nFldIndex = rowBuffer.FindField("GWII");
                                        if (nFldIndex >= 0 && pDivider.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pDivider.Output[0]["GW I&I"], nNodeDecimal);

                                        // The buffer now holds design, summary, inflow, info-table
                                        // and time-step values for this divider.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // Inactive or id-filtered dividers never reach this line, so
                                    // they are not counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Storage nodes follow the divider layout but write MaxExceedHGL and
                        // ExceedHGL instead of the crown and rim fields.
                        case SewerAssetType.Storage:

                            List<Storage> pStorageList = pModelInfo.Storages;
                            // A missing or empty storage list ends the case without rows.
                            bool bHasStorages = pStorageList != null && pStorageList.Count > 0;

                            if (bApplySelection && bHasStorages)
                            {
                                // The selection lookup uses the storage type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Storages are kept only when their AssetId appears in the
                                    // selection.
                                    pStorageList = (from up in pStorageList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasStorages = pStorageList.Count > 0;
                                }
                                else
                                {
                                    bHasStorages = false;
                                }
                            }
                            if (bHasStorages)
                            {
                                foreach (Storage pStorage in pStorageList)
                                {
                                    // The buffer is blanked before the Active check, so skipped
                                    // storages leave no values behind.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive storages are skipped and not counted.
                                    if (!pStorage.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pStorage.AssetId)) { continue; }

                                    // Storage geometry is a point from the storage's X and Y.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pStorage.X, pStorage.Y);
                                    rowBuffer["AssetID"] = pStorage.AssetId;
                                    rowBuffer["Elevation"] = Math.Round(pStorage.Elevation, nNodeDecimal);
                                    // DepthMax is required for storages and rounded to
                                    // nNodeDecimal.
                                    rowBuffer["DepthMax"] = Math.Round(pStorage.DepthMax, nNodeDecimal);

                                    // 增加到关键点对象中
                                    if (rowBuffer.FindField("X") >= 0) rowBuffer["X"] = pStorage.X;
                                    if (rowBuffer.FindField("Y") >= 0) rowBuffer["Y"] = pStorage.Y;

                                    // Summary indices 0, 1, 2, 4 and 5 are written unrounded for
                                    // storages.
                                    rowBuffer["AvgDepth"] = pStorage.GetSummaryValue(0);
                                    rowBuffer["MaxDepth"] = pStorage.GetSummaryValue(1);
                                    rowBuffer["MaxHead"] = pStorage.GetSummaryValue(2);
                                    rowBuffer["MaxLatInflow"] = pStorage.GetSummaryValue(4);
                                    rowBuffer["MaxTotalInflow"] = pStorage.GetSummaryValue(5);
                                    // MaxFlooding, from index 11, is optional and rounded.
                                    if (rowBuffer.FindField("MaxFlooding") >= 0) rowBuffer["MaxFlooding"] = Math.Round(pStorage.GetSummaryValue(11), nNodeDecimal);

                                    // Stores 1 only for the exact text "True".
                                    if (rowBuffer.FindField("MaxExceedHGL") >= 0) rowBuffer["MaxExceedHGL"] = (pStorage.MaxExceedHGL == "True" ? 1 : 0);

                                    // The field list serves the text-type checks for the
                                    // time-of-maximum fields.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("MaxDepthTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pStorage.MaxDepthTime;
                                    nFldIndex = rowBuffer.FindField("MaxInfolowTime");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pStorage.MaxInfolowTime;

                                    // Inflow fields come from the storage's Inflows list.
                                    UpdateInflowFields(pStorage.Inflows, rowBuffer);
                                    // Info-table values for this storage are written before any
                                    // time-step values.
                                    UpdateInfoTableFields(pStorage.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Storages without output still get a row, but without Time or
                                    // ExceedHGL.
                                    if (pStorage.Output != null && pStorage.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Depth, Head and Volume are cast and rounded to
                                        // nNodeDecimal.
                                        rowBuffer["Depth"] = Math.Round((double)pStorage.Output[0]["Depth"], nNodeDecimal);
                                        rowBuffer["Head"] = Math.Round((double)pStorage.Output[0]["Head"], nNodeDecimal);
                                        rowBuffer["Volume"] = Math.Round((double)pStorage.Output[0]["Volume"], nNodeDecimal);
                                        // Lateral inflow, total inflow and flooding are written as
                                        // stored, as in the outfall and divider cases.
                                        rowBuffer["LateralInflow"] = pStorage.Output[0]["Lateral Inflow"];
                                        rowBuffer["TotalInflow"] = pStorage.Output[0]["Total Inflow"];
                                        rowBuffer["Flooding"] = pStorage.Output[0]["Flooding"];

                                        // The current-step exceedance flag is written only with
                                        // output present, under the same "True" rule.
                                        if (rowBuffer.FindField("ExceedHGL") >= 0) rowBuffer["ExceedHGL"] = (pStorage.ExceedHGL == "True" ? 1 : 0);

                                        nFldIndex = rowBuffer.FindField("RainII");
                                        // RainII is written only when both the field and the
                                        // "Rainfall I&I" key exist.
                                        if (nFldIndex >= 0 && pStorage.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pStorage.Output[0]["Rainfall I&I"], nNodeDecimal);

                                        nFldIndex = rowBuffer.FindField("GWII");
                                        if (nFldIndex >= 0 && pStorage.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pStorage.Output[0]["GW I&I"], nNodeDecimal);

                                        // The insert follows every optional time-step write for
                                        // this storage.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // Only storages that reached an insert are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Pumps are the first link type. Their shape is a polyline, they have no
                        // Elevation or inflow fields, and Flow is their only time-step value.
                        case SewerAssetType.Pump:

                            List<Pump> pPumpList = pModelInfo.Pumps;
                            // A missing or empty pump list skips the selection and the loop.
                            bool bHasPumps = pPumpList != null && pPumpList.Count > 0;

                            if (bApplySelection && bHasPumps)
                            {
                                // The selection lookup uses the pump type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Pumps are kept in model order when their AssetId is
                                    // selected.
                                    pPumpList = (from up in pPumpList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasPumps = pPumpList.Count > 0;
                                }
                                else
                                {
                                    bHasPumps = false;
                                }
                            }
                            if (bHasPumps)
                            {
                                foreach (Pump pPump in pPumpList)
                                {
                                    // The buffer is blanked for every pump, skipped or not.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive pumps are skipped and not counted.
                                    if (!pPump.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pPump.AssetId)) { continue; }

                                    // InsertNodePoints may replace the vertex list through ref, so
                                    // the result is stored back on the pump. The model element
                                    // keeps the changed list after this export, and the polyline
                                    // is built from it.
                                    List<Vertix> pPoints = pPump.Points;
                                    // The call is made without the shared node dictionary argument
                                    // that the conduit case passes.
                                    InsertNodePoints(pPump.FromNodeId, pPump.ToNodeId, ref pPoints, pModelInfo);
                                    // The write-back comes before the shape is built, so the
                                    // geometry and the model element hold the same updated list.
                                    pPump.Points = pPoints;

                                    // GetMapPoints turns the stored vertices into map points for
                                    // the polyline.
                                    rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPump.Points));
                                    rowBuffer["AssetID"] = pPump.AssetId;

                                    // 增加到管线对象中
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pPump.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pPump.ToNodeId;
                                    // Startup and Shutoff are rounded with nNodeDecimal, not
                                    // nLinkDecimal.
                                    if (rowBuffer.FindField("Startup") >= 0) rowBuffer["Startup"] = Math.Round(pPump.Startup, nNodeDecimal);
                                    if (rowBuffer.FindField("Shutoff") >= 0) rowBuffer["Shutoff"] = Math.Round(pPump.Shutoff, nNodeDecimal);

                                    // Pump summary indices 0 and 2 feed MaxFlow and MaxVelocity
                                    // unrounded.
                                    rowBuffer["MaxFlow"] = pPump.GetSummaryValue(0);
                                    rowBuffer["MaxVelocity"] = pPump.GetSummaryValue(2);

                                    // Pumps go straight from summary values to the info table
                                    // without calling UpdateInflowFields.
                                    UpdateInfoTableFields(pPump.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // A pump without output is still inserted, without Time or
                                    // Flow.
                                    if (pPump.Output != null && pPump.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            // All pump rows with output share the Time parsed from
                                            // sTime.
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Flow is the only output value a pump writes.
                                        rowBuffer["Flow"] = Math.Round((double)pPump.Output[0]["Flow"], nLinkDecimal);

                                        // Time and Flow are the only values this branch adds
                                        // before the insert.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // Only inserted pumps are counted.
                                    nTotal++;
                                }
                            }

                            break;
                        // Orifices, weirs and outlets share one link layout: a polyline shape,
                        // node ids, flow summaries and five time-step values.
                        case SewerAssetType.Orifice:

                            List<Orifice> pOrificeList = pModelInfo.Orifices;
                            // A missing or empty orifice list skips the case.
                            bool bHasOrifices = pOrificeList != null && pOrificeList.Count > 0;

                            if (bApplySelection && bHasOrifices)
                            {
                                // The selection lookup uses the orifice type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Orifices are kept in model order when their AssetId is
                                    // selected.
                                    pOrificeList = (from up in pOrificeList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasOrifices = pOrificeList.Count > 0;
                                }
                                else
                                {
                                    bHasOrifices = false;
                                }
                            }
                            if (bHasOrifices)
                            {
                                foreach (Orifice pOrifice in pOrificeList)
                                {
                                    // The buffer is blanked before the filters below.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive orifices are skipped and not counted.
                                    if (!pOrifice.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pOrifice.AssetId)) { continue; }

                                    // The vertex list may be replaced through ref and is stored
                                    // back on the orifice, which keeps it after this export.
                                    List<Vertix> pPoints = pOrifice.Points;
                                    // No node dictionary is passed here, unlike the conduit case.
                                    InsertNodePoints(pOrifice.FromNodeId, pOrifice.ToNodeId, ref pPoints, pModelInfo);
                                    pOrifice.Points = pPoints;

                                    // The polyline is built from the list just written back to the
                                    // orifice.
                                    rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pOrifice.Points));
                                    rowBuffer["AssetID"] = pOrifice.AssetId;

                                    // 增加到管线对象中
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pOrifice.FromNodeId;
                                    // Both node id fields are optional and are written only when
                                    // present.
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pOrifice.ToNodeId;

                                    // Orifice summaries are written unrounded. Index 0 is flow, 2
                                    // is velocity and 4 is depth; NetVolume uses index 14 and is
                                    // rounded.
                                    rowBuffer["MaxFlow"] = pOrifice.GetSummaryValue(0);
                                    rowBuffer["MaxVelocity"] = pOrifice.GetSummaryValue(2);
                                    rowBuffer["MaxDepth"] = pOrifice.GetSummaryValue(4);

                                    // NetVolume is optional. For example, 1234.5678 at 2 link
                                    // decimals becomes 1234.57.
                                    if (rowBuffer.FindField("NetVolume") >= 0) rowBuffer["NetVolume"] = Math.Round(pOrifice.GetSummaryValue(14), nLinkDecimal);

                                    // Orifices, like pumps, do not call UpdateInflowFields.
                                    UpdateInfoTableFields(pOrifice.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Time-step values are added only for orifices with at least
                                    // one output entry.
                                    if (pOrifice.Output != null && pOrifice.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Link depth is rounded with nLinkDecimal here, whereas
                                        // node depths use nNodeDecimal.
                                        rowBuffer["Flow"] = Math.Round((double)pOrifice.Output[0]["Flow"], nLinkDecimal);
                                        rowBuffer["Depth"] = Math.Round((double)pOrifice.Output[0]["Depth"], nLinkDecimal);
                                        rowBuffer["Velocity"] = Math.Round((double)pOrifice.Output[0]["Velocity"], nLinkDecimal);
                                        // Volume and Capacity are written as stored, while flow,
                                        // depth and velocity are rounded to nLinkDecimal.
                                        rowBuffer["Volume"] = pOrifice.Output[0]["Volume"];
                                        rowBuffer["Capacity"] = pOrifice.Output[0]["Capacity"];

                                        // The buffer now holds shape, ids, summaries, info-table
                                        // values and time-step values.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    #endregion

                                    // Only inserted orifices are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Weirs use the orifice layout field for field; only the rounding of the
                        // summary values differs.
                        case SewerAssetType.Weir:
                            List<Weir> pWeirList = pModelInfo.Weirs;
                            // A missing or empty weir list skips the case.
                            bool bHasWeirs = pWeirList != null && pWeirList.Count > 0;

                            if (bApplySelection && bHasWeirs)
                            {
                                // The selection lookup uses the weir type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Weirs are kept in model order when their AssetId is
                                    // selected.
                                    pWeirList = (from up in pWeirList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasWeirs = pWeirList.Count > 0;
                                }
                                else
                                {
                                    bHasWeirs = false;
                                }
                            }
                            if (bHasWeirs)
                            {
                                foreach (Weir pWeir in pWeirList)
                                {
                                    // The buffer is blanked before the filters.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive weirs are skipped and not counted.
                                    if (!pWeir.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pWeir.AssetId)) { continue; }

                                    // The vertex list may be replaced through ref and is stored
                                    // back on the weir.
                                    List<Vertix> pPoints = pWeir.Points;
                                    // The weir's end node ids go to InsertNodePoints without a
                                    // node dictionary.
                                    InsertNodePoints(pWeir.FromNodeId, pWeir.ToNodeId, ref pPoints, pModelInfo);
                                    pWeir.Points = pPoints;

                                    // The polyline uses the list just stored back on the weir.
                                    rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pWeir.Points));
                                    rowBuffer["AssetID"] = pWeir.AssetId;

                                    // 增加到管线对象中
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pWeir.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pWeir.ToNodeId;

                                    // Weir summaries are rounded to nLinkDecimal, unlike the
                                    // orifice case that reads the same indices.
                                    rowBuffer["MaxFlow"] = Math.Round(pWeir.GetSummaryValue(0), nLinkDecimal);
                                    rowBuffer["MaxVelocity"] = Math.Round(pWeir.GetSummaryValue(2), nLinkDecimal);
                                    rowBuffer["MaxDepth"] = Math.Round(pWeir.GetSummaryValue(4), nLinkDecimal);

                                    // NetVolume, from index 14, is optional and rounded to
                                    // nLinkDecimal.
                                    if (rowBuffer.FindField("NetVolume") >= 0) rowBuffer["NetVolume"] = Math.Round(pWeir.GetSummaryValue(14), nLinkDecimal);

                                    // Weirs do not call UpdateInflowFields.
                                    UpdateInfoTableFields(pWeir.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Weirs without output are inserted without Time or time-step
                                    // values.
                                    if (pWeir.Output != null && pWeir.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Flow, Depth and Velocity are cast to double and rounded
                                        // to nLinkDecimal.
                                        rowBuffer["Flow"] = Math.Round((double)pWeir.Output[0]["Flow"], nLinkDecimal);
                                        rowBuffer["Depth"] = Math.Round((double)pWeir.Output[0]["Depth"], nLinkDecimal);
                                        rowBuffer["Velocity"] = Math.Round((double)pWeir.Output[0]["Velocity"], nLinkDecimal);
                                        // Volume and Capacity are written as stored, as for
                                        // orifices.
                                        rowBuffer["Volume"] = pWeir.Output[0]["Volume"];
                                        rowBuffer["Capacity"] = pWeir.Output[0]["Capacity"];

                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    #endregion

                                    // Only inserted weirs are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Outlets write the link geometry and node ids but only one summary value.
                        case SewerAssetType.Outlet:

                            List<Outlet> pOutletList = pModelInfo.Outlets;
                            // A missing or empty outlet list skips the case.
                            bool bHasOutlets = pOutletList != null && pOutletList.Count > 0;

                            if (bApplySelection && bHasOutlets)
                            {
                                // The selection lookup uses the outlet type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Outlets are kept in model order when their AssetId is
                                    // selected.
                                    pOutletList = (from up in pOutletList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasOutlets = pOutletList.Count > 0;
                                }
                                else
                                {
                                    bHasOutlets = false;
                                }
                            }
                            if (bHasOutlets)
                            {
                                foreach (Outlet pOutlet in pOutletList)
                                {
                                    // The buffer is blanked before the filters.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive outlets are skipped and not counted.
                                    if (!pOutlet.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pOutlet.AssetId)) { continue; }

                                    // The vertex list may be replaced through ref and is stored
                                    // back on the outlet.
                                    List<Vertix> pPoints = pOutlet.Points;
                                    // The outlet's end node ids go to InsertNodePoints without a
                                    // node dictionary.
                                    InsertNodePoints(pOutlet.FromNodeId, pOutlet.ToNodeId, ref pPoints, pModelInfo);
                                    pOutlet.Points = pPoints;
                                    // The shape is built right after the write-back, from the
                                    // outlet's updated list.
                                    rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pOutlet.Points));

                                    // 增加到管线对象中
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pOutlet.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pOutlet.ToNodeId;

                                    // Outlets write AssetID after the node ids. The order of
                                    // writes into the buffer does not matter before the insert.
                                    rowBuffer["AssetID"] = pOutlet.AssetId;
                                    // NetVolume, from summary index 14, is the only summary value
                                    // an outlet writes.
                                    if (rowBuffer.FindField("NetVolume") >= 0) rowBuffer["NetVolume"] = Math.Round(pOutlet.GetSummaryValue(14), nLinkDecimal);

                                    // Outlets do not call UpdateInflowFields.
                                    UpdateInfoTableFields(pOutlet.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Outlets without output are inserted with geometry, ids,
                                    // NetVolume and info-table values only.
                                    if (pOutlet.Output != null && pOutlet.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Outlets write the same five output values as orifices
                                        // and weirs, with Volume and Capacity unrounded.
                                        rowBuffer["Flow"] = Math.Round((double)pOutlet.Output[0]["Flow"], nLinkDecimal);
                                        rowBuffer["Depth"] = Math.Round((double)pOutlet.Output[0]["Depth"], nLinkDecimal);
                                        rowBuffer["Velocity"] = Math.Round((double)pOutlet.Output[0]["Velocity"], nLinkDecimal);
                                        rowBuffer["Volume"] = pOutlet.Output[0]["Volume"];
                                        rowBuffer["Capacity"] = pOutlet.Output[0]["Capacity"];

                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // Only inserted outlets are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Conduits write the widest set of fields: design values, many optional
                        // summaries, time-step values and conduit-level peak and capacity
                        // properties.
                        case SewerAssetType.Conduit:

                            List<Conduit> pConduitList = pModelInfo.Conduits;
                            // A missing or empty conduit list skips the dictionary build and the
                            // loop.
                            bool bHasConduits = pConduitList != null && pConduitList.Count > 0;

                            if (bApplySelection && bHasConduits)
                            {
                                // The selection lookup uses the conduit type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Conduits are kept in model order when their AssetId is
                                    // selected.
                                    pConduitList = (from up in pConduitList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasConduits = pConduitList.Count > 0;
                                }
                                else
                                {
                                    bHasConduits = false;
                                }
                            }
                            if (bHasConduits)
                            {
                                // The node dictionary is built once for all conduits and handed to
                                // every InsertNodePoints call below. It is built only when at
                                // least one conduit remains after selection.
                                Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);

                                // A field's type cannot change between rows, so it is checked once
                                // before the loop. ShapeType is written as text only when the
                                // field is a string field; otherwise it is never written.
                                bool bStrShapeType = false;
                                // A missing ShapeType field gives a negative index and leaves
                                // bStrShapeType false.
                                var nShapeFld = rowBuffer.FindField("ShapeType");
                                if (nShapeFld >= 0)
                                {
                                    // This reads the field list once and checks the one ShapeType
                                    // field.
                                    bStrShapeType = rowBuffer.GetFields()[nShapeFld].FieldType == FieldType.String;
                                }


                                // Every conduit reuses the same node dictionary and ShapeType
                                // decision.
                                foreach (Conduit pConduit in pConduitList)
                                {
                                    // The buffer is blanked before the filters.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive conduits are skipped and not counted.
                                    if (!pConduit.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pConduit.AssetId)) { continue; }

                                    List<Vertix> pPoints = pConduit.Points;
                                    // The conduit's vertex list is extended through ref using the
                                    // shared node dictionary and written back to the conduit. The
                                    // model keeps the result.
                                    InsertNodePoints(pConduit.FromNodeId, pConduit.ToNodeId, ref pPoints, pModelInfo, pNodeDict);
                                    pConduit.Points = pPoints;

                                    // The polyline uses the list just written back to the conduit.
                                    rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pConduit.Points));
                                    rowBuffer["AssetID"] = pConduit.AssetId;

                                    // 增加到管线对象中
                                    if (rowBuffer.FindField("FromNodeId") >= 0) rowBuffer["FromNodeId"] = pConduit.FromNodeId;
                                    if (rowBuffer.FindField("ToNodeId") >= 0) rowBuffer["ToNodeId"] = pConduit.ToNodeId;

                                    if (bStrShapeType)
                                    {
                                        // The stored text is the ToString result of the conduit's
                                        // ShapeType.
                                        rowBuffer["ShapeType"] = pConduit.ShapeType.ToString();
                                    }
                                    // Length, the offsets and DepthMax round to nLinkDecimal. For
                                    // example, a length of 45.6789 at 2 decimals is stored as
                                    // 45.68.
                                    rowBuffer["Length"] = Math.Round(pConduit.Length, nLinkDecimal);
                                    // Roughness always keeps 6 decimals regardless of
                                    // nLinkDecimal, so 0.0130004 is stored as 0.013.
                                    rowBuffer["Roughness"] = Math.Round(pConduit.Roughness, 6);
                                    rowBuffer["InletOffset"] = Math.Round(pConduit.InletOffset, nLinkDecimal);
                                    rowBuffer["OutletOffset"] = Math.Round(pConduit.OutletOffset, nLinkDecimal);
                                    // DepthMax is required for conduits and uses link decimals,
                                    // not node decimals.
                                    rowBuffer["DepthMax"] = Math.Round(pConduit.DepthMax, nLinkDecimal);

                                    // Slope comes from summary index 7 and is written unrounded,
                                    // only when the field exists.
                                    if (rowBuffer.FindField("Slope") >= 0) rowBuffer["Slope"] = pConduit.GetSummaryValue(7);

                                    // MaxFlow, MaxVelocity and MaxCapacity, from indices 0, 2 and
                                    // 3, are required fields of a conduit class.
                                    rowBuffer["MaxFlow"] = Math.Round(pConduit.GetSummaryValue(0), nLinkDecimal);
                                    rowBuffer["MaxVelocity"] = Math.Round(pConduit.GetSummaryValue(2), nLinkDecimal);
                                    rowBuffer["MaxCapacity"] = Math.Round(pConduit.GetSummaryValue(3), nLinkDecimal);

                                    // Among the optional summaries, index 10 feeds AvgFlow, 11
                                    // AvgDD and 6 RemainCapacity.
                                    if (rowBuffer.FindField("AvgFlow") >= 0) rowBuffer["AvgFlow"] = Math.Round(pConduit.GetSummaryValue(10), nLinkDecimal);
                                    if (rowBuffer.FindField("AvgDD") >= 0) rowBuffer["AvgDD"] = Math.Round(pConduit.GetSummaryValue(11), nLinkDecimal);
                                    if (rowBuffer.FindField("RemainCapacity") >= 0) rowBuffer["RemainCapacity"] = Math.Round(pConduit.GetSummaryValue(6), nLinkDecimal);
                                    // MaxDepth always keeps 3 decimals here, while the
                                    // neighbouring summary fields use nLinkDecimal.
                                    if (rowBuffer.FindField("MaxDepth") >= 0) rowBuffer["MaxDepth"] = Math.Round(pConduit.GetSummaryValue(4), 3);
                                    // Index 5 feeds MaxDD and index 8 ProposedSize.
                                    if (rowBuffer.FindField("MaxDD") >= 0) rowBuffer["MaxDD"] = Math.Round(pConduit.GetSummaryValue(5), nLinkDecimal);
                                    if (rowBuffer.FindField("ProposedSize") >= 0) rowBuffer["ProposedSize"] = Math.Round(pConduit.GetSummaryValue(8), nLinkDecimal);
                                    // MaxQQ comes from a conduit property, not a summary index,
                                    // but it is rounded the same way.
                                    if (rowBuffer.FindField("MaxQQ") >= 0) rowBuffer["MaxQQ"] = Math.Round(pConduit.MaxQQ, nLinkDecimal);

                                    // The stress, Reynolds and exceedance values are written as
                                    // the conduit returns them, without rounding.
                                    if (rowBuffer.FindField("MaxExceedDD") >= 0) rowBuffer["MaxExceedDD"] = pConduit.GetMaxExceedDD();
                                    // MStress is copied straight into MaxTractiveStress.
                                    if (rowBuffer.FindField("MaxTractiveStress") >= 0) rowBuffer["MaxTractiveStress"] = pConduit.MStress;
                                    // Only the exact text "True" stores 1; any other value,
                                    // including null, stores 0.
                                    if (rowBuffer.FindField("MeetDesignStress") >= 0) rowBuffer["MeetDesignStress"] = (pConduit.MeetDesignStress == "True" ? 1 : 0);
                                    // MaxReynolds is copied as the conduit holds it.
                                    if (rowBuffer.FindField("MaxReynolds") >= 0) rowBuffer["MaxReynolds"] = pConduit.MaxReynolds;

                                    // Indices 12, 13 and 14 feed TravelTime, AvgVelocity and
                                    // NetVolume.
                                    if (rowBuffer.FindField("TravelTime") >= 0) rowBuffer["TravelTime"] = Math.Round(pConduit.GetSummaryValue(12), nLinkDecimal);
                                    if (rowBuffer.FindField("AvgVelocity") >= 0) rowBuffer["AvgVelocity"] = Math.Round(pConduit.GetSummaryValue(13), nLinkDecimal);
                                    if (rowBuffer.FindField("NetVolume") >= 0) rowBuffer["NetVolume"] = Math.Round(pConduit.GetSummaryValue(14), nLinkDecimal);

                                    // The field list serves the text-type check for MaxFlowTime.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("MaxFlowTime");
                                    // MaxFlowTime is written only into a text field of that name.
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pConduit.MaxFlowTime;

                                    // Conduits, like the other link types, skip UpdateInflowFields
                                    // and go straight to the info table.
                                    UpdateInfoTableFields(pConduit.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Only conduits with at least one output entry receive the
                                    // time-step and peak fields.
                                    if (pConduit.Output != null && pConduit.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            // Every conduit row with output shares the Time parsed
                                            // from sTime.
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // Flow, Depth and Velocity are rounded with nLinkDecimal,
                                        // while Volume and Capacity on the next lines are written
                                        // as stored.
                                        rowBuffer["Flow"] = Math.Round((double)pConduit.Output[0]["Flow"], nLinkDecimal);
                                        rowBuffer["Depth"] = Math.Round((double)pConduit.Output[0]["Depth"], nLinkDecimal);
                                        rowBuffer["Velocity"] = Math.Round((double)pConduit.Output[0]["Velocity"], nLinkDecimal);
                                        rowBuffer["Volume"] = pConduit.Output[0]["Volume"];
                                        rowBuffer["Capacity"] = pConduit.Output[0]["Capacity"];

                                        // The values from here to the insert come from conduit
                                        // properties, not from Output[0]. They are still written
                                        // only when the conduit has output.
                                        if (rowBuffer.FindField("qQ") >= 0) rowBuffer["qQ"] = pConduit.qQ;

                                        // ExceedDD comes from GetExceedDD on the conduit.
                                        if (rowBuffer.FindField("ExceedDD") >= 0) rowBuffer["ExceedDD"] = pConduit.GetExceedDD();
                                        // The peak values come from conduit properties and are
                                        // written unrounded.
                                        if (rowBuffer.FindField("PeakFlow") >= 0) rowBuffer["PeakFlow"] = pConduit.PFlow;
                                        if (rowBuffer.FindField("PeakSpeed") >= 0) rowBuffer["PeakSpeed"] = pConduit.PVelocity;
                                        if (rowBuffer.FindField("PeakDepth") >= 0) rowBuffer["PeakDepth"] = pConduit.PDepth;
                                        if (rowBuffer.FindField("PeakDD") >= 0) rowBuffer["PeakDD"] = pConduit.Pdd;
                                        // DCap and RDCap feed the design capacity fields as
                                        // stored.
                                        if (rowBuffer.FindField("DesignCapacity") >= 0) rowBuffer["DesignCapacity"] = pConduit.DCap;
                                        if (rowBuffer.FindField("RemainDesignCapacity") >= 0) rowBuffer["RemainDesignCapacity"] = pConduit.RDCap;
                                        // SurchargeDD is the last optional value before the
                                        // insert.
                                        if (rowBuffer.FindField("SurchargeDD") >= 0) rowBuffer["SurchargeDD"] = pConduit.SurchargeDD;

                                        // The insert follows all optional conduit writes.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        // A conduit without output keeps its design and summary
                                        // values but none of the peak or capacity properties, even
                                        // though those do not come from Output.
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion

                                    // Only inserted conduits are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Subcatchments are the only polygon type, and they use nSubcatchDecimal
                        // for all rounding.
                        case SewerAssetType.Subcatchment:

                            List<Subcatchment> pSubcatchmentList = pModelInfo.Subcatchments;
                            // A missing or empty subcatchment list skips the case.
                            bool bHasSubcatchments = pSubcatchmentList != null && pSubcatchmentList.Count > 0;

                            if (bApplySelection && bHasSubcatchments)
                            {
                                // The selection lookup uses the subcatchment type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Subcatchments are kept in model order when their AssetId is
                                    // selected.
                                    pSubcatchmentList = (from up in pSubcatchmentList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasSubcatchments = pSubcatchmentList.Count > 0;
                                }
                                else
                                {
                                    bHasSubcatchments = false;
                                }
                            }
                            if (bHasSubcatchments)
                            {
                                foreach (Subcatchment pSub in pSubcatchmentList)
                                {
                                    // The buffer is blanked before the filters.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Inactive subcatchments are skipped and not counted.
                                    if (!pSub.Active) continue;

                                    // 添加直接指定EleID列表的可能
                                    if (pAssetIDSet != null && !pAssetIDSet.Contains(pSub.AssetId)) { continue; }

                                    List<Vertix> pPoints = pSub.Points;
                                    // The polygon is built directly from the subcatchment's
                                    // vertices. Its validity depends on that list as stored.
                                    rowBuffer["Shape"] = PolygonBuilderEx.CreatePolygon(GetMapPoints(pSub.Points));
                                    // AssetId links the polygon to its model subcatchment and to
                                    // the info table.
                                    rowBuffer["AssetID"] = pSub.AssetId;
                                    // Area, Imperv, Width, Slope and CurbLength are required and
                                    // rounded. For example, 12.3456 at 2 decimals is stored as
                                    // 12.35.
                                    rowBuffer["Area"] = Math.Round(pSub.Area, nSubcatchDecimal);
                                    rowBuffer["Imperv"] = Math.Round(pSub.Imperv, nSubcatchDecimal);
                                    rowBuffer["Width"] = Math.Round(pSub.Width, nSubcatchDecimal);
                                    rowBuffer["Slope"] = Math.Round(pSub.Slope, nSubcatchDecimal);
                                    rowBuffer["CurbLength"] = Math.Round(pSub.CurbLength, nSubcatchDecimal);

                                    // The roughness, storage and percentage values are required
                                    // and use the same rounding.
                                    rowBuffer["Nimp"] = Math.Round(pSub.Nimp, nSubcatchDecimal);
                                    rowBuffer["Nperv"] = Math.Round(pSub.Nperv, nSubcatchDecimal);
                                    rowBuffer["DstorePerv"] = Math.Round(pSub.DstorePerv, nSubcatchDecimal);
                                    rowBuffer["PercentZero"] = Math.Round(pSub.PercentZero, nSubcatchDecimal);
                                    rowBuffer["PercentRouted"] = Math.Round(pSub.PercentRouted, nSubcatchDecimal);
                                    // Summary index 3 is maximum runoff, and 0 to 2 are total
                                    // rainfall, evaporation and infiltration, all unrounded.
                                    rowBuffer["MaxRunoff"] = pSub.GetSummaryValue(3);
                                    rowBuffer["TotalRainfall"] = pSub.GetSummaryValue(0);
                                    rowBuffer["TotalEvap"] = pSub.GetSummaryValue(1);
                                    rowBuffer["TotalInfil"] = pSub.GetSummaryValue(2);

                                    // The field list serves the two text-type checks that follow.
                                    var pFields = rowBuffer.GetFields();
                                    var nFldIndex = rowBuffer.FindField("Raingage");
                                    // Raingage and SnowPack are written only into text fields.
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pSub.Raingage;
                                    // SnowPack is written only into a string field of that name.
                                    nFldIndex = rowBuffer.FindField("SnowPack");
                                    if (nFldIndex >= 0 && pFields[nFldIndex].FieldType == FieldType.String) rowBuffer[nFldIndex] = pSub.SnowPack;

                                    // Subcatchments do not call UpdateInflowFields.
                                    UpdateInfoTableFields(pSub.AssetId, pElmInfos, pTableInfo, rowBuffer);

                                    #region 时序数据

                                    // Subcatchments without output are inserted with design and
                                    // summary values only.
                                    if (pSub.Output != null && pSub.Output.Count > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sTime))
                                        {
                                            // Every subcatchment row with output shares the Time
                                            // parsed from sTime.
                                            rowBuffer["Time"] = sTime.ToDateTime();
                                        }
                                        // These eight output keys are read unconditionally, so
                                        // every subcatchment output must contain them.
                                        rowBuffer["Rainfall"] = Math.Round((double)pSub.Output[0]["Rainfall"], nSubcatchDecimal);
                                        rowBuffer["SnowDepth"] = Math.Round((double)pSub.Output[0]["Snow Depth"], nSubcatchDecimal);
                                        rowBuffer["Evaporation"] = Math.Round((double)pSub.Output[0]["Evaporation"], nSubcatchDecimal);
                                        rowBuffer["Infil"] = Math.Round((double)pSub.Output[0]["Infiltration"], nSubcatchDecimal);
                                        rowBuffer["Runoff"] = Math.Round((double)pSub.Output[0]["Runoff"], nSubcatchDecimal);
                                        // The output keys "GW Flow" and "GW Elv" feed
                                        // GroundWaterFlow and GroundWaterElv.
                                        rowBuffer["GroundWaterFlow"] = Math.Round((double)pSub.Output[0]["GW Flow"], nSubcatchDecimal);
                                        rowBuffer["GroundWaterElv"] = Math.Round((double)pSub.Output[0]["GW Elv"], nSubcatchDecimal);
                                        rowBuffer["SoilMoisture"] = Math.Round((double)pSub.Output[0]["Soil Moisture"], nSubcatchDecimal);

                                        // The remaining output values are optional: each is
                                        // written only when both the field and its output key
                                        // exist.
                                        nFldIndex = rowBuffer.FindField("SoilInfiltration");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("Soil Infiltration")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["Soil Infiltration"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("Evapotranspiration");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("Evapotranspiration")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["Evapotranspiration"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("Percolation");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("Percolation")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["Percolation"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("RainII");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("Rainfall I&I")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["Rainfall I&I"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("GWRecharge");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("GW Recharge")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["GW Recharge"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("BaseflowLoss");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("Baseflow Loss")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["Baseflow Loss"], nSubcatchDecimal);

                                        nFldIndex = rowBuffer.FindField("GWII");
                                        if (nFldIndex >= 0 && pSub.Output[0].ContainsKey("GW I&I")) rowBuffer[nFldIndex] = Math.Round((double)pSub.Output[0]["GW I&I"], nSubcatchDecimal);

                                        // The insert follows the required and optional time-step
                                        // values.
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    else
                                    {
                                        // Rows inserted here carry no Time and no time-step
                                        // values.
                                        insertCursor.Insert(rowBuffer);
                                    }

                                    #endregion


                                    // Only inserted subcatchments are counted.
                                    nTotal++;
                                }
                            }
                            break;
                        // Raingages are points with one attribute beyond the id.
                        case SewerAssetType.Raingage:

                            List<Raingage> pRaingageList = pModelInfo.Raingages;
                            // A missing or empty raingage list skips the case.
                            bool bHasRaingages = pRaingageList != null && pRaingageList.Count > 0;

                            if (bApplySelection && bHasRaingages)
                            {
                                // The selection lookup uses the raingage type's integer value.
                                var pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                {
                                    // Raingages are kept in model order when their AssetId is
                                    // selected.
                                    pRaingageList = (from up in pRaingageList join id in pSelectionFilter on up.AssetId equals id select up).ToList();
                                    bHasRaingages = pRaingageList.Count > 0;
                                }
                                else
                                {
                                    bHasRaingages = false;
                                }
                            }
                            if (bHasRaingages)
                            {
                                // Raingages skip both the Active check and the pAssetIDSet filter,
                                // and have no output block. Every raingage left after selection is
                                // written and counted.
                                foreach (Raingage pRaingage in pRaingageList)
                                {
                                    // The reset still runs for each raingage, so each row starts
                                    // from blank values.
                                    ResetRowBuffer(rowBuffer, pBlankBuffer);
                                    // Raingage geometry is a point from the raingage's X and Y.
                                    rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pRaingage.X, pRaingage.Y);
                                    rowBuffer["AssetID"] = pRaingage.AssetId;
                                    // SnowCatchFactor is rounded with nNodeDecimal.
                                    rowBuffer["SnowCatchFactor"] = Math.Round(pRaingage.SnowCatchFactor, nNodeDecimal);

                                    // Raingage rows carry no Time, since this case has no output
                                    // branch.
                                    insertCursor.Insert(rowBuffer);
                                    // Each raingage is counted right after its insert.
                                    nTotal++;
                                }
                            }
                            // This is the last case. Asset types not listed fall through the
                            // switch with nothing written.
                            break;
                    }
                    // Flush writes any inserts the cursor still buffers before the using blocks
                    // dispose the cursor and buffer.
                    insertCursor.Flush();
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the cursor block ends the export for this call. Its text is
                // shown even when bShowMessage is false, and the count message below then reports
                // only the rows reached before the failure.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Info);
            }
            // The message reports the asset type and the number of rows counted. It is suppressed
            // by bShowMessage, unlike the error message above.
            if (bShowMessage) ServiceModule.ShowMsg((nAssetType.ToString() + " digital twin features created: " + nTotal.ToString()), MessageCategory.Info);

            // The row count is not returned. Callers learn it only from the message, and only when
            // bShowMessage is set.
            return true;
        }

        /// <summary>
        /// Copies the blank buffer's value into pRowBuffer for every editable, non-geometry field,
        /// so each element starts from the class's default values. Both buffers come from the same
        /// feature class, so field index i names the same field in each.
        /// </summary>
        private static void ResetRowBuffer(RowBuffer pRowBuffer, RowBuffer pBlankBuffer)
        {
            // Fields are taken from the blank buffer. Its field list matches pRowBuffer's because
            // both were created from one class.
            var pFields = pBlankBuffer.GetFields();
            // With no fields the loop does nothing and the buffer keeps its current values.
            for (int i = 0; i < pFields.Count; i++)
            {
                // Non-editable fields are never written. The geometry field is skipped too, so
                // Shape keeps the previous element's geometry until the case writes it again;
                // every case writes Shape before inserting.
                if (pFields[i].IsEditable && pFields[i].FieldType != ArcGIS.Core.Data.FieldType.Geometry)
                    pRowBuffer[i] = pBlankBuffer[i];
            }
        }
    }
}
