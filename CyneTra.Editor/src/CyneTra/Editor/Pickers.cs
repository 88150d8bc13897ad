using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace CyneTra.Editor;

/// <summary>
/// Picks a node (or nodes) for a link or option in the host's map: the request goes to the host
/// through EditorCallback with the current ID, and the ID the host returns replaces it.
/// </summary>
public abstract class NodePickerBase : UITypeEditor
{
    protected abstract EditorCmdType CmdType { get; }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        MapAssetPicker pPicker = new MapAssetPicker { AssetID = value as string };
        EditorCmdInfo info = new EditorCmdInfo { EditorCmdType = CmdType, DataObject = pPicker };
        if (EditorCallback.GetInstance().InvokeEditorCmd(info)) return pPicker.AssetID;
        return value;
    }
}

/// <summary>The asset ID a map pick edits: handed to the host, which sets the picked ID.</summary>
public class MapAssetPicker
{
    public string AssetID { get; set; }
}

public class UpstreamPicker : NodePickerBase
{
    protected override EditorCmdType CmdType => EditorCmdType.UpstreamPicker;
}

public class DownstreamPicker : NodePickerBase
{
    protected override EditorCmdType CmdType => EditorCmdType.DownstreamPicker;
}

public class JunctionPicker : NodePickerBase
{
    protected override EditorCmdType CmdType => EditorCmdType.JunctionPicker;
}

/// <summary>Several node IDs, separated by commas.</summary>
public class MultipleNodePicker : NodePickerBase
{
    protected override EditorCmdType CmdType => EditorCmdType.MultipleNodePicker;
}

/// <summary>The node or subcatchment a subcatchment drains to.</summary>
public class SubcatchOutletEditor : NodePickerBase
{
    protected override EditorCmdType CmdType => EditorCmdType.SubcatchOutlet;
}

/// <summary>A file path chosen with the open-file dialog.</summary>
public class EditorOpenFileDialog : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        using (OpenFileDialog dlg = new OpenFileDialog())
        {
            dlg.FileName = value as string ?? "";
            if (dlg.ShowDialog() == DialogResult.OK) return dlg.FileName;
        }
        return value;
    }
}
