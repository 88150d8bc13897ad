/*
 * Keeps one info table per asset type in a fixed array and saves or loads the whole set as JSON.
 * InfoTable creates a slot on first use, so callers always get a table with a dictionary ready.
 * ReadData and SaveData catch every exception and report failure as null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using CyneTra.Core.Common;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// It is an object contains all infomation for all assets in the avariable info fields. Key is asset id
    /// Used to quick lookup info field data and process data with thread
    /// </summary>
    public class InfoTables
    {
        public InfoTable InfoTable(int nAssetType)
        {
            // Lazy creation means merely asking for a type makes IsEmpty return false afterwards.
            if (m_pInfoTables[nAssetType] == null)
                m_pInfoTables[nAssetType] = new InfoTable();
            if (m_pInfoTables[nAssetType].ElmInfos == null)
                m_pInfoTables[nAssetType].ElmInfos = new Dictionary<string, ElementInfo>();
            return m_pInfoTables[nAssetType];
        }

        /// <summary>
        /// A public property, so Json.NET writes it; fifteen slots, so valid types run from 0 to
        /// 14.
        /// </summary>
        public InfoTable[] m_pInfoTables { get; set; } = new InfoTable[15];

        public bool IsEmpty()
        {
            if (m_pInfoTables == null)
                return true;
            foreach (var item in m_pInfoTables)
            {
                // Only null slots count as empty; a created table with no entries still makes the
                // set non-empty.
                if (item != null) return false;
            }

            return true;
        }

        public static InfoTables ReadData(string sFile)
        {
            if (!File.Exists(sFile)) return null;
            try
            {
                using (StreamReader file = new StreamReader(sFile))
                {
                    string json = file.ReadToEnd();
                    // A file containing JSON null deserializes to null as well.
                    return JsonConvert.DeserializeObject<InfoTables>(json);
                }
            }
            catch
            {
                return null;
            }
        }

        public bool SaveData(string sFile)
        {
            try
            {
                // Compact output without indentation keeps large tables small on disk.
                string output = JsonConvert.SerializeObject(this, Formatting.None);
                File.WriteAllText(sFile, output);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
