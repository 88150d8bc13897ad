# List an asset's fields (asset): read one asset's field names and values.
# Edit the asset type and its exact, quoted ID.
import aquatwin

asset_type = "Gravity Main"
asset_id = "1"
result = aquatwin.read("asset.attributes.read", {"assetDomain": "sewer", "assetType": asset_type, "assetId": asset_id})
rows = result.get("rows") if isinstance(result, dict) else None
if not rows:
    print("No row for %s %s." % (asset_type, asset_id))
for row in rows or []:
    for name, value in (row.items() if isinstance(row, dict) else []):
        print("%s: %s" % (name, value))
