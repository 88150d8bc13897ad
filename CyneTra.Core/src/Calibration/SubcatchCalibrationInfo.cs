/*
 * Describes one subcatchment calibration run. Parameter adjustments and freeze flags live in two
 * arrays indexed by ParameterChange. MaxLimit and AutoRun can be exchanged with a standalone
 * CalibrationOption through a get/set pair that copies the two values in each direction.
 */
namespace CyneTra.Core.Calibration
{
    public enum ParameterChange
    {
        Width, //0
        Slope, //1
        Imperv, //2
        ZeroImperv, //3
        NImperv, //4
        NPerv, //5
        DstoreImperv, //6
        DstorePerv, //7
        Reserv1,//8
        Reserv2,//9
        Reserv3,//10
        Reserv4,//11
        Reserv5,//12
        /// <summary>
        /// Ceiling (13) is used as the array length, not as a parameter, so the arrays have slots 0
        /// to 12, including the five Reserv entries.
        /// </summary>
        Ceiling //13

    }

    public class CalibrationOption
    {
        public double MaxLimit { get; set; } = 1;

        public bool AutoRun { get; set; } = true;

    }

    public class SubcatchCalibrationInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public string Parameter { get; set; }
        public double[] ParameterChanges { get; set; } = new double[(int)ParameterChange.Ceiling];
        public bool[] NoChanges { get; set; } = new bool[(int)ParameterChange.Ceiling];
        public double MaxLimit { get; set; } = 1;

        public bool AutoRun { get; set; } = true;
        public string AssetID { get; set; }

        public CalibrationOption GetCalibrationOption()
        {
            CalibrationOption option = new CalibrationOption();
            option.MaxLimit = this.MaxLimit;
            option.AutoRun = this.AutoRun;
            return option;
        }

        /// <summary>
        /// pOptions is dereferenced directly, so a null argument raises NullReferenceException.
        /// </summary>
        public void SetCalibrationOption(CalibrationOption pOptions)
        {
            this.MaxLimit = pOptions.MaxLimit;
            this.AutoRun = pOptions.AutoRun;
        }

    }
}
