/*
 * Builds and refreshes the asset panel's data tree and its scenario selector, and fills the shared
 * lookup lists that property editors read for their drop-downs. UpdateAssetTree reads the selected
 * position in cmbAssetType, stores it on the shared AssetRegInfo, and asks AssetService for
 * analysis file paths and active names, which it turns into keyed tree nodes. Scenario changes go
 * through _scenarioActivationService, which calls back into this control through its
 * IScenarioActivationHost members to set the cursor, mark the project dirty, redraw, refresh combo
 * lists and finish the model load. The m_bInit flag makes the scenario combo's change handler
 * ignore values set by code. m_bNeedModelFilter holds back model filtering until UpdateMapData
 * when a load completes while m_bInit is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;

using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using System.IO;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Rebuilds the whole tree for the asset type selected in cmbAssetType. The water and sewer
        /// branches both add R&amp;R Cost, LOF, COF, Risk and RUL groups. Water adds R&amp;R
        /// Diagram, AI/ML, CIP, Project Management and Report only for index 5. Sewer adds Defect
        /// Code, Inspection, R&amp;R Diagram, AI/ML, CIP and Report for index 0 or 8, and Project
        /// Management only for 8. Each node key is a group prefix plus a name, so other methods can
        /// find nodes by key.
        /// </summary>
        public void UpdateAssetTree()
        {
            try
            {
                // Clearing comes first, so the early returns below leave an empty tree rather than
                // the previous asset type's nodes.
                treeViewData.Nodes.Clear();
                // With no selection there is nothing to build; the active asset type stored on
                // AssetRegInfo is left unchanged.
                if (cmbAssetType.SelectedIndex < 0) return;

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetRegInfo == null) return;

                int nIndex = cmbAssetType.SelectedIndex;
                if (pAssetRegInfo.IsWater())
                {
                    // Storing the index keeps the water active asset type in AssetRegInfo in step
                    // with the combo, and UpdateAssetDataControls reselects this position later.
                    pAssetRegInfo.WaterActiveAssetType = nIndex;

                    // R&R Cost
                    treeViewData.Nodes.Add("RehabCost", "R&R Cost", 4, 4);
                    // LOF
                    TreeNode parentLOF = treeViewData.Nodes.Add("AssetLOF", "LOF", 0, 1);
                    // Each path becomes one child named by its file name without extension. For
                    // example, a path ending in Main.csv gives key "AssetLOFMain" and text "Main".
                    string[] lofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.LOF);
                    if (lofs != null && lofs.Length > 0)
                    {
                        foreach (string lof in lofs)
                        {
                            string name = Path.GetFileNameWithoutExtension(lof);
                            // A path such as ".json" has an empty name part, so it is skipped
                            // rather than producing a node whose key is just the group prefix.
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;

                            parentLOF.Nodes.Add("AssetLOF" + name, text, 62, 62);
                        }
                    }
                    // COF
                    TreeNode parentCOF = treeViewData.Nodes.Add("AssetCOF", "COF", 0, 1);
                    string[] cofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.COF);
                    if (cofs != null && cofs.Length > 0)
                    {
                        foreach (string cof in cofs)
                        {
                            string name = Path.GetFileNameWithoutExtension(cof);
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;

                            parentCOF.Nodes.Add("AssetCOF" + name, text, 63, 63);
                        }
                    }
                    // Risk
                    TreeNode parentRisk = treeViewData.Nodes.Add("AssetRisk", "Risk", 0, 1);
                    string[] risks = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.Risk);
                    if (risks != null && risks.Length > 0)
                    {
                        // The active name is fetched once per group and compared with each file
                        // name. Only the display text of the match gets " (Active)". For example,
                        // with active "R2" and files R1 and R2 the nodes read "R1" and "R2
                        // (Active)", while their keys stay "AssetRiskR1" and "AssetRiskR2".
                        string activeRisk = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, AssetNameType.Risk);
                        foreach (string risk in risks)
                        {
                            string name = Path.GetFileNameWithoutExtension(risk);
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;
                            if (name == activeRisk) text += " (" + "Active" + ")";

                            parentRisk.Nodes.Add("AssetRisk" + name, text, 41, 41);
                        }
                    }
                    // RUL
                    TreeNode parentRUL = treeViewData.Nodes.Add("RUL", "Remaining Useful Life", 0, 1);
                    // The RUL group has two fixed children and no file lookup, so its content is
                    // the same for every asset type.
                    parentRUL.Nodes.Add("AssetRUL", "Remaining Useful Life", 53, 53);
                    parentRUL.Nodes.Add("RULReport", "Report", 5, 5);
                    // Rehabilitation Plans
                    if (nIndex == 5)
                    {
                        // The Rehab paths are collected and marked active in the same way as the
                        // Risk group, but they use the Rehab analysis kind.
                        TreeNode parentErp = treeViewData.Nodes.Add("AssetRehab", "R&R Diagram", 0, 1);
                        lofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.Rehab);
                        if (lofs != null && lofs.Length > 0)
                        {
                            string activeRUL = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, AssetNameType.Rehab);
                            foreach (string cof in lofs)
                            {
                                string name = Path.GetFileNameWithoutExtension(cof);
                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }
                                string text = name;
                                if (name == activeRUL) text += " (" + "Active" + ")";

                                parentErp.Nodes.Add("AssetRehab" + name, text, 42, 42);
                            }
                        }
                        // AI
                        TreeNode parentAI = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);

                        // The AI/ML and CIP groups are fixed node sets; their keys are constants,
                        // not file names.
                        TreeNode parentAIFail = parentAI.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
                        parentAIFail.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
                        parentAIFail.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
                        parentAIFail.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);

                        parentAI.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
                        parentAI.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
                        parentAI.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

                        TreeNode parentRehabPlan = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
                        parentRehabPlan.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
                        parentRehabPlan.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

                        // Project Management
                        TreeNode parentPM = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
                        // Project management entries come from scenario names rather than file
                        // paths, so each name is used unchanged for both key suffix and text, and
                        // empty names are skipped.
                        string[] pms = AssetService.GetInstance().GetProjectManagementScenarioNames(nIndex);
                        if (pms is not null && pms.Length > 0)
                        {
                            foreach (string pm in pms)
                            {
                                if (string.IsNullOrEmpty(pm)) continue;
                                parentPM.Nodes.Add("AssetProject" + pm, pm, 20, 20);
                            }
                        }

               
                        // The Report group is added last, so it appears below the other groups for
                        // this asset type.
                        TreeNode parentRpt = treeViewData.Nodes.Add("Report", "Report", 0, 1);
                        parentRpt.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
                        parentRpt.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);

                    }

                }
                else
                {
                    // This is the sewer counterpart of the water branch: the index is stored as
                    // the sewer active asset type.
                    pAssetRegInfo.SewerActiveAssetType = nIndex;

                    // Defect Code is added before R&R Cost, so for indexes 0 and 8 it is the first
                    // root node.
                    if (nIndex == 0 || nIndex == 8)
                    {
                        // Defect Code
                        TreeNode parentDefect = treeViewData.Nodes.Add("DefectCode", "Defect Code", 3, 3);
                        // The child nodes come from AddDefectCodeStandardNodes, which receives the
                        // same asset type index.
                        AddDefectCodeStandardNodes(parentDefect, nIndex);
                    }

                    // R&R Cost
                    treeViewData.Nodes.Add("RehabCost", "R&R Cost", 4, 4);

                    // Inspection appears only for indexes 0 and 8. Its files are marked active in
                    // the same way as the Risk group, using the Inspection analysis kind.
                    if (nIndex == 0 || nIndex == 8)
                    {
                        // Inspection
                        TreeNode parentCCTV = treeViewData.Nodes.Add("AssetInspection", "Inspection", 0, 1);
                        string[] ccts = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.Inspection);
                        if (ccts != null && ccts.Length > 0)
                        {
                            string activeCCTV = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, AssetNameType.Inspection);
                            foreach (string cctv in ccts)
                            {
                                string name = Path.GetFileNameWithoutExtension(cctv);
                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }
                                string text = name;
                                if (name == activeCCTV) text += " (" + "Active" + ")";

                                parentCCTV.Nodes.Add("AssetInspection" + name, text, 2, 2);
                            }
                        }
                    }
                    // LOF
                    TreeNode parentLOF = treeViewData.Nodes.Add("AssetLOF", "LOF", 0, 1);
                    string[] lofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.LOF);
                    if (lofs != null && lofs.Length > 0)
                    {
                        foreach (string lof in lofs)
                        {
                            string name = Path.GetFileNameWithoutExtension(lof);
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;

                            parentLOF.Nodes.Add("AssetLOF" + name, text, 62, 62);
                        }

                    }
                    // COF
                    TreeNode parentCOF = treeViewData.Nodes.Add("AssetCOF", "COF", 0, 1);
                    string[] cofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.COF);
                    if (cofs != null && cofs.Length > 0)
                    {
                        foreach (string cof in cofs)
                        {
                            string name = Path.GetFileNameWithoutExtension(cof);
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;

                            parentCOF.Nodes.Add("AssetCOF" + name, text, 63, 63);
                        }

                    }
                    // Risk
                    TreeNode parentRisk = treeViewData.Nodes.Add("AssetRisk", "Risk", 0, 1);
                    string[] risks = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.Risk);
                    if (risks != null && risks.Length > 0)
                    {
                        string activeRisk = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, AssetNameType.Risk);
                        foreach (string risk in risks)
                        {
                            string name = Path.GetFileNameWithoutExtension(risk);
                            if (string.IsNullOrEmpty(name))
                            {
                                continue;
                            }
                            string text = name;
                            if (name == activeRisk) text += " (" + "Active" + ")";

                            parentRisk.Nodes.Add("AssetRisk" + name, text, 41, 41);
                        }
                        
                    }
                    // RUL
                    TreeNode parentRUL = treeViewData.Nodes.Add("RUL", "Remaining Useful Life", 0, 1);
                    parentRUL.Nodes.Add("AssetRUL", "Remaining Useful Life", 53, 53);
                    parentRUL.Nodes.Add("RULReport", "Report", 5, 5);
                    // Rehabilitation Plans
                    if (nIndex == 0 || nIndex == 8)
                    {
                        // The lofs variable is reused here for the Rehab paths; the LOF nodes were
                        // already added from its earlier value.
                        TreeNode parentErp = treeViewData.Nodes.Add("AssetRehab", "R&R Diagram", 0, 1);
                        lofs = AssetService.GetInstance().GetAssetAnalysisFiles(nIndex, AssetNameType.Rehab);
                        if (lofs != null && lofs.Length > 0)
                        {
                            string activeERP = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, AssetNameType.Rehab);
                            foreach (string cof in lofs)
                            {
                                string name = Path.GetFileNameWithoutExtension(cof);
                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }
                                string text = name;
                                if (name == activeERP) text += " (" + "Active" + ")";

                                parentErp.Nodes.Add("AssetRehab" + name, text, 42, 42);
                            }
                        }

                        // AI
                        TreeNode parentAI = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);

                        TreeNode parentAIFail = parentAI.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
                        parentAIFail.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
                        parentAIFail.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
                        parentAIFail.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);

                        parentAI.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
                        parentAI.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
                        parentAI.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

                        TreeNode parentRehabPlan = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
                        parentRehabPlan.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
                        parentRehabPlan.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

                        // Project Management
                        if (nIndex == 8)
                        {
                            // Inside the sewer extras, only index 8 gets Project Management; index
                            // 0 gets the other sections without it.
                            TreeNode parentPM = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
                            string[] pms = AssetService.GetInstance().GetProjectManagementScenarioNames(nIndex);
                            if (pms is not null && pms.Length > 0)
                            {
                                foreach (string pm in pms)
                                {
                                    if (string.IsNullOrEmpty(pm)) continue;
                                    parentPM.Nodes.Add("AssetProject" + pm, pm, 20, 20);
                                }
                            }
                        }

                        TreeNode parentRpt = treeViewData.Nodes.Add("Report", "Report", 0, 1);
                        parentRpt.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
                        parentRpt.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);
                    }
                }
                
                // Expanding and scrolling happen after every node is added, so the whole tree
                // shows opened with the first root in view. The count check keeps the index access
                // from running on an empty collection.
                treeViewData.ExpandAll();
                if (treeViewData.Nodes != null && treeViewData.Nodes.Count > 0)
                {
                    treeViewData.Nodes[0].EnsureVisible();
                }
                treeViewData.Refresh();

                // This is reached only when the rebuild finished without an exception; an
                // exception skips it and leaves the tree with the nodes added up to that point.
                AssetService.GetInstance().ResetAssetAnalysisData();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Maps an analysis kind to the key of its group node and returns that node. It returns
        /// null when the kind has no key here or when no root node has that key. Only the top-level
        /// collection is searched, because ContainsKey is called on treeViewData.Nodes and not on
        /// child collections.
        /// </summary>
        private TreeNode GetAssetParentNode(AssetNameType nType)
        {
            TreeNode parentNode = null;
            string key = "";

            switch (nType)
            {
                case AssetNameType.Inspection:
                    key = "AssetInspection";
                    break;
                case AssetNameType.Risk:
                    key = "AssetRisk";
                    break;
                case AssetNameType.Erp:
                    break;
                case AssetNameType.Inp:
                    break;
                case AssetNameType.Project:
                    key = "Project";
                    break;
                case AssetNameType.Lcca:
                    break;
                case AssetNameType.Ai:
                    break;
                case AssetNameType.LOF:
                    key = "AssetLOF";
                    break;
                case AssetNameType.COF:
                    key = "AssetCOF";
                    break;
                case AssetNameType.RUL:
                    key = "AssetRUL";
                    break;
                case AssetNameType.Index:
                    break;
            }
            // Kinds whose case sets no key, such as Erp, Inp, Lcca, Ai and Index, return null
            // before any lookup.
            if (string.IsNullOrEmpty(key)) return parentNode;
            if (treeViewData.Nodes.ContainsKey(key)) parentNode = treeViewData.Nodes[key];

            return parentNode;
        }

        /// <summary>
        /// Moves the " (Active)" marker within one group to the name that AssetService now reports
        /// as active, without rebuilding the tree. It returns with nothing changed when no asset
        /// type is selected, no active name exists, or the group is missing or has no children.
        /// </summary>
        private void SetAssetActiveFlag(AssetNameType nType)
        {
            int nIndex = cmbAssetType.SelectedIndex;
            if (nIndex < 0) return;
            string activeName = AssetService.GetInstance().GetActiveAssetAnalysisName(nIndex, nType);
            // An empty active name leaves any existing markers in place rather than clearing them.
            if (string.IsNullOrEmpty(activeName)) return;

            TreeNode parentNode = GetAssetParentNode(nType);
            if (parentNode == null) return;
            if (parentNode.Nodes.Count < 1) return;

            foreach (TreeNode node in parentNode.Nodes)
            {
                // The name part is taken with StringHandling.GetFirstToken using the marker text,
                // so marked and unmarked nodes are compared by that part. If the active name is B,
                // the node whose name part equals B gains the marker and any other marked node
                // loses it.
                string name = StringHandling.GetFirstToken(node.Text, "(Active)");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (name == activeName)
                {
                    // IndexOf greater than zero counts the marker only when it follows at least
                    // one character. A node that is active and already marked is skipped, so its
                    // text is never suffixed twice.
                    if (node.Text.IndexOf("(Active)") > 0)
                    {
                        continue;
                    }
                    node.Text = name + " (Active)";
                }
                else if (node.Text.IndexOf("(Active)") > 0)
                {
                    node.Text = name;
                }
            }
        }

        /// <summary>
        /// Refills cmbAssetType with the names of the water or sewer asset type enum values, in
        /// enum order from Junction through Pipe or from Junction through Raingage inclusive. It
        /// then selects the position stored in AssetRegInfo for that network kind. The combo
        /// position is the index that UpdateAssetTree passes to AssetService and stores back.
        /// </summary>
        private void UpdateAssetDataControls()
        {
            try
            {
                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetRegInfo == null) return;

                // Clearing first lets repeated calls replace the list instead of appending
                // duplicate names.
                cmbAssetType.Items.Clear();
                if (pAssetRegInfo.IsWater())
                {
                    for (WaterAssetType nType = WaterAssetType.Junction; nType <= WaterAssetType.Pipe; nType++)
                    {
                        cmbAssetType.Items.Add(nType.ToString());
                    }
                    cmbAssetType.SelectedIndex = pAssetRegInfo.WaterActiveAssetType;
                }
                else
                {
                    for (SewerAssetType nType = SewerAssetType.Junction; nType <= SewerAssetType.Raingage; nType++)
                    {
                        cmbAssetType.Items.Add(nType.ToString());
                    }
                    cmbAssetType.SelectedIndex = pAssetRegInfo.SewerActiveAssetType;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the selector from the service's own scenario list and then loads the model tied
        /// to the resolved scenario.
        /// </summary>
        public void UpdateScenarioCombo()
        {
            UpdateScenarioCombo(null, true);
        }

        /// <summary>
        /// When liveCatalog is given, it replaces the service's list and is used to resolve the
        /// activation target passed to LoadAssociatedModel. When it is null, the target passed is
        /// null. With load false only the selector is rebound and no model is loaded.
        /// </summary>
        private void UpdateScenarioCombo(List<ScenarioInfo>? liveCatalog, bool load)
        {
            // The previous load result is cleared first, so a failure before the load leaves
            // _lastScenarioLoad null rather than holding an earlier result.
            _lastScenarioLoad = null;
            // m_bInit stays true while the selector is rebound, so cmbScenario_EditValueChanged
            // ignores the value changes made here and does not start an activation.
            m_bInit = true;
            try
            {
                List<ScenarioInfo> treeScenarios =
                    liveCatalog ?? AssetService.GetInstance().GetScenarioInfos();
                ScenarioTreeSelectorModel selectorModel =
                    ScenarioTreeSelectorModel.Create(treeScenarios);
                string activeScenarioId =
                    AssetService.GetInstance().AssetRegInfo!.ActiveScenario;
                // The selector model may return an id different from the stored active scenario.
                // In that case the stored value is overwritten below, so AssetRegInfo and the
                // bound selector name the same scenario before any load starts.
                string selectedId =
                    selectorModel.ResolveActiveScenarioId(activeScenarioId);
                if (!string.Equals(selectedId, activeScenarioId))
                    AssetService.GetInstance().AssetRegInfo!.ActiveScenario = selectedId;
                BindScenarioSelector(selectorModel, selectedId);
                // The load runs after binding and writing back, so it works from the resolved id
                // rather than the one first read from AssetRegInfo.
                if (load)
                    _lastScenarioLoad = _scenarioActivationService.LoadAssociatedModel(
                        liveCatalog is null
                            ? null
                            : ScenarioService.ResolveActivationTarget(liveCatalog, selectedId),
                        this);
            }
            catch (Exception ex)
            {
            }
            // The flag is reset after the try block. Because the catch block ends normally, it is
            // cleared on both the success and the exception path.
            m_bInit = false;
        }

        /// <summary>
        /// Applies a model filter that CompleteScenarioModelLoad held back. Nothing happens unless
        /// m_bNeedModelFilter is set, and the flag is cleared after filtering, so the filter runs
        /// once per pending load.
        /// </summary>
        public void UpdateMapData()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            if (ModelService.GetInstance() == null) return;

            // Whether the water or the SWMM model is filtered depends on the network kind at the
            // time of this call.
            if (m_bNeedModelFilter)
            {
                if (pAssetRegInfo.IsWater()) ModelWrapper.FilterModelData(ModelService.GetInstance().ModelInfo, null);
                else ModelWrapper.FilterModelData(ModelService.GetInstance().SWMMModelInfo, null);
                m_bNeedModelFilter = false;
            }
        }

        /// <summary>
        /// Handles a pick in the scenario combo. It does nothing while code is setting the value,
        /// while the project is closing, when the value is empty or not a string, or when it
        /// already equals the active scenario, so the same scenario is not activated again.
        /// </summary>
        private void cmbScenario_EditValueChanged(object sender, EventArgs e)
        {
            if (m_bInit || m_bProjectClosing) return;
            if (AssetService.GetInstance() == null) return;
            if (AssetService.GetInstance().AssetRegInfo == null) return;

            string activeScenario = cmbScenario.EditValue as string;
            if (string.IsNullOrEmpty(activeScenario)) return;
            if (AssetService.GetInstance().AssetRegInfo.ActiveScenario == activeScenario) return;

            // Only the name is passed, with a null ScenarioInfo, unlike the public
            // ActivateScenario below, which passes its target object.
            _scenarioActivationService.ActivateScenario(activeScenario, null, this);
        }

        /// <summary>
        /// Called by the activation service around a switch: the wait cursor is shown at the start
        /// and the default cursor is restored at the end.
        /// </summary>
        void IScenarioActivationHost.BeginScenarioSwitch() => Cursor.Current = Cursors.WaitCursor;

        void IScenarioActivationHost.EndScenarioSwitch() => Cursor.Current = Cursors.Default;

        /// <summary>
        /// Flags the current ArcGIS Pro project as having unsaved changes after a scenario switch.
        /// </summary>
        void IScenarioActivationHost.MarkScenarioProjectDirty()
        {
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        /// <summary>
        /// The null-conditional call skips the refresh when no DocWinProperty instance exists.
        /// </summary>
        void IScenarioActivationHost.RefreshScenarioProperties()
        {
            DocWinProperty.Instance?.RefreshTwinData();
        }

        /// <summary>
        /// Sends ModelService a command to redraw all map layers.
        /// </summary>
        void IScenarioActivationHost.RedrawScenario(bool force)
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
            {
                ModelCmdType = ModelCmdType.RedrawAllMap,
                AssetType = -1
            });
        }

        /// <summary>
        /// Rebuilds the editor drop-down lists from the model that is now loaded.
        /// </summary>
        void IScenarioActivationHost.UpdateScenarioComboValues() => UpdateComboValueList();

        /// <summary>
        /// Runs after the scenario's model has loaded. While m_bInit is set, as during
        /// UpdateScenarioCombo, filtering is left pending in m_bNeedModelFilter for UpdateMapData.
        /// Otherwise it filters at once and clears the flag. It then rereads units and refreshes
        /// the summary output, the model tree and the time controls, in that order.
        /// </summary>
        void IScenarioActivationHost.CompleteScenarioModelLoad(bool isWater)
        {
            m_bNeedModelFilter = true;
            // The flag is set before this check, so a load finishing during an update still leaves
            // work for UpdateMapData to find.
            if (!m_bInit)
            {
                if (isWater) ModelWrapper.FilterModelData(ModelService.GetInstance().ModelInfo, null);
                else ModelWrapper.FilterModelData(ModelService.GetInstance().SWMMModelInfo, null);
                m_bNeedModelFilter = false;
            }

            ReadUnitInfos();
            AssetModule.RefreshSummaryOutput();

            UpdateModelTree();

            UpdateTimeControls();
        }

        /// <summary>
        /// Activates the given scenario by name together with its info object, then shows the
        /// stored active scenario in the combo and returns the service's observation unchanged.
        /// </summary>
        public ScenarioActivationObservation ActivateScenario(ScenarioInfo target)
        {
            ScenarioActivationObservation observation =
                _scenarioActivationService.ActivateScenario(target.Name, target, this);
            // The earlier flag value is saved and restored in finally, so a call made while
            // m_bInit is already set leaves it set. Forcing it true keeps the combo's change
            // handler from starting a second activation.
            bool initWasSet = m_bInit;
            m_bInit = true;
            try
            {
                // The value comes from AssetRegInfo rather than target.Name, so the combo shows
                // whatever the service stored as active.
                cmbScenario.EditValue = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            }
            finally
            {
                m_bInit = initWasSet;
            }

            return observation;
        }

        /// <summary>
        /// Recomputes the custom unit lists for the current network kind from the flow unit
        /// reported by ModelWrapper.
        /// </summary>
        private void ReadUnitInfos()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            // Both lists are cleared first, so a missing CustomUnitInfo leaves both null. Only the
            // list that matches IsWater is filled; the other stays null.
            pAssetRegInfo.WaterUnitInfos = null;
            pAssetRegInfo.SWMMUnitInfos = null;

            CustomUnitInfo pCustomUnitInfo = AssetService.GetInstance().GetCustomUnitInfo();
            if (pCustomUnitInfo == null) return;
            if (pAssetRegInfo.IsWater())
            {
                FlowUnit nFlowUnit = ModelWrapper.GetFlowUnit();
                pAssetRegInfo.WaterUnitInfos = pCustomUnitInfo.GetUnitInfos(nFlowUnit);
            }
            else
            {
                SWMMFlowUnit nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                pAssetRegInfo.SWMMUnitInfos = pCustomUnitInfo.GetUnitInfos(nFlowUnit);
            }
        }

        /// <summary>
        /// Loads the model tied to the current active scenario without an explicit target and keeps
        /// the result in _lastScenarioLoad.
        /// </summary>
        public void OpenAssociatedModel()
        {
            _lastScenarioLoad = _scenarioActivationService.LoadAssociatedModel(null, this);
        }

        /// <summary>
        /// Rebuilds each EditorComboData slot from PATTERN up to but not including END, using the
        /// water or the SWMM model. It returns with the previous lists untouched when there is no
        /// registration info or no model for the current network kind.
        /// </summary>
        public void UpdateComboValueList()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return;

            if (assetRegInfo.IsWater())
            {
                WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
                if (modelInfo == null) return;

                // END is excluded, so its slot is never written by this loop.
                for (ComboDataType nType = ComboDataType.PATTERN; nType < ComboDataType.END; nType++)
                {
                    UpdateComboValueList(modelInfo, nType);
                }
            }
            else
            {
                SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (modelInfo == null) return;

                for (ComboDataType nType = ComboDataType.PATTERN; nType < ComboDataType.END; nType++)
                {
                    UpdateComboValueList(modelInfo, nType);
                }
            }
        }

        /// <summary>
        /// In the water version only PATTERN, CURVE and SurgePump build a list. For every other
        /// type vList stays null, so that type's slot is set to null. Pattern and curve lists start
        /// with an empty string followed by the model's IDs in collection order.
        /// </summary>
        private void UpdateComboValueList(WaterModelInfo pModelInfo, ComboDataType nType)
        {
            List<string> vList = null;

            switch (nType)
            {
                case ComboDataType.PATTERN:
                    vList = new List<string>();
                    vList.Add("");
                    if (pModelInfo.Patterns != null && pModelInfo.Patterns.Count > 0)
                    {
                        foreach (CyneTra.Core.Water.Pattern pattern in pModelInfo.Patterns)
                        {
                            vList.Add(pattern.ID);
                        }
                    }
                    break;
                case ComboDataType.CURVE:
                    vList = new List<string>();
                    vList.Add("");
                    if (pModelInfo.Curves != null && pModelInfo.Curves.Count > 0)
                    {
                        foreach (CyneTra.Core.Water.Curve curve in pModelInfo.Curves)
                        {
                            vList.Add(curve.ID);
                        }
                    }
                    break;
                case ComboDataType.SurgePump:
                    vList = new List<string>();
                    vList.Add("");
                    // The null-conditional call makes a missing service count the same as no
                    // files, and the built-in names below are used. When files are returned, that
                    // list is stored as it is.
                    List<string> files = AssetService.GetInstance()?.GetSurgePumpFiles();
                    if (files == null || files.Count < 1)
                    {
                        // These eight fixed entries follow the empty string when no surge pump
                        // files are available.
                        vList.Add("1_WylieStreeter_Kn_0.46");
                        vList.Add("2_Thorley_Kn_1.36");
                        vList.Add("3_Thorley_Kn_1.61");
                        vList.Add("4_Thorley_Kn_1.90");
                        vList.Add("5_Thorley_Kn_2.49");
                        vList.Add("6_WylieStreeter_Kn_2.78");
                        vList.Add("7_Thorley_Kn_3.20");
                        vList.Add("8_WylieStreeter_Kn_4.94");
                    }
                    else vList = files;
                    break;
            }
            // The slot is chosen by the enum's integer value, so ComboData must have a slot for
            // every ComboDataType value passed in.
            EditorComboData.ComboData[(int)nType] = vList;
        }

        /// <summary>
        /// In the SWMM version vList starts as a list holding one empty string. The case for the
        /// given type adds the AssetId of each item in the matching model collection; a null or
        /// empty collection leaves only the empty string.
        /// </summary>
        private void UpdateComboValueList(SWMMModelInfo pModelInfo, ComboDataType nType)
        {
            List<string> vList = new List<string>();
            vList.Add("");

            switch (nType)
            {
                case ComboDataType.PATTERN:
                    if (pModelInfo.Patterns != null && pModelInfo.Patterns.Count > 0)
                    {
                        foreach (CyneTra.Editor.SWMM.Pattern pattern in pModelInfo.Patterns)
                        {
                            vList.Add(pattern.AssetId);
                        }
                    }
                    break;
                case ComboDataType.CURVE:
                    if (pModelInfo.Curves != null && pModelInfo.Curves.Count > 0)
                    {
                        foreach (CyneTra.Editor.SWMM.Curve curve in pModelInfo.Curves)
                        {
                            vList.Add(curve.AssetId);
                        }
                    }
                    break;
                case ComboDataType.TimeSeries:
                    if (pModelInfo.TimeSeries != null && pModelInfo.TimeSeries.Count > 0)
                    {
                        foreach (TimeSeries asset in pModelInfo.TimeSeries)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Raingage:
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                    {
                        foreach (Raingage asset in pModelInfo.Raingages)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Aquifer:
                    if (pModelInfo.Aquifers != null && pModelInfo.Aquifers.Count > 0)
                    {
                        foreach (Aquifer asset in pModelInfo.Aquifers)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.SnowPack:
                    if (pModelInfo.SnowPacks != null && pModelInfo.SnowPacks.Count > 0)
                    {
                        foreach (SnowPack asset in pModelInfo.SnowPacks)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.UHGroup:
                    if (pModelInfo.UHGroups != null && pModelInfo.UHGroups.Count > 0)
                    {
                        foreach (UHGroup asset in pModelInfo.UHGroups)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.LIDControl:
                    if (pModelInfo.LIDControls != null && pModelInfo.LIDControls.Count > 0)
                    {
                        foreach (LIDControl asset in pModelInfo.LIDControls)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Street:
                    if (pModelInfo.Streets != null && pModelInfo.Streets.Count > 0)
                    {
                        foreach (Street asset in pModelInfo.Streets)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Inlet:
                    if (pModelInfo.Inlets != null && pModelInfo.Inlets.Count > 0)
                    {
                        vList = new List<string>();
                        foreach (Inlet asset in pModelInfo.Inlets)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Transect:
                    if (pModelInfo.Transects != null && pModelInfo.Transects.Count > 0)
                    {
                        vList = new List<string>();
                        foreach (Transect asset in pModelInfo.Transects)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Pollutant:
                    if (pModelInfo.Pollutants != null && pModelInfo.Pollutants.Count > 0)
                    {
                        vList = new List<string>();
                        foreach (Pollutant asset in pModelInfo.Pollutants)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Landuse:
                    if (pModelInfo.Landuses != null && pModelInfo.Landuses.Count > 0)
                    {
                        vList = new List<string>();
                        foreach (Landuse asset in pModelInfo.Landuses)
                        {
                            vList.Add(asset.AssetId);
                        }
                    }
                    break;
                case ComboDataType.END:
                    break;
            }

            // The slot is written even when no case matched, such as for END, and it then holds
            // the one-entry list.
            EditorComboData.ComboData[(int)nType] = vList;
        }
    }
}
