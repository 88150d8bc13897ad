using System.Linq;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// object to update model data (sent from UI)
    /// </summary>
    public class ModelCmdInfo
    {
        /// <summary>
        /// DataObject is untyped; the receiver must cast it according to ModelCmdType and
        /// AssetType.
        /// </summary>
        public ModelCmdType ModelCmdType { get; set; }
        public string ID { get; set; }
        public bool CloneObject { get; set; } = false;
        public int AssetType { get; set; }
        public int SubType { get; set; } = -1;
        public object DataObject { get; set; }
        /// <summary>
        /// this property is to pass the ordered category list of an asset type so we can init the correct ordered category collection
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// AssetType starts at -1 and SubType at -1, so a command that never sets them can be told
        /// apart from a real type 0.
        /// </summary>
        public ModelCmdInfo()
        {
            ID = "";
            DataObject = null;
            AssetType = -1;
        }
    }
}
