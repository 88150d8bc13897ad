/*
 * Holds geo fields as a map from each key to its own name-to-value dictionary, starting empty.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Shapes;

namespace CyneTra.Core.Info
{
    public class GeoLayerRecord
    {
        public Dictionary<string, Dictionary<string, object>> GeoFields = new Dictionary<string, Dictionary<string, object>>();
    }
}
