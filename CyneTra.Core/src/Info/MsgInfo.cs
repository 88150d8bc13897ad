/*
 * Carries one message: its text, category and optional data, flags that ask for messages to be
 * cleared or for validation status to be updated, and an optional table, field and asset ID to
 * locate the problem.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Info
{
    public class MsgInfo
    {
        public string? Description { get; set; }
        public MessageCategory Category { get; set; }
        public object? Data { get; set; }

        public bool ClearMessage { get; set; } = false;

        public bool IsValidation { get; set; } = false;//update validation status
        public string? ValidationCategory { get; set; }
        public string? WarningLevel { get; set; }

        //optional property for error location
        public string? Table { get; set; }
        public string? Field { get; set; }
        public string? AssetID { get; set; }
    }
}
