/*
 * Finds, for each asset in a risk scope, the features of another layer that lie near it or cross
 * it, and records a count, a distance and joined field values per asset ID. The main path builds a
 * spatial context and, where needed, copies filtered target and near inputs into the project's
 * default geodatabase under run-unique names. It then runs Generate Near Table once for all
 * assets, reads the table back on the ArcGIS worker thread, aggregates the matches and deletes the
 * temporary data in a finally block. A BackgroundWorker and its DoWorkEventArgs carry progress and
 * cancellation through each step, and geoprocessing events are relayed to one shared token source.
 * Two feature-by-feature helpers instead search the asset layer, or its selection, around one
 * geometry and fold the hits into a caller-supplied dictionary. ScoringInputDiagnostic stores a
 * code, a path, an expected value and an actual value in an exception's Data, so a catcher can
 * read them back.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyneTra.AssetModule.Utl;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        /// <summary>
        /// Batched proximity for one COF item, keyed by asset ID. It prepares the inputs, runs one
        /// near-table tool call and turns the rows into per-asset results. An empty scope, an empty
        /// near layer or a pending cancel returns an empty dictionary without touching the
        /// geodatabase. A missing default geodatabase, an unusable linear unit or a failed tool
        /// call throws instead.
        /// </summary>
        private static async Task<Dictionary<string, SpatialFeature>> CalculateProximityAsync(BackgroundWorker worker,
                                                                                               DoWorkEventArgs e,
                                                                                               AssetScopeSnapshot assetScope,
                                                                                               string assetIdField,
                                                                                               COFItemInfo item)
        {
            // The context supplies the scoped assets, the near-layer source, its where clause and
            // the object-ID maps that every later step relies on.
            SpatialAnalysisContext context = await PrepareSpatialAnalysisContextAsync(assetScope, item, "Proximity");
            // Keys ignore case, so asset IDs that differ only in letter case end up in the same
            // entry.
            var results = new Dictionary<string, SpatialFeature>(StringComparer.OrdinalIgnoreCase);
            if (context.AssetScope.Count < 1L || context.JoinCount < 1L || IsCancellationPending(worker, e))
            {
                return results;
            }

            // The "N" format gives 32 hex digits with no hyphens. The names therefore stay valid
            // geodatabase dataset names and cannot collide with another run's leftovers.
            string runId = Guid.NewGuid().ToString("N");
            string targetName = "CyveVelProximityTarget_" + runId;
            string nearName = "CyveVelProximityNear_" + runId;
            string outputName = "CyveVelProximity_" + runId;
            string defaultGeodatabasePath = Project.Current?.DefaultGeodatabasePath;
            if (string.IsNullOrWhiteSpace(defaultGeodatabasePath))
            {
                throw new InvalidOperationException("The current ArcGIS project does not have a default geodatabase for the Proximity calculation.");
            }

            string targetPath = Path.Combine(defaultGeodatabasePath, targetName);
            string nearPath = Path.Combine(defaultGeodatabasePath, nearName);
            string outputPath = Path.Combine(defaultGeodatabasePath, outputName);
            Stopwatch stopwatch = Stopwatch.StartNew();
            long matchCount = 0L;
            // These default to the unfiltered sources. They are replaced only when a filtered copy
            // is made, and the finally block deletes whichever input ends up here.
            var targetInput = new PreparedSpatialInput { InputPath = context.AssetScope.TargetSource };
            var nearInput = new PreparedSpatialInput { InputPath = context.JoinSource };
            // These maps turn the tool's IN_FID and NEAR_FID back into asset IDs and joined
            // values. They must match the datasets actually passed to the tool, which is why they
            // are re-read when a copy replaces a source.
            Dictionary<long, string> assetIdsByObjectId = context.AssetScope.AssetIdsByObjectId;
            Dictionary<long, object> joinValuesByObjectId = context.JoinValuesByObjectId;
            // With a field, every near feature within the radius is kept ("ALL") so its values can
            // be collected. Without one, only the closest feature per asset is needed ("CLOSEST").
            bool fieldBased = !string.IsNullOrWhiteSpace(item.FieldName);
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // With no registration info, the enum's default value is used as the system unit.
            AssetUnitType systemUnitType = assetRegInfo?.DefaultAssetUnitType ?? default;
            // PLANAR distances come out in the target layer's linear unit, so a finite, positive
            // meters-per-unit factor is required to convert them. NaN, infinity, zero or a
            // negative factor stops the run here.
            if (!double.IsFinite(context.AssetScope.TargetMetersPerUnit) || context.AssetScope.TargetMetersPerUnit <= 0d)
            {
                throw new InvalidOperationException("The active asset layer must use a projected coordinate system with a valid linear unit for Proximity calculations.");
            }

            // The search radius is built from MaxDistance, which is expressed in the system unit,
            // so the tool ignores features beyond it.
            string searchRadius = FormatProximitySearchRadius(item.MaxDistance, systemUnitType);
            // One token source serves every tool call in this run. HandleGeoprocessingEvent
            // cancels it when the worker asks to stop, which also aborts a tool that is still
            // running.
            using (var cancellation = new CancellationTokenSource())
            {
                void OnGeoprocessingEvent(string eventName, object eventArgs) =>
                    HandleGeoprocessingEvent(worker, e, cancellation, eventName, eventArgs);

                try
                {
                    // The scoped assets are copied with an object-ID where clause, passing 900 to
                    // the clause builder. The asset IDs are then read from the copy, so IN_FID
                    // values refer to the copy's own object IDs.
                    if (context.AssetScope.RequiresFilteredTarget)
                    {
                        ReportProgress(worker, "Preparing scoped Proximity assets for " + item.Name + "...", 0);
                        targetInput = await PrepareFilteredSpatialInputAsync(context.AssetScope.TargetSource,
                                                                             targetPath,
                                                                             BuildObjectIdWhereClause(context.AssetScope.ObjectIdField, context.AssetScope.ObjectIds, 900),
                                                                             "scoped Proximity asset input for '" + item.Name + "'",
                                                                             cancellation.Token,
                                                                             OnGeoprocessingEvent);
                        assetIdsByObjectId = await ReadAssetIdsByObjectIdAsync(defaultGeodatabasePath, targetName, assetIdField);
                    }

                    // The near layer is copied only when the context carries a where clause to
                    // apply. Joined values are re-read from the copy only in field mode, because
                    // closest mode never looks them up.
                    if (context.RequiresFilteredJoin)
                    {
                        ReportProgress(worker, "Preparing filtered Proximity layer for " + item.Name + "...", 0);
                        nearInput = await PrepareFilteredSpatialInputAsync(context.JoinSource,
                                                                           nearPath,
                                                                           context.JoinWhereClause,
                                                                           "filtered Proximity layer '" + item.LayerName + "'",
                                                                           cancellation.Token,
                                                                           OnGeoprocessingEvent);
                        if (fieldBased)
                        {
                            joinValuesByObjectId = await ReadValuesByObjectIdAsync(defaultGeodatabasePath, nearName, item.FieldName);
                        }
                    }

                    // The steps claim progress bands: 0 while preparing, 25 to 90 while the tool
                    // runs (see HandleGeoprocessingEvent), and 90 while reading.
                    ReportProgress(worker, "Calculating Proximity distances for " + item.Name + "...", 25);
                    // Tool arguments in order: input features, near features, output table, search
                    // radius, no location fields, no angle field, ALL or CLOSEST, a closest count
                    // of 0 and planar distance measurement.
                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(targetInput.InputPath,
                                                                                    nearInput.InputPath,
                                                                                    outputPath,
                                                                                    searchRadius,
                                                                                    "NO_LOCATION",
                                                                                    "NO_ANGLE",
                                                                                    fieldBased ? "ALL" : "CLOSEST",
                                                                                    0,
                                                                                    "PLANAR");
                    IGPResult result = await Geoprocessing.ExecuteToolAsync("analysis.GenerateNearTable",
                                                                            parameters,
                                                                            null,
                                                                            cancellation.Token,
                                                                            OnGeoprocessingEvent,
                                                                            GPExecuteToolFlags.InheritGPOptions);
                    // A failed result throws with a message that includes the parameters. The
                    // finally block still runs, so any temporary data is removed.
                    if (result.IsFailed)
                    {
                        throw new InvalidOperationException(BuildGeoprocessingFailureMessage("The batched Proximity Generate Near Table for '" + item.Name + "'", result, parameters));
                    }

                    ReportProgress(worker, "Reading Proximity results for " + item.Name + "...", 90);
                    // The output table is read inside QueuedTask.Run because ArcGIS core data
                    // access has to run on its worker thread.
                    List<(string, double, object)> matches = await QueuedTask.Run(() =>
                        ReadProximityMatches(defaultGeodatabasePath,
                                             outputName,
                                             assetIdsByObjectId,
                                             joinValuesByObjectId,
                                             fieldBased,
                                             context,
                                             systemUnitType));
                    // Recorded before returning so the trace line in finally can report the number
                    // of matches.
                    matchCount = matches.Count;
                    // The aggregated value is computed first and the finally block runs
                    // afterwards, so cleanup never sees partial results from this call.
                    return AggregateProximityMatches(matches, fieldBased, item.MaxDistance);
                }
                finally
                {
                    // Runs on success, on failure and on cancellation alike, so the timing trace
                    // and progress reset always happen.
                    stopwatch.Stop();
                    ResetProgress(worker);
                    Trace.WriteLine("CyveVel Proximity Generate Near Table '" + item.Name + "': " +
                                    context.AssetScope.Count.ToString(CultureInfo.InvariantCulture) + " target assets, " +
                                    context.JoinCount.ToString(CultureInfo.InvariantCulture) + " near features, " +
                                    matchCount.ToString(CultureInfo.InvariantCulture) + " matches, " +
                                    stopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) + " ms.");
                    // Deleting the output table runs with CancellationToken.None so it still
                    // happens after a cancel. Any error, for example when the table was never
                    // created, is swallowed so the input cleanup below still runs.
                    try
                    {
                        await Geoprocessing.ExecuteToolAsync("management.Delete",
                                                             Geoprocessing.MakeValueArray(outputPath),
                                                             null,
                                                             CancellationToken.None,
                                                             null,
                                                             GPExecuteToolFlags.InheritGPOptions);
                    }
                    catch
                    {
                    }

                    // Both prepared inputs are handed on for deletion, the near input first and
                    // the target input second.
                    await DeleteSpatialInputAsync(nearInput);
                    await DeleteSpatialInputAsync(targetInput);
                }
            }
        }

        /// <summary>
        /// A tool event checks the worker: a pending cancel cancels the running tool through its
        /// token, and progress events move the status bar.
        /// </summary>
        private static void HandleGeoprocessingEvent(BackgroundWorker worker, DoWorkEventArgs e, CancellationTokenSource cancellation, string eventName, object eventArgs)
        {
            // When a cancel is pending, the token is cancelled at most once and the event is not
            // treated as progress.
            if (IsCancellationPending(worker, e))
            {
                if (!cancellation.IsCancellationRequested)
                    cancellation.Cancel();
                return;
            }
            // Tool progress from 0 to 100 is mapped into the 25 to 90 band with integer division.
            // For example, 50 gives 25 + 3250 / 100 = 25 + 32 = 57, and 100 gives exactly 90. The
            // current status message is kept.
            if (eventName == "OnProgressPos" && eventArgs is int nPercent)
                ReportProgress(worker, frmCreateProgressStatus.GetInstance()?.StatusInfo?.Message, 25 + nPercent * 65 / 100);
        }

        /// <summary>
        /// Reads the Generate Near Table output: each row's IN_FID is mapped to its asset ID and its
        /// NEAR_FID to the joined value, and NEAR_DIST is converted from the asset layer's unit to
        /// the system unit. Rows whose target is outside the scope are skipped.
        /// </summary>
        private static List<(string, double, object)> ReadProximityMatches(string geodatabasePath,
                                                                            string tableName,
                                                                            Dictionary<long, string> assetIdsByObjectId,
                                                                            Dictionary<long, object> joinValuesByObjectId,
                                                                            bool fieldBased,
                                                                            SpatialAnalysisContext context,
                                                                            AssetUnitType systemUnitType)
        {
            // A list rather than a dictionary, because in field mode one asset can have many rows,
            // one per near feature.
            var matches = new List<(string, double, object)>();
            using var geodatabase = new ArcGIS.Core.Data.Geodatabase(new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(geodatabasePath)));
            using var table = geodatabase.OpenDataset<ArcGIS.Core.Data.Table>(tableName);
            using var definition = table.GetDefinition();
            int nInField = definition.FindField("IN_FID");
            int nNearField = definition.FindField("NEAR_FID");
            int nDistanceField = definition.FindField("NEAR_DIST");
            // All three columns must exist. If any FindField returns -1, the table cannot be
            // interpreted and the method throws.
            if (nInField < 0 || nNearField < 0 || nDistanceField < 0)
                throw new InvalidOperationException("The Proximity near table '" + tableName + "' lacks IN_FID, NEAR_FID or NEAR_DIST.");
            using var cursor = table.Search();
            while (cursor.MoveNext())
            {
                using var row = cursor.Current;
                // IN_FID is the object ID of the target feature in the dataset given to the tool,
                // whether that is the source or its filtered copy.
                long nTargetId = Convert.ToInt64(row[nInField], CultureInfo.InvariantCulture);
                if (!assetIdsByObjectId.TryGetValue(nTargetId, out string assetId))
                    continue;
                object value = null;
                if (fieldBased)
                    joinValuesByObjectId?.TryGetValue(Convert.ToInt64(row[nNearField], CultureInfo.InvariantCulture), out value);
                // Each row's NEAR_DIST is converted using the target layer's meters-per-unit
                // factor and the system unit.
                double rDistance = ConvertProximityDistanceToSystemUnit(Convert.ToDouble(row[nDistanceField], CultureInfo.InvariantCulture),
                                                                        context.AssetScope.TargetMetersPerUnit,
                                                                        systemUnitType);
                matches.Add((assetId, rDistance, value));
            }
            return matches;
        }
    }

    /// <summary>
    /// Structured detail about a bad scoring input. It is attached to an exception rather than
    /// thrown itself, so any exception type can carry it.
    /// </summary>
    public sealed class ScoringInputDiagnostic
    {
        /// <summary>
        /// Builds a JSON-path-like address. A name that starts with a letter or underscore and
        /// holds only letters, digits or underscores is joined with a dot, so "risk_1" under "$"
        /// gives "$.risk_1". Any other name, such as "2nd" or one with a space, is JSON-quoted in
        /// brackets, giving "$[\"2nd\"]". An empty name takes the bracket form.
        /// </summary>
        internal static string PropertyPath(string parent, string name) =>
            name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') &&
                       name.All(c => char.IsLetterOrDigit(c) || c == '_')
                ? parent + "." + name
                : parent + "[" + JsonSerializer.Serialize(name) + "]";

        /// <summary>
        /// Returns the same exception it was given, so a caller can write throw Attach(new
        /// SomeException(...), ...). Calling it again on the same exception replaces the earlier
        /// diagnostic, because the key is the type itself.
        /// </summary>
        internal static TException Attach<TException>(TException exception,
                                                      string code,
                                                      string path,
                                                      string expected,
                                                      string actual,
                                                      string? hint = null)
                                                      where TException : Exception
        {
            // The Type object is the Data key, so it cannot clash with string keys other code puts
            // in Data.
            exception.Data[typeof(ScoringInputDiagnostic)] = new ScoringInputDiagnostic
            {
                Code = code,
                Path = path,
                Expected = expected,
                Actual = actual,
                Hint = hint
            };
            return exception;
        }

        /// <summary>
        /// Returns null when no diagnostic was attached, or when the entry under that key is of
        /// some other type.
        /// </summary>
        public static ScoringInputDiagnostic? Get(Exception exception) =>
                                            exception.Data[typeof(ScoringInputDiagnostic)] as ScoringInputDiagnostic;

        /// <summary>
        /// Names the kind of a value for the Actual field. A JsonElement reports its ValueKind,
        /// such as Number or String. The five listed CLR numeric types all become "number", and any
        /// other type, such as short, reports its type name.
        /// </summary>
        internal static string Describe(object? value) => value switch
        {
            null => "null",
            JsonElement element => element.ValueKind.ToString(),
            string => "string",
            bool => "Boolean",
            int or double or float or long or decimal => "number",
            _ => value.GetType().Name
        };

        public string Code { get; init; } = string.Empty;
        public string Path { get; init; } = string.Empty;
        public string Expected { get; init; } = string.Empty;
        public string Actual { get; init; } = string.Empty;
        public string? Hint { get; init; }
    }
}

// Members of RiskUtl that only RiskUtl.Repeat.cs holds (the rest of that file repeats this class).
namespace CyneTra.AssetModule.Risk
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Data;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::System.Windows.Forms;
    using global::ArcGIS.Desktop.Mapping;
    using global::ArcGIS.Core.Data;
    using global::ArcGIS.Desktop.Framework.Contracts;
    using global::ArcGIS.Desktop.Framework.Threading.Tasks;
    using global::ArcGIS.Desktop.Editing;
    using global::Newtonsoft.Json;
    using global::CyneTra.Core;
    using global::CyneTra.Core.Common;
    using global::CyneTra.Core.Info;
    using global::CyneTra.Core.Utl;
    using global::CyneTra.Core.Water;
    using global::CyneTra.Core.SWMM;
    using global::CyneTra.Core.Risk;
    using global::CyneTra.Core.Survey;
    using global::CyneTra.Application;
    using global::CyneTra.AssetModule.Utl;
    public partial class RiskUtl
    {
        /// <summary>
        /// Searches the assets within rDistance of one geometry and adds or updates each hit's
        /// entry in the shared dictionary. Entries persist across calls on the same dictionary, so
        /// repeated calls accumulate counts. It returns false only when no cursor could be made.
        /// </summary>
        private static async Task<bool> GetWithinDistanceAssetAsync(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, SpatialFeature> pProximityDictionary, ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, double rDistance, bool bFieldBased, dynamic pFieldValue = null)
        {
            RowCursor pCursor = null;
            Selection pSelection = null;
            long nSelectionCount = 0;

            // Layer selection must be read on the ArcGIS worker thread. A non-empty selection
            // limits the search to the selected assets, otherwise the whole layer is searched.
            await QueuedTask.Run(() =>
            {
                pSelection = pAssetLayer.GetSelection();
                nSelectionCount = pSelection.GetCount();
            });
            if (pSelection != null && nSelectionCount > 0)
            {
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, rDistance);                
            }
            else
            {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, rDistance, "");
            }
            
            if (pCursor == null)
                return false;

            int nValueFldIndex = -1;

            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    // A cancel marks the event args and leaves the loop, which ends only the
                    // queued lambda. The method still returns true with whatever was added so far.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    Feature feature = (Feature)pCursor.Current;
                    string sAssetID = "";
                    sAssetID = (string)feature[nAssetIDFldIndex];
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;
                    ArcGIS.Core.Geometry.Geometry pAssetGeometry = feature.GetShape();
                    // Any exception while handling one feature skips that feature, and the loop
                    // moves on to the next.
                    try { 
                        double rCurrentDistance = rDistance;
                        // In field mode every hit appends the passed field value to a list, so one
                        // asset can collect values from many calls. A new entry takes rDistance,
                        // the search radius, as its distance.
                        if (bFieldBased)
                        {
                            if (pProximityDictionary.ContainsKey(sAssetID))
                            {
                                pProximityDictionary[sAssetID].Count++;
                                if(pProximityDictionary[sAssetID].FeatureValue == null)
                                    pProximityDictionary[sAssetID].FeatureValue = new List<dynamic>();
                                ((List<dynamic>)pProximityDictionary[sAssetID].FeatureValue).Add(pFieldValue);
                            }
                            else
                            {
                                pProximityDictionary[sAssetID] = new SpatialFeature();
                                pProximityDictionary[sAssetID].Count = 1;
                                pProximityDictionary[sAssetID].Distance = rCurrentDistance;
                                pProximityDictionary[sAssetID].FeatureValue = new List<dynamic>();
                                ((List<dynamic>)pProximityDictionary[sAssetID].FeatureValue).Add(pFieldValue);
                            }
                        }
                        else
                        {
                            // When the spatial references share a name, the measured distance is
                            // capped at rDistance. Otherwise the asset geometry is projected into
                            // the search geometry's reference and measured without the cap.
                            if (pGeometry.SpatialReference.Name == pAssetGeometry.SpatialReference.Name)
                            {
                                rCurrentDistance = GeometryWrapper.GetDistance(pGeometry, pAssetGeometry);
                                if (rCurrentDistance > rDistance)
                                    rCurrentDistance = rDistance;
                            }
                            else
                            {
                                pAssetGeometry = ArcGIS.Core.Geometry.GeometryEngine.Instance.Project(pAssetGeometry, pGeometry.SpatialReference);
                                rCurrentDistance = ArcGIS.Core.Geometry.GeometryEngine.Instance.Distance(pGeometry, pAssetGeometry);
                            }
                            if (pProximityDictionary.ContainsKey(sAssetID))
                            {
                                pProximityDictionary[sAssetID].Count++;
                                // Only a strictly closer feature replaces the stored distance and
                                // value, so on a tie the first one seen is kept.
                                if (pProximityDictionary[sAssetID].Distance > rCurrentDistance)
                                {
                                    pProximityDictionary[sAssetID].Distance = rCurrentDistance;
                                    pProximityDictionary[sAssetID].FeatureValue = pFieldValue;
                                }
                            }
                            else
                            {
                                // New entries are rounded to three decimals, for example 12.34567
                                // becomes 12.346. Later, closer distances are stored unrounded.
                                pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = Math.Round( rCurrentDistance, 3), FeatureValue = pFieldValue});
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                }

            });
            return true;
        }
        /// <summary>
        /// The same pattern as GetWithinDistanceAssetAsync, but it keeps assets whose geometry
        /// intersects the given one and performs no cancellation check. Crossing assets count as
        /// distance 0 in closest mode. In field mode, Distance is left at its default.
        /// </summary>
        private static async Task<bool> GetCrossingAssetAsync(Dictionary<string, SpatialFeature> pProximityDictionary, ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, bool bFieldBased, dynamic pFieldValue = null)
        {
            RowCursor pCursor = null;
            Selection pSelection = null;
            long nSelectionCount = 0;

            await QueuedTask.Run(() =>
            {
                pSelection = pAssetLayer.GetSelection();
                nSelectionCount = pSelection.GetCount();
            });
            if (pSelection != null && nSelectionCount > 0)
            {
                // The spatial filter is Intersects with an empty where clause, applied to the
                // selection when one exists.
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, "", SpatialRelationship.Intersects);
            }
            else
            {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, "", SpatialRelationship.Intersects);
            }

            if (pCursor == null)
                return false;

            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    Feature feature = (Feature)pCursor.Current;
                    string sAssetID = "";
                    sAssetID = (string)feature[nAssetIDFldIndex];
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;
                    // In field mode each crossing appends the passed value to the asset's list and
                    // raises its count.
                    if (bFieldBased)
                    {
                        if (pProximityDictionary.ContainsKey(sAssetID))
                        {
                            pProximityDictionary[sAssetID].Count++;
                            if (pProximityDictionary[sAssetID].FeatureValue == null)
                                pProximityDictionary[sAssetID].FeatureValue = new List<dynamic>();
                            ((List<dynamic>)pProximityDictionary[sAssetID].FeatureValue).Add(pFieldValue);
                        }
                        else
                        {
                            pProximityDictionary[sAssetID] = new SpatialFeature();
                            pProximityDictionary[sAssetID].Count = 1;                            
                            pProximityDictionary[sAssetID].FeatureValue = new List<dynamic>();
                            ((List<dynamic>)pProximityDictionary[sAssetID].FeatureValue).Add(pFieldValue);
                        }
                    }
                    else
                    {
                        // In closest mode a repeat crossing only raises the count. The value from
                        // the first crossing is kept.
                        if (pProximityDictionary.ContainsKey(sAssetID))
                        {
                            pProximityDictionary[sAssetID].Count++;                            
                        }
                        else
                        {
                            pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = 0, FeatureValue = pFieldValue });
                        }
                    }
                }

            });
            return true;
        }
    }
}
