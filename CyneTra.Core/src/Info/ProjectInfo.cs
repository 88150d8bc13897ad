using System;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Holds the locations a project uses. Nothing in this class checks that the folder, connection
    /// string or key match each other.
    /// </summary>
    public class ProjectInfo
    {

        /// <summary>
        /// The Absolute path using for FileSource.ConnectionParameters
        /// </summary>
        public String ProjectFolder { get; set; }


        /// <summary>
        /// Connection string represented the GeoPackage.ProjectInfo
        /// </summary>
        public String ConnectionString { get; set; }


        /// <summary>
        ///  The relative key using for DigitalTwin
        /// </summary>
        public String ProjectKey { get; set; }

        public ProjectInfo() { }
    }
}
