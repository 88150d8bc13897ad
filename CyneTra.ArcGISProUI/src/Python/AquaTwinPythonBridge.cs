/*
 * Serves a newline-delimited JSON request protocol over a named pipe for a script run. ServeAsync
 * splits the byte stream at newline bytes and hands each frame to InvokeAsync. InvokeAsync checks,
 * in order, size, strict UTF-8, unique top-level properties, version and nonce, peer and
 * admission, then generation and context, before dispatching by op. State-changing operations pass
 * through the action session together with the raw request bytes and are answered from receipts;
 * reads answer directly. Every frame gets exactly one reply envelope with ok true or false.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Serves one connection of a script run's API pipe. Requests and answers are the versioned JSON
/// envelopes of the direct notebook protocol, one per line. Each request must carry the run's
/// nonce and generation while the run's peer, admission and project scope still hold; operations
/// go to the run's action session and ports, and receipts answer for earlier requests.
/// </summary>
internal sealed class AquaTwinPythonBridge
{
  /// <summary>
  /// Two mebibytes (2,097,152 bytes) cap both a buffered partial line and an accepted request.
  /// </summary>
  private const int MaximumFrameBytes = 2 * 1024 * 1024;
  /// <summary>
  /// Throws on invalid UTF-8 instead of substituting replacement characters, and writes no byte
  /// order mark.
  /// </summary>
  private static readonly UTF8Encoding StrictUtf8 = new(false, true);

  private readonly IProjectStatusApplicationPort _projectStatus;
  private readonly AquaTwinPythonRunBinding _binding;
  /// <summary>
  /// Only the ports constructor fills _actions, _receipts and _ports together. InvokeAsync serves
  /// operations beyond project_status only when all three are set.
  /// </summary>
  private readonly AquaTwinPythonActionSession? _actions;
  private readonly PythonRunReceipts? _receipts;
  private readonly AquaTwinApplicationPorts? _ports;

  /// <summary>Serves project_status only: no actions or receipts are attached.</summary>
  internal AquaTwinPythonBridge(IProjectStatusApplicationPort projectStatus, AquaTwinPythonRunBinding binding)
  {
    _projectStatus = projectStatus ?? throw new ArgumentNullException(nameof(projectStatus));
    _binding = binding ?? throw new ArgumentNullException(nameof(binding));
  }

  internal AquaTwinPythonBridge(IProjectStatusApplicationPort projectStatus, AquaTwinPythonRunBinding binding,
    AquaTwinPythonActionSession actions, PythonRunReceipts receipts)
    : this(projectStatus, binding)
  {
    _actions = actions ?? throw new ArgumentNullException(nameof(actions));
    _receipts = receipts ?? throw new ArgumentNullException(nameof(receipts));
  }

  internal AquaTwinPythonBridge(AquaTwinApplicationPorts ports, AquaTwinPythonRunBinding binding,
    AquaTwinPythonActionSession actions, PythonRunReceipts receipts)
    : this(ports.ProjectStatus, binding, actions, receipts)
  {
    // Project status comes from the ports' own ProjectStatus port, passed through the chained
    // constructor.
    _ports = ports;
  }

  /// <summary>Answers each request line in turn until the peer disconnects or the run stops.</summary>
  internal async Task ServeAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
  {
    // buffer holds the bytes of the line still being received; chunk is reused for every read.
    var buffer = new MemoryStream();
    var chunk = new byte[8192];
    while (true)
    {
      int read = await pipe.ReadAsync(chunk, 0, chunk.Length, cancellationToken).ConfigureAwait(false);
      // A zero-byte read means the peer closed the pipe; an unterminated partial line is dropped
      // without an answer.
      if (read == 0)
        return;
      int start = 0;
      for (int index = 0; index < read; index++)
      {
        if (chunk[index] != (byte)'\n')
          continue;
        // Worked example: a chunk holding "ab\ncd" answers the frame made of any earlier buffered
        // bytes plus "ab", then leaves "cd" buffered for the next read.
        buffer.Write(chunk, start, index - start);
        start = index + 1;
        // Each request is answered and flushed before the next newline is examined, so replies
        // keep request order on the connection.
        byte[] answer = await InvokeAsync(buffer.ToArray(), cancellationToken).ConfigureAwait(false);
        buffer.SetLength(0);
        await pipe.WriteAsync(answer, 0, answer.Length, cancellationToken).ConfigureAwait(false);
        // A newline after each answer delimits replies the same way requests are delimited.
        await pipe.WriteAsync(new[] { (byte)'\n' }, 0, 1, cancellationToken).ConfigureAwait(false);
        await pipe.FlushAsync(cancellationToken).ConfigureAwait(false);
      }
      // Bytes after the last newline wait in buffer for the rest of their line.
      buffer.Write(chunk, start, read - start);
      // A frame that outgrows the limit ends the connection.
      if (buffer.Length > MaximumFrameBytes)
        return;
    }
  }

  /// <summary>Never throws for a bad request or a host failure: each becomes a failure envelope.</summary>
  internal async Task<byte[]> InvokeAsync(byte[] bytes, CancellationToken cancellationToken)
  {
    // requestId stays empty until it is parsed, so early failures answer with an empty request_id.
    string requestId = "";
    // called marks that the request may have reached the host. After that point, generic failures
    // report an indeterminate outcome instead of not_submitted.
    bool called = false;
    try
    {
      // An empty line also counts as an invalid size.
      if (bytes.Length == 0 || bytes.Length > MaximumFrameBytes)
        throw new ArgumentException("Invalid request size.");
      // Validates the whole frame as strict UTF-8 before parsing; the character count itself is
      // discarded.
      StrictUtf8.GetCharCount(bytes);
      // Depth 8 is enough for the envelope because nested arguments arrive as base64 strings and
      // are parsed separately in Payload with depth 64.
      using var document = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 8 });
      JsonElement root = document.RootElement;
      // Duplicate top-level keys are rejected so no field, such as nonce, can be read with two
      // different values.
      if (root.ValueKind != JsonValueKind.Object || !UniqueProperties(root))
        throw new ArgumentException("An unambiguous request object is required.");
      requestId = Identity(root, "request_id");
      // A wrong version and a wrong nonce give the same host_unavailable failure. A missing or
      // non-numeric v throws from GetProperty or GetInt32 and ends as invalid_request.
      if (root.GetProperty("v").GetInt32() != 1 || Identity(root, "nonce") != _binding.Nonce)
        throw new NotebookDirectException("host_unavailable", "The script run binding is unavailable.");
      if (!_binding.IsPeerAuthorized() || !_binding.IsAdmissionOpen())
        throw new NotebookDirectException("host_unavailable", "The application host is not accepting this script run.");
      // Generation and context are checked after peer and admission, so stale_context is reported
      // only to a caller that is otherwise accepted.
      if (Identity(root, "generation") != _binding.Generation || !_binding.IsContextCurrent())
        throw new NotebookDirectException("stale_context", "The project changed since the script run started.");
      string operation = Identity(root, "op");
      // capability_id is optional, but when present it must pass the same identity rules as the
      // other identity fields.
      string capabilityId = root.TryGetProperty("capability_id", out _) ? Identity(root, "capability_id") : "";
      if (operation == "project_status")
      {
        called = true;
        // With an action session attached, project status goes through it under the request ID.
        // Otherwise it goes straight to the port, with a call context carrying the run's caller
        // ID.
        ApplicationJsonResult status = _actions is null
          ? await _projectStatus.GetCurrentProjectStatusAsync(Context(requestId), cancellationToken).ConfigureAwait(false)
          : await _actions.ProjectStatusAsync(requestId, _projectStatus).ConfigureAwait(false);
        return Success(requestId, status.Utf8Json);
      }
      // All three are needed; the constructor with actions and receipts but no ports still serves
      // project status only.
      if (_actions is null || _receipts is null || _ports is null)
        throw new NotebookDirectException("unsupported_operation", "This connection serves project status only.");
      // The exact request frame travels with the parsed command into every state-changing call.
      byte[] validated = bytes;
      // called is set before the arguments are decoded below, so a malformed arguments_b64 in a
      // known operation is reported as host_error with an indeterminate outcome.
      called = true;
      switch (operation)
      {
        case "capabilities":
          // A missing port throws the host_unavailable failure built by Unavailable().
          return Success(requestId, (await _actions.DiscoverAsync(requestId,
            _ports.Capabilities ?? throw Unavailable(), Discovery(root)).ConfigureAwait(false)).Utf8Json);
        case "read":
          return Success(requestId, (await _actions.ReadAsync(requestId, _ports.Reads ?? throw Unavailable(),
            new ReadCapabilityCommand(capabilityId, Arguments(root))).ConfigureAwait(false)).Utf8Json);
        case "read_content":
          // read_content needs a Reads port that also implements the content interface, and its
          // answer always carries an image field.
          ApplicationReadResult content = await _actions.ReadContentAsync(requestId,
            _ports.Reads as IReadApplicationContentPort ?? throw Unavailable(),
            new ReadCapabilityCommand(capabilityId, Arguments(root))).ConfigureAwait(false);
          return Success(requestId, content.Json.Utf8Json, true, content.ImageAttachment);
        case "preview_action":
          return Receipt(requestId, await _actions.PreviewAsync(requestId, validated,
            new ActionPreviewCommand(capabilityId, Arguments(root))).ConfigureAwait(false));
        case "run_action":
          // A missing or non-string confirmation_token is passed on as null.
          string? token = root.TryGetProperty("confirmation_token", out JsonElement tokenElement)
            && tokenElement.ValueKind == JsonValueKind.String ? tokenElement.GetString() : null;
          return Receipt(requestId, await _actions.RunAsync(requestId, validated,
            new ActionRunCommand(capabilityId, token!, Arguments(root))).ConfigureAwait(false));
        case "action_status":
          return Success(requestId, (await _actions.StatusAsync(requestId,
            new ActionStatusCommand(capabilityId, Identity(root, "action_id"))).ConfigureAwait(false)).Utf8Json);
        case "cancel_action":
          return Receipt(requestId, await _actions.CancelAsync(requestId, validated,
            new ActionCancelCommand(capabilityId, Identity(root, "action_id"))).ConfigureAwait(false));
        case "open_interaction":
          return Receipt(requestId, await _actions.OpenInteractionAsync(requestId, validated,
            _ports.Interactions ?? throw Unavailable(),
            new OpenInteractionCommand(capabilityId, Identity(root, "host_kind"), Arguments(root))).ConfigureAwait(false));
        case "interaction_state":
          return Success(requestId, (await _actions.InteractionStateAsync(requestId, _ports.Interactions ?? throw Unavailable(),
            new InteractionStateCommand(Identity(root, "interaction_id"))).ConfigureAwait(false)).Utf8Json);
        case "set_interaction_element":
          return Receipt(requestId, await _actions.SetInteractionElementAsync(requestId, validated,
            _ports.Interactions ?? throw Unavailable(),
            new SetInteractionElementCommand(Identity(root, "interaction_id"), Identity(root, "element_id"),
              Payload(root, "value_b64", false))).ConfigureAwait(false));
        case "invoke_interaction_element":
          return Receipt(requestId, await _actions.InvokeInteractionElementAsync(requestId, validated,
            _ports.Interactions ?? throw Unavailable(),
            new InvokeInteractionElementCommand(Identity(root, "interaction_id"), Identity(root, "element_id"),
              Arguments(root))).ConfigureAwait(false));
        case "request_status":
        case "request_result":
          // Both look up the receipt of an earlier request named by target_request_id.
          // request_status returns only its metadata; request_result returns its body when one is
          // available.
          PythonReceiptSnapshot receipt = _receipts.Recover(Identity(root, "target_request_id"));
          return operation == "request_status" ? Status(requestId, receipt) : Receipt(requestId, receipt);
        default:
          called = false;
          // Unknown operations fail with unsupported_operation, and the outcome comes from the
          // exception itself.
          throw new NotebookDirectException("unsupported_operation", "This operation is not supported by the script run bridge.");
      }
    }
    catch (NotebookDirectException failure)
    {
      // Protocol failures keep their own code, message and outcome.
      return Failure(requestId, failure.Code, failure.Message, failure.Outcome);
    }
    catch (PythonReceiptException failure)
    {
      // Receipt failures hide the detail message; the outcome depends on whether the host may have
      // been reached.
      return Failure(requestId, failure.Code, "The request receipt is not available.", called ? "indeterminate" : "not_submitted");
    }
    catch (OperationCanceledException)
    {
      return Failure(requestId, "request_cancelled", "The script run stopped before the request finished.",
        called ? "indeterminate" : "not_submitted");
    }
    catch (Exception)
    {
      // Unexpected exceptions never expose their message. Before the host call they are invalid
      // requests; after it they are host errors with an indeterminate outcome.
      return Failure(requestId, called ? "host_error" : "invalid_request",
        called ? "The host operation failed; inspect its outcome before retrying." : "Invalid script run request.",
        called ? "indeterminate" : "not_submitted");
    }
  }

  /// <summary>True when no property name occurs twice in the object.</summary>
  internal static bool UniqueProperties(JsonElement element)
  {
    // Names are compared ordinally, so keys differing only in case are both allowed. Only the
    // object's own properties are checked, not nested ones.
    var names = new HashSet<string>(StringComparer.Ordinal);
    foreach (JsonProperty property in element.EnumerateObject())
      if (!names.Add(property.Name))
        return false;
    return true;
  }

  /// <summary>The request's arguments_b64 as a JSON object; absent means an empty object.</summary>
  internal static ApplicationJsonPayload Arguments(JsonElement root) => Payload(root, "arguments_b64", true);

  /// <summary>
  /// Decodes a base64 JSON field. With requireObject the JSON must be an object, and an absent
  /// field is an empty object; otherwise any JSON value is accepted and the field is required.
  /// </summary>
  internal static ApplicationJsonPayload Payload(JsonElement root, string name, bool requireObject)
  {
    // An explicit JSON null is treated like an absent field.
    if (!root.TryGetProperty(name, out JsonElement value) || value.ValueKind == JsonValueKind.Null)
    {
      if (!requireObject)
        throw new ArgumentException("A value is required.");
      return new ApplicationJsonPayload(Encoding.UTF8.GetBytes("{}"));
    }
    // A non-string field makes GetString throw, and invalid base64 makes FromBase64String throw;
    // both end as failure envelopes in InvokeAsync.
    byte[] json = Convert.FromBase64String(value.GetString() ?? throw new ArgumentException("Invalid payload."));
    StrictUtf8.GetCharCount(json);
    // The decoded JSON is parsed only to check it; the original bytes are passed on unchanged.
    using (var parsed = JsonDocument.Parse(json, new JsonDocumentOptions { MaxDepth = 64 }))
      if (requireObject && parsed.RootElement.ValueKind != JsonValueKind.Object)
        throw new ArgumentException("The arguments must be a JSON object.");
    return new ApplicationJsonPayload(json);
  }

  /// <summary>The capability discovery filters of a capabilities request; absent ones take their defaults.</summary>
  internal static CapabilityDiscoveryCommand Discovery(JsonElement root)
  {
    // Text treats non-string values as absent.
    string? Text(string name) => root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
      ? value.GetString()
      : null;
    var ids = new List<string>();
    if (root.TryGetProperty("capability_ids", out JsonElement idArray) && idArray.ValueKind == JsonValueKind.Array)
      foreach (JsonElement id in idArray.EnumerateArray())
        ids.Add(id.GetString() ?? throw new ArgumentException("Invalid capability id."));
    // Only literal true includes unavailable capabilities.
    bool includeUnavailable = root.TryGetProperty("include_unavailable", out JsonElement include)
      && include.ValueKind == JsonValueKind.True;
    int offset = root.TryGetProperty("offset", out JsonElement offsetElement) ? offsetElement.GetInt32() : 0;
    // offset and limit default to 0 and to the command's MaximumLimit. Present values must be
    // integers, and neither is range-checked here.
    int limit = root.TryGetProperty("limit", out JsonElement limitElement) ? limitElement.GetInt32() : CapabilityDiscoveryCommand.MaximumLimit;
    return new CapabilityDiscoveryCommand(includeUnavailable, ids, Text("lane"), Text("domain"), Text("toolset"),
      Text("query"), Text("detail_level"), offset, limit);
  }

  private static NotebookDirectException Unavailable() =>
    new("host_unavailable", "The application host does not serve this operation.");

  private ApplicationCallContext Context(string requestId) => new(requestId, _binding.CallerId);

  /// <summary>
  /// Identity fields are required strings of 1 to 256 characters without leading or trailing
  /// whitespace. For example, " abc" or an all-space value fails, and a missing field throws from
  /// GetProperty.
  /// </summary>
  private static string Identity(JsonElement root, string name)
  {
    string? value = root.GetProperty(name).GetString();
    if (string.IsNullOrWhiteSpace(value) || value.Length > 256 || value != value.Trim())
      throw new ArgumentException("Invalid identity.");
    return value;
  }

  /// <summary>A completed receipt answers with its result; any other state is pending.</summary>
  private static byte[] Receipt(string requestId, PythonReceiptSnapshot receipt) =>
    receipt.BodyAvailable
      ? Success(requestId, receipt.Result.Utf8Json, pending: receipt.State != "completed")
      : Status(requestId, receipt);

  /// <summary>
  /// Reports the receipt's metadata as the result; pending is set unless the state is completed.
  /// </summary>
  private static byte[] Status(string requestId, PythonReceiptSnapshot receipt) =>
    Success(requestId, JsonSerializer.SerializeToUtf8Bytes(new
    {
      request_id = receipt.RequestId,
      operation = receipt.Operation,
      state = receipt.State,
      action_id = receipt.ActionId,
      interaction_id = receipt.InteractionId,
      body_available = receipt.BodyAvailable
    }), pending: receipt.State != "completed");

  /// <summary>
  /// The result is parsed and re-written into the envelope, so it must be valid JSON. An invalid
  /// result throws, and InvokeAsync turns that into a failure envelope.
  /// </summary>
  private static byte[] Success(string requestId, ReadOnlyMemory<byte> result, bool content = false,
    ApplicationImageAttachment? image = null, bool pending = false)
  {
    using var parsed = JsonDocument.Parse(result);
    using var stream = new MemoryStream();
    using (var writer = new Utf8JsonWriter(stream))
    {
      writer.WriteStartObject();
      writer.WriteNumber("v", 1);
      writer.WriteString("request_id", requestId);
      writer.WriteBoolean("ok", true);
      if (pending) writer.WriteBoolean("pending", true);
      writer.WritePropertyName("result");
      parsed.RootElement.WriteTo(writer);
      // Only read_content answers carry an image key, written as null when there is no attachment.
      if (content)
      {
        writer.WritePropertyName("image");
        if (image is null) writer.WriteNullValue();
        else
        {
          writer.WriteStartObject();
          writer.WriteString("media_type", image.MediaType);
          writer.WriteBase64String("data_b64", image.Bytes);
          writer.WriteEndObject();
        }
      }
      writer.WriteEndObject();
    }
    return stream.ToArray();
  }

  /// <summary>
  /// Failure envelopes mark the transport as pipe and never include a result.
  /// </summary>
  private static byte[] Failure(string requestId, string code, string message, string outcome) =>
    JsonSerializer.SerializeToUtf8Bytes(new
    {
      v = 1,
      request_id = requestId,
      ok = false,
      error = new { code, message, outcome, transport = "pipe" }
    });
}
