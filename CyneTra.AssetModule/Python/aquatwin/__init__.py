# -*- coding: utf-8 -*-
"""AquaTwin script API.

Saved programs reach the open project through the run's API pipe (bound by the script runner);
notebooks through the add-in's direct call (bound by AquaTwinNotebookSetup). Both carry the same
versioned JSON envelopes: each call returns the host's unchanged JSON result, and a refused or
failed call raises HostUnavailableError.
"""
import base64
import itertools
import json
import os
import tempfile
import time
import uuid

__all__ = ["HostUnavailableError", "ReadContent", "project_status", "capabilities", "read",
           "read_content", "preview_action", "run_action", "action_status", "cancel_action",
           "wait_action", "open_interaction", "interaction_state", "set_interaction_element",
           "invoke_interaction_element"]

_binding = None
_sequence = itertools.count(1)


class HostUnavailableError(Exception):
    """Host or runner unavailable; outcome records any submission uncertainty."""

    def __init__(self, message=None, code='host_unavailable', request_id=None, outcome='not_submitted', receipt=None):
        super().__init__(message or "The AquaTwin host is unavailable.")
        self.code, self.request_id, self.outcome, self.receipt = code, request_id, outcome, receipt


class ReadContent(object):
    def __init__(self, json, image=None):
        self.json, self.image = json, image


class _Pipe(object):
    def __init__(self, name):
        if os.name == "nt":
            self.stream = open(r"\\.\pipe" + "\\" + name, "r+b", buffering=0)
        else:
            import socket
            connection = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
            connection.connect(os.path.join(tempfile.gettempdir(), "CoreFxPipe_" + name))
            self.stream = connection.makefile("rwb", buffering=0)

    def __call__(self, request):
        self.stream.write(request + b"\n")
        self.stream.flush()
        line = b""
        while not line.endswith(b"\n"):
            chunk = self.stream.read(1)
            if not chunk:
                raise HostUnavailableError("The AquaTwin host closed the API pipe.", outcome="indeterminate")
            line += chunk
        return line


def _bind_pipe(api):
    """Called by the script runner with the run's API bootstrap (None when the host gave none)."""
    global _binding
    _binding = None if not api else (_Pipe(api["protocol"]), api["nonce"], api["generation"])


def _bind_direct(call, nonce, generation):
    """Called by the notebook setup with the direct call and the generation its preflight read."""
    global _binding
    _binding = (call, nonce, generation)


def _call(op, timeout, **fields):
    if _binding is None:
        raise HostUnavailableError("No AquaTwin API binding: run this from a saved program or a set-up notebook.")
    send, nonce, generation = _binding
    request_id = "%d:%s" % (next(_sequence), uuid.uuid4().hex)
    request = {"v": 1, "nonce": nonce, "request_id": request_id, "op": op, "generation": generation,
               "timeout_ms": int(timeout * 1000)}
    request.update(fields)
    answer = json.loads(send(json.dumps(request).encode("utf-8")).decode("utf-8"))
    if not answer.get("ok"):
        error = answer.get("error") or {}
        raise HostUnavailableError(error.get("message"), error.get("code", "host_error"), request_id,
                                   error.get("outcome", "indeterminate"))
    if "image" in answer:
        image = answer["image"]
        return ReadContent(answer["result"], image and {"media_type": image["media_type"],
                                                        "data": base64.b64decode(image["data_b64"])})
    return answer["result"]


def _json(value):
    return base64.b64encode(json.dumps(value).encode("utf-8")).decode("ascii")


def project_status(*, timeout=30.0):
    return _call("project_status", timeout)


def capabilities(*, include_unavailable=False, capability_ids=(), lane=None, domain=None, toolset=None, query=None, detail_level=None, offset=0, limit=20, timeout=30.0):
    fields = {"include_unavailable": include_unavailable, "capability_ids": list(capability_ids),
              "offset": offset, "limit": limit}
    for name, value in (("lane", lane), ("domain", domain), ("toolset", toolset), ("query", query), ("detail_level", detail_level)):
        if value is not None:
            fields[name] = value
    return _call("capabilities", timeout, **fields)


def read(capability_id, arguments, *, timeout=30.0):
    return _call("read", timeout, capability_id=capability_id, arguments_b64=_json(arguments))


def read_content(capability_id, arguments, *, timeout=30.0):
    result = _call("read_content", timeout, capability_id=capability_id, arguments_b64=_json(arguments))
    return result if isinstance(result, ReadContent) else ReadContent(result)


def preview_action(capability_id, arguments, *, timeout=30.0):
    return _call("preview_action", timeout, capability_id=capability_id, arguments_b64=_json(arguments))


def run_action(capability_id, arguments, *, confirmation_token=None, timeout=30.0):
    return _call("run_action", timeout, capability_id=capability_id, arguments_b64=_json(arguments),
                 confirmation_token=confirmation_token)


def action_status(capability_id, action_id, *, timeout=30.0):
    return _call("action_status", timeout, capability_id=capability_id, action_id=action_id)


def cancel_action(capability_id, action_id, *, timeout=30.0):
    return _call("cancel_action", timeout, capability_id=capability_id, action_id=action_id)


def wait_action(capability_id, action_id, *, timeout=30.0):
    """Polls the action's status until it leaves its running states or the timeout passes."""
    deadline = time.monotonic() + timeout
    while True:
        status = action_status(capability_id, action_id, timeout=timeout)
        state = str((status or {}).get("state", "")).lower()
        if state not in ("queued", "pending", "running", "accepted", "started") or time.monotonic() >= deadline:
            return status
        time.sleep(0.5)


def open_interaction(capability_id, arguments, *, host_kind='arcgis', timeout=30.0):
    return _call("open_interaction", timeout, capability_id=capability_id, host_kind=host_kind,
                 arguments_b64=_json(arguments))


def interaction_state(interaction_id, *, timeout=30.0):
    return _call("interaction_state", timeout, interaction_id=interaction_id)


def set_interaction_element(interaction_id, element_id, value, *, timeout=30.0):
    return _call("set_interaction_element", timeout, interaction_id=interaction_id, element_id=element_id,
                 value_b64=_json(value))


def invoke_interaction_element(interaction_id, element_id, arguments, *, timeout=30.0):
    return _call("invoke_interaction_element", timeout, interaction_id=interaction_id, element_id=element_id,
                 arguments_b64=_json(arguments))
