/*
 * Provides a "discover" CLI command that lists configurations, lists their sensitive properties,
 * or runs a discovery for one named configuration. The action checks --list first, then
 * --list-sensitive, and only then requires a name. In the run branch it gathers sensitive and API
 * connection properties, each from an optional file and then from repeated command-line pairs. It
 * passes both sets and the output path to the discovery handler. Both listing paths read the
 * type-keyed configuration groups from the main CLI model and print them as console tables,
 * sending errors through the messenger.
 */
using System.CommandLine;
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Messaging;
using ConsoleTables;

namespace garvoTor.Discovery.CLI.Commands;

/// <summary>
/// Command to discover a specific discovery configuration
/// </summary>
public class DiscoverCommand : Command
{
    private readonly IMainCliModel _mainCliModel;
    private readonly IDiscoveryHandler _discoveryHandler;
    private readonly IMessenger _messenger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiscoverCommand"/> class
    /// </summary>
    /// <param name="mainCliModel">The main cli model</param>
    /// <param name="discoveryHandler">The discovery handler</param>
    /// <param name="messenger">The messenger</param>
    public DiscoverCommand(IMainCliModel mainCliModel, IDiscoveryHandler discoveryHandler, IMessenger messenger) : base("discover",
        "Run a discovery process for a specific configuration")
    {
        _mainCliModel = mainCliModel;
        _discoveryHandler = discoveryHandler;
        _messenger = messenger;

        // ZeroOrOne arity lets the listing modes run without a name, so the value can come back
        // null and is turned into an empty string below.
        var discoveryNameArgument = new Argument<string>("discovery-name")
        {
            Description = "The name of the discovery configuration to run",
            Arity = ArgumentArity.ZeroOrOne
        };

        Add(discoveryNameArgument);

        var outputPathOption = new Option<string>("--output", "-o")
        {
            Description = "The output path for the discovery file"
        };

        Add(outputPathOption);

        // AllowMultipleArgumentsPerToken lets one flag carry several pairs, as in "-sp Password=x
        // AccessKey=y", as well as the flag being repeated.
        var sensitivePropertiesOption = new Option<string[]>("--sensitive-properties", "-sp")
        {
            Description = "Sensitive properties in format 'PropertyName=Value'. Can be specified multiple times for different properties. Used for properties marked with [JsonIgnore] that are not stored in the configuration file (e.g., passwords, access keys).",
            AllowMultipleArgumentsPerToken = true
        };
        
        Add(sensitivePropertiesOption);

        var sensitivePropertiesFileOption = new Option<string>("--sensitive-properties-file", "-spf")
        {
            Description = "Path to a file containing sensitive properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        Add(sensitivePropertiesFileOption);

        var apiConnectionPropertiesOption = new Option<string[]>("--api-connection-properties", "-api")
        {
            Description = "API connection properties in format 'PropertyName=Value'. Can be specified multiple times for different properties. Used to configure the API storage adapter. Provide: ClientId, ClientSecret, SourceSystemName, Version (optional - leave empty for auto-increment), Description, CheckExisting (true/false).",
            AllowMultipleArgumentsPerToken = true
        };
        
        Add(apiConnectionPropertiesOption);

        var apiConnectionPropertiesFileOption = new Option<string>("--api-connection-properties-file", "-apif")
        {
            Description = "Path to a file containing API connection properties (supports .csv, .env, .ini, .json, .toml, .xml, .yaml, .yml)",
            Arity = ArgumentArity.ExactlyOne
        };

        Add(apiConnectionPropertiesFileOption);

        var listOption = new Option<bool>("--list", "-l")
        {
            Description = "List all available discovery configurations"
        };

        Add(listOption);

        var listSensitiveOption = new Option<bool>("--list-sensitive", "-ls")
        {
            Description = "List all required sensitive properties"
        };

        Add(listSensitiveOption);

        SetAction(async parseResult =>
        {
            var discoveryName = parseResult.GetValue(discoveryNameArgument) ?? string.Empty;
            // The output path is not defaulted here; a null value is passed on to RunDiscovery
            // unchanged.
            var outputPath = parseResult.GetValue(outputPathOption);
            var sensitiveProperties = parseResult.GetValue(sensitivePropertiesOption) ?? Array.Empty<string>();
            var sensitivePropertiesFile = parseResult.GetValue(sensitivePropertiesFileOption) ?? string.Empty;
            var apiConnectionProperties = parseResult.GetValue(apiConnectionPropertiesOption) ?? Array.Empty<string>();
            var apiConnectionPropertiesFile = parseResult.GetValue(apiConnectionPropertiesFileOption) ?? string.Empty;
            var showList = parseResult.GetValue(listOption);
            var showListSensitive = parseResult.GetValue(listSensitiveOption);

            // The order of these checks sets precedence. "discover Prod --list" prints the full
            // list and ignores the name, while "discover Prod --list-sensitive" uses the name as a
            // filter.
            if (showList)
            {
                await ListDiscoveryConfigurations();
            }
            else if (showListSensitive)
            {
                await ListDiscoveryConfigurationsWithSensitiveProperties(discoveryName);
            }
            else if (string.IsNullOrEmpty(discoveryName))
            {
                _messenger.Send(new LogMessageError("""
                    discovery name is required when not using --list or --list-sensitive
                           Usage:  discover <discovery-name> [options]
                                   discover --list (to list all available discovery configurations)
                                   discover --list-sensitive (to list sensitive properties for all configurations)
                                   discover <name> --list-sensitive (to list sensitive properties for a specific configuration)
                    """));
            }
            else
            {
                // Parse sensitive properties from file
                var sensitiveProps = new Dictionary<string, string>();
                
                // An empty file option skips this block, leaving only the command-line pairs.
                if (!string.IsNullOrEmpty(sensitivePropertiesFile))
                {
                    // A named file that is missing or cannot be read ends the whole action with an
                    // error, so discovery never runs with a partial property set.
                    if (!File.Exists(sensitivePropertiesFile))
                    {
                        _messenger.Send(new LogMessageError($"Sensitive properties file not found: {sensitivePropertiesFile}"));
                        return;
                    }
                    
                    try
                    {
                        var fileProps = PropertyHandler.ReadPropertiesFromFile(sensitivePropertiesFile);
                        sensitiveProps = PropertyHandler.MergeProperties(sensitiveProps, fileProps);
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error reading sensitive properties file: {ex.Message}"));
                        return;
                    }
                }
                
                // Parse command-line sensitive properties
                var cmdLineSensitiveProps = PropertyHandler.ParseCommandLineProperties(sensitiveProperties);
                // The command-line pairs are merged into the dictionary after the file values;
                // MergeProperties decides what happens when a key appears in both.
                sensitiveProps = PropertyHandler.MergeProperties(sensitiveProps, cmdLineSensitiveProps);

                // Parse API connection properties from file
                var apiConnProps = new Dictionary<string, string>();
                
                // API connection properties follow the same file-then-command-line steps but stay
                // separate from the sensitive properties, so each set reaches the handler on its
                // own.
                if (!string.IsNullOrEmpty(apiConnectionPropertiesFile))
                {
                    if (!File.Exists(apiConnectionPropertiesFile))
                    {
                        _messenger.Send(new LogMessageError($"API connection properties file not found: {apiConnectionPropertiesFile}"));
                        return;
                    }
                    
                    try
                    {
                        var fileProps = PropertyHandler.ReadPropertiesFromFile(apiConnectionPropertiesFile);
                        apiConnProps = PropertyHandler.MergeProperties(apiConnProps, fileProps);
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error reading API connection properties file: {ex.Message}"));
                        return;
                    }
                }
                
                // Parse command-line API connection properties
                var cmdLineApiProps = PropertyHandler.ParseCommandLineProperties(apiConnectionProperties);
                apiConnProps = PropertyHandler.MergeProperties(apiConnProps, cmdLineApiProps);

                // Reached only with a non-empty name; whether that name exists is left to the
                // discovery handler.
                await _discoveryHandler.RunDiscovery(discoveryName, outputPath, sensitiveProps, apiConnProps);
            }
        });
    }

    /// <summary>
    /// Lists all available discovery configurations
    /// </summary>
    private async Task ListDiscoveryConfigurations()
    {
        try
        {
            Console.WriteLine("Available discovery configurations:");
            Console.WriteLine();

            var discoveryConfigurations = await _mainCliModel.GetDiscoveryConfigurationsAsync();

            // Count counts type groups, not configurations, so groups that are present but empty
            // pass this check and produce a table with no rows.
            if (discoveryConfigurations.Count == 0)
            {
                Console.WriteLine("No discovery configurations found.");
                return;
            }

            var table = new ConsoleTable("Type", "Name");
            foreach (var kvp in discoveryConfigurations)
            {
                foreach (var config in kvp.Value)
                {
                    // Adds one row per configuration, repeating the type key on every row of its
                    // group.
                    table.AddRow(kvp.Key, config.Name);
                }
            }
            table.Write(Format.Default);

            Console.WriteLine();
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError("Error listing discovery configurations", ex));
        }
    }

