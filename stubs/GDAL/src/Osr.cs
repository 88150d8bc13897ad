// Stand-in for GDAL's spatial reference bindings (OSGeo.OSR): EPSG codes and transformations
// handed on to ProjNET. Known codes: 4326 (WGS 84), 4269 (NAD83, taken without datum shift),
// 3857 (Web Mercator), WGS 84 UTM zones 32601-32660 and 32701-32760, NAD83 UTM zones 26901-26923;
// other codes are refused with OGRERR_UNSUPPORTED_SRS (7). WKT text is read by ProjNET.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.IO.CoordinateSystems;

namespace OSGeo.OSR
{
    public enum AxisMappingStrategy
    {
        OAMS_TRADITIONAL_GIS_ORDER = 0,
        OAMS_AUTHORITY_COMPLIANT = 1,
    }

    public class SpatialReference : IDisposable
    {
        private static readonly CoordinateSystemFactory Factory = new CoordinateSystemFactory();

        public SpatialReference(string wkt)
        {
            if (!string.IsNullOrWhiteSpace(wkt)) System = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt);
        }

        internal CoordinateSystem System { get; private set; }

        internal AxisMappingStrategy Strategy { get; private set; } = AxisMappingStrategy.OAMS_AUTHORITY_COMPLIANT;

        /// <summary>Latitude comes first in geographic coordinates under the authority's axis order.</summary>
        internal bool LatitudeFirst => System is GeographicCoordinateSystem && Strategy == AxisMappingStrategy.OAMS_AUTHORITY_COMPLIANT;

        public int ImportFromEPSG(int arg)
        {
            CoordinateSystem pSystem = FromEpsg(arg);
            if (pSystem == null) return 7;
            System = pSystem;
            return 0;
        }

        public void SetAxisMappingStrategy(AxisMappingStrategy strategy) => Strategy = strategy;

        public void Dispose()
        {
        }

        private static CoordinateSystem FromEpsg(int code)
        {
            if (code == 4326) return GeographicCoordinateSystem.WGS84;
            if (code == 3857 || code == 900913) return ProjectedCoordinateSystem.WebMercator;
            if (code >= 32601 && code <= 32660) return ProjectedCoordinateSystem.WGS84_UTM(code - 32600, true);
            if (code >= 32701 && code <= 32760) return ProjectedCoordinateSystem.WGS84_UTM(code - 32700, false);
            if (code == 4269) return Nad83();
            if (code >= 26901 && code <= 26923)
            {
                int nZone = code - 26900;
                var pParameters = new List<ProjectionParameter>
                {
                    new ProjectionParameter("latitude_of_origin", 0),
                    new ProjectionParameter("central_meridian", nZone * 6 - 183),
                    new ProjectionParameter("scale_factor", 0.9996),
                    new ProjectionParameter("false_easting", 500000),
                    new ProjectionParameter("false_northing", 0),
                };
                IProjection pProjection = Factory.CreateProjection("Transverse_Mercator", "Transverse_Mercator", pParameters);
                return Factory.CreateProjectedCoordinateSystem($"NAD83 / UTM zone {nZone}N", Nad83(), pProjection, LinearUnit.Metre,
                    new AxisInfo("East", AxisOrientationEnum.East), new AxisInfo("North", AxisOrientationEnum.North));
            }
            return null;
        }

        private static GeographicCoordinateSystem Nad83()
        {
            var pDatum = Factory.CreateHorizontalDatum("North_American_Datum_1983", DatumType.HD_Geocentric, Ellipsoid.GRS80, new Wgs84ConversionInfo());
            return Factory.CreateGeographicCoordinateSystem("NAD83", AngularUnit.Degrees, pDatum, PrimeMeridian.Greenwich,
                new AxisInfo("Lon", AxisOrientationEnum.East), new AxisInfo("Lat", AxisOrientationEnum.North));
        }
    }

    /// <summary>
    /// Holds no settings here, and CoordinateTransformation does not read it; GDAL's options can
    /// set, for example, an area of interest.
    /// </summary>
    public class CoordinateTransformationOptions : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CoordinateTransformation : IDisposable
    {
        private static readonly CoordinateTransformationFactory Factory = new CoordinateTransformationFactory();

        private readonly SpatialReference m_pSource;
        private readonly SpatialReference m_pTarget;
        private readonly ICoordinateTransformation m_pTransform;

        public CoordinateTransformation(SpatialReference src, SpatialReference dst, CoordinateTransformationOptions options)
        {
            if (src?.System == null || dst?.System == null)
                throw new ApplicationException("Cannot transform between spatial references that have no coordinate system.");
            m_pSource = src;
            m_pTarget = dst;
            m_pTransform = Factory.CreateFromCoordinateSystems(src.System, dst.System);
        }

        /// <summary>Transforms one point into argout (x, y, z, t); 0 on success, 1 on failure.</summary>
        public int TransformPointWithErrorCode(double[] argout, double x, double y, double z, double t)
        {
            try
            {
                if (m_pSource.LatitudeFirst) (x, y) = (y, x);
                (double rX, double rY) = m_pTransform.MathTransform.Transform(x, y);
                if (double.IsNaN(rX) || double.IsNaN(rY) || double.IsInfinity(rX) || double.IsInfinity(rY)) return 1;
                if (m_pTarget.LatitudeFirst) (rX, rY) = (rY, rX);
                argout[0] = rX;
                argout[1] = rY;
                argout[2] = z;
                argout[3] = t;
                return 0;
            }
            catch (ArgumentException)
            {
                return 1;
            }
        }

        public void Dispose()
        {
        }
    }
}
