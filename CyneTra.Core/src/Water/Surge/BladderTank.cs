/*
 * Holds the property-grid settings of a bladder tank: connecting pipe sizes and loss, tank volume,
 * diameter and orientation, preset pressure, initial level and an optional volume curve reference.
 * SurgeTank.GetObject builds one for Bladder_Tank and copies all twelve properties from the
 * SurgeTank fields of the same name. The initializers below therefore only hold when the class is
 * created directly. Unlike ClosedTank, it takes a preset pressure rather than an initial air
 * volume.
 */
using System.ComponentModel;
using CyneTra.Editor;

namespace CyneTra.Core.Water.Surge
{
  public class BladderTank
  {
    [Category("Bladder Tank"), DisplayName("Junction ID"),
       Browsable(false)]
    public string AssetID { get; set; }

    [Category("Bladder Tank"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("Bladder Tank"), DisplayName("Outlet Pipe Diameter"),
      Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }

    [Category("Bladder Tank"), DisplayName("Pipe Minor Loss"),
     Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    [Category("Bladder Tank"), DisplayName("Tank Volume"),
      Description("Closed tank volume (ft3 or m3).")]
    public double TankVol { get; set; }

    /// <summary>
    /// Only this class receives SurgeTank.PresetPressure, which SurgeTank starts at 30.
    /// </summary>
    [Category("Bladder Tank"), DisplayName("Preset Pressure"),
     Description("Inital pressure of the bladder tank (psi or m).")]
    public double PresetPressure { get; set; }

    [Category("Bladder Tank"), DisplayName("Init. Level"),
    Description("Initial tank level (ft or m).")]
    public double InitLevel { get; set; }

    [Category("Bladder Tank"), DisplayName("Tank Diameter"),
     Description("Tank diameter (ft or m).")]
    public double TankDiameter { get; set; }

    /// <summary>
    /// The grid edits this ID through BaseStringConverter. SurgeTank passes null here unless a
    /// curve ID has been set on it.
    /// </summary>
    [Category("Bladder Tank"), DisplayName("Volume Curve ID"),
     Description("Volume curve ID for the bladder tank."),
     TypeConverter(typeof(BaseStringConverter))]
    public string VolumeCurveId { get; set; }

    [Category("Bladder Tank"), DisplayName("Expansion Constant"),
      Description("Gas expansion constant used to fill the bladder (normally between 1 for isothermal compression and 1.4 for adiabatic which is available from the tank manufacturer).  The default value is 1.2.")]
    public double ExpansionConstant { get; set; } = 1.2;

    /// <summary>
    /// Vertical is only the starting value for a new instance; GetObject replaces it with the
    /// SurgeTank value.
    /// </summary>
    [Category("Bladder Tank"), DisplayName("Orientation"),
      Description("Vertical or horizontal tank.")]
    public TankShape TankShape { get; set; } = TankShape.Vertical;

    /// <summary>
    /// Shared with ClosedTank only, and copied from SurgeTank.CalInitLevel, which also starts
    /// false.
    /// </summary>
    [Category("Bladder Tank")]
    [DisplayName("Calculate Init. Level")]
    [Description("Whether to calculate initial level.")]
    public bool CalInitLevel { get; set; } = false;
  }
}
