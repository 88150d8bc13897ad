/*
 * Edits a SoilStorage in a frmSoilStorage dialog shown through the Windows Forms editor service.
 * The dialog is given a JSON deep copy, and its m_pValue replaces the original only when m_bOK is
 * set after it closes.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

public class SoilStorageEditor : UITypeEditor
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

        SoilStorage val = value as SoilStorage;

        if (service != null)
        {
            // The using block disposes of the form whether or not the edit is accepted.
            using (frmSoilStorage dialogBox = new())
            {
                SoilStorage copy = null;

                if (val != null) copy = JsonConvert.DeserializeObject<SoilStorage>(JsonConvert.SerializeObject(val));
                if (copy == null)
                {
                    copy = new SoilStorage();
                }

                // If Init returns false, the dialog is never shown and val is returned unchanged.
                if (dialogBox.Init(copy))
                {
                    service.ShowDialog(dialogBox);
                    if (dialogBox.m_bOK)
                    {
                        val = dialogBox.m_pValue;
                    }
                }
            }
        }

        return val;
    }
}
