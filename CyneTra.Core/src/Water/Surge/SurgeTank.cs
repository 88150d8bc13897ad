/*
 * Keeps one flat record of every setting any surge device type can use, each with a default, and
 * turns it into a type-specific settings object on demand. GetObject takes a SurgeTankType,
 * creates the matching class, copies only the fields that class has and returns it as object, so
 * callers must cast it by the type they passed. The copy is made by value at call time, so edits
 * to the returned object stay on that object. Fields for other types are never cleared, so they
 * keep their values when the chosen type changes.
 */
using System;

namespace CyneTra.Core.Water.Surge
{
  public class SurgeTank
  {
    #region Base properties
    /// <summary>
    /// GetObject copies neither Active nor Type, and picks the device from its nType argument
    /// rather than from Type.
    /// </summary>
    public bool Active { get; set; } = true;
    public SurgeTankType Type { get; set; } = SurgeTankType.Open_Tank;
    /// <summary>
    /// The inlet and outlet diameters and Minorloss stay visible in the grid and are copied into
    /// every device class.
    /// </summary>
    [System.ComponentModel.DisplayName("Inlet Pipe Diameter")]
    public double InletDiameter { get; set; } = 6;
    [System.ComponentModel.DisplayName("Outlet Pipe Diameter")]
    public double OutletDiameter { get; set; } = 6;
    [System.ComponentModel.DisplayName("Pipe Minor Loss")]
    public double Minorloss { get; set; } = 1;
    /// <summary>
    /// Most fields from here down are hidden from the grid here and are exposed instead on the
    /// device object that GetObject returns. TankVol feeds ClosedTank and BladderTank.
    /// </summary>
    [System.ComponentModel.DisplayName("Tank Volume")]
    [System.ComponentModel.Browsable(false)]
    public double TankVol { get; set; } = 1000;
    /// <summary>
    /// Feeds ClosedTank only; the air valves take InitAVAirVol below, which starts at 0 rather than
    /// 200.
    /// </summary>
    [System.ComponentModel.DisplayName("Init. Air Volume")]
    [System.ComponentModel.Browsable(false)]
    public double InitAirVol { get; set; } = 200;
    /// <summary>
    /// Feeds both AirValve and AirValve3Stage.
    /// </summary>
    [System.ComponentModel.DisplayName("Init. Air Volume for Air Valve")]
    [System.ComponentModel.Browsable(false)]
    public double InitAVAirVol { get; set; } = 0;
    /// <summary>
    /// Feeds BladderTank only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double PresetPressure { get; set; } = 30;
    /// <summary>
    /// Unlike the device classes, which hide it, SurgeTank shows the junction ID in the grid, and
    /// NodeID as well.
    /// </summary>
    [System.ComponentModel.DisplayName("Junction ID")]
    public string AssetID { get; set; }
    /// <summary>
    /// InitLevel and TankDiameter feed all four tank classes: open, one way, closed and bladder.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double InitLevel { get; set; } = 50;
    /// <summary>
    /// Feeds OpenTank only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double MaxLevel { get; set; } = 100;
    [System.ComponentModel.Browsable(false)]
    public double TankDiameter { get; set; } = 10;
    /// <summary>
    /// The three CV fields feed OneWayTank only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double CVDiameter { get; set; } = 6;
    [System.ComponentModel.Browsable(false)]
    public double CVLossCoefficient { get; set; } = 0.5;
    [System.ComponentModel.DisplayName("CV Open/Close Time (sec)")]
    [System.ComponentModel.Browsable(false)]
    public double CVTime { get; set; } = 0.4;
    /// <summary>
    /// OpenPressure feeds PRV, SAV and RuptureDisk. ClosePressure feeds PRV only. ExternalPressure
    /// feeds PRV, SAV, HSAV and ESAV.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double OpenPressure { get; set; } = 150;
    [System.ComponentModel.Browsable(false)]
    public double ClosePressure { get; set; } = 50;
    [System.ComponentModel.Browsable(false)]
    public double ExternalPressure { get; set; } = 0;
    /// <summary>
    /// Copied into PRV, SAV, HSAV and ESAV, which all hide it from their own grids.
    /// </summary>
    [System.ComponentModel.DisplayName("Monitoring Node ID")]
    public string NodeID { get; set; }
    /// <summary>
    /// OpenTime and CloseTime go to PRV, SAV, HSAV and ESAV; OpenDuration goes to SAV alone.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double OpenTime { get; set; } = 1;
    [System.ComponentModel.Browsable(false)]
    public double CloseTime { get; set; } = 5;
    [System.ComponentModel.Browsable(false)]
    public double OpenDuration { get; set; } = 10;
    /// <summary>
    /// Copied into ClosedTank, BladderTank and both air valve classes.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double ExpansionConstant { get; set; } = 1.2;
    /// <summary>
    /// SwitchDelay is read by two cases, AirValve3Stage and ESAV; the other switch fields below
    /// feed AirValve3Stage only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double SwitchDelay { get; set; } = 0;
    [System.ComponentModel.Browsable(false)]
    public SwitchType SwitchType { get; set; } = SwitchType.Air_Volume;
    [System.ComponentModel.Browsable(false)]
    public double SwitchOutletDiameter { get; set; } = 0.25;
    [System.ComponentModel.Browsable(false)]
    public double SwitchValue { get; set; } = 0;
    /// <summary>
    /// CalInitLevel feeds ClosedTank and BladderTank; Hybrid feeds ClosedTank only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public bool CalInitLevel { get; set; } = false;
    [System.ComponentModel.DisplayName("Hybrid (for Closed Tank)")]
    [System.ComponentModel.Browsable(false)]
    public bool Hybrid { get; set; } = false;
    /// <summary>
    /// ValveType and HPPPressure are shared by HSAV and ESAV; the three LPP fields feed HSAV only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public SAVValveType ValveType { get; set; } = SAVValveType.Gate;
    [System.ComponentModel.Browsable(false)]
    public double LPPPressure { get; set; } = 30;
    [System.ComponentModel.Browsable(false)]
    public double LPPOpenTime { get; set; } = 1;
    [System.ComponentModel.Browsable(false)]
    public double LPPCloseTime { get; set; } = 1;
    [System.ComponentModel.Browsable(false)]
    public double HPPPressure { get; set; } = 200;
    /// <summary>
    /// DownOpenTime, DownCloseTime and FullTime feed ESAV only.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public double DownOpenTime { get; set; } = 1;
    [System.ComponentModel.Browsable(false)]
    public double DownCloseTime { get; set; } = 1;
    [System.ComponentModel.Browsable(false)]
    public double FullTime { get; set; } = 5;
    /// <summary>
    /// Null by default and passed unchanged to the four tank classes.
    /// </summary>
    [System.ComponentModel.DisplayName("Tank Volume Curve ID")]
    [System.ComponentModel.Browsable(false)]
    public string VolumeCurveId { get; set; } = null;
    /// <summary>
    /// Feeds ClosedTank and BladderTank.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public TankShape TankShape { get; set; } = TankShape.Vertical;
    #endregion

