/*
 * Packs the request for opening an inspection viewer: either a pipe inspection or a manhole
 * inspection, plus a fault-view pipe, a distance, and refresh, play and pause flags. Each
 * constructor picks one mode and sets DrawManhole to match; the pipe mode starts playback by
 * default and the manhole mode does not. AssetID is derived from whichever source object was
 * given.
 */
using CyneTra.Core.Survey;

namespace CyneTra.Core.Info
{
    public class HoloViewInfo
    {
        public bool DrawManhole { get; set; } = false;

        public CyneTra.Core.Survey.Inspection Inspection { get; set; }

        public CyneTra.Core.Survey.FaultViewPipe FaultViewPipe { get; set; }
        public bool RefreshView { get; set; }
        public double Distance { get; set; }

        /// <summary>
        /// Starts as an empty list, and neither constructor fills it.
        /// </summary>
        public System.Collections.Generic.List<CyneTra.Core.Rehab.DraftRehabResult> ManholeDraftRehabs { get; set; } = new System.Collections.Generic.List<CyneTra.Core.Rehab.DraftRehabResult>();

        public bool PlayVideo { get; set; }

        public bool PauseVideo { get; set; }

        /// <summary>
        /// asset id base on which inspection or manhole inspection trying to open
        /// </summary>
        public string AssetID { get; set; }

        public CyneTra.Core.Survey.ManholeInspection ManholeInspection { get; set; }
        public HoloViewInfo(CyneTra.Core.Survey.Inspection pInspection, CyneTra.Core.Survey.FaultViewPipe pFaultViewPipe, bool bRefreshView = true, double rDistance = 0, bool pPlayView = true)
        {
            DrawManhole = false;
            this.Inspection = pInspection;
            this.FaultViewPipe = pFaultViewPipe;
            this.RefreshView = bRefreshView;
            this.Distance = rDistance;
            this.PlayVideo = pPlayView;
            this.PauseVideo = false;
            // The inspection's PipeID wins over the fault-view pipe's; if both are null, AssetID
            // stays null.
            if (pInspection != null)
                AssetID = pInspection.PipeID;
            else if (pFaultViewPipe != null)
                AssetID = pFaultViewPipe.PipeID;
        }

        public HoloViewInfo(CyneTra.Core.Survey.ManholeInspection pInspection, CyneTra.Core.Survey.FaultViewPipe pFaultViewPipe, bool bRefreshView = true, double rDistance = 0, bool pPlayView = false)
        {
            DrawManhole = true;
            this.ManholeInspection = pInspection;
            this.FaultViewPipe = pFaultViewPipe;
            this.RefreshView = bRefreshView;
            this.Distance = rDistance;
            this.PlayVideo = pPlayView;
            this.PauseVideo = false;
            // Only the manhole inspection supplies the id here; the fault-view pipe is not used as
            // a fallback.
            if (pInspection != null)
                AssetID = pInspection.AssetId;
        }
    }
}
