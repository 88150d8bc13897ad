/*
 * Severities in order: Error is 0 and the default, Warning 1, Information 2.
 */
namespace CyneTra.Core.Info;

public enum WarningType
{
    Error,
    Warning,
    Information,
}
