/*
 * Holds the settings and per-asset output of a remaining-useful-life calculation. RULInfo carries
 * the grouping field (default "Material"), the install-year field name, a fallback DefaultLife of
 * 70, the list of RULAssetGroup rows that pair each group with a life expectancy, and the
 * RULResult list. Each RULResult records one asset's group, expectancy, install year, age,
 * likelihood of failure and RUL. The DisplayName attributes give grid captions.
 */
using System.Collections.Generic;

namespace CyneTra.Core.Rehab
{
    public class RULInfo
    {
        public int LOFDataSource { get; set; } = 1;
        public double DefaultLife { get; set; } = 70;
        public string GroupFld { get; set; } = "Material";
        public string Name { get; set; }
        public string InstallYrFld { get; set; }
        public List<RULAssetGroup> AssetGroups { get; set; }
        public bool SelectionOnly { get; set; }
        public List<RULResult> RULResults { get; set; }
    }

    public class RULAssetGroup
    {
        /// <summary>
        /// The only constructor, so every group is created with both a name and an expectancy.
        /// </summary>
        public RULAssetGroup(string sGroup, double rDefaultLife)
        {
            Group = sGroup;
            Expetancy = rDefaultLife;
        }
        [System.ComponentModel.DisplayName("Asset Group")]
        public string Group { get; set; }
        [System.ComponentModel.DisplayName("Life Expectancy")]
        public double Expetancy { get; set; }

    }

    public class RULResult: BaseAssetInfo
    {
        [System.ComponentModel.DisplayName("Asset ID")]
        public override string AssetId { get; set; }

        [System.ComponentModel.DisplayName("Asset Group")]
        public string Group { get; set; }
        [System.ComponentModel.DisplayName("Life Expectancy")]
        public double Expetancy { get; set; }

        public int InstallYear { get; set; }
        public double Age { get; set; }
        [System.ComponentModel.DisplayName("Likelihood of Failure")]
        public float LOF { get; set; }// Likelihood of failure
        [System.ComponentModel.DisplayName("Remaining Useful Life")]
        public double RUL { get; set; }

        /// <summary>
        /// Returns a new array on each call. The names match RULResult property names exactly,
        /// including the "Expetancy" spelling, so they can be used to look up those properties.
        /// </summary>
        public static string[] GetRULFields()
        {
            return new string[] { "RUL", "Expetancy", "InstallYear", "Age", "LOF" };
        }

    }
}
