/*
 * Holds the property-grid settings of a one way tank: connecting pipes, initial level and
 * diameter, a CV group and a volume curve reference. No property has an initializer, so a directly
 * created instance starts at zero and null. SurgeTank.GetObject copies all ten properties from
 * SurgeTank, where the CV values start at 6, 0.5 and 0.4.
 */
using System.ComponentModel;
using CyneTra.Editor;

namespace CyneTra.Core.Water.Surge
{
  public class OneWayTank
  {
    [Category("One Way Tank"), DisplayName("Junction ID"),
     Browsable(false)]
    public string AssetID { get; set; }

    [Category("One Way Tank"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("One Way Tank"), DisplayName("Outlet Pipe Diameter"),
      Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }

    [Category("One Way Tank"), DisplayName("Pipe Minor Loss"),
     Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    [Category("One Way Tank"), DisplayName("Init. Level"),
    Description("Initial tank level (ft or m).")]
    public double InitLevel { get; set; }

    [Category("One Way Tank"), DisplayName("Tank Diameter"),
     Description("Tank diameter (ft or m).")]
    public double TankDiameter { get; set; }

    /// <summary>
    /// This class is the only one that receives the three CV settings from SurgeTank.
    /// </summary>
    [Category("One Way Tank"), DisplayName("CV Diameter"),
      Description("Check valve diameter (in or mm).")]
    public double CVDiameter { get; set; }

    [Category("One Way Tank"), DisplayName("CV Loss Coefficient"),
      Description("Check valve loss coefficient.")]
    public double CVLossCoefficient { get; set; }

    [Category("One Way Tank"), DisplayName("CV Open/Close Time (sec)"),
     Description("Check valve open or close time (second).")]
    public double CVTime { get; set; }

    /// <summary>
    /// Edited through BaseStringConverter in the grid; null unless SurgeTank has a curve ID set.
    /// </summary>
    [Category("One Way Tank"), DisplayName("Volume Curve ID"),
      Description("Volume curve ID for the one way tank."),
      TypeConverter(typeof(BaseStringConverter))]
    public string VolumeCurveId { get; set; }
  }
}
