# Query assets by attribute: find Sewer Gravity Mains with diameter at most 8 and report diameter
# and material. Prints every matching row within the provider's scan bounds as JSON.
import json
import aquatwin

query = {"assetDomain": "sewer", "assetType": "Gravity Main",
         "filters": [{"field": "diameter", "operator": "<=", "value": 8}],
         "fields": ["diameter", "material"]}
print(json.dumps(aquatwin.read("asset.query.read", query), indent=2))
