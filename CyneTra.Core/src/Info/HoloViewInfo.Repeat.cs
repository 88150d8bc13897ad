/*
 * Carries a HoloView request for either a pipe inspection or a manhole inspection. The constructor
 * overload that is called sets DrawManhole, fills the matching inspection property and takes
 * AssetID from it. Both overloads start with PauseVideo false.
 */
using CyneTra.Core;

using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class HoloViewInfo
    {
        public bool DrawManhole { get; set; } = false;
        public Inspection Inspection { get; set; }
        public FaultViewPipe FaultViewPipe { get; set; }
        public bool RefreshView { get; set; }
        public double Distance { get; set; }
        public bool PlayVideo { get; set; }
        public bool PauseVideo { get; set; }
        public string AssetID { get; set; }

        public ManholeInspection ManholeInspection { get; set; }
        /// <summary>
        /// ManholeDraftRehabs starts empty, and neither constructor fills it.
        /// </summary>
        public List<DraftRehabResult> ManholeDraftRehabs { get; set; } = new List<DraftRehabResult>();

        /// <summary>
        /// Pipe overload: DrawManhole is false and the video plays by default. AssetID comes from
        /// the inspection's PipeID, or from the fault view pipe's PipeID when there is no
        /// inspection; with both null, AssetID stays null.
        /// </summary>
        public HoloViewInfo(CyneTra.Core.Survey.Inspection pInspection, CyneTra.Core.Survey.FaultViewPipe pFaultViewPipe, 
            bool bRefreshView =true, double rDistance = 0, bool pPlayView=true)
        {
            DrawManhole = false;
            Inspection = pInspection;
            FaultViewPipe = pFaultViewPipe;
            RefreshView = bRefreshView;
            Distance = rDistance;
            PlayVideo = pPlayView;
            PauseVideo = false;
            if (pInspection != null)
                AssetID = pInspection.PipeID;
            else if (pFaultViewPipe != null)
                AssetID = pFaultViewPipe.PipeID;
        }

        /// <summary>
        /// Manhole overload: DrawManhole is true and the video is off by default. AssetID comes
        /// only from the manhole inspection, and the fault view pipe is stored but not used for the
        /// id.
        /// </summary>
        public HoloViewInfo(ManholeInspection pInspection, CyneTra.Core.Survey.FaultViewPipe pFaultViewPipe, bool bRefreshView = true, double rDistance = 0, bool pPlayView = false)
        {
            DrawManhole = true;
            ManholeInspection = pInspection;
            FaultViewPipe = pFaultViewPipe;
            RefreshView = bRefreshView;
            Distance = rDistance;
            PlayVideo = pPlayView;
            PauseVideo = false;
            if (pInspection != null)
                AssetID = pInspection.AssetId;
        }
    }
}
