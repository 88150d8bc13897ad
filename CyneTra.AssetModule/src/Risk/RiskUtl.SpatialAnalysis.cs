/*
 * Works out which assets fall inside a consequence item's scope and gathers the inputs for its
 * spatial scoring. ResolveAssetScopeAsync builds a snapshot of the asset layer's ObjectIDs and
 * asset IDs. PrepareSpatialAnalysisContextAsync then pairs that snapshot with the item's join
 * layer, its where clause, its feature count and, optionally, its field values. The intersection
 * path uses both to walk each join feature, while proximity hands off to CalculateProximityAsync.
 * Smaller helpers filter inputs with the Select tool, read geodatabase values by ObjectID, delete
 * temporary outputs, build geoprocessing error text and find the class an asset belongs to.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Layout.Drawing;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using BasicFeatureLayer = ArcGIS.Desktop.Mapping.BasicFeatureLayer;
using Field = ArcGIS.Core.Data.Field;
using IGPMessage = ArcGIS.Desktop.Core.Geoprocessing.IGPMessage;
using QueryInfo = CyneTra.Core.Info.QueryInfo;
using Selection = ArcGIS.Core.Data.Selection;
using SelectionInfo = CyneTra.Core.Info.SelectionInfo;

namespace CyneTra.AssetModule.Risk
{
	public partial class RiskUtl
	{
		/// <summary>
		/// Saved territory and saved query IDs are resolved before entering QueuedTask.Run, because
		/// the nested query lookup is awaited. One full scan of the asset feature class then keeps
		/// each row whose trimmed asset ID is not blank and that IsAssetIncludedInScope accepts. It
		/// throws when the saved selection or query, the datasource, the feature class or the asset
		/// ID field cannot be found.
		/// </summary>
		private static async Task<AssetScopeSnapshot> ResolveAssetScopeAsync(FeatureLayer assetLayer, string assetIdField, int assetType, COFItemInfo item)
		{
			HashSet<string> savedAssetIds = null;
			if (item.Scope == RiskScope.SavedTerritory)
			{
				SelectionInfo selectionInfo = AssetService.GetInstance().GetSelectionInfo(item.SavedSelection);
				if (selectionInfo == null)
				{
					throw new InvalidOperationException("Saved selection '" + item.SavedSelection + "' could not be found.");
				}
				// The case-insensitive comparer lets "ab12" match "AB12". A null ID set from the
				// selection becomes an empty set instead of failing.
				savedAssetIds = new HashSet<string>(selectionInfo.GetAssetIDs(assetType) ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
			}
			else if (item.Scope == RiskScope.SavedQuery)
			{
				QueryInfo queryInfo = AssetService.GetInstance().GetQueryInfo(item.SavedQuery);
				if (queryInfo == null)
				{
					throw new InvalidOperationException("Saved query '" + item.SavedQuery + "' could not be found.");
				}
				HashSet<string> queryAssetIds = await AssetModule.GetNestedQueryIDSet(queryInfo);
				savedAssetIds = new HashSet<string>(queryAssetIds ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
			}
			return await QueuedTask.Run(delegate
			{
				string layerSource = GetLayerSource(assetLayer);
				if (string.IsNullOrWhiteSpace(layerSource))
				{
					throw new InvalidOperationException("Could not resolve the datasource for the active asset layer.");
				}
				using FeatureClass featureClass = assetLayer.GetFeatureClass();
				if (featureClass == null)
				{
					throw new InvalidOperationException("The active asset layer does not have an accessible feature class.");
				}
				using FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition();
				int assetIdFieldIndex = featureClassDefinition.FindField(assetIdField);
				if (assetIdFieldIndex < 0)
				{
					throw new InvalidOperationException("Could not find asset ID field '" + assetIdField + "'.");
				}
				string objectIDField = featureClassDefinition.GetObjectIDField();
				HashSet<string> targetFieldNames = new HashSet<string>(featureClassDefinition.GetFields().Select((Field field) => field.Name), StringComparer.OrdinalIgnoreCase);
				// This is NaN when the spatial reference is missing or its unit is not linear,
				// such as geographic degrees. A projection in feet would give 0.3048.
				double metersPerUnit = (featureClassDefinition.GetSpatialReference()?.Unit as LinearUnit)?.MetersPerUnit ?? double.NaN;
				HashSet<long> selectedObjectIds = null;
				// The layer selection is read only for the CurrentSelection scope. For every other
				// scope selectedObjectIds stays null when it is passed to the scope check.
				if (item.Scope == RiskScope.CurrentSelection)
				{
					using Selection selection = assetLayer.GetSelection();
					IEnumerable<long> objectIDs = selection?.GetObjectIDs();
					selectedObjectIds = new HashSet<long>(objectIDs ?? Enumerable.Empty<long>());
				}
				HashSet<long> scopedObjectIds = new HashSet<long>();
				Dictionary<long, string> assetIdsByObjectId = new Dictionary<long, string>();
				using (RowCursor rowCursor = featureClass.Search())
				{
					while (rowCursor.MoveNext())
					{
						using Row row = rowCursor.Current;
						long objectID = row.GetObjectID();
						// Convert.ToString turns a null field value into an empty string, so rows
						// with no asset ID fail the blank test and are left out of the snapshot.
						string assetId = Convert.ToString(row[assetIdFieldIndex], CultureInfo.InvariantCulture)?.Trim();
						if (!string.IsNullOrWhiteSpace(assetId) && IsAssetIncludedInScope(item.Scope, objectID, assetId, selectedObjectIds, savedAssetIds))
						{
							scopedObjectIds.Add(objectID);
							assetIdsByObjectId[objectID] = assetId;
						}
					}
				}
				return new AssetScopeSnapshot
				{
					Scope = item.Scope,
					TargetSource = layerSource,
					ObjectIdField = objectIDField,
					TargetMetersPerUnit = metersPerUnit,
					ObjectIds = scopedObjectIds,
					AssetIdsByObjectId = assetIdsByObjectId,
					TargetFieldNames = targetFieldNames
				};
			});
		}

		/// <summary>
		/// Finds the item's layer in the active map and counts its features that pass the item's
		/// where clause, keeping their values by ObjectID when the item scores a field. It throws
		/// when the layer or the field cannot be found.
		/// </summary>
		private static async Task<SpatialAnalysisContext> PrepareSpatialAnalysisContextAsync(AssetScopeSnapshot assetScope, COFItemInfo item, string operationName)
		{
			// The lookup searches into group layers and takes the first feature layer with the
			// item's name. It runs before QueuedTask.Run, and a missing layer stops the
			// calculation with a message that names the operation.
			FeatureLayer joinLayer = MapView.Active?.Map?.FindLayers(item.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
			if (joinLayer == null)
			{
				throw new InvalidOperationException("Could not find layer '" + item.LayerName + "' for the " + operationName + " calculation.");
			}
			// The where clause is read for its Length, so it must be non-null. Any non-empty
			// clause marks the join as filtered.
			string whereClause = GetSpatialReferenceWhereClause(item.WhereClause);
			return await QueuedTask.Run(delegate
			{
				SpatialAnalysisContext context = new SpatialAnalysisContext
				{
					AssetScope = assetScope,
					JoinLayer = joinLayer,
					JoinSource = GetLayerSource(joinLayer),
					JoinWhereClause = whereClause,
					RequiresFilteredJoin = whereClause.Length > 0,
					JoinValuesByObjectId = new Dictionary<long, object>()
				};
				using FeatureClass featureClass = joinLayer.GetFeatureClass();
				using FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition();
				// The value field is optional. An index of -1 means rows are still counted but no
				// values are stored, while a named field that is absent throws.
				int fieldIndex = string.IsNullOrWhiteSpace(item.FieldName) ? -1 : featureClassDefinition.FindField(item.FieldName);
				if (!string.IsNullOrWhiteSpace(item.FieldName) && fieldIndex < 0)
				{
					throw new InvalidOperationException("Could not find field '" + item.FieldName + "' in layer '" + item.LayerName + "'.");
				}
				using RowCursor rowCursor = featureClass.Search(new QueryFilter { WhereClause = whereClause }, false);
				while (rowCursor.MoveNext())
				{
					using Row row = rowCursor.Current;
					// Every feature passing the where clause is counted whether or not a field is
					// read. For example, 40 matching rows give a JoinCount of 40.
					context.JoinCount++;
					if (fieldIndex > -1)
					{
						context.JoinValuesByObjectId[row.GetObjectID()] = row[fieldIndex];
					}
				}
				return context;
			});
		}

		/// <summary>
		/// The Select tool copies the source features that match whereClause to outputPath, and a
		/// failure throws with the tool's code, messages and parameters. The result uses the output
		/// as both its input and its temporary path, so DeleteSpatialInputAsync can remove it
		/// later.
		/// </summary>
		private static async Task<PreparedSpatialInput> PrepareFilteredSpatialInputAsync(string source, string outputPath, string whereClause, string description, CancellationToken cancellationToken, GPToolExecuteEventHandler gpEventHandler)
		{
			IReadOnlyList<string> selectParameters = Geoprocessing.MakeValueArray(source, outputPath, whereClause);
			IGPResult selectResult = await Geoprocessing.ExecuteToolAsync("analysis.Select", selectParameters, null, cancellationToken, gpEventHandler, GPExecuteToolFlags.GPThread);
			if (selectResult.IsFailed)
			{
				throw new InvalidOperationException(BuildGeoprocessingFailureMessage("Could not prepare " + description, selectResult, selectParameters));
			}
			return new PreparedSpatialInput
			{
				InputPath = outputPath,
				TemporaryPath = outputPath
			};
		}

		/// <summary>
		/// The geodatabase path is wrapped in a Uri, so it needs to be an absolute path. Rows with
		/// a blank trimmed asset ID are skipped, so the map can hold fewer entries than the dataset
		/// has rows.
		/// </summary>
		private static async Task<Dictionary<long, string>> ReadAssetIdsByObjectIdAsync(string geodatabasePath, string datasetName, string assetIdField)
		{
			return await QueuedTask.Run(delegate
			{
				Dictionary<long, string> assetIds = new Dictionary<long, string>();
				using Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath)));
				using FeatureClass featureClass = geodatabase.OpenDataset<FeatureClass>(datasetName);
				using FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition();
				int fieldIndex = featureClassDefinition.FindField(assetIdField);
				if (fieldIndex < 0)
				{
					throw new InvalidOperationException("The filtered asset input is missing asset ID field '" + assetIdField + "'.");
				}
				using RowCursor rowCursor = featureClass.Search();
				while (rowCursor.MoveNext())
				{
					using Row row = rowCursor.Current;
					string assetId = Convert.ToString(row[fieldIndex], CultureInfo.InvariantCulture)?.Trim();
					if (!string.IsNullOrWhiteSpace(assetId))
					{
						assetIds[row.GetObjectID()] = assetId;
					}
				}
				return assetIds;
			});
		}

		/// <summary>
		/// A blank field name returns an empty map without opening the geodatabase. Otherwise every
		/// row is kept, including those whose value is null.
		/// </summary>
		private static async Task<Dictionary<long, object>> ReadValuesByObjectIdAsync(string geodatabasePath, string datasetName, string fieldName)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
			{
				return new Dictionary<long, object>();
			}
			return await QueuedTask.Run(delegate
			{
				Dictionary<long, object> values = new Dictionary<long, object>();
				using Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath)));
				using FeatureClass featureClass = geodatabase.OpenDataset<FeatureClass>(datasetName);
				using FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition();
				int fieldIndex = featureClassDefinition.FindField(fieldName);
				if (fieldIndex < 0)
				{
					throw new InvalidOperationException("The filtered spatial input is missing field '" + fieldName + "'.");
				}
				using RowCursor rowCursor = featureClass.Search();
				while (rowCursor.MoveNext())
				{
					using Row row = rowCursor.Current;
					values[row.GetObjectID()] = row[fieldIndex];
				}
				return values;
			});
		}

		/// <summary>
		/// Only inputs marked temporary are deleted. The delete runs with CancellationToken.None so
		/// it still happens after a cancelled run, and any failure is swallowed so that cleanup
		/// never replaces the caller's own result or exception.
		/// </summary>
		private static async Task DeleteSpatialInputAsync(PreparedSpatialInput input)
		{
			if (input == null || !input.IsTemporary)
			{
				return;
			}
			try
			{
				await Geoprocessing.ExecuteToolAsync("management.Delete", Geoprocessing.MakeValueArray(input.TemporaryPath), null, CancellationToken.None, null, GPExecuteToolFlags.GPThread);
			}
			catch
			{
			}
		}

		private static string BuildGeoprocessingFailureMessage(string operation, IGPResult result, IEnumerable<string> parameters)
		{
			// A missing result reports "unavailable" as its code. The full text reads, for
			// example, "Could not prepare X failed. ArcGIS error code: 1. Cancelled: no.
			// Parameters: a | b | c. Messages: …".
			string errorCode = ((result == null) ? "unavailable" : result.ErrorCode.ToString(CultureInfo.InvariantCulture));
			// Null or blank tool messages are dropped. When none remain, a fixed sentence stands
			// in the messages part.
			List<string> messages = result?.Messages?.Select((IGPMessage message) => message?.Text)
				.Where((string message) => !string.IsNullOrWhiteSpace(message))
				.ToList() ?? new List<string>();
			string parameterText = string.Join(" | ", parameters ?? Enumerable.Empty<string>());
			string messageText = ((messages.Count > 0) ? string.Join(" | ", messages) : "ArcGIS returned no message text.");
			return operation + " failed. ArcGIS error code: " + errorCode + ". Cancelled: " + ((result != null && result.IsCanceled) ? "yes" : "no") + ". Parameters: " + parameterText + ". Messages: " + messageText;
		}

		/// <summary>
		/// Walks the features of the item's layer that pass its where clause and counts, for each
		/// asset, the features that cross it; with a value field their values are collected instead.
		/// Results are keyed by asset ID.
		/// </summary>
		private static async Task<Dictionary<string, SpatialFeature>> GetCrossingAssetsBatchedAsync(BackgroundWorker worker, DoWorkEventArgs e, AssetScopeSnapshot assetScope, string assetIdField, COFItemInfo item)
		{
			ReportProgress(worker, "Preparing asset scope for intersection...", 0);
			SpatialAnalysisContext context = await PrepareSpatialAnalysisContextAsync(assetScope, item, "intersection");
			Dictionary<string, SpatialFeature> results = new Dictionary<string, SpatialFeature>(StringComparer.OrdinalIgnoreCase);
			// The method returns an empty result, without touching geometry, when the scope's
			// Count is below one, when no join features passed the clause, or when the worker is
			// cancelling.
			if (context.AssetScope.Count < 1L || context.JoinCount < 1L || IsCancellationPending(worker, e))
			{
				return results;
			}
			// The asset layer is matched by datasource rather than by name, so a renamed layer is
			// still found. The first layer whose source matches is used.
			FeatureLayer assetLayer = MapView.Active?.Map?.GetLayersAsFlattenedList().OfType<FeatureLayer>()
				.FirstOrDefault((FeatureLayer layer) => string.Equals(GetLayerSource(layer), assetScope.TargetSource, StringComparison.OrdinalIgnoreCase));
			if (assetLayer == null)
			{
				throw new InvalidOperationException("Could not find the asset layer '" + assetScope.TargetSource + "' in the active map.");
			}
			bool fieldBased = !string.IsNullOrWhiteSpace(item.FieldName);
			int assetIdFieldIndex = -1;
			// The field index is set inside the queued delegate and checked only after the await,
			// so the throw happens back on the calling context.
			List<(Geometry, object)> crossingFeatures = await QueuedTask.Run(delegate
			{
				using (FeatureClass assetClass = assetLayer.GetFeatureClass())
				{
					assetIdFieldIndex = assetClass.GetDefinition().FindField(assetIdField);
				}
				List<(Geometry, object)> features = new List<(Geometry, object)>();
				using FeatureClass featureClass = context.JoinLayer.GetFeatureClass();
				using RowCursor rowCursor = featureClass.Search(new QueryFilter { WhereClause = context.JoinWhereClause }, false);
				while (rowCursor.MoveNext())
				{
					using Feature feature = (Feature)rowCursor.Current;
					// The value stays null when the item has no field or the ObjectID was not
					// stored during context preparation.
					context.JoinValuesByObjectId.TryGetValue(feature.GetObjectID(), out object value);
					features.Add((feature.GetShape(), value));
				}
				return features;
			});
			if (assetIdFieldIndex < 0)
			{
				throw new InvalidOperationException("Could not find asset ID field '" + assetIdField + "'.");
			}
			try
			{
				for (int i = 0; i < crossingFeatures.Count; i++)
				{
					if (IsCancellationPending(worker, e))
					{
						return results;
					}
					// Progress uses integer division. With 4 join features, the first step reports
					// 25 and the last reports 100.
					ReportProgress(worker, "Calculating intersections for " + item.Name + "...", 100 * (i + 1) / crossingFeatures.Count);
					// Each join geometry is handled one at a time, with its optional value, and
					// GetCrossingAssetAsync adds its matches into the shared results map.
					await GetCrossingAssetAsync(results, crossingFeatures[i].Item1, assetLayer, assetIdFieldIndex, fieldBased, crossingFeatures[i].Item2);
				}
			}
			finally
			{
				// Progress is reset on normal completion, on early return for cancellation and on
				// an exception.
				ResetProgress(worker);
			}
			return results;
		}

		/// <summary>
		/// Proximity runs through Generate Near Table over the scoped assets and the item's layer.
		/// </summary>
		private static async Task<Dictionary<string, SpatialFeature>> GetProximityAssetsBatchedAsync(BackgroundWorker worker, DoWorkEventArgs e, AssetScopeSnapshot assetScope, string assetIdField, COFItemInfo item)
		{
			return await CalculateProximityAsync(worker, e, assetScope, assetIdField, item);
		}

		/// <summary>
		/// The item's classes are checked in order, and the first saved selection whose name equals
		/// the class name and that contains the asset wins. An empty string is returned when the
		/// item is null or no selection matches, and the name comparison is case-sensitive.
		/// </summary>
		private static string GetSelectionNameByAssetID(int nAssetType, string sAssetID, List<SelectionInfo> pSelectionInfos, COFItemInfo pCOFInfo)
		{
			string result = "";
			if (pCOFInfo != null)
			{
				foreach (ClassInfo classInfo in pCOFInfo.Classes)
				{
					SelectionInfo selectionInfo = pSelectionInfos.FirstOrDefault((SelectionInfo p) => p.Name == classInfo.Class);
					if (selectionInfo != null && selectionInfo.ContainsAsset(nAssetType, sAssetID))
					{
						return selectionInfo.Name;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// This mirrors the selection lookup but uses saved queries, returning the first query
		/// named after one of the item's classes that contains the asset, or an empty string.
		/// </summary>
		private static string GetQueryNameByAssetID(string sAssetID, List<QueryInfo> pQueryInfos, COFItemInfo pCOFInfo)
		{
			string result = "";
			if (pCOFInfo != null)
			{
				foreach (ClassInfo classInfo in pCOFInfo.Classes)
				{
					QueryInfo queryInfo = pQueryInfos.FirstOrDefault((QueryInfo p) => p.Name == classInfo.Class);
					if (queryInfo != null && queryInfo.ContainsAsset(sAssetID))
					{
						return queryInfo.Name;
					}
				}
			}
			return result;
		}
	}

}
