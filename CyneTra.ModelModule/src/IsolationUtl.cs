/*
 * Traces which pipes, valves and customers are cut off when a water pipe breaks, and prepares
 * valve-aware copies of the hydraulic model for that analysis. Recursive GIS traces walk touching
 * pipe features outward until they meet a valve or a closable pipe. Graph traces over a Map built
 * from a WaterModelInfo stop at closable valve nodes or test whether water sources are still
 * reached. The split-model builders deep-copy a model, mark or insert valve junctions (ATVALVE_
 * names, _PART pipes) and store each pipe's customer count in its Description;
 * GetClosableValveNodeDict then reads those marks back as the closable-valve lookup the graph
 * traces need. Pounded-area results of a criticality run are written as polyline rows to a file
 * geodatabase layer and symbolised.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Map = CyneTra.Core.GraphTree.Map;
using Pipe = CyneTra.Core.Water.Pipe;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Holds only static members and no instance state. All shared state travels through the
    /// collections and model objects the callers pass in, and several methods fill those
    /// collections in place instead of returning them.
    /// </summary>
    public class IsolationUtl
    {
        /// <summary>
        /// Carries what the valve search on the broken pipe itself learns back to the public
        /// IsolateSinglePipeAsync: the valve object IDs found on that pipe and, when two valves sit
        /// on it, which neighbouring pipes lie on each valve's side. Only the top-level trace call
        /// receives an instance; the recursive calls pass none, so their defaults apply.
        /// </summary>
        private class FirstPipeValveInfo
        {
            /// <summary>
            /// Model used to look up the pipes connected to each end of the broken pipe when two
            /// valves are found on it.
            /// </summary>
            public WaterModelInfo ModelInfo { get; set; }
            /// <summary>
            /// Pipes returned by GetConnectedPipes for the end nearer the first valve. They are
            /// later compared with a dead-end trace result to decide which valve actually closes
            /// the pond.
            /// </summary>
            public List<string> FirstConnectedPipes { get; set; }
            /// <summary>
            /// Pipes connected at the end nearer the second valve, filled in the same step as
            /// FirstConnectedPipes.
            /// </summary>
            public List<string> SecondConnectedPipes { get; set; }
            /// <summary>
            /// Object ID of the first valve found on the broken pipe; -1 means no valve was found
            /// there.
            /// </summary>
            public long FirstValveID { get; set; } = -1;
            /// <summary>
            /// Object ID of a second valve on the broken pipe. It stays -1 unless two valves
            /// intersect the pipe's buffer, and every reader checks for a value of at least 0
            /// before using it.
            /// </summary>
            public long SecondValveID { get; set; } = -1;

        }

        /// <summary>
        /// Doubles each single quote so a pipe or valve ID can sit inside a quoted SQL literal; for
        /// example O'Hara becomes O''Hara. Null is returned unchanged, and string concatenation
        /// then turns it into an empty literal in the filter.
        /// </summary>
        private static string EscapeSqlValue(string sValue)
        {
            if (sValue == null) return sValue;
            return sValue.Replace("'", "''");
        }
        /// <summary>
        /// The List overloads keep insertion order and skip duplicates with a linear Contains, so
        /// each insert scans the whole list.
        /// </summary>
        private static void AddToList(List<long> pList, long nID)
        {
            if (!pList.Contains(nID)) pList.Add(nID);
        }
        private static void AddToList(List<string> pList, string sID)
        {
            if (!pList.Contains(sID)) pList.Add(sID);
        }
        /// <summary>
        /// Merges a set returned by a graph trace into the running result. A null set is skipped
        /// because callers pass Map trace results straight in and treat null as a normal outcome.
        /// Cancellation is checked per item so a large merge can still be aborted.
        /// </summary>
        private static void AddToList(HashSet<string> pList,HashSet<string> pNewList, CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            if (pNewList == null) return;
            foreach (string sID in pNewList)
            {
                cancellationToken.ThrowIfCancellationRequested();
                checkCancellation?.Invoke();
                if (!pList.Contains(sID)) pList.Add(sID);
            }
        }
        private static void AddToList(HashSet<string> pList, string sID)
        {
            if (!pList.Contains(sID)) pList.Add(sID);
        }
        /// <summary>
        /// Builds the node ID for a valve by prefixing the valve ID with ATVALVE_. If that name is
        /// already a junction key or was already issued in pValveIDSet, a counter is inserted:
        /// valve V12 gives ATVALVE_V12, then ATVALVE_1_V12, then ATVALVE_2_V12.
        /// </summary>
        private static string GetUniqueValveNodeId(string sValveID, Dictionary<string, Junction> pJunctionDict, HashSet<string> pValveIDSet)
        {
            // 处理阀门ID，确保其唯一性
            string sOriginalValveNodeId = "ATVALVE_" + sValveID;
            string sValveNodeId = sOriginalValveNodeId;
            int nIndex = 0;
            while ((pJunctionDict != null && pJunctionDict.ContainsKey(sValveNodeId)) || (pValveIDSet != null && pValveIDSet.Contains(sValveNodeId)))
            {
                nIndex += 1;
                sValveNodeId = "ATVALVE_" + nIndex.ToString() + "_" + sValveID;

            }
            // The name is reserved here, before the caller adds any junction, so a second valve
            // processed in the same run cannot receive it.
            if (pValveIDSet != null) pValveIDSet.Add(sValveNodeId);
            return sValveNodeId;
        }
        /// <summary>
        /// Repoints link ends from a renamed node to its new ID. From and To are checked
        /// separately, so a link whose two ends both used the old node gets both updated. A null
        /// collection is ignored.
        /// </summary>
        private static void UpdateLinkNodeId(IEnumerable<ILink> pLinks, string sOldNodeID, string sNewNodeID)
        {
            // 更新管道的起点和终点
            if (pLinks == null) return;
            foreach (ILink pLink in pLinks)
            {
                if (pLink.FromNodeId == sOldNodeID) pLink.FromNodeId = sNewNodeID;
                if (pLink.ToNodeId == sOldNodeID) pLink.ToNodeId = sNewNodeID;
            }
        }
        /// <summary>
        /// Turns an existing junction into a valve node by renaming it in place. The same Junction
        /// object gets the new AssetId and is re-keyed in pJunctionDict, and every pipe, valve and
        /// pump end that used the old ID is repointed. Returns the ID the caller should use for
        /// that pipe end from now on; in every skip case that is the unchanged junction ID.
        /// </summary>
        private static string RenameJunctionToValveNode(WaterModelInfo pModelInfo, Dictionary<string, Junction> pJunctionDict, string sJunctionID,string sValveID, HashSet<string> pValveIDSet)
        {
            if (pModelInfo == null || pJunctionDict == null) return sJunctionID;
            if (string.IsNullOrEmpty(sJunctionID) || string.IsNullOrEmpty(sValveID)) return sJunctionID;

            if (!pJunctionDict.ContainsKey(sJunctionID)) return sJunctionID;

            // A junction already carrying an ATVALVE_ name keeps it, so a junction reached by
            // several valves is renamed only once.
            if (sJunctionID.Contains("ATVALVE_")) return sJunctionID;

            string sValveNodeId = GetUniqueValveNodeId(sValveID, pJunctionDict, pValveIDSet);

            Junction pJunction = pJunctionDict[sJunctionID];
            pJunction.AssetId = sValveNodeId;
            // Removing and re-adding under the new key keeps the dictionary key equal to the
            // junction's AssetId. The Junction object itself, still held in pModelInfo.Junctions,
            // is not replaced.
            pJunctionDict.Remove(sJunctionID);
            pJunctionDict[sValveNodeId] = pJunction;

            // 更新管道的起点和终点
            UpdateLinkNodeId(pModelInfo.Pipes, sJunctionID, sValveNodeId);
            UpdateLinkNodeId(pModelInfo.Valves, sJunctionID, sValveNodeId);
            UpdateLinkNodeId(pModelInfo.Pumps, sJunctionID, sValveNodeId);

            return sValveNodeId;
        }
        /// <summary>
        /// Groups a customer object ID under its category key, creating the CustomerCount entry on
        /// first use. A null dictionary or an empty category records nothing, so a customer with a
        /// blank category is counted in the caller's customer list but appears in no category.
        /// </summary>
        private static void AddPipeCustomerCat(Dictionary<string, CustomerCount> pPipeCustomCat, string sCat, string sObjID)
        {
            if (pPipeCustomCat == null || string.IsNullOrEmpty(sCat)) return;
            if (pPipeCustomCat.ContainsKey(sCat))
            {
                if (pPipeCustomCat[sCat].Customers == null) pPipeCustomCat[sCat].Customers = new List<string>();
                pPipeCustomCat[sCat].Customers.Add(sObjID);
            }
            else
            {
                pPipeCustomCat[sCat] = new CustomerCount();
                pPipeCustomCat[sCat].Customers = new List<string>();
                pPipeCustomCat[sCat].Customers.Add(sObjID);
            }
        }
        /// <summary>
        /// Grows one private lateral into the group of laterals connected to it. Each round buffers
        /// the current shape by rValveLatDist, collects intersecting laterals not yet seen and
        /// unions all shapes; the first round runs here and up to three more run through the
        /// overload. Example: lateral A finds B and C (3 shapes), the next round adds D (4), the
        /// next adds nothing, so the union of A to D is returned. On any exception the input
        /// lateral is returned alone.
        /// </summary>
        private static async Task<Geometry> GetConnectedLateralsAsync(Geometry pPipeLateral, long nPipeLateralObjID,double rValveLatDist, FeatureLayer pLateralLayer)
        {
            try
            {
                Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pPipeLateral, rValveLatDist);
                RowCursor pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects);
                if (pLateralCursor == null) return pPipeLateral;
                HashSet<long> pObjIDSet = new HashSet<long>();
                List<Geometry> pGeoList = new List<Geometry>();
                pObjIDSet.Add(nPipeLateralObjID);
                pGeoList.Add(pPipeLateral);
                while (pLateralCursor.MoveNext())
                {
                    Feature pLateralFeature = (Feature)pLateralCursor.Current;
                    long nObjID = pLateralFeature.GetObjectID();
                    if (pObjIDSet.Contains(nObjID)) continue;
                    pObjIDSet.Add(nObjID);
                    pGeoList.Add(pLateralFeature.GetShape());
                }
                int nShapeCount = pObjIDSet.Count;
                if (nShapeCount <= 1) return pPipeLateral;
                // Union of every shape seen so far, not just the new ones, so each later buffer
                // starts from the whole connected group.
                Geometry pGeometry = GeometryEngine.Instance.Union(pGeoList.ToArray());
                if (pGeometry== null) return pPipeLateral;

                Geometry pGeometry2 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry, rValveLatDist, pLateralLayer);
                if (pGeometry2 == null) return pGeometry;
                int nShapeCount2 = pObjIDSet.Count;
                // A round is kept only if pObjIDSet grew, because the overload returns its input
                // geometry both when nothing was added and when it fails.
                if (nShapeCount2 <= nShapeCount) return pGeometry;
                Geometry pGeometry3 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry2, rValveLatDist, pLateralLayer);
                if (pGeometry3 == null) return pGeometry2;
                int nShapeCount3 = pObjIDSet.Count;
                if (nShapeCount3 <= nShapeCount2) return pGeometry2;
                Geometry pGeometry4 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry3, rValveLatDist, pLateralLayer);
                if (pGeometry4 == null) return pGeometry3;
                int nShapeCount4 = pObjIDSet.Count;
                if (nShapeCount4 <= nShapeCount3) return pGeometry3;
                return pGeometry4;
            }
            catch (Exception)
            {
                return pPipeLateral;
            }
        }
        /// <summary>
        /// Runs one expansion round. Laterals intersecting the buffered pGeometry are added to the
        /// shared pObjIDSet and pGeoList, and their union is returned only when something new was
        /// found; otherwise pGeometry itself is returned. The collections are mutated in place, so
        /// the caller reads pObjIDSet.Count afterwards to see whether the round grew.
        /// </summary>
        private static async Task<Geometry> GetConnectedLateralsAsync(HashSet<long> pObjIDSet, List<Geometry> pGeoList, Geometry pGeometry, double  rValveLatDist, FeatureLayer pLateralLayer)
        {
            try
            {
                Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pGeometry, rValveLatDist);
                RowCursor pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects);
                if (pLateralCursor == null) return pGeometry;
                // Both collections gain one item per new feature, so the list count taken here
                // equals the set count before the loop.
                int nShapeCount = pGeoList.Count;
                while (pLateralCursor.MoveNext())
                {
                    Feature pLateralFeature = (Feature)pLateralCursor.Current;
                    long nObjID = pLateralFeature.GetObjectID();
                    if (pObjIDSet.Contains(nObjID)) continue;
                    pObjIDSet.Add(nObjID);
                    pGeoList.Add(pLateralFeature.GetShape());
                }
                if (pObjIDSet.Count <= nShapeCount) return pGeometry;
                return GeometryEngine.Instance.Union(pGeoList.ToArray());
            }
            catch (Exception)
            {
                return pGeometry;
            }
        }
        /// <summary>
        /// Collects the object IDs of customers served by one pipe into pCustomerList, skipping
        /// duplicates. When pPipeCustomCat and a category field index are given, the customers are
        /// also grouped by category. The registration picks how customers are found: through
        /// connected private laterals near the pipe, by a pipe-ID field on the customer layer, or
        /// by distance from the pipe shape. bLateral says the category index refers to the lateral
        /// layer; a null cursor leaves the list as it was.
        /// </summary>
        private static async Task GetAffectedCustomers(AssetRegInfo pRegInfo, FeatureLayer pCustomerLayer, List<long> pCustomerList, string sPipeId, Geometry pGeo, FeatureLayer pLateralLayer,
            Dictionary<string, CustomerCount> pPipeCustomCat = null, int nCatFldIndex = -1, bool bLateral = false)
        {
            // The lateral method needs a lateral layer. Without one, none of the branches below
            // matches and no customers are found.
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PrivateLateral && pLateralLayer != null)
            {
                Geometry pBuffer = GeometryEngine.Instance.Buffer(pGeo, pRegInfo.EditValveLatDist);
                RowCursor pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer, SpatialRelationship.Intersects);
                if (pCursor == null) return;
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    long nObjectID = pFeature.GetObjectID();
                    // Each lateral near the pipe is expanded to its connected laterals before
                    // customers are searched, so customers on laterals that branch off the
                    // touching one are counted too.
                    Geometry pLateralShape = await GetConnectedLateralsAsync(pFeature.GetShape(), nObjectID, pRegInfo.EditValveLatDist, pLateralLayer);
                    if (pLateralShape == null) continue;
                    Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pLateralShape, pRegInfo.EditValveLatDist);
                    string sCustomCat = "";
                    // With bLateral, the category is read once from the touching lateral and
                    // applied to every customer found through it.
                    if (bLateral && pPipeCustomCat != null && nCatFldIndex >= 0)  sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                    RowCursor pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects);
                    if (pCustomerCursor == null) continue;
                    while (pCustomerCursor.MoveNext())
                    {
                        Row pCustomFeature = pCustomerCursor.Current;
                        long nCustomObjID = pCustomFeature.GetObjectID();
                        AddToList(pCustomerList, nCustomObjID);
                        // Otherwise each customer's own field supplies the category for that
                        // customer only.
                        if (!bLateral && pPipeCustomCat != null && nCatFldIndex >= 0)  sCustomCat = StringHandling.DBObj2Str(pCustomFeature[nCatFldIndex]);
                        AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                    }

                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeIDField && !string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField))
            {
                // Attribute match on the customer's pipe-ID field; with field PipeRef and pipe A'1
                // the filter becomes PipeRef='A''1'.
                string sCustomerPipeIDFilter = pRegInfo.IsolationPipeIDField + "='" + EscapeSqlValue(sPipeId) + "'";
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, sCustomerPipeIDFilter);
                if (pCursor == null) return;
                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    long nCustomObjID = pFeature.GetObjectID();
                    AddToList(pCustomerList, nCustomObjID);
                    string sCustomCat = "";
                    if (!bLateral && pPipeCustomCat != null && nCatFldIndex >= 0)
                    {
                        sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                        // Only this method maps an empty category to [Empty]. The other two leave
                        // it empty, so AddPipeCustomerCat drops those customers from the
                        // categories.
                        if (string.IsNullOrEmpty(sCustomCat)) sCustomCat = "[Empty]";
                    }
                    AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Buffer)
            {
                // Distance search around the pipe shape using the configured customer search
                // distance. No lateral lookup is involved, and with bLateral set the category
                // stays empty, so nothing is categorised.
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, pRegInfo.IsolationCustomerSearchDistance);
                if (pCursor == null) return;

                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    long nCustomObjID = pFeature.GetObjectID();
                    AddToList(pCustomerList, nCustomObjID);
                    string sCustomCat = "";
                    if (!bLateral && pPipeCustomCat != null && nCatFldIndex >= 0) sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                    AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                }
            }
        }
        /// <summary>
        /// Recursive GIS trace for a broken pipe. Each pipe reached is recorded in PondPipes and
        /// its customer count is added to PondAffected. The first valve intersecting its buffer
        /// goes into pValveList and ends the trace at that pipe; without a valve, pipes touching
        /// its ends are traced further. nTraceDirection 0 means both ends, -1 the first vertex only
        /// and 1 the last vertex only. Returns false for a null feature, a zone-valve pipe, the
        /// 41st distinct pipe or an unusable shape; recursive calls ignore the result.
        /// </summary>
        public static async Task<bool> IsolateBrokenPipeAsync(AssetRegInfo pRegInfo, Feature pPipeFeature,int nPipeIDFld, string sPipeIDField, FeatureLayer pPipeLayer, FeatureLayer pValveLayer,
            FeatureLayer pCustomerLayer, FeatureLayer pLaterLayer, List<string> pValveList, PipeConsequence pPipeConsequence, Dictionary<string,int> pAffectedCustomerDict, 
            Dictionary<string, string> pZoneValveDict,  int nTraceDirection = 0, string sExcludedValveID = "")
        {
            if (pPipeFeature == null) return false;
            string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);
            // Pipes listed in pZoneValveDict are never entered, so the pond does not cross them
            // and gains no customers or valves from them.
            if (pZoneValveDict.ContainsKey(sPipeID)) return false;
            if (pPipeConsequence.PondPipes == null) pPipeConsequence.PondPipes = new List<string>();
            // PondPipes doubles as the visited set. A pipe met again through a loop returns at
            // once, which is what stops the recursion on looped networks.
            if (pPipeConsequence.PondPipes.Contains(sPipeID)) return true;
            AddToList(pPipeConsequence.PondPipes, sPipeID);
            // Cap on pond size. The 41st distinct pipe is recorded but neither counted nor traced,
            // so a trace through a network with few valves stops after about 40 pipes.
            if (pPipeConsequence.PondPipes.Count > 40) {
                return false;
            }
            if (pCustomerLayer != null)
            {
                int nCustomerCount = 0;
                // Customer counts are cached per pipe ID in pAffectedCustomerDict across calls, so
                // each pipe's customers are searched once per dictionary.
                if (pAffectedCustomerDict.ContainsKey(sPipeID))
                {
                    nCustomerCount = pAffectedCustomerDict[sPipeID];
                }
                else
                {
                    // Get affected customer
                    List<long> pCustomerList = new List<long>();
                    await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeFeature.GetShape(), pLaterLayer);
                    if (pCustomerList != null) nCustomerCount = pCustomerList.Count;
                    pAffectedCustomerDict[sPipeID] = nCustomerCount;
                }

                // The pipe whose ID equals AssetID resets both totals to its own count, and every
                // other pipe adds to PondAffected. If that pipe is reached after others, the
                // counts already added are overwritten by this reset.
                if (pPipeConsequence.AssetID == sPipeID)
                {
                    pPipeConsequence.ConnectedCustomers = nCustomerCount;
                    pPipeConsequence.PondAffected = nCustomerCount;
                }
                else
                {
                    pPipeConsequence.PondAffected += nCustomerCount;
                }
            }

            // Without a valve layer, only the starting pipe's customers are gathered and no
            // neighbours are traced.
            if (pValveLayer == null) {
                return true;
            }

            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;

            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            // Buffering by the valve snap distance lets valves drawn slightly off the line still
            // count as lying on the pipe.
            Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, pRegInfo.EditValveLatDist);
            string sValveFilter = pRegInfo.IsolationValveWhereClause;
            // sExcludedValveID leaves one valve out of the search. It is combined with any
            // configured where clause, for example ID<>'V1' and (clause).
            if (!string.IsNullOrEmpty(sExcludedValveID))
            {
                if (!string.IsNullOrEmpty(sValveFilter))
                {
                    sValveFilter = pRegInfo.IsolationValveIDFld + "<>'" + EscapeSqlValue(sExcludedValveID) + "' and (" + sValveFilter + ")";
                }
                else  sValveFilter = pRegInfo.IsolationValveIDFld + "<>'" + EscapeSqlValue(sExcludedValveID) + "'";
            }

            RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveFilter);
            // Only the first matching valve is taken; one valve is enough to bound this side of
            // the pond.
            if (pValveCursor != null && pValveCursor.MoveNext())
            {
                Row pValve = pValveCursor.Current;
                if (!string.IsNullOrEmpty(pRegInfo.IsolationValveIDFld))
                {
                    int nValveFldID = pValve.FindField(pRegInfo.IsolationValveIDFld);
                    if (nValveFldID >= 0)  AddToList(pValveList, StringHandling.DBObj2Str(pValve[nValveFldID]));
                }
                else
                {
                    AddToList(pValveList, pValve.GetObjectID().ToString());
                }
                bValveFound = true;
            }

            
            // Traces from the first vertex. A neighbour whose first vertex lies within 0.1 of this
            // point is entered with direction 1, so it continues from its last vertex; any other
            // neighbour is entered with -1 and continues from its first vertex.
            if ((nTraceDirection == 0 || nTraceDirection == -1) && !bValveFound)
            {
                MapPoint pFromPt = pPoints[0];
                Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                // The where clause keeps this pipe out of its own neighbour search. The 0.1 buffer
                // and distance are in the layer's map units.
                RowCursor pPipeCursor = await LayerWrapper.Search(pPipeLayer, pFromPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'", SpatialRelationship.Intersects);
                if (pPipeCursor != null)
                {
                    while (pPipeCursor.MoveNext())
                    {
                        Feature pPipe = (Feature)pPipeCursor.Current;
                        Polyline pLine = (Polyline)pPipe.GetShape();
                        if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                        {
                            // Connect to the first pipe point
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict,
                                 pZoneValveDict, 1, sExcludedValveID);
                        }
                        else
                        {
                            await IsolateBrokenPipeAsync(pRegInfo,pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict,
                                pZoneValveDict, -1, sExcludedValveID);
                        }

                    }
                }
            }

            // Same as the first-vertex step, but from the last vertex and with the same rule for
            // choosing each neighbour's direction.
            if ((nTraceDirection == 0 || nTraceDirection == 1) && !bValveFound)
            {
                MapPoint pToPt = pPoints[pPoints.Count - 1];
                Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                RowCursor pPipeCursor = await LayerWrapper.Search(pPipeLayer, pToPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'", SpatialRelationship.Intersects);
                if (pPipeCursor != null)
                {
                    while (pPipeCursor.MoveNext())
                    {
                        Feature pPipe = (Feature)pPipeCursor.Current;
                        Polyline pLine = (Polyline)pPipe.GetShape();
                        if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                        {
                            // Connect to the first pipe point
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict,
                                pZoneValveDict, 1, sExcludedValveID);
                        }
                        else
                        {
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict,
                                 pZoneValveDict, -1, sExcludedValveID);
                        }

                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Graph trace without water sources. At each end of the target pipe, a closable valve that
        /// is not sIgnoredValveNode is closed and added to pClosedNodeList. Otherwise
        /// IsolateNodeWithoughtSource searches from that node and its pipe set is merged. The
        /// target pipe is always in the result; null is returned when an end ID is empty or missing
        /// from pNodeDict.
        /// </summary>
        public static HashSet<string> IsolateBrokenPipeWithoughtSource(Pipe pTargetPipe, Map pMap, Dictionary<string, Node> pNodeDict, HashSet<string> pClosedNodeList, Dictionary<string, string> pClosableValveDict, string sIgnoredValveNode = "",HashSet<string>  pSelectedPipeSet = null)
        {
            // 得到目标管道的起点和终点
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;

            if (!pNodeDict.ContainsKey(sFromNodeId) || !pNodeDict.ContainsKey(sToNodeId)) return null;
            HashSet<string> pClosedPipeList = new HashSet<string>();
            // A node equal to sIgnoredValveNode is handled like an ordinary junction, so the trace
            // passes through it.
            if (pClosableValveDict.ContainsKey(sFromNodeId) && sFromNodeId != sIgnoredValveNode)
            {
                AddToList(pClosedPipeList, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sFromNodeId);
            }
            else
            {
                // The map is reset before each end's trace, so visit marks left by an earlier
                // trace do not carry into this one.
                pMap.ResetVisisted();
                HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pClosedPipeList, pNewList);

            }

            if (pClosableValveDict.ContainsKey(sToNodeId) && sToNodeId != sIgnoredValveNode)
            {
                AddToList(pClosedPipeList, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sToNodeId);
            }
            else
            {
                pMap.ResetVisisted();
                HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pClosedPipeList, pNewList);

            }
            AddToList(pClosedPipeList, pTargetPipe.AssetId);
            return pClosedPipeList;
        }
        /// <summary>
        /// Variant that also handles transmission mains. A valve at an end normally closes that
        /// side, but if the target pipe is itself in pTransmissionPipes the search still runs from
        /// that node. When an end is not a valve, the transmission-aware trace also fills
        /// pClosableTransmissionPipeList, and each entry starts a further trace. Cancellation is
        /// checked at entry, in each loop and before returning.
        /// </summary>
        public static HashSet<string> IsolateBrokenPipeWithoughtSource(Pipe pTargetPipe,HashSet<string> pTransmissionPipes, Map pMap, Dictionary<string, Node> pNodeDict, HashSet<string> pClosedNodeList, Dictionary<string, string> pClosableValveDict, string sIgnoredValveNode = "", HashSet<string> pSelectedPipeSet = null, CancellationToken cancellationToken = default , Action checkCancellation = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            checkCancellation?.Invoke();

            // 得到目标管道的起点和终点
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;

            if (!pNodeDict.ContainsKey(sFromNodeId) || !pNodeDict.ContainsKey(sToNodeId)) return null;
            HashSet<string> pClosedPipeList = new HashSet<string>();
            if (pClosableValveDict.ContainsKey(sFromNodeId) && sFromNodeId != sIgnoredValveNode)
            {
                AddToList(pClosedPipeList, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sFromNodeId);
                // 检查管道是否处于转输主管段
                if (pTransmissionPipes != null && pTransmissionPipes.Contains(pTargetPipe.AssetId))
                {
                    // The end valve is closed, but because the target is a transmission pipe, a
                    // search from that node still runs and its pipes are merged with the closure.
                    pMap.ResetVisisted(cancellationToken, checkCancellation);
                    HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                    AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);
                }
                    
            }
            else
            {
                // Filled by the trace below. A new dictionary per end keeps this end's follow-up
                // traces separate from the other end's.
                Dictionary<string,string> pClosableTransmissionPipeList = new Dictionary<string, string>();
                pMap.ResetVisisted(cancellationToken, checkCancellation);
                HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pTransmissionPipes, pClosableTransmissionPipeList,pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);

                // 检查获取阻断转输主管道的切断阀
                if (pTransmissionPipes != null && pClosableTransmissionPipeList.Count > 0)
                {
                    foreach (var pTransmissionPipe in pClosableTransmissionPipeList)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        checkCancellation?.Invoke();

                        string sTransmissionPipeID = pTransmissionPipe.Key;
                        string sTransmissionNodeId = pTransmissionPipe.Value;
                        // Entries with an empty key or value, or a key missing from pNodeDict, are
                        // skipped. The key is looked up as a node, and the value takes the place
                        // the target pipe ID has in the other calls.
                        if (string.IsNullOrEmpty(sTransmissionPipeID) || !pNodeDict.ContainsKey(sTransmissionPipeID) || string.IsNullOrEmpty(sTransmissionNodeId)) continue;
                        pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sTransmissionPipeID], pClosableValveDict, pClosedNodeList, sTransmissionNodeId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                        AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);
                    }
                }
            }

            // Mirror of the from-end handling for the to end, with the same transmission-pipe
            // rules.
            if (pClosableValveDict.ContainsKey(sToNodeId) && sToNodeId != sIgnoredValveNode)
            {
                AddToList(pClosedPipeList, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sToNodeId);
                // 检查管道是否处于转输主管段
                if (pTransmissionPipes != null && pTransmissionPipes.Contains(pTargetPipe.AssetId))
                {
                    pMap.ResetVisisted(cancellationToken, checkCancellation);
                    HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                    AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);
                }
            }
            else
            {
                Dictionary<string, string> pClosableTransmissionPipeList = new Dictionary<string, string>();
                pMap.ResetVisisted(cancellationToken, checkCancellation);
                HashSet<string> pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pTransmissionPipes, pClosableTransmissionPipeList,pClosableValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);
                // 检查获取阻断转输主管道的切断阀
                if (pTransmissionPipes != null && pClosableTransmissionPipeList.Count > 0)
                {
                    foreach (var pTransmissionPipe in pClosableTransmissionPipeList)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        checkCancellation?.Invoke();

                        string sTransmissionPipeID = pTransmissionPipe.Key;
                        string sTransmissionNodeId = pTransmissionPipe.Value;
                        if (string.IsNullOrEmpty(sTransmissionPipeID) || !pNodeDict.ContainsKey(sTransmissionPipeID) || string.IsNullOrEmpty(sTransmissionNodeId)) continue;
                        pNewList = pMap.IsolateNodeWithoughtSource(pNodeDict[sTransmissionPipeID], pClosableValveDict, pClosedNodeList, sTransmissionNodeId, sIgnoredValveNode, pSelectedPipeSet, cancellationToken, checkCancellation);
                        AddToList(pClosedPipeList, pNewList, cancellationToken, checkCancellation);
                    }
                }
            }
            AddToList(pClosedPipeList, pTargetPipe.AssetId);
            cancellationToken.ThrowIfCancellationRequested();
            checkCancellation?.Invoke();

            return pClosedPipeList;
        }
        /// <summary>
        /// Graph trace that accounts for water sources. Each end is first probed with no closable
        /// valves; when both probes return a non-null set, the method returns null and closes
        /// nothing. For an end whose probe returns null, valves are closed: the end node itself if
        /// it is closable, otherwise whatever IsolateNode closes from that end into
        /// pClosedNodeList. A final pass re-tests the closed valves and may drop some of them.
        /// </summary>
        public static HashSet<string> IsolateBrokenPipe(Pipe pTargetPipe,Map pMap,Dictionary<string,Node> pNodeDict, HashSet<string> pClosedNodeList, HashSet<string> pWaterSourceNodeSet, 
            Dictionary<string, string> pClosableValveDict, Dictionary<string, string> pZoneValveDict,string sIgnoredValveNode = "")
        {
            // 得到目标管道的起点和终点
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;

            if (!pNodeDict.ContainsKey(sFromNodeId) || !pNodeDict.ContainsKey(sToNodeId)) return null;
            // 得到起点节点可以到达的水源
            pMap.ResetVisisted();
            // The empty closable dictionary and the throw-away closed set mean this probe closes
            // nothing and leaves pClosedNodeList untouched.
            HashSet<string> pFromWaterSourceSet = pMap.IsolateNode(pNodeDict[sFromNodeId], pWaterSourceNodeSet, new Dictionary<string, string>(), pZoneValveDict, new HashSet<string>(), pTargetPipe.AssetId, sIgnoredValveNode);

            // 得到终点节点可以到达的水源
            pMap.ResetVisisted();
            HashSet<string> pToWaterSourceSet = pMap.IsolateNode(pNodeDict[sToNodeId], pWaterSourceNodeSet, new Dictionary<string, string>(), pZoneValveDict,new HashSet<string>(), pTargetPipe.AssetId, sIgnoredValveNode);

            if (pFromWaterSourceSet != null && pToWaterSourceSet !=null) return null;

            // 检查有哪些子管道需要隔离
            HashSet<string> pClosedPipeList = new HashSet<string>();
            // Both probe results are merged even though one of them is null here; AddToList
            // ignores the null one.
            AddToList(pClosedPipeList, pFromWaterSourceSet);
            AddToList(pClosedPipeList, pToWaterSourceSet);
            // Only an end whose probe returned null gets valves closed; the other end's probe
            // pipes are already in the result.
            if (pToWaterSourceSet == null)
            {
                
                if (pClosableValveDict.ContainsKey(sToNodeId) && sToNodeId != sIgnoredValveNode)
                {
                    AddToList(pClosedPipeList, pTargetPipe.AssetId);
                    AddToList(pClosedNodeList, sToNodeId);
                }
                else
                {
                    pMap.ResetVisisted();
                    HashSet<string>  pNewList = pMap.IsolateNode(pNodeDict[sToNodeId], pWaterSourceNodeSet, pClosableValveDict, pZoneValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode);
                    AddToList(pClosedPipeList, pNewList);

                }
            }

            if (pFromWaterSourceSet == null)
            {
                if (pClosableValveDict.ContainsKey(sFromNodeId) && sFromNodeId != sIgnoredValveNode)
                {
                    AddToList(pClosedPipeList, pTargetPipe.AssetId);
                    AddToList(pClosedNodeList, sFromNodeId);
                }
                else
                {
                    pMap.ResetVisisted();
                    
                    HashSet<string> pNewList = pMap.IsolateNode(pNodeDict[sFromNodeId], pWaterSourceNodeSet, pClosableValveDict,  pZoneValveDict, pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode);
                    AddToList(pClosedPipeList, pNewList);
                    
                }
            }
            AddToList(pClosedPipeList, pTargetPipe.AssetId);
            // With two or more closed valves, each valve is tested once. The closable set is the
            // currently closed valves, and the valve is both the start node and the ignored node.
            // A non-null result removes that valve from pClosedNodeList and from the closable set
            // for the later tests, and its pipes join the result. Example: closed {A,B,C}; if A's
            // test is non-null, B and C are then tested against {B,C}, and the pass stops once one
            // valve remains.
            if (pClosedNodeList.Count > 1)
            {
                // A copy is enumerated because pClosedNodeList is modified inside the loop, and
                // changing a HashSet while enumerating it throws.
                HashSet<string> pClosedNodeListClone = new HashSet<string>(pClosedNodeList);
                Dictionary<string, string> pClosableValveDict2 = new Dictionary<string, string>();
                foreach (string sValveNodeId in pClosedNodeList)
                {
                    pClosableValveDict2[sValveNodeId] = sValveNodeId;
                }
                HashSet<string> pRemovedValveNodeList = new HashSet<string>();
                foreach (string sValveNodeId in pClosedNodeListClone)
                {
                    if (!pNodeDict.ContainsKey(sValveNodeId)) continue;
                    pMap.ResetVisisted();
                    HashSet<string> pNewWaterSourceNodeSet = new HashSet<string>();
                    
                    // pNewWaterSourceNodeSet receives any closures made by this test, so they do
                    // not enter pClosedNodeList.
                    HashSet<string> pNewList = pMap.IsolateNode(pNodeDict[sValveNodeId], pWaterSourceNodeSet, pClosableValveDict2,  pZoneValveDict, pNewWaterSourceNodeSet, "", sValveNodeId);
                    if (pNewList != null)
                    {
                        pClosedNodeList.Remove(sValveNodeId);
                        pClosableValveDict2.Remove(sValveNodeId);
                        pRemovedValveNodeList.Add(sValveNodeId);
                        AddToList(pClosedPipeList, pNewList);
                    }
                    if (pClosedNodeList.Count <= 1)
                    {
                        break;
                    }
                }

            }

            return pClosedPipeList;

        }
        /// <summary>
        /// Builds the closable-valve lookup for the graph traces from a split model. The key is the
        /// junction ID and the value is the valve or pipe it stands for. An ATVALVE_ name maps to
        /// its text without the prefix, so ATVALVE_V12 gives V12 and ATVALVE_1_V12 gives 1_V12.
        /// Otherwise the junction's Description, which GetPipeSplitModelByClosablePipes sets to a
        /// closable pipe ID, is used; junctions with neither, and repeated IDs, are skipped.
        /// </summary>
        public static Dictionary<string,string> GetClosableValveNodeDict(WaterModelInfo pModelInfo)
        {
            Dictionary<string, string> pClosableValveDict = new Dictionary<string, string>();
            if (pModelInfo != null && pModelInfo.Junctions != null)
            {
                foreach (Junction pJunction in pModelInfo.Junctions)
                {
                    string sValveID = pJunction.AssetId;
                    if (string.IsNullOrEmpty(sValveID)) continue;
                    if (pClosableValveDict.ContainsKey(sValveID)) continue;

                    string sJunctionValveID = "";
                    if (sValveID.Contains("ATVALVE_")) sJunctionValveID = sValveID.Replace("ATVALVE_", "");

                    if (string.IsNullOrEmpty(sJunctionValveID)) {
                        if (string.IsNullOrEmpty(pJunction.Description)) { 
                            continue;
                        }
                        sJunctionValveID = pJunction.Description.Replace("ATVALVE_", "");
                    }
                    if (string.IsNullOrEmpty(sJunctionValveID)) continue;
                    pClosableValveDict[sValveID] = sJunctionValveID;


                }
            }
            return pClosableValveDict;

        }
        /// <summary>
        /// Shared failure path for the split-model builders. Headless runs get a
        /// ValveCriticalityExecutionException with code sourceInvalid, while interactive runs get
        /// an error message and a null model, so callers must treat null as failure.
        /// </summary>
        private static WaterModelInfo SplitFailure(string message, bool headless)
        {
            if (headless)
                throw new ValveCriticalityExecutionException("sourceInvalid", message);
            ServiceModule.ShowMsg(message, MessageCategory.Error);
            return null;
        }
        /// <summary>
        /// Prepares a model copy for closable-pipe isolation. For each active pipe read from the
        /// layer (all rows, or only the selection when bApplySelection is set), its customer count
        /// is stored as text in the copy's pipe Description, and its categories go into
        /// pPipeCustomCatDict when categories are enabled. For pipes in pValvePipeSet, the diameter
        /// goes to pValveSizeDict and the pipe ID is written to one end junction's Description,
        /// which GetClosableValveNodeDict later reads. Returns null on cancellation or a failed
        /// check.
        /// </summary>
        public static async Task<WaterModelInfo> GetPipeSplitModelByClosablePipes(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e, WaterModelInfo pWaterModelInfo,
            bool bApplySelection, HashSet<string> pValvePipeSet, Dictionary<string, double> pValveSizeDict, Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict,
            AssetRegInfo effectiveRegistration = null,
            CancellationToken cancellationToken = default(CancellationToken), Action checkCancellation = null,
            Action<int, int, string> reportProgress = null,
            bool headless = false)
        {
            // An explicit registration overrides the service's current one, so the run can use
            // settings other than the active ones.
            AssetRegInfo pRegInfo = effectiveRegistration ?? AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                return SplitFailure("Could not locate pipe layer.", headless);
            }
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                return SplitFailure("Pipe ID field is empty.", headless);
            }

            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                return SplitFailure("Could not locate pipe ID field.", headless);
            }
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                return SplitFailure("Customer layer is empty.", headless);
            }


            long nPipeCount = 0;
            RowCursor pPipeCursor = null;
            // Cursor and count come from the same source, so the progress percentage matches the
            // rows actually read.
            if (bApplySelection)
            {
                pPipeCursor = await LayerWrapper.SearchSelection(pAssetLayer);
                nPipeCount = await LayerWrapper.SelectionCount(pAssetLayer);
            }
            else
            {
                pPipeCursor = await LayerWrapper.Search(pAssetLayer);
                nPipeCount = await LayerWrapper.GetCount(pAssetLayer);
            }

            if (pPipeCursor == null || nPipeCount < 1)
            {
                return SplitFailure("Pipe GIS data is empty.", headless);
            }

            FeatureLayer pCustomerLayer = null;
            pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pCustomerLayer == null)
            {
                return SplitFailure("Could not locate customer layer.", headless);
            }



            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PrivateLateral)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeIDField)
            {
                int nCustomerPipeIDFld = -1;
                if (!string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField)) nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationPipeIDField);
                if (nCustomerPipeIDFld >= 0) sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
            }

            // Category method 1 reads the category from the lateral layer and therefore needs that
            // layer; any other method reads it from the customer layer. A field that is not found
            // leaves the index at -1, and categories are then skipped.
            int nCatFldIndex = -1;
            if (pPipeCustomCatDict != null && pRegInfo.IsolationCustomerCat && !string.IsNullOrEmpty(pRegInfo.IsolationCustomerCatFld)) {
                if (pRegInfo.IsolationCustomerCatMethod == 1)
                {
                    if (pLateralLayer == null)
                    {
                        return SplitFailure("Cannot generate customer categories since the lateral layer is empty.", headless);
                    }
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pLateralLayer, pRegInfo.IsolationCustomerCatFld);

                }
                else nCatFldIndex = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationCustomerCatFld);
            }
            
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding valves to the network...";
            }
            reportProgress?.Invoke(0, (int)nPipeCount, "Adding valves to the network...");
            // Create a new WaterModeInfo object
            // 深拷贝确保所有嵌套对象都是完全独立的
            WaterModelInfo pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));

            // get a all the pipes of the model including those in the pumps and valves.

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            // Link counts per node are taken from the copy; they decide which end of a closable
            // pipe is marked further down.
            Dictionary<string, int> pNodeLinkCountDict = pModelInfo.GetNodeLinkCountDictionary();
            // Descriptions are cleared first because they are reused as outputs: pipe Descriptions
            // hold customer counts and junction Descriptions hold closable pipe IDs.
            foreach (var pPipeKey in pPipeDict)
            {
                pPipeKey.Value.Description = "";
            }

            foreach (var pJuntionKey in pJunctionDict)
            {
                pJuntionKey.Value.Description = "";
            }

            int nCounter = 0;
            bool bCancel = false;
            // Cursor rows are read on the QueuedTask thread used for ArcGIS Pro data access.
            await QueuedTask.Run(async () =>
            {
                while (pPipeCursor.MoveNext())
                {
                    // There are two cancellation paths. The token or checkCancellation throw out
                    // of the method, while a BackgroundWorker request sets e.Cancel and bCancel
                    // and makes the method return null.
                    cancellationToken.ThrowIfCancellationRequested();
                    checkCancellation?.Invoke();

                    if (worker != null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Integer percentage of rows started, for example 37 of 200 gives 18. The
                    // worker is notified only when this exceeds the highest value already
                    // reported.
                    int percentComplete = (100 * nCounter / (int)nPipeCount);
                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    reportProgress?.Invoke(nCounter, (int)nPipeCount, "Adding valves to the network...");
                    nCounter++;
                    Feature pPipeFeature = (Feature)pPipeCursor.Current;
                    string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);

                    // A row is skipped without a count when its ID is blank or missing from the
                    // model, the pipe is inactive, or its end nodes are not both junctions.
                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    if (!pPipeDict.ContainsKey(sPipeID)) continue;

                    Pipe pPipe = pPipeDict[sPipeID];
                    if (!pPipe.Active) continue;

                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    if (!pJunctionDict.ContainsKey(sFromID) || !pJunctionDict.ContainsKey(sToID)) continue;
                    
                    Geometry pPipeGeometry = pPipeFeature.GetShape();
                    if (pPipeGeometry == null || pPipeGeometry.IsEmpty) continue;
                    int nCustomerCount = 0;

                    if (pCustomerLayer != null)
                    {

                        // Get affected customer
                        List<long> pCustomerList = new List<long>();
                        Dictionary<string, CustomerCount> pCustomCat = null;
                        if (nCatFldIndex >= 0) pCustomCat = new Dictionary<string, CustomerCount>();
                        await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeGeometry, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                        if (pCustomerList != null) nCustomerCount = pCustomerList.Count;

                        if (pCustomCat != null && pPipeCustomCatDict != null)
                        {
                            pPipeCustomCatDict[sPipeID] = pCustomCat;
                        }
                        pCustomCat = null;
                    }
                    // The count is written for every processed pipe, so a pipe with no customers
                    // gets "0" rather than an empty Description.
                    pPipeDict[sPipeID].Description = nCustomerCount.ToString();

                    if (pValvePipeSet.Contains(sPipeID))
                    {
                        double rSize = pPipeDict[sPipeID].Diameter;
                        if (pValveSizeDict != null) pValveSizeDict[sPipeID] = rSize;

                        // The end with fewer links is marked, and ties go to the to end. For
                        // example, a from node with 2 links and a to node with 3 marks the from
                        // node. Only one end is marked, so each closable pipe yields one closable
                        // node.
                        int nFromConnect = 0;
                        int nToConnect = 0;

                        //Eliminate the Multiple valve response as in CIS and lead to duplicated pounding in DI
                        if (pNodeLinkCountDict.ContainsKey(sFromID))
                        {
                            nFromConnect = pNodeLinkCountDict[sFromID];
                        }
                        if (pNodeLinkCountDict.ContainsKey(sToID))
                        {
                            nToConnect = pNodeLinkCountDict[sToID];
                        }
                        if (nFromConnect < nToConnect) pJunctionDict[sFromID].Description = sPipeID;
                        else pJunctionDict[sToID].Description = sPipeID;

                    }
                }
            });
            if (bCancel) return null;
            return pModelInfo;
        }
        /// <summary>
        /// Prepares a model copy in which valves are explicit nodes. For each active pipe, every
        /// valve intersecting its buffer either renames the nearby end junction (when within
        /// EditValveLatDist of that end) or splits the pipe at the valve, adding a valve junction
        /// and a _PART pipe. Customer counts are then stored in the Description of the pipe or of
        /// each piece, with lists in pPipeCostomList and categories in pPipeCustomCatDict when
        /// given. Valve sizes go to pValveSizeDict keyed by valve node ID.
        /// </summary>
        public static async Task<WaterModelInfo> GetPipeSplitModel(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e, WaterModelInfo pWaterModelInfo, bool bApplySelection,
             Dictionary<string,double> pValveSizeDict, Dictionary<string,Dictionary<string,CustomerCount>> pPipeCustomCatDict, Dictionary<string, List<long>> pPipeCostomList = null,
             AssetRegInfo effectiveRegistration = null,
             CancellationToken cancellationToken = default(CancellationToken), Action checkCancellation = null,
             Action<int, int, string> reportProgress = null,
             bool headless = false)
        {
            AssetRegInfo pRegInfo = effectiveRegistration ?? AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                return SplitFailure("Could not locate pipe layer.", headless);
            }
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                return SplitFailure("Pipe ID field is empty.", headless);
            }

            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                return SplitFailure("Could not locate pipe ID field.", headless);
            }
            string sValveLayer = pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                return SplitFailure("Valve layer is empty.", headless);
            }
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                return SplitFailure("Customer layer is empty.", headless);
            }        

            FeatureLayer pValveLayer = null;
            pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                return SplitFailure("Could not locate valve layer.", headless);
            }
            string sValveIDField = pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                return SplitFailure("Valve ID field is empty.", headless);
            }
            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                return SplitFailure("Could not locate valve ID field.", headless);
            }
            // Only valves passing the configured where clause are counted, so a clause that
            // excludes every valve fails here instead of building a model without valve nodes.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer, pRegInfo.IsolationValveWhereClause);
            if (nValveCount < 1)
            {
                return SplitFailure("There are no system valves in the valve layer.", headless);
            }

            int nValveSizeFld = -1;
            // A size field is required only when the caller wants sizes; without one, every
            // recorded size is 0.
            if (pValveSizeDict != null && !string.IsNullOrEmpty(pRegInfo.IsolationValveSizeFld))
            {
                nValveSizeFld = await LayerWrapper.FindFieldAsync(pValveLayer, pRegInfo.IsolationValveSizeFld);
                if (nValveSizeFld < 0)
                {
                    return SplitFailure("Could not locate valve size field.", headless);
                }
            }

            long nPipeCount = 0;
            RowCursor pPipeCursor = null;
            if (bApplySelection)
            {
                pPipeCursor = await LayerWrapper.SearchSelection(pAssetLayer);
                nPipeCount = await LayerWrapper.SelectionCount(pAssetLayer);
            }
            else
            {
                pPipeCursor = await LayerWrapper.Search(pAssetLayer);
                nPipeCount = await LayerWrapper.GetCount(pAssetLayer);
            }

            if (pPipeCursor == null || nPipeCount < 1)
            {
                return SplitFailure("Pipe GIS data is empty.", headless);
            }
        
            FeatureLayer pCustomerLayer = null;
            pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pCustomerLayer == null)
            {
                return SplitFailure("Could not locate customer layer.", headless);
            }

            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PrivateLateral)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeIDField)
            {
                int nCustomerPipeIDFld = -1;
                if (!string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField)) nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationPipeIDField);
                if (nCustomerPipeIDFld >= 0) sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
            }
            
            int nCatFldIndex = -1;
            if (pPipeCustomCatDict != null && pRegInfo.IsolationCustomerCat && !string.IsNullOrEmpty(pRegInfo.IsolationCustomerCatFld))
            {
                if (pRegInfo.IsolationCustomerCatMethod == 1)
                {
                    if (pLateralLayer == null)
                    {
                        return SplitFailure("Cannot generate customer categories since the lateral layer is empty.", headless);
                    }
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pLateralLayer, pRegInfo.IsolationCustomerCatFld);

                }
                else nCatFldIndex = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationCustomerCatFld);
            }

            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding valves to the network...";
            }
            reportProgress?.Invoke(0, (int)nPipeCount, "Adding valves to the network...");
            // Create a new WaterModeInfo object
            // 深拷贝确保所有嵌套对象都是完全独立的
            WaterModelInfo pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));
            
            // get a all the pipes of the model including those in the pumps and valves.

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            // Pipe and junction Descriptions are cleared because this method writes customer
            // counts into the pipe Descriptions.
            foreach (var pPipeKey in pPipeDict)
            {
                pPipeKey.Value.Description = "";
            }
            foreach (var pJuntionKey in pJunctionDict)
            {
                pJuntionKey.Value.Description = "";
            }

            // Shared by all pipes of the run. New valve junctions go into pModelInfo.Junctions and
            // pJunctionDict; this set records every valve node ID issued, so none repeats.
            HashSet<string> pValveIDSet = new HashSet<string>();
            int nCounter = 0;
            bool bCancel = false;
            await QueuedTask.Run(async () =>
            {
                while (pPipeCursor.MoveNext())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    checkCancellation?.Invoke();

                    if (worker != null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Integer percentage of rows started; the worker hears only of new highs,
                    // while reportProgress is called for every row.
                    int percentComplete = (100 * nCounter / (int)nPipeCount);
                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    reportProgress?.Invoke(nCounter, (int)nPipeCount, "Adding valves to the network...");
                    nCounter++;
                    Feature pPipeFeature = (Feature)pPipeCursor.Current;
                    string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);

                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    if (!pPipeDict.ContainsKey(sPipeID)) continue;

                    Pipe pPipe = pPipeDict[sPipeID];
                    if (!pPipe.Active) continue;

                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    if (!pJunctionDict.ContainsKey(sFromID) || !pJunctionDict.ContainsKey(sToID)) continue;
                    Geometry pPipeGeometry = pPipeFeature.GetShape();
                    if (pPipeGeometry == null || pPipeGeometry.IsEmpty) continue;

                    // Search valves which are crossed by the pipe
                    bool bValveFound = false;
                    // Valves within EditValveLatDist of the line are treated as lying on this
                    // pipe.
                    Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeometry, pRegInfo.EditValveLatDist);

                    string sValveFilter = pRegInfo.IsolationValveWhereClause;

                    RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveFilter);
                    // pMainPipe holds the remaining piece of the pipe. It is replaced after each
                    // split, so later valves are measured against what is left.
                    Polyline pMainPipe = (Polyline)pPipeGeometry;
                    // Part numbers start at 2 because the counter is incremented before use,
                    // giving P1_PART2, then P1_PART3.
                    int nPartCounter = 1;
                    while (pValveCursor!= null && pValveCursor.MoveNext())
                    {
                        ReadOnlyPointCollection pPoints = pMainPipe.Points;
                        if (pPoints == null || pPoints.Count < 2) continue;
                        
                        Feature pValve = (Feature)pValveCursor.Current;
                        
                        Geometry pValveGeometry = pValve.GetShape();
                        
                        if (pValveGeometry == null || pValveGeometry.IsEmpty) continue;
                        MapPoint pValvePt = null;
                        MapPoint pValvePt2 = null;
                        // A point valve gives one location, and a line valve gives both of its end
                        // points, which are passed together to the distance calls below. Other
                        // geometry types are ignored.
                        if (pValveGeometry is MapPoint)
                        {
                            pValvePt = (MapPoint)pValveGeometry;
                        }
                        else if (pValveGeometry is Polyline)
                        {
                            Polyline pPolyPts = (Polyline)pValveGeometry;
                            if (pPolyPts.PointCount < 1) continue;
                            pValvePt = pPolyPts.Points[0];
                            pValvePt2 = pPolyPts.Points[pPolyPts.PointCount - 1];
                           
                        }
                        else
                        {
                            continue;
                        }

                        if (pValvePt == null || pValvePt.IsEmpty) continue;

                        MapPoint pFromPt = pPoints[0];
                        MapPoint pToPt = pPoints[pPoints.Count - 1];
                        double rTotalLength = pMainPipe.Length;
                        // The distances from each current pipe end to the valve decide whether the
                        // valve sits at an end or inside the pipe, and where to cut.
                        double rFromLen = GISTools.GetDistance(pFromPt, pValvePt, pValvePt2);
                        double rToLen = GISTools.GetDistance(pToPt, pValvePt, pValvePt2);
                        if (rTotalLength <= 0 || (rFromLen + rToLen) <= 0) continue;

                        string sValveID = "";
                        // With no valve ID field configured, the valve's object ID is used as its
                        // ID.
                        if (!string.IsNullOrEmpty(pRegInfo.IsolationValveIDFld))
                        {
                            int nValveFldID = pValve.FindField(pRegInfo.IsolationValveIDFld);
                            sValveID = StringHandling.DBObj2Str(pValve[nValveFldID]);
                        }
                        else
                            sValveID = pValve.GetObjectID().ToString();

                        double rSize = 0;
                        if (nValveSizeFld >= 0)
                        {
                            rSize = StringHandling.DBObj2Dbl(pValve[nValveSizeFld]);
                        }
                        // The from end is tested first, so when both ends are within the distance
                        // the from junction is the one renamed. Example: with EditValveLatDist 1,
                        // rFromLen 0.4 and rToLen 12 rename the from junction, while rFromLen 6
                        // and rToLen 0.5 rename the to junction.
                        if (rFromLen <= pRegInfo.EditValveLatDist) {
                            //  this pipe connect with the valve 
                            string sValveNodeID = "";
                            // A junction already named after the valve is reused. sFromID is then
                            // replaced so later valves on this pipe work from the valve node.
                            if (sFromID == sValveID) sValveNodeID = sFromID;
                            else sValveNodeID = RenameJunctionToValveNode(pModelInfo, pJunctionDict, sFromID, sValveID, pValveIDSet);
                            if (pValveSizeDict != null) pValveSizeDict[sValveNodeID] = rSize;
                            sFromID = sValveNodeID;
                        }
                        else if (rToLen <= pRegInfo.EditValveLatDist)
                        {
                            //  this pipe connect with the valve 
                            string sValveNodeID = "";
                            if (sToID == sValveID) sValveNodeID = sToID;
                            else sValveNodeID = RenameJunctionToValveNode(pModelInfo, pJunctionDict, sToID, sValveID, pValveIDSet);
                            if (pValveSizeDict != null) pValveSizeDict[sValveNodeID] = rSize;
                            sToID = sValveNodeID;
                        }
                        else
                        {
                            // insert junction into the pipe, and divide the pipe into two pipes
                            LineLengthReference pPipeRef = new LineLengthReference(pMainPipe);
                            // Split case: the valve lies more than EditValveLatDist from both
                            // ends. A new valve junction is placed at the valve point, the side
                            // toward the nearer end becomes the new _PART pipe, and pPipe keeps
                            // the rest.
                            nPartCounter++;

                            Junction pNewJunction = new Junction();
                            string sValveId = GetUniqueValveNodeId(sValveID, pJunctionDict, pValveIDSet);
                            pNewJunction.AssetId = sValveId;
                            
                            pNewJunction.X = pValvePt.X;
                            pNewJunction.Y = pValvePt.Y;
                            if (pValveSizeDict != null) pValveSizeDict[sValveId] = rSize;

                            Pipe pNewPipe = new Pipe();
                            pNewPipe.AssetId = pPipe.AssetId + "_PART" + nPartCounter.ToString();


                            // Elevation is interpolated linearly by distance. With rFromLen 30,
                            // rToLen 70, from elevation 10 and to elevation 20, the weights are
                            // 0.7 and 0.3, giving 13.
                            double rElevation = pJunctionDict[sFromID].Elevation;
                            double rMainLen = pPipe.Length;
                            double rLen = 5;
                            // Valve nearer the from end: pPipe now starts at the valve junction
                            // and keeps the geometry from the cut to the end, while the new pipe
                            // runs from the old from node to the valve. Example: model length 100
                            // with rFromLen 30 and rToLen 70 gives the new pipe 30 and pPipe 70.
                            // Model lengths are scaled from pPipe.Length, and geometry from the
                            // shape length.
                            if (rFromLen < rToLen)
                            {
                                rElevation = (rToLen / (rFromLen + rToLen) * pJunctionDict[sFromID].Elevation + rFromLen / (rFromLen + rToLen) * pJunctionDict[sToID].Elevation);
                                pPipe.FromNodeId = pNewJunction.AssetId;

                                rLen = rMainLen * rFromLen / (rFromLen + rToLen);
                                rMainLen -= rLen;
                                pMainPipe = pPipeRef.GetContinousDefect(rTotalLength * (rFromLen/(rFromLen+rToLen)) , rTotalLength);
                                pPipe.Points = GISTools.GetVertixPoints(pMainPipe);

                                pNewPipe.FromNodeId = sFromID;
                                pNewPipe.ToNodeId = pNewJunction.AssetId;
                                // sFromID now names the valve junction, so a further valve on this
                                // pipe splits the remaining piece rather than the original pipe.
                                sFromID = pNewJunction.AssetId;
                                Polyline pNewLine = pPipeRef.GetContinousDefect(0, rTotalLength * (rFromLen / (rFromLen + rToLen)));
                                pNewPipe.Points = GISTools.GetVertixPoints(pNewLine);
                            }
                            else
                            {
                                // Valve nearer the to end, or equidistant: pPipe ends at the valve
                                // junction and keeps the from side, while the new pipe runs from
                                // the valve junction to the old to node.
                                rElevation = (rToLen / (rFromLen + rToLen) * pJunctionDict[sFromID].Elevation + rFromLen / (rFromLen + rToLen) * pJunctionDict[sToID].Elevation);
                                pPipe.ToNodeId = pNewJunction.AssetId;
                                rLen = rMainLen * rToLen / (rFromLen + rToLen);
                                rMainLen -= rLen;
                                pMainPipe = pPipeRef.GetContinousDefect(0, rTotalLength * (rFromLen / (rFromLen + rToLen)));
                                pPipe.Points = GISTools.GetVertixPoints(pMainPipe);

                                pNewPipe.FromNodeId = pNewJunction.AssetId;
                                pNewPipe.ToNodeId = sToID;
                                sToID = pNewJunction.AssetId;
                                Polyline pNewLine = pPipeRef.GetContinousDefect(rTotalLength * (rFromLen / (rFromLen + rToLen)) , rTotalLength);
                                pNewPipe.Points = GISTools.GetVertixPoints(pNewLine);
                            }

                            pNewJunction.Elevation = (float)Math.Round(rElevation, 2);
                            pModelInfo.Junctions.Add(pNewJunction);
                            pJunctionDict[sValveId] = pNewJunction;
                            // Both lengths are floored at 5 before rounding to two decimals, so a
                            // cut close to an end still yields pieces of length 5.
                            if (rLen <= 5) rLen = 5;
                            if (rMainLen <= 5) rMainLen = 5;
                            pPipe.Length = (float)Math.Round(rMainLen, 2);
                            pNewPipe.Length = (float)Math.Round(rLen, 2);
                            pModelInfo.Pipes.Add(pNewPipe);
                            // Only a split sets bValveFound. Renaming an end junction does not, so
                            // such a pipe keeps one whole-pipe customer count.
                            bValveFound = true;
                            pValvePt = null;
                            pValvePt2 = null;
                        }
                    }
                    if (pCustomerLayer != null)
                    {
                        if (!bValveFound)
                        {
                            // Get affected customer
                            List<long> pCustomerList = new List<long>();
                            Dictionary<string, CustomerCount> pCustomCat = null;
                            if (nCatFldIndex >= 0) pCustomCat = new Dictionary<string, CustomerCount>();
                            int nCustomerCount = 0;
                            await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeGeometry, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                            if (pCustomerList != null) nCustomerCount = pCustomerList.Count;

                            if (pCustomCat != null && pPipeCustomCatDict != null)
                            {
                                pPipeCustomCatDict[sPipeID] = pCustomCat;
                            }
                            pPipeDict[sPipeID].Description = nCustomerCount.ToString();

                            if (pPipeCostomList != null) {
                                pPipeCostomList[sPipeID] = pCustomerList;
                            }
                            pCustomCat = null;
                        }
                        else
                        {
                            // After a split, customers are counted per piece: the original pipe
                            // and every pipe whose ID contains this pipe's ID followed by _PART.
                            if (pModelInfo.Pipes != null)
                            {
                                foreach (Pipe pNewPipe in pModelInfo.Pipes)
                                {
                                    string sAssetID = pNewPipe.AssetId;
                                    if (sAssetID != sPipeID && sAssetID.IndexOf(sPipeID + "_PART") < 0) continue;
                                    if (pNewPipe.Points == null || pNewPipe.Points.Count < 1) continue;
                                    // Pieces are rebuilt from their stored vertex lists, so the
                                    // customer search uses the cut geometry instead of the full
                                    // feature shape.
                                    Polyline pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pNewPipe.Points));
                                    List<long> pCustomerList = new List<long>();
                                    Dictionary<string, CustomerCount> pCustomCat = null;
                                    if (nCatFldIndex >= 0) pCustomCat = new Dictionary<string, CustomerCount>();
                                    int nCustomerCount = 0;
                                    await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sAssetID, pLine, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                                    if (pCustomerList != null) nCustomerCount = pCustomerList.Count;

                                    // Unlike the unsplit case, empty category dictionaries are not
                                    // stored for split pieces.
                                    if (pCustomCat != null && pPipeCustomCatDict != null && pCustomCat.Count > 0)
                                    {
                                        pPipeCustomCatDict[sAssetID] = pCustomCat;
                                    }
                                    pNewPipe.Description = nCustomerCount.ToString();
                                    if (pPipeCostomList != null) {
                                        pPipeCostomList[sAssetID] = pCustomerList;
                                    }
                                    pCustomCat = null;
                                }
                            }
                        }
                    }
                }
            });
            if (bCancel) return null;
            return pModelInfo;
        }


        /// <summary>
        /// Builds the PoundArea schema. It starts with AssetID, then adds one field per browsable
        /// PoundInfo property except UID and Pipes: string maps to String, int, long or int? to
        /// Integer, float, double or double? to Double, and bool or bool? to SmallInteger.
        /// Properties of other types get no field. SmallValves and LargeValves are added if
        /// reflection did not produce them, followed by Isolated1 to Isolated20 and LowPressure1 to
        /// LowPressure20.
        /// </summary>
        private static List<FieldDescription> GetPoundAreaFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();
            fields.Add(new FieldDescription("AssetID", FieldType.String));
            PoundInfo pPoundInfo = new PoundInfo();
            PropertyInfo[] customPropertyInfos = pPoundInfo.GetType().GetProperties();
            foreach (PropertyInfo pro in customPropertyInfos)
            {
                if (pro.Name == "UID" || pro.Name == "Pipes") continue;
                if (!pro.IsFieldBrowsable()) continue;
                if (pro.PropertyType == typeof(string))
                {
                    fields.Add(new FieldDescription(pro.Name, FieldType.String));
                }
                else if (pro.PropertyType == typeof(long) || pro.PropertyType == typeof(int) || pro.PropertyType == typeof(int?))
                {
                    fields.Add(new FieldDescription(pro.Name, FieldType.Integer));
                }
                else if (pro.PropertyType == typeof(float) || pro.PropertyType == typeof(double) || pro.PropertyType == typeof(double?))
                {
                    fields.Add(new FieldDescription(pro.Name, FieldType.Double));
                }
                else if (pro.PropertyType == typeof(Boolean) || pro.PropertyType == typeof(Boolean?))
                {
                    fields.Add(new FieldDescription(pro.Name, FieldType.SmallInteger));
                }
            }
            if (!fields.Any(p => p.Name == "SmallValves")) fields.Add(new FieldDescription("SmallValves", FieldType.Integer));
            if (!fields.Any(p => p.Name == "LargeValves")) fields.Add(new FieldDescription("LargeValves", FieldType.Integer));

            // Twenty slots of each kind cap how many customer categories can be written;
            // CreatePundAreaMapAsync skips any category whose numbered field is missing.
            for (int i = 1; i <= 20; i++)
            {
                fields.Add(new FieldDescription("Isolated" + i.ToString(), FieldType.Integer));
            }
            for (int i = 1; i <= 20; i++)
            {
                fields.Add(new FieldDescription("LowPressure" + i.ToString(), FieldType.Integer));
            }
            
            return fields;
        }
        /// <summary>
        /// Opens the file geodatabase at sGeoDBPath if the folder exists, otherwise creates it,
        /// then defines a polyline feature class PoundArea in the given spatial reference with the
        /// fields from GetPoundAreaFields. Returns false only when no geodatabase object is
        /// obtained. The work runs on the QueuedTask thread used for the schema calls.
        /// </summary>
        private static async Task<bool> CreatePoundAreaGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {

            return await QueuedTask.Run(() =>
            {
                Geodatabase gdb = null;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    FileGeodatabaseConnectionPath connectionEnterprise = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    gdb = SchemaBuilder.CreateGeodatabase(connectionEnterprise);
                }

                if (gdb != null)
                {
                    SchemaBuilder pBuilder = new SchemaBuilder(gdb);
                    FeatureClassDescription pFeatureClassDescription = new FeatureClassDescription(
                        "PoundArea",
                        GetPoundAreaFields(),
                        new ShapeDescription(GeometryType.Polyline, pSpatialRef));

                    FeatureClassToken pFeatureClassToken = pBuilder.Create(pFeatureClassDescription);

                    // Save the changes
                    bool bResult = pBuilder.Build();
                    if (bResult == false) return true;
                    return true;
                }
                else
                    return false;
            });
        }

        /// <summary>
        /// Writes the pounded areas of a valve criticality result to the Pounded Areas layer and
        /// symbolises it. If the layer is absent, a file geodatabase named after the project key
        /// plus .gdb is opened or created, and a layer is added from its PoundArea class. Each pipe
        /// of each pound becomes its own polyline row carrying that pound's attributes, so one
        /// pound appears as several rows sharing values. Errors are shown as a message rather than
        /// thrown.
        /// </summary>
        public static async Task CreatePundAreaMapAsync(ValveCriticalityInfo pDataInfo)
        {
            if (pDataInfo.PoundInfos == null || pDataInfo.PoundInfos.Count < 1) return;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            WaterModelInfo pModelInfo = pDataInfo.ModelInfo;
            if (pModelInfo == null) return;

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            if (pPipeDict == null) return;
            try
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Pounded Areas");
                if (pLayer == null)
                {
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath = sPath + ".gdb";
                    if (!await CreatePoundAreaGeodatabase(sPath,MapView.Active.Map.SpatialReference)) return;
                    pLayer =await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\PoundArea", "Pounded Areas");
                }
                if (pLayer == null) return;
                await QueuedTask.Run(async () =>   // 创建一个新的内部异步状态机替代原有的包含await的异步方法。而外部的QueuedTask.Run如果作了处理会自动异步，如果没有则使用同步方式。
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;
                    // An empty QueryFilter matches every row, so all earlier results are cleared
                    // before the new ones are inserted.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    HashSet<string> pCustomerTypes = pDataInfo.GetCustomerTypes();
                    // One row buffer is reused for all inserts, so fields are rewritten for each
                    // row, with nulls written explicitly and category slots reset to 0.
                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            foreach (PoundInfo pPoundInfo in pDataInfo.PoundInfos)
                            {
                                if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) continue;
                                Geometry pGeometry = null;
                                foreach (string sPipeID in pPoundInfo.PipeIDs)
                                {
                                    if (string.IsNullOrEmpty(sPipeID) || !pPipeDict.ContainsKey(sPipeID)) continue;
                                    Pipe pPipe = pPipeDict[sPipeID];
                                    if (pPipe == null || pPipe.Points == null || pPipe.Points.Count < 1) continue;
                                    // Each pipe's stored vertices become its row geometry. Pipes
                                    // missing from the model or without points are skipped, and a
                                    // pound with none of its pipes found writes no row.
                                    pGeometry = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                                    if (pGeometry == null) continue;
                                    rowBuffer["Shape"] = pGeometry;
                                    if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = sPipeID;
                                    // Property values are copied by name into any field with the
                                    // same name; a value the field rejects is skipped by the empty
                                    // catch.
                                    foreach (PropertyInfo prop in pPoundInfo.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            if (prop.Name == "UID") continue;
                                            if (rowBuffer.FindField(prop.Name) < 0) continue;
                                            if (prop.GetValue(pPoundInfo, null) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                            }
                                            else
                                            {
                                                rowBuffer[prop.Name] = prop.GetValue(pPoundInfo, null);
                                            }
                                        }
                                        catch { }
                                    }
                                    // Valve counts by size are written only when a valve size
                                    // field is configured.
                                    if (!string.IsNullOrEmpty(pAssetReginfo.IsolationValveSizeFld))
                                    {
                                        if (rowBuffer.FindField("SmallValves")>=0) rowBuffer["SmallValves"] = pPoundInfo.SmallValves;
                                        if (rowBuffer.FindField("LargeValves")>=0) rowBuffer["LargeValves"] = pPoundInfo.LargeValves;
                                    }
                                    // Category i, in the order the customer-type set enumerates,
                                    // goes to field Isolated{i+1}. Each slot is first set to 0, so
                                    // a pound without that category shows 0. Example: types
                                    // {Residential, Commercial} fill Isolated1 and Isolated2; a
                                    // 21st type has no field and is skipped.
                                    if (pCustomerTypes != null && pCustomerTypes.Count > 0)
                                    {
                                        for (int i = 0; i < pCustomerTypes.Count; i++)
                                        {
                                            int nFldIndex = rowBuffer.FindField("Isolated" + (i + 1));
                                            if (nFldIndex < 0) continue;
                                            rowBuffer[nFldIndex] = 0;
                                            if (pPoundInfo.CatCustomers != null && pPoundInfo.CatCustomers.ContainsKey(pCustomerTypes.ElementAt(i)))
                                            {
                                                rowBuffer[nFldIndex] = pPoundInfo.CatCustomers[pCustomerTypes.ElementAt(i)].Count;
                                            }
                                        }
                                    }
                                    // The LowPressure fields use the same numbering as the
                                    // Isolated fields, so slot n refers to the same category in
                                    // both.
                                    if (pCustomerTypes != null && pCustomerTypes.Count > 0)
                                    {
                                        for (int i = 0; i < pCustomerTypes.Count; i++)
                                        {
                                            int nFldIndex = rowBuffer.FindField("LowPressure" + (i + 1));
                                            if (nFldIndex < 0) continue;
                                            rowBuffer[nFldIndex] = 0;
                                            if (pPoundInfo.LowPressureCustomers != null && pPoundInfo.LowPressureCustomers.ContainsKey(pCustomerTypes.ElementAt(i)))
                                            {
                                                rowBuffer[nFldIndex] = pPoundInfo.LowPressureCustomers[pCustomerTypes.ElementAt(i)].Count;
                                            }
                                        }
                                    }
                                    // A failed insert is swallowed, and the remaining rows are
                                    // still inserted.
                                    try
                                    {
                                        insertCursor.Insert(rowBuffer);
                                    }
                                    catch { }
                                }
                                pGeometry = null;
                            }
                            insertCursor.Flush();
                        }
                    }
                    // With more than 99 pounds, the layer is classified by valve count or by
                    // disrupted service. Otherwise a unique-value renderer on ID, drawn as 2-point
                    // solid red lines, is applied and the layer is made visible.
                    if (pDataInfo.PoundInfos.Count > 99)
                    {
                        int nAssetType = (int)WaterAssetType.Pipe;
                        CIMSymbolReference pDefaultSymRef = MappingTool.GetDefaultSymbolRef(true, nAssetType, ColorFactory.Instance.GreenRGB, false, 0, false);

                        // Five natural-breaks classes on ValveCount, using the default pipe symbol
                        // as the template when one is available.
                        if (pAssetReginfo.IsolationBasedOn == IsolationBased.Valves)
                        {
                            var col = new GraduatedColorsRendererDefinition();
                            col.ClassificationField = "ValveCount";
                            col.ClassificationMethod = ArcGIS.Core.CIM.ClassificationMethod.NaturalBreaks; //choose any method from the CIM
                            col.BreakCount = 5;
                            col.ColorRamp = MappingTool.GetColorRamp();
                            GraduatedColorsRendererDefinition gcDef = col;
                            if (pDefaultSymRef != null)
                            {
                                gcDef.SymbolTemplate = pDefaultSymRef;
                            }
                            var renderer = (CIMClassBreaksRenderer)pLayer.CreateRenderer(gcDef);
                            renderer.Heading = "Number of Valves to Isolate";
                            pLayer.SetRenderer(renderer);
                        }
                        else
                        {
                            // Two classes on ServiceDisrupted: 0 is drawn green and labelled No,
                            // -1 is drawn red and labelled Yes, and other values fall to the
                            // default symbol.
                            List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "0" } } };
                            CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass()
                            {
                                Editable = true,
                                Label = "Disconnected Demand: No",
                                Patch = PatchShape.Default,
                                Symbol = MappingTool.GetDefaultSymbolRef(true, nAssetType, ColorFactory.Instance.GreenRGB, false, 0, false),
                                Visible = true,
                                Values = listUniqueValuesCat1.ToArray()
                            };
                            List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "-1" } } };
                            CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass()
                            {
                                Editable = true,
                                Label = "Disconnected Demand: Yes",
                                Patch = PatchShape.Default,
                                Symbol = MappingTool.GetDefaultSymbolRef(true, nAssetType, ColorFactory.Instance.RedRGB, false, 0, false),
                                Visible = true,
                                Values = listUniqueValuesCat2.ToArray()
                            };
                            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass>() { uniqueValueClassCat1, uniqueValueClassCat2 };

                            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup() { Classes = listUniqueValueClasses.ToArray() };

                            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup>() { uvg };
                            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer()
                            {
                                UseDefaultSymbol = true,
                                DefaultLabel = "all other values",
                                DefaultSymbol = MappingTool.GetDefaultSymbolRef(true, nAssetType, null, false, 0, false),
                                Groups = listUniqueValueGroups.ToArray(),
                                Fields = new string[] { "ServiceDisrupted" }
                            };
                            pLayer.SetRenderer(uvr);
                        }
                    }
                    else
                    {

                        CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 2, SimpleLineStyle.Solid).MakeSymbolReference();
                        UniqueValueRendererDefinition uvr = new UniqueValueRendererDefinition()
                        {
                            ValueFields = new string[] { "ID" }.ToList(),
                            SymbolTemplate = pSymRef
                        };

                        CIMRenderer cimRenderer = pLayer.CreateRenderer(uvr);
                        pLayer.SetRenderer(cimRenderer);
                        pLayer.SetVisibility(true);
                    }
                });
            }
            catch (Exception ex)
            {

                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);

            }
            
        }

        /// <summary>
        /// Isolates one pipe by asset ID against the current model and layers. Depending on the
        /// isolation method, tracing stops at valves from the valve layer or at pipes in the
        /// configured closable-pipe selection. The GIS trace collects isolated pipes, customers and
        /// closed pipes with their valve object IDs; the model graph then drops closed pipes that
        /// are not needed, and the remaining valves are selected on the map. Returns the isolated
        /// pipe IDs, or null when a required input is missing.
        /// </summary>
        public static async Task<List<string>> IsolateSinglePipeAsync(string sAssetId,IsolationInfo pIsolationInfo = null)
        {
            if (string.IsNullOrEmpty(sAssetId)) return null;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return null;
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            Feature feature = await AssetModule.AssetModule.SelectAssetByID((int)WaterAssetType.Pipe, sAssetId);
            if (feature == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe '" + sAssetId + "'.", MessageCategory.Error);
                return null;
            }
            // Get model info
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin data is empty.", MessageCategory.Error);
                return null;
            }

            // Get valve layer
            FeatureLayer pValveLayer = null;
            HashSet<string> pClosablePipeSet = null;
            // The two stopping rules are exclusive. With ClosableValves no closable-pipe set is
            // built, and otherwise no valve layer is opened, so the trace uses only one kind of
            // boundary.
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.ClosableValves)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationValveLayer))
                {
                    pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
                }
            }
            else
            {
                // Closable pipe
                if (!string.IsNullOrEmpty(pRegInfo.IsolationClosablePipes))
                {
                    var pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRegInfo.IsolationClosablePipes);
                    if (pSelInfo != null)
                    {
                        pClosablePipeSet = pSelInfo.GetAssetIDs((int)WaterAssetType.Pipe);
                        // An empty closable selection becomes null, so the trace treats it as
                        // having no closable pipes.
                        if (pClosablePipeSet != null && pClosablePipeSet.Count < 1) pClosablePipeSet = null;
                    }
                }
            }
            // Get customer layer
            FeatureLayer pCustomerayer = null;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                pCustomerayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }
            // Get lateral layer
            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            // Lateral and customer pipe-ID settings are resolved only when a customer layer
            // exists; sCustomerPipeIDFld stays empty unless the field is found.
            if (pCustomerayer!=null)
            {
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PrivateLateral)
                {
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                    {
                        pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                    }
                }
                else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeIDField)
                {
                    int nCustomerPipeIDFld = -1;
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField)) nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerayer, pRegInfo.IsolationPipeIDField);
                    if (nCustomerPipeIDFld >= 0) sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
                }
            }


            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();
            HashSet<string> pIsolatedPipeSet = new HashSet<string>();
            // Maps each closed pipe ID to the valve object ID that closes it, or to -1 for a
            // closable pipe with no valve feature.
            Dictionary<string, long> pClosedPipeList = new Dictionary<string, long>();

            await QueuedTask.Run(async() =>
            {
                // Only this top-level call receives FirstPipeValveInfo, so valve details are
                // recorded for the broken pipe alone.
                FirstPipeValveInfo pFirstPipeValveInfo = new FirstPipeValveInfo();
                pFirstPipeValveInfo.ModelInfo = pModelInfo;
                bool bResult = await IsolateSinglePipeAsync(feature, pAssetLayer, pValveLayer, pCustomerayer,pCustomerList,sPipeIDField,pIsolatedPipeSet,pClosedPipeList,0,pRegInfo.IsolationCustomerSearchDistance, pLateralLayer, pRegInfo.EditValveLatDist,
                    pClosablePipeSet, sCustomerPipeIDFld, pRegInfo.IsolationValveWhereClause,pFirstPipeValveInfo);
                if (bResult)
                {
                    // Build the map
                    Map pMap = Map.BuildModelMap(pModelInfo, null, null, false, false);
                    // If the model map cannot be built, the task ends early. The GIS trace's
                    // isolated pipes and customers are still returned, but no valves are selected
                    // or listed.
                    if (pMap == null) return;
                    Dictionary<string, Node> pNodeDict = pMap.GetNodeDictionary();
                    Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
                    HashSet<string> pWaterSourceNodes = pModelInfo.GetWaterSourceNodeSet();

                    // 如果断管的终端是dead end，则只处理一个阀门
                    bool bDeadEnd = false;
                    
                    // Prunes closed pipes. With several, each is tested with IsolateLink requiring
                    // a non-null result from both ends, bounded by the remaining closed pipes; a
                    // passing pipe is removed from the closed set and its pipes join the isolated
                    // set, until one remains. With a single closed pipe, a one-sided test decides
                    // the dead-end case.
                    if (pClosedPipeList != null && pClosedPipeList.Count > 0)
                    {
                        
                        if (pClosedPipeList.Count > 1)
                        {
                            // A copy is enumerated because pClosedPipeList is modified in the
                            // loop; pNewClosablePipeDict is the shrinking boundary used by the
                            // later tests.
                            Dictionary<string, long> pCheckList = new Dictionary<string, long>(pClosedPipeList);
                            Dictionary<string, long> pNewClosablePipeDict = new Dictionary<string, long>(pClosedPipeList);
                            HashSet<string> pRemoveValveList = new HashSet<string>();
                            foreach(KeyValuePair<string,long> pClosedPipe in pCheckList)
                            {
                                if (!pPipeDict.ContainsKey(pClosedPipe.Key)) continue;

                                pMap.ResetVisisted();
                                HashSet<string> pNewClosedPipeList = new HashSet<string>();

                                HashSet<string> pNewList = IsolateLink(pPipeDict[pClosedPipe.Key], pMap, pWaterSourceNodes, pNodeDict, pNewClosablePipeDict, pNewClosedPipeList,true);
                                if (pNewList != null)
                                {
                                    pClosedPipeList.Remove(pClosedPipe.Key);
                                    pNewClosablePipeDict.Remove(pClosedPipe.Key);
                                    pRemoveValveList.Add(pClosedPipe.Key);
                                    AddToList(pIsolatedPipeSet, pNewList);
                                }
                                // At least one closed pipe is always kept.
                                if (pClosedPipeList.Count <= 1)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var pClosedPipe = pClosedPipeList.First();
                            if (pPipeDict.ContainsKey(pClosedPipe.Key))
                            {
                                Dictionary<string, long> pNewClosablePipeDict = new Dictionary<string, long>(pClosedPipeList);
                                pMap.ResetVisisted();
                                HashSet<string> pNewClosedPipeList = new HashSet<string>();
                                HashSet<string> pNewList =  IsolateLink(pPipeDict[pClosedPipe.Key], pMap, pWaterSourceNodes,pNodeDict, pNewClosablePipeDict, pNewClosedPipeList, false);
                                // A non-empty one-sided result marks a dead end, and SecondValveID
                                // is then not added separately below.
                                if (pNewList !=null && pNewList.Count > 0)
                                {
                                    bDeadEnd = true;
                                    AddToList(pIsolatedPipeSet, pNewList);
                                    if (pFirstPipeValveInfo != null && pFirstPipeValveInfo.SecondValveID >= 0  && pFirstPipeValveInfo.FirstConnectedPipes != null)
                                    {
                                        if (pClosedPipeList != null)
                                        {
                                            // If the pipes found include any on the first valve's
                                            // side, the valve recorded for this closed pipe is
                                            // replaced by the second valve.
                                            bool hasCommon = pFirstPipeValveInfo.FirstConnectedPipes.Intersect(pNewList).Any();
                                            if (hasCommon)
                                            {
                                                if (pClosedPipeList.ContainsKey(pClosedPipe.Key)) pClosedPipeList[pClosedPipe.Key] = pFirstPipeValveInfo.SecondValveID;
                                            }
                                        }
                                        
                                    }
                                }
                                
                            }
                        }
                    }
                    // The gathered values are object IDs, so they select valves directly through
                    // QueryFilter.ObjectIDs; closable-pipe entries of -1 are skipped.
                    if (pValveLayer != null &&  pClosedPipeList.Count > 0)
                    {
                        // The second valve on the broken pipe is added unless the dead-end case
                        // was found.
                        if (pFirstPipeValveInfo != null && pFirstPipeValveInfo.SecondValveID >= 0 && !bDeadEnd) pValveList.Add(pFirstPipeValveInfo.SecondValveID);
                        foreach (var valve in pClosedPipeList)
                        {
                            if (valve.Value < 0) continue;
                            pValveList.Add(valve.Value);
                        }
                        // Select valve
                        if (pValveList.Count > 0)
                        {
                                QueryFilter valveFilter = new QueryFilter { ObjectIDs = pValveList };
                                pValveLayer.Select(valveFilter, SelectionCombinationMethod.New);
                        }
                    }

                }
            });
            // ClosedPipes lists the pipes still closed after pruning; IsolatedCustomers counts the
            // customer IDs collected by the GIS trace.
            if (pIsolationInfo != null)
            {
                if (pValveList == null) pIsolationInfo.ClosedValves = null;
                else pIsolationInfo.ClosedValves = pValveList.Select(l => l.ToString()).ToList();
                pIsolationInfo.IsolatedCustomers = pCustomerList.Count;
                pIsolationInfo.ClosedPipes = pClosedPipeList.Keys.ToList();
            }
            return pIsolatedPipeSet.ToList();

            
        }
        /// <summary>
        /// Traces from both ends of a pipe with IsolateNodeByLinks, with pBoundLinks as the links
        /// that stop the trace, and returns the union of both pipe sets. With bBothEnd, a null
        /// result from either end gives null; otherwise a null end contributes nothing. The caller
        /// resets the map before the first trace, and the second trace is reset here.
        /// </summary>
        private static HashSet<string> IsolateLink(Pipe pPipe, Map pMap, HashSet<string> pWaterSourceNodeSet, Dictionary<string, Node> pNodeDict, Dictionary<string, long> pBoundLinks, HashSet<string> pClosedLinkList, bool bBothEnd = true)
        {
            // 得到目标管道的起点和终点
            if (string.IsNullOrEmpty(pPipe.FromNodeId) || string.IsNullOrEmpty(pPipe.ToNodeId)) return null;

            if (!pNodeDict.ContainsKey(pPipe.FromNodeId) || !pNodeDict.ContainsKey(pPipe.ToNodeId)) return null;
            // 得到起点节点可以到达的水源
            HashSet<string> pFromWaterSourceSet = pMap.IsolateNodeByLinks(pNodeDict[pPipe.FromNodeId], pWaterSourceNodeSet, pBoundLinks, pClosedLinkList, pPipe.AssetId);

            // 得到终点节点可以到达的水源
            pMap.ResetVisisted();
            HashSet<string> pToWaterSourceSet = pMap.IsolateNodeByLinks(pNodeDict[pPipe.ToNodeId], pWaterSourceNodeSet, pBoundLinks, pClosedLinkList, pPipe.AssetId);

            if (bBothEnd)
            {
                if (pFromWaterSourceSet == null || pToWaterSourceSet == null) return null;
                if (pFromWaterSourceSet == null && pToWaterSourceSet == null) return null;
            }

            HashSet<string> pClosedPipeList = new HashSet<string>();
            if (pFromWaterSourceSet != null) pClosedPipeList = new HashSet<string>(pFromWaterSourceSet);
            if (pToWaterSourceSet != null)
            {
                foreach (string sLink in pToWaterSourceSet)
                {
                    if (!pClosedPipeList.Contains(sLink)) pClosedPipeList.Add(sLink);
                }
            }
            return pClosedPipeList;

        }
        /// <summary>
        /// Recursive GIS trace behind IsolateSinglePipeAsync. Each pipe is marked visited and its
        /// customers are added, then its boundary is tested: in closable-pipe mode, membership in
        /// pClosablePipeSet closes it with value -1; otherwise the first valve intersecting its
        /// buffer closes it with that valve's object ID. With no boundary, touching pipes are
        /// traced from their far ends. Only the first call carries pFirtPipeValveInfo, which
        /// changes how valves on the broken pipe are handled.
        /// </summary>
        private static async Task<bool> IsolateSinglePipeAsync(Feature pPipeFeature, FeatureLayer pAssetLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer, List<long> pCustomerList, string sPipeIDField, HashSet<string> pIsolatedPipeIDList, Dictionary<string, long> pClosedPipeList, int nTraceDirection = 0, 
            double rDistance = 500, FeatureLayer pLateralLayer = null, double rValveLatDistance = 0.1, HashSet<string> pClosablePipeSet = null, string sCustomerPipeIDFld="",
            string sValveWhereClause = "", FirstPipeValveInfo pFirtPipeValveInfo = null)
        {
            if (pPipeFeature == null) return false;
            string sPipeID = "";
            if (!string.IsNullOrEmpty(sPipeIDField) && pPipeFeature.FindField(sPipeIDField) >= 0)
            {
                sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
            }
            if (string.IsNullOrEmpty(sPipeID)) return false;
            // A pipe already traced is not traced again, so a loop without valves ends.
            if (pIsolatedPipeIDList.Contains(sPipeID)) return true;
            AddToList(pIsolatedPipeIDList, sPipeID);
            // Search customer layer
            if (pCustomerLayer != null)
            {
                // With a customer pipe-ID field, customers are matched by attribute; field PipeRef
                // and pipe P7 give PipeRef='P7'. Otherwise the filter stays empty.
                string sFilter = "";
                if (!string.IsNullOrEmpty(sCustomerPipeIDFld))
                {
                    sFilter = sCustomerPipeIDFld + "='" + EscapeSqlValue(sPipeID) + "'";
                }
                await AssetModule.AssetModule.AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance, pLateralLayer, rValveLatDistance, sFilter);
            }

            // With no boundary source at all, the trace ends after this pipe's customers, so only
            // the start pipe is processed.
            if (pValveLayer == null && (pClosablePipeSet == null || pClosablePipeSet.Count < 1))
            {
                return true;
            }
            
            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            // A non-null closable set replaces the valve search entirely, so closable pipes never
            // get a valve object ID.
            if (pClosablePipeSet != null)
            {
                if (pClosablePipeSet.Contains(sPipeID))
                {
                    pClosedPipeList[sPipeID] = -1;
                    bValveFound = true;
                }
            }
            else
            {
                // Check if this pipe is crossed by valve
                Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveWhereClause);
                // Only the first valve found is recorded as this pipe's closing valve.
                if (pValveCursor != null && pValveCursor.MoveNext())
                {
                    Feature pValve = (Feature)pValveCursor.Current;
                    pClosedPipeList[sPipeID] = pValve.GetObjectID();
                    long nFirstValveId = pValve.GetObjectID();
                    // Recursive calls stop at the first valve. On the broken pipe itself, a single
                    // valve does not stop the trace; instead the pipe is traced only from the end
                    // away from the valve.
                    if (pFirtPipeValveInfo == null) bValveFound = true;
                    else
                    {
                        pFirtPipeValveInfo.FirstValveID = nFirstValveId;
                        Geometry pValveShape = pValve.GetShape();
                        MapPoint pFromPt = pPoints[0];
                        MapPoint pToPt = pPoints[pPoints.Count - 1];
                        // Two valves on the broken pipe bound it on both sides, so no neighbours
                        // are traced. The pipes connected at each end are recorded according to
                        // which valve is nearer the first vertex.
                        if (pValveCursor.MoveNext())
                        {
                            // There is another valve on thid pipe, there is no need to trace
                            Feature pSecondValve = (Feature)pValveCursor.Current;
                            pFirtPipeValveInfo.SecondValveID = pSecondValve.GetObjectID();
                            bValveFound = true;

                            Geometry pValveShape2 = pSecondValve.GetShape();
                            double rFromDist1 = pValveShape.GetDistance(pFromPt);
                            double rFromDist2 = pValveShape2.GetDistance(pFromPt);
                            // When the first valve is nearer the first vertex, the pipes returned
                            // for -1 are stored as its side and those returned for 1 as the second
                            // valve's side; otherwise the two are swapped.
                            if (rFromDist1 <= rFromDist2)
                            {
                                pFirtPipeValveInfo.FirstConnectedPipes = pFirtPipeValveInfo.ModelInfo.GetConnectedPipes(sPipeID, -1);
                                pFirtPipeValveInfo.SecondConnectedPipes = pFirtPipeValveInfo.ModelInfo.GetConnectedPipes(sPipeID, 1);
                            }
                            else
                            {
                                pFirtPipeValveInfo.FirstConnectedPipes = pFirtPipeValveInfo.ModelInfo.GetConnectedPipes(sPipeID, 1);
                                pFirtPipeValveInfo.SecondConnectedPipes = pFirtPipeValveInfo.ModelInfo.GetConnectedPipes(sPipeID, -1);
                            }
                        }
                        else
                        {
                            
                            double rFromDist = pValveShape.GetDistance(pFromPt);
                            double rToDist = pValveShape.GetDistance(pToPt);
                            // With one valve, the trace goes away from it. Example: a valve 2 from
                            // the first vertex and 40 from the last gives direction 1, so only the
                            // last-vertex side is traced; ties also give 1.
                            if (rFromDist <= rToDist) nTraceDirection = 1;
                            else nTraceDirection = -1;
                        }
                    }
                }
            }
            // The neighbour rule matches IsolateBrokenPipeAsync: a neighbour starting at this
            // point continues from its last vertex (1), and any other neighbour continues from its
            // first vertex (-1).
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'", SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                // Connect to the first pipe point
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList, sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld,
                                    sValveWhereClause);
                            }
                            else
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList, sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld,
                                    sValveWhereClause);
                            }

                        }
                    }
                }
            }

            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                if (!bValveFound)
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'", SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                // Connect to the first pipe point
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList, sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld,
                                    sValveWhereClause);
                            }
                            else
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer,pCustomerLayer, pCustomerList, sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld,
                                    sValveWhereClause);
                            }

                        }
                    }
                }
            }
            // Returns true whether or not a boundary was found; recursive results are not checked.
            return true;
        }
    }
}
