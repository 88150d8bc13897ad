/*
 * Holds the settings of a water network calibration: pump and valve adjustment values, freeze
 * flags indexed by WaterParameterChange, solver options, asset groups for pumps, valves, pipes and
 * roughness, and optimisation items. The AssetGroupInfo property packs the group fields into one
 * object or unpacks them from one. The Get methods turn group lists into lookups, and roughness
 * groups are renumbered from 1 each time their dictionary is built. AutoCalibration and
 * AutoCalTSList are not saved to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft;
using Newtonsoft.Json;

using System.ComponentModel;

namespace CyneTra.Core.Calibration
{
    public enum WaterParameterChange
    {
        Pump, //0
        Valve, //1
        Reserv1,//2
        Reserv2,//3
        Reserv3,//4
        Reserv4,//5
        Reserv5,//6
        /// <summary>
        /// Ceiling (7) sizes NoChanges, giving slots 0 to 6 for Pump, Valve and the five Reserv
        /// entries.
        /// </summary>
        Ceiling //7

    }

    public class WaterCalibrationInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public string Parameter { get; set; }

        public double PumpValue { get; set; } = 1;
        public double ValveValue { get; set; } = 0;

        public bool[] NoChanges { get; set; } = new bool[(int)WaterParameterChange.Ceiling];

        public string AssetID { get; set; }

        public WaterCalibrationOption Options { get; set; } = new WaterCalibrationOption();

        public string ActivePipeGroup { get; set; } = null;

        public string PipeGroupField { get; set; }

        public List<PumpGroup> PumpGroups { get; set; }
        public List<ValveGroup> ValveGroups { get; set; }
        public List<PipeGroup> PipeGroups { get; set; }
        public List<RoughnessGroup> RoughnessGroups { get; set; }
        public List<WaterOptimizeItem> OptimizeItems { get; set; } = new List<WaterOptimizeItem>();

        /// <summary>
        /// Not written to JSON, since the same data is serialized through PipeGroupField and the
        /// four group lists. Each read builds a new AssetGroupInfo from the current fields, so
        /// setting properties on the returned object changes nothing here; assign it back through
        /// the setter to apply it. The setter ignores a null value.
        /// </summary>
        [JsonIgnore()]
        public AssetGroupInfo AssetGroupInfo
        {
            get
            {
                var pAssetGroup = new AssetGroupInfo();
                pAssetGroup.PipeGroupField = this.PipeGroupField;
                pAssetGroup.PumpGroups = this.PumpGroups;
                pAssetGroup.ValveGroups = this.ValveGroups;
                pAssetGroup.PipeGroups = this.PipeGroups;
                pAssetGroup.RoughnessGroups = this.RoughnessGroups;

                return pAssetGroup;

            }
            set
            {
                if (value!=null)
                {
                    this.PipeGroupField = value.PipeGroupField;
                    this.PumpGroups = value.PumpGroups;
                    this.ValveGroups = value.ValveGroups;
                    this.PipeGroups = value.PipeGroups;
                    this.RoughnessGroups = value.RoughnessGroups;
                }
                
               

            }
        }
        /// <summary>
        /// Reads AutoRun from Options and falls back to true when Options is null.
        /// </summary>
        public bool AutoRun
        {
            get
            {
                if (this.Options != null) return this.Options.AutoRun;
                return true;
            }
        }

        /// <summary>
        /// PumpGroups is not null-checked here, unlike in GetPipeIDSet, so the list must be set. A
        /// duplicate AssetId keeps the last group, and a null AssetId throws because it becomes a
        /// dictionary key.
        /// </summary>
        public Dictionary<string,PumpGroup> GetPumpGroupDictionary()
        {
            var result = new Dictionary<string, PumpGroup>();

            foreach (var pGroup in this.PumpGroups)
            {
                result[pGroup.AssetId] = pGroup;
            }

            return result;
        }

        /// <summary>
        /// Works like the pump lookup: ValveGroups must be non-null, and the last valve with a
        /// given AssetId wins.
        /// </summary>
        public Dictionary<string,ValveGroup> GetValveGroupDictionary()
        {
            var result = new Dictionary<string, ValveGroup>();
            foreach (var pValve in this.ValveGroups)
            {
                result[pValve.AssetId] = pValve;
            }

            return result;
        }

        /// <summary>
        /// Collects distinct, non-empty pipe AssetIds. A null PipeGroups list yields an empty set.
        /// </summary>
        public HashSet<string> GetPipeIDSet()
        {
            var result = new HashSet<string>();
            if (this.PipeGroups != null)
            {
                foreach (var pPipeGroup in this.PipeGroups)
                {
                    string sID = pPipeGroup.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    else
                    {
                        if (result.Contains(sID)) continue;
                        result.Add(sID);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Numbers the roughness groups 1, 2, 3 and so on in list order, overwriting any earlier
        /// Index, so the numbers shift when the list is reordered.
        /// </summary>
        private void CreateRoughnessGroupIndex()
        {
            if (this.RoughnessGroups == null) return;
            int nIndex = 1;
            foreach (var pGroup in this.RoughnessGroups)
            {
                pGroup.Index = nIndex;
                nIndex += 1;
            }
           
        }
        /// <summary>
        /// Renumbers first, then keys each group by GetGroupName. For example, groups "A", empty
        /// and "B" get Index 1, 2 and 3 and keys "A", "*" and "B". Several groups without a name
        /// all map to "*", and the last one wins.
        /// </summary>
        public Dictionary<string, RoughnessGroup> GetRoughnessGroupDictionary()
        {
            CreateRoughnessGroupIndex();

            var result = new Dictionary<string, RoughnessGroup>();


            if (this.RoughnessGroups!=null)
            {
                foreach (var pGroup in this.RoughnessGroups)
                {
                    result[pGroup.GetGroupName()] = pGroup;
                }
               
            }
            

            return result;
        }

        [JsonIgnore()]
        public bool AutoCalibration { get; set; } = false;
        [JsonIgnore()]
        public List<TMDataPoint> AutoCalTSList { get; set; } = null;
    }

    public class PumpGroup
    {
        [DisplayName("Pump ID")]
        [ReadOnly(true)]
        public string AssetId { get; set; }
        public PumpGroup(string sID)
        { this.AssetId = sID; }
    }

    public class ValveGroup
    {
        [DisplayName("TCV Valve ID")]
        [ReadOnly(true)]
        public string AssetId { get; set; }

        public ValveGroup(string sID)
        { this.AssetId = sID; }
    }

    public class PipeGroup
    {
        [DisplayName("Pipe ID")]
        [ReadOnly(true)]
        public string AssetId { get; set; }
        public string Group { get; set; }
    }

    public class RoughnessGroup
    {
        [DisplayName("Pipe Group")]
        public string Group { get; set; }
        public double Roughness { get; set; }
        /// <summary>
        /// The default range of 40 to 140 matches MinRoughness and MaxRoughness in
        /// WaterCalibrationOption.
        /// </summary>
        [DisplayName("Min. Roughness")]
        public double Min { get; set; } = 40;
        [DisplayName("Max. Roughness")]
        public double Max { get; set; } = 140;
        [DisplayName("Calibrated Roughness")]
        [ReadOnly(true)]
        public double CalRoughness { get; set; }

        [Browsable(false)]
        public int Index { get; set; }
        [Browsable(false)]
        public bool NoChanges { get; set; } = false;

        /// <summary>
        /// A null or empty Group is reported as "*", which is the key used for unnamed groups.
        /// </summary>
        public string GetGroupName()
        {
            if (string.IsNullOrEmpty(this.Group)) return "*";
            else return this.Group;
        }
    }

    public class WaterOptimizeItem
    {
        [ReadOnly(true)]
        public string Parameter { get; set; }
        [ReadOnly(true)]
        public string AssetID { get; set; }
    }

    public class WaterCalibrationOption
    {
        public double MaxValveLimit { get; set; } = 50;
        public double MinValveLimit { get; set; } = 0;
        public double MaxRoughness { get; set; } = 140;
        public double MinRoughness { get; set; } = 40;
        public bool AutoRun { get; set; } = true;

        public bool SteadyState { get; set; } = false ;
        public string SteadyStateTime { get; set; } = "00:00";
        public bool BoundaryCondition { get; set; } = false;

        public int AutoCalGeneration { get; set; } = 100;
        public int AutoCalPopulation { get; set; } = 100;
        public double AutoCalDeviation { get; set; } = 0.1;
    }
}
