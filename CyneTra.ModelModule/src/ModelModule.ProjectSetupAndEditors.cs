/*
 * Static helpers for the model module that rebuild the model's network layers in the active ArcGIS
 * Pro map and open modal WinForms editors for model data such as climatology, interface files,
 * time events, fire-flow zones, patterns and curves. AssetRegInfo.IsWater() picks the water or
 * sewer path throughout: it selects the asset enum that drives the layer loops and whether
 * ModelInfo or SWMMModelInfo holds the edited data. Database creation calls the layer loader,
 * which first calls the duplicate-layer cleanup, and all of them read the same project folder and
 * Model.gdb path. Most editors follow one sequence: fetch the data from a service, hand the form a
 * JSON deep copy or a new object, show it modally, then commit only when its m_bSave or m_bOK flag
 * is set, adding the item to the DocWinData tree and writing a log entry.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.ModelModule.SWMM;
using Newtonsoft.Json;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Climatology = CyneTra.Editor.SWMM.Climatology;
using InterfaceFile = CyneTra.Editor.SWMM.InterfaceFile;
using TimeEvent = CyneTra.Editor.SWMM.TimeEvent;

namespace CyneTra.ModelModule
{
	public partial class ModelModule : IModule
	{
		#region Layer Helper
		/// <summary>
		/// Removes from the active map every layer that AssetModule.GetAssetLayer returns for the
		/// current domain's asset indices, then removes the other domain's layers by name.
		/// </summary>
		public static void RemoveDuplicatedLayer()
		{
			// With no active map view or map, nothing is removed and RemoveLeftoverLayers is not
			// reached.
			if (MapView.Active == null) return;
			if (MapView.Active.Map == null) return;

			var bIsWater =  AssetService.GetInstance().AssetRegInfo.IsWater();
			if (bIsWater)
			{
				// The loop steps down through every integer from Pipe to 0, so each asset index in
				// that range is visited once.
				for (WaterAssetType i = WaterAssetType.Pipe; i >= 0; i--)
				{
					FeatureLayer pFtLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
					if(pFtLayer == null) continue;
					// An index for which GetAssetLayer returns null is skipped, so the loop
					// removes only the layers it finds.
					MapView.Active.Map.RemoveLayer(pFtLayer);
				}
			}
			else
			{
				// Same sweep for sewer, from Raingage down to 0.
				for (SewerAssetType i = SewerAssetType.Raingage; i >= 0; i--)
				{
					FeatureLayer pFtLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
					if (pFtLayer == null) continue;
					MapView.Active.Map.RemoveLayer(pFtLayer);
				}
			}
			// Runs last, so the layers of both domains have been looked at before control returns.
			RemoveLeftoverLayers();
		}
		/// <summary>
		/// Looks layers up by enum name rather than by asset index. The branches cross over: a
		/// sewer project sweeps the WaterAssetType names from Wtp down to 0, and a water project
		/// sweeps the SewerAssetType names from Pumpstation down to 0.
		/// </summary>
		public static void RemoveLeftoverLayers()
		{
			if (MapView.Active == null) return;
			if (MapView.Active.Map == null) return;

			var bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();
			if (!bIsWater)
			{
				for (WaterAssetType i = WaterAssetType.Wtp; i >= 0; i--)
				{
					// For an integer in the range that has no enum member, ToString yields its
					// digits, so the lookup uses a numeric name.
					FeatureLayer pFtLayer = AssetModule.LayerWrapper.GetFeatureLayer(i.ToString());
					if (pFtLayer == null) continue;
					MapView.Active.Map.RemoveLayer(pFtLayer);
				}
			}
			else
			{
				for (SewerAssetType i = SewerAssetType.Pumpstation; i >= 0; i--)
				{
					FeatureLayer pFtLayer = AssetModule.LayerWrapper.GetFeatureLayer(i.ToString());
					if (pFtLayer == null) continue;
					MapView.Active.Map.RemoveLayer(pFtLayer);
				}
			}
		}
        #endregion
        /// <summary>
        /// Returns false without showing the dialog when Init fails. Otherwise it blocks until the
        /// dialog closes and returns the dialog's m_bOK flag.
        /// </summary>
        public static bool CreateNewAquaTwinProject(Map pMap)
        {
            frmCreateNewGeodatabase niceDialog = new frmCreateNewGeodatabase();
            if (niceDialog.Init(pMap) == false) return false;
            niceDialog.ShowDialog();
            return niceDialog.m_bOK;
        }
        /// <summary>
        /// Returns false only when no project folder exists. Otherwise it returns true after
        /// replacing the layers, resetting the map, and zooming to Pipe (water) or ManHole (sewer).
        /// </summary>
        public static async Task<bool> LoadExistingTwinLayersAsync(Map pMap)
		{
            // Returns before any layer is touched, so an empty folder leaves the map unchanged.
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            if (string.IsNullOrEmpty(sProjectFolder)) return false;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            var bIsWater = pAssetRegInfo.IsWater();
            // ArcGIS Pro map and layer calls must run on its queued worker thread, so the removal,
            // layer creation and mapping updates are all inside QueuedTask.Run.
            await QueuedTask.Run(() =>
            {
				// Called before the add loop, so layers already found for these asset indices are
				// taken off before new ones are created for the same feature classes.
				RemoveDuplicatedLayer();
   
                if (bIsWater)
                {
                    for (WaterAssetType i = WaterAssetType.Pipe; i >= 0; i--)
                    {
                        // The empty catch skips a feature class that fails to load and keeps
                        // going. The mapping lines below still run for that index.
                        try
                        {
                            // This gives a path such as <project folder>\Model.gdb\Network\Pipe,
                            // one feature class per enum name.
                            Uri uriFtLayer = new Uri(sProjectFolder + "\\Model.gdb\\Network\\" + i.ToString());
                            // Each layer is inserted at index 0, on top of the ones already added.
                            // Since the loop runs from Pipe down to 0, the enum value 0 ends up on
                            // top and Pipe at the bottom.
                            LayerFactory.Instance.CreateLayer(uriFtLayer, pMap, 0, "");
                        }
                        catch { }
							
						// Records the enum name as the layer name and AssetID as the ID field for
						// each index, whether or not its layer was created.
						pAssetRegInfo.LayerMappingInfo((int)i).LayerName = i.ToString();
                        pAssetRegInfo.LayerMappingInfo((int)i).IDField = "AssetID";
                    }
				}
                else
                {
                    // Sewer counterpart: the same path scheme and top-to-bottom order, from
                    // Raingage down to 0.
                    for (SewerAssetType i = SewerAssetType.Raingage; i >= 0; i--)
                    {
                        try
                        {
                            Uri uriFtLayer = new Uri(sProjectFolder + "\\Model.gdb\\Network\\" + i.ToString());
                            LayerFactory.Instance.CreateLayer(uriFtLayer, pMap, 0, "");
                        }
                        catch { }
		
						pAssetRegInfo.LayerMappingInfo((int)i).LayerName = i.ToString();
                        pAssetRegInfo.LayerMappingInfo((int)i).IDField = "AssetID";
                    }
                }

            });


            // Runs after the queued task has finished, so every layer has been added before the
            // map is reset and zoomed.
            AssetModule.MappingTool.ResetMapAsync(-1);
            if (bIsWater) AssetModule.MappingTool.ZoomToLayer((int)WaterAssetType.Pipe);
			else AssetModule.MappingTool.ZoomToLayer((int)SewerAssetType.ManHole);
			return true;
		}
        /// <summary>
        /// Builds the project's Model.gdb for the current domain and, when bAddToMap is set, loads
        /// its layers. It returns false when there is no project folder or when
        /// CreateWaterGeodatabase reports failure.
        /// </summary>
        public static async Task<bool> CreateNewDatabaseAsync(SpatialReference pSpatialRef, Map pMap, bool bAddToMap = true, bool bIncludeModelingFields = true)
        {
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            if (string.IsNullOrEmpty(sProjectFolder)) return false;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            var bIsWater = pAssetRegInfo.IsWater();
            // The path here is the same one LoadExistingTwinLayersAsync reads, so the two stay
            // linked only while both build it the same way.
            if (AssetModule.GISTools.CreateWaterGeodatabase(bIsWater, sProjectFolder + "\\Model.gdb", pSpatialRef, false) == true)
            {
                if (bAddToMap == true)
                {
                    // The loader's result is ignored: once the database has been created this
                    // method returns true, even if no layer was added.
                    await LoadExistingTwinLayersAsync(pMap);
				}
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edits the SWMM climatology through a modal form. The model changes only when the user
        /// saves.
        /// </summary>
        public static void EditClimatology()
        {
            var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            // A missing SWMM model shows a warning and opens no form.
            if (pModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return;
            }

            Climatology pClimatology = pModelInfo.Climatology;
            // A null climatology is replaced here only locally. The new default object reaches the
            // model only if the user saves.
            if (pClimatology == null) pClimatology = new Climatology();
            // The JSON round trip gives the form a deep copy, so changes made in a cancelled form
            // never reach pModelInfo.
            var backup = JsonConvert.DeserializeObject<Climatology>(JsonConvert.SerializeObject(pClimatology));

            frmClimatology niceForm = new frmClimatology();
            if (niceForm.Init(backup) == false) return;
            niceForm.ShowDialog();
            if (niceForm.m_bSave == false) return;

            // Stores the form's m_pValue, not the backup variable, so whatever object the form
            // hands back replaces the model's climatology.
            pModelInfo.Climatology = niceForm.m_pValue;
        }
        /// <summary>
        /// Same edit-a-copy, commit-on-save flow as EditClimatology, applied to the interface file
        /// list.
        /// </summary>
        public static void EditInterfaceFiles()
        {
            var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return;
            }

            List<InterfaceFile> hydrologyUses = pModelInfo.InterfaceFiles;
            if (hydrologyUses == null) hydrologyUses = new List<InterfaceFile>();
            // Deep copy, so adding or removing rows in the form leaves the model's list unchanged
            // until it is saved.
            var backup = JsonConvert.DeserializeObject<List<InterfaceFile>>(JsonConvert.SerializeObject(hydrologyUses));

            frmInterfaceFile niceForm = new frmInterfaceFile();
            var With2 = niceForm;
            var initSuccess = With2.Init(backup, false);
            if (initSuccess == false) return;
            With2.ShowDialog();
            if (With2.m_bSave == false) return;

            // On save the whole list is replaced by the form's list rather than merged into the
            // old one.
            pModelInfo.InterfaceFiles = With2.m_pValue;
        }


		/// <summary>
		/// Same copy-and-commit flow for the time event list.
		/// </summary>
		public static void EditTimeEvents()
		{
			var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
			if (pModelInfo == null)
			{
				Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return;
			}

            List<TimeEvent> pList = pModelInfo.TimeEvents;
			if (pList == null) pList = new List<TimeEvent>();
			// Deep copy, so a cancelled form leaves pModelInfo.TimeEvents unchanged, including
			// when it was null.
			var backup = JsonConvert.DeserializeObject<List<TimeEvent>>(JsonConvert.SerializeObject(pList));

			var niceForm = new frmTimeEvents();
            if (niceForm.Init(backup, false) == false) return;
			niceForm.ShowDialog();
			if (niceForm.m_bSave == false) return;

			pModelInfo.TimeEvents = niceForm.m_pValue;
		}

        /// <summary>
        /// Without bClone, this opens the safety form on the zone object returned by the service.
        /// With bClone, it first asks for a new name and opens the form on a renamed deep copy.
        /// </summary>
        public static void EditFireflowZone(string sName, bool bClone = false)
        {
            var pFF = AssetService.GetInstance().GetFireflowZoneInfo(sName);
            // An unknown zone name ends the call silently.
            if (pFF == null) return;
            if (bClone)
            {
                var pAssetInfo = new AssetNameInfo();
                var niceForm = new frmCreateNewFireflowZone();
                if (niceForm.Init(pAssetInfo) == false) return;
                niceForm.ShowDialog();
                if (niceForm.m_bOK == false) return;
                // A cancelled name dialog or an empty name ends the clone before any copy is made.
                if (string.IsNullOrEmpty(pAssetInfo.Name)) return;

                // Rebinds pFF to a JSON deep copy, so the renames below and later edits in the
                // form do not touch the source zone.
                pFF = JsonConvert.DeserializeObject<FireflowZoneInfo>(JsonConvert.SerializeObject(pFF));

                pFF.Name = pAssetInfo.Name;
                pFF.Description = pAssetInfo.Comment;
            }

            // In edit mode the form receives the service's own object, so any in-place changes it
            // makes apply to that object directly.
            var niceForm2 = new frmSystemSafety();
            var With3 = niceForm2;
            if (With3.Init(pFF) == true)
            {
                With3.ShowDialog();
            }

            // Only a confirmed clone is added to the tree and logged. A plain edit adds no tree
            // entry and writes no log.
            if (bClone && With3.m_bOK == true)
            {
                DocWinData.Instance.AddFireflowToTree(pFF.Name);
                Application.Logger.AddLog(LogArea.FireFlow, LogAction.Clone, "Fire Flow", pFF.Name, "Clone Fire Flow scenario.");
            }
        }

        /// <summary>
        /// Modeless entry point: returns the open form, or null when the name is blank, the zone is
        /// missing and may not be created, or Init fails.
        /// </summary>
        public static frmSystemSafety? OpenFireflowSystemSafety(string sName, bool bCreateIfMissing = false)
        {
            return OpenFireflowSystemSafetyCore(sName, bCreateIfMissing, false, null);
        }

        /// <summary>
        /// Modal entry point: blocks until the form closes and returns nothing. onShown is the
        /// caller's only chance to reach the form before it blocks.
        /// </summary>
        public static void OpenFireflowSystemSafetyModal(string sName, bool bCreateIfMissing, Action<frmSystemSafety> onShown)
        {
            OpenFireflowSystemSafetyCore(sName, bCreateIfMissing, true, onShown);
        }

        /// <summary>
        /// Shared body of the two entry points. showModal chooses ShowDialog or Show, and onShown
        /// lets the caller configure the form before it appears.
        /// </summary>
        private static frmSystemSafety? OpenFireflowSystemSafetyCore(string sName, bool bCreateIfMissing, bool showModal, Action<frmSystemSafety>? onShown)
        {
            // A null, empty or whitespace-only name returns null before any lookup.
            if (string.IsNullOrWhiteSpace(sName)) return null;

            var pFF = AssetService.GetInstance().GetFireflowZoneInfo(sName);
            // bCreated is true only when the zone is missing and creation is allowed. For example,
            // a missing zone with bCreateIfMissing false leaves pFF null, and the next check
            // returns null.
            bool bCreated = pFF == null & bCreateIfMissing;
            if (bCreated)
            {
                pFF = new FireflowZoneInfo()
                {
                    Name = sName,
                    Description = "",
                };
            }
            // Reached with pFF null only in the missing-and-not-allowed case.
            if (pFF == null) return null;

            var niceForm = new frmSystemSafety();
            if (niceForm.Init(pFF) == false) return null;

            if (bCreated)
            {
                // A new zone is added to the tree and logged only when the form closes with m_bOK
                // set. This goes in a FormClosed handler because the modeless Show returns before
                // the user finishes.
                niceForm.FormClosed += (sender, args) =>
                {
                    // Also checks that DocWinData.Instance is not null, since the handler runs
                    // later, when the form closes.
                    if (niceForm.m_bOK && DocWinData.Instance != null)
                    {
                        DocWinData.Instance.AddFireflowToTree(pFF.Name);
                        Application.Logger.AddLog(LogArea.FireFlow, LogAction.Create, "Fire Flow", pFF.Name, "Create Fire Flow scenario.");
                    }
                };
            }

            // Called before Show or ShowDialog, so the callback sees the form already initialised
            // but not yet visible.
            onShown?.Invoke(niceForm);

            if (showModal)
            {
                niceForm.ShowDialog();
            }
            else
            {
                niceForm.Show();
                niceForm.BringToFront();
            }
            // After ShowDialog the form returned here is already closed. After Show it is still
            // open.
            return niceForm;
        }

        /// <summary>
        /// Opens the multi-zone fire-flow run form modally, unless its Init fails.
        /// </summary>
        public static void BatchRunFireflow()
        {
			var niceForm = new frmRunMultipleFFZones();
            if (niceForm.Init() == false) return;
            niceForm.ShowDialog();
		}
      

        /// <summary>
        /// Creates a fire-flow zone in two steps: a dialog for name and comment, then the safety
        /// form on the new zone.
        /// </summary>
        public static void CreateNewFireflowZone()
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Returns before any dialog when there is no asset registration info.
            if (pAssetRegInfo == null) return;

			var pAssetInfo = new AssetNameInfo();
            var niceForm = new frmCreateNewFireflowZone();
            if (niceForm.Init(pAssetInfo) == false) return;
            niceForm.ShowDialog();
            if (niceForm.m_bOK == false) return;
            // A cancelled or unnamed request stops before a zone object is built.
            if (string.IsNullOrEmpty(pAssetInfo.Name)) return;

            var pFF = new FireflowZoneInfo()
            {
                Name = pAssetInfo.Name,
                Description = pAssetInfo.Comment,
            };

            var niceForm2 = new frmSystemSafety();
            var With3 = niceForm2;
            if (With3.Init(pFF) == true)
            {
                With3.ShowDialog();

                // The tree entry and create log follow only a confirmed safety form. Cancelling
                // there leaves no trace of the new zone.
                if (With3.m_bOK == true)
                {
                    DocWinData.Instance.AddFireflowToTree(pFF.Name);
                    Application.Logger.AddLog(LogArea.FireFlow, LogAction.Create, "Fire Flow", pFF.Name, "Create Fire Flow scenario.");
                }
            }

        }

        /// <summary>
        /// Edits, clones or creates a pattern. An empty sID creates one, bClone with an sID clones
        /// that pattern, and any other call edits in place. Water patterns live in ModelInfo, sewer
        /// ones in SWMMModelInfo.
        /// </summary>
        public static void EditPattern(string sID, bool bClone = false, string sNewTag = "")
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            if (pAssetRegInfo.IsWater())
            {
                var pModelRef = Application.ModelService.GetInstance().ModelInfo;
                if (pModelRef == null) return;
                // A water model with a null pattern list returns here. The sewer branch creates
                // the list instead.
                if (pModelRef.Patterns == null) return;

                Pattern? pItem = null;
                // A given sID must match an existing pattern. Otherwise the user is warned and
                // nothing opens, for clone as well as edit.
                if (string.IsNullOrEmpty(sID) == false)
                {
                    pItem = pModelRef.Patterns.FirstOrDefault(p => p.ID == sID);
                    if (pItem == null)
                    {
                        Application.ServiceModule.ShowMsg($"Could not find Pattern '{sID}'.", MessageCategory.Warning);
                        return;
                    }
                }

                // The single | evaluates both sides. Either condition sends control to the ID
                // dialog first.
                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    var pAssetInfo = new AssetInfo(AssetIDType.Pattern);
                    var niceForm = new frmCreateAsset();
                    if (niceForm.Init(pAssetInfo, true) == false) return;
                    niceForm.ShowDialog();
                    if (niceForm.m_bOK == false) return;

                    // Water clones are built field by field into a new Pattern with the new ID and
                    // comment.
                    if (bClone)
                    {
                        Pattern p = new Pattern();
                        p.ID = pAssetInfo.AssetID;
                        p.Description = pAssetInfo.Comment;
                        p.Tag = pItem!.Tag;
                        // Assigns the source's array reference, so the clone and its source share
                        // one Values array rather than holding copies.
                        p.Values = pItem!.Values;

                        frmPattern niceForm2 = new frmPattern();
                        if (niceForm2.Init(p, true) == true)
                        {
                            niceForm2.ShowDialog();
                        }

                        if (niceForm2.m_bSave == true)
                        {
                            // The clone joins the model list and the tree only when the pattern
                            // form was saved. Otherwise it is discarded.
                            pModelRef!.Patterns.Add(p);
                            DocWinData.Instance.AddPatternToTree(p.ID, p.Description, p.Tag);
                            Application.Logger.AddLog("DigitalTwin", "Clone", "Pattern", p.ID, "Clone Pattern data.");
                        }
                    }
                    else
                    {
                        pItem = new Pattern();
                        pItem.ID = pAssetInfo.AssetID;
                        pItem.Description = pAssetInfo.Comment;
                        // A new water pattern starts with 24 entries, each 1, and takes sNewTag as
                        // its tag.
                        pItem.Values = new Single[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
                        pItem.Tag = sNewTag;

                        frmPattern niceForm3 = new frmPattern();
                        var With1 = niceForm3;
                        if (With1.Init(pItem, true) == true)
                        {
                            With1.ShowDialog();
                        }
                        if (With1.m_bSave == true)
                        {
                            pModelRef!.Patterns.Add(pItem);
                            DocWinData.Instance.AddPatternToTree(pItem.ID, pItem.Description, pItem.Tag);
                            Application.Logger.AddLog(LogArea.Network, LogAction.Create, "Pattern", pItem.ID, "Create new Pattern.");
                        }
                    }

                }
                else
                {
                    if (pItem != null)
                    {
                        frmPattern niceForm = new frmPattern();
                        // Keeps the tag from before the form opens, because the form edits pItem
                        // in place and may change it.
                        var oldTag = pItem.Tag;
                        if (niceForm.Init(pItem, false) == true)
                        {
                            niceForm.ShowDialog();
                            if (niceForm.m_bSave == true)
                            {
                                // The pattern tree is rebuilt only when the tag changed. A save
                                // with the same tag only writes the edit log.
                                if (oldTag != pItem.Tag)
                                {
                                    DocWinData.Instance.RefreshPatternTree(true);
                                }

                                Application.Logger.AddLog(LogArea.Network, LogAction.Edit, "Pattern", pItem.ID, "Edit Pattern data.");
                            }
                        }
                    }
                }
            }
            else
            {
                // Sewer branch: the same three modes against SWMMModelInfo.Patterns, matched on
                // AssetId.
                var pModelRef = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelRef == null) return;
                // Creates an empty list on a null one, so in the sewer branch creation still works
                // where the water branch would return.
                if (pModelRef.Patterns == null) pModelRef.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();

                CyneTra.Editor.SWMM.Pattern? pItem = null;
                if (string.IsNullOrEmpty(sID) == false)
                {
                    pItem = pModelRef.Patterns.FirstOrDefault(p => p.AssetId == sID);
                    if (pItem == null)
                    {
                        Application.ServiceModule.ShowMsg($"Could not find Pattern '{sID}'.", MessageCategory.Warning);
                        return;
                    }
                }

                // As in the water branch, both operands of | are evaluated before the ID dialog is
                // shown.
                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    var pAssetInfo = new AssetInfo(AssetIDType.Pattern);
                    var niceForm = new frmCreateAsset();
                    if (niceForm.Init(pAssetInfo, false) == false) return;
                    niceForm.ShowDialog();
                    if (niceForm.m_bOK == false) return;

                    if (bClone)
                    {
                        CyneTra.Editor.SWMM.Pattern? p = null;
                        if (pItem != null)
                        {
                            // Sewer clones are JSON deep copies, so Values, Tag and Type are
                            // copied rather than shared with the source.
                            p = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Pattern>(JsonConvert.SerializeObject(pItem));
                        }
                        // With no source pattern, the clone starts from a blank SWMM pattern.
                        if (p == null) p = new CyneTra.Editor.SWMM.Pattern();

                        p.AssetId = pAssetInfo.AssetID;
                        p.Description = pAssetInfo.Comment;

                        frmSWMMPattern niceForm2 = new frmSWMMPattern();
                        if (niceForm2.Init(p, true) == true)
                        {
                            niceForm2.ShowDialog();
                        }

                        if (niceForm2.m_bSave == true)
                        {
                            pModelRef!.Patterns.Add(p);
                            DocWinData.Instance.AddPatternToTree(p.AssetId, p.Description, p.Tag);
                            Application.Logger.AddLog("DigitalTwin", "Clone", "Pattern", p.AssetId, "Clone Pattern data.");
                        }
                    }
                    else
                    {
                        pItem = new CyneTra.Editor.SWMM.Pattern();
                        pItem.AssetId = pAssetInfo.AssetID;
                        pItem.Description = pAssetInfo.Comment;
                        pItem.Tag = sNewTag;
                        pItem.Type = CyneTra.Editor.SWMM.PatternFormat.Absolute;
                        // A new sewer pattern is Absolute, starts with 12 entries, each 1, and
                        // takes sNewTag as its tag.
                        pItem.Values = new Single[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

                        frmSWMMPattern niceForm2 = new frmSWMMPattern();
                        if (niceForm2.Init(pItem, true) == true)
                        {
                            niceForm2.ShowDialog();
                        }
                        if (niceForm2.m_bSave == true)
                        {
                            pModelRef!.Patterns.Add(pItem);
                            DocWinData.Instance.AddPatternToTree(pItem.AssetId, pItem.Description, pItem.Tag);
                            Application.Logger.AddLog(LogArea.Network, LogAction.Create, "Pattern", pItem.AssetId, "Create new Pattern.");
                        }
                    }
                }
                else
                {
                    // Sewer edit mode works like the water one: tag check, conditional tree
                    // refresh, then the edit log.
                    if (pItem != null)
                    {
                        frmSWMMPattern niceForm = new frmSWMMPattern();
                        var oldTag = pItem.Tag;
                        if (niceForm.Init(pItem, false) == true)
                        {
                            niceForm.ShowDialog();
                            if (niceForm.m_bSave == true)
                            {
                                if (oldTag != pItem.Tag)
                                {
                                    DocWinData.Instance.RefreshPatternTree(false);
                                }

                                Application.Logger.AddLog(LogArea.Network, LogAction.Edit, "Pattern", pItem.AssetId, "Edit Pattern data.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same create, clone and edit modes as EditPattern, but it returns an ID. It returns the
        /// new curve's ID after a saved create or clone, sID when a form is cancelled or an edit
        /// ends, and an empty string on an early exit.
        /// </summary>
        public static string EditCurve(string sID, bool bClone = false, float[][]? pCloneData = null, int nSubType = -1, string sNewTag = "")
        {
            // Defaults to sID, so EditCurve("C1", true) returns "C2" when the clone is saved as
            // C2, and "C1" when the curve form is cancelled.
            string sCurveID = sID;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return "";
            if (pAssetRegInfo.IsWater())
            {
                var pModelRef = Application.ModelService.GetInstance().ModelInfo;
                if (pModelRef == null) return "";
                // The water branch returns an empty string when the curve list is null. The sewer
                // branch creates the list instead.
                if (pModelRef.Curves == null) return "";

                Curve? pItem = null;
                if (string.IsNullOrEmpty(sID) == false)
                {
                    pItem = pModelRef.Curves.FirstOrDefault(p => p.ID == sID);
                    if (pItem == null)
                    {
                        Application.ServiceModule.ShowMsg($"Could not find Curve '{sID}'.", MessageCategory.Warning);
                        return "";
                    }
                }

                // Either an empty sID or bClone goes through the ID dialog. Cancelling that dialog
                // returns an empty string, not sID.
                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    var pAssetInfo = new AssetInfo(AssetIDType.Curve);
                    var niceForm = new frmCreateAsset();
                    if (niceForm.Init(pAssetInfo, true) == false) return "";
                    niceForm.ShowDialog();
                    if (niceForm.m_bOK == false) return "";

                    Curve p = new Curve();
                    p.ID = pAssetInfo.AssetID;
                    p.Description = pAssetInfo.Comment;
                    // Every water curve built here, clones included, takes sNewTag rather than the
                    // source curve's tag.
                    p.Tag = sNewTag;

                    // The default -1 leaves the new curve's Type unset. A value of 0 or more is
                    // cast to WaterCurveType, and the source curve's type is not copied.
                    if (nSubType > -1)
                    {
                        p.Type = (WaterCurveType)nSubType;
                    }

                    if (bClone)
                    {
                        // Explicit pCloneData takes precedence. Otherwise the clone shares the
                        // source curve's Values array reference.
                        if (pCloneData != null) p.Values = pCloneData;
                        else p.Values = pItem!.Values;
                    }

                    frmCurve niceForm2 = new frmCurve();
                    if (niceForm2.Init(p, true) == true)
                    {
                        niceForm2.ShowDialog();
                    }

                    if (niceForm2.m_bSave == true)
                    {
                        pModelRef!.Curves!.Add(p);
                        DocWinData.Instance.AddCurveToTree(p.ID, p.Description, p.Tag);
                        // Only a saved create or clone changes the return value to the new ID.
                        sCurveID = p.ID;
                        Application.Logger.AddLog(LogArea.Network, LogAction.Create, "Curve", p.ID, "Create new Curve.");
                    }
                }
                else
                {
                    if (pItem != null)
                    {
                        frmCurve niceForm = new frmCurve();
                        var oldTag = pItem.Tag;
                        if (niceForm.Init(pItem, false) == true)
                        {
                            niceForm.ShowDialog();
                            if (niceForm.m_bSave == true)
                            {
                                if (oldTag != pItem.Tag)
                                {
                                    DocWinData.Instance.RefreshCurveTree(true);
                                }
                                Application.Logger.AddLog(LogArea.Network, LogAction.Edit, "Curve", pItem.ID, "Edit Curve data.");
                            }
                        }
                    }
                }
            }
            else
            {
                var pModelRef = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelRef == null) return "";
                // A null sewer curve list is replaced by an empty one, so a first curve can still
                // be created.
                if (pModelRef.Curves == null) pModelRef.Curves = new List<CyneTra.Editor.SWMM.Curve>();

                CyneTra.Editor.SWMM.Curve? pItem = null;
                if (string.IsNullOrEmpty(sID) == false)
                {
                    pItem = pModelRef.Curves.FirstOrDefault(p => p.AssetId == sID);
                    if (pItem == null)
                    {
                        Application.ServiceModule.ShowMsg($"Could not find Curve '{sID}'.", MessageCategory.Warning);
                        return "";
                    }
                }

                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    var pAssetInfo = new AssetInfo(AssetIDType.Curve);
                    var niceForm = new frmCreateAsset();
                    if (niceForm.Init(pAssetInfo, false) == false) return "";
                    niceForm.ShowDialog();
                    if (niceForm.m_bOK == false) return "";

                    CyneTra.Editor.SWMM.Curve? p = null;
                    // A sewer clone starts as a JSON deep copy of the source, keeping its Tag,
                    // Type and Values.
                    if (bClone && pItem != null)
                    {
                        p = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Curve>(JsonConvert.SerializeObject(pItem));
                    }
                    // sNewTag applies only when a new curve is built. A copied clone keeps the
                    // source's tag.
                    if (p == null)
                    {
                        p = new CyneTra.Editor.SWMM.Curve();
                        p.Tag = sNewTag;
                    }

                    p.AssetId = pAssetInfo.AssetID;
                    p.Description = pAssetInfo.Comment;

                    if (nSubType > -1)
                    {
                        p.Type = (CyneTra.Editor.SWMM.CurveType)nSubType;
                    }

                    // Unlike the water branch, a sewer clone without pCloneData keeps the values
                    // copied from the source rather than sharing its array.
                    if (bClone)
                    {
                        if (pCloneData != null) p.Values = pCloneData;
                    }

                    var niceForm2 = new SWMM.frmSWMMCurve();
                    if (niceForm2.Init(p, true) == true)
                    {
                        niceForm2.ShowDialog();
                    }

                    if (niceForm2.m_bSave == true)
                    {
                        pModelRef!.Curves!.Add(p);
                        DocWinData.Instance.AddCurveToTree(p.AssetId, p.Description, p.Tag);
                        // The return value changes only when the sewer curve form was saved.
                        sCurveID = p.AssetId;
                        Application.Logger.AddLog(LogArea.Network, LogAction.Create, "Curve", p.AssetId, "Create new Curve.");
                    }
                }
                else
                {
                    if (pItem != null)
                    {
                        var niceForm = new SWMM.frmSWMMCurve();
                        var oldTag = pItem.Tag;
                        if (niceForm.Init(pItem, false) == true)
                        {
                            niceForm.ShowDialog();
                            if (niceForm.m_bSave == true)
                            {
                                if (oldTag != pItem.Tag)
                                {
                                    DocWinData.Instance.RefreshCurveTree(false);
                                }

                                Application.Logger.AddLog(LogArea.Network, LogAction.Edit, "Curve", pItem.AssetId, "Edit Curve data.");
                            }
                        }
                    }
                }
            }

            // Holds sID, or the new curve's ID after a saved create or clone.
            return sCurveID;
        }
	}
}
