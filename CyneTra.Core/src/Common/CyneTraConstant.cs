namespace CyneTra.Core.Common;

/// <summary>Unit conversion constants the reports share.</summary>
public static class CyneTraConstant
{
    public const double FEET_IN_MILE = 5280;
    public const double METERS_IN_KM = 1000;
}
