/*
 * Loads and saves the asset service's data: machine learning model outputs, inspections, defect
 * codes, rehab costs and plans, FaultView pipes, rehab processes and risk results. Many readers
 * build a path under the asset data folder, deserialize a JSON list with Json.NET, and return null
 * after showing an error through ServiceModule when the file is missing or unreadable; some fall
 * back to built-in seed lists or an empty list instead. Each Save method overwrites the file that
 * a matching reader loads, so a save changes what later reads return. Dictionary helpers call the
 * list readers and key the results by asset or pipe id. Inspection and risk lookups cache their
 * info objects in m_pPipeInspInfo and m_pRiskInfo on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using CyneTra.EntityFrameworkCore;
using CyneTra.Core.Utl;
using Microsoft.EntityFrameworkCore;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using Unity.Resolution;
using Newtonsoft.Json;
using TelraTec.Model;
using CyneTra.Core.Rehab;
using System.IO;
using CyneTra.Core.Survey;
using CyneTra.Core.ML;
using Unity.Lifetime;
using System.Reflection;
using TelraTec;
using System.Reflection.Emit;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        #region 方法
        /// <summary>
        /// Writes one CSV row per input object. The public properties of the first element's
        /// runtime type give both the header and the columns for every row. Returns false without
        /// touching the file when the list is null or empty; otherwise it overwrites the file and
        /// returns true. File errors are not caught here and reach the caller.
        /// </summary>
        public bool ProduceMLInputCSVFile(List<MLModelInput> modelInput, string csvFile)
        {
            if(modelInput == null || modelInput.Count < 1) return false;

            // Holds the joined header line first and then each joined data row in turn.
            string delimiter = "";
            // Get the properties (column names) of the entity object.
            var columnNames = modelInput.First().GetType().GetProperties();

            // Write the column names to the CSV file.
            delimiter = String.Join(", ",
                columnNames.Select(prop => prop.Name));

            var csvData = new StringBuilder();
            // Write the field values to the CSV file.
            csvData.AppendLine(delimiter);
            foreach (var entityObject in modelInput)
            {
                // Values are joined with a comma and a space, and a null property value becomes an
                // empty string. For example, properties Id and Age with Id = 7 and Age = null give
                // the row "7, ". Column order follows GetProperties, which .NET does not promise
                // to be declaration order. Header and rows stay aligned because both use the same
                // columnNames array.
                delimiter = String.Join(", ",
                columnNames.Select(prop => (prop.GetValue(entityObject) ?? "").ToString()));

                csvData.AppendLine(delimiter);
            }

            // The whole text is built in memory first and written in one call, replacing any
            // existing file.
            File.WriteAllText(csvFile, csvData.ToString());

            return true;
        }

        /// <summary>
        /// Builds a random permutation by repeatedly picking a random remaining element and moving
        /// it to the result. The caller's list is consumed and is empty when this returns, so pass
        /// a copy if the original must be kept. Each call creates its own Random.
        /// </summary>
        private List<E> ShuffleList<E>(List<E> inputList)
        {
            List<E> randomList = new List<E>();

            Random r = new Random();
            int randomIndex = 0;
            while (inputList.Count > 0)
            {
                // Next's upper bound is exclusive, so the index always falls within the list's
                // current count.
                randomIndex = r.Next(0, inputList.Count); //Choose a random object in the list
                randomList.Add(inputList[randomIndex]);   //add it to the new random list
                inputList.RemoveAt(randomIndex);          //remove to avoid duplicates
            }

            return randomList; //return the new random list
        }
        /// <summary>
        /// Maps the registry's PredictionHorizon setting to a number of years. Ten is used both
        /// when AssetRegInfo is null and when the setting matches none of the listed cases.
        /// </summary>
        public int GetPredictHorizon()
        {
            int nHorizonYears = 10;
            if(AssetRegInfo != null)
            {
                switch (AssetRegInfo.PredictionHorizon)
                {
                    case PredictionHorizon.FiveYears:
                        nHorizonYears = 5;
                        break;
                    case PredictionHorizon.TenYears:
                        nHorizonYears = 10;
                        break;
                    case PredictionHorizon.FifteenYears:
                        nHorizonYears = 15;
                        break;
                    case PredictionHorizon.TwentyYears:
                        nHorizonYears = 20;
                        break;
                    case PredictionHorizon.ThirtyYears:
                        nHorizonYears = 30;
                        break;
                }
            }

            return nHorizonYears;
        }
        /// <summary>
        /// Starts from the registry's pipe asset type and lets the failure prediction settings
        /// override it when they exist. AssetRegInfo must be non-null, because it is dereferenced
        /// before any check.
        /// </summary>
        public int GetMLPredictionAssetType()
        {
            int nAssetType = AssetRegInfo.GetPipeAssetType();
            if (AssetRegInfo.FailurePredictionInfo != null)
            {
                nAssetType = AssetRegInfo.FailurePredictionInfo.AssetType;
            }

            return nAssetType;
        }
       
        /// <summary>
        /// Reads failure prediction results from ModelResult.json in the asset data folder resolved
        /// through GetInstance(). Returns null when the file is missing or when reading or parsing
        /// fails. bShouldMsg only silences the missing-file message; a read or parse failure always
        /// shows one.
        /// </summary>
        public List<ModelResult> GetMLPredictionData(bool bShouldMsg = true)
        {
            try
            {
                string sFile = GetInstance().GetAssetDataPath(true) + "\\ModelResult.json";

                if (!File.Exists(sFile))
                {
                    if (bShouldMsg)
                        ServiceModule.ShowMsg("Failure prediction output file doen't exist.", MessageCategory.Error);
                    
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<ModelResult>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read failure prediction output.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Indexes the prediction results by AssetId, and a later result with the same id replaces
        /// the earlier one. Returns null when there are no results, so callers must check before a
        /// lookup. The read uses the default bShouldMsg, so a missing file shows an error.
        /// </summary>
        public Dictionary<string, TelraTec.Model.ModelResult> GetMLPredictionDictionary()
        {
            List<ModelResult> pMLPredictions = GetMLPredictionData();
            if (pMLPredictions == null || pMLPredictions.Count < 1) return null;
            
            Dictionary<string, TelraTec.Model.ModelResult> pPredictionDict = new Dictionary<string, TelraTec.Model.ModelResult>();
            foreach (var p in pMLPredictions)
            {
                pPredictionDict[p.AssetId] = p;
            }

            return pPredictionDict;
        }

        /// <summary>
        /// Returns null for water assets and when no manhole inspection info exists. With
        /// bActiveOnly, only inspections whose Active flag is set are returned, in a new list. If
        /// bActiveOnly is false or the inspection list is null or empty, the info's own list is
        /// returned unfiltered.
        /// </summary>
        public List<CyneTra.Core.Survey.ManholeInspection> GetManholeInspectionData(bool bActiveOnly = true)
        {
            //ManholeInspection only support wastewater
            if (AssetRegInfo.IsWater()) return null;

            ManholeInspectionInfo pInfo = GetManholeInspectionInfo();
            if (pInfo == null) return null;

            // The count check sends an empty list to the unfiltered branch, so the result is that
            // same empty list rather than a new one.
            if (bActiveOnly && pInfo.Inspections != null && pInfo.Inspections.Count > 0)
            {
                return pInfo.Inspections.Where(p => p.Active).ToList();
            }
            else
            {
                return pInfo.Inspections; //Not filtered
            }
        }

        /// <summary>
        /// Returns null for water assets and when no info exists, as the manhole version does. Here
        /// any non-null list is filtered to active inspections when bActiveOnly is set, so an empty
        /// list yields a new empty list, and a null list is returned as null.
        /// </summary>
        public List<Inspection> GetPipeInspectionData(bool bActiveOnly = true)
        {
            //PipeInspection isn't supported for water
            if (AssetRegInfo.IsWater()) return null;

            PipeInspectionInfo pInfo = GetPipeInspectionInfo();
            if (pInfo == null) return null;

            if (bActiveOnly && pInfo.Inspections != null)
            {
                return pInfo.Inspections.Where(p => p.Active).ToList();
            }
            else
            {
                return pInfo.Inspections; //Not filtered
            }
        }

        /// <summary>
        /// Keys manhole inspections by AssetId, skipping entries with a null or empty id; a later
        /// entry replaces an earlier one with the same id. Returns null rather than an empty
        /// dictionary when there is nothing to index.
        /// </summary>
        public Dictionary<string, CyneTra.Core.Survey.ManholeInspection> GetManholeInspectionDictionary(bool bActiveOnly = true)
        {
            List<ManholeInspection> pInspections = GetManholeInspectionData(bActiveOnly);
            if (pInspections == null || pInspections.Count < 1) return null;

            Dictionary<string, ManholeInspection> pDict = new Dictionary<string, ManholeInspection>();
            foreach (var p in pInspections)
            {
                if(String.IsNullOrEmpty(p.AssetId)) continue;

                pDict[p.AssetId] = p;
            }

            return pDict;
        }

        /// <summary>
        /// Groups pipe inspections by PipeID and keeps each pipe's inspections in their original
        /// order. Entries whose PipeID is null, empty or whitespace are skipped, and null is
        /// returned when there are no inspections. For example, inspections A and C on pipe P1 and
        /// B on pipe P2 give P1 mapped to [A, C] and P2 mapped to [B].
        /// </summary>
        public Dictionary<string, List<CyneTra.Core.Survey.Inspection>> GetPipeInspectionDictionary(bool bActiveOnly = true)
        {
            List<Inspection> pInspections = GetPipeInspectionData(bActiveOnly);
            if (pInspections == null || pInspections.Count < 1) return null;

            Dictionary<string, List<Inspection>> pDict = new Dictionary<string, List<Inspection>>();
            foreach (var p in pInspections)
            {
                if (String.IsNullOrWhiteSpace(p.PipeID)) continue;

                if (!pDict.ContainsKey(p.PipeID))
                    pDict[p.PipeID] = new List<Inspection>();

                if (pDict[p.PipeID] == null) pDict[p.PipeID] = new List<Inspection>();
                pDict[p.PipeID].Add(p);
            }

            return pDict;
        }

        /// <summary>
        /// Loads every row of the Inspections table into memory, with no filtering by asset type or
        /// Active flag.
        /// </summary>
        public List<Inspection> GetInspectionData()
        {
            CyneTraDbContext dBContext = GetDBContext();

            return dBContext.Inspections.ToList();
        }

        /// <summary>
        /// Loads every row of the Conditions table into memory, with no filtering.
        /// </summary>
        public List<Condition> GetConditionData()
        {
            CyneTraDbContext dBContext = GetDBContext();

            return dBContext.Conditions.ToList();
        }

        /// <summary>
        /// Loads the pipe inspection info once into m_pPipeInspInfo, and later calls reuse that
        /// object instead of loading again. A null load is not cached, so the next call tries
        /// again. Returns the first inspection with a matching InspectionID, or null.
        /// </summary>
        public Inspection? GetInspectionByID(long nID)
        {
            if (m_pPipeInspInfo == null)
            {
                m_pPipeInspInfo = GetPipeInspectionInfo();
            }

            if (m_pPipeInspInfo == null) return null;

            if (m_pPipeInspInfo.Inspections == null || m_pPipeInspInfo.Inspections.Count < 1) return null;

            Inspection pInspection = m_pPipeInspInfo.Inspections.FirstOrDefault(p => p.InspectionID == nID);
            return pInspection;
        }

        /// <summary>
        /// Shares the m_pPipeInspInfo cache with GetInspectionByID. PipeID is compared with ==, so
        /// the match is exact and case-sensitive.
        /// </summary>
        public Inspection? GetInspectionByPipeID(string sPipeID)
        {
            if (m_pPipeInspInfo == null)
            {
                m_pPipeInspInfo = GetPipeInspectionInfo();
            }

            if (m_pPipeInspInfo == null) return null;

            if (m_pPipeInspInfo.Inspections == null || m_pPipeInspInfo.Inspections.Count < 1) return null;

            // When a pipe has several inspections, the first active one wins; if none is active,
            // the first in list order wins. For example, if a pipe has X (inactive), Y (active)
            // and Z (active), Y is returned, and if all three are inactive, X is returned.
            var inspections = m_pPipeInspInfo.Inspections.Where(p => p.PipeID == sPipeID).ToList();
            if (inspections == null || inspections.Count < 1) return null;
            else if (inspections.Count > 1)
            {
                if (inspections.Any(p => p.Active)) return inspections.FirstOrDefault(p => p.Active);
                else return inspections[0];
            }
            else return inspections[0];
        }

        /// <summary>
        /// Reads a JSON list of defect codes from the given path. Shows an error and returns null
        /// when the file is missing or cannot be read or parsed, and does not fall back to built-in
        /// codes.
        /// </summary>
        public List<DefectCode> GetDefectCodes(string sFile)
        {
            try
            {
                if (!File.Exists(sFile))
                {
                    ServiceModule.ShowMsg("Defect code file doen't exist.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<DefectCode>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read defect code file.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// A DefectCodes.json in this asset type's folder takes precedence, and SaveDefectCodeToDB
        /// writes that same file. Without it, the built-in seeds are used: MACP seeds for asset
        /// type 0 and PACP seeds for every other type. If the file exists but cannot be read, the
        /// result is null, not the seeds.
        /// </summary>
        public List<DefectCode> GetDefectCodes(int nAssetType)
        {
            string sFile = Path.Combine(GetAssetDataPath(nAssetType, true), "DefectCodes.json");

            //if the defect codes are defined in the asset data folder
            if (System.IO.File.Exists(sFile))
            {
                return GetDefectCodes(sFile);
            }

            //otherwise use the built-in defect codes
            else
            {
                if (nAssetType == 0) //MACP
                    return DefectCode.GetMACPSeeds();
                else
                    return DefectCode.GetPACPSeeds();
            }
        }

        /// <summary>
        /// Never returns null; a failed load gives an empty dictionary. Codes with a null or empty
        /// Code are skipped, and a repeated Code keeps the last definition.
        /// </summary>
        public Dictionary<string, DefectCode> GetDefectCodeDictionary(int nAssetType)
        {
            Dictionary<string, DefectCode> pDict = new Dictionary<string, DefectCode>();

            List<DefectCode> pDefectCodes = GetDefectCodes(nAssetType);
            if(pDefectCodes != null)
            {
                foreach (var p in pDefectCodes)
                {
                    if(String.IsNullOrEmpty(p.Code)) continue;

                    pDict[p.Code] = p;
                }
            }
            
            return pDict;
        }

        /// <summary>
        /// Serializes the list as indented JSON into DefectCodes.json for the asset type and
        /// overwrites any previous file. From then on, GetDefectCodes(int) reads this file instead
        /// of the built-in seeds. Any exception, including one from path resolution, shows the
        /// message and returns false.
        /// </summary>
        public bool SaveDefectCodeToDB(List<DefectCode> pDefectCodes, int nAssetType)
        {
            try
            {
                string sFile = Path.Combine(GetAssetDataPath(nAssetType, true), "DefectCodes.json");

                var jsonText = JsonConvert.SerializeObject(pDefectCodes, Formatting.Indented);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save defect code data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds the rehab action choices. "No Action" always comes first, followed by each
        /// distinct non-empty cost Name in the order it first appears. For example, costs named
        /// Lining, Replace, Lining and "" give No Action, Lining, Replace. A cost that is already
        /// named "No Action" is not repeated. Returns null when there is no registry or no cost
        /// entries for the active asset type.
        /// </summary>
        public List<string> GetRehabActionList()
        {
            AssetRegInfo pAssetInfo = AssetRegInfo;
            if (pAssetInfo == null) return null;

            List<RehabCost> pRRCosts = GetRehabCosts(pAssetInfo.GetActiveAssetType());
            if(pRRCosts == null || pRRCosts.Count < 1) return null;

            List<string> pActions = new List<string>();
            pActions.Add("No Action");
            foreach (var p in pRRCosts)
            {
                if (string.IsNullOrEmpty(p.Name)) continue;

                if (pActions.Contains(p.Name))
                {
                    continue;
                }
                else
                {
                    pActions.Add(p.Name);
                }
            }

            return pActions;
        }

        /// <summary>
        /// Reloads the FaultView file on every call, then returns the first pipe whose PipeID
        /// matches exactly, or null.
        /// </summary>
        public FaultViewPipe? GetFaultViewPipeByPipeID(string sPipeID)
        {
            List<FaultViewPipe> pFaultViewPipes = GetFaultViewPipes();

            if (pFaultViewPipes == null || pFaultViewPipes.Count < 1) return null;

            FaultViewPipe pFaultViewPipe = pFaultViewPipes.FirstOrDefault(p => p.PipeID == sPipeID);
            return pFaultViewPipe;
        }

        /// <summary>
        /// A missing file is not treated as an error: an empty list is returned without a message.
        /// Only a read or parse failure shows a message and returns null.
        /// </summary>
        public List<FaultViewPipe> GetFaultViewPipes()
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\FaultViewPipes.json";

                if (!File.Exists(sFile))
                {
                    return new List<FaultViewPipe>();
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<FaultViewPipe>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read FaultView data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Overwrites FaultViewPipes.json, the file GetFaultViewPipes reads, with indented JSON.
        /// </summary>
        public bool SaveFaultViewDataToDB(List<FaultViewPipe> pFaultViewPipes)
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\FaultViewPipes.json";

                var jsonText = JsonConvert.SerializeObject(pFaultViewPipes, Formatting.Indented);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save FaultView data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads RRCostTable.json from the folder given by GetAssetDataPath(true), which
        /// SaveRehabCostToDB without an asset type writes. A missing file gives the built-in cost
        /// seeds; an unreadable file gives null after a message.
        /// </summary>
        public List<CyneTra.Core.Rehab.RehabCost> GetRehabCosts()
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\RRCostTable.json";
                if (!File.Exists(sFile))
                {
                    return RehabCost.GetRehabCostSeeds();
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RehabCost>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read R&R cost data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads the cost table for one asset type and pairs with SaveRehabCostToDB(list,
        /// nAssetType). When the file is missing, manhole cost seeds are used only if the registry
        /// exists, is not water and the type is 0. Every other case, including a null registry,
        /// gets the general seeds.
        /// </summary>
        public List<CyneTra.Core.Rehab.RehabCost> GetRehabCosts(int nAssetType)
        {
            try
            {
                string sFile = Path.Combine(GetAssetDataPath(nAssetType, true), "RRCostTable.json");
                if (!File.Exists(sFile))
                {
                    if (AssetRegInfo != null && !AssetRegInfo.IsWater() && nAssetType == 0)
                        return RehabCost.GetManholeRehabCostSeeds();
                    else
                        return RehabCost.GetRehabCostSeeds();
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RehabCost>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read R&R cost data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Overwrites RRCostTable.json in the asset type's folder, and GetRehabCosts(nAssetType)
        /// then reads it in place of the seeds.
        /// </summary>
        public bool SaveRehabCostToDB(List<RehabCost> pRehabCosts, int nAssetType)
        {
            try
            {
                string sFile = Path.Combine(GetAssetDataPath(nAssetType, true), "RRCostTable.json");

                var jsonText = JsonConvert.SerializeObject(pRehabCosts, Formatting.Indented);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R cost data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the file that GetRehabCosts() without an asset type reads.
        /// </summary>
        public bool SaveRehabCostToDB(List<RehabCost> pRehabCosts)
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\RRCostTable.json";

                var jsonText = JsonConvert.SerializeObject(pRehabCosts, Formatting.Indented);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R cost data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns null when GetRehabInfo finds nothing for the name; otherwise returns the info's
        /// RehabPlans, which can itself be null.
        /// </summary>
        public List<RehabPlan> GetRehabPlans(string sName)
        {
            RehabInfo pAssetInfo = GetRehabInfo(sName);
            if(pAssetInfo == null) return null;

            return pAssetInfo.RehabPlans;
        }

        /// <summary>
        /// Returns null when no rehab info exists for the asset type; otherwise returns its
        /// RehabPlans.
        /// </summary>
        public List<RehabPlan> GetRehabPlans(int nAssetType)
        {
            RehabInfo pAssetInfo = GetRehabInfo(nAssetType);
            if (pAssetInfo == null) return null;

            return pAssetInfo.RehabPlans;
        }

        /// <summary>
        /// Keys plans by AssetId, and a later plan for the same asset replaces the earlier one.
        /// Returns null when there are no plans.
        /// </summary>
        public Dictionary<string, RehabPlan> GetRehabPlanDictionary(int nAssetType)
        {
            List<RehabPlan> pPlans = GetRehabPlans(nAssetType);
            if(pPlans == null || pPlans.Count < 1) return null;

            Dictionary<string, RehabPlan> pPlanDict = new Dictionary<string, RehabPlan>();
            foreach (var p in pPlans)
            {
                pPlanDict[p.AssetId] = p;
            }

            return pPlanDict;
        }

        /// <summary>
        /// Reads CIPResult.json, the file SaveRehabPlansToDB writes. Shows an error and returns
        /// null when the file is missing or unreadable.
        /// </summary>
        public List<CyneTra.Core.Rehab.RehabPlan> GetOldRehabPlans()
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\CIPResult.json";
                if (!File.Exists(sFile))
                {
                    ServiceModule.ShowMsg("CIP output file doen't exist.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RehabPlan>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read CIP output file.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Resolves the folder through GetInstance(), like the prediction reader. A missing or
        /// unreadable file gives null after an error message.
        /// </summary>
        public List<DFModelResult> GetLoadForecastResult()
        {
            try
            {
                string sFile = GetInstance().GetAssetDataPath(true) + "\\demand_forecast_modelresult.json";
                if (!File.Exists(sFile))
                {
                    ServiceModule.ShowMsg("Demand forecast output doen't exist.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<DFModelResult>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read demand forecast output.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads PFI.csv, skips its header line and parses each remaining line with PFI.FromCsv; a
        /// missing file gives an empty list. Rows with zero weight are dropped. A row whose Feature
        /// holds the token "Feature" is renamed to the field of the attribute with the matching
        /// MLFieldIndex and given an "Inspect ..." recommendation, and it is dropped when no
        /// attribute matches. Other rows are kept unchanged.
        /// </summary>
        public List<PFI> GetPFIResult()
        {
            string sFile = GetInstance().GetAssetDataPath(true) + "\\PFI.csv";
            List<PFI> pFeatures = new List<PFI>();
            if (!File.Exists(sFile)) return pFeatures;

            var outFeatures = File.ReadAllLines(sFile).Skip(1).Select(v => PFI.FromCsv(v)).ToList();

            // When no failure prediction settings are stored, a default FailurePredictionInfo
            // built for the registry's water flag supplies the attribute list.
            // GetInstance().AssetRegInfo must be non-null here.
            FailurePredictionInfo pInfo = GetInstance().AssetRegInfo.FailurePredictionInfo;
            if(pInfo == null)
            {
                pInfo = new FailurePredictionInfo(GetInstance().AssetRegInfo.IsWater());
            }
            List<AttributeFeatureInfo> pAttrList = pInfo.AttributeFeatures;

            foreach (var p in outFeatures)
            {
                if (p.Weight == decimal.Zero) continue;

                // string.Contains does an ordinal, case-sensitive check, so "feature" in lower
                // case takes the other branch.
                if (p.Feature.Contains("Feature"))
                {
                    // The text left after trimming the "Feature" token must parse as an integer;
                    // otherwise Convert.ToInt32 throws, and nothing in this method catches it. For
                    // example, if trimming "Feature3" leaves "3" and an attribute has MLFieldIndex
                    // 3 and FieldName Material, the row becomes Feature = Material with
                    // Recommendation "Inspect Material".
                    string sIdx = StringHandling.TrimFirstToken(p.Feature, "Feature");
                    int nMLFldIndex = Convert.ToInt32(sIdx);
                    var pAttr = pAttrList.FirstOrDefault(attr => attr.MLFieldIndex == nMLFldIndex);
                    if (pAttr != null)
                    {
                        p.Feature = pAttr.FieldName;
                        p.Recommendation = "Inspect " + pAttr.FieldName;

                        pFeatures.Add(p);
                    }
                }
                else
                {
                    pFeatures.Add(p);
                }
            }

            return pFeatures;
        }

        /// <summary>
        /// Reads anomaly detection results and handles a missing or unreadable file the same way as
        /// the demand forecast reader.
        /// </summary>
        public List<ADModelResult> GetAnomalyDetectionResult()
        {
            try
            {
                string sFile = GetInstance().GetAssetDataPath(true) + "\\anomaly_detection_modelresult.json";
                if (!File.Exists(sFile))
                {
                    ServiceModule.ShowMsg("Anomaly detection output doen't exist.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<ADModelResult>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read anomaly detection output.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads the time series forecast as a plain JSON array of numbers; a missing or unreadable
        /// file gives null after a message.
        /// </summary>
        public List<float> GetTSForecastResult()
        {
            try
            {
                string sFile = GetInstance().GetAssetDataPath(true) + "\\timeseries_forecast_modelresult.json";
                if (!File.Exists(sFile))
                {
                    ServiceModule.ShowMsg("Timeseries forecast output doen't exist.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<float>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read timeseries forecast output.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// A missing RehabProcesses.json gives an empty list without a message, and a read or parse
        /// failure gives null after a message. SaveRehabProcesses writes this file.
        /// </summary>
        public List<CyneTra.Core.Rehab.ProcessInfo> GetRehabProcesses()
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\RehabProcesses.json";
                if (!File.Exists(sFile))
                {
                    return new List<CyneTra.Core.Rehab.ProcessInfo>();
                }

                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<CyneTra.Core.Rehab.ProcessInfo>>(json);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read R&R diagram data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Overwrites RehabProcesses.json with indented JSON; any failure shows the exception
        /// message and returns false.
        /// </summary>
        public bool SaveRehabProcesses(List<CyneTra.Core.Rehab.ProcessInfo> pProcessInfos)
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\RehabProcesses.json";

                var jsonText = JsonConvert.SerializeObject(pProcessInfos, Formatting.Indented);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save R&R diagram data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes CIPResult.json without indentation, and GetOldRehabPlans reads this file back.
        /// Any failure shows the exception message and returns false.
        /// </summary>
        public bool SaveRehabPlansToDB(List<RehabPlan> pRehabPlans)
        {
            try
            {
                string sFile = GetAssetDataPath(true) + "\\CIPResult.json";

                var jsonText = JsonConvert.SerializeObject(pRehabPlans, Formatting.None);
                File.WriteAllText(sFile, jsonText);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save CIP output file. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads every row of the RiskResults database table. GetRiskResults takes its results from
        /// an asset type's RiskInfo instead.
        /// </summary>
        public List<CyneTra.Core.Risk.RiskResult> GetOldRiskResults()
        {
            CyneTraDbContext DB = GetDBContext();
            var riskResults = DB.RiskResults.ToList();
            return riskResults;
        }

        /// <summary>
        /// Uses the registry's active asset type, so AssetRegInfo must be non-null.
        /// </summary>
        public List<CyneTra.Core.Risk.RiskResult> GetRiskResults()
        {
            RiskInfo pRiskInfo = GetRiskInfo(AssetRegInfo.GetActiveAssetType());
            if(pRiskInfo == null) return null;

            return pRiskInfo.RiskResults;
        }

        public List<CyneTra.Core.Risk.RiskResult> GetRiskResults(int nAssetType)
        {
            RiskInfo pRiskInfo = GetRiskInfo(nAssetType);
            if (pRiskInfo == null) return null;

            return pRiskInfo.RiskResults;
        }

        /// <summary>
        /// Both out lists are set to null first, so they are assigned on every early return. The
        /// risk info is loaded once through GetRiskInfo() and cached in m_pRiskInfo; a null load is
        /// retried on the next call. The COF and LOF lists are only handed out when results exist.
        /// Returns the first result whose AssetId matches exactly, or null.
        /// </summary>
        public RiskResult GetRiskResult(out List<string> pCOFInfos, out List<string> pLOFInfos, string sAssetID)
        {
            pCOFInfos = null;
            pLOFInfos = null;
            
            if (m_pRiskInfo == null)
                m_pRiskInfo = GetRiskInfo();

            if (m_pRiskInfo == null) return null;

            if (m_pRiskInfo.RiskResults == null || m_pRiskInfo.RiskResults.Count < 1) return null;

            //Get COF, LOF indices
            pCOFInfos = m_pRiskInfo.COFList;
            pLOFInfos = m_pRiskInfo.LOFList;

            RiskResult pRiskResult = m_pRiskInfo.RiskResults.FirstOrDefault(p => p.AssetId == sAssetID);
            return pRiskResult;
        }
        #endregion
    }
}
