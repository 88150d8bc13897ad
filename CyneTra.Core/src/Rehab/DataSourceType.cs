namespace CyneTra.Core.Rehab;

/// <summary>
/// Values follow declaration order, from Attribute at 0 to InformationTable at 8. Each later name is the
/// first-commit member whose source its users read (LayerOrTable, Asset and the like: the registered asset
/// layer; INFO_WATER and Swmm: the twin; EXTERNAL, InfoTable and Table: the information tables); QueryLayer
/// alone has a number of its own. Lines go by value, each first-commit name where Mono's lookup finds it.
/// </summary>
public enum DataSourceType
{
    Layer = Attribute,
    eAssetLayer = Attribute,
    ASSET = Attribute,
    Asset = Attribute,
    AssetInfo = Attribute,
    Editor = Attribute,
    FeatureLayer = Attribute,
    FileDatabase = Attribute,
    LayerOrTable = Attribute,
    Existing = Attribute,
    Attribute = 0,
    RiskAssessment = Risk,
    RriskView = Risk,
    Risk = 1,
    DPD = Inspection,
    FindingInspection = Inspection,
    Inspection = 2,
    DT = DigitalTwin,
    Digital = DigitalTwin,
    DigitalTwin = 3,
    INFO_WATER = DigitalTwin,
    Swmm = DigitalTwin,
    RUL,
    RULReady = RUL,
    FaultView = RUL,
    AquaTwinLayer = ExternalLayer,
    External = ExternalLayer,
    ExternalLayer = 5,
    ExtLayer = ExternalLayer,
    ExternalArcGis = ExternalLayer,
    OtherLayer = ExternalLayer,
    AquaTwinTable = ExternalTable,
    AssetCollection = ExternalTable,
    ExternalTable = 6,
    ExtTable = ExternalTable,
    OtherTable = ExternalTable,
    ExTable = ExternalTable,
    SpecialQuery,
    SpecQuery = SpecialQuery,
    InformationTable,
    AssetInfoTable = InformationTable,
    EXTERNAL = InformationTable,
    InfoTable = InformationTable,
    Table = InformationTable,
    QueryLayer = 33
}
