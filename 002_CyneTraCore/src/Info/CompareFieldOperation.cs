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
    Above = 14,
    AboveEqual = 15,
    Below = 16,
    BelowEqual = 17,
    Between = 18,
    Contain = 19,
    ContainsLike = 20,
    DoesNotLike = 21,
    EndWith = 22,
    EndsLike = 23,
    EqualOrGreater = 24,
    EqualOrGreaterThan = 25,
    EqualOrLess = 26,
    EqualOrLessThan = 27,
    EqualTo = 28,
    EqualToString = 29,
    Exists = 30,
    GreaterThan = 31,
    GreaterThanEqualTo = 32,
    GreaterThanOrEqual = 33,
    GreaterThanOrEqualTo = 34,
    HasPortableAnyEqual = 35,
    IS = 36,
    In = 37,
    IsNone = 38,
    IsNotNone = 39,
    LessThan = 40,
    LessThanEqualTo = 41,
    LessThanOrEqual = 42,
    LessThanOrEqualTo = 43,
    Like = 44,
    NotBetween = 45,
    NotEqualTo = 46,
    NotEqualToString = 47,
    NotIn = 48,
    NotLike = 49,
    StartWith = 50,
    Unequal = 51
}
