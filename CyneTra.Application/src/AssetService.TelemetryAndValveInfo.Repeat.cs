/*
 * Stores four kinds of asset settings as compact JSON files and reads them back. Hyperlink and
 * custom-unit info sit directly in the folder from GetAssetDataPath, while valve-criticality and
 * pipe-outage info each get a subfolder built by their own path helper. Most save methods
 * serialize the whole object with JsonConvert and overwrite the file. Valve-criticality data is
 * instead written property by property through a JsonTextWriter, and both subfolder readers stream
 * through a JsonTextReader. Failures in the wrapped methods are reported through
 * ServiceModule.ShowMsg and turned into false or null, but SaveValveCriticalityInfoToDB has no
 * catch, so its exceptions reach the caller.
 */
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.IO;
using Newtonsoft.Json;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        #region Hyperlink
        /// <summary>
        /// Overwrites HyperlinkInfo.json with the compact JSON of pDataInfo and returns true only
        /// after the whole text is written. Any I/O or serialization exception shows an error
        /// message that includes ex.Message and returns false.
        /// </summary>
        public bool SaveHyperlinkInfoToDB(HyperlinkInfo pDataInfo)
        {
            try
            {
                string HyperlinkFileName = GetAssetDataPath(true) + "\\HyperlinkInfo.json";
                string sInfo = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(HyperlinkFileName, sInfo);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save hyperlink data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other readers, a missing file yields a fresh empty HyperlinkInfo rather than
        /// null. Callers therefore get null only when reading or parsing fails, or when the file
        /// holds the JSON literal null.
        /// </summary>
        public HyperlinkInfo? GetHyperlinkInfo()
        {
            try
            {
                string HyperlinkFileName = GetAssetDataPath(true) + "\\HyperlinkInfo.json";
                if (!File.Exists(HyperlinkFileName))
                {
                    return new HyperlinkInfo();
                }

                using (StreamReader sr = new StreamReader(HyperlinkFileName))
                {
                    string sInfo = sr.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<HyperlinkInfo>(sInfo);

                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Hyperlink data.", MessageCategory.Error);
                return null;
            }
        }
        #endregion

        #region Valve Criticality
        /// <summary>
        /// Writes ValveCriticalityInfo.json by hand in a fixed shape:
        /// {"PoundInfos":[...],"ValvePoundInfos":{key:value,...},"PipePoundInfos":{key:value,...},"GISExportSettings":...,"BreakConsequenceOption":...,"ModelInfo":...}.
        /// These property names must match what GetValveCriticalityInfo deserializes into
        /// ValveCriticalityInfo, so renaming a member on either side breaks the round trip.
        /// File.CreateText truncates any existing file, and no exception is caught here.
        /// </summary>
        public void SaveValveCriticalityInfoToDB(ValveCriticalityInfo pDataInfo)
        {
            string OutageFileName = GetValveCriticalityDataPath() + "\\ValveCriticalityInfo.json";

            using (StreamWriter sw = File.CreateText(OutageFileName))
            using (JsonTextWriter jsonWriter = new JsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.None })
            {
                jsonWriter.WriteStartObject();

                jsonWriter.WritePropertyName("PoundInfos");
                jsonWriter.WriteStartArray();
                // A null list is still written, as [] rather than null, so the file always holds
                // all six properties.
                if (pDataInfo.PoundInfos != null)
                {
                    foreach (PoundInfo item in pDataInfo.PoundInfos)
                    {
                        JsonSerializer serializer = JsonSerializer.CreateDefault();
                        serializer.Serialize(jsonWriter, item);
                    }
                }
                jsonWriter.WriteEndArray();

                jsonWriter.WritePropertyName("ValvePoundInfos");
                jsonWriter.WriteStartObject();
                if (pDataInfo.ValvePoundInfos != null)
                {
                    foreach (var item in pDataInfo.ValvePoundInfos)
                    {
                        // Each dictionary key becomes a JSON property name; for example,
                        // ValvePoundInfos {"V1": a} is written as
                        // "ValvePoundInfos":{"V1":{...a...}}.
                        jsonWriter.WritePropertyName(item.Key);

                        JsonSerializer serializer = JsonSerializer.CreateDefault();
                        serializer.Serialize(jsonWriter, item.Value);
                    }
                }
                jsonWriter.WriteEndObject();

                jsonWriter.WritePropertyName("PipePoundInfos");
                jsonWriter.WriteStartObject();
                if (pDataInfo.PipePoundInfos != null)
                {
                    foreach (var item in pDataInfo.PipePoundInfos)
                    {

                        jsonWriter.WritePropertyName(item.Key);
                        JsonSerializer serializer = JsonSerializer.CreateDefault();
                        serializer.Serialize(jsonWriter, item.Value);
                    }
                }
                jsonWriter.WriteEndObject();

                // The remaining three values are serialized whole, and a null value is written as
                // JSON null.
                jsonWriter.WritePropertyName("GISExportSettings");
                JsonSerializer serializer1 = JsonSerializer.CreateDefault();
                serializer1.Serialize(jsonWriter, pDataInfo.GISExportSettings);

                jsonWriter.WritePropertyName("BreakConsequenceOption");
                JsonSerializer serializer3 = JsonSerializer.CreateDefault();
                serializer3.Serialize(jsonWriter, pDataInfo.BreakConsequenceOption);

                jsonWriter.WritePropertyName("ModelInfo");
                JsonSerializer serializer2 = JsonSerializer.CreateDefault();
                serializer2.Serialize(jsonWriter, pDataInfo.ModelInfo);

                jsonWriter.WriteEndObject();
                jsonWriter.Flush();
            }
        }

        /// <summary>
        /// Returns "" when the asset folder path is empty, and otherwise the ValveCriticalityData
        /// subfolder path. With bAutoCreate false, the path is returned even if the folder does not
        /// exist, so callers must still check for the file.
        /// </summary>
        public string GetValveCriticalityDataPath(bool bAutoCreate = true)
        {
            string AssetPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(AssetPath)) return "";

            string pDataPath = Path.Combine(AssetPath, "ValveCriticalityData");
            if (!Directory.Exists(pDataPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(pDataPath);
            }

            return pDataPath;
        }

        public ValveCriticalityInfo? GetValveCriticalityInfo()
        {
            try
            {
                // Uses the default bAutoCreate of true, so even a read creates the subfolder when
                // it is missing.
                string sValveCriticalityPath = GetValveCriticalityDataPath();
                string ValveCriticalityFileName = sValveCriticalityPath + "\\ValveCriticalityInfo.json";
                if (!File.Exists(ValveCriticalityFileName))
                {
                    // A missing file gives null, the same value as a read failure, but without
                    // showing a message.
                    return null;
                }

                using (StreamReader sr = new StreamReader(ValveCriticalityFileName))
                using (JsonTextReader jsonReader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();

                    // Deserialize the JSON file, reading it in chunks
                    var pDataInfo = serializer.Deserialize<ValveCriticalityInfo>(jsonReader);

                    return pDataInfo;
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read Valve Criticality data. " + ex.Message, MessageCategory.Error);
                return null;
            }
        }

        #endregion

        #region Pipe Outage
        public string GetPipeOutageDataPath(bool bAutoCreate = true)
        {
            string AssetPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(AssetPath)) return "";

            string pDataPath = Path.Combine(AssetPath, "PipeOutageData");
            if (!Directory.Exists(pDataPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(pDataPath);
            }

            return pDataPath;
        }

        public PipeOutageInfo? GetPipeOutageInfo()
        {
            try
            {
                // Passes false so a read never creates the folder; an empty asset path ends here
                // with null.
                string sValveCriticalityPath = GetPipeOutageDataPath(false);
                if (string.IsNullOrEmpty(sValveCriticalityPath)) return null;

                string ValveCriticalityFileName = sValveCriticalityPath + "\\PipeOutageInfo.json";
                if (!File.Exists(ValveCriticalityFileName))
                {
                    return null;
                }

                using (StreamReader sr = new StreamReader(ValveCriticalityFileName))
                using (JsonTextReader jsonReader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();

                    // Deserialize the JSON file, reading it in chunks
                    var pDataInfo = serializer.Deserialize<PipeOutageInfo>(jsonReader);

                    return pDataInfo;
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read Pipe Outage data. " + ex.Message, MessageCategory.Error);
                return null;
            }
        }

        public bool SavePipeOutageInfoToDB(PipeOutageInfo pDataInfo)
        {
            try
            {
                // Uses the default auto-create so the PipeOutageData folder is made before
                // WriteAllText, which overwrites any previous file.
                string OutageFileName = this.GetPipeOutageDataPath() + "\\PipeOutageInfo.json";
                string sInfo = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(OutageFileName, sInfo);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Pipe Outage data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }
        #endregion

        #region Custom Unit
        public bool SaveCustomUnitInfoToDB(CustomUnitInfo pDataInfo)
        {
            try
            {
                string CustomUnitFileName = GetAssetDataPath(true) + "\\CustomUnitInfo.json";
                string sInfo = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(CustomUnitFileName, sInfo);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save custom unit data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetHyperlinkInfo, except that a missing file returns null
        /// instead of a new empty object.
        /// </summary>
        public CustomUnitInfo? GetCustomUnitInfo()
        {
            try
            {
                string CustomUnitFileName = GetAssetDataPath(true) + "\\CustomUnitInfo.json";
                if (!File.Exists(CustomUnitFileName))
                {
                    return null;
                }

                using (StreamReader sr = new StreamReader(CustomUnitFileName))
                {
                    string sInfo = sr.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CustomUnitInfo>(sInfo);

                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read custom unit data.", MessageCategory.Error);
                return null;
            }
        }
        #endregion
    }
}
