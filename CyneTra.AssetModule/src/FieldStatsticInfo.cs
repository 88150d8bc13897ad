
/*
 * Pairs a string parameter with a double value, with no behaviour.
 */
namespace CyneTra.AssetModule
{
    public class FieldStatsticInfo
    {
        public string Parameter { get; set; }
        public double Value { get; set; }
    }
}
