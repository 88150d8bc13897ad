/*
 * Holds one hydrant-flushing sequence: its schedule settings, hydrant pipes, flush pipes, valve
 * states, an 11-row table of hydrant parameters and the simulated pipe and junction results.
 * UDFSequenceInfo's constructor builds the parameter table through InitHydrantParameters. Its
 * helper methods turn FlushPipes, Valves and SeqResults into sets, dictionaries and filtered
 * lists, and GetFlushingPipes adds each hydrant pipe and a matching "_PART2" ID. UDFSequencePrint
 * copies a UDFSequenceInfo into flat strings, reading the parameter table by fixed index, so the
 * row order set in InitHydrantParameters is shared by every reader of HydrantParameters.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.UDF
{
    /// <summary>
    /// ReadOnly and Browsable control how a PropertyGrid shows each property. JsonIgnore keeps
    /// SeqResults out of Newtonsoft.Json output, so only the inputs and summary values of a
    /// sequence are saved.
    /// </summary>
    public class UDFSequenceInfo
    {
        public string StartTime { get; set; } = "8:00";

        /// <summary>
        /// Defaults to Turnovers. TurnOvers and Minutes below hold the two amounts, and no member
        /// of this class reads any of the three.
        /// </summary>
        public FlushDuration FlushDuration { get; set; } = FlushDuration.Turnovers;

        public double TurnOvers { get; set; } = 3;

        public double Minutes { get; set; } = 30;

        [ReadOnly(true)]
        public SequenceStatus Status {  get; set; } = SequenceStatus.None;

        [Browsable(false)]
        public string SourceNode { get; set; } = "";

        /// <summary>
        /// Primary hydrant's pipe ID. GetFlushingPipes adds it and its "_PART2" ID when it is not
        /// empty, not already in FlushPipes and SkipHydrantPipe is false.
        /// </summary>
        [Browsable(false)]
        public string HydrantPipe { get; set; } = "";

        /// <summary>
        /// Only matters when HydrantPipe is missing from FlushPipes. A hydrant pipe that is listed
        /// in FlushPipes is always returned, whatever this flag says.
        /// </summary>
        [Browsable(false)]
        public bool SkipHydrantPipe { get; set; } = false;

        /// <summary>
        /// Second hydrant's pipe ID, handled by GetFlushingPipes under the same rules as
        /// HydrantPipe, with SkipHydrantPipe2 as its flag.
        /// </summary>
        [Browsable(false)]
        public string HydrantPipe2 { get; set; } = "";

        [Browsable(false)]
        public bool SkipHydrantPipe2 { get; set; } = false;

        /// <summary>
        /// A public field, not a property, so that ResizeParameters can pass it by ref to
        /// Array.Resize. Rows 0-10 follow the fixed order set in InitHydrantParameters: FlushLength
        /// reads row 10 and UDFSequencePrint reads rows 0-9 by position. An array shorter than 11
        /// is grown by ResizeParameters, and FlushLength returns 0 for one.
        /// </summary>
        [Browsable(false)]
        public SequenceParameter[] HydrantParameters = new SequenceParameter[11];

        public UDFSequenceInfo()
        {
            // Labels every row for GPM flow and psi pressure. Callers using other units call
            // InitHydrantParameters again, which relabels the rows and leaves their values in
            // place.
            InitHydrantParameters(FlowUnit.GPM, PressureUnit.psi);
        }

        #region Sequence result members
        [ReadOnly(true)]
        public int Order { get; set; }

        [ReadOnly(true)]
        public string Name { get; set; }

        public string Description { get; set; }

        public string FlushDate { get; set; }

        public string PrimaryHydrant { get; set; }

        public string SecondaryHydrant { get; set; }

        /// <summary>Scales the primary hydrant's emitter coefficient.</summary>
        public float PrimaryMultiplier { get; set; } = 1.0f;

        /// <summary>Scales the secondary hydrant's emitter coefficient.</summary>
        public float SecondaryMultiplier { get; set; } = 1.0f;

        [ReadOnly(true)]
        public string Message { get; set; }

        [Browsable(false)]
        public List<string> FlushPipes { get; set; }

        [Browsable(false)]
        public List<UDFValveStatus> Valves { get; set; }

        [Browsable(false)]
        public List<UDFWaterQuality> WaterQualities { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public UDFSequenceResult SeqResults { get; set; }

        /// <summary>
        /// Reads only the first hydrant's model value on row 10 and rounds it to one decimal, for
        /// example 1234.56 becomes 1234.6. Math.Round defaults to rounding halves to even, so 2.25
        /// gives 2.2. It returns 0 when the table is short or the value is null.
        /// </summary>
        public double FlushLength
        {
            get
            {
                if (HydrantParameters == null || HydrantParameters.Length < 11)
                    return 0;
                var value = HydrantParameters[10].Model;
                if (!value.HasValue)
                    return 0;
                return Math.Round(value.Value, 1);
            }
        }

        public string Comments { get; set; }

        [ReadOnly(true)]
        public CatchbasinAvailability CatchBasin { get; set; } = CatchbasinAvailability.NotChecked;

        /// <summary>
        /// When the sequence was last updated from the field (ISO 8601 UTC text).
        /// </summary>
        [ReadOnly(true)]
        public string FieldLastUpdate { get; set; }

        #endregion
        /// <summary>
        /// Grows a shorter table to 11 slots and keeps the existing rows. Rows 8-10 get new objects
        /// whose labels carry no unit suffix; a later InitHydrantParameters call adds the suffixes.
        /// When the table already has 11 or more slots, nothing changes.
        /// </summary>
        public void ResizeParameters()
        {
            if (HydrantParameters.Length >= 11)
                return;

            Array.Resize(ref HydrantParameters, 11);
            HydrantParameters[8] = new SequenceParameter();
            HydrantParameters[8].Parameter = "Target Flush Flow";

            HydrantParameters[9] = new SequenceParameter();
            HydrantParameters[9].Parameter = "Target Flush Duration (min)";

            HydrantParameters[10] = new SequenceParameter();
            HydrantParameters[10].Parameter = "Flush Length";
        }

        /// <summary>
        /// Returns true when sNodeID is the from-node or to-node of any model pipe listed in
        /// FlushPipes. It takes its set from GetPipeSet, so the hydrant pipes count only when they
        /// are in FlushPipes. An empty FlushPipes list or an empty model pipe list gives false.
        /// Each model pipe costs one hash lookup.
        /// </summary>
        public bool IsNodeInPipeSequence(WaterModelInfo pModelInfo, string sNodeID)
        {
            var pipeSet = GetPipeSet();
            if (pipeSet == null || pipeSet.Count < 1)
                return false;

            if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                return false;

            foreach(var pipe in pModelInfo.Pipes)
            {
                if (!pipeSet.Contains(pipe.AssetId))
                    continue;

                if (pipe.FromNodeId == sNodeID || pipe.ToNodeId == sNodeID)
                    return true;                    
            }
            return false;
        }

        /// <summary>
        /// Clears the second hydrant's model and field values on every non-null row. The labels and
        /// the first hydrant's values are left as they are.
        /// </summary>
        public void Reset2ndHydrantOutput()
        {
            if (HydrantParameters == null || HydrantParameters.Length < 1)
                return;

            foreach (var para in HydrantParameters)
            {
                if (para == null)
                {
                    continue;
                }

                para.Model2 = null;
                para.Field2 = null;
            }
        }

        /// <summary>
        /// Sets the label of each of the 11 rows and creates any row that is null; values already
        /// stored are kept. It indexes up to 10, so the array must already have 11 slots, which the
        /// field initializer and ResizeParameters provide.
        /// </summary>
        public void InitHydrantParameters(FlowUnit nFlowUnit, PressureUnit nPressureUnit)
        {
            // Treats every FlowUnit declared at or before AFD as a US unit, so this test depends
            // on the declaration order of FlowUnit. The choice sets the volume and length labels
            // to ft3/ft or m3/m.
            var bUSUnit = nFlowUnit <= FlowUnit.AFD;

            int i = 0;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            // The pressure unit keeps its enum spelling, so psi gives "Static Pressure (psi)".
            HydrantParameters[i].Parameter = "Static Pressure (" + nPressureUnit.ToString() +")"; 

            i = 1;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Residual Pressure (" + nPressureUnit.ToString() + ")";

            i = 2;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            // Flow labels use the enum name in lower case, so GPM gives "Discharge Flow (gpm)".
            HydrantParameters[i].Parameter = "Discharge Flow (" + nFlowUnit.ToString().ToLower() + ")";

            i = 3;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Available Flow (" + nFlowUnit.ToString().ToLower() + ")";

            i = 4;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Min. Flush Vol. (" + (bUSUnit ? "ft3" : "m3") + ")";

            i = 5;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Required Flush Vol. (" + (bUSUnit ? "ft3" : "m3") + ")";

            i = 6;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            // Time rows 6, 7 and 9 are always in minutes and do not depend on the units passed in.
            HydrantParameters[i].Parameter = "Min. Flush Time (min)";

            i = 7;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Required Flush Time (min)";

            i = 8;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Target Flush Flow (" + nFlowUnit.ToString().ToLower() + ")";

            i = 9;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Target Flush Duration (min)";

            i = 10;
            if (HydrantParameters[i] == null)
                HydrantParameters[i] = new SequenceParameter();
            HydrantParameters[i].Parameter = "Flush Length (" + (bUSUnit ? "ft" : "m") + ")";
        }

        /// <summary>
        /// Copies FlushPipes into a new set, so duplicate IDs collapse and later changes to the set
        /// do not touch FlushPipes. The return type allows null, but the method always returns a
        /// set, empty when there are no flush pipes, and it never adds the hydrant pipes.
        /// </summary>
        public HashSet<string>? GetPipeSet()
        {
            HashSet<string>? pipeSet = new HashSet<string>();
            if(FlushPipes != null && FlushPipes.Count > 0)
            {
                pipeSet = new HashSet<string>(FlushPipes);
            }
            return pipeSet;
        }

        /// <summary>
        /// Maps each valve's AssetId to its valve; when two valves share an ID, the later one wins.
        /// Dictionary's indexer throws ArgumentNullException for a null AssetId.
        /// </summary>
        public Dictionary<string, UDFValveStatus> GetVavleDict()
        {
            var valveDict = new Dictionary<string, UDFValveStatus>();
            if(Valves != null && Valves.Count > 0)
            {
                foreach(var v in Valves)
                {
                    valveDict[v.AssetId] = v;
                }
            }
            return valveDict;
        }

        /// <summary>
        /// Builds the pipe IDs to treat as flushing: each FlushPipes entry in order, with "_PART2"
        /// added right after any entry equal to a hydrant pipe. Then each hydrant pipe not yet seen
        /// is appended with its "_PART2" ID, unless it is skipped or empty. For example, FlushPipes
        /// [P1, P2], HydrantPipe P2 and HydrantPipe2 H9 give [P1, P2, P2_PART2, H9, H9_PART2].
        /// </summary>
        public List<string> GetFlushingPipes()
        {
            var pipes = new List<string>();
            bool bPrim = false, bSec = false;
            if (FlushPipes != null)
            {
                foreach (var p in FlushPipes)
                {
                    pipes.Add(p.ToString());
                    // The two checks are independent, so when HydrantPipe and HydrantPipe2 hold
                    // the same ID, "_PART2" is added twice for it.
                    if (p == HydrantPipe)
                    {
                        pipes.Add(p.ToString() + "_PART2");
                        bPrim = true;
                    }
                    if (p == HydrantPipe2)
                    {
                        pipes.Add(p.ToString() + "_PART2");
                        bSec = true;
                    }
                }                
            }

            if (!bPrim && !SkipHydrantPipe && !string.IsNullOrEmpty(HydrantPipe))
            {
                pipes.Add(HydrantPipe);
                pipes.Add(HydrantPipe + "_PART2");
            }
                

            if (!bSec && !SkipHydrantPipe2 && !string.IsNullOrEmpty(HydrantPipe2))
            {
                pipes.Add(HydrantPipe2);
                pipes.Add(HydrantPipe2 + "_PART2");
            }                

            return pipes;
        }

        /// <summary>
        /// The same IDs as GetFlushingPipes with duplicates removed, ready for fast membership
        /// tests.
        /// </summary>
        public HashSet<string> GetFlushingPipeSet()
        {
            HashSet<string> set = new HashSet<string>();
            var list = GetFlushingPipes();
            if (list != null)
                set = new HashSet<string>(list);
            return set;
        }

        /// <summary>
        /// Returns null when there are no results or when filtering finds no flushing pipe IDs.
        /// Without the filter, it returns the stored list itself, so changes made by a caller show
        /// up in SeqResults.
        /// </summary>
        public List<UDFPipeResult>? GetPipeResults(bool bFlushingPipeOnly = false)
        {
            if (SeqResults == null)
                return null;

            if (SeqResults.PipeResults == null)
                return null;

            if (bFlushingPipeOnly)
            {
                var flush_pipes = GetFlushingPipes();
                if (flush_pipes == null || flush_pipes.Count < 1)
                    return null;
                if (SeqResults.PipeResults == null)
                    return null;
                // Inner join on AssetId: results come out in PipeResults order, IDs with no result
                // are dropped, and an ID listed twice in the flushing list yields its result
                // twice.
                return SeqResults.PipeResults.Join(flush_pipes, up=>up.AssetId, id=>id, (up, id) => up).ToList();
            }
            else
            {
                return SeqResults.PipeResults;                
            }

        }

        /// <summary>
        /// Maps each pipe result's AssetId to its result; the last result with a given ID wins, and
        /// the dictionary is empty when there are no results.
        /// </summary>
        public Dictionary<string, UDFPipeResult> GetPipeResultDict()
        {
            var pipeResDict = new Dictionary<string, UDFPipeResult>();
            if (SeqResults != null && SeqResults.PipeResults != null)
            {
                foreach (var v in SeqResults.PipeResults)
                {
                    pipeResDict[v.AssetId] = v;
                }
            }
            return pipeResDict;
        }

        /// <summary>
        /// Returns null when there are no results. Without the filter, it returns the stored list
        /// itself.
        /// </summary>
        public List<UDFJunctionResult>? GetJunctionResults(bool bCriticalOnly = false, double rMinPressure = 20)
        {
            if (SeqResults == null)
                return null;

            if (SeqResults.JunctionResults == null)
                return null;

            if (bCriticalOnly)
            {                
                // The bound is inclusive and has no unit check: with the default 20, a junction at
                // 20 is critical and one at 20.1 is not.
                return SeqResults.JunctionResults.Where(p => p.Pressure <= rMinPressure).ToList();
            }
            else
            {
                return SeqResults.JunctionResults;
            }
        }
    }

    /// <summary>
    /// One row of the hydrant parameter table: a label plus model and field values for the first
    /// and second hydrant, where null means no value. DisplayName sets the column captions shown in
    /// a grid.
    /// </summary>
    public class SequenceParameter
    {
        public string Parameter { get; set; }

        [DisplayName("1st Hydrant Model")]
        public double? Model { get; set; }

        [DisplayName("1st Hydrant Field")]
        public double? Field { get; set; }

        [DisplayName("2nd Hydrant Model")]
        public double? Model2 { get; set; }

        [DisplayName("2nd Hydrant Field")]
        public double? Field2 { get; set; }
    }

    /// <summary>
    /// The valve state recorded for one sequence. UDFSequencePrint lists only the Open and Closed
    /// states.
    /// </summary>
    public class UDFValveStatus
    {
        [DisplayName("Valve ID")]
        public string AssetId { get; set; }

        public SEQVavleStatus Status { get; set; }
    }

    public class UDFWaterQuality
    {
        public string Name { get; set; }

        public string Initial { get; set; }

        public string Final { get; set; }
    }

    /// <summary>
    /// Simulated results for one sequence, read through GetPipeResults, GetPipeResultDict and
    /// GetJunctionResults. The owning sequence marks it JsonIgnore, so it is not saved with the
    /// sequence.
    /// </summary>
    public class UDFSequenceResult
    {
        public List<UDFPipeResult> PipeResults { get; set; }

        public List<UDFJunctionResult> JunctionResults { get; set; }
    }

    public class UDFPipeResult
    {
        [DisplayName("Pipe ID")]
        public string AssetId { get; set; }

        public double Velocity { get; set; } = 0;
        public double Flow { get; set; } = 0;
        public double Length { get; set; } = 0;

        [DisplayName("Shear Stress")]
        public double Stress { get; set; } = 0;

        [DisplayName("Pipe Group")]
        public string Group { get; set; }

        [Browsable(false)]
        public List<Vertix> Points { get; set; }
    }

    /// <summary>
    /// Pressure is what GetJunctionResults compares against its minimum when only critical
    /// junctions are wanted.
    /// </summary>
    public class UDFJunctionResult
    {
        [DisplayName("Junction ID")]
        public string AssetId { get; set; }

        public double Pressure { get; set; } = 0;

        [DisplayName("Pressure Change")]
        public double Diff { get; set; } = 0;
    }

    /// <summary>
    /// Flattened text of one sequence for printing. In each parameter group, the property ending in
    /// "Field" holds the row label, and Model1/Field1/Model2/Field2 hold the first and second
    /// hydrant values as text from StringHandling.DBObj2Str.
    /// </summary>
    public class UDFSequencePrint
    {
        public string Name { get; set; }
        public string DateTime { get; set; }
        public string Duration { get; set; }
        public string Hydrants { get; set; }
        public string Pipes { get; set; }
        public string ValveOpen { get; set; }
        public string ValveClose { get; set; }
        public string Comments { get; set; }
        public string Image { get; set; }

        #region Hydrant Parameters
        public string StaticPressField { get; set; }
        public string StaticPressModel1 { get; set; }
        public string StaticPressField1 { get; set; }
        public string StaticPressModel2 { get; set; }
        public string StaticPressField2 { get; set; }

        public string ResPressField { get; set; }
        public string ResPressModel1 { get; set; }
        public string ResPressField1 { get; set; }
        public string ResPressModel2 { get; set; }
        public string ResPressField2 { get; set; }

        public string FlowField { get; set; }
        public string FlowModel1 { get; set; }
        public string FlowField1 { get; set; }
        public string FlowModel2 { get; set; }
        public string FlowField2 { get; set; }

        public string AvailableFlowField { get; set; }
        public string AvailableFlowModel1 { get; set; }
        public string AvailableFlowField1 { get; set; }
        public string AvailableFlowModel2 { get; set; }
        public string AvailableFlowField2 { get; set; }

        public string MinFlushTimeField { get; set; }
        public string MinFlushTimeModel1 { get; set; }
        public string MinFlushTimeField1 { get; set; }
        public string MinFlushTimeModel2 { get; set; }
        public string MinFlushTimeField2 { get; set; }

        public string ReqFlushTimeField { get; set; }
        public string ReqFlushTimeModel1 { get; set; }
        public string ReqFlushTimeField1 { get; set; }
        public string ReqFlushTimeModel2 { get; set; }
        public string ReqFlushTimeField2 { get; set; }

        public string MinFlushVolField { get; set; }
        public string MinFlushVolModel1 { get; set; }
        public string MinFlushVolField1 { get; set; }
        public string MinFlushVolModel2 { get; set; }
        public string MinFlushVolField2 { get; set; }

        public string ReqFlushVolField { get; set; }
        public string ReqFlushVolModel1 { get; set; }
        public string ReqFlushVolField1 { get; set; }
        public string ReqFlushVolModel2 { get; set; }
        public string ReqFlushVolField2 { get; set; }

        public string TargetFlushFlowField { get; set; }
        public string TargetFlushFlowModel1 { get; set; }
        public string TargetFlushFlowField1 { get; set; }
        public string TargetFlushFlowModel2 { get; set; }
        public string TargetFlushFlowField2 { get; set; }

        public string TargetFlushDurationField { get; set; }
        public string TargetFlushDurationModel1 { get; set; }
        public string TargetFlushDurationField1 { get; set; }
        public string TargetFlushDurationModel2 { get; set; }
        public string TargetFlushDurationField2 { get; set; }
        #endregion

        /// <summary>
        /// Copies the name, comments, schedule text, hydrants, pipes, valves and parameter rows
        /// 0-9. The Flush Length row is not copied, and rows that are null leave their group unset.
        /// </summary>
        public UDFSequencePrint(UDFSequenceInfo pSeqInfo)
        {
            Name = pSeqInfo.Name;
            Comments = pSeqInfo.Comments;
            // With no FlushDate, only StartTime is shown, such as the default 8:00; otherwise the
            // two are joined with a space.
            if (string.IsNullOrEmpty(pSeqInfo.FlushDate))
                DateTime = pSeqInfo.StartTime;
            else
                DateTime = pSeqInfo.FlushDate + " " + pSeqInfo.StartTime;
            // Two hydrants are joined as "H1, H2". With no secondary hydrant, only the primary is
            // shown.
            if (string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
                Hydrants = pSeqInfo.PrimaryHydrant;
            else
                Hydrants = pSeqInfo.PrimaryHydrant + ", " + pSeqInfo.SecondaryHydrant;

            if (pSeqInfo.FlushPipes != null && pSeqInfo.FlushPipes.Count > 0)
            {
                var sPipes = String.Join(",", pSeqInfo.FlushPipes);
                // Text longer than 100 characters is cut to its first 97 and "..." is added, so
                // the result is exactly 100 characters.
                if (sPipes.Length > 100)
                {
                    sPipes = sPipes.Substring(0, 97) + "...";
                }
                Pipes = sPipes;
            }

            // Valves in a state other than Open or Closed appear in neither list.
            if (pSeqInfo.Valves != null && pSeqInfo.Valves.Count > 0)
            {
                ValveOpen = String.Join(",", pSeqInfo.Valves.Where(p=>p.Status == SEQVavleStatus.Open).Select(p=>p.AssetId));
                ValveClose = String.Join(",", pSeqInfo.Valves.Where(p => p.Status == SEQVavleStatus.Closed).Select(p => p.AssetId));
            }

            // Once the array is non-empty, slots 0-9 are indexed directly, so it must hold at
            // least 10 entries. Each block sets only its own properties, so their order here has
            // no effect.
            if (pSeqInfo.HydrantParameters != null && pSeqInfo.HydrantParameters.Length != 0)
            {
                int idx = 0;
                if (pSeqInfo.HydrantParameters[idx] != null) 
                {
                    StaticPressField = pSeqInfo.HydrantParameters[idx].Parameter;
                    StaticPressModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    StaticPressField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    StaticPressModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    StaticPressField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 1;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    ResPressField = pSeqInfo.HydrantParameters[idx].Parameter;
                    ResPressModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    ResPressField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    ResPressModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    ResPressField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 2;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    FlowField = pSeqInfo.HydrantParameters[idx].Parameter;
                    FlowModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    FlowField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    FlowModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    FlowField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 3;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    AvailableFlowField = pSeqInfo.HydrantParameters[idx].Parameter;
                    AvailableFlowModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    AvailableFlowField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    AvailableFlowModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    AvailableFlowField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 6;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    MinFlushTimeField = pSeqInfo.HydrantParameters[idx].Parameter;
                    MinFlushTimeModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    MinFlushTimeField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    MinFlushTimeModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    MinFlushTimeField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 7;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    ReqFlushTimeField = pSeqInfo.HydrantParameters[idx].Parameter;
                    ReqFlushTimeModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    ReqFlushTimeField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    ReqFlushTimeModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    ReqFlushTimeField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 4;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    MinFlushVolField = pSeqInfo.HydrantParameters[idx].Parameter;
                    MinFlushVolModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    MinFlushVolField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    MinFlushVolModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    MinFlushVolField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 5;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    ReqFlushVolField = pSeqInfo.HydrantParameters[idx].Parameter;
                    ReqFlushVolModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    ReqFlushVolField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    ReqFlushVolModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    ReqFlushVolField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 8;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    TargetFlushFlowField = pSeqInfo.HydrantParameters[idx].Parameter;
                    TargetFlushFlowModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    TargetFlushFlowField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    TargetFlushFlowModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    TargetFlushFlowField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }

                idx = 9;
                if (pSeqInfo.HydrantParameters[idx] != null)
                {
                    TargetFlushDurationField = pSeqInfo.HydrantParameters[idx].Parameter;
                    TargetFlushDurationModel1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model);
                    TargetFlushDurationField1 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field);
                    TargetFlushDurationModel2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Model2);
                    TargetFlushDurationField2 = StringHandling.DBObj2Str(pSeqInfo.HydrantParameters[idx].Field2);
                }
            }
        }

        /// <summary>
        /// Builds one print object per sequence, in list order; a null list gives an empty result.
        /// </summary>
        public static List<UDFSequencePrint> GetSeqPrintList(List<UDFSequenceInfo> pList)
        {
            var seqList = new List<UDFSequencePrint>();
            if (pList != null)
            {
                foreach (var seq in pList)
                {
                    seqList.Add(new UDFSequencePrint(seq));
                }
            }
            return seqList;
        }
    }

    /// <summary>
    /// Type defaults to All. The class only carries these values and does not check Start against
    /// End.
    /// </summary>
    public class UDFSequencePrintRange
    {
        public SequencePrintRangeType Type { get; set; } = SequencePrintRangeType.All;

        public string Current { get; set; }

        public int Start { get; set; }

        public int End { get; set; }
    }
}
