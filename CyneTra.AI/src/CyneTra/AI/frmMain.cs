using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using FennoNia;

namespace CyneTra.AI
{
    /// <summary>
    /// Runs the work of the model type and mode given on the command line in the model folder,
    /// shows the log and a progress bar while it runs, and closes when it is done.
    /// </summary>
    public partial class frmMain : Form
    {
        static frmMain _current;
        readonly MLModelInfo _modelInfo;

        public frmMain(MLModelInfo modelInfo)
        {
            _modelInfo = modelInfo;
            InitializeComponent();
        }

        public bool Init()
        {
            _current = this;
            Text = "CyneTra AI - " + _modelInfo.ModelType;
            lblModel.Text = "Model folder: " + _modelInfo.ModelLocation;
            return true;
        }

        /// <summary>
        /// Writes a line to the console and, once the form is up, to its log.
        /// </summary>
        public static void Log(string message)
        {
            Console.WriteLine(message);
            var form = _current;
            if (form == null || form.IsDisposed || !form.IsHandleCreated) return;
            form.BeginInvoke(new Action(() => form.txtLog.AppendText(message + Environment.NewLine)));
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            progressBar.Style = ProgressBarStyle.Marquee;
            await Task.Run(() => RunModel());
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Value = progressBar.Maximum;
            Close();
        }

        /// <summary>
        /// The tabs are 0 Auto, 1 Continue, 2 Predict and 3 PFI. Errors are logged.
        /// </summary>
        public void RunModel()
        {
            string sModelPath = _modelInfo.ModelLocation;
            try
            {
                switch (_modelInfo.ModelType)
                {
                    case MLModelType.FailurePrediction:
                        switch (_modelInfo.MLTab)
                        {
                            case 0: MLFailurePrediction.BuildTrainEvaluateAndSaveModel(sModelPath, (uint)_modelInfo.TrainTime); break;
                            case 1: MLFailurePrediction.ContinueLearn(sModelPath); break;
                            case 2: MLFailurePrediction.BulkPredict(sModelPath); break;
                            case 3: MLFailurePrediction.RunPermutationFeatureImportance(sModelPath); break;
                        }
                        break;
                    case MLModelType.DemandForcast:
                        switch (_modelInfo.MLTab)
                        {
                            case 0: MLDemandForcast.BuildTrainEvaluateAndSaveModel(sModelPath, (uint)_modelInfo.TrainTime); break;
                            case 1: MLDemandForcast.ContinueLearn(sModelPath); break;
                            case 2: MLDemandForcast.BulkPredict(sModelPath); break;
                        }
                        break;
                    case MLModelType.AnormalyDetection:
                        MLAnomalyDetection.DetectAnomaly(sModelPath);
                        break;
                    case MLModelType.TimeSeriesForcast:
                        MLTimeSeriesForecast.ForecastTS(sModelPath, _modelInfo.TSHorizon);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            Log("Done.");
        }
    }
}
