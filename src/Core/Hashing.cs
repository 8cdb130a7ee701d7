using System.Security.Cryptography;

namespace Lorrerio.Launcher.Core;

/// <summary>Checksums of downloaded files.</summary>
public static class Hashing
{
    /// <summary>The bytes' SHA-256 as lower-case hex, the form a manifest carries.</summary>
    public static string OfBytes(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));
}
