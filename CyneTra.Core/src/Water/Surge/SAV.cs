/*
 * Holds the settings of the SAV device: hidden junction and monitoring node IDs, a Connecting Pipe
 * group, one opening pressure, and open, close and hold times. SurgeTank.GetObject copies all ten
 * properties from SurgeTank; none has an initializer.
 */
using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
  public class SAV
  {
    [DisplayName("Junction ID"),
     Browsable(false)]
    public string AssetID { get; set; }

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
    /// Unlike PRV there is no closing pressure; only this opening pressure is copied, 150 by
    /// SurgeTank's default.
    /// </summary>
    [DisplayName("Opening Pressure"),
      Description("Opening pressure (psi or m).")]
    public double OpenPressure { get; set; }

    [DisplayName("External Pressure"),
    Description("External pressure (psi or m).")]
    public double ExternalPressure { get; set; }

    [DisplayName("Opening Time"),
    Description("The time that the valve takes to fully open (seconds).")]
    public double OpenTime { get; set; }

    [DisplayName("Closing Time"),
    Description("The time that the valve takes to fully close (seconds).")]
    public double CloseTime { get; set; }

    /// <summary>
    /// No other device class has this. SurgeTank starts it at 10, so under the defaults the valve
    /// opens in 1, holds for 10 and closes in 5.
    /// </summary>
    [DisplayName("Opening Duration"),
    Description("The duration that the valve remain fully open (seconds).")]
    public double OpenDuration { get; set; }
  }
}
