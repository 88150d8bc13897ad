namespace CyneTra.Core.Common
{
    /// <summary>
    /// The model importer a water project uses (AssetRegInfo.ModelType); 0, EPANET, is the
    /// default. Sewer projects keep EPANET's value for EPA SWMM.
    /// </summary>
    public enum ModelType
    {
        EPANET = 0,
        INFOWATER = 1,
        WATERGEM = 2
    }
}
