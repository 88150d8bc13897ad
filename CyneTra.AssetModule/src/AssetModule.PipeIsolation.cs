/*
 * Traces a water-pipe isolation zone on the map: it starts from one pipe and walks connected pipes
 * until each branch reaches a valve or a closable pipe, collecting the pipes, valves and customers
 * that would lose supply. The public IsolatePipeAsync reads layer and method settings from the
 * shared AssetRegInfo and then runs the recursive private overload inside QueuedTask.Run. That
 * overload fills caller-owned lists shared across every recursion level and calls
 * AddAffectedCustomerAsync for each visited pipe. SelectAffectedCustomersAsync reuses the customer
 * search for a known list of pipe IDs, without tracing. The same partial class also resolves
 * project-relative paths and opens a one-page fire flow report for a junction from the loaded
 * model data.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.ArcGISNative;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Represents the implementation of the Prism IModule interface that allows the module to perform module-specific behavior. 
    /// </summary>
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Returns the asset IDs of the isolated pipes, or null when the ID, settings, pipe layer,
        /// object ID field or start pipe is missing. When pIsolationInfo is given it also receives
        /// the valve object IDs as strings, the customer count and the closed pipe IDs. Map
        /// selection is applied only when the trace stays within 40 pipes, but the ID list is
        /// returned either way.
        /// </summary>
        public static async Task<List<string>> IsolatePipeAsync(string sAssetId, IsolationInfo pIsolationInfo = null)
        {
            if (string.IsNullOrEmpty(sAssetId)) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;
         
            FeatureLayer pAssetLayer = GetPipeLayer();
            if (pAssetLayer is null) return null;

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;

            // When the pipe asset ID field is empty, the trace skips reading pipe IDs.
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();

            // If the pipe cannot be found, a warning naming the ID is shown and the call ends with
            // null.
            Feature pPipeFeature = await SelectAssetByID(AssetType.Pipe, sAssetId, false, false);
            if (pPipeFeature == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe '" + sAssetId + "'.", MessageCategory.Warning);
                return null;
            }

            FeatureLayer pValveLayer = null;
            HashSet<string> pClosablePipeSet = null;
            // In Proximity mode a branch stops at a pipe that has a valve within EditValveLatDist
            // of it. In any other mode it stops at a pipe whose asset ID is in the configured
            // closable-pipe selection. Only one of pValveLayer and pClosablePipeSet is filled
            // here.
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.Proximity)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationValveLayer))
                {
                    pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationClosablePipes))
                {
                    SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRegInfo.IsolationClosablePipes);
                    if (pSelInfo != null)
                    {
                        pClosablePipeSet = pSelInfo.GetAssetIDs(AssetType.Pipe);
                        // An empty set is turned into null so the recursive trace treats it as
                        // absent. With neither a valve layer nor a set, the trace covers only the
                        // start pipe.
                        if (pClosablePipeSet != null && pClosablePipeSet.Count < 1) pClosablePipeSet = null;
                    }
                }
            }

            FeatureLayer pCustomerayer = null;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                pCustomerayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            // Customers are matched by one of three strategies: through lateral lines, by a
            // pipe-ID attribute on the customer layer, or, when neither is set up, by distance
            // from the pipe.
            if (pCustomerayer != null)
            {
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Lateral)
                {
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                    {
                        pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                    }
                }
                else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.AssetID)
                {
                    int nCustomerPipeIDFld = -1;
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField)) nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerayer, pRegInfo.IsolationPipeIDField);
                    // The attribute field is used only if it exists on the customer layer.
                    // Otherwise sCustomerPipeIDFld stays empty and customers fall back to the
                    // distance search.
                    if (nCustomerPipeIDFld >= 0) sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
                }
            }

            // The recursive trace fills these lists. pPipeList also serves as the visited set, so
            // it must start empty.
            List<long> pPipeList = new List<long>();
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();
            List<string> pPipeIDList = new List<string>();
            List<string> pClosedPipeList = new List<string>();

            // Layer searches and Select run on the QueuedTask thread, as the ArcGIS Pro SDK
            // requires for feature access and selection.
            await QueuedTask.Run(async () =>
            {
                // Trace direction 0 starts the walk from both ends of the start pipe.
                bool bResult = await IsolatePipeAsync(pPipeFeature, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerayer, pPipeList, pValveList, pCustomerList, sPipeIDField, pPipeIDList, pClosedPipeList, 0, pRegInfo.IsolationCustomerSearchDistance, pLateralLayer, pRegInfo.EditValveLatDist, pClosablePipeSet, sCustomerPipeIDFld, pRegInfo.IsolationValveWhereClause);

                // A count above 40 means the trace hit its cap without closing every branch, so
                // nothing is selected. Pipes and customers from the partial walk still flow into
                // pIsolationInfo and the returned IDs.
                if (bResult && pPipeList.Count <= 40)
                {
                    if (pPipeList.Count > 0)
                    {
                        ArcGIS.Core.Data.QueryFilter pipeFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pPipeList };
                        pAssetLayer.Select(pipeFilter);
                    }

                    if (pValveLayer != null && pValveList.Count > 0)
                    {
                        ArcGIS.Core.Data.QueryFilter valveFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pValveList };
                        pValveLayer.Select(valveFilter);
                    }

                    if (pCustomerayer != null && pCustomerList.Count > 0)
                    {
                        ArcGIS.Core.Data.QueryFilter customerFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pCustomerList };
                        pCustomerayer.Select(customerFilter);
                    }
                }
            });

            if (pIsolationInfo is not null)
            {
                if (pValveList is null) pIsolationInfo.ClosedValves = null;
                else pIsolationInfo.ClosedValves = pValveList.Select(l => l.ToString()).ToList();
                // IsolatedCustomers counts distinct customer object IDs, because AddToList skips
                // duplicates.
                pIsolationInfo.IsolatedCustomers = pCustomerList.Count;
                // ClosedPipes receives the same list object the trace filled, not a copy.
                pIsolationInfo.ClosedPipes = pClosedPipeList;
            }

            return pPipeIDList;
        }

        /// <summary>
        /// Visits one pipe and recurses into its neighbours, sharing all result lists across calls.
        /// nTraceDirection picks which end to continue from: 0 for both ends, -1 for the first
        /// vertex, 1 for the last vertex. Returns false for a missing pipe or shape, or once the
        /// 40-pipe cap is passed. Recursive calls do not check that result, so the top-level caller
        /// detects the cap from pPipeList.Count.
        /// </summary>
        private static async Task<bool> IsolatePipeAsync(ArcGIS.Core.Data.Feature pPipeFeature, string sPipeObjectIDField, FeatureLayer pAssetLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer, List<long> pPipeList, List<long> pValveList, List<long> pCustomerList, string sPipeIDField, List<string> pPipeIDList, List<string> pClosedPipeList, int nTraceDirection = 0, double rDistance = 500, FeatureLayer pLateralLayer = null, double rValveLatDistance = 0.1, HashSet<string> pClosablePipeSet = null, string sCustomerPipeIDFld = "", string sValveWhereClause = "")
        {
            if (pPipeFeature == null) return false;

            long nPipeObjectID = pPipeFeature.GetObjectID();
            // A pipe already in the list returns at once, which stops the walk from looping around
            // closed rings of pipes.
            if (pPipeList.Contains(nPipeObjectID)) return true;

            AddToList(pPipeList, nPipeObjectID);
            // The pipe is added before the check, so the list passes 40 only at this point. The
            // warning shows once, on the 41st pipe, while later arrivals still add their ID and
            // return.
            if (pPipeList.Count > 40)
            {
                if (pPipeList.Count == 41) ServiceModule.ShowMsg("No sufficient valves to isolate the pipe.", MessageCategory.Warning);
                return false;
            }

            string sPipeID = "";
            if (!string.IsNullOrEmpty(sPipeIDField) && pPipeFeature.FindField(sPipeIDField) >= 0)
            {
                sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
                AddToList(pPipeIDList, sPipeID);
            }

            if (pCustomerLayer != null)
            {
                string sFilter = "";
                if (!string.IsNullOrEmpty(sCustomerPipeIDFld))
                {
                    // Builds an equality filter such as <field>='A''1' for pipe A'1. Single quotes
                    // are doubled so an ID containing one stays a valid SQL literal.
                    sFilter = sCustomerPipeIDFld + "='" + (sPipeID ?? "").Replace("'", "''") + "'";
                }
                // Customers are gathered for every visited pipe, including the pipes where a
                // branch stops at a valve.
                await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance, pLateralLayer, rValveLatDistance, sFilter);
            }

            // Without a valve layer or closable set there is no stop condition, so the walk goes
            // no further than this pipe.
            if (pValveLayer == null && (pClosablePipeSet is null || pClosablePipeSet.Count < 1))
            {
                return true;
            }

            // The cast assumes pipe shapes are polylines. Their end vertices drive the neighbour
            // search below.
            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;

            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            bool bValveFound = false;

            // In closable-pipe mode the pipe itself is the shut-off: its ID is recorded and the
            // branch ends at this pipe.
            if (pClosablePipeSet is not null)
            {
                if (pClosablePipeSet.Contains(sPipeID))
                {
                    pClosedPipeList.Add(sPipeID);
                    bValveFound = true;
                }
            }
            else
            {
                // Any valve within rValveLatDistance of any part of the pipe counts, and the
                // optional where clause narrows which valves qualify. Only the first matching
                // valve is recorded, which is enough to end this branch.
                Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveWhereClause);
                if (pValveCursor is not null && pValveCursor.MoveNext())
                {
                    Row pValve = pValveCursor.Current;
                    AddToList(pValveList, pValve.GetObjectID());
                    bValveFound = true;
                }
            }


            // Direction 0 or -1 continues from the first vertex.
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);

                    // Neighbours are pipes touching a 0.1-unit buffer around the end point,
                    // excluding this pipe by object ID.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor is not null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // A neighbour whose first vertex lies at the shared point is continued
                            // from its last vertex (direction 1). Otherwise it is continued from
                            // its first vertex (direction -1). For example, if this pipe ends at
                            // point Q, a neighbour running Q→R is traced on from R and one running
                            // S→Q from S, so the walk does not turn back through Q.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, pPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                            else
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, pPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                        }
                    }
                }
            }

            // Direction 0 or 1 continues from the last vertex, with the same neighbour handling as
            // the first-vertex branch.
            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                if (!bValveFound)
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);

                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor is not null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, pPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                            else
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, pPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause);
                            }
                        }
                    }
                }
            }

            // Reaching here means the pipe and any branches below it were processed, whether or
            // not a valve was found.
            return true;
        }

        /// <summary>
        /// Because this wrapper is async void, callers cannot await it, so pCustomerList may still
        /// be filling after it returns.
        /// </summary>
        public static async void AddAffectedCustomer(FeatureLayer pCustomerLayer, List<long> pCustomerList, Geometry pGeo, double rDistance, FeatureLayer pLateralLayer, double rValveLatDistance = 0.1, string sCustomerPipeIDFilter = "")
        {
            await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pGeo, rDistance, pLateralLayer, rValveLatDistance, sCustomerPipeIDFilter);
        }

        /// <summary>
        /// Adds the object IDs of customers served by pGeo to pCustomerList, skipping duplicates.
        /// The strategy depends on the arguments: a lateral layer wins, then a non-empty attribute
        /// filter, and otherwise a plain distance search within rDistance of pGeo.
        /// </summary>
        public static async Task AddAffectedCustomerAsync(FeatureLayer pCustomerLayer, List<long> pCustomerList, Geometry pGeo, double rDistance, FeatureLayer pLateralLayer, double rValveLatDistance = 0.1, string sCustomerPipeIDFilter = "")
        {
            // Lateral mode finds laterals within rValveLatDistance of the pipe geometry, then
            // customers within the same distance of each lateral.
            if (pLateralLayer != null)
            {
                Geometry pBuffer = GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);
                RowCursor pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer, SpatialRelationship.Intersects, "");
                if (pCursor is not null)
                {
                    while (pCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pCursor.Current;

                        long nObjectID = pFeature.GetObjectID();

                        Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pFeature.GetShape(), rValveLatDistance);
                        RowCursor pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                        if (pCustomerCursor is not null)
                        {
                            bool bFoundCustomer = false;
                            while (pCustomerCursor.MoveNext())
                            {
                                Row pCustomFeature = pCustomerCursor.Current;
                                AddToList(pCustomerList, pCustomFeature.GetObjectID());
                                bFoundCustomer = true;
                            }

                            // When a lateral reaches no customer, the search goes one hop further,
                            // to the laterals touching it, and takes their customers. It goes no
                            // further than that second hop.
                            if (!bFoundCustomer)
                            {
                                RowCursor pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                                if (pLateralCursor is not null)
                                {
                                    while (pLateralCursor.MoveNext())
                                    {
                                        Feature pLateralFeature = (Feature)pLateralCursor.Current;

                                        // Skips the lateral being expanded, since it intersects
                                        // its own buffer.
                                        if (nObjectID == pLateralFeature.GetObjectID()) continue;

                                        pLateralBuffer = GeometryEngine.Instance.Buffer(pLateralFeature.GetShape(), rValveLatDistance);
                                        pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                                        if (pCustomerCursor is null) continue;

                                        while (pCustomerCursor.MoveNext())
                                        {
                                            Row pCustomFeature = pCustomerCursor.Current;
                                            AddToList(pCustomerList, pCustomFeature.GetObjectID());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(sCustomerPipeIDFilter))
            {
                // Attribute mode ignores pGeo and rDistance. The shown callers pass a customer
                // layer only when it is non-null.
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, sCustomerPipeIDFilter, "");
                if (pCursor is not null)
                {
                    while (pCursor.MoveNext())
                    {
                        Row pFeature = pCursor.Current;

                        AddToList(pCustomerList, pFeature.GetObjectID());
                    }
                }
            }
            else
            {
                // Distance mode returns customers within rDistance of pGeo. The shown callers pass
                // IsolationCustomerSearchDistance.
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, rDistance, "");
                if (pCursor is not null)
                {
                    while (pCursor.MoveNext())
                    {
                        Row pFeature = pCursor.Current;

                        AddToList(pCustomerList, pFeature.GetObjectID());
                    }
                }
            }
        }

        /// <summary>
        /// Finds the customers affected by a given set of pipe asset IDs, with no valve tracing,
        /// selects them on the customer layer and returns their object IDs. Returns null for an
        /// empty list or for missing settings, pipe layer, object ID field or pipe ID field.
        /// </summary>
        public static async Task<List<long>> SelectAffectedCustomersAsync(List<string> pPipeIDList)
        {
            if (pPipeIDList is null || pPipeIDList.Count < 1)  return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;

            FeatureLayer pAssetLayer = GetPipeLayer();
            if (pAssetLayer is null) return null;

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;

            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) return null;

            FeatureLayer pValveLayer;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationValveLayer))
            {
                pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
            }

            FeatureLayer pCustomerLayer = null;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";
            // Only one of pLateralLayer and sCustomerPipeIDFld is set, following the configured
            // customer select method.
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Lateral)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.AssetID)
            {
                sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
            }

            List<long> pPipeList = new List<long>();
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();

            await QueuedTask.Run(async () =>
            {
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.AssetID)
                {
                    string sFilter = "";
                    if (!string.IsNullOrEmpty(sCustomerPipeIDFld))
                    {
                        HashSet<string> pIDset = new HashSet<string>(pPipeIDList);
                        // Attribute mode replaces pCustomerList with the list from one query
                        // matching any of the IDs. The lambda writes the captured local, so the
                        // method returns this new list. Pipes are not looked up in this mode, so
                        // none get selected.
                        pCustomerList = await LayerWrapper.GetObjectIDList(pCustomerLayer, pIDset, sCustomerPipeIDFld);
                    }
                }
                else
                {
                    // In the other modes the pipes are loaded by their asset IDs to get their
                    // object IDs and shapes.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField, pPipeIDList);
                    if (pPipeCursor is not null)
                    {
                        List<Geometry> pGeoList = new List<Geometry>();
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipeFeature = (Feature)pPipeCursor.Current;
                            if (pPipeFeature == null)
                            {
                                continue;
                            }

                            long nPipeObjectID = pPipeFeature.GetObjectID();
                            AddToList(pPipeList, nPipeObjectID);

                            Geometry pGeo = pPipeFeature.GetShape();
                            // Pipes with no shape are left out of the union but are still selected
                            // by object ID.
                            if (pGeo is not null && !pGeo.IsEmpty) pGeoList.Add(pPipeFeature.GetShape());
                        }
                        if (pCustomerLayer is not null && pGeoList.Count > 0)
                        {
                            // The union lets one customer search cover every pipe, instead of one
                            // search per pipe as in the trace. The lateral layer, if set, still
                            // takes priority inside AddAffectedCustomerAsync.
                            Geometry pGeometry = GeometryEngine.Instance.Union(pGeoList.ToArray());
                            await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pGeometry, pRegInfo.IsolationCustomerSearchDistance, pLateralLayer, pRegInfo.EditValveLatDist, "");
                        }
                    }
                }

                if (pCustomerLayer is not null && pCustomerList != null && pCustomerList.Count > 0)
                {
                    ArcGIS.Core.Data.QueryFilter customerFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pCustomerList };
                    pCustomerLayer.Select(customerFilter);
                }

                if (pPipeList.Count > 0)
                {
                    ArcGIS.Core.Data.QueryFilter pipeFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pPipeList };
                    pAssetLayer.Select(pipeFilter);
                }
            });

            // The list may be empty when nothing matched.
            return pCustomerList;
        }

        /// <summary>
        /// Both overloads keep first-insertion order and skip duplicates. Contains scans the whole
        /// list, so each add costs time in proportion to the list's length.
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
        /// Returns sFile relative to the project folder through StringHandling.GetRelativePath. It
        /// returns sFile unchanged when no project service or location is available.
        /// </summary>
        public static string GetRelativePath(string sFile)
        {
            ProjectService pProjectService = ProjectService.GetInstance();
            if (pProjectService is null) return sFile;

            string sPrjLoc = pProjectService.GetProjectLocation();
            if (string.IsNullOrEmpty(sPrjLoc)) return sFile;

            return StringHandling.GetRelativePath(sFile, sPrjLoc);
        }

        /// <summary>
        /// Checks model, junction and fire flow data, exports the active map to an image, then
        /// shows a modal fire flow summary for junction sAssetID. Each failed check shows a warning
        /// and returns, except a missing project folder, which returns silently. Because it is
        /// async void, callers cannot await it.
        /// </summary>
        public static async void OpenFireflowOnepageReport(string sAssetID, List<CurvePoint> pHydrantCurve, Form pParent)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // A missing OnePageInfo is replaced by a default one stored on the shared settings
            // object, so later calls see it too.
            if (pRegInfo.OnePageInfo == null) pRegInfo.OnePageInfo = new OnePageInfo();

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo is null || pModelInfo.Junctions is null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return;
            }

            if (pModelInfo.FireflowOption is null)
            {
                ServiceModule.ShowMsg("Fire flow setting is empty.", MessageCategory.Warning);
                return;
            }

            // Takes the first junction whose asset ID matches exactly, using ordinal string
            // equality.
            Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pJunction is null)
            {
                ServiceModule.ShowMsg("Could not find junction " + sAssetID + ".", MessageCategory.Warning);
                return;
            }

            // A demand of zero or below counts as not set.
            if (pJunction.FireflowDemand <= 0f)
            {
                ServiceModule.ShowMsg("Fire flow demand is empty.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(pJunction.FireResPressure))
            {
                ServiceModule.ShowMsg("Residual pressure is empty.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(pJunction.FFZone))
            {
                ServiceModule.ShowMsg("Fire flow scenario information of the selected junction is empty.", MessageCategory.Warning);
                return;
            }

            string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();

            if (!System.IO.Directory.Exists(sPrjLoc)) return;

            FireflowZoneInfo pFFZoneInfo = AssetService.GetInstance().GetFireflowZoneInfo(pJunction.FFZone);
            if (pFFZoneInfo is null)
            {
                ServiceModule.ShowMsg("Could not read data from fire flow scenario " + pJunction.FFZone + ".", MessageCategory.Warning);
                return;
            }

            // A default FireflowOption is stored on the zone info when it is absent, so
            // MinPressure below has a value.
            if (pFFZoneInfo.FireflowOption == null) pFFZoneInfo.FireflowOption = new FireflowOption();

            // When AutoZoom is on, the junction's asset data is read through DocWinProperty before
            // the map export.
            if (pRegInfo.OnePageInfo.AutoZoom) await DocWinProperty.Instance.ReadAssetData((int)CyneTra.Core.Common.WaterAssetType.Junction, sAssetID, true, true);
            // Map.png lies in the project folder, so every report uses the same file name.
            string sImageFile = System.IO.Path.Combine(sPrjLoc, "Map.png");
            // The default size is 730 by 850. When a hydrant curve has points, the height drops to
            // 440 and the width stays 850.
            double rHeight = 730;
            double rWidth = 850;
            if (pHydrantCurve != null && pHydrantCurve.Count > 0)
            {
                rHeight = 440;
                rWidth = 850;
            }
            if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, false, rHeight, rWidth))
            {
                ServiceModule.ShowMsg("Could not create map image.", MessageCategory.Warning);
                return;
            }

            // Report fields are set before Init, which prepares the report for the fire flow type.
            // The dialog opens only if Init returns true.
            frmSummaryReport frm = new frmSummaryReport();
            frm.m_sAssetID = sAssetID;
            frm.m_pDataSource = pJunction;
            frm.m_rValue = pFFZoneInfo.FireflowOption.MinPressure;
            frm.m_pHydrantCurve = pHydrantCurve;

            if (frm.Init(SummaryReportType.Fireflow))
            {
                frm.ShowDialog(pParent);
            }
        }
    }
}
