/*
 * Context-menu handlers for the model tree in this DocWinData control. The delete handler takes
 * the selected leaf node and works out its item ID. It picks a branch from the asset registration
 * (water or not) and from the parent node's Text or Name. Each branch asks for confirmation and
 * then removes the item, either from the in-memory model collections or through an AssetService
 * delete call. It then drops the tree node, removes the ID from the editor combo lists where the
 * item kind has one, and logs the deletion. When it finishes without returning early, it marks
 * both the digital twin and the ArcGIS project dirty. The load and save handlers act only on the
 * root node named "RunOptions" and hand off to ModelWrapper.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using DevExpress.XtraToolbox;
using CyneTra.Application;
using CyneTra.Core.SWMM;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {
        /// <summary>
        /// Deletes one model item shown as a leaf in treeViewModel. The parent node names the
        /// item's category, and the leaf's text yields its ID. Every early return happens before
        /// the dirty flags at the end are set, so a cancelled or rejected delete leaves the twin
        /// and the project unchanged.
        /// </summary>
        private void mnuTwinDelete_Click(object sender, EventArgs e)
        {
            // With nothing selected there is nothing to delete.
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            // Only leaf nodes are deletable; a node with children, such as a category header, is
            // ignored.
            if (node.Nodes.Count > 0) return;
            // A root-level node has no parent. It is therefore never deleted, and every branch
            // below can read node.Parent without a null check.
            TreeNode root = node.Parent;
            if (root == null) return;

            // The item ID comes from the node's display text through GetNodeID. An empty or null
            // result stops the delete before any prompt is shown.
            string sID = GetNodeID(node.Text);
            if (string.IsNullOrEmpty(sID)) return;

            // The registration decides which model family is live. Without it, neither branch can
            // be chosen, so the handler quits.
            AssetRegInfo assetReg = AssetService.GetInstance().AssetRegInfo;
            if (assetReg == null) return;

            // Water projects keep their items in WaterModelInfo, looked up by ID. Every other
            // project uses SWMMModelInfo, looked up by AssetId. The same parent text, such as
            // "Patterns", therefore leads to a different collection in each half.
            if (assetReg.IsWater())
            {
                // A category is recognised either by its parent's display text or by a parent Name
                // that contains the tag string. Either match is enough, so a renamed category
                // header still routes here as long as its Name keeps the tag.
                if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern") >= 0)
                {
                    // Answering anything other than Yes returns at once, with the model, the tree,
                    // the combo lists and the dirty flags all untouched.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete pattern '" + sID + "'?", "Pattern", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // The model object is fetched after the user confirms. If the model or its
                    // Patterns list is null, the model step is skipped, but the tree node and
                    // combo entry are still removed below.
                    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
                    if (modelInfo != null && modelInfo.Patterns != null)
                    {
                        // Only the first pattern whose ID equals sID is removed. If the list held
                        // two entries with that ID, the second would stay in the model.
                        CyneTra.Core.Water.Pattern item = modelInfo.Patterns.FirstOrDefault(p => p.ID == sID);
                        if (item != null)
                            modelInfo.Patterns.Remove(item);
                    }

                    // The tree node is removed whether or not a matching model item was found, so
                    // the tree can lose an entry that the model never had.
                    treeViewModel.Nodes.Remove(node);

                    //Update Water Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Pattern, sID);
                    // Each deletion is logged with its area, item kind and ID. This branch uses
                    // the MapData area.
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Pattern", sID, "Delete a Pattern.");
                }
                else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve") >= 0)
                {
                    // Curves follow the same steps as patterns: confirm, remove the first ID match
                    // from WaterModelInfo.Curves, drop the node, update the Curve combo list, then
                    // log.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete curve '" + sID + "'?", "Curve", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
                    if (modelInfo != null && modelInfo.Curves != null)
                    {
                        CyneTra.Core.Water.Curve item = modelInfo.Curves.FirstOrDefault(p => p.ID == sID);
                        if (item != null)
                            modelInfo.Curves.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Water Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Curve, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Curve", sID, "Delete a Curve.");
                }
                else if (node.Parent.Text == "MSX")
                {
                    // MSX models are not held in a local list here. Their removal is left entirely
                    // to AssetService.DeleteMSX, and no combo list is touched.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete MSX model '" + sID + "'?", "MSX", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteMSX(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.Water, LogAction.Delete, "MSX", sID, "Delete a MSX model.");
                }
                else if (node.Parent.Text == "Surge")
                {
                    // Surge models are deleted through AssetService in the same way as MSX, and
                    // the entry is logged under MapData.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete Surge model '" + sID + "'?", "Surge", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteSurge(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Surge", sID, "Delete a Surge model.");
                }
                else if (node.Parent.Text == "ATLive")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete ATLive model '" + sID + "'?", "Surge", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // ATLive models are removed through AssetService.DeleteLive and logged under
                    // the ATLive area.
                    AssetService.GetInstance().DeleteLive(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.ATLive, LogAction.Delete, "ATLive", sID, "Delete a ATLive model.");
                }
                else if (node.Parent.Text == "UDF")
                {
                    // The prompt tells the user that the zone's UDF sequences go with it. The
                    // actual removal happens inside AssetService.DeleteUDFZone.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete UDF Zone '" + sID + "' and its UDF sequences?", "UDF", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteUDFZone(sID);
                    treeViewModel.Nodes.Remove(node);
                    // This is the only branch that starts a model command after deleting: once the
                    // zone and its node are gone, a UDFAnalysis command is run through
                    // ModelService.
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.UDFAnalysis });
                    Logger.AddLog(LogArea.AT1Wizard, LogAction.Delete, "UDF", sID, "Delete a UDF zone.");
                }
                else if (node.Parent.Name == "SystemSafety") //FireFlow
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete fire flow scenario '" + sID + "'?", "Fire Flow", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // The fire flow scenario is removed through AssetService, and the entry is
                    // logged under the SystemSafety area.
                    AssetService.GetInstance().DeleteFireflowZone(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.SystemSafety, LogAction.Delete, "Fire Flow", sID, "Delete a Fire Flow scenario.");
                }
                else if (node.Parent.Name == "FireflowTest") //Fireflow Test
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete Fire Flow Test Calibration '" + sID + "'?", "Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // Fire flow test calibrations have their own AssetService delete call, but
                    // they share the Calibration log area with water calibrations.
                    AssetService.GetInstance().DeleteFireflowTest(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.Calibration, LogAction.Delete, "Calibration", sID, "Delete a Fire Flow Test Calibration.");
                }
                else if (node.Parent.Name == "WaterCalibration")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete Calibration '" + sID + "'?", "Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // Water calibrations are removed through AssetService.DeleteWaterCalibration;
                    // no local collection or combo list is involved.
                    AssetService.GetInstance().DeleteWaterCalibration(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.Calibration, LogAction.Delete, "Calibration", sID, "Delete a Calibration.");
                }
            }
            else
            {
                // This is the non-water half. Editor items here are looked up in SWMMModelInfo by
                // AssetId, not by ID, and each category that has a local list also has its own
                // ComboDataType for the combo update.
                if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern") >= 0)
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete time pattern '" + sID + "'?", "Time Pattern", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // If SWMMModelInfo or its Patterns list is null, only the tree and combo data
                    // change.
                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Patterns != null)
                    {
                        // Only the first pattern whose AssetId equals sID is removed.
                        CyneTra.Editor.SWMM.Pattern item = modelInfo.Patterns.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Patterns.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Pattern, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Pattern", sID, "Delete a Pattern.");
                }
                else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve") >= 0)
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete curve '" + sID + "'?", "Curve", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Curves != null)
                    {
                        CyneTra.Editor.SWMM.Curve item = modelInfo.Curves.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Curves.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Curve, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Curve", sID, "Delete a Curve.");
                }
                else if (node.Parent.Text == "RDII Calibration")
                {
                    // RDII calibrations are the first non-water category handled through an
                    // AssetService call instead of a local list, and they are matched by parent
                    // Text.
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete RDII Calibration '" + sID + "'?", "RDII Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // AssetService.DeleteRDIICalibration performs the removal; no combo list is
                    // updated for this category.
                    AssetService.GetInstance().DeleteRDIICalibration(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.RDIICalibration, LogAction.Delete, "RDII Calibration", sID, "Delete a RDII Calibration.");
                }
                else if (node.Parent.Name == "SubcatchCalibration")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete Calibration '" + sID + "'?", "Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteSubcatchCalibration(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.Calibration, LogAction.Delete, "Calibration", sID, "Delete a Calibration.");
                }
                else if (node.Parent.Name == "RDIISensitivity")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete RDII Sensitivity '" + sID + "'?", "Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteRDIISensitivity(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.Calibration, LogAction.Delete, "RDII Sensitivity", sID, "Delete a RDII Sensitivity.");
                }
                else if (node.Parent.Name == "TemperatureModel")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete temperature model '" + sID + "'?", "Temperature Modeling", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // Temperature models are removed through AssetService.DeleteTemperatureModel
                    // and logged under the SystemSafety area.
                    AssetService.GetInstance().DeleteTemperatureModel(sID);
                    treeViewModel.Nodes.Remove(node);
                    Logger.AddLog(LogArea.SystemSafety, LogAction.Delete, "Temperature Modeling", sID, "Delete a temperature model.");
                }
                else if (node.Parent.Text == "Time Series" || node.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0)
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete time series '" + sID + "'?", "Time Series", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.TimeSeries != null)
                    {
                        // The first time series whose AssetId matches is removed from
                        // SWMMModelInfo.TimeSeries.
                        TimeSeries item = modelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.TimeSeries.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.TimeSeries, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Time Series", sID, "Delete a Time Series.");
                }
                else if (node.Parent.Text == "Streets")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete street '" + sID + "'?", "Street", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    // Streets, inlets, transects, pollutants, land uses, aquifers, snow packs,
                    // unit hydrographs and LID controls all follow the same steps: confirm,
                    // null-check the list, remove the first AssetId match, drop the node, update
                    // the matching combo list, then log under MapData.
                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Streets != null)
                    {
                        Street item = modelInfo.Streets.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Streets.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Street, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Street", sID, "Delete a Street.");
                }
                else if (node.Parent.Text == "Inlets")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete inlet '" + sID + "'?", "Inlet", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Inlets != null)
                    {
                        Inlet item = modelInfo.Inlets.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Inlets.Remove(item);
                    }

                    // The inlet node is removed even if SWMMModelInfo.Inlets was null or held no
                    // matching entry.
                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Inlet, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Inlet", sID, "Delete a Inlet.");
                }
                else if (node.Parent.Text == "Transects")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete transect '" + sID + "'?", "Transect", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Transects != null)
                    {
                        Transect item = modelInfo.Transects.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Transects.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Transect, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Transect", sID, "Delete a Transect.");
                }
                else if (node.Parent.Text == "Pollutants")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete pollutant '" + sID + "'?", "Pollutant", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Pollutants != null)
                    {
                        Pollutant item = modelInfo.Pollutants.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Pollutants.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Pollutant, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Pollutant", sID, "Delete a Pollutant.");
                }
                else if (node.Parent.Text == "Land Uses")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete land use '" + sID + "'?", "Land Use", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Landuses != null)
                    {
                        // Land uses live in SWMMModelInfo.Landuses and use the Landuse combo type.
                        Landuse item = modelInfo.Landuses.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Landuses.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Landuse, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Landuse", sID, "Delete a Landuse.");
                }
                else if (node.Parent.Text == "Aquifers")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete aquifer '" + sID + "'?", "Aquifer", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Aquifers != null)
                    {
                        Aquifer item = modelInfo.Aquifers.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.Aquifers.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.Aquifer, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Aquifer", sID, "Delete a Aquifer.");
                }
                else if (node.Parent.Text == "Snow Packs")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete snow pack '" + sID + "'?", "Snow Pack", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.SnowPacks != null)
                    {
                        SnowPack item = modelInfo.SnowPacks.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.SnowPacks.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.SnowPack, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Snow Pack", sID, "Delete a Snow Pack.");
                }
                else if (node.Parent.Text == "Unit Hydrographs")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete unit hydrograph '" + sID + "'?", "Unit Hydrograph", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.UHGroups != null)
                    {
                        // Unit hydrographs are kept as UHGroup entries in SWMMModelInfo.UHGroups,
                        // and their combo type is UnitHydrograph.
                        UHGroup item = modelInfo.UHGroups.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.UHGroups.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.UnitHydrograph, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "Unit Hydrograph", sID, "Delete a Unit Hydrograph.");
                }
                else if (node.Parent.Text == "LID Controls")
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to delete LID control '" + sID + "'?", "LID Control", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes) return;

                    SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.LIDControls != null)
                    {
                        // LID controls are removed from SWMMModelInfo.LIDControls and logged under
                        // the short kind name "LID".
                        LIDControl item = modelInfo.LIDControls.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null)
                            modelInfo.LIDControls.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //Update Combo Data
                    EditorComboData.DeleteItem(ComboDataType.LIDControl, sID);
                    Logger.AddLog(LogArea.MapData, LogAction.Delete, "LID", sID, "Delete a LID.");
                }
            }

            // These flags are reached after any branch that did not return early, and also when
            // the parent matched no category at all; in that case nothing was deleted, yet both
            // the twin and the project are still marked dirty.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            // Marking the ArcGIS project dirty means the deletion is counted as an unsaved change
            // to the project.
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Loads run options, but only when the selected node is the top-level node named
        /// "RunOptions".
        /// </summary>
        private void mnuTwinLoad_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            TreeNode rootNode = node.Parent;
            // A node with a parent is a child entry, so the handler ignores it and acts only on
            // root nodes.
            if (rootNode != null) return; //Not Root node
            if (node.Name != "RunOptions") return;

            // The actual loading is done by ModelWrapper.LoadRunOptions; this handler only checks
            // that the right node is selected.
            ModelWrapper.LoadRunOptions();
        }

        /// <summary>
        /// Saves run options, using the same selection rule as the load handler: the node must be a
        /// root named "RunOptions".
        /// </summary>
        private void mnuTwinSave_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            TreeNode rootNode = node.Parent;
            // Child nodes are ignored here, just as they are in the load handler.
            if (rootNode != null) return; //Not Root node
            if (node.Name != "RunOptions") return;

            // The save is handed to ModelWrapper.SaveRunOptions. Unlike the delete handler, this
            // handler sets no dirty flag itself.
            ModelWrapper.SaveRunOptions();
        }
    }
}
