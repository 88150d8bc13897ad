// Stand-in for UIArmor / UIArmorCore / UIArmorDDM, the video defect-detection engine behind the
// fault view: plain. The engine and its video decoder are not available here, so no video opens
// (GetVideoInfo answers null) and a scan finds no defect maps.
using System.Drawing;

namespace UIArmor
{
    /// <summary>The code names this namespace in using lines only.</summary>
    public static class UIArmorLibrary
    {
    }
}

namespace UIArmorCore
{
    /// <summary>The code names this namespace in using lines only.</summary>
    public static class UIArmorCoreLibrary
    {
    }
}

namespace UIArmorCore.Data
{
    /// <summary>Duration and frame size of a video.</summary>
    public class VideoInfo
    {
        public TimeSpan Duration { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}

namespace UIArmorDDM.Data
{
    /// <summary>Defect codes found by a scan.</summary>
    public enum NASCCOCode
    {
        None,
    }

    public enum ImageRenderMode
    {
        DefectsOnly,
        OriginalVideoFrameWithDefects,
    }

    /// <summary>One defect found in a frame, in pixels.</summary>
    public class Defect
    {
        public Rectangle Bounds { get; set; }

        public List<Point> Outline { get; set; } = new List<Point>();

        public double Area { get; set; }

        public double LengthInPixels { get; set; }

        public double Depth { get; set; }
    }

    /// <summary>The defects found at one position of a video.</summary>
    public class DefectMap
    {
        public int Seconds { get; set; }

        public int OClock { get; set; }

        public NASCCOCode NASCCO { get; set; }

        public List<Defect> Defects { get; set; } = new List<Defect>();

        /// <summary>Drawing the defect image needs the engine's video frames; the stand-in writes nothing.</summary>
        public void Render(string outputFile, ImageRenderMode mode, bool overwrite, double diameter)
        {
        }

        public static string GetNASCCODescription(NASCCOCode code) => code == NASCCOCode.None ? string.Empty : code.ToString();
    }

    /// <summary>Detection settings of profile defects.</summary>
    public class ProfileDefect
    {
        public static ProfileDefectParams Params { get; } = new ProfileDefectParams();
    }

    public class ProfileDefectParams
    {
        /// <summary>Smallest defect size kept, as a fraction of the frame.</summary>
        private double m_rSizePercent;

        public void SetSizePercent(double sizePercent)
        {
            m_rSizePercent = sizePercent;
        }
    }
}

namespace UIArmorDDM
{
    /// <summary>The code names this namespace in using lines only.</summary>
    public static class UIArmorDDMLibrary
    {
    }
}

namespace UIArmorDDM.Engine
{
    using UIArmorCore.Data;
    using UIArmorDDM.Data;

    public static class DefectEngine
    {
        /// <summary>No video decoder here: no video opens.</summary>
        public static VideoInfo GetVideoInfo(string videoFile) => null;

        /// <summary>No video decoder here: a scan finds no defect maps.</summary>
        public static IEnumerable<DefectMap> ScanVideo(string videoFile, int startSeconds, int stepSeconds, int endSeconds)
        {
            yield break;
        }
    }
}
