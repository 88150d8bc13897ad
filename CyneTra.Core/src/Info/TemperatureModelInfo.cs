/*
 * Describes a temperature model. TemperatureModelInfo holds a TempOptions and four per-asset lists
 * (conduits, storages, direct inflows and dry-weather inflows), with helpers that index each list
 * by AssetId. TempOptions carries model-wide defaults, tagged with Category, DisplayName and
 * Description so a property grid can group and label them. Each per-asset constructor copies the
 * relevant defaults out of a TempOptions at the moment it runs, so later edits to the options do
 * not reach items already built. The two inflow classes extend the SWMM InflowItem and DWF records
 * and name their pollutant "Temperature".
 */
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Temperature model info.
    /// </summary>
    public class TemperatureModelInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Acts as the source of defaults for new per-asset records. Values are copied at
        /// construction, so the records do not follow this object afterwards.
        /// </summary>
        public TempOptions Options { get; set; }
        /// <summary>
        /// Any of these lists may be null. Every helper below then returns an empty set or
        /// dictionary instead of failing.
        /// </summary>
        public List<TempConduitData> Conduits { get; set; }
        public List<TempStorageData> Storages { get; set; }
        public List<TempInflowDirectData> DirectInflows { get; set; }
        public List<TempInflowDWFData> DWFInflows { get; set; }

        //get assetids
        public HashSet<string> GetConduitSet()
        {
            // Duplicate AssetIds collapse into a single entry, so the count can be smaller than
            // Conduits.Count.
            HashSet<string> ids = new HashSet<string>();
            if (Conduits != null)
            {
                foreach (var item in this.Conduits)
                {
                    ids.Add(item.AssetId);
                }
            }
            return ids;
        }

        //get assetids
        public Dictionary<string, TempConduitData> GetConduitDictionary()
        {
            Dictionary<string, TempConduitData> ids = new Dictionary<string, TempConduitData>();
            if (Conduits != null)
            {
                foreach (var item in this.Conduits)
                {
                    // Indexer assignment means a repeated AssetId overwrites the earlier entry.
                    // With two conduits both "C1", the dictionary keeps the second one.
                    ids[item.AssetId] = item;
                }
            }
            return ids;
        }
        //get assetids
        public HashSet<string> GetStorageSet()
        {
            // Builds the storage ID set the same way as the conduit version, merging duplicates.
            HashSet<string> ids = new HashSet<string>();
            if (Storages != null)
            {
                foreach (var item in this.Storages)
                {
                    ids.Add(item.AssetId);
                }
            }
            return ids;
        }

        //get assetids
        public Dictionary<string, TempStorageData> GetSorageDictionary()
        {
            Dictionary<string, TempStorageData> ids = new Dictionary<string, TempStorageData>();
            if (Storages != null)
            {
                foreach (var item in this.Storages)
                {
                    // As with conduits, the last storage with a given AssetId is the one kept.
                    ids[item.AssetId] = item;
                }
            }
            return ids;
        }

        //get assetids
        public HashSet<string> GetDirectSet()
        {
            // Gathers the IDs of the direct inflow records. Repeats merge into one.
            HashSet<string> ids = new HashSet<string>();
            if (DirectInflows != null)
            {
                foreach (var item in this.DirectInflows)
                {
                    ids.Add(item.AssetId);
                }
            }
            return ids;
        }

        //get assetids
        public Dictionary<string, TempInflowDirectData> GetDirectDictionary()
        {
            Dictionary<string, TempInflowDirectData> ids = new Dictionary<string, TempInflowDirectData>();
            if (DirectInflows != null)
            {
                foreach (var item in this.DirectInflows)
                {
                    // The later direct inflow record wins when two share an AssetId.
                    ids[item.AssetId] = item;
                }
            }
            return ids;
        }
        //get assetids
        public HashSet<string> GetDWFSet()
        {
            // Gathers the IDs of the dry-weather inflow records. Repeats merge into one.
            HashSet<string> ids = new HashSet<string>();
            if (DWFInflows != null)
            {
                foreach (var item in this.DWFInflows)
                {
                    ids.Add(item.AssetId);
                }
            }
            return ids;
        }

        //get assetids
        public Dictionary<string, TempInflowDWFData> GetDWFDictionary()
        {
            Dictionary<string, TempInflowDWFData> ids = new Dictionary<string, TempInflowDWFData>();
            if (DWFInflows != null)
            {
                foreach (var item in this.DWFInflows)
                {
                    // The later dry-weather record wins when two share an AssetId.
                    ids[item.AssetId] = item;
                }
            }
            return ids;
        }
    }

    /// <summary>
    /// Model-wide defaults, grouped by their Category attributes into General, Conduit, Storage and
    /// Environmental sections.
    /// </summary>
    public class TempOptions
    {
        /// <summary>
        /// The three pattern-name properties share a custom TypeConverter, while the numeric
        /// properties use the default one.
        /// </summary>
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        [Category("Environmental")]
        [DisplayName("Default Soil Temperature Pattern")]

        public string SoilTempPattern { get; set; }
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        [Category("Environmental")]
        [DisplayName("Default Air Temperature Pattern")]

        public string AirTempPattern { get; set; }

        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        [Category("(General)")]
        [DisplayName("Default Inflow Temperature Pattern")]
        [Description("Default temperature pattern of inflow (direct and DWF).")]
        public string DefaultInflowTempPattern { get; set; }

        /// <summary>
        /// Written as a float literal and widened to double. Whole numbers such as 1000 and 4190
        /// convert exactly.
        /// </summary>
        [Category("(General)")]
        [DisplayName("Water Density")]
        [Description("Water density(kg/m3, default is 1000).")]
        public double Density { get; set; } = 1000f;

        [Category("(General)")]
        [DisplayName("Water Specific Heat Capacity")]
        [Description("Water specific heat capacity (J/(K*kg), default is 4190).")]
        public double SpecHeatCapacity { get; set; } = 4190f;

        [Category("(General)")]
        [DisplayName("Relative Humidity")]
        [Description("Relative humidity (default is 0.8).")]
        public double Humidity { get; set; } = 0.8;

        [Category("Conduit")]
        [DisplayName("Pipe Wall Thickness")]
        [Description("Pipe wall thickness (in or mm).")]
        public double PipeWallThick { get; set; } = 1f;

        [Category("Conduit")]
        [DisplayName("Pipe Thermal Conductivity")]
        [Description("Pipe thermal conductivity (W/(M*K)), depending on the material, high for metals(~20) and low for concrete (~2).")]
        public double PipeConductivity { get; set; } = 2.3;

        [Category("Storage")]
        [DisplayName("Storage Wall Thickness")]
        [Description("Storage wall thickness (in or mm).")]
        public double StorageWallThick { get; set; } = 1f;

        [Category("Storage")]
        [DisplayName("Storage Thermal Conductivity")]
        [Description("Storage thermal conductivity (W/(M*K)), depending on the material, high for metals(~20) and low for concrete (~2).")]
        public double StorageConductivity { get; set; } = 2.3;

        [Category("Environmental")]
        [DisplayName("Soil Thermal Conductivity")]
        [Description("Soil thermal conductivity (W/(M*K)).")]
        public double SoilConductivity { get; set; } = 0.7;

        [Category("Environmental")]
        [DisplayName("Soil Specific Heat Capacity")]
        [Description("Soil specific heat capacity (J/(K*kg), default is 800).")]
        public double SoilSpecHeatCapacity { get; set; } = 800f;

        [Category("Environmental")]
        [DisplayName("Soil Density")]
        [Description("Soil density (kg/m3, default is 1200).")]
        public double SoilDensity { get; set; } = 1200f;

        /// <summary>
        /// The option defaults are soil 50 and air 70. They reach a conduit or storage only when
        /// that record is built with these options.
        /// </summary>
        [Category("Environmental")]
        [DisplayName("Default Soil Temperature")]
        public double DefaultSoilTemp { get; set; } = 50f;

        [Category("Environmental")]
        [DisplayName("Default Air Temperature")]
        public double DefaultAirTemp { get; set; } = 70f;

        [Category("(General)")]
        [DisplayName("Default Inflow Temperature")]
        [Description("Default inflow (direct and DWF) temperature.")]
        public double DefaultInflowTemp { get; set; } = 50;

        [Category("(General)")]
        [DisplayName("Default Rainfall Temperature")]
        [Description("Default rainfall temperature.")]
        public double DefaultRainTemp { get; set; } = 50;

        [Category("(General)")]
        [DisplayName("Default Groundwater Temperature")]
        [Description("Default groundwater temperature.")]
        public double DefaultGroundwaterTemp { get; set; } = 50;
    }

    /// <summary>
    /// Temperature model conduit data.
    /// </summary>
    public class TempConduitData
    {
        public string AssetId { get; set; }

        /// <summary>
        /// When pTempOptions is null, the property initializers below stay in force (wall 1,
        /// conductivity 2.3, air 50, soil 50, patterns null). Otherwise the pipe-specific options
        /// and the shared soil and air options replace them.
        /// </summary>
        public TempConduitData(string sAssetID, TempOptions pTempOptions)
        {
            AssetId = sAssetID;
            if (pTempOptions!=null)
            {
                WallThickness = pTempOptions.PipeWallThick;
                Conductivity = pTempOptions.PipeConductivity;
                SoilConductivity = pTempOptions.SoilConductivity;
                SoilSpecHeatCapacity = pTempOptions.SoilSpecHeatCapacity;
                SoilDensity = pTempOptions.SoilDensity;
                AirTemperature = pTempOptions.DefaultAirTemp;
                AirTempPattern = pTempOptions.AirTempPattern;
                SoilTemperature = pTempOptions.DefaultSoilTemp;
                SoilTempPattern= pTempOptions.SoilTempPattern;
            }
        }

        [DisplayName("Pipe Wall Thickness (in or mm)")]
        public double WallThickness { get; set; } = 1;
        public double Conductivity { get; set; } = 2.3;
        public double SoilConductivity { get; set; } = 0.7;
        public double SoilSpecHeatCapacity { get; set; } = 800;
        public double SoilDensity { get; set; } = 1200;
        /// <summary>
        /// This fallback of 50 differs from the TempOptions default air temperature of 70. A
        /// conduit built without options therefore starts 20 degrees lower than one built with
        /// default options.
        /// </summary>
        public double AirTemperature { get; set; } = 50;
        public double SoilTemperature { get; set; } = 50;
        public string AirTempPattern { get; set; } = null;
        public string SoilTempPattern { get; set; } = null;

        /// <summary>
        /// No option feeds this value, so every new conduit starts at 0.
        /// </summary>
        [DisplayName("Energy Recovery (kw)")]
        public double EnergyRecovery { get; set; } = 0;
    }

    /// <summary>
    /// Temperature model storage data.
    /// </summary>
    public class TempStorageData
    {
        public string AssetId { get; set; }

        /// <summary>
        /// Mirrors the conduit constructor, but takes the wall thickness and conductivity from the
        /// storage options instead of the pipe options.
        /// </summary>
        public TempStorageData(string sAssetID, TempOptions pTempOptions)
        {
            AssetId = sAssetID;
            if (pTempOptions != null)
            {
                WallThickness = pTempOptions.StorageWallThick;
                Conductivity = pTempOptions.StorageConductivity;
                SoilConductivity = pTempOptions.SoilConductivity;
                SoilSpecHeatCapacity = pTempOptions.SoilSpecHeatCapacity;
                SoilDensity = pTempOptions.SoilDensity;
                AirTemperature = pTempOptions.DefaultAirTemp;
                AirTempPattern = pTempOptions.AirTempPattern;
                SoilTemperature = pTempOptions.DefaultSoilTemp;
                SoilTempPattern= pTempOptions.SoilTempPattern;
            }
        }

        /// <summary>
        /// This property has no initializer. A storage built with null options has a wall thickness
        /// of 0, whereas a conduit gets 1.
        /// </summary>
        [DisplayName("Wall Thickness (in or mm)")]
        public double WallThickness { get; set; }
        public double Conductivity { get; set; } = 2.3;
        public double SoilConductivity { get; set; } = 0.7;
        public double SoilSpecHeatCapacity { get; set; } = 800;
        public double SoilDensity { get; set; } = 1200;
        public double AirTemperature { get; set; } = 50;
        public double SoilTemperature { get; set; } = 50;
        public string AirTempPattern { get; set; } = null;
        public string SoilTempPattern { get; set; } = null;
    }

    /// <summary>
    /// A direct inflow record for temperature, reusing the SWMM inflow fields with the pollutant
    /// fixed to "Temperature".
    /// </summary>
    public class TempInflowDirectData : InflowItem
    {
        public string AssetId { get; set; }

        public TempInflowDirectData(string sAssetId, TempOptions pOptions)
        {
            AssetId = sAssetId;
            // Pollutant name, time series, concentration type and both factors are set the same
            // way whether or not options are given.
            Pollut = "Temperature";
            Tseries = "";
            Type = InflowPollutType.CONCEN;
            Mfactor = 1;
            Sfactor = 1;
            if (pOptions != null)
            {
                // Base value and pattern come from the default inflow temperature only when
                // options exist. Otherwise they keep whatever InflowItem starts with.
                this.Base = pOptions.DefaultInflowTemp;
                this.Pat = pOptions.DefaultInflowTempPattern;
            }
        }

        /// <summary>
        /// Returns this same object typed as InflowItem, not a copy, so changes made through the
        /// result also change this record.
        /// </summary>
        public InflowItem GetRec()
        {
            return this;
        }
    }

    /// <summary>
    /// A dry-weather inflow record for temperature. Only the first pattern slot receives the
    /// default inflow pattern.
    /// </summary>
    public class TempInflowDWFData : DWF
    {
        public string AssetId { get; set; }

        public TempInflowDWFData(string sAssetId, TempOptions pOptions)
        {
            AssetId = sAssetId;
            Pollut = "Temperature";
            if (pOptions != null)
            {
                Base = pOptions.DefaultInflowTemp;
                Pat1 = pOptions.DefaultInflowTempPattern;
            }
            // The other three pattern slots are cleared to empty strings even when no options are
            // given.
            Pat2 = "";
            Pat3 = "";
            Pat4 = "";
        }

        /// <summary>
        /// Returns this same object typed as DWF, so edits through it land on this record.
        /// </summary>
        public DWF GetRec()
        {
            return this;
        }
    }
}
