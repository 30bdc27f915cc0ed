/*
 * Builds a new discovery configuration from command-line values and then runs discovery against it
 * in one step. The constructor registers the argument and options and sets an action that copies
 * the parsed values into a CommandOptions object for HandleCreateAndDiscoverCommand. That handler
 * builds three separate property sets: configuration, sensitive and API connection. Each set is
 * read from an optional file and then merged with command-line pairs. It then calls
 * CreateConfiguration, which finds the type and fills and saves a model. Only when a saved model
 * comes back does discovery run through the discovery handler, and with --delete-after the
 * configuration is deleted again.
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

/// <summary>
/// Status and error text goes through the messenger, while the --list table is written straight to
/// the console.
/// </summary>
public class CreateAndDiscoverCommand : Command
{
    private readonly IMainCliModel _mainCliModel;
    private readonly IDiscoveryHandler _discoveryHandler;
    private readonly IMessenger _messenger;

    public CreateAndDiscoverCommand(
        IMainCliModel mainCliModel,
        IDiscoveryHandler discoveryHandler,
        IMessenger messenger) : base("create-and-discover", "Create a new discovery configuration and immediately run discovery")
    {
        _mainCliModel = mainCliModel;
        _discoveryHandler = discoveryHandler;
        _messenger = messenger;

        // ZeroOrOne lets the command parse with no type at all, which --list needs; an omitted
        // type reaches the handler as an empty string.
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
        // array entry handed to ParseCommandLineProperties.
        var propertiesOption = new Option<string[]>("--properties", "-p")
        {
            Description = "The properties for the discovery configuration",
            AllowMultipleArgumentsPerToken = true
        };

        // ExactlyOne leaves the option itself optional, but when it is given it must carry one
        // path.
        var propertiesFileOption = new Option<string>("--properties-file", "-f")
        {
            Description = "Path to a file containing properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        var outputPathOption = new Option<string>("--output", "-o")
        {
            Description = "The output path for the discovery file"
        };

        // This command passes the sensitive and API connection values only to RunDiscovery and
        // never assigns them to the configuration model.
        var sensitivePropertiesOption = new Option<string[]>("--sensitive-properties", "-sp")
        {
            Description = "Sensitive properties in format 'PropertyName=Value'. Can be specified multiple times for different properties.",
            AllowMultipleArgumentsPerToken = true
        };

        var sensitivePropertiesFileOption = new Option<string>("--sensitive-properties-file", "-spf")
        {
            Description = "Path to a file containing sensitive properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        var apiConnectionPropertiesOption = new Option<string[]>("--api-connection-properties", "-api")
        {
            Description = "API connection properties in format 'PropertyName=Value'. Can be specified multiple times for different properties. Used to configure the API storage adapter. Provide: ClientId, ClientSecret, SourceSystemName, Version (optional - leave empty for auto-increment), Description, CheckExisting (true/false).",
            AllowMultipleArgumentsPerToken = true
        };

        var apiConnectionPropertiesFileOption = new Option<string>("--api-connection-properties-file", "-apif")
        {
            Description = "Path to a file containing API connection properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        var listOption = new Option<bool>("--list", "-l")
        {
            Description = "List all configurations types that are available to create new discovery configurations.",
        };

        // Deletion happens only after RunDiscovery returns without throwing, so a failed discovery
        // leaves the new configuration in place.
        var deleteAfterOption = new Option<bool>("--delete-after", "-d")
        {
            Description = "Delete the discovery configuration after running discovery.",
        };

        Add(discoveryTypeArgument);
        Add(nameOption);
        Add(propertiesOption);
        Add(propertiesFileOption);
        Add(outputPathOption);
        Add(sensitivePropertiesOption);
        Add(sensitivePropertiesFileOption);
        Add(apiConnectionPropertiesOption);
        Add(apiConnectionPropertiesFileOption);
        Add(listOption);
        Add(deleteAfterOption);

        // Options that were not given produce null from GetValue, which is turned into an empty
        // string or array so the handler can use IsNullOrEmpty and iterate without null checks;
        // OutputPath is the one value left possibly null.
        this.SetAction(async (ParseResult parseResult) =>
        {
            var options = new CommandOptions
            {
                DiscoveryType = parseResult.GetValue(discoveryTypeArgument) ?? string.Empty,
                DiscoveryName = parseResult.GetValue(nameOption) ?? string.Empty,
                Properties = parseResult.GetValue(propertiesOption) ?? [],
                PropertiesFile = parseResult.GetValue(propertiesFileOption) ?? string.Empty,
                OutputPath = parseResult.GetValue(outputPathOption),
                SensitiveProperties = parseResult.GetValue(sensitivePropertiesOption) ?? [],
                SensitivePropertiesFile = parseResult.GetValue(sensitivePropertiesFileOption) ?? string.Empty,
                ApiConnectionAttributes = parseResult.GetValue(apiConnectionPropertiesOption) ?? [],
                ApiConnectionPropertiesFile = parseResult.GetValue(apiConnectionPropertiesFileOption) ?? string.Empty,
                List = parseResult.GetValue(listOption),
                DeleteAfter = parseResult.GetValue(deleteAfterOption)
            };

            await HandleCreateAndDiscoverCommand(options);
        });
    }

    private async Task HandleCreateAndDiscoverCommand(CommandOptions options)
    {
        // --list short-circuits everything: no files are read and nothing is created, even when a
        // type or name was also given.
        if (options.List)
        {
            ListDiscoveryTypeNames();
            return;
        }

        // Merge properties from all sources
        var allProperties = new Dictionary<string, string>();

        // Process properties file if specified
        if (!string.IsNullOrEmpty(options.PropertiesFile))
        {
            // A missing or unreadable file ends the command before CreateConfiguration is reached,
            // so nothing has been created or saved at that point.
            if (!File.Exists(options.PropertiesFile))
            {
                _messenger.Send(new LogMessageError($"Properties file not found: {options.PropertiesFile}"));
                return;
            }

            try
            {
                var filePropertyValues = PropertyHandler.ReadPropertiesFromFile(options.PropertiesFile);
                allProperties = PropertyHandler.MergeProperties(allProperties, filePropertyValues);
            }
            catch (Exception ex)
            {
                _messenger.Send(new LogMessageError($"Error reading properties file: {ex.Message}"));
                return;
            }
        }

        // Process command line properties
        var commandLineProperties = PropertyHandler.ParseCommandLineProperties(options.Properties);
        // Command-line pairs are merged after the file values, for example a file with Server=a
        // and then -p Server=b; MergeProperties decides which value is kept for a duplicate key.
        allProperties = PropertyHandler.MergeProperties(allProperties, commandLineProperties);

        // Process sensitive properties
        var allSensitiveProperties = new Dictionary<string, string>();

        // Process sensitive properties file if specified
        if (!string.IsNullOrEmpty(options.SensitivePropertiesFile))
        {
            // The sensitive set follows the same file-then-command-line order in its own
            // dictionary, and it fails the same way, before any creation.
            if (!File.Exists(options.SensitivePropertiesFile))
            {
                _messenger.Send(new LogMessageError($"Sensitive properties file not found: {options.SensitivePropertiesFile}"));
                return;
            }

            try
            {
                var sensitivePropertyValues = PropertyHandler.ReadPropertiesFromFile(options.SensitivePropertiesFile);
                allSensitiveProperties = PropertyHandler.MergeProperties(allSensitiveProperties, sensitivePropertyValues);
            }
            catch (Exception ex)
            {
                _messenger.Send(new LogMessageError($"Error reading sensitive properties file: {ex.Message}"));
                return;
            }
        }

        // Process command line sensitive properties
        var commandLineSensitiveProperties = PropertyHandler.ParseCommandLineProperties(options.SensitiveProperties);
        allSensitiveProperties = PropertyHandler.MergeProperties(allSensitiveProperties, commandLineSensitiveProperties);

        // Process API connection properties
        var allApiConnectionProperties = new Dictionary<string, string>();

        // Process API connection properties file if specified
        if (!string.IsNullOrEmpty(options.ApiConnectionPropertiesFile))
        {
            // The API connection set repeats that order, so all three sources are fully loaded
            // before any model is built.
            if (!File.Exists(options.ApiConnectionPropertiesFile))
            {
                _messenger.Send(new LogMessageError($"API connection properties file not found: {options.ApiConnectionPropertiesFile}"));
                return;
            }

            try
            {
                var apiConnectionPropertyValues = PropertyHandler.ReadPropertiesFromFile(options.ApiConnectionPropertiesFile);
                allApiConnectionProperties = PropertyHandler.MergeProperties(allApiConnectionProperties, apiConnectionPropertyValues);
            }
            catch (Exception ex)
            {
                _messenger.Send(new LogMessageError($"Error reading API connection properties file: {ex.Message}"));
                return;
            }
        }

        // Process command line API connection attributes
        var commandLineApiConnectionProperties = PropertyHandler.ParseCommandLineProperties(options.ApiConnectionAttributes);
        allApiConnectionProperties = PropertyHandler.MergeProperties(allApiConnectionProperties, commandLineApiConnectionProperties);

        // CreateConfiguration returns null when any step fails, so a null here ends the command
        // without running discovery.
        var cliModel = await CreateConfiguration(options.DiscoveryType, options.DiscoveryName, allProperties);
        if (cliModel != null)
        {
            // Discovery receives the configuration name, not the model object, along with the
            // output path and the sensitive and API dictionaries; an exception from discovery or
            // deletion is logged and not rethrown.
            try
            {
                // run the discovery
                await _discoveryHandler.RunDiscovery(options.DiscoveryName, options.OutputPath, allSensitiveProperties, allApiConnectionProperties);

                if (options.DeleteAfter)
                {
                    // delete configuration after discovery
                    _messenger.Send(new LogMessageInformation($"Deleting discovery configuration {options.DiscoveryName}..."));
                    // The model returned by CreateConfiguration is the one deleted, so deletion
                    // targets the configuration this run created.
                    await _mainCliModel.DeleteConfigurationAsync(cliModel);
                    _messenger.Send(new LogMessageInformation($"Successfully deleted discovery configuration {options.DiscoveryName}"));
                }
            }
            catch (Exception ex)
            {
                _messenger.Send(new LogMessageError($"Error during discovery or deletion: {ex.Message}"));
            }
        }
    }

    /// <summary>
    /// Finds the type, builds a model, assigns Name and then each property by reflection, and
    /// saves; it returns the saved model, or null at the first failing step.
    /// </summary>
    private async Task<ICliModel> CreateConfiguration(string discoveryType, string discoveryName, Dictionary<string, string> properties)
    {
        try
        {
            _messenger.Send(new LogMessageInformation($"Creating new discovery configuration of type {discoveryType} with name {discoveryName} ..."));

            // Keys are compared with OrdinalIgnoreCase, so 'abc' finds a key 'Abc'; when nothing
            // matches, FirstOrDefault yields a default pair whose Value is null.
            var discoveryConfigurationWithCliModel = _mainCliModel.NewDiscoveryConfigurationTypes.FirstOrDefault(x => x.Key.Equals(discoveryType, StringComparison.OrdinalIgnoreCase)).Value;
            if (discoveryConfigurationWithCliModel == null)
            {
                _messenger.Send(new LogMessageError($"Discovery configuration type {discoveryType} could not be found.\r\n       Type 'create --list' to see all available configuration types."));
                return null;
            }

            var cliModel = _mainCliModel.CreateNewDiscoveryConfiguration(discoveryConfigurationWithCliModel);
            if (cliModel == null)
            {
                _messenger.Send(new LogMessageError($"Failed to create cli model for type {discoveryType}"));
                return null;
            }

            _messenger.Send(new LogMessageInformation($"Setting property 'name' to {discoveryName}"));
            // Name is set before the loop, so a properties entry called Name would overwrite it if
            // the concrete model exposes a public Name.
            cliModel.Name = discoveryName;

            // Set properties on the model
            foreach (var (propertyName, value) in properties)
            {
                _messenger.Send(new LogMessageInformation($"Setting property {propertyName} to {value}"));
                // GetProperty without IgnoreCase is case-sensitive, so 'server' does not match
                // 'Server'; an unknown name returns null before the save, so nothing is stored.
                var propertyInfo = cliModel.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (propertyInfo == null)
                {
                    _messenger.Send(new LogMessageError($"Unknown property '{propertyName}'"));
                    return null;
                }
                // SetValue passes the raw string, so a property of another type or one without a
                // setter throws and is caught below.
                propertyInfo.SetValue(cliModel, value);
            }

            // Save the configuration
            // A refused save (such as a duplicate name) has already logged its error.
            if (!await cliModel.SaveConfigurationAsync())
            {
                return null;
            }
            _messenger.Send(new LogMessageInformation($"Successfully created discovery configuration '{discoveryName}' of type '{discoveryType}'"));

            return cliModel;
        }
        catch (Exception ex)
        {
            // Lookup, reflection and save exceptions all become a logged error plus null, and the
            // exception object is handed to the messenger with the text.
            _messenger.Send(new LogMessageError($"Error creating discovery configuration: {ex.Message}", ex));
            return null;
        }
    }

    /// <summary>
    /// List all possible values for discovery type
    /// </summary>
    private void ListDiscoveryTypeNames()
    {
        // Prints one row per catalog entry, showing the key, DiscoveryGroup and DiscoveryTypeName;
        // the keys are the names that CreateConfiguration matches against.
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

/// <summary>
/// Carries parsed values from the action to the handler; the string members default to empty rather
/// than null, except OutputPath, which stays null when --output is omitted.
/// </summary>
public class CommandOptions
{
    public string DiscoveryType { get; set; } = string.Empty;
    public string DiscoveryName { get; set; } = string.Empty;
    public string[] Properties { get; set; } = Array.Empty<string>();
    public string PropertiesFile { get; set; } = string.Empty;
    public string OutputPath { get; set; }
    public string[] SensitiveProperties { get; set; } = Array.Empty<string>();
    public string SensitivePropertiesFile { get; set; } = string.Empty;
    public string[] ApiConnectionAttributes { get; set; } = Array.Empty<string>();
    public string ApiConnectionPropertiesFile { get; set; } = string.Empty;
    public bool List { get; set; }
    public bool DeleteAfter { get; set; }
}
