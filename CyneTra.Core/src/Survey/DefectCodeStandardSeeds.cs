/*
 * Builds the built-in defect-code standards and converts defect-code rows to and from CSV.
 * GetBuiltIns returns three standards for each asset type. The v6 list is parsed from a CSV
 * resource embedded in this assembly. The v7 and EU lists are taken from seed lists on DefectCode.
 * The embedded-resource reader and the file importer both map columns to DefectCode fields, drop
 * rows without a code and finish with Normalize, which trims and upper-cases codes, keeps one row
 * per code and sorts by code. WriteCsvFile emits headers that ReadCsvFile's aliases recognise, so
 * an exported file can be imported again.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Factory and editor-format adapter for the built-in defect-code seeds.
    /// </summary>
    public static class DefectCodeStandardSeeds
    {
        /// <summary>
        /// Built-ins are distinct rows by Id. Views filter by asset type at most.
        /// </summary>
        public static List<DefectCodeStandard> GetBuiltIns(DefectCodeStandardAssetType assetType)
        {
            // Manhole gets the MACP and EU manhole set, and every other asset type value falls
            // through to the pipe set below. The id literals match the DefectCodeStandardIds
            // constants, which the selection helpers use as fallbacks when resolving a saved
            // standard, so the two must stay in step.
            if (assetType == DefectCodeStandardAssetType.Manhole)
            {
                return new List<DefectCodeStandard>
                {
                    Create(id: "macp-v6", name: "MACP v6", assetType, ReadMacpV6(), "MH_Defect_Code_Table-8-25-2020.csv"),
                    Create(id: "macp-v7", name: "MACP v7", assetType, Clone(DefectCode.GetMACPSeeds()), "CyveVel MACP v7 seed"),
                    Create(id: "eu-manhole", name: "EU", assetType, Clone(DefectCode.GetEUManholeCodes()), "CyveVel EU manhole seed")
                };
            }

            // The EU pipe list goes through Normalize rather than Clone, so its codes are trimmed,
            // upper-cased, de-duplicated and sorted. The returned items are the same objects
            // GetEUPipeCodes produced, with their Code values rewritten.
            return new List<DefectCodeStandard>
            {
                Create(id: "pacp-v6", name: "PACP v6", assetType, ReadPacpV6(), "GravityMain Defect Code_8-24-2020.csv"),
                Create(id: "pacp-v7", name: "PACP v7", assetType, Clone(DefectCode.GetPACPSeeds()), "CyveVel PACP v7 seed"),
                Create(id: "eu-pipe", name: "EU", assetType, Normalize(DefectCode.GetEUPipeCodes()), "CyveVel EU pipe seed")
            };
        }

        /// <summary>
        /// Every built-in starts at Revision 1 and sets IsBuiltIn, which also makes IsReadOnly
        /// true.
        /// </summary>
        private static DefectCodeStandard Create(string id, string name, DefectCodeStandardAssetType assetType,
                                                 List<DefectCode> codes, string source)
        {
            return new DefectCodeStandard
            {
                Id = id,
                Name = name,
                AssetType = assetType,
                IsBuiltIn = true,
                Revision = 1,
                Source = source,
                DefectCodes = codes
            };
        }

        private static List<DefectCode> ReadPacpV6()
        {
            // Columns are looked up by their exact header text in the embedded table. Text cells
            // are trimmed, and numeric cells that are blank or unparsable become 0.
            return ReadCsv("CyneTra.Core.Survey.Standards.PACP_v6.csv", csv => new DefectCode
            {
                Code = Field(csv, "Defect Code"),
                DefaultScore = Number(csv, "Default Score"),
                DefectType = ParseType(Field(csv, "Type")),
                Description = Field(csv, "Description"),
                RehabMethod = Field(csv, "Rehab. Method"),
                AlternativeRehabMethod = Field(csv, "Alternative Method"),
                ClockPositionScore1 = Number(csv, "Clock Pos. Grade 1"),
                ClockPositionScore2 = Number(csv, "Clock Pos. Grade 2"),
                ClockPositionScore3 = Number(csv, "Clock Pos. Grade 3"),
                ClockPositionScore4 = Number(csv, "Clock Pos. Grade 4"),
                PercentageValueScore1 = Number(csv, "Value % Grade1"),
                PercentageValueScore2 = Number(csv, "Value % Grade2"),
                PercentageValueScore3 = Number(csv, "Value % Grade3"),
                PercentageValueScore4 = Number(csv, "Value % Grade4")
            });
        }

        private static List<DefectCode> ReadMacpV6()
        {
            return ReadCsv("CyneTra.Core.Survey.Standards.MACP_v6.csv", csv =>
            {
                var item = new DefectCode
                {
                    Code = Field(csv, "Defect Code"),
                    DefaultScore = Number(csv, "Default Score"),
                    DefectType = ParseType(Field(csv, "Type")),
                    Description = Field(csv, "Description"),
                    BenchRehabMethod = Field(csv, "Bench Rehab"),
                    ChannelRehabMethod = Field(csv, "Channel Rehab"),
                    ChimneyExteriorRehabMethod = Field(csv, "Chimney Exterior Rehab"),
                    ChimneyInteriorRehabMethod = Field(csv, "Chimney Interior Rehab"),
                    ConeExteriorRehabMethod = Field(csv, "Cone Exterior Rehab"),
                    ConeInteriorRehabMethod = Field(csv, "Cone Interior Rehab"),
                    WallExteriorRehabMethod = Field(csv, "Wall Exterior Rehab"),
                    WallInteriorRehabMethod = Field(csv, "Wall Interior Rehab"),
                    ClockPositionScore1 = Number(csv, "Clock Pos. Grade 1"),
                    ClockPositionScore2 = Number(csv, "Clock Pos. Grade 2"),
                    ClockPositionScore3 = Number(csv, "Clock Pos. Grade 3"),
                    ClockPositionScore4 = Number(csv, "Clock Pos. Grade 4"),
                    PercentageValueScore1 = Number(csv, "Value % Grade1"),
                    PercentageValueScore2 = Number(csv, "Value % Grade2"),
                    PercentageValueScore3 = Number(csv, "Value % Grade3"),
                    PercentageValueScore4 = Number(csv, "Value % Grade4")
                };
                // Manhole rows have no single rehab column, so RehabMethod takes the first
                // non-blank of wall interior, channel and bench, in that order. For example, a
                // blank wall interior with channel "GROUT" gives "GROUT", and if all three are
                // blank it stays null.
                item.RehabMethod = First(item.WallInteriorRehabMethod, item.ChannelRehabMethod, item.BenchRehabMethod);
                return item;
            });
        }

        /// <summary>
        /// Reads a supplied CSV for preview/import without installing it as a project seed.
        /// </summary>
        public static List<DefectCode> ReadCsvFile(string filePath)
        {
            // Opening with FileShare.ReadWrite | FileShare.Delete lets the file be read while
            // another handle has it open for writing or deletion.
            using (var stream = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
            {
                // An empty file returns an empty list before any header is read.
                if (!csv.Read()) return new List<DefectCode>();
                csv.ReadHeader();
                // Maps each normalized header to its column index, ignoring headers with no
                // letters or digits. When two headers normalize to the same key, such as "Rehab
                // Method" and "RehabMethod", the leftmost column wins.
                var headers = (csv.HeaderRecord ?? Array.Empty<string>())
                    .Select((header, index) => new { Header = NormalizeHeader(header), Index = index })
                    .Where(item => !string.IsNullOrEmpty(item.Header))
                    .GroupBy(item => item.Header, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First().Index, StringComparer.OrdinalIgnoreCase);
                var rows = new List<DefectCode>();
                while (csv.Read())
                {
                    // Each field tries its aliases in order and uses the first one present as a
                    // column, even if that cell is blank. Aliases that normalize to the same key,
                    // like "Value % Grade1" and "Value % Grade 1", are interchangeable.
                    var item = new DefectCode
                    {
                        Code = Field(csv, headers, "Code", "Defect Code"),
                        Description = Field(csv, headers, "Description"),
                        DefectType = ParseType(Field(csv, headers, "DefectType", "Defect Type", "Type")),
                        DefaultScore = Number(csv, headers, "DefaultScore", "Default Score"),
                        RehabMethod = Field(csv, headers, "RehabMethod", "Rehab Method", "Rehab. Method", "R&R Method"),
                        AlternativeRehabMethod = Field(csv, headers, "AlternativeRehabMethod", "Alternative Rehab Method", "Alternative Method"),
                        BenchRehabMethod = Field(csv, headers, "BenchRehabMethod", "Bench Rehab Method", "Bench Rehab"),
                        ChannelRehabMethod = Field(csv, headers, "ChannelRehabMethod", "Channel Rehab Method", "Channel Rehab"),
                        ChimneyExteriorRehabMethod = Field(csv, headers, "ChimneyExteriorRehabMethod", "Chimney Exterior Rehab Method", "Chimney Exterior Rehab"),
                        ChimneyInteriorRehabMethod = Field(csv, headers, "ChimneyInteriorRehabMethod", "Chimney Interior Rehab Method", "Chimney Interior Rehab"),
                        ConeExteriorRehabMethod = Field(csv, headers, "ConeExteriorRehabMethod", "Cone Exterior Rehab Method", "Cone Exterior Rehab"),
                        ConeInteriorRehabMethod = Field(csv, headers, "ConeInteriorRehabMethod", "Cone Interior Rehab Method", "Cone Interior Rehab"),
                        WallExteriorRehabMethod = Field(csv, headers, "WallExteriorRehabMethod", "Wall Exterior Rehab Method", "Wall Exterior Rehab"),
                        WallInteriorRehabMethod = Field(csv, headers, "WallInteriorRehabMethod", "Wall Interior Rehab Method", "Wall Interior Rehab"),
                        ClockPositionScore1 = Number(csv, headers, "ClockPositionScore1", "Clock Position Score 1", "Clock Pos. Grade 1"),
                        ClockPositionScore2 = Number(csv, headers, "ClockPositionScore2", "Clock Position Score 2", "Clock Pos. Grade 2"),
                        ClockPositionScore3 = Number(csv, headers, "ClockPositionScore3", "Clock Position Score 3", "Clock Pos. Grade 3"),
                        ClockPositionScore4 = Number(csv, headers, "ClockPositionScore4", "Clock Position Score 4", "Clock Pos. Grade 4"),
                        PercentageValueScore1 = Number(csv, headers, "PercentageValueScore1", "Percentage Value Score 1", "Value % Grade1", "Value % Grade 1"),
                        PercentageValueScore2 = Number(csv, headers, "PercentageValueScore2", "Percentage Value Score 2", "Value % Grade2", "Value % Grade 2"),
                        PercentageValueScore3 = Number(csv, headers, "PercentageValueScore3", "Percentage Value Score 3", "Value % Grade3", "Value % Grade 3"),
                        PercentageValueScore4 = Number(csv, headers, "PercentageValueScore4", "Percentage Value Score 4", "Value % Grade4", "Value % Grade 4")
                    };
                    // Rows with a blank code are dropped here, and Normalize then merges duplicate
                    // codes.
                    if (!string.IsNullOrWhiteSpace(item.Code)) rows.Add(item);
                }
                return Normalize(rows);
            }
        }

        /// <summary>
        /// Pipe gets a single Alternative Method column and every other asset type gets the eight
        /// manhole rehab columns, which gives 14 columns for pipe and 21 otherwise. Every header
        /// text written here is an alias ReadCsvFile accepts.
        /// </summary>
        public static void WriteCsvFile(string filePath, IEnumerable<DefectCode> defectCodes, DefectCodeStandardAssetType assetType)
        {
            // The file is overwritten, not appended to, and the UTF-8 text is written without a
            // byte-order mark.
            using (var writer = new StreamWriter(filePath, false, new UTF8Encoding(false)))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
            {
                WriteFields(csv, "Defect Code", "Description", "Type", "Default Score", "R&R Method");
                if (assetType == DefectCodeStandardAssetType.Pipe)
                {
                    csv.WriteField("Alternative Method");
                }
                else
                {
                    WriteFields(csv, "Bench Rehab", "Channel Rehab", "Chimney Exterior Rehab", "Chimney Interior Rehab",
                        "Cone Exterior Rehab", "Cone Interior Rehab", "Wall Exterior Rehab", "Wall Interior Rehab");
                }
                WriteFields(csv, "Clock Pos. Grade 1", "Clock Pos. Grade 2", "Clock Pos. Grade 3", "Clock Pos. Grade 4",
                    "Value % Grade1", "Value % Grade2", "Value % Grade3", "Value % Grade4");
                csv.NextRecord();

                // A null sequence writes only the header row, and null items are skipped. Each
                // row's column order must match the header order written above.
                foreach (var item in defectCodes ?? Enumerable.Empty<DefectCode>())
                {
                    if (item == null) continue;
                    // The type is written as a word, such as "O&M", which ParseType maps back to
                    // the same enum value. Undefined writes an empty cell.
                    WriteFields(csv, item.Code, item.Description, FormatType(item.DefectType), item.DefaultScore, item.RehabMethod);
                    if (assetType == DefectCodeStandardAssetType.Pipe)
                    {
                        csv.WriteField(item.AlternativeRehabMethod);
                    }
                    else
                    {
                        WriteFields(csv, item.BenchRehabMethod, item.ChannelRehabMethod, item.ChimneyExteriorRehabMethod,
                            item.ChimneyInteriorRehabMethod, item.ConeExteriorRehabMethod, item.ConeInteriorRehabMethod,
                            item.WallExteriorRehabMethod, item.WallInteriorRehabMethod);
                    }
                    WriteFields(csv, item.ClockPositionScore1, item.ClockPositionScore2, item.ClockPositionScore3,
                        item.ClockPositionScore4, item.PercentageValueScore1, item.PercentageValueScore2,
                        item.PercentageValueScore3, item.PercentageValueScore4);
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// A missing resource gives an empty list. The first record is taken as the header row
        /// before the factory reads any data rows.
        /// </summary>
        private static List<DefectCode> ReadCsv(string resourceName, Func<CsvReader, DefectCode> factory)
        {
            using (var stream = typeof(DefectCodeStandardSeeds).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null) return new List<DefectCode>();
                using (var reader = new StreamReader(stream))
                using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                {
                    csv.Read();
                    csv.ReadHeader();
                    var rows = new List<DefectCode>();
                    while (csv.Read())
                    {
                        var item = factory(csv);
                        if (!string.IsNullOrWhiteSpace(item.Code)) rows.Add(item);
                    }
                    return Normalize(rows);
                }
            }
        }

        /// <summary>
        /// Trims and upper-cases each Code in place, then keeps one item per code. An earlier item
        /// is replaced only when the newcomer's Quality is strictly higher, so ties keep the first
        /// seen. Example: "d01 " with a description (quality 2), followed by "D01" with score 5 and
        /// a Structural type but no description (quality 2), keeps the first.
        /// </summary>
        private static List<DefectCode> Normalize(IEnumerable<DefectCode> codes)
        {
            var unique = new Dictionary<string, DefectCode>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in codes ?? Enumerable.Empty<DefectCode>())
            {
                // Null items and blank codes are skipped, so callers may pass lists that still
                // contain them.
                if (item == null || string.IsNullOrWhiteSpace(item.Code)) continue;
                item.Code = item.Code.Trim().ToUpperInvariant();
                if (!unique.TryGetValue(item.Code, out var existing))
                {
                    unique.Add(item.Code, item);
                    continue;
                }
                var existingQuality = Quality(existing);
                var candidateQuality = Quality(item);
                if (candidateQuality > existingQuality)
                {
                    unique[item.Code] = item;
                }
            }
            // Output is sorted by code, which is already upper-case at this point.
            return unique.Values.OrderBy(item => item.Code, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Scores how complete a row is, from 0 to 4. A description counts 2, and a positive
        /// default score and a defined type count 1 each, so a description alone ties with score
        /// and type together.
        /// </summary>
        private static int Quality(DefectCode code)
        {
            var result = string.IsNullOrWhiteSpace(code.Description) ? 0 : 2;
            if (code.DefaultScore > 0) result++;
            if (code.DefectType != DefectCodeType.Undefined) result++;
            return result;
        }

        /// <summary>
        /// Round-trips the list through JSON so the standard receives new list and item objects,
        /// and later edits to them do not reach the lists DefectCode returned.
        /// </summary>
        private static List<DefectCode> Clone(List<DefectCode> codes)
        {
            return JsonConvert.DeserializeObject<List<DefectCode>>(JsonConvert.SerializeObject(codes)) ?? new List<DefectCode>();
        }

        /// <summary>
        /// A null cell value becomes an empty string and whitespace is trimmed, so callers never
        /// get null.
        /// </summary>
        private static string Field(CsvReader csv, string name)
        {
            return (csv.GetField(name) ?? string.Empty).Trim();
        }

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts text such as "1,500" (read as 1500).
        /// Blank or unparsable text becomes 0, so a missing score reads the same as a zero score.
        /// </summary>
        private static double Number(CsvReader csv, string name)
        {
            return double.TryParse(Field(csv, name), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        private static string Field(CsvReader csv, IReadOnlyDictionary<string, int> headers, params string[] names)
        {
            foreach (var name in names)
            {
                // Alias names pass through the same NormalizeHeader as the file headers, so
                // spacing, punctuation and case do not affect the match.
                if (headers.TryGetValue(NormalizeHeader(name), out var index)) return (csv.GetField(index) ?? string.Empty).Trim();
            }
            return string.Empty;
        }

        private static double Number(CsvReader csv, IReadOnlyDictionary<string, int> headers, params string[] names)
        {
            var value = Field(csv, headers, names);
            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
        }

        private static void WriteFields(CsvWriter csv, params object[] values)
        {
            foreach (var value in values) csv.WriteField(value);
        }

        /// <summary>
        /// Undefined, or any value not listed, becomes an empty cell.
        /// </summary>
        private static string FormatType(DefectCodeType type)
        {
            switch (type)
            {
                case DefectCodeType.Structural: return "STRUCTURAL";
                case DefectCodeType.OnM: return "O&M";
                case DefectCodeType.Construction: return "CONSTRUCTION";
                case DefectCodeType.Miscellaneous: return "MISCELLANEOUS";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Keeps only letters and digits, upper-cased, so "Clock Pos. Grade 1" becomes
        /// "CLOCKPOSGRADE1".
        /// </summary>
        private static string NormalizeHeader(string value)
        {
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
        }

        private static DefectCodeType ParseType(string value)
        {
            // A numeric cell is accepted as the enum value only if DefectCodeType defines it.
            // Other numbers fall through to the text match and end as Undefined.
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numeric) &&
                Enum.IsDefined(typeof(DefectCodeType), numeric)) return (DefectCodeType)numeric;
            // Ampersands and spaces are removed before matching, so "O&M", "O & M" and "om" all
            // give OnM, as does "Service".
            switch ((value ?? string.Empty).Trim().Replace("&", string.Empty).Replace(" ", string.Empty).ToUpperInvariant())
            {
                case "STRUCTURAL": return DefectCodeType.Structural;
                case "SERVICE":
                case "OM":
                case "ONM": return DefectCodeType.OnM;
                case "CONSTRUCTION": return DefectCodeType.Construction;
                case "MISCELLANEOUS": return DefectCodeType.Miscellaneous;
                default: return DefectCodeType.Undefined;
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when every value is blank.
        /// </summary>
        private static string First(params string[] values)
        {
            return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }
    }
}
