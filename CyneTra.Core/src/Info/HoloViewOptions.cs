/*
 * Display and filter options for defects and draft rehab methods in the holo view. Normalize
 * repairs the values so callers can rely on a defined display mode, scores within 0 to 5 with Min
 * not above Max, and a clean method list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class HoloViewOptions
    {
        public bool ShowDefectLabel { get; set; } = false;
        public bool ShowDraftRehabLabel { get; set; } = false;
        public bool ShowDefectScoreLegend { get; set; } = false;

        public HoloViewDraftRehabDisplayMode DraftRehabDisplayMode { get; set; } = HoloViewDraftRehabDisplayMode.Merged;

        public bool ShowStructuralDefects { get; set; } = true;
        public bool ShowOMDefects { get; set; } = true;
        public bool ShowConstructionDefects { get; set; } = true;
        public bool ShowMiscellaneousDefects { get; set; } = true;

        public int MinDefectScore { get; set; } = 0;
        public int MaxDefectScore { get; set; } = 5;

        public bool FilterDraftRehabMethods { get; set; } = true;
        public List<string> DraftRehabMethods { get; set; } = new List<string>();

        public void Normalize()
        {
            // An integer outside the enum, for example from stored data, falls back to Merged.
            if (!Enum.IsDefined(typeof(HoloViewDraftRehabDisplayMode), DraftRehabDisplayMode))
            {
                DraftRehabDisplayMode = HoloViewDraftRehabDisplayMode.Merged;
            }

            // Both scores are clamped to 0..5, then Max is raised to Min if they cross: Min 7 and
            // Max 3 become 5 and 5.
            MinDefectScore = Math.Max(0, Math.Min(5, MinDefectScore));
            MaxDefectScore = Math.Max(0, Math.Min(5, MaxDefectScore));
            if (MinDefectScore > MaxDefectScore)
            {
                MaxDefectScore = MinDefectScore;
            }

            // A null list becomes empty. Blank entries are dropped and the rest trimmed and
            // deduplicated ignoring case, keeping the first spelling, so " Cure " and "cure" leave
            // just "Cure".
            DraftRehabMethods = DraftRehabMethods?.Where(item => !string.IsNullOrWhiteSpace(item))
                                                 .Select(item => item.Trim())
                                                 .Distinct(StringComparer.OrdinalIgnoreCase)
                                                 .ToList()
                                 ?? new List<string>();
        }
    }
}
