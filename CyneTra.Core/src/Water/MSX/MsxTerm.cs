/*
 * Holds a named term, its expression text and an optional description.
 */
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MsxTerm
    {
        [DisplayName("Term")]
        public string AssetId { get; set; }
        public string Exppression { get; set; }
        public string Description { get; set; }
    }
}
