/*
 * Models manhole inspection rows: one observed condition per ManholeCondition and one pipe per
 * ManholeConnection, both tied to an inspection by InspectionID. Data annotations mark the
 * condition's key and the fields that are not stored. The static helpers classify a condition code
 * by its text alone. IsConnection checks the first letter. GetPACPDefectType checks whole-code
 * exceptions first, then the first letter, then two-letter prefixes for the letters I, D and L.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// ConditionID is the primary key through [Key]. InspectionID groups the rows that belong to
    /// one inspection.
    /// </summary>
    public class ManholeCondition
    {
        [Key]
        public long ConditionID { get; set; }
        public long InspectionID { get; set; }
        public string SourceID { get; set; }
        public double Distance { get; set; }
        public int Counter { get; set; }
        public string MH_Component_ID { get; set; }
        public string MACP_Code { get; set; }

        /// <summary>
        /// Code is a read-only alias of MACP_Code. It is not mapped, hidden from property grids and
        /// left out of JSON, so the value is stored and serialized once.
        /// </summary>
        [NotMapped]
        [Browsable(false)]
        [JsonIgnore]
        public string Code => MACP_Code;
        public string Continuous { get; set; }
        public double Value_1st_Dimension { get; set; }
        public double Value_2nd_Dimension { get; set; }
        public double Value_Percent { get; set; }
        public bool Joint { get; set; }
        public bool Step { get; set; }
        public double Clock_At_From { get; set; }
        public double Clock_To { get; set; }
        public string Remarks { get; set; }
        public string VCR_Time { get; set; }
        public double Grade { get; set; }
        public double Score { get; set; }
        public string DraftRehabMethod { get; set; }
        public double Cost { get; set; }

        /// <summary>
        /// QCCheck is not stored, so it starts at NoError whenever the constructor runs, including
        /// when rows are loaded.
        /// </summary>
        [NotMapped]
        public DefectCodeQCError QCCheck { get; set; }

        public ManholeCondition()
        {
            QCCheck = DefectCodeQCError.NoError;
        }

        public static bool IsConnection(string sCode)
        {
            // The empty check guards Substring(0, 1), which throws on "".
            if (string.IsNullOrEmpty(sCode))
                return false;

            // Matching ignores case, so "tb" and "TB" both count as connections.
            return sCode.Substring(0, 1).ToUpper() == "T";
        }
        //Use this method to help group MH defect codes into buckets.
        public static DefectCodeType GetPACPDefectType(string sCode)
        {
            if (string.IsNullOrEmpty(sCode))
                return DefectCodeType.Undefined;

            //Begin special cases that overrule the switch below
            if (sCode.ToUpper() == "DB" || sCode.ToUpper() == "MB" || sCode.ToUpper() == "DI"
                || sCode.ToUpper() == "MMS" || sCode.ToUpper() == "MMM" || sCode.ToUpper() == "MML")
                return DefectCodeType.Structural;
            //End special cases that overrule the switch below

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
                    // The length test keeps Substring(0, 2) from throwing on "I". "ISX" gives
                    // Construction, while "I" or "IN" gives Structural.
                    if (sCode.Length >= 2 && sCode.Substring(0, 2).ToUpper() == "IS")
                        return DefectCodeType.Construction;
                    return DefectCodeType.Structural;

                case "D":
                    // "DAE" and "DS" give Construction. "D" alone and "DZ" give Structural.
                    if (sCode.Length >= 2 && (sCode.Substring(0, 2).ToUpper() == "DA" || sCode.Substring(0, 2).ToUpper() == "DS"
                        || sCode.Substring(0, 2).ToUpper() == "DN"))
                        return DefectCodeType.Construction;
                    return DefectCodeType.Structural;

                case "L":
                    if (sCode.Length >= 2 && sCode.Substring(0, 2).ToUpper() == "LF")
                        return DefectCodeType.Structural;
                    return DefectCodeType.Construction;
                    
                // Digits and unlisted letters, such as "E" or "2", give Undefined, the same as an
                // empty code.
                default:
                    return DefectCodeType.Undefined;
            }
        }
    }
    /// <summary>
    /// One row per pipe at the manhole. It is linked by InspectionID, and Pipe_Number identifies
    /// the pipe.
    /// </summary>
    public class ManholeConnection
    {
        public long ConnectionID { get; set; }
        public long InspectionID { get; set; }
        public string SourceID { get; set; }
        public long Pipe_Number { get; set; }
        public long Clock_Position { get; set; }
        public double Rim_To_Invert { get; set; }
        public string Direction { get; set; }
        public string Material { get; set; }
        public string Shape { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string Pipe_Condition { get; set; }
        public string Pipe_Seal_Condition { get; set; }
        public string Pipe_Type { get; set; }
        public string Structure_ID { get; set; }
        public string Pipe_Comments { get; set; }
    }

}
