# Read one asset's risk build-up: inspect one asset's current risk components in raw view.
# Edit the asset ID. No analysis is run.
import json
import aquatwin

asset_id = "1"
result = aquatwin.read("asset.risk.assetBuildUp.read", {"assetDomain": "sewer", "assetType": "Gravity Main", "assetId": asset_id, "view": "raw"})
print(json.dumps(result, indent=2))
