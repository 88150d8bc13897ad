/*
 * Defines the JSON shapes of a remote inspection API and an HTTP client that calls it. The client
 * gets a bearer token by posting its API key and stores it in _accessToken and in the HttpClient's
 * default Authorization header. Each Get method authenticates only when no token is held. A 401
 * reply clears _accessToken so that the next call fetches a new token, but the current call still
 * fails. Every Get method reports progress and errors through ServiceModule.ShowMsg and returns
 * null on failure instead of throwing, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyneTra.Core.Common;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
	/// <summary>
	/// Reply body of the token endpoint; Authenticate uses only AccessToken.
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
	/// Page envelope returned by GetAssets and nested in AssetDetails; every field is taken as sent
	/// and none is computed here. To read every page, a caller asks GetAssets for PageNumber + 1
	/// while HasNextPage is true, e.g. TotalCount 250 with PageSize 100 means pages 1 to 3.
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

	/// <summary>
	/// One entry of the inspection list inside AssetDetails; its InspectionId is a string, the form
	/// GetInspectionDetails takes in its URL.
	/// </summary>
	public class InspectionSummary
	{
		[JsonProperty("inspectionId")]
		public string InspectionId { get; set; }

		[JsonProperty("inspectionName")]
		public string InspectionName { get; set; }
	}

	/// <summary>
	/// Result of GetAssetDetails; Inspections comes wrapped in a page envelope with its own paging
	/// fields.
	/// </summary>
	public class AssetDetails
	{
		[JsonProperty("assetId")]
		public string AssetId { get; set; }

		[JsonProperty("assetName")]
		public string AssetName { get; set; }

		[JsonProperty("assetType")]
		public string AssetType { get; set; }

		[JsonProperty("inspections")]
		public PaginatedList<InspectionSummary> Inspections { get; set; }
	}

	/// <summary>
	/// Result of GetInspectionDetails. Nullable dates and numbers become null when the JSON value
	/// is null or absent. Non-nullable bool and int members such as Completed or SyncRetryCount
	/// fall back to false or 0, so a missing value cannot be told apart from a real false or 0.
	/// </summary>
	public class ITInspection
	{
		/// <summary>
		/// Held as an int here, whereas InspectionSummary carries its inspection id as a string.
		/// </summary>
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

		[JsonProperty("syncRetryCount")]
		public int SyncRetryCount { get; set; }

		[JsonProperty("syncDate")]
		public DateTime? SyncDate { get; set; }

		[JsonProperty("qcStatus")]
		public string QcStatus { get; set; }
	}

	/// <summary>
	/// Empty type: a JSON object under this key still deserializes, but into an instance that holds
	/// no data, because Newtonsoft ignores members it cannot map by default.
	/// </summary>
	public class ManholeConnectionManholeConnectionModel
	{
	}

	/// <summary>
	/// Empty like ManholeConnectionManholeConnectionModel, so any object under this key is read
	/// into an instance with no data.
	/// </summary>
	public class TCodeTCode
	{
	}

	/// <summary>
	/// Shape of a single observation record, linked to its inspection by InspectionId.
	/// </summary>
	public class ITObservation
	{
		[JsonProperty("observationId")]
		public int ObservationId { get; set; }

		/// <summary>
		/// The attribute strings carry the wire names with their mixed casing, as here and in
		/// obS_Type; when reading, Newtonsoft also falls back to a case-insensitive name match.
		/// </summary>
		[JsonProperty("syS_Observation")]
		public string SyS_Observation { get; set; }

		[JsonProperty("inspectionId")]
		public int InspectionId { get; set; }

		[JsonProperty("inspection")]
		public string Inspection { get; set; }

		[JsonProperty("distance")]
		public double? Distance { get; set; }

		[JsonProperty("vcrTime")]
		public string VcrTime { get; set; }

		[JsonProperty("digitalTime")]
		public string DigitalTime { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("observationText")]
		public string ObservationText { get; set; }

		/// <summary>
		/// Each dimension comes as a nullable integer member and a nullable decimal member, so
		/// either one may be null on its own.
		/// </summary>
		[JsonProperty("value1stDimension")]
		public int? Value1stDimension { get; set; }

		[JsonProperty("value1stDimensionDec")]
		public double? Value1stDimensionDec { get; set; }

		[JsonProperty("value2ndDimension")]
		public int? Value2ndDimension { get; set; }

		[JsonProperty("value2ndDimensionDec")]
		public double? Value2ndDimensionDec { get; set; }

		[JsonProperty("valuePercentFloat")]
		public float? ValuePercentFloat { get; set; }

		/// <summary>
		/// The wire name ends in lower-case "integer" while the property name does not; only the
		/// attribute ties the two together.
		/// </summary>
		[JsonProperty("valuePercentinteger")]
		public int? ValuePercentInteger { get; set; }

		[JsonProperty("joint")]
		public bool? Joint { get; set; }

		[JsonProperty("clockFrom")]
		public int? ClockFrom { get; set; }

		[JsonProperty("clockTo")]
		public int? ClockTo { get; set; }

		[JsonProperty("grade")]
		public int? Grade { get; set; }

		[JsonProperty("remarks")]
		public string Remarks { get; set; }

		[JsonProperty("continuous")]
		public string Continuous { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("inspectionName")]
		public string InspectionName { get; set; }

		[JsonProperty("isReverse")]
		public bool IsReverse { get; set; }

		[JsonProperty("gallons")]
		public double? Gallons { get; set; }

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

		[JsonProperty("obS_Type")]
		public string ObS_Type { get; set; }

		[JsonProperty("obsProperties")]
		public string ObsProperties { get; set; }

		[JsonProperty("manholeConnectionManholeConnectionModel")]
		public ManholeConnectionManholeConnectionModel ManholeConnectionManholeConnectionModel { get; set; }

		[JsonProperty("mediaCount")]
		public int MediaCount { get; set; }

		[JsonProperty("tCodeTCode")]
		public TCodeTCode TCodeTCode { get; set; }

		[JsonProperty("isObservation")]
		public bool IsObservation { get; set; }

		[JsonProperty("obsFinished")]
		public bool ObsFinished { get; set; }
	}

	/// <summary>
	/// Async client built on one HttpClient per instance; the token and headers it sets live on
	/// that HttpClient, so all calls on one instance share authentication state.
	/// </summary>
	public class ITPipesClient
	{
		/// <summary>
		/// Every request path below starts with a slash, so it resolves against this host's root.
		/// </summary>
		private readonly string _baseApiUrl = "https://dev-api.itpipes.com";

		private readonly HttpClient _httpClient;
		private readonly string _apiKey;
		/// <summary>
		/// Null or empty means no token is held, and the next Get method then calls Authenticate
		/// first; Authenticate sets it and a 401 reply clears it.
		/// </summary>
		private string _accessToken;

		/// <summary>
		/// Only stores the key and configures the HttpClient; no request is sent until a Get method
		/// runs.
		/// </summary>
		public ITPipesClient(string apiKey)
		{
			_apiKey = apiKey;
			_httpClient = new HttpClient();
			_httpClient.BaseAddress = new Uri(_baseApiUrl);
			// Accept is cleared and set to JSON once; since it lives on DefaultRequestHeaders,
			// every request carries it, including the token post.
			_httpClient.DefaultRequestHeaders.Accept.Clear();
			_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		}

		/// <summary>
		/// Returns true after storing a token and false on any exception, so it never throws. Its
		/// outcome goes to the console, while the Get methods use ShowMsg.
		/// </summary>
		private async Task<bool> Authenticate()
		{
			ServiceModule.ShowMsg("Attempting to obtain access token...", MessageCategory.Critical);
			try
			{
				// The anonymous object's member names become the JSON keys, giving
				// {"grant_type":"client_credentials","api_Key":...}, so they must stay as written.
				var authPayload = new
				{
					grant_type = "client_credentials",
					api_Key = _apiKey
				};

				var jsonContent = JsonConvert.SerializeObject(authPayload);
				var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

				var response = await _httpClient.PostAsync("/api/Token", content);
				// A non-2xx reply throws HttpRequestException here, which lands in the first catch
				// and returns false.
				response.EnsureSuccessStatusCode();

				var responseJson = await response.Content.ReadAsStringAsync();
				// A body that fails to parse, or parses to null, raises an exception here or on
				// the next read; the general handler catches it and returns false.
				var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseJson);

				// The token is cached until a request is rejected as unauthorized and ExpiresIn is
				// never read; until then, callers skip Authenticate.
				_accessToken = tokenResponse.AccessToken;
				// Setting the header on DefaultRequestHeaders attaches the token to every later
				// request from this HttpClient and replaces any earlier token.
				_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

				Console.WriteLine("Successfully obtained access token.");
				return true;
			}
			catch (HttpRequestException e)
			{
				// On .NET Framework the exception carries no status code; its message names it.
				Console.WriteLine($"Authentication failed: {e.Message}");
				return false;
			}
			catch (Exception e)
			{
				Console.WriteLine($"An unexpected error occurred during authentication: {e.Message}");
				return false;
			}
		}

		/// <summary>
		/// Returns the project list, or null when authentication, the request or parsing fails; a
		/// null result does not say which step failed.
		/// </summary>
		public async Task<List<ITProject>> GetProjects()
		{
			ServiceModule.ShowMsg("Fetching projects...", MessageCategory.Critical);

			// Only an empty token triggers authentication; a held token is sent as is, even if the
			// server no longer accepts it.
			if (string.IsNullOrEmpty(_accessToken))
			{
				if (!await Authenticate())
				{
					return null;
				}
			}

			try
			{
				var response = await _httpClient.GetAsync("/api/projects");
				// The token is cleared before EnsureSuccessStatusCode throws, so this call returns
				// null but the next one authenticates again; nothing retries within this call. The
				// old Authorization header stays until Authenticate replaces it.
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) _accessToken = null;
				response.EnsureSuccessStatusCode();

				var responseJson = await response.Content.ReadAsStringAsync();
				var projects = JsonConvert.DeserializeObject<List<ITProject>>(responseJson);

				ServiceModule.ShowMsg($"Found {projects.Count} projects.", MessageCategory.Critical);
				return projects;

			}
			catch (HttpRequestException e)
			{
				ServiceModule.ShowMsg($"Error fetching projects: {e.Message}", MessageCategory.Critical);
				return null;
			}
			catch (Exception e)
			{
				ServiceModule.ShowMsg($"An unexpected error occurred while fetching projects: {e.Message}", MessageCategory.Critical);
				return null;
			}
		}

		/// <summary>
		/// Fetches one page of assets of the given type. With projectId "P1" and the defaults, the
		/// request is /api/P1/assets/pipe?pageNumber=1&amp;pageSize=100. Token handling, 401
		/// clearing and null on failure work as in GetProjects.
		/// </summary>
		public async Task<PaginatedList<Asset>> GetAssets(string projectId, string assetType = "pipe", int pageNumber = 1, int pageSize = 100)
		{
			ServiceModule.ShowMsg($"Fetching {assetType} assets for project {projectId}, page {pageNumber}...", MessageCategory.Critical);

			if (string.IsNullOrEmpty(_accessToken))
			{
				if (!await Authenticate())
				{
					return null;
				}
			}

			try
			{
				// The arguments go into the path and query as given, so they must already be valid
				// inside a URL.
				var response = await _httpClient.GetAsync($"/api/{projectId}/assets/{assetType}?pageNumber={pageNumber}&pageSize={pageSize}");
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) _accessToken = null;
				response.EnsureSuccessStatusCode();

				var responseJson = await response.Content.ReadAsStringAsync();
				var assets = JsonConvert.DeserializeObject<PaginatedList<Asset>>(responseJson);
				ServiceModule.ShowMsg($"Found {assets.Items.Count} assets on page {pageNumber}. Total: {assets.TotalCount}", MessageCategory.Critical);

				return assets;
			}
			catch (HttpRequestException e)
			{
				ServiceModule.ShowMsg($"Error fetching assets for project {projectId}: {e.Message}", MessageCategory.Critical);
				return null;
			}
			catch (Exception e)
			{
				ServiceModule.ShowMsg($"An unexpected error occurred while fetching assets: {e.Message}", MessageCategory.Critical);
				return null;
			}
		}

		/// <summary>
		/// Fetches one asset by type and id. Token handling, 401 clearing and null on failure work
		/// as in GetProjects.
		/// </summary>
		public async Task<AssetDetails> GetAssetDetails(string projectId, string assetType, string assetId)
		{
			ServiceModule.ShowMsg($"Fetching details for asset {assetId} of type {assetType} in project {projectId}...", MessageCategory.Critical);

			if (string.IsNullOrEmpty(_accessToken))
			{
				if (!await Authenticate())
				{
					return null;
				}
			}

			try
			{
				var response = await _httpClient.GetAsync($"/api/{projectId}/assets/{assetType}/{assetId}");
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) _accessToken = null;
				response.EnsureSuccessStatusCode();

				var responseJson = await response.Content.ReadAsStringAsync();
				var assetDetails = JsonConvert.DeserializeObject<AssetDetails>(responseJson);

				ServiceModule.ShowMsg($"Fetched details for asset: {assetDetails.AssetName}", MessageCategory.Critical);
				return assetDetails;

			}
			catch (HttpRequestException e)
			{
				ServiceModule.ShowMsg($"Error fetching asset details for {assetId}: {e.Message}", MessageCategory.Critical);
				return null;
			}
			catch (Exception e)
			{
				ServiceModule.ShowMsg($"An unexpected error occurred while fetching asset details: {e.Message}", MessageCategory.Critical);
				return null;
			}
		}

		/// <summary>
		/// Fetches one inspection. Unlike the asset calls, the type segment follows "inspections",
		/// e.g. /api/P1/inspections/pipe/42. Failures return null as in the other Get methods.
		/// </summary>
		public async Task<ITInspection> GetInspectionDetails(string projectId, string assetType, string inspectionId)
		{
			ServiceModule.ShowMsg($"Fetching details for inspection {inspectionId} of asset type {assetType} in project {projectId}...", MessageCategory.Critical);

			if (string.IsNullOrEmpty(_accessToken))
			{
				if (!await Authenticate())
				{
					return null;
				}
			}

			try
			{
				var response = await _httpClient.GetAsync($"/api/{projectId}/inspections/{assetType}/{inspectionId}");
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) _accessToken = null;
				response.EnsureSuccessStatusCode();

				var responseJson = await response.Content.ReadAsStringAsync();
				var inspectionDetails = JsonConvert.DeserializeObject<ITInspection>(responseJson);

				ServiceModule.ShowMsg($"Fetched details for inspection: {inspectionDetails.Inspection}", MessageCategory.Critical);
				return inspectionDetails;

			}
			catch (HttpRequestException e)
			{
				ServiceModule.ShowMsg($"Error fetching inspection details for {inspectionId}: {e.Message}", MessageCategory.Critical);
				return null;
			}
			catch (Exception e)
			{
				ServiceModule.ShowMsg($"An unexpected error occurred while fetching inspection details: {e.Message}", MessageCategory.Critical);
				return null;
			}
		}
	}
}
