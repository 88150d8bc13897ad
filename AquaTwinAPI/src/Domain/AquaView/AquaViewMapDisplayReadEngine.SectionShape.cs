using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// A conduit cross-section being outlined: its G3 parameter, width, height and the centring
    /// point of ConduitSectionOutline. The curved shapes are built from the profile classes beside
    /// it; every outline runs from the bottom left, as the straight-sided shapes do.
    /// </summary>
    private sealed partial class SectionShape
    {
        public double parameter;
        public double? width;
        public double height;
        public double halfWidth;
        public double actualWidth;

        /// <summary>
        /// Centres y on the section, like ConduitSectionOutline's Point: with height 2 the bottom
        /// sits at -1 and the top at +1.
        /// </summary>
        internal AquaViewMapDisplayPoint2D Point(double x, double y) => new(x, y - height / 2d);

        /// <summary>Open channel: left top, down the curve y = height·|x/halfWidth|^exponent, right top.</summary>
        internal AquaViewMapDisplayPoint2D[] PowerPoints(double exponent)
        {
            var curve = new PowerCurve { exponent = exponent, shape = this };
            return Enumerable.Range(0, 13).Select(curve.CurvePoint).ToArray();
        }

        /// <summary>Closed: a circular invert of the given radius under vertical walls and a flat top.</summary>
        internal AquaViewMapDisplayPoint2D[] RadiusPoints(double radius)
        {
            var invert = new CircularInvert { radius = radius, shape = this };
            return Enumerable.Range(0, 11).Select(invert.InvertPoint)
                .Concat([Point(halfWidth, height), Point(-halfWidth, height)]).ToArray();
        }

        /// <summary>
        /// Closed: a flat bottom, vertical walls and a circular crown of the given radius whose top
        /// reaches the section height.
        /// </summary>
        internal AquaViewMapDisplayPoint2D[] BasketPoints(double radius)
        {
            var rise = radius - Math.Sqrt(Math.Max(0d, radius * radius - halfWidth * halfWidth));
            var crown = new ArcCrown { radius = radius, shoulder = Math.Max(0d, height - rise), shape = this };
            return new[] { Point(-halfWidth, 0d), Point(halfWidth, 0d) }
                .Concat(Enumerable.Range(0, 13).Select(crown.CrownPoint)).ToArray();
        }

        /// <summary>Closed ellipse with the given semi-axes, centred on the section, from its bottom.</summary>
        internal AquaViewMapDisplayPoint2D[] EllipsePoints(double semiWidth, double semiHeight) =>
            Enumerable.Range(0, 24)
                .Select(index => -Math.PI / 2d + 2d * Math.PI * index / 24d)
                .Select(angle => Point(semiWidth * Math.Cos(angle), height / 2d + semiHeight * Math.Sin(angle)))
                .ToArray();

        /// <summary>
        /// Closed egg-like outline: widest at widestAt of the height, where the width is
        /// widthRatio of the height; up the right side, down the left.
        /// </summary>
        internal AquaViewMapDisplayPoint2D[] ElongatedPoints(double widestAt, double widthRatio)
        {
            var profile = new EggProfile { widestAt = widestAt, widthRatio = widthRatio, shape = this };
            return Enumerable.Range(0, 9).Select(profile.RightPoint)
                .Concat(Enumerable.Range(1, 7).Reverse().Select(profile.LeftPoint)).ToArray();
        }

        /// <summary>
        /// Closed: a flat bottom and an elliptical dome. The dome's half-span is radiusFactor of the
        /// half width and it springs at shoulderFactor of the height.
        /// </summary>
        internal AquaViewMapDisplayPoint2D[] EllipticalPoints(double radiusFactor, double shoulderFactor)
        {
            var dome = new Dome { radius = halfWidth * radiusFactor, shoulder = height * shoulderFactor, shape = this };
            return new[] { Point(-halfWidth, 0d), Point(halfWidth, 0d) }
                .Concat(Enumerable.Range(0, 13).Select(dome.DomePoint)).ToArray();
        }
    }
}
