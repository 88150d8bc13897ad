/*
 * Models one direct optical pipeline observation as a tree of classes that
 * System.Xml.Serialization maps to XML elements. The observation holds identifiers, a longitudinal
 * location, optional continuous-defect and media references, remarks, and one optional child per
 * observation code. Each code class carries its own characterisation, quantity and CL1/CL2
 * elements, and quantities are strings wrapped in small value classes. GetCode scans the code
 * children in a fixed order and returns the first one that is populated. It copies that code's
 * details into the caller's ref strings. ZZA is a separate root type holding one ZA header and a
 * list of ZB elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// An observation is expected to carry one code child; if several are populated, only the first
    /// in GetCode's check order is reported.
    /// </summary>
    public class DirectOpticalPipelineObservation
    {
        [XmlElement(ElementName = "OBSERVATION_IDNR")]
        public string ObservationIdnr { get; set; }

        [XmlElement(ElementName = "PIPELINE_IDNR")]
        public string PipelineIdnr { get; set; }

        /// <summary>
        /// A double, so the serializer parses the element text as an XML number; when the element
        /// is absent the property stays 0.
        /// </summary>
        [XmlElement(ElementName = "LONGITUDINAL_LOCATION")]
        public double LongitudinalLocation { get; set; }

        /// <summary>
        /// Stays null when the CONTINUOUS_DEFECT element is missing; GetCode never reads it.
        /// </summary>
        [XmlElement(ElementName = "CONTINUOUS_DEFECT")]
        public ContinuousDefect Continuous { get; set; }

        [XmlElement(ElementName = "VIDEO_REF")]
        public string VideoRef { get; set; }

        [XmlElement(ElementName = "PHOTO_REF")]
        public string PhotoRef { get; set; }

        // Observaciones
        [XmlElement(ElementName = "REMARKS")]
        public string Remarks { get; set; }

        /// <summary>
        /// GetCode treats AEC as present only when its C1_3 child is also set; an AEC with no C1_3
        /// falls through to the later checks.
        /// </summary>
        [XmlElement(ElementName = "AEC")]
        public AEC AEC { get; set; }
        [XmlElement(ElementName = "BAA")]
        public BAA BAA { get; set; }
        [XmlElement(ElementName = "BAB")]
        public BAB BAB { get; set; }
        [XmlElement(ElementName = "BAC")]
        public BAC BAC { get; set; }
        [XmlElement(ElementName = "BAF")]
        public BAF BAF { get; set; }
        [XmlElement(ElementName = "BAG")]
        public BAG BAG { get; set; }
        [XmlElement(ElementName = "BAH")]
        public BAH BAH
        { get; set; }
        [XmlElement(ElementName = "BAI")]
        public BAI BAI
        { get; set; }
        [XmlElement(ElementName = "BAJ")]
        public BAJ BAJ { get; set; }
        /// <summary>
        /// BAO and BAP are flags rather than objects: an absent element leaves them false, and
        /// GetCode returns their code with no details filled in.
        /// </summary>
        [XmlElement(ElementName = "BAO")]
        public bool BAO { get; set; } = false;
        [XmlElement(ElementName = "BAP")]
        public bool BAP { get; set; } = false;

        [XmlElement(ElementName = "BBA")]
        public BBA BBA { get; set; }
        [XmlElement(ElementName = "BBB")]
        public BBB BBB { get; set; }
        [XmlElement(ElementName = "BBC")]
        public BBC BBC { get; set; }
        [XmlElement(ElementName = "BBE")]
        public BBE BBE { get; set; }
        [XmlElement(ElementName = "BBF")]
        public BBF BBF { get; set; }
        [XmlElement(ElementName = "BBH")]
        public BBH BBH { get; set; }

        [XmlElement(ElementName = "BCA")]
        public BCA BCA { get; set; }
        [XmlElement(ElementName = "BCC")]
        public BCC BCC { get; set; }
        [XmlElement(ElementName = "BCD")]
        public BCD BCD { get; set; }
        [XmlElement(ElementName = "BCB")]
        public BCB BCB { get; set; }
        [XmlElement(ElementName = "BCE")]
        public BCE BCE { get; set; }

        [XmlElement(ElementName = "BDA")]
        public BDA BDA { get; set; }
        /// <summary>
        /// Unlike the other codes this is plain text, so GetCode counts it as present only when the
        /// string is non-empty; an empty BDB element is ignored.
        /// </summary>
        [XmlElement(ElementName = "BDB")]
        public string BDB { get; set; }
        [XmlElement(ElementName = "BDC")]
        public BDC BDC { get; set; }
        [XmlElement(ElementName = "BDD")]
        public BDD BDD { get; set; }
        [XmlElement(ElementName = "BDG")]
        public BDG BDG { get; set; }

        /// <summary>
        /// Coge el código asociado con la clase en la propiedad
        /// </summary>
        public string GetCode(
            ref string sClock1, ref string sClock2,
            ref string sCh1, ref string sCh2,
            ref string sQ1, ref string sQ2,
            ref string sComments)
        {
            // Only the two clock outputs are reset on entry. sCh1, sCh2, sQ1, sQ2 and sComments
            // keep whatever the caller passed in unless the chosen branch assigns them. For
            // example, a BAG match leaves sCh1 with its incoming value.
            sClock1 = "";
            sClock2 = "";

            // The order of this else-if chain sets the precedence when more than one code is
            // populated. AEC wins over everything, and BCB is tested before BCD and BCE even
            // though it is declared after them.
            if (AEC != null && AEC.C1_3 != null)
            {
                // Solo cogemos el comentario
                sComments = AEC.C1_3.COMMENT;
                return "AEC";
            }
            else if (BAA != null)
            {
                // BAA's characterisation and quantity properties carry the BAA prefix in their C#
                // names, unlike most other code classes.
                sClock1 = BAA.CL1;
                sClock2 = BAA.CL2;
                sCh1 = BAA.BAAC1_1;
                // Quantities are nested objects, so the wrapper is null-checked before reading
                // VALUE; a missing wrapper leaves sQ1 untouched.
                if (BAA.BAAQ1_1 != null)
                    sQ1 = BAA.BAAQ1_1.VALUE;
                return "BAA";
            }
            else if (BAB != null)
            {
                sClock1 = BAB.CL1;
                sClock2 = BAB.CL2;
                sCh1 = BAB.C1_1;
                sCh2 = BAB.C2_1;
                if (BAB.Q1_1 != null)
                    sQ1 = BAB.Q1_1.VALUE;
                return "BAB";
            }
            else if (BAC != null)
            {
                sClock1 = BAC.CL1;
                sClock2 = BAC.CL2;
                sCh1 = BAC.C1_1;
                sCh2 = BAC.C2_1;
                return "BAC";
            }
            else if (BAF != null)
            {
                sClock1 = BAF.CL1;
                sClock2 = BAF.CL2;
                sCh1 = BAF.C1_1;
                return "BAF";
            }
            else if (BAG != null)
            {
                // BAG has no characterisation element, so only clocks and the percentage quantity
                // are filled.
                sClock1 = BAG.CL1;
                sClock2 = BAG.CL2;
                if (BAG.Q1_1 != null)
                    sQ1 = BAG.Q1_1.VALUE;
                return "BAG";
            }
            else if (BAH != null)
            {
                sClock1 = BAH.CL1;
                sClock2 = BAH.CL2;
                sCh1 = BAH.C1_1;
                return "BAH";
            }
            else if (BAI != null)
            {
                // For BAI the assignment order differs from the other branches, but the result is
                // the same because each output is written once.
                sCh1 = BAI.C1_1;
                sCh2 = BAI.C2_1;
                sClock1 = BAI.CL1;
                sClock2 = BAI.CL2;
                return "BAI";
            }
            else if (BAJ != null)
            {
                sClock1 = BAJ.CL1;
                sClock2 = BAJ.CL2;
                sCh1 = BAJ.C1_1;
                // A non-empty C1_3 replaces C1_1 in sCh1. If C1_1 is "X" and C1_3 is "Y", sCh1
                // ends as "Y"; if C1_3 is "" or null, sCh1 stays "X".
                if (!string.IsNullOrEmpty(BAJ.C1_3))
                    sCh1 = BAJ.C1_3;
                // The millimetre quantity Q1_1 takes priority; the degrees quantity Q1_3 is used
                // only when Q1_1 is null.
                if (BAJ.Q1_1 != null)
                    sQ1 = BAJ.Q1_1.VALUE;
                else if (BAJ.Q1_3 != null)
                    sQ1 = BAJ.Q1_3.VALUE;

                return "BAJ";
            }
            else if (BAO)
            {
                // Both clocks are already "" from the reset at the top, so a BAO or BAP match
                // returns with every clock output empty.
                return "BAO";
            }
            else if (BAP)
            {
                return "BAP";
            }
            else if (BBA != null)
            {
                sCh1 = BBA.C1_1;
                sCh2 = BBA.C2_1;
                sClock1 = BBA.CL1;
                sClock2 = BBA.CL2;
                // From here through BBH each branch fills both clocks, both characterisations, and
                // sQ1 when its wrapper is present. BBF has no quantity and leaves sQ1 alone.
                if (BBA.Q1_1 != null)
                    sQ1 = BBA.Q1_1.VALUE;

                return "BBA";
            }
            else if (BBB != null)
            {
                sClock1 = BBB.CL1;
                sClock2 = BBB.CL2;
                sCh1 = BBB.C1_1;
                sCh2 = BBB.C2_1;
                if (BBB.Q1_1 != null)
                    sQ1 = BBB.Q1_1.VALUE;

                return "BBB";
            }
            else if (BBC != null)
            {
                sClock1 = BBC.CL1;
                sClock2 = BBC.CL2;
                sCh1 = BBC.C1_1;
                sCh2 = BBC.C2_1;
                if (BBC.Q1_1 != null)
                    sQ1 = BBC.Q1_1.VALUE;
                return "BBC";
            }
            else if (BBE != null)
            {
                sClock1 = BBE.CL1;
                sClock2 = BBE.CL2;
                sCh1 = BBE.C1_1;
                sCh2 = BBE.C2_1;
                if (BBE.Q1_1 != null)
                    sQ1 = BBE.Q1_1.VALUE;
                return "BBE";
            }
            else if (BBF != null)
            {
                sClock1 = BBF.CL1;
                sClock2 = BBF.CL2;
                sCh1 = BBF.C1_1;
                sCh2 = BBF.C2_1;
                return "BBF";
            }
            else if (BBH != null)
            {
                sClock1 = BBH.CL1;
                sClock2 = BBH.CL2;
                sCh1 = BBH.C1_1;
                sCh2 = BBH.C2_1;
                // BBH's quantity is a VALUE_NUMBER wrapper rather than a percentage, but it is
                // read the same way through VALUE.
                if (BBH.Q1_1 != null)
                    sQ1 = BBH.Q1_1.VALUE;
                return "BBH";
            }
            else if (BCA != null)
            {
                sClock1 = BCA.CL1;
                sClock2 = BCA.CL2;
                sCh1 = BCA.C1_1;
                sCh2 = BCA.C2_1;
                if (BCA.Q1_1 != null)
                    sQ1 = BCA.Q1_1.VALUE;
                // BCA is the only branch that writes sQ2, using its second millimetre quantity.
                if (BCA.Q2_1 != null)
                    sQ2 = BCA.Q2_1.VALUE;
                return "BCA";
            }
            else if (BCC != null)
            {
                sClock1 = BCC.CL1;
                sClock2 = BCC.CL2;
                sCh1 = BCC.C1_1;
                sCh2 = BCC.C2_1;
                return "BCC";
            }
            else if (BCB != null)
            {
                sClock1 = BCB.CL1;
                sClock2 = BCB.CL2;
                sCh1 = BCB.BCBC1_1;

                return "BCB";
            }
            else if (BCD != null)
            {
                // BCD and BCE hold their quantity as a bare string, so sQ1 is assigned without a
                // null check and becomes null when the element is missing. This differs from
                // branches that leave sQ1 unchanged when their wrapper is null.
                sCh1 = BCD.BCDC1_1;
                sQ1 = BCD.BCDQ1_1;
                return "BCD";
            }
            else if (BCE != null)
            {
                sCh1 = BCE.BCEC1_1;
                sQ1 = BCE.BCEQ1_1;
                return "BCE";
            }
            else if (BDA != null)
            {
                // BDA and BDC carry only CL1 and CL2, so the characterisation and quantity outputs
                // keep the caller's values.
                sClock1 = BDA.CL1;
                sClock2 = BDA.CL2;
                return "BDA";
            }
            else if (!string.IsNullOrEmpty(BDB))
            {
                // The BDB text itself is returned as the comment output.
                sComments = BDB;
                return "BDB";
            }
            else if (BDC != null)
            {
                sClock1 = BDC.CL1;
                sClock2 = BDC.CL2;
                return "BDC";
            }
            else if (BDD != null)
            {
                sCh1 = BDD.C1_1;
                if (BDD.Q1_1 != null)
                    sQ1 = BDD.Q1_1.VALUE;
                return "BDD";
            }
            else if (BDG != null)
            {
                sCh1 = BDG.C1_1;
                // The comment is taken from the nested Comment object's COMMENT element only when
                // BDG_C1_2 is present.
                if (BDG.C1_2 != null)
                    sComments = BDG.C1_2.COMMENT;
                return "BDG";
            }
            // An empty string means no code was recognised; in that case only the two clocks have
            // been changed (to "").
            return "";
        }
    }

    /// <summary>
    /// Holds the TYPE and CODE elements of a continuous defect as raw strings.
    /// </summary>
    public class ContinuousDefect
    {
        [XmlElement(ElementName = "TYPE")]
        public string Type { get; set; }

        [XmlElement(ElementName = "CODE")]
        public string Code { get; set; }

    }

    /// <summary>
    /// Each code class maps its own prefixed element names, such as BAA_C1_1, to properties. CL1
    /// and CL2 use the same element names in every class that has them.
    /// </summary>
    public class BAA
    {
        [XmlElement(ElementName = "BAA_C1_1")]
        public string BAAC1_1 { get; set; }
        [XmlElement(ElementName = "BAA_Q1_1")]
        public VALUE_PERCENTAGE BAAQ1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BAB
    {
        [XmlElement(ElementName = "BAB_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BAB_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BAB_Q1_1")]
        public VALUE_MM_DECIMAL Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BAC
    {
        [XmlElement(ElementName = "BAC_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BAC_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    /// <summary>
    /// BAF declares a quantity as a bare string; GetCode copies only its clocks and C1_1.
    /// </summary>
    public class BAF
    {
        [XmlElement(ElementName = "BAF_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BAF_Q1_1")]
        public string Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BAG
    {
        [XmlElement(ElementName = "BAG_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BAH
    {
        [XmlElement(ElementName = "BAH_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BAI
    {
        [XmlElement(ElementName = "BAI_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BAI_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    /// <summary>
    /// BAJ allows two alternative characterisations and two alternative quantities in different
    /// units; GetCode picks one of each.
    /// </summary>
    public class BAJ
    {
        [XmlElement(ElementName = "BAJ_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BAJ_C1_3")]
        public string C1_3 { get; set; }
        [XmlElement(ElementName = "BAJ_Q1_1")]
        public VALUE_MM Q1_1 { get; set; }
        [XmlElement(ElementName = "BAJ_Q1_3")]
        public VALUE_DEGREES Q1_3 { get; set; }

        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }

    public class BBA
    {
        [XmlElement(ElementName = "BBA_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBA_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BBA_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BBB
    {
        [XmlElement(ElementName = "BBB_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBB_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BBB_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BBC
    {
        [XmlElement(ElementName = "BBC_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBC_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BBC_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BBE
    {
        [XmlElement(ElementName = "BBE_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBE_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BBE_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BBF
    {
        [XmlElement(ElementName = "BBF_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBF_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BBH
    {
        [XmlElement(ElementName = "BBH_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BBH_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BBH_Q1_1")]
        public VALUE_NUMBER Q1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }

    /// <summary>
    /// BCA is the only code with two millimetre quantities, Q1_1 and Q2_1.
    /// </summary>
    public class BCA
    {
        [XmlElement(ElementName = "BCA_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BCA_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "BCA_Q1_1")]
        public VALUE_MM Q1_1 { get; set; }

        [XmlElement(ElementName = "BCA_Q2_1")]
        public VALUE_MM Q2_1 { get; set; }

        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BCC
    {
        [XmlElement(ElementName = "BCC_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BCC_C2_1")]
        public string C2_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BCB
    {
        [XmlElement(ElementName = "BCB_C1_1")]
        public string BCBC1_1 { get; set; }
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    /// <summary>
    /// BCD's properties keep the prefixed names, and its quantity is a plain string rather than a
    /// value wrapper.
    /// </summary>
    public class BCD
    {
        [XmlElement(ElementName = "BCD_C1_1")]
        public string BCDC1_1 { get; set; }
        [XmlElement(ElementName = "BCD_Q1_1")]
        public string BCDQ1_1 { get; set; }
    }

    /// <summary>
    /// BDA and BDC have identical shapes with only the two clock elements.
    /// </summary>
    public class BDA
    {
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    public class BDC
    {
        [XmlElement(ElementName = "CL1")]
        public string CL1 { get; set; }
        [XmlElement(ElementName = "CL2")]
        public string CL2 { get; set; }
    }
    /// <summary>
    /// BCE mirrors BCD, with a characterisation and a plain-string quantity.
    /// </summary>
    public class BCE
    {
        [XmlElement(ElementName = "BCE_C1_1")]
        public string BCEC1_1 { get; set; }
        [XmlElement(ElementName = "BCE_Q1_1")]
        public string BCEQ1_1 { get; set; }
    }
    /// <summary>
    /// BDD has no clock elements; GetCode fills only sCh1 and sQ1 for it.
    /// </summary>
    public class BDD
    {
        [XmlElement(ElementName = "BDD_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BDD_Q1_1")]
        public VALUE_PERCENTAGE Q1_1 { get; set; }
    }

    /// <summary>
    /// BDG's second characterisation is a Comment object, not a string.
    /// </summary>
    public class BDG
    {
        [XmlElement(ElementName = "BDG_C1_1")]
        public string C1_1 { get; set; }
        [XmlElement(ElementName = "BDG_C1_2")]
        public Comment C1_2 { get; set; }
    }

    // Valores
    public class VALUE_PERCENTAGE
    {
        /// <summary>
        /// Each value wrapper adds one inner element, so a percentage appears as
        /// &lt;BAA_Q1_1&gt;&lt;VALUE_PERCENTAGE&gt;text&lt;/VALUE_PERCENTAGE&gt;&lt;/BAA_Q1_1&gt;.
        /// The text is kept as a string and never parsed as a number here.
        /// </summary>
        [XmlElement(ElementName = "VALUE_PERCENTAGE")]
        public string VALUE { get; set; }
    }
    public class VALUE_MM
    {
        /// <summary>
        /// Millimetre values, used by BAJ and BCA quantities.
        /// </summary>
        [XmlElement(ElementName = "VALUE_MM")]
        public string VALUE { get; set; }
    }
    public class VALUE_DEGREES
    {
        /// <summary>
        /// Degree values, used only by BAJ's alternative quantity.
        /// </summary>
        [XmlElement(ElementName = "VALUE_DEGREES")]
        public string VALUE { get; set; }
    }
    public class VALUE_MM_DECIMAL
    {
        /// <summary>
        /// Used by BAB's quantity; stored as a string like the other wrappers.
        /// </summary>
        [XmlElement(ElementName = "VALUE_MM_DECIMAL")]
        public string VALUE { get; set; }
    }
    public class VALUE_NUMBER
    {
        /// <summary>
        /// Used by BBH's quantity.
        /// </summary>
        [XmlElement(ElementName = "VALUE_NUMBER")]
        public string VALUE { get; set; }
    }

    /// <summary>
    /// Pairs a code element with free text; GetCode reads only COMMENT.
    /// </summary>
    public class Comment
    {
        [XmlElement(ElementName = "CODE_WITH_COMMENT")]
        public string Code { get; set; }

        [XmlElement(ElementName = "COMMENT")]
        public string COMMENT { get; set; }
    }

    /// <summary>
    /// XmlRoot makes ZZA usable as the document element, so a serializer built for this type
    /// expects a root named ZZA.
    /// </summary>
    [XmlRoot(ElementName = "ZZA")]
    public class ZZA
    {
        [XmlElement(ElementName = "ZA")]
        public ZA ZA { get; set; }
        /// <summary>
        /// Because XmlElement is applied to a list, each ZB element sits directly under ZZA,
        /// repeated, with no wrapping container element.
        /// </summary>
        [XmlElement(ElementName = "ZB")]
        public List<ZB> ZB { get; set; }
    }

    /// <summary>
    /// Four string elements, A1, A2, A4 and A6, read as raw text without conversion.
    /// </summary>
    public class ZA
    {
        [XmlElement(ElementName = "A1")]
        public string A1 { get; set; }

        [XmlElement(ElementName = "A2")]
        public string A2 { get; set; }

        [XmlElement(ElementName = "A4")]
        public string A4 { get; set; }

        [XmlElement(ElementName = "A6")]
        public string A6 { get; set; }

    }

}
