/*
 * Builds the class table for one COF item and finds the nearest distance from an asset to a
 * spatial layer. CreateClassification switches on the item's COFType. Age, service distance bands,
 * crossing flags and the hydraulic result fields get tables from fixed formulas. Other types are
 * filled from the active asset layer, an external layer or table, attached files, saved queries,
 * or inspection and fault lists. Most branches replace pClassifyInfo.Classes and UniqueValue in
 * place and report success as a bool, so callers read the table from the item itself.
 * GetClosestDistanceAsync runs a distance search on a layer and scans the cursor on the QueuedTask
 * thread for the smallest distance.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Editing;
using System.Windows.Media;
using System.Linq;
using System.IO;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.KnowledgeGraph;
using Transition;
using CyneTra.Editor;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Core.Geoprocessing;
using NetTopologySuite.Index.Strtree;
using ArcGIS.Desktop.Editing.Events;
using DevExpress.XtraEditors.DXErrorProvider;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Core.Risk;
using System.Threading.Tasks;
using CyneTra.Core.Utl;
using ArcGIS.Core.CIM;
using CyneTra.Core.Common;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Editing.Templates;
using System.Windows;
using CyneTra.Core.Network;
using DevExpress.XtraPdfViewer;
using CyneTra.Elbeza.DDM;
using CyneTra.Core.Info;
using CyneTra.Core.GIS;
using CyneTra.Application;
using static CyneTra.Core.Utl.ExtensionMethod;
using static DevExpress.XtraPrinting.ExportSettingsBase;
using System.Transactions;
using DevExpress.XtraPdfViewer.Internal;
using CyneTra.Core.Survey;
using TelraTec.Model;
using UIArmor;
using CyneTra.AssetModule.View;
using CyneTra.Core.Calculator;
using CyneTra.Core.Base;
using CyneTra.Core.Promote;
using ArcGIS.Desktop.Catalog;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {

        /// <summary>
        /// Fills pClassifyInfo.Classes according to its COFType. Some types use fixed breaks, and
        /// others are read from data. Returns false for a null info, for a lookup or read that
        /// fails, and for any COFType not handled below. nClass defaults to 5.
        /// </summary>
        public static async Task<bool> CreateClassification(bool bIsWater, COFItemInfo pClassifyInfo, int nClass=5)
        {
            // A null item returns false before the asset service is used, so nothing is built or
            // changed.
            if (pClassifyInfo==null) return false;
            // The active asset type is read once for every COFType, though only the Query and
            // CARefValues branches below use it.
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            // Each case returns its own result, except CARefValues for an asset type other than 8
            // or 0. That case breaks out to the final return false, as does any COFType with no
            // case here.
            switch (pClassifyInfo.COFType)
            {
                // Physics items other than Age are classified from FieldName values on the active
                // asset layer, with the same nClass.
                case COFType.Physics:
                    // Age uses fixed 20-unit steps, and the last class is widened to 200. With
                    // nClass 5 the breaks are 20, 40, 60, 80, 200 and the scores are 2, 4, 6, 8,
                    // 10.
                    if (pClassifyInfo.FieldName == "Age")
                    {
                        pClassifyInfo.UniqueValue = false;
                        // A new list replaces any classes the item already held, so calling this
                        // again rebuilds the table instead of appending to it.
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            // i * 20 is computed as an int and then widened, so every break is a
                            // whole number.
                            double rBreaker = i * 20;
                            if (i == nClass) rBreaker = 200;
                            // Scores use whole-number division, so the steps are only even when
                            // nClass divides 10. With nClass 3 the scores are 3, 6, 10 and the
                            // breaks are 20, 40, 200.
                            int nScore = i * 10 / nClass;
                            if (nScore > 10) nScore = 10;
                            // Every class copies the item's ID as text, and its label shows the
                            // upper limit of the range.
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                        }
                        return true;
                    }
                    else
                        return await CreateActiveAssetLayerClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                // Service items with a FieldName are classified from that field of the layer named
                // in LayerName instead of from distance bands.
                case COFType.Service:
                    // Without a field, service classes are distance bands up to MaxDistance, and
                    // nearer assets score higher. For a MaxDistance of 500 and 5 classes, the
                    // breaks are 100 to 500 and the scores are 10, 8, 6, 4, 2.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            double rBreaker = i * pClassifyInfo.MaxDistance / nClass;
                            // The score counts down from the nearest band. The first band always
                            // scores 10, because nClass * 10 / nClass is 10. With nClass 3 the
                            // scores are 10, 6, 3.
                            int nScore = ((nClass - i + 1) * 10 / nClass);
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                        }
                    }
                    else
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    // Only the distance-band branch reaches this return, because the field branch
                    // has already returned the delegate's result.
                    return true;
                // As with Service, a FieldName sends the item to the external layer
                // classification, and LayerName picks the layer.
                case COFType.Crosscity:
                    // Without a field, crossing is a fixed yes-or-no table keyed by the text
                    // values 0 and 1.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        // UniqueValue true goes with classes that carry a Class text to match, not
                        // a numeric Breaker.
                        pClassifyInfo.UniqueValue = true;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "0", Label = "Not Crossing", Score = 0 });
                        // Crossing scores the full 10, and not crossing scores 0.
                        pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "1", Label = "Crossing", Score = 10 });
                    }
                    else
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    return true;
                case COFType.Hydraulic:
                    // Field names are compared as exact, case-sensitive strings, so a name that
                    // differs only in case matches none of these cases.
                    switch (pClassifyInfo.FieldName)
                    {
                        case "Flow":
                        case "MaxFlow":
                        case "MinFlow":
                        case "MaxFlooding":
                            // For water, the loop runs from 0 to nClass, giving nClass + 1
                            // classes. With nClass 5 the breaks are 0, 200, 400, 600, 800, 5000
                            // and the scores are 0, 2, 4, 6, 8, 10.
                            if (bIsWater)
                            {
                                // UniqueValue false goes with classes that carry a numeric Breaker
                                // and a "<=" label, not a Class text.
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                for (int i = 0; i <= nClass; i++)
                                {
                                    // i * 1000 is divided as integers before it is widened. With
                                    // nClass 3 the breaks are 0, 333, 666, and then 5000 for the
                                    // last class.
                                    double rBreaker = i * 1000 / nClass;
                                    // The score is computed before the last break is overridden,
                                    // so the final class scores 10 either way.
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10) nScore = 10;
                                    if (i == nClass) rBreaker = 5000;
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                                }
                            }
                            else
                            {
                                // For SWMM, these flow fields get nClass classes on the same small
                                // scale as velocity, not the 1000-based water scale.
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                // The loop stops at nClass - 1, so the check for i equal to nClass
                                // below never matches. With nClass 5 the breaks come from
                                // whole-number division: 0, 2, 4, 6, 8.
                                for (int i = 0; i<= nClass-1; i++)
                                {
                                    // The integer division happens before widening, so fractions
                                    // are dropped. With nClass 3 the breaks are 0, 3, 6.
                                    double rBreaker = i * 10 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10) nScore = 10;
                                    if(i==nClass) rBreaker = 500;
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                                }
                            }
                            break;
                        case "MaxCapacity":
                        case "RemainCapacity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            // This uses the same layout as water flow: nClass + 1 classes, with
                            // the last break raised to 5000.
                            for (int i = 0; i <= nClass; i++)
                            {
                                // With nClass 4 the breaks are 0, 250, 500, 750 and then 5000, and
                                // the scores are 0, 2, 5, 7, 10.
                                double rBreaker = i * 1000 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // The velocity fields use one layout for both water and SWMM, because this
                        // case does not look at bIsWater.
                        case "Velocity":
                        case "MaxVelocity":
                        case "MinVelocity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            // From here on, most cases loop from 0 to nClass - 1 and use
                            // whole-number division for both break and score. With nClass 5 the
                            // scores are 0, 2, 4, 6, 8.
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // With nClass 5 the breaks are 0, 2, 4, 6, 8, the same numbers as
                                // the scores.
                                double rBreaker = i * 10 / nClass;
                                int nScore = i * 10 / nClass;
                                if(nScore>10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore});
                            }
                            break;
                        case "Headloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // With nClass 5 the breaks are 0, 4, 8, 12, 16.
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // Pressure ranges are ten times wider than headloss because the numerator
                        // is 200 instead of 20.
                        case "Pressure":
                        case "MaxPressure":
                        case "MinPressure":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // With nClass 5 the breaks are 0, 40, 80, 120, 160.
                                double rBreaker = i * 200 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        case "UnitHeadloss":
                        case "MaxUnitHeadloss":
                        case "MinUnitHeadloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // With nClass 5 the breaks are 0, 1, 2, 3, 4. With a larger
                                // nClass, whole-number division repeats breaks; for example,
                                // nClass 10 gives 0, 0, 1, 1, and so on.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // Quality uses the same 5-based breaks as unit headloss, so with nClass 5
                        // they are 0, 1, 2, 3, 4.
                        case "Quality":
                        case "MaxQuality":
                        case "MinQuality":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // Depth repeats the Quality layout exactly, including the breaks 0 to 4
                        // for nClass 5.
                        case "Depth":
                        case "MaxDepth":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        case "Capacity":
                        case "MaxDD":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // This case divides as doubles, so the breaks are fractions. With
                                // nClass 5 they are 0, 0.2, 0.4, 0.6, 0.8.
                                double rBreaker = (double)i / (double)nClass;
                                // Scores still use whole-number division here, even though the
                                // breaks are fractions.
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        case "Volume":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // With nClass 5 the breaks are 0, 100, 200, 300, 400. The loop
                                // never reaches i equal to nClass, so the 5000 override does not
                                // apply.
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i== nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // These count-style fields use the Headloss scale. With nClass 5 the
                        // breaks are 0, 4, 8, 12, 16.
                        case "LowPressureNode":
                        case "HighVelocityPipe":
                        case "HighHeadlossPipe":
                        case "ImpactedJunctions":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // These fields use the Volume scale, with breaks 0, 100, 200, 300, 400 for
                        // nClass 5.
                        case "ImpactedDmd":
                        case "ImpactedPopulation":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i== nClass) rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // These unique-value cases match on the exact text stored in the result
                        // field.
                        case "Staus":
                            // Closed scores 10 and Open 0. These are the same text values that
                            // GetOutputLinkStatus reports for a link.
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "Open", Label = "Open", Score = 0 });
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "Closed", Label = "Closed", Score = 10 });
                            break;
                        case "ServiceDisrupted":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            // The Class values "False" and "True" are matched as text, including
                            // the capital first letter. A disrupted service scores 10.
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "False", Label = "Service Not Disrupted", Score = 0 });
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = "True", Label = "Service Disrupted", Score = 10 });
                            break;
                    }
                    // A field name not listed above still returns true, and pClassifyInfo keeps
                    // whatever it already had.
                    return true;
                case COFType.MediaFile:
                    pClassifyInfo.UniqueValue = true;
                    // The list is replaced before any files are read, so a null file list leaves
                    // an empty class table and still returns true.
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // One class is made for each attached file name without extension. Names that
                    // come back empty are skipped.
                    var filePaths = AssetService.GetInstance().GetSelectionFiles();
                    if (filePaths != null)
                    {
                        foreach (var item in filePaths)
                        {
                            // Only the base name is kept, so a path ending in report.pdf gives the
                            // class "report". Two files with that name in different folders give
                            // two classes with the same Class text.
                            var sName = Path.GetFileNameWithoutExtension(item);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            else
                            {
                                // Scores follow list order from 1 to 10, and every class after the
                                // tenth also scores 10.
                                if (pClassifyInfo.Classes.Count < 10)
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                                else
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                            }
                        }
                    }
                    return true;
                case COFType.Query:
                    pClassifyInfo.UniqueValue = true;
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // Saved queries for the active asset type are ranked the same way as files: by
                    // list order, capped at 10.
                    var pQueryInfos = AssetService.GetInstance().GetQueryInfos(nAssetType);
                    // A null query list leaves an empty table and still returns true, the same as
                    // with media files.
                    if (pQueryInfos != null)
                    {
                        foreach (var item in pQueryInfos)
                        {
                            // Query names are used unchanged for both Class and Label, and
                            // duplicates are not checked.
                            var sName = item.Name;
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            else
                            {
                                if (pClassifyInfo.Classes.Count < 10)
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                                else
                                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                            }
                        }
                    }
                    return true;
                // Attribute items are classified from FieldName on the layer named by LayerName,
                // and this method returns whatever that call reports.
                case COFType.Attribute:
                    return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                // AttributeBase passes the same LayerName and FieldName to the table
                // classification instead of the layer one.
                case COFType.AttributeBase:
                    return await CreateExternalTableClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                case COFType.CARefValues:
                    // Only these two asset types have inspection data. Any other type breaks out
                    // of the switch and returns false.
                    if (nAssetType == 8)
                    {
                        // Asset type 8 reads pipe inspection data and asset type 0 reads manhole
                        // inspection data. Both lists are classified by the same list extension.
                        var pIspList = AssetService.GetInstance().GetPipeInspectionData(true);
                        // An empty inspection list returns false so that an empty class table is
                        // never reported as a success.
                        if (pIspList == null||pIspList.Count<1) return false;
                        // The bool from CreateListClassification is returned as the result of the
                        // whole call.
                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    else if (nAssetType == 0)
                    {
                        var pIspList = AssetService.GetInstance().GetManholeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1) return false;
                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    // This break is reached only when the asset type is neither 8 nor 0.
                    break;
                // Fault-view pipes are used for any active asset type, because this case has no
                // asset type check.
                case COFType.CARefFault:
                    var pFVPipeList = AssetService.GetInstance().GetFaultViewPipes();
                    if (pFVPipeList == null || pFVPipeList.Count < 1) return false;
                    return pFVPipeList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
            }
            // Reaching this line means no class table was built, for example for CARefValues on
            // another asset type.
            return false;
        }

        /// <summary>
        /// Returns the shortest distance from the asset to any feature of pSpatialLayer found
        /// within rDistance, or -1 when the search finds nothing.
        /// </summary>
        private static async Task<double> GetClosestDistanceAsync(Geometry pAssetGeo, FeatureLayer pSpatialLayer, double rDistance)
        {
            // The minimum starts at the search distance, so the result is never larger than
            // rDistance. If features are found but none is strictly closer, rDistance itself is
            // returned.
            double rDist = rDistance; //Search distance
            // bFound tells "nothing in range" apart from a real distance, because rDist alone
            // can't show whether any feature was seen.
            bool bFound = false;
            // The search already limits rows to features within rDistance of the asset, so the
            // loop below only measures those candidates.
            var pFeatureCursor = await LayerWrapper.Search(pSpatialLayer, pAssetGeo, rDistance, "");
            // Shapes and distances are read on the QueuedTask thread because features come from
            // the geodatabase cursor.
            await QueuedTask.Run(() =>
            {
                using RowCursor pOpenCursor = pFeatureCursor;
                // The using declaration above disposes the cursor when this lambda ends, after the
                // last row has been read.
                while (pFeatureCursor.MoveNext())
                {
                    Row pFeat = pFeatureCursor.Current;
                    // Each row is cast to Feature to get its shape. The distance is measured
                    // without projection, unlike the proximity search, which projects when spatial
                    // reference names differ.
                    Geometry pGeoIntersection = (pFeat as Feature).GetShape();
                    var dist = GeometryEngine.Instance.Distance(pAssetGeo, pGeoIntersection);
                    // Only a strictly smaller distance replaces the minimum. With rDistance 100
                    // and features at 70 and 30, the result is 30. With a single feature at
                    // exactly 100, it stays 100.
                    if (dist < rDist)
                    {
                        rDist = dist;
                    }
                    // Any feature returned by the search counts as found, even when it is not
                    // closer than the current minimum.
                    bFound = true;
                }
            });
            if (bFound) return rDist;
            // -1 can't be a real distance, so callers can test for a negative result to see that
            // nothing was within rDistance.
            return -1;
        }
        #endregion
    }
}
