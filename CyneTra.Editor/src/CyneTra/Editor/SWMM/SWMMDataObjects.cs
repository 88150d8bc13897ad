using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

/// <summary>
/// A SWMM time series: its rows (date, time, value as the input file writes them; the date is
/// empty for series given in elapsed hours), or the external file it reads them from.
/// </summary>
public class TimeSeries
{
    public string AssetId { get; set; }
    public string Description { get; set; }
    public string Tag { get; set; }
    public bool UseFile { get; set; }
    public string File { get; set; }

    [Browsable(false)]
    public List<string[]> Values { get; set; }

    public void AddPoint(string sDate, string sTime, string sValue)
    {
        if (Values == null) Values = new List<string[]>();
        Values.Add(new[] { sDate ?? "", sTime ?? "", sValue ?? "" });
    }

    public override string ToString()
    {
        return AssetId;
    }
}

/// <summary>
/// An irregular channel cross section: Manning's n of the left bank, right bank and channel, the
/// bank stations, the station and elevation modifiers, and the (station, elevation) points.
/// </summary>
public class Transect
{
    public string AssetId { get; set; }
    public string Description { get; set; }
    public string Tag { get; set; }
    public double Nleft { get; set; }
    public double Nright { get; set; }
    public double Nchannel { get; set; }
    public double Xleft { get; set; }
    public double Xright { get; set; }
    public double Lfactor { get; set; }
    public double Wfactor { get; set; }
    public double Eoffset { get; set; }

    [Browsable(false)]
    public float[][] Values { get; set; }

    public void AddPoint(double rStation, double rElevation)
    {
        float[] pRow = { (float)rStation, (float)rElevation };
        Values = Values == null ? new[] { pRow } : Values.Concat(new[] { pRow }).ToArray();
    }

    /// <summary>
    /// The full depth of the section: its highest elevation less its lowest; 0 with no points.
    /// </summary>
    public double GetMaxDepth()
    {
        float[] pElevations = (Values ?? new float[0][]).Where(p => p != null && p.Length > 1).Select(p => p[1]).ToArray();
        return pElevations.Length < 1 ? 0 : pElevations.Max() - pElevations.Min();
    }

    public override string ToString()
    {
        return AssetId;
    }
}

public enum UHMonth {
    ALL = 0,
    All = ALL,
    JAN = 1,
    FEB = 2,
    MAR = 3,
    APR = 4,
    MAY = 5,
    JUN = 6,
    JUL = 7,
    AUG = 8,
    SEP = 9,
    OCT = 10,
    NOV = 11,
    DEC = 12
}

/// <summary>Short, medium or long term response of an RDII unit hydrograph.</summary>
public enum UHTerm {
    SHORT = 0,
    Short = SHORT,
    MEDIUM = 1,
    Medium = MEDIUM,
    LONG = 2,
    Long = LONG
}

/// <summary>One RTK unit hydrograph: the R, T, K values and the initial abstraction depths.</summary>
public class UnitHydrograph
{
    public UHMonth Month { get; set; }
    public UHTerm Term { get; set; }
    public double R { get; set; }
    public double T { get; set; }
    public double K { get; set; }
    public double Dmax { get; set; }
    public double Drec { get; set; }
    public double D0 { get; set; }
}

/// <summary>A group of unit hydrographs and the rain gage that drives them.</summary>
public class UHGroup
{
    public string AssetId { get; set; }
    public string Description { get; set; }
    public string Tag { get; set; }
    public string Raingage { get; set; }

    [Browsable(false)]
    public List<UnitHydrograph> UHs { get; set; }

    public override string ToString()
    {
        return AssetId;
    }
}

/// <summary>One unit hydrograph of a group as a flat row, with the group's id and rain gage.</summary>
public class UHDataRec
{
    public string AssetId { get; set; }
    public string Raingage { get; set; }
    public UHMonth Month { get; set; }
    public UHTerm Term { get; set; }
    public double R { get; set; }
    public double T { get; set; }
    public double K { get; set; }
    public double Dmax { get; set; }
    public double Drec { get; set; }
    public double D0 { get; set; }

    /// <summary>Groups in order, each group's hydrographs in order; null groups give an empty list.</summary>
    public static List<UHDataRec> GetList(List<UHGroup> groups)
    {
        return (groups ?? new List<UHGroup>())
            .Where(group => group != null)
            .SelectMany(group => (group.UHs ?? new List<UnitHydrograph>()).Select(uh => new UHDataRec
            {
                AssetId = group.AssetId, Raingage = group.Raingage, Month = uh.Month, Term = uh.Term,
                R = uh.R, T = uh.T, K = uh.K, Dmax = uh.Dmax, Drec = uh.Drec, D0 = uh.D0
            }))
            .ToList();
    }

    /// <summary>
    /// Rebuilds every group's hydrographs (and rain gage) from the edited rows, in row order; a
    /// group with no rows ends up with none, and rows whose id matches no group are dropped. A
    /// null or empty group list is left untouched.
    /// </summary>
    public static void SaveData(List<UHGroup> groups, List<UHDataRec> rows)
    {
        if (groups == null || groups.Count < 1) return;
        foreach (var group in groups.Where(group => group != null))
        {
            var own = (rows ?? new List<UHDataRec>()).Where(row => row != null && row.AssetId == group.AssetId).ToList();
            group.UHs = own.Select(row => new UnitHydrograph
            {
                Month = row.Month, Term = row.Term, R = row.R, T = row.T, K = row.K, Dmax = row.Dmax, Drec = row.Drec, D0 = row.D0
            }).ToList();
            if (own.Count > 0) group.Raingage = own[0].Raingage;
        }
    }
}

/// <summary>A period of the simulation in which the routing is computed (the [EVENTS] section).</summary>
public class TimeEvent
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

/// <summary>One pollutant removal expression of a node.</summary>
public class TreatItem
{
    public string Pollut { get; set; }
    public string Func { get; set; }
}

/// <summary>The treatment expressions of a node; the grid cell shows their number, or "None".</summary>
public class Treatment
{
    public List<TreatItem> Treatments { get; set; } = new List<TreatItem>();

    public override string ToString()
    {
        return Treatments == null || Treatments.Count < 1 ? "None" : Treatments.Count.ToString();
    }
}
