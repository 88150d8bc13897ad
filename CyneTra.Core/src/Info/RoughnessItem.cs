/*
 * Lists the boundary kinds, with Description texts shown through EnumDescriptionTypeConverter,
 * plus a two-value line boundary type. Inner and Outside_Include continue the 0 to 7 of Wall
 * through Level_RatingCurve as 8 and 9.
 */
using System.ComponentModel;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Info
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum BoundaryType
    {
        Wall,
        [Description("Outflow - Supercritical")]
        Supercritical,
        [Description("Depth - Critical")]
        Critical,
        [Description("Depth - Dry")]
        Dry,
        [Description("Depth - Normal")]
        Normal,
        Inflow,
        Level,
        [Description("Level - Rating Curve")]
        Level_RatingCurve,
        Inner = 8,
        Outside_Include = 9
    }

    public enum BoundaryLineType
    {
        FixedStage, Tidal
    }
}
