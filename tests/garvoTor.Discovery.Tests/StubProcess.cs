/*
 * Runs an external program as a local server for tests and keeps it running until disposed. The
 * constructor picks a port and passes it to the argument builder. It then starts the process with
 * both output streams drained, and polls the port over loopback TCP every 100 ms until a
 * connection succeeds. It fails if the process exits or 30 seconds pass first. Python puts the
 * script path under the repository's stubs folder ahead of the other arguments.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Starts one of the stand-ins in stubs/ (or another local server) and stops it when disposed.
/// </summary>
public sealed class StubProcess : IDisposable
{
    private readonly Process _process;

    public int Port { get; }

    public string Url => $"http://127.0.0.1:{Port}";

    public StubProcess(string program, Func<int, IEnumerable<string>> arguments, int port = 0)
    {
        // A port of 0 means use any free loopback port, found by FreePort; a port given by the
        // caller is used as is.
        Port = port == 0 ? FreePort() : port;
        var startInfo = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments(Port))
        {
            startInfo.ArgumentList.Add(argument);
        }
        _process = Process.Start(startInfo)!;
        // Both streams are redirected, so they are read asynchronously and each line is dropped;
        // an unread pipe that fills up could block the child.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!CanConnect(Port))
        {
            if (_process.HasExited || DateTime.UtcNow > deadline)
            {
                throw new InvalidOperationException($"{program} did not start on port {Port}");
            }
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// A stand-in script in stubs/, run with python3.
    /// </summary>
    public static StubProcess Python(string script, Func<int, IEnumerable<string>> arguments, int port = 0)
        => new("python3", p => [Path.Combine(RepositoryRoot, "stubs", script), .. arguments(p)], port);

    public static string RepositoryRoot
    {
        get
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries' folder until it reaches the one that holds
            // garvoTor.Discovery.slnx.
            while (!File.Exists(Path.Combine(directory!.FullName, "garvoTor.Discovery.slnx")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the operating system assign a port, which is read back and
        // released when the listener is disposed.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static bool CanConnect(int port)
    {
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            // Kill(true) ends the whole process tree, and WaitForExit blocks until it has gone
            // before the handle is released.
            _process.Kill(true);
            _process.WaitForExit();
        }
        _process.Dispose();
    }
}
