namespace CyneTra.Core.Info;

/// <summary>
/// Compare between field and value
/// </summary>
public enum CompareFieldOperation
{
    /// <summary>
    /// Equal is 0 and DoesNotContainText is 13, in the order of the lines below; the members moved
    /// further down keep their numbers, so that Mono's ToString prints their names (see
    /// AssetEnum.cs). Wherever an operation is stored as a number, renumbering members changes
    /// the meaning of saved values.
    /// </summary>
    Equal,
    Greater,
    GreaterThanOrEqual = GreaterEqual,
    Less,
    LessThanOrEqual = LessEqual,
    Unequal = NotEqual,
    In = Contains,
    IsNone = IsNull,
    IsNotNone = IsNotNull,
    NotIn = DoesNotContain,
    StartWith = BeginsWith,
    EndsWith,
    ContainsText,
    DoesNotContainText,
    Above = 14,
    AboveEqual = 15,
    Below = 16,
    BelowEqual = 17,
    Between = Contains,
    Contain = 19,
    ContainsLike = ContainsText,
    DoesNotLike = DoesNotContainText,
    EndWith = EndsWith,
    EndsLike = EndsWith,
    EqualOrGreater = GreaterEqual,
    EqualOrGreaterThan = GreaterEqual,
    EqualOrLess = LessEqual,
    EqualOrLessThan = LessEqual,
    EqualTo = Equal,
    EqualToString = 29,
    Exists = 30,
    GreaterThan = Greater,
    GreaterThanEqualTo = 32,
    GreaterEqual = 2,
    GreaterThanOrEqualTo = GreaterEqual,
    HasPortableAnyEqual = 35,
    IS = 36,
    Contains = 6,
    IsNull = 7,
    IsNotNull = 8,
    LessThan = Less,
    LessThanEqualTo = 41,
    LessEqual = 4,
    LessThanOrEqualTo = LessEqual,
    Like = 44,
    NotBetween = DoesNotContain,
    NotEqualTo = 46,
    NotEqualToString = 47,
    DoesNotContain = 9,
    NotLike = DoesNotContainText,
    BeginsWith = 10,
    NotEqual = 5
}
