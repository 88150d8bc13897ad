namespace CyneTra.AssetModule
{
    /// <summary>
    /// What one video defect scan reads (the video, the step in seconds, the pipe, its length and
    /// diameter, and whether frames keep their background) and whether it succeeded.
    /// </summary>
    public sealed class VideoScanInfo
    {
        public VideoScanInfo(string sVideo, int nStep, string sPipeID, double rLength, double rDiameter, bool bShowImageBackground)
        {
            Video = sVideo;
            Step = nStep;
            PipeID = sPipeID;
            Length = rLength;
            Diameter = rDiameter;
            ShowImageBackground = bShowImageBackground;
        }

        public string Video { get; }

        public int Step { get; }

        public string PipeID { get; }

        public double Length { get; }

        public double Diameter { get; }

        public bool ShowImageBackground { get; set; }

        public bool Successed { get; set; }
    }
}
