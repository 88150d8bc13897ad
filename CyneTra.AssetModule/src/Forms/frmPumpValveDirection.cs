/*
 * InitAsync first reads every node layer's point features into one dictionary keyed by asset ID.
 * Only after that does it walk each link layer, because GetStatus compares line ends against those
 * points. CheckLinksAsync appends one record per link feature to m_pRecords, the list the grid
 * shows. FixReversedAsync then flips the records marked reversed before the grid and summary are
 * set, so the counts reflect the fix.
 */
#nullable disable
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Checks that each pump (and, in a water twin, each valve) is drawn from its from node to its
    /// to node: a line whose first vertex lies nearer its to node and whose last vertex lies
    /// nearer its from node is reversed. The ID and from/to node fields are the layer mapping's,
    /// or the native digital twin's AssetID, FromNodeId and ToNodeId. With bFix the reversed
    /// lines are flipped in one edit operation. The result lists every checked asset with its
    /// status.
    /// </summary>
    public partial class frmPumpValveDirection : Form
    {
        /// <summary>
        /// The public properties are what the grid shows. ObjectID, Layer and Shape are fields,
        /// which the grid does not show as columns, and FixReversedAsync uses them to edit the
        /// feature. Status is one of "No line", "Node not found", "Reversed", "OK" or "Fixed".
        /// </summary>
        public class DirectionRecord
        {
            public string AssetType { get; set; }
            public string AssetID { get; set; }
            public string FromNode { get; set; }
            public string ToNode { get; set; }
            public string Status { get; set; }
            internal long ObjectID;
            internal FeatureLayer Layer;
            internal Polyline Shape;
        }

        /// <summary>
        /// Replaced on each InitAsync; CheckLinksAsync appends to it from inside QueuedTask.Run.
        /// </summary>
        private List<DirectionRecord> m_pRecords = new List<DirectionRecord>();

        public frmPumpValveDirection()
        {
            InitializeComponent();
        }

        public async Task<bool> InitAsync(bool bFix)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            bool bWater = pRegInfo.IsWater();
            // Pairs of the display name and the asset type code that selects the mapping and the
            // layer.
            var pLinkTypes = bWater
                ? new List<(string, int)> { ("Pump", (int)WaterAssetType.Pump), ("Valve", (int)WaterAssetType.Valve) }
                : new List<(string, int)> { ("Pump", (int)SewerAssetType.Pump) };
            var pNodeTypes = bWater
                ? new[] { (int)WaterAssetType.Junction, (int)WaterAssetType.Tank, (int)WaterAssetType.Reservoir }
                : new[] { (int)SewerAssetType.Junction, (int)SewerAssetType.Outfall, (int)SewerAssetType.Divider, (int)SewerAssetType.Storage };

            // One dictionary serves all node types, so an ID repeated in a later layer overwrites
            // the earlier point.
            var pNodes = new Dictionary<string, MapPoint>();
            foreach (int nType in pNodeTypes)
                await ReadNodesAsync(pRegInfo.LayerMappingInfo(nType), AssetModule.GetAssetLayer(nType), pNodes);

            m_pRecords = new List<DirectionRecord>();
            foreach (var (sName, nType) in pLinkTypes)
                await CheckLinksAsync(sName, pRegInfo.LayerMappingInfo(nType), AssetModule.GetAssetLayer(nType), pNodes);

            // Also reached when link layers exist but lack an ID, from or to field, since such
            // layers add no records.
            if (m_pRecords.Count < 1)
            {
                ServiceModule.ShowMsg("No " + (bWater ? "pumps or valves" : "pumps") + " were found.", MessageCategory.Warning);
                return false;
            }

            // Runs before the grid is bound, so a successful fix shows "Fixed" and leaves 0
            // reversed in the summary.
            if (bFix) await FixReversedAsync();

            Text = bFix ? "Fix Pump/Valve Directions" : "Verify Pump/Valve Directions";
            grid.DataSource = m_pRecords;
            int nReversed = m_pRecords.Count(p => p.Status == "Reversed");
            int nFixed = m_pRecords.Count(p => p.Status == "Fixed");
            lblSummary.Text = $"{m_pRecords.Count} checked, {nReversed} reversed, {nFixed} fixed.";
            return true;
        }

        private static async Task ReadNodesAsync(CyneTra.Core.Info.LayerMappingInfo pMapping, FeatureLayer pLayer, Dictionary<string, MapPoint> pNodes)
        {
            if (pLayer == null || pMapping == null) return;
            await QueuedTask.Run(() =>
            {
                using var pCursor = pLayer.Search();
                int nID = FindField(pCursor, pMapping.IDField, "AssetID");
                // Without an ID field the layer adds no nodes. Features that are not points are
                // skipped below.
                if (nID < 0) return;
                while (pCursor.MoveNext())
                {
                    using var pRow = (Feature)pCursor.Current;
                    string sID = pRow[nID].DBObj2Str();
                    if (!string.IsNullOrEmpty(sID) && pRow.GetShape() is MapPoint pPoint) pNodes[sID] = pPoint;
                }
            });
        }

        private async Task CheckLinksAsync(string sType, CyneTra.Core.Info.LayerMappingInfo pMapping, FeatureLayer pLayer, Dictionary<string, MapPoint> pNodes)
        {
            if (pLayer == null || pMapping == null) return;
            await QueuedTask.Run(() =>
            {
                using var pCursor = pLayer.Search();
                int nID = FindField(pCursor, pMapping.IDField, "AssetID");
                int nFrom = FindField(pCursor, pMapping.FromIDField, "FromNodeId");
                int nTo = FindField(pCursor, pMapping.ToIDField, "ToNodeId");
                // A layer lacking any of the three fields is skipped whole, with no record or
                // message.
                if (nID < 0 || nFrom < 0 || nTo < 0) return;
                while (pCursor.MoveNext())
                {
                    using var pRow = (Feature)pCursor.Current;
                    var pRec = new DirectionRecord
                    {
                        AssetType = sType,
                        AssetID = pRow[nID].DBObj2Str(),
                        FromNode = pRow[nFrom].DBObj2Str(),
                        ToNode = pRow[nTo].DBObj2Str(),
                        ObjectID = pRow.GetObjectID(),
                        Layer = pLayer,
                        Shape = pRow.GetShape() as Polyline
                    };
                    pRec.Status = GetStatus(pRec, pNodes);
                    m_pRecords.Add(pRec);
                }
            });
        }

        /// <summary>
        /// The mapped field, or the native digital twin's own field when the mapping names none
        /// the layer has.
        /// </summary>
        private static int FindField(RowCursor pCursor, string sMapped, string sNative)
        {
            // Returns -1 when the layer has neither field.
            int nIndex = string.IsNullOrEmpty(sMapped) ? -1 : pCursor.FindField(sMapped);
            return nIndex >= 0 ? nIndex : pCursor.FindField(sNative);
        }

        private static string GetStatus(DirectionRecord pRec, Dictionary<string, MapPoint> pNodes)
        {
            // The shape is checked first; a null from or to ID is looked up as "", which finds no
            // node.
            if (pRec.Shape == null || pRec.Shape.PointCount < 2) return "No line";
            if (!pNodes.TryGetValue(pRec.FromNode ?? "", out MapPoint pFrom) || !pNodes.TryGetValue(pRec.ToNode ?? "", out MapPoint pTo))
                return "Node not found";
            MapPoint pStart = pRec.Shape.Points.First();
            MapPoint pEnd = pRec.Shape.Points.Last();
            // Only the first and last vertices count. With from node at (0,0), to node at (10,0)
            // and a line running (10,0) to (0,0), forward = 10 + 10 = 20 and backward = 0 + 0 = 0,
            // giving "Reversed". A tie gives "OK".
            double rForward = Distance(pStart, pFrom) + Distance(pEnd, pTo);
            double rBackward = Distance(pStart, pTo) + Distance(pEnd, pFrom);
            return rBackward < rForward ? "Reversed" : "OK";
        }

        /// <summary>
        /// Planar distance on X and Y only; Z is ignored.
        /// </summary>
        private static double Distance(MapPoint a, MapPoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        private async Task FixReversedAsync()
        {
            var pReversed = m_pRecords.Where(p => p.Status == "Reversed").ToList();
            if (pReversed.Count < 1) return;
            bool bOK = await QueuedTask.Run(() =>
            {
                // All flips share one edit operation, so one undo restores them together. If
                // Execute returns false, every record keeps "Reversed" and an error is shown.
                var pEditOp = new EditOperation { Name = "Fix pump/valve directions" };
                foreach (var pRec in pReversed)
                    pEditOp.Modify(pRec.Layer, pRec.ObjectID, GeometryEngine.Instance.ReverseOrientation(pRec.Shape));
                return pEditOp.Execute();
            });
            if (bOK) pReversed.ForEach(p => p.Status = "Fixed");
            else ServiceModule.ShowMsg("Could not flip the reversed pump/valve lines.", MessageCategory.Error);
        }
    }
}
