/*
 * Adds nothing to ClassInfo; constructing one just runs the base constructor, which assigns a new
 * UID.
 */
namespace CyneTra.Core.Risk
{
    public class LOFClassInfo : ClassInfo
    {
        public LOFClassInfo():base() { }
    }
}
