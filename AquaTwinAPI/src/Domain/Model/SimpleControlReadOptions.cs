/*
 * Validates the JSON arguments of the simple control list read and, when they pass, hands a
 * SimpleControlReadOptions record to the injected adapter, whose ReadResult is returned unchanged.
 * SimpleControlReadHandler.Read checks the capability id, then cancellation, then the argument
 * shape, and returns an InvalidRequest result through Invalid or InvalidField at the first
 * failure. The two selectors are all-or-nothing: an empty object reads with both left null, and a
 * single supplied selector is rejected.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Read;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Model
{
    /// <summary>
    /// When built by the handler, both values are either null together or set together, and each
    /// set value is a nonempty string.
    /// </summary>
    public sealed record SimpleControlReadOptions(
        string? AssetType = null,
        string? AssetId = null);

    public sealed class SimpleControlReadHandler : IReadHandler
    {
        private readonly ISimpleControlReadAdapter _adapter;

        public SimpleControlReadHandler(ISimpleControlReadAdapter adapter)
        {
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public bool CanHandle(string capabilityId)
            => capabilityId == "model.simpleControl.list";

        public ReadResult Read(ReadRequest request)
        {
            if (!CanHandle(request.CapabilityId))
                return ReadResult.NotSupported(request.CapabilityId);
            request.CancellationToken.ThrowIfCancellationRequested();
            if (request.Arguments.ValueKind != JsonValueKind.Object)
                return Invalid("Simple Control list arguments must be a JSON object.", ArgumentReader.WrongType("arguments", "JSON object", request.Arguments));

            string? assetType = null;
            string? assetId = null;
            // Holds the names already read, compared ordinally, because EnumerateObject yields a
            // repeated JSON property name once per occurrence instead of merging them.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var property in request.Arguments.EnumerateObject())
            {
                if (property.Name is not ("assetType" or "assetId"))
                    return InvalidField("Only one assetType and one assetId property are supported.", property.Name, "unknown", "assetType or assetId", ArgumentReader.TypeName(property.Value));
                if (!seen.Add(property.Name))
                    return InvalidField("Only one assetType and one assetId property are supported.", property.Name, "duplicate", "one property with this name", "duplicate property");
                // The || short-circuits, so GetString runs only on string values; a JSON null,
                // number or object is reported as wrongType and "" as empty.
                if (property.Value.ValueKind != JsonValueKind.String ||
                    string.IsNullOrEmpty(property.Value.GetString()))
                    return InvalidField("assetType and assetId must be nonempty strings when supplied.", property.Name, property.Value.ValueKind == JsonValueKind.String ? "empty" : "wrongType", "nonempty string", property.Value.ValueKind == JsonValueKind.String ? "empty string" : ArgumentReader.TypeName(property.Value));
                if (property.Name == "assetType") assetType = property.Value.GetString();
                else assetId = property.Value.GetString();
            }

            // True when exactly one selector is set; for {"assetType":"x"} assetId stays null, so
            // the error names assetId as the missing field.
            if ((assetType == null) != (assetId == null))
                return InvalidField("Supply both assetType and assetId, or neither.", assetType == null ? "assetType" : "assetId", "missing", "nonempty string paired with the supplied selector", "missing");

            return _adapter.Read(new SimpleControlReadOptions(assetType, assetId), request.CancellationToken);
        }

        private static ReadResult Invalid(string message, ArgumentValidationError validation)
            => ReadResult.InvalidRequest("model.simpleControl.list", message, validation);
        private static ReadResult InvalidField(string message, string name, string code, string expected, string actual)
            => Invalid(message, new ArgumentValidationError { Code = code, Path = ArgumentReader.PropertyPath("arguments", name), Expected = expected, Actual = actual, Message = message });
    }
}
