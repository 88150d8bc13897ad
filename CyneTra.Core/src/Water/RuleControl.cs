using System;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A simple Rule for the controls in WaterNetwork.
    /// </summary>
    [Serializable]
    public class RuleControl
    {
        /*
            RULE 3
            IF PRESSURE JUNC 15 ABOVE 40
            THEN PIPE 330 OPEN 

            RULE 3A
            IF PRESSURE AT NODE 15 > 40
            THEN PIPE 330 STATUS = OPEN
         */

        public RuleStatementType RuleStatementType { get; set; }
        /// <summary>
        /// Defaults to empty strings so the text fields are never null on a new rule.
        /// </summary>
        public string KeyWord { get; set; } = "";
        public string RuleID { get; set; } = "";
        public int Order { get; set; } = 0;
        public RuleCondition Condition { get; set; }

        public RuleAction Action { get; set; }

        public RuleVariable Variable { get; set; }

        public RuleExpression Expression { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// All parts are created up front so a rule can be filled in field by field without null
        /// checks.
        /// </summary>
        public RuleControl()
        {
            Condition = new RuleCondition();
            Action = new RuleAction();
            Variable = new RuleVariable();
            Expression = new RuleExpression();
        }
    }
}
