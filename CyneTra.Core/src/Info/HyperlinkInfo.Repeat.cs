/*
 * Stores hyperlinks per asset in an array indexed by asset type number, where each slot is a list
 * with one AssetHyperLink per asset id. SetAssetHyperLink adds, replaces or removes an entry
 * depending on whether the entry carries links, so the lists hold no entries without links. The
 * getters return null for a type past the array or an empty slot.
 */
using CyneTra.Core;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class HyperlinkInfo
    {
        public List<AssetHyperLink>[] AssetHyperlinks {
            get
            {
                return m_pAssetHyperlinks;
            }
            set {
                m_pAssetHyperlinks = value;
            }
        }

        public bool IsEmpty()
        {
            if (m_pAssetHyperlinks == null || m_pAssetHyperlinks.Length < 1)
                return false;
            foreach(var p in m_pAssetHyperlinks)
            {
                // A slot with at least one entry makes the info non-empty.
                if(p != null && p.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public AssetHyperLink GetAssetHyperLink(int nAssetType, string sAssetID)
        {
            // A type at or past the array length (12 by default) gives null.
            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return null;
            var pAssetLinks = m_pAssetHyperlinks[nAssetType];
            if(pAssetLinks == null)
                return null;
            // The first entry whose id matches exactly, case-sensitive, is returned.
            return pAssetLinks.FirstOrDefault(p=>p.AssetId==sAssetID);
        }

        public void SetAssetHyperLink(int nAssetType,AssetHyperLink pAssetLink)
        {
            // An entry with a null or empty id is ignored, and so is a type past the array.
            if (string.IsNullOrEmpty(pAssetLink.AssetId))
                return;
            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return;
            if (m_pAssetHyperlinks[nAssetType] == null)
                m_pAssetHyperlinks[nAssetType] = new List<AssetHyperLink>();
            var pAssetLink1 = m_pAssetHyperlinks[nAssetType].FirstOrDefault(p => p.AssetId == pAssetLink.AssetId);
            // A new id is added only if it carries at least one link. An existing id is removed
            // when the new entry has no links, and otherwise is replaced at the same list
            // position.
            if(pAssetLink1 == null)
            {
                if (pAssetLink.Hyperlinks != null && pAssetLink.Hyperlinks.Count > 0)
                    m_pAssetHyperlinks[nAssetType].Add(pAssetLink);
            }
            else
            {
                if (pAssetLink.Hyperlinks == null || pAssetLink.Hyperlinks.Count < 1)
                    m_pAssetHyperlinks[nAssetType].Remove(pAssetLink1);
                else
                    m_pAssetHyperlinks[nAssetType][m_pAssetHyperlinks[nAssetType].IndexOf(pAssetLink1)] = pAssetLink;
            }
        }

        public List<string> GetIDList(int nAssetType)
        {
            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return null;
            if (m_pAssetHyperlinks[nAssetType] == null || m_pAssetHyperlinks[nAssetType].Count < 1)
                return null;
            // Ids come back in list order; with no entries the result is null rather than an empty
            // list.
            var fieldValues = m_pAssetHyperlinks[nAssetType].Select(p=>p.AssetId).ToList();
            return fieldValues;
        }

        /// <summary>
        /// Twelve slots by default; the AssetHyperlinks setter can replace the array with one of
        /// another length.
        /// </summary>
        private List<AssetHyperLink>[] m_pAssetHyperlinks = new List<AssetHyperLink>[12];
    }

    public class AssetHyperLink
    {
        public AssetHyperLink(string sID)
        {
            AssetId = sID;
        }
        public string AssetId { get; set; }
        /// <summary>
        /// May be null; SetAssetHyperLink treats null the same as an empty list.
        /// </summary>
        public List<Hyperlink> Hyperlinks { get; set; }
    }

    public class Hyperlink
    {
        [DisplayName("Hyperlink")]
        public string Path { get; set; }

        public string Description { get; set; }
    }

}
