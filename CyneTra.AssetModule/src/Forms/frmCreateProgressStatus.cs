#nullable disable
using CyneTra.Core.Info;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Progress dialog for long runs. The caller attaches its work to BackgroundWorker.DoWork,
    /// calls Init with the run's ProgressStatusInfo and shows the form; the work starts on
    /// StartWork or, when the caller did not start it, once the form is shown. The work reads
    /// the open dialog's StatusInfo through GetInstance() and writes its message and percentage
    /// there; the form shows them until the work ends.
    /// </summary>
    public partial class frmCreateProgressStatus : DevExpress.XtraEditors.XtraForm
    {
        static frmCreateProgressStatus m_pInstance = null;

        readonly TaskCompletionSource<ProgressOperationCompletion> m_pCompletion =
            new TaskCompletionSource<ProgressOperationCompletion>(TaskCreationOptions.RunContinuationsAsynchronously);
        bool m_bStarted = false;
        bool m_bFinished = false;
        bool m_bCloseWhenShown = false;

        /// <summary>
        /// The worker that runs the caller's DoWork handler.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; } = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };

        /// <summary>
        /// The status of the run this dialog shows; set by Init.
        /// </summary>
        public ProgressStatusInfo StatusInfo { get; private set; }

        /// <summary>
        /// Close the dialog as soon as the work ends, whatever its outcome.
        /// </summary>
        public bool AutoClose { get; set; } = false;

        /// <summary>
        /// Close the dialog when the work ends cancelled or failed; a successful run stays shown
        /// until the user closes it.
        /// </summary>
        public bool CloseOnNonSuccess { get; set; } = false;

        /// <summary>
        /// Completes when the work ends, with its outcome.
        /// </summary>
        public Task<ProgressOperationCompletion> Completion => m_pCompletion.Task;

        public frmCreateProgressStatus()
        {
            InitializeComponent();
            BackgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            m_pInstance = this;
        }

        /// <summary>
        /// The progress dialog opened last; null once it is closed.
        /// </summary>
        public static frmCreateProgressStatus GetInstance()
        {
            return m_pInstance;
        }

        /// <summary>
        /// Binds the dialog to the run's status. Returns false when no status is given.
        /// </summary>
        public bool Init(ProgressStatusInfo pStatusInfo, bool allowCancel = true)
        {
            if (pStatusInfo == null)
                return false;

            StatusInfo = pStatusInfo;
            StatusInfo.Worker = BackgroundWorker;
            StatusInfo.Cancelable = allowCancel;
            StatusInfo.Canceled = false;
            m_pInstance = this;

            Text = pStatusInfo.DialogTitle;
            btnCancel.Enabled = allowCancel;
            RefreshStatusMessage();
            return true;
        }

        /// <summary>
        /// Starts the work once; later calls and the form's own start do nothing.
        /// </summary>
        public void StartWork(ProgressStatusInfo pStatusInfo)
        {
            if (m_bStarted)
                return;
            if (StatusInfo == null && !Init(pStatusInfo, true))
                return;

            m_bStarted = true;
            timerRefresh.Start();
            BackgroundWorker.RunWorkerAsync(StatusInfo);
        }

        /// <summary>
        /// Shows the current message, status and percentage of StatusInfo.
        /// </summary>
        public void RefreshStatusMessage()
        {
            if (StatusInfo == null || IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RefreshStatusMessage));
                return;
            }

            lblMessage.Text = StatusInfo.Message;
            lblStatus.Text = StatusInfo.Status;
            int nPercent = Math.Max(0, Math.Min(100, StatusInfo.HighestPercentageReached));
            progressBar.Value = nPercent;
            lblPercentage.Visible = StatusInfo.ShowPercentage;
            lblPercentage.Text = nPercent + "%";
        }

        private void frmCreateProgressStatus_Shown(object sender, EventArgs e)
        {
            // A caller that only shows the form leaves the start to it.
            if (m_bCloseWhenShown)
                BeginInvoke(new Action(Close));
            else if (!m_bStarted && StatusInfo != null)
                StartWork(StatusInfo);
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            RefreshStatusMessage();
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (StatusInfo == null)
                return;
            if (e.ProgressPercentage > StatusInfo.HighestPercentageReached)
                StatusInfo.HighestPercentageReached = e.ProgressPercentage;
            if (e.UserState is string sMessage && !string.IsNullOrEmpty(sMessage))
                StatusInfo.Message = sMessage;
            RefreshStatusMessage();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timerRefresh.Stop();
            m_bFinished = true;

            ProgressOperationCompletion pCompletion;
            if (e.Error != null)
                pCompletion = ProgressOperationCompletion.Failed(e.Error.Message, e.Error);
            else if (e.Cancelled || (StatusInfo != null && StatusInfo.Canceled))
                pCompletion = ProgressOperationCompletion.Cancelled("The operation was cancelled.");
            else
                pCompletion = ProgressOperationCompletion.Completed(StatusInfo?.Message);

            if (StatusInfo != null)
            {
                if (pCompletion.Outcome == ProgressOperationOutcome.Completed)
                    StatusInfo.HighestPercentageReached = 100;
                StatusInfo.Message = pCompletion.Outcome == ProgressOperationOutcome.Completed ? "Completed." : pCompletion.Message;
                RefreshStatusMessage();
            }
            btnCancel.Text = "&Close";
            btnCancel.Enabled = true;

            m_pCompletion.TrySetResult(pCompletion);

            if (AutoClose || (CloseOnNonSuccess && pCompletion.Outcome != ProgressOperationOutcome.Completed))
            {
                // Work that ends before the form is shown closes it once it is shown.
                if (Visible)
                    Close();
                else
                    m_bCloseWhenShown = true;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (m_bFinished || !m_bStarted)
            {
                Close();
                return;
            }
            if (StatusInfo != null)
            {
                StatusInfo.Canceled = true;
                StatusInfo.Message = "Cancelling...";
            }
            BackgroundWorker.CancelAsync();
            btnCancel.Enabled = false;
            RefreshStatusMessage();
        }

        private void frmCreateProgressStatus_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the work runs, closing the window asks it to stop and waits for its end.
            if (m_bStarted && !m_bFinished && BackgroundWorker.IsBusy)
            {
                if (StatusInfo != null && StatusInfo.Cancelable)
                {
                    StatusInfo.Canceled = true;
                    BackgroundWorker.CancelAsync();
                    AutoClose = true;
                }
                e.Cancel = true;
            }
        }

        private void frmCreateProgressStatus_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerRefresh.Stop();
            if (!m_bStarted)
                m_pCompletion.TrySetResult(ProgressOperationCompletion.Cancelled("The operation was not started."));
            if (m_pInstance == this)
                m_pInstance = null;
        }
    }
}
