/*
 * Plain data classes that Newtonsoft.Json fills from, and writes to, the JSON of a remote service.
 * Each property is bound to its JSON key by a JsonProperty attribute rather than by its C# name.
 * TokenResponse carries an access token, while ITProject, Asset and InspectionSummary are
 * id-and-name pairs. AssetDetails nests a PaginatedList of InspectionSummary, so one asset
 * response also carries one page of its inspections. ITInspection holds a full inspection record,
 * and none of the classes hold logic or check values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// ExpiresIn is a non-nullable int, so a missing expires_in key leaves it at 0 rather than
    /// null.
    /// </summary>
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    public class ITProject
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("projectName")]
        public string ProjectName { get; set; }
    }

    public class Asset
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }
        [JsonProperty("assetName")]
        public string AssetName { get; set; }
    }

    /// <summary>
    /// The counts and flags are copied from the JSON as sent and never recomputed here. For
    /// example, with TotalCount 45 and PageSize 20, TotalPages stays whatever the service reported.
    /// Items is null, not empty, when the items key is absent.
    /// </summary>
    public class PaginatedList<T>
    {
        [JsonProperty("items")]
        public List<T> Items { get; set; }
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }
        [JsonProperty("pageSize")]
        public int PageSize { get; set; }
        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }
        [JsonProperty("hasPreviousPage")]
        public bool HasPreviousPage { get; set; }
        [JsonProperty("hasNextPage")]
        public bool HasNextPage { get; set; }
    }

    public class InspectionSummary
    {
        [JsonProperty("inspectionId")]
        public string InspectionId { get; set; }
        [JsonProperty("inspectionName")]
        public string InspectionName { get; set; }
    }

    public class AssetDetails
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }
        [JsonProperty("assetName")]
        public string AssetName { get; set; }
        [JsonProperty("assetType")]
        public string AssetType { get; set; }
        /// <summary>
        /// Holds a single page of this asset's inspections together with its paging counts, which
        /// is not necessarily the full list.
        /// </summary>
        [JsonProperty("inspections")]
        public PaginatedList<InspectionSummary> Inspections { get; set; }
    }

    /// <summary>
    /// InspectionId and AssetId are ints here, while Asset and AssetDetails keep assetId as a
    /// string. A JSON value that is not an integer therefore makes deserialization of this class
    /// fail.
    /// </summary>
    public class ITInspection
    {
        [JsonProperty("inspectionId")]
        public int InspectionId { get; set; }
        [JsonProperty("assetId")]
        public int AssetId { get; set; }
        [JsonProperty("asset")]
        public string Asset { get; set; }
        [JsonProperty("inspection")]
        public string Inspection { get; set; }
        [JsonProperty("clientID")]
        public string ClientID { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// The nullable dates and numbers stay null when their key is missing or null, so callers
        /// must check HasValue before use. The non-nullable Completed, IsImperial and
        /// SyncRetryCount default to false or 0 instead.
        /// </summary>
        [JsonProperty("creationDate")]
        public System.DateTime? CreationDate { get; set; }
        [JsonProperty("lastModifiedDate")]
        public System.DateTime? LastModifiedDate { get; set; }
        [JsonProperty("inspectionDate")]
        public System.DateTime? InspectionDate { get; set; }
        [JsonProperty("startTime")]
        public System.DateTime? StartTime { get; set; }
        [JsonProperty("endTime")]
        public System.DateTime? EndTime { get; set; }
        [JsonProperty("cleanDate")]
        public System.DateTime? CleanDate { get; set; }
        [JsonProperty("operator")]
        public string Operator { get; set; }
        [JsonProperty("weather")]
        public string Weather { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("poNumber")]
        public string PoNumber { get; set; }
        [JsonProperty("woNumber")]
        public string WoNumber { get; set; }
        [JsonProperty("certificateNumber")]
        public string CertificateNumber { get; set; }
        [JsonProperty("reasonOfInspection")]
        public string ReasonOfInspection { get; set; }
        [JsonProperty("cleaned")]
        public string Cleaned { get; set; }
        [JsonProperty("customer")]
        public string Customer { get; set; }
        [JsonProperty("currentStatus")]
        public string CurrentStatus { get; set; }
        [JsonProperty("isImperial")]
        public bool IsImperial { get; set; }
        [JsonProperty("pressureValue")]
        public double? PressureValue { get; set; }
        [JsonProperty("tally1")]
        public double? Tally1 { get; set; }
        [JsonProperty("tally2")]
        public double? Tally2 { get; set; }
        [JsonProperty("tally3")]
        public double? Tally3 { get; set; }
        [JsonProperty("tally4")]
        public double? Tally4 { get; set; }
        [JsonProperty("tally5")]
        public double? Tally5 { get; set; }
        [JsonProperty("mergeGuid")]
        public string MergeGuid { get; set; }
        [JsonProperty("submitHyperlink")]
        public string SubmitHyperlink { get; set; }
        [JsonProperty("submitComment")]
        public string SubmitComment { get; set; }
        [JsonProperty("syncStatus")]
        public string SyncStatus { get; set; }
        [JsonProperty("syncStatusMessage")]
        public string SyncStatusMessage { get; set; }
        /// <summary>
        /// SyncRetryCount is only read and written as stored, since nothing in this class
        /// increments it.
        /// </summary>
        [JsonProperty("syncRetryCount")]
        public int SyncRetryCount { get; set; }
        [JsonProperty("syncDate")]
        public System.DateTime? SyncDate { get; set; }
        [JsonProperty("qcStatus")]
        public string QcStatus { get; set; }
    }
}
