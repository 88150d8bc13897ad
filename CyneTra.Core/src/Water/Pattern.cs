/*
 * A Pattern is an ordered array of float multipliers with an ID, description, tag and type.
 * PatternDataRec flattens a list of patterns into one row per multiplier, numbered by position,
 * and SaveData folds such rows back into the existing patterns by matching ID.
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
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        public string ID { get; set; }

        public string Description { get; set; }

        public string Tag { get; set; }

        [Browsable(false)]
        public float[] Values { get; set; }

        /// <summary>
        /// Comma-joined view of Values for display, such as "1, 0.8, 1.2"; it is excluded from
        /// JSON, so only Values is serialized.
        /// </summary>
        [JsonIgnore]
        public string Multipliers
        {
            get
            {
                if (this.Values == null) return "";
                else return string.Join(", ", this.Values);
            }
        }
        /// <summary>
        /// Builds a new array one element longer on every call, so adding n points one at a time
        /// copies O(n²) elements.
        /// </summary>
        public void AddPoint(float rY)
        {
            if (this.Values == null) this.Values = new float[] { rY };
            else this.Values = this.Values.Concat(new float[] { rY }).ToArray();
        }

        public PatternType Type { get; set; } = PatternType.Stepwise;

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

        public static List<PatternDataRec> GetList(List<Pattern> pList)
        {
            var aRec = new List<PatternDataRec>();
            if (pList != null)
            {
                foreach (var pItem in pList)
                {
                    AddRec(aRec, pItem);
                }
            }
            return aRec;
        }

        /// <summary>
        /// Seq restarts at 0 for each pattern and follows array order; patterns that are null or
        /// have no Values add no rows.
        /// </summary>
        static void AddRec(List<PatternDataRec> pList, Pattern pPattern)
        {
            if (pPattern == null || pPattern.Values == null) return;
            int nSeq = 0;
            foreach (var v in pPattern.Values)
            {
                pList.Add(new PatternDataRec()
                {
                    ID = pPattern.ID,
                    Seq = nSeq,
                    Multiplier = v
                });
                nSeq++;
            }
        }

        /// <summary>
        /// Rebuilds Values from rows. Rows are sorted by ID and then Seq, and each run of equal IDs
        /// is written to the first pattern with that ID. Only order matters, so gaps or duplicates
        /// in Seq are kept as they are. For example, rows (A,1,0.8), (B,0,1.2) and (A,0,1.0) give A
        /// = [1.0, 0.8] and B = [1.2].
        /// </summary>
        public static void SaveData(List<Pattern> pList, List<PatternDataRec> pRecList)
        {
            if (pList == null || pList.Count < 1) return;
            // Every pattern is cleared first, so any pattern with no matching rows ends up with
            // null Values, including when the row list is empty.
            pList.ForEach(p => p.Values = null);
            if (pRecList == null || pRecList.Count < 1) return;

            var oRecList = pRecList.OrderBy(p => p.ID).ThenBy(p => p.Seq).ToList();
            string sID = "";
            var aList = new List<float>();
            foreach (var oItem in oRecList)
            {
                // Rows with a blank ID are dropped without being added to any run.
                if (string.IsNullOrWhiteSpace(oItem.ID)) continue;

                // An ID change closes the previous run; if no pattern has that ID, its collected
                // values are discarded.
                if (!string.IsNullOrEmpty(sID) && sID != oItem.ID)
                {
                    var oPattern = pList.FirstOrDefault(p => p.ID == sID);
                    if (oPattern != null)
                    {
                        oPattern.Values = aList.ToArray();
                    }

                    aList = new List<float>();
                }
                aList.Add((float)oItem.Multiplier);
                sID = oItem.ID;
            }
            // The last run has no following ID to trigger its write, so it is written here after
            // the loop.
            if (!string.IsNullOrEmpty(sID) && aList.Count > 0)
            {
                var oPattern = pList.FirstOrDefault(p => p.ID == sID);
                if (oPattern != null)
                {
                    oPattern.Values = aList.ToArray();
                }

                aList = new List<float>();
            }
        }
    }
}
