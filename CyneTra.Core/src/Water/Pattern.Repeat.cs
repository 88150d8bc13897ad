/*
 * Stores demand-style multiplier series and moves them to and from flat rows. A Pattern keeps its
 * multipliers in Values, which grows one point at a time through AddPoint. PatternDataRec.GetList
 * flattens a list of patterns into one row per multiplier tagged with the pattern ID and position.
 * SaveData does the reverse, regrouping rows by ID and writing them back into the matching
 * patterns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace CyneTra.Core.Water
{
    public class Pattern
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), Browsable(false)]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        public string ID { get; set; }

        public string Description { get; set; }

        public string Tag { get; set; }

        public PatternType Type { get; set; } = PatternType.Stepwise;

        [Browsable(false)]
        public float[] Values { get; set; }

        /// <summary>
        /// Read-only text view of Values, excluded from JSON; a null array gives an empty string
        /// and values are joined with ", ".
        /// </summary>
        [JsonIgnore]
        public string Multipliers 
        { 
            get 
            { 
                if (Values == null)
                    return "";
                else 
                    return string.Join<float>(", ", Values); 
            } 
        }

        /// <summary>
        /// Each call builds a new array one element longer, so Values is replaced rather than
        /// resized in place.
        /// </summary>
        public void AddPoint(float rY)
        {
            if (Values == null)
                Values = new float[] { rY };
            else
                Values = Values.Concat(new float[] { rY }).ToArray();
        }

        public Pattern()
        {
            UID = Guid.NewGuid();
        }
    }

    public class PatternDataRec
    {
        public string ID { get; set; }

        public int Seq { get; set; }

        public float Multiplier { get; set; }

        /// <summary>
        /// A null list yields an empty result, and patterns with null Values add no rows.
        /// </summary>
        public static List<PatternDataRec> GetList(List<Pattern> pList)
        {
            List<PatternDataRec> pResult = new List<PatternDataRec>();

            if (pList != null)
            {
                foreach (Pattern p in pList)
                {
                    AddRec(pResult, p);
                }
            }

            return pResult;
        }

        static void AddRec(List<PatternDataRec> pList, Pattern pPattern)
        {
            if (pPattern == null || pPattern.Values == null)
                return;

            int n = 0;
            // Seq numbers start at 0 and follow array order, so a pattern [1.2, 0.8] becomes rows
            // (ID, 0, 1.2) and (ID, 1, 0.8).
            foreach (float r in pPattern.Values)
            {   
                pList.Add(new PatternDataRec {  ID = pPattern.ID, Seq = n, Multiplier = r });
                n++;
            }
        }

        /// <summary>
        /// Every pattern's Values is cleared first, so a pattern with no rows ends up null. Rows
        /// are sorted by ID then Seq and grouped by consecutive ID. For example, rows (A,1,0.8),
        /// (A,0,1.2), (B,0,1.0) give A = [1.2, 0.8] and B = [1.0]. Rows with a blank ID are
        /// skipped, and groups whose ID matches no pattern are dropped. Only the first pattern with
        /// a given ID receives the values.
        /// </summary>
        public static void SaveData(List<Pattern> pList, List<PatternDataRec> pRecList)
        {
            if (pList == null || pList.Count < 1)
                return;

            pList.ForEach(p => p.Values = null);

            if (pRecList == null || pRecList.Count < 1)
                return;

            List<PatternDataRec> pDataList = pRecList.OrderBy(p => p.ID).ThenBy(p => p.Seq).ToList();

            string sID = "";
            List<float> r = new List<float>();

            foreach (PatternDataRec pRow in pDataList)
            {
                if (string.IsNullOrWhiteSpace(pRow.ID))
                    continue;

                // A change of ID closes the previous group, which is written to its pattern before
                // collection starts again.
                if (!string.IsNullOrEmpty(sID) && sID != pRow.ID)
                {
                    Pattern pOrg = pList.FirstOrDefault(p => p.ID == sID);
                    if (pOrg != null)
                    {
                        pOrg.Values = r.ToArray();
                    }

                    r = new List<float>();
                }

                r.Add((float)pRow.Multiplier);
                sID = pRow.ID;
            }

            // The last group has no following ID to trigger the write, so it is stored here after
            // the loop.
            if (!string.IsNullOrEmpty(sID) && r.Count > 0)
            {
                Pattern pOrg = pList.FirstOrDefault(p => p.ID == sID);
                if (pOrg != null)
                {
                    pOrg.Values = r.ToArray();
                }

                r = new List<float>();
            }
        }
    }
}
