namespace CyneTra.AssetModule.FloodModeling
{
    /// <summary>
    /// A model node's location with its head and flooding, at the current time step and the
    /// worst over the run, written into the HGLPoints feature class for the flood map.
    /// </summary>
    public class HGLPoint
    {
        public string AssetId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double HGL { get; set; }
        public double MaxHGL { get; set; }
        public double Flooding { get; set; }
        public double MaxFlooding { get; set; }

        public HGLPoint(string sAssetId, double rX, double rY, double rHGL, double rMaxHGL, double rFlooding, double rMaxFlooding)
        {
            AssetId = sAssetId;
            X = rX;
            Y = rY;
            HGL = rHGL;
            MaxHGL = rMaxHGL;
            Flooding = rFlooding;
            MaxFlooding = rMaxFlooding;
        }
    }
}
