// Stands in for the host's running of a Python toolbox (.pyt) tool. The host runs the tool in its
// own Python with arcpy; here the machine's python3 loads the toolbox with a plain arcpy of the
// members a toolbox touches (Parameter, AddMessage/AddWarning/AddError), gives the tool's
// parameters the values in order and calls its execute. Printed messages become the result's
// messages; a raised exception fails the result; cancelling ends the process.
using System.Diagnostics;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    internal static class PythonToolbox
    {
        /// <summary>
        /// The tool's execute gets None as its messages argument here, whereas ArcGIS passes a
        /// messages object, so a tool that calls messages.addMessage fails. Parameter values also
        /// stay the strings sent in, while arcpy converts them by the parameter's datatype.
        /// </summary>
        private const string Driver = @"
import importlib.machinery, importlib.util, json, sys, types
arcpy = types.ModuleType('arcpy')
class Parameter:
    def __init__(self, displayName=None, name=None, datatype=None, parameterType=None, direction=None, **other):
        self.displayName, self.name, self.datatype = displayName, name, datatype
        self.parameterType, self.direction, self.value = parameterType, direction, None
    @property
    def valueAsText(self): return None if self.value is None else str(self.value)
def say(kind): return lambda text: print(json.dumps([kind, str(text)]), flush=True)
arcpy.Parameter, arcpy.AddMessage, arcpy.AddWarning, arcpy.AddError = Parameter, say(0), say(1), say(2)
sys.modules['arcpy'] = arcpy
toolbox_path, tool_name, values = sys.argv[1], sys.argv[2], json.loads(sys.stdin.readline())
spec = importlib.util.spec_from_loader('toolbox', importlib.machinery.SourceFileLoader('toolbox', toolbox_path))
toolbox = importlib.util.module_from_spec(spec); spec.loader.exec_module(toolbox)
tool = next(t for t in toolbox.Toolbox().tools if t.__name__ == tool_name)()
parameters = tool.getParameterInfo()
for parameter, value in zip(parameters, values): parameter.value = value if value != '' else None
tool.execute(parameters, None)
";

        internal static async Task<IGPResult> ExecuteAsync(string toolPath, IEnumerable<string> values, CancellationToken? cancellationToken)
        {
            var token = cancellationToken ?? CancellationToken.None;
            if (token.IsCancellationRequested) return Result(false, true, new GPMessage(GPMessageType.Error, 1, toolPath + " was cancelled before it started."));
            if (!File.Exists(Path.GetDirectoryName(toolPath))) return Result(true, false, new GPMessage(GPMessageType.Error, 1, toolPath + ": the toolbox was not found."));
            var info = new ProcessStartInfo("python3")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
                Arguments = "-c \"import base64; exec(base64.b64decode('" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Driver)) +
                    "'))\" \"" + Path.GetDirectoryName(toolPath) + "\" \"" + Path.GetFileName(toolPath) + "\""
            };
            var messages = new List<IGPMessage>();
            using var process = Process.Start(info)!;
            await process.StandardInput.WriteLineAsync(System.Text.Json.JsonSerializer.Serialize(values)).ConfigureAwait(false);
            process.StandardInput.Close();
            var errors = process.StandardError.ReadToEndAsync();
            using (token.Register(() => { try { process.Kill(); } catch (InvalidOperationException) { } }))
            {
                while (await process.StandardOutput.ReadLineAsync().ConfigureAwait(false) is { } line)
                {
                    try
                    {
                        var message = System.Text.Json.JsonSerializer.Deserialize<object[]>(line)!;
                        messages.Add(new GPMessage((GPMessageType)int.Parse(message[0].ToString()!), 0, message[1].ToString()!));
                    }
                    catch (System.Text.Json.JsonException) { messages.Add(new GPMessage(GPMessageType.Informative, 0, line)); }
                }
                process.WaitForExit();
            }
            string error = await errors.ConfigureAwait(false);
            if (token.IsCancellationRequested) return Result(false, true, messages.Append(new GPMessage(GPMessageType.Error, 1, toolPath + " was cancelled.")).ToArray());
            if (process.ExitCode != 0) messages.Add(new GPMessage(GPMessageType.Error, 1, error.Trim()));
            return Result(process.ExitCode != 0, false, messages.ToArray());
        }

        private static IGPResult Result(bool failed, bool canceled, params IGPMessage[] messages) =>
            new GPResult { IsFailed = failed, IsCanceled = canceled, ErrorCode = failed || canceled ? 1 : 0, Messages = messages };
    }
}
