/*
 * Copies an inflow definition onto a row buffer's attribute fields. The helper first blanks every
 * inflow-related field the buffer has. It then fills fields from the first Inflows entry, the
 * first DWFs entry and the RDII record, where each is present. Last, it sets a HasInflows flag
 * that tells whether any of those three sources supplied data. Each write first checks the index
 * from FindField, so fields absent from the buffer's schema are skipped.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using DevExpress.XtraCharts;
using CyneTra.AssetModule.Analysis;
using CyneTra.Editor.Model;
using CyneTra.Editor.SWMM;
using TelraTec.Model;
using ComboBoxEdit = DevExpress.XtraEditors.ComboBoxEdit;
using MessageBox = System.Windows.MessageBox;
using Project = ArcGIS.Desktop.Core.Project;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region .Private Method
        /// <summary>
        /// pInflows may be null; then every field found ends cleared and HasInflows is false.
        /// Clearing runs before filling so values from an earlier inflow don't linger when the new
        /// one lacks a section.
        /// </summary>
        private static void UpdateInflowFields(Inflow pInflows, RowBuffer rowBuffer)
        {
            // An empty Inflows or DWFs list leaves this false. A non-null RDII sets it even when
            // its members are empty.
            bool hasInflow = false;
            int nIdx = -1;

            // clear all inflow fields
            nIdx = rowBuffer.FindField("Base");
            // FindField gives a negative index when the schema lacks the field, and the write is
            // then skipped.
            if (nIdx >= 0) rowBuffer["Base"] = null;
            nIdx = rowBuffer.FindField("Tseries");
            if (nIdx >= 0) rowBuffer["Tseries"] = null;
            nIdx = rowBuffer.FindField("Sfactor");
            if (nIdx >= 0) rowBuffer["Sfactor"] = null;
            nIdx = rowBuffer.FindField("DWF");
            if (nIdx >= 0) rowBuffer["DWF"] = null;
            nIdx = rowBuffer.FindField("Pat1");
            if (nIdx >= 0) rowBuffer["Pat1"] = null;
            nIdx = rowBuffer.FindField("Pat2");
            if (nIdx >= 0) rowBuffer["Pat2"] = null;
            nIdx = rowBuffer.FindField("Pat3");
            if (nIdx >= 0) rowBuffer["Pat3"] = null;
            nIdx = rowBuffer.FindField("Pat4");
            if (nIdx >= 0) rowBuffer["Pat4"] = null;
            nIdx = rowBuffer.FindField("UHgroup");
            if (nIdx >= 0) rowBuffer["UHgroup"] = null;
            nIdx = rowBuffer.FindField("SewerArea");
            if (nIdx >= 0) rowBuffer["SewerArea"] = null;

            // check if it has a valid inflow
            if (pInflows != null)
            {
                // Only the first entry is written. With three Inflows entries, Base, Tseries and
                // Sfactor all come from index 0 and the other two are not stored.
                if (pInflows.Inflows != null && pInflows.Inflows.Count > 0)
                {
                    // Base
                    nIdx = rowBuffer.FindField("Base");
                    if (nIdx >= 0) rowBuffer["Base"] = pInflows.Inflows[0].Base;

                    // Tseries
                    nIdx = rowBuffer.FindField("Tseries");
                    if (nIdx >= 0) rowBuffer["Tseries"] = pInflows.Inflows[0].Tseries;

                    // Sfactor
                    nIdx = rowBuffer.FindField("Sfactor");
                    if (nIdx >= 0) rowBuffer["Sfactor"] = pInflows.Inflows[0].Sfactor;

                    hasInflow = true;
                }

                if (pInflows.DWFs != null && pInflows.DWFs.Count > 0)
                {
                    // DWF
                    nIdx = rowBuffer.FindField("DWF");
                    // The DWF field takes the Base of the DWFs entry, which is separate from the
                    // Base field filled from Inflows.
                    if (nIdx >= 0) rowBuffer["DWF"] = pInflows.DWFs[0].Base;

                    // Pat1
                    nIdx = rowBuffer.FindField("Pat1");
                    if (nIdx >= 0) rowBuffer["Pat1"] = pInflows.DWFs[0].Pat1;

                    // Pat2
                    nIdx = rowBuffer.FindField("Pat2");
                    if (nIdx >= 0) rowBuffer["Pat2"] = pInflows.DWFs[0].Pat2;

                    // Pat3
                    nIdx = rowBuffer.FindField("Pat3");
                    if (nIdx >= 0) rowBuffer["Pat3"] = pInflows.DWFs[0].Pat3;

                    // Pat4
                    nIdx = rowBuffer.FindField("Pat4");
                    if (nIdx >= 0) rowBuffer["Pat4"] = pInflows.DWFs[0].Pat4;

                    hasInflow = true;
                }

                // A non-null RDII marks the row as having inflows even when UHgroup and SewerArea
                // are null.
                if (pInflows.RDII != null)
                {
                    // UHgroup
                    nIdx = rowBuffer.FindField("UHgroup");
                    if (nIdx >= 0) rowBuffer["UHgroup"] = pInflows.RDII.UHgroup;

                    // SewerArea
                    nIdx = rowBuffer.FindField("SewerArea");
                    if (nIdx >= 0) rowBuffer["SewerArea"] = pInflows.RDII.SewerArea;

                    hasInflow = true;
                }
            }

            nIdx = rowBuffer.FindField("HasInflows");
            // This is written last so it reflects all three checks. When the buffer has no
            // HasInflows field, the flag is not stored.
            if (nIdx >= 0) rowBuffer["HasInflows"] = hasInflow;
        }
        #endregion
    }
}
