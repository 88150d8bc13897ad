/*
 * Combine is 0 and the default rule; HighestDWF is 1.
 */
namespace CyneTra.Core.Info;

public enum PatternResolveRule
{
    Combine,
    HighestDWF
}
