# -*- coding: utf-8 -*-
"""AquaTwin script runner: runs a saved program's main file for the add-in.

The add-in calls RunScript with the saved main's path, its SHA-256, the collected inputs (JSON),
the run id, the name of the run's pipe and the program folder. The runner connects to that pipe,
says it is ready, takes the script API binding in reply, streams the program's output as log
frames, asks for console input through the pipe and ends with one complete message.
"""
import builtins
import hashlib
import json
import os
import sys
import tempfile
import traceback

import arcpy

MAXIMUM_FRAME = 8192
MAXIMUM_LOGS = 256 * 1024


class Toolbox(object):
    def __init__(self):
        self.label = "AquaTwin Script Runner"
        self.alias = "aquatwinrunner"
        self.tools = [RunScript]


class RunScript(object):
    def __init__(self):
        self.label = "Run Script"
        self.description = "Runs a saved AquaTwin program."
        self.canRunInBackground = False

    def getParameterInfo(self):
        names = ["script_path", "script_sha256", "inputs_json", "run_id", "pipe_name", "program_root"]
        return [arcpy.Parameter(displayName=name, name=name, datatype="GPString",
                                parameterType="Optional" if name == "inputs_json" else "Required",
                                direction="Input") for name in names]

    def execute(self, parameters, messages):
        path, sha256, inputs, run_id, pipe_name, root = [p.valueAsText or "" for p in parameters]
        with Channel(pipe_name) as channel:
            Run(channel, run_id).execute(path, sha256, inputs, root)


class Channel(object):
    """The run's pipe: \\\\.\\pipe\\<name> on Windows, the framework's socket elsewhere."""

    def __init__(self, name):
        if os.name == "nt":
            self.stream = open(r"\\.\pipe" + "\\" + name, "r+b", buffering=0)
        else:
            import socket
            connection = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
            connection.connect(os.path.join(tempfile.gettempdir(), "CoreFxPipe_" + name))
            self.stream = connection.makefile("rwb", buffering=0)
        self.pending = b""

    def __enter__(self):
        return self

    def __exit__(self, *error):
        self.stream.close()

    def send(self, message):
        self.stream.write(json.dumps(message).encode("utf-8") + b"\n")
        self.stream.flush()

    def receive(self):
        while b"\n" not in self.pending:
            chunk = self.stream.read(4096)
            if not chunk:
                raise EOFError("The add-in closed the run's pipe.")
            self.pending += chunk
        line, self.pending = self.pending.split(b"\n", 1)
        return json.loads(line.decode("utf-8"))


class Output(object):
    """A stream of the program (stdout or stderr) sent as log frames and kept for the result."""

    def __init__(self, run, name):
        self.run, self.name, self.text = run, name, ""

    def write(self, text):
        self.run.log(self, str(text))
        return len(text)

    def flush(self):
        pass


class Run(object):
    def __init__(self, channel, run_id):
        self.channel, self.run_id = channel, run_id
        self.sequence, self.logged, self.truncated, self.prompts = 0, 0, False, 0

    def log(self, stream, text):
        if self.truncated or not text:
            return
        data = text.encode("utf-8")
        while data:
            if self.logged + len(data[:MAXIMUM_FRAME]) > MAXIMUM_LOGS:
                self.frame(stream.name, "", True)
                return
            piece = data[:MAXIMUM_FRAME].decode("utf-8", "ignore")
            size = len(piece.encode("utf-8"))
            data = data[size:] if size else b""
            self.logged += size
            stream.text += piece
            self.frame(stream.name, piece, False)

    def frame(self, stream, text, truncated):
        self.sequence += 1
        self.truncated = truncated
        self.channel.send({"kind": "log", "runId": self.run_id, "sequence": self.sequence,
                           "stream": stream, "text": text, "truncated": truncated})

    def input(self, prompt=""):
        self.prompts += 1
        self.channel.send({"kind": "input", "runId": self.run_id, "promptId": self.prompts,
                           "prompt": str(prompt)})
        answer = self.channel.receive()
        if answer.get("kind") == "value":
            return answer.get("value", "")
        if answer.get("kind") == "eof":
            raise EOFError()
        raise KeyboardInterrupt()

    def execute(self, path, sha256, inputs_json, root):
        self.channel.send({"kind": "ready", "runId": self.run_id})
        bootstrap = self.channel.receive()
        stdout, stderr = Output(self, "stdout"), Output(self, "stderr")
        outcome, error = "completed", ""
        saved = sys.stdout, sys.stderr, builtins.input, list(sys.path)
        try:
            with open(path, "rb") as file:
                source = file.read()
            if hashlib.sha256(source).hexdigest() != sha256.lower():
                raise RuntimeError("The saved main changed after the run was approved.")
            sys.path[:0] = [root, os.path.dirname(os.path.abspath(__file__))]
            import aquatwin
            aquatwin._bind_pipe(bootstrap.get("api"))
            sys.stdout, sys.stderr, builtins.input = stdout, stderr, self.input
            scope = {"__name__": "__main__", "__file__": path}
            scope.update(json.loads(inputs_json or "{}"))
            exec(compile(source, path, "exec"), scope)
        except SystemExit as exit:
            if exit.code not in (None, 0):
                outcome, error = "failed", "The program exited with code %s." % (exit.code,)
        except KeyboardInterrupt:
            outcome, error = "canceled", "The run was stopped."
        except BaseException as failure:
            sys.stderr.write(traceback.format_exc())
            outcome, error = "failed", (str(failure) or type(failure).__name__)[:1000]
        finally:
            sys.stdout, sys.stderr, builtins.input, sys.path[:] = saved
        self.channel.send({"kind": "complete", "runId": self.run_id, "outcome": outcome,
                           "hasResult": False, "resultJson": None, "stdout": stdout.text,
                           "stderr": stderr.text, "truncated": self.truncated, "error": error})
