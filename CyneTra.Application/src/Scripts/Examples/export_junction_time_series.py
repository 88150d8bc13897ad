# Export junction pressure time series: export the saved Junction Pressure and Demand across all
# saved time steps as JSONL. The API places the export.
import json
import aquatwin

result = aquatwin.read("data.export", {"assetDomain": "water", "assetType": "Junction",
                                        "fields": ["Pressure", "Demand"], "timeSteps": "all", "format": "jsonl"})
print(json.dumps(result, indent=2))
print("Complete:", result.get("complete", result.get("isComplete")))
