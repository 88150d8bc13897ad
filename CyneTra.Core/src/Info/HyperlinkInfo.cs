/*
 * Stores hyperlinks per asset as an array indexed by asset type, where each slot holds a list of
 * AssetHyperLink records, each pairing one asset id with its Hyperlink list. SetAssetHyperLink
 * adds, replaces or removes a record by id, so a stored record never has an empty list.
 * GetAssetHyperLink and GetIDList read from the same slots. Slot lists are created on first write,
 * and an out-of-range type returns null or does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class HyperlinkInfo
    {
        /// <summary>
        /// Twelve slots, so valid types run from 0 to 11; each slot stays null until something is
        /// stored there.
        /// </summary>
        private List<AssetHyperLink>[] m_pAssetHyperlinks = new List<AssetHyperLink>[12]; // asset type

        public List<AssetHyperLink>[] AssetHyperlinks
        {
            get { return m_pAssetHyperlinks; }
            set { m_pAssetHyperlinks = value; }
        }

        public bool IsEmpty()
        {
            if (m_pAssetHyperlinks == null || m_pAssetHyperlinks.Length < 1)
                return false;
            foreach (var item in m_pAssetHyperlinks)
            {
                if (item != null && item.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public AssetHyperLink GetAssetHyperLink(int nAssetType, string sAssetID)
        {
            // Only the upper bound is checked, so callers must pass a non-negative type or
            // indexing throws.
            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return null;

            List<AssetHyperLink> eltlist = m_pAssetHyperlinks[nAssetType];

            if (eltlist == null) return null;

            return eltlist.FirstOrDefault(p => p.AssetId == sAssetID);
        }

        public void SetAssetHyperLink(int nAssetType, AssetHyperLink pAssetLink)
        {
            // The record itself must not be null; a null or empty id is quietly ignored.
            if (string.IsNullOrEmpty(pAssetLink.AssetId))
                return;

            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return;

            if (m_pAssetHyperlinks[nAssetType] == null)
                m_pAssetHyperlinks[nAssetType] = new List<AssetHyperLink>();

            // Ids match by exact string equality, which is case-sensitive.
            AssetHyperLink pElt = m_pAssetHyperlinks[nAssetType].FirstOrDefault(p => p.AssetId == pAssetLink.AssetId);
            if (pElt == null)
            {
                // A new record with no links is dropped, so an empty entry is never created.
                if (pAssetLink.Hyperlinks != null && pAssetLink.Hyperlinks.Count > 0) // do not create info with empty buckets
                    m_pAssetHyperlinks[nAssetType].Add(pAssetLink);
            }
            else
            {
                // Passing an existing id with a null or empty list deletes that record, which
                // makes this method the delete path too.
                if (pAssetLink.Hyperlinks == null || pAssetLink.Hyperlinks.Count < 1)
                    m_pAssetHyperlinks[nAssetType].Remove(pElt);
                else
                    pElt.Hyperlinks = pAssetLink.Hyperlinks;
            }
        }

        public List<string> GetIDList(int nAssetType)
        {
            if (m_pAssetHyperlinks == null || nAssetType >= m_pAssetHyperlinks.Length)
                return null;

            // An empty or never-used slot returns null rather than an empty list.
            if (m_pAssetHyperlinks[nAssetType] == null || m_pAssetHyperlinks[nAssetType].Count < 1)
                return null;
            return m_pAssetHyperlinks[nAssetType].Select(p => p.AssetId).ToList();
        }
    }

    public class AssetHyperLink
    {
        public string AssetId { get; set; }
        public List<Hyperlink> Hyperlinks { get; set; }

        /// <summary>
        /// Hyperlinks stays null until set, and a new record with null Hyperlinks is ignored by
        /// SetAssetHyperLink.
        /// </summary>
        public AssetHyperLink(string sID)
        {
            AssetId = sID;
        }
    }

    public class Hyperlink
    {
        [DisplayName("Hyperlink")]
        public string Path { get; set; }
        public string Description { get; set; }
    }
}
