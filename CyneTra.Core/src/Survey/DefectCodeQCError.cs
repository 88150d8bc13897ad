namespace CyneTra.Core.Survey;

/// <summary>
/// NoError is 0, so an unset result means no error. The severities that follow run from Large down
/// to Small. The line order keeps NoError, Large, Medium and Small printed under Mono.
/// </summary>
public enum DefectCodeQCError
{
    CriticalCodeError = Large,
    MajorCodeError = Medium,
    AccurateCoding = NoError,
    NoError = 0,
    Large,
    Medium,
    Small,
    MinorCodeError = Small
}
