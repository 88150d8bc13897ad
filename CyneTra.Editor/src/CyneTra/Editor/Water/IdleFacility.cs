/*
 * Lets an idle-facility selection, held in two string lists, be edited through a modal editor
 * launched from a PropertyGrid. EditValue copies the current value with a JSON round trip and
 * sends the copy to the shared EditorCallback in an EditorCmdInfo. It takes the command's
 * DataObject as the new value only when the callback reports success. ToString shows the total
 * number of entries in both lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace CyneTra.Editor.Water
{
    public class IdleFacilityEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext? context, IServiceProvider? provider, object value)
        {
            IWindowsFormsEditorService srv = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            IdleFacility ? idleFacility = value as IdleFacility;

            if (srv != null)
            {
                IdleFacility? input = null;
                if (idleFacility != null)
                {
                    // The copy keeps edits away from the original until the callback reports
                    // success.
                    input = JsonConvert.DeserializeObject<IdleFacility>(JsonConvert.SerializeObject(idleFacility));
                }

                EditorCmdInfo cmd = new EditorCmdInfo();
                cmd.EditorCmdType = EditorCmdType.IdleFacility;
                // Unlike Coverage, no empty instance is created here, so the handler receives a
                // null DataObject when the property has no value.
                cmd.DataObject = input;

                if (EditorCallback.GetInstance().InvokeEditorCmd(cmd))
                {
                    idleFacility = (IdleFacility)cmd.DataObject;
                }
            }

            return idleFacility;
        }
    }

    [Editor(typeof(IdleFacilityEditor), typeof(UITypeEditor))]
    public class IdleFacility
    {
        public List<string> ? P { get; set; }

        public List<string>? V {get; set; }

        /// <summary>
        /// Null lists count as zero. For example, P with two items and V null display as "2".
        /// </summary>
        public override string ToString()
        {
            int nCount = 0;

            if (P != null)
                nCount += P.Count;

            if (V != null)
                nCount += V.Count;

            return nCount.ToString();
        }
    }
}
