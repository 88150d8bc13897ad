/*
 * Handles the context-menu and keyboard commands of a document window with two trees:
 * treeViewModel for the model or twin, and treeViewData for asset risk and inspection data. Copy
 * looks up the selected model object and places it on the clipboard as indented JSON. Paste maps
 * the selected node to an AssetIDType, rebuilds the object from the clipboard JSON and stores it
 * in the active model. GetObjectByID, SetObject and ReadObject pick the water or SWMM model from
 * the registry's IsWater flag. Risk and inspection handlers reduce node text with the "(Active)"
 * marker and pass the resulting name to dialogs or runners.
 */
using System;
using System.Windows.Forms;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class DocWinData
    {
        #region /// TREE VIEW MODLE CONTEXT MENU EVENT
        //================================================================================================
        private void mnuTwinHeaderTable_Click(object sender, EventArgs e)
        {
            // GetTwinTreeNodeType decides which command runs; an empty result means the selection
            // has no twin table, so nothing runs and no dirty flag is set.
            string strType = GetTwinTreeNodeType();
            if (string.IsNullOrEmpty(strType)) return;

            if (strType == "Pattern")
            {
                // Pattern nodes open the multiplier table, while the detail-table handler below
                // opens the full pattern editor for the same node type.
                ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo()
                { ModelCmdType = Core.Water.ModelCmdType.ModelCmdModifyPatternMultiplierTable });

                // Both the twin flag on the asset service and the ArcGIS project dirty state are
                // set once the command returns; the result of RunModelCmd is not checked.
                AssetService.GetInstance().IsDigitalTwinDirty = true;
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
            else if (strType == "HydrologyUnitHydrograph")
            {
                // Unit hydrograph nodes use a different command here than in the detail-table
                // handler, which sends ModelCmdEditUnitHydrographUH.
                ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo()
                { ModelCmdType = Core.Water.ModelCmdType.ModelCmdEditUnitHydrograph });

                AssetService.GetInstance().IsDigitalTwinDirty = true;
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }

        //================================================================================================
        private void mnuTwinDetailTable_Click(object sender, EventArgs e)
        {
            string strType = GetTwinTreeNodeType();
            if (string.IsNullOrEmpty(strType)) return;

            // Uses the same node types as the header-table handler but sends the detail commands:
            // ModelCmdEditPatterns for patterns and ModelCmdEditUnitHydrographUH for unit
            // hydrographs.
            if (strType == "Pattern")
            {
                ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo()
                { ModelCmdType = Core.Water.ModelCmdType.ModelCmdEditPatterns });

                AssetService.GetInstance().IsDigitalTwinDirty = true;
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
            else if (strType == "HydrologyUnitHydrograph")
            {
                ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo()
                { ModelCmdType = Core.Water.ModelCmdType.ModelCmdEditUnitHydrographUH });

                AssetService.GetInstance().IsDigitalTwinDirty = true;
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }

        //================================================================================================
        private void mnuTwinClearResults_Click(object sender, EventArgs e)
        {
            string strType = GetTwinTreeNodeType();
            if (string.IsNullOrEmpty(strType)) return;

            // Only MSX nodes react. Unlike the table edits, this path marks only the project dirty
            // and leaves IsDigitalTwinDirty unchanged.
            if (strType == "MSX")
            {
                CyneTra.AssetModule.MSX.MSXUtl.ClearMSXOutputResults();
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }

        //================================================================================================
        private void DocWinData_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this, 10);
        }

        #endregion

        #region /// MENU FUNCTION PROCESS
        //Asset --------------------------
        private void mnuAssetRefresh_Click(object sender, System.EventArgs e)
        {
            RefreshAssetTree();
        }


        //Model --------------------------
        private void mnuRefresh_Click(object sender, System.EventArgs e)
        {
            UpdateSelectionControls();
        }


        //Twin --------------------------
        private object GetObjectByID(CyneTra.Core.Info.AssetIDType nType, string sID)
        {
            // The asset service must exist; without it the lookup yields null, and the copy
            // handler then leaves the clipboard empty.
            if (CyneTra.Application.AssetService.GetInstance() == null) return null;

            CyneTra.Core.Info.AssetRegInfo assetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // A water registry searches the water model; every other registry is treated as SWMM.
            if (assetReg.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                // A model that is not loaded gives null rather than an exception, so callers only
                // need a null check.
                if (modelInfo == null) return null;
                return modelInfo.GetObjectByID(nType, sID);
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (modelInfo == null) return null;
                return modelInfo.GetObjectByID(nType, sID);
            }
        }

        //Twin --------------------------
        private bool SetObject(CyneTra.Core.Info.AssetIDType nType, object pObj)
        {
            // Mirrors GetObjectByID, but reports failure as false. The paste handler stops on
            // false before it refreshes the tree or sets any dirty flag.
            if (CyneTra.Application.AssetService.GetInstance() == null) return false;

            CyneTra.Core.Info.AssetRegInfo assetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (assetReg.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (modelInfo == null) return false;
                return modelInfo.SetObject(nType, pObj);
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (modelInfo == null) return false;
                return modelInfo.SetObject(nType, pObj);
            }
        }

        //Twin --------------------------
        private object ReadObject(CyneTra.Core.Info.AssetIDType nType, string sJson)
        {
            // Parsing uses static ReadObject methods, so a loaded model instance is not needed,
            // only the service and its registry.
            if (CyneTra.Application.AssetService.GetInstance() == null) return null;

            CyneTra.Core.Info.AssetRegInfo assetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (assetReg.IsWater())
            {
                return CyneTra.Core.Water.WaterModelInfo.ReadObject(nType, sJson);
            }
            else
            {
                return CyneTra.Core.SWMM.SWMMModelInfo.ReadObject(nType, sJson);
            }
        }

        //Twin --------------------------
        private void PasteObject(CyneTra.Core.Info.AssetIDType nType)
        {
        }

        //Twin --------------------------
        private void mnuTwinCopy_Click(object sender, EventArgs e)
        {
            // Copy works on the model tree and needs an item node whose parent is a group node.
            TreeNode curTreeNode = this.treeViewModel.SelectedNode;
            if (curTreeNode == null) return;

            // The clipboard is cleared before any check. If the selection is a root node, has no
            // ID, or sits under an unknown group, the clipboard ends up empty and old content is
            // not kept.
            System.Windows.Forms.Clipboard.Clear();

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null) return;

            // GetNodeID extracts the object ID from the node's display text, and an empty ID stops
            // the copy.
            string sID = GetNodeID(curTreeNode.Text);
            if (string.IsNullOrEmpty(sID)) return;

            object pObj = null;
            // The first three groups are matched by display text or by an "ATTAG_..." substring in
            // the group's Name. The SWMM groups are matched by display text only. For example, a
            // node under a group with Text "Curves" is looked up as a Curve.
            if (curTreeNode.Parent.Text == "Patterns" || curTreeNode.Parent.Name.IndexOf("ATTAG_Pattern_") >= 0)
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Pattern, sID);
            }
            else if (curTreeNode.Parent.Text == "Curves" || curTreeNode.Parent.Name.IndexOf("ATTAG_Curve_") >= 0)
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Curve, sID);
            }
            else if (curTreeNode.Parent.Text == "Time Series" || curTreeNode.Parent.Name.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.TimeSeries, sID);
            }
            else if (curTreeNode.Parent.Text == "Streets") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Street, sID);
            }
            else if (curTreeNode.Parent.Text == "Inlets") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Inlet, sID);
            }
            else if (curTreeNode.Parent.Text == "Transects") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Transect, sID);
            }
            else if (curTreeNode.Parent.Text == "Pollutants") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Pollutant, sID);
            }
            else if (curTreeNode.Parent.Text == "Land Uses") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.LandUse, sID);
            }
            else if (curTreeNode.Parent.Text == "Aquifers") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.Aquifer, sID);
            }
            else if (curTreeNode.Parent.Text == "Snow Packs") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.SnowPack, sID);
            }
            else if (curTreeNode.Parent.Text == "Unit Hydrographs") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.UnitHydrograph, sID);
            }
            else if (curTreeNode.Parent.Text == "LID Controls") //SWMM
            {
                pObj = GetObjectByID(Core.Info.AssetIDType.LIDControl, sID);
            }

            // pObj stays null when no group matched or the lookup failed, so only a found object
            // is serialized, as indented JSON.
            if (pObj != null) System.Windows.Forms.Clipboard.SetText(Newtonsoft.Json.JsonConvert.SerializeObject(pObj, Newtonsoft.Json.Formatting.Indented));
        }

        //Twin --------------------------
        private void mnuTwinPaste_Click(object sender, EventArgs e)
        {
            // Paste needs text on the clipboard and a selected node in the model tree.
            if (!System.Windows.Forms.Clipboard.ContainsText()) return;

            TreeNode curTreeNode = this.treeViewModel.SelectedNode;
            if (curTreeNode == null) return;

            string sJson = System.Windows.Forms.Clipboard.GetText();
            if (string.IsNullOrEmpty(sJson)) return;

            // Paste uses node Name keys such as "Pattern" or "HydraulicStreet", while copy uses
            // parent display texts such as "Patterns" or "Streets". A new object type has to be
            // added to both tables.
            string sType = "";
            TreeNode parentTreeNode = curTreeNode.Parent;
            // A root node supplies its own Name. A child normally supplies its parent's Name, so
            // pasting onto an existing item targets that item's group.
            if (parentTreeNode == null)
            {
                sType = curTreeNode.Name;
            }
            else
            {
                sType = curTreeNode.Parent.Name;
                // Children of the category groups "Hydraulic", "Quality" and "Hydrology" are
                // themselves type groups, so their own Name is used. For example, selecting
                // "HydrologyAquifer" under "Hydrology" gives sType "HydrologyAquifer", which maps
                // to Aquifer.
                if (sType == "Hydraulic" || sType == "Quality" || sType == "Hydrology") sType = curTreeNode.Name;
            }       
            if (string.IsNullOrEmpty(sType)) return;

            object pObj = null;
            CyneTra.Core.Info.AssetIDType nType = Core.Info.AssetIDType.Unknown;
            // Matching uses the exact Name or, for patterns, curves and time series, an
            // "ATTAG_..." substring. A group named "ATTAG_Pattern_A" therefore maps to Pattern.
            if (sType == "Pattern" || sType.IndexOf("ATTAG_Pattern_") >= 0)
            {
                nType = Core.Info.AssetIDType.Pattern;
            }
            else if (sType == "Curve" || sType.IndexOf("ATTAG_Curve_") >= 0)
            {
                nType = Core.Info.AssetIDType.Curve;
            }
            else if (sType == "TimeSeries" || sType.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                nType = Core.Info.AssetIDType.TimeSeries;
            }
            else if (sType == "HydraulicStreet")
            {
                nType = Core.Info.AssetIDType.Street;
            }
            else if (sType == "HydraulicInlet")
            {
                nType = Core.Info.AssetIDType.Inlet;
            }
            else if (sType == "HydraulicTransect")
            {
                nType = Core.Info.AssetIDType.Transect;
            }
            else if (sType == "QualityPollutant")
            {
                nType = Core.Info.AssetIDType.Pollutant;
            }
            else if (sType == "QualityLanduse")
            {
                nType = Core.Info.AssetIDType.LandUse;
            }
            else if (sType == "HydrologyAquifer")
            {
                nType = Core.Info.AssetIDType.Aquifer;
            }
            else if (sType == "HydrologySnowPack")
            {
                nType = Core.Info.AssetIDType.SnowPack;
            }
            else if (sType == "HydrologyUnitHydrograph")
            {
                nType = Core.Info.AssetIDType.UnitHydrograph;
            }
            else if (sType == "HydrologyLIDControl")
            {
                nType = Core.Info.AssetIDType.LIDControl;
            }

            // If no name matched, nType is still Unknown here and is passed on as is. A null
            // result from ReadObject ends the paste.
            pObj = ReadObject(nType, sJson);
            if (pObj == null) return;

            // The order is: parse, store, refresh the tree, then mark dirty. A failure at parse or
            // store returns before the tree or the dirty flags change.
            if (!SetObject(nType, pObj)) return;

            UpdateModelTree();

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        //Twin --------------------------
        private void treeViewModel_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C and Ctrl+V call the menu handlers directly. Setting Handled stops the tree
            // from processing the key any further.
            if (e.Control && (e.KeyCode == Keys.C))
            {
                mnuTwinCopy_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Control && (e.KeyCode == Keys.V))
            {
                mnuTwinPaste_Click(sender, e);
                e.Handled = true;
            }
        }

        //Risk Data ----------------------                
        private void mnuAssetSensitivity_Click(object sender, EventArgs e)
        {
            // Acts only on a child node of the group named "AssetRisk". The child's text, reduced
            // by the "(Active)" marker, names the risk scenario.
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null) return;

            string sName = curTreeNode.Text;
            if (string.IsNullOrEmpty(sName)) return;
            sName = CyneTra.Core.Utl.StringHandling.GetFirstToken(sName, "(Active)");
            if (string.IsNullOrEmpty(sName)) return;

            // The registry is fetched only as a guard; it is not passed on, and a null registry
            // stops the edit.
            if (parentTreeNode.Name != "AssetRisk") return;
            CyneTra.Core.Info.AssetRegInfo reg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (reg == null) return;

            // The project is marked dirty after the editor returns, whatever the user did in it.
            // The twin dirty flag is not touched.
            CyneTra.AssetModule.Risk.RiskUtl.EditRiskSensitivity(sName);

            // Dirty
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        //Risk Data ----------------------                
        private void mnuRiskGrouping_Click(object sender, EventArgs e)
        {
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null) return;

            string sName = curTreeNode.Text;
            if (string.IsNullOrEmpty(sName)) return;
            sName = CyneTra.Core.Utl.StringHandling.GetFirstToken(sName, "(Active)");
            if (string.IsNullOrEmpty(sName)) return;

            if (parentTreeNode.Name != "AssetRisk") return;
            CyneTra.Core.Info.AssetRegInfo reg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (reg == null) return;

            // Same selection rules as the sensitivity editor; only the opened editor differs.
            CyneTra.AssetModule.Risk.RiskUtl.EditRiskGrouping(sName);

            // Dirty
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        //Risk Data ----------------------                
        private void mnuAssetBatchRun_Click(object sender, EventArgs e)
        {
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            string sType = "";
            TreeNode parentTreeNode = curTreeNode.Parent;
            // Batch run is offered only on root nodes, and of those only the node named
            // "AssetRisk" does anything.
            if (parentTreeNode != null) return;
            sType = curTreeNode.Name;

            if (string.IsNullOrEmpty(sType)) return;

            //Risk
            if (sType == "AssetRisk")
            {
                // There must be at least one scenario child, otherwise no prompt appears.
                if (curTreeNode.Nodes == null || curTreeNode.Nodes.Count < 1) return;

                DialogResult result = MessageBox.Show(this,
                    "Do you want to batch run all risk scenarios?",
                    "Risk", MessageBoxButtons.YesNoCancel);

                // Only Yes starts the batch; No and Cancel both leave without running anything.
                if (result != DialogResult.Yes) return;

                // Scenarios run one by one in tree order.
                foreach (TreeNode item in curTreeNode.Nodes)
                {
                    string sName = item.Text;
                    // An empty name on any child returns from the whole handler. Scenarios earlier
                    // in the tree have already run and later ones are skipped.
                    if (string.IsNullOrEmpty(sName)) return;
                    sName = CyneTra.Core.Utl.StringHandling.GetFirstToken(sName, "(Active)");
                    if (string.IsNullOrEmpty(sName)) return;

                    CyneTra.AssetModule.Risk.RiskUtl.RunRisk(sName);
                }                        
            }
        }

        //Asset Inspection ---------------
        private void mnuDraftRehab_Click(object sender, EventArgs e)
        {
            // Acts only on a child of the group named "AssetInspection". Its text, reduced by the
            // "(Active)" marker and trimmed, is the rehab ID.
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null || parentTreeNode.Name != "AssetInspection") return;

            string strRehabID = curTreeNode.Text;
            if (string.IsNullOrEmpty(strRehabID)) return;
            strRehabID = CyneTra.Core.Utl.StringHandling.GetFirstToken(strRehabID, "(Active)");
            strRehabID = strRehabID.Trim();
            if (string.IsNullOrEmpty(strRehabID)) return;

            CyneTra.Core.Info.AssetRegInfo reg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // An active type of MANHOLE opens the manhole draft. Any other type, or a null
            // registry, falls through to the pipe draft. The score handlers below behave
            // differently and do nothing when the type does not match.
            if (reg != null && reg.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                AssetModule.ShowManholeDraftRehab(strRehabID);
            else
                AssetModule.ShowPipeDraftRehab(strRehabID);
        }

        //Asset Inspection ---------------
        private void mnuPipeScore_Click(object sender, EventArgs e)
        {
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null || parentTreeNode.Name != "AssetInspection") return;

            string strRehabID = curTreeNode.Text;
            if (string.IsNullOrEmpty(strRehabID)) return;
            strRehabID = CyneTra.Core.Utl.StringHandling.GetFirstToken(strRehabID, "(Active)");
            strRehabID = strRehabID.Trim();
            if (string.IsNullOrEmpty(strRehabID)) return;

            CyneTra.Core.Info.AssetRegInfo reg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Pipe scores open only when the registry's active sewer asset type is PIPE; otherwise
            // the click has no effect.
            if (reg != null && reg.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE)
                AssetModule.ShowPipeScore(strRehabID);
        }

        //Asset Inspection ---------------
        private void mnuManholeScore_Click(object sender, EventArgs e)
        {
            TreeNode curTreeNode = this.treeViewData.SelectedNode;
            if (curTreeNode == null) return;

            TreeNode parentTreeNode = curTreeNode.Parent;
            if (parentTreeNode == null || parentTreeNode.Name != "AssetInspection") return;

            string strRehabID = curTreeNode.Text;
            if (string.IsNullOrEmpty(strRehabID)) return;
            strRehabID = CyneTra.Core.Utl.StringHandling.GetFirstToken(strRehabID, "(Active)");
            strRehabID = strRehabID.Trim();
            if (string.IsNullOrEmpty(strRehabID)) return;

            CyneTra.Core.Info.AssetRegInfo reg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Manhole scores open only for the MANHOLE active type. This uses the same ID
            // extraction as the other inspection handlers.
            if (reg != null && reg.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                AssetModule.ShowManholeScore(strRehabID);
        }

        #endregion
        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed  resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on the explicit disposing path,
            // and the base class is always called afterward.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
