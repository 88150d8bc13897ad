using Newtonsoft.Json;
using System;
using System.IO;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Report definition that can save itself as indented JSON, including its optional
    /// SelectionInfo.
    /// </summary>
    public class ReportInfo
    {
        /// <summary>
        /// The name of report. It is unique.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A more detailed description.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// search tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Asset type
        /// </summary>
        public int AssetType { get; set; }

        /// <summary>
        /// Time step;30 seconds;1 minute;5 minutes;15 minutes;30 minutes;1 hour;2 hours;3 hours;6 hours;12 hours;Day.
        /// </summary>
        public int TimeStep { get; set; }

        /// <summary>
        /// If save selection.
        /// </summary>
        public bool SaveSelection { get; set; } = false;

        /// <summary>
        /// Selection info.
        /// </summary>
        public SelectionInfo SelectionInfo { get; set; } = null;

        /// <summary>
        /// Returns false on any serialization or write failure instead of throwing; an existing
        /// file is overwritten.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sFile, json);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
    }
}
