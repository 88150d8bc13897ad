/*
 * Extension methods that map network enums onto each other and onto short text tokens. Node and
 * link types fold into WaterAssetType categories, falling back to Junction or Pipe for values they
 * do not match. Quality units and demand models are parsed from text case-insensitively, and
 * quality units can also be written back out as text.
 */
namespace CyneTra.Core.Water
{
    using CyneTra.Core.Common;

    static public class NodeTypeExtensions
    {
        /// <summary>
        /// Only Reservoir and Tank get their own category; every other node type, including
        /// Junction, becomes Junction.
        /// </summary>
        static public WaterAssetType ToFacilityType(this NodeType nt)
        {
            if (nt == NodeType.Junction)
                return WaterAssetType.Junction;
            else if (NodeType.Reservoir == nt)
                return WaterAssetType.Reservoir;
            else if (NodeType.Tank == nt)
                return WaterAssetType.Tank;
            else
                return WaterAssetType.Junction;
        }
    }

    static public class LinkTypeExtensions
    {
        static public WaterAssetType ToFacilityType(this LinkType nt)
        {
            // Depends on the order of LinkType: every value up to Pipe is a pipe, Pump is a pump,
            // and every value from PRV upward is a valve. Any other value between Pipe and PRV
            // falls back to Pipe.
            if (nt<=LinkType.Pipe)
                return WaterAssetType.Pipe;
            else if (nt == LinkType.Pump)
                return WaterAssetType.Pump;
            else if (nt >= LinkType.PRV)
                return WaterAssetType.Valve;
            else
                return WaterAssetType.Pipe;
        }
    }

    static public class QualUnitExtensions 
    {
        private const string u_HOURS = "hrs";
        private const string u_PERCENT = "% from";

        /// <summary>
        /// Matching ignores case: "HRS" gives HOURS, any text containing a percent sign (such as "%
        /// from") gives PERCENT, and everything else, including mg or ug, gives NONE. The answer
        /// comes only from the return value, because the enum receiver is a copy. A null s throws.
        /// </summary>
        public static QualUnit ToQualUnit(this QualUnit qu, string s) 
        {
            if (s.ToLower() == u_HOURS)
            {
                qu = QualUnit.HOURS;
                return QualUnit.HOURS;
            }
            else if (s.ToLower().Contains('%'))
                return QualUnit.PERCENT;

            else
                return QualUnit.NONE;
        }

        /// <summary>
        /// Writes the text token for a unit. MG_L and UG_L give mg and ug, which the parser above
        /// maps to NONE, and any other value gives an empty string.
        /// </summary>
        public static string ToQualUnit(this QualUnit qu)
        { 
            if (qu == QualUnit.HOURS)
                return u_HOURS;
            else if (qu == QualUnit.PERCENT)
                return u_PERCENT;
            else if (qu == QualUnit.MG_L)
                return "mg";
            else if (qu == QualUnit.UG_L)
                return "ug";
            else
                return "";
        }
    }

    static public class DemandModelExtensions 
    {
        private const string DDA = "DDA";
        private const string PDA = "PDA";

        /// <summary>
        /// The input is upper-cased, so "dda" and "Pda" are accepted. The receiver value is
        /// ignored, and unknown text gives NONE.
        /// </summary>
        public static DemandModel ToDemandModel(this DemandModel dm, string s)
        {
            if (s.ToUpper() == DDA)
                return DemandModel.DDA;
            else if (s.ToUpper() == PDA)
                return DemandModel.PDA;
            else
                return DemandModel.NONE;
        }
    }
}
