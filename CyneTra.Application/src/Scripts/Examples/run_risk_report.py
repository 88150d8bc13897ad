# Run a risk analysis and report results: run Risk, then export its saved results to a new CSV.
# Edit the Risk name. The CSV is written only when result rows exist.
import json
import aquatwin

risk = "Risk1"
receipt = aquatwin.run_action("asset.risk.run", {"riskName": risk})
action_id = receipt.get("action_id") or receipt.get("actionId")
status = aquatwin.wait_action("asset.risk.run", action_id, timeout=3600) if action_id else receipt
print(json.dumps(status, indent=2))
rows = aquatwin.read("asset.risk.result.read", {"datasetId": risk})
if rows.get("rows"):
    print(json.dumps(aquatwin.read("data.export", {"capabilityId": "asset.risk.result.read", "arguments": {"datasetId": risk}, "format": "csv"}), indent=2))
else:
    print("The Risk has no result rows; no file was written.")
