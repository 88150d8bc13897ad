/*
 * Parses a sectioned SWMM-style input file into a single SWMMModelInfo. Read scans the file once
 * and groups trimmed lines under each bracketed header. It attaches a preceding single-semicolon
 * comment line to the next data line and hands each finished group to ReadSection, which picks a
 * parser by header name. Element sections build new lists on the model. Coordinate, vertex,
 * polygon, symbol and tag sections only update elements that earlier sections already created, so
 * the order of sections in the file matters. After that pass, the [CONTROLS] block is read again
 * from the file as raw text.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        /// <summary>
        /// Builds time series from [TIMESERIES] lines, merging every line that shares the same
        /// first token into one TimeSeries. A line takes one of three forms, chosen by its second
        /// token: FILE plus a path, a date followed by a time and a value, or one or more
        /// time/value pairs with no date.
        /// </summary>
        private List<TimeSeries> GetTimeSeries(List<string> pLineList)
        {
            // Keyed by asset ID, so continuation lines for an ID add to the object created by its
            // first line instead of creating a duplicate.
            Dictionary<string, TimeSeries> dicTotalSeris = new Dictionary<string, TimeSeries>();

            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                // A line with no ID or no second token is skipped without affecting series already
                // collected.
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // The text after the first semicolon is split off, and only the part before it is
                // parsed, so trailing comments never become points.
                string sComment = StringHandling.TrimFirstToken(sValue, ";");
                sValue = StringHandling.GetFirstToken(sValue, ";");
                // Drops the ID so that sValue now starts at the date, time or FILE keyword.
                sValue = StringHandling.TrimFirstToken(sValue, "\t");

                string sDateOrFile = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sDateOrFile)) continue;

                bool bNew = false;
                TimeSeries pSeries = null;
                if (dicTotalSeris.ContainsKey(sAssetID))
                {
                    pSeries = dicTotalSeris[sAssetID];
                }
                else
                {
                    pSeries = new TimeSeries();
                    pSeries.AssetId = sAssetID;
                    bNew = true;
                }
                // FILE marks a series kept in an external file; the path is the remaining text,
                // either quoted or taken as the next tab token.
                if (sDateOrFile == "FILE")
                {
                    // external file

                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    // Quoted paths may contain tabs or spaces, so the text between the first pair
                    // of double quotes is taken instead of the next tab token.
                    if (sValue.IndexOf("\"") >= 0)
                    {
                        sValue = StringHandling.TrimFirstToken(sValue, "\"");
                        pSeries.File = StringHandling.GetFirstToken(sValue, "\"");
                        sValue = StringHandling.TrimFirstToken(sValue, "\"");
                    }
                    else
                    {
                        pSeries.File = StringHandling.GetFirstToken(sValue, "\t");
                    }
                    // UseFile is set on the series even if earlier lines for the same ID added
                    // inline points.
                    pSeries.UseFile = true;
                }
                else if (StringHandling.IsDate(sDateOrFile))
                {
                    string sDate = sDateOrFile;
                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    string sTime = StringHandling.GetFirstToken(sValue, "\t");

                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    string sValues = StringHandling.GetFirstToken(sValue, "\t");

                    pSeries.AddPoint(sDate, sTime, sValues);
                }
                else
                {
                    // An empty date is passed for every point in this form; AddPoint receives it
                    // as-is.
                    string sDate = "";
                    string sTime = StringHandling.GetFirstToken(sValue, "\t");
                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    string sValues = StringHandling.GetFirstToken(sValue, "\t");

                    pSeries.AddPoint(sDate, sTime, sValues);

                    // Each pass of the loop consumes two tokens. A dangling time with no value
                    // still yields a point with whatever GetFirstToken returns for the missing
                    // value.
                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    while (!string.IsNullOrEmpty(sValue))
                    {
                        sTime = StringHandling.GetFirstToken(sValue, "\t");
                        sValue = StringHandling.TrimFirstToken(sValue, "\t");
                        sValues = StringHandling.GetFirstToken(sValue, "\t");
                        sValue = StringHandling.TrimFirstToken(sValue, "\t");

                        pSeries.AddPoint(sDate, sTime, sValues);
                    }
                }
                // The series is inserted only once, on the line that created it; later lines
                // changed the same object in place.
                if (bNew)
                {
                    dicTotalSeris[sAssetID] = pSeries;
                }
            }

            // The returned list is a new list built from the dictionary values, one entry per
            // distinct ID.
            return new List<TimeSeries>(dicTotalSeris.Values);
        }

        /// <summary>
        /// Builds patterns from [PATTERNS] lines. The first line of a pattern gives its type
        /// keyword followed by multipliers, and continuation lines for the same ID give only more
        /// multipliers.
        /// </summary>
        private List<Pattern> GetPatterns(List<string> pLineList)
        {
            List<Pattern> pList = new List<Pattern>();

            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // The comment is used only as Description when a pattern is first created, so a
                // comment on a continuation line is dropped.
                string sComment = StringHandling.TrimFirstToken(sValue, ";");
                sValue = StringHandling.GetFirstToken(sValue, ";");
                sValue = StringHandling.TrimFirstToken(sValue, "\t");

                string sType = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                bool bNew = false;
                // Existing patterns are found by a linear search over the result list, so each
                // line costs a scan of all patterns read so far.
                Pattern pPattern = pList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pPattern == null)
                {
                    pPattern = new Pattern();
                    pPattern.AssetId = sAssetID;
                    pPattern.Description = sComment;
                    bNew = true;
                }

                // A numeric second token means a continuation line: that token is itself the first
                // multiplier, and the loop below reads the rest. For "P1\t1.2\t1.3" this adds 1.2
                // here and 1.3 in the loop.
                if (StringHandling.IsNumeric(sType))
                {
                    float sSample = (float)StringHandling.Str2Dbl(sType);
                    pPattern.AddPoint(sSample);
                }
                else
                {
                    // In this branch sValues equals sType, because sValue still starts with the
                    // type token.
                    string sValues = StringHandling.GetFirstToken(sValue, "\t");
                    PatternFormat pFormat;
                    // Enum.TryParse is case-sensitive by default; a keyword that matches no
                    // PatternFormat name falls back to the enum's default value instead of
                    // throwing.
                    if (!Enum.TryParse(sValues, out pFormat))
                        pFormat = default(PatternFormat);
                    pPattern.Type = pFormat;
                    // Tag stores a readable form of the parsed type rather than the raw keyword,
                    // so an unknown keyword shows as the default type's text.
                    pPattern.Tag = StringHandling.ToReadableString(pPattern.Type);
                }

                // Skips the type or first-sample token already handled, then reads every remaining
                // tab token as a multiplier narrowed from double to float.
                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                while (!string.IsNullOrEmpty(sValue))
                {
                    float sSample = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));
                    sValue = StringHandling.TrimFirstToken(sValue, "\t");
                    pPattern.AddPoint(sSample);
                }

                if (bNew) pList.Add(pPattern);
            }

            return pList;
        }

        /// <summary>
        /// Reads [EVENTS] lines, each holding a start date and time and an end date and time, into
        /// TimeEvent objects in file order. Lines are not grouped by any ID.
        /// </summary>
        private List<TimeEvent> GetEvents(List<string> pLineList)
        {
            List<TimeEvent> pList = new List<TimeEvent>();

            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sDate = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sDate)) continue;
                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                string sTime = StringHandling.GetFirstToken(sValue, "\t");
                // Date and time tokens are joined with a space and parsed with this single
                // month-first, 24-hour pattern; a different layout in the file depends on how
                // ToDateTime handles a mismatch.
                string sFormat = "MM/dd/yyyy HH:mm";

                DateTime aStart = StringHandling.ToDateTime((sDate + " " + sTime), sFormat);

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                string sEnd = StringHandling.GetFirstToken(sValue, "\t");
                // A line with a start but no end date is skipped entirely, so no event is
                // open-ended.
                if (string.IsNullOrEmpty(sEnd)) continue;

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                string sEndTime = StringHandling.GetFirstToken(sValue, "\t");

                DateTime aEnd = StringHandling.ToDateTime((sEnd + " " + sEndTime), sFormat);

                TimeEvent pEvent = new TimeEvent { Start = aStart, End = aEnd };
                pList.Add(pEvent);
            }

            return pList;
        }

        /// <summary>
        /// Applies [SYMBOLS] positions to rain gages that already exist; unknown IDs are ignored.
        /// It always returns true.
        /// </summary>
        private bool ReadRaingageCoordinates(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dX = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dY = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                // Ensures the lookup below never runs on a null list. If [RAINGAGES] came later,
                // that section replaces this list and the positions set here would be lost.
                if (pModelInfo.Raingages == null) pModelInfo.Raingages = new List<Raingage>();

                // Lookup is a linear search by AssetId; only the first gage with a matching ID is
                // updated.
                Raingage pGage = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pGage != null)
                {
                    pGage.X = dX;
                    pGage.Y = dY;
                }
            }
            return true;
        }

        /// <summary>
        /// Assigns tag strings from [TAGS] lines of the form type, ID, tag. Supported types are
        /// GAGE, SUBCATCH, NODE and LINK, matched case-insensitively. Returns false only when there
        /// is no model.
        /// </summary>
        private bool ReadTags(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null) return false;

            // Cache Dict
            Dictionary<string, Junction> dicJunctions = pModelInfo.GetJunctionDictionary(false);
            // These dictionaries are built once from the model as it stands now, so elements from
            // sections placed after [TAGS] in the file never receive tags.
            Dictionary<string, Storage> dicStorages = pModelInfo.GetStorageDictionary();
            Dictionary<string, Conduit> dicConduits = pModelInfo.GetPipeDictionary();
            Dictionary<string, Subcatchment> dicCatchment = pModelInfo.GetSubcatchmentDictionary();
            Dictionary<string, Raingage> dicRainGage = pModelInfo.GetRaingageDictionary();

            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                // NODE 	OUTFALL 	50.0
                // LINK		C1		A-1		;
                string sType = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sType)) continue;
                // Upper-casing makes "node" and "NODE" equivalent; the asset ID and the tag keep
                // their original case.
                sType = sType.ToUpper();

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                string sTag = StringHandling.GetFirstToken(sValue, "\t");
                // A line without a third token is skipped, so an existing Tag is never cleared to
                // empty.
                if (string.IsNullOrEmpty(sTag)) continue;

                // Any type other than the four handled here is silently ignored.
                if (sType == "GAGE")
                {
                    // GAGE Y2PptfromA		3			
                    if (!dicRainGage.ContainsKey(sAssetID)) continue;
                    dicRainGage[sAssetID].Tag = sTag;
                }
                else if (sType == "SUBCATCH")
                {
                    // SUBCATCH S1 	Primary	3			
                    if (!dicCatchment.ContainsKey(sAssetID)) continue;
                    dicCatchment[sAssetID].Tag = sTag;
                }
                else if (sType == "NODE")
                {
                    // Node IDs are tried in a fixed order: junctions, storages, outfalls,
                    // dividers. If an ID exists in more than one kind, only the first match is
                    // tagged.
                    if (dicJunctions.ContainsKey(sAssetID))
                        dicJunctions[sAssetID].Tag = sTag;
                    else if (dicStorages.ContainsKey(sAssetID))
                        dicStorages[sAssetID].Tag = sTag;
                    else
                    {
                        // Outfalls and dividers have no cached dictionary, so they are searched
                        // linearly and only when the ID is not a junction or storage.
                        Outfall pOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pOutfall != null)
                            pOutfall.Tag = sTag;
                        else
                        {
                            Divider pDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pDivider != null)
                                pDivider.Tag = sTag;
                        }
                    }
                }
                else if (sType == "LINK")
                {
                    // Link IDs are tried in order: conduits, pumps, orifices, weirs, outlets. The
                    // first match wins, and unmatched IDs are dropped.
                    if (dicConduits.ContainsKey(sAssetID))
                        dicConduits[sAssetID].Tag = sTag;
                    else
                    {
                        Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pPump != null)
                            pPump.Tag = sTag;
                        else
                        {
                            Orifice pOrifice = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pOrifice != null)
                                pOrifice.Tag = sTag;
                            else
                            {
                                Weir pWeir = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
                                if (pWeir != null)
                                    pWeir.Tag = sTag;
                                else
                                {
                                    Outlet pOutlet = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pOutlet != null)
                                        pOutlet.Tag = sTag;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets X and Y on nodes from [COORDINATES] lines. IDs are looked up in junctions, then
        /// outfalls, then dividers, then storages, and the first match wins. IDs found in none of
        /// them are ignored.
        /// </summary>
        private bool ReadCoordinates(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                // Coordinates are converted with Str2Dbl; the value a missing or bad token yields
                // is whatever that helper returns.
                double dX = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dY = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                // Each node kind is searched linearly per line, so the cost grows with the product
                // of coordinate lines and node count.
                Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pJunction != null)
                {
                    pJunction.X = dX;
                    pJunction.Y = dY;
                    // continue stops the search once a node is placed, so a later list with the
                    // same ID is not touched.
                    continue;
                }

                Outfall pOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pOutfall != null)
                {
                    pOutfall.X = dX;
                    pOutfall.Y = dY;
                    continue;
                }

                Divider pDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pDivider != null)
                {
                    pDivider.X = dX;
                    pDivider.Y = dY;
                    continue;
                }

                Storage pStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pStorage != null)
                {
                    pStorage.X = dX;
                    pStorage.Y = dY;
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the vertex list of the link with the given ID. It searches conduits through the
        /// dictionary, then pumps, orifices, weirs and outlets in that order, and does nothing if
        /// none match.
        /// </summary>
        private void AddVertexPoints(string sAssetID, List<Vertix> pPoints, SWMMModelInfo pWaterModel, Dictionary<string, Conduit> pPipeDict)
        {
            if (pPipeDict.ContainsKey(sAssetID))
            {
                Conduit pConduit = pPipeDict[sAssetID];
                // A fresh list is assigned rather than appended to, so a later call for the same
                // ID discards the vertices set by an earlier one.
                pConduit.Points = new List<Vertix>();
                pConduit.Points.AddRange(pPoints);
                return;
            }

            Pump pPump = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pPump != null)
            {
                pPump.Points = new List<Vertix>();
                pPump.Points.AddRange(pPoints);
                return;
            }

            Orifice pOrifice = pWaterModel.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pOrifice != null)
            {
                pOrifice.Points = new List<Vertix>();
                pOrifice.Points.AddRange(pPoints);
                return;
            }

            Weir pWeir = pWaterModel.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pWeir != null)
            {
                pWeir.Points = new List<Vertix>();
                pWeir.Points.AddRange(pPoints);
                return;
            }

            Outlet pOutlet = pWaterModel.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pOutlet != null)
            {
                pOutlet.Points = new List<Vertix>();
                pOutlet.Points.AddRange(pPoints);
                return;
            }
        }

        /// <summary>
        /// Collects [VERTICES] points into runs of consecutive lines with the same link ID and
        /// hands each run to AddVertexPoints. Returns false for a null or empty line list or a null
        /// model.
        /// </summary>
        private bool ReadVertices(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            if (pLineList == null || pLineList.Count < 1) return false;
            if (pModelInfo == null) return false;

            // The conduit dictionary is built once here and passed to every AddVertexPoints call,
            // so conduits are looked up by key rather than by scanning.
            Dictionary<string, Conduit> dcType = pModelInfo.GetPipeDictionary();

            // sTempID holds the ID of the run being collected, and pPoints holds that run's
            // points.
            string sTempID = "";
            List<Vertix> pPoints = new List<Vertix>();
            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // Runs only for the first valid line, to start the first run.
                if (string.IsNullOrEmpty(sTempID))
                {
                    sTempID = sAssetID;
                    pPoints = new List<Vertix>();
                }

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dX = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dY = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                // An ID change closes the previous run. For IDs C1, C1, C2, C1 this flushes C1
                // with two points, then C2 with one. The final C1 run is flushed after the loop
                // and replaces C1's earlier two points, because runs are not merged.
                if (sTempID != sAssetID)
                {
                    AddVertexPoints(sTempID, pPoints, pModelInfo, dcType);
                    // A new list is needed because the one just passed on may be kept by the link;
                    // reusing it would let later points leak into that link.
                    pPoints = new List<Vertix>();
                    pPoints.Add(new Vertix(dX, dY));
                }
                else
                {
                    pPoints.Add(new Vertix(dX, dY));
                }

                sTempID = sAssetID;
            }
            // Flushes the last run, which no ID change closes inside the loop.
            if (!string.IsNullOrEmpty(sTempID) && pPoints.Count > 0)
            {
                AddVertexPoints(sTempID, pPoints, pModelInfo, dcType);
            }

            return true;
        }

        /// <summary>
        /// Replaces the outline of the subcatchment with the given ID, found by linear search; an
        /// unknown ID is ignored.
        /// </summary>
        private void AddPolygon(string sAssetID, List<Vertix> pPoints, SWMMModelInfo pWaterModel)
        {
            Subcatchment pSubcatchment = pWaterModel.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pSubcatchment != null)
            {
                pSubcatchment.Points = new List<Vertix>();
                pSubcatchment.Points.AddRange(pPoints);
            }
        }

        /// <summary>
        /// Groups consecutive [POLYGONS] lines by subcatchment ID into point runs, in the same way
        /// ReadVertices handles link vertices. A run interrupted by another ID is written again
        /// later and replaces the earlier outline.
        /// </summary>
        private bool ReadPolygons(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Unlike ReadVertices, this does not check for a null model.
            if (pLineList == null || pLineList.Count < 1) return false;

            string sTempID = "";
            List<Vertix> pPoints = new List<Vertix>();
            foreach (string sLine in pLineList)
            {
                string sValue = sLine;
                if (string.IsNullOrEmpty(sValue)) continue;

                string sAssetID = StringHandling.GetFirstToken(sValue, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                if (string.IsNullOrEmpty(sTempID))
                {
                    sTempID = sAssetID;
                    pPoints = new List<Vertix>();
                }

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dX = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                sValue = StringHandling.TrimFirstToken(sValue, "\t");
                double dY = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sValue, "\t"));

                if (sTempID != sAssetID)
                {
                    // Closes the previous subcatchment's run on an ID change and starts a new list
                    // holding the current point.
                    AddPolygon(sTempID, pPoints, pModelInfo);
                    pPoints = new List<Vertix>();
                    pPoints.Add(new Vertix(dX, dY));
                }
                else
                {
                    pPoints.Add(new Vertix(dX, dY));
                }
                sTempID = sAssetID;
            }
            // Writes the final run after the loop ends.
            if (!string.IsNullOrEmpty(sTempID) && pPoints.Count > 0)
            {
                AddPolygon(sTempID, pPoints, pModelInfo);
            }
            return true;
        }

        /// <summary>
        /// Sends one section's lines to its parser by header name. The header is upper-cased and
        /// compared whole, so a header line with extra text after the closing bracket matches no
        /// case and its lines are ignored.
        /// </summary>
        private void ReadSection(SWMMModelInfo pModelInfo, string sSection, List<string> pLineList)
        {
            if (string.IsNullOrEmpty(sSection)) return;

            // Headers that return lists replace the model's existing list for that section, so a
            // repeated header keeps only its last occurrence. Headers using Read* methods update
            // the model in place.
            switch (sSection.ToUpper())
            {
                case "[OPTIONS]":
                    ReadOptions(pLineList, pModelInfo);
                    break;
                case "[FILES]":
                    pModelInfo.InterfaceFiles = GetInterfaceFiles(pLineList);
                    break;
                case "[RAINGAGES]":
                    pModelInfo.Raingages = GetRaingages(pLineList);
                    break;

                case "[EVAPORATION]":
                    ReadEvaporation(pLineList, pModelInfo);
                    break;

                case "[TEMPERATURE]":
                    ReadTemperature(pLineList, pModelInfo);
                    break;

                case "[ADJUSTMENTS]":
                    ReadAdjustments(pLineList, pModelInfo);
                    break;

                case "[SUBCATCHMENTS]":
                    pModelInfo.Subcatchments = GetSubcatchments(pLineList);
                    break;

                case "[SUBAREAS]":
                    ReadSubareas(pLineList, pModelInfo);
                    break;

                case "[INFILTRATION]":
                    ReadInfiltration(pLineList, pModelInfo);
                    break;
                case "[LID_CONTROLS]":
                    pModelInfo.LIDControls = GetLIDControls(pLineList);
                    break;

                case "[LID_USAGE]":
                    ReadLIDUsages(pLineList, pModelInfo);
                    break;

                case "[AQUIFERS]":
                    pModelInfo.Aquifers = GetAquifers(pLineList);
                    break;

                case "[GROUNDWATER]":
                    ReadGroundWater(pLineList, pModelInfo);
                    break;

                case "[GWF]":
                    ReadGWF(pLineList, pModelInfo);
                    break;

                case "[SNOWPACKS]":
                    pModelInfo.SnowPacks = GetSnowPacks(pLineList);
                    break;
                case "[JUNCTIONS]":
                    pModelInfo.Junctions = GetJunctions(pLineList);
                    break;
                case "[OUTFALLS]":
                    pModelInfo.Outfalls = GetOutfalls(pLineList);
                    break;

                case "[DIVIDERS]":
                    pModelInfo.Dividers = GetDividers(pLineList);
                    break;

                case "[STORAGE]":
                    pModelInfo.Storages = GetStorages(pLineList);
                    break;

                case "[CONDUITS]":
                    pModelInfo.Conduits = GetConduits(pLineList);
                    break;

                case "[PUMPS]":
                    pModelInfo.Pumps = GetPumps(pLineList);
                    break;

                case "[ORIFICES]":
                    pModelInfo.Orifices = GetOrifices(pLineList);
                    break;
                case "[WEIRS]":
                    pModelInfo.Weirs = GetWeirs(pLineList);
                    break;
                case "[OUTLETS]":
                    pModelInfo.Outlets = GetOutlets(pLineList);
                    break;

                // This and the vertices, polygons, symbols and tags sections only update existing
                // elements, so they have effect only when they come after the sections that create
                // those elements.
                case "[COORDINATES]":
                    ReadCoordinates(pLineList, pModelInfo);
                    break;

                case "[XSECTIONS]":
                    ReadXSections(pLineList, pModelInfo);
                    break;

                case "[TRANSECTS]":
                    pModelInfo.Transects = GetTransects(pLineList);
                    break;

                case "[STREETS]":
                    pModelInfo.Streets = GetStreets(pLineList);
                    break;

                case "[INLETS]":
                    pModelInfo.Inlets = GetInlets(pLineList);
                    break;

                case "[INLET_USAGE]":
                    ReadInletUsage(pLineList, pModelInfo);
                    break;

                case "[LOSSES]":
                    ReadLosses(pLineList, pModelInfo);
                    break;

                case "[POLLUTANTS]":
                    pModelInfo.Pollutants = GetPollutants(pLineList);
                    break;

                case "[LANDUSES]":
                    pModelInfo.Landuses = GetLanduses(pLineList);
                    break;

                case "[COVERAGES]":
                    ReadCoverages(pLineList, pModelInfo);
                    break;

                case "[LOADINGS]":
                    ReadLoadings(pLineList, pModelInfo);
                    break;

                case "[BUILDUP]":
                    ReadBuildups(pLineList, pModelInfo);
                    break;

                case "[WASHOFF]":
                    ReadWashoffs(pLineList, pModelInfo);
                    break;

                case "[TREATMENT]":
                    ReadTreatments(pLineList, pModelInfo);
                    break;

                case "[INFLOWS]":
                    ReadInflows(pLineList, pModelInfo);
                    break;

                case "[DWF]":
                    ReadDWFs(pLineList, pModelInfo);
                    break;

                case "[RDII]":
                    ReadRDIIs(pLineList, pModelInfo);
                    break;

                case "[HYDROGRAPHS]":
                    pModelInfo.UHGroups = GetHydrographs(pLineList);
                    break;

                case "[CURVES]":
                    pModelInfo.Curves = GetCurves(pLineList);
                    break;

                case "[TIMESERIES]":
                    pModelInfo.TimeSeries = GetTimeSeries(pLineList);
                    break;

                case "[PATTERNS]":
                    pModelInfo.Patterns = GetPatterns(pLineList);
                    break;

                case "[EVENTS]":
                    pModelInfo.TimeEvents = GetEvents(pLineList);
                    break;

                case "[VERTICES]":
                    ReadVertices(pLineList, pModelInfo);
                    break;

                case "[POLYGONS]":
                    ReadPolygons(pLineList, pModelInfo);
                    break;

                // Symbol lines carry rain gage positions, so they are routed to
                // ReadRaingageCoordinates.
                case "[SYMBOLS]":
                    ReadRaingageCoordinates(pLineList, pModelInfo);
                    break;

                case "[TAGS]":
                    ReadTags(pLineList, pModelInfo);
                    break;
                // [CONTROLS] falls here on purpose because it is read separately as raw text after
                // the main pass.
                default:
                    break;
            }
        }

        /// <summary>
        /// Re-reads the file and stores the lines after the [CONTROLS] header, up to the next line
        /// containing '[', as one newline-joined string. Returns false if the file is missing, the
        /// model is null or reading throws.
        /// </summary>
        private bool ReadRuleBasedControls(SWMMModelInfo pModelInfo, string sFile)
        {
            if (!System.IO.File.Exists(sFile))
            {
                return false;
            }

            if (pModelInfo == null) return false;

            StringBuilder sBuilder = new StringBuilder();
            try
            {
                using (System.IO.StreamReader pReader = new System.IO.StreamReader(sFile))
                {
                    string sLine;
                    bool bStart = false;
                    while ((sLine = pReader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        // Blank lines are dropped, but comment lines are kept, unlike in the main
                        // pass.
                        if (sLine.Length < 1) continue;

                        if (bStart)
                        {
                            // Any '[' on a line ends the block, even if it is not at the start of
                            // the line.
                            if (sLine.Contains("["))
                            {
                                // end
                                break;
                            }

                            sBuilder.AppendLine(sLine);
                        }
                        // The test comes after the append, so the header line itself is never
                        // stored, and its case does not matter.
                        if (sLine.ToUpper().Contains("[CONTROLS]"))
                        {
                            // start
                            bStart = true;
                        }
                    }
                }

                // If no [CONTROLS] header exists, this stores an empty string rather than leaving
                // the previous value.
                pModelInfo.RuleBasedControls = sBuilder.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point: returns a populated model, or null if the file does not exist or any
        /// exception is thrown while parsing. Sections are parsed in file order as each one ends.
        /// </summary>
        public SWMMModelInfo Read(string sFile, ref string sErrMessage)
        {
            if (!System.IO.File.Exists(sFile))
            {
                return null;
            }

            SWMMModelInfo pModelInfo = new SWMMModelInfo();

            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (System.IO.FileStream pFS = new System.IO.FileStream(sFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (System.IO.StreamReader pReader = new System.IO.StreamReader(pFS))
                    {
                        string sLine;
                        string sCurrentSection = "";
                        // Holds the text of the last single-semicolon line so it can be attached
                        // to the next data line.
                        string sComment = "";

                        List<string> sLineList = null;
                        while ((sLine = pReader.ReadLine()) != null)
                        {
                            sLine = sLine.Trim();
                            if (sLine.Length < 1) continue;

                            // Double-semicolon lines, such as column headings, are discarded and
                            // do not become comments.
                            if (sLine.IndexOf(";;") == 0) continue;

                            // A single-semicolon line is remembered as a comment instead of being
                            // kept as data. A run of such lines keeps only the last one.
                            if (sLine.IndexOf(";") == 0)
                            {
                                // comment line;
                                sComment = StringHandling.TrimFirstToken(sLine, ";");
                                continue;
                            }

                            // Any line containing '[' is treated as a header, which closes and
                            // parses the section collected so far. A header with no data lines is
                            // never passed to ReadSection.
                            if (sLine.Contains("["))
                            {
                                // section header
                                if (!string.IsNullOrEmpty(sCurrentSection) && sLineList != null && sLineList.Count > 0)
                                {
                                    ReadSection(pModelInfo, sCurrentSection, sLineList);
                                }

                                // Lines that appear before the first header have no section and
                                // are dropped.
                                sCurrentSection = sLine;
                                sLineList = new List<string>();
                            }
                            else if (!string.IsNullOrEmpty(sCurrentSection))
                            {
                                if (!string.IsNullOrEmpty(sComment))
                                {
                                    // The comment is re-attached after " ;" so the section parsers
                                    // can split it off by semicolon. For example, a ";Inlet" line
                                    // before "J1\t10" becomes "J1\t10 ;Inlet".
                                    sLine = sLine + " ;" + sComment;
                                }
                                sLineList.Add(sLine);
                            }
                            // Cleared after every non-comment line, headers included, so a comment
                            // only attaches to the line directly after it.
                            sComment = "";
                        }
                        // The last section has no following header to close it, so it is parsed
                        // here.
                        if (!string.IsNullOrEmpty(sCurrentSection) && sLineList != null && sLineList.Count > 0)
                        {
                            ReadSection(pModelInfo, sCurrentSection, sLineList);
                        }
                    }
                }

                // Runs after the stream is closed and re-opens the file by path; its result does
                // not affect the return value.
                ReadRuleBasedControls(pModelInfo, sFile);

                return pModelInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

    }

}
