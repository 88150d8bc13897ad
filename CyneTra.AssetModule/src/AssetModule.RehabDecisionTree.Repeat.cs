/*
 * Validates a rehab decision tree of ProcessInfo nodes linked by ParendID and runs it over the
 * assets of the active asset layer to build one RehabPlan per asset. RunRehabDecisionTree waits on
 * RunRehabDecisionTreeAsync while pumping Windows Forms messages. The async method first gathers
 * asset IDs, per-asset rehab info, risk, inspection, RUL and cost data, reporting progress through
 * the shared progress status object. Only then does it walk every start process with RunBranch.
 * RunBranch recurses down yes/no branches, splitting asset IDs at each decision node and writing
 * Path, Comments and Input onto the nodes it visits, until an action node hands its assets to
 * PopulateRehabPlan. Risk values from the risk results are copied onto the finished plans last.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Plugins;
using CyneTra.Core.Risk;
using CyneTra.SharedModule;
using CyneTra.SharedModule.Commands;
using IxreRia.AssetModule.ViewModel;
using IxreRia.AssetModule.Views;
using IxreRia.CustomControl;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Application = System.Windows.Forms.Application;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using ArcGIS.Desktop.Mapping;
using System.Data;
using ArcGIS.Core.Geometry;
using CyneTra.Core.IO;
using CsvHelper;
using DevExpress.XtraBars.Docking;
using CyneTra.Core.Update;
using NetTopologySuite.Operation.Valid;
using Microsoft.VisualBasic;
using Prism.Unity.Regions;
using Newtonsoft.Json;
using UIArmor;
using System.Windows.Controls;
using DevExpress.Diagram.Core;
using ArcGIS.Desktop.Editing;
using RBush;
using System.Runtime.CompilerServices;
using ArcGIS.Core.Data;
using CyneTra.Core.Model;
using CyneTra.Application.Application;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Checks the tree shape before it is used, showing a message box and returning false on
        /// the first failed check. The tree needs at least three processes and exactly one root,
        /// meaning a process whose ParendID is null or empty. The root must have one or two
        /// children, and the final verdict comes from IsValidBranch on those children. For example,
        /// a two-node list fails on size before any root check runs.
        /// </summary>
        public static bool ValidateRehabDecisionTree(List<ProcessInfo> pList, List<ConnectorInfo> pConnectorInfos)
        {
            if (pList == null || pList.Count < 1)
            {
                MessageBox.Show("The decision tree can not be empty.");
                return false;
            }
            else if (pList.Count < 3)
            {
                MessageBox.Show("The decision tree has too few branches.");
                return false;
            }

            // A root is any process with no parent ID, so zero roots and several roots are
            // reported as separate errors.
            int nStartCount = pList.Count(s => string.IsNullOrEmpty(s.ParendID));
            if (nStartCount < 1)
            {
                MessageBox.Show("The decision tree doesn't have a starting point.");
                return false;
            }
            else if (nStartCount > 1)
            {
                MessageBox.Show("The decision tree has more than one starting point.");
                return false;
            }

            ProcessInfo pStartProcess = pList.FirstOrDefault(s => string.IsNullOrEmpty(s.ParendID));
            if (pStartProcess == null)
            {
                MessageBox.Show("Could not locate the starting point of the decision tree.");
                return false;
            }

            string sStartProcessID = pStartProcess.ID;
            // Children are found by matching ParendID to the root's ID exactly, so a child whose
            // parent ID differs in case or spacing is not counted.
            int nStartBranches = pList.Count(s => s.ParendID == sStartProcessID);
            if (nStartBranches < 1)
            {
                MessageBox.Show("The starting point doesn't have any braches.");
                return false;
            }
            if (nStartBranches > 2)
            {
                MessageBox.Show("The starting point has too many braches.");
                return false;
            }

            // Only the root's direct children are passed on; the deeper structure is judged by
            // IsValidBranch against the full list.
            List<ProcessInfo> pStartProcesses = pList.Where(s => s.ParendID == sStartProcessID).ToList();
            bool bIsValid = IsValidBranch(pList, pStartProcesses);

            return bIsValid;
        }

        /// <summary>
        /// Runs the same sequence of checks as the overload above, taking only the process list,
        /// and gives the same messages and results.
        /// </summary>
        public static bool ValidateRehabDecisionTree(List<ProcessInfo> pList)
        {
            if (pList == null || pList.Count < 1)
            {
                MessageBox.Show("The decision tree can not be empty.");
                return false;
            }
            else if (pList.Count < 3)
            {
                MessageBox.Show("The decision tree has too few branches.");
                return false;
            }

            int nStartCount = pList.Count(s => string.IsNullOrEmpty(s.ParendID));
            if (nStartCount < 1)
            {
                MessageBox.Show("The decision tree doesn't have a starting point.");
                return false;
            }
            else if (nStartCount > 1)
            {
                MessageBox.Show("The decision tree has more than one starting point.");
                return false;
            }

            ProcessInfo pStartProcess = pList.FirstOrDefault(s => string.IsNullOrEmpty(s.ParendID));
            if (pStartProcess == null)
            {
                MessageBox.Show("Could not locate the starting point of the decision tree.");
                return false;
            }

            string sStartProcessID = pStartProcess.ID;
            int nStartBranches = pList.Count(s => s.ParendID == sStartProcessID);
            if (nStartBranches < 1)
            {
                MessageBox.Show("The starting point doesn't have any braches.");
                return false;
            }
            if (nStartBranches > 2)
            {
                MessageBox.Show("The starting point has too many braches.");
                return false;
            }

            List<ProcessInfo> pStartProcesses = pList.Where(s => s.ParendID == sStartProcessID).ToList();
            bool bIsValid = IsValidBranch(pList, pStartProcesses);

            return bIsValid;
        }

       /// <summary>
       /// Synchronous entry point that keeps the UI responsive. It polls the task every 100 ms and
       /// calls Application.DoEvents between polls, so the message loop keeps running while this
       /// thread waits. It returns null when the async run returns null or throws. Because
       /// Task.Wait wraps failures in an AggregateException, the message shown is that exception's
       /// message.
       /// </summary>
       public static List<RehabPlan> RunRehabDecisionTree(RehabInfo pRehabInfo)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            try
            {
                Task<List<RehabPlan>> pTask = RunRehabDecisionTreeAsync(pRehabInfo);
                while (!pTask.Wait(100))
                {
                    Application.DoEvents();
                }
                return pTask.Result;
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return null;
            }
            finally
            {
                // Restoring the cursor in finally makes sure the wait cursor is cleared on
                // success, on a null result and on an exception.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Produces the plan list in a fixed order: load inputs, retrieve rehab data, walk the
        /// tree, then attach risk. It returns null with no plans if any of these is missing or
        /// fails: the process list, the asset registry, the start processes, the layer, the ID
        /// field or a non-empty asset list. It also returns null if data retrieval fails or the
        /// user cancels at any progress step.
        /// </summary>
        private static async Task<List<RehabPlan>> RunRehabDecisionTreeAsync(RehabInfo pRehabInfo)
        {
            List<ProcessInfo> pList = pRehabInfo.RehabProcesses;
            if (pList == null || pList.Count < 1) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            int nAssetType = pAssetReginfo.GetActiveAssetType();
            bool bIsNode = pAssetReginfo.IsNode(nAssetType);

            List<ProcessInfo> pStartProcesses = pRehabInfo.GetStartProcesses();
            if (pStartProcesses == null || pStartProcesses.Count < 1)
            {
                MessageBox.Show("The decision tree is missing a starting point.");
                return null;
            }

            FeatureLayer assetlayer = GetActiveAssetLayer();
            if (assetlayer == null)
            {
                MessageBox.Show("Could not open asset data.");
                return null;
            }

            // A negative index means the configured asset ID field was not found on the layer, and
            // the method stops without a message.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pAssetReginfo.GetActiveAssetIDField());
            if (nAssetIDField < 0)
            {
                return null;
            }

            // Progress is measured in ten fixed steps, whatever the number of assets. Each
            // progress block computes 100 * nCounter / nTotal with integer division. It reports
            // only when the value beats HighestPercentageReached, so the bar never moves backward.
            // A pending cancellation sets Cancel on the worker's event args and abandons the run.
            int nTotal = 10;
            int nCounter = 0;

            CyneTra.Core.Info.ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;

            pStatusInfo.Message = "Fetching asset list...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                // Worked example: the third block runs with nCounter = 2, giving 100 * 2 / 10 = 20
                // percent.
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            List<string> assetList = await GetAssetListAsync(assetlayer, nAssetIDField, "", true, false);
            // An empty layer is treated as an error, because nothing could flow through the tree.
            if (assetList.Count < 1)
            {
                MessageBox.Show("The asset layer is empty.");
                return null;
            }

            pStatusInfo.Message = "Fetching asset data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            var rehabAssetInfoList = await GetRehabAssetInfoList(assetlayer, nAssetIDField, "", false, true);

            pStatusInfo.Message = "Fetching risk data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            List<RiskResult> pRiskResults = AssetService.GetInstance().GetRiskResults();

            pStatusInfo.Message = "Fetching inspection data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }

            // Inspection data is fetched only for non-water assets. Node assets get manhole
            // inspections and other assets get pipe inspections, so for water both lists stay
            // null.
            List<Inspection>? pInspections = null;
            List<ManholeInspection>? pManholeInspections = null;
            if (!pAssetReginfo.IsWater())
            {
                if (bIsNode)
                    pManholeInspections = AssetService.GetInstance().GetManholeInspectionData(true);
                else
                    pInspections = AssetService.GetInstance().GetPipeInspectionData(true);
            }

            pStatusInfo.Message = "Fetching RUL data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            var pFVPipes = AssetService.GetInstance().GetRULResults();

            pStatusInfo.Message = "Fetching R&R branch data...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            // Costs are looked up for the active asset type. The registry's default cost method,
            // stored as a number, is cast to the RehabCostOption enum.
            List<RehabCost> pCostTable = AssetService.GetInstance().GetRehabCosts(pAssetReginfo.GetActiveAssetType());
            RehabCostOption pRehabOption = (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod;
            // The two calls differ only in which inspection list they pass, chosen by whether the
            // active asset type is a node. Both pass twice the registry's defect buffer distance.
            // This retrieval must finish before RunBranch walks the tree.
            if (bIsNode)
            {
                bool bStatus = await RetrieveRehabDataAsync(pAssetReginfo.IsWater(), pList, assetlayer, nAssetIDField,
                pRiskResults, pManholeInspections, pFVPipes, rehabAssetInfoList, pRehabOption, pCostTable, pAssetReginfo.DefectBufferDistance * 2);
                if (!bStatus)
                {
                    MessageBox.Show("Failed to retrieve raw rehab data.");
                    return null;
                }
            }
            else
            {
                bool bStatus = await RetrieveRehabDataAsync(pAssetReginfo.IsWater(), pList, assetlayer, nAssetIDField,
                pRiskResults, pInspections, pFVPipes, rehabAssetInfoList, pRehabOption, pCostTable, pAssetReginfo.DefectBufferDistance * 2);
                if (!bStatus)
                {
                    MessageBox.Show("Failed to retrieve raw rehab data.");
                    return null;
                }
            }


            pStatusInfo.Message = "Computing R&&R diagram...";
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter++;
            }
            // Point-repair and lining cost tables are built only when inspections exist. Otherwise
            // they stay null, and PopulateRehabPlan skips those lookups, leaving the matching cost
            // parts at zero.
            Dictionary<string, double>? pPointRepairCostDict = null;
            Dictionary<string, double>? pLiningCostDict = null;
            if (bIsNode)
            {
                if (pManholeInspections != null && pManholeInspections.Count > 0)
                {
                    pPointRepairCostDict = GetPointRepairCost(pManholeInspections);
                    pLiningCostDict = GetLiningCost(pManholeInspections);
                }
            }
            else
            {
                if (pInspections != null && pInspections.Count > 0)
                {
                    pPointRepairCostDict = GetPointRepairCost(pInspections);
                    pLiningCostDict = GetLiningCost(pInspections);
                }
            }

            List<RehabPlan> pRehabList = new List<RehabPlan>();

            // All start processes share one plan list. Because PopulateRehabPlan skips assets that
            // already have a plan, an asset planned through an earlier start process keeps that
            // plan. ClearPath runs before each walk.
            foreach (ProcessInfo pProcessInfo in pStartProcesses)
            {
                pRehabInfo.ClearPath();
                // The start node gets null as its branch list. If the start node is itself an
                // action, PopulateRehabPlan therefore returns without adding plans.
                RunBranch(pProcessInfo, assetList, null, pRehabList, pList, pAssetReginfo.IsWater(), "", rehabAssetInfoList, (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod,
                  pCostTable, pPointRepairCostDict, pLiningCostDict, bIsNode);
            }
            // Seven progress blocks have run by this point, so nCounter is 7 and this reports 70
            // percent. Setting nCounter to nTotal afterwards makes the next block report 100
            // percent.
            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter = nTotal;
            }

            // Each plan takes the first risk result with the same asset ID, with score and
            // normalized risk rounded to two decimals. Plans without a match keep their default
            // risk values.
            if (pRehabList != null && pRehabList.Count > 0 &&
                pRiskResults != null && pRiskResults.Count > 0)
            {
                foreach (var pRehabPlan in pRehabList)
                {
                    RiskResult? pRisk = pRiskResults.FirstOrDefault(p => p.AssetId == pRehabPlan.AssetId);
                    if (pRisk != null)
                    {
                        pRehabPlan.RiskScore = (float)Math.Round(pRisk.RiskScore, 2);
                        pRehabPlan.NormalizedRisk = (float)Math.Round(pRisk.NormalizedRisk, 2);
                        pRehabPlan.RiskLevel = pRisk.RiskLevel;
                    }
                }
            }

            if (pStatusInfo != null && nTotal > 0)
            {
                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return null;
                }
                int percentComplete = (int)(100 * nCounter / nTotal);
                if (percentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = (int)percentComplete;
                    pStatusInfo.Worker.ReportProgress(percentComplete);
                }
                nCounter = nTotal;
            }
            return pRehabList;
        }

        /// <summary>
        /// Adds one plan per asset ID in pAssetList, setting action, decision path, reason and
        /// comments. A null list adds nothing. Cost is computed only for actions other than "No
        /// Action", and only when a RehabAssetInfo with that asset ID exists. Otherwise cost and
        /// length keep their defaults.
        /// </summary>
        private static void PopulateRehabPlan(List<string> pAssetList, List<RehabPlan> pRehabList, bool bIsWater, string sAction,
           string sDecisionPath, string sReason, List<RehabAssetInfo> rehabAssetInfoList, RehabCostOption nRehabOption, List<RehabCost> pRehabCosts,
           Dictionary<string, double>? pPointRepairCostDict, Dictionary<string, double>? pLiningCostDict,
           bool bIsNode = false, string sComments = "")
        {
            if (pAssetList == null) return;
            foreach (string sAssetID in pAssetList)
            {
                // The first plan created for an asset wins. Later branches reaching the same ID
                // are skipped, and the check scans the whole plan list for each asset.
                if (pRehabList.Any(p => p.AssetId == sAssetID)) continue;

                RehabPlan pRehabPlan = new RehabPlan();
                pRehabPlan.AssetId = sAssetID;
                pRehabPlan.AssetCategory = bIsWater ? "Water" : "Sewer";
                // Node assets are tagged with this fixed asset type. Other assets keep whatever
                // default AssetType the plan has.
                if (bIsNode) pRehabPlan.AssetType = WaterAssetType.ProductionWell;                
                pRehabPlan.Action = sAction;
                pRehabPlan.DecisionPath = sDecisionPath;
                pRehabPlan.Reason = sReason;
                pRehabPlan.Comments = sComments;                

                if (sAction != "No Action")
                {
                    RehabAssetInfo? pRehabInfo = rehabAssetInfoList.FirstOrDefault(p => p.AssetID == sAssetID);
                    if (pRehabInfo != null)
                    {
                        // Combined cost is the inspection-based point-repair cost plus the
                        // inspection-based lining cost, each added only if the asset has an entry.
                        // For example, 1200 for repair and 3000 for lining gives 4200, and a
                        // missing repair entry gives just 3000.
                        if (sAction == "Point Repair + Lining")
                        {
                            if (pPointRepairCostDict != null && pPointRepairCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                pRehabPlan.Cost = pPointRepairCostDict[pRehabPlan.AssetId];
                            }
                            if (pLiningCostDict != null && pLiningCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                pRehabPlan.Cost += pLiningCostDict[pRehabPlan.AssetId];
                            }
                        }
                        else if (sAction == "Point Repair + Full Lining")
                        {
                            if (pPointRepairCostDict != null && pPointRepairCostDict.ContainsKey(pRehabPlan.AssetId))
                            {
                                pRehabPlan.Cost = pPointRepairCostDict[pRehabPlan.AssetId];
                            }
                            pRehabPlan.Cost += GetRehabCost("Lining", pRehabInfo.Material, pRehabInfo.Diameter, pRehabInfo.Length, pRehabInfo.Depth, nRehabOption, pRehabCosts);

                        }
                        else
                        {
                            // Any other action name is priced directly from the cost table. The
                            // action string must match what GetRehabCost expects.
                            pRehabPlan.Cost = GetRehabCost(sAction, pRehabInfo.Material, pRehabInfo.Diameter, pRehabInfo.Length, pRehabInfo.Depth, nRehabOption, pRehabCosts);
                        }

                        // Rounding happens after all parts are summed, so cost is stored to two
                        // decimals and length to one.
                        pRehabPlan.Cost = Math.Round(pRehabPlan.Cost, 2);
                        pRehabPlan.Length = Math.Round(pRehabInfo.Length, 1);
                    }
                }

                pRehabList.Add(pRehabPlan);
            }

        }

        /// <summary>
        /// Returns the path that RunBranch wrote onto the node while descending, for example
        /// "A-&gt;B-&gt;C". A node that was never given a path, such as a start node, yields its
        /// own ID.
        /// </summary>
        private static string GetProcessDecisionPath(ProcessInfo process, List<ProcessInfo> pList)
        {
            string sPath = "";
            if (string.IsNullOrEmpty(process.Path))
                sPath = process.ID;
            else
                sPath = process.Path;
            return sPath;
        }

        /// <summary>
        /// Recursively routes asset IDs through the tree from this node. An empty asset list stops
        /// the walk and returns false. An action node turns the assets that reached it into plans,
        /// using the parent's query text as the reason. A decision node splits its assets between
        /// the yes and no children and recurses into each child that receives assets. The results
        /// of the recursive calls are not used; a decision node returns true.
        /// </summary>
        private static bool RunBranch(ProcessInfo process, List<string> pAssetList, List<string>? pBranchList, List<RehabPlan> pRehabList,
            List<ProcessInfo> pList, bool bIsWater, string sParentQuery, List<RehabAssetInfo> rehabAssetInfoList,
            RehabCostOption nRehabOption, List<RehabCost> pRehabCosts,
            Dictionary<string, double>? pPointRepairCostDict, Dictionary<string, double>? pLiningCostDict, bool bIsNode = false)
        {

            if (pAssetList == null || pAssetList.Count < 1) return false;

            // pBranchList rather than pAssetList is used for the plans. For nodes reached by
            // recursion these are the same list, but for a start node it is null.
            if (process.IsAction)
            {
                string sDecisionPath = GetProcessDecisionPath(process, pList);

                string? sComments = process.Comments;

                PopulateRehabPlan(pBranchList, pRehabList, bIsWater, process.Action, sDecisionPath, sParentQuery, rehabAssetInfoList, nRehabOption, pRehabCosts,
                    pPointRepairCostDict, pLiningCostDict, bIsNode, sComments);

                return true;
            }
            List<string>? yesBranchAssets = null, noBranchAssets = null;
            // With no yes-list, every asset goes down the no branch. Otherwise yes is the
            // intersection and no is the remainder. For example, assets {A,B,C} with YesAssetList
            // {B,D} give yes {B} and no {A,C}.
            if (process.YesAssetList == null || process.YesAssetList.Count < 1)
            {
                noBranchAssets = pAssetList;
            }
            else
            {
                yesBranchAssets = pAssetList.Intersect(process.YesAssetList).ToList();
                noBranchAssets = pAssetList.Except(yesBranchAssets).ToList();
            }

            // The child is found by ID. If no process has the yes-branch ID, the yes assets are
            // simply dropped from the walk.
            ProcessInfo? pYesProcess = pList.FirstOrDefault(p => p.ID == process.YesBranch);
            if (pYesProcess != null)
            {
                // The child's path extends this node's path, or starts from this node's ID at the
                // root. These writes change the shared ProcessInfo objects, which
                // GetProcessDecisionPath later reads.
                if (string.IsNullOrEmpty(process.Path)) pYesProcess.Path = process.ID + "->" + pYesProcess.ID;
                else pYesProcess.Path = process.Path + "->" + pYesProcess.ID;
                // Comments are inherited from the parent and the yes-branch comment is appended
                // after "->". A child therefore carries the comment trail of the route by which it
                // was last reached.
                pYesProcess.Comments = process.Comments;
                if (!string.IsNullOrEmpty(process.YesComments))
                {
                    pYesProcess.Comments = (string.IsNullOrEmpty(pYesProcess.Comments) ? "" : pYesProcess.Comments + "->") + process.YesComments;
                }
                if (yesBranchAssets != null && yesBranchAssets.Count > 0)
                {
                    if (pYesProcess.Input == null) pYesProcess.Input = new List<string>();
                    // Input is unioned rather than replaced, so assets from repeated visits to the
                    // same node accumulate without duplicates.
                    pYesProcess.Input = pYesProcess.Input.Union(yesBranchAssets).ToList();
                    // The parent's query statement becomes the reason text for the yes side; the
                    // no side below wraps the same statement in NOT (...).
                    string sYesQuery = process.QueryInfo.GetQueryStatement(true);

                    RunBranch(pYesProcess, yesBranchAssets, yesBranchAssets, pRehabList, pList, bIsWater, sYesQuery, rehabAssetInfoList, nRehabOption, pRehabCosts,
                        pPointRepairCostDict, pLiningCostDict, bIsNode);
                }
            }

            // The no branch mirrors the yes branch, with its own path, comment and Input updates,
            // and is skipped when no process has the no-branch ID.
            ProcessInfo? pNoProcess = pList.FirstOrDefault(p => p.ID == process.NoBranch);
            if (pNoProcess != null)
            {
                if (string.IsNullOrEmpty(process.Path)) pNoProcess.Path = process.ID + "->" + pNoProcess.ID;
                else pNoProcess.Path = process.Path + "->" + pNoProcess.ID;
                pNoProcess.Comments = process.Comments;
                if (!string.IsNullOrEmpty(process.NoComments))
                {
                    pNoProcess.Comments = (string.IsNullOrEmpty(pNoProcess.Comments) ? "" : pNoProcess.Comments + "->") + process.NoComments;
                }
                if (noBranchAssets != null && noBranchAssets.Count > 0)
                {
                    if (pNoProcess.Input == null) pNoProcess.Input = new List<string>();
                    pNoProcess.Input = pNoProcess.Input.Union(noBranchAssets).ToList();
                    string sNoQuery = process.QueryInfo.GetQueryStatement(true);
                    // An empty query stays empty, so the reason text never becomes "NOT ()".
                    if (!string.IsNullOrEmpty(sNoQuery)) sNoQuery = "NOT (" + sNoQuery + ")";
                    RunBranch(pNoProcess, noBranchAssets, noBranchAssets, pRehabList, pList, bIsWater, sNoQuery, rehabAssetInfoList, nRehabOption, pRehabCosts,
                        pPointRepairCostDict, pLiningCostDict, bIsNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Removes from pList, in place, every asset ID that already has a plan. Either list being
        /// null or empty leaves pList unchanged. List.Remove drops only the first occurrence, so an
        /// ID listed twice in pList keeps one copy.
        /// </summary>
        private static void RemoveFromExistingPlanedAssets(List<string> pList, List<RehabPlan> pRehabList)
        {
            if (pList == null || pList.Count < 1) return;
            if (pRehabList == null || pRehabList.Count < 1) return;

            foreach (var pRehabPlan in pRehabList)
            {
                string sAssetID = pRehabPlan.AssetId;
                if (pList.Contains(sAssetID)) pList.Remove(sAssetID);
            }
        }
    }
}
