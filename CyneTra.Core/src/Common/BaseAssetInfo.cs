namespace CyneTra.Core;

/// <summary>A result row that belongs to one asset (risk, rehab, outage ... results); reports select the asset by AssetId.</summary>
public abstract class BaseAssetInfo
{
    public virtual string AssetId { get; set; }
}
