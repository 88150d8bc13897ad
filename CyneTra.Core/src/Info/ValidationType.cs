/*
 * DIFFERENT_ATTRIBUTE and DifferentAttribute both mean 0, the default; IgnoreOrder is 1.
 */
namespace CyneTra.Core.Info;

public enum ValidationType
{
    DIFFERENT_ATTRIBUTE = DifferentAttribute,
    DifferentAttribute = 0,
    IgnoreOrder = 1
}
