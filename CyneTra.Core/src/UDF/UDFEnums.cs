namespace CyneTra.Core.UDF;

// States and options of unidirectional flushing (UDF) sequences.

public enum HydrantOperationMethod
{
    TargetFlow = 0,
    Demand = 1,
    NozzleSize = 2,
    OutFlow = 3
}

public enum SEQVavleStatus
{
    Opened = Open,
    VO = Open,
    Open = 0,
    Close = Closed,
    Closed = 1,
    VC = Closed
}

public enum SequencePrintRangeType
{
    All = 0,
    CurrentSeqOnly = Current,
    Current = 1,
    SelectedPageOnly = Range,
    Range = 2
}

public enum SequenceStatus
{
    None = New,
    New = 0,
    Done = 1,
    Warning = 2,
    Failure = Failed,
    Failed = 3,
    Error = Failed
}

/// <summary>Whether every flushing hydrant of a sequence has a catch basin near it.</summary>
public enum CatchbasinAvailability
{
    NotChecked = 0,
    Available = 1,
    Unavailable = 2
}
