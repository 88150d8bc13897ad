/*
 * Static helpers for UDF flushing: zone and sequence dialogs, hydrant and valve lookups on the
 * map, a modified model copy for each sequence, a hydraulic engine run, and result layers. A run
 * goes from RunSequenceAsync through the hydrant pipe lookup and SplitSequencePipesAsync on a
 * cloned model, then GetClosedPipeList, then RunSequenceModel. That last step exports the clone,
 * solves at the sequence start time and writes the results onto the sequence.
 * PopulateSequenceGISData turns those results into layer rows. Valve state accumulates across a
 * zone's sequences and is replayed by GetClosedValves.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;

using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Constants;
using CyneTra.Core.Geometry;
using CyneTra.Core.UDF;
using CyneTra.Application;
using CyneTra.Core.Water;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Utl;
using CyneTra.AssetModule.Attribute;
using ArcGIS.Desktop.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public class UDFUtl
    {

        #region Manage UDF Zone

        /// <summary>
        /// Creates default UDF options on the registry when none exist, so the dialog always has an
        /// object to edit. As an async void method it cannot be awaited by its callers.
        /// </summary>
        public static async void LuanchUDFOptons()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return; 
            if (pRegInfo.UDFOptions == null)
                pRegInfo.UDFOptions = new UDFOptions();

            frmUDFOptions frm = new frmUDFOptions();
            if (await frm.InitAsync(pRegInfo))
                frm.ShowDialog();
        }

        /// <summary>
        /// Resolves the zone by name. An unknown name does nothing, with no message.
        /// </summary>
        public static void EditUDFZone(string sName, bool bClone = false, string sActiveSeq = "")
        {
            UDFZoneInfo pZoneInfo = AssetService.GetInstance().GetUDFZoneInfo(sName);
            if (pZoneInfo == null) return;

            EditUDFZone(pZoneInfo, bClone, sActiveSeq);            
        }

        /// <summary>
        /// Opens the print-range dialog for a zone that has at least one sequence. The dialog is
        /// preset to the registry's active sequence and to the full range from 1 to Count. Any
        /// exception is shown as an error message instead of being thrown.
        /// </summary>
        public static async void FlushBook(string sName)
        {
            try
            {
                UDFZoneInfo pZoneInfo = AssetService.GetInstance().GetUDFZoneInfo(sName);
                if (pZoneInfo == null) return;

                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;


                UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
                if (pUDFOptions == null) return;


                if (pZoneInfo != null && pZoneInfo.Sequences != null && pZoneInfo.Sequences.Count >= 1)
                {
                    string sActiveSeq = pRegInfo.UDFActiveSeq;
                    UDFSequencePrintRange pPrintRange = new UDFSequencePrintRange();
                    pPrintRange.Current = sActiveSeq;
                    // Range positions are 1-based, which matches the position test in
                    // GetPrintListAsync.
                    pPrintRange.Start = 1;
                    pPrintRange.End = pZoneInfo.Sequences.Count;
                    frmUDFPrintRange frmPrint = new frmUDFPrintRange();
                    frmPrint.m_pZoneInfo = pZoneInfo;
                    frmPrint.m_pUDFOptions = pUDFOptions;
                    if (!frmPrint.Init(pPrintRange)) return;
                    frmPrint.ShowDialog();
                    if (!frmPrint.m_bOK) return;
                
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }


        /// <summary>
        /// Redraws each sequence in range on the map, zooms to it, and exports a PNG named after
        /// the zone and sequence. Sequences whose export fails are dropped from the list. The range
        /// Start and End are 1-based positions in Sequences.
        /// </summary>
        public static async Task<List<UDFSequencePrint>> GetPrintListAsync(UDFZoneInfo pZoneInfo, UDFSequencePrintRange pPrintRange, bool bLandscape = false)
        {
            // The image folder is requested with true. An empty path ends the method with null
            // rather than an empty list, so callers must handle both.
            string sImagePath = AssetService.GetInstance().GetUDFImagePath(true);
            if (string.IsNullOrEmpty(sImagePath)) return null;

            int nTotal = pZoneInfo.Sequences.Count;
            List<UDFSequencePrint> vPrints = new List<UDFSequencePrint>();            
            // Current matches by sequence name, Range by 1-based position, and any other range
            // type prints every sequence. Example: Start 2 and End 3 over five sequences print
            // list indices 1 and 2.
            for (int i = 0; i < nTotal; i++)
            {
                UDFSequenceInfo pSeqInfo = pZoneInfo.Sequences[i];
                if (pSeqInfo == null) continue;
                if (pPrintRange.Type == SequencePrintRangeType.Current)
                {
                    if (pSeqInfo.Name != pPrintRange.Current) continue;
                }
                else if (pPrintRange.Type == SequencePrintRangeType.Range)
                {
                    if (i+1 < pPrintRange.Start) continue;
                    if (i+1 > pPrintRange.End) continue;
                }

                UDFSequencePrint pSeqPrint = new UDFSequencePrint(pSeqInfo);
                string sImageFile = "";
                // The file name is the zone name, an underscore and the sequence name, so one zone
                // and sequence always map to the same file in the image folder.
                sImageFile = Path.Combine(sImagePath, pZoneInfo.Name + "_" + pSeqInfo.Name + ".png");               
                
                // The map must show this sequence before the export, so the display command and
                // the zoom run first and in this order.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFDisplayHydraulicSequence, DataObject = pZoneInfo, ID = pSeqInfo.Name });
                await UDFMapping.ZoomSequence(pSeqInfo);
                
                // When an export fails, the sequence is left out of the list and the loop goes on
                // with the next one.
                if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, bLandscape)) continue;

                pSeqPrint.Image = sImageFile;
                vPrints.Add(pSeqPrint);
            }

            return vPrints;
        }

        /// <summary>
        /// Performs the same display, zoom and export steps as one iteration of GetPrintListAsync,
        /// and returns the export result.
        /// </summary>
        private static async Task<bool> PrintSequenceAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, string sImageFile, bool bLandscape)
        {
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFDisplayHydraulicSequence, DataObject = pZoneInfo, ID = pSeqInfo.Name });
            await UDFMapping.ZoomSequence(pSeqInfo);
            if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, bLandscape)) return false;
            return true;

        }

        /// <summary>
        /// When cloning, the zone is deep-copied through a JSON round trip, so the edit does not
        /// touch the source zone. Cancelling the name dialog or leaving the name empty aborts.
        /// </summary>
        public static void EditUDFZone(UDFZoneInfo pZoneInfo, bool bClone = false, string sActiveSeq = "")
        {
            if (pZoneInfo == null) return;

            if (bClone)
            {
                AssetNameInfo pNameInfo = new AssetNameInfo();
                frmCreateNewUDFZone frmCreate = new frmCreateNewUDFZone();
                if (!frmCreate.Init(pNameInfo)) return;
                frmCreate.ShowDialog();
                if (!frmCreate.m_bOK) return;

                if (string.IsNullOrEmpty(pNameInfo.Name)) return;

                // The JSON round trip builds a new object graph. The copy holds only what the
                // serializer writes and reads back.
                pZoneInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UDFZoneInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pZoneInfo));

                pZoneInfo.Name = pNameInfo.Name;
                pZoneInfo.Description = pNameInfo.Comment;
            }

            // Read after cloning, so for a clone this is already the new name, and the log entry
            // names the new zone.
            string sOldZone = pZoneInfo.Name;
            frmUDFZone frm = new frmUDFZone();
            if (!frm.Init(pZoneInfo, sActiveSeq)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;

            // After OK, temporary labels are cleared and the zone returned by the form is redrawn
            // at the sequence the form reports as active.
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFRemoveTemporayLabelSymobol });
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFDisplayHydraulicSequence, DataObject = frm.m_pUDFZoneInfo, ID = frm.m_sActiveSeq });


            Logger.AddLog(LogArea.UDF, LogAction.Edit, "UDF Zone", sOldZone, "Edit UDF Zone.");
        }

        /// <summary>
        /// The name dialog fills pNameInfo. Its name and comment seed a new sequence, which is
        /// added to the zone before the sequence editor opens. The optional parent only decides
        /// which window owns the dialogs.
        /// </summary>
        public static bool CreateNewSequence(UDFZoneInfo pZoneInfo, System.Windows.Forms.Form pParent = null)
        {
            frmCreateNewUDFSequence frm = new frmCreateNewUDFSequence();
            AssetNameInfo pNameInfo = new AssetNameInfo();
            if (!frm.Init(pNameInfo, pZoneInfo)) return false;
            if (pParent == null)
                frm.ShowDialog();
            else
                frm.ShowDialog(pParent);
            if (!frm.m_bOK) return false;

            UDFSequenceInfo pSeqInfo = new UDFSequenceInfo()
            {
                Name = pNameInfo.Name,
                Description = pNameInfo.Comment,
            };


            // AddSequence runs before EditUDFSequence, so the editor receives a sequence that
            // already belongs to the zone.
            pZoneInfo.AddSequence(pSeqInfo);

            if (!EditUDFSequence(pZoneInfo, pSeqInfo, pParent)) return false;

            Logger.AddLog(LogArea.UDF, LogAction.New, "UDF Sequence", pNameInfo.Name, "Create UDF Sequence.");
            return true;
        }

        public static bool EditUDFSequence(string sZone, string sSequence)
        {
            if (string.IsNullOrEmpty(sZone)) return false;
            UDFZoneInfo pInfo = AssetService.GetInstance().GetUDFZoneInfo(sZone);
            if (pInfo == null) return false;

            // An empty sequence name means a new sequence is created in the zone. Any other name
            // must match a sequence name exactly.
            if (string.IsNullOrEmpty(sSequence))
            {
                return CreateNewSequence(pInfo);
            }
            else
            {
                UDFSequenceInfo pSeqInfo = pInfo.Sequences.FirstOrDefault(p => p.Name == sSequence);
                if (pSeqInfo == null) return false;

                return EditUDFSequence(pInfo, pSeqInfo);
            }
        }

        /// <summary>
        /// Returns the dialog's OK flag. After OK the display command uses the registry's active
        /// sequence, which is not necessarily pSeqInfo, and that name is the one logged.
        /// </summary>
        public static bool EditUDFSequence(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, System.Windows.Forms.Form pParent = null)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            frmUDFSequence frm = new frmUDFSequence();
            if (!frm.Init(pZoneInfo, pSeqInfo)) return false;
            if (pParent != null)
                frm.ShowDialog(pParent);
            else
                frm.ShowDialog();

            if (frm.m_bOK)
            {
                string sActiveSeq = pAssetReginfo.UDFActiveSeq;
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFDisplayHydraulicSequence, DataObject = pZoneInfo, ID = sActiveSeq });
                Logger.AddLog(LogArea.UDF, LogAction.New, "UDF Sequence", sActiveSeq, "Edit UDF Sequence.");
            }
            return frm.m_bOK;
        }
        #endregion

        #region Flush Hydrant

        /// <summary>
        /// Looks the feature up by the configured hydrant ID field. It returns null when the layer,
        /// the field or the feature is missing. The first two cases show a message, and a missing
        /// feature does not.
        /// </summary>
        public static async Task<Feature> SelectHydrantByID(string sID, bool bZoom = false, bool bFlash = true)
        {
            FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
            if (pHydrantLayer == null)
            {
                ServiceModule.ShowMsg("The flushing hydrant layer is empty.", MessageCategory.Error);
                return null;
            }           
                  
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sHydrantIDFld = pRegInfo.GetUDFHydrantIDField();
            if (string.IsNullOrEmpty(sHydrantIDFld))
            {
                ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Error);
                return null;
            }

            Feature pFeature = await LayerWrapper.GetFeatureByID(pHydrantLayer, sHydrantIDFld, sID);
            if (pFeature == null) return null;

            // Zoom and flash run inside QueuedTask.Run, because ArcGIS Pro expects feature
            // geometry and MapView calls on its main CIM thread.
            await QueuedTask.Run(() =>
            {
                if(bZoom)
                    AssetModule.ZoomToGeometry(pFeature.GetShape());

                if (bFlash)
                    MapView.Active.FlashFeature(pHydrantLayer, pFeature.GetObjectID());
            });

            return pFeature;
        }

        /// <summary>
        /// Makes the same layer and field checks as SelectHydrantByID but returns only the
        /// geometry, with no zoom or flash. Callers treat null as no hydrant and report their own
        /// message.
        /// </summary>
        public static async Task<Geometry> GetHydrantGeometryAsync(string sHydrantID)
        {
            FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
            if (pHydrantLayer == null)
            {
                ServiceModule.ShowMsg("The flushing hydrant layer is empty.", MessageCategory.Error);
                return null;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sHydrantIDFld = pRegInfo.GetUDFHydrantIDField();
            if (string.IsNullOrEmpty(sHydrantIDFld))
            {
                ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Error);
                return null;
            }
           
            Geometry pHydrantGeo = await LayerWrapper.GetGeometryByID(pHydrantLayer, sHydrantIDFld, sHydrantID);
            return pHydrantGeo;
        }

        #endregion

        #region Valve

        /// <summary>
        /// Same steps as SelectHydrantByID, applied to the UDF valve layer and the valve ID field.
        /// </summary>
        public static async Task<Feature> SelectValveByID(string sID, bool bZoom = false, bool bFlash = true)
        {
            FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();

            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("The UDF valve layer is empty.", MessageCategory.Error);
                return null;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sValveIDFld = pRegInfo.GetUDFValveIDField();
            if (string.IsNullOrEmpty(sValveIDFld))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Error);
                return null;
            }

            Feature pFeature = await LayerWrapper.GetFeatureByID(pValveLayer, sValveIDFld, sID);
            if (pFeature == null) return null;

            await QueuedTask.Run(() =>
            {
                if (bZoom)
                    AssetModule.ZoomToGeometry(pFeature.GetShape());

                if (bFlash)
                    MapView.Active.FlashFeature(pValveLayer, pFeature.GetObjectID());
            });
            return pFeature;
        }

        /// <summary>
        /// The layer comes from the caller and is not checked here. Only the valve ID field is
        /// validated.
        /// </summary>
        public static async Task<ArcGIS.Core.Geometry.Geometry> GetValveGeometryAsync(FeatureLayer pValveLayer, string sValveID)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sVavleIDFld = pRegInfo.GetUDFValveIDField();
            if (string.IsNullOrEmpty(sVavleIDFld))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Error);
                return null;
            }

            Geometry pHydrantGeo = await LayerWrapper.GetGeometryByID(pValveLayer, sVavleIDFld, sValveID);
            return pHydrantGeo;
        }

        #endregion

        /// <summary>
        /// Doubles single quotes so values can sit inside quoted SQL literals in where clauses.
        /// </summary>
        private static string EscapeSqlValue(string sValue)
        {
            // A null value stays null, so the quoted literal around it becomes an empty string.
            return sValue?.Replace("'", "''");
        }

        /// <summary>
        /// Finds the pipe nearest to the hydrant within HydrantDistance. Besides returning the ID,
        /// the proximity search writes PipeID and Length onto pHydrant itself. Every failure shows
        /// a message and returns an empty string.
        /// </summary>
        public static async Task<string> GetHydrantPipeAsync(UDFOptions pUDFOptions, UDFHydrant pHydrant)
        {
            Geometry pHydrantGeo = await GetHydrantGeometryAsync(pHydrant.AssetId);
            if (pHydrantGeo == null)
            {
                ServiceModule.ShowMsg("Hydrant's geometry is empty.", MessageCategory.Error);                
                return "";
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer == null)
            {
                ServiceModule.ShowMsg("Pipe layer is empty.", MessageCategory.Error);
                return "";
            }

            string sPipeIDFld = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDFld))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return "";
            }

            // The field position is needed because the proximity search reads each pipe row's ID
            // by field index.
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIDFld);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find Pipe ID field.", MessageCategory.Error);
                return "";
            }
            string sPipeID = "";

            // The captured sPipeID is set only after the search reports success. Because the
            // search leaves PipeID empty when no pipe is in range, an empty result below means
            // that no pipe was found.
            await QueuedTask.Run(async () =>
            {
                if(await GetClosestHydrantPipeAsync(pHydrantGeo, pPipeLayer, nPipeIDFld, pUDFOptions.HydrantDistance, pHydrant))
                {
                    sPipeID = pHydrant.PipeID;
                }
            });
            


            if (string.IsNullOrEmpty(sPipeID))
            {
                ServiceModule.ShowMsg("Could not find flushing hydrant's proximity pipe.", MessageCategory.Error);
                return "";
            }

            return sPipeID;
        }


        /// <summary>
        /// Inserts a hydrant into the model copy along its pipe. When the hydrant point splits the
        /// pipe, the original pipe keeps the part on the From side, a _PART2 (or _PART3 on a second
        /// split) pipe carries the remainder, a CONNECT_ junction joins them, and a LATERAL_ pipe
        /// runs to a HYDRANT_ junction. When the split fails, the lateral attaches to the nearer
        /// existing end node instead. A second hydrant on the same pipe is handled by recursing
        /// into whichever piece lies nearer to it.
        /// </summary>
        private static bool SplitByHydrant(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo, string sHydrantID, UDFHydrant pHydrant, Geometry pHydrantGeometry, 
                                    bool bForwardPipe, Geometry pPipeGeometry, Pipe pPipe, Vertix pFromPoint, Vertix pToPoint,
                                    UDFAssetModelInfo pUDFModelInfo,
                                    bool bSecondSplit = false, string sHydrantID2 = null, UDFHydrant pHydrant2 = null, Geometry pHydrantGeometry2 = null)
        {
            // SplitAtPoint fills both parts. Part 2 always starts at the split point, and the code
            // below relies on that.
            Polyline pPipePart1 = null;
            Polyline pPipePart2 = null;

            // Captured before pPipe.Length is overwritten, because both the remainder piece and
            // the half-length guard need the whole length.
            float rWholePipeLength = pPipe.Length;

            // The end node IDs are captured before one of them is replaced by the CONNECT_ node,
            // so the new piece can still reach the far node.
            string sIDAtUpstream = pPipe.FromNodeId;
            string sIDAtDownstream = pPipe.ToNodeId;

            // Part1 and Part2 come from the pipe polyline's own digitized direction. bForwardPipe
            // records whether that direction matches the model From/To nodes, and the branches
            // below use it to map parts onto model nodes.
            bool bRet = GISTools.SplitAtPoint((Polyline)pPipeGeometry, (MapPoint)pHydrantGeometry, out pPipePart1, out pPipePart2, true);
            Polyline pCutLineFirst = null;
            Polyline pCutLineSecond = null;

            if (bRet)
            {
                // The connection elevation is interpolated from the end node elevations in
                // proportion to the piece lengths. See GetElevation.
                float rElevation = (float)GetElevation(bForwardPipe, pPipePart1, pPipePart2, pFromPoint, pToPoint);
                // The first point of part 2 is the split location. It places the CONNECT_ junction
                // and is the start of the measured lateral length.
                MapPoint pFirstPoint = pPipePart2.Points[0];
                pModelInfo.Junctions.Add(new Junction()
                {
                    AssetId = "CONNECT_" + sHydrantID,
                    Elevation = rElevation,
                    X = pFirstPoint.X,
                    Y = pFirstPoint.Y

                });

                // A zero elevation or length is treated as unset and filled once. Dirty marks the
                // hydrant data for saving. Values the user has set are never overwritten here.
                if (pHydrant.Elevation == 0)
                {
                    pHydrant.Elevation = rElevation;
                    pUDFModelInfo.Dirty = true;
                }
                if (pHydrant.Length == 0)
                {
                    pHydrant.Length = (float)GISTools.GetDistance(pFirstPoint, (MapPoint)pHydrantGeometry);
                    pHydrant.Length = (float)Math.Round(pHydrant.Length, 2);
                    pUDFModelInfo.Dirty = true;
                }

                // The HYDRANT_ junction sits at the hydrant's own point and takes the hydrant
                // elevation, which may have been filled just above.
                pModelInfo.Junctions.Add(new Junction()
                {
                    AssetId = "HYDRANT_" + sHydrantID,
                    Elevation = pHydrant.Elevation,
                    X = ((MapPoint)pHydrantGeometry).X,
                    Y = ((MapPoint)pHydrantGeometry).Y
                });

                // The original pipe record is reused as the first piece, so its id keeps referring
                // to the upstream side in the result and valve lookups.
                if (bForwardPipe)
                    pPipe.ToNodeId = "CONNECT_" + sHydrantID;
                else
                    pPipe.FromNodeId = "CONNECT_" + sHydrantID;

                // The modelled length is split in the ratio of the geometric pieces, so a model
                // length that differs from the drawn length is kept in total.
                pPipe.Length = GetFirstPipeLength(rWholePipeLength, pPipePart1, pPipePart2);

                // Zero-length guard. Half the pipe is used so the engine never receives a
                // zero-length link.
                if (pPipe.Length == 0)
                    pPipe.Length = rWholePipeLength / 2;

                // The reused pipe gets the vertices of part 1 only, so its drawn shape ends at the
                // split point.
                pPipe.Points = GISTools.GetVertixPoints(pPipePart1);


                // Forward: the original pipe runs From to CONNECT_ and the new piece runs CONNECT_
                // to To. Reverse: the original runs CONNECT_ to To and the new piece runs From to
                // CONNECT_. Example: a modelled length of 100 with geometric pieces of 30 and 10
                // gives 75 to the original and 25 to the new piece.
                Pipe pPipe2 = new Pipe()
                {
                    AssetId = bSecondSplit ? pPipe.AssetId + "_PART3" : pPipe.AssetId + "_PART2",
                    FromNodeId = bForwardPipe ? "CONNECT_" + sHydrantID : sIDAtUpstream,
                    ToNodeId = bForwardPipe ? sIDAtDownstream : "CONNECT_" + sHydrantID,
                    Diameter = pPipe.Diameter,
                    Roughness = pPipe.Roughness,
                    MinorLoss = pPipe.MinorLoss,
                    Length = rWholePipeLength - pPipe.Length,
                    Points = GISTools.GetVertixPoints(pPipePart2)
                };
                // A 5-unit floor keeps the remainder pipe valid when the hydrant sits almost on
                // the downstream node. It can make the two pieces add up to more than the original
                // length.
                if (pPipe2.Length < 5) pPipe2.Length = 5;
                pModelInfo.Pipes.Add(pPipe2);

                // The lateral uses the hydrant's own diameter, roughness and minor loss, and the
                // length stored on the hydrant record.
                pModelInfo.Pipes.Add(new Pipe()
                {
                    AssetId = "LATERAL_" + sHydrantID,
                    FromNodeId = "CONNECT_" + sHydrantID,
                    ToNodeId = "HYDRANT_" + sHydrantID,
                    Diameter = pHydrant.Diameter,
                    Roughness = pHydrant.Roughness,
                    MinorLoss = pHydrant.MinorLoss,
                    Length = pHydrant.Length
                });

                

                if (pHydrantGeometry2 != null && !string.IsNullOrEmpty(sHydrantID2))
                {
                    // The second hydrant is split into whichever half is geometrically nearer. The
                    // cut vertices passed on become that half's own end points, so elevation
                    // interpolation uses the half and not the whole pipe.
                    if (GISTools.GetDistance(pHydrantGeometry2, pPipePart1) < GISTools.GetDistance(pHydrantGeometry2, pPipePart2))
                    {
                        Vertix pCut1 = null;
                        if (bForwardPipe)
                            pCut1 = new Vertix(pFromPoint.X, pFromPoint.Y, pFromPoint.Z);                            
                        else
                            pCut1 = new Vertix(pFirstPoint.X, pFirstPoint.Y, rElevation);

                        Vertix pCut2 = null;
                        if (bForwardPipe)
                            pCut2 = new Vertix(pFirstPoint.X, pFirstPoint.Y, rElevation);
                        else
                            pCut2 = new Vertix(pToPoint.X, pToPoint.Y, pToPoint.Z);
                        // The recursive call passes bSecondSplit=true, so a new piece gets the
                        // _PART3 suffix and does not collide with _PART2.
                        return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPipePart1, pPipe, pCut1, pCut2, pUDFModelInfo, true, null, null, null);
                    }
                    else
                    {
                        Vertix pCut1 = null;
                        if (bForwardPipe)
                            pCut1 = new Vertix(pFirstPoint.X, pFirstPoint.Y, rElevation);
                        else
                            pCut1 = new Vertix(pFromPoint.X, pFromPoint.Y, pFromPoint.Z);

                        Vertix pCut2 = null;
                        if (bForwardPipe)
                            pCut2 = new Vertix(pToPoint.X, pToPoint.Y, pToPoint.Z);
                        else
                            pCut2 = new Vertix(pFirstPoint.X, pFirstPoint.Y, rElevation);
                        // Splits the remainder piece. Its polyline part and its record pPipe2 are
                        // passed, and the cut vertices are the connection point and the far node.
                        return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPipePart2, pPipe2, pCut1, pCut2, pUDFModelInfo, true, null, null, null);
                    }
                }
            }
            else
            {
                // No split point was found, which usually means the hydrant lies beyond the pipe's
                // ends. The lateral then attaches to whichever end node is closer, with a default
                // length of 5.
                bool bUpstreamClosed = GISTools.GetDistance(pFromPoint, (MapPoint)pHydrantGeometry) < GISTools.GetDistance(pToPoint, (MapPoint)pHydrantGeometry);

                // In this branch no CONNECT_ junction is made. The hydrant elevation, if unset, is
                // taken from the nearer end node's Z.
                if (pHydrant.Elevation == 0)
                {
                    pHydrant.Elevation = bUpstreamClosed ? (float)pFromPoint.Z : (float)pToPoint.Z;
                }
                if (pHydrant.Length == 0)
                    pHydrant.Length = 5;

                pModelInfo.Junctions.Add(new Junction()
                {
                    AssetId = "HYDRANT_" + sHydrantID,
                    Elevation = pHydrant.Elevation,
                    X = ((MapPoint)pHydrantGeometry).X,
                    Y = ((MapPoint)pHydrantGeometry).Y
                });

                // The lateral starts at whichever existing end node is nearer to the hydrant.
                pModelInfo.Pipes.Add(new Pipe()
                {
                    AssetId = "LATERAL_" + sHydrantID,
                    FromNodeId = bUpstreamClosed ? sIDAtUpstream : sIDAtDownstream,
                    ToNodeId = "HYDRANT_" + sHydrantID,
                    Diameter = pHydrant.Diameter,
                    Roughness = pHydrant.Roughness,
                    MinorLoss = pHydrant.MinorLoss,
                    Length = pHydrant.Length
                });

                // When the attach node is already on the flushing path, the lateral pipe is left
                // out of the minimum flush time.
                if (pSeqInfo.IsNodeInPipeSequence(pModelInfo, bUpstreamClosed ? sIDAtUpstream : sIDAtDownstream))
                    pSeqInfo.SkipHydrantPipe = true;

                if (pHydrantGeometry2 != null && !string.IsNullOrEmpty(sHydrantID2))
                {
                    // The second hydrant is retried on the unchanged pipe. With bSecondSplit=false
                    // it can still produce _PART2.
                    return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPipeGeometry, pPipe, pFromPoint, pToPoint, pUDFModelInfo, false);
                }                
            }

            // Every path, including the recursive ones, ends by returning true.
            return true;
        }



        /// <summary>
        /// Adds the hydrant junctions and laterals to pModelInfo, which must be a copy, because
        /// pipe records are mutated in place. Any failure sets pSeqInfo.Message and returns false.
        /// </summary>
        private static async Task<bool> SplitSequencePipesAsync(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo, WaterModelInfo pModelInfo)
        {            
            // Both hydrant geometries are fetched before the model is touched, so a missing one
            // fails without leaving a half-modified clone.
            Geometry pHydrantGeometry = await GetHydrantGeometryAsync(pSeqInfo.PrimaryHydrant);
            if (pHydrantGeometry == null || pHydrantGeometry.IsEmpty)
            {
                pSeqInfo.Message = "The hydrant geometry is empty.";
                return false;
            }

            Geometry pHydrantGeometry2 = null;
            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                pHydrantGeometry2 = await GetHydrantGeometryAsync(pSeqInfo.SecondaryHydrant);
                if (pHydrantGeometry2 == null || pHydrantGeometry2.IsEmpty)
                {
                    pSeqInfo.Message = "The hydrant geometry is empty.";
                    return false;
                }
            }

            // The pipe record is looked up in the model passed in, so the in-place edits by
            // SplitByHydrant land in that copy.
            Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSeqInfo.HydrantPipe);
            if (pPipe == null)
            {
                pSeqInfo.Message = "Could not locate the hydrant pipe record.";
                return false;
            }

            // Node points provide the Z values that GetElevation and the nearer-end fallback use.
            Vertix pFromPoint = pModelInfo.GetNodePoint(pPipe.FromNodeId);
            if (pFromPoint == null)
            {
                pSeqInfo.Message = "Could not locate the upstream node of the hydrant pipe.";
                return false;
            }

            Vertix pToPoint = pModelInfo.GetNodePoint(pPipe.ToNodeId);
            if (pToPoint == null)
            {
                pSeqInfo.Message = "Could not locate the downstream node of the hydrant pipe.";
                return false;
            }


            // The pipe polyline comes from the map layer, while the From and To points come from
            // the model, and bForwardPipe reconciles the two.
            Geometry pPipeGeometry = await AssetModule.GetPipeGeometry(pSeqInfo.HydrantPipe);
            if (pPipeGeometry == null || pPipeGeometry.IsEmpty)
            {
                pSeqInfo.Message = "The hydrant pipe geometry is empty.";                
                return false;
            }

            Vertix pFromPoint2 = null;
            Vertix pToPoint2 = null;
            Geometry pPipeGeometry2 = null;
            Pipe pPipe2 = null;

            // The second pipe is loaded only when it differs from the first. When both hydrants
            // sit on one pipe, the double split in a single pass is used instead.
            if (!string.IsNullOrEmpty(pSeqInfo.HydrantPipe2) && pSeqInfo.HydrantPipe != pSeqInfo.HydrantPipe2)
            {
                pPipeGeometry2 = await AssetModule.GetPipeGeometry(pSeqInfo.HydrantPipe2);
                if (pPipeGeometry2 == null || pPipeGeometry2.IsEmpty)
                {
                    pSeqInfo.Message = "The 2nd hydrant pipe geometry is empty.";
                    return false;
                }

                pPipe2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSeqInfo.HydrantPipe2);
                if (pPipe2 == null)
                {
                    pSeqInfo.Message = "Could not locate the hydrant pipe record.";
                    return false;
                }

                pFromPoint2 = pModelInfo.GetNodePoint(pPipe2.FromNodeId);
                if (pFromPoint2 == null)
                {
                    pSeqInfo.Message = "Could not locate the upstream node of the 2nd hydrant pipe.";
                    return false;
                }

                pToPoint2 = pModelInfo.GetNodePoint(pPipe2.ToNodeId);
                if (pToPoint2 == null)
                {
                    pSeqInfo.Message = "Could not locate the downstream node of the 2nd hydrant pipe.";
                    return false;
                }

            }

            // The pipe direction is taken as forward when the model From node lies closer to the
            // polyline's first vertex than the To node does.
            bool bForwardPipe = GISTools.GetDistance(pFromPoint, ((Polyline)pPipeGeometry).Points[0]) < GISTools.GetDistance(pToPoint, ((Polyline)pPipeGeometry).Points[0]);

            // A missing record is created with the default emitter coefficient and marked dirty.
            // When called from RunSequenceAsync both records already exist, so these lookups find
            // them.
            UDFHydrant pHydrant = null;
            if (pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.PrimaryHydrant))
                pHydrant = pUDFModelInfo.Hydrants[pSeqInfo.PrimaryHydrant];
            if (pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                pHydrant.AssetId = pSeqInfo.PrimaryHydrant;
                pUDFModelInfo.Hydrants.Add(pSeqInfo.PrimaryHydrant, pHydrant);
                pUDFModelInfo.Dirty = true;
            }

            UDFHydrant pHydrant2 = null;
            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                if (pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.SecondaryHydrant))
                    pHydrant2 = pUDFModelInfo.Hydrants[pSeqInfo.SecondaryHydrant];
                if (pHydrant2 == null)
                {
                    pHydrant2 = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                    pHydrant2.AssetId = pSeqInfo.SecondaryHydrant;
                    pUDFModelInfo.Hydrants.Add(pSeqInfo.SecondaryHydrant, pHydrant2);
                    pUDFModelInfo.Dirty = true;
                }
            }


            // This re-reads the secondary hydrant after the block above and gives the same object.
            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant) && pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.SecondaryHydrant))
                pHydrant2 = pUDFModelInfo.Hydrants[pSeqInfo.SecondaryHydrant];
            
            // The list must exist before SplitByHydrant adds the CONNECT_ and HYDRANT_ junctions
            // to it.
            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();

            // When both hydrants are on one pipe, that pipe is split twice in one pass. Otherwise
            // each hydrant pipe is split separately, with its own direction test.
            if (pHydrantGeometry2 != null && pSeqInfo.HydrantPipe == pSeqInfo.HydrantPipe2)
            {
                if (!SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.PrimaryHydrant, pHydrant, pHydrantGeometry, bForwardPipe, pPipeGeometry, pPipe, pFromPoint, pToPoint,
                                    pUDFModelInfo, false,
                                    pSeqInfo.SecondaryHydrant, pHydrant2, pHydrantGeometry2))
                {
                    pSeqInfo.Message = "Could not split the hydrant pipe.";
                    return false;
                }
                                    
            }
            else
            {
                // The primary hydrant is split first. The second pipe's split runs on the model
                // after that change.
                if (!SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.PrimaryHydrant, pHydrant, pHydrantGeometry, bForwardPipe, pPipeGeometry, pPipe, pFromPoint, pToPoint, pUDFModelInfo))
                {
                    pSeqInfo.Message = "Could not split the hydrant pipe.";
                    return false;
                }

                if (pHydrantGeometry2 != null && pSeqInfo.HydrantPipe != pSeqInfo.HydrantPipe2)
                {
                    // The direction test is repeated with the second pipe's own end nodes and
                    // first vertex, because the first pipe's result does not carry over.
                    bForwardPipe = GISTools.GetDistance(pFromPoint2, ((Polyline)pPipeGeometry2).Points[0]) < GISTools.GetDistance(pToPoint2, ((Polyline)pPipeGeometry2).Points[0]);

                    if (!SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.SecondaryHydrant, pHydrant2, pHydrantGeometry2, bForwardPipe, pPipeGeometry2, pPipe2, pFromPoint2, pToPoint2, pUDFModelInfo))
                    {
                        pSeqInfo.Message = "Could not split the 2nd hydrant pipe.";
                        return false;
                    }
                }
                
                
            }

            return true;
        }


        /// <summary>
        /// Interpolates the elevation at the split point. Each end elevation is weighted by the
        /// length of the piece on the opposite side, so the nearer end has more weight. For
        /// example, a From Z of 10 and a To Z of 20 with piece lengths 30 and 10 gives
        /// (10*10+30*20)/40 = 17.5 when forward. Chord distances are used rather than path lengths.
        /// A zero total falls back to the midpoint average.
        /// </summary>
        private static double GetElevation(bool bForward, Polyline pPipePart1, Polyline pPipePart2, Vertix pFromPoint, Vertix pToPoint)
        {


            // This midpoint average stays in place when both pieces have fewer than two points.
            double rElevation = (pFromPoint.Z + pToPoint.Z) / 2d;
            int nPointCount1 = pPipePart1.PointCount;
            int nPointCount2 = pPipePart2.PointCount;

            double rLength1 = 0;
            double rLength2 = 0;

            if (nPointCount1 > 1)
                rLength1 = GISTools.GetDistance(pPipePart1.Points[0], pPipePart1.Points[nPointCount1 - 1]);

            if (nPointCount2 > 1)
                rLength2 = GISTools.GetDistance(pPipePart2.Points[0], pPipePart2.Points[nPointCount2 - 1]);

            double rLen = rLength1 + rLength2;
            if (rLen > 0)
            {
                // Forward means part 1 touches the From node, so From is weighted by part 2's
                // length. Reverse swaps the pairing, because part 1 then touches To.
                if (bForward)
                    rElevation = (rLength2 * pFromPoint.Z + rLength1 * pToPoint.Z) / rLen;
                else
                    rElevation = (rLength1 * pFromPoint.Z + rLength2 * pToPoint.Z) / rLen;
            }
            return rElevation;
        }

        /// <summary>
        /// Share of the modelled length given to the first piece. For example, a total of 100 with
        /// geometric pieces of 30 and 10 gives 75. A zero geometry total gives half.
        /// </summary>
        private static float GetFirstPipeLength(float rTotalLen, Polyline pPipePart1, Polyline pPipePart2)
        {
            float rLen = rTotalLen / 2;
            // Lengths here are measured along each polyline, unlike GetElevation's straight chord
            // distances.
            float rPart1 = (float)GeometryEngine.Instance.Length(pPipePart1);
            float rPart2 = (float)GeometryEngine.Instance.Length(pPipePart2);
            float rTotal = rPart1 + rPart2;
            if (rTotal > 0)
                rLen = rPart1 * rTotalLen / rTotal;
            return rLen;
        }


        /// <summary>
        /// Returns only this sequence's own Closed entries, without the state inherited from
        /// earlier sequences. It returns null when the sequence has no valve list.
        /// </summary>
        private static List<string> GetClosedValveList(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            List<string> vClosedValves = null;

            if (pSeqInfo.Valves != null)
            {
                vClosedValves = pSeqInfo.Valves.Where(p => p.Status == SEQVavleStatus.Closed).Select(x => x.AssetId).ToList();                
            }            

            return vClosedValves;
        }

        /// <summary>
        /// Scans every feature of the valve layer, keeps those whose ID is in pValveList, and maps
        /// each one to the nearest pipe within rDistance, adding each pipe only once. Null means a
        /// setup problem, and an empty set means no valve matched a pipe.
        /// </summary>
        private static async Task<HashSet<string>> GetValvePipeList(UDFSequenceInfo pSeqInfo, FeatureLayer pValveLayer, string sValveIDFld, HashSet<string> pValveList, double rDistance = 0.1)
        {
            int nIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDFld);
            if (nIDFld < 0)
            {
                pSeqInfo.Message = "Could not find valve ID field.";
                return null;
            }


            RowCursor pCursor = await LayerWrapper.Search(pValveLayer);
            if (pCursor == null) return null;


            string sPipeIDFld = AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDFld)) return null;

            FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer == null) return null;

            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIDFld);
            if (nPipeIDFld < 0) return null;

            HashSet<string> pPipeList = new HashSet<string>();
            await QueuedTask.Run(async () =>
            {
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    string sID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature[nIDFld]);
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!pValveList.Contains(sID)) continue;
                    // Pipes are matched by proximity alone, so a valve near a junction of several
                    // pipes maps to whichever one the search returns.
                    string sPipeId = await LayerWrapper.GetClosestIDAsync(pFeature.GetShape(), pPipeLayer, nPipeIDFld, rDistance);
                    if (string.IsNullOrEmpty(sPipeId)) continue;
                    if (pPipeList.Contains(sPipeId)) continue;
                    pPipeList.Add(sPipeId);
                }
            });

            return pPipeList;
        }


        /// <summary>
        /// Maps closed valves to the pipes they sit on. Layer valves are matched by proximity to a
        /// pipe, and model-node valves are matched through the node-to-link lookup. The method
        /// returns null when no valve is closed.
        /// </summary>
        private static async Task<HashSet<string>> GetClosedPipeList(UDFOptions pUDFOptions, UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo, WaterModelInfo pModelInfo)
        {
            // false means the named sequence's own actions are included, so this is the closed
            // state while the sequence runs.
            HashSet<string> pClosedValveList = GetClosedValves(pZoneInfo, pSeqInfo.Name, false);
            if (pClosedValveList == null || pClosedValveList.Count < 1) return null;
            if (pUDFOptions.ValveDatasource == UDFValveDatasource.Layer)
            {
                FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();
                if (pValveLayer == null)
                {
                    pSeqInfo.Message = "Valve layer is empty.";
                    return null;
                }


                HashSet<string> pValveList = new HashSet<string>(pClosedValveList);

                return await GetValvePipeList(pSeqInfo, pValveLayer, pUDFOptions.ValveIDFld, pValveList, pUDFOptions.ValveDistance);
            }
            else
            {
                // Node mode: valves are model nodes, and each one maps to the single link the
                // dictionary stores for it. Nodes absent from the dictionary are skipped.
                Dictionary<string, string> pNodeLinkDict = pModelInfo.GetNodeLinkDictionary();

                HashSet<string> pPipeSet = new HashSet<string>();
                foreach (string sNode in pClosedValveList)
                {
                    if (!pNodeLinkDict.ContainsKey(sNode)) continue;
                    if (pPipeSet.Contains(pNodeLinkDict[sNode])) continue;
                    pPipeSet.Add(pNodeLinkDict[sNode]);
                }
                                                
                return pPipeSet;
            }
        }


        /// <summary>
        /// Writes pipes, then hydrants, then valves, and finally applies the sequence symbology
        /// when asked. Each writer first removes its earlier rows for this zone and sequence.
        /// Nothing happens when no model is loaded.
        /// </summary>
        public static async Task PopulateSequenceGISData(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, bool bAppColorMap = true)
        {
            
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;
            // The pipe dictionary supplies the model vertices that become the flushing pipe lines.
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            int nOrder = pSeqInfo.Order;

            await PopulateSequencePipeGISDataAsync(pZoneInfo.Name, pSeqInfo, nOrder, pPipeDict);
            await PopulateSequenceHydrantGISDataAsync(pZoneInfo.Name, pSeqInfo, nOrder);
            await PopulateSequenceValveGISDataAsync(pZoneInfo, pSeqInfo, nOrder);
            if(bAppColorMap)
                await UDFMapping.ApplyUDFSequenceMap(pZoneInfo.Name, pSeqInfo.Name, nOrder);
        }



        /// <summary>
        /// Runs one sequence on a clone of the shared model, so the split pipes and added junctions
        /// never reach ModelService.ModelInfo. Hydrant records are created on demand, and pipe ids
        /// found here are cached on them with Dirty set. On failure, Message explains why and
        /// Status is set to Failed.
        /// </summary>
        public static async Task<bool> RunSequenceAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo)
        {           
            // Setup needs options with either a hydrant layer or a hydrant saved selection.
            UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
            if (pUDFOptions == null || (string.IsNullOrEmpty(pUDFOptions.HydrantLayer) && string.IsNullOrEmpty(pUDFOptions.HydrantSelection)))
            {
                pSeqInfo.Message = "UDF project has not yet been setup.";
                return false;
            }

            string sHydrantID = pSeqInfo.PrimaryHydrant;
            if (string.IsNullOrEmpty(sHydrantID))
            {
                pSeqInfo.Message = "No flushing hydrant has been selected.";
                return false;
            }


            string sHydrantID2 = pSeqInfo.SecondaryHydrant;
            // A secondary hydrant equal to the primary is rejected. When both are empty this check
            // never runs, because the primary was already checked above.
            if (sHydrantID == sHydrantID2)
            {
                pSeqInfo.Message = "The 2nd hydrant is duplicated.";
                return false;
            }

            WaterModelInfo pOriginalModelInfo = ModelService.GetInstance().ModelInfo;
            if (pOriginalModelInfo == null || pOriginalModelInfo.Pipes == null || pOriginalModelInfo.Pipes.Count < 1)
            {
                pSeqInfo.Message = "The digital twin data is empty.";
                return false;
            }
            WaterModelInfo pModelInfo = pOriginalModelInfo.Clone();

            if (pModelInfo == null) return false;

            // Records are stored through the indexer, so a missing entry is added without a
            // duplicate-key exception.
            UDFHydrant pHydrant = null;
            if (pUDFModelInfo.Hydrants == null) pUDFModelInfo.Hydrants = new Dictionary<string, UDFHydrant>();
            if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID)) pHydrant = pUDFModelInfo.Hydrants[sHydrantID];
            if (pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                pHydrant.AssetId = sHydrantID;
                pUDFModelInfo.Hydrants[sHydrantID] = pHydrant;
                pUDFModelInfo.Dirty = true;
            }
               
            UDFHydrant pHydrant2 = null;
            if (!string.IsNullOrEmpty(sHydrantID2))
            {
                if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID2)) pHydrant2 = pUDFModelInfo.Hydrants[sHydrantID2];
                if (pHydrant2 == null)
                {
                    pHydrant2 = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                    pHydrant2.AssetId = sHydrantID2;
                    pUDFModelInfo.Hydrants[sHydrantID2] = pHydrant2;
                    pUDFModelInfo.Dirty = true;
                }
            }

            // Hydrant pipes are cleared first, so a saved-selection run never keeps ids from an
            // earlier layer run.
            pSeqInfo.HydrantPipe = "";
            pSeqInfo.HydrantPipe2 = "";

            HashSet<string> pClosePipeSet = null;
            // Pipe splitting and valve closure only apply to the layer data source. For saved
            // selections the hydrants are already model nodes, and the closed pipe set stays null.
            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.Layer)
            {
                // A PipeID cached from an earlier run is reused. Only when it is empty is the
                // nearest pipe searched, and the result is then stored back on the hydrant and
                // marked dirty.
                pSeqInfo.HydrantPipe = pHydrant.PipeID;
                if (string.IsNullOrEmpty(pSeqInfo.HydrantPipe))
                {
                    pSeqInfo.HydrantPipe = await GetHydrantPipeAsync(pUDFOptions, pHydrant);
                    if (string.IsNullOrEmpty(pSeqInfo.HydrantPipe))
                    {
                        pSeqInfo.Message = "Could not locate the pipe close to the flushing hydrant.";
                        return false;
                    }

                    pHydrant.PipeID = pSeqInfo.HydrantPipe;
                    pUDFModelInfo.Dirty = true;
                }

                // The second hydrant gets the same cached-or-search treatment, with its own
                // message on failure.
                if (pHydrant2 != null)
                {
                    pSeqInfo.HydrantPipe2 = pHydrant2.PipeID;
                    if (string.IsNullOrEmpty(pSeqInfo.HydrantPipe2))
                    {
                        pSeqInfo.HydrantPipe2 = await GetHydrantPipeAsync(pUDFOptions, pHydrant2);
                        if (string.IsNullOrEmpty(pSeqInfo.HydrantPipe2))
                        {
                            pSeqInfo.Message = "Could not locate the pipe close to the 2nd flushing hydrant.";
                            return false;
                        }

                        pHydrant2.PipeID = pSeqInfo.HydrantPipe2;
                        pUDFModelInfo.Dirty = true;
                    }
                }



                // SplitSequencePipesAsync sets Message itself, so nothing more is recorded on this
                // path.
                if (!await SplitSequencePipesAsync(pUDFOptions, pSeqInfo, pUDFModelInfo, pModelInfo))
                {                    
                    return false;
                }

                // Runs after splitting, so node-based valve lookups see the split model.
                pClosePipeSet = await GetClosedPipeList(pUDFOptions, pZoneInfo, pSeqInfo, pUDFModelInfo, pModelInfo);                
            }


            // pClosePipeSet is still null for saved-selection runs, and CloseSequencePipes then
            // closes nothing.
            if (!RunSequenceModel(pModelInfo, pClosePipeSet, pZoneInfo, pSeqInfo, pUDFOptions, pUDFModelInfo))
            {
                // A message set by deeper code is kept. The generic text is used only when none
                // was set.
                if(string.IsNullOrEmpty(pSeqInfo.Message))
                    pSeqInfo.Message = "Failed to run flushing model.";
                pSeqInfo.Status = SequenceStatus.Failed;
                return false;
            }
            else
            {
                pSeqInfo.Status = SequenceStatus.Done;
                return true;
            }
        }


        /// <summary>
        /// Sets status 0 (closed) on every model pipe in the set. Ids unknown to the engine are
        /// skipped silently. The method always returns true.
        /// </summary>
        private static bool CloseSequencePipes(WaterModelInfo pModelInfo, HashSet<string> pClosePipeSet)
        {
            if (pModelInfo.Pipes != null && pClosePipeSet != null && pClosePipeSet.Count > 0)
            {
                // Walks the model pipes rather than the set, so set entries that are not model
                // pipes are ignored.
                foreach (Pipe pPipe in pModelInfo.Pipes)
                {
                    if (pClosePipeSet.Contains(pPipe.AssetId))
                    {
                        int nIndex = 0;
                        ErrorCode nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(pPipe.AssetId, out nIndex);
                        if (nError != ErrorCode.OK || nIndex < 0)//Index starts with 1.
                            continue;
                        CyneTra.Application.Engine.WaterEngineAPI.ENsetlinkvalue(nIndex, LinkProperty.Status, 0);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Layer hydrants enter the model as HYDRANT_ junctions created by SplitByHydrant.
        /// Saved-selection hydrants are already model nodes under their own IDs.
        /// </summary>
        private static string GetFlushHydrant1(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo)
        {
            if (string.IsNullOrEmpty(pSeqInfo.PrimaryHydrant)) return "";
            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.Layer)
            {
                return "HYDRANT_" + pSeqInfo.PrimaryHydrant;
            }else
            {
                return pSeqInfo.PrimaryHydrant;
            }
        }

        /// <summary>
        /// The same naming rule for the second hydrant, and an empty string when there is none.
        /// </summary>
        private static string GetFlushHydrant2(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo)
        {
            if (string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant)) return "";
            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.Layer)
            {
                return "HYDRANT_" + pSeqInfo.SecondaryHydrant;
            }
            else
            {
                return pSeqInfo.SecondaryHydrant;
            }
        }

        /// <summary>
        /// Returns the hydrant's own emitter coefficient, or the options default when there is no
        /// record. The lookup uses the raw hydrant ID, not the HYDRANT_ node name.
        /// </summary>
        private static float GetHydrantEmitterCoef(string sHydrantID, UDFAssetModelInfo pUDFModelInfo, UDFOptions pUDFOptions)
        {
            UDFHydrant pHydrant = null;
            if (pUDFModelInfo.Hydrants == null) return pUDFOptions.DefaultEmitterCoeff;
            if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID)) pHydrant = pUDFModelInfo.Hydrants[sHydrantID];
            if (pHydrant == null) return pUDFOptions.DefaultEmitterCoeff;

            return pHydrant.EmitterCoeff;
        }


        /// <summary>
        /// Puts the flushing load on the hydrant nodes. In Demand mode the target flow is split
        /// equally between two hydrants and divided by the pattern multiplier at the flush time, so
        /// that the effective demand equals the target. For example, 1000 with two hydrants and a
        /// multiplier of 1.25 gives 400 per node. Emitter mode uses each hydrant's own coefficient
        /// instead.
        /// </summary>
        private static bool OpenFlushHydrants(WaterModelInfo pModelInfo, UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo, HydrantOperationMethod pOperateMethod, float rTargetFlow, int nFlushTime)
        {
            // A missing first hydrant node fails the call before any engine value is set.
            string sHydrantID = GetFlushHydrant1(pUDFOptions, pSeqInfo);
            if (string.IsNullOrEmpty(sHydrantID)) return false;
            int nIndex = 0;
            ErrorCode nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sHydrantID, out nIndex);
            if (nError != ErrorCode.OK || nIndex < 0)//Index starts with 1.
                return false;

            // Halved once when a second hydrant exists, so both nodes share the target flow.
            float rOutput = rTargetFlow;
            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
                rOutput /= 2;

            float rMultiplier = 1;
            string sDemandID = "";
            if (pOperateMethod == HydrantOperationMethod.Demand)
            {
                if (pModelInfo.OptionHydraulic != null)
                {
                    sDemandID = pModelInfo.OptionHydraulic.DefaultDemandPatternId;
                }
                if (!string.IsNullOrEmpty(sDemandID))
                    rMultiplier = pModelInfo.GetDemandMultiplier(sDemandID, nFlushTime, 1);
                // A non-positive multiplier would wipe out or flip the demand, so 1 is used in its
                // place.
                if (rMultiplier <= 0) rMultiplier = 1;

                rOutput /= rMultiplier;
                CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.BaseDemand, rOutput);
            }
            else
            {
                // The coefficient is looked up by the raw hydrant ID, while the engine node is
                // addressed by its engine name.
                float rEmitterCoef = GetHydrantEmitterCoef(pSeqInfo.PrimaryHydrant, pUDFModelInfo, pUDFOptions);
                CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.Emitter, rEmitterCoef);
            }

            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                string sHydrantID2 = GetFlushHydrant2(pUDFOptions, pSeqInfo);
                if (string.IsNullOrEmpty(sHydrantID2)) return false;
                nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sHydrantID2, out nIndex);
                if (nError != ErrorCode.OK || nIndex < 0)//Index starts with 1.
                    return false;


                if (pOperateMethod == HydrantOperationMethod.Demand)
                {
                    // The second hydrant receives the same value, already halved and divided by
                    // the multiplier.
                    CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.BaseDemand, rOutput);
                }
                else
                {
                    float rEmitterCoef = GetHydrantEmitterCoef(pSeqInfo.SecondaryHydrant, pUDFModelInfo, pUDFOptions);
                    CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.Emitter, rEmitterCoef);
                }
            }

            return true;
        }

        /// <summary>
        /// Wall shear is gamma * (D/4) * S. In US units, 62.43 is water's unit weight in lb/ft³ and
        /// dividing by 48 turns a diameter in inches into D/4 in feet. In metric units, 9.8 stands
        /// for unit weight in kN/m³, with the diameter as given. A near-zero length returns 0 to
        /// avoid division.
        /// </summary>
        private static double GetShearStress(bool bUSUnit, double rDiameter, double rLength, double rHeadloss)
        {
            if (rLength <= .00001) return 0;
            if (bUSUnit)
            {
                // For example, a 12-inch pipe with 1 ft headloss over 100 ft gives 62.43*0.25*0.01
                // ≈ 0.156.
                return 62.43 * (rDiameter/48) * (rHeadloss/rLength);
            }
            else
            {
                return 9.8 * (rDiameter / 4) * (rHeadloss / rLength);
            }
        }

        /// <summary>
        /// Collects the hydrant pipes and their split pieces by naming rule: the original ID, and
        /// the same ID with the _PART2 and _PART3 suffixes. Only IDs present in the model are
        /// returned. Null means there is no primary hydrant pipe or no pipe list.
        /// </summary>
        private static List<string> GetModelHydrantPipeList(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo)
        {
            string sHydPipe1 = pSeqInfo.HydrantPipe;
            string sHydPipe2 = pSeqInfo.HydrantPipe2;
            if (string.IsNullOrEmpty(sHydPipe1)) return null;
            if (pModelInfo.Pipes == null) return null;
            List<string> vDependPipes = null;

            if (!string.IsNullOrEmpty(sHydPipe2))
            {
                vDependPipes = pModelInfo.Pipes.Where(p =>(p.AssetId == sHydPipe1) ||
                                                   (p.AssetId == sHydPipe1 + "_PART2") ||
                                                   (p.AssetId == sHydPipe1 + "_PART3") ||
                                                   (p.AssetId == sHydPipe2) ||
                                                   (p.AssetId == sHydPipe2 + "_PART2") ||
                                                   (p.AssetId == sHydPipe2 + "_PART3")
                                                   ).Select(x => x.AssetId).ToList();
            }
            else
            {
                vDependPipes = pModelInfo.Pipes.Where(p =>(p.AssetId == sHydPipe1) ||
                                                   (p.AssetId == sHydPipe1 + "_PART2") ||
                                                   (p.AssetId == sHydPipe1 + "_PART3")
                                                   ).Select(x => x.AssetId).ToList();
            }

            return vDependPipes;
        }


        /// <summary>
        /// Sums length/velocity over the flushing pipes to get the travel time in seconds through
        /// the path. Pipes slower than 0.01 are skipped, because they would make the sum explode.
        /// When no hydrant pipe is on the flush path, the pieces of the split hydrant pipe are
        /// added too.
        /// </summary>
        private static double GetMinFlushTime(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo)
        {
            double rMinFlushTime = 0;


            bool bHydPipeFound = false;
            if (pSeqInfo.FlushPipes != null)
            {
                foreach (string sPipeID in pSeqInfo.FlushPipes)
                {
                    int nIndex = 0;
                    // Velocity and length are read from the engine's current solved state, so this
                    // must run after the flushing solve.
                    ErrorCode nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(sPipeID, out nIndex);
                    if (nError == ErrorCode.OK && nIndex > 0)//Index starts with 1.
                    {
                        float rTemp = 0;
                        CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Velocity, out rTemp);
                        double rVelocity = rTemp;
                        if (rVelocity > 0.01)
                        {
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Length, out rTemp);
                            double rLength = rTemp;

                            // Example: a pipe of length 200 flowing at 2 per second adds 100
                            // seconds.
                            rMinFlushTime += rLength / rVelocity;
                        }
                    }

                    // The flag is set even when the hydrant pipe's velocity was too low to count.
                    if (sPipeID == pSeqInfo.HydrantPipe || sPipeID == pSeqInfo.HydrantPipe2)
                        bHydPipeFound = true;
                }
            }


            // Either skip flag suppresses the split pieces. A skip flag is set when a lateral
            // attaches to a node already on the flushing path.
            if (!bHydPipeFound && !pSeqInfo.SkipHydrantPipe && !pSeqInfo.SkipHydrantPipe2)
            {
                List<string> vHydPipes = GetModelHydrantPipeList(pModelInfo, pSeqInfo);
                if (vHydPipes != null && vHydPipes.Count > 0)
                {
                    foreach (string sPipeID in vHydPipes)
                    {
                        int nIndex = 0;
                        ErrorCode nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(sPipeID, out nIndex);
                        if (nError != ErrorCode.OK || nIndex <= 0) continue;//Index starts with 1.
                        float rTemp = 0;
                        CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Velocity, out rTemp);
                        double rVelocity = rTemp;
                        if (rVelocity <= 0.01) continue;

                        CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Length, out rTemp);
                        double rLength = rTemp;

                        rMinFlushTime += rLength / rVelocity;
                    }
                }
            }

            return rMinFlushTime;
        }

        /// <summary>
        /// Returns the lowest per-pipe maximum velocity over the sequence pipes. A pipe without an
        /// entry uses rTargetVelocity. -1 means there are no pipes or no attribute table, and the
        /// caller then falls back to the zone value.
        /// </summary>
        private static double GetTargetVelocity(HashSet<string> pPipeSet, Dictionary<string, UDFPipe> pUDFPipeDict, double rTargetVelocity)
        {
            double rMinTargetVelocity = -1;
            if (pPipeSet == null || pPipeSet.Count < 1) return rMinTargetVelocity;
            if (pUDFPipeDict == null || pUDFPipeDict.Count < 1) return rMinTargetVelocity;


            foreach (string sID in pPipeSet)
            {
                double rTargetVel = rTargetVelocity;
                if (pUDFPipeDict.ContainsKey(sID))
                    rTargetVel = pUDFPipeDict[sID].MaxVel;

                // While the running minimum is zero or less, the next value replaces it outright.
                // This is how the -1 start is seeded.
                if (rMinTargetVelocity <= 0)
                {
                    rMinTargetVelocity = rTargetVel;
                }
                else
                {
                    if (rTargetVel < rMinTargetVelocity)
                        rMinTargetVelocity = rTargetVel;
                }
            }

            return rMinTargetVelocity;
        }


        /// <summary>
        /// Target flow is the flow that gives the limiting velocity in the smallest pipe. Target
        /// time treats the same flow in larger pipes as slower, in proportion to the square of the
        /// diameter ratio. For example, at 5 ft/s in a 6-inch smallest pipe, a 12-inch pipe of
        /// length 100 adds 100/(5*0.25) = 80 s. The total is returned in minutes.
        /// </summary>
        private static bool GetTargetFlow(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo, double rTargetVelocity, Dictionary<string, UDFPipe> pUDFPipeDict, ref double rTargetFlow, ref double rMinTargetTime)
        {
            rTargetFlow = 0;
            rMinTargetTime = 0;
            if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return false;
            HashSet<string> pPipeSet = pSeqInfo.GetPipeSet();
            if (pPipeSet == null || pPipeSet.Count < 1) return false;


            // The zone-level velocity is used when no per-pipe limit is available.
            double rMinTargetVelocity = GetTargetVelocity(pPipeSet, pUDFPipeDict, rTargetVelocity);
            if (rMinTargetVelocity <= 0) rMinTargetVelocity = rTargetVelocity;

            if (rMinTargetVelocity <= 0) return false;

            // Only pipes that belong to the sequence's pipe set and exist in the model are
            // considered.
            double rSmallestDiameter = 99999;

            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (!pPipeSet.Contains(pPipe.AssetId)) continue;
                if (pPipe.Diameter < rSmallestDiameter)
                    rSmallestDiameter = pPipe.Diameter;
            }

            // 99999 is only a sentinel meaning no sequence pipe was found in the model. A zero
            // diameter would divide by zero below.
            if (rSmallestDiameter == 99999) return false;
            if (rSmallestDiameter == 0) return false;

            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (!pPipeSet.Contains(pPipe.AssetId)) continue;

                // At the smallest-pipe flow, a pipe of diameter D moves at v times (d/D) squared,
                // so each term is length divided by that velocity.
                rMinTargetTime += pPipe.Length / (rMinTargetVelocity * (rSmallestDiameter / pPipe.Diameter) * (rSmallestDiameter / pPipe.Diameter));
            }

            rMinTargetTime = rMinTargetTime / 60d;

            FlowUnit nFlowUnit = pModelInfo.GetFlowUnit();
            // The flow comes from the smallest diameter and the limiting velocity, converted into
            // the model's flow unit.
            rTargetFlow = CalculateFlowRate(rSmallestDiameter, rMinTargetVelocity, nFlowUnit);

            return true;
        }

        /// <summary>
        /// The diameter is taken as inches in US units and as millimetres in metric units. Enum
        /// values up to afd are treated as US flow units. For example, a 6-inch pipe at 5 ft/s
        /// gives π*0.25²*5 ≈ 0.98 cfs, which is then converted.
        /// </summary>
        private static double CalculateFlowRate(double diameter, double velocity, FlowUnit nFlowUnit)
        {
            if (nFlowUnit <= FlowUnit.afd)
            {
                double radiusInFeet = diameter / 2.0 / 12.0; // Radius in feet
                double areaInSquareFeet = Math.PI * Math.Pow(radiusInFeet, 2);
                double flowRateInCubicFeetPerSecond = areaInSquareFeet * velocity;
                return ModelUtl.FlowUnitConversion(flowRateInCubicFeetPerSecond, FlowUnit.cfs, nFlowUnit);
            }
            else
            {
                // Metric example: 150 mm at 1 m/s gives π·0.075²·1·3600 ≈ 63.6 m³/h before
                // conversion.
                double radiusInMeters = diameter / 2.0 * 0.001;
                double areaInSquareMeters = Math.PI * Math.Pow(radiusInMeters, 2);
                double flowRateInCubicMetersPerHour = areaInSquareMeters * velocity * 3600d;
                return ModelUtl.FlowUnitConversion(flowRateInCubicMetersPerHour, FlowUnit.m3ph, nFlowUnit);
            }
        }

        /// <summary>
        /// Runs one flushing sequence through the hydraulic engine on the exported model. It takes
        /// a static snapshot at the first timestep at or after the sequence start time, then closes
        /// the isolation pipes, opens the hydrants and solves again to get residual pressure, flow,
        /// flush time and volume. It returns false on engine failure, on an exception, or when a
        /// flushing hydrant ends up with negative residual pressure.
        /// </summary>
        public static bool RunSequenceModel(WaterModelInfo pModelInfo, HashSet<string> pClosePipeSet, UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFOptions pUDFOptions, UDFAssetModelInfo pUDFModelInfo)
        {
            bool bEngineIsOpen = false;
            // The input file has a fixed name in the UDF data folder, so every run writes to the
            // same path. The report and output file names are derived from it.
            string sDataDir = AssetService.GetInstance().GetUDFDataPath(true);
            string sInpFile = Path.Combine(sDataDir, "UDFModel.inp");

            if (!pModelInfo.ExportEPANETInpFile(sInpFile))
            {
                pSeqInfo.Message = "Could not generate UDF model file.";
                return false;
            }

            bool bResult = false;
            string sRptFile = sInpFile.Replace(".inp", ".rpt");
            string sOutputFile = sInpFile.Replace(".inp", ".out");

            // Start time in seconds. This is the simulation time at which the flushing snapshot is
            // taken.
            int nProgressInterval = ModelUtl.GetSeconds(pSeqInfo.StartTime);
            try
            {
                ErrorCode nError = ErrorCode.OK;

                // Failure to open the input file shows the engine report to the user, so the model
                // error can be traced.
                nError = CyneTra.Application.Engine.WaterEngineAPI.ENopen(sInpFile, sRptFile, sOutputFile, null, 1);
                if (nError != ErrorCode.OK)
                {
                    CyneTra.Application.Engine.WaterEngineAPI.ENreport();
                    CyneTra.Application.Engine.WaterEngineAPI.ENclose();
                    bEngineIsOpen = false;
                    ModelService.GetInstance().OpenReport(sRptFile);
                    ServiceModule.ShowMsg("Unable to read inp file. " + ModelService.GetRunErrorMessage(nError), MessageCategory.EngineError, nError);
                    return false;
                }
                bEngineIsOpen = true;

                StringBuilder pMsgBuilder = new StringBuilder();
                float rNodeValue = 0;
                int nCurrentT = 0;
                int nTimeInterval = 0;

                // The hydraulic solver has to be opened before ENinitH and ENrunH can be called.
                nError = CyneTra.Application.Engine.WaterEngineAPI.ENopenH();
                if (nError != 0)
                {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + ModelService.GetRunErrorMessage(nError), MessageCategory.EngineError, nError);
                    return false;
                }

                // These unit settings come from the model rather than the engine. They decide the
                // shear constants, the flow and volume conversions and the head-per-pressure
                // gradient.
                bool bUSUnit = pModelInfo.IsUSUnit();
                FlowUnit nFlowUnit = pModelInfo.GetFlowUnit();
                PressureUnit nPressUnit = pModelInfo.GetPressureUnit();
                // Hydrant parameter rows are initialised for the model's units, and a fresh result
                // object replaces results from any earlier run before values are written.
                pSeqInfo.InitHydrantParameters(nFlowUnit, nPressUnit);
                pSeqInfo.SeqResults = new UDFSequenceResult();

                Dictionary<string, double> pOriginalResPressDict = new Dictionary<string, double>();
                double rTargetFlow = 0;
                double rMinTargetTime = 0;
                // The target is computed before any solve, from pipe data alone. Its success flag
                // later decides whether rows 8 and 9 are written.
                bool bTargetFlowExists = GetTargetFlow(pModelInfo, pSeqInfo, pZoneInfo.MaxSysVel, pUDFModelInfo.GetPipeDictionary(), ref rTargetFlow, ref rMinTargetTime);




                // Hydraulics are not saved to the output file, because results are read directly
                // from the engine at one timestep.
                nError = CyneTra.Application.Engine.WaterEngineAPI.ENinitH(SaveOptions.NOSAVE);
                // The loop advances through hydraulic timesteps until the first one that reaches
                // nProgressInterval. All work is done inside that step and then the loop breaks,
                // so later timesteps are never solved.
                do
                {
                    if (nCurrentT + nTimeInterval >= nProgressInterval)
                    {
                        // This first solve gives the pre-flush state. The static hydrant pressures
                        // and the junction baseline pressures are read from it, before any pipe is
                        // closed or hydrant opened.
                        CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out nCurrentT);

                        // Uses the same node names as OpenFlushHydrants, so layer hydrants are
                        // found under their HYDRANT_ IDs.
                        string sHydNode1 = GetFlushHydrant1(pUDFOptions, pSeqInfo);

                        int nIndex1 = 0;
                        if (!string.IsNullOrEmpty(sHydNode1))
                        {
                            nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sHydNode1, out nIndex1);
                            if (nError == ErrorCode.OK && nIndex1 > 0)//Index starts with 1.
                            {
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Pressure, out rNodeValue);
                                // Row 0 holds the static pressure. Model belongs to the first
                                // hydrant and Model2 to the second.
                                pSeqInfo.HydrantParameters[0].Model = Math.Round(rNodeValue, 1);//Get flush hydrant static pressure                                                                   
                            }
                        }

                        string sHydNode2 = GetFlushHydrant2(pUDFOptions, pSeqInfo);
                        int nIndex2 = 0;
                        if (!string.IsNullOrEmpty(sHydNode2))
                        {
                            nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sHydNode2, out nIndex2);
                            if (nError == ErrorCode.OK && nIndex2 > 0)//Index starts with 1.
                            {
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Pressure, out rNodeValue);
                                pSeqInfo.HydrantParameters[0].Model2 = Math.Round(rNodeValue, 1);//Get flush hydrant static pressure
                            }
                        }
                        else
                        {
                            // With no second hydrant, its output columns are reset.
                            pSeqInfo.Reset2ndHydrantOutput();
                        }

                        
                        if (pModelInfo.Junctions != null)
                        {
                            foreach (Junction jnt in pModelInfo.Junctions)
                            {
                                int nIndex = 0;
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(jnt.AssetId, out nIndex);
                                if (nError == ErrorCode.OK && nIndex > 0)//Index starts with 1.
                                {                                    
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex, NodeProperty.Pressure, out rNodeValue);
                                    // Baseline pressure per junction. The post-flush Diff for each
                                    // junction is measured against this value, so the capture has
                                    // to stay ahead of CloseSequencePipes and OpenFlushHydrants.
                                    pOriginalResPressDict[jnt.AssetId] = rNodeValue;
                                }
                            }
                        }


                        // Valves are closed before the hydrants are opened, so the single resolve
                        // that follows sees both changes together.
                        CloseSequencePipes(pModelInfo, pClosePipeSet);                        
                        // nProgressInterval doubles as the flush time for the demand pattern
                        // lookup, so the multiplier matches the evaluated timestep.
                        OpenFlushHydrants(pModelInfo, pUDFOptions, pSeqInfo, pUDFModelInfo, pZoneInfo.HydrantOperationMethod, (float)rTargetFlow, nProgressInterval);
                        CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out nCurrentT);

                        // Velocities are read after the flushing solve, so the travel time
                        // reflects the flushing flow and not the static state.
                        double rMinFlushTime = GetMinFlushTime(pModelInfo, pSeqInfo);
                        // Row 6 is the minimum flush time, converted from seconds to minutes and
                        // rounded to one decimal.
                        pSeqInfo.HydrantParameters[6].Model = Math.Round(rMinFlushTime / 60, 1);

                        if (!string.IsNullOrEmpty(sHydNode1) && nIndex1 > 0)//Index starts with 1.
                        {
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Pressure, out rNodeValue);
                            pSeqInfo.HydrantParameters[1].Model = Math.Round(rNodeValue, 1);//Get flush hydrant residual  pressure                            
                            // A negative residual pressure does not stop the run. It only sets
                            // bResult, and the failure is reported after the engine has been
                            // closed.
                            if (pSeqInfo.HydrantParameters[1].Model < 0)
                                bResult = true;

                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Demand, out rNodeValue);
                            // The demand is taken as an absolute value, so the sign of the outflow
                            // does not matter.
                            double rFlow = Math.Round(Math.Abs(rNodeValue), 1);
                            pSeqInfo.HydrantParameters[2].Model = rFlow;

                            // The hydrant demand is converted to cfs so that flow times seconds
                            // gives a volume in cubic feet. For example, 1 cfs flowing for 600 s
                            // gives 600.
                            rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.cfs);
                            double rMinFlushVol = rFlow * rMinFlushTime;
                            pSeqInfo.HydrantParameters[4].Model = Math.Round(rMinFlushVol, 1);
                            
                            // Row 7 is the required flush time and row 5 the required volume.
                            // Minutes mode uses the user's minutes directly, while turnover mode
                            // scales the minimum.
                            if(pSeqInfo.FlushDuration == FlushDuration.Minutes)
                            {
                                pSeqInfo.HydrantParameters[7].Model = pSeqInfo.Minutes;
                                // Minutes is multiplied by 60 because rFlow is per second. For
                                // example, 0.5 cfs for 10 min gives 0.5*10*60 = 300.
                                pSeqInfo.HydrantParameters[5].Model = Math.Round(rFlow * pSeqInfo.Minutes * 60, 1);
                            }
                            else
                            {
                                // rMinFlushTime is in seconds, and the division by 60 gives
                                // minutes before the turnover multiplier is applied. For example,
                                // 900 s with 3 turnovers gives 45 min.
                                pSeqInfo.HydrantParameters[7].Model = Math.Round(rMinFlushTime / 60 * pSeqInfo.TurnOvers, 2);
                                pSeqInfo.HydrantParameters[5].Model = Math.Round(rMinFlushVol * pSeqInfo.TurnOvers, 1);
                            }                            
                        }

                        // The second hydrant shares the sequence's minimum flush time and gets the
                        // same rows in Model2.
                        if (!string.IsNullOrEmpty(sHydNode2) && nIndex2 > 0)//Index starts with 1.
                        {
                            pSeqInfo.HydrantParameters[6].Model2 = Math.Round(rMinFlushTime / 60, 1);
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Pressure, out rNodeValue);
                            pSeqInfo.HydrantParameters[1].Model2 = Math.Round(rNodeValue, 1);//Get flush hydrant residual  pressure                            
                            if (pSeqInfo.HydrantParameters[1].Model2 < 0)
                                bResult = true;

                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Demand, out rNodeValue);
                            double rFlow = Math.Round(Math.Abs(rNodeValue), 1);
                            pSeqInfo.HydrantParameters[2].Model2 = rFlow;

                            rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.cfs);
                            double rMinFlushVol = rFlow * rMinFlushTime;
                            pSeqInfo.HydrantParameters[4].Model2 = Math.Round(rMinFlushVol, 1);
                            
                            if (pSeqInfo.FlushDuration == FlushDuration.Minutes)
                            {
                                pSeqInfo.HydrantParameters[7].Model2 = pSeqInfo.Minutes;
                                pSeqInfo.HydrantParameters[5].Model2 = Math.Round(rFlow * pSeqInfo.Minutes * 60, 1);
                            }
                            else
                            {
                                pSeqInfo.HydrantParameters[7].Model2 = Math.Round(rMinFlushTime * pSeqInfo.TurnOvers / 60, 1);
                                pSeqInfo.HydrantParameters[5].Model2 = Math.Round(rMinFlushVol * pSeqInfo.TurnOvers, 1);
                            }
                        }




                        if (pModelInfo.Junctions != null)
                        {
                            // Junction results are rebuilt on every run. Diff is 0 for a junction
                            // that had no baseline reading.
                            pSeqInfo.SeqResults.JunctionResults = new List<UDFJunctionResult>();
                            foreach (Junction jnt in pModelInfo.Junctions)
                            {
                                int nIndex = 0;
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(jnt.AssetId, out nIndex);
                                if (nError == ErrorCode.OK && nIndex > 0)//Index starts with 1.
                                {
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex, NodeProperty.Pressure, out rNodeValue);
                                    double rPressDiff = 0;
                                    if (pOriginalResPressDict.ContainsKey(jnt.AssetId))
                                        rPressDiff = rNodeValue - pOriginalResPressDict[jnt.AssetId];
                                    pSeqInfo.SeqResults.JunctionResults.Add(new UDFJunctionResult()
                                    {
                                        AssetId = jnt.AssetId,
                                        Pressure = Math.Round(rNodeValue, 2),
                                        Diff = Math.Round(rPressDiff, 2)
                                    });

                                }
                            }
                        }

                        if (pModelInfo.Pipes != null)
                        {
                            Dictionary<string, UDFPipe> pUDFPipeDict = pUDFModelInfo.GetPipeDictionary();

                            pSeqInfo.SeqResults.PipeResults = new List<UDFPipeResult>();
                            foreach (Pipe pPipe in pModelInfo.Pipes)
                            {
                                // Inactive pipes and pipes without an ID get no result row.
                                if (!pPipe.Active) continue;
                                if (string.IsNullOrEmpty(pPipe.AssetId)) continue;

                                int nIndex = 0;
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(pPipe.AssetId, out nIndex);
                                if (nError == ErrorCode.OK && nIndex > 0)//Index starts with 1.
                                {
                                    UDFPipeResult pPipeResult = new UDFPipeResult();
                                    pPipeResult.AssetId = pPipe.AssetId;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Velocity, out rNodeValue);
                                    pPipeResult.Velocity = Math.Round(rNodeValue, 1);
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Flow, out rNodeValue);
                                    pPipeResult.Flow = Math.Round(Math.Abs(rNodeValue), 1);

                                    double rDiameter = 0;
                                    double rLength = 0;
                                    double rHeadloss = 0;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Diameter, out rNodeValue);
                                    rDiameter = rNodeValue;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Length, out rNodeValue);
                                    rLength = rNodeValue;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(nIndex, LinkProperty.Headloss, out rNodeValue);
                                    rHeadloss = rNodeValue;

                                    // Diameter, length and headloss are read from the engine in
                                    // model units, and the stress is rounded to four decimals.
                                    pPipeResult.Stress = Math.Round(GetShearStress(bUSUnit, rDiameter, rLength, rHeadloss), 4);

                                    // The group comes from the pipe attribute table when the pipe
                                    // has an entry there.
                                    if(pUDFPipeDict.ContainsKey(pPipe.AssetId))
                                    {
                                        pPipeResult.Group = pUDFPipeDict[pPipe.AssetId].Group;   
                                    }

                                    pSeqInfo.SeqResults.PipeResults.Add(pPipeResult);
                                }
                            }
                        }


                        // This is the head gain per unit of pressure. In US units the default,
                        // feet of head per psi, scales the conversion to psi. In metric units it
                        // is overwritten by the conversion to metres of water.
                        float rHGLGrad = 2.308f;
                        // US example: with pressure in psi the conversion factor is 1, so the
                        // gradient stays at 2.308 head per unit of pressure.
                        if (bUSUnit)
                            rHGLGrad *= (float)ModelUtl.PressureUnitConversion(1, nPressUnit, PressureUnit.psi);
                        else
                            rHGLGrad = (float)ModelUtl.PressureUnitConversion(1, nPressUnit, PressureUnit.mwc);


                        // Available flow at the minimum residual pressure is found by raising the
                        // node elevation by MinResPress expressed as head and making the emitter
                        // coefficient huge. The node then discharges whatever the network can
                        // deliver at that pressure. Elevation and emitter are restored afterwards,
                        // because the second hydrant is solved on the same engine state.
                        if (!string.IsNullOrEmpty(sHydNode1) && nIndex1 > 0)//Index starts with 1.
                        {
                            // A hydrant already below the minimum residual pressure gets an
                            // available flow of 0, and the extra solve is skipped.
                            if (pSeqInfo.HydrantParameters[1].Model < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.HydrantParameters[3].Model = 0;
                            }
                            else
                            {
                                float rElevation = 0;
                                float rEmitterCoeff = 0;
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Elevation, out rElevation);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Emitter, out rEmitterCoeff);


                                // Worked example for metric units: elevation 100 with MinResPress
                                // 20 and a gradient of 1 gives a new elevation of 120.
                                float rNewElevation = (float)(rElevation + rHGLGrad * pZoneInfo.MinResPress);
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex1, NodeProperty.Elevation, rNewElevation);
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex1, NodeProperty.Emitter, 99999);

                                CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out nCurrentT);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex1, NodeProperty.Demand, out rNodeValue);
                                // A negative demand from the probe solve is clamped to 0, so row 3
                                // never reports a negative available flow.
                                if (rNodeValue < 0) rNodeValue = 0;
                                pSeqInfo.HydrantParameters[3].Model = Math.Round(rNodeValue, 1);

                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex1, NodeProperty.Elevation, rElevation);
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex1, NodeProperty.Emitter, rEmitterCoeff);
                            }
                        }

                        // Unlike the primary hydrant, this block does not restore elevation or
                        // emitter after its solve. Nothing is solved after it before the loop
                        // breaks.
                        if (!string.IsNullOrEmpty(sHydNode2) && nIndex2 > 0)//Index starts with 1.
                        {
                            // Applies the same minimum check using the second hydrant's residual
                            // pressure in Model2.
                            if (pSeqInfo.HydrantParameters[1].Model2 < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.HydrantParameters[3].Model2 = 0;
                            }
                            else
                            {
                                float rElevation = 0;
                                float rEmitterCoeff = 0;
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Elevation, out rElevation);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Emitter, out rEmitterCoeff);


                                float rNewElevation = (float)(rElevation + rHGLGrad * pZoneInfo.MinResPress);
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex2, NodeProperty.Elevation, rNewElevation);
                                nError = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex2, NodeProperty.Emitter, 99999);

                                CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out nCurrentT);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(nIndex2, NodeProperty.Demand, out rNodeValue);
                                if (rNodeValue < 0) rNodeValue = 0;
                                pSeqInfo.HydrantParameters[3].Model2 = Math.Round(rNodeValue, 1);

                            }
                        }                        

                        // Target flow and time come from GetTargetFlow, which runs before the
                        // simulation. The same values are reported for both hydrants, because the
                        // target is per sequence and not per hydrant.
                        if (bTargetFlowExists)
                        {
                            // Row 8 is the target flow and row 9 the target time in minutes. Row 9
                            // is multiplied by the turnover count in turnover mode, for example 12
                            // minutes with 3 turnovers gives 36.
                            pSeqInfo.HydrantParameters[8].Model = Math.Round(rTargetFlow, 1);
                            pSeqInfo.HydrantParameters[9].Model = Math.Round(rMinTargetTime, 1);
                            if (pSeqInfo.FlushDuration == FlushDuration.Turnovers)
                                pSeqInfo.HydrantParameters[9].Model = Math.Round(rMinTargetTime * pSeqInfo.TurnOvers, 1);

                            if (!string.IsNullOrEmpty(sHydNode2))
                            {
                                pSeqInfo.HydrantParameters[8].Model2 = Math.Round(rTargetFlow, 1);
                                pSeqInfo.HydrantParameters[9].Model2 = Math.Round(rMinTargetTime, 1);
                                if (pSeqInfo.FlushDuration == FlushDuration.Turnovers)
                                    pSeqInfo.HydrantParameters[9].Model2 = Math.Round(rMinTargetTime * pSeqInfo.TurnOvers, 1);
                            }
                        }


                        // Only one evaluated timestep is needed, so the loop stops here.
                        break;
                    }
                    // Before the start time is reached, each step is solved and the clock is
                    // advanced. An interval of 0 ends the loop, so a start time past the
                    // simulation end evaluates nothing and the method still returns true.
                    CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out nCurrentT);
                    CyneTra.Application.Engine.WaterEngineAPI.ENnextH(out nTimeInterval);
                } while (nTimeInterval > 0);
            }
            catch (Exception ex)
            {
                pSeqInfo.Message = ex.Message;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
                // The engine is closed even after an exception or an early return, once ENopen has
                // succeeded. The ENopen failure path closes the engine itself.
                if (bEngineIsOpen)
                    CyneTra.Application.Engine.WaterEngineAPI.ENclose();
            }
            // Checked only after finally has closed the engine.
            if (bResult)
            {
                pSeqInfo.Message = "The flushing hydrant has negative pressure.";
                return false;
            }
            
            return true;
        }



        /// <summary>
        /// Writes one line feature per flushing pipe into the UDFPipe layer, with velocity and
        /// flow. When the layer is missing, it is first created in the project's file geodatabase.
        /// Fields are written only when the class has them. Errors are shown and true is still
        /// returned; false comes only when there are no results or no active map.
        /// </summary>
        public static async Task<bool> PopulateSequencePipeGISDataAsync(string sZone, UDFSequenceInfo pSequenceInfo, int nOrder, Dictionary<string, Pipe> pPipeDict)
        {
            try
            {
                Dictionary<string, UDFPipeResult> pPipeResultDict = pSequenceInfo.GetPipeResultDict();
                if (pPipeResultDict == null) return false;


                MapView mapView = MapView.Active;
                if (mapView == null) return false;

                // Lines are built in the active map's spatial reference from the model vertices.
                SpatialReference pSpatialRef = mapView.Map.SpatialReference;
                int nCounter = 0;

                await QueuedTask.Run(async () =>
                {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFPipe");
                    if (pLayer == null)
                    {
                        // The geodatabase path is the project key with .gdb appended, and the
                        // feature class is created inside it.
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath = sPath + ".gdb";
                        if (!UDFMapping.CreateUDFPipeGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFPipe", "UDFPipe");
                    }

                    if (pLayer == null) return;
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();


                    // Old rows for this zone and sequence are deleted first, so repeated runs
                    // replace results instead of piling them up.
                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(sZone) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {                            
                            // Only flushing pipes that have both model geometry and a result get a
                            // row.
                            foreach (string sAssetId in pSequenceInfo.FlushPipes)
                            {
                                // Empty IDs, pipes missing from the model and pipes without a
                                // result are skipped silently.
                                if (string.IsNullOrEmpty(sAssetId)) continue;
                                if (!pPipeDict.ContainsKey(sAssetId)) continue;
                                if (!pPipeResultDict.ContainsKey(sAssetId)) continue;
                                Pipe pPipe = pPipeDict[sAssetId];
                                Polyline pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points), pSpatialRef);
                                rowBuffer["Shape"] = pLine;

                                UDFPipeResult pPipeResult = pPipeResultDict[sAssetId];
                                if (rowBuffer.FindField("Zone") >= 0) rowBuffer["Zone"] = sZone;
                                if (rowBuffer.FindField("Seq") >= 0) rowBuffer["Seq"] = nOrder;
                                if (rowBuffer.FindField("SeqName") >= 0) rowBuffer["SeqName"] = pSequenceInfo.Name;
                                if (rowBuffer.FindField("PipeID") >= 0) rowBuffer["PipeID"] = sAssetId;
                                if (rowBuffer.FindField("Velocity") >= 0) rowBuffer["Velocity"] = pPipeResult.Velocity;
                                if (rowBuffer.FindField("Flow") >= 0) rowBuffer["Flow"] = pPipeResult.Flow;

                                insertCursor.Insert(rowBuffer);
                            }

                            // Flush commits the buffered inserts before the cursor is disposed.
                            insertCursor.Flush();
                        }
                    }
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            return true;
        }


        /// <summary>
        /// Writes up to two point rows, one per hydrant, from the sequence's parameter rows: Model
        /// values for the primary hydrant and Model2 values for the secondary one. Layer creation,
        /// the true return after errors and the false return when there is no map follow the pipe
        /// writer.
        /// </summary>
        public static async Task<bool> PopulateSequenceHydrantGISDataAsync(string sZone, UDFSequenceInfo pSequenceInfo, int nOrder)
        {
            try
            {                
                MapView mapView = MapView.Active;
                if (mapView == null) return false;

                SpatialReference pSpatialRef = mapView.Map.SpatialReference;
                int nCounter = 0;

                await QueuedTask.Run(async () =>
                {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFHydrant");
                    if (pLayer == null)
                    {
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath = sPath + ".gdb";
                        if (!UDFMapping.CreateUDFHydrantGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFHydrant", "UDFHydrant");
                    }

                    if (pLayer == null) return;
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();


                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(sZone) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    // Old rows are removed before these checks, so a sequence without results or
                    // without a hydrant ends up with no rows.
                    if (pSequenceInfo.HydrantParameters == null) return;

                    if (string.IsNullOrEmpty(pSequenceInfo.PrimaryHydrant)) return;

                    UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
                    if (pUDFOptions == null) return;

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        

                        // The geometry comes from the hydrant layer by ID, whatever the hydrant
                        // data source is.
                        Geometry pHydrantGeo = await GetHydrantGeometryAsync(pSequenceInfo.PrimaryHydrant);
                        if (pHydrantGeo == null) return;

                        RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                        // The shape's Z is turned off for the primary hydrant only. The secondary
                        // hydrant geometry is written as returned.
                        rowBuffer["Shape"] = GISTools.DisableZAware(pHydrantGeo);
                        if (rowBuffer.FindField("Zone") >= 0) rowBuffer["Zone"] = sZone;
                        if (rowBuffer.FindField("Seq") >= 0) rowBuffer["Seq"] = nOrder;
                        if (rowBuffer.FindField("SeqName") >= 0) rowBuffer["SeqName"] = pSequenceInfo.Name;
                        if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = pSequenceInfo.PrimaryHydrant;
                        if (rowBuffer.FindField("StaticPressure") >= 0) rowBuffer["StaticPressure"] = pSequenceInfo.HydrantParameters[0].Model;
                        if (rowBuffer.FindField("ResPressure") >= 0) rowBuffer["ResPressure"] = pSequenceInfo.HydrantParameters[1].Model;
                        if (rowBuffer.FindField("Flow") >= 0) rowBuffer["Flow"] = pSequenceInfo.HydrantParameters[2].Model;
                        if (rowBuffer.FindField("MinFlushVol") >= 0) rowBuffer["MinFlushVol"] = pSequenceInfo.HydrantParameters[4].Model;
                        if (rowBuffer.FindField("RequiredFlushVol") >= 0) rowBuffer["RequiredFlushVol"] = pSequenceInfo.HydrantParameters[5].Model;
                        if (rowBuffer.FindField("MinFlushTime") >= 0) rowBuffer["MinFlushTime"] = pSequenceInfo.HydrantParameters[6].Model;
                        if (rowBuffer.FindField("RequiredFlushTime") >= 0) rowBuffer["RequiredFlushTime"] = pSequenceInfo.HydrantParameters[7].Model;                                                        
                        insertCursor.Insert(rowBuffer);


                        



                        // A secondary hydrant without geometry is skipped, and the primary row is
                        // kept.
                        if (!string.IsNullOrWhiteSpace(pSequenceInfo.SecondaryHydrant))
                        {
                            pHydrantGeo = await GetHydrantGeometryAsync(pSequenceInfo.SecondaryHydrant);
                            
                            if (pHydrantGeo != null)
                            {
                                rowBuffer = pFeatureClass.CreateRowBuffer();
                                rowBuffer["Shape"] = pHydrantGeo;
                                if (rowBuffer.FindField("Zone") >= 0) rowBuffer["Zone"] = sZone;
                                if (rowBuffer.FindField("Seq") >= 0) rowBuffer["Seq"] = nOrder;
                                if (rowBuffer.FindField("SeqName") >= 0) rowBuffer["SeqName"] = pSequenceInfo.Name;
                                if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = pSequenceInfo.SecondaryHydrant;
                                if (rowBuffer.FindField("StaticPressure") >= 0) rowBuffer["StaticPressure"] = pSequenceInfo.HydrantParameters[0].Model2;
                                if (rowBuffer.FindField("ResPressure") >= 0) rowBuffer["ResPressure"] = pSequenceInfo.HydrantParameters[1].Model2;
                                if (rowBuffer.FindField("Flow") >= 0) rowBuffer["Flow"] = pSequenceInfo.HydrantParameters[2].Model2;
                                if (rowBuffer.FindField("MinFlushVol") >= 0) rowBuffer["MinFlushVol"] = pSequenceInfo.HydrantParameters[4].Model2;
                                if (rowBuffer.FindField("RequiredFlushVol") >= 0) rowBuffer["RequiredFlushVol"] = pSequenceInfo.HydrantParameters[5].Model2;
                                if (rowBuffer.FindField("MinFlushTime") >= 0) rowBuffer["MinFlushTime"] = pSequenceInfo.HydrantParameters[6].Model2;
                                if (rowBuffer.FindField("RequiredFlushTime") >= 0) rowBuffer["RequiredFlushTime"] = pSequenceInfo.HydrantParameters[7].Model2;
                                insertCursor.Insert(rowBuffer);
                            }
                        }           
                        insertCursor.Flush();
                    }
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            return true;
        }



        /// <summary>
        /// Writes one point per valve in the combined status list, together with its status.
        /// Creation and return values follow the other writers.
        /// </summary>
        public static async Task<bool> PopulateSequenceValveGISDataAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSequenceInfo, int nOrder)
        {
            try
            {
                
                MapView mapView = MapView.Active;
                if (mapView == null) return false;

                SpatialReference pSpatialRef = mapView.Map.SpatialReference;
                int nCounter = 0;

                await QueuedTask.Run(async () =>
                {
                  
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFValve");
                    if (pLayer == null)
                    {
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath = sPath + ".gdb";
                        if (!UDFMapping.CreateUDFValveGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFValve", "UDFValve");
                    }
                    if (pLayer == null) return;
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();


                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(pZoneInfo.Name) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    // Valve geometry always comes from the valve layer, whatever the valve data
                    // source.
                    FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();
                   
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        Dictionary<string, UDFValveStatus> pStatusDict = GetSequenceValveStatus(pZoneInfo, pSequenceInfo);
                        foreach(KeyValuePair<string, UDFValveStatus> kp in pStatusDict)
                        {
                            Geometry pValveGeo = await GetValveGeometryAsync(pValveLayer, kp.Key);
                            // Valves without a geometry in the valve layer get no row.
                            if (pValveGeo == null) continue;

                            RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                            rowBuffer["Shape"] = pValveGeo;
                            if (rowBuffer.FindField("Zone") >= 0) rowBuffer["Zone"] = pZoneInfo.Name;
                            if (rowBuffer.FindField("Seq") >= 0) rowBuffer["Seq"] = nOrder;
                            if (rowBuffer.FindField("SeqName") >= 0) rowBuffer["SeqName"] = pSequenceInfo.Name;                            
                            if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = kp.Key;
                            if (rowBuffer.FindField("Status") >= 0) rowBuffer["Status"] = kp.Value.Status;                                                                                    
                            insertCursor.Insert(rowBuffer);
                        }

                        insertCursor.Flush();
                    }
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            return true;
        }


        /// <summary>
        /// Combines inherited closed valves with this sequence's own entries. Own entries win over
        /// inherited ones.
        /// </summary>
        public static Dictionary<string, UDFValveStatus> GetSequenceValveStatus(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            Dictionary<string, UDFValveStatus> pValves = new Dictionary<string, UDFValveStatus>();

            Dictionary<string, UDFValveStatus> pSeqValveDict = pSeqInfo.GetVavleDict();
            // true leaves the named sequence out, so this is the state that the sequence inherits.
            HashSet<string> pClosedValveSet = GetClosedValves(pZoneInfo, pSeqInfo.Name, true);
            if(pClosedValveSet != null)
            {
                foreach(string sID in pClosedValveSet)
                {
                    // Inherited valves become new Closed entries. Own entries are copied over
                    // afterwards as the same objects.
                    if (pSeqValveDict.ContainsKey(sID)) continue;
                    pValves[sID] = new UDFValveStatus { AssetId = sID, Status = SEQVavleStatus.Closed };
                }
            }            

            foreach (KeyValuePair<string, UDFValveStatus> kp in pSeqValveDict)
            {
                pValves[kp.Key] = kp.Value;
            }

            return pValves;
        }

        /// <summary>
        /// Replays valve actions from the zone's first sequence. A Closed entry adds the valve and
        /// any other status removes it, so the result is the set closed at that point. With
        /// bPreviousSeq the named sequence is excluded, which gives the state it inherits. Without
        /// it the named sequence is included. An unknown name replays all sequences.
        /// </summary>
        public static HashSet<string> GetClosedValves(UDFZoneInfo pZoneInfo, string sSeq, bool bPreviousSeq)
        {
            if (pZoneInfo == null || pZoneInfo.Sequences == null || pZoneInfo.Sequences.Count < 1) return null;

            HashSet<string> pClosedValveSet = new HashSet<string>();
            bool bFound = false;
            // Example: A closes V1 and V2, B opens V1, and C closes V3. For C with bPreviousSeq
            // true the result is {V2}, and with false it is {V2, V3}.
            foreach (UDFSequenceInfo pSeq in pZoneInfo.Sequences)
            {
                if (pSeq.Name == sSeq)
                {
                    if (bPreviousSeq)
                    {
                        break;
                    }
                    bFound = true;
                }

                if(pSeq.Valves != null && pSeq.Valves.Count > 0)
                {
                    foreach (UDFValveStatus vv in pSeq.Valves)
                    {
                        if (vv.Status == SEQVavleStatus.Closed)
                        {
                            if (!pClosedValveSet.Contains(vv.AssetId))
                                pClosedValveSet.Add(vv.AssetId);
                        }
                        else
                        {
                            if (pClosedValveSet.Contains(vv.AssetId))
                                pClosedValveSet.Remove(vv.AssetId);
                        }
                    }
                }

                if (bFound)
                {
                    break;
                }
            }

            return pClosedValveSet;
        }

        /// <summary>
        /// Picks the nearest pipe within rSearchDistance, reprojecting when the spatial references
        /// differ. It always returns true. When nothing is nearer than the search distance, PipeID
        /// is empty and Length equals the search distance, so callers must check PipeID.
        /// </summary>
        public static async Task<bool> GetClosestHydrantPipeAsync(Geometry pSelGeo, FeatureLayer pLayer, int nIDFldIndex, double rSearchDistance, UDFHydrant pUDFHydrant)
        {
            double rDist = rSearchDistance;
            RowCursor pCursor = await LayerWrapper.Search(pLayer, pSelGeo, rSearchDistance, "");

            string sID = "";
                        
            while (pCursor.MoveNext())
            {
                Row pRow = pCursor.Current;
                Geometry pGeo = ((Feature)pRow).GetShape();
                double rD = rSearchDistance;
                // References are compared by name. When the names differ, the pipe is projected
                // into the hydrant's reference before the distance is measured.
                if (pSelGeo.SpatialReference.Name == pGeo.SpatialReference.Name)
                {
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);
                }
                else
                {                    
                    pGeo = GeometryEngine.Instance.Project(pGeo, pSelGeo.SpatialReference);
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);                    
                }

                // A strict less-than means a pipe exactly at the search distance is not taken, and
                // between equally near pipes the first one read wins. Example: a distance of 10
                // with pipes at 3 and 7 gives the first pipe and a Length of 3.
                if (rD < rDist) 
                {
                    sID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nIDFldIndex]);
                    rDist = rD;
                }
            }
            pUDFHydrant.PipeID = sID;
            pUDFHydrant.Length = (float)Math.Round(rDist, 2);
            return true;
        }


        /// <summary>
        /// Finds the model pipe a hydrant feeds from. A saved-selection hydrant must have exactly
        /// one adjacent link. A layer hydrant uses the cached or nearest pipe, which must exist in
        /// the model. The method returns "" or null on failure.
        /// </summary>
        public static async Task<string> GetHydrantPipeAsync(string sHydrantID, UDFOptions pUDFOptions, UDFAssetModelInfo pUDFModel, WaterModelInfo pWaterModelInfo)
        {
            // Ensures a hydrant record exists, created with the default emitter coefficient and
            // marked dirty, because the layer path below caches PipeID on it.
            if (pUDFModel.Hydrants == null) pUDFModel.Hydrants = new Dictionary<string, UDFHydrant>();
            UDFHydrant pHydrant = null;
            if (pUDFModel.Hydrants.ContainsKey(sHydrantID)) pHydrant = pUDFModel.Hydrants[sHydrantID];
            if (pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                pHydrant.AssetId = sHydrantID;
                pUDFModel.Hydrants[sHydrantID] = pHydrant;
                pUDFModel.Dirty = true;
            }


            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.SavedSelection)
            {
                List<string> pList = new List<string>();
                // When FindAdjacentLinks returns false, the method falls through to the final
                // empty string with no message.
                if (pWaterModelInfo.FindAdjacentLinks(sHydrantID, ref pList))
                {
                    if (pList == null || pList.Count < 1)
                    {
                        ServiceModule.ShowMsg("Hydrant " + sHydrantID + " is not connected to any pipes.", MessageCategory.Error);
                        return "";
                    }

                    if (pList.Count > 1)
                    {
                        ServiceModule.ShowMsg("Hydrant " + sHydrantID + " is connected to more than one pipe.", MessageCategory.Error);                        
                        return "";
                    }

                    return pList[0];
                }
            }
            else
            {
                //Need to find the pipe close to the hydrant.
                string sPipeID = pHydrant.PipeID;
                // A cached PipeID is reused. An empty one triggers the nearest-pipe search, whose
                // result is cached and marked dirty.
                if (string.IsNullOrEmpty(sPipeID))
                {
                    sPipeID = await GetHydrantPipeAsync(pUDFOptions, pHydrant);
                    if (string.IsNullOrEmpty(sPipeID)) return null;
                    pHydrant.PipeID = sPipeID;
                    pUDFModel.Dirty = true;
                }

                //Check DB to see if the pipe is within model configuration
                Pipe pPipeInfo = pWaterModelInfo.Pipes.FirstOrDefault(p => p. AssetId  == sPipeID);
                // The cached or found pipe must exist in the given model. A stale cached ID fails
                // here with a message.
                if (pPipeInfo == null)
                {
                    ServiceModule.ShowMsg("Could not locate the record of Pipe '" + sPipeID + "' in DB.", MessageCategory.Error);
                    return null;
                }


                return sPipeID;
            }
            return "";
        }




     

        /// <summary>
        /// Adds the ID only when it is absent. For a HashSet this matches Add itself, and for a
        /// List it keeps the entries unique in insertion order.
        /// </summary>
        private static void AddToList(HashSet<string> pList, string sID)
        {
            if (!pList.Contains(sID))
                pList.Add(sID);
        }

        private static void AddToList(List<string> pList, string sID)
        {
            if (!pList.Contains(sID))
                pList.Add(sID);
        }


        /// <summary>
        /// Returns the first pipe end node, From before To, that is in the closable set, or "" when
        /// there is none.
        /// </summary>
        private static string GetClosedNode(string sPipeID, Dictionary<string, Pipe> pPipeDict, HashSet<string> pClosableNodeSet)
        {
            if (!pPipeDict.ContainsKey(sPipeID)) return "";
            Pipe pPipe = pPipeDict[sPipeID];
            
            if (pClosableNodeSet.Contains(pPipe.FromNodeId))
                return pPipe.FromNodeId;

            if (pClosableNodeSet.Contains(pPipe.ToNodeId))
                return pPipe.ToNodeId;

            return "";
        }



        /// <summary>
        /// The path counts as reaching its source end when at most one flushing pipe is still
        /// unvisited. Branches there are not isolated, since they feed the flush.
        /// </summary>
        private static bool IsSourcePipe(HashSet<string> pVisitedPipeList, HashSet<string> pFlushingPipeList)
        {
            // Example: with five flushing pipes and four visited, the difference is 1 and the
            // result is true.
            return (pFlushingPipeList.Count - pVisitedPipeList.Count) <= 1;
        }

        /// <summary>
        /// Walks outward from a branch pipe until each direction meets a valve, and collects the
        /// valves to close. Pipes on the flush path stop the walk. More than 20 visited branch
        /// pipes aborts with false. Neighbours are found by end-point proximity (0.1), and whether
        /// a neighbour starts or ends at the shared point decides which way the walk continues.
        /// </summary>
        private static async Task<bool> IsolateNonFlushingPipeAsync(Feature pPipeFeature, FeatureLayer pAssetLayer, string sPipeIDField, FeatureLayer pValveLayer, int nValveIDFld, 
                                                              Dictionary<string, Pipe> pPipeDict, HashSet<string> pClosableNodeSet, 
                                                              List<string> pClosedValveList, HashSet<string> pFlushPipeIDList, HashSet<string> pClosedPipeList,
                                                              int nTraceDirection = 0, double rValveLatDistance = 0.1, string sValveWhereClause = "")
        {
            if (pPipeFeature == null) return false;

            // With no valve layer, a non-empty set of closable nodes is required, because the
            // valves are then model nodes.
            if (pValveLayer == null)
            {
                if (pClosableNodeSet == null || pClosableNodeSet.Count < 1) 
                {
                    return false;
                }
            }

            string sPipeID = "";
            if (!string.IsNullOrEmpty(sPipeIDField))
            {
                if (pPipeFeature.FindField(sPipeIDField) >= 0)
                {
                    sPipeID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
                }
            }

            if (string.IsNullOrEmpty(sPipeID))
            {
                ServiceModule.ShowMsg("Empty pipe ID found.", MessageCategory.Error);
                return false;
            }

            // Already visited or part of the flush path. This stops cycles and keeps the flush
            // path open.
            if (pClosedPipeList.Contains(sPipeID)) return true;
            //Check if the line is in flush pipe list
            if (pFlushPipeIDList.Contains(sPipeID)) return true;

            // The pipe is marked before any recursion, so neighbours that lead back to it stop at
            // once.
            AddToList(pClosedPipeList, sPipeID);

            // The set is shared by every branch of one IsolateSequence call, so the limit of 20
            // counts pipes across all branches of the sequence.
            if (pClosedPipeList.Count > 20)
            {
                ServiceModule.ShowMsg("No sufficient valves to isolate the pipe.", MessageCategory.Error);
                return false;
            }

            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            bool bValveFound = false;
            // Node mode checks this pipe's end nodes against the closable set. Layer mode buffers
            // the pipe and takes a valve feature found in the buffer.
            if (pClosableNodeSet != null)
            {
                //Check if any node of the lines is valves.
                string sCloseNode = GetClosedNode(sPipeID, pPipeDict, pClosableNodeSet);
                if (!string.IsNullOrEmpty(sCloseNode))
                {
                    AddToList(pClosedValveList, sCloseNode);
                    bValveFound = true;
                }
            }
            else
            {
                Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, SpatialRelationship.Intersects, sValveWhereClause);
                if (pValveCursor != null)
                {
                    // Only the first valve found in the buffer is used.
                    if (pValveCursor.MoveNext())
                    {
                        Row pValve = pValveCursor.Current;
                        string sValveID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pValve[nValveIDFld]);
                        if (string.IsNullOrEmpty(sValveID))
                        {
                            ServiceModule.ShowMsg("Empty valve ID found.", MessageCategory.Error);
                            return false;
                        }

                        AddToList(pClosedValveList, sValveID);
                        bValveFound = true;
                    }
                }
            }


            //Look for up and down stream          
            if (nTraceDirection == 0 || nTraceDirection == -1)//Trace upstream
            {
                // Direction 0 traces both ends, -1 only the first-vertex end and 1 only the
                // last-vertex end. A valve found on this pipe stops the trace in both directions.
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);

                    // The where clause excludes the current pipe, so the search does not find the
                    // pipe itself.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'", SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();

                            // A neighbour that starts at the shared point is continued at its far
                            // end with direction 1. One that ends there is continued at its first
                            // vertex with -1.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, 
                                    pClosedValveList, pFlushPipeIDList, pClosedPipeList, 1, rValveLatDistance, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, 
                                    pClosedValveList, pFlushPipeIDList, pClosedPipeList, -1, rValveLatDistance, sValveWhereClause);
                            }
                        }
                    }
                }
            }

            if (nTraceDirection == 0 || nTraceDirection == 1)//Trace downstream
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

                            // The same start-or-end test decides how the walk continues past the
                            // downstream end.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, 
                                    pClosedValveList, pFlushPipeIDList, pClosedPipeList, 1, rValveLatDistance, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, 
                                    pClosedValveList, pFlushPipeIDList, pClosedPipeList, -1, rValveLatDistance, sValveWhereClause);
                            }
                        }
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Walks the flushing pipes as a chain starting from the primary hydrant pipe. Each
        /// non-flushing branch off the path is isolated through IsolateNonFlushingPipeAsync. The
        /// method fails when a node leads to more than one unvisited flushing pipe. It returns the
        /// valves to close, or null on any error.
        /// </summary>
        public static async Task<List<string>> IsolateSequence(UDFSequenceInfo pSeqInfo, UDFOptions pUDFOptions, UDFAssetModelInfo pUDFModel, WaterModelInfo pWaterModelInfo)
        {
            if (string.IsNullOrEmpty(pSeqInfo.PrimaryHydrant)) return null;
                        
            // The hydrant pipes are resolved first. In layer mode this can also cache PipeID on
            // the hydrant records.
            string sHydrantPipe1 = await GetHydrantPipeAsync(pSeqInfo.PrimaryHydrant, pUDFOptions, pUDFModel, pWaterModelInfo);
            if(string.IsNullOrEmpty(sHydrantPipe1))
            {
                ServiceModule.ShowMsg("Could not locate the pipe connected to the 1st hydrant.", MessageCategory.Error);
                return null;
            }
            string sHydrantPipe2 = "";
            if (!string.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                sHydrantPipe2 = await GetHydrantPipeAsync(pSeqInfo.SecondaryHydrant, pUDFOptions, pUDFModel, pWaterModelInfo);
                if (string.IsNullOrEmpty(sHydrantPipe2))
                {
                    ServiceModule.ShowMsg("Could not locate the pipe connected to the 2nd hydrant.", MessageCategory.Error);
                    return null;
                }
            }



            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return null;

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return null;

            string sPipeIDField = pRegInfo.GetPipeAssetIDField();

            FeatureLayer pValveLayer = null;
            int nValveIDFld = -1;
            HashSet<string> pClosableNodeSet = null;
            // Layer mode needs the valve layer and its ID field. Saved-selection mode needs a
            // non-empty selection, and its asset IDs become the closable node set.
            if (pUDFOptions.ValveDatasource == UDFValveDatasource.Layer)
            {
                if (string.IsNullOrEmpty(pUDFOptions.ValveLayer))
                {
                    ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Error);
                    return null;
                }
                if (string.IsNullOrEmpty(pUDFOptions.ValveIDFld))
                {
                    ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Error);
                    return null;
                }

                pValveLayer = LayerWrapper.GetFeatureLayer(pUDFOptions.ValveLayer);
                if (pValveLayer == null)
                {
                    ServiceModule.ShowMsg("Could not locate the valve layer.", MessageCategory.Error);
                    return null;
                }
                nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, pUDFOptions.ValveIDFld);
                if (nValveIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find valve ID field.", MessageCategory.Error);
                    return null;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(pUDFOptions.ValveSelection))
                {
                    ServiceModule.ShowMsg("Valve saved selection ID is empty.", MessageCategory.Error);
                    return null;
                }                
                if (!string.IsNullOrEmpty(pUDFOptions.ValveSelection))
                {
                    SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pUDFOptions.ValveSelection);
                    if (pSelInfo != null)
                    {
                        pClosableNodeSet = pSelInfo.GetAssetIDs(0);
                        if (pClosableNodeSet != null && pClosableNodeSet.Count < 1) pClosableNodeSet = null;
                    }
                }
                if (pClosableNodeSet == null)
                {
                    ServiceModule.ShowMsg("Valve saved selection is empty.", MessageCategory.Error);
                    return null;
                }
            }
            



            //Bulid tree map==============================
            CyneTra.Core.GraphTree.Map pGraphMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pWaterModelInfo, null, null, false, false);
            // The graph gives each node its connected edges, named by pipe ID, which drive the
            // chain walk.
            if (pGraphMap == null) return null;

            Dictionary<string, Node> pNodeDict = pGraphMap.GetNodeDictionary();
            Dictionary<string, Pipe> pPipeDict = pWaterModelInfo.GetPipeDictionary(false);

            HashSet<string> pPipeSet = pSeqInfo.GetPipeSet();

            HashSet<string> pVisitedPipes = new HashSet<string>();
            // The walk starts at the primary hydrant pipe and, at each step, looks at both end
            // nodes of the current pipe.
            string sNextPipeID = sHydrantPipe1;

            List<string> pClosedValveList = new List<string>();
            HashSet<string> pClosedPipeList = new HashSet<string>();

            bool bResult = await QueuedTask.Run(async () =>
            {
                while (!string.IsNullOrEmpty(sNextPipeID))
                {
                    if (!pPipeDict.ContainsKey(sNextPipeID))
                    {
                        ServiceModule.ShowMsg("Could not find pipe " + sNextPipeID + ".", MessageCategory.Error);
                        return false;
                    }
                    Pipe pPipe = pPipeDict[sNextPipeID];
                    if (string.IsNullOrEmpty(pPipe.FromNodeId))
                    {
                        ServiceModule.ShowMsg("Pipe " + sNextPipeID + "'s upstream ID is empty.", MessageCategory.Error);
                        return false;
                    }
                    if (!pNodeDict.ContainsKey(pPipe.FromNodeId))
                    {
                        ServiceModule.ShowMsg("Node " + pPipe.FromNodeId + " could not be found.", MessageCategory.Error);
                        return false;
                    }

                    //Trace upstream
                    string sNextFromPipeID = "";
                    
                    Node pFromNode = pNodeDict[pPipe.FromNodeId];
                    if (pFromNode.Connections != null)
                    {
                        foreach (Edge pEdge in pFromNode.Connections)
                        {
                            if (pEdge.Name == sNextPipeID)//Current pipe, skip
                                continue;
                            if (pVisitedPipes.Contains(pEdge.Name)) continue;
                            // The second hydrant's pipe is neither followed nor isolated.
                            if (pEdge.Name == sHydrantPipe2) continue; //Junction hydrant pipe


                            if (pPipeSet.Contains(pEdge.Name))
                            {
                                if (string.IsNullOrEmpty(sNextFromPipeID))
                                {
                                    sNextFromPipeID = pEdge.Name;
                                }
                                else
                                {
                                    ServiceModule.ShowMsg("Pipe " + pEdge.Name + " connected to more than 1 flushing pipe.", MessageCategory.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (IsSourcePipe(pVisitedPipes, pPipeSet))//This is fromein in the reverse direction
                                    continue;
                                //Add to isolate list
                                Feature pPipeFeature = await AssetModule.SelectAssetByID(5, pEdge.Name, false, false);
                                if (pPipeFeature == null)
                                {
                                    ServiceModule.ShowMsg("Could not locate pipe '" + pEdge.Name + "'.", MessageCategory.Error);
                                    return false;
                                }

                                // Each branch starts with direction 0 and a lateral distance of
                                // 0.1, and all branches share one closed-pipe set.
                                if (!await IsolateNonFlushingPipeAsync(pPipeFeature, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pPipeSet, pClosedPipeList, 0, 0.1, pUDFOptions.ValveWhereClause))
                                {                                    
                                    return false;
                                }
                            }
                        }
                    }



                    if (string.IsNullOrEmpty(pPipe.ToNodeId))
                    {
                        ServiceModule.ShowMsg("Pipe " + sNextPipeID + "'s downstream ID is empty.", MessageCategory.Error);
                        return false;
                    }
                    if (!pNodeDict.ContainsKey(pPipe.ToNodeId))
                    {
                        ServiceModule.ShowMsg("Node " + pPipe.ToNodeId + " could not be found.", MessageCategory.Error);
                        return false;
                    }

                    Node pToNode = pNodeDict[pPipe.ToNodeId];
                    string sNextToPipeID = "";
                    if (pToNode.Connections != null)
                    {
                        foreach (Edge pEdge in pToNode.Connections)
                        {
                            if (pEdge.Name == sNextPipeID) //Current pipe, skip
                                continue;

                            if (pVisitedPipes.Contains(pEdge.Name)) continue;
                            if (pEdge.Name == sHydrantPipe2) continue; //Junction hydrant pipe

                            if (pPipeSet.Contains(pEdge.Name))
                            {
                                if (string.IsNullOrEmpty(sNextToPipeID))
                                {
                                    sNextToPipeID = pEdge.Name;
                                }
                                else
                                {
                                    ServiceModule.ShowMsg("Pipe " + pEdge.Name + " connected to more than 1 flushing pipe.", MessageCategory.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (IsSourcePipe(pVisitedPipes, pPipeSet))//This is from ein in the reverse direction
                                    continue;

                                Feature pPipeFeature = await AssetModule.SelectAssetByID(5, pEdge.Name, false, false);
                                if (pPipeFeature == null)
                                {
                                    ServiceModule.ShowMsg("Could not locate pipe '" + pEdge.Name + "'.", MessageCategory.Error);
                                    return false;
                                }
                                if (!await IsolateNonFlushingPipeAsync(pPipeFeature, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pPipeSet, pClosedPipeList, 0, 0.1, pUDFOptions.ValveWhereClause))
                                {                                    
                                    return false;
                                }
                            }
                        }
                    }

                    // The pipe is marked visited only after both ends are checked. Until then, the
                    // name test against sNextPipeID keeps it from being picked as its own
                    // neighbour.
                    pVisitedPipes.Add(sNextPipeID);

                    // Different flushing continuations at the two ends mean the path forks, and
                    // the walk fails.
                    if (!string.IsNullOrEmpty(sNextFromPipeID) && !string.IsNullOrEmpty(sNextToPipeID) && sNextFromPipeID != sNextToPipeID)
                    {
                        ServiceModule.ShowMsg("Pipe " + sNextFromPipeID + " is not properly connected to other flushing pipes.", MessageCategory.Error);
                        return false;
                    }

                    // When both ends offer the same next pipe, either assignment gives it. An
                    // empty result ends the walk.
                    sNextPipeID = "";
                    // The To side wins when both sides are set, which can only happen when both
                    // name the same pipe.
                    if (!string.IsNullOrEmpty(sNextFromPipeID))
                        sNextPipeID = sNextFromPipeID;
                    if (!string.IsNullOrEmpty(sNextToPipeID))
                        sNextPipeID = sNextToPipeID;
                }

                return true;
            });

            if (!bResult) return null;

            return pClosedValveList;
        }



        /// <summary>
        /// Turns the isolation result into status changes against the inherited state. Valves
        /// closed before and not needed now become Open, and newly needed valves become Closed.
        /// Valves that were already closed and are still needed are left out.
        /// </summary>
        public static async Task<Dictionary<string, SEQVavleStatus>> AutoIsolateAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModel)
        {
            if (pSeqInfo == null || pZoneInfo == null || pZoneInfo.Sequences == null || pZoneInfo.Sequences.Count < 1) return null;

            UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
            if (pUDFOptions == null) return null;

            if (string.IsNullOrEmpty(pSeqInfo.PrimaryHydrant))
            {
                ServiceModule.ShowMsg("The flushing hydrant is empty.", MessageCategory.Error);
                return null;
            }

            WaterModelInfo pModelInfo  = ModelService.GetInstance().ModelInfo;
            if(pModelInfo == null || pModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                return null;
            }


            List<string> pClosedValves = await IsolateSequence(pSeqInfo, pUDFOptions, pUDFModel, pModelInfo);
            if (pClosedValves == null) return null;
            HashSet<string> pClosedSet = new HashSet<string>(pClosedValves);

            // The closed state inherited from the sequences before this one.
            HashSet<string> pOpenValves = GetClosedValves(pZoneInfo, pSeqInfo.Name, true);

            Dictionary<string, SEQVavleStatus> pValves = new Dictionary<string, SEQVavleStatus>();
            if (pOpenValves != null)
            {
                foreach (string sID in pOpenValves)
                {
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (pClosedSet.Contains(sID)) continue;
                    pValves[sID] = SEQVavleStatus.Open;
                }
            }
            // Example: inherited {V1, V2} and needed {V2, V3} give V1 Open and V3 Closed, and V2
            // is left out.
            foreach (string sID in pClosedSet)
            {
                if (string.IsNullOrEmpty(sID)) continue;
                if (pOpenValves.Contains(sID)) continue;
                pValves[sID] = SEQVavleStatus.Closed;                
            }

            return pValves;
        }
        #region UDF Editor

        /// <summary>
        /// Requires a UDF asset model and a passing license check before the editor opens. The
        /// dialog receives the model's flow unit.
        /// </summary>
        public static async void UDFHydrantEditor()
        {
            UDFAssetModelInfo pModelInfo = AssetService.GetInstance().GetUDFAssetModelInfo();
            if (pModelInfo == null) return;

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water Pro license to luanch UDF Editor.", MessageCategory.Error);
                return;
            }

            frmHydrantAttributes frm = new frmHydrantAttributes();
            FlowUnit nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            if (await frm.Init(pModelInfo, nFlowUnit))
                frm.ShowDialog();
        }

        /// <summary>
        /// Same checks as the hydrant editor, then the pipe attribute dialog opens.
        /// </summary>
        public static async void UDFPipeEditor()
        {
            UDFAssetModelInfo pModelInfo = AssetService.GetInstance().GetUDFAssetModelInfo();
            if (pModelInfo == null) return;

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water Pro license to luanch UDF Editor.", MessageCategory.Error);
                return;
            }


            frmPipeAttributes frm = new frmPipeAttributes();
            FlowUnit nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            if (await frm.Init(pModelInfo, nFlowUnit))
                frm.ShowDialog();
        }

        /// <summary>
        /// A point pick is buffered by 3 map units so it can hit a hydrant. For other shapes the
        /// Contains selection mode is honoured. Nothing is selected when the layer is hidden.
        /// </summary>
        public static async Task<bool> AddUDFSelection(Geometry? pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            //If it's a point, it will need to create a buffer            
            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            // A point is buffered by 3 map units. Other shapes are used as given, with Contains
            // when that selection mode is active.
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else
            {
                //Select shapes that are completed contained by buffer
                if (SelectionEnvironment.SelectionMethod == SelectionMethod.Contains)
                    nSpatilRelate = SpatialRelationship.Contains;
            }

            FeatureLayer pLayer = UDFMapping.GetUDFHydrantLayer();
            if (pLayer == null) return false;
            if (!pLayer.IsVisible) return false;

            // A non-negative override is cast to the combination enum, and otherwise the
            // application's current method is used. Removal always subtracts.
            if (bAddAsset)
            {
                if (nOverwriteCombineMethod >= 0)
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                else
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
            }
            else
            {
                await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Subtract, nSpatilRelate);
            }            

            return true;
        }

        public static void AutoAssociateHyrant()
        {
            ProgressStatusInfo pInfo = new ProgressStatusInfo("Associate Hydrants");

            frmCreateProgressStatus ctl = new frmCreateProgressStatus();
            ctl.BackgroundWorker.DoWork += DoWorkAssociate;
            // The handler is attached before Init, so the worker has its work item when the form
            // starts it. Nothing is shown if Init fails.
            if (!ctl.Init(pInfo, true))
                return;
            ctl.Show();
        }
        /// <summary>
        /// Runs on the worker thread. It waits for the async job in 100 ms slices and pumps
        /// messages in between, so the UI stays responsive.
        /// </summary>
        private static void DoWorkAssociate(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker pWorker = sender as BackgroundWorker;
            if (pWorker != null)
            {
                ProgressStatusInfo pInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pInfo.Worker = pWorker;
                pInfo.WorkEventArgs = e;
                pInfo.Message = "Associate hydrants ...";
                Task task = AssociateHydrants(pInfo);
                // Blocks the worker thread until the job ends, pumping messages every 100 ms.
                while (!task.Wait(100))
                {

                    System.Windows.Forms.Application.DoEvents();
                }

            }
        }

        /// <summary>
        /// Links hydrants to their nearest pipe and interpolates their elevation from the pipe's
        /// end junctions with inverse-distance weights. For example, Z values 10 and 20 at
        /// distances 30 and 10 give 17.5. A junction that is not found keeps distance 999999 and
        /// elevation 0. The selection is used when there is one, and the where clause otherwise.
        /// Existing pipe ids are kept unless OverwritePipeID is set. Results are saved only when at
        /// least one hydrant is linked.
        /// </summary>
        private static async Task AssociateHydrants(ProgressStatusInfo pStatusInfo)
        {
            try
            {
                UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
                if (pUDFOptions == null) return;

                // Saved-selection hydrants are not associated here. The method only shows the
                // message and returns.
                if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.SavedSelection)
                {
                    ServiceModule.ShowMsg("Hydrants within a saved selection have been associated to pipes.", MessageCategory.Error);
                    return;
                }

                FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
                if (pHydrantLayer == null)
                {
                    ServiceModule.ShowMsg("The hydrant layer is empty.", MessageCategory.Error);                    
                    return;
                }
                int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pUDFOptions.HydrantIDFld);
                if (nHydrantIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find hydrant ID field.", MessageCategory.Error);
                    return;
                }

                FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
                if (pPipeLayer == null)
                {
                    ServiceModule.ShowMsg("The pipe layer is empty.", MessageCategory.Error);
                    return;
                }

                AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                int nPipeIDField = await LayerWrapper.FindFieldAsync(pPipeLayer, pAssetReginfo.GetPipeAssetIDField());
                if (nPipeIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find pipe ID field.", MessageCategory.Error);
                    return;
                }

                
                RowCursor pAssetCursor = null;
                int nTotalHydrant = 0;
                // With a non-empty selection, the cursor searches the selection with the where
                // clause also applied. Otherwise the whole layer is searched with the clause.
                Selection pSelection = await LayerWrapper.GetSelection(pHydrantLayer);
                if (pSelection != null)
                {
                    long nSelectedCount = await LayerWrapper.GetCount(pSelection);
                    nTotalHydrant = (int)nSelectedCount;
                    if (nTotalHydrant > 0)
                    { 
                        pAssetCursor = await LayerWrapper.Search(pSelection, pUDFOptions.HydrantWhereClause, "");                                           
                    }
                }
                if (pAssetCursor == null)//No hydrants are selected. Honor the where clause
                {
                    pAssetCursor = await LayerWrapper.Search(pHydrantLayer, pUDFOptions.HydrantWhereClause, "");
                    long nSelectedCount = await LayerWrapper.GetCount(pHydrantLayer, pUDFOptions.HydrantWhereClause);
                    nTotalHydrant = (int)nSelectedCount;
                }               


                if (pAssetCursor == null || nTotalHydrant < 1)
                {
                    ServiceModule.ShowMsg("The hydrant layer is empty or invalid.", MessageCategory.Error);
                    return;
                }

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Pipes == null)
                {
                    ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                    return;
                }

                

                //Check exists first
                UDFAssetModelInfo pUDFModel = AssetService.GetInstance().GetUDFAssetModelInfo();
                if (pUDFModel == null) return;
                if (pUDFModel.Hydrants == null) pUDFModel.Hydrants = new Dictionary<string, UDFHydrant>();

                // The junction lookup gives end-node coordinates and elevations, and the pipe
                // lookup confirms that a pipe exists in the model.
                Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
                Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

                int nTotal = 0;

                await QueuedTask.Run(async () => {
                    int nCounter = 0;
                    while (pAssetCursor.MoveNext())
                    {
                        if (pStatusInfo != null)
                        {
                            if (pStatusInfo.Worker.CancellationPending)
                            {
                                pStatusInfo.WorkEventArgs.Cancel = true;
                                return;
                            }
                            // The percentage is reported only when it rises, which avoids a flood
                            // of progress events.
                            int percentComplete = (100 * nCounter) / nTotalHydrant;
                            if (percentComplete > pStatusInfo.HighestPercentageReached)
                            {
                                pStatusInfo.HighestPercentageReached = percentComplete;
                                pStatusInfo.Worker.ReportProgress(percentComplete);
                            }
                            nCounter++;
                        }

                        Feature pAssetRow = (Feature)pAssetCursor.Current;
                        string sAssetID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pAssetRow[nHydrantIDField]);
                        if (string.IsNullOrEmpty(sAssetID)) continue;

                        
                        UDFHydrant pUDFHydrant = null;
                        if (!pUDFModel.Hydrants.ContainsKey(sAssetID))
                        {
                            pUDFHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff);
                            pUDFHydrant.AssetId = sAssetID;
                        }
                        else
                        {
                            pUDFHydrant = pUDFModel.Hydrants[sAssetID];
                            if (!pUDFOptions.OverwritePipeID && !string.IsNullOrWhiteSpace(pUDFHydrant.PipeID))
                                continue;
                        }

                        MapPoint pHydrantPt = (MapPoint)pAssetRow.GetShape();
                        // The search writes PipeID and Length onto the record. An empty PipeID is
                        // not in the pipe dictionary, so that hydrant is skipped below.
                        if (!await GetClosestHydrantPipeAsync(pHydrantPt, pPipeLayer, nPipeIDField, pUDFOptions.HydrantDistance, pUDFHydrant)) continue;
                                                
                        string sPipeID = pUDFHydrant.PipeID;
                        if (pPipeDict.ContainsKey(sPipeID))
                        {
                            double rFromDist = 999999;
                            double rToDist = 999999;

                            float rFromElv = 0;
                            float rToElv = 0;

                            Pipe pPipe = pPipeDict[sPipeID];
                            if (!string.IsNullOrEmpty(pPipe.FromNodeId) && pJunctionDict.ContainsKey(pPipe.FromNodeId))
                            {
                                Junction pJnt = pJunctionDict[pPipe.FromNodeId];
                                rFromElv = pJnt.Elevation;
                                rFromDist = Math.Sqrt((pHydrantPt.X - pJnt.X) * (pHydrantPt.X - pJnt.X) + (pHydrantPt.Y - pJnt.Y) * (pHydrantPt.Y - pJnt.Y));
                            }
                            if (!string.IsNullOrEmpty(pPipe.ToNodeId) && pJunctionDict.ContainsKey(pPipe.ToNodeId))
                            {
                                Junction pJnt = pJunctionDict[pPipe.ToNodeId];
                                rToElv = pJnt.Elevation;
                                rToDist = Math.Sqrt((pHydrantPt.X - pJnt.X) * (pHydrantPt.X - pJnt.X) + (pHydrantPt.Y - pJnt.Y) * (pHydrantPt.Y - pJnt.Y));
                            }

                            if (rFromDist + rToDist > 0)
                            {
                                // If one junction is missing, its distance of 999999 gives the
                                // found junction almost all the weight. If both are missing, the
                                // result is 0.
                                double rElv = (rFromElv * rToDist + rToElv * rFromDist) / (rFromDist + rToDist);
                                pUDFHydrant.Elevation = (float) Math.Round(rElv, 2);
                            }


                            // Only hydrants whose pipe exists in the model are stored, so new
                            // records are dropped when no pipe is found.
                            pUDFModel.Hydrants[sAssetID] = pUDFHydrant;
                            nTotal++;
                        }
                    }
                });
                // The UDF model is saved only when at least one hydrant was stored.
                if (nTotal > 0)
                {
                    AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
                }

                ServiceModule.ShowMsg(nTotal.ToString() + " hydrant(s) associated to the pipes.", MessageCategory.Error);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            
        }
#endregion
    }
}
