// The launcher reads its folders and server from environment variables, which are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorrerio.Launcher.Tests;

/// <summary>
/// A scratch install root and user profile for one test, set through the variables the launcher reads.
/// </summary>
public sealed class Scratch : IDisposable
{
    public Scratch()
    {
        Folder = Directory.CreateTempSubdirectory("lorrerio-").FullName;
        // A Windows profile always has AppData and Desktop; here GetFolderPath gives "" for a missing one.
        var home = Path.Combine(Folder, "home");
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("LORRERIO_ROOT", Path.Combine(Folder, "root"));
    }

    public string Folder { get; }

    public void Dispose()
    {
        try { Directory.Delete(Folder, recursive: true); } catch { /* a child process may still hold it */ }
    }
}
