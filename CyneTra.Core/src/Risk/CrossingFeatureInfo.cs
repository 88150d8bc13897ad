/*
 * Pairs a crossing feature's name with the layer it is read from.
 */
namespace CyneTra.Core.Risk
{
    public class CrossingFeatureInfo
    {
        public string CrossingFeatureName { get; set; }
        public string CrossingLayer { get; set; }
    }
}
