/*
 * Builds and saves a discovery configuration without running discovery. The constructor registers
 * a type argument and options for name, properties, properties file and list. Its action either
 * prints the type catalog, or checks the type, merges file properties with command-line pairs and
 * passes them to HandleCommand. HandleCommand checks the name, finds the type case-insensitively,
 * sets Name and each property by reflection, and then saves. Progress and errors go through the
 * messenger.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Messaging;
using ConsoleTables;

namespace garvoTor.Discovery.CLI.Commands;

public class CreateCommand : Command
{
    private readonly IMainCliModel _mainCliModel;
    private readonly IMessenger _messenger;

    public CreateCommand(IMainCliModel mainCliModel, IMessenger messenger) : base("create", "Create a new discovery configuration")
    {
        _mainCliModel = mainCliModel;
        _messenger = messenger;

        // ZeroOrOne keeps --list usable without a type; the action rejects a missing type for any
        // other use.
        var discoveryTypeArgument = new Argument<string>("discovery-type")
        {
            Description = "The type of discovery configuration to create (e.g., SQL Server, PostgreSQL, etc.)",
            Arity = ArgumentArity.ZeroOrOne
        };

        var nameOption = new Option<string>("--name", "-n")
        {
            Description = "The name for the discovery configuration",
            Arity = ArgumentArity.ExactlyOne
        };

        // AllowMultipleArgumentsPerToken lets several values follow one flag, and each becomes one
        // array entry for ParseCommandLineProperties.
        var propertiesOption = new Option<string[]>("--properties", "-p")
        {
            Description = "The properties for the discovery configuration",
            AllowMultipleArgumentsPerToken = true
        };

        // ExactlyOne leaves the option optional, but once given it must carry one path.
        var propertiesFileOption = new Option<string>("--properties-file", "-f")
        {
            Description = "Path to a file containing properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        var listOption = new Option<bool>("--list", "-l")
        {
            Description = "List all configurations types that are available to create new discovery configurations.",
        };

        Add(discoveryTypeArgument);
        Add(nameOption);
        Add(propertiesOption);
        Add(propertiesFileOption);
        Add(listOption);

        this.SetAction(async (ParseResult parseResult) =>
        {
            var discoveryType = parseResult.GetValue(discoveryTypeArgument) ?? string.Empty;
            var discoveryName = parseResult.GetValue(nameOption) ?? string.Empty;
            var properties = parseResult.GetValue(propertiesOption) ?? [];
            var propertiesFile = parseResult.GetValue(propertiesFileOption) ?? string.Empty;

            var list = parseResult.GetValue(listOption);
            // With --list set, only the table is printed; the type, name and property options are
            // ignored.
            if (list)
            {
                ListDiscoveryTypeNames();
            }
            else
            {
                var allPropertyValues = new Dictionary<string, string>();

                // Check if type is provided when not using --list
                if (string.IsNullOrEmpty(discoveryType))
                {
                    // An empty type stops the command here, before any file is read or any model
                    // is built.
                    var errorMessage =
                        "discovery type is required when not using --list\r\n       Usage:  create <discovery-type> [options]\r\n               create --list (to list all available discovery types)";
                    _messenger.Send(new LogMessageError(errorMessage));
                    return;
                }

                // Process properties file if specified
                if (!string.IsNullOrEmpty(propertiesFile))
                {
                    // A missing or unreadable properties file ends the command before
                    // HandleCommand runs, so nothing is created.
                    if (!File.Exists(propertiesFile))
                    {
                        _messenger.Send(new LogMessageError($"Properties file not found: {propertiesFile}"));
                        return;
                    }

                    try
                    {
                        var filePropertyValues = PropertyHandler.ReadPropertiesFromFile(propertiesFile);
                        allPropertyValues = PropertyHandler.MergeProperties(allPropertyValues, filePropertyValues);
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error reading properties file: {ex.Message}"));
                        return;
                    }
                }

                // Process command line properties
                var commandLinePropertyValues = PropertyHandler.ParseCommandLineProperties(properties);
                // Command-line pairs are merged after the file values, so MergeProperties decides
                // which value survives a key given in both places.
                allPropertyValues = PropertyHandler.MergeProperties(allPropertyValues, commandLinePropertyValues);

                await HandleCommand(discoveryType, discoveryName, allPropertyValues);
            }
        });
    }

    /// <summary>
    /// Performs the same lookup, assign and save steps as CreateConfiguration in the combined
    /// command, but returns no model, so a failure shows only as a logged message.
    /// </summary>
    private async Task HandleCommand(string discoveryType, string discoveryName, Dictionary<string, string> properties)
    {
        // Check if discoveryName is provided
        if (string.IsNullOrEmpty(discoveryName))
        {
            // An empty name stops creation before the type lookup.
            _messenger.Send(new LogMessageError("The 'type' argument is required"));
            return;
        }

        try
        {
            _messenger.Send(new LogMessageInformation($"Creating new discovery configuration of type {discoveryType} with name {discoveryName} ..."));

            // OrdinalIgnoreCase lets 'abc' find a key 'Abc'; with no match, FirstOrDefault gives a
            // default pair whose Value is null.
            var discoveryConfigurationWithCliModel = _mainCliModel.NewDiscoveryConfigurationTypes.FirstOrDefault(x => x.Key.Equals(discoveryType, StringComparison.OrdinalIgnoreCase)).Value;
            if (discoveryConfigurationWithCliModel == null)
            {
                _messenger.Send(new LogMessageError($"Discovery configuration type {discoveryType} could not be found.\r\n       Type 'create --list' to see all available configuration types."));
                return;
            }

            var cliModel = _mainCliModel.CreateNewDiscoveryConfiguration(discoveryConfigurationWithCliModel);
            if (cliModel == null)
            {
                _messenger.Send(new LogMessageError($"Failed to create cli model for type {discoveryType}"));
                return;
            }

            _messenger.Send(new LogMessageInformation($"Setting property 'name' to {discoveryName}"));
            cliModel.Name = discoveryName;

            // Set properties on the model
            foreach (var (propertyName, value) in properties)
            {
                _messenger.Send(new LogMessageInformation($"Setting property {propertyName} to {value}"));
                // The lookup is case-sensitive, and SetValue passes the raw string, so a
                // non-string property or one without a setter throws into the catch below; an
                // unknown name returns before the save.
                var propertyInfo = cliModel.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (propertyInfo == null)
                {
                    _messenger.Send(new LogMessageError($"Unknown property '{propertyName}'"));
                    return;
                }
                propertyInfo.SetValue(cliModel, value);
            }

            // Save the configuration
            // A refused save (such as a duplicate name) has already logged its error.
            if (!await cliModel.SaveConfigurationAsync())
            {
                return;
            }
            _messenger.Send(new LogMessageInformation($"Successfully created discovery configuration '{discoveryName}' of type '{discoveryType}'"));
        }
        catch (Exception ex)
        {
            // Lookup, reflection and save exceptions are logged along with the exception object
            // and are not rethrown.
            _messenger.Send(new LogMessageError($"Error creating discovery configuration: {ex.Message}", ex));
        }
    }

    /// <summary>
    /// List all possible values for discovery type
    /// </summary>
    private void ListDiscoveryTypeNames()
    {
        // Writes straight to the console rather than through the messenger, one row per catalog
        // entry.
        Console.WriteLine("Available discovery types:\r\n");

        var consoleTable = new ConsoleTable("Discovery Type", "Platform Type", "Description");
        foreach (var element in _mainCliModel.NewDiscoveryConfigurationTypes)
        {
            consoleTable.AddRow($"{element.Key}", $"{element.Value.DiscoveryGroup}", $"{element.Value.DiscoveryTypeName}");
        }

        consoleTable.Write();

        Console.WriteLine();
    }
}
