/*
 * Defines the surge model's device kinds and option choices. Several tank kinds carry underscore
 * aliases that share their partner's integer value.
 */
namespace CyneTra.Core.Water.Surge;

// Kinds and options of the surge (transient) model.

// The numbers are the order of the surge tank form's type list.
public enum SurgeTankType
{
    /// <summary>
    /// Each underscore alias equals its partner, so ToString on such a value may return either
    /// name, and parsing either name gives the same value.
    /// </summary>
    Open_Tank = OpenTank,
    OpenTank = 0,
    Closed_Tank = ClosedTank,
    ClosedTank = 2,
    Bladder_Tank = BladderTank,
    BladderTank = 3,
    OneWayTank = 1,
    One_Way_Tank = OneWayTank,
    AirValve = 4,
    Air_Valve = AirValve,
    AirValve3S = 5,
    Air_Valve_3Stage = AirValve3S,
    /// <summary>
    /// Values do not follow declaration order here: PRV is 6, SAV 7, HSAV 8, ESAV 9.
    /// </summary>
    SAV = 7,
    ESAV = 9,
    HSAV = 8,
    PRV = 6,
    RuptureDisk = 10,
    Rupture_Disk = RuptureDisk
}

public enum SAVValveType
{
    Gate = 0
}

public enum SurgeCurveMethod
{
    Linear = 0
}

public enum SurgeOperationChangeType
{
    Demand = 0,
    Junction = 1,
    Pump = 2,
    Valve = 3
}

public enum SurgePumpCurveFunctionType
{
    Exponential = 0,
    Quadratic = 1
}

public enum SurgeValveType
{
    PRV = 0
}

public enum SwitchType
{
    Air_Volume = 0
}

public enum TankShape
{
    Vertical = 0,
    Horizontal = 1
}

public enum ValveChangeType
{
    Stem = 0
}

public enum ValveOperationType
{
    Gate = 0,
    PCV = 1
}
