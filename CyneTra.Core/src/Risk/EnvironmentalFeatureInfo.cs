/*
 * Pairs an environment name with the field holding its value.
 */
namespace CyneTra.Core.Risk
{
    public class EnvironmentalFeatureInfo
    {
        public string EnvironmentName { get; set; }
        public string ValueFieldName { get; set; }
    }
}
