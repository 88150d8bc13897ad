/*
 * Pairs an AssetId string with a float AssetFailureAge value.
 */
namespace TelraTec.Model
{
    public class FailureAge
    {
        public string AssetId { get; set; }
        public float AssetFailureAge { get; set; }
    }
}
