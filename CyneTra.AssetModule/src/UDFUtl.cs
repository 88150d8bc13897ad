/*
 * Plans and models flushing sequences for zones of a water network, using ArcGIS Pro layers and
 * the EPANET toolkit reached through CyneTra.Application.Engine.WaterEngineAPI. Dialog helpers
 * create and edit zones and sequences. RunSequenceAsync clones the shared hydraulic model, splits
 * each flushing hydrant's pipe to add connect and hydrant junctions and a lateral pipe, and works
 * out which pipes closed valves shut. RunSequenceModel then steps the engine to the sequence start
 * time and writes per-hydrant parameters and per-pipe and per-junction results onto the sequence.
 * The Populate methods copy those results into UDFPipe, UDFHydrant and UDFValve feature classes,
 * and IsolateSequence walks the flushing pipe chain to find the valves to close. Sequences carry
 * state across methods through Status and Message, while UDFAssetModelInfo caches hydrant
 * attributes and raises Dirty whenever that cache changes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule.UDF;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// All members are static. Most methods report failure by returning false or null and by
    /// writing a text into the sequence's Message, and usually its Status as well, rather than by
    /// throwing.
    /// </summary>
    public class UDFUtl
    {
        /// <summary>
        /// Serves three purposes. It is the velocity at or below which a pipe counts as not
        /// flowing. It is the default search distance when matching valves to pipes. It is also the
        /// buffer radius and distance tolerance used to decide whether two pipe end points meet.
        /// </summary>
        public const Double UDF_ZERO_VELOCITY = 0.1;

        /// <summary>
        /// Opens the options dialog against the asset registry. It does nothing if there is no
        /// registry or if the form's asynchronous init fails.
        /// </summary>
        public async static void LuanchUDFOptons()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // Gives the dialog an options object to edit when the registry has none yet.
            if (pRegInfo.UDFOptions == null) pRegInfo.UDFOptions = new UDFOptions();
            frmUDFOptions frm = new frmUDFOptions();
            if (!await frm.InitAsync(pRegInfo)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Looks up the zone by name and hands it to the object overload. An unknown name returns
        /// silently.
        /// </summary>
        public static void EditUDFZone(String sName, bool bClone = false, String sActiveSeq = "")
        {
            UDFZoneInfo pZoneInfo = CyneTra.Application.AssetService.GetInstance().GetUDFZoneInfo(sName);
            if (pZoneInfo == null) return;
            EditUDFZone(pZoneInfo, bClone, sActiveSeq);
        }

        /// <summary>
        /// Builds a print range that starts at the registry's active sequence and covers pages 1
        /// through the sequence count, then shows the print-range dialog for the zone. Any
        /// exception is shown as a warning rather than thrown.
        /// </summary>
        public async static void FlushBook(String sName)
        {
            try
            {
                UDFZoneInfo pZoneInfo = CyneTra.Application.AssetService.GetInstance().GetUDFZoneInfo(sName);
                if (pZoneInfo == null) return;
                AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;
                UDFOptions pUDFOptions = CyneTra.Application.AssetService.GetInstance().GetUDFOptions();
                if (pUDFOptions == null) return;
                // A zone with no sequences has nothing to print, so no dialog opens.
                if (pZoneInfo == null || pZoneInfo.Sequences == null || pZoneInfo.Sequences.Count < 1) return;

                String sActiveSeq = pRegInfo.UDFActiveSeq;
                UDFSequencePrintRange pPrintRange = new UDFSequencePrintRange();
                pPrintRange.Current = sActiveSeq;
                pPrintRange.Start = 1;
                // Page numbers are 1-based positions in the zone's sequence list; for example,
                // five sequences give Start 1 and End 5.
                pPrintRange.End = pZoneInfo.Sequences.Count;

                frmUDFPrintRange frmPrint = new frmUDFPrintRange();
                frmPrint.m_pZoneInfo = pZoneInfo;
                frmPrint.m_pUDFOptions = pUDFOptions;
                if (!frmPrint.Init(pPrintRange)) return;
                frmPrint.ShowDialog();
                if (!frmPrint.m_bOK) return;
            }
            catch (Exception ex)
            {
                // async void cannot surface exceptions to a caller, so they are reported here.
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// For each sequence that passes the range filter, this selects and zooms to the sequence,
        /// exports the active map to a PNG named zone_sequence.png, and returns one print record
        /// per successful export. It returns null if no image folder is available. Because each
        /// pass changes the map selection and extent, the map is left showing the last exported
        /// sequence.
        /// </summary>
        public async static Task<List<UDFSequencePrint>> GetPrintListAsync(UDFZoneInfo pZoneInfo, UDFSequencePrintRange pPrintRange, Boolean bLandscape = false)
        {
            String sImagePath = CyneTra.Application.AssetService.GetInstance().GetUDFImagePath(true);
            if (String.IsNullOrEmpty(sImagePath)) return null;

            int nTotal = pZoneInfo.Sequences.Count;
            List<UDFSequencePrint> pList = new List<UDFSequencePrint>();
            for (int i = 0; i < nTotal; i++)
            {
                UDFSequenceInfo pSeqInfo = pZoneInfo.Sequences[i];
                if (pSeqInfo == null) continue;

                // CurrentSeqOnly matches on the sequence name. SelectedPageOnly keeps the
                // inclusive 1-based span Start..End; for example, Start 2 and End 3 keep indexes 1
                // and 2. Any other range type keeps every sequence.
                if (pPrintRange.Type == SequencePrintRangeType.CurrentSeqOnly)
                {
                    if (pSeqInfo.Name != pPrintRange.Current) continue;
                }
                else if (pPrintRange.Type == SequencePrintRangeType.SelectedPageOnly)
                {
                    if (i + 1 < pPrintRange.Start) continue;
                    if (i + 1 > pPrintRange.End) continue;
                }

                UDFSequencePrint pSeqPrint = new UDFSequencePrint(pSeqInfo);

                // These are valves closed by earlier sequences that this sequence does not
                // mention. They stay closed while it runs, so they are listed on the printout.
                var pRemainingClosedValves = GetRemainingClosedValves(pZoneInfo, pSeqInfo);
                if (pRemainingClosedValves != null && pRemainingClosedValves.Count > 0)
                {
                    // For example, leftover valves V1 and V2 give "(V1,V2)". If the record already
                    // lists closed valves as "V3", the result is "V3 (V1,V2)".
                    string sRemainingClosedValves = "(" + string.Join(",", pRemainingClosedValves) + ")";
                    pSeqPrint.ValveClose = string.IsNullOrWhiteSpace(pSeqPrint.ValveClose)
                        ? sRemainingClosedValves
                        : pSeqPrint.ValveClose + " " + sRemainingClosedValves;
                }

                String sImageFile = "";
                if (!String.IsNullOrEmpty(sImagePath))
                {
                    sImageFile = Path.Combine(sImagePath, pZoneInfo.Name + "_" + pSeqInfo.Name + ".png");
                }

                // The map is put into this sequence's selection and extent before the export, so
                // each image shows its own sequence.
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SelectUDFSeq, DataObject = pZoneInfo, ID = pSeqInfo.Name });
                await UDFMapping.ZoomSequence(pSeqInfo, true);
                // If the export fails, the sequence is left out of the returned list rather than
                // added without an image.
                if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, bLandscape)) continue;
                pSeqPrint.Image = sImageFile;

                pList.Add(pSeqPrint);
            }
            return pList;
        }

        private async static Task<bool> PrintSequenceAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, String sImageFile, Boolean bLandscape)
        {
            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SelectUDFSeq, DataObject = pZoneInfo, ID = pSeqInfo.Name });
            await UDFMapping.ZoomSequence(pSeqInfo);
            if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, bLandscape)) return false;
            return true;
        }

        /// <summary>
        /// When bClone is set, this asks for a new name and edits a deep copy, leaving the passed
        /// zone untouched. After the zone dialog returns OK, it clears the sequence selection and
        /// selects the dialog's zone and active sequence, then logs the change.
        /// </summary>
        public static void EditUDFZone(UDFZoneInfo pZoneInfo, bool bClone = false, String sActiveSeq = "")
        {
            if (pZoneInfo == null) return;
            string sOldZoneName;
            if (bClone)
            {
                AssetNameInfo pNameInfo = new AssetNameInfo();
                frmCreateNewUDFZone frmCreate = new frmCreateNewUDFZone();
                if (!frmCreate.Init(pNameInfo)) return;
                frmCreate.ShowDialog();
                if (!frmCreate.m_bOK) return;
                if (String.IsNullOrEmpty(pNameInfo.Name)) return;

                // A JSON round trip gives an independent copy of every serialized member. Renaming
                // and editing it therefore leaves the original zone unchanged.
                pZoneInfo = JsonConvert.DeserializeObject<UDFZoneInfo>(JsonConvert.SerializeObject(pZoneInfo));
                pZoneInfo.Name = pNameInfo.Name;
                pZoneInfo.Description = pNameInfo.Comment;
            }
            // This is read after any renaming, so for a clone it holds the new name, and the log
            // entry uses that name.
            sOldZoneName = pZoneInfo.Name;
            frmUDFZone frm = new frmUDFZone();
            if (!frm.Init(pZoneInfo, sActiveSeq)) return;

            frm.ShowDialog();
            if (!frm.m_bOK) return;

            // Deselecting first clears whatever sequence was shown, so it does not stay
            // highlighted alongside the newly selected one.
            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.DeselectUDFSeq });
            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SelectUDFSeq, DataObject = frm.m_pUDFZoneInfo, ID = frm.m_sActiveSeq });

            CyneTra.Application.Logger.AddLog(LogArea.AssetModule, LogAction.Change, "UDF Zone", sOldZoneName, "Edit UDF Zone.");
        }

        /// <summary>
        /// Asks for a name, appends a new sequence to the zone, and opens the sequence editor in
        /// new-sequence mode. It returns true only if both dialogs are confirmed. If the editor is
        /// cancelled, the zone is put back to its earlier list and order.
        /// </summary>
        public static bool CreateNewSequence(UDFZoneInfo pZoneInfo, Form pParent = null)
        {
            frmCreateNewUDFSequence frm = new frmCreateNewUDFSequence();
            AssetNameInfo pNameInfo = new AssetNameInfo();
            if (!frm.Init(pNameInfo, pZoneInfo)) return false;

            // With a parent the dialog is modal to that form; without one it is modal to the
            // application.
            if(pParent == null)
                frm.ShowDialog();
            else
                frm.ShowDialog(pParent);
            if (!frm.m_bOK) return false;
            UDFSequenceInfo pSeqInfo = new UDFSequenceInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            // The sequence must already be in the zone before the editor opens, because the editor
            // gets the zone and the sequence together.
            pZoneInfo.AddSequence(pSeqInfo);
            if (!EditUDFSequence(pZoneInfo, pSeqInfo, pParent, true))
            {
                // Removes the unfinished sequence and renumbers the rest, so the zone keeps a
                // gap-free order.
                pZoneInfo.Sequences?.Remove(pSeqInfo);
                pZoneInfo.SetSequenceOrder();
                return false;
            }
            CyneTra.Application.Logger.AddLog(LogArea.AssetModule, LogAction.Create, "UDF Sequence", pNameInfo.Name, "Create UDF Sequence.");
            return true;
        }

        /// <summary>
        /// Resolves the zone and sequence by name. An empty sequence name means a new sequence
        /// should be created. It returns false when the zone or the named sequence is not found.
        /// </summary>
        public static bool EditUDFSequence(String sZone, String sSequence)
        {
            if (String.IsNullOrEmpty(sZone)) return false;
            UDFZoneInfo pZoneInfo = CyneTra.Application.AssetService.GetInstance().GetUDFZoneInfo(sZone);
            if (pZoneInfo == null) return false;
            if (String.IsNullOrEmpty(sSequence))        // add new sequence
            {
                return CreateNewSequence(pZoneInfo);
            }
            // Names are matched exactly and are case-sensitive, and the first match wins.
            UDFSequenceInfo pSeqInfo = pZoneInfo.Sequences.FirstOrDefault(p => p.Name == sSequence);
            if (pSeqInfo == null) return false;
            return EditUDFSequence(pZoneInfo, pSeqInfo);
        }

        /// <summary>
        /// Shows the sequence editor, modal to pParent when one is given, and returns the editor's
        /// OK flag. On OK, the map selection is refreshed using the registry's active sequence name
        /// rather than pSeqInfo's name.
        /// </summary>
        public static bool EditUDFSequence(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, Form pParent = null, bool isNewSequence = false)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            frmUDFSequence frm = new frmUDFSequence();
            if (!frm.Init(pZoneInfo, pSeqInfo, isNewSequence)) return false;

            if (pParent != null)
                frm.ShowDialog(pParent);
            else
                frm.ShowDialog();
            if (frm.m_bOK)
            {
                String sActiveSeq = pRegInfo.UDFActiveSeq;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SelectUDFSeq, DataObject = pZoneInfo, ID = sActiveSeq });
                CyneTra.Application.Logger.AddLog(LogArea.AssetModule, LogAction.Create, "UDF Sequence", sActiveSeq, "Edit UDF Sequence.");
            }
            return frm.m_bOK;
        }

        /// <summary>
        /// Finds a hydrant feature by its asset ID in the flushing hydrant layer, then optionally
        /// zooms to it and flashes it. It returns null after a warning when the layer or ID field
        /// is not configured, and returns null silently when no feature matches.
        /// </summary>
        public async static Task<Feature> SelectHydrantByID(String sID, Boolean bZoom = false, Boolean bFlash = true)
        {
            FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
            if (pHydrantLayer == null) { CyneTra.Application.ServiceModule.ShowMsg("The flushing hydrant layer is empty.", MessageCategory.Warning); return null; }
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            String sHydrantIDFld = pRegInfo.GetUDFHydrantIDField();
            if (String.IsNullOrEmpty(sHydrantIDFld)) { CyneTra.Application.ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Warning); return null; }

            Feature pFeature = await LayerWrapper.GetFeatureByID(pHydrantLayer, sHydrantIDFld, sID);
            if (pFeature == null) return null;

            // Reading a feature's shape and driving the map view must happen on the ArcGIS Pro
            // main CIM thread, so both steps are queued there.
            await QueuedTask.Run(() => {
                if (bZoom) AssetModule.ZoomToGeometry(pFeature.GetShape());
                if (bFlash) MapView.Active.FlashFeature(pHydrantLayer, pFeature.GetObjectID());
            });

            return pFeature;
        }

        /// <summary>
        /// Returns the geometry of the hydrant with the given asset ID, or null after a warning
        /// when the hydrant layer or its ID field is not configured.
        /// </summary>
        public async static Task<Geometry> GetHydrantGeometryAsync(String sHydrantID)
        {
            FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
            if (pHydrantLayer == null) { CyneTra.Application.ServiceModule.ShowMsg("The flushing hydrant layer is empty.", MessageCategory.Warning); return null; }
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            String sHydrantIDFld = pRegInfo.GetUDFHydrantIDField();
            if (String.IsNullOrEmpty(sHydrantIDFld)) { CyneTra.Application.ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Warning); return null; }

            return await LayerWrapper.GetGeometryByID(pHydrantLayer, sHydrantIDFld, sHydrantID);
        }

        /// <summary>
        /// The valve counterpart of SelectHydrantByID, using the UDF valve layer and the registry's
        /// valve ID field.
        /// </summary>
        public async static Task<Feature> SelectValveByID(String sID, Boolean bZoom = false, Boolean bFlash = true)
        {
            FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();
            if (pValveLayer == null) { CyneTra.Application.ServiceModule.ShowMsg("The UDF valve layer is empty.", MessageCategory.Warning); return null; }
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            String sValveIDFld = pRegInfo.GetUDFValveIDField();
            if (String.IsNullOrEmpty(sValveIDFld)) { CyneTra.Application.ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Warning); return null; }

            Feature pFeature = await LayerWrapper.GetFeatureByID(pValveLayer, sValveIDFld, sID);
            if (pFeature == null) return null;

            await QueuedTask.Run(() => {
                if (bZoom) AssetModule.ZoomToGeometry(pFeature.GetShape());
                if (bFlash) MapView.Active.FlashFeature(pValveLayer, pFeature.GetObjectID());
            });

            return pFeature;
        }

        /// <summary>
        /// Unlike the hydrant version, this takes the valve layer from the caller, so a caller that
        /// loops over many valves resolves the layer only once.
        /// </summary>
        public async static Task<Geometry> GetValveGeometryAsync(FeatureLayer pValveLayer, String sValveID)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            String sVavleIDFld = pRegInfo.GetUDFValveIDField();
            if (String.IsNullOrEmpty(sVavleIDFld)) { CyneTra.Application.ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Warning); return null; }

            return await LayerWrapper.GetGeometryByID(pValveLayer, sVavleIDFld, sValveID);
        }


        /// <summary>
        /// Finds the pipe closest to the hydrant within the options' HydrantDistance. As a side
        /// effect it writes PipeID and Length onto pHydrant. It returns the pipe ID, or an empty
        /// string after a warning.
        /// </summary>
        public async static Task<String> GetHydrantPipeAsync(UDFOptions pUDFOptions, UDFHydrant pHydrant)
        {
            Geometry pHydrantGeo = await GetHydrantGeometryAsync(pHydrant.AssetId);
            if (pHydrantGeo == null) { CyneTra.Application.ServiceModule.ShowMsg("Hydrant's geometry is empty.", MessageCategory.Warning); return ""; }
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer == null) { CyneTra.Application.ServiceModule.ShowMsg("Pipe layer is empty.", MessageCategory.Warning); return ""; }

            String sPipeIDFld = pRegInfo.GetPipeAssetIDField();
            if (String.IsNullOrEmpty(sPipeIDFld)) { CyneTra.Application.ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning); return ""; }
            // Resolves the ID field's index once, so the spatial search can read the pipe ID from
            // each row by index.
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIDFld);
            if(nPipeIDFld < 0) { CyneTra.Application.ServiceModule.ShowMsg("Could not find Pipe ID field.", MessageCategory.Warning); return ""; }

            String sPipeID = "";
            // The search reads feature shapes, so it runs on the main CIM thread. The inner task
            // is awaited inside the queued lambda.
            await QueuedTask.Run(async () => {

                if (await GetClosestHydrantPipeAsync(
                    pHydrantGeo, pPipeLayer, nPipeIDFld, pUDFOptions.HydrantDistance,
                    pHydrant)) {
                    sPipeID = pHydrant.PipeID;
                }
            });

            // GetClosestHydrantPipeAsync reports success even when it finds nothing and leaves
            // PipeID empty, so the outcome is judged from the ID itself.
            if (String.IsNullOrEmpty(sPipeID))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find flushing hydrant's proximity pipe.", MessageCategory.Warning);
                return "";
            }
            return sPipeID;
        }

        /// <summary>
        /// Adds a flushing hydrant to the cloned model. If the pipe geometry splits at the hydrant
        /// point, the model pipe is cut into two pipes meeting at a CONNECT_ junction, and a
        /// LATERAL_ pipe runs to a HYDRANT_ junction. If it does not split, the lateral is attached
        /// to the nearer end node of the pipe instead. A second hydrant on the same pipe is handled
        /// by recursing on the piece nearest to it. Hydrant elevation and length are filled only
        /// when they are zero, and Dirty is raised when they are.
        /// </summary>
        private static bool SplitByHydrant(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo, String sHydrantID, UDFHydrant pHydrant, Geometry pHydrantGeometry, bool bForwardPipe, Geometry pPipeGeometry, Pipe pPipe, Vertix pFromPoint, Vertix pToPoint, UDFAssetModelInfo pUDFModelInfo, Boolean bSecondSplit = false, String sHydrantID2 = null, UDFHydrant pHydrant2 = null, Geometry pHydrantGeometry2 = null)
        {
            Polyline pPart1 = null;
            Polyline pPart2 = null;
            float rPipeLen = pPipe.Length;
            String sPipeNodeID1 = pPipe.FromNodeId;
            String sPipeNodeID2 = pPipe.ToNodeId;

            // The polyline is split into pPart1, which runs from the polyline's first vertex to
            // the hydrant, and pPart2, which runs from the hydrant to the last vertex.
            bool bResult = GISTools.SplitAtPoint((Polyline)pPipeGeometry, (MapPoint)pHydrantGeometry, out pPart1, out pPart2, true);

            if (bResult)
            {
                // create junction on pipe and add to junction list
                float rElv = (float)GetElevation(bForwardPipe, pPart1, pPart2, pFromPoint, pToPoint);
                // pPart2 starts at the split point, which becomes the connect junction. Its
                // elevation is interpolated along the pipe by GetElevation.
                MapPoint pConnectPt = pPart2.Points[0];
                pModelInfo.Junctions.Add(new Junction() { AssetId = "CONNECT_" + sHydrantID, Elevation = (float)rElv, X = pConnectPt.X, Y = pConnectPt.Y });

                // A zero elevation counts as not yet set. Filling it marks the hydrant cache dirty
                // so that the value is saved.
                if (pHydrant.Elevation == 0) { pHydrant.Elevation = (float)rElv; pUDFModelInfo.Dirty = true; }

                // The lateral length is the straight-line distance from the connect point to the
                // hydrant, rounded to 2 decimals; for example, 7.3456 becomes 7.35.
                if (pHydrant.Length == 0) { pHydrant.Length = (float)GISTools.GetDistance(pConnectPt, pHydrantGeometry); pHydrant.Length = (float)Math.Round(pHydrant.Length, 2); pUDFModelInfo.Dirty = true; }
                pModelInfo.Junctions.Add(new Junction() { AssetId = "HYDRANT_" + sHydrantID, Elevation = pHydrant.Elevation, X = ((MapPoint)pHydrantGeometry).X, Y = ((MapPoint)pHydrantGeometry).Y });

                // When the model direction matches the digitized direction, the original pipe
                // keeps its from node and now ends at the connect junction. Otherwise it keeps its
                // to node and now starts there. In both cases it keeps pPart1's side.
                if (bForwardPipe) pPipe.ToNodeId = "CONNECT_" + sHydrantID; else pPipe.FromNodeId = "CONNECT_" + sHydrantID;
                // The model length is shared out in proportion to the geometric lengths of the
                // parts. The fallback keeps the first piece from ever having zero length.
                pPipe.Length = GetFirstPipeLength(rPipeLen, pPart1, pPart2);
                if (pPipe.Length == 0) pPipe.Length = rPipeLen / 2;
                pPipe.Points = GISTools.GetVertixPoints(pPart1);

                // The remainder becomes a new pipe named from the current pipe's ID plus _PART2,
                // or plus _PART3 on a second split. For example, P1 yields P1_PART2; a second
                // split of P1's first piece adds P1_PART3, while a second split of the remainder
                // adds P1_PART2_PART3. The new pipe copies the hydraulic properties of the current
                // pipe.
                Pipe pCloned = new Pipe() { 
                    AssetId = bSecondSplit? pPipe.AssetId + "_PART3" : pPipe.AssetId + "_PART2", 
                    FromNodeId = bForwardPipe ? "CONNECT_" + sHydrantID : sPipeNodeID1, 
                    ToNodeId = bForwardPipe ? sPipeNodeID2 : "CONNECT_" + sHydrantID, 
                    Diameter = pPipe.Diameter, 
                    Roughness = pPipe.Roughness, 
                    MinorLoss = pPipe.MinorLoss, 
                    Length = rPipeLen - pPipe.Length, 
                    Points = GISTools.GetVertixPoints(pPart2) 
                };
                // The remainder's length has a floor of 5. For example, if the first piece takes
                // 97 of 100, the remainder is set to 5 rather than 3, so the two pieces then total
                // 102.
                if (pCloned.Length < 5) pCloned.Length = 5;
                pModelInfo.Pipes.Add(pCloned);

                // The lateral uses the hydrant's own diameter, roughness, minor loss and length,
                // not the main pipe's.
                pModelInfo.Pipes.Add(new Pipe() { AssetId = "LATERAL_" + sHydrantID, FromNodeId = "CONNECT_" + sHydrantID, ToNodeId = "HYDRANT_" + sHydrantID, Diameter = pHydrant.Diameter, Roughness = pHydrant.Roughness, MinorLoss = pHydrant.MinorLoss, Length = pHydrant.Length });

                // process the 2nd hydrant if any
                if (pHydrantGeometry2 != null && !String.IsNullOrEmpty(sHydrantID2))
                {
                    Vertix pFromPointCloned;
                    Vertix pToPointCloned;
                    // The second hydrant is placed on whichever piece it lies closer to. The
                    // recursion then splits that piece again, using as end points the original end
                    // node and the connect junction that bound the piece.
                    if (GISTools.GetDistance(pHydrantGeometry2, pPart1) < GISTools.GetDistance(pHydrantGeometry2, pPart2))
                    {
                        if (bForwardPipe)
                            pFromPointCloned = new Vertix(pFromPoint.X, pFromPoint.Y, pFromPoint.Z);
                        else
                            pFromPointCloned = new Vertix(pConnectPt.X, pConnectPt.Y, rElv);
                        if (bForwardPipe)
                            pToPointCloned = new Vertix(pConnectPt.X, pConnectPt.Y, rElv);
                        else
                            pToPointCloned = new Vertix(pToPoint.X, pToPoint.Y, pToPoint.Z);
                        // This recurses on the first piece, which is still the pipe object pPipe.
                        // It passes bSecondSplit so the new remainder gets the _PART3 suffix, and
                        // passes no further hydrant, which ends the recursion.
                        return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPart1, pPipe, pFromPointCloned, pToPointCloned, pUDFModelInfo, true);
                    }
                    else
                    {
                        Vertix pFromPointOrg;
                        if (bForwardPipe)
                            pFromPointOrg = new Vertix(pConnectPt.X, pConnectPt.Y, rElv);
                        else
                            pFromPointOrg = new Vertix(pFromPoint.X, pFromPoint.Y, pFromPoint.Z);
                        Vertix pToPointOrg;
                        if (bForwardPipe)
                            pToPointOrg = new Vertix(pToPoint.X, pToPoint.Y, pToPoint.Z);
                        else
                            pToPointOrg = new Vertix(pConnectPt.X, pConnectPt.Y, rElv);

                        // This recurses on the remainder pCloned with the second hydrant. The
                        // remainder's ID already ends in _PART2, so its own remainder is named
                        // with an added _PART3.
                        return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPart2, pCloned, pFromPointOrg, pToPointOrg, pUDFModelInfo, true);
                    }
                }
            }
            else
            {
                // no connection establish without the 2nd hydrant
                bool bForwardAsset = GISTools.GetDistance(pFromPoint, (MapPoint)pHydrantGeometry) < GISTools.GetDistance(pToPoint, (MapPoint)pHydrantGeometry);
                // When the split fails, the hydrant is tied to whichever end vertex is nearer to
                // it, and its elevation defaults to that vertex's Z. For example, a hydrant 3 away
                // from the from vertex and 40 away from the to vertex takes the from node.
                if(pHydrant.Elevation == 0)
                {
                    pHydrant.Elevation = bForwardAsset ? (float)pFromPoint.Z : (float)pToPoint.Z;
                }
                if (pHydrant.Length == 0) pHydrant.Length = 5;
                // A lateral of default length 5 is used when none is cached. It links the chosen
                // end node directly to a HYDRANT_ junction, and no CONNECT_ junction is created.
                pModelInfo.Junctions.Add(new Junction() { AssetId = "HYDRANT_" + sHydrantID, Elevation = pHydrant.Elevation, X = ((MapPoint)pHydrantGeometry).X, Y = ((MapPoint)pHydrantGeometry).Y });
                pModelInfo.Pipes.Add(new Pipe() { AssetId = "LATERAL_" + sHydrantID, FromNodeId = bForwardAsset ? sPipeNodeID1 : sPipeNodeID2, ToNodeId = "HYDRANT_" + sHydrantID, Diameter = pHydrant.Diameter, Roughness = pHydrant.Roughness, MinorLoss = pHydrant.MinorLoss, Length = pHydrant.Length });

                // If the chosen end node already lies on the sequence's flushing pipe run,
                // SkipHydrantPipe is set. GetMinFlushTime then does not add the hydrant pipe's
                // travel time separately.
                if (pSeqInfo.IsNodeInPipeSequence(pModelInfo, bForwardAsset ? sPipeNodeID1 : sPipeNodeID2)) pSeqInfo.SkipHydrantPipe = true;

                // process the 2nd hydrant if any
                if (pHydrantGeometry2 != null && !String.IsNullOrEmpty(sHydrantID2))
                {
                    // The second hydrant is handled against the same unsplit pipe and original end
                    // points. It is passed without bSecondSplit, so any remainder it creates is
                    // named with _PART2.
                    return SplitByHydrant(pModelInfo, pSeqInfo, sHydrantID2, pHydrant2, pHydrantGeometry2, bForwardPipe, pPipeGeometry, pPipe, pFromPoint, pToPoint, pUDFModelInfo);
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the hydrant and pipe geometries and the model end nodes of each hydrant's pipe,
        /// and fetches or creates cached hydrant records. It then calls SplitByHydrant once when
        /// both hydrants share a pipe, or once per pipe otherwise. Each failure writes its own
        /// message, sets Error status and returns false. The direction flag is true when the pipe's
        /// model from node is nearer than its to node to the first vertex of the GIS polyline,
        /// meaning the geometry is digitized in model direction.
        /// </summary>
        private async static Task<bool> SplitSequencePipesAsync(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo, WaterModelInfo pModelInfo)
        {
            // get geometry of the primary hydrant
            Geometry pHydrantGeometry = await GetHydrantGeometryAsync(pSeqInfo.PrimaryHydrant);
            // An empty geometry is rejected as well as a missing one, because splitting needs a
            // real point.
            if (pHydrantGeometry == null || pHydrantGeometry.IsEmpty)
            {
                pSeqInfo.Message = "The hydrant geometry is empty.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }

            // get geometry of the secondary hydrant if any
            Geometry pHydrantGeometry2 = null;
            // A second hydrant is optional, but if it is named its geometry must exist.
            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                pHydrantGeometry2 = await GetHydrantGeometryAsync(pSeqInfo.SecondaryHydrant);
                if (pHydrantGeometry2 == null || pHydrantGeometry2.IsEmpty)
                {
                    pSeqInfo.Message = "The hydrant geometry is empty.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }
            }
            // locate the hydrant pipe in the model
            Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSeqInfo.HydrantPipe);
            // The hydrant pipe is matched by asset ID in the cloned model, which RunSequenceAsync
            // passes in.
            if(pPipe == null)
            {
                pSeqInfo.Message = "Could not locate the hydrant pipe record.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }

            // End node coordinates and Z come from the model. They decide the pipe direction and
            // give the elevations for interpolation.
            Vertix pFromPoint = pModelInfo.GetNodePoint(pPipe.FromNodeId);
            if (pFromPoint == null)
            {
                pSeqInfo.Message = "Could not locate the upstream node of the hydrant pipe.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }
            Vertix pToPoint = pModelInfo.GetNodePoint(pPipe.ToNodeId);
            if (pToPoint == null)
            {
                pSeqInfo.Message = "Could not locate the downstream node of the hydrant pipe.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }
            // get the pipe geometry
            Geometry pPipeGeometry = await AssetModule.GetPipeGeometry(pSeqInfo.HydrantPipe);
            // The GIS pipe geometry is what is split. Its vertices become the point lists of the
            // new model pipes.
            if (pPipeGeometry == null || pPipeGeometry.IsEmpty)
            {
                pSeqInfo.Message = "The hydrant pipe geometry is empty.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }


            //*** process 2nd hydrant if any ***
            Vertix pFromPoint2 = null;
            // These stay null when there is no second pipe, or when both hydrants lie on the same
            // pipe and the first pipe's data serves both.
            Vertix pToPoint2 = null;
            Geometry pPipeGeometry2 = null;
            Pipe pPipe2 = null;
            // A second pipe that equals the first is not loaded again, because one SplitByHydrant
            // call covers both hydrants on it.
            if (!String.IsNullOrEmpty(pSeqInfo.HydrantPipe2) && pSeqInfo.HydrantPipe != pSeqInfo.HydrantPipe2)
            {
                pPipeGeometry2 = await AssetModule.GetPipeGeometry(pSeqInfo.HydrantPipe2);
                if (pPipeGeometry2 == null || pPipeGeometry2.IsEmpty)
                {
                    pSeqInfo.Message = "The 2nd hydrant pipe geometry is empty.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }
                pPipe2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSeqInfo.HydrantPipe2);
                if (pPipe2 == null)
                {
                    pSeqInfo.Message = "Could not locate the hydrant pipe record.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }

                pFromPoint2 = pModelInfo.GetNodePoint(pPipe2.FromNodeId);
                if (pFromPoint2 == null)
                {
                    pSeqInfo.Message = "Could not locate the upstream node of the 2nd hydrant pipe.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }
                pToPoint2 = pModelInfo.GetNodePoint(pPipe2.ToNodeId);
                if (pToPoint2 == null)
                {
                    pSeqInfo.Message = "Could not locate the downstream node of the 2nd hydrant pipe.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }
            }

            // calculate distances between pipe end points to decide pipe direction
            bool bForwardPipe = GISTools.GetDistance(pFromPoint, ((Polyline)pPipeGeometry).Points[0]) < GISTools.GetDistance(pToPoint, ((Polyline)pPipeGeometry).Points[0]);


            // construct the asset model info for the hydrant(s)
            UDFHydrant pHydrant = null;
            // A hydrant missing from the cache is added with the default emitter coefficient and
            // the model's unit system, and Dirty is raised.
            if (pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.PrimaryHydrant)) pHydrant = pUDFModelInfo.Hydrants[pSeqInfo.PrimaryHydrant];
            if(pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pModelInfo.IsUSUnit()) { AssetId =  pSeqInfo.PrimaryHydrant };
                pUDFModelInfo.Hydrants.Add(pSeqInfo.PrimaryHydrant, pHydrant);
                pUDFModelInfo.Dirty = true;
            }
            UDFHydrant pHydrant2 = null;
            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                if (pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.SecondaryHydrant)) pHydrant2 = pUDFModelInfo.Hydrants[pSeqInfo.SecondaryHydrant];
                if (pHydrant2 == null)
                {
                    pHydrant2 = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pModelInfo.IsUSUnit()) { AssetId = pSeqInfo.SecondaryHydrant };
                    pUDFModelInfo.Hydrants.Add(pSeqInfo.SecondaryHydrant, pHydrant2);
                    pUDFModelInfo.Dirty = true;
                }
            }
            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant) && pUDFModelInfo.Hydrants.ContainsKey(pSeqInfo.SecondaryHydrant)) pHydrant2 = pUDFModelInfo.Hydrants[pSeqInfo.SecondaryHydrant];

            // SplitByHydrant appends junctions, so the list must exist.
            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();
            // If both hydrants sit on one pipe, a single call passes the second hydrant along, so
            // its split works on the pieces left by the first split. Otherwise each pipe is split
            // on its own.
            bool bResult;
            // pipe splitting for both hydrants
            if (pHydrantGeometry2!=null && pSeqInfo.HydrantPipe == pSeqInfo.HydrantPipe2)
            {
                // process the primary hydrant
                bResult = SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.PrimaryHydrant, pHydrant, pHydrantGeometry, bForwardPipe, pPipeGeometry, pPipe, 
                    pFromPoint, pToPoint, pUDFModelInfo, false, pSeqInfo.SecondaryHydrant, pHydrant2, pHydrantGeometry2);
                if (!bResult)
                {
                    pSeqInfo.Message = "Could not split the hydrant pipe.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }
            }
            else
            {
                // process the primary hydrant
                bResult = SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.PrimaryHydrant, pHydrant, pHydrantGeometry, bForwardPipe, pPipeGeometry, pPipe, pFromPoint, pToPoint, pUDFModelInfo);
                if (!bResult)
                {
                    pSeqInfo.Message = "Could not split the hydrant pipe.";
                    pSeqInfo.Status = SequenceStatus.Error;
                    return false;
                }

                // process the 2nd hydrant if any
                if (pHydrantGeometry2 != null && pSeqInfo.HydrantPipe != pSeqInfo.HydrantPipe2)
                {
                    // The second pipe gets its own direction test, because its digitizing may
                    // differ from the first pipe's.
                    bForwardPipe = GISTools.GetDistance(pFromPoint2, ((Polyline)pPipeGeometry2).Points[0]) < GISTools.GetDistance(pToPoint2, ((Polyline)pPipeGeometry2).Points[0]);

                    bResult = SplitByHydrant(pModelInfo, pSeqInfo, pSeqInfo.SecondaryHydrant, pHydrant2, pHydrantGeometry2, bForwardPipe, 
                        pPipeGeometry2, pPipe2, pFromPoint2, pToPoint2, pUDFModelInfo);
                    if (!bResult)
                    {
                        pSeqInfo.Message = "Could not split the 2nd hydrant pipe.";
                        pSeqInfo.Status = SequenceStatus.Error;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Interpolates the connect junction's Z between the end nodes, weighting each end by the
        /// length of the part on the far side. For example, with a from Z of 100, a to Z of 110,
        /// part 1 of length 30 and part 2 of length 70 in the forward case, the result is (70×100 +
        /// 30×110)/100 = 103. In the reverse case the result is 107.
        /// </summary>
        private static double GetElevation(bool bForward, Polyline pPipePart1, Polyline pPipePart2, Vertix pFromPoint, Vertix pToPoint)
        {
            // The plain average is used when neither part has two vertices, or when both parts
            // have zero length.
            double rElv = (pFromPoint.Z + pToPoint.Z) / 2;

            int nCount1 = pPipePart1.PointCount;
            int nCount2 = pPipePart2.PointCount;
            double rLen1 = 0;
            double rLen2 = 0;
            // Each part's length is taken as the straight distance between its first and last
            // vertices, not the length along its path.
            if (nCount1 > 1) rLen1 = GISTools.GetDistance(pPipePart1.Points[0], pPipePart1.Points[nCount1 - 1]);
            if (nCount2 > 1) rLen2 = GISTools.GetDistance(pPipePart2.Points[0], pPipePart2.Points[nCount2 - 1]);
            double rTotLen = rLen1 + rLen2;
            if (rTotLen > 0)
            {
                if (bForward) rElv = (rLen2 * pFromPoint.Z + rLen1 * pToPoint.Z) / rTotLen;
                else rElv = (rLen1 * pFromPoint.Z + rLen2 * pToPoint.Z) / rTotLen;
            }
            return rElv;
        }

        /// <summary>
        /// Shares the model length of the pipe between the pieces in proportion to their geometric
        /// lengths. For example, a model length of 200 with pieces of 30 and 90 gives 200×30/120 =
        /// 50 for the first piece. If both pieces have zero length, it returns half.
        /// </summary>
        private static float GetFirstPipeLength(float rTotalLen, Polyline pPipePart1, Polyline pPipePart2)
        {
            float rPipeLen = rTotalLen / 2;
            float rLen1 = (float)GeometryEngine.Instance.Length(pPipePart1);
            float rLen2 = (float)GeometryEngine.Instance.Length(pPipePart2);
            float rTotLen = rLen1 + rLen2;
            if (rTotLen > 0)
                rPipeLen = rLen1 * rTotalLen / rTotLen;
            return rPipeLen;
        }

        private static List<String> GetClosedValveList(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            List<String> pClosedValveList = null;
            if (pSeqInfo.Valves != null)
            {
                pClosedValveList = pSeqInfo.Valves.Where(p => p.Status == SEQVavleStatus.Closed).Select(x => x.AssetId).ToList();
            }
            return pClosedValveList;
        }

        /// <summary>
        /// Returns the set of pipe IDs nearest, within rDistance, to each valve feature whose ID is
        /// in pValveList. Valves with no pipe in range are skipped. It returns null when the valve
        /// ID field, pipe ID field or pipe layer cannot be resolved, but sets Message only when the
        /// valve ID field is missing.
        /// </summary>
        private async static Task<HashSet<String>> GetValvePipeList(UDFSequenceInfo pSeqInfo, FeatureLayer pValveLayer, String sValveIDFld,
            HashSet<String> pValveList, double rDistance = UDF_ZERO_VELOCITY)
        {
            // A field index is resolved once so every cursor row can be read by index.
            int nIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDFld);
            if (nIDFld < 0) { pSeqInfo.Message = "Could not find valve ID field."; return null; }
            RowCursor pCursor = await LayerWrapper.Search(pValveLayer);
            if (pCursor == null) return null;

            String sPipeIDFld = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
            if (String.IsNullOrEmpty(sPipeIDFld)) return null;
            FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer == null) return null;
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIDFld);
            if (nPipeIDFld < 0) return null;

            HashSet<String> pPipeList = new HashSet<string>();

            // Iterating the cursor and reading shapes must run on the main CIM thread.
            await QueuedTask.Run(async () =>
            {
                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    String sID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                    if (String.IsNullOrEmpty(sID)) continue;
                    if (!pValveList.Contains(sID))
                    {
                        continue;
                    }

                    // Each valve maps to its single closest pipe. A valve between two pipes
                    // therefore closes only one of them.
                    String sPipeId = await LayerWrapper.GetClosestIDAsync(pFeature.GetShape(), pPipeLayer, nPipeIDFld, rDistance);
                    if (String.IsNullOrEmpty(sPipeId))
                    {
                        continue;
                    }

                    if (pPipeList.Contains(sPipeId))
                    {
                        continue;
                    }

                    pPipeList.Add(sPipeId);
                }
            });
            return pPipeList;
        }

        /// <summary>
        /// Turns the closed valves in effect for this sequence into a set of pipe IDs to close in
        /// the engine. It returns null when there are no closed valves.
        /// </summary>
        private async static Task<HashSet<String>> GetClosedPipeList(UDFOptions pUDFOptions, UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo, WaterModelInfo pModelInfo)
        {
            // Passing false includes this sequence's own valve changes, applied on top of all
            // earlier sequences in zone order.
            HashSet<String> pClosedValveList = GetClosedValves(pZoneInfo, pSeqInfo.Name, false);
            if (pClosedValveList == null || pClosedValveList.Count < 1) return null;

            // When the valve data source is a layer, valves are matched spatially to the nearest
            // pipes. Otherwise each valve ID is treated as a model node and mapped to a link
            // through the model's node-link dictionary.
            if (pUDFOptions.ValveDatasource == UDFValveDatasource.LayerAttibute)
            {
                FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();
                if (pValveLayer == null)
                {
                    pSeqInfo.Message = "Valve layer is empty.";
                    return null;
                }
                HashSet<String> pHashSet = new HashSet<string>(pClosedValveList);
                return await GetValvePipeList(pSeqInfo, pValveLayer, pUDFOptions.ValveIDFld, pHashSet, pUDFOptions.ValveDistance);
            }
            else
            {
                // Valve IDs with no entry in the dictionary are skipped rather than treated as
                // errors.
                var pNodeLinkDict = pModelInfo.GetNodeLinkDictionary();
                HashSet<String> pPipeSet = new HashSet<String>();
                foreach(var item in pClosedValveList)
                {
                    if (!pNodeLinkDict.ContainsKey(item)) continue;
                    if (pPipeSet.Contains(pNodeLinkDict[item])) continue;
                    pPipeSet.Add(pNodeLinkDict[item]);
                }
                return pPipeSet;
            }
        }

        /// <summary>
        /// Writes the sequence's pipe, hydrant and valve results to the map layers in that order,
        /// then applies the sequence color map unless told not to. The sequence's Order is stored
        /// as the Seq attribute on every written row.
        /// </summary>
        public async static Task PopulateSequenceGISData(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, bool bAppColorMap = true)
        {
            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;
            var pPipeDict = pModelInfo.GetPipeDictionary(false);

            int nOrder = pSeqInfo.Order;

            await PopulateSequencePipeGISDataAsync(pZoneInfo.Name, pSeqInfo, nOrder, pPipeDict);
            await PopulateSequenceHydrantGISDataAsync(pZoneInfo.Name, pSeqInfo, nOrder);
            await PopulateSequenceValveGISDataAsync(pZoneInfo, pSeqInfo, nOrder);
            if(bAppColorMap) await UDFMapping.ApplyUDFSequenceMap(pZoneInfo.Name, pSeqInfo.Name, nOrder);
        }

        /// <summary>
        /// Validates the sequence and the setup, clones the model, and, when the hydrant data
        /// source is a layer, finds each hydrant's pipe and splits it in the clone and works out
        /// which pipes to close. It then runs RunSequenceModel and checks catch basins. On failure
        /// it returns false with Message set, and with Status set to Error in most cases. Hydrants
        /// are created in pUDFModelInfo as needed, and found pipe IDs are cached on them.
        /// </summary>
        public static async Task<bool> RunSequenceAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo)
        {
            UDFOptions pUDFOptions = CyneTra.Application.AssetService.GetInstance().GetUDFOptions();
            // && binds more tightly than ||, so setup counts as missing when there are no options,
            // or when neither a hydrant layer nor a hydrant selection is set.
            if (pUDFOptions == null || String.IsNullOrEmpty(pUDFOptions.HydrantLayer) && String.IsNullOrEmpty(pUDFOptions.HydrantSelection))
            {
                pSeqInfo.Message = "UDF project has not yet been setup.";
                return false;
            }

            //*** Flushing hydrant 1
            // make sure the primary hydrant is selected
            String sHydrantID = pSeqInfo.PrimaryHydrant;
            if (String.IsNullOrEmpty(sHydrantID))
            {
                pSeqInfo.Message = "No flushing hydrant has been selected.";
                return false;
            }
            // make sure the secondary hydrant, if any, is different from the primary
            String sHydrantID2 = pSeqInfo.SecondaryHydrant;
            // The primary ID is known to be non-empty here, so this only fails when both names are
            // the same.
            if (sHydrantID == sHydrantID2)
            {
                pSeqInfo.Message = "The 2nd hydrant is duplicated.";
                return false;
            }

            // make sure the hydraulic model is up to date
            WaterModelInfo pOriginalModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            // A model without pipes cannot be split or run.
            if (pOriginalModelInfo == null || pOriginalModelInfo.Pipes == null || pOriginalModelInfo.Pipes.Count < 1)
            {
                pSeqInfo.Message = "The digital twin data is empty.";
                return false;
            }
            // Working on a clone means the junctions, pipes and rewired nodes added by the split
            // never reach the shared model.
            WaterModelInfo pModelInfo = pOriginalModelInfo.Clone();
            if (pModelInfo == null) return false;

            // reset the sequence status
            pSeqInfo.Status = SequenceStatus.New;
            // Old results are cleared, so a failed run does not leave earlier messages or
            // catch-basin findings behind.
            pSeqInfo.Message = "";
            pSeqInfo.CatchBasin = CatchbasinAvailability.NotChecked;

            UDFHydrant pHydrant = null;
            // Hydrants are written through the indexer, so an existing key would be replaced
            // rather than throw.
            if (pUDFModelInfo.Hydrants == null) pUDFModelInfo.Hydrants = new Dictionary<string, UDFHydrant>();
            if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID)) pHydrant = pUDFModelInfo.Hydrants[sHydrantID];
            if (pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pModelInfo.IsUSUnit());
                pHydrant.AssetId = sHydrantID;
                pUDFModelInfo.Hydrants[sHydrantID] = pHydrant;
                pUDFModelInfo.Dirty = true;
            }

            //*** Flushing hydrant 2 if any
            // make sure the secondary hydrant, if any, is valid
            UDFHydrant pHydrant2 = null;
            if (!String.IsNullOrEmpty(sHydrantID2))
            {
                if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID2)) pHydrant2 = pUDFModelInfo.Hydrants[sHydrantID2];
                if (pHydrant2 == null)
                {
                    pHydrant2 = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pModelInfo.IsUSUnit());
                    pHydrant2.AssetId = sHydrantID2;
                    pUDFModelInfo.Hydrants[sHydrantID2] = pHydrant2;
                    pUDFModelInfo.Dirty = true;
                }
            }

            // Both hydrant pipes are reset on each run. With the model-attribute data source they
            // stay empty, so no hydrant pipe pieces are later included in the minimum flush time.
            pSeqInfo.HydrantPipe = "";
            pSeqInfo.HydrantPipe2 = "";
            HashSet<String> pClosePipeSet = null;
            // Only the layer data source splits pipes and closes valve pipes. With the
            // model-attribute source the hydrants are used as existing model nodes, and no pipes
            // are closed before the run.
            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.LayerAttibute)
            {
                // A pipe ID cached on the hydrant is reused. The spatial search runs only when
                // none is cached, and its result is then cached.
                pSeqInfo.HydrantPipe = pHydrant.PipeID;

                // get primary hydrant's pipe ID
                if (String.IsNullOrEmpty(pSeqInfo.HydrantPipe))
                {
                    pSeqInfo.HydrantPipe = await GetHydrantPipeAsync(pUDFOptions, pHydrant);
                    if (String.IsNullOrEmpty(pSeqInfo.HydrantPipe))
                    {
                        pSeqInfo.Message = "Could not locate the pipe close to the flushing hydrant.";
                        pSeqInfo.Status = SequenceStatus.Error;
                        return false;
                    }
                    pHydrant.PipeID = pSeqInfo.HydrantPipe;
                    pUDFModelInfo.Dirty = true;
                }

                // make sure the continuity of the pipe list
                if (pHydrant2 != null)
                {
                    // The second hydrant's pipe is resolved the same way, and failure to find it
                    // aborts the run.
                    pSeqInfo.HydrantPipe2 = pHydrant2.PipeID;
                    // get secondary hydrant's pipe ID if any
                    if (String.IsNullOrEmpty(pSeqInfo.HydrantPipe2))
                    {
                        pSeqInfo.HydrantPipe2 = await GetHydrantPipeAsync(pUDFOptions, pHydrant2);
                        if (String.IsNullOrEmpty(pSeqInfo.HydrantPipe2))
                        {
                            pSeqInfo.Message = "Could not locate the pipe close to the 2nd flushing hydrant.";
                            pSeqInfo.Status = SequenceStatus.Error;
                            return false;
                        }
                        pHydrant2.PipeID = pSeqInfo.HydrantPipe2;
                        pUDFModelInfo.Dirty = true;
                    }
                }

                // split the hydrant pipes
                if (!await SplitSequencePipesAsync(pUDFOptions, pSeqInfo, pUDFModelInfo, pModelInfo))
                {
                    // SplitSequencePipesAsync has already set Message and Status.
                    return false;
                }

                // Close the pipes that are specified in the sequence (using method attributes)
                pClosePipeSet = await GetClosedPipeList(pUDFOptions, pZoneInfo, pSeqInfo, pUDFModelInfo, pModelInfo);
            }

            // run hydraulic model
            if (!RunSequenceModel(pModelInfo, pClosePipeSet, pZoneInfo, pSeqInfo, pUDFOptions, pUDFModelInfo))
            {
                // A message already set by the model run is kept; the generic one is used only
                // when none was given.
                if (String.IsNullOrEmpty(pSeqInfo.Message)) pSeqInfo.Message = "Failed to run flushing model.";
                pSeqInfo.Status = SequenceStatus.Error;
                return false;
            }

            // Runs only after a successful model run. It may update CatchBasin from the NotChecked
            // value set above.
            await CheckCatchBasinAvailabilityAsync(pUDFOptions, pSeqInfo);

            return true;
        }

        /// <summary>
        /// Sets CatchBasin to Available only when each named hydrant has a catch basin feature
        /// within CatchbasinDistance, and sets it to Unavailable as soon as one does not. It
        /// returns without changing anything when there is no active map, no catch basin layer
        /// name, or no hydrant geometry.
        /// </summary>
        public async static Task CheckCatchBasinAvailabilityAsync(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo)
        {
            if(MapView.Active == null || MapView.Active.Map == null) return;
            if(String.IsNullOrEmpty(pUDFOptions.CatchbasinLayer)) return;
            // The layer is found by name among all map layers, including nested ones. The first
            // feature layer with that name is used.
            FeatureLayer pBasinLayer = MapView.Active.Map.FindLayers(pUDFOptions.CatchbasinLayer, true).OfType<FeatureLayer>().FirstOrDefault();

            // get hydrant geometries
            Geometry pHydrantGeometry = await GetHydrantGeometryAsync(pSeqInfo.PrimaryHydrant);
            if (pHydrantGeometry == null || pHydrantGeometry.IsEmpty)
            {
                return;
            }
            // Feature searches run on the main CIM thread.
            await QueuedTask.Run(async () => {
                Feature pFeature = await LayerWrapper.GetFeature(pBasinLayer, pHydrantGeometry, pUDFOptions.CatchbasinDistance);
                if (pFeature == null)
                {
                    pSeqInfo.CatchBasin = CatchbasinAvailability.Unavailable;
                    return;
                }
                // A second hydrant whose geometry cannot be read leaves the status as it was,
                // rather than marking it either way.
                if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
                {
                    var pHydrantGeometry2 = await GetHydrantGeometryAsync(pSeqInfo.SecondaryHydrant);
                    if (pHydrantGeometry2 == null || pHydrantGeometry2.IsEmpty)
                    {
                        return;
                    }
                    var pFeature2 = await LayerWrapper.GetFeature(pBasinLayer, pHydrantGeometry2, pUDFOptions.CatchbasinDistance);
                    if (pFeature2 == null)
                    {
                        pSeqInfo.CatchBasin = CatchbasinAvailability.Unavailable;
                        return;
                    }
                }
                pSeqInfo.CatchBasin = CatchbasinAvailability.Available;
            });
        }

        private static void ValidateConstraints(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            if (pZoneInfo == null || pSeqInfo == null) return;
            pSeqInfo.Status = SequenceStatus.New;
            pSeqInfo.Message = "";
            if (pSeqInfo.HydrantParameters != null && pSeqInfo.HydrantParameters.Length >= 12)
            {
                int r = 1;
                if (pSeqInfo.HydrantParameters[r].Model < pZoneInfo.MinResPress)
                {
                    pSeqInfo.Status = SequenceStatus.Warning;
                    pSeqInfo.Message = "The flushing hydrant's residual pressure is below the minimum required residual pressure.";
                    return;
                }
                r = 5;
                if (pSeqInfo.HydrantParameters[r].Model > pZoneInfo.MaxVol)
                {
                    pSeqInfo.Status = SequenceStatus.Warning;
                    pSeqInfo.Message = "The flushing volume exceeds the maximum allowed volume.";
                    return;
                }
                r = 10;
                if (pSeqInfo.HydrantParameters[r].Model > pZoneInfo.MaxVol)
                {
                    pSeqInfo.Status = SequenceStatus.Warning;
                    pSeqInfo.Message = "The flushing length exceeds the maximum allowed length.";
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the engine status of each model pipe listed in pClosePipeSet to 0, which EPANET
        /// treats as closed. Pipes the engine cannot index are skipped. The engine must already be
        /// open, and the call always returns true.
        /// </summary>
        private static Boolean CloseSequencePipes(WaterModelInfo pModelInfo, HashSet<String> pClosePipeSet)
        {
            if (pModelInfo.Pipes != null && pClosePipeSet != null && pClosePipeSet.Count > 0)
            {
                foreach (var pPipeInfo in pModelInfo.Pipes)
                {
                    if(pClosePipeSet.Contains(pPipeInfo.AssetId))
                    {
                        int nIndex = 0;
                        // Engine link indexes are looked up by the asset ID, which is the same ID
                        // the exported .inp file uses.
                        ErrorCode nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(pPipeInfo.AssetId, out nIndex);
                        if (nECode != ErrorCode.OK || nIndex < 0)
                        {
                            continue;
                        }
                        CyneTra.Application.Engine.WaterEngineAPI.ENsetlinkvalue(nIndex, LinkProperty.Status, 0);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the engine node ID of the primary hydrant. With the layer data source that is
        /// the HYDRANT_ junction added by SplitByHydrant; otherwise it is the hydrant's own model
        /// node ID.
        /// </summary>
        private static string GetFlushHydrant1(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo)
        {
            if (String.IsNullOrEmpty(pSeqInfo.PrimaryHydrant)) return "";
            else if(pUDFOptions.HydrantDatasource == UDFHydrantDatasource.LayerAttibute)
            {
                return "HYDRANT_" + pSeqInfo.PrimaryHydrant;
            }
            else
            {
                return pSeqInfo.PrimaryHydrant;
            }
        }

        /// <summary>
        /// The secondary-hydrant counterpart of GetFlushHydrant1. It returns an empty string when
        /// there is no second hydrant.
        /// </summary>
        private static string GetFlushHydrant2(UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo)
        {
            if (String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant)) return "";
            else if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.LayerAttibute)
            {
                return "HYDRANT_" + pSeqInfo.SecondaryHydrant;
            }
            else
            {
                return pSeqInfo.SecondaryHydrant;
            }
        }

        /// <summary>
        /// Returns the cached hydrant's emitter coefficient, or the options' default when the
        /// hydrant is not cached.
        /// </summary>
        private static float GetHydrantEmitterCoef(String sHydrantID, UDFAssetModelInfo pUDFModelInfo, UDFOptions pUDFOptions)
        {
            UDFHydrant pHydrant = null;
            if(pUDFModelInfo.Hydrants == null) return pUDFOptions.DefaultEmitterCoeff;
            if (pUDFModelInfo.Hydrants.ContainsKey(sHydrantID))
                pHydrant = pUDFModelInfo.Hydrants[sHydrantID];
            if (pHydrant == null) return pUDFOptions.DefaultEmitterCoeff; else return pHydrant.EmitterCoeff;
        }

        /// <summary>
        /// Puts the flushing hydrants into the engine either as a fixed outflow or as emitters. The
        /// applied emitter coefficients are returned through rEmitter1 and rEmitter2, which stay 0
        /// in outflow mode. It returns false if a hydrant node cannot be found in the engine.
        /// </summary>
        private static Boolean OpenFlushHydrants(WaterModelInfo pModelInfo, UDFOptions pUDFOptions, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModelInfo,
            HydrantOperationMethod pOperateMethod, float rTargetFlow, int nFlushTime, ref float rEmitter1, ref float rEmitter2)
        {
            rEmitter1 = 0;
            rEmitter2 = 0;
            // The hydrant must already exist as an engine node, which for layer data means the
            // split has happened.
            String sFlushHydrant1 = GetFlushHydrant1(pUDFOptions, pSeqInfo);
            if (String.IsNullOrEmpty(sFlushHydrant1)) return false;
            int nIndex = 0;
            ErrorCode nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sFlushHydrant1, out nIndex);
            if (nECode != ErrorCode.OK || nIndex < 0) return false;

            // open the first flushing hydrant
            float rHydraFlow = rTargetFlow;
            // With two hydrants, the target flow is shared equally between them. For example, a
            // target of 1000 becomes 500 each.
            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant)) rHydraFlow /= 2;

            float rMultiplier = 1f;
            String sPatternID = "";
            if (pOperateMethod == HydrantOperationMethod.OutFlow)
            {
                if (pModelInfo.OptionHydraulic != null)
                {
                    sPatternID = pModelInfo.OptionHydraulic.DefaultDemandPatternId;
                }
                // The base demand is divided by the default pattern's multiplier at the flush
                // time, so the demand the engine applies equals the intended flow. For example,
                // 500 with a multiplier of 1.25 gives a base demand of 400.
                if (!String.IsNullOrEmpty(sPatternID)) rMultiplier = pModelInfo.GetDemandMultiplier(sPatternID, nFlushTime, rMultiplier);
                // A zero or negative multiplier would divide badly, so it is treated as 1.
                if (rMultiplier <= 0) rMultiplier = 1;
                rHydraFlow = rHydraFlow / rMultiplier;
                CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.BaseDemand, rHydraFlow);
            }
            else
            {
                // In emitter mode the cached or default coefficient is scaled by the sequence's
                // per-hydrant multiplier; for example, 150 × 1.2 = 180.
                rEmitter1 = GetHydrantEmitterCoef(pSeqInfo.PrimaryHydrant, pUDFModelInfo, pUDFOptions) * pSeqInfo.PrimaryMultiplier;
                CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.EmitterCoeff, rEmitter1);
            }

            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                String sFlushHydrant2 = GetFlushHydrant2(pUDFOptions, pSeqInfo);
                if (String.IsNullOrEmpty(sFlushHydrant2)) return false;
                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sFlushHydrant2, out nIndex);
                if (nECode != ErrorCode.OK || nIndex < 0) return false;

                if (pOperateMethod == HydrantOperationMethod.OutFlow)
                {
                    CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.BaseDemand, rHydraFlow);
                }
                else
                {
                    rEmitter2 = GetHydrantEmitterCoef(pSeqInfo.SecondaryHydrant, pUDFModelInfo, pUDFOptions) * pSeqInfo.SecondaryMultiplier;
                    CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(nIndex, NodeProperty.EmitterCoeff, rEmitter2);
                }
            }
            return true;
        }

        /// <summary>
        /// Computes wall shear stress as unit weight × (D/4) × (head loss / length). Lengths at or
        /// below 0.00001 give 0. US units use 62.43 lb/ft³ with the diameter in inches, and SI
        /// units use 9800 N/m³ with the diameter in millimetres.
        /// </summary>
        private static double GetShearStress(bool bUSUnit, double rDiameter, double rLength, double rHeadloss)
        {
            if (rLength <= 0.00001) return 0;
            else if(bUSUnit)
            {
                // D/48 is the diameter in feet divided by 4. For example, 8 in with a head loss of
                // 2 over 1000 gives 62.43 × 0.1667 × 0.002 ≈ 0.0208.
                return 62.43 * (rDiameter / 48.0) * (rHeadloss / rLength);
            }
            else
            {
                // D/4000 is the diameter in metres divided by 4. For example, 200 mm with a slope
                // of 0.002 gives 9800 × 0.05 × 0.002 = 0.98.
                return 9800 * (rDiameter / 4000.0) * (rHeadloss / rLength);
            }
        }

        /// <summary>
        /// Lists the model pipes that make up each hydrant pipe after splitting: the original ID
        /// and any ID ending in _PART2 or _PART3. It returns null when the first hydrant pipe is
        /// unknown or the model has no pipes.
        /// </summary>
        private static List<String> GetModelHydrantPipeList(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo)
        {
            String sHydPipe1 = pSeqInfo.HydrantPipe;
            String sHydPipe2 = pSeqInfo.HydrantPipe2;
            if (String.IsNullOrEmpty(sHydPipe1)) return null;
            if (pModelInfo.Pipes == null) return null;
            List<String> pPairList = null;
            if (!String.IsNullOrEmpty(sHydPipe2))
            {
                pPairList = pModelInfo.Pipes.Where(p => p.AssetId == sHydPipe1 || p.AssetId == sHydPipe1 + "_PART2" || p.AssetId == sHydPipe1 + "_PART3" 
                    || p.AssetId == sHydPipe2 || p.AssetId == sHydPipe2 + "_PART2" || p.AssetId == sHydPipe2 + "_PART3"
                    ).Select(x => x.AssetId).ToList();

            }
            else
            {
                pPairList = pModelInfo.Pipes.Where(p => p.AssetId == sHydPipe1 || p.AssetId == sHydPipe1 + "_PART2"
                    || p.AssetId == sHydPipe1 + "_PART3").Select(x => x.AssetId).ToList();
            }
            return pPairList;
        }

        /// <summary>
        /// Sums the travel time, length divided by engine velocity, over the sequence's flushing
        /// pipes that move faster than UDF_ZERO_VELOCITY. It then adds the hydrant pipe pieces when
        /// they are not already covered. The result is in seconds when the engine lengths and
        /// velocities share a unit; for example, 500 at 2.5 gives 200 s.
        /// </summary>
        private static double GetMinFlushTime(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo)
        {
            double rMinFlushTime = 0;
            Boolean bHydPipe = false;
            if (pSeqInfo.FlushPipes != null)
            {
                foreach (String sPipeID in pSeqInfo.FlushPipes)
                {
                    int ndx = 0;
                    var code = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(sPipeID, out ndx);
                    // EPANET link indexes start at 1, so index 0 is not a valid link.
                    if (code == ErrorCode.OK && ndx > 0)
                    {
                        float f = 0;
                        CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ndx, LinkProperty.Velocity, out f);
                        double rVelocity = f;
                        // Near-zero velocities are skipped, because they would add huge or
                        // infinite times.
                        if (rVelocity > UDF_ZERO_VELOCITY)
                        {
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ndx, LinkProperty.Length, out f);
                            double rPipeLen = f;
                            rMinFlushTime += rPipeLen / rVelocity;
                        }
                    }
                    if (sPipeID == pSeqInfo.HydrantPipe || sPipeID == pSeqInfo.HydrantPipe2) bHydPipe = true;
                }
            }

            // The hydrant pipe pieces are added only when no flushing pipe is a hydrant pipe and
            // the split did not attach a hydrant to a node already on the run.
            if (!bHydPipe && !pSeqInfo.SkipHydrantPipe && !pSeqInfo.SkipHydrantPipe2)
            {
                List<String> pPairList = GetModelHydrantPipeList(pModelInfo, pSeqInfo);
                if (pPairList != null && pPairList.Count > 0)
                {
                    foreach (String sPipeID in pPairList)
                    {
                        int ndx = 0;
                        var code = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(sPipeID, out ndx);
                        if (code == ErrorCode.OK && ndx > 0)
                        {
                            float f = 0;
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ndx, LinkProperty.Velocity, out f);
                            double rVelocity = f;
                            if (rVelocity > UDF_ZERO_VELOCITY)
                            {
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ndx, LinkProperty.Length, out f);
                                double rPipeLen = f;
                                rMinFlushTime += rPipeLen / rVelocity;
                            }
                        }
                    }
                }
            }
            return rMinFlushTime;
        }

        /// <summary>
        /// Returns the smallest MaxVel among the pipes in pPipeSet, with rTargetVelocity used for
        /// pipes that have no UDF record. For example, with a default of 5 and pipes A (3) and B
        /// (no record), the result is 3. It returns -1 when either collection is empty.
        /// </summary>
        private static double GetTargetVelocity(HashSet<String> pPipeSet, Dictionary<String, UDFPipe> pUDFPipeDict, double rTargetVelocity)
        {
            double rTargetVel = -1;
            if (pPipeSet == null || pPipeSet.Count < 1) return rTargetVel;
            if (pUDFPipeDict == null || pUDFPipeDict.Count < 1) return rTargetVel;
            foreach (String sPipeID in pPipeSet)
            {
                double rMaxVel = rTargetVelocity;
                if (pUDFPipeDict.ContainsKey(sPipeID)) rMaxVel = pUDFPipeDict[sPipeID].MaxVel;
                // A value at or below zero counts as not yet set, so the next pipe's value
                // replaces it.
                if (rTargetVel <= 0) {
                    rTargetVel = rMaxVel;
                }
                else
                {
                    if (rMaxVel < rTargetVel) rTargetVel = rMaxVel;
                }
            }
            return rTargetVel;
        }

        /// <summary>
        /// Sets rTargetFlow to the flow that moves the target velocity through the
        /// smallest-diameter pipe of the sequence. Sets rMinTargetTime to the minutes needed to
        /// pass water through every sequence pipe at that flow. It returns false when there are no
        /// pipes, no usable velocity, or no matching pipe with a diameter.
        /// </summary>
        private static Boolean GetTargetFlow(WaterModelInfo pModelInfo, UDFSequenceInfo pSeqInfo, double rTargetVelocity, Dictionary<String, UDFPipe> pUDFPipeDict, ref double rTargetFlow, ref double rMinTargetTime)
        {
            rTargetFlow = 0;
            rMinTargetTime = 0;
            if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return false;
            // The sequence's own pipe set decides which model pipes count.
            HashSet<String> pPipeSet = pSeqInfo.GetPipeSet();
            if (pPipeSet == null || pPipeSet.Count < 1) return false;

            // The per-pipe limit wins when it is set; otherwise the zone default passed in is
            // used, and a non-positive result aborts.
            double rTargetVel = GetTargetVelocity(pPipeSet, pUDFPipeDict, rTargetVelocity);
            if (rTargetVel <= 0) rTargetVel = rTargetVelocity;
            if (rTargetVel <= 0) return false;

            // 99999 acts as a sentinel meaning no pipe matched. A zero diameter aborts because it
            // would be divided by below.
            double rMinDia = 99999;
            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (!pPipeSet.Contains(pPipe.AssetId)) continue;
                if (pPipe.Diameter < rMinDia) rMinDia = pPipe.Diameter;
            }
            if (rMinDia == 99999) return false;
            if (rMinDia == 0) return false;

            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (!pPipeSet.Contains(pPipe.AssetId)) continue;
                // Each pipe's velocity is taken as the target scaled by the square of the smallest
                // diameter over its own. Target 1.5 with smallest 6 and pipe 8 gives 0.84375, so a
                // 300-long pipe adds 355.6 s.
                rMinTargetTime += pPipe.Length / (rTargetVel * (rMinDia / pPipe.Diameter) * (rMinDia / pPipe.Diameter));
            }
            // Converts the summed seconds to minutes; for example, 355.6 s becomes 5.93.
            rMinTargetTime = rMinTargetTime / 60;


            FlowUnit nFlowUnit = pModelInfo.GetFlowUnit();

            // Flow is area × velocity in the smallest pipe. By continuity the same flow passes
            // through the larger pipes at lower speed.
            rTargetFlow = CalculateFlowRate(rMinDia, rTargetVel, nFlowUnit);
            return true;
        }

        /// <summary>
        /// Converts a diameter and a velocity into a flow in the model's flow unit. Units ordered
        /// at or before AFD are handled as US, with the diameter in inches and the velocity in
        /// ft/s. All others are handled as SI, with the diameter in millimetres and the velocity in
        /// m/s.
        /// </summary>
        private static double CalculateFlowRate(double diameter, double velocity, FlowUnit nFlowUnit)
        {
            if (nFlowUnit <= FlowUnit.AFD)
            {
                // us unit
                double rRadiusFt = diameter / 2.0 / 12.0;
                // For example, 6 in at 1.5 ft/s gives a radius of 0.25 ft, an area of 0.19635 ft²
                // and a flow of 0.2945 cfs before conversion.
                double rAreaSqureFt = Math.PI * Math.Pow(rRadiusFt, 2);
                double rFlowCFS = rAreaSqureFt * velocity;

                return ModelUtl.FlowUnitConversion(rFlowCFS, FlowUnit.CFS, nFlowUnit);
            }
            else
            {
                // SI unit
                double rRadiusM = diameter / 2.0 * 0.001;
                // For example, 150 mm at 1 m/s gives a radius of 0.075 m, an area of 0.017671 m²
                // and a flow of 63.6 m³/h before conversion.
                double rAreaSqureM = Math.PI * Math.Pow(rRadiusM, 2);
                double rFlowCMH = rAreaSqureM * velocity * 3600;

                return ModelUtl.FlowUnitConversion(rFlowCMH, FlowUnit.CMH, nFlowUnit);
            }
        }

        /// <summary>
        /// Exports the cloned model to an .inp file, opens it in the engine, and steps the
        /// hydraulics to the sequence start time. At that step it solves once with the network as
        /// it is, to get static pressures, then closes the valve pipes, opens the hydrants and
        /// solves again, to get residual pressure, flow, volumes, times and per-pipe and
        /// per-junction results. Extra solves then measure the flow each hydrant delivers at the
        /// zone's minimum residual pressure. A negative residual pressure makes the run fail with
        /// Error status.
        /// </summary>
        public static Boolean RunSequenceModel(WaterModelInfo pModelInfo, HashSet<String> pClosePipeSet, UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFOptions pUDFOptions, UDFAssetModelInfo pUDFModelInfo)
        {
            // This tracks whether ENclose is still owed, so the finally block closes the engine
            // only when it is open.
            bool engineRunning = false;
            // generate hydraulic model file
            String sUDFModelFolder = CyneTra.Application.AssetService.GetInstance().GetUDFDataPath(true);
            // The file name is fixed, so each run overwrites the previous model file in the UDF
            // data folder.
            String sUDFModelFile = Path.Combine(sUDFModelFolder, "UDFModel.inp");
            if (!pModelInfo.ExportEPANETInpFile(sUDFModelFile, null, null, null))
            {
                pSeqInfo.Message = "Could not generate UDF model file.";
                return false;
            }
            Boolean bClosePump = false;

            // The report and binary output files share the model's base name.
            String rptFile = sUDFModelFile.Replace(".inp", ".rpt");
            String outFile = sUDFModelFile.Replace(".inp", ".out");
            // The sequence start time converted to seconds of simulation time; the loop below runs
            // the engine up to this point.
            int nSecondsAfterStep2 = ModelUtl.GetSeconds(pSeqInfo.StartTime);

            try
            {
                // run hydraulic model
                ErrorCode nECode = ErrorCode.OK;
                // The report is written and opened before returning, so the user can see why the
                // input file was rejected.
                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENopen(sUDFModelFile, rptFile, outFile);
                if (nECode != ErrorCode.OK)
                {
                    CyneTra.Application.Engine.WaterEngineAPI.ENreport();
                    CyneTra.Application.Engine.WaterEngineAPI.ENclose();
                    // ENclose has already been called here, so finally must not call it again.
                    engineRunning = false;
                    CyneTra.Application.ModelService.GetInstance().OpenReport(rptFile);
                    CyneTra.Application.ServiceModule.ShowMsg("Unable to read inp file. " + CyneTra.Application.ModelService.GetRunErrorMessage(nECode), MessageCategory.Error, nECode);
                    return false;
                }

                // From here on, every exit path, including exceptions, goes through finally, which
                // closes the engine.
                engineRunning = true;
                float rValue = 0;
                int tt = 0;
                int dt = 0;

                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENopenH();
                if (nECode != ErrorCode.OK)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Unable to open hydraulic model. " + CyneTra.Application.ModelService.GetRunErrorMessage(nECode), MessageCategory.Error, nECode);
                    return false;
                }

                // initial parameters
                Boolean bUS = pModelInfo.IsUSUnit();
                FlowUnit nFlowUnit = pModelInfo.GetFlowUnit();
                PressureUnit nPressUnit = pModelInfo.GetPressureUnit();
                // Prepares the hydrant parameter rows for the model's units; the row indexes 0 to
                // 11 below are filled from it.
                pSeqInfo.InitHydrantParameters(nFlowUnit, nPressUnit);

                pSeqInfo.SeqResults = new UDFSequenceResult();
                Dictionary<String, double> pOriginalPressureDict = new Dictionary<string, double>();
                double rTargetFlow = 0;
                double rMinTargetTime = 0;
                // The zone's maximum system velocity is the default target velocity. rTS records
                // whether a target was found, and target flow and time are reported at the end
                // only when it was.
                var rTS = GetTargetFlow(pModelInfo, pSeqInfo, pZoneInfo.MaxSysVel, pUDFModelInfo.GetPipeDictionary(), ref rTargetFlow, ref rMinTargetTime);

                // initialize hydraulic model
                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENinitH(SaveOptions.NoSave);
                // The loop solves each hydraulic step and advances. It acts at the first step
                // whose time tt + dt reaches the start time. For example, with a 3600 s step and a
                // 7200 s start, the steps at 0 and 3600 are solved, and the branch then solves at
                // 7200. If the simulation ends first, dt becomes 0 and no parameters are filled.
                do
                {
                    // A start time of 0 enters the branch on the first pass, before any step has
                    // been solved.
                    if (tt + dt >= nSecondsAfterStep2)
                    {
                        // This first solve at the start time reflects normal operation, so the
                        // pressures read here are the static values.
                        CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out tt);

                        // get static pressure, residual pressure, main flow, MFV main
                        String sFlushHydrant1 = GetFlushHydrant1(pUDFOptions, pSeqInfo);
                        // The node index is kept so the hydrant can be read again after the
                        // flushing solve. An index of 0 means the node was not found.
                        int by = 0;
                        if (!String.IsNullOrEmpty(sFlushHydrant1))
                        {
                            nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sFlushHydrant1, out by);
                            if (nECode == ErrorCode.OK && by > 0)
                            {
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.Pressure, out rValue);
                                pSeqInfo.HydrantParameters[0].Model = Math.Round(rValue, 1);
                            }
                        }

                        // get static pressure, residual pressure, main flow, MFV main
                        String sFlushHydrant2 = GetFlushHydrant2(pUDFOptions, pSeqInfo);
                        int dp = 0;
                        if (!String.IsNullOrEmpty(sFlushHydrant2))
                        {
                            nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(sFlushHydrant2, out dp);
                            if (nECode == ErrorCode.OK && dp > 0)
                            {
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.Pressure, out rValue);
                                pSeqInfo.HydrantParameters[0].Model2 = Math.Round(rValue, 1);
                            }
                        }
                        else
                        {
                            // Without a second hydrant, its output columns are reset so values
                            // from an earlier run do not linger.
                            pSeqInfo.Reset2ndHydrantOutput();
                        }

                        // record all the junction pressures
                        if (pModelInfo.Junctions != null)
                        {
                            // Pre-flush pressures for each junction are stored, so the pressure
                            // change caused by flushing can be reported.
                            foreach (Junction pJnt in pModelInfo.Junctions)
                            {
                                int ni = 0;
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(pJnt.AssetId, out ni);
                                if (nECode == ErrorCode.OK && ni > 0)
                                {
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(ni, NodeProperty.Pressure, out rValue);
                                    pOriginalPressureDict[pJnt.AssetId] = rValue;
                                }
                            }
                        }

                        // close pipes specified in the flushing sequence and open the flushing hydrant(s)
                        float rEmitter1 = 0;
                        float rEmitter2 = 0;
                        // The engine changes must come after the static solve and before the
                        // second solve, which happens at the same clock time because ENnextH is
                        // not called in between.
                        CloseSequencePipes(pModelInfo, pClosePipeSet);
                        OpenFlushHydrants(pModelInfo, pUDFOptions, pSeqInfo, pUDFModelInfo, pZoneInfo.HydrantOperationMethod, (float)rTargetFlow, nSecondsAfterStep2, ref rEmitter1, ref rEmitter2);

                        // run with the flushing hydrant(s) open
                        CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out tt);

                        // get min time
                        double rMinFlushTime = GetMinFlushTime(pModelInfo, pSeqInfo);
                        // Row 6 holds the minimum flush time in minutes, rounded to 1 decimal; for
                        // example, 200 s becomes 3.3.
                        pSeqInfo.HydrantParameters[6].Model = Math.Round(rMinFlushTime / 60.0, 1);

                        // get static pressure, residual pressure, flow, MFV, min flush time
                        if (!String.IsNullOrEmpty(sFlushHydrant1) && by > 0)
                        {
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.Pressure, out rValue);
                            pSeqInfo.HydrantParameters[1].Model = Math.Round(rValue, 1);
                            // A negative residual pressure is recorded here and turned into an
                            // error only after the engine is closed. A value below the zone
                            // minimum gives a warning that later checks may overwrite.
                            if (pSeqInfo.HydrantParameters[1].Model < 0) bClosePump = true;
                            if (pSeqInfo.HydrantParameters[1].Model < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.Status = SequenceStatus.Warning;
                                pSeqInfo.Message = "The flushing hydrant's residual pressure is below the minimum required residual pressure.";
                            }

                            // The hydrant's demand is its discharge. The absolute value is used so
                            // the flow is reported as positive.
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.Demand, out rValue);
                            double rFlow = Math.Abs(rValue);
                            pSeqInfo.HydrantParameters[2].Model = Math.Round(rFlow, 1);

                            // The minimum flushing volume is the flow multiplied by the minimum
                            // flush time in seconds. In US units it is cubic feet, for example 0.5
                            // cfs × 600 s = 300. In SI units it is litres per second × seconds ÷
                            // 1000 = m³, for example 20 × 600 × 0.001 = 12.
                            double rMainMFV = 0;
                            if (bUS)
                            {
                                rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.CFS);
                                rMainMFV = rFlow * rMinFlushTime;
                            }
                            else
                            {
                                rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.LPS);
                                rMainMFV = rFlow * rMinFlushTime * 0.001;
                            }
                            pSeqInfo.HydrantParameters[4].Model = Math.Round(rMainMFV, 1);

                            // ByMinute uses the user's minutes as the required time, and flow ×
                            // minutes × 60 as the required volume, divided by 1000 in SI units.
                            // Otherwise the minimum time and volume are multiplied by the
                            // turnovers; for example, 10 min × 3 gives 30 min.
                            if (pSeqInfo.FlushDuration == FlushDuration.ByMinute)
                            {
                                pSeqInfo.HydrantParameters[7].Model = pSeqInfo.Minutes;
                                if (bUS) pSeqInfo.HydrantParameters[5].Model = Math.Round(rFlow * pSeqInfo.Minutes * 60, 1);
                                else pSeqInfo.HydrantParameters[5].Model = Math.Round(rFlow * pSeqInfo.Minutes * 60*0.001, 1);
                            }
                            else
                            {
                                pSeqInfo.HydrantParameters[7].Model = Math.Round(rMinFlushTime / 60.0 * pSeqInfo.TurnOvers, 2);
                                pSeqInfo.HydrantParameters[5].Model = Math.Round(rMainMFV * pSeqInfo.TurnOvers, 1);
                            }
                            // The volume limit is checked against the primary hydrant's required
                            // volume only.
                            if (pSeqInfo.HydrantParameters[5].Model > pZoneInfo.MaxVol)
                            {
                                pSeqInfo.Status = SequenceStatus.Warning;
                                pSeqInfo.Message = "The flushing volume exceeds the maximum allowed volume.";
                            }
                        }


                        // get static pressure, residual pressure, flow, MFV, min flush time
                        if (!String.IsNullOrEmpty(sFlushHydrant2) && dp > 0)
                        {
                            // Both hydrants share one minimum flush time, because it is computed
                            // over the whole flushing run.
                            pSeqInfo.HydrantParameters[6].Model2 = Math.Round(rMinFlushTime / 60.0, 1);
                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.Pressure, out rValue);
                            pSeqInfo.HydrantParameters[1].Model2 = Math.Round(rValue, 1);
                            if (pSeqInfo.HydrantParameters[1].Model2 < 0) bClosePump = true;
                            if (pSeqInfo.HydrantParameters[1].Model2 < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.Status = SequenceStatus.Warning;
                                pSeqInfo.Message = "The flushing hydrant's residual pressure is below the minimum required residual pressure.";
                            }

                            CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.Demand, out rValue);
                            double rFlow = Math.Abs(rValue);
                            pSeqInfo.HydrantParameters[2].Model2 = Math.Round(rFlow, 1);

                            double rPipeMFV = 0;
                            if (bUS)
                            {
                                rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.CFS);
                                rPipeMFV = rFlow * rMinFlushTime;
                            }
                            else
                            {
                                rFlow = ModelUtl.FlowUnitConversion(rFlow, nFlowUnit, FlowUnit.LPS);
                                rPipeMFV = rFlow * rMinFlushTime * 0.001;
                            }
                            pSeqInfo.HydrantParameters[4].Model2 = Math.Round(rPipeMFV, 1);

                            if (pSeqInfo.FlushDuration == FlushDuration.ByMinute)
                            {
                                pSeqInfo.HydrantParameters[7].Model2 = pSeqInfo.Minutes;
                                if (bUS) pSeqInfo.HydrantParameters[5].Model2 = Math.Round(rFlow * pSeqInfo.Minutes * 60, 1);
                                else pSeqInfo.HydrantParameters[5].Model2 = Math.Round(rFlow * pSeqInfo.Minutes * 60*0.001, 1);
                            }
                            else
                            {
                                pSeqInfo.HydrantParameters[7].Model2 = Math.Round(rMinFlushTime * pSeqInfo.TurnOvers / 60.0, 1);
                                pSeqInfo.HydrantParameters[5].Model2 = Math.Round(rPipeMFV * pSeqInfo.TurnOvers, 1);
                            }
                        }

                        // store junction and pipe results
                        if (pModelInfo.Junctions != null)
                        {
                            // Each junction's result holds its flushing pressure and the change
                            // from its static pressure. Junctions missing from the static pass get
                            // a change of 0.
                            pSeqInfo.SeqResults.JunctionResults = new List<UDFJunctionResult>();
                            foreach (Junction pJnt in pModelInfo.Junctions)
                            {
                                int ni = 0;
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetnodeindex(pJnt.AssetId, out ni);
                                if (nECode == ErrorCode.OK && ni > 0)
                                {
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(ni, NodeProperty.Pressure, out rValue);
                                    double rDiff = 0;
                                    if (pOriginalPressureDict.ContainsKey(pJnt.AssetId)) rDiff = rValue - pOriginalPressureDict[pJnt.AssetId];
                                    pSeqInfo.SeqResults.JunctionResults.Add(new UDFJunctionResult()
                                    {
                                        AssetId = pJnt.AssetId,
                                        Pressure = Math.Round(rValue, 2),
                                        Diff = Math.Round(rDiff, 2)
                                    });
                                }
                            }
                        }

                        // store pipe results
                        double rTotalFlushLength = 0;
                        // These flags are combined after the loop into one warning, so that only a
                        // single message is shown.
                        Boolean bLowVel = false;
                        Boolean bHighVel = false;
                        if (pModelInfo.Pipes != null)
                        {
                            var pFlushingPipeSet = pSeqInfo.GetFlushingPipeSet();
                            var pPipeDict = pUDFModelInfo.GetPipeDictionary();

                            pSeqInfo.SeqResults.PipeResults = new List<UDFPipeResult>();
                            foreach (var pPipeInfo in pModelInfo.Pipes)
                            {
                                // Inactive pipes and pipes without an ID are left out of the
                                // results.
                                if (!pPipeInfo.Active) continue;
                                if (String.IsNullOrEmpty(pPipeInfo.AssetId))
                                {
                                    continue;
                                }
                                int ni = 0;
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkindex(pPipeInfo.AssetId, out ni);
                                if (nECode == ErrorCode.OK && ni > 0)
                                {
                                    var pPipeResult = new UDFPipeResult();
                                    pPipeResult.AssetId = pPipeInfo.AssetId;

                                    // Velocity and flow are rounded to 1 decimal, and flow is
                                    // stored as an absolute value so the direction of flow does
                                    // not matter.
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ni, LinkProperty.Velocity, out rValue);
                                    pPipeResult.Velocity = Math.Round(rValue, 1);

                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ni, LinkProperty.Flow, out rValue);
                                    pPipeResult.Flow = Math.Round(Math.Abs(rValue), 1);

                                    double rPipeDiam = 0;
                                    double rPipeLen = 0;
                                    double rPipeHeadloss = 0;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ni, LinkProperty.Diameter, out rValue);
                                    rPipeDiam = rValue;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ni, LinkProperty.Length, out rValue);
                                    rPipeLen = rValue;
                                    CyneTra.Application.Engine.WaterEngineAPI.ENgetlinkvalue(ni, LinkProperty.Headloss, out rValue);
                                    rPipeHeadloss = rValue;


                                    // Stress uses the engine's own diameter, length and head loss
                                    // for this link, not the model record's values.
                                    pPipeResult.Stress = Math.Round(GetShearStress(bUS, rPipeDiam, rPipeLen, rPipeHeadloss), 4);

                                    if (pPipeDict.ContainsKey(pPipeInfo.AssetId))
                                    {
                                        pPipeResult.Group = pPipeDict[pPipeInfo.AssetId].Group;
                                    }
                                    pPipeResult.Length = Math.Round((double)pPipeInfo.Length, 2);

                                    if (pFlushingPipeSet != null && pFlushingPipeSet.Contains(pPipeInfo.AssetId))
                                    {
                                        // The first two pieces of the first hydrant pipe are
                                        // exempt from the low-velocity check, since the hydrant
                                        // splits the flow there.
                                        if (pPipeResult.Velocity < pZoneInfo.MinVel 
                                            && pPipeInfo.AssetId != pSeqInfo.HydrantPipe && pPipeInfo.AssetId != pSeqInfo.HydrantPipe+ "_PART2")
                                        {
                                            bLowVel = true;
                                        }
                                        // A JSON round trip gives the result its own copy of the
                                        // vertices, separate from the cloned model's pipe.
                                        if(pPipeInfo.Points != null) pPipeResult.Points = JsonConvert.DeserializeObject<List<Vertix>>(JsonConvert.SerializeObject(pPipeInfo.Points, Newtonsoft.Json.Formatting.None));
                                        // Only flushing pipes that actually move water count
                                        // toward the flushing length.
                                        if (pPipeResult.Velocity > UDF_ZERO_VELOCITY) rTotalFlushLength += pPipeInfo.Length;
                                    }
                                    // Lateral pipes are exempt from the high-velocity check.
                                    if (pPipeResult.Velocity > pZoneInfo.MaxSysVel && pPipeInfo.AssetId.IndexOf("LATERAL_")<0)
                                    {
                                        bHighVel = true;
                                    }

                                    pSeqInfo.SeqResults.PipeResults.Add(pPipeResult);
                                }
                            }
                        }
                        // Only one of these warnings is kept, in priority order: length, then low
                        // velocity, then high velocity. Any of them replaces the message from the
                        // pressure or volume checks above.
                        if (rTotalFlushLength > pZoneInfo.MaxLen)
                        {
                            pSeqInfo.Status = SequenceStatus.Warning;
                            pSeqInfo.Message = "The flushing length exceeds the maximum allowed length.";
                        }
                        else if (bLowVel)
                        {
                            pSeqInfo.Status = SequenceStatus.Warning;
                            pSeqInfo.Message = "The flushing velocity is below the required flushing velocity.";
                        }
                        else if (bHighVel)
                        {
                            pSeqInfo.Status = SequenceStatus.Warning;
                            pSeqInfo.Message = "The velocity in one or more pipes exceeds the maximum allowed system velocity.";
                        }

                        // get first hydrant results
                        float rConstant = 2.308f;
                        // This is the head equal to one pressure unit, in feet or metres; for
                        // example, about 2.31 ft per psi. The initial value is always overwritten.
                        if (bUS) rConstant = (float)ModelUtl.PressureUnitConversion(1, nPressUnit, PressureUnit.FT);
                        else rConstant = (float)ModelUtl.PressureUnitConversion(1, nPressUnit, PressureUnit.M);

                        if (!String.IsNullOrEmpty(sFlushHydrant1) && by > 0)
                        {
                            // When the residual pressure is already below the minimum, the
                            // available flow at the minimum is reported as 0.
                            if (pSeqInfo.HydrantParameters[1].Model < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.HydrantParameters[3].Model = 0;
                            }
                            else
                            {
                                float rElevation = 0;
                                float rEmitter = 0;
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.Elevation, out rElevation);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.EmitterCoeff, out rEmitter);

                                // Raising the node by the minimum residual pressure, expressed as
                                // head, and using a very large emitter coefficient lets the
                                // hydrant discharge until its pressure above the original
                                // elevation is close to that minimum. For example, 20 psi × 2.31
                                // raises the node by 46.2 ft.
                                rValue = (float)(rElevation + rConstant * pZoneInfo.MinResPress);
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(by, NodeProperty.Elevation, rValue);
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(by, NodeProperty.EmitterCoeff, 99999f);

                                // This extra solve keeps the same clock time and the same closed
                                // pipes, so only the hydrant's condition differs from the flushing
                                // solve.
                                CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out tt);

                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(by, NodeProperty.Demand, out rValue);
                                // A negative demand means no flow is available, so it is reported
                                // as 0.
                                if (rValue < 0) rValue = 0;
                                pSeqInfo.HydrantParameters[3].Model = Math.Round(rValue, 1);

                                // The original elevation and emitter are restored, so the second
                                // hydrant's measurement starts from the flushing state.
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(by, NodeProperty.Elevation, rElevation);
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(by, NodeProperty.EmitterCoeff, rEmitter);
                            }
                            // Row 10 holds the flushing length and row 11 the emitter coefficient
                            // that was applied, which is 0 in outflow mode.
                            pSeqInfo.HydrantParameters[10].Model = Math.Round(rTotalFlushLength, 1);
                            pSeqInfo.HydrantParameters[11].Model = rEmitter1;
                        }

                        // get second hydrant results
                        if (!String.IsNullOrEmpty(sFlushHydrant2) && dp > 0)
                        {
                            // The second hydrant's available flow is measured the same way,
                            // solving again with its own node raised.
                            if (pSeqInfo.HydrantParameters[1].Model2 < pZoneInfo.MinResPress)
                            {
                                pSeqInfo.HydrantParameters[3].Model2 = 0;
                            }
                            else
                            {
                                float rElevation = 0;
                                float rEmitter = 0;
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.Elevation, out rElevation);
                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.EmitterCoeff, out rEmitter);

                                rValue = (float)(rElevation + rConstant * pZoneInfo.MinResPress);
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(dp, NodeProperty.Elevation, rValue);
                                nECode = CyneTra.Application.Engine.WaterEngineAPI.ENsetnodevalue(dp, NodeProperty.EmitterCoeff, 99999f);

                                CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out tt);

                                CyneTra.Application.Engine.WaterEngineAPI.ENgetnodevalue(dp, NodeProperty.Demand, out rValue);
                                if (rValue < 0) rValue = 0;
                                pSeqInfo.HydrantParameters[3].Model2 = Math.Round(rValue, 1);
                            }
                            pSeqInfo.HydrantParameters[10].Model2 = Math.Round(rTotalFlushLength, 1);
                            pSeqInfo.HydrantParameters[11].Model2 = rEmitter2;
                        }

                        // get targeted flow
                        if (rTS)
                        {
                            // Row 8 holds the target flow and row 9 the target time in minutes,
                            // multiplied by the turnovers when the duration is set by turnover.
                            pSeqInfo.HydrantParameters[8].Model = Math.Round(rTargetFlow, 1);
                            pSeqInfo.HydrantParameters[9].Model = Math.Round(rMinTargetTime, 1);
                            if(pSeqInfo.FlushDuration == FlushDuration.ByTurnover) pSeqInfo.HydrantParameters[9].Model = Math.Round(rMinTargetTime*pSeqInfo.TurnOvers, 1);
                            if (!String.IsNullOrEmpty(sFlushHydrant2))
                            {
                                pSeqInfo.HydrantParameters[8].Model2 = Math.Round(rTargetFlow, 1);
                                pSeqInfo.HydrantParameters[9].Model2 = Math.Round(rMinTargetTime, 1);
                                if (pSeqInfo.FlushDuration == FlushDuration.ByTurnover) pSeqInfo.HydrantParameters[9].Model2 = Math.Round(rMinTargetTime * pSeqInfo.TurnOvers, 1);
                            }
                        }

                        // Only the one time step is evaluated; the remaining simulation is not
                        // run.
                        break;
                    }
                    // The current step is solved before advancing, so that ENnextH can return the
                    // next step length.
                    CyneTra.Application.Engine.WaterEngineAPI.ENrunH(out tt);
                    CyneTra.Application.Engine.WaterEngineAPI.ENnextH(out dt);
                }
                while (dt > 0);
            }
            catch (Exception ex)
            {
                // The message is kept on the sequence and also shown to the user; finally still
                // closes the engine.
                pSeqInfo.Message = ex.Message;
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return false;
            }
            finally
            {
                if (engineRunning) CyneTra.Application.Engine.WaterEngineAPI.ENclose();
            }
            // This check runs after the engine is closed and overrides any warning with an error.
            if (bClosePump)
            {
                pSeqInfo.Status = SequenceStatus.Error;
                pSeqInfo.Message = "The flushing hydrant has negative pressure.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted where-clause literal; for
        /// example, North's becomes North''s. Null stays null.
        /// </summary>
        private static String EscapeSqlValue(String sValue)
        {
            return sValue?.Replace("'", "''");
        }

        /// <summary>
        /// Replaces this zone and sequence's rows in the UDFPipe feature class with one line per
        /// flushing pipe that moves water. The class and its layer are created in the project
        /// geodatabase if missing. It returns false only when the sequence has no pipe results or
        /// there is no active map view. Other problems, including exceptions, still return true,
        /// and exceptions are shown as warnings.
        /// </summary>
        public static async Task<Boolean> PopulateSequencePipeGISDataAsync(String sZone, UDFSequenceInfo pSequenceInfo, int nOrder, Dictionary<String, Pipe> pPipeDict)
        {
            try
            {
                // layer for output
                Dictionary<String, UDFPipeResult> pPipeResultDict = pSequenceInfo.GetPipeResultDict();
                // The result dictionary supplies each pipe's velocity, flow and preferred
                // vertices.
                if(pPipeResultDict == null) return false;

                MapView mapView = MapView.Active;
                if (mapView == null) return false;
                // New features are created in the map's spatial reference, and the feature class
                // is created with it when missing.
                SpatialReference pSpatialRef = mapView.Map.SpatialReference;

                // insert row
                await QueuedTask.Run(async () => {
                    // Layer lookup, creation, deletes and inserts all run on the main CIM thread.
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFPipe");
                    if (pLayer == null)
                    {
                        // The geodatabase path is the project key with .gdb appended.
                        String sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (String.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        if (!UDFMapping.CreateUDFPipeGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFPipe", "UDFPipe");
                    }
                    if (pLayer == null) return;

                    // Existing rows for the same zone and sequence are deleted first, so rerunning
                    // the sequence replaces its features rather than duplicating them.
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    // cleanup previuos feature
                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(sZone) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer pRowBuf = pFeatureClass.CreateRowBuffer())
                        {
                            // Only pipes in the sequence's flushing list are written, in that
                            // list's order.
                            List<String> pFlushingPipes = pSequenceInfo.GetFlushingPipes();
                            if (pFlushingPipes != null)
                            {
                                foreach (String sAssetId in pFlushingPipes)
                                {
                                    if (String.IsNullOrEmpty(sAssetId)) continue;
                                    if (!pPipeResultDict.ContainsKey(sAssetId)) continue;
                                    UDFPipeResult pPipeResult = pPipeResultDict[sAssetId];
                                    // Pipes that move slower than UDF_ZERO_VELOCITY are treated as
                                    // not flushed and are not drawn.
                                    if (pPipeResult == null || pPipeResult.Velocity < UDF_ZERO_VELOCITY) continue;

                                    List<Vertix> pPoints = pPipeResult.Points;
                                    // Vertices stored with the result are used first; otherwise
                                    // the vertices of the model pipe in pPipeDict are used. A pipe
                                    // with neither is skipped.
                                    if (pPoints == null || pPoints.Count < 1) {
                                        if (!pPipeDict.ContainsKey(sAssetId)) continue;
                                        Pipe pPipe = pPipeDict[sAssetId];
                                        pPoints = pPipe.Points;
                                    }
                                    if (pPoints == null || pPoints.Count < 1) continue;

                                    // line geometry
                                    Polyline pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPoints), pSpatialRef);

                                    // Set the attributes using indexers while in edit session... action
                                    pRowBuf["Shape"] = pLine;
                                    // Each optional attribute is written only if the feature class
                                    // has that field. The buffer is reused, but the same set of
                                    // fields is written for every row, so no value carries over.
                                    if (pRowBuf.FindField("Zone") >= 0) pRowBuf["Zone"] = sZone;
                                    if (pRowBuf.FindField("Seq") >= 0) pRowBuf["Seq"] = nOrder;
                                    if (pRowBuf.FindField("SeqName") >= 0) pRowBuf["SeqName"] = pSequenceInfo.Name;
                                    if (pRowBuf.FindField("PipeID") >= 0) pRowBuf["PipeID"] = sAssetId;
                                    if (pRowBuf.FindField("Velocity") >= 0) pRowBuf["Velocity"] = pPipeResult.Velocity;
                                    if (pRowBuf.FindField("Flow") >= 0) pRowBuf["Flow"] = pPipeResult.Flow;
                                    pInsertCursor.Insert(pRowBuf);
                                }
                                // The cursor is flushed only when there was a flushing pipe list
                                // to insert from.
                                pInsertCursor.Flush();
                            }
                        }
                    }
                    // The redraw is not awaited; it is started once the inserts are done.
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            // Reaching here counts as success, even if the queued work returned early.
            return true;
        }

        /// <summary>
        /// Replaces this zone and sequence's rows in UDFHydrant with a point per flushing hydrant,
        /// holding hydrant parameter rows 0, 1, 2, 4, 5, 6 and 7. It creates the feature class when
        /// missing and follows the same return rules as the pipe writer.
        /// </summary>
        public async static Task<Boolean> PopulateSequenceHydrantGISDataAsync(String sZone, UDFSequenceInfo pSequenceInfo, int nOrder)
        {
            try
            {
                MapView mapView = MapView.Active;
                if (mapView == null) return false;
                SpatialReference pSpatialRef = mapView.Map.SpatialReference;

                // insert row
                await QueuedTask.Run(async () => {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFHydrant");
                    if (pLayer == null)
                    {
                        String sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (String.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        if (!UDFMapping.CreateUDFHydrantGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFHydrant", "UDFHydrant");
                    }
                    if (pLayer == null) return;

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    // cleanup previuos feature
                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(sZone) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    // The delete above has already run, so a sequence without results or hydrants
                    // ends with no rows rather than stale ones.
                    if (pSequenceInfo.HydrantParameters == null) return;
                    if (String.IsNullOrEmpty(pSequenceInfo.PrimaryHydrant)) return;
                    var pUDFOptions = CyneTra.Application.AssetService.GetInstance().GetUDFOptions();
                    if (pUDFOptions == null) return;

                    // The primary hydrant's row uses each parameter's Model value, and the
                    // secondary hydrant's row uses Model2.
                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // retrieve hydrant geometry
                        var pHydrantGeo = await GetHydrantGeometryAsync(pSequenceInfo.PrimaryHydrant);
                        if (pHydrantGeo == null) return;

                        RowBuffer pRowBuf = pFeatureClass.CreateRowBuffer();
                        // The primary point has its Z-awareness removed before it is stored.
                        pRowBuf["Shape"] = GISTools.DisableZAware(pHydrantGeo);
                        if (pRowBuf.FindField("Zone") >= 0) pRowBuf["Zone"] = sZone;
                        if (pRowBuf.FindField("Seq") >= 0) pRowBuf["Seq"] = nOrder;
                        if (pRowBuf.FindField("SeqName") >= 0) pRowBuf["SeqName"] = pSequenceInfo.Name;
                        if (pRowBuf.FindField("AssetID") >= 0) pRowBuf["AssetID"] = pSequenceInfo.PrimaryHydrant;
                        if (pRowBuf.FindField("StaticPressure") >= 0) pRowBuf["StaticPressure"] = pSequenceInfo.HydrantParameters[0].Model;
                        if (pRowBuf.FindField("ResPressure") >= 0) pRowBuf["ResPressure"] = pSequenceInfo.HydrantParameters[1].Model;
                        if (pRowBuf.FindField("Flow") >= 0) pRowBuf["Flow"] = pSequenceInfo.HydrantParameters[2].Model;
                        if (pRowBuf.FindField("MinFlushVol") >= 0) pRowBuf["MinFlushVol"] = pSequenceInfo.HydrantParameters[4].Model;
                        if (pRowBuf.FindField("RequiredFlushVol") >= 0) pRowBuf["RequiredFlushVol"] = pSequenceInfo.HydrantParameters[5].Model;
                        if (pRowBuf.FindField("MinFlushTime") >= 0) pRowBuf["MinFlushTime"] = pSequenceInfo.HydrantParameters[6].Model;
                        if (pRowBuf.FindField("RequiredFlushTime") >= 0) pRowBuf["RequiredFlushTime"] = pSequenceInfo.HydrantParameters[7].Model;
                        pInsertCursor.Insert(pRowBuf);

                        // A second hydrant whose geometry is missing is skipped, while the primary
                        // row is still kept.
                        if (!String.IsNullOrWhiteSpace(pSequenceInfo.SecondaryHydrant))
                        {
                            pHydrantGeo = await GetHydrantGeometryAsync(pSequenceInfo.SecondaryHydrant);
                            if (pHydrantGeo != null)
                            {
                                pRowBuf = pFeatureClass.CreateRowBuffer();
                                pRowBuf["Shape"] = pHydrantGeo;
                                if (pRowBuf.FindField("Zone") >= 0) pRowBuf["Zone"] = sZone;
                                if (pRowBuf.FindField("Seq") >= 0) pRowBuf["Seq"] = nOrder;
                                if (pRowBuf.FindField("SeqName") >= 0) pRowBuf["SeqName"] = pSequenceInfo.Name;
                                if (pRowBuf.FindField("AssetID") >= 0) pRowBuf["AssetID"] = pSequenceInfo.SecondaryHydrant;
                                if (pRowBuf.FindField("StaticPressure") >= 0) pRowBuf["StaticPressure"] = pSequenceInfo.HydrantParameters[0].Model2;
                                if (pRowBuf.FindField("ResPressure") >= 0) pRowBuf["ResPressure"] = pSequenceInfo.HydrantParameters[1].Model2;
                                if (pRowBuf.FindField("Flow") >= 0) pRowBuf["Flow"] = pSequenceInfo.HydrantParameters[2].Model2;
                                if (pRowBuf.FindField("MinFlushVol") >= 0) pRowBuf["MinFlushVol"] = pSequenceInfo.HydrantParameters[4].Model2;
                                if (pRowBuf.FindField("RequiredFlushVol") >= 0) pRowBuf["RequiredFlushVol"] = pSequenceInfo.HydrantParameters[5].Model2;
                                if (pRowBuf.FindField("MinFlushTime") >= 0) pRowBuf["MinFlushTime"] = pSequenceInfo.HydrantParameters[6].Model2;
                                if (pRowBuf.FindField("RequiredFlushTime") >= 0) pRowBuf["RequiredFlushTime"] = pSequenceInfo.HydrantParameters[7].Model2;
                                pInsertCursor.Insert(pRowBuf);

                            }
                        }

                        // A single flush commits the one or two buffered inserts.
                        pInsertCursor.Flush();
                    }

                    // re-draw map
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            return true;
        }

        /// <summary>
        /// Replaces this zone and sequence's rows in UDFValve with one point per valve whose state
        /// matters to the sequence, storing its status. It creates the feature class when missing
        /// and follows the same return rules as the other writers.
        /// </summary>
        public async static Task<Boolean> PopulateSequenceValveGISDataAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSequenceInfo, int nOrder)
        {
            try
            {
                MapView mapView = MapView.Active;
                if (mapView == null) return false;
                SpatialReference pSpatialRef = mapView.Map.SpatialReference;

                // insert row
                await QueuedTask.Run(async () => {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("UDFValve");
                    if (pLayer == null)
                    {
                        String sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (String.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        if (!UDFMapping.CreateUDFValveGeodatabase(sPath, pSpatialRef)) return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\UDFValve", "UDFValve");
                    }
                    if (pLayer == null) return;

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    // cleanup previuos feature
                    LayerWrapper.DeleteRows(pFeatureClass, "Zone='" + EscapeSqlValue(pZoneInfo.Name) + "' and SeqName='" + EscapeSqlValue(pSequenceInfo.Name) + "'");

                    // The valve layer is resolved once and passed to each geometry lookup.
                    FeatureLayer pValveLayer = UDFMapping.GetUDFValveLayer();

                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // retrieve valve status
                        Dictionary<String, UDFValveStatus> pStatusDict = GetSequenceValveStatus(pZoneInfo, pSequenceInfo);

                        // The dictionary merges valves still closed from earlier sequences with
                        // this sequence's own settings.
                        foreach(var item in pStatusDict)
                        {
                            // retrieve valve info
                            var pValveGeo = await GetValveGeometryAsync(pValveLayer, item.Key);
                            // Valves without a feature in the valve layer are skipped.
                            if (pValveGeo == null) continue;

                            RowBuffer pRowBuf = pFeatureClass.CreateRowBuffer();
                            pRowBuf["Shape"] = pValveGeo;
                            if (pRowBuf.FindField("Zone") >= 0) pRowBuf["Zone"] = pZoneInfo.Name;
                            if (pRowBuf.FindField("Seq") >= 0) pRowBuf["Seq"] = nOrder;
                            if (pRowBuf.FindField("SeqName") >= 0) pRowBuf["SeqName"] = pSequenceInfo.Name;
                            if (pRowBuf.FindField("AssetID") >= 0) pRowBuf["AssetID"] = item.Key;
                            if (pRowBuf.FindField("Status") >= 0) pRowBuf["Status"] = item.Value.Status;
                            pInsertCursor.Insert(pRowBuf);
                        }
                        pInsertCursor.Flush();
                    }
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            return true;
        }

        /// <summary>
        /// Returns the valve states in force while this sequence runs. Valves closed by earlier
        /// sequences and not mentioned by this one are added as Closed. The sequence's own entries
        /// are then added, so they always override the carried-over state.
        /// </summary>
        public static Dictionary<string, UDFValveStatus> GetSequenceValveStatus(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            Dictionary<String, UDFValveStatus> pDict = new Dictionary<String, UDFValveStatus>();
            
            // existing valves
            Dictionary<String, UDFValveStatus> pSeqDict = pSeqInfo.GetVavleDict();

            // closed valves from previous sequence(s)
            HashSet<String> pClosedValves = GetClosedValves(pZoneInfo, pSeqInfo.Name, true);
            // GetClosedValves returns null only for a zone with no sequences.
            if (pClosedValves != null)
            {
                foreach (var item in pClosedValves)
                {
                    // A valve the sequence sets itself is left for the second loop to add with its
                    // own status.
                    if (pSeqDict.ContainsKey(item)) continue;
                    pDict[item] = new UDFValveStatus { AssetId = item, Status = SEQVavleStatus.Closed };
                }
            }

            foreach (var item in pSeqDict)
            {
                pDict[item.Key] = item.Value;
            }
            return pDict;
        }

        /// <summary>
        /// Replays the valve statuses of the zone's sequences in list order: a Closed entry adds
        /// the valve and any other status removes it. With bPreviousSeq it stops before sSeq;
        /// otherwise it includes sSeq and stops after it. If sSeq is not found, every sequence is
        /// replayed. For example, if S1 closes V1 and V2, and S2 opens V1 and closes V3, the set
        /// before S2 is {V1,V2} and the set through S2 is {V2,V3}.
        /// </summary>
        public static HashSet<string> GetClosedValves(UDFZoneInfo pZoneInfo, String sSeq, Boolean bPreviousSeq)
        {
            // null means the zone has no sequences at all. An empty set means there are sequences
            // but no valve is closed.
            if (pZoneInfo == null || pZoneInfo.Sequences == null || pZoneInfo.Sequences.Count < 1) return null;
            HashSet<string> pClosedValveSet = new HashSet<String>();
            bool found = false;
            foreach (UDFSequenceInfo pSequence in pZoneInfo.Sequences)
            {
                if (pSequence.Name == sSeq)
                {
                    // In previous-only mode the loop stops here, before the named sequence's own
                    // valves are applied.
                    if (bPreviousSeq) break;
                    found = true;
                }
                if(pSequence.Valves!=null && pSequence.Valves.Count > 0)
                {
                    foreach(UDFValveStatus pValve in pSequence.Valves)
                    {
                        if (pValve.Status == SEQVavleStatus.Closed)
                        {
                            if (!pClosedValveSet.Contains(pValve.AssetId)) pClosedValveSet.Add(pValve.AssetId);
                        }
                        else
                        {
                            if (pClosedValveSet.Contains(pValve.AssetId)) pClosedValveSet.Remove(pValve.AssetId);
                        }
                    }
                }
                // In inclusive mode the loop stops right after the named sequence has been
                // applied.
                if (found) break;
            }
            return pClosedValveSet;
        }

        /// <summary>
        /// Returns the sorted valves that earlier sequences left closed and that this sequence does
        /// not mention, or null when there are none. For example, if {V2,V3} are carried in and the
        /// sequence lists v3, the result is [V2].
        /// </summary>
        public static List<String> GetRemainingClosedValves(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo)
        {
            var pClosedValves = GetClosedValves(pZoneInfo, pSeqInfo.Name, true);
            if (pClosedValves == null || pClosedValves.Count < 1)
            {
                return null;
            }
            // This comparison ignores case, while GetClosedValves matches IDs exactly.
            var currentValves = new HashSet<string>(
            (pSeqInfo.Valves ?? new List<UDFValveStatus>())
            .Where(p => !string.IsNullOrWhiteSpace(p.AssetId))
            .Select(p => p.AssetId),
            StringComparer.OrdinalIgnoreCase);
            return pClosedValves.Where(p => !currentValves.Contains(p)).OrderBy(p => p).ToList();
        }

        /// <summary>
        /// Searches pLayer within rSearchDistance of pSelGeo and picks the feature strictly
        /// nearest. Its ID and the distance, rounded to 2 decimals, are written to PipeID and
        /// Length on pUDFHydrant. With no hit, PipeID becomes empty and Length becomes the search
        /// distance. It always returns true, and must run on the main CIM thread because it reads
        /// shapes.
        /// </summary>
        public async static Task<Boolean> GetClosestHydrantPipeAsync(Geometry pSelGeo, FeatureLayer pLayer, int nIDFldIndex, double rSearchDistance, 
            UDFHydrant pUDFHydrant)
        {

            double rDist = rSearchDistance;
            // The spatial search narrows the candidates; exact distances are then measured one
            // feature at a time.
            RowCursor pCursor = await LayerWrapper.Search(pLayer, pSelGeo, rSearchDistance);

            String sID = "";
            while (pCursor.MoveNext())
            {
                Row pRow = pCursor.Current;
                Geometry pGeo = ((Feature)pRow).GetShape();
                double rD = rSearchDistance;
                // Spatial references are compared by name, and a feature in another reference is
                // projected into the search geometry's reference before measuring.
                if (pSelGeo.SpatialReference.Name == pGeo.SpatialReference.Name)
                {
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);
                }
                else
                {
                    pGeo = GeometryEngine.Instance.Project(pGeo, pSelGeo.SpatialReference);
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);
                }
                // The strict comparison means a feature exactly at the search distance is never
                // chosen.
                if (rD < rDist)
                {
                    sID = StringHandling.DBObj2Str(pRow[nIDFldIndex]);
                    rDist = rD;
                }
            }
            pUDFHydrant.PipeID = sID;
            pUDFHydrant.Length = (float)Math.Round(rDist, 2);
            return true;
        }

        /// <summary>
        /// Returns the model pipe a hydrant connects to. Under the model-attribute data source this
        /// is the single link next to the hydrant node, and zero or several links give a warning.
        /// Under the layer data source it is the cached or nearest pipe, which must also exist in
        /// the model. The cached hydrant record is created if missing. Failures return "" or null.
        /// </summary>
        public async static Task<String> GetHydrantPipeAsync(String sHydrantID, UDFOptions pUDFOptions, UDFAssetModelInfo pUDFModel, WaterModelInfo pWaterModelInfo)
        {
            // find the pipes that associates with the flushing hydrant
            if (pUDFModel.Hydrants == null) pUDFModel.Hydrants = new Dictionary<string, UDFHydrant>();

            UDFHydrant pHydrant = null;
            if (pUDFModel.Hydrants.ContainsKey(sHydrantID)) pHydrant = pUDFModel.Hydrants[sHydrantID];
            if (pHydrant == null)
            {
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pWaterModelInfo.IsUSUnit());
                pHydrant.AssetId = sHydrantID;
                pUDFModel.Hydrants[sHydrantID] = pHydrant;
                pUDFModel.Dirty = true;
            }

            if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.HydraulicModelAttribute)
            {
                List<String> pList = new List<string>();
                // When the adjacency lookup itself fails, control falls through to the final
                // return of an empty string.
                if (pWaterModelInfo.FindAdjacentLinks(sHydrantID, ref pList))
                {
                    if (pList == null || pList.Count < 1)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Hydrant " + sHydrantID + " is not connected to any pipes.", MessageCategory.Warning);
                        return "";
                    }
                    // A hydrant with more than one adjacent link is rejected, because the chain
                    // walk needs a single starting pipe.
                    if (pList.Count > 1)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Hydrant " + sHydrantID + " is connected to more than one pipe.", MessageCategory.Warning);
                        return "";
                    }
                    return pList[0];
                }
            }
            else
            { 
                // The cached pipe ID is used first; the spatial search runs only when it is empty,
                // and its result is cached with Dirty raised.
                String sPipeID = pHydrant.PipeID;
                if (String.IsNullOrEmpty(sPipeID))
                {
                    sPipeID = await GetHydrantPipeAsync(pUDFOptions, pHydrant);
                    if (String.IsNullOrEmpty(sPipeID)) return null;
                    pHydrant.PipeID = sPipeID;
                    pUDFModel.Dirty = true;
                }

                // The ID found in the GIS must also be a pipe in the hydraulic model, because the
                // isolation walk follows model connectivity.
                Pipe pPipeInfo = pWaterModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID);
                if (pPipeInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate the record of Pipe '" + sPipeID + "' in DB.", MessageCategory.Warning);
                    return null;
                }

                return sPipeID;
            }

            return "";
        }

        private static void AddToList(HashSet<String> pList, String sID)
        {
            if (!pList.Contains(sID)) pList.Add(sID);
        }

        private static void AddToList(List<String> pList, String sID)
        {
            if (!pList.Contains(sID)) pList.Add(sID);
        }

        /// <summary>
        /// Returns the pipe's from node if it is in pClosableNodeSet, otherwise its to node if that
        /// is, otherwise "". The from node is preferred when both qualify.
        /// </summary>
        private static String GetClosedNode(String sPipeID, Dictionary<String, Pipe> pPipeDict, HashSet<String> pClosableNodeSet)
        {
            if (!pPipeDict.ContainsKey(sPipeID)) return "";
            Pipe pPipe = pPipeDict[sPipeID];
            if (pClosableNodeSet.Contains(pPipe.FromNodeId)) return pPipe.FromNodeId;
            else if (pClosableNodeSet.Contains(pPipe.ToNodeId)) return pPipe.ToNodeId;
            return "";
        }

        /// <summary>
        /// True once at most one flushing pipe is left unvisited; for example, with 5 flushing
        /// pipes and 4 visited. At that point side pipes are no longer isolated.
        /// </summary>
        private static Boolean IsSourcePipe(HashSet<String> pVisitedPipeList, HashSet<String> pFlushingPipeList)
        {
            return (pFlushingPipeList.Count - pVisitedPipeList.Count <= 1);
        }

        /// <summary>
        /// Marks a non-flushing pipe as closed and looks for a valve to isolate it. In
        /// saved-selection mode that is a closable end node; otherwise it is a valve feature within
        /// rValveLatDistance of the pipe. If none is found, it follows neighbouring pipes away from
        /// this one and isolates them in turn. The direction is 0 for both ends, -1 for the start
        /// only and 1 for the end only. Valve IDs collect in pClosedValveList, and the recursion
        /// stops at flushing pipes or pipes already closed.
        /// </summary>
        private async static Task<Boolean> IsolateNonFlushingPipeAsync(Feature pPipeFeature, FeatureLayer pAssetLayer,
            String sPipeIDField,
            FeatureLayer pValveLayer,
            int nValveIDFld,
            Dictionary<String, Pipe> pPipeDict,
            HashSet<String> pClosableNodeSet,
            List<String> pClosedValveList,
            HashSet<String> pFlushPipeIDList,
            HashSet<String> pClosedPipeList,
            int nTraceDirection = 0,
            double rValveLatDistance = UDF_ZERO_VELOCITY,
            String sValveWhereClause="")
        {
            // Without a valve layer or any closable node, there is nothing that could isolate a
            // pipe.
            if (pPipeFeature == null) return false;
            if (pValveLayer == null && (pClosableNodeSet == null || pClosableNodeSet.Count < 1))
            {
                return false;
            }

            String sPipeID = "";
            if (!String.IsNullOrEmpty(sPipeIDField) && pPipeFeature.FindField(sPipeIDField) >= 0)
            {
                sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
            }
            if (String.IsNullOrEmpty(sPipeID)) { CyneTra.Application.ServiceModule.ShowMsg("Empty pipe ID found.", MessageCategory.Warning); return false; }
            // Already-closed pipes end the recursion, which keeps loops in the network from
            // tracing forever.
            if (pClosedPipeList.Contains(sPipeID)) return true;
            if (pFlushPipeIDList.Contains(sPipeID)) return true;

            // pipe is not flushing => add pipe to closed pipe list => and find close nodes/valves to isolate
            AddToList(pClosedPipeList, sPipeID);

            // The closed-pipe set is shared across the whole isolation, so more than 20 closed
            // pipes in total aborts the search.
            if (pClosedPipeList.Count > 20)
            {
                CyneTra.Application.ServiceModule.ShowMsg("No sufficient valves to isolate the pipe.", MessageCategory.Warning);
                return false;
            }

            // pipe geometry
            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            // The pipe's vertices give the start and end points used for tracing.
            if (pPolyline == null) return false;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            Boolean bValveFound = false;
            // A non-null closable node set selects saved-selection mode, which checks only this
            // pipe's two model end nodes.
            if (pClosableNodeSet != null)
            {
                String sClosedNode = GetClosedNode(sPipeID, pPipeDict, pClosableNodeSet);
                if (!String.IsNullOrEmpty(sClosedNode))
                {
                    AddToList(pClosedValveList, sClosedNode);
                    bValveFound = true;
                }
            }
            else
            {
                // Valves are searched inside a buffer around the pipe, filtered by the configured
                // where clause.
                var pPipeBuffer = GeometryEngine.Instance.Buffer(pPolyline, rValveLatDistance);
                RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, pPipeBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects, sValveWhereClause);

                // if pipe connected to any valve(s) => add valve to closed valve list
                if (pValveCursor != null && pValveCursor.MoveNext())
                {
                    // Only the first valve the search returns is used to isolate this pipe.
                    Row pValve = pValveCursor.Current;
                    String sValveID = StringHandling.DBObj2Str(pValve[nValveIDFld]);
                    if (String.IsNullOrEmpty(sValveID)) { CyneTra.Application.ServiceModule.ShowMsg("Empty valve ID found.", MessageCategory.Warning); return false; }
                    AddToList(pClosedValveList, sValveID);
                    bValveFound = true;
                }
            }

            // trace upstream if no valve found
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                // Neighbours are pipes touching a small buffer around the start point, other than
                // this pipe. If a neighbour starts at the shared point it is traced from its end
                // (1); otherwise it is traced from its start (-1). Either way the trace moves away
                // from this pipe.
                if (!bValveFound)
                {
                    MapPoint pFromPt = pPoints[0];
                    var pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, UDF_ZERO_VELOCITY);
                    // This pipe is excluded by ID in the where clause, so it never finds itself as
                    // a neighbour.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'");
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < UDF_ZERO_VELOCITY)
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pFlushPipeIDList, pClosedPipeList, 1, rValveLatDistance, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pFlushPipeIDList, pClosedPipeList, -1, rValveLatDistance, sValveWhereClause);
                            }
                        }
                    }
                }
            }

            // trace downstream if no valve found
            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                // Tracing from the end point follows the same rules as tracing from the start
                // point.
                if (!bValveFound)
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    var pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, UDF_ZERO_VELOCITY);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeIDField + "<>'" + EscapeSqlValue(sPipeID) + "'");
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if ( GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < UDF_ZERO_VELOCITY)
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pFlushPipeIDList, pClosedPipeList, 1, rValveLatDistance, sValveWhereClause);
                            }
                            else
                            {
                                await IsolateNonFlushingPipeAsync(pPipe, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pFlushPipeIDList, pClosedPipeList, -1, rValveLatDistance, sValveWhereClause);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the model graph along the sequence's flushing pipes, starting at the first
        /// hydrant's pipe and stepping to the one flushing neighbour at each end node. Non-flushing
        /// side pipes are isolated along the way. It returns the IDs of valves, or closable nodes,
        /// to close, or null after a warning when any check fails.
        /// </summary>
        public async static Task<List<String>> IsolateSequence(UDFSequenceInfo pSeqInfo, UDFOptions pUDFOptions,
            UDFAssetModelInfo pUDFModel, WaterModelInfo pWaterModelInfo)
        {
            // Without a primary hydrant there is no starting pipe.
            if (String.IsNullOrEmpty(pSeqInfo.PrimaryHydrant)) return null;

            // find the pipes that associates with the flushing hydrant
            String sHydrantPipe1 = await GetHydrantPipeAsync(pSeqInfo.PrimaryHydrant, pUDFOptions, pUDFModel, pWaterModelInfo);
            if (String.IsNullOrEmpty(sHydrantPipe1))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not locate the pipe connected to the 1st hydrant.", MessageCategory.Warning);
                return null;
            }

            // This stays empty when there is no second hydrant; the walk below skips connections
            // with this name.
            String sHydrantPipe2 = "";

            // find the pipes that associates with the 2nd flushing hydrant
            if (!String.IsNullOrEmpty(pSeqInfo.SecondaryHydrant))
            {
                sHydrantPipe2 = await GetHydrantPipeAsync(pSeqInfo.SecondaryHydrant, pUDFOptions, pUDFModel, pWaterModelInfo);
                if (String.IsNullOrEmpty(sHydrantPipe2))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate the pipe connected to the 2nd hydrant.", MessageCategory.Warning);
                    return null;
                }
            }

            // find node/links that associate with the hydrants
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return null;
            String sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (String.IsNullOrEmpty(sPipeObjectIDField)) return null;
            String sPipeIDField = pRegInfo.GetPipeAssetIDField();

            // Only one of the valve layer and the closable node set is populated, depending on the
            // valve data source, and IsolateNonFlushingPipeAsync picks its mode from that.
            FeatureLayer pValveLayer = null;
            int nValveIDFld = -1;
            HashSet<String> pClosableNodeSet = null;
            // In layer mode the layer and its ID field are both required before the walk starts.
            if (pUDFOptions.ValveDatasource == UDFValveDatasource.LayerAttibute)
            {
                if (String.IsNullOrEmpty(pUDFOptions.ValveLayer)) {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Warning); 
                    return null;
                }
                if (String.IsNullOrEmpty(pUDFOptions.ValveIDFld)) {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Warning);
                    return null;
                }
                pValveLayer = LayerWrapper.GetFeatureLayer(pUDFOptions.ValveLayer);
                if (pValveLayer == null) {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate the valve layer.", MessageCategory.Warning); 
                    return null; 
                }
                nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, pUDFOptions.ValveIDFld);
                if(nValveIDFld < 0) {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not find valve ID field.", MessageCategory.Warning);
                    return null;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(pUDFOptions.ValveSelection))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve saved selection ID is empty.", MessageCategory.Warning);
                    return null;
                }
                if (!String.IsNullOrEmpty(pUDFOptions.ValveSelection))
                {
                    var pSelInfo = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(pUDFOptions.ValveSelection);
                    if (pSelInfo != null)
                    {
                        pClosableNodeSet = pSelInfo.GetAssetIDs((int)WaterAssetType.JUNCTION);
                        // An empty node set is turned into null, so the one null check below
                        // reports both cases.
                        if (pClosableNodeSet != null && pClosableNodeSet.Count < 1) pClosableNodeSet = null;
                    }
                }
                if (pClosableNodeSet == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve saved selection is empty.", MessageCategory.Warning);
                    return null;
                }
            }

            // build graph structure for the model
            var pGraphMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pWaterModelInfo, null, null, false, false);
            // The graph supplies each node's connected edges, whose names are pipe IDs.
            if (pGraphMap == null) return null;
            var pNodeDict = pGraphMap.GetNodeDictionary();

            // The pipe dictionary comes from the shared model, so it holds the original, unsplit
            // pipe IDs.
            var pPipeDict = pWaterModelInfo.GetPipeDictionary(false);

            // Traversal through model map
            // get current flushing pipe(s) => 
            // get connected nodes from pipe info => 
            // check if all pipes connect to the node are flushing or not
            // if there is a non-flushing pipe =>
            // search valve feature at the node =>
            // add valve to the closed valve list =>
            // trace valve to end until no more valves
            HashSet<String> pPipeSet = pSeqInfo.GetPipeSet();
            HashSet<String> pVisitedPipes = new HashSet<String>();
            // The walk begins at the first hydrant's pipe, whether or not that pipe is in the
            // sequence's pipe set.
            String sNextPipeID = sHydrantPipe1;
            List<String> pClosedValveList = new List<String>();
            HashSet<String> pClosedPipeList = new HashSet<String>();

            // Feature selection and spatial searches inside the walk need the main CIM thread, so
            // the whole walk runs there.
            Boolean bResult = await QueuedTask.Run(async () =>
            {

                // Each pass handles one pipe and picks the next one; the walk ends when no
                // unvisited flushing neighbour remains.
                while (!String.IsNullOrEmpty(sNextPipeID))
                {
                    if (!pPipeDict.ContainsKey(sNextPipeID))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find pipe " + sNextPipeID + ".", MessageCategory.Warning);
                        return false;
                    }
                    Pipe pPipe = pPipeDict[sNextPipeID];
                    if (String.IsNullOrEmpty(pPipe.FromNodeId))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Pipe " + sNextPipeID + "'s upstream ID is empty.", MessageCategory.Warning);
                        return false;
                    }
                    if (!pNodeDict.ContainsKey(pPipe.FromNodeId))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Node " + pPipe.FromNodeId + " could not be found.", MessageCategory.Warning);
                        return false;
                    }
                    String sNextFromPipeID = "";
                    // The from node's connections are checked first, then the to node's, using the
                    // same rules.
                    CyneTra.Core.GraphTree.Node pFromNode = pNodeDict[pPipe.FromNodeId];
                    if (pFromNode.Connections != null)
                    {
                        foreach (var edge in pFromNode.Connections)
                        {
                            if (edge.Name == sNextPipeID) continue;
                            if (pVisitedPipes.Contains(edge.Name)) continue;

                            // The second hydrant's pipe is neither followed nor isolated.
                            if (edge.Name == sHydrantPipe2) continue;
                            // At most one flushing pipe may continue the chain at each node; a
                            // second one means the run branches, and the walk stops with a
                            // warning.
                            if (pPipeSet.Contains(edge.Name))
                            {
                                if (String.IsNullOrEmpty(sNextFromPipeID))
                                {
                                    sNextFromPipeID = edge.Name;
                                }
                                else 
                                {
                                    CyneTra.Application.ServiceModule.ShowMsg("Pipe " + edge.Name + " connected to more than 1 flushing pipe.", MessageCategory.Warning);
                                    return false;
                                }
                            }
                            else
                            {
                                // search valve with method 1 only!!!
                                if (IsSourcePipe(pVisitedPipes, pPipeSet)) continue;

                                // The non-flushing neighbour's pipe feature is fetched, because
                                // isolation needs its geometry and attributes.
                                Feature pPipeFeature = await AssetModule.SelectAssetByID(5, edge.Name, false, false);
                                if (pPipeFeature == null)
                                {
                                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate pipe '" + edge.Name + "'.", MessageCategory.Warning);
                                    return false;
                                }

                                if (!await IsolateNonFlushingPipeAsync(pPipeFeature, pAssetLayer,
                                    sPipeIDField,
                                    pValveLayer,
                                    nValveIDFld,
                                    pPipeDict,
                                    pClosableNodeSet,
                                    pClosedValveList,
                                    pPipeSet,
                                    pClosedPipeList, 0, pUDFOptions.ValveDistance, pUDFOptions.ValveWhereClause))
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    // The to node is required, just as the from node is.
                    if (String.IsNullOrEmpty(pPipe.ToNodeId))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Pipe " + sNextPipeID + "'s downstream ID is empty.", MessageCategory.Warning);
                        return false;
                    }
                    if (!pNodeDict.ContainsKey(pPipe.ToNodeId))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Node " + pPipe.ToNodeId + " could not be found.", MessageCategory.Warning); 
                        return false;
                    }
                    CyneTra.Core.GraphTree.Node pToNode = pNodeDict[pPipe.ToNodeId];
                    String sNextToPipeID = "";
                    if (pToNode.Connections != null)
                    {
                        foreach (var edge in pToNode.Connections)
                        {
                            if (edge.Name == sNextPipeID) continue;
                            if (pVisitedPipes.Contains(edge.Name)) continue;
                            if (edge.Name == sHydrantPipe2) continue;

                            if (pPipeSet.Contains(edge.Name)) {
                                if (String.IsNullOrEmpty(sNextToPipeID))
                                {
                                    sNextToPipeID = edge.Name;
                                }
                                else 
                                {
                                    CyneTra.Application.ServiceModule.ShowMsg("Pipe " + edge.Name + " connected to more than 1 flushing pipe.", MessageCategory.Warning);
                                    return false;
                                }
                            }
                            else
                            {
                                // At the last unvisited flushing pipe, side pipes at this node are
                                // left alone.
                                if (IsSourcePipe(pVisitedPipes, pPipeSet)) continue;
                                Feature pPipeFeature = await AssetModule.SelectAssetByID(5, edge.Name, false, false);
                                if (pPipeFeature == null)
                                {
                                    CyneTra.Application.ServiceModule.ShowMsg("Could not locate pipe '" + edge.Name + "'.", MessageCategory.Warning);
                                    return false;
                                }

                                if (!await IsolateNonFlushingPipeAsync(pPipeFeature, pAssetLayer, sPipeIDField, pValveLayer, nValveIDFld, pPipeDict, pClosableNodeSet, pClosedValveList, pPipeSet, pClosedPipeList,0, pUDFOptions.ValveDistance, pUDFOptions.ValveWhereClause))
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    // The current pipe is marked visited before the next one is chosen, so the
                    // next pass does not step back onto it.
                    pVisitedPipes.Add(sNextPipeID);
                    // only one of the connections could be valid flushing pipe, otherwise errors/model mistakes fould
                    if (!String.IsNullOrEmpty(sNextFromPipeID) 
                        && !String.IsNullOrEmpty(sNextToPipeID) 
                        && sNextFromPipeID != sNextToPipeID)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Pipe " + sNextFromPipeID + " is not properly connected to other flushing pipes.", MessageCategory.Warning);
                        return false;
                    }

                    sNextPipeID = "";
                    // If both ends offer a different flushing pipe the walk has already failed
                    // above, so at most one distinct candidate reaches here.
                    if (!String.IsNullOrEmpty(sNextFromPipeID)) sNextPipeID = sNextFromPipeID;
                    if (!String.IsNullOrEmpty(sNextToPipeID)) sNextPipeID = sNextToPipeID;

                }
                return true;
            });
            
            // Any failure inside the walk discards the partial valve list.
            if (!bResult) return null;
            return pClosedValveList;
        }

        /// <summary>
        /// Runs IsolateSequence and turns its valve list into the changes this sequence needs,
        /// compared with the valves earlier sequences left closed. For example, if V1 and V2 were
        /// closed earlier and isolation needs V2 and V3, the result is V1 Opened and V3 Closed,
        /// while V2 needs no change.
        /// </summary>
        public async static Task<Dictionary<String, SEQVavleStatus>> AutoIsolateAsync(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, UDFAssetModelInfo pUDFModel)
        {
            if (pSeqInfo == null || pZoneInfo == null || pZoneInfo.Sequences == null || pZoneInfo.Sequences.Count < 1) return null;

            UDFOptions pUDFOptions = CyneTra.Application.AssetService.GetInstance().GetUDFOptions();
            if (pUDFOptions == null) return null;

            if(String.IsNullOrEmpty(pSeqInfo.PrimaryHydrant))
            {
                CyneTra.Application.ServiceModule.ShowMsg("The flushing hydrant is empty.", MessageCategory.Warning);
                return null;
            }

            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return null;
            }

            // A null result means isolation failed, and its warning has already been shown.
            List<string> pClosedValves = await IsolateSequence(pSeqInfo, pUDFOptions, pUDFModel, pModelInfo);
            if (pClosedValves == null) return null;
            HashSet<string> pClosedSet = new HashSet<string>(pClosedValves);

            // Despite its name, pOpenValves holds the valves left closed by earlier sequences.
            HashSet<string> pOpenValves = GetClosedValves(pZoneInfo, pSeqInfo.Name, true);
            Dictionary<String, SEQVavleStatus> pValves = new Dictionary<String, SEQVavleStatus>();
            // Valves closed earlier but no longer needed are reopened.
            if(pOpenValves != null)
            {
                foreach (var item in pOpenValves)
                {
                    if (String.IsNullOrEmpty(item)) continue;
                    if (pClosedSet.Contains(item)) continue;
                    pValves[item] = SEQVavleStatus.Opened;
                }
            }

            // Only valves not already closed are added as new closures.
            foreach (var item in pClosedSet)
            {
                if (String.IsNullOrEmpty(item)) continue;
                if (pOpenValves.Contains(item)) continue;
                pValves[item] = SEQVavleStatus.Closed;
            }
            return pValves;
        }

        /// <summary>
        /// Opens the DBF zone import dialog when its init succeeds.
        /// </summary>
        public static void ImportDBFZones()
        {
            frmUDFImportDBF frm = new frmUDFImportDBF();
            if (!frm.Init()) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Selects the hydrants of every sequence in every zone, whatever its catch-basin status.
        /// </summary>
        public async static void SelectFlushingHydrants()
        {
            await SelectFlushingHydrantsAsync(null);
        }

        public async static void SelectFlushingHydrantsWithCatchBasin()
        {
            await SelectFlushingHydrantsAsync(CatchbasinAvailability.Available);
        }

        public async static void SelectFlushingHydrantsWithoutCatchBasin()
        {
            await SelectFlushingHydrantsAsync(CatchbasinAvailability.Unavailable);
        }

        /// <summary>
        /// Collects the primary and secondary hydrant IDs of the sequences in all zone folders,
        /// optionally keeping only sequences with the given catch-basin status. It then replaces
        /// the selection on the flushing hydrant layer with the matching features. All problems are
        /// shown as warnings.
        /// </summary>
        private static async Task SelectFlushingHydrantsAsync(CatchbasinAvailability? pCatchBasinAvailability)
        {
            try 
            {
                FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
                if (pHydrantLayer == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The flushing hydrant layer is empty.", MessageCategory.Warning);
                    return;
                }

                CyneTra.Application.AssetService pAssetService = CyneTra.Application.AssetService.GetInstance();
                AssetRegInfo pRegInfo = pAssetService.AssetRegInfo;
                if (pRegInfo == null) return;

                String sHydrantIDFld = pRegInfo.GetUDFHydrantIDField();
                if (String.IsNullOrWhiteSpace(sHydrantIDFld))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Warning);
                    return;
                }

                // IDs are trimmed and compared without regard to case, so the same hydrant used by
                // several sequences is selected once.
                HashSet<String> pHydrantIDs = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                List<String> pFolders = pAssetService.GetUDFFolders() ?? new List<String>();
                foreach (String sZone in pFolders)
                {
                    UDFZoneInfo pZoneInfo = pAssetService.GetUDFZoneInfo(sZone);
                    // A zone that fails to load contributes no sequences rather than causing an
                    // error.
                    foreach (UDFSequenceInfo pSequenceInfo in pZoneInfo?.Sequences ?? new List<UDFSequenceInfo>())
                    {
                        // Sequences whose catch-basin check was never run, and so still hold
                        // NotChecked, are left out when a filter is given.
                        if (pCatchBasinAvailability.HasValue && pSequenceInfo.CatchBasin != pCatchBasinAvailability.Value)
                        {
                            continue;
                        }
                        if (!String.IsNullOrWhiteSpace(pSequenceInfo.PrimaryHydrant)) pHydrantIDs.Add(pSequenceInfo.PrimaryHydrant.Trim());
                        if (!String.IsNullOrWhiteSpace(pSequenceInfo.SecondaryHydrant)) pHydrantIDs.Add(pSequenceInfo.SecondaryHydrant.Trim());
                    }
                }
                if (pHydrantIDs.Count < 1)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("No flushing hydrants selected.", MessageCategory.Warning);
                    return;
                }

                // All object ID and asset ID pairs are read from the layer, and the wanted
                // hydrants are matched in memory.
                List<(long ObjectId, string AssetId)> pHydrantFeatures = await LayerWrapper.GetAssetSelectionList(pHydrantLayer, sHydrantIDFld, true);
                // Distinct removes repeated object IDs when several features share an asset ID.
                List<long> pObjectIDs = pHydrantFeatures.Where(p => pHydrantIDs.Contains(p.AssetId)).Select(p => p.ObjectId).Distinct().ToList();
                if (pObjectIDs.Count < 1)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("No flushing hydrants selected.", MessageCategory.Warning);
                    return;
                }

                // New replaces the layer's current selection rather than adding to it.
                await LayerWrapper.Select(pHydrantLayer, pObjectIDs, SelectionCombinationMethod.New);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not select flushing hydrants. " + ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Opens the hydrant attribute editor for the cached hydrants, showing flows in the model's
        /// flow unit. It requires a license check to pass.
        /// </summary>
        public async static void UDFHydrantEditor()
        {
            UDFAssetModelInfo pModelInfo = CyneTra.Application.AssetService.GetInstance().GetUDFAssetModelInfo();
            if(pModelInfo == null) return;

            // The editor is refused with a warning when the license check fails.
            if (!AssetModule.IsWaterProLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Water Pro license to luanch UDF Editor.", MessageCategory.Warning);
                return;
            }

            frmHydrantAttributes frm = new frmHydrantAttributes();
            FlowUnit nFlowUnit = CyneTra.Application.ModelService.GetInstance().GetFlowUnit();
            if(await frm.Init(pModelInfo, nFlowUnit))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// The pipe counterpart of UDFHydrantEditor, using the same license check and flow unit.
        /// </summary>
        public async static void UDFPipeEditor()
        {
            UDFAssetModelInfo pModelInfo = CyneTra.Application.AssetService.GetInstance().GetUDFAssetModelInfo();
            if (pModelInfo == null) return;

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Water Pro license to luanch UDF Editor.", MessageCategory.Warning);
                return;
            }

            frmPipeAttributes frm = new frmPipeAttributes();
            FlowUnit nFlowUnit = CyneTra.Application.ModelService.GetInstance().GetFlowUnit();
            if (await frm.Init(pModelInfo, nFlowUnit))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Adds features of the visible flushing hydrant layer to the selection, or removes them,
        /// using the given geometry. A point is widened into a search area first. It returns false
        /// when there is no geometry, no registry, or a missing or hidden layer, and true once the
        /// selection call is made.
        /// </summary>
        public async static Task<bool> AddUDFSelection(ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;

            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            var pSearchGeo = pGeometry;
            ArcGIS.Core.Data.SpatialRelationship nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects;
            // A clicked point is buffered by 3 map units so the hydrant under the cursor can be
            // hit. Points always use Intersects, while other shapes use Contains when the
            // selection environment asks for it.
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.Contains)
            {
                nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Contains;
            }

            FeatureLayer pLayer = UDFMapping.GetUDFHydrantLayer();
            if (pLayer == null) return false;
            // A hidden layer is not selected from.
            if (!pLayer.IsVisible) return false;

            if (bAddAsset)
            {
                // A non-negative nOverwriteCombineMethod is cast to a SelectionCombinationMethod
                // and used instead of the environment's current method.
                if (nOverwriteCombineMethod < 0) await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
                else await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
            }
            else
            {
                // Removing always subtracts, whatever combination method is set.
                await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Subtract, nSpatilRelate);
            }
            return true;
        }

        /// <summary>
        /// Runs the hydrant-to-pipe association in a progress dialog's background worker. The form
        /// is shown without blocking.
        /// </summary>
        public static void AutoAssociateHyrant()
        {
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Associate Hydrants");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The handler is attached before Init, so it is in place before the worker can start.
            frm.BackgroundWorker.DoWork += DoWorkAssociate;
            if (!frm.Init(pStatusInfo, true)) return;
            frm.Show();
        }

        /// <summary>
        /// The background worker handler. It hands the worker and its event args to the shared
        /// status object, so AssociateHydrants can report progress and honour cancellation, and it
        /// returns only when the work has finished.
        /// </summary>
        private static void DoWorkAssociate(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var worker = sender as System.ComponentModel.BackgroundWorker;
            if (worker != null)
            {
                // The status object comes from the progress form's instance, which
                // AutoAssociateHyrant set up.
                var pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pStatusInfo.Worker = worker;
                pStatusInfo.WorkEventArgs = e;
                pStatusInfo.Message = "Associate hydrants ...";
                var t = AssociateHydrants(pStatusInfo);
                // The wait is done in 100 ms slices, with DoEvents pumping messages between them,
                // until the association task completes.
                while (!t.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// For each hydrant feature, taken from the selection if there is one and otherwise from
        /// the whole layer filtered by the where clause, this finds the nearest pipe within
        /// HydrantDistance. When that pipe is a model pipe, it interpolates the hydrant's elevation
        /// from the pipe's end junctions and stores the hydrant. The cache is saved if at least one
        /// hydrant was stored, and a count is shown either way.
        /// </summary>
        private async static Task AssociateHydrants(ProgressStatusInfo pStatusInfo)
        {
            try
            {
                UDFOptions pUDFOptions = CyneTra.Application.AssetService.GetInstance().GetUDFOptions();
                if(pUDFOptions == null) return;
                // Under the model-attribute data source hydrants are already model nodes, so
                // nothing is associated.
                if (pUDFOptions.HydrantDatasource == UDFHydrantDatasource.HydraulicModelAttribute)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Hydrants within a saved selection have been associated to pipes.", MessageCategory.Warning);
                    return;
                }

                FeatureLayer pHydrantLayer = UDFMapping.GetUDFHydrantLayer();
                if (pHydrantLayer == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The hydrant layer is empty.", MessageCategory.Warning);
                    return;
                }
                int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, pUDFOptions.HydrantIDFld);
                if (nHydrantIDField < 0)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not find hydrant ID field.", MessageCategory.Warning);
                    return;
                }

                FeatureLayer pPipeLayer = AssetModule.GetPipeLayer();
                if (pPipeLayer == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The pipe layer is empty.", MessageCategory.Warning);
                    return;
                }
                AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

                int nPipeIDField = await LayerWrapper.FindFieldAsync(pPipeLayer, pAssetReginfo.GetPipeAssetIDField());
                if (nPipeIDField < 0)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not find pipe ID field.", MessageCategory.Warning);
                    return;
                }

                RowCursor pAssetCursor = null;
                int nTotalHydrant = 0;

                // try to use selection first
                Selection pSelection = await LayerWrapper.GetSelection(pHydrantLayer);
                // A selection with at least one feature is used, filtered by the hydrant where
                // clause. Otherwise the whole layer is searched with the same clause.
                if (pSelection != null)
                {
                    long cnt = await LayerWrapper.GetCount(pSelection);
                    nTotalHydrant = (int)cnt;
                    if (nTotalHydrant > 0)
                    {
                        RowCursor pCursor = await LayerWrapper.Search(pSelection, pUDFOptions.HydrantWhereClause);
                        pAssetCursor = pCursor;
                    }
                }

                // if nothing selected or found in selection => use layer
                if (pAssetCursor == null)
                {
                    RowCursor pCursor = await LayerWrapper.Search(pHydrantLayer, pUDFOptions.HydrantWhereClause);
                    pAssetCursor = pCursor;

                    long cnt = await LayerWrapper.GetCount(pHydrantLayer, pUDFOptions.HydrantWhereClause);
                    nTotalHydrant = (int)cnt;
                }
                // Without a cursor or with a count of zero there is nothing to process.
                if (pAssetCursor == null || nTotalHydrant < 1)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The hydrant layer is empty or invalid.", MessageCategory.Warning);
                    return;
                }

                // hydraulic model junctions/pipes
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Pipes == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                    return;
                }
                UDFAssetModelInfo pUDFModel = CyneTra.Application.AssetService.GetInstance().GetUDFAssetModelInfo();
                if (pUDFModel == null) return;
                // The hydrant cache is created if missing, so results can be stored into it.
                if (pUDFModel.Hydrants == null) pUDFModel.Hydrants = new Dictionary<String, UDFHydrant>();

                var pJunctionDict = pModelInfo.GetJunctionDictionary();
                var pPipeDict = pModelInfo.GetPipeDictionary(false);

                int nTotal = 0;
                bool bUSUnit = pModelInfo.IsUSUnit();
                // Reading rows and shapes, and the nearest-pipe search, run on the main CIM
                // thread.
                await QueuedTask.Run(async () =>
                {
                    // process one by one
                    int nCounter = 0;
                    while (pAssetCursor.MoveNext())
                    {
                        if (pStatusInfo != null)
                        {
                            // Cancellation is checked before each hydrant, and the worker's result
                            // is flagged as cancelled before stopping.
                            if (pStatusInfo.Worker.CancellationPending)
                            {
                                pStatusInfo.WorkEventArgs.Cancel = true;
                                return;
                            }
                            // Progress is reported only when the integer percentage rises. For
                            // example, with 250 hydrants the 5th gives 2%, and the 6th also gives
                            // 2%, which is not reported again.
                            int percentComplete = (100 * nCounter) / nTotalHydrant;
                            if (percentComplete > pStatusInfo.HighestPercentageReached)
                            {
                                pStatusInfo.HighestPercentageReached = percentComplete;
                                pStatusInfo.Worker.ReportProgress(percentComplete);
                            }
                            nCounter++;
                        }

                        Feature pAssetRow = (Feature)pAssetCursor.Current;
                        String sAssetID = StringHandling.DBObj2Str(pAssetRow[nHydrantIDField]);
                        if (String.IsNullOrEmpty(sAssetID)) continue;
                        UDFHydrant pUDFHydrant;
                        // New hydrants get default attributes. Existing ones that already have a
                        // pipe are skipped unless OverwritePipeID is set.
                        if (!pUDFModel.Hydrants.ContainsKey(sAssetID))
                        {
                            pUDFHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, bUSUnit);
                            pUDFHydrant.AssetId = sAssetID;
                        }
                        else
                        {
                            pUDFHydrant = pUDFModel.Hydrants[sAssetID];
                            if (!pUDFOptions.OverwritePipeID && !String.IsNullOrWhiteSpace(pUDFHydrant.PipeID))
                            {
                                continue;
                            }
                        }

                        MapPoint pHydrantPt = (MapPoint)pAssetRow.GetShape();
                        // The pipe ID and distance are written onto the hydrant record itself.
                        if (!await GetClosestHydrantPipeAsync(pHydrantPt, pPipeLayer, nPipeIDField, pUDFOptions.HydrantDistance, pUDFHydrant))
                        {
                            continue;
                        }
                        String sPipeID = pUDFHydrant.PipeID;

                        // Hydrants whose found pipe is not a model pipe are neither stored nor
                        // counted.
                        if (pPipeDict.ContainsKey(sPipeID))
                        {
                            double rFromDist = 999999;
                            double rToDist = 999999;
                            float rFromElv = 0;
                            float rToElv = 0;

                            Pipe pPipe = pPipeDict[sPipeID];
                            // A missing end junction keeps the 999999 distance and an elevation of
                            // 0. It then carries almost no weight, so the result is close to the
                            // other end's elevation.
                            if (!String.IsNullOrEmpty(pPipe.FromNodeId) && pJunctionDict.ContainsKey(pPipe.FromNodeId))
                            {
                                Junction pJnt = pJunctionDict[pPipe.FromNodeId];
                                rFromElv = pJnt.Elevation;
                                rFromDist = Math.Sqrt((pHydrantPt.X - pJnt.X) * (pHydrantPt.X - pJnt.X) + (pHydrantPt.Y - pJnt.Y) * (pHydrantPt.Y - pJnt.Y));
                            }
                            if (!String.IsNullOrEmpty(pPipe.ToNodeId) && pJunctionDict.ContainsKey(pPipe.ToNodeId))
                            {
                                Junction pJnt = pJunctionDict[pPipe.ToNodeId];
                                rToElv = pJnt.Elevation;
                                rToDist = Math.Sqrt((pHydrantPt.X - pJnt.X) * (pHydrantPt.X - pJnt.X) + (pHydrantPt.Y - pJnt.Y) * (pHydrantPt.Y - pJnt.Y));
                            }
                            if (rFromDist + rToDist > 0)
                            {
                                // This is inverse-distance weighting: each end's elevation is
                                // weighted by the distance to the other end. For example, a from
                                // elevation of 100 at distance 30 and a to elevation of 110 at
                                // distance 70 give (100×70 + 110×30)/100 = 103.
                                double rElv = (rFromElv * rToDist + rToElv * rFromDist) / (rFromDist + rToDist);
                                pUDFHydrant.Elevation = (float)Math.Round(rElv, 2);
                            }

                            // New hydrants are added here, and existing records are written back
                            // under the same key.
                            pUDFModel.Hydrants[sAssetID] = pUDFHydrant;
                            nTotal++;
                        }
                    }
                });
                // The cache is saved only when something changed, but the count message is shown
                // even when it is 0.
                if(nTotal > 0) {
                    CyneTra.Application.AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
                }

                CyneTra.Application.ServiceModule.ShowMsg(nTotal.ToString() + " hydrant(s) associated to the pipes.", MessageCategory.Warning);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }
    }
}
