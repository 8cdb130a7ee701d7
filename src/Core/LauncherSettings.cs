namespace Lorrerio.Launcher.Core;

/// <summary>
/// What the updater needs to know: the server and channel to ask, the folders to work in, the server's
/// public key and the version of the launcher asking. <see cref="Config.Settings"/> fills it in.
/// </summary>
public sealed class LauncherSettings
{
    /// <summary>The game server; the channel's manifest lies below it.</summary>
    public required Uri BaseUri { get; init; }

    /// <summary>The release channel, a folder on the server.</summary>
    public required string Channel { get; init; }

    /// <summary>Where the game is installed.</summary>
    public required string InstallDir { get; init; }

    /// <summary>Scratch space for downloads.</summary>
    public required string WorkDir { get; init; }

    /// <summary>The server's public key, in PEM form.</summary>
    public required string PublicKey { get; init; }

    /// <summary>The running launcher's version.</summary>
    public required string LauncherVersion { get; init; }
}
