using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// Asset life cycle cost in single year
    /// </summary>
    public class LCCAAssetCost
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }
        public  string AssetID { get; set; }
        public int Age { get; set; }
        public int Year { get; set; }
        
        public double RiskCost { get; set; }
        public double OperationalCost { get; set; }
        
        public double MaintenanceCost { get; set; }
        public double MarginalCost { get; set; }
        public double CapitalCost { get; set; }
        public double TotalOwnershipCost { get; set; }

        /// <summary>
        /// UID is assigned a new Guid here, so an instance has a key before it is saved even though
        /// the property is also marked database-generated.
        /// </summary>
        public LCCAAssetCost()
        {
            UID = Guid.NewGuid();
        }
    }
    /// <summary>
    /// Cost curves for LCCA
    /// </summary>
    public class LCCACostCurve
    {
        public string Name { get; set; }
        public double Eta { get; set; }
        public double Beta { get; set; }
        public double Gamma { get; set; }
        /// <summary>
        /// The curve parameters start at Eta 50, Beta 3 and Gamma 3. Callers override them per
        /// curve, as LCCAInfo does for the risk curve.
        /// </summary>
        public LCCACostCurve(string sName) 
        {
            Name = sName;
            Eta = 50;
            Beta = 3;
            Gamma = 3;
        }
    }

    /// <summary>
    /// Drive parameters for rehab plan generation
    /// </summary>
    public class LCCAInfo
    {
        /// <summary>
        /// Interest rate for kernel, default = 0.05
        /// </summary>
        public double InterestRate { get; set; }
        public double DiscountRate { get; set; }
        /// <summary>
        /// LCCA Risk Rehab Option
        /// </summary>
        public LCCARiskRehabOption LCCARiskRehabOption { get; set; }
        /// <summary>
        /// LCC risk data source
        /// </summary>
        public int LCCARiskDataSource { get; set; }
        /// <summary>
        /// The risk curve
        /// </summary>
        public LCCACostCurve Risk { get; set; }
        /// <summary>
        /// The Operation curve
        /// </summary>
        public LCCACostCurve Operation { get; set; }
        /// <summary>
        /// The Maintenance curve
        /// </summary>
        public LCCACostCurve Maintenance { get; set; }

        public LCCAInfo() 
        {
            // Both rates default to 0.05, which is five percent per year.
            InterestRate = 0.05;
            DiscountRate = 0.05;
            LCCARiskRehabOption = LCCARiskRehabOption.Replace;
            LCCARiskDataSource = 0;
            // The risk curve differs from the operation and maintenance curves only in Beta, which
            // is 3.5 here instead of the default 3.
            Risk = new LCCACostCurve("Risk") {Eta = 50,Beta = 3.5,Gamma = 3};
            Operation = new LCCACostCurve("Operation");
            Maintenance = new LCCACostCurve("Maintenance");
        }
    }
    public class LCCARehabPlan : BaseAssetInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// Unique ID
        /// </summary>
        public override string AssetId { get; set; }
        public string AssetCategory { get; set; }
        /// <summary>
        /// AssetType
        /// </summary>
        public int AssetType { get; set; }
        /// <summary>
        /// Material
        /// </summary>
        public string Material { get; set; }
        /// <summary>
        /// Nominal Diameter(Inch)
        /// </summary>
        public double Diameter { get; set; }
        /// <summary>
        /// Length
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Install year
        /// </summary>
        public int InstallYear { get; set; }
        /// <summary>
        /// depth
        /// </summary>
        [NotMapped]
        public double Depth { get; set; }
        public int ReplaceAge { get; set; }
        public int ReplaceYear { get; set; }
        public double MinOwnershipCost { get; set; }
        public List<LCCAAssetCost> LifeCycleCost { get; set; }

        /// <summary>
        /// UID is assigned a new Guid on construction. LifeCycleCost is left null until a plan is
        /// generated, so readers must check it before iterating.
        /// </summary>
        public LCCARehabPlan() 
        {
            UID = Guid.NewGuid();
        }
    }
}
