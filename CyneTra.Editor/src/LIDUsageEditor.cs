/*
 * Edits a LIDUsage from a property-grid drop-down by handing a JSON deep copy to EditorCallback.
 * The original is left untouched unless that command reports success.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class LIDUsageEditor : UITypeEditor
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

        // A value that is not a LIDUsage becomes null here and is returned as null.
        LIDUsage val = value as LIDUsage;

        if (service != null)
        {
            LIDUsage copy = null;

            if (val != null) copy = JsonConvert.DeserializeObject<LIDUsage>(JsonConvert.SerializeObject(val));

            if (copy == null)
            {
                copy = new LIDUsage();
            }

            EditorCmdInfo info = new()
            {
                EditorCmdType = EditorCmdType.LIDUsage,
                DataObject = copy
            };
            // On false the original val is returned; on true, whatever object the handler left in
            // DataObject replaces it.
            if (EditorCallback.GetInstance().InvokeEditorCmd(info))
            {
                val = (LIDUsage)info.DataObject;
            }
        }
        return val;
    }
}
