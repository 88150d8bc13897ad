/*
 * Static helpers on the AssetModule partial class that cover project grouping for pipe assets.
 * They open the grouping dialog and the group report for the active analysis or a named one,
 * summarize risk results by level, and roll up each project's cost, length and risk. They also
 * draw each project group as a buffered polygon on a "Projects" layer: the layer's file
 * geodatabase is created if needed, its feature class is cleared and refilled on the QueuedTask,
 * and the layer is then styled and labelled. Other helpers make unique default names for
 * scenarios, queries and query sets, list digital twin field names, and check product licenses;
 * most state comes from the AssetService and AppService singletons.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Catalog;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Analysis;
using CyneTra.Core.Common;
using CyneTra.Core.CSharp;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.State;
using CyneTra.Editor;
using CyneTra.Editor.Survey;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {

        /// <summary>
        /// Uses the pipe asset type to look up the active analysis's display name, then passes that
        /// name to GroupProject(string).
        /// </summary>
        public static void GroupProject()
        {
            int nMainType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            string sCurrAnalysisName = AssetService.GetInstance().GetActiveAssetAnalysisName(nMainType, AssetNameType.Display);
            GroupProject(sCurrAnalysisName);
        }


        /// <summary>
        /// Uses the pipe asset type to look up the active analysis's display name, then passes that
        /// name to the named report overload.
        /// </summary>
        public static void LuanchProjectGroupReport()
        {
            int nMainType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            string sCurrAnalysisName = AssetService.GetInstance().GetActiveAssetAnalysisName(nMainType, AssetNameType.Display);
            LuanchProjectGroupReport(sCurrAnalysisName);
        }
        /// <summary>
        /// Groups results by RiskLevel in order of first appearance and gives each group its enum
        /// name, its count and its total length divided by a unit factor. The factor is 5280, or
        /// 1000 when the default asset unit type is Metric. For example, two Red results with
        /// lengths 4000 and 6560 give one summary with Count 2 and Length 10560 / 5280 = 2. A null
        /// or empty input returns null, not an empty list, so callers must check for null.
        /// </summary>
        public static List<RiskSummary> GetRiskSummaryArray(List<RiskResult> pRiskResults)
        {
            if (pRiskResults == null || pRiskResults.Count < 1)
                return null;
            // Starts with the non-metric factor; the metric check below is the only thing that
            // changes it.
            double rUnitConversion = 5280;
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo.DefaultAssetUnitType == AssetUnitType.Metric)
            {
                rUnitConversion = 1000;
            }
            var summary = pRiskResults.GroupBy(line => line.RiskLevel)
               .Select(g => new RiskSummary
               {
                   RiskLevel = g.FirstOrDefault().RiskLevel.ToString(),
                   Length = g.Sum(pc => pc.Length) / rUnitConversion,
                   Count = g.Count()
               }).ToList();
            return summary;
        }
        /// <summary>
        /// Opens the grouping dialog for the named management record of the pipe asset type. When
        /// no record exists, a new one is built in memory and is not saved here.
        /// </summary>
        public static void GroupProject(string sName)
        {
            int nMainType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            ProjectManagementInfo pManager = AssetService.GetInstance().GetProjectManagementInfo(nMainType, sName);
            if (pManager== null)
            {
                pManager = new ProjectManagementInfo();
                // An empty or null name falls back to "ProjectManagement1", so the new record
                // always has a name.
                pManager.Name = string.IsNullOrEmpty(sName) ? "ProjectManagement1" : sName;
                pManager.Groupings = ProjectGrouping.GetProjectGroupingSeeds();
                pManager.Projects = new List<ProjectContainer>();
            }
            frmAssetProjectGrouping gui = new frmAssetProjectGrouping();
            // The dialog is shown only when Init accepts the record; otherwise the method returns
            // without any message.
            if (gui.Init(pManager))
            {
                gui.ShowDialog();
            }
        }
        /// <summary>
        /// Loads the named management record, shows its projects in the report dialog, then saves
        /// the record back to the database.
        /// </summary>
        public static void LuanchProjectGroupReport(string sName)
        {
            if (AssetService.GetInstance() == null)
                return;
            int nMainType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            ProjectManagementInfo pManager = AssetService.GetInstance().GetProjectManagementInfo(nMainType, sName);
            var pProjects = pManager?.Projects;
            // A missing record and a record with no projects both end here with the same message,
            // and nothing is saved.
            if (pProjects == null || pProjects.Count==0)
            {
                ServiceModule.ShowMsg("Project group data is empty.");
                return;
            }
            // ShowDialog is modal, so this call returns only after the report window is closed,
            // and the save below runs afterwards.
            LuanchProjectGroupReport(pProjects, pManager?.Name);
            if (pManager!=null)
            {
                // pProjects is the same list reference taken from the record, so any changes made
                // to that list during the report are what gets saved.
                pManager.Projects = pProjects;
                AssetService.GetInstance().SaveProjectManagementInfoToDB(nMainType, pManager);
            }
        }
        /// <summary>
        /// Creates a report window for the given projects. It is shown only if Init returns true,
        /// and sReportName defaults to an empty string.
        /// </summary>
        public static void LuanchProjectGroupReport(List<ProjectContainer> pProjects, string sReportName="")
        {
            frmProjectGroupReport gui = new frmProjectGroupReport();
            if (gui.Init(pProjects, sReportName))
            {
                gui.ShowDialog();
            }
        }

        /// <summary>
        /// Joins the IDs into one OR clause. sIDField is placed directly before the quoted value,
        /// so it must already contain the operator. For example, "AssetId=" with ["A1", "O'B"]
        /// gives "AssetId='A1' or AssetId='O''B'". An empty list returns "". A null ID becomes an
        /// empty quoted value, because adding a null string in C# adds nothing.
        /// </summary>
        private static string GetIDsSelectionFilter(string sIDField, List<string> sIDs)
        {
            string sID = "";
            foreach (string sAssetId in sIDs)
            {
                // Doubles single quotes so that an ID containing an apostrophe stays inside its
                // quoted literal.
                string sSafeId = sAssetId?.Replace("'", "''");
                if (sID.Length < 1)
                {
                    sID = sIDField + "'" + sSafeId + "'";
                }
                else
                {
                    sID = sID + " or " + sIDField + "'" + sSafeId + "'";
                }
            }
            return sID;
        }

        /// <summary>
        /// Rebuilds the project group layer from the given projects. The method quietly returns if
        /// the list is empty or if the asset registration, the ID field or the active asset layer
        /// is missing. Errors thrown later, including those from the queued work, are shown as a
        /// message instead of being passed to the caller.
        /// </summary>
        public static async Task CreateProjectGroupMapAsync(List<ProjectContainer> pProjects)
        {
            if (pProjects == null || pProjects.Count < 1)
                return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            string sPipeIDField = pAssetReginfo.GetActiveAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
                return;

            var pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer==null)
                return;

            try
            {
                // Looks for a layer named "Projects" and reuses it, so its existing features are
                // replaced below rather than a second layer being added.
                var pLayer = LayerWrapper.GetFeatureLayer("Projects");
                if (pLayer == null)
                {
                    // The geodatabase path comes from the project key with ".gdb" added; if there
                    // is no key, no layer can be created and the method stops.
                    string sPath=ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath))
                        return;
                    sPath += ".gdb";
                    // The new geodatabase uses the active map's spatial reference. If there is no
                    // active map view, the exception goes to the catch below and is shown as a
                    // message.
                    if (!await GISTools.CreateProjectGroupGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                        return;
                    // The layer points at the "ProjectGroup" feature class inside that geodatabase
                    // and is named "Projects", so the next call finds it by name.
                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath+ "\\ProjectGroup", "Projects");
                }

                if (pLayer == null)
                    return;

                // Feature class edits, rendering and CIM definition calls all run inside this
                // QueuedTask. This includes ConfigureProjectGroupLayer, which relies on being
                // called from here.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null)
                        return;

                    // An empty QueryFilter matches every row, so all old project shapes are
                    // removed before the current list is written.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    // One insert cursor and one row buffer are used for every project; Flush at
                    // the end writes the buffered rows.
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (ProjectContainer pProject in pProjects)
                        {
                            string sFilter = "";
                            // Builds the same kind of OR filter as GetIDsSelectionFilter, with "="
                            // added here. Plans whose asset ID is null or empty are skipped.
                            foreach (RehabPlan pPlan in pProject.CIP)
                            {
                                string sId = pPlan.AssetId?.Replace("'", "''");
                                if (string.IsNullOrEmpty(sId))
                                    continue;
                                if (sFilter.Length < 1)
                                {
                                    sFilter = sPipeIDField + "='" + sId + "'";
                                }
                                else
                                {
                                    sFilter = sFilter + " or " + sPipeIDField + "='" + sId + "'";
                                }
                            }
                            // A project with no usable asset IDs, or whose filter returns no
                            // buffer geometry below, gets no feature at all.
                            if (string.IsNullOrEmpty(sFilter))
                                continue;
                            // Buffers the asset layer features that match the filter by a distance
                            // of 100, giving one shape per project.
                            var pGeometry = await GISTools.GetBufferGeometry(pAssetLayer, sFilter, 100);
                            if (pGeometry == null)
                            {
                                continue;
                            }

                            // The buffer is reused, so Shape and each copied field overwrite the
                            // previous project's values before the insert.
                            rowBuffer["Shape"] = pGeometry;
                            // Copies each public property of the project into the field with the
                            // same name, using reflection. UID is skipped. Properties with no
                            // matching field, or whose values the field rejects, throw; the empty
                            // catch swallows this, so those fields are simply not written.
                            foreach (var prop in pProject.GetType().GetProperties())
                            {
                                try
                                {
                                    if (prop.Name == "UID")
                                        continue;
                                    // Null values are written as null explicitly, so a value left
                                    // in the reused buffer by the previous project does not carry
                                    // over.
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
                        insertCursor.Flush();
                    }
                    // A unique value renderer on the Name field gives each project group its own
                    // symbol; this needs Name to have been copied from the project property.
                    UniqueValueRendererDefinition uvr = new UniqueValueRendererDefinition()
                    {
                        ValueFields = new List<string>(new[] { "Name" }),
                    };
                    CIMRenderer cimRenderer = pLayer.CreateRenderer(uvr);
                    pLayer.SetRenderer(cimRenderer);
                    // Runs on the same QueuedTask because reading and writing the layer's CIM
                    // definition must happen there.
                    ConfigureProjectGroupLayer(pLayer, pAssetLayer);
                });

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        /// <summary>
        /// Places the project layer just below the asset layer, makes it partly transparent, and
        /// sets up a label class that shows each project's name and cost.
        /// </summary>
        private static void ConfigureProjectGroupLayer(FeatureLayer pLayer, FeatureLayer pAssetLayer)
        {
            // Without an active map there is nothing to reorder or label, so the method returns
            // before changing the layer.
            if (pLayer == null || MapView.Active == null || MapView.Active.Map==null)
                return;
            var pMap = MapView.Active.Map;
            if (pAssetLayer != null)
            {
                // Map.Layers holds only top-level layers. An asset layer inside a group layer
                // gives an index of -1, and then the layer is not moved.
                var lays = pMap.Layers.ToList();
                int nIndex = lays.IndexOf(pAssetLayer);
                if (nIndex>-1)
                {
                    // Index 0 is the top of the table of contents, so index + 1 is just below the
                    // asset layer. For example, with three layers and the asset layer at index 2,
                    // 3 is clamped back to 2, the last position.
                    int nNewIndex = nIndex + 1;
                    if (nNewIndex > lays.Count - 1)
                        nNewIndex = lays.Count - 1;
                    pMap.MoveLayer(pLayer, nNewIndex);
                }
            }
            pLayer.SetTransparency(39.1);
            pLayer.SetLabelVisibility(true);

            //Configure labeling
            var pCIMFeatureLayer = (pLayer as Layer).GetDefinition() as CIMFeatureLayer;
            if (pCIMFeatureLayer == null)
                return;
            // Any existing label classes are kept and only the first one is changed; a missing
            // array is treated as an empty list.
            var labelClasses = pCIMFeatureLayer.LabelClasses?.ToList() ?? new List<CIMLabelClass>();
            var labelClass = labelClasses.FirstOrDefault();

            if (labelClass == null)
            {
                // With no label class, a visible "Class 1" is added and put on the definition; the
                // edits below then change this same object through its reference.
                labelClass = new CIMLabelClass
                {
                    Name = "Class 1",
                    Visibility = true,
                };
                labelClasses.Add(labelClass);
                pCIMFeatureLayer.LabelClasses = labelClasses.ToArray();
            }
            labelClass.Visibility = true;
            // The VBScript engine is needed for the vbnewline, CStr and Round syntax used in the
            // expression below.
            labelClass.ExpressionEngine = LabelExpressionEngine.VBScript;
            // The VBScript label shows the project name, then a new line, then "$", Cost/1000
            // rounded to a whole number, and "K". For example, a cost of 250000 gives 250 and
            // is labelled "$250K".
            labelClass.Expression = "[Name]+ vbnewline + \"$\"+CStr(Round([Cost]/1000)) + \"K\"";

            // Changes to the CIM object take effect only after the definition is written back to
            // the layer.
            pLayer.SetDefinition(pCIMFeatureLayer);
        }

        /// <summary>
        /// Returns the first name "Scenario1", "Scenario2" and so on that no scenario already uses,
        /// ignoring case. With no list given, it loads the scenarios from the asset service. For
        /// example, existing "scenario1" and "Scenario2" give "Scenario3", while existing
        /// "Scenario2" alone gives "Scenario1". If no list can be found at all, "Scenario1" is
        /// returned.
        /// </summary>
        public static string GetNextScenarioName(List<ScenarioInfo> pScenarios)
        {
            string sName = "Scenario1";
            if (pScenarios == null)
                pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios == null)
                return sName;
            int nIndex = 1;
            while (pScenarios.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                nIndex++;
                sName = "Scenario" + nIndex;
            }
            return sName;
        }
        /// <summary>
        /// Loads the scenarios from the asset service; if none can be loaded, the name is treated
        /// as free.
        /// </summary>
        public static bool ScenarioExists(string sName)
        {
            var scenarios = AssetService.GetInstance().GetScenarioInfos();
            if (scenarios == null)
                return false;
            return ScenarioExists(scenarios, sName);
        }
        /// <summary>
        /// Compares names by upper-casing both sides, so "scenario1" matches "Scenario1".
        /// </summary>
        public static bool ScenarioExists(List<ScenarioInfo> pScenarios, string sName)
        {
            if (pScenarios == null)
                return false;
            return pScenarios.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Rolls up the project's CIP plans: total cost and length, the lowest and highest risk
        /// levels, and the average risk score and normalized risk, rounded to two decimals. When
        /// normalizing, each plan's risks are weighted by its length and the sums are divided by
        /// the total length. For example, plans with length 100 and score 2, and length 300 and
        /// score 4, give (200 + 1200) / 400 = 3.5, against (2 + 4) / 2 = 3 without weighting. A
        /// null or empty CIP leaves the project unchanged.
        /// </summary>
        public static void CalculateProjectStatics(ProjectContainer pProject, bool bNormalizeByLength)
        {
            if (pProject.CIP == null)
                return;
            int nCount = pProject.CIP.Count;
            if (nCount < 1)
                return;
            double rCost = 0;
            double rLength = 0;
            float rRiskScore = 0;
            float rNormalRisk = 0;
            // Max starts at None and min at Red, and enum values are compared, so the plans' own
            // levels replace these starting bounds.
            RiskLevel nMaxRiskLevel = RiskLevel.None;
            RiskLevel nMinRiskLevel = RiskLevel.Red;
            foreach (RehabPlan pPlan in pProject.CIP)
            {
                rCost += pPlan.Cost;
                rLength += pPlan.Length;
                if (bNormalizeByLength)
                {
                    rRiskScore += pPlan.RiskScore * (float)pPlan.Length;
                    rNormalRisk += pPlan.NormalizedRisk * (float)pPlan.Length;
                }
                else
                {
                    rRiskScore += pPlan.RiskScore;
                    rNormalRisk += pPlan.NormalizedRisk;
                }
                if (nMaxRiskLevel < pPlan.RiskLevel)
                    nMaxRiskLevel = pPlan.RiskLevel;
                if (nMinRiskLevel > pPlan.RiskLevel)
                    nMinRiskLevel = pPlan.RiskLevel;
            }

            pProject.Cost = rCost;
            pProject.Length = rLength;
            pProject.MinimumRiskLevel = nMinRiskLevel;
            pProject.MaximumRiskLevel = nMaxRiskLevel;
            // If the total length is zero or less, the else branch divides by the plan count
            // instead, even when weighting is on; with weighting on, those sums are the
            // length-weighted ones.
            if (bNormalizeByLength && rLength > 0)
            {
                pProject.AverageRiskScore = (float)(Math.Round(rRiskScore / rLength, 2));
                pProject.AverageNormalizedRisk = (float)(Math.Round(rNormalRisk / rLength, 2));
            }
            else
            {
                pProject.AverageRiskScore = (float)(Math.Round(rRiskScore / nCount, 2));
                pProject.AverageNormalizedRisk = (float)(Math.Round(rNormalRisk / nCount, 2));
            }


        }
        /// <summary>
        /// Returns the first name "Query1", "Query2" and so on that no stored query uses, ignoring
        /// case, or "Query1" when the query list is null.
        /// </summary>
        public static string GetNextQueryName()
        {
            string sName = "Query1";
            var infos = AssetService.GetInstance().GetQueryInfos();
            if (infos == null)
                return sName;
            int nIndex = 1;
            while (infos.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                nIndex++;
                sName = "Query" + nIndex;
            }
            return sName;
        }
        /// <summary>
        /// Checks, ignoring case, whether a stored query already has this name; a null list means
        /// no match.
        /// </summary>
        public static bool QueryExists(string sName)
        {
            var infos = AssetService.GetInstance().GetQueryInfos();
            if (infos == null)
                return false;
            return infos.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }
        /// <summary>
        /// Returns the first name "QuerySet1", "QuerySet2" and so on that no stored query set uses,
        /// ignoring case, or "QuerySet1" when the list is null.
        /// </summary>
        public static string GetNextQuerySetName()
        {
            string sName = "QuerySet1";
            var infos = AssetService.GetInstance().GetQuerySetInfos();
            if (infos == null)
                return sName;
            int nIndex = 1;
            while (infos.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                nIndex++;
                sName = "QuerySet" + nIndex;
            }
            return sName;
        }
        /// <summary>
        /// Checks, ignoring case, whether a stored query set already has this name; a null list
        /// means no match.
        /// </summary>
        public static bool QuerySetExists(string sName)
        {
            var infos = AssetService.GetInstance().GetQuerySetInfos();
            if (infos == null)
                return false;
            return infos.Any(p => p.Name.ToUpper() == sName.ToUpper());
        }
        /// <summary>
        /// Builds the ordered field names for a digital twin asset type. AssetId and Description
        /// always come first, and sewer adds Tag; nType is read as a WaterAssetType or a
        /// SewerAssetType depending on bIsWater. For example, a water Tank gives 2 + 14 = 16 names.
        /// A type with no case, or a sewer Pump, gets only the base names. bAllowSpace chooses
        /// between the spaced and the compact spellings of a few sewer names.
        /// </summary>
        public static string[] GetDigitalTwinFieldArray(bool bIsWater, int nType, bool bIncludeOuput=false, bool bAllowSpace=true)
        {
            var output = new List<string>();
            output.Add("AssetId");
            output.Add("Description");
            if (bIsWater)
            {
                switch (nType)
                {
                    case (int)WaterAssetType.Junction:
                        output.Add("BaseDemand");
                        output.Add("Elevation");
                        output.Add("EmitFlowCoeff");
                        output.Add("InitQuality");
                        output.Add("SourceQuality");
                        output.Add("Demand");
                        output.Add("Head");
                        output.Add("Pressure");
                        output.Add("Quality");
                        output.Add("MinDemand");
                        output.Add("MaxDemand");
                        output.Add("MinHead");
                        output.Add("MaxHead");
                        output.Add("MinPressure");
                        output.Add("MaxPressure");
                        output.Add("FireflowDemand");
                        output.Add("FireAvailableFlow");
                        break;

                    case (int)WaterAssetType.Tank:
                        output.Add("Elevation");
                        output.Add("Diameter");
                        output.Add("InitLevel");
                        output.Add("MinLevel");
                        output.Add("MaxLevel");
                        output.Add("MinVolume");
                        output.Add("MixingFraction");
                        output.Add("BulkReactionCoeff");
                        output.Add("InitQuality");
                        output.Add("SourceQuality");
                        output.Add("Flow");
                        output.Add("Head");
                        output.Add("Pressure");
                        output.Add("Quality");
                        break;
                    case (int)WaterAssetType.Reservoir:
                        output.Add("Elevation");
                        output.Add("InitQuality");
                        output.Add("SourceQuality");
                        output.Add("Flow");
                        output.Add("Head");
                        output.Add("Pressure");
                        output.Add("Quality");

                        break;
                    case (int)WaterAssetType.Pump:
                        output.Add("MinorLoss");
                        output.Add("Power");
                        output.Add("InitialStatus");
                        output.Add("SpeedSetting");
                        output.Add("EnergyPrice");
                        output.Add("Flow");
                        output.Add("Headloss");
                        output.Add("Quality");
                        break;
                    case (int)WaterAssetType.Valve:
                        output.Add("Diameter");
                        output.Add("ValveType");
                        output.Add("InitialStatus");
                        output.Add("InitialSetting");
                        output.Add("MinorLoss");
                        output.Add("Flow");
                        output.Add("Headloss");
                        output.Add("Quality");
                        break;
                    case (int)WaterAssetType.Pipe:
                        output.Add("Diameter");
                        output.Add("Length");
                        output.Add("Roughness");
                        output.Add("MinorLoss");
                        output.Add("CheckValve");
                        output.Add("InitialStatus");
                        output.Add("InitialSetting");
                        output.Add("BulkCoeff");
                        output.Add("WallCoeff");
                        output.Add("Flow");
                        output.Add("Velocity");
                        output.Add("Headloss");
                        output.Add("UnitHeadloss");
                        output.Add("Pressure");
                        output.Add("MinFlow");
                        output.Add("MaxFlow");
                        output.Add("MinVelocity");
                        output.Add("MaxVelocity");
                        output.Add("MinUnitHeadloss");
                        output.Add("MaxUnitHeadloss");
                        output.Add("MinPressure");
                        output.Add("MaxPressure");
                        output.Add("LowPressureNode");
                        output.Add("HighVelocityPipe");
                        output.Add("HighHeadlossPipe");
                        output.Add("ImpactedDmd");
                        output.Add("ImpactedJunctions");
                        output.Add("ImpactedPopulation");
                        break;
                }
            }
            else
            {
                output.Add("Tag");
                switch (nType)
                {
                    case (int)SewerAssetType.Junction:
                    case (int)SewerAssetType.Storage:
                    case (int)SewerAssetType.ControlStructure:
                    case (int)SewerAssetType.Generic:
                        output.Add("Elevation");
                        output.Add("RimElv");
                        // Storage is the only one of these four node types that leaves out
                        // DepthMax; MaxDepth is still added further down.
                        if (nType != (int)SewerAssetType.Storage)
                            output.Add("DepthMax");
                        output.Add("Depth");
                        output.Add("Head");
                        output.Add("Volume");

                        // The spaced and compact names differ only by their spaces here. Code that
                        // matches these names against fields or columns must use the same
                        // bAllowSpace setting.
                        if (bAllowSpace)
                        {
                            output.Add("Lateral Inflow");
                            output.Add("Total Inflow");
                        }
                        else
                        {
                            output.Add("LateralInflow");
                            output.Add("TotalInflow");
                        }
                        output.Add("Flooding");
                        output.Add("AvgDepth");
                        output.Add("MaxDepth");
                        output.Add("MaxHead");
                        output.Add("MaxLatInflow");
                        output.Add("MaxTotalInflow");
                        output.Add("LatInflowVol");
                        output.Add("TotalInflowVol");
                        output.Add("BalanceErr");
                        output.Add("SurchargedHr");
                        output.Add("MaxHeightAboveCrown");
                        output.Add("MinDepthBelowRim");
                        output.Add("MaxFlooding");
                        output.Add("FloodedHr");
                        output.Add("TotalFloodVol");
                        output.Add("MaxPondDepth");
                        break;
                    case (int)SewerAssetType.Outfall:
                        output.Add("Flow");
                        output.Add("Velocity");
                        output.Add("Volume");
                        output.Add("MaxFlow");
                        output.Add("MaxVelocity");

                        break;
                    case (int)SewerAssetType.Divider:
                        output.Add("Offset");
                        output.Add("Coefficient");
                        output.Add("Gated");
                        output.Add("Flow");
                        output.Add("Depth");
                        output.Add("Velocity");
                        output.Add("Volume");
                        output.Add("Capacity");
                        output.Add("MaxFlow");
                        output.Add("MaxVelocity");
                        break;
                    case (int)SewerAssetType.Weir:
                        output.Add("Offset");
                        output.Add("Coefficient");
                        output.Add("Gated");
                        output.Add("CrstHt");
                        output.Add("Width");
                        output.Add("Flow");
                        output.Add("Depth");
                        output.Add("Velocity");
                        output.Add("Volume");
                        output.Add("Capacity");
                        output.Add("MaxFlow");
                        output.Add("MaxVelocity");
                        break;
                    case (int)SewerAssetType.Orifice:
                        output.Add("Offset");
                        output.Add("Gated");
                        output.Add("Flow");
                        output.Add("Depth");
                        output.Add("Velocity");
                        output.Add("Volume");
                        output.Add("Capacity");
                        output.Add("MaxFlow");
                        output.Add("MaxVelocity");
                        break;
                    case (int)SewerAssetType.Conduit:
                        output.Add("Length");
                        output.Add("DepthMax");
                        output.Add("Slope");
                        output.Add("ShapeType");
                        output.Add("Roughness");
                        output.Add("InletOffset");
                        output.Add("OutletOffset");
                        output.Add("FlowInit");
                        output.Add("FlowMax");
                        output.Add("EntryLoss");
                        output.Add("ExitLoss");
                        output.Add("AvgLoss");
                        output.Add("Gated");
                        output.Add("Seepage");
                        output.Add("Flow");
                        output.Add("Depth");
                        output.Add("Velocity");
                        output.Add("Volume");
                        output.Add("Capacity");
                        output.Add("MaxFlow");
                        output.Add("MaxDepth");
                        output.Add("MaxVelocity");
                        output.Add("MaxCapacity");
                        output.Add("RemainCapacity");
                        output.Add("MaxDD");
                        break;
                    case (int)SewerAssetType.SubCatchment:
                        output.Add("Area");
                        output.Add("Imperv");
                        output.Add("Width");
                        output.Add("Slope");
                        output.Add("Clength");
                        output.Add("Rainfall");
                        output.Add("SnowDepth");
                        output.Add("Evaporation");
                        // Here the two spellings differ by more than spaces ("Infiltration"
                        // against "Infil", "GW Flow" against "GroundWaterFlow"); Runoff is the
                        // same in both.
                        if (bAllowSpace)
                        {
                            output.Add("Infiltration");
                            output.Add("Runoff");
                            output.Add("GW Flow");
                            output.Add("GW Elv");
                            output.Add("Soil Moisture");
                        }
                        else
                        {
                            output.Add("Infil");
                            output.Add("Runoff");
                            output.Add("GroundWaterFlow");
                            output.Add("GroundWaterElv");
                            output.Add("SoilMoisture");
                        }
                        output.Add("MaxRunoff");
                        output.Add("TotalRainfall");
                        output.Add("TotalEvap");
                        output.Add("TotalInfil");
                        break;
                    case (int)SewerAssetType.Pump:
                        break;
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Returns true, meaning water, when the asset service or its registration info is missing;
        /// otherwise the registration decides.
        /// </summary>
        public static bool IsWater()
        {
            if (AssetService.GetInstance() == null)
                return true;
            var asset = AssetService.GetInstance().AssetRegInfo;
            if (asset == null)
                return true;
            return asset.IsWater();
        }
        /// <summary>
        /// A base license check that passes for either the Asset or the AssetPro product. Missing
        /// app services or app info give false.
        /// </summary>
        public static bool IsAssetLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.Asset) || app.ProductValid(ProductType.AssetPro);
            return bOK;
        }
        /// <summary>
        /// A Pro-tier check that passes only for AssetPro, unlike the base check, which also
        /// accepts Asset.
        /// </summary>
        public static bool IsAssetProLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.AssetPro);
            return bOK;
        }
        /// <summary>
        /// Passes for either the GeoWaterInfo or the GeoWaterInfoPro product; missing app info
        /// gives false.
        /// </summary>
        public static bool IsWaterLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.GeoWaterInfo) || app.ProductValid(ProductType.GeoWaterInfoPro);
            return bOK;
        }
        /// <summary>
        /// Passes only for GeoWaterInfoPro.
        /// </summary>
        public static bool IsWaterProLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
             bool bOK = app.ProductValid(ProductType.GeoWaterInfoPro);
            return bOK;
        }

        /// <summary>
        /// Passes for GeoSewerInfo or GeoSewerInfo2D, so a 2D license also covers the base sewer
        /// features.
        /// </summary>
        public static bool IsSewerLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.GeoSewerInfo) || app.ProductValid(ProductType.GeoSewerInfo2D);
            return bOK;
        }
        /// <summary>
        /// Passes only for GeoSewerInfo2D.
        /// </summary>
        public static bool IsSewer2DLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.GeoSewerInfo2D);
            return bOK;
        }
        /// <summary>
        /// Passes only for GeoSurgeInfo; missing app services or app info give false.
        /// </summary>
        public static bool IsSurgeLicenseEligible()
        {
            if (AppService.GetInstance() == null)
                return false;
            var app = AppService.GetInstance().AppInfo;
            if (app == null)
                return false;
            bool bOK = app.ProductValid(ProductType.GeoSurgeInfo);
            return bOK;
        }
    }
}
