// DateOnly and TimeOnly of .NET 6, which .NET Framework 4.8 lacks and no served package gives
// (Polyfill adds members to them only): a calendar date and a time of day, with the "O" round-trip
// text ArcGisMapDisplayOtherLayers writes for field values of those types. Embedded, as in
// Polyfills.cs, keeps them invisible to assemblies that see this one's internals.
namespace System;

[Microsoft.CodeAnalysis.Embedded]
internal readonly struct DateOnly(DateTime value)
{
    public string ToString(string? format, IFormatProvider? provider) =>
        value.ToString(format is "O" or "o" ? "yyyy'-'MM'-'dd" : format, provider);
}

[Microsoft.CodeAnalysis.Embedded]
internal readonly struct TimeOnly(TimeSpan value)
{
    public string ToString(string? format, IFormatProvider? provider) =>
        new DateTime(value.Ticks).ToString(format is "O" or "o" ? "HH':'mm':'ss'.'fffffff" : format, provider);
}
