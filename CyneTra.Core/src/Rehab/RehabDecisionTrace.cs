namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// Represents a record tracking the decision-making flow, path, or event process 
    /// within a rehabilitation operation.
    /// </summary>
    public class RehabDecisionTrace
    {
        /// <summary>
        /// Gets or sets the unique identifier for the asset being evaluated.
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// Gets or sets the unique node identifier in the decision tree.
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// Gets or sets the human-readable description of the decision node.
        /// </summary>
        public string NodeDescription { get; set; }

        /// <summary>
        /// Gets or sets the query text or condition phrase executed at this node.
        /// </summary>
        public string QueryText { get; set; }

        /// <summary>
        /// Gets or sets the name of the data source or table act as input.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Gets or sets the special query type (e.g., External Rehab Status).
        /// </summary>
        public string SpecialQueryType { get; set; }

        /// <summary>
        /// Gets or sets the evaluation result of the branch (True or False).
        /// </summary>
        public string BranchResult { get; set; }

        /// <summary>
        /// Gets or sets the name of the left-hand operand.
        /// </summary>
        public string LeftValueName { get; set; }

        /// <summary>
        /// Gets or sets the numeric value of the left-hand operand, if numeric.
        /// </summary>
        public double? LeftValue { get; set; }

        /// <summary>
        /// Gets or sets the text value of the left-hand operand, if applicable.
        /// </summary>
        public string LeftValueText { get; set; }

        /// <summary>
        /// Gets or sets the comparison operator applied.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Gets or sets the name of the right-hand operand.
        /// </summary>
        public string RightValueName { get; set; }

        /// <summary>
        /// Gets or sets the numeric value of the right-hand operand, if numeric.
        /// </summary>
        public double? RightValue { get; set; }

        /// <summary>
        /// Gets or sets the text value of the right-hand operand, if applicable.
        /// </summary>
        public string RightValueText { get; set; }

        /// <summary>
        /// Gets or sets the detailed serialized detail of the sub-query evaluation.
        /// </summary>
        public string DetailJson { get; set; }
    }
}
