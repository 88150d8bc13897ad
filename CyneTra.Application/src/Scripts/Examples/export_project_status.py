# aquatwin-inputs: {"destination": {"type": "string", "format": "folder", "description": "Existing folder for the JSON file"}}
# Export project status: save the project status as a new JSON file in the folder given at run time.
# Existing files are not overwritten; project data is unchanged.
import json
import os
import time
import aquatwin

path = os.path.join(destination, "project-status-%s.json" % time.strftime("%Y%m%d-%H%M%S"))
with open(path, "x", encoding="utf-8") as file:
    json.dump(aquatwin.project_status(), file, indent=2)
print(path)
