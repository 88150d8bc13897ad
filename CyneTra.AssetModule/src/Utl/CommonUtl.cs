/*
 * Holds static helpers for the asset module: a confirmation prompt owned by the main WPF window,
 * DBF import into an information table, launchers for the batch import and the INP and CSV export
 * forms, and copying of an information-table record under a new ID. The DBF import runs in two
 * stages. It first adds new field definitions to the table's TableInfo, then loads each row, keyed
 * by its ID column, into ElmInfos. The duplicate overloads chain: the asset-type overload resolves
 * the table through the asset and model services and hands the copy to the table overload. Record
 * pairs old and new IDs and turns a list of them into a lookup.
 */
using ArcGIS.Core.Data.Analyst3D;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using FieldInfo = CyneTra.Core.Info.FieldInfo;

namespace CyneTra.AssetModule.Utl
{
    public class CommonUtl
    {
        /// <summary>
        /// get confirmation
        /// </summary>
        /// <param name="pConfirmInfo">confirmation info</param>
        /// <returns>confirmation</returns>
        public static ConfirmResult GetConfirmation(ConfirmationInfo pConfirmInfo)
        {
            frmConfirmation frm = new frmConfirmation();
            // If the form cannot initialise, the dialog is never shown and not_come is returned,
            // which differs from the Cancel returned for a dialog closed without a choice.
            if (frm.Init(pConfirmInfo) == false) return ConfirmResult.not_come;

            // Dispatcher.Invoke runs the dialog on the WPF UI thread and blocks until it closes,
            // so the fields read after this call hold the final choice.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Window mainWindow = System.Windows.Application.Current.MainWindow;
                // The helper yields the native handle of the WPF main window, so the WinForms
                // dialog can be owned by it and stay above it.
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(mainWindow);

                // Activating on Shown brings the dialog to the front once it is visible.
                frm.Shown += (s, e) => frm.Activate();
                frm.ShowDialog(new Win32Window(helper.Handle));
            });
            // A dialog closed without a choice counts as Cancel, as callers stop only on Cancel.
            if (frm.m_bOK == false || frm.m_pConfirmInfo == null) return ConfirmResult.Cancel;

