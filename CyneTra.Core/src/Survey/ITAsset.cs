/*
 * Describes the JSON shapes of a paged asset listing. AssetResponse holds one page of ITAsset
 * records and a flag saying whether more pages follow. Each ITAsset property is bound to a
 * camelCase JSON key through Newtonsoft's JsonProperty, so the C# names can differ from the wire
 * names. Nullable types let keys that are missing or null deserialize to null instead of failing.
 */
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    public class AssetResponse
    {
        /// <summary>
        /// These property names are written exactly as the JSON keys, so no JsonProperty attribute
        /// is needed to bind them.
        /// </summary>
        public List<ITAsset>? items { get; set; }
        /// <summary>
        /// When true, another page exists and the caller must request it to get the full set.
        /// </summary>
        public bool hasNext { get; set; }
    }

    public class ITAsset
    {
        [JsonProperty("assetType")]
        public string? AssetType { get; set; }

        [JsonProperty("assetTypeString")]
        public string? AssetTypeString { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "assetId" key leaves the default of 0.
        /// </summary>
        [JsonProperty("assetId")]
        public int AssetId { get; set; }

        [JsonProperty("asset")]
        public string? Asset { get; set; }

        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty("lastModifiedDate")]
        public DateTime? LastModifiedDate { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        [JsonProperty("street")]
        public string? Street { get; set; }

        [JsonProperty("location")]
        public string? Location { get; set; }

        [JsonProperty("locationDetails")]
        public string? LocationDetails { get; set; }

        [JsonProperty("yearConstructed")]
        public int? YearConstructed { get; set; }

        [JsonProperty("assetUse")]
        public string? AssetUse { get; set; }

        [JsonProperty("assetName")]
        public string? AssetName { get; set; }

        [JsonProperty("drainageArea")]
        public string? DrainageArea { get; set; }

        [JsonProperty("owner")]
        public string? Owner { get; set; }

        [JsonProperty("mergeGuid")]
        public string? MergeGuid { get; set; }

        [JsonProperty("syncStatus")]
        public string? SyncStatus { get; set; }

        [JsonProperty("syncStatusMessage")]
        public string? SyncStatusMessage { get; set; }

        [JsonProperty("syncRetryCount")]
        public int? SyncRetryCount { get; set; }

        [JsonProperty("syncDate")]
        public DateTime? SyncDate { get; set; }

        /// <summary>
        /// Stays null, not empty, when the JSON has no "customFields" key.
        /// </summary>
        [JsonProperty("customFields")]
        public List<CustomField>? CustomFields { get; set; }
    }
}
