using System.IO;
using System.Reflection;
using System.Text;
using Lorrerio.Launcher.Core;

namespace Lorrerio.Launcher;

/// <summary>
/// Everything the launcher needs to know about where it is and where it goes. The server address and
/// the root folder can each be overridden with an environment variable; everything else follows from them.
/// </summary>
public static class Config
{
    /// <summary>The default game server. An environment variable can move it (see <see cref="BaseAddress"/>).</summary>
    public const string BaseUrl = "http://203.0.113.10/";

    /// <summary>The release channel the launcher follows.</summary>
    public const string Channel = "live";

    /// <summary>
    /// The version this launcher reports, taken from its own assembly.
    /// </summary>
    public static string Version
    {
        get
        {
            // This is the launcher's own assembly, so the reported version is the one this
            // executable was built with.
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            return v is null ? "1.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    /// <summary>The server the launcher talks to. Normally <see cref="BaseUrl"/>.</summary>
    public static string BaseAddress =>
        Environment.GetEnvironmentVariable("LORRERIO_BASE") is { Length: > 0 } s ? s : BaseUrl;

    /// <summary>
    /// Where the install root lives: a folder under the user's local application data, unless an
    /// environment variable names another one.
    /// </summary>
    public static string RootDir =>
        Environment.GetEnvironmentVariable("LORRERIO_ROOT") is { Length: > 0 } r
            ? r
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorrerio");

    /// <summary>The game itself.</summary>
    public static string InstallDir => Path.Combine(RootDir, "Game");

    /// <summary>Scratch space for downloads.</summary>
    public static string WorkDir => Path.Combine(RootDir, "Downloads");

    /// <summary>Where the installed copy of this launcher lives, under the user rather than Program Files.</summary>
    public static string LauncherDir => Path.Combine(RootDir, "Launcher");

    /// <summary>The installed launcher's executable.</summary>
    public static string LauncherPath => Path.Combine(LauncherDir, "Lorrerio Launcher.exe");

    /// <summary>The full settings for the updater, for a caller that wants to do more than show a window.</summary>
    public static LauncherSettings Settings => new()
    {
        BaseUri = new Uri(BaseAddress, UriKind.Absolute),
        Channel = Channel,
        InstallDir = InstallDir,
        WorkDir = WorkDir,
        PublicKey = PublicKey.Value,
        LauncherVersion = Version,
    };

    /// <summary>
    /// Read once, on the first use of Settings, and kept for the rest of the process.
    /// </summary>
    private static readonly Lazy<string> PublicKey = new(() =>
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Lorrerio.Launcher.Keys.lorrerio-public.key");
        if (stream is null)
        {
            // A missing resource gives an empty key instead of an exception.
            return "";
        }

        using var reader = new StreamReader(stream, Encoding.UTF8);
        // Trim drops the trailing newline or spaces a key file usually ends with, so they never
        // become part of the key.
        return reader.ReadToEnd().Trim();
    });
}
