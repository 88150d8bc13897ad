namespace CyneTra.Core.Survey;

/// <summary>
/// Node_IDs is 0, so it is the default pipe identification. The code also names the node option
/// NodeReference, UpMH_DownMH and empty (matched by its up- and downstream manholes), and the
/// segment option PipeSegmentReference.
/// </summary>
public enum PipeIDOption
{
    NodeReference = Node_IDs,
    UpMH_DownMH = Node_IDs,
    Node_IDs = 0,
    Pipe_Segment_Reference,
    PipeSegmentReference = Pipe_Segment_Reference,
    empty = Node_IDs
}
