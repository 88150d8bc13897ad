/*
 * Holds the settings of the PRV device: hidden junction and monitoring node IDs, a Connecting Pipe
 * group, and opening and closing pressures and times. SurgeTank.GetObject copies all ten
 * properties from SurgeTank and sets no defaults of its own.
 */
using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
  public class PRV
  {
    [DisplayName("Junction ID"),
     Browsable(false)]
    public string AssetID { get; set; }

    /// <summary>
    /// Hidden from the grid like AssetID, so both IDs arrive only through the copy in
    /// SurgeTank.GetObject.
    /// </summary>
    [DisplayName("Monitering Node ID"),
     Browsable(false)]
    public string NodeID { get; set; }

    [Category("Connecting Pipe"), DisplayName("Inlet Pipe Diameter"),
      Description("Inlet pipe diameter (in or mm).")]
    public double InletDiameter { get; set; }

    [Category("Connecting Pipe"), DisplayName("Outlet Pipe Diameter"),
      Description("Outlet pipe diameter (in or mm).")]
    public double OutletDiameter { get; set; }


    [Category("Connecting Pipe"), DisplayName("Pipe Minor Loss"),
      Description("Minor loss coefficient of the connecting pipes.")]
    public double Minorloss { get; set; }

    /// <summary>
    /// The pressure and time settings have no Category, so the grid lists them outside the
    /// Connecting Pipe group. Under SurgeTank's defaults they arrive as 150, 50 and 0 for the
    /// pressures and 1 and 5 for the times.
    /// </summary>
    [DisplayName("Opening Pressure"),
      Description("Opening pressure (psi or m).")]
    public double OpenPressure { get; set; }

    [DisplayName("Closing Pressure"),
      Description("Closing pressure (psi or m).")]
    public double ClosePressure { get; set; }

    [DisplayName("External Pressure"),
    Description("External pressure (psi or m).")]
    public double ExternalPressure { get; set; }

    [DisplayName("Opening Time"),
    Description("The time that the valve takes to fully open (seconds).")]
    public double OpenTime { get; set; }

    [DisplayName("Closing Time"),
    Description("The time that the valve takes to fully close (seconds).")]
    public double CloseTime { get; set; }
  }
}
