using System.Net;
using System.Net.Sockets;

namespace Lorrerio.Launcher.Tests;

/// <summary>
/// The game server for a test: answers each of its paths on 127.0.0.1 with the bytes given, any other
/// with 404.
/// </summary>
public sealed class FileServer : IDisposable
{
    private readonly HttpListener listener = new();

    public FileServer(Dictionary<string, byte[]> files)
    {
        // A port the system has just handed out is free for the listener to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
                {
                    await context.Response.OutputStream.WriteAsync(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
        });
    }

    public string Url { get; }

    public void Dispose() => listener.Close();
}
