using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Mapping.CommonControls;

using ArcGIS.Desktop.Mapping;
using DevExpress.XtraPrinting.Native;


using CyneTra.Application;
using CyneTra.Calculator;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.UI;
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
        public static async Task CreateProjectGroupMapAsync(List<ProjectContainer> pProjects)
        {
            if (pProjects == null || pProjects.Count < 1) return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            string sPipeIDField = pAssetReginfo.GetActiveAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) return;

            FeatureLayer pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer == null) return;

            try
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Projects");
                if (pLayer == null)
                {
                    // A missing layer is recreated in a geodatabase named after the project key
                    // plus ".gdb", using the active map's spatial reference.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath+=".gdb";
                    if (await GISTools.CreateProjectGroupGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                    {
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\ProjectGroup", "Projects");
                    }
                }

                if (pLayer == null) return;


                // Feature class edits, renderer and layer definition changes all run on the queued
                // task thread.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;
                    // All existing rows are removed first, so the layer holds only the projects in
                    // this call.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (ProjectContainer pProject in pProjects)
                        {
                            string sFilter = "";
                            foreach (RehabPlan pPlan in pProject.CIP)
                            {
                                string sId = pPlan.AssetId;
                                if (string.IsNullOrEmpty(sId)) continue;
                                // Single quotes are doubled so an ID containing a quote stays one
                                // literal in the where clause.
                                sId = sId.Replace("'", "''");
                                if (sFilter.Length < 1)
                                    sFilter = sPipeIDField + "='" + sId + "'";
                                else
                                    sFilter += " or " + sPipeIDField + "='" + sId + "'";
                            }

                            // A project with no asset IDs, or whose buffer comes back null, gets
                            // no feature.
                            if (string.IsNullOrEmpty(sFilter)) continue;

                            Geometry pGeometry = await GISTools.GetBufferGeometry(pAssetLayer, sFilter, 100);
                            if (pGeometry == null)
                            {
                                continue;
                            }

                            // The row buffer is reused for every project; Shape and each copied
                            // property are overwritten before each insert.
                            rowBuffer["Shape"] = pGeometry;
                            // Properties are copied into fields of the same name. UID is skipped,
                            // and a property that cannot be written is passed over without
                            // stopping the insert.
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
                        // Rows are flushed before the renderer and labels are set on the layer.
                        insertCursor.Flush();
                    }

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
        /// Expects to run on the queued task thread; returns with no active map view.
        /// </summary>
        private static void ConfigureProjectGroupLayer(FeatureLayer pLayer, FeatureLayer pAssetLayer)
        {
            if (pLayer == null || MapView.Active == null || MapView.Active.Map == null) return;

            Map pMap = MapView.Active.Map;

            if (pAssetLayer != null)
            {
                var layers = pMap.Layers.ToList();
                int assetLayerIndex = layers.IndexOf(pAssetLayer);
                if (assetLayerIndex >= 0)
                {
                    // Places the project layer just after the asset layer, clamped to the last
                    // index when the asset layer is last.
                    int targetIndex = assetLayerIndex + 1;
                    if (targetIndex > layers.Count - 1) targetIndex = layers.Count - 1;
                    pMap.MoveLayer(pLayer, targetIndex);
                }
            }

            pLayer.SetTransparency(39.1);
            pLayer.SetLabelVisibility(true);

            if (pLayer.GetDefinition() is not CIMFeatureLayer featureLayer) return;

            List<CIMLabelClass>? labelClasses = featureLayer.LabelClasses?.ToList() ?? new List<CIMLabelClass>();
            // Uses the first existing label class; otherwise a new "Class 1" is added to the
            // definition.
            CIMLabelClass pLabelClass = labelClasses.FirstOrDefault() ?? new CIMLabelClass { Name = "Class 1", Visibility = true };
            if (!labelClasses.Contains(pLabelClass))
            {
                labelClasses.Add(pLabelClass);
                featureLayer.LabelClasses = labelClasses.ToArray();
            }
            pLabelClass.Visibility = true;
            pLabelClass.ExpressionEngine = LabelExpressionEngine.VBScript;
            // Shows the name and then the first three characters of Cost divided by 1000; a cost
            // of 125000 is labelled "$125K".
            pLabelClass.Expression = "[Name]+ vbnewline + \"$\"+Left(([Cost]/1000), 3) + \"K\"";
            pLayer.SetDefinition(featureLayer);
        }

        /// <summary>
        /// Returns the first free "ScenarioN" counting from 1, compared case-insensitively. With a
        /// null list it asks the service, and returns "Scenario1" if that is null too.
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

        public static bool ScenarioExists(string sName)
        {
            var pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios == null) return false;

            return ScenarioExists(pScenarios, sName);
        }

        /// <summary>
        /// Names are compared case-insensitively; a null list means no match.
        /// </summary>
        public static bool ScenarioExists(List<ScenarioInfo>? pScenarios, string sName)
        {
            if (pScenarios == null) return false;

            return pScenarios.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Read by name through reflection. A missing property or a non-bool value counts as true,
        /// so weighting stays on by default.
        /// </summary>
        public static bool GetProjectApplyRiskWeighting(ProjectManagementInfo? pProjectInfo)
        {
            var pProp = pProjectInfo?.GetType().GetProperty("ProjectApplyRiskWeighting", BindingFlags.Public | BindingFlags.Instance);
            if (pProp == null) return true;
            if (pProp.GetValue(pProjectInfo) is bool bValue) return bValue;
            return true;
        }

        /// <summary>
        /// Does nothing when the property is absent or read-only.
        /// </summary>
        public static void SetProjectApplyRiskWeighting(ProjectManagementInfo? pProjectInfo, bool bValue)
        {
            var pProp = pProjectInfo?.GetType().GetProperty("ProjectApplyRiskWeighting", BindingFlags.Public | BindingFlags.Instance);
            if (pProp == null || !pProp.CanWrite) return;
            pProp.SetValue(pProjectInfo, bValue);
        }

        public static void CalculateProjectStatics(List<ProjectContainer>? pProjects, GroupRiskNormMethod nNormMethod)
        {
            CalculateProjectStatics(pProjects, true, nNormMethod);
        }

        public static void CalculateProjectStatics(List<ProjectContainer>? pProjects, bool bApplyRiskWeighting, GroupRiskNormMethod nNormMethod)
        {
            if (pProjects == null || pProjects.Count < 1) return;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = pAssetRegInfo?.IsWater() ?? false;
            bool bHasPipeRiskWeight = pAssetRegInfo != null && pAssetRegInfo.IsPipe(pAssetRegInfo.GetActiveAssetType());
            if (!bApplyRiskWeighting)
            {
                foreach (var pProject in pProjects)
                    CalculateProjectStatics(pProject, false, GroupRiskNormMethod.None);
                return;
            }

            // With no pipe asset type, no normalization is used. Isolation and low-pressure counts
            // are only used for water; any other network falls back to none. Length weighting is
            // kept in both cases.
            if (!bHasPipeRiskWeight && nNormMethod != GroupRiskNormMethod.None) nNormMethod = GroupRiskNormMethod.None;
            else if (!bIsWater && (nNormMethod == GroupRiskNormMethod.IsolateCount || nNormMethod == GroupRiskNormMethod.LowPressCount)) nNormMethod = GroupRiskNormMethod.None;

            // One total is taken across every project, so all projects are scaled by the same
            // denominator.
            double rTotalWeight = GetProjectRiskTotalWeight(pProjects, nNormMethod);
            if (nNormMethod != GroupRiskNormMethod.None && rTotalWeight <= 0)
                nNormMethod = GroupRiskNormMethod.None;

            foreach (var pProject in pProjects)
            {
                CalculateProjectStatics(pProject, true, nNormMethod, rTotalWeight);
            }
        }

        public static void CalculateProjectStatics(ProjectContainer? pProject, bool bNormalizeByLength)
        {
            CalculateProjectStatics(pProject, bNormalizeByLength ? GroupRiskNormMethod.Length : GroupRiskNormMethod.None);
        }

        public static void CalculateProjectStatics(ProjectContainer? pProject, GroupRiskNormMethod nNormMethod, double rTotalWeight = 0)
        {
            CalculateProjectStatics(pProject, true, nNormMethod, rTotalWeight);
        }

        /// <summary>
        /// Sums cost, length and customer counts over the plan list and sets each plan's weighted
        /// scores. A non-positive total weight drops to unweighted, so no factor is divided by
        /// zero. Minimum and maximum risk level rely on the RiskLevel enum order; if no plan is
        /// compared, they stay Excluded and VeryLow.
        /// </summary>
        public static void CalculateProjectStatics(ProjectContainer? pProject, bool bApplyRiskWeighting, GroupRiskNormMethod nNormMethod, double rTotalWeight = 0)
        {
            if (pProject?.CIP == null) return;
            int nCount = pProject.CIP.Count;
            if (nCount < 1) return;

            if (!bApplyRiskWeighting) nNormMethod = GroupRiskNormMethod.None;
            // Called for one project, the total comes from that project's own plans, so its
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
            RiskLevel nMaxRiskLevel = RiskLevel.VeryLow;
            RiskLevel nMinRiskLevel = RiskLevel.Excluded;

            foreach (var pRehabPlan in pProject.CIP)
            {
                if (pRehabPlan == null) continue;

                rCost += pRehabPlan.Cost;
                rLength += pRehabPlan.Length;
                nIsolateCount += pRehabPlan.IsolateCount;
                nLowPressCount += pRehabPlan.LowPressCount;
                if (!bApplyRiskWeighting || nNormMethod == GroupRiskNormMethod.None)
                {
                    pRehabPlan.WeightedRiskScore = pRehabPlan.RiskScore;
                    pRehabPlan.WeightedNormalizedRisk = pRehabPlan.NormalizedRisk;
                    rRiskScore += pRehabPlan.RiskScore;
                    rNormRiskScore += pRehabPlan.NormalizedRisk;
                }
                else
                {
                    // Each plan's factor is its share of the total weight. Lengths 30 and 70 with
                    // total 100 give 0.3 and 0.7, so risks 5 and 8 sum to 1.5 + 5.6 = 7.1, the
                    // length-weighted mean. When the total spans several projects, each project
                    // gets only its part of that group mean.
                    double rNormFactor = 0;
                    if (nNormMethod == GroupRiskNormMethod.Length && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.Length / rTotalWeight;
                    else if (nNormMethod == GroupRiskNormMethod.IsolateCount && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.IsolateCount / rTotalWeight;
                    else if (nNormMethod == GroupRiskNormMethod.LowPressCount && rTotalWeight > 0)
                        rNormFactor = pRehabPlan.LowPressCount / rTotalWeight;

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

            if (!bApplyRiskWeighting)
            {
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore, 2);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore, 2);
                return;
            }

            // Unweighted scores are a plain mean over the CIP count, rounded to 2 places. Weighted
            // scores are already a weighted mean, so they are stored as sums rounded to 3 places.
            if (nNormMethod == GroupRiskNormMethod.None)
            {
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore / nCount, 2);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore / nCount, 2);
            }
            else
            {
                pProject.AverageRiskScore = (float)Math.Round(rRiskScore, 3);
                pProject.AverageNormalizedRisk = (float)Math.Round(rNormRiskScore, 3);
            }
        }

        /// <summary>
        /// Returns 0 for None or an empty list; callers read 0 as no usable weight.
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
        /// Only results with a matching pipe weight are changed; the others keep their counts.
        /// </summary>
        public static void ApplyPipeRiskWeights(IEnumerable<RiskResult>? pRiskResults, ValveCriticalityInfo? pValveCritiInfo)
        {
            if (pRiskResults == null) return;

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
        /// Maps pipe IDs to customer counts. PipePoundInfos entries come first and are stored under
        /// both the asset ID and the dictionary key. PoundInfos only add pipes not seen yet.
        /// Returns null without valve data, which callers treat like an empty map.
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
                    if (!string.IsNullOrEmpty(pPipePoundInfo.PoundID) && poundDict.ContainsKey(pPipePoundInfo.PoundID))
                        nLowPressCount = GetPipeLowPressureCustomerCount(pPipePoundInfo.AssetID, poundDict[pPipePoundInfo.PoundID], pPipePoundInfo.ConnectedCustomers);

                    // ConnectedCustomers becomes the isolation count. Low-pressure customers are
                    // nonzero only when the pipe is listed in its pound's low-pressure set.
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
                        // A pound's customers go to its pipe only when the pound has exactly one
                        // pipe. With several pipes each gets 0, so the pound total is not counted
                        // once per pipe.
                        int nPipeConnectedCustomers = pPoundInfo.PipeIDs.Count == 1 ? pPoundInfo.CustomerCount : 0;

                        int nLowPressCount = GetPipeLowPressureCustomerCount(sPipeID, pPoundInfo, nPipeConnectedCustomers);
                        AddPipeRiskWeight(pWeightDict, sPipeID, nPipeConnectedCustomers, nLowPressCount);
                    }
                }
            }

            return pWeightDict;
        }

        private static int GetPipeLowPressureCustomerCount(string sPipeID, PoundInfo? pPound, int nPipeConnectedCustomers)
        {
            var lowPressurePipeIDs = GetLowPressurePipeIDs(pPound);

            if (string.IsNullOrEmpty(sPipeID) || pPound == null || lowPressurePipeIDs == null || lowPressurePipeIDs.Count < 1) return 0;
            if (!lowPressurePipeIDs.Contains(sPipeID)) return 0;

            return Math.Max(0, nPipeConnectedCustomers);
        }

        /// <summary>
        /// The property is read by name through reflection. If PoundInfo has no such property, or
        /// it is not a HashSet&lt;string&gt;, the result is null and every pipe gets 0 low-pressure
        /// customers.
        /// </summary>
        private static HashSet<string>? GetLowPressurePipeIDs(PoundInfo? pPound)
        {
            if (pPound == null) return null;

            var pProp = pPound.GetType().GetProperty("LowPressurePipeIDs", BindingFlags.Public | BindingFlags.Instance);
            return pProp?.GetValue(pPound) as HashSet<string>;
        }

        /// <summary>
        /// A later write for the same ID replaces the earlier one, and negative counts are clamped
        /// to 0. For an ID containing "_PART" after its first character, the base ID from
        /// StringHandling.GetFirstToken is also mapped. That base entry is taken by the first part
        /// added and never replaced.
        /// </summary>
        private static void AddPipeRiskWeight(Dictionary<string, PipeRiskWeight> pWeightDict, string sPipeID, int nIsolateCount, int nLowPressCount)
        {
            if (pWeightDict == null || string.IsNullOrEmpty(sPipeID)) return;

            pWeightDict[sPipeID] = new PipeRiskWeight()
            {
                IsolateCount = Math.Max(0, nIsolateCount),
                LowPressCount = Math.Max(0, nLowPressCount)
            };

            if (sPipeID.IndexOf("_PART") > 0)
            {
                string sBaseID = StringHandling.GetFirstToken(sPipeID, "_PART");
                if (!string.IsNullOrEmpty(sBaseID) && !pWeightDict.ContainsKey(sBaseID))
                    pWeightDict[sBaseID] = pWeightDict[sPipeID];
            }
        }

        /// <summary>
        /// Exact ID first; a "_PART" ID then falls back to its base ID, so split pipes can share
        /// the weight of the whole pipe.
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
        /// Same numbering as scenarios: first free "QueryN", case-insensitive.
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

        public static bool QueryExists(string sName)
        {
            var pQueries = AssetService.GetInstance().GetQueryInfos();
            if (pQueries == null) return false;

            return pQueries.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// First free "QuerySetN", case-insensitive; "QuerySet1" when no sets are returned.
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

        public static bool QuerySetExists(string sName)
        {
            var pQuerySets = AssetService.GetInstance().GetQuerySetInfos();
            if (pQuerySets == null) return false;

            return pQuerySets.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }
    }
}
