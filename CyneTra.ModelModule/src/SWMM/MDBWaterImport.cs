/*
 * Converts a SynerGEE water Access database into an EPANET INP text file. ConvertToEpanetInp
 * checks the database, then loads node and link names, profiles and tanks into memory, and then
 * writes each INP section in turn, most of them from further queries over the same open
 * connection. Each tank link is collapsed into one tank node: its from node takes the tank's name
 * and its to node is dropped. The set of top nodes and the map of bottom nodes carry that rule
 * through every writer. Demand and pump writers flag the profiles they use, so patterns and curves
 * must be written after them. Counts and warnings build up in one MDBWaterImportResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>SynerGEE water MDB to EPANET INP converter.</summary>
    public class MDBWaterImport
    {
        /// <summary>
        /// Turns a fixed pressure into feet of water head for reservoir heads; for example,
        /// elevation 100 with 50 psi gives 100 + 115.33 = 215.33.
        /// </summary>
        private const double PsiToFeet = 2.3066587368787;
        /// <summary>
        /// Cubic feet per million gallons; tank volume curves multiply the scaled profile X by it.
        /// </summary>
        private const double MgToFt3 = 133680.555555556;

        /// <summary>
        /// Holds one profile's points plus a linear scale and offset per axis, which X() and Y()
        /// apply. IsPattern and IsPumpCurve start false and are set by the writers, so
        /// WritePatterns and WriteCurves emit only the profiles that were actually referenced.
        /// </summary>
        private sealed class Profile
        {
            public long Id;
            public List<Point> Points { get; } = new();
            public int Type;
            public double XMultiplier, YMultiplier, XBias, YBias;
            public bool IsPattern, IsPumpCurve;
            public Profile(long id, int type, double xm, double ym, double xb, double yb) { Id = id; Type = type; XMultiplier = xm; YMultiplier = ym; XBias = xb; YBias = yb; }
        }
        /// <summary>
        /// Raw, unscaled profile values; scaling happens only when a point is read through X() or
        /// Y().
        /// </summary>
        private readonly struct Point { public Point(double x, double y) { X = x; Y = y; } public double X { get; } public double Y { get; } }
        /// <summary>
        /// BottomNode is written as the tank node under Id, and TopNode is dropped from the
        /// network. ProfileId is -1 when the tank has no volume curve.
        /// </summary>
        private sealed class Tank
        {
            public string Id;
            public long BottomNode, TopNode, ProfileId;
            public double Elevation, Initial, Maximum;
            public Tank(string id, long bottom, long top, double elevation, double initial, double maximum, long profile)
            { Id = id; BottomNode = bottom; TopNode = top; Elevation = elevation; Initial = initial; Maximum = maximum; ProfileId = profile; }
        }

        /// <summary>
        /// Late-binds an ADODB.Connection through COM with dynamic dispatch and opens the file
        /// read-only through the ACE OLEDB 16.0 provider. It must be disposed to release the COM
        /// objects.
        /// </summary>
        private sealed class AdoDatabase : IDisposable
        {
            private object _object;
            private dynamic Connection => _object;
            public AdoDatabase(string path)
            {
                // A missing ProgID and a failed activation both surface as
                // PlatformNotSupportedException, so callers can tell a missing ADO from a bad
                // file.
                var type = Type.GetTypeFromProgID("ADODB.Connection") ?? throw new PlatformNotSupportedException("Microsoft ADO is not installed.");
                _object = Activator.CreateInstance(type) ?? throw new PlatformNotSupportedException("Microsoft ADO could not be created.");
                // On open failure the connection is disposed before the error is wrapped, so the
                // COM object is released even though the constructor throws.
                try { Connection.Open("Provider=Microsoft.ACE.OLEDB.16.0;Data Source=" + path + ";Mode=Read;"); }
                catch (Exception ex) { Dispose(); throw new InvalidOperationException("Could not open the MDB. Install the 64-bit Access Database Engine and permit Access lock files in its folder.", ex); }
            }
            /// <summary>
            /// Calls consume once per row, in query order, until EOF. The AdoRow wraps the live
            /// recordset, so it is valid only inside the callback: reading it after MoveNext would
            /// see a later row. The finally releases the recordset even when consume throws.
            /// </summary>
            public void Read(string sql, Action<AdoRow> consume)
            {
                dynamic rs = null;
                try
                {
                    rs = Connection.Execute(sql);
                    while (!rs.EOF) { consume(new AdoRow(rs)); rs.MoveNext(); }
                    rs.Close();
                }
                finally { Release((object)rs); }
            }
            /// <summary>
            /// Both scalars keep the last row's first column. With no rows, ScalarString returns an
            /// empty string and ScalarNumber returns fallback, as it also does for a null value.
            /// </summary>
            public string ScalarString(string sql) { string value = string.Empty; Read(sql, r => value = r.Text(0)); return value; }
            public double ScalarNumber(string sql, double fallback) { double value = fallback; Read(sql, r => value = r.Number(0, fallback)); return value; }
            /// <summary>
            /// Nulling _object makes repeat calls do nothing; errors from Close are swallowed so
            /// the COM release still runs.
            /// </summary>
            public void Dispose() { if (_object == null) return; try { Connection.Close(); } catch { } Release(_object); _object = null; }
            /// <summary>
            /// FinalReleaseComObject drops every runtime-callable-wrapper reference at once; null
            /// and non-COM values are skipped.
            /// </summary>
            private static void Release(object value) { if (value != null && System.Runtime.InteropServices.Marshal.IsComObject(value)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(value); }
        }
        /// <summary>
        /// Typed reads of the recordset's current row. DBNull is normalized to null, so Long and
        /// Int read null as 0, NullableLong returns null, Number returns its fallback and Text
        /// returns an empty string. All conversions use the invariant culture.
        /// </summary>
        private sealed class AdoRow
        {
            private readonly dynamic _rs;
            public AdoRow(object rs) { _rs = rs; }
            private object Value(string name) => Normalize(_rs.Fields.Item(name).Value);
            private object Value(int index) => Normalize(_rs.Fields.Item(index).Value);
            public string Text(string name) => System.Convert.ToString(Value(name), CultureInfo.InvariantCulture) ?? string.Empty;
            public string Text(int index) => System.Convert.ToString(Value(index), CultureInfo.InvariantCulture) ?? string.Empty;
            public long Long(string name) => System.Convert.ToInt64(Value(name) ?? 0, CultureInfo.InvariantCulture);
            public long? NullableLong(string name) { object v = Value(name); return v == null ? (long?)null : System.Convert.ToInt64(v, CultureInfo.InvariantCulture); }
            public int Int(string name) => System.Convert.ToInt32(Value(name) ?? 0, CultureInfo.InvariantCulture);
            public double Number(string name, double fallback = 0.0) => Number(Value(name), fallback);
            public double Number(int index, double fallback = 0.0) => Number(Value(index), fallback);
            private static object Normalize(object value) => value == null || value is DBNull ? null : value;
            private static double Number(object value, double fallback) => value == null ? fallback : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks its arguments before touching the database. It throws on any failure and
        /// otherwise returns a result with Completed set.
        /// </summary>
        public static MDBWaterImportResult ConvertToEpanetInp(string mdbPath, string inpPath)
        {
            if (string.IsNullOrWhiteSpace(mdbPath)) throw new ArgumentException("An MDB path is required.", nameof(mdbPath));
            if (string.IsNullOrWhiteSpace(inpPath)) throw new ArgumentException("An INP path is required.", nameof(inpPath));
            if (File.Exists(mdbPath) is false) throw new FileNotFoundException("The SynerGEE database was not found.", mdbPath);

            // The output folder is created first, so the temp file beside inpPath can be opened.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(inpPath)));
            var result = new MDBWaterImportResult(mdbPath, inpPath);

            // One connection serves the whole conversion, because nearly every writer runs its own
            // query.
            using var adoDb = new AdoDatabase(mdbPath);
            Validate(adoDb);
            // Node and link names are resolved once here; rows missing from these maps fall back
            // to prefix plus numeric id wherever Id() is used.
            var nodes = LoadIds(adoDb, "NodeNameIdMap", "N");
            var links = LoadIds(adoDb, "ElementNameIdMap", "L");
            var profiles = LoadProfiles(adoDb);
            var tanks = LoadTanks(adoDb, links, profiles, result);
            // Tops and bottoms are derived from the tanks. ToDictionary throws if two tanks share
            // a from node, which stops the run before any output file is created.
            var virtualTops = new HashSet<long>(tanks.Select(x => x.TopNode));
            var bottoms = tanks.ToDictionary(x => x.BottomNode, x => x.Id);

            // Sections go to inpPath + ".tmp", which is copied over the target only after every
            // section succeeds. On failure the partial temp file is deleted and any existing INP
            // is left as it was.
            string tmp = inpPath + ".tmp";
            try
            {
                // UTF-8 without a byte-order mark, with a 1 MiB buffer because every section
                // streams through this one writer.
                using (var w = new StreamWriter(tmp, false, new UTF8Encoding(false), 1048576))
                {
                    WriteTitle(w, mdbPath);
                    WriteNodes(adoDb, w, nodes, virtualTops, bottoms, result);
                    WriteTanks(w, tanks);
                    WriteDemands(adoDb, w, nodes, virtualTops, bottoms, profiles, result);
                    WritePipes(adoDb, w, nodes, links, virtualTops, bottoms, result);
                    WritePumps(adoDb, w, nodes, links, virtualTops, bottoms, profiles, result);
                    WriteValves(adoDb, w, nodes, links, virtualTops, bottoms, result);
                    // Writes nothing; it only counts WaterControl rows into the result and adds a
                    // warning.
                    RecordUnsupportedControls(adoDb, result);
                    // Must follow WriteDemands and WritePumps, which set the IsPattern and
                    // IsPumpCurve flags these two writers filter on.
                    WritePatterns(w, profiles, result);
                    WriteCurves(w, profiles, tanks, result);
                    WriteStatus(adoDb, w, nodes, links, virtualTops, bottoms);
                    WriteOptions(adoDb, w);
                    WriteCoordinates(adoDb, w, nodes, virtualTops, bottoms);
                    w.WriteLine("[END]");
                }
                File.Copy(tmp, inpPath, true); File.Delete(tmp);
            }
            catch { if (File.Exists(tmp)) File.Delete(tmp); throw; }

            // Reached only after the file is in place, so a returned result always has Completed
            // true.
            result.Completed = true;
            return result;
        }

        /// <summary>
        /// Instance entry point that delegates to the static converter.
        /// </summary>
        public MDBWaterImportResult Convert(string mdbPath, string inpPath) => ConvertToEpanetInp(mdbPath, inpPath);

        /// <summary>
        /// Reads the first VersionInfo row. With no row both strings are empty and the check fails;
        /// a missing table makes ADO throw instead.
        /// </summary>
        private static void Validate(AdoDatabase db)
        {
            string product = db.ScalarString("SELECT TOP 1 ProductName FROM VersionInfo");
            string industry = db.ScalarString("SELECT TOP 1 ProductIndustry FROM VersionInfo");
            if (!product.Equals("SynerGEE", StringComparison.OrdinalIgnoreCase) ||
                !industry.Equals("Water", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"Unsupported database (ProductName='{product}', ProductIndustry='{industry}').");
        }

        /// <summary>
        /// Maps numeric ids to INP names. Rows are sorted by id, so the lowest id keeps the cleaned
        /// name and each later case-insensitive clash gets "_&lt;id&gt;". For example, ids 5 and 9
        /// both named "MAIN ST" become "MAIN_ST" and "MAIN_ST_9".
        /// </summary>
        private static Dictionary<long, string> LoadIds(AdoDatabase db, string table, string prefix)
        {
            var raw = new List<(long Id, string Text)>();
            db.Read($"SELECT IdVal,StringVal FROM [{table}]", r => raw.Add((r.Long("IdVal"), r.Text("StringVal"))));
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase); var answer = new Dictionary<long, string>();
            foreach (var item in raw.OrderBy(x => x.Id))
            {
                string id = CleanId(item.Text, prefix + item.Id);
                if (used.Add(id) is false)
                {
                    string suffix = "_" + item.Id.ToString(CultureInfo.InvariantCulture);
                    // Cuts the base so the name plus suffix stays within 31 characters while
                    // keeping at least one character: a 31-character name with suffix "_12345"
                    // keeps 25 characters.
                    id = id.Substring(0, Math.Min(id.Length, Math.Max(1, 31 - suffix.Length))) + suffix; used.Add(id);
                }
                answer[item.Id] = id;
            }
            return answer;
        }

        /// <summary>
        /// Two passes. Headers come first, with a null multiplier read as 1 and a null bias as 0.
        /// Points come next, ordered by ProfileId and PointNumber, so each list is in point order;
        /// points with no matching header are dropped.
        /// </summary>
        private static Dictionary<long, Profile> LoadProfiles(AdoDatabase db)
        {
            var answer = new Dictionary<long, Profile>();
            db.Read("SELECT ProfileId,ProfileTypeId,XMultiplier,YMultiplier,XBias,YBias FROM Profile", r =>
            {
                long id = r.Long("ProfileId"); answer[id] = new Profile(id, r.Int("ProfileTypeId"), r.Number("XMultiplier", 1.0), r.Number("YMultiplier", 1.0), r.Number("XBias"), r.Number("YBias"));
            });
            db.Read("SELECT ProfileId,PointNumber,X,Y FROM ProfilePoint ORDER BY ProfileId,PointNumber", r =>
            {
                if (answer.TryGetValue(r.Long("ProfileId"), out var p)) p.Points.Add(new Point(r.Number("X"), r.Number("Y")));
            });
            return answer;
        }

        /// <summary>
        /// Each WaterTank row joined to its link and to the from node's elevation becomes one Tank.
        /// The maximum level is the highest scaled Y among the profile's points, or TankLevel
        /// floored at 1 when there are none. The initial level is clamped into 0..maximum: level 30
        /// with no profile gives 30/30, level 0.4 gives 0.4/1, and level -2 gives 0/1.
        /// </summary>
        private static List<Tank> LoadTanks(AdoDatabase db, Dictionary<long, string> links, Dictionary<long, Profile> profiles, MDBWaterImportResult result)
        {
            var answer = new List<Tank>();
            db.Read(@"SELECT t.ElementId,e.FromNodeId,e.ToNodeId,e.ServiceState,w.Elevation,t.TankLevel,t.TankProfileId
                FROM ((WaterTank AS t INNER JOIN Element AS e ON t.ElementId=e.ElementId)
                INNER JOIN WaterNode AS w ON e.FromNodeId=w.NodeId)", r =>
                {
                    // A null profile id becomes -1; when the lookup fails, profile stays null and
                    // the non-curve branch is used.
                    long profileId = r.NullableLong("TankProfileId") ?? -1L; profiles.TryGetValue(profileId, out var profile);
                    double maximum = profile is { Points.Count: > 0 } ? profile.Points.Max(p => Y(profile, p.Y)) : Math.Max(1.0, r.Number("TankLevel"));
                    answer.Add(new Tank(Id(links, r.Long("ElementId"), "T"), r.Long("FromNodeId"), r.Long("ToNodeId"), r.Number("Elevation"), Clamp(r.Number("TankLevel"), 0.0, maximum), maximum, profile is { Points.Count: > 0 } ? profileId : -1L));
                });
            result.TankCount = answer.Count;
            return answer;
        }

        /// <summary>
        /// Writes comment lines only; the trailing "\n" adds a blank line before the next section.
        /// </summary>
        private static void WriteTitle(TextWriter w, string source)
        {
            w.WriteLine("[TITLE]"); w.WriteLine("; Converted from SynerGEE Water by MDBWaterImport");
            w.WriteLine("; Source: " + Path.GetFileName(source)); w.WriteLine("; Fixed-pressure nodes become reservoirs; tank facility links become tank nodes.\n");
        }

        /// <summary>
        /// Reads WaterNode in one pass. Junction lines are written at once, while reservoir lines
        /// are buffered and written under [RESERVOIRS] afterwards, because INP sections must be
        /// contiguous. Tank nodes are skipped, since WriteTanks emits them.
        /// </summary>
        private static void WriteNodes(AdoDatabase db, TextWriter w, Dictionary<long, string> ids, HashSet<long> tops, Dictionary<long, string> bottoms, MDBWaterImportResult result)
        {
            var reservoirs = new List<string>();
            w.WriteLine("[JUNCTIONS]\n;ID\tElevation\tDemand\tPattern");
            db.Read("SELECT NodeId,Elevation,PressureStatusId,PressureOrHGL FROM WaterNode ORDER BY NodeId", r =>
            {
                long id = r.Long("NodeId"); if (tops.Contains(id) || bottoms.ContainsKey(id)) return;
                string name = Id(ids, id, "N"); double elevation = r.Number("Elevation");
                // Status 4 routes the node to a reservoir, with head equal to elevation plus
                // pressure converted to feet; every other status becomes a junction with base
                // demand 0, leaving demand to [DEMANDS].
                if (r.Int("PressureStatusId") == 4)
                { reservoirs.Add(F("{0}\t{1:0.#####}", name, elevation + r.Number("PressureOrHGL") * PsiToFeet)); result.ReservoirCount++; }
                else { w.WriteLine(F("{0}\t{1:0.#####}\t0", name, elevation)); result.JunctionCount++; }
            });
            w.WriteLine("\n[RESERVOIRS]\n;ID\tHead\tPattern"); foreach (var item in reservoirs) w.WriteLine(item); w.WriteLine();
        }

        /// <summary>
        /// Writes tanks from the in-memory list rather than a query: each uses the tank link's name
        /// as its node id and the from node's elevation.
        /// </summary>
        private static void WriteTanks(TextWriter w, List<Tank> tanks)
        {
            w.WriteLine("[TANKS]\n;ID\tElevation\tInitLevel\tMinLevel\tMaxLevel\tDiameter\tMinVol\tVolCurve");
            // Minimum level, diameter and minimum volume are written as 0, and the volume curve
            // column names TC_<profile>, or is left blank when the tank has no profile points.
            foreach (var tank in tanks) w.WriteLine(F("{0}\t{1:0.#####}\t{2:0.#####}\t0\t{3:0.#####}\t0\t0\t{4}", tank.Id, tank.Elevation, tank.Initial, tank.Maximum, tank.ProfileId == -1L ? string.Empty : TankCurveId(tank.ProfileId)));
            w.WriteLine();
        }

        /// <summary>
        /// Writes one line per node and flow class with a nonzero BaseFlow, skipping tank nodes.
        /// The sign is flipped, so BaseFlow -12.5 becomes demand 12.5. The category is
        /// FlowClass_&lt;number&gt;.
        /// </summary>
        private static void WriteDemands(AdoDatabase db, TextWriter w, Dictionary<long, string> ids, HashSet<long> tops, Dictionary<long, string> bottoms, Dictionary<long, Profile> profiles, MDBWaterImportResult result)
        {
            w.WriteLine("[DEMANDS]\n;Junction\tDemand\tPattern\tCategory");
            db.Read("SELECT NodeId,FlowClassNumber,BaseFlow,FlowProfileId FROM WaterNodeBaseFlow WHERE BaseFlow<>0 ORDER BY NodeId,FlowClassNumber", r =>
            {
                long nodeId = r.Long("NodeId"); if (tops.Contains(nodeId) || bottoms.ContainsKey(nodeId)) return;
                // Pattern "1" is the flat pattern WritePatterns always writes. A profile with
                // points replaces it and is marked IsPattern so its samples get written.
                long? profileId = r.NullableLong("FlowProfileId"); string pattern = "1";
                if (profileId.HasValue && profiles.TryGetValue(profileId.Value, out var p) && p.Points.Count > 0) { p.IsPattern = true; pattern = PatternId(p.Id); }
                w.WriteLine(F("{0}\t{1:0.#####}\t{2}\tFlowClass_{3}", Id(ids, nodeId, "N"), -r.Number("BaseFlow"), pattern, r.Int("FlowClassNumber"))); result.DemandCount++;
            });
            w.WriteLine();
        }

        /// <summary>
        /// Only rows with FluidNetworkId 0 are exported. Length, diameter and roughness are floored
        /// at 0.01, 0.001 and 0.001, and ServiceState 0 maps to Open with any other value Closed.
        /// </summary>
        private static void WritePipes(AdoDatabase db, TextWriter w, Dictionary<long, string> nodes, Dictionary<long, string> links, HashSet<long> tops, Dictionary<long, string> bottoms, MDBWaterImportResult result)
        {
            w.WriteLine("[PIPES]\n;ID\tNode1\tNode2\tLength\tDiameter\tRoughness\tMinorLoss\tStatus");
            db.Read(@"SELECT p.ElementId,e.FromNodeId,e.ToNodeId,e.ServiceState,p.Length,p.PipeDiameterOrHydRadius,p.FrictionFactor
                FROM WaterPipe AS p INNER JOIN Element AS e ON p.ElementId=e.ElementId WHERE e.FluidNetworkId=0 ORDER BY p.ElementId", r =>
                {
                    if (Endpoints(r, nodes, tops, bottoms, out string a, out string b) is false) return;
                    w.WriteLine(F("{0}\t{1}\t{2}\t{3:0.#####}\t{4:0.#####}\t{5:0.#####}\t0\t{6}", Id(links, r.Long("ElementId"), "P"), a, b, Math.Max(0.01, r.Number("Length")), Math.Max(0.001, r.Number("PipeDiameterOrHydRadius")), Math.Max(0.001, r.Number("FrictionFactor")), r.Int("ServiceState") == 0 ? "Open" : "Closed")); result.PipeCount++;
                });
            w.WriteLine();
        }

        /// <summary>
        /// Pumps use prefix PU when no mapped name exists, and Endpoints drops those touching a
        /// tank top node or looping onto one node.
        /// </summary>
        private static void WritePumps(AdoDatabase db, TextWriter w, Dictionary<long, string> nodes, Dictionary<long, string> links, HashSet<long> tops, Dictionary<long, string> bottoms, Dictionary<long, Profile> profiles, MDBWaterImportResult result)
        {
            w.WriteLine("[PUMPS]\n;ID\tNode1\tNode2\tParameters");
            db.Read(@"SELECT p.ElementId,e.FromNodeId,e.ToNodeId,p.FlowHeadProfileId,p.ReferenceSpeed,p.RatedSpeed
                FROM WaterPump AS p INNER JOIN Element AS e ON p.ElementId=e.ElementId ORDER BY p.ElementId", r =>
                {
                    if (Endpoints(r, nodes, tops, bottoms, out string a, out string b) is false) return;
                    // A pump with no flow-head profile points has no head curve to name, so it is
                    // left out with a warning rather than naming an undefined curve.
                    long profile = r.NullableLong("FlowHeadProfileId") ?? -1L; if (profiles.TryGetValue(profile, out var p) is false || p.Points.Count == 0) { result.Warnings.Add($"Pump {Id(links, r.Long("ElementId"), "PU")} was not exported because it has no flow-head profile."); return; }
                    // Marks the profile so WriteCurves emits it as PC_<id>.
                    p.IsPumpCurve = true;
                    // The speed factor is rated over reference when both are positive, otherwise
                    // 1; rated 1770 with reference 1800 gives 0.98333.
                    double rated = r.Number("RatedSpeed"); double reference = r.Number("ReferenceSpeed");
                    w.WriteLine(F("{0}\t{1}\t{2}\tHEAD {3}\tSPEED {4:0.#####}", Id(links, r.Long("ElementId"), "PU"), a, b, PumpCurveId(profile), rated > 0.0 && reference > 0.0 ? rated / reference : 1.0)); result.PumpCount++;
                });
            w.WriteLine();
        }

        /// <summary>
        /// Writes valves, then regulators, into the same [VALVES] section. For valves, equation
        /// type 5 gives FCV with the coefficient's absolute value; any other type gives TCV, with
        /// the coefficient floored at 0 when FormatId is 1 and 0 otherwise. A null diameter reads
        /// as 0.001, which is also the floor.
        /// </summary>
        private static void WriteValves(AdoDatabase db, TextWriter w, Dictionary<long, string> nodes, Dictionary<long, string> links, HashSet<long> tops, Dictionary<long, string> bottoms, MDBWaterImportResult result)
        {
            w.WriteLine("[VALVES]\n;ID\tNode1\tNode2\tDiameter\tType\tSetting\tMinorLoss");
            db.Read(@"SELECT v.ElementId,e.FromNodeId,e.ToNodeId,v.EquationTypeId,v.FormatId,v.Diameter,v.Coefficient
                FROM WaterValve AS v INNER JOIN Element AS e ON v.ElementId=e.ElementId ORDER BY v.ElementId", r =>
                {
                    if (Endpoints(r, nodes, tops, bottoms, out string a, out string b) is false) return;
                    int eq = r.Int("EquationTypeId"), fmt = r.Int("FormatId"); string type = eq == 5 ? "FCV" : "TCV";
                    double setting = eq == 5 ? Math.Abs(r.Number("Coefficient")) : fmt == 1 ? Math.Max(0.0, r.Number("Coefficient")) : 0.0;
                    // Rows with FormatId 0 are counted separately as well as in ValveCount, for
                    // the warning below.
                    w.WriteLine(F("{0}\t{1}\t{2}\t{3:0.#####}\t{4}\t{5:0.#####}\t0", Id(links, r.Long("ElementId"), "V"), a, b, Math.Max(0.001, r.Number("Diameter", 0.001)), type, setting)); result.ValveCount++; if (fmt == 0) result.CvValveCount++;
                });
            db.Read(@"SELECT r.ElementId,e.FromNodeId,e.ToNodeId,r.EquationTypeId,r.Diameter,r.InitialPosition
                FROM WaterRegulator AS r INNER JOIN Element AS e ON r.ElementId=e.ElementId ORDER BY r.ElementId", r =>
                {
                    if (Endpoints(r, nodes, tops, bottoms, out string a, out string b) is false) return;
                    // Equation type 8 gives FCV and any other gives TCV; the setting is
                    // InitialPosition floored at 0.
                    string type = r.Int("EquationTypeId") == 8 ? "FCV" : "TCV";
                    w.WriteLine(F("{0}\t{1}\t{2}\t{3:0.#####}\t{4}\t{5:0.#####}\t0", Id(links, r.Long("ElementId"), "R"), a, b, Math.Max(0.001, r.Number("Diameter", 0.001)), type, Math.Max(0.0, r.Number("InitialPosition")))); result.RegulatorCount++;
                });
            w.WriteLine();
            // Both warnings are added on every run, even when their counts are zero.
            result.Warnings.Add($"{result.CvValveCount} Cv-format valves were exported as fully-open TCV valves.");
            result.Warnings.Add($"{result.RegulatorCount} variable-pressure regulators were exported as TCV valves; review their controls.");
        }

        /// <summary>
        /// Always writes pattern "1" as a single multiplier 1.0 for demands without a profile. Each
        /// flagged profile is sampled every 0.5 hours, matching PATTERN TIMESTEP 0:30, and written
        /// 12 values per line, repeating the pattern id. A profile ending at hour 24 gives 48
        /// values on 4 lines.
        /// </summary>
        private static void WritePatterns(TextWriter w, Dictionary<long, Profile> profiles, MDBWaterImportResult result)
        {
            w.WriteLine("[PATTERNS]\n;ID\tMultipliers sampled every 30 minutes"); w.WriteLine("1\t1.0");
            foreach (var profile in profiles.Values.Where(x => x.IsPattern).OrderBy(x => x.Id))
            {
                var values = Sample(profile, 0.5);
                for (int i = 0; i < values.Count; i += 12) w.WriteLine(PatternId(profile.Id) + "\t" + string.Join("\t", values.Skip(i).Take(12).Select(x => x.ToString("0.#####", CultureInfo.InvariantCulture))));
                result.PatternCount++;
            }
            w.WriteLine();
        }

        /// <summary>
        /// COUNT(*) comes back through ScalarNumber as a double and is cast to int; with no row it
        /// stays 0 and no warning is added.
        /// </summary>
        private static void RecordUnsupportedControls(AdoDatabase db, MDBWaterImportResult result)
        {
            result.UnsupportedControlCount = (int)db.ScalarNumber("SELECT COUNT(*) FROM WaterControl", 0);
            if (result.UnsupportedControlCount > 0) result.Warnings.Add($"{result.UnsupportedControlCount} SynerGEE compound controls were not exported because they have no lossless EPANET simple-control equivalent.");
        }

        /// <summary>
        /// Pump curves are the flagged profiles, with scaled X against scaled Y. Each tank volume
        /// curve takes scaled Y, the level, as its X value, and scaled X times MgToFt3 as its
        /// volume. Ids with no loaded profile are skipped.
        /// </summary>
        private static void WriteCurves(TextWriter w, Dictionary<long, Profile> profiles, List<Tank> tanks, MDBWaterImportResult result)
        {
            w.WriteLine("[CURVES]\n;ID\tX-Value\tY-Value");
            foreach (var profile in profiles.Values.Where(x => x.IsPumpCurve).OrderBy(x => x.Id))
            {
                // The ";…: PUMP" comment line labels the curve type. The count increments once per
                // curve, after its points.
                w.WriteLine(";" + PumpCurveId(profile.Id) + ": PUMP"); foreach (var p in profile.Points) w.WriteLine(F("{0}\t{1:0.#####}\t{2:0.#####}", PumpCurveId(profile.Id), X(profile, p.X), Y(profile, p.Y))); result.PumpCurveCount++;
            }
            foreach (long profileId in tanks.Select(x => x.ProfileId).Distinct().OrderBy(x => x))
            {
                if (profiles.TryGetValue(profileId, out var profile) is false) continue;
                w.WriteLine(";" + TankCurveId(profileId) + ": VOLUME");
                foreach (var p in profile.Points) w.WriteLine(F("{0}\t{1:0.#####}\t{2:0.#####}", TankCurveId(profileId), Y(profile, p.Y), X(profile, p.X) * MgToFt3)); result.TankCurveCount++;
            }
            w.WriteLine();
        }

        private static void WriteStatus(AdoDatabase db, TextWriter w, Dictionary<long, string> nodes, Dictionary<long, string> links, HashSet<long> tops, Dictionary<long, string> bottoms)
        {
            w.WriteLine("[STATUS]\n;ID\tStatus");
            // Elements with a nonzero ServiceState and an ElementType in the listed set are
            // written CLOSED, except those Endpoints rejects; names fall back to prefix L.
            db.Read("SELECT ElementId,FromNodeId,ToNodeId FROM Element WHERE ServiceState<>0 AND ElementType IN (103,104,105) ORDER BY ElementId", r =>
            {
                if (Endpoints(r, nodes, tops, bottoms, out _, out _)) w.WriteLine(Id(links, r.Long("ElementId"), "L") + "\tCLOSED");
            });
            w.WriteLine();
        }

        /// <summary>
        /// The options are fixed. The hydraulic and report timesteps come from TimestepSize in
        /// hours, defaulting to 0.5 when there is no row or a null value.
        /// </summary>
        private static void WriteOptions(AdoDatabase db, TextWriter w)
        {
            double timeStep = db.ScalarNumber("SELECT TOP 1 TimestepSize FROM WaterSystem", 0.5);
            w.WriteLine("[OPTIONS]\nUNITS\tGPM\nHEADLOSS\tH-W\nSPECIFIC GRAVITY\t1.0\nVISCOSITY\t1.0\nTRIALS\t400\nACCURACY\t0.001\nUNBALANCED\tCONTINUE 10\nPATTERN\t1\nDEMAND MULTIPLIER\t1.0\nQUALITY\tNONE\n");
            w.WriteLine("[TIMES]\nDURATION\t24:00\nHYDRAULIC TIMESTEP\t" + Hours(timeStep) + "\nQUALITY TIMESTEP\t0:05\nPATTERN TIMESTEP\t0:30\nREPORT TIMESTEP\t" + Hours(timeStep) + "\nSTART CLOCKTIME\t7:00 AM\nSTATISTIC\tNONE\n");
            w.WriteLine("[REPORT]\nSTATUS\tNO\nSUMMARY\tYES\nPAGE\t0\n");
        }

        /// <summary>
        /// Reads every Node row, skips tank top nodes and names tank bottom nodes with the tank id,
        /// so each tank gets coordinates.
        /// </summary>
        private static void WriteCoordinates(AdoDatabase db, TextWriter w, Dictionary<long, string> ids, HashSet<long> tops, Dictionary<long, string> bottoms)
        {
            w.WriteLine("[COORDINATES]\n;Node\tX-Coord\tY-Coord");
            db.Read("SELECT NodeId,X,Y FROM Node ORDER BY NodeId", r =>
            {
                long id = r.Long("NodeId"); if (tops.Contains(id)) return; string name = bottoms.TryGetValue(id, out var bottom) ? bottom : Id(ids, id, "N");
                w.WriteLine(F("{0}\t{1:0.#####}\t{2:0.#####}", name, r.Number("X"), r.Number("Y")));
            });
            w.WriteLine();
        }

        /// <summary>
        /// Resolves both end names, substituting the tank id for a tank's bottom node. It returns
        /// false when either end is a dropped top node, or both ends resolve to the same name
        /// case-insensitively. The out names are set even on false.
        /// </summary>
        private static bool Endpoints(AdoRow r, Dictionary<long, string> ids, HashSet<long> tops, Dictionary<long, string> bottoms, out string a, out string b)
        {
            long from = r.Long("FromNodeId"), to = r.Long("ToNodeId");
            a = bottoms.TryGetValue(from, out var fromBottom) ? fromBottom : Id(ids, from, "N");
            b = bottoms.TryGetValue(to, out var toBottom) ? toBottom : Id(ids, to, "N");
            return !tops.Contains(from) && !tops.Contains(to) && !a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A blank name uses the fallback; otherwise it is trimmed, whitespace and the characters
        /// ;[] become underscores, and the result is cut to 31 characters. " Tank [A];1 " becomes
        /// "Tank__A__1".
        /// </summary>
        private static string CleanId(string text, string fallback) { string v = string.IsNullOrWhiteSpace(text) ? fallback : text.Trim(); var sb = new StringBuilder(v.Length); foreach (char ch in v) sb.Append(char.IsWhiteSpace(ch) || ";[]".Contains(ch) ? '_' : ch); var s = sb.ToString(); return s.Length <= 31 ? s : s.Substring(0, 31); }
        /// <summary>
        /// Unmapped keys produce prefix plus id, so a link missing from the map still gets a name,
        /// such as P17.
        /// </summary>
        private static string Id(Dictionary<long, string> ids, long key, string prefix) => ids.TryGetValue(key, out var id) ? id : prefix + key.ToString(CultureInfo.InvariantCulture);
        private static string PatternId(long id) => "PAT_" + id.ToString(CultureInfo.InvariantCulture);
        private static string PumpCurveId(long id) => "PC_" + id.ToString(CultureInfo.InvariantCulture);
        private static string TankCurveId(long id) => "TC_" + id.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Linear scaling, multiplier then bias; Y() below works the same way for the other axis.
        /// </summary>
        private static double X(Profile p, double x) => x * p.XMultiplier + p.XBias;
        private static double Y(Profile p, double y) => y * p.YMultiplier + p.YBias;
        private static double Clamp(double value, double min, double max) => Math.Max(min, Math.Min(max, value));
        /// <summary>
        /// Invariant formatting keeps '.' as the decimal separator whatever the machine culture.
        /// </summary>
        private static string F(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
        /// <summary>
        /// Rounds hours to whole minutes, at least 1: 0.25 gives "0:15", 1.5 gives "1:30", and
        /// 0.001 gives "0:01".
        /// </summary>
        private static string Hours(double h) { int m = Math.Max(1, (int)Math.Round(h * 60.0)); return (m / 60).ToString(CultureInfo.InvariantCulture) + ":" + (m % 60).ToString("00", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Scales points and sorts them by X, read as hours, then samples at 0, step, 2·step and so
        /// on. The count is ceil(lastX / step), capped at 288, with 24 hours used when the last X
        /// is not positive. Before the first point the first Y is used, and past the last point the
        /// last Y. Type 2 holds the previous Y; other types interpolate linearly. Points
        /// (0,1),(2,3) with step 0.5 give 1, 1.5, 2, 2.5.
        /// </summary>
        private static List<double> Sample(Profile p, double step)
        {
            var pts = p.Points.Select(q => new Point(X(p, q.X), Y(p, q.Y))).OrderBy(q => q.X).ToList();
            if (pts.Count == 0) return new List<double> { 1.0 };
            int count = Math.Min(288, Math.Max(1, (int)Math.Ceiling((pts[^1].X > 0 ? pts[^1].X : 24.0) / step)));
            var answer = new List<double>(count);
            for (int i = 0; i < count; i++)
            {
                double x = i * step; int after = pts.FindIndex(q => q.X > x);
                if (after <= 0) { answer.Add(after == 0 ? pts[0].Y : pts[^1].Y); continue; }
                // Two points at the same X would divide by zero, so the earlier Y is held instead.
                var a = pts[after - 1]; var b = pts[after]; answer.Add(p.Type == 2 || Math.Abs(b.X - a.X) < 1e-12 ? a.Y : a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X));
            }
            return answer;
        }
    }
}

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>What MDBWaterImport.ConvertToEpanetInp wrote: the counts per section and its warnings.</summary>
    public sealed class MDBWaterImportResult
    {
        public MDBWaterImportResult(string mdbPath, string inpPath)
        {
            MdbPath = mdbPath;
            InpPath = inpPath;
        }

        public string MdbPath { get; }
        public string InpPath { get; }
        /// <summary>
        /// Set only after the INP file has replaced its target.
        /// </summary>
        public bool Completed { get; set; }
        public int JunctionCount { get; set; }
        public int ReservoirCount { get; set; }
        public int TankCount { get; set; }
        public int DemandCount { get; set; }
        public int PipeCount { get; set; }
        public int PumpCount { get; set; }
        public int ValveCount { get; set; }
        /// <summary>
        /// A subset of ValveCount: valves whose FormatId was 0.
        /// </summary>
        public int CvValveCount { get; set; }
        public int RegulatorCount { get; set; }
        public int PatternCount { get; set; }
        public int PumpCurveCount { get; set; }
        public int TankCurveCount { get; set; }
        /// <summary>
        /// Rows in WaterControl; none of them appear in the INP.
        /// </summary>
        public int UnsupportedControlCount { get; set; }
        /// <summary>
        /// Warnings in the order the writers added them; the two valve warnings are present on
        /// every completed run.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();
    }
}
