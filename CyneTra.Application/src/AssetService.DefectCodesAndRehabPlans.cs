using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.EntityFrameworkCore;
using CyneTra.Core.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using TelraTec.Model;
using CyneTra.Editor;
using Newtonsoft.Json;
using System.Windows;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using CyneTra.Core.ML;
#nullable disable

namespace CyneTra.Application
{
    //Asset service class to call all the asset funcitons
    public partial class AssetService : BaseService, IAssetService
    {
        /// <summary>
        /// Returns the new standard only after it has been written; null means a blank name, a name
        /// already used by any standard of this asset type (compared trimmed and
        /// case-insensitively), or a failed write.
        /// </summary>
        public DefectCodeStandard CreateCustomDefectCodeStandard(int nAssetType, string name, List<DefectCode> defectCodes = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // The list holds both built-in and custom standards, so the name check below also
            // blocks reusing a built-in standard's name.
            List<DefectCodeStandard> standards = GetDefectCodeStandards(nAssetType);
            if (standards.Any(item => string.Equals(item.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            // A fresh GUID in "N" format, 32 hex digits with no dashes, becomes the id. A null
            // code list is replaced by an empty one, so the stored JSON always carries a list.
            var standard = new DefectCodeStandard
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = name.Trim(),
                AssetType = GetDefectCodeStandardAssetType(nAssetType),
                IsBuiltIn = false,
                Revision = 1,
                Source = "Project custom standard",
                DefectCodes = defectCodes ?? new List<DefectCode>()
            };

            // Only custom standards are persisted, so the file is rewritten with the existing
            // custom entries followed by the new one.
            List<DefectCodeStandard> customStandards = standards
                .Where(item => !item.IsBuiltIn)
                .ToList();
            customStandards.Add(standard);

            // A write failure has already shown an error message, and the caller then gets null
            // just as for a rejected name.
            return WriteCustomDefectCodeStandards(nAssetType, customStandards) ? standard : null;
        }

        /// <summary>
        /// Inserts or updates one custom standard by id and returns whether the file was written;
        /// built-in standards, by flag or by reserved id, and entries with a blank id or name are
        /// refused with false.
        /// </summary>
        public bool SaveDefectCodeStandard(int nAssetType, DefectCodeStandard standard)
        {
            if (standard == null || standard.IsBuiltIn || IsBuiltInDefectCodeStandardId(standard.Id)
                || string.IsNullOrWhiteSpace(standard.Id) || string.IsNullOrWhiteSpace(standard.Name))
            {
                return false;
            }

            List<DefectCodeStandard> standards = GetDefectCodeStandards(nAssetType);
            // A standard with a different id may not hold the same trimmed name, compared
            // case-insensitively, while the same id keeping its own name is allowed.
            if (standards.Any(item => !string.Equals(item.Id, standard.Id, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.Name, standard.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            List<DefectCodeStandard> customStandards = standards
                .Where(item => !item.IsBuiltIn)
                .ToList();

            // Ids are matched case-insensitively, so an incoming "ABC" updates the entry stored as
            // "abc".
            DefectCodeStandard existing = customStandards
                .FirstOrDefault(item => string.Equals(item.Id, standard.Id, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                // A new id is added as given, with its name, revision and codes unchanged.
                customStandards.Add(standard);
            }
            else
            {
                // The stored entry is updated in place and keeps its original id casing and asset
                // type.
                existing.Name = standard.Name.Trim();
                existing.Source = standard.Source;
                existing.DefectCodes = standard.DefectCodes ?? new List<DefectCode>();
                // The revision only moves forward: stored 3 with incoming 2 gives max(4, 2) = 4,
                // and stored 3 with incoming 7 gives 7. Writing it back onto the caller's object
                // lets the caller see the number that was saved.
                existing.Revision = Math.Max(existing.Revision + 1, standard.Revision);
                standard.Revision = existing.Revision;
            }

            // The full custom list, with the insert or update applied, replaces the file's
            // content.
            return WriteCustomDefectCodeStandards(nAssetType, customStandards);
        }

        /// <summary>
        /// Removes a custom standard and returns true only when the file is rewritten. Reserved
        /// built-in ids, unknown ids, entries flagged built-in and standards still named in an
        /// asset standard file all give false without touching the file.
        /// </summary>
        public bool DeleteDefectCodeStandard(int nAssetType, string standardId)
        {
            if (IsBuiltInDefectCodeStandardId(standardId))
            {
                return false;
            }

            List<DefectCodeStandard> standards = GetDefectCodeStandards(nAssetType);
            DefectCodeStandard target = standards.FirstOrDefault(item => string.Equals(item.Id, standardId, StringComparison.OrdinalIgnoreCase));
            if (target == null || target.IsBuiltIn || IsDefectCodeStandardReferenced(nAssetType, standardId))
            {
                return false;
            }

            // The rewritten list keeps every custom standard except the target, again leaving
            // built-ins out.
            return WriteCustomDefectCodeStandards(nAssetType, standards
                .Where(item => !item.IsBuiltIn && !string.Equals(item.Id, standardId, StringComparison.OrdinalIgnoreCase))
                .ToList());
        }

        /// <summary>
        /// Decides by a plain text scan of the JSON files in the asset type's standard data folder
        /// rather than by deserializing them; a missing folder counts as not referenced.
        /// </summary>
        public bool IsDefectCodeStandardReferenced(int nAssetType, string standardId)
        {
            string assetDataPath = GetAssetDataPath(nAssetType, AssetNameType.Standard, true);
            if (!Directory.Exists(assetDataPath))
            {
                return false;
            }

            // Directory.GetFiles with a pattern and no search option looks only at the folder
            // itself, so files in subfolders are not scanned.
            foreach (string file in Directory.GetFiles(assetDataPath, "*.json"))
            {
                try
                {
                    string text = File.ReadAllText(file);
                    // Only two spellings count, both matched case-insensitively:
                    // "DefectCodeStandardId":"<id>" with no space after the colon, and the same
                    // with one space, as indented JSON writes it. For id abc, a file containing
                    // "DefectCodeStandardId": "abc" is found by the second check.
                    if (text.IndexOf("\"DefectCodeStandardId\":\"" + standardId + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                    if (text.IndexOf("\"DefectCodeStandardId\": \"" + standardId + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
                catch
                {
                    // Ignore unreadable project files; delete guard should not make project loading brittle.
                }
            }

            // Reaching here means no readable file mentioned the id; files that threw while being
            // read are treated as not referencing it.
            return false;
        }

        /// <summary>
        /// Asset type 0 maps to Water, and every other value, negatives included, maps to Sewer.
        /// </summary>
        private DefectCodeStandardAssetType GetDefectCodeStandardAssetType(int nAssetType)
        {
            if (nAssetType == 0)
            {
                return DefectCodeStandardAssetType.Water;
            }

            return DefectCodeStandardAssetType.Sewer;
        }

        /// <summary>
        /// Six fixed ids are reserved for built-in standards and compared case-insensitively; a
        /// null id matches none of them.
        /// </summary>
        private static bool IsBuiltInDefectCodeStandardId(string standardId)
        {
            return string.Equals(standardId, "pacp-v6", StringComparison.OrdinalIgnoreCase)
                || string.Equals(standardId, "pacp-v7", StringComparison.OrdinalIgnoreCase)
                || string.Equals(standardId, "macp-v6", StringComparison.OrdinalIgnoreCase)
                || string.Equals(standardId, "macp-v7", StringComparison.OrdinalIgnoreCase)
                || string.Equals(standardId, "eu-pipe", StringComparison.OrdinalIgnoreCase)
                || string.Equals(standardId, "eu-manhole", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Custom standards live in one DefectCodeStandards.json inside each asset type's data
        /// folder.
        /// </summary>
        private string GetDefectCodeStandardsFile(int nAssetType)
        {
            return Path.Combine(GetAssetDataPath(nAssetType, true), "DefectCodeStandards.json");
        }

        /// <summary>
        /// Returns the stored custom standards, or an empty list when the file is missing, holds
        /// JSON null, or cannot be read or parsed, so a bad file never surfaces as null or an
        /// exception.
        /// </summary>
        private List<DefectCodeStandard> ReadCustomDefectCodeStandards(int nAssetType)
        {
            string filePath = GetDefectCodeStandardsFile(nAssetType);
            if (!File.Exists(filePath))
            {
                return new List<DefectCodeStandard>();
            }

            try
            {
                return JsonConvert.DeserializeObject<List<DefectCodeStandard>>(File.ReadAllText(filePath))
                    ?? new List<DefectCodeStandard>();
            }
            catch
            {
                // Invalid custom standard data should not hide the built-in standards.
                return new List<DefectCodeStandard>();
            }
        }

        /// <summary>
        /// Overwrites the whole file with the given list. Callers pass the complete custom set each
        /// time, so an entry left out of the list disappears from disk. On any exception it shows
        /// the message and returns false, and callers turn that into their own failure value.
        /// </summary>
        private bool WriteCustomDefectCodeStandards(int nAssetType, List<DefectCodeStandard> standards)
        {
            try
            {
                File.WriteAllText(
                    GetDefectCodeStandardsFile(nAssetType),
                    JsonConvert.SerializeObject(standards, Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save defect code standard data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Builds, but does not save, a custom standard from this asset type's flat
        /// DefectCodes.json. It returns null when that file is missing, yields no codes, or holds
        /// the same codes as any supplied built-in standard.
        /// </summary>
        private DefectCodeStandard CreateMigratedDefectCodeStandard(int nAssetType, List<DefectCodeStandard> builtIns)
        {
            string legacyPath = Path.Combine(GetAssetDataPath(nAssetType, true), "DefectCodes.json");
            if (!File.Exists(legacyPath))
            {
                return null;
            }

            List<DefectCode> legacyCodes = GetDefectCodes(legacyPath);
            if (legacyCodes == null || legacyCodes.Count == 0)
            {
                return null;
            }

            // Codes equivalent to a built-in standard add nothing new, so no "Custom" standard is
            // made; a null built-in entry simply fails the comparison.
            if (builtIns.Any(standard => CodesEquivalent(legacyCodes, standard?.DefectCodes)))
            {
                return null;
            }

            // The "legacy-" id prefix and the fixed Source text mark the result.
            // GetMigratedOrDefaultDefectCodeStandardId finds a migrated standard by that exact
            // Source text, so changing the text here breaks that lookup.
            return new DefectCodeStandard
            {
                Id = "legacy-" + Guid.NewGuid().ToString("N"),
                Name = "Custom",
                AssetType = GetDefectCodeStandardAssetType(nAssetType),
                IsBuiltIn = false,
                Revision = 1,
                Source = "Migrated from DefectCodes.json",
                DefectCodes = legacyCodes
            };
        }

        /// <summary>
        /// Returns the id of the first custom standard whose Source is the migration text, or the
        /// default standard id for the asset type when there is none.
        /// </summary>
        private string GetMigratedOrDefaultDefectCodeStandardId(int nAssetType)
        {
            DefectCodeStandard migrated = GetDefectCodeStandards(nAssetType)
                .FirstOrDefault(item => !item.IsBuiltIn && string.Equals(item.Source, "Migrated from DefectCodes.json", StringComparison.OrdinalIgnoreCase));
            return migrated?.Id ?? GetDefaultDefectCodeStandardId(nAssetType);
        }

        /// <summary>
        /// Compares two code lists while ignoring order and code-name case. Both lists must be
        /// non-null with equal counts, and every left code needs a non-blank Code that is found in
        /// the right list with the same score, type, description, rehab methods and all four
        /// clock-position and percentage scores. For example, left {A, B} and right {b, a} with
        /// equal fields compare equal.
        /// </summary>
        private static bool CodesEquivalent(List<DefectCode> left, List<DefectCode> right)
        {
            if (left == null || right == null || left.Count != right.Count)
            {
                return false;
            }

            // Right entries with null or blank codes are left out of the lookup, and when a code
            // appears more than once only its first entry is used.
            Dictionary<string, DefectCode> rightByCode = right
                .Where(item => item != null && !string.IsNullOrWhiteSpace(item.Code))
                .GroupBy(item => item.Code, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            foreach (DefectCode code in left)
            {
                // A null or blank left code, an unmatched code or any differing field ends the
                // check at once with false.
                if (code == null || string.IsNullOrWhiteSpace(code.Code)
                    || !rightByCode.TryGetValue(code.Code, out DefectCode otherCode)
                    || code.DefaultScore != otherCode.DefaultScore
                    || code.DefectType != otherCode.DefectType
                    || code.Description != otherCode.Description
                    || code.RehabMethod != otherCode.RehabMethod
                    || code.AlternativeRehabMethod != otherCode.AlternativeRehabMethod
                    || code.ClockPositionScore1 != otherCode.ClockPositionScore1
                    || code.ClockPositionScore2 != otherCode.ClockPositionScore2
                    || code.ClockPositionScore3 != otherCode.ClockPositionScore3
                    || code.ClockPositionScore4 != otherCode.ClockPositionScore4
                    || code.PercentageValueScore1 != otherCode.PercentageValueScore1
                    || code.PercentageValueScore2 != otherCode.PercentageValueScore2
                    || code.PercentageValueScore3 != otherCode.PercentageValueScore3
                    || code.PercentageValueScore4 != otherCode.PercentageValueScore4)
                {
                    return false;
                }
            }

            return true;
        }

        //Get the defect code dictionary
        public Dictionary<string, DefectCode> GetDefectCodeDictionary(int nAssetType)
        {
            // Keys are codes exactly as stored, so lookups are case-sensitive. Entries with a null
            // or empty code are skipped, and a repeated code keeps the last entry: two "AB" rows
            // leave only the second.
            Dictionary<string, DefectCode> defectCodeDictionary = new Dictionary<string, DefectCode>();
            List<DefectCode> defectCodeLst = GetDefectCodes(nAssetType);
            if (defectCodeLst != null)
            {
                foreach (DefectCode code in defectCodeLst)
                {
                    if (string.IsNullOrEmpty(code.Code))
                    {
                        continue;
                    }
                    else
                    {
                        defectCodeDictionary[code.Code] = code;
                    }
                }
            }
            return defectCodeDictionary;
        }

        //Save the defect code to DB
        public bool SaveDefectCodeToDB(List<DefectCode> pDefectCodes, int nAssetType)
        {
            try
            {
                // This is the flat per-asset-type file that CreateMigratedDefectCodeStandard reads
                // when it turns old codes into a custom standard.
                string filePath = Path.Combine(GetAssetDataPath(nAssetType, true), "DefectCodes.json");

                // Serialize the dataset to JSON and write to a file
                string jsonData = JsonConvert.SerializeObject(pDefectCodes, Formatting.Indented);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save defect code data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        //Get list of rehab actions
        public List<string> GetRehabActionList()
        {
            
            // Returns null when there is no registration info or the active asset type has no cost
            // rows. Otherwise "No Action" comes first, then each distinct non-empty cost name in
            // table order: costs "Lining", "Lining", "" give ["No Action", "Lining"].
            AssetRegInfo assetRegInfo = AssetRegInfo;
            if (assetRegInfo == null) return null;
            List<RehabCost> lstRehabCosts = GetRehabCosts(assetRegInfo.GetActiveAssetType());
            if (lstRehabCosts == null || lstRehabCosts.Count < 1) return null;

            List<string> rehabActionList = new List<string>();
            rehabActionList.Add("No Action");
            foreach (var cost in lstRehabCosts)
            {
                if (string.IsNullOrEmpty(cost.Name))
                {
                    continue;
                }
                else
                {
                    // The duplicate check is case-sensitive, so "Lining" and "lining" are both
                    // listed, while a cost named exactly "No Action" is not repeated.
                    if (rehabActionList.Contains(cost.Name))
                    {
                        continue;
                    }
                    rehabActionList.Add(cost.Name);
                }
            }
            return rehabActionList;
        }

        //Get fault view pipe by pipe ID
        public FaultViewPipe GetFaultViewPipeByPipeID(string sPipeID)
        {
            // Returns the first pipe whose PipeID equals the given id exactly (ordinal,
            // case-sensitive), or null when the list is null, empty or has no match.
            List<FaultViewPipe> pipes = GetFaultViewPipes();
            if (pipes == null || pipes.Count < 1) return null;
            return pipes.FirstOrDefault(p => p.PipeID == sPipeID);
        }

        //Get the pipes for FaultView
        public List<FaultViewPipe> GetFaultViewPipes()
        {
            try
            {
                // This GetAssetDataPath overload takes no asset type, so FaultView pipes are kept
                // in a single file, joined with a Windows path separator.
                string filePath = GetAssetDataPath(true) + @"\FaultViewPipes.json";

                // A missing file gives an empty list, while a read or parse error gives null after
                // a message, so callers can tell "no data" from "bad data".
                if (!File.Exists(filePath))
                {
                    return new List<FaultViewPipe>();
                }

                // Read JSON data from the file
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    // Deserialize the JSON back to a list
                    return JsonConvert.DeserializeObject<List<FaultViewPipe>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read FaultView data.", MessageCategory.Error, null);
                return null;
            }

        }

        //Save the FaultView result to DB
        public bool SaveFaultViewDataToDB(List<FaultViewPipe> pFaultViewPipes)
        {
            try
            {
                // Writes the same file that GetFaultViewPipes reads and replaces its whole
                // content.
                string filePath = GetAssetDataPath(true) + @"\FaultViewPipes.json";

                // Serialize the dataset to JSON and write to a file
                string jsonData = JsonConvert.SerializeObject(pFaultViewPipes, Formatting.Indented);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save FaultView data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }


        //Survey R/R cost
        //Get the R/R cost list
        public List<RehabCost> GetRehabCosts()
        {
            try
            {
                // Reads the table from the data path without an asset type; GetRehabCosts(int)
                // reads the per-asset-type file of the same name.
                string filePath = GetAssetDataPath(true) + @"\RRCostTable.json";

                if (!File.Exists(filePath))
                {
                    // A missing file yields the seed rows instead of an empty list, so callers get
                    // a usable default table before anything has been saved.
                    return RehabCost.GetRehabCostSeeds();
                }

                // Read JSON data from the file
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    // Deserialize the JSON back to a list
                    return JsonConvert.DeserializeObject<List<RehabCost>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read R&R cost data.", MessageCategory.Error, null);
                return null;
            }
        }

        public List<RehabCost> GetRehabCosts(int nAssetType)
        {
            try
            {
                string filePath = Path.Combine(GetAssetDataPath(nAssetType, true), "RRCostTable.json");

                if (!File.Exists(filePath))
                {
                    // Asset type 0 in a project that is not water gets the manhole seed table;
                    // every other case, including missing registration info, gets the general
                    // seeds.
                    if (AssetRegInfo != null && !AssetRegInfo.IsWater() && nAssetType == 0)
                    {
                        return RehabCost.GetManholeRehabCostSeeds();
                    }

                    return RehabCost.GetRehabCostSeeds();
                }

                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RehabCost>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read R&R cost data.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Saves to the per-asset-type RRCostTable.json that GetRehabCosts(int) reads, replacing
        /// the whole table.
        /// </summary>
        public bool SaveRehabCostToDB(List<RehabCost> pRehabCosts, int nAssetType)
        {
            try
            {
                string filePath = Path.Combine(GetAssetDataPath(nAssetType, true), "RRCostTable.json");
                string jsonData = JsonConvert.SerializeObject(pRehabCosts, Formatting.Indented);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R cost data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        //Save the R/R cost to DB
        public bool SaveRehabCostToDB(List<RehabCost> pRehabCosts)
        {
            // Saves to the file read by the parameterless GetRehabCosts, which is separate from
            // the per-asset-type tables.
            try
            {
                string filePath = GetAssetDataPath(true) + @"\RRCostTable.json";

                // Serialize the dataset to JSON and write to a file
                string jsonData = JsonConvert.SerializeObject(pRehabCosts, Formatting.Indented);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R cost data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }


        //CIP
        /// <summary>
        /// Get rehab plan by name
        /// </summary>
        public List<RehabPlan> GetRehabPlans(string sName)
        {
            // Null when no rehab info exists for this name; otherwise the plan list held by that
            // info object is returned.
            RehabInfo rehabInfo = GetRehabInfo(sName);

            if (rehabInfo == null) return null;
            return rehabInfo.RehabPlans;
        }


        /// <summary>
        /// Get rehab plan by asset type
        /// </summary>
        public List<RehabPlan> GetRehabPlans(int nAssetType)
        {
            // Works like the name-based overload but looks the rehab info up by asset type.
            RehabInfo rehabInfo = GetRehabInfo(nAssetType);

            if (rehabInfo == null) return null;
            return rehabInfo.RehabPlans;
        }
        //Get the rehab plan dictionary
        public Dictionary<string, RehabPlan> GetRehabPlanDictionary(int nAssetType)
        {
            // Null for no plans; otherwise plans are keyed by AssetId, and a later plan for the
            // same asset replaces an earlier one.
            List<RehabPlan> rehabPlans = GetRehabPlans(nAssetType);
            if (rehabPlans == null || rehabPlans.Count < 1) return null;
            Dictionary<string, RehabPlan> planDictionary = new Dictionary<string, RehabPlan>();
            foreach (var plan in rehabPlans)
            {
                planDictionary[plan.AssetId] = plan;
            }
            return planDictionary;
        }

        //Get the old version of rehab plans
        public List<RehabPlan> GetOldRehabPlans()
        {
            try
            {
                // CIPResult.json is the file SaveRehabPlansToDB writes. Unlike most readers here,
                // a missing file is reported as an error and returns null.
                string filePath = GetAssetDataPath(true) + @"\CIPResult.json";
                if (!File.Exists(filePath))
                {
                    ServiceModule.ShowMsg("CIP output file doen't exist.", MessageCategory.Error, null);
                    return null;
                }

                // Read JSON data from file.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    //Desrialize the JSON data to the Rehab plan list.
                    return JsonConvert.DeserializeObject<List<RehabPlan>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read CIP output file.", MessageCategory.Error, null);
                return null;
            }
        }


        //ML
        //Get the load forecast result
        public List<DFModelResult> GetLoadForecastResult()
        {
            try
            {
                // Takes the data path through GetInstance() rather than this instance. A missing
                // output file is reported and gives null, as does a read or parse failure.
                string filePath = GetInstance().GetAssetDataPath(true) + @"\demand_forecast_modelresult.json";
                if (!File.Exists(filePath))
                {
                    ServiceModule.ShowMsg("Demand forecast output doen't exist.", MessageCategory.Error, null);
                    return null;
                }

                // Read JSON data from file.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    //Desrialize the JSON data to the demand forecast result list.
                    return JsonConvert.DeserializeObject<List<DFModelResult>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read demand forecast output.", MessageCategory.Error, null);
                return null;
            }
        }

        //Get the PFI result
        public List<PFI> GetPFIResult()
        {
            // Nothing here catches exceptions, so an unreadable file, a row PFI.FromCsv cannot
            // parse, or a non-numeric feature index reaches the caller. A missing file gives an
            // empty list, and the first CSV line is skipped as a header.
            string filePath = GetInstance().GetAssetDataPath(true) + @"\PFI.csv";
            List<PFI> pFIs = new List<PFI>();
            if (!File.Exists(filePath))
            {
                return pFIs;
            }

            // Read PFI data from file.
            List<PFI> inputFIs = File.ReadAllLines(filePath).Skip(1).Select(v => PFI.FromCsv(v)).ToList();

            // Map generic feature names (Feature0, Feature1...) to the attribute field names
            FailurePredictionInfo predictionInfo = GetInstance().AssetRegInfo.FailurePredictionInfo;
            // Without saved failure prediction settings, a default set built for a water or
            // non-water project supplies the attribute-to-index mapping.
            if (predictionInfo == null )
            {
                predictionInfo = new FailurePredictionInfo(GetInstance().AssetRegInfo.IsWater());
            }
            List<AttributeFeatureInfo> attributes = predictionInfo.AttributeFeatures;
            foreach (PFI inputFI in inputFIs)
            {
                // Rows with zero weight are dropped from the result.
                if (inputFI.Weight != 0)
                {
                    // Features containing the generic "Feature" token are renamed; any other
                    // feature name is kept as read, with its recommendation untouched.
                    if(inputFI.Feature.Contains("Feature"))
                    {
                        var strInd = StringHandling.TrimFirstToken(inputFI.Feature, "Feature");
                        // The text TrimFirstToken leaves must parse as an integer and is matched
                        // against each attribute's MLFieldIndex; a row whose index matches no
                        // attribute is dropped.
                        int nMLFldIndex = Convert.ToInt32(strInd);
                        var attribute = attributes.FirstOrDefault(attr => attr.MLFieldIndex == nMLFldIndex);
                        if (attribute !=  null)
                        {
                            // Matched rows take the attribute's field name, and their
                            // recommendation becomes "Inspect " followed by that name.
                            inputFI.Feature = attribute.FieldName;
                            inputFI.Recommendation = "Inspect " + attribute.FieldName;
                            pFIs.Add(inputFI);
                        }
                    }
                    else
                    {
                        pFIs.Add(inputFI);
                    }
                }
            }
            return pFIs;
        }
        //Get the anomaly detection result
        public List<ADModelResult> GetAnomalyDetectionResult()
        {
            try
            {
                // Follows the demand forecast reader: path through GetInstance(), and an error
                // message with null for a missing file or a failed read.
                string filePath = GetInstance().GetAssetDataPath(true) + @"\anomaly_detection_modelresult.json";
                if (!File.Exists(filePath))
                {
                    ServiceModule.ShowMsg("Anomaly detection output doen't exist.", MessageCategory.Error, null);
                    return null;
                }

                // Read JSON data from file.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    //Desrialize the JSON data to the anomaly detection result list.
                    return JsonConvert.DeserializeObject<List<ADModelResult>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read anomaly detection output.", MessageCategory.Error, null);
                return null;
            }
        }

        //Get timeseries forecast result
        public List<float> GetTSForecastResult()
        {
            try
            {
                // The file must hold a plain JSON array of numbers; a missing file or a parse
                // failure is reported and gives null.
                string filePath = GetInstance().GetAssetDataPath(true) + @"\timeseries_forecast_modelresult.json";
                if (!File.Exists(filePath))
                {
                    ServiceModule.ShowMsg("Timeseries forecast output doen't exist.", MessageCategory.Error, null);
                    return null;
                }

                // Read JSON data from file.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<float>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read timeseries forecast output.", MessageCategory.Error, null);
                return null;
            }
        }


        //Rehab Diagram
        //Get the R/R diagram result
        public List<ProcessInfo> GetRehabProcesses()
        {
            try
            {
                // Diagram processes default to an empty list when no file has been saved, and a
                // failed read shows a message and gives null.
                string filePath = GetAssetDataPath(true) + @"\RehabProcesses.json";
                if (!File.Exists(filePath))
                {
                    return new List<ProcessInfo>();
                }

                // Read JSON data from the file
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonData = sr.ReadToEnd();

                    // Deserialize the JSON back to a Rehab processes
                    return JsonConvert.DeserializeObject<List<ProcessInfo>>(jsonData);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read R&R diagram data.", MessageCategory.Error, null);
                return null;
            }
        }

        //Save the R/R diagram to DB
        public bool SaveRehabProcesses(List<ProcessInfo> pProcessInfos)
        {
            try
            {
                // Overwrites RehabProcesses.json, the file GetRehabProcesses reads.
                string filePath = GetAssetDataPath(true) + @"\RehabProcesses.json";

                // Serialize the dataset to JSON and write to a file
                string jsonData = JsonConvert.SerializeObject(pProcessInfos, Formatting.Indented);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R diagram data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        //Save the CIP rehab plans to DB
        public bool SaveRehabPlansToDB(List<RehabPlan> pRehabPlans)
        {
            // Writes CIPResult.json, the file GetOldRehabPlans reads, with Formatting.None, so the
            // plan list is stored without indentation on a single line.
            try
            {
                string filePath = GetAssetDataPath(true) + @"\CIPResult.json";

                // Serialize the dataset to JSON and write to a file
                string jsonData = JsonConvert.SerializeObject(pRehabPlans, Formatting.None);
                System.IO.File.WriteAllText(filePath, jsonData);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save CIP output file. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }


        //Risk matrix
        //Get the old verion of risk results
        public List<RiskResult> GetOldRiskResults()
        {
            // Loads every row of the RiskResults table from the database context into memory, with
            // no filter by asset type.
            CyneTraDbContext _dbContext = GetDBContext();
            return _dbContext.RiskResults.ToList();
        }


        /// <summary>
        /// Get risk results for the active asset type
        /// </summary>
        public List<RiskResult> GetRiskResults()
        {
            // Results come from the risk info of the active asset type rather than from the
            // database table used by GetOldRiskResults; null when that info is missing.
            RiskInfo riskInfo = GetRiskInfo(AssetRegInfo.GetActiveAssetType());
            if (riskInfo == null) return null;
            return riskInfo.RiskResults;
        }



    }
}
