/*
 * The four curve forms take 0 to 3; NONE is 4, so TABULAR_DEPTH is the default.
 */
namespace CyneTra.Core.SWMM;

public enum OutletRatingCurveType
{
    TABULAR_DEPTH,
    TABULAR_HEAD,
    FUNCTIONAL_DEPTH,
    FUNCTIONAL_HEAD,
    NONE = 4
}
