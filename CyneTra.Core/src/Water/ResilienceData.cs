/*
 * Records resilience metrics for one valve and its associated pipe, shown read-only in a property
 * grid and stored as a JSON list. SaveData writes a whole list to a file and ReadData loads it
 * back. Both catch every exception and report failure as false or null instead of throwing.
 */
using CyneTra.Editor.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CyneTra.Core.Water
{
    public class ResilienceData
    {
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Valve ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Pipe ID")]
        public string AssociatedID { get; set; }

        /// <summary>
        /// Nullable, like the count properties below, so an unset value stays null instead of
        /// defaulting to false or 0.
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Disrupted Service")]
        public virtual bool? ServiceDisrupted { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Hydraulic Resilience Index")]
        public virtual double? Resilience { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Low Pressure Nodes")]
        public virtual int? LowPressureNode { get; set; }

        /// <summary>
        /// Has no ReadOnly attribute, unlike most of its neighbours, so the property grid allows
        /// editing; the same applies to LowPresDmd, PerHighVelPipe, PerHighLossPipe and Idle.
        /// </summary>
        [Category("Resilience Metrics")]
        [DisplayName("Low Pressure Nodes (% of Network)")]
        public double PerLowPresNode { get; set; }

        [Category("Resilience Metrics")]
        [DisplayName("Low Pressure Demands")]
        public double LowPresDmd { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Velocity Pipes")]
        public virtual int? HighVelocityPipe { get; set; }

        [Category("Resilience Metrics")]
        [DisplayName("High Velocity Pipes (% of Network)")]
        public virtual double PerHighVelPipe { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Headloss Pipes")]
        public virtual int? HighHeadlossPipe { get; set; }

        [Category("Resilience Metrics")]
        [DisplayName("High Headloss Pipes (% of Network)")]
        public virtual double PerHighLossPipe { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Water Service Availability")]
        public virtual double ServAvail { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Disconnected Demands")]
        public double ImpactedDmd { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Disconnected Junctions")]
        public virtual int ImpactedJunctions { get; set; }

        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Disconnected Population")]
        public virtual int ImpactedPopulation { get; set; }

        [Category("Resilience Metrics")]
        [DisplayName(" Idle Facilities")]
        public virtual IdleFacility Idle { get; set; }

        /// <summary>
        /// A null list writes an empty file rather than JSON text. The file is overwritten, and any
        /// write or serialization exception returns false without rethrowing.
        /// </summary>
        public static bool SaveData(List<ResilienceData> pList, string sFile)
        {
            try
            {
                string json = "";
                if (pList != null)
                    json = JsonConvert.SerializeObject(pList, Formatting.None);
                System.IO.File.WriteAllText(sFile, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a missing file and for any read or parse failure, so the caller cannot
        /// tell which one happened.
        /// </summary>
        public static List<ResilienceData> ReadData(string sFile)
        {
            if (!System.IO.File.Exists(sFile))
                return null;
            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();

                    return JsonConvert.DeserializeObject<List<ResilienceData>>(json);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
