/*
 * Holds the property-grid settings of the Air_Valve_3Stage device: the plain air valve fields plus
 * four switching settings. SurgeTank.GetObject fills all ten properties from its own same-named
 * values. Because of that, the 1.2 initializer on ExpansionConstant only matters when this class
 * is created some other way.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
  public class AirValve3Stage
  {
    [Category("Air Valve"), DisplayName("Junction ID"),
       Browsable(false)]
    public string AssetID { get; set; }

    [Category("Air Valve"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("Air Valve"), DisplayName("Outlet Pipe Diameter"),
      Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }

    [Category("Air Valve"), DisplayName("Init. Air Volume"),
      Description("Initial air volume (ft3 or m3).")]
    public double InitAVAirVol { get; set; }

    [Category("Air Valve"), DisplayName("Pipe Minor Loss"),
     Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    /// <summary>
    /// No initializer is set, so a directly created instance holds the enum's zero value, while
    /// SurgeTank starts this at Air_Volume. Whichever value it holds decides how SwitchValue is
    /// read.
    /// </summary>
    [Category("Air Valve"), DisplayName("Switching Type"),
      Description("This setting determines if the switch value is a Volume or Pressure")]
    public SwitchType SwitchType { get; set; }

    [Category("Air Valve"), DisplayName("Switching Delay Time"),
      Description("The time for the air valve to activate (seconds).")]
    public double SwitchDelay { get; set; }

    /// <summary>
    /// SurgeTank seeds this with 0.25, not the 6 it uses for the inlet and outlet diameters.
    /// </summary>
    [Category("Air Valve"), DisplayName("2nd Outflow Diameter"),
      Description("2nd outflow diameter (in or mm).")]
    public double SwitchOutletDiameter { get; set; }

    /// <summary>
    /// SurgeTank starts this at 0, the same as SwitchDelay.
    /// </summary>
    [Category("Air Valve"), DisplayName("Switching Value"),
      Description("The air volume or pressure at which the 2nd outflow pipe will be activated.")]
    public double SwitchValue { get; set; }

    [Category("Air Valve"), DisplayName("Expansion Constant"),
      Description("Gas expansion constant.")]
    public double ExpansionConstant { get; set; } = 1.2;
  }
}
