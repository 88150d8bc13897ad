/*
 * Holds one InfoTable per asset type number in a 15-slot array. Each table and its ElementInfo
 * dictionary are created on first access. The whole set is loaded from, or saved to, compact JSON.
 */
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.Core.Info
{
    public class InfoTables
    {
        public InfoTable[] m_pInfoTables { get; set; } = new InfoTable[15];

        /// <summary>
        /// The slot and its ElmInfos are created on demand, so the result is never null and
        /// ElmInfos is always ready; nAssetType must fall within the array.
        /// </summary>
        public InfoTable InfoTable(int nAssetType)
        {
            if (m_pInfoTables[nAssetType] == null)
                m_pInfoTables[nAssetType] = new InfoTable();
            if(m_pInfoTables[nAssetType].ElmInfos == null)
                m_pInfoTables[nAssetType].ElmInfos = new Dictionary<string, ElementInfo>();
            return m_pInfoTables[nAssetType];
        }

        public static InfoTables ReadData(string sFile)
        {
            // A missing file and any read or parse failure both give null, so callers cannot tell
            // them apart.
            if (!System.IO.File.Exists(sFile))
                return null;
            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    var o = Newtonsoft.Json.JsonConvert.DeserializeObject<InfoTables>(json);
                    return o;
                }
            }
            catch
            {

            }
            return null;
        }

        public bool SaveData(string sFile)
        {
            try
            {
                // Formatting.None writes compact JSON with no indentation, the form ReadData reads
                // back.
                string output = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sFile, output);
                return true;
            }
            catch (System.Exception ex)
            {
                // Any serialization or write failure gives false, and the exception is dropped.
                return false;
            }
        }
    }
}
