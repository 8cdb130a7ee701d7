/*
 * Runs Program.Main in a fresh Scratch profile. With no switches, a launcher that is not yet
 * installed installs itself and places a desktop shortcut. With --uninstall it clears the game and
 * download folders, and the root goes last.
 */
namespace Lorrerio.Launcher.Tests;

/// <summary>These run the stand-ins for powershell.exe and cmd.exe, so stubs/ must be on PATH.</summary>
public class SelfInstallTests
{
    [Fact]
    public async Task Install_copies_the_running_launcher_into_place_with_a_desktop_shortcut()
    {
        using var scratch = new Scratch();

        Assert.Equal(0, await Program.Main([]));

        Assert.Equal(File.ReadAllBytes(SelfInstall.CurrentExe), File.ReadAllBytes(Config.LauncherPath));
        // Scratch created home/Desktop, so this path resolves inside the scratch folder.
        var desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Lorrerio.lnk");
        Assert.Contains(Config.LauncherPath, File.ReadAllText(desktop));
    }

    [Fact]
    public async Task Uninstall_removes_game_and_downloads_at_once_and_the_root_soon_after()
    {
        using var scratch = new Scratch();
        foreach (var dir in new[] { Config.InstallDir, Config.WorkDir, Config.LauncherDir })
        {
            Directory.CreateDirectory(dir);
        }

        Assert.Equal(0, await Program.Main(["--uninstall"]));

        Assert.False(Directory.Exists(Config.InstallDir));
        Assert.False(Directory.Exists(Config.WorkDir));
        Assert.True(Directory.Exists(Config.RootDir));
        // The root disappears only some time after Main returns, so this polls up to 100 times,
        // 100 ms apart, about ten seconds in all.
        for (var i = 0; i < 100 && Directory.Exists(Config.RootDir); i++)
        {
            await Task.Delay(100);
        }

        Assert.False(Directory.Exists(Config.RootDir));
    }
}
