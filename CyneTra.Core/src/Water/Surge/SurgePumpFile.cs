/*
 * Saves and loads a pump's speeds, shape number and Suter curve as a tab-separated text file in a
 * given directory, named after the pump ID plus ".txt". SaveData writes three header lines
 * starting with ";", then one line per curve point holding X, WH and WB. ReadData reads such a
 * file back. Lines containing ";" are treated as headers, and every other non-blank line is parsed
 * as exactly three numbers. ReadData returns null when the directory or name is blank or invalid,
 * or when the file is absent, but it throws FormatException on a malformed data line.
 */
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.Core.Water.Surge
{
    /// <summary>
    /// Pump curve file management. 
    /// Has data of speed US/SI, shape number and format of line x y z
    /// </summary>
    public partial class SurgePumpFile
    {
        /// <summary>
        /// The KEY
        /// </summary>
        public string ID { get; set; }
        public string Description { get; set; }

        public double ShapeNumber { get; set; }

        public double SpeedUS { get; set; }
        public double SpeedSI { get; set; }

        public List<SuterCurveItem> SuterCurve { get; set; }

        public void SaveData(string sPath)
        {
            if (string.IsNullOrWhiteSpace(sPath))
                throw new ArgumentException("An output directory is required.", nameof(sPath));
            // The ID becomes the file name, so it must not contain path or invalid characters; "."
            // and ".." are rejected because they name directories rather than files.
            if (string.IsNullOrWhiteSpace(ID) || ID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || ID == "." || ID == "..")
                throw new InvalidOperationException("The pump file ID must be a valid file name.");
            if (SuterCurve == null)
                throw new InvalidOperationException("The pump file Suter curve is required.");

            // Creates any missing directories in the path, and does nothing if the directory
            // already exists.
            Directory.CreateDirectory(sPath);
            // The false argument overwrites an existing file, and UTF8Encoding(false) writes no
            // byte-order mark.
            using (var sw = new StreamWriter(Path.Combine(sPath, ID + ".txt"), false, new UTF8Encoding(false)))
            {
                
                // The "R" format with invariant culture writes a value that round-trips to the
                // same double with a '.' decimal separator, matching the invariant TryParse used
                // for data lines in ReadData.
                sw.WriteLine(string.Join("\t", new[] { ";SpeedUS", SpeedUS.ToString("R", CultureInfo.InvariantCulture) }));
                sw.WriteLine(string.Join("\t", new[] { ";SpeedSI", SpeedSI.ToString("R", CultureInfo.InvariantCulture) }));
                sw.WriteLine(string.Join("\t", new[] { ";ShapeNumber", ShapeNumber.ToString("R", CultureInfo.InvariantCulture) }));
                foreach(var item in SuterCurve)
                {
                    sw.WriteLine(string.Join("\t", new[] { item.X.ToString("R", CultureInfo.InvariantCulture), item.WH.ToString("R", CultureInfo.InvariantCulture), item.WB.ToString("R", CultureInfo.InvariantCulture) }));
                }
            }
        }

        /// <summary>
        /// sFileName is given without the ".txt" extension, which is appended here just as SaveData
        /// appends it.
        /// </summary>
        public static SurgePumpFile ReadData(string sPath,string sFileName)
        {
            var fileName = sFileName;

            if (string.IsNullOrWhiteSpace(sPath) ||
                string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName == "." || fileName == ".." ||
                !File.Exists(Path.Combine(sPath, fileName + ".txt")))
                return null;

            // Description is always empty after loading, because SaveData never writes it.
            var pumpFileData = new SurgePumpFile
            {
                ID = sFileName,
                Description = "",
                SuterCurve = new List<SuterCurveItem>()
            };
            int lineNumber = 0;
            foreach (var line in File.ReadLines(Path.Combine(sPath, fileName + ".txt")))
            {
                // Blank lines are counted too, so the error message gives the physical line in the
                // file.
                lineNumber++;
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                // A ";" anywhere in the line makes it a header, and header lines with an unknown
                // name or no value are skipped silently.
                if (line.IndexOf(";") >= 0)
                {
                    // Get 1st
                    string buffer = line;
                    buffer = buffer.TrimFirstToken(";");
                    string header = buffer.GetFirstToken("\t");
                    if (string.IsNullOrEmpty(header))
                    {
                        continue;
                    }
                    buffer = line;
                    buffer = buffer.TrimFirstToken("\t");
                    string value = buffer.GetFirstToken("\t");
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    switch (header)
                    {
                        case "SpeedUS":
                            pumpFileData.SpeedUS = value.Str2Dbl(0);
                            break;
                        case "SpeedSI":
                            pumpFileData.SpeedSI = value.Str2Dbl(0);
                            break;
                        case "ShapeNumber":
                            pumpFileData.ShapeNumber = value.Str2Dbl(0);
                            break;
                        default:
                            break;
                    }
                    continue;
                }

                // A data line must split into exactly three fields. For example, "0.5\t1.2\t-0.3"
                // gives X=0.5, WH=1.2 and WB=-0.3, while a trailing tab yields four fields and
                // throws.
                var parts = line.Split('\t');
                if (parts.Length != 3 ||
                    !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ||
                    !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double wh) ||
                    !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double wg))
                    throw new FormatException($"Invalid pump data in '{sFileName}' at line {lineNumber}: expected three tab-delimited numbers.");

                // Points are kept in file order, which is the order SaveData wrote them.
                pumpFileData.SuterCurve.Add(new SuterCurveItem { X = x, WH = wh, WB = wg });
            }
            return pumpFileData;
        }
    }
}
