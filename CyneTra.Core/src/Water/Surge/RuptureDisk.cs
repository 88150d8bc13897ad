using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Water.Surge
{
    /// <summary>
    /// 爆破板设备
    /// </summary>
    public class RuptureDisk
    {
        /// <summary>
        /// 关联的Junction资产编号
        /// </summary>
        [Category("Rupture Disk")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        /// <summary>
        /// 入水口管径
        /// </summary>
        [Category("Rupture Disk")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        /// <summary>
        /// 出水口管径
        /// </summary>
        [Category("Rupture Disk")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        /// <summary>
        /// 连接管道阻力系数
        /// </summary>
        [Category("Rupture Disk")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        /// <summary>
        /// 爆破压力
        /// </summary>
        [Category("Rupture Disk")]
        [DisplayName("Opening Pressure")]
        [Description("Opening pressure (psi or m).")]
        public double OpenPressure { get; set; }
    }
}
