/*
 * Runs user-chosen validation rules against the current water or sewer model and posts every
 * finding to the shared message list through ServiceModule. Init binds a list of ValidateRule
 * objects to the grid, and the Select All and Deselect All buttons flip their Selected flags in
 * place. Analyze copies two options from AssetRegInfo into fields, then attaches one of two DoWork
 * handlers to a new progress form; which one depends on IsWater. Each handler walks the rules in
 * list order and picks a checker by rule Code; most checkers return IDs that the handler posts as
 * messages, while a few post their own messages. When the add-to-selection option is on, flagged
 * node and link IDs are collected during the loop and added to the asset selection once at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;

using CyneTra.Core.Info;
using CyneTra.Application;
using TelraTec.Model;
using System.ComponentModel;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Junction = CyneTra.Core.SWMM.Junction;
using Pump = CyneTra.Core.SWMM.Pump;
using Map = CyneTra.Core.GraphTree.Map;

namespace CyneTra.AssetModule
{
    public partial class frmNetworkDataAnalysis : Form
    {
        /// <summary>
        /// The rule list from Init, also used as the grid's DataSource, so ticking a row in the
        /// grid changes the same objects the analysis handlers read. It stays null until Init runs;
        /// Analyze checks for that, but Select All and Deselect All loop over it directly, so they
        /// only work after Init.
        /// </summary>
        private List<ValidateRule> m_object = null;
        /// <summary>
        /// Cap on how many items the counting checkers report. It starts at 500 and is replaced by
        /// NDAMaxErrors each time Analyze runs. Those checkers test the cap only after an item has
        /// passed every check, so the list keeps growing past the cap until the next item that is
        /// not flagged.
        /// </summary>
        private int Max_Report_Rec = 500;
        /// <summary>
        /// Copied from NDAAddToSelection on each Analyze. When true, most switch cases merge their
        /// flagged IDs into the node or link list that the handler adds to the asset selection
        /// after the last rule.
        /// </summary>
        bool m_bAddToSelection = false;
       
        public frmNetworkDataAnalysis()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shows the caller's list as is: the grid's DataSource is the same list object kept in
        /// m_object. Turning off ColumnAutoWidth lets BestFitColumns size each column to its
        /// content instead of stretching all columns to the grid width. It always returns true.
        /// </summary>
        public bool Init(List<ValidateRule> pList)
        {
            m_object = pList;
            gridReport.DataSource = m_object;
            gridViewReport.OptionsView.ColumnAutoWidth = false;
            gridViewReport.BestFitColumns();
            return true;
        }
        /// <summary>
        /// Clears Selected on every rule, then calls RefreshData so the grid redraws the check
        /// column from the changed objects.
        /// </summary>
        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            foreach(ValidateRule vr in m_object)
            {
                vr.Selected = false;
            }
            gridViewReport.RefreshData();
        }

        /// <summary>
        /// Wired to FormClosing by the designer. The body is empty, so closing is never cancelled
        /// here.
        /// </summary>
        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }

        /// <summary>
        /// Sets Selected on every rule, then refreshes the grid view the same way Deselect All
        /// does.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ValidateRule vr in m_object)
            {
                vr.Selected = true;
            }
            gridViewReport.RefreshData();
        }

        /// <summary>
        /// Starts an analysis run. It checks that at least one rule is selected, loads the run
        /// options, and hands the work to a progress form whose BackgroundWorker runs the water or
        /// the sewer handler.
        /// </summary>
        private void btnAnalyze_Click(object sender, EventArgs e)
        {
            // Init has not been called, so there is nothing to analyse; it returns without a
            // message.
            if (m_object == null) return;
            if (!m_object.Any(p => p.Selected==true))
            {
                ServiceModule.ShowMsg("No items have been selected.", MessageCategory.Information, null);
                return;
            }
            // Without registration info the run stops quietly, because the options and the model
            // type both come from this object.
            AssetRegInfo pReg = AssetService.GetInstance().AssetRegInfo;
            if (pReg == null) return;
            // Both options are copied into fields before the worker starts, because the handlers
            // and checkers read the fields, not pReg. For example, NDAMaxErrors = 50 makes the
            // counting checkers stop near 50 items on this run.
            m_bAddToSelection = pReg.NDAAddToSelection;
            Max_Report_Rec = pReg.NDAMaxErrors;

            ProgressStatusInfo info = new ProgressStatusInfo("Analyze Network Data");
            frmCreateProgressStatus form = new frmCreateProgressStatus();
            // IsWater chooses the handler. Each click creates a new progress form, so exactly one
            // DoWork handler is attached to each worker.
            if (pReg.IsWater())
            {
                form.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkWaterAnalyze);
            }
            else
            {
                form.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkSWMMAnalyze);
            }
            // If the progress form's Init returns false, the form is never shown and no analysis
            // runs.
            if (!form.Init(info, true))
                return;
            // Show opens the form modelessly, so this click handler returns right away.
            form.Show();
        }
        /// <summary>
        /// Posts one message for each non-empty ID in a list, using the rule's MessageType and the
        /// text "Code: Message". A null or empty list does nothing. Rules 400 and 401 use this
        /// overload to post each node table with its own table name before moving to the next
        /// table.
        /// </summary>
        private void AddMessage(List<string> pIDList, ValidateRule pRule, string sTable, string sField, string sCategory = "Asset")
        {
            if (pIDList == null || pIDList.Count < 1) return;
            foreach (string sID in pIDList)
            {
                if (string.IsNullOrEmpty(sID))
                    continue;
                AddMessage(sID, pRule.MessageType.ToString(), pRule.Code + ": "+pRule.Message, sTable, sField, sCategory);
            }
        }
        /// <summary>
        /// Builds one validation MsgInfo and posts it. The description gets the ID added to its end
        /// unless the message already ends with a full stop. Example: "203: Pipe has an undefined
        /// node" with ID P17 becomes "203: Pipe has an undefined node P17.", while a message
        /// already ending in "." is left as is and the ID appears only in AssetID.
        /// </summary>
        private void AddMessage(string sID, string sErrorType, string sMessage, string sTable, string sField,string sCategory="Asset")
        {
            MsgInfo info = new MsgInfo();
            info.IsValidation = true;
            info.ValidationCategory = sCategory;
            info.Table = sTable;
            info.AssetID = sID;
            info.WarningLevel = sErrorType;
            info.Field = sField;
            info.Description = sMessage + (sMessage.EndsWith(".") ? "" : " " + sID + ".");
            ServiceModule.ShowMsg(info);
        }

        /// <summary>
        /// DoWork handler for water models. It prepares the per-type ID sets once, then runs each
        /// selected rule in list order and posts every returned ID. At the end it updates the map
        /// selection and, if no rule found anything, tells the user so.
        /// </summary>
        private void DoWorkWaterAnalyze(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // An empty rule list ends the work at once without any message.
            int nRuleCount = m_object.Count;
            if (nRuleCount <= 0) return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;
            // Set once any rule returns a non-empty list; it decides whether the "No issues"
            // message is shown at the end.
            bool bFound = false;
            // One ID set per water asset type, filled by indexing with (int)WaterAssetType. Each
            // enum value from Junction to Valve must cast to an index below 6.
            // GetIllegalConnectedValve reads the Tank and Reservoir slots from this array.
            HashSet<string>[] arHashSets = new HashSet<string>[6];
            for (WaterAssetType i = WaterAssetType.Junction; i <= WaterAssetType.Valve; i++)
            {
                arHashSets[(int)i] = pModelInfo.GetHashSet(i);
            }
            // Collect flagged node and link IDs across all rules. Union keeps each ID only once,
            // so an asset flagged by two rules is selected once.
            List<string> nodeIDList = new List<string>();
            List<string> linkIDList = new List<string>();
            for (int i = 0; i < nRuleCount; i++)
            {
                // Cancellation is checked only between rules. A rule that is already running
                // finishes before the cancel takes effect.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // Percent counts every rule, selected or not, using integer division. With 8
                // rules, the first gives 100*1/8 = 12 and the last gives 100. The highest value so
                // far is kept on the progress form's shared StatusInfo, so only values that rise
                // are reported.
                int percent = 100 * (i + 1) / nRuleCount;
                if (percent > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                {
                    frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percent;
                    worker.ReportProgress(percent);
                }
                // Null or unselected rules are skipped after the progress update, so the bar still
                // moves past them.
                ValidateRule pRule = m_object[i];
                if (pRule == null || pRule.Selected == false)
                    continue;
                // Table and field go into the message, and the water path always uses the category
                // "Asset". A code with no matching case leaves pResult null, so nothing is posted
                // for it.
                string table = "";
                string field = "";
                string category = "Asset";
                List<string> pResult = null;
                switch(pRule.Code)
                {
                    case "203":
                        // Rule 203 checks that each pipe's end nodes are defined; the flagged
                        // pipes go into the link selection.
                        pResult = GetUndefinedNodeLink(pModelInfo,arHashSets);
                        table = "Pipe";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "203a":
                        // Rule 203a runs the async geometry check and waits by polling every 100
                        // ms, calling DoEvents between polls, until the task finishes; then it
                        // takes the result.
                        Task<List<string>> pTask = GetNotSpatialConnectedPipeAsync(pModelInfo, arHashSets);
                        while (!pTask.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        pResult = pTask.Result;
                        table = "Pipe";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "205":
                        // Rule 205 flags junctions that name a pattern that is not defined; they
                        // go into the node selection.
                        pResult = GetUndefinedPatternJunction(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "206":
                        // Rule 206 flags pumps with a missing or unusable curve, or with no
                        // positive power; they go into the link selection.
                        pResult = GetUndefinedCurvePump(pModelInfo, arHashSets);
                        table = "Pump";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "208":
                        // Rules 208 and 210 return control statement text, not asset IDs. That
                        // text becomes the message's AssetID, and nothing is added to the
                        // selection.
                        pResult = GetUndefinedNodeControl(pModelInfo,arHashSets);
                        table = "Control";
                        field = "";
                        break;
                    case "210":
                        pResult = GetUndefinedLinkControl(pModelInfo, arHashSets);
                        table = "Control";
                        field = "";
                        break;
                    case "219":
                        // Rule 219 flags valves of certain types that touch a tank or reservoir;
                        // they are treated as links for the selection.
                        pResult = GetIllegalConnectedValve(pModelInfo, arHashSets);
                        table = "Valve";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "233":
                        // Rule 233 returns node names from the built graph that have no
                        // connections; they go into the node selection.
                        pResult = GetUnconnectedNode(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                }
                // Rules that found nothing are skipped here, so bFound only becomes true when at
                // least one ID was returned.
                if (pResult==null || pResult.Count < 1) continue;
                bFound = true;
                // Empty IDs are skipped, so a checker that returns blank entries posts nothing for
                // them.
                foreach (string sID in pResult)
                {
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Code + ": " + pRule.Message, table, field,category);
                }
            }
            // The lists are only filled when m_bAddToSelection was on. The first argument is true
            // for the node list and false for the link list, and each call runs once per analysis,
            // not once per rule.
            if (nodeIDList != null && nodeIDList.Count > 0) AssetModule.AddAssetListSelection(true, nodeIDList,true);
            if (linkIDList != null && linkIDList.Count > 0) AssetModule.AddAssetListSelection(false, linkIDList, true);
            // Only the water path tells the user when every selected rule came back empty.
            if (!bFound)
            {
                ServiceModule.ShowMsg("No issues have been found.", MessageCategory.Information, null);
                return;
            }
        }
        /// <summary>
        /// Flags active pipes whose from-node or to-node ID is blank or is not a key in the model's
        /// node dictionary. The from end is tested first, and a pipe is added at most once.
        /// Example: a pipe from J5 to J9, where J5 is missing, is flagged without checking J9. It
        /// returns null when there are no pipes or no junctions.
        /// </summary>
        private List<string> GetUndefinedNodeLink(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return null;
            // The node dictionary is built before the junction check, so it covers every node type
            // GetNodeDictionary includes, not only junctions.
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary();
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (Pipe item in pModelInfo.Pipes)
            {
                // Inactive pipes and pipes with no AssetId are skipped, because a pipe without an
                // ID could not be reported or selected.
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sNode = item.FromNodeId;
                if (string.IsNullOrWhiteSpace(sNode))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (pNodeDict.ContainsKey(sNode) == false)
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }

                sNode = item.ToNodeId;
                if (string.IsNullOrWhiteSpace(sNode))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (pNodeDict.ContainsKey(sNode) == false)
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                // This cap test runs only for pipes that passed both end checks.
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Checks that each pipe feature in the map layer lines up with its model pipe. The
        /// feature's ID must match an active model pipe, each named end node must exist, the shape
        /// must have at least two vertices, and the first and last vertices must lie within the
        /// buffer distance of the from and to node points. It returns null when the layer, options,
        /// ID field or cursor is missing.
        /// </summary>
        private async Task<List<string>> GetNotSpatialConnectedPipeAsync(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return null;
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary();
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();
            List<string> pList = new List<string>();
            int nCounter = 0;
            // A missing pipe layer is reported to the user before returning null. The other early
            // returns below are silent.
            FeatureLayer assetlayer = AssetModule.GetPipeLayer();
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Information, null);
                return null;
            }
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            // The buffer comes from the edit-connectivity setting. Zero or negative values become
            // 0.01, in the layer's coordinate units, so a pipe end never has to sit exactly on its
            // node.
            double rBufferDist = pRegInfo.EditConnectivityBuffer;
            if (rBufferDist<=0) rBufferDist= 0.01;
            string sAssetIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sAssetIDField)) return null;
            // The field index is looked up by name so feature values can be read by index inside
            // the loop. A negative index means the field is missing, and the check stops.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0) return null;
            ArcGIS.Core.Data.RowCursor pRowCursor = await LayerWrapper.Search(assetlayer);
            if (pRowCursor == null) return null;
            // Cursor traversal and geometry reads run inside QueuedTask.Run, the thread the ArcGIS
            // Pro SDK requires for these calls. The method waits for it to finish before returning
            // the list.
            await QueuedTask.Run(() =>
            {
                while (pRowCursor.MoveNext())
                {
                    ArcGIS.Core.Data.Feature pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                    string sID = StringHandling.DBObj2Str(pFeature[nAssetIDField]);
                    if (string.IsNullOrEmpty(sID))
                        continue;
                    // Features whose ID has no matching model pipe are ignored, so only pipes that
                    // exist in both the layer and the model are checked.
                    if (pPipeDict.ContainsKey(sID) == false)
                        continue;
                    Pipe pPipe = pPipeDict[sID];
                    if (pPipe.Active==false)
                        continue;
                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    // A pipe with neither end named is skipped, including the geometry test. If
                    // only one end is named, only that end is checked.
                    if (string.IsNullOrWhiteSpace(sFromID) && string.IsNullOrWhiteSpace(sToID))
                        continue;
                    if (string.IsNullOrWhiteSpace(sFromID) == false)
                    {
                        // A named end that is not in the node dictionary flags the pipe right
                        // away. This also ensures the node lookups used for the distance tests
                        // below always find a key.
                        if (pNodeDict.ContainsKey(sFromID) == false)
                        {
                            pList.Add(sID);
                            nCounter++;
                            continue;
                        }
                    }
                    if (string.IsNullOrWhiteSpace(sToID) == false)
                    {
                        if (pNodeDict.ContainsKey(sToID) == false)
                        {
                            pList.Add(sID);
                            nCounter++;
                            continue;
                        }
                    }
                    List<Vertix> pVertices = null;
                    // The shape is cast to Polyline. A null shape, or one with fewer than two
                    // vertices, is flagged, because the distance tests need separate first and
                    // last points.
                    Polyline pLine = (Polyline)pFeature.GetShape();
                    if (pLine != null)
                    {
                        pVertices = GISTools.GetVertixPoints(pLine);
                    }
                    if (pVertices == null || pVertices.Count < 2)
                    {
                        pList.Add(sID);
                        nCounter++;
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(sFromID) == false)
                    {
                        // Straight-line distance in the plane between the first vertex and the
                        // from node. Example: vertex (100, 200) and node (100.003, 200.004) are
                        // 0.005 apart, within the 0.01 default, so the pipe passes; with the node
                        // at (100.03, 200.04) the distance is 0.05 and the pipe is flagged.
                        double rDist = Math.Sqrt(Math.Pow(pVertices[0].X - pNodeDict[sFromID].Point.X, 2) + Math.Pow(pVertices[0].Y - pNodeDict[sFromID].Point.Y, 2));
                        if(rDist> rBufferDist)
                        {
                            pList.Add(sID);
                            nCounter++;
                            continue;
                        }
                    }
                    if (string.IsNullOrWhiteSpace(sToID) == false)
                    {
                        // The same test for the last vertex against the to node, using Count-1 as
                        // the last index.
                        double rDist = Math.Sqrt(Math.Pow(pVertices[pVertices.Count-1].X - pNodeDict[sToID].Point.X, 2) + Math.Pow(pVertices[pVertices.Count-1].Y - pNodeDict[sToID].Point.Y, 2));
                        if (rDist > rBufferDist)
                        {
                            pList.Add(sID);
                            nCounter++;
                            continue;
                        }
                    }
                    if (nCounter >= Max_Report_Rec) break;
                }
            });
            return pList;
        }
        /// <summary>
        /// Flags active junctions where any of Pattern1 to Pattern10 names a pattern ID that is not
        /// defined. Blank slots are fine. A junction is flagged at its first bad slot and added
        /// only once. Example: defined {P1, P2}, Pattern1 = P1 and Pattern2 = p2, so it is flagged
        /// at Pattern2, because the set compares strings exactly, including case.
        /// </summary>
        private List<string> GetUndefinedPatternJunction(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            // With no patterns defined, the set stays empty, so any non-blank pattern reference
            // flags its junction.
            HashSet<string> pSet = new HashSet<string>();
            if (pModelInfo.Patterns != null && pModelInfo.Patterns.Count > 0)
            {
                pSet = new HashSet<string>(pModelInfo.Patterns.Select(p => p.ID));
            }

            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (CyneTra.Core.Water.Junction item in pModelInfo.Junctions)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sPattern = item.Pattern1;
                if(!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern2;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern3;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern4;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern5;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern6;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern7;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern8;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern9;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sPattern = item.Pattern10;
                if (!string.IsNullOrWhiteSpace(sPattern) && !pSet.Contains(sPattern))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Flags active pumps whose curve ID is not among the defined curves, or that have no curve
        /// and a Power that is null or not positive. Example: no curve and Power 25 passes; no
        /// curve and Power 0 is flagged; curve C9 with no C9 defined is flagged whatever the power.
        /// </summary>
        private List<string> GetUndefinedCurvePump(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return null;
            HashSet<string> pSet = new HashSet<string>();
            if (pModelInfo.Curves != null && pModelInfo.Curves.Count > 0)
            {
                pSet = new HashSet<string>(pModelInfo.Curves.Select(p => p.ID));
            }

            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (CyneTra.Core.Water.Pump item in pModelInfo.Pumps)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sCurve = item.PumpCurveId;
                if (!string.IsNullOrWhiteSpace(sCurve) && !pSet.Contains(sCurve))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (string.IsNullOrWhiteSpace(sCurve) && (item.Power == null || item.Power <= 0))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Flags controls whose NodeId is not a node in the model and returns each control's
        /// GetStatement text instead of an ID. Controls are not filtered by Active, and a blank
        /// NodeId means the control has no node to check.
        /// </summary>
        private List<string> GetUndefinedNodeControl(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Controls == null || pModelInfo.Controls.Count < 1) return null;
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary();
            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (CyneTra.Core.Water.Control item in pModelInfo.Controls)
            {
                string sID = item.NodeId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!string.IsNullOrWhiteSpace(sID) && pNodeDict.ContainsKey(sID)==false)
                {
                    pList.Add(item.GetStatement());
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Same pattern as the node-control check, but it tests each control's AssetId against the
        /// model's link ID set and also returns statement text.
        /// </summary>
        private List<string> GetUndefinedLinkControl(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Controls == null || pModelInfo.Controls.Count < 1) return null;
            HashSet<string> pSet = pModelInfo.GetLinkHashSet();
            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (CyneTra.Core.Water.Control item in pModelInfo.Controls)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!string.IsNullOrWhiteSpace(sID) && pSet.Contains(sID) == false)
                {
                    pList.Add(item.GetStatement());
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Only valves of type PSV, PBV or GPV are checked. One is flagged when its from or to node
        /// ID is in the Tank or Reservoir ID set built by DoWorkWaterAnalyze; the from end is
        /// tested first.
        /// </summary>
        private List<string> GetIllegalConnectedValve(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1) return null;
            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (Valve item in pModelInfo.Valves)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.ValveType != ValveType.PSV && item.ValveType != ValveType.PBV && item.ValveType != ValveType.GPV)
                    continue;
                string sNodeID = item.FromNodeId;
                if (!string.IsNullOrWhiteSpace(sNodeID) && (pAssetSet[(int)WaterAssetType.Tank].Contains(sNodeID) || pAssetSet[(int)WaterAssetType.Reservoir].Contains(sNodeID)))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                sNodeID = item.ToNodeId;
                if (!string.IsNullOrWhiteSpace(sNodeID) && (pAssetSet[(int)WaterAssetType.Tank].Contains(sNodeID) || pAssetSet[(int)WaterAssetType.Reservoir].Contains(sNodeID)))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }       
        /// <summary>
        /// Builds the model's connectivity graph and returns the Name of every node that has no
        /// connections. The result is not capped by Max_Report_Rec and includes any node the graph
        /// contains.
        /// </summary>
        private List<string> GetUnconnectedNode(WaterModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            Map pMap = Map.BuildModelMap(pModelInfo, null, null, true);
            if (pMap == null) return null;
            if (pMap.Nodes == null || pMap.Nodes.Count < 1) return null;
            return pMap.Nodes.Where(p=>p.Connections==null || p.Connections.Count<1).Select(x=>x.Name).ToList();
        }
        /// <summary>
        /// DoWork handler for sewer models. It follows the same rule loop as the water handler,
        /// with a larger set of codes. Some rules post their own messages, and some compare run
        /// options instead of assets. Unlike the water path, it never shows a "No issues" message.
        /// </summary>
        private void DoWorkSWMMAnalyze(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int nRuleCount = m_object.Count;
            if (nRuleCount <= 0) return;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;
            // The junction dictionary is built once per run and used only by rule 14.
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary(true);
            // Eleven slots indexed by (int)SewerAssetType, filled from Junction up to index 10.
            // Any slot below Junction's value stays null, and checkers such as GetAmbiguousOutlets
            // test slots for null before use.
            HashSet<string>[] arHashSets = new HashSet<string>[11];
            for (SewerAssetType i = SewerAssetType.Junction; (int)i < arHashSets.Length; i++)
            {
                arHashSets[(int)i] = pModelInfo.GetHashSet(i);
            }
            List<string> nodeIDList = new List<string>();
            List<string> linkIDList = new List<string>();
            for (int i = 0; i < nRuleCount; i++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                int percent = 100 * (i + 1) / nRuleCount;
                if (percent > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                {
                    frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percent;
                    worker.ReportProgress(percent);
                }
                ValidateRule pRule = m_object[i];
                if (pRule == null || pRule.Selected == false)
                    continue;
                string table = "";
                string field = "";
                // The category is "Asset" for every rule except 109, which posts under "Aquifer".
                string category = "Asset";
                List<string> pResult = null;
                switch (pRule.Code)
                {
                    case "03":
                        // Rule 03 flags conduits whose invert lies below the elevation of a
                        // junction at their end.
                        pResult = GetNegativeOffsetLink(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;                    
                    case "04":
                        pResult = GetMinInvertDropConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "05":
                        pResult = GetMinSlopeConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "10a":
                        // Rule 10a ignores the returned list. The method posts its own messages
                        // with the rule text but no code prefix, so pResult stays null and the
                        // shared loop below posts nothing more.
                        FindMinCrestElvRegulators(pRule,pModelInfo, arHashSets);
                        break;
                    case "11":
                        // Rule 11 flags pumps whose from node is not a storage node; the message
                        // points at the FromNodeId field.
                        pResult = GetInvalidConnectedPumps(pModelInfo, arHashSets);
                        table = "Pump";
                        field = "FromNodeId";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "12":
                        pResult = GetInvalidConnectionSizeJunctions(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "13":
                        pResult = GetInvalidInvertJunctions(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "14":
                        // Rule 14 uses the junction dictionary instead of the ID sets and returns
                        // subcatchment outlet junctions that carry an RDII inflow.
                        pResult = GetRDIIOutletJunctions(pModelInfo, pJunctionDict);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "15":
                        pResult = GetUndefinedNodeLink(pModelInfo,arHashSets);
                        table = "Conduit";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "16":
                        pResult = GetUnconnectedNode(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "108":
                        // Rule 108 returns outlet names that match both a subcatchment and a node.
                        // They are added to the node selection even though the message table is
                        // Subcatchment.
                        pResult = GetAmbiguousOutlets(pModelInfo, arHashSets);
                        table = "Subcatchment";
                        field = "Outlet";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "109":
                        pResult = GetInvalidAquifers(pModelInfo, arHashSets);
                        table = "Aquifer";
                        field = "";
                        category = "Aquifer";
                        break;
                    case "110":
                        pResult = GetInvalidGroundEleSubcatchments(pModelInfo, arHashSets);
                        table = "Subcatchment";
                        field = "Groundwater";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "111":
                        if (pModelInfo.Conduits != null)
                        {
                            // Rule 111 gives only active conduits, with the property names AssetId
                            // and Length, to the GetInvalidValueList extension. Its result is
                            // posted and selected like any checker's ID list. If there are no
                            // conduits, nothing runs.
                            pResult = pModelInfo.Conduits.Where(p => p.Active).ToList().GetInvalidValueList("AssetId", "Length");
                            table = "Conduit";
                            field = "Length";
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        }
                        break;
                    case "112":
                        pResult = GetInvalidElvDropConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "Length";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "113":
                        if (pModelInfo.Conduits != null)
                        {
                            pResult = pModelInfo.Conduits.Where(p => p.Active).ToList().GetInvalidValueList("AssetId", "Roughness");
                            table = "Conduit";
                            field = "Roughness";
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        }
                        break;
                    case "114":
                        pResult = GetInvalidBarrelConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "XSection";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "115":
                        pResult = GetAdverseSlopeConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "Slope";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "117":
                        pResult = GetNoneXsectionConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "XSection";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "119":
                        pResult = GetInvalidXsectionConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "XSection";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "121":
                        if (pModelInfo.Pumps != null)
                        {
                            // Rule 121 gives active pumps to GetMissingValueList with AssetId and
                            // Curve, and treats the result as pump IDs.
                            pResult = pModelInfo.Pumps.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Curve");
                            table = "Pump";
                            field = "Curve";
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        }                        
                        break;
                    case "122":
                        pResult = GetInvalidStartHeadPumps(pModelInfo, arHashSets);
                        table = "Pump";
                        field = "Startup";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "133":
                        pResult = GetMultipleOutletJunctions(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "Outlet";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "135":
                        pResult = GetInvalidConnectedDividers(pModelInfo, arHashSets);
                        table = "Divider";
                        field = "Outlet";
                        break;
                    case "138":
                        // Rules 138, 139 and 155 call methods that post their own messages with
                        // table and field set per node or link type, so nothing reaches the shared
                        // posting loop.
                        FindInvalidInitDepthNodes(pRule, pModelInfo, arHashSets);
                        break;
                    case "139":
                        FindInvalidRegulars(pRule, pModelInfo, arHashSets);
                        break;
                    case "141":
                        pResult = GetInvalidConnectedOutfalls(pModelInfo, arHashSets);
                        table = "Outfall";
                        field = "ToNodeId";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "144":
                        // Rule 144 posts one message with an empty ID when the model has no
                        // outfall list or no active outfall. The text has no code prefix and comes
                        // straight from the rule.
                        if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Any(p => p.Active == true) == false)
                        {
                            AddMessage("", pRule.MessageType.ToString(), pRule.Message, "", "", "Asset");
                        }
                        break;
                    case "155":
                        FindInvalidRDIIAreaNodes(pRule, pModelInfo, arHashSets);
                        break;
                    case "156":
                        pResult = GetAmbiguousStationIDRaingages(pModelInfo, arHashSets);
                        table = "Raingage";
                        field = "Station";
                        break;
                    case "187":
                        pResult = GetInvalidLIDAreaSubcatchments(pModelInfo, arHashSets);
                        table = "Subcatchment";
                        field = "LID";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "188":
                        pResult = GetInvalidLIDTreatedAreaSubcatchments(pModelInfo, arHashSets);
                        table = "Subcatchment";
                        field = "LID";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        break;
                    case "191":
                        // Rule 191 combines each day with its time of day, converted to seconds,
                        // and flags the run when the start is later than the end. Example: if
                        // GetSeconds yields 43200 for the start time and 21600 for the end time on
                        // the same day, the start is later and the message is posted under "Run
                        // Options".
                        if (pModelInfo.OptionSimulation !=null && pModelInfo.OptionSimulation.OptionDates != null)
                        {
                            DateTime dateStart = pModelInfo.OptionSimulation.OptionDates.StartDay;
                            dateStart = dateStart.AddSeconds(ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionDates.StartTime));

                            DateTime dateEnd = pModelInfo.OptionSimulation.OptionDates.EndDay;
                            dateEnd = dateEnd.AddSeconds(ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionDates.EndTime));
                            if(DateTime.Compare(dateStart,dateEnd)>0)
                                AddMessage("", pRule.MessageType.ToString(), pRule.Message, "", "","Run Options");
                        }
                        break;
                    case "193":
                        if (pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionDates != null)
                        {
                            // Rule 193 applies the same comparison with the report start instead
                            // of the simulation start, still measured against the simulation end.
                            DateTime dateStart = pModelInfo.OptionSimulation.OptionDates.ReportStartDay;
                            dateStart = dateStart.AddSeconds(ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionDates.ReportStartTime));

                            DateTime dateEnd = pModelInfo.OptionSimulation.OptionDates.EndDay;
                            dateEnd = dateEnd.AddSeconds(ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionDates.EndTime));
                            if (DateTime.Compare(dateStart, dateEnd) > 0)
                                AddMessage("", pRule.MessageType.ToString(), pRule.Message, "", "", "Run Options");
                        }
                        break;
                    case "195":
                        if (pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionTimeSteps != null)
                        {
                            // Rule 195 flags the run when the report step in seconds is below the
                            // routing step. A routing step containing ":" is converted with
                            // GetSeconds, otherwise it is read as a plain number of seconds.
                            // Example: report step 300 and routing "600" gives 300 < 600, so it is
                            // flagged. An empty routing step stays 0 and is not flagged.
                            int nReport = ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionTimeSteps.ReportStep);
                            int nRouting = 0;
                            if (!string.IsNullOrEmpty(pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep))
                            {
                                if (pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep.IndexOf(":") >= 0)
                                    nRouting = ModelUtl.GetSeconds(pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep);
                                else
                                    nRouting = StringHandling.Str2Int(pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep);
                            }
                            if (nReport < nRouting)
                                AddMessage("", pRule.MessageType.ToString(), pRule.Message, "", "", "Run Options");
                        }
                        break;
                    case "223":
                        // The transect rules (223 to 231) post their IDs but add nothing to the
                        // selection, since transects are neither nodes nor links here.
                        pResult = GetTooFewStationTransects(pModelInfo, arHashSets);
                        table = "Transect";
                        field = "Station";
                        break;
                    case "225":
                        pResult = GetTooManyStationTransects(pModelInfo, arHashSets);
                        table = "Transect";
                        field = "Station";
                        break;
                    case "227":
                        pResult = GetMissingNTransects(pModelInfo, arHashSets);
                        table = "Transect";
                        field = "Roughness";
                        break;
                    case "229":
                        pResult = GetInvalidBankStationTransects(pModelInfo, arHashSets);
                        table = "Transect";
                        field = "Station";
                        break;
                    case "231":
                        pResult = GetNoDepthTransects(pModelInfo, arHashSets);
                        table = "Transect";
                        field = "Station";
                        break;
                    case "400":
                        // Rule 400 checks three node tables and posts each one right away through
                        // the list overload, so each message carries its own table name. No IDs
                        // are added to the selection for this rule.
                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            pResult = pModelInfo.Junctions.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "DepthMax");
                            AddMessage(pResult, pRule, "Junction", "DepthMax");
                        }
                        if(pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                        {
                            pResult = pModelInfo.Dividers.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "DepthMax");
                            AddMessage(pResult, pRule, "Divider", "DepthMax");
                        }
                        if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                        {
                            pResult = pModelInfo.Storages.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "DepthMax");
                            AddMessage(pResult, pRule, "Storage", "DepthMax");
                        }
                        // Reset so the shared loop below does not post the last table's list a
                        // second time under an empty table name.
                        pResult = null;
                        break;
                    case "401":
                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            // Rule 401 checks four node tables for a missing Elevation the same
                            // way. Unlike rule 400, it also merges each table's IDs into the node
                            // selection.
                            pResult = pModelInfo.Junctions.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Elevation");
                            AddMessage(pResult, pRule, "Junction", "Elevation");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        }
                        if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
                        {
                            pResult = pModelInfo.Outfalls.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Elevation");
                            AddMessage(pResult, pRule, "Outfall", "Elevation");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        }
                        if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                        {
                            pResult = pModelInfo.Dividers.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Elevation");
                            AddMessage(pResult, pRule, "Divider", "Elevation");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        }
                        if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                        {
                            pResult = pModelInfo.Storages.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Elevation");
                            AddMessage(pResult, pRule, "Storage", "Elevation");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) nodeIDList = nodeIDList.Union(pResult).ToList();
                        }
                        pResult = null;
                        break;
                    case "402":
                        if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                        {
                            // Rules 402, 403 and 407 leave table and field empty, so their
                            // messages carry blank Table and Field values; only 403 and 407 add to
                            // the link selection.
                            pResult = pModelInfo.Weirs.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Height");                            
                        }
                        break;
                    case "403":
                        if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                        {
                            pResult = pModelInfo.Weirs.Where(p => p.Active).ToList().GetMissingValueList("AssetId", "Width");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        }
                        break;
                    case "407":
                        // The outer test counts RECT_CLOSED conduits whether active or not. The
                        // inner query then checks only active RECT_CLOSED conduits for a missing
                        // Width.
                        if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count(p=>p.ShapeType== XsectType.RECT_CLOSED)>0)
                        {
                            pResult = pModelInfo.Conduits.Where(p => p.Active).Where(p=>p.ShapeType== XsectType.RECT_CLOSED).ToList().GetMissingValueList("AssetId", "Width");
                            if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        }
                        break;
                    case "408":
                        // Rule 408 flags conduits deeper than a junction at either end, with the
                        // message field set to AssetId.
                        pResult = GetInvalidMaxDepthConduits(pModelInfo, arHashSets);
                        table = "Conduit";
                        field = "AssetId";
                        if (m_bAddToSelection && pResult != null && pResult.Count > 0) linkIDList = linkIDList.Union(pResult).ToList();
                        break;
                    case "409":
                        pResult = GetInvalidPatternJunctions(pModelInfo, arHashSets);
                        table = "Junction";
                        field = "Inflow";
                        break;
                }
                // Shared posting for every rule that returned IDs. Rules that posted their own
                // messages reach this with pResult null and skip it.
                if (pResult == null || pResult.Count < 1) continue;
                foreach (string sID in pResult)
                {
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Code + ": " + pRule.Message, table, field, category);
                }
            }
            // As in the water path, one selection call per list after all rules, with true meaning
            // nodes and false meaning links.
            if (nodeIDList != null && nodeIDList.Count > 0) AssetModule.AddAssetListSelection(true, nodeIDList, true);
            if (linkIDList != null && linkIDList.Count > 0) AssetModule.AddAssetListSelection(false, linkIDList, true);
        }
        /// <summary>
        /// Flags active conduits that have an entry in the invert table and whose invert is below
        /// the Elevation of the junction at the from end, and if not there, at the to end. Only
        /// junctions are looked up, so an end at an outfall, divider or storage gets no test. Each
        /// lookup scans the junction list, so the cost grows with conduits times junctions.
        /// </summary>
        private List<string> GetNegativeOffsetLink(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> linkList = new List<string>();
            Dictionary<string, (double, double)> invHashtable = pModelInfo.GetLinkInverts();
            if (invHashtable == null) return null;
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!invHashtable.ContainsKey(sID))
                    continue;
                if (!string.IsNullOrEmpty(item.FromNodeId))
                {
                    Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == item.FromNodeId);
                    if (pJunction != null)
                    {
                        if (invHashtable[sID].Item1 < pJunction.Elevation)
                        {
                            linkList.Add(sID);
                            continue;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(item.ToNodeId))
                {
                    Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == item.ToNodeId);
                    if (pJunction != null)
                    {
                        if (invHashtable[sID].Item1 < pJunction.Elevation)
                        {
                            linkList.Add(sID);
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                }
                else
                {
                    continue;
                }
            }
            return linkList;
        }
        /// <summary>
        /// Flags active conduits whose two invert values differ by less than 0.001. Example:
        /// 10.0005 and 10.0 differ by 0.0005 and are flagged; 10.002 and 10.0 differ by 0.002 and
        /// pass.
        /// </summary>
        private List<string> GetMinInvertDropConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> linkList = new List<string>();
            Dictionary<string, (double, double)> invHashtable = pModelInfo.GetLinkInverts();
            if (invHashtable == null) return null;
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!invHashtable.ContainsKey(sID))
                    continue;
                if (Math.Abs(invHashtable[sID].Item2-invHashtable[sID].Item1)<0.001)
                {
                    linkList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return linkList;
        }
        /// <summary>
        /// Flags links whose slope magnitude is below the model's general MinSlope option. Without
        /// that option the limit stays 0, and since no absolute value is below 0, nothing is
        /// flagged. Example: MinSlope 0.001 and slope -0.0005 gives 0.0005 &lt; 0.001, so it is
        /// flagged.
        /// </summary>
        private List<string> GetMinSlopeConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            double rMinSlope = 0;
            if (pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionGeneral != null)
            {
                rMinSlope= pModelInfo.OptionSimulation.OptionGeneral.MinSlope;
            }
            List<string> linkList = new List<string>();
            Dictionary<string, double> pDict = pModelInfo.GetLinkSlopes(true);
            if (pDict == null) return null;
            foreach (KeyValuePair<string,double> item in pDict)
            {
                string sID = item.Key;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (Math.Abs(item.Value) < rMinSlope)
                {
                    linkList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return linkList;
        }
        /// <summary>
        /// Checks active orifices and weirs whose first invert value plus Height is below the
        /// second invert value, and outlets whose first invert is below the second. Each hit is
        /// posted directly with the rule text. Example: 100.0 + 1.5 = 101.5 against 102.0 is
        /// flagged, while a Height of 2.5 reaches 102.5 and passes. The returned list is not used
        /// by the caller.
        /// </summary>
        private List<string> FindMinCrestElvRegulators(ValidateRule pRule, SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            List<string> pList = new List<string>();
            Dictionary<string, (double, double)> invHashtable = pModelInfo.GetLinkInverts();
            if (invHashtable == null) return null;
            if (pModelInfo.Orifices != null)
            {
                foreach (Orifice item in pModelInfo.Orifices)
                {
                    if (!item.Active) continue;
                    string sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!invHashtable.ContainsKey(sID)) continue;
                    if (invHashtable[sID].Item1 + item.Height >= invHashtable[sID].Item2) continue;
                    pList.Add(sID);
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Orifice", "Height", "Asset");
                }
            }
            if (pModelInfo.Weirs != null)
            {
                foreach (Weir item in pModelInfo.Weirs)
                {
                    if (!item.Active) continue;
                    string sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!invHashtable.ContainsKey(sID)) continue;
                    if (invHashtable[sID].Item1 + item.Height >= invHashtable[sID].Item2) continue;
                    pList.Add(sID);
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Weir", "Height", "Asset");
                }
            }
            if (pModelInfo.Outlets != null)
            {
                foreach (Outlet item in pModelInfo.Outlets)
                {
                    if (!item.Active) continue;
                    string sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!invHashtable.ContainsKey(sID)) continue;
                    if (invHashtable[sID].Item1 >= invHashtable[sID].Item2) continue;
                    pList.Add(sID);
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Outlet", "", "Asset");
                }
            }
            return pList;
        }
        /// <summary>
        /// Flags active pumps with no from node, or whose from node is not in the Storage ID set. A
        /// missing Storage set flags every pump that has a from node. Example: a pump starting at
        /// storage S1 passes, and one starting at junction J2 is flagged.
        /// </summary>
        private List<string> GetInvalidConnectedPumps(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return null;
            List<string> linkList = new List<string>();
            foreach (Pump item in pModelInfo.Pumps)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if(string.IsNullOrEmpty(item.FromNodeId))
                {
                    linkList.Add(sID);
                    continue;
                }
                if (pAssetSet[(int)SewerAssetType.Storage] == null || pAssetSet[(int)SewerAssetType.Storage].Contains(item.FromNodeId)==false)
                {
                    linkList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return linkList;
        }      
        /// <summary>
        /// For each active junction touched by at least two active conduits, it adds up the
        /// DepthMax of the conduits leaving the junction and of those arriving, and flags the
        /// junction when more depth arrives than leaves. Example: arriving 0.3 + 0.45 = 0.75
        /// against one leaving 0.6 is flagged. A conduit with both ends at the same junction counts
        /// as leaving.
        /// </summary>
        private List<string> GetInvalidConnectionSizeJunctions(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Junction item in pModelInfo.Junctions)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                List<Conduit> pLinks = pModelInfo.Conduits.Where(x => x.Active && (x.FromNodeId==sID || x.ToNodeId==sID)).ToList();
                if (pLinks.Count < 2) continue;
                double rFromSize = 0;
                double rToSize = 0;
                foreach (Conduit conduit in pLinks)
                {
                    if (conduit.FromNodeId == sID)
                        rFromSize += conduit.DepthMax;
                    else
                        rToSize += conduit.DepthMax;
                }
                if (rToSize > rFromSize)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Unlike most checkers, it does not filter junctions or conduits by Active. Leaving
        /// conduits supply their first invert value and arriving ones their second. Each assignment
        /// overwrites the previous one, so the last conduit in list order wins on each side, and a
        /// side with no conduit stays 0. Example: leaving 10.2 and arriving 10.0 is flagged because
        /// 10.2 &gt; 10.0.
        /// </summary>
        private List<string> GetInvalidInvertJunctions(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> pList = new List<string>();
            Dictionary<string, (double, double)> invHashtable = pModelInfo.GetLinkInverts(true);
            if (invHashtable == null) return null;
            foreach (Junction item in pModelInfo.Junctions)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                List<Conduit> pLinks = pModelInfo.Conduits.Where(x => x.FromNodeId == sID || x.ToNodeId == sID).ToList();
                if (pLinks.Count < 2) continue;
                double rFromInvert = 0;
                double rToInvert = 0;
                foreach (Conduit conduit in pLinks)
                {
                    string sConID = conduit.AssetId;
                    if (!invHashtable.ContainsKey(sConID)) continue;
                    if (conduit.FromNodeId == sID)
                        rFromInvert = invHashtable[sConID].Item1;
                    else
                        rToInvert = invHashtable[sConID].Item2;
                }
                if (rFromInvert > rToInvert)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Returns the outlet of each active subcatchment when that outlet is a junction in the
        /// dictionary with an RDII inflow. An outlet shared by several subcatchments appears once
        /// per subcatchment, so it can be posted more than once.
        /// </summary>
        private List<string> GetRDIIOutletJunctions(SWMMModelInfo pModelInfo, Dictionary<string, Junction> pJunctionDict)
        {
            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return null;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Subcatchment item in pModelInfo.Subcatchments)
            {
                if (!item.Active)
                    continue;
                string sOutlet = item.Outlet;
                if (string.IsNullOrEmpty(sOutlet))
                    continue;
                if (pJunctionDict.ContainsKey(sOutlet)==false)
                    continue;
                Junction pJunction = pJunctionDict[sOutlet];
                if (pJunction ==null || pJunction.Inflows==null)
                    continue;
                if(pJunction.Inflows.RDII== null) 
                    continue;

                pList.Add(sOutlet);
            }
            return pList;
        }       
        /// <summary>
        /// Returns a subcatchment's outlet name when that name is both a subcatchment ID and an ID
        /// in any node set from Junction to Storage, in enum order. The break stops after the first
        /// matching set, so each subcatchment adds the name at most once.
        /// </summary>
        private List<string> GetAmbiguousOutlets(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return null;
            if (pAssetSet[(int)SewerAssetType.Subcatchment] == null) return null;
            List<string> pList = new List<string>();
            foreach (Subcatchment item in pModelInfo.Subcatchments)
            {
                if (!item.Active)
                    continue;
                string sOutlet = item.Outlet;
                if (string.IsNullOrEmpty(sOutlet))
                    continue;
                if (pAssetSet[(int)SewerAssetType.Subcatchment].Contains(sOutlet) == false)
                    continue;

                for(int i= (int)SewerAssetType.Junction; i<=(int)SewerAssetType.Storage;i++)
                {
                    if (pAssetSet[i] == null) continue;
                    if (pAssetSet[i].Contains(sOutlet))
                    {
                        pList.Add(sOutlet);
                        break;  
                    }
                }
            }
            return pList;
        }
        /// <summary>
        /// Flags aquifers whose FC is greater than Por. Aquifers have no Active filter here.
        /// </summary>
        private List<string> GetInvalidAquifers(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Aquifers == null || pModelInfo.Aquifers.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Aquifer item in pModelInfo.Aquifers)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.FC > item.Por)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// For each active subcatchment with groundwater, it looks up the named aquifer and flags
        /// the subcatchment when the aquifer's Egw is above the groundwater Esurf. An aquifer name
        /// that matches no aquifer is skipped.
        /// </summary>
        private List<string> GetInvalidGroundEleSubcatchments(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return null;
            if (pModelInfo.Aquifers == null || pModelInfo.Aquifers.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Subcatchment item in pModelInfo.Subcatchments)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Groundwater == null)
                    continue;
                string sAquifer = item.Groundwater.Aquifer;
                if (string.IsNullOrEmpty(sAquifer)) continue;
                Aquifer pAquifer = pModelInfo.Aquifers.FirstOrDefault(p => p.AssetId == sAquifer);
                if (pAquifer == null) continue;
                if (pAquifer.Egw > item.Groundwater.Esurf)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }

            }
            return pList;
        }
        /// <summary>
        /// Flags active conduits whose two invert values differ by more than the conduit Length.
        /// Example: inverts 105 and 100 with Length 4 gives 5 &gt; 4, so it is flagged.
        /// </summary>
        private List<string> GetInvalidElvDropConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            Dictionary<string, (double, double)> invHashtable = pModelInfo.GetLinkInverts();
            if (invHashtable == null) return null;
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!invHashtable.ContainsKey(sID))
                    continue;
                if (Math.Abs(invHashtable[sID].Item1 - invHashtable[sID].Item2) > item.Length)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Conduits without an XSection are skipped here; rule 117 reports those. Any cross-section
        /// with Barrels at or below zero is flagged.
        /// </summary>
        private List<string> GetInvalidBarrelConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.XSection == null)
                    continue;
                if (item.XSection.Barrels <= 0)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Uses the same slope table as the minimum-slope check and flags any negative slope. A
        /// slope of exactly zero passes.
        /// </summary>
        private List<string> GetAdverseSlopeConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> linkList = new List<string>();
            Dictionary<string, double> pDict = pModelInfo.GetLinkSlopes(true);
            if (pDict == null) return null;
            foreach (KeyValuePair<string, double> item in pDict)
            {
                string sID = item.Key;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Value < 0)
                {
                    linkList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return linkList;
        }        
        /// <summary>
        /// Only active conduits with a null XSection are reported; an existing XSection is not
        /// inspected here.
        /// </summary>
        private List<string> GetNoneXsectionConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.XSection == null) pList.Add(sID);
            }
            return pList;
        }
        /// <summary>
        /// Flags active conduits whose XSection G1 is zero or negative. Null cross-sections are
        /// left to rule 117.
        /// </summary>
        private List<string> GetInvalidXsectionConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.XSection == null)
                    continue;
                if (item.XSection.G1<= 0)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Flags active pumps whose Startup is not above Shutoff. Equal values count as invalid:
        /// Startup 2.0 with Shutoff 2.0 is flagged.
        /// </summary>
        private List<string> GetInvalidStartHeadPumps(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Pump item in pModelInfo.Pumps)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Startup <= item.Shutoff)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }       
        /// <summary>
        /// Groups active conduits by from node. Skip(1) yields that node ID once for each conduit
        /// after the first, so only nodes with two or more outgoing conduits produce anything. The
        /// join with active junctions keeps only junction IDs. Example: C1 and C2 leave J1 and C3
        /// leaves J2, so the result is J1.
        /// </summary>
        private List<string> GetMultipleOutletJunctions(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = pModelInfo.Conduits.Where(p=>p.Active).GroupBy(conduit => conduit.FromNodeId)
                .SelectMany(group => group.Skip(1).Select(conduit => conduit.FromNodeId)).Distinct()
                .Join(pModelInfo.Junctions.Where(p=>p.Active), id => id, junction => junction.AssetId, (id, junction) => junction.AssetId)
                .Distinct().ToList();
            return pList;
        }
        /// <summary>
        /// Flags active dividers that do not have exactly two active conduits leaving them. One or
        /// three outgoing conduits are both flagged.
        /// </summary>
        private List<string> GetInvalidConnectedDividers(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Dividers == null || pModelInfo.Dividers.Count < 1) return null;
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = pModelInfo.Dividers.Where(p => p.Active).Where(junction => pModelInfo.Conduits.Count(conduit=>conduit.Active && conduit.FromNodeId==junction.AssetId)!=2)
                .Select(junction=>junction.AssetId).ToList();            
            return pList;
        }       
        /// <summary>
        /// Posts a message for every active junction, divider or storage whose DepthInit is above
        /// DepthMax. The "?? Enumerable.Empty" fallback turns a null collection into an empty loop.
        /// </summary>
        private void FindInvalidInitDepthNodes(ValidateRule pRule, SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            foreach (Junction item in pModelInfo.Junctions ?? Enumerable.Empty<Junction>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.DepthInit > item.DepthMax)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Junction", "DepthInit", "Asset");
                    continue;
                }
            }
            foreach (Divider item in pModelInfo.Dividers ?? Enumerable.Empty<Divider>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.DepthInit > item.DepthMax)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Divider", "DepthInit", "Asset");
                    continue;
                }
            }
            foreach (Storage item in pModelInfo.Storages ?? Enumerable.Empty<Storage>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.DepthInit > item.DepthMax)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Storage", "DepthInit", "Asset");
                    continue;
                }
            }
        }
        /// <summary>
        /// Posts a message for each active orifice, weir or outlet whose from node is not a storage
        /// AssetId. Each item scans the storage list. With no storage list at all, every item that
        /// has a from node is flagged.
        /// </summary>
        private void FindInvalidRegulars(ValidateRule pRule, SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            foreach (Orifice item in pModelInfo.Orifices ?? Enumerable.Empty<Orifice>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sFromID= item.FromNodeId;
                if (string.IsNullOrEmpty(sFromID))
                    continue;
                if(pModelInfo.Storages==null || pModelInfo.Storages.Any(p=>p.AssetId==sFromID)==false)
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Orifice", "FromNodeId", "Asset");
            }
            foreach (Weir item in pModelInfo.Weirs ?? Enumerable.Empty<Weir>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sFromID = item.FromNodeId;
                if (string.IsNullOrEmpty(sFromID))
                    continue;
                if (pModelInfo.Storages == null || pModelInfo.Storages.Any(p => p.AssetId == sFromID) == false)
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Weir", "FromNodeId", "Asset");
            }
            foreach (Outlet item in pModelInfo.Outlets ?? Enumerable.Empty<Outlet>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sFromID = item.FromNodeId;
                if (string.IsNullOrEmpty(sFromID))
                    continue;
                if (pModelInfo.Storages == null || pModelInfo.Storages.Any(p => p.AssetId == sFromID) == false)
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Outlet", "FromNodeId", "Asset");
            }
        }        
        /// <summary>
        /// Flags an active outfall when any active conduit leaves it, or when more than one active
        /// conduit arrives at it. Example: one conduit ending at O1 passes, and two conduits ending
        /// at O1 flag it.
        /// </summary>
        private List<string> GetInvalidConnectedOutfalls(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count < 1) return null;
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Outfall item in pModelInfo.Outfalls)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (pModelInfo.Conduits.Any(p=>p.Active && p.FromNodeId==sID))
                {
                    pList.Add(sID);
                    continue;
                }
                else if(pModelInfo.Conduits.Count(p => p.Active && p.ToNodeId == sID)>1)
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Posts a message for every active node of the four node types whose RDII SewerArea is
        /// negative. Nodes without inflows or RDII data are skipped.
        /// </summary>
        private void FindInvalidRDIIAreaNodes(ValidateRule pRule,SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            foreach (Junction item in pModelInfo.Junctions ?? Enumerable.Empty<Junction>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Inflows == null)
                    continue;
                if (item.Inflows.RDII == null)
                    continue;
                if (item.Inflows.RDII.SewerArea < 0)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Junction", "RDII", "Asset");
                    continue;
                }
            }
            foreach(Outfall item in pModelInfo.Outfalls ?? Enumerable.Empty<Outfall>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Inflows == null)
                    continue;
                if (item.Inflows.RDII == null)
                    continue;
                if (item.Inflows.RDII.SewerArea < 0)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Outfall", "RDII", "Asset");
                    continue;
                }
            }
            foreach (Divider item in pModelInfo.Dividers ?? Enumerable.Empty<Divider>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Inflows == null)
                    continue;
                if (item.Inflows.RDII == null)
                    continue;
                if (item.Inflows.RDII.SewerArea < 0)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Divider", "RDII", "Asset");
                    continue;
                }
            }
            foreach (Storage item in pModelInfo.Storages ?? Enumerable.Empty<Storage>())
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Inflows == null)
                    continue;
                if (item.Inflows.RDII == null)
                    continue;
                if (item.Inflows.RDII.SewerArea < 0)
                {
                    AddMessage(sID, pRule.MessageType.ToString(), pRule.Message, "Storage", "RDII", "Asset");
                    continue;
                }
            }
        }
        /// <summary>
        /// Needs at least two gages to compare. A gage that uses a named station (not empty, not
        /// "*") with the RAINDATASTATION data source is flagged when any other gage has the same
        /// Station, whatever that other gage's source. Each gage is compared with the whole list.
        /// </summary>
        private List<string> GetAmbiguousStationIDRaingages(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Raingages == null || pModelInfo.Raingages.Count < 2) return null;
            List<string> pList = new List<string>();
            foreach (Raingage item in pModelInfo.Raingages)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (string.IsNullOrEmpty(item.Station) || item.Station == "*") continue;
                if (item.Datasource != RainDatasource.RAINDATASTATION) continue;
                if (pModelInfo.Raingages.Any(p => p.AssetId != sID && p.Station == item.Station) == true)
                {
                    pList.Add(sID);
                }
            }
            return pList;
        }
        /// <summary>
        /// Flags active subcatchments whose total LID area (Area times Number, summed) is larger
        /// than the subcatchment Area times 43560 for US units, or times 10000 otherwise. Example
        /// with the other units: Area 0.5 gives 5000; LIDs 2×1500 + 1×2500 = 5500 &gt; 5000, so it
        /// is flagged.
        /// </summary>
        private List<string> GetInvalidLIDAreaSubcatchments(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return null;
            double rFtToMeter = 43560;
            if (ModelWrapper.IsUSUnit() == false)
            {
                rFtToMeter = 10000;
            }
            List<string> pList = new List<string>();
            foreach (Subcatchment item in pModelInfo.Subcatchments)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.LIDUsage==null || item.LIDUsage.LIDs==null || item.LIDUsage.LIDs.Count<1)
                    continue;                
                if (item.LIDUsage.LIDs.Sum(p => p.Area * p.Number) > item.Area * rFtToMeter)
                {
                    pList.Add(sID);
                }
            }
            return pList;
        }
        /// <summary>
        /// Compares the LID area that treats impervious runoff (each LID's Area × Number ×
        /// FromImp/100) with the subcatchment's impervious share, factor × Area × Imperv/100.
        /// Example with the other units: Area 1 and Imperv 40 give 4000; one LID with Area 500,
        /// Number 10 and FromImp 100 gives 5000, so it is flagged.
        /// </summary>
        private List<string> GetInvalidLIDTreatedAreaSubcatchments(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return null;
            double rFtToMeter = 43560;
            if (ModelWrapper.IsUSUnit() == false)
            {
                rFtToMeter = 10000;
            }
            List<string> pList = new List<string>();
            foreach (Subcatchment item in pModelInfo.Subcatchments)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.LIDUsage == null || item.LIDUsage.LIDs == null || item.LIDUsage.LIDs.Count < 1)
                    continue;
                if (item.LIDUsage.LIDs.Sum(p => p.Area * p.Number*(p.FromImp/100)) > rFtToMeter * item.Area * item.Imperv / 100)
                {
                    pList.Add(sID);
                    
                }
            }
            return pList;
        }
        /// <summary>
        /// Transects with no station rows, or fewer than two, are flagged. Transects have no Active
        /// filter in these checks.
        /// </summary>
        private List<string> GetTooFewStationTransects(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Transects == null || pModelInfo.Transects.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Transect item in pModelInfo.Transects)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;

                if (item.Values == null || item.Values.Length < 2)
                {
                    pList.Add(sID);
                    continue;
                }                    
            }
            return pList;
        }
        private List<string> GetTooManyStationTransects(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Transects == null || pModelInfo.Transects.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Transect item in pModelInfo.Transects)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Values == null)
                    continue;
                // Flags transects with more than 1500 station rows.
                if (item.Values.Length > 1500)
                {
                    pList.Add(sID);
                    continue;
                }
            }
            return pList;
        }
        private List<string> GetMissingNTransects(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Transects == null || pModelInfo.Transects.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Transect item in pModelInfo.Transects)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;

                // Flagged when any of the left, right or channel roughness values is zero or
                // negative.
                if(item.Nleft <= 0 || item.Nright <= 0 || item.Nchannel <= 0)
                {
                    pList.Add(sID);
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Both bank positions must appear exactly as a first-column value in some station row; the
        /// match uses plain ==. Example: stations 0, 5, 10, 15 with Xleft 5 and Xright 12 are
        /// flagged because 12 is missing, and 5.0001 would not match 5.
        /// </summary>
        private List<string> GetInvalidBankStationTransects(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Transects == null || pModelInfo.Transects.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Transect item in pModelInfo.Transects)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Values == null)
                    continue;
                int nCount = item.Values.Length;
                if (nCount < 1)
                {
                    continue;
                }
                bool bLeft = false;
                bool bRight = false;
                for (int i=0;i< nCount;i++)
                {
                    if (item.Values[i][0] == item.Xleft)
                    {
                        bLeft = true;
                    }
                    if (item.Values[i][0] == item.Xright)
                    {
                        bRight = true;
                    }
                }
                if (bLeft == false || bRight == false) 
                    pList.Add(sID);
            }
            return pList;
        }
        /// <summary>
        /// Flags a transect whose second-column values are all equal to the first row's, so a
        /// transect with a single row is always flagged. Example: values 3, 3, 3 are flagged; 3, 2,
        /// 3 pass.
        /// </summary>
        private List<string> GetNoDepthTransects(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Transects == null || pModelInfo.Transects.Count < 1) return null;
            List<string> pList = new List<string>();
            foreach (Transect item in pModelInfo.Transects)
            {
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Values == null)
                    continue;
                int nCount = item.Values.Length;
                if (nCount < 1)
                {
                    continue;
                }
                else if(item.Values.All(row=>row[1]== item.Values[0][1]))
                {
                    pList.Add(sID);
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Records the DepthMax of each active junction, then flags active conduits whose DepthMax
        /// is larger than that of the junction at the from end, or failing that, the to end. Ends
        /// that are not junctions are not compared. Example: conduit 1.2 against a from-junction at
        /// 1.0 is flagged.
        /// </summary>
        private List<string> GetInvalidMaxDepthConduits(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            List<string> pList = new List<string>();
            Dictionary<string, double> pDict = new Dictionary<string, double>();
            foreach (Junction item in pModelInfo.Junctions)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                pDict[sID] = item.DepthMax;
            }
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.FromNodeId != null && pDict.ContainsKey(item.FromNodeId))
                {
                    if(item.DepthMax > pDict[item.FromNodeId])
                    {
                        pList.Add(sID);
                        continue;
                    }
                }
                if (item.ToNodeId != null && pDict.ContainsKey(item.ToNodeId))
                {
                    if (item.DepthMax > pDict[item.ToNodeId])
                    {
                        pList.Add(sID);
                        continue;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
                
            }
            return pList;
        }
        /// <summary>
        /// Flags active junctions where any inflow entry has an empty Pat value. Junctions with no
        /// inflow entries are skipped.
        /// </summary>
        private List<string> GetInvalidPatternJunctions(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            
            List<string> pList = new List<string>();
            foreach (Junction item in pModelInfo.Junctions)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (item.Inflows == null)
                    continue;
                if (item.Inflows.Inflows == null || item.Inflows.Inflows.Count<1)
                    continue;
                if (item.Inflows.Inflows.Any(p=>string.IsNullOrEmpty(p.Pat)) )
                {
                    pList.Add(sID);
                    continue;
                }
                else
                {
                    continue;
                }
            }
            return pList;
        }
        /// <summary>
        /// Sewer version of the end-node check. It uses the same flow, order and cap as the water
        /// version, applied to conduits against the sewer model's node dictionary.
        /// </summary>
        private List<string> GetUndefinedNodeLink(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return null;
            Dictionary<string,Node> pNodeDict = pModelInfo.GetNodeDictionary();
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return null;
            List<string> pList = new List<string>();
            int nCounter = 0;
            foreach (Conduit item in pModelInfo.Conduits)
            {
                if (!item.Active)
                    continue;
                string sID = item.AssetId;
                if (string.IsNullOrEmpty(sID))
                    continue;
                string sNode = item.FromNodeId;
                if (string.IsNullOrWhiteSpace(sNode))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (pNodeDict.ContainsKey(sNode) == false)
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }

                sNode = item.ToNodeId;
                if (string.IsNullOrWhiteSpace(sNode))
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (pNodeDict.ContainsKey(sNode) == false)
                {
                    pList.Add(sID);
                    nCounter++;
                    continue;
                }
                if (nCounter >= Max_Report_Rec) break;
            }
            return pList;
        }
        /// <summary>
        /// Builds the graph from the sewer model with the single flag argument and returns the
        /// names of nodes with no connections. Like the water version, it has no cap.
        /// </summary>
        private List<string> GetUnconnectedNode(SWMMModelInfo pModelInfo, HashSet<string>[] pAssetSet)
        {
            Map pMap = Map.BuildModelMap(pModelInfo, true);
            if (pMap == null) return null;
            if (pMap.Nodes == null || pMap.Nodes.Count < 1) return null;
            return pMap.Nodes.Where(p => p.Connections == null || p.Connections.Count < 1).Select(x => x.Name).ToList();
        }
        /// <summary>
        /// Clears the shared message list through ServiceModule. The rules, their ticks and any
        /// selection are left unchanged.
        /// </summary>
        private void btnClearResults_Click(object sender, EventArgs e)
        {
            ServiceModule.ClearMessage();
        }

        /// <summary>
        /// Opens the options dialog modally on the same AssetRegInfo object that Analyze reads.
        /// Because Analyze re-reads NDAAddToSelection and NDAMaxErrors on every click, changes
        /// saved here apply to the next run.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pReg = AssetService.GetInstance().AssetRegInfo;
            frmNetworkDataAnalysisOptions form = new frmNetworkDataAnalysisOptions();
            if (!form.Init(pReg))
                return;
            form.ShowDialog(this);
        }

        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Form.Validate validates the control that had focus, such as an open grid editor, so
            // a pending edit of a rule's Selected tick can be written back when any toolbar item
            // is clicked.
            this.Validate();
        }
    }
}
