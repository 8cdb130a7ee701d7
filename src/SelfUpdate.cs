using System.Diagnostics;
using System.IO;
using Lorrerio.Launcher.Core;

namespace Lorrerio.Launcher;

/// <summary>
/// Replacing the launcher with a newer one.
///
/// The manifest can announce a newer launcher along with its SHA-256; a download that has no recorded
/// SHA-256, or whose bytes don't match it, is refused rather than installed.
/// </summary>
public static class SelfUpdate
{
    /// <summary>True when the manifest's launcher is newer than this running copy.</summary>
    public static bool IsNewer(LauncherRelease release) =>
        release is not null
        && !string.IsNullOrWhiteSpace(release.Url)
        && VersionNumber.Compare(release.Version, Config.Version) > 0;

    /// <summary>
    /// Downloads the new launcher next to the installed one, under a name that doesn't collide with it.
    /// The caller then hands over to it and exits; a running .exe can't be overwritten in place.
    /// </summary>
    public static async Task<string> DownloadAsync(LauncherRelease release, CancellationToken token)
    {
        Directory.CreateDirectory(Config.LauncherDir);
        // The version in the name, e.g. "Lorrerio Launcher 2.5.0.exe", keeps it apart from the
        // installed "Lorrerio Launcher.exe" and matches the pattern CleanUp deletes.
        var target = Path.Combine(Config.LauncherDir, $"Lorrerio Launcher {release.Version}.exe");

        using var http = new HttpClient { BaseAddress = new Uri(Config.BaseAddress) };
        // A relative Url resolves against the server address; an absolute one is used as it is.
        // The whole file stays in memory until it is checked.
        var bytes = await http.GetByteArrayAsync(release.Url, token);

        // Checked before anything is written, so a refused file never reaches the launcher folder.
        if (string.IsNullOrWhiteSpace(release.Sha256))
        {
            throw new LauncherException("The new launcher came without a checksum, so it wasn't installed.", null);
        }

        // The comparison ignores case, so upper- and lower-case hex digests both match. Trim drops
        // stray whitespace around the manifest value.
        if (!string.Equals(Hashing.OfBytes(bytes), release.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            throw new LauncherException("The new launcher didn't match its checksum, so it wasn't installed.", null);
        }

        await File.WriteAllBytesAsync(target, bytes, token);
        // Outside Windows a new file has no execute bit, so HandOver couldn't start it; it gets the
        // running copy's mode instead.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(target, File.GetUnixFileMode(SelfInstall.CurrentExe));
        return target;
    }

    /// <summary>
    /// Starts the new launcher and asks it to replace this one once this one has exited. Passing the
    /// old path down means the new copy knows where to put itself.
    /// </summary>
    public static void HandOver(string newLauncher)
    {
        // The old path comes first, then the old process id; Apply takes them in that order.
        // ArgumentList quotes each argument, so spaces in the path survive.
        Process.Start(new ProcessStartInfo(newLauncher)
        {
            UseShellExecute = true,
            ArgumentList = { "--apply-update", SelfInstall.CurrentExe, Environment.ProcessId.ToString() },
        });
    }

    /// <summary>
    /// Runs in the new launcher: waits for the old one to go, copies this file to the installed location
    /// and starts the copy there.
    /// </summary>
    public static void Apply(string targetPath, int oldProcessId)
    {
        try
        {
            // GetProcessById throws when no process has that id, which the catch below absorbs.
            using var old = Process.GetProcessById(oldProcessId);
            // Waits at most 20 seconds; the copy below goes ahead either way.
            old.WaitForExit(20000);
        }
        catch
        {
            // Already gone.
        }

        // Retried, because the old process can take a moment to release the file even after it's gone.
        for (var i = 0; i < 10; i++)
        {
            try
            {
                File.Copy(SelfInstall.CurrentExe, targetPath, overwrite: true);
                break;
            }
            catch (IOException)
            {
                // Ten tries, half a second apart, about five seconds in all. The target is started
                // after the loop even if every try failed.
                Thread.Sleep(500);
            }
        }

        Process.Start(new ProcessStartInfo(targetPath)
        {
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(targetPath),
            ArgumentList = { "--updated" },
        });
    }

    /// <summary>
    /// Deletes old launcher files left in the launcher folder, so every run doesn't pile up another
    /// copy. Only files named after the launcher, and never the one currently running.
    /// </summary>
    public static void CleanUp()
    {
        if (!Directory.Exists(Config.LauncherDir))
        {
            return;
        }

        foreach (var file in Directory.EnumerateFiles(Config.LauncherDir, "Lorrerio Launcher *.exe"))
        {
            // This keeps a downloaded copy that is still running under its versioned name. The
            // installed "Lorrerio Launcher.exe" has no space before ".exe", so the pattern never
            // matches it.
            if (string.Equals(file, SelfInstall.CurrentExe, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            try { File.Delete(file); } catch { /* ignore */ }
        }
    }
}
