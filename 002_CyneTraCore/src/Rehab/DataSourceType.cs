namespace CyneTra.Core.Rehab;

/// <summary>
/// Values follow declaration order, from Attribute at 0 to InformationTable at 8.
/// </summary>
public enum DataSourceType
{
    Attribute,
    Risk,
    Inspection,
    DigitalTwin,
    RUL,
    ExternalLayer,
    ExternalTable,
    SpecialQuery,
    InformationTable,
}
