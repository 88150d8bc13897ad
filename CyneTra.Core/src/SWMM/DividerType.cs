/*
 * CUTOFF and Cutoff share 0; TABULAR, WEIR and OVERFLOW take 1 to 3.
 */
namespace CyneTra.Core.SWMM;

public enum DividerType
{
    CUTOFF,
    Cutoff = CUTOFF,
    TABULAR = 1,
    WEIR,
    OVERFLOW
}
