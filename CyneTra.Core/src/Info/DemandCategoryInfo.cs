/*
 * Holds one demand category for demand allocation. It has a name, the demand field it writes to, a
 * multiplier, up to four pattern names, a comment and a total assigned demand.
 */
namespace CyneTra.Core.Info
{
    /// <summary>
    /// 类型参数
    /// </summary>
    public class DemandCategoryInfo
    {
         public string CategoryName
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to Demand1 in both constructors, because the property initializer runs before
        /// either constructor body.
        /// </summary>
        public DemandField DemandField
        {
            get;
            set;
        } = DemandField.Demand1;
        public double DemandCoefficient//需水量乘数
        {
            get;
            set;
        }

        public string Pattern
        {
            get;
            set;
        }

        public string Pattern2
        {
            get;
            set;
        }

        public string Pattern3
        {
            get;
            set;
        }

        public string Pattern4
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// 总水量
        /// </summary>
        public double AssignedDemand
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the multiplier to 1 so that a category built without arguments leaves demands
        /// unscaled. CategoryName and the Pattern properties stay null.
        /// </summary>
        public DemandCategoryInfo()
        {
            this.DemandCoefficient = 1;
        }

        /// <summary>
        /// Pattern defaults to an empty string here rather than null. Pattern2 to Pattern4 are left
        /// null in every case.
        /// </summary>
        public DemandCategoryInfo(string sName, double rFactor = 1, string sPattern = "")
        {
            this.CategoryName = sName;
            this.DemandCoefficient = rFactor;
            this.Pattern = sPattern;
        }
    }

}
