/*
 * Holds the editable attributes of one SWMM rain gage for the property grid and JSON
 * serialization, and has no behavior of its own. It is placed by X and Y and reports itself as a
 * node rather than a link or area. Rain format, reading interval and snow catch factor describe
 * the gage. Datasource sits beside two grid groups: a time series ID in one, and an external file
 * name, station and rain unit in the other.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Newtonsoft.Json;
using CyneTra.Editor;

using System;
using System.Management;

using CyneTra.Core.Info;


namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// SWMM raingage class
    /// </summary>
    public class Raingage
    {
        #region  ----  Fields  ----

        #region  ----  Verify  ----

        #endregion  ----  Verify  ----

        #region  ----  Static  ----

        #endregion  ----  Static  ----

        #endregion  ----  Fields  ----

        #region  ----  Properties  ----

        #region  ----  Model  ----

        /// <summary>
        /// Element metadata, hidden from the grid and left out of JSON.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        #region  (ID)
        [Category("(ID)"), ReadOnly(true)]
        [DisplayName("Raingage ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }
        #endregion  (ID)
        #endregion  Model

        #region  Object
        /// <summary>
        /// Hidden from the grid but still serialized, unlike the flags below.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; }

        /// <summary>
        /// Reports the gage as a point object, located by X and Y, and not as a link or area.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return true; } }

        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return false; } }

        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return false; } }
        #endregion  Object

        #region  1: Geometry
        /// <summary>
        /// Coordinates are read-only in the grid and serialized with the other properties.
        /// </summary>
        [Category("1: Geometry"), ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry"), ReadOnly(true)]
        public double Y { get; set; }
        #endregion  1: Geometry

        #region  2: Hydrology

        [Category("2: Hydrology")]
        [DisplayName("Rain Format")]
        public RainFormat Form { get; set; }

        /// <summary>
        /// Kept as text so that either decimal hours or hours:minutes can be stored as entered.
        /// </summary>
        [Category("2: Hydrology")]
        [DisplayName("Time Interval")]
        [Description("Time interval between gage readings in decimal hours or hours:minutes format.")]
        public string Interval { get; set; }

        [Category("2: Hydrology")]
        [DisplayName("Snow Catch Factor")]
        [Description("Snow catch deficiency correction factor (use 1.0 for no adjustment).")]
        public double SnowCatchFactor { get; set; }
        #endregion  2: Hydrology

        #region  3: Data Source

        [Category("3: Data Source")]
        [DisplayName("Data Source")]
        public RainDatasource Datasource { get; set; }

        /// <summary>
        /// Shown in its own "Time Series" grid category, apart from the "Data File" group that
        /// holds FileName, Station and Units.
        /// </summary>
        [Category("Time Series")]
        [DisplayName("Time Series ID")]
        [Description("ID of a time series with rainfall data.")]
        [TypeConverter(typeof(Editor.BaseStringConverter))]
        public string TimeSeries { get; set; }

        [Category("Data File")]
        [DisplayName("File Name")]
        [Description("Name of an external file with rainfall data.")]
        [Editor(typeof(EditorOpenFileDialog), typeof(UITypeEditor))]
        public string FileName { get; set; }

        [Category("Data File")]
        [DisplayName("Station Name")]
        [Description("Name of the recording station in a user-prepared formatted rain file.")]
        public string Station { get; set; }

        /// <summary>
        /// Rain unit enum for the data file group.
        /// </summary>
        [Category("Data File")]
        [DisplayName("Rain Unit")]
        [Description("Rain depth units for the data in a user-prepared formatted rain file.")]
        public RainUnit Units { get; set; }
        #endregion  3: Data Source
        #endregion  Properties

        #region  ----  Events  ----


        #endregion  ----  Events  ----

        #region  ----  Constructor  ----

        #endregion  ----  Constructor  ----

        #region  ----  Methods  ----


        #endregion  ----  Methods  ----
    }
}
