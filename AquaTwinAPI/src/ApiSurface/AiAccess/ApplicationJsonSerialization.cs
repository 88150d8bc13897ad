/*
 * Parses incoming UTF-8 payloads into detached JsonElements and serializes results to UTF-8 bytes
 * with camelCase names and null properties omitted. Two option sets exist: ResultOptions, and
 * ExecutionOptions derived from it with descriptions removed, which is the default for Serialize.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.HostInteraction;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.AiAccess
{
    /// <summary>
    /// Preserves the two JSON shapes already used by AquaTwin: top-level contract
    /// properties and argument values are camelCase, and optional nulls are omitted.
    /// </summary>
    internal static class ApplicationJsonSerialization
    {
        private static readonly JsonSerializerOptions ResultOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        /// <summary>
        /// Derived from ResultOptions, so it keeps the same naming and null handling; Serialize
        /// uses it unless a caller asks for input descriptions.
        /// </summary>
        private static readonly JsonSerializerOptions ExecutionOptions =
            HostInteractionDescriptionSerialization.WithoutDescriptions(ResultOptions);

        /// <summary>
        /// ParseValue accepts any JSON root, while this method narrows to objects: a payload of
        /// [1,2] or 42 throws ArgumentException that names parameterName.
        /// </summary>
        internal static JsonElement ParseObject(ApplicationJsonPayload payload, string parameterName)
        {
            JsonElement element = ParseValue(payload, parameterName);
            if (element.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("Payload must contain a JSON object.", parameterName);
            }

            return element;
        }

        /// <summary>
        /// The parse is strict: trailing commas and comments are rejected, and nesting deeper than
        /// 64 levels throws JsonException. Clone is required because the JsonDocument is disposed
        /// when the method returns, and the returned element must outlive it.
        /// </summary>
        internal static JsonElement ParseValue(ApplicationJsonPayload payload, string parameterName)
        {
            ArgumentNullException.ThrowIfNull(payload, parameterName);
            using JsonDocument document = JsonDocument.Parse(payload.Utf8Json, new JsonDocumentOptions
            {
                AllowTrailingCommas = false,
                CommentHandling = JsonCommentHandling.Disallow,
                MaxDepth = 64
            });
            return document.RootElement.Clone();
        }

        internal static ApplicationJsonResult Serialize<T>(
            T result,
            bool includeInputDescriptions = false)
        {
            ArgumentNullException.ThrowIfNull(result);
            // The flag defaults to false, so callers get ExecutionOptions unless they explicitly
            // opt in to ResultOptions.
            byte[] utf8 = includeInputDescriptions
                ? JsonSerializer.SerializeToUtf8Bytes(result, ResultOptions)
                : JsonSerializer.SerializeToUtf8Bytes(result, ExecutionOptions);
            return new ApplicationJsonResult(utf8);
        }

        internal static void ValidateContext(ApplicationCallContext context)
        {
            ArgumentNullException.ThrowIfNull(context);
        }
    }
}
