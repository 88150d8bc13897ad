/*
 * Gathers the hydraulic, quality, reaction, time and energy option groups into one object.
 */
using Newtonsoft.Json;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// OPTIONS Setting
    /// </summary>
    public class RunOptions
    {
        public OptionHydraulic OptionHydraulic { get; set; }
        public OptionQuality OptionQuality { get; set; }

        public OptionReaction OptionReaction { get; set; }

        public OptionTime OptionTime { get; set; }

        public OptionEnergy OptionEnergy { get; set; }

        /// <summary>
        /// Stores each argument as given, without null checks.
        /// </summary>
        public RunOptions(OptionHydraulic pHydraulic, OptionQuality pQuality,OptionReaction pReaction,OptionTime pTime,OptionEnergy pEnergy)
        {
            OptionHydraulic = pHydraulic;
            OptionQuality = pQuality;
            OptionReaction = pReaction;
            OptionTime = pTime;
            OptionEnergy = pEnergy;
        }
    }
}
