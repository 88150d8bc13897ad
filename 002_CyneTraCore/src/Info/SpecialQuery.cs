namespace CyneTra.Core.Info;

/// <summary>
/// Values follow position, from HasSurvey at 0 to ComponentRehabCount at 11. Ceiling is 12, equal
/// to the number of real queries. New queries must be inserted before Ceiling.
/// </summary>
public enum SpecialQuery
{
    HasSurvey,
    PercentSurvey,
    DefectCount,
    PercentDefect,
    PercentRehab,
    RehabCount100,
    RehabCount,
    PercentRehabCost,
    PercentagePointRepairPlusFullLining,
    PercentageLining,
    ComponentDefectCount,
    ComponentRehabCount,
    Ceiling
}
