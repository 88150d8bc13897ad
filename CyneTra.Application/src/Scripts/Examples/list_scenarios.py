# List scenarios: list the model's scenarios and the active one.
import json
import aquatwin

result = aquatwin.read("model.scenario.list", {})
print(json.dumps(result, indent=2))
