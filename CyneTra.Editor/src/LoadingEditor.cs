/*
 * Edits a Loading from a property-grid drop-down. The value is deep-copied through a JSON round
 * trip and sent to EditorCallback as a Loading command, and it is replaced only when that call
 * returns true.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class LoadingEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context,
        IServiceProvider provider, object value)
    {

        IWindowsFormsEditorService service =
            provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

        Loading val = value as Loading;

        // Without the Windows Forms editor service nothing is edited, and val goes back as it
        // came, or as null for a value that is not a Loading.
        if (service != null)
        {
            Loading copy = null;

            if (val != null) copy = JsonConvert.DeserializeObject<Loading>(JsonConvert.SerializeObject(val));

            if (copy == null)
            {
                copy = new Loading();
            }

            EditorCmdInfo info = new()
            {
                EditorCmdType = EditorCmdType.Loading,
                DataObject = copy
            };

            if (EditorCallback.GetInstance().InvokeEditorCmd(info))
            {
                val = (Loading)info.DataObject;
            }
        }
        return val;
    }
}
