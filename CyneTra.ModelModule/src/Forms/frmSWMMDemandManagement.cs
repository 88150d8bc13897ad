/*
 * Init must run first: it sets the shared settings object, lists the active map's point layers and
 * fills the field lists from the chosen layer, and the change handler only refills the fields once
 * that object exists. The Allocate click then reads every meter feature on the queued task and
 * hands the plain tuples to AllocateToJunctions. It writes each junction's sum into its FLOW dry
 * weather flow entry and saves the dialog values back into the settings. The settings are saved
 * only after an allocation completes, so cancelling or failing input leaves them unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule.DemandManagement
{
    /// <summary>
    /// Sewer counterpart of the water demand allocation: reads the water use of each meter of a
    /// point layer, scales it by the conversion factor, and loads it as the dry weather flow of a
    /// sewer junction: the junction the meter names in its junction ID field, or else the nearest
    /// junction within the search distance. The meter settings are kept in the project's demand
    /// management settings.
    /// </summary>
    public partial class frmSWMMDemandManagement : Form
    {
        private DemandManagementInfo m_pInfo;
        /// <summary>
        /// Set to true only after an allocation has run through, so the caller can tell whether the
        /// model was changed.
        /// </summary>
        public bool m_bOK = false;

        public frmSWMMDemandManagement()
        {
            InitializeComponent();
        }

        public async Task<bool> Init(DemandManagementInfo pInfo)
        {
            if (pInfo == null) return false;
            if (ModelService.GetInstance().SWMMModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            // Stored before the combo is filled, because setting the selected index below fires
            // the change handler, and that handler does nothing while this is null.
            m_pInfo = pInfo;

            cmbMeterLayer.Items.Clear();
            var pMap = MapView.Active?.Map;
            if (pMap != null)
                foreach (var pLayer in pMap.GetLayersAsFlattenedList().OfType<FeatureLayer>())
                    if (pLayer.ShapeType == esriGeometryType.esriGeometryPoint) cmbMeterLayer.Items.Add(pLayer.Name);
            if (cmbMeterLayer.Items.Count < 1)
            {
                ServiceModule.ShowMsg("The map has no point layer of meters.", MessageCategory.Warning);
                return false;
            }
            int nIndex = cmbMeterLayer.Items.IndexOf(pInfo.MeterLayer ?? "");
            // A saved layer name that is no longer in the map falls back to the first point layer.
            cmbMeterLayer.SelectedIndex = nIndex >= 0 ? nIndex : 0;
            await PopulateFieldsAsync();

            // A stored factor of zero or less is shown as 1.
            txtFactor.Text = (pInfo.UnitConversionFactor > 0 ? pInfo.UnitConversionFactor : 1).ToString(CultureInfo.CurrentCulture);
            txtSearchDistance.Text = pInfo.SearchDistance.ToString(CultureInfo.CurrentCulture);
            return true;
        }

        /// <summary>
        /// Looks the layer up by the name shown in the combo, so with two layers of the same name
        /// the first feature layer found is used.
        /// </summary>
        private FeatureLayer GetMeterLayer() =>
            MapView.Active?.Map?.FindLayers(cmbMeterLayer.Text, true).OfType<FeatureLayer>().FirstOrDefault();

        private async Task PopulateFieldsAsync()
        {
            var pLayer = GetMeterLayer();
            // Field descriptions are read on the queued task; with no layer found, both field
            // lists end up empty.
            var pFields = pLayer == null ? new List<string>() : await QueuedTask.Run(() => pLayer.GetFieldDescriptions().Select(f => f.Name).ToList());
            cmbDemandField.Items.Clear();
            cmbJunctionIDField.Items.Clear();
            // The blank first entry means no junction ID field. Math.Max below falls back to it
            // when the saved field is missing, while the demand list falls back to its first
            // field.
            cmbJunctionIDField.Items.Add("");
            foreach (string sField in pFields)
            {
                cmbDemandField.Items.Add(sField);
                cmbJunctionIDField.Items.Add(sField);
            }
            cmbDemandField.SelectedIndex = Math.Max(0, cmbDemandField.Items.IndexOf(m_pInfo.MeterDemandField ?? ""));
            cmbJunctionIDField.SelectedIndex = Math.Max(0, cmbJunctionIDField.Items.IndexOf(m_pInfo.MeterJunctionIDField ?? ""));
        }

        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_pInfo != null) await PopulateFieldsAsync();
        }

        /// <summary>
        /// Sums the meters' scaled demands by junction. Meters whose demand is not a number, and
        /// meters with no junction named and none within the distance, are counted as skipped.
        /// </summary>
        internal static Dictionary<string, double> AllocateToJunctions(
            IEnumerable<(double X, double Y, double Demand, string JunctionID)> pMeters,
            IList<Core.SWMM.Junction> pJunctions, double rFactor, double rSearchDistance, out int nSkipped)
        {
            nSkipped = 0;
            var pSums = new Dictionary<string, double>();
            // Junctions with a blank ID cannot be matched by name; when IDs repeat, the first
            // junction keeps the key.
            var pByID = pJunctions.Where(j => !string.IsNullOrEmpty(j.AssetId)).GroupBy(j => j.AssetId).ToDictionary(g => g.Key, g => g.First());
            foreach (var pMeter in pMeters)
            {
                string sJunction = null;
                // The trimmed ID must match exactly. An ID that matches no junction is not skipped
                // but falls through to the distance search.
                if (!string.IsNullOrWhiteSpace(pMeter.JunctionID) && pByID.ContainsKey(pMeter.JunctionID.Trim()))
                    sJunction = pMeter.JunctionID.Trim();
                else
                {
                    double rBest = double.MaxValue;
                    foreach (var pJunction in pJunctions)
                    {
                        double dx = pJunction.X - pMeter.X, dy = pJunction.Y - pMeter.Y, rDist = Math.Sqrt(dx * dx + dy * dy);
                        // The distance is plain planar distance in the coordinates' units, and the
                        // strict < keeps the first of two equally near junctions. Example: with a
                        // distance of 10 and junctions at 4 and 6, the one at 4 wins; with both at
                        // 12, none is chosen and the meter is skipped.
                        if (rDist <= rSearchDistance && rDist < rBest) { rBest = rDist; sJunction = pJunction.AssetId; }
                    }
                }
                if (sJunction == null || double.IsNaN(pMeter.Demand)) { nSkipped++; continue; }
                pSums.TryGetValue(sJunction, out double rSum);
                // A missing key reads as 0, so sums accumulate. Example: demands 2.5 and 1.0 with
                // factor 0.8 at one junction give 2.0 + 0.8 = 2.8.
                pSums[sJunction] = rSum + pMeter.Demand * rFactor;
            }
            return pSums;
        }

        private async void btnAllocate_Click(object sender, EventArgs e)
        {
            var pLayer = GetMeterLayer();
            string sDemandField = cmbDemandField.Text, sJunctionField = cmbJunctionIDField.Text;
            if (pLayer == null || string.IsNullOrEmpty(sDemandField))
            {
                ServiceModule.ShowMsg("Please choose the meter layer and its demand field.", MessageCategory.Warning);
                return;
            }
            // A search distance of 0 still matches meters by junction ID, and by distance only
            // meters lying exactly on a junction.
            if (!GridValues.TryParseCell(txtFactor.Text, out float rFactor) || rFactor <= 0 ||
                !GridValues.TryParseCell(txtSearchDistance.Text, out float rDistance) || rDistance < 0)
            {
                ServiceModule.ShowMsg("The conversion factor must be above zero and the search distance not negative.", MessageCategory.Warning);
                return;
            }

            var pModel = ModelService.GetInstance().SWMMModelInfo;
            // Disabled while the run is awaited so a second click cannot start another run; the
            // finally block turns it back on even if the run throws.
            btnAllocate.Enabled = false;
            try
            {
                var pMeters = await QueuedTask.Run(() =>
                {
                    var pList = new List<(double, double, double, string)>();
                    using RowCursor pCursor = pLayer.Search();
                    while (pCursor.MoveNext())
                    {
                        // Rows without a point shape are dropped here and are not counted as
                        // skipped.
                        if (pCursor.Current is not Feature pFeature || pFeature.GetShape() is not MapPoint pPoint) continue;
                        // A null or non-numeric value parses to NaN, which AllocateToJunctions
                        // counts as skipped.
                        double rDemand = double.TryParse(Convert.ToString(pFeature[sDemandField], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : double.NaN;
                        // A blank field choice gives null IDs, so every meter goes to the distance
                        // search.
                        string sJunction = string.IsNullOrEmpty(sJunctionField) ? null : Convert.ToString(pFeature[sJunctionField]);
                        pList.Add((pPoint.X, pPoint.Y, rDemand, sJunction));
                    }
                    return pList;
                });

                var pSums = AllocateToJunctions(pMeters, pModel.Junctions ?? new List<Core.SWMM.Junction>(), rFactor, rDistance, out int nSkipped);
                foreach (var pJunction in pModel.Junctions ?? new List<Core.SWMM.Junction>())
                {
                    // Junctions that got no meters keep their current dry weather flow.
                    if (!pSums.TryGetValue(pJunction.AssetId, out double rFlow)) continue;
                    pJunction.Inflows ??= new Inflow();
                    pJunction.Inflows.DWFs ??= new List<DWF>();
                    // An existing entry whose Pollut is FLOW is reused, and only its Base is
                    // overwritten, rounded to six decimals. Otherwise a new DWF is appended.
                    var pDWF = pJunction.Inflows.DWFs.FirstOrDefault(d => d.Pollut == "FLOW");
                    if (pDWF == null) pJunction.Inflows.DWFs.Add(pDWF = new DWF());
                    pDWF.Base = Math.Round(rFlow, 6);
                }

                m_pInfo.MeterLayer = cmbMeterLayer.Text;
                m_pInfo.MeterDemandField = sDemandField;
                m_pInfo.MeterJunctionIDField = sJunctionField;
                m_pInfo.UnitConversionFactor = rFactor;
                m_pInfo.SearchDistance = rDistance;
                AssetService.GetInstance().SaveDemandManagementInfo(m_pInfo);
                // The digital twin is marked changed only when at least one junction received
                // flow.
                if (pSums.Count > 0) AssetService.GetInstance().IsDigitalTwinDirty = true;
                Logger.AddLog(LogArea.Model, LogAction.Edit, "Demand Management", "", $"Allocate dry weather flow to {pSums.Count} junctions.");
                ServiceModule.ShowMsg($"Dry weather flow was allocated to {pSums.Count} junctions; {nSkipped} meters were skipped.", MessageCategory.Info);
                m_bOK = true;
            }
            finally
            {
                btnAllocate.Enabled = true;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
