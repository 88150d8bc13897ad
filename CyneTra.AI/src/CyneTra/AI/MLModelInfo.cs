/*
 * Holds the model type, tab index, location, training time and forecast horizon that the startup
 * code passes to the main form.
 */
namespace CyneTra.AI
{
    public enum MLModelType
    {
        FailurePrediction = 0,
        DemandForcast = 1,
        AnormalyDetection = 2,
        TimeSeriesForcast = 3
    }

    public class MLModelInfo
    {
        public MLModelType ModelType { get; set; }
        public int MLTab { get; set; }
        public string ModelLocation { get; set; }
        public int TrainTime { get; set; }
        public int TSHorizon { get; set; }


        /// <summary>
        /// The defaults are FailurePrediction, tab 0, a TrainTime of 60 and a horizon of 5, and
        /// ModelLocation stays null until it is set.
        /// </summary>
        public MLModelInfo()
        {

            ModelType = MLModelType.FailurePrediction;
            MLTab =0;
            TrainTime = 60;
            MLTab = 0;
            TSHorizon = 5;
        }
    }
}
