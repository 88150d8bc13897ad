namespace CyneTra.Core.Survey;

/// <summary>
/// Node_IDs is 0, so it is the default pipe identification.
/// </summary>
public enum PipeIDOption
{
    Node_IDs,
    PipeSegmentReference = Pipe_Segment_Reference,
    Pipe_Segment_Reference = 1,
    NodeReference = 2,
    UpMH_DownMH = 3
}
