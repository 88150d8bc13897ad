/*
 * Confirmation answers, numbered 0 to 4 in order, Yes being the default.
 */
namespace CyneTra.Core.Info;

public enum ConfirmResult
{
    Yes,
    No,
    Cancel,
    Cance = 3,
    not_come = 4
}
