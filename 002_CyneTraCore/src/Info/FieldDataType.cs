namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with String at 0 as the default. Adding a type at the end keeps
/// the numbers of existing members.
/// </summary>
public enum FieldDataType
{
    String,
    Integer,
    Double,
    DateTime,
    Boolean,
    DATA_TYPE_DATETIME = DateTime,
    DATA_TYPE_TXT = String,
    Text = String
}
