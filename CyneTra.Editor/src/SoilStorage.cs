using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.DataAnnotations;

namespace CyneTra.Editor.SWMM;

[Editor(typeof(SoilStorageEditor), typeof(UITypeEditor))]
public class SoilStorage
{
    /// <summary>
    /// Returns "Yes" for every instance, whatever its values.
    /// </summary>
    public override string ToString()
    {
        return "Yes";
    }

    /// <summary>
    /// Defaults to "*" rather than blank, so the blank-node case in the Description does not apply
    /// to a new instance.
    /// </summary>
    [Category("(ID)")]
    [DisplayName("Receiving Node")]
    [Description("ID of a node in the conveyance system where Soil I&I and GW I&I are sent. If blank, it follows the subcatchment outlet chain to the terminal sewer node.")]
    public string Node { get; set; } = "*";

    [Category("1: Upper Zone Storage")]
    [DisplayName("Soil Storage Depth")]
    [Description("Maximum depth of the upper soil reservoir (ft or m).")]
    [Range(double.Epsilon, double.MaxValue)]
    public double SoilDepth { get; set; } = 3;

    /// <summary>
    /// A lower bound of double.Epsilon puts 0 itself out of range, while any positive value up to
    /// 100 is in range.
    /// </summary>
    [Category("1: Upper Zone Storage")]
    [DisplayName("Soil Porosity (%)")]
    [Description("Storage fraction of the upper soil reservoir, expressed as a percentage greater than 0 and no more than 100.")]
    [Range(double.Epsilon, 100)]
    public double SoilPor { get; set; } = 42;

    /// <summary>
    /// With the defaults, a depth of 3 and a saturation of 35% give a starting upper-soil level of
    /// 0.35 × 3 = 1.05 (ft or m).
    /// </summary>
    [Category("1: Upper Zone Storage")]
    [DisplayName("Initial Soil Saturation (%)")]
    [Description("Initial upper-soil water level as a percentage of Soil Storage Depth.")]
    [Range(0.0, 100.0)]
    public double InitialSoilSat { get; set; } = 35;

    /// <summary>
    /// Uses the same base as InitialSoilSat, so with both at 35 the soil starts exactly at the
    /// percolation threshold.
    /// </summary>
    [Category("2:  Percolation and Soil I&I")]
    [DisplayName("Percolation Threshold (%)")]
    [Description("Upper-soil water level, as a percentage of Soil Storage Depth, above which percolation begins.")]
    [Range(0.0, 100.0)]
    public double PercThreshold { get; set; } = 35;

    [Category("2:  Percolation and Soil I&I")]
    [DisplayName("Percolation Coefficient (days)")]
    [Description("Controls how quickly water drains from the upper soil reservoir once it is above the percolation threshold. Larger = slower.")]
    [Range(double.Epsilon, double.MaxValue)]
    public double PercCoeff { get; set; } = 7;

    /// <summary>
    /// Splits percolated water: 20 sends 0.2 of it to the sewer and 0.8 to groundwater.
    /// </summary>
    [Category("2:  Percolation and Soil I&I")]
    [DisplayName("Rainfall Induced Infil. Fraction (%)")]
    [Description("Percentage of percolated water sent directly to the sewer as rainfall induced infiltration and inflow. The remainder becomes groundwater recharge.")]
    [Range(0.0, 100.0)]
    public double PercPct { get; set; } = 20;

    [Category("3: Lower Zone Storage")]
    [DisplayName("Groundwater Porosity (%)")]
    [Description("Storage fraction of the lower groundwater reservoir, expressed as a percentage greater than 0 and no more than 100.")]
    [Range(double.Epsilon, 100)]
    public double GroundPor { get; set; } = 25;

    /// <summary>
    /// Has no Range attribute and is always an absolute elevation, unlike the two thresholds below.
    /// </summary>
    [Category("3: Lower Zone Storage")]
    [DisplayName("Initial Groundwater Elevation")]
    [Description("Initial absolute groundwater elevation (ft or m). This value is never interpreted as a relative offset.")]
    public double InitialGroundLevel { get; set; } = 645;

    [Category("4: Baseflow")]
    [DisplayName("Baseflow Threshold")]
    [Description("Groundwater level at which baseflow begins (ft or m). Its interpretation is controlled by Baseflow Threshold Type.")]
    public double BaseThreshold { get; set; } = 1;

    /// <summary>
    /// With the default Relative, a BaseThreshold of 1 means one unit above the receiving-node
    /// invert.
    /// </summary>
    [Category("4: Baseflow")]
    [DisplayName("Baseflow Threshold Type")]
    [Description("RELATIVE interprets Baseflow Threshold as an offset above the receiving-node invert. ABSOLUTE interprets it as an elevation.")]
    public SoilStorageThresholdType BaseType { get; set; } = SoilStorageThresholdType.Relative;

    [Category("4: Baseflow")]
    [DisplayName("Baseflow Coefficient (days)")]
    [Description("Controls how quickly groundwater leaves as baseflow when it is above the baseflow threshold. Larger = slower.")]
    [Range(double.Epsilon, double.MaxValue)]
    public double BaseCoeff { get; set; } = 250;


    [Category("5: Groundwater Infiltration")]
    [DisplayName("GW I&I Threshold")]
    [Description("Groundwater threshold for possible sewer infiltration (ft or m). Its interpretation is controlled by groundwater infiltration and inflow threshold type.")]
    public double InfilThreshold { get; set; } = 3;

    /// <summary>
    /// Set separately from BaseType, so switching one threshold to Absolute leaves the other as it
    /// was.
    /// </summary>
    [Category("5: Groundwater Infiltration")]
    [DisplayName("GW I&I Threshold Type")]
    [Description("RELATIVE interprets groundwater infiltration and inflow threshold as an offset above the receiving-node invert. ABSOLUTE interprets it as an elevation.")]
    public SoilStorageThresholdType InfilType { get; set; } = SoilStorageThresholdType.Relative;

    [Category("5: Groundwater Infiltration")]
    [DisplayName("GW I&I Coefficient ")]
    [Description("Groundwater flow coefficient in day per length^2.5. It is in the denominator of the flow equation, so larger values produce less groundwater infiltration and inflow for the same head.")]
    [Range(double.Epsilon, double.MaxValue)]
    public double InfilCoeff { get; set; } = 0.05;
}
