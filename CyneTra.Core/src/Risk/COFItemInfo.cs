/*
 * Describes one scoring item applied to assets of a category and type: either an attribute field
 * or a layer with a maximum distance, plus a list of classes that map values to scores. Persisted
 * settings sit beside [NotMapped] run-time state such as per-asset Results, source names and query
 * text. Results are read back keyed by asset ID through GetResultDict, and SourceNames are cleaned
 * the same way by both list helpers. GetCOFSeeds builds two ready-made items, one per kind, each
 * with its class table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace CyneTra.Core.Risk
{
    public class COFItemInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid ID { get; set; }
        public string AssetCategory { get; set; }
        public WaterAssetType AssetType { get; set; }
        public bool Enable { get; set; } = true;
        [ReadOnly(true)]
        public string Name { get; set; }
        [ReadOnly(true)]
        public float Weight { get; set; }
        [ReadOnly(true)]
        public COFType COFType { get; set; }
        [ReadOnly(true)]
        public string FieldName { get; set; }
        [ReadOnly(true)]
        public string LayerName { get; set; }
        [ReadOnly(true)]
        public string LayerFieldName { get; set; }
        public float MaxDistance { get; set; }
        public bool UniqueValue { get; set; }
        public int DefaultScore { get; set; }
        public int TimeStep { get; set; }
        /// <summary>
        /// Classes is a field rather than a property and starts empty, but it can be replaced
        /// (GetCOFSeeds and LOFItemInfo.SetCOFItemInfo both reassign it), which is why
        /// ResetAmountInfo still checks it for null.
        /// </summary>
        public List<ClassInfo> Classes = new List<ClassInfo>();
        [NotMapped]
        public int FieldIndex { get; set; }
        [NotMapped]
        [Browsable(false)]
        public string WhereClause { get; set; } = "";
        [NotMapped]
        [Browsable(false)]
        public Dictionary<string, SpatialFeature> SpatialFeatures { get; set; }
        [NotMapped]
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string,object> ExternalData { get; set; }

        [NotMapped]
        [Browsable(false)]
        public string IDField { get; set; } = "";
        [NotMapped]
        [Browsable(false)]
        public int FieldType { get; set; } = -1;
        [NotMapped]
        [Browsable(false)]
        public bool ApplyNullValue { get; set; } = false;
        [NotMapped]
        [Browsable(false)]
        public float NullValueScore { get; set; } = 0;
        [NotMapped]
        [ReadOnly(true)]
        public string Comment { get; set; }
        [NotMapped]
        [Browsable(false)]
        public RiskScope Scope { get; set; } = RiskScope.All;
        [NotMapped]
        [Browsable(false)]
        public string SavedSelection { get; set; }
        [NotMapped]
        [Browsable(false)]
        public string SavedQuery { get; set; }
        [NotMapped]
        [Browsable(false)]
        public List<string> SourceNames { get; set; } = new List<string>();
        [NotMapped]
        [Browsable(false)]
        public List<COFResult> Results { get; set; }
        [NotMapped]
        [Browsable( false)]
        [JsonIgnore]
        public float RelativeWeight { get; set; } = 1;

        /// <summary>
        /// A new item defaults to Water pipes, a MaxDistance of 500 and a Weight of 1, and gets a
        /// fresh ID that the seed classes copy into their ID string.
        /// </summary>
        public COFItemInfo()
        {
            ID = Guid.NewGuid();

            AssetCategory = "Water";
            AssetType = WaterAssetType.Pipe;

            MaxDistance = 500;
            Enable = true;
            Weight = 1;
        }

        /// <summary>
        /// Zeroes each class's Amount so the totals can be built up again; a null or empty Classes
        /// list leaves nothing to do.
        /// </summary>
        public void ResetAmountInfo()
        {
            if (Classes == null || Classes.Count < 1) return;

            foreach (var item in Classes)
            {
                item.Amount = 0;
            }
        }

        /// <summary>
        /// Builds a fresh lookup on each call, skipping null results and empty asset IDs; when two
        /// results share an AssetId the later one wins, and a null Results list gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, COFResult> GetResultDict()
        {
            var dict = new Dictionary<string, COFResult>();
            if (Results != null && Results.Count > 0)
            {
                foreach (var item in Results)
                {
                    if (item == null || string.IsNullOrEmpty(item.AssetId)) continue;
                    dict[item.AssetId] = item;
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns a cleaned copy and leaves SourceNames as stored: blanks are dropped, entries
        /// trimmed and case-insensitive duplicates removed keeping the first spelling, so ["
        /// Mains", "mains", ""] gives ["Mains"].
        /// </summary>
        public List<string> GetSourceNameList()
        {
            if (SourceNames == null) return new List<string>();

            return SourceNames
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Applies the same cleaning on write, so the stored names are already trimmed and unique;
        /// a null input stores an empty list rather than null.
        /// </summary>
        public void SetSourceNameList(IEnumerable<string> sourceNames)
        {
            SourceNames = sourceNames?
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
                ?? new List<string>();
        }

        /// <summary>
        /// Builds two sample items; the Diameter item's breakers are added in ascending order from
        /// 8 up to 100, with scores rising from 1 to 10.
        /// </summary>
        public static List<COFItemInfo> GetCOFSeeds()
        {
            COFItemInfo cofInfo1 = new COFItemInfo() { UniqueValue = false };
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 8, Score = 1 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 10, Score = 2 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 12, Score = 3 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 16, Score = 5 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 20, Score = 7 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 24, Score = 9 });
            cofInfo1.Classes.Add(new ClassInfo() { ID = cofInfo1.ID.ToString(), Breaker = 100, Score = 10 });
            cofInfo1.COFType = COFType.Attribute;

            cofInfo1.Name = "Diameter";
            cofInfo1.FieldName = "Diameter";

            COFItemInfo cofInfo2 = new COFItemInfo() { UniqueValue = false };
            cofInfo2.Classes.Add(new ClassInfo() { ID = cofInfo2.ID.ToString(), Breaker = 1000, Score = 1 });
            cofInfo2.Classes.Add(new ClassInfo() { ID = cofInfo2.ID.ToString(), Breaker = 500, Score = 4 });
            cofInfo2.Classes.Add(new ClassInfo() { ID = cofInfo2.ID.ToString(), Breaker = 200, Score = 8 });
            cofInfo2.Classes.Add(new ClassInfo() { ID = cofInfo2.ID.ToString(), Breaker = 100, Score = 10 });
            // The Schools classes were added with falling breakers, so they are sorted here to
            // 100, 200, 500, 1000 with scores 10, 8, 4, 1, meaning the lowest breakers carry the
            // highest scores.
            cofInfo2.Classes = cofInfo2.Classes.OrderBy(item => item.Breaker).ToList();
            cofInfo2.COFType = COFType.Proximity;

            cofInfo2.Name = "Schools";
            cofInfo2.LayerName = "Schools";
            cofInfo2.MaxDistance = 1000;

            return new List<COFItemInfo>() { cofInfo1, cofInfo2 };
        }


    }
}
