/*
 * Operations numbered 0 to 3, Equal being the default.
 */
namespace CyneTra.Core.Info;

public enum StringFieldOperation
{
    Equal,
    Append,
    Insert,
    Replace,
}
