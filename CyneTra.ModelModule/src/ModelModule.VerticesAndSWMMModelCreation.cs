/*
 * Loads link vertex coordinates from the [VERTICES] section of a model input file into an
 * in-memory water model, and builds a SWMM sewer model from the GIS pipe and junction layers. The
 * reader streams the file line by line and groups consecutive rows by link ID. It hands each
 * finished group to AddVertexPoints, which matches the ID against pipes, then valves, then pumps.
 * The shorter ReadVertixSection overload takes the current model from ModelService and requires a
 * water asset registry. The SWMM builder reads pipe geometry and ties each pipe end to a junction
 * found near it, or creates one. It then adds conduits, exports the .inp file, and only after that
 * publishes the model and its path to the services.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using CyneTra.Application;
using CyneTra.Core.Water;
using Pump = CyneTra.Core.Water.Pump;
using TelraTec.Model;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using ArcGIS.Core.Data.Raster;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneTra.ModelModule
{
    public partial class ModelModule :IModule
    {
        /// <summary>
        /// Sets the vertex list of the link whose ID is sAssetID to a new list filled from pPoints,
        /// so later changes to the caller's list do not reach the link. Pipes are found through the
        /// prebuilt dictionary, while valves and pumps are scanned and the first match wins. An ID
        /// that matches none of the three is ignored, so vertex rows for unknown links have no
        /// effect.
        /// </summary>
        private static void AddVertexPoints(string sAssetID, List<Vertix> pPoints, WaterModelInfo pWaterModel, Dictionary<string, Pipe> pPipeDict)
        {
            if (pWaterModel == null) return;

            // Pipes take precedence: if a pipe and a valve share an ID, only the pipe receives the
            // points.
            if (pPipeDict.ContainsKey(sAssetID))
            {
                Pipe pPipe = pPipeDict[sAssetID];
                pPipe.Points = new List<Vertix>();
                pPipe.Points.AddRange(pPoints);
            }
            else
            {
                Valve pValve = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
                if(pValve!=null)
                {
                    pValve.Points = new List<Vertix>();
                    pValve.Points.AddRange(pPoints);
                }
                else
                {
                    Pump pPump = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                    if(pPump!=null)
                    {
                        pPump.Points = new List<Vertix>();
                        pPump.Points.AddRange(pPoints);
                    }
                }
            }
        }
       /// <summary>
       /// Parses the [VERTICES] section of sFile and assigns the points to matching links of
       /// pWaterModel, skipping IDs in pExcludeList. Returns false when the file is missing, the
       /// asset registry or model is null, or reading throws. Otherwise it returns true, including
       /// when the file has no [VERTICES] section. Points assigned before an exception stay on the
       /// model.
       /// </summary>
       public static bool ReadVertixSection(string sFile,WaterModelInfo pWaterModel,  HashSet<string> pExcludeList=null)
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            // The registry is only checked for null here; this overload uses nothing else from it.
            AssetRegInfo pMappingInfo = AssetService.GetInstance().AssetRegInfo;
            if (pMappingInfo == null) return false;

            
            if (pWaterModel == null) return false;

            // Built once so that each flush finds pipes by ID without scanning the pipe list.
            Dictionary<string, Pipe> pPipeDict = pWaterModel.GetPipeDictionary(false);
            
            try
            {

                //[VERTICES]
                //; Link	X-Coord	            Y-Coord
                //201530832069	4406105.78	    2859305.67
                //201530832073	4405776.96	    2859305.67
                //; 201530831879TD03	4405943.77	2859626.54
                //201530832105	        4405776.96	2859305.67
                //201530832105	        4405776.96	2859214.93
                //201530832105	        4405071.94	2858839.71
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sLine;
                    // Stays false until the section header is seen, so every row before [VERTICES]
                    // is ignored.
                    bool bStarted = false;
                    // sPrevAssetID and pPoints hold the link currently being collected. They are
                    // flushed to the model when a row with a different ID arrives or when the next
                    // section header appears.
                    string sPrevAssetID = "";
                    List<Vertix> pPoints = new List<Vertix>();
                    while ((sLine = pReader.ReadLine()) != null)
                    {
                        // Trimming first means indented rows and whitespace-only lines are handled
                        // the same as clean ones; empty lines are then skipped.
                        sLine = sLine.Trim();
                        if (sLine.Length < 1) continue;

                        if (bStarted)
                        {
                            // Any line containing a semicolon is dropped whole, so a commented-out
                            // row adds no point.
                            if (sLine.Contains(";")) continue;
                            // A bracket starts the next section: the pending link is flushed and
                            // reading stops, so only the first [VERTICES] section is used.
                            if (sLine.Contains("["))
                            {
                                if (!string.IsNullOrEmpty(sPrevAssetID) && pPoints.Count>0)
                                {
                                    if (pExcludeList == null || !pExcludeList.Contains(sPrevAssetID))   AddVertexPoints(sPrevAssetID, pPoints, pWaterModel, pPipeDict);
                                }
                                break;
                            }
                            // Each row is read as ID, X, Y; tokens are taken from the front and
                            // trimmed off in turn.
                            string sAssetID = StringHandling.GetFirstToken(sLine);
                            // On the first data row there is no previous link yet, so the current
                            // ID becomes the one being collected and the following comparison
                            // treats the row as a continuation.
                            if (string.IsNullOrEmpty(sPrevAssetID))
                            {
                                sPrevAssetID = sAssetID;
                                pPoints = new List<Vertix>();
                            }
                            sLine = StringHandling.TrimFirstToken(sLine);
                            double rX = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                            sLine = StringHandling.TrimFirstToken(sLine);
                            double rY = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine));
                            // Rows for one link are expected to be contiguous: a change of ID
                            // flushes the previous link and starts a new list with this row's
                            // point. AddVertexPoints replaces rather than appends, so rows A, A,
                            // B, A followed by a section header leave A with one point. A's two
                            // points are replaced when its second run is flushed, and B gets one
                            // point.
                            if (sPrevAssetID != sAssetID)
                            {
                                // Exclusion is checked at flush time, so points of an excluded
                                // link are still collected but never assigned.
                                if (pExcludeList == null || !pExcludeList.Contains(sPrevAssetID)) AddVertexPoints(sPrevAssetID, pPoints, pWaterModel, pPipeDict);
                                pPoints = new List<Vertix>();
                                pPoints.Add(new Vertix(rX,rY));
                            }
                            else
                            {
                                pPoints.Add(new Vertix(rX, rY));
                            }
                            sPrevAssetID = sAssetID;                           
                        }

                        // Runs after the data block, so the header line itself only switches
                        // parsing on. ToUpper makes the match case-insensitive, for example
                        // [vertices].
                        if (sLine.ToUpper().Contains("[VERTICES]"))
                        {
                            bStarted = true;                           
                        }
                    }
                }
                // Reaching the end of the file without an exception counts as success whether or
                // not any points were assigned.
                return true;
            }
            catch (Exception)
            {
                // Any parse or I/O exception is swallowed and reported only through the false
                // result.
                return false;
            }

        }




 

        /// <summary>
        /// Targets the model held by ModelService. Returns false unless the file exists, the asset
        /// registry exists and reports a water network, and a current model is loaded; otherwise it
        /// delegates to the overload above.
        /// </summary>
        public static bool ReadVertixSection(string sFile, HashSet<string> pExcludeList = null)
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            AssetRegInfo pMappingInfo = AssetService.GetInstance().AssetRegInfo;
            if (pMappingInfo ==null || !pMappingInfo.IsWater()) return false;


            var pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null) return false;

            return ReadVertixSection(sFile, pWaterModel, pExcludeList);
        }

   

            /// <summary>
            /// Builds a SWMM model from the pipes read from the pipe layer, writes it to sInpFile
            /// and makes it the current SWMM model. rDemand is the base dry-weather flow, with no
            /// inflow created when it is zero or less. rSearchDistance is the buffer radius used to
            /// find a junction at each pipe end. The offsets go to every conduit, and
            /// rJunctionMaxDepth to every AddJunction call. Each early failure shows a message and
            /// returns false.
            /// </summary>
            public static async Task<bool> CreateSWMMModelFromPipeLayerAsync(string sInpFile, Raster pRaster, double rDemand = 50, double rSearchDistance = 5, double rFromOffset = 0, double rToOffset = 0, double rJunctionMaxDepth = 5)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

                FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();

                if (pActiveAssetLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }
                // A negative index means the mapped pipe ID field is not on the layer.
                int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, pRegInfo.GetPipeLayerMappingInfo().IDField);
                if (nAssetIDField < 0)
                {

                    ServiceModule.ShowMsg("Could not find the pipe asset ID field.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }

                ServiceModule.ShowMsg("Retrieving pipe data...");
                // Pipe geometry, length and diameter all come from this list; a null or empty
                // result stops the build before any model object is created.
                List<RehabAssetInfo> pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "", true, true);
                if (pAssetList == null || pAssetList.Count < 1)
                {
                    ServiceModule.ShowMsg("Could not create digital twin.  Pipe layer is empty.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }

            
                FeatureLayer pJunctionLayer = AssetModule.AssetModule.GetAssetLayer((int)Core.Common.WaterAssetType.Junction);
                if (pJunctionLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find the junction/manhole layer.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }
                // The junction ID field index is reused to read each matched feature's ID during
                // the endpoint searches.
                int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, pRegInfo.LayerMappingInfo((int)Core.Common.WaterAssetType.Junction).IDField);
                if (nJunctionIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find the junction asset ID field.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }

                // When junctions are selected on the map, start-point searches look in the
                // selection first. A null selection means searching the whole layer.
                Selection pJunctionSelection = null;
                if (await LayerWrapper.HasSelection(pJunctionLayer)) pJunctionSelection = await LayerWrapper.GetSelection(pJunctionLayer);

                SWMMModelInfo pModelInfo = new SWMMModelInfo();
                Inflow pInflows = null;
                // The pattern and inflow exist only when a demand is requested; otherwise pInflows
                // stays null and null is passed to AddJunction.
                if (rDemand > 0)
                {
                    pModelInfo.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();
                    // Hourly pattern "1" holds 24 multipliers, one per hour, and the DWF below
                    // refers to it through Pat1.
                    pModelInfo.Patterns.Add(new CyneTra.Editor.SWMM.Pattern()
                    {
                        AssetId = "1",
                        Type = PatternFormat.Hourly,
                        Values = new float[] { (float)0.0151, (float)0.01373, (float)0.01812, (float)0.01098, (float)0.01098, (float)0.01922, (float)0.02773, (float)0.03789, (float)0.03515,
                                               (float)0.03982, (float)0.02059, (float)0.02471, (float)0.03021, (float)0.03789, (float)0.0335, (float)0.03158, (float)0.03954, (float)0.02114, (float)0.02801, (float)0.0368,
                                               (float)0.02911, (float)0.02334, (float)0.02499, (float)0.02718}
                    });
                    // The same Inflow object, with base rDemand on the FLOW constituent, is passed
                    // to each AddJunction call below that uses pInflows.
                    pInflows = new Inflow();
                    pInflows.DWFs = new List<DWF>();
                    pInflows.DWFs.Add(new DWF() { Base = rDemand, Pollut = "FLOW", Pat1 = "1" });

                }

                pModelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();
                pModelInfo.Conduits = new List<Conduit>();

                // Used only to make up junction IDs and suffixes for duplicate pipe IDs.
                Random pRandom = new Random();

                double rRasterWidth = 0;
                double rRasterHeight = 0;
                ServiceModule.ShowMsg("Creating digital twin...");
                // Geodatabase and raster calls in ArcGIS Pro must run on the main CIM thread, so
                // the whole build loop runs inside QueuedTask.Run.
                await QueuedTask.Run(async () =>
                {

                    if (pRaster != null)
                    {
                        // Raster size is read once and reused for every elevation lookup.
                        rRasterWidth = pRaster.GetWidth();
                        rRasterHeight = pRaster.GetHeight();
                    }


                    foreach (RehabAssetInfo pAsset in pAssetList)
                    {
                        // Points is cast through object to a MapPoint list. Pipes with fewer than
                        // two points are skipped and produce no conduit or junction; otherwise the
                        // first and last points are the start and end.
                        List<MapPoint> pPts = (List<MapPoint>)(object)pAsset.Points;
                        if (pPts.Count < 2)
                        {
                            continue;
                        }

                        RowCursor pRowCursor = null;
                        Feature pFeature = null;
                        string sFromID = "";
                        string sToID = "";
                        MapPoint fromPt = pPts[0];
                        MapPoint toPt = pPts[pPts.Count - 1];
                        // Without a raster both ends keep elevation 100.
                        double rFromElv = 100;
                        double rToElv = 100;
                        if (pRaster != null)
                        {
                            rFromElv = GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                            rToElv = GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                        }
                        // Buffer distance is in the units of the point's spatial reference; the
                        // buffers are the areas searched for junctions at each end.
                        Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDistance);
                        Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDistance);

                        double rDmd = rDemand;
                        if (pJunctionLayer != null && nJunctionIDField > -1)
                        {
                            // if selected searches selection first, if not found searches the layer

                            // FROM POINT => JUNCTION

                            if (pJunctionSelection != null) pRowCursor = await LayerWrapper.Search(pJunctionSelection, pFromBuffer);
                            else pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer);
                            // Only the first feature the cursor returns is used, even when several
                            // junctions fall inside the buffer.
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
                            // Retries against the whole layer when the selection had no usable
                            // junction near the start point.
                            if (string.IsNullOrEmpty(sFromID) && pJunctionSelection != null)
                            {
                                pRowCursor?.Dispose();
                                pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer);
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
                            // With no layer match, a junction already in the model at exactly the
                            // same X and Y is reused, such as one added for an earlier pipe
                            // sharing this end. The comparison is exact, so points that differ by
                            // any amount do not match.
                            if (string.IsNullOrEmpty(sFromID))
                            {
                                var pExistingNode = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                                if (pExistingNode != null) sFromID = pExistingNode.AssetId;
                            }
                            if (string.IsNullOrEmpty(sFromID))
                            {
                                // Makes IDs such as "JCT48213" from a number in 0 to 999999,
                                // retrying until no junction in the model has that ID. The new
                                // junction is reported as a validation warning on the conduit's
                                // FromNodeId.
                                do { sFromID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                                AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                                MsgInfo pMsgInfo = new MsgInfo();
                                pMsgInfo.IsValidation = true;
                                pMsgInfo.ValidationCategory = "Asset";
                                pMsgInfo.Table = "Conduit";
                                pMsgInfo.WarningLevel = "1";
                                pMsgInfo.AssetID = pAsset.AssetID;
                                pMsgInfo.Field = "FromNodeId";
                                pMsgInfo.Description = $"Could not find starting node ID. A new junction has been inserted.";
                                ServiceModule.ShowMsg(pMsgInfo);
                            }

                            // TO POINT => JUNCTION

                            pRowCursor?.Dispose();
                            // The end point is first searched in the whole junction layer, not in
                            // the selection.
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer);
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
                            if (string.IsNullOrEmpty(sToID) && pJunctionSelection != null)
                            {
                                pRowCursor?.Dispose();
                                pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer);
                                if (pRowCursor != null)
                                {
                                    if (pRowCursor.MoveNext())
                                    {
                                        pFeature = (Feature)pRowCursor.Current;
                                        sToID = (string)pFeature[nJunctionIDField];
                                        if (!string.IsNullOrEmpty(sToID))
                                        {
                                            AddJunction(pModelInfo, toPt, sToID, rToElv, null, rJunctionMaxDepth);
                                        }
                                    }
                                }
                            }
                            // Same exact-coordinate reuse as for the start point, so two pipes
                            // meeting at one vertex share a node.
                            if (string.IsNullOrEmpty(sToID))
                            {
                                var pExistingNode = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                                if (pExistingNode != null) sToID = pExistingNode.AssetId;
                            }
                            if (string.IsNullOrEmpty(sToID))
                            {
                                // Same ID generation as for the start point; the warning is raised
                                // on the conduit's ToNodeId.
                                do { sToID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                                AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);
                                MsgInfo pMsgInfo = new MsgInfo();
                                pMsgInfo.IsValidation = true;
                                pMsgInfo.ValidationCategory = "Asset";
                                pMsgInfo.Table = "Conduit";
                                pMsgInfo.WarningLevel = "1";
                                pMsgInfo.AssetID = pAsset.AssetID;
                                pMsgInfo.Field = "ToNodeId";
                                pMsgInfo.Description = $"Could not find end node ID. A new junction has been inserted.";
                                ServiceModule.ShowMsg(pMsgInfo);
                            }
                            // Diameter is divided by 12 and rounded to two decimals, so 8 becomes
                            // 0.67. A result of zero or less is replaced by 0.5 and reported.
                            double rDiameter = Math.Round(pAsset.Diameter / 12, 2);
                            if (rDiameter <= 0)
                            {
                                rDiameter = 0.5;
                                MsgInfo pPipeMsgInfo = new MsgInfo();
                                pPipeMsgInfo.IsValidation = true;
                                pPipeMsgInfo.ValidationCategory = "Asset";
                                pPipeMsgInfo.Table = "Conduit";
                                pPipeMsgInfo.WarningLevel = "1";
                                pPipeMsgInfo.AssetID = pAsset.AssetID;
                                pPipeMsgInfo.Field = "Diameter";
                                pPipeMsgInfo.Description = $"This pipe has invalid diameter. Value 0.5 is assumed.";
                                ServiceModule.ShowMsg(pPipeMsgInfo);
                            }
                            string sPipeID = pAsset.AssetID;
                            // If a conduit already carries this asset ID, the new one gets "_"
                            // plus a number from 0 to 99, so "P100" becomes "P100_42", and a
                            // warning is shown.
                            Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pAsset.AssetID);
                            if (pPipe != null)
                            {
                                sPipeID = sPipeID + "_" + pRandom.Next(100).ToString();
                                MsgInfo pPipeMsgInfo = new MsgInfo();
                                pPipeMsgInfo.IsValidation = true;
                                pPipeMsgInfo.ValidationCategory = "Asset";
                                pPipeMsgInfo.Table = "Conduit";
                                pPipeMsgInfo.WarningLevel = "1";
                                pPipeMsgInfo.AssetID = pAsset.AssetID;
                                pPipeMsgInfo.Field = "AssetID";
                                pPipeMsgInfo.Description = $"This pipe has duplicate ID. A new ID '{sPipeID}' has been assigned.";
                                ServiceModule.ShowMsg(pPipeMsgInfo);
                            }
                            Conduit pipe = new Conduit();
                            pipe.AssetId = sPipeID;
                            pipe.FromNodeId = sFromID;
                            pipe.ToNodeId = sToID;
                            // Length comes from the asset record rather than from the point
                            // geometry, rounded to two decimals.
                            pipe.Length = Math.Round(pAsset.Length, 2);
                            pipe.InletOffset = rFromOffset;
                            pipe.OutletOffset = rToOffset;

                            // SWMM reads conduit roughness as Manning's n. For a CIRCULAR cross
                            // section the first geometry value G1 is the full diameter.
                            pipe.Roughness = 0.013;
                            pipe.XSection = new CyneTra.Editor.SWMM.XSection();
                            pipe.XSection.Shape = XsectType.CIRCULAR;
                            pipe.XSection.G1 = rDiameter;
                            // The conduit keeps the pipe's full vertex list, converted from the
                            // same MapPoint list used for the endpoints.
                            pipe.Points = GISTools.GetVertixPoints((List<MapPoint>)(object)pAsset.Points);
                            pModelInfo.Conduits.Add(pipe);
                        }

                        // Disposed after each pipe so that no cursor stays open into the next
                        // search.
                        pRowCursor?.Dispose();
                        pRowCursor = null;
                        pFeature = null;
                    }
                });
                // The export is given the project location. On failure nothing is published to the
                // services and false is returned.
                string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();
                if (!pModelInfo.ExportInpFile(sInpFile, sPrjLoc, false, null, null, null))
                {
                    ServiceModule.ShowMsg("Could not create digital twin input file.", CyneTra.Core.Common.MessageCategory.Exclamation);
                    return false;
                }
                // Only after a successful export does the model become the current SWMM model and
                // its file the asset service's model path.
                ModelService.GetInstance().SWMMModelInfo = pModelInfo;

                AssetService.GetInstance().SetModelPath(sInpFile);

                return true;
            }

        }
    }
