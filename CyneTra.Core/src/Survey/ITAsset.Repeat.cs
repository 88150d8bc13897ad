/*
 * Holds asset records exchanged as JSON and a fixed list of manhole component codes. Each ITAsset
 * property is tied to a camelCase JSON key through Newtonsoft's JsonProperty.
 * ManholeComponentInfo.GetMACPComponents returns eight code and description pairs. It builds a new
 * list on every call, so a caller that edits the result does not change what later callers
 * receive.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// JSON keys come from the attributes, so renaming a C# property keeps the wire format.
    /// Renaming a key string breaks it.
    /// </summary>
    public class ITAsset
    {
        [JsonProperty("assetType")]
        public string AssetType { get; set; }

        [JsonProperty("assetTypeString")]
        public string AssetTypeString { get; set; }

        [JsonProperty("assetId")]
        public int AssetId { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        /// <summary>
        /// The dates are nullable, so a missing or null JSON value reads as null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty("lastModifiedDate")]
        public DateTime? LastModifiedDate { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("locationDetails")]
        public string LocationDetails { get; set; }

        /// <summary>
        /// A missing year reads as null, so callers can tell "unknown" apart from 0.
        /// </summary>
        [JsonProperty("yearConstructed")]
        public int? YearConstructed { get; set; }

        [JsonProperty("assetUse")]
        public string AssetUse { get; set; }

        [JsonProperty("assetName")]
        public string AssetName { get; set; }

        [JsonProperty("drainageArea")]
        public string DrainageArea { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("mergeGuid")]
        public string MergeGuid { get; set; }

        [JsonProperty("syncStatus")]
        public string SyncStatus { get; set; }

        [JsonProperty("syncStatusMessage")]
        public string SyncStatusMessage { get; set; }

        /// <summary>
        /// This is null when the JSON has no retry count. Callers must check for null before doing
        /// arithmetic with it.
        /// </summary>
        [JsonProperty("syncRetryCount")]
        public int? SyncRetryCount { get; set; }

        [JsonProperty("syncDate")]
        public DateTime? SyncDate { get; set; }

        /// <summary>
        /// The property has no initializer, so it stays null when the JSON has no "customFields"
        /// key.
        /// </summary>
        [JsonProperty("customFields")]
        public List<CustomField> CustomFields { get; set; }
    }

    public class ManholeComponentInfo
    {
        /// <summary>
        /// Code is the short key, such as "CMI", and Description is its display text.
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }

        public static List<ManholeComponentInfo> GetMACPComponents()
        {
            // The order here is the order callers get back. Adding or removing an entry changes
            // the count from eight.
            return new List<ManholeComponentInfo>
            {
                new ManholeComponentInfo {Code = "B", Description = "Bench"},
                new ManholeComponentInfo {Code = "C", Description = "Channel"},
                new ManholeComponentInfo {Code = "CME", Description = "Chimney Exterior"},
                new ManholeComponentInfo {Code = "CMI", Description = "Chimney Interior"},
                new ManholeComponentInfo {Code = "COE", Description = "Cone Exterior"},
                new ManholeComponentInfo {Code = "COI", Description = "Cone Interior"},
                new ManholeComponentInfo {Code = "WE", Description = "Wall Exterior"},
                new ManholeComponentInfo {Code = "WI", Description = "Wall Interior"}
            };
        }
    }
}
