/*
 * Defines the object graph that XmlSerializer fills from an inspection XML document. An INSPECTION
 * root holds one PIPELINE, which holds any number of DIRECT_OPTICAL_PIPELINE_INSPECTION records,
 * each with a positioning block, coded header fields and its own list of observations. Many coded
 * header elements are plain strings, while others are small wrapper classes holding a single
 * *_CODE1_1 child, so callers null-check a wrapper before reading its code. A few classes add
 * helpers that merge alternative forms into one value: inspector name plus company, a job
 * reference or bare element text, a code plus an optional extra remark, and a year read from text
 * or a child element. The survey length helper falls back from the declared length to the farthest
 * observation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Root type for deserialization; the element name and namespace in the attribute must match
    /// the document's root element, otherwise XmlSerializer rejects the document, and it holds a
    /// single PIPELINE child.
    /// </summary>
    [XmlRoot(ElementName = "INSPECTION", Namespace = "http://www.brrc.be")]
    public class EUInspection
    {
        [XmlElement(ElementName = "PIPELINE")]
        public Pipeline Pipeline { get; set; }
    }
    /// <summary>
    /// Because the list carries XmlElement rather than XmlArray, inspection elements sit directly
    /// under PIPELINE with no wrapping element; the converter checks the list for null and for zero
    /// entries before using it.
    /// </summary>
    public class Pipeline
    {
        [XmlElement("DIRECT_OPTICAL_PIPELINE_INSPECTION")]
        public List<DirectOpticalPipelineInspection> DirectOpticalPipelineInspections { get; set; }
    }

    /// <summary>
    /// One survey record: positioning in FullPositioningFinding, header codes as strings or
    /// single-code wrappers, numeric fields ACG to ACI, and the observation list that the converter
    /// turns into conditions.
    /// </summary>
    public class DirectOpticalPipelineInspection
    {
        [XmlElement(ElementName = "PIPELINE_IDNR")]
        public string PipelineIdnr { get; set; }

        [XmlElement(ElementName = "FULL_POSITIONING_FINDING")]
        public FullPositioningFinding FullPositioningFinding { get; set; }
        [XmlElement(ElementName = "AAJ")]
        public string AAJ { get; set; }
        [XmlElement(ElementName = "AAK")]
        public string AAK { get; set; }
        [XmlElement(ElementName = "AAL")]
        public AAL AAL { get; set; }
        [XmlElement(ElementName = "AAM")]
        public string AAM { get; set; }
        [XmlElement(ElementName = "AAN")]
        public string AAN { get; set; }
        [XmlElement(ElementName = "AAO")]
        public string AAO { get; set; }
        [XmlElement(ElementName = "AAP")]
        public string AAP { get; set; }
        [XmlElement(ElementName = "AAQ")]
        public string AAQ { get; set; }
        [XmlElement(ElementName = "ABA")]
        public string ABA { get; set; }
        [XmlElement(ElementName = "ABB")]
        public string ABB { get; set; }
        [XmlElement(ElementName = "ABC")]
        public ABC ABC { get; set; }
        [XmlElement(ElementName = "ABE")]
        public string ABE { get; set; }
        [XmlElement(ElementName = "ABF")]
        public string ABF { get; set; }
        [XmlElement(ElementName = "ABG")]
        public string ABG { get; set; }
        [XmlElement(ElementName = "ABH")]
        public ABH ABH { get; set; }
        [XmlElement(ElementName = "ABI")]
        public ABI ABI { get; set; }
        [XmlElement(ElementName = "ABJ")]
        public string ABJ { get; set; }
        [XmlElement(ElementName = "ABK")]
        public ABK ABK { get; set; }
        [XmlElement(ElementName = "ABL")]
        public ABL ABL { get; set; }
        [XmlElement(ElementName = "ABM")]
        public ABM ABM { get; set; }
        [XmlElement(ElementName = "ABN")]
        public string ABN { get; set; }
        [XmlElement(ElementName = "ABO")]
        public string ABO { get; set; }
        [XmlElement(ElementName = "ABP")]
        public ABP ABP { get; set; }
        [XmlElement(ElementName = "ABQ")]
        public string ABQ { get; set; }
        [XmlElement(ElementName = "ABR")]
        public ABR ABR { get; set; }
        [XmlElement(ElementName = "ABS")]
        public string ABS { get; set; }
        [XmlElement(ElementName = "ABT")]
        public ABT ABT { get; set; }

        //10
        [XmlElement(ElementName = "ACA")]
        public ACA ACA { get; set; }
        [XmlElement(ElementName = "ACB")]
        public string ACB { get; set; }
        [XmlElement(ElementName = "ACC")]
        public string ACC { get; set; }
        [XmlElement(ElementName = "ACD")]
        public ACD ACD { get; set; }
        [XmlElement(ElementName = "ACE")]
        public ACE ACE { get; set; }
        [XmlElement(ElementName = "ACF")]
        public ACF ACF { get; set; }
        /// <summary>
        /// ACG, ACH and ACI are typed as double, so an absent element leaves the value at 0 and the
        /// converter copies that 0 unchanged.
        /// </summary>
        [XmlElement(ElementName = "ACG")]
        public double ACG { get; set; }
        [XmlElement(ElementName = "ACH")]
        public double ACH { get; set; }
        [XmlElement(ElementName = "ACI")]
        public double ACI { get; set; }
        [XmlElement(ElementName = "ACJ")]
        public string ACJ { get; set; }
        [XmlElement(ElementName = "ACK")]
        public ACK ACK { get; set; }
        [XmlElement(ElementName = "ACL")]
        public string ACL { get; set; }
        [XmlElement(ElementName = "ACM")]
        public string ACM { get; set; }
        [XmlElement(ElementName = "ACN")]
        public ACN ACN { get; set; }
        [XmlElement(ElementName = "ADA")]
        public string ADA { get; set; }
        [XmlElement(ElementName = "ADB")]
        public ADB ADB { get; set; }
        [XmlElement(ElementName = "ADC")]
        public ADC ADC { get; set; }
        [XmlElement(ElementName = "ADE")]
        public string ADE { get; set; }

        /// <summary>
        /// Repeated observation elements directly inside the inspection element; GetSurveyLenth
        /// reads their LongitudinalLocation as a fallback length and the converter builds one
        /// condition from each.
        /// </summary>
        [XmlElement(ElementName = "DIRECT_OPTICAL_PIPELINE_OBSERVATION")]
        public List<DirectOpticalPipelineObservation> DirectOpticalPipelineObservations { get; set; }

        /// <summary>
        /// Returns the length parsed from ABQ; when that is zero or less and observations exist, it
        /// uses the largest observation LongitudinalLocation instead, e.g. ABQ "0" with
        /// observations at 0, 12.5 and 37.2 gives 37.2.
        /// </summary>
        public double GetSurveyLenth()
        {
            double len = Utl.StringHandling.Str2Dbl(ABQ);
            // The Count check keeps Max from throwing on an empty sequence; with no observations a
            // zero or negative parsed length is returned as it is.
            if (len <= 0 && DirectOpticalPipelineObservations != null && DirectOpticalPipelineObservations.Count > 0)
            {
                len = DirectOpticalPipelineObservations.Max(p => p.LongitudinalLocation);
            }
            return len;
        }
    }

    /// <summary>
    /// Positioning block: AAA becomes the segment reference and the first part of the source ID,
    /// while AAD and AAF are assigned to Upstream_MH and Downstream_MH according to direction.
    /// </summary>
    public class FullPositioningFinding
    {
        [XmlElement(ElementName = "AAA")]
        public string AAA { get; set; }
        [XmlElement(ElementName = "AAB")]
        public string AAB { get; set; }
        [XmlElement(ElementName = "AAD")]
        public string AAD { get; set; }
        [XmlElement(ElementName = "AAF")]
        public string AAF { get; set; }
    }

    /// <summary>
    /// Single-code wrapper; like the other *_CODE1_1 wrappers below, it exists because the code is
    /// nested one element deeper than the plain string fields.
    /// </summary>
    public class AAL
    {
        [XmlElement(ElementName = "AAL_CODE1_1")]
        public string AAL_CODE1_1 { get; set; }
    }
    public class ABC
    {
        [XmlElement(ElementName = "ABC_CODE1_1")]
        public string ABC_CODE1_1 { get; set; }
    }
    /// <summary>
    /// Inspector details read from NAME_INSPECTOR and NAME_INSPECTORS_COMPANY; GetName combines
    /// them into the value the converter stores as Surveyed_By.
    /// </summary>
    public class ABH
    {
        [XmlElement(ElementName = "NAME_INSPECTOR")]
        public string NameInspector { get; set; }
        [XmlElement(ElementName = "NAME_INSPECTORS_COMPANY")]
        public string NameInspectorsCompany { get; set; }
        /// <summary>
        /// 获取检测员名称
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // The company is appended only when a name is present, e.g. name "Inspector A" with
            // company " Firm B " gives "Inspector A (Firm B)"; a null or empty name is returned
            // unchanged even when a company exists.
            var res = NameInspector;
            if (!String.IsNullOrEmpty(res) && !String.IsNullOrWhiteSpace(NameInspectorsCompany))
                res = res + " (" + NameInspectorsCompany.Trim() + ")";
            return res;
        }
    }
    /// <summary>
    /// ABI may carry its value either as an INSPECTORS_JOB_REFERENCE child or as plain element
    /// text, so both forms are mapped.
    /// </summary>
    public class ABI
    {
        [XmlElement("INSPECTORS_JOB_REFERENCE")]
        public string InspectorsJobReference { get; set; }
        [XmlText]
        public string TextValue { get; set; }

        
        /// <summary>
        /// 获取ABI的CertificateNumber
        /// </summary>
        /// <returns></returns>
        public string GetCertificateNumber()
        {
            // The child element wins whenever it is non-empty; otherwise the element text is
            // returned, which may itself be null or whitespace.
            if (!String.IsNullOrEmpty(this.InspectorsJobReference))
                return this.InspectorsJobReference;
            return this.TextValue;
        }
    }
    public class ABK
    {
        [XmlElement(ElementName = "ABK_CODE1_1")]
        public string ABK_CODE1_1 { get; set; }

        [XmlElement(ElementName = "ABK_CODE1_2")]
        public ABK_CODE1_2 ABK_CODE1_2 { get; set; }
    }
    /// <summary>
    /// Remark holder reached through ABK: a general remark code plus an optional ADE note, joined
    /// by GetRemark into Text1.
    /// </summary>
    public class ABK_CODE1_2
    {
        [XmlElement(ElementName = "CODE_WITH_GENERAL_REMARK")]
        public string CodeWithGeneralRemark { get; set; }

        [XmlElement(ElementName = "ADE")]
        public string ADE { get; set; }

        /// <summary>
        /// 获得Remark
        /// </summary>
        /// <returns></returns>
        public string GetRemark()
        {
            // Adds ", " and ADE only when ADE is non-empty, e.g. "X" and "note" give "X, note"; a
            // null CodeWithGeneralRemark concatenates as empty, so the result can begin with the
            // comma.
            return this.CodeWithGeneralRemark + (String.IsNullOrEmpty(this.ADE) ? "" : (", " + this.ADE));
        }

    }
    /// <summary>
    /// The converter reads this as the video format source; its code property is mapped from the
    /// element named ABK_CODE1_1, and ABL_CODE1_3 holds the remark that becomes Text2.
    /// </summary>
    public class ABL
    {
        [XmlElement(ElementName = "ABK_CODE1_1")]
        public string ABK_CODE1_1 { get; set; }

        [XmlElement(ElementName = "ABL_CODE1_3")]
        public ABL_CODE1_3 ABL_CODE1_3 { get; set; }
    }
    /// <summary>
    /// Same remark shape and joining rule as ABK_CODE1_2, reached through ABL.
    /// </summary>
    public class ABL_CODE1_3
    {
        [XmlElement(ElementName = "CODE_WITH_GENERAL_REMARK")]
        public string CodeWithGeneralRemark { get; set; }

        [XmlElement(ElementName = "ADE")]
        public string ADE { get; set; }

        /// <summary>
        /// 获得Remark
        /// </summary>
        /// <returns></returns>
        public string GetRemark()
        {
            return this.CodeWithGeneralRemark + (String.IsNullOrEmpty(this.ADE) ? "" : (", " + this.ADE));
        }
    }
    public class ABM
    {
        [XmlElement(ElementName = "ABM_CODE1_1")]
        public string ABM_CODE1_1 { get; set; }
    }
    public class ABP
    {
        [XmlElement(ElementName = "ABP_CODE1_1")]
        public string ABP_CODE1_1 { get; set; }
    }
    /// <summary>
    /// ABR_CODE1_1 becomes the image and video format; the converter falls back to the ABR_CODE1_2
    /// remark only when that code is null or empty.
    /// </summary>
    public class ABR
    {
        [XmlElement(ElementName = "ABR_CODE1_1")]
        public string ABR_CODE1_1 { get; set; }

        [XmlElement(ElementName = "ABR_CODE1_2")]
        public ABR_CODE1_2 ABR_CODE1_2 { get; set; }
    }
    /// <summary>
    /// Same remark shape and joining rule as the other CODE1_2 holders, reached through ABR.
    /// </summary>
    public class ABR_CODE1_2
    {
        [XmlElement(ElementName = "CODE_WITH_GENERAL_REMARK")]
        public string CodeWithGeneralRemark { get; set; }

        [XmlElement(ElementName = "ADE")]
        public string ADE { get; set; }

        /// <summary>
        /// 获得Remark
        /// </summary>
        /// <returns></returns>
        public string GetRemark()
        {
            return this.CodeWithGeneralRemark + (String.IsNullOrEmpty(this.ADE) ? "" : (", " + this.ADE));
        }
    }
    public class ABT
    {
        [XmlElement(ElementName = "ABT_CODE1_1")]
        public string ABT_CODE1_1 { get; set; }
    }
    public class ACA
    {
        [XmlElement(ElementName = "ACA_CODE1_1")]
        public string ACA_CODE1_1 { get; set; }
    }
    public class ACD
    {
        [XmlElement(ElementName = "ACD_CODE1_1")]
        public string ACD_CODE1_1 { get; set; }
    }
    public class ACE
    {
        [XmlElement(ElementName = "ACE_CODE1_1")]
        public string ACE_CODE1_1 { get; set; }
    }
    public class ACF
    {
        [XmlElement(ElementName = "ACF_CODE1_1")]
        public string ACF_CODE1_1 { get; set; }
    }
    public class ACK
    {
        [XmlElement(ElementName = "ACK_CODE1_1")]
        public string ACK_CODE1_1 { get; set; }
    }
    /// <summary>
    /// The year can arrive as element text or as a YEAR_C_I_O child; Year resolves the two into one
    /// integer.
    /// </summary>
    public class ACN
    {
        [XmlElement("YEAR_C_I_O")]
        public string YearCIO { get; set; }
        [XmlText]
        public string TextValue { get; set; }
        /// <summary>
        /// Computed only from the two mapped values and excluded from serialization by XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public int Year
        {
            get
            {
                // Text is tried first after trimming: " 1975 " yields 1975 even if YEAR_C_I_O
                // holds another value, and unparsable text falls through to the child.
                if (!String.IsNullOrWhiteSpace(this.TextValue) && Int32.TryParse(this.TextValue.Trim(), out int year))
                    return year;
                if (!String.IsNullOrWhiteSpace(this.YearCIO) && Int32.TryParse(this.YearCIO.Trim(), out int year1))
                    return year1;
                // Zero means neither source held an integer; the converter stores it as Year_Laid
                // without change.
                return 0;
            }
        }
    }
    public class ADB
    {
        [XmlElement(ElementName = "ADB_CODE1_1")]
        public string ADB_CODE1_1 { get; set; }
    }
    public class ADC
    {
        [XmlElement(ElementName = "ADC_CODE1_1")]
        public string ADC_CODE1_1 { get; set; }
    }
    /// <summary>
    /// Holds an AEC_C1_3 element deserialized as a Comment.
    /// </summary>
    public class AEC
    {
        [XmlElement(ElementName = "AEC_C1_3")]
        public Comment C1_3 { get; set; }
    }
}
