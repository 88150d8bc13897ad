/*
 * Turns an inspection XML file into Inspection records with their Condition lists in two stages.
 * ImportEUSurvey reads the file, picks a schema by searching the raw text for marker element
 * names, and returns either an EUInspection or a ZZA typed as object, so the caller tests the
 * runtime type and calls the matching ConvertInspectionData overload. Each overload walks the
 * records, assigns IDs by incrementing the maxima it was given, copies header fields, translates
 * owner and material codes through two private lookups, and builds one Condition per observation.
 * The ID counters are value parameters, so the caller cannot see their final values and must take
 * new maxima from the returned records.
 */
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace CyneTra.Core.Survey
{
    public class EUInspectionInfo
    {
        /// <summary>
        /// 导入EU检测数据
        /// </summary>
        /// <param name="sXMLFile"></param>
        /// <returns></returns>
        static public object ImportEUSurvey(string sXMLFile)
        {
            // ReadAllText loads the whole file at once; an empty file yields null rather than an
            // exception.
            string sContents = File.ReadAllText(sXMLFile);
            if(string.IsNullOrEmpty(sContents))
                return null;

            // The leading '<' matters: "<INDIRECT_..." does not contain "<DIRECT_...", so indirect
            // files skip this branch and reach the rewrite below.
            if (sContents.IndexOf("<DIRECT_OPTICAL_PIPELINE_INSPECTION>") >= 0)
            {
                //2023-01-27 调整导入EU检测数据的检测类型编码规则
                XmlSerializer xmlFormat = new XmlSerializer(typeof(EUInspection));
                using (StringReader sr = new StringReader(sContents)) {
                    return (EUInspection)xmlFormat.Deserialize(sr);
                }
            }
            else if (sContents.IndexOf("INDIRECT_OPTICAL_PIPELINE_INSPECTION") >= 0)
            {
                // 2023-11-28 上面的用法还是不对，应该是将Indirect的数据改成Direct的，
                // 因为SurveyAssessment在处理E6D格式数据的时候，会将Indirect的数据改回来Direct的数据，
                // 假如导入已经改过一次，Direct的数据就会被误判为Indirect的数据，导致有的地方对不上
                // 所以，遇到Indirect的数据，应该全量替换为Direct的数据
                //先将错误的赋值变成正确的
                string sOld1Old = "INDIRECT_OPTICAL_PIPELINE_INSPECTION";
                string sOld3Old = "INDIRECT_OPTICAL_PIPELINE_OBSERVATION";
                string sNew1Old = "DIRECT_OPTICAL_PIPELINE_INSPECTION";
                string sNew3Old = "DIRECT_OPTICAL_PIPELINE_OBSERVATION";
                // Replacing the names rewrites opening and closing tags alike, so the text
                // deserializes into the same EUInspection types as a direct file; the two
                // replacements target different suffixes and do not interfere.
                sContents = sContents.Replace(sOld1Old, sNew1Old);
                sContents = sContents.Replace(sOld3Old, sNew3Old);

                XmlSerializer xmlFormat = new XmlSerializer(typeof(EUInspection));
                using (StringReader sr = new StringReader(sContents))
                {
                    return (EUInspection)xmlFormat.Deserialize(sr);
                }
            }
            else //2022-01-10 20:10 ZZA
            {
                // Any other content is treated as a ZZA document; if its root does not match,
                // Deserialize throws an InvalidOperationException rather than returning null.
                XmlSerializer ser = new XmlSerializer(typeof(ZZA));
                using (StringReader sr = new StringReader(sContents))
                {
                    return (ZZA)ser.Deserialize(sr);
                }
            }
        }

        #region 私有函数

        /// <summary>
        /// Maps the owner code without regard to case: "a" gives "Public", "B" gives "Private", any
        /// other non-empty code gives "Unknown", and null or empty gives an empty string.
        /// </summary>
        private static string GetOwner(string sCode)
        {
            if (string.IsNullOrEmpty(sCode))
                return "";
            else
            {
                string sRet = "Unknown";
                switch (sCode.ToUpper())
                {
                    case "A":
                        sRet = "Public";
                        break;
                    case "B":
                        sRet = "Private";
                        break;
                }
                return sRet;
            }
        }

        /// <summary>
        /// Looks up a material description after upper-casing and removing every dot, so "a.g"
        /// becomes "AG" and maps to "Concrete"; unlike GetOwner, codes not in the table give an
        /// empty string.
        /// </summary>
        private static string GetMaterial(string sCode)
        {
            if (string.IsNullOrEmpty(sCode))
                return "";
            else
            {
                sCode = sCode.ToUpper();
                if(sCode.IndexOf(".")>=0)
                    sCode = sCode.Replace(".", "");

                string sRet = "";
                switch (sCode)
                {
                    case "AA":
                        sRet = "Asbestos cement";
                        break;
                    case "AB":
                        sRet = "Bitumen";
                        break;
                    case "AC":
                        sRet = "Projected fibers";
                        break;
                    case "AD":
                        sRet = "Brickwork";
                        break;
                    case "AE":
                        sRet = "Sandstone";
                        break;
                    case "AF":
                        sRet = "Cement mortar";
                        break;
                    case "AG":
                        sRet = "Concrete";
                        break;
                    case "AH":
                        sRet = "Reinforced concrete";
                        break;
                    case "AI":
                        sRet = "hotcrete";
                        break;
                    case "AJ":
                        sRet = "Concrete segments";
                        break;
                    case "AK":
                        sRet = "Fiber cement";
                        break;
                    case "AL":
                        sRet = "Fiber reinforced plastics";
                        break;
                    case "AM":
                        sRet = "Melting";
                        break;
                    case "AN":
                        sRet = "Grey font";
                        break;
                    case "AO":
                        sRet = "Ductile iron";
                        break;
                    case "AP":
                        sRet = "Steel";
                        break;
                    case "AQ":
                        sRet = "Unidentified type of iron or stee";
                        break;
                    case "AR":
                        sRet = "Masonry (bonded)";
                        break;
                    case "AS":
                        sRet = "Masonry (unbonded)";
                        break;
                    case "AT":
                        sRet = "Epoxy";
                        break;
                    case "AU":
                        sRet = "Polyester";
                        break;
                    case "AV":
                        sRet = "Polyethylene";
                        break;
                    case "AW":
                        sRet = "Polypropylene";
                        break;
                    case "AX":
                        sRet = "PVC-U";
                        break;
                    case "AY":
                        sRet = "Unidentified type of plastic";
                        break;
                    case "AZ":
                        sRet = "Unidentified material";
                        break;
                    case "Z":
                        sRet = "Other";
                        break;
                }
                return sRet;
            }
        }

        #endregion

        #region 2022-05-04 新增

        /// <summary>
        /// Converts each deserialized inspection into one Inspection whose InspectionID starts at
        /// nMaxInspectionID + 1, and each observation into a Condition whose IDs continue from
        /// nMaxConditionID + 1 across all inspections; e.g. maxima 10 and 50 with two inspections
        /// of three observations each give inspections 11 and 12 and conditions 51 to 56. Returns
        /// null, not an empty list, when there is nothing to convert.
        /// </summary>
        static public List<Inspection> ConvertInspectionData(EUInspection pData,long nMaxInspectionID, long nMaxConditionID, double rDefaultConnectionLength)
        {
            if (pData == null || pData.Pipeline == null || pData.Pipeline.DirectOpticalPipelineInspections == null || pData.Pipeline.DirectOpticalPipelineInspections.Count < 1)
                return null;

            List<Inspection> lstInspections = new List<Inspection>();

            foreach (DirectOpticalPipelineInspection item in pData.Pipeline.DirectOpticalPipelineInspections)
            {
                nMaxInspectionID++;

                Inspection rec = new Inspection();
                rec.InspectionID = nMaxInspectionID;
                if (item.FullPositioningFinding != null)
                {
                    // SourceID joins AAA, AAK, ABF and ABG with underscores, and null parts
                    // concatenate as empty strings; SourceID and the segment reference stay unset
                    // when the positioning block is missing.
                    rec.SourceID = item.FullPositioningFinding.AAA + "_" + item.AAK + "_" + item.ABF + "_" + item.ABG;
                    rec.Pipe_Segment_Reference = item.FullPositioningFinding.AAA;
                }
                
                // Only an exact, case-sensitive "B" counts as upstream and swaps the two manhole
                // fields; every other AAK value, including null, is treated as downstream.
                if (item.AAK == "B")
                {
                    rec.Direction = "Upstream";

                    if (item.FullPositioningFinding != null)
                    {
                        rec.Upstream_MH = item.FullPositioningFinding.AAF;
                        rec.Downstream_MH = item.FullPositioningFinding.AAD;
                    }
                }
                else
                {
                    rec.Direction = "Downstream";

                    if (item.FullPositioningFinding != null)
                    {
                        rec.Upstream_MH = item.FullPositioningFinding.AAD;
                        rec.Downstream_MH = item.FullPositioningFinding.AAF;
                    }
                }
                rec.Location_Details = item.AAJ;
                rec.Location_Code = item.AAL.AAL_CODE1_1;
                rec.Customer = item.AAM;
                rec.City = item.AAN;
                rec.District = item.AAO;
                rec.Drainage_Area = item.AAP;
                // Owner is translated through GetOwner, while the neighbouring header codes are
                // copied as raw strings.
                rec.Owner = GetOwner(item.AAQ);
                rec.Standard = item.ABA;
                rec.OrigCoding = item.ABB;
                if (item.ABC != null)
                    rec.LongitudinalRefPoint = item.ABC.ABC_CODE1_1;
                rec.Method = item.ABE;
                rec.Date = StringHandling.StrToDate(item.ABF);
                rec.Time = StringHandling.StrToTime(item.ABG);
                if (item.ABH != null)
                    rec.Surveyed_By = item.ABH.GetName();
                if (item.ABI != null)
                    rec.Certificate_Number = item.ABI.GetCertificateNumber();
                rec.Reviewer = item.ABJ;
                // Text1, Text2 and Text3 start as empty strings so they are not null when the
                // matching element is absent.
                rec.Text1 = "";
                if (item.ABK != null)
                {
                    rec.ImageFormat =  item.ABK.ABK_CODE1_1;
                    if (item.ABK.ABK_CODE1_2 != null)
                        rec.Text1 = item.ABK.ABK_CODE1_2.GetRemark();
                }
                rec.Text2 = "";
                if (item.ABL != null)
                {
                    rec.VideoFormat = item.ABL.ABK_CODE1_1;
                    if (item.ABL.ABL_CODE1_3 != null)
                        rec.Text2 = item.ABL.ABL_CODE1_3.GetRemark();
                }
                rec.Text3 = "";
                if (item.ABM != null)
                    rec.Text3 = item.ABM.ABM_CODE1_1;
                rec.Text4 = item.ABN;
                rec.Purpose = item.ABP.ABP_CODE1_1;
                // The length comes from ABQ or the farthest observation; a zero result may still
                // be replaced for connection surveys after the observation loop.
                rec.Length_Surveyed = item.GetSurveyLenth();
                rec.VideoName = item.ABS;
                if (item.ABR != null)
                {
                    rec.ImageVideoFormat = item.ABR.ABR_CODE1_1;
                    // The remark is used only as a fallback when ABR's own code is null or empty.
                    if (string.IsNullOrEmpty(rec.ImageVideoFormat) && item.ABR.ABR_CODE1_2 != null)
                    {
                        rec.ImageVideoFormat = item.ABR.ABR_CODE1_2.GetRemark();
                    }
                }
                if (item.ABT != null)
                    rec.Status = item.ABT.ABT_CODE1_1;
                rec.VideoRef = item.ABO;

                //10
                rec.Shape = item.ACA == null ? "" : item.ACA.ACA_CODE1_1;
                rec.Height = StringHandling.Str2Dbl(item.ACB, 0);
                rec.Width = StringHandling.Str2Dbl(item.ACC, 0);
                // The material code is normalized and translated by GetMaterial before it is
                // stored.
                rec.Material = GetMaterial(item.ACD.ACD_CODE1_1);
                rec.Lining_Method = item.ACE == null ? "" : item.ACE.ACE_CODE1_1;
                rec.Lining_Material = item.ACF == null ? "" : item.ACF.ACF_CODE1_1;
                rec.PipeUnitLength = item.ACG;
                rec.Up_Rim_to_Invert = item.ACH;
                rec.Down_Rim_to_Invert = item.ACI;
                rec.Sewer_Category = item.ACJ;
                rec.Sewer_Use = item.ACK.ACK_CODE1_1;
                rec.Position = item.ACL;
                rec.Pre_Cleaning = item.ACM;

                // Year_Laid keeps its default when ACN is absent; when ACN is present, Year may
                // still give 0.
                if (item.ACN != null)
                    rec.Year_Laid = item.ACN.Year;
                rec.Weather = item.ADA;
                rec.Temperature = item.ADB == null ? "" : item.ADB.ADB_CODE1_1;
                rec.Flow_Control = item.ADC.ADC_CODE1_1;
                rec.Comments = item.ADE;

                //char code 处理部分
                if (item.DirectOpticalPipelineObservations != null && item.DirectOpticalPipelineObservations.Count > 0)
                {
                    // Conditions is created only when observations exist, so an inspection without
                    // them keeps whatever Conditions value a new Inspection has.
                    rec.Conditions = new List<Condition>();

                    foreach (var pObservation in item.DirectOpticalPipelineObservations)
                    {
                        // The counter lives across the outer loop, so condition IDs keep rising
                        // from one inspection to the next.
                        nMaxConditionID++;

                        Condition pCondition = new Condition();

                        pCondition.ConditionID = nMaxConditionID;
                        pCondition.InspectionID = rec.InspectionID;

                        string sClock1 = "";
                        string sClock2 = "";
                        string sData1 = "";
                        string sData2 = "";
                        string sData3 = "";
                        string sData4 = "";
                        string sRemarks = "";

                        // Seven strings, each initialized empty, are passed by ref; the lines
                        // below read them as clock positions, characters, dimensions and a remark.
                        pCondition.PACP_Code = pObservation.GetCode(ref sClock1, ref sClock2, ref sData1, ref sData2,ref sData3,ref sData4, ref sRemarks);
                        pCondition.Distance = pObservation.LongitudinalLocation;

                        // A zero distance on a connection survey (Method "C") is moved to half the
                        // default connection length, e.g. 6.0 gives 3.0.
                        if (pCondition.Distance == 0 && rec.Method == "C")
                        {
                            pCondition.Distance = rDefaultConnectionLength * 0.5;
                        }

                        // Clock values are parsed into nullable doubles rather than plain doubles.
                        pCondition.Clock_At_From = StringHandling.Str2DblNullale(sClock1);
                        pCondition.Clock_To = StringHandling.Str2DblNullale(sClock2);
                        pCondition.Ch1 = sData1;
                        pCondition.Ch2 = sData2;

                        // Dimensions are assigned only when their string is non-empty; otherwise
                        // they keep the Condition's default value.
                        if(!string.IsNullOrEmpty(sData3))
                            pCondition.Value_1st_Dimension = StringHandling.Str2Dbl(sData3);

                        if (!string.IsNullOrEmpty(sData4))
                            pCondition.Value_2nd_Dimension = StringHandling.Str2Dbl(sData4);

                        pCondition.VCR_Time = pObservation.VideoRef;
                        pCondition.Image = pObservation.PhotoRef;
                        pCondition.Remarks = pObservation.Remarks;

                        // The remark filled by GetCode replaces the observation's own Remarks only
                        // when it is non-empty.
                        if (!string.IsNullOrEmpty(sRemarks))
                            pCondition.Remarks = sRemarks;

                        // Continuous markers become "S" or "F" plus a code that defaults to "01":
                        // type "A" with no code gives "S01", type "B" with code "03" gives "F03",
                        // and any other type leaves Continuous unset.
                        if(pObservation.Continuous != null)
                        {
                            string sCode = "01";
                            if (!string.IsNullOrEmpty(pObservation.Continuous.Code))
                                sCode = pObservation.Continuous.Code;
                            if(pObservation.Continuous.Type == "A")
                            {
                                //begin
                                pCondition.Continuous = "S"+ sCode;
                            }
                            else if(pObservation.Continuous.Type == "B")
                            {
                                //end
                                pCondition.Continuous = "F"+sCode;
                            }
                        }

                        rec.Conditions.Add(pCondition);
                    }
                }
                //char code 处理部分

                if (rec.Length_Surveyed == 0 && rec.Method == "C") // Connection
                    rec.Length_Surveyed = rDefaultConnectionLength * 0.5;

                // Every input record yields exactly one Inspection, in input order.
                lstInspections.Add(rec);
            }

            return lstInspections;
        }

        #endregion

        #region 2022-01-10 16:50 ZZA格式

        /// <summary>
        /// Same conversion for the ZZA schema, where header fields arrive as plain strings on each
        /// ZB element and observations in its ZC list; IDs follow the same incrementing rule, but
        /// there is no connection-length adjustment and no Continuous handling. Returns null when
        /// ZB is null or empty.
        /// </summary>
        static public List<Inspection> ConvertInspectionData(ZZA pData, long nMaxInspectionID, long nMaxConditionID)
        {
            if (pData == null || pData.ZB == null || pData.ZB.Count < 1)
                return null;

            List<Inspection> lstInspections = new List<Inspection>();

            foreach (ZB data in pData.ZB)
            {
                nMaxInspectionID++;

                Inspection rec = new Inspection();
                rec.InspectionID = nMaxInspectionID;
                // SourceID and the segment reference are set for every record here, because the
                // fields sit directly on the record; direction uses the same exact "B" test as the
                // EU path.
                rec.SourceID = data.AAA + "_" + data.AAK + "_" + data.ABF + "_" + data.ABG;
                rec.Pipe_Segment_Reference = data.AAA;
                if (data.AAK == "B")
                {
                    rec.Direction = "Upstream";
                    rec.Upstream_MH = data.AAF;
                    rec.Downstream_MH = data.AAD;
                }
                else
                {
                    rec.Direction = "Downstream";
                    rec.Upstream_MH = data.AAD;
                    rec.Downstream_MH = data.AAF;
                }
                rec.Location_Details = data.AAJ;
                rec.Location_Code = data.AAL;
                rec.Customer = data.AAM;
                rec.City = data.AAN;
                rec.District = data.AAO;
                rec.Owner = GetOwner(data.AAQ);
                rec.Standard = data.ABA;
                rec.OrigCoding = data.ABB;
                // ABC is stored as Easting here, whereas the EU path stores its code as
                // LongitudinalRefPoint.
                rec.Easting = data.ABC;
                rec.Method = data.ABE;
                rec.Date = StringHandling.StrToDate(data.ABF);
                rec.Time = StringHandling.StrToTime(data.ABG);
                rec.Surveyed_By = data.ABH;
                // ABK to ABR are copied straight into text fields, and ABO is used both as Text5
                // and as VideoRef.
                rec.Text1 = data.ABK;
                rec.Text2 = data.ABL;
                rec.Text3 = data.ABM;
                rec.Text4 = data.ABN;
                rec.Text5 = data.ABO;
                rec.Purpose = data.ABP;
                rec.Length_Surveyed = StringHandling.Str2Dbl(data.ABQ);
                rec.Text6 = data.ABR;
                rec.VideoName = data.ABS;
                rec.VideoRef = data.ABO;

                rec.Shape = data.ACA;
                rec.Height = StringHandling.Str2Dbl(data.ACB);
                rec.Width = StringHandling.Str2Dbl(data.ACC);
                rec.Material = GetMaterial(data.ACD);
                rec.Lining_Method = data.ACE;
                rec.Lining_Material = data.ACF;
                rec.Up_Rim_to_Invert = data.ACH;
                rec.Down_Rim_to_Invert = data.ACI;
                rec.Sewer_Category = data.ACJ;
                rec.Sewer_Use = data.ACK;
                rec.Position = data.ACL;
                rec.Pre_Cleaning = data.ACM;
                // Year_Laid is parsed straight from the ACN string rather than through a helper
                // that tries two sources.
                rec.Year_Laid = StringHandling.Str2Int(data.ACN);
                rec.Weather = data.ADA;
                rec.Temperature = data.ADB;
                rec.Flow_Control = data.ADC;
                rec.Comments = data.ADE;

                //char code 处理部分
                if (data.ZC != null && data.ZC.Count > 0)
                {
                    rec.Conditions = new List<Condition>();

                    foreach (ZC item in data.ZC)
                    {
                        nMaxConditionID++;

                        Condition pCondition = new Condition();

                        pCondition.ConditionID = nMaxConditionID;
                        pCondition.InspectionID = rec.InspectionID;

                        // Condition fields are copied from ZC properties without a GetCode step,
                        // and unlike the EU path both dimensions are parsed even from empty
                        // strings.
                        pCondition.PACP_Code = item.A;
                        pCondition.Distance = StringHandling.Str2Dbl(item.I);

                        pCondition.Clock_At_From = StringHandling.Str2DblNullale(item.G);
                        pCondition.Clock_To = StringHandling.Str2DblNullale(item.H);
                        pCondition.Ch1 = item.B;
                        pCondition.Ch2 = item.C;

                        pCondition.Value_1st_Dimension = StringHandling.Str2Dbl(item.D);
                        pCondition.Value_2nd_Dimension = StringHandling.Str2Dbl(item.E);

                        pCondition.Image = item.M;
                        pCondition.VCR_Time = item.N;
                        pCondition.Remarks = item.F;

                        rec.Conditions.Add(pCondition);
                    }
                }
                //char code 处理部分

                lstInspections.Add(rec);
            }

            // Returns one Inspection per ZB element, in input order.
            return lstInspections;
        }

        #endregion
    }
}
