/*
 * Plain data holder pairing a string argument with a numeric value and percentage.
 */
namespace CyneTra.AssetModule.Risk
{
    public class DataPoint
    {
        public string Argument { get; set; }
        public double Value { get; set; }
        public double Percentage { get; set; }
    }
}
