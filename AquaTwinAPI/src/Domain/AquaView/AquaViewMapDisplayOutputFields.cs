/*
 * Describes a model object's browsable "Output"-category properties as display fields and reads
 * their values for each step of a raw float output series. Describe and Read share one per-type
 * cache of those property descriptors, so field descriptions and row keys come from the same
 * property list in the same order. Read moves the model's writable TimeStep property to each row
 * index, fills each property from the step's dictionary, a derived SWMM value or the model's own
 * getter, and restores the previous step afterwards. Non-finite numbers and failed reads become
 * null.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace AquaTwinAPI.Domain.AquaView
{
    /// <summary>
    /// ValueKind holds one of "boolean", "enum", "text" or "decimal", as chosen by Describe.
    /// </summary>
    internal sealed record AquaViewMapDisplayOutputField(string Name, string DisplayName, string ValueKind, AquaViewMapDisplayUnit Unit);

    internal static class AquaViewMapDisplayOutputFields
    {
        /// <summary>
        /// Keyed by the model's runtime type, so the descriptor scan and category filter run once
        /// per type rather than on every call.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyDescriptor[]> Properties = new();

        /// <summary>
        /// The category text after its last colon is compared, so "Results: Output" and "output"
        /// both match while "Input" does not.
        /// </summary>
        private static PropertyDescriptor[] OutputProperties(object model) => Properties.GetOrAdd(model.GetType(), type => TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().Where(property => property.IsBrowsable && property.Category.Trim().Split(':').Last().Trim().Equals("Output", StringComparison.OrdinalIgnoreCase)).ToArray());

        /// <summary>
        /// Value kinds are tested in order: the two Exceed flags are boolean whatever their type,
        /// then bool properties, then Status as enum, then Quality as text only when the model's
        /// namespace contains "SWMM", and everything else is decimal.
        /// </summary>
        internal static IReadOnlyList<AquaViewMapDisplayOutputField> Describe(object model, Func<string, AquaViewMapDisplayUnit> unit) => OutputProperties(model).Select(property =>
            new AquaViewMapDisplayOutputField(
                property.Name,
                property.DisplayName,
                property.Name is "ExceedDD" or "ExceedHGL" ? "boolean"
                : property.PropertyType == typeof(bool) ? "boolean"
                : property.Name == "Status" ? "enum"
                : property.Name == "Quality" && model.GetType().Namespace?.Contains("SWMM") == true ? "text"
                : "decimal",
                OutputUnit(property.Name, unit, model.GetType().Namespace?.Contains("SWMM") == true))).ToArray();

        /// <summary>
        /// Maps property names to the keys used in the raw output dictionaries, e.g.
        /// "GroundWaterFlow" to "GW Flow"; unmapped names such as "Flow" pass through unchanged.
        /// </summary>
        private static string RawKey(string name) => name switch
        {
            "UpPressure" => "UpPress",
            "DownPressure" => "DownPress",
            "SnowDepth" => "Snow Depth",
            "Infil" => "Infiltration",
            "GroundWaterFlow" => "GW Flow",
            "GroundWaterElv" => "GW Elv",
            "SoilMoisture" => "Soil Moisture",
            "LateralInflow" => "Lateral Inflow",
            "TotalInflow" => "Total Inflow",
            _ => name
        };

        private static AquaViewMapDisplayUnit OutputUnit(string name, Func<string, AquaViewMapDisplayUnit> unit, bool sewer)
        {
            // Picks the quantity passed to the caller's unit lookup, e.g. "UpPressure" asks for
            // "Pressure" and "Freeboard" for "Depth".
            var sourceQuantity = name switch
            {
                "UpPressure" or "DownPressure" => "Pressure",
                "HeadGained" => "Head",
                "Freeboard" => "Depth",
                "qQ" => "q/Q",
                _ => RawKey(name)
            };
            // Preserve the AquaTwin source unit label and total per-unit conversion
            // policy while supplying a distinct deterministic row quantity.
            var resolved = unit(sourceQuantity) with { Quantity = name };
            // Flags, Status, the flow ratio, soil moisture and sewer Quality are shown without a
            // unit symbol.
            resolved = resolved with { Symbol = name is "ExceedDD" or "ExceedHGL" or "Status" or "qQ"
                or "SoilMoisture" || (sewer && name == "Quality") ? "" : resolved.Symbol };
            return resolved;
        }

        internal static IReadOnlyList<IReadOnlyDictionary<string, object?>> Read(object model, IReadOnlyList<IReadOnlyDictionary<string, float>> output)
        {
            // With no steps the model is never touched and TimeStep is not read.
            if (output.Count == 0)
            {
                return [];
            }

            var properties = OutputProperties(model);
            // TimeStep is found by name; without it every row reads the model in its current
            // state, and its starting value is saved so the finally block can put it back even if
            // an exception escapes.
            var time = model.GetType().GetProperty("TimeStep");
            var previous = time?.GetValue(model);
            var rows = new List<IReadOnlyDictionary<string, object?>>(output.Count);
            try
            {
                for (var index = 0; index < output.Count; index++)
                {
                    // Fallback getters below read the model, so they must see the step that
                    // matches this row.
                    if (time?.CanWrite == true) time.SetValue(model, index);
                    var row = new Dictionary<string, object?>(StringComparer.Ordinal);
                    foreach (var property in properties)
                    {
                        var rawKey = RawKey(property.Name);
                        // A finite raw flag becomes true when nonzero; NaN or infinity gives null.
                        if (output[index].TryGetValue(rawKey, out var source) && property.Name is "ExceedDD" or "ExceedHGL")
                        {
                            row[property.Name] = float.IsFinite(source) ? source != 0 : null;
                            continue;
                        }
                        // Renamed keys take the raw number directly. Status skips this and the
                        // next two checks, so its value comes from the model getter.
                        if (output[index].TryGetValue(rawKey, out source) && rawKey != property.Name)
                        {
                            row[property.Name] = float.IsFinite(source) ? (double)source : null;
                            continue;
                        }
                        if (output[index].TryGetValue(rawKey, out source) && property.Name != "Status")
                        {
                            row[property.Name] = float.IsFinite(source) ? (double)source : null;
                            continue;
                        }
                        // Case-insensitive match as a last dictionary attempt, e.g. a "flow" key
                        // for the "Flow" property.
                        var alias = output[index].Keys.FirstOrDefault(candidate => candidate.Equals(rawKey, StringComparison.OrdinalIgnoreCase));
                        if (alias is not null && property.Name != "Status")
                        {
                            var aliased = output[index][alias];
                            row[property.Name] = float.IsFinite(aliased) ? (double)aliased : null;
                            continue;
                        }
                        try
                        {
                            if (property.Name == "qQ" && model is CyneTra.Core.SWMM.Conduit conduit)
                            {
                                var full = conduit.GetSummaryValue(3);
                                // Divides the absolute step Flow by the conduit's summary value 3
                                // when that is finite and positive, e.g. Flow -2 over 4 gives 0.5.
                                row[property.Name] = double.IsFinite(full) && full > 0 && output[index].TryGetValue("Flow", out var discharge) && float.IsFinite(discharge) ? Math.Abs(discharge) / full : null;
                                continue;
                            }
                            if (property.Name == "Freeboard" && model is CyneTra.Core.SWMM.Junction junction)
                            {
                                // Elevation 10 plus DepthMax 3 minus Head 12.5 gives 0.5; any head
                                // above 13 clamps to 0.
                                row[property.Name] = output[index].TryGetValue("Head", out var head) && float.IsFinite(head) ? Math.Max(0d, junction.Elevation + junction.DepthMax - head) : null;
                                continue;
                            }
                            // Other properties missing from the step become null without calling
                            // their getters.
                            if (property.Name is not ("ExceedDD" or "ExceedHGL" or "Quality" or "Status"))
                            {
                                row[property.Name] = null;
                                continue;
                            }
                            // ExceedHGL and Status are read from the model only when the step
                            // holds a finite "Head" or "Status" value respectively.
                            if (property.Name is "ExceedHGL" or "Status" && (!output[index].TryGetValue(property.Name == "Status" ? "Status" : "Head", out var current) || !float.IsFinite(current)))
                            {
                                row[property.Name] = null;
                                continue;
                            }
                            var raw = property.GetValue(model);
                            if (raw is string text)
                            {
                                // Strings "true" or "false" become bools; other numeric fields
                                // keep the first space-separated token parsed in the current
                                // culture, e.g. "12.5 m" gives 12.5.
                                if (bool.TryParse(text, out var flag)) raw = flag;
                                else if (property.Name != "Quality" && property.Name != "Status") raw = double.TryParse(text.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var result) ? result : null;
                                else raw = string.IsNullOrWhiteSpace(text) ? null : text;
                            }
                            // Non-finite doubles from getters become null, matching the dictionary
                            // branches.
                            row[property.Name] = raw is double value && !double.IsFinite(value) ? null : raw;
                        }
                        catch
                        {
                            // A failing getter nulls only this field, so one bad property does not
                            // drop the row.
                            row[property.Name] = null;
                        }
                    }
                    rows.Add(row);
                }
            }
            finally
            {
                if (time?.CanWrite == true) time.SetValue(model, previous);
            }
            return rows;
        }
    }
    /// <summary>
    /// Carries only a message; it adds no state of its own.
    /// </summary>
    internal sealed class MapDisplayRequestException : Exception { internal MapDisplayRequestException(string message) : base(message) { } }
}
