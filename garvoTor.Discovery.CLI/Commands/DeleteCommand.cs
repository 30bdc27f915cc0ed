/*
 * Provides a "delete" CLI command that takes one configuration name, looks it up in every
 * discovery type group returned by the main CLI model, and deletes each configuration whose name
 * matches exactly. The constructor defines the argument and an action that passes the parsed name
 * to HandleCommand. HandleCommand prints progress to the console and sends errors through the
 * messenger. If nothing matches, it reports the error and stops. If several configurations match
 * across types, it lists them all and deletes each one, and a failure on one does not skip the
 * rest.
 */
using System.CommandLine;
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.CLI.Commands;

/// <summary>
/// Command to delete an existing discovery configuration
/// </summary>
public class DeleteCommand : Command
{
    private readonly IMainCliModel _mainCliModel;
    private readonly IMessenger _messenger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteCommand"/> class
    /// </summary>
    /// <param name="mainCliModel">The main cli model</param>
    /// <param name="messenger">The messenger</param>
    public DeleteCommand(IMainCliModel mainCliModel, 
        IMessenger messenger) : base("delete", "Delete an existing discovery configuration")
    {
        _mainCliModel = mainCliModel;
        _messenger = messenger;

        // ExactlyOne arity makes the parser reject a call without a name, but the action below
        // still turns a null value into an empty string.
        var discoveryNameArgument = new Argument<string>("discovery-name")
        {
            Description = "The name of the discovery configuration to delete",
            Arity = ArgumentArity.ExactlyOne
        };

        Add(discoveryNameArgument);

        this.SetAction(async parseResult =>
        {
            var discoveryName = parseResult.GetValue(discoveryNameArgument) ?? string.Empty;
            await HandleCommand(discoveryName);
        });
    }

    /// <summary>
    /// Handles the delete command
    /// </summary>
    /// <param name="discoveryName">The name of the discovery configuration to delete</param>
    private async Task HandleCommand(string discoveryName)
    {
        try
        {
            _messenger.Send(new LogMessageInformation($"Deleting discovery configuration {discoveryName}"));

            // Each group is keyed by discovery type and holds that type's configurations, so the
            // same name can appear under more than one key.
            var discoveryConfigurations = await _mainCliModel.GetDiscoveryConfigurationsAsync();
            var foundDiscoveryConfigurations = new List<ICliModel>();

            // Matches are gathered from every group using string ==, which is ordinal and
            // case-sensitive: "Prod" does not match "prod".
            foreach (var kvp in discoveryConfigurations)
            {
                foundDiscoveryConfigurations.AddRange(
                    kvp.Value.Where(x => x.Name == discoveryName)
                );
            }

            if (foundDiscoveryConfigurations.Count == 0)
            {
                _messenger.Send(new LogMessageError($"""
                    Discovery configuration '{discoveryName}' not found.
                           Use discover --list to see all available configurations.
                    """));
                return;
            }

            // Duplicate names are not treated as an error; they are announced with a warning and
            // then all deleted below.
            if (foundDiscoveryConfigurations.Count > 1)
            {
                _messenger.Send(new LogMessageWarning($"Multiple discovery configurations found with name '{discoveryName}'"));
                Console.WriteLine($"The following discovery configurations with the name '{discoveryName}' were found:");
                foreach (var cliModel in foundDiscoveryConfigurations)
                {
                    Console.WriteLine($"  - {cliModel.Name} ({cliModel.DiscoveryType()})");
                }
                Console.WriteLine($"All matching configurations will be deleted.");
            }

            // Delete all matching configurations
            foreach (var cliModel in foundDiscoveryConfigurations)
            {
                // The try block is per item, so a failed delete is logged with its name and type,
                // and the loop moves on to the next match.
                try
                {
                    Console.WriteLine($"Deleting configuration '{cliModel.Name}' ({cliModel.DiscoveryType()})...");

                    await _mainCliModel.DeleteConfigurationAsync(cliModel);

                    Console.WriteLine($"Successfully deleted configuration '{cliModel.Name}'");
                }
                catch (Exception ex)
                {
                    _messenger.Send(new LogMessageError($"Error deleting '{cliModel.Name}' ({cliModel.DiscoveryType()}).", ex));
                }
            }
        }
        catch (Exception ex)
        {
            // This outer handler covers failures in the lookup itself, before any single delete
            // has started.
            _messenger.Send(new LogMessageError($"Error deleting discovery configuration {discoveryName}", ex));
        }
    }
}
