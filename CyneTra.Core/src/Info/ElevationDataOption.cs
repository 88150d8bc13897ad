/*
 * Elevation source options numbered 0 to 3, Field being the default.
 */
namespace CyneTra.Core.Info;

public enum ElevationDataOption
{
    Field,
    Layer,
    DATAFIELD = 2,
    DEM = 3
}
