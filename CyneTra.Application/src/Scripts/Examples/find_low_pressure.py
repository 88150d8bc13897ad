# Find low-pressure junctions: query model output, export the matching rows to a new CSV and
# select the matching assets. Review the pressure units before using 40.
import json
import aquatwin

threshold = 40
query = {"assetDomain": "water", "assetType": "Junction",
         "filters": [{"field": "Pressure", "operator": "<", "value": threshold, "source": "output"}]}
rows = aquatwin.read("asset.query.read", query)
print(json.dumps(rows, indent=2))
if rows.get("rows"):
    print(json.dumps(aquatwin.read("data.export", dict(query, format="csv")), indent=2))
    target = {"target": {"sourceKind": "assetQuery", "query": query}}
    print(json.dumps(aquatwin.run_action("host.asset.select", target), indent=2))
else:
    print("No junction is below %s; no file was written." % threshold)
