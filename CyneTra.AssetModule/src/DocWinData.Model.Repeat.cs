using DevExpress.XtraEditors;
using CyneTra.Application;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyneTra.AssetModule;

public partial class DocWinData
{
    #region User-Modified (Not auto-generated/Implement part)

    public void AddSubcatchCalibrationToTree(string sID)
    {
        TreeNode pTreeNode = treeViewModel.Nodes["SubcatchCalibration"];
        if (pTreeNode == null)
            return;
        pTreeNode.Nodes.Add($"SubcatchCalibration{sID}", sID, 67, 67);
    }

    public void AddFireflowTestToTree(string sID)
    {
        TreeNode pTreeNode = treeViewModel.Nodes["FireflowTest"];
        if (pTreeNode == null)
            return;
        pTreeNode.Nodes.Add($"FireflowTest{sID}", sID, 71, 71);
    }

    public void AddWaterCalibrationToTree(string sID)
    {
        TreeNode pTreeNode = treeViewModel.Nodes["WaterCalibration"];
        if (pTreeNode == null)
            return;
        pTreeNode.Nodes.Add($"WaterCalibration{sID}", sID, 67, 67);
    }

    private void UpdateTemperatureModelTree()
    {
        try
        {
            if (!treeViewModel.Nodes.ContainsKey("TemperatureModel")) return;

            TreeNode pRootNode = treeViewModel.Nodes["TemperatureModel"];
            if (pRootNode == null) return;
            pRootNode.Nodes.Clear();

            var fileNames = AssetService.GetInstance().GetTemperatureModelFiles();
            if (fileNames != null && fileNames.Count > 0)
            {
                foreach (string fName in fileNames)
                {
                    string s = fName;
                    if (string.IsNullOrEmpty(s)) continue;

                    string temp = s;
                    pRootNode.Nodes.Add($"TemperatureModel{fName}", temp, 52, 52);
                }
            }
        }
        catch (Exception) { }
    }

    private TreeNode GetTagNode(TreeNode pRootNode, string sTag)
    {
        if (pRootNode == null || pRootNode.Nodes == null || pRootNode.Nodes.Count < 1) return null;

        var sRootName = pRootNode.Name.ToUpper();
        for (int i = 0; i < pRootNode.Nodes.Count; i++)
        {
            TreeNode pChildTreeNode = pRootNode.Nodes[i];
            if (pChildTreeNode == null) continue;

            var sChildName = pChildTreeNode.Name.ToUpper();
            if (sChildName == $"ATTAG_{sRootName}_{sTag.ToUpper()}")
            {
                return pChildTreeNode;
            }
        }

        return null;
    }

