/*
 * Copies one kind of sewer-model asset from an SWMMModelInfo into an ArcGIS feature class, one row
 * per asset, with geometry, design attributes, result summaries and a single time step.
 * CreateSewerTwinFeaturesAsync optionally clears the class, narrows the model's list by the map
 * selection and by an ID set, fills one reused row buffer per asset, pushes it through one insert
 * cursor, and flushes at the end. ResetRowBuffer runs at the top of every iteration. It copies a
 * second buffer that is never written over the working one, so values from one asset do not carry
 * into the next. Link kinds also change the model in place: each vertex list is extended with
 * end-node points and stored back on the item. Errors during the write are shown as messages
 * rather than thrown.
 */
namespace CyneTra.AssetModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ArcGIS.Core.Data;
    using ArcGIS.Core.Geometry;
    using CyneTra.Application;
    using CyneTra.Core.Common;
    using CyneTra.Core.SWMM;
    using CyneTra.Core.Utl;

    public partial class GISTools
    {
        /// <summary>
        /// Writes one row per model asset of the chosen kind into pFeatureClass. The result is true
        /// whenever the feature class is non-null, even if an exception was caught and shown
        /// partway through. The optional pAssetIDSet narrows the rows further: null means no
        /// narrowing, and an empty set writes nothing for every kind except rain gauges. The three
        /// decimal counts feed Math.Round, so each must lie between 0 and 15, or Math.Round throws
        /// an ArgumentOutOfRangeException that ends up in the catch below.
        /// </summary>
        public static async Task<bool> CreateSewerTwinFeaturesAsync(SewerAssetType nAssetType, FeatureClass pFeatureClass,
            string sTime, SWMMModelInfo pModelInfo, bool bApplySelection, 
            int nNodeDecimal, int nLinkDecimal, int nSubcatchDecimal,
            bool bDeleteExisting = true, bool bShowMessage = true, HashSet<string> pAssetIDSet = null)
        {
            // Checked before anything is deleted, so a null target leaves no side effects and
            // reports failure.
            if (pFeatureClass == null)
                return false;
            // The delete runs outside the try, so an error here propagates to the caller instead
            // of being shown as a message. It also runs before any selection is read. When the
            // selection then turns out empty, the feature class is left with no rows at all.
            if (bDeleteExisting)
                pFeatureClass.DeleteRows(new QueryFilter());

            // Counts only rows handed to the insert cursor. After a caught exception, it is the
            // number inserted before the failure.
            int nTotal = 0;
            // The try covers the insert cursor, both buffers and the whole switch. The first
            // exception from any asset therefore ends the loop for that kind, and the remaining
            // assets are not attempted. The using blocks still dispose the cursor and both buffers
            // on the way out to the catch, because disposal runs before control reaches the
            // handler.
            try
            {
                // One insert cursor serves the whole asset kind. The awaits on the selection
                // filter below happen while it is open, so it stays held across those awaits.
                using (var pInsertCursor = pFeatureClass.CreateInsertCursor())
                {
                    // A single row buffer is reused for every insert. Any field not assigned for
                    // the current item holds the blank buffer's default. For example, an
                    // item without Output gets default Time, Depth and similar values.
                    using (var pRowBuffer = pFeatureClass.CreateRowBuffer())
                    using (var pBlankBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // Every case follows the same sequence. It takes the model's list for that
                        // kind, optionally narrows it by the map selection, and then handles each
                        // item in turn: reset the buffer, apply the Active and pAssetIDSet checks,
                        // fill the fields and insert. Only one case runs per call, so nTotal
                        // counts rows of a single kind. When bApplySelection is false,
                        // GetAssetSelectionFilterAsync is never called and only pAssetIDSet
                        // narrows the list.
                        switch (nAssetType)
                        {
                            // Node kinds get a point shape from X and Y. Link kinds get a polyline
                            // extended to their end nodes. Subcatchments get a polygon.
                            case SewerAssetType.Junction:
                                // pJunctionList starts as a reference to the model's own list. The
                                // Join below assigns a new list to this local variable, so
                                // filtering never removes entries from pModelInfo.Junctions, and a
                                // later call still sees the full model list.
                                List<Junction> pJunctionList = pModelInfo.Junctions;
                                // A null list and an empty list are treated alike. There is no
                                // selection lookup, no loop and no insert, so nTotal stays 0 for
                                // this kind and the message reports 0.
                                bool bHasJunctions = pJunctionList != null && pJunctionList.Count > 0;
                                // Non-short-circuit "&" on two bools gives the same result as
                                // "&&", but both sides are evaluated. The selection is only
                                // fetched when there is something to filter.
                                if (bApplySelection & bHasJunctions)
                                {
                                    // The selection filter is a list of asset IDs for this asset
                                    // kind, keyed by the enum's integer value.
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    // A null filter counts as nothing selected, just like an empty
                                    // one, and goes to the else branch.
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // The inner join keeps the model's list order and drops
                                        // assets that are not selected. An ID listed twice in the
                                        // filter yields the asset twice, and so two rows. Matching
                                        // uses ordinary string equality, which is case-sensitive.
                                        pJunctionList = pJunctionList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        // If none of the selected IDs matches a junction AssetId,
                                        // the count is 0 and the loop is skipped. For example, a
                                        // filter of ["J9"] against junctions J1 and J2 gives that
                                        // result.
                                        bHasJunctions = pJunctionList.Count > 0;
                                    }
                                    else
                                    {
                                        // Selection was requested but nothing is selected, so no
                                        // rows are written. This is not treated as "write
                                        // everything".
                                        bHasJunctions = false;
                                    }
                                }

                                // The list here is either the unfiltered model list, the
                                // selection-joined list, or a list marked empty by the flag. Only
                                // the flag decides whether rows are written.
                                if (bHasJunctions)
                                {
                                    // Items are visited in list order, so rows reach the cursor in
                                    // that order. Items that are skipped insert nothing and do not
                                    // advance nTotal.
                                    foreach (var pItem in pJunctionList)
                                    {
                                        // The reset sits before the skip checks, so it runs for
                                        // every item, including skipped ones. What matters is that
                                        // it precedes all field assignments. Placed below them, it
                                        // would wipe the values just written for this junction.
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        // Only an explicit false skips the asset. The comparison
                                        // also works if Active is a nullable bool, where null is
                                        // not skipped.
                                        if (pItem.Active == false)
                                            continue;

                                        // This second filter applies on top of the map selection.
                                        // Both must admit the asset for a row to be written.
                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        // Required fields are assigned without a FindField check,
                                        // so the schema has to carry them. The ones wrapped in
                                        // FindField below are optional and are skipped when
                                        // absent.
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                        // The stored AssetID is the same value the selection join
                                        // and pAssetIDSet matched on, so each row can be traced
                                        // back to its model item by that key.
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        // Math.Round uses round-half-to-even. With nNodeDecimal =
                                        // 2, 0.125 becomes 0.12 and 0.135 becomes 0.14 (both
                                        // values are exact in binary).
                                        pRowBuffer["Elevation"] = Math.Round(pItem.Elevation, nNodeDecimal);
                                        // Both design values use nNodeDecimal, the same precision
                                        // as the node summary and time-step values below. All
                                        // junction depths and elevations therefore come out with
                                        // one number of decimals.
                                        pRowBuffer["DepthMax"] = Math.Round(pItem.DepthMax, nNodeDecimal);
                                        
                                        // X and Y are also stored as plain attributes, but only
                                        // when the schema has those fields. The Shape geometry
                                        // carries the same coordinates either way.
                                        var pFieldIndex = pRowBuffer.FindField("X");
                                        // pFieldIndex is only a presence test and is reused for
                                        // every optional field below. The assignments still go by
                                        // field name, not by the index found.
                                        if (pFieldIndex >= 0) pRowBuffer["X"] = pItem.X;
                                        pFieldIndex = pRowBuffer.FindField("Y");
                                        if (pFieldIndex >= 0) pRowBuffer["Y"] = pItem.Y;

                                        // FindField returns a negative index when the schema has
                                        // no such field, which is what each ">= 0" test relies on.
                                        // A schema without RimElv or the other optional fields
                                        // still accepts the row, and those values are simply not
                                        // stored.
                                        pFieldIndex = pRowBuffer.FindField("RimElv");
                                        if (pFieldIndex >= 0) pRowBuffer["RimElv"] = Math.Round(pItem.RimElv, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("DepthInit");
                                        if (pFieldIndex >= 0) pRowBuffer["DepthInit"] = Math.Round(pItem.DepthInit, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("DepthSur");
                                        if (pFieldIndex >= 0) pRowBuffer["DepthSur"] = Math.Round(pItem.DepthSur, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("PondedArea");
                                        if (pFieldIndex >= 0) pRowBuffer["PondedArea"] = Math.Round(pItem.PondedArea, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("DesignHGL");
                                        if (pFieldIndex >= 0) pRowBuffer["DesignHGL"] = Math.Round(pItem.DesignHGL, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("Storage");
                                        if (pFieldIndex >= 0) pRowBuffer["Storage"] = Math.Round(pItem.Storage, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("Connected2D");
                                        // Copied as is, with no rounding, because it is not a
                                        // measured quantity.
                                        if (pFieldIndex >= 0) pRowBuffer["Connected2D"] = pItem.Connected2D;

                                        // Summary slots are read by position. Slot 3 is not
                                        // written for nodes, and slot 11 is only written when
                                        // MaxFlooding exists.
                                        pRowBuffer["AvgDepth"] = Math.Round(pItem.GetSummaryValue(0), nNodeDecimal);
                                        // Slot 0 feeds AvgDepth, slot 1 MaxDepth, slot 2 MaxHead,
                                        // slot 4 MaxLatInflow and slot 5 MaxTotalInflow. The
                                        // numbers are fixed positions, so they must stay in step
                                        // with the order GetSummaryValue uses for node summaries.
                                        pRowBuffer["MaxDepth"] = Math.Round(pItem.GetSummaryValue(1), nNodeDecimal);
                                        pRowBuffer["MaxHead"] = Math.Round(pItem.GetSummaryValue(2), nNodeDecimal);
                                        pRowBuffer["MaxLatInflow"] = Math.Round(pItem.GetSummaryValue(4), nNodeDecimal);
                                        pRowBuffer["MaxTotalInflow"] = Math.Round(pItem.GetSummaryValue(5), nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxFlooding");
                                        // Rounding can turn small results into zero. With
                                        // nNodeDecimal = 3, a MaxFlooding of 0.00049 is stored as
                                        // 0.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxFlooding"] = Math.Round(pItem.GetSummaryValue(11), nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxExceedHGL");
                                        // The source flag is a string. Only the exact,
                                        // case-sensitive text "True" maps to 1, and any other
                                        // value, including "true" or null, maps to 0.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxExceedHGL"] = pItem.MaxExceedHGL == "True" ? 1 : 0;
                                        pFieldIndex = pRowBuffer.FindField("MinFreeboard");
                                        // MinFreeboard is written for every junction that has the
                                        // field, whether or not Output exists, unlike Freeboard
                                        // further down, which depends on Output.
                                        if (pFieldIndex >= 0) pRowBuffer["MinFreeboard"] = Math.Round(pItem.GetMinFreeboard(), nNodeDecimal);
                                        // Field definitions are fetched so the time fields below
                                        // can be checked by type. Time text is only written into a
                                        // String field, and a Date or numeric field of that name
                                        // is left untouched.
                                        var pFields = pRowBuffer.GetFields();
                                        // Once the index is known, the value is assigned by index
                                        // rather than by name. pFields[fldIndex] relies on
                                        // GetFields listing fields in the same order that
                                        // FindField numbers them.
                                        var fldIndex = pRowBuffer.FindField("MaxDepthTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxDepthTime;
                                        // The field and property name is looked up exactly as
                                        // spelled here. A schema field spelled differently is not
                                        // found, and its value stays at the blank default.
                                        fldIndex = pRowBuffer.FindField("MaxInfolowTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxInfolowTime;

                                        // Inflow fields are filled for every node before the
                                        // time-step branch, so they are present whether or not
                                        // Output exists.
                                        UpdateInflowFields(pItem.Inflows, pRowBuffer);
                                        // Only the first Output entry is written, giving one time
                                        // step per row. sTime labels that step. With no Output,
                                        // the row is still inserted, with default time-step
                                        // fields.
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            // An empty or null sTime leaves Time unassigned rather
                                            // than writing a parsed default.
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                // sTime is parsed again for each item, so every row
                                                // of this call that has Output gets the same Time.
                                                // Items without Output keep the blank default
                                                // instead, so one call can produce rows with and
                                                // without a Time.
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            // The (double) cast unboxes. The stored value must be
                                            // a boxed double, or an InvalidCastException is raised
                                            // and caught below. A boxed int or float in Output
                                            // would fail here.
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nNodeDecimal);
                                            // Head and Volume use the same unbox-and-round pattern
                                            // as Depth. All six junction time-step values are
                                            // rounded with nNodeDecimal.
                                            pRowBuffer["Head"] = Math.Round((double)pItem.Output[0]["Head"], nNodeDecimal);
                                            pRowBuffer["Volume"] = Math.Round((double)pItem.Output[0]["Volume"], nNodeDecimal);
                                            // Output keys contain spaces ("Lateral Inflow"), while
                                            // the target field names do not.
                                            pRowBuffer["LateralInflow"] = Math.Round((double)pItem.Output[0]["Lateral Inflow"], nNodeDecimal);
                                            pRowBuffer["TotalInflow"] = Math.Round((double)pItem.Output[0]["Total Inflow"], nNodeDecimal);
                                            // Flooding is the last of the six required time-step
                                            // fields for junctions. Outfalls, dividers and
                                            // storages write the same six names but leave the last
                                            // three unrounded.
                                            pRowBuffer["Flooding"] = Math.Round((double)pItem.Output[0]["Flooding"], nNodeDecimal);

                                            // Freeboard and ExceedHGL are refreshed only inside
                                            // this branch. A junction without Output keeps their
                                            // blank defaults, even though MinFreeboard and
                                            // MaxExceedHGL above are still written for it.
                                            pFieldIndex = pRowBuffer.FindField("Freeboard");
                                            // Freeboard is held as text and converted to a number
                                            // before rounding.
                                            if (pFieldIndex >= 0) pRowBuffer["Freeboard"] = Math.Round(StringHandling.GetStringOutputValue(pItem.Freeboard), nNodeDecimal);
                                            pFieldIndex = pRowBuffer.FindField("ExceedHGL");
                                            // This is the same exact-text test as for
                                            // MaxExceedHGL. "TRUE" or " True" gives 0.
                                            if (pFieldIndex >= 0) pRowBuffer["ExceedHGL"] = pItem.ExceedHGL == "True" ? 1 : 0;

                                            // Both branches insert. The branch only decides
                                            // whether the time-step fields are refreshed first.
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            // A junction with no Output still gets a row carrying
                                            // its geometry, design values, summaries and inflow
                                            // fields. Only the time-step fields and Time are left
                                            // blank.
                                            pInsertCursor.Insert(pRowBuffer);
                                        }

                                        // Counted only after Insert returns, so a failing insert
                                        // is not counted.
                                        nTotal++;
                                    }
                                }

                                // Leaving the switch here still reaches the Flush after it, so the
                                // junction rows are committed together with nothing else.
                                break;
                            // Outfalls use the same selection and skip logic as junctions but a
                            // smaller field set. They get no DepthMax, no optional design fields,
                            // no HGL flags and no Freeboard.
                            case SewerAssetType.Outfall:
                                // As with junctions, the join below only replaces this local
                                // variable, so the model's outfall list itself is never changed.
                                List<Outfall> pOutfallList = pModelInfo.Outfalls;
                                bool bHasOutfalls = pOutfallList != null && pOutfallList.Count > 0;
                                if (bApplySelection & bHasOutfalls)
                                {
                                    // The filter is fetched with this case's own enum value, so
                                    // the lookup key differs from the one used in the junction
                                    // case.
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        // For example, model outfalls [O1, O2, O3] and a filter
                                        // ["O3", "O1", "X"] give [O1, O3]. The model order is
                                        // kept, and "X", which matches nothing, is dropped.
                                        pOutfallList = pOutfallList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasOutfalls = pOutfallList.Count > 0;
                                    }
                                    else
                                    {
                                        // With the selection empty, no outfall row is written,
                                        // even when pAssetIDSet is null.
                                        bHasOutfalls = false;
                                    }
                                }
                                if (bHasOutfalls)
                                {

                                    foreach (var pItem in pOutfallList)
                                    {
                                        // Resetting first keeps fields set for the previous
                                        // outfall from carrying over. For example, a Depth from a
                                        // time step would otherwise remain in an outfall that has
                                        // no Output.
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        // pAssetIDSet is tested after Active, so an inactive
                                        // outfall is skipped even when its ID is in the set.
                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        // Outfalls have no DepthMax assignment, so the field holds
                                        // its default value.
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        // Elevation is the only design value written for outfalls,
                                        // and it is rounded like the junction one.
                                        pRowBuffer["Elevation"] = Math.Round(pItem.Elevation, nNodeDecimal);
                                        var pFieldIndex = pRowBuffer.FindField("X");
                                        if (pFieldIndex >= 0) pRowBuffer["X"] = pItem.X;
                                        pFieldIndex = pRowBuffer.FindField("Y");
                                        if (pFieldIndex >= 0) pRowBuffer["Y"] = pItem.Y;
                                        // Unlike junctions, the outfall summary values and the
                                        // inflow values below are written unrounded.
                                        pRowBuffer["AvgDepth"] = pItem.GetSummaryValue(0);
                                        pRowBuffer["MaxDepth"] = pItem.GetSummaryValue(1);
                                        pRowBuffer["MaxHead"] = pItem.GetSummaryValue(2);
                                        // Slot 3 is skipped here, as for junctions. Slot 4 feeds
                                        // MaxLatInflow and slot 5 feeds MaxTotalInflow.
                                        pRowBuffer["MaxLatInflow"] = pItem.GetSummaryValue(4);
                                        pRowBuffer["MaxTotalInflow"] = pItem.GetSummaryValue(5);
                                        pFieldIndex = pRowBuffer.FindField("MaxFlooding");
                                        // MaxFlooding is the only outfall summary that is rounded.
                                        // With nNodeDecimal = 2, it stores 1.23 for 1.2345, while
                                        // MaxDepth keeps 1.2345 as read.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxFlooding"] = Math.Round(pItem.GetSummaryValue(11), nNodeDecimal);
                                        // Field definitions are fetched again for each outfall.
                                        // They serve only the two String-type checks that follow.
                                        var pFields = pRowBuffer.GetFields();
                                        var fldIndex = pRowBuffer.FindField("MaxDepthTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxDepthTime;
                                        fldIndex = pRowBuffer.FindField("MaxInfolowTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxInfolowTime;

                                        // Outfalls fill the inflow fields as junctions do, before
                                        // the Output check, so those fields are present regardless
                                        // of Output.
                                        UpdateInflowFields(pItem.Inflows, pRowBuffer);
                                        // An outfall with Output gets Time and the six time-step
                                        // fields. One without Output keeps their blank defaults
                                        // and is still inserted.
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                // This is the same per-row parse of sTime as for
                                                // junctions, so all outfall rows of a call share one
                                                // Time value.
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            // Only Depth, Head and Volume are cast and rounded
                                            // here, so at this point only these three depend on
                                            // the stored object being a boxed double. The next
                                            // three are handed to the buffer as stored.
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nNodeDecimal);
                                            pRowBuffer["Head"] = Math.Round((double)pItem.Output[0]["Head"], nNodeDecimal);
                                            pRowBuffer["Volume"] = Math.Round((double)pItem.Output[0]["Volume"], nNodeDecimal);
                                            // These three Output values are assigned as boxed
                                            // objects, with no cast or rounding. The field type
                                            // decides how they are stored.
                                            pRowBuffer["LateralInflow"] = pItem.Output[0]["Lateral Inflow"];
                                            pRowBuffer["TotalInflow"] = pItem.Output[0]["Total Inflow"];
                                            pRowBuffer["Flooding"] = pItem.Output[0]["Flooding"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        // Counted after either insert path, so outfalls with and
                                        // without Output both add to the total.
                                        nTotal++;
                                    }
                                }
                                break;
                            // Dividers repeat the outfall logic with DepthMax added. Their
                            // selection filter is fetched with the Divider enum value, so it is
                            // looked up separately from the outfall one.
                            case SewerAssetType.Divider:
                                List<Divider> pDividerList = pModelInfo.Dividers;
                                bool bHasDividers = pDividerList != null && pDividerList.Count > 0;
                                if (bApplySelection & bHasDividers)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pDividerList = pDividerList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasDividers = pDividerList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasDividers = false;
                                    }
                                }
                                if (bHasDividers)
                                {
                                    foreach (var pItem in pDividerList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        pRowBuffer["Elevation"] = Math.Round(pItem.Elevation, nNodeDecimal);
                                        // Dividers mirror outfalls, plus DepthMax. Their summary
                                        // values are likewise written unrounded.
                                        pRowBuffer["DepthMax"] = Math.Round(pItem.DepthMax, nNodeDecimal);
                                        var pFieldIndex = pRowBuffer.FindField("X");
                                        if (pFieldIndex >= 0) pRowBuffer["X"] = pItem.X;
                                        pFieldIndex = pRowBuffer.FindField("Y");
                                        if (pFieldIndex >= 0) pRowBuffer["Y"] = pItem.Y;
                                        // Divider summaries are read from the same slots as
                                        // outfall ones: 0, 1, 2, 4 and 5, plus slot 11 for the
                                        // optional MaxFlooding.
                                        pRowBuffer["AvgDepth"] = pItem.GetSummaryValue(0);
                                        pRowBuffer["MaxDepth"] = pItem.GetSummaryValue(1);
                                        pRowBuffer["MaxHead"] = pItem.GetSummaryValue(2);
                                        pRowBuffer["MaxLatInflow"] = pItem.GetSummaryValue(4);
                                        pRowBuffer["MaxTotalInflow"] = pItem.GetSummaryValue(5);
                                        pFieldIndex = pRowBuffer.FindField("MaxFlooding");
                                        // As for outfalls, MaxFlooding is rounded while the other
                                        // divider summaries are not.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxFlooding"] = Math.Round(pItem.GetSummaryValue(11), nNodeDecimal);
                                        var pFields = pRowBuffer.GetFields();
                                        var fldIndex = pRowBuffer.FindField("MaxDepthTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxDepthTime;
                                        fldIndex = pRowBuffer.FindField("MaxInfolowTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxInfolowTime;


                                        // Junctions, outfalls, dividers and storages all pass
                                        // their inflows through UpdateInflowFields. Rain gauges
                                        // are the only node kind that do not.
                                        UpdateInflowFields(pItem.Inflows, pRowBuffer);
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            // Divider time-step values match the outfall handling:
                                            // Depth, Head and Volume are unboxed and rounded, and
                                            // the three inflow-related values follow unrounded.
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nNodeDecimal);
                                            pRowBuffer["Head"] = Math.Round((double)pItem.Output[0]["Head"], nNodeDecimal);
                                            pRowBuffer["Volume"] = Math.Round((double)pItem.Output[0]["Volume"], nNodeDecimal);
                                            // Written unrounded, as for outfalls.
                                            pRowBuffer["LateralInflow"] = pItem.Output[0]["Lateral Inflow"];
                                            pRowBuffer["TotalInflow"] = pItem.Output[0]["Total Inflow"];
                                            pRowBuffer["Flooding"] = pItem.Output[0]["Flooding"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;
                            // Storages are handled like dividers, plus the two HGL flags. Unlike
                            // junctions, they write no RimElv, DepthInit, DepthSur, PondedArea,
                            // Freeboard or MinFreeboard.
                            case SewerAssetType.Storage:
                                List<Storage> pStorageList = pModelInfo.Storages;
                                bool bHasStorages = pStorageList != null && pStorageList.Count > 0;
                                if (bApplySelection & bHasStorages)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pStorageList = pStorageList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasStorages = pStorageList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasStorages = false;
                                    }
                                }
                                if (bHasStorages)
                                {

                                    foreach (var pItem in pStorageList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        pRowBuffer["Elevation"] = Math.Round(pItem.Elevation, nNodeDecimal);
                                        // Storages follow the divider pattern and also carry the
                                        // MaxExceedHGL and ExceedHGL flags.
                                        pRowBuffer["DepthMax"] = Math.Round(pItem.DepthMax, nNodeDecimal);
                                        var pFieldIndex = pRowBuffer.FindField("X");
                                        if (pFieldIndex >= 0) pRowBuffer["X"] = pItem.X;
                                        pFieldIndex = pRowBuffer.FindField("Y");
                                        if (pFieldIndex >= 0) pRowBuffer["Y"] = pItem.Y;
                                        // Storage summaries reuse the divider slots and are
                                        // written unrounded, apart from MaxFlooding.
                                        pRowBuffer["AvgDepth"] = pItem.GetSummaryValue(0);
                                        pRowBuffer["MaxDepth"] = pItem.GetSummaryValue(1);
                                        pRowBuffer["MaxHead"] = pItem.GetSummaryValue(2);
                                        pRowBuffer["MaxLatInflow"] = pItem.GetSummaryValue(4);
                                        pRowBuffer["MaxTotalInflow"] = pItem.GetSummaryValue(5);
                                        pFieldIndex = pRowBuffer.FindField("MaxFlooding");
                                        if (pFieldIndex >= 0) pRowBuffer["MaxFlooding"] = Math.Round(pItem.GetSummaryValue(11), nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxExceedHGL");
                                        // Only the exact text "True" counts as exceeded.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxExceedHGL"] = pItem.MaxExceedHGL == "True" ? 1 : 0;
                                        var pFields = pRowBuffer.GetFields();
                                        var fldIndex = pRowBuffer.FindField("MaxDepthTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxDepthTime;
                                        fldIndex = pRowBuffer.FindField("MaxInfolowTime");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String)
                                            pRowBuffer[fldIndex] = pItem.MaxInfolowTime;


                                        UpdateInflowFields(pItem.Inflows, pRowBuffer);
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nNodeDecimal);
                                            pRowBuffer["Head"] = Math.Round((double)pItem.Output[0]["Head"], nNodeDecimal);
                                            pRowBuffer["Volume"] = Math.Round((double)pItem.Output[0]["Volume"], nNodeDecimal);
                                            pRowBuffer["LateralInflow"] = pItem.Output[0]["Lateral Inflow"];
                                            pRowBuffer["TotalInflow"] = pItem.Output[0]["Total Inflow"];
                                            pRowBuffer["Flooding"] = pItem.Output[0]["Flooding"];
                                            pFieldIndex = pRowBuffer.FindField("ExceedHGL");
                                            // ExceedHGL is only refreshed when Output exists.
                                            // Otherwise it holds its default value.
                                            if (pFieldIndex >= 0) pRowBuffer["ExceedHGL"] = pItem.ExceedHGL == "True" ? 1 : 0;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;
                            // Pumps are the first link kind. A pump row holds a polyline, the end
                            // node IDs, two switch levels, two summaries and at most three
                            // time-step values. No Depth or Capacity is written for pumps.
                            case SewerAssetType.Pump:
                                List<Pump> pPumpList = pModelInfo.Pumps;
                                bool bHasPumps = pPumpList != null && pPumpList.Count > 0;
                                if (bApplySelection & bHasPumps)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pPumpList = pPumpList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasPumps = pPumpList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasPumps = false;
                                    }
                                }
                                if (bHasPumps)
                                {

                                    foreach (var pItem in pPumpList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        // The helper receives the vertex list by ref and may
                                        // replace it. Writing it back into pItem.Points means the
                                        // model object keeps the node-extended list after this
                                        // call.
                                        List<Vertix> pPoints = pItem.Points;
                                        // This call is reached only after both skip checks, so the
                                        // vertex lists of skipped pumps are never passed to it. No
                                        // node dictionary is passed here. The conduit case, by
                                        // contrast, builds one once and hands it over.
                                        InsertNodePoints(pItem.FromNodeId, pItem.ToNodeId, ref pPoints, pModelInfo);
                                        pItem.Points = pPoints;
                                        // The polyline is built from the item's updated points, so
                                        // the end nodes added above are part of the shape.
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pItem.Points));
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        // The end node IDs are stored only when the schema has
                                        // these fields, although they were already used above to
                                        // extend the shape.
                                        var pFieldIndex = pRowBuffer.FindField("FromNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["FromNodeId"] = pItem.FromNodeId;
                                        pFieldIndex = pRowBuffer.FindField("ToNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["ToNodeId"] = pItem.ToNodeId;
                                        pFieldIndex = pRowBuffer.FindField("Startup");
                                        // Pump switch levels are rounded with the node decimal
                                        // count, not the link one.
                                        if (pFieldIndex >= 0) pRowBuffer["Startup"] = Math.Round(pItem.Startup, nNodeDecimal);
                                        pFieldIndex = pRowBuffer.FindField("Shutoff");
                                        if (pFieldIndex >= 0) pRowBuffer["Shutoff"] = Math.Round(pItem.Shutoff, nNodeDecimal);
                                        // Pump summary values are written unrounded.
                                        pRowBuffer["MaxFlow"] = pItem.GetSummaryValue(0);
                                        // Slot 2 feeds MaxVelocity. Slot 1 is not read for pumps.
                                        pRowBuffer["MaxVelocity"] = pItem.GetSummaryValue(2);
                                        // Pump time-step values use nLinkDecimal, while the switch
                                        // levels above use nNodeDecimal, so one pump row can carry
                                        // two precisions.
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            pRowBuffer["Flow"] = Math.Round((double)pItem.Output[0]["Flow"], nLinkDecimal);
                                            pRowBuffer["Velocity"] = Math.Round((double)pItem.Output[0]["Velocity"], nLinkDecimal);
                                            // Volume is written as the boxed Output value, without
                                            // rounding.
                                            pRowBuffer["Volume"] = pItem.Output[0]["Volume"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;
                            // Orifices write three summaries, from slots 0, 2 and 4, and five
                            // time-step values, including Depth and Capacity. Beyond the end
                            // nodes, they have no design attributes.
                            case SewerAssetType.Orifice:
                                List<Orifice> pOrificeList = pModelInfo.Orifices;
                                bool bHasOrifices = pOrificeList != null && pOrificeList.Count > 0;
                                if (bApplySelection & bHasOrifices)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pOrificeList = pOrificeList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasOrifices = pOrificeList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasOrifices = false;
                                    }
                                }
                                if (bHasOrifices)
                                {

                                    foreach (var pItem in pOrificeList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        // This is the same vertex extension and write-back as for
                                        // pumps, so each orifice item keeps the extended list once
                                        // the call returns.
                                        List<Vertix> pPoints = pItem.Points;
                                        InsertNodePoints(pItem.FromNodeId, pItem.ToNodeId, ref pPoints, pModelInfo);
                                        pItem.Points = pPoints;
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pItem.Points));
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        var pFieldIndex = pRowBuffer.FindField("FromNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["FromNodeId"] = pItem.FromNodeId;
                                        pFieldIndex = pRowBuffer.FindField("ToNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["ToNodeId"] = pItem.ToNodeId;
                                        // Orifice summary values are written unrounded. Weirs, by
                                        // contrast, round the same slots with nLinkDecimal.
                                        pRowBuffer["MaxFlow"] = pItem.GetSummaryValue(0);
                                        pRowBuffer["MaxVelocity"] = pItem.GetSummaryValue(2);
                                        // Slot 4 feeds MaxDepth. Orifices always write this field,
                                        // while the conduit case writes MaxDepth only when the
                                        // field exists.
                                        pRowBuffer["MaxDepth"] = pItem.GetSummaryValue(4);
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            // Flow, Depth and Velocity are unboxed and rounded
                                            // with nLinkDecimal. Volume and Capacity are passed
                                            // through as stored.
                                            pRowBuffer["Flow"] = Math.Round((double)pItem.Output[0]["Flow"], nLinkDecimal);
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nLinkDecimal);
                                            pRowBuffer["Velocity"] = Math.Round((double)pItem.Output[0]["Velocity"], nLinkDecimal);
                                            pRowBuffer["Volume"] = pItem.Output[0]["Volume"];
                                            // Capacity is written as the boxed value, without a
                                            // cast.
                                            pRowBuffer["Capacity"] = pItem.Output[0]["Capacity"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;
                            // Weirs match orifices field for field. The only difference is that
                            // their three summaries are rounded.
                            case SewerAssetType.Weir:
                                List<Weir> pWeirList = pModelInfo.Weirs;
                                bool bHasWeirs = pWeirList != null && pWeirList.Count > 0;
                                if (bApplySelection & bHasWeirs)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pWeirList = pWeirList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasWeirs = pWeirList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasWeirs = false;
                                    }
                                }
                                if (bHasWeirs)
                                {

                                    foreach (var pItem in pWeirList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        List<Vertix> pPoints = pItem.Points;
                                        InsertNodePoints(pItem.FromNodeId, pItem.ToNodeId, ref pPoints, pModelInfo);
                                        pItem.Points = pPoints;
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pItem.Points));
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        var pFieldIndex = pRowBuffer.FindField("FromNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["FromNodeId"] = pItem.FromNodeId;
                                        pFieldIndex = pRowBuffer.FindField("ToNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["ToNodeId"] = pItem.ToNodeId;
                                        // Summary slots 0, 2 and 4 map to MaxFlow, MaxVelocity and
                                        // MaxDepth for weirs, rounded to nLinkDecimal.
                                        pRowBuffer["MaxFlow"] = Math.Round(pItem.GetSummaryValue(0), nLinkDecimal);
                                        pRowBuffer["MaxVelocity"] = Math.Round(pItem.GetSummaryValue(2), nLinkDecimal);
                                        pRowBuffer["MaxDepth"] = Math.Round(pItem.GetSummaryValue(4), nLinkDecimal);
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            pRowBuffer["Flow"] = Math.Round((double)pItem.Output[0]["Flow"], nLinkDecimal);
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nLinkDecimal);
                                            pRowBuffer["Velocity"] = Math.Round((double)pItem.Output[0]["Velocity"], nLinkDecimal);
                                            pRowBuffer["Volume"] = pItem.Output[0]["Volume"];
                                            pRowBuffer["Capacity"] = pItem.Output[0]["Capacity"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;
                            // Outlets share the orifice and weir time-step fields but have no
                            // summary block at all.
                            case SewerAssetType.Outlet:
                                List<Outlet> pOutletList = pModelInfo.Outlets;
                                bool bHasOutlets = pOutletList != null && pOutletList.Count > 0;
                                if (bApplySelection & bHasOutlets)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pOutletList = pOutletList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasOutlets = pOutletList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasOutlets = false;
                                    }
                                }
                                if (bHasOutlets)
                                {
                                    foreach (var pItem in pOutletList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        List<Vertix> pPoints = pItem.Points;
                                        InsertNodePoints(pItem.FromNodeId, pItem.ToNodeId, ref pPoints, pModelInfo);
                                        pItem.Points = pPoints;
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pItem.Points));
                                        // Outlets write no summary fields. Apart from geometry,
                                        // IDs and the time step, every other field holds its
                                        // default value.
                                        var pFieldIndex = pRowBuffer.FindField("FromNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["FromNodeId"] = pItem.FromNodeId;
                                        pFieldIndex = pRowBuffer.FindField("ToNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["ToNodeId"] = pItem.ToNodeId;
                                        // AssetID is set after the end nodes here. Each assignment
                                        // targets its own field, so the order within the row does
                                        // not change the result.
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            // Outlet time-step fields are handled exactly like
                                            // weir ones: three unboxed and rounded, then Volume
                                            // and Capacity as stored.
                                            pRowBuffer["Flow"] = Math.Round((double)pItem.Output[0]["Flow"], nLinkDecimal);
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nLinkDecimal);
                                            pRowBuffer["Velocity"] = Math.Round((double)pItem.Output[0]["Velocity"], nLinkDecimal);
                                            pRowBuffer["Volume"] = pItem.Output[0]["Volume"];
                                            pRowBuffer["Capacity"] = pItem.Output[0]["Capacity"];
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        nTotal++;
                                    }
                                }
                                break;

                            // Conduits write the largest field set: design values, a wide summary
                            // block and a text shape type. When Output exists, they also write
                            // time-step, peak and design-capacity values.
                            case SewerAssetType.Conduit:
                                List<Conduit> pConduitList = pModelInfo.Conduits;
                                bool bHasConduits = pConduitList != null && pConduitList.Count > 0;
                                if (bApplySelection & bHasConduits)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pConduitList = pConduitList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasConduits = pConduitList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasConduits = false;
                                    }
                                }

                                if (bHasConduits)
                                {
                                    // The node lookup is built once for all conduits and passed to
                                    // InsertNodePoints, instead of being rebuilt for each conduit.
                                    // The false argument is passed through unchanged.
                                    var pNodeDict = pModelInfo.GetNodeDictionary(false);
                                    // The flag stays false when ShapeType is missing or is not a
                                    // String field. That turns off the ShapeType write for every
                                    // conduit in the loop.
                                    bool bStrShapeType = false;
                                    // The field type is checked once before the loop. ShapeType is
                                    // only written as text into a String field, and a missing or
                                    // non-string field is never assigned.
                                    int nShapeFld = pRowBuffer.FindField("ShapeType");
                                    if (nShapeFld >= 0) 
                                    {
                                        // The lookup uses the same index numbering as FindField,
                                        // as in the per-item type checks elsewhere. It is done
                                        // once, since the schema does not change during the loop.
                                        bStrShapeType = (pRowBuffer.GetFields()[nShapeFld].FieldType == ArcGIS.Core.Data.FieldType.String);
                                    }

                                    foreach (var pItem in pConduitList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        List<Vertix> pPoints = pItem.Points;
                                        // Conduits skipped above never reach this call, so their
                                        // vertex lists are left as they were. Every conduit that
                                        // does reach it has its extended list written back on the
                                        // next line.
                                        InsertNodePoints(pItem.FromNodeId, pItem.ToNodeId, ref pPoints, pModelInfo, pNodeDict);
                                        pItem.Points = pPoints;
                                        pRowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pItem.Points));
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        var pFieldIndex = pRowBuffer.FindField("FromNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["FromNodeId"] = pItem.FromNodeId;
                                        pFieldIndex = pRowBuffer.FindField("ToNodeId");
                                        if (pFieldIndex >= 0) pRowBuffer["ToNodeId"] = pItem.ToNodeId;
                                        if (bStrShapeType)
                                        {
                                            // The shape type's ToString text is stored, not its
                                            // numeric value.
                                            pRowBuffer["ShapeType"] = pItem.ShapeType.ToString();
                                        }

                                        // Length, both offsets and DepthMax use nLinkDecimal. With
                                        // nLinkDecimal = 1, a length of 12.25 is stored as 12.2,
                                        // because the tie rounds to the even digit.
                                        pRowBuffer["Length"] = Math.Round(pItem.Length, nLinkDecimal);
                                        // Roughness uses a fixed 6 decimals, not nLinkDecimal. For
                                        // example, 0.0131234567 is stored as 0.013123.
                                        pRowBuffer["Roughness"] = Math.Round(pItem.Roughness, 6);
                                        pRowBuffer["InletOffset"] = Math.Round(pItem.InletOffset, nLinkDecimal);
                                        pRowBuffer["OutletOffset"] = Math.Round(pItem.OutletOffset, nLinkDecimal);
                                        pRowBuffer["DepthMax"] = Math.Round(pItem.DepthMax, nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("Slope");
                                        // Slope comes from summary slot 7 and is written
                                        // unrounded.
                                        if (pFieldIndex >= 0) pRowBuffer["Slope"] = pItem.GetSummaryValue(7);

                                        // Slots 0, 2 and 3 feed MaxFlow, MaxVelocity and
                                        // MaxCapacity, all required and rounded to nLinkDecimal.
                                        // The optional fields below read slots 10, 11, 6, 4, 5 and
                                        // 8, and Slope above reads slot 7, so slots 1 and 9 are
                                        // never read for conduits.
                                        pRowBuffer["MaxFlow"] = Math.Round(pItem.GetSummaryValue(0), nLinkDecimal);
                                        pRowBuffer["MaxVelocity"] = Math.Round(pItem.GetSummaryValue(2), nLinkDecimal);
                                        pRowBuffer["MaxCapacity"] = Math.Round(pItem.GetSummaryValue(3), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("AvgFlow");
                                        if (pFieldIndex >= 0) pRowBuffer["AvgFlow"] = Math.Round(pItem.GetSummaryValue(10), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("AvgDD");
                                        if (pFieldIndex >= 0) pRowBuffer["AvgDD"] = Math.Round(pItem.GetSummaryValue(11), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("RemainCapacity");
                                        if (pFieldIndex >= 0) pRowBuffer["RemainCapacity"] = Math.Round(pItem.GetSummaryValue(6), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxDepth");
                                        // MaxDepth is rounded to a fixed 3 decimals regardless of
                                        // nLinkDecimal. For example, 1.23456 becomes 1.235.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxDepth"] = Math.Round(pItem.GetSummaryValue(4), 3);
                                        pFieldIndex = pRowBuffer.FindField("MaxDD");
                                        if (pFieldIndex >= 0) pRowBuffer["MaxDD"] = Math.Round(pItem.GetSummaryValue(5), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("ProposedSize");
                                        if (pFieldIndex >= 0) pRowBuffer["ProposedSize"] = Math.Round(pItem.GetSummaryValue(8), nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxQQ");
                                        // MaxQQ is an item property rather than a summary slot,
                                        // but it is rounded the same way as the slot values around
                                        // it.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxQQ"] = Math.Round(pItem.MaxQQ, nLinkDecimal);
                                        pFieldIndex = pRowBuffer.FindField("MaxExceedDD");
                                        // Written as returned, without rounding.
                                        if (pFieldIndex >= 0) pRowBuffer["MaxExceedDD"] = pItem.GetMaxExceedDD();
                                        // Field definitions are fetched for each conduit, but only
                                        // the MaxFlowTime type check below uses them.
                                        var pFields = pRowBuffer.GetFields();
                                        var fldIndex = pRowBuffer.FindField("MaxFlowTime");
                                        // MaxFlowTime is written only into a String field.
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String) 
                                            pRowBuffer[fldIndex] = pItem.MaxFlowTime;
                                        // A conduit without Output still gets its design and
                                        // summary values. Time, the flow values and all the peak
                                        // and design-capacity fields keep their blank defaults.
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            pRowBuffer["Flow"] = Math.Round((double)pItem.Output[0]["Flow"], nLinkDecimal);
                                            pRowBuffer["Depth"] = Math.Round((double)pItem.Output[0]["Depth"], nLinkDecimal);
                                            pRowBuffer["Velocity"] = Math.Round((double)pItem.Output[0]["Velocity"], nLinkDecimal);
                                            pRowBuffer["Volume"] = pItem.Output[0]["Volume"];
                                            pRowBuffer["Capacity"] = pItem.Output[0]["Capacity"];
                                            pFieldIndex = pRowBuffer.FindField("qQ");
                                            // These peak and design values come straight from item
                                            // properties, without rounding, and only when the time
                                            // step exists and the field is present.
                                            if (pFieldIndex >= 0) pRowBuffer["qQ"] = pItem.qQ;
                                            pFieldIndex = pRowBuffer.FindField("ExceedDD");
                                            // GetExceedDD is called only for conduits that have
                                            // Output. GetMaxExceedDD above is called for every
                                            // conduit whose schema has that field.
                                            if (pFieldIndex >= 0) pRowBuffer["ExceedDD"] = pItem.GetExceedDD();
                                            pFieldIndex = pRowBuffer.FindField("PeakFlow");
                                            if (pFieldIndex >= 0) pRowBuffer["PeakFlow"] = pItem.PFlow;
                                            pFieldIndex = pRowBuffer.FindField("PeakDepth");
                                            if (pFieldIndex >= 0) pRowBuffer["PeakDepth"] = pItem.PDepth;
                                            pFieldIndex = pRowBuffer.FindField("PeakDD");
                                            if (pFieldIndex >= 0) pRowBuffer["PeakDD"] = pItem.Pdd;
                                            pFieldIndex = pRowBuffer.FindField("DesignCapacity");
                                            if (pFieldIndex >= 0) pRowBuffer["DesignCapacity"] = pItem.DCap;
                                            pFieldIndex = pRowBuffer.FindField("RemainDesignCapacity");
                                            if (pFieldIndex >= 0) pRowBuffer["RemainDesignCapacity"] = pItem.RDCap;
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                       
                                        nTotal++;
                                    }
                                }

                                break;

                            // Subcatchments produce polygon rows with design parameters, four run
                            // totals, raingage and snow pack references and eight time-step
                            // values. Unlike the node kinds, they do not pass through
                            // UpdateInflowFields.
                            case SewerAssetType.Subcatchment:
                                List<Subcatchment> pSubcatchmentList = pModelInfo.Subcatchments;
                                bool bHasSubcatchments = pSubcatchmentList != null && pSubcatchmentList.Count > 0;
                                if (bApplySelection & bHasSubcatchments)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pSubcatchmentList = pSubcatchmentList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasSubcatchments = pSubcatchmentList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasSubcatchments = false;
                                    }
                                }

                                if (bHasSubcatchments)
                                {

                                    foreach (var pItem in pSubcatchmentList)
                                    {
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);
                                        if (pItem.Active == false)
                                            continue;

                                        if (pAssetIDSet != null && !pAssetIDSet.Contains(pItem.AssetId))
                                        {
                                            continue;
                                        }
                                        // The polygon is built from the stored vertex list as is.
                                        // No node points are added.
                                        pRowBuffer["Shape"] = PolygonBuilderEx.CreatePolygon(GetMapPoints(pItem.Points));
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        // All subcatchment numbers, design and time-step alike,
                                        // use nSubcatchDecimal. The summary totals below are the
                                        // exception and are written unrounded.
                                        pRowBuffer["Area"] = Math.Round(pItem.Area, nSubcatchDecimal);
                                        pRowBuffer["Imperv"] = Math.Round(pItem.Imperv, nSubcatchDecimal);
                                        pRowBuffer["Width"] = Math.Round(pItem.Width, nSubcatchDecimal);
                                        pRowBuffer["Slope"] = Math.Round(pItem.Slope, nSubcatchDecimal);
                                        pRowBuffer["CurbLength"] = Math.Round(pItem.CurbLength, nSubcatchDecimal);
                                        pRowBuffer["Nimp"] = Math.Round(pItem.Nimp, nSubcatchDecimal);
                                        pRowBuffer["Nperv"] = Math.Round(pItem.Nperv, nSubcatchDecimal);
                                        pRowBuffer["DstorePerv"] = Math.Round(pItem.DstorePerv, nSubcatchDecimal);
                                        pRowBuffer["PercentZero"] = Math.Round(pItem.PercentZero, nSubcatchDecimal);
                                        pRowBuffer["PercentRouted"] = Math.Round(pItem.PercentRouted, nSubcatchDecimal);
                                        // Slot 3 feeds MaxRunoff, and slots 0, 1 and 2 feed the
                                        // three totals. They are assigned out of slot order, but
                                        // each field reads its own named slot.
                                        pRowBuffer["MaxRunoff"] = pItem.GetSummaryValue(3);
                                        pRowBuffer["TotalRainfall"] = pItem.GetSummaryValue(0);
                                        pRowBuffer["TotalEvap"] = pItem.GetSummaryValue(1);
                                        pRowBuffer["TotalInfil"] = pItem.GetSummaryValue(2);

                                        var pFields = pRowBuffer.GetFields();
                                        var fldIndex = pRowBuffer.FindField("Raingage");
                                        // Raingage and SnowPack are text references, written only
                                        // into String fields.
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String) 
                                            pRowBuffer[fldIndex] = pItem.Raingage;
                                        fldIndex = pRowBuffer.FindField("SnowPack");
                                        if (fldIndex >= 0 && pFields[fldIndex].FieldType == ArcGIS.Core.Data.FieldType.String) 
                                            pRowBuffer[fldIndex] = pItem.SnowPack;
                                        // With no Output, Time and the eight time-step fields keep
                                        // their blank defaults, while the design values, totals
                                        // and references are still written.
                                        if (pItem.Output != null && pItem.Output.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(sTime))
                                            {
                                                pRowBuffer["Time"] = StringHandling.ToDateTime(sTime);
                                            }
                                            pRowBuffer["Rainfall"] = Math.Round((double)pItem.Output[0]["Rainfall"], nSubcatchDecimal);
                                            // Output keys differ from the field names, for example
                                            // "Snow Depth" becomes SnowDepth and "GW Elv" becomes
                                            // GroundWaterElv.
                                            pRowBuffer["SnowDepth"] = Math.Round((double)pItem.Output[0]["Snow Depth"], nSubcatchDecimal);
                                            pRowBuffer["Evaporation"] = Math.Round((double)pItem.Output[0]["Evaporation"], nSubcatchDecimal);
                                            // Here the Output key is "Infiltration" while the
                                            // field is named Infil, another case where the two
                                            // names differ.
                                            pRowBuffer["Infil"] = Math.Round((double)pItem.Output[0]["Infiltration"], nSubcatchDecimal);
                                            pRowBuffer["Runoff"] = Math.Round((double)pItem.Output[0]["Runoff"], nSubcatchDecimal);
                                            pRowBuffer["GroundWaterFlow"] = Math.Round((double)pItem.Output[0]["GW Flow"], nSubcatchDecimal);
                                            pRowBuffer["GroundWaterElv"] = Math.Round((double)pItem.Output[0]["GW Elv"], nSubcatchDecimal);
                                            pRowBuffer["SoilMoisture"] = Math.Round((double)pItem.Output[0]["Soil Moisture"], nSubcatchDecimal);
                                            pInsertCursor.Insert(pRowBuffer);
                                        }
                                        else
                                        {
                                            pInsertCursor.Insert(pRowBuffer);
                                        }

                                        nTotal++;
                                    }
                                }


                                break;
                            // Rain gauges write only a point, the ID and SnowCatchFactor. They
                            // have no Output, inflow or summary handling.
                            case SewerAssetType.Raingage:
                                List<Raingage> pRaingageList = pModelInfo.Raingages;
                                bool bHasRaingages = pRaingageList != null && pRaingageList.Count > 0;
                                // The selection filter still applies to rain gauges. With
                                // bApplySelection true and nothing selected, no gauge row is
                                // written, even though pAssetIDSet is ignored for gauges.
                                if (bApplySelection & bHasRaingages)
                                {
                                    List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)nAssetType);
                                    if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                    {
                                        pRaingageList = pRaingageList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                        bHasRaingages = pRaingageList.Count > 0;
                                    }
                                    else
                                    {
                                        bHasRaingages = false;
                                    }
                                }
                                if (bHasRaingages)
                                {
                                    // Rain gauges skip both the Active check and the pAssetIDSet
                                    // filter. Every gauge left after the selection join gets a
                                    // row.
                                    foreach (var pItem in pRaingageList)
                                    {
                                        // Reset still runs first. Since each gauge writes only
                                        // three fields, every other editable field of the row
                                        // holds the blank default.
                                        ResetRowBuffer(pRowBuffer, pBlankBuffer);

                                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                        pRowBuffer["AssetID"] = pItem.AssetId;
                                        // The snow catch factor is rounded with the node decimal
                                        // count.
                                        pRowBuffer["SnowCatchFactor"] = Math.Round(pItem.SnowCatchFactor, nNodeDecimal);
                                        // Every gauge is inserted directly, with no branch on
                                        // Output, so each gauge left after the join adds exactly
                                        // one row.
                                        pInsertCursor.Insert(pRowBuffer);
                                        nTotal++;
                                    }
                                }
                                break;
                            // Any other asset kind writes nothing. The count stays 0, and the
                            // method still returns true.
                            default:
                                break;
                        }
                        // Flush commits the buffered inserts. If an exception happens earlier,
                        // this line is skipped, and rows still buffered may not reach the table.
                        pInsertCursor.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, not rethrown. The caller cannot tell a failure
                // apart from success by the return value.
                ServiceModule.ShowMsg(ex.Message);
            }
            // The count is shown even after an error, and then reflects only the rows inserted
            // before it.
            if (bShowMessage)
                ServiceModule.ShowMsg($"{nAssetType} digital twin features created: {nTotal}");

            return true;
        }

        /// <summary>
        /// Copies the blank buffer over the working buffer field by field, by position. Both
        /// buffers are created from the same feature class, so index i names the same field in
        /// each. Buffers from two different classes could not be paired this way.
        /// </summary>
        private static void ResetRowBuffer(RowBuffer pRowBuffer, RowBuffer pBlankBuffer)
        {
            // The field list is taken from the blank buffer. It has the same count and order as
            // the working buffer, because both come from CreateRowBuffer on one feature class.
            var pFields = pBlankBuffer.GetFields();
            // For example, suppose field 5 is Depth and the previous asset wrote 2.5 there. This
            // loop copies the blank value at index 5 back, so a following asset without Output
            // does not inherit 2.5.
            for (int i = 0; i < pFields.Count; i++)
            {
                // Read-only fields, such as the object ID, are not copied. Geometry is skipped
                // too, so the previous asset's Shape stays in the buffer until the next
                // assignment, which every case makes before it inserts.
                if (pFields[i].IsEditable && pFields[i].FieldType != ArcGIS.Core.Data.FieldType.Geometry)
                    pRowBuffer[i] = pBlankBuffer[i];
            }
        }

    }

}
