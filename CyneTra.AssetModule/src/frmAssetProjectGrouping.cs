/*
 * Lets the user edit a project's list of grouping rules in a grid, then turns pipe assets that
 * have rehab plans into projects. There are two ways to do this: walk the pipe layer and grow each
 * project from a seed asset's eligible neighbours, or turn each stored risk group into one
 * project. The grid is bound to m_pProjectInfo.Groupings, so Add, Edit and Delete change that list
 * in place and set m_bDirty, which FormClosing checks before asking to save. Create Projects runs
 * DoWorkGroupProject on a progress form's BackgroundWorker. That calls GroupProjects, which picks
 * a path, and both paths end in FinalizeProjectGroupsAsync, which replaces
 * m_pProjectInfo.Projects. Cancellation reaches the grouping code through m_groupingProgress,
 * which is set only while the worker runs.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;

namespace CyneTra.AssetModule
{
    public partial class frmAssetProjectGrouping : Form
    {
        /// <summary>
        /// Project record being edited. Init sets it and every handler reads or changes it, so Init
        /// must run before the form is shown or any button is used.
        /// </summary>
        private ProjectManagementInfo m_pProjectInfo;
        /// <summary>
        /// Set by grouping edits, method or option changes and a finished grouping run. FormClosing
        /// asks to save only when it is true.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Progress record of the running grouping job. It is set at the start of
        /// DoWorkGroupProject and cleared in its finally block, so outside a run
        /// ThrowIfGroupingCancelled sees null and does nothing.
        /// </summary>
        private ProgressStatusInfo m_groupingProgress;

        public frmAssetProjectGrouping()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the form to a project record and fills in a seed grouping list and an empty
        /// project list when they are missing, so later code can use both without null checks. It
        /// then sets the title and the method radio buttons, and always returns true.
        /// </summary>
        public bool Init(ProjectManagementInfo pProjectInfo)
        {
            m_pProjectInfo = pProjectInfo;
            if (m_pProjectInfo.Groupings == null)
                m_pProjectInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();

            if (m_pProjectInfo.Projects == null)
                m_pProjectInfo.Projects = new List<ProjectContainer>();

            // Binding the list object itself means grid edits and the Add and Delete buttons all
            // act on the same list that is later saved with the project.
            grid.DataSource = m_pProjectInfo.Groupings;
            // ForceInitialize builds the columns now so the next two lines can hide columns by
            // position. Which fields columns 0 and 5 show depends on the property order of
            // ProjectGrouping.
            grid.ForceInitialize();
            gridView.Columns[0].Visible = false;
            gridView.Columns[5].Visible = false;
            this.Text = string.IsNullOrEmpty(m_pProjectInfo?.Name) ? "Project Grouping" : $"Project Grouping - {m_pProjectInfo.Name}";
            // Any method other than RiskGroup selects the Grouping Rules button. Setting Checked
            // raises the CheckedChanged handlers, which write GroupingMethod and set m_bDirty.
            optGroupingRules.Checked = m_pProjectInfo.GroupingMethod != ProjectGroupingMethod.RiskGroup;
            optRiskGroup.Checked = m_pProjectInfo.GroupingMethod == ProjectGroupingMethod.RiskGroup;
            UpdateGroupingMethodUI();
            // Cleared after the radio-button setters above, because their handlers set m_bDirty;
            // without this a freshly opened form would always ask to save on close.
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// Builds a default grouping whose name and priority come from the next count and adds it
        /// to the list only when the criteria dialog reports m_bOK. For example, with 3 groupings
        /// the new item is GROUP4 with priority 4.
        /// </summary>
        private async void btnAdd_Click(object sender, EventArgs e)
        {
            if(m_pProjectInfo.Groupings == null)
                m_pProjectInfo.Groupings = new List<ProjectGrouping>();

            // The count is taken from the current list size, so after a delete a new item can
            // repeat the name or priority of an existing one.
            int nCount = m_pProjectInfo.Groupings.Count + 1;
            frmAssetProjectCriteria frm = new frmAssetProjectCriteria();
            ProjectGrouping pItem = new ProjectGrouping
            {
                UID = Guid.NewGuid(),
                Name = "GROUP" + nCount.ToString(),
                GroupingType = ProjectGroupingType.Same,
                Priority = nCount,
            };

            // The dialog works on pItem directly, so whatever it edits is already on the object
            // when it is added.
            if (await frm.InitAsync(false, true, pItem))
            {
                frm.ShowDialog(this);

                if (frm.m_bOK)
                {
                    m_pProjectInfo.Groupings.Add(pItem);
                    gridView.RefreshData();
                }
            }

            // Set whether or not the dialog was confirmed.
            m_bDirty = true;
        }

        /// <summary>
        /// The criteria dialog edits the focused ProjectGrouping in place; the grid is only
        /// refreshed when the dialog reports m_bOK.
        /// </summary>
        private async void btnEdit_Click(object sender, EventArgs e)
        {
            if (gridView.GetFocusedRow() == null) return;

            ProjectGrouping pItem = gridView.GetFocusedRow() as ProjectGrouping;
            if (pItem != null)
            {
                frmAssetProjectCriteria frm = new frmAssetProjectCriteria();
                if (await frm.InitAsync(false, false, pItem))
                {
                    frm.ShowDialog(this);

                    if (frm.m_bOK)
                    {
                        gridView.RefreshData();
                    }
                }
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused grouping from the bound list right away, with no prompt; the change
        /// reaches the database only through the save offered on close.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView.GetFocusedRow() == null) return;

            ProjectGrouping pItem = gridView.GetFocusedRow() as ProjectGrouping;
            if (pItem != null)
            {
                m_pProjectInfo.Groupings.Remove(pItem);
                gridView.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// On OK the options dialog's changes to m_pProjectInfo are written to the database at
        /// once, not left for the prompt on close. The grid and button enabled state is then
        /// re-applied from GroupingMethod.
        /// </summary>
        private void btnOption_Click(object sender, EventArgs e)
        {
            frmAssetProjectOptions frm = new frmAssetProjectOptions();
            if (frm.Init(m_pProjectInfo))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    AssetService.GetInstance().SaveProjectManagementInfoToDB(m_pProjectInfo);
                    UpdateGroupingMethodUI();
                }
            }

            m_bDirty = true;
        }

        /// <summary>
        /// The grouping grid and its Add, Edit and Delete buttons are usable only when
        /// GroupingMethod is GroupingRules, or when no project is loaded. Under RiskGroup they are
        /// greyed out, because GroupProjectsByRiskGroup never reads the grouping list.
        /// </summary>
        private void UpdateGroupingMethodUI()
        {
            bool bEnabled = m_pProjectInfo == null || m_pProjectInfo.GroupingMethod == ProjectGroupingMethod.GroupingRules;
            grid.Enabled = bEnabled;
            gridView.OptionsBehavior.Editable = bEnabled;
            btnAdd.Enabled = bEnabled;
            btnEdit.Enabled = bEnabled;
            btnDelete.Enabled = bEnabled;
        }

        /// <summary>
        /// Acts only when this button becomes checked. The matching event on the button being
        /// unchecked returns early, so each switch writes GroupingMethod once.
        /// </summary>
        private void optGroupingRules_CheckedChanged(object sender, EventArgs e)
        {
            if (m_pProjectInfo == null || !optGroupingRules.Checked) return;
            m_pProjectInfo.GroupingMethod = ProjectGroupingMethod.GroupingRules;
            UpdateGroupingMethodUI();
            m_bDirty = true;
        }

        /// <summary>
        /// Mirror of the Grouping Rules handler: it acts only on becoming checked, and it disables
        /// grouping editing through UpdateGroupingMethodUI.
        /// </summary>
        private void optRiskGroup_CheckedChanged(object sender, EventArgs e)
        {
            if (m_pProjectInfo == null || !optRiskGroup.Checked) return;
            m_pProjectInfo.GroupingMethod = ProjectGroupingMethod.RiskGroup;
            UpdateGroupingMethodUI();
            m_bDirty = true;
        }

        /// <summary>
        /// A stop request can arrive either through the BackgroundWorker's CancellationPending or
        /// through the Canceled flag on the progress record, so both are checked. The exception is
        /// caught in DoWorkGroupProject. The grouping methods rethrow it past their general catch
        /// blocks so that a cancel is not shown as an error message.
        /// </summary>
        private void ThrowIfGroupingCancelled()
        {
            if (m_groupingProgress?.Worker?.CancellationPending == true ||
                m_groupingProgress?.Canceled == true)
                throw new OperationCanceledException("Project grouping was stopped.");
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It stores the worker and the event args on the
        /// status record so the grouping code can report progress and set Cancel. It then blocks
        /// until the asynchronous GroupProjects finishes.
        /// </summary>
        private void DoWorkGroupProject(Object sender, DoWorkEventArgs e)
        {
            ProgressStatusInfo pStatusInfo = (ProgressStatusInfo)e.Argument;
            pStatusInfo.Worker = (BackgroundWorker)sender;
            pStatusInfo.WorkEventArgs = e;
            pStatusInfo.Message = "Grouping projects ...";
            m_groupingProgress = pStatusInfo;

            try
            {
                ThrowIfGroupingCancelled();
                // GetAwaiter().GetResult() holds the worker thread until every awaited step of
                // grouping is done, so e.Result is set only after the work ends.
                bool bSuccess = GroupProjects(pStatusInfo).GetAwaiter().GetResult();
                ThrowIfGroupingCancelled();
                // The result is the number of projects now on the record, or 0 when grouping
                // failed. BackgroundWorker_CreateProjectsCompleted reads it.
                e.Result = bSuccess ? m_pProjectInfo?.Projects?.Count ?? 0 : 0;
            }
            catch (OperationCanceledException)
            {
                // Setting e.Cancel makes RunWorkerCompleted report Cancelled, so no summary
                // message is shown.
                pStatusInfo.Canceled = true;
                e.Cancel = true;
            }
            finally
            {
                // Clears the shared progress record and the global ModelService progress that
                // btnProject_Click set. This happens on success, failure and cancel alike.
                m_groupingProgress = null;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
            }
        }

        /// <summary>
        /// Rule-based grouping. It checks, in turn, the asset register, the pipe layer, the asset
        /// ID field, the grouping list, the rehab plans and the risk results, and returns false on
        /// the first one missing. Eligible assets are then read from the layer, and each one either
        /// joins the first existing project that lists it as eligible and still has room, or starts
        /// a new project. The list is finalized at the end.
        /// </summary>
        private async Task<bool> GroupProjects(ProgressStatusInfo pStatusInfo = null)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;

            // The risk-group path needs no layer or field lookup, so it branches off before those
            // checks.
            if (m_pProjectInfo.GroupingMethod == ProjectGroupingMethod.RiskGroup)
                return await GroupProjectsByRiskGroup(pAssetReginfo, pStatusInfo);

            FeatureLayer assetlayer = AssetModule.GetPipeLayer();
            if (assetlayer == null)
            {
                MessageBox.Show("Could not open asset data.");
                return false;
            }

            string sAssetIDField = pAssetReginfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sAssetIDField))
                return false;

            // Features are read by this index later, so a field missing from the layer stops
            // grouping here.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pAssetReginfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
                return false;

            List<ProjectGrouping> pProjectGroupingInfo = m_pProjectInfo.Groupings;
            if (pProjectGroupingInfo == null || pProjectGroupingInfo.Count < 1)
            {
                ServiceModule.ShowMsg("Project grouping settings are empty.", MessageCategory.Information);
                return false;
            }

            List<RehabPlan> pRehabPlans = AssetService.GetInstance().GetRehabPlans(pAssetReginfo.GetPipeAssetType());
            if (pRehabPlans == null || pRehabPlans.Count < 1)
            {
                ServiceModule.ShowMsg("Rehab plans are empty.", MessageCategory.Information);
                return false;
            }

            // This list is used here only to confirm that risk results exist.
            List<RiskResult> pRiskList = AssetService.GetInstance().GetRiskResults(pAssetReginfo.GetPipeAssetType());
            if (pRiskList == null || pRiskList.Count < 1)
            {
                ServiceModule.ShowMsg("Risk results do not exist.", MessageCategory.Information);
                return false;
            }

            //pDict identifies eligible asset, for each asset, assign a group name, once it matches criteria no need to re-iterate the rest of project groups.
            var pList = pRehabPlans
                .Where(p => p.Action != "No Action" && p.RiskLevel >= m_pProjectInfo.ProjectMaxRiskLeve)
                .OrderByDescending(p => p.RiskLevel)
                .Select(p => new AssetProjectGroupType()
                {
                    AssetID = p.AssetId,
                    RiskLevel = p.RiskLevel,
                    RehabPlan = p
                })
                .ToList();

            // Eligible means any action other than "No Action" with RiskLevel at or above
            // ProjectMaxRiskLeve, sorted highest risk first. The loop below visits assets in layer
            // cursor order, so this sort does not decide which asset seeds a project.
            if (pList.Count < 1)
            {
                MessageBox.Show("Could not find any eligible assets for project grouping.");
                return false;
            }

            // Eligible asset IDs must be unique: a duplicate or null ID makes ToDictionary throw.
            // This line is outside the try block, so such an exception reaches the
            // BackgroundWorker as e.Error.
            Dictionary<string, AssetProjectGroupType> pDict = pList.ToDictionary(asset => asset.AssetID);
            try
            {
                // These three flags record which kinds of rule are present, and they choose which
                // neighbour searches GetEligibleAssetIds runs for each new project.
                bool bCheckConnectivity = pProjectGroupingInfo.Any(p => p.GroupingType == ProjectGroupingType.Connected);
                bool bCheckProximity = pProjectGroupingInfo.Any(p => p.GroupingType == ProjectGroupingType.Proximity);
                bool bCheckAttribute = pProjectGroupingInfo.Any(p => p.GroupingType == ProjectGroupingType.Same);
                List<ProjectContainer> pProjectList = new List<ProjectContainer>();
                int nTotal = 0;

                // Layer, cursor and geometry calls in the ArcGIS Pro SDK must run on the
                // QueuedTask thread, so the whole walk over the layer runs inside it.
                await QueuedTask.Run(async () =>
                {
                    RowCursor rowAsset = null;
                    bool bSelection = false;

                    // With a selection on the pipe layer, only selected features are walked and
                    // searched for neighbours; otherwise the whole layer is used.
                    var assetSelection = assetlayer.GetSelection();
                    if (assetSelection?.GetCount() > 0)
                    {
                        rowAsset = await LayerWrapper.Search(assetSelection, true);
                        bSelection = true;
                        nTotal = (int)assetSelection.GetCount();
                    }
                    else
                    {
                        nTotal = (int)await LayerWrapper.GetCount(assetlayer);
                    }

                    // If the selection search returned no cursor, this falls back to the whole
                    // layer.
                    if (rowAsset == null)
                        rowAsset = await LayerWrapper.Search(assetlayer);

                    // Returns from the lambda only. pProjectList stays empty, so the "No projects"
                    // message below is shown.
                    if (rowAsset == null)
                        return;

                    // Passed to the neighbour searches as an object; each search tests it with "is
                    // Selection" to pick the matching LayerWrapper.Search overload.
                    object pAssetFeatureLayer = bSelection ? (object)assetSelection : assetlayer;

                    // Resolves each Same rule's field to a layer index once and caches it on the
                    // grouping for AttributeMatch. Other rule types, and Same rules without a
                    // field, get -1, and AttributeMatch skips any negative index.
                    foreach (ProjectGrouping pProjectGroupInfo in pProjectGroupingInfo)
                    {
                        if (pProjectGroupInfo.GroupingType == ProjectGroupingType.Same && !string.IsNullOrEmpty(pProjectGroupInfo.Field))
                        {
                            int nFldIndex = await LayerWrapper.FindFieldAsync(assetlayer, pProjectGroupInfo.Field);
                            pProjectGroupInfo.SetFieldIndex(nFldIndex);
                        }
                        else
                            pProjectGroupInfo.SetFieldIndex(-1);
                    }

                    // Guards the percentage division and adds about 1% headroom. For example, 250
                    // features becomes 252 through integer division 250/100 = 2, so the loop stays
                    // below 100% until finalizing reports 100.
                    if (nTotal < 1) nTotal = 1;
                    //add some buffer due to each line may be splited into multiple
                    nTotal += nTotal / 100;

                    if (pStatusInfo != null)
                        pStatusInfo.NumberToCompute = nTotal;

                    int nCounter = 0;
                    while (rowAsset.MoveNext())
                    {
                        // Cancellation is checked before each feature. The CancellationPending
                        // branch below also stops the loop by setting Cancel and returning.
                        ThrowIfGroupingCancelled();
                        if (pStatusInfo != null)
                        {
                            if (pStatusInfo.Worker.CancellationPending)
                            {
                                pStatusInfo.WorkEventArgs.Cancel = true;
                                return;
                            }

                            // For example, feature 126 of 252 gives 50. Progress is reported only
                            // when the value rises, so each percentage is sent at most once.
                            int percentComplete = 100 * nCounter / nTotal;
                            if (percentComplete > pStatusInfo.HighestPercentageReached)
                            {
                                pStatusInfo.HighestPercentageReached = percentComplete;
                                pStatusInfo.Worker.ReportProgress(percentComplete);
                            }
                        }
                        // Counted before the skips below, so progress covers every feature read,
                        // not only eligible ones.
                        nCounter++;

                        Feature pAssetFeature = (Feature)rowAsset.Current;
                        if (pAssetFeature == null)
                            continue;

                        string sAssetId = StringHandling.DBObj2Str(pAssetFeature[nAssetIDField]);
                        if (string.IsNullOrEmpty(sAssetId)) continue;

                        // Only assets still in pDict are handled. Because each one is removed at
                        // the end of the loop, a later feature with the same ID is skipped.
                        if (!pDict.ContainsKey(sAssetId)) continue;

                        AssetProjectGroupType asset = pDict[sAssetId];
                        if (asset == null)
                            continue;

                        // Features with fewer than two vertices are skipped, because tracing needs
                        // distinct first and last points.
                        Polyline pPolyline = (Polyline)pAssetFeature.GetShape();
                        List<MapPoint> pPoints = pPolyline.Points.ToList<MapPoint>();
                        if (pPoints.Count < 2)
                            continue;

                        // Project count before this asset, used to name a new project; for
                        // example, 4 existing projects gives Project5.
                        int nCount = pProjectList.Count;
                        bool bFound = false;
                        if (nCount < 1)
                            bFound = false;
                        else
                        {
                            // The first project with room that lists this asset as eligible takes
                            // it. When ProjectSizingMethod is 0, size is cost against
                            // ProjectMaxBudget; otherwise it is length against ProjectMaxLength.
                            // For example, a project cost of 80,000 plus a plan cost of 30,000
                            // against a budget of 100,000 skips that project.
                            foreach (ProjectContainer grpInfo in pProjectList)
                            {
                                ThrowIfGroupingCancelled();
                                if (m_pProjectInfo.ProjectSizingMethod == 0)
                                {
                                    if (grpInfo.Cost + asset.RehabPlan.Cost > m_pProjectInfo.ProjectMaxBudget)
                                        continue;
                                }
                                else
                                {
                                    if (grpInfo.Length + asset.RehabPlan.Length > m_pProjectInfo.ProjectMaxLength)
                                        continue;
                                }

                                // With no rule flags set no existing project can accept the asset,
                                // so every eligible asset becomes its own project.
                                if (bCheckConnectivity || bCheckProximity || bCheckAttribute)
                                {
                                    // if grouping type is not connectivity nor proximity, then
                                    // grouping must be based on attribute. In this case, the non-match of
                                    // the attribute of either source or target must mot be put into the group.
                                    if (grpInfo.EligiblePipes == null || grpInfo.EligiblePipes.Count == 0)
                                    {
                                        bFound = false;
                                        continue;
                                    }

                                    // A project's eligible list is fixed when it is seeded, so
                                    // membership depends only on the seed asset's neighbours, not
                                    // on pipes added later.
                                    if (grpInfo.EligiblePipes.Contains(sAssetId))
                                    {
                                        grpInfo.CIP.Add(asset.RehabPlan);
                                        grpInfo.Cost += asset.RehabPlan.Cost;
                                        grpInfo.Length += asset.RehabPlan.Length;
                                        bFound = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // No project took the asset, so a new one is seeded with it. Its eligible
                        // pipes are found from this feature using the project's link limit, search
                        // distance and the rule flags.
                        if (!bFound)
                        {
                            ProjectContainer grp = new ProjectContainer
                            {
                                Name = "Project" + (nCount + 1).ToString(),
                                Cost = asset.RehabPlan.Cost,
                                Length = asset.RehabPlan.Length
                            };
                            grp.CIP.Add(asset.RehabPlan);

                            grp.EligiblePipes = await GetEligibleAssetIds(pAssetFeature, pProjectGroupingInfo, sAssetId, pPoints, pAssetFeatureLayer, nAssetIDField, sAssetIDField,
                                        m_pProjectInfo.ProjectMaxTracingLinks, m_pProjectInfo.ProjectMaxSearchDistance, bCheckConnectivity, bCheckProximity, bCheckAttribute);
                            pProjectList.Add(grp);
                        }

                        // Removing the ID marks the asset as handled for the rest of the walk.
                        pDict.Remove(sAssetId);
                    }
                });

                // An empty list here also covers a missing cursor and a layer with no eligible
                // features.
                if (pProjectList == null || pProjectList.Count < 1)
                {
                    ServiceModule.ShowMsg("No projects have been created. Please check project grouping criteria and try again.", MessageCategory.Information);
                    return false;
                }

                ThrowIfGroupingCancelled();
                return await FinalizeProjectGroupsAsync(pProjectList, pStatusInfo);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that DoWorkGroupProject marks the run as cancelled instead of the
                // general catch below showing a message.
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other failure is shown to the user and reported as false, so no projects are
                // stored.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
                return false;
            }
        }

        /// <summary>
        /// Risk-group path. Each stored risk group becomes at most one project, holding copies of
        /// its members' eligible rehab plans overlaid with the group's risk values. No layer
        /// geometry, budget or length limit is used.
        /// </summary>
        private async Task<bool> GroupProjectsByRiskGroup(AssetRegInfo pAssetReginfo, ProgressStatusInfo pStatusInfo = null)
        {
            RiskInfo pRiskInfo = AssetService.GetInstance().GetRiskInfo(pAssetReginfo.GetPipeAssetType());
            if (pRiskInfo == null)
            {
                ServiceModule.ShowMsg("Risk results do not exist.", MessageCategory.Information);
                return false;
            }

            RiskGroupInfo pRiskGroupingInfo = pRiskInfo.RiskGroupingInfo;
            if (pRiskGroupingInfo == null || pRiskGroupingInfo.RiskGroupResults == null || pRiskGroupingInfo.RiskGroupResults.Count < 1)
            {
                ServiceModule.ShowMsg("Risk group data is empty.", MessageCategory.Information);
                return false;
            }

            List<RehabPlan> pRehabPlans = AssetService.GetInstance().GetRehabPlans(pAssetReginfo.GetPipeAssetType());
            if (pRehabPlans == null || pRehabPlans.Count < 1)
            {
                ServiceModule.ShowMsg("Rehab plans are empty.", MessageCategory.Information);
                return false;
            }

            // Keeps plans with an action other than "No Action" and a non-empty asset ID, keyed by
            // that ID; when one asset has several plans, the first in list order wins.
            Dictionary<string, RehabPlan> pEligiblePlans = pRehabPlans
                .Where(p => p.Action != "No Action" && !string.IsNullOrEmpty(p.AssetId))
                .GroupBy(p => p.AssetId)
                .ToDictionary(p => p.Key, p => p.First());

            if (pEligiblePlans.Count < 1)
            {
                MessageBox.Show("Could not find any eligible assets for project grouping.");
                return false;
            }

            try
            {
                List<ProjectContainer> pProjectList = new List<ProjectContainer>();
                // Null groups are dropped, and NumberToCompute is at least 1 so the percentage
                // division below never divides by zero.
                List<RiskGroupResult> pGroups = pRiskGroupingInfo.RiskGroupResults.Where(p => p != null).ToList();
                if (pStatusInfo != null)
                    pStatusInfo.NumberToCompute = Math.Max(1, pGroups.Count);

                int nCounter = 0;
                foreach (RiskGroupResult pGroup in pGroups)
                {
                    ThrowIfGroupingCancelled();
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return false;
                        }
                        // For example, with 4 groups the counter values 0 to 3 report 0, 25, 50
                        // and 75; the final 100 comes from FinalizeProjectGroupsAsync.
                        int percentComplete = 100 * nCounter / Math.Max(1, pGroups.Count);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter++;

                    // The index is the number of projects made so far plus one, so groups that
                    // give no project leave no gap. If group 2 yields nothing, group 3 becomes
                    // Project2.
                    ProjectContainer pProject = CreateProjectFromRiskGroup(pGroup, pEligiblePlans, pProjectList.Count + 1);
                    if (pProject != null)
                    {
                        pProjectList.Add(pProject);
                    }
                }

                if (pProjectList.Count < 1)
                {
                    ServiceModule.ShowMsg("No projects have been created. Please check risk grouping results and rehab plans.", MessageCategory.Information);
                    return false;
                }

                ThrowIfGroupingCancelled();
                return await FinalizeProjectGroupsAsync(pProjectList, pStatusInfo);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
                return false;
            }
        }

        /// <summary>
        /// Builds one project named by index and described by the group name, or returns null when
        /// no member qualifies. A member qualifies when it has an asset ID, a RiskLevel at or above
        /// ProjectMaxRiskLeve, an eligible plan, and has not already been taken in this group.
        /// </summary>
        private ProjectContainer CreateProjectFromRiskGroup(RiskGroupResult pGroup, Dictionary<string, RehabPlan> pEligiblePlans, int nProjectIndex)
        {
            if (pGroup == null || pGroup.RiskResults == null || pGroup.RiskResults.Count < 1)
                return null;

            ProjectContainer pProject = new ProjectContainer
            {
                Name = "Project" + nProjectIndex.ToString(),
                Description = pGroup.Name,
                EligiblePipes = new List<string>()
            };

            HashSet<string> pAssetIds = new HashSet<string>();
            foreach (RiskResult pRisk in pGroup.RiskResults)
            {
                if (pRisk == null || string.IsNullOrEmpty(pRisk.AssetId))
                    continue;

                if (pRisk.RiskLevel < m_pProjectInfo.ProjectMaxRiskLeve)
                    continue;

                if (!pEligiblePlans.ContainsKey(pRisk.AssetId))
                    continue;

                // HashSet.Add returns false for an ID already seen, so repeats inside one group
                // are added once. The set is per group, so the same asset can still appear in
                // projects of several groups.
                if (!pAssetIds.Add(pRisk.AssetId))
                    continue;

                // The JSON round trip gives each project its own RehabPlan object, so the risk
                // values written below do not change the shared plan in pEligiblePlans. Only
                // properties that Json.NET serializes are carried into the copy.
                RehabPlan pRehabPlan = JsonConvert.DeserializeObject<RehabPlan>(JsonConvert.SerializeObject(pEligiblePlans[pRisk.AssetId]));
                ApplyRiskResultToRehabPlan(pRehabPlan, pRisk);
                pProject.CIP.Add(pRehabPlan);
            }

            if (pProject.CIP.Count < 1)
                return null;

            return pProject;
        }

        /// <summary>
        /// Overwrites the copy's risk fields with the group's result. Length is taken from the risk
        /// result only when the plan has no positive length, for example a plan length of 0 and a
        /// risk length of 12.5 gives 12.5.
        /// </summary>
        private void ApplyRiskResultToRehabPlan(RehabPlan pRehabPlan, RiskResult pRisk)
        {
            if (pRehabPlan == null || pRisk == null)
                return;

            pRehabPlan.RiskScore = pRisk.RiskScore;
            pRehabPlan.NormalizedRisk = pRisk.NormalizedRisk;
            pRehabPlan.RiskLevel = pRisk.RiskLevel;
            pRehabPlan.IsolateCount = pRisk.IsolateCount;
            pRehabPlan.LowPressCount = pRisk.LowPressCount;
            pRehabPlan.WeightedRiskScore = pRisk.WeightedRiskScore;
            pRehabPlan.WeightedNormalizedRisk = pRisk.WeightedNormalizedRisk;
            if (pRehabPlan.Length <= 0 && pRisk.Length > 0)
                pRehabPlan.Length = pRisk.Length;
        }

        /// <summary>
        /// Shared final step for both paths. For water networks it applies valve criticality risk
        /// weights to every plan in every project. It then computes project statistics with the
        /// project's weighting setting and normalization method (MinMax when there is no project
        /// record) and builds the map output. Only after that does it replace
        /// m_pProjectInfo.Projects, so a cancelled or failed run keeps the earlier project list.
        /// </summary>
        private async Task<bool> FinalizeProjectGroupsAsync(List<ProjectContainer> pProjectList, ProgressStatusInfo pStatusInfo = null)
        {
            if (pProjectList == null || pProjectList.Count < 1)
            {
                ServiceModule.ShowMsg("No projects have been created. Please check project grouping criteria and try again.", MessageCategory.Information);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null && pRegInfo.IsWater())
            {
                List<RehabPlan> pPlans = pProjectList
                    .Where(p => p?.CIP != null)
                    .SelectMany(p => p.CIP)
                    .Where(p => p != null)
                    .ToList();
                AssetModule.ApplyPipeRiskWeights(pPlans, AssetService.GetInstance().GetValveCriticalityInfo());
            }
            AssetModule.CalculateProjectStatics(pProjectList,
                AssetModule.GetProjectApplyRiskWeighting(m_pProjectInfo),
                m_pProjectInfo?.GetProjectRiskNormMethod() ?? GroupRiskNormMethod.MinMax);

            // Last cancellation point; once map creation starts, the run finishes and the new list
            // is stored.
            ThrowIfGroupingCancelled();
            await AssetModule.CreateProjectGroupMapAsync(pProjectList);
            if (pStatusInfo != null)
            {
                pStatusInfo.Worker.ReportProgress(100);
            }

            m_pProjectInfo.Projects = pProjectList;
            m_bDirty = true;
            return true;
        }

        /// <summary>
        /// Checks the asset register and pipe layer up front, then opens the progress form and runs
        /// DoWorkGroupProject on its BackgroundWorker. It returns at once; results arrive in
        /// BackgroundWorker_CreateProjectsCompleted.
        /// </summary>
        private void btnProject_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            FeatureLayer assetlayer = AssetModule.GetPipeLayer();
            if (assetlayer == null)
            {
                MessageBox.Show("Could not open asset data.");
                return;
            }

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Project Grouping Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.CloseOnNonSuccess = true;
            frm.BackgroundWorker.DoWork += DoWorkGroupProject;
            frm.BackgroundWorker.RunWorkerCompleted += BackgroundWorker_CreateProjectsCompleted;
            // If the progress form fails to initialize it is disposed and no work starts; the
            // global progress record is not set in that case.
            if (!frm.Init(pStatusInfo, false))
            {
                frm.Dispose();
                return;
            }

            // Published globally before work starts; DoWorkGroupProject clears it in its finally
            // block.
            CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            frm.Show();
            frm.StartWork(pStatusInfo);
        }

        /// <summary>
        /// Returns the IDs of pipes that may join a project seeded by this asset. When both
        /// connectivity and proximity rules exist, their results are intersected; when only one
        /// exists, its list is used. Attribute-only matching runs only when neither exists. For
        /// example, connected {A,B,C} and proximity {B,C,D} give {B,C}.
        /// </summary>
        private async Task<List<string>> GetEligibleAssetIds(Feature pAssetFeature, List<ProjectGrouping> pProjectGroupInfos, string sAssetId, List<MapPoint> pPoints, object pAssetFeatureLayer, int nAssetIDFld, string sAssetIDField, 
            int nLinks, double rDistance, bool bCheckConnectivity, bool bCheckPromixity, bool bCheckAttribute)
        {
            List<string> pAssetIds = new List<string>();
            await QueuedTask.Run(async () =>
            {
                List<string> pConnectedList = null;
                if (bCheckConnectivity)
                {
                    pConnectedList = await GetConnectedIdsAsync(pAssetFeature, pProjectGroupInfos, sAssetId, pPoints, pAssetFeatureLayer, nAssetIDFld, sAssetIDField, nLinks);
                    // A null list ends the lambda early, leaving pAssetIds empty so no other pipe
                    // can join this project.
                    if (pConnectedList == null)
                        return;
                }

                List<string> pProximityList = null;
                if (bCheckPromixity)
                {
                    pProximityList = await GetProximityIdsAsync(pAssetFeature, pProjectGroupInfos, sAssetId, pPoints, pAssetFeatureLayer, nAssetIDFld, rDistance);
                    if (pProximityList == null)
                        return;
                }

                // On bool operands, & and | give the same results as && and ||; the only
                // difference is that both sides are evaluated, which has no effect for plain
                // flags.
                if (bCheckConnectivity & bCheckPromixity)
                {
                    pAssetIds = pConnectedList.Intersect(pProximityList).ToList();
                }
                else if (bCheckConnectivity | bCheckPromixity)
                {
                    // In this branch only one of the two lists is non-null, so this adds exactly
                    // one search's results.
                    if (pConnectedList != null)
                        pAssetIds.AddRange(pConnectedList);

                    if (pProximityList != null)
                        pAssetIds.AddRange(pProximityList);
                }
                else if (bCheckAttribute)
                {
                    pAssetIds = await GetSameAttributeIdsAsync(pAssetFeature, pProjectGroupInfos, sAssetId, pAssetFeatureLayer, nAssetIDFld);
                }
                // else nothing to check, just return empty list
                // indicating no grouping options
            });

            return pAssetIds;
        }

        /// <summary>
        /// Buffers the seed line by rDistance in the geometry's spatial reference units and
        /// collects the IDs of intersecting features that match the seed on the Same rule fields.
        /// The search does not exclude the seed itself, so its own ID is included.
        /// </summary>
        private async Task<List<string>> GetProximityIdsAsync(Feature pAssetFeature, List<ProjectGrouping> pProjectGroupInfos, string sAssetId, List<MapPoint> pPoints, object pAssetFeatureLayer, int nAssetIDFld, double rDistance)
        {
            List<string> pAssetIds = new List<string>();
            Polyline pLine = PolylineBuilderEx.CreatePolyline(pPoints, null);
            Geometry pBuffer = GeometryEngine.Instance.Buffer(pLine, rDistance);
            RowCursor pCursor;
            if (pAssetFeatureLayer is Selection)
            {
                pCursor = await LayerWrapper.Search((Selection)pAssetFeatureLayer, pBuffer, SpatialRelationship.Intersects, "");
            }
            else
            {
                pCursor = await LayerWrapper.Search((FeatureLayer)pAssetFeatureLayer, pBuffer, SpatialRelationship.Intersects, "");
            }

            if (pCursor != null)
            {
                while (pCursor.MoveNext())
                {
                    ThrowIfGroupingCancelled();
                    Feature pFeature = (Feature)pCursor.Current;
                    if (AttributeMatch(pAssetFeature, pFeature, pProjectGroupInfos))
                    {
                        AddToList(pAssetIds, (string)pFeature[nAssetIDFld]);
                    }
                }
            }

            return pAssetIds;
        }

        /// <summary>
        /// Scans every feature of the selection or layer and keeps IDs that match the seed on all
        /// cached Same rule fields, skipping empty IDs. This costs one full scan for each new
        /// project.
        /// </summary>
        private async Task<List<string>> GetSameAttributeIdsAsync(Feature pAssetFeature, List<ProjectGrouping> pProjectGroupInfos, string sAssetId, object pAssetFeatureLayer, int nAssetIDFld)
        {
            List<string> pAssetIds = new List<string>();
            RowCursor pCursor;
            if (pAssetFeatureLayer is Selection)
            {
                pCursor = await LayerWrapper.Search((Selection)pAssetFeatureLayer, true);
            }
            else
            {
                pCursor = await LayerWrapper.Search((FeatureLayer)pAssetFeatureLayer);
            }

            if (pCursor != null)
            {
                while (pCursor.MoveNext())
                {
                    ThrowIfGroupingCancelled();
                    Feature pFeature = (Feature)pCursor.Current;
                    string sID = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sID))
                        continue;
                    
                    if (AttributeMatch(pAssetFeature, pFeature, pProjectGroupInfos))
                    {
                        AddToList(pAssetIds, sID);
                    }
                }
            }

            return pAssetIds;
        }

        /// <summary>
        /// Breadth-first tracing over nLinks + 1 passes. Pass 0 finds pipes touching the seed's end
        /// points, and each later pass traces from the pipes found in the pass before. For example,
        /// nLinks 2 reaches pipes up to three links away. pAssetIds gathers matching IDs across all
        /// passes and is what is returned; pList holds the pipes to trace from next.
        /// </summary>
        private async Task<List<string>> GetConnectedIdsAsync(Feature pAssetFeature, List<ProjectGrouping> pProjectGroupInfos, string sAssetId, List<MapPoint> pPoints, object pAssetFeatureLayer, int nAssetIDFld, string sAssetIDField, int nLinks)
        {
            List<string> pAssetIds = new List<string>();
            List<(string, Polyline)> pList = new List<(string, Polyline)>();
            for (int i = 0; i <= nLinks; i++)
            {
                ThrowIfGroupingCancelled();
                if (i == 0)
                {
                    List<(string, Polyline)> pNewList = await TraceNextAsync(pAssetFeature, pProjectGroupInfos, pAssetIds, sAssetId, pPoints, pAssetFeatureLayer, nAssetIDFld, sAssetIDField);
                    pList.AddRange(pNewList);
                }
                else
                {
                    if (pList != null)
                    {
                        List<(string, Polyline)> pNewList = new List<(string, Polyline)>();
                        foreach ((string, Polyline) item in pList)
                        {
                            ThrowIfGroupingCancelled();
                            string sID = item.Item1;
                            // Pipes whose shape is not multipart, or has fewer than two vertices,
                            // are dropped from further tracing.
                            List<MapPoint> pPts = GetPipePoints(item.Item2);
                            if (pPts == null || pPts.Count < 2)
                                continue;

                            List<(string, Polyline)> p = await TraceNextAsync(pAssetFeature, pProjectGroupInfos, pAssetIds, sID, pPts, pAssetFeatureLayer, nAssetIDFld, sAssetIDField);
                            pNewList.AddRange(p);
                        }

                        pList.Clear();
                        pList.AddRange(pNewList);
                    }
                }
            }

            return pAssetIds;
        }

        /// <summary>
        /// Returns the vertices of a multipart geometry, or null for any other geometry type or
        /// when reading the points throws.
        /// </summary>
        private List<MapPoint> GetPipePoints(Geometry pGeo)
        {
            try
            {
                if (!(pGeo is Multipart pPolyline)) return null;
                return pPolyline.Points.ToList<MapPoint>();
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the seed and the candidate have equal string values at every rule's cached
        /// field index. Rules with index -1 are ignored, so when there are no usable Same rules
        /// every feature matches. The indexes come from the pipe layer, so both features must come
        /// from it.
        /// </summary>
        private bool AttributeMatch(Feature pAssetFeature, Feature pFeature, List<ProjectGrouping> pProjectGroupInfos)
        {
            foreach (ProjectGrouping pGroup in pProjectGroupInfos)
            {
                int fld = pGroup.GetFieldIndex();
                if (fld > -1)
                {
                    string sVal1 = StringHandling.DBObj2Str(pAssetFeature[fld]);
                    string sVal2 = StringHandling.DBObj2Str(pFeature[fld]);
                    if (sVal1 != sVal2) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds pipes touching either end point of the given line, excluding the line's own ID
        /// through an attribute filter. A matching pipe is recorded in pAssetIds, and returned for
        /// further tracing, only the first time it is found. A non-matching pipe is always
        /// returned, so tracing passes through it, but its ID is never recorded. Matching is always
        /// against the original seed feature, not the pipe traced from.
        /// </summary>
        private async Task<List<(string, Polyline)>> TraceNextAsync(Feature pAssetFeature, List<ProjectGrouping> pProjectGroupInfos, List<string> pAssetIds, string sAssetId, List<MapPoint> pPoints, object pAssetFeatureLayer, int nAssetIDFld, string sAssetIDField)
        {
            List<(string, Polyline)> pFeatureList = new List<(string, Polyline)>();
            // Builds a where clause such as ID<>'P''1'. Doubling each quote keeps an ID containing
            // a quote inside one SQL string literal.
            string sFilter = sAssetIDField + "<>'" + sAssetId?.Replace("'", "''") + "'";
            //from
            MapPoint pFromPt = pPoints[0];
            // A 0.1 buffer, in the spatial reference's units, lets end points that nearly coincide
            // still count as connected.
            Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
            RowCursor pFromCursor;
            if (pAssetFeatureLayer is Selection)
            {
                pFromCursor = await LayerWrapper.Search((Selection)pAssetFeatureLayer, pFromPtBuffer, sFilter, SpatialRelationship.Intersects);
            }
            else
            {
                pFromCursor = await LayerWrapper.Search((FeatureLayer)pAssetFeatureLayer, pFromPtBuffer, sFilter, SpatialRelationship.Intersects);
            }

            if (pFromCursor != null)
            {
                while (pFromCursor.MoveNext())
                {
                    ThrowIfGroupingCancelled();
                    Feature pFromFeature = (Feature)pFromCursor.Current;
                    string sFromID = (string)pFromFeature[nAssetIDFld];
                    if (AttributeMatch(pAssetFeature, pFromFeature, pProjectGroupInfos))
                    {
                        if (AddToList(pAssetIds, sFromID))
                            pFeatureList.Add((sFromID, (Polyline)pFromFeature.GetShape()));
                    }
                    else
                    {
                        pFeatureList.Add((sFromID, (Polyline)pFromFeature.GetShape()));
                    }
                }
            }

            //to
            MapPoint pToPt = pPoints[pPoints.Count - 1];
            Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
            RowCursor pToCursor;
            if (pAssetFeatureLayer is Selection)
            {
                pToCursor = await LayerWrapper.Search((Selection)pAssetFeatureLayer, pToPtBuffer, sFilter, SpatialRelationship.Intersects);
            }
            else
            {
                pToCursor = await LayerWrapper.Search((FeatureLayer)pAssetFeatureLayer, pToPtBuffer, sFilter, SpatialRelationship.Intersects);
            }

            if (pToCursor != null)
            {
                while (pToCursor.MoveNext())
                {
                    ThrowIfGroupingCancelled();
                    Feature pToFeature = (Feature)pToCursor.Current;
                    string sToID = (string)pToFeature[nAssetIDFld];
                    if (AttributeMatch(pAssetFeature, pToFeature, pProjectGroupInfos))
                    {
                        if (AddToList(pAssetIds, sToID))
                            pFeatureList.Add((sToID, (Polyline)pToFeature.GetShape()));
                    }
                    else
                    {
                        pFeatureList.Add((sToID, (Polyline)pToFeature.GetShape()));
                    }
                }
            }

            return pFeatureList;
        }

        /// <summary>
        /// Adds the ID only if it is absent. The return value tells callers whether it was new,
        /// which TraceNextAsync uses so a recorded pipe is traced once. Contains is a linear
        /// search, so cost grows with the list.
        /// </summary>
        private bool AddToList(List<string> pList, string sID)
        {
            if (!pList.Contains(sID))
            {
                pList.Add(sID);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes itself first so a reused worker does not fire it twice. A message is shown
        /// only for a run that succeeded and created projects; errors from DoWork are not reported
        /// here.
        /// </summary>
        private void BackgroundWorker_CreateProjectsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.RunWorkerCompleted -= BackgroundWorker_CreateProjectsCompleted;
            }

            // RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed, so
            // this return must come before Result is read.
            if (e.Error != null || e.Cancelled) return;
            int nCount = 0;
            if (e.Result is int)
            {
                nCount = (int)e.Result;
            }

            if (nCount > 0)
            {
                ServiceModule.ShowMsg($"{nCount} project(s) have been created.", MessageCategory.Information);
            }
        }

        /// <summary>
        /// Asks only when m_bDirty is set. Yes saves the record and closes, No closes without
        /// saving, and Cancel keeps the form open.
        /// </summary>
        private void frmAssetProjectGrouping_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty) return;

            DialogResult res = MessageBox.Show("Do you want to save project grouping data to DB?", "Project Grouping", MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (m_pProjectInfo == null)
                    m_pProjectInfo = new ProjectManagementInfo();

                AssetService.GetInstance().SaveProjectManagementInfoToDB(m_pProjectInfo);
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        private void frmAssetProjectGrouping_KeyUp(object sender, KeyEventArgs e)
        {
            // The designer sets KeyPreview, so F1 reaches this handler even when a child control
            // has focus.
            if (e.KeyCode == Keys.F1) AssetModule.ShowAssetHelp(this, 4);
        }

        /// <summary>
        /// Needs at least one project from an earlier grouping run or a loaded record. It passes
        /// the project list and the record's name to the report launcher.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pProjectInfo == null) return;

            if (m_pProjectInfo.Projects == null || m_pProjectInfo.Projects.Count < 1)
            {
                ServiceModule.ShowMsg("The project list is empty or not yet available.", MessageCategory.Information);
                return;
            }

            AssetModule.LuanchProjectGroupReport(m_pProjectInfo.Projects, m_pProjectInfo?.Name);
        }

        /// <summary>
        /// Holds one eligible asset in rule-based grouping, keyed by AssetID in pDict. Only
        /// AssetID, RiskLevel and RehabPlan are set in this code.
        /// </summary>
        private class AssetProjectGroupType
        {
            public string AssetID { get; set; }
            public RiskLevel RiskLevel { get; set; }
            public string Material { get; set; }
            public double Diameter { get; set; }
            public object Points { get; set; }
            public RehabPlan RehabPlan { get; set; }
        }
    }
}
