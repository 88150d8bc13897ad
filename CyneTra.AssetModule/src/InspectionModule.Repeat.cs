/*
 * Loads PACP inspection data from an Access database through the ACE OLE DB provider, and checks
 * inspection headers against the pipe layer in the active map. OpenPACPDB calls GetPACPTableNames
 * to find the inspection, condition and optional media tables in the schema. It reads each table
 * whole into a DataTable, maps the rows to objects, and copies video details onto matching
 * inspections. QCInspectionsAsync takes such an inspection list and resolves the pipe layer's ID,
 * from-node and to-node fields from the asset registration info. For each inspection it finds the
 * pipe by its two manholes, stores the pipe ID and an accuracy score on the inspection, and builds
 * a text report.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public class InspectionModule
    {
        /// <summary>
        /// Returns true only when every step succeeds. On any failure an error is shown and both
        /// out lists stay null, so callers must check the result before using them.
        /// </summary>
        public static bool OpenPACPDB(string sPACPPath, out List<Inspection> pInspectionList, out List<Condition> pConditionList)
        {
            pInspectionList = null;
            pConditionList = null;

            // The file must exist before a connection is tried; this gives a clearer message than
            // an OLE DB open error.
            if (!File.Exists(sPACPPath))
            {
                ServiceModule.ShowMsg("PACP DB doesn't exist.", MessageCategory.Error);
                return false;
            }

            // Open only works if the ACE 12.0 OLE DB provider is installed. Any failure there is
            // caught below and shown in a message box.
            string connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + sPACPPath;
            OleDbConnection conn = new OleDbConnection();
            conn.ConnectionString = connString;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                conn.Open();

                string sInspectionTable = "";
                string sConditionTable = "";
                string sMediaInspTable = "";
                // The helper returns false only if reading the schema fails. Tables it doesn't
                // find come back as empty names, which the next two checks report one by one. The
                // media table may be absent without error.
                if (!GetPACPTableNames(conn, out sInspectionTable, out sConditionTable, out sMediaInspTable))
                {
                    ServiceModule.ShowMsg("Could not read db schema.", MessageCategory.Error);
                    return false;
                }

                if (string.IsNullOrEmpty(sInspectionTable))
                {
                    ServiceModule.ShowMsg("Could not find inspections table.", MessageCategory.Error);
                    return false;
                }

                if (string.IsNullOrEmpty(sConditionTable))
                {
                    ServiceModule.ShowMsg("Could not find conditions table.", MessageCategory.Error);
                    return false;
                }

                // The table name comes from the database's own schema list, and each query reads
                // the entire table.
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter("Select * from " + sInspectionTable, conn);
                DataTable dtInspection = new DataTable();
                dataAdapter.Fill(dtInspection);

                // Inspection rows are built by Inspection.GetInspectionList, while conditions and
                // media use the generic ToList mapping.
                List<Inspection> pInspections = Inspection.GetInspectionList(dtInspection);

                dataAdapter = new OleDbDataAdapter("Select * from " + sConditionTable, conn);
                DataTable dtCondition = new DataTable();
                dataAdapter.Fill(dtCondition);

                List<Condition> pConditions = dtCondition.ToList<Condition>();

                // Stays null when the database has no media table, which skips the video merge
                // below.
                List<InspectionMedia> pInspectionMediaList = null;
                if (!string.IsNullOrEmpty(sMediaInspTable))
                {
                    dataAdapter = new OleDbDataAdapter("Select * from " + sMediaInspTable, conn);
                    DataTable dtInspMedia = new DataTable();
                    dataAdapter.Fill(dtInspMedia);

                    pInspectionMediaList = dtInspMedia.ToList<InspectionMedia>();
                }

                // For each inspection, the first media row with the same InspectionID supplies the
                // video name and location. Inspections without a match keep their current values.
                // Each lookup scans the whole media list.
                if (pInspectionMediaList != null && pInspections != null)
                {
                    foreach (Inspection item in pInspections)
                    {
                        InspectionMedia pfFound = pInspectionMediaList.FirstOrDefault(x => x.InspectionID == item.InspectionID);
                        if (pfFound != null)
                        {
                            item.VideoName = pfFound.Video_Name;
                            item.VideoLocation = pfFound.Video_Location;
                        }
                    }
                }

                // The out parameters are set only here, after all reads have succeeded.
                pInspectionList = pInspections;
                pConditionList = pConditions;
            }
            catch (Exception ex)
            {
                // Any exception from opening or reading the database is shown in a plain message
                // box and reported as false.
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so the connection
                // is always released.
                conn.Dispose();
            }

            Cursor.Current = Cursors.Default;

            return true;
        }

        /// <summary>
        /// Lists user tables and upper-cases each name, so matching ignores case; for example
        /// 'pacp_inspections' matches as 'PACP_INSPECTIONS'. Each role accepts a plain or a
        /// PACP_-prefixed name. If both forms exist, whichever is listed last wins. Returns false
        /// only if the schema query throws or yields null.
        /// </summary>
        private static bool GetPACPTableNames(OleDbConnection dbCon, out string sInspectionTable, out string sConditionTable, out string sMediaInspTable)
        {
            sInspectionTable = "";
            sConditionTable = "";
            sMediaInspTable = "";
            try
            {
                // The restriction array is catalog, schema, table name and table type; only the
                // type is restricted, to TABLE. Index 2 of each result row is the table name.
                var schemaTable = dbCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                if (schemaTable == null) return false;
                foreach (DataRow row in schemaTable.Rows.OfType<DataRow>())
                {
                    string sTableName = row.ItemArray[2].ToString();
                    if (string.IsNullOrEmpty(sTableName)) continue;
                    sTableName = sTableName.ToUpper();

                    if (sTableName == "INSPECTIONS" || sTableName == "PACP_INSPECTIONS") sInspectionTable = sTableName;
                    else if (sTableName == "CONDITIONS" || sTableName == "PACP_CONDITIONS") sConditionTable = sTableName;
                    else if (sTableName == "MEDIA_INSPECTIONS" || sTableName == "PACP_MEDIA_INSPECTIONS") sMediaInspTable = sTableName;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// If the pipe-layer mapping, any of its three fields, or the layer in the active map is
        /// missing, it only shows a warning and returns an empty string. A field missing from the
        /// layer definition ends the check the same way, with the report still empty.
        /// </summary>
        public static async Task<string> QCInspectionsAsync(List<Inspection> pInspections)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            string sMessage = "";

            // Each of the four mapping values must be non-empty before any layer access happens.
            string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Could not find asset data.", MessageCategory.Warning);
                return sMessage;
            }
            string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning);
                return sMessage;
            }
            string sFromField = pAssetReginfo.GetPipeLayerMappingInfo().FromIDField;
            if (string.IsNullOrEmpty(sFromField))
            {
                ServiceModule.ShowMsg("Could not find from node ID field.", MessageCategory.Warning);
                return sMessage;
            }
            string sToField = pAssetReginfo.GetPipeLayerMappingInfo().ToIDField;
            if (string.IsNullOrEmpty(sToField))
            {
                ServiceModule.ShowMsg("Could not find to node ID field.", MessageCategory.Warning);
                return sMessage;
            }

            // Relies on an active map view and takes the first feature layer whose name matches
            // the mapping.
            FeatureLayer assetlayer = MapView.Active.Map.FindLayers(sAssetLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Warning);
                return sMessage;
            }

            // The definition is fetched before the queued work so that field indexes can be
            // resolved inside it.
            var pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);

            await QueuedTask.Run(async () =>
            {
                // FindField gives a negative index for an absent field; any missing field stops
                // the check for all inspections.
                int nAssetIDField = pAssetDefinition.FindField(sIDField);
                if (nAssetIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.Error);
                    return;
                }
                int nFromIDField = pAssetDefinition.FindField(sFromField);
                if (nFromIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find upstream node ID field '" + sFromField + "' in asset layer.", MessageCategory.Error);
                    return;
                }
                int nToIDField = pAssetDefinition.FindField(sToField);
                if (nToIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find downstream node ID field '" + sToField + "' in asset layer.", MessageCategory.Error);
                    return;
                }

                // Each inspection adds a block that starts with its ID, has one line per problem
                // and ends with an accuracy line. Because every block ends with a newline and the
                // next block starts with one, blocks are separated by a blank line.
                foreach (Inspection item in pInspections)
                {
                    bool bValid = true;
                    int nErrorCount = 0;
                    if (!string.IsNullOrEmpty(sMessage)) sMessage += "\n";
                    sMessage += ("Inspection ID: " + item.InspectionID.ToString());
                    if (string.IsNullOrEmpty(item.Upstream_MH))
                    {
                        sMessage += "\nUpstream_MH: Upstream manhole is empty.";
                        nErrorCount++;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(item.Downstream_MH))
                    {
                        sMessage += "\nDownstream_MH: Downstream_MH manhole is empty.";
                        nErrorCount++;
                        bValid = false;
                    }
                    // Without both manholes no pipe search is made, so the block has no accuracy
                    // line and HeaderAccuracyLevel is not set.
                    if (!bValid) continue;

                    // Matches the pipe whose from-node is the upstream manhole and whose to-node
                    // is the downstream manhole. Single quotes in the IDs are doubled to keep them
                    // inside the SQL literals. Only the first matching row is used.
                    RowCursor pAssetCursor = await LayerWrapper.Search(assetlayer, sFromField + "='" + item.Upstream_MH.Replace("'", "''") + "' and " + sToField + "='" + item.Downstream_MH.Replace("'", "''") + "'", "");
                    // An unfound pipe counts as two errors, one for each manhole field, and leaves
                    // PipeID unchanged.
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
                        ArcGIS.Core.Data.Row pRow = pAssetCursor.Current;

                        // The ID value is cast directly to string, so the field must hold text.
                        string sPipeId = (string)pRow[nAssetIDField];
                        item.PipeID = sPipeId;
                    }

                    // The remaining header fields are checked whether or not the pipe was found,
                    // and each failure adds one line and one error.
                    if (string.IsNullOrEmpty(item.Surveyed_By))
                    {
                        sMessage += "\nSurveyed_By: empty value.";
                        nErrorCount++;
                        bValid = false;

                    }
                    if (string.IsNullOrEmpty(item.Certificate_Number))
                    {
                        sMessage += "\nCertificate_Number: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(item.Direction))
                    {
                        sMessage += "\nDirection: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(item.Street))
                    {
                        sMessage += "\nStreet: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }
                    // Height must be positive, so zero counts as invalid just like a negative
                    // value.
                    if (item.Height <= 0)
                    {
                        sMessage += "\nHeight: invalid value.";
                        nErrorCount++;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(item.Shape))
                    {
                        sMessage += "\nShape: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(item.Material))
                    {
                        sMessage += "\nMaterial: empty value.";
                        nErrorCount++;
                        bValid = false;
                    }

                    // The score starts from a fixed 32 and each error takes away one. For example,
                    // 3 errors give (32-3)/32 = 0.90625, reported as 90.625%. At most 9 errors can
                    // reach this line (2 for the pipe plus 7 fields), so the lowest score is 23/32
                    // = 0.71875.
                    double dLevel = (32 - nErrorCount) / 32.0;
                    item.HeaderAccuracyLevel = dLevel;

                    // Still true only when the pipe was found and every field check passed.
                    if (bValid)
                    {
                        sMessage += "\nNo errors on header data have been found.";
                    }
                    // Default double formatting is used, so fractional percentages show all of
                    // their decimal digits.
                    sMessage += ("\nInspection header accuracy level: " + (item.HeaderAccuracyLevel * 100).ToString() + "%");
                    sMessage += "\n";
                }
            });

            return sMessage;
        }
    }
}
