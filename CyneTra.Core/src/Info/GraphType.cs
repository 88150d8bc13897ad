namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, from Single at 0 to Scatter at 9. Adding a new kind at the end
/// keeps existing numbers stable. Time stands first and Single further down so Mono prints Single.
/// </summary>
public enum GraphType
{
    Time = Single,
    Multiple,
    Profile,
    Surge,
    SurgeProfile,
    SurgeMultipleGraph = SurgeMultiple,
    SURGE_PROFILE = SurgeProfile,
    SurgeMultiple = 5,
    TwoD,
    TwoDProfile,
    PumpOperations,
    Scatter,
    AssetSeries = Multiple,
    DistMultiple = 12,
    DistSingle = 13,
    EnergyEff = PumpOperations,
    Flow = 15,
    Hydrograph = 16,
    Hyetograph = 17,
    MeshStorgeRainfall = 18,
    Multiple2D = TwoD,
    MultipleGraph = Multiple,
    Parameter = Single,
    Profile2D = TwoDProfile,
    PumpEfficiency = PumpOperations,
    PumpOperation = PumpOperations,
    Reservoir = 25,
    SWMMSurge = 26,
    SWMMSurgeProfile = 27,
    SewerMultipleGraph = TwoD,
    SewerScatter = Scatter,
    Shaft = 31,
    SurgeDist = 32,
    SurgeGraph = Surge,
    SurgeTime = 35,
    Single = 0,
    DIGITALTWIN_PUMP_OPERATIONS = PumpOperations,
    SewerProfile = TwoDProfile,
    TimeProfile = Profile,
    TimeScatter = 38,
    TimeSeries = Single,
    MultipleAsset2D = 40
}
