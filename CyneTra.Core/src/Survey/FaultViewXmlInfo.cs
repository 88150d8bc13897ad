/*
 * Defines the classes ZB and ZC, which are mapped for System.Xml.Serialization. Each property's
 * XmlElement attribute gives an ElementName equal to the property name, so every child element
 * maps to the property of the same name. ZB holds mostly string fields, two double fields and a
 * list of ZC child records, while ZC holds only strings. Nullable annotations are disabled for the
 * file, so the string and list properties raise no nullability warnings and may be null when an
 * element is absent.
 */
#nullable disable
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    //ZB
    public class ZB
    {
        /// <summary>
        /// Each string field keeps the element text exactly as read; when an element is missing,
        /// its property stays null, and XmlSerializer writes no element for a null string.
        /// </summary>
        [XmlElementAttribute(ElementName = "AAA")] public string AAA { get; set; }
        [XmlElementAttribute(ElementName = "AAB")] public string AAB { get; set; }
        [XmlElementAttribute(ElementName = "AAD")] public string AAD { get; set; }
        [XmlElementAttribute(ElementName = "AAF")] public string AAF { get; set; }
        [XmlElementAttribute(ElementName = "AAJ")] public string AAJ { get; set; }
        [XmlElementAttribute(ElementName = "AAK")] public string AAK { get; set; }
        [XmlElementAttribute(ElementName = "AAL")] public string AAL { get; set; }
        [XmlElementAttribute(ElementName = "AAM")] public string AAM { get; set; }
        [XmlElementAttribute(ElementName = "AAN")] public string AAN { get; set; }
        [XmlElementAttribute(ElementName = "AAO")] public string AAO { get; set; }
        [XmlElementAttribute(ElementName = "AAQ")] public string AAQ { get; set; }
        [XmlElementAttribute(ElementName = "ABA")] public string ABA { get; set; }
        [XmlElementAttribute(ElementName = "ABB")] public string ABB { get; set; }
        [XmlElementAttribute(ElementName = "ABC")] public string ABC { get; set; }
        [XmlElementAttribute(ElementName = "ABE")] public string ABE { get; set; }
        [XmlElementAttribute(ElementName = "ABF")] public string ABF { get; set; }
        [XmlElementAttribute(ElementName = "ABG")] public string ABG { get; set; }
        [XmlElementAttribute(ElementName = "ABH")] public string ABH { get; set; }
        [XmlElementAttribute(ElementName = "ABK")] public string ABK { get; set; }
        [XmlElementAttribute(ElementName = "ABL")] public string ABL { get; set; }
        [XmlElementAttribute(ElementName = "ABM")] public string ABM { get; set; }
        [XmlElementAttribute(ElementName = "ABN")] public string ABN { get; set; }
        [XmlElementAttribute(ElementName = "ABO")] public string ABO { get; set; }
        [XmlElementAttribute(ElementName = "ABP")] public string ABP { get; set; }
        [XmlElementAttribute(ElementName = "ABQ")] public string ABQ { get; set; }
        [XmlElementAttribute(ElementName = "ABR")] public string ABR { get; set; }
        [XmlElementAttribute(ElementName = "ABS")] public string ABS { get; set; }
        [XmlElementAttribute(ElementName = "ACA")] public string ACA { get; set; }
        [XmlElementAttribute(ElementName = "ACB")] public string ACB { get; set; }
        [XmlElementAttribute(ElementName = "ACC")] public string ACC { get; set; }
        [XmlElementAttribute(ElementName = "ACD")] public string ACD { get; set; }
        [XmlElementAttribute(ElementName = "ACE")] public string ACE { get; set; }
        [XmlElementAttribute(ElementName = "ACF")] public string ACF { get; set; }


        /// <summary>
        /// Typed as double, so the element text must parse as an XML double or deserialization
        /// fails; an absent element leaves 0, and the value is always written on serialization.
        /// </summary>
        [XmlElementAttribute(ElementName = "ACH")]
        public double ACH { get; set; }


        /// <summary>
        /// Same numeric handling as ACH: the text must parse as a double, a missing element leaves
        /// 0, and the value is always written.
        /// </summary>
        [XmlElementAttribute(ElementName = "ACI")]
        public double ACI { get; set; }
        [XmlElementAttribute(ElementName = "ACJ")] public string ACJ { get; set; }
        [XmlElementAttribute(ElementName = "ACK")] public string ACK { get; set; }
        [XmlElementAttribute(ElementName = "ACL")] public string ACL { get; set; }
        [XmlElementAttribute(ElementName = "ACM")] public string ACM { get; set; }
        [XmlElementAttribute(ElementName = "ACN")] public string ACN { get; set; }
        [XmlElementAttribute(ElementName = "ADA")] public string ADA { get; set; }
        [XmlElementAttribute(ElementName = "ADB")] public string ADB { get; set; }
        [XmlElementAttribute(ElementName = "ADC")] public string ADC { get; set; }
        [XmlElementAttribute(ElementName = "ADE")] public string ADE { get; set; }

        /// <summary>
        /// Because XmlElement is placed on a list, each item is written as its own ZC element
        /// directly inside the ZB element, with no wrapper element around the list; on reading,
        /// every ZC element found there becomes one item.
        /// </summary>
        [XmlElementAttribute(ElementName = "ZC")] public List<ZC> ZC { get; set; }

    }
    //ZC
    public class ZC
    {
        /// <summary>
        /// Same pattern as ZB's string fields: each property maps to the element of the same name
        /// and keeps its text as read, null when absent.
        /// </summary>
        [XmlElementAttribute(ElementName = "A")] public string A { get; set; }
        [XmlElementAttribute(ElementName = "B")] public string B { get; set; }
        [XmlElementAttribute(ElementName = "C")] public string C { get; set; }
        [XmlElementAttribute(ElementName = "D")] public string D { get; set; }
        [XmlElementAttribute(ElementName = "E")] public string E { get; set; }
        [XmlElementAttribute(ElementName = "F")] public string F { get; set; }
        [XmlElementAttribute(ElementName = "G")] public string G { get; set; }
        [XmlElementAttribute(ElementName = "H")] public string H { get; set; }
        [XmlElementAttribute(ElementName = "I")] public string I { get; set; }
        [XmlElementAttribute(ElementName = "J")] public string J { get; set; }





        [XmlElementAttribute(ElementName = "M")] public string M { get; set; }

        [XmlElementAttribute(ElementName = "N")] public string N { get; set; }
    }
}