    /// <summary>
    /// Lists all required sensitive properties for discovery configurations.
    /// </summary>
    /// <param name="discoveryName"></param>
    private async Task ListDiscoveryConfigurationsWithSensitiveProperties(string? discoveryName = null)
    {
        try
        {
            Console.WriteLine("Required sensitive properties for discovery configurations:");
            Console.WriteLine();

            var discoveryConfigurations = await _mainCliModel.GetDiscoveryConfigurationsAsync();

            if (discoveryConfigurations.Count == 0)
            {
                Console.WriteLine("No discovery configurations found.");
                return;
            }

            var table = new ConsoleTable("Type", "Name", "Sensitive Properties");

            // Create filtered list based on discoveryName parameter
            var filteredConfigurations = new List<(string Type, ICliModel Config)>();

            // With no name, every configuration in every group is included, tagged with its type
            // key so the table can show it.
            if (string.IsNullOrEmpty(discoveryName))
            {
                // No filter - add all configurations
                foreach (var kvp in discoveryConfigurations)
                {
                    foreach (var config in kvp.Value)
                    {
                        filteredConfigurations.Add((kvp.Key, config));
                    }
                }
            }
            else
            {
                // Filter by name
                foreach (var kvp in discoveryConfigurations)
                {
                    // The name is compared with ordinal, case-sensitive equality, and matches can
                    // come from more than one type group.
                    foreach (var config in kvp.Value.Where(x => x.Name == discoveryName))
                    {
                        filteredConfigurations.Add((kvp.Key, config));
                    }
                }

                // After the error message, the method still goes on and writes the table, which
                // then has headers only.
                if (filteredConfigurations.Count == 0)
                {
                    _messenger.Send(new LogMessageError($"""
                        Discovery configuration {discoveryName} could not be found.
                               Type 'discover --list' to see all available configurations.
                        """));
                }
            }

            foreach (var (type, cliModel) in filteredConfigurations)
            {
                // Turns the CLI configuration into the model the handler inspects; when this
                // returns null, the configuration is left out of the table without a message.
                var model = _discoveryHandler.GetModelFromCliModel(cliModel);

                if (model == null)
                    continue;

                // The row shows the property names joined with commas, or "None" when the list is
                // empty. For example, Password and AccessKey give "Password, AccessKey".
                var properties = _discoveryHandler.GetJsonIgnoreProperties(model);

                var sensitivePropertiesStrings = properties.Count > 0
                    ? string.Join(", ", properties.Select(p => p.Name))
                    : "None";

                table.AddRow(type, cliModel.Name, sensitivePropertiesStrings);
            }

            // The table is written only after every row is built, so an exception during mapping
            // means no partial table is printed.
            table.Write(Format.Default);

            Console.WriteLine();
        }
        catch (Exception ex)
        {
            // Any failure while fetching, mapping or reading properties is reported as one error.
            _messenger.Send(new LogMessageError("Error listing discovery configurations", ex));
        }
    }
}
