/*
 * The time-series names share 0, the default; FILE, External and RAINDATASTATION share 1.
 */
namespace CyneTra.Core.SWMM;

public enum RainDatasource
{
    TIMESERIES,
    TimeSeries = TIMESERIES,
    FILE = 1,
    External = FILE,
    RAINDATASTATION = FILE
}
