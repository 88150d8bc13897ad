# -*- coding: utf-8 -*-
"""Direct notebook transport of the AquaTwin script API.

A notebook runs in the host's own Python, inside the host's process. The add-in publishes its
direct call in AQUATWIN_NOTEBOOK_DIRECT_V1 (process id, call address, nonce, bridge hash); this
module checks that the descriptor belongs to this process, calls the address with each request
and binds the aquatwin API to the generation the preflight reads.
"""
import ctypes
import json
import os
import uuid

DESCRIPTOR_VARIABLE = "AQUATWIN_NOTEBOOK_DIRECT_V1"
RESPONSE_CAPACITY = 20 * 1024 * 1024
_CALL = ctypes.CFUNCTYPE(ctypes.c_int, ctypes.c_void_p, ctypes.c_int, ctypes.c_void_p, ctypes.c_int)


def descriptor():
    text = os.environ.get(DESCRIPTOR_VARIABLE)
    if not text:
        raise RuntimeError("The AquaTwin direct notebook host is not running in this process.")
    value = json.loads(text)
    if value.get("version") != 1 or value.get("pid") != os.getpid():
        raise RuntimeError("The AquaTwin direct notebook descriptor belongs to another process.")
    return value


class DirectCall(object):
    def __init__(self, address):
        self.function = _CALL(int(address, 16))
        self.response = ctypes.create_string_buffer(RESPONSE_CAPACITY)

    def __call__(self, request):
        written = self.function(ctypes.c_char_p(request), len(request), self.response, RESPONSE_CAPACITY)
        if written < 0:
            raise RuntimeError("The AquaTwin direct call failed (%d)." % written)
        return self.response.raw[:written]


def connect():
    """Checks the host with a preflight call and binds the aquatwin API to its generation."""
    import aquatwin
    value = descriptor()
    call = DirectCall(value["address"])
    request = {"v": 1, "nonce": value["nonce"], "request_id": "1:" + uuid.uuid4().hex,
               "op": "preflight", "timeout_ms": 30000}
    answer = json.loads(call(json.dumps(request).encode("utf-8")).decode("utf-8"))
    if not answer.get("ok"):
        raise aquatwin.HostUnavailableError(answer["error"]["message"], answer["error"]["code"])
    aquatwin._bind_direct(call, value["nonce"], answer["result"]["Generation"])
    return answer["result"]
