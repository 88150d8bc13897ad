using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// PZA分区信息
    /// </summary>
    public class ZoneInfo
    {
        /// <summary>
        /// 分区名称
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Name")]
        public string Name { get; set; }
        /// <summary>
        /// 分区简介
        /// </summary>
        [Category("(ID)")]
        public string Description { get; set; }
        /// <summary>
        /// 管网长度（米）
        /// </summary>
        [ReadOnly(true)]
        [Category("Dimension")]
        public float Length { get; set; }
        /// <summary>
        /// 最低海拔高程（米）
        /// </summary>
        [ReadOnly(true)]
        [Category("Dimension")]
        [DisplayName("Min Elevation")]
        public float MinElv { get; set; }
        /// <summary>
        /// 最高海拔高程（米）
        /// </summary>
        [ReadOnly(true)]
        [Category("Dimension")]
        [DisplayName("Max Elevation")]
        public float MaxElv { get; set; }
        /// <summary>
        /// 最低压力（米）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        [DisplayName("Min Head")]
        public float MinHead { get; set; }
        /// <summary>
        /// 最高压力（米）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        [DisplayName("Max Head")]
        public float MaxHead { get; set; }
        /// <summary>
        /// 供水（m3/day）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        public float Supply { get; set; }
        /// <summary>
        /// 需求（m3/day）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        public float Demand { get; set; }
        /// <summary>
        /// 流入量 （m3/day）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        public float Inflow { get; set; }
        /// <summary>
        /// 流出量 （m3/day）
        /// </summary>
        [ReadOnly(true)]
        [Category("Output")]
        public float Outflow { get; set; }
        /// <summary>
        /// 是否活动
        /// </summary>
        [Category("(ID)")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// X坐标至大值
        /// </summary>
        [Browsable(false)]
        public double MaxX { get; set; }
        /// <summary>
        /// Y坐标至大值
        /// </summary>
        [Browsable(false)]
        public double MaxY { get; set; }
        /// <summary>
        /// X坐标至小值
        /// </summary>
        [Browsable(false)]
        public double MinX { get; set; }
        /// <summary>
        /// Y坐标至小值
        /// </summary>
        [Browsable(false)]
        public double MinY { get; set; }
        /// <summary>
        /// 分区内的节点
        /// </summary>
        [Browsable(false)]
        public HashSet<string> Nodes { get; set; }
        /// <summary>
        /// 分区内的管网
        /// </summary>
        [Browsable(false)]
        public HashSet<string> Links { get; set; }
        /// <summary>
        /// 分区外缘的节点
        /// </summary>
        [Browsable(false)]
        public List<string> BoundaryNodes { get; set; }
        /// <summary>
        /// 分区外缘的管网
        /// </summary>
        [Browsable(false)]
        public List<string> BoundaryLinks { get; set; }
        /// <summary>
        /// 出分区连接
        /// </summary>
        [Browsable(false)]
        public List<ZoneLink> OutboundLinks { get; set; }
        /// <summary>
        /// 入分区连接
        /// </summary>
        [Browsable(false)]
        public List<ZoneLink> InboundLinks { get; set; }
        /// <summary>
        /// 水厂数据
        /// </summary>
        [Browsable(false)]
        public List<PZADataPoint> Tanks { get; set; }
        /// <summary>
        /// 水源数据
        /// </summary>
        [Browsable(false)]
        public List<PZADataPoint> Reservoirs { get; set; }

        /// <summary>
        /// 是否强制显示
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool ForceShow { get; set; } = false;
        /// <summary>
        /// 至分区内水源/水厂的距离
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public double Distance { get; set; } = 0;
    }

    /// <summary>
    /// A link that crosses a zone edge, held in a zone's OutboundLinks or InboundLinks. Both lists
    /// use this one shape, so FromZone and ToZone record the two sides explicitly rather than
    /// leaving direction to the list it sits in. These properties are written into the zone's JSON
    /// under their own names. Renaming one changes the stored key, and files saved before the
    /// rename then load that property as its default.
    /// </summary>
    public class ZoneLink
    {
        /// <summary>
        /// 管网编号
        /// </summary>
        public string AssetId { get; set; }
        /// <summary>
        /// 管网类型
        /// </summary>
        public int AssetType { get; set; }
        /// <summary>
        /// 起始节点
        /// </summary>
        public string FromNode { get; set; }
        /// <summary>
        /// 目标节点
        /// </summary>
        public string ToNode { get; set; }
        /// <summary>
        /// 起始分区
        /// </summary>
        public string FromZone { get; set; }
        /// <summary>
        /// 目标分区
        /// </summary>
        public string ToZone { get; set; }
    }

    /// <summary>
    /// One entry of a zone's Tanks or Reservoirs list. The same type serves both, and Type records
    /// which kind it is. ZoneInfo.Distance is marked JsonIgnore, but this Distance is not, so it is
    /// saved and reloaded with the zone. All figures here are double while ZoneInfo's head and
    /// elevation values are float, so comparisons between them widen the float. As with ZoneLink,
    /// renaming a property changes its JSON key.
    /// </summary>
    public class PZADataPoint
    {
        /// <summary>
        /// 泵站或者水厂
        /// </summary>
        public string AssetID { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public PZADataType Type { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double Distance { get; set; }
        /// <summary>
        /// 上游压力
        /// </summary>
        public double UpHead { get; set; }
        /// <summary>
        /// 下游压力
        /// </summary>
        public double LowerHead { get; set; }
        /// <summary>
        /// 上游高程
        /// </summary>
        public double UpElevation { get; set; }
        /// <summary>
        /// 下游高程
        /// </summary>
        public double LowerElevation { get; set; }
        /// <summary>
        /// 压力
        /// </summary>
        public double Head { get; set; }
        /// <summary>
        /// 管网类型
        /// </summary>
        public int LinkType { get; set; }
        /// <summary>
        /// 管网编号
        /// </summary>
        public string LinkID { get; set; }
    }
}
