/*
 * Holds one pipe's scores for a date in the same overall, structural and OM sets as the manhole
 * result, plus the pipe length and defect counts.
 */
using System;

namespace CyneTra.Core.Survey
{
    public class PipeScoreResult
    {
        public string PipeID { get; set; }

        public double PipeLength { get; set; }

        public DateTime Date { get; set; }

        public double PeakScore { get; set; }
        public string QuickScore { get; set; }
        public double TotalScore { get; set; }
        public double MeanScore { get; set; }

        public double StructuralPeakScore { get; set; }
        public string StructuralQuickScore { get; set; }
        public double StructuralTotalScore { get; set; }
        public double StructuralMeanScore { get; set; }

        public double OMPeakScore { get; set; }
        public string OMQuickScore { get; set; }
        public double OMTotalScore { get; set; }
        public double OMMeanScore { get; set; }

        public int CountOfDefects { get; set; }
        /// <summary>
        /// This rate is stored as an int, so it can only hold whole numbers.
        /// </summary>
        public int CountOfDefectsPer100Length { get; set; }
    }
}
