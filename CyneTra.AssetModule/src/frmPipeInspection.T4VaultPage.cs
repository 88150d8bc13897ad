/*
 * Turns one page of dynamically parsed inspection entries into Inspection and Condition records,
 * which are appended to lists the caller supplies. Inspection and condition IDs carry on from the
 * counts passed in. The highest IDs handed out come back through the out parameters, so a caller
 * can keep numbering across calls. Each entry's properties fill the inspection's fields, the first
 * media URL becomes its video name, and each nested condition gets its own ID linked to that
 * inspection. An entry that fails to read produces an error message, and the loop moves on to the
 * next entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Utl;
using CsvHelper;
using NetTopologySuite.Operation.Union;
using System.IO.Compression;
using CyneTra.Application;
using System.Net.Http;
using System.Net.Http.Headers;
using CyneTra.Core;
using Newtonsoft.Json;
using CyneTra.Core.Common;
using ArcGIS.Core.Data;
using DevExpress.XtraEditors.Internal;
using static System.Windows.Forms.LinkLabel;
using static System.Net.WebRequestMethods;
using ArcGIS.Core.Data.PluginDatastore;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        /// <summary>
        /// Returns false only when entries is null. Otherwise it returns true, even if some entries
        /// failed, and the out parameters hold the last IDs assigned.
        /// </summary>
        private bool ImportT4VaultPage(dynamic entries, List<Inspection> pInspections, List<Condition> pConditions, long nInspCount,
                                   long nConditionCount, out long nMaxInspID, out long nMaxConditionID)
        {
            // Both out parameters are set before the null check, because C# requires them assigned
            // on every return path. With null entries the caller gets its own counts back
            // unchanged.
            nMaxInspID = nInspCount;
            nMaxConditionID = nConditionCount;

            if (entries == null)
                return false;

            foreach (var entry in entries)
            {
                // The ID is advanced before the try, so an entry that throws still uses up a
                // number. For example, with nInspCount 10 and three entries where the second
                // fails, the stored inspections get IDs 11 and 13, and nMaxInspID comes back as
                // 13.
                nMaxInspID++;
                Inspection inspection = new Inspection();
                inspection.InspectionID = nMaxInspID;
                // The id is read outside the try so the catch block can name the failing entry in
                // its message.
                string sID = entry.id;

                try
                {
                    var sProperties = entry.properties;
                    // Numeric fields pass the member's Value to the StringHandling conversion
                    // helpers. Text fields are assigned straight from the dynamic member and rely
                    // on runtime conversion to the property's type.
                    inspection.Sheet_Number = StringHandling.DBObj2Int(sProperties.pacp_sheet_number.Value);
                    inspection.Drainage_Area = sProperties.pacp_drainage_area;
                    // The date is only assigned when a value is present. Otherwise Date keeps
                    // whatever default the new Inspection holds.
                    if (sProperties.pacp_inspection_date.Value != null)
                        inspection.Date = sProperties.pacp_inspection_date;

                    inspection.Location_Details = sProperties.pacp_location_details;
                    inspection.Location_Code = sProperties.pacp_location_code;
                    inspection.Height = StringHandling.DBObj2Dbl(sProperties.pacp_height.Value);
                    inspection.Customer = sProperties.pacp_customer;
                    inspection.Purpose = sProperties.pacp_purpose;
                    inspection.Down_Grade_to_Invert = StringHandling.DBObj2Dbl(sProperties.pacp_down_grade_to_invert.Value);
                    inspection.IsImperial = sProperties.pacp_is_imperial;
                    inspection.Additional_Info = sProperties.pacp_additional_info;
                    inspection.Weather = sProperties.pacp_weather;
                    inspection.Reverse_Setup = StringHandling.DBObj2Int(sProperties.pacp_reverse_setup.Value);
                    inspection.Down_Rim_to_Invert = StringHandling.DBObj2Dbl(sProperties.pacp_down_rim_to_invert.Value);
                    inspection.Up_Rim_to_Grade = StringHandling.DBObj2Dbl(sProperties.pacp_up_rim_to_grade.Value);
                    inspection.Up_Rim_to_Invert = StringHandling.DBObj2Dbl(sProperties.pacp_up_rim_to_invert.Value);
                    inspection.Lining_Method = sProperties.pacp_lining_method;
                    inspection.Pipe_Segment_Reference = sProperties.pacp_pipe_segment_reference;
                    inspection.Total_Length = StringHandling.DBObj2Dbl(sProperties.pacp_total_length.Value);
                    inspection.Pipe_Joint_Length = StringHandling.DBObj2Dbl(sProperties.pacp_pipe_joint_length.Value);
                    inspection.Pre_Cleaning = sProperties.pacp_pre_cleaning;
                    inspection.Width = StringHandling.DBObj2Dbl(sProperties.pacp_width.Value);
                    // The source's year_constructed fills Year_Laid, and pipe_use below fills
                    // Sewer_Use, so source and target names do not line up one to one.
                    inspection.Year_Laid = StringHandling.DBObj2Int(sProperties.pacp_year_constructed.Value);
                    inspection.Downstream_MH = sProperties.pacp_downstream_mh;
                    inspection.Sewer_Use = sProperties.pacp_pipe_use;
                    inspection.Year_Renewed = StringHandling.DBObj2Int(sProperties.pacp_year_renewed.Value);
                    inspection.Surveyed_By = sProperties.pacp_surveyed_by;
                    inspection.Up_Grade_to_Invert = StringHandling.DBObj2Dbl(sProperties.pacp_up_grade_to_invert.Value);
                    inspection.Shape = sProperties.pacp_shape;
                    inspection.Down_Rim_to_Grade = StringHandling.DBObj2Dbl(sProperties.pacp_down_rim_to_grade.Value);
                    inspection.Length_Surveyed = StringHandling.DBObj2Dbl(sProperties.pacp_length_surveyed.Value);
                    inspection.Certificate_Number = sProperties.pacp_certificate_number;
                    inspection.WorkOrder = sProperties.pacp_work_order;
                    inspection.Project = sProperties.pacp_project;
                    inspection.City = sProperties.pacp_city;
                    inspection.Media_Label = sProperties.pacp_media_label;
                    inspection.Direction = sProperties.pacp_direction;
                    inspection.Owner = sProperties.pacp_owner;
                    inspection.Material = sProperties.pacp_material;
                    inspection.GPS_Accuracy = sProperties.pacp_gps_accuracy;
                    inspection.Street = sProperties.pacp_street;
                    inspection.Flow_Control = sProperties.pacp_flow_control;
                    // This follows the same rule as the inspection date: a null cleaned date
                    // leaves Date_Cleaned at its default.
                    if (sProperties.pacp_date_cleaned.Value != null)
                        inspection.Date_Cleaned = sProperties.pacp_date_cleaned;
                    inspection.PressureValue = StringHandling.DBObj2Dbl(sProperties.pacp_pressure_value.Value);
                    inspection.Upstream_MH = sProperties.pacp_upstream_mh;
                    inspection.PO_Number = sProperties.pacp_po_number;

                    // Only the first media item's presigned_url is kept. A missing or empty medias
                    // collection leaves VideoName unset.
                    if (entry.medias != null)
                    {
                        var oMedias = entry.medias;
                        if (oMedias.Count > 0)
                            inspection.VideoName = oMedias[0].presigned_url;
                    }

                    // The inspection is added before its conditions are read. If a condition
                    // throws, the inspection stays in the list with only the conditions read
                    // before the failure.
                    pInspections.Add(inspection);

                    if (entry.conditions != null)
                    {
                        var oConditions = entry.conditions;
                        if (oConditions != null)
                        {
                            foreach (var condition in oConditions)
                            {
                                // Condition IDs run on across every inspection in the page rather
                                // than restarting per inspection. For example, with
                                // nConditionCount 100, a first inspection with two conditions gets
                                // 101 and 102, and the next inspection's first condition gets 103.
                                nMaxConditionID++;
                                Condition pCondition = new Condition();
                                // The link to the parent uses the inspection ID assigned above.
                                // Both lists therefore have to be saved together for the
                                // relationship to hold.
                                pCondition.InspectionID = inspection.InspectionID;
                                pCondition.ConditionID = nMaxConditionID;
                                pCondition.Clock_At_From = StringHandling.DBObj2Dbl(condition.pacp_condition_clock_at_from.Value);
                                pCondition.Clock_To = StringHandling.DBObj2Dbl(condition.pacp_condition_clock_to.Value);
                                pCondition.Continuous = condition.pacp_condition_continuous;
                                pCondition.Counter = StringHandling.DBObj2Int(condition.pacp_condition_counter.Value);
                                pCondition.Distance = StringHandling.DBObj2Dbl(condition.pacp_condition_distance.Value);
                                pCondition.Joint = condition.pacp_condition_joint;
                                pCondition.PACP_Code = condition.pacp_condition_pacp_code;
                                pCondition.Remarks = condition.pacp_condition_remarks;
                                pCondition.Value_1st_Dimension = StringHandling.DBObj2Dbl(condition.pacp_condition_value_1st_dimension.Value);
                                pCondition.Value_2nd_Dimension = StringHandling.DBObj2Dbl(condition.pacp_condition_value_2nd_dimension.Value);
                                pCondition.Value_Percent = StringHandling.DBObj2Dbl(condition.pacp_condition_value_percent.Value);
                                pCondition.VCR_Time = condition.pacp_condition_vcr_time;
                                pConditions.Add(pCondition);
                            }
                        }
                    }
                }
                catch (Exception exe)
                {
                    // A failure is reported per entry with its id and the exception text, and no
                    // exception reaches the caller. Counters already advanced for the failed entry
                    // are not rolled back.
                    ServiceModule.ShowMsg($"Could not read inspection '{sID}'. {exe.Message}", MessageCategory.Error, null);
                }
            }
            // Reaching this point always yields true, so the return value alone does not show
            // whether any entries were skipped.
            return true;
        }
    }
}
