namespace CyneTra.Core.SWMM;

/// <summary>
/// Both transverse names are 0; SIDEFLOW, VNOTCH, TRAPEZOIDAL and ROADWAY take 1 to 4.
/// </summary>
public enum WeirType
{
    TRANSVERSE,
    Transverse = TRANSVERSE,
    SIDEFLOW = 1,
    VNOTCH,
    TRAPEZOIDAL,
    ROADWAY
}
