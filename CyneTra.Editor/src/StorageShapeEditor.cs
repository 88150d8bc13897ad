/*
 * Edits a StorageShape through a frmStorageShape dialog. The dialog is initialised with a JSON
 * round-trip copy and shown through the editor service, and its m_pValue is taken only when m_bOK
 * is set.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class StorageShapeEditor : UITypeEditor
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

        StorageShape val = value as StorageShape;

        // Without the editor service no dialog is created, and val goes back as it came.
        if (service != null)
        {
            using (frmStorageShape f = new())
            {
                StorageShape o = null;

                if (val != null) o = JsonConvert.DeserializeObject<StorageShape>(JsonConvert.SerializeObject(val));

                // A null starting value gives the dialog a new StorageShape, but val stays null
                // unless the edit is accepted.
                if (o == null)
                {
                    o = new StorageShape();
                }

                if (f.Init(o))
                {
                    service.ShowDialog(f);
                    if (f.m_bOK)
                    {
                        val = f.m_pValue;
                    }
                }
            }
        }
        return val;
    }
}
