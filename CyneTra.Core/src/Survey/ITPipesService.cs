/*
 * Pulls projects, assets, inspections and observations from a remote survey web service as JSON,
 * and turns inspections and their observations into the program's Inspection and ManholeInspection
 * records. Every instance shares one static HttpClient, created on first use from ServerUrl. The
 * calls are meant to run in order: GetToken, with its result stored in m_sToken, then
 * AuthorizeEndPoints to put the bearer header on the shared client, then the Get methods. The
 * three paged getters request pages of 50 until the server reports no further page. The convert
 * methods take those lists plus an asset dictionary keyed by asset id and attach observations to
 * inspections by InspectionId.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using CyneTra.Core.Utl;
using System.Linq;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Client for the survey service. Its network methods block on each request by reading
    /// Task.Result, and they report failure through return values and a ref error string instead of
    /// throwing.
    /// </summary>
    public class ITPipesService
    {
        /// <summary>
        /// Created on first access and then reused. BaseAddress is read from ServerUrl at that
        /// moment, so the relative paths used by the getters keep resolving against it even if
        /// ServerUrl changes later. GetToken instead builds an absolute URL from the current
        /// ServerUrl.
        /// </summary>
        private static HttpClient httpClient => m_pHttpClient ??= new HttpClient { BaseAddress = new Uri(ServerUrl) };
        private static HttpClient m_pHttpClient;

        /// <summary>
        /// Default value of ServerUrl.
        /// </summary>
        private const string BASE_URL = "https://dev-api.itpipes.com";

        /// <summary>The ITpipes server, set before the first request; a test points it at this machine.</summary>
        public static string ServerUrl { get; set; } = BASE_URL;

        /// <summary>
        /// The most recently created instance, whether it came from GetInstance or from a direct
        /// constructor call.
        /// </summary>
        private static ITPipesService m_pService;

        /// <summary>
        /// Returns the stored instance and creates one only when none exists yet.
        /// </summary>
        public static ITPipesService GetInstance()
        {
            if (m_pService == null)
                m_pService = new ITPipesService();
            return m_pService;
        }

        /// <summary>
        /// Each construction replaces the instance that GetInstance returns. Code holding an older
        /// instance and code calling GetInstance can therefore see different m_sToken values.
        /// </summary>
        public ITPipesService()
        {
            m_pService = this;
        }

        /// <summary>
        /// Bearer token read by AuthorizeEndPoints. GetToken does not write it, so the caller must
        /// copy GetToken's result here first; an empty value means not authorized.
        /// </summary>
        public string m_sToken = "";

        /// <summary>
        /// Exchanges an API key for an access token by posting {"APIKey": key} as JSON. Returns an
        /// empty string when the key is null or empty, the status is not a success, the body
        /// deserializes to null, or any exception is thrown.
        /// </summary>
        public string GetToken(String sAPIKey)
        {
            try
            {
                if (String.IsNullOrEmpty(sAPIKey))
                    return "";

                var url = ServerUrl + "/api/Token";
                // The anonymous type serializes to a single APIKey property.
                var formData = new { APIKey = sAPIKey };

                var json = JsonConvert.SerializeObject(formData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // The URL is absolute, so the client's BaseAddress is ignored here. The calling
                // thread blocks until the response arrives.
                var response = httpClient.PostAsync(url, content).Result;

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseContent);
                    if (tokenResponse == null)
                        return "";
                    // This can still be null if the body has no accessToken property.
                    return tokenResponse.accessToken;
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Replaces all default headers of the shared client with one bearer Authorization header
        /// built from m_sToken. Returns false and leaves the headers unchanged when the token is
        /// empty. Because the client is static, the change applies to every instance and every
        /// later request.
        /// </summary>
        public bool AuthorizeEndPoints()
        {
            if (httpClient == null)
                return false;
            if (String.IsNullOrEmpty(m_sToken))
                return false;
            // Clearing first drops any earlier token or other default header, so only the current
            // bearer header is sent.
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", m_sToken);
            return true;
        }

        /// <summary>
        /// Fetches the project list in one request, with no paging. Returns null with a message in
        /// sErrMsg on failure. When the body is null or has no projects object it also returns
        /// null, but sErrMsg keeps whatever the caller passed in.
        /// </summary>
        public List<ITProject> GetProjects(ref String sErrMsg)
        {
            try
            {
                var response = httpClient.GetAsync("/api/projects").Result;
                // A non-success status becomes an HttpRequestException, which the first catch
                // reports.
                response.EnsureSuccessStatusCode();

                var responseContent = response.Content.ReadAsStringAsync().Result;
                var projectResponse = JsonConvert.DeserializeObject<ProjectResponse>(responseContent);
                if (projectResponse == null || projectResponse.projects == null)
                    return null;
                // The projects sit under projects.items in the JSON, matching ProjectResponse and
                // ProjectItems.
                return projectResponse.projects.items;
            }
            catch (HttpRequestException ex)
            {
                sErrMsg = "Error fetching projects: " + ex.Message;
                return null;
            }
            catch (Exception ex)
            {
                // Reached on JSON errors and on transport failures read through .Result, which
                // arrive wrapped in AggregateException rather than as HttpRequestException.
                sErrMsg = "An unexpected error occurred while fetching projects: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Collects every asset of one type in a project by requesting pages of 50 until the server
        /// says no further page follows. Returns null with a message when nothing was collected or
        /// any request fails. A failure on a later page discards the pages already read.
        /// </summary>
        public List<ITAsset>? GetAssets(string projectId, string assetType, ref String sErrMsg)
        {
            // Cleared first, so a successful call leaves an empty message.
            sErrMsg = "";

            bool hasNext = true;
            List<ITAsset>? assets = new List<ITAsset>();
            int page = 1;
            // Pages start at 1. For example, 120 assets come back as pages 1, 2 and 3 holding 50,
            // 50 and 20 items, with hasNext false on the third.
            int pagesize = 50;

            try
            {
                while (hasNext)
                {
                    var response = httpClient.GetAsync($"/api/{projectId}/assets/{assetType}?PageNumber={page}&PageSize={pagesize}").Result;
                    response.EnsureSuccessStatusCode();

                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    var assetResponse = JsonConvert.DeserializeObject<AssetResponse>(responseContent);
                    // An empty or unreadable page ends the loop, even if the previous page said
                    // more would follow.
                    if (assetResponse == null || assetResponse.items == null || assetResponse.items.Count < 1)
                    {
                        hasNext = false;
                        break;
                    }

                    assets.AddRange(assetResponse.items);

                    // Taken from the page just read, so the loop stops after the page that reports
                    // hasNext false.
                    hasNext = assetResponse.hasNext;
                    page++;
                }
                // An empty result is reported as an error instead of being returned as an empty
                // list.
                if (assets == null || assets.Count < 1)
                {
                    sErrMsg = ("Assets for " + projectId + " are empty.");
                    return null;
                }
                return assets;
            }
            catch (HttpRequestException ex)
            {
                sErrMsg=("Error fetching assets for " + projectId + ": " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                sErrMsg=("An unexpected error occurred while fetching assets: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the same paging as GetAssets over the inspections endpoint: pages of 50 from page
        /// 1, stopping on hasNext false or an empty page. Returns null with a message when empty or
        /// on any failure.
        /// </summary>
        public List<ITInspection>? GetInspections(string projectId, string assetType, ref String sErrMsg)
        {
            sErrMsg = "";

            List<ITInspection>? inspections = new List<ITInspection>();
            bool hasNext = true;
            int page = 1;
            int pagesize = 50;

            try
            {
                while (hasNext)
                {
                    var response = httpClient.GetAsync($"/api/{projectId}/inspections/{assetType}?PageNumber={page}&PageSize={pagesize}").Result;
                    response.EnsureSuccessStatusCode();

                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    var inspectionResponse = JsonConvert.DeserializeObject<InspectionResponse>(responseContent);
                    if (inspectionResponse == null || inspectionResponse.items == null || inspectionResponse.items.Count<1)
                    {
                        hasNext = false;
                        break;
                    }

                    inspections.AddRange(inspectionResponse.items);

                    hasNext = inspectionResponse.hasNext;
                    page++;
                }
                if (inspections == null || inspections.Count < 1)
                {
                    sErrMsg = ("Inspections for " + projectId + " are empty.");
                    return null;
                }
                return inspections;
            }
            catch (HttpRequestException ex)
            {
                sErrMsg=("Error fetching inspections for " + projectId + ": " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                sErrMsg=("An unexpected error occurred while fetching inspections: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the same paging over the observations endpoint. Each observation carries the
        /// InspectionId that the convert methods use to attach it to an inspection.
        /// </summary>
        public List<ITObservation>? GetObservations(string projectId, string assetType, ref String sErrMsg)
        {
            sErrMsg = "";

            try
            {
                List<ITObservation>? observations = new List<ITObservation>();
                bool hasNext = true;
                int page = 1;
                int pagesize = 50;

                while (hasNext)
                {
                    var response = httpClient.GetAsync($"/api/{projectId}/observations/{assetType}?PageNumber={page}&PageSize={pagesize}").Result;
                    response.EnsureSuccessStatusCode();

                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    var observationResponse = JsonConvert.DeserializeObject<ObservationResponse>(responseContent);
                    if (observationResponse == null || observationResponse.items == null || observationResponse.items.Count < 1)
                    {
                        hasNext = false;
                        break;
                    }

                    // Read before the items are added. The order makes no difference, because the
                    // loop test runs only after page is advanced.
                    hasNext = observationResponse.hasNext;
                    observations.AddRange(observationResponse.items);
                    page++;
                }
                if (observations == null || observations.Count < 1)
                {
                    sErrMsg = ("Observations for " + projectId + " are empty.");
                    return null;
                }
                return observations;
            }
            catch (HttpRequestException ex)
            {
                sErrMsg=("Error fetching observations for " + projectId + ": " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                sErrMsg=("An unexpected error occurred while fetching observations: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one Inspection per distinct non-negative InspectionId in two passes. The first
        /// pass fills each record from the inspection and, when one is found, its asset; the second
        /// appends a Condition for each observation whose InspectionId matches a built record.
        /// Returns null when the inspection list is null or empty or the observation list is null.
        /// An empty observation list still yields the inspections, with no conditions added.
        /// </summary>
        public List<Inspection> ConvertInspectionData(List<ITInspection> pITInspections, List<ITObservation> pITObservations, Dictionary<int, ITAsset> pAssetDict)
        {
            if (pITInspections == null || pITInspections.Count < 1 || pITObservations == null)
                return null;

            // Keyed by InspectionId so the second pass can find a record directly. A repeated
            // InspectionId overwrites the earlier record.
            Dictionary<long, Inspection> dicInspections = new Dictionary<long, Inspection>();
            foreach (var pITInsp in pITInspections)
            {
                // Negative ids are skipped here and again in the observation pass.
                if (pITInsp.InspectionId < 0)
                    continue;
                Inspection Inspection = new Inspection();
                Inspection.InspectionID = pITInsp.InspectionId;
                Inspection.Pipe_Segment_Reference = pITInsp.AssetId.ToString();
                // Default direction, replaced below when an Inspection_Direction custom field is
                // present.
                Inspection.Direction = "Downstream";
                Inspection.Customer = pITInsp.ClientID;
                Inspection.Status = pITInsp.Status;
                // Nullable dates are copied only when present, so a missing one keeps the
                // Inspection's own default.
                if (pITInsp.InspectionDate != null)
                    Inspection.Date = (DateTime)pITInsp.InspectionDate;
                if (pITInsp.StartTime != null)
                    Inspection.Time = (DateTime)pITInsp.StartTime;
                if (pITInsp.CleanDate != null)
                    Inspection.Date_Cleaned = (DateTime)pITInsp.CleanDate;
                Inspection.Weather = pITInsp.Weather;
                Inspection.PO_Number = pITInsp.PoNumber;
                Inspection.WorkOrder = pITInsp.WoNumber;
                Inspection.Certificate_Number = pITInsp.CertificateNumber;
                Inspection.Pre_Cleaning = pITInsp.Cleaned;

                // Only the first media entry is used, and, unlike the manhole conversion, its
                // mediaExists flag is not checked.
                if (pITInsp.Media != null && pITInsp.Media.Count > 0)
                {
                    Inspection.VideoName = pITInsp.Media[0].fileURI;
                }

                if (pITInsp.CustomFields != null)
                {
                    // FirstOrDefault takes the first field with this name, so later fields with
                    // the same name are ignored.
                    var match = pITInsp.CustomFields.FirstOrDefault(p => p.FieldName == "Inspection_Direction");
                    if (match != null)
                        Inspection.Direction = match.FieldValue.DBObj2Str();
                    match = pITInsp.CustomFields.FirstOrDefault(p => p.FieldName == "Inspected_Length");
                    if (match != null)
                        Inspection.Length_Surveyed = match.FieldValue.DBObj2Dbl();
                }

                // The asset dictionary is keyed by AssetId. Without a match, only the service's
                // inspection fields fill the record.
                if (pAssetDict.ContainsKey(pITInsp.AssetId))
                {
                    var pAsset = pAssetDict[pITInsp.AssetId];

                    Inspection.City = pAsset.City;
                    Inspection.Street = pAsset.Street;
                    Inspection.Location_Code = pAsset.Location;
                    Inspection.Location_Details = pAsset.LocationDetails;
                    Inspection.Sewer_Use = pAsset.AssetUse;
                    Inspection.Drainage_Area = pAsset.DrainageArea;
                    Inspection.Owner = pAsset.Owner;
                    // The segment reference is decided in this order: the asset id from the
                    // inspection, then the asset's name, then the asset's ML_Name custom field
                    // when present. For AssetId 17 with AssetName "A-17" and no ML_Name, the
                    // result is "A-17".
                    Inspection.Pipe_Segment_Reference = pAsset.AssetName;
                    if (pAsset.CustomFields != null)
                    {
                        var match = pAsset.CustomFields.FirstOrDefault(p => p.FieldName == "ML_Name");
                        if (match != null)
                            Inspection.Pipe_Segment_Reference = match.FieldValue.DBObj2Str();
                        match = pAsset.CustomFields.FirstOrDefault(p => p.FieldName == "US_MH");
                        if (match != null)
                            Inspection.Upstream_MH = match.FieldValue.DBObj2Str();
                        match = pAsset.CustomFields.FirstOrDefault(p => p.FieldName == "DS_MH");
                        if (match != null)
                            Inspection.Downstream_MH = match.FieldValue.DBObj2Str();
                    }
                }

                dicInspections[pITInsp.InspectionId] = Inspection;
            }
            
            foreach (var pITObs in pITObservations)
            {
                // Observations for skipped or unknown inspections are dropped without any message.
                if (pITObs.InspectionId < 0 || !dicInspections.ContainsKey(pITObs.InspectionId))
                    continue;

                var insp = dicInspections[pITObs.InspectionId];
                // The list is created when first needed, so it is null here only until the
                // inspection's first matching observation arrives.
                if(insp.Conditions == null)
                    insp.Conditions = new List<Condition>();

                var newCondition = new Condition();
                newCondition.InspectionID = pITObs.InspectionId;
                newCondition.ConditionID = pITObs.ObservationId;
                newCondition.Distance = pITObs.Distance.DBObj2Dbl();
                newCondition.PACP_Code = pITObs.Code;
                newCondition.Value_1st_Dimension = pITObs.Value1stDimension.DBObj2Dbl();
                newCondition.Value_2nd_Dimension = pITObs.Value2ndDimension.DBObj2Dbl();
                newCondition.Value_Percent = pITObs.ValuePercentFloat.DBObj2Dbl();
                newCondition.Joint = pITObs.Joint;
                // Clock positions use the nullable helper here, whereas the manhole conversion
                // uses DBObj2Dbl.
                newCondition.Clock_At_From = pITObs.ClockFrom.DBObj2DblNullable();
                newCondition.Clock_To = pITObs.ClockTo.DBObj2DblNullable();
                newCondition.Continuous = pITObs.Continuous;
                newCondition.Remarks = pITObs.Remarks;
                // Conditions are appended in the order the observations arrive, not sorted by
                // distance.
                insp.Conditions.Add(newCondition);
            }

            // The result holds one entry per distinct non-negative InspectionId.
            return dicInspections.Values.ToList();
        }

        /// <summary>
        /// Manhole counterpart of ConvertInspectionData, with the same two passes, null cases and
        /// duplicate handling. It writes ManholeInspection and ManholeCondition and takes the
        /// manhole number from the MH_Name custom field. It reads no inspection custom fields and
        /// sets no direction.
        /// </summary>
        public List<ManholeInspection> ConvertMHInspectionData(List<ITInspection> pITInspections, List<ITObservation> pITObservations, Dictionary<int, ITAsset> pAssetDict)
        {
            if (pITInspections == null || pITInspections.Count < 1 || pITObservations == null)
                return null;

            Dictionary<long, ManholeInspection> dicInspections = new Dictionary<long, ManholeInspection>();
            foreach (var pITInsp in pITInspections)
            {
                if (pITInsp.InspectionId < 0)
                    continue;
                ManholeInspection Inspection = new ManholeInspection();
                Inspection.InspectionID = pITInsp.InspectionId;
                // The manhole number is decided in this order: the asset id, then the asset's
                // name, then its MH_Name custom field.
                Inspection.Manhole_Number = pITInsp.AssetId.ToString();
                Inspection.Customer = pITInsp.ClientID;
                Inspection.Inspection_Status = pITInsp.Status;
                if (pITInsp.InspectionDate != null)
                    Inspection.Inspection_Date = (DateTime)pITInsp.InspectionDate;
                if (pITInsp.StartTime != null)
                    Inspection.Inspection_Time = (DateTime)pITInsp.StartTime;
                if (pITInsp.CleanDate != null)
                    Inspection.Date_Cleaned = (DateTime)pITInsp.CleanDate;
                Inspection.Weather = pITInsp.Weather;
                Inspection.PO_Number = pITInsp.PoNumber;
                Inspection.WorkOrder = pITInsp.WoNumber;
                Inspection.Certificate_Number = pITInsp.CertificateNumber;
                Inspection.PreCleaning = pITInsp.Cleaned;

                if (pITInsp.Media != null && pITInsp.Media.Count > 0)
                {
                    // The first media entry's URI is used only when its mediaExists flag is set;
                    // otherwise VideoName is left unset.
                    if (pITInsp.Media[0].mediaExists)
                        Inspection.VideoName = pITInsp.Media[0].fileURI;
                }

                if (pAssetDict.ContainsKey(pITInsp.AssetId))
                {
                    var pAsset = pAssetDict[pITInsp.AssetId];

                    Inspection.City = pAsset.City;
                    Inspection.Street = pAsset.Street;
                    Inspection.Location_Code = pAsset.Location;
                    Inspection.Location_Details = pAsset.LocationDetails;
                    Inspection.MH_Use = pAsset.AssetUse;
                    Inspection.Drainage_Area = pAsset.DrainageArea;
                    Inspection.Owner = pAsset.Owner;
                    Inspection.Manhole_Number = pAsset.AssetName;
                    if (pAsset.CustomFields != null)
                    {
                        var match = pAsset.CustomFields.FirstOrDefault(p => p.FieldName == "MH_Name");
                        if (match != null)
                            Inspection.Manhole_Number = match.FieldValue.DBObj2Str();
                    }
                }

                dicInspections[pITInsp.InspectionId] = Inspection;
            }

            foreach (var pITObs in pITObservations)
            {
                if (pITObs.InspectionId < 0 || !dicInspections.ContainsKey(pITObs.InspectionId))
                    continue;

                var insp = dicInspections[pITObs.InspectionId];
                if (insp.Conditions == null)
                    insp.Conditions = new List<ManholeCondition>();

                var newCondition = new ManholeCondition();
                newCondition.InspectionID = pITObs.InspectionId;
                newCondition.ConditionID = pITObs.ObservationId;
                newCondition.Distance = pITObs.Distance.DBObj2Dbl();
                // The observation code is stored as the MACP code here and as the PACP code in the
                // pipe conversion.
                newCondition.MACP_Code = pITObs.Code;
                newCondition.Value_1st_Dimension = pITObs.Value1stDimension.DBObj2Dbl();
                newCondition.Value_2nd_Dimension = pITObs.Value2ndDimension.DBObj2Dbl();
                newCondition.Value_Percent = pITObs.ValuePercentFloat.DBObj2Dbl();
                newCondition.Joint = pITObs.Joint;
                newCondition.Clock_At_From = pITObs.ClockFrom.DBObj2Dbl();
                newCondition.Clock_To = pITObs.ClockTo.DBObj2Dbl();
                newCondition.Continuous = pITObs.Continuous;
                newCondition.Remarks = pITObs.Remarks;
                insp.Conditions.Add(newCondition);
            }

            return dicInspections.Values.ToList();
        }
    }

    /// <summary>
    /// Reply from the token endpoint; GetToken reads only accessToken. Json.NET matches these
    /// property names to JSON keys without regard to case.
    /// </summary>
    public class TokenResponse
    {
        public string accessToken { get; set; }
        public string tokenType { get; set; }
        public int expiresIn { get; set; }
    }

    /// <summary>
    /// Outer wrapper for the projects reply, whose JSON holds the list under projects.items.
    /// </summary>
    public class ProjectResponse
    {
        public ProjectItems projects { get; set; }
    }

    public class ProjectItems
    {
        public List<ITProject> items { get; set; }
    }

    /// <summary>
    /// ReadOnly(true) marks both properties as not editable in a property grid or other
    /// component-model UI. It does not affect deserialization.
    /// </summary>
    public class ITProject
    {
        [JsonProperty("projectId")]
        [ReadOnly(true)]
        public String ProjectId { get; set; }

        [JsonProperty("projectName")]
        [ReadOnly(true)]
        public String ProjectName { get; set; }
    }

    /// <summary>
    /// One page of inspections; hasNext tells GetInspections whether to request the next page.
    /// </summary>
    public class InspectionResponse
    {
        public List<ITInspection> items { get; set; }
        public bool hasNext { get; set; }
    }

    /// <summary>
    /// One inspection as returned by the service; JsonProperty binds each property to its
    /// camel-case key. Only part of these properties feed the convert methods, and the nullable
    /// types keep absent values as null so those methods can skip them.
    /// </summary>
    public class ITInspection
    {
        /// <summary>
        /// Key that links observations to this inspection. The convert methods skip negative
        /// values.
        /// </summary>
        [JsonProperty("inspectionId")]
        public int InspectionId { get; set; }
        /// <summary>
        /// Looked up in the asset dictionary passed to the convert methods.
        /// </summary>
        [JsonProperty("assetId")]
        public int AssetId { get; set; }
        [JsonProperty("asset")]
        public String? Asset { get; set; }
        [JsonProperty("inspection")]
        public String? Inspection { get; set; }
        [JsonProperty("clientID")]
        public String? ClientID { get; set; }
        [JsonProperty("status")]
        public String? Status { get; set; }
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }
        [JsonProperty("lastModifiedDate")]
        public DateTime? LastModifiedDate { get; set; }
        [JsonProperty("inspectionDate")]
        public DateTime? InspectionDate { get; set; }
        [JsonProperty("startTime")]
        public DateTime? StartTime { get; set; }
        [JsonProperty("endTime")]
        public DateTime? EndTime { get; set; }
        [JsonProperty("cleanDate")]
        public DateTime? CleanDate { get; set; }
        [JsonProperty("operator")]
        public String? Operator { get; set; }
        [JsonProperty("weather")]
        public String? Weather { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("poNumber")]
        public String? PoNumber { get; set; }
        [JsonProperty("woNumber")]
        public String? WoNumber { get; set; }
        [JsonProperty("certificateNumber")]
        public String? CertificateNumber { get; set; }
        [JsonProperty("reasonOfInspection")]
        public String? ReasonOfInspection { get; set; }
        [JsonProperty("cleaned")]
        public String? Cleaned { get; set; }
        [JsonProperty("customer")]
        public String? Customer { get; set; }
        [JsonProperty("currentStatus")]
        public String? CurrentStatus { get; set; }
        [JsonProperty("isImperial")]
        public bool IsImperial { get; set; }
        [JsonProperty("pressureValue")]
        public Double? PressureValue { get; set; }
        [JsonProperty("tally1")]
        public Double? Tally1 { get; set; }
        [JsonProperty("tally2")]
        public Double? Tally2 { get; set; }
        [JsonProperty("tally3")]
        public Double? Tally3 { get; set; }
        [JsonProperty("tally4")]
        public Double? Tally4 { get; set; }
        [JsonProperty("tally5")]
        public Double? Tally5 { get; set; }
        [JsonProperty("mergeGuid")]
        public String? MergeGuid { get; set; }
        [JsonProperty("submitHyperlink")]
        public String? SubmitHyperlink { get; set; }
        [JsonProperty("submitComment")]
        public String? SubmitComment { get; set; }
        [JsonProperty("syncStatus")]
        public String? SyncStatus { get; set; }
        [JsonProperty("syncStatusMessage")]
        public String? SyncStatusMessage { get; set; }
        [JsonProperty("syncRetryCount")]
        public int SyncRetryCount { get; set; }
        [JsonProperty("syncDate")]
        public DateTime? SyncDate { get; set; }
        [JsonProperty("qcStatus")]
        public String? QcStatus { get; set; }
        /// <summary>
        /// Free-form name and value pairs. The pipe conversion reads Inspection_Direction and
        /// Inspected_Length from here.
        /// </summary>
        [JsonProperty("customFields")]
        public List<CustomField> CustomFields { get; set; }
        /// <summary>
        /// The convert methods read only the first entry.
        /// </summary>
        [JsonProperty("media")]
        public List<MediaItem> Media { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so binding relies on the property names matching the JSON
    /// keys, case-insensitively.
    /// </summary>
    public class MediaItem
    {
        public bool mediaExists { get; set; }
        public string fileURI { get; set; }
    }

    /// <summary>
    /// One page of observations; hasNext drives the paging in GetObservations.
    /// </summary>
    public class ObservationResponse
    {
        public List<ITObservation> items { get; set; }
        public bool hasNext { get; set; }
    }

    /// <summary>
    /// One observation; InspectionId links it to its inspection. The dimension, percent and clock
    /// values are nullable numbers that the convert methods pass through the DBObj2Dbl helpers.
    /// </summary>
    public class ITObservation
    {
        [JsonProperty("observationId")]
        public int ObservationId { get; set; }
        [JsonProperty("syS_Observation")]
        public String? SyS_Observation { get; set; }
        [JsonProperty("inspectionId")]
        public int InspectionId { get; set; }
        [JsonProperty("distance")]
        public Double? Distance { get; set; }
        [JsonProperty("vcrTime")]
        public String? VcrTime { get; set; }
        [JsonProperty("digitalTime")]
        public String? DigitalTime { get; set; }
        [JsonProperty("code")]
        public String? Code { get; set; }
        [JsonProperty("observationText")]
        public String? ObservationText { get; set; }
        /// <summary>
        /// The convert methods read this integer value, not the Dec variant below.
        /// </summary>
        [JsonProperty("value1stDimension")]
        public int? Value1stDimension { get; set; }
        [JsonProperty("value1stDimensionDec")]
        public Double? Value1stDimensionDec { get; set; }
        [JsonProperty("value2ndDimension")]
        public int? Value2ndDimension { get; set; }
        [JsonProperty("value2ndDimensionDec")]
        public Double? Value2ndDimensionDec { get; set; }
        /// <summary>
        /// The percent value is read from this float field; the convert methods do not use
        /// ValuePercentInteger.
        /// </summary>
        [JsonProperty("valuePercentFloat")]
        public Single? ValuePercentFloat { get; set; }
        [JsonProperty("valuePercentinteger")]
        public int? ValuePercentInteger { get; set; }
        [JsonProperty("joint")]
        public bool Joint { get; set; }
        [JsonProperty("clockFrom")]
        public int? ClockFrom { get; set; }
        [JsonProperty("clockTo")]
        public int? ClockTo { get; set; }
        [JsonProperty("grade")]
        public int? Grade { get; set; }
        [JsonProperty("remarks")]
        public String? Remarks { get; set; }
        /// <summary>
        /// Continuous is a string here and is copied into the condition unchanged.
        /// </summary>
        [JsonProperty("continuous")]
        public String? Continuous { get; set; }
        [JsonProperty("status")]
        public String? Status { get; set; }
        [JsonProperty("inspectionName")]
        public String? InspectionName { get; set; }
        [JsonProperty("isReverse")]
        public bool IsReverse { get; set; }
        [JsonProperty("gallons")]
        public Double? Gallons { get; set; }
        [JsonProperty("tally1")]
        public Double? Tally1 { get; set; }
        [JsonProperty("tally2")]
        public Double? Tally2 { get; set; }
        [JsonProperty("tally3")]
        public Double? Tally3 { get; set; }
        [JsonProperty("tally4")]
        public Double? Tally4 { get; set; }
        [JsonProperty("tally5")]
        public Double? Tally5 { get; set; }
        [JsonProperty("mergeGuid")]
        public String? MergeGuid { get; set; }
        [JsonProperty("obS_Type")]
        public String? ObS_Type { get; set; }
        [JsonProperty("obsProperties")]
        public String? ObsProperties { get; set; }
        [JsonProperty("mediaCount")]
        public int MediaCount { get; set; }
        [JsonProperty("isObservation")]
        public bool IsObservation { get; set; }
        [JsonProperty("obsFinished")]
        public bool ObsFinished { get; set; }
    }

    /// <summary>
    /// Name and value pair attached to inspections and assets. FieldValue is untyped because its
    /// JSON type varies. Json.NET fills an object property with a primitive or a JToken depending
    /// on the JSON, and the convert methods turn it into a string or number with the DBObj2Str and
    /// DBObj2Dbl helpers.
    /// </summary>
    public class CustomField
    {
        [JsonProperty("fieldName")]
        public string FieldName { get; set; }
        [JsonProperty("fieldType")]
        public string FieldType { get; set; }
        [JsonProperty("fieldValue")]
        public object FieldValue { get; set; }
    }
}
