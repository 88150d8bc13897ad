/*
 * Builds link geometry for water models and whole network models for SWMM, working through the
 * model and asset services. For EPANET-style water models, ReadVertixSection scans an INP file for
 * its [VERTICES] section and groups consecutive rows by link ID. It hands each group to
 * AddVertexPoints, which replaces the points of the matching pipe, valve or pump in a
 * WaterModelInfo; the short overload first takes that model from ModelService. For SWMM,
 * CreateSWMMModelFromPipeLayerAsync reads the pipe assets, resolves or inserts a junction at each
 * pipe end and builds conduits inside a QueuedTask, then exports an INP file and stores the result
 * in ModelService. Data problems found while building are reported through ServiceModule.ShowMsg
 * and do not stop the build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

using CyneTra.Editor.Rendering;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Rehab;
using ArcGIS.Desktop.Mapping;
using CyneTra.Editor.Common;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule;
using ArcGIS.Core.Data.UtilityNetwork.Trace;
using CyneTra.Application;
using System.Threading.Tasks;
using ArcGIS.Core.Data.DDL;
using static System.Collections.Specialized.BitVector32;
using System.IO;
using Unity;
using ArcGIS.Desktop.Catalog;


namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        

        #region EPANET Model

        /// <summary>
        /// Assigns a fresh copy of pPoints to the link with this asset ID, looking first in the
        /// pipe dictionary, then the model's valves, then its pumps; the first match wins, and an
        /// ID found in none of them is ignored without notice. Because Points is replaced rather
        /// than appended to, calling twice with the same ID keeps only the second list.
        /// </summary>
        private static void AddVertexPoints(string sAssetID, List<Vertix> pPoints, WaterModelInfo pWaterModel, 
                                            Dictionary<string, Pipe> pPipeDict)
        {
            if (pWaterModel == null) return;

            // Find the link from the ID

            if (pPipeDict.ContainsKey(sAssetID))
            {
                Pipe pPipe = pPipeDict[sAssetID];
                // Copying into a new list keeps the link independent of later changes to the
                // caller's pPoints.
                pPipe.Points = new List<Vertix>();
                pPipe.Points.AddRange(pPoints);

            }
            else
            {

                // Check valve
                Valve pValve = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pValve != null)
                {
                    pValve.Points = new List<Vertix>();
                    pValve.Points.AddRange(pPoints);
                }
                else
                {
                    // Check pump
                    Pump pPump = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (pPump != null)
                    {
                        pPump.Points = new List<Vertix>();
                        pPump.Points.AddRange(pPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Reads vertex points from the INP file.
        /// </summary>
        public static bool ReadVertixSection(string sFile, WaterModelInfo pWaterModel, HashSet<string> pExcludeList = null)
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            // The registry info is only tested for null here, but a missing registry still makes
            // the read fail even though the model is passed in.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (pWaterModel == null) return false;

            // Pipes are found through this dictionary once per group, while valves and pumps are
            // searched one by one inside AddVertexPoints.
            Dictionary<string, Pipe> pPipeDict = pWaterModel.GetPipeDictionary(false);

            // Any exception while reading or parsing returns false, but groups already handed to
            // AddVertexPoints before the failure stay applied to the model.
            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string s;
                    // flag turns true after the [VERTICES] header; firstToken holds the link ID of
                    // the group being collected and pVertixList holds its points.
                    bool flag = false;
                    string firstToken = "";
                    List<Vertix> pVertixList = new List<Vertix>();

                    while ((s = pReader.ReadLine()) != null)
                    {
                        s = s.Trim();

                        // Blank line
                        if (s.Length < 1)
                        {
                            continue;
                        }

                        // This test comes before the header check, so the header line itself is
                        // never parsed as a vertex row.
                        if (flag)
                        {
                            // Comment line
                            if (s.Contains(";"))
                            {
                                // Any line containing a semicolon anywhere is skipped whole,
                                // including a data row that ends with a comment.
                                continue;
                            }

                            // Vertices ended
                            if (s.Contains("["))
                            {
                                // The next section header closes the vertices section: the group
                                // in progress is handed over here, then reading stops, so no later
                                // section is scanned.
                                if (!string.IsNullOrEmpty(firstToken) && pVertixList.Count > 0)
                                {
                                    if (pExcludeList == null || !pExcludeList.Contains(firstToken))
                                        AddVertexPoints(firstToken, pVertixList, pWaterModel, pPipeDict);
                                }
                                break;
                            }

                            // Rows are read as tab-separated ID, X and Y; Z is set to 0 for every
                            // vertex.
                            string id = StringHandling.GetFirstToken(s, "\t");
                            // firstToken is empty on the first data row, so that row starts the
                            // first group.
                            if (string.IsNullOrEmpty(firstToken))
                            {
                                firstToken = id;
                                pVertixList = new List<Vertix>();
                            }

                            s = StringHandling.TrimFirstToken(s, "\t");
                            double x = StringHandling.Str2Dbl(StringHandling.GetFirstToken(s, "\t"));
                            s = StringHandling.TrimFirstToken(s, "\t");
                            double y = StringHandling.Str2Dbl(StringHandling.GetFirstToken(s, "\t"));

                            // A change of ID flushes the finished group and starts a new one with
                            // this row's point. Example: rows P1 10 20, P1 11 21, P2 5 6, then
                            // [END] give P1 two points when the P2 row arrives and P2 one point at
                            // [END]. Rows for one link must be adjacent; a link whose rows appear
                            // again later ends up with only the later run.
                            if (firstToken != id)
                            {
                                if (pExcludeList == null || !pExcludeList.Contains(firstToken))
                                    AddVertexPoints(firstToken, pVertixList, pWaterModel, pPipeDict);

                                pVertixList = new List<Vertix>();
                                pVertixList.Add(new Vertix(x, y, 0));
                            }
                            else
                                pVertixList.Add(new Vertix(x, y, 0));

                            firstToken = id;

                        }
                        // Matching is case-insensitive, and the header may appear anywhere on the
                        // trimmed line.
                        if (s.ToUpper().Contains("[VERTICES]"))
                        {
                            flag = true;
                        }
                    }

                }
                // True is returned even when the file holds no [VERTICES] section at all.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Works on the current water model from ModelService. It returns false when the file is
        /// missing, when the asset registry is missing or is not a water registry, or when no model
        /// is loaded.
        /// </summary>
        public static bool ReadVertixSection(string sFile, HashSet<string> pExcludeList = null)
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null || !pRegInfo.IsWater()) return false;

            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null) return false;

            return ReadVertixSection(sFile, pWaterModel, pExcludeList);

        }
        #endregion


        #region SWMM Model
        /// <summary>
        /// Builds a SWMM model with one conduit per pipe asset and a junction at each conduit end,
        /// writes it to sInpFile and makes it the current SWMM model. rSearchDistance is the buffer
        /// radius used to find junction features at pipe ends. The offsets are set on every
        /// conduit, and rJunctionMaxDepth is passed to every AddJunction call. Returns false after
        /// showing a message when a layer or field is missing, the pipe list is empty or the export
        /// fails.
        /// </summary>
        public static async Task<bool> CreateSWMMModelFromPipeLayerAsync(string sInpFile, Raster pRaster, double rDemand = 50.0,
                                                                    double rSearchDistance = 5.0, double rFromOffset = 0.0,
                                                                    double rToOffset = 0.0, double rJunctionMaxDepth = 5.0)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.");
                return false;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, pRegInfo.GetPipeLayerMappingInfo().IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.");
                return false;
            }

            ServiceModule.ShowMsg("Retrieving pipe data...");

            List<RehabAssetInfo> pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "");
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not create digital twin.  Pipe layer is empty.");
                return false;
            }

            // Find junction asset layer and selection
            FeatureLayer pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
            if (pJunctionLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction/manhole layer.");
                return false;
            }

            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, pRegInfo.LayerMappingInfo(0).IDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.");
                return false;
            }

            // When junctions are selected, pipe end points are matched against the selection first
            // and against the whole layer only as a fallback.
            Selection pJunctionSelection = null;
            if (await LayerWrapper.HasSelection(pJunctionLayer))
            {
                Selection pSelection = await LayerWrapper.GetSelection(pJunctionLayer);
                pJunctionSelection = pSelection;
            }


            // Create SWMM model info object
            SWMMModelInfo pModelInfo = new SWMMModelInfo();
            Inflow pInflows = null;
            // Pattern "1" holds 24 hourly values, and the dry-weather flow refers to it through
            // Pat1. When rDemand is zero or less, both stay null and every AddJunction call gets
            // null inflows.
            if (rDemand > 0)
            {
                pModelInfo.Patterns = new List<Pattern>();
                pModelInfo.Patterns.Add(new Pattern()
                {
                    AssetId = "1",
                    Type = PatternFormat.HOURLY,
                    Values = new float[24] { 0.0151f, 0.01373f, 0.01812f, 0.01098f, 0.01098f, 0.01922f, 0.02773f, 0.03789f, 0.03515f, 0.03982f, 0.02059f, 0.02471f,
                        0.03021f, 0.03789f, 0.0335f, 0.03158f, 0.03954f, 0.02114f, 0.02801f, 0.0368f, 0.02911f, 0.02334f, 0.02499f, 0.02718f }
                });

                pInflows = new Inflow();
                pInflows.DWFs = new List<DWF>();
                pInflows.DWFs.Add(new DWF()
                {
                    Base = rDemand,
                    Pollut = "FLOW",
                    Pat1 = "1"
                });
            }

            pModelInfo.Junctions = new List<Junction>();
            pModelInfo.Conduits = new List<Conduit>();

            // One Random instance serves all generated junction IDs and conduit ID suffixes in
            // this run.
            Random pRandom = new Random();
            double rRasterWidth = 0.0;
            double rRasterHeight = 0.0;

            ServiceModule.ShowMsg("Creating digital twin...");

            await QueuedTask.Run(async () =>
            {

                // Raster size is read once per run and passed to every elevation lookup.
                if (pRaster != null)
                {
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (RehabAssetInfo pAssetInfo in pAssetList)
                {
                    List<MapPoint> pPts = (List<MapPoint>)pAssetInfo.Points;
                    // Pipes with fewer than two points have no distinct ends and are skipped
                    // without a message.
                    if (pPts.Count < 2) continue;

                    RowCursor pRowCursor = null;
                    Feature pFeature = null;
                    string sFromID = "";
                    string sToID = "";
                    MapPoint fromPt = pPts[0];
                    MapPoint toPt = pPts[pPts.Count - 1];
                    // 100.0 is the elevation used for both ends when no raster is given.
                    double rFromElv = 100.0;
                    double rToElv = 100.0;
                    if (pRaster != null)
                    {
                        rFromElv = CyneTra.AssetModule.GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight, 0);
                        rToElv = CyneTra.AssetModule.GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight, 0);
                    }

                    // Buffers of rSearchDistance around each end point are the search areas for
                    // junction features.
                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDistance);
                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDistance);
                    double rDmd = rDemand;

                    // Both values were checked before the loop, so this block runs for every pipe
                    // with at least two points, and conduits are only added inside it.
                    if (pJunctionLayer != null && nJunctionIDField > -1)
                    {
                        if (pJunctionSelection != null)
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionSelection, pFromBuffer, SpatialRelationship.Intersects);
                        }
                        else
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects);
                        }

                        if (pRowCursor != null)
                        {
                            // Only the first intersecting feature is used; when several junctions
                            // fall within the buffer, the cursor's order decides which one.
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }

                        // Try search the junction layer in case the starting point is a non-junction point
                        if (string.IsNullOrEmpty(sFromID) && pJunctionSelection != null)
                        {
                            pRowCursor?.Dispose();
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sFromID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }

                        // Search in already created junctions
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            // Coordinates must match exactly, with no tolerance, to reuse a
                            // junction already created for an earlier pipe.
                            Junction fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if (fromJct != null) sFromID = fromJct.AssetId;
                        }

                        // Pipe has no starting node. Insert one.
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            // The random suffix ranges over 0 to 999999 and is drawn again while
                            // an existing junction has that id.
                            do { sFromID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);

                            // The warning carries the conduit's asset ID and the FromNodeId field
                            // at warning level 1, so the inserted node can be traced back to its
                            // pipe.
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Conduit";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAssetInfo.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";

                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // The from-node cursor is released before the to-node search reuses the
                        // variable. The end point then goes through the same steps: selection or
                        // layer search, whole-layer fallback, exact coordinate match and random
                        // ID.
                        pRowCursor?.Dispose();
                        pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects);
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sToID))
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }

                        // Try search the junction layer in case the ending point is a non-junction point
                        if (string.IsNullOrEmpty(sToID) && pJunctionSelection != null)
                        {
                            pRowCursor?.Dispose();
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sToID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        // This fallback passes null instead of pInflows, unlike
                                        // the other AddJunction calls.
                                        AddJunction(pModelInfo, toPt, sToID, rToElv, null, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }

                        // Search in already created junctions
                        if (string.IsNullOrEmpty(sToID))
                        {
                            Junction toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (toJct != null) sToID = toJct.AssetId;
                        }

                        // Pipe has no ending node. Insert one.
                        if (string.IsNullOrEmpty(sToID))
                        {
                            do { sToID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);

                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Conduit";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAssetInfo.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";

                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // Diameter is divided by 12 and rounded to two places, and the result
                        // becomes the circular section's G1; for example, 24 gives 2.0. Zero or
                        // negative results fall back to 0.5, and a warning is shown.
                        double rDiameter = Math.Round(pAssetInfo.Diameter / 12, 2);
                        if (rDiameter <= 0.0)
                        {
                            rDiameter = 0.5;

                            MsgInfo pPipeMsgInfo = new MsgInfo();
                            pPipeMsgInfo.IsValidation = true;
                            pPipeMsgInfo.ValidationCategory = "Asset";
                            pPipeMsgInfo.Table = "Conduit";
                            pPipeMsgInfo.WarningLevel = "1";
                            pPipeMsgInfo.AssetID = pAssetInfo.AssetID;
                            pPipeMsgInfo.Field = "Diameter";
                            pPipeMsgInfo.Description = "This pipe has invalid diameter. Value 0.5 is assumed.";

                            ServiceModule.ShowMsg(pPipeMsgInfo);
                        }

                        string sPipeID = pAssetInfo.AssetID;
                        // A pipe asset ID already used by a conduit in this run gets an underscore
                        // and a random number from 0 to 99 appended, so P7 might become P7_42, and
                        // a warning records the new ID.
                        Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                        if (pPipe != null)
                        {
                            sPipeID = sPipeID + "_" + pRandom.Next(100).ToString();
                            MsgInfo pPipeMsgInfo = new MsgInfo();
                            pPipeMsgInfo.IsValidation = true;
                            pPipeMsgInfo.ValidationCategory = "Asset";
                            pPipeMsgInfo.Table = "Conduit";
                            pPipeMsgInfo.WarningLevel = "1";
                            pPipeMsgInfo.AssetID = pAssetInfo.AssetID;
                            pPipeMsgInfo.Field = "AssetID";
                            pPipeMsgInfo.Description = "This pipe has duplicate ID. A new ID '" + sPipeID + "' has been assigned.";

                            ServiceModule.ShowMsg(pPipeMsgInfo);
                        }

                        // Length is rounded to two decimals, and roughness is fixed at 0.013 for
                        // every conduit.
                        Conduit pipe = new Conduit()
                        {
                            AssetId = sPipeID,
                            FromNodeId = sFromID,
                            ToNodeId = sToID,
                            Length = Math.Round(pAssetInfo.Length, 2),
                            InletOffset = rFromOffset,
                            OutletOffset = rToOffset,
                            Roughness = 0.013,
                        };

                        pipe.XSection = new XSection();
                        pipe.XSection.Shape = XsectType.CIRCULAR;
                        pipe.XSection.G1 = rDiameter;
                        // Vertices come from the pipe's full point list as converted by
                        // GISTools.GetVertixPoints.
                        pipe.Points = CyneTra.AssetModule.GISTools.GetVertixPoints((List<MapPoint>)pAssetInfo.Points);
                        pModelInfo.Conduits.Add(pipe);
                    }

                    // The cursor from the last search is disposed at the end of every pipe that
                    // reaches this point.
                    pRowCursor?.Dispose();
                    if (pRowCursor != null) pRowCursor = null;
                    if (pFeature != null) pFeature = null;
                }
            });


            // Create model file on main thread
            string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();

            // Export starts only after the queued task has been awaited, so the model it writes
            // holds every junction and conduit built above.
            if (!pModelInfo.ExportInpFile(sInpFile, sPrjLoc))
            {
                ServiceModule.ShowMsg("Could not create digital twin input file.");
                return false;
            }

            // The model and its path are stored only after a successful export, so a failed export
            // leaves the previous SWMM model in place.
            ModelService.GetInstance().SWMMModelInfo = pModelInfo;
            AssetService.GetInstance().SetModelPath(sInpFile);

            return true;
        }

        #endregion
    }
}
