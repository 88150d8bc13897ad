/*
 * Turns pipe inspection data into map features for this inspection form in ArcGIS Pro.
 * CreateDraftRehabsAsync reads pipes from the configured pipe layer (the selection if there is
 * one, otherwise every feature) and matches each pipe to its active inspections by asset ID. It
 * asks BuildDraftRehabResults for draft rehab segments, clamps each distance range to the pipe
 * length, and writes the segments as polylines into a "PipeDraftRehab" layer in the project's file
 * geodatabase, replacing earlier rows. mnuDrawRehab_Click runs DoWorkDrawRehab on a progress
 * form's background worker. btnHeatMap_Click places each inspection condition as a point along its
 * pipe in a "Defects" layer and renders the layer as a heat map weighted by Score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        /// <summary>
        /// Draws draft rehab segments for the pipes that have inspections in pInspections, under
        /// the inspection named sInspName. When pStatusInfo is given, it reports progress and
        /// cancellation through pStatusInfo's worker. Most configuration problems end the method
        /// early, some with a message and some silently. An unresolved inspection throws.
        /// </summary>
        public async Task CreateDraftRehabsAsync(string sInspName, List<Inspection> pInspections, ProgressStatusInfo pStatusInfo = null)
        {
            // With no inspections there is nothing to match, so the map and the draft rehab layer
            // are left untouched.
            if (pInspections == null || pInspections.Count < 1) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sMessageTitle = "Inspection";
            string sAssetLayer = "";
            string sField = "";
            sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
            sField = pRegInfo.GetPipeLayerMappingInfo().IDField;

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                MessageBox.Show("Pipe layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Pipe ID field is empty.", sMessageTitle);
                return;
            }

            if (MapView.Active == null) return;
            // The recursive search also looks inside group layers. The first feature layer with
            // the mapped name is taken.
            var pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }

            // A negative index means the field is missing. The index is later used to read each
            // pipe's ID straight from the feature.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            // The cost table depends on the active asset type and is handed to
            // BuildDraftRehabResults for every pipe.
            var pRehabCosts = AssetService.GetInstance().GetRehabCosts(pRegInfo.GetActiveAssetType());
            if (pRehabCosts == null || pRehabCosts.Count < 1)
            {
                ServiceModule.ShowMsg("Rehab cost table is empty.", MessageCategory.Error);
                return;
            }

            // The cached m_pInspectionInfo is reused only when its name equals sInspName, ignoring
            // case. Otherwise the info is loaded by name. This check sits outside the try below,
            // so the exception reaches the caller rather than a message box.
            var inspectionInfo =
                m_pInspectionInfo == null ||
                !string.Equals(m_pInspectionInfo.Name, sInspName, StringComparison.OrdinalIgnoreCase)
                    ? AssetService.GetInstance().GetPipeInspectionInfo(sInspName)
                    : m_pInspectionInfo;
            if (inspectionInfo == null)
            {
                throw new InvalidOperationException("Could not resolve the inspection's defect code standard.");
            }

            // Defect codes are taken for the conduit asset type under the inspection's own defect
            // code standard.
            var pCodes = AssetService.GetInstance().GetDefectCodes((int)SewerAssetType.Conduit, inspectionInfo.DefectCodeStandardId);
            if (pCodes == null || pCodes.Count < 1)
            {
                ServiceModule.ShowMsg("Defect table is empty.", MessageCategory.Error);
                return;
            }

            var rehabCostOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;

            var mapView = MapView.Active;
            if (mapView == null) return;

            // Prepare pipe selection/cursor on QG (open cursor only, no long work inside)
            int nTotal = 0;
            // The cursor is opened before the write step, and nTotal is kept as the denominator
            // for progress percentages.
            RowCursor pAssetCursor = null;

            // If the pipe layer has a non-empty selection, only the selected pipes are processed.
            await QueuedTask.Run(async () =>
            {
                var pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });

            // With no selection, the method falls back to every feature in the layer and counts
            // them for progress.
            if (pAssetCursor == null)
            {
                nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (nTotal < 1 || pAssetCursor == null) return;

            // Groups the inspections by pipe ID. Keys are compared to the string read from each
            // pipe's ID field.
            var pInspDict = InspectionUtl.GetInspectionDictionary(pInspections);
            // The same name is used both to look up an existing layer and to create a new one, so
            // repeated runs reuse one layer.
            string sLayer = "PipeDraftRehab";

            try
            {
                bool bResetRender = false;
                int nCounter = 0;

                // All geodatabase creation, schema changes and inserts run on the ArcGIS worker
                // thread that QueuedTask provides.
                await QueuedTask.Run(async () =>
                {
                    // The file geodatabase path is the project key plus ".gdb". An empty key stops
                    // the run without a message.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;
                    sPath += ".gdb";

                    var pipeSpatialReference = pAssetLayer.GetSpatialReference();
                    if (pipeSpatialReference == null)
                    {
                        ServiceModule.ShowMsg("The pipe layer does not have a valid spatial reference.", MessageCategory.Error);
                        return;
                    }

                    // The "LineRehab" feature class uses the pipe layer's spatial reference, so
                    // that distances measured along pipes produce segments lying on the pipes.
                    if (!await InspectionUtl.CreateDraftRehabGeodatabase(sPath, pipeSpatialReference, "LineRehab", mapView.Map)) return;

                    var pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    // bResetRender is set only when the layer is newly created. The default
                    // renderer is therefore applied once, and symbology on an existing layer is
                    // kept.
                    if (pLayer == null)
                    {
                        bResetRender = true;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\" + "LineRehab", sLayer);
                    }
                    if (pLayer == null) return;

                    // Any failed schema change stops the run before existing rows are deleted.
                    if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "InspectionIDs", 255)) return;
                    if (!InspectionUtl.AddStringFieldIfMissing(pLayer, "ConditionIDs", 255)) return;
                    if (!InspectionUtl.AddFieldIfMissing(pLayer, DataField.Length, FieldType.Double)) return;
                    if (!InspectionUtl.AddFieldIfMissing(pLayer, DataField.isConnection, FieldType.Integer)) return;

                    var pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    // An empty filter deletes every row, so each run replaces the previous drafts
                    // instead of adding to them.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            // Progress counts every cursor row, including rows skipped below.
                            // Cancelling breaks the loop, but the rows already inserted are still
                            // flushed and the map is redrawn.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }

                                // Computed before the counter is incremented. With nTotal 200, the
                                // first row gives 0 and the 101st gives 50. Only increases are
                                // reported.
                                int percentComplete = (100 * nCounter) / nTotal;
                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                }
                                nCounter++;
                            }

                            Feature pFeature = (Feature)pAssetCursor.Current;
                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                            if (string.IsNullOrEmpty(sAssetId)) continue;

                            // Pipes with no inspection in the dictionary produce no segments.
                            if (!pInspDict.ContainsKey(sAssetId)) continue;

                            Polyline pPipePolyline = (Polyline)pFeature.GetShape();
                            if (pPipePolyline == null || pPipePolyline.IsEmpty) continue;

                            // LineLengthReference is used to cut sub-polylines from the pipe by
                            // distance along it.
                            LineLengthReference pPipeRef = new LineLengthReference(pPipePolyline);
                            double rPipeLength = pPipePolyline.Length;

                            string sVideoPath = "";
                            // The video folder is prefixed only when FullMediaPath is set.
                            if (pRegInfo.FullMediaPath)
                            {
                                sVideoPath = pRegInfo.VideoLocation;
                            }

                            // Inactive inspections are dropped. A pipe whose inspections are all
                            // inactive is skipped.
                            var pPipeInspections = pInspDict[sAssetId].Where(p => p != null && p.Active).ToList();
                            if (pPipeInspections.Count < 1) continue;

                            // A one-entry dictionary passes this pipe's geometric length, keyed by
                            // its ID, to BuildDraftRehabResults.
                            var pPipeLengthDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                            pPipeLengthDict[sAssetId] = rPipeLength;

                            var pDraftRehabs = BuildDraftRehabResults(
                                sInspName,
                                pPipeInspections,
                                pCodes,
                                pRehabCosts,
                                rehabCostOption,
                                pPipeLengthDict);

                            foreach (var pDraftRehab in pDraftRehabs)
                            {
                                // Results without a rehab method are not drawn.
                                if (pDraftRehab == null || string.IsNullOrWhiteSpace(pDraftRehab.DraftRehabMethod)) continue;

                                // The segment runs from Distance to Distance plus Length, with a
                                // negative Length treated as zero. Both ends are clamped to 0
                                // through the pipe length. On a 50-unit pipe, Distance 45 with
                                // Length 10 gives 45–50, and Distance −3 with Length 5 gives 0–2.
                                double rDistance1 = pDraftRehab.Distance;
                                double rDistance2 = pDraftRehab.Distance + Math.Max(0d, pDraftRehab.Length);

                                if (rDistance1 < 0) rDistance1 = 0;
                                if (rDistance2 < 0) rDistance2 = 0;
                                if (rDistance1 > rPipeLength) rDistance1 = rPipeLength;
                                if (rDistance2 > rPipeLength) rDistance2 = rPipeLength;

                                var pPolyline = pPipeRef.GetContinousDefect(rDistance1, rDistance2);
                                if (pPolyline == null) continue;

                                using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                                {
                                    try
                                    {
                                        // Z is turned off before the shape is stored. If assigning
                                        // the shape throws, this result is skipped; leaving the
                                        // using block still disposes the buffer.
                                        rowBuffer["Shape"] = GISTools.DisableZAware(pPolyline);
                                    }
                                    catch
                                    {
                                        continue;
                                    }

                                    // Uses the single InspectionID when it is positive. Otherwise
                                    // GetFirstCsvNumber is applied to the InspectionIDs list.
                                    long nInspectionID = pDraftRehab.InspectionID > 0
                                        ? pDraftRehab.InspectionID
                                        : GetFirstCsvNumber(pDraftRehab.InspectionIDs);

                                    long nConditionID = GetFirstCsvNumber(pDraftRehab.ConditionIDs);

                                    // The video is taken from the inspection whose ID matches, or
                                    // from the pipe's first active inspection when none matches.
                                    var pInspection = pPipeInspections.FirstOrDefault(p => p != null && p.InspectionID == nInspectionID)
                                                      ?? pPipeInspections.FirstOrDefault();

                                    string sVideo = pInspection?.VideoName;
                                    // A full path is built only when both a video name and a
                                    // folder exist.
                                    if (!string.IsNullOrEmpty(sVideo) && !string.IsNullOrEmpty(sVideoPath))
                                    {
                                        sVideo = StringHandling.GetMediaFullPath(sVideoPath, sVideo);
                                    }

                                    // AssetID is always written. Every other field is written only
                                    // if the layer has it, so a layer without those columns still
                                    // receives rows.
                                    rowBuffer[inspectPropertyName.AssetID] = sAssetId;
                                    if (rowBuffer.FindField(DataField.InspectionName) >= 0)
                                        rowBuffer[DataField.InspectionName] = sInspName;
                                    if (rowBuffer.FindField(DataField.InspectionID) >= 0)
                                        rowBuffer[DataField.InspectionID] = nInspectionID;
                                    if (rowBuffer.FindField(DataField.InspectionIDs) >= 0)
                                        rowBuffer[DataField.InspectionIDs] = pDraftRehab.InspectionIDs;
                                    if (rowBuffer.FindField(DataField.ConditionID) >= 0)
                                        rowBuffer[DataField.ConditionID] = nConditionID;
                                    if (rowBuffer.FindField(DataField.ConditionIDs) >= 0)
                                        rowBuffer[DataField.ConditionIDs] = pDraftRehab.ConditionIDs;
                                    if (rowBuffer.FindField(DataField.Distance) >= 0)
                                        rowBuffer[DataField.Distance] = pDraftRehab.Distance;
                                    if (rowBuffer.FindField(DataField.Code) >= 0)
                                        rowBuffer[DataField.Code] = pDraftRehab.Code;
                                    if (rowBuffer.FindField(DataField.Length) >= 0)
                                        rowBuffer[DataField.Length] = pDraftRehab.Length;
                                    if (rowBuffer.FindField(DataField.isConnection) >= 0)
                                        rowBuffer[DataField.isConnection] = pDraftRehab.isConnection;
                                    if (rowBuffer.FindField(DataField.DraftRehabMethod) >= 0)
                                        rowBuffer[DataField.DraftRehabMethod] = pDraftRehab.DraftRehabMethod;
                                    if (rowBuffer.FindField(DataField.Cost) >= 0)
                                        rowBuffer[DataField.Cost] = pDraftRehab.Cost;
                                    if (rowBuffer.FindField(DataField.Video) >= 0)
                                        rowBuffer[DataField.Video] = sVideo;

                                    // A fresh buffer is created for each result, so no values
                                    // carry over between rows.
                                    insertCursor.Insert(rowBuffer);
                                }
                            }
                        }

                        // Flush commits the buffered inserts before the renderer is set and the
                        // map is redrawn.
                        insertCursor.Flush();
                    }

                    if (bResetRender)
                    {
                        var pSymRef = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.BlueRGB, 3);
                        MappingTool.UniqueValueRendererAsync(pLayer, DataField.DraftRehabMethod, pSymRef, false);
                    }

                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                // Errors raised during the geodatabase work are shown to the user instead of
                // reaching the caller.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Starts the draw-rehab work on the progress form's BackgroundWorker, through
        /// DoWorkDrawRehab. It does nothing when the current inspection has no inspections.
        /// </summary>
        async private void mnuDrawRehab_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;

            var pProgressInfo = new ProgressStatusInfo("Draw Rehab Status");
            pProgressInfo.Message = "Populating rehab on the map ...";
            var frm = new frmCreateProgressStatus();
            // The form closes by itself when the work does not succeed.
            frm.CloseOnNonSuccess = true;
            frm.BackgroundWorker.DoWork += DoWorkDrawRehab;
            // If the form cannot initialise, it is disposed and no work starts.
            if (!frm.Init(pProgressInfo, false)) { frm.Dispose(); return; }

            try
            {
                frm.Show();
                frm.StartWork(pProgressInfo);

                // Awaits the form's completion. Any outcome other than Completed shows the
                // returned message as an error.
                var completion = await frm.Completion;
                if (completion.Outcome != ProgressOperationOutcome.Completed)
                    ServiceModule.ShowMsg(completion.Message, MessageCategory.Error);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Drawing draft rehabilitation failed. " + ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Rebuilds the "Defects" point layer from the current inspection's conditions and renders
        /// it as a heat map. It returns silently when inspections, registration info, the pipe ID
        /// field or the pipe layer are missing.
        /// </summary>
        async private void btnHeatMap_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            // This field name builds the per-inspection where clause below.
            string sPipeIDField = pAssetReginfo.GetPipeAssetIDField();

            if (string.IsNullOrEmpty(sPipeIDField)) return;

            var pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return;

            try
            {
                // This is the same ".gdb" path, built from the project key, that the draft rehab
                // layer uses.
                string sPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sPath)) return;

                sPath += ".gdb";

                var pipeSpatialReference = await LayerWrapper.GetSpatialReference(pAssetLayer);
                if (pipeSpatialReference == null) return;

                // The "PointDefect" class gets the pipe layer's spatial reference, so points
                // computed along pipe lines stay in place.
                if (!await GISTools.CreateDefectGeodatabase(sPath, pipeSpatialReference, MapView.Active.Map)) return;

                var pLayer = LayerWrapper.GetFeatureLayer("Defects");

                // An existing "Defects" layer is reused; otherwise one is created over
                // "PointDefect".
                if (pLayer == null)
                {
                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\" + "PointDefect", "Defects");
                }

                if (pLayer == null) return;

                string colorBrewerSchemesName = "ArcGIS Colors";

                StyleProjectItem style;

                // First throws when no style has this name, and indexing the ramp list throws when
                // no ramp matches. Both are caught below and shown as a message.
                style = Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);

                string colorRampName = "Heat Map 4 - Semitransparent";

                //Retrieve the list of color ramps
                IList<ColorRampStyleItem> colorRampList = await QueuedTask.Run(() => StyleHelper.SearchColorRamps(style, colorRampName));

                //returned list has an item in it, get the color ramp out of it
                ColorRampStyleItem colorRamp = colorRampList[0];

                await QueuedTask.Run(async () =>
                {

                    var pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    // Every existing point is deleted, so the layer shows only the current
                    // inspection's conditions.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {

                        // A single row buffer is reused for every point. Each insert takes the
                        // values the buffer holds at that moment.
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {

                            // Iterates the form's cached m_pInspectionInfo inspections.
                            foreach (var pInsp in m_pInspectionInfo.Inspections)
                            {
                                string sAssetId = pInsp.PipeID;

                                double rSurveyLength = pInsp.Length_Surveyed;

                                // An inspection without a pipe ID shows one error message and is
                                // skipped. The other inspections continue.
                                if (string.IsNullOrEmpty(sAssetId))
                                {
                                    ServiceModule.ShowMsg("Pipe ID of Inspection " + pInsp.InspectionID.ToString() + " is empty.", MessageCategory.Error);
                                    continue;

                                }

                                var pConditions = pInsp.Conditions;
                                if (pConditions == null || pConditions.Count == 0) { continue; };


                                // Single quotes in the ID are doubled so that the value stays
                                // inside the SQL string literal. Only the first matching pipe is
                                // used, and its cursor is disposed right after reading it.
                                RowCursor pRowCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField + "='" + sAssetId.Replace("'", "''") + "'", "");

                                if (pRowCursor == null)
                                {
                                    continue;
                                }
                                if (!pRowCursor.MoveNext())
                                {
                                    pRowCursor.Dispose();
                                    continue;
                                }

                                Feature pFeature = (Feature)pRowCursor.Current;
                                Polyline pLine = (Polyline)pFeature.GetShape();
                                pRowCursor.Dispose();
                                double rPipeLength = pLine.Length;


                                foreach (var pCondition in pConditions)
                                {
                                    // Conditions coded "AMH" produce no point.
                                    if (pCondition.PACP_Code == "AMH") continue;

                                    double rDistance = pCondition.Distance;


                                    // Upstream inspections measure from the other end of the line,
                                    // so the distance is flipped. On a 100-unit pipe, an upstream
                                    // distance of 30 becomes 70. The result is then clamped to 0
                                    // through the pipe length.
                                    if (pInsp.Direction == "Upstream" || pInsp.Direction == "U")
                                    {
                                        rDistance = rPipeLength - rDistance;
                                    }
                                    if (rDistance < 0) rDistance = 0;
                                    if (rDistance > rPipeLength) rDistance = rPipeLength;

                                    // Used as a length with no extension, QueryPoint returns the
                                    // point that distance along the line from its start.
                                    var pPt = GeometryEngine.Instance.QueryPoint(pLine, SegmentExtensionType.NoExtension, rDistance, AsRatioOrLength.AsLength);
                                    if (pPt == null) continue;

                                    rowBuffer[DataField.Shape] = GISTools.DisableZAware(pPt);

                                    rowBuffer[inspectPropertyName.AssetID] = sAssetId;

                                    if (rowBuffer.FindField(DataField.InspectionName) >= 0)
                                        rowBuffer[DataField.InspectionName] = m_pInspectionInfo.Name;

                                    // Reflection copies every public property of the condition
                                    // whose name matches a field in the layer, skipping UID and
                                    // QCCheck. Errors on single properties are swallowed, so one
                                    // bad value does not drop the point.
                                    foreach (var prop in pCondition.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            if (prop.Name == "UID") continue;

                                            if (prop.Name == "QCCheck") continue;

                                            if (rowBuffer.FindField(prop.Name) < 0) continue;

                                            if (prop.GetValue(pCondition) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                            }
                                            else
                                            {
                                                rowBuffer[prop.Name] = prop.GetValue(pCondition);
                                            }
                                        }
                                        catch { }
                                    }

                                    insertCursor.Insert(rowBuffer);
                                }
                            }

                            insertCursor.Flush();
                        }
                    }

                    // Points are weighted by their Score field within a 20-unit radius, using the
                    // ramp found above.
                    HeatMapRendererDefinition heatMapDef = new HeatMapRendererDefinition()
                    {
                        Radius = 20,
                        WeightField = "Score",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,                        
                        UpperLabel = "High Score",
                        LowerLabel = "Low Score"
                    };
                    // The renderer is rebuilt from the definition and set on every run, whether
                    // the layer is new or reused.
                    var heatMapRndr = (CIMHeatMapRenderer)pLayer.CreateRenderer(heatMapDef);

                    pLayer.SetRenderer(heatMapRndr);

                });


            }
            catch (Exception ex)
            {
                // Errors from style lookup, geodatabase work or rendering are shown as a message.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }


        }

    }
}
