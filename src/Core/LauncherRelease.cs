namespace Lorrerio.Launcher.Core;

/// <summary>A launcher release as the server's manifest announces it.</summary>
public sealed class LauncherRelease
{
    /// <summary>Its version, dotted numbers such as "1.1.0".</summary>
    public string Version { get; init; } = "";

    /// <summary>Where to download it; a relative url resolves against the server.</summary>
    public string? Url { get; init; }

    /// <summary>The file's SHA-256 as hex. A release without one is never installed.</summary>
    public string? Sha256 { get; init; }
}
