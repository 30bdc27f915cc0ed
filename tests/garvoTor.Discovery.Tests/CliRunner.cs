using System.Diagnostics;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Runs the built CLI as a separate process, as a user would, with its data folder
/// ($XDG_DATA_HOME/garvoTor/DiscoveryApp) in a fresh temp directory.
/// </summary>
public sealed class CliRunner : IDisposable
{
    public string Home { get; } = Directory.CreateTempSubdirectory("garvotor-test-").FullName;

    public Dictionary<string, string> Environment { get; } = new();

    public string AppDirectory => Path.Combine(Home, "garvoTor", "DiscoveryApp");

    public string DataStorage => Path.Combine(AppDirectory, "DataStorage");

    public string Discoveries => Path.Combine(AppDirectory, "Discoveries");

    public string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(Home, name)).FullName;

    public (int ExitCode, string Output) Run(params string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Home,
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "garvoTor.Discovery.CLI.dll"));
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        startInfo.Environment["XDG_DATA_HOME"] = Home;
        foreach (var (key, value) in Environment)
        {
            startInfo.Environment[key] = value;
        }

        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    /// <summary>
    /// The one discovery file the last run wrote to the default folder.
    /// </summary>
    public string SingleDiscovery() => File.ReadAllText(Assert.Single(Directory.GetFiles(Discoveries, "*.yaml")));

    public void Dispose()
    {
        try { Directory.Delete(Home, true); } catch (IOException) { }
    }
}
