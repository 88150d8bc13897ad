using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// A named group of query strings; the class does not enforce the uniqueness of Name.
    /// </summary>
    public class QuerySetInfo
    {
        /// <summary>
        /// The name of query set. It is unique.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A more detailed description.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// search tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// The queries.
        /// </summary>
        public List<string> Queries { get; set; }
    }
}
