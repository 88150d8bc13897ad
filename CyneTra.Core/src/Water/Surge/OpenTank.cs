/*
 * Holds the property-grid settings of an open tank: connecting pipes and loss, initial and maximum
 * level, diameter and an optional volume curve reference. SurgeTank.GetObject copies all eight
 * properties from SurgeTank. No initializers are set here.
 */
using System.ComponentModel;
using CyneTra.Editor;

namespace CyneTra.Core.Water.Surge
{
  public class OpenTank
  {
    [Category("Open Tank"), DisplayName("Junction ID"),
     Browsable(false)]
    public string AssetID { get; set; }

    [Category("Open Tank"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("Open Tank"), DisplayName("Outlet Pipe Diameter"),
     Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }

    [Category("Open Tank"), DisplayName("Pipe Minor Loss"),
     Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    [Category("Open Tank"), DisplayName("Init. Level"),
    Description("Initial tank level (ft or m).")]
    public double InitLevel { get; set; }

    /// <summary>
    /// No other device class has a maximum level. SurgeTank starts it at 100, above an InitLevel of
    /// 50.
    /// </summary>
    [Category("Open Tank"), DisplayName("Max. Level"),
     Description("Maximum tank level (ft or m).")]
    public double MaxLevel { get; set; }

    [Category("Open Tank"), DisplayName("Tank Diameter"),
     Description("Tank diameter (ft or m).")]
    public double TankDiameter { get; set; }

    /// <summary>
    /// Edited through BaseStringConverter; SurgeTank passes null unless an ID was set.
    /// </summary>
    [Category("Open Tank"), DisplayName("Volume Curve ID"),
      Description("Volume curve ID for the open tank."),
      TypeConverter(typeof(BaseStringConverter))]
    public string VolumeCurveId { get; set; }
  }
}
