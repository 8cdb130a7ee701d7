/*
 * Checks that Config.Settings takes the server from LORRERIO_BASE, falling back to Config.BaseUrl,
 * and puts its folders below the LORRERIO_ROOT that Scratch sets. It also checks that
 * VersionNumber.Compare orders dotted versions by number.
 */
using Lorrerio.Launcher.Core;

namespace Lorrerio.Launcher.Tests;

public class ConfigTests
{
    [Fact]
    public void Settings_follow_the_environment_and_carry_the_embedded_key()
    {
        using var scratch = new Scratch();
        var root = Environment.GetEnvironmentVariable("LORRERIO_ROOT")!;

        // Environment variables are process-wide and other tests set LORRERIO_BASE, so it is
        // cleared before the fallback is checked.
        Environment.SetEnvironmentVariable("LORRERIO_BASE", null);
        Assert.Equal(new Uri(Config.BaseUrl), Config.Settings.BaseUri);

        Environment.SetEnvironmentVariable("LORRERIO_BASE", "http://127.0.0.1:9/");
        var settings = Config.Settings;
        Assert.Equal(new Uri("http://127.0.0.1:9/"), settings.BaseUri);
        Assert.Equal(Path.Combine(root, "Game"), settings.InstallDir);
        Assert.Equal(Path.Combine(root, "Downloads"), settings.WorkDir);
        Assert.Equal(Path.Combine(root, "Launcher", "Lorrerio Launcher.exe"), Config.LauncherPath);
        Assert.StartsWith("-----BEGIN PUBLIC KEY-----", settings.PublicKey);
        Assert.EndsWith("-----END PUBLIC KEY-----", settings.PublicKey);
        Assert.Equal("1.0.0", settings.LauncherVersion);
    }

    /// <summary>
    /// Compare promises only a sign, hence Math.Sign. In the first case the second parts meet as 10
    /// against 9, so the order is numeric rather than textual.
    /// </summary>
    [Theory]
    [InlineData("1.10.0", "1.9.0", 1)]
    [InlineData("1.0.0", "1.1.0", -1)]
    [InlineData("1.2", "1.2.0", 0)]
    public void Versions_compare_by_number_with_a_missing_part_as_zero(string a, string b, int sign)
        => Assert.Equal(sign, Math.Sign(VersionNumber.Compare(a, b)));
}
