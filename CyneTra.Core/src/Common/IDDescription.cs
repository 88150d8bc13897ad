/*
 * A row pairing an asset ID with its type and description, all set through the constructor and
 * marked read-only for display.
 */
using System.ComponentModel;

namespace CyneTra.Core.Common;

public class IDDescription
{
    [ReadOnly(true)]
    public string AssetID { get; set; }

    [ReadOnly(true)]
    public string Type { get; set; }

    [ReadOnly(true)]
    public string Description { get; set; }

    public IDDescription(string sID, string sType, string sDescipt)
    {
        this.AssetID = sID;
        this.Type = sType;
        this.Description = sDescipt;
    }
}
