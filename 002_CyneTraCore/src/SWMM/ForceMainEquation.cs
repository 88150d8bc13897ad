namespace CyneTra.Core.SWMM;

/// <summary>
/// Hazen_Williams is 0, so it is the default equation.
/// </summary>
public enum ForceMainEquation
{
    Hazen_Williams,
    Darcy_Weisbach,
}
