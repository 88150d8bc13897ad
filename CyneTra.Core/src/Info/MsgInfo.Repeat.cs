/*
 * Carries one message with its description and category, a flag for clearing messages and an
 * arbitrary data object. It can also hold validation details naming the table, field and asset
 * involved.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Info
{
    public class MsgInfo
    {
        public string Description { get; set; }
        public MessageCategory Category { get; set; }

        public bool ClearMessage { get; set; } = false;

        public object Data { get; set; }

        public bool IsValidation { get; set; }
        public string ValidationCategory { get; set; }
        public string WarningLevel { get; set; }
        public string Table { get; set; }
        public string Field { get; set; }
        public string AssetID { get; set; }


    }
}
