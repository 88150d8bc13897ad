# Inspect project: print the current project's status without changing project data.
import json
import aquatwin

print(json.dumps(aquatwin.project_status(), indent=2))
