/*
 * Describes one observation recorded in a pipe inspection: its distance along the run, PACP defect
 * code, characterizations, clock positions, dimensions, remarks, images, score and cost. Entity
 * Framework annotations mark UID as the key and keep members such as SourceID, Ch1, Ch2, the image
 * fields, QCCheck and Length out of the database. Static helpers classify code strings:
 * IsConnection spots connection codes, and GetPACPDefectType sorts codes into structural,
 * operation-and-maintenance, construction or miscellaneous groups. CondtionDescription carries a
 * flat set of display fields.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
	public class Condition
	{
        #region Render

        /// <summary>
        /// The constructor assigns a fresh GUID, so each new instance has its own key before it is
        /// saved. The key is hidden from the grid and from JSON.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [JsonIgnore]
        [System.ComponentModel.Browsable(false)]
        public virtual Guid UID { get; set; }
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public string SourceID { get; set; }
		public long ConditionID { get; set; }
		public long InspectionID { get; set; }
		public double Distance { get; set; }
		public int Counter { get; set; }
		[DisplayName("Defect Code")]
		public string PACP_Code { get; set; }
        /// <summary>
        /// Read-only alias for PACP_Code that is not stored, shown or serialized.
        /// </summary>
        [NotMapped]
        [System.ComponentModel.Browsable(false)]
        [JsonIgnore]
        public string Code
        {
            get
            {
                return PACP_Code;
            }
        }
        [DisplayName("Characterization 1")]
        [NotMapped]
        public string Ch1 { get; set; }

        [DisplayName("Characterization 2")]
        [NotMapped]
        public string Ch2 { get; set; }

        public string Continuous { get; set; }

		public double Value_1st_Dimension { get; set; }

		public double Value_2nd_Dimension { get; set; }

		public double Value_Percent { get; set; }

		public bool Joint { get; set; }

		public double? Clock_At_From { get; set; }

		/// <summary>
		/// A missing clock position reads as 0, which GetClockSize treats as unset.
		/// </summary>
		public double GetFromClock()
		{
			if (!this.Clock_At_From.HasValue)
				return .0;
			else
				return this.Clock_At_From.Value;
		}

		public double? Clock_To { get; set; }

		public double GetToClock()
		{
			if (!this.Clock_To.HasValue)
				return .0;
			else
				return this.Clock_To.Value;
		}

		public string Remarks { get; set; }

		public string VCR_Time { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public string Image { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public string Image_Loc { get; set; }

		public double Score { get; set; }

		public string DraftRehabMethod { get; set; }

		public double Cost { get; set; }
        [NotMapped]
        public DefectCodeQCError QCCheck { get; set; }
        /// <summary>Length a continuous defect covers, set on its finish row by Inspection.PopulateConditionLengths.</summary>
        [NotMapped, JsonIgnore]
        public double Length { get; set; }

        #endregion

        #region Construction
        public Condition()
		{
			this.UID = Guid.NewGuid();
            this.QCCheck = DefectCodeQCError.NoError;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Counts the clock hours a defect spans. 12 to 12 counts as the full 12, and two positive
		/// positions give their absolute difference, e.g. 3 to 9 gives 6. A null or zero on either
		/// end gives 0, since lifted comparisons with null are false.
		/// </summary>
		public double GetClockSize()
		{
			double dSize = 0.0;

			if (this.Clock_At_From == 12 && this.Clock_To == 12)
				dSize = 12;
			else if (this.Clock_At_From > 0 && this.Clock_To > 0)
				dSize = Math.Abs(this.GetToClock() - this.GetFromClock());

			return dSize;
		}

		/// <summary>
		/// Matches BCA in any case, or any code whose first letter is T. A null or empty code
		/// returns false before Substring can throw.
		/// </summary>
		public static bool IsConnection(string sCode)
		{
            if (string.IsNullOrEmpty(sCode))
                return false;

			if (sCode.ToUpper() == "BCA")
				return true;
			return sCode.Substring(0,1).ToUpper() == "T";
		}

		public static DefectCodeType GetPACPDefectType(string sCode)
		{
            if (string.IsNullOrEmpty(sCode))
                return DefectCodeType.Undefined;

            // These exact codes are checked first because the first-letter switch would place some
            // of them elsewhere. MB, MMS, MMM and MML would otherwise fall to the M case and come
            // back Miscellaneous.
            if(sCode.ToUpper() == "DB" || sCode.ToUpper() == "MB"  || sCode.ToUpper() == "DI" || sCode.ToUpper() == "MMS" || sCode.ToUpper() == "MMM" || sCode.ToUpper() == "MML")
            {
                return DefectCodeType.Structural;
            }
            // Otherwise the first letter decides, and the I, D and L cases refine on the first two
            // letters. The length checks keep Substring(0, 2) from throwing on one-letter codes
            // such as "D".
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
                    if (sCode.Length >= 2)
                    {
                        if (sCode.Substring(0, 2).ToUpper() == "IS")
                        {
                            return DefectCodeType.Construction;
                        }
                    }
                    return DefectCodeType.Structural;
               // DA, DS and DN prefixes are Construction; any other D code, including DB and DI,
               // is Structural.
               case "D":
                    if (sCode.Length >= 2)
                    {
                        if (sCode.Substring(0, 2).ToUpper() == "DA" || sCode.Substring(0, 2).ToUpper() == "DS" || sCode.Substring(0, 2).ToUpper() == "DN" )
                        {
                            return DefectCodeType.Construction;
                        }
                    }
                    return DefectCodeType.Structural;
                // L codes default to Construction, with LF as the only Structural prefix.
                case "L":
                    if (sCode.Length >= 2)
                    {
                        if (sCode.Substring(0, 2).ToUpper() == "LF")
                        {
                            return DefectCodeType.Structural;
                        }
                    }
                    return DefectCodeType.Construction;
                // Any other first letter, digit or symbol gives Undefined.
                default:
					return DefectCodeType.Undefined;
			}
		}

		#endregion

	}

	/// <summary>
	/// Plain data holder with no behavior, carrying a subset of a condition's display fields plus a
	/// Description text.
	/// </summary>
	public class CondtionDescription
	{
		public double Distance { get; set; }
		public string Code { get; set; }
		public string Continuous { get; set; }
		public double? Clock_At_From { get; set; }
		public double? Clock_To { get; set; }
		public string Description { get; set; }
		public string Image { get; set; }
		public string Image_Loc { get; set; }
		public double Score { get; set; }
	}
}
