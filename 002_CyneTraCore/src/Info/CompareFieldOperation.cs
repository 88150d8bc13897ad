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
    EqualOrGreater = GreaterEqual,
    EqualOrGreaterThan = GreaterEqual,
    EqualOrLess = LessEqual,
    EqualOrLessThan = LessEqual,
    EqualTo = Equal,
    EqualToString = 29,
    Exists = 30,
    GreaterThan = Greater,
    GreaterThanEqualTo = 32,
    GreaterThanOrEqual = GreaterEqual,
    GreaterThanOrEqualTo = GreaterEqual,
    HasPortableAnyEqual = 35,
    IS = 36,
    In = 37,
    IsNone = IsNull,
    IsNotNone = IsNotNull,
    LessThan = Less,
    LessThanEqualTo = 41,
    LessThanOrEqual = LessEqual,
    LessThanOrEqualTo = LessEqual,
    Like = 44,
    NotBetween = 45,
    NotEqualTo = 46,
    NotEqualToString = 47,
    NotIn = 48,
    NotLike = 49,
    StartWith = 50,
    Unequal = NotEqual
}
