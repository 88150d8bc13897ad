/*
 * Plain data holder for one selection preset: its id, label, domain, group-start flag, and whether
 * it is available, with a reason if not.
 */
namespace CyneTra.AssetModule
{
    public sealed class AssetSelectionPresetInfo
    {
        public string PresetId { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Domain { get; set; } = "";
        public bool StartsGroup { get; set; }
        public bool IsAvailable { get; set; } = true;
        public string UnavailableReason { get; set; } = "";
    }
}
