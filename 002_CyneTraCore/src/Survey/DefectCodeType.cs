namespace CyneTra.Core.Survey;

/// <summary>
/// Structural is 0, so an unset type reads as Structural, not Undefined. Undefined is 4.
/// </summary>
public enum DefectCodeType
{
    Structural,
    OnM,
    Construction,
    Miscellaneous,
    Undefined
}
