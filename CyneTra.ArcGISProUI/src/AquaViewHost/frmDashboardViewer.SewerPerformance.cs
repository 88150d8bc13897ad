/*
 * Turns a SWMM model result into the dashboard's sewer-performance data. It builds a conduit
 * capacity/flow summary with a pipe-size length breakdown, junction status counts, flood totals
 * and a fixed max-flow legend. It also prepares the sewer network layers: the geometry payload is
 * read, junction features receive model and summary attributes, and the conduit layer is replaced.
 * A general pass copies "Summary" section outputs onto each feature's properties and records
 * column metadata per layer. Junction checks consistently read summary indices 15, 11, 10 and 13,
 * which the enrichment writes as HoursSurcharged, MaxFlooding, HoursFlooded and TotalFloodVolume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
	public partial class frmDashboardViewer : Form
	{
		/// <summary>
		/// Builds the conduit card: the smallest summary value 6 and largest summary value 0 across
		/// conduits, the asset IDs reaching each extreme, and total conduit length grouped by pipe
		/// depth.
		/// </summary>
		private static object BuildSewerPerformanceConduitSummary(CyneTra.Core.SWMM.SWMMModelInfo modelInfo)
		{
			List<CyneTra.Core.SWMM.Conduit> conduits = modelInfo.Conduits ?? new List<CyneTra.Core.SWMM.Conduit>();
			// With no conduits both extremes are 0, and the ID lists below end up empty because
			// there is nothing to match.
			double minRemainingCapacity = conduits.Count == 0 ? 0 : conduits.Min((CyneTra.Core.SWMM.Conduit conduit) => conduit.GetSummaryValue(6));
			double maxFlow = conduits.Count == 0 ? 0 : conduits.Max((CyneTra.Core.SWMM.Conduit conduit) => conduit.GetSummaryValue(0));
			// Conduits tie for an extreme when NearlyEqual matches them at a 1e-6 tolerance, so
			// several IDs can be listed; blank IDs are dropped and duplicates removed
			// case-insensitively.
			string[] minimumAssetIds = conduits.Where((CyneTra.Core.SWMM.Conduit conduit) => NearlyEqual(conduit.GetSummaryValue(6), minRemainingCapacity, 1e-6)).Select((CyneTra.Core.SWMM.Conduit conduit) => conduit.AssetId ?? string.Empty).Where((string assetId) => assetId.Length > 0)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
			string[] maximumAssetIds = conduits.Where((CyneTra.Core.SWMM.Conduit conduit) => NearlyEqual(conduit.GetSummaryValue(0), maxFlow, 1e-6)).Select((CyneTra.Core.SWMM.Conduit conduit) => conduit.AssetId ?? string.Empty).Where((string assetId) => assetId.Length > 0)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
			// Only conduits with positive depth and length are counted; grouping uses the exact
			// depth value, so depths differing by tiny amounts form separate rows.
			var depthGroups = conduits.Where((CyneTra.Core.SWMM.Conduit conduit) => conduit.DepthMax > 0 && conduit.Length > 0).GroupBy((CyneTra.Core.SWMM.Conduit conduit) => conduit.DepthMax).Select(group => new
			{
				depth = group.Key,
				length = group.Sum((CyneTra.Core.SWMM.Conduit conduit) => conduit.Length),
				conduitIds = group.Select((CyneTra.Core.SWMM.Conduit conduit) => conduit.AssetId ?? string.Empty).Where((string assetId) => assetId.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)
					.ToArray()
			})
				.OrderBy(item => item.depth)
				.ToArray();
			double totalLength = depthGroups.Sum(item => item.length);
			// Each row's percentage is its share of the grouped length, e.g. groups of 300 and 100
			// give 75 and 25; a zero total yields 0 rather than a division by zero.
			var rows = depthGroups.Select(item => new
			{
				inches = SewerDepthToInches(item.depth),
				size = FormatSewerPipeSize(item.depth),
				length = item.length,
				percentage = ((totalLength > 0) ? (item.length / totalLength * 100.0) : 0.0),
				conduitIds = item.conduitIds
			}).ToArray();
			return new
			{
				minRemainingCapacity = minRemainingCapacity,
				minimumAssetIds = minimumAssetIds,
				maxFlow = maxFlow,
				maximumAssetIds = maximumAssetIds,
				rows = rows
			};
		}

		/// <summary>
		/// Classifies every junction as surcharged, exceeding design HGL or flooded, and returns
		/// four status entries in the order normal, surcharged, exceedHgl, flooded.
		/// </summary>
		private static object[] BuildSewerPerformanceJunctionStatus(CyneTra.Core.SWMM.SWMMModelInfo modelInfo)
		{
			List<CyneTra.Core.SWMM.Junction> junctions = modelInfo.Junctions ?? new List<CyneTra.Core.SWMM.Junction>();
			// One junction can fall into several problem categories, so these category counts may
			// sum to more than the problem count.
			int total = junctions.Count;
			int surcharged = 0;
			int exceedHgl = 0;
			int flooded = 0;
			int problem = 0;
			List<string> normalIds = new List<string>();
			List<string> surchargedIds = new List<string>();
			List<string> exceedHglIds = new List<string>();
			List<string> floodedIds = new List<string>();
			foreach (CyneTra.Core.SWMM.Junction junction in junctions)
			{
				string assetId = junction.AssetId ?? string.Empty;
				bool isSurcharged = junction.GetSummaryValue(15) > 0;
				// The HGL flag is stored as text and only the word "True", in any letter case,
				// counts as exceeding.
				bool exceedsHgl = string.Equals(junction.MaxExceedHGL, "True", StringComparison.OrdinalIgnoreCase);
				bool isFlooded = junction.GetSummaryValue(11) > 0.0;
				if (isSurcharged)
				{
					surcharged++;
					if (assetId.Length > 0)
					{
						surchargedIds.Add(assetId);
					}
				}
				if (exceedsHgl)
				{
					exceedHgl++;
					if (assetId.Length > 0)
					{
						exceedHglIds.Add(assetId);
					}
				}
				if (isFlooded)
				{
					flooded++;
					if (assetId.Length > 0)
					{
						floodedIds.Add(assetId);
					}
				}
				// Normal means no problem flag at all; a junction without an asset ID is still
				// counted but cannot be listed.
				if (!isSurcharged && !exceedsHgl && !isFlooded)
				{
					if (assetId.Length > 0)
					{
						normalIds.Add(assetId);
					}
				}
				else
				{
					// Each problem junction adds one here however many flags it has, e.g. 10
					// junctions with 2 surcharged-and-flooded and 1 flooded-only give surcharged
					// 2, flooded 3, problem 3, normal 7.
					problem++;
				}
			}
			// The normal count is derived as total minus problem and clamped so it is never
			// negative.
			return new[]
			{
				BuildSewerPerformanceStatus("normal", "Normal Junctions", Math.Max(0, total - problem), total, "#40ad68", normalIds),
				BuildSewerPerformanceStatus("surcharged", "Surcharged Junctions", surcharged, total, "#B5E61D", surchargedIds),
				BuildSewerPerformanceStatus("exceedHgl", "Exceed Design HGL", exceedHgl, total, "#f04445", exceedHglIds),
				BuildSewerPerformanceStatus("flooded", "Flooded Junctions", flooded, total, "#2d2f33", floodedIds)
			};
		}

		/// <summary>
		/// Totals over junctions whose summary value 11 is positive, the same test the status
		/// counts use for flooded.
		/// </summary>
		private static object BuildSewerPerformanceFloodMetrics(CyneTra.Core.SWMM.SWMMModelInfo modelInfo)
		{
			CyneTra.Core.SWMM.Junction[] floodedJunctions = (modelInfo.Junctions ?? new List<CyneTra.Core.SWMM.Junction>()).Where((CyneTra.Core.SWMM.Junction junction) => junction.GetSummaryValue(11) > 0).ToArray();
			return new
			{
				totalNumberOfFlooded = floodedJunctions.Length,
				totalHoursFlooded = floodedJunctions.Sum((CyneTra.Core.SWMM.Junction junction) => junction.GetSummaryValue(10)),
				totalFloodVolume = floodedJunctions.Sum((CyneTra.Core.SWMM.Junction junction) => junction.GetSummaryValue(13))
			};
		}

		/// <summary>
		/// Static colour bands for max flow; the last band is open-ended by using double.MaxValue
		/// as its upper bound.
		/// </summary>
		private static object[] BuildSewerPerformanceMaxFlowLegend()
		{
			return new[]
			{
				new { label = "Yellow: 0 - 269.0 gpm", min = 0.0, max = 269.0, color = "#fff159" },
				new { label = "Orange: 269.0 - 898.7 gpm", min = 269.0, max = 898.7, color = "#f7901e" },
				new { label = "Red: 898.7 - 2,903.3 gpm", min = 898.7, max = 2903.3, color = "#f0222e" },
				new { label = "Black: flooded / review", min = 2903.3, max = double.MaxValue, color = "#2d2f33" }
			};
		}

		/// <summary>
		/// Wraps one status as a display object; percent is count over total, e.g. 3 of 12 gives
		/// 25.0, and 0 when total is 0.
		/// </summary>
		private static object BuildSewerPerformanceStatus(string key, string label, int count, int total, string color, IEnumerable<string> junctionIds)
		{
			// Whitespace IDs are dropped and the rest deduplicated case-insensitively, so the ID
			// list can be shorter than count.
			return new
			{
				key = key,
				label = label,
				count = count,
				total = total,
				percent = ((total > 0) ? ((double)count / total * 100.0) : 0.0),
				color = color,
				junctionIds = junctionIds.Where((string junctionId) => !string.IsNullOrWhiteSpace(junctionId)).Distinct(StringComparer.OrdinalIgnoreCase)
					.ToArray()
			};
		}

		/// <summary>
		/// Gives a series with matching empty label and value arrays, so callers get a usable
		/// object instead of null.
		/// </summary>
		private static SewerSimulationTimeseries BuildEmptySewerInflowSeries(string id, string label, string units)
		{
			return new SewerSimulationTimeseries(id, label, Array.Empty<string>(), Array.Empty<double>(), units);
		}

		/// <summary>
		/// Formats a depth as an inch label: values within 0.05 of a whole number round to it,
		/// others keep one decimal.
		/// </summary>
		private static string FormatSewerPipeSize(double depth)
		{
			double inches = SewerDepthToInches(depth);
			// For example 11.97 inches shows as "12 in" and 7.46 as "7.5 in"; the "g" format drops
			// trailing zeros.
			double displayInches = ((Math.Abs(inches - Math.Round(inches)) < 0.05) ? Math.Round(inches) : Math.Round(inches, 1));
			return $"{displayInches:g} in";
		}

		/// <summary>
		/// Returns the sewer layer list for export, with junctions enriched, the conduit layer
		/// rebuilt, and warnings from the payload passed out separately.
		/// </summary>
		private JsonArray BuildSewerPerformanceNetworkAssets(CyneTra.Core.SWMM.SWMMModelInfo modelInfo, out string[] warnings)
		{
			AquaViewNetworkAssetsPayload geometry = ReadRequiredApiPayload<AquaViewNetworkAssetsPayload>("aquaview.sewerSimulation.geometry.read", new Dictionary<string, object>
			{
				["requestId"] = 900000,
				["assetCategory"] = "sewer"
			});
			JsonObject bundle = ReadNetworkAssetsPayloadRoot(geometry.Json);
			// A payload without an assets array stops the export with an exception; past this
			// point bundle is known to be non-null.
			JsonArray assets = bundle?["assets"] as JsonArray ?? throw new InvalidOperationException("Sewer model geometry is unavailable for export.");
			JsonArray warningsArray = bundle?["warnings"] as JsonArray;
			// Non-string warning entries are turned into text and empty ones skipped; with no
			// warnings array the result is an empty array, never null.
			warnings = warningsArray?.Select((JsonNode value) => value?.ToString() ?? string.Empty).Where((string value) => value.Length > 0).ToArray() ?? Array.Empty<string>();
			// Detaches the assets array from the bundle; a JsonNode can have only one parent, so
			// this lets the array be attached to another object later.
			bundle.Remove("assets");
			EnrichSewerPerformanceJunctionFeatures(assets, modelInfo);
			// When a rebuilt conduit layer is produced, any existing "sewer-conduit" layer is
			// removed first so only one remains.
			JsonObject conduitNetworkAsset = BuildSewerPerformanceConduitNetworkAsset(assets, modelInfo);
			if (conduitNetworkAsset != null)
			{
				JsonObject existingConduit = assets.OfType<JsonObject>().FirstOrDefault((JsonObject asset) => string.Equals(asset["id"]?.GetValue<string>(), "sewer-conduit", StringComparison.OrdinalIgnoreCase));
				if (existingConduit != null)
				{
					assets.Remove(existingConduit);
				}
				// The rebuilt conduit layer is appended, so it ends up last in the list.
				assets.Add(conduitNetworkAsset);
			}
			foreach (JsonObject networkAsset in assets.OfType<JsonObject>())
			{
				string id = networkAsset["id"]?.GetValue<string>() ?? "";
				// Only these five sewer layer IDs are switched on, matched exactly; every other
				// layer is explicitly set to disabled.
				bool enabled = id == "sewer-conduit" || id == "sewer-junction" || id == "sewer-storage" || id == "sewer-outfall" || id == "sewer-pump";
				networkAsset["enabled"] = enabled;
			}
			return assets;
		}

		/// <summary>
		/// For each feature class, copies the asset data service's "Summary" section values onto
		/// matching GeoJSON feature properties as "summary:&lt;field&gt;" keys and records the
		/// column list on the layer.
		/// </summary>
		private static void EnrichModelSummaryOutputs(JsonArray networkAssets, string domain, object modelInfo, int timeStep, IEnumerable<(int featureClassId, string assetType)> assetTypes, Action<int, string, IReadOnlyList<AssetDataSection>> onAssetRead = null)
		{
			AssetDataService assetDataService = new AssetDataService();
			foreach (var (featureClassId, assetType) in assetTypes)
			{
				// Layer IDs are the domain plus the lower-cased asset type, e.g. "sewer" and
				// "Junction" give "sewer-junction".
				string layerId = domain + "-" + assetType.ToLowerInvariant();
				JsonObject asset = networkAssets.OfType<JsonObject>().FirstOrDefault((JsonObject item) => item["id"]?.GetValue<string>() == layerId);
				JsonObject geoJson = ReadGeoJsonObject(asset?["geoJson"]);
				JsonArray features = geoJson?["features"] as JsonArray;
				Dictionary<string, JsonObject> outputFields = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
				// Several features can share one asset ID, so each ID maps to a list of property
				// objects; the lookup ignores case.
				Dictionary<string, List<JsonObject>> featuresByAssetId = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
				IEnumerable<JsonObject> featureObjects = features?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
				foreach (JsonObject feature in featureObjects)
				{
					JsonObject props = feature["properties"] as JsonObject;
					if (props != null)
					{
						// The first property name found supplies the ID; features whose ID comes
						// back empty are grouped together under that empty key.
						string assetId = ReadFirstJsonString(props, new[]
						{
							"assetId", "AssetID", "AssetId", "ID", "id", "Name", assetType + "ID", assetType + " ID", "NodeID", "LinkID"
						});
						if (!featuresByAssetId.TryGetValue(assetId, out var rows))
						{
							featuresByAssetId[assetId] = rows = new List<JsonObject>();
						}
						rows.Add(props);
					}
				}
				// Sections are enumerated, and the callback invoked, even when the layer has no
				// features; the last argument tells the service whether no callback was given.
				foreach (var (key, sections) in assetDataService.EnumerateDigitalTwinPropertySections(domain, featureClassId, modelInfo, timeStep, onAssetRead == null))
				{
					onAssetRead?.Invoke(featureClassId, key, sections);
					if (!featuresByAssetId.TryGetValue(key, out var matchingRows))
					{
						continue;
					}
					foreach (AssetDataSection section in sections)
					{
						string sectionName = section.Name.Trim();
						// A leading numeric prefix is stripped, e.g. "3: Summary: Flow" becomes
						// "Summary: Flow", before the section is tested.
						int colonIndex = sectionName.IndexOf(':');
						if (colonIndex > 0 && sectionName.Substring(0, colonIndex).All(char.IsDigit))
						{
							sectionName = sectionName.Substring(colonIndex + 1).Trim();
						}
						// Only sections named "Summary" or starting with "Summary:" contribute
						// outputs; all other sections are skipped.
						if (!sectionName.StartsWith("Summary:", StringComparison.OrdinalIgnoreCase) && !sectionName.Equals("Summary", StringComparison.OrdinalIgnoreCase))
						{
							continue;
						}
						foreach (AssetDataFieldValue field in section.Fields)
						{
							var (normalizedValue, unitSymbol) = NormalizeSewerSummaryOutput(field.Value);
							// Any value that is neither bool nor string, including null, is
							// labelled "number".
							string valueKind = normalizedValue is bool ? "boolean" : (normalizedValue is string ? "string" : "number");
							// Column metadata comes from the first occurrence of a field name;
							// later non-null values update the kind, so a null seen first does not
							// fix it.
							if (!outputFields.TryGetValue(field.Name, out var outputField))
							{
								outputField = new JsonObject
								{
									["name"] = field.Name,
									["displayName"] = field.DisplayName,
									["valueKind"] = valueKind,
									["unitSymbol"] = (field.Unit ?? unitSymbol)
								};
								outputFields.Add(field.Name, outputField);
							}
							else if (normalizedValue != null)
							{
								outputField["valueKind"] = valueKind;
							}
							// If neither the field nor the first value supplied a unit, a unit
							// parsed from a later value fills it in.
							if (string.IsNullOrEmpty(outputField["unitSymbol"]?.GetValue<string>()) && !string.IsNullOrEmpty(unitSymbol))
							{
								outputField["unitSymbol"] = unitSymbol;
							}
							foreach (JsonObject row in matchingRows)
							{
								row["summary:" + field.Name] = JsonSerializer.SerializeToNode(normalizedValue, JsonOptions);
							}
						}
					}
				}
				// Layers that are missing or have no features get no columns; their outputs are
				// discarded.
				if (asset == null || features == null)
				{
					continue;
				}
				// Backfills null for every known column so each feature ends up with the same set
				// of summary keys.
				foreach (JsonObject row2 in featuresByAssetId.Values.SelectMany((List<JsonObject> rows) => rows))
				{
					foreach (string name in outputFields.Keys)
					{
						if (!row2.ContainsKey("summary:" + name))
						{
							row2["summary:" + name] = null;
						}
					}
				}
				asset["summaryOutputFields"] = new JsonArray(outputFields.Values.Select((JsonObject value) => (JsonNode)value).ToArray());
				asset["geoJson"] = geoJson;
			}
		}

		/// <summary>
		/// Converts a raw summary value into a JSON-friendly value plus any unit split off the
		/// text; values that cannot be shown become null.
		/// </summary>
		private static (object normalizedValue, string unitSymbol) NormalizeSewerSummaryOutput(object value)
		{
			switch (value)
			{
			case double doubleValue:
				// NaN and infinities become null because JSON cannot hold them.
				return ((!double.IsFinite(doubleValue)) ? (null, string.Empty) : (doubleValue, string.Empty));
			case float floatValue:
				return ((!float.IsFinite(floatValue)) ? (null, string.Empty) : (floatValue, string.Empty));
			default:
			{
				// Values that are not strings or floating point pass through unchanged.
				if (!(value is string text))
				{
					return (value, string.Empty);
				}
				text = text.Trim();
				// Blank, "N/A" and "-" all mean no value.
				if (text.Length == 0 || text.Equals("N/A", StringComparison.OrdinalIgnoreCase) || text == "-")
				{
					return (null, string.Empty);
				}
				// Text containing a colon is kept as text and not parsed as a number.
				if (text.Contains(':'))
				{
					return (text, string.Empty);
				}
				// Splits on whitespace into at most two parts, e.g. "1,234.5 gpm" gives "1,234.5"
				// and "gpm", and "12 ft/s peak" gives "12" and "ft/s peak".
				string[] parts = text.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
				// The current culture is tried first, then the invariant culture; a first part
				// that parses in neither leaves the trimmed text as the value.
				if (parts.Length != 0 && (double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var parsed) || double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed)))
				{
					return ((!double.IsFinite(parsed)) ? (null, string.Empty) : (parsed, (parts.Length > 1) ? parts[1] : string.Empty));
				}
				return (text, string.Empty);
			}
			}
		}

		/// <summary>
		/// Copies model attributes and flood results onto each "sewer-junction" feature whose ID
		/// matches a model junction; the method does nothing when that layer has no features.
		/// </summary>
		private static void EnrichSewerPerformanceJunctionFeatures(JsonArray networkAssets, CyneTra.Core.SWMM.SWMMModelInfo modelInfo)
		{
			JsonObject asset = networkAssets.OfType<JsonObject>().FirstOrDefault((JsonObject item) => string.Equals(item["id"]?.GetValue<string>(), "sewer-junction", StringComparison.OrdinalIgnoreCase));
			JsonObject geoJson = ReadGeoJsonObject(asset?["geoJson"]);
			JsonArray features = geoJson?["features"] as JsonArray;
			if (features == null)
			{
				return;
			}
			// Junctions are keyed by normalised asset ID, ignoring case; when IDs collide only the
			// first junction in model order is used.
			Dictionary<string, CyneTra.Core.SWMM.Junction> junctionsById = (modelInfo.Junctions ?? new List<CyneTra.Core.SWMM.Junction>()).Where((CyneTra.Core.SWMM.Junction junction) => !string.IsNullOrWhiteSpace(junction.AssetId)).GroupBy((CyneTra.Core.SWMM.Junction junction) => NormalizeDashboardFeatureId(junction.AssetId))
				.ToDictionary((IGrouping<string, CyneTra.Core.SWMM.Junction> group) => group.Key, (IGrouping<string, CyneTra.Core.SWMM.Junction> group) => group.First(), StringComparer.OrdinalIgnoreCase);
			foreach (JsonObject feature in features.OfType<JsonObject>())
			{
				JsonObject properties = feature["properties"] as JsonObject;
				// Features without a properties object get a new one, so the feature itself is
				// changed even if no junction matches.
				if (properties == null)
				{
					properties = new JsonObject();
					feature["properties"] = properties;
				}
				string featureId = ReadFirstJsonString(properties, new[] { "assetId", "AssetID", "AssetId", "JunctionID", "Junction ID", "junctionId", "id", "ID", "Name" });
				// Features with no ID, or no matching junction, are left without model values.
				if (featureId.Length == 0 || !junctionsById.TryGetValue(NormalizeDashboardFeatureId(featureId), out var junction))
				{
					continue;
				}
				// The model's spelling of the asset ID overwrites the feature's, so assetId and
				// junctionId agree with the model.
				properties["assetId"] = junction.AssetId;
				properties["junctionId"] = junction.AssetId;
				properties["Active"] = junction.Active;
				properties["Description"] = junction.Description;
				properties["Tag"] = junction.Tag;
				properties["X"] = junction.X;
				properties["Y"] = junction.Y;
				properties["InvertEl"] = junction.Elevation;
				properties["RimEl"] = junction.RimElv;
				properties["MaxDepth"] = junction.DepthMax;
				properties["InitialDepth"] = junction.DepthInit;
				properties["SurchargeDepth"] = junction.DepthSur;
				properties["PondedArea"] = junction.PondedArea;
				properties["HoursSurcharged"] = junction.GetSummaryValue(15);
				properties["MaxFlooding"] = junction.GetSummaryValue(11);
				properties["HoursFlooded"] = junction.GetSummaryValue(10);
				properties["TotalFloodVolume"] = junction.GetSummaryValue(13);
				properties["ExceedDesignHgl"] = junction.MaxExceedHGL;
			}
		}
	}
}
