/*
 * Represents one activity log entry and converts it to and from a tab-separated line. GetHeander,
 * ToCsv and FromCsv share one eight-column layout, with an empty Custom column before Details.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class LogItemInfo
    {
        public DateTime Timestamp { get; set; }
        public string User { get; set; }
        public string Area { get; set; }
        public string Action { get; set; }
        public string DataType { get; set; }

        [DisplayName("Name/ID")]
        public string Name { get; set; }
        public string Details { get; set; }

        public LogItemInfo()
        {
        }

        /// <summary>
        /// Stamps the entry with the local current time and the operating system user name.
        /// </summary>
        public LogItemInfo(string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            Timestamp = DateTime.Now;
            User = System.Environment.UserName;
            Area = sArea;
            Action = sAction;
            DataType = sDataType;
            Name = sName;
            Details = sDetails;
        }

        public static string GetHeander()
        {
            return "Timestamp\tUser\tArea\tAction\tDataType\tName\tCustom\tDetails";
        }

        public string ToCsv()
        {
            // Timestamp is written in the current culture's default format, which drops fractional
            // seconds, and the Custom column is left empty.
            return $"{Timestamp.ToString()}\t{User}\t{Area}\t{Action}\t{DataType}\t{Name}\t\t{Details}";
        }
        /// <summary>
        /// Returns null for fewer than seven columns or for any exception while parsing.
        /// DateTime.Parse uses the current culture, so a line is meant to be read under the culture
        /// it was written with. The Custom column is not read back.
        /// </summary>
        public static LogItemInfo FromCsv(string csvLine)
        {
            try
            {
                string[] values = csvLine.Split('\t', StringSplitOptions.None);
                if (values.Length < 7) return null;     // Invalid data

                LogItemInfo nInfo = new LogItemInfo();
                nInfo.Timestamp = DateTime.Parse(values[0]);
                nInfo.User = values[1];
                nInfo.Area = values[2];
                nInfo.Action = values[3];
                nInfo.DataType = values[4];
                nInfo.Name = values[5];
                nInfo.Details = values[7];

                return nInfo;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}
