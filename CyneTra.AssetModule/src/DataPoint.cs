/*
 * Holds the data behind node and link profiles: per-asset records with SWMM output results and
 * summary arrays, plus small point classes that pair a distance with elevations, labels or
 * defects. Summary values are read by index through GetSummaryValue, which turns a missing array
 * or out-of-range index into 0. The node's MaxDepthTime builds on that by reading one summary slot
 * and formatting it with SWMMModelInfo.GetSWMMTime. The point classes carry no logic and are plain
 * containers.
 */
#nullable disable

using DevExpress.XtraCharts;
using CyneTra.Core;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using CyneTra.Editor.SWMM;
using System.Collections.Generic;

namespace CyneTra.AssetModule
{
    public class NodeProfileData
    {
        public string AssetId { get; set; }
        public int AssetType { get; set; } // Use NodeType int

        public long NetworkIndex { get; set; } // nwkid of node for Find SWMM Result

        public List<Dictionary<string, float>> OutputResult { get; set; }
        public double InvertElevation { get; set; }
        public double Depth { get; set; }

        public double X { get; set; }

        public double Y { get; set; }


        public double[] Summary { get; set; }

        /// <summary>
        /// Returns 0 instead of failing when Summary is null or nIndex is past its end; for a
        /// three-element array, index 3 gives 0. A negative index passes the length check, throws
        /// on access, and the catch also turns that into 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return 0;

            try
            {
                return Summary[nIndex];
            }
            catch { return 0; }
        }
        /// <summary>
        /// Computed on each read from summary slot 3, so it follows whatever Summary currently
        /// holds.
        /// </summary>
        public string MaxDepthTime
        {
            get
            {
                double dMaxDepthTime = GetSummaryValue(3);
                // Zero or below, including the 0 returned for a short or missing Summary, gives
                // null rather than a formatted time; for example, a two-element Summary yields
                // null.
                if (dMaxDepthTime <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(dMaxDepthTime);
            }
        }
    }

    public class GroundPoint
    {
        public double Distance { get; set; }
        public double Elevation { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class LinkProfileData
    {
        public string AssetId { get; set; }
        public int AssetType { get; set; }
        public long NetworkIndex { get; set; }   // nwkid of link(conduct) for Find SWMM Result

        public XSection XSection { get; set; }   // Cross section

        // Get output result from text file start to last		
        public List<Dictionary<string, float>> OutputResult { get; set; }

        //Start Node ID		
        public string FromId { get; set; }

        //End Node ID		
        public string ToId { get; set; }

        public double Length { get; set; }

        public double Roughness { get; set; }

        public double FromOffset { get; set; }

        public double ToOffset { get; set; }

        //Proposed Size		
        public double Size { get; set; }

        //Max capacity from Hydraulic Analyzer		
        public double MaxCapacity { get; set; }

        public double Slope { get; set; }

        public double MaxDD { get; set; }

        public double MaxQQ { get; set; }

        public double MaxFlow { get; set; }

        public double MaxDepth { get; set; }

        public double DCap { get; set; }

        public double RDCap { get; set; }

        public double ProposedSize { get; set; }

        public double PeakFlow { get; set; }
        public double PeakDepth { get; set; }
        public double PeakDD { get; set; }
        public double PeakQQ { get; set; }

        // Add Summary
        public double[] Summary { get; set; }

        /// <summary>
        /// Same rules as the node version: a null Summary, an index at or past its length, or an
        /// access that throws all give 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return 0;

            try
            {
                return Summary[nIndex];
            }
            catch { return 0; }
        }

        /// <summary>
        /// Nests a second link's full data inside this one; it stays null unless set.
        /// </summary>
        public LinkProfileData DualDrainage { get; set; } = null;

    }

    #region Data Matrix

    /// <summary>
    /// One node placed on a profile: Distance is its position along the run, with invert, ground
    /// and water elevations at that spot. MaxDepthTime here is a plain stored string, unlike the
    /// computed property on NodeProfileData.
    /// </summary>
    public class NodeDataPoint
    {
        public string AssetId { get; set; }
        public int AssetType { get; set; } // Use NodeType int
        public double Distance { get; set; }
        public double InvertElevation { get; set; }
        public double GroundElevation { get; set; }
        public double WaterElevation { get; set; }  // HGL/WSE
        public double Head { get; set; }
        public double Depth { get; set; }
        public string MaxDepthTime { get; set; }
        public string Label { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// One link's conduit at a given distance, with its lower, upper and water elevations.
    /// </summary>
    public class LinkDataPoint
    {
        public string AssetId { get; set; }
        public double Distance { get; set; }
        public double ConduitLowerElevation { get; set; }
        public double ConduitUpperElevation { get; set; }
        public double ConduitWaterElevation { get; set; }
    }

    /// <summary>
    /// A surface-water band at a distance, bounded by lower and upper elevations.
    /// </summary>
    public class SurfaceWaterDataPoint
    {

        public double Distance { get; set; }
        public double LowerElevation { get; set; }
        public double UpperElevation { get; set; }
    }

    /// <summary>
    /// Places a text label for an asset at a distance and elevation.
    /// </summary>
    public class LinkLabelPoint
    {
        public string AssetId { get; set; }
        public double Distance { get; set; }
        public double Elevation { get; set; }
        public string Label { get; set; }
    }
    #endregion


    /// <summary>
    /// A defect code with its DefectCodeType category and score, placed at a distance and
    /// elevation.
    /// </summary>
    public class LinkDefectPoint
    {
        public string Defect { get; set; }
        public DefectCodeType Category { get; set; }
        public double Score { get; set; }
        public double Distance { get; set; }
        public double Elevation { get; set; }

    }
}
