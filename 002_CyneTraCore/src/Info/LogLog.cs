namespace CyneTra.Core.Info;

/// <summary>
/// Actions are numbered by position from Create at 0 to Simulation at 6. Stored log entries keep
/// their meaning only if new actions are appended at the end.
/// </summary>
public enum LogAction
{
    Create,
    Edit,
    Clone,
    Delete,
    Import,
    Validate,
    Simulation
}

/// <summary>
/// Areas are numbered by position from Inspection at 0 to Outage at 19. Reordering or inserting
/// members would relabel any log entries stored by number.
/// </summary>
public enum LogArea
{
    Inspection,
    LOF,
    COF,
    Risk,
    Rehab,
    Attribute,
    DigitalTwin,
    Surge,
    MSX,
    UDF,
    ATLive,
    Selection,
    Query,
    Graph,
    Report,
    Map,
    Calibration,
    Fireflow,
    RDII,
    Outage
}
