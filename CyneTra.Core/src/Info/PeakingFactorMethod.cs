/*
 * Tabular is 0 and the default method, Equation 1, Harmon 2.
 */
namespace CyneTra.Core.Info;

public enum PeakingFactorMethod
{
    Tabular,
    Equation,
    Harmon
}
