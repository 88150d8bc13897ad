# Run a scenario batch: activate and run each named scenario with the standard simulation.
# Edit the scenario names. Stops at the first failure; there is no rollback.
import json
import aquatwin

scenarios = ["Base"]
for name in scenarios:
    for capability, arguments in (("model.scenario.activate", {"scenarioName": name}),
                                  ("model.simulation.run", {"mode": "standard"})):
        receipt = aquatwin.run_action(capability, arguments)
        action_id = receipt.get("action_id") or receipt.get("actionId")
        status = aquatwin.wait_action(capability, action_id, timeout=3600) if action_id else receipt
        print(name, capability, json.dumps(status))
        if str(status.get("state", "completed")).lower() not in ("completed", "succeeded"):
            raise SystemExit("Scenario %s stopped at %s." % (name, capability))
