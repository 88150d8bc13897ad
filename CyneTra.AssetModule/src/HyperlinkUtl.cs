/*
 * Hands a path or URL to the operating system shell so it opens in its registered application, and
 * shows any failure as an error message instead of throwing.
 */
using ArcGIS.Core.Data.Raster;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Common;
using System;
using System.Diagnostics;

namespace CyneTra.AssetModule
{
    public class HyperlinkUtl
    {
        public static void OpenWithDefaultApp(string pathOrUrl)
        {
            try
            {
                // UseShellExecute lets the shell pick the program from the file type or URL
                // scheme.
                Process.Start(new ProcessStartInfo(pathOrUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not open " + pathOrUrl + ": " + ex.Message, MessageCategory.Error);
            }
        }
    }
}
