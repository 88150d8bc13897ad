/*
 * Declares an empty public class, EU_BEFDSSInfo, in the Survey namespace.
 */
using CyneTra.Core.Utl;
using System.Xml.Serialization;

namespace CyneTra.Core.Survey
{
    public class EU_BEFDSSInfo
    {
    }
}
