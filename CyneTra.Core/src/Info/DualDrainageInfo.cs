/*
 * Describes dual-drainage setup. The container holds a list of records, a default inlet name and a
 * default distance. Each record pairs a conduit with a parallel conduit and sets its shape,
 * street, depth, roughness, inlet count, side and connection type.
 */
using CyneTra.Editor.SWMM;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CyneTra.Core.Info
{
    public class DualDrainageInfo
    {
        /// <summary>
        /// Has no initializer or constructor, so it is null until assigned.
        /// </summary>
        public List<DualDrainageRecord> DualDrainages
        {
            get;
            set;
        }

        public string DefaultInlet
        {
            get;
            set;
        }

        /// <summary>
        /// 连接大管道的默认距离
        /// </summary>
        public double Distance
        { 
            get;
            set;
        } = 15;

    }

    /// <summary>
    /// The DisplayName and ReadOnly attributes control how a System.ComponentModel-aware editor
    /// such as a PropertyGrid labels the columns and whether it allows edits. AssetId and MajorId
    /// are shown as read-only.
    /// </summary>
    public class DualDrainageRecord
    {
        [DisplayName("Conduit ID")]
        [ReadOnly(true)]
        public string AssetId
        {
            get;
            set;
        }

        [DisplayName("Parallel Conduit ID")]
        [ReadOnly(true)]
        public string MajorId
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null, unlike Street, which starts as an empty string.
        /// </summary>
        public string Inlet
        {
            get;
            set;
        }

        [DisplayName("Parallel Conduit Shape")]
        public XsectType Shape
        {
            get;
            set;
        } = XsectType.STREET;

        [DisplayName("Street ID")]
        public string Street
        {
            get;
            set;
        } = "";

        public double MaxDepth
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// Defaults to Junction, with one inlet on the left side, roughness 0.016 and a maximum
        /// depth of 1.
        /// </summary>
        public DualDrainageConnectionType ConnectionType
        {
            get;
            set;
        } = DualDrainageConnectionType.Junction;

        public double Roughness
        {
            get;
            set;
        } = 0.016;

        public int NumOfInlet
        {
            get;
            set;
        } = 1;

        public DualDrainageSide Side
        {
            get;
            set;
        } = DualDrainageSide.Left;

        /// <summary>
        /// 连接大管道的默认距离
        /// </summary>
        public double Distance
        {
            get;
            set;
        } = 15;
    }

  
}
