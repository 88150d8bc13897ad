/*
 * Holds one asset's risk outcome: the combined score, normalized values, risk and LOF/COF levels,
 * the total COF, the per-item values COF1 to COF60 and LOF1 to LOF40. Only items 1 to 20 on each
 * side are plain mapped properties. Items 21 and above carry [NotMapped], so a mapper honouring
 * that attribute leaves them out and they hold values only in memory.
 * RiskInfo.GetUnweightedResults relies on Clone to scale these fields on a copy. Each new instance
 * gets a fresh Guid ID, and a clone keeps the ID of its source.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using CyneTra.Core.Common;

namespace CyneTra.Core.Risk
{
    /// <summary>
    /// 调研计算后的结果
    /// </summary>
    public class RiskResult : BaseAssetInfo
    {
        /// <summary>
        /// MemberwiseClone is a shallow copy: value fields are duplicated but the two input-value
        /// arrays are shared, so writing into one result's array also shows in its clone.
        /// </summary>
        public RiskResult Clone()
        {
            return (RiskResult)this.MemberwiseClone();
        }

        /// <summary>
        /// Set to a new Guid by the constructor, so each new instance has a distinct key without
        /// database generation; Clone copies it unchanged.
        /// </summary>
        [Key]
        public virtual Guid ID { get; set; }

        /// <summary>
        /// Overrides the base AssetId to cap its stored length at 64 characters.
        /// </summary>
        [StringLength(64)]
        public override string AssetId { get; set; }

        public float RiskScore { get; set; }

        public float NormalizedRisk { get; set; }

        [DisplayName("Normalized LOF")]
        public float LOF { get; set; }

        public RiskLevel RiskLevel { get; set; }

        /// <summary>
        /// Both level properties use the nullable COFLevel type and stay null until assigned,
        /// through private backing fields that are hidden from the debugger.
        /// </summary>
        public COFLevel? LOFLevel { get => lofLevel; set => lofLevel = value; }

        public COFLevel? COFLevel { get => cofLevel; set => cofLevel = value; }

        /// <summary>
        /// COF holds the total and COF1 to COF60 hold the per-item values; the numbers match
        /// positions in RiskInfo.COFItems and COFList.
        /// </summary>
        [DisplayName("Total COF")]
        public float COF{ get; set; }
        public float COF1 { get; set; }
        public float COF2 { get; set; }
        public float COF3 { get; set; }
        public float COF4 { get; set; }
        public float COF5 { get; set; }
        public float COF6 { get; set; }
        public float COF7 { get; set; }
        public float COF8 { get; set; }
        public float COF9 { get; set; }
        public float COF10 { get; set; }
        public float COF11 { get; set; }
        public float COF12 { get; set; }
        public float COF13 { get; set; }
        public float COF14 { get; set; }
        public float COF15 { get; set; }
        public float COF16 { get; set; }
        public float COF17 { get; set; }
        public float COF18 { get; set; }
        public float COF19 { get; set; }
        public float COF20 { get; set; }

        /// <summary>
        /// From 21 on, the COF values are [NotMapped] and kept only in memory.
        /// </summary>
        [NotMapped] public float COF21 { get; set; }
        [NotMapped] public float COF22 { get; set; }
        [NotMapped] public float COF23 { get; set; }
        [NotMapped] public float COF24 { get; set; }
        [NotMapped] public float COF25 { get; set; }
        [NotMapped] public float COF26 { get; set; }
        [NotMapped] public float COF27 { get; set; }
        [NotMapped] public float COF28 { get; set; }
        [NotMapped] public float COF29 { get; set; }
        [NotMapped] public float COF30 { get; set; }
        [NotMapped] public float COF31 { get; set; }
        [NotMapped] public float COF32 { get; set; }
        [NotMapped] public float COF33 { get; set; }
        [NotMapped] public float COF34 { get; set; }
        [NotMapped] public float COF35 { get; set; }
        [NotMapped] public float COF36 { get; set; }
        [NotMapped] public float COF37 { get; set; }
        [NotMapped] public float COF38 { get; set; }
        [NotMapped] public float COF39 { get; set; }
        [NotMapped] public float COF40 { get; set; }
        [NotMapped] public float COF41 { get; set; }
        [NotMapped] public float COF42 { get; set; }
        [NotMapped] public float COF43 { get; set; }
        [NotMapped] public float COF44 { get; set; }
        [NotMapped] public float COF45 { get; set; }
        [NotMapped] public float COF46 { get; set; }
        [NotMapped] public float COF47 { get; set; }
        [NotMapped] public float COF48 { get; set; }
        [NotMapped] public float COF49 { get; set; }
        [NotMapped] public float COF50 { get; set; }
        [NotMapped] public float COF51 { get; set; }
        [NotMapped] public float COF52 { get; set; }
        [NotMapped] public float COF53 { get; set; }
        [NotMapped] public float COF54 { get; set; }
        [NotMapped] public float COF55 { get; set; }
        [NotMapped] public float COF56 { get; set; }
        [NotMapped] public float COF57 { get; set; }
        [NotMapped] public float COF58 { get; set; }
        [NotMapped] public float COF59 { get; set; }
        [NotMapped] public float COF60 { get; set; }

        /// <summary>
        /// TotalLOF sits apart from LOF above, which is labelled Normalized LOF for display.
        /// </summary>
        public float TotalLOF { get; set; }

        public float LOF1 { get; set; }
        public float LOF2 { get; set; }
        public float LOF3 { get; set; }
        public float LOF4 { get; set; }
        public float LOF5 { get; set; }
        public float LOF6 { get; set; }
        public float LOF7 { get; set; }
        public float LOF8 { get; set; }
        public float LOF9 { get; set; }
        public float LOF10 { get; set; }
        public float LOF11 { get; set; }
        public float LOF12 { get; set; }
        public float LOF13 { get; set; }
        public float LOF14 { get; set; }
        public float LOF15 { get; set; }
        public float LOF16 { get; set; }
        public float LOF17 { get; set; }
        public float LOF18 { get; set; }
        public float LOF19 { get; set; }
        public float LOF20 { get; set; }

        /// <summary>
        /// LOF21 to LOF40 are [NotMapped], like the upper COF values.
        /// </summary>
        [NotMapped] public float LOF21 { get; set; }
        [NotMapped] public float LOF22 { get; set; }
        [NotMapped] public float LOF23 { get; set; }
        [NotMapped] public float LOF24 { get; set; }
        [NotMapped] public float LOF25 { get; set; }
        [NotMapped] public float LOF26 { get; set; }
        [NotMapped] public float LOF27 { get; set; }
        [NotMapped] public float LOF28 { get; set; }
        [NotMapped] public float LOF29 { get; set; }
        [NotMapped] public float LOF30 { get; set; }
        [NotMapped] public float LOF31 { get; set; }
        [NotMapped] public float LOF32 { get; set; }
        [NotMapped] public float LOF33 { get; set; }
        [NotMapped] public float LOF34 { get; set; }
        [NotMapped] public float LOF35 { get; set; }
        [NotMapped] public float LOF36 { get; set; }
        [NotMapped] public float LOF37 { get; set; }
        [NotMapped] public float LOF38 { get; set; }
        [NotMapped] public float LOF39 { get; set; }
        [NotMapped] public float LOF40 { get; set; }

        // 返回和 COF 对应的原始数据值
        public object[] COFInputValue()
        {
            // Returns the internal array itself, not a copy, so callers fill or change this
            // result's stored input values through it; the array has 40 slots.
            return this.m_COFInputValue;
        }

        // 返回和 LOF 对应的原始数据值
        public object[] LOFInputValue()
        {
            // Shares its array in the same way as COFInputValue, over a separate 40-slot array.
            return this.m_LOFInputValue;
        }

        /// <summary>
        /// These five properties are neither persisted nor shown in a property grid, because of
        /// [NotMapped] and [Browsable(false)]; they carry values for in-memory use only.
        /// </summary>
        [NotMapped]
        [Browsable(false)]
        public double Length { get; set; }
        [NotMapped]
        [Browsable(false)]
        [DisplayName("Isolated Customers")]
        public int IsolateCount { get; set; }
        [NotMapped]
        [Browsable(false)]
        [DisplayName("Low Pressure Customers")]
        public int LowPressCount { get; set; }
        [NotMapped]
        [Browsable(false)]
        [DisplayName("Avg Risk Score")]
        public float WeightedRiskScore { get; set; }
        [NotMapped]
        [Browsable(false)]
        [DisplayName("Avg Normalized Risk")]
        public float WeightedNormalizedRisk { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private COFLevel? lofLevel = null; 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private COFLevel? cofLevel = null;
        /// <summary>
        /// Both arrays are allocated with 40 null entries per instance, and Clone does not
        /// reallocate them.
        /// </summary>
        [NotMapped] private object[] m_COFInputValue = new Object[40];
        [NotMapped] private object[] m_LOFInputValue = new Object[40]; 

        public RiskResult()
        {
            // Assigns a fresh Guid on each construction; MemberwiseClone bypasses constructors, so
            // a clone keeps its source's ID.
            this.ID = Guid.NewGuid();
        }
    }
}
