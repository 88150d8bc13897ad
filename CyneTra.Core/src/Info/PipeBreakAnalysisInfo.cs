/*
 * Holds the pipe breaks for an analysis, each with a pipe ID, a start time and a size. The start
 * time is stored as whole seconds in a private property and shown or edited as an "HH:MM" string,
 * converted with ModelUtl.GetSeconds on set and GetTime on get.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class PipeBreakAnalysisInfo
    {
        public List<PipeBreakInfo> PipeBraks { get; set; }
        public PipeBreakAnalysisInfo()
        {
        }
    }

    public class PipeBreakInfo
    {
        #region Properties
        [DisplayName("Pipe ID")]

        public string AssetID { get; set; }

        /// <summary>
        /// Hidden from the property grid and private, so it can only be changed through
        /// PipeBreakTime.
        /// </summary>
        [Browsable(false)]
        int BreakTime { get; set; }
        [DisplayName("Break Start Time")]
        [Description("Start time of pipe break.")]
        public string PipeBreakTime
        { 
            get
            {
                return GetTime(BreakTime);
            }
            set
            { 
                // Reading the value back goes through GetTime, which drops any seconds, so it may
                // not match the string that was set.
                BreakTime = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }
        /// <summary>
        /// The break size defaults to 1.
        /// </summary>
        [DisplayName("Break Size")]
        public double Size { get; set; } = 1;
        #endregion


        /// <summary>
        /// Drops the seconds and does not wrap at 24 hours; for example 5430 s gives "01:30" and
        /// 90000 s gives "25:00".
        /// </summary>
        private string GetTime(int nSeconds)
        {
            int nHr = nSeconds / 3600;
            int nMin = (nSeconds % 3600) / 60;
            return string.Format("{0:D2}:{1:D2}", nHr, nMin);
        }
    }
}
