using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// A named set of selected assets, held as one list of (object id, asset id) pairs per asset
    /// type.
    /// </summary>
    public class SelectionInfo
    {
        /// <summary>
        /// Private, so Newtonsoft.Json neither writes nor reads it.
        /// </summary>
        private bool m_nIsWater { get; set; }
        private List<(long,string)>[] m_pAssetSelection;
        /// <summary>
        /// The name of selection set. It is unique.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A more detailed description.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// search tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Water networks get 6 asset-type slots and others get 11; every slot starts null until
        /// SetAssetSelection fills it.
        /// </summary>
        public SelectionInfo(bool bIsWater)
        {
            m_nIsWater = bIsWater;
            if (m_nIsWater)
                m_pAssetSelection = new List<(long, string)>[6];
            else
                m_pAssetSelection = new List<(long, string)>[11];
        }

        /// <summary>
        /// The assets selection of networks.
        /// </summary>
        public List<(long, string)>[] AssetSelection
        {
            get { return m_pAssetSelection; }
            set { m_pAssetSelection = value; }
        }

        /// <summary>
        /// Get the given network's assets.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public List<(long objectId, string assetId)> GetAssetSelection(int nAssetType)
        {
            // No bounds check; a type past the array length throws, and an unset slot returns
            // null.
            return m_pAssetSelection[nAssetType];
        }

        /// <summary>
        /// Set the given network's assets.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pAssetSelection"></param>
        public void SetAssetSelection(int nAssetType, List<(long, string)> pAssetSelection)
        {
            // Stores the caller's list itself, so later changes the caller makes show up here.
            m_pAssetSelection[nAssetType] = pAssetSelection;
        }

        /// <summary>
        /// Get object IDs.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public List<long> GetObjectIDs(int nAssetType)
        {
            var pAssetSelection = GetAssetSelection(nAssetType);
            // A null or empty list yields null rather than an empty list, so callers must check
            // for null.
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return null;

            List<long> pIDs = new List<long>();

            foreach (var item in pAssetSelection)
            {
                pIDs.Add(item.Item1);
            }

            return pIDs;
        }

        /// <summary>
        /// Determine if the asset is in selection.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="sAssetID"></param>
        /// <returns></returns>
        public bool ContainsAsset(int nAssetType, string sAssetID)
        {
            var pAssetSelection = GetAssetSelection(nAssetType);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return false;

            foreach (var item in pAssetSelection)
            {
                // Ordinal, case-sensitive string comparison; this is a linear scan over the list.
                if (item.Item2 == sAssetID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get asset ids.
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public HashSet<string> GetAssetIDs(int nAssetType)
        {
            var pAssetSelection = GetAssetSelection(nAssetType);
            // Null again for an empty selection; duplicate asset ids collapse into one entry.
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return null;

            HashSet<string> pIDs = new HashSet<string>();

            foreach (var item in pAssetSelection)
            {
                pIDs.Add(item.Item2);
            }

            return pIDs;
        }

        /// <summary>
        /// The water slots of AssetSelection by name, numbered as WaterAssetType numbers them.
        /// </summary>
        public static class enumLayerTypeID
        {
            public const int JUNCTION = (int)Common.WaterAssetType.JUNCTION;
            public const int PUMP = (int)Common.WaterAssetType.PUMP;
        }

        /// <summary>
        /// Add an asset to the given type's selection, starting the list when the slot is unset.
        /// </summary>
        public void AddAsset(int nAssetType, long nObjectID, string sAssetID)
        {
            if (m_pAssetSelection[nAssetType] == null)
                m_pAssetSelection[nAssetType] = new List<(long, string)>();
            m_pAssetSelection[nAssetType].Add((nObjectID, sAssetID));
        }

        public bool SaveData(string sFile)
        {
            try
            {
                // Compact JSON, unlike ReportInfo; failures are reported by returning false.
                string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sFile, json);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for a missing file or for any read or parse failure.
        /// </summary>
        public static SelectionInfo ReadData(string sFile)
        {
            if (!File.Exists(sFile))
                return null;

            try
            {
                using (StreamReader reader = new StreamReader(sFile))
                {
                    string json = reader.ReadToEnd();
                    // With only a constructor that takes a parameter, Newtonsoft passes the
                    // default false for bIsWater, so the 11-slot array is built first and then
                    // replaced by the AssetSelection read from the file.
                    return JsonConvert.DeserializeObject<SelectionInfo>(json);

                }
            }
            catch
            {
                return null;

            }
        }
    }
}
