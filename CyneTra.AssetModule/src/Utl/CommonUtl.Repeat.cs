/*
 * Shows a confirmation form modally over the WPF main window and turns its outcome into a
 * ConfirmResult. The form is initialised first, then shown on the application's dispatcher thread,
 * and its fields are read only after that call returns.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Net;
using Newtonsoft.Json;

namespace CyneTra.AssetModule.Utl
{
    public class CommonUtl
    {
        /// <summary>
        /// Returns Cance if the form fails to initialise, and Cancel if the user closes the dialog
        /// without confirming.
        /// </summary>
        public static ConfirmResult GetConfirmation(ConfirmationInfo pConfirmInfo)
        {
            frmConfirmation frm = new frmConfirmation();
            if (!frm.Init(pConfirmInfo))
                return ConfirmResult.Cance;

            // Dispatcher.Invoke is synchronous and ShowDialog is modal, so m_bOK is not read until
            // the dialog has closed.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Window parent = System.Windows.Application.Current.MainWindow;
                WindowInteropHelper helper = new WindowInteropHelper(parent);
                // Activating on Shown brings the dialog to the front over its owner.
                frm.Shown += (s, e) => frm.Activate();
                frm.ShowDialog(new Win32Window(helper.Handle));
            });

            if (!frm.m_bOK || frm.m_pConfirmInfo == null)
                return ConfirmResult.Cancel;

            return frm.m_pConfirmInfo.ConfirmResult;
        }
    }
}
