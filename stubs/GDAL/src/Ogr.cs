// Stand-in for GDAL's vector library bindings (OSGeo.OGR): no driver for Esri File Geodatabases
// (or any other source) is available here, so Ogr.Open answers null as GDAL does for a source it
// cannot open. Geometry built by the code works, on NetTopologySuite.
using System.Globalization;
using System.Text;
using NetTopologySuite.Geometries;
using NetTopologySuite.Simplify;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace OSGeo.OGR
{
    public static class Ogr
    {
        /// <summary>Opens a vector data source; null: no driver here can open it.</summary>
        public static DataSource Open(string utf8_path, int update) => null;
    }

    public class DataSource : IDisposable
    {
        private readonly List<Layer> m_pLayers;

        internal DataSource(List<Layer> layers)
        {
            m_pLayers = layers;
        }

        public int GetLayerCount() => m_pLayers.Count;

        public Layer GetLayerByIndex(int index) => index >= 0 && index < m_pLayers.Count ? m_pLayers[index] : null;

        public Layer GetLayerByName(string layer_name) => m_pLayers.FirstOrDefault(p => string.Equals(p.GetName(), layer_name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Does nothing here; in GDAL's bindings Dispose frees the native object, and the object
        /// must not be used after that.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Layer : IDisposable
    {
        private readonly string m_sName;
        private readonly FeatureDefn m_pDefinition;
        private readonly List<Feature> m_pFeatures;
        private readonly OSR.SpatialReference m_pSpatialReference;
        private int m_nNext;

        internal Layer(string name, FeatureDefn definition, List<Feature> features, OSR.SpatialReference spatialReference)
        {
            m_sName = name;
            m_pDefinition = definition;
            m_pFeatures = features;
            m_pSpatialReference = spatialReference;
        }

        public string GetName() => m_sName;

        public FeatureDefn GetLayerDefn() => m_pDefinition;

        public OSR.SpatialReference GetSpatialRef() => m_pSpatialReference;

        /// <summary>
        /// The force argument is ignored and the exact count is always returned; GDAL may answer -1
        /// when force is 0 and counting would be costly.
        /// </summary>
        public long GetFeatureCount(int force) => m_pFeatures.Count;

        public void ResetReading() => m_nNext = 0;

        public Feature GetNextFeature() => m_nNext < m_pFeatures.Count ? m_pFeatures[m_nNext++] : null;

        /// <summary>Attribute filters need the driver's SQL; without one every filter is refused (OGRERR_FAILURE).</summary>
        public int SetAttributeFilter(string filter_string) => string.IsNullOrEmpty(filter_string) ? 0 : 6;

        /// <summary>Without a driver the rectangle selects nothing more than all features.</summary>
        public void SetSpatialFilterRect(double minx, double miny, double maxx, double maxy)
        {
        }

        public void Dispose()
        {
        }
    }

    public class FeatureDefn : IDisposable
    {
        private readonly List<FieldDefn> m_pFields;

        internal FeatureDefn(List<FieldDefn> fields)
        {
            m_pFields = fields;
        }

        public int GetFieldCount() => m_pFields.Count;

        public FieldDefn GetFieldDefn(int i) => m_pFields[i];

        public int GetFieldIndex(string field_name) => m_pFields.FindIndex(p => string.Equals(p.GetName(), field_name, StringComparison.OrdinalIgnoreCase));

        public void Dispose()
        {
        }
    }

    public class FieldDefn : IDisposable
    {
        private readonly string m_sName;

        internal FieldDefn(string name)
        {
            m_sName = name;
        }

        public string GetName() => m_sName;

        public void Dispose()
        {
        }
    }

    public class Feature : IDisposable
    {
        private readonly FeatureDefn m_pDefinition;
        private readonly string[] m_pValues;
        private readonly Geometry m_pGeometry;

        internal Feature(FeatureDefn definition, string[] values, Geometry geometry)
        {
            m_pDefinition = definition;
            m_pValues = values;
            m_pGeometry = geometry;
        }

        public int GetFieldIndex(string field_name) => m_pDefinition.GetFieldIndex(field_name);

        public string GetFieldAsString(int id) => id >= 0 && id < m_pValues.Length ? m_pValues[id] ?? string.Empty : string.Empty;

        public Geometry GetGeometryRef() => m_pGeometry;

        public void Dispose()
        {
        }
    }

    public enum wkbGeometryType
    {
        wkbPolygon = 3,
        wkbLinearRing = 101,
    }

    /// <summary>A geometry; built point by point (rings, polygons) or the result of an operation.</summary>
    public class Geometry : IDisposable
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        private readonly wkbGeometryType m_eType;
        private readonly List<Coordinate> m_pPoints = new List<Coordinate>();
        private readonly List<Geometry> m_pParts = new List<Geometry>();
        private NtsGeometry m_pValue;

        public Geometry(wkbGeometryType type)
        {
            m_eType = type;
        }

        private Geometry(NtsGeometry value)
        {
            m_pValue = value;
        }

        internal NtsGeometry Value
        {
            get
            {
                // Once Transform or an operation has set the value, that value is returned from
                // then on and points or rings added later are ignored, whereas GDAL keeps editing
                // the same geometry.
                if (m_pValue != null) return m_pValue;
                // NetTopologySuite refuses a ring whose last point differs from its first, so
                // callers must close rings themselves; GDAL accepts rings that are not closed.
                if (m_eType == wkbGeometryType.wkbLinearRing)
                    return m_pPoints.Count == 0 ? Factory.CreateLinearRing() : Factory.CreateLinearRing(m_pPoints.ToArray());
                var pRings = m_pParts.Select(p => (LinearRing)p.Value).ToList();
                return pRings.Count == 0 ? Factory.CreatePolygon() : Factory.CreatePolygon(pRings[0], pRings.Skip(1).ToArray());
            }
        }

        public void AddPoint_2D(double x, double y) => m_pPoints.Add(new Coordinate(x, y));

        /// <summary>Adds a ring to a polygon; the polygon takes the ring over.</summary>
        public int AddGeometryDirectly(Geometry other)
        {
            // Always answers 0 and accepts any geometry; a part that is not a ring fails only
            // later, at the cast in Value, while GDAL refuses it when it is added.
            m_pParts.Add(other);
            return 0;
        }

        public bool IsEmpty() => Value.IsEmpty;

        public string GetGeometryName() => Value.GeometryType.ToUpperInvariant();

        public Geometry Clone() => new Geometry(Value.Copy());

        public Geometry Intersection(Geometry other) => new Geometry(Value.Intersection(other.Value));

        public Geometry SimplifyPreserveTopology(double tolerance) => new Geometry(TopologyPreservingSimplifier.Simplify(Value, tolerance));

        /// <summary>Reprojects the geometry in place; 0 on success, else OGRERR_FAILURE (6).</summary>
        public int Transform(OSR.CoordinateTransformation ct)
        {
            NtsGeometry pCopy = Value.Copy();
            bool bFailed = false;
            pCopy.Apply(new TransformFilter(ct, () => bFailed = true));
            if (bFailed) return 6;
            m_pValue = pCopy;
            return 0;
        }

        /// <summary>The geometry as GeoJSON.</summary>
        public string ExportToJson(string[] options)
        {
            // The options are ignored; GDAL reads options such as COORDINATE_PRECISION and
            // SIGNIFICANT_FIGURES.
            var pText = new StringBuilder();
            WriteJson(pText, Value);
            return pText.ToString();
        }

        public void Dispose()
        {
        }

        private static void WriteJson(StringBuilder text, NtsGeometry geometry)
        {
            string Position(Coordinate c) => "[" + c.X.ToString("R", CultureInfo.InvariantCulture) + "," + c.Y.ToString("R", CultureInfo.InvariantCulture) + "]";
            string Positions(IEnumerable<Coordinate> coordinates) => "[" + string.Join(",", coordinates.Select(Position)) + "]";
            string Rings(Polygon polygon) => "[" + string.Join(",", new[] { polygon.Shell }.Concat(polygon.Holes).Select(r => Positions(r.Coordinates))) + "]";
            switch (geometry)
            {
                case Point p:
                    text.Append("{ \"type\": \"Point\", \"coordinates\": ").Append(p.IsEmpty ? "[]" : Position(p.Coordinate)).Append(" }");
                    break;
                case LineString l:
                    text.Append("{ \"type\": \"LineString\", \"coordinates\": ").Append(Positions(l.Coordinates)).Append(" }");
                    break;
                case Polygon p:
                    text.Append("{ \"type\": \"Polygon\", \"coordinates\": ").Append(p.IsEmpty ? "[]" : Rings(p)).Append(" }");
                    break;
                case MultiPoint m:
                    text.Append("{ \"type\": \"MultiPoint\", \"coordinates\": ").Append(Positions(m.Coordinates)).Append(" }");
                    break;
                case MultiLineString m:
                    text.Append("{ \"type\": \"MultiLineString\", \"coordinates\": [").Append(string.Join(",", m.Geometries.Select(g => Positions(g.Coordinates)))).Append("] }");
                    break;
                case MultiPolygon m:
                    text.Append("{ \"type\": \"MultiPolygon\", \"coordinates\": [").Append(string.Join(",", m.Geometries.Cast<Polygon>().Select(Rings))).Append("] }");
                    break;
                case GeometryCollection c:
                    text.Append("{ \"type\": \"GeometryCollection\", \"geometries\": [");
                    for (int i = 0; i < c.NumGeometries; i++)
                    {
                        if (i > 0) text.Append(",");
                        WriteJson(text, c.GetGeometryN(i));
                    }
                    text.Append("] }");
                    break;
            }
        }

        private sealed class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly OSR.CoordinateTransformation m_pTransform;
            private readonly Action m_pFailed;
            private readonly double[] m_pPoint = new double[4];

            public TransformFilter(OSR.CoordinateTransformation transform, Action failed)
            {
                m_pTransform = transform;
                m_pFailed = failed;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                if (m_pTransform.TransformPointWithErrorCode(m_pPoint, seq.GetX(i), seq.GetY(i), 0, 0) != 0)
                {
                    m_pFailed();
                    return;
                }
                seq.SetX(i, m_pPoint[0]);
                seq.SetY(i, m_pPoint[1]);
            }
        }
    }
}
