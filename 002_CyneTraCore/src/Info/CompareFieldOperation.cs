namespace CyneTra.Core.Info;

/// <summary>
/// Compare between field and value
/// </summary>
public enum CompareFieldOperation
{
    /// <summary>
    /// Members have no explicit values, so each one's number is its position: Equal is 0 and
    /// DoesNotContainText is 13. Wherever an operation is stored as a number, inserting or
    /// reordering members changes the meaning of saved values.
    /// </summary>
    Equal,
    Greater,
    GreaterEqual,
    Less,
    LessEqual,
    NotEqual,
    Contains,
    IsNull,
    IsNotNull,
    DoesNotContain,
    BeginsWith,
    EndsWith,
    ContainsText,
    DoesNotContainText,
}
