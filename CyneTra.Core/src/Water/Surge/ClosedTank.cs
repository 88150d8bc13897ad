/*
 * Holds the property-grid settings of a closed tank: connecting pipes and loss, tank volume,
 * initial air volume, level, diameter, orientation, an optional volume curve reference and a
 * Hybrid flag. SurgeTank.GetObject builds one for Closed_Tank and copies all thirteen properties
 * from SurgeTank. The initializers here therefore matter only for instances made directly. It
 * differs from BladderTank by taking InitAirVol and Hybrid in place of PresetPressure.
 */
using System.ComponentModel;
using CyneTra.Editor;

namespace CyneTra.Core.Water.Surge
{
  public class ClosedTank
  {
    [Category("Closed Tank"), DisplayName("Junction ID"),
     Browsable(false)]
    public string AssetID { get; set; }

    [Category("Closed Tank"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("Closed Tank"), DisplayName("Outlet Pipe Diameter"),
      Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }

    [Category("Closed Tank"), DisplayName("Tank Volume"),
      Description("Closed tank volume (ft3 or m3).")]
    public double TankVol { get; set; }

    /// <summary>
    /// SurgeTank starts this at 200 against a TankVol of 1000. It is kept apart from InitAVAirVol,
    /// which feeds the air valves.
    /// </summary>
    [Category("Closed Tank"), DisplayName("Init. Air Volume"),
      Description("Initial air volume (ft3 or m3).")]
    public double InitAirVol { get; set; }

    [Category("Closed Tank"), DisplayName("Pipe Minor Loss"),
     Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    [Category("Closed Tank"), DisplayName("Init. Level"),
    Description("Initial tank level (ft or m).")]
    public double InitLevel { get; set; }

    [Category("Closed Tank"), DisplayName("Tank Diameter"),
     Description("Tank diameter (ft or m).")]
    public double TankDiameter { get; set; }

    /// <summary>
    /// Edited through BaseStringConverter in the grid; SurgeTank passes null unless an ID was set.
    /// </summary>
    [Category("Closed Tank"), DisplayName("Volume Curve ID"),
     Description("Volume curve ID for the closed tank."),
     TypeConverter(typeof(BaseStringConverter))]
    public string VolumeCurveId { get; set; }

    [Category("Closed Tank"), DisplayName("Expansion Constant"),
      Description("Gas expansion constant used to fill the bladder (normally between 1 for isothermal compression and 1.4 for adiabatic which is available from the tank manufacturer).  The default value is 1.2.")]
    public double ExpansionConstant { get; set; } = 1.2;

    /// <summary>
    /// Vertical is only the starting value for a new instance; GetObject replaces it with the
    /// SurgeTank value.
    /// </summary>
    [Category("Closed Tank"), DisplayName("Orientation"),
     Description("Vertical or horizontal tank.")]
    public TankShape TankShape { get; set; } = TankShape.Vertical;

    [Category("Closed Tank")]
    [DisplayName("Calculate Init. Level")]
    [Description("Whether to calculate initial level.")]
    public bool CalInitLevel { get; set; } = false;

    /// <summary>
    /// Hybrid appears on no other device class. SurgeTank holds it under the label Hybrid (for
    /// Closed Tank) and hides it from its own grid.
    /// </summary>
    [Category("Closed Tank")]
    [DisplayName("Hybrid")]
    [Description("Whether it is a hybrid tank.")]
    public bool Hybrid { get; set; } = false;
  }
}
