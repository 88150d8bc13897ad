namespace CyneTra.Core.Info
{
    /// <summary>
    /// Where a GIS-driven attribute tool reads its values: a map feature layer (0) or a standalone
    /// table (1), the numbering the info classes' int DatasourceType uses.
    /// </summary>
    public enum RoughnessDataSourceType
    {
        FeatureLayer = 0,
        Table = 1
    }
}
