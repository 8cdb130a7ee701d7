/*
 * Drives the update path against a FileServer: FetchAsync reads the release, IsNewer accepts it,
 * and DownloadAsync stores it after checking its hash. Further cases check that a wrong or absent
 * hash is refused, that --apply-update waits for the old process before copying, and that CleanUp
 * keeps only the installed copy.
 */
using System.Diagnostics;
using System.Text;
using Lorrerio.Launcher.Core;

namespace Lorrerio.Launcher.Tests;

public class SelfUpdateTests
{
    private static readonly byte[] NewLauncher = "the new launcher"u8.ToArray();

    [Fact]
    public async Task A_newer_launcher_in_the_manifest_is_downloaded_under_its_version()
    {
        using var scratch = new Scratch();
        // The triple-dollar raw string keeps the JSON braces literal; only the {{{…}}} part is
        // filled in, with NewLauncher's real hash.
        var manifest = $$$"""{"launcher":{"version":"1.1.0","url":"launcher-1.1.0.exe","sha256":"{{{Hashing.OfBytes(NewLauncher)}}}"}}""";
        using var server = new FileServer(new()
        {
            ["/live/manifest.json"] = Encoding.UTF8.GetBytes(manifest),
            ["/launcher-1.1.0.exe"] = NewLauncher,
        });
        Environment.SetEnvironmentVariable("LORRERIO_BASE", server.Url);

        var release = (await Manifest.FetchAsync(Config.Settings, default)).Launcher!;
        // 1.1.0 is newer than the running version, which ConfigTests pins at 1.0.0.
        Assert.True(SelfUpdate.IsNewer(release));
        // The relative url resolves against the server root, so the request goes to
        // /launcher-1.1.0.exe.
        var path = await SelfUpdate.DownloadAsync(release, default);

        Assert.Equal(Path.Combine(Config.LauncherDir, "Lorrerio Launcher 1.1.0.exe"), path);
        Assert.Equal(NewLauncher, File.ReadAllBytes(path));
    }

    [Theory]
    [InlineData("0123")]
    [InlineData(null)]
    public async Task A_download_with_a_wrong_or_missing_checksum_is_refused_and_not_written(string? sha256)
    {
        using var scratch = new Scratch();
        using var server = new FileServer(new() { ["/launcher-1.1.0.exe"] = NewLauncher });
        Environment.SetEnvironmentVariable("LORRERIO_BASE", server.Url);

        var release = new LauncherRelease { Version = "1.1.0", Url = "launcher-1.1.0.exe", Sha256 = sha256 };
        await Assert.ThrowsAsync<LauncherException>(() => SelfUpdate.DownloadAsync(release, default));
        // EnumerateFiles throws on a missing folder, so this also requires LauncherDir to exist
        // after the refusal.
        Assert.Empty(Directory.EnumerateFiles(Config.LauncherDir));
    }

    [Fact]
    public async Task Apply_waits_for_the_old_copy_then_copies_itself_over_the_installed_one()
    {
        using var scratch = new Scratch();
        var target = Path.Combine(scratch.Folder, "installed.exe");
        File.WriteAllText(target, "the old launcher");
        // A process that exits after a second plays the old copy, whose id Apply waits on.
        using var old = Process.Start("sleep", "1");

        Assert.Equal(0, await Program.Main(["--apply-update", target, old.Id.ToString()]));

        Assert.True(old.HasExited);
        Assert.Equal(File.ReadAllBytes(SelfInstall.CurrentExe), File.ReadAllBytes(target));
    }

    [Fact]
    public void CleanUp_removes_versioned_copies_and_keeps_the_installed_one()
    {
        using var scratch = new Scratch();
        Directory.CreateDirectory(Config.LauncherDir);
        var versioned = Path.Combine(Config.LauncherDir, "Lorrerio Launcher 1.1.0.exe");
        File.WriteAllText(versioned, "");
        File.WriteAllText(Config.LauncherPath, "");

        SelfUpdate.CleanUp();

        Assert.False(File.Exists(versioned));
        Assert.True(File.Exists(Config.LauncherPath));
    }
}
