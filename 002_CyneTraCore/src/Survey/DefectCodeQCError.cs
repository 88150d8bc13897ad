namespace CyneTra.Core.Survey;

/// <summary>
/// NoError is 0, so an unset result means no error. The severities that follow run from Large down
/// to Small.
/// </summary>
public enum DefectCodeQCError
{
    NoError,
    Large,
    Medium,
    Small,
    AccurateCoding = NoError,
    CriticalCodeError = Large,
    MajorCodeError = Medium,
    MinorCodeError = Small
}
