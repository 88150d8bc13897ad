using System.Collections.Generic;


namespace CyneTra.Core.Info
{
    /// <summary>
    /// Options for pushing asset changes into the named scenarios.
    /// </summary>
    public class ScenarioPushInfo
    {
        /// <summary>
        /// Scenarios need to be pushed.
        /// </summary>
        public List<string> Scenarios { get; set; }
        /// <summary>
        /// Eleven field slots by default; the setter replaces the array, so its length can change.
        /// </summary>
        private string[] SelectedUpdateFields = new string[11];
        /// <summary>
        /// Selected update fields.
        /// </summary>
        public string[] SelectedFields
        {
            get { return SelectedUpdateFields; }
            set { SelectedUpdateFields = value; }
        }


        /// <summary>
        /// Append new assets.
        /// </summary>
        public bool AppendNew { get; set; } = false;

        /// <summary>
        /// Update geometry.
        /// </summary>
        public bool UpdateGeometry { get; set; } = false;

        /// <summary>
        /// Update fields.
        /// </summary>
        public bool UpdateFields { get; set; } = false;

        /// <summary>
        /// Apply selection rule.
        /// </summary>
        public bool ApplySelection { get; set; } = false;

        /// <summary>
        /// Update non-network data (patterns, curves, etc).
        /// </summary>
        public bool UpdateNonAsset { get; set; } = false;
    }
}
