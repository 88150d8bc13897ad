/*
 * Computes per-asset LOF or COF totals by scanning the asset layer's rows and combining the saved
 * score dictionaries of each LOF/COF item, and upgrades stored risk analyses so that their
 * embedded LOF/COF items become separately saved items. CalculateTotalLOFCOF is the blocking entry
 * point: it hydrates the items, starts CalculateTotalLOFCOFAsync, and pumps Windows messages until
 * that task finishes. The async method reads geodatabase rows inside QueuedTask.Run, limits them
 * to the risk scope, and builds one RiskResult per unique asset ID. UpgradeAssetRiskDatabase walks
 * each asset type's risk files, loads each one with GetRiskInfo, and passes it to
 * AutoCreateCOFLOF. That method saves the embedded items and then clears them. Once all types are
 * processed, the database version is raised to 5.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        /// <summary>
        /// Pairs a loaded RiskInfo with an error message describing why loading did not succeed.
        /// </summary>
        private class RiskGroupingLoadResult
        {
            public CyneTra.Core.Risk.RiskInfo RiskInfo { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Holds the scope, the target source, the object-ID field, the unit scale, and the ID maps
        /// gathered for one asset layer under a risk scope.
        /// </summary>
        private sealed class AssetScopeSnapshot
        {
            public RiskScope Scope { get; set; }
            public string TargetSource { get; set; }
            public string ObjectIdField { get; set; }
            public double TargetMetersPerUnit { get; set; }
            public HashSet<long> ObjectIds { get; set; }
            public Dictionary<long, string> AssetIdsByObjectId { get; set; }
            public HashSet<string> TargetFieldNames { get; set; }
            /// <summary>
            /// Any scope other than AllAssets means the target data has to be filtered to the
            /// assets in scope.
            /// </summary>
            public bool RequiresFilteredTarget => Scope != RiskScope.AllAssets;
            /// <summary>
            /// Counts the entries in AssetIdsByObjectId, not in ObjectIds, and returns 0 when that
            /// map has not been set.
            /// </summary>
            public long Count => AssetIdsByObjectId?.Count ?? 0;
        }

        /// <summary>
        /// Combines an asset scope snapshot with a join layer, its source and where clause, and the
        /// joined values keyed by object ID.
        /// </summary>
        private sealed class SpatialAnalysisContext
        {
            public AssetScopeSnapshot AssetScope { get; set; }
            public FeatureLayer JoinLayer { get; set; }
            public string JoinSource { get; set; }
            public string JoinWhereClause { get; set; }
            public bool RequiresFilteredJoin { get; set; }
            public Dictionary<long, object> JoinValuesByObjectId { get; set; }
            public long JoinCount { get; set; }
        }

        private sealed partial class PreparedSpatialInput
        {
            /// <summary>
            /// Path of the data handed to the spatial step; TemporaryPath holds a separate path
            /// alongside it.
            /// </summary>
            public string InputPath { get; set; }
            public string TemporaryPath { get; set; }
        }

        #region Private Functions
        /// <summary>
        /// Returns null when there is no asset registry, no asset layer, or no items. Otherwise it
        /// returns a list that is empty when no rows are found. After a cancellation or an error
        /// inside the row loop, the list holds the rows gathered up to that point. Each entry
        /// carries the asset ID, its length (COF only), the combined total, and the per-item score
        /// slots.
        /// </summary>
        private static async Task<List<RiskResult>> CalculateTotalLOFCOFAsync(
            BackgroundWorker worker,
            DoWorkEventArgs e,
            List<COFItemInfo> pLOFCOFItems,
            RiskInfo pRiskInfo,
            bool bIsLOF = false,
            bool bUsePeakValue = false,
            int nAssetType = -1)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            if (pAssetReginfo == null)
                return null;

            // A negative type means the caller wants the asset type that is currently active in
            // the registry.
            if (nAssetType < 0)
                nAssetType = pAssetReginfo.GetActiveAssetType();

            // Classification is enforced on the items before any rows are read, so the result
            // dictionaries fetched later reflect it; the water flag is passed through unchanged.
            await EnforceClassificationAsync(pAssetReginfo.IsWater(), pLOFCOFItems, nAssetType);

            FeatureLayer assetlayer = AssetModule.GetAssetLayer(nAssetType);
            if (assetlayer == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not open asset data.");
                return null;
            }

            FeatureClassDefinition pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
            List<RiskResult> pRiskList = new List<RiskResult>();

            // The item count is checked only after the layer is opened and its definition is
            // fetched, so an empty item list still pays for those calls before returning null.
            int nTotalCOF = pLOFCOFItems.Count;
            if (nTotalCOF <= 0)
                return null;

            try
            {
                // Geodatabase cursors and field lookups in ArcGIS Pro have to run on its main CIM
                // thread, which is why all row access happens inside QueuedTask.Run.
                await QueuedTask.Run(async () =>
                {
                    // FindField returns -1 for a field that does not exist; in that case every row
                    // gets an empty ID and is skipped, which leaves the result list empty.
                    int nAssetIDField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).IDField);
                    int nLengthField = -1;
                    // A length is only looked up for COF runs. Lookup order: the mapped length
                    // field, then "Length", then "SHAPE_Length", then the definition's own length
                    // field. The first match wins.
                    if (!bIsLOF)
                    {
                        if (!string.IsNullOrEmpty(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField))
                        {
                            nLengthField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField);
                        }

                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("Length");

                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("SHAPE_Length");

                        // Any exception from the definition's length-field lookup is swallowed;
                        // nLengthField then stays -1 and every result gets a length of 0.
                        try
                        {
                            if (nLengthField < 0)
                                nLengthField = pAssetDefinition.FindField(pAssetDefinition.GetLengthField());
                        }
                        catch { }
                    }

                    HashSet<string> pAssetList = null;
                    int nCount = 0;

                    RowCursor pAssetCursor;
                    // With a non-empty layer selection, only the selected rows are read and nCount
                    // is the selection size. With no selection, the whole layer is read.
                    if (pRiskInfo.RiskScope == RiskScope.Selection)
                    {
                        long nSelectionCount = 0;
                        Selection pSelection = assetlayer.GetSelection();
                        nSelectionCount = pSelection.GetCount();
                        if (pSelection != null && nSelectionCount > 0)
                        {
                            pAssetCursor = await LayerWrapper.Search(pSelection, true);
                            nCount = (int)nSelectionCount;
                        }
                        else
                        {
                            pAssetCursor = await LayerWrapper.Search(assetlayer);
                            nCount = (int)await LayerWrapper.GetCount(assetlayer);
                        }
                    }
                    else
                    {
                        // For saved selections and saved queries, the whole layer is scanned and
                        // rows are later filtered against pAssetList. If the named selection or
                        // query is not found, pAssetList stays null and every asset is processed.
                        if (pRiskInfo.RiskScope == RiskScope.SavedSelection)
                        {
                            SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRiskInfo.SavedSelection);
                            if (pSelInfo != null)
                            {
                                pAssetList = pSelInfo.GetAssetIDs(nAssetType);
                            }
                        }
                        else if (pRiskInfo.RiskScope == RiskScope.SavedQuery)
                        {
                            QueryInfo pDataInfo = AssetService.GetInstance().GetQueryInfo(pRiskInfo.SavedQuery);
                            if (pDataInfo != null)
                            {
                                pAssetList = await AssetModule.GetNestedQueryIDSet(pDataInfo, "");
                            }
                        }

                        // nCount here is the full layer count, even when pAssetList will drop most
                        // rows, so progress reflects rows scanned rather than results produced.
                        pAssetCursor = await LayerWrapper.Search(assetlayer);
                        nCount = (int)await LayerWrapper.GetCount(assetlayer);
                    }

                    // Returning here leaves pRiskList empty; the caller receives an empty list,
                    // not null.
                    if (pAssetCursor == null || nCount < 1)
                    {
                        pAssetCursor?.Dispose();
                        return;
                    }

                    // Index k holds the score dictionary of pLOFCOFItems[k], so the position of
                    // each item fixes which LOF/COF slot it fills. A null dictionary is tolerated
                    // and scores 0.
                    Dictionary<string, COFResult>[] pResultDict = new Dictionary<string, COFResult>[nTotalCOF];
                    for (int i = 0; i < pLOFCOFItems.Count; i++)
                    {
                        pResultDict[i] = pLOFCOFItems[i].GetResultDict();
                    }

                    int nCounter = 0;

                    // Duplicate IDs are dropped without regard to case, so "A1" and "a1" produce a
                    // single result taken from whichever row comes first.
                    HashSet<string> pSeenAssetIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    using (pAssetCursor)
                    while (pAssetCursor.MoveNext())
                    {
                        // A cancellation exits the lambda; the results added so far stay in
                        // pRiskList and are returned.
                        if (IsCancellationPending(worker, e))
                        {
                            return;
                        }

                        // The percentage is computed before the increment and uses integer
                        // division. With nCount 200, the 51st row (nCounter 50) reports 25.
                        // Skipped rows still advance the counter.
                        ReportProgress(worker, "Calculating " + (bIsLOF ? "LOF" : "COF") + "...", 100 * nCounter / nCount);
                        nCounter++;

                        Row pRow = pAssetCursor.Current;

                        string sID = "";
                        if (nAssetIDField > -1)
                            sID = Convert.ToString(pRow[nAssetIDField]);

                        if (string.IsNullOrWhiteSpace(sID))
                            continue;

                        // The ID is trimmed after the blank check, and the trimmed value is what
                        // gets matched against the scope set, the duplicate set, and the score
                        // dictionaries.
                        sID = sID.Trim();

                        if (pAssetList != null && !pAssetList.Contains(sID))
                            continue;

                        if (!pSeenAssetIDs.Add(sID))
                            continue;

                        // Length stays 0 when no length field was found or when this is an LOF
                        // run.
                        double rLength = 0;
                        if (nLengthField > -1)
                        {
                            rLength = StringHandling.DBObj2Dbl(pRow[nLengthField]);
                        }

                        RiskResult pRiskResult = new RiskResult();
                        pRiskResult.AssetId = sID;
                        pRiskResult.Length = rLength;

                        // i runs from 1 so it lines up with the 1-based slot names; an asset
                        // missing from an item's dictionary scores 0 for that item.
                        for (int i = 1; i <= pLOFCOFItems.Count; i++)
                        {
                            float rCOF = 0;
                            if (pResultDict[i - 1] != null && pResultDict[i - 1].ContainsKey(pRiskResult.AssetId))
                            {
                                rCOF = pResultDict[i - 1][pRiskResult.AssetId].Score;
                            }

                            // In sum mode the scores are added; in peak mode the largest is kept.
                            // For item scores 2, 5 and 3, the sum mode gives 10 and the peak mode
                            // gives 5. The peak starts from the new RiskResult's initial total.
                            if (bIsLOF)
                            {
                                if (bUsePeakValue)
                                {
                                    if (pRiskResult.TotalLOF < rCOF) pRiskResult.TotalLOF = rCOF;
                                }
                                else
                                {
                                    pRiskResult.TotalLOF += rCOF;
                                }
                            }
                            else
                            {
                                if (bUsePeakValue)
                                {
                                    if (pRiskResult.COF < rCOF) pRiskResult.COF = rCOF;
                                }
                                else
                                {
                                    pRiskResult.COF += rCOF;
                                }
                            }

                            // Each item's own score also goes into its numbered slot. LOF has
                            // slots 1 to 40 and COF has slots 1 to 60. Items beyond those counts
                            // still count toward the total but have no slot of their own.
                            if (bIsLOF)
                                switch (i)
                                {
                                    case 1: pRiskResult.LOF1 = rCOF; break;
                                    case 2: pRiskResult.LOF2 = rCOF; break;
                                    case 3: pRiskResult.LOF3 = rCOF; break;
                                    case 4: pRiskResult.LOF4 = rCOF; break;
                                    case 5: pRiskResult.LOF5 = rCOF; break;
                                    case 6: pRiskResult.LOF6 = rCOF; break;
                                    case 7: pRiskResult.LOF7 = rCOF; break;
                                    case 8: pRiskResult.LOF8 = rCOF; break;
                                    case 9: pRiskResult.LOF9 = rCOF; break;
                                    case 10: pRiskResult.LOF10 = rCOF; break;
                                    case 11: pRiskResult.LOF11 = rCOF; break;
                                    case 12: pRiskResult.LOF12 = rCOF; break;
                                    case 13: pRiskResult.LOF13 = rCOF; break;
                                    case 14: pRiskResult.LOF14 = rCOF; break;
                                    case 15: pRiskResult.LOF15 = rCOF; break;
                                    case 16: pRiskResult.LOF16 = rCOF; break;
                                    case 17: pRiskResult.LOF17 = rCOF; break;
                                    case 18: pRiskResult.LOF18 = rCOF; break;
                                    case 19: pRiskResult.LOF19 = rCOF; break;
                                    case 20: pRiskResult.LOF20 = rCOF; break;
                                    case 21: pRiskResult.LOF21 = rCOF; break;
                                    case 22: pRiskResult.LOF22 = rCOF; break;
                                    case 23: pRiskResult.LOF23 = rCOF; break;
                                    case 24: pRiskResult.LOF24 = rCOF; break;
                                    case 25: pRiskResult.LOF25 = rCOF; break;
                                    case 26: pRiskResult.LOF26 = rCOF; break;
                                    case 27: pRiskResult.LOF27 = rCOF; break;
                                    case 28: pRiskResult.LOF28 = rCOF; break;
                                    case 29: pRiskResult.LOF29 = rCOF; break;
                                    case 30: pRiskResult.LOF30 = rCOF; break;
                                    case 31: pRiskResult.LOF31 = rCOF; break;
                                    case 32: pRiskResult.LOF32 = rCOF; break;
                                    case 33: pRiskResult.LOF33 = rCOF; break;
                                    case 34: pRiskResult.LOF34 = rCOF; break;
                                    case 35: pRiskResult.LOF35 = rCOF; break;
                                    case 36: pRiskResult.LOF36 = rCOF; break;
                                    case 37: pRiskResult.LOF37 = rCOF; break;
                                    case 38: pRiskResult.LOF38 = rCOF; break;
                                    case 39: pRiskResult.LOF39 = rCOF; break;
                                    case 40: pRiskResult.LOF40 = rCOF; break;
                                }
                            else
                                switch (i)
                                {
                                    case 1: pRiskResult.COF1 = rCOF; break;
                                    case 2: pRiskResult.COF2 = rCOF; break;
                                    case 3: pRiskResult.COF3 = rCOF; break;
                                    case 4: pRiskResult.COF4 = rCOF; break;
                                    case 5: pRiskResult.COF5 = rCOF; break;
                                    case 6: pRiskResult.COF6 = rCOF; break;
                                    case 7: pRiskResult.COF7 = rCOF; break;
                                    case 8: pRiskResult.COF8 = rCOF; break;
                                    case 9: pRiskResult.COF9 = rCOF; break;
                                    case 10: pRiskResult.COF10 = rCOF; break;
                                    case 11: pRiskResult.COF11 = rCOF; break;
                                    case 12: pRiskResult.COF12 = rCOF; break;
                                    case 13: pRiskResult.COF13 = rCOF; break;
                                    case 14: pRiskResult.COF14 = rCOF; break;
                                    case 15: pRiskResult.COF15 = rCOF; break;
                                    case 16: pRiskResult.COF16 = rCOF; break;
                                    case 17: pRiskResult.COF17 = rCOF; break;
                                    case 18: pRiskResult.COF18 = rCOF; break;
                                    case 19: pRiskResult.COF19 = rCOF; break;
                                    case 20: pRiskResult.COF20 = rCOF; break;
                                    case 21: pRiskResult.COF21 = rCOF; break;
                                    case 22: pRiskResult.COF22 = rCOF; break;
                                    case 23: pRiskResult.COF23 = rCOF; break;
                                    case 24: pRiskResult.COF24 = rCOF; break;
                                    case 25: pRiskResult.COF25 = rCOF; break;
                                    case 26: pRiskResult.COF26 = rCOF; break;
                                    case 27: pRiskResult.COF27 = rCOF; break;
                                    case 28: pRiskResult.COF28 = rCOF; break;
                                    case 29: pRiskResult.COF29 = rCOF; break;
                                    case 30: pRiskResult.COF30 = rCOF; break;
                                    case 31: pRiskResult.COF31 = rCOF; break;
                                    case 32: pRiskResult.COF32 = rCOF; break;
                                    case 33: pRiskResult.COF33 = rCOF; break;
                                    case 34: pRiskResult.COF34 = rCOF; break;
                                    case 35: pRiskResult.COF35 = rCOF; break;
                                    case 36: pRiskResult.COF36 = rCOF; break;
                                    case 37: pRiskResult.COF37 = rCOF; break;
                                    case 38: pRiskResult.COF38 = rCOF; break;
                                    case 39: pRiskResult.COF39 = rCOF; break;
                                    case 40: pRiskResult.COF40 = rCOF; break;
                                    case 41: pRiskResult.COF41 = rCOF; break;
                                    case 42: pRiskResult.COF42 = rCOF; break;
                                    case 43: pRiskResult.COF43 = rCOF; break;
                                    case 44: pRiskResult.COF44 = rCOF; break;
                                    case 45: pRiskResult.COF45 = rCOF; break;
                                    case 46: pRiskResult.COF46 = rCOF; break;
                                    case 47: pRiskResult.COF47 = rCOF; break;
                                    case 48: pRiskResult.COF48 = rCOF; break;
                                    case 49: pRiskResult.COF49 = rCOF; break;
                                    case 50: pRiskResult.COF50 = rCOF; break;
                                    case 51: pRiskResult.COF51 = rCOF; break;
                                    case 52: pRiskResult.COF52 = rCOF; break;
                                    case 53: pRiskResult.COF53 = rCOF; break;
                                    case 54: pRiskResult.COF54 = rCOF; break;
                                    case 55: pRiskResult.COF55 = rCOF; break;
                                    case 56: pRiskResult.COF56 = rCOF; break;
                                    case 57: pRiskResult.COF57 = rCOF; break;
                                    case 58: pRiskResult.COF58 = rCOF; break;
                                    case 59: pRiskResult.COF59 = rCOF; break;
                                    case 60: pRiskResult.COF60 = rCOF; break;
                                }
                        }

                        // A result is added only for a non-blank, in-scope ID that has not been
                        // seen before.
                        pRiskList.Add(pRiskResult);
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than rethrown, and the partially filled list
                // is still returned.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            return pRiskList;
        }

        /// <summary>
        /// Blocking wrapper around CalculateTotalLOFCOFAsync. It loads the items' results first,
        /// then waits for the task while keeping the Windows message loop running. It returns null
        /// on failure, and the wait cursor is always reset.
        /// </summary>
        public static List<RiskResult> CalculateTotalLOFCOF(
            BackgroundWorker worker,
            DoWorkEventArgs e,
            List<COFItemInfo> pLOFCOFItems,
            RiskInfo pRiskInfo,
            bool bIsLOF = false,
            bool bUsePeakValue = false,
            int nAssetType = -1)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Hydration must happen before the async run, because that run reads each item's
                // result dictionary.
                HydrateLOFCOFResults(pLOFCOFItems, bIsLOF, nAssetType);

                var calcTask = CalculateTotalLOFCOFAsync(
                    worker, e, pLOFCOFItems, pRiskInfo, bIsLOF, bUsePeakValue, nAssetType);

                // Waits in 100 ms slices and calls DoEvents between them, so window messages are
                // still handled while the calling thread blocks on the task.
                while (!calcTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // Exceptions thrown by the task come out of Wait or Result and land in the catch
                // below, which shows a warning and returns null.
                return calcTask.Result;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not calculate COF. " + ex.Message, MessageCategory.Warning);
                return null;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads the whole file, deserializes it as RiskInfo, and overwrites its Name with the file
        /// name without its extension: "Main.json" becomes "Main". A missing file or invalid JSON
        /// shows an error and returns null.
        /// </summary>
        public static RiskInfo GetRiskInfo(string sFile)
        {
            try
            {
                string sName = Path.GetFileNameWithoutExtension(sFile);
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string json = sr.ReadToEnd();
                    RiskInfo pRiskInfo = JsonConvert.DeserializeObject<RiskInfo>(json);
                    if (pRiskInfo != null) pRiskInfo.Name = sName;

                    return pRiskInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read risk data. " + sFile, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Converts a risk analysis that carries embedded LOF/COF items. Each named item is listed
        /// by name, and any item without a JSON file in its asset folder is rebuilt from the
        /// analysis's RiskResults and saved. The embedded items are then cleared, and the analysis
        /// is saved once if any name was listed.
        /// </summary>
        private static void AutoCreateCOFLOF(int nAssetType, RiskInfo pRiskInfo)
        {
            if (pRiskInfo == null)
                return;

            bool bChanged = false;
            // The LOF items are converted only when no LOFList exists yet; if one already exists,
            // the embedded items are cleared without being saved or listed.
            if (pRiskInfo.LOFItems != null && pRiskInfo.LOFItems.Count > 0)
            {
                if (pRiskInfo.LOFList == null)
                {
                    List<RiskResult> pRiskResults = pRiskInfo.RiskResults;
                    pRiskInfo.LOFList = new List<string>();

                    string sFolder = AssetService.GetInstance().GetAssetDataPath(nAssetType, AssetNameType.LOF, true);
                    for (int i = 1; i <= pRiskInfo.LOFItems.Count; i++)
                    {
                        COFItemInfo pItem = pRiskInfo.LOFItems[i - 1];

                        // Items that are null or unnamed are neither listed nor saved, and they do
                        // not set bChanged.
                        if (pItem == null || string.IsNullOrEmpty(pItem.Name))
                            continue;

                        string sFile = Path.Combine(sFolder, pItem.Name + ".json");
                        // The name is listed before the file check, so items that already have a
                        // file still end up in LOFList.
                        pRiskInfo.LOFList.Add(pRiskInfo.LOFItems[i - 1].Name);

                        bChanged = true;

                        // An existing JSON file means the item is neither rebuilt nor saved again.
                        if (File.Exists(sFile))
                            continue;

                        // With no stored RiskResults, the item is saved with whatever Results it
                        // already holds.
                        if (pRiskResults != null && pRiskResults.Count > 0)
                        {
                            foreach (var res in pRiskResults)
                            {
                                if (res == null || string.IsNullOrEmpty(res.AssetId))
                                    continue;

                                // Results is created lazily, so an item keeps a null list when
                                // every stored result is null or has a blank asset ID.
                                if (pItem.Results == null)
                                    pItem.Results = new List<COFResult>();

                                COFResult pCOFResult = new COFResult();

                                pCOFResult.AssetId = res.AssetId;
                                // Value is copied only when the input array has at least i
                                // entries, so item 3 needs at least 3. Otherwise it keeps the
                                // value of a new COFResult.
                                if (res.LOFInputValue().Length >= i)
                                    pCOFResult.Value = res.LOFInputValue()[i - 1];

                                float rCOF = 0.0f;
                                // The score is taken from slot i of the stored result. Only slots
                                // 1 to 40 are read, so an item past position 40 keeps a score of
                                // 0.
                                switch (i)
                                {
                                    case 1: rCOF = res.LOF1; break;
                                    case 2: rCOF = res.LOF2; break;
                                    case 3: rCOF = res.LOF3; break;
                                    case 4: rCOF = res.LOF4; break;
                                    case 5: rCOF = res.LOF5; break;
                                    case 6: rCOF = res.LOF6; break;
                                    case 7: rCOF = res.LOF7; break;
                                    case 8: rCOF = res.LOF8; break;
                                    case 9: rCOF = res.LOF9; break;
                                    case 10: rCOF = res.LOF10; break;
                                    case 11: rCOF = res.LOF11; break;
                                    case 12: rCOF = res.LOF12; break;
                                    case 13: rCOF = res.LOF13; break;
                                    case 14: rCOF = res.LOF14; break;
                                    case 15: rCOF = res.LOF15; break;
                                    case 16: rCOF = res.LOF16; break;
                                    case 17: rCOF = res.LOF17; break;
                                    case 18: rCOF = res.LOF18; break;
                                    case 19: rCOF = res.LOF19; break;
                                    case 20: rCOF = res.LOF20; break;
                                    case 21: rCOF = res.LOF21; break;
                                    case 22: rCOF = res.LOF22; break;
                                    case 23: rCOF = res.LOF23; break;
                                    case 24: rCOF = res.LOF24; break;
                                    case 25: rCOF = res.LOF25; break;
                                    case 26: rCOF = res.LOF26; break;
                                    case 27: rCOF = res.LOF27; break;
                                    case 28: rCOF = res.LOF28; break;
                                    case 29: rCOF = res.LOF29; break;
                                    case 30: rCOF = res.LOF30; break;
                                    case 31: rCOF = res.LOF31; break;
                                    case 32: rCOF = res.LOF32; break;
                                    case 33: rCOF = res.LOF33; break;
                                    case 34: rCOF = res.LOF34; break;
                                    case 35: rCOF = res.LOF35; break;
                                    case 36: rCOF = res.LOF36; break;
                                    case 37: rCOF = res.LOF37; break;
                                    case 38: rCOF = res.LOF38; break;
                                    case 39: rCOF = res.LOF39; break;
                                    case 40: rCOF = res.LOF40; break;
                                }
                                pCOFResult.Score = rCOF;
                                pItem.Results.Add(pCOFResult);
                            }
                        }

                        // false marks this as an LOF item; the COF branch passes true.
                        AssetService.GetInstance().SaveLOFCOFInfoToDB(nAssetType, false, pItem);
                    }
                }
                // Clearing happens even when LOFList already existed, so the embedded LOF items
                // are dropped from the in-memory analysis.
                pRiskInfo.LOFItems.Clear();
            }

            // The COF branch mirrors the LOF one, reading COF input values and COF slots and
            // saving through the same routine with the COF flag.
            if (pRiskInfo.COFItems != null && pRiskInfo.COFItems.Count > 0)
            {
                if (pRiskInfo.COFList == null)
                {
                    List<RiskResult> pRiskResults = pRiskInfo.RiskResults;
                    pRiskInfo.COFList = new List<string>();

                    string sFolder = AssetService.GetInstance().GetAssetDataPath(nAssetType, AssetNameType.COF, true);
                    for (int i = 1; i <= pRiskInfo.COFItems.Count; i++)
                    {
                        COFItemInfo pItem = pRiskInfo.COFItems[i - 1];

                        if (pItem == null || string.IsNullOrEmpty(pItem.Name))
                            continue;

                        string sFile = Path.Combine(sFolder, pItem.Name + ".json");
                        pRiskInfo.COFList.Add(pRiskInfo.COFItems[i - 1].Name);

                        bChanged = true;

                        if (File.Exists(sFile))
                            continue;

                        if (pRiskResults != null && pRiskResults.Count > 0)
                        {
                            foreach (var res in pRiskResults)
                            {
                                if (res == null || string.IsNullOrEmpty(res.AssetId))
                                    continue;

                                if (pItem.Results == null)
                                    pItem.Results = new List<COFResult>();

                                COFResult pCOFResult = new COFResult();

                                pCOFResult.AssetId = res.AssetId;
                                // The value is copied only when the COF input array has at least i
                                // entries; otherwise the new COFResult keeps its initial value.
                                if (res.COFInputValue().Length >= i)
                                    pCOFResult.Value = res.COFInputValue()[i - 1];

                                float rCOF = 0.0f;
                                // Only COF slots 1 to 40 are read here, although results have COF
                                // slots up to 60; items past position 40 keep a score of 0.
                                switch (i)
                                {
                                    case 1: rCOF = res.COF1; break;
                                    case 2: rCOF = res.COF2; break;
                                    case 3: rCOF = res.COF3; break;
                                    case 4: rCOF = res.COF4; break;
                                    case 5: rCOF = res.COF5; break;
                                    case 6: rCOF = res.COF6; break;
                                    case 7: rCOF = res.COF7; break;
                                    case 8: rCOF = res.COF8; break;
                                    case 9: rCOF = res.COF9; break;
                                    case 10: rCOF = res.COF10; break;
                                    case 11: rCOF = res.COF11; break;
                                    case 12: rCOF = res.COF12; break;
                                    case 13: rCOF = res.COF13; break;
                                    case 14: rCOF = res.COF14; break;
                                    case 15: rCOF = res.COF15; break;
                                    case 16: rCOF = res.COF16; break;
                                    case 17: rCOF = res.COF17; break;
                                    case 18: rCOF = res.COF18; break;
                                    case 19: rCOF = res.COF19; break;
                                    case 20: rCOF = res.COF20; break;
                                    case 21: rCOF = res.COF21; break;
                                    case 22: rCOF = res.COF22; break;
                                    case 23: rCOF = res.COF23; break;
                                    case 24: rCOF = res.COF24; break;
                                    case 25: rCOF = res.COF25; break;
                                    case 26: rCOF = res.COF26; break;
                                    case 27: rCOF = res.COF27; break;
                                    case 28: rCOF = res.COF28; break;
                                    case 29: rCOF = res.COF29; break;
                                    case 30: rCOF = res.COF30; break;
                                    case 31: rCOF = res.COF31; break;
                                    case 32: rCOF = res.COF32; break;
                                    case 33: rCOF = res.COF33; break;
                                    case 34: rCOF = res.COF34; break;
                                    case 35: rCOF = res.COF35; break;
                                    case 36: rCOF = res.COF36; break;
                                    case 37: rCOF = res.COF37; break;
                                    case 38: rCOF = res.COF38; break;
                                    case 39: rCOF = res.COF39; break;
                                    case 40: rCOF = res.COF40; break;
                                }
                                pCOFResult.Score = rCOF;
                                pItem.Results.Add(pCOFResult);
                            }
                        }

                        AssetService.GetInstance().SaveLOFCOFInfoToDB(nAssetType, true, pItem);
                    }
                }
                // The clear is saved only if bChanged was set by either branch.
                pRiskInfo.COFItems.Clear();
            }

            // A single save covers both branches, so the analysis is written once even when both
            // lists were built.
            if (bChanged)
                AssetService.GetInstance().SaveRiskInfoToDB(pRiskInfo, false);
        }

        /// <summary>
        /// Runs only while the registry's database version is 4 or lower. For each asset type, it
        /// converts every risk file that has a "Risk" subfolder and can be read, then sets the
        /// version to 5 and saves the registry. Any exception is shown as an error, and the version
        /// then stays unchanged.
        /// </summary>
        public static void UpgradeAssetRiskDatabase()            
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return;

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                // A version above 4 means the upgrade has already run, so calls after a successful
                // upgrade return here.
                if (pAssetRegInfo == null || pAssetRegInfo.DatabaseVersion > 4)
                    return;

                string sAssetDataPath = AssetService.GetInstance().GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sAssetDataPath))
                    return;

                // Both bounds are inclusive: water registries cover types 0 to 5 (six types), and
                // others cover types 0 to 8 (nine types).
                int nMinType = 0, nMaxType = 0;
                if (pAssetRegInfo.IsWater())
                {
                    nMinType = 0;
                    nMaxType = 5;
                }
                else
                {
                    nMinType = 0;
                    nMaxType = 8;
                }

                string sAssetPath = "";
                for (int i = nMinType; i <= nMaxType; i++)
                {
                    sAssetPath = AssetService.GetInstance().GetAssetDataPath(i, false);
                    if (string.IsNullOrEmpty(sAssetPath) || !Directory.Exists(sAssetPath))
                        continue;

                    // A type is processed only when its asset folder contains a "Risk" subfolder.
                    // The file list itself comes from GetAssetAnalysisFiles, not from a listing of
                    // that folder.
                    string sRiskPath = Path.Combine(sAssetPath, "Risk");
                    if (!Directory.Exists(sRiskPath))
                        continue;

                    string[] sAnalysisFiles = AssetService.GetInstance().GetAssetAnalysisFiles(i, AssetNameType.Risk);
                    if (sAnalysisFiles == null || sAnalysisFiles.Length < 1)
                        continue;

                    foreach (string sFile in sAnalysisFiles)
                    {
                        if (string.IsNullOrEmpty(sFile))
                            continue;

                        if (!File.Exists(sFile))
                            continue;

                        // A file that cannot be read shows a message through GetRiskInfo and is
                        // skipped; the loop moves on to the next file.
                        RiskInfo pRiskInfo = GetRiskInfo(sFile);
                        if (pRiskInfo == null)
                            continue;

                        AutoCreateCOFLOF(i, pRiskInfo);
                    }
                }

                // The version is raised even when some files were skipped, so those files are not
                // retried on a later call.
                pAssetRegInfo.DatabaseVersion = 5;
                AssetService.GetInstance().SaveAssetRegInfo("");
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on upgrading database on LOF/COF: " + ex.Message, MessageCategory.Error);
            }
        }
        #endregion
    }
}
