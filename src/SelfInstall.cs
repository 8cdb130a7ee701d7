using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace Lorrerio.Launcher;

/// <summary>
/// Installing and uninstalling the launcher itself.
///
/// <b>Install</b> copies the running launcher into <see cref="Config.LauncherDir"/>, puts a shortcut
/// on the Start menu and desktop and registers an uninstall entry. None of it needs an administrator:
/// it's all under the user.
/// </summary>
public static class SelfInstall
{
    /// <summary>
    /// The key sits under HKEY_CURRENT_USER (see Register), so writing and deleting it needs no
    /// administrator.
    /// </summary>
    private const string UninstallKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Lorrerio";

    /// <summary>The path this copy of the launcher is running from.</summary>
    public static string CurrentExe => Environment.ProcessPath ?? "";

    /// <summary>True when this copy is the installed one, in <see cref="Config.LauncherPath"/>.</summary>
    public static bool IsInstalled => string.Equals(
        Path.GetFullPath(CurrentExe),
        Path.GetFullPath(Config.LauncherPath),
        StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Copies the running launcher into place and puts a shortcut on the Start menu and desktop.
    /// </summary>
    public static void Run()
    {
        // File.Copy doesn't create folders, so the launcher folder must exist before the copy.
        Directory.CreateDirectory(Config.LauncherDir);

        // Overwriting lets a later install run over an earlier copy.
        File.Copy(CurrentExe, Config.LauncherPath, overwrite: true);
        MakeShortcuts();
        Register();
    }

    /// <summary>Starts the installed launcher and returns, so the caller can close itself.</summary>
    public static void StartInstalledAndExit()
        => Process.Start(new ProcessStartInfo(Config.LauncherPath)
        {
            UseShellExecute = true,
            WorkingDirectory = Config.LauncherDir,
        });

    /// <summary>
    /// Start menu and desktop shortcuts. PowerShell does the COM work rather than this having to
    /// hand-roll a .lnk as a binary.
    /// </summary>
    private static void MakeShortcuts()
    {
        var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft\\Windows\\Start Menu\\Programs\\Lorrerio.lnk");
        var desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            "Lorrerio.lnk");
        Directory.CreateDirectory(Path.GetDirectoryName(startMenu)!);

        var script = new StringBuilder();
        script.AppendLine("$shell = New-Object -ComObject WScript.Shell");
        foreach (var lnk in new[] { startMenu, desktop })
        {
            // Inside PowerShell single quotes a quote is written twice, so a path containing an
            // apostrophe stays one literal string.
            script.AppendLine($"$link = $shell.CreateShortcut('{lnk.Replace("'", "''")}')");
            script.AppendLine($"$link.TargetPath = '{Config.LauncherPath.Replace("'", "''")}'");
            script.AppendLine($"$link.WorkingDirectory = '{Config.LauncherDir.Replace("'", "''")}'");
            script.AppendLine("$link.Description = 'Lorrerio'");
            script.AppendLine("$link.Save()");
        }

        // The script is deleted again in finally, whether PowerShell ran or not.
        var file = Path.Combine(Path.GetTempPath(), "lorrerio-shortcuts.ps1");
        File.WriteAllText(file, script.ToString(), Encoding.UTF8);
        try
        {
            // Bypass applies only to this one run, so a policy that blocks unsigned scripts
            // doesn't stop the shortcuts. NoProfile keeps the user's profile scripts out.
            var psi = new ProcessStartInfo("powershell.exe", $"-NoProfile -ExecutionPolicy Bypass -File \"{file}\"") { CreateNoWindow = true, UseShellExecute = false };
            using var p = Process.Start(psi);
            // Waits at most 15 seconds, so a hung PowerShell can't stall the install.
            p?.WaitForExit(15000);
        }
        catch
        {
            // No shortcuts isn't a reason to not install.
        }
        finally
        {
            try { File.Delete(file); } catch { /* ignore */ }
        }
    }

    /// <summary>Registers the app under Apps and features, so it can be removed from Windows itself.</summary>
    private static void Register()
    {
        try
        {
            // CreateSubKey opens the key when it already exists, so reinstalling overwrites the
            // values in place.
            using var key = Registry.CurrentUser.CreateSubKey(UninstallKey);
            key.SetValue("DisplayName", "Lorrerio");
            key.SetValue("DisplayVersion", Config.Version);
            key.SetValue("Publisher", "Lorrerio");
            key.SetValue("DisplayIcon", Config.LauncherPath);
            key.SetValue("InstallLocation", Config.RootDir);
            // The path is quoted because it contains spaces. Windows runs this command, with
            // --uninstall, to remove the app.
            key.SetValue("UninstallString", $"\"{Config.LauncherPath}\" --uninstall");
            // NoModify and NoRepair hide those buttons in Apps and features, leaving only
            // Uninstall.
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        }
        catch
        {
            // A shortcut on the desktop is enough to be found again; the uninstall entry is extra.
        }
    }

    /// <summary>
    /// Removes the shortcuts, the uninstall entry, the game and the downloads. The root folder, which
    /// still holds the running launcher, is removed by a short-lived command shell a few seconds later.
    /// </summary>
    public static void Uninstall()
    {
        // These are the same two paths MakeShortcuts writes; keep them in step.
        foreach (var lnk in new[]
                 {
                     Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Windows\\Start Menu\\Programs\\Lorrerio.lnk"),
                     Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Lorrerio.lnk"),
                 })
        {
            try { File.Delete(lnk); } catch { /* ignore */ }
        }

        try
        {
            // With throwOnMissingSubKey false, a second uninstall, or one with no entry, does
            // nothing here.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, throwOnMissingSubKey: false);
        }
        catch
        {
            // Nothing to undo.
        }

        // The game and downloads go first, while the launcher is still running. A folder that is
        // missing or locked is skipped.
        try { Directory.Delete(Config.InstallDir, recursive: true); } catch { /* ignore */ }
        try { Directory.Delete(Config.WorkDir, recursive: true); } catch { /* ignore */ }

        // The folder is handed over in an environment variable and expanded late, so its text is never parsed as a command.
        var cleanup = new ProcessStartInfo("cmd.exe", "/v:on /c timeout /t 3 /nobreak > nul & rmdir /s /q \"!LAUNCHER_CLEANUP_DIR!\"")
        {
            CreateNoWindow = true,
            UseShellExecute = false,
        };
        cleanup.Environment["LAUNCHER_CLEANUP_DIR"] = Config.RootDir;
        // The three-second wait gives this launcher time to exit and release its own file before
        // rmdir removes the whole root, launcher folder included. The shell isn't waited for.
        Process.Start(cleanup);
    }
}
