using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    public partial class DocWinData
    {
        /// <summary>
        /// RDIISensitivity 대상 파일 목록을 갱신하여 treeViewModel에 반영합니다.
        /// </summary>
        private void UpdateRDIISensitivityTree()
        {
            try
            {
                // Only a category root already placed in the tree is filled; if it is absent the
                // method does nothing rather than creating it.
                if (!this.treeViewModel.Nodes.ContainsKey("RDIISensitivity")) return;
                TreeNode model = this.treeViewModel.Nodes["RDIISensitivity"];
                if (model == null) return;
                // Clearing first lets this method run on every model refresh without stacking
                // duplicate children.
                model.Nodes.Clear();

                // A null or empty list leaves the category with no children, because the clear
                // above has already run. Any exception raised here or below ends the method
                // without passing the exception on.
                List<string> list = AssetService.GetInstance().GetRDIISensitivityFiles();
                if (list != null && list.Count > 0)
                {
                    foreach (string id in list)
                    {
                        if (string.IsNullOrEmpty(id)) continue;
                        string safeId = id;
                        // The key is the category name plus the id (for example "RDIISensitivity"
                        // + "A1" gives "RDIISensitivityA1"), the visible text is the bare id, and
                        // the same image index is passed for the normal and selected states.
                        model.Nodes.Add("RDIISensitivity" + id, safeId, 49, 49);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds the FireflowTest category from AssetService.GetFireflowTestFiles, following the
        /// same clear, skip-empty and prefix-key steps as UpdateRDIISensitivityTree.
        /// </summary>
        private void UpdateFireflowTestTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("FireflowTest")) return;
                TreeNode model = this.treeViewModel.Nodes["FireflowTest"];
                if (model == null) return;
                model.Nodes.Clear();

                List<string> list = AssetService.GetInstance().GetFireflowTestFiles();
                if (list != null && list.Count > 0)
                {
                    foreach (string id in list)
                    {
                        if (string.IsNullOrEmpty(id)) continue;
                        string safeId = id;
                        model.Nodes.Add("FireflowTest" + id, safeId, 71, 71);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds the WaterCalibration category from AssetService.GetWaterCalibrationFiles in the
        /// same way, with keys of the form "WaterCalibration" + id.
        /// </summary>
        private void UpdateWaterCalibrationTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("WaterCalibration")) return;
                TreeNode model = this.treeViewModel.Nodes["WaterCalibration"];
                if (model == null) return;
                model.Nodes.Clear();

                List<string> list = AssetService.GetInstance().GetWaterCalibrationFiles();
                if (list != null && list.Count > 0)
                {
                    foreach (string id in list)
                    {
                        if (string.IsNullOrEmpty(id)) continue;
                        string safeId = id;
                        model.Nodes.Add("WaterCalibration" + id, safeId, 67, 67);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends one node to the SubcatchCalibration category, or does nothing if that category
        /// is not in the tree. It neither clears the category nor checks for an existing key, so
        /// passing an id that is already listed adds a second node with the same key.
        /// </summary>
        public void AddSubcatchCalibrationToTree(string sID)
        {
            TreeNode model = this.treeViewModel.Nodes["SubcatchCalibration"];
            if (model == null) return;
            model.Nodes.Add("SubcatchCalibration" + sID, sID, 67, 67);
        }

        /// <summary>
        /// Appends a single FireflowTest node with the same key and image index that
        /// UpdateFireflowTestTree uses, so the node matches what a later full rebuild would
        /// produce.
        /// </summary>
        public void AddFireflowTestToTree(string sID)
        {
            TreeNode model = this.treeViewModel.Nodes["FireflowTest"];
            if (model == null) return;
            model.Nodes.Add("FireflowTest" + sID, sID, 71, 71);
        }

        /// <summary>
        /// Appends a single WaterCalibration node keyed and imaged like the ones
        /// UpdateWaterCalibrationTree builds.
        /// </summary>
        public void AddWaterCalibrationToTree(string sID)
        {
            TreeNode model = this.treeViewModel.Nodes["WaterCalibration"];
            if (model == null) return;
            model.Nodes.Add("WaterCalibration" + sID, sID, 67, 67);
        }
        /// <summary>
        /// TemperatureModel 대상 파일 목록을 갱신하여 treeViewModel에 반영합니다.
        /// </summary>
        private void UpdateTemperatureModelTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("TemperatureModel")) return;
                TreeNode model = this.treeViewModel.Nodes["TemperatureModel"];
                if (model == null) return;
                model.Nodes.Clear();

                List<string> list = AssetService.GetInstance().GetTemperatureModelFiles();
                if (list != null && list.Count > 0)
                {
                    foreach (string id in list)
                    {
                        if (string.IsNullOrEmpty(id)) continue;
                        string safeId = id;
                        // Keys follow the same category-plus-id pattern as the other file
                        // categories, so code that reads node keys can strip the
                        // "TemperatureModel" prefix to get the id back.
                        model.Nodes.Add("TemperatureModel" + id, safeId, 52, 52);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Searches only the direct children of pRootNode for the folder node of one tag and
        /// returns null when none matches or the root has no children. Both sides are upper-cased,
        /// so the match ignores case in both the root name and the tag.
        /// </summary>
        private TreeNode GetTagNode(TreeNode pRootNode, string sTag)
        {
            if (pRootNode == null || pRootNode.Nodes == null || pRootNode.Nodes.Count < 1) return null;
            string sRoot = pRootNode.Name.ToUpper();
            for (int i = 0; i < pRootNode.Nodes.Count; i++)
            {
                TreeNode node = pRootNode.Nodes[i];
                if (node == null) continue;
                // Example: with root name "Pattern" and tag "Day", the target is
                // "ATTAG_PATTERN_DAY", which matches a folder created with key
                // "ATTAG_Pattern_Day". Tags "day" and "Day" therefore share one folder, whose text
                // is the spelling of whichever item created it first.
                if (node.Name.ToUpper() == "ATTAG_" + sRoot + "_" + sTag.ToUpper()) return node;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the Pattern category from the water model's patterns when bIsWater is true, or
        /// from the SWMM model's patterns otherwise; the two branches differ only in the element
        /// type and in using ID versus AssetId.
        /// </summary>
        public void RefreshPatternTree(bool bIsWater)
        {
            TreeNode model = this.treeViewModel.Nodes["Pattern"];
            if (model == null) return;

            // The category is cleared before the model info is checked, so a missing model or
            // pattern list leaves it empty instead of showing stale entries.
            model.Nodes.Clear();
            if (bIsWater)
            {
                WaterModelInfo info = ModelService.GetInstance().ModelInfo;
                if (info == null || info.Patterns == null) return;
                // OrderByDescending on a bool puts tagged patterns (true) ahead of untagged ones,
                // then sorts by tag and then by ID. As a result every tag folder is added before
                // any untagged leaf, and folders stay above loose patterns in the tree.
                var sorted = info.Patterns.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.ID);
                foreach (CyneTra.Core.Water.Pattern pattern in sorted)
                {
                    if (!string.IsNullOrEmpty(pattern.Tag))
                    {
                        TreeNode tagNode = GetTagNode(model, pattern.Tag);
                        // A folder is created only the first time a tag is seen, with key
                        // "ATTAG_Pattern_" + tag, which is the name GetTagNode looks for on later
                        // items with the same tag.
                        if (tagNode == null) tagNode = model.Nodes.Add("ATTAG_Pattern_" + pattern.Tag, pattern.Tag, 65, 65);

                        // The node text appends the description only when it holds visible
                        // characters: ID "P1" with description "Daily" shows "P1, Daily", while a
                        // blank description shows just "P1".
                        tagNode.Nodes.Add("Pattern" + pattern.ID, pattern.ID + (string.IsNullOrWhiteSpace(pattern.Description) ? "" : ", " + pattern.Description), 12, 12);
                    }
                    else
                    {
                        model.Nodes.Add("Pattern" + pattern.ID, pattern.ID + (string.IsNullOrWhiteSpace(pattern.Description) ? "" : ", " + pattern.Description), 12, 12);
                    }

                }
            }
            else
            {
                // The SWMM branch reads the same Tag and Description fields but identifies
                // patterns by AssetId, which it uses for the sort, the key and the text.
                SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
                if (info == null || info.Patterns == null) return;
                var sorted = info.Patterns.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.AssetId);
                foreach (CyneTra.Editor.SWMM.Pattern pattern in sorted)
                {
                    if (!string.IsNullOrEmpty(pattern.Tag))
                    {
                        TreeNode tagNode = GetTagNode(model, pattern.Tag);
                        if (tagNode == null) tagNode = model.Nodes.Add("ATTAG_Pattern_" + pattern.Tag, pattern.Tag, 65, 65);

                        tagNode.Nodes.Add("Pattern" + pattern.AssetId, pattern.AssetId + (string.IsNullOrWhiteSpace(pattern.Description) ? "" : ", " + pattern.Description), 12, 12);
                    }
                    else
                    {
                        model.Nodes.Add("Pattern" + pattern.AssetId, pattern.AssetId + (string.IsNullOrWhiteSpace(pattern.Description) ? "" : ", " + pattern.Description), 12, 12);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the Curve category with the same tagged-first grouping as RefreshPatternTree,
        /// drawing on the water model's curves or the SWMM model's curves depending on bIsWater.
        /// </summary>
        public void RefreshCurveTree(bool bIsWater)
        {
            TreeNode model = this.treeViewModel.Nodes["Curve"];
            if (model == null) return;

            model.Nodes.Clear();

            if (bIsWater)
            {
                WaterModelInfo info = ModelService.GetInstance().ModelInfo;
                if (info == null || info.Curves == null) return;
                var sorted = info.Curves.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.ID);
                foreach (CyneTra.Core.Water.Curve curve in sorted)
                {
                    // The display text is built once per curve and used for both the tagged and
                    // the untagged case: "C1" with description "Pump" becomes "C1, Pump".
                    string sDesc = string.IsNullOrWhiteSpace(curve.Description) ? curve.ID : curve.ID + ", " + curve.Description;

                    if (!string.IsNullOrEmpty(curve.Tag))
                    {
                        TreeNode tagNode = GetTagNode(model, curve.Tag);
                        if (tagNode == null)
                        {
                            tagNode = model.Nodes.Add("ATTAG_Curve_" + curve.Tag, curve.Tag, 65, 65);
                        }
                        tagNode.Nodes.Add("Curve" + curve.ID, sDesc, 13, 13);
                    }
                    else
                    {
                        model.Nodes.Add("Curve" + curve.ID, sDesc, 13, 13);
                    }
                }
            }
            else
            {
                // The SWMM curves are keyed and labelled by AssetId, while the water curves use
                // ID.
                SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
                if (info == null || info.Curves == null) return;
                var sorted = info.Curves.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.AssetId);
                foreach (CyneTra.Editor.SWMM.Curve curve in sorted)
                {
                    string sDesc = string.IsNullOrWhiteSpace(curve.Description) ? curve.AssetId : curve.AssetId + ", " + curve.Description;
                    if (!string.IsNullOrEmpty(curve.Tag))
                    {
                        TreeNode tagNode = GetTagNode(model, curve.Tag);
                        if (tagNode == null)
                        {
                            tagNode = model.Nodes.Add("ATTAG_Curve_" + curve.Tag, curve.Tag, 65, 65);
                        }
                        tagNode.Nodes.Add("Curve" + curve.AssetId, sDesc, 13, 13);
                    }
                    else
                    {
                        model.Nodes.Add("Curve" + curve.AssetId, sDesc, 13, 13);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the TimeSeries category from the SWMM model only, grouped under tag folders
        /// like patterns and curves. The node text is the bare AssetId with no description.
        /// </summary>
        public void RefreshTimeseriesTree()
        {
            TreeNode model = this.treeViewModel.Nodes["TimeSeries"];
            if (model == null) return;

            model.Nodes.Clear();

            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null || info.TimeSeries == null) return;
            var sorted = info.TimeSeries.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.AssetId);
            foreach (CyneTra.Editor.SWMM.TimeSeries timeSeries in sorted)
            {
                if (!string.IsNullOrEmpty(timeSeries.Tag))
                {
                    TreeNode tagNode = GetTagNode(model, timeSeries.Tag);
                    if (tagNode == null) tagNode = model.Nodes.Add("ATTAG_TimeSeries_" + timeSeries.Tag, timeSeries.Tag, 65, 65);

                    tagNode.Nodes.Add("TimeSeries" + timeSeries.AssetId, timeSeries.AssetId, 37, 37);
                }
                else
                {
                    model.Nodes.Add("TimeSeries" + timeSeries.AssetId, timeSeries.AssetId, 37, 37);
                }
            }

        }

        /// <summary>
        /// Refreshes every model-data category for the current registration: water models get
        /// pattern, curve and water analysis categories, and any other model is handled as SWMM. It
        /// returns before touching the tree if ModelService or the asset registration info is
        /// unavailable.
        /// </summary>
        public void UpdateModelTree()
        {
            if (ModelService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // BeginUpdate holds back repainting while many nodes are cleared and added. The
            // matching EndUpdate is in the finally block, so the early return for missing SWMM
            // info still resumes drawing.
            this.treeViewModel.BeginUpdate();
            try
            {
                // Which list of categories gets refreshed depends only on pRegInfo.IsWater(); the
                // other branch's categories are left as they are.
                if (pRegInfo.IsWater())
                {
                    RefreshPatternTree(true);
                    RefreshCurveTree(true);

                    UpdateFireflowTree();
                    UpdateMSXTree();
                    UpdateUDFTree();
                    UpdateSurgeTree();
                    UpdateATLiveTree();
                    UpdateWaterCalibrationTree();
                    UpdateFireflowTestTree();
                }
                else
                {
                    // Update2DModelTree runs before the SWMM info check, so it is refreshed even
                    // when the SWMM model info is null. The return that follows skips every SWMM
                    // category below, including the RDII and temperature trees.
                    Update2DModelTree();

                    SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
                    if (info == null) return;

                    // Each Hydrology subcategory is looked up by key and, if present, cleared and
                    // refilled with one node per element, keyed by the subcategory name plus
                    // AssetId.
                    TreeNode pHydTreeNode = this.treeViewModel.Nodes["Hydrology"];
                    if (pHydTreeNode != null)
                    {
                        TreeNode pChildTreeNode = pHydTreeNode.Nodes["HydrologyAquifer"];//Hydrology Aquifer
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Aquifers != null)
                            {
                                foreach (Aquifer pElement in info.Aquifers)
                                {
                                    pChildTreeNode.Nodes.Add("HydrologyAquifer" + pElement.AssetId, pElement.AssetId, 28, 28);
                                }
                            }
                        }

                        pChildTreeNode = pHydTreeNode.Nodes["HydrologySnowPack"];//Hydrology Snow pack
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.SnowPacks != null)
                            {
                                foreach (SnowPack pElement in info.SnowPacks)
                                {
                                    pChildTreeNode.Nodes.Add("HydrologySnowPack" + pElement.AssetId, pElement.AssetId, 29, 29);
                                }
                            }
                        }

                        pChildTreeNode = pHydTreeNode.Nodes["HydrologyUnitHydrograph"];//Hydrology Unit hydrograph
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.UHGroups != null)
                            {
                                foreach (UHGroup pElement in info.UHGroups)
                                {
                                    pChildTreeNode.Nodes.Add("HydrologyUnitHydrograph" + pElement.AssetId, pElement.AssetId, 30, 30);
                                }
                            }
                        }

                        pChildTreeNode = pHydTreeNode.Nodes["HydrologyLIDControl"];//Hydrology LID Control
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.LIDControls != null)
                            {
                                foreach (LIDControl pElement in info.LIDControls)
                                {
                                    pChildTreeNode.Nodes.Add("HydrologyLIDControl" + pElement.AssetId, pElement.AssetId, 31, 31);
                                }
                            }
                        }
                    }

                    // Street, inlet and transect lists fill the Hydraulic subcategories the same
                    // way, each subcategory using its own fixed image index.
                    TreeNode pHydraulicTreeNode = this.treeViewModel.Nodes["Hydraulic"];
                    if (pHydraulicTreeNode != null)
                    {
                        TreeNode pChildTreeNode = pHydraulicTreeNode.Nodes["HydraulicStreet"];
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Streets != null)
                            {
                                foreach (Street pElement in info.Streets)
                                {
                                    pChildTreeNode.Nodes.Add("HydraulicStreet" + pElement.AssetId, pElement.AssetId, 32, 32);
                                }
                            }
                        }

                        pChildTreeNode = pHydraulicTreeNode.Nodes["HydraulicInlet"];
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Inlets != null)
                            {
                                foreach (Inlet pElement in info.Inlets)
                                {
                                    pChildTreeNode.Nodes.Add("HydraulicInlet" + pElement.AssetId, pElement.AssetId, 33, 33);
                                }
                            }
                        }

                        pChildTreeNode = pHydraulicTreeNode.Nodes["HydraulicTransect"];
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Transects != null)
                            {
                                foreach (Transect pElement in info.Transects)
                                {
                                    pChildTreeNode.Nodes.Add("HydraulicTransect" + pElement.AssetId, pElement.AssetId, 34, 34);
                                }
                            }
                        }
                    }

                    // Pollutants and land uses fill the Quality subcategories, again keyed by
                    // subcategory name plus AssetId.
                    TreeNode pQualityTreeNode = this.treeViewModel.Nodes["Quality"];
                    if (pQualityTreeNode != null)
                    {
                        TreeNode pChildTreeNode = pQualityTreeNode.Nodes["QualityPollutant"];
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Pollutants != null)
                            {
                                foreach (Pollutant pElement in info.Pollutants)
                                {
                                    pChildTreeNode.Nodes.Add("QualityPollutant" + pElement.AssetId, pElement.AssetId, 35, 35);
                                }
                            }
                        }

                        pChildTreeNode = pQualityTreeNode.Nodes["QualityLanduse"];
                        if (pChildTreeNode != null)
                        {
                            pChildTreeNode.Nodes.Clear();
                            if (info.Landuses != null)
                            {
                                foreach (Landuse pElement in info.Landuses)
                                {
                                    pChildTreeNode.Nodes.Add("QualityLanduse" + pElement.AssetId, pElement.AssetId, 36, 36);
                                }
                            }
                        }
                    }
                    // The tagged SWMM lists and the file-based categories are refreshed only after
                    // the element categories above, and only if the SWMM info null check passed.
                    RefreshTimeseriesTree();
                    RefreshPatternTree(false);
                    RefreshCurveTree(false);
                    UpdateRDIITree();
                    UpdateRDIISensitivityTree();
                    UpdateSubcatchRDIITree();
                    UpdateTemperatureModelTree();
                }
            }
            finally
            {
                this.treeViewModel.EndUpdate();
            }
        }

        /// <summary>
        /// Refills the time combo through ModelWrapper.PopulateTimeCombo, then sizes trackTime so
        /// that each track position matches one combo index.
        /// </summary>
        public void UpdateTimeControls()
        {
            ModelWrapper.PopulateTimeCombo(this.cmbTime, false);
            this.trackTime.Minimum = 0;
            // With 25 time entries the range is 0 to 24; with an empty combo Maximum is set to 0
            // so it never falls below Minimum.
            if (this.cmbTime.Items.Count > 0)
                this.trackTime.Maximum = this.cmbTime.Items.Count - 1;
            else
                this.trackTime.Maximum = 0;
        }
    }
}
