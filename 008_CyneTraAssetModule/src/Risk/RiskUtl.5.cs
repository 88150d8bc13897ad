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
		/// Returns the ObjectIDs and asset IDs of the rows in the requested scope, plus the
		/// target's source, ObjectID field, field names and metres per unit. It throws when a saved
		/// selection or query, the datasource, the feature class or the asset-ID field cannot be
		/// found.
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
				// A null ID set becomes an empty set, so the scope test sees no saved assets
				// rather than a null.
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
			// Saved IDs are resolved above, before entering the queued task. Only the layer,
			// cursor and selection work runs inside it.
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
				// NaN when the class has no spatial reference or its unit is not linear. NaN > 0
				// is false, so later unit conversions are skipped and the extent-based tolerance
				// stays in use.
				double metersPerUnit = (featureClassDefinition.GetSpatialReference()?.Unit as LinearUnit)?.MetersPerUnit ?? double.NaN;
				HashSet<long> selectedObjectIds = null;
				if (item.Scope == RiskScope.CurrentSelection)
				{
					using Selection selection = assetLayer.GetSelection();
					// With no selection, the set is empty rather than null.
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
						// Invariant culture keeps numeric IDs formatted the same under any user
						// locale. Trimming makes padded values match saved IDs.
						string assetId = Convert.ToString(row[assetIdFieldIndex], CultureInfo.InvariantCulture)?.Trim();
						// Rows with a blank asset ID never enter the scope, whatever the scope
						// type.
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
		/// Builds the inputs for crossing and proximity analysis. It throws before any
		/// geoprocessing when the project spatial file is missing.
		/// </summary>
		private static async Task<SpatialAnalysisContext> PrepareSpatialAnalysisContextAsync(AssetScopeSnapshot assetScope, COFItemInfo item, string operationName)
		{
			return await QueuedTask.Run(async delegate
			{
				GISRiskInfoWithSpatialRef spatialInfo = item.GISRisk ?? MakeDefaultGisInfo();
				if (item.ProjectGISLayer == null || string.IsNullOrWhiteSpace(item.ProjectGISLayer.Filename) || !File.Exists(item.ProjectGISLayer.Filename))
				{
					throw new InvalidOperationException("Assign an input spatial file (*.shp or *.gdb file path) before executing Exposure, Consequence of spill, FMECA, or Total COF (raw) analysis.");
				}
				Field field = spatialInfo.Fields.FirstOrDefault((Field existingField) => string.Equals(existingField.Name, item.AssetIDField, StringComparison.OrdinalIgnoreCase));
				string assetIdField = item.AssetIDField;
				// An integer asset-ID field is swapped for the ObjectID field, and the field is
				// dropped so it is not passed as an input attribute.
				if (field != null && (field.FieldType == FieldType.Integer || field.FieldType == FieldType.SmallInteger || field.FieldType == FieldType.BigInteger))
				{
					assetIdField = assetScope.ObjectIdField;
					field = null;
				}
				List<RiskAnalysisDataInfo> inputDataSources = new List<RiskAnalysisDataInfo>
				{
					new RiskAnalysisDataInfo
					{
						DataSource = assetScope.TargetSource,
						Fields = ((field != null) ? new List<Field> { field } : new List<Field>())
					}
				};
				// Related classes are added only when the risk datasource is a different path from
				// the target, compared as full paths and ignoring case. Otherwise the target would
				// be read twice.
				if (!string.IsNullOrWhiteSpace(spatialInfo.DataSource) && inputDataSources.All((RiskAnalysisDataInfo dataInfo) => !string.Equals(Path.GetFullPath(dataInfo.DataSource), Path.GetFullPath(spatialInfo.DataSource), StringComparison.OrdinalIgnoreCase)))
				{
					FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(spatialInfo.DataSource));
					using Geodatabase gdb = new Geodatabase(fileGeodatabaseConnectionPath);
					// The relationship class is opened by the datasource's file name without
					// extension. OriginClassName must equal the project feature class name
					// exactly, including case.
					List<string> relatedClassNames = (from Row row in from row in gdb.OpenDataset<RelationshipClass>(Path.GetFileNameWithoutExtension(spatialInfo.DataSource))
							.GetRows()
							where row["OriginClassName"].ToString() == item.ProjectGISLayer.FeatureClassName
							select row
						select row["DestinationClassName"].ToString()).ToList();
					foreach (string relatedClassName in relatedClassNames)
					{
						inputDataSources.Add(new RiskAnalysisDataInfo
						{
							DataSource = spatialInfo.DataSource,
							Fields = spatialInfo.Fields.Where((Field riskField) => string.Equals(riskField.Name, relatedClassName, StringComparison.OrdinalIgnoreCase)).ToList()
						});
					}
				}
				string targetClassPath = string.Empty;
				Envelope bufferExtent = null;
				Dictionary<string, Geometry> matchedInputAssetIds = null;
				int extentRect = await AssetModule.GetActiveMapView().GetExtentRectAsync();
				// The default tolerance scales with the map view's extent and adds 2. For linear
				// analysis with a known unit size, the tolerance is instead converted to the
				// target's map units and rounded up. For example, a tolerance of 10 and an extent
				// value of 5 give 52, while a tolerance of 10 with 0.3048 metres per unit gives
				// ceil(32.8) = 33.
				int nProxim = item.ProjimityTolerance * extentRect + 2;
				if (item.Linear == 1 && assetScope.TargetMetersPerUnit > 0.0)
				{
					nProxim = (int)Math.Ceiling((double)item.ProjimityTolerance / assetScope.TargetMetersPerUnit);
				}
				// Non-linear analysis writes the scoped geometries to a temporary class and
				// buffers around it. Linear analysis reads the target source directly, so it has
				// no buffer extent, and the matched-ID map stays null.
				if (item.Linear != 1)
				{
					Dictionary<string, Geometry> targetGeometryByAssetId = MakeTargetGeometryByAssetId(assetIdField, assetScope);
					// An empty geometry map would give an empty buffer, so this stops here with
					// the field and scope in the message.
					if (targetGeometryByAssetId.Count == 0)
					{
						throw new InvalidOperationException("Asset ID field '" + assetIdField + "' did not resolve to any geometries in " + operationName + " scope '" + assetScope.Scope.ToString() + "'.");
					}
					targetClassPath = WriteAssetGeometriesToTemporaryFile(targetGeometryByAssetId, "Asset");
					bufferExtent = MakeBufferExtent(targetClassPath, nProxim, operationName);
					matchedInputAssetIds = MapGeometriesToAssetIDs(inputDataSources, nProxim, bufferExtent, targetGeometryByAssetId);
				}
				else
				{
					targetClassPath = assetScope.TargetSource;
				}
				ArcGISExtent extent = await Task.Run(() => MapEnergyPipeline.GetLyrExtent(item.ProjectGISLayer.Filename, item.ProjectGISLayer.FeatureClassName, item.GISRisk.GeoDB));
				return new SpatialAnalysisContext
				{
					SpatialInfo = spatialInfo,
					InputDataSources = inputDataSources,
					TargetClassPath = targetClassPath,
					AssetIDField = assetIdField,
					BufferExtent = bufferExtent,
					ProjectSpatialRef = item.ProjectGISLayer.GetSpatialRef(),
					ProjectSpatialRefBuffer = item.ProjectGISLayer.GetSpatialRefBuffer(),
					ColumnNameAndTypesForOutput = item.GISRisk.Fields.Select((Field riskField) => new Column(riskField.Name, riskField.FieldType.ToString())).ToList(),
					LayerExtent = extent,
					LinearColors = spatialInfo.Colors,
					UseLinear = item.Linear == 1,
					TargetMetersPerUnit = assetScope.TargetMetersPerUnit,
					AllowedTargetAssetIds = assetScope.AssetIdsByObjectId.Values.Where((string assetId) => !string.IsNullOrWhiteSpace(assetId)).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
					MatchedInputAssetIdsByTarget = matchedInputAssetIds,
					UseMatchedInputAssetIds = (matchedInputAssetIds != null),
					ProximityTolerance = item.ProjimityTolerance
				};
			});
		}

		/// <summary>
		/// Runs Select with the where clause into outputPath. InputPath and TemporaryPath both
		/// point at that output, so the same path is what gets deleted later.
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
		/// Rows with a blank asset ID are left out, so the map can hold fewer entries than the
		/// class has rows.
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
		/// A blank field name returns an empty map without opening the geodatabase. Values are kept
		/// as stored, including nulls.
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
		/// Delete failures are ignored so cleanup never replaces the caller's own result or
		/// exception. CancellationToken.None lets cleanup run even after the work was cancelled.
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

		/// <summary>
		/// Builds one line holding the error code, the cancel flag, the parameters and the
		/// messages, each joined by " | ". A null result reports "unavailable" and "no". Blank
		/// messages are dropped.
		/// </summary>
		private static string BuildGeoprocessingFailureMessage(string operation, IGPResult result, IEnumerable<string> parameters)
		{
			string errorCode = ((result == null) ? "unavailable" : result.ErrorCode.ToString(CultureInfo.InvariantCulture));
			List<string> messages = result?.Messages?.Select((IGPMessage message) => message?.Text)
				.Where((string message) => !string.IsNullOrWhiteSpace(message))
				.ToList() ?? new List<string>();
			string text2 = string.Join(" | ", parameters ?? Enumerable.Empty<string>());
			string text3 = ((messages.Count > 0) ? string.Join(" | ", messages) : "ArcGIS returned no message text.");
			return operation + " failed. ArcGIS error code: " + errorCode + ". Cancelled: " + ((result != null && result.IsCanceled) ? "yes" : "no") + ". Parameters: " + text2 + ". Messages: " + text3;
		}

		/// <summary>
		/// Each operator is analysed as a single pass. Crossings are then scored qualitatively,
		/// with the asset-ID field keying the result.
		/// </summary>
		private static async Task<Dictionary<string, SpatialFeature>> GetCrossingAssetsBatchedAsync(BackgroundWorker worker, DoWorkEventArgs e, AssetScopeSnapshot assetScope, string assetIdField, COFItemInfo item)
		{
			worker?.ReportProgress(0, "Preparing asset scope for intersection...");
			SpatialAnalysisContext preparedContext = await PrepareSpatialAnalysisContextAsync(assetScope, item, "intersection");
			worker?.ReportProgress(0, "Preparing intersection operators...");
			await MapEnergyPipeline.LoadESOperators(new OperationInputs
			{
				DataSources = preparedContext.InputDataSources,
				UserDataSource = preparedContext.TargetClassPath,
				UserDataSourceSpatialRef = preparedContext.ProjectSpatialRef,
				OutputColumns = preparedContext.ColumnNameAndTypesForOutput,
				DataSourceBufferExtent = preparedContext.BufferExtent,
				UserDataSourceSpatialRefBufferExtent = preparedContext.ProjectSpatialRefBuffer,
				LayerExtent = preparedContext.LayerExtent,
				UtilityType = preparedContext.SpatialInfo.EnergyPipelineTypeString
			});
			Dictionary<string, SpatialFeature> results = new Dictionary<string, SpatialFeature>();
			foreach (KeyValuePair<string, SFBOperator> esOperator in MapEnergyPipeline.ESOperators)
			{
				esOperator.Value.pEnergyOut = await MapEnergyPipeline.SpatialAnalysis(preparedContext.SpatialInfo.EnergyPipelineTypeInt, esOperator.Value, null, new List<Column>(), single: true);
			}
			results = PTCSpatialOperations.ProcessCrossings(MapEnergyPipeline.ESOperators, MapEnergyPipeline.OutputColumns, preparedContext.LinearColors, isQualitative: true, preparedContext.UseLinear, worker, assetIdField);
			worker?.ReportProgress(0, $"Processed {results.Count} assets for intersection");
			return results;
		}

		/// <summary>
		/// Each operator is run against each input source. When matched IDs exist, only inputs that
		/// IsDifferentAsset accepts are analysed.
		/// </summary>
		private static async Task<Dictionary<string, SpatialFeature>> GetProximityAssetsBatchedAsync(BackgroundWorker worker, DoWorkEventArgs e, AssetScopeSnapshot assetScope, string assetIdField, COFItemInfo item)
		{
			worker?.ReportProgress(0, "Checking for nearby assets...");
			SpatialAnalysisContext preparedContext = await PrepareSpatialAnalysisContextAsync(assetScope, item, "proximity");
			worker?.ReportProgress(0, "Preparing proximity operators...");
			await MapEnergyPipeline.LoadESOperators(new OperationInputs
			{
				DataSources = preparedContext.InputDataSources,
				UserDataSource = preparedContext.TargetClassPath,
				UserDataSourceSpatialRef = preparedContext.ProjectSpatialRef,
				OutputColumns = preparedContext.ColumnNameAndTypesForOutput,
				DataSourceBufferExtent = preparedContext.BufferExtent,
				UserDataSourceSpatialRefBufferExtent = preparedContext.ProjectSpatialRefBuffer,
				LayerExtent = preparedContext.LayerExtent,
				UtilityType = preparedContext.SpatialInfo.EnergyPipelineTypeString
			});
			Dictionary<string, SpatialFeature> results = new Dictionary<string, SpatialFeature>();
			foreach (KeyValuePair<string, SFBOperator> esOperator in MapEnergyPipeline.ESOperators)
			{
				foreach (RiskAnalysisDataInfo dataSource in preparedContext.InputDataSources)
				{
					if (preparedContext.UseMatchedInputAssetIds && !IsDifferentAsset(esOperator.Value.Cluster.InputFeature.Item1, preparedContext.MatchedInputAssetIdsByTarget))
					{
						continue;
					}
					IEnumerable<Tuple<List<LineSegment>, List<string>>> source = esOperator.Value.MakeSpatialQuery(MapEnergyPipeline.MakeSpatialQuery(dataSource.DataSource));
					if (preparedContext.UseLinear)
					{
						// The linear window runs from the start of two years back to the start of
						// the previous day.
						Interval buffInterval = new Interval(Day.GetStart(Days.PastYears(2)), Day.GetStart(Days.PreviousDay(DateTime.Now)));
						Days.TryGetDays(out var allDays);
						// The matrix has one row per day plus 8 more, and one column per operator.
						Matrix2D finalMatrix = new Matrix2D(allDays.Count + 8, MapEnergyPipeline.ESOperators.Count);
						List<string> names = source.Select((Tuple<List<LineSegment>, List<string>> tuple) => (tuple.Item2[0]?.ToString()) ?? preparedContext.SpatialInfo.EnergyPipelineTypeString).ToList();
						await esOperator.Value.ComputeIntermediateLinear(source.ToList(), LineStatus.Total, buffInterval, Days.GetRecentDays(DateTime.Now), allDays, CyneTra.Core.Analysis.Functions.SummaryFunction, Days.GetTestPressures().ToList(), Days.GetOperatingPressures().ToList(), 2.0, 1.0, null, 0, 0, finalMatrix, esOperator.Key);
						string json = Matrix2D.ToJSONProximPrecomputed(finalMatrix);
						esOperator.Value.pEnergyOut = await MapEnergyPipeline.SpatialAnalysis(preparedContext.SpatialInfo.EnergyPipelineTypeInt, esOperator.Value, json, names, single: false);
					}
					else
					{
						// This branch runs only when Linear is not 1, which is the case where the
						// matched target map is built during preparation. The count below reads
						// that map.
						var (nNumPoints, _) = await esOperator.Value.CheckFeatureCount(preparedContext.SpatialInfo.EnergyPipelineTypeInt, Functions.NumPointsFunction, MapEnergyPipeline.UTMMetric);
						esOperator.Value.pEnergyOut = await MapEnergyPipeline.SpatialAnalysis(preparedContext.SpatialInfo.EnergyPipelineTypeInt, esOperator.Value, null, new List<Column>());
						List<FeatureInfo> multipointSegments = new List<FeatureInfo>();
						List<double> assetCounts = new List<double>() { preparedContext.MatchedInputAssetIdsByTarget.Count };
						List<FeatureInfo> featureInfos = multipointSegments;
						List<string> segmentNames = new List<string>() { string.Empty };
						var (pLineOutput, _) = await esOperator.Value.ComputeIntermediate(nNumPoints, multipointSegments, assetCounts, Days.GetTestPressures().ToList(), Days.GetOperatingPressures().ToList(), out string _, preparedContext.SpatialInfo.EnergyPipelineTypeString, null, new List<Column>(), Days.PastDays(2), dataSource.DataSource, dataSource.Fields, featureInfos, segmentNames);
						// The proximity features are appended to the analysis output rather than
						// replacing it.
						esOperator.Value.pEnergyOut.FeatureCollection.Features.AddRange(pLineOutput.FeatureCollection.Features);
						await esOperator.Value.ComputeEndAttributes(dataSource.Fields.Select((Field field) => field.Name));
					}
				}
			}
			// Unlike crossings, proximity results are scored non-qualitatively.
			results = PTCSpatialOperations.ProcessCrossings(MapEnergyPipeline.ESOperators, MapEnergyPipeline.OutputColumns, preparedContext.LinearColors, isQualitative: false, preparedContext.UseLinear, worker, assetIdField);
			worker?.ReportProgress(0, $"Processed {results.Count} assets for proximity");
			return results;
		}

		/// <summary>
		/// Returns the name of the first class, in the item's class order, whose same-named
		/// selection contains the asset. Names are matched case-sensitively. It returns an empty
		/// string when nothing matches or the item is null.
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
		/// Returns the first class whose same-named query contains the asset, in the item's class
		/// order. It returns an empty string when nothing matches or the item is null.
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
