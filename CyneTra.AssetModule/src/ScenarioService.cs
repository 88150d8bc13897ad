/*
 * Manages a catalog of named scenarios held as a list of ScenarioInfo and persisted through the
 * AssetService singleton. Activation first saves unsaved source data, then switches the active
 * name and reloads the model, which LoadAssociatedModel looks up by that name. Around the load it
 * calls host hooks in a fixed begin, refresh, end order. Creation copies the parent's model files
 * into a new directory, and deletion removes a scenario with all its descendants and moves the
 * active name to a fallback. Twin-set assignment writes one value per asset-type ordinal. Most
 * operations report failures and partial success through result objects, while listing and target
 * resolution throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    public sealed class ScenarioService
    {
        /// <summary>
        /// Names are upper-cased before lookup with an ordinal comparer, so matching is
        /// case-insensitive; every entry is written in upper case for this reason.
        /// </summary>
        private static readonly string[] ReservedScenarioNames = new[]
        {
            "SELECTION",
            "QUERY",
            "ASSETDATA",
            "MSX",
            "2DMODEL",
            "UDFDATA",
            "SURGEDATA",
            "ALTERNATIVESETS",
            "RDIICALIBRATION",
            "TEMPERATURE"
        };

        public static IReadOnlyList<string> ListScenarioNames(List<ScenarioInfo> scenarios)
        {
            // A missing catalog throws here instead of yielding an empty list.
            if (scenarios == null) throw new InvalidOperationException("Scenario catalog is not available.");
            // The names come from the rows of the tree selector model rather than straight from
            // the list, so that model decides which scenarios count as selectable.
            return ScenarioTreeSelectorModel.Create(scenarios).Rows.Select(row => row.ScenarioId).ToArray();
        }

        public static ScenarioInfo ResolveActivationTarget(List<ScenarioInfo> scenarios, string name)
        {
            // Membership is case-sensitive, so "base" is rejected when the selector lists "Base".
            if (!ListScenarioNames(scenarios).Contains(name, StringComparer.Ordinal))
                throw new ArgumentException("Scenario was not found in the native selectable catalog.");
            // A name that is selectable but has no matching list entry yields a new Base entry
            // with an empty parent, never null.
            return scenarios.FirstOrDefault(item => item != null && string.Equals(item.Name, name, StringComparison.Ordinal))
                   ?? new ScenarioInfo { Name = "Base", Parenent = "" };
        }

        /// <summary>
        /// Only sets the active name and logs; unlike ActivateScenario it saves nothing, loads no
        /// model and calls no host hooks.
        /// </summary>
        public static void SelectNativeScenario(string name)
        {
            var assetService = AssetService.GetInstance();
            assetService.AssetRegInfo.ActiveScenario = name;
            Logger.AddLog(LogArea.Scenario, LogAction.Activate, "Scenario", name, "Activate scenario.");
        }

        public ScenarioActivationObservation ActivateScenario(
            string name,
            ScenarioInfo target,
            IScenarioActivationHost host)
        {
            var assetService = AssetService.GetInstance();
            // A blank active name counts as "Base", so the comparison below and the observation's
            // source are never empty.
            var sourceScenario = string.IsNullOrWhiteSpace(assetService.AssetRegInfo.ActiveScenario)
                ? "Base"
                : assetService.AssetRegInfo.ActiveScenario;
            var result = new ScenarioActivationObservation(name, sourceScenario);
            // Asking for the already active scenario (case-sensitive) returns early, with no save,
            // no load and no host calls.
            if (string.Equals(sourceScenario, name, StringComparison.Ordinal))
            {
                result.Status = "unchanged";
                return result;
            }

            if (assetService.IsDigitalTwinDirty)
            {
                // A failed save only adds a warning; the switch still goes ahead.
                if (!assetService.SaveActiveScenarioData())
                    result.Warnings.Add("sourceSaveFailed");
            }

            // The new name must be set before loading, because LoadAssociatedModel finds the model
            // files from ActiveScenario.
            assetService.AssetRegInfo.ActiveScenario = name;
            result.ActiveScenario = name;
            result.Changed = true;
            // Every call to BeginScenarioSwitch is matched by EndScenarioSwitch below, because the
            // catch block does not rethrow.
            host.BeginScenarioSwitch();
            try
            {
                var loadResult = LoadAssociatedModel(target, host);
                result.LoadedModelConfirmed = loadResult.LoadedModelConfirmed;
                result.Warnings.AddRange(loadResult.Warnings);
                host.RefreshScenarioProperties();
                if (assetService.AssetRegInfo.ScenarioAutoMapRedraw)
                    host.RedrawScenario(true);
                Logger.AddLog(
                    LogArea.Scenario,
                    LogAction.Activate,
                    "Scenario",
                    name,
                    "Switch scenario to.");
                result.CompletionObserved = loadResult.CompletionObserved;
            }
            catch (Exception ex)
            {
                // Any exception from load, refresh or redraw is shown and then swallowed, so the
                // end-of-switch calls below always follow BeginScenarioSwitch. CompletionObserved
                // stays false if the throw came first.
                ServiceModule.ShowMsg("Failed to open scenario " + name + ": " + ex.Message, MessageCategory.Error);
                result.Warnings.Add("nativeCompletionFailed");
            }

            // These hooks run whether the load succeeded or failed.
            host.MarkScenarioProjectDirty();
            host.EndScenarioSwitch();
            // The name is read again because host callbacks may have changed it. Example: if "A"
            // was requested and a hook reset it to "Base", LoadedModelConfirmed turns false.
            result.ActiveScenario = assetService.AssetRegInfo.ActiveScenario;
            result.LoadedModelConfirmed &=
                string.Equals(result.ActiveScenario, name, StringComparison.Ordinal);
            result.Finish();
            return result;
        }

        /// <summary>
        /// Loads the model of whatever scenario is active now, not the one named by target. The
        /// water and sewer branches mirror each other: a model.run snapshot is used first, and the
        /// model file is read only when no run file exists. Then the target's twin sets are
        /// applied.
        /// </summary>
        public ScenarioActivationObservation LoadAssociatedModel(
            ScenarioInfo target,
            IScenarioActivationHost host)
        {
            var assetService = AssetService.GetInstance();
            var modelService = ModelService.GetInstance();

            var scenario = assetService.AssetRegInfo.ActiveScenario;
            // Requested and source are both the current active name, because this method never
            // switches scenarios itself.
            var result = new ScenarioActivationObservation(scenario, scenario);
            bool opened = false;
            bool modelLoaded = false;

            if (assetService.AssetRegInfo.IsWater())
            {
                string runPath = assetService.GetModelRunPath(scenario, false);
                if (File.Exists(runPath))
                {
                    ServiceModule.ShowMsg("Opening digital twin data.  Please wait...");
                    modelService.ModelInfo = WaterModelInfo.ReadData(runPath);
                    // A run file read counts as both opened and loaded only when the parse returns
                    // a model.
                    if (modelService.ModelInfo != null) modelLoaded = opened = true;
                }
                else
                {
                    string modelPath = assetService.GetModelPath(scenario, false);
                    if (File.Exists(modelPath))
                    {
                        ServiceModule.ShowMsg("Opening digital twin data.  Please wait...");
                        // modelLoaded takes the open call's return value, while opened only checks
                        // that a model object is now present, so the two can differ.
                        modelLoaded = modelService.OpenEPANET(
                            modelPath, false, false, false, false, false,
                            "", "", true, false, false, null, null);
                        opened = modelService.ModelInfo != null;
                    }
                }

                // If neither file exists, ModelInfo keeps whatever it held before, so this check
                // passes when an earlier model is still loaded. modelLoaded then stays false, and
                // targetLoadNotConfirmed is added further down.
                if (modelService.ModelInfo == null)
                {
                    result.Warnings.Add("targetModelUnavailable");
                    // This early return skips the combo refresh, the dirty-flag reset and Finish,
                    // and leaves CompletionObserved false.
                    return result;
                }

                // Both branches pass target through, so a null target reaches
                // ReadAlternativeModelData as null.
                bool applied = target == null
                    ? assetService.ReadAlternativeModelData(modelService.ModelInfo, null)
                    : assetService.ReadAlternativeModelData(modelService.ModelInfo, target);
                // Confirmation needs both a fresh load and a successful twin-set application.
                result.LoadedModelConfirmed = modelLoaded && applied;
                if (!applied)
                    result.Warnings.Add("twinSetApplicationFailed");
                // The flag tells the host which domain was loaded: true here for water, false in
                // the sewer branch.
                host.CompleteScenarioModelLoad(true);
            }
            else
            {
                string runPath = assetService.GetModelRunPath(scenario, false);
                if (File.Exists(runPath))
                {
                    ServiceModule.ShowMsg("Opening digital twin data.  Please wait...");
                    modelService.SWMMModelInfo = SWMMModelInfo.ReadData(runPath);
                    if (modelService.SWMMModelInfo != null) modelLoaded = opened = true;
                }
                else
                {
                    string modelPath = assetService.GetModelPath(scenario, false);
                    if (File.Exists(modelPath))
                    {
                        ServiceModule.ShowMsg("Opening digital twin data.  Please wait...");
                        string baseName = "";
                        modelService.SWMMModelInfo = SWMMModelInfo.GetSWMMModelInfo(modelPath, ref baseName);
                        if (modelService.SWMMModelInfo != null) modelLoaded = opened = true;
                    }
                }

                // Same check as the water branch: an earlier SWMM model left in memory lets
                // execution continue.
                if (modelService.SWMMModelInfo == null)
                {
                    result.Warnings.Add("targetModelUnavailable");
                    return result;
                }

                bool applied = target == null
                    ? assetService.ReadAlternativeModelData(modelService.SWMMModelInfo, null)
                    : assetService.ReadAlternativeModelData(modelService.SWMMModelInfo, target);
                result.LoadedModelConfirmed = modelLoaded && applied;
                if (!applied)
                    result.Warnings.Add("twinSetApplicationFailed");
                host.CompleteScenarioModelLoad(false);
            }

            host.UpdateScenarioComboValues();
            // The dirty flag is cleared even when the twin sets failed to apply.
            assetService.IsDigitalTwinDirty = false;
            if (opened) ServiceModule.ShowMsg("Digital twin data opened successfully.");
            if (!modelLoaded) result.Warnings.Add("targetLoadNotConfirmed");
            result.CompletionObserved = true;
            result.ActiveScenario = assetService.AssetRegInfo.ActiveScenario;
            // Confirmation is withdrawn if any host callback changed the active scenario during
            // the load.
            result.LoadedModelConfirmed &=
                string.Equals(result.ActiveScenario, scenario, StringComparison.Ordinal);
            result.Finish();
            return result;
        }

        /// <summary>
        /// Checks run in this order: catalog, parent name, name rules, AssetModule existence, then
        /// the parent's model path and file. Only after all of them pass are files written. A
        /// parent that is missing from both the list and AssetService is allowed; the new scenario
        /// then just gets no copied alternatives.
        /// </summary>
        public ScenarioCreateResult CreateScenario(
            List<ScenarioInfo> scenarios,
            string parentScenario,
            string name,
            string comment = "")
        {
            if (scenarios == null)
                return ScenarioCreateResult.Failed("Scenario catalog is not available.");
            if (string.IsNullOrEmpty(parentScenario))
                return ScenarioCreateResult.Failed("You need to select a parent scenario in order to create a new one.");

            var parent = ResolveParentScenario(scenarios, parentScenario);
            var validation = ValidateCreateName(scenarios, name);
            if (!validation.IsValid)
                return ScenarioCreateResult.Failed(validation.Message);
            // This second existence check is separate from the list-based duplicate check in
            // ValidateCreateName.
            if (AssetModule.ScenarioExists(name))
                return ScenarioCreateResult.Failed("Scenario name '" + name + "' has existed.");

            var assetService = AssetService.GetInstance();
            string modelPath = assetService.GetModelPath(parentScenario, true);
            if (string.IsNullOrEmpty(modelPath))
                return ScenarioCreateResult.Failed("Could not find associated model for scenario '" + parentScenario + "'.");
            if (!File.Exists(modelPath))
                return ScenarioCreateResult.Failed("File '" + modelPath + "' doesn't exist.");

            var scenarioInfo = new ScenarioInfo
            {
                Name = name,
                Parenent = parentScenario,
                Comment = comment ?? string.Empty
            };
            if (parent != null)
            {
                // The JSON round trip gives the new scenario its own AlternativeInfo objects, so
                // editing its twin sets does not change the parent's entries.
                var parentCopy = JsonConvert.DeserializeObject<ScenarioInfo>(
                    JsonConvert.SerializeObject(parent));
                scenarioInfo.AlternativeInfo = parentCopy?.AlternativeInfo;
            }

            var completed = new List<string>();
            string scenarioPath = assetService.GetAssetDataPath(true);
            if (!Directory.Exists(scenarioPath)) Directory.CreateDirectory(scenarioPath);
            // ValidateCreateName rejects slashes, backslashes and dot-only names, so this stays a single directory
            // under the data path.
            scenarioPath += "\\" + name;
            // An existing directory with the same name is reused, and its files are overwritten
            // below.
            if (!Directory.Exists(scenarioPath))
            {
                Directory.CreateDirectory(scenarioPath);
                completed.Add("created scenario directory");
            }
            else
            {
                completed.Add("reused scenario directory");
            }
            if (!Directory.Exists(scenarioPath))
                return ScenarioCreateResult.Failed("Could not create scenario directory '" + scenarioPath + "'.");

            // Overwrite is on, so a leftover model.inp in a reused directory is replaced.
            File.Copy(modelPath, scenarioPath + "\\model.inp", true);
            completed.Add("copied model.inp");
            var runPath = assetService.GetModelRunPath(parentScenario, true);
            // model.run is optional; a parent without one yields a scenario that has only
            // model.inp.
            if (File.Exists(runPath))
            {
                File.Copy(runPath, scenarioPath + "\\model.run", true);
                completed.Add("copied model.run");
            }

            // The entry joins the in-memory catalog before persistence, so it stays there even if
            // saving fails. The Partial result then lists the steps that were done plus a
            // persistence-failed marker.
            scenarios.Add(scenarioInfo);
            Logger.AddLog(LogArea.Scenario, LogAction.Create, "Scenario", name, "Create a new scenario.");
            if (!assetService.SaveScenarioInfoToDB(scenarios))
                return ScenarioCreateResult.Partial(
                    "Scenario artifacts were created but scenario catalog persistence failed.",
                    scenarioInfo,
                    completed.Concat(new[] { "catalog persistence failed" }).ToArray());
            return ScenarioCreateResult.Created(scenarioInfo);
        }

        public ScenarioDeleteResult DeleteScenario(List<ScenarioInfo> scenarios, string name)
        {
            if (scenarios == null)
                return ScenarioDeleteResult.Failed("Scenario catalog is not available.");
            if (string.IsNullOrEmpty(name))
                return ScenarioDeleteResult.Failed("Scenario name is required.");
            // Base is protected whatever its case, while the existence lookup below is
            // case-sensitive.
            if (string.Equals(name, "Base", StringComparison.OrdinalIgnoreCase))
                return ScenarioDeleteResult.Failed("You are not allowed to delete a base scenario.");

            var existing = scenarios.FirstOrDefault(item =>
                string.Equals(item.Name, name, StringComparison.Ordinal));
            if (existing == null)
                return ScenarioDeleteResult.Failed("Scenario '" + name + "' was not found.");

            // The first element is the named scenario itself, followed by its whole subtree.
            var deleted = ResolveScenarioAndDescendants(scenarios, name).ToArray();
            var deletedNames = deleted.Select(item => item.Name).Where(item => !string.IsNullOrEmpty(item)).ToArray();
            var assetService = AssetService.GetInstance();
            var sourceScenario = string.IsNullOrWhiteSpace(assetService.AssetRegInfo?.ActiveScenario)
                ? "Base"
                : assetService.AssetRegInfo.ActiveScenario;
            // The active scenario is moved before anything is removed, so the fallback can still
            // be resolved from the catalog. The match is case-insensitive.
            if (deletedNames.Contains(sourceScenario, StringComparer.OrdinalIgnoreCase) &&
                assetService.AssetRegInfo != null)
                assetService.AssetRegInfo.ActiveScenario = ResolveActiveScenarioFallback(scenarios, existing, deletedNames);

            foreach (string scenarioName in deletedNames)
            {
                var path = assetService.GetScenarioPath(scenarioName);
                if (Directory.Exists(path))
                {
                    // A failed directory delete is swallowed; the catalog entry is still removed
                    // and the result does not show the failure.
                    try { Directory.Delete(path, true); }
                    catch { }
                }
                scenarios.RemoveAll(item => string.Equals(item.Name, scenarioName, StringComparison.Ordinal));
            }

            // The delete is logged even when persistence fails; on failure the in-memory removals
            // stay in place.
            var saved = assetService.SaveScenarioInfoToDB(scenarios);
            Logger.AddLog(LogArea.Scenario, LogAction.Delete, "Scenario", name, "Delete a scenario.");
            if (!saved)
                return ScenarioDeleteResult.Partial(
                    "Scenario catalog persistence failed after delete mutation.",
                    deletedNames,
                    assetService.AssetRegInfo?.ActiveScenario ?? "Base",
                    new[] { "catalog persistence failed" });
            // A full delete reports an empty warning list.
            return ScenarioDeleteResult.Deleted(
                deletedNames,
                assetService.AssetRegInfo?.ActiveScenario ?? "Base",
                Array.Empty<string>());
        }

        /// <summary>
        /// Applies one resolved twin-set value to a native scenario and persists
        /// the complete scenario catalog.
        /// </summary>
        public ScenarioAssignTwinSetResult AssignTwinSet(
            List<ScenarioInfo> scenarios,
            bool isWater,
            string scenarioName,
            string typeId,
            string twinSetName,
            bool? demandEnabled = null)
        {
            if (scenarios == null)
                return ScenarioAssignTwinSetResult.Failed("Scenario catalog is not available.");
            var scenario = scenarios.FirstOrDefault(item =>
                string.Equals(item.Name, scenarioName, StringComparison.Ordinal));
            if (scenario == null)
                return ScenarioAssignTwinSetResult.Failed("Scenario '" + scenarioName + "' was not found.");
            // The type is checked after the scenario lookup, so an unknown scenario is reported
            // first.
            if (!TryResolveType(typeId, isWater, out var typeOrdinal, out var resolvedTypeId))
                return ScenarioAssignTwinSetResult.Failed("typeId is not valid for the current Scenario Manager domain.");

            var assetService = AssetService.GetInstance();
            var candidates = ReadAvailableTwinSets(isWater, typeOrdinal);
            // Null is treated as empty, which is always a candidate and clears the assignment.
            if (twinSetName == null) twinSetName = string.Empty;
            if (!candidates.Contains(twinSetName, StringComparer.Ordinal))
                return ScenarioAssignTwinSetResult.Failed("Twin Set is not available for the selected asset type.");
            // The old value is read before any change so the result can report old and new.
            var previous = ReadAssignedTwinSet(scenario, isWater, typeOrdinal);

            // Demand: ordinal 11 for water, 25 for sewer.
            if ((isWater && typeOrdinal == 11) ||
                (!isWater && typeOrdinal == 25))
            {
                // Demand is stored in its own fields, not in AlternativeInfo. When demandEnabled
                // is null, an empty name turns demand off and any other name turns it on.
                scenario.ApplyDemand = demandEnabled ?? !string.IsNullOrEmpty(twinSetName);
                scenario.DemandSetID = twinSetName;
            }
            else if (isWater)
            {
                // The resize runs before the slot is indexed, and an empty slot gets a new entry
                // before its name is set.
                scenario.ResizeWaterAlternativeInfoArray();
                if (scenario.AlternativeInfo[typeOrdinal] == null)
                    scenario.AlternativeInfo[typeOrdinal] = new AlternativeInfo(typeOrdinal, "");
                scenario.AlternativeInfo[typeOrdinal].Name = twinSetName;
            }
            else
            {
                scenario.ResizeAlternativeInfoArray();
                if (scenario.AlternativeInfo[typeOrdinal] == null)
                    scenario.AlternativeInfo[typeOrdinal] = new AlternativeInfo(typeOrdinal, "") { IsWater = false };
                scenario.AlternativeInfo[typeOrdinal].Name = twinSetName;
            }

            var saved = assetService.SaveScenarioInfoToDB(scenarios);
            // A failed save keeps the in-memory change and returns Partial with the old and new
            // values.
            if (!saved)
                return ScenarioAssignTwinSetResult.Partial(
                    "Scenario Twin Set assignment changed in memory but scenario catalog persistence failed.",
                    resolvedTypeId,
                    previous,
                    twinSetName);
            return ScenarioAssignTwinSetResult.Assigned(resolvedTypeId, previous, twinSetName);
        }

        public IReadOnlyList<string> ReadAvailableTwinSets(bool isWater, int typeOrdinal)
        {
            var assetService = AssetService.GetInstance();
            // Only the sewer demand ordinal 25 passes false; every water ordinal and every other
            // sewer ordinal pass true.
            bool useAlternative = isWater || typeOrdinal != 25;
            var values = assetService.GetAlternativeList(useAlternative, typeOrdinal) ?? new List<string>();
            // The empty first option stands for no twin set, so AssignTwinSet can clear an
            // assignment.
            var result = new List<string> { "" };
            result.AddRange(values.Where(item => item != null));
            return result.ToArray();
        }

        public static ScenarioNameValidationResult ValidateCreateName(
            IReadOnlyList<ScenarioInfo> scenarios,
            string name)
        {
            // Checks run in order: empty, duplicate in any case, slash, comma or dots only, reserved.
            // Example: "base" is refused if "Base" is listed.
            if (string.IsNullOrEmpty(name))
                return ScenarioNameValidationResult.Invalid("Scenario name cannot be empty.");
            // Both names are upper-cased before comparing, so "base" is refused when "Base"
            // exists.
            if (scenarios != null && scenarios.Any(item =>
                    item.Name.ToUpper() == name.ToUpper()))
                return ScenarioNameValidationResult.Invalid("Scenario name '" + name + "' has existed.");
            // Trimming dots rejects "." and "..." but accepts ".a.".
            if (name.IndexOf("\\", StringComparison.Ordinal) >= 0 ||
                name.IndexOf("/", StringComparison.Ordinal) >= 0 ||
                name.IndexOf(",", StringComparison.Ordinal) >= 0 ||
                name.Trim('.').Length == 0)
                return ScenarioNameValidationResult.Invalid("Scenario name contains invalid symbol(s).");
            if (ReservedScenarioNames.Contains(name.ToUpper(), StringComparer.Ordinal))
                return ScenarioNameValidationResult.Invalid(name + " is reserved and not allowed.");
            return ScenarioNameValidationResult.Valid();
        }

        /// <summary>
        /// The scenario comes first, then its descendants depth-first. Example: A with child B, and
        /// B with child C, yields [A, B, C]. An unknown name yields an empty list.
        /// </summary>
        public static IReadOnlyList<ScenarioInfo> ResolveScenarioAndDescendants(
            IReadOnlyList<ScenarioInfo> scenarios,
            string name)
        {
            var result = new List<ScenarioInfo>();
            var scenario = scenarios?.FirstOrDefault(item =>
                string.Equals(item.Name, name, StringComparison.Ordinal));
            if (scenario == null) return result;

            AddScenarioAndChildren(scenarios, scenario, result);
            return result;
        }

        public static string ResolveActiveScenarioFallback(
            IReadOnlyList<ScenarioInfo> scenarios,
            ScenarioInfo target,
            IEnumerable<string> deletedScenarioNames)
        {
            string parent = target?.Parenent;
            // With no parent, or with Base as parent, the fallback is "Base".
            if (string.IsNullOrEmpty(parent) || string.Equals(parent, "Base", StringComparison.OrdinalIgnoreCase))
                return "Base";
            var fallback = scenarios?.FirstOrDefault(item => string.Equals(item.Name, parent, StringComparison.OrdinalIgnoreCase));
            // The parent is matched case-insensitively and the catalog's spelling is returned.
            // Example: parent "a" with an entry "A" returns "A"; if no entry matches, "a" is
            // returned as is.
            return string.IsNullOrEmpty(fallback?.Name) ? parent : fallback.Name;
        }

        /// <summary>
        /// Only an exact, case-sensitive enum member name within range is accepted: ordinals 0 to
        /// 11 for water, 0 to 25 for sewer. A numeric string such as "3" parses but fails the
        /// ToString comparison. On failure the out values are 0 and empty.
        /// </summary>
        public static bool TryResolveType(
            string typeId,
            bool isWater,
            out int typeOrdinal,
            out string resolvedTypeId)
        {
            typeOrdinal = 0;
            resolvedTypeId = string.Empty;
            if (isWater)
            {
                if (!Enum.TryParse(typeId, false, out WaterAlternativeType water) ||
                    (int)water < 0 || (int)water >= 12 || !string.Equals(water.ToString(), typeId, StringComparison.Ordinal))
                    return false;
                typeOrdinal = (int)water;
                resolvedTypeId = water.ToString();
                return true;
            }

            if (!Enum.TryParse(typeId, false, out SewerAlternativeType sewer) ||
                (int)sewer < 0 || (int)sewer >= 26 || !string.Equals(sewer.ToString(), typeId, StringComparison.Ordinal))
                return false;
            typeOrdinal = (int)sewer;
            resolvedTypeId = sewer.ToString();
            return true;
        }

        public static string ReadAssignedTwinSet(ScenarioInfo scenario, bool isWater, int typeOrdinal)
        {
            if (scenario == null) return string.Empty;
            // The demand ordinals read DemandSetID, the same split AssignTwinSet writes.
            if ((isWater && typeOrdinal == 11) ||
                (!isWater && typeOrdinal == 25))
                return scenario.DemandSetID ?? string.Empty;
            return scenario.GetAlternativeName(typeOrdinal);
        }

        public static IReadOnlyList<ScenarioAlternativeSnapshot> ReadRawAlternativeSnapshot(ScenarioInfo scenario)
        {
            if (scenario?.AlternativeInfo == null) return Array.Empty<ScenarioAlternativeSnapshot>();
            // Each slot keeps its array index, and null slots appear with their null flag set,
            // Type 0 and an empty name.
            return scenario.AlternativeInfo.Select((item, index) => new ScenarioAlternativeSnapshot(
                index,
                item == null,
                item?.Type ?? 0,
                item?.Name ?? string.Empty,
                item?.IsWater ?? false)).ToArray();
        }

        public static ScenarioInfo ResolveParentScenario(
            IReadOnlyList<ScenarioInfo> scenarios,
            string parentScenario)
        {
            var parent = scenarios?.FirstOrDefault(item =>
                string.Equals(item.Name, parentScenario, StringComparison.Ordinal));
            // When the list has no match, the lookup falls back to the AssetService copy of the
            // scenario.
            return parent ?? AssetService.GetInstance()?.GetScenarioInfo(parentScenario);
        }

        private static void AddScenarioAndChildren(
            IReadOnlyList<ScenarioInfo> scenarios,
            ScenarioInfo scenario,
            List<ScenarioInfo> result)
        {
            // A scenario with an empty name is skipped together with its whole subtree.
            if (string.IsNullOrEmpty(scenario.Name)) return;
            result.Add(scenario);
            // Children are found by parent name regardless of case, whereas the root lookup is
            // case-sensitive.
            var children = scenarios.Where(item => string.Equals(item.Parenent, scenario.Name, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var child in children)
                AddScenarioAndChildren(scenarios, child, result);
        }
    }
}
