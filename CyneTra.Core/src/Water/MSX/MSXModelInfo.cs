/*
 * Holds a multi-species water-quality model as plain public lists and turns it into a sectioned,
 * tab-separated text file. ExportInpFile walks those lists in a fixed section order, skips any
 * section whose list is null or empty, builds the whole text in memory and writes it to disk in
 * one call, returning false if that write throws. GetModelSeed builds one of five ready-made
 * models from an enum value, and its string overload maps the display names from
 * GetBuiltInModelNames onto that enum. A seeded model leaves the lists it does not use null, so
 * exporting it simply omits those sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyneTra.Core.Water.MSX
{
    /// <summary>
    /// Every list is public and settable, so callers fill or replace them directly. Nothing in this
    /// class checks that the IDs named inside expressions, sources or quality entries match an
    /// entry in Species, Coefficients or Terms; the text is written exactly as stored.
    /// </summary>
    public class MSXModelInfo
    {
        /// <summary>
        /// ExportInpFile never writes Name. The seeds set it to the same text that
        /// GetModelSeed(string) matches on, so a seeded model's Name can be passed back to that
        /// overload to get a fresh copy.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Written as the only line under [TITLE]; a null Description still produces that line,
        /// just empty, because AppendLine with a null string appends only the line break.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// May be null before export; ExportInpFile then assigns a new default MSXOption to this
        /// property, so exporting can change the object it is called on.
        /// </summary>
        public MSXOption Options { get; set; }

        /// <summary>
        /// One list drives three sections: [SPECIES] with one line per entry, [DIFFUSIVITY] with
        /// only the entries whose Diffusivity is above zero, and [REPORT] with one SPECIE line per
        /// entry.
        /// </summary>
        public List<MsxSpecie> Species { get; set; }
        /// <summary>
        /// Each entry becomes one line of upper-cased type, id and value under [COEFFICIENTS], in
        /// list order.
        /// </summary>
        public List<MsxCoefficient> Coefficients { get; set; }
        /// <summary>
        /// Written in list order as id and expression. The seeds always add a term before any later
        /// term whose expression names it, and export keeps that order unchanged.
        /// </summary>
        public List<MsxTerm> Terms { get; set; }

        /// <summary>
        /// Each entry gives an upper-cased format, the specie ID and the expression, for example
        /// RATE, CL2 and -Kb*CL2 separated by tabs.
        /// </summary>
        public List<MsxPipe> Pipes { get; set; }
        /// <summary>
        /// Same line shape as Pipes, written under [TANKS]; a model can give tanks a different or
        /// shorter set of expressions than pipes.
        /// </summary>
        public List<MsxTank> Tanks { get; set; }
        /// <summary>
        /// Each entry becomes type, node, specie, strength and pattern ID; the pattern ID is
        /// written as given, and a null one leaves an empty last column.
        /// </summary>
        public List<MsxSource> Sources { get; set; }
        /// <summary>
        /// Entries of type Global are written without an asset column; every other type needs an
        /// AssetId or the entry is left out of the file.
        /// </summary>
        public List<MsxQuality> Quality { get; set; }
        /// <summary>
        /// No seed below fills this list, so it only reaches the file when a caller supplies
        /// entries.
        /// </summary>
        public List<MsxParameter> Parameters { get; set; }




        #region Public Methods

        /// <summary>
        /// Produces the text file at sInpFile and reports success. pWaterModelInfo is read only to
        /// decide on a HYDRAULICS line, pPtnList supplies the [PATTERNS] section because the model
        /// itself holds no patterns, and sCompilerPath is needed for a COMPILER line. Returns true
        /// only when the final write completes; any exception thrown while the text is still being
        /// built is not caught here and reaches the caller.
        /// </summary>
        public bool ExportInpFile(WaterModelInfo pWaterModelInfo, string sInpFile, List<Pattern> pPtnList = null,string sCompilerPath="")
        {
            // A plain alias for this; every section below reads the model through it, so changes
            // it makes, such as the default Options, land on this instance.
            MSXModelInfo _this = this;

            // All sections are accumulated here first, so the file is touched only once, at the
            // very end.
            StringBuilder pSb = new StringBuilder();

            // Sections follow a fixed order: TITLE, OPTIONS, SPECIES, COEFFICIENTS, TERMS, PIPES,
            // TANKS, SOURCES, QUALITY, PARAMETERS, PATTERNS, DIFFUSIVITY, REPORT. TITLE, OPTIONS
            // and REPORT are written every time; the others only when they have content.
            pSb.AppendLine("[TITLE]");
            pSb.AppendLine(Description);
            pSb.AppendLine();

            // One buffer reused for every formatted line in every section.
            string sLine = "";

            #region GenerateOption


            pSb.AppendLine("[OPTIONS]");
            // Guarantees the option reads below never dereference null; the new MSXOption is kept
            // on the model, not just used for this export.
            if (_this.Options == null) _this.Options = new MSXOption();

            // Enum values are written through ToString().ToUpper(), so the ft2 member comes out as
            // FT2 and HR stays HR.
            sLine = string.Format("{0}\t{1}", "AREA_UNITS", _this.Options.AreaUnits.ToString().ToUpper());
            pSb.AppendLine(sLine);

            // The TimeUnits property is written under the RATE_UNITS key, not a key named after
            // time units.
            sLine = string.Format("{0}\t{1}", "RATE_UNITS", _this.Options.TimeUnits.ToString().ToUpper());
            pSb.AppendLine(sLine);

            // The solver member name is upper-cased as well, so RK5, EUL and ROS2 appear as they
            // are spelled in the enum.
            sLine = string.Format("{0}\t{1}", "SOLVER", _this.Options.Solver.ToString().ToUpper());
            pSb.AppendLine(sLine);

            // The boolean becomes one of two words: true gives COUPLING FULL, false gives COUPLING
            // NONE.
            sLine = string.Format("{0}\t{1}", "COUPLING", _this.Options.FullCoupling ? "FULL" : "NONE");
            pSb.AppendLine(sLine);

            // Numbers go through string.Format with the current culture, so a value such as 0.001
            // is written with that culture's decimal separator; 300 is written as 300.
            sLine = string.Format("{0}\t{1}", "TIMESTEP", _this.Options.TimeStep);
            pSb.AppendLine(sLine);

            // Both tolerances are always written, even when left at whatever MSXOption defaults
            // them to.
            sLine = string.Format("{0}\t{1}", "ATOL", _this.Options.ATol);
            pSb.AppendLine(sLine);

            sLine = string.Format("{0}\t{1}", "RTOL", _this.Options.RTol);
            pSb.AppendLine(sLine);

            // Both conditions must hold: a compiler choice other than NONE with an empty path, or
            // a path with NONE, writes no COMPILER line at all.
            if (_this.Options.Compiler != MsxCompiler.NONE && !String.IsNullOrEmpty(sCompilerPath))
            {
                // Writes the compiler name and then the path unquoted, unlike the hotstart file
                // below, which is wrapped in double quotes.
                sLine = string.Format("{0}\t{1}\t{2}", "COMPILER", _this.Options.Compiler.ToString().ToUpper(),sCompilerPath);
                pSb.AppendLine(sLine);
            }

            // SEGMENTS and PECLET are written on every export, whatever their values.
            sLine = string.Format("{0}\t{1}", "SEGMENTS", _this.Options.MaxSegments);
            pSb.AppendLine(sLine);

            sLine = string.Format("{0}\t{1}", "PECLET", _this.Options.Peclet);
            pSb.AppendLine(sLine);

            // At most one WATERQUALITY line is written. Each branch needs a non-empty
            // HotstartFile, so any other option value, or a matching option with an empty file
            // name, writes nothing. For example USE_SAVE with the file hs.dat gives WATERQUALITY,
            // USE_SAVE and "hs.dat" with tabs between.
            if (_this.Options.HotstartOption == HotstartOption.SAVE && !String.IsNullOrEmpty(_this.Options.HotstartFile))
            {
                sLine = string.Format("{0}\t{1}\t\"{2}\"", "WATERQUALITY", "SAVE", _this.Options.HotstartFile);
                pSb.AppendLine(sLine);
            }
            else if (_this.Options.HotstartOption == HotstartOption.USE && !String.IsNullOrEmpty(_this.Options.HotstartFile))
            {
                sLine = string.Format("{0}\t{1}\t\"{2}\"", "WATERQUALITY", "USE", _this.Options.HotstartFile);
                pSb.AppendLine(sLine);
            }
            else if (_this.Options.HotstartOption == HotstartOption.USE_SAVE && !String.IsNullOrEmpty(_this.Options.HotstartFile))
            {
                sLine = string.Format("{0}\t{1}\t\"{2}\"", "WATERQUALITY", "USE_SAVE", _this.Options.HotstartFile);
                pSb.AppendLine(sLine);
            }

            //hydraulic file
            if (pWaterModelInfo != null && pWaterModelInfo.OptionHydraulic != null)
            {
                // The hydraulic path is derived from the output path: every occurrence of ".msx"
                // is swapped for ".hyd", so net.msx becomes net.hyd, while a path without ".msx"
                // is left unchanged.
                string sHydFile = sInpFile.Replace(".msx", ".hyd");

                // Only the USE mode is handled here, and only when the file already exists at
                // export time; any other mode, or a missing file, writes no HYDRAULICS line.
                if (pWaterModelInfo.OptionHydraulic.UseOrSaveHydFile == HydFileType.USE)
                {
                    if (System.IO.File.Exists(sHydFile))
                    {
                        // The hydraulic path is quoted, like the hotstart file, so a path with
                        // spaces stays one column.
                        sLine = string.Format("{0}\t{1}\t\"{2}\"", "HYDRAULICS", "USE", sHydFile);
                        pSb.AppendLine(sLine);
                    }
                }
            }





            // Every section ends with a blank line, which separates it from the next header.
            pSb.AppendLine();
            #endregion


            #region Generate Specie
            // A null or empty list skips the header too, so the file has no [SPECIES] section at
            // all.
            if (_this.Species != null && _this.Species.Count > 0)
            {
                pSb.AppendLine("[SPECIES]");
                foreach (var item in _this.Species)
                {
                    // Tolerances are all-or-nothing per line: when both are zero the line has
                    // three columns, otherwise it has five and both values are written even if one
                    // of them is zero. The decay seed's CL2, with 0.01 and 0.001, gives BULK, CL2,
                    // MG, 0.01, 0.001; the chloramine seed's HOCL, with none set, gives BULK,
                    // HOCL, MMOL.
                    if (item.ATol == 0 && item.RTol == 0)
                        sLine = string.Format("{0}\t{1}\t{2}", item.Type.ToString().ToUpper(), item.AssetId, item.Units);
                    else
                        sLine = string.Format("{0}\t{1}\t{2}\t{3}\t{4}", item.Type.ToString().ToUpper(), item.AssetId, item.Units, item.ATol, item.RTol);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Coefficient
            if (_this.Coefficients != null && _this.Coefficients.Count > 0)
            {
                pSb.AppendLine("[COEFFICIENTS]");
                foreach (var item in _this.Coefficients)
                {
                    // The type name decides the first word: the decay seed's Kb gives PARAMETER,
                    // Kb, 0.3, and the first seed's k1 gives CONSTANT, k1, 1.3.
                    sLine = string.Format("{0}\t{1}\t{2}", item.Type.ToString().ToUpper(), item.AssetId, item.Coeff);
                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Term
            if (_this.Terms != null && _this.Terms.Count > 0)
            {
                pSb.AppendLine("[TERMS]");
                foreach (var item in _this.Terms)
                {
                    // Only id and expression are written; Description is never exported, so it is
                    // for display only.
                    sLine = string.Format("{0}\t{1}", item.AssetId, item.Exppression);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Pipe
            if (_this.Pipes != null && _this.Pipes.Count > 0)
            {
                pSb.AppendLine("[PIPES]");
                foreach (var item in _this.Pipes)
                {
                    // The format enum upper-cased gives RATE, EQUIL or FORMULA, so the arsenic
                    // seed's adsorbed specie becomes EQUIL, A5s and its expression.
                    sLine = string.Format("{0}\t{1}\t{2}", item.Format.ToString().ToUpper(), item.SpecieId, item.Exppression);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Tank
            if (_this.Tanks != null && _this.Tanks.Count > 0)
            {
                pSb.AppendLine("[TANKS]");
                foreach (var item in _this.Tanks)
                {
                    // Identical to the pipe line; the same MsxExpressFormat values decide the
                    // first word.
                    sLine = string.Format("{0}\t{1}\t{2}", item.Format.ToString().ToUpper(), item.SpecieId, item.Exppression);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Source
            if (_this.Sources != null && _this.Sources.Count > 0)
            {
                pSb.AppendLine("[SOURCES]");
                foreach (var item in _this.Sources)
                {
                    // The decay seed's single source gives CONCEN, 1, CL2, 0.8 and then an empty
                    // fifth column, since its PatternId is never set and string.Format writes a
                    // null argument as nothing.
                    sLine = string.Format("{0}\t{1}\t{2}\t{3}\t{4}", item.Type.ToString().ToUpper(), item.NodeId, item.SpecieId, item.Strength, item.PatternId);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Quality
            if (_this.Quality != null && _this.Quality.Count > 0)
            {
                pSb.AppendLine("[QUALITY]");
                foreach (var item in _this.Quality)
                {
                    // A GLOBAL line has no asset column. For every other type, AssetId goes
                    // between the type and the specie, and an entry without an AssetId is skipped.
                    if (item.Type != MsxQualityType.Global && String.IsNullOrEmpty(item.AssetId)) continue;

                    // Example from the seeds: a Global CL2 entry at 0.5 gives GLOBAL, CL2, 0.5,
                    // while a Node entry for node 1 gives NODE, 1, A3, 10. Concentrations of zero
                    // are still written.
                    if (item.Type == MsxQualityType.Global)
                        sLine = string.Format("{0}\t{1}\t{2}", "GLOBAL", item.SpecieId, item.Concen);
                    else
                        sLine = string.Format("{0}\t{1}\t{2}\t{3}", item.Type.ToString().ToUpper(), item.AssetId, item.SpecieId, item.Concen);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Parameter
            if (_this.Parameters != null && _this.Parameters.Count > 0)
            {
                pSb.AppendLine("[PARAMETERS]");
                foreach (var item in _this.Parameters)
                {
                    // Four columns: upper-cased type, asset, coefficient ID and the value.
                    sLine = string.Format("{0}\t{1}\t{2}\t{3}", item.Type.ToString().ToUpper(), item.AssetId, item.CoeffId, item.Parameter);

                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Pattern
            // i counts the values on the current output line, j indexes the pattern's whole value
            // array.
            int i = 0;
            int j = 0;
            // Patterns come from the caller, not from the model, so the same model can be exported
            // with different pattern sets.
            if (pPtnList != null && pPtnList.Count > 0)
            {
                pSb.AppendLine("[PATTERNS]");

                foreach (var pPatt in pPtnList)
                {
                    i = 0;
                    // Every output line of a pattern starts with its ID, so a long pattern is
                    // spread over several lines that all repeat the same ID.
                    sLine = pPatt.ID;

                    // A pattern whose Values is null is skipped entirely, not even its ID is
                    // written.
                    if (pPatt.Values == null) { continue; }

                    for (j = 0; j < pPatt.Values.Length; j++)
                    {
                        sLine += "\t" + pPatt.Values[j].ToString();
                        i++;

                        // A line is flushed after its sixth value and a fresh line is started with
                        // the ID. Fourteen values give lines of 6, 6 and 2; twelve values give
                        // exactly two lines and leave i at 0.
                        if (i > 5)
                        {
                            pSb.AppendLine(sLine);
                            sLine = pPatt.ID;
                            i = 0;
                        }
                    }

                    // Writes the unfinished last line. When the count is a multiple of six, or the
                    // array is empty, i is 0 and nothing more is written, so an empty array
                    // produces no line for that pattern.
                    if (i > 0 && !String.IsNullOrEmpty(sLine)) pSb.AppendLine(sLine);

                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Diffusion
            // The header appears only if at least one specie has a positive Diffusivity; zero and
            // negative values never appear in the file.
            if (_this.Species != null && _this.Species.Any(p => p.Diffusivity > 0))
            {
                pSb.AppendLine("[DIFFUSIVITY]");
                foreach (var item in _this.Species)
                {
                    if (item.Diffusivity <= 0) continue;

                    // The decay seed's CL2, with Diffusivity 1, gives the line CL2 and 1.
                    sLine = string.Format("{0}\t{1}", item.AssetId, item.Diffusivity);
                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }
            #endregion

            #region Generate Report
            // The header is written even when Species is null, leaving an empty [REPORT] section.
            pSb.AppendLine("[REPORT]");
            if (_this.Species != null)
            {
                foreach (var item in _this.Species)
                {
                    // Every specie is reported, with the fixed value YES, regardless of its type
                    // or tolerances.
                    sLine = string.Format("{0}\t{1}\t{2}", "SPECIE", item.AssetId, "YES");
                    pSb.AppendLine(sLine);
                }

                pSb.AppendLine();
            }

            // A second blank line is always added, so a file with species ends with two blank
            // lines.
            pSb.AppendLine();

            #endregion

            try
            {
                // WriteAllText creates the file or replaces an existing one. Only this call is
                // guarded, and any exception it throws, such as a bad path or no write access, is
                // turned into a false result.
                System.IO.File.WriteAllText(sInpFile, pSb.ToString());
            }
            catch (Exception)
            { return false; }

            return true;
        }


        /// <summary>
        /// Returns a new list on each call, so callers may change it freely. Each name must equal,
        /// ignoring case, one of the strings tested in GetModelSeed(string), and the order matches
        /// the order of the cases there.
        /// </summary>
        public static List<string> GetBuiltInModelNames()
        {
            List<string> pNames = new List<string>();
            pNames.Add("Multi-Source Chlorine Decay");
            pNames.Add("Chlorine Decay and Dispersion");
            pNames.Add("Arsenic Adsorption");
            pNames.Add("Bacterial Regrowth");
            pNames.Add("Chloramine Decomposition");

            return pNames;
        }
        /// <summary>
        /// Translates a display name into a seed. Null, empty or whitespace-only names return null
        /// before any comparison.
        /// </summary>
        public static MSXModelInfo GetModelSeed(string sName)
        {
            if (String.IsNullOrWhiteSpace(sName)) return null;

            // Both sides are upper-cased, so "arsenic adsorption" matches, but spacing and
            // spelling must be exact: a leading space or a doubled space between words falls
            // through to null.
            if (sName.ToUpper() == "Multi-Source Chlorine Decay".ToUpper())
            {
                return GetModelSeed(MsxModelSeed.Multi_Source_Chlorine_Decay);
            }
            else if (sName.ToUpper() == "Chlorine Decay and Dispersion".ToUpper())
            {
                return GetModelSeed(MsxModelSeed.Chlorine_Decay_and_Dispersion);
            }
            else if (sName.ToUpper() == "Arsenic Adsorption".ToUpper())
            {
                return GetModelSeed(MsxModelSeed.Arsenic_Adsorption);
            }
            else if (sName.ToUpper() == "Bacterial Regrowth".ToUpper())
            {
                return GetModelSeed(MsxModelSeed.Bacterial_Regrowth);
            }
            else if (sName.ToUpper() == "Chloramine Decomposition".ToUpper())
            {
                return GetModelSeed(MsxModelSeed.Chloramine_Decomposition);
            }

            // A name that matches none of the five returns null rather than throwing, the same
            // result as a blank name.
            return null;
        }

        /// <summary>
        /// Builds a new instance on every call, so callers can edit a seed without affecting later
        /// ones. Options fields not set in a case keep their MSXOption defaults, and lists a case
        /// does not create stay null, which makes ExportInpFile leave out those sections.
        /// </summary>
        public static MSXModelInfo GetModelSeed(MsxModelSeed nModelType)
        {
            switch (nModelType)
            {
                //Multi-Source Chlorine Decay
                case MsxModelSeed.Multi_Source_Chlorine_Decay:
                    {
                        MSXModelInfo pInfo = new MSXModelInfo();

                        // The Name here is the same string GetBuiltInModelNames lists, which is
                        // what lets the string overload find this case again.
                        pInfo.Name = "Multi-Source Chlorine Decay";
                        pInfo.Description = "Multi-Source Chlorine Decay model";

                        //options
                        pInfo.Options = new MSXOption();
                        // Records which seed produced these options; ExportInpFile does not write
                        // BaseModel.
                        pInfo.Options.BaseModel = nModelType;

                        pInfo.Options.AreaUnits = MsxAreaUnits.ft2;
                        pInfo.Options.TimeUnits = MsxTimeUnits.HR;
                        pInfo.Options.Solver = MsxSolver.RK5;
                        // Exported as TIMESTEP 300; tolerances are not set in this case, so RTOL
                        // and ATOL come from the MSXOption defaults.
                        pInfo.Options.TimeStep = 300;
                        
                        //species
                        pInfo.Species = new List<MsxSpecie>();

                        // No tolerances are set, so this specie exports as the three-column line
                        // BULK, T1, MG.
                        MsxSpecie pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "T1";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "Source 1 tracer";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "CL2";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "Free chlorine";

                        pInfo.Species.Add(pSpecie);

                        //coefficient
                        pInfo.Coefficients = new List<MsxCoefficient>();
                       
                        // Both coefficients are Constant and export as CONSTANT lines.
                        MsxCoefficient pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k1";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 1.3;
                        pCoeff.Description = "Source 1 decay coeff.";
                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k2";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 17.7;
                        pCoeff.Description = "Source 2 decay coeff.";
                        pInfo.Coefficients.Add(pCoeff);


                        //pipe
                        pInfo.Pipes = new List<MsxPipe>();

                        MsxPipe pPipe = new MsxPipe();
                        pPipe.SpecieId = "T1";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // A rate expression of 0, so T1 changes only through transport, not
                        // through any reaction in this model.
                        pPipe.Exppression = "0";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "CL2";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // The decay rate blends k1 and k2 by T1: with T1 at 1 it reduces to
                        // -1.3*CL2, with T1 at 0 to -17.7*CL2, and with T1 at 0.5 to -9.5*CL2.
                        pPipe.Exppression = "-(k1*T1+k2*(1-T1))*CL2";

                        pInfo.Pipes.Add(pPipe);


                        // Terms, Tanks, Sources, Quality and Parameters stay null in this case, so
                        // the exported file has none of those sections.
                        return pInfo;

                    }

                //Chlorine Decay and Dispersion
                case MsxModelSeed.Chlorine_Decay_and_Dispersion:
                    {
                        MSXModelInfo pInfo = new MSXModelInfo();

                        pInfo.Name = "Chlorine Decay and Dispersion";
                        pInfo.Description = "Decay and Dispersion Modeling of Chlorine";


                        //options
                        pInfo.Options = new MSXOption();
                        // The BaseModel is set from the argument, as in every case of this switch.
                        pInfo.Options.BaseModel = nModelType;

                        pInfo.Options.AreaUnits = MsxAreaUnits.ft2;
                        // DAY upper-cased stays DAY, giving RATE_UNITS DAY for this model.
                        pInfo.Options.TimeUnits = MsxTimeUnits.DAY;
                        pInfo.Options.Solver = MsxSolver.EUL;
                        pInfo.Options.TimeStep = 60;
                        // Both option tolerances are 0.001 and are written as RTOL and ATOL lines.
                        pInfo.Options.RTol = 1e-3;
                        pInfo.Options.ATol = 1e-3;


                        //species
                        pInfo.Species = new List<MsxSpecie>();

                        MsxSpecie pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "CL2";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        // Setting either tolerance makes this a five-column species line: BULK,
                        // CL2, MG, 0.01, 0.001.
                        pSpecie.ATol = 1e-2;
                        pSpecie.RTol = 1e-3;
                        // The only seed specie with a positive Diffusivity, so this is the one
                        // seed whose export has a [DIFFUSIVITY] section.
                        pSpecie.Diffusivity = 1;

                        pInfo.Species.Add(pSpecie);


                        //coefficient
                        pInfo.Coefficients = new List<MsxCoefficient>();
                        MsxCoefficient pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kb";
                        // Kb and Kw are Parameter type and export as PARAMETER lines, while Sc
                        // below is Constant.
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 0.3;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kw";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 1;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Sc";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 846.15;

                        pInfo.Coefficients.Add(pCoeff);

                        //term
                        pInfo.Terms = new List<MsxTerm>();

                        // Five terms build on one another in list order: Interm is added before
                        // SHl, which uses it, and SHt and SHl come before SH, which combines them,
                        // with Kf last because it uses SH.
                        MsxTerm pTerm = new MsxTerm();
                        pTerm.AssetId = "SHt";
                        pTerm.Exppression = "0.0149*Re^0.88*Sc^0.3333";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "Interm";
                        pTerm.Exppression = "D*Re*Sc/LEN";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "SHl";
                        pTerm.Exppression = "3.65+0.0668*Interm/(1.0+0.04*Interm^0.6667)";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "SH";
                        // SH picks between SHt and SHl through the two STEP factors on Re and
                        // 2300; the expression is stored and exported as written.
                        pTerm.Exppression = "STEP(Re-2300)*SHt+STEP(2300-RE)*SHl";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "Kf";
                        pTerm.Exppression = "SH*0.00112/D";

                        pInfo.Terms.Add(pTerm);


                        //pipe
                        pInfo.Pipes = new List<MsxPipe>();
                        MsxPipe pPipe = new MsxPipe();
                        pPipe.SpecieId = "CL2";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // The pipe rate adds a second loss term using Kw and the Kf term; the tank
                        // expression below keeps only the -Kb*CL2 part.
                        pPipe.Exppression = "-Kb*CL2-(4/D)*Kw*Kf/(Kw+Kf)*CL2";

                        pInfo.Pipes.Add(pPipe);


                        //tank
                        pInfo.Tanks = new List<MsxTank>();
                        MsxTank pTank = new MsxTank();
                        pTank.SpecieId = "CL2";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "-Kb*CL2";

                        pInfo.Tanks.Add(pTank);


                        //Source
                        pInfo.Sources = new List<MsxSource>();
                        MsxSource pSource = new MsxSource();
                        pSource.Type = MsxSourceType.Concen;
                        // The node is referred to by its ID string "1"; the line exported is
                        // CONCEN, 1, CL2, 0.8 with an empty pattern column.
                        pSource.NodeId = "1";
                        pSource.SpecieId = "CL2";
                        pSource.Strength = 0.8;

                        pInfo.Sources.Add(pSource);

                        //Quality
                        pInfo.Quality = new List<MsxQuality>();

                        // Global entries need no AssetId, so this one exports as GLOBAL, CL2, 0.5.
                        MsxQuality pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Global;
                        pQuality.SpecieId = "CL2";
                        pQuality.Concen = 0.5;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        // This NODE quality entry has no AssetId, so ExportInpFile writes no
                        // line for it.
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.SpecieId = "CL2";
                        pQuality.Concen = 0.1;
                        pInfo.Quality.Add(pQuality);


                        return pInfo;
                    }

                //Arsenic Adsorption
                case MsxModelSeed.Arsenic_Adsorption:
                    {
                        // This case sets five species, five coefficients, three terms, pipes,
                        // tanks and node quality, but no sources.
                        MSXModelInfo pInfo = new MSXModelInfo();

                        pInfo.Name = "Arsenic Adsorption";
                        pInfo.Description = "Arsenic oxidation/adsorption model";
                        


                        //options
                        pInfo.Options = new MSXOption();
                        pInfo.Options.BaseModel = nModelType;

                        pInfo.Options.AreaUnits = MsxAreaUnits.ft2;
                        pInfo.Options.TimeUnits = MsxTimeUnits.HR;
                        pInfo.Options.Solver = MsxSolver.RK5;
                        // Exported as TIMESTEP 180, with RTOL 0.001 and ATOL 0.0001 from the two
                        // lines below.
                        pInfo.Options.TimeStep = 180;
                        pInfo.Options.RTol = 0.001;
                        pInfo.Options.ATol = 0.0001;


                        //species
                        pInfo.Species = new List<MsxSpecie>();

                        // None of these species set tolerances, so each exports as a three-column
                        // line such as BULK, A3, UG.
                        MsxSpecie pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "A3";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "UG";
                        pSpecie.Description = "Dissolved arsenite";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "A5";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "UG";
                        pSpecie.Description = "Dissolved arsenate";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "A5w";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "UG";
                        pSpecie.Description = "Dissolved arsenate at wall";

                        pInfo.Species.Add(pSpecie);


                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "A5s";
                        // A5s is the one Wall specie of this seed and exports as WALL, A5s, UG.
                        pSpecie.Type = MsxSpecieType.Wall;
                        pSpecie.Units = "UG";
                        pSpecie.Description = "Adsorbed arsenate";

                        pInfo.Species.Add(pSpecie);


                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "NH2CL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "Monochloramine";

                        pInfo.Species.Add(pSpecie);


                        //coefficient
                        pInfo.Coefficients = new List<MsxCoefficient>();
                        // All five coefficients here are Constant, so each exports as a CONSTANT
                        // line; their Description text is not written.
                        MsxCoefficient pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Ka";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 10;
                        pCoeff.Description = "Arsenite oxidation rate coeff.";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kb";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.5;
                        pCoeff.Description = "Monochloramine decay rate coeff.";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Smax";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 50;
                        pCoeff.Description = "Arsenate adsorption coeff.";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "K1";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 5;
                        pCoeff.Description = "Arsenate adsorption rate coeff.";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "K2";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 1;
                        pCoeff.Description = "Arsenate desorption rate coeff.";

                        pInfo.Coefficients.Add(pCoeff);

                        //term
                        pInfo.Terms = new List<MsxTerm>();

                        MsxTerm pTerm = new MsxTerm();
                        pTerm.AssetId = "Kf";
                        // Kf names Re and D, which are not among this model's species,
                        // coefficients or terms; the string is stored and exported unchanged.
                        pTerm.Exppression = "6.67e-4*Re^0.88/D";
                        pTerm.Description = "Mass transfer coefficient (Ft/Hr)";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "Ks";
                        // Ks is derived from two coefficients: with K1 at 5 and K2 at 1 it works
                        // out to 5.
                        pTerm.Exppression = "K1/K2";
                        pTerm.Description = "Arsenate equil. adsorption coeff.";

                        pInfo.Terms.Add(pTerm);


                        pTerm = new MsxTerm();
                        pTerm.AssetId = "LPERCF";
                        // A term that holds only a literal; the A5 and A5w pipe expressions use it
                        // as LPERCF.
                        pTerm.Exppression = "28.316";
                        pTerm.Description = "Liters/Cu. Ft. (conversion for Kf)";

                        pInfo.Terms.Add(pTerm);


                        //pipe
                        pInfo.Pipes = new List<MsxPipe>();
                        MsxPipe pPipe = new MsxPipe();
                        pPipe.SpecieId = "A3";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // The A3 loss, -Ka*A3*NH2CL, is the same product that appears with a plus
                        // sign in the A5 expression next.
                        pPipe.Exppression = "-Ka*A3*NH2CL";
                        pPipe.Description = "Arsenite oxidation";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "A5";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "Ka*A3*NH2CL-LPERCF*Kf*Av*(A5-A5w)";
                        pPipe.Description = "Arsenate production";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "A5w";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "LPERCF*Kf*Av*(A5-A5w)-Av*(K1*(Smax-A5s)*A5w-K2*A5s)";
                        pPipe.Description = "Arsenate at pipe wall";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "NH2CL";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "-Kb*NH2CL";
                        pPipe.Description = "Monochloramine oxidatio";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "A5s";
                        // Equil format exports as EQUIL, A5s and this expression, in place of a
                        // rate.
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "Smax*Ks*A5w/(1.0+Ks*A5w)-A5s";
                        pPipe.Description = "Arsenate adsorption";

                        pInfo.Pipes.Add(pPipe);


                        //tank
                        pInfo.Tanks = new List<MsxTank>();

                        // The tank list has entries for A3, A5, A5w and NH2CL but none for the
                        // wall specie A5s; A5w gets a rate of 0 here.
                        MsxTank pTank = new MsxTank();
                        pTank.SpecieId = "A3";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "-Ka*A3*NH2CL";
                        pTank.Description = "Arsenite oxidation";

                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "A5";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "Ka*A3*NH2CL";
                        pTank.Description = "Arsenate w/o mass tran.";

                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "A5w";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "0";
                        pTank.Description = "Not present in a tank";

                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "NH2CL";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "-Kb*NH2CL";
                        pTank.Description = "Monochloramine oxidation";

                        pInfo.Tanks.Add(pTank);



                        //Quality
                        pInfo.Quality = new List<MsxQuality>();

                        // Three NODE entries for node "1"; each exports as NODE, 1, specie, value,
                        // and the A5 entry with 0 is written like the others.
                        MsxQuality pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "1";
                        pQuality.SpecieId = "A3";
                        pQuality.Concen = 10;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "1";
                        pQuality.SpecieId = "A5";
                        pQuality.Concen = 0;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "1";
                        pQuality.SpecieId = "NH2CL";
                        pQuality.Concen = 2.5;
                        pInfo.Quality.Add(pQuality);



                        return pInfo;
                    }


                //Bacterial Regrowth
                case MsxModelSeed.Bacterial_Regrowth:
                    {
                        // This case sets seven species, twelve coefficients, five terms, pipes,
                        // tanks and node quality for the nodes Lake and River.
                        MSXModelInfo pInfo = new MSXModelInfo();

                        pInfo.Name = "Bacterial Regrowth";
                        pInfo.Description = "Two-Source Biofilm Model";



                        //options
                        pInfo.Options = new MSXOption();
                        pInfo.Options.BaseModel = nModelType;

                        pInfo.Options.AreaUnits = MsxAreaUnits.ft2;
                        pInfo.Options.TimeUnits = MsxTimeUnits.HR;
                        pInfo.Options.Solver = MsxSolver.RK5;
                        pInfo.Options.TimeStep = 300;
                        pInfo.Options.RTol = 0.001;
                        pInfo.Options.ATol = 0.0001;


                        //species
                        pInfo.Species = new List<MsxSpecie>();

                        // The first five species set both tolerances and export with five columns;
                        // Nb and Na below set none and export with three.
                        MsxSpecie pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "TL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.ATol = 0.01;
                        pSpecie.RTol = 0.001;
                        pSpecie.Description = "Lake tracer";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "CL2";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.ATol = 0.01;
                        pSpecie.RTol = 0.001;
                        pSpecie.Description = "chlorine";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "S";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.ATol = 0.01;
                        pSpecie.RTol = 0.001;
                        pSpecie.Description = "organic substrate";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "Xb";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "UG";
                        pSpecie.ATol = 0.001;
                        pSpecie.RTol = 0.0001;
                        pSpecie.Description = "free biomass";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "Xa";
                        // Xa is a Wall specie, so its line starts with WALL; the same holds for Na
                        // further down.
                        pSpecie.Type = MsxSpecieType.Wall;
                        pSpecie.Units = "UG";
                        pSpecie.ATol = 0.001;
                        pSpecie.RTol = 0.0001;
                        pSpecie.Description = "attached biomass (ug/ft2)";

                        pInfo.Species.Add(pSpecie);


                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "Nb";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        // The Units string "log(N)" is written unchanged into the species line.
                        pSpecie.Units = "log(N)";
                        pSpecie.Description = "number of free bacteria";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "Na";
                        pSpecie.Type = MsxSpecieType.Wall;
                        pSpecie.Units = "log(N)";
                        pSpecie.Description = "number of attached bacteria";

                        pInfo.Species.Add(pSpecie);

                        //coefficient
                        pInfo.Coefficients = new List<MsxCoefficient>();
                        // All twelve coefficients are Constant and export as CONSTANT lines; their
                        // Description text is not exported.
                        MsxCoefficient pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kb1";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 1.3;
                        pCoeff.Description = "source 1 decay const. (1/days)";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kb2";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 17.7;
                        pCoeff.Description = "source 2 decay const. (1/days)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "CL2C";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.2;
                        pCoeff.Description = "characteristic CL2 (mg/L)";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "CL2Tb";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.03;
                        pCoeff.Description = "threshold CL2 for Xb (mg/L)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "CL2Ta";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.1;
                        pCoeff.Description = "threshold CL2 for Xa (mg/L)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "MUMAXb";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.2;
                        pCoeff.Description = "max. growth rate for Xb (1/hr)";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "MUMAXa";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.2;
                        pCoeff.Description = "max. growth rate for Xa (1/hr)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Ks";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.4;
                        pCoeff.Description = "half saturation constant (mg/L)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kd";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.06;
                        pCoeff.Description = "bacterial decay constant (1/hr)";

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kdep";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.25;
                        pCoeff.Description = "deposition rate constant (1/hr)";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Kdet";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.03;
                        pCoeff.Description = "detachment rate constant (1/hr/(ft/s))";

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "Yg";
                        pCoeff.Type = MsxCoeffType.Constant;
                        pCoeff.Coeff = 0.15;
                        pCoeff.Description = "bacterial yield coefficient (mg/mg)";

                        pInfo.Coefficients.Add(pCoeff);

                        //term
                        pInfo.Terms = new List<MsxTerm>();

                        MsxTerm pTerm = new MsxTerm();
                        pTerm.AssetId = "Kb";
                        // Kb blends Kb1 and Kb2 by TL, each divided by 24: with TL at 1 it is
                        // 17.7/24 = 0.7375, with TL at 0 it is 1.3/24, about 0.0542.
                        pTerm.Exppression = "Kb2/24*TL + Kb1/24*(1.0-TL)";
                        pTerm.Description = "CL2 decay coeff.";
                        pInfo.Terms.Add(pTerm);


                        pTerm = new MsxTerm();
                        pTerm.AssetId = "Ib";
                        // Ib and Ia are the same expression except that Ib uses CL2Tb and Ia uses
                        // CL2Ta.
                        pTerm.Exppression = "EXP(-STEP(CL2-CL2Tb)*(CL2-CL2Tb)/CL2C)";
                        pTerm.Description = "Xb inhibition coeff.";
                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "Ia";
                        pTerm.Exppression = "EXP(-STEP(CL2-CL2Ta)*(CL2-CL2Ta)/CL2C)";
                        pTerm.Description = "Xa inhibition coeff.";
                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "MUb";
                        // MUb and MUa use Ib and Ia, which were added earlier in this list.
                        pTerm.Exppression = "MUMAXb*S/(S+Ks)*Ib";
                        pTerm.Description = "Xb growth rate coeff.";
                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "MUa";
                        pTerm.Exppression = "MUMAXa*S/(S+Ks)*Ia";
                        pTerm.Description = "Xa growth rate coeff.";
                        pInfo.Terms.Add(pTerm);


                        //pipe
                        pInfo.Pipes = new List<MsxPipe>();

                        MsxPipe pPipe = new MsxPipe();
                        pPipe.SpecieId = "TL";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "0.0";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "CL2";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "-Kb*CL2";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "S";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // S falls with the growth of both attached and free biomass, divided by Yg
                        // and by 1000; the tank version below keeps only the free-biomass part.
                        pPipe.Exppression = "-(MUa*Xa*Av + MUb*Xb)/Yg/1000";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "Xb";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "(MUb-Kd)*Xb + Kdet*U*Xa*Av - Kdep*Xb";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "Xa";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "(MUa-Kd)*Xa - Kdet*U*Xa + Kdep*Xb/Av";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "Nb";
                        // Formula format exports as FORMULA, Nb, LOG10(1.0e6*Xb); Na below follows
                        // the same pattern with Xa.
                        pPipe.Format = MsxExpressFormat.Formula;
                        pPipe.Exppression = "LOG10(1.0e6*Xb)";

                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "Na";
                        pPipe.Format = MsxExpressFormat.Formula;
                        pPipe.Exppression = "LOG10(1.0e6*Xa)";

                        pInfo.Pipes.Add(pPipe);

                        //tank
                        pInfo.Tanks = new List<MsxTank>();

                        // Tanks have entries for TL, CL2, S, Xb and Nb but none for the Wall
                        // species Xa and Na.
                        MsxTank pTank = new MsxTank();
                        pTank.SpecieId = "TL";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "0.0";
                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "CL2";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "-Kb*CL2";
                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "S";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "-MUb*Xb/Yg/1000";
                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "Xb";
                        pTank.Format = MsxExpressFormat.Rate;
                        pTank.Exppression = "(MUb-Kd)*Xb";
                        pInfo.Tanks.Add(pTank);

                        pTank = new MsxTank();
                        pTank.SpecieId = "Nb";
                        pTank.Format = MsxExpressFormat.Formula;
                        pTank.Exppression = "LOG10(1.0e6*Xb)";
                        pInfo.Tanks.Add(pTank);

                        //Quality
                        pInfo.Quality = new List<MsxQuality>();

                        // Quality is set per node: Lake and River each get TL, CL2, S and Xb,
                        // exported as lines such as NODE, Lake, TL, 0.
                        MsxQuality pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "TL";
                        pQuality.Concen = 0.0;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "CL2";
                        pQuality.Concen = 1.2;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "S";
                        pQuality.Concen = 0.4;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "Xb";
                        pQuality.Concen = 0.01;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "TL";
                        pQuality.Concen = 1.0;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "CL2";
                        pQuality.Concen = 1.2;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "S";
                        pQuality.Concen = 1.0;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "Xb";
                        pQuality.Concen = 0.01;
                        pInfo.Quality.Add(pQuality);


                        return pInfo;
                    }

                //Chloramine Decomposition
                case MsxModelSeed.Chloramine_Decomposition:
                    {
                        // This case sets sixteen species, thirteen coefficients, thirteen terms,
                        // pipes and quality, with no tanks, so the export has no [TANKS] section.
                        MSXModelInfo pInfo = new MSXModelInfo();

                        pInfo.Name = "Chloramine Decomposition";
                        pInfo.Description = "Chloramine Decay Model";


                        //options
                        pInfo.Options = new MSXOption();
                        pInfo.Options.BaseModel = nModelType;

                        pInfo.Options.AreaUnits = MsxAreaUnits.ft2;
                        pInfo.Options.TimeUnits = MsxTimeUnits.HR;
                        pInfo.Options.Solver = MsxSolver.ROS2;
                        // false exports as COUPLING NONE.
                        pInfo.Options.FullCoupling = false;
                        pInfo.Options.TimeStep = 300;

                        pInfo.Options.RTol = 0.0001;
                        // ATOL is written from a double of 1e-8, which .NET formats as 1E-08 by
                        // default.
                        pInfo.Options.ATol = 1e-8;



                        //species
                        pInfo.Species = new List<MsxSpecie>();

                        // None of these species set tolerances, so every one exports as a
                        // three-column line such as BULK, HOCL, MMOL.
                        MsxSpecie pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "HOCL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "NH3";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "NH2CL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "NHCL2";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "I";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";


                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "OCL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "NH4";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "ALK";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "total alkalinity";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "H";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "hydrogen ion";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "OH";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "hydroxide ion";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "CO3";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "carbonate ion";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "HCO3";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "bicarbonate ion";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "H2CO3";
                        pSpecie.Type = MsxSpecieType.Bulk;

                        pSpecie.Units = "MMOL";
                        pSpecie.Description = "carbonic acid";
                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "TOC";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "total organic carbon";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "cNH3";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "ammonia as mg/L";

                        pInfo.Species.Add(pSpecie);

                        pSpecie = new MsxSpecie();
                        pSpecie.AssetId = "cNH2CL";
                        pSpecie.Type = MsxSpecieType.Bulk;
                        pSpecie.Units = "MG";
                        pSpecie.Description = "monochloramine as mg/L";

                        pInfo.Species.Add(pSpecie);


                        //coefficient
                        pInfo.Coefficients = new List<MsxCoefficient>();
                        // Every coefficient in this case is Parameter type. Large values print
                        // without exponent, so 1.5e10 is written as 15000000000. There is no k5
                        // coefficient; k5 is defined as the first term below.
                        MsxCoefficient pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k1";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 1.5e10;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k2";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 0.076;

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k3";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 1e6;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k4";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 2.3e-3;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k6";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 2.2e8;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k7";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 4e5;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k8";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 1e8;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k9";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 3e7;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "k10";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 55.0;

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "kDOC1";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 30000.0;

                        pInfo.Coefficients.Add(pCoeff);


                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "kDOC2";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 650000.0;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "S1";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 0.02;

                        pInfo.Coefficients.Add(pCoeff);

                        pCoeff = new MsxCoefficient();
                        pCoeff.AssetId = "S2";
                        pCoeff.Type = MsxCoeffType.Parameter;
                        pCoeff.Coeff = 0.50;

                        pInfo.Coefficients.Add(pCoeff);

                        //term
                        pInfo.Terms = new List<MsxTerm>();

                        MsxTerm pTerm = new MsxTerm();
                        pTerm.AssetId = "k5";
                        // k5 is computed from H, H2CO3 and HCO3 and is added first, before a5,
                        // which uses it.
                        pTerm.Exppression = "(2.5e7*H) + (4.0e4*H2CO3) + (800*HCO3)";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a1";
                        // Terms a1 to a12 each combine coefficients with species concentrations;
                        // the pipe rate expressions below are sums and differences of these terms.
                        pTerm.Exppression = "k1*HOCL*NH3";

                        pInfo.Terms.Add(pTerm);


                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a2";
                        pTerm.Exppression = "k2*NH2CL";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a3";
                        pTerm.Exppression = "k3*HOCL*NH2CL";

                        pInfo.Terms.Add(pTerm);



                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a4";
                        pTerm.Exppression = "k4*NHCL2";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a5";
                        pTerm.Exppression = "k5*NH2CL*NH2CL";

                        pInfo.Terms.Add(pTerm);


                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a6";
                        pTerm.Exppression = "k6*NHCL2*NH3*H";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a7";
                        pTerm.Exppression = "k7*NHCL2*OH";

                        pInfo.Terms.Add(pTerm);



                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a8";
                        pTerm.Exppression = "k8*I*NHCL2";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a9";
                        pTerm.Exppression = "k9*I*NH2CL";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a10";
                        pTerm.Exppression = "k10*NH2CL*NHCL2";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a11";
                        // a11 and a12 both divide by 12000, taking TOC together with NH2CL and
                        // HOCL respectively.
                        pTerm.Exppression = "kDOC1*S1*TOC*NH2CL/12000";

                        pInfo.Terms.Add(pTerm);

                        pTerm = new MsxTerm();
                        pTerm.AssetId = "a12";
                        pTerm.Exppression = "kDOC2*S2*TOC*HOCL/12000";

                        pInfo.Terms.Add(pTerm);

                        //pipe
                        pInfo.Pipes = new List<MsxPipe>();

                        MsxPipe pPipe = new MsxPipe();
                        pPipe.SpecieId = "HOCL";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "-a1 + a2 - a3 + a4 + a8 - a12";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "NH3";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "-a1 + a2 + a5 - a6 + a11";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "NH2CL";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "a1 - a2 - a3 + a4 - a5 + a6 - a9 - a10 - a11";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "NHCL2";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "a3 - a4 + a5 - a6 - a7 - a8 - a10";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "I";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "a7 - a8 - a9";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "H";
                        pPipe.Format = MsxExpressFormat.Rate;
                        // H, ALK and TOC get a rate of 0 in pipes.
                        pPipe.Exppression = "0";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "ALK";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "0";


                        pInfo.Pipes.Add(pPipe);


                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "TOC";
                        pPipe.Format = MsxExpressFormat.Rate;
                        pPipe.Exppression = "0";


                        pInfo.Pipes.Add(pPipe);


                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "OCL";
                        // Equil entries for OCL, NH4, CO3, H2CO3, HCO3 and OH export as EQUIL
                        // lines; each expression is written exactly as stored.
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "H*OCL - 3.16E-8*HOCL";


                        pInfo.Pipes.Add(pPipe);


                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "NH4";
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "H*NH3 - 5.01E-10*NH4";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "CO3";
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "H*CO3 - 5.01E-11*HCO3";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "H2CO3";
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "H*HCO3 - 5.01E-7*H2CO3";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "HCO3";
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "ALK - HCO3 - 2*CO3 - OH + H";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "OH";
                        pPipe.Format = MsxExpressFormat.Equil;
                        pPipe.Exppression = "H*OH - 1.0E-14";


                        pInfo.Pipes.Add(pPipe);

                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "cNH3";
                        // cNH3 and cNH2CL are Formula entries that scale NH3 by 17000 and NH2CL by
                        // 51500, giving values in mg for the species declared with MG units.
                        pPipe.Format = MsxExpressFormat.Formula;
                        pPipe.Exppression = "17000*NH3";


                        pInfo.Pipes.Add(pPipe);


                        pPipe = new MsxPipe();
                        pPipe.SpecieId = "cNH2CL";
                        pPipe.Format = MsxExpressFormat.Formula;
                        pPipe.Exppression = "51500*NH2CL";


                        pInfo.Pipes.Add(pPipe);


                        //Quality
                        pInfo.Quality = new List<MsxQuality>();

                        // Node entries for Lake and River set NH2CL and TOC; 0.00005 prints as
                        // 5E-05 by default in .NET.
                        MsxQuality pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "NH2CL";
                        pQuality.Concen = 0.00005;
                        pInfo.Quality.Add(pQuality);



                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "NH2CL";
                        pQuality.Concen = 0.00005;

                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "Lake";
                        pQuality.SpecieId = "TOC";
                        pQuality.Concen = 1.5;
                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Node;
                        pQuality.AssetId = "River";
                        pQuality.SpecieId = "TOC";
                        pQuality.Concen = 3.0;

                        pInfo.Quality.Add(pQuality);
                        pQuality = new MsxQuality();
                        // The Global entries for ALK, H and OH need no AssetId; H exports as
                        // GLOBAL, H, 2.818E-08.
                        pQuality.Type = MsxQualityType.Global;
                        pQuality.SpecieId = "ALK";
                        pQuality.Concen = 0.004;

                        pInfo.Quality.Add(pQuality);

                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Global;
                        pQuality.SpecieId = "H";
                        pQuality.Concen = 2.818e-8;

                        pInfo.Quality.Add(pQuality);
                        pQuality = new MsxQuality();
                        pQuality.Type = MsxQualityType.Global;
                        pQuality.SpecieId = "OH";
                        pQuality.Concen = 3.550e-7;

                        pInfo.Quality.Add(pQuality);


                        return pInfo;
                    }

                // Any other enum value returns null, the same result the string overload gives for
                // an unknown name.
                default:
                    return null;
            }
        }



        #endregion
    }
}
