#nullable disable
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Break history: assigns each break record of a point layer to the nearest pipe within the
    /// search distance and writes every pipe's number of breaks to a numeric field of the pipe
    /// layer (0 for pipes without breaks), in one edit operation.
    /// </summary>
    public partial class frmGeoBreakHistory : Form
    {
        private FeatureLayer m_pPipeLayer = null;

        public frmGeoBreakHistory()
        {
            InitializeComponent();
        }

        public async Task<bool> InitAsync()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sPipeLayer = pRegInfo?.GetPipeLayerMappingInfo()?.LayerName;
            if (MapView.Active?.Map == null || string.IsNullOrEmpty(sPipeLayer))
            {
                ServiceModule.ShowMsg("Pipe layer is not set up.", MessageCategory.Warning);
                return false;
            }

            m_pPipeLayer = MapView.Active.Map.FindLayers(sPipeLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (m_pPipeLayer == null)
            {
                ServiceModule.ShowMsg("Could not find pipe layer " + sPipeLayer + ".", MessageCategory.Warning);
                return false;
            }

            var pPointLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>()
                .Where(p => p.ShapeType == esriGeometryType.esriGeometryPoint).Select(p => p.Name).ToList();
            if (pPointLayers.Count < 1)
            {
                ServiceModule.ShowMsg("The map has no point layer of break records.", MessageCategory.Warning);
                return false;
            }

            var pFields = await QueuedTask.Run(() => m_pPipeLayer.GetFeatureClass().GetDefinition().GetFields()
                .Where(f => f.FieldType == FieldType.SmallInteger || f.FieldType == FieldType.Integer || f.FieldType == FieldType.Double || f.FieldType == FieldType.Single)
                .Select(f => f.Name).ToList());
            if (pFields.Count < 1)
            {
                ServiceModule.ShowMsg("The pipe layer has no numeric field to hold the break counts.", MessageCategory.Warning);
                return false;
            }

            cmbBreakLayer.Items.AddRange(pPointLayers.ToArray());
            cmbBreakLayer.SelectedIndex = 0;
            cmbField.Items.AddRange(pFields.ToArray());
            cmbField.SelectedIndex = 0;
            txtDistance.Text = "10";
            return true;
        }

        private async void btnOK_Click(object sender, EventArgs e)
        {
            if (!double.TryParse(txtDistance.Text, out double rDistance) || rDistance <= 0)
            {
                MessageBox.Show("Please enter a positive search distance.", Text);
                return;
            }

            UseWaitCursor = true;
            try
            {
                if (await AssignBreaksAsync(cmbBreakLayer.Text, rDistance, cmbField.Text) == null) return;
                DialogResult = DialogResult.OK;
                Close();
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Counts the breaks of the layer on their nearest pipe within rDistance and writes every
        /// pipe's count to sField. Returns the number of breaks and of assigned breaks, or null
        /// when the layer is missing or the counts could not be written.
        /// </summary>
        public async Task<(int Breaks, int Assigned)?> AssignBreaksAsync(string sBreakLayer, double rDistance, string sField)
        {
            var pBreakLayer = MapView.Active.Map.FindLayers(sBreakLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pBreakLayer == null || string.IsNullOrEmpty(sField)) return null;

            var (nBreaks, nAssigned, bOK) = await QueuedTask.Run(() =>
            {
                var pPipes = new List<(long OID, Geometry Shape)>();
                using (var pCursor = m_pPipeLayer.Search())
                    while (pCursor.MoveNext())
                        using (var pRow = (Feature)pCursor.Current)
                            pPipes.Add((pRow.GetObjectID(), pRow.GetShape()));

                var pCounts = pPipes.ToDictionary(p => p.OID, p => 0);
                int nTotal = 0, nMatched = 0;
                using (var pCursor = pBreakLayer.Search())
                    while (pCursor.MoveNext())
                    {
                        using var pRow = (Feature)pCursor.Current;
                        if (pRow.GetShape() is not MapPoint pPoint) continue;
                        nTotal++;
                        long nNearest = -1;
                        double rNearest = rDistance;
                        foreach (var pPipe in pPipes)
                        {
                            if (pPipe.Shape == null) continue;
                            double d = GeometryEngine.Instance.Distance(pPoint, pPipe.Shape);
                            if (d <= rNearest) { rNearest = d; nNearest = pPipe.OID; }
                        }
                        if (nNearest < 0) continue;
                        pCounts[nNearest]++;
                        nMatched++;
                    }

                var pEditOp = new EditOperation { Name = "Break history" };
                foreach (var pair in pCounts)
                    pEditOp.Modify(m_pPipeLayer, pair.Key, new Dictionary<string, object> { [sField] = pair.Value });
                return (nTotal, nMatched, pEditOp.Execute());
            });

            if (!bOK)
            {
                ServiceModule.ShowMsg("Could not write the break counts to field " + sField + ".", MessageCategory.Error);
                return null;
            }
            ServiceModule.ShowMsg($"{nAssigned} of {nBreaks} break(s) assigned to pipes; counts written to {sField}.", MessageCategory.Information);
            return (nBreaks, nAssigned);
        }
    }
}
