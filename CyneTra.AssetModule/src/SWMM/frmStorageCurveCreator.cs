/*
 * A dialog that fills a storage curve with distance/elevation pairs sampled from a raster layer in
 * the active map. Init fills the layer and curve combos and then restores the saved choices from
 * the registration info. The user either traces a polygon on the map or rebuilds one from the
 * curve's stored vertices with Redraw; both set m_pGeometry, which Create reads. Create checks the
 * inputs, saves them, samples elevations on the ArcGIS Pro worker thread, overwrites the curve's
 * values and then sends a modify-curve command to the model service.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Water;
using Curve = CyneTra.Editor.SWMM.Curve;
using CurveType = CyneTra.Editor.SWMM.CurveType;

namespace CyneTra.AssetModule.SWMM
{
    internal partial class frmStorageCurveCreator : Form
    {
        /// <summary>
        /// Holds the registration record that the combos and the point count are read from and
        /// saved to; Init replaces this service default with the record passed in.
        /// </summary>
        AssetRegInfo m_pRegInfo = AssetService.GetInstance().AssetRegInfo;
        /// <summary>
        /// Stays null until a polygon is traced or redrawn, and Create refuses to run while it is
        /// null or has fewer than two points.
        /// </summary>
        Polygon m_pGeometry = null;

        public frmStorageCurveCreator()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The controls are filled before ReadData so that the saved layer and curve names have
        /// items to match against.
        /// </summary>
        public bool Init(AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;

            if (!InitControls()) return false;

            return ReadData();
        }
        private bool InitControls()
        {
            PopulateElevationDataCombo();

            // Only curves with a non-empty id and the Storage type are listed, so Create and
            // Redraw can only look up storage curves through this combo.
            cmbCurve.Items.Clear();
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo != null && pModelInfo.Curves != null)
            {
                foreach (Curve curve in pModelInfo.Curves)
                {
                    string sCurveID = curve.AssetId;
                    if (string.IsNullOrEmpty(sCurveID)) continue;

                    if (curve.Type != CurveType.Storage) continue;

                    cmbCurve.Items.Add(sCurveID);
                }
            }
            if (cmbCurve.Items.Count > 0) cmbCurve.SelectedIndex = 0;

            return true;
        }
        private void PopulateElevationDataCombo()
        {
            // With no active map view, the elevation combo is left as it is rather than cleared.
            if (MapView.Active == null) return;

            IEnumerable<RasterLayer> pRasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbElevationData.Items.Clear();
            foreach (RasterLayer pRasterLayer in pRasterLayers)
            {
                cmbElevationData.Items.Add(pRasterLayer.Name);
            }
            if (cmbElevationData.Items.Count > 0) cmbElevationData.SelectedIndex = 0;
        }
        private bool ReadData()
        {
            // Saved names are applied only when non-empty; otherwise the first item chosen during
            // population stays selected.
            if (!string.IsNullOrEmpty(m_pRegInfo.ElevationLayer)) cmbElevationData.SelectComboItem(m_pRegInfo.ElevationLayer);
            if (!string.IsNullOrEmpty(m_pRegInfo.StroageCurveID)) cmbCurve.SelectComboItem(m_pRegInfo.StroageCurveID);
            txtTotalStation.Text = m_pRegInfo.StroageCurvePoints.ToString();

            return true;
        }
        private bool SaveData()
        {
            m_pRegInfo.ElevationLayer = cmbElevationData.Text;
            m_pRegInfo.StroageCurveID = cmbCurve.Text;
            // The point count is parsed with 0 passed as the default, which Create's check below 3
            // then rejects.
            m_pRegInfo.StroageCurvePoints = StringHandling.Str2Int(txtTotalStation.Text, 0);

            return true;
        }
        private async void btnAssignElevation_Click(object sender, EventArgs e)
        {
            if (m_pGeometry == null || m_pGeometry.Points == null || m_pGeometry.Points.Count < 2)
            {
                ServiceModule.ShowMsg("Storage polygon is empty.", MessageCategory.Warning);
                return;
            }

            string sRasterLayer = cmbElevationData.Text;
            if (string.IsNullOrEmpty(sRasterLayer))
            {
                MessageBox.Show("Please select an elevation layer.", "Storage Curve");
                return;
            }

            // Requiring at least 3 points keeps nTotalStation - 1 at 2 or more, so the step
            // divisions in the sampling loop never divide by zero.
            if (StringHandling.Str2Int(txtTotalStation.Text, 0) < 3)
            {
                MessageBox.Show("Number of curve points should be greater than 2.", "Storage Curve");
                return;
            }

            string sID = cmbCurve.Text;
            if (string.IsNullOrEmpty(sID))
            {
                MessageBox.Show("Please select a storage curve.", "Storage Curve");
                return;
            }

            // Saving first matters because the point count used for sampling is read back from
            // m_pRegInfo, not from the text box.
            if (!SaveData()) return;

            try
            {
                Raster pRaster = null;

                // The raster layer is found by the name shown in the combo, searching nested
                // layers as well.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();

                if (pRasterLayer != null)
                {
                    // GetRaster is a core ArcGIS Pro call, so it runs inside QueuedTask.Run on the
                    // main CIM thread.
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }

                // A missing layer or raster ends the click without any message.
                if (pRaster == null) return;

                int nTotalStation = m_pRegInfo.StroageCurvePoints;
                

                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                    return;
                }

                if (pModelInfo.Curves == null || pModelInfo.Curves.Count < 1)
                {
                    ServiceModule.ShowMsg("The curve data is empty.", MessageCategory.Warning);
                    return;
                }

                // The first curve whose AssetId equals the combo text is modified in place.
                Curve pCurve = pModelInfo.Curves.FirstOrDefault(p => p.AssetId == sID);
                if (pCurve == null)
                {
                    ServiceModule.ShowMsg("Could not find the selected curve.", MessageCategory.Warning);
                    return;
                }

                await QueuedTask.Run(async () =>
                {

                    // The raster's pixel width and height are read once and passed to every
                    // elevation lookup in the loop.
                    double rRasterWidth = pRaster.GetWidth();
                    double rRasterHeight = pRaster.GetHeight();

                    //清空数据
                    pCurve.Values = new float[0][];

                    //获取用户输入的地面线
                    MapPoint pPt1 = m_pGeometry.Points[0];
                    // Only the first two vertices of the polygon are used; the samples lie on the
                    // straight segment between them.
                    MapPoint pPt2 = m_pGeometry.Points[1];

                    //构建地面线
                    double rLength = Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));
                    // Samples are evenly spaced and include both ends: for 5 points from (0,0) to
                    // (100,0) the step is 100/4 = 25, giving stations at distances 0, 25, 50, 75
                    // and 100.
                    for (int i = 0; i < nTotalStation; i++)
                    {
                        double rX = pPt1.X + i * (pPt2.X - pPt1.X) / (nTotalStation - 1);
                        double rY = pPt1.Y + i * (pPt2.Y - pPt1.Y) / (nTotalStation - 1);
                        MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rX, rY);

                        double rElv = GISTools.GetPointElevation(pRaster, pPt, rRasterWidth, rRasterHeight);
                        // The station's distance is its share of the straight-line length between
                        // the two vertices, not the distance along the polygon's edges.
                        double rLen = i * rLength / (nTotalStation - 1);

                        // Both elevation and distance are rounded to two decimals before being
                        // stored as floats.
                        float rHight = (float)Math.Round(rElv, 2);
                        float rDist = (float)Math.Round(rLen, 2);

                        // Each station adds one (distance, elevation) pair to the curve, whose
                        // values were emptied just above.
                        pCurve.AddPoint(rDist, rHight);

                    }


                });

                // 回放结果
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.Model_ModifyCurve, ID = sID });


            }
            catch (Exception ex)
            {
                // Any error during lookup or sampling is shown as a warning; values already added
                // to the curve stay in place.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }


        }
        /// <summary>
        /// Closing also saves the current choices, so they are restored the next time Init runs.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            Close();
        }
        private void frmElevationManager_KeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// A pending live selection is cancelled first, and the result of the new trace is cast to
        /// Polygon and kept only if it has at least two points.
        /// </summary>
        private void btnCreateLine_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please trace a storage polygon on the map.", MessageCategory.Warning);
            object pLine = AssetModule.GetLiveSelectLine(this);
            if (pLine == null) return;

            Polygon pPoly = (Polygon)pLine;
            if (pPoly.Points == null || pPoly.Points == null || pPoly.Points.Count < 2) return;
            m_pGeometry = pPoly;
            AssetModule.DrawLine(m_pGeometry);
        }

        /// <summary>
        /// Rebuilds the display polygon from the selected curve's stored vertices, so Create can
        /// sample again without tracing a new polygon.
        /// </summary>
        private void btnRedraw_Click(object sender, EventArgs e)
        {
            string sID = cmbCurve.Text;
            if (string.IsNullOrEmpty(sID))
            {
                MessageBox.Show("Please select a storage curve.", "Storage Curve");
                return;
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return;
            }

            if (pModelInfo.Curves == null || pModelInfo.Curves.Count < 1)
            {
                ServiceModule.ShowMsg("The curve data is empty.", MessageCategory.Warning);
                return;
            }

            Curve pCurve = pModelInfo.Curves.FirstOrDefault(p => p.AssetId == sID);
            if (pCurve == null)
            {
                ServiceModule.ShowMsg("Could not find the selected curve.", MessageCategory.Warning);
                return;
            }

            // At least three stored vertices are needed to form a polygon.
            if (pCurve.Polygon == null || pCurve.Polygon.Count < 3)
            {
                ServiceModule.ShowMsg("The storage polygon is empty.", MessageCategory.Warning);
                return;
            }

            List<MapPoint> pPts = new List<MapPoint>();
            foreach (var pPt in pCurve.Polygon)
            {
                pPts.Add(MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y));
            }
            // Only the X and Y values of the stored vertices are copied into the new polygon.
            Polygon pPoly = PolygonBuilderEx.CreatePolygon(pPts);

            m_pGeometry = pPoly;
            AssetModule.DrawPlygon(m_pGeometry);
        }
    }
}
