/*
 * Edits a Pollutant from a property-grid drop-down by sending a JSON-copied instance to
 * EditorCallback. DataObject is taken back only when the command returns true, so a declined edit
 * leaves the original as it was.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class PollutantEditor : UITypeEditor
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

        Pollutant val = value as Pollutant;

        if (service != null)
        {
            Pollutant copy = null;

            // The JSON round trip gives the handler a separate object, so changes to it reach val
            // only when accepted below.
            if (val != null) copy = JsonConvert.DeserializeObject<Pollutant>(JsonConvert.SerializeObject(val));

            if (copy == null)
            {
                copy = new Pollutant();
            }

            EditorCmdInfo info = new()
            {
                EditorCmdType = EditorCmdType.Pollutant,
                DataObject = copy
            };
            if (EditorCallback.GetInstance().InvokeEditorCmd(info))
            {
                val = (Pollutant)info.DataObject;
            }
        }

        return val;
    }
}
