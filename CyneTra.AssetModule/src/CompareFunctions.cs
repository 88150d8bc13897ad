/*
 * Comparison holders for water network data. Each Compare type inherits an element or option type,
 * so it carries that type's own fields. It adds a Changed string and a CurrentScenario list of the
 * same base type, so one object holds a record next to entries of its type labelled current
 * scenario. Controls go through ControlData, which flattens an asset's controls into one joined
 * string. Rules are held as plain text, two strings side by side. These types only hold data;
 * nothing here fills or compares them.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Water;
using Control = CyneTra.Core.Water.Control;

namespace CyneTra.AssetModule
{
    #region CompareJunction
    public class CompareJunction : Junction, IChanged
    {
        public string Changed { get; set; }

        /// <summary>
        /// A list rather than a single item, so it may hold zero, one or several entries of the
        /// base type.
        /// </summary>
        public virtual List<Junction> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareTank
    public class CompareTank : Tank, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Tank> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareReservoir
    public class CompareReservoir : Reservoir, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Reservoir> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareControl
    /// <summary>
    /// Inherits ControlData rather than Control, so it carries AssetId and the joined Statements
    /// text, and its CurrentScenario holds ControlData.
    /// </summary>
    public class CompareControl : ControlData, IChanged
    {
        public string Changed { get; set; }
        public virtual List<ControlData> CurrentScenario { get; set; }
    }
    #endregion

    #region ControlData
    public class ControlData
    {
        public string AssetId { get; set; }
        /// <summary>
        /// Read-only and rebuilt on every read, so it reflects Controls as they are at that moment.
        /// For controls whose statements are A and B it gives "A, B", and an empty list gives "".
        /// Controls must not be null, since LINQ Select throws on a null source.
        /// </summary>
        public string Statements {
            get
            {
                return string.Join(", ", Controls.Select(c => c.GetStatement()));
            }
        }
        public virtual List<Control> Controls { get; set; }
    }
    #endregion

    #region CompareRule
    public class CompareRule
    {
        /// <summary>
        /// Both scenarios are kept as plain strings, with no element type or list as the other
        /// Compare types have.
        /// </summary>
        public string CurrentScenario { get; set; }
        public string CompareScenario { get; set; }
    }
    #endregion

    #region RuleData
    public class RuleData
    {
        /// <summary>
        /// Unlike ControlData.Statements, this is stored text that callers set directly.
        /// </summary>
        public string Statements {
            get;
            set;
        }
    }
    #endregion

    #region ComparePump
    public class ComparePump : Pump, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Pump> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareValve
    public class CompareValve : Valve, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Valve> CurrentScenario { get; set; }
    }
    #endregion

    #region ComparePipe
    public class ComparePipe : Pipe, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Pipe> CurrentScenario { get; set; }
    }
    #endregion

    #region ComparePattern
    public class ComparePattern : Pattern, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Pattern> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareCurve
    public class CompareCurve : Curve, IChanged
    {
        public string Changed { get; set; }
        public virtual List<Curve> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareOptionHydraulic
    public class CompareOptionHydraulic : OptionHydraulic, IChanged
    {
        public string Changed { get; set; }
        public virtual List<OptionHydraulic> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareOptionQuality
    public class CompareOptionQuality : OptionQuality, IChanged
    {
        public string Changed { get; set; }
        public virtual List<OptionQuality> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareOptionReaction
    public class CompareOptionReaction : OptionReaction, IChanged
    {
        public string Changed { get; set; }
        public virtual List<OptionReaction> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareOptionTime
    public class CompareOptionTime : OptionTime, IChanged
    {
        public string Changed { get; set; }
        public virtual List<OptionTime> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareOptionEnergy
    public class CompareOptionEnergy : OptionEnergy, IChanged
    {
        public string Changed { get; set; }
        public virtual List<OptionEnergy> CurrentScenario { get; set; }
    }
    #endregion

    #region CompareDemand
    public class CompareDemand : Demand, IChanged
    {
        /// <summary>
        /// The only Compare type with a constructor, so one can be made only with a Junction at
        /// hand, which is passed straight to the Demand base constructor.
        /// </summary>
        public CompareDemand(Junction pJunction) : base(pJunction)
        {
        }

        public string Changed { get; set; }
        public virtual List<Demand> CurrentScenario { get; set; }
    }
    #endregion
}
