/*
 * Holds the results of a valve prioritization analysis: per-valve and per-pipe consequence records
 * in two string-keyed dictionaries, plus GIS export settings. The two getters flatten those
 * dictionaries into lists of their non-null values. They return an empty list when a dictionary is
 * null, so callers need no null check. The dictionaries start as null, and the getters return
 * nothing until they are filled. The DisplayName and Browsable attributes on the record classes
 * set the labels and visibility of their properties in UI components that read
 * System.ComponentModel attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// 阀门优先级分析信息
    /// </summary>
    public class ValvePrioritizationInfo
    {
        /// <summary>
        /// 阀门影响信息
        /// </summary>
        public Dictionary<string, ValveConsequence> ValveConsequences = null;
        /// <summary>
        /// 管网影响信息
        /// </summary>
        public Dictionary<string, PipeConsequence> PipeConsequences = null;
        /// <summary>
        /// 导出GIS设置
        /// </summary>
        public GISExportSettings GISExportSettings = null;
     
        /// <summary>
        /// 获取影响阀门列表
        /// </summary>
        public List<ValveConsequence> GetValveConsequenceList()
        {
            // A new list is built on each call, so changing it does not touch the dictionary, and
            // its order follows the dictionary's enumeration order.
            List<ValveConsequence> list = new List<ValveConsequence>();
            if (ValveConsequences != null)
            {
                foreach (var pair in ValveConsequences)
                {
                    // Null values are skipped, so a dictionary of three entries with one null
                    // value yields a two-item list.
                    if (pair.Value == null)
                    {
                        continue;
                    }
                    list.Add(pair.Value);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取管道影响列表
        /// </summary>
        public List<PipeConsequence> GetPipeConsequenceList()
        {
            // Works like GetValveConsequenceList, but on the pipe records.
            List<PipeConsequence> list = new List<PipeConsequence>();
            if (PipeConsequences != null)
            {
                foreach (var pair in PipeConsequences)
                {
                    if (pair.Value == null)
                    {
                        continue;
                    }
                    list.Add(pair.Value);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// AffectedCustomers and Consequence are separate counts and stay 0 until set.
    /// </summary>
    public class ValveConsequence
    {
        /// <summary>
        /// 阀门编号
        /// </summary>
        [DisplayName("Valve ID")]
        public string AssetID { get; set; }
        /// <summary>
        /// 阀门的影响管线
        /// </summary>
        [DisplayName("Isolated Pipe")]
        public string ClosedPipe { get; set; }
        /// <summary>
        ///  关阀时受影响的客数
        /// </summary>
        [DisplayName("Affected Customers if Closed")]
        public int AffectedCustomers { get; set; }
        /// <summary>
        /// 影响程度（即：阀门出现故障时，受影响的客户数量）
        /// </summary>
        [DisplayName("Consequence (More Affected Customers if Failed)")]
        public int Consequence { get; set; }
    }

    /// <summary>
    /// PondPipes and IsolatedValves start as empty lists, so items can be added without a null
    /// check.
    /// </summary>
    public class PipeConsequence
    {
        /// <summary>
        /// 管道编号
        /// </summary>
        [DisplayName("Pipe ID")]
        public string AssetID { get; set; }
        /// <summary>
        /// 管道连接的客户数
        /// </summary>
        [DisplayName("Connected Customers")]
        public int ConnectedCustomers { get; set; }
        /// <summary>
        /// 爆管时受影响的客户数
        /// </summary>
        [Browsable(false)]
        public int PondAffected { get; set; }
        /// <summary>
        /// 爆管时受影响的管道
        /// </summary>
        [Browsable(false)]
        public List<string> PondPipes { get; set; } = new List<string>();
        /// <summary>
        /// 爆管时关闭的阀门
        /// </summary>
        [Browsable(false)]
        public List<string> IsolatedValves { get; set; } = new List<string>();
    }
}
