/*
 * Builds the data for a sewer long-section chart. ReadOutput first attaches each node's and link's
 * time series from the scenario's output file. PopulateDataPoints then walks LinkData in order,
 * adding up distance, and turns the nodes and links into node, link, dual-drainage and label
 * points for the chosen step or for the worst case. PopulateGourndDataPointsAsync and
 * PopulateLinkDefectDataPoints read the points that PopulateDataPoints left, so they must run
 * after it, and each rebuilds its own list from scratch. TimeStep is the shared step index that
 * every result lookup reads.
 */
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The sewer profile along an ordered path of links: the nodes and links of the path, their
    /// results from the scenario's output, and the points the profile chart draws from them.
    /// </summary>
    public class SWMMAssetProfileData
    {
        /// <summary>
        /// Display options. Ground points and defect points are only built when their flags here
        /// are set.
        /// </summary>
        public GraphOptionInfo Options { get; set; }
        public List<NodeProfileData> NodeData { get; set; }
        public List<LinkProfileData> LinkData { get; set; }
        /// <summary>
        /// Zero-based index into each output series. A value outside the series gives no result, so
        /// depths fall back to zero.
        /// </summary>
        public int TimeStep { get; set; }

        /// <summary>
        /// The Populate methods replace these lists rather than append to them, so a second call
        /// never doubles the points.
        /// </summary>
        public List<NodeDataPoint> NodePoints { get; set; } = new List<NodeDataPoint>();
        public List<LinkDataPoint> LinkPoints { get; set; } = new List<LinkDataPoint>();
        public List<LinkDataPoint> DualDrainagePoints { get; set; } = new List<LinkDataPoint>();
        public List<LinkLabelPoint> LinkLabelPoints { get; set; } = new List<LinkLabelPoint>();
        public List<GroundPoint> GroundPoints { get; set; } = new List<GroundPoint>();
        public List<LinkDefectPoint> DefectPoints { get; set; } = new List<LinkDefectPoint>();

        /// <summary>
        /// Reads every node's and link's series from the scenario's output file. Assets that the
        /// file lacks keep no series; false when the file is missing.
        /// </summary>
        public bool ReadOutput(string sScenario)
        {
            // Without the registry info there are no precision or unit settings to read the file
            // with, so nothing changes and the method returns false.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            string sPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            bool bExists = System.IO.File.Exists(sPath);
            // When the file is missing, every series is set to null, so results from an earlier
            // scenario do not linger.
            foreach (NodeProfileData pNode in NodeData ?? new List<NodeProfileData>())
                pNode.OutputResult = bExists ? ReadSeries(sPath, pNode.AssetType, pNode.NetworkIndex, 0, pRegInfo) : null;
            foreach (LinkProfileData pLink in LinkData ?? new List<LinkProfileData>())
            {
                // Links pass their Size to the reader as the maximum depth, while nodes pass zero.
                pLink.OutputResult = bExists ? ReadSeries(sPath, pLink.AssetType, pLink.NetworkIndex, pLink.Size, pRegInfo) : null;
                if (pLink.DualDrainage != null)
                    pLink.DualDrainage.OutputResult = bExists ? ReadSeries(sPath, pLink.DualDrainage.AssetType, pLink.DualDrainage.NetworkIndex, pLink.DualDrainage.Size, pRegInfo) : null;
            }
            // True only means the file exists; an asset whose read failed still gets a null
            // series.
            return bExists;
        }

        private static List<Dictionary<string, float>> ReadSeries(string sPath, int nAssetType, long nNetworkIndex, double rMaxDepth, AssetRegInfo pRegInfo)
        {
            // Each entry of the list is one time step, mapping a result name such as Depth or Flow
            // to its value.
            List<Dictionary<string, float>> pOutput = new List<Dictionary<string, float>>();
            string sErr = "";
            // A failed read gives null rather than a partial list, and the error text is not
            // passed on.
            if (!ModelService.GetInstance().ReadSWMMOutputTSData(sPath, nAssetType, nNetworkIndex, ref pOutput, ref sErr, rMaxDepth, 0,
                pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos))
                return null;
            return pOutput;
        }

        /// <summary>
        /// The value of sKey at the current step, or its maximum over all steps in worst case;
        /// null when the series lacks it.
        /// </summary>
        private double? GetResult(List<Dictionary<string, float>> pOutput, string sKey, bool bWorstCase)
        {
            if (pOutput == null || pOutput.Count < 1) return null;
            // Example: Depth over three steps of 0.2, 0.5 and 0.3 gives 0.5 in worst case,
            // whatever TimeStep is. Steps that lack the key are ignored, and null comes only when
            // no step has it.
            if (bWorstCase)
            {
                List<float> pValues = pOutput.Where(p => p.ContainsKey(sKey)).Select(p => p[sKey]).ToList();
                return pValues.Count > 0 ? pValues.Max() : (double?)null;
            }
            // With TimeStep 1 the same series gives 0.5; TimeStep 3 is past the end and gives
            // null.
            if (TimeStep < 0 || TimeStep >= pOutput.Count || !pOutput[TimeStep].ContainsKey(sKey)) return null;
            return pOutput[TimeStep][sKey];
        }

        /// <summary>
        /// Lays the path out by distance: a node point at each node and two points per link (its
        /// upstream and downstream ends), with inverts, crowns and water levels of the step (or the
        /// worst case), and the labels chosen for links and nodes. Offsets are depths above the
        /// node inverts or elevations, as the model's link offsets say.
        /// </summary>
        public bool PopulateDataPoints(LinkOffsets nLinkOffset, bool bWorstCase, string sLinkLabelFields, ProfileNodeLabelField nNodeLabel)
        {
            // Returns false before the lists are touched, so earlier points stay when there is
            // nothing to lay out.
            if (NodeData == null || LinkData == null || LinkData.Count < 1) return false;
            NodePoints = new List<NodeDataPoint>();
            LinkPoints = new List<LinkDataPoint>();
            DualDrainagePoints = new List<LinkDataPoint>();
            LinkLabelPoints = new List<LinkLabelPoint>();
            // Example: "ID, Flow,,Depth" gives ID, Flow and Depth. Null or blank text turns link
            // labels off.
            string[] pLinkFields = (sLinkLabelFields ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();

            // rDistance is the running chainage at the current link's entry node. sExitID is the
            // node the previous link left by, and it decides the direction of every link but the
            // first.
            double rDistance = 0;
            string sExitID = null;
            for (int i = 0; i < LinkData.Count; i++)
            {
                LinkProfileData pLink = LinkData[i];
                // A path may run against a link's direction (a reversed list): the link is then
                // entered at its to node. The first link is reversed when its from node is the one
                // it shares with the next link.
                bool bReversed = sExitID != null ? pLink.ToId == sExitID && pLink.FromId != sExitID
                    : i + 1 < LinkData.Count && (pLink.FromId == LinkData[i + 1].FromId || pLink.FromId == LinkData[i + 1].ToId)
                        && pLink.ToId != LinkData[i + 1].FromId && pLink.ToId != LinkData[i + 1].ToId;
                // A missing node aborts with false and leaves the points laid out so far in the
                // lists.
                NodeProfileData pFrom = NodeData.FirstOrDefault(p => p.AssetId == (bReversed ? pLink.ToId : pLink.FromId));
                NodeProfileData pTo = NodeData.FirstOrDefault(p => p.AssetId == (bReversed ? pLink.FromId : pLink.ToId));
                if (pFrom == null || pTo == null) return false;
                sExitID = pTo.AssetId;

                // The previous link already added this node at this distance, so it is skipped
                // here. It is only added for the first link or where the path is not continuous.
                if (!NodePoints.Any(p => p.AssetId == pFrom.AssetId && Math.Abs(p.Distance - rDistance) < 1e-9))
                    NodePoints.Add(GetNodePoint(pFrom, rDistance, bWorstCase, nNodeLabel));

                // A zero or negative length is drawn as one unit, so the chart still advances and
                // the next link does not sit on top of this one.
                double rLength = pLink.Length > 0 ? pLink.Length : 1;
                AddLinkPoints(LinkPoints, pLink, pFrom, pTo, rDistance, rLength, nLinkOffset, bWorstCase, bReversed);
                if (pLink.DualDrainage != null)
                    AddLinkPoints(DualDrainagePoints, pLink.DualDrainage, pFrom, pTo, rDistance, rLength, nLinkOffset, bWorstCase, bReversed);

                if (pLinkFields.Length > 0)
                {
                    // The last two link points are this link's entry and exit ends, because dual
                    // drainage points go to their own list. The label sits halfway along at the
                    // mean crown; for example, entry at 0 with length 50 puts it at distance 25.
                    LinkDataPoint pUp = LinkPoints[LinkPoints.Count - 2], pDown = LinkPoints[LinkPoints.Count - 1];
                    LinkLabelPoints.Add(new LinkLabelPoint
                    {
                        AssetId = pLink.AssetId,
                        Distance = rDistance + rLength / 2,
                        Elevation = (pUp.ConduitUpperElevation + pDown.ConduitUpperElevation) / 2,
                        Label = GetLinkLabel(pLink, pLinkFields, bWorstCase)
                    });
                }

                // Example: lengths of 50 and 30 put the nodes at 0, 50 and 80.
                rDistance += rLength;
                NodePoints.Add(GetNodePoint(pTo, rDistance, bWorstCase, nNodeLabel));
            }
            return true;
        }

        /// <summary>
        /// pFrom and pTo are the nodes where the path enters and leaves the link; with bReversed
        /// the path enters at the link's to end, so that end's offset comes first.
        /// </summary>
        private void AddLinkPoints(List<LinkDataPoint> pPoints, LinkProfileData pLink, NodeProfileData pFrom, NodeProfileData pTo, double rDistance, double rLength, LinkOffsets nLinkOffset, bool bWorstCase, bool bReversed)
        {
            // With elevation offsets, the offset is the absolute invert; otherwise it is a depth
            // added to the node's invert. Example: node invert 100, offset 0.5 and Size 0.6 give
            // invert 100.5 and crown 101.1, and a depth of 0.3 puts the water at 100.8.
            bool bElevation = nLinkOffset == LinkOffsets.Elevation || nLinkOffset == LinkOffsets.ElevationOffset;
            double rUpOffset = bReversed ? pLink.ToOffset : pLink.FromOffset, rDownOffset = bReversed ? pLink.FromOffset : pLink.ToOffset;
            double rUpLower = bElevation ? rUpOffset : pFrom.InvertElevation + rUpOffset;
            double rDownLower = bElevation ? rDownOffset : pTo.InvertElevation + rDownOffset;
            // One depth serves both ends, so the water line runs parallel to the invert. With no
            // result, it lies on the invert.
            double rDepth = GetResult(pLink.OutputResult, "Depth", bWorstCase) ?? 0;
            pPoints.Add(new LinkDataPoint
            {
                AssetId = pLink.AssetId,
                Distance = rDistance,
                ConduitLowerElevation = rUpLower,
                ConduitUpperElevation = rUpLower + pLink.Size,
                ConduitWaterElevation = rUpLower + rDepth
            });
            pPoints.Add(new LinkDataPoint
            {
                AssetId = pLink.AssetId,
                Distance = rDistance + rLength,
                ConduitLowerElevation = rDownLower,
                ConduitUpperElevation = rDownLower + pLink.Size,
                ConduitWaterElevation = rDownLower + rDepth
            });
        }

        private NodeDataPoint GetNodePoint(NodeProfileData pNode, double rDistance, bool bWorstCase, ProfileNodeLabelField nNodeLabel)
        {
            // Without a Head result, head is invert plus depth, so it matches WaterElevation.
            double rDepth = GetResult(pNode.OutputResult, "Depth", bWorstCase) ?? 0;
            double rHead = GetResult(pNode.OutputResult, "Head", bWorstCase) ?? pNode.InvertElevation + rDepth;
            NodeDataPoint pPoint = new NodeDataPoint
            {
                AssetId = pNode.AssetId,
                AssetType = pNode.AssetType,
                Distance = rDistance,
                InvertElevation = pNode.InvertElevation,
                GroundElevation = pNode.InvertElevation + pNode.Depth,
                WaterElevation = pNode.InvertElevation + rDepth,
                Head = rHead,
                Depth = rDepth,
                MaxDepthTime = pNode.MaxDepthTime,
                X = pNode.X,
                Y = pNode.Y
            };
            // Example: a head of 101.5 shows as "101.5" and 2 shows as "2", always with a point as
            // the decimal separator.
            string sHead = rHead.ToString("0.##", CultureInfo.InvariantCulture), sDepth = rDepth.ToString("0.##", CultureInfo.InvariantCulture);
            // Label choices not matched below leave Label unset.
            switch (nNodeLabel)
            {
                case ProfileNodeLabelField.ID: pPoint.Label = pNode.AssetId; break;
                case ProfileNodeLabelField.Head: pPoint.Label = sHead; break;
                case ProfileNodeLabelField.Depth: pPoint.Label = sDepth; break;
                case ProfileNodeLabelField.MaxDepthTime: pPoint.Label = pNode.MaxDepthTime; break;
                case ProfileNodeLabelField.All:
                    // Empty parts, such as an empty MaxDepthTime, are left out of the joined
                    // lines.
                    pPoint.Label = string.Join(Environment.NewLine, new[] { pNode.AssetId, "Head: " + sHead, "Depth: " + sDepth, pNode.MaxDepthTime }.Where(p => !string.IsNullOrEmpty(p)));
                    break;
            }
            return pPoint;
        }

        /// <summary>
        /// One line per chosen caption (the captions of the form's link label list).
        /// </summary>
        private string GetLinkLabel(LinkProfileData pLink, string[] pFields, bool bWorstCase)
        {
            List<string> pLines = new List<string>();
            foreach (string sField in pFields)
            {
                double? rValue = null;
                // Captions must match exactly, case included; an unknown caption adds no line.
                switch (sField)
                {
                    // The ID line carries no caption prefix.
                    case "ID": pLines.Add(pLink.AssetId); continue;
                    // The first four captions read the output series through GetResult; the rest
                    // use stored link values.
                    case "d/D": rValue = GetResult(pLink.OutputResult, "d/D", bWorstCase); break;
                    case "q/Q": rValue = GetResult(pLink.OutputResult, "q/Q", bWorstCase); break;
                    case "Flow": rValue = GetResult(pLink.OutputResult, "Flow", bWorstCase); break;
                    case "Depth": rValue = GetResult(pLink.OutputResult, "Depth", bWorstCase); break;
                    case "Slope": rValue = pLink.Slope; break;
                    case "Diameter": rValue = pLink.Size; break;
                    case "Length": rValue = pLink.Length; break;
                    case "Roughness": rValue = pLink.Roughness; break;
                    case "Max d/D": rValue = pLink.MaxDD; break;
                    case "Max q/Q": rValue = pLink.MaxQQ; break;
                    case "Max Flow": rValue = pLink.MaxFlow; break;
                    case "Max Depth": rValue = pLink.MaxDepth; break;
                    case "Max Capacity": rValue = pLink.MaxCapacity; break;
                    case "Design Capacity": rValue = pLink.DCap; break;
                    case "Remaining Design Capacity": rValue = pLink.RDCap; break;
                    case "Proposed Pipe Size": rValue = pLink.ProposedSize; break;
                    case "Peak Flow": rValue = pLink.PeakFlow; break;
                    case "Peak Depth": rValue = pLink.PeakDepth; break;
                    case "Peak d/D": rValue = pLink.PeakDD; break;
                    case "Peak q/Q": rValue = pLink.PeakQQ; break;
                }
                // A missing value drops the whole line. Example: a Flow of 0.12345 shows as "Flow:
                // 0.123".
                if (rValue.HasValue) pLines.Add(sField + ": " + rValue.Value.ToString("0.###", CultureInfo.InvariantCulture));
            }
            return string.Join(Environment.NewLine, pLines);
        }

        /// <summary>
        /// Samples the options' elevation raster along the straight lines between the path's nodes
        /// (20 samples a link, plus the last node). Ground is left empty when ground display is
        /// off, no elevation layer is named, or the raster is not in the map.
        /// </summary>
        public async Task<bool> PopulateGourndDataPointsAsync()
        {
            GroundPoints = new List<GroundPoint>();
            // Ground is cleared first, so a false return always leaves it empty.
            if (Options == null || !Options.ShowProfileGround.GetValueOrDefault() || string.IsNullOrEmpty(Options.ElevationLayer)) return false;
            // Needs the node points from PopulateDataPoints; fewer than two leave no line to
            // sample.
            if (NodePoints == null || NodePoints.Count < 2 || MapView.Active?.Map == null) return false;
            // The first raster layer found by that name is used.
            RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(Options.ElevationLayer, true).OfType<RasterLayer>().FirstOrDefault();
            if (pRasterLayer == null) return false;
            List<GroundPoint> pPoints = new List<GroundPoint>();
            // Raster access in ArcGIS Pro has to run on its main CIM thread, so the sampling runs
            // inside QueuedTask.Run.
            await QueuedTask.Run(() =>
            {
                Raster pRaster = pRasterLayer.GetRaster();
                if (pRaster == null) return;
                double rWidth = pRaster.GetWidth(), rHeight = pRaster.GetHeight();
                const int nSegCount = 20;
                for (int i = 1; i < NodePoints.Count; i++)
                {
                    NodeDataPoint pFrom = NodePoints[i - 1], pTo = NodePoints[i];
                    // Each link is sampled at t = 0, 0.05, up to 0.95, and only the last link also
                    // at 1, so each shared node is sampled once. Example: three node points give
                    // 20 + 21 = 41 samples.
                    int nLast = i == NodePoints.Count - 1 ? nSegCount : nSegCount - 1;
                    for (int j = 0; j <= nLast; j++)
                    {
                        double t = (double)j / nSegCount;
                        double rX = pFrom.X + t * (pTo.X - pFrom.X), rY = pFrom.Y + t * (pTo.Y - pFrom.Y);
                        // The point takes the node X and Y as they are, with no spatial reference
                        // set.
                        MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rX, rY);
                        pPoints.Add(new GroundPoint
                        {
                            Distance = pFrom.Distance + t * (pTo.Distance - pFrom.Distance),
                            Elevation = GISTools.GetPointElevation(pRaster, pPt, rWidth, rHeight),
                            X = rX,
                            Y = rY
                        });
                    }
                }
            });
            // The list is only published after the task ends. A null raster gives an empty list
            // and false.
            GroundPoints = pPoints;
            return pPoints.Count > 0;
        }

        /// <summary>
        /// Places the scored defects of each link's active inspections on the link's invert, at
        /// the defect's distance along the link (clamped to the link).
        /// </summary>
        public void PopulateLinkDefectDataPoints()
        {
            DefectPoints = new List<LinkDefectPoint>();
            // Needs LinkPoints from PopulateDataPoints. DefectPoints is cleared before any check,
            // so a disabled option leaves no defects.
            if (Options == null || !Options.ShowProfileDefects.GetValueOrDefault() || LinkData == null || LinkPoints == null) return;
            Dictionary<string, List<Inspection>> pInspections = AssetService.GetInstance().GetPipeInspectionDictionary(true);
            if (pInspections == null) return;
            foreach (LinkProfileData pLink in LinkData)
            {
                if (pLink.AssetId == null || !pInspections.TryGetValue(pLink.AssetId, out List<Inspection> pList) || pList == null) continue;
                List<LinkDataPoint> pEnds = LinkPoints.Where(p => p.AssetId == pLink.AssetId).ToList();
                // A link with no drawn points, such as one not on the laid-out path, gets no
                // defects. A link drawn twice uses its first pass.
                if (pEnds.Count < 2) continue;
                LinkDataPoint pUp = pEnds[0], pDown = pEnds[1];
                // rLength is the drawn length, which differs from pLink.Length when that length is
                // zero.
                double rLength = pDown.Distance - pUp.Distance;
                foreach (Inspection pInspection in pList)
                {
                    foreach (Condition pCondition in pInspection.Conditions ?? new List<Condition>())
                    {
                        DefectCodeType nType = Condition.GetPACPDefectType(pCondition.Code);
                        // Codes with no PACP defect type are not drawn.
                        if (nType == DefectCodeType.Undefined) continue;
                        // Example: a defect at 10 on a link of length 40 gives t 0.25, and one at
                        // 50 clamps to 1. A zero length puts every defect at the entry end.
                        double t = pLink.Length > 0 ? Math.Max(0, Math.Min(1, pCondition.Distance / pLink.Length)) : 0;
                        DefectPoints.Add(new LinkDefectPoint
                        {
                            Defect = pCondition.Code,
                            Category = nType,
                            Score = pCondition.Score,
                            Distance = pUp.Distance + t * rLength,
                            Elevation = pUp.ConduitLowerElevation + t * (pDown.ConduitLowerElevation - pUp.ConduitLowerElevation)
                        });
                    }
                }
            }
        }
    }
}
