/*
 * Finds the valves or closable pipes that bound a connected group of pipes around a given pipe,
 * counts the customers served along those pipes, and prepares and maps the data for that analysis.
 * Two sources are walked: GIS layers (pipes, valves, customers, laterals), searched through
 * LayerWrapper and traced recursively pipe by pipe from shared end points, and an in-memory
 * WaterModelInfo graph walked through Map traversal methods. GetPipeSplitModel and
 * GetPipeSplitModelByClosablePipes build a copied model whose junctions carry "ATVALVE_" valve
 * node IDs or a closable pipe ID in Description. GetClosableValveNodeDict turns those junctions
 * into the closable-valve map that the IsolateBrokenPipe overloads take. CreatePundAreaMapAsync
 * writes the resulting PoundInfo groups to a file geodatabase layer and renders it.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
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
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Map = CyneTra.Core.GraphTree.Map;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Tools for isolation
    /// </summary>
    public class IsolationUtl
    {

        #region Polygon Boundary
        /// <summary>
        /// Appends nID only when it is absent, so the list keeps set semantics; List.Contains is a
        /// linear scan, so each call costs time in proportion to the list length.
        /// </summary>
        private static void AddToList(List<long> pList, long nID)
        {
            if (!pList.Contains(nID))
                pList.Add(nID);
        }
        /// <summary>
        /// String form used for valve IDs and traced pipe IDs; a repeated ID is ignored, so
        /// pValveList and PondPipes never hold the same ID twice.
        /// </summary>
        private static void AddToList(List<string> pList, string sID)
        {
            if (!pList.Contains(sID))
                pList.Add(sID);
        }
        /// <summary>
        /// Merges every ID of pNewList into pList; a null pNewList is a no-op, so callers can pass
        /// the nullable result of a Map traversal straight in without checking it first.
        /// </summary>
        private static void AddToList(HashSet<string> pList, HashSet<string> pNewList)
        {
            if (pNewList is null) return;
            foreach (string nID in pNewList)
            {
                if (!pList.Contains(nID))
                    pList.Add(nID);
            }
        }
        /// <summary>
        /// Single-ID form used to record closed valve nodes and highlighted pipe IDs.
        /// </summary>
        private static void AddToList (HashSet<string> pList, string sID)
        {
            if (!pList.Contains(sID))
                pList.Add(sID);
        }

        /// <summary>
        /// Get JunctionID of valve
        /// </summary>
        /// <param name="sValveID"></param>
        /// <param name="pJunctionDict"></param>
        /// <param name="pValveIDSet"></param>
        /// <returns></returns>
        private static string GetUniqueValveNodeId(string sValveID, Dictionary<string, Junction> pJunctionDict, HashSet<string> pValveIDSet)
        {
            // The "ATVALVE_" prefix is what GetClosableValveNodeDict looks for to recognise a
            // valve node and strip back to the valve ID, so renamed and newly created valve
            // junctions must keep it.
            string sResult = "ATVALVE_" + sValveID;
            string sResult_old = sResult;
            int nCounter = 0;
            // Adds an increasing numeric suffix until the ID is free both in the junction
            // dictionary and in the IDs already issued in this run; for valve V1, a taken
            // "ATVALVE_V1" gives "ATVALVE_V1_1", then "ATVALVE_V1_2". With both collections null
            // the base ID is returned unchecked.
            while (pJunctionDict != null && pJunctionDict.ContainsKey(sResult) || pValveIDSet != null && pValveIDSet.Contains(sResult))
            {
                nCounter++;
                sResult = sResult_old + "_" + nCounter.ToString();
            }

            // Reserving the ID in pValveIDSet keeps two valves with the same valve ID from
            // receiving the same node ID, even before the new junction is added to pJunctionDict.
            if (pValveIDSet != null)
                pValveIDSet.Add(sResult);
            return sResult;
        }
        /// <summary>
        /// Repoints each link end that equals the old node ID; both ends are checked independently,
        /// so a link whose two ends both match is renamed at each.
        /// </summary>
        private static void UpdateLinkNodeId(IEnumerable<ILink> pLinks, string sOldNodeID, string sNewNodeID)
        {
            if (pLinks is null) return;
            foreach (ILink pPipe in pLinks)
            {
                if (pPipe.FromNodeId == sOldNodeID)
                    pPipe.FromNodeId = sNewNodeID;
                if (pPipe.ToNodeId == sOldNodeID)
                    pPipe.ToNodeId = sNewNodeID;
            }
        }
        /// <summary>
        /// Rename junction node to valve node
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pJunctionDict"></param>
        /// <param name="sJunctionID"></param>
        /// <param name="sValveID"></param>
        /// <param name="pValveIDSet"></param>
        /// <returns></returns>
        private static string RenameJunctionToValveNode(WaterModelInfo pModelInfo, Dictionary<string, Junction> pJunctionDict, string sJunctionID, string sValveID, HashSet<string> pValveIDSet)
        {
            // Every guard returns the junction ID unchanged, so callers can always use the return
            // value as the node the pipe should now reference.
            if (pModelInfo is null || pJunctionDict is null) return sJunctionID;
            if (string.IsNullOrEmpty(sJunctionID) == true || string.IsNullOrEmpty(sValveID) == true) return sJunctionID;

            if (pJunctionDict.ContainsKey(sJunctionID) == false) return sJunctionID;
            // A junction already renamed for an earlier valve keeps its name, so a second valve at
            // the same end creates no further node and the node keeps the first valve's ID.
            if (sJunctionID.Contains("ATVALVE_")) return sJunctionID;
            // The new ID is chosen while the old key is still present, so it is checked against a
            // dictionary that still holds the junction being renamed.
            string sValveNodeID = GetUniqueValveNodeId(sValveID, pJunctionDict, pValveIDSet);
            Junction pOldJunction = pJunctionDict[sJunctionID];
            // The same Junction object is re-keyed under the new ID rather than replaced, so its
            // coordinates and elevation are kept.
            pOldJunction.AssetId = sValveNodeID;
            pJunctionDict.Remove(sJunctionID);
            pJunctionDict[sValveNodeID] = pOldJunction;
            // All three link collections are updated because any link type may end at the renamed
            // junction; a link left on the old ID would refer to a key that no longer exists in
            // pJunctionDict.
            UpdateLinkNodeId(pModelInfo.Pipes, sJunctionID, sValveNodeID);
            UpdateLinkNodeId(pModelInfo.Valves, sJunctionID, sValveNodeID);
            UpdateLinkNodeId(pModelInfo.Pumps, sJunctionID, sValveNodeID);
            return sValveNodeID;
        }
        /// <summary>
        /// Add pipe affected customer category
        /// </summary>
        /// <param name="pPipeCustomCat"></param>
        /// <param name="sCat"></param>
        /// <param name="sObjID"></param>
        private static void AddPipeCustomerCat(Dictionary<string, CustomerCount>? pPipeCustomCat, string sCat, string sObjID)
        {

            // An empty category is not recorded, so a customer without a category is still in the
            // customer list but in no category bucket.
            if (pPipeCustomCat is null || string.IsNullOrEmpty(sCat)) return;
            // The bucket for a category is created on first use with an empty customer list, and
            // the customer ObjectID is stored as a string.
            if (pPipeCustomCat.ContainsKey(sCat))
            {
                if (pPipeCustomCat[sCat].Customers is null) pPipeCustomCat[sCat].Customers = new List<string>();
                pPipeCustomCat[sCat].Customers!.Add(sObjID);
            }
            else
            {
                pPipeCustomCat[sCat] = new CustomerCount();
                pPipeCustomCat[sCat].Customers = new List<string>();
                pPipeCustomCat[sCat].Customers!.Add(sObjID);
            }
        }

        /// <summary>
        /// Get connected laterals
        /// </summary>
        /// <param name="pPipeLateral"></param>
        /// <param name="nPipeLateralObjID"></param>
        /// <param name="rValveLatDist"></param>
        /// <param name="pLateralLayer"></param>
        /// <returns></returns>
        private static async Task<Geometry?> GetConnectedLateralsAsync(Geometry pPipeLateral, long nPipeLateralObjID, double rValveLatDist, FeatureLayer pLateralLayer)
        {
            try
            {
                // Grows a lateral into the group of laterals that touch it within rValveLatDist:
                // the first round is done here and up to three more rounds run through the
                // set-based overload, so at most four buffer searches. For a chain A–B–C–D–E–F
                // starting at A, the rounds add B, C, D and E in turn, and the union of A through
                // E is returned.
                var pLateralBuffer = GeometryEngine.Instance.Buffer(pPipeLateral, rValveLatDist);
                var pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects);
                if (pLateralCursor is null) return pPipeLateral;
                // The ObjectID set and geometry list are shared with every later round, so no
                // lateral is unioned twice and each round can detect growth by comparing the set
                // size.
                HashSet<long> pObjIDSet = new HashSet<long>();
                List<Geometry> pGeoList = new List<Geometry>();
                pObjIDSet.Add(nPipeLateralObjID);
                pGeoList.Add(pPipeLateral);
                while (pLateralCursor.MoveNext())
                {
                    Feature pLateralFeature = (Feature)pLateralCursor.Current;
                    var nObjID = pLateralFeature.GetObjectID();
                    // The start lateral is also returned by its own buffer search; it is skipped
                    // here because its ID was seeded above.
                    if (pObjIDSet.Contains(nObjID)) continue;
                    pObjIDSet.Add(nObjID);
                    pGeoList.Add(pLateralFeature.GetShape());
                }

                var nShapeCount = pObjIDSet.Count;
                // Only the start lateral was found, so nothing touches it and the original shape
                // is returned without a union.
                if (nShapeCount <= 1) return pPipeLateral;
                var pGeometry = GeometryEngine.Instance.Union(pGeoList.ToArray());
                if (pGeometry is null) return pPipeLateral;
                // Each further round returns a wider union; a round that adds no new ObjectID ends
                // the expansion and the previous union is returned.
                var pGeometry2 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry, rValveLatDist, pLateralLayer);
                if (pGeometry2 is null) return pGeometry;
                var nShapeCount2 = pObjIDSet.Count;
                if (nShapeCount2 <= nShapeCount) return pGeometry;
                var pGeometry3 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry2, rValveLatDist, pLateralLayer);
                if (pGeometry3 is null) return pGeometry2;
                var nShapeCount3 = pObjIDSet.Count;
                if (nShapeCount3 <= nShapeCount2) return pGeometry2;
                var pGeometry4 = await GetConnectedLateralsAsync(pObjIDSet, pGeoList, pGeometry3, rValveLatDist, pLateralLayer);
                if (pGeometry4 is null) return pGeometry3;
                var nShapeCount4 = pObjIDSet.Count;
                if (nShapeCount4 <= nShapeCount3) return pGeometry3;
                return pGeometry4;
            }
            catch (Exception)
            {
                // Any failure in buffering, searching or union falls back to the unexpanded
                // lateral, so the customer search still runs on at least the original shape.
                return pPipeLateral;
            }
        }
        /// <summary>
        /// Get Connected Laterals
        /// </summary>
        /// <param name="pObjIDSet"></param>
        /// <param name="pGeoList"></param>
        /// <param name="pGeometry"></param>
        /// <param name="rValveLatDist"></param>
        /// <param name="pLateralLayer"></param>
        /// <returns></returns>
        private static async Task<Geometry?> GetConnectedLateralsAsync(HashSet<long> pObjIDSet, List<Geometry> pGeoList, Geometry pGeometry, double rValveLatDist, FeatureLayer pLateralLayer)
        {
            // One expansion round: buffers the current union, adds laterals not yet in pObjIDSet
            // to both shared collections, and returns a new union, or pGeometry unchanged when
            // nothing was added or an error occurred.
            try
            {
                var pLateralBuffer = GeometryEngine.Instance.Buffer(pGeometry, rValveLatDist);
                var pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects);
                if (pLateralCursor is null) return pGeometry;
                // pGeoList and pObjIDSet grow together, so this count equals the set size before
                // the round and the test below tells whether the round found anything new.
                var nShapeCount = pGeoList.Count;
                while (pLateralCursor.MoveNext())
                {
                    Feature pLateralFeature = (Feature)pLateralCursor.Current;
                    var nObjID = pLateralFeature.GetObjectID();
                    if (pObjIDSet.Contains(nObjID)) continue;
                    pObjIDSet.Add(nObjID);
                    pGeoList.Add(pLateralFeature.GetShape());
                }
                if (pObjIDSet.Count <= nShapeCount) return pGeometry;
                // The union is rebuilt from every collected shape instead of being added to
                // pGeometry, so the result always covers the whole collected set.
                Geometry pGeometryConbine = GeometryEngine.Instance.Union(pGeoList.ToArray());
                return pGeometryConbine;
            }
            catch (Exception)
            {
                return pGeometry;
            }
        }
        /// <summary>
        /// Get affeced customers
        /// </summary>
        /// <param name="pRegInfo"></param>
        /// <param name="pCustomerLayer"></param>
        /// <param name="pCustomerList"></param>
        /// <param name="sPipeId"></param>
        /// <param name="pGeo"></param>
        /// <param name="pLateralLayer"></param>
        /// <param name="pPipeCustomCat"></param>
        /// <param name="nCatFldIndex"></param>
        /// <param name="bLateral"></param>
        private static async Task GetAffectedCustomers(AssetRegInfo pRegInfo, FeatureLayer pCustomerLayer, List<long> pCustomerList, string sPipeId, Geometry pGeo, FeatureLayer pLateralLayer, Dictionary<string, CustomerCount>? pPipeCustomCat = null, int nCatFldIndex = -1, bool bLateral = false)
        {
            // Picks customers by the configured method; every branch adds ObjectIDs to
            // pCustomerList without duplicates and, when a category map and field index are given,
            // records each customer under its category. If none of the three branch conditions
            // holds, nothing is added.
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UseLateralSpatialRelationship && pLateralLayer is not null)
            {
                // Lateral method: laterals within EditValveLatDist of the pipe are found, each is
                // grown into its touching laterals, and customers within the same distance of that
                // group are taken.
                Geometry pBuffer = GeometryEngine.Instance.Buffer(pGeo, pRegInfo.EditValveLatDist);
                var pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer, SpatialRelationship.Intersects);
                if (pCursor is null) return;
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    var nObjectID = pFeature.GetObjectID();
                    Geometry? pLateralShape = await GetConnectedLateralsAsync(pFeature.GetShape(), nObjectID, pRegInfo.EditValveLatDist, pLateralLayer);
                    if (pLateralShape is null) continue;
                    var pLateralBuffer = GeometryEngine.Instance.Buffer(pLateralShape, pRegInfo.EditValveLatDist);
                    string sCustomCat = "";
                    // With bLateral the category is read once from the lateral feature, so every
                    // customer reached through that lateral gets the lateral's category; otherwise
                    // the category is read per customer in the loop below.
                    if (bLateral && pPipeCustomCat is not null && nCatFldIndex >= 0)
                        sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                    var pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects);
                    if (pCustomerCursor is null) continue;
                    while (pCustomerCursor.MoveNext())
                    {
                        Row pCustomFeature = pCustomerCursor.Current;
                        var nCustomObjID = pCustomFeature.GetObjectID();
                        AddToList(pCustomerList, nCustomObjID);
                        if (bLateral == false && pPipeCustomCat is not null && nCatFldIndex >= 0)
                            sCustomCat = StringHandling.DBObj2Str(pCustomFeature[nCatFldIndex]);
                        AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                    }
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UsePipeAttributeRelationship && string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField) == false)
            {
                string sCustomerPipeIDFilter = "";
                // Attribute method: customers whose pipe ID field equals the pipe ID. Single
                // quotes are doubled, so an ID such as P'1 becomes the literal 'P''1' in the where
                // clause; a null pipe ID matches the empty string.
                sCustomerPipeIDFilter = pRegInfo.IsolationPipeIDField + "='" + (sPipeId ?? "").Replace("'", "''") + "'";
                var pCursor = await LayerWrapper.Search(pCustomerLayer, sCustomerPipeIDFilter);
                if (pCursor is null) return;
                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    var nCustomObjID = pFeature.GetObjectID();
                    AddToList(pCustomerList, nCustomObjID);
                    string sCustomCat = "";
                    if (bLateral == false && pPipeCustomCat is not null && nCatFldIndex >= 0)
                    {
                        sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                        // Only this method maps an empty category to "[Empty]"; in the other two
                        // an empty category reaches AddPipeCustomerCat as empty and is not
                        // recorded.
                        if (string.IsNullOrEmpty(sCustomCat))
                            sCustomCat = "[Empty]";
                    }
                    AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UseXYTolerance)
            {
                // Tolerance method: customers within IsolationCustomerSearchDistance of the pipe
                // shape, using the distance overload of LayerWrapper.Search instead of a buffer.
                var pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, pRegInfo.IsolationCustomerSearchDistance);
                if (pCursor is null) return;
                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    var nCustomObjID = pFeature.GetObjectID();
                    AddToList(pCustomerList, nCustomObjID);
                    string sCustomCat = "";
                    if (bLateral == false && pPipeCustomCat is not null && nCatFldIndex >= 0)
                        sCustomCat = StringHandling.DBObj2Str(pFeature[nCatFldIndex]);
                    AddPipeCustomerCat(pPipeCustomCat, sCustomCat, nCustomObjID.ToString());
                }
            }
        }

        /// <summary>
        /// Isolate broken pipe
        /// </summary>
        /// <param name="pRegInfo"></param>
        /// <param name="pPipeFeature"></param>
        /// <param name="nPipeIDFld"></param>
        /// <param name="sPipeIDField"></param>
        /// <param name="pPipeLayer"></param>
        /// <param name="pValveLayer"></param>
        /// <param name="pCustomerLayer"></param>
        /// <param name="pLaterLayer"></param>
        /// <param name="pValveList"></param>
        /// <param name="pPipeConsequence"></param>
        /// <param name="pAffectedCustomerDict"></param>
        /// <param name="pZoneValveDict"></param>
        /// <param name="nTraceDirection"></param>
        /// <param name="sExcludedValveID"></param>
        /// <returns></returns>
        public static async Task<bool> IsolateBrokenPipeAsync(AssetRegInfo pRegInfo, Feature pPipeFeature, int nPipeIDFld, string sPipeIDField, FeatureLayer pPipeLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer, FeatureLayer pLaterLayer, List<string> pValveList, PipeConsequence pPipeConsequence, Dictionary<string, int> pAffectedCustomerDict, Dictionary<string, string> pZoneValveDict, int nTraceDirection = 0, string sExcludedValveID = "")
        {
            // Recursive GIS trace from a pipe: it collects pipe IDs in PondPipes, adds customers
            // into the consequence, and stops in each direction at the first pipe that has a valve
            // nearby. nTraceDirection 0 continues from both end points, -1 only from the first
            // vertex, 1 only from the last vertex. The recursive calls' return values are not
            // inspected, so a branch returning false does not stop its sibling branches.
            if (pPipeFeature is null) return false;
            string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);

            if (pZoneValveDict!.ContainsKey(sPipeID)) return false;//if there is already an a iolation valves on the main, do not need to search for valves further along the main
            if (pPipeConsequence.PondPipes is null) pPipeConsequence.PondPipes = new List<string>();
            // A pipe already in PondPipes ends this branch with success, which keeps loops in the
            // network from recursing forever.
            if (pPipeConsequence.PondPipes.Contains(sPipeID)) return true;
            AddToList(pPipeConsequence.PondPipes, sPipeID);
            // Caps the trace at 40 pipes: the 41st pipe is added to PondPipes but its customers
            // and valves are not searched, and every later new pipe also returns false because the
            // count stays above 40.
            if (pPipeConsequence.PondPipes.Count > 40)
            {
                return false;
              }

            if (pCustomerLayer is not null)
            {
                int nCustomerCount = 0;
                // pAffectedCustomerDict caches counts by pipe ID across calls, so a pipe reached
                // again, even from another starting pipe, is searched for customers only once.
                if (pAffectedCustomerDict.ContainsKey(sPipeID))
                {
                    nCustomerCount = pAffectedCustomerDict[sPipeID];
                }
                else
                {
                    List<long> pCustomerList = new List<long>();
                    await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeFeature.GetShape(), pLaterLayer);
                    if (pCustomerList is not null) nCustomerCount = pCustomerList.Count;
                    pAffectedCustomerDict[sPipeID] = nCustomerCount;
                }
                // The consequence's own pipe sets both its connected count and the starting
                // PondAffected total, while every other traced pipe adds to that total, so the own
                // pipe must be processed first or earlier additions are overwritten.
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
            // Without a valve layer no boundary can be found, so only this pipe's customers are
            // counted and the trace does not spread.
            if (pValveLayer is null)
            { return true; }

            Polyline? pPolyline = (Polyline?)pPipeFeature.GetShape();
            if (pPolyline is null) return false;
            var pPoints = pPolyline.Points;
            // The end points used for tracing below need at least one vertex.
            if (pPoints is null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            // Valves are searched within EditValveLatDist of the whole pipe line, not only near
            // its ends.
            Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, pRegInfo.EditValveLatDist);
            string sValveFilter = pRegInfo.IsolationValveWhereClause;
            // An excluded valve is added as a not-equal test, ANDed with the configured clause in
            // parentheses so an OR inside that clause cannot undo the exclusion; a quote in the ID
            // is doubled as in the customer filter.
            if (string.IsNullOrEmpty(sExcludedValveID) == false)
            {
                if (string.IsNullOrEmpty(sValveFilter) == false)
                {
                    sValveFilter = pRegInfo.IsolationValveIDFld + "<>'" + sExcludedValveID.Replace("'", "''") + "' and (" + sValveFilter + ")";
                }
                else
                {
                    sValveFilter = pRegInfo.IsolationValveIDFld + "<>'" + sExcludedValveID.Replace("'", "''") + "'";
                }
            }
            var pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveFilter);
            // Only the first returned valve is read; one valve is enough to make this pipe a
            // boundary and stop tracing past it. The valve is identified by IsolationValveIDFld
            // when configured, otherwise by ObjectID; a configured field missing from the row adds
            // no ID but still counts as found.
            if (pValveCursor is not null && pValveCursor.MoveNext())
            {
                Row pValve = pValveCursor.Current;
                if (string.IsNullOrEmpty(pRegInfo.IsolationValveIDFld) == false)
                {
                    int nValveFldID = pValve.FindField(pRegInfo.IsolationValveIDFld);
                    if (nValveFldID >= 0)
                        AddToList(pValveList, StringHandling.DBObj2Str(pValve[nValveFldID]));
                }
                else
                    AddToList(pValveList, pValve.GetObjectID().ToString());
                bValveFound = true;
            }
            // From-end trace: neighbours are pipes other than this one whose shape intersects a
            // 0.1 buffer around the first vertex.
            if ((nTraceDirection == 0 || nTraceDirection == -1) && !bValveFound)
            {
                MapPoint pFromPt = pPoints[0];
                Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                // search for pipes that begin with the first point, since we are tracing in the direction away from the first point
                var pPipeCursor = await LayerWrapper.Search(pPipeLayer, pFromPtBuffer, sPipeIDField + "<>'" + sPipeID.Replace("'", "''") + "'", SpatialRelationship.Intersects);
                if (pPipeCursor is not null)
                {
                    while (pPipeCursor.MoveNext())
                    {
                        Feature pPipe = (Feature)pPipeCursor.Current;
                        Polyline? pLine = (Polyline)pPipe.GetShape();
                        // A neighbour whose own first vertex lies at the shared point is traced
                        // toward its last vertex (direction 1); otherwise it ends there and is
                        // traced from its first vertex (direction -1), so the walk always moves
                        // away from the shared point.
                        if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                        {
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict, pZoneValveDict, 1, sExcludedValveID);
                        }
                        else
                        {
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict, pZoneValveDict, -1, sExcludedValveID);
                        }
                    }
                }
            }
            // To-end trace mirrors the from-end block using the last vertex; with direction 0 both
            // blocks run, and once a valve is found on this pipe neither runs.
            if ((nTraceDirection == 0 || nTraceDirection == 1) && !bValveFound)
            {
                MapPoint pToPt = pPoints[pPoints.Count - 1];
                Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                // search for pipes that begin with the last point, since we are tracing in the direction away from the last point
                var pPipeCursor = await LayerWrapper.Search(pPipeLayer, pToPtBuffer, sPipeIDField + "<>'" + sPipeID.Replace("'", "''") + "'", SpatialRelationship.Intersects);
                if (pPipeCursor is not null)
                {
                    while (pPipeCursor.MoveNext())
                    {
                        Feature pPipe = (Feature)pPipeCursor.Current;
                        Polyline? pLine = (Polyline)pPipe.GetShape();
                        if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                        {
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict, pZoneValveDict, 1, sExcludedValveID);
                        }
                        else
                        {
                            await IsolateBrokenPipeAsync(pRegInfo, pPipe, nPipeIDFld, sPipeIDField, pPipeLayer, pValveLayer, pCustomerLayer, pLaterLayer, pValveList, pPipeConsequence, pAffectedCustomerDict, pZoneValveDict, -1, sExcludedValveID);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Isolate Broken Link
        /// </summary>
        /// <param name="pTargetPipe"></param>
        /// <param name="pMap"></param>
        /// <param name="pNodeDict"></param>
        /// <param name="pClosedNodeList"></param>
        /// <param name="pClosableValveDict"></param>
        /// <param name="sIgnoredValveNode"></param>
        /// <param name="pSelectedPipeSet"></param>
        /// <returns></returns>
        public static HashSet<string>? IsolateBrokenPipeWithoughtSource(Pipe pTargetPipe, Map pMap, Dictionary<string, Node> pNodeDict, HashSet<string>? pClosedNodeList,
            Dictionary<string, string> pClosableValveDict, string sIgnoredValveNode = "", HashSet<string>? pSelectedPipeSet = null)
        {
            // Handles each end node of the target pipe: an end that is a closable valve node other
            // than sIgnoredValveNode closes that side at once; any other end is walked with
            // IsolateNodeWithoughtSource and the IDs it returns are merged. The result always
            // contains the target pipe, or is null when an end node ID is empty or not in
            // pNodeDict.
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;
            // Both end nodes must be in pNodeDict, because the pNodeDict lookups below would
            // otherwise throw.
            if (pNodeDict.ContainsKey(sFromNodeId) == false || pNodeDict.ContainsKey(sToNodeId) == false) return null;

            HashSet<string>? pHighLightPipes = new HashSet<string>();
            if (pClosableValveDict.ContainsKey(sFromNodeId) == true && sFromNodeId != sIgnoredValveNode)
            {
                AddToList(pHighLightPipes, pTargetPipe.AssetId);
                // pClosedNodeList is shared with the caller and is also passed into each
                // traversal, so closed valve nodes from both ends accumulate in one set.
                AddToList(pClosedNodeList, sFromNodeId);
            }
            else
            {
                // The map is reset before each traversal, so the from-end and the to-end walks
                // each start after their own reset.
                pMap.ResetVisisted();
                HashSet<string> pFromClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pClosableValveDict,
                        pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pHighLightPipes, pFromClosedNodeList);
            }
            if (pClosableValveDict.ContainsKey(sToNodeId) == true && sToNodeId != sIgnoredValveNode)
            {
                AddToList(pHighLightPipes, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sToNodeId);
            }
            else
            {
                pMap.ResetVisisted();
                HashSet<string>? pToClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pClosableValveDict,
                        pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pHighLightPipes, pToClosedNodeList);
            }
            AddToList(pHighLightPipes, pTargetPipe.AssetId);
            return pHighLightPipes;
        }
        /// <summary>
        /// Same per-end logic as the overload above, with transmission pipes as an extra rule. A
        /// closable valve at an end still closes it, but when the target pipe is itself a
        /// transmission pipe the walk also continues past that valve. Where no valve closes an end,
        /// the transmission-aware traversal fills pTransPressureClosedLinks with node-to-link
        /// pairs, and a further walk starts from each such node with its link passed where the
        /// target pipe ID goes in the other calls.
        /// </summary>
        public static HashSet<string>? IsolateBrokenPipeWithoughtSource(Pipe pTargetPipe, HashSet<string>? pTransmissionPipes, Map pMap, Dictionary<string, Node> pNodeDict, HashSet<string>? pClosedNodeList,
        Dictionary<string, string> pClosableValveDict, string sIgnoredValveNode = "", HashSet<string>? pSelectedPipeSet = null)
        {
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;
            if (pNodeDict.ContainsKey(sFromNodeId) == false || pNodeDict.ContainsKey(sToNodeId) == false) return null;

            HashSet<string>? pHighLightPipes = new HashSet<string>();
            if (pClosableValveDict.ContainsKey(sFromNodeId) == true && sFromNodeId != sIgnoredValveNode)
            {
                AddToList(pHighLightPipes, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sFromNodeId);
                // Only a target listed in pTransmissionPipes is walked past a closing valve; for
                // any other pipe the valve alone bounds this side.
                if (pTransmissionPipes is not null && pTransmissionPipes.Contains(pTargetPipe.AssetId))
                {
                    pMap.ResetVisisted();
                    HashSet<string> pFromClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pClosableValveDict,
                            pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                    AddToList(pHighLightPipes, pFromClosedNodeList);
                }
            }
            else
            {
                // A new pair map per end, so pairs found on the from side are not walked again
                // after the to-side traversal.
                Dictionary<string, string> pTransPressureClosedLinks = new Dictionary<string, string>();
                pMap.ResetVisisted();
                HashSet<string>? pFromClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sFromNodeId], pTransmissionPipes,
                    pTransPressureClosedLinks, pClosableValveDict,
                        pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pHighLightPipes, pFromClosedNodeList);
                if (pTransmissionPipes is not null && pTransPressureClosedLinks.Count > 0)
                {
                    foreach (KeyValuePair<string, string> pClosedPipe in pTransPressureClosedLinks)
                    {
                        string sNodeID = pClosedPipe.Key;
                        string sLinkID = pClosedPipe.Value;
                        // Pairs with an empty or unknown node, or an empty link ID, are skipped
                        // rather than walked.
                        if (string.IsNullOrEmpty(sNodeID) || pNodeDict.ContainsKey(sNodeID) == false) continue;
                        if (string.IsNullOrEmpty(sLinkID)) continue;
                        // Each follow-up walk adds to the same highlight set and the same shared
                        // closed-node set as the end walks.
                        HashSet<string>? pNodeClosedLinkList = pMap.IsolateNodeWithoughtSource(pNodeDict[sNodeID], pClosableValveDict,
                            pClosedNodeList, sLinkID, sIgnoredValveNode, pSelectedPipeSet);
                        AddToList(pHighLightPipes, pNodeClosedLinkList);
                    }
                }

            }
            if (pClosableValveDict.ContainsKey(sToNodeId) == true && sToNodeId != sIgnoredValveNode)
            {
                AddToList(pHighLightPipes, pTargetPipe.AssetId);
                AddToList(pClosedNodeList, sToNodeId);
                if (pTransmissionPipes is not null && pTransmissionPipes.Contains(pTargetPipe.AssetId))
                {
                    pMap.ResetVisisted();
                    HashSet<string>? pToClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pClosableValveDict,
                            pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                    AddToList(pHighLightPipes, pToClosedNodeList);
                }
            }
            else
            {
                Dictionary<string, string> pTransPressureClosedLinks = new Dictionary<string, string>();
                pMap.ResetVisisted();
                HashSet<string>? pToClosedNodeList = pMap.IsolateNodeWithoughtSource(pNodeDict[sToNodeId], pTransmissionPipes,
                    pTransPressureClosedLinks, pClosableValveDict,
                        pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode, pSelectedPipeSet);
                AddToList(pHighLightPipes, pToClosedNodeList);
                if (pTransmissionPipes is not null && pTransPressureClosedLinks.Count > 0)
                {
                    foreach (KeyValuePair<string, string> pClosedPipe in pTransPressureClosedLinks)
                    {
                        string sNodeID = pClosedPipe.Key;
                        string sLinkID = pClosedPipe.Value;
                        if (string.IsNullOrEmpty(sNodeID) || pNodeDict.ContainsKey(sNodeID) == false) continue;
                        if (string.IsNullOrEmpty(sLinkID)) continue;
                        HashSet<string>? pNodeClosedLinkList = pMap.IsolateNodeWithoughtSource(pNodeDict[sNodeID], pClosableValveDict,
                            pClosedNodeList, sLinkID, sIgnoredValveNode, pSelectedPipeSet);
                        AddToList(pHighLightPipes, pNodeClosedLinkList);
                    }
                }

            }
            AddToList(pHighLightPipes, pTargetPipe.AssetId);

            return pHighLightPipes;
        }
        /// <summary>
        /// Isolate Broken Link
        /// </summary>
        /// <param name="pTargetPipe"></param>
        /// <param name="pMap"></param>
        /// <param name="pNodeDict"></param>
        /// <param name="pClosedNodeList"></param>
        /// <param name="pWaterSourceNodeSet"></param>
        /// <param name="pClosableValveDict"></param>
        /// <param name="pZoneValveDict"></param>
        /// <param name="sIgnoredValveNode"></param>
        /// <returns></returns>
        public static HashSet<string>? IsolateBrokenPipe(Pipe pTargetPipe, Map pMap, Dictionary<string, Node> pNodeDict,
            HashSet<string>? pClosedNodeList, HashSet<string>? pWaterSourceNodeSet, Dictionary<string, string> pClosableValveDict,
            Dictionary<string, string> pZoneValveDict, string sIgnoredValveNode = "")
        {
            // Zone-aware version. Each end is first walked with pZoneValveDict as the only
            // boundary, then ends whose zone walk returned null are closed by a valve node or
            // walked with pClosableValveDict, and finally the collected closed valve nodes are
            // checked again one by one. Returns null when an end node is missing or when both zone
            // walks return non-null.
            string sFromNodeId = pTargetPipe.FromNodeId;
            string sToNodeId = pTargetPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;
            if (pNodeDict.ContainsKey(sFromNodeId) == false || pNodeDict.ContainsKey(sToNodeId) == false) return null;


            //Check if either end of the pipe is the Boundary of a demand zone (by zone valve)
            pMap.ResetVisisted();
                // The zone-only walks receive an empty closable map and a fresh closed set, so
                // they cannot add anything to the caller's pClosedNodeList.
                HashSet<string>? pFromClosedNodeList = pMap.IsolateNode(pNodeDict[sFromNodeId], pWaterSourceNodeSet,
                        new Dictionary<string,string>(), pZoneValveDict,
                    new HashSet<string>(), pTargetPipe.AssetId, sIgnoredValveNode);
                pMap.ResetVisisted();
                HashSet<string>? pToClosedNodeList = pMap.IsolateNode(pNodeDict[sToNodeId], pWaterSourceNodeSet,
                     new Dictionary<string, string>(), pZoneValveDict,
                    new HashSet<string>(), pTargetPipe.AssetId, sIgnoredValveNode);
                //if with the pZoneValveDict, cannot reach any of the water source node, then the pipe is not in the normal isolation area
                if (pFromClosedNodeList is not null && pToClosedNodeList is not null) return null;

                // Non-null zone results are merged as well, so IDs reached within the zone
                // boundary on one side are highlighted.
                HashSet<string>? pHighLightPipes = new HashSet<string>();
                AddToList(pHighLightPipes, pFromClosedNodeList);
                AddToList(pHighLightPipes, pToClosedNodeList);
                // Only an end whose zone walk returned null is isolated with the closable valves;
                // the to end is handled before the from end, and both share pClosedNodeList.
                if (pToClosedNodeList is null)
                {
                    if (pClosableValveDict.ContainsKey(sToNodeId) == true && sToNodeId != sIgnoredValveNode)
                    {
                        AddToList(pHighLightPipes, pTargetPipe.AssetId);
                        AddToList(pClosedNodeList, sToNodeId);
                    }
                    else
                    {
                        pMap.ResetVisisted();
                        HashSet<string>? pNodeClosedNodeList = pMap.IsolateNode(pNodeDict[sToNodeId], pWaterSourceNodeSet,
                                   pClosableValveDict, pZoneValveDict,
                    pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode);
                        AddToList(pHighLightPipes, pNodeClosedNodeList);
                    }
                }
                if (pFromClosedNodeList is null)
                {
                    if (pClosableValveDict.ContainsKey(sFromNodeId) == true && sFromNodeId != sIgnoredValveNode)
                    {
                        AddToList(pHighLightPipes, pTargetPipe.AssetId);
                        AddToList(pClosedNodeList, sFromNodeId);
                    }
                    else
                    {

                        pMap.ResetVisisted();
                        HashSet<string>? pNodeClosedNodeList = pMap.IsolateNode(pNodeDict[sFromNodeId], pWaterSourceNodeSet,
                            pClosableValveDict, pZoneValveDict,
                    pClosedNodeList, pTargetPipe.AssetId, sIgnoredValveNode);
                        AddToList(pHighLightPipes, pNodeClosedNodeList);
                    }
                }
                AddToList(pHighLightPipes, pTargetPipe.AssetId);

                //verify again if there are connected nodes in the closed valve list
                if (pClosedNodeList.Count > 1)
                {
                    // Each closed valve node is tested by walking from it with the other closed
                    // nodes as the only closable boundary (pNodeDict2 maps each ID to itself) and
                    // the node itself as the ignored valve. A non-null result drops the node from
                    // pClosedNodeList and from the boundary map and merges the reached IDs; with
                    // closed nodes A, B and C, dropping B leaves A and C tested against the
                    // smaller boundary. Iterating the copy lets pClosedNodeList shrink during the
                    // loop.
                    HashSet<string> pCheckClosedNodeSet = new HashSet<string>(pClosedNodeList);
                    Dictionary<string, string> pNodeDict2 = new Dictionary<string, string>();
                    foreach (string nodeid in pClosedNodeList)
                    {
                        pNodeDict2[nodeid] = nodeid;
                    }
                    HashSet<string> pRemovedNodes = new HashSet<string>();
                    foreach (var sNode in pCheckClosedNodeSet)
                    {
                        // Closed nodes with no map node are kept without testing.
                        if (pNodeDict.ContainsKey(sNode) == false) continue;
                        pMap.ResetVisisted();
                        HashSet<string> pTempNodeSet = new HashSet<string>();
                        HashSet<string>? pClosedNodeSet = pMap.IsolateNode(pNodeDict[sNode], pWaterSourceNodeSet,
                            pNodeDict2, pZoneValveDict,
                    pTempNodeSet, "", sNode);
                        if (pClosedNodeSet is not null)
                        {
                            pClosedNodeList.Remove(sNode);
                            pNodeDict2.Remove(sNode);
                            pRemovedNodes.Add(sNode);
                            AddToList(pHighLightPipes, pClosedNodeSet);
                        }

                        // The check stops once a single closed node is left, so at least one
                        // closed node survives whenever there was more than one.
                        if (pClosedNodeList.Count <= 1) break;
                    }
                }
                return pHighLightPipes;
            }

        
        /// <summary>
        /// Get Closable Valve Node Digital Twin
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetClosableValveNodeDict(WaterModelInfo pModelInfo)
        {
            // Maps junction ID to valve or pipe ID for each junction that carries one: a junction
            // whose ID contains "ATVALVE_" maps to the ID with that text removed, and any other
            // junction maps to its Description with "ATVALVE_" removed. For "ATVALVE_V12_1" the
            // value is "V12_1"; for junction J5 with Description P9 it is P9; a junction with
            // neither is left out, and the first junction with a given ID wins.
            Dictionary<string, string> pClosableValveDict = new Dictionary<string, string>();
            if (pModelInfo is not null && pModelInfo.Junctions is not null)
            {
                foreach (Junction pJunction in pModelInfo.Junctions)
                {
                    string sID = pJunction.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (pClosableValveDict.ContainsKey(sID) == true) continue;
                    string sValveID = "";
                    if (sID.Contains("ATVALVE_")) sValveID = sID.Replace("ATVALVE_", "");
                    if (string.IsNullOrEmpty(sValveID))
                    {
                        if (string.IsNullOrEmpty(pJunction.Description)) continue;
                        sValveID = pJunction.Description.Replace("ATVALVE_", "");
                    }
                    if (string.IsNullOrEmpty(sValveID)) continue;
                    pClosableValveDict[sID] = sValveID;
                }
            }
            return pClosableValveDict;
            
        }
        /// <summary>
        /// Get Pipe Split Model By Closable Pipes
        /// </summary>
        /// <param name="pWaterModelInfo"></param>
        /// <param name="pValvePipeSet"></param>
        /// <returns></returns>
        public static async Task<WaterModelInfo?> GetPipeSplitModelByClosablePipes(BackgroundWorker worker, DoWorkEventArgs e, WaterModelInfo pWaterModelInfo, bool bApplySelection, HashSet<string> pValvePipeSet, Dictionary<string, double> pValveSizeDict, Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict)
        {
            // Prepares a copy of the model for isolation by closable pipes: for each selected
            // pipe, or each pipe in the layer, that is active in the model and joins two known
            // junctions, it stores the customer count in the pipe's Description. For pipes in
            // pValvePipeSet it also writes the pipe ID into one end junction's Description, which
            // GetClosableValveNodeDict later reads as a closable node. Returns null on a
            // configuration error or cancellation.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.", MessageCategory.Error);
                return null;
            }
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) 
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return null;
                    }
            var nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.", MessageCategory.Error);
                return null;
            }
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                ServiceModule.ShowMsg("Customer layer is empty.", MessageCategory.Error);
                return null;
            }
            long nPipeCount = 0;
            RowCursor? pPipeCursor = null;
            // With bApplySelection only the selected pipes are read and the progress total is the
            // selection count; otherwise every pipe in the layer.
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
            if (pPipeCursor is null || nPipeCount < 1)
            {
                ServiceModule.ShowMsg("Pipe GIS data is empty.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pCustomerLayer = null;
            pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pCustomerLayer is null)
            {
                ServiceModule.ShowMsg("Could not locate customer layer.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            // The lateral layer is optional here: when it is not configured or not found, the
            // lateral method in GetAffectedCustomers is skipped and no customers are counted by
            // it.
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UseLateralSpatialRelationship)
            {
                if (string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer) == false)
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UsePipeAttributeRelationship)
            {
                int nCustomerPipeIDFld = -1;
                if (string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField) == false)
                    nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationPipeIDField);
                if (nCustomerPipeIDFld >= 0)
                    sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
            }
            int nCatFldIndex = -1;
            // The category field is looked up on the lateral layer when IsolationCustomerCatMethod
            // is 1, which then requires a lateral layer, and otherwise on the customer layer; a
            // field that is not found leaves nCatFldIndex at -1 and no categories are collected.
            if (pPipeCustomCatDict is not null && pRegInfo.IsolationCustomerCat == true && string.IsNullOrEmpty(pRegInfo.IsolationCustomerCatFld) == false)
            {
                if (pRegInfo.IsolationCustomerCatMethod == 1)
                {
                    if (pLateralLayer is null)
                    {
                        ServiceModule.ShowMsg("Cannot generate customer categories since the lateral layer is empty.", MessageCategory.Error);
                        return null;
                    }
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pLateralLayer, pRegInfo.IsolationCustomerCatFld);
                }
                else
                {
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationCustomerCatFld);
                }
            }
            if (worker is not null)
            {
                // Progress totals are set only when a worker is given, matching the progress
                // updates in the loop.
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding valves to the network...";
            }
            // The JSON round trip yields a separate object graph, so the descriptions written
            // below go to the new objects rather than to pWaterModelInfo's.
            WaterModelInfo? pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            var pNodeLinkCountDict = pModelInfo.GetNodeLinkCountDictionary();
          
            // All descriptions are cleared first because GetClosableValveNodeDict treats any
            // non-empty junction Description as a closable ID, and pipe descriptions are reused
            // below for customer counts.
            foreach (var pPipeItem in pPipeDict)
            {
                pPipeItem.Value.Description = "";
            }
            foreach (var pJunctionItem in pJunctionDict)
            {
                pJunctionItem.Value.Description = "";
            }
            HashSet<string> pValveIDSet = new HashSet<string>();
            int nCounter = 0;
            bool bCancel = false;
            // The cursor is read and the per-pipe searches run inside QueuedTask.Run, the ArcGIS
            // Pro worker thread these geodatabase calls run on.
            await QueuedTask.Run(async () =>
            {
                while (pPipeCursor.MoveNext())
                {
                    if (worker is not null)
                    {
                        // Cancellation sets e.Cancel and a local flag; the flag is checked after
                        // the task, so the method returns null instead of a partly built model.
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Progress is computed before nCounter is incremented and reported only when
                    // it passes the highest value so far, so each percentage is reported once;
                    // with 300 pipes, the fourth pipe (nCounter 3) reports 1%.
                    int percentComplete = (100 * nCounter) / (int)nPipeCount;
                    if (worker is not null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter++;
                    Feature pPipeFeature = (Feature)pPipeCursor.Current;
                    string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);
                    // Skipped pipes still count toward progress because nCounter was already
                    // incremented.
                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    if (pPipeDict.ContainsKey(sPipeID) == false) continue;
                    Pipe pPipe = pPipeDict[sPipeID];
                    if (pPipe.Active == false) continue;
                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    // Both ends must be junctions, since the closable-pipe marker below is written
                    // on a junction.
                    if (pJunctionDict.ContainsKey(sFromID) == false || pJunctionDict.ContainsKey(sToID) == false) continue;
            Geometry pPipeGeometry = pPipeFeature.GetShape();
                    if (pPipeGeometry is null || pPipeGeometry.IsEmpty) continue;
                 
                  
                    //Get affected customer count
                    int nCustomerCount = 0;
                    if (pCustomerLayer is not null)
                    {
                        List<long> pCustomerList = new List<long>();
                        Dictionary<string, CustomerCount>? pCustomCat = null;
                        if (nCatFldIndex >= 0)
                            pCustomCat = new Dictionary<string, CustomerCount>();
                        await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeGeometry, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                        if (pCustomerList is not null) nCustomerCount = pCustomerList.Count;
                        if (pCustomCat is not null && pPipeCustomCatDict is not null)
                        {
                            pPipeCustomCatDict[sPipeID] = pCustomCat;
                        }
                        pCustomCat = null;
                    }
                    // Description holds the customer count as text, "0" when none were found.
                    pPipeDict[sPipeID].Description = nCustomerCount.ToString();

                    if (pValvePipeSet.Contains(sPipeID))
                    {
                        // A closable pipe's valve size is its own diameter, stored under the pipe
                        // ID.
                        double rSize = pPipeDict[sPipeID].Diameter;
                        if (pValveSizeDict is not null) pValveSizeDict[sPipeID] = rSize;
                        int nFromConnect = 0;
                        int nToConnect = 0;
                        if (pNodeLinkCountDict.ContainsKey(sFromID))
                        {
                            nFromConnect = pNodeLinkCountDict[sFromID];
                        }
                        if (pNodeLinkCountDict.ContainsKey(sToID))
                        {
                            nToConnect = pNodeLinkCountDict[sToID];
                        }
                        // The marker goes on the end with fewer connected links, ties going to the
                        // to end; for a pipe whose from node has 2 links and to node 3, the from
                        // junction gets the pipe ID. A junction ending two closable pipes keeps
                        // the ID written last.
                        if (nFromConnect < nToConnect) pJunctionDict[sFromID].Description = sPipeID;
                        else pJunctionDict[sToID].Description = sPipeID;

                    }

                  
                   
                }

            });
            if (bCancel) return null;
            return pModelInfo;
        }
        /// <summary>
        /// Get Pipe Split Model
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="e"></param>
        /// <param name="pWaterModelInfo"></param>
        /// <param name="bApplySelection"></param>
        /// <param name="pValveSizeDict"></param>
        /// <param name="pPipeCustomCatDict"></param>
        /// <param name="pPipeCostomList"></param>
        /// <returns></returns>
        public static async Task<WaterModelInfo?> GetPipeSplitModel(BackgroundWorker worker, DoWorkEventArgs e, WaterModelInfo pWaterModelInfo, bool bApplySelection, Dictionary<string, double> pValveSizeDict, Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict, Dictionary<string, List<long>>? pPipeCostomList = null)
        {
            // Builds a copy of the model in which each valve found near an active pipe becomes a
            // node: a valve within EditValveLatDist of a pipe end renames that end junction to a
            // valve node, and a valve farther along splits the pipe at the valve with a new
            // junction and a new "_PART" pipe. Customers are then counted per pipe, or per piece
            // of a split pipe, into Description and optionally pPipeCostomList. Returns null on
            // any configuration error or cancellation.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.", MessageCategory.Error);
                return null;
            }
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return null;
            }
            var nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.", MessageCategory.Error);
                return null;
            }
            string sValveLayer = pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Error);
                return null;
            }
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                ServiceModule.ShowMsg("Customer layer is empty.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pValveLayer = null;
            pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer is null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.", MessageCategory.Error);
                return null;
            }
            string sValveIDField = pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Error);
                return null;
            }
            var nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.", MessageCategory.Error);
                return null;
            }
            // Counts only valves matching IsolationValveWhereClause, the same filter used for the
            // per-pipe valve search below.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer, pRegInfo.IsolationValveWhereClause);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.", MessageCategory.Error);
                return null;
            }
            var nValveSizeFld = -1;
            // The size field is required only when sizes are requested and a size field is
            // configured; without it every valve node gets size 0.
            if (pValveSizeDict is not null && string.IsNullOrEmpty(pRegInfo.IsolationValveSizeFld) == false)
            {
                nValveSizeFld = await LayerWrapper.FindFieldAsync(pValveLayer, pRegInfo.IsolationValveSizeFld);
                if (nValveSizeFld < 0)
                {
                    ServiceModule.ShowMsg("Could not locate valve size field.", MessageCategory.Error);
                    return null;
                }
            }
            long nPipeCount = 0;
           
            RowCursor? pPipeCursor = null;
           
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
            if (pPipeCursor is null || nPipeCount < 1)
            {
                ServiceModule.ShowMsg("Pipe GIS data is empty.", MessageCategory.Error);
                return null;
            }
           
            FeatureLayer? pCustomerLayer = null;
            pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pCustomerLayer is null)
            {
                ServiceModule.ShowMsg("Could not locate customer layer.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UseLateralSpatialRelationship)
            {
                if (string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer) == false)
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UsePipeAttributeRelationship)
            {
                int nCustomerPipeIDFld = -1;
                if (string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField) == false)
                    nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationPipeIDField);
                if (nCustomerPipeIDFld >= 0)
                    sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
            }
            int nCatFldIndex = -1;
            if (pPipeCustomCatDict is not null && pRegInfo.IsolationCustomerCat == true && string.IsNullOrEmpty(pRegInfo.IsolationCustomerCatFld) == false)
            {
                if (pRegInfo.IsolationCustomerCatMethod == 1)
                {
                    if (pLateralLayer is null)
                    {
                        ServiceModule.ShowMsg("Cannot generate customer categories since the lateral layer is empty.", MessageCategory.Error);
                        return null;
                    }
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pLateralLayer, pRegInfo.IsolationCustomerCatFld);
                }
                else
                {
                    nCatFldIndex = await LayerWrapper.FindFieldAsync(pCustomerLayer, pRegInfo.IsolationCustomerCatFld);
                }
            }
            if (worker is not null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Adding valves to the network...";
            }
            // As in the closable-pipe variant, renames and splits go to the JSON copy, and
            // descriptions are cleared so old values are not read as valve IDs or customer counts.
            WaterModelInfo? pModelInfo = JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(pWaterModelInfo));
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            var pJunctionDict = pModelInfo.GetJunctionDictionary();
           
            foreach (var pPipeItem in pPipeDict)
            {
                pPipeItem.Value.Description = "";
            }
            foreach (var pJunctionItem in pJunctionDict)
            {
                pJunctionItem.Value.Description = "";
            }
            // Shared by every rename and split in this run, so valve node IDs stay unique across
            // all pipes.
            HashSet<string> pValveIDSet = new HashSet<string>();
            int nCounter = 0;
            bool bCancel = false;
            await QueuedTask.Run(async () =>
            {
                while (pPipeCursor.MoveNext())
                {
                    if (worker is not null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    int percentComplete = (100 * nCounter) / (int)nPipeCount;
                    if (worker is not null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter++;
                    Feature pPipeFeature = (Feature)pPipeCursor.Current;
                    string sPipeID = StringHandling.DBObj2Str(pPipeFeature[nPipeIDFld]);
                    if (string.IsNullOrWhiteSpace(sPipeID)) continue;
                    if (pPipeDict.ContainsKey(sPipeID) == false) continue;
                    Pipe pPipe = pPipeDict[sPipeID];
                    if (pPipe.Active == false) continue;
                    string sFromID = pPipe.FromNodeId;
                    string sToID = pPipe.ToNodeId;
                    if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) continue;
                    if (pJunctionDict.ContainsKey(sFromID) == false || pJunctionDict.ContainsKey(sToID) == false) continue;
                    Geometry pPipeGeometry = pPipeFeature.GetShape();
                    if (pPipeGeometry is null || pPipeGeometry.IsEmpty) continue;
                    // bValveFound is set only when the pipe is split; valves that only rename an
                    // end junction leave it false, so such a pipe keeps one whole-pipe customer
                    // count.
                    bool bValveFound = false;
                    Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeometry, pRegInfo.EditValveLatDist);
                    string sValveFilter = pRegInfo.IsolationValveWhereClause;
                    
                    // Each valve intersecting the buffered pipe is handled in turn, and the
                    // geometry, end IDs and lengths are updated after each split, so the next
                    // valve is measured against the remaining piece.
                    var pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveFilter);
                    Polyline pMainPipe = (Polyline)pPipeGeometry;
                    // nPartCounter is incremented before use, so the first split of pipe P7
                    // creates "P7_PART2", the next "P7_PART3".
                    int nPartCounter = 1;
             

                    while (pValveCursor != null && pValveCursor.MoveNext())
                    {
                        var pPoints = pMainPipe.Points;
                        // A piece with fewer than two vertices has no separate end points to
                        // measure from, so the valve is skipped.
                        if (pPoints is null || pPoints.Count < 2) continue;
                        Feature pValve = (Feature)pValveCursor.Current;
                        MapPoint? pValvePt = (MapPoint?)pValve.GetShape();
                        if (pValvePt is null || pValvePt.IsEmpty) continue;
                        MapPoint pFromPt = pPoints[0];
                        MapPoint pToPt = pPoints[pPoints.Count - 1];
                        var rTotalLength = pMainPipe.Length;
                        //gis distance tools
                        var rFromLen = GISTools.GetDistance(pValvePt, pFromPt);
                        var rToLen = GISTools.GetDistance(pValvePt, pToPt);
                        // Guards the length ratios below against a zero denominator.
                        if (rTotalLength <= 0 || rFromLen + rToLen <= 0) continue;
                  
                        string sValveID = "";
                        if (string.IsNullOrEmpty(pRegInfo.IsolationValveIDFld) == false)
                        {
                            var nValveFldID = pValve.FindField(pRegInfo.IsolationValveIDFld);
                            sValveID = StringHandling.DBObj2Str(pValve[nValveFldID]);
                        }
                        else
                            sValveID = pValve.GetObjectID().ToString();

                        double rSize = 0;
                        if (nValveSizeFld >= 0)
                        {
                            rSize = StringHandling.DBObj2Dbl(pValve[nValveSizeFld]);
                        }
                        // The from end is tested first, so a valve within reach of both ends
                        // renames the from junction.
                        if (rFromLen <= pRegInfo.EditValveLatDist)
                        {
                            string sValveNodeID = "";
                            // A junction already named with the valve ID is kept as it is.
                            if (sFromID == sValveID)
                                sValveNodeID = sFromID;
                            else
                                sValveNodeID = RenameJunctionToValveNode(pModelInfo, pJunctionDict, sFromID, sValveID, pValveIDSet);
                            // Later valves on this pipe then see the valve node as its from end.
                            sFromID = sValveNodeID;
                            if (pValveSizeDict is not null) pValveSizeDict[sValveNodeID] = rSize;
                          

                    }
                        else if (rToLen <= pRegInfo.EditValveLatDist)
                        {
                            string sValveNodeID = "";
                            if (sToID == sValveID)
                                sValveNodeID = sToID;
                            else
                                sValveNodeID = RenameJunctionToValveNode(pModelInfo, pJunctionDict, sToID, sValveID, pValveIDSet);
                            sToID = sValveNodeID;
                            if (pValveSizeDict is not null) pValveSizeDict[sValveNodeID] = rSize;
                        }
                        else
                        {
                            // Splits at the valve in the ratio of its distances to the ends: with
                            // model length 100, rFromLen 20 and rToLen 80, the new part runs from
                            // the old from node to the valve with length 100*20/100 = 20, and the
                            // main pipe keeps 80 and now starts at the valve. Lengths come from
                            // the model's pipe Length, while the cut geometry uses the GIS shape
                            // length.
                            LineLengthReference pPipeRef = new LineLengthReference(pMainPipe);
                            nPartCounter++;
                            Junction pNewJunction = new Junction();
                            string sValveId = GetUniqueValveNodeId(sValveID, pJunctionDict, pValveIDSet);
                            pNewJunction.AssetId = sValveId;
                            pNewJunction.X = pValvePt.X;
                            pNewJunction.Y = pValvePt.Y;
                            if (pValveSizeDict is not null) pValveSizeDict[sValveId] = rSize;
                            Pipe pNewPipe = new Pipe();
                            pNewPipe.AssetId = pPipe.AssetId + "_PART" + nPartCounter.ToString();
                            // Elevation is interpolated with the nearer end weighted more: with
                            // from elevation 10, to elevation 20, rFromLen 20 and rToLen 80 it is
                            // 0.8*10 + 0.2*20 = 12, in either branch.
                            double rElevation = pJunctionDict[sFromID].Elevation;
                            double rMainLen = pPipe.Length;
                            double rLen = 5;
                            // A valve nearer the from end puts the new part on the from side;
                            // otherwise the new part takes the to side and the main pipe keeps its
                            // from node.
                            if (rFromLen < rToLen)
                            {
                                rElevation = rToLen / (rFromLen + rToLen) * pJunctionDict[sFromID].Elevation + rFromLen / (rFromLen + rToLen) * pJunctionDict[sToID].Elevation;
                                pPipe.FromNodeId = pNewJunction.AssetId;
                                rLen = rMainLen * rFromLen / (rFromLen + rToLen);
                                rMainLen -= rLen;
                                pMainPipe = pPipeRef.GetContinousDefect(rTotalLength * (rFromLen / (rFromLen + rToLen)), rTotalLength);
                                pPipe.Points = GISTools.GetVertixPoints(pMainPipe);
                                pNewPipe.FromNodeId = sFromID;
                                pNewPipe.ToNodeId = pNewJunction.AssetId;
                                // Moving sFromID to the new junction makes the next valve on this
                                // pipe treat the valve node as the from end.
                                sFromID = pNewJunction.AssetId;
                                Polyline pNewLine = pPipeRef.GetContinousDefect(0, rTotalLength * (rFromLen / (rFromLen + rToLen)));
                                pNewPipe.Points = GISTools.GetVertixPoints(pNewLine);
                            }
                            else
                            {
                                rElevation = rToLen / (rFromLen + rToLen) * pJunctionDict[sFromID].Elevation + rFromLen / (rFromLen + rToLen) * pJunctionDict[sToID].Elevation;
                                pPipe.ToNodeId = pNewJunction.AssetId;
                                rLen = rMainLen * rToLen / (rFromLen + rToLen);
                                rMainLen -= rLen;
                                pMainPipe = pPipeRef.GetContinousDefect(0, rTotalLength * (rFromLen / (rFromLen + rToLen)));
                                pPipe.Points = GISTools.GetVertixPoints(pMainPipe);
                                pNewPipe.FromNodeId = pNewJunction.AssetId;
                                pNewPipe.ToNodeId = sToID;
                                // Likewise the valve node becomes the to end for any later valve
                                // on this pipe.
                                sToID = pNewJunction.AssetId;
                                Polyline pNewLine = pPipeRef.GetContinousDefect(rTotalLength * (rFromLen / (rFromLen + rToLen)), rTotalLength);
                                pNewPipe.Points = GISTools.GetVertixPoints(pNewLine);
                            }
                            pNewJunction.Elevation = (float)Math.Round(rElevation, 2);
                            // The new junction goes into both the model list and pJunctionDict, so
                            // later valves and GetUniqueValveNodeId see it.
                            pModelInfo.Junctions.Add(pNewJunction);
                            pJunctionDict[sValveId] = pNewJunction;
                            // Both pieces are raised to at least 5, so a 3-unit piece is stored as
                            // 5; the two lengths can then add up to more than the original.
                            if (rLen <= 5) rLen = 5;
                            if (rMainLen <= 5) rMainLen = 5;
                            pPipe.Length = (float)Math.Round(rMainLen, 2);
                            pNewPipe.Length = (float)Math.Round(rLen, 2);
                            pModelInfo.Pipes.Add(pNewPipe);
                            bValveFound = true;

                        }

                    }
                   

                    if (pCustomerLayer is not null)
                    {
                        // Unsplit pipe: customers are counted on the GIS shape and stored under
                        // the pipe ID.
                        if (bValveFound == false)
                        {
                            List<long> pCustomerList = new List<long>();
                            Dictionary<string, CustomerCount>? pCustomCat = null;
                            if (nCatFldIndex >= 0)
                                pCustomCat = new Dictionary<string, CustomerCount>();
                            int nCustomerCount = 0;
                            await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sPipeID, pPipeGeometry, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                            if (pCustomerList is not null) nCustomerCount = pCustomerList.Count;
                            if (pCustomCat is not null && pPipeCustomCatDict is not null)
                            {
                                pPipeCustomCatDict[sPipeID] = pCustomCat;
                            }
                            pPipeDict[sPipeID].Description = nCustomerCount.ToString();

                            if (pPipeCostomList is not null)
                            {
                                pPipeCostomList[sPipeID] = pCustomerList;
                            }
                            pCustomCat = null;
                        }
                        else
                        {
                            // For a split pipe each piece, the shortened original and every
                            // "_PART" pipe, is rebuilt as a polyline from its stored Points and
                            // searched on its own, so each customer is counted on the piece it
                            // lies along.
                            if (pModelInfo.Pipes is not null)
                            {
                                foreach (Pipe pPart in pModelInfo.Pipes)
                                {
                                    string sAssetID = pPart.AssetId;
                                    // Pieces are matched by an equal ID or by containing the pipe
                                    // ID followed by "_PART".
                                    if (sAssetID != sPipeID && sAssetID.IndexOf(sPipeID + "_PART") < 0) continue;
                                    if (pPart.Points is null || pPart.Points.Count < 1) continue;
                                    Polyline pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPart.Points));
                                    
                                    List<long> pCustomerList = new List<long>();
                                    Dictionary<string, CustomerCount>? pCustomCat = null;
                                    if (nCatFldIndex >= 0)
                                        pCustomCat = new Dictionary<string, CustomerCount>();
                                    int nCustomerCount = 0;
                                    await GetAffectedCustomers(pRegInfo, pCustomerLayer, pCustomerList, sAssetID, pLine, pLateralLayer, pCustomCat, nCatFldIndex, pRegInfo.IsolationCustomerCatMethod == 1);
                                    if (pCustomerList is not null) nCustomerCount = pCustomerList.Count;
                                    // Unlike the whole-pipe path, an empty category map is not
                                    // stored for a piece.
                                    if (pCustomCat is not null && pPipeCustomCatDict is not null && pCustomCat.Count > 0)
                                    {
                                        pPipeCustomCatDict[sAssetID] = pCustomCat;
                                    }
                                    pPart.Description = nCustomerCount.ToString();
                                    if (pPipeCostomList is not null)
                                    {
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
        /// Get pound area fields
        /// </summary>
        /// <returns></returns>
        private static List<FieldDescription> GetPoundAreaFields()
        {
               // Schema for the "PoundArea" feature class: an AssetID text field, one field per
               // browsable PoundInfo property of a supported type, SmallValves and LargeValves if
               // no property supplied them, and the integer columns Isolated1 to Isolated20 and
               // LowPressure1 to LowPressure20.
               List<FieldDescription> pList = new List<FieldDescription>();
            pList.Add(new FieldDescription("AssetID", FieldType.String));

            PoundInfo pAreaData = new PoundInfo();
            PropertyInfo[] properties = pAreaData.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // UID and Pipes are left out, and a property of any type not matched below gets no
                // field.
                if (prop.Name == "UID" || prop.Name == "Pipes") continue;
                if (prop.IsFieldBrowsable() == false) continue;
                if (prop.PropertyType == typeof(string))
                {
                    pList.Add(new FieldDescription(prop.Name, FieldType.String));
                }
                else if (prop.PropertyType == typeof(Int64) || prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
                {
                    pList.Add(new FieldDescription(prop.Name, FieldType.Integer));
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double) || prop.PropertyType == typeof(double?))
                {
                    pList.Add(new FieldDescription(prop.Name, FieldType.Double));
                }
                else if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                {
                    // Booleans are stored as small integers.
                    pList.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                }
                
            }
            if (pList.Any(p=>p.Name == "SmallValves") == false) pList.Add(new FieldDescription("SmallValves", FieldType.Integer));
            if (pList.Any(p=>p.Name == "LargeValves") == false) pList.Add(new FieldDescription("LargeValves", FieldType.Integer));
            // Twenty columns for each kind; CreatePundAreaMapAsync fills them by customer-type
            // position and skips types past the twentieth because their field is not found.
            for(int i = 1; i <= 20; i++)
            {
                pList.Add(new FieldDescription("Isolated"+i.ToString(), FieldType.Integer));
            }
            for (int i = 1; i <= 20; i++)
            {
                pList.Add(new FieldDescription("LowPressure" + i.ToString(), FieldType.Integer));
            }
            return pList;
        }

        private static async Task<bool> CreatePoundAreaGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
          
            // Opens the file geodatabase at sGeoDBPath when its folder exists, otherwise creates
            // it, then defines and builds a "PoundArea" polyline feature class with the
            // GetPoundAreaFields schema in pSpatialRef, all on the QueuedTask thread that the
            // schema calls run on.
            return await QueuedTask.Run(() =>
            {
                Geodatabase geodatabase = null;
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    FileGeodatabaseConnectionPath connectionString = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                    geodatabase = SchemaBuilder.CreateGeodatabase(connectionString);
                }
                if (geodatabase is not null)
                {
                    var builder = new SchemaBuilder(geodatabase);
                    FeatureClassDescription featClassDescription = new FeatureClassDescription("PoundArea",
              GetPoundAreaFields(),
              new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    FeatureClassToken? newFeatClassToken = builder.Create(featClassDescription);
                    bool status = builder.Build();
                    if (!status)
                    {
                        return true;
                    }
                    return true;
                }
                else return false;
            });
        }
      
        /// <summary>
        /// Create Pound Area Map
        /// </summary>
        /// <param name="pDataInfo"></param>
        /// <returns></returns>
        public static async Task CreatePundAreaMapAsync(ValveCriticalityInfo pDataInfo)
        {

            // Writes each PoundInfo to the "Pounded Areas" layer, creating the project geodatabase
            // and layer on first use, as one row per member pipe, so a group of five pipes yields
            // five rows carrying the same group attributes. All existing rows are deleted first,
            // and a renderer is then chosen by the number of groups.
            if (pDataInfo.PoundInfos is null || pDataInfo.PoundInfos.Count < 1) return;
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetReginfo is null) return;
            WaterModelInfo? pModelInfo = pDataInfo.ModelInfo;
            if (pModelInfo is null) return;
            var pPipeDict = pModelInfo.GetPipeDictionary(false);
            if (pPipeDict is null) return;
            try
            {
                FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer("Pounded Areas");
                if (pLayer is null)
                {
                    // The geodatabase path is the project key with ".gdb" appended; an empty key
                    // ends the method without creating anything.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath += ".gdb";
                    if (await CreatePoundAreaGeodatabase(sPath, MapView.Active.Map.SpatialReference) == false) return;
                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\PoundArea", "Pounded Areas");
                }
                if (pLayer is null) return;
                await QueuedTask.Run(async () =>
                {
                    FeatureClass? pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass is null) return;
                    // An empty QueryFilter matches every row, so the previous results are removed
                    // before inserting.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    HashSet<string>? pCustomerTypes = pDataInfo.GetCustomerTypes();
                    // One insert cursor and one row buffer serve all rows; the buffer is refilled
                    // for each pipe and inserted, and Flush after the loop commits the buffered
                    // inserts.
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (PoundInfo pPoundInfo in pDataInfo.PoundInfos)
                        {
                            if (pPoundInfo.PipeIDs is null || pPoundInfo.PipeIDs.Count < 1) continue;
                            Geometry? pGeometry = null;
                            foreach (string sPipeID in pPoundInfo.PipeIDs)
                            {
                                if (string.IsNullOrEmpty(sPipeID) || pPipeDict.ContainsKey(sPipeID) == false) continue;
                                Pipe? pPipe = pPipeDict[sPipeID];
                                if (pPipe is null || pPipe.Points is null || pPipe.Points.Count < 1) continue;
                                // Each row's shape is built from the model pipe's stored Points,
                                // so split "_PART" pipes are drawn with their own piece geometry.
                                pGeometry = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                                if (pGeometry is null)
                                {
                                    continue;
                                }
                                rowBuffer["Shape"] = pGeometry;
                                if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = sPipeID;
                                // Copies every PoundInfo property that has a field of the same
                                // name; null values are written as null, and a property whose
                                // assignment throws is skipped so the rest of the row is still
                                // written.
                                foreach (PropertyInfo prop in pPoundInfo.GetType().GetProperties())
                                {
                                    try
                                    {
                                        if (prop.Name == "UID") continue;
                                        if (rowBuffer.FindField(prop.Name) < 0) continue;
                                        if (prop.GetValue(pPoundInfo) == null)
                                        {
                                            rowBuffer[prop.Name] = null;
                                        }
                                        else rowBuffer[prop.Name] = prop.GetValue(pPoundInfo);
                                    }
                                    catch
                                    {

                                    }
                                }
                                // Valve size counts are written only when a valve size field is
                                // configured.
                                if (string.IsNullOrEmpty(pAssetReginfo.IsolationValveSizeFld) == false)
                                {
                                    if (rowBuffer.FindField("SmallValves") >= 0) rowBuffer["SmallValves"] = pPoundInfo.SmallValves;
                                    if (rowBuffer.FindField("LargeValves") >= 0) rowBuffer["LargeValves"] = pPoundInfo.LargeValves;
                                }
                                if (pCustomerTypes is not null && pCustomerTypes.Count > 0)
                                {
                                    // Customer types are matched to columns by enumeration
                                    // position: the first type fills Isolated1 and LowPressure1,
                                    // the second Isolated2 and LowPressure2; each column starts at
                                    // 0 and takes the number of customers listed for that type.
                                    for (int i = 0; i < pCustomerTypes.Count; i++)
                                    {
                                        int nFldIndex = rowBuffer.FindField("Isolated" + (i + 1).ToString());
                                        if (nFldIndex < 0) continue;
                                        rowBuffer[nFldIndex] = 0;
                                        if (pPoundInfo.CatCustomers is not null && pPoundInfo.CatCustomers.ContainsKey(pCustomerTypes.ElementAt(i)))
                                        {
                                            rowBuffer[nFldIndex] = pPoundInfo.CatCustomers[pCustomerTypes.ElementAt(i)].Count;
                                        }
                                    }
                                    for (int i = 0; i < pCustomerTypes.Count; i++)
                                    {
                                        int nFldIndex = rowBuffer.FindField("LowPressure" + (i + 1).ToString());
                                        if (nFldIndex < 0) continue;
                                        rowBuffer[nFldIndex] = 0;
                                        if (pPoundInfo.LowPressureCustomers is not null && pPoundInfo.LowPressureCustomers.ContainsKey(pCustomerTypes.ElementAt(i)))
                                        {
                                            rowBuffer[nFldIndex] = pPoundInfo.LowPressureCustomers[pCustomerTypes.ElementAt(i)].Count;
                                        }
                                    }
                                }
                                // A failed insert drops only that pipe's row and the loop
                                // continues with the next pipe.
                                try
                                {
                                    insertCursor.Insert(rowBuffer);
                                }
                                catch
                                {

                                }
                            }
                            pGeometry = null;
                        }
                        insertCursor.Flush();

                    }
                    // More than 99 groups get a classified renderer: graduated colours over
                    // ValveCount in five natural-breaks classes when isolation is based on valve
                    // count, otherwise unique values on ServiceDisrupted with green for "0", red
                    // for "-1" and the default symbol for any other value.
                    if (pDataInfo.PoundInfos.Count > 99)
                    {
                        //categorize the data actually is easiser to see
                        var nAssetType = 5;
                        var pDefaultSymRef = MappingTool.GetDefaultSymbolRef(true, nAssetType, ColorFactory.Instance.GreenRGB);
                        if (pAssetReginfo.IsolationBasedOn == IsolationBased.On_ValveCount)
                        {
                            var gcDef = new GraduatedColorsRendererDefinition()
                            {
                                ClassificationField = "ValveCount",
                                ClassificationMethod = ArcGIS.Core.CIM.ClassificationMethod.NaturalBreaks,
                                BreakCount = 5,
                                ColorRamp = MappingTool.GetColorRamp(),
                            };
                            if (pDefaultSymRef != null)
                            {
                                gcDef.SymbolTemplate = pDefaultSymRef;
                            }

                            CIMClassBreaksRenderer renderer = (ArcGIS.Core.CIM.CIMClassBreaksRenderer)pLayer.CreateRenderer(gcDef);
                            renderer.Heading = "Number of Valves to Isolate";
                            pLayer.SetRenderer(renderer);
                        }
                        else
                        {
                            var listUniqueValuesCat1 = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "0" } } };
                            var uniqueValueClassCat1 = new CIMUniqueValueClass
                            {
                                Editable = true,
                                Label = "Disconnected Demand: No",
                                Patch = PatchShape.Default,
                                Symbol = MappingTool.GetDefaultSymbolRef(true,nAssetType, ColorFactory.Instance.GreenRGB),
                                Visible = true,
                                Values = listUniqueValuesCat1.ToArray()
                            };
                            var listUniqueValuesCat2 = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "-1" } } };
                            var uniqueValueClassCat2 = new CIMUniqueValueClass
                            {
                                Editable = true,
                                Label = "Disconnected Demand: Yes",
                                Patch = PatchShape.Default,
                                Symbol = MappingTool.GetDefaultSymbolRef(true, nAssetType, ColorFactory.Instance.RedRGB),
                                Visible = true,
                                Values = listUniqueValuesCat2.ToArray()
                            };
                            var listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1, uniqueValueClassCat2 };
                            var uvg = new CIMUniqueValueGroup { Classes = listUniqueValueClasses.ToArray() };

                            var listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                            var uvr = new CIMUniqueValueRenderer
                            {
                                UseDefaultSymbol = true,
                                DefaultLabel = "all other values",
                                DefaultSymbol = MappingTool.GetDefaultSymbolRef(true, nAssetType),
                                Groups = listUniqueValueGroups.ToArray(),
                                Fields = new string[] { "ServiceDisrupted" }
                            };

                            pLayer.SetRenderer(uvr);

                        }
                    }
                    else
                    {
                        // With 99 or fewer groups each distinct ID value gets its own symbol built
                        // from a solid red line template of width 2, and the layer is made
                        // visible.
                        var pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 2, SimpleLineStyle.Solid).MakeSymbolReference();
                        var uvr = new UniqueValueRendererDefinition()
                        {
                            ValueFields = new List<string> { "ID" },
                            SymbolTemplate = pSymRef,
                        };
                        var cimRenderer = pLayer.CreateRenderer(uvr);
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
        /// Isolate Single Pipe
        /// </summary>
        /// <param name="sAssetId"></param>
        /// <param name="pIsolationInfo"></param>
        /// <returns></returns>
        public static async Task<List<string>?> IsolateSinglePipeAsync(string sAssetId, IsolationInfo? pIsolationInfo = null)
        {
            // Finds the pipes and valves involved in isolating pipe sAssetId. The private overload
            // traces the GIS network, collecting pipes, customers and, for each boundary pipe, a
            // valve ObjectID or -1; the model graph then checks which boundary pipes actually
            // bound the traced area. The resulting valves are selected on the valve layer and
            // pIsolationInfo receives valves, customer count and boundary pipes. Returns the
            // traced pipe IDs, or null when the ID, settings, pipe or model is missing.
            if (string.IsNullOrEmpty(sAssetId)) return null;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;
            FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer is null) return null;
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            Feature? pPipeFeature = await AssetModule.AssetModule.SelectAssetByID(5, sAssetId, false, false);
            if (pPipeFeature is null)
            {
                ServiceModule.ShowMsg("Could not locate pipe '"+sAssetId+"'.", MessageCategory.Error);
                return null;
            }
            WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo is null)
            {
                ServiceModule.ShowMsg("The digital twin data is empty.", MessageCategory.Error);
                return null;
            }
            FeatureLayer? pValveLayer = null;
            HashSet<string>? pClosablePipeSet = null;
            // Boundaries come either from the valve layer (spatial method) or from a saved
            // selection of closable pipes; an empty selection counts as none, and with neither the
            // trace covers only the first pipe.
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.bySpatialRelationship)
            {
                if (string.IsNullOrEmpty(pRegInfo.IsolationValveLayer) == false)
                {
                    pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(pRegInfo.IsolationClosablePipes) == false)
                {
                    SelectionInfo? pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRegInfo.IsolationClosablePipes);
                    if (pSelInfo is not null)
                    {
                        pClosablePipeSet = pSelInfo.GetAssetIDs(5);
                        if (pClosablePipeSet is not null && pClosablePipeSet.Count < 1) pClosablePipeSet = null;
                    }

                }
            }

            FeatureLayer? pCustomerayer = null;
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer) == false)
            {
                pCustomerayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            FeatureLayer? pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            // The customer method settings are read only when the customer layer was found;
            // without it no customers are collected.
            if (pCustomerayer is not null)
            {
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UseLateralSpatialRelationship)
                {
                    if (string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer) == false)
                    {
                        pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                    }
                }
                else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.UsePipeAttributeRelationship)
                {
                    int nCustomerPipeIDFld = -1;
                    if (string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField) == false)
                        nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerayer, pRegInfo.IsolationPipeIDField);
                    if (nCustomerPipeIDFld >= 0)
                        sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
                }
            }
            // These collections are filled by the recursive trace and read after the QueuedTask,
            // so they are created outside it.
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();
            HashSet<string> pIsolatedPipeSet = new HashSet<string>();
            Dictionary<string, long> pClosedPipeList = new Dictionary<string, long>();
            await QueuedTask.Run(async () =>
            {
                // Recursive calls receive no FirstPipeValveInfo, so this record describes the
                // first pipe only.
                FirstPipeValveInfo pFirstPipeValveInfo = new FirstPipeValveInfo();
                pFirstPipeValveInfo.ModelInfo = pModelInfo;
                // Passes the customer layer, so customers along the traced pipes are collected.
                // pFirstPipeValveInfo collects the valves found on the first pipe.
                var bResult = await IsolateSinglePipeAsync(pPipeFeature, pAssetLayer, pValveLayer,  pCustomerayer,
                pCustomerList, sPipeIDField, pIsolatedPipeSet, pClosedPipeList, 0,
                pRegInfo.IsolationCustomerSearchDistance,pLateralLayer, pRegInfo.EditValveLatDist,
                pClosablePipeSet, sCustomerPipeIDFld,
                pRegInfo.IsolationValveWhereClause, pFirstPipeValveInfo);
                // A false result, such as a first pipe without a readable ID, skips all model
                // checks and selects no valves.
                if (bResult)
                {
                    Map pMap = Map.BuildModelMap(pModelInfo);
                    if (pMap is null) return;
                    var pNodeDict = pMap.GetNodeDictionary();
                    var pPipeDict = pModelInfo.GetPipeDictionary(false);
                    var pWaterSourceNodes = pModelInfo.GetWaterSourceNodeSet();
                    bool bDeadEnd = false;
                    if (pClosedPipeList is not null && pClosedPipeList.Count > 0)
                    {
                        // With several boundary pipes, each is walked with IsolateLink from both
                        // ends against the other boundary pipes; a non-null result removes it from
                        // pClosedPipeList and from the boundary map and merges the pipes it
                        // reaches into pIsolatedPipeSet. The loop runs over the copy pCheckList,
                        // so entries can be removed during it, and stops when one boundary pipe is
                        // left.
                        if (pClosedPipeList.Count > 1)
                        {
                            Dictionary<string,long> pCheckList = new Dictionary<string, long>(pClosedPipeList);
                            Dictionary<string,long> pNewClosablePipeDict = new Dictionary<string, long>(pClosedPipeList);
                            HashSet<string> pRemoveValveList = new HashSet<string>();
                            foreach (var pClosedPipe in pCheckList)
                            {
                                if (pPipeDict.ContainsKey(pClosedPipe.Key) == false) continue;
                                pMap.ResetVisisted();
                                HashSet<string> pNewClosedPipeList = new HashSet<string>();
                                HashSet<string>? pNewList = IsolateLink(pPipeDict[pClosedPipe.Key], pMap, pWaterSourceNodes, pNodeDict,
                                    pNewClosablePipeDict,
                                    pNewClosedPipeList, true);
                                if (pNewList is not null)
                                {
                                    pClosedPipeList.Remove(pClosedPipe.Key);
                                    pNewClosablePipeDict.Remove(pClosedPipe.Key);
                                    pRemoveValveList.Add(pClosedPipe.Key);
                                    AddToList(pIsolatedPipeSet, pNewList);
                                }
                                if (pClosedPipeList.Count <= 1) break;
                            }
                            
                        }
                        else
                        {
                            // A single boundary pipe is walked with bBothEnd false, so a walk from
                            // either end is enough; a non-empty result marks a dead end and its
                            // pipes are merged.
                            KeyValuePair<string, long> pClosedPipe = pClosedPipeList.First();
                            if (pPipeDict.ContainsKey(pClosedPipe.Key) == true)
                            {
                                 Dictionary<string,long> pNewClosablePipeDict = new Dictionary<string, long>(pClosedPipeList);
                                pMap.ResetVisisted();
                                HashSet<string> pNewClosedPipeList = new HashSet<string>();
                                HashSet<string>? pNewList = IsolateLink(pPipeDict[pClosedPipe.Key], pMap, pWaterSourceNodes, pNodeDict,
                                    pNewClosablePipeDict,
                                    pNewClosedPipeList, false);
                                if (pNewList is not null && pNewList.Count > 0)
                                {
                                    bDeadEnd = true;
                                    AddToList(pIsolatedPipeSet, pNewList);
                                    // When the first pipe had two valves and the reached pipes
                                    // share any pipe with those next to the first valve, the
                                    // boundary pipe's valve is replaced by the second valve.
                                    if (pFirstPipeValveInfo is not null && pFirstPipeValveInfo.SecondValveID >= 0 && pFirstPipeValveInfo.FirstConnectedPipes is not null)
                                    {
                                        if (pClosedPipeList is not null)
                                        {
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

                    // Valves to select are the first pipe's second valve unless a dead end was
                    // found, plus each boundary pipe's valve; -1 entries from closable pipes are
                    // left out, and selection is by ObjectID on the valve layer.
                    if (pValveLayer is not null && pClosedPipeList.Count > 0)
                    {
                        if (pFirstPipeValveInfo is not null && pFirstPipeValveInfo.SecondValveID >= 0 && bDeadEnd == false)
                            pValveList.Add(pFirstPipeValveInfo.SecondValveID);
                        foreach (var pPipeID in pClosedPipeList)
                        {
                            if (pPipeID.Value >= 0) pValveList.Add(pPipeID.Value);
                        }
                        if (pValveList.Count > 0)
                        {
                            QueryFilter valveFilter = new QueryFilter() { ObjectIDs = pValveList};
                            pValveLayer.Select(valveFilter);
                        }
                    }

               

                }

            });
            // pIsolationInfo receives valve ObjectIDs as strings, the number of distinct customers
            // and the remaining boundary pipe IDs.
            if (pIsolationInfo is not null) {
                if (pValveList == null)
                    pIsolationInfo.ClosedValves = null;
                else
                    pIsolationInfo.ClosedValves = pValveList.Select(l => l.ToString()).ToList();
                pIsolationInfo.IsolatedCustomers = pCustomerList.Count;
                pIsolationInfo.ClosedPipes = pClosedPipeList.Keys.ToList();
            }
            // The result holds the pipes traced in GIS plus any pipes merged from the model walks.
            return pIsolatedPipeSet.ToList();
        }
        /// <summary>
        /// Record for the first traced pipe: the first and second valve ObjectIDs returned by its
        /// valve search, -1 when absent, and the pipes connected on each side; ModelInfo supplies
        /// GetConnectedPipes.
        /// </summary>
        class FirstPipeValveInfo
        {
            public WaterModelInfo ModelInfo { get; set; }
            public long FirstValveID { get; set; } = -1;
            /// <summary>
            /// Stays -1 unless the first pipe's valve search returned at least two valves; callers
            /// test for a value of 0 or more.
            /// </summary>
            public long SecondValveID { get; set; } = -1;
            /// <summary>
            /// Pipes on the first valve's side of the first pipe, compared with the model walk
            /// result to decide whether the second valve replaces the boundary valve.
            /// </summary>
            public List<String>? FirstConnectedPipes { get; set; } = null;
            public List<String>? SecondConnectedPipes { get; set; } = null;

        }

        /// <summary>
        /// Isolate Link by pipe and boundary pipes
        /// </summary>
        /// <param name="pPipe"></param>
        /// <param name="pMap"></param>
        /// <param name="pWaterSourceNodeSet"></param>
        /// <param name="pNodeDict"></param>
        /// <param name="pBoundLinks"></param>
        /// <param name="pClosedLinkList"></param>
        /// <param name="bBothEnd"></param>
        /// <returns></returns>
        private static HashSet<string>? IsolateLink(Pipe pPipe, Map pMap, HashSet<string> pWaterSourceNodeSet,
         Dictionary<string, Node> pNodeDict,
            Dictionary<string, long> pBoundLinks, HashSet<string> pClosedLinkList,
            bool bBothEnd = true)
        {
         
            // Walks the graph from both ends of pPipe with IsolateNodeByLinks, bounded by
            // pBoundLinks, and returns the union of both results. With bBothEnd true a null from
            // either end makes the result null; with false a null end is ignored and an empty set
            // can be returned. The first walk has no reset here, so callers reset the map before
            // calling.
            string sFromNodeId = pPipe.FromNodeId;
            string sToNodeId = pPipe.ToNodeId;
            if (string.IsNullOrEmpty(sFromNodeId) || string.IsNullOrEmpty(sToNodeId)) return null;
            if (pNodeDict.ContainsKey(sFromNodeId) == false || pNodeDict.ContainsKey(sToNodeId) == false) return null;
            HashSet<string>? pFromClosedLinkSet = pMap.IsolateNodeByLinks(pNodeDict[sFromNodeId], pWaterSourceNodeSet,
                 pBoundLinks,
                pClosedLinkList, pPipe.AssetId);
            pMap.ResetVisisted();
            HashSet<string>? pToClosedLinkSet = pMap.IsolateNodeByLinks(pNodeDict[sToNodeId], pWaterSourceNodeSet,
                pBoundLinks,
                pClosedLinkList, pPipe.AssetId);
            if (bBothEnd == true)
            {
                if (pFromClosedLinkSet is null || pToClosedLinkSet is null) return null;
                if (pFromClosedLinkSet is null && pToClosedLinkSet is null) return null;
            }
            HashSet<string> pIsolatedLinkSet = new HashSet<string>();
            if (pFromClosedLinkSet is not null) pIsolatedLinkSet = new HashSet<string>(pFromClosedLinkSet);
            if (pToClosedLinkSet is not null)
            {
                foreach (string sID in pToClosedLinkSet)
                {
                    if (pIsolatedLinkSet.Contains(sID) == false)
                        pIsolatedLinkSet.Add(sID);
                }
            }
            return pIsolatedLinkSet;
        }
        /// <summary>
        /// Isolate Single Pipe
        /// </summary>
        /// <param name="pPipeFeature"></param>
        /// <param name="pAssetLayer"></param>
        /// <param name="pValveLayer"></param>
        /// <param name="pCustomerLayer"></param>
        /// <param name="pCustomerList"></param>
        /// <param name="sPipeIDField"></param>
        /// <param name="pIsolatedPipeIDList"></param>
        /// <param name="pClosedPipeList"></param>
        /// <param name="nTraceDirection"></param>
        /// <param name="rDistance"></param>
        /// <param name="pLateralLayer"></param>
        /// <param name="rValveLatDistance"></param>
        /// <param name="pClosablePipeSet"></param>
        /// <param name="sCustomerPipeIDFld"></param>
        /// <param name="sValveWhereClause"></param>
        /// <param name="pFirtPipeValveInfo"></param>
        /// <returns></returns>
        private static async Task<bool> IsolateSinglePipeAsync(Feature pPipeFeature, FeatureLayer pAssetLayer, FeatureLayer? pValveLayer,
     FeatureLayer? pCustomerLayer, List<long>? pCustomerList, string sPipeIDField,
     HashSet<string>? pIsolatedPipeIDList, Dictionary<string,long>? pClosedPipeList,
     int nTraceDirection = 0, double rDistance = 500, FeatureLayer? pLateralLayer = null,
        double rValveLatDistance = 0.1, HashSet<string>? pClosablePipeSet = null, string sCustomerPipeIDFld = "",string sValveWhereClause ="",FirstPipeValveInfo pFirtPipeValveInfo = null)
        {
            // Recursive GIS trace behind the public overload: adds this pipe to
            // pIsolatedPipeIDList, collects its customers through AddAffectedCustomerAsync, then
            // stops at a boundary or continues into neighbouring pipes. A boundary is a pipe in
            // pClosablePipeSet, recorded with -1, or, when no closable set is given, a pipe with a
            // valve within rValveLatDistance, recorded with the valve ObjectID. nTraceDirection
            // uses the same 0, -1, 1 meaning as IsolateBrokenPipeAsync.
            if (pPipeFeature is null) return false;
            string sPipeID = "";
            if (string.IsNullOrEmpty(sPipeIDField) == false && pPipeFeature.FindField(sPipeIDField) >= 0)
            {
                sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
            }
            // A pipe without a readable ID returns false; only the top-level call's result is
            // checked by the public overload.
            if (string.IsNullOrEmpty(sPipeID)) return false;

            // A pipe already traced is not traced again, so a loop without valves ends.
            if (pIsolatedPipeIDList.Contains(sPipeID)) return true;
            AddToList(pIsolatedPipeIDList, sPipeID);

            if (pCustomerLayer is not null)
            {
                // An empty sFilter is passed when no customer pipe ID field was resolved.
                string sFilter = "";
                if (string.IsNullOrEmpty(sCustomerPipeIDFld) == false)
                {
                    sFilter = sCustomerPipeIDFld + "='" + sPipeID.Replace("'", "''") + "'";
                }
                await AssetModule.AssetModule.AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance, pLateralLayer, rValveLatDistance, sFilter);
            }
            // With neither valves nor closable pipes there is no boundary to find, so only this
            // pipe is processed.
            if (pValveLayer is null && (pClosablePipeSet is null || pClosablePipeSet.Count<1))
            { return true; }

            Polyline? pPolyline = (Polyline?)pPipeFeature.GetShape();
            if (pPolyline is null) return false;
            var pPoints = pPolyline.Points;
            if (pPoints is null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            //check if this is a pre-defined closable pipe
            if (pClosablePipeSet is not null)
            {
                // When a closable set is given the valve layer is not searched at all, and a pipe
                // outside the set lets the trace continue.
                if (pClosablePipeSet.Contains(sPipeID))
                {
                    pClosedPipeList![sPipeID] = -1;
                    bValveFound = true;
                }
            }
            else
            {
                Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                var pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveWhereClause);
                // The first returned valve is recorded against this pipe; in recursive calls it
                // ends tracing here.
                if (pValveCursor is not null && pValveCursor.MoveNext())
                {
                    Feature pValve = (Feature)pValveCursor.Current;
                    pClosedPipeList![sPipeID] = ((Row)pValve).GetObjectID();
                    long nFirstValveId = ((Row)pValve).GetObjectID();
                    if (pFirtPipeValveInfo is null)
                    {
                        bValveFound = true;
                    }
                    else
                    {
                        pFirtPipeValveInfo.FirstValveID = nFirstValveId;
                        var pValveShape = pValve.GetShape();
                        MapPoint pFromPt = pPoints[0];
                        MapPoint pToPt = pPoints[pPoints.Count - 1];
                        // A second valve on the first pipe bounds it on both sides, so no trace
                        // starts from it. FirstConnectedPipes takes side -1 when the first valve
                        // is nearer the first vertex and side 1 otherwise, and
                        // SecondConnectedPipes takes the opposite side.
                        if (pValveCursor.MoveNext())
                        {
                            Feature pSecondValve = (Feature)pValveCursor.Current;
                            pFirtPipeValveInfo.SecondValveID = ((Row)pSecondValve).GetObjectID();
                            bValveFound = true;
                            var pValveShape2 = pSecondValve.GetShape();
                            var rFromDist1 = GeometryWrapper.GetDistance(pValveShape, pFromPt);
                            var rFromDist2 = GeometryWrapper.GetDistance(pValveShape2, pFromPt);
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

                            // With one valve on the first pipe, bValveFound stays false and the
                            // trace runs only away from the valve: a valve nearer the first vertex
                            // gives direction 1, so only neighbours at the last vertex are traced.
                            var rFromDist = GeometryWrapper.GetDistance(pValveShape, pFromPt);
                            var rToDist = GeometryWrapper.GetDistance(pValveShape, pToPt);
                            if (rFromDist <= rToDist)
                                nTraceDirection = 1;
                            else
                                nTraceDirection = -1;
                        }
                    }
                   

                }
            }
         
            // Neighbour search and direction rule match IsolateBrokenPipeAsync; each recursive
            // call shares the traced set, customer list and boundary map.
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                    // search for pipes that begin with the first point, since we are tracing in the direction away from the first point
                    var pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeIDField + "<>'" + sPipeID.Replace("'", "''") + "'", SpatialRelationship.Intersects);
                    if (pPipeCursor is not null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline? pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList,
                                    sPipeIDField, pIsolatedPipeIDList, pClosedPipeList,
                                    1, rDistance, pLateralLayer, rValveLatDistance,
                                    pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList,
                                    sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, 
                                    -1, rDistance, pLateralLayer, rValveLatDistance,
                                    pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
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
                    // search for pipes that begin with the last point, since we are tracing in the direction away from the last point
                    var pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeIDField + "<>'" + sPipeID.Replace("'", "''") + "'", SpatialRelationship.Intersects);
                    if (pPipeCursor is not null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline? pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList,
                                    sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, 
                                    1, rDistance, pLateralLayer, rValveLatDistance,
                                    pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateSinglePipeAsync(pPipe, pAssetLayer, pValveLayer, pCustomerLayer, pCustomerList,
                                    sPipeIDField, pIsolatedPipeIDList, pClosedPipeList, 
                                    -1, rDistance, pLateralLayer, rValveLatDistance,
                                    pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
