/*
 * Holds settings for importing a water network from map layers: a search distance, elevation
 * options, a default demand, and one layer mapping per slot.
 */
using System;

namespace CyneTra.Core.Info
{
    public class NetworkImportSettings
    {
        //water distribution system
        public double SearchDistance { get; set; } = 0.1;
        public bool ApplyElevation { get; set; } = true;
        public string ElevationLayer { get; set; } = "";
        public double Demand { get; set; } = 5;
        public bool PropDemand { get; set; } = false;

        /// <summary>
        /// This is a public field, not a property, with exactly 12 slots. The constructor fills
        /// every slot, so no entry is null after construction.
        /// </summary>
        public LayerMappingInfo[] LayerMappingInfo = new LayerMappingInfo[12];// Array to hold layer mappings for each asset type
        public NetworkImportSettings()
        {
            for (int i = 0; i < 12; ++i) 
            {
                this.LayerMappingInfo[i] = new LayerMappingInfo();
            }
        }

    }
}
