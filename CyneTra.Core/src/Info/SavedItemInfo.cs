namespace CyneTra.Core.Info
{
    /// <summary>
    /// Minimal named record with a comment and a search tag; nothing here checks that Name is
    /// unique.
    /// </summary>
    public class SavedItemInfo
    {
        /// <summary>
        /// The name of saved item. It is unique.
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
    }
}
