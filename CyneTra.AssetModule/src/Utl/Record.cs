/*
 * Holds one row that maps an original ID to a new ID, and flattens a list of these rows into a
 * lookup dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace CyneTra.AssetModule.Utl
{
    public class Record
    {
        [ReadOnly(true)]
        public long No { get; set; }
        public string OriginalID { get; set; }
        public string NewID { get; set; }

        public static Dictionary<string, string> GetDictionary(List<Record> pList)
        {
            Dictionary<string, string> mDic = new Dictionary<string, string>();
            // A null list yields an empty dictionary.
            if (pList != null)
            {
                foreach (var item in pList)
                {
                    // Rows with a null or empty ID on either side are skipped.
                    if (String.IsNullOrEmpty(item.OriginalID) || String.IsNullOrEmpty(item.NewID))
                        continue;

                    // The indexer overwrites existing keys, so with a duplicate OriginalID the
                    // later row wins. For example, rows A→B and then A→C give A→C.
                    mDic[item.OriginalID] = item.NewID;
                }
            }
            return mDic;
        }
    }
}
