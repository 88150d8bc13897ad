/*
 * Contour map scope strings: all, the current selection, or listed junction ids.
 */
namespace AquaTwinAPI.Domain.Water;

public static class ContourMapScopes
{
    public const string All = "all";
    public const string Selection = "selection";
    public const string JunctionIds = "junctionIds";
}
