using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Water.Surge
{
    /// <summary>
    /// 高压补气阀门
    /// </summary>
    public class HSAV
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
        /// 低压动作值
        /// </summary>
        [DisplayName("LPP Pressure Setting")]
        [Description("Pressure setting for Low Pressure Pilot(LPP) (psi or m).")]
        public double LPPPressure { get; set; } = 30;

        /// <summary>
        /// 低压阀的全开时间
        /// </summary>
        [DisplayName("LPP Opening Time")]
        [Description("The time that the valve takes to fully open (seconds).")]
        public double LPPOpenTime { get; set; }

        /// <summary>
        /// 低压阀的全关时间
        /// </summary>
        [DisplayName("LPP Closing Time")]
        [Description("The time that the valve takes to fully close (seconds).")]
        public double LPPCloseTime { get; set; }

        /// <summary>
        /// 高压动作值
        /// </summary>
        [DisplayName("HPP Pressure Setting")]
        [Description("Pressure setting for High Pressure Pilot(LPP) (psi or m).")]
        public double HPPPressure { get; set; } = 200;

        /// <summary>
        /// 高压阀的全开时间
        /// </summary>
        [DisplayName("HPP Opening Time")]
        [Description("The time that the valve takes to fully open (seconds).")]
        public double OpenTime { get; set; }

        /// <summary>
        /// 高压阀的全关时间
        /// </summary>
        [DisplayName("HPP Closing Time")]
        [Description("The time that the valve takes to fully close (seconds).")]
        public double CloseTime { get; set; }
    }
}
