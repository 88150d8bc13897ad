using System;

namespace CyneTra.Editor;

/// <summary>What a property-grid editor asks its host to edit.</summary>
public enum EditorCmdType
{
    Coverage, FlowDirectionTracker, IdleFacility, Inflow, LIDUsage, Loading, Pollutant,
    UpstreamPicker, DownstreamPicker, JunctionPicker, MultipleNodePicker, SubcatchOutlet
}

/// <summary>One request to the host: the kind of edit and the object to edit (the result replaces it).</summary>
public class EditorCmdInfo
{
    public EditorCmdType EditorCmdType { get; set; }
    public object DataObject { get; set; }
}

/// <summary>
/// The editors' way to their host program: the host sets Handler, and each editor's request goes
/// to it. With no host, every request is declined and the value stays as it was.
/// </summary>
public class EditorCallback
{
    private static readonly EditorCallback m_pInstance = new EditorCallback();

    public static EditorCallback GetInstance()
    {
        return m_pInstance;
    }

    public Func<EditorCmdInfo, bool> Handler { get; set; }

    public bool InvokeEditorCmd(EditorCmdInfo info)
    {
        return Handler != null && info != null && Handler(info);
    }
}
