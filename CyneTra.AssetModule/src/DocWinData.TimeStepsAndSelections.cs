/*
 * Handles the data window's time-step controls, scenario switching, the scenario manager dialogs
 * and the selection tab. Choosing a time step in cmbTime moves trackTime and pushes the step to
 * the property window and the graph workspace; dragging trackTime only sets the combo index, so
 * every time-step update goes through the combo handler. The scenario manager first checks the
 * water or sewer license, saves the active scenario data, then runs a modal designer tied to a
 * lifetime object whose completion callback saves the catalog, refreshes the combo and map, and
 * reports an observation with warnings. One static preset list feeds both the Add Selection menu
 * and ApplyAddAssetSelectionPreset. That method sets the selection combination override for the
 * length of a simulated menu click and then restores it. The selection tree is rebuilt from saved
 * item files, and tagged items are grouped under their tag nodes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
 
namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Lays out the controls using lblScenario.Left as the margin unit. For example, with width
        /// 400, cmbScenario.Left 80, margin 5 and button width 30, the combo becomes
        /// 400-80-20-30=270 wide and the button moves to 80+270+5=355. Each guard skips a width
        /// that would not be positive, so that control keeps its last size.
        /// </summary>
        private void DocWinData_Resize(object sender, EventArgs e)
        {
            int nLeft = lblScenario.Left;
            int nWidth = this.Width;
            int nBtnWidth = btnScenario.Width;
            // Keeps the create-scenario button the same height as the scenario combo.
            btnCreateScenario.Height = cmbScenario.Height;
            if (nWidth - cmbScenario.Left - 4 * nLeft - nBtnWidth > 0)
            {
                cmbScenario.Width = nWidth - cmbScenario.Left - 4 * nLeft - nBtnWidth;
                btnScenario.Left = cmbScenario.Left + cmbScenario.Width + nLeft;
            }
                

            if (nWidth - cmbTime.Left - 4 * nLeft > 0)
                cmbTime.Width = nWidth - cmbTime.Left - 4 * nLeft;

            if (nWidth - 6 * nLeft > 0)
                trackTime.Width = nWidth - 6 * nLeft;
        }

        /// <summary>
        /// RefreshTimeStepOutput runs only when the property window instance exists, because
        /// &amp;&amp; short-circuits. The property window is updated only when that call returns
        /// true. The graph workspace gets the step in every case.
        /// </summary>
        private void UpdateTimeStep(int nTimeStep)
        {
            if (DocWinProperty.Instance != null && AssetModule.RefreshTimeStepOutput(nTimeStep, true))
                DocWinProperty.Instance.UpdateTimeStep(nTimeStep);

            GraphWorkspaceService.SetWorkspaceTimeStep(nTimeStep);
        }

        // Get duration date-time period 
        public DateTime GetStartDateTime()
        {
            // Falls back to the current time when no steps are loaded. Otherwise the first combo
            // item's text is parsed as the start.
            DateTime dateTime = System.DateTime.Now;
            if (cmbTime.Items.Count > 0)
                dateTime = StringHandling.StrToDate(cmbTime.Items[0].ToString());
            return dateTime;
        }

        public DateTime GetEndDateTime()
        {
            // Parses the last combo item's text as the end, or uses the current time when the
            // combo is empty.
            DateTime dateTime = System.DateTime.Now;
            if (cmbTime.Items.Count > 0)
                dateTime = StringHandling.StrToDate(cmbTime.Items[cmbTime.Items.Count-1].ToString());
            return dateTime;
        }
 
        public int GetActiveTimeStep()
        {
            // Returns -1 when nothing is selected.
            return cmbTime.SelectedIndex;
        }

        public int GetActiveTab()
        {
            return tab.SelectedTabPageIndex;
        }

        public void SetActiveTimeStep(int nTimeIndex)
        {
            // Assigning SelectedIndex raises cmbTime_SelectedIndexChanged, which moves the
            // trackbar and pushes the step. Asking for the current index returns early and
            // refreshes nothing; call RefreshActiveTimeStep to force a refresh.
            if (cmbTime.Items.Count < 1)
                return;
            if (nTimeIndex == cmbTime.SelectedIndex)
                return;
            if (nTimeIndex >= cmbTime.Items.Count)
                return;
            cmbTime.SelectedIndex = nTimeIndex;
        }

        public int GetTimeStepCount()
        {
            return cmbTime.Items.Count;
        }

        public string GetTimeText()
        {
            return cmbTime.Text;
        }

        public void RefreshActiveTimeStep()
        {
            // Calls the handler directly so the current step is pushed again even though the index
            // has not changed. The handler never reads sender or e, so passing nulls is fine.
            cmbTime_SelectedIndexChanged(null, null);
        }

        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means the selection was cleared, so there is no step to apply.
            if (cmbTime.SelectedIndex < 0)
                return;
            // When the trackbar range is smaller than the index, neither the trackbar nor the time
            // step is updated.
            if (trackTime.Maximum >= cmbTime.SelectedIndex)
            {
                trackTime.Value = cmbTime.SelectedIndex;
                UpdateTimeStep(cmbTime.SelectedIndex);
            }
        }

        private void trackTime_Scroll(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1)
                return;
            // Only copies the trackbar value into the combo. That assignment fires
            // cmbTime_SelectedIndexChanged, which writes the same value back to the trackbar and
            // applies the step.
            if (cmbTime.Items.Count > trackTime.Value)
            {
                cmbTime.SelectedIndex = trackTime.Value;
            }
        }

        public int GetScenarioCount()
        {
            // Counts rows in the flat indexing of the scenario selector model that
            // SetScenarioIndex uses.
            return m_pScenarioSelectorModel.Count;
        }

        public void SetScenarioIndex(int nIndex)
        {
            // Out-of-range indexes are ignored. Setting EditValue to the row's ScenarioId is what
            // changes the combo's selection.
            if (nIndex < 0)
                return;
            if (nIndex >= m_pScenarioSelectorModel.Count)
                return;
            cmbScenario.EditValue = m_pScenarioSelectorModel.GetByFlatIndex(nIndex).ScenarioId;
        }

        public bool SetScenarioID(string sID)
        {
            // An unknown ID returns false and leaves the combo unchanged.
            if (!m_pScenarioSelectorModel.TryGetRow(sID, out ScenarioTreeSelectorRow row))
                return false;

            cmbScenario.EditValue = row.ScenarioId;
            return true;
        }

        public void LuanchScenarioManager()
        {
            string sOldScenarioId = cmbScenario.EditValue as string;
            if (string.IsNullOrEmpty(sOldScenarioId))
                sOldScenarioId = "Base";
            // The active scenario is read before any dialog opens and becomes the lifetime's
            // initial identity.
            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            // The water and sewer branches differ only in the license check and the designer form
            // they show.
            if (AssetModule.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create a scenario.", MessageCategory.Warning);
                    return;
                }

                List<ScenarioInfo> pArrScenarioInfo = AssetService.GetInstance().GetScenarioInfos();
                // A failed save does not stop the dialog. The result is passed to the lifetime
                // callback, which reports it as the "sourceSaveFailed" warning.
                bool sourceSaved = AssetService.GetInstance().SaveActiveScenarioData(true);

                frmScenarioDesigner pdlg = new frmScenarioDesigner();
                // When Init fails, the method returns before a lifetime is created, so there is
                // nothing to complete or fail.
                if (!pdlg.Init(pArrScenarioInfo))
                    return;

                ScenarioManagerActivationLifetime lifetime = CreateScenarioManagerLifetime(sActiveScenario, pArrScenarioInfo, sourceSaved);
                pdlg.ActivationLifetime = lifetime;
                // CompleteNative runs only after the modal dialog closes normally. If ShowDialog
                // throws, FailContinuation is called and the exception is rethrown.
                try
                {
                    pdlg.ShowDialog();
                    lifetime.CompleteNative();
                }
                catch
                {
                    lifetime.FailContinuation();
                    throw;
                }
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create a scenario.", MessageCategory.Warning);
                    return;
                }

                List<ScenarioInfo> pArrScenarioInfo = AssetService.GetInstance().GetScenarioInfos();
                bool sourceSaved = AssetService.GetInstance().SaveActiveScenarioData(true);

                // Sewer projects use the SWMM scenario designer with the same catalog and lifetime
                // handling.
                frmSWMMScenarioDesigner pdlg = new frmSWMMScenarioDesigner();

                if (!pdlg.Init(pArrScenarioInfo))
                    return;

                ScenarioManagerActivationLifetime lifetime = CreateScenarioManagerLifetime(sActiveScenario, pArrScenarioInfo, sourceSaved);
                pdlg.ActivationLifetime = lifetime;
                try
                {
                    pdlg.ShowDialog();
                    lifetime.CompleteNative();
                }
                catch
                {
                    lifetime.FailContinuation();
                    throw;
                }
            }
        }

        /// <summary>
        /// The variable is set to null first so the lambda can capture it and read LoadedIdentity,
        /// Observation and CanReuseCompletion from the finished object when the lifetime runs the
        /// callback. The callback returns an observation and passes it, with the catalog, to
        /// RecordCompletion.
        /// </summary>
        private ScenarioManagerActivationLifetime CreateScenarioManagerLifetime(string initialIdentity, List<ScenarioInfo> catalog, bool sourceSaved)
        {
            ScenarioManagerActivationLifetime lifetime = null;
            lifetime = new ScenarioManagerActivationLifetime(initialIdentity, () =>
            {
                AssetService service = AssetService.GetInstance();
                string oldActive = lifetime.LoadedIdentity;
                string selectedActive = service.AssetRegInfo.ActiveScenario;
                // Checked before the catalog is saved. A reused completion refreshes the combo
                // with false as its second argument and skips the redraw.
                bool reusedCompletion = lifetime.CanReuseCompletion(catalog, selectedActive);
                // The catalog is saved every time, even for a reused completion. A failed save
                // becomes a warning, not an exception.
                bool catalogPersisted = service.SaveScenarioInfoToDB(catalog);
                UpdateScenarioCombo(catalog, !reusedCompletion);
                UpdateMapData();
                // Read again after the combo and map refresh, so Changed compares the loaded
                // identity with the active scenario at that point. For example, "Base" versus "S1"
                // gives Changed true and triggers a redraw when auto redraw is on and the
                // completion was not reused.
                string active = service.AssetRegInfo.ActiveScenario;
                if (!reusedCompletion && oldActive != active && service.AssetRegInfo.ScenarioAutoMapRedraw)
                    ((IScenarioActivationHost)this).RedrawScenario(false);

                // A reused completion takes its data from the lifetime's earlier observation;
                // otherwise it comes from the last scenario load. When neither exists, both
                // confirmation flags fall back to false.
                ScenarioActivationObservation native = reusedCompletion
                    ? lifetime.Observation
                    : _lastScenarioLoad;
                var observation = new ScenarioActivationObservation(active, oldActive)
                {
                    ActiveScenario = active,
                    Changed = oldActive != active,
                    LoadedModelConfirmed = native?.LoadedModelConfirmed ?? false,
                    CompletionObserved = native?.CompletionObserved ?? false
                };
                // Warnings keep a fixed order: the native warnings come first, then
                // sourceSaveFailed, catalogPersistenceFailed and nativeCompletionFailed.
                if (native != null)
                    observation.Warnings.AddRange(native.Warnings);
                if (!sourceSaved)
                    observation.Warnings.Add("sourceSaveFailed");
                if (!catalogPersisted)
                    observation.Warnings.Add("catalogPersistenceFailed");
                if (native == null)
                    observation.Warnings.Add("nativeCompletionFailed");
                // Finish is called before the observation is recorded and returned.
                observation.Finish();
                lifetime.RecordCompletion(observation, catalog);
                return observation;
            });
            return lifetime;
        }

        private void btnCreateScenario_Click(object sender, EventArgs e)
        {
            LuanchScenarioManager();
        }

        private void btnAddSelection_Click(object sender, EventArgs e)
        {
            // Switches ArcGIS Pro to the add-selection tool by its DAML ID. The returned task is
            // not awaited, and the tool does the selecting.
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
        }
 
        private void btnRemoveSelection_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetRemoveSelection");
        }
 
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            // Map selection changes must run on the QueuedTask thread. Passing null clears the
            // active map's selection, and nothing happens when there is no active map.
            await QueuedTask.Run(() =>
            {
                Map pMap = MapView.Active?.Map;
                if (pMap != null)
                {
                    pMap.SetSelection(null);
                }
            });
        }

        private void RefreshSavedQueryTree()
        {
            // The node exists only after UpdateSelectionControls has built the tree; before that,
            // this does nothing.
            TreeNode pNode = treeViewSelection.Nodes["SavedQuery"];
            if (pNode == null)
                return;

            UpdateQueryItems(pNode);
        }
 
        private void UpdateSelectionControls()
        {
            try
            {
                // Rebuilds the whole tree. The node keys set here ("SavedQuery", "SavedReport",
                // "SavedMap", and so on) are the ones the refresh and lookup methods search for.
                // Any exception is shown as a warning and can leave the tree partly built.
                UpdateAddAssetSelectionMenu();

                treeViewSelection.Nodes.Clear();

                // SavedSelection
                TreeNode pNode = treeViewSelection.Nodes.Add("SavedSelection", "Saved Selections", 0, 1);
                UpdateSelectionItems(pNode);

                // Query
                pNode = treeViewSelection.Nodes.Add("SavedQuery", "Saved Queries", 0, 1);
                UpdateQueryItems(pNode);

                // QuerySet
                pNode = treeViewSelection.Nodes.Add("SavedQuerySet", "Query Sets", 0, 1);
                UpdateQuerySetItems(pNode);

                // Graph
                pNode = treeViewSelection.Nodes.Add("SavedGraph", "Saved Graphs", 0, 1);
                UpdateSavedGraphItems(pNode);

                // Report
                pNode = treeViewSelection.Nodes.Add("SavedReport", "Saved Reports", 0, 1);
                UpdateSavedReportItems(pNode);

                // Map
                pNode = treeViewSelection.Nodes.Add("SavedMap", "Saved Maps", 0, 1);
                UpdateSavedMapItems(pNode);

                pNode = treeViewSelection.Nodes.Add("SavedWorkspace", "Saved Workspaces", 0, 1);
                UpdateSavedWorkspaceItems(pNode);
                treeViewSelection.ExpandAll();
            }
            catch(Exception ex)
            {
                ServiceModule.ShowMsg("Updating selection tab: " + ex.Message, MessageCategory.Warning);
            }
        }

        public void RefreshSavedQueries()
        {
            // Public version of RefreshSavedQueryTree; it refreshes only the queries node, not the
            // whole tree.
            TreeNode pNode = treeViewSelection.Nodes["SavedQuery"];
            if (pNode == null)
                return;

            UpdateQueryItems(pNode);
        }

        public void RefreshSavedSelectionsAndQueries()
        {
            UpdateSelectionControls();
        }

        public void ActivateSelectionTab()
        {
            tab.SelectedTabPage = tabPageSelection;
        }

        public IReadOnlyList<string> GetSavedQueryNames()
        {
            TreeNode pNode = treeViewSelection.Nodes["SavedQuery"];
            // Returns the keys of the queries node's direct children, or an empty array when the
            // tree has not been built.
            return pNode == null
                ? Array.Empty<string>()
                : pNode.Nodes.Cast<TreeNode>().Select(node => node.Name).ToArray();
        }

        public static IReadOnlyList<AssetSelectionPresetInfo> GetAddAssetSelectionPresets(bool includeUnavailable = false)
        {
            var result = new List<AssetSelectionPresetInfo>();
            // Returns an empty list when the service or its registration info is missing.
            if (AssetService.GetInstance() == null)
                return result;

            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return result;

            bool isWater = info.IsWater();
            AddVisibleSelectionPresets(result, isWater);
            if (includeUnavailable)
            {
                // The unavailable presets always come from the other domain, so a water project
                // also lists the sewer presets with IsAvailable set to false.
                AddUnavailableDomainPresets(result, isWater ? "sewer" : "water");
            }

            return result;
        }

        public bool ApplyAddAssetSelectionPreset(string presetId, string mode = "new")
        {
            if (string.IsNullOrWhiteSpace(presetId))
                return false;

            // Matches on preset ID or display name, ignoring case and surrounding spaces, so
            // "deadEndPipes" and "dead-end pipes" find the same preset. Only available presets are
            // searched, so IDs with a "water." or "sewer." prefix never match here.
            AssetSelectionPresetInfo preset = GetAddAssetSelectionPresets()
                .FirstOrDefault(item => string.Equals(item.PresetId, presetId.Trim(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.DisplayName, presetId.Trim(), StringComparison.OrdinalIgnoreCase));
            if (preset == null || !preset.IsAvailable)
                return false;
            // A blank mode or "new" means New and "add" means Add. Any other mode is rejected
            // before any state changes.
            if (!IsSupportedSelectionPresetMode(mode))
                return false;

            SelectionCombinationMethod? previousOverride = null;
            // "Add Connected …" and "Reverse Selection" leave the override untouched. For other
            // presets the previous value is saved here and restored in the finally block, even if
            // the handler throws.
            if (SelectionPresetUsesSelectionMode(preset.DisplayName))
            {
                previousOverride = s_selectionPresetCombinationOverride.Value;
                s_selectionPresetCombinationOverride.Value = IsNewSelectionPresetMode(mode)
                    ? SelectionCombinationMethod.New
                    : SelectionCombinationMethod.Add;
            }

            try
            {
                // Sends a fake menu item with the preset's display name to the drop-down handler,
                // so the preset runs just as if the user clicked it. The result is true once the
                // handler returns, whatever the selection turned out to be.
                var menuItem = new ToolStripMenuItem(preset.DisplayName);
                btnAddSelection_DropDownItemClicked(btnAddSelection, new ToolStripItemClickedEventArgs(menuItem));
                return true;
            }
            finally
            {
                if (SelectionPresetUsesSelectionMode(preset.DisplayName))
                {
                    s_selectionPresetCombinationOverride.Value = previousOverride;
                }
            }
        }

        private static void AddVisibleSelectionPresets(List<AssetSelectionPresetInfo> result, bool isWater)
        {
            if (isWater)
            {
                // The loop covers every enum value from Junction to Valve and adds an "s", for
                // example "All Junctions". The list order is the menu order, and startsGroup puts
                // a separator before an item.
                for (WaterAssetType type = WaterAssetType.Junction; type <= WaterAssetType.Valve; type++)
                {
                    AddPreset(result, "All " + type + "s", "water");
                }

                AddPreset(result, "Demand Junctions", "water", startsGroup: true);
                AddPreset(result, "Junctions with Surge Protection Devices", "water");
                AddSharedNodeTopologyPresets(result, startsGroup: true);
                AddPreset(result, "Pipes with Check Valves", "water", startsGroup: true);
                AddPreset(result, "Dead-End Pipes", "water", startsGroup: true);
                AddPreset(result, "Disconnected Pipes", "water");
                AddPreset(result, "UnTwin Pipes", "water");
                AddSharedPostSelectionPresets(result, includeSewerSubcatchments: false);
            }
            else
            {
                for (SewerAssetType type = SewerAssetType.Manhole; type <= SewerAssetType.TwoDMesh; type++)
                {
                    AddPreset(result, "All " + type + "s", "sewer");
                }

                // The sewer list adds the shared node-topology presets inline so that "Downstream
                // Junctions" can sit among them.
                AddPreset(result, "Dead-End Junctions", "shared", startsGroup: true);
                AddPreset(result, "Disconnected Junctions", "shared");
                AddPreset(result, "Downstream Junctions", "sewer");
                AddPreset(result, "Junctions with More Than 2 Connections", "shared");
                AddPreset(result, "Dead-End Conduits", "sewer", startsGroup: true);
                AddPreset(result, "Disconnected Conduits", "sewer");
                AddPreset(result, "UnTwin Conduits", "sewer");
                AddSharedPostSelectionPresets(result, includeSewerSubcatchments: true);
            }
        }

        private static void AddSharedNodeTopologyPresets(List<AssetSelectionPresetInfo> result, bool startsGroup)
        {
            AddPreset(result, "Dead-End Junctions", "shared", startsGroup: startsGroup);
            AddPreset(result, "Disconnected Junctions", "shared");
            AddPreset(result, "Junctions with More Than 2 Connections", "shared");
        }

        private static void AddSharedPostSelectionPresets(List<AssetSelectionPresetInfo> result, bool includeSewerSubcatchments)
        {
            AddPreset(result, "Hyperlinks", "shared", startsGroup: true);
            AddPreset(result, "Add Connected Nodes", "shared", startsGroup: true);
            AddPreset(result, "Add Connected Links", "shared");
            if (includeSewerSubcatchments)
            {
                AddPreset(result, "Add Connected Subcatchments", "sewer");
            }

            AddPreset(result, "Reverse Selection", "shared");
        }

        private static void AddUnavailableDomainPresets(List<AssetSelectionPresetInfo> result, string domain)
        {
            // The unavailable entries carry a reason code and an ID with a domain prefix, for
            // example "sewer.unTwinConduits", so they never clash with the visible IDs. Shared
            // presets are not repeated here.
            string reason = domain == "water" ? "requiresWaterProject" : "requiresSewerProject";

            if (domain == "water")
            {
                for (WaterAssetType type = WaterAssetType.Junction; type <= WaterAssetType.Valve; type++)
                {
                    AddPreset(result, "All " + type + "s", domain, isAvailable: false, reason, idPrefix: domain + ".");
                }

                AddPreset(result, "Demand Junctions", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Junctions with Surge Protection Devices", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Pipes with Check Valves", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Dead-End Pipes", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Disconnected Pipes", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "UnTwin Pipes", domain, isAvailable: false, reason, idPrefix: domain + ".");
            }
            else
            {
                for (SewerAssetType type = SewerAssetType.Manhole; type <= SewerAssetType.TwoDMesh; type++)
                {
                    AddPreset(result, "All " + type + "s", domain, isAvailable: false, reason, idPrefix: domain + ".");
                }

                AddPreset(result, "Downstream Junctions", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Dead-End Conduits", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Disconnected Conduits", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "UnTwin Conduits", domain, isAvailable: false, reason, idPrefix: domain + ".");
                AddPreset(result, "Add Connected Subcatchments", domain, isAvailable: false, reason, idPrefix: domain + ".");
            }
        }

        private static void AddPreset(
            List<AssetSelectionPresetInfo> result,
            string displayName,
            string domain,
            bool isAvailable = true,
            string reason = "",
            bool startsGroup = false,
            string idPrefix = "")
        {
            result.Add(new AssetSelectionPresetInfo
            {
                PresetId = idPrefix + CreateSelectionPresetId(displayName),
                DisplayName = displayName,
                Domain = domain,
                IsAvailable = isAvailable,
                UnavailableReason = reason,
                StartsGroup = startsGroup
            });
        }

        /// <summary>
        /// Splits the name on every character that is not a letter or digit and joins the parts in
        /// camel case. For example, "Junctions with More Than 2 Connections" becomes
        /// "junctionsWithMoreThan2Connections" and "Dead-End Pipes" becomes "deadEndPipes". Runs of
        /// separators add no empty parts.
        /// </summary>
        private static string CreateSelectionPresetId(string displayName)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            foreach (char ch in displayName)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    current.Append(ch);
                }
                else if (current.Length > 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
            }

            if (current.Length > 0)
            {
                parts.Add(current.ToString());
            }

            // A name with no letters or digits gives an empty ID.
            if (parts.Count == 0)
                return "";

            // Only the first character of each part changes case; the rest is kept, so "UnTwin
            // Pipes" becomes "unTwinPipes".
            var result = new StringBuilder(parts[0].Substring(0, 1).ToLowerInvariant() + parts[0].Substring(1));
            foreach (string part in parts.Skip(1))
            {
                result.Append(part.Substring(0, 1).ToUpperInvariant());
                // A one-character part such as "2" adds only its upper-cased first character.
                if (part.Length > 1)
                {
                    result.Append(part.Substring(1));
                }
            }

            return result.ToString();
        }

        private static bool IsNewSelectionPresetMode(string mode)
        {
            return string.IsNullOrWhiteSpace(mode) || string.Equals(mode, "new", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSupportedSelectionPresetMode(string mode)
        {
            return IsNewSelectionPresetMode(mode) || string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase);
        }

        private static bool SelectionPresetUsesSelectionMode(string displayName)
        {
            return !displayName.StartsWith("Add Connected ", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(displayName, "Reverse Selection", StringComparison.OrdinalIgnoreCase);
        }

        private static SelectionCombinationMethod EffectiveSelectionCombinationMethod()
        {
            // The override wins while it is set; otherwise the global ArcGIS Pro selection
            // combination method applies.
            SelectionCombinationMethod? selectionMode = s_selectionPresetCombinationOverride.Value;
            return selectionMode ?? SelectionEnvironment.CombinationMethod;
        }

        private void UpdateAddAssetSelectionMenu()
        {
            // The menu is cleared first, so it stays empty when the service or registration info
            // is missing.
            btnAddSelection.DropDownItems.Clear();

            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return;

            IReadOnlyList<AssetSelectionPresetInfo> presets = GetAddAssetSelectionPresets();
            foreach (AssetSelectionPresetInfo preset in presets.Where(item => item.IsAvailable))
            {
                // The first preset never starts a group, so the menu has no leading separator.
                if (preset.StartsGroup)
                {
                    btnAddSelection.DropDownItems.Add(new ToolStripSeparator());
                }

                btnAddSelection.DropDownItems.Add(preset.DisplayName);
            }
        }

        private void UpdateSelectionItems(TreeNode pNode)
        {
            if (pNode == null)
                return;

            // Clears both the tree node and the save-selection drop-down. "New Selection ..." is
            // always kept, and the "-----" item is added only when saved selections exist.
            pNode.Nodes.Clear();
            btnSaveSelection.DropDownItems.Clear();
            btnSaveSelection.DropDownItems.Add("New Selection ...");
             
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            string[] sSelFiles = AssetService.GetInstance().GetSelectionFiles();

            List<CyneTra.Core.Info.SavedItemInfo> arrSavedSelections = AssetService.GetInstance().GetSavedItemInfos(sSelFiles); 
            if (arrSavedSelections == null || arrSavedSelections.Count < 1)
                return;
            btnSaveSelection.DropDownItems.Add("-----");

            // Tagged items sort first, because OrderByDescending puts true before false, then by
            // tag and then by name. For example, tags "B" and "A" and an untagged item end up as
            // A, B, untagged.
            var arrSortSavedSelections = arrSavedSelections
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.Name);
            foreach (var item in arrSortSavedSelections)
            {
                string sName = item.Name;
                // Items without a name are left out of both the menu and the tree.
                if (string.IsNullOrEmpty(sName))
                    continue;

                btnSaveSelection.DropDownItems.Add(sName);

                if (!string.IsNullOrEmpty(item.Tag))
                {
                    // Each tag gets one group node, created the first time the tag appears. Its
                    // key has the "ATTAG_SavedSelection_" prefix so it cannot collide with item
                    // keys. Item labels get ", comment" added when there is a comment.
                    TreeNode tagNode = this.GetTagNode(pNode, item.Tag);
                    if (tagNode == null)
                        tagNode = pNode.Nodes.Add("ATTAG_SavedSelection_" + item.Tag, item.Tag, 65, 65);
                    tagNode.Nodes.Add(item.Name, item.Name + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment), 21, 21);
                }
                else
                    pNode.Nodes.Add(item.Name, item.Name + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment), 21, 21);
            }
        }

        public void UpdateReportItems()
        {
            // Refreshes only the reports node; it does nothing before the tree is built.
            TreeNode pNode = treeViewSelection.Nodes["SavedReport"];
            if (pNode == null)
                return;

            UpdateSavedReportItems(pNode);
        }

        /// <summary>
        /// Works like UpdateSelectionItems but has no drop-down and no empty-name check. It uses
        /// image index 5 and the "ATTAG_SavedReport_" tag-key prefix.
        /// </summary>
        private void UpdateSavedReportItems(TreeNode pNode)
        {
            if (pNode == null)
                return;

            pNode.Nodes.Clear();

            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            string[] sSelFiles = AssetService.GetInstance().GetSavedReportFiles();
            List<CyneTra.Core.Info.SavedItemInfo> arrSavedSelections = AssetService.GetInstance().GetSavedItemInfos(sSelFiles);
            if (arrSavedSelections == null || arrSavedSelections.Count < 1)
                return;
 
            var arrSortSavedSelections = arrSavedSelections
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p=>p.Tag)
                .ThenBy(p => p.Name);
            foreach (var item in arrSortSavedSelections)
            {
                if(!string.IsNullOrEmpty(item.Tag))
                {
                    TreeNode tagNode = this.GetTagNode(pNode, item.Tag);
                    if (tagNode == null)
                        tagNode = pNode.Nodes.Add("ATTAG_SavedReport_" + item.Tag, item.Tag, 65, 65);
                    tagNode.Nodes.Add(item.Name, item.Name + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment), 5, 5);
                }
                else
                    pNode.Nodes.Add(item.Name, item.Name + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment), 5, 5);
            }
        }
 
        public void UpdateSavedMapItems()
        {
            // Looks up the maps node by key and passes it to the overload that takes a node; it
            // does nothing before the tree exists.
            TreeNode pNode = treeViewSelection.Nodes["SavedMap"];
            if (pNode == null)
                return;

            UpdateSavedMapItems(pNode);
        }
    }
}
