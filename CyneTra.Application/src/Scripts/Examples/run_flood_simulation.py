# Run a 1D/2D simulation and open Flood Viewer: run the active Sewer 2D model, then request the
# Flood Viewer. The launch response is not rendered completion.
import json
import aquatwin

receipt = aquatwin.run_action("model.simulation.run", {"mode": "2d"})
action_id = receipt.get("action_id") or receipt.get("actionId")
status = aquatwin.wait_action("model.simulation.run", action_id, timeout=7200) if action_id else receipt
print(json.dumps(status, indent=2))
print(json.dumps(aquatwin.open_interaction("sewer.2d.floodViewer.open", {}), indent=2))
