/*
 * Reads PACP inspection data from an Access database file through OLE DB and checks the inspection
 * header fields against a pipe layer in the active map. OpenPACPDB opens the file, resolves table
 * names with GetPACPTableNames, loads each table whole into a DataTable and converts the tables
 * into inspection, condition and media lists, copying video details onto matching inspections.
 * QCInspectionsAsync takes such an inspection list and reads the pipe layer's field mapping from
 * the asset service. On the ArcGIS worker thread it finds each inspection's pipe by its upstream
 * and downstream manhole IDs and stores the pipe ID on the inspection. It returns a text report
 * that lists the empty or invalid fields and a header accuracy level for each inspection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.UtilityNetwork;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public class InspectionModule
    {
        /// <summary>
        /// Returns true only when the database opens and both the inspections and conditions tables
        /// are read, and only then fills the out lists. Every failure shows a message and returns
        /// false, leaving both lists null.
        /// </summary>
        public static bool OpenPACPDB(string sPACPPath, out List<Inspection> pInspectionList, out List<Condition> pConditionList)
        {
            pInspectionList = null;
            pConditionList = null;

            if (!File.Exists(sPACPPath))
            {
                ServiceModule.ShowMsg("PACP DB doesn't exist.", MessageCategory.Error, null);
                return false;
            }

            // The ACE OLE DB 12.0 provider reads Access database files, so the path is placed
            // straight into the Data Source part of the connection string.
            String sConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + sPACPPath;

            //Create OleDB Connection
            OleDbConnection dbCon = new OleDbConnection();
            dbCon.ConnectionString = sConnectionString;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Open database
                dbCon.Open();

                string sInspectionTable = "";
                string sConditionTable = "";
                string sMediaInspTable = "";
                // Table names are read from the schema because a database may use either the plain
                // names or the PACP_-prefixed ones. A missing media table is allowed, but the
                // other two are required.
                if (!GetPACPTableNames(dbCon, out sInspectionTable, out sConditionTable, out sMediaInspTable))
                {
                    ServiceModule.ShowMsg("Could not read db schema.", MessageCategory.Error, null);
                    return false;
                }

                if (String.IsNullOrEmpty(sInspectionTable))
                {
                    ServiceModule.ShowMsg("Could not find inspections table.", MessageCategory.Error, null);
                    return false;
                }

                if (String.IsNullOrEmpty(sConditionTable))
                {
                    ServiceModule.ShowMsg("Could not find conditions table.", MessageCategory.Error, null);
                    return false;
                }               

                // The table name comes from the schema scan, not from user input, and every column
                // is selected so the list conversion can map whatever columns exist.
                OleDbDataAdapter da = new OleDbDataAdapter("Select * from " + sInspectionTable, dbCon);
                DataTable dt = new DataTable();
                da.Fill(dt);

                List<Inspection> pInspections = Inspection.GetInspectionList(dt);

                da = new OleDbDataAdapter("Select * from " + sConditionTable, dbCon);
                dt = new DataTable();
                da.Fill(dt);

                List<Condition> pConditions = dt.ToList<Condition>();

                List<InspectionMedia> pMedias = null;

                // When there is no media table, pMedias stays null and the video step below is
                // skipped, so the inspections keep the video values they were built with.
                if (!String.IsNullOrEmpty(sMediaInspTable))
                {
                    da = new OleDbDataAdapter("Select * from " + sMediaInspTable, dbCon);
                    dt = new DataTable();
                    da.Fill(dt);

                    pMedias = dt.ToList<InspectionMedia>();

                }

                if (pMedias!= null && pInspections != null)
                {
                    foreach (Inspection item in pInspections)
                    {
                        // Only the first media row with the same inspection ID is used. Any later
                        // rows for that inspection are ignored.
                        InspectionMedia pFound = pMedias.FirstOrDefault(x => x.InspectionID == item.InspectionID);
                        if (pFound != null)
                        {
                            item.VideoName = pFound.Video_Name;
                            item.VideoLocation = pFound.Video_Location;
                        }
                    }
                }

                // The out lists are assigned only after every read has succeeded, so a caller
                // never gets a partial result together with true.
                pInspectionList = pInspections;
                pConditionList = pConditions;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
                return false;
            }
            finally
            {
                // The finally block disposes the connection on every path, including the early
                // returns inside the try block and the catch.
                dbCon.Dispose();
            }
            
            Cursor.Current = Cursors.Default;
            return true;
        }
        
        /// <summary>
        /// Returns false only when the schema table is null or an exception is raised. It returns
        /// true even if no names match, so the caller has to check each name for an empty value.
        /// </summary>
        private static bool GetPACPTableNames(OleDbConnection dbCon, out string sInspectionTable, out string sConditionTable, out string sMediaInspTable)
        {
            sInspectionTable = "";
            sConditionTable = "";
            sMediaInspTable = "";

            try
            {
                // The restriction array maps to catalog, schema, table name and table type.
                // Restricting the type to "TABLE" keeps only user tables, so views and system
                // tables are left out.
                DataTable dtSchema = dbCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                if (dtSchema == null)
                    return false;

                foreach (DataRow row in dtSchema.Rows.OfType<DataRow>())
                {
                    // Column index 2 of the OLE DB Tables schema rowset is TABLE_NAME.
                    String sTableName = row.ItemArray[2].ToString();

                    if (String.IsNullOrEmpty(sTableName))
                        continue;

                    // Names are upper-cased so the match ignores case, and the upper-cased form is
                    // what gets returned. Access treats table names without regard to case, so
                    // this form still works in the queries. If both the plain and the prefixed
                    // table exist, whichever comes later in the schema rows wins.
                    sTableName = sTableName.ToUpper();

                    if (sTableName == "INSPECTIONS" || sTableName== "PACP_INSPECTIONS")
                        sInspectionTable = sTableName;
                    else if (sTableName == "CONDITIONS" || sTableName == "PACP_CONDITIONS")
                        sConditionTable = sTableName;
                    else if(sTableName == "MEDIA_INSPECTIONS" || sTableName == "PACP_MEDIA_INSPECTIONS")
                        sMediaInspTable = sTableName;
                }

            }
            catch (Exception)
            {
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Changes each inspection it checks by setting PipeID when the pipe is found and
        /// HeaderAccuracyLevel when both manholes are present. If any part of the layer mapping is
        /// missing or the layer is not in the map, it shows a warning and returns an empty string.
        /// </summary>
        public static async Task<string> QCInspectionsAsync(List<Inspection> pInspections)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;                       
            string sMessage = "";

            String sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;

            if (String.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Could not find asset data.", MessageCategory.Warning, null);
                return sMessage;
            }

            String sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;

            if (String.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning, null);
                return sMessage;
            }

            String sFromField = pAssetReginfo.GetPipeLayerMappingInfo().FromIDField;

            if (String.IsNullOrEmpty(sFromField))
            {
                ServiceModule.ShowMsg("Could not find from node ID field.", MessageCategory.Warning, null);
                return sMessage;
            }

            String sToField = pAssetReginfo.GetPipeLayerMappingInfo().ToIDField;

            if (String.IsNullOrEmpty(sToField))
            {
                ServiceModule.ShowMsg("Could not find to node ID field.", MessageCategory.Warning, null);
                return sMessage;
            }

            // FindLayers with true also searches inside group layers. The first feature layer with
            // the mapped name is used.
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();

            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Warning, null);
                return sMessage;
            }

            TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);

            // Field lookups and row searches run inside QueuedTask.Run, the ArcGIS worker thread.
            // If a mapped field is missing from the layer, the lambda returns before the loop
            // starts, so the method returns the still-empty report.
            await QueuedTask.Run( async() =>
            {                
                int nAssetIDField = pAssetDefinition.FindField(sIDField);

                if (nAssetIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.Error, null);
                    return;
                }

                int nFromIDField = pAssetDefinition.FindField(sFromField);

                if (nFromIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find upstream node ID field '" + sFromField + "' in asset layer.", MessageCategory.Error, null);
                    return;
                }

                int nToIDField = pAssetDefinition.FindField(sToField);

                if (nToIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find downstream node ID field '" + sToField + "' in asset layer.", MessageCategory.Error, null);
                    return;
                }

                foreach (Inspection item in pInspections)
                {
                    bool bValid = true;

                    int nErrorCount = 0;

                    // This adds a newline before each inspection after the first. Because a fully
                    // checked inspection ends with its own "\n", the blocks end up separated by a
                    // blank line.
                    if (sMessage != "")
                        sMessage += "\n";

                    sMessage += "Inspection ID: " + item.InspectionID.ToString();

                    //From node
                    if (String.IsNullOrEmpty(item.Upstream_MH))
                    {
                        sMessage += "\nUpstream_MH: Upstream manhole is empty.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //To node
                    if (String.IsNullOrEmpty(item.Downstream_MH))
                    {
                        sMessage += "\nDownstream_MH: Downstream_MH manhole is empty.";
                        nErrorCount++;
                        bValid = false;
                    }

                    // When either manhole ID is empty, the pipe lookup and the remaining checks
                    // are skipped. In that case no accuracy level is set and the report block ends
                    // after the manhole messages.
                    if (!bValid)
                        continue;

                    //Pipe Id
                    RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer, sFromField + "='" + item.Upstream_MH.Replace("'", "''") + "' and " + sToField + "='" + item.Downstream_MH.Replace("'", "''") + "'", "");

                    // A pipe that cannot be found counts as two errors, one against each manhole
                    // field. When several pipes match, only the first row the cursor returns is
                    // used.
                    if (pAssetCursor == null || !pAssetCursor.MoveNext())
                    {
                        sMessage += "\nUpstream_MH: Could not locate inspected pipe.";
                        nErrorCount++;

                        sMessage += "\nDownstream_MH: Could not locate inspected pipe.";
                        nErrorCount++;

                        bValid = false;
                    }
                    else
                    {
                        Row pRow = pAssetCursor.Current;
                        string sPipeId = (string)pRow[nAssetIDField];
                        item.PipeID = sPipeId;
                    }

                    //Surveyor
                    if (String.IsNullOrEmpty(item.Surveyed_By))
                    {
                        sMessage += "\nSurveyed_By: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Certificate Number
                    if (String.IsNullOrEmpty(item.Certificate_Number))
                    {
                        sMessage += "\nCertificate_Number: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Direction
                    if (String.IsNullOrEmpty(item.Direction))
                    {
                        sMessage += "\nDirection: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Street
                    if (String.IsNullOrEmpty(item.Street))
                    {
                        sMessage += "\nStreet: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Height
                    if (item.Height <= 0)
                    {
                        sMessage += "\nHeight: invalid value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Shape
                    if (String.IsNullOrEmpty(item.Shape))
                    {
                        sMessage += "\nShape: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    //Material
                    if (String.IsNullOrEmpty(item.Material))
                    {
                        sMessage += "\nMaterial: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    // The error count is taken from 32. For example, 3 errors give (32 - 3) / 32 =
                    // 0.90625. The most errors this code can count is 9 (2 for the pipe plus 7
                    // field checks), which gives 23 / 32 = 0.71875.
                    item.HeaderAccuracyLevel = (32 - (double)nErrorCount) / 32;

                    if (bValid)
                    {
                        sMessage += "\nNo errors on header data have been found.";
                    }

                    // The level is multiplied by 100 and written with the default ToString, so
                    // 0.90625 appears as "90.625%" without rounding.
                    sMessage += "\nInspection header accuracy level: " + (item.HeaderAccuracyLevel * 100).ToString() + "%";
                    sMessage += "\n";
                }

            }, TaskCreationOptions.None);

            return sMessage;
        }
    }
}
