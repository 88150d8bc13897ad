/*
 * Holds a fire flow calibration setup: the asset groups, the calibration options and the list of
 * fire flow tests. PopulateConditionFiles clears every test's condition file path, then asks each
 * test that passes HasBoundaryConditions to export Condition<index>.dat into the given folder, so
 * file names follow test positions. GetPressureList flattens all tests' readings into labelled
 * rows for comparison, and the dictionary methods key pump, valve and roughness groups for lookup.
 */
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.Core.Calibration;

public class FireflowTestCalInfo
{
    public string Name { get; set; }

    public string Description { get; set; }

    public AssetGroupInfo AssetGroupInfo { get; set; }

    public WaterCalibrationOption Options { get; set; } = new WaterCalibrationOption();

    [JsonIgnore]
    public bool AutoCalibration { get; set; } = false;

    /// <summary>
    /// 稳态情况是否为固定边界
    /// </summary>
    public bool SteadyState
    {
        get
        {
            // Falls back to false when Options is null; ApplyBoundaryCondition below follows the
            // same rule for the BoundaryCondition option.
            if (this.Options != null)
                return this.Options.SteadyState;
            else
                return false;
        }
    }

    public bool ApplyBoundaryCondition
    {
        get
        {
            if (this.Options != null)
                return this.Options.BoundaryCondition;
            else
                return false;
        }
    }        

    /// <summary>
    /// 试验消火栓边界条件
    /// </summary>
    public List<FireflowTest> FireflowTests { get; set; }

    /// <summary>
    /// Conditions count only when steady state and the BoundaryCondition option are both on, the
    /// index is below the test count, and the test at that index exists and has non-empty condition
    /// data; otherwise false.
    /// </summary>
    public bool HasBoundaryConditions(int nTestIndex)
    {
        if (!SteadyState)
            return false;

        if (Options == null) return false;

        if (!Options.BoundaryCondition) return false;

        if (FireflowTests == null || FireflowTests.Count < 1)
            return false;

        if (nTestIndex >= FireflowTests.Count)
            return false;

        FireflowTest? test = FireflowTests[nTestIndex];
        if (test == null)
            return false;

        return test.HasBoundaryConditions();
    }

    public void ResetConditionFiles()
    {
        if (FireflowTests != null)
        {
            foreach (var test in FireflowTests)
            {
                test.BoundaryConditionFile = "";
            }
        }
    }

    /// <summary>
    /// Returns false only when there are no tests; otherwise true, even if some exports were
    /// skipped or failed. E.g. with three tests where only tests 0 and 2 qualify, Condition0.dat
    /// and Condition2.dat are written and test 1 keeps an empty path.
    /// </summary>
    public bool PopulateConditionFiles(string sPath, int nNodeCount, int nTankCount, int nLinkCount, int nPumpCount, int nValveCount)
    {
        if (FireflowTests == null || FireflowTests.Count < 1)
            return false;

        // Resetting first stops a test that no longer qualifies from keeping the path of a file
        // from an earlier run.
        ResetConditionFiles();

        for (int i = 0; i < FireflowTests.Count; i++)
        {
            if (!HasBoundaryConditions(i))
                continue;

            string sCondFile = Path.Combine(sPath, "Condition" + i.ToString() + ".dat");
            FireflowTests[i].ExportFile(sCondFile, nNodeCount, nTankCount, nLinkCount, nPumpCount, nValveCount);
        }

        return true;
    }

    /// <summary>
    /// 建立用于压力对比的数据列表
    /// </summary>
    /// <returns></returns>
    public List<PressureRecord> GetPressureList()
    {
        List<PressureRecord> list = new List<PressureRecord>();
        if (FireflowTests != null)
        {
            foreach(var flowTest in FireflowTests)
            {
                if (flowTest.PressureData == null)
                    continue;

                foreach(var data in flowTest.PressureData)
                {
                    // New records are built so the tests' own readings keep their original node
                    // IDs.
                    PressureRecord record = new PressureRecord();
                    // The label is the node ID plus the test comments in parentheses, or the
                    // hydrant ID when comments are empty; e.g. node J5 in a test on hydrant H1
                    // with no comments becomes "J5 (Hydrant: H1)".
                    if(string.IsNullOrEmpty(flowTest.Comments))
                        record.NodeID = data.NodeID + " (Hydrant: " + flowTest.AssetID + ")";
                    else
                        record.NodeID = data.NodeID + " (" + flowTest.Comments + ")";
                    record.Measurement = data.Measurement;
                    record.Model = data.Model;
                    list.Add(record);
                }
            }
        }

        return list;
    }

    public Dictionary<string, PumpGroup> GetPumpGroupDictionary()
    {
        // Keyed by AssetId; a repeated ID keeps the last group in list order.
        Dictionary<string, PumpGroup> dicPumpGroups = new Dictionary<string, PumpGroup>();
        if (this.AssetGroupInfo != null)
        {
            foreach(var pg in this.AssetGroupInfo.PumpGroups)
            {
                dicPumpGroups[pg.AssetId] = pg;
            }
        }

        return dicPumpGroups;
    }

    public Dictionary<string, ValveGroup> GetValveGroupDictionary()
    {
        // Same keying as the pump dictionary: AssetId, with the last duplicate winning.
        Dictionary<string, ValveGroup> dicValveGroups = new Dictionary<string, ValveGroup>();
        if (this.AssetGroupInfo != null)
        {
            foreach(var vg in this.AssetGroupInfo.ValveGroups)
            {
                dicValveGroups[vg.AssetId] = vg;
            }
        }

        return dicValveGroups;
    }

    /// <summary>
    /// Same result as AssetGroupInfo.GetPipeIDSet, and also returns an empty set when
    /// AssetGroupInfo itself is null.
    /// </summary>
    public HashSet<string> GetPipeIDSet()
    {
        HashSet<string> idDict = new HashSet<string>();
        if (this.AssetGroupInfo != null)
        {
            if (this.AssetGroupInfo.PipeGroups != null)
            {
                foreach (PipeGroup group in this.AssetGroupInfo.PipeGroups)
                {
                    string assetId = group.AssetId;
                    if (string.IsNullOrEmpty(assetId))
                        continue;
                    if (idDict.Contains(assetId))
                        continue;
                    idDict.Add(assetId);
                }
            }
        }

        return idDict;
    }

    private void CreateRoughnessGroupIndex()
    {
        if ((this.AssetGroupInfo == null) || (this.AssetGroupInfo.RoughnessGroups == null))
            return;

        // Numbers groups from 1 in list order, e.g. three groups get 1, 2 and 3, overwriting any
        // earlier Index.
        int index = 1;
        foreach(var roughnessGroup in this.AssetGroupInfo.RoughnessGroups)
        {
            roughnessGroup.Index = index;
            index++;
        }
    }

    public Dictionary<string, RoughnessGroup> GetRoughnessGroupDictionary()
    {
        // Renumbering first keeps each group's Index in step with its current list position before
        // lookup.
        this.CreateRoughnessGroupIndex(); 

        Dictionary<string, RoughnessGroup> dicGroups = new Dictionary<string, RoughnessGroup>();
        if (this.AssetGroupInfo != null && this.AssetGroupInfo.RoughnessGroups != null)
        {
            foreach(var group in this.AssetGroupInfo.RoughnessGroups)
            {
                // Keyed by GetGroupName; groups sharing a name leave only the last one in the
                // dictionary.
                dicGroups[group.GetGroupName()] = group;
            }
        }

        return dicGroups;
    }
}
