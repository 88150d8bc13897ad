/*
 * Holds plain data for semantic commands. SemanticCommandCompletion is immutable and can be built
 * only through its three factories, which set Outcome to "completed", "cancelled" or "failed"
 * alongside a free-form message. The three state classes are mutable property bags that callers
 * fill and read. Their string properties start as empty strings and their list properties start as
 * empty arrays, so a fresh instance holds no nulls until a caller assigns one.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.ModelModule;

public sealed class SemanticCommandCompletion
{
    /// <summary>
    /// The constructor is private, so code outside the class must use the factories. That keeps
    /// Outcome to the three fixed strings, but the message is stored unchecked and may be null.
    /// </summary>
    private SemanticCommandCompletion(string outcome, string message)
    {
        Outcome = outcome;
        Message = message;
    }

    /// <summary>
    /// Callers comparing Outcome must match the exact lowercase spellings used by the factories
    /// below.
    /// </summary>
    public string Outcome { get; }

    public string Message { get; }

    /// <summary>
    /// The three factories differ only in the outcome string they pass to the constructor.
    /// </summary>
    public static SemanticCommandCompletion Completed(string message) => new("completed", message);

    public static SemanticCommandCompletion Cancelled(string message) => new("cancelled", message);

    public static SemanticCommandCompletion Failed(string message) => new("failed", message);
}

/// <summary>
/// System Safety fire-flow state with no WPF, ArcGIS, or DevExpress dependencies.
/// </summary>
public sealed class FireFlowSystemSafetySemanticState
{
    public string FireFlowId { get; set; } = "";

    public string Title { get; set; } = "";

    public string ProgressMessage { get; set; } = "";

    public string ProgressStatus { get; set; } = "";

    /// <summary>
    /// No range is enforced here, so a caller can set a negative count.
    /// </summary>
    public int DemandCount { get; set; }

    public bool IsRunning { get; set; }

    /// <summary>
    /// The setter accepts any int, including values below 0 or above 100.
    /// </summary>
    public int ProgressPercent { get; set; }

    public bool CanMap { get; set; }
}

/// <summary>
/// Map Display state mirror. No ArcGIS, DevExpress, or WPF dependencies.
/// </summary>
public sealed class MapDisplaySemanticState
{
    /// <summary>
    /// Domain is the only string in these classes that starts non-empty.
    /// </summary>
    public string Domain { get; set; } = "water";

    /// <summary>
    /// Every option list starts as an empty array. A list is replaced as a whole by assignment,
    /// since IReadOnlyList exposes no way to add items.
    /// </summary>
    public IReadOnlyList<string> NodeOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> LinkOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> NodeSymbologyOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> LinkSymbologyOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> FlowArrowSizeOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> SavedSelectionOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> TimeOptions { get; set; } = Array.Empty<string>();

    /// <summary>
    /// The selected strings are not checked against their matching option lists, so Nodes may hold
    /// a value that is absent from NodeOptions.
    /// </summary>
    public string Nodes { get; set; } = "";

    public string Links { get; set; } = "";

    public string NodeSymbology { get; set; } = "";

    public string LinkSymbology { get; set; } = "";

    public string SavedSelection { get; set; } = "";

    public string Time { get; set; } = "";

    /// <summary>
    /// The decimal counts have no bounds and start at 0.
    /// </summary>
    public int NodeDecimals { get; set; }

    public int LinkDecimals { get; set; }

    public bool NodeLabels { get; set; }

    public bool LinkLabels { get; set; }

    public bool NodeUnits { get; set; }

    public bool LinkUnits { get; set; }

    public bool FlowDirections { get; set; }

    /// <summary>
    /// FlowArrowSize is an int while FlowArrowSizeOptions holds strings, and no conversion between
    /// them happens in this class.
    /// </summary>
    public int FlowArrowSize { get; set; }

    public bool HeatMap { get; set; }

    public bool IsBusy { get; set; }
}

/// <summary>
/// Mirror of the fire-flow options state. No ArcGIS, DevExpress, WPF,
/// or layer instances.
/// </summary>
public sealed class FireFlowOptionsSemanticState
{
    public string Title { get; set; } = "";

    /// <summary>
    /// ActiveTab is not validated against TabOptions and may be empty.
    /// </summary>
    public string ActiveTab { get; set; } = "";

    public IReadOnlyList<string> TabOptions { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Every numeric setting starts at 0 and is stored as given, with no unit conversion or
    /// validation.
    /// </summary>
    public double DefaultFireFlowDemand { get; set; }

    public bool ExtendedFireFlowDurationEnabled { get; set; }

    public string EpsStartTime { get; set; } = "";

    public IReadOnlyList<string> EpsStartTimeOptions { get; set; } = Array.Empty<string>();

    public double ExtendedFireFlowDurationHours { get; set; }

    public bool ReportMinimumResidualPressure { get; set; }

    public bool ComputeResidualPressure { get; set; }

    public bool ComputeAvailableFireFlow { get; set; }

    public double AvailableFireFlowMinimumPressure { get; set; }

    public bool ComputeMaximumFireFlow { get; set; }

    public double MaximumFireFlowMinimumPressure { get; set; }

    /// <summary>
    /// This mode and the other mode and layer selections are free strings paired with the option
    /// lists declared later.
    /// </summary>
    public string MaximumFireFlowConstraintMode { get; set; } = "";

    public IReadOnlyList<string> MaximumFireFlowConstraintModeOptions { get; set; } = Array.Empty<string>();

    public double LimitingVelocity { get; set; }

    public double MaximumVelocity { get; set; }

    public double LimitingPressure { get; set; }

    public bool DualConstraints { get; set; }

    public bool ApplySavedSelection { get; set; }

    public string SavedSelection { get; set; } = "";

    public IReadOnlyList<string> SavedSelectionOptions { get; set; } = Array.Empty<string>();

    /// <summary>
    /// The four category thresholds have no enforced ordering, so Excellent can be set below Poor.
    /// </summary>
    public double ExcellentCategory { get; set; }

    public double GoodCategory { get; set; }

    public double FairCategory { get; set; }

    public double PoorCategory { get; set; }

    /// <summary>
    /// HighRiskCategory is a string, unlike the numeric thresholds above it.
    /// </summary>
    public string HighRiskCategory { get; set; } = "";

    public string CategoryEvaluationNote { get; set; } = "";

    public string AnalysisTarget { get; set; } = "";

    public IReadOnlyList<string> AnalysisTargetOptions { get; set; } = Array.Empty<string>();

    public double SearchDistance { get; set; }

    public string HydrantLayer { get; set; } = "";

    public string HydrantIdField { get; set; } = "";

    public string HydrantConnectivityMode { get; set; } = "";

    public IReadOnlyList<string> HydrantConnectivityModeOptions { get; set; } = Array.Empty<string>();

    public string AssociatedPipeIdField { get; set; } = "";

    public bool IncludeHydrantLateralLoss { get; set; }

    public string HydrantLateralLengthField { get; set; } = "";

    /// <summary>
    /// The lateral values start at 0 and are accepted as given, including negative values.
    /// </summary>
    public double LateralDiameter { get; set; }

    public double DefaultLateralLength { get; set; }

    public double LateralRoughness { get; set; }

    public double LateralMinorLoss { get; set; }

    public string ConnectedLateralLayer { get; set; } = "";

    public string HydrantElevationLayer { get; set; } = "";

    /// <summary>
    /// Each of these option lists pairs with the selection property of the same base name declared
    /// above, such as HydrantLayer with HydrantLayerOptions.
    /// </summary>
    public IReadOnlyList<string> HydrantLayerOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> HydrantIdFieldOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> AssociatedPipeIdFieldOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> HydrantLateralLengthFieldOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> ConnectedLateralLayerOptions { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> HydrantElevationLayerOptions { get; set; } = Array.Empty<string>();
}
