/*
 * Models one defect or observation recorded during a manhole inspection. It is mapped as a
 * database entity keyed on ConditionID and serialized with Newtonsoft. The static helpers classify
 * codes by their letters: one finds connection codes and one sorts PACP codes into structural,
 * O&M, construction or miscellaneous groups. GetClockSize turns the clock positions into how far
 * the condition reaches around the circumference.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    public class ManholeCondition
    {
        /// <summary>
        /// Primary key; InspectionID links the row to its parent inspection.
        /// </summary>
        [Key]
        public long ConditionID { get; set; }
        public long InspectionID { get; set; }
		public string? SourceID { get; set; }	// uuid
		public double Distance { get; set; }
        public int Counter { get; set; }
        public string MH_Component_ID { get; set; }
        public string MACP_Code { get; set; }

		/// <summary>
		/// Read-only alias for MACP_Code. It is not stored in the database, not written to JSON and
		/// hidden from property grids.
		/// </summary>
		[NotMapped]
		[JsonIgnore]
		[Browsable(false)]
		public string Code { get { return MACP_Code; ; } }

		public string? Continuous { get; set; }
        public double Value_1st_Dimension { get; set; }
        public double Value_2nd_Dimension { get; set; }
        public double Value_Percent { get; set; }
        public bool Joint { get; set; }
        public bool Step { get; set; }
        public double Clock_At_From { get; set; }
        public double Clock_To { get; set; }
        public string? Remarks { get; set; }
        public string? VCR_Time { get; set; }
        public double Grade { get; set; }
        public double Score { get; set; }
        public string DraftRehabMethod { get; set; }
        public double Cost { get; set; }

        /// <summary>
        /// Computed at run time and never stored; it starts as NoError.
        /// </summary>
        [NotMapped]
        public DefectCodeQCError QCCheck { get; set; } = DefectCodeQCError.NoError;

        /// <summary>
        /// A 12-to-12 span counts as the full circle of 12 hours. Any position of zero or less
        /// gives 0. Otherwise the shorter way round is taken: From 2, To 11 gives a difference of
        /// 9, and min(9, 12 - 9) is 3.
        /// </summary>
        public double GetClockSize()
        {
            if (Clock_At_From == 12 && Clock_To == 12)
                return 12;
            else if (Clock_At_From <= 0 || Clock_To <= 0)
                return 0;
            else
            {
                double dDiff = Math.Abs(Clock_To - Clock_At_From);
                return Math.Min(dDiff, 12 - dDiff);
            }
        }

        /// <summary>
        /// Null or empty input gives false. Otherwise only the first letter is checked, ignoring
        /// case, so "t" and "TB" both count as connections.
        /// </summary>
        public static bool IsConnection(string sCode)
        {
            if (String.IsNullOrEmpty(sCode))
                return false;

            return sCode.Substring(0, 1).ToUpper() == "T";
        }

        /// <summary>
        /// Null or empty input gives Undefined.
        /// </summary>
        public static DefectCodeType GetPACPDefectType(string sCode)
        {
            if (String.IsNullOrEmpty(sCode))
                return DefectCodeType.Undefined;

            // Checked before the first-letter switch because MB, MMS, MMM and MML would otherwise
            // fall under "M" and be classed as Miscellaneous.
            if (sCode.ToUpper() == "DB" || sCode.ToUpper() == "MB" || sCode.ToUpper() == "DI" || sCode.ToUpper() == "MMS" || sCode.ToUpper() == "MMM" || sCode.ToUpper() == "MML")
                return DefectCodeType.Structural;

            // Matching uses the uppercased first letter, and "I", "D" and "L" then check a
            // two-letter prefix.
            switch (sCode.Substring(0, 1).ToUpper())
            {
                case "C":
                case "F":
                case "B":
                case "H":
                case "X":
                case "J":
                case "S":
                case "W":
                    return DefectCodeType.Structural;
                case "R":
                case "O":
                case "V":
                case "G":
                    return DefectCodeType.OnM;
                case "T":
                case "A":
                    return DefectCodeType.Construction;
                case "M":
                    return DefectCodeType.Miscellaneous;
                case "I":
                    // "IS" codes are Construction; any other "I" code is Structural.
                    if (sCode.Length >= 2 && sCode.Substring(0, 2).ToUpper() == "IS") return DefectCodeType.Construction;
                    return DefectCodeType.Structural;
                case "D":
                    // "DA", "DS" and "DN" are Construction; every other "D" code is Structural.
                    if (sCode.Length >= 2 && (sCode.Substring(0, 2).ToUpper() == "DA" || sCode.Substring(0, 2).ToUpper() == "DS" || sCode.Substring(0, 2).ToUpper() == "DN"))
                        return DefectCodeType.Construction;
                    return DefectCodeType.Structural;
                case "L":
                    // Unlike "I" and "D", the default here is Construction, and only "LF" is
                    // Structural.
                    if (sCode.Length >= 2 && sCode.Substring(0, 2).ToUpper() == "LF")
                        return DefectCodeType.Structural;
                    return DefectCodeType.Construction;
                default:
                    // Digits, symbols and letters not listed above all give Undefined.
                    return DefectCodeType.Undefined;
            }
        }

	}
}
