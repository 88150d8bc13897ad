/*
 * Parses a sectioned, tab-delimited multi-species water quality input file into an MSXModelInfo.
 * Read trims each line, drops blank and ';;' lines, holds a single ';' comment for the next line,
 * and gathers lines under the most recent header. A section is handed to ReadSection only when the
 * next header or the end of the file arrives. ReadSection dispatches on the upper-cased header to
 * one parser per section, and each parser walks its lines field by field through StringHandling.
 * Sections are processed in file order, so [DIFFUSIVITY] can only update species read from an
 * earlier [SPECIES] section.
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
        /// <summary>
        /// Joins every non-empty line with no separator, so the lines 'Net 1' and 'Chlorine decay'
        /// become 'Net 1Chlorine decay'. Comment lines never reach here because Read filters them
        /// out first.
        /// </summary>
        private string GetTitle(List<string> pLineList)
        {
            string ret = "";
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;
                ret += sLine;
            }
            return ret;
        }

        /// <summary>
        /// Each line is a keyword field followed by a value; lines missing either are skipped, and
        /// unknown keywords are ignored. Options is created only when absent, so keywords not
        /// present keep the MSXOption initializers, and a second options section updates the same
        /// object instead of replacing it. The result is always true.
        /// </summary>
        private bool ReadOptions(List<string> pLineList, MSXModelInfo pModelInfo)
        {
            if (pModelInfo.Options == null) pModelInfo.Options = new MSXOption();

            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                // The keyword is the first tab field and the value is what TrimFirstToken leaves
                // after it.
                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;
                string sOptionValue = StringHandling.TrimFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOptionValue)) continue;
                // Keywords are compared upper-cased, so 'timestep' and 'TIMESTEP' select the same
                // case.
                switch (sOption.ToUpper())
                {

                    case "AREA_UNITS":
                        MsxAreaUnits areaUnit = MsxAreaUnits.ft2;
                        // Enum.TryParse without ignoreCase is case-sensitive, so the value is
                        // lowercased to match lower-case member names such as ft2. On failure the
                        // out value is reset to the enum's default, hence the explicit fallback to
                        // ft2. Numeric text also parses, to that underlying value.
                        if (!Enum.TryParse(sOptionValue.ToLower(), out areaUnit)) areaUnit = MsxAreaUnits.ft2;
                        pModelInfo.Options.AreaUnits = areaUnit;
                        break;

                    // Both keywords write TimeUnits. A value that does not parse becomes SEC, not
                    // the HR initializer of MSXOption. Example: 'RATE_UNITS\thr' is upper-cased to
                    // 'HR' before parsing.
                    case "TIME_UNITS":
                    case "RATE_UNITS":
                        MsxTimeUnits rateUnit = MsxTimeUnits.SEC;
                        if (!Enum.TryParse(sOptionValue.ToUpper(), out rateUnit)) rateUnit = MsxTimeUnits.SEC;
                        pModelInfo.Options.TimeUnits = rateUnit;
                        break;

                    case "SOLVER":
                        MsxSolver solver = MsxSolver.EUL;
                        if (!Enum.TryParse(sOptionValue.ToUpper(), out solver)) solver = MsxSolver.EUL;
                        pModelInfo.Options.Solver = solver;
                        break;

                    case "COUPLING":
                        // Any value other than FULL, in any letter case, sets false.
                        pModelInfo.Options.FullCoupling = (sOptionValue.ToUpper() == "FULL");
                        break;

                    case "COMPILER":
                        MsxCompiler compiler = MsxCompiler.NONE;
                        if (!Enum.TryParse(sOptionValue.ToUpper(), out compiler)) compiler = MsxCompiler.NONE;
                        pModelInfo.Options.Compiler = compiler;
                        break;


                    // Numeric options are stored exactly as StringHandling converts them, with no
                    // range check; SEGMENTS alone goes through the integer conversion.
                    case "TIMESTEP":
                        pModelInfo.Options.TimeStep = StringHandling.Str2Dbl(sOptionValue, 0);
                        break;

                    case "ATOL":
                        pModelInfo.Options.ATol = StringHandling.Str2Dbl(sOptionValue, 0);
                        break;

                    case "RTOL":
                        pModelInfo.Options.RTol = StringHandling.Str2Dbl(sOptionValue, 0);
                        break;

                    case "SEGMENTS":
                        pModelInfo.Options.MaxSegments = StringHandling.Str2Int(sOptionValue, 0);
                        break;

                    case "PECLET":
                        pModelInfo.Options.Peclet = StringHandling.Str2Dbl(sOptionValue, 0);
                        break;


                    default:
                        break;

                }
            }
            return true;
        }

        /// <summary>
        /// Fields are read in order: type, species ID, units, absolute tolerance and relative
        /// tolerance, and each TrimFirstToken drops the field just read. Example:
        /// 'BULK\tCL2\tMG\t0.01\t0.001' gives a Bulk species CL2 with units MG, ATol 0.01 and RTol
        /// 0.001. Lines with no ID are skipped.
        /// </summary>
        private List<MsxSpecie> GetSpecies(List<string> pLineList)
        {
            List<MsxSpecie> retList = new List<MsxSpecie>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxSpecieType specieType = MsxSpecieType.Wall;
                sOption = sOption.ToUpper();
                // Only BULK, in any case, gives Bulk; WALL and any other word give Wall.
                if (sOption == "BULK") specieType = MsxSpecieType.Bulk;
                else specieType = MsxSpecieType.Wall;

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                string sSpecieId = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sSpecieId))
                {
                    MsxSpecie specie = new MsxSpecie();
                    specie.AssetId = sSpecieId;
                    specie.Type = specieType;
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");

                    specie.Units = StringHandling.GetFirstToken(sLine, "\t");
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");

                    specie.ATol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"),0);

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    specie.RTol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"),0);

                    retList.Add(specie);
                }

            }
            return retList;
        }

        /// <summary>
        /// Fields are type, coefficient ID and value. Only PARAMETER gives Parameter, and every
        /// other type word, CONSTANT included, gives Constant. Lines with no ID are skipped.
        /// </summary>
        private List<MsxCoefficient> GetCoefficients(List<string> pLineList)
        {
            List<MsxCoefficient> retList = new List<MsxCoefficient>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxCoeffType coefType = MsxCoeffType.Parameter;
                sOption = sOption.ToUpper();
                if (sOption == "PARAMETER") coefType = MsxCoeffType.Parameter;
                else coefType = MsxCoeffType.Constant;


                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                string sCoefId = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sCoefId))
                {
                    MsxCoefficient coef = new MsxCoefficient();
                    coef.AssetId = sCoefId;
                    coef.Type = coefType;
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");

                    coef.Coeff = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"),0);


                    retList.Add(coef);
                }

            }
            return retList;
        }


        /// <summary>
        /// Fields are term ID and expression. The expression is only the next tab field, unlike
        /// pipe and tank expressions, which run to the first ';'.
        /// </summary>
        private List<MsxTerm> GetTerms(List<string> pLineList)
        {
            List<MsxTerm> retList = new List<MsxTerm>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sTermID = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sTermID))
                {
                    MsxTerm term = new MsxTerm();
                    term.AssetId = sTermID;
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    term.Exppression = StringHandling.GetFirstToken(sLine, "\t");

                    retList.Add(term);
                }

            }
            return retList;
        }


        /// <summary>
        /// Fields are PIPE or TANK, pipe or tank ID, coefficient ID and value, and any type word
        /// other than PIPE gives Tank. Unlike the other list parsers there is no ID check, so every
        /// line with a type word yields an entry even when the later fields are missing.
        /// </summary>
        private List<MsxParameter> GetParameters(List<string> pLineList)
        {
            List<MsxParameter> retList = new List<MsxParameter>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;


                MsxParameterType parmType = MsxParameterType.Pipe;
                sOption = sOption.ToUpper();
                if (sOption == "PIPE") parmType = MsxParameterType.Pipe;
                else parmType = MsxParameterType.Tank;

                MsxParameter parm = new MsxParameter();
                parm.Type = parmType;
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                parm.AssetId = StringHandling.GetFirstToken(sLine, "\t");
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                parm.CoeffId = StringHandling.GetFirstToken(sLine, "\t");

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                parm.Parameter = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"),0);

                retList.Add(parm);

            }
            return retList;
        }


        /// <summary>
        /// Fields are format, species ID and expression. EQUIL and RATE map directly, and any other
        /// word gives Formula. The expression is cut at the first ';' rather than at a tab.
        /// Example: 'RATE\tCL2\t-Kb*CL2 ;decay' gives a Rate entry for CL2 whose expression is the
        /// text before ';'.
        /// </summary>
        private List<MsxPipe> GetPipes(List<string> pLineList)
        {
            List<MsxPipe> retList = new List<MsxPipe>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxExpressFormat exprFormat = MsxExpressFormat.Equil;
                sOption = sOption.ToUpper();
                if (sOption == "EQUIL") exprFormat = MsxExpressFormat.Equil;
                else if (sOption == "RATE") exprFormat = MsxExpressFormat.Rate;
                else exprFormat = MsxExpressFormat.Formula;


                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                string sSpecieId = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sSpecieId))
                {
                    MsxPipe pipe = new MsxPipe();
                    pipe.SpecieId = sSpecieId;
                    pipe.Format = exprFormat;

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    pipe.Exppression = StringHandling.GetFirstToken(sLine, ";");

                    retList.Add(pipe);
                }

            }
            return retList;
        }


        /// <summary>
        /// Parses the same layout with the same format mapping as GetPipes, but fills the model's
        /// tank list.
        /// </summary>
        private List<MsxTank> GetTanks(List<string> pLineList)
        {

            List<MsxTank> retList = new List<MsxTank>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxExpressFormat exprFormat = MsxExpressFormat.Equil;
                sOption = sOption.ToUpper();
                if (sOption == "EQUIL") exprFormat = MsxExpressFormat.Equil;
                else if (sOption == "RATE") exprFormat = MsxExpressFormat.Rate;
                else exprFormat = MsxExpressFormat.Formula;


                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                string sSpecieId = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sSpecieId))
                {
                    MsxTank Tank = new MsxTank();
                    Tank.SpecieId = sSpecieId;
                    Tank.Format = exprFormat;

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    Tank.Exppression = StringHandling.GetFirstToken(sLine, ";");

                    retList.Add(Tank);
                }

            }
            return retList;
        }

        /// <summary>
        /// Fields are type, node ID, species ID, strength and pattern ID. MASS, CONCEN and
        /// FLOWPACED map directly, and any other word gives Setpoint. Example:
        /// 'CONCEN\tN1\tCL2\t1.2\tPAT1' gives a Concen source at N1 for CL2 with strength 1.2 and
        /// pattern PAT1. Lines with no node ID are skipped.
        /// </summary>
        private List<MsxSource> GetSources(List<string> pLineList)
        {
            List<MsxSource> retList = new List<MsxSource>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxSourceType sourceType = MsxSourceType.Mass;
                sOption = sOption.ToUpper();
                if (sOption == "MASS") sourceType = MsxSourceType.Mass;
                else if (sOption == "CONCEN") sourceType = MsxSourceType.Concen;
                else if (sOption == "FLOWPACED") sourceType = MsxSourceType.Flowpaced;
                else sourceType = MsxSourceType.Setpoint;


                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                string sNodeId = StringHandling.GetFirstToken(sLine, "\t");
                if (!string.IsNullOrEmpty(sNodeId))
                {
                    MsxSource Source = new MsxSource();
                    Source.NodeId = sNodeId;
                    Source.Type = sourceType;

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    Source.SpecieId = StringHandling.GetFirstToken(sLine, "\t");

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    Source.Strength = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    Source.PatternId = StringHandling.GetFirstToken(sLine, "\t");

                    retList.Add(Source);
                }

            }
            return retList;
        }

        /// <summary>
        /// GLOBAL lines have no asset field, only type, species ID and concentration, and they are
        /// added even when the species field is empty. Other lines carry an asset ID after the type
        /// and are dropped when it is empty.
        /// </summary>
        private List<MsxQuality> GetQuality(List<string> pLineList)
        {
            List<MsxQuality> retList = new List<MsxQuality>();
            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sOption = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sOption)) continue;

                MsxQualityType qualityType = MsxQualityType.Global;
                sOption = sOption.ToUpper();
                if (sOption == "GLOBAL")
                {
                    qualityType = MsxQualityType.Global;

                    MsxQuality gQuality = new MsxQuality();
                    gQuality.Type = qualityType;

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    gQuality.SpecieId = StringHandling.GetFirstToken(sLine, "\t");
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    gQuality.Concen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                    retList.Add(gQuality);
                }
                else
                {

                    // Only NODE gives Node; LINK and any other word give Link.
                    if (sOption == "NODE") qualityType = MsxQualityType.Node;
                    else qualityType = MsxQualityType.Link;


                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    string sAssetId = StringHandling.GetFirstToken(sLine, "\t");
                    if (!string.IsNullOrEmpty(sAssetId))
                    {
                        MsxQuality Quality = new MsxQuality();
                        Quality.AssetId = sAssetId;
                        Quality.Type = qualityType;

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        Quality.SpecieId = StringHandling.GetFirstToken(sLine, "\t");
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        Quality.Concen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        retList.Add(Quality);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Updates species already in the model rather than building a list. It returns false
        /// without reading when no species list exists, and IDs that match no species are skipped.
        /// ReadSection ignores the returned value.
        /// </summary>
        private bool ReadDiffusivity(List<string> pLineList, MSXModelInfo pModelInfo)
        {
            if (pModelInfo.Species == null) return false;

            foreach (var s in pLineList)
            {
                string sLine = s;
                if (string.IsNullOrEmpty(sLine)) continue;

                string sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;

                // Matching is exact and case-sensitive; if IDs repeat, only the first species
                // receives the value.
                var item = pModelInfo.Species.FirstOrDefault((p) => p.AssetId == sAssetID);
                if (item == null) continue;

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                item.Diffusivity = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

            }
            return true;
        }


        /// <summary>
        /// The whole header line, upper-cased, is the key, so singular and plural spellings both
        /// match, but any extra text after the closing bracket matches nothing and that section's
        /// lines are dropped. List sections assign a new list, so a repeated header replaces the
        /// earlier one, while options and diffusivity update what is already there.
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
                    pModelInfo.Tanks  = GetTanks(pLineList);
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

                default:
                    break;
            }
        }


        /// <summary>
        /// Returns null when the file does not exist or when reading or parsing throws; otherwise
        /// it returns the populated model. Data lines before the first header are dropped because
        /// no section is current.
        /// </summary>
        public MSXModelInfo Read(string sFile,ref string sErrMessage)
        {
            if (!File.Exists(sFile)) return null;


            MSXModelInfo retModel = new MSXModelInfo();
            try
            {

                using (StreamReader reader = new StreamReader(sFile))
                {
                    string sLine;
                    string sCurSection = "";
                    string sCurComment = "";
                    List<string> curSectionLines = null;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        // Blank and ';;' lines continue before the reset below, so they do not
                        // clear a held comment.
                        if (sLine.Length < 1 ) continue;
                        if (sLine.IndexOf(";;") == 0) continue;

                        // A single ';' line is held as the comment for the next line and replaces
                        // any comment held before it; the continue skips the reset below.
                        if (sLine.IndexOf(";") == 0)
                        {
                            sCurComment = StringHandling.TrimFirstToken(sLine, ";");
                            continue;
                        }
                        // Any line containing '[' anywhere is taken as a header, not only lines
                        // starting with it. The section just ended is parsed only if it gathered
                        // lines, so an empty section leaves the model untouched.
                        if (sLine.Contains("["))
                        {
                            if (!string.IsNullOrEmpty(sCurSection) && curSectionLines != null && curSectionLines.Count > 0)
                            {
                                ReadSection(retModel, sCurSection, curSectionLines);
                            }
                            sCurSection = sLine;
                            curSectionLines = new List<string>();
                        }
                        else if (!string.IsNullOrEmpty(sCurSection))
                        {
                            if (!string.IsNullOrEmpty(sCurComment) &&
                                (sCurSection.ToUpper().StartsWith("[PIPE") || sCurSection.ToUpper().StartsWith("[TANK")))
                            {
                                // The held comment is appended as " ;text" only in pipe and tank
                                // sections, which drop it because they cut at ';'; the other
                                // sections never receive it.
                                sLine = sLine + " ;" + sCurComment;
                            }
                            curSectionLines.Add(sLine);
                        }
                        // Reached after every header or data line, so a held comment applies to at
                        // most the next such line and is then discarded.
                        sCurComment = "";
                    }

                    // The last section has no following header, so it is flushed here; without
                    // this the final section would never be parsed.
                    if (!string.IsNullOrEmpty(sCurSection) && curSectionLines != null && curSectionLines.Count > 0)
                    {
                        ReadSection(retModel, sCurSection, curSectionLines);
                    }
                    return retModel;
                }
            }
            catch (Exception)
            {
                // Any exception, from the reader or from a parser, discards the partly filled
                // model.
                return null;

            }
        }

    }
}