            return frm.m_pConfirmInfo.ConfirmResult;
        }

        #region import/export

        /// <summary>
        /// import dbf files of information tables
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="nAssetType"></param>
        /// <param name="pInfoTable"></param>
        /// <param name="sDBFFile">dbf file</param>
        /// <param name="bImportFields"></param>
        /// <param name="bImportRecords"></param>
        /// <returns></returns>
        public static bool ImportDBFInfoTable(bool bIsWater, int nAssetType, InfoTable pInfoTable, string sDBFFile,
            bool bImportFields = true, bool bImportRecords = true)
        {
            // An empty path fails silently, while a missing file is reported to the user.
            if (string.IsNullOrEmpty(sDBFFile)) return false;
            if (File.Exists(sDBFFile) == false)
            {
                CyneTra.Application.ServiceModule.ShowMsg(sDBFFile + " does not exist.", MessageCategory.Error);
                return false;
            }

            //import dbf files
            string sError = "";
            // On failure ReadDbf returns null and leaves its message in sError, which is shown as
            // is.
            DataTable pTable = DBFUtl.ReadDbf(sDBFFile, ref sError);
            if (pTable == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg(sError, MessageCategory.Error);
                return false;
            }
            // A table with no columns fails without a message.
            if (pTable.Columns == null || pTable.Columns.Count < 1) return false;
            //the dbf table does not contain a field 'ID'
            if (pTable.Columns.Contains("ID") == false)
            {
                CyneTra.Application.ServiceModule.ShowMsg("The DBF table does not contain an ID field.", MessageCategory.Error);
                return false;
            }

            //reset udf information
            if (pInfoTable.TableInfo == null) pInfoTable.TableInfo = new TableInfo();
            // Both containers must exist before AddField and the record loop below use them.
            if (pInfoTable.TableInfo.Fields == null) pInfoTable.TableInfo.Fields = new List<FieldInfo>();
            //import new field(s) from the dbf file
            if (bImportFields)
            {
                // A fresh asset object of this type is used only to list its property names, so
                // UDF columns cannot shadow built-in attributes; if it is null, no name check is
                // made.
                object pCurAsset = ModelWrapper.GetNewAssetObject(bIsWater, nAssetType);
                IEnumerable<PropertyInfo> pCaseInfoMembers = null;
                if (pCurAsset != null)
                {
                    pCaseInfoMembers = pCurAsset.GetType().GetProperties();
                }
                foreach (DataColumn pDataColumn in pTable.Columns)
                {
                    string sFieldName = pDataColumn.ColumnName;
                    Type pADODataType = pDataColumn.DataType;
                    //use reserved field name
                    if (sFieldName == "ID" || sFieldName == "DESCRIPT" || sFieldName == "ELEVATION") continue;
                    //existed field name
                    if (pCaseInfoMembers != null && pCaseInfoMembers.Any(p => p.Name.ToUpper() == sFieldName.ToUpper()))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Field name '" + sFieldName + "' has existed.", MessageCategory.Error);
                        continue;
                    }
                    pInfoTable.TableInfo.AddField(sFieldName, pADODataType);
                }
            }
            //import udf data
            if (bImportRecords)
            {
                // Records merge into any existing ElmInfos instead of replacing them.
                if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
                int nCount = pTable.Rows.Count;
                List<FieldInfo> pFieldInfos = pInfoTable.TableInfo.Fields;
                for (int i = 0; i < nCount; i++)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    // Rows with an empty ID cannot be keyed and are dropped.
                    if (string.IsNullOrEmpty(sID)) continue;
                    //reset element info
                    if (!pInfoTable.ElmInfos.ContainsKey(sID)) pInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pInfoTable.ElmInfos[sID] == null) pInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pInfoTable.ElmInfos[sID].ElmInfo == null) pInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();
                    // Fields come from the whole TableInfo, including ones defined earlier or
                    // skipped above, so with bImportFields false only already-defined fields are
                    // loaded.
                    foreach (FieldInfo pFieldInfo in pFieldInfos)
                    {
                        //this dbf table may not contains all UDF fields
                        if (pTable.Columns.Contains(pFieldInfo.Name) == false) continue;
                        // The raw cell value is stored, so an empty DBF cell may arrive as DBNull
                        // rather than null.
                        pInfoTable.ElmInfos[sID].ElmInfo[pFieldInfo.Name] = pRow[pFieldInfo.Name];
                    }
                }
            }
            return true;
        }

        #endregion

        #region batch import/export

        /// <summary>
        /// No licence check is made here, unlike the INP export.
        /// </summary>
        public static void LaunchBatchInfoTableImport()
        {
            frmBatchImportInforTables frm = new frmBatchImportInforTables();
            if (frm.Init() == false) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// launch the INP file exporting form
        /// </summary>
        public static void LaunchINPFileExport()
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // The licence needed depends on whether the registration is a water or a sewer model.
            if (pRegInfo.IsWater())
            {
                if (AssetModule.IsWaterLicenseEligible() == false)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Error);
                    return;
                }
            }
            else
            {
                if (AssetModule.IsSewerLicenseEligible() == false)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Error);
                    return;
                }
            }
            frmExportINPFile frm = new frmExportINPFile();
            // The form is shown only if it initialises for the same model kind that was checked.
            if (frm.Init(pRegInfo.IsWater()) == false) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// launch the CSV file exporting form
        /// </summary>
        public static void LaunchCSVFileExport()
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // The registration info is passed to the form as is and is not checked here.
            frmExportCSVFiles frm = new frmExportCSVFiles();
            if (frm.Init(pRegInfo) == false) return;
            frm.ShowDialog();
        }

        #endregion

        #region duplicate information table

        /// <summary>
        /// duplicate information table record with a new ID
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="nAssetType"></param>
        /// <param name="sOriginalID"></param>
        /// <param name="sNewID"></param>
        public static void DuplicateInfoTableRecord(bool bIsWater, int nAssetType, string sOriginalID, string sNewID)
        {
            // Nothing happens for empty IDs or identical IDs, since copying onto itself would gain
            // nothing.
            if (string.IsNullOrEmpty(sOriginalID) || string.IsNullOrEmpty(sNewID)) return;
            if (sOriginalID == sNewID) return;
            var svc = CyneTra.Application.AssetService.GetInstance();
            if (svc == null) return;
            var reg = svc.AssetRegInfo;
            if (reg == null) return;
            // The table is looked up only when information tables are enabled; otherwise nothing
            // is copied.
            var table = reg.InforTableEnable ? CyneTra.Application.ModelService.GetInstance()?.GetInfoTable(nAssetType) : null;
            if (table == null) return;
            DuplicateInfoTableRecord(table, sOriginalID, sNewID);
        }

        /// <summary>
        /// duplicate information table record with a new ID
        /// </summary>
        /// <param name="infoTable"></param>
        /// <param name="sOriginalID"></param>
        /// <param name="sNewID"></param>
        public static void DuplicateInfoTableRecord(InfoTable infoTable, string sOriginalID, string sNewID)
        {
            if (infoTable == null) return;
            if (string.IsNullOrEmpty(sOriginalID) || string.IsNullOrEmpty(sNewID)) return;
            if (sOriginalID == sNewID) return;
            // The original ID must map to a non-null entry; otherwise the table is left unchanged.
            if (!(infoTable.ElmInfos != null &&
                  infoTable.ElmInfos.ContainsKey(sOriginalID) && 
                  infoTable.ElmInfos.TryGetValue(sOriginalID, out ElementInfo oldInfo)) || 
                oldInfo == null) return;
            // Any entry already under the new ID is replaced; the attribute dictionary is copied,
            // so adding or replacing keys on one record leaves the other intact, while the values
            // themselves are shared.
            infoTable.ElmInfos[sNewID] = new ElementInfo
            {
                ElmInfo = oldInfo.ElmInfo == null ? null : new Dictionary<string, object>(oldInfo.ElmInfo)
            };
        }

        #endregion
    }

    /// <summary>
    /// replicate a table row
    /// </summary>
    public class Record
    {
        //serial number
        [ReadOnly(true)]
        public long No { get; set; }
        //ID in original table
        public string OriginalID { get; set; }
        //ID in new table
        public string NewID { get; set; }

        //convert list<Record> to dict of<string(ID in Original), string (new ID)> 
        public static Dictionary<string, string> GetDictionary(List<Record> pList)
        {
            // An empty or null list yields an empty dictionary.
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (pList != null)
            {
                foreach (Record item in pList)
                {
                    // Pairs missing either ID are skipped.
                    if (string.IsNullOrEmpty(item.OriginalID) || string.IsNullOrEmpty(item.NewID)) continue;

                    // Indexer assignment keeps the last pair for a repeated OriginalID, so rows
                    // (A→B) then (A→C) give A→C.
                    result[item.OriginalID] = item.NewID;
                }
            }

            return result;
        }
    }
}
