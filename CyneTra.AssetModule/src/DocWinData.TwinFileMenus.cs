/*
 * Handles the Delete, Load and Save items of the model tree's context menu in the DocWinData form.
 * Delete takes the selected leaf node and derives an ID from its text. It then picks a branch by
 * the parent node's Text or Name: one set of branches applies when AssetRegInfo reports a water
 * asset, and another applies in every other case. Each branch asks for confirmation, removes the
 * item either from a ModelService in-memory list or through an AssetService delete call, drops the
 * tree node, clears any combo cache entry and writes a log record. Load and Save act only on the
 * root node named RunOptions and pass the work to ModelWrapper.
 */
namespace CyneTra.AssetModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using System.Web;

    using ArcGIS.Desktop.Framework;
    using ArcGIS.Desktop.Framework.Controls;
    using ArcGIS.Desktop.Framework.Threading.Tasks;
    using ArcGIS.Desktop.Core;
    using ArcGIS.Desktop.Catalog;
    using ArcGIS.Desktop.Editing;
    using ArcGIS.Desktop.Editing.Templates;
    using ArcGIS.Desktop.Mapping;
    using ArcGIS.Desktop.Layouts;
    using ArcGIS.Core.Data;
    using ArcGIS.Core.Geometry;
    using ArcGIS.Desktop.Framework.Dialogs;

    using CyneTra.Application;
    using CyneTra.Core.Info;
    using CyneTra.Core.Water;
    using CyneTra.Editor;

        public partial class DocWinData
    {
        /// <summary>
        /// Deletes the model item shown by the selected tree node. Nothing changes until the user
        /// answers Yes. After that the order is: data store first, then the tree, then the combo
        /// cache, then the log, and last the dirty flags at the end of the method.
        /// </summary>
        private void mnuTwinDelete_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            // Only leaf entries can be deleted, so a group node that still holds child nodes is
            // left alone.
            if (node.Nodes.Count > 0) return;

            TreeNode parentNode = node.Parent;
            // Root nodes have no parent, and every branch below keys on the parent, so a root node
            // can never be deleted here.
            if (parentNode == null) return;

            // Items under the 2DModeling parent use the node text unchanged as the ID, and every
            // other node passes its text through GetNodeID first. The same rule applies in the
            // water and the non-water branches, and a null or empty result stops the delete before
            // any prompt.
            string sID = parentNode.Name == "2DModeling" ? node.Text : GetNodeID(node.Text);
            if (string.IsNullOrEmpty(sID)) return;

            // The asset registration decides which family of branches applies; without it no
            // branch can be chosen, so the method returns before asking anything.
            AssetRegInfo assetReg = AssetService.GetInstance().AssetRegInfo;
            if (assetReg == null) return;

            // Water assets use ModelInfo collections matched on ID, while the else part uses
            // SWMMModelInfo collections matched on AssetId. Within each family the branches are
            // tested in order and the first match wins, so a parent that would satisfy several
            // tests is handled only by the earliest one.
            if (assetReg.IsWater())
            {
                // A pattern node is recognised either by a parent captioned Patterns or by a
                // parent whose Name contains ATTAG_Pattern anywhere, since IndexOf returns 0 or
                // more for any position of the substring and -1 only when it is absent.
                if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern") >= 0)
                {
                    // The box offers Yes, No and Cancel, but only Yes goes on; No, Cancel or
                    // closing the box all return before any data, tree node or dirty flag is
                    // touched.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete pattern '{sID}'?", "Pattern",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    // Patterns live in the model held by ModelService, so the entry is removed
                    // from that list directly rather than through an AssetService call. A null
                    // model or list skips only this step, and the tree node is still removed.
                    var modelInfo = ModelService.GetInstance().ModelInfo;
                    if (modelInfo != null && modelInfo.Patterns != null)
                    {
                        // Only the first pattern whose ID equals sID is removed; if the list held
                        // two entries with the same ID, one would stay behind.
                        var item = modelInfo.Patterns.FirstOrDefault(p => p.ID == sID);
                        if (item != null) modelInfo.Patterns.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.Witer_TimePattern, sID);

                    // Each branch logs its own area, item kind and sID, so every completed
                    // deletion leaves one record.
                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Pattern", sID, "Delete a Pattern.");
                }
                else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve") >= 0)
                {
                    // Curves follow the same path as patterns: confirm, remove the first matching
                    // ID from ModelInfo.Curves, drop the node, clear the curve combo entry and
                    // log.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete curve '{sID}'?", "Curve",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().ModelInfo;
                    if (modelInfo != null && modelInfo.Curves != null)
                    {
                        var item = modelInfo.Curves.FirstOrDefault(p => p.ID == sID);
                        if (item != null) modelInfo.Curves.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.Witer_CurvePattern, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Curve", sID, "Delete a Curve.");
                }
                else if (node.Parent.Text == "MSX")
                {
                    // MSX, Surge, ATLive, UDF and the fire flow and calibration branches below do
                    // not edit an in-memory list here. Each hands sID to its own AssetService
                    // delete method and clears no combo cache entry.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete MSX model '{sID}'?", "MSX",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteMSX(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerMSX, LogAction.Delete, "MSX", sID, "Delete a MSX model.");
                }
                else if (node.Parent.Text == "Surge")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete Surge model '{sID}'?", "Surge",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteSurge(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Surge", sID, "Delete a Surge model.");
                }
                else if (node.Parent.Text == "ATLive")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete ATLive model '{sID}'?", "Surge",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteLive(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerLive, LogAction.Delete, "ATLive", sID, "Delete a ATLive model.");
                }
                else if (node.Parent.Text == "UDF")
                {
                    // The prompt says the zone's UDF sequences go with it; that removal is left to
                    // DeleteUDFZone, which receives only the zone ID.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete UDF Zone '{sID}' and its UDF sequences?", "UDF",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteUDFZone(sID);

                    treeViewModel.Nodes.Remove(node);
                    // After the zone and its tree node are gone, the model is sent a
                    // UDFZones_Updated command. UDF is the only branch in this method that issues
                    // a model command.
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.UDFZones_Updated });

                    Logger.AddLog(LogArea.WaterModelerFlushing, LogAction.Delete, "UDF", sID, "Delete a UDF zone.");
                }
                else if (node.Parent.Name == "SystemSafety")
                {
                    // From here on the water branches test the parent's Name rather than its Text,
                    // so these nodes are found by their internal key and not by their caption.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete fire flow scenario '{sID}'?", "Fire Flow",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteFireflowZone(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerFireFlow, LogAction.Delete, "Fire Flow", sID, "Delete a Fire Flow scenario.");
                }
                else if (node.Parent.Name == "FireflowTest")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete Fire Flow Test Calibration '{sID}'?", "Calibration",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteFireflowTest(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerCalibration, LogAction.Delete, "Calibration", sID, "Delete a Fire Flow Test Calibration.");
                }
                else if (node.Parent.Name == "WaterCalibration")
                {
                    // WaterCalibration is the last water test. A parent that matches none of the
                    // tests gets no prompt and nothing is deleted, but the method still reaches
                    // the dirty flags at the end.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete Calibration '{sID}'?", "Calibration",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteWaterCalibration(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerCalibration, LogAction.Delete, "Calibration", sID, "Delete a Calibration.");
                }
            }
            else
            {
                // The non-water family starts with 2DModeling, the same parent name that made sID
                // come straight from the node text.
                if (node.Parent.Name == "2DModeling")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete 2D model '{sID}'?", "2D Modeling",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().Delete2DModel(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "2D Model", sID, "Delete a 2D model.");
                }else if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern") >= 0)
                {
                    // Pattern deletes in this family work on SWMMModelInfo and match AssetId
                    // instead of ID, yet clear the same Witer_TimePattern combo type as the water
                    // branch.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete time pattern '{sID}'?", "Time Pattern",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Patterns != null)
                    {
                        // Only the first entry with a matching AssetId is removed; an item missing
                        // from the list does not stop the tree node from being removed.
                        var item = modelInfo.Patterns.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Patterns.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.Witer_TimePattern, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Pattern", sID, "Delete a Pattern.");
                }
                else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve") >= 0)
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete curve '{sID}'?", "Curve",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Curves != null)
                    {
                        var item = modelInfo.Curves.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Curves.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.Witer_CurvePattern, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Curve", sID, "Delete a Curve.");
                }
                else if (node.Parent.Text == "RDII Calibration")
                {
                    // RDII Calibration is matched on its caption, while SubcatchCalibration,
                    // RDIISensitivity and TemperatureModel below are matched on the parent's Name.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete RDII Calibration '{sID}'?", "RDII Calibration",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteRDIICalibration(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.Wastewater, LogAction.Delete, "RDII Calibration", sID, "Delete a RDII Calibration.");
                }else if (node.Parent.Name == "SubcatchCalibration")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete Calibration '{sID}'?", "Calibration",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteSubcatchCalibration(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerCalibration, LogAction.Delete, "Calibration", sID, "Delete a Calibration.");
                }else if (node.Parent.Name == "RDIISensitivity")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete RDII Sensitivity '{sID}'?", "Calibration",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteRDIISensitivity(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerCalibration, LogAction.Delete, "RDII Sensitivity", sID, "Delete a RDII Sensitivity.");

                }else if (node.Parent.Name == "TemperatureModel")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete temperature model '{sID}'?", "Temperature Modeling",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    AssetService.GetInstance().DeleteTemperatureModel(sID);
                    treeViewModel.Nodes.Remove(node);

                    Logger.AddLog(LogArea.WaterModelerFireFlow, LogAction.Delete, "Temperature Modeling", sID, "Delete a temperature model.");
                }else if (node.Parent.Text == "Time Series" || node.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0)
                {
                    // Time series, like patterns and curves, also accept a parent whose Name
                    // contains ATTAG_TimeSeries, so a parent with another caption still matches.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete time series '{sID}'?", "Time Series",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.TimeSeries != null)
                    {
                        var item = modelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.TimeSeries.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_TimeSeries, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Time Series", sID, "Delete a Time Series.");
                }
                else if (node.Parent.Text == "Streets")
                {
                    // Streets, Inlets, Transects, Pollutants, Land Uses, Aquifers, Snow Packs,
                    // Unit Hydrographs and LID Controls are each matched only on the parent's
                    // exact caption. Each removes the first SWMMModelInfo entry whose AssetId
                    // equals sID, then clears its own SWMM combo type.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete street '{sID}'?", "Street",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    // If SWMMModelInfo or its Streets list is null, the list step is skipped, but
                    // the node, the combo cache entry and the log are still handled.
                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Streets != null)
                    {
                        var item = modelInfo.Streets.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Streets.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_Street, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Street", sID, "Delete a Street.");
                }
                else if (node.Parent.Text == "Inlets")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete inlet '{sID}'?", "Inlet",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Inlets != null)
                    {
                        var item = modelInfo.Inlets.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Inlets.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_Inlet, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Inlet", sID, "Delete a Inlet.");
                }
                else if (node.Parent.Text == "Transects")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete transect '{sID}'?", "Transect",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Transects != null)
                    {
                        var item = modelInfo.Transects.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Transects.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_Transect, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Transect", sID, "Delete a Transect.");
                }
                else if (node.Parent.Text == "Pollutants")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete pollutant '{sID}'?", "Pollutant",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Pollutants != null)
                    {
                        var item = modelInfo.Pollutants.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Pollutants.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_Pollutant, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Pollutant", sID, "Delete a Pollutant.");
                }
                else if (node.Parent.Text == "Land Uses")
                {
                    // The caption Land Uses maps to the Landuses list and to the SWMM_LandUse
                    // combo type.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete land use '{sID}'?", "Land Use",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Landuses != null)
                    {
                        var item = modelInfo.Landuses.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Landuses.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_LandUse, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Landuse", sID, "Delete a Landuse.");
                }
                else if (node.Parent.Text == "Aquifers")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete aquifer '{sID}'?", "Aquifer",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.Aquifers != null)
                    {
                        var item = modelInfo.Aquifers.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.Aquifers.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_Aquifer, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Aquifer", sID, "Delete a Aquifer.");
                }
                else if (node.Parent.Text == "Snow Packs")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete snow pack '{sID}'?", "Snow Pack",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.SnowPacks != null)
                    {
                        var item = modelInfo.SnowPacks.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.SnowPacks.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_SnowPack, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Snow Pack", sID, "Delete a Snow Pack.");
                }
                else if (node.Parent.Text == "Unit Hydrographs")
                {
                    // Unit hydrographs are held in the UHGroups list and cleared from the
                    // SWMM_UnitHydrograph combo type.
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete unit hydrograph '{sID}'?", "Unit Hydrograph",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.UHGroups != null)
                    {
                        var item = modelInfo.UHGroups.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.UHGroups.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_UnitHydrograph, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "Unit Hydrograph", sID, "Delete a Unit Hydrograph.");
                }
                else if (node.Parent.Text == "LID Controls")
                {
                    var dr = System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete LID control '{sID}'?", "LID Control",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                    if (dr != System.Windows.Forms.DialogResult.Yes) return;

                    var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (modelInfo != null && modelInfo.LIDControls != null)
                    {
                        var item = modelInfo.LIDControls.FirstOrDefault(p => p.AssetId == sID);
                        if (item != null) modelInfo.LIDControls.Remove(item);
                    }

                    treeViewModel.Nodes.Remove(node);

                    //UI Cache
                    EditorComboData.DeleteItem(ComboDataType.SWMM_LIDControl, sID);

                    Logger.AddLog(LogArea.WaterModeling, LogAction.Delete, "LID", sID, "Delete a LID.");
                }

            }
            // Reached after any completed branch and also when the parent matches no branch. It
            // marks the twin data as changed and sets the current ArcGIS Pro project dirty, so the
            // project reports unsaved changes.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Loads run options only when the selected node is a root node, one with no parent, named
        /// RunOptions; any other selection does nothing.
        /// </summary>
        private void mnuTwinLoad_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            TreeNode parentNode = node.Parent;
            if (parentNode != null)
                return;

            if (node.Name != "RunOptions")
                return;

            // All loading work happens in ModelWrapper.LoadRunOptions; this handler only checks
            // the selection.
            ModelWrapper.LoadRunOptions();
        }

        /// <summary>
        /// Saves run options under the same rule as the load handler: the selection must be the
        /// root node named RunOptions.
        /// </summary>
        private void mnuTwinSave_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewModel.SelectedNode;
            if (node == null) return;
            TreeNode parentNode = node.Parent;
            if (parentNode != null)
                return;

            if (node.Name != "RunOptions")
                return;

            // All saving work happens in ModelWrapper.SaveRunOptions, and no dirty flag is changed
            // here.
            ModelWrapper.SaveRunOptions();

        }
    }
}
