/*
 * Holds a fixed array of twelve layer mappings, each created with default values so no slot starts
 * null.
 */
namespace CyneTra.Core.Info
{
    public class NetworkImportSettings
    {
        public LayerMappingInfo[] LayerMappingInfo = new LayerMappingInfo[12];

        public NetworkImportSettings()
        {


            for (int n = 0; n < 12; n++)
            {
                this.LayerMappingInfo[n] = new Info.LayerMappingInfo();
            }

        }
    }
}
