/*
 * Stores a pattern's multipliers as a float array and turns lists of patterns into per-value rows
 * (ID, Seq, Multiplier) and back again. GetList emits one row per value, numbered from 0. SaveData
 * first clears every pattern's Values, then rebuilds them from the rows grouped by ID and ordered
 * by Seq, so the rows must hold the whole set of values for each pattern.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class Pattern
{
    public string AssetId { get; set; }
    public string Description { get; set; }
    public string Tag { get; set; }
    public PatternFormat Type { get; set; }

    [Browsable(false)]
    public float[] Values { get; set; }

    [JsonIgnore]
    [Browsable(false)]
    public string Multipliers
    {
        // A read-only text view of Values: for example, {1, 0.5} gives "1, 0.5". It is left out of
        // JSON and hidden from the grid.
        get { return Values == null ? String.Empty : String.Join(", ", Values); }
    }

    /// <summary>
    /// Builds a fresh array holding the old values plus rY rather than growing the existing one.
    /// </summary>
    public void AddPoint(float rY)
    {
        if (Values == null) Values = new float[] { rY };
        else Values = Values.Concat(new float[] { rY }).ToArray();

    }
    /// <summary>
    /// When Values is null, the passed array itself is stored rather than a copy, so later writes
    /// to it change the pattern.
    /// </summary>
    public void AddPoint(float[] rYs)
    {
        if (Values == null) Values = rYs;
        else Values = Values.Concat(rYs).ToArray();

    }

    /// <summary>
    /// Builds an HOURLY pattern of 24 identical values.
    /// </summary>
    public static Pattern GetConstantTempPattern(string sAssetId, float rTemperature)
    {
        Pattern rPattern = new Pattern { AssetId = sAssetId };
        rPattern.Type = PatternFormat.HOURLY;
        rPattern.Values = new float[] {
                rTemperature, rTemperature, rTemperature, rTemperature, rTemperature,
                rTemperature, rTemperature, rTemperature, rTemperature, rTemperature,
                rTemperature, rTemperature, rTemperature, rTemperature, rTemperature,
                rTemperature, rTemperature, rTemperature, rTemperature, rTemperature,
                rTemperature, rTemperature, rTemperature, rTemperature,
            };
        return rPattern;
    }
}

public class PatternDataRec
{
    public string ID { get; set; }

    public int Seq { get; set; }
    public float Multiplier { get; set; }

    public static List<PatternDataRec> GetList(List<Pattern> pList)
    {
        List<PatternDataRec> rList = new List<PatternDataRec>();

        if (pList != null)
        {
            foreach (Pattern p in pList)
            {
                AddRec(rList, p);
            }
        }

        return rList;
    }

    private static void AddRec(List<PatternDataRec> pList, Pattern pPattern)
    {
        // Null patterns and patterns without values add no rows.
        if (pPattern == null || pPattern.Values == null) return;
        int iCount = 0;
        foreach (float f in pPattern.Values)
        {
            pList.Add(new PatternDataRec { ID = pPattern.AssetId, Seq = iCount, Multiplier = f });
            iCount++;
        }
    }
    public static void SaveData(List<Pattern> pList, List<PatternDataRec> pRecList)
    {
        if (pList == null || pList.Count < 1) return;

        // Values are cleared before the empty-records check, so a null or empty record list leaves
        // every pattern with null Values.
        pList.ForEach(p => p.Values = null);

        if (pRecList == null || pRecList.Count < 1) return;
        // Sorting by ID then Seq keeps only the order of Seq, not its numbers: Seq 0, 2 and 5 for
        // one ID yield a three-element array.
        List<PatternDataRec> aRecList = pRecList.OrderBy(p => p.ID).ThenBy(p => p.Seq).ToList();
        string sID = "";
        List<float> aValues = new List<float>();
        foreach (PatternDataRec p in aRecList)
        {
            if (String.IsNullOrWhiteSpace(p.ID)) continue;
            // A change of ID flushes the collected values to the first pattern with the previous
            // ID. Rows whose ID matches no pattern are dropped, and rows with a blank ID were
            // already skipped above.
            if (!String.IsNullOrEmpty(sID) && sID != p.ID)
            {
                Pattern rPattern = pList.FirstOrDefault(p => p.AssetId == sID);

                if (rPattern != null)
                {
                    rPattern.Values = aValues.ToArray();
                }
                aValues = new List<float>();
            }
            aValues.Add((float)p.Multiplier);
            sID = p.ID;
        }
        // The last ID group has no following row to trigger a flush, so it is written here.
        if (!String.IsNullOrEmpty(sID) && aValues.Count > 0)
        {
            Pattern rPattern = pList.FirstOrDefault(p => p.AssetId == sID);
            if (rPattern != null)
            {
                rPattern.Values = aValues.ToArray();
            }
            aValues = new List<float>();
        }

    }
}
