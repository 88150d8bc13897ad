using CyneTra.Calculator;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace CyneTra.Core.Info
{
    public enum AttributeCategaryType
    {
        Geometry, 
        Hydraulic,
        Quality,
        SystemSafety,
        /// <summary>
        /// TwoDConnect is set to 3, the same value as SystemSafety, so the two compare equal and
        /// the entries after it continue from 4; casts and switches cannot tell them apart.
        /// </summary>
        TwoDConnect = 3,
        Resilence,
        Output,
        Summary,
        Runoff,
        MSX,
        Surge,
        Ceiling
    }



    public enum AssetUnitType
    {
        US,
        International
    }


    public enum AssetDataType
    {
        Risk,
        FailurePrediction,
        LCCA,
        Rehab,
        Inspection,
        RUL,
        LOF,
        COF
    }

    public enum AssetNameType
    {
        Inspection,
        Risk,
        Rehab,
        LCCA, 
        ProjectManagement,
        FailurePredict,
        DCI,
        LOF,
        COF,
        RUL,
        Ceiling
    }

    /// <summary>
    /// These values act as bit flags: group entries are ORs of single types, e.g. Node 63 =
    /// 1|2|4|8|16|32 and Link 4032 = 64 through 2048. Area and Subcatchment share 4096.
    /// </summary>
    public enum AssetIDType
    {
        Node = 63,
        Junction = 1,
        StorageNode = 14,
        Tank = 2,
        Reservoir = 4,
        Storage = 8,
        DeviceNode = 48,
        Outfall = 16,
        Divider = 32,
        Link = 4032,
        Pipe = 64,
        DeviceLink = 3968,
        Pump = 128,
        Valve = 256,
        Orifice = 512,
        Weir = 1024,
        Outlet = 2048,
        ArbitraryNetwork = 4095,
        Area = 4096,
        Subcatchment = 4096,
        SubcatchmentOutlet = 4159,
        AllNetwork = 8191,
        Raingage = 65536,
        /// <summary>
        /// Values from 129 upward are plain codes rather than flags, and they overlap the flag bits
        /// (129 = 128|1), so test these with equality, not masks.
        /// </summary>
        Pattern = 129,
        Curve = 130,
        TimeSeries = 131,
        Street = 133,
        Inlet = 134,
        Transect = 135,
        Pollutant = 136,
        LandUse = 137,
        Aquifer = 138,
        SnowPack = 139,
        UH = 140,
        LIDControl = 141,
        AddOn = 145,
        UDFHydrant = 146,
        UDFValve = 147,
        UDFSequence = 148,
        MeshCell = 149
    }
}
