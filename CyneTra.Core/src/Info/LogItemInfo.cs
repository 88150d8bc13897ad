using System;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Log item using Tab delimited record for easy parsing
    /// A typical log file starts with the following Line:
    /// Timestamp, User, Area, Action, DataType, Name, Custom, Details
    /// All logged actions are stored into a sperated Line
    /// </summary>
    public class LogItemInfo
    {
        public DateTime Timestamp { get; set; } //not editable
        public string User { get; set; } //read only on UI
        public string Area { get; set; } //components area: Watrer, SWMM, ...
        public string Action { get; set; } //Create, Edit, Delete etc
        public string DataType { get; set; } //Network Model, Pipe, Node, Input, etc
        [DisplayName("Name/ID")]
        public string Name { get; set; }
        public string Details { get; set; } 

       public LogItemInfo() { }

       public LogItemInfo(string sArea, string sAction, string sDataType, string sName, string sDetails)
       {
            // Local time of the current machine, taken when the item is created.
            Timestamp = DateTime.Now;
            User = Environment.UserName;
            Area = sArea;
            Action = sAction;
            DataType = sDataType;
            Name = sName;
            Details = sDetails;
        }

        /// <summary>
        /// Column order must match ToCsv and FromCsv. Custom stays an empty column.
        /// </summary>
        public static string GetHeander()
        {
            return "Timestamp\tUser\tArea\tAction\tDataType\tName\tCustom\tDetails";
        }

        public string ToCsv()
        {
            // Timestamp is written in the current culture's default format, which FromCsv reads
            // back with DateTime.Parse. A tab inside any value shifts all later columns.
            return $"{Timestamp}\t{User}\t{Area}\t{Action}\t{DataType}\t{Name}\t\t{Details}";
        }

        /// <summary>
        /// Any line that fails to parse returns null. This includes the header line, whose first
        /// column is not a date. Column 6 (Custom) is never read.
        /// </summary>
        public static LogItemInfo? FromCsv(string csvLine)
        {
            try
            {
                string[] fields = csvLine.Split('\t');
                if (fields.Length < 7) return null;

                LogItemInfo log = new LogItemInfo();
                log.Timestamp = DateTime.Parse(fields[0]);
                log.User = fields[1];
                log.Area = fields[2];
                log.Action = fields[3];
                log.DataType = fields[4];
                log.Name = fields[5];
                log.Details = fields[7];
                return log;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }



}
