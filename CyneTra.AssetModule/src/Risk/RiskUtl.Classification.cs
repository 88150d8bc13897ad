/*
 * Builds the scoring classes of a consequence-of-failure item. Each class is a ClassInfo with a
 * breaker or class value, a label and a score from 0 to 10, and the classes are written into the
 * COFItemInfo passed in. CreateClassification uses the COFType and the field name to choose
 * between fixed templates built in code and classes derived from data. The data-driven cases go
 * through a chain: a layer or table is found by name, a cursor sorted on the field is opened and
 * moved to its first row, and CreateDataClassification walks the remaining rows. That walk builds
 * either equal-interval breaks or one class per distinct value, and every method reports success
 * as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        /// <summary>
        /// Changes pClassifyInfo in place: UniqueValue and Classes, and FieldType for the
        /// data-driven cases. Returns true when a template was applied or a class list was
        /// produced. bIsWater only matters for the flow-type WATER fields, and nClass sets how many
        /// range classes most branches make.
        /// </summary>
        public static async Task<bool> CreateClassification(bool bIsWater, COFItemInfo pClassifyInfo, int nClass = 5,int nAssetType = -1)
        {
            // A null item returns false at once, with nothing changed.
            if (pClassifyInfo == null) return false;
            // Any negative nAssetType, including the default -1, is replaced by the active asset
            // type from the asset service. That value then picks the asset layer, the query list
            // for SIMULATION and the inspection source.
            if (nAssetType < 0) nAssetType = Application.AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            // Each case either fills Classes with a fixed template and returns true, or hands off
            // to a data-driven helper and returns its result. A COFType with no case here ends at
            // the final return false.
            switch (pClassifyInfo.COFType)
            {
                // ASSET items use a fixed age template for the field named Age and classify every
                // other field from the active asset layer.
                case COFType.ASSET:

                    //Age
                    if (pClassifyInfo.FieldName == "Age")
                    {
                        // Age classes are ranges, so UniqueValue is false, and a fresh list
                        // replaces any earlier classes.
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            // Breakers step by 20, so nClass 5 gives 20, 40, 60 and 80. The last
                            // breaker is then forced to 200 so the top class reaches any larger
                            // age.
                            double rBreaker = i * 20;
                            if (i == nClass) rBreaker = 200.0;
                            // Integer division spreads the scores up to 10: nClass 5 yields 2, 4,
                            // 6, 8, 10 and nClass 3 yields 3, 6, 10, so older classes score
                            // higher.
                            int nScore = i * 10 / nClass;
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Breaker = rBreaker,
                                Label = "<=" + rBreaker.ToString(),
                                Score = nScore
                            });
                        }
                        return true;
                    }
                    else
                    {
                        // Non-Age asset fields are classified from the data of the resolved asset
                        // type's layer. An empty field name or a missing layer gives false.
                        return await CreateActiveAssetLayerClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName, nAssetType);
                    }
             
                // With no field name, EXTERNAL_FEATURE gets a distance template built from
                // MaxDistance. With a field name, the named layer's field is classified from its
                // data instead.
                case COFType.EXTERNAL_FEATURE:
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            // Breakers split MaxDistance into nClass equal steps; for example
                            // MaxDistance 100 with nClass 5 gives 20, 40, 60, 80, 100.
                            double rBreaker = i * pClassifyInfo.MaxDistance / nClass;
                            // Scores run in reverse so the nearest band scores highest: nClass 5
                            // gives 10, 8, 6, 4, 2.
                            int nScore = (nClass - i + 1) * 10 / nClass;
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Breaker = rBreaker,
                                Label = "<=" + rBreaker.ToString(),
                                Score = nScore
                            });
                        }
                    }
                    else
                    {
                        // The layer name is read from LayerName, and an empty layer name makes the
                        // helper return false.
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;
                // EXTERNAL_POINT without a field name becomes a two-value template keyed by the
                // class strings "0" and "1". With a field name it is classified from the named
                // layer's data, as for EXTERNAL_FEATURE.
                case COFType.EXTERNAL_POINT:
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        // UniqueValue is true here, so classes are matched by their Class string
                        // rather than by Breaker.
                        pClassifyInfo.UniqueValue = true;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        pClassifyInfo.Classes.Add(new ClassInfo()
                        {
                            ID = pClassifyInfo.ID.ToString(),
                            Class = "0",
                            Label = "Not Crossing",
                            Score = 0
                        });
                        // Value "1", labelled Crossing, takes the top score of 10, while "0"
                        // scores 0.
                        pClassifyInfo.Classes.Add(new ClassInfo()
                        {
                            ID = pClassifyInfo.ID.ToString(),
                            Class = "1",
                            Label = "Crossing",
                            Score = 10
                        });
                    }
                    else
                    {
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;
                // WATER items use a fixed range or value template chosen by field name. A field
                // name that matches no case leaves Classes untouched and still returns true.
                case COFType.WATER:
                    switch (pClassifyInfo.FieldName)
                    {
                        case "Flow"://Water
                        case "MaxFlow":
                        case "MinFlow":
                        case "MaxFlooding":
                            // For these flow fields bIsWater picks the scale. When it is false, a
                            // 0 to 10 scale with nClass classes is used; when true, a 0 to 1000
                            // scale with one extra class.
                            if (!bIsWater)
                            {
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                for (int i = 0; i < nClass; i++)
                                {
                                    // i * 10 / nClass is computed in integer arithmetic and only
                                    // then converted to double. So nClass 5 gives breakers 0, 2,
                                    // 4, 6, 8 and nClass 3 gives 0, 3, 6. Scores follow the same
                                    // pattern, so the lowest class scores 0.
                                    double rBreaker = i * 10 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10) nScore = 10;
                                    if (i == nClass) rBreaker = 500.0;
                                    pClassifyInfo.Classes.Add(new ClassInfo()
                                    {
                                        ID = pClassifyInfo.ID.ToString(),
                                        Breaker = rBreaker,
                                        Label = "<=" + rBreaker.ToString(),
                                        Score = nScore
                                    });
                                }
                                // This break leaves the inner switch, skipping the bIsWater block
                                // below, and reaches return true.
                                break;
                            }
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            // This loop runs up to and including i == nClass, so it makes nClass +
                            // 1 classes.
                            for (int i = 0; i <= nClass; i++)
                            {
                                // With nClass 5 the integer breakers are 0, 200, 400, 600, 800,
                                // plus a final 5000 set below. The scores are 0, 2, 4, 6, 8, 10,
                                // so only this top class reaches 10.
                                double rBreaker = i * 1000 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000.0;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // Both capacity fields use the same 0 to 1000 template, with a top class
                        // at 5000, as the bIsWater flow case.
                        case "MaxCapacity":
                        case "RemainCapacity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass; i++)
                            {
                                // With nClass 4 the breakers are 0, 250, 500, 750 and then 5000;
                                // the scores are 0, 2, 5, 7, 10.
                                double rBreaker = i * 1000 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000.0;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The velocity fields and the blocks below share one pattern. There are
                        // nClass classes starting at i = 0, each breaker is i * scale / nClass in
                        // integer arithmetic, and each score is i * 10 / nClass. So the first
                        // class has breaker 0 and score 0, and the last score is (nClass - 1) * 10
                        // / nClass, which is below 10.
                        case "Velocity":
                        case "MaxVelocity":
                        case "MinVelocity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 10: nClass 5 gives breakers 0, 2, 4, 6, 8 and scores 0, 2,
                                // 4, 6, 8.
                                double rBreaker = i * 10 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // Headloss uses the shared pattern with a scale of 20.
                        case "Headloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 20: nClass 5 gives 0, 4, 8, 12, 16, and nClass 3 gives 0,
                                // 6, 13.
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The three pressure fields share one template with a scale of 200.
                        case "Pressure":
                        case "MaxPressure":
                        case "MinPressure":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 200: nClass 5 gives 0, 40, 80, 120, 160.
                                double rBreaker = i * 200 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The unit headloss fields use a scale of 5.
                        case "UnitHeadloss":
                        case "MaxUnitHeadloss":
                        case "MinUnitHeadloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 5 truncates unevenly for some class counts: nClass 5 gives
                                // 0, 1, 2, 3, 4, but nClass 3 gives 0, 1, 3.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The quality fields reuse the scale-5 template of the unit headloss case.
                        case "Quality":
                        case "MaxQuality":
                        case "MinQuality":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Same breakers as the unit headloss case, for example 0, 1, 2, 3,
                                // 4 for nClass 5.
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The depth fields also use the scale-5 breakers.
                        case "Depth":
                        case "MaxDepth":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // Capacity and MaxDD use fractional breakers between 0 and 1.
                        case "Capacity":
                        case "MaxDD":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Casting i to double before dividing keeps the fractions: nClass
                                // 5 gives 0, 0.2, 0.4, 0.6, 0.8.
                                double rBreaker = (double)i / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // Volume uses a scale of 500.
                        case "Volume":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 500: nClass 5 gives breakers 0, 100, 200, 300, 400 with
                                // scores 0, 2, 4, 6, 8.
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000.0;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // These count-style fields share the scale-20 breakers of the Headloss
                        // case.
                        case "LowPressureNode":
                        case "HighVelocityPipe":
                        case "HighHeadlossPipe":
                        case "ImpactedJunctions":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 20: nClass 5 gives 0, 4, 8, 12, 16.
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // Impacted demand and population use the scale-500 breakers of the Volume
                        // case.
                        case "ImpactedDmd":
                        case "ImpactedPopulation":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i < nClass; i++)
                            {
                                // Scale 500 with nClass 4 gives 0, 125, 250, 375 and scores 0, 2,
                                // 5, 7.
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10) nScore = 10;
                                if (i == nClass) rBreaker = 5000.0;
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Breaker = rBreaker,
                                    Label = "<=" + rBreaker.ToString(),
                                    Score = nScore
                                });
                            }
                            break;
                        // The field name is matched exactly as spelled here. The classes are the
                        // strings Open, scoring 0, and Closed, scoring 10, matched by value.
                        case "Staus":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Class = "Open",
                                Label = "Open",
                                Score = 0
                            });
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Class = "Closed",
                                Label = "Closed",
                                Score = 10
                            });
                            break;
                        // The values are the strings "False" and "True", and a disrupted service
                        // scores 10.
                        case "ServiceDisrupted":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Class = "False",
                                Label = "Service Not Disrupted",
                                Score = 0
                            });
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Class = "True",
                                Label = "Service Disrupted",
                                Score = 10
                            });
                            break;
                    }
                    // Reached after every WATER field, matched or not.
                    return true;
                // EVENT makes one value class per selection file, keyed by the file name without
                // folder or extension.
                case COFType.EVENT://Event
                    pClassifyInfo.UniqueValue = true;
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // A null array leaves an empty class list and still returns true.
                    string[] filePaths = Application.AssetService.GetInstance().GetSelectionFiles();
                    if (filePaths != null)
                    {
                        foreach (string s in filePaths)
                        {
                            string sName = System.IO.Path.GetFileNameWithoutExtension(s);
                            // Paths that yield no file name are skipped and do not use up a score.
                            if (string.IsNullOrEmpty(sName)) continue;
                            // The first ten kept names score 1 to 10 in order, so the third kept
                            // file scores 3, and every name after the tenth scores 10. Duplicate
                            // names each get their own class.
                            if (pClassifyInfo.Classes.Count < 10)
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Class = sName,
                                    Label = sName,
                                    Score = pClassifyInfo.Classes.Count + 1
                                });
                            else
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Class = sName,
                                    Label = sName,
                                    Score = 10
                                });
                        }
                    }
                    return true;
                // SIMULATION works like EVENT but uses the names of the asset type's queries,
                // scoring 1 to 10 by position and 10 after that.
                case COFType.SIMULATION://Simulation
                    pClassifyInfo.UniqueValue = true;
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // The query list depends on the asset type resolved at the start; a null list
                    // leaves an empty class list and returns true.
                    List<QueryInfo> pQueryInfos = Application.AssetService.GetInstance().GetQueryInfos(nAssetType);
                    if (pQueryInfos != null)
                    {
                        foreach (QueryInfo pQueryInfo in pQueryInfos)
                        {
                            string sName = pQueryInfo.Name;
                            if (string.IsNullOrEmpty(sName)) continue;
                            if (pClassifyInfo.Classes.Count < 10)
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Class = sName,
                                    Label = sName,
                                    Score = pClassifyInfo.Classes.Count + 1
                                });
                            else
                                pClassifyInfo.Classes.Add(new ClassInfo()
                                {
                                    ID = pClassifyInfo.ID.ToString(),
                                    Class = sName,
                                    Label = sName,
                                    Score = 10
                                });
                        }
                    }
                    return true;
                // EXTERNAL_LINE is always classified from data, so an empty layer name or field
                // name gives false.
                case COFType.EXTERNAL_LINE:
                    return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                // EXTERNAL_TABLE reads from a standalone table whose name is held in LayerName.
                case COFType.EXTERNAL_TABLE://External Table
                    return await CreateExternalTableClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                // INSPECTION classifies the chosen inspection list with CreateListClassification,
                // and a null or empty list gives false.
                case COFType.INSPECTION://Inspection
                    // Asset type 8 reads pipe inspection data and asset type 0 reads manhole
                    // inspection data, both fetched with the flag set to true.
                    if (nAssetType == 8)
                    {
                        List<Inspection> pIspList = Application.AssetService.GetInstance().GetPipeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1) return false;
                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    else if (nAssetType == 0)
                    {
                        List<ManholeInspection> pIspList = Application.AssetService.GetInstance().GetManholeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1) return false;
                        return pIspList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    // Any other asset type leaves the switch and ends at return false.
                    break;
                // FAULTVIEW classifies the fault view pipe list the same way, returning false when
                // the list is null or empty.
                case COFType.FAULTVIEW://Fault View
                    List<FaultViewPipe> pFVPipeList = Application.AssetService.GetInstance().GetFaultViewPipes();
                    if (pFVPipeList == null || pFVPipeList.Count < 1) return false;
                    return pFVPipeList.CreateListClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
            }
            return false;
        }

        /// <summary>
        /// Resolves the asset layer for the given type and passes it to CreateLayerClassification.
        /// </summary>
        private static async Task<bool> CreateActiveAssetLayerClassification(COFItemInfo pClassifyInfo, int nClass, string sField,
            int nAssetType)
        {
            // An empty field name returns false before any layer is looked up.
            if (string.IsNullOrEmpty(sField)) return false;
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null) return false;
            return await CreateLayerClassification(pAssetLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Looks up a feature layer by name through LayerWrapper and passes it on. An empty name,
        /// an empty field or an unknown layer gives false.
        /// </summary>
        private static async Task<bool> CreateExternalLayerClassification(string sLayer,COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sLayer)) return false;
            if (string.IsNullOrEmpty(sField)) return false;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return false;
            return await CreateLayerClassification(pLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Prepares a cursor for CreateDataClassification. It checks that the field exists, reads
        /// the field's type, opens a cursor sorted on the field and moves to the first row.
        /// </summary>
        private static async Task<bool> CreateLayerClassification(FeatureLayer pLayer, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            // Geodatabase access in ArcGIS Pro must run on the worker thread that QueuedTask.Run
            // schedules, so the whole lookup happens inside it.
            return await QueuedTask.Run(async () =>
            {
                FeatureClass featureClass = pLayer.GetFeatureClass();
                if (featureClass == null) return false;
                FeatureClassDefinition featureClassDefinition = await LayerWrapper.GetFeatureClassDefinition(featureClass);
                if (featureClassDefinition == null) return false;
                // FindField returns -1 for an unknown name, which ends in false before any cursor
                // is opened.
                int nFldIndex = featureClassDefinition.FindField(sField);
                if (nFldIndex == -1) return false;
                Field pField = featureClassDefinition.GetFields()[nFldIndex];
                // Sorting on the field matters for non-numeric fields. Equal values then come out
                // next to each other, which the distinct-value pass in CreateDataClassification
                // relies on.
                RowCursor pCursor = await LayerWrapper.Sort(featureClass, sField);
                // The cursor must already sit on the first row because CreateDataClassification
                // reads Current before it calls MoveNext. A layer with no rows yields false here.
                if (pCursor == null || !pCursor.MoveNext()) return false;
                return await CreateDataClassification(pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }

        /// <summary>
        /// Table counterpart of CreateExternalLayerClassification: it looks the standalone table up
        /// by name, and an empty name, empty field or unknown table gives false.
        /// </summary>
        private static async Task<bool> CreateExternalTableClassification(string sTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sTable)) return false;
            if (string.IsNullOrEmpty(sField)) return false;
            StandaloneTable pTable = LayerWrapper.GetTable(sTable);
            if (pTable == null) return false;
            return await CreateTableClassification(pTable, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Expects pCursor to be already positioned on the first row. Numeric and date fields get
        /// nClass equal-interval classes between the smallest and largest value; any other field
        /// type gets one class per distinct value, in cursor order.
        /// </summary>
        private static async Task<bool> CreateDataClassification(RowCursor pCursor, COFItemInfo pClassifyInfo, int nClass, string sField, FieldType nFieldType)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            return await QueuedTask.Run(async () =>
            {
                if (pCursor == null) return false;
                Row pRow = pCursor.Current;
                if (pRow == null) return false;
                // Only Single, Double, Integer and Date count as numeric. Every other type,
                // SmallInteger included, goes down the distinct-value path.
                bool isNumarical = (nFieldType == FieldType.Single || nFieldType == FieldType.Double || nFieldType == FieldType.Integer || nFieldType == FieldType.Date);
                int nFldIndex = pRow.FindField(sField);
                if (nFldIndex == -1) return false;
                double rMin = 0.0;
                double rMax = 0.0;
                string sValue = "";
                double rValue = 0.0;
                int nScore = 0;
                double rBreak = 0.0;
                bool bInteger = false;
                bool bFirstRecord = true;
                if (isNumarical)
                {
                    pClassifyInfo.UniqueValue = false;
                    // Dates are reduced to their year, so a date field is classified as a span of
                    // years.
                    if (nFieldType == FieldType.Date)
                    {
                        // A null first date seeds a provisional range of 1900 to 2000 but leaves
                        // bFirstRecord true. The first non-null year found later then replaces
                        // both ends.
                        if (pRow[nFldIndex] != null)
                        {
                            DateTime pTime = Convert.ToDateTime(pRow[nFldIndex]);
                            rMin = pTime.Year;
                            rMax = pTime.Year;
                            bFirstRecord = false;
                        }
                        else
                        {
                            rMin = 1900;
                            rMax = 2000;
                        }
                        bInteger = true;
                    }
                    else
                    {
                        // Other numeric fields take their starting minimum and maximum from the
                        // first row's value. Integer fields set bInteger so the breaks are rounded
                        // to whole numbers.
                        rMin = Convert.ToDouble(pRow[nFldIndex]);
                        rMax = Convert.ToDouble(pRow[nFldIndex]);
                        bInteger = (nFieldType == FieldType.Integer);
                    }
                }
                else
                {
                    // The first value becomes the first class, with score 0. Unlike the numeric
                    // path, Classes is replaced right away.
                    pClassifyInfo.UniqueValue = true;
                    sValue = Convert.ToString(pRow[nFldIndex]);
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    pClassifyInfo.Classes.Add(new ClassInfo()
                    {
                        ID = pClassifyInfo.ID.ToString(),
                        Score = nScore,
                        Class = sValue,
                        Label = sValue
                    });
                }

                // Continues from the second row to the end, either widening the range or
                // collecting new values.
                while (pCursor.MoveNext())
                {
                    pRow = pCursor.Current;
                    if (isNumarical)
                    {
                        if (nFieldType == FieldType.Date)
                        {
                            rValue = 0;
                            if (pRow[nFldIndex] != null)
                            {
                                DateTime pTime = Convert.ToDateTime(pRow[nFldIndex]);
                                rValue = pTime.Year;
                                // The first non-null year after a null first row resets both ends
                                // instead of widening the 1900 to 2000 guess.
                                if (bFirstRecord)
                                {
                                    rMin = rValue;
                                    rMax = rValue;
                                }
                                else
                                {
                                    if (rValue < rMin) rMin = rValue;
                                    if (rValue > rMax) rMax = rValue;
                                }
                                bFirstRecord = false;
                            }
                        }
                        else
                        {
                            // Non-date values only widen the range that was taken from the first
                            // row.
                            rValue = Convert.ToDouble(pRow[nFldIndex]);
                            if (rValue < rMin) rMin = rValue;
                            if (rValue > rMax) rMax = rValue;
                        }
                    }
                    else
                    {
                        string sCurrentValue = Convert.ToString(pRow[nFldIndex]);
                        // Comparing against the previous value relies on the cursor being sorted
                        // on this field, so on sorted input each distinct value is added once.
                        // Scores rise by 1 per new value, so the values score 0, 1, 2 and so on.
                        if (sCurrentValue != sValue)
                        {
                            sValue = sCurrentValue;
                            nScore++;
                            // From the eleventh distinct value on, every class scores 10.
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo()
                            {
                                ID = pClassifyInfo.ID.ToString(),
                                Score = nScore,
                                Class = sValue,
                                Label = sValue
                            });
                        }
                    }
                }

                // Only a numeric field with at least two different values builds range classes.
                // For other fields rMin and rMax stay 0, so the value classes are kept. A numeric
                // field whose values are all equal leaves Classes as they were, even though
                // UniqueValue is now false.
                if (rMax > rMin)
                {
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    for (int i = 1; i <= nClass; i++)
                    {
                        // Date scores run in reverse so the earliest years score highest, while
                        // other fields score higher as values grow.
                        if (nFieldType == FieldType.Date)
                        {
                            nScore = (nClass - i + 1) * 10 / nClass;
                        }
                        else
                            nScore = i * 10 / nClass;
                        if (nScore > 10) nScore = 10;
                        // The breaks are equal steps from the minimum to the maximum. For example
                        // rMin 10, rMax 60 and nClass 5 give breaks 20, 30, 40, 50, 60 with scores
                        // 2, 4, 6, 8, 10, or 10, 8, 6, 4, 2 for dates. The last break equals rMax
                        // before rounding.
                        rBreak = rMin + i * (rMax - rMin) / nClass;
                        // Integer and date breaks are rounded to whole numbers and all others to 4
                        // decimals. For example, years 1950 to 2000 in 3 classes give 1966.67,
                        // rounded to 1967, then 1983 and 2000.
                        if (bInteger)
                            rBreak = Math.Round(rBreak, 0);
                        else
                            rBreak = Math.Round(rBreak, 4);
                        pClassifyInfo.Classes.Add(new ClassInfo()
                        {
                            ID = pClassifyInfo.ID.ToString(),
                            Score = nScore,
                            Breaker = rBreak,
                            Label = "<" + rBreak.ToString()
                        });
                    }
                }
                // The field's type is stored on the item as its integer enum value, in both the
                // range and the value case.
                pClassifyInfo.FieldType = (int)nFieldType;
                return true;
            });
        }

        /// <summary>
        /// Table counterpart of CreateLayerClassification. It reads the definition straight from
        /// the table, checks the field, sorts on it and positions the cursor on the first row
        /// before calling CreateDataClassification.
        /// </summary>
        private static async Task<bool> CreateTableClassification(StandaloneTable pTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            return await QueuedTask.Run(async () =>
            {
                Table featureClass = pTable.GetTable();
                if (featureClass == null) return false;
                TableDefinition featureClassDefinition = featureClass.GetDefinition();
                if (featureClassDefinition == null) return false;
                // An unknown field name returns false before any cursor is opened.
                int nFldIndex = featureClassDefinition.FindField(sField);
                if (nFldIndex == -1) return false;
                Field pField = featureClassDefinition.GetFields()[nFldIndex];
                // The same sorting requirement as in CreateLayerClassification applies, since the
                // distinct-value pass needs equal values next to each other. A table with no rows
                // gives false.
                RowCursor pCursor = await LayerWrapper.Sort(featureClass, sField);
                if (pCursor == null || !pCursor.MoveNext()) return false;
                return await CreateDataClassification(pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }
    }
}
