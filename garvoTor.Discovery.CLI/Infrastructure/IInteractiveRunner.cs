using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Messaging;
using System.CommandLine;

namespace garvoTor.Discovery.CLI.Infrastructure;

/// <summary>
/// Defines an interface for running an interactive command-line interface (CLI) session using the provided root
/// command, main model, messenger, and console adapter.
/// </summary>
/// <remarks>Implementations of this interface coordinate CLI execution and user interaction, integrating command
/// parsing, model handling, messaging, and console input/output. This interface is typically used in scenarios where
/// dynamic CLI interaction and customizable console behavior are required.</remarks>
public interface IInteractiveRunner
{
    /// <summary>
    /// The int returned is the process exit code; the console is passed in so sessions can run
    /// against a substitute adapter.
    /// </summary>
    Task<int> RunAsync(
        RootCommand rootCommand,
        IMainCliModel mainCliModel,
        IMessenger messenger,
        IConsoleAdapter console);
}
