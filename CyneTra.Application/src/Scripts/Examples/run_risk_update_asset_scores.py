# Copy saved Risk, LOF and COF to asset fields: copy the saved Risk, total LOF and total COF scores
# to three DOUBLE fields by asset ID. Does not run analyses. Edit the constants for your project.
import arcpy
import aquatwin

RISK_ID = "Risk1"
TARGET_LAYER = r"C:\Data\Asset.gdb\GravityMain"
ID_FIELD = "ASSETID"
FIELDS = {"risk": "RISK_SCORE", "lof": "LOF_TOTAL", "cof": "COF_TOTAL"}

rows = aquatwin.read("asset.risk.result.read", {"datasetId": RISK_ID}).get("rows", [])
scores = {str(row.get("assetId")): row for row in rows}
existing = {field.name for field in arcpy.ListFields(TARGET_LAYER)}
for field in FIELDS.values():
    if field not in existing:
        arcpy.management.AddField(TARGET_LAYER, field, "DOUBLE")
updated = 0
with arcpy.da.UpdateCursor(TARGET_LAYER, [ID_FIELD] + list(FIELDS.values())) as cursor:
    for row in cursor:
        score = scores.get(str(row[0]))
        if score:
            cursor.updateRow([row[0]] + [score.get(key) for key in FIELDS])
            updated += 1
print("Updated %d assets." % updated)
