/*
 * Holds one asset's fire flow analysis: the required demand as input plus result values such as
 * pressures, available and maximum flow, and the critical junction and pipe with their pressure,
 * velocity and time. The component-model attributes tell a property grid which values to show, how
 * to label them and which to lock. SatisfyRequire and FFPercent are computed from the stored
 * values and left out of JSON, so they are recomputed after loading. ClearFireflowResult resets
 * the results but keeps AssetId and Demand.
 */
using System;
using System.ComponentModel;
using CyneTra.Core.Common;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class FireflowRecord
    {
        public string AssetId { get; set; }

        [ReadOnly(true), DisplayName("Static Pressure")] // 静压
        public virtual float StaticPressure { get; set; }

        [DisplayName("Required Fire Flow")] // 需水量
        public float Demand { get; set; }

        /// <summary>
        /// Hidden from the grid, yet it is the denominator of FFPercent, while SatisfyRequire
        /// compares against Demand instead.
        /// </summary>
        [Browsable(false)] // 需水量的显示值
        public virtual float FireflowDemand { get; set; }

        [ReadOnly(true), DisplayName("Residual Pressure")] // 余压
        public virtual float ResPress { get; set; }

        [ReadOnly(true), DisplayName("Available Fire Flow")] // 可用消防流量
        public virtual float FireAvailableFlow { get; set; }

        [ReadOnly(true), DisplayName("Satisfies Required Fire Flow")] // 是否满足消防流量
        [JsonIgnore]
        public virtual bool SatisfyRequire
        {
            get
            {
                // A demand of zero or less never counts as met, however much flow is available.
                if (this.Demand <= 0) return false;
                if (this.FireAvailableFlow < this.Demand) return false;
                // When MFFlow has a value it must also reach Demand: Demand 1000, available 1200
                // and MFFlow 900 give false.
                if (this.MFFlow != null && this.MFFlow.Value < Demand) return false;
                return true;
            }
        }

        [ReadOnly(true), DisplayName("% of Required Fire Flow")] // 消防流量比例
        [JsonIgnore]
        public virtual float FFPercent
        {
            get
            {
                var flow = this.FireAvailableFlow;
                // A set MFFlow replaces FireAvailableFlow here; for example, MFFlow 1234 over
                // FireflowDemand 1000 gives 123.4.
                if (this.MFFlow != null) flow = (float)this.MFFlow;
                // Zero or negative flow or demand reports 0, which also avoids dividing by zero.
                if (flow <= 0 || FireflowDemand <= 0) return 0;
                double percent = 100f * flow / FireflowDemand;
                // Math.Round to one digit uses round-half-to-even by default.
                return (float)Math.Round(percent, 1);
            }
        }

        [ReadOnly(true), DisplayName("Safety Rating")] // 消防安全评级
        public virtual string FireSaftyRating { get; set; }

        [ReadOnly(true), DisplayName("Critical Junction")] // 消防临界节点
        public virtual string CJnt { get; set; }

        [ReadOnly(true), DisplayName("Critical Pressure @ Avail. FF")] // 临界节点压力
        public virtual float CPress { get; set; }

        [ReadOnly(true), DisplayName("Critical Pipe")]  // 临界消火栓管段
        public virtual string CPipe { get; set; }

        [ReadOnly(true), DisplayName("Critical Velocity @ Avail. FF")] // 临界消火栓管段的流速
        public virtual float CVel { get; set; }

        /// <summary>
        /// Null means not set; SatisfyRequire then skips its extra check and FFPercent falls back
        /// to FireAvailableFlow.
        /// </summary>
        [ReadOnly(true), DisplayName("Maximum Fire Flow")] // 消防给水能力
        public virtual float? MFFlow { get; set; }

        [ReadOnly(true), DisplayName("Critical Pressure @ Max FF")] // 消防给水时节点压力
        public virtual float MaxFFCPress { get; set; }

        [ReadOnly(true), DisplayName("Critical Velocity @ Max FF")] // 消防给水时管段流速
        public virtual float MaxFFCVel { get; set; } // 临界管段的流速

        [ReadOnly(true), DisplayName("Min Pressure Time")] // 临界节点压力时间
        public virtual string MinPressTime { get; set; }

        [ReadOnly(true), DisplayName("Max Velocity Time")] // 临界管段流速时间
        public virtual string MaxVelTime { get; set; }

        [ReadOnly(true), DisplayName("Limiting Value")] // 极限值
        public virtual string LimitingValue { get; set; }

        [ReadOnly(true), DisplayName("Limit Exceeded")] // 超限类型
        public virtual string LimitExceeded { get; set; }

        public void ClearFireflowResult()
        {
            this.FireflowDemand = 0; // 需水量的显示值
            this.StaticPressure = 0;
            this.FireAvailableFlow = 0;
            this.ResPress = 0; // 余压
            // With MFFlow null and FireAvailableFlow 0, a cleared record reports SatisfyRequire
            // false and FFPercent 0.
            this.MFFlow = null; // 消防给水能力
            this.FireSaftyRating = "";  // 消防安全评级
            this.CJnt = ""; // 消防临界节点
            this.CPress = 0; // 临界节点压力
            this.MaxFFCPress = 0; // 消防给水时节点压力
            this.MinPressTime = ""; // 临界节点压力时间
            this.CPipe = "";  // 临界消火栓管段
            this.CVel = 0; // 临界消火栓管段的流速
            this.MaxFFCVel = 0; // 消防给水时管段流速
            this.MaxVelTime = ""; // 临界管段流速时间
            this.LimitingValue = ""; // 极限值
            this.LimitExceeded = ""; // 超限类型
        }
    }
}
