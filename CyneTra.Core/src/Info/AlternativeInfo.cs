/*
 * Stores one alternative category as an integer type code, a water/sewer flag and a name, and
 * turns that pair into a display caption. Its static helpers move a whole category of water or
 * sewer data between a JSON file and an in-memory object. The enum value chosen for a save decides
 * the concrete type serialized, and the same value must be used when reading, because each case
 * deserializes or casts to one fixed list or object type. Rule categories are stored as raw text
 * rather than JSON. Readers return null on a missing file, an unmatched type or any exception,
 * while savers return false only when an exception is thrown.
 */
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System.ComponentModel;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using System.Windows.Forms;


namespace CyneTra.Core.Info
{
    /// <summary>
    /// The same class serves both networks, and IsWater decides which enum gives meaning to the
    /// integer Type.
    /// </summary>
    public class AlternativeInfo
    {
        // water, sewer alternative identification fields (not visible)

        [Browsable(false)]
        public bool IsWater { get; set; } = true;        // true for water alternative, false for sewer alternative

        #region Parent Attributes

        /// <summary>
        /// Holds an enum value as an int, so it means nothing on its own: Caption and callers read
        /// it as WaterAlternativeType when IsWater is true and as SewerAlternativeType otherwise.
        /// </summary>
        public int Type { get; set; }

        #endregion

        #region Child Attributes
        [DisplayName("Type")]
        public string Caption
        {
            // Builds the plural label from the enum member name, so a Type equal to the Tank value
            // with IsWater true gives "Tanks", while Run on either side is replaced by "Run
            // Options". An int with no matching enum member turns into its digits plus "s", for
            // example "42s".
            get
            {
                string s="";
                
                // The constructor never sets IsWater, so a sewer alternative shows water enum
                // names here unless the caller sets IsWater to false after construction.
                if (IsWater)
                {
                    s = ((WaterAlternativeType)Type).ToString() + "s";
                    if (Type == (int)WaterAlternativeType.Run)
                        s = "Run Options";
                }
                else
                {
                    s = ((SewerAlternativeType)Type).ToString() + "s";
                    if (Type == (int)SewerAlternativeType.Run)
                        s = "Run Options";
                }
                return s;

            }
        }
        /// <summary>
        /// Shown under the "Twin Set" label in a property grid, while the code refers to it as
        /// Name.
        /// </summary>
        [DisplayName("Twin Set")]
        public string Name { get; set; }     // alternative name

        #endregion

