/*
 * Collects log entries in memory per Logger instance and forwards static log calls to the
 * AssetService singleton. It can also append entries as CSV lines to a log file, writing
 * LogItemInfo's header line first when the file is new. ReadData parses such a file back into
 * entries.
 */
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyneTra.Application
{
    public class Logger
    {
        public List<LogItemInfo> Logs { get; set; }
        public void AddLogItem(LogArea nArea, LogAction nAction, string sDataType, string sName, string sDetails = "")
        {
            AddLogItm(nArea.ToString(), nAction.ToString(), sDataType, sName, sDetails);

        }
        public void AddLogItm(string sArea, string sAction, string sDataType, string sName, string sDetails = "")
        {
            // The list is created on first use, so Logs stays null until an item is added.
            if (Logs == null) Logs = new List<LogItemInfo>();
            Logs.Add(new LogItemInfo(sArea, sAction, sDataType, sName, sDetails));
        }

        public static void AddLog(LogArea nArea, LogAction nAction, string sDataType, string sName, string sDetails)
        {
            AddLog(nArea.ToString(), nAction.ToString(), sDataType, sName, sDetails);
        }
        public static void AddLog(string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            // When no AssetService instance exists the entry is dropped silently.
            var pAssetService = AssetService.GetInstance();
            if (pAssetService == null) return;
            pAssetService.AddLog(sArea, sAction, sDataType, sName, sDetails);
        }

        public static void FlushLogs(Logger pLogger)
        {
            var pAssetService = AssetService.GetInstance();
            if (pAssetService == null) return;
            pAssetService.FlushLogs(pLogger);
        }
        public static void AddLog(string filePath, string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            AddLog(filePath, new LogItemInfo(sArea, sAction, sDataType, sName, sDetails));
        }

        public static void AddLog(string filePath, LogItemInfo entry)
        {

            if (entry == null) return;

            try
            {
                // Existence is checked before opening, because the append-mode StreamWriter
                // creates the file and the header would otherwise never be written.
                bool isNewFile = !File.Exists(filePath);
                using (StreamWriter sw = new StreamWriter(filePath, append: true))
                {
                    // Write header if file is new
                    if (isNewFile)
                    {
                        sw.WriteLine(LogItemInfo.GetHeander());
                    }

                    sw.WriteLine(entry.ToCsv());
                }
            }
            catch { }
        }

        public static void AddLogs(string filePath, List<LogItemInfo> pLogs)
        {
            // Null or empty lists return before the file is opened, so no header-only file is
            // created.
            if (pLogs == null || pLogs.Count < 1) return;

            try
            {
                bool isNewFile = !File.Exists(filePath);
                using (StreamWriter sw = new StreamWriter(filePath, append: true))
                {
                    // Write header if file is new
                    if (isNewFile)
                    {
                        sw.WriteLine(LogItemInfo.GetHeander());
                    }

                    foreach (var entry in pLogs)
                    {
                        sw.WriteLine(entry.ToCsv());
                    }
                }
            }
            catch (Exception pEx)
            {

            }
        }
        /// <summary>
        /// Returns null for a missing file or one with no lines. A file holding only a header
        /// yields an empty list.
        /// </summary>
        public static List<LogItemInfo> ReadData(string filePath)
        {
            if (!File.Exists(filePath)) return null;
            var entries = new List<LogItemInfo>();
            string[] lines = File.ReadAllLines(filePath);
            if (lines.Length < 1) return null;
            // The first line is skipped only when it starts with "Timestamp", so a file without
            // that header keeps its first row as data.
            for (int i = (lines[0].StartsWith("Timestamp") ? 1 : 0); i < lines.Length; i++)
            {
                string line = lines[i];
                // Blank lines are skipped rather than passed to FromCsv.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var entry = LogItemInfo.FromCsv(line);
                    entries.Add(entry);
                }
            }
            return entries;
        }

    }
}
