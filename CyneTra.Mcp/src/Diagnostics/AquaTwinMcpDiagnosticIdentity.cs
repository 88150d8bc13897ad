/*
 * Fingerprints session identifiers with HMAC-SHA256 under a key drawn randomly once per process,
 * so equal sessions match only within one run; null or empty gives an empty string.
 */
using System.Security.Cryptography;
using System.Text;

namespace CyneTra.Mcp.Diagnostics;

internal static class AquaTwinMcpDiagnosticIdentity
{
    private static readonly byte[] ProcessKey = RandomNumberGenerator.GetBytes(32);

    internal static string FingerprintSession(string? sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return string.Empty;
        }

        using var hmac = new HMACSHA256(ProcessKey);
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(sessionId));
        // Keeps 8 of the 32 hash bytes, giving the prefix plus 16 hex characters.
        return "hmac256:" + Convert.ToHexString(hash.AsSpan(0, 8));
    }
}
