/*
 * Holds one manhole's scores for a date in three parallel sets, overall, structural and OM. Each
 * set has a peak, total and mean number, and a quick score kept as text.
 */
using System;

namespace CyneTra.Core.Survey
{
    public class ManholeScoreResult
    {
        public string ManholeID { get; set; }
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
    }
}
