/*
 * Fills a COFItemInfo's Classes list with breakpoints or exact values and a score for each class,
 * choosing the scheme from its COFType and FieldName, and supplies the private helpers that
 * scoring code uses to match assets against those classes. CreateClassification does one of three
 * things: it writes a fixed breakpoint table in place, reads class names from saved selection
 * files or stored queries, or hands off to the layer, table and list classification routines. It
 * returns whether classes were produced. The spatial helpers run ArcGIS cursors inside
 * QueuedTask.Run and merge per-asset hit counts, nearest distances and source values into a
 * dictionary keyed by asset ID. The remaining helpers read simulation output by time step or
 * summary index, falling back to 0 or "Open" when the data is absent.
 */
using ArcGIS.Desktop.Framework.Contracts;
using Prism.Modularity;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Events;
using DevExpress.XtraBars;

using System;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using System.ComponentModel;
using ArcGIS.Desktop.Core;
using System.Collections.Generic;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using CyneTra.Core.Info;
using System.Linq;
using DevExpress.XtraCharts;
using CyneTra.Core.Utl;
using NetTopologySuite.Geometries;
using ArcGIS.Desktop.Mapping.Contracts;
using CyneTra.Core.Survey;
using RBush;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region ZOF & COF Items Creation

        /// <summary>
        /// Rewrites pClassifyInfo.Classes in place and sets UniqueValue: false means Breaker holds
        /// an upper bound for each class, and true means Class holds an exact value to match.
        /// Returns false on a null item, when a derived or forecast source has no records, or when
        /// an ActiveAssetDerivedAttribute item belongs to an asset type other than Conduit or
        /// Manhole. The delegated cases return whatever their routine returns. nClass should be
        /// positive, since several loops divide integers by it.
        /// </summary>
        public static async Task<bool> CreateClassification(bool bIsWater, COFItemInfo pClassifyInfo, int nClass = 5)
        {
            if (pClassifyInfo == null) return false;

            // Read once up front; only the Query and ActiveAssetDerivedAttribute branches use it.
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            switch (pClassifyInfo.COFType)
            {
                case COFType.SameLayerAttribute:
                    // Age gets a fixed table instead of one built from layer values. With nClass 5
                    // the breakers are 20, 40, 60, 80 and then 200 for the last class, which
                    // replaces 100 so the top class takes every larger age; scores rise 2, 4, 6,
                    // 8, 10.
                    if (pClassifyInfo.FieldName == "Age")
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            double rBreaker = i * 20;
                            if (i == nClass) rBreaker = 200;
                            // Integer division: with nClass 3 the scores are 3, 6, 10.
                            int nScore = (i * 10) / nClass;
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                        }
                        return true;
                    }

                    // Any other attribute of the active asset layer gets its breaks from the
                    // layer's own data.
                    return await CreateActiveAssetLayerClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);

                case COFType.ProximityToLayer:
                    // With no field named, the classes are distance bands from the asset up to
                    // MaxDistance.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            // Scores fall as distance grows, so nearer assets score higher: with
                            // MaxDistance 100 and nClass 5 the bands end at 20, 40, 60, 80, 100
                            // and score 10, 8, 6, 4, 2.
                            double rBreaker = i * pClassifyInfo.MaxDistance / nClass;
                            int nScore = ((nClass - i + 1) * 10) / nClass;
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                        }
                    }
                    else
                    {
                        // With a field named, classes come from that attribute on the external
                        // layer named in LayerName instead of from distance bands.
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;

                case COFType.CrossingLayer:
                    // Without a field, crossing is a yes/no match on the exact strings "1" and
                    // "0", scoring 10 and 0.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        pClassifyInfo.UniqueValue = true;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "0", Label = "Not Crossing", Score = 0 });
                        pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "1", Label = "Crossing", Score = 10 });
                    }
                    else
                    {
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;

                case COFType.SimulationResult:
                    // Each field family gets a linear table whose range differs per family, with
                    // the score i * 10 / nClass computed in integers. Field names not listed here
                    // leave Classes as they were yet still return true.
                    switch(pClassifyInfo.FieldName)
                    {
                        case "Flow":
                        case "MaxFlow":
                        case "MinFlow":
                        case "MaxFlooding":
                            // Water networks use a 0 to 1000 scale closed by a 5000 cap; other
                            // networks use a 0 to 10 scale.
                            if(bIsWater)
                            {
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                // This loop runs nClass + 1 times starting at a breaker of 0. With
                                // nClass 5: breakers 0, 200, 400, 600, 800, then 5000 in place of
                                // 1000; scores 0, 2, 4, 6, 8, 10.
                                for (int i = 0; i <= nClass; i++)
                                {
                                    // i * 1000 / nClass is computed in int and only then stored as
                                    // double, so fractions are dropped: nClass 3 gives 0, 333,
                                    // 666, then the cap.
                                    double rBreaker = i * 1000 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10) nScore = 10;
                                    if(i == nClass) rBreaker = 5000;
                                    pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                                }
                            }
                            else
                            {
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                // This loop runs nClass times from 0, so the top class starts
                                // below the range end: nClass 5 gives breakers 0, 2, 4, 6, 8 and
                                // scores 0, 2, 4, 6, 8.
                                for (int i = 0; i <= (nClass - 1); i++)
                                {
                                    double rBreaker = i * 10 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10) nScore = 10;
                                    if (i == nClass) rBreaker = 500;
                                    pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                                }
                            }

                            break;

                        // Same table as the water flow case, nClass + 1 classes ending in a 5000
                        // cap, whatever bIsWater is.
                        case "MaxCapacity":
                        case "RemainCapacity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass; i++)
                            {
                                double rBreaker = i * 1000 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Velocity":
                        case "MaxVelocity":
                        case "MinVelocity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            // Velocity uses nClass classes on a 0 to 10 scale; nClass 4 gives
                            // breakers and scores 0, 2, 5, 7 after integer division.
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                double rBreaker = i * 10 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Headloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Headloss spans 0 to 20: nClass 5 gives breakers 0, 4, 8, 12, 16.
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Pressure":
                        case "MaxPressure":
                        case "MinPressure":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Pressure spans 0 to 200: nClass 5 gives breakers 0, 40, 80, 120,
                                // 160.
                                double rBreaker = i * 200 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "UnitHeadloss":
                        case "MaxUnitHeadloss":
                        case "MinUnitHeadloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // A 0 to 5 range divided in integers: nClass 5 gives 0, 1, 2, 3,
                                // 4, while nClass 10 gives 0, 0, 1, 1, 2 and so on.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Quality":
                        case "MaxQuality":
                        case "MinQuality":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Same 0 to 5 scale as unit headloss.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Depth":
                        case "MaxDepth":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Same 0 to 5 scale as unit headloss and quality.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Capacity":
                        case "MaxDD":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // The cast to double keeps fractions, so this table covers 0 to 1:
                                // nClass 5 gives 0, 0.2, 0.4, 0.6, 0.8.
                                double rBreaker = (double)i / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "Volume":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Volume spans 0 to 500: nClass 5 gives breakers 0, 100, 200, 300,
                                // 400.
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "LowPressureNode":
                        case "HighVelocityPipe":
                        case "HighHeadlossPipe":
                        case "ImpactedJunctions":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Counts of affected nodes, pipes or junctions use the 0 to 20
                                // scale of Headloss.
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        case "ImpactedDmd":
                        case "ImpactedPopulation":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= (nClass - 1); i++)
                            {
                                // Impacted demand and population use the 0 to 500 scale of Volume.
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker, Score = nScore });
                            }

                            break;

                        // Matched as exact strings; a closed link scores 10 and an open one 0, the
                        // same two words GetOutputLinkStatus returns.
                        case "Staus":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "Open", Label = "Open", Score = 0});
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "Closed", Label = "Closed", Score = 10 });

                            break;
                        // Matched against the text "True" or "False", with a disrupted service
                        // scoring 10.
                        case "ServiceDisrupted":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "False", Label = "Service Not Disrupted", Score = 0 });
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "True", Label = "Service Disrupted", Score = 10 });

                            break;
                        default:

                            break;
                    }
                    
                    return true;

                // Each saved selection file becomes one exact-value class named after the file
                // without its extension.
                case COFType.Other:
                    pClassifyInfo.UniqueValue = true;

                    pClassifyInfo.Classes = new List<ClassInfo>();

                    // A null result leaves an empty class list but still returns true.
                    string[] filePaths = AssetService.GetInstance().GetSelectionFiles();

                    if (filePaths != null)
                    {
                        foreach (string item in filePaths)
                        {
                            string sName = Path.GetFileNameWithoutExtension(item);
                            if (string.IsNullOrEmpty(sName)) continue;

                            // Scores follow file order: the first file scores 1, the tenth 10, and
                            // every file after the tenth also 10. Files with an empty name were
                            // skipped above and do not use up a score.
                            if (pClassifyInfo.Classes.Count < 10) pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                            else pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                        }
                    }

                    return true;

                case COFType.Query:
                    pClassifyInfo.UniqueValue = true;

                    pClassifyInfo.Classes = new List<ClassInfo>();

                    // Stored queries for the active asset type become classes named after each
                    // query, scored by position the same way as selection files.
                    List<QueryInfo> pQueryInfos = AssetService.GetInstance().GetQueryInfos(nAssetType);

                    if (pQueryInfos != null)
                    {
                        foreach (QueryInfo queryInfo in pQueryInfos)
                        {
                            string sName = queryInfo.Name;
                            if (string.IsNullOrEmpty(sName)) continue;

                            if (pClassifyInfo.Classes.Count < 10) pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                            else pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                        }
                    }

                    return true;

                case COFType.ExternalLayerAttribute:
                    // The item's LayerName names the source layer whose FieldName values set the
                    // classes.
                    return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);

                case COFType.ExternalTableAttribute:
                    // Here LayerName names a table rather than a feature layer; its FieldName
                    // values set the classes.
                    return await CreateExternalTableClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);

                case COFType.ActiveAssetDerivedAttribute:

                    // Derived attributes come from inspection records; the record type depends on
                    // the active asset type, and a missing or empty list gives false.
                    if(nAssetType == AssetType.Conduit)
                    {
                        List<Inspection> pIspList = AssetService.GetInstance().GetPipeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1) return false;
                        
                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    else if(nAssetType == AssetType.Manhole)
                    {
                        List<ManholeInspection> pIspList = AssetService.GetInstance().GetManholeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1) return false;

                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }

                    // Any other asset type falls through to the final return false.
                    break;

                case COFType.FaultForecast:
                    // Fault forecast values come from the fault view pipe list and are classified
                    // by the same list routine as inspection records.
                    List<FaultViewPipe> pFVPipeList = AssetService.GetInstance().GetFaultViewPipes();
                    if (pFVPipeList == null || pFVPipeList.Count < 1) return false;

                    return pFVPipeList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
            }

            return false;
        }

        #endregion

        #region Private Utilities

        /// <summary>
        /// Returns the smallest distance from pAssetGeo to any feature of pSpatialLayer found
        /// within rDistance, or -1 when the search finds nothing. The running minimum starts at
        /// rDistance, so a hit that measures at or beyond the radius leaves rDistance as the
        /// result. With a radius of 50, one hit at 50 returns 50 and one at 12 returns 12.
        /// </summary>
        private static async Task<double> GetClosestDistanceAsync(ArcGIS.Core.Geometry.Geometry pAssetGeo, FeatureLayer pSpatialLayer, double rDistance)
        {
            double rDist = rDistance;
            bool bFound = false;

            // The search runs first, and the cursor is then drained and disposed inside
            // QueuedTask.Run, the thread ArcGIS Pro requires for row and geometry calls.
            RowCursor pCursor = await LayerWrapper.Search(pSpatialLayer, pAssetGeo, rDistance);
            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pCursor;
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;

                    ArcGIS.Core.Geometry.Geometry pTargetGeo = ((Feature)pRow).GetShape();
                    double rTmpDist = GeometryEngine.Instance.Distance(pAssetGeo, pTargetGeo);
                    if (rTmpDist < rDist)
                    {
                        rDist = rTmpDist;
                    }

                    // Set for every row, so a single hit is enough to avoid the -1 result.
                    bFound = true;
                }

            });

            if (bFound) return rDist;

            return -1;
        }

        /// <summary>
        /// For each asset within rDistance of pGeometry, records how many source geometries reached
        /// it and the nearest one's distance and pFieldValue. Results merge into
        /// pProximityDictionary across repeated calls with different source geometries. Returns
        /// false when no cursor could be opened; a cancelled run still returns true with e.Cancel
        /// set.
        /// </summary>
        private static async Task<bool> GetWithinDistanceAssetAsync(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, SpatialFeature> pProximityDictionary,
                                        ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, double rDistance, object pFieldValue = null)
        {
            RowCursor pCursor = null;

            Selection pSelection = null;
            long nSelectionCount = 0;

            int nValueFldIndex = -1;

            // When the asset layer has a selection only selected assets are searched; otherwise
            // the whole layer is.
            await QueuedTask.Run(() =>
            {
                pSelection = pAssetLayer.GetSelection();

                nSelectionCount = pSelection.GetCount();
            });

            if (pSelection != null && nSelectionCount > 0)
            {
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, rDistance);
            }
            else {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, rDistance);
            }

            if (pCursor == null) return false;

            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pCursor;
                while (pCursor.MoveNext())
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    Feature pFeature = (Feature)pCursor.Current;

                    string sAssetID = "";
                    // The asset ID field is read as a string; rows with an empty ID are skipped.
                    sAssetID = (string)pFeature[nAssetIDFldIndex];

                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    ArcGIS.Core.Geometry.Geometry pTargetGeo = pFeature.GetShape();
                    // A failure in projection, distance or the dictionary update drops just this
                    // feature, and the loop carries on.
                    try
                    {
                        double rTmpDist = rDistance;
                        // Spatial references are compared by name; when they differ the target is
                        // projected into the source geometry's reference so both shapes are
                        // measured in one system.
                        if (pGeometry.SpatialReference.Name == pTargetGeo.SpatialReference.Name) rTmpDist = GeometryEngine.Instance.Distance(pGeometry, pTargetGeo);
                        else
                        {
                            pTargetGeo = GeometryEngine.Instance.Project(pTargetGeo, pGeometry.SpatialReference);
                            rTmpDist = GeometryEngine.Instance.Distance(pGeometry, pTargetGeo);
                        }

                        // Count rises on every hit, but Distance and FeatureValue change only when
                        // the new source is strictly nearer. Hits at 30 then 10 leave Count 2,
                        // Distance 10 and the second call's value; a tie keeps the first.
                        if (pProximityDictionary.ContainsKey(sAssetID))
                        {
                            pProximityDictionary[sAssetID].Count++;

                            if (pProximityDictionary[sAssetID].Distance > rTmpDist)
                            {
                                pProximityDictionary[sAssetID].Distance = rTmpDist;
                                pProximityDictionary[sAssetID].FeatureValue = pFieldValue;
                            }
                        }
                        else
                        {
                            pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = rTmpDist, FeatureValue = pFieldValue });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });

            return true;

        }

        /// <summary>
        /// Works like GetWithinDistanceAssetAsync, but for assets that intersect pGeometry, with an
        /// empty where clause. Every hit is stored at Distance 0, and no cancellation check is
        /// made.
        /// </summary>
        private static async Task<bool> GetCrossingAssetAsync(Dictionary<string, SpatialFeature> pProximityDictionary,
                                        ArcGIS.Core.Geometry.Geometry pGeometry, FeatureLayer pAssetLayer, int nAssetIDFldIndex, object pFieldValue = null)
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
                pCursor = await LayerWrapper.Search(pSelection, pGeometry, "", SpatialRelationship.Intersects);
            }
            else {
                pCursor = await LayerWrapper.Search(pAssetLayer, pGeometry, "", SpatialRelationship.Intersects);
            }

            if (pCursor == null) return false;

            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pCursor;
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;

                    string sAssetID = "";
                    sAssetID = (string)pFeature[nAssetIDFldIndex];

                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    // Repeat hits only raise Count; FeatureValue keeps the value from the first
                    // source that crossed the asset.
                    if (pProximityDictionary.ContainsKey(sAssetID))
                    {
                        pProximityDictionary[sAssetID].Count++;
                    }
                    else
                    {
                        pProximityDictionary.Add(sAssetID, new SpatialFeature { Count = 1, Distance = 0, FeatureValue = pFieldValue });
                    }
                }
            });

            return true;

        }

        /// <summary>
        /// Builds default classes (nClass 5) for any item whose Classes is null or empty, one item
        /// at a time in list order, and leaves items that already have classes alone. Being async
        /// void, it cannot be awaited, so code running right after the call may see items not yet
        /// classified.
        /// </summary>
        private static async void EnforceClassificationAsync(bool bIsWater, List<COFItemInfo> pLOFCOFItems)
        {
            foreach (COFItemInfo itemInfo in pLOFCOFItems)
            {
                if (itemInfo.Classes == null || itemInfo.Classes.Count == 0)
                {
                    await CreateClassification(bIsWater, itemInfo);
                }
            }
        }

        /// <summary>
        /// Walks the COF item's classes in order and returns the name of the first saved selection,
        /// matched by class value, that contains the asset. Returns an empty string if none does or
        /// pCOFInfo is null. Earlier classes win, which matters because their scores rise with
        /// position.
        /// </summary>
        private static string GetSelectionNameByAssetID(int nAssetType, string sAssetID, List<SelectionInfo> pSelectionInfos, COFItemInfo pCOFInfo)
        {
            string sSelectName = "";
            if (pCOFInfo != null)
            {
                foreach (ClassInfo classInfo in pCOFInfo.Classes)
                {
                    SelectionInfo pSelectionInfo = pSelectionInfos.FirstOrDefault(p => p.Name == classInfo.Class);
                    if (pSelectionInfo == null) continue;

                    if (pSelectionInfo.ContainsAsset(nAssetType, sAssetID))
                    {
                        return pSelectionInfo.Name;
                    }

                }

            }

            return sSelectName;
        }

        /// <summary>
        /// Same lookup as GetSelectionNameByAssetID, but over stored queries and without an asset
        /// type.
        /// </summary>
        private static string GetQueryNameByAssetID(string sAssetID, List<QueryInfo> pQueryInfos, COFItemInfo pCOFInfo)
        {
            string sQueryName = "";
            if (pCOFInfo != null)
            {
                foreach (ClassInfo classInfo in pCOFInfo.Classes)
                {
                    QueryInfo pQueryInfo = pQueryInfos.FirstOrDefault(p => p.Name == classInfo.Class);
                    if (pQueryInfo == null) continue;

                    if(pQueryInfo.ContainsAsset(sAssetID))
                    {
                        return pQueryInfo.Name;
                    }

                }

            }

            return sQueryName;
        }

        /// <summary>
        /// Collects the distinct non-empty class values of every Query item, that is, the query
        /// names any item scores on. Returns null when the item list is null or empty, and an empty
        /// set when no item is of type Query.
        /// </summary>
        private static HashSet<string> GetLOFCOFQueryList(List<COFItemInfo> pLOFCOFItems)
        {
            if (pLOFCOFItems == null || pLOFCOFItems.Count < 1) return null;

            HashSet<string> pHashQualifyList = new HashSet<string>();

            foreach (COFItemInfo itemInfo in pLOFCOFItems)
            {
                if (itemInfo.COFType != COFType.Query) continue;

                if (itemInfo.Classes == null || itemInfo.Classes.Count < 1) continue;

                foreach (ClassInfo clsInfo in itemInfo.Classes)
                {
                    if (string.IsNullOrEmpty(clsInfo.Class)) continue;
                    if (!pHashQualifyList.Contains(clsInfo.Class)) pHashQualifyList.Add(clsInfo.Class);
                }
            }


            return pHashQualifyList;
        }

        /// <summary>
        /// Reads one parameter at one time step of simulation output. A missing list, a step past
        /// the end, a negative step or a missing key all give 0.
        /// </summary>
        private static double GetOutputValue(List<Dictionary<string, float>> pOutput, string sParameter, int nTimeStep)
        {
            if (pOutput == null || pOutput.Count <= nTimeStep) return 0;

            try
            {
                return pOutput[nTimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        private static double GetSummaryValue(double[] pSummary, int nFldIndex)
        {
            // An index equal to Length passes this check, but the out-of-range read lands in the
            // catch and also yields 0.
            if (pSummary == null || pSummary.Length < nFldIndex) return 0;

            try
            {
                return pSummary[nFldIndex];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Treats a Status value of exactly 0 as Closed and anything else, including missing output
        /// or a missing key, as Open, matching the class values built for the Staus field.
        /// </summary>
        private static string GetOutputLinkStatus(List<Dictionary<string, float>> pOutput, int nTimeStep)
        {
            string sStatus = "Open";
            if (pOutput == null || pOutput.Count <= nTimeStep) return sStatus;

            try
            {
                if (pOutput[nTimeStep]["Status"] == 0) sStatus = "Closed";
            }
            catch
            {
                return sStatus;
            }

            return sStatus;
        }

        #endregion

    }
}
