# -*- coding: utf-8 -*-
"""AquaTwin notebook setup, run by a notebook's first cell:

    import os; exec(open(os.environ["AQUATWIN_NOTEBOOK_SETUP_V1"]).read())

It puts the add-in's Python folder on the path, checks that its direct bridge is the one the
add-in published, and connects the aquatwin API to the open project.
"""
import hashlib
import json
import os
import sys

_folder = os.path.dirname(os.path.abspath(os.environ["AQUATWIN_NOTEBOOK_SETUP_V1"]))
if _folder not in sys.path:
    sys.path.insert(0, _folder)
with open(os.path.join(_folder, "aquatwin", "_direct.py"), "rb") as _bridge:
    if hashlib.sha256(_bridge.read()).hexdigest().upper() != json.loads(os.environ["AQUATWIN_NOTEBOOK_DIRECT_V1"])["bridgeHash"]:
        raise RuntimeError("The AquaTwin notebook bridge changed since the add-in started. Restart ArcGIS Pro.")
import aquatwin
from aquatwin import _direct
print("AquaTwin notebook API connected (host %s)." % _direct.connect()["AssemblyVersion"])
