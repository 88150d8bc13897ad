/*
 * Quality models numbered 0 to 3, with EPASWMM as the default.
 */
namespace CyneTra.Core.SWMM;

public enum QualityModel
{
    EPASWMM,
    H2S,
    Sediment_Transport,
    Trace
}
