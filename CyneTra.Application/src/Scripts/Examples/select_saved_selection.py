# Select and zoom to a saved selection: apply an existing saved selection, then zoom to its assets.
# Edit the saved selection's name. The map selection and view change.
import json
import aquatwin

selection = "My selection"
target = {"target": {"sourceKind": "savedSelection", "sourceName": selection}}
print(json.dumps(aquatwin.run_action("host.asset.select", target), indent=2))
print(json.dumps(aquatwin.run_action("host.asset.zoom", target), indent=2))
