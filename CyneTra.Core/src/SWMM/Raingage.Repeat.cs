/*
 * Describes one rain gage for the property grid and JSON: its identity, map position, rainfall
 * recording settings and the source of its data. It reports itself as a node, neither link nor
 * area, and holds no simulation results. The Datasource choice and the time-series and data-file
 * fields are independent properties; all of them are stored and serialized whichever source is
 * selected.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Newtonsoft.Json;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;

namespace CyneTra.Core.SWMM
{
    /*
    [RAINGAGES]
    ;;                          Rain      Time   Snow      Data      Source
    ;;Name           Type       Intvl     Intvl  Catch     Source    Name/File     Station    Unit   
    ;;-------------- ---------- --------- ------ --------- --------- ------------- ---------- -----------
    */
    public class Raingage
    {
        /// <summary>
        /// Element information instance.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        #region POLICY SIGNATURE
        [Category("(ID)"), ReadOnly(true), DisplayName("Raingage ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }
        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at 0 rather than the -1 that Pump uses.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; }

        #endregion

        #region ASSET
        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return true; } }
        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return false; } }
        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return false; } }
        #endregion

        #region GEOMETRY

        /// <summary>
        /// Map coordinates are read-only in the grid, so they change only through code.
        /// </summary>
        [Category("1: Geometry"), ReadOnly(true)]
        public double X { get; set; }
        [Category("1: Geometry"), ReadOnly(true)]
        public double Y { get; set; }

        #endregion

        [Category("2: Hydrology"), DisplayName("Rain Format")]
        public RainFormat Form { get; set; }

        /// <summary>
        /// Kept as text, so decimal hours and hours:minutes are both stored exactly as entered,
        /// with no parsing here.
        /// </summary>
        [Category("2: Hydrology"), DisplayName("Time Interval"),
            Description("Time interval between gage readings in decimal hours or hours:minutes format.")]
        public string Interval { get; set; }

        /// <summary>
        /// With no initializer this starts at 0, not at the 1.0 that means no adjustment.
        /// </summary>
        [Category("2: Hydrology"), DisplayName("Snow Catch Factor"),
            Description("Snow catch deficiency correction factor (use 1.0 for no adjustment).")]
        public double SnowCatchFactor { get; set; }

        [Category("3: Data Source"), DisplayName("Data Source")]
        public RainDatasource Datasource { get; set; }

        /// <summary>
        /// Nothing here checks that the ID names an existing time series.
        /// </summary>
        [Category("Time Series"), DisplayName("Time Series ID"), TypeConverter(typeof(BaseStringConverter)),
            Description("ID of a time series with rainfall data.")]
        public string TimeSeries { get; set; }

        [Category("Data File"), DisplayName("File Name"),
            Description("Name of an external file with rainfall data."),
            Editor(typeof(EditorOpenFileDialog), typeof(UITypeEditor))]
        public string FileName { get; set; }

        [Category("Data File"), DisplayName("Station Name"),
            Description("Name of the recording station in a user-prepared formatted rain file.")]
        public string Station { get; set; }

        [Category("Data File"), DisplayName("Rain Unit"),
            Description("Rain depth units for the data in a user-prepared formatted rain file.")]
        public RainUnit Units { get; set; }
    }
}
