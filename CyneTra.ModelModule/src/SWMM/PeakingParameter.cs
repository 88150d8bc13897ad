namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Peak-flow estimation coefficients, each with a default. Setters accept any double, and the
    /// ranges noted on each property are not checked here, so callers must keep values within them.
    /// </summary>
    public class PeakingParameter
    {
        /// <summary>
        /// 峰值流量的系数 k
        ///     0.5 - 3
        /// </summary>
        public double PF_K { get; set; } = 2.40;
        /// <summary>
        /// p
        ///     0.65 - 1
        /// </summary>
        public double PF_P { get; set; } = 0.89;
        /// <summary>
        /// 汇流面积的系数 a
        ///    10 - 20
        /// </summary>
        public double PF_A { get; set; } = 14;
        /// <summary>
        /// 汇流时间的系数 b
        /// 1～ 5
        /// </summary>
        public double PF_B { get; set; } = 4;
        /// <summary>
        /// 设计雨峰在降雨历时中的位置系数
        ///0.3～0.5
        /// </summary>
        public double PF_C { get; set; } = 0.5;
        /// <summary>
        /// 峰量系数
        /// </summary>
        public double PF_D { get; set; } = 1.0;
        /// <summary>
        /// 洪峰修正系数
        /// </summary>
        public double PF_E { get; set; } = 1.0;
    }
}