    public void RefreshPatternTree(bool bIsWater)
    {
        TreeNode pTreeNode = treeViewModel.Nodes["Pattern"];
        if (pTreeNode == null) return;

        pTreeNode.Nodes.Clear();

        if (bIsWater)
        {
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Patterns == null) return;

            var ps = pModelInfo.Patterns
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.ID);
            foreach (var item in ps)
            {
                if (!string.IsNullOrEmpty(item.Tag))
                {
                    var pChildNode = GetTagNode(pTreeNode, item.Tag);
                    if (pChildNode == null)
                        pChildNode = pTreeNode.Nodes.Add($"ATTAG_Pattern_{item.Tag}", item.Tag, 65, 65);
                    pChildNode.Nodes.Add($"Pattern{item.ID}", $"{item.ID}{(string.IsNullOrWhiteSpace(item.Description) ? "" : ", " + item.Description)}", 12, 12);
                }
                else
                {
                    pTreeNode.Nodes.Add($"Pattern{item.ID}", $"{item.ID}{(string.IsNullOrWhiteSpace(item.Description) ? "" : ", " + item.Description)}", 12, 12);
                }
            }
        }
        else
        {
            var pMInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pMInfo == null || pMInfo.Patterns == null) return;

            var ps = pMInfo.Patterns
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.AssetId);
            foreach (var item in ps)
            {
                if (!string.IsNullOrEmpty(item.Tag))
                {
                    var pChildNode = GetTagNode(pTreeNode, item.Tag);
                    if (pChildNode == null)
                        pChildNode = pTreeNode.Nodes.Add($"ATTAG_Pattern_{item.Tag}", item.Tag, 65, 65);
                    pChildNode.Nodes.Add($"Pattern{item.AssetId}", $"{item.AssetId}{(string.IsNullOrWhiteSpace(item.Description) ? "" : ", " + item.Description)}", 12, 12);
                }
                else
                {
                    pTreeNode.Nodes.Add($"Pattern{item.AssetId}", $"{item.AssetId}{(string.IsNullOrWhiteSpace(item.Description) ? "" : ", " + item.Description)}", 12, 12);
                }
            }
        }
    }

    public void RefreshCurveTree(bool bIsWater)
    {
        TreeNode pTreeNode = treeViewModel.Nodes["Curve"];
        if (pTreeNode == null) return;
        pTreeNode.Nodes.Clear();

        if (bIsWater)
        {
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Curves == null) return;

            var cs = pModelInfo.Curves
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.ID);
            foreach (var item in cs)
            {
                string sDescription = string.IsNullOrWhiteSpace(item.Description) ? item.ID : item.ID + ", " + item.Description;
                if (!string.IsNullOrEmpty(item.Tag))
                {
                    var pChildNode = GetTagNode(pTreeNode, item.Tag);
                    if (pChildNode == null)
                    {
                        pChildNode = pTreeNode.Nodes.Add($"ATTAG_Curve_{item.Tag}", item.Tag, 65, 65);
                    }
                    pChildNode.Nodes.Add($"Curve{item.ID}", sDescription, 13, 13);
                }
                else
                {
                    pTreeNode.Nodes.Add($"Curve{item.ID}", sDescription, 13, 13);
                }
            }
        }
        else
        {
            var pMInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pMInfo == null || pMInfo.Curves == null) return;

            var cs = pMInfo.Curves
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.AssetId);
            foreach (var item in cs)
            {
                string sDescription = string.IsNullOrWhiteSpace(item.Description) ? item.AssetId : item.AssetId + ", " + item.Description;
                if (!string.IsNullOrEmpty(item.Tag))
                {
                    var pChildNode = GetTagNode(pTreeNode, item.Tag);
                    if (pChildNode == null)
                    {
                        pChildNode = pTreeNode.Nodes.Add($"ATTAG_Curve_{item.Tag}", item.Tag, 65, 65);
                    }
                    pChildNode.Nodes.Add($"Curve{item.AssetId}", sDescription, 13, 13);
                }
                else
                {
                    pTreeNode.Nodes.Add($"Curve{item.AssetId}", sDescription, 13, 13);
                }
            }
        }
    }

    public void RefreshTimeseriesTree()
    {
        TreeNode pTreeNode = treeViewModel.Nodes["TimeSeries"];
        if (pTreeNode == null) return;

        pTreeNode.Nodes.Clear();

        var pMInfo = ModelService.GetInstance().SWMMModelInfo;
        if (pMInfo == null || pMInfo.TimeSeries == null) return;
        var ts = pMInfo.TimeSeries
            .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
            .ThenBy(p => p.Tag)
            .ThenBy(p => p.AssetId);
        foreach (var item in ts)
        {
            if (!string.IsNullOrEmpty(item.Tag))
            {
                var pChildNode = GetTagNode(pTreeNode, item.Tag);
                if (pChildNode == null)
                    pChildNode = pTreeNode.Nodes.Add($"ATTAG_TimeSeries_{item.Tag}", item.Tag, 65, 65);
                pChildNode.Nodes.Add($"TimeSeries{item.AssetId}", item.AssetId, 37, 37);
            }
            else
            {
                pTreeNode.Nodes.Add($"TimeSeries{item.AssetId}", item.AssetId, 37, 37);
            }
        }
    }

    public void UpdateModelTree()
    {
        if (ModelService.GetInstance() == null) return;

        var pAInfo = AssetService.GetInstance().AssetRegInfo;
        if (pAInfo == null) return;

        treeViewModel.BeginUpdate();
        try
        {
            if (pAInfo.IsWater())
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
                var pMInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pMInfo == null) return;

                TreeNode pHydrologyNode = treeViewModel.Nodes["Hydrology"];
                if (pHydrologyNode != null)
                {
                    TreeNode pAquiferNode = pHydrologyNode.Nodes["HydrologyAquifer"];
                    if (pAquiferNode != null)
                    {
                        pAquiferNode.Nodes.Clear();
                        if (pMInfo.Aquifers != null)
                            foreach (var item in pMInfo.Aquifers)
                            {
                                pAquiferNode.Nodes.Add($"HydrologyAquifer{item.AssetId}", item.AssetId, 28, 28);
                            }
                    }

                    TreeNode pSnowPackNode = pHydrologyNode.Nodes["HydrologySnowPack"];
                    if (pSnowPackNode != null)
                    {
                        pSnowPackNode.Nodes.Clear();
                        if (pMInfo.SnowPacks != null)
                            foreach (var item in pMInfo.SnowPacks)
                            {
                                pSnowPackNode.Nodes.Add($"HydrologySnowPack{item.AssetId}", item.AssetId, 29, 29);
                            }
                    }

                    TreeNode pUnitHydrographNode = pHydrologyNode.Nodes["HydrologyUnitHydrograph"];
                    if (pUnitHydrographNode != null)
                    {
                        pUnitHydrographNode.Nodes.Clear();
                        if (pMInfo.UHGroups != null)
                            foreach (var item in pMInfo.UHGroups)
                            {
                                pUnitHydrographNode.Nodes.Add($"HydrologyUnitHydrograph{item.AssetId}", item.AssetId, 30, 30);
                            }
                    }

                    TreeNode pLIDControlNode = pHydrologyNode.Nodes["HydrologyLIDControl"];
                    if (pLIDControlNode != null)
                    {
                        pLIDControlNode.Nodes.Clear();
                        if (pMInfo.LIDControls != null)
                            foreach (var item in pMInfo.LIDControls)
                            {
                                pLIDControlNode.Nodes.Add($"HydrologyLIDControl{item.AssetId}", item.AssetId, 31, 31);
                            }
                    }
                }

                TreeNode pHydraulicNode = treeViewModel.Nodes["Hydraulic"];
                if (pHydraulicNode != null)
                {
                    TreeNode pStreetNode = pHydraulicNode.Nodes["HydraulicStreet"];
                    if (pStreetNode != null)
                    {
                        pStreetNode.Nodes.Clear();
                        if (pMInfo.Streets != null)
                            foreach (var item in pMInfo.Streets)
                            {
                                pStreetNode.Nodes.Add($"HydraulicStreet{item.AssetId}", item.AssetId, 32, 32);
                            }
                    }

                    TreeNode pInletNode = pHydraulicNode.Nodes["HydraulicInlet"];
                    if (pInletNode != null)
                    {
                        pInletNode.Nodes.Clear();
                        if (pMInfo.Inlets != null)
                            foreach (var item in pMInfo.Inlets)
                            {
                                pInletNode.Nodes.Add($"HydraulicInlet{item.AssetId}", item.AssetId, 33, 33);
                            }
                    }

                    TreeNode pTransectNode = pHydraulicNode.Nodes["HydraulicTransect"];
                    if (pTransectNode != null)
                    {
                        pTransectNode.Nodes.Clear();
                        if (pMInfo.Transects != null)
                            foreach (var item in pMInfo.Transects)
                            {
                                pTransectNode.Nodes.Add($"HydraulicTransect{item.AssetId}", item.AssetId, 34, 34);
                            }
                    }
                }

                TreeNode pQualityNode = treeViewModel.Nodes["Quality"];
                if (pQualityNode != null)
                {
                    TreeNode pPollutantNode = pQualityNode.Nodes["QualityPollutant"];
                    if (pPollutantNode != null)
                    {
                        pPollutantNode.Nodes.Clear();
                        if (pMInfo.Pollutants != null)
                            foreach (var item in pMInfo.Pollutants)
                            {
                                pPollutantNode.Nodes.Add($"QualityPollutant{item.AssetId}", item.AssetId, 35, 35);
                            }
                    }

                    TreeNode pLanduseNode = pQualityNode.Nodes["QualityLanduse"];
                    if (pLanduseNode != null)
                    {
                        pLanduseNode.Nodes.Clear();
                        if (pMInfo.Landuses != null)
                            foreach (var item in pMInfo.Landuses)
                            {
                                pLanduseNode.Nodes.Add($"QualityLanduse{item.AssetId}", item.AssetId, 36, 36);
                            }
                    }
                }

                RefreshTimeseriesTree();
                RefreshPatternTree(false);
                RefreshCurveTree(false);
                this.UpdateRDIITree();
                this.UpdateRDIISensitivityTree();
                this.UpdateSubcatchRDIITree();
                UpdateTemperatureModelTree();
            }
        }
        finally
        {
            treeViewModel.EndUpdate();
        }
    }

    public void UpdateTimeControls()
    {
        ModelWrapper.PopulateTimeCombo(cmbTime, false);
        trackTime.Minimum = 0;
        if (cmbTime.Items.Count > 0)
        {
            trackTime.Maximum = cmbTime.Items.Count - 1;
        }
        else
        {
            trackTime.Maximum = 0;
        }
    }

    #endregion
}
