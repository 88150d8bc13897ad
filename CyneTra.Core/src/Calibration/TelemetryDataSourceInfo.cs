/*
 * Describes where telemetry comes from and what it measures. A TelemetryDataSourceInfo names a
 * parameter, a source URL and how to read that URL, and it carries per-sensor TelemetryInfo
 * entries that GetTelemetryDictionary indexes by asset ID. GetTelemetryDataSourceSeeds builds the
 * default parameter rows for water or SWMM models. TMDataPoint holds one reading and can split a
 * combined date-time string into a day number and a time of day. TMStatData holds statistics
 * comparing telemetry with digital-twin values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json;

using System.ComponentModel;
using CyneTra.Core.Water;

namespace CyneTra.Core.Calibration
{
    /// <summary>
    /// How URL is read: a file, a table or a layer. CSV stands first so Mono prints File.
    /// </summary>
    public enum TelemetryDatasourceType
    {
        /// <summary>
        /// Each alias shares the number of its main member: CSV and CSVFile equal File (0),
        /// WaterTable equals Table (1), and FeatureLayer and WaterLayer equal Layer (2). Parsing
        /// any alias name therefore yields the same value.
        /// </summary>
        CSV = File,
        File = 0, Table, Layer,
        CSVFile = File,
        FeatureLayer = Layer,
        WaterLayer = Layer,
        WaterTable = Table
    } 

    public enum TelemetryDataTarget
    {
        All,
        Calibration,
        Live,
        RTK,
        /// <summary>
        /// These explicit numbers continue the implicit 0 to 3 of All, Calibration, Live and RTK,
        /// so the sequence has no gap.
        /// </summary>
        Digital_Twin = 4,
        HGL = 5,
        Modeling = 6,
        Water = 7
    }

    public enum TelemetryDataType
    {
        Demand,
        Head,
        Pressure,
        Level,
        Quality,
        Flow,
        Velocity,
        Status,
        Speed,
        Setting
    }

    public class TelemetryDataSourceInfo
    {
        public string Parameter { get; set; }

        /// <summary>
        /// Backing field for Description. When it is null or empty, the getter falls back to
        /// Parameter, so the water seeds, which set no Description, display their Parameter text.
        /// </summary>
        string destription;
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(destription)) return Parameter;
                else return destription;
            }
            set
            {
                destription = value;
            }
        }
        [ReadOnly(true)]
        public TelemetryDatasourceType DataType { get; set; } = TelemetryDatasourceType.File;

        [DisplayName("SCADA Datasource")]
        public string URL { get; set; }

        [Browsable(false)]
        public string AssetIDField { get; set; }
        [Browsable(false)]
        public string DateTimeField { get; set; }
        [Browsable(false)]
        public string ValueField { get; set; }
        [Browsable(false)]
        public string Query { get; set; }

        

        [Browsable(false)]
        public TelemetrySettings Settings { get; set; }

        /// <summary>
        /// The ten water seeds follow TelemetryDataType order, with Speed and Setting labelled
        /// "Pump Speed" and "Valve Settings". The eleven SWMM seeds follow SWMMTelemetryDataType
        /// order and carry their own descriptions. Every seed starts with an empty URL.
        /// </summary>
        public static List<TelemetryDataSourceInfo> GetTelemetryDataSourceSeeds(bool bIsWater)
        {
            var result = new List<TelemetryDataSourceInfo>();
            if (bIsWater)
            {
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Demand", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Head", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Pressure", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Level", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Quality", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Flow", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Velocity", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Status", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Pump Speed", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Valve Settings", URL = "" });
            }
            else
            {
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Runoff", Description = "Subcatchment Runoff", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Depth", Description = "Node Water Depth", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Flow", Description = "Link Flow Rate", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "LateralInflow", Description = "Node Lateral Inflow", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Flooding", Description = "Node Flooding", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "GroundWaterFlow", Description = "Groundwater Flow", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "GroundWaterElv", Description = "Groundwater Elevation", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "SnowDepth", Description = "Snow Pack Depth", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "LinkWaterDepth", Description = "Link Flow Depth", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "Velocity", Description = "Link Flow Velocity", URL = "" });
                result.Add(new TelemetryDataSourceInfo() { Parameter = "TotalInflow", Description = "Node Total Inflow", URL = "" });
                
            }
            
            return result;
        }

        /// <summary>
        /// Returns an empty dictionary when Settings or its list is null. Infos without an AssetID
        /// are skipped, and a later duplicate AssetID replaces an earlier one.
        /// </summary>
        public Dictionary<string, TelemetryInfo> GetTelemetryDictionary()
        {
            var result = new Dictionary<string, TelemetryInfo>();
            if (this.Settings != null && this.Settings.TelemetryInfos != null)
            {
                foreach (var pInfo in this.Settings.TelemetryInfos)
                {
                    if (string.IsNullOrEmpty(pInfo.AssetID)==false)
                    {
                        result[pInfo.AssetID] = pInfo;
                    }
                }
            }


            return result;
        }
    }
    public class TelemetrySettings
    {
        
        public List<TelemetryInfo> TelemetryInfos { get; set; } = new List<TelemetryInfo>();
    }

    public class TelemetryInfo
    {
        [DisplayName("Asset ID (Location)")]
       public string AssetID { get; set; }
        [DisplayName("Sensor Display Name")]
        public string Name { get; set; }
    }

    public enum SWMMTelemetryDataType
    {
        Runoff,
        Depth,
        Flow,
        LateralInflow,
        Flooding,
        GroundWaterFlow,
        GroundWaterElv,
        SnowDepth,
        LinkWaterDepth,
        Velocity,
        TotalInflow
    }

    /// <summary>
    /// One telemetry reading. Status and EpochDate are excluded from JSON and hidden from property
    /// grids, so they are never saved with the point.
    /// </summary>
    public class TMDataPoint
    {
        public string AssetID { get; set; }
        public string Time { get; set; }
        public double Value { get; set; }
        public string Sensor { get; set; }

        [JsonIgnore()]
        [Browsable(false)]
        public string Status { get; set; }

        /// <summary>
        /// Returns a copy. When Time is empty or contains no space, it is kept as is and EpochDate
        /// stays 0. Otherwise the whole string is parsed, EpochDate takes the day count from
        /// StringHandling.ToDays, and Time keeps only the time of day as H:mm:ss with unpadded
        /// hours; for example, a reading parsed as 07:04:09 becomes "7:04:09".
        /// </summary>
        public TMDataPoint GetSeperatedDateTimePoint()
        {
            var newPoint = new TMDataPoint();
            newPoint.AssetID = this.AssetID;
            newPoint.Sensor = this.Sensor;
            newPoint.Time = this.Time;
            newPoint.Value = this.Value;
            newPoint.Status = this.Status;
            newPoint.EpochDate = 0;
            

            if (string.IsNullOrEmpty(Time) || Time.IndexOf(" ") < 0)
            {
                return newPoint;
            }
            else
            {
                var datetime = CyneTra.Core.Utl.StringHandling.ToDateTime(this.Time);
                newPoint.EpochDate = CyneTra.Core.Utl.StringHandling.ToDays(datetime);
                
                var ts = datetime.TimeOfDay;
                // TimeOfDay is always under 24 hours, so TotalHours cast to long gives 0 to 23.
                string sTime = $"{(long)ts.TotalHours}:{ts.Minutes:D2}:{ts.Seconds:D2}";
                newPoint.Time = sTime;
                return newPoint;
            }
           
        }

        [JsonIgnore()]
        [Browsable(false)]
        public int EpochDate { get; set; } = 0;
    }

    /// <summary>
    /// Summarises how one asset's telemetry compares with digital-twin values: the point counts,
    /// both means, the error measures, the difference range and the Nash–Sutcliffe coefficient.
    /// </summary>
    public class TMStatData
    {
        public string AssetID { get; set; }
        public long DataPoints { get; set; }
        public long MatchedDataPoints { get; set; }
        public double TelemetryMean { get; set; }
        public double DigitalTwinMean { get; set; }


        public double MeanError { get; set; }
        public double RMSError { get; set; }
        public double MinDifference { get; set; }
        public double MaxDifference { get; set; }
        [DisplayName("Nash–Sutcliffe Coeff.")]
        public double Nash { get; set; }

    }
}
