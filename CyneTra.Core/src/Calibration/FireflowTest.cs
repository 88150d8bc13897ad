/*
 * Describes one fire flow test: the flowing hydrant, its flow and time, the pressure readings
 * taken at residual nodes, and an optional set of boundary conditions. ExportFile turns those
 * conditions into a tab-separated text file and records the written path in BoundaryConditionFile
 * only when the write succeeds, so callers read that property afterwards to learn which file, if
 * any, belongs to the test. GetJunctionSet gathers the node IDs the test touches.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Newtonsoft.Json;


namespace CyneTra.Core.Calibration;

public class FireflowTest
{
    [DisplayName("Flow Hydrant ID")]
    public string AssetID { get; set; }

    public string Comments { get; set; }

    public List<PressureRecord> PressureData { get; set; }

    [DisplayName("Hydrant Flow")]
    public double Demand { get; set; } = 500;

    public string Time { get; set; } = "0:00";

    [Browsable(false)]
    public double Duration { get; set; } = 10;

    [Browsable(false)]
    public WaterBoundaryCondition? BoundaryCondition { get; set; }

    /// <summary>
    /// True as soon as any of the four condition lists holds at least one entry; a null
    /// BoundaryCondition or all-empty lists give false.
    /// </summary>
    public bool HasBoundaryConditions()
    {
        if (BoundaryCondition == null)
            return false;

        if (BoundaryCondition.JunctionDemands != null && BoundaryCondition.JunctionDemands.Count > 0)
            return true;

        if (BoundaryCondition.TankLevels != null && BoundaryCondition.TankLevels.Count > 0)
            return true;

        if (BoundaryCondition.ReserviorHeads != null && BoundaryCondition.ReserviorHeads.Count > 0)
            return true;

        if (BoundaryCondition.LinkConditions != null && BoundaryCondition.LinkConditions.Count > 0)
            return true;

        return false;
    }

    [Browsable(false)]
    [JsonIgnore]
    public string BoundaryConditionFile { get; set; } = "";

    public bool ExportFile(string sFile, int nNodeCount, int nTankCount, int nLinkCount, int nPumpCount, int nValveCount)
    {
        // Cleared first so a skipped or failed export never leaves the path of an earlier file
        // behind.
        BoundaryConditionFile = "";
        if (!HasBoundaryConditions())
            return false;

        // Layout: five count lines, then one line per entry in the fixed order junction, tank,
        // reservoir, link, each a keyword, a tab and a value; e.g. two demands 5 and 7 give
        // "JUNCTION\t5" and "JUNCTION\t7" after the counts. No asset IDs are written, so the order
        // of each list is the only positional information in the file.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(nNodeCount.ToString());
        sb.AppendLine(nTankCount.ToString());
        sb.AppendLine(nLinkCount.ToString());
        sb.AppendLine(nPumpCount.ToString());
        sb.AppendLine(nValveCount.ToString());

        string sLine = "";
        if (BoundaryCondition.JunctionDemands != null && BoundaryCondition.JunctionDemands.Count > 0)
        {
            foreach (var demand in BoundaryCondition.JunctionDemands)
            {
                sLine = string.Format("{0}\t{1}", "JUNCTION", demand.Demand);
                sb.AppendLine(sLine);
            }
        }

        if (BoundaryCondition.TankLevels != null && BoundaryCondition.TankLevels.Count > 0)
        {
            foreach (var tank in BoundaryCondition.TankLevels)
            {
                sLine = string.Format("{0}\t{1}", "TANK", tank.Level);
                sb.AppendLine(sLine);
            }
        }

        if (BoundaryCondition.ReserviorHeads != null && BoundaryCondition.ReserviorHeads.Count > 0)
        {
            foreach (var item in BoundaryCondition.ReserviorHeads)
            {
                sLine = string.Format("{0}\t{1}", "RESERVOIR", item.Head);
                sb.AppendLine(sLine);
            }
        }

        if (BoundaryCondition.LinkConditions != null && BoundaryCondition.LinkConditions.Count > 0)
        {
            foreach (var item in BoundaryCondition.LinkConditions)
            {
                // A closed link writes 0; every other status writes 1.
                sLine = string.Format("{0}\t{1}", "LINK", item.Status == Common.LinkStatus.Closed ? "0" : "1");
                sb.AppendLine(sLine);
            }
        }

        // Any write failure is swallowed and reported as false, leaving BoundaryConditionFile
        // empty.
        try
        {
            System.IO.File.WriteAllText(sFile, sb.ToString());
        }
        catch
        {
            return false;
        }

        BoundaryConditionFile = sFile;

        return true;
    }

    public HashSet<string> GetJunctionSet()
    {
        // Null only when there is neither a flow hydrant ID nor a pressure list; an empty pressure
        // list still yields a set, which may itself be empty.
        if (string.IsNullOrEmpty(AssetID) && (PressureData == null))
            return null;

        HashSet<string> set = new HashSet<string>();
        // The flow hydrant comes first, then each non-empty residual node ID once.
        if (!string.IsNullOrEmpty(AssetID))
            set.Add(this.AssetID);

        if (PressureData != null)
        {
            foreach (var item in PressureData)
            {
                if (string.IsNullOrEmpty(item.NodeID))
                    continue;
                if (set.Contains(item.NodeID))
                    continue;
                set.Add(item.NodeID);
            }
        }

        return set;
    }
}
