/*
 * Gives the reader a tab as its default delimiter and an argument-free constructor.
 */
namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        private string Delimiter { set; get; } = "\t";

        public SWMMInpReader()
        {

        }
    }
}
