/*
 * Validates and runs the repair-and-replace decision trees of the asset module, as part of the
 * partial class that the module's other files share. Validation checks the tree's shape step by
 * step and stops with a message box at the first rule that fails. Running goes through public
 * overloads into one synchronous wrapper. The wrapper pumps the UI while an async pipeline gathers
 * asset, risk, inspection, remaining-useful-life and cost data, then walks the tree from each
 * start step. The walk fills one shared plan list and one trace list; the traces are saved as JSON
 * and risk scores are copied onto the plans.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using UIArmorCore;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {        
        /// <summary>
        /// Checks a tree whose steps may be linked either by connectors or by each step's ParendID.
        /// Returns false after showing the first failing rule. The checks beyond the start step are
        /// passed to IsValidBranch along with the same child rule, so every level is judged by the
        /// same kind of link.
        /// </summary>
        public static bool ValidateRehabDecisionTree(List<ProcessInfo> pList, List<ConnectorInfo> pConnectorInfos)
        {
            if (pList == null || pList.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree can not be empty.");
                return false;
            }
            // Counts steps, not branches: a two-step list fails here even if it correctly links a
            // start to one child.
            if (pList.Count < 3)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree has too few branches.");
                return false;
            }

            // The steps are linked by the tree's connectors; a tree without any links them by
            // ParendID.
            bool bConnectors = pConnectorInfos != null && pConnectorInfos.Count > 0;
            // With connectors, a start is a step that no connector points to. A step that is only
            // the source of connectors, or not connected at all, therefore also counts as a start.
            bool IsStart(ProcessInfo s) => bConnectors ? !pConnectorInfos.Any(c => c.ToID == s.ID) : string.IsNullOrEmpty(s.ParendID);
            // With connectors, a step is a child of a parent only through a direct connector from
            // that parent to it. A step reached from two parents counts as a child of both.
            bool IsChild(ProcessInfo s, string sParentID) => bConnectors ? pConnectorInfos.Any(c => c.FromID == sParentID && c.ToID == s.ID) : s.ParendID == sParentID;

            // validate start point
            int startPointCount = pList.Count(IsStart);
            // Exactly one start is required; two unconnected steps give a count of 2 and fail
            // here.
            if(startPointCount < 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree doesn't have a starting point.");
                return false;
            }
            if (startPointCount > 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree has more than one starting point.");
                return false;
            }
            // The count above is at least 1 at this point, so First finds a match.
            ProcessInfo startProcess = pList.First(IsStart);
            if(startProcess == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not locate the starting point of the decision tree.");
                return false;               
            }
            string parendID = startProcess.ID;
            // The start must split into one or two branches; three children from the start are
            // rejected.
            int branchCount = pList.Count(s => IsChild(s, parendID));
            if(branchCount < 1)
            {
                System.Windows.Forms.MessageBox.Show("The starting point doesn't have any braches.");
                return false;
            }            
            if (branchCount > 2)
            {
                System.Windows.Forms.MessageBox.Show("The starting point has too many braches.");
                return false;
            }
            List<ProcessInfo> pBranches = pList.Where(s => IsChild(s, parendID)).ToList();
            // The start's children become the first level that IsValidBranch examines.
            return IsValidBranch(pList, pBranches, IsChild); 
        }

        /// <summary>
        /// Same checks as the connector overload, using only ParendID links: a start has an empty
        /// ParendID and a child's ParendID equals its parent's ID.
        /// </summary>
        public static bool ValidateRehabDecisionTree(List<ProcessInfo> pList)
        {
            if (pList == null || pList.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree can not be empty.");
                return false;
            }
            if (pList.Count < 3)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree has too few branches.");
                return false;
            }

            // validate start point
            int startPointCount = pList.Count(s => string.IsNullOrEmpty(s.ParendID));
            if (startPointCount < 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree doesn't have a starting point.");
                return false;
            }
            if (startPointCount > 1)
            {
                System.Windows.Forms.MessageBox.Show("The decision tree has more than one starting point.");
                return false;
            }
            ProcessInfo startProcess = pList.First(s => string.IsNullOrEmpty(s.ParendID));
            if (startProcess == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not locate the starting point of the decision tree.");
                return false;
            }
            string parendID = startProcess.ID;
            int branchCount = pList.Count(s => s.ParendID == parendID);
            if (branchCount < 1)
            {
                System.Windows.Forms.MessageBox.Show("The starting point doesn't have any braches.");
                return false;
            }
            if (branchCount > 2)
            {
                System.Windows.Forms.MessageBox.Show("The starting point has too many braches.");
                return false;
            }
            List<ProcessInfo> pBranches = pList.Where(s => s.ParendID == parendID).ToList();
            return IsValidBranch(pList, pBranches);
        }

        /// <summary>
        /// Shows messages and uses the active asset type; callers that need the error text without
        /// a dialog use the overload with the out parameter.
        /// </summary>
        public static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo)
        {
            return RunRehabDecisionTree(pRehabInfo, true, out _);
        }
        public static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo, bool showMessages)
        {
            return RunRehabDecisionTree(pRehabInfo, showMessages, out _);
        }

        public static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo, bool showMessages, out string errorMessage)
        {
            // An asset type of -1 makes the pipeline fall back to the active asset type.
            return RunRehabDecisionTree(pRehabInfo, -1, showMessages, out errorMessage);
        }

        public static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo, int nAssetType, bool showMessages = true)
        {
            return RunRehabDecisionTree(pRehabInfo, nAssetType, showMessages, out _);
        }
        /// <summary>
        /// Runs the async pipeline to completion on the calling thread and shows a wait cursor
        /// meanwhile. Returns null on any failure, and errorMessage carries the reason when one was
        /// reported.
        /// </summary>
        private static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo, int nAssetType, bool showMessages, out string errorMessage)
        {
            Cursor.Current = Cursors.WaitCursor;
            errorMessage = string.Empty;
            string capturedErrorMessage = string.Empty;
            try
            {
                // Async methods cannot have out parameters, so the pipeline reports its error text
                // through this callback into a captured local instead.
                Task<List<RehabPlan>> workTask = RunRehabDecisionTreeAsync(pRehabInfo, nAssetType, showMessages, message => capturedErrorMessage = message);
                // Waits in 100 ms slices and pumps the Windows Forms message queue between them.
                // When this runs on the UI thread, the window keeps repainting, and continuations
                // that await posts back to this thread can still run.
                while (!workTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Copied only after the task finishes, so the message reflects the last error the
                // pipeline reported.
                errorMessage = capturedErrorMessage;
                return workTask.Result;
            }
            catch (Exception ex)
            {
                // An exception from the task or from any call here ends the run with a null
                // result; its message is shown only when showMessages is set.
                errorMessage = ex.Message;
                if (showMessages)
                {
                    ServiceModule.ShowMsg(ex.Message);
                }
                return null;
            }
            finally
            {
                // Restores the cursor on every exit path, including exceptions.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads the tree and the asset layer, then loads each data source in turn, checking for
        /// cancellation before each one. It then runs the tree from every start step to build the
        /// plans. Node assets and pipe assets take separate but parallel paths, which differ in the
        /// inspection data they pass on.
        /// </summary>
        private static async Task<List<RehabPlan>> RunRehabDecisionTreeAsync(RehabInfo pRehabInfo, int nAssetType, bool showMessages, Action<string> setErrorMessage)
        {
            List<ProcessInfo> pList = pRehabInfo.RehabProcesses;
            // An empty tree or a missing asset registry returns null without reporting any error.
            if (pList == null || pList.Count < 1) return null;
            int nTotal = 10, nCounter = 0;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;
            if (nAssetType < 0) nAssetType = pAssetReginfo.GetActiveAssetType();
            // Decides whether manhole inspections or pipe inspections are used, and whether plans
            // are marked as node assets.
            bool bIsNode = pAssetReginfo.IsNode(nAssetType, false);

            // Start steps come from the rehab info itself, so this check does not depend on
            // whether ValidateRehabDecisionTree was run.
            List<ProcessInfo> pStartProcesses = pRehabInfo.GetStartProcesses();
            if (pStartProcesses == null || pStartProcesses.Count < 1)
            {
                ReportError("The decision tree is missing a starting point.");
                return null;
            }
            FeatureLayer assetlayer = GetAssetLayer(nAssetType);
            if (assetlayer == null)
            {
                ReportError("Could not open asset data.");
                return null;
            }

            // A negative index means the configured ID field is not on the layer.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pAssetReginfo.LayerMappingInfo(nAssetType).IDField);
            if (nAssetIDField < 0)
            {
                ReportError("Could not find asset ID field.");
                return null;
            }

            // When no status form exists, pStatusInfo is null; progress is then not shown and
            // cancellation can never be requested.
            frmCreateProgressStatus statusForm = frmCreateProgressStatus.GetInstance();
            ProgressStatusInfo pStatusInfo = statusForm?.StatusInfo;
            // Each ReportProgress call doubles as a cancellation check: a cancelled status makes
            // the pipeline return null without an error message.
            if (!ReportProgress("Fetching asset list...", false)) return null;
            List<string> assetList = await GetAssetListAsync(assetlayer, nAssetIDField, "", true, false);            
            if (assetList.Count < 1)
            {
                ReportError("The asset layer is empty.");
                return null;
            }


            // retrieve rehab assest data
            if (!ReportProgress("Fetching asset data...", false)) return null;
            List<RehabAssetInfo> rehabAssetInfoList = await GetRehabAssetInfoList(assetlayer, nAssetIDField, "", false, true);

            //retrieve risk data
            if (!ReportProgress("Fetching risk data...", false)) return null;
            List<RiskResult> pRiskResults = AssetService.GetInstance().GetRiskResults(nAssetType);

            //retrieve inspection data
            if (!ReportProgress("Fetching inspection data...", false)) return null;
            List<Inspection> pInspections = null;
            List<ManholeInspection> pManholeInspections = null;
            // Water networks load no inspections, so both inspection lists stay null and no
            // point-repair or lining cost tables are built later.
            if (!pAssetReginfo.IsWater())
            {
                if (bIsNode)
                {
                    pManholeInspections = AssetService.GetInstance().GetManholeInspectionData(true);
                }
                else
                {
                    pInspections = AssetService.GetInstance().GetPipeInspectionData(true);
                }
            }

            //retrieve RUL data
            if (!ReportProgress("Fetching RUL data...", false)) return null;
            List<RULResult> pFVPipes = AssetService.GetInstance().GetRULResults();
 
            //retrieve rehab and replace option branch data
            if (!ReportProgress("Fetching R&R branch data...", false)) return null;            
            List<RehabCost> pCostTable = AssetService.GetInstance().GetRehabCosts(nAssetType);
            // The registry's default cost method is read as a RehabCostOption and passed into the
            // data retrieval here. RunBranch below casts it again itself.
            RehabCostOption pRehabCostOption = (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod;
            if (bIsNode)
            {
                // Holds a trace per step ID and then per asset ID; AddBranchDecisionTraces looks
                // entries up in that order.
                Dictionary<string, Dictionary<string, RehabDecisionTrace>> pDecisionTraceDict = new();
                // The defect buffer distance is doubled before it is handed to data retrieval; a
                // buffer of 1.5 is passed as 3.0.
                if (!(await RetrieveRehabDataAsync(pAssetReginfo.IsWater(), pList, assetlayer, nAssetIDField, pRiskResults, pManholeInspections, pFVPipes, rehabAssetInfoList, pRehabCostOption, pCostTable, pAssetReginfo.DefectBufferDistance * 2, pDecisionTraceDict)))
                {
                    ReportError("Failed to retrieve raw rehab data.");
                    return null;
                }
                if (!ReportProgress("Computing R&&R diagram...", false)) return null;

                Dictionary<string, double> pPointRepairCostDict = null;
                Dictionary<string, double> pLiningCostDict = null;
                // Without manhole inspections, both cost tables stay null, and PopulateRehabPlan
                // then adds nothing for point repair or per-location lining.
                if (pManholeInspections != null && pManholeInspections.Count > 0)
                {
                    pPointRepairCostDict = GetPointRepairCost(pManholeInspections);
                    pLiningCostDict = GetLiningCost(pManholeInspections);
                }

                //output
                List<RehabPlan> pRehabList = new List<RehabPlan>();
                List<RehabDecisionTrace> pDecisionTraces = new List<RehabDecisionTrace>();
                // The path is cleared before each start, but the plan and trace lists are shared
                // across starts. Because PopulateRehabPlan skips assets that already have a plan,
                // the first start to reach an asset decides its plan.
                foreach (ProcessInfo process in pStartProcesses)
                {
                    pRehabInfo.ClearPath();
                    RunBranch(process, assetList, null, pRehabList, pList, pAssetReginfo.IsWater(), "", rehabAssetInfoList, (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod, pCostTable, pPointRepairCostDict, pLiningCostDict, bIsNode, pDecisionTraceDict, pDecisionTraces);
                }
                // Traces are written before risk data is added, and only when the rehab has a
                // name; the save step reports its own errors.
                SaveRehabDecisionTracesToJson(nAssetType, pRehabInfo.Name, pDecisionTraces);
                // Passing true advances the progress count shown against the fixed total of 10.
                if (!ReportProgress("Computing R&&R diagram...", true)) return null;

                //append risk data
                if ((pRehabList?.Count ?? 0) > 0 && (pRiskResults?.Count ?? 0) > 0)
                {
                    // Each plan takes the first risk result with the same asset ID; plans with no
                    // match keep their risk fields unchanged.
                    foreach (RehabPlan pRehabPlan in pRehabList)
                    {
                        RiskResult pRisk = pRiskResults.FirstOrDefault(p => p.AssetId == pRehabPlan.AssetId);
                        if (pRisk != null)
                        {
                            // Scores are rounded to two decimals before narrowing to float, so a
                            // risk score of 3.14159 is stored as 3.14.
                            pRehabPlan.RiskScore = (float)Math.Round(pRisk.RiskScore, 2);
                            pRehabPlan.NormalizedRisk = (float)Math.Round(pRisk.NormalizedRisk, 2);
                            pRehabPlan.RiskLevel = pRisk.RiskLevel;
                        }
                    }
                }

                if (!ReportProgress("Computing R&&R diagram...", true)) return null;
                return pRehabList;
            }
            else
            {
                // Mirrors the node path using pipe inspections. Here the path is also cleared once
                // before progress is reported, and the loop then clears it again before each
                // start.
                Dictionary<string, Dictionary<string, RehabDecisionTrace>> pDecisionTraceDict = new();
                if (!(await RetrieveRehabDataAsync(pAssetReginfo.IsWater(), pList, assetlayer, nAssetIDField, pRiskResults, pInspections, pFVPipes, rehabAssetInfoList, pRehabCostOption, pCostTable, pAssetReginfo.DefectBufferDistance * 2, pDecisionTraceDict)))
                {
                    ReportError("Failed to retrieve raw rehab data.");
                    return null;
                }
                pRehabInfo.ClearPath();
                if (!ReportProgress("Computing R&&R diagram...", false)) return null;

                Dictionary<string, double> pPipePointRepairCostDict = null;
                Dictionary<string, double> pPipeLiningCostDict = null;
                if (pInspections != null && pInspections.Count > 0)
                {
                    pPipePointRepairCostDict = GetPointRepairCost(pInspections);
                    pPipeLiningCostDict = GetLiningCost(pInspections);
                }

                //output
                List<RehabPlan> pPipeRehabList = new List<RehabPlan>();
                List<RehabDecisionTrace> pDecisionTraces = new List<RehabDecisionTrace>();
                foreach (ProcessInfo process in pStartProcesses)
                {
                    pRehabInfo.ClearPath();
                    RunBranch(process, assetList, null, pPipeRehabList, pList, pAssetReginfo.IsWater(), "", rehabAssetInfoList, (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod, pCostTable, pPipePointRepairCostDict, pPipeLiningCostDict, bIsNode, pDecisionTraceDict, pDecisionTraces);
                }
                SaveRehabDecisionTracesToJson(nAssetType, pRehabInfo.Name, pDecisionTraces);
                if (!ReportProgress("Computing R&&R diagram...", true)) return null;

                //append risk data
                if ((pPipeRehabList?.Count ?? 0) > 0 && (pRiskResults?.Count ?? 0) > 0)
                {
                    foreach (RehabPlan pRehabPlan in pPipeRehabList)
                    {
                        RiskResult pRisk = pRiskResults.FirstOrDefault(p => p.AssetId == pRehabPlan.AssetId);
                        if (pRisk != null)
                        {
                            pRehabPlan.RiskScore = (float)Math.Round(pRisk.RiskScore, 2);
                            pRehabPlan.NormalizedRisk = (float)Math.Round(pRisk.NormalizedRisk, 2);
                            pRehabPlan.RiskLevel = pRisk.RiskLevel;
                        }
                    }
                }
                // Unlike the node path, this returns without a second progress step after the risk
                // data.
                return pPipeRehabList;
            }

            // Records the message for the out parameter in every case, and shows it only when
            // showMessages is set.
            void ReportError(string message)
            {
                setErrorMessage(message);
                if (showMessages)
                {
                    ServiceModule.ShowMsg(message);
                }
            }

            // Returns false once the user has cancelled. When clearUserEdited is true, it also
            // advances the step counter and writes a blank, indented line in place of the message.
            bool ReportProgress(string progressMessage, bool clearUserEdited)
            {
                if (clearUserEdited)
                {
                    nCounter++;
                }
                if (pStatusInfo != null)
                {
                    string countMessage = $"({nCounter}/{nTotal})";
                    if (clearUserEdited)
                    {
                        // The line holds 25 spaces followed by the count, such as "(1/10)", and
                        // the status form's user-edited state is then cleared.
                        pStatusInfo.UpdateContent($"{string.Empty.PadLeft(25, ' ')}--- {countMessage}");
                        pStatusInfo.ClearUserEdited();
                    }
                    else
                    {
                        // PadLeft with a width of 47 plus the length always prefixes exactly 47
                        // spaces; "Fetching asset list..." (22 characters) becomes a 69-character
                        // string.
                        pStatusInfo.UpdateContent($"{progressMessage.PadLeft(47 + progressMessage.Length, ' ')}--- {countMessage}");
                    }
                }
                return !(pStatusInfo?.IsCancel ?? false);
            }
        }

        /// <summary>
        /// Appends one plan per asset ID not yet planned, filling in the action, path, reason and
        /// comments, and a cost when the action is not "No Action". Actions are matched by exact
        /// string, so any other text is priced through GetRehabCost under its own name.
        /// </summary>
        private static void PopulateRehabPlan(List<string> pAssetList, List<RehabPlan> pRehabList, bool bIsWater, string sAction, string sDecisionPath, string sReason, List<RehabAssetInfo> rehabAssetInfoList, RehabCostOption nRehabOption, List<RehabCost> pRehabCosts, Dictionary<string, double> pPointRepairCostDict, Dictionary<string, double> pLiningCostDict, Boolean bIsNode = false, string sComments = "")
        {
            if (pAssetList == null)  return;
            foreach (string assetID in pAssetList)
            {
                // avoid generating duplicated plan if the process was reached in a loop
                if (pRehabList.Any(p => p.AssetId == assetID)) continue;

                RehabPlan pRehabPlan = new RehabPlan
                {
                    AssetId = assetID,
                    AssetCategory = bIsWater ? "Water" : "Sewer"
                };

                // AssetType is set only for nodes; pipe plans keep whatever default RehabPlan
                // gives.
                if (bIsNode) pRehabPlan.AssetType = WaterAssetType.Node;
                pRehabPlan.Action = sAction;
                pRehabPlan.DecisionPath = sDecisionPath;
                pRehabPlan.Reason = sReason;
                pRehabPlan.Comments = sComments;
                if (sAction != "No Action") // do not calculate cost for no action plan
                {
                    // When the asset has no entry in the rehab asset data, the plan is still added
                    // but its cost and length are left unset.
                    RehabAssetInfo pRehabAsset = rehabAssetInfoList.FirstOrDefault(p => p.AssetID == assetID);
                    if (pRehabAsset != null)
                    {
                        if(sAction == "Point Repair + Lining")
                        {
                            // add cost for point repair plus costs for lining for all locations in the plan
                            if(pPointRepairCostDict != null && pPointRepairCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                pRehabPlan.Cost = pPointRepairCostDict[pRehabPlan.AssetId];
                            }                            
                            if (pLiningCostDict != null && pLiningCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                // Adds the per-asset lining cost to the point-repair cost, so
                                // 1200.456 plus 3000.1 gives 4200.556. If the asset has no
                                // point-repair entry, the lining cost is added to the plan's
                                // initial cost instead.
                                pRehabPlan.Cost += pLiningCostDict[pRehabPlan.AssetId];
                            }
                        }
                        else if (sAction == "Point Repair + Full Lining")
                        {
                            if (pPointRepairCostDict != null && pPointRepairCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                pRehabPlan.Cost = pPointRepairCostDict[pRehabPlan.AssetId];
                            }
                            // Full lining is priced from the cost table using the asset's own
                            // material, diameter, length and depth, instead of from the
                            // per-location lining costs.
                            pRehabPlan.Cost += GetRehabCost("Lining", pRehabAsset.Material, pRehabAsset.Diameter, pRehabAsset.Length, pRehabAsset.Depth, nRehabOption, pRehabCosts);
                        }
                        else
                        {
                            pRehabPlan.Cost = GetRehabCost(sAction, pRehabAsset.Material, pRehabAsset.Diameter, pRehabAsset.Length, pRehabAsset.Depth, nRehabOption, pRehabCosts);
                        }
                        
                        // Cost keeps two decimals (4200.556 becomes 4200.56) and length keeps one
                        // (85.27 becomes 85.3).
                        pRehabPlan.Cost = Math.Round(pRehabPlan.Cost, 2);
                        pRehabPlan.Length = Math.Round(pRehabAsset.Length, 1);
                    }
                }
                pRehabList.Add(pRehabPlan);
            }
        }

        /// <summary>
        /// Uses the step's recorded path when it has one, and otherwise the step's own ID as the
        /// decision path.
        /// </summary>
        private static string GetProcessDecisionPath(ProcessInfo process, List<ProcessInfo> pList)
        {
            string pPath = "";
            if(string.IsNullOrEmpty(process.Path))
                pPath = process.ID;
            else
                pPath = process.Path;
            return pPath;
        }

        /// <summary>
        /// Overwrites RehabTrace/&lt;rehab name&gt;.json under the asset type's data folder,
        /// creating the folder if needed. Returns false without a message when the name or data
        /// path is blank, and shows the exception text when writing fails.
        /// </summary>
        private static bool SaveRehabDecisionTracesToJson(int nAssetType, string sRehabName, List<RehabDecisionTrace> pTraces)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sRehabName)) return false;
                string pPath = AssetService.GetInstance().GetAssetDataPath(nAssetType, false);
                if (string.IsNullOrWhiteSpace(pPath)) return false;
                string pRehabTracePath = Path.Combine(pPath, "RehabTrace");
                if (!Directory.Exists(pRehabTracePath)) Directory.CreateDirectory(pRehabTracePath);
                string pTraceFilePath = Path.Combine(pRehabTracePath, sRehabName + ".json");
                // A null trace list is written as an empty JSON array, so the file always holds a
                // valid array.
                string sJson = JsonConvert.SerializeObject(pTraces ?? new List<RehabDecisionTrace>(), Newtonsoft.Json.Formatting.None);
                File.WriteAllText(pTraceFilePath, sJson);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R trace data. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies each field into a new trace, so setting BranchResult on the copy leaves the
        /// stored trace untouched for later visits to the same step.
        /// </summary>
        private static RehabDecisionTrace CloneRehabDecisionTrace(RehabDecisionTrace pTrace)
        {
            if (pTrace == null) return null;
            return new RehabDecisionTrace
            {
                AssetId = pTrace.AssetId,
                NodeId = pTrace.NodeId,
                NodeDescription = pTrace.NodeDescription,
                QueryText = pTrace.QueryText,
                DataSource = pTrace.DataSource,
                SpecialQueryType = pTrace.SpecialQueryType,
                BranchResult = pTrace.BranchResult,
                LeftValueName = pTrace.LeftValueName,
                LeftValue = pTrace.LeftValue,
                LeftValueText = pTrace.LeftValueText,
                Operator = pTrace.Operator,
                RightValueName = pTrace.RightValueName,
                RightValue = pTrace.RightValue,
                RightValueText = pTrace.RightValueText,
                DetailJson = pTrace.DetailJson
            };
        }

        /// <summary>
        /// Adds one trace per non-blank asset that passed through a step, stamped with the branch
        /// result taken. A stored trace for that step and asset is copied when one exists;
        /// otherwise a minimal trace is built from the step itself.
        /// </summary>
        private static void AddBranchDecisionTraces(ProcessInfo process, List<string> pAssetList, string sBranchResult, Dictionary<string, Dictionary<string, RehabDecisionTrace>> pTraceDict, List<RehabDecisionTrace> pTraceList)
        {
            if (process == null || pAssetList == null || pAssetList.Count < 1 || pTraceList == null) return;
            Dictionary<string, RehabDecisionTrace> pPreviousTraceByAssetDict = null;
            if (pTraceDict != null && pTraceDict.ContainsKey(process.ID)) pPreviousTraceByAssetDict = pTraceDict[process.ID];
            foreach (string assetID in pAssetList)
            {
                if (string.IsNullOrWhiteSpace(assetID)) continue;
                RehabDecisionTrace pTrace = null;
                // Lookup is by step ID and then by asset ID; an asset missing from the stored
                // traces falls through to the minimal trace below.
                if (pPreviousTraceByAssetDict != null && pPreviousTraceByAssetDict.ContainsKey(assetID))
                {
                    pTrace = CloneRehabDecisionTrace(pPreviousTraceByAssetDict[assetID]);
                }
                // This fallback fills only the identity and query fields; the value and operator
                // fields stay empty.
                if (pTrace == null)
                {
                    pTrace = new RehabDecisionTrace
                    {
                        AssetId = assetID,
                        NodeId = process.ID,
                        NodeDescription = process.Description,                        
                        QueryText = process.QueryInfo?.GetQueryStatement(true),
                        DataSource = process.QueryInfo?.DataSourceType.ToString()
                    };
                }
                pTrace.BranchResult = sBranchResult;
                pTraceList.Add(pTrace);
            }
        }

        /// <summary>
        /// Builds a trace carrying the step's identity and query. SpecialQueryType is set only for
        /// special-query sources and is an empty string otherwise. The step must not be null.
        /// </summary>
        private static RehabDecisionTrace CreateBaseDecisionTrace(ProcessInfo process, string sAssetID)
        {
            return new RehabDecisionTrace
            {
                AssetId = sAssetID,
                NodeId = process.ID,
                NodeDescription = process.Description,
                QueryText = process.QueryInfo?.GetQueryStatement(true),
                DataSource = process.QueryInfo?.DataSourceType.ToString(),
                SpecialQueryType = process.QueryInfo?.DataSourceType == DataSourceType.SpecialQuery ? process.QueryInfo.SQType.ToString() : ""
            };
        }
    }
}