    #region Get object
    /// <summary>
    /// Creates a new settings object for nType and copies in only the fields that class has. Each
    /// call returns a fresh instance, so comparing results by reference never matches. For example,
    /// under the defaults GetObject(SurgeTankType.PRV) yields a PRV with diameters 6 and 6,
    /// Minorloss 1, OpenPressure 150, ClosePressure 50, ExternalPressure 0, OpenTime 1 and
    /// CloseTime 5.
    /// </summary>
    public object GetObject(SurgeTankType nType)
    {
      switch (nType)
      {
        // Each case declares its own local named tank inside braces, which lets every block reuse
        // the name with a different class.
        case SurgeTankType.Open_Tank:
          {
            OpenTank tank = new OpenTank();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.InitLevel = this.InitLevel;
            tank.MaxLevel = this.MaxLevel;
            tank.TankDiameter = this.TankDiameter;
            tank.VolumeCurveId = this.VolumeCurveId;

            return tank;
          }
        case SurgeTankType.One_Way_Tank:
          {
            OneWayTank tank = new OneWayTank();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.InitLevel = this.InitLevel;
            tank.TankDiameter = this.TankDiameter;
            tank.CVDiameter = this.CVDiameter;
            tank.CVLossCoefficient = this.CVLossCoefficient;
            tank.CVTime = this.CVTime;
            tank.VolumeCurveId = this.VolumeCurveId;

            return tank;
          }
        case SurgeTankType.Closed_Tank:
          {
            ClosedTank tank = new ClosedTank();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.TankVol = this.TankVol;
            tank.InitAirVol = this.InitAirVol;
            tank.Minorloss = this.Minorloss;
            tank.InitLevel = this.InitLevel;
            tank.TankDiameter = this.TankDiameter;
            tank.ExpansionConstant = this.ExpansionConstant;
            tank.TankShape = this.TankShape;
            tank.VolumeCurveId = this.VolumeCurveId;
            tank.CalInitLevel = this.CalInitLevel;
            tank.Hybrid = this.Hybrid;

            return tank;
          }
        case SurgeTankType.Bladder_Tank:
          {
            BladderTank tank = new BladderTank();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.TankVol = this.TankVol;
            tank.Minorloss = this.Minorloss;
            tank.PresetPressure = this.PresetPressure;
            tank.InitLevel = this.InitLevel;
            tank.TankDiameter = this.TankDiameter;
            tank.ExpansionConstant = this.ExpansionConstant;
            tank.TankShape = this.TankShape;
            tank.VolumeCurveId = this.VolumeCurveId;
            // Reads this instance's CalInitLevel, the same as the this-qualified lines around it.
            tank.CalInitLevel = CalInitLevel;

            return tank;
          }
        case SurgeTankType.Air_Valve:
          {
            AirValve tank = new AirValve();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.InitAVAirVol = this.InitAVAirVol;
            tank.Minorloss = this.Minorloss;
            tank.ExpansionConstant = this.ExpansionConstant;

            return tank;
          }
        // Copies the plain air valve fields plus the four switching settings.
        case SurgeTankType.Air_Valve_3Stage:
          {
            AirValve3Stage tank = new AirValve3Stage();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.InitAVAirVol = this.InitAVAirVol;
            tank.Minorloss = this.Minorloss;
            tank.ExpansionConstant = this.ExpansionConstant;
            tank.SwitchType = this.SwitchType;
            tank.SwitchDelay = this.SwitchDelay;
            tank.SwitchOutletDiameter = this.SwitchOutletDiameter;
            tank.SwitchValue = this.SwitchValue;

            return tank;
          }
        // PRV and SAV share the pipe, ID and timing fields, but only PRV receives ClosePressure
        // and only SAV receives OpenDuration.
        case SurgeTankType.PRV:
          {
            PRV tank = new PRV();
            tank.AssetID = this.AssetID;
            tank.NodeID = this.NodeID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.OpenPressure = this.OpenPressure;
            tank.ClosePressure = this.ClosePressure;
            tank.ExternalPressure = this.ExternalPressure;
            tank.OpenTime = this.OpenTime;
            tank.CloseTime = this.CloseTime;

            return tank;
          }
        case SurgeTankType.SAV:
          {
            SAV tank = new SAV();
            tank.AssetID = this.AssetID;
            tank.NodeID = this.NodeID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.OpenPressure = this.OpenPressure;
            tank.ExternalPressure = this.ExternalPressure;
            tank.OpenTime = this.OpenTime;
            tank.CloseTime = this.CloseTime;
            tank.OpenDuration = this.OpenDuration;

            return tank;
          }
        // Receives only the shared pipe fields and OpenPressure.
        case SurgeTankType.Rupture_Disk:
          {
            RuptureDisk tank = new RuptureDisk();
            tank.AssetID = this.AssetID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.OpenPressure = this.OpenPressure;

            return tank;
          }
        // Receives ValveType, HPPPressure and the three LPP fields on top of the shared pipe, ID,
        // external pressure and timing fields.
        case SurgeTankType.HSAV:
          {
            HSAV tank = new HSAV();
            tank.AssetID = this.AssetID;
            tank.NodeID = this.NodeID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.ValveType = this.ValveType;
            tank.ExternalPressure = this.ExternalPressure;
            tank.OpenTime = this.OpenTime;
            tank.CloseTime = this.CloseTime;
            tank.LPPOpenTime = this.LPPOpenTime;
            tank.LPPCloseTime = this.LPPCloseTime;
            tank.LPPPressure = this.LPPPressure;
            tank.HPPPressure = this.HPPPressure;

            return tank;
          }
        // Shares the base fields, ValveType and HPPPressure with HSAV. It then adds the Down
        // times, FullTime and SwitchDelay instead of the LPP fields.
        case SurgeTankType.ESAV:
          {
            ESAV tank = new ESAV();
            tank.AssetID = this.AssetID;
            tank.NodeID = this.NodeID;
            tank.InletDiameter = this.InletDiameter;
            tank.OutletDiameter = this.OutletDiameter;
            tank.Minorloss = this.Minorloss;
            tank.ValveType = this.ValveType;
            tank.ExternalPressure = this.ExternalPressure;
            tank.OpenTime = this.OpenTime;
            tank.CloseTime = this.CloseTime;
            tank.DownOpenTime = this.DownOpenTime;
            tank.DownCloseTime = this.DownCloseTime;
            tank.FullTime = this.FullTime;
            tank.HPPPressure = this.HPPPressure;
            tank.SwitchDelay = this.SwitchDelay;

            return tank;
          }
      }

      // Reached for any nType without a case above, including an integer cast to SurgeTankType.
      // Callers must check for null before casting the result.
      return null;
    }
    #endregion
  }
}
