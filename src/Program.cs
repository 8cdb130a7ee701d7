using Lorrerio.Launcher.Core;

namespace Lorrerio.Launcher;

/// <summary>
/// The launcher's start. It reads the switches one copy hands the next, installs a copy that isn't
/// installed yet, and otherwise asks the server for a newer launcher.
/// </summary>
public static class Program
{
    /// <summary>Runs one job; returns 0, or 1 when it failed with a message for the user.</summary>
    public static async Task<int> Main(string[] args)
    {
        try
        {
            // The uninstall entry's command, written by SelfInstall.Register.
            if (args is ["--uninstall", ..])
            {
                SelfInstall.Uninstall();
                return 0;
            }

            // From SelfUpdate.HandOver: the installed path, then the old copy's process id.
            if (args is ["--apply-update", var targetPath, var oldProcessId, ..])
            {
                SelfUpdate.Apply(targetPath, int.Parse(oldProcessId));
                return 0;
            }

            // From SelfUpdate.Apply, once the new copy is in place; the usual check follows.
            if (args is ["--updated", ..])
            {
                SelfUpdate.CleanUp();
            }

            if (!SelfInstall.IsInstalled)
            {
                SelfInstall.Run();
                SelfInstall.StartInstalledAndExit();
                return 0;
            }

            var manifest = await Manifest.FetchAsync(Config.Settings, CancellationToken.None);
            if (manifest.Launcher is { } release && SelfUpdate.IsNewer(release))
            {
                SelfUpdate.HandOver(await SelfUpdate.DownloadAsync(release, CancellationToken.None));
                return 0;
            }

            Console.WriteLine($"Lorrerio Launcher {Config.Version} is up to date.");
            return 0;
        }
        catch (Exception e) when (e is LauncherException or HttpRequestException)
        {
            // The message is written for the user; a stack trace isn't.
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
