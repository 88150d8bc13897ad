/*
 * Models rule-based control statements as plain data. RuleControl carries a keyword, rule ID,
 * statement type, order and priority, and one instance each of RuleCondition, RuleVariable,
 * RuleExpression and RuleAction. RuleCondition, RuleVariable and RuleAction each translate their
 * own type enum into an integer asset type code through GetAssetType, returning -1 where no asset
 * code is listed.
 */
using System.Drawing.Design;
using CyneTra.Core.Info;
using CyneTra.Editor;

namespace CyneTra.Core.SWMM
{
    public class RuleControl
    {
        /// <summary>
        /// KeyWord and RuleID start as empty strings, so they are not null unless set to null.
        /// </summary>
        public string KeyWord { get; set; } = "";
        public string RuleID { get; set; } = "";

        public RuleStatementType RuleStatementType { get; set; }

        public RuleCondition Condition { get; set; }
        public RuleVariable Variable { get; set; }
        public RuleExpression Expression { get; set; }
        public RuleAction Action { get; set; }
        /// <summary>
        /// Order is set to 0 explicitly; Priority has no initializer and also starts at 0.
        /// </summary>
        public int Order { get; set; } = 0;
        public int Priority { get; set; }
        /// <summary>
        /// Creates all four parts up front, so a fresh rule can be filled in field by field without
        /// null checks on Condition, Action, Variable or Expression.
        /// </summary>
        public RuleControl()
        {
            Condition = new RuleCondition();
            Action = new RuleAction();
            Variable = new RuleVariable();
            Expression = new RuleExpression();

        }
    }

    public class RuleCondition
    {
        public RuleConditionAssetType DataType { get; set; }
        public string AssetID { get; set; }
        public string Parameter { get; set; }
        public CompareFieldOperation Relation { get; set; }
        /// <summary>
        /// Typed as object, so the comparison operand can hold any value; nothing here converts or
        /// checks it.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Maps DataType to a numeric asset code. Link and Conduit share code 8, while Simulation,
        /// Variable, Expression and any unlisted value keep -1. Example: Pump gives 4 and Gage
        /// gives 10.
        /// </summary>
        public int GetAssetType()
        {
            int nAssetType = -1;
            switch (DataType)
            {
                case RuleConditionAssetType.Simulation:
                    break;
                case RuleConditionAssetType.Node:
                    nAssetType = 0;
                    break;
                case RuleConditionAssetType.Link:
                    nAssetType = 8;
                    break;
                case RuleConditionAssetType.Conduit:
                    nAssetType = 8;
                    break;
                case RuleConditionAssetType.Pump:
                    nAssetType = 4;
                    break;
                case RuleConditionAssetType.Orifice:
                    nAssetType = 5;
                    break;
                case RuleConditionAssetType.Weir:
                    nAssetType = 6;
                    break;
                case RuleConditionAssetType.Outlet:
                    nAssetType = 7;
                    break;
                case RuleConditionAssetType.Gage:
                    nAssetType = 10;
                    break;
                case RuleConditionAssetType.Variable:
                    break;
                case RuleConditionAssetType.Expression:
                    break;
                default:
                    break;
            }
            return nAssetType;
        }
    }

    public class RuleVariable
    {
        public string Name { get; set; }
        public RuleVariableAssetType DataType { get; set; }
        public string AssetID { get; set; }
        public string Parameter { get; set; }
        /// <summary>
        /// Uses the same codes as RuleCondition.GetAssetType over RuleVariableAssetType; the switch
        /// lists no Variable or Expression cases, and Simulation or any unlisted value returns -1.
        /// </summary>
        public int GetAssetType()
        {
            int nAssetType = -1;
            switch (DataType)
            {
                case RuleVariableAssetType.Simulation:
                    break;
                case RuleVariableAssetType.Node:
                    nAssetType = 0;
                    break;
                case RuleVariableAssetType.Link:
                    nAssetType = 8;
                    break;
                case RuleVariableAssetType.Conduit:
                    nAssetType = 8;
                    break;
                case RuleVariableAssetType.Pump:
                    nAssetType = 4;
                    break;
                case RuleVariableAssetType.Orifice:
                    nAssetType = 5;
                    break;
                case RuleVariableAssetType.Weir:
                    nAssetType = 6;
                    break;
                case RuleVariableAssetType.Outlet:
                    nAssetType = 7;
                    break;
                case RuleVariableAssetType.Gage:
                    nAssetType = 10;
                    break;
                default:
                    break;
            }
            return nAssetType;
        }
    }

    /// <summary>
    /// A named text expression; nothing here parses or validates Expression.
    /// </summary>
    public class RuleExpression
    {
        public string Name { get; set; }
        public string Expression { get; set; }
    }

    public class RuleAction
    {
        public RuleActionLinkType LinkType { get; set; }
        public string LinkID { get; set; }
        public RuleActionStatus Status { get; set; }
        public string Setting { get; set; }
        
        /// <summary>
        /// Only the five link kinds have cases, with the same codes as the condition and variable
        /// mappings, for example Orifice to 5 and Conduit to 8; any other LinkType returns -1.
        /// </summary>
        public int GetAssetType()
        {
            int nAssetType = -1;
            switch (LinkType)
            {
                case RuleActionLinkType.Conduit:
                    nAssetType = 8;
                    break;
                case RuleActionLinkType.Pump:
                    nAssetType = 4;
                    break;
                case RuleActionLinkType.Orifice:
                    nAssetType = 5;
                    break;
                case RuleActionLinkType.Weir:
                    nAssetType = 6;
                    break;
                case RuleActionLinkType.Outlet:
                    nAssetType = 7;
                    break;
                default:
                    break;

            }
            return nAssetType;
        }
    }
}
