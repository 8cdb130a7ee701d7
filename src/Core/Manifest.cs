using System.Net.Http.Json;

namespace Lorrerio.Launcher.Core;

/// <summary>
/// What the server announces on a channel, read from <c>{BaseUri}{Channel}/manifest.json</c>, such as
/// <c>{"launcher":{"version":"1.1.0","url":"launcher-1.1.0.exe","sha256":"…"}}</c>.
/// </summary>
public sealed class Manifest
{
    /// <summary>The newest launcher, when the manifest names one.</summary>
    public LauncherRelease? Launcher { get; init; }

    /// <summary>
    /// Reads the channel's manifest. The launcher's url is kept as written; DownloadAsync resolves a
    /// relative one against the server.
    /// </summary>
    public static async Task<Manifest> FetchAsync(LauncherSettings settings, CancellationToken token)
    {
        using var http = new HttpClient();
        // The web defaults match the manifest's lower-case names to these properties.
        return await http.GetFromJsonAsync<Manifest>(new Uri(settings.BaseUri, $"{settings.Channel}/manifest.json"), token)
               ?? new Manifest();
    }
}
