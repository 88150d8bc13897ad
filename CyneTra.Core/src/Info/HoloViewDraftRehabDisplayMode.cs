/*
 * Display modes numbered 0 to 3 in order, Merged being the default.
 */
namespace CyneTra.Core.Info;

public enum HoloViewDraftRehabDisplayMode
{
    Merged,
    Individual,
    ComposedModel = 2,
    IndividualItems = 3
}
