/*
 * Holds the editable settings of a plain air valve. The Category, DisplayName and Description
 * attributes set how a property grid groups and labels each value. SurgeTank.GetObject builds one
 * for Air_Valve and copies all six properties from the SurgeTank that calls it.
 */
using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
  public class AirValve
  {
    /// <summary>
    /// Browsable(false) keeps the junction ID out of the grid, so the grid cannot edit it.
    /// </summary>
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

    [Category("Air Valve"), DisplayName("Expansion Constant"),
      Description("Gas expansion constant.")]
    public double ExpansionConstant { get; set; } = 1.2;
  }
}
