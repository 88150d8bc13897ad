/*
 * Copies attribute values into an ArcGIS RowBuffer. One method takes a per-asset dictionary of
 * values keyed by field name and writes each field listed in the table info that the buffer has,
 * writing null where no value exists. The other clears the inflow-related fields, refills them
 * from an Inflow object and sets a HasInflows flag. Both look up every field with FindField and
 * skip any the buffer lacks.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using System.Collections.Generic;
using CyneTra.Core.Info;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using Newtonsoft.Json;
using CyneTra.Editor;
using System.Windows.Forms;
using ArcGIS.Core.Internal.CIM;
using CyneTra.Editor.SWMM;
using Microsoft.VisualBasic;
using DevExpress.XtraWizard;
using System.Text.Json;
using ArcGIS.Desktop.Core;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using ArcGIS.Core.CIM;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        public static void UpdateInfoTableFields(string sAssetID, Dictionary<string, ElementInfo> pElmInfos,
            TableInfo pTableInfo, RowBuffer rowBuffer)
        {
            // A null dictionary returns before any field is touched, so the buffer keeps its
            // existing values. An unknown asset ID instead nulls every matched field.
            if (pElmInfos == null)
                return;

            Dictionary<string, dynamic> dic = null;

            // When the asset ID is absent, dic stays null and every field found below is written
            // as null.
            if (pElmInfos.ContainsKey(sAssetID)) dic = pElmInfos[sAssetID].ElmInfo;
            foreach (var fld in pTableInfo.Fields)
            {
                int idx = rowBuffer.FindField(fld.Name);
                // A table field the buffer doesn't have is skipped.
                if (idx < 0) continue;

                if (dic != null && dic.ContainsKey(fld.Name))
                {
                    // If the assignment throws, the field is set to null instead, so one bad value
                    // doesn't stop the remaining fields from being written.
                    try
                    {
                        //值为空时，就写null 20231113
                        if (dic[fld.Name] == null) { rowBuffer[idx] = null; } 
                        else rowBuffer[idx] = dic[fld.Name];
                    }
                    catch { rowBuffer[idx] = null;} 
                }
                else
                {
                    rowBuffer[idx] = null;
                }
            }

        }

        /// <summary>
        /// Clears every inflow field first so that a missing section leaves nulls, not values
        /// already in the buffer.
        /// </summary>
        private static void UpdateInflowFields(Inflow pInflows, RowBuffer rowBuffer)
        {
            bool bHasInflow = false;

            //Direct inflow
            if (rowBuffer.FindField("Base") >= 0) rowBuffer["Base"] = null;
            if (rowBuffer.FindField("Tseries") >= 0) rowBuffer["Tseries"] = null;
            if (rowBuffer.FindField("Sfactor") >= 0) rowBuffer["Sfactor"] = null;
            //Dry weather inflow
            if (rowBuffer.FindField("DWF") >= 0) rowBuffer["DWF"] = null;
            if (rowBuffer.FindField("Pat1") >= 0) rowBuffer["Pat1"] = null;
            if (rowBuffer.FindField("Pat2") >= 0) rowBuffer["Pat2"] = null;
            if (rowBuffer.FindField("Pat3") >= 0) rowBuffer["Pat3"] = null;
            if (rowBuffer.FindField("Pat4") >= 0) rowBuffer["Pat4"] = null;
            //RDII Inflow
            if (rowBuffer.FindField("UHgroup") >= 0) rowBuffer["UHgroup"] = null;
            if (rowBuffer.FindField("SewerArea") >= 0) rowBuffer["SewerArea"] = null;

            if (pInflows != null)
            {
                //direct inflow
                if (pInflows.Inflows != null && pInflows.Inflows.Count > 0)
                {
                    // Only the first direct inflow is written. With two entries, the second one's
                    // Base, Tseries and Sfactor are ignored.
                    if (rowBuffer.FindField("Base") >= 0) rowBuffer["Base"] = pInflows.Inflows[0].Base;
                    if (rowBuffer.FindField("Tseries") >= 0) rowBuffer["Tseries"] = pInflows.Inflows[0].Tseries;
                    if (rowBuffer.FindField("Sfactor") >= 0) rowBuffer["Sfactor"] = pInflows.Inflows[0].Sfactor;
                    bHasInflow = true;
                }
                //dry weather inflow
                if (pInflows.DWFs != null && pInflows.DWFs.Count > 0)
                {
                    // The DWF field takes the Base of the first dry weather entry.
                    if (rowBuffer.FindField("DWF") >= 0) rowBuffer["DWF"] = pInflows.DWFs[0].Base;
                    if (rowBuffer.FindField("Pat1") >= 0) rowBuffer["Pat1"] = pInflows.DWFs[0].Pat1;
                    if (rowBuffer.FindField("Pat2") >= 0) rowBuffer["Pat2"] = pInflows.DWFs[0].Pat2;
                    if (rowBuffer.FindField("Pat3") >= 0) rowBuffer["Pat3"] = pInflows.DWFs[0].Pat3;
                    if (rowBuffer.FindField("Pat4") >= 0) rowBuffer["Pat4"] = pInflows.DWFs[0].Pat4;
                    bHasInflow = true;
                }
                //rdii inflow
                if (pInflows.RDII != null)
                {
                    if (rowBuffer.FindField("UHgroup") >= 0) rowBuffer["UHgroup"] = pInflows.RDII.UHgroup;
                    if (rowBuffer.FindField("SewerArea") >= 0) rowBuffer["SewerArea"] = pInflows.RDII.SewerArea;
                    bHasInflow = true;
                }
            }
            // True when any section was written. For example, an empty Inflows list plus one DWF
            // entry gives true, and a null pInflows gives false.
            int idx = rowBuffer.FindField("HasInflows");
            if (idx >= 0) rowBuffer[idx] = bHasInflow;

        }
    }
}
