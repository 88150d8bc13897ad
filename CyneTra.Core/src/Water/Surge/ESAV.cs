using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Water.Surge
{
    /// <summary>
    /// 排气补压阀门
    /// </summary>
    public class ESAV
    {
        /// <summary>
        /// 关联的Junction资产编号
        /// </summary>
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        /// <summary>
        /// 监测用Node资产编号
        /// </summary>
        [DisplayName("Monitering Node ID")]
        [Browsable(false)]
        public string NodeID { get; set; }

        /// <summary>
        /// 阀门种类
        /// </summary>
        public SAVValveType ValveType { get; set; } = SAVValveType.Gate;

        /// <summary>
        /// 入水口管径
        /// </summary>
        [Category("Connecting Pipe")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        /// <summary>
        /// 出水口管径
        /// </summary>
        [Category("Connecting Pipe")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        /// <summary>
        /// 连接管道阻力系数
        /// </summary>
        [Category("Connecting Pipe")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        /// <summary>
        /// 大气压力
        /// </summary>
        [DisplayName("External Pressure")]
        [Description("External pressure (psi or m).")]
        public double ExternalPressure { get; set; }

        /// <summary>
        /// 高压动作值
        /// </summary>
        [DisplayName("HPP Pressure Setting")]
        [Description("Pressure setting for High Pressure Pilot(LPP) (psi or m).")]
        public double HPPPressure { get; set; } = 200;

        /// <summary>
        /// 排气补压阀从全关到全开的时间（按负压计算）
        /// </summary>
        [DisplayName("Down surge opening time")]
        [Description("The time for the ESAV to go from fully closed to fully open on the down surge (low pressure transient) (seconds).")]
        public double DownOpenTime { get; set; }

        /// <summary>
        /// 排气补压阀从全开到全关的时间（按负压计算）
        /// </summary>
        [DisplayName("Down surge Closing Time")]
        [Description("The time for the ESAV to go from fully open to fully closed on the down surge (low pressure transient) (seconds).")]
        public double DownCloseTime { get; set; }

        /// <summary>
        /// 排气补压阀达到全开后到维持全开的时间（按负压计算）
        /// </summary>
        [DisplayName("Full Time")]
        [Description("The time for the ESAV to stay fully open after it opens on the down surge (low pressure transient) (seconds).")]
        public double FullTime { get; set; }

        /// <summary>
        /// 排气补压阀从全关到全开的时间（按正压计算）
        /// </summary>
        [DisplayName("HPP Opening Time")]
        [Description("The time that the valve takes to fully open (seconds).")]
        public double OpenTime { get; set; }

        /// <summary>
        /// 排气补压阀从全开到全关的时间（按正压计算）
        /// </summary>
        [DisplayName("HPP Closing Time")]
        [Description("The time that the valve takes to fully close (seconds).")]
        public double CloseTime { get; set; }

        /// <summary>
        /// 延时动作时间
        /// </summary>
        [DisplayName("Delay Time")]
        [Description("Delay of the valve activation (seconds).")]
        public double SwitchDelay { get; set; }
    }
}
