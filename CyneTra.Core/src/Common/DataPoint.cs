namespace CyneTra.Core.Common
{
    /// <summary>
    /// 数据点类型
    /// </summary>
    public class DataPoint
    {
        /// <summary>
        /// 变量名
        /// </summary>
        public string Argument { get; set; }

        /// <summary>
        /// 数据值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 百分比
        /// </summary>
        public double Percentage { get; set; }
    }
}
