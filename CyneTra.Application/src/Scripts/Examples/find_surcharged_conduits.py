# Find surcharged conduits: query model output, export the matching rows to a new CSV and select
# the matching assets. The MaxDD surcharge ratio threshold is 1.
import json
import aquatwin

threshold = 1
query = {"assetDomain": "sewer", "assetType": "Conduit",
         "filters": [{"field": "MaxDD", "operator": ">=", "value": threshold, "source": "output"}]}
rows = aquatwin.read("asset.query.read", query)
print(json.dumps(rows, indent=2))
if rows.get("rows"):
    print(json.dumps(aquatwin.read("data.export", dict(query, format="csv")), indent=2))
    target = {"target": {"sourceKind": "assetQuery", "query": query}}
    print(json.dumps(aquatwin.run_action("host.asset.select", target), indent=2))
else:
    print("No conduit is surcharged; no file was written.")
