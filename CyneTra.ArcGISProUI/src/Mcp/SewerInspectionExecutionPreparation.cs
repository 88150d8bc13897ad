/*
 * Serializes and restores the inspection dataset captured at preview time with Newtonsoft.Json,
 * hashes it into a digest, and builds the not-ready result returned when the approved target no
 * longer matches.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using AquaTwinAPI.ApiSurface.Actions;
using Newtonsoft.Json;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class SewerInspectionExecutionPreparation
{
    internal static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    internal static T Deserialize<T>(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new InvalidOperationException("The prepared sewer inspection dataset is unavailable.");
        }

        // A JSON null literal also throws, so callers never get a null dataset.
        return JsonConvert.DeserializeObject<T>(json)
            ?? throw new InvalidOperationException(
                "The prepared sewer inspection dataset could not be restored for exact execution.");
    }

    internal static string HashDataset(object value)
    {
        return HashJson(Serialize(value));
    }

    /// <summary>
    /// SHA-256 of the UTF-8 JSON, as 64 uppercase hex characters; identical JSON text always gives
    /// the same digest.
    /// </summary>
    internal static string HashJson(string json) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));

    /// <summary>
    /// A blank message is replaced with default text.
    /// </summary>
    internal static ActionResult Stale(string capabilityId, string message)
    {
        return ActionResult.NotReady(
            capabilityId,
            string.IsNullOrWhiteSpace(message)
                ? "The exact sewer inspection target changed after approval."
                : message,
            new { reasonCode = "staleExecutionContext" });
    }
}
