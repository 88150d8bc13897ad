/*
 * Both Hazen-Williams names are 0 and the default; Darcy_Weisbach is 1.
 */
namespace CyneTra.Core.SWMM;

public enum ForceMainEquation
{
    HazenWilliams = Hazen_Williams,
    Hazen_Williams = 0,
    Darcy_Weisbach
}
