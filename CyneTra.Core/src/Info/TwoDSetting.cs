using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// 2D display settings.
    /// </summary>
    public class TwoDSetting
    {
        /// <summary>
        /// Show flow fection or not.
        /// </summary>
        public bool ShowFlowDirection { get; set; } = false;

        /// <summary>
        /// Velocity threshold.
        /// </summary>
        public double MinVelocity { get; set; } = 0.001;

        /// <summary>
        /// Show mesh among areas or not.
        /// </summary>
        public bool ShowMeshBoundary { get; set; } = true;

        /// <summary>
        /// Boundary color.
        /// </summary>
        public int BoundaryColor { get; set; } = Color.FromArgb(128, 128, 128).ToArgb();

        /// <summary>
        /// Boundary width.
        /// </summary>
        public double BoundaryWidth { get; set; } = 1;

        /// <summary>
        /// Show uncalssed or not.
        /// </summary>
        public bool ShowUnclassed { get; set; } = false;

        /// <summary>
        /// Blank tiny depth area or not.
        /// </summary>
        public bool BlankTinyDepth { get; set; } = false;

        /// <summary>
        /// min depth to blank
        /// </summary>
        public double MinDepth { get; set; } = 0.05;

        /// <summary>
        /// Area layer name.
        /// </summary>
        public string TwoDAreaLayer { get; set; } = "";
    }

    /// <summary>
    /// 2D model info.
    /// </summary>
    public class TwoDModelInfo
    {
        /// <summary>
        /// The name of 2D model. It is unique.
        /// </summary>
        public string Name { get; set; } = "Base";

        /// <summary>
        /// 2D areas.
        /// </summary>
        public List<TwoDAreaInfo> TwoDAreas { get; set; }

        /// <summary>
        /// Void layers.
        /// </summary>
        public List<VoidLayer> VoidLayers { get; set; }

        /// <summary>
        /// Mesh area layers.
        /// </summary>
        public List<MeshAreaLayer> MeshAreaLayers { get; set; }


        /// <summary>
        /// Breakline layers.
        /// </summary>
        public List<BreakLineLayer> BreakLineLayers { get; set; }

        /// <summary>
        /// Wall layers.
        /// </summary>
        public WallLayer WallLayer { get; set; }

        /// <summary>
        /// Boundary line layer.
        /// </summary>
        public BoundaryLineLayer BoundaryLineLayer { get; set; }

        /// <summary>
        /// Point source layer.
        /// </summary>
        public PointSourceLayer PointSourceLayer { get; set; }
    }
}
