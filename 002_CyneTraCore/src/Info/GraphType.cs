namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, from Single at 0 to Scatter at 9. Adding a new kind at the end
/// keeps existing numbers stable.
/// </summary>
public enum GraphType
{
    Single,
    Multiple,
    Profile,
    Surge,
    SurgeProfile,
    SURGE_PROFILE = SurgeProfile,
    SurgeMultiple = 5,
    TwoD,
    TwoDProfile,
    PumpOperations,
    Scatter,
    AssetSeries = 10,
    DIGITALTWIN_PUMP_OPERATIONS = 11,
    DistMultiple = 12,
    DistSingle = 13,
    EnergyEff = 14,
    Flow = 15,
    Hydrograph = 16,
    Hyetograph = 17,
    MeshStorgeRainfall = 18,
    Multiple2D = 19,
    MultipleGraph = Multiple,
    Parameter = 21,
    Profile2D = 22,
    PumpEfficiency = 23,
    PumpOperation = 24,
    Reservoir = 25,
    SWMMSurge = 26,
    SWMMSurgeProfile = 27,
    SewerMultipleGraph = 28,
    SewerProfile = 29,
    SewerScatter = 30,
    Shaft = 31,
    SurgeDist = 32,
    SurgeGraph = Surge,
    SurgeMultipleGraph = SurgeMultiple,
    SurgeTime = 35,
    Time = 36,
    TimeProfile = 37,
    TimeScatter = 38,
    TimeSeries = 39,
    MultipleAsset2D = 40
}
