/*
 * Records activity logs in three ways. An instance buffers LogItemInfo entries in Logs; the static
 * AddLog and FlushLogs hand entries, or a whole Logger, to the current AssetService; and the file
 * overloads append CSV lines to a given path. A header line is written only when the file did not
 * exist before the write, and ReadData parses such a file back into LogItemInfo objects. Write
 * errors in the file methods are caught and dropped silently.
 */
using CyneTra.Core;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Application
{
    public class Logger
    {
        public List<LogItemInfo>? Logs { set; get; }

        public void AddLogItem(LogArea nArea, LogAction nAction, string sDataType, string sName, string sDetails = "")
        {
            AddLogItm(nArea.ToString(), nAction.ToString(), sDataType, sName, sDetails);
        }

        public void AddLogItm(string sArea, string sAction, string sDataType, string sName, string sDetails = "")
        {
            // Logs starts out null, so the list is created on the first add.
            if (Logs == null) Logs = new List<LogItemInfo>();
            Logs.Add(new LogItemInfo(sArea, sAction, sDataType, sName, sDetails));
        }

        public static void AddLog(LogArea nArea, LogAction nAction, string sDataType, string sName, string sDetails)
        {
            AddLog(nArea.ToString(), nAction.ToString(), sDataType, sName, sDetails);
        }

        public static void AddLog(string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            // If no AssetService instance exists yet, the entry is discarded without error.
            AssetService? pAssetService = AssetService.GetInstance();
            if (pAssetService == null) return;

            pAssetService.AddLog(sArea, sAction, sDataType, sName, sDetails);
        }

        public static void FlushLogs(Logger? pLogger)
        {
            AssetService? pAssetService = AssetService.GetInstance();
            if (pAssetService == null) return;

            pAssetService.FlushLogs(pLogger);
        }

        /// <summary>
        /// Log as per given data on the given file. This functions will create file, if not exists.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sArea"></param>
        /// <param name="sAction"></param>
        /// <param name="sDataType"></param>
        /// <param name="sName"></param>
        /// <param name="sDetails"></param>
        public static void AddLog(string filePath, string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            AddLog(filePath, new LogItemInfo(sArea, sAction, sDataType, sName, sDetails));
        }

        public static void AddLog(string filePath, LogItemInfo entry)
        {
            if (entry == null) return;

            try
            {
                // Existence is checked before opening because the appending StreamWriter creates a
                // missing file; checking afterwards would never write the header.
                bool bFileExists = File.Exists(filePath);
                //get the file append
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    if (!bFileExists)
                    {
                        //write header
                        writer.WriteLine(LogItemInfo.GetHeander());
                    }
                    writer.WriteLine(entry.ToCsv());
                }
            }
            catch
            {
            }
        }

        public static void AddLogs(string filePath, List<LogItemInfo> pLogs)
        {
            // A null or empty list returns before touching the file, so no header-only file is
            // created.
            if (pLogs == null || pLogs.Count < 1) return;

            try
            {
                bool bFileExists = File.Exists(filePath);
                //get the file append
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    if (!bFileExists)
                    {
                        //write header
                        writer.WriteLine(LogItemInfo.GetHeander());
                    }

                    foreach (var entry in pLogs)
                    {
                        writer.WriteLine(entry.ToCsv());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read the data and return log items. Return null if error reading the data.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<LogItemInfo>? ReadData(string filePath)
        {
            // A missing file returns null, and exceptions from reading the lines are not caught
            // here.
            if (!File.Exists(filePath)) return null;
            List<LogItemInfo> pLogs = new List<LogItemInfo>();
            string[] lines = File.ReadAllLines(filePath);
            // A zero-line file returns null, yet a file holding only blank lines returns an empty
            // list.
            if (lines.Length < 1) return null;

            // Only a first line beginning with "Timestamp" is skipped as the header. For lines
            // ["Timestamp,...", "row"], i starts at 1 and one item is parsed; any other first line
            // is parsed as data.
            for(int i = lines[0].StartsWith("Timestamp") ? 1: 0; i < lines.Length; i ++)
            {
                var line = lines[i];
                if(!string.IsNullOrWhiteSpace(line))
                {
                    var result = LogItemInfo.FromCsv(line);
                    pLogs.Add(result);
                }
            }
            return pLogs;
        }

    }
}
