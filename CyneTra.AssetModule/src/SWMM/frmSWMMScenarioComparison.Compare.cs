/*
 * Compares the current scenario's SWMM model with a second scenario's model, category by category,
 * and shows the result as child nodes under each category's node in the form's tree. It runs as a
 * BackgroundWorker DoWork handler. It loads the compare scenario's info and model into fields,
 * then walks the SewerAlternativeType values from Junction to Run, reporting progress through the
 * shared frmCreateProgressStatus instance and checking for cancellation between categories. When
 * two scenarios share a non-empty alternative name for a category, the items are counted as
 * identical from the current model alone; otherwise items are paired by AssetId to give matched,
 * missing and new counts. m_pCurrentScenarioInfo and m_pCurrentModelInfo must already be set, and
 * all tree and title changes are passed to the UI thread through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Summary description for frmSWMMScenarioComparison.
    /// </summary>
    public partial class frmSWMMScenarioComparison : Form
    {
        #region Work during compare
        /// <summary>
        /// Runs on a BackgroundWorker thread, fills one tree node per category with identical,
        /// matched, missing and new counts, and touches UI elements only inside Dispatcher.Invoke
        /// calls.
        /// </summary>
        private void DoWorkCompare(object sender, DoWorkEventArgs e)
        {
            //update information for compare scenario
            m_pCompareScenarioInfo = AssetService.GetInstance().GetScenarioInfo(m_sCompareScenario);
            // An unknown compare scenario ends the work quietly: the tree keeps its old children,
            // the title is not changed and e.Cancel stays false.
            if (m_pCompareScenarioInfo == null)
                return;

            // Needs the scenario info loaded just above; a null model ends the work without
            // marking it cancelled.
            m_pCompareModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(m_sCompareScenario);
            // The scenario info field has already been replaced at this point. An early return
            // here leaves m_pCompareScenarioInfo pointing at the new scenario while
            // m_pCompareModelInfo is null.
            if (m_pCompareModelInfo == null)
                return;

            // Null when the method is called directly instead of from a BackgroundWorker; every
            // use below is then skipped, so there are no cancel checks and no progress reports.
            BackgroundWorker pWorker = sender as BackgroundWorker;

            // This is the divisor for progress only, not the loop bound. The loop runs from
            // Junction to Run in enum order, so percentages follow the enum values.
            int nTotal = 26;

            // Sets the progress dialog's total and message before the first category, so the first
            // report already has a total to show.
            frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nTotal;
            // Both values go to the single frmCreateProgressStatus instance, which the loop reads
            // again for HighestPercentageReached. This method never resets that value itself.
            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Comparing data ...";

            // The loop steps through underlying integer values with ++, so each value from
            // Junction up to and including Run is visited once, in order. A value without a name
            // in the enum would turn into digits through ToString and be looked up in the tree
            // under that text.
            for (SewerAlternativeType eAltType = SewerAlternativeType.Junction; eAltType <= SewerAlternativeType.Run; eAltType++)
            {
                // The cancel check comes before the progress report, so a cancelled run never
                // reports the percentage of the category it stops at.
                if (pWorker != null)
                {
                    // Cancellation is checked only between categories. A category that has started
                    // always finishes and its tree node is updated first.
                    if(pWorker.CancellationPending)
                    {
                        // Setting e.Cancel before returning makes RunWorkerCompleted see
                        // Cancelled; the title update at the end is skipped.
                        e.Cancel = true;
                        // Categories not yet reached keep whatever child nodes they had before.
                        // After a cancel, the tree can therefore mix fresh counts for earlier
                        // categories with older ones for later categories.
                        return;
                    }
                }

                // The multiplication comes before the integer division so small values do not drop
                // to zero. With a total of 26, enum value 0 gives 100 * 1 / 26 = 3, and enum value
                // 12 gives 100 * 13 / 26 = 50.
                int nPercentage = 100 * ((int)eAltType + 1) / nTotal;
                // Progress is reported before the category's lists are read. A value of 50 means
                // the category at enum value 12 is starting, not that it has finished.
                if (pWorker != null)
                {
                    // Progress is reported only when it rises above the highest value so far.
                    // Repeated or lower values never reach ReportProgress, even if the same dialog
                    // was used before.
                    if (nPercentage > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                    {
                        // The high-water mark is stored on the shared dialog before reporting, so
                        // a later category that computes the same percentage is not reported a
                        // second time.
                        frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = nPercentage;
                        // ReportProgress posts to the ProgressChanged handler without waiting for
                        // it. It throws InvalidOperationException when the worker's
                        // WorkerReportsProgress is false, so the worker must be set up to report
                        // progress.
                        pWorker.ReportProgress(nPercentage);
                    }
                }

                //find node for this type
                TreeNode pNodeAlt = tree.Nodes[eAltType.ToString()];
                // A category with no tree node keyed by its enum name is skipped and shows no
                // counts, but it has already been counted in the progress.
                if (pNodeAlt == null)
                    continue;

                //keep track of status
                int nMatched = 0;
                // The counts are declared inside the loop, so each category starts at zero.
                // Run and Climate have no branch below and keep these zeros.
                int nMissing = 0;
                // Missing counts current-model items whose AssetId has no partner in the compare
                // model; New counts the reverse.
                int nNew = 0;
                // nIdentical is set only on the identical path, and nMatched, nMissing and nNew
                // only on the other path, so at most one of the two groups is nonzero for a
                // category.
                int nIdentical = 0;

                //check if the alterantives are the same
                string sAltFirst = m_pCurrentScenarioInfo.GetAlternativeName((int)eAltType);
                // The enum value is passed as an int, so both scenario infos are asked about the
                // same category position. sAltSecond may be null, because only sAltFirst is tested
                // for emptiness and string equality accepts null.
                string sAltSecond = m_pCompareScenarioInfo.GetAlternativeName((int)eAltType);
                // Only a non-empty current alternative name can be identical. When both names are
                // empty or null, the category is compared item by item.
                bool bIdentical = (!string.IsNullOrEmpty(sAltFirst) && (sAltFirst == sAltSecond));

                //read data and compute difference
                if (eAltType == SewerAlternativeType.Junction)
                {
                    // When the alternatives are identical, only the current model is read. Its
                    // item count is reported as identical, a null list counts as zero, and missing
                    // and new stay zero.
                    if (bIdentical)
                    {
                        // On the identical path the compare model's Junctions list is never read,
                        // so its size has no effect on the count.
                        if (m_pCurrentModelInfo.Junctions != null)
                        {
                            // For example, 40 junctions in the current model give the node text
                            // Identical (40), followed by Missing (0) and New (0).
                            nIdentical = m_pCurrentModelInfo.Junctions.Count;
                        }
                    }
                    else
                    {
                        // A null list is treated as empty, as for Raingages.
                        List<Junction> pInfoA = m_pCurrentModelInfo.Junctions;
                        // pInfoA always comes from the current model and pInfoB from the compare
                        // model. Swapping them would swap the meanings of missing and new.
                        List<Junction> pInfoB = m_pCompareModelInfo.Junctions;
                        if (pInfoA == null) pInfoA = new List<Junction>();
                        if (pInfoB == null) pInfoB = new List<Junction>();

                        // Using InnerJoin
                        List<Junction> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Join yields one result per matching pair, so this is a pair count. If
                        // two current junctions and one compare junction share AssetId 7, they add
                        // 2 to nMatched; two on each side would add 4.
                        nMatched = matched.Count;

                        // The matched list holds the elements taken from pInfoA, so Contains finds
                        // them using the junction type's equality. A junction that matched nothing
                        // counts as missing.
                        List<Junction> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        // An item counts as missing only when its own instance is absent from
                        // matched. When AssetIds are unique on both sides, nMatched plus nMissing
                        // equals the current list's count.
                        nMissing = missing.Count;

                        // Joins again, this time keeping the compare-side elements, so the
                        // new-item test below uses the same instances as pInfoB.
                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // A compare-side junction with no AssetId in the current list counts as
                        // new. For example, current ids {1,2,3} and compare ids {2,3,4} give 2
                        // matched, 1 missing and 1 new.
                        List<Junction> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        // Gives nMissing the same value it received above.
                        nMissing = missing.Count;
                        // When AssetIds are unique, nMatched plus nNew equals the compare list's
                        // count. For current {1,2,3} and compare {2,3,4} that is 2 + 1 = 3.
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Outfall)
                {
                    // bIdentical was computed once for this category from the alternative names,
                    // and this branch reads it the same way as every other category branch.
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Outfalls != null)
                        {
                            // The count comes from List.Count, and a null list skips the
                            // assignment, so both an empty list and a null list end as Identical
                            // (0) on this path.
                            nIdentical = m_pCurrentModelInfo.Outfalls.Count;
                        }
                    }
                    else
                    {
                        // Same three-step count as Junctions: pair by AssetId, current items with
                        // no pair are missing, compare items with no pair are new.
                        List<Outfall> pInfoA = m_pCurrentModelInfo.Outfalls;
                        List<Outfall> pInfoB = m_pCompareModelInfo.Outfalls;

                        // Using InnerJoin
                        List<Outfall> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: current outfall AssetIds {10, 11} and compare {11, 12, 13} give
                        // one pair, so nMatched is 1.
                        nMatched = matched.Count;

                        // Continuing the example, outfall 10 has no pair, so nMissing becomes 1.
                        List<Outfall> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        // This join has the same keys and order as the first, but it returns the
                        // compare-side element of each pair, which in the example is compare
                        // outfall 11.
                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // AsEnumerable only changes the static type; the filter still runs over
                        // pInfoB in list order. In the example, 12 and 13 are unpaired, so nNew is
                        // 2.
                        List<Outfall> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Divider)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Dividers != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Dividers.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to dividers.
                        List<Divider> pInfoA = m_pCurrentModelInfo.Dividers;
                        // Join keeps the order of the outer list, pInfoA, and within each outer
                        // item the order of pInfoB, although only the counts are used here.
                        List<Divider> pInfoB = m_pCompareModelInfo.Dividers;

                        // Using InnerJoin
                        List<Divider> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: current dividers {3} and compare {3} give 1 matched, and below,
                        // 0 missing and 0 new.
                        nMatched = matched.Count;

                        // Contains scans every element of matched for each item of pInfoA, so the
                        // time this step takes grows with the product of the two list sizes.
                        List<Divider> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // If AssetId is a reference type such as string, Join never pairs null
                        // keys. A divider with a null AssetId then counts as missing or new even
                        // when the other side also has one.
                        List<Divider> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Storage)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Storages != null)
                        {
                            // The identical count is the list's full size, including items whose
                            // AssetIds repeat, because no pairing is done on this path.
                            nIdentical = m_pCurrentModelInfo.Storages.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to storages.
                        List<Storage> pInfoA = m_pCurrentModelInfo.Storages;
                        List<Storage> pInfoB = m_pCompareModelInfo.Storages;

                        // Using InnerJoin
                        List<Storage> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: current storages {5, 5} and compare {5} give two pairs, so
                        // Matched shows 2 while the compare side holds only one storage.
                        nMatched = matched.Count;

                        // Both current storages with AssetId 5 are in matched, so neither is
                        // missing and nMissing is 0.
                        List<Storage> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // The second join returns the single compare storage twice, and Contains
                        // finds it, so nNew is 0.
                        List<Storage> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Pump)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Pumps != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Pumps.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to pumps.
                        List<Pump> pInfoA = m_pCurrentModelInfo.Pumps;
                        // The pump lists are taken from the two models in the same roles as the
                        // junction lists: current as pInfoA and compare as pInfoB.
                        List<Pump> pInfoB = m_pCompareModelInfo.Pumps;

                        // Using InnerJoin
                        List<Pump> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: current pumps {1} and an empty compare list give no pairs, so
                        // nMatched is 0.
                        nMatched = matched.Count;

                        // The single current pump 1 then has no partner, so nMissing is 1.
                        List<Pump> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // With an empty compare list pNew is empty, so the node reads Matched (0),
                        // Missing (1), New (0).
                        List<Pump> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Orifice)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Orifices != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Orifices.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to orifices.
                        List<Orifice> pInfoA = m_pCurrentModelInfo.Orifices;
                        List<Orifice> pInfoB = m_pCompareModelInfo.Orifices;

                        // Using InnerJoin
                        List<Orifice> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: an empty current list and compare orifices {8, 9} give 0
                        // matched.
                        nMatched = matched.Count;

                        // With nothing in pInfoA, nothing can be missing, so nMissing is 0.
                        List<Orifice> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // Neither compare orifice has a partner, so nNew is 2.
                        List<Orifice> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Weir)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Weirs != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Weirs.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to weirs.
                        List<Weir> pInfoA = m_pCurrentModelInfo.Weirs;
                        List<Weir> pInfoB = m_pCompareModelInfo.Weirs;

                        // Using InnerJoin
                        List<Weir> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example with equal sets in a different order: current weirs {4, 6} and
                        // compare {6, 4} still give 2 matched, because pairing depends only on the
                        // keys.
                        nMatched = matched.Count;

                        List<Weir> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // Every compare weir is found in the second matched list, so nNew is 0,
                        // and nMissing is 0 as well.
                        List<Weir> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Outlet)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Outlets != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Outlets.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to outlets.
                        List<Outlet> pInfoA = m_pCurrentModelInfo.Outlets;
                        List<Outlet> pInfoB = m_pCompareModelInfo.Outlets;

                        // Using InnerJoin
                        List<Outlet> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example with disjoint sets: current outlets {1, 2} and compare {3, 4}
                        // give 0 matched.
                        nMatched = matched.Count;

                        // Both current outlets lack a partner, so nMissing is 2.
                        List<Outlet> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // Both compare outlets lack a partner, so nNew is 2, and the node reads
                        // Matched (0), Missing (2), New (2).
                        List<Outlet> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Conduit)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Conduits != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Conduits.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to conduits.
                        List<Conduit> pInfoA = m_pCurrentModelInfo.Conduits;
                        List<Conduit> pInfoB = m_pCompareModelInfo.Conduits;

                        // Using InnerJoin
                        List<Conduit> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        nMatched = matched.Count;

                        // Contains relies on Conduit's Equals, which is instance identity unless
                        // the type overrides it. Either way, the first matched list holds the very
                        // instances taken from pInfoA, so each paired conduit is found.
                        List<Conduit> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // Likewise, the second matched list holds pInfoB instances, so compare
                        // conduits that were paired are found and left out of pNew.
                        List<Conduit> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Subcatchment)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Subcatchments != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Subcatchments.Count;
                        }
                    }
                    else
                    {
                        // Same pairing by AssetId as Junctions, applied to subcatchments.
                        List<Subcatchment> pInfoA = m_pCurrentModelInfo.Subcatchments;
                        List<Subcatchment> pInfoB = m_pCompareModelInfo.Subcatchments;

                        // Using InnerJoin
                        List<Subcatchment> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Pairing looks at AssetId only, so a subcatchment whose other values
                        // differ between the two scenarios still counts as matched.
                        nMatched = matched.Count;

                        List<Subcatchment> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        List<Subcatchment> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.Raingage)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Raingages != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Raingages.Count;
                        }
                    }
                    else
                    {
                        List<Raingage> pInfoA = m_pCurrentModelInfo.Raingages;
                        List<Raingage> pInfoB = m_pCompareModelInfo.Raingages;
                        // A null list is treated as empty. If only the current side is null, every
                        // compare item counts as new; if only the compare side is null, every
                        // current item counts as missing.
                        if (pInfoA == null) pInfoA = new List<Raingage>();
                        if (pInfoB == null) pInfoB = new List<Raingage>();

                        // Using InnerJoin
                        List<Raingage> matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table1).ToList();

                        // Example: current gages {1, 2} and compare {2} give 1 matched, then 1
                        // missing and 0 new below.
                        nMatched = matched.Count;

                        List<Raingage> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                        nMissing = missing.Count;

                        matched = pInfoA.Join(pInfoB, //First table
                                                table1 => table1.AssetId, //FirstTable.CommonColumn
                                                table2 => table2.AssetId, //SecondTable.CommonColumn
                                                (table1, table2) => table2).ToList();

                        // Example: a null current list and two compare gages give 0 matched, 0
                        // missing and 2 new.
                        List<Raingage> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                        nMissing = missing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAltType == SewerAlternativeType.LID)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.LIDControls != null)
                        {
                            nIdentical = m_pCurrentModelInfo.LIDControls.Count;
                        }
                    }
                    else
                    {
                        List<LIDControl> pInfoA = m_pCurrentModelInfo.LIDControls;
                        List<LIDControl> pInfoB = m_pCompareModelInfo.LIDControls;
                        // Unlike Raingages, a null list on either side skips the comparison, so
                        // all three counts stay zero instead of showing the other side as missing
                        // or new.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<LIDControl> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example with both lists present: current LID controls {1, 2} and
                            // compare {2} give 1 matched, then 1 missing and 0 new below.
                            nMatched = matched.Count;

                            List<LIDControl> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<LIDControl> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Aquifer)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Aquifers != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Aquifers.Count;
                        }
                    }
                    else
                    {
                        List<Aquifer> pInfoA = m_pCurrentModelInfo.Aquifers;
                        List<Aquifer> pInfoB = m_pCompareModelInfo.Aquifers;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Aquifer> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // When both lists are present but empty, all three counts are also 0,
                            // so the node looks the same as when one list is null.
                            nMatched = matched.Count;

                            List<Aquifer> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Aquifer> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.SnowPack)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.SnowPacks != null)
                        {
                            nIdentical = m_pCurrentModelInfo.SnowPacks.Count;
                        }
                    }
                    else
                    {
                        List<SnowPack> pInfoA = m_pCurrentModelInfo.SnowPacks;
                        List<SnowPack> pInfoB = m_pCompareModelInfo.SnowPacks;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<SnowPack> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current snow packs {1, 2, 3} and compare {1, 2, 3} give 3
                            // matched, 0 missing and 0 new. A snow pack changed in other fields
                            // but with the same AssetId gives the same numbers.
                            nMatched = matched.Count;

                            List<SnowPack> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<SnowPack> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.UH)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.UHGroups != null)
                        {
                            nIdentical = m_pCurrentModelInfo.UHGroups.Count;
                        }
                    }
                    else
                    {
                        List<UHGroup> pInfoA = m_pCurrentModelInfo.UHGroups;
                        List<UHGroup> pInfoB = m_pCompareModelInfo.UHGroups;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<UHGroup> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current groups {1} and compare {1, 1} give 2 pairs, so
                            // Matched shows 2.
                            nMatched = matched.Count;

                            List<UHGroup> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            // Both compare groups with AssetId 1 are in the second matched list,
                            // so nNew is 0.
                            List<UHGroup> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Street)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Streets != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Streets.Count;
                        }
                    }
                    else
                    {
                        List<Street> pInfoA = m_pCurrentModelInfo.Streets;
                        List<Street> pInfoB = m_pCompareModelInfo.Streets;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Street> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current streets {1, 2} and compare {2, 3} give 1 matched,
                            // then 1 missing and 1 new.
                            nMatched = matched.Count;

                            List<Street> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Street> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Inlet)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Inlets != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Inlets.Count;
                        }
                    }
                    else
                    {
                        List<Inlet> pInfoA = m_pCurrentModelInfo.Inlets;
                        List<Inlet> pInfoB = m_pCompareModelInfo.Inlets;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Inlet> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: a compare list that exists but is empty, with current
                            // inlets {1, 2}, gives 0 matched, 2 missing and 0 new. A null compare
                            // list instead leaves all three at 0.
                            nMatched = matched.Count;

                            List<Inlet> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Inlet> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Pollutant)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Pollutants != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Pollutants.Count;
                        }
                    }
                    else
                    {
                        List<Pollutant> pInfoA = m_pCurrentModelInfo.Pollutants;
                        List<Pollutant> pInfoB = m_pCompareModelInfo.Pollutants;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Pollutant> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // The counts depend only on which AssetIds occur on each side. For
                            // example, current pollutants {1, 2, 3} and an empty compare list give
                            // 0 matched, 3 missing and 0 new.
                            nMatched = matched.Count;

                            List<Pollutant> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Pollutant> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Landuse)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Landuses != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Landuses.Count;
                        }
                    }
                    else
                    {
                        List<Landuse> pInfoA = m_pCurrentModelInfo.Landuses;
                        List<Landuse> pInfoB = m_pCompareModelInfo.Landuses;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Landuse> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current land uses {1} and compare {1, 2, 3} give 1 matched,
                            // 0 missing and 2 new.
                            nMatched = matched.Count;

                            List<Landuse> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Landuse> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.TimeSeries)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.TimeSeries != null)
                        {
                            nIdentical = m_pCurrentModelInfo.TimeSeries.Count;
                        }
                    }
                    else
                    {
                        List<TimeSeries> pInfoA = m_pCurrentModelInfo.TimeSeries;
                        List<TimeSeries> pInfoB = m_pCompareModelInfo.TimeSeries;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<TimeSeries> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current time series {1, 2, 3, 4} and compare {1, 2} give 2
                            // matched, 2 missing and 0 new.
                            nMatched = matched.Count;

                            List<TimeSeries> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<TimeSeries> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Pattern)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Patterns != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Patterns.Count;
                        }
                    }
                    else
                    {
                        List<Pattern> pInfoA = m_pCurrentModelInfo.Patterns;
                        List<Pattern> pInfoB = m_pCompareModelInfo.Patterns;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Pattern> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current patterns {1, 2} and compare {2, 2} give 2 pairs for
                            // pattern 2, so 2 matched, then 1 missing and 0 new.
                            nMatched = matched.Count;

                            List<Pattern> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Pattern> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Curve)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Curves != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Curves.Count;
                        }
                    }
                    else
                    {
                        List<Curve> pInfoA = m_pCurrentModelInfo.Curves;
                        List<Curve> pInfoB = m_pCompareModelInfo.Curves;
                        // A null list on either side leaves all counts at zero, as for
                        // LIDControls.
                        if (pInfoA != null && pInfoB != null)
                        {
                            // Using InnerJoin
                            List<Curve> matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table1).ToList();

                            // Example: current curves {1, 1} and compare {2} give 0 matched, 2
                            // missing and 1 new.
                            nMatched = matched.Count;

                            List<Curve> missing = pInfoA.Where(table1 => !matched.Contains(table1)).ToList();

                            nMissing = missing.Count;

                            matched = pInfoA.Join(pInfoB, //First table
                                                    table1 => table1.AssetId, //FirstTable.CommonColumn
                                                    table2 => table2.AssetId, //SecondTable.CommonColumn
                                                    (table1, table2) => table2).ToList();

                            List<Curve> pNew = pInfoB.AsEnumerable().Where(table2 => !matched.Contains(table2)).ToList();

                            nMissing = missing.Count;
                            nNew = pNew.Count;
                        }
                    }
                }
                else if (eAltType == SewerAlternativeType.Rule)
                {
                    // For Rule, the identical test still comes from the alternative names; the
                    // rule text itself is only checked for being empty.
                    if (bIdentical)
                    {
                        // Rule-based controls are a single text block, so the identical count is
                        // either 0 or 1. An empty or null text means no rules.
                        if (string.IsNullOrEmpty(m_pCurrentModelInfo.RuleBasedControls))
                            nIdentical = 0;
                        else
                            nIdentical = 1;
                    }
                    else
                    {
                        //list ruleData
                        List<RuleData> pInfoA = new List<RuleData>();
                        // Wraps each side's non-empty rule text as one item, so the result is at
                        // most one matched, missing or new.
                        if (!string.IsNullOrEmpty(m_pCurrentModelInfo.RuleBasedControls))
                        {
                            // The RuleData item serves only as a list entry; Statements is the
                            // only value set on it.
                            pInfoA.Add(new RuleData() { Statements = m_pCurrentModelInfo.RuleBasedControls });
                        }
                        List<RuleData> pInfoB = new List<RuleData>();
                        // The compare side uses the same emptiness test, so text made only of
                        // whitespace still counts as having rules.
                        if (!string.IsNullOrEmpty(m_pCompareModelInfo.RuleBasedControls))
                        {
                            // Example: current text present and compare text empty give nMissing
                            // 1, so the node reads Matched (0), Missing (1), New (0).
                            pInfoB.Add(new RuleData() { Statements = m_pCompareModelInfo.RuleBasedControls });
                        }

                        // The texts are not compared. If both sides have rules, the result is 1
                        // matched, even when the texts differ.
                        if (pInfoA.Count == 1 && pInfoB.Count == 1)
                            nMatched = 1;
                        else if (pInfoA.Count == 1)
                            nMissing = 1;
                        else if (pInfoB.Count == 1)
                            nNew = 1;
                    }
                }

                //update count
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Invoke blocks this thread until the UI thread has run the lambda, so the
                    // captured eAltType and counts are this iteration's values. Old children are
                    // cleared first so that running the comparison again replaces them.
                    pNodeAlt.Nodes.Clear();

                    // Run and Climate show fixed sub-entries with a count of 1. The counts
                    // computed above are not used for them.
                    if (eAltType == SewerAlternativeType.Run)
                    {
                        // bIdentical for Run comes from the same alternative-name test as the
                        // other categories, so Run shows the Identical entries only when both
                        // scenarios name the same non-empty alternative for it.
                        if (bIdentical)
                        {
                            // Child keys combine the category name and a suffix, which keeps them
                            // unique within this tree.
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "General_Identical", "Identical - General (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Dates_Identical", "Identical - Dates (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "TimeSteps_Identical", "Identical - Time Steps (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "DynamicWave_Identical", "Identical - Dynamic Wave (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Implicit_Identical", "Identical - Implicit (1)", 2, 2).ForeColor = Color.Green;
                        }
                        else
                        {
                            // Without a shared alternative name, all five Run entries are shown as
                            // Matched with a count of 1. No Missing or New nodes are added and no
                            // items are compared.
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "General_Matched", "Matched - General (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Dates_Matched", "Matched - Dates (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "TimeSteps_Matched", "Matched - Time Steps (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "DynamicWave_Matched", "Matched - Dynamic Wave (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Implicit_Matched", "Matched - Implicit (1)", 2, 2).ForeColor = Color.Blue;
                        }
                    }
                    else if (eAltType == SewerAlternativeType.Climate)
                    {
                        // Climate uses the same alternative-name test as Run to choose between its
                        // Identical and Matched entries.
                        if (bIdentical)
                        {
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Evaporation_Identical", "Identical - Evaporation (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Temperature_Identical", "Identical - Temperature (1)", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Adjustment_Identical", "Identical - Adjustment (1)", 2, 2).ForeColor = Color.Green;
                        }
                        else
                        {
                            // The three Climate entries are listed as Matched (1) whenever the
                            // names differ or the current name is empty.
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Evaporation_Matched", "Matched - Evaporation (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Temperature_Matched", "Matched - Temperature (1)", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "Adjustment_Matched", "Matched - Adjustment (1)", 2, 2).ForeColor = Color.Blue;
                        }
                    }
                    else
                    {
                        // This branch covers every category except Run and Climate, Rule included,
                        // so each of them gets exactly three child nodes.
                        if (bIdentical)
                        {
                            // Identical and Matched exclude each other, so exactly one of the two
                            // nodes appears, followed by Missing and New, which are always added.
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "_Identical", "Identical (" + nIdentical.ToString() + ")", 2, 2).ForeColor = Color.Green;
                        }
                        else
                        {
                            // The text shows nMatched even when it is 0, so a category whose lists
                            // were skipped still shows Matched (0).
                            pNodeAlt.Nodes.Add(eAltType.ToString() + "_Matched", "Matched (" + nMatched.ToString() + ")", 2, 2).ForeColor = Color.Blue;
                        }

                        // Red for missing and orange for new, next to green for identical and blue
                        // for matched.
                        pNodeAlt.Nodes.Add(eAltType.ToString() + "_Missing", "Missing (" + nMissing.ToString() + ")", 2, 2).ForeColor = Color.Red;
                        // Node keys end in _Identical, _Matched, _Missing or _New after the
                        // category name, so each child can be found by that combined key.
                        pNodeAlt.Nodes.Add(eAltType.ToString() + "_New", "New (" + nNew.ToString() + ")", 2, 2).ForeColor = Color.Orange;
                    }
                });
            }

            // Reached only when every category has finished without cancellation. Because the form
            // title is a UI property, it is set through the dispatcher.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Both scenario infos are read here. m_pCompareScenarioInfo is non-null at this
                // point because the method returned earlier otherwise.
                Text = "Compare Scenario " + m_pCurrentScenarioInfo.Name + " with " + m_pCompareScenarioInfo.Name;
            });
        }
        #endregion
    }
}
