/*
 * Checks that pattern multipliers flatten into one grid row per value, and that edited grid rows
 * are written back into the patterns they name.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Editor.SWMM;
using Xunit;

namespace CyneTra.Editor.Tests;

public class PatternDataRecTests
{
    [Fact]
    public void GridRowsGoBackToTheirPatternsInSequenceOrder()
    {
        List<Pattern> pPatterns = new List<Pattern>
        {
            new Pattern { AssetId = "DWF", Values = new[] { 1f, 2f } },
            new Pattern { AssetId = "WET", Values = new[] { 5f } },
        };
        List<PatternDataRec> pRows = PatternDataRec.GetList(pPatterns);
        // Seq is the index into a pattern's Values, counted from 0 within each pattern.
        Assert.Equal(new[] { ("DWF", 0, 1f), ("DWF", 1, 2f), ("WET", 0, 5f) }, pRows.Select(r => (r.ID, r.Seq, r.Multiplier)));

        // Rows edited in the grid: out of order, one for an unknown pattern, one without an ID, none left for WET.
        List<PatternDataRec> pEdited = new List<PatternDataRec>
        {
            new PatternDataRec { ID = "DWF", Seq = 2, Multiplier = 0.5f },
            new PatternDataRec { ID = "XX", Seq = 0, Multiplier = 9f },
            new PatternDataRec { ID = "DWF", Seq = 0, Multiplier = 1.5f },
            new PatternDataRec { ID = "", Seq = 1, Multiplier = 7f },
        };
        PatternDataRec.SaveData(pPatterns, pEdited);
        // DWF's rows with Seq 2 and 0 are put in Seq order and the gap at 1 closes, giving 1.5
        // then 0.5.
        Assert.Equal(new[] { 1.5f, 0.5f }, pPatterns[0].Values);
        // WET has no rows left, so its Values become null rather than an empty array. The XX row
        // and the blank-ID row are dropped.
        Assert.Null(pPatterns[1].Values);
    }
}
