namespace CyneTra.Core.Rehab;

/// <summary>
/// Values follow declaration order, from Attribute at 0 to InformationTable at 8. Layer and eAssetLayer are
/// Attribute, RULReady RUL and AssetInfoTable InformationTable; the line order keeps the printed names under Mono.
/// </summary>
public enum DataSourceType
{
    Layer = Attribute,
    Attribute = 0,
    eAssetLayer = Attribute,
    Risk,
    Inspection,
    DigitalTwin,
    RULReady = RUL,
    RUL = 4,
    ExternalLayer,
    ExternalTable,
    SpecialQuery,
    InformationTable,
    AssetInfoTable = InformationTable,
    ASSET = 9,
    Asset = ASSET,
    AquaTwinLayer = 10,
    AquaTwinTable = 11,
    AssetCollection = 12,
    AssetInfo = 13,
    DPD = 15,
    DT = 16,
    Digital = 17,
    EXTERNAL = 18,
    External = EXTERNAL,
    Editor = 19,
    ExtLayer = 20,
    ExtTable = 21,
    ExternalArcGis = 22,
    FaultView = 23,
    FeatureLayer = 24,
    FileDatabase = 25,
    FindingInspection = 26,
    INFO_WATER = 27,
    InfoTable = 28,
    LayerOrTable = 30,
    OtherLayer = 31,
    OtherTable = 32,
    QueryLayer = 33,
    RiskAssessment = 35,
    RriskView = 36,
    SpecQuery = 37,
    Swmm = 38,
    ExTable = 40,
    Existing = 41,
    Table = 42
}
