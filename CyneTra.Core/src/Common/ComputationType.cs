namespace CyneTra.Core
{
    /// <summary>
    /// The network a computation runs on.
    /// </summary>
    public enum ComputationType
    {
        WaterNetwork,
        SewerNetwork
    }
}
