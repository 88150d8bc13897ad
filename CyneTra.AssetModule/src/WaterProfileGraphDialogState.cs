/*
 * Carries the water profile graph dialog's settings: time step, asset lists, chosen parameter and
 * start and end junction IDs. Every list and string starts empty rather than null.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule
{
    public sealed class WaterProfileGraphDialogState
    {
        public int TimeStep { get; set; }

        public List<string> AssetIds { get; set; } = new List<string>();

        public List<string> CheckedAssetIds { get; set; } = new List<string>();

        public List<string> AvailableParameters { get; set; } = new List<string>();

        public string Parameter { get; set; } = string.Empty;

        public string StartJunctionId { get; set; } = string.Empty;

        public string EndJunctionId { get; set; } = string.Empty;
    }
}
