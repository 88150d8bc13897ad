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
}
