/*
 * Maps a defect score from 0 to 5 to a fixed RGB colour, with one table row per score. GetRgb
 * reads the row for the given score.
 */
using System;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// 缺陷评分颜色的预设定，定量的颜色组织0-5
    /// </summary>
    public static class DefectScorePaletteDefaults
    {
        /// <summary>
        /// Each row is one score's red, green and blue bytes, in that column order. Score 0 is row
        /// 0. Adding a row raises Count and widens the valid score range.
        /// </summary>
        private static readonly byte[,] ScoreColors = new byte[,]
        {
            {34, 177, 76},
            {153, 217, 234},
            {63, 72, 204},
            {239, 228, 76},
            {255, 174, 0},
            {204, 102, 0}
        };

        public static int Count => ScoreColors.GetLength(0);

        public static void GetRgb(int score, out byte red, out byte green, out byte blue)
        {
            // Any score outside 0 to Count-1 throws instead of reading past the table. With six
            // rows, score 6 or -1 throws.
            if (score < 0 || score >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(score));
            }

            red = ScoreColors[score, 0];
            green = ScoreColors[score, 1];
            blue = ScoreColors[score, 2];
        }
    }
}
