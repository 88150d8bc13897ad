/*
 * Holds the pump, valve, pipe and roughness group lists used for calibration, plus a pipe group
 * field name, and collects the distinct pipe asset IDs from the pipe groups.
 */
using System.Collections.Generic;

namespace CyneTra.Core.Calibration;

public class AssetGroupInfo
{
    public List<PumpGroup> PumpGroups { get; set; }

    public List<ValveGroup> ValveGroups { get; set; }

    public List<PipeGroup> PipeGroups { get; set; }

    public List<RoughnessGroup> RoughnessGroups { get; set; }

    public string PipeGroupField { get; set; }

    /// <summary>
    /// Get the complete pipe ID set in the group information list.
    /// </summary>
    /// <returns></returns>
    public HashSet<string> GetPipeIDSet()
    {
        HashSet<string> idDict = new HashSet<string>();
        // A null PipeGroups list gives an empty set, not null; groups with a null or empty AssetId
        // are skipped, and each repeated ID is added only once.
        if (this.PipeGroups != null)
        {
            foreach (PipeGroup group in this.PipeGroups)
            {
                string assetId = group.AssetId;
                if (string.IsNullOrEmpty(assetId))
                    continue;
                if (idDict.Contains(assetId))
                    continue;
                idDict.Add(assetId);
            }
        }

        return idDict;
    }
}
