/*
 * A single X/Y point on a curve, stored as floats.
 */
namespace CyneTra.Core.Common
{
    /// <summary>
    /// 曲线点数据结构
    /// </summary>
    public class CurvePoint
    {
        public float X { get; set; }

        public float Y { get; set; }
    }
}
