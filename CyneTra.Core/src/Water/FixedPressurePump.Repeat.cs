/*
 * Plain data holder for one fixed-pressure pump: target values, node information, a flow pattern
 * ID and four float arrays, all set and read by other code.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System.Drawing.Design;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// 固定压力泵
    /// </summary>
    public class FixedPressurePump
    {
        public string AssetID { get; set; }
        public string TargetNode { get; set; }
        public float TargetPressure { get; set; }
        public float NodeElevation { get; set; }
        public string DSNode { get; set; }
        public float TargetFlow { get; set; }
        public string FlowPatternID { get; set; }
        public float[] JunctionDemand { get; set; }
        public float[] JunctionPressue { get; set; }
        public float[] PumpFlow { get; set; }
        public float[] PumpHeadloss { get; set; }
        public bool FixFlowPump { get; set; } = false;
        /// <summary>
        /// Both network indices start at -1 and keep that value until other code assigns them;
        /// FixFlowPump starts false.
        /// </summary>
        public int NodeNetworkIndex { get; set; } = -1;
        public int LinkNetworkIndex { get; set; } = -1;
    }
}
