/*
 * Builds a map layer of buffered project outlines, rolls rehab-plan figures up into per-project
 * totals with optional risk weighting, and attaches per-pipe isolation and low-pressure customer
 * counts to risk results and rehab plans. Project statistics work in two stages: a total weight is
 * summed over every project first and then shared by each project's calculation, so each plan's
 * weight is its share of the whole list. Pipe weights come from a lookup built from valve
 * criticality data, and IDs of split pipes fall back to their base ID. Other helpers pick the next
 * unused Scenario, Query or QuerySet name, read asset attributes from a layer cursor into
 * RehabAssetInfo records, and draw junction and conduit overlays whose handles are kept in
 * m_pSWMMLinkages under asset-ID keys.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Mapping.CommonControls;

using ArcGIS.Desktop.Mapping;
using DevExpress.XtraPrinting.Native;


using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ArcGIS.Core.CIM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ArcGIS.Desktop.Internal.Editing;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Replaces every feature in the Projects layer with one buffered outline per project and
        /// then styles the layer. A project becomes a feature only if at least one of its CIP plans
        /// has an asset ID and the buffer query returns a geometry. Any exception raised while the
        /// layer is created or filled is shown as an error message rather than thrown.
        /// </summary>
        public static async Task CreateProjectGroupMapAsync(List<ProjectContainer> pProjects)
        {
            // Each early return below leaves the map untouched, because nothing has been created
            // or deleted yet.
            if (pProjects == null || pProjects.Count < 1) return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            // The asset ID field is needed to build the where clause that finds each project's
            // assets in the asset layer.
            string sPipeIDField = pAssetReginfo.GetActiveAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) return;

            FeatureLayer pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer == null) return;

            try
            {
                // An existing Projects layer is reused. Otherwise a geodatabase named after the
                // project key with ".gdb" appended is created in the active map's spatial
                // reference, and its ProjectGroup feature class is added as the Projects layer.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Projects");
                if (pLayer == null)
                {
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath+=".gdb";
                    // This reads MapView.Active.Map directly, so an active map view is expected at
                    // this point.
                    if (await GISTools.CreateProjectGroupGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                    {
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\ProjectGroup", "Projects");
                    }
                }

                // The layer is still null if the project key was empty, or if geodatabase or layer
                // creation failed.
                if (pLayer == null) return;


                // Feature class edits, renderer changes and layer moves must run on the ArcGIS Pro
                // worker thread, so the whole fill-and-style sequence runs inside QueuedTask.Run.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;
                    // An empty QueryFilter matches every row, so all existing project outlines are
                    // removed before the new set is inserted.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    // One insert cursor and one row buffer are shared by all projects. Each
                    // project overwrites the Shape field and its own property fields before its
                    // row is inserted.
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (ProjectContainer pProject in pProjects)
                        {
                            // The filter ORs one equality test per asset. For example, plans A1
                            // and B'2 give "PipeID='A1' or PipeID='B''2'".
                            string sFilter = "";
                            foreach (RehabPlan pPlan in pProject.CIP)
                            {
                                string sId = pPlan.AssetId;
                                if (string.IsNullOrEmpty(sId)) continue;
                                // A single quote inside an ID is doubled so that it cannot close
                                // the SQL string literal early.
                                sId = sId.Replace("'", "''");
                                if (sFilter.Length < 1)
                                    sFilter = sPipeIDField + "='" + sId + "'";
                                else
                                    sFilter += " or " + sPipeIDField + "='" + sId + "'";
                            }

                            // A project with no usable asset IDs has nothing to buffer and is
                            // skipped without a row.
                            if (string.IsNullOrEmpty(sFilter)) continue;

                            // The buffer is built around the assets that match the filter in the
                            // asset layer, using the distance argument 100.
                            Geometry pGeometry = await GISTools.GetBufferGeometry(pAssetLayer, sFilter, 100);
                            if (pGeometry == null)
                            {
                                continue;
                            }

                            rowBuffer["Shape"] = pGeometry;
                            // Each public property of ProjectContainer is copied into the field
                            // that has the same name. UID is excluded, and a property with no
                            // matching field throws and is silently skipped.
                            foreach (PropertyInfo prop in pProject.GetType().GetProperties())
                            {
                                try
                                {
                                    if (prop.Name == "UID") continue;
                                    if (prop.GetValue(pProject) == null)
                                    {
                                        rowBuffer[prop.Name] = null;
                                    }
                                    else
                                    {
                                        rowBuffer[prop.Name] = prop.GetValue(pProject);
                                    }
                                }
                                catch
                                {

                                }
                            }
                            insertCursor.Insert(rowBuffer);
                        }
                        // Flush commits the buffered inserts before the renderer and layer
                        // settings are changed.
                        insertCursor.Flush();
                    }

                    // Giving each distinct Name its own symbol lets every project outline be told
                    // apart on the map.
                    var uvr = new UniqueValueRendererDefinition
                    {
                        ValueFields = new List<string> { "Name" },
                    };

                    CIMRenderer cimRenderer = pLayer.CreateRenderer(uvr);
                    pLayer.SetRenderer(cimRenderer);

                    ConfigureProjectGroupLayer(pLayer, pAssetLayer);
                }, System.Threading.Tasks.TaskCreationOptions.None);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
        }

        /// <summary>
        /// Places the project layer directly after the asset layer in the map's layer list, makes
        /// it partly transparent, and turns on a label that shows each project's name and cost in
        /// thousands.
        /// </summary>
        private static void ConfigureProjectGroupLayer(FeatureLayer pLayer, FeatureLayer pAssetLayer)
        {
            if (pLayer == null || MapView.Active == null || MapView.Active.Map == null) return;

            Map pMap = MapView.Active.Map;

            if (pAssetLayer != null)
            {
                // Layer positions come from a snapshot of the map's top-level layers. If the asset
                // layer is not found there (index -1), the project layer is not moved.
                var layers = pMap.Layers.ToList();
                int assetLayerIndex = layers.IndexOf(pAssetLayer);
                if (assetLayerIndex >= 0)
                {
                    // The target is one past the asset layer, clamped to the last index. For
                    // example, with 5 layers and the asset layer at index 4, the target 5 is
                    // clamped to 4.
                    int targetIndex = assetLayerIndex + 1;
                    if (targetIndex > layers.Count - 1) targetIndex = layers.Count - 1;
                    pMap.MoveLayer(pLayer, targetIndex);
                }
            }

            pLayer.SetTransparency(39.1);
            pLayer.SetLabelVisibility(true);

            // Label classes are edited on the layer's CIM definition. If the definition is not a
            // CIMFeatureLayer, only the move, transparency and label visibility are applied.
            if (pLayer.GetDefinition() is not CIMFeatureLayer featureLayer) return;

            List<CIMLabelClass>? labelClasses = featureLayer.LabelClasses?.ToList() ?? new List<CIMLabelClass>();
            // The first existing label class is reused. A new class named "Class 1" is created
            // only when the layer has none.
            CIMLabelClass pLabelClass = labelClasses.FirstOrDefault() ?? new CIMLabelClass { Name = "Class 1", Visibility = true };
            // Only a newly created class has to be added to the array. An existing one is already
            // referenced by the definition, so editing it in place is enough.
            if (!labelClasses.Contains(pLabelClass))
            {
                labelClasses.Add(pLabelClass);
                featureLayer.LabelClasses = labelClasses.ToArray();
            }
            pLabelClass.Visibility = true;
            pLabelClass.ExpressionEngine = LabelExpressionEngine.VBScript;
            // Shows the name and then Cost divided by 1000, rounded to a whole number; a cost
            // of 125000 is labelled "$125K".
            pLabelClass.Expression = "[Name]+ vbnewline + \"$\"+CStr(Round([Cost]/1000)) + \"K\"";
            // The CIM definition is a detached copy, so the label changes take effect only after
            // they are written back here.
            pLayer.SetDefinition(featureLayer);
        }

        /// <summary>
        /// Returns "Scenario" followed by the lowest number, starting at 1, that no existing
        /// scenario uses, ignoring case. For example, if Scenario1 and SCENARIO2 exist, the result
        /// is Scenario3. When no list is passed, the list is fetched from AssetService. If that is
        /// also null, the result is Scenario1.
        /// </summary>
        public static string GetNextScenarioName(List<ScenarioInfo>? pScenarios)
        {
            string sName = "Scenario1";
            if (pScenarios == null) pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios == null) return sName;

            int i = 1;
            while (pScenarios.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                i++;
                sName = "Scenario" + i.ToString();
            }

            return sName;


        }

        /// <summary>
        /// Fetches the current scenarios from AssetService and checks them for the name. A null
        /// list counts as "not found".
        /// </summary>
        public static bool ScenarioExists(string sName)
        {
            var pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios == null) return false;

            return ScenarioExists(pScenarios, sName);
        }

        /// <summary>
        /// Compares names by their upper-case forms, so "scenario1" matches "Scenario1".
        /// </summary>
        public static bool ScenarioExists(List<ScenarioInfo>? pScenarios, string sName)
        {
            if (pScenarios == null) return false;

            return pScenarios.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Reads ProjectApplyRiskWeighting by reflection. The result defaults to true when the info
        /// is null, has no such public instance property, or the value is not a bool.
        /// </summary>
        public static bool GetProjectApplyRiskWeighting(ProjectManagementInfo? pProjectInfo)
        {
            var pProp = pProjectInfo?.GetType().GetProperty("ProjectApplyRiskWeighting", BindingFlags.Public | BindingFlags.Instance);
            if (pProp == null) return true;
            if (pProp.GetValue(pProjectInfo) is bool bValue) return bValue;
            return true;
        }

        /// <summary>
        /// Writes ProjectApplyRiskWeighting by reflection. Nothing happens if the info is null or
        /// the property is missing or read-only.
        /// </summary>
        public static void SetProjectApplyRiskWeighting(ProjectManagementInfo? pProjectInfo, bool bValue)
        {
            var pProp = pProjectInfo?.GetType().GetProperty("ProjectApplyRiskWeighting", BindingFlags.Public | BindingFlags.Instance);
            if (pProp == null || !pProp.CanWrite) return;
            pProp.SetValue(pProjectInfo, bValue);
        }

        /// <summary>
        /// Computes the statistics for all projects with risk weighting turned on.
        /// </summary>
        public static void CalculateProjectStatics(List<ProjectContainer>? pProjects, GroupRiskNormMethod nNormMethod)
        {
            CalculateProjectStatics(pProjects, true, nNormMethod);
        }

        /// <summary>
        /// Sums each project's plans. When weighting is on, the normalization method is first
        /// reduced to one the active asset type supports, and a single total weight over all
        /// projects is then shared by every project's calculation.
        /// </summary>
        public static void CalculateProjectStatics(List<ProjectContainer>? pProjects, bool bApplyRiskWeighting, GroupRiskNormMethod nNormMethod)
        {
            if (pProjects == null || pProjects.Count < 1) return;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = pAssetRegInfo?.IsWater() ?? false;
            bool bHasPipeRiskWeight = pAssetRegInfo != null && pAssetRegInfo.IsPipe(pAssetRegInfo.GetActiveAssetType());
            // When weighting is off, each project is summed on its own and the normalization
            // method is ignored.
            if (!bApplyRiskWeighting)
            {
                foreach (var pProject in pProjects)
                    CalculateProjectStatics(pProject, false, GroupRiskNormMethod.None);
                return;
            }

            // Normalization applies only to pipe asset types. IsolateCount and LowPressCount also
            // require a water network, and any unsupported method falls back to None.
            if (!bHasPipeRiskWeight && nNormMethod != GroupRiskNormMethod.None) nNormMethod = GroupRiskNormMethod.None;
            else if (!bIsWater && (nNormMethod == GroupRiskNormMethod.IsolateCount || nNormMethod == GroupRiskNormMethod.LowPressCount)) nNormMethod = GroupRiskNormMethod.None;

            // The total is summed across every project, so a plan's factor is its share of the
            // whole list. For example, with length normalization and 1000 m of pipe in total, a 50
            // m plan gets a factor of 0.05.
            double rTotalWeight = GetProjectRiskTotalWeight(pProjects, nNormMethod);
            // A zero total, for example when no plan has any isolation count, would give every
            // plan a zero factor, so the calculation falls back to unweighted averages instead.
            if (nNormMethod != GroupRiskNormMethod.None && rTotalWeight <= 0)
                nNormMethod = GroupRiskNormMethod.None;

            foreach (var pProject in pProjects)
            {
                CalculateProjectStatics(pProject, true, nNormMethod, rTotalWeight);
            }
        }

        /// <summary>
        /// Maps a length-normalization flag to GroupRiskNormMethod.Length when true and None when
        /// false, with weighting on.
        /// </summary>
        public static void CalculateProjectStatics(ProjectContainer? pProject, bool bNormalizeByLength)
        {
            CalculateProjectStatics(pProject, bNormalizeByLength ? GroupRiskNormMethod.Length : GroupRiskNormMethod.None);
        }

        /// <summary>
        /// Computes the statistics with weighting on. If the total weight is left at 0, it is
        /// computed from this project's plans alone.
        /// </summary>
        public static void CalculateProjectStatics(ProjectContainer? pProject, GroupRiskNormMethod nNormMethod, double rTotalWeight = 0)
        {
            CalculateProjectStatics(pProject, true, nNormMethod, rTotalWeight);
        }

        /// <summary>
        /// Sums cost, length, isolation and low-pressure counts over the project's CIP plans, and
        /// also records the lowest and highest plan risk levels. Each plan's WeightedRiskScore and
        /// WeightedNormalizedRisk fields are overwritten as well.
        /// </summary>
        public static void CalculateProjectStatics(ProjectContainer? pProject, bool bApplyRiskWeighting, GroupRiskNormMethod nNormMethod, double rTotalWeight = 0)
        {
            // A project with a null or empty CIP list keeps all of its current statistics.
            if (pProject?.CIP == null) return;
            // nCount includes null entries in CIP, so null plans still count toward the divisor of
            // the unnormalized average.
            int nCount = pProject.CIP.Count;
            if (nCount < 1) return;

            if (!bApplyRiskWeighting) nNormMethod = GroupRiskNormMethod.None;
            // When no shared total is supplied, the project's own total is used, so its weighted
            // factors add up to 1.
            if (nNormMethod != GroupRiskNormMethod.None && rTotalWeight <= 0)
                rTotalWeight = GetProjectRiskTotalWeight(new List<ProjectContainer>() { pProject }, nNormMethod);
            if (nNormMethod != GroupRiskNormMethod.None && rTotalWeight <= 0)
                nNormMethod = GroupRiskNormMethod.None;

            double rCost = 0;
            double rLength = 0;
            double rRiskScore = 0;
            double rNormRiskScore = 0;
            int nIsolateCount = 0;
            int nLowPressCount = 0;
            // The maximum starts at VeryLow and the minimum at Excluded. Each is replaced by any
            // plan level that lies beyond its starting value in RiskLevel order.
            RiskLevel nMaxRiskLevel = RiskLevel.VeryLow;
            RiskLevel nMinRiskLevel = RiskLevel.Excluded;

            foreach (var pRehabPlan in pProject.CIP)
            {
                if (pRehabPlan == null) continue;

                rCost += pRehabPlan.Cost;
                rLength += pRehabPlan.Length;
                nIsolateCount += pRehabPlan.IsolateCount;
                nLowPressCount += pRehabPlan.LowPressCount;
                // Without normalization, the weighted fields are set equal to the raw scores so
                // that later readers always find a value in them.
                if (!bApplyRiskWeighting || nNormMethod == GroupRiskNormMethod.None)
                {
                    pRehabPlan.WeightedRiskScore = pRehabPlan.RiskScore;
                    pRehabPlan.WeightedNormalizedRisk = pRehabPlan.NormalizedRisk;
                    rRiskScore += pRehabPlan.RiskScore;
                    rNormRiskScore += pRehabPlan.NormalizedRisk;
                }
                else
                {
                    double rNormFactor = 0;
                    // The factor is the plan's share of the total weight under the chosen measure.
                    // For example, lengths of 30 and 70 with a total of 100 give factors 0.3 and
                    // 0.7.
                    if (nNormMethod == GroupRiskNormMethod.Length && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.Length / rTotalWeight;
                    else if (nNormMethod == GroupRiskNormMethod.IsolateCount && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.IsolateCount / rTotalWeight;
                    else if (nNormMethod == GroupRiskNormMethod.LowPressCount && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.LowPressCount / rTotalWeight;

                    // Risk scores 10 and 20 with factors 0.3 and 0.7 give weighted scores 3 and
                    // 14, which add up to 17.
                    pRehabPlan.WeightedRiskScore = (float)(pRehabPlan.RiskScore * rNormFactor);
                    pRehabPlan.WeightedNormalizedRisk = (float)(pRehabPlan.NormalizedRisk * rNormFactor);
                    rRiskScore += pRehabPlan.WeightedRiskScore;
                    rNormRiskScore += pRehabPlan.WeightedNormalizedRisk;
                }

                if (nMaxRiskLevel < pRehabPlan.RiskLevel)
                    nMaxRiskLevel = pRehabPlan.RiskLevel;

                if (nMinRiskLevel > pRehabPlan.RiskLevel)
                    nMinRiskLevel = pRehabPlan.RiskLevel;
            }

            pProject.Cost = rCost;
            pProject.Length = rLength;
            pProject.IsolateCount = nIsolateCount;
            pProject.LowPressCount = nLowPressCount;
            pProject.MinimumRiskLevel = nMinRiskLevel;
            pProject.MaximumRiskLevel = nMaxRiskLevel;

            // With weighting off, the plain sums are stored, rounded to two places, without
            // dividing by the plan count.
            if (!bApplyRiskWeighting)
            {
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore, 2);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore, 2);
                return;
            }

            // Without normalization, the average is the sum divided by the plan count. For
            // example, risk scores of 10 and 20 give 15.
            if (nNormMethod == GroupRiskNormMethod.None)
            {
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore / nCount, 2);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore / nCount, 2);
            }
            else
            {
                // With normalization, the sum of the weighted scores is already a weighted average
                // (17 in the example above), so it is not divided by the count. It is kept to
                // three places.
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore, 3);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore, 3);
            }
        }

        /// <summary>
        /// Flattens the non-null plans of every project and sums the measure that the method names.
        /// None, or any other method, returns 0, which callers treat as "no normalization".
        /// </summary>
        private static double GetProjectRiskTotalWeight(List<ProjectContainer> pProjects, GroupRiskNormMethod nNormMethod)
        {
            if (pProjects == null || pProjects.Count < 1) return 0;

            var rehabPlans = pProjects.Where(p => p?.CIP != null)
                .SelectMany(p => p.CIP)
                .Where(p => p != null);

            switch (nNormMethod)
            {
                case GroupRiskNormMethod.Length:
                    return rehabPlans.Sum(p => p.Length);
                case GroupRiskNormMethod.IsolateCount:
                    return rehabPlans.Sum(p => p.IsolateCount);
                case GroupRiskNormMethod.LowPressCount:
                    return rehabPlans.Sum(p => p.LowPressCount);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Copies each pipe's isolation and low-pressure customer counts onto the matching risk
        /// results. Results with no matching weight keep their current counts.
        /// </summary>
        public static void ApplyPipeRiskWeights(IEnumerable<RiskResult>? pRiskResults, ValveCriticalityInfo? pValveCritiInfo)
        {
            if (pRiskResults == null) return;

            // A missing or empty weight lookup means there is nothing to apply, so the results are
            // left as they are.
            var pWeightDict = GetPipeRiskWeightDictionary(pValveCritiInfo);
            if (pWeightDict == null || pWeightDict.Count < 1) return;

            foreach (var pRiskResult in pRiskResults)
            {
                if (pRiskResult == null) continue;
                if (!TryGetPipeRiskWeight(pWeightDict, pRiskResult.AssetId, out PipeRiskWeight pWeight)) continue;
                pRiskResult.IsolateCount = pWeight.IsolateCount;
                pRiskResult.LowPressCount = pWeight.LowPressCount;
            }
        }

        /// <summary>
        /// Does the same as the risk-result overload, but for rehab plans, matched by AssetId.
        /// </summary>
        public static void ApplyPipeRiskWeights(IEnumerable<RehabPlan>? pRehabPlans, ValveCriticalityInfo? pValveCritiInfo)
        {
            if (pRehabPlans == null) return;

            var pWeightDict = GetPipeRiskWeightDictionary(pValveCritiInfo);
            if (pWeightDict == null || pWeightDict.Count < 1) return;

            foreach (var pRehabPlan in pRehabPlans)
            {
                if (pRehabPlan == null) continue;
                if (!TryGetPipeRiskWeight(pWeightDict, pRehabPlan.AssetId, out PipeRiskWeight pWeight)) continue;
                pRehabPlan.IsolateCount = pWeight.IsolateCount;
                pRehabPlan.LowPressCount = pWeight.LowPressCount;
            }
        }

        /// <summary>
        /// Builds the per-pipe weight lookup in two passes. Explicit pipe records are added first,
        /// then any other pipes listed by a pound. Because the second pass skips IDs that are
        /// already present, values from the first pass win.
        /// </summary>
        private static Dictionary<string, PipeRiskWeight>? GetPipeRiskWeightDictionary(ValveCriticalityInfo? pValveCritiInfo)
        {
            if (pValveCritiInfo == null) return null;

            Dictionary<string, PipeRiskWeight> pWeightDict = new Dictionary<string, PipeRiskWeight>();
            var poundDict = pValveCritiInfo.GetPoundInfoDict();
            if (pValveCritiInfo.PipePoundInfos != null)
            {
                foreach (var pPipePoundInfoPair in pValveCritiInfo.PipePoundInfos)
                {
                    var pPipePoundInfo = pPipePoundInfoPair.Value;
                    if (pPipePoundInfo == null) continue;
                    int nLowPressCount = 0;
                    // A pipe has low-pressure customers only if its pound is known and lists the
                    // pipe among its low-pressure pipes. In that case the count equals the pipe's
                    // connected customers.
                    if (!string.IsNullOrEmpty(pPipePoundInfo.PoundID) && poundDict.ContainsKey(pPipePoundInfo.PoundID))
                        nLowPressCount = GetPipeLowPressureCustomerCount(pPipePoundInfo.AssetID, poundDict[pPipePoundInfo.PoundID], pPipePoundInfo.ConnectedCustomers);

                    // The weight is stored under both the record's AssetID and its dictionary key,
                    // so either form finds it.
                    AddPipeRiskWeight(pWeightDict, pPipePoundInfo.AssetID, pPipePoundInfo.ConnectedCustomers, nLowPressCount);
                    AddPipeRiskWeight(pWeightDict, pPipePoundInfoPair.Key, pPipePoundInfo.ConnectedCustomers, nLowPressCount);
                }
            }

            if (pValveCritiInfo.PoundInfos != null)
            {
                foreach (var pPoundInfo in pValveCritiInfo.PoundInfos)
                {
                    if (pPoundInfo?.PipeIDs == null) continue;
                    foreach (string sPipeID in pPoundInfo.PipeIDs)
                    {
                        if (pWeightDict.ContainsKey(sPipeID)) continue;
                        // A pound's whole customer count is given to a pipe only when that pipe is
                        // the pound's only pipe. With two or more pipes, each gets 0, because the
                        // pound's customers cannot be split between them.
                        int nPipeConnectedCustomers = pPoundInfo.PipeIDs.Count == 1 ? pPoundInfo.CustomerCount : 0;

                        int nLowPressCount = GetPipeLowPressureCustomerCount(sPipeID, pPoundInfo, nPipeConnectedCustomers);
                        AddPipeRiskWeight(pWeightDict, sPipeID, nPipeConnectedCustomers, nLowPressCount);
                    }
                }
            }

            return pWeightDict;
        }

        /// <summary>
        /// Returns the pipe's connected customers, floored at 0, when the pipe is in the pound's
        /// low-pressure pipe set. Otherwise it returns 0, including when the ID, the pound or the
        /// set is missing or empty.
        /// </summary>
        private static int GetPipeLowPressureCustomerCount(string sPipeID, PoundInfo? pPound, int nPipeConnectedCustomers)
        {
            var lowPressurePipeIDs = GetLowPressurePipeIDs(pPound);

            if (string.IsNullOrEmpty(sPipeID) || pPound == null || lowPressurePipeIDs == null || lowPressurePipeIDs.Count < 1) return 0;
            if (!lowPressurePipeIDs.Contains(sPipeID)) return 0;

            return Math.Max(0, nPipeConnectedCustomers);
        }

        /// <summary>
        /// Reads the pound's LowPressurePipeIDs by reflection. The result is null if the property
        /// is absent or does not hold a HashSet&lt;string&gt;.
        /// </summary>
        private static HashSet<string>? GetLowPressurePipeIDs(PoundInfo? pPound)
        {
            if (pPound == null) return null;

            var pProp = pPound.GetType().GetProperty("LowPressurePipeIDs", BindingFlags.Public | BindingFlags.Instance);
            return pProp?.GetValue(pPound) as HashSet<string>;
        }

        /// <summary>
        /// Stores or replaces the pipe's weight, with negative counts floored at 0.
        /// </summary>
        private static void AddPipeRiskWeight(Dictionary<string, PipeRiskWeight> pWeightDict, string sPipeID, int nIsolateCount, int nLowPressCount)
        {
            if (pWeightDict == null || string.IsNullOrEmpty(sPipeID)) return;

            pWeightDict[sPipeID] = new PipeRiskWeight()
            {
                IsolateCount = Math.Max(0, nIsolateCount),
                LowPressCount = Math.Max(0, nLowPressCount)
            };

            // For an ID such as "P12_PART3", the base ID is also mapped to the same weight object,
            // but only if the base ID has no entry yet, so the first part recorded decides it.
            // "_PART" at position 0 is ignored.
            if (sPipeID.IndexOf("_PART") > 0)
            {
                string sBaseID = StringHandling.GetFirstToken(sPipeID, "_PART");
                if (!string.IsNullOrEmpty(sBaseID) && !pWeightDict.ContainsKey(sBaseID))
                    pWeightDict[sBaseID] = pWeightDict[sPipeID];
            }
        }

        /// <summary>
        /// Looks up the exact ID first, then the base ID taken from before "_PART". On a miss,
        /// pWeight is null and the result is false.
        /// </summary>
        private static bool TryGetPipeRiskWeight(Dictionary<string, PipeRiskWeight>? pWeightDict, string sPipeID, out PipeRiskWeight pWeight)
        {
            pWeight = null;
            if (pWeightDict == null || string.IsNullOrEmpty(sPipeID)) return false;

            if (pWeightDict.TryGetValue(sPipeID, out pWeight)) return true;
            if (sPipeID.IndexOf("_PART") > 0)
            {
                string sBaseID = StringHandling.GetFirstToken(sPipeID, "_PART");
                if (!string.IsNullOrEmpty(sBaseID) && pWeightDict.TryGetValue(sBaseID, out pWeight)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns "Query" followed by the lowest number, starting at 1, that no existing query
        /// uses, ignoring case. If AssetService returns no list, the result is Query1.
        /// </summary>
        public static string GetNextQueryName()
        {
            string sName = "Query1";
            var pQueries = AssetService.GetInstance().GetQueryInfos();
            if (pQueries == null) return sName;

            int i = 1;
            while (pQueries.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                i++;
                sName = "Query" + i.ToString();
            }

            return sName;
        }

        /// <summary>
        /// Checks the name against AssetService's queries by upper-case comparison. A null list
        /// counts as "not found".
        /// </summary>
        public static bool QueryExists(string sName)
        {
            var pQueries = AssetService.GetInstance().GetQueryInfos();
            if (pQueries == null) return false;

            return pQueries.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Returns "QuerySet" followed by the lowest number, starting at 1, that no existing query
        /// set uses, ignoring case. If AssetService returns no list, the result is QuerySet1.
        /// </summary>
        public static string GetNextQuerySetName()
        {
            string sName = "QuerySet1";
            var pQuerySets = AssetService.GetInstance().GetQuerySetInfos();
            if (pQuerySets == null) return sName;

            int i = 1;
            while (pQuerySets.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                i++;
                sName = "QuerySet" + i.ToString();
            }

            return sName;
        }

        /// <summary>
        /// Checks the name against AssetService's query sets by upper-case comparison. A null list
        /// counts as "not found".
        /// </summary>
        public static bool QuerySetExists(string sName)
        {
            var pQuerySets = AssetService.GetInstance().GetQuerySetInfos();
            if (pQuerySets == null) return false;

            return pQuerySets.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }
    }
}

// Members of AssetModule that only AssetModule.FireflowOnepageReport.Repeat.cs holds (the rest of that file repeats this class).
namespace CyneTra.AssetModule
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::System.Windows.Forms;
    using global::ArcGIS.Core.CIM;
    using global::ArcGIS.Core.Data;
    using global::ArcGIS.Core.Geometry;
    using global::ArcGIS.Desktop.Mapping;
    using global::CyneTra.Application;
    using global::CyneTra.Core.Common;
    using global::CyneTra.Core.Info;
    using global::CyneTra.Core.Rehab;
    using global::CyneTra.Core.Utl;
    using global::CyneTra.Core.Water;
    using global::Prism.Modularity;
    using Conduit = global::CyneTra.Core.SWMM.Conduit;
    using Node = global::CyneTra.Core.GraphTree.Node;
    using ProjectService = global::CyneTra.Application.ProjectService;
    using ServiceModule = global::CyneTra.Application.ServiceModule;
    public partial class AssetModule
    {
    
	/// <summary>
	/// Reads material, diameter, length, install year and depth for each matching asset feature and
	/// appends one RehabAssetInfo per row to the caller's list. Attribute fields are found by
	/// trying the configured layer mapping first and then fixed fallback names. A field that is not
	/// found stays at -1, and its value defaults to 0 or an empty string.
	/// </summary>
	private async Task BatteryCalculationAddPressurePoints(FeatureLayer assetlayer, AssetRegInfo pRegInfo, int nAssetType, bool bIsNode, bool bForceSelection, string sQuery, int nAssetIDField, bool bPopulateGeometry, List<RehabAssetInfo> pList)
    {
	    FeatureClassDefinition assetDef = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
	    int nMaterialFld = -1;
	    // The asset type's mapped material field is tried first, and "Material" is the fallback.
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).MaterialField)) nMaterialFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).MaterialField);
	    if (nMaterialFld < 0) nMaterialFld = assetDef.FindField("Material");
	    int nSizeFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).SizeField)) nSizeFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).SizeField);
	    if (nSizeFld < 0) nSizeFld = assetDef.FindField("Diameter");
	    int nLengthFld = -1;
	    // The length field is searched for in this order: the mapped field, "Length",
	    // "SHAPE_Length", and finally, for line assets only, the geometry length field from the
	    // definition. Any error in that last lookup is ignored.
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).LengthField)) nLengthFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).LengthField);
	    if (nLengthFld < 0) nLengthFld = assetDef.FindField("Length");
	    if (nLengthFld < 0) nLengthFld = assetDef.FindField("SHAPE_Length");
	    if (!bIsNode)
	    {
		    try
		    {
			    if (nLengthFld < 0) nLengthFld = assetDef.FindField(assetDef.GetLengthField());
		    }
		    catch
		    {
		    }
	    }

	    int nYearFld = -1;
	    // The install year field is searched for in this order: the mapped field, InstallYear,
	    // InstallationYear, InstallDate.
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField)) nYearFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField);
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallYear");
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallationYear");
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallDate");
	    int nDepthFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).DepthField)) nDepthFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).DepthField);
	    if (nDepthFld < 0) nDepthFld = assetDef.FindField("Depth");
	    string sSubtypeFld = "";
	    // Any error while reading the subtype field is swallowed, and the subtype field name stays
	    // empty.
	    try
	    {
		    sSubtypeFld = assetDef.GetSubtypeField();
	    }
	    catch
	    {
	    }

	    IReadOnlyList<Subtype> pSubtypeList = null;
	    if (!string.IsNullOrEmpty(sSubtypeFld))
	    {
		    pSubtypeList = assetDef.GetSubtypes();
	    }

	    bool bIsUnixTime = false;
	    // A date-typed year field needs its year taken from the DateTime value, while other field
	    // types are converted straight to an int.
	    if (nYearFld > -1) bIsUnixTime = assetDef.GetFields()[nYearFld].FieldType == FieldType.Date;
	    int subtypeCode = -1;
	    int nSubtypeCode = -1;
	    Subtype subtypeDomain = null;
	    CodedValueDomain codedValueMaterialDomain = null;
	    RowCursor assetCursor = null;
	    // With bForceSelection and a non-empty selection, only the selected features that match
	    // sQuery are read. Otherwise the whole layer is searched with sQuery.
	    if (bForceSelection)
	    {
		    ArcGIS.Core.Data.Selection pAssetSelection = assetlayer.GetSelection();
		    if (pAssetSelection != null && pAssetSelection.GetCount() > 0)
				assetCursor = await LayerWrapper.Search(pAssetSelection, sQuery, "");
	    }

	    if (assetCursor == null)
	    {
		    assetCursor = await LayerWrapper.Search(assetlayer, sQuery, "");
	    }
	    
	    if (assetCursor != null)
	    {
		    while (assetCursor.MoveNext()) {
			    try
			    {
			    
				    Row pAssetRow = assetCursor.Current;
				    string sAssetID = "";
				    // Rows with no asset ID are skipped before any other field is read.
				    if (nAssetIDField > -1) sAssetID = pAssetRow[nAssetIDField].DBObj2Str();
				    if (string.IsNullOrEmpty(sAssetID))
				    {
					    continue;
				    }

				    if (pSubtypeList != null)
				    {
					    // The subtype is looked up again only when this row's code differs from
					    // the previous added row's code. A code with no matching subtype makes
					    // First throw, and the row is skipped.
					    subtypeCode = Convert.ToInt32(pAssetRow[sSubtypeFld]);
					    if (subtypeCode != nSubtypeCode || subtypeDomain == null) subtypeDomain = pSubtypeList.First(x => x.GetCode() == subtypeCode);
				    }

				    string sMaterial = "";
				    if (nMaterialFld > -1)
				    {
					    // The material domain depends on the subtype, so it is fetched again
					    // whenever the subtype code changes. Without a coded-value domain, the raw
					    // field value is used as the material.
					    if (subtypeDomain != null && subtypeCode != nSubtypeCode)
					    {
						    codedValueMaterialDomain = assetDef.GetFields()[nMaterialFld].GetDomain(subtypeDomain) as CodedValueDomain;
					    }

					    if (codedValueMaterialDomain == null)
					    {
						    sMaterial = Convert.ToString(pAssetRow[nMaterialFld]);
					    }
					    else
					    {
						    sMaterial = codedValueMaterialDomain.GetName(pAssetRow[nMaterialFld]);
					    }
				    }

				    if (sMaterial == null) sMaterial = "";
				    double rSize = 0;
				    if (nSizeFld > -1)
				    {
					    rSize = Convert.ToDouble(pAssetRow[nSizeFld]);
				    }

				    double rLength = 0;
				    if (nLengthFld > -1)
				    {
					    rLength = Convert.ToDouble(pAssetRow[nLengthFld]);
				    }

				    int nYear = 0;
				    if (nYearFld > -1)
				    {
					    // For date fields, a null value leaves the year at 0.
					    if (bIsUnixTime)
					    {
						    if (pAssetRow[nYearFld] != null) nYear = Convert.ToDateTime(pAssetRow[nYearFld]).Year;
					    }
					    else
					    {
						    nYear = Convert.ToInt32(pAssetRow[nYearFld]);
					    }
				    }

				    double rDepth = 0;
				    if (nDepthFld > -1)
				    {
					    rDepth = Convert.ToDouble(pAssetRow[nDepthFld]);
				    }

				    RehabAssetInfo pAddInfo = new RehabAssetInfo
				    {
					    AssetID = sAssetID,
					    Material = sMaterial,
					    Diameter = rSize,
					    Length = rLength,
					    InstallYear = nYear,
					    Depth = rDepth
				    };
				    // When bPopulateGeometry is set, the feature's shape is read as a polyline and
				    // its vertices are copied into Points.
				    if (bPopulateGeometry)
				    {
					    Feature assetFeature = (Feature)pAssetRow;
					    Polyline pGeometry = (Polyline)assetFeature.GetShape();
					    List<MapPoint> pPointList = new List<MapPoint>();
					    foreach (MapPoint pPoint in pGeometry.Points)
					    {
						    pPointList.Add(pPoint);
					    }
					    pAddInfo.Points = pPointList;
					    assetFeature = null;
					    pGeometry = null;
					    pPointList = null;
				    }

				    pList.Add(pAddInfo);
				    // The subtype code is remembered only after a row is added, so the next row
				    // can reuse the cached subtype and domain.
				    nSubtypeCode = subtypeCode;
				    pAssetRow = null;
				    sAssetID = null;
				    sMaterial = null;
				    pAddInfo = null;
			    }
			    catch (Exception ex)
			    {
			    }
		    }
	    }
    }
    
    /// <summary>
    /// Adds a point overlay for each junction feature that is a hydrant or a pressure point, keeps
    /// the overlay handles in m_pSWMMLinkages, and can zoom to the plotted points. The extent
    /// bounds and bFirstAsset are value parameters, so the caller's copies are not changed.
    /// </summary>
    private async Task SetJunctionMappingHelper(RowCursor pAssetCursor, int nAssetIDFld, Dictionary<string, Junction> pJunctionDict, HashSet<string> pHydrantSet, HashSet<string> pPressureSet, bool bFirstAsset, double rMinX, double rMaxX, double rMinY, double rMaxY, MapView mapView, bool bZoom)
    {
	    try
	    {

		    // Pressure points use a red character marker with a thin red outline. Hydrants use
		    // UDFMapping's default hydrant symbol in blue.
		    CIMCharacterMarker redpointsymbol = SymbolFactory.Instance.ConstructMarker(40, "ESRI Default Marker", "Regular", 16, ColorFactory.Instance.RedRGB) as CIMCharacterMarker;
		    CIMPolygonSymbol pointlinesymbol = redpointsymbol.Symbol;
		    pointlinesymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
		    CIMSymbolReference pointsymbolref = SymbolFactory.Instance.ConstructPointSymbol(redpointsymbol).MakeSymbolReference();
		    CIMSymbolReference pHydrantSymbol = UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.BlueRGB);
		    while (pAssetCursor.MoveNext())
		    {
			    Feature pAssetFtr = (Feature)pAssetCursor.Current;
			    string sAssetID = ((Row)pAssetFtr)[nAssetIDFld].DBObj2Str();
			    if (string.IsNullOrEmpty(sAssetID))
			    {
				    continue;
			    }

			    // A feature whose bare asset ID already has an overlay handle is skipped.
			    if (m_pSWMMLinkages.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    if (!pJunctionDict.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    Junction pJunction = pJunctionDict[sAssetID];
			    if (pJunction == null)
			    {
				    continue;
			    }
                
			    bool bIsHydrant = pHydrantSet.Contains(sAssetID);
			    bool bIsPressure = pPressureSet.Contains(sAssetID);
			    // Junctions that are neither hydrants nor pressure points are not drawn.
			    if (!bIsHydrant && !bIsPressure)
			    {
				    continue;
			    }
                
			    // The point uses the junction's model coordinates and no spatial reference.
			    MapPoint pPoint = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y, null);
			    if (pPoint == null)
			    {
				    continue;
			    }

			    // The first plotted point sets all four bounds. Later points only widen them.
			    if (bFirstAsset) {
					    rMinX = pPoint.X;
					    rMaxX = pPoint.X;
					    rMinY = pPoint.Y;
					    rMaxY = pPoint.Y;
					    bFirstAsset = false;
				    }
				    else
				    {
					    if (pPoint.X < rMinX) rMinX = pPoint.X;
					    if (pPoint.X > rMaxX) rMaxX = pPoint.X;
					    if (pPoint.Y < rMinY) rMinY = pPoint.Y;
					    if (pPoint.Y > rMaxY) rMaxY = pPoint.Y;
				    }

				    if (bIsHydrant)
				    {
					    // Overlays are keyed as the asset ID with "_Hydrant" or "_Pressure"
					    // appended, so a junction that is both gets two overlays. The ContainsKey
					    // checks stop a repeated run from adding the same key twice.
					    if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Hydrant")) m_pSWMMLinkages.Add(sAssetID + "_Hydrant", mapView.AddOverlay(pPoint, pHydrantSymbol));
				    }
				    if (bIsPressure)
				    {
					    if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Pressure")) m_pSWMMLinkages.Add(sAssetID + "_Pressure", mapView.AddOverlay(pPoint, pointsymbolref));
				    }
			    pAssetFtr = null;
			    sAssetID = null;
			    pJunction = null;
			    pPoint = null;


		    }
		    // The map zooms only if at least one point was plotted and bZoom is set.
		    if (!bFirstAsset & bZoom)
		    {
			    Envelope pEnvelope = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY,
				    null);
			    ZoomTo(pEnvelope);
			    pEnvelope = null;
		    }


		    pointsymbolref = null;
		    redpointsymbol = null;
		    pointlinesymbol = null;
		    pHydrantSymbol = null;
	    }
	    catch (Exception ex)
	    {
	    }
    }
    
    /// <summary>
    /// For each conduit feature found in the model, draws a dashed red line from its to-node to its
    /// inlet node and places a light blue marker at the feature's midpoint. The overlay handles are
    /// kept in m_pSWMMLinkages.
    /// </summary>
    private async Task SetConduitMappingHelper(RowCursor pAssetCursor, int nAssetIDFld, Dictionary<string, Conduit> pConduitDict, Dictionary<string, Node> pNodeDict, MapView mapView)
    {
	    try
	    {
		    CIMSymbolReference highlightSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Dash).MakeSymbolReference();
		    var lightblue = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
		    CIMCharacterMarker lightbluemarker = SymbolFactory.Instance.ConstructMarker(87, "ESRI Surveyor", "Regular", 12,
			    lightblue) as CIMCharacterMarker;
		    CIMPolygonSymbol pointlinesymbol = lightbluemarker.Symbol;
		    pointlinesymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(lightblue, 0.5, SimpleLineStyle.Solid);
		    CIMSymbolReference pointsymbolref = SymbolFactory.Instance.ConstructPointSymbol(lightbluemarker).MakeSymbolReference();
		    while (pAssetCursor.MoveNext())
		    {
			    Feature pAssetFtr = (Feature)pAssetCursor.Current;
			    string sAssetID = ((Row)pAssetFtr)[nAssetIDFld].DBObj2Str();
			    if (string.IsNullOrEmpty(sAssetID))
			    {
				    continue;
			    }

			    // The bare asset ID is the key of the conduit's line overlay, so a conduit that
			    // was already drawn is skipped.
			    if (m_pSWMMLinkages.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    if (!pConduitDict.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    Conduit pConduit = pConduitDict[sAssetID];
			    if (pConduit == null)
			    {
				    continue;
			    }

			    // A conduit without an inlet has no from-node to link to, so it is skipped.
			    if (pConduit.Inlet == null)
			    {
				    continue;
			    }

			    string sToNodeID = pConduit.ToNodeId;
			    // Both node IDs must be present in the node dictionary, because their points give
			    // the ends of the line.
			    if (string.IsNullOrEmpty(sToNodeID) || !pNodeDict.ContainsKey(sToNodeID)) {
				    continue;
			    }
			    string sFromNodeID = pConduit.Inlet.Node;
			    if (string.IsNullOrEmpty(sFromNodeID) || !pNodeDict.ContainsKey(sFromNodeID))
			    {
				    continue;
			    }

			    MapPoint pToPoint = MapPointBuilderEx.CreateMapPoint(pNodeDict[sToNodeID].Point.X, pNodeDict[sToNodeID].Point.Y, null);
			    if (pToPoint == null)
			    {
				    continue;
			    }

			    MapPoint pFromPoint = MapPointBuilderEx.CreateMapPoint(pNodeDict[sFromNodeID].Point.X, pNodeDict[sFromNodeID].Point.Y, null);
			    if (pFromPoint == null)
			    {
				    continue;
			    }

			    List<MapPoint> pMapPointList = new List<MapPoint>();
			    pMapPointList.Add(pToPoint);
			    pMapPointList.Add(pFromPoint);
			    
			    var pNewLine = PolylineBuilderEx.CreatePolyline(pMapPointList);

			    // The line is recorded before the midpoint marker is added. If the feature has no
			    // shape, the line stays and only the marker is left out.
			    m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pNewLine, highlightSymbol));
			    
			    Geometry pGeometry = pAssetFtr.GetShape();
			    if (pGeometry == null||pGeometry.IsEmpty)
			    {
				    continue;
			    }

			    // The marker sits at the midpoint of the feature's own polyline, not at the
			    // midpoint of the node-to-node line.
			    MapPoint pMidPoint = GISTools.GetMidPoint((Polyline)pGeometry);
			    if (pMidPoint == null)
			    {
				    continue;
			    }
			    
			    // The marker is keyed as the asset ID with "_Inlet" appended. Because the bare-ID
			    // key added above makes later runs skip this conduit, this key is not added again
			    // for it.
			    m_pSWMMLinkages.Add(sAssetID+"_Inlet", mapView.AddOverlay(pMidPoint, pointsymbolref));
			    pAssetFtr = null;
			    sAssetID = null;
			    pConduit = null;
			    sToNodeID = null;
			    sFromNodeID = null;
			    pToPoint = null;
			    pFromPoint = null;
			    pMapPointList = null;
			    pNewLine = null;
			    pGeometry = null;
			    pMidPoint = null;
		    }
	    

		    highlightSymbol = null;
		    lightblue = null;
		    lightbluemarker = null;
		    pointlinesymbol = null;
		    pointsymbolref = null;
	    }
	    catch (Exception ex)
	    {
	    }
    }
    }
}
