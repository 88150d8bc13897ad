using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class ProgressStatusInfo
    {

        public BackgroundWorker Worker { get; set; }
        public DoWorkEventArgs WorkEventArgs { get; set; }
        public int NumberToCompute { get; set; } = 0;
        /// <summary>
        /// Holds the highest percentage shown so far, so that progress updates can skip values that
        /// would not move the bar.
        /// </summary>
        public int HighestPercentageReached { get; set; } = 0;
        public string DialogTitle { get; set; } = "Status";
        public string Message { get; set; } = "Progressing...";
        public string Status { get; set; } = "";
        /// <summary>
        /// Canceled records that a stop was asked for, and Cancelable controls whether the dialog
        /// lets the user ask.
        /// </summary>
        public bool Canceled { get; set; } = false;
        public bool Cancelable { get; set; } = true;
        public bool ShowPercentage { get; set; } = true;
        public int CommendIndex { get; set; } = 0;
        public bool ToFix { get; set; } = false;

        public object SenderObject { get; set; } = null;
        /// <summary>
        /// Set when the work finished but with warnings, WarningSummary telling what they were.
        /// </summary>
        public bool CompletedWithWarning { get; set; } = false;
        public string WarningSummary { get; set; }

        /// <summary>Whether a stop was asked for (the same as Canceled).</summary>
        public bool IsCancel => Canceled;

        /// <summary>Set when the status line was written by hand rather than by a counted step.</summary>
        public bool UserEdited { get; set; }

        /// <summary>Puts the text on the dialog's status line; it shows on the next refresh.</summary>
        public void UpdateContent(string sContent)
        {
            Status = sContent;
        }

        public void ClearUserEdited()
        {
            UserEdited = false;
        }


        /// <summary>
        /// Only the title is set here; the worker and its event args must be given before the
        /// object is used for background work.
        /// </summary>
        public ProgressStatusInfo(string sTitle)
        {
            DialogTitle = sTitle;
        
        }


    }

}
