/*
 * Edits a string property through the modal frmCulvertCode dialog. A null or non-string value is
 * passed to the dialog as an empty string. The dialog is shown only if its Init call returns true.
 * The edited text replaces the value only when the dialog's m_bSave flag is set. The using block
 * disposes the dialog after it closes.
 */
using System.Drawing.Design;

namespace CyneTra.Editor.SWMM
{
    public class CulvertCodeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext? context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext? context, System.IServiceProvider? provider, object value)
        {
            System.Windows.Forms.Design.IWindowsFormsEditorService srv = provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) as System.Windows.Forms.Design.IWindowsFormsEditorService;

            string? strValue = value as string;

            if (srv != null)
            {
                using (frmCulvertCode dlg = new frmCulvertCode())
                {
                    string sInput = null;

                    if (strValue != null)
                        sInput = strValue;

                    // The dialog always receives a non-null string, even when the property was
                    // never set.
                    if (sInput == null)
                    {
                        sInput = "";
                    }

                    if (dlg.Init(sInput))
                    {
                        dlg.ShowDialog();
                        // If the user closes the dialog without saving, strValue keeps the
                        // original value, which may be null.
                        if (dlg.m_bSave)
                        {
                            strValue = dlg.m_pValue;
                        }
                    }
                }
            }

            return strValue;
        }
    }
}
