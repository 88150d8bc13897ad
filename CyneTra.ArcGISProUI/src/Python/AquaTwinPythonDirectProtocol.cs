/*
 * Exposes an unmanaged, Cdecl-callable entry point that takes a UTF-8 JSON request from caller
 * memory, checks it against a per-operation field allow-list, and writes a JSON envelope back into
 * the caller's buffer. InvokeNative handles the raw buffers and reports its own failures as
 * negative codes. Invoke parses the request, checks the nonce, the probe's worker context and the
 * generation, builds a NotebookDirectRequest and passes it to the execute callback under a
 * timeout. The _busy flag lets only one call past validation at a time, and every exception
 * becomes a Failure envelope that carries the request id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

internal sealed class AquaTwinPythonDirectProtocol
{
  /// <summary>
  /// Passing true as the second argument makes decoding throw on invalid bytes, so Invoke rejects
  /// malformed UTF-8 before any JSON parsing.
  /// </summary>
  private static readonly UTF8Encoding StrictUtf8 = new(false, true);
  /// <summary>
  /// Kept in a field so the delegate stays reachable while native code calls through Address; if it
  /// were collected, the function pointer would dangle.
  /// </summary>
  private readonly DirectCall _callback;
  private readonly Func<NotebookDirectProbe> _probe;
  private readonly Func<NotebookDirectRequest, CancellationToken, NotebookDirectResult> _execute;
  /// <summary>
  /// 0 when idle and 1 while a validated call is running; Invoke sets it by compare-exchange and
  /// clears it in finally.
  /// </summary>
  private int _busy;

  internal AquaTwinPythonDirectProtocol(string nonce, Func<NotebookDirectProbe> probe, Func<NotebookDirectRequest, CancellationToken, NotebookDirectResult> execute)
  {
    Nonce = nonce;
    _probe = probe;
    _execute = execute;
    _callback = InvokeNative;
    Address = Marshal.GetFunctionPointerForDelegate(_callback);
  }

  internal string Nonce { get; }
  internal nint Address { get; }

  /// <summary>
  /// Returns the byte count written, or -1 for null pointers, a request outside 1 byte to 2 MiB, or
  /// a response buffer that is not exactly 20 MiB, -2 when the envelope does not fit, and -3 when
  /// copying or Invoke throws.
  /// </summary>
  internal int InvokeNative(nint request, int requestLength, nint response, int responseCapacity)
  {
    if (request == 0 || response == 0 || requestLength is < 1 or > 2 * 1024 * 1024 ||
        responseCapacity != 20 * 1024 * 1024)
      return -1;
    try
    {
      var managedRequest = new byte[requestLength];
      Marshal.Copy(request, managedRequest, 0, managedRequest.Length);
      var managedResponse = Invoke(managedRequest);
      if (managedResponse.Length > responseCapacity) return -2;
      Marshal.Copy(managedResponse, 0, response, managedResponse.Length);
      return managedResponse.Length;
    }
    catch (Exception)
    {
      return -3;
    }
  }

  internal byte[] Invoke(byte[] bytes)
  {
    string requestId = "";
    // called separates failures before execute ("not_submitted") from failures after it
    // ("indeterminate"); occupiedNativeRenter makes sure only the call that took _busy releases
    // it.
    bool called = false, occupiedNativeRenter = false;
    try
    {
      if (bytes.Length == 0 || bytes.Length > 2 * 1024 * 1024)
        throw new ArgumentException("Invalid request size.");
      // The count is thrown away; the call is there only so invalid UTF-8 throws.
      StrictUtf8.GetCharCount(bytes);
      using var document = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 8 });
      var root = document.RootElement;
      if (root.ValueKind != JsonValueKind.Object || !AquaTwinPythonBridge.UniqueProperties(root))
        throw new ArgumentException("An unambiguous request object is required.");
      requestId = Identity(root, "request_id");
      // A wrong version or nonce is reported as host_unavailable, not invalid_request; requestId
      // was read first so this failure still carries it.
      if (root.GetProperty("v").GetInt32() != 1 || Identity(root, "nonce") != Nonce)
        throw new NotebookDirectException("host_unavailable", "The direct notebook binding is unavailable.", "not_submitted");
      string operation = Identity(root, "op");
      // The allowed names are the common fields, plus generation for every operation except
      // preflight, plus the operation's own fields; e.g. run_action allows nine names, and an
      // unknown op throws inside the switch.
      var allowed = new HashSet<string>(StringComparer.Ordinal) { "v", "nonce", "request_id", "op", "timeout_ms" };
      if (operation != "preflight") allowed.Add("generation");
      allowed.UnionWith(operation switch
      {
        "preflight" or "project_status" => [],
        "capabilities" => ["include_unavailable", "capability_ids", "lane", "domain", "toolset", "query", "detail_level", "offset", "limit"],
        "read" or "read_content" or "preview_action" => ["capability_id", "arguments_b64"],
        "run_action" => ["capability_id", "arguments_b64", "confirmation_token"],
        "request_status" or "request_result" or "cancel_request" => ["target_request_id"],
        "action_status" or "cancel_action" => ["capability_id", "action_id"],
        "open_interaction" => ["capability_id", "host_kind", "arguments_b64"],
        "interaction_state" => ["interaction_id"],
        "set_interaction_element" => ["interaction_id", "element_id", "value_b64"],
        "invoke_interaction_element" => ["interaction_id", "element_id", "arguments_b64"],
        _ => throw new NotebookDirectException("unsupported_operation", "This operation is not supported by the direct notebook bridge.", "not_submitted")
      });
      // Extra fields are rejected here, while missing required fields throw later from GetProperty
      // and come back as invalid_request because called is still false.
      foreach (var property in root.EnumerateObject())
        if (!allowed.Contains(property.Name)) throw new ArgumentException("Unexpected direct request field.");
      int timeout = root.GetProperty("timeout_ms").GetInt32();
      if (timeout < 1 || timeout > 120_000) throw new ArgumentException("Invalid timeout.");
      // The busy check comes after validation, so malformed requests never take the slot; a
      // concurrent valid call gets host_busy.
      if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
        throw new NotebookDirectException("host_busy", "Another direct notebook call is active.", "not_submitted");
      occupiedNativeRenter = true;
      var probe = _probe();
      // preflight returns the probe snapshot before the worker and generation checks, so a caller
      // can inspect the context before sending real operations.
      if (operation == "preflight")
      {
        var probeJson = JsonSerializer.SerializeToUtf8Bytes(new
        {
          probe.Pid,
          probe.NativeThreadId,
          probe.OnWorker,
          probe.NestedInline,
          probe.Generation,
          probe.AssemblyVersion,
          probe.RequestSequence
        });
        return Success(requestId, probeJson);
      }
      if (!probe.OnWorker || !probe.NestedInline)
        throw new NotebookDirectException("host_unavailable", "The direct notebook call is not on the supported Pro worker context.", "not_submitted");
      string generation = Identity(root, "generation");
      // The generation must equal the probe's current value; a mismatch means the binding changed
      // since setup.
      if (generation != probe.Generation)
        throw new NotebookDirectException("stale_context", "The project binding changed. Run the setup cell again.", "not_submitted");
      string capabilityId = root.TryGetProperty("capability_id", out _) ? Identity(root, "capability_id") : "";
      string? hostKind = operation == "open_interaction" ? Identity(root, "host_kind") : null;
      // read, run and interaction calls decode arguments_b64, set_interaction_element decodes
      // value_b64, and every other operation gets an empty JSON object.
      var payload = operation is "read" or "read_content" or "preview_action" or "run_action" or "open_interaction" or "invoke_interaction_element"
        ? AquaTwinPythonBridge.Arguments(root)
        : operation == "set_interaction_element"
          ? AquaTwinPythonBridge.Payload(root, "value_b64", false)
          : new ApplicationJsonPayload(Encoding.UTF8.GetBytes("{}"));
      var direct = new NotebookDirectRequest(requestId, operation, generation, capabilityId, hostKind, payload, timeout)
      {
        Sequence = RequestSequence(requestId),
        Discovery = operation == "capabilities" ? AquaTwinPythonBridge.Discovery(root) : null,
        ConfirmationToken = operation == "run_action" && root.GetProperty("confirmation_token").ValueKind != JsonValueKind.Null
          ? root.GetProperty("confirmation_token").GetString() : null,
        ActionId = operation is "action_status" or "cancel_action" ? Identity(root, "action_id") : null,
        InteractionId = operation is "interaction_state" or "set_interaction_element" or "invoke_interaction_element" ? Identity(root, "interaction_id") : null,
        ElementId = operation is "set_interaction_element" or "invoke_interaction_element" ? Identity(root, "element_id") : null,
        TargetRequestId = operation is "request_status" or "request_result" or "cancel_request" ? Identity(root, "target_request_id") : null
      };
      // Cancellation fires after timeout milliseconds; execute only sees it if it watches the
      // token.
      using var cancellation = new CancellationTokenSource(timeout);
      // Set just before execute, so a timeout or error from here on, including a bad result in
      // Success, is reported as indeterminate.
      called = true;
      var result = _execute(direct, cancellation.Token);
      // The image property is written when the result is marked as content, or when read_content
      // finishes without pending.
      return Success(requestId, result.Json.Utf8Json,
        result.IsContent || (operation == "read_content" && !result.IsPending), result.Image, result.IsPending);
    }
    catch (NotebookDirectException failure)
    {
      return Failure(requestId, failure.Code, failure.Message, failure.Outcome);
    }
    catch (OperationCanceledException)
    {
      return Failure(requestId, "wait_timeout", "The direct operation observed its cancellation deadline.",
        called ? "indeterminate" : "not_submitted");
    }
    catch (Exception)
    {
      return Failure(requestId, called ? "host_error" : "invalid_request",
        called ? "The direct host operation failed; inspect its outcome before retrying." : "Invalid direct notebook request.",
        called ? "indeterminate" : "not_submitted");
    }
    finally
    {
      // Releases the busy slot only when this call took it.
      if (occupiedNativeRenter) Volatile.Write(ref _busy, 0);
    }
  }

  /// <summary>
  /// project_status always qualifies; the two program capabilities qualify for read and
  /// read_content; rows.read qualifies only with no host kind and arguments such as
  /// {"assetDomain":"water","assetType":"Pipe","limit":25}. A limit of 26, or no limit at all, does
  /// not qualify.
  /// </summary>
  internal static bool IsQualifiedInline(NotebookDirectRequest request)
  {
    if (request.Operation == "project_status") return true;
    if (request.Operation is not ("read" or "read_content")) return false;
    if (request.CapabilityId is "automation.program.list" or "automation.program.read") return true;
    if (request.CapabilityId != "asset.digitalTwin.rows.read" || request.HostKind is not null) return false;
    using var document = JsonDocument.Parse(request.Arguments.Utf8Json);
    var root = document.RootElement;
    return root.TryGetProperty("assetDomain", out var domain) && domain.ValueKind == JsonValueKind.String &&
           domain.GetString() == "water" && root.TryGetProperty("assetType", out var type) &&
           type.ValueKind == JsonValueKind.String && type.GetString() == "Pipe" &&
           root.TryGetProperty("limit", out var limit) && limit.TryGetInt32(out int limitValue) &&
           limitValue is >= 1 and <= 25;
  }

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate int DirectCall(nint request, int requestLength, nint response, int responseCapacity);

  /// <summary>
  /// The id must be "&lt;sequence&gt;:&lt;32 hex-digit Guid&gt;", with the sequence from 1 to
  /// 2^53−1 written in canonical decimal; "12:…" gives 12, while "012:…" fails the round-trip
  /// check.
  /// </summary>
  private static long RequestSequence(string requestId)
  {
    int separator = requestId.IndexOf(':');
    if (separator <= 0 || !long.TryParse(requestId[..separator], NumberStyles.None,
      CultureInfo.InvariantCulture, out long sequence) || sequence < 1 || sequence > 9_007_199_254_740_991 ||
        requestId[..separator] != sequence.ToString(CultureInfo.InvariantCulture) ||
        !Guid.TryParseExact(requestId[(separator + 1)..], "N", out _))
      throw new ArgumentException("Invalid request sequence identity.");
    return sequence;
  }

  /// <summary>
  /// A missing property throws KeyNotFoundException and a non-string value throws from GetString;
  /// both end up in Invoke's general catch.
  /// </summary>
  private static string Identity(JsonElement root, string name)
  {
    string? value = root.GetProperty(name).GetString();
    if (string.IsNullOrWhiteSpace(value) || value.Length > 256 || value != value.Trim())
      throw new ArgumentException("Invalid identity.");
    return value;
  }

  /// <summary>
  /// Writes v, request_id, ok, pending only when true, result, and image only when content is set.
  /// </summary>
  private static byte[] Success(string requestId, ReadOnlyMemory<byte> result, bool content = false,
    ApplicationImageAttachment? image = null, bool pending = false)
  {
    // Re-parsing makes an invalid result throw, and Invoke's catch turns that into a Failure.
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
      if (content)
      {
        writer.WritePropertyName("image");
        // Content without an attachment is written as "image": null, not left out.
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
  /// transport is always "direct_call", and outcome tells the caller whether the operation may have
  /// run.
  /// </summary>
  private static byte[] Failure(string requestId, string code, string message, string outcome) =>
    JsonSerializer.SerializeToUtf8Bytes(new
    {
      v = 1,
      request_id = requestId,
      ok = false,
      error = new { code, message, outcome, transport = "direct_call" }
    });
}
