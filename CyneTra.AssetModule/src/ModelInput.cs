/*
 * Declares three plain property bags with no behavior or validation, each holding one record's
 * values, with numbers as float and timestamps as DateTime.
 */
using System;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Holds a name, a timestamp and one float; nothing here normalizes that float, so whatever
    /// sets ConsumptionDiffNormalized must do it.
    /// </summary>
    public class ADModelInput
    {
        public string name { get; set; }
        public DateTime time { get; set; }
        public float ConsumptionDiffNormalized { get; set; }
    }

    public class DFModelInput
    {
        public float instant { get; set; }
        public string AssetID { get; set; }
        /// <summary>
        /// Kept as a string, so nothing here parses or checks it as a date.
        /// </summary>
        public string dteday { get; set; }
        public float season { get; set; }
        public float yr { get; set; }
        public float mnth { get; set; }
        public float hr { get; set; }
        public float holiday { get; set; }
        public float weekday { get; set; }
        public float workingday { get; set; }
        public float weathersit { get; set; }
        public float temp { get; set; }
        public float atemp { get; set; }
        public float hum { get; set; }
        public float windspeed { get; set; }
        public string landuse { get; set; }
        public float population { get; set; }
        public float custom1 { get; set; }
        public string custom2 { get; set; }
        public float Label { get; set; }
    }

    /// <summary>
    /// Holds one timestamped float; nothing here orders or deduplicates records by Datetime.
    /// </summary>
    public class TSModelInput
    {
        public DateTime Datetime { get; set; }
        public float TSValue { get; set; }
    }
}
