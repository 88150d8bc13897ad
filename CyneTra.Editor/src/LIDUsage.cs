/*
 * Holds a subcatchment's list of LID entries for a property grid, edited through LIDUsageEditor by
 * way of the Editor attribute. Each LIDItem turns its Area into a percentage of a subcatchment
 * area, and that area must first be passed in through SetSubcatchArea.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

[Editor(typeof(LIDUsageEditor), typeof(UITypeEditor))]
public class LIDUsage
{
    public List<LIDItem> LIDs { get; set; }

    public LIDUsage()
    {
        LIDs = new List<LIDItem>();
    }

    /// <summary>
    /// Shows "None" only when the list was set to null, so an empty list shows "0".
    /// </summary>
    public override string ToString()
    {
        if (LIDs == null) return "None";
        return LIDs.Count.ToString();
    }
}

public class LIDItem
{
    [DisplayName("Back to Pervious")]
    public bool ToPerv { get; set; } = false;


    [Category("(ID)")]
    [ReadOnly(true)]
    [DisplayName("LID Control")]
    public string LID { get; set; }


    [DisplayName("Units")]
    public int Number { get; set; }

    [DisplayName("Area (sq. ft)")]
    public double Area { get; set; }

    /// <summary>
    /// Returns 0 until SetSubcatchArea gives a positive area. Otherwise it is 100·Area/area, capped
    /// at 100 and rounded to two places: for example, 2500 over 10000 gives 25.
    /// </summary>
    [JsonIgnore]
    public double Percentege
    {
        get
        {
            double rValue = 0;
            if (m_rSubcatchArea > 0)
            {
                rValue = 100 * Area / m_rSubcatchArea;
                if (rValue > 100) rValue = 100;
            }

            rValue = Math.Round(rValue, 2);
            return rValue;
        }
    }

    public double Width { get; set; }

    [DisplayName("Init. Saturated (%)")]
    public double InitSat { get; set; }

    [DisplayName("% of Impervious")]
    public double FromImp { get; set; }

    [DisplayName("% of Pervious")]
    public double FromPerv { get; set; }

    [DisplayName("Report File")]
    public string RptFile { get; set; }

    public string DrainTo { get; set; }

    private double m_rSubcatchArea = 0;

    public void SetSubcatchArea(double rArea)
    {
        m_rSubcatchArea = rArea;
    }
}
