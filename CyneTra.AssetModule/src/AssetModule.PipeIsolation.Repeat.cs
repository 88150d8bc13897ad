/*
 * Traces a water pipe network outward from one pipe until valves or closable pipes bound it. It
 * then selects the isolated pipes, the bounding valves and the affected customers on their map
 * layers. The file also offers a customer lookup for a list of pipe IDs, a project-relative path
 * helper and a launcher for a one-page fire flow report. The public IsolatePipeAsync reads its
 * settings from AssetRegInfo, resolves the layers and runs the recursive private overload on
 * QueuedTask. Every recursion level fills the same list objects, which the caller reads once the
 * trace ends. AddAffectedCustomerAsync runs for each pipe during the trace, and once on a unioned
 * geometry in SelectAffectedCustomersAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using CyneTra.Application;
using CyneTra.Application.Events;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using DevExpress.Export;
using DevExpress.XtraPrinting;
using ArcGIS.Desktop.Application;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using TelraTec.Model;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
	public partial class AssetModule : IModule
	{   
        /// <summary>
        ///  Isolate the pipe by given asset ID.
        /// </summary>
        /// <returns>List of asset ID of isolated pipes</returns>
        public static async Task<List<string>> IsolatePipeAsync(string sAssetId, IsolationInfo pIsolationInfo = null)
		{
            // A null or empty ID gives null rather than an empty list, and so does every early
            // exit below, so callers must check for null.
            if (string.IsNullOrEmpty(sAssetId)) return null;

            // The isolation method, layer names, distances and valve where clause all come from
            // this registry object, so nothing can run without it.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            FeatureLayer pAssetLayer = GetPipeLayer();
            if (pAssetLayer == null) return null;

            // The recursion needs the object ID field name to build an "<>" filter that keeps the
            // current pipe out of its own neighbour search.
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;

            // This may be empty; the recursion then collects no string IDs, so the returned list
            // stays empty even when pipes get selected.
            string sPipeIDField = pRegInfo.GetPipeAssetIDField();

            Feature pPipeFeature = await SelectAssetByID(AssetLayerID.Pipe, sAssetId, false, false);
            // A missing start pipe is reported to the user and yields null.
            if (pPipeFeature == null)
			{
                ServiceModule.ShowMsg("Could not locate pipe '" + sAssetId + "'.");
                return null;
			}

            FeatureLayer pValveLayer = null;
            HashSet<string> pClosablePipeSet = null;
            // There are two exclusive bound sources: Active mode searches a valve layer, and any
            // other mode uses a saved selection of closable pipe IDs. After this block at most one
            // of pValveLayer and pClosablePipeSet is non-null.
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.Active)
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
                        pClosablePipeSet = pSelInfo.GetAssetIDs(AssetLayerID.Pipe);
                        // An empty set is turned into null. With neither bound source, the trace
                        // stops after the start pipe.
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
            // This fixes the customer lookup mode: a lateral layer for Lateral, or a field name
            // verified on the customer layer for Attribute. If the mode is neither, or the layer
            // or field is not found, the lookup falls back to a distance search.
            if (pCustomerayer != null)
			{
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Lateral)
                {
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                    {
                        pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                    }
                }
                else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Attribute)
                {
                    // A FindFieldAsync result below zero means the field is absent, so
                    // sCustomerPipeIDFld stays empty and the distance search is used.
                    int nCustomerPipeIDFld = -1;                    
                    if (!string.IsNullOrEmpty(pRegInfo.IsolationPipeIDField)) nCustomerPipeIDFld = await LayerWrapper.FindFieldAsync(pCustomerayer, pRegInfo.IsolationPipeIDField);
                    if (nCustomerPipeIDFld >= 0)
                    {
                        sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;
                    }
                }
			}

            // The recursion fills these lists in place: object IDs of pipes, valves and customers
            // for selection, pipe asset IDs for the caller, and the closable pipes that bounded
            // the trace.
            List<long> pPipeList = new List<long>();
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();
            List<string> pPipeIDList = new List<string>();
            List<string> pClosedPipeList = new List<string>();
            // Layer searches and selections run on ArcGIS Pro's queued worker thread; the outer
            // await waits until both the trace and the selection are done.
            await QueuedTask.Run(async () =>
            {
                // Direction 0 makes the start pipe trace from both of its ends.
                bool bResult = await IsolatePipeAsync(pPipeFeature, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerayer, pPipeList, pValveList, pCustomerList, sPipeIDField,
                    pPipeIDList, pClosedPipeList, 0, pRegInfo.IsolationCustomerSearchDistance, pLateralLayer, pRegInfo.EditValveLatDist, 
                    pClosablePipeSet, sCustomerPipeIDFld, pRegInfo.IsolationValveWhereClause);
                
                // If the trace fails, for example by passing the pipe limit, nothing is selected,
                // but the partly filled lists are still copied and returned below.
                if (bResult)
				{
					if (pPipeList.Count > 0)
					{                                               
                        // A layer is selected only when it has IDs, so no selection is made from
                        // an empty ObjectIDs list.
                        QueryFilter pipeFilter = new QueryFilter { ObjectIDs = pPipeList };
                        pAssetLayer.Select(pipeFilter);                        
                    }
                    if (pValveLayer != null && pValveList.Count > 0)
                    {                        
                        QueryFilter valveFilter = new QueryFilter { ObjectIDs = pValveList };
                        pValveLayer.Select(valveFilter);
                    }
                    if (pCustomerayer != null && pCustomerList.Count > 0)
                    {                        
                        QueryFilter customerFilter = new QueryFilter { ObjectIDs = pCustomerList };
                        pCustomerayer.Select(customerFilter);
                    }
                }
            });

            // These values are copied whatever bResult was; valve object IDs become strings, and
            // only the count of customers is stored, not their IDs.
            if (pIsolationInfo != null)
            {
                if (pValveList == null) pIsolationInfo.ClosedValves = null;
                else pIsolationInfo.ClosedValves = pValveList.Select(l => l.ToString()).ToList();
                pIsolationInfo.IsolatedCustomers = pCustomerList.Count;
                pIsolationInfo.ClosedPipes = pClosedPipeList;
            }
            // Holds the asset IDs of every visited pipe in visiting order, including the pipes
            // that held a valve or were closable.
            return pPipeIDList;
        }

        /// <summary>
        ///  Recursively isolate the pipe by identifying valves or closable pipes
        /// </summary>
        private static async Task<bool> IsolatePipeAsync(Feature pPipeFeature, string sPipeObjectIDField, FeatureLayer pAssetLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer, List<long> pPipeList, List<long> pValveList, List<long> pCustomerList, string sPipeIDField,
            List<string> pPipeIDList, List<string> pClosedPipeList, 
            int nTraceDirection = 0, double rDistance = 500, FeatureLayer pLateralLayer = null, double rValveLatDistance = 0.1, 
            HashSet<string> pClosablePipeSet = null, string sCustomerPipeIDFld = "", string sValveWhereClause = "")
		{
            // A null feature counts as failure and aborts the whole trace, because each false
            // return is passed up the call chain.
            if (pPipeFeature == null) return false;

            long nPipeObjectID = pPipeFeature.GetObjectID();
            // An already visited pipe returns true, so loops in the network end without error and
            // nothing is added twice.
            if (pPipeList.Contains(nPipeObjectID)) return true;

            AddToList(pPipeList, nPipeObjectID);
            // The trace is capped at 40 distinct pipes. Reaching a 41st pipe means valves or
            // closable pipes did not close off the area in time, so the user is told and false
            // stops all further tracing.
            if (pPipeList.Count > 40)
            {
                ServiceModule.ShowMsg("No sufficient valves to isolate the pipe.");
                return false;
            }

            string sPipeID = "";
            if (!string.IsNullOrEmpty(sPipeIDField))
            {
                // The field is checked on the feature itself, because FindField returns a negative
                // index when the field is absent; sPipeID then stays empty.
                if (pPipeFeature.FindField(sPipeIDField) >= 0)
                {
                    sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
                    AddToList(pPipeIDList, sPipeID);
                }
            }

            // Customers are gathered for every visited pipe, bounding pipes included, before the
            // boundary check.
            if (pCustomerLayer != null)
            {
                string sFilter = "";
                if (!string.IsNullOrEmpty(sCustomerPipeIDFld))
                {
                    // For field F and pipe ID A'1, the filter is F='A''1'; doubling the quote
                    // keeps the ID inside one SQL string literal.
                    sFilter = sCustomerPipeIDFld + "='" + (sPipeID ?? "").Replace("'", "''") + "'";
                }

                await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance, pLateralLayer, rValveLatDistance, sFilter);
            }

            // With no valve layer and no closable pipes there is nothing to stop at, so the trace
            // succeeds at this pipe and only the start pipe is ever visited.
            if (pValveLayer == null && (pClosablePipeSet == null || pClosablePipeSet.Count < 1))
            {
                return true;
            }

            // A shape that is not a polyline, or has no vertices, fails the trace, because its end
            // points are needed to find neighbours.
            Polyline pPolyline = pPipeFeature.GetShape() as Polyline;
            if (pPolyline == null) return false;

            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            // In closable mode, a pipe whose asset ID is in the set is itself the boundary and is
            // recorded in pClosedPipeList.
            if (pClosablePipeSet != null)
            {
                if (pClosablePipeSet.Contains(sPipeID))
                {                    
                    pClosedPipeList.Add(sPipeID);
                    bValveFound = true;
                }
            }
            else
			{
                // In valve mode, the first valve within rValveLatDistance of the pipe that matches
                // the where clause bounds it. Only one valve per pipe is recorded, even when the
                // buffer meets several.
                Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveWhereClause);
                if (pValveCursor != null)
                {
                    if (pValveCursor.MoveNext())
                    {
                        Row pValve = pValveCursor.Current;

                        AddToList(pValveList, pValve.GetObjectID());
                        bValveFound = true;
                    }
                }
            }
			
            // Direction -1 or 0 continues from the first vertex, and 1 or 0 from the last vertex.
            // A bounded pipe continues in neither direction.
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    // Pipes that touch within 0.1 map units of the end point count as connected,
                    // and the "<>" filter leaves out this pipe.
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);

                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    Feature pPipe = null;
                    Polyline pLine = null;
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            pPipe = pPipeCursor.Current as Feature;
                            pLine = pPipe.GetShape() as Polyline;
                            // The neighbour's orientation picks the next direction. If its first
                            // vertex lies on the shared point, its far end is its last vertex, so
                            // it recurses with 1; otherwise it recurses with -1. For example, a
                            // neighbour from (0,0) to (10,0) meeting at (0,0) gives distance 0 <
                            // 0.1, so direction 1.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                if (!await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, 
                                    pPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause)) return false;
                            }
                            else
                            {
                                if (!await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, 
                                    pPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause)) return false;
                            }
                        }
                    }
                }
            }

            // Runs the same neighbour search at the last vertex, with the same rule for choosing
            // each neighbour's direction.
            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                if (!bValveFound)
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);

                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    Feature pPipe = null;
                    Polyline pLine = null;
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            pPipe = pPipeCursor.Current as Feature;
                            pLine = pPipe.GetShape() as Polyline;
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                if (!await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, 
                                    pPipeIDList, pClosedPipeList, 1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause)) return false;
                            }
                            else
                            {
                                if (!await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, sPipeIDField, 
                                    pPipeIDList, pClosedPipeList, -1, rDistance, pLateralLayer, rValveLatDistance, pClosablePipeSet, sCustomerPipeIDFld, sValveWhereClause)) return false;
                            }
                        }
                    }
                }
            }

            // True means this pipe and every branch reached from it ended at a boundary, a visited
            // pipe or a dead end, all within the cap.
            return true;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it and must not expect pCustomerList
        /// to be filled when the call returns.
        /// </summary>
        public static async void AddAffectedCustomer(FeatureLayer pCustomerLayer, List<long> pCustomerList, Geometry pGeo, double rDistance, FeatureLayer pLateralLayer, double rValveLatDistance = 0.1, string sCustomerPipeIDFilter = "")
        {
            await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pGeo, rDistance, pLateralLayer, rValveLatDistance, sCustomerPipeIDFilter);
        }

        private static async Task AddAffectedCustomerAsync(FeatureLayer pCustomerLayer, List<long> pCustomerList, Geometry pGeo, double rDistance, FeatureLayer pLateralLayer, double rValveLatDistance = 0.1, string sCustomerPipeIDFilter = "")
		{
            // Checks three strategies in order: a lateral layer if one is given, then an attribute
            // filter if one is given, otherwise a plain distance search. Results are only appended
            // to pCustomerList, which is never cleared.
            if (pLateralLayer != null)
            {
                // rValveLatDistance serves as the touch tolerance: it buffers the pipe to find
                // attached laterals, and then buffers each lateral to find its customers.
                Geometry pBuffer = GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);
                RowCursor pCursor = await LayerWrapper.Search(pLateralLayer, pBuffer, SpatialRelationship.Intersects, "");
                if (pCursor != null)
                {
                    while (pCursor.MoveNext())
                    {
                        Feature pFeature = pCursor.Current as Feature;
                        long nObjectID = pFeature.GetObjectID();

                        Geometry pLateralBuffer = GeometryEngine.Instance.Buffer(pFeature.GetShape(), rValveLatDistance);

                        RowCursor pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                        if (pCustomerCursor == null)
                        {
                            continue;
                        }

                        bool bFoundCustomer = false;
                        while (pCustomerCursor.MoveNext())
                        {
                            Row pCustomFeature = pCustomerCursor.Current;
                            AddToList(pCustomerList, pCustomFeature.GetObjectID());
                            bFoundCustomer = true;
                        }
                        
                        // A lateral with no customer is followed one step further: the other
                        // laterals touching it are buffered and searched for customers, and no
                        // longer chains are followed.
                        if (!bFoundCustomer)
                        {
                            RowCursor pLateralCursor = await LayerWrapper.Search(pLateralLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                            if (pLateralCursor == null)
                            {
                                continue;
                            }
                            
                            while (pLateralCursor.MoveNext())
                            {
                                Feature pLateralFeature = pLateralCursor.Current as Feature;
                                // Skips the lateral that started this search, since its own buffer
                                // intersects it.
                                if (nObjectID == pLateralFeature.GetObjectID()) continue;

                                pLateralBuffer = GeometryEngine.Instance.Buffer(pLateralFeature.GetShape(), rValveLatDistance);

                                pCustomerCursor = await LayerWrapper.Search(pCustomerLayer, pLateralBuffer, SpatialRelationship.Intersects, "");
                                if (pCustomerCursor == null)
                                {
                                    continue;
                                }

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
            else if (!string.IsNullOrEmpty(sCustomerPipeIDFilter))
            {
                // In attribute mode, every customer row that matches the pipe ID filter is added,
                // wherever it lies.
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, sCustomerPipeIDFilter, "");
                if (pCursor == null)
                {
                    return;
                }

                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    AddToList(pCustomerList, pFeature.GetObjectID());                    
                }
            }
            else
            {
                // In distance mode, customers within rDistance of the geometry are added; both
                // callers pass the IsolationCustomerSearchDistance setting here.
                RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, rDistance, "");
                if (pCursor == null)
                {
                    return;
                }

                while (pCursor.MoveNext())
                {
                    Row pFeature = pCursor.Current;
                    AddToList(pCustomerList, pFeature.GetObjectID());
                }
            }
        }

        /// <summary>
        ///  Select affected customers of pipes in the list
        /// </summary>
        public static async Task<List<long>> SelectAffectedCustomersAsync(List<string> pPipeIDList)
		{
            // Null or empty input returns null, and so does a missing registry, pipe layer, object
            // ID field or pipe ID field.
            if (pPipeIDList == null || pPipeIDList.Count < 1) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            FeatureLayer pAssetLayer = GetPipeLayer();
            if (pAssetLayer == null) return null;            

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;

            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) return null;

            FeatureLayer pCustomerLayer = null;            
            if (!string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                pCustomerLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            FeatureLayer pLateralLayer = null;
            string sCustomerPipeIDFld = "";            
            // Attribute mode takes the field name as configured without checking the layer; if the
            // name is empty, no customers are found and no pipes are selected.
            if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Lateral)
            {
                if (!string.IsNullOrEmpty(pRegInfo.IsolationLateralLayer))
                {
                    pLateralLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationLateralLayer);
                }
            }
            else if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Attribute)
            {
                sCustomerPipeIDFld = pRegInfo.IsolationPipeIDField;                
            }

            List<long> pPipeList = new List<long>();
            List<long> pCustomerList = new List<long>();
            await QueuedTask.Run(async () =>
            {
                if (pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.Attribute)
                {
                    if (!string.IsNullOrEmpty(sCustomerPipeIDFld))
                    {
                        // Repeated pipe IDs are dropped before the lookup, and the list that comes
                        // back replaces pCustomerList and becomes the return value.
                        HashSet<string> pIDset = new HashSet<string>(pPipeIDList);
                        pCustomerList = await LayerWrapper.GetObjectIDList(pCustomerLayer, pIDset, sCustomerPipeIDFld);
                    }
                }
                else
                {
                    // Lateral and distance modes need pipe geometry, so the pipes are first
                    // fetched by asset ID.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField, pPipeIDList);
                    if (pPipeCursor != null)
                    {
                        Feature pPipeFeature = null;
                        List<Geometry> pGeoList = new List<Geometry>();
                        while (pPipeCursor.MoveNext())
                        {
                            pPipeFeature = pPipeCursor.Current as Feature;

                            if (pPipeFeature == null) continue;

                            long nPipeObjectID = pPipeFeature.GetObjectID();
                            AddToList(pPipeList, nPipeObjectID);

                            Geometry pGeo = pPipeFeature.GetShape();
                            // Null or empty shapes are left out of the union.
                            if (pGeo != null && !pGeo.IsEmpty) pGeoList.Add(pPipeFeature.GetShape());
                        }

                        if (pCustomerLayer != null && pGeoList.Count > 0)
                        {
                            // Unioning the pipes lets one customer search cover them all. No
                            // attribute filter is passed, so without a lateral layer the distance
                            // search is used.
                            Geometry pGeometry = GeometryEngine.Instance.Union(pGeoList.ToArray());
                            await AddAffectedCustomerAsync(pCustomerLayer, pCustomerList, pGeometry, pRegInfo.IsolationCustomerSearchDistance, pLateralLayer, pRegInfo.EditValveLatDist);
                        }
                    }
                }

                if (pCustomerLayer != null && pCustomerList != null && pCustomerList.Count > 0)
                {
                    QueryFilter customerFilter = new QueryFilter { ObjectIDs = pCustomerList };
                    pCustomerLayer.Select(customerFilter);
                }

                // Pipes are selected only in lateral and distance modes, since only those modes
                // load pipe features.
                if (pPipeList.Count > 0)
                {
                    QueryFilter pipeFilter = new QueryFilter { ObjectIDs = pPipeList };
                    pAssetLayer.Select(pipeFilter);
                }
            });

            // Returns customer object IDs, not asset IDs.
            return pCustomerList;
        }

        private static void AddToList(List<long> pList, long nID)
        {
            // Contains is a linear scan, so adding n IDs takes O(n²) comparisons; the list keeps
            // first-seen order and drops repeats.
            if (!pList.Contains(nID)) pList.Add(nID);
        }

        private static void AddToList(List<string> pList, string sID)
        {
            if (!pList.Contains(sID)) pList.Add(sID);
        }

        /// <summary>
        ///  Get relative path
        /// </summary>
        public static string GetRelativePath(string sFile)
        {
            // Without a project service or a project location, the path comes back unchanged and
            // so may stay absolute.
            if (CyneTra.Application.ProjectService.GetInstance() == null) return sFile;

            string sFolder = CyneTra.Application.ProjectService.GetInstance().GetProjectLocation();
            if (string.IsNullOrEmpty(sFolder)) return sFile;

            return StringHandling.GetRelativePath(sFile, sFolder);                                 
        }

        /// <summary>
        ///  Create fire flow summary report for the given junction
        /// </summary>
        public static async void OpenFireflowOnepageReport(string sAssetID, Form pParent)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Default one-page settings are created on first use so that AutoZoom can be read
            // below.
            if (pRegInfo.OnePageInfo == null) pRegInfo.OnePageInfo = new OnePageInfo();

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // Each check below shows a message and stops. The report needs model junctions, a fire
            // flow option, a positive demand, a residual pressure and a fire flow scenario name.
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.");
                return;
            }

            if (pModelInfo.FireflowOption == null)
            {
                ServiceModule.ShowMsg("Fire flow setting is empty.");
                return;
            }

            // Takes the first junction whose AssetId equals the given ID exactly, with
            // case-sensitive ordinal comparison.
            Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pJunction == null)
            {
                ServiceModule.ShowMsg("Could not find junction " + sAssetID + ".");
                return;
            }

            // Zero and negative demand both count as empty.
            if (pJunction.FireflowDemand <= 0.0f)
            {
                ServiceModule.ShowMsg("Fire flow demand is empty.");
                return;
            }

            if (string.IsNullOrEmpty(pJunction.FireResPressure))
            {
                ServiceModule.ShowMsg("Residual pressure is empty.");
                return;
            }

            if (string.IsNullOrEmpty(pJunction.FFZone))
            {
                ServiceModule.ShowMsg("Fire flow scenario information of the selected junction is empty.");
                return;
            }

            string sPrjLoc = CyneTra.Application.ProjectService.GetInstance().GetProjectLocation();
            // A missing project folder ends the method silently, without a message; the map image
            // is written into that folder.
            if (!Directory.Exists(sPrjLoc)) return;

            FireflowZoneInfo pFFZoneInfo = AssetService.GetInstance().GetFireflowZoneInfo(pJunction.FFZone);
            if (pFFZoneInfo == null)
            {
                ServiceModule.ShowMsg("Could not read data from fire flow scenario " + pJunction.FFZone + ".");
                return;
            }

            // A default option lets MinPressure be read for the form below.
            if (pFFZoneInfo.FireflowOption == null) pFFZoneInfo.FireflowOption = new FireflowOption();

            // When AutoZoom is set, the asset data is read before the map export.
            if (pRegInfo.OnePageInfo.AutoZoom) await DocWinProperty.Instance.ReadAssetData(0, sAssetID, true, true);

            // Writes Map.png into the project folder with the arguments false, 730 and 850; a
            // failed export stops before any form opens.
            string sImageFile = Path.Combine(sPrjLoc, "Map.png");            
            if (!(await MappingTool.ExportActiveMapToPNGAsync(sImageFile, false, 730, 850)))
            {
                ServiceModule.ShowMsg("Could not create map image.");
                return;
            }

            // The form gets the asset ID, the junction as its data source and the scenario's
            // minimum pressure. It opens modally over pParent only if Init succeeds for the fire
            // flow report type.
            frmSummaryReport frm = new frmSummaryReport();            
            frm.m_sAssetID = sAssetID;
            frm.m_pDataSource = pJunction;
            frm.m_rValue = pFFZoneInfo.FireflowOption.MinPressure;
            if (frm.Init(SummaryReportType.Fireflow))
            {
                frm.ShowDialog(pParent);
            }
        }
    }
}
