/*
 * Models one statement of an SWMM control rule as nested plain objects. RuleControl carries the
 * statement type, keyword, rule ID, order and priority, and owns one condition, variable,
 * expression and action. The constructor creates all four parts, so none of them is null whatever
 * the statement type is. RuleCondition, RuleVariable and RuleAction each map their own asset-kind
 * enum to an SWMMAssetType integer through GetAssetType, and return -1 for kinds with no mapped
 * asset type.
 */
using Newtonsoft.Json;

using System;

using CyneTra.Core.Info;


namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// SWMM rule control class
    /// </summary>
    public class RuleControl
    {
        #region  ----  Properties  ----

        #region  ----  Model  ----

        public RuleStatementType RuleStatementType { get; set; }

        public string KeyWord { get; set; } = "";

        public string RuleID { get; set; } = "";

        public int Order { get; set; } = 0;

        public RuleCondition Condition { get; set; }

        public RuleVariable Variable { get; set; }

        public RuleExpression Expression { get; set; }

        public RuleAction Action { get; set; }

        public int Priority { get; set; }
        #endregion  ----  Model  ----

        #endregion  ----  Properties  ----

        #region  ----  Event  ----


        #endregion  ----  Event  ----

        #region  ----  Constructor  ----

        /// <summary>
        /// Creating every part here lets callers set fields such as Condition.AssetID directly.
        /// Parts that the statement type does not use keep their default values.
        /// </summary>
        public RuleControl()
        {
            Condition = new RuleCondition();
            Action = new RuleAction();
            Variable = new RuleVariable();
            Expression = new RuleExpression();
        }
        #endregion  ----  Constructor  ----

        #region  ----  Methods  ----


        #endregion  ----  Methods  ----
    }


    /// <summary>
    /// Asset kind and ID, parameter, comparison operator and comparand of a rule condition. Value
    /// is an object, so any kind of comparand can be stored.
    /// </summary>
    public class RuleCondition
    {
        #region  ----  Properties  ----

        #region  ----  Model  ----

        public RuleConditionAssetType DataType { get; set; }

        public string AssetID { get; set; }

        public string Parameter { get; set; }

        public CompareFieldOperation Relation { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Translates DataType into an SWMMAssetType integer. Node maps to Manhole, while Link and
        /// Conduit both map to Conduit; Simulation, Variable and Expression give -1. For example,
        /// DataType Weir gives (int)SWMMAssetType.Weir.
        /// </summary>
        public int GetAssetType()
        {
            var nAssetType = -1;

            switch (DataType)
            {
                case RuleConditionAssetType.Simulation:
                    break;
                case RuleConditionAssetType.Node:
                    nAssetType = (int)SWMMAssetType.Manhole;
                    break;
                case RuleConditionAssetType.Link:
                    nAssetType = (int)SWMMAssetType.Conduit;
                    break;
                case RuleConditionAssetType.Conduit:
                    nAssetType = (int)SWMMAssetType.Conduit;
                    break;
                case RuleConditionAssetType.Pump:
                    nAssetType = (int)SWMMAssetType.Pump;
                    break;
                case RuleConditionAssetType.Orifice:
                    nAssetType = (int)SWMMAssetType.Orifice;
                    break;
                case RuleConditionAssetType.Weir:
                    nAssetType = (int)SWMMAssetType.Weir;
                    break;
                case RuleConditionAssetType.Outlet:
                    nAssetType = (int)SWMMAssetType.Outlet;
                    break;
                case RuleConditionAssetType.Gage:
                    nAssetType = (int)SWMMAssetType.Gage;
                    break;
                case RuleConditionAssetType.Variable:
                    break;
                case RuleConditionAssetType.Expression:
                    break;
            }

            return nAssetType;
        }
        #endregion  ----  Model  ----

        #endregion  ----  Properties  ----
    }

    /// <summary>
    /// Named reference to one parameter of a simulation or asset value.
    /// </summary>
    public class RuleVariable
    {
        #region  ----  Properties  ----

        #region  ----  Model  ----

        public string Name { get; set; }

        public RuleVariableAssetType DataType { get; set; }

        public string AssetID { get; set; }

        public string Parameter { get; set; }

        /// <summary>
        /// Same mapping as RuleCondition.GetAssetType. Simulation and any kind without a case give
        /// -1.
        /// </summary>
        public int GetAssetType()
        {
            var nAssetType = -1;

            switch (DataType)
            {
                case RuleVariableAssetType.Simulation:
                    break;
                case RuleVariableAssetType.Node:
                    nAssetType = (int)SWMMAssetType.Manhole;
                    break;
                case RuleVariableAssetType.Link:
                    nAssetType = (int)SWMMAssetType.Conduit;
                    break;
                case RuleVariableAssetType.Conduit:
                    nAssetType = (int)SWMMAssetType.Conduit;
                    break;
                case RuleVariableAssetType.Pump:
                    nAssetType = (int)SWMMAssetType.Pump;
                    break;
                case RuleVariableAssetType.Orifice:
                    nAssetType = (int)SWMMAssetType.Orifice;
                    break;
                case RuleVariableAssetType.Weir:
                    nAssetType = (int)SWMMAssetType.Weir;
                    break;
                case RuleVariableAssetType.Outlet:
                    nAssetType = (int)SWMMAssetType.Outlet;
                    break;
                case RuleVariableAssetType.Gage:
                    nAssetType = (int)SWMMAssetType.Gage;
                    break;
            }

            return nAssetType;
        }
        #endregion  ----  Model  ----

        #endregion  ----  Properties  ----
    }

    /// <summary>
    /// Named expression kept as plain text, with no parsing in this class.
    /// </summary>
    public class RuleExpression
    {
        #region  ----  Properties  ----

        #region  ----  Model  ----
        public string Name { get; set; }

        public string Expression { get; set; }
        #endregion  ----  Model  ----

        #endregion  ----  Properties  ----
    }

    /// <summary>
    /// Target link, new status and setting text of a rule action.
    /// </summary>
    public class RuleAction
    {
        #region  ----  Properties  ----

        #region  ----  Model  ----
        public RuleActionLinkType LinkType { get; set; }

        public string LinkID { get; set; }

        public RuleActionStatus Status { get; set; }

        public string Setting { get; set; }

        /// <summary>
        /// Maps only link kinds: Conduit, Pump, Orifice, Weir and Outlet. Any other LinkType gives
        /// -1; for example, Pump gives (int)SWMMAssetType.Pump.
        /// </summary>
        public int GetAssetType()
        {
            var nAssetType = -1;

            switch (LinkType)
            {
                case RuleActionLinkType.Conduit:
                    nAssetType = (int)SWMMAssetType.Conduit;
                    break;
                case RuleActionLinkType.Pump:
                    nAssetType = (int)SWMMAssetType.Pump;
                    break;
                case RuleActionLinkType.Orifice:
                    nAssetType = (int)SWMMAssetType.Orifice;
                    break;
                case RuleActionLinkType.Weir:
                    nAssetType = (int)SWMMAssetType.Weir;
                    break;
                case RuleActionLinkType.Outlet:
                    nAssetType = (int)SWMMAssetType.Outlet;
                    break;
            }

            return nAssetType;
        }
        #endregion  ----  Model  ----

        #endregion  ----  Properties  ----
    }
}
