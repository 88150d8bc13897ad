/*
 * Defines the settings record for a fire flow analysis, with a default value set on nearly every
 * member, and a static helper that picks the unit text for a chosen display field. It also defines
 * two carrier types: hydrant lateral connection details and group fire flow demand rows. Group
 * demand lists go to and from a file as JSON through Newtonsoft.Json. Writing happens in one call
 * and reading in another, and both report failure by return value instead of throwing.
 */
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class FireflowOption
    {
        /// <summary>
        /// Primary key, generated by the database on insert; Browsable(false) hides it and the ID
        /// below from property grid editors.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        [Browsable(false)]
        [StringLength(64)]
        public string ID { get; set; }

        /// <summary>
        /// These initializers give a new options object a full set of working values, so callers
        /// need only override what differs.
        /// </summary>
        public FireflowTarget FireflowTarget { get; set; } = FireflowTarget.Junctions;
        public string HydrantLatLayer { get; set; }
        public string HydrantLayer { get; set; } = "";
        public string HydrantIDFld { get; set; } = "";
        public string HydrantPipeIDFld { get; set; } = "";
        public string HydrantLatLenFld { get; set; } = "";
        public double HydrantDistance { get; set; } = 50;
        public HydrantConnectMethod HydrantConnectMethod { get; set; } = HydrantConnectMethod.PipeID;
        public virtual float MinPressure { get; set; } = 20;
        public virtual float MaxFlowMinPressure { get; set; } = 20;
        public virtual float DefaultDemand { get; set; } = 500;
        public virtual float DefaultSimuDmd { get; set; } = 1000;
        public virtual string DefaultSimuPtn { get; set; } = "";
        public virtual float DefaultGroupDmd { get; set; } = 1000;
        public virtual string DefaultGroupPtn { get; set; } = "";
        public virtual double DefaultGroupDist { get; set; } = 300;
        public virtual bool CalGroupAvaiFlow { get; set; } = false;
        public virtual bool CalResPress { get; set; } = false;
        public virtual bool CalMaxFlow { get; set; } = false;
        public virtual bool CalAvaiFlow { get; set; } = true;
        public virtual bool ApplyMaxVelocity { get; set; } = false;
        public virtual float MaxVelocity { get; set; } = 7;
        public virtual bool ApplySelection { get; set; } = true;
        public virtual string SavedSelectionID { get; set; } = "";
        public virtual float LimitingVelocity { get; set; } = 7;
        public virtual float LimitingPressure { get; set; } = 20;
        public virtual bool DualConstraints { get; set; } = false;
        /// <summary>
        /// The five category values fall in steps of 0.1, from 0.9 down to 0.5.
        /// </summary>
        public virtual double Category1 { get; set; } = 0.9;
        public virtual double Category2 { get; set; } = 0.8;
        public virtual double Category3 { get; set; } = 0.7;
        public virtual double Category4 { get; set; } = 0.6;
        public virtual double Category5 { get; set; } = 0.5;
        public virtual bool ApplyLateral { get; set; } = false;
        public virtual double Diameter { get; set; } = 6;
        public virtual double Length { get; set; } = 100;
        public virtual double Roughness { get; set; } = 130;
        public virtual double Loss { get; set; } = 0;
        public virtual string StartTime { get; set; } = "";
        public virtual bool ExtendRun { get; set; } = false;
        public virtual bool ReportMinResidual { get; set; } = false;
        public virtual double Duration { get; set; } = 1;
        public bool Label { get; set; } = false;
        public bool Unit { get; set; } = false;
        public int Decimal { get; set; } = 1;

        /// <summary>
        /// This is a public field, not a property like the other members, and it defaults to
        /// SafetyRating.
        /// </summary>
        public FireflowDisplayField DisplayField = FireflowDisplayField.SafetyRating;

        /// <summary>
        /// Maps a display field to its unit text. Flow fields return sFlowUnit unchanged, so the
        /// caller picks the flow unit. Pressures use psi or m, and velocity uses ft/s or m/s,
        /// depending on bUSUnit. Example: CriticalVelocity with bUSUnit false gives "m/s".
        /// </summary>
        public static string GetUnitLabel(FireflowDisplayField nDisplayField, bool bUSUnit, string sFlowUnit)
        {
            string sLabel = "";
            switch (nDisplayField)
            {
                case FireflowDisplayField.FireflowRequired:
                case FireflowDisplayField.AvailableFireflow:
                case FireflowDisplayField.MaxFireflow: sLabel = sFlowUnit; break;
                case FireflowDisplayField.PrecentRequired: sLabel = "%"; break;
                case FireflowDisplayField.StaticPressure:
                case FireflowDisplayField.ResidualPressure:
                case FireflowDisplayField.CriticalPressure: sLabel = bUSUnit ? "psi" : "m"; break;
                case FireflowDisplayField.CriticalVelocity: sLabel = bUSUnit ? "ft/s" : "m/s"; break;
                // Any field not listed, including the default SafetyRating, falls through here and
                // gets an empty label.
                default: break;
            }

            return sLabel;
        }
    }
    public class HydrantLateralInfo
    {
        public Vertix ConnectedPoint { get; set; }
        public string PipeID { get; set; }
        public double LateralLength { get; set; }
    }
    public class GroupFFDemand
    {
        public int No { get; set; }
        public string AssetId { get; set; }
        public string AssetId2 { get; set; }
        public float Demand { get; set; }
        public string Pattern { get; set; }
        public float? MinPressure { get; set; }
        public float? AvailFF { get; set; }
        /// <summary>
        /// Public fields are serialized by Newtonsoft by default, so these result lists are written
        /// and read along with the properties.
        /// </summary>
        public List<Dictionary<string, float>> Result1;
        public List<Dictionary<string, float>> Result2;

        /// <summary>
        /// Overwrites sFile with the whole list as one compact JSON line. Any exception, such as a
        /// bad path or denied access, is swallowed and reported as false.
        /// </summary>
        public static bool SaveData(List<GroupFFDemand> pList, string sFile)
        {
            try
            {
                string sData = "";
                // A null list leaves sData empty, so the file is still created or truncated and
                // the method returns true.
                if (pList != null) sData = Newtonsoft.Json.JsonConvert.SerializeObject(pList, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sFile, sData);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns null both when the file does not exist and when reading or parsing throws, so
        /// callers cannot tell these cases apart and must check for null.
        /// </summary>
        public static List<GroupFFDemand> ReadData(string sFile)
        {
            if (!System.IO.File.Exists(sFile))
            {
                return null;
            }

            try
            {
                // The using block closes the file handle even when deserialization throws into the
                // catch below.
                using (var r = new System.IO.StreamReader(sFile))
                {
                    var json = r.ReadToEnd();
                    var items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GroupFFDemand>>(json);

                    return items;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
