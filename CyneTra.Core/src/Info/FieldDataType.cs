namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with String at 0 as the default. Adding a type at the end keeps
/// the numbers of existing members. DATA_TYPE_TXT stands first so Mono prints String.
/// </summary>
public enum FieldDataType
{
    DATA_TYPE_TXT = String,
    String = 0,
    Integer,
    Double,
    DateTime,
    Boolean,
    DATA_TYPE_DATETIME = DateTime,
    Text = String
}
