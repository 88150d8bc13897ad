namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, from Conditions at 0 to ManholeScore at 3.
/// </summary>
public enum DetailTableType
{
    Conditions,
    Connections,
    PipeScore,
    ManholeScore,
    Condition = 4,
    Connection = 5,
    ManholeConnection = 6,
    Master = 7,
    Milestone = 8,
    PortableSpecialTable = 9,
    Replace = 10,
    Score = 11,
    Standard = 12
}
