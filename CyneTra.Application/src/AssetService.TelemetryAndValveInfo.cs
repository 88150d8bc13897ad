/*
 * Stores per-asset settings as JSON files under the folder returned by GetAssetDataPath, one file
 * per settings type; valve criticality and pipe outage data go in their own subfolders. Each Get
 * method builds a file path. When the path or file is absent it returns a seed, a new empty object
 * or null; otherwise it deserializes the file with Newtonsoft.Json. Each Save method serializes
 * its argument and overwrites the file that the matching Get method reads. Most methods catch
 * exceptions, report them through ServiceModule.ShowMsg and return null or false instead of
 * throwing.
 */
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        /// <summary>
        /// Returns the telemetry source list, falling back to GetTelemetryDataSourceSeeds when
        /// there is no data folder or file. A loaded list is topped up with required parameters so
        /// callers always find those rows.
        /// </summary>
        public List<TelemetryDataSourceInfo> GetTelemetryDatasources()
        {
            try
            {
                // With no registration info the asset is treated as water, so the water seeds and
                // water parameters apply.
                bool bIsWater = (AssetRegInfo == null || AssetRegInfo.IsWater());
                string sDataPath = GetAssetDataPath(false);
                // Passing false means an empty result is possible, and it is read as "no asset
                // folder yet"; seeds are returned without touching the disk.
                if (string.IsNullOrEmpty(sDataPath)) return TelemetryDataSourceInfo.GetTelemetryDataSourceSeeds(bIsWater);
                string sJsonFilePath = sDataPath + "\\TelemetryDatasources.json";
                if (!File.Exists(sJsonFilePath)) return TelemetryDataSourceInfo.GetTelemetryDataSourceSeeds(bIsWater);

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();
                    var scadaList = JsonConvert.DeserializeObject<List<TelemetryDataSourceInfo>>(json);
                    // Adds any missing required parameter with an empty URL, keeping existing rows
                    // as stored. For example, a water file holding only "Level" and "Status" comes
                    // back with "Pump Speed" and "Valve Settings" appended.
                    if (bIsWater)
                    {
                        if (!scadaList.Any(p => p.Parameter == "Level")) scadaList.Add(new TelemetryDataSourceInfo { Parameter = "Level", URL = "" });
                        if (!scadaList.Any(p => p.Parameter == "Status")) scadaList.Add(new TelemetryDataSourceInfo { Parameter = "Status", URL = "" });
                        if (!scadaList.Any(p => p.Parameter == "Pump Speed")) scadaList.Add(new TelemetryDataSourceInfo { Parameter = "Pump Speed", URL = "" });
                        if (!scadaList.Any(p => p.Parameter == "Valve Settings")) scadaList.Add(new TelemetryDataSourceInfo { Parameter = "Valve Settings", URL = "" });
                    }
                    else
                    {
                        // Non-water assets need only the node total inflow row, added with a
                        // description when absent.
                        if (!scadaList.Any(p => p.Parameter == "TotalInflow")) scadaList.Add(new TelemetryDataSourceInfo { Parameter = "TotalInflow", Description = "Node Total Inflow", URL = "" });
                    }
                    return scadaList;
                }
            }
            catch (Exception pEx)
            {
                // Null here signals a read or parse failure, which differs from the seed list
                // returned for a missing file.
                ServiceModule.ShowMsg("Could not read SCADA datasource information.");
                return null;
            }
        }

        /// <summary>
        /// Writes the whole list as indented JSON, replacing any earlier file. Returns false after
        /// showing the error message when the write fails.
        /// </summary>
        public bool SaveTelemetryDatasourcesToDB(List<TelemetryDataSourceInfo> pList)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\TelemetryDatasources.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pList, Formatting.Indented);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save SCADA datasource information data. " + pEx.Message);
                return false;
            }
        }

        public bool SaveFaultViewSoringsToDB(Core.Survey.FaultViewScoring pFVScoring)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\FaultViewScorings.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pFVScoring, Formatting.Indented);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save DDM Scoring. " + pEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike GetTelemetryDatasources, this uses the default GetAssetDataPath call and does not
        /// check for an empty path before building the file name.
        /// </summary>
        public Core.Survey.FaultViewScoring GetFaultViewSorings()
        {
            try
            {
                string sDataPath = GetAssetDataPath();
                string sJsonFilePath = sDataPath + "\\FaultViewScorings.json";
                // A missing file yields the seed scoring rather than null.
                if (!File.Exists(sJsonFilePath)) return Core.Survey.FaultViewScoring.GetFaultViewScoringSeeds();

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<Core.Survey.FaultViewScoring>(json);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read DDM Scoring.");
                return null;
            }
        }

        /// <summary>
        /// Serialized without indentation, unlike the telemetry and scoring files.
        /// </summary>
        public bool SavePZAInfoToDB(PZAInfo pPZAInfo)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\PressureZoneAnalysisInfo.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pPZAInfo);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not Pressure Zone Analysis data. " + pEx.Message);
                return false;
            }
        }

        /// <summary>
        /// A missing folder or file yields a new empty PZAInfo, so callers get null only when
        /// reading or parsing fails.
        /// </summary>
        public PZAInfo GetPZAInfo()
        {
            try
            {
                string sDataPath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sDataPath)) return new PZAInfo();
                string sJsonFilePath = sDataPath + "\\PressureZoneAnalysisInfo.json";
                if (!File.Exists(sJsonFilePath)) return new PZAInfo();

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<PZAInfo>(json);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read Pressure Zone Analysis data.");
                return null;
            }
        }

        public bool SaveValvePrioritizationInfoToDB(ValvePrioritizationInfo pDataInfo)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\ValvePrioritizationInfo.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pDataInfo);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save Valve Prioritization data. " + pEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when nothing has been saved and when reading fails, so callers cannot
        /// tell those two cases apart from the result.
        /// </summary>
        public ValvePrioritizationInfo GetValvePrioritizationInfo()
        {
            try
            {
                string sDataPath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sDataPath)) return null;
                string sJsonFilePath = sDataPath + "\\ValvePrioritizationInfo.json";
                if (!File.Exists(sJsonFilePath)) return null;

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();

                    return JsonConvert.DeserializeObject<ValvePrioritizationInfo>(json);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read Valve Prioritization data.");
                return null;
            }
        }

        /// <summary>
        /// Builds the JSON by hand in a fixed property order: PoundInfos, ValvePoundInfos,
        /// PipePoundInfos, GISExportSettings, BreakConsequenceOption, ModelInfo. Each element is
        /// serialized straight into the open file. There is no try/catch here, so any exception
        /// reaches the caller.
        /// </summary>
        public void SaveValveCriticalityInfoToDB(ValveCriticalityInfo pDataInfo)
        {
            string sJsonPath = GetValveCriticalityDataPath() + "\\ValveCriticalityInfo.json"; // create if not exist

            using (StreamWriter file = File.CreateText(sJsonPath))
            using (JsonTextWriter writer = new JsonTextWriter(file))
            {
                writer.Formatting = Formatting.None;
                writer.WriteStartObject();

                // PoundInfos (array)
                writer.WritePropertyName("PoundInfos");
                writer.WriteStartArray();
                // A null list still produces an empty array, so the file holds [] rather than null
                // for this property.
                if (pDataInfo.PoundInfos != null)
                {
                    foreach (var poundInfo in pDataInfo.PoundInfos)
                    {
                        JsonSerializer.CreateDefault().Serialize(writer, poundInfo);
                    }
                }
                writer.WriteEndArray();

                // ValvePoundInfos (dictionary)
                writer.WritePropertyName("ValvePoundInfos");
                writer.WriteStartObject();
                if (pDataInfo.ValvePoundInfos != null)
                {
                    foreach (var kvp in pDataInfo.ValvePoundInfos)
                    {
                        // Each dictionary key becomes a JSON property name and its value the
                        // serialized object, for example {"V1": {...}}; a null dictionary is
                        // written as {}.
                        writer.WritePropertyName(kvp.Key);
                        JsonSerializer.CreateDefault().Serialize(writer, kvp.Value);
                    }
                }
                writer.WriteEndObject();

                // PipePoundInfos (dictionary)
                writer.WritePropertyName("PipePoundInfos");
                writer.WriteStartObject();
                if (pDataInfo.PipePoundInfos != null)
                {
                    foreach (var kvp in pDataInfo.PipePoundInfos)
                    {
                        writer.WritePropertyName(kvp.Key);
                        JsonSerializer.CreateDefault().Serialize(writer, kvp.Value);
                    }
                }
                writer.WriteEndObject();

                // GISExportSettings (single object)
                writer.WritePropertyName("GISExportSettings");
                // These single objects are written as-is, so a null property is stored as JSON
                // null.
                JsonSerializer.CreateDefault().Serialize(writer, pDataInfo.GISExportSettings);

                // BreakConsequenceOption (single object)
                writer.WritePropertyName("BreakConsequenceOption");
                JsonSerializer.CreateDefault().Serialize(writer, pDataInfo.BreakConsequenceOption);

                // ModelInfo (single object)
                writer.WritePropertyName("ModelInfo");
                JsonSerializer.CreateDefault().Serialize(writer, pDataInfo.ModelInfo);

                // Closes the root object opened at the start; the using blocks then close the
                // file.
                writer.WriteEndObject();
                writer.Flush();
            }
        }

        /// <summary>
        /// Returns "&lt;asset folder&gt;\ValveCriticalityData", or "" when there is no asset
        /// folder. With bAutoCreate false the path is returned even if the folder does not exist,
        /// so callers must check for the file themselves.
        /// </summary>
        public string GetValveCriticalityDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath)) return "";
            string sJsonPath = Path.Combine(sDataPath, "ValveCriticalityData");
            if (!Directory.Exists(sJsonPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(sJsonPath);
            }
            return sJsonPath;
        }

        public ValveCriticalityInfo GetValveCriticalityInfo()
        {
            try
            {
                // Passes true, so reading can create the data and criticality folders as a side
                // effect. A missing file still yields null.
                string sJsonPath = GetValveCriticalityDataPath(true) + "\\ValveCriticalityInfo.json";
                if (!File.Exists(sJsonPath)) return null;

                using (var file = new StreamReader(sJsonPath))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    // Deserializes directly from the stream reader instead of loading the whole
                    // text first, as the hand-written writer above streams it out.
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<ValveCriticalityInfo>(reader);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read Valve Criticality data. " + pEx.Message);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as GetValveCriticalityDataPath, for the "PipeOutageData" subfolder.
        /// </summary>
        public string GetPipeOutageDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath)) return "";
            string sJsonPath = Path.Combine(sDataPath, "PipeOutageData");
            if (!Directory.Exists(sJsonPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(sJsonPath);
            }
            return sJsonPath;
        }

        public PipeOutageInfo GetPipeOutageInfo()
        {
            try
            {
                // Passes false, so a read never creates folders; a missing folder or file yields
                // null.
                string sDataPath = GetPipeOutageDataPath(false);
                if (string.IsNullOrEmpty(sDataPath)) return null;
                string sJsonFilePath = sDataPath + "\\PipeOutageInfo.json";
                if (!File.Exists(sJsonFilePath)) return null;
                using (var file = new StreamReader(sJsonFilePath))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<PipeOutageInfo>(reader);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read Pipe Outage data. " + pEx.Message);
                return null;
            }
        }

        public bool SavePipeOutageInfoToDB(PipeOutageInfo pDataInfo)
        {
            try
            {
                // The default path call is used here; where the file lands depends on
                // GetPipeOutageDataPath's default of true.
                string sDataPath = GetPipeOutageDataPath() + "\\PipeOutageInfo.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pDataInfo);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save Pipe Outage data. " + pEx.Message);
                return false;
            }
        }

        public bool SaveHyperlinkInfoToDB(HyperlinkInfo pDataInfo)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\HyperlinkInfo.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pDataInfo);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save hyperlink data. " + pEx.Message);
                return false;
            }
        }

        /// <summary>
        /// A missing file yields a new empty HyperlinkInfo, while a read failure yields null.
        /// </summary>
        public HyperlinkInfo GetHyperlinkInfo()
        {
            try
            {
                string sDataPath = GetAssetDataPath();
                string sJsonFilePath = sDataPath + "\\HyperlinkInfo.json";
                if (!File.Exists(sJsonFilePath)) return new HyperlinkInfo();

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<HyperlinkInfo>(json);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read Hyperlink data.");
                return null;
            }
        }

        public bool SaveCustomUnitInfoToDB(CustomUnitInfo pDataInfo)
        {
            try
            {
                string sDataPath = GetAssetDataPath() + "\\CustomUnitInfo.json"; // create if not exist
                string json = JsonConvert.SerializeObject(pDataInfo);
                File.WriteAllText(sDataPath, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save custom unit data. " + pEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike GetHyperlinkInfo, a missing file yields null, so callers must handle null for the
        /// "never saved" case.
        /// </summary>
        public CustomUnitInfo GetCustomUnitInfo()
        {
            try
            {
                string sDataPath = GetAssetDataPath();
                string sJsonFilePath = sDataPath + "\\CustomUnitInfo.json";
                if (!File.Exists(sJsonFilePath)) return null;

                using (var reader = new StreamReader(sJsonFilePath))
                {
                    var json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<CustomUnitInfo>(json);
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read custom unit data.");
                return null;
            }
        }
    }
}
