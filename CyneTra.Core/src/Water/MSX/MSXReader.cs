/*
 * Builds an MSXModelInfo from a tab-delimited model file. Read scans the file line by line and
 * drops blank lines and lines that start with ";;". It keeps a single-";" line as a comment and
 * attaches it to the next data line. Data lines are grouped under the most recent header line.
 * Each group goes to ReadSection when the next header or the end of file is reached. ReadSection
 * passes each group to a parser that matches the header. Most parsers return a new list that
 * replaces the matching list on the model. ReadOptions and ReadDiffusivity instead change objects
 * that already exist, so [DIFFUSIVITY] has effect only if it comes after [SPECIES] in the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CyneTra.Core.Utl;

namespace CyneTra.Core.Water.MSX
{
    public class MSXReader
    {
        #region Message Functions

        /// <summary>
        /// Joins every non-empty line with no separator, so the lines "Demo" and "Net" give
        /// "DemoNet". A comment that Read appended to a line is kept as part of the title.
        /// </summary>
        private string GetTitle(List<string> pLineList)
        {
            string sTitle = "";
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                sTitle = sTitle + ss;
            }

            return sTitle;
        }

        /// <summary>
        /// Each line is split at its first tab into a key and the rest of the line as the value.
        /// Lines with no key or no value are skipped. Keys are compared without regard to case, and
        /// unknown keys are ignored. Options is created only when it is missing, so a second
        /// options section updates the same object instead of replacing it. The method always
        /// returns true.
        /// </summary>
        private bool ReadOptions(List<string> pLineList, MSXModelInfo pModelInfo)
        {
            if (pModelInfo.Options == null) pModelInfo.Options = new MSXOption();

            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;

                //read first token;
                string sName = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sName)) continue;

                string sValue = StringHandling.TrimFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sValue)) continue;

                switch (sName.ToUpper())
                {
                    case "AREA_UNITS":
                        MsxAreaUnits areaunits = MsxAreaUnits.ft2;
                        // Lower-casing suits the lowercase enum names such as ft2. The explicit
                        // reset keeps the ft2 default after a failed parse.
                        if (!Enum.TryParse(sValue.ToLower(), out areaunits)) areaunits = MsxAreaUnits.ft2;
                        pModelInfo.Options.AreaUnits = areaunits;
                        break;
                    case "TIME_UNITS":
                    case "RATE_UNITS":
                        MsxTimeUnits rateunits = MsxTimeUnits.SEC;
                        // Upper-cased because the time unit names are compared case-sensitively,
                        // for example "hr" becomes "HR".
                        if (!Enum.TryParse(sValue.ToUpper(), out rateunits)) rateunits = MsxTimeUnits.SEC;
                        pModelInfo.Options.TimeUnits = rateunits;

                        break;
                    case "SOLVER":
                        MsxSolver solver = MsxSolver.EUL;
                        if (!Enum.TryParse(sValue.ToUpper(), out solver)) solver = MsxSolver.EUL;
                        pModelInfo.Options.Solver = solver;

                        break;
                    case "COUPLING":
                        // Any value other than FULL, such as NONE, gives false.
                        pModelInfo.Options.FullCoupling = sValue.ToUpper() == "FULL";
                        break;
                    case "COMPILER":
                        MsxCompiler compiler = MsxCompiler.NONE;
                        if (!Enum.TryParse(sValue.ToUpper(), out compiler)) compiler = MsxCompiler.NONE;
                        pModelInfo.Options.Compiler = compiler;

                        break;
                    case "TIMESTEP":
                        // Numeric options use 0 as the conversion fallback, not the property
                        // defaults in MSXOption.
                        pModelInfo.Options.TimeStep = StringHandling.Str2Dbl(sValue, 0);
                        break;
                    case "ATOL":
                        pModelInfo.Options.ATol = StringHandling.Str2Dbl(sValue, 0);
                        break;
                    case "RTOL":
                        pModelInfo.Options.RTol = StringHandling.Str2Dbl(sValue, 0);
                        break;
                    case "SEGMENTS":
                        pModelInfo.Options.MaxSegments = StringHandling.Str2Int(sValue, 0);
                        break;
                    case "PECLET":
                        pModelInfo.Options.Peclet = StringHandling.Str2Dbl(sValue, 0);
                        break;                   
                }
            }

            return true;
        }

        /// <summary>
        /// Text after the first ';' becomes the description, and the part before it is read as
        /// tab-separated fields in the order type, id, units, ATol, RTol. For example,
        /// "BULK\tCL2\tMG\t0.01\t0.001" gives a Bulk species CL2 with units MG, ATol 0.01 and RTol
        /// 0.001. A line with no id after the type is skipped.
        /// </summary>
        private List<MsxSpecie> GetSpecies(List<string> pLineList)
        {
            List<MsxSpecie> l = new List<MsxSpecie>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                // The description is split off first so that the tab fields are parsed without the
                // comment text.
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }

                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sType = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                MsxSpecieType type = MsxSpecieType.Wall;
                sType = sType.ToUpper();
                // Only BULK, in any case, gives Bulk. Every other type word, including a
                // misspelling, gives Wall.
                if (sType == "BULK") type = MsxSpecieType.Bulk;
                else type = MsxSpecieType.Wall;


                ss = StringHandling.TrimFirstToken(ss, "\t");
                string sId = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sId))
                {
                    MsxSpecie o = new MsxSpecie();
                    o.AssetId = sId;
                    o.Type = type;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Units = StringHandling.GetFirstToken(ss, "\t");
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.ATol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.RTol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);
                    o.Description = sDes;
                    l.Add(o);
                }
            }

            return l;
        }

        /// <summary>
        /// Fields are type, id and value, with an optional description after ';'. PARAMETER, in any
        /// case, gives Parameter, and any other word gives Constant. For example,
        /// "CONSTANT\tK1\t1.3" gives constant K1 with value 1.3.
        /// </summary>
        private List<MsxCoefficient> GetCoefficients(List<string> pLineList)
        {
            List<MsxCoefficient> l = new List<MsxCoefficient>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }

                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sType = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                MsxCoeffType type = MsxCoeffType.Parameter;
                sType = sType.ToUpper();
                if (sType == "PARAMETER") type = MsxCoeffType.Parameter;
                else type = MsxCoeffType.Constant;

                ss = StringHandling.TrimFirstToken(ss, "\t");
                string sId = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sId))
                {
                    MsxCoefficient o = new MsxCoefficient();
                    o.AssetId = sId;
                    o.Type = type;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Coeff = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);
                    o.Description = sDes;
                    l.Add(o);
                }
            }
            return l;
        }

        /// <summary>
        /// The first tab token is the term id. Everything after the first tab is kept whole as the
        /// expression, so an expression that contains tabs is not cut short.
        /// </summary>
        private List<MsxTerm> GetTerms(List<string> pLineList)
        {
            List<MsxTerm> l = new List<MsxTerm>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }

                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sId = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sId))
                {
                    MsxTerm p = new MsxTerm();
                    p.AssetId = sId;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    p.Exppression = ss;
                    p.Description = sDes;
                    l.Add(p);
                }
            }
            return l;
        }

        /// <summary>
        /// Fields are PIPE or TANK, asset id, coefficient id and value. Any word other than PIPE
        /// gives Tank. This parser does not split off a ';' description. It also adds an entry even
        /// when the asset id or coefficient id is empty, so malformed lines still appear in the
        /// list.
        /// </summary>
        private List<MsxParameter> GetParameters(List<string> pLineList) 
        {
            List<MsxParameter> l = new List<MsxParameter>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sType = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                MsxParameterType type = MsxParameterType.Pipe;
                sType = sType.ToUpper();
                if (sType == "PIPE") type = MsxParameterType.Pipe;
                else type = MsxParameterType.Tank;

                MsxParameter p = new MsxParameter();
                p.Type = type;
                ss = StringHandling.TrimFirstToken(ss, "\t");
                p.AssetId = StringHandling.GetFirstToken(ss, "\t");
                ss = StringHandling.TrimFirstToken(ss, "\t");
                p.CoeffId = StringHandling.GetFirstToken(ss, "\t");
                ss = StringHandling.TrimFirstToken(ss, "\t");
                p.Parameter = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);

                l.Add(p);
            }
            return l;
        }

        /// <summary>
        /// Fields are format, species id and expression. EQUIL gives Equil, RATE gives Rate, and
        /// anything else gives Formula. The expression is taken with ';' as the delimiter instead
        /// of a tab, so tabs inside it stay with the expression.
        /// </summary>
        private List<MsxPipe> GetPipes(List<string> pLineList)
        {
            List<MsxPipe> l = new List<MsxPipe>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }

                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sFormat = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sFormat)) continue;

                MsxExpressFormat format = MsxExpressFormat.Equil;
                sFormat = sFormat.ToUpper();
                if (sFormat == "EQUIL") format = MsxExpressFormat.Equil;
                else if (sFormat == "RATE") format = MsxExpressFormat.Rate;
                else format = MsxExpressFormat.Formula;

                ss = StringHandling.TrimFirstToken(ss, "\t");
                string sId = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sId))
                {
                    MsxPipe o = new MsxPipe();
                    o.SpecieId = sId;
                    o.Format = format;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Exppression = StringHandling.GetFirstToken(ss, ";");
                    o.Description = sDes;
                    l.Add(o);
                }
            }
            return l;
        }

        /// <summary>
        /// Parsed the same way as pipes, but the line is not split at ';' first. Any comment text
        /// is therefore left off only by the ';'-delimited read of the expression, and Description
        /// is never set.
        /// </summary>
        private List<MsxTank> GetTanks(List<string> pLineList)
        {
            List<MsxTank> l = new List<MsxTank>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sFormat = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sFormat)) continue;

                MsxExpressFormat format = MsxExpressFormat.Equil;
                sFormat = sFormat.ToUpper();
                if (sFormat == "EQUIL") format = MsxExpressFormat.Equil;
                else if (sFormat == "RATE") format = MsxExpressFormat.Rate;
                else format = MsxExpressFormat.Formula;

                ss = StringHandling.TrimFirstToken(ss, "\t");
                string sSpid = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sSpid))
                {
                    MsxTank o = new MsxTank();
                    o.SpecieId = sSpid;
                    o.Format = format;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Exppression = StringHandling.GetFirstToken(ss, ";");
                    l.Add(o);
                }
            }

            return l;
        }

        /// <summary>
        /// Fields are type, node id, species id, strength and pattern id. MASS, CONCEN and
        /// FLOWPACED map to their types, and any other word gives Setpoint. Text after ';' is split
        /// off and then discarded, because MsxSource has no description.
        /// </summary>
        private List<MsxSource> GetSources(List<string> pLineList)
        {
            List<MsxSource> l = new List<MsxSource>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }
                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sType = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                MsxSourceType type = MsxSourceType.Mass;
                sType = sType.ToUpper();
                if (sType == "MASS") type = MsxSourceType.Mass;
                else if (sType == "CONCEN") type = MsxSourceType.Concen;
                else if (sType == "FLOWPACED") type = MsxSourceType.Flowpaced;
                else type = MsxSourceType.Setpoint;

                ss = StringHandling.TrimFirstToken(ss, "\t");
                string sId = StringHandling.GetFirstToken(ss, "\t");
                if (!string.IsNullOrEmpty(sId))
                {
                    MsxSource o = new MsxSource();
                    o.NodeId = sId;
                    o.Type = type;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.SpecieId = StringHandling.GetFirstToken(ss, "\t");
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Strength = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.PatternId = StringHandling.GetFirstToken(ss, "\t");
                    l.Add(o);
                }
            }

            return l;
        }

        /// <summary>
        /// GLOBAL lines have no asset id. They are read as species and concentration, for example
        /// "GLOBAL\tCL2\t1.0". Other lines carry an asset id before the species, as in
        /// "NODE\tJ1\tCL2\t0.5". NODE gives Node, and any other word gives Link.
        /// </summary>
        private List<MsxQuality> GetQuality(List<string> pLineList)
        {
            List<MsxQuality> l = new List<MsxQuality>();
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sDes = "";
                if (ss.IndexOf(";") >= 0)
                {
                    sDes = StringHandling.TrimFirstToken(ss, ";");
                    ss = StringHandling.GetFirstToken(ss, ";");
                }

                if (string.IsNullOrEmpty(ss)) continue;
                //read first token;
                string sType = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sType)) continue;

                MsxQualityType type = MsxQualityType.Global;
                sType = sType.ToUpper();

                // Global entries are added without checking that a species id is present, while
                // node and link entries need a non-empty asset id.
                if (sType == "GLOBAL")
                {
                    type = MsxQualityType.Global;
                    MsxQuality o = new MsxQuality();
                    o.Type = type;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.SpecieId = StringHandling.GetFirstToken(ss, "\t");
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    o.Concen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);

                    l.Add(o);
                }
                else
                {
                    if (sType == "NODE") type = MsxQualityType.Node;
                    else type = MsxQualityType.Link;
                    ss = StringHandling.TrimFirstToken(ss, "\t");
                    string sId = StringHandling.GetFirstToken(ss, "\t");
                    if (!string.IsNullOrEmpty(sId))
                    {
                        MsxQuality o = new MsxQuality();
                        o.AssetId = sId;
                        o.Type = type;
                        ss = StringHandling.TrimFirstToken(ss, "\t");
                        o.SpecieId = StringHandling.GetFirstToken(ss, "\t");
                        ss = StringHandling.TrimFirstToken(ss, "\t");
                        o.Concen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);

                        l.Add(o);
                    }

                }

            }
            return l;
        }

        /// <summary>
        /// Returns false, changing nothing, when no species section has been read yet. ReadSection
        /// ignores the return value, so a [DIFFUSIVITY] section placed before [SPECIES] is silently
        /// dropped.
        /// </summary>
        private bool ReadDiffusivity(List<string> pLineList, MSXModelInfo pModelInfo)
        {
            if (pModelInfo.Species == null) return false;
            foreach (string s in pLineList)
            {
                string ss = s;
                if (string.IsNullOrEmpty(ss)) continue;
                string sID = StringHandling.GetFirstToken(ss, "\t");
                if (string.IsNullOrEmpty(sID)) continue;
                // Matching uses string ==, which is ordinal and case-sensitive, and takes the
                // first species with that id. Ids with no matching species are skipped.
                MsxSpecie specie = pModelInfo.Species.FirstOrDefault(p => p.AssetId == sID);
                if (specie == null) continue;
                ss = StringHandling.TrimFirstToken(ss, "\t");
                specie.Diffusivity = StringHandling.Str2Dbl(StringHandling.GetFirstToken(ss, "\t"), 0);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// The header must equal one of these names as a whole trimmed line, ignoring case. A
        /// header with extra text after the bracket matches nothing, and its lines are ignored.
        /// Both singular and plural forms are accepted. A section that appears twice replaces the
        /// earlier list, except options, which merge.
        /// </summary>
        private void ReadSection(MSXModelInfo pModelInfo, string sSection, List<string> pLineList)
        {
            if (string.IsNullOrEmpty(sSection)) return;
            switch (sSection.ToUpper())
            {
                case "[TITLE]":
                    pModelInfo.Description = GetTitle(pLineList);
                    break;
                case "[OPTIONS]":
                case "[OPTION]":
                    ReadOptions(pLineList, pModelInfo);
                    break;
                case "[SPECIES]":
                case "[SPECIE]":
                    pModelInfo.Species = GetSpecies(pLineList);
                    break;
                case "[COEFFICIENTS]":
                case "[COEFFICIENT]":
                    pModelInfo.Coefficients = GetCoefficients(pLineList);
                    break;
                case "[TERMS]":
                case "[TERM]":
                    pModelInfo.Terms = GetTerms(pLineList);
                    break;
                case "[PARAMETERS]":
                case "[PARAMETER]":
                    pModelInfo.Parameters = GetParameters(pLineList);
                    break;
                case "[PIPE]":
                case "[PIPES]":
                    pModelInfo.Pipes = GetPipes(pLineList);
                    break;
                case "[TANKS]":
                case "[TANK]":
                    pModelInfo.Tanks = GetTanks(pLineList);
                    break;
                case "[SOURCES]":
                case "[SOURCE]":
                    pModelInfo.Sources = GetSources(pLineList);
                    break;
                case "[QUALITY]":
                    pModelInfo.Quality = GetQuality(pLineList);
                    break;
                case "[DIFFUSIVITY]":
                    ReadDiffusivity(pLineList, pModelInfo);
                    break;
            }
        }

        /// <summary>
        /// Returns null both when the file does not exist and when any exception occurs. A partly
        /// filled model is never returned after a failure.
        /// </summary>
        public MSXModelInfo Read(string sFile, ref string sErrMessage)
        {
            if (!File.Exists(sFile)) return null;
            MSXModelInfo m = new MSXModelInfo();
            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string line;
                    string sSection = "";
                    string sComment = "";
                    List<string> lines = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length < 1) continue;
                        // Lines starting with ";;" are dropped entirely and do not become
                        // descriptions.
                        if (line.IndexOf(";;") == 0) continue;
                        // Only the last single-';' comment before a data line is kept, because
                        // each new one overwrites sComment. The comment is attached as " ;text".
                        // For example, ";chlorine" followed by "BULK\tCL2\tMG" becomes
                        // "BULK\tCL2\tMG ;chlorine".
                        if (line.IndexOf(";") == 0) sComment = StringHandling.TrimFirstToken(line, ";");
                        else
                        {
                            // Any line that contains '[' anywhere counts as a header, not only a
                            // line that starts with it. The header triggers parsing of the lines
                            // gathered for the previous section.
                            if (line.Contains("["))
                            {
                                // A section with no data lines is not passed on, so an empty
                                // section leaves the model's existing value untouched.
                                if (!string.IsNullOrEmpty(sSection) && lines != null && lines.Count > 0)
                                {
                                    ReadSection(m, sSection, lines);
                                }

                                sSection = line;
                                lines = new List<string>();
                            }
                            else if (!string.IsNullOrEmpty(sSection))
                            {
                                if (!string.IsNullOrEmpty(sComment))
                                {
                                    line = line + " ;" + sComment;
                                }
                                lines.Add(line);
                            }
                            // The comment is cleared after every non-comment line, headers
                            // included. A comment directly above a header therefore does not reach
                            // the first line of the new section.
                            sComment = "";

                        }

                    }

                    // The last section has no following header to trigger it, so it is flushed
                    // here after the loop.
                    if (!string.IsNullOrEmpty(sSection) && lines != null && lines.Count > 0)
                    {
                        ReadSection(m, sSection, lines);
                    }
                }
                return m;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
