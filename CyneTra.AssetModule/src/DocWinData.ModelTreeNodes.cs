/*
 * Runs the tree's "new item" command and adds newly created model items to the model tree.
 * mnuTwinNew_Click works out a category key from the selected node, checks the license where one
 * is required, and then either sends a ModelService command or calls a creator method; it finishes
 * by marking the digital twin and the project dirty. The Add*ToTree methods find a category node
 * by its key, either at the root or under the Hydraulic, Quality or Hydrology group node. Each
 * adds a child keyed as category plus ID, and most of them also register the ID with
 * EditorComboData for editor drop-downs. Pattern, curve and time series children can sit under tag
 * nodes keyed "ATTAG_<Category>_<tag>", and the click handler reads these keys back to carry the
 * tag into the new item.
 */
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraBars.Controls;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using TelraTec.Model;
using NetTopologySuite.Geometries;
using System;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Windows.Forms;

namespace CyneTra.AssetModule;

public partial class DocWinData : UserControl, IScenarioActivationHost
{
    /// <summary>
    /// Returns at once when nothing is selected, so the dirty flags at the end are only set once a
    /// node is selected and a category is found.
    /// </summary>
    private void mnuTwinNew_Click(object sender, EventArgs e)
    {
        TreeNode tnSelect = treeViewModel.SelectedNode;
        if (tnSelect == null)
        {
            return;
        }

        // Picks the category key. For a root node it is the node's own key. For a child it is the
        // parent's key, unless the parent is one of the three group nodes; then the child, such as
        // "HydraulicStreet", is itself the category. For example, a pattern item under root
        // "Pattern" gives "Pattern", and a node "HydraulicTransect" under "Hydraulic" gives
        // "HydraulicTransect".
        string sSelectedParent = "";
        TreeNode tnParent = tnSelect.Parent;
        if (tnParent == null)
        {
            sSelectedParent = tnSelect.Name;
        }
        else
        {
            sSelectedParent = tnSelect.Parent.Name;
            if (sSelectedParent == "Hydraulic" || sSelectedParent == "Quality" || sSelectedParent == "Hydrology")
            {
                sSelectedParent = tnSelect.Name;
            }
        }

        // An unnamed node gives an empty key; returning here skips the dispatch and the dirty
        // flags.
        if (string.IsNullOrEmpty(sSelectedParent))
        {
            return;
        }

        // This branch is reached in three ways. For an item inside tag node "ATTAG_Pattern_Zone",
        // the parent key holds the prefix, so the tag comes from the parent. For the tag node
        // itself, the key resolves to "Pattern" and the tag comes from the selected node's own
        // name. For an untagged pattern or the root, sTag stays empty and the new pattern gets no
        // tag.
        if (sSelectedParent == "Pattern" || sSelectedParent.IndexOf("ATTAG_Pattern_") >= 0)
        {
            string sTag = "";
            if (sSelectedParent.IndexOf("ATTAG_Pattern_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(sSelectedParent, "ATTAG_Pattern_");
            }
            else if (tnSelect.Name.IndexOf("ATTAG_Pattern_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(tnSelect.Name, "ATTAG_Pattern_");
            }
            // The tag found above goes out with the command, so a pattern created from inside a
            // tag group is created with that same tag.
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_PATTERN, ID = "", Tag = sTag });
        }
        else if (sSelectedParent == "Curve" || sSelectedParent.IndexOf("ATTAG_Curve_") >= 0)
        {
            string sTag = "";
            if (sSelectedParent.IndexOf("ATTAG_Curve_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(sSelectedParent, "ATTAG_Curve_");
            }
            else if (tnSelect.Name.IndexOf("ATTAG_Curve_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(tnSelect.Name, "ATTAG_Curve_");
            }
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_CURVE, ID = "", Tag = sTag });
        }
        else if (sSelectedParent == "MSX")
        {
            // Each license-gated branch shows a message and returns before the dirty flags are
            // set, so a refused creation leaves the project unchanged.
            if (!AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.",
                    MessageCategory.Information);
                return;
            }

            CreateNewMSXModel();
        }
        else if (sSelectedParent == "Surge")
        {
            if (!AssetModule.IsSurgeLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.",
                    MessageCategory.Information);
                return;
            }

