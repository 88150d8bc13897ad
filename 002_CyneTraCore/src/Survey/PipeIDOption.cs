namespace CyneTra.Core.Survey;

/// <summary>
/// Node_IDs is 0, so it is the default pipe identification.
/// </summary>
public enum PipeIDOption
{
    Node_IDs,
    Pipe_Segment_Reference,
}
