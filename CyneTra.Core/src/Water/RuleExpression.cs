using System;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A simple Rule based Control Expression.
    /// </summary>
    [Serializable]
    public class RuleExpression
    {
        /// <summary>
        /// Named expression text, stored as a raw string without parsing.
        /// </summary>
        public string Name { get; set; }

        public string Expression { get; set; }
    }
}
