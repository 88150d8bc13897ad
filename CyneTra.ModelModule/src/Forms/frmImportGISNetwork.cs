/*
 * Init checks that a water model is loaded and lists the map's polyline feature layers. Choosing a
 * layer refills the three field lists. Import reads every polyline feature on the ArcGIS worker
 * thread into GisPipe records. Back on the UI thread, AddToModel merges those records into the
 * water model held by ModelService by adding to its Junctions and Pipes lists in place. The form
 * stays open after an import, so several layers can be imported in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Builds water network links from a GIS pipe layer: each polyline becomes a pipe (its ID,
    /// diameter and roughness from the chosen fields, its length from the geometry), and its two
    /// ends become junctions, an end within the snap distance of an existing junction joining it.
    /// The pipes and junctions are added to the loaded water model.
    /// </summary>
    public partial class frmImportGISNetwork : Form
    {
        /// <summary>
        /// Carries one feature's data from the cursor to AddToModel. A null Diameter or Roughness
        /// means no field was chosen or the value did not parse.
        /// </summary>
        internal sealed class GisPipe
        {
            public string ID;
            public List<(double X, double Y)> Points;
            public double? Diameter;
            public double? Roughness;
        }

        /// <summary>
        /// Set after any completed import, even one that added nothing; the caller reads it once
        /// the form closes.
        /// </summary>
        public bool m_bOK = false;

        public frmImportGISNetwork()
        {
            InitializeComponent();
        }

        /// <summary>
        /// False means a warning was shown and the form should not be opened.
        /// </summary>
        public bool Init()
        {
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            cmbPipeLayer.Items.Clear();
            var pMap = MapView.Active?.Map;
            if (pMap != null)
                foreach (var pLayer in pMap.GetLayersAsFlattenedList().OfType<FeatureLayer>())
                    if (pLayer.ShapeType == esriGeometryType.esriGeometryPolyline) cmbPipeLayer.Items.Add(pLayer.Name);
            if (cmbPipeLayer.Items.Count < 1)
            {
                ServiceModule.ShowMsg("The map has no line layer of pipes.", MessageCategory.Warning);
                return false;
            }
            // Setting the index raises SelectedIndexChanged, which fills the field lists for this
            // layer.
            cmbPipeLayer.SelectedIndex = 0;
            // In the layer's coordinate units, since AddToModel measures plain X/Y distances.
            txtSnapDistance.Text = "1";
            return true;
        }

        private FeatureLayer GetPipeLayer() =>
            MapView.Active?.Map?.FindLayers(cmbPipeLayer.Text, true).OfType<FeatureLayer>().FirstOrDefault();

        /// <summary>
        /// Field names are read on the worker thread. Each list gets a blank first entry, selected
        /// by default, meaning that field is not used.
        /// </summary>
        private async void cmbPipeLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            var pLayer = GetPipeLayer();
            var pFields = pLayer == null ? new List<string>() : await QueuedTask.Run(() => pLayer.GetFieldDescriptions().Select(f => f.Name).ToList());
            foreach (var pCombo in new[] { cmbIDField, cmbDiameterField, cmbRoughnessField })
            {
                pCombo.Items.Clear();
                pCombo.Items.Add("");
                foreach (string sField in pFields) pCombo.Items.Add(sField);
                pCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Adds the pipes and their end junctions to the model; returns the numbers of junctions
        /// and pipes added. A pipe whose ID the model already holds, or with fewer than two
        /// points, is skipped.
        /// </summary>
        internal static (int Junctions, int Pipes, int Skipped) AddToModel(WaterModelInfo pModel, IEnumerable<GisPipe> pPipes, double rSnap)
        {
            // Null lists are created so that new items have somewhere to go.
            pModel.Junctions ??= new List<Junction>();
            pModel.Pipes ??= new List<Pipe>();
            // New junction IDs must also avoid tank and reservoir IDs, but snapping considers
            // junctions only.
            var pNodeIDs = new HashSet<string>(pModel.Junctions.Select(j => j.AssetId)
                .Concat(pModel.Tanks?.Select(t => t.AssetId) ?? Enumerable.Empty<string>())
                .Concat(pModel.Reservoirs?.Select(r => r.AssetId) ?? Enumerable.Empty<string>()));
            var pPipeIDs = new HashSet<string>(pModel.Pipes.Select(p => p.AssetId));
            int nJunctions = 0, nPipes = 0, nSkipped = 0, nNextJunction = 1, nNextPipe = 1;

            // Returns the nearest junction within rSnap, with ties going to the earliest in the
            // list. Junctions added earlier in this call count too, so pipes sharing an end
            // connect. For example, a junction at (0,0) and an end at (0.6,0.8) are 1 apart, so
            // they join when rSnap is 1. With no match, the default tuple's null j leads to a new
            // junction.
            string GetNode(double rX, double rY)
            {
                var pNear = pModel.Junctions.Select(j => (j, d: Math.Sqrt((j.X - rX) * (j.X - rX) + (j.Y - rY) * (j.Y - rY))))
                    .Where(p => p.d <= rSnap).OrderBy(p => p.d).FirstOrDefault().j;
                if (pNear != null) return pNear.AssetId;
                string sID;
                // Skips taken names: if J1 and J2 exist, this yields J3. The counter only moves
                // forward within one call.
                do { sID = "J" + nNextJunction++; } while (pNodeIDs.Contains(sID));
                pNodeIDs.Add(sID);
                pModel.Junctions.Add(new Junction { AssetId = sID, X = rX, Y = rY });
                nJunctions++;
                return sID;
            }

            foreach (var pGis in pPipes)
            {
                // Trimmed, so an ID of only spaces gets a generated P name.
                string sID = pGis.ID?.Trim();
                // Because each accepted ID is added to pPipeIDs, a repeated ID later in the same
                // input is skipped too.
                if (pGis.Points == null || pGis.Points.Count < 2 || (!string.IsNullOrEmpty(sID) && pPipeIDs.Contains(sID))) { nSkipped++; continue; }
                if (string.IsNullOrEmpty(sID))
                    do { sID = "P" + nNextPipe++; } while (pPipeIDs.Contains(sID));
                pPipeIDs.Add(sID);

                var pFirst = pGis.Points[0];
                var pLast = pGis.Points[pGis.Points.Count - 1];
                double rLength = 0;
                // Sums the segment lengths; for example, (0,0)-(3,4)-(3,10) gives 5 + 6 = 11.
                for (int i = 1; i < pGis.Points.Count; i++)
                    rLength += Math.Sqrt(Math.Pow(pGis.Points[i].X - pGis.Points[i - 1].X, 2) + Math.Pow(pGis.Points[i].Y - pGis.Points[i - 1].Y, 2));

                // The From node is resolved first. If the two ends lie within rSnap of each other,
                // the To end snaps to the junction just created, so both ends name the same node.
                // Points keeps only interior vertices, with Z set to 0, because the ends are
                // nodes.
                var pPipe = new Pipe
                {
                    AssetId = sID,
                    FromNodeId = GetNode(pFirst.X, pFirst.Y),
                    ToNodeId = GetNode(pLast.X, pLast.Y),
                    Length = (float)Math.Round(rLength, 2),
                    Points = pGis.Points.Skip(1).Take(pGis.Points.Count - 2).Select(p => new Vertix(p.X, p.Y, 0)).ToList(),
                };
                // The comparison is false for null or non-positive values, so the pipe keeps its
                // default.
                if (pGis.Diameter > 0) pPipe.Diameter = (float)pGis.Diameter.Value;
                if (pGis.Roughness > 0) pPipe.Roughness = (float)pGis.Roughness.Value;
                pModel.Pipes.Add(pPipe);
                nPipes++;
            }
            return (nJunctions, nPipes, nSkipped);
        }

        private static double? ReadNumber(Feature pFeature, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return null;
            // The value is turned into an invariant string and parsed the same way, so a double
            // 0.5 reads back as 0.5 whatever the UI culture. DBNull gives an empty string and so
            // null.
            return double.TryParse(Convert.ToString(pFeature[sField], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : (double?)null;
        }

        private async void btnImport_Click(object sender, EventArgs e)
        {
            var pLayer = GetPipeLayer();
            if (pLayer == null) return;
            // Zero is accepted; then only ends at exactly the same point join.
            if (!GridValues.TryParseCell(txtSnapDistance.Text, out float rSnap) || rSnap < 0)
            {
                ServiceModule.ShowMsg("The snap distance must be a number that is not negative.", MessageCategory.Warning);
                return;
            }
            // Read on the UI thread before the worker starts, because the controls are not touched
            // inside QueuedTask.
            string sIDField = cmbIDField.Text, sDiameterField = cmbDiameterField.Text, sRoughnessField = cmbRoughnessField.Text;

            btnImport.Enabled = false;
            try
            {
                var pPipes = await QueuedTask.Run(() =>
                {
                    var pList = new List<GisPipe>();
                    using RowCursor pCursor = pLayer.Search();
                    while (pCursor.MoveNext())
                    {
                        // Non-feature rows and non-polyline shapes are passed over without being
                        // counted as skipped.
                        if (pCursor.Current is not Feature pFeature || pFeature.GetShape() is not Polyline pLine) continue;
                        pList.Add(new GisPipe
                        {
                            ID = string.IsNullOrEmpty(sIDField) ? null : Convert.ToString(pFeature[sIDField]),
                            Points = pLine.Points.Select(p => (p.X, p.Y)).ToList(),
                            Diameter = ReadNumber(pFeature, sDiameterField),
                            Roughness = ReadNumber(pFeature, sRoughnessField),
                        });
                    }
                    return pList;
                });

                // Runs after the await, on the UI thread, and modifies the shared model directly.
                var (nJunctions, nPipes, nSkipped) = AddToModel(ModelService.GetInstance().ModelInfo, pPipes, rSnap);
                if (nPipes > 0) AssetService.GetInstance().IsDigitalTwinDirty = true;
                Logger.AddLog(LogArea.Network, LogAction.Create, "GIS Network", cmbPipeLayer.Text, $"Import {nPipes} pipes and {nJunctions} junctions.");
                ServiceModule.ShowMsg($"{nPipes} pipes and {nJunctions} junctions were added; {nSkipped} features were skipped.", MessageCategory.Info);
                m_bOK = true;
            }
            finally
            {
                // Re-enabled even if reading or merging throws.
                btnImport.Enabled = true;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
