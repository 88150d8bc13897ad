/*
 * Compares the loaded scenario with the one named in m_sCompareScenario, category by category, and
 * writes the counts into the comparison tree. DoWorkCompare runs as a BackgroundWorker DoWork
 * handler and loads the compare scenario's info and model. It then walks the alternative types
 * from Junction through Demand, checking for cancellation and reporting progress through the
 * shared frmCreateProgressStatus singleton at the start of each category. For each category that
 * has a tree node, it either counts the current model's items as identical or joins the two item
 * lists on a key to count matched, missing and new items. Tree nodes and the form title change
 * only inside dispatcher Invoke calls, and the current scenario and model fields must already be
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Threading;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class frmScenarioComparison : System.Windows.Forms.Form
    {
        /// <summary>
        /// The result is written to the tree nodes rather than to e.Result. The only outcome set on
        /// e is e.Cancel, which is set when a cancellation request is seen.
        /// </summary>
        private void DoWorkCompare(object sender, DoWorkEventArgs e)
        {
            // With no compare scenario name, the method returns before the compare fields, the
            // progress state or the tree are touched.
            if (String.IsNullOrEmpty(m_sCompareScenario)) return;
            // The compare scenario info is stored in a field so that later steps and the title
            // update can read it, including from the dispatcher lambdas.
            m_pCompareScenarioInfo = AssetService.GetInstance().GetScenarioInfo(m_sCompareScenario);
            if (m_pCompareScenarioInfo == null) return;
            // The model is opened by the same scenario name. If it cannot be opened, the method
            // returns, but m_pCompareScenarioInfo has already been assigned by then.
            m_pCompareModelInfo = AssetService.GetInstance().OpenModelInfo(m_sCompareScenario);
            if (m_pCompareModelInfo == null) return;

            // sender is null here when the method is called with something other than a
            // BackgroundWorker. Every worker step below is guarded, so cancellation and progress
            // reporting are then skipped and the comparison still runs.
            BackgroundWorker worker = sender as BackgroundWorker;

            // This is the divisor for the progress percentage, and it is also written as the total
            // count to compute on the shared status object.
            int nAlternatives = 12;
            frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nAlternatives;
            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Comparing data ...";
            // The loop steps through the enum by incrementing its value, so it visits every
            // WaterAlternativeType value from Junction to Demand in numeric order, including any
            // values declared between them.
            for (WaterAlternativeType eAlternative = WaterAlternativeType.Junction; eAlternative <= WaterAlternativeType.Demand; eAlternative++)
            {
                if (worker != null)
                {
                    // Cancellation is checked only at the start of each category, so a category
                    // that is already being compared runs to the end before the request is
                    // honoured.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // Report progress as a percentage of the total task.
                int nPercentage = 100 * ((int)eAlternative + 1) / nAlternatives;
                // As a worked case, an alternative whose integer value is 5 gives 100 * 6 / 12 =
                // 50, since integer division drops any remainder. Progress is reported only when
                // the value rises above the highest value already reached on the shared status
                // object, so the bar never moves backwards.
                if (worker != null)
                {
                    if (nPercentage > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                    {
                        frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = nPercentage;
                        worker.ReportProgress(nPercentage);
                    }
                }
                // The category node is looked up by the enum's name as its key. A category without
                // a node is skipped after its progress has been reported, so no list comparison
                // runs for it.
                TreeNode pNodeAlt = tree.Nodes[eAlternative.ToString()];
                if (pNodeAlt == null) continue;

                // These four counters are reset for each category. A branch that does not assign a
                // counter leaves it at 0, and that value is still shown in the tree.
                int nMatched = 0;
                int nMissing = 0;
                int nNew = 0;
                int nIdentical = 0;

                string sCurrentProject = "";
                string sCompareProject = "";
                // For Demand, a side counts as having a project only when ApplyDemand is set, and
                // its key is then the DemandSetID. When ApplyDemand is off the key is empty, so
                // that side can never be identical.
                if(eAlternative == WaterAlternativeType.Demand)
                {
                    sCurrentProject = m_pCurrentScenarioInfo.ApplyDemand ? m_pCurrentScenarioInfo.DemandSetID : "";
                    sCompareProject = m_pCompareScenarioInfo.ApplyDemand ? m_pCompareScenarioInfo.DemandSetID : "";
                }
                else
                {
                    sCurrentProject = m_pCurrentScenarioInfo.GetAlternativeName((int)eAlternative);
                    sCompareProject = m_pCompareScenarioInfo.GetAlternativeName((int)eAlternative);
                }
                
                // Identical requires a non-empty name on the current side. Two scenarios that both
                // have no alternative, or both have demand turned off, fall through to the full
                // list comparison instead.
                bool bIdentical = (!String.IsNullOrEmpty(sCurrentProject) && sCurrentProject == sCompareProject);
 

                if (eAlternative == WaterAlternativeType.Junction)
                {
                    // In the identical case only the current model is read: its item count becomes
                    // the Identical figure, and the compare model's list is never looked at.
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Junctions != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Junctions.Count;
                        }
                    }
                    else
                    {
                        List<Junction> pCurrentList = m_pCurrentModelInfo.Junctions;
                        List<Junction> pCompareList = m_pCompareModelInfo.Junctions;
                        // Join is an inner join on AssetId that keeps the current-side item. It
                        // yields one result per matching pair, so an AssetId that appears twice in
                        // the compare list adds the current item twice, and nMatched counts pairs
                        // rather than distinct items.
                        List<Junction> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        // Missing means current items that are not among the matched results.
                        // Contains uses the element type's equality, and the search is linear for
                        // each item.
                        List<Junction> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        // The same join is run again, but this time it keeps the compare-side
                        // item, so the next filter can find compare items that have no partner in
                        // the current list.
                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        // New means compare items with no AssetId match in the current list. For
                        // example, a current list {A, B} and a compare list {B, C} give Matched 1,
                        // Missing 1 (A) and New 1 (C).
                        List<Junction> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Demand)
                {
                    if (bIdentical)
                    {
                        // Demands come from GetDemandList() rather than from a list property. Only
                        // a null result is guarded against, and a null result leaves Identical at
                        // 0.
                        List<Demand> pDemands = m_pCurrentModelInfo.GetDemandList();
                        if (pDemands != null)
                        {
                            nIdentical = pDemands.Count;
                        }
                    }
                    else
                    {
                        List<Demand> pCurrentList = m_pCurrentModelInfo.GetDemandList();
                        List<Demand> pCompareList = m_pCompareModelInfo.GetDemandList();
                        // This repeats the Junction join-and-filter pattern on demands, keyed by
                        // AssetId. Each demand entry is one item, so several demands on the same
                        // asset are counted separately.
                        List<Demand> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Demand> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Demand> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Tank)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Tanks != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Tanks.Count;
                        }
                    }
                    else
                    {
                        List<Tank> pCurrentList = m_pCurrentModelInfo.Tanks;
                        List<Tank> pCompareList = m_pCompareModelInfo.Tanks;
                        // This is the same three-count pattern for tanks, keyed by AssetId.
                        List<Tank> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Tank> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Tank> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Reservoir)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Reservoirs != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Reservoirs.Count;
                        }
                    }
                    else
                    {
                        List<Reservoir> pCurrentList = m_pCurrentModelInfo.Reservoirs;
                        List<Reservoir> pCompareList = m_pCompareModelInfo.Reservoirs;
                        // This is the same pattern for reservoirs, keyed by AssetId.
                        List<Reservoir> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Reservoir> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Reservoir> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Pump)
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
                        List<Pump> pCurrentList = m_pCurrentModelInfo.Pumps;
                        List<Pump> pCompareList = m_pCompareModelInfo.Pumps;
                        // This is the same pattern for pumps, keyed by AssetId.
                        List<Pump> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Pump> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Pump> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Valve)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Valves != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Valves.Count;
                        }
                    }
                    else
                    {
                        List<Valve> pCurrentList = m_pCurrentModelInfo.Valves;
                        List<Valve> pCompareList = m_pCompareModelInfo.Valves;
                        // This is the same pattern for valves, keyed by AssetId.
                        List<Valve> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Valve> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Valve> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Pipe)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Pipes != null)
                        {
                            nIdentical = m_pCurrentModelInfo.Pipes.Count;
                        }
                    }
                    else
                    {
                        List<Pipe> pCurrentList = m_pCurrentModelInfo.Pipes;
                        List<Pipe> pCompareList = m_pCompareModelInfo.Pipes;
                        // This is the same pattern for pipes, keyed by AssetId.
                        List<Pipe> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Pipe> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<Pipe> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Pattern)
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
                        List<Pattern> pCurrentList = m_pCurrentModelInfo.Patterns;
                        List<Pattern> pCompareList = m_pCompareModelInfo.Patterns;
                        // Patterns are keyed by ID rather than AssetId. Otherwise the matched,
                        // missing and new counts work the same way as for the asset categories.
                        List<Pattern> pMatched = pCurrentList.Join(pCompareList, table1 => table1.ID, table2 => table2.ID, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Pattern> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.ID, table2 => table2.ID, (table1, table2) => table2).ToList();
                        List<Pattern> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Curve)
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
                        List<Curve> pCurrentList = m_pCurrentModelInfo.Curves;
                        List<Curve> pCompareList = m_pCompareModelInfo.Curves;
                        // Curves are also keyed by ID, using the same join-and-filter pattern.
                        List<Curve> pMatched = pCurrentList.Join(pCompareList, table1 => table1.ID, table2 => table2.ID, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<Curve> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.ID, table2 => table2.ID, (table1, table2) => table2).ToList();
                        List<Curve> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Control)
                {
                    if (bIdentical)
                    {
                        if (m_pCurrentModelInfo.Controls != null)
                        {
                            // In the identical case, the count is the number of raw control
                            // entries, not the number of assets that have controls.
                            nIdentical = m_pCurrentModelInfo.Controls.Count;
                        }
                    }
                    else
                    {
                        List<ControlData> pCurrentList = new List<ControlData>();
                        // In the comparison case, controls are grouped by AssetId into one
                        // ControlData per asset, so three controls on one asset count as a single
                        // item. A null Controls list leaves that side as an empty list instead of
                        // failing the join.
                        if (m_pCurrentModelInfo.Controls != null) pCurrentList = (from p in m_pCurrentModelInfo.Controls group p by p.AssetId into r select new ControlData { AssetId = r.Key, Controls = r.ToList() }).ToList();
                        List<ControlData> pCompareList = new List<ControlData>();
                        if (m_pCompareModelInfo.Controls != null) pCompareList = (from p in m_pCompareModelInfo.Controls group p by p.AssetId into r select new ControlData { AssetId = r.Key, Controls = r.ToList() }).ToList();

                        // Each AssetId appears only once per side after grouping, so here the join
                        // yields at most one pair per asset.
                        List<ControlData> pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1).ToList();
                        nMatched = pMatched.Count;
                        List<ControlData> pMissing = pCurrentList.Where(table1 => !pMatched.Contains(table1)).ToList();
                        nMissing = pMissing.Count;

                        pMatched = pCurrentList.Join(pCompareList, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table2).ToList();
                        List<ControlData> pNew = pCompareList.AsEnumerable().Where(table2 => !pMatched.Contains(table2)).ToList();
                        nMissing = pMissing.Count;
                        nNew = pNew.Count;
                    }
                }
                else if (eAlternative == WaterAlternativeType.Rule)
                {
                    if (bIdentical)
                    {
                        // Rule-based controls are a single text block, so the Identical count is
                        // either 0 or 1, depending on whether the current model has any text.
                        if(String.IsNullOrEmpty(m_pCurrentModelInfo.RuleBasedControls))
                            nIdentical = 0;
                        else nIdentical = 1;
                    }
                    else
                    {
                        // Each side becomes a list of at most one RuleData. This list only records
                        // whether that side has any rule text.
                        List<RuleData> pCurrentList = new List<RuleData>();
                        if (!String.IsNullOrEmpty(m_pCurrentModelInfo.RuleBasedControls))
                        {
                            pCurrentList.Add(new RuleData { Statements = m_pCurrentModelInfo.RuleBasedControls});
                        }
                        List<RuleData> pCompareList = new List<RuleData>();
                        if (!String.IsNullOrEmpty(m_pCompareModelInfo.RuleBasedControls))
                        {
                            pCompareList.Add(new RuleData { Statements = m_pCompareModelInfo.RuleBasedControls });
                        }

                        // When both sides have rule text, the result is Matched 1 even if the
                        // texts differ. Text on the current side only gives Missing 1, text on the
                        // compare side only gives New 1, and neither side having text leaves all
                        // counts at 0.
                        if (pCurrentList.Count == 1 && pCompareList.Count == 1)
                            nMatched = 1;
                        else if(pCurrentList.Count == 1)
                            nMissing = 1;
                        else if(pCompareList.Count == 1)
                            nNew = 1;
                    }
                }

                // The tree is updated through the WPF dispatcher's synchronous Invoke. This blocks
                // the loop until the nodes are rebuilt, so the captured eAlternative and counters
                // still hold this iteration's values when the lambda runs.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The old child nodes are cleared first, so running the comparison again
                    // replaces the previous results instead of adding to them.
                    pNodeAlt.Nodes.Clear();
                    // Run options have no item lists. It always shows five sections with a fixed count
                    // of 1, marked either Identical or Matched, and it gets no Missing or New
                    // entries.
                    if (eAlternative == WaterAlternativeType.Run)
                    {
                        if (bIdentical)
                        {
                            // Every node uses image index 2 for both the normal and the selected
                            // image, and the colour marks the outcome. Node keys are the category
                            // name plus a suffix, which keeps them unique within the parent node.
                            pNodeAlt.Nodes.Add(eAlternative.ToString()+"Hydraulic_Identical", "Identical - Hydraulic (" + "1" + ")", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Quality_Identical", "Identical - Quality (" + "1" + ")", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Reaction_Identical", "Identical - Reaction (" + "1" + ")", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Time_Identical", "Identical - Time (" + "1" + ")", 2, 2).ForeColor = Color.Green;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Energy_Identical", "Identical - Energy (" + "1" + ")", 2, 2).ForeColor = Color.Green;
                        }
                        else
                        {
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Hydraulic_Matched", "Matched - Hydraulic (" + "1" + ")", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Quality_Matched", "Matched - Quality (" + "1" + ")", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Reaction_Matched", "Matched - Reaction (" + "1" + ")", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Time_Matched", "Matched - Time (" + "1" + ")", 2, 2).ForeColor = Color.Blue;
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "Energy_Matched", "Matched - Energy (" + "1" + ")", 2, 2).ForeColor = Color.Blue;
                        }
                    }
                    else
                    {
                        if (bIdentical)
                        {
                            // Only one of Identical or Matched is added, chosen by bIdentical. The
                            // counter for the branch that was not taken stays at 0 and is not
                            // shown.
                            pNodeAlt.Nodes.Add(eAlternative.ToString()+"_Identical", "Identical (" + nIdentical.ToString() + ")", 2, 2).ForeColor = Color.Green;
                        }
                        else
                        {
                            // In the non-identical case, Matched is shown even when nothing
                            // matched, and the node then reads 0.
                            pNodeAlt.Nodes.Add(eAlternative.ToString() + "_Matched", "Matched (" + nMatched.ToString() + ")", 2, 2).ForeColor = Color.Blue;
                        }
                        // Missing and New are added for every category except Run, even when
                        // their count is 0, so each category keeps the same shape in the tree.
                        pNodeAlt.Nodes.Add(eAlternative.ToString() + "_Missing", "Missing (" + nMissing.ToString() + ")", 2, 2).ForeColor = Color.Red;
                        pNodeAlt.Nodes.Add(eAlternative.ToString() + "_New", "New (" + nNew.ToString() + ")", 2, 2).ForeColor = Color.Orange;
                    }
                });
            }

            // The title is set only after every category has been processed. A cancelled run
            // returns earlier and leaves the title unchanged.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Both scenario info objects are read here without a null check. The compare info
                // was verified at the start, and the current info must already be set when the
                // method begins.
                this.Text = "Compare Scenario " + m_pCurrentScenarioInfo.Name + " with " + m_pCompareScenarioInfo.Name;
            });
        }

    }
}