            CreateNewSurgeModel();
        }
        else if (sSelectedParent == "2DModeling")
        {
            // The 2D modeling command is sent with the Tag "New" and no ID.
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.Launch2DModel, Tag = "New" });
        }
        else if (sSelectedParent == "ATLive")
        {
            if (!AssetModule.IsWaterLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water license.",
                    MessageCategory.Information);
                return;
            }

            CreateNewLiveModel();
        }
        else if (sSelectedParent == "UDF")
        {
            if (!AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.",
                    MessageCategory.Information);
                return;
            }

            CreateNewUDFZone();
        }
        else if (sSelectedParent == "SystemSafety")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_FIREFLOW, ID = "" });
        }
        else if (sSelectedParent == "RDII")
        {
            CreateNewRDIICalibration();
        }
        else if (sSelectedParent == "RDIISensitivity")
        {
            CreateNewRDIISensitivity();
        }
        else if (sSelectedParent == "SubcatchCalibration")
        {
            CalibUtl.CreateNewSubcatchCalibration();
        }
        else if (sSelectedParent == "FireflowTest")
        {
            CalibUtl.CreateNewFireflowTest();
        }
        else if (sSelectedParent == "WaterCalibration")
        {
            CalibUtl.CreateNewWaterCalibration();
        }
        else if (sSelectedParent == "TemperatureModel")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_TEMPMODEL, ID = "" });
        }
        else if (sSelectedParent == "TimeSeries" || sSelectedParent.IndexOf("ATTAG_TimeSeries_") >= 0)
        {
            string sTag = "";
            if (sSelectedParent.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(sSelectedParent, "ATTAG_TimeSeries_");
            }
            else if (tnSelect.Name.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                sTag = StringHandling.TrimFirstToken(tnSelect.Name, "ATTAG_TimeSeries_");
            }
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_TIMESERIES, ID = "", Tag = sTag });
        }
        else if (sSelectedParent == "HydraulicStreet")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_STREET2DD, ID = "" });
        }
        else if (sSelectedParent == "HydraulicInlet")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_INLET2DD, ID = "" });
        }
        else if (sSelectedParent == "HydraulicTransect")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_TRANSECT, ID = "" });
        }
        else if (sSelectedParent == "QualityPollutant")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_POLLUTANT, ID = "" });
        }
        else if (sSelectedParent == "QualityLanduse")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_LANDUSE, ID = "" });
        }
        else if (sSelectedParent == "HydrologyAquifer")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_AQUIFER, ID = "" });
        }
        else if (sSelectedParent == "HydrologySnowPack")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_SNOWPACK, ID = "" });
        }
        else if (sSelectedParent == "HydrologyUnitHydrograph")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_UNITHYDROGRAPH, ID = "" });
        }
        else if (sSelectedParent == "HydrologyLIDControl")
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.NEW_LIDCONTROL, ID = "" });
        }
        // Every branch that did not return early reaches this point, so both the asset service
        // flag and the ArcGIS Pro project are flagged as changed.
        AssetService.GetInstance().IsDigitalTwinDirty = true;
        Project.Current.SetDirty(true);
    }

    /// <summary>
    /// Adds a pattern node whose key is "Pattern" plus the ID and whose text is the ID, followed by
    /// ", description" when a description is given. For example, ID "P1" with description "Night"
    /// gives key "PatternP1" and text "P1, Night". Returns without adding anything if the root
    /// Pattern node is missing.
    /// </summary>
    public void AddPatternToTree(string sID, string sDescription, string sTag = "")
    {
        TreeNode tnModel = treeViewModel.Nodes["Pattern"];
        if (tnModel == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(sTag))
        {
            // A null, empty or whitespace-only description leaves the text as just the ID, so the
            // text never ends with a separator.
            tnModel.Nodes.Add("Pattern" + sID, sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 12, 12);
        }
        else
        {
            // Reuses an existing tag group if there is one; otherwise it creates the group. Its
            // "ATTAG_Pattern_" key is the prefix that mnuTwinNew_Click checks for.
            TreeNode tnTag = GetTagNode(tnModel, sTag);
            if (tnTag == null)
                tnTag = tnModel.Nodes.Add("ATTAG_Pattern_" + sTag, sTag, (int)CatalogItemIconType.SmallTag, (int)CatalogItemIconType.SmallTag);
            tnTag.Nodes.Add("Pattern" + sID, sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 12, 12);
        }

        // The ID is registered with the editor drop-downs whether or not the pattern is tagged.
        EditorComboData.AppendItem(ComboDataType.Pattern, sID);
    }

    /// <summary>
    /// Fire flow items go straight under the root SystemSafety node, with no tag grouping and no
    /// drop-down entry.
    /// </summary>
    public void AddFireflowToTree(string sID)
    {
        TreeNode tnModel = treeViewModel.Nodes["SystemSafety"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("SystemSafety" + sID, sID, (int)CatalogItemIconType.WaterSystemSafety, (int)CatalogItemIconType.WaterSystemSafety);
    }

    /// <summary>
    /// Like fire flow, temperature models are placed directly under their root node and are not
    /// added to EditorComboData.
    /// </summary>
    public void AddTempModelToTree(string sID)
    {
        TreeNode tnModel = treeViewModel.Nodes["TemperatureModel"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("TemperatureModel" + sID, sID, (int)CatalogItemIconType.WaterTemperatureModel, (int)CatalogItemIconType.WaterTemperatureModel);
    }

    /// <summary>
    /// Places time series the same way as patterns, but the node text is the ID alone, with no
    /// description.
    /// </summary>
    public void AddTimeseriesToTree(string sID, string sTag = "")
    {
        TreeNode tnModel = treeViewModel.Nodes["TimeSeries"];
        if (tnModel == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(sTag))
        {
            tnModel.Nodes.Add("TimeSeries" + sID, sID, (int)CatalogItemIconType.WaterTimeSeries, (int)CatalogItemIconType.WaterTimeSeries);
        }
        else
        {
            // The tag group is shared by every time series that has the same tag, and it is
            // created the first time that tag is used.
            TreeNode tnTag = GetTagNode(tnModel, sTag);
            if (tnTag == null)
                tnTag = tnModel.Nodes.Add("ATTAG_TimeSeries_" + sTag, sTag, (int)CatalogItemIconType.SmallTag, (int)CatalogItemIconType.SmallTag);
            tnTag.Nodes.Add("TimeSeries" + sID, sID, (int)CatalogItemIconType.WaterTimeSeries, (int)CatalogItemIconType.WaterTimeSeries);
        }

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.TimeSeries, sID);
    }

    /// <summary>
    /// Transects sit two levels down, under Hydraulic and then HydraulicTransect. If either node is
    /// missing, the method returns before both the tree insert and the drop-down registration.
    /// </summary>
    public void AddTransectToTree(string sID)
    {
        TreeNode tnHydraulic = treeViewModel.Nodes["Hydraulic"];
        if (tnHydraulic == null)
        {
            return;
        }

        TreeNode tnModel = tnHydraulic.Nodes["HydraulicTransect"];
        if (tnModel == null)
        {
            return;
        }
        // The key is "HydraulicTransect" plus the ID. It starts with the same text as the category
        // key, which the click handler matches exactly.
        tnModel.Nodes.Add("HydraulicTransect" + sID, sID, (int)CatalogItemIconType.GISTransectedCrossSection, (int)CatalogItemIconType.GISTransectedCrossSection);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Transect, sID);
    }

    /// <summary>
    /// Streets follow the same two-level lookup under Hydraulic, and nothing is recorded if either
    /// node is missing.
    /// </summary>
    public void AddStreetToTree(string sID)
    {
        TreeNode tnHydraulic = treeViewModel.Nodes["Hydraulic"];
        if (tnHydraulic == null)
        {
            return;
        }

        TreeNode tnModel = tnHydraulic.Nodes["HydraulicStreet"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydraulicStreet" + sID, sID, (int)CatalogItemIconType.GISStreetSection, (int)CatalogItemIconType.GISStreetSection);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Street, sID);
    }

    /// <summary>
    /// Pollutants are placed under Quality and then QualityPollutant, and are added to the
    /// drop-downs only after both nodes are found.
    /// </summary>
    public void AddPollutantToTree(string sID)
    {
        TreeNode tnQuality = treeViewModel.Nodes["Quality"];
        if (tnQuality == null)
        {
            return;
        }

        TreeNode tnModel = tnQuality.Nodes["QualityPollutant"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("QualityPollutant" + sID, sID, (int)CatalogItemIconType.WaterPollutant, (int)CatalogItemIconType.WaterPollutant);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Pollutant, sID);
    }

    /// <summary>
    /// Land uses are placed under Quality and then QualityLanduse, using the same guard-then-insert
    /// order.
    /// </summary>
    public void AddLanduseToTree(string sID)
    {
        TreeNode tnQuality = treeViewModel.Nodes["Quality"];
        if (tnQuality == null)
        {
            return;
        }

        TreeNode tnModel = tnQuality.Nodes["QualityLanduse"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("QualityLanduse" + sID, sID, (int)CatalogItemIconType.WaterLanduse, (int)CatalogItemIconType.WaterLanduse);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Landuse, sID);
    }

    /// <summary>
    /// Inlets are placed under Hydraulic and then HydraulicInlet, and are registered as the Inlet
    /// drop-down type.
    /// </summary>
    public void AddInletToTree(string sID)
    {
        TreeNode tnHydraulic = treeViewModel.Nodes["Hydraulic"];
        if (tnHydraulic == null)
        {
            return;
        }

        TreeNode tnModel = tnHydraulic.Nodes["HydraulicInlet"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydraulicInlet" + sID, sID, (int)CatalogItemIconType.GISStreetSection, (int)CatalogItemIconType.GISStreetSection);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Inlet, sID);
    }

    /// <summary>
    /// Aquifers are placed under Hydrology and then HydrologyAquifer; the node and the drop-down
    /// entry are added together or not at all.
    /// </summary>
    public void AddAquiferToTree(string sID)
    {
        TreeNode tnHydrology = treeViewModel.Nodes["Hydrology"];
        if (tnHydrology == null)
        {
            return;
        }

        TreeNode tnModel = tnHydrology.Nodes["HydrologyAquifer"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydrologyAquifer" + sID, sID, (int)CatalogItemIconType.WaterAquifer, (int)CatalogItemIconType.WaterAquifer);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.Aquifer, sID);
    }

    /// <summary>
    /// Snow packs are placed under Hydrology and then HydrologySnowPack, with the same
    /// all-or-nothing guard.
    /// </summary>
    public void AddSnowPackToTree(string sID)
    {
        TreeNode tnHydrology = treeViewModel.Nodes["Hydrology"];
        if (tnHydrology == null)
        {
            return;
        }

        TreeNode tnModel = tnHydrology.Nodes["HydrologySnowPack"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydrologySnowPack" + sID, sID, (int)CatalogItemIconType.WaterSnowpack, (int)CatalogItemIconType.WaterSnowpack);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.SnowPack, sID);
    }

    /// <summary>
    /// Unit hydrographs are placed under Hydrology and then HydrologyUnitHydrograph, keyed by that
    /// name plus the ID.
    /// </summary>
    public void AddUHToTree(string sID)
    {
        TreeNode tnHydrology = treeViewModel.Nodes["Hydrology"];
        if (tnHydrology == null)
        {
            return;
        }

        TreeNode tnModel = tnHydrology.Nodes["HydrologyUnitHydrograph"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydrologyUnitHydrograph" + sID, sID, (int)CatalogItemIconType.WaterUnitHydrograph, (int)CatalogItemIconType.WaterUnitHydrograph);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.UnitHydrograph, sID);
    }

    /// <summary>
    /// LID controls are placed under Hydrology and then HydrologyLIDControl, and are registered as
    /// the LidControl drop-down type.
    /// </summary>
    public void AddLIDControlToTree(string sID)
    {
        TreeNode tnHydrology = treeViewModel.Nodes["Hydrology"];
        if (tnHydrology == null)
        {
            return;
        }

        TreeNode tnModel = tnHydrology.Nodes["HydrologyLIDControl"];
        if (tnModel == null)
        {
            return;
        }
        tnModel.Nodes.Add("HydrologyLIDControl" + sID, sID, (int)CatalogItemIconType.WaterLidControl, (int)CatalogItemIconType.WaterLidControl);

        CyneTra.Editor.EditorComboData.AppendItem(CyneTra.Editor.ComboDataType.LidControl, sID);
    }

    /// <summary>
    /// Mirrors AddPatternToTree for curves, using image index 13, the "Curve" key prefix and
    /// "ATTAG_Curve_" tag groups. For example, ID "C7" with an empty description gives key
    /// "CurveC7" and text "C7".
    /// </summary>
    public void AddCurveToTree(string sID, string sDescription, string sTag = "")
    {
        TreeNode tnModel = treeViewModel.Nodes["Curve"];
        if (tnModel == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(sTag))
        {
            tnModel.Nodes.Add("Curve" + sID, sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 13, 13);
        }
        else
        {
            TreeNode tnTag = GetTagNode(tnModel, sTag);
            if (tnTag == null)
                tnTag = tnModel.Nodes.Add("ATTAG_Curve_" + sTag, sTag, (int)CatalogItemIconType.SmallTag, (int)CatalogItemIconType.SmallTag);
            tnTag.Nodes.Add("Curve" + sID, sID + (string.IsNullOrWhiteSpace(sDescription) ? "" : ", " + sDescription), 13, 13);
        }

        // The drop-down entry holds only the ID, not the display text with its description.
        EditorComboData.AppendItem(ComboDataType.Curve, sID);
    }

    /// <summary>
    /// Pairs with the "ID, description" text built by AddPatternToTree and AddCurveToTree. It
    /// passes the same ", " separator to GetFirstToken to get the ID back from a node's display
    /// text.
    /// </summary>
    private string GetNodeID(string sText)
    {
        return StringHandling.GetFirstToken(sText, ", ");
    }
}
