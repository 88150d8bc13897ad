using CyneTra.Core.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Risk
{
    /// <summary>
    /// 风险等级矩阵
    /// "LOF level" 一行在先
    /// "COF level" 一列在后
    /// ID       COFLevel VeryLow LOF     Low ...
    /// 1   Very High COF      Low  Medium   High  Extreme    Extreme
    /// 2        High COF      Low  Medium   High  Extreme    Extreme
    /// 3      Medium COF     None      Low     Medium   High   High
    /// 4         Low COF     None      None    Low    Medium   Medium
    /// 5    Very Low COF     None     None   None       Low       Low
    /// </summary>
    public class RiskMatrix
    {
        /// <summary>
        /// Builds a new five-row grid on each call, so callers can change it freely. Rows run from
        /// Very High COF (ID 1) down to Very Low COF (ID 5), and each property is one LOF column.
        /// In every row the HighLOF and VeryHighLOF columns hold the same level, and rows 1 and 2
        /// are identical.
        /// </summary>
        public static List<RiskMatrix> GetRiskMatrixSeed()
        {
            List<RiskMatrix> retvList = new List<RiskMatrix>();
            RiskMatrix matrix1 = new RiskMatrix {ID = 1, COFLevel = "Very High COF", VeryLowLOF = RiskLevel.Low, LowLOF = RiskLevel.Medium, MediumLOF = RiskLevel.High, HighLOF = RiskLevel.Extreme, VeryHighLOF = RiskLevel.Extreme };
            RiskMatrix matrix2 = new RiskMatrix {ID = 2, COFLevel = "High COF", VeryLowLOF = RiskLevel.Low, LowLOF = RiskLevel.Medium, MediumLOF = RiskLevel.High, HighLOF = RiskLevel.Extreme, VeryHighLOF = RiskLevel.Extreme };
            RiskMatrix matrix3 = new RiskMatrix {ID = 3, COFLevel = "Medium COF", VeryLowLOF = RiskLevel.Negligible, LowLOF = RiskLevel.Low, MediumLOF = RiskLevel.Medium, HighLOF = RiskLevel.High, VeryHighLOF = RiskLevel.High };
            RiskMatrix matrix4 = new RiskMatrix {ID = 4, COFLevel = "Low COF", VeryLowLOF = RiskLevel.Negligible, LowLOF = RiskLevel.Negligible, MediumLOF = RiskLevel.Low, HighLOF = RiskLevel.Medium, VeryHighLOF = RiskLevel.Medium };
            RiskMatrix matrix5 = new RiskMatrix {ID = 5, COFLevel = "Very Low COF", VeryLowLOF = RiskLevel.Negligible, LowLOF = RiskLevel.Negligible, MediumLOF = RiskLevel.Negligible, HighLOF = RiskLevel.Low, VeryHighLOF = RiskLevel.Low };
            retvList.Add(matrix1);
            retvList.Add(matrix2);
            retvList.Add(matrix3);
            retvList.Add(matrix4);
            retvList.Add(matrix5);
            return retvList;
        }

        /// <summary>
        /// The ID is marked as store-generated, so the ID values set in the seed rows are not
        /// guaranteed to survive saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual int ID { get; set; }

        /// <summary>
        /// Free text that labels the row. Nothing in this class ties it to the ID order.
        /// </summary>
        public string COFLevel { get; set; }

        public RiskLevel VeryLowLOF { get; set; }

        public RiskLevel LowLOF { get; set; }

        public RiskLevel MediumLOF { get; set; }

        public RiskLevel HighLOF { get; set; }

        public RiskLevel VeryHighLOF { get; set; }
    }
}