        /// <summary>
        /// Leaves IsWater at its default of true; the name defaults to an empty string when
        /// omitted.
        /// </summary>
        public AlternativeInfo(int nType, string sName = "")
        {
            Type = nType;
            Name = sName;
        }
        /// <summary>
        /// Read a JSon file into a CyneTra Alternative List
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static Object ReadAlternative(SewerAlternativeType nType, string sFile)
        {
            // Returns before opening the file, so a missing file gives the same null result as a
            // corrupt file or an unhandled type, and the caller cannot tell them apart.
            if (!File.Exists(sFile))
                return null;
            try
            {
                string sLine = "";
                // Reads the whole file into one string, because each deserializer below needs the
                // full JSON text.
                using (StreamReader sr = new StreamReader(sFile))
                {
                    sLine = sr.ReadToEnd();
                }

                // The result is typed as object, so the caller must cast it to the list or object
                // type named in the matching case, the same type SaveAlternative cast to when
                // writing.
                switch (nType)
                {
                    case SewerAlternativeType.Junction:
                        return JsonConvert.DeserializeObject<List<SWMM.Junction>>(sLine);
                    case SewerAlternativeType.Outfall:
                        return JsonConvert.DeserializeObject<List<Outfall>>(sLine);
                    case SewerAlternativeType.Divider:
                        return JsonConvert.DeserializeObject<List<Divider>>(sLine);
                    case SewerAlternativeType.Storage:
                        return JsonConvert.DeserializeObject<List<Storage>>(sLine);
                    case SewerAlternativeType.Pump:
                        return JsonConvert.DeserializeObject<List<SWMM.Pump>>(sLine);
                    case SewerAlternativeType.Orifice:
                        return JsonConvert.DeserializeObject<List<Orifice>>(sLine);
                    case SewerAlternativeType.Weir:
                        return JsonConvert.DeserializeObject<List<Weir>>(sLine);
                    case SewerAlternativeType.Outlet:
                        return JsonConvert.DeserializeObject<List<Outlet>>(sLine);
                    case SewerAlternativeType.Conduit:
                        return JsonConvert.DeserializeObject<List<Conduit>>(sLine);
                    case SewerAlternativeType.Subcatchment:
                        return JsonConvert.DeserializeObject<List<Subcatchment>>(sLine);
                    case SewerAlternativeType.Raingage:
                        return JsonConvert.DeserializeObject<List<Raingage>>(sLine);
                    case SewerAlternativeType.LID:
                        return JsonConvert.DeserializeObject<List<LIDControl>>(sLine);
                    case SewerAlternativeType.Aquifer:
                        return JsonConvert.DeserializeObject<List<Aquifer>>(sLine);
                    case SewerAlternativeType.SnowPack:
                        return JsonConvert.DeserializeObject<List<SnowPack>>(sLine);
                    case SewerAlternativeType.UH:
                        return JsonConvert.DeserializeObject<List<UHGroup>>(sLine);
                    case SewerAlternativeType.Street:
                        return JsonConvert.DeserializeObject<List<Street>>(sLine);
                    case SewerAlternativeType.Inlet:
                        return JsonConvert.DeserializeObject<List<Inlet>>(sLine);
                    case SewerAlternativeType.Pollutant:
                        return JsonConvert.DeserializeObject<List<Pollutant>>(sLine);
                    case SewerAlternativeType.Landuse:
                        return JsonConvert.DeserializeObject<List<Landuse>>(sLine);
                    case SewerAlternativeType.Timeseries:
                        return JsonConvert.DeserializeObject<List<TimeSeries>>(sLine);
                    case SewerAlternativeType.Curve:
                        // Fully qualified so that the editor's SWMM Curve type is used rather than
                        // the water Curve type, which would fail to match the saved JSON shape.
                        return JsonConvert.DeserializeObject<List<CyneTra.Editor.SWMM.Curve>>(sLine);
                    case SewerAlternativeType.Pattern:
                        // Qualified for the same reason as Curve, so the editor's SWMM Pattern is
                        // chosen.
                        return JsonConvert.DeserializeObject<List<CyneTra.Editor.SWMM.Pattern>>(sLine);
                    case SewerAlternativeType.Climate:
                        // Climate is one object rather than a list, so callers must cast to
                        // Climatology, not to a List.
                        return JsonConvert.DeserializeObject<Climatology>(sLine);
                    case SewerAlternativeType.Rule:
                        // Rule files hold plain text, returned unparsed; a Rule file saved from a
                        // null value reads back as an empty string rather than null.
                        return sLine;
                    case SewerAlternativeType.Run:
                        // Run options are one settings object, not a list.
                        return JsonConvert.DeserializeObject<OptionSimulation>(sLine);
                    case SewerAlternativeType.Inflow:
                        return JsonConvert.DeserializeObject<List<InflowRec>>(sLine);
                    // Enum members not listed fall through to the final null, exactly like a
                    // failed read.
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                // Any failure, whether an IO error, malformed JSON or a JSON shape that does not
                // fit the target type, is turned into null, and the exception is not passed on.
                return null;

            }
            return null;
        }
        /// <summary>
        /// Read a JSon file into a water alternative list
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static Object ReadAlternative(WaterAlternativeType nType, string sFile)
        {
            // Same early exit as the sewer reader: a missing file yields null.
            if (!File.Exists(sFile))
                return null;
            try
            {
                string sLine = "";
                // The whole file is loaded before the type switch.
                using (StreamReader sr = new StreamReader(sFile))
                {
                    sLine = sr.ReadToEnd();
                }

                switch (nType)
                {
                    case WaterAlternativeType.Junction:
                        // Junctions need a pass after deserialization, so this case builds the
                        // list into a local before returning instead of returning straight away.
                        List<Water.Junction> v = JsonConvert.DeserializeObject<List<Water.Junction>>(sLine);
                        // Deserializing can give null, for example when the file holds the JSON
                        // literal null, so the loop is skipped in that case and null is returned.
                        if(v != null)
                        {
                            foreach (Water.Junction j in v)
                            {
                                // ConvertDemand runs on every loaded junction before the list
                                // reaches the caller, so callers always get junctions that have
                                // gone through this step.
                                j.ConvertDemand();
                            }
                        }
                        return v;
                    case WaterAlternativeType.Tank:
                        return JsonConvert.DeserializeObject<List<Tank>>(sLine);
                    case WaterAlternativeType.Reservoir:
                        return JsonConvert.DeserializeObject<List<Reservoir>>(sLine);
                    case WaterAlternativeType.Pump:
                        return JsonConvert.DeserializeObject<List<Water.Pump>>(sLine);
                    case WaterAlternativeType.Valve:
                        return JsonConvert.DeserializeObject<List<Valve>>(sLine);
                    case WaterAlternativeType.Pipe:
                        return JsonConvert.DeserializeObject<List<Pipe>>(sLine);
                    case WaterAlternativeType.Pattern:
                        return JsonConvert.DeserializeObject<List<Water.Pattern>>(sLine);
                    case WaterAlternativeType.Curve:
                        return JsonConvert.DeserializeObject<List<Water.Curve>>(sLine);
                    case WaterAlternativeType.Control:
                        return JsonConvert.DeserializeObject<List<Water.Control>>(sLine);
                    case WaterAlternativeType.Rule:
                        // Water rules are also raw text and are handed back without parsing.
                        return sLine;
                    case WaterAlternativeType.Run:
                        // RunOptions is a single object, not a list.
                        return JsonConvert.DeserializeObject<RunOptions>(sLine);
                    case WaterAlternativeType.Demand:
                        // Demands get the same post-load ConvertDemand pass as junctions, with the
                        // same guard against a null result.
                        List<Water.Demand> w = JsonConvert.DeserializeObject<List<Water.Demand>>(sLine);
                        if (w != null)
                        {
                            foreach (Water.Demand d in w)
                            {
                                d.ConvertDemand();
                            }
                        }
                        return w;
                    // Unhandled water types return null through the final statement.
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                // All exceptions, including those thrown by ConvertDemand, are swallowed and
                // reported as null.
                return null;

            }
            return null;
        }


        /// <summary>
        /// Write a water list to a Json file
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="pAssetList"></param>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static bool SaveAlternative(WaterAlternativeType nType, Object pAssetList, string sFile)
        {
            try
            {
                // Starts empty, so a null list or an unmatched type ends with an empty string
                // being written to the file.
                string s = "";

                // A null list skips serialization but still reaches the write, so an existing file
                // at that path is overwritten with empty content and the call returns true.
                if (pAssetList != null)
                {
                    switch (nType)
                    {
                        case WaterAlternativeType.Junction:
                            // If the object is not exactly this list type, the cast throws before
                            // File.WriteAllText runs, so the existing file is left as it was and
                            // the method returns false.
                            s = JsonConvert.SerializeObject((List<Water.Junction>)pAssetList);
                            break;
                        case WaterAlternativeType.Tank:
                            s = JsonConvert.SerializeObject((List<Tank>)pAssetList);
                            break;
                        case WaterAlternativeType.Reservoir:
                            s = JsonConvert.SerializeObject((List<Reservoir>)pAssetList);
                            break;
                        case WaterAlternativeType.Pump:
                            s = JsonConvert.SerializeObject((List<Water.Pump>)pAssetList);
                            break;
                        case WaterAlternativeType.Valve:
                            s = JsonConvert.SerializeObject((List<Valve>)pAssetList);
                            break;
                        case WaterAlternativeType.Pipe:
                            s = JsonConvert.SerializeObject((List<Pipe>)pAssetList);
                            break;
                        case WaterAlternativeType.Pattern:
                            s = JsonConvert.SerializeObject((List<Water.Pattern>)pAssetList);
                            break;
                        case WaterAlternativeType.Curve:
                            s = JsonConvert.SerializeObject((List<Water.Curve>)pAssetList);
                            break;
                        case WaterAlternativeType.Control:
                            s = JsonConvert.SerializeObject((List<Water.Control>)pAssetList);
                            break;
                        case WaterAlternativeType.Rule:
                            // Rule text is written as is, without JSON encoding, which matches the
                            // raw read in ReadAlternative.
                            s = (string)pAssetList;
                            break;
                        case WaterAlternativeType.Run:
                            // Cast to the single RunOptions object, matching what the reader
                            // returns for Run.
                            s = JsonConvert.SerializeObject((RunOptions)pAssetList);
                            break;
                        case WaterAlternativeType.Demand:
                            s = JsonConvert.SerializeObject((List<Water.Demand>)pAssetList);
                            break;
                        // Types with no case here still lead to an empty file and a true result.
                        default:
                            break;

                    }

                }

                // Write the string to a file.
                File.WriteAllText(sFile, s);

            }
            catch (Exception e)
            {
                // False covers a failed cast, a serialization error or a failed write, such as a
                // directory that does not exist; no detail reaches the caller.
                return false;

            }
            // True means only that nothing threw, not that data was written, since the
            // empty-string paths also reach here.
            return true;

        }
        /// <summary>
        /// Write a sewer list to a Json file
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="pAssetList"></param>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static bool SaveAlternative(SewerAlternativeType nType, Object pAssetList, string sFile)
        {
            try
            {
                // As in the water saver, this stays empty when there is nothing to serialize, and
                // the file is still written.
                string s = "";

                // A null value for any sewer type clears the file's content; reading it back then
                // gives null, or an empty string for Rule.
                if (pAssetList != null)
                {
                    switch (nType)
                    {
                        case SewerAlternativeType.Junction:
                            // Each cast must match the concrete type the sewer reader builds for
                            // the same enum value, or the save fails with false.
                            s = JsonConvert.SerializeObject((List<SWMM.Junction>)pAssetList);
                            break;
                        case SewerAlternativeType.Outfall:
                            s = JsonConvert.SerializeObject((List<Outfall>)pAssetList);
                            break;
                        case SewerAlternativeType.Divider:
                            s = JsonConvert.SerializeObject((List<Divider>)pAssetList);
                            break;
                        case SewerAlternativeType.Storage:
                            s = JsonConvert.SerializeObject((List<Storage>)pAssetList);
                            break;
                        case SewerAlternativeType.Pump:
                            s = JsonConvert.SerializeObject((List<SWMM.Pump>)pAssetList);
                            break;
                        case SewerAlternativeType.Orifice:
                            s = JsonConvert.SerializeObject((List<Orifice>)pAssetList);
                            break;
                        case SewerAlternativeType.Weir:
                            s = JsonConvert.SerializeObject((List<Weir>)pAssetList);
                            break;
                        case SewerAlternativeType.Outlet:
                            s = JsonConvert.SerializeObject((List<Outlet>)pAssetList);
                            break;
                        case SewerAlternativeType.Conduit:
                            s = JsonConvert.SerializeObject((List<Conduit>)pAssetList);
                            break;
                        case SewerAlternativeType.Subcatchment:
                            s = JsonConvert.SerializeObject((List<Subcatchment>)pAssetList);
                            break;
                        case SewerAlternativeType.Raingage:
                            s = JsonConvert.SerializeObject((List<Raingage>)pAssetList);
                            break;
                        case SewerAlternativeType.LID:
                            s = JsonConvert.SerializeObject((List<LIDControl>)pAssetList);
                            break;
                        case SewerAlternativeType.Aquifer:
                            s = JsonConvert.SerializeObject((List<Aquifer>)pAssetList);
                            break;
                        case SewerAlternativeType.SnowPack:
                            s = JsonConvert.SerializeObject((List<SnowPack>)pAssetList);
                            break;
                        case SewerAlternativeType.UH:
                            s = JsonConvert.SerializeObject((List<UHGroup>)pAssetList);
                            break;
                        case SewerAlternativeType.Street:
                            s = JsonConvert.SerializeObject((List<Street>)pAssetList);
                            break;
                        case SewerAlternativeType.Inlet:
                            s = JsonConvert.SerializeObject((List<Inlet>)pAssetList);
                            break;
                        case SewerAlternativeType.Pollutant:
                            s = JsonConvert.SerializeObject((List<Pollutant>)pAssetList);
                            break;
                        case SewerAlternativeType.Landuse:
                            s = JsonConvert.SerializeObject((List<Landuse>)pAssetList);
                            break;
                        case SewerAlternativeType.Timeseries:
                            s = JsonConvert.SerializeObject((List<TimeSeries>)pAssetList);
                            break;
                        case SewerAlternativeType.Curve:
                            // Qualified to the editor's SWMM Curve so that what is saved has the
                            // type the reader later builds.
                            s = JsonConvert.SerializeObject((List<CyneTra.Editor.SWMM.Curve>)pAssetList);
                            break;
                        case SewerAlternativeType.Pattern:
                            s = JsonConvert.SerializeObject((List<CyneTra.Editor.SWMM.Pattern>)pAssetList);
                            break;
                        case SewerAlternativeType.Climate:
                            // Climate is saved as one Climatology object, matching the
                            // single-object read.
                            s = JsonConvert.SerializeObject((Climatology)pAssetList);
                            break;
                        case SewerAlternativeType.Rule:
                            // Sewer rule text is stored verbatim, just as ReadAlternative returns
                            // it.
                            s = (string)pAssetList;
                            break;
                        case SewerAlternativeType.Run:
                            // Run options on the sewer side use OptionSimulation, a single object
                            // rather than a list.
                            s = JsonConvert.SerializeObject((OptionSimulation)pAssetList);
                            break;
                        case SewerAlternativeType.Inflow:
                            // Inflow records are saved as a list, and the reader rebuilds them as
                            // List<InflowRec>.
                            s = JsonConvert.SerializeObject((List<InflowRec>)pAssetList);
                            break;
                        // Unlisted sewer types write an empty file and still report success.
                        default:
                            break;

                    }
                }
                


                // Write the string to a file.
                File.WriteAllText(sFile, s);

            }
            catch (Exception e)
            {
                // Any exception in casting, serializing or writing is reported only as false.
                return false;

            }
            // Reached after the write whether or not any content was produced.
            return true;

        }
    }

}
