#nullable disable
using ArcGIS.Core.Geometry;
using NetTopologySuite.Simplify;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NtsCoordinate = NetTopologySuite.Geometries.Coordinate;
using NtsGeometryFactory = NetTopologySuite.Geometries.GeometryFactory;
using NtsLinearRing = NetTopologySuite.Geometries.LinearRing;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Simplifies a polygon outline (a subcatchment or a 2D area): vertices closer than the
    /// tolerance to the simplified outline are dropped, keeping the shape's topology. The
    /// result is m_pOutputGeometry on OK.
    /// </summary>
    public partial class frmSimplifyGeometry : Form
    {
        Polygon m_pInput = null;
        public Geometry m_pOutputGeometry = null;
        public bool m_bOK = false;

        public frmSimplifyGeometry()
        {
            InitializeComponent();
        }

        public bool Init(string sTitle, Polygon pPolygon)
        {
            if (pPolygon == null || pPolygon.IsEmpty)
                return false;
            m_pInput = pPolygon;
            m_bOK = false;
            Text = string.IsNullOrEmpty(sTitle) ? "Simplify Geometry" : sTitle;

            // A first tolerance of 1% of the shorter extent side.
            Envelope pExtent = pPolygon.Extent;
            double rTolerance = pExtent == null ? 1 : Math.Min(pExtent.Width, pExtent.Height) / 100.0;
            txtTolerance.Text = Math.Round(rTolerance > 0 ? rTolerance : 1, 3).ToString(CultureInfo.InvariantCulture);
            lblVertices.Text = "Vertices: " + pPolygon.PointCount;
            return true;
        }

        /// <summary>
        /// Simplifies the polygon's outline with the given tolerance (in map units).
        /// </summary>
        public static Polygon Simplify(Polygon pPolygon, double rTolerance)
        {
            NtsGeometryFactory pFactory = new NtsGeometryFactory();
            List<List<MapPoint>> pRings = new List<List<MapPoint>>();
            foreach (ReadOnlySegmentCollection pPart in pPolygon.Parts)
            {
                List<NtsCoordinate> pCoords = pPart.Select(s => new NtsCoordinate(s.StartPoint.X, s.StartPoint.Y)).ToList();
                if (pCoords.Count < 3)
                    continue;
                if (!pCoords[0].Equals2D(pCoords[pCoords.Count - 1]))
                    pCoords.Add(pCoords[0].Copy());
                NtsLinearRing pRing = pFactory.CreateLinearRing(pCoords.ToArray());
                NetTopologySuite.Geometries.Geometry pSimple = TopologyPreservingSimplifier.Simplify(pFactory.CreatePolygon(pRing), rTolerance);
                if (!(pSimple is NetTopologySuite.Geometries.Polygon pNtsPolygon) || pNtsPolygon.IsEmpty)
                    continue;
                pRings.Add(pNtsPolygon.ExteriorRing.Coordinates
                    .Select(c => MapPointBuilderEx.CreateMapPoint(c.X, c.Y, pPolygon.SpatialReference)).ToList());
            }
            // The callers' outlines (a subcatchment, a 2D area) are single rings.
            if (pRings.Count == 0)
                return null;
            return PolygonBuilderEx.CreatePolygon(pRings[0], pPolygon.SpatialReference);
        }

        private bool ReadTolerance(out double rTolerance)
        {
            if ((double.TryParse(txtTolerance.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out rTolerance) ||
                 double.TryParse(txtTolerance.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out rTolerance)) && rTolerance > 0)
                return true;
            MessageBox.Show("The tolerance must be a positive number.", Text);
            return false;
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            if (!ReadTolerance(out double rTolerance))
                return;
            Polygon pResult = Simplify(m_pInput, rTolerance);
            lblVertices.Text = "Vertices: " + m_pInput.PointCount + " -> " + (pResult?.PointCount ?? 0);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!ReadTolerance(out double rTolerance))
                return;
            Polygon pResult = Simplify(m_pInput, rTolerance);
            if (pResult == null || pResult.IsEmpty)
            {
                MessageBox.Show("The tolerance is too large: nothing of the outline would remain.", Text);
                return;
            }
            m_pOutputGeometry = pResult;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
