namespace CyneTra.Application
{
    /// <summary>
    /// The map's settings that the services read: the custom coordinate system the map is set upon.
    /// </summary>
    public class MapService
    {
        public string CustomCoordSystemUpon { get; set; }
    }
}
