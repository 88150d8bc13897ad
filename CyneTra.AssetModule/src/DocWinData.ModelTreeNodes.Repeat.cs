/*
 * Handles the data-tree menu's "new" command and adds newly created model items to the tree. The
 * click handler works out a key from the selected node, or from its parent. It then either sends a
 * creation command through ModelService or calls a local or CalibUtl creation routine, some of
 * them gated by a license check. The Add…ToTree methods find a fixed category node in
 * treeViewModel, optionally under a Hydraulic, Quality or Hydrology group or inside an
 * ATTAG_<kind>_<tag> folder. They add a child keyed by category name plus ID and register the ID
 * in the matching EditorComboData list. Item text is "ID" or "ID, description", which GetNodeID
 * splits back into the ID.
 */
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Editor;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework;
using System;
using CyneTra.Core.EditOperation;
using ArcGIS.Core.CIM;
using CyneTra.Core.Hydraulic;
using CyneTra.Core.Water;
using CyneTra.Core.Quality;
using CyneTra.Core.WaterReport;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 数据管理窗口
    /// </summary>
    public partial class DocWinData : UserControl
    {
        #region ================= 树节点相关的操作

        /// <summary>
        /// 树节点添加新建，需要受许可证控制
        /// </summary>
        private void mnuTwinNew_Click(object sender, EventArgs e)
        {
            // With no node selected, nothing is created and the dirty flags are left untouched.
            TreeNode selectedNode = treeViewModel.SelectedNode;
            if (selectedNode == null) return;

            // The key is the parent's name, so selecting an existing item (e.g. "Pattern12" under
            // "Pattern") creates a new sibling, just as selecting the category itself would.
            string sNodeName = "";
            TreeNode parentNode = selectedNode.Parent;
            if (parentNode == null)
            {
                sNodeName = selectedNode.Name;
            }
            else
            {
                // Group parents are replaced by the node's own name: selecting "HydraulicStreet"
                // under "Hydraulic" gives key "HydraulicStreet", while its child
                // "HydraulicStreetS1" already has that parent, so both give the same key.
                sNodeName = selectedNode.Parent.Name;
                if ((sNodeName == "Hydraulic") ||
                   (sNodeName == "Quality") ||
                   (sNodeName == "Hydrology"))
                    sNodeName = selectedNode.Name;
            }
            // An empty key, e.g. a top-level node with no Name, returns here before the project is
            // marked dirty.
            if (string.IsNullOrEmpty(sNodeName)) return;

            // 下面要调用模型命令
            if (sNodeName == "Pattern" || sNodeName.IndexOf("ATTAG_Pattern_") >= 0)
            {
                // For an item inside tag folder "ATTAG_Pattern_Zone", the key is the folder name
                // and the tag comes from it. For the folder itself, the key is "Pattern" and the
                // tag comes from the selected node's own name. For the plain category, both checks
                // fail and the tag stays empty.
                string tag = "";
                if (sNodeName.IndexOf("ATTAG_Pattern_") >= 0)
                    tag = StringHandling.TrimFirstToken(sNodeName, "ATTAG_Pattern_");
                else if (selectedNode.Name.IndexOf("ATTAG_Pattern_") >= 0)
                    tag = StringHandling.TrimFirstToken(selectedNode.Name, "ATTAG_Pattern_");

                // Creation goes through the model command service with an empty ID and the tag
                // found above, so a new pattern can land in the same tag folder.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreatePattern,
                    ID = "",
                    Tag = tag
                });
            }
            else if (sNodeName == "Curve" || sNodeName.IndexOf("ATTAG_Curve_") >= 0)
            {
                // Same tag resolution as for patterns, using the ATTAG_Curve_ prefix.
                string tag = "";
                if (sNodeName.IndexOf("ATTAG_Curve_") >= 0)
                    tag = StringHandling.TrimFirstToken(sNodeName, "ATTAG_Curve_");
                else if (selectedNode.Name.IndexOf("ATTAG_Curve_") >= 0)
                    tag = StringHandling.TrimFirstToken(selectedNode.Name, "ATTAG_Curve_");

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateCurve,
                    ID = "",
                    Tag = tag
                });
            }
            else if (sNodeName == "MSX")
            {
                // MSX and UDF need the Water Pro check, Surge its own, ATLive the Water check; a
                // failed check shows a warning and returns, skipping the dirty marking below.
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warning, null);
                    return;
                }
                CreateNewMSXModel();
            }
            else if (sNodeName == "Surge")
            {
                if (!AssetModule.IsSurgeLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.", MessageCategory.Warning, null);
                    return;
                }
                CreateNewSurgeModel();
            }
            else if (sNodeName == "ATLive")
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Warning, null);
                    return;
                }
                CreateNewLiveModel();
            }
            else if (sNodeName == "UDF")
            {
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warning, null);
                    return;
                }
                CreateNewUDFZone();
            }
            else if (sNodeName == "SystemSafety")
            {
                // This branch and the remaining ones run without a license check here.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateSystemSafety,
                    ID = ""
                });
            }
            else if (sNodeName == "RDII")
            {
                CreateNewRDIICalibration();
            }
            else if (sNodeName == "RDIISensitivity")
            {
                CreateNewRDIISensitivity();
            }
            else if (sNodeName == "SubcatchCalibration")
            {
                CalibUtl.CreateNewSubcatchCalibration();
            }
            else if (sNodeName == "FireflowTest")
            {
                CalibUtl.CreateNewFireflowTest();
            }
            else if (sNodeName == "WaterCalibration")
            {
                CalibUtl.CreateNewWaterCalibration();
            }
            else if (sNodeName == "TemperatureModel")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateTempModel,
                    ID = ""
                });
            }
            else if (sNodeName == "TimeSeries" || sNodeName.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                // Same tag resolution as for patterns, using the ATTAG_TimeSeries_ prefix.
                string tag = "";
                if (sNodeName.IndexOf("ATTAG_TimeSeries_") >= 0)
                    tag = StringHandling.TrimFirstToken(sNodeName, "ATTAG_TimeSeries_");
                else if (selectedNode.Name.IndexOf("ATTAG_TimeSeries_") >= 0)
                    tag = StringHandling.TrimFirstToken(selectedNode.Name, "ATTAG_TimeSeries_");

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateTimeSeries,
                    ID = "",
                    Tag = tag
                });
            }
            else if (sNodeName == "HydraulicStreet")
            {
                // Each group subcategory maps one-to-one to its own create command; none of them
                // passes a tag.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateStreet,
                    ID = ""
                });
            }
            else if (sNodeName == "HydraulicInlet")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateInlet,
                    ID = ""
                });
            }
            else if (sNodeName == "HydraulicTransect")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateTransect,
                    ID = ""
                });
            }
            else if (sNodeName == "QualityPollutant")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreatePollutant,
                    ID = ""
                });
            }
            else if (sNodeName == "QualityLanduse")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateLanduse,
                    ID = ""
                });
            }
            else if (sNodeName == "HydrologyAquifer")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateAquifer,
                    ID = ""
                });
            }
            else if (sNodeName == "HydrologySnowPack")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateSnowPack,
                    ID = ""
                });
            }
            else if (sNodeName == "HydrologyUnitHydrograph")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateUH,
                    ID = ""
                });
            }
            else if (sNodeName == "HydrologyLIDControl")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.CreateLIDControl,
                    ID = ""
                });
            }

            // Reached by every key not stopped earlier, including one matching no branch, so the
            // digital twin and project are flagged dirty even if nothing was created.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Project.Current.SetDirty(true);
        }
        #endregion

        #region ================== 增加节点操作

        /// <summary>
        /// 添加新的Pattern模型至树形菜单
        /// </summary>
        public void AddPatternToTree(string sID, string sDescription, string sTag = "")
        {
            // Only a top-level "Pattern" node is searched; if it is absent the method returns
            // without adding a tree node or a combo item.
            var parentNode = treeViewModel.Nodes["Pattern"];
            if (parentNode == null) return;

            // Example: sID "P1" with description "Daily" gives key "PatternP1" and text "P1,
            // Daily"; a blank or whitespace description gives text "P1".
            if (string.IsNullOrEmpty(sTag))
                parentNode.Nodes.Add("Pattern" + sID,
                    sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription),
                    12, 12);
            else
            {
                // An existing folder for the tag is reused through GetTagNode; otherwise one is
                // created under key "ATTAG_Pattern_" + tag (e.g. "ATTAG_Pattern_Zone") with image
                // 65, the prefix the click handler looks for.
                TreeNode parentNode2 = GetTagNode(parentNode, sTag);
                if (parentNode2 == null)
                    parentNode2 = parentNode.Nodes.Add("ATTAG_Pattern_" + sTag, sTag,
                        65, 65);

                // The item key is "Pattern" + ID whether or not it sits in a tag folder;
                // TreeNodeCollection accepts a repeated key, and a key lookup returns the first
                // match.
                parentNode2.Nodes.Add("Pattern" + sID,
                    sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 12, 12);
            }
            // The ID enters the pattern combo list whether or not it is tagged, but only when the
            // Pattern category exists.
            EditorComboData.AppendItem(ComboDataType.Pattern, sID);
        }

        /// <summary>
        /// 添加新的消防流至树形菜单
        /// </summary>
        public void AddFireflowToTree(string sID)
        {
            // Fire-flow items go under SystemSafety with image 16 and are not added to any combo
            // list.
            var parentNode = treeViewModel.Nodes["SystemSafety"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("SystemSafety" + sID, sID, 16, 16);
        }

        /// <summary>
        /// 添加新的模型至树形菜单
        /// </summary>
        public void AddTempModelToTree(string sID)
        {
            // Temperature models go under TemperatureModel with image 52 and get no combo list
            // entry.
            var parentNode = treeViewModel.Nodes["TemperatureModel"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("TemperatureModel" + sID, sID, 52, 52);
        }

        /// <summary>
        /// 添加新的时间序列至树形菜单
        /// </summary>
        public void AddTimeseriesToTree(string sID, string sTag = "")
        {
            // Same layout as patterns, but the text is the bare ID with no description, using
            // image 37.
            var parentNode = treeViewModel.Nodes["TimeSeries"];
            if (parentNode == null) return;
            if (string.IsNullOrEmpty(sTag))
                parentNode.Nodes.Add("TimeSeries" + sID, sID, 37, 37);
            else
            {
                // Tag folders for time series use the ATTAG_TimeSeries_ prefix and image 65,
                // matching the click handler's check.
                TreeNode parentNode2 = GetTagNode(parentNode, sTag);
                if (parentNode2 == null)
                    parentNode2 = parentNode.Nodes.Add("ATTAG_TimeSeries_" + sTag, sTag,
                        65, 65);

                parentNode2.Nodes.Add("TimeSeries" + sID, sID, 37, 37);
            }
            EditorComboData.AppendItem(ComboDataType.TimeSeries, sID);
        }

        /// <summary>
        /// 添加新的断面至树形菜单
        /// </summary>
        public void AddTransectToTree(string sID)
        {
            // Transects sit two levels down, "Hydraulic" then "HydraulicTransect"; if either node
            // is missing, the method returns before touching the combo list.
            var pNode = treeViewModel.Nodes["Hydraulic"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydraulicTransect"];
            if (parentNode == null) return;
            // The same image index is passed for both the normal and the selected state so the
            // icon does not change on selection.
            parentNode.Nodes.Add("HydraulicTransect" + sID, sID, 34, 34);
            EditorComboData.AppendItem(ComboDataType.Transect, sID);
        }

        /// <summary>
        /// 添加新的街道至树形菜单
        /// </summary>
        public void AddStreetToTree(string sID)
        {
            // Streets follow the transect layout under "Hydraulic"; they share image 32 with
            // inlets.
            var pNode = treeViewModel.Nodes["Hydraulic"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydraulicStreet"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydraulicStreet" + sID, sID, 32, 32);
            EditorComboData.AppendItem(ComboDataType.Street, sID);
        }

        /// <summary>
        /// 添加新的污染物至树形菜单
        /// </summary>
        public void AddPollutantToTree(string sID)
        {
            // Pollutants are found under the "Quality" group, then "QualityPollutant".
            var pNode = treeViewModel.Nodes["Quality"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["QualityPollutant"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("QualityPollutant" + sID, sID, 35, 35);
            EditorComboData.AppendItem(ComboDataType.Pollutant, sID);
        }

        /// <summary>
        /// 添加新的土地利用至树形菜单
        /// </summary>
        public void AddLanduseToTree(string sID)
        {
            // Land uses are found under the "Quality" group, then "QualityLanduse".
            var pNode = treeViewModel.Nodes["Quality"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["QualityLanduse"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("QualityLanduse" + sID, sID, 36, 36);
            EditorComboData.AppendItem(ComboDataType.Landuse, sID);
        }

        /// <summary>
        /// 添加新的进水口至树形菜单
        /// </summary>
        public void AddInletToTree(string sID)
        {
            // Inlets are found under the "Hydraulic" group, then "HydraulicInlet".
            var pNode = treeViewModel.Nodes["Hydraulic"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydraulicInlet"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydraulicInlet" + sID, sID, 32, 32);
            EditorComboData.AppendItem(ComboDataType.Inlet, sID);
        }

        /// <summary>
        /// 添加含水层至树形菜单
        /// </summary>
        public void AddAquiferToTree(string sID)
        {
            // Aquifers are found under the "Hydrology" group, then "HydrologyAquifer", with image
            // 28.
            var pNode = treeViewModel.Nodes["Hydrology"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydrologyAquifer"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydrologyAquifer" + sID, sID, 28, 28);
            EditorComboData.AppendItem(ComboDataType.Aquifer, sID);
        }

        /// <summary>
        /// 添加Snow Pack至树形菜单
        /// </summary>
        public void AddSnowPackToTree(string sID)
        {
            // Snow packs follow the same Hydrology path, with image 29.
            var pNode = treeViewModel.Nodes["Hydrology"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydrologySnowPack"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydrologySnowPack" + sID, sID, 29, 29);
            EditorComboData.AppendItem(ComboDataType.SnowPack, sID);
        }

        /// <summary>
        /// 添加Unit Hydrograph至树形菜单
        /// </summary>
        public void AddUHToTree(string sID)
        {
            // Unit hydrographs go under "HydrologyUnitHydrograph" with image 30, and the ID enters
            // the UnitHydrograph combo list.
            var pNode = treeViewModel.Nodes["Hydrology"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydrologyUnitHydrograph"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydrologyUnitHydrograph" + sID, sID, 30, 30);
            EditorComboData.AppendItem(ComboDataType.UnitHydrograph, sID);
        }

        /// <summary>
        /// 添加LID Control至树形菜单
        /// </summary>
        public void AddLIDControlToTree(string sID)
        {
            // LID controls go under "HydrologyLIDControl" with image 31.
            var pNode = treeViewModel.Nodes["Hydrology"];
            if (pNode == null) return;
            var parentNode = pNode.Nodes["HydrologyLIDControl"];
            if (parentNode == null) return;
            parentNode.Nodes.Add("HydrologyLIDControl" + sID, sID, 31, 31);
            EditorComboData.AppendItem(ComboDataType.LIDControl, sID);
        }

        /// <summary>
        /// 添加新的Curve模型至树形菜单
        /// </summary>
        public void AddCurveToTree(string sID, string sDescription, string sTag = "")
        {
            // Same layout as AddPatternToTree, with the "Curve" category, image 13 and the
            // ATTAG_Curve_ folder prefix.
            var parentNode = treeViewModel.Nodes["Curve"];
            if (parentNode == null) return;

            if (string.IsNullOrEmpty(sTag))
                parentNode.Nodes.Add("Curve" + sID,
                    sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 13, 13);
            else
            {
                // Tagged curves reuse or create their folder the same way as patterns, so the
                // click handler can recover the tag from either the folder or its children.
                TreeNode parentNode2 = GetTagNode(parentNode, sTag);
                if (parentNode2 == null)
                    parentNode2 = parentNode.Nodes.Add("ATTAG_Curve_" + sTag, sTag,
                        65, 65);

                parentNode2.Nodes.Add("Curve" + sID,
                    sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 13, 13);
            }

            // The ID enters the curve combo list whether the curve is tagged or not.
            EditorComboData.AppendItem(ComboDataType.Curve, sID);
        }
        #endregion

        #region ================= 公共代码

        /// <summary>
        /// 解析节点文本
        /// </summary>
        private string GetNodeID(string sText)
        {
            // Returns the text before the first ", ", reversing the "ID, description" format: "P1,
            // Daily" gives "P1".
            return StringHandling.GetFirstToken(sText, ", ");
        }
        #endregion
    }
}
