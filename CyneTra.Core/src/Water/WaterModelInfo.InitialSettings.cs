/*
 * Three readers pull starting values out of a text file made of bracketed section headers followed
 * by tab-separated rows, and copy them onto the model's existing Valves and Tanks. Each reader
 * scans line by line, ignoring blank lines, until a line contains its header, then reads the rows
 * that follow until the first later line containing "[". The first token of each row is matched
 * against an asset id, and one fixed column is parsed onto that object. Each reader returns false
 * if the file is missing, its collection is empty, or an exception is thrown, and true otherwise,
 * even when the section never appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Reads the sixth tab-separated column of each [VALVES] row as the valve's initial
        /// setting.
        /// </summary>
        public bool ReadValveInitSettings(string sFile)
        {
            if (!File.Exists(sFile))
                return false;

            if (Valves == null || Valves.Count < 1)
                return false;

            StringBuilder sbLog = new StringBuilder();
            try
            {
                using (var reader = new StreamReader(sFile))
                {
                    string sLine;
                    bool bFound = false;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        if (sLine.Length < 1) continue;

                        if (bFound)
                        {
                            sLine = sLine.Trim();
                            // Only lines that start with ";" are skipped; a ";" later in a row
                            // stays part of it.
                            if (sLine.IndexOf(";") == 0) continue;

                            // Any "[" anywhere in the line ends the section, so a later header
                            // stops the scan and nothing after it is read.
                            if (sLine.Contains("[")) break;

                            string sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                            if (!string.IsNullOrEmpty(sAssetID))
                            {
                                // Find does a linear search and returns the first valve with this
                                // id; ids not in the model are ignored.
                                Valve curV = Valves.Find(p => p.AssetId == sAssetID);
                                if (curV == null)
                                    continue;

                                // A setting that is already present and not negative is kept, so
                                // only null or negative settings are replaced. If the same valve
                                // appears twice, the first non-negative value read wins.
                                if (curV.InitialSetting != null && curV.InitialSetting >= 0)
                                    continue;

                                // Five tokens are dropped, so the sixth column is parsed next. For
                                // example, "V1\tA\tB\t12\tPRV\t30.5" leaves "30.5", which becomes
                                // InitialSetting 30.5.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                float fVal = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0d);
                                curV.InitialSetting = fVal;
                            }
                        }

                        if (sLine.ToUpper().Contains("[VALVES]"))
                        {
                            bFound = true;
                        }
                    }
                }

                // If an exception is thrown partway through, valves already updated keep their new
                // values even though the method returns false.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the seventh tab-separated column of each [TANKS] row as the tank's minimum volume,
        /// looking tanks up by asset id in the dictionary from GetTankDictionary.
        /// </summary>
        public bool ReadTankMinVol(string sFile)
        {
            if (!File.Exists(sFile))
                return false;

            if (Tanks == null || Tanks.Count < 1)
                return false;

            var dicTanks = GetTankDictionary();

            StringBuilder sbLog = new StringBuilder();
            try
            {
                using (var reader = new StreamReader(sFile))
                {
                    string sLine;
                    bool bFound = false;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        if (sLine.Length < 1) continue;

                        if (bFound)
                        {
                            sLine = sLine.Trim();
                            if (sLine.IndexOf(";") == 0) continue;

                            if (sLine.Contains("[")) break;

                            string sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                            if (!string.IsNullOrEmpty(sAssetID))
                            {
                                // Ids with no dictionary entry, or an entry holding null, are
                                // skipped.
                                if (!dicTanks.ContainsKey(sAssetID))
                                    continue;

                                Tank curV = dicTanks[sAssetID];
                                if (curV == null) continue;

                                // Six tokens are dropped so the seventh column is parsed. Unlike
                                // the valve reader, any existing MinVolume is overwritten, so when
                                // a tank repeats, the last row read wins.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                float fVal = (float)StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0d);
                                curV.MinVolume = fVal;
                            }
                        }

                        if (sLine.ToUpper().Contains("[TANKS]"))
                        {
                            bFound = true;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the second column of each [STATUS] row as the valve's initial open or closed
        /// status.
        /// </summary>
        public bool ReadValveInitStatus(string sFile)
        {
            if (!File.Exists(sFile))
                return false;

            if (Valves == null || Valves.Count < 1)
                return false;

            StringBuilder sbLog = new StringBuilder();
            try
            {
                using (var reader = new StreamReader(sFile))
                {
                    string sLine;
                    bool bFound = false;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        if (sLine.Length < 1) continue;

                        if (bFound)
                        {
                            sLine = sLine.Trim();
                            if (sLine.IndexOf(";") == 0) continue;

                            if (sLine.Contains("[")) break;

                            string sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                            if (!string.IsNullOrEmpty(sAssetID))
                            {
                                Valve curV = Valves.Find(p => p.AssetId == sAssetID);
                                if (curV == null)
                                    continue;
                                
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sStatus = StringHandling.GetFirstToken(sLine, "\t");

                                if (string.IsNullOrEmpty(sStatus))
                                    continue;

                                // The match ignores case. Only OPEN and CLOSED change
                                // InitialStatus; any other word leaves it as it was. A repeated
                                // valve takes the status from its last valid row.
                                sStatus = sStatus.ToUpper();
                                if (sStatus == "OPEN")
                                    curV.InitialStatus = CyneTra.Core.Common.ValveStatus.Open;
                                else if(sStatus == "CLOSED")
                                    curV.InitialStatus = CyneTra.Core.Common.ValveStatus.Closed;
                            }
                        }

                        if (sLine.ToUpper().Contains("[STATUS]"))
                        {
                            bFound = true;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
